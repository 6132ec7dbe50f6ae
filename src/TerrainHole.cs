/*
 * Entity whose size is its body transform's local scale, saved under the key TerrainHoleSize and
 * reapplied through SetSize on load.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainHole : Entity
{
	public Transform body;

	public override void Awake()
	{
		base.Awake();
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity(serializedState);
		Vector3Serializer value = new Vector3Serializer(body.localScale);
		serializedState.Add("TerrainHoleSize", value);
	}

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		// Without the key, the current size is left as is.
		if (serializedState.ContainsKey("TerrainHoleSize"))
		{
			Vector3 v = ((Vector3Serializer)serializedState["TerrainHoleSize"]).V3;
			SetSize(v);
		}
	}

	public Vector3 GetSize()
	{
		return body.localScale;
	}

	public void SetSize(Vector3 size)
	{
		body.localScale = size;
		// Offsets the body upward by half its height; e.g. size y 4 gives local y 2.
		body.localPosition = new Vector3(0f, size.y / 2f, 0f);
	}
}
