/*
 * Moves a pooled shot visual from source to target and applies its impact when it arrives. The
 * caller sets the positions and shooter, adds targets with AddShotTarget or SetShotHolder, then
 * calls StartProjectile. Update moves the object each frame, in a straight line or in a grenade
 * arc. On arrival it plays per-target effects and, on the master client, applies the ShotHolder's
 * shot results and explosion push. It then handles the ammo item according to impactAction and
 * returns the object to the AssetDB pool after destroyDelay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Projectile : Photon.MonoBehaviour
{
	[AssetID(AssetRefType.Projectile)]
	public int assetID;

	/// <summary>
	/// True while in flight. Update does nothing while it is false, and arrival clears it so the
	/// impact runs once.
	/// </summary>
	internal bool active;

	/// <summary>
	/// Grenade arc progress. 0 is at sourceLocation and 1 is at originalTarget.
	/// </summary>
	private float lerpCounter;

	private float distance;

	/// <summary>
	/// Arc progress at which a grenade counts as arrived, worked out in StartProjectile.
	/// </summary>
	private float lerpEnd;

	internal Vector3 sourceLocation;

	internal Vector3 targetLocation;

	internal Vector3 originalTarget;

	/// <summary>
	/// Position before this frame's move. DropTrap uses it for the travel direction.
	/// </summary>
	internal Vector3 lastPosition;

	/// <summary>
	/// Offset from the target limb bone in the bone's local space, so a followed hit point turns
	/// with the limb.
	/// </summary>
	internal Vector3 targetLimbOffset;

	/// <summary>
	/// Targets that get visual impact effects. Real damage comes from shotHolder.shotResults
	/// instead.
	/// </summary>
	private List<ProjectileTarget> shotTargets;

	internal VisualDamageType visualDamageType;

	internal Item usedAmmoItem;

	internal DestructibleEntity shooter;

	internal DestructibleEntity target;

	/// <summary>
	/// Passed to effect Play calls.
	/// </summary>
	internal bool relevant;

	internal Limb targetLimb;

	internal ShotHolder shotHolder;

	internal AttackData attackData;

	public float speed;

	public ImpactAtion impactAction;

	public float destroyDelay;

	public bool reclaimable;

	[Tooltip("Local space offset. Attached model will be moved by this amount in local space on destructible entities. Not buidlings")]
	public Vector3 reclaimablePositionOffset;

	public bool followTarget;

	public bool playImpactFxOnTarget;

	public bool playImpactFxOnWall;

	public bool penetrateToWall;

	[AssetRef(AssetRefType.SpecialFX)]
	public int impactFxID;

	public bool setFloorNormalOnImpactFx;

	public bool grenadeArc;

	private LineRenderer[] linerenderers;

	private ParticleSystem[] particles;

	public Renderer[] disableOnImpact;

	/// <summary>
	/// Set when the shooter was hidden by roof popping at launch. Update shows the projectile again
	/// once its position is no longer hidden.
	/// </summary>
	private bool popped;

	private void Awake()
	{
		// Cached once so pooled reuse can toggle these without searching again.
		linerenderers = GetComponentsInChildren<LineRenderer>();
		particles = GetComponentsInChildren<ParticleSystem>();
		shotTargets = new List<ProjectileTarget>(5);
	}

	/// <summary>
	/// sourceLocation, originalTarget, targetLocation and shooter must be set before the call.
	/// shooter must not be null.
	/// </summary>
	public void StartProjectile()
	{
		active = true;
		lerpCounter = 0f;
		// This is the full shot length. The grenade arc always spans source to originalTarget.
		distance = (originalTarget - sourceLocation).magnitude;
		if (!originalTarget.Equals(targetLocation))
		{
			// Gives the fraction of the arc at which targetLocation lies. When the two targets are
			// the same, the arc ends at 1.
			lerpEnd = Utilities.InverseLerp(sourceLocation, originalTarget, targetLocation);
		}
		else
		{
			lerpEnd = 1f;
		}
		for (int i = 0; i < linerenderers.Length; i++)
		{
			linerenderers[i].enabled = true;
		}
		for (int j = 0; j < particles.Length; j++)
		{
			// The particles are stopped, rewound and cleared before playing, so a reused pooled
			// instance does not show its last flight's particles.
			particles[j].Stop(true);
			particles[j].time = 0f;
			particles[j].Clear(true);
			particles[j].Play(true);
		}
		for (int k = 0; k < disableOnImpact.Length; k++)
		{
			disableOnImpact[k].enabled = true;
		}
		if (shooter.IsPopped())
		{
			popped = true;
			Utilities.SetObjectVisibility(base.gameObject, false);
		}
	}

	/// <summary>
	/// Each call adds to shotTargets, including one with a null entity. Only the first non-null
	/// entity becomes the target that is followed.
	/// </summary>
	public void AddShotTarget(DestructibleEntity targetEntity, Limb limbMask, HitType hitType)
	{
		shotTargets.Add(new ProjectileTarget(targetEntity, limbMask, hitType));
		if (target == null && targetEntity != null)
		{
			target = targetEntity;
			targetLimb = Utilities.GetFirstLimbFromMask(limbMask);
			// A random surface point on the first limb in the mask is stored relative to the bone
			// and turned into bone-local space.
			targetLimbOffset = target.GetLimbBone(targetLimb).InverseTransformDirection(target.GetRandomLimbSurfacePoint(targetLimb, base.transform.position) - target.GetLimbBone(targetLimb).position);
		}
	}

	public void SetShotHolder(ShotHolder shotHolder)
	{
		this.shotHolder = shotHolder;
		// Only the first shot result picks the target. With no results, the target is null and the
		// limb is none.
		target = ((shotHolder.shotResults != null && shotHolder.shotResults.Length > 0) ? shotHolder.shotResults[0].target : null);
		targetLimb = ((target != null) ? Utilities.GetFirstLimbFromMask(shotHolder.shotResults[0].limbMask) : Limb.none);
		// The offset is only needed when the projectile follows its target.
		if (target != null && followTarget)
		{
			targetLimbOffset = target.GetLimbBone(targetLimb).InverseTransformDirection(target.GetRandomLimbSurfacePoint(targetLimb, base.transform.position) - target.GetLimbBone(targetLimb).position);
		}
	}

	private void Update()
	{
		if (!active)
		{
			return;
		}
		lastPosition = base.transform.position;
		if (!penetrateToWall && target != null && followTarget)
		{
			// The aim point is rebuilt from the bone each frame, so the projectile tracks a moving
			// limb.
			targetLocation = target.GetLimbBone(targetLimb).position + target.GetLimbBone(targetLimb).TransformDirection(targetLimbOffset);
		}
		if (grenadeArc)
		{
			// Progress grows by speed/distance per second. With distance 10 and speed 5 it grows
			// 0.5 per second, so the arc takes 2 s.
			lerpCounter += 1f / (distance / speed) * Time.deltaTime;
			// The peak height is half the distance, capped at 3. Distance 4 gives a peak of 2, and
			// distance 10 gives 3.
			float arcHeight = Mathf.Clamp(distance / 2f, 0f, 3f);
			// sin(progress·π) is 0 at both ends and 1 at the midpoint, which lifts the linear path
			// into an arc.
			base.transform.position = Vector3.Lerp(sourceLocation, originalTarget, lerpCounter) + Vector3.up * Mathf.Sin(lerpCounter * (float)Math.PI) * arcHeight;
		}
		else
		{
			// MoveTowards never overshoots, so straight shots settle exactly on targetLocation.
			base.transform.position = Vector3.MoveTowards(base.transform.position, targetLocation, Time.deltaTime * speed);
		}
		if (popped && !RoofPoppingManager.ShouldEntityBeHidden(RoofPoppingManager.GetInstance().roofPoppingY, base.transform.position))
		{
			Utilities.SetObjectVisibility(base.gameObject, true);
		}
		// The shot arrives when it is within about 0.316 units (squared 0.1) of targetLocation, or
		// when a grenade's progress passes lerpEnd. Until then the method returns.
		if (!((base.transform.position - targetLocation).sqrMagnitude <= 0.1f) && (!grenadeArc || lerpCounter <= lerpEnd))
		{
			return;
		}
		active = false;
		try
		{
			// Errors in damage or effects are logged, so the cleanup and return to the pool below
			// still run.
			DoDamageAndPlayEffects(shotTargets);
		}
		catch (Exception ex)
		{
			Debug.LogError("Projectile hit error:");
			Debug.LogException(ex);
		}
		for (int i = 0; i < disableOnImpact.Length; i++)
		{
			disableOnImpact[i].enabled = false;
		}
		if (impactFxID != AssetDB.ASSET_ID_NONE)
		{
			// This is the default rotation when no floor normal is found.
			Quaternion impactRotation = Quaternion.Inverse(base.transform.rotation);
			RaycastHit hitInfo;
			// The ray runs from half a unit above the impact point to one unit below it.
			if (setFloorNormalOnImpactFx && LOSManager.GetInstance().RayCast(base.transform.position + Vector3.up / 2f, base.transform.position - Vector3.up, out hitInfo))
			{
				Vector3 tangent = Vector3.Cross(-hitInfo.normal, Vector3.right);
				// The effect's up axis is aligned to the floor normal.
				impactRotation = Quaternion.LookRotation(hitInfo.point + tangent, hitInfo.normal);
			}
			GameObject pooledInstance = AssetDB.GetInstance().GetPooledInstance<SpecialEffect>(impactFxID, base.transform.position, impactRotation);
			SpecialEffect component = pooledInstance.GetComponent<SpecialEffect>();
			component.Play(relevant);
		}
		if (impactAction == ImpactAtion.Destroy)
		{
			// Only the master client destroys the networked ammo item.
			if (PhotonNetwork.isMasterClient && usedAmmoItem != null)
			{
				GameManager.GetInstance().NetDestroy(usedAmmoItem.gameObject);
			}
		}
		else if (impactAction == ImpactAtion.AttachReclaimable)
		{
			if (usedAmmoItem != null)
			{
				// On a destructible target the projectile is parented to the limb bone. The item
				// is added as reclaimable at a spot offset by 0.5–1.5 times
				// reclaimablePositionOffset.
				if (target is DestructibleEntity && reclaimable)
				{
					base.gameObject.transform.parent = target.GetLimbBone(targetLimb).transform;
					if (usedAmmoItem != null)
					{
						target.AddReclaimable(usedAmmoItem, base.transform.position + base.transform.TransformDirection(reclaimablePositionOffset * UnityEngine.Random.Range(0.5f, 1.5f)), base.transform.rotation, targetLimb);
					}
				}
				else if (PhotonNetwork.isMasterClient && reclaimable)
				{
					// When there is no destructible target, the master client drops the item where
					// the projectile hit.
					usedAmmoItem.Drop(base.transform.position, base.transform.rotation, false, Vector3.zero, shotHolder.shooter.photonView.viewID, -1, false);
				}
			}
		}
		else if (impactAction == ImpactAtion.DropTrap && usedAmmoItem != null && PhotonNetwork.isMasterClient)
		{
			Vector3 normalized = (base.transform.position - lastPosition).normalized;
			// If the projectile is still more than 0.5 units from the target, the drop velocity is
			// the unit travel direction. Otherwise it is that direction scaled by the full shot
			// length.
			Vector3 velocity = ((targetLocation - base.transform.position).sqrMagnitude > 0.25f) ? normalized : (normalized * (targetLocation - sourceLocation).magnitude);
			usedAmmoItem.photonView.RPC("ActivateTrap", PhotonTargets.All, shotHolder.shooter.GetOwnerPlayerID(), shotHolder.shooter.photonView.viewID, 0);
			// The trap is dropped 0.2 units back along the travel direction from targetLocation.
			usedAmmoItem.Drop(targetLocation - normalized / 10f * 2f, UnityEngine.Random.rotation, true, velocity, 0, -1, false);
		}
		// The coroutine runs on the AssetDB instance, not on this component.
		AssetDB.GetInstance().StartCoroutine(ReturnToPoolAfterDelay(destroyDelay));
	}

	public IEnumerator ReturnToPoolAfterDelay(float delay)
	{
		// The checks cover a Unity object that was destroyed before the coroutine started or while
		// it waited.
		if (this == null || base.gameObject == null)
		{
			yield break;
		}
		if (RoofPoppingManager.GetInstance() != null)
		{
			RoofPoppingManager.GetInstance().UnRegisterDynamicObject(base.gameObject);
		}
		// Flight state is cleared right away, before the delay, so lingering particles can finish
		// while the object is no longer in flight.
		Reset();
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		for (int i = 0; i < linerenderers.Length; i++)
		{
			linerenderers[i].enabled = false;
		}
		for (int j = 0; j < particles.Length; j++)
		{
			if (particles[j] != null)
			{
				particles[j].Stop();
				particles[j].time = 0f;
				particles[j].Clear(true);
			}
		}
		if (this != null && base.gameObject != null)
		{
			AssetDB.GetInstance().ReturnPooledInstance(base.gameObject);
		}
	}

	/// <summary>
	/// Clears per-shot state so the pooled instance can be reused.
	/// </summary>
	public void Reset()
	{
		active = false;
		shotHolder = null;
		attackData = default(AttackData);
		target = null;
		targetLimbOffset = Vector3.zero;
		shotTargets.Clear();
		usedAmmoItem = null;
	}

	/// <summary>
	/// First plays hit visuals for each shot target. Then, on the master client, it applies each
	/// ShotResult whose target is alive and not blocked, and pushes rigidbodies for radial spread.
	/// </summary>
	private void DoDamageAndPlayEffects(List<ProjectileTarget> targets)
	{
		if (targets != null && targets.Count > 0)
		{
			foreach (ProjectileTarget target in targets)
			{
				DestructibleEntity entity = target.entity;
				if (entity == null)
				{
					continue;
				}
				if (target.limbMask == Limb.none)
				{
					// A target with no limb mask is treated as a torso hit.
					target.limbMask = Limb.torso;
				}
				if (shooter != null && shooter.IsOwnedBy(PhotonNetwork.player) && target.entity is UnitController)
				{
					((UnitController)target.entity).DamageFlash();
				}
				if (playImpactFxOnTarget)
				{
					if (entity is UnitController)
					{
						UnitController unitController = (UnitController)entity;
						if (!unitController.charInfo.status.knockedOut)
						{
							unitController.PlayImpactVocal((int)target.hitType);
						}
					}
					Limb firstLimbFromMask = Utilities.GetFirstLimbFromMask(target.limbMask);
					Transform transform = target.entity.GetLimbBone(firstLimbFromMask).transform;
					// For radial spread, the view point is just above the projectile. Otherwise it
					// is the shooter's first visibility source.
					Vector3 from = (attackData.GetSpreadType() != SpreadType.radial) ? shooter.visibility_source[0].position : (base.transform.position + Vector3.up * 0.1f);
					Quaternion rotation = base.transform.rotation;
					Vector3 vector = base.transform.position;
					Collider component = transform.GetComponent<Collider>();
					if (component == null)
					{
						if (Application.isEditor)
						{
							Debug.LogError("No collider on hit target " + target.entity);
						}
					}
					else
					{
						// With several targets, each hit point is randomised on its limb
						// collider's surface as seen from the view point. With one target, the
						// projectile's own position and rotation are used.
						if (targets.Count > 1)
						{
							vector = Utilities.GetRandomSurfacePointOnCollider(component, from);
							rotation = Quaternion.LookRotation((vector - from).normalized);
						}
						ImpactFX effectSequenceForDamageType = entity.GetEffectSequenceForDamageType(visualDamageType, firstLimbFromMask, target.hitType);
						if (effectSequenceForDamageType != null && effectSequenceForDamageType.effectID != AssetDB.ASSET_ID_NONE)
						{
							GameObject pooledInstance = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(effectSequenceForDamageType.effectID, vector, rotation);
							// The effect is parented to the limb bone so it moves with the body.
							pooledInstance.transform.parent = transform;
							// The effect is also treated as relevant for the local player's own
							// selected unit.
							pooledInstance.GetComponent<SpecialEffectSequence>().Play(relevant || (entity != null && entity.IsOwnedBy(PhotonNetwork.player) && (entity is UnitController) && ((UnitController)entity).isSelected));
						}
						if (effectSequenceForDamageType != null && effectSequenceForDamageType.decalNames.Length > 0)
						{
							DecalManager.GetInstance().CreateEntityDecal(entity, firstLimbFromMask, effectSequenceForDamageType.decalNames, effectSequenceForDamageType.decalSize, effectSequenceForDamageType.decalRandomRotationRange, vector, rotation * Vector3.forward);
							if (playImpactFxOnWall)
							{
								CreateEnvironmentDecalAndHitFX();
							}
						}
					}
				}
			}
		}
		else if (playImpactFxOnWall)
		{
			// A shot with no targets still marks the wall it hit.
			CreateEnvironmentDecalAndHitFX();
		}
		// Damage is applied only on the master client. Each result is checked separately.
		if (PhotonNetwork.isMasterClient && shotHolder.shotResults != null)
		{
			ShotResult[] shotResults = shotHolder.shotResults;
			foreach (ShotResult shotResult in shotResults)
			{
				DestructibleEntity resultTarget = shotResult.target;
				if (resultTarget == null || !resultTarget.IsAlive())
				{
					continue;
				}
				bool blocked = false;
				if (attackData.GetSpreadType() == SpreadType.radial)
				{
					// The line-of-sight check runs from one unit above the blast point to the
					// target's torso bone.
					Vector3 position = targetLocation + Vector3.up;
					Vector3 position2 = resultTarget.GetLimbBone(Limb.torso).position;
					RaycastHit hitInfo = default(RaycastHit);
					// The shooter and target objects are passed to the raycast along with its
					// endpoints.
					blocked = LOSManager.GetInstance().RayCast(position, position2, out hitInfo, shooter.gameObject, resultTarget.gameObject, false, true);
					if (blocked)
					{
						if (Application.isEditor)
						{
							Debug.Log("Shot blocked by " + hitInfo.collider.gameObject);
						}
						Debug.DrawLine(position, position2, Color.red);
					}
				}
				else
				{
					// Shots that are not radial need the shooter to be able to see the target.
					blocked = !LOSManager.GetInstance().CanUnitSeeTarget(shotHolder.shooter.photonView.viewID, resultTarget.photonView.viewID);
				}
				if (!blocked)
				{
					resultTarget.ApplyShotResult(shotResult, shotHolder.shooter);
				}
			}
		}
		if (PhotonNetwork.isMasterClient && attackData.GetSpreadType() == SpreadType.radial)
		{
			int layerMask = (1 << LayerMask.NameToLayer("Vehicle")) | (1 << LayerMask.NameToLayer("Item"));
			// Everything on the Vehicle and Item layers within spreadRange of the blast point is
			// found. The shared buffer is reused rather than allocated.
			int hitCount = Physics.OverlapSphereNonAlloc(targetLocation, attackData.fireMode.spreadRange, Utilities.overlapColliderBuffer, layerMask);
			for (int j = 0; j < hitCount; j++)
			{
				Collider collider = Utilities.overlapColliderBuffer[j];
				Rigidbody attachedRigidbody = collider.attachedRigidbody;
				if (attachedRigidbody != null)
				{
					// The push comes from the projectile's position with an upward modifier of 1.
					attachedRigidbody.AddExplosionForce(attackData.fireMode.pushForce, base.transform.position, attackData.fireMode.spreadRange, 1f);
				}
			}
		}
	}

	/// <summary>
	/// Picks a surface under the impact and spawns the matching deflected-hit effect and decal,
	/// either for a tile's surface or for the terrain.
	/// </summary>
	private void CreateEnvironmentDecalAndHitFX()
	{
		RaycastHit hitInfo;
		Vector3 hitNormal = base.transform.forward;
		// A short ray through the projectile, 0.1 units each way along its forward axis, gives the
		// surface normal. If the ray hits nothing, forward is used.
		if (LOSManager.GetInstance().RayCast(base.transform.position - base.transform.forward / 10f, base.transform.position + base.transform.forward / 10f, out hitInfo))
		{
			hitNormal = hitInfo.normal;
		}
		int layerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent")) | (1 << LayerMask.NameToLayer("Object")) | (1 << LayerMask.NameToLayer("MiniMap"));
		// A sphere of radius 1 at targetLocation is checked against the environment, object and
		// MiniMap layers.
		int hitCount = Physics.OverlapSphereNonAlloc(targetLocation, 1f, Utilities.overlapColliderBuffer, layerMask);
		Terrain terrain = null;
		TileMetadata tileMetadata = null;
		for (int i = 0; i < hitCount; i++)
		{
			Collider collider = Utilities.overlapColliderBuffer[i];
			// The first collider whose root has TileMetadata decides the tile. Any MiniMap
			// collider selects the active terrain.
			TileMetadata component = OcclusionData.GetRoot(collider.gameObject).GetComponent<TileMetadata>();
			if (component != null && tileMetadata == null)
			{
				tileMetadata = component;
			}
			if (collider.gameObject.layer == LayerMask.NameToLayer("MiniMap"))
			{
				terrain = Terrain.activeTerrain;
			}
		}
		// Nothing nearby means no effect and no decal.
		if (hitCount <= 0)
		{
			return;
		}
		// Grass is the default surface type.
		SurfaceType hitSurfaceType = SurfaceType.Grass;
		if (tileMetadata != null)
		{
			hitSurfaceType = tileMetadata.surfaceType;
		}
		else if (terrain != null)
		{
			hitSurfaceType = TerrainSurface.GetInstance().GetSurfaceTypeAtLocation(base.transform.position);
		}
		if (tileMetadata != null)
		{
			ImpactFX impactFX = Utilities.FindImpactFXInArray(visualDamageType, hitSurfaceType, HitType.Deflected, TerrainSurface.GetInstance().impactFX.impactEffects);
			if (impactFX != null)
			{
				if (impactFX.effectID != AssetDB.ASSET_ID_NONE)
				{
					GameObject pooledInstance = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(impactFX.effectID, base.transform.position, Quaternion.LookRotation(hitNormal));
					pooledInstance.GetComponent<SpecialEffectSequence>().Play(relevant);
				}
				if (impactFX.decalNames.Length > 0)
				{
					// The decal is projected into the surface, against the normal.
					DecalManager.GetInstance().CreateStaticDecal(impactFX.decalNames, impactFX.decalSize, impactFX.decalRandomRotationRange, base.transform.position, -hitNormal);
				}
			}
		}
		if (!(terrain != null))
		{
			return;
		}
		ImpactFX impactFX2 = Utilities.FindImpactFXInArray(visualDamageType, TerrainSurface.GetInstance().GetSurfaceTypeAtLocation(base.transform.position), HitType.Deflected, TerrainSurface.GetInstance().impactFX.impactEffects);
		if (impactFX2 != null)
		{
			// The terrain effect faces along the terrain normal, and its decal is projected the
			// opposite way.
			Vector3 inverseNormal = -TerrainSurface.GetInstance().GetNormalAtPosition(base.transform.position);
			if (impactFX2.effectID != AssetDB.ASSET_ID_NONE)
			{
				GameObject pooledInstance2 = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(impactFX2.effectID, base.transform.position, base.transform.rotation);
				pooledInstance2.transform.rotation = Quaternion.LookRotation(-inverseNormal);
				pooledInstance2.GetComponent<SpecialEffectSequence>().Play(relevant);
				DecalManager.GetInstance().CreateStaticDecal(impactFX2.decalNames, impactFX2.decalSize, impactFX2.decalRandomRotationRange, base.transform.position, inverseNormal);
			}
		}
	}
}
