/// <summary>
/// Contract for looking up a tile's metadata or data by a TileType mask.
/// </summary>
public interface BPTileDataContainer
{
	TileMetadata FindTileOfType(TileType typeMask);

	BPTileData FindTileDataOfType(TileType typeMask);
}
