/*
 * Builds a mesh around the map's border: a square floor at y = -SizeY, as wide as the larger of
 * SizeX and SizeZ and centred on the origin, plus four walls rising from it to the terrain
 * surface. The floor quad comes first, then ProcessSide runs once per edge going round the square,
 * all appending to the same vertex and triangle lists, before a new MeshFilter and MeshRenderer
 * show the mesh with two-sided shadows, no received shadows and no light probes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class SideCover : MonoBehaviour
{
	public Material material;

	public void MakeSideCover(MapData map)
	{
		float max = Mathf.Max(map.SizeX, map.SizeZ);
		Vector3 minXMaxZ = new Vector3((0f - max) / 2f, -map.SizeY, max / 2f);
		Vector3 maxXMaxZ = new Vector3(max / 2f, -map.SizeY, max / 2f);
		Vector3 minXMinZ = new Vector3((0f - max) / 2f, -map.SizeY, (0f - max) / 2f);
		Vector3 maxXMinZ = new Vector3(max / 2f, -map.SizeY, (0f - max) / 2f);
		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		verts.Add(minXMaxZ);
		verts.Add(maxXMaxZ);
		verts.Add(minXMinZ);
		verts.Add(maxXMinZ);
		tris.Add(0);
		tris.Add(2);
		tris.Add(3);
		tris.Add(0);
		tris.Add(3);
		tris.Add(1);
		ProcessSide(minXMaxZ, maxXMaxZ, ref verts, ref tris);
		ProcessSide(maxXMaxZ, maxXMinZ, ref verts, ref tris);
		ProcessSide(maxXMinZ, minXMinZ, ref verts, ref tris);
		ProcessSide(minXMinZ, minXMaxZ, ref verts, ref tris);
		MeshFilter meshFilter = base.gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		mesh.triangles = tris.ToArray();
		meshFilter.mesh = mesh;
		meshRenderer.shadowCastingMode = ShadowCastingMode.TwoSided;
		meshRenderer.material = material;
		meshRenderer.receiveShadows = false;
		meshRenderer.lightProbeUsage = LightProbeUsage.Off;
	}

	private void ProcessSide(Vector3 A, Vector3 B, ref List<Vector3> verts, ref List<int> tris)
	{
		// Step is the fraction of the edge per 0.5 units; e.g. a 100-unit edge gives 0.005, about
		// 200 quads, each with four unshared vertices.
		float step = 0.5f / Vector3.Distance(A, B);
		float t = 0f;
		Vector3 prevBottom = A;
		Vector3 prevTop = new Vector3(A.x, TerrainSurface.GetInstance().GetHeightAtLocation(A), A.z);
		while (t < 1f)
		{
			t += step;
			// Snaps the final step to exactly 1 when less than one step remains, so each wall ends
			// at B.
			if (1f - t < step)
			{
				t = 1f;
			}
			Vector3 bottom = Vector3.Lerp(A, B, t);
			Vector3 top = new Vector3(bottom.x, TerrainSurface.GetInstance().GetHeightAtLocation(bottom), bottom.z);
			int count = verts.Count;
			verts.Add(prevTop);
			verts.Add(top);
			verts.Add(prevBottom);
			verts.Add(bottom);
			tris.Add(count);
			tris.Add(count + 2);
			tris.Add(count + 3);
			tris.Add(count);
			tris.Add(count + 3);
			tris.Add(count + 1);
			prevTop = top;
			prevBottom = bottom;
		}
	}
}
