/*
 * Animation quality levels valued 1, 2 and 4, each one a single bit.
 */
using System;

[Serializable]
public enum AnimationQuality
{
	Low = 1,
	Medium = 2,
	High = 4
}
