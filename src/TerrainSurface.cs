using UnityEngine;

/// <summary>
/// Answers questions about the active terrain: its height, normal and surface type at a world
/// position, which alphamap or heightmap cell a position falls in, and whether the terrain is
/// painted transparent there. Splat layer 0 is the empty (transparent) texture; layer 1 is the
/// default ground that new maps are painted with.
/// </summary>
public class TerrainSurface : MonoBehaviour
{
	private static TerrainSurface instance;

	/// <summary>
	/// Impact effects for hits on the terrain.
	/// </summary>
	public ImpactFXHolder impactFX;

	/// <summary>
	/// The surface of each splat layer, by layer index, for footsteps and impacts.
	/// </summary>
	public SurfaceType[] splatSoundMaterials;

	internal bool initialized;

	private Terrain terrain;

	public static TerrainSurface GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
		// The scene's own terrain answers until a map's terrain replaces it.
		terrain = Terrain.activeTerrain;
	}

	/// <summary>
	/// Takes the active terrain; called again whenever the terrain is replaced or resized.
	/// </summary>
	public void Initialize()
	{
		terrain = Terrain.activeTerrain;
		initialized = true;
	}

	public float GetHeightAtLocation(Vector3 position)
	{
		return terrain.SampleHeight(position) + terrain.transform.position.y;
	}

	public Vector3 GetNormalAtPosition(Vector3 position)
	{
		TerrainData data = terrain.terrainData;
		Vector3 local = position - terrain.transform.position;
		return data.GetInterpolatedNormal(local.x / data.size.x, local.z / data.size.z);
	}

	/// <summary>
	/// The alphamap cell under the position: x along the terrain's x axis, y along its z axis.
	/// </summary>
	public void GetTerrainSplatMapCoords(Vector3 position, out int x, out int y)
	{
		TerrainData data = terrain.terrainData;
		Vector3 local = position - terrain.transform.position;
		x = (int)(local.x / data.size.x * data.alphamapResolution);
		y = (int)(local.z / data.size.z * data.alphamapResolution);
	}

	/// <summary>
	/// The nearest heightmap sample to the position: x along the terrain's x axis, y along its z axis.
	/// </summary>
	public void GetTerrainHeightMapCoords(Vector3 position, out int x, out int y)
	{
		TerrainData data = terrain.terrainData;
		Vector3 local = position - terrain.transform.position;
		x = Mathf.RoundToInt(local.x / data.size.x * (data.heightmapResolution - 1));
		y = Mathf.RoundToInt(local.z / data.size.z * (data.heightmapResolution - 1));
	}

	/// <summary>
	/// The surface of the splat layer with the largest weight under the position.
	/// </summary>
	public SurfaceType GetSurfaceTypeAtLocation(Vector3 position)
	{
		float[,,] weights = GetWeightsAt(position);
		int strongest = 0;
		for (int k = 1; k < weights.GetLength(2); k++)
		{
			if (weights[0, 0, k] > weights[0, 0, strongest])
			{
				strongest = k;
			}
		}
		return splatSoundMaterials[strongest];
	}

	/// <summary>
	/// True where the empty texture (splat layer 0) makes up more than half of the paint.
	/// </summary>
	public bool IsTransparentAt(Vector3 position)
	{
		return GetWeightsAt(position)[0, 0, 0] > 0.5f;
	}

	private float[,,] GetWeightsAt(Vector3 position)
	{
		TerrainData data = terrain.terrainData;
		int x, y;
		GetTerrainSplatMapCoords(position, out x, out y);
		x = Mathf.Clamp(x, 0, data.alphamapWidth - 1);
		y = Mathf.Clamp(y, 0, data.alphamapHeight - 1);
		return data.GetAlphamaps(x, y, 1, 1);
	}
}
