/*
 * Bit flags for a tile node's free, connecting and claimed state.
 */
using System;

[Flags]
public enum TileNodeState
{
	None = 0,
	FreeWall = 1,
	FreeDoor = 2,
	FreeWindow = 4,
	ConnectingWall = 8,
	ConnectingDoor = 0x10,
	ConnectingWindow = 0x20,
	ClaimedWall = 0x40,
	FreeFloor = 0x80,
	FloorClaimedUL = 0x100,
	FloorClaimedUR = 0x200,
	FloorClaimedDL = 0x400,
	FloorClaimedDR = 0x800,
	/// <summary>
	/// Union of the four quadrant bits: 0x100 | 0x200 | 0x400 | 0x800 = 0xF00.
	/// </summary>
	FloorClaimedFull = 0xF00
}
