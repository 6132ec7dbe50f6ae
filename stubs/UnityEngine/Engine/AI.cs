// Stand-in for Unity's navigation (UnityEngine.AI: NavMesh, NavMeshPath, NavMeshHit, NavMeshObstacle, OffMeshLink,
// NavMeshBuilder, and the NavMeshComponents package's NavMeshSurface and NavMeshModifierVolume).
// A stand-in, not the engine: there is no baked mesh, so every point is on it (a NaN position is none) and every path is the straight
// line from start to end.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

	public sealed partial class NavMeshPath
	{
		private Vector3[] m_corners = new Vector3[0];
		public Vector3[] corners { get { return (Vector3[])m_corners.Clone(); } }
		public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

		internal void Set(Vector3[] points, NavMeshPathStatus s) { m_corners = points; status = s; }

		public void ClearCorners() { m_corners = new Vector3[0]; }
	}

	public partial struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public bool hit { get; set; }
	}

	public partial struct NavMeshTriangulation
	{
		public Vector3[] vertices;
		public int[] indices;
		public int[] areas;
	}

	public static partial class NavMesh
	{
		public const int AllAreas = -1;

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.Set(new[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
			return true;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			bool on = !float.IsNaN(sourcePosition.x + sourcePosition.y + sourcePosition.z);
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, hit = on };
			return on;
		}

		// Nothing blocks the line: no hit, and the ray ends at the target.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition, normal = Vector3.zero, distance = Vector3.Distance(sourcePosition, targetPosition), hit = false };
			return false;
		}

		public static NavMeshTriangulation CalculateTriangulation()
		{
			return new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0], areas = new int[0] };
		}
	}

	public sealed partial class NavMeshObstacle : Behaviour
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public sealed partial class OffMeshLink : Behaviour
	{
		public bool activated { get; set; } = true;
		public Transform startTransform { get; set; }
		public Transform endTransform { get; set; }
		public float costOverride { get; set; } = -1f;
		public void UpdatePositions() { }
	}

	public partial struct NavMeshBuildSettings
	{
		public float minRegionArea { get; set; }
	}

	public partial struct NavMeshBuildSource { }

	public sealed partial class NavMeshData : Object { }

	public static partial class NavMeshBuilder
	{
		// Nothing is baked: the data is empty.
		public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
		{
			return new NavMeshData();
		}
	}

	// Stand-in for the NavMeshComponents package's NavMeshSurface and NavMeshModifierVolume: they hold their values.
	public partial class NavMeshSurface : Behaviour
	{
		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
		public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
		public NavMeshData navMeshData { get; set; }
		public NavMeshBuildSettings GetBuildSettings() { return new NavMeshBuildSettings(); }
		public void AddData() { }
		public void RemoveData() { }
		public AsyncOperation UpdateNavMesh(NavMeshData data)
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	public partial class NavMeshModifierVolume : Behaviour
	{
		public Vector3 size { get; set; } = new Vector3(4f, 3f, 4f);
		public Vector3 center { get; set; } = new Vector3(0f, 1f, 0f);
		public int area { get; set; }
	}
}
