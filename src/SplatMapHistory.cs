/*
 * Stores a terrain alpha-map patch with the sample offset it applies at.
 */
using UnityEngine;

public struct SplatMapHistory
{
	public SplatMapHistory(Vector2 offset, float[,,] splatMap)
	{
		this.offset = offset;
		this.splatMap = splatMap;
	}

	public float[,,] splatMap;
	public Vector2 offset;
}
