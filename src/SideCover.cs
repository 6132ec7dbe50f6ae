using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class SideCover : MonoBehaviour
{
	public Material material;

	/// <summary>
	/// Builds a square base at depth -SizeY, with a side equal to the larger of SizeX and SizeZ.
	/// Four walls run from that base up to the terrain height along the map edges.
	/// </summary>
	public void MakeSideCover(MapData map)
	{
		float max = Mathf.Max(map.SizeX, map.SizeZ);
		Vector3 vector = new Vector3((0f - max) / 2f, -map.SizeY, max / 2f);
		Vector3 vector2 = new Vector3(max / 2f, -map.SizeY, max / 2f);
		Vector3 vector3 = new Vector3((0f - max) / 2f, -map.SizeY, (0f - max) / 2f);
		Vector3 vector4 = new Vector3(max / 2f, -map.SizeY, (0f - max) / 2f);
		List<Vector3> list = new List<Vector3>();
		List<int> list2 = new List<int>();
		list.Add(vector);
		list.Add(vector2);
		list.Add(vector3);
		list.Add(vector4);
		list2.Add(0);
		list2.Add(2);
		list2.Add(3);
		list2.Add(0);
		list2.Add(3);
		list2.Add(1);
		ProcessSide(vector, vector2, ref list, ref list2);
		ProcessSide(vector2, vector4, ref list, ref list2);
		ProcessSide(vector4, vector3, ref list, ref list2);
		ProcessSide(vector3, vector, ref list, ref list2);
		MeshFilter meshFilter = base.gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		mesh.vertices = list.ToArray();
		mesh.triangles = list2.ToArray();
		meshFilter.mesh = mesh;
		// Two-sided shadows let the single-sided walls still cast shadows from either side.
		meshRenderer.shadowCastingMode = ShadowCastingMode.TwoSided;
		meshRenderer.material = material;
		meshRenderer.receiveShadows = false;
		meshRenderer.lightProbeUsage = LightProbeUsage.Off;
	}

	/// <summary>
	/// Splits the side AB into steps of about 0.5 units, each a quad from the bottom edge up to the
	/// terrain. For a side 100 long, the step is 0.005 of the side, giving 200 quads.
	/// </summary>
	private void ProcessSide(Vector3 A, Vector3 B, ref List<Vector3> verts, ref List<int> tris)
	{
		float num = 0.5f / Vector3.Distance(A, B);
		float num2 = 0f;
		Vector3 vector = A;
		Vector3 vector2 = new Vector3(A.x, TerrainSurface.GetInstance().GetHeightAtLocation(A), A.z);
		while (num2 < 1f)
		{
			num2 += num;
			// Snaps the last step to exactly B when fewer than one step remains, so the wall ends
			// at the corner.
			if (1f - num2 < num)
			{
				num2 = 1f;
			}
			Vector3 vector3 = Vector3.Lerp(A, B, num2);
			Vector3 vector4 = new Vector3(vector3.x, TerrainSurface.GetInstance().GetHeightAtLocation(vector3), vector3.z);
			int count = verts.Count;
			verts.Add(vector2);
			verts.Add(vector4);
			verts.Add(vector);
			verts.Add(vector3);
			tris.Add(count);
			tris.Add(count + 2);
			tris.Add(count + 3);
			tris.Add(count);
			tris.Add(count + 3);
			tris.Add(count + 1);
			vector2 = vector4;
			vector = vector3;
		}
	}
}
