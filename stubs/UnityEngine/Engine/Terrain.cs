// Stand-in for Unity's Terrain, TerrainData and SplatPrototype. A stand-in, not the engine: nothing is drawn,
// but the height and alpha maps are kept for real (with Unity's sizes and rounding) so the game can read them back.
using System;

namespace UnityEngine
{
	public sealed partial class Terrain : Behaviour
	{
		// The terrain that Unity treats as active: here the first active one in the scene.
		public static Terrain activeTerrain { get { return Object.FindObjectOfType<Terrain>(); } }

		public TerrainData terrainData { get; set; }
		public Material materialTemplate { get; set; }

		public Vector3 GetPosition() { return transform.position; }

		// The height of the surface under a world position, above the terrain's own position.
		public float SampleHeight(Vector3 worldPosition)
		{
			if (terrainData == null) return 0f;
			Vector3 local = worldPosition - transform.position;
			Vector3 size = terrainData.size;
			return terrainData.GetInterpolatedHeight(size.x != 0f ? local.x / size.x : 0f, size.z != 0f ? local.z / size.z : 0f);
		}

		public void Flush() { }
		public void ApplyDelayedHeightmapModification() { }
	}

	public sealed partial class SplatPrototype
	{
		public Texture2D texture { get; set; }
	}

	public sealed partial class TerrainData : Object
	{
		private int hres = 33;
		private float[,] heights = new float[33, 33];
		private Vector3 scale = new Vector3(1f, 1f, 1f);
		private int ares = 512;
		private float[,,] alphas = new float[512, 512, 0];
		private SplatPrototype[] splats = new SplatPrototype[0];

		private static int ClosestPowerOfTwo(int v)
		{
			int lo = 1;
			while (lo * 2 <= v) lo *= 2;
			int hi = lo * 2;
			return v - lo <= hi - v ? lo : hi;
		}

		// As in Unity: a power of two plus one between 33 and 4097. The size follows the sample count at a
		// fixed spacing (heightmapScale), so set the resolution before the size. The heights start flat.
		public int heightmapResolution
		{
			get { return hres; }
			set
			{
				int v = Math.Max(33, Math.Min(4097, value));
				hres = ClosestPowerOfTwo(v - 1) + 1;
				heights = new float[hres, hres];
			}
		}

		public int heightmapWidth { get { return hres; } }
		public int heightmapHeight { get { return hres; } }

		public Vector3 heightmapScale { get { return scale; } }

		public Vector3 size
		{
			get { return new Vector3(scale.x * (hres - 1), scale.y, scale.z * (hres - 1)); }
			set { scale = new Vector3(value.x / (hres - 1), value.y, value.z / (hres - 1)); }
		}

		// As in Unity: a power of two between 16 and 2048. Changing it clears the paint to the first layer.
		public int alphamapResolution
		{
			get { return ares; }
			set
			{
				ares = ClosestPowerOfTwo(Math.Max(16, Math.Min(2048, value)));
				ResetAlphamaps();
			}
		}

		public int alphamapWidth { get { return ares; } }
		public int alphamapHeight { get { return ares; } }

		public int baseMapResolution { get; set; } = 1024;
		public int detailResolution { get; private set; } = 1024;

		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			this.detailResolution = Math.Max(0, Math.Min(4048, detailResolution));
		}

		// Replacing the prototypes keeps the paint of the layers that remain; new layers start empty.
		public SplatPrototype[] splatPrototypes
		{
			get { return (SplatPrototype[])splats.Clone(); }
			set
			{
				splats = value == null ? new SplatPrototype[0] : (SplatPrototype[])value.Clone();
				int layers = splats.Length;
				if (alphas.GetLength(2) == layers) return;
				float[,,] a = new float[ares, ares, layers];
				int keep = Math.Min(layers, alphas.GetLength(2));
				for (int y = 0; y < ares; y++)
					for (int x = 0; x < ares; x++)
					{
						for (int l = 0; l < keep; l++)
							a[y, x, l] = alphas[y, x, l];
						if (keep == 0) a[y, x, 0] = 1f;
					}
				alphas = a;
			}
		}

		private void ResetAlphamaps()
		{
			alphas = new float[ares, ares, splats.Length];
			if (splats.Length == 0) return;
			for (int y = 0; y < ares; y++)
				for (int x = 0; x < ares; x++)
					alphas[y, x, 0] = 1f;
		}

		// Heights are indexed [y, x] and run from 0 to 1 of size.y, as in Unity.
		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > hres || yBase + height > hres)
				throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
			float[,] r = new float[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					r[y, x] = heights[yBase + y, xBase + x];
			return r;
		}

		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			if (heights == null) throw new NullReferenceException();
			int h = heights.GetLength(0), w = heights.GetLength(1);
			if (xBase < 0 || yBase < 0 || xBase + w > hres || yBase + h > hres)
				throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + w) + "x" + (yBase + h) + " while map size is " + hres + "x" + hres);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					float v = heights[y, x];
					this.heights[yBase + y, xBase + x] = v < 0f ? 0f : (v > 1f ? 1f : v);
				}
		}

		// Bilinear height at normalised coordinates (0..1 across the terrain), in world units.
		internal float GetInterpolatedHeight(float x, float y)
		{
			x = x < 0f ? 0f : (x > 1f ? 1f : x);
			y = y < 0f ? 0f : (y > 1f ? 1f : y);
			float fx = x * (hres - 1), fy = y * (hres - 1);
			int x0 = Math.Min((int)fx, hres - 2), y0 = Math.Min((int)fy, hres - 2);
			float tx = fx - x0, ty = fy - y0;
			float a = heights[y0, x0] + (heights[y0, x0 + 1] - heights[y0, x0]) * tx;
			float b = heights[y0 + 1, x0] + (heights[y0 + 1, x0 + 1] - heights[y0 + 1, x0]) * tx;
			return (a + (b - a) * ty) * scale.y;
		}

		// The surface normal at normalised coordinates, from the slope of the height map.
		public Vector3 GetInterpolatedNormal(float x, float y)
		{
			float e = 1f / (hres - 1);
			Vector3 s = size;
			float dx = (GetInterpolatedHeight(x + e, y) - GetInterpolatedHeight(x - e, y)) / (2f * e * (s.x != 0f ? s.x : 1f));
			float dz = (GetInterpolatedHeight(x, y + e) - GetInterpolatedHeight(x, y - e)) / (2f * e * (s.z != 0f ? s.z : 1f));
			return new Vector3(-dx, 1f, -dz).normalized;
		}

		// Unity's own internal call that marks the distant base map for redrawing; the map editor reaches it by
		// reflection after painting. Nothing is drawn here.
		internal void SetBasemapDirty(bool dirty) { }

		public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights) { SetHeights(xBase, yBase, heights); }

		// Alpha maps are indexed [y, x, layer], as in Unity.
		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > ares || y + height > ares)
				throw new ArgumentException("Invalid argument for GetAlphaMaps");
			int layers = alphas.GetLength(2);
			float[,,] r = new float[height, width, layers];
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					for (int l = 0; l < layers; l++)
						r[j, i, l] = alphas[y + j, x + i, l];
			return r;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			if (map == null) throw new NullReferenceException();
			int h = map.GetLength(0), w = map.GetLength(1);
			if (map.GetLength(2) != alphas.GetLength(2)) throw new ArgumentException("Float array size wrong (layers should be " + alphas.GetLength(2) + ")");
			if (x < 0 || y < 0 || x + w > ares || y + h > ares) throw new ArgumentException("Invalid argument for SetAlphaMaps");
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
					for (int l = 0; l < map.GetLength(2); l++)
						alphas[y + j, x + i, l] = map[j, i, l];
		}
	}
}
