/*
 * How tiles are placed: one at a time, in a grid or from a blueprint.
 */
using System;

[Serializable]
public enum TilePlacementMode
{
	Single,
	Grid,
	BluePrint
}
