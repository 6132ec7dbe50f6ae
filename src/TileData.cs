using System;

/// <summary>
/// One entry of a tile set: the interchangeable variations of one tile. The map editor places one
/// of them, cycling or turning them as the flags say.
/// </summary>
[Serializable]
public class TileData
{
	public string name;
	public TileMetadata[] variations;
	public bool autoCycleVariations;
	public bool autoRandomizeRotation;
}
