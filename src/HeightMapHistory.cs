/*
 * Stores a terrain height patch with the sample offset it applies at.
 */
using UnityEngine;

public struct HeightMapHistory
{
	public HeightMapHistory(Vector2 offset, float[,] heightMap)
	{
		this.offset = offset;
		this.heightMap = heightMap;
	}

	public float[,] heightMap;
	public Vector2 offset;
}
