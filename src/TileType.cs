/*
 * Tile pieces grouped by prefix: walls, including door, window, cover and transition pieces, then
 * floor and roof pieces with matching shape names, and Tile_Other last. Values are implicit, so
 * Floor_Middle is 17, Roof_Middle is 25 and Tile_Other is 33.
 */
using System;

[Serializable]
public enum TileType
{
	Wall_Straight,
	Wall_Straight_Half,
	Wall_Straight_Half_Edge,
	Wall_Corner,
	Wall_T,
	Wall_X,
	Wall_Door_Single,
	Wall_Door_LongMid,
	Wall_Door_LongEnd,
	Wall_Window_Single,
	Wall_Window_LongMid,
	Wall_Window_LongEnd,
	Wall_Cover_60,
	Wall_Cover_120,
	Wall_Transition_60_To_120,
	Wall_Transition_120_To_300,
	Wall_Transition_60_To_300,
	Floor_Middle,
	Floor_Middle_Small,
	Floor_Middle_Long,
	Floor_Corner_Inside_Large,
	Floor_Corner_Inside_Small,
	Floor_Corner_Outside,
	Floor_StraightEdge,
	Floor_HalfEdge,
	Roof_Middle,
	Roof_Middle_Small,
	Roof_Middle_Long,
	Roof_Corner_Inside_Large,
	Roof_Corner_Inside_Small,
	Roof_Corner_Outside,
	Roof_StraightEdge,
	Roof_HalfEdge,
	Tile_Other
}
