/*
 * Splits level geometry into occlusion sets of touching pieces and tracks which set each
 * registered object is in. Scan rebuilds everything: the terrain becomes set 0, Discover
 * flood-fills from each tile's root and merges any sets it reaches, and each Entity then goes
 * through RegisterDynamicObject; progress runs from 0 to 100 and the coroutine yields when the
 * shared loading timer passes its batch time. A saved layout is rebuilt instead with
 * InitLoadingDataSets, then LoadObject per object, then FinishLoadingObjects. Methods that add an
 * object to a set also point reverseLookupTable at that set. Awake sets the singleton and the
 * layer values that all queries and GetRoot use, so it must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(RoofPoppingManager))]
public class OcclusionData : MonoBehaviour
{
	private const int BATCH_SIZE = 5;

	/// <summary>
	/// Layer mask used by every ray and overlap query in this class, built in Awake from five named
	/// layers.
	/// </summary>
	private int discoveryLayerMask;

	private static int occlusionLayer;

	/// <summary>
	/// After Scan or InitLoadingDataSets, index 0 is the terrain set; later positions shift when
	/// Discover or unregistering removes sets.
	/// </summary>
	public List<OcclusionDataSet> dataSets = new List<OcclusionDataSet>();

	public Dictionary<GameObject, OcclusionDataSet> reverseLookupTable = new Dictionary<GameObject, OcclusionDataSet>();

	private static OcclusionData instance;

	public static OcclusionData GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
		discoveryLayerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque") | (1 << LayerMask.NameToLayer("EnvironmentTransparent") | (1 << LayerMask.NameToLayer("MiniMap") | (1 << LayerMask.NameToLayer("Object") | 1 << LayerMask.NameToLayer("RoofPopTrigger")))));
		occlusionLayer = LayerMask.NameToLayer("OcclusionGroup");
	}

	public IEnumerator Scan(Action<float> progressUpdate)
	{
		UnityEngine.Debug.Log("Scanning occlusion data");
		Utilities.loadingTimer.Start();
		Stopwatch timer = new Stopwatch();
		timer.Start();
		dataSets = new List<OcclusionDataSet>();
		reverseLookupTable.Clear();
		OcclusionDataSet terrainSet = new OcclusionDataSet();
		HashSet<GameObject> terrainObjSet = new HashSet<GameObject>();
		terrainObjSet.Add(Terrain.activeTerrain.gameObject);
		terrainSet.Init(terrainObjSet);
		terrainSet.aboveGround = true;
		dataSets.Add(terrainSet);
		reverseLookupTable.Add(Terrain.activeTerrain.gameObject, terrainSet);
		TileMetadata[] tiles = UnityEngine.Object.FindObjectsOfType<TileMetadata>();
		GameObject[] tileObjects = new GameObject[tiles.Length];
		for (int j = 0; j < tiles.Length; j++)
		{
			// Tiles can share a root, so tileObjects may repeat; Discover returns early for roots
			// already in a set.
			GameObject root = GetRoot(tiles[j].gameObject);
			tileObjects[j] = root;
		}
		UnityEngine.Debug.Log("Found " + tileObjects.Length + " possible objects");
		if (progressUpdate != null)
		{
			progressUpdate(20f);
		}
		yield return null;
		Array.Sort(tileObjects, delegate(GameObject a, GameObject b)
		{
			int xOrder = a.transform.position.x.CompareTo(b.transform.position.x);
			int yOrder = a.transform.position.y.CompareTo(b.transform.position.y);
			int zOrder = a.transform.position.z.CompareTo(b.transform.position.z);
			return (xOrder == 0) ? ((zOrder != 0) ? zOrder : ((yOrder != 0) ? yOrder : 0)) : xOrder;
		});
		for (int i = 0; i < tileObjects.Length; i++)
		{
			GameObject obj = tileObjects[i];
			Discover(obj);
			// Yields only once the shared loadingTimer passes Utilities.loadingbatchTime, so many
			// tiles can be discovered in one frame.
			if ((float)Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime)
			{
				if (progressUpdate != null)
				{
					// Tile progress fills 20 to 80; e.g. i = 50 of 100 gives 20 + 0.5 * 60 = 50.
					progressUpdate(20f + (float)i * 1f / (float)tileObjects.Length * 60f);
				}
				Utilities.loadingTimer.Reset();
				Utilities.loadingTimer.Start();
				yield return null;
			}
		}
		UnityEngine.Debug.Log("Done scanning occlusion data. Found " + dataSets.Count + " sets. Took " + timer.ElapsedMilliseconds + " ms.");
		// Entities are placed only after all tile sets exist, so their ray and overlap hits can
		// resolve to a set; their progress fills 80 to 100.
		Entity[] entities = UnityEngine.Object.FindObjectsOfType<Entity>();
		yield return null;
		for (int k = 0; k < entities.Length; k++)
		{
			Entity entity = entities[k];
			RegisterDynamicObject(entity.gameObject);
			if ((float)Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime)
			{
				if (progressUpdate != null)
				{
					progressUpdate(80f + (float)k * 1f / (float)entities.Length * 20f);
				}
				Utilities.loadingTimer.Reset();
				Utilities.loadingTimer.Start();
				yield return null;
			}
		}
		if (progressUpdate != null)
		{
			progressUpdate(100f);
		}
		yield return null;
	}

	/// <summary>
	/// Prepares a load: set 0 is the initialised terrain set, followed by datasets - 1 empty sets
	/// for LoadObject; datasets of 0 or 1 leaves only the terrain set.
	/// </summary>
	public void InitLoadingDataSets(int datasets)
	{
		dataSets = new List<OcclusionDataSet>();
		reverseLookupTable = new Dictionary<GameObject, OcclusionDataSet>();
		OcclusionDataSet occlusionDataSet = new OcclusionDataSet();
		HashSet<GameObject> hashSet = new HashSet<GameObject>();
		hashSet.Add(Terrain.activeTerrain.gameObject);
		occlusionDataSet.Init(hashSet);
		occlusionDataSet.aboveGround = true;
		dataSets.Add(occlusionDataSet);
		reverseLookupTable.Add(Terrain.activeTerrain.gameObject, occlusionDataSet);
		for (int i = 1; i < datasets; i++)
		{
			dataSets.Add(new OcclusionDataSet());
		}
	}

	/// <summary>
	/// Adds obj without computing bounds, which FinishLoadingObjects does later; Dictionary.Add
	/// throws if obj is already in the table.
	/// </summary>
	public void LoadObject(GameObject obj, int setIndex)
	{
		OcclusionDataSet occlusionDataSet = dataSets[setIndex];
		occlusionDataSet.dataList.Add(obj);
		occlusionDataSet.dataSet.Add(obj);
		reverseLookupTable.Add(obj, occlusionDataSet);
	}

	public void FinishLoadingObjects()
	{
		// Starts at 1 because set 0 was initialised already; each later set hands its own dataSet
		// to Init for center, radius and aboveGround.
		for (int i = 1; i < dataSets.Count; i++)
		{
			dataSets[i].Init(dataSets[i].dataSet);
		}
	}

	public OcclusionDataSet GetContainingSet(GameObject obj)
	{
		if (reverseLookupTable.ContainsKey(obj))
		{
			return reverseLookupTable[obj];
		}
		return null;
	}

	public int GetContainingSetIndex(GameObject obj)
	{
		int count = dataSets.Count;
		for (int i = 0; i < count; i++)
		{
			OcclusionDataSet occlusionDataSet = dataSets[i];
			if (occlusionDataSet.dataSet.Contains(obj))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Flood fill from startTile that gathers touching roots into one new set; does nothing if
	/// startTile already has a set.
	/// </summary>
	public void Discover(GameObject startTile)
	{
		if (GetContainingSet(startTile) != null)
		{
			return;
		}
		HashSet<GameObject> members = new HashSet<GameObject>();
		HashSet<OcclusionDataSet> mergedSets = new HashSet<OcclusionDataSet>();
		HashSet<GameObject> queued = new HashSet<GameObject>();
		List<GameObject> frontier = new List<GameObject>();
		queued.Add(startTile);
		frontier.Add(startTile);
		GameObject terrainObject = UnityEngine.Object.FindObjectOfType<Terrain>().gameObject;
		bool startAboveGround = IsObjectAboveGround(startTile);
		while (frontier.Count > 0)
		{
			GameObject current = frontier[0];
			frontier.Remove(current);
			queued.Remove(current);
			OcclusionDataSet containingSet = GetContainingSet(current);
			// An object already in a set is not expanded: its whole set is absorbed once, and that
			// set is later removed from dataSets in favour of the new one.
			if (containingSet != null)
			{
				if (!mergedSets.Contains(containingSet))
				{
					mergedSets.Add(containingSet);
					members.UnionWith(containingSet.dataSet);
				}
				continue;
			}
			if (!members.Contains(current))
			{
				members.Add(current);
			}
			List<Collider> overlaps = new List<Collider>();
			// Two spheres of radius 1.6, at the object and 1.5 above it; e.g. at y = 5 they reach
			// colliders from y 3.4 to 8.1.
			Collider[] collection = Physics.OverlapSphere(current.transform.position, 1.6f, discoveryLayerMask);
			overlaps.AddRange(collection);
			collection = Physics.OverlapSphere(current.transform.position + Vector3.up * 1.5f, 1.6f, discoveryLayerMask);
			overlaps.AddRange(collection);
			for (int i = 0; i < overlaps.Count; i++)
			{
				Collider collider = overlaps[i];
				GameObject root = GetRoot(collider.transform.gameObject);
				// Terrain is never followed, and only roots on the same side of the ground as
				// startTile are, so above-ground and below-ground pieces form separate sets.
				if (!(members.Contains(root) || queued.Contains(root) || root == terrainObject))
				{
					bool rootAboveGround = IsObjectAboveGround(root);
					if (startAboveGround == rootAboveGround)
					{
						frontier.Add(root);
						queued.Add(root);
					}
				}
			}
		}
		foreach (OcclusionDataSet mergedSet in mergedSets)
		{
			dataSets.Remove(mergedSet);
		}
		OcclusionDataSet newSet = new OcclusionDataSet().Init(members);
		dataSets.Add(newSet);
		// Repoints every member, including those taken from merged sets, at the new set.
		foreach (GameObject member in newSet.dataList)
		{
			if (reverseLookupTable.ContainsKey(member))
			{
				reverseLookupTable[member] = newSet;
			}
			else
			{
				reverseLookupTable.Add(member, newSet);
			}
		}
	}

	/// <summary>
	/// True when the terrain height there is at most 0.25 above the object; e.g. terrain 10 gives
	/// true at y 9.8 and false at y 9.7.
	/// </summary>
	public static bool IsObjectAboveGround(GameObject obj)
	{
		float heightAtLocation = TerrainSurface.GetInstance().GetHeightAtLocation(obj.transform.position);
		return heightAtLocation <= obj.transform.position.y + 0.25f;
	}

	/// <summary>
	/// Climbs until the scene root or a child of an occlusion-layer object; e.g. Group (occlusion
	/// layer) &gt; House &gt; Wall maps Wall to House.
	/// </summary>
	public static GameObject GetRoot(GameObject gameObject)
	{
		Transform transform = gameObject.transform;
		while (transform.parent != null && transform.parent.gameObject.layer != occlusionLayer)
		{
			transform = transform.parent;
		}
		return transform.gameObject;
	}

	/// <summary>
	/// Places obj into the set of whatever lies under it, within 3.2 below to 1 above its position.
	/// Failing that it uses the first overlapping set, and then the terrain set. The reverse lookup
	/// table is updated to the chosen set.
	/// </summary>
	public void RegisterDynamicObject(GameObject obj)
	{
		RaycastHit hitInfo;
		Ray ray = new Ray(obj.transform.position + Vector3.up, Vector3.down);
		if (Physics.Raycast(ray, out hitInfo, 4.2f, discoveryLayerMask))
		{
			GameObject root = GetRoot(hitInfo.collider.gameObject);
			OcclusionDataSet containingSet = GetContainingSet(root);
			if (containingSet != null)
			{
				containingSet.dataList.Add(obj);
				containingSet.dataSet.Add(obj);
				reverseLookupTable[obj] = containingSet;
			}
			// Any ray hit ends the method even when the hit root has no set, and likewise any
			// overlap skips the terrain fallback; each fallback runs only when the previous query
			// hits nothing.
			return;
		}
		int hitCount = Physics.OverlapSphereNonAlloc(obj.transform.position, 0.5f, Utilities.overlapColliderBuffer, discoveryLayerMask);
		if (hitCount > 0)
		{
			for (int i = 0; i < hitCount; i++)
			{
				GameObject root2 = GetRoot(Utilities.overlapColliderBuffer[i].gameObject);
				OcclusionDataSet containingSet2 = GetContainingSet(root2);
				if (containingSet2 != null)
				{
					containingSet2.dataList.Add(obj);
					containingSet2.dataSet.Add(obj);
					reverseLookupTable[obj] = containingSet2;
					break;
				}
			}
			return;
		}
		OcclusionDataSet containingSet3 = GetContainingSet(Terrain.activeTerrain.gameObject);
		if (containingSet3 != null)
		{
			containingSet3.dataList.Add(obj);
			containingSet3.dataSet.Add(obj);
			reverseLookupTable[obj] = containingSet3;
		}
	}

	/// <summary>
	/// Removes obj from its set and the table, dropping a set left empty from dataSets; objects
	/// with no set are ignored.
	/// </summary>
	public void UnRegisterDynamicObject(GameObject obj)
	{
		OcclusionDataSet containingSet = GetContainingSet(obj.gameObject);
		if (containingSet != null)
		{
			containingSet.dataList.Remove(obj);
			containingSet.dataSet.Remove(obj);
			if (containingSet.dataSet.Count == 0)
			{
				dataSets.Remove(containingSet);
			}
			reverseLookupTable.Remove(obj);
		}
	}

	/// <summary>
	/// Moves obj to the set of the root hit from 0.1 above to 2.9 below it. With no hit, or a hit
	/// in the same set, nothing changes and the current set, possibly null, is returned.
	/// </summary>
	public OcclusionDataSet UpdateMovingObject(GameObject obj)
	{
		OcclusionDataSet containingSet = GetContainingSet(obj.gameObject);
		RaycastHit hitInfo;
		Ray ray = new Ray(obj.transform.position + Vector3.up * 0.1f, Vector3.down);
		if (Physics.Raycast(ray, out hitInfo, 3f, discoveryLayerMask))
		{
			GameObject root = GetRoot(hitInfo.collider.gameObject);
			OcclusionDataSet containingSet2 = GetContainingSet(root);
			if (containingSet != containingSet2)
			{
				if (containingSet != null)
				{
					containingSet.dataList.Remove(obj);
					containingSet.dataSet.Remove(obj);
					if (containingSet.dataSet.Count == 0)
					{
						dataSets.Remove(containingSet);
					}
				}
				if (containingSet2 != null)
				{
					containingSet2.dataList.Add(obj);
					containingSet2.dataSet.Add(obj);
					reverseLookupTable[obj] = containingSet2;
					return containingSet2;
				}
			}
		}
		return containingSet;
	}
}
