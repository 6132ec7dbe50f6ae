using System;
using UnityEngine;

/// <summary>
/// Sits on the root of every tile prefab. The map cache saves tiles by assetID and instance_Id, the
/// map editor places them by type, placement mode and spacing, and footsteps, impacts and ambient
/// sounds read the surface and sound set.
/// </summary>
[Serializable]
public class TileMetadata : MonoBehaviour
{
	public TileType tileType;
	public PlacementMode placementMode;
	public float placementSpacing = 2;
	[AssetID(AssetRefType.Tile)]
	public int assetID = 0;
	/// <summary>
	/// Tiles with a null instance ID are skipped when the map is saved.
	/// </summary>
	public string instance_Id = string.Empty;
	public SurfaceType surfaceType = SurfaceType.Concrete;
	/// <summary>
	/// None plays no random ambient sound; any other set is read at index (set - 1).
	/// </summary>
	public AmbientSoundSetID ambientSoundType;
	[Tooltip("Modify the preview camera size. Default camera size is 2. Negative value zooms in, positive zooms out")]
	public float previewZoomModifier = 0;
	[Tooltip("Modify the preview tile position. Positive value moves the tile higher")]
	public float previewHeightModifier = 0;
	[Tooltip("Extra rotation of the tile in its editor preview")]
	public Vector3 previewRotation;
}
