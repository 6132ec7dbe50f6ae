/*
 * Carries one shot's data across serialization: positions, shooter and ammo item, plus results.
 */
using System;
using UnityEngine;

[Serializable]
public class ShotHolder
{
	[NonSerialized]
	public DestructibleEntity shooter;

	public int shooterId;

	[NonSerialized]
	public Vector3 targetLocation;

	public Vector3Serializer serializedTargetLoc;

	[NonSerialized]
	public Vector3 originalTarget;

	public Vector3Serializer serializedoriginalTarget;

	[NonSerialized]
	public Item usedAmmoItem;

	public int serializedAmmoId;

	public ShotResult[] shotResults;

	/// <summary>
	/// Rebuilds the non-serialized fields from the serialized vectors and ids after
	/// deserialization. shotResults must not be null.
	/// </summary>
	public void PostDeserialize()
	{
		targetLocation = serializedTargetLoc.V3;
		originalTarget = serializedoriginalTarget.V3;
		usedAmmoItem = Utilities.FindItemById(serializedAmmoId);
		shooter = (DestructibleEntity)Utilities.FindEntityById(shooterId);
		foreach (ShotResult shotResult in shotResults)
		{
			shotResult.PostDeserialize();
		}
	}

	/// <summary>
	/// Writes the ids and vectors before serialization. A missing ammo item or shooter is stored as
	/// 0. shotResults must not be null.
	/// </summary>
	public void PreSerialize()
	{
		serializedTargetLoc = default(Vector3Serializer);
		serializedTargetLoc.Fill(targetLocation);
		serializedoriginalTarget = default(Vector3Serializer);
		serializedoriginalTarget.Fill(originalTarget);
		if (usedAmmoItem != null)
		{
			// The item is stored by its network view id.
			serializedAmmoId = usedAmmoItem.photonView.viewID;
		}
		else
		{
			serializedAmmoId = 0;
		}
		shooterId = ((shooter == null) ? 0 : shooter.photonView.viewID);
		foreach (ShotResult shotResult in shotResults)
		{
			shotResult.PreSerialize();
		}
	}
}
