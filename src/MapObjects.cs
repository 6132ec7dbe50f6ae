/*
 * Serializable snapshot of the tiles and entities placed on a map, grouped by asset. Each
 * TileInstances or EntityInstances holds one assetID and the list of its placements. Position and
 * rotation are kept as plain float structs that copy Unity's Vector3 and Quaternion, and V3 and Q
 * rebuild the Unity values.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MapObjects
{
	public List<TileInstances> tiles;
	public int numOcclusionSets;
	public List<EntityInstances> entities;
}

[System.Serializable]
public class TileInstances
{
	public int assetID;
	public List<TileInstance> instances;
	public TileInstances(int assetID)
	{
		this.assetID = assetID;
		this.instances = new List<TileInstance>();
	}
}

[System.Serializable]
public class TileInstance
{
	public Vector3Serializer position;
	public QuaternionSerializer rotation;
	/// <summary>
	/// Defaults to -1 when the tile is not assigned to an occlusion group.
	/// </summary>
	public short occlusionGroupIndex = -1;
}

[System.Serializable]
public class EntityInstances
{
	public int assetID;
	public List<EntityInstance> instances;
	public EntityInstances(int assetID)
	{
		this.assetID = assetID;
		this.instances = new List<EntityInstance>();
	}
}

[System.Serializable]
public class EntityInstance
{
	public int instanceId;
	public Vector3Serializer position;
	public QuaternionSerializer rotation;
	/// <summary>
	/// Per-instance state keyed by string. Its values are typed only as object.
	/// </summary>
	public Dictionary<string, object> serializedState;
}

//Serialization helper structs

[System.Serializable]
public struct Vector3Serializer
{
	public float x,y,z;
	public Vector3Serializer(Vector3 v3)
	{
		x = v3.x;
		y = v3.y;
		z = v3.z;
	}

	/// <summary>
	/// Overwrites this struct's fields in place. Because it is a struct, Fill on a copy leaves the
	/// original unchanged.
	/// </summary>
	public void Fill(Vector3 v3)
	{
		x = v3.x;
		y = v3.y;
		z = v3.z;
	}

	public Vector3 V3
	{
		get
		{
			return new Vector3(x,y,z);
		}
	}

	public static Vector3Serializer zero = new Vector3Serializer(Vector3.zero);
}

[System.Serializable]
public struct QuaternionSerializer
{
	public float x,y,z,w;
	public QuaternionSerializer(Quaternion q)
	{
		x = q.x;
		y = q.y;
		z = q.z;
		w = q.w;
	}

	public void Fill(Quaternion q)
	{
		x = q.x;
		y = q.y;
		z = q.z;
		w = q.w;
	}

	public Quaternion Q
	{
		get
		{
			return new Quaternion(x,y,z,w);
		}
	}
}
