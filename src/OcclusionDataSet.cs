/*
 * Holds one occlusion set's objects as both a hash set and a list, plus the bounds and
 * above-ground flag Init computes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OcclusionDataSet
{
	public bool aboveGround;

	public HashSet<GameObject> dataSet;

	public List<GameObject> dataList;

	public Vector3 center;

	public float boundsRadius;

	private static Predicate<GameObject> kv;

	public OcclusionDataSet()
	{
		dataSet = new HashSet<GameObject>();
		dataList = new List<GameObject>();
	}

	/// <summary>
	/// Adopts the given set itself, not a copy, minus destroyed objects; center is the mean
	/// position, boundsRadius the farthest member distance, and aboveGround is only ever set, never
	/// cleared.
	/// </summary>
	public OcclusionDataSet Init(HashSet<GameObject> dataSet)
	{
		this.dataSet = dataSet;
		dataSet.RemoveWhere(IsDeleted);
		center = new Vector3(0f, 0f, 0f);
		foreach (GameObject item in dataSet)
		{
			dataList.Add(item);
			center += item.transform.position;
		}
		// An empty set gives 0/0 here, so center is NaN and boundsRadius stays 0.
		center /= dataSet.Count;
		float radius = 0f;
		foreach (GameObject item2 in dataSet)
		{
			float distance = Vector3.Distance(center, item2.transform.position);
			if (distance > radius)
			{
				radius = distance;
			}
			aboveGround |= OcclusionData.IsObjectAboveGround(item2);
		}
		boundsRadius = radius;
		return this;
	}

	private static bool IsDeleted(GameObject obj)
	{
		return obj == null;
	}
}
