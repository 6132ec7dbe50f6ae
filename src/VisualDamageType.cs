/*
 * Visual damage bit flags, from Piercing 0x1 to Electric 0x20, that can be combined.
 */
using System;

[Serializable]
[Flags]
public enum VisualDamageType
{
	Piercing = 1,
	Slashing = 2,
	Blunt = 4,
	Fire = 8,
	Explosion = 0x10,
	Electric = 0x20
}
