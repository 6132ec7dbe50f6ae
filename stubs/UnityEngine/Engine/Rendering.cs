// Stand-in for Unity's rendering objects (Material, Shader, Mesh, renderers, Light, Projector, ParticleSystem,
// StaticBatchingUtility, Graphics, QualitySettings, RenderSettings). A stand-in, not the engine: they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public partial class Material : Object
	{
		/// <summary>
		/// Materials keep float, colour, texture, offset and keyword values in dictionaries keyed
		/// by Shader.PropertyToID, which gives each distinct name the next id from 1. Renderers
		/// hold one shared material array, which is replaced by per-renderer copies the first time
		/// material or materials is read.
		/// </summary>
		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		private readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
		private readonly Dictionary<string, bool> keywords = new Dictionary<string, bool>();

		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		private void CopyPropertiesFromMaterial(Material mat)
		{
			shader = mat.shader;
			foreach (var kv in mat.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in mat.colors) colors[kv.Key] = kv.Value;
			foreach (var kv in mat.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in mat.offsets) offsets[kv.Key] = kv.Value;
			foreach (var kv in mat.keywords) keywords[kv.Key] = kv.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		// The shaders are not loaded, so every property that the game asks about is taken to exist.
		public bool HasProperty(string name) { return true; }

		public void SetFloat(string name, float value) { floats[Shader.PropertyToID(name)] = value; }
		public float GetFloat(string name) { float v; return floats.TryGetValue(Shader.PropertyToID(name), out v) ? v : 0f; }
		public void SetColor(string name, Color value) { colors[Shader.PropertyToID(name)] = value; }
		public Color GetColor(string name) { Color v; return colors.TryGetValue(Shader.PropertyToID(name), out v) ? v : new Color(0f, 0f, 0f, 0f); }
		public void SetTexture(string name, Texture value) { textures[Shader.PropertyToID(name)] = value; }
		public Texture GetTexture(string name) { Texture v; return textures.TryGetValue(Shader.PropertyToID(name), out v) ? v : null; }
		public void SetTextureOffset(string name, Vector2 value) { offsets[Shader.PropertyToID(name)] = value; }
		public Vector2 GetTextureOffset(string name) { Vector2 v; return offsets.TryGetValue(Shader.PropertyToID(name), out v) ? v : new Vector2(0f, 0f); }
		public void EnableKeyword(string keyword) { keywords[keyword] = true; }
	}

	public sealed partial class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

		/// <summary>
		/// Any name gives a shader here, made and cached on first request, whereas Unity returns
		/// null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader { name = name };
				shaders[name] = s;
			}
			return s;
		}

		internal static int PropertyToID(string name)
		{
			int id;
			lock (ids)
			{
				if (!ids.TryGetValue(name ?? string.Empty, out id))
				{
					id = ids.Count + 1;
					ids[name ?? string.Empty] = id;
				}
			}
			return id;
		}

		public static void SetGlobalFloat(string name, float value) { globalFloats[PropertyToID(name)] = value; }
		public static void WarmupAllShaders() { }
	}

	public sealed partial class Mesh : Object
	{
		private Vector3[] verts = new Vector3[0];
		private int[] tris = new int[0];

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = value == null ? new int[0] : (int[])value.Clone(); } }
		/// <summary>
		/// Unlike vertices and triangles, these arrays are stored and returned as given, whereas
		/// Unity copies mesh arrays both when they are set and when they are read.
		/// </summary>
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }

		internal Mesh Copy()
		{
			return new Mesh
			{
				name = name + " Instance", verts = verts, tris = tris, normals = (Vector3[])normals.Clone(), tangents = (Vector4[])tangents.Clone(), uv = (Vector2[])uv.Clone(), uv2 = (Vector2[])uv2.Clone(),
				boneWeights = (BoneWeight[])boneWeights.Clone(), bindposes = (Matrix4x4[])bindposes.Clone(), subMeshCount = subMeshCount, bounds = bounds
			};
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	[Serializable]
	public partial struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
		public float weight0 { get; set; }
		public float weight1 { get; set; }
		public float weight2 { get; set; }
		public float weight3 { get; set; }
	}

	public partial class Renderer : Component
	{
		private Material[] shared = new Material[0];
		private bool instanced;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
		}

		// As in Unity, reading material(s) gives this renderer its own copies of the shared materials once.
		public Material material
		{
			get { MakeInstances(); return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { MakeInstances(); return (Material[])shared.Clone(); }
			set { sharedMaterials = value; instanced = true; }
		}

		private void MakeInstances()
		{
			if (instanced) return;
			instanced = true;
			for (int i = 0; i < shared.Length; i++)
				if (shared[i] != null)
					shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
		}

		/// <summary>
		/// A zero-size box at the transform's position here, whereas Unity gives the world bounds
		/// of the rendered geometry.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
	}

	public partial class LineRenderer : Renderer
	{
		private Vector3[] points = new Vector3[0];

		public int positionCount
		{
			get { return points.Length; }
			set { Array.Resize(ref points, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length) return;
			points[index] = position;
		}

		public Vector3 GetPosition(int index) { return index >= 0 && index < points.Length ? points[index] : Vector3.zero; }

	}

	public sealed partial class MeshFilter : Component
	{
		private Mesh instance;
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (instance == null || instance != sharedMesh)
				{
					instance = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
					sharedMesh = instance;
				}
				return instance;
			}
			set { instance = value; sharedMesh = value; }
		}
	}

	public enum LightShadows { None = 0, Soft = 2 }

	public sealed partial class Light : Behaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}

	public sealed partial class Projector : Behaviour
	{
		public Material material { get; set; }
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float aspectRatio { get; set; } = 1f;
		public float orthographicSize { get; set; } = 10f;
		public int ignoreLayers { get; set; }
	}

	public sealed partial class ParticleSystem : Component
	{
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }

		public void Play() { }
		public void Play(bool withChildren) { }
		public void Stop() { }
		public void Stop(bool withChildren) { }
		public void Clear(bool withChildren) { }
	}

	public static partial class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}

	public static partial class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public enum AnisotropicFiltering { Enable = 1 }
	public enum BlendWeights { FourBones = 4 }

	public static partial class QualitySettings
	{
		private static int level;
		/// <summary>
		/// Only the index is kept. Unlike in Unity, the level's preset does not change
		/// shadowDistance, vSyncCount or the other settings below.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
		public static float shadowDistance { get; set; } = 150f;
		public static int masterTextureLimit { get; set; }
		public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int vSyncCount { get; set; } = 1;
	}

	public static partial class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
	}
}

namespace UnityEngine.Rendering
{
	public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}
