/*
 * Texture quality, numbered in reverse: High is 0 and Low is 2.
 */
using System;

[Serializable]
public enum TextureQuality
{
	Low = 2,
	Medium = 1,
	High = 0
}
