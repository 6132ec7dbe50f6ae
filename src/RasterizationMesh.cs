/*
 * Mesh data for rasterization: vertex and triangle arrays with their counts, bounds, an area value
 * and a matrix that starts as identity. RecalculateBounds refits bounds around the vertices after
 * they are transformed by matrix.
 */
using UnityEngine;

public class RasterizationMesh
{
	public MeshFilter original;
	public int area;
	public Vector3[] vertices;
	public int[] triangles;
	public int numVertices;
	public int numTriangles;
	public Bounds bounds;
	public Matrix4x4 matrix;

	public RasterizationMesh(Vector3[] vertices, int[] triangles, Bounds bounds)
	{
		this.vertices = vertices;
		this.numVertices = vertices.Length;
		this.triangles = triangles;
		// This counts entries in the index array, so three indices describe each triangle.
		this.numTriangles = triangles.Length;
		this.bounds = bounds;
		this.original = null;
		this.area = 0;
		this.matrix = Matrix4x4.identity;
	}

	//Recalculate bounds from the transformed vertices
	public void RecalculateBounds ()
	{
		// Needs at least one vertex. Starting from the first transformed point with zero size
		// keeps the world origin out of the bounds.
		var b = new Bounds(matrix.MultiplyPoint3x4(vertices[0]), Vector3.zero);
		for (int i = 1; i < numVertices; i++)
		{
			b.Encapsulate(matrix.MultiplyPoint3x4(vertices[i]));
		}
		bounds = b;
	}
}
