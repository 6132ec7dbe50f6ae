/*
 * Kinds of ambient sound set, with None at 0.
 */
using System;

[Serializable]
public enum AmbientSoundSetID
{
	None = 0,
	Terrain = 1,
	Generic = 2,
	Bunker = 3,
	Cave = 4,
	Foliage = 5
}
