/*
 * Sound categories, such as weapon, impact, ambient, menu and footstep audio.
 */
using System;

[Serializable]
public enum SoundType
{
	Weapon_attack,
	Impact,
	Other3D,
	Other2D,
	Weapon_reload,
	AmbientEffect,
	AmbientMusic,
	MenuMusic,
	MenuAmbient,
	Footsteps
}
