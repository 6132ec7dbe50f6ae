/*
 * Holds serialized tile sets grouped as wall, floor and roof sets; a tile set looks up an entry by
 * tile type and returns either a random variation or the whole entry.
 */
using System;
using UnityEngine;

[Serializable]
public class BlueprintDefinitions : MonoBehaviour {
	public BPTileSet[] wallSets;
	public BPTileSet[] floorSets;
	public BPTileSet[] roofSets;
}

[Serializable]
public class BPTileSet : MonoBehaviour, BPTileDataContainer {
	public BPTileData[] tiles;
	public BPTileSet destroyedAlternative;

	public TileMetadata FindTileOfType(TileType typeMask) {
		foreach (BPTileData t in tiles) {
			// An entry matches only by its first variation, compared with ==, not as a bit mask.
			if (t.variations.Length > 0 && t.variations[0].tileType == typeMask) {
				// The integer Random.Range excludes its upper bound, so any variation index can be
				// picked.
				return t.variations[UnityEngine.Random.Range(0, t.variations.Length)];
			}
		}
		// Returns null when no entry matches.
		return null;
	}

	public BPTileData FindTileDataOfType(TileType typeMask) {
		foreach (BPTileData t in tiles) {
			if (t.variations.Length > 0 && t.variations[0].tileType == typeMask) {
				return t;
			}
		}
		return null;
	}
}

[Serializable]
public class BPTileData {
	public string name;
	public TileMetadata[] variations;
}
