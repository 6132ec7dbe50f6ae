using System;
using UnityEngine;

/// <summary>
/// A tile set of the map editor, loaded from Resources ("Tiles", "Entities", "Objects") and listed
/// by sortOrder, then by name.
/// </summary>
[Serializable]
public class TileSet : MonoBehaviour
{
	public string tileSetName;
	public int sortOrder;
	public TileData[] tiles;
	public Entity[] entities;
	[Tooltip("Modify the preview camera size of the set image. Default camera size is 2")]
	public float previewZoomModifier = 0;

	/// <summary>
	/// A tile entry matches only when its first variation has exactly this type. The method returns
	/// a random variation of the first match, or null.
	/// </summary>
	public TileMetadata FindTileOfType(TileType typeMask)
	{
		foreach (TileData t in tiles)
		{
			if (t.variations.Length > 0 && t.variations[0].tileType == typeMask)
			{
				return t.variations[UnityEngine.Random.Range(0, t.variations.Length)];
			}
		}
		return null;
	}
}
