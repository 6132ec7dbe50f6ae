/*
 * Anti-aliasing setting with two values; On is stored as 2, not 1.
 */
using System;

[Serializable]
public enum AAQuality
{
	Off = 0,
	On = 2
}
