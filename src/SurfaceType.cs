/*
 * Surface bit flags, one bit each from Gravel 0x1 to Grass 0x400, so several surfaces can combine
 * in one mask.
 */
using System;

[Serializable]
[Flags]
public enum SurfaceType
{
	Gravel = 1,
	Concrete = 2,
	Wood = 4,
	Metal = 8,
	Stone = 0x10,
	Water = 0x20,
	Mud = 0x40,
	Glass = 0x80,
	Flesh = 0x100,
	Fabric = 0x200,
	Grass = 0x400
}
