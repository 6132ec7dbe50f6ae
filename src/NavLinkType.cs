/*
 * Registers each off-mesh link in two static parallel lists so it can be found from its endpoints.
 * Awake adds this link's NavLinkKey and this component at the same index, and OnDestroy removes
 * both. FindNavLink uses List.IndexOf, which calls NavLinkKey.Equals: endpoints match within 0.1
 * in either direction. UpdateLinkKey rewrites the stored key in place after the link's transforms
 * move.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavLinkType : MonoBehaviour 
{
	internal Entity entity;
	internal UnityEngine.AI.OffMeshLink link;
	public NavLinkTypeEnum linkType = NavLinkTypeEnum.GenericMoveLink;
	internal NavLinkKey key;
	public static List<NavLinkKey> linkKeyList = new List<NavLinkKey>();
	public static List<NavLinkType> linkValueList = new List<NavLinkType>();

	void Awake()
	{
		entity =  GetComponentInParent<Entity>();
		link = GetComponent<UnityEngine.AI.OffMeshLink>();

		key = new NavLinkKey();
		// Requires an OffMeshLink on this object with both start and end transforms assigned.
		key.startPos = link.startTransform.position;
		key.endPos = link.endTransform.position;

		linkKeyList.Add(key);
		linkValueList.Add(this);
	}

	void OnDestroy()
	{
		// Remove by this component's own index so both lists stay in step, even when another key
		// has nearby or swapped endpoints.
		int index = linkValueList.IndexOf(this);
		if (index != -1)
		{
			linkKeyList.RemoveAt(index);
			linkValueList.RemoveAt(index);
		}
	}

	public void UpdateLinkKey()
	{
		if (key != null && link != null)
		{
			key.startPos = link.startTransform.position;
			key.endPos = link.endTransform.position;
		}
	}

	public static NavLinkType FindNavLink(NavLinkKey key)
	{
		// If several registered links match, the earliest registered one is returned.
		int index = linkKeyList.IndexOf(key);
		if (index != -1)
		{
			return linkValueList[index];
		} 
		return null;
	}
}

public class NavLinkKey
{
	public Vector3 startPos = new Vector3();
	public Vector3 endPos = new Vector3();

	public override bool Equals (System.Object obj)
	{
		NavLinkKey o = obj as NavLinkKey;
		// Direction is ignored: a key from A to B equals a key from B to A.
		return (startPos.AlmostEquals(o.startPos, 0.1f) && endPos.AlmostEquals(o.endPos, 0.1f)) ||
			(endPos.AlmostEquals(o.startPos, 0.1f) && startPos.AlmostEquals(o.endPos, 0.1f));
	}

	public override int GetHashCode ()
	{
		int hash = 13;
		hash = (hash * 7) + Mathf.RoundToInt(startPos.x).GetHashCode();
		hash = (hash * 11) + Mathf.RoundToInt(startPos.y).GetHashCode();
		hash = (hash * 13) + Mathf.RoundToInt(startPos.z).GetHashCode();
		hash = (hash * 17) + Mathf.RoundToInt(endPos.x).GetHashCode();
		hash = (hash * 19) + Mathf.RoundToInt(endPos.y).GetHashCode();
		hash = (hash * 23) + Mathf.RoundToInt(endPos.z).GetHashCode();
		return hash;
	}
}
