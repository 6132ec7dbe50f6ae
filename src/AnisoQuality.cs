/*
 * Anisotropic filtering setting: Off is 0 and On is 1.
 */
using System;

[Serializable]
public enum AnisoQuality
{
	Off = 0,
	On = 1
}
