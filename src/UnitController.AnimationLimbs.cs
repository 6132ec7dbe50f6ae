/*
 * Handles a unit's body and animation state: switching between ragdoll, passenger and normal
 * bodies, playing and blending animations on every client through Photon RPCs, mapping limbs to
 * armor bones, and keeping item models attached to limbs in step with the inventory. The animation
 * wrappers send enum values as ints to PlayAnimationRPC and BlendAnimationsRPC, which turn them
 * back into enums and look up AnimationData through animControl. When that data is missing, the
 * unit is forced into the KnockedOut action. Bones, limb meshes, impact effects and indicator
 * sizes all come from the active instance of shownEquipedArmor. Reclaimable models are kept in
 * reclaimableInstances, keyed by asset ID; only the master client changes the inventory or drops
 * items, while every client creates and destroys the models.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public partial class UnitController : DestructibleEntity
{
	#region Behaviour
	/// <summary>
	/// RPC that turns a ragdolled unit back into an animated one. It only acts while isRagdoll is
	/// set, so a repeated call does nothing. It rebuilds synchronization around the root transform,
	/// restores the visibility source, forces a line-of-sight check, and turns the capsule and the
	/// armor's Animator back on before stripping the ragdoll.
	/// </summary>
	[PunRPC]
	public void DisableRagDoll()
	{
		// Check to prevent glitched runtime state
		if (!initialised) return;
		
		if (isRagdoll)
		{
			isRagdoll = false;
			ragdollHelper.ragdolled = false;
			InitSynchronization(new []{transform});
			visibility_source = new []{ unitVisSrc };
			// Asks for line-of-sight to be re-evaluated for this view ID on the next frame, so
			// visibility is recomputed from the restored source.
			LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
			capsule.enabled = true;
			shownEquipedArmor.GetActiveInstance().GetComponent<Animator>().enabled = true;
			ragdollHelper.StripRagdoll();

			if (shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null)
			{
				// Colliders on the held item are switched off once the body is animated again.
				Collider[] tmp = shownEquipedItem.GetActiveInstance().GetComponents<Collider>();

				for (int i = 0; i < tmp.Length; i++)
				{
					tmp[i].enabled = false;
				}
			}

			// Puts the armor hierarchy back on the "Player" layer, recursively.
			Utilities.SetLayerRecursively(shownEquipedArmor.GetActiveInstance().gameObject, LayerMask.NameToLayer("Player"));
			
			// Clear incapacitation UI
			if (incapacitationUIInstance != null)
			{
				Destroy(incapacitationUIInstance);
				incapacitationUIInstance = null;
				incapacitationFillUI = null;
			}
		}
	}

	/// <summary>
	/// Only a ragdolled body can lose limbs. Groin, which GetParentLimb treats as its own parent,
	/// and none are never passed to the ragdoll helper.
	/// </summary>
	private void DismemberLimb(Vector3 force, Limb limb, bool gibbed)
	{
		if (isRagdoll && limb != Limb.groin && limb != Limb.none)
		{
			ragdollHelper.Dismember(limb, force, gibbed);
		}
	}

	/// <summary>
	/// RPC that turns the unit into a passenger body. It clears decals, swaps in a fixed armor
	/// item, stops transform synchronization, resets the ragdoll helper to animated, turns off the
	/// capsule and the HUD markers, and then plays Idle.
	/// </summary>
	[PunRPC]
	public void SetPassengerBody()
	{
		// Check to prevent glitched runtime state
		if (!initialised) return;
		
		// Remove decals
		if (decalManager != null)
		{
			decalManager.CleanAllUnitDecals(this);
		}
        
		// exchange armor type because it is used in drivers pose
		Item newArmor = Utilities.LoadItem(Utilities.HexToInt("F01E6390"), false);
		ShowEquipedArmor(newArmor);
      
		// ensure ragdoll and collider state
		isRagdoll = false;
		// reconstruct the networkview synch
		InitSynchronization(null);
		// The body root is cleared before UpdateBodyparts so the helper collects body parts from
		// the newly shown armor.
		ragdollHelper.bodyRoot = null;
		ragdollHelper.UpdateBodyparts();
		ragdollHelper.state = RagdollHelper.RagdollState.animated;
		capsule.enabled = false;
       
		// disable hud elements
		indicator.SetActive(false);
		minimapIndicator.SetActive(false);
		sneakIndicator.SetActive(false);
		targetIndicator.SetActive(false);
		heightLevelIndicator.SetActive(false);
		// Called directly rather than sent as an RPC, because this method already runs on each
		// client. The Idle clip starts at time 0 with speed 1 and no fade.
		PlayAnimationRPC((int)AnimationSlot.Idle, (int)currentStance, (int)GetCurrentWeaponType(), (int)AttackType.None,0, 1, false);
	}
   
	/// <summary>
	/// Reverses SetPassengerBody on the calling client. It unparents the unit, places it at the
	/// exit position with no rotation, destroys the passenger armor, shows the armor equipped in
	/// the inventory, re-enables the capsule and HUD, and restores synchronization before
	/// teleporting and playing Idle.
	/// </summary>
	public void RemakeNormalBody(Vector3 clampedExitPos)
	{
		transform.parent = null;
		transform.position = clampedExitPos;
		transform.rotation = Quaternion.identity;

		Destroy(shownEquipedArmor.gameObject);
		ShowEquipedArmor(inventory.GetEquipedItem(InventorySlot.Armor));
      
		capsule.enabled = true;
		// reconnect hud elements
		indicator.SetActive(true);
		minimapIndicator.SetActive(true);
		// The sneak marker is shown only when the unit is sneaking and the local player owns it.
		sneakIndicator.SetActive(this.sneaking && IsOwnedBy(PhotonNetwork.player));
		targetIndicator.SetActive(isTargeted);
		heightLevelIndicator.SetActive(true);
		visibility_source = new []{ unitVisSrc };
		InitSynchronization(new []{transform});
		// Must follow InitSynchronization so that it sets the rebuilt entry for the root transform
		// to global synchronization.
		synchTypes[0] = SynchType.Global;
		Teleport(clampedExitPos, Quaternion.identity);
		PlayAnimationRPC((int)AnimationSlot.Idle, (int)currentStance, (int)GetCurrentWeaponType(), (int)AttackType.None, 0, 1, false);
	}

	/// <summary>
	/// RPC that takes the limb as an int because enums travel as ints. Nothing plays unless the
	/// armor, its active instance and its effects all exist and a cripple clip exists for that
	/// limb.
	/// </summary>
	[PunRPC]
	public void PlayCrippledSound(int limb)
	{
		// Check to prevent glitched runtime state
		if(!initialised) return;
		
		if (shownEquipedArmor != null && shownEquipedArmor.GetActiveInstance() != null
			&& shownEquipedArmor.GetActiveInstance().armorModelProperties.armorEffects != null)
		{
			AudioClip crippleSound = shownEquipedArmor.GetActiveInstance().armorModelProperties.armorEffects.armor_Sounds.GetCrippleSound((Limb)limb);
			if(crippleSound != null) vocalAudioSource.PlayOneShot(crippleSound);
		}
	}

	[PunRPC]
	public void PlayLootSound()
	{
		// The integer overload of Random.Range excludes its upper bound, so with 3 loot clips the
		// index is 0, 1 or 2.
		vocalAudioSource.PlayOneShot(lootSounds[UnityEngine.Random.Range(0, lootSounds.Length)]);
	}

	/// <summary>
	/// Works out whether the terrain height at the unit's position exceeds the unit's height plus
	/// FADE_OUT_TIME. If so, collisions between the unit's enabled child colliders and the terrain
	/// are ignored; otherwise they are restored. For example, a unit at y 3 with a margin of 1
	/// ignores terrain that is 4.5 high at that spot.
	/// </summary>
	private void HandleTerrainCollision()
	{
		if (Terrain.activeTerrain != null)
		{
			Collider terrainCollider = Terrain.activeTerrain.gameObject.GetComponent<Collider>();
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
			bool above = TerrainSurface.GetInstance().GetHeightAtLocation(transform.position) > transform.position.y + FADE_OUT_TIME;
			foreach (Collider item in colliders)
			{
				// Disabled colliders are skipped, so their ignore setting stays as it was.
				if(item.enabled) Physics.IgnoreCollision(item, terrainCollider, above);
			}
		}
	}

	// ANIMATION
	#region Animation
	public void PlayAnimation(AnimationSlot slot, Stance stance, WeaponType weaponType = WeaponType.None, AttackType attackSlot = AttackType.None, float startTime = 0f, float speed = 1f)
	{
		// Sends the animation to all clients, including this one, as ints. This overload always
		// fades.
		photonView.RPC("PlayAnimationRPC", PhotonTargets.All, (int) slot, (int) stance, (int) weaponType, (int) attackSlot, startTime, speed, true);
	}

	public void PlayAnimation(AnimationSlot slot, Stance stance, WeaponType weaponType, AttackType attackSlot, float startTime, float speed, bool fade)
	{
		photonView.RPC("PlayAnimationRPC", PhotonTargets.All, (int) slot, (int) stance, (int) weaponType, (int) attackSlot, startTime, speed, fade);
	}

	/// <summary>
	/// Runs on every client. It converts the ints back to enums and looks up the clip. If the data
	/// or its clip is missing, it logs, reports a MissingAnim system event and drops the unit into
	/// KnockedOut. A missing animator stops playback unless the game is late joining. A fade value
	/// of true is passed to Play as -1, false as 0.
	/// </summary>
	[PunRPC]
	public void PlayAnimationRPC(int slotIndex, int stanceIndex, int weaponTypeIndex = 0, int attackSlotIndex = 0, float startTime = 0f, float speed = 1f, bool fade = true)
	{
		AnimationSlot slot = (AnimationSlot) slotIndex;
		Stance stance = (Stance) stanceIndex;
		WeaponType weaponType = (WeaponType) weaponTypeIndex;
		AttackType attackSlot = (AttackType) attackSlotIndex;

		AnimationData animData = animControl.GetAnimationData(slot, stance, weaponType, attackSlot);
		if (animData == null || animData.clip == null)
		{
			Debug.LogWarning("Missing animation data " + slot + " " + stance + " " + weaponType + " " + attackSlot + " :" + shownEquipedItem);
			GameManager.GetInstance().ReceiveSystemEvent(photonView.viewID, (int)SystemEvent.MissingAnim, String.Empty);
			InterruptActiveStates(Action.KnockedOut);
			ClearTaskQueue(Action.KnockedOut);
			return;
		}

		if (animControl.animator == null && !GameManager.lateJoining)
		{
			Debug.LogWarning("Missing animator, initialized: " + initialised);
			return;
		}

		animControl.SetSpeed(animData, speed);
		animControl.Play(animData, fade ? -1 : 0, startTime);
		// Left-hand IK follows the clip's leftHandIK flag. StartBlendIn is called whenever IK was
		// off before this call.
		if (lefthandIK != null)
		{
			bool wasDisabled = !lefthandIK.enabled;
			lefthandIK.enabled = animData.leftHandIK;
			if (wasDisabled)
			{
				lefthandIK.StartBlendIn();
			}
		}
	}

	/// <summary>
	/// This overload sends 0 for both the weapon type and the attack slot, so the receiver casts
	/// them to the enum members whose value is 0.
	/// </summary>
	private void BlendAnimations(AnimationSlot slot1, Stance stance, float blend, float startTime, float speed)
	{
		photonView.RPC("BlendAnimationsRPC", PhotonTargets.All, (int) slot1, (int) stance, 0, 0, blend, startTime, speed, true);
	}

	private void BlendAnimations(AnimationSlot slot1, Stance stance, WeaponType weaponType, AttackType attackSlot, float blend, float startTime, float speed)
	{
		photonView.RPC("BlendAnimationsRPC", PhotonTargets.All, (int) slot1, (int) stance, (int) weaponType, (int) attackSlot, blend, startTime, speed, true);
	}

	private void BlendAnimations(AnimationSlot slot1, Stance stance, WeaponType weaponType, AttackType attackSlot, float blend, float startTime, float speed, bool fade)
	{
		photonView.RPC("BlendAnimationsRPC", PhotonTargets.All, (int) slot1, (int) stance, (int) weaponType, (int) attackSlot, blend, startTime, speed, fade);
	}

	/// <summary>
	/// Works like PlayAnimationRPC but blends the clip by the given weight. The knock-out fallback
	/// here checks only for missing AnimationData, not for a missing clip, and it does not stop on
	/// a missing animator.
	/// </summary>
	[PunRPC]
	public void BlendAnimationsRPC(int slot1Index, int stanceIndex, int weaponTypeIndex, int attackSlotIndex, float blend, float startTime, float speed, bool fade)
	{
		// Check to prevent glitched runtime state
		if(!initialised) return;
		
		Stance stance = (Stance) stanceIndex;
		WeaponType weaponType = (WeaponType) weaponTypeIndex;
		AttackType attackSlot = (AttackType) attackSlotIndex;
		AnimationSlot slot1 = (AnimationSlot) slot1Index;

		AnimationData animData = animControl.GetAnimationData(slot1, stance, weaponType, attackSlot);
		if (animData == null)
		{
			Debug.LogWarning("Missing animation data " + slot1 + " stance " + stance + " " + weaponType + " " + attackSlot + " :" + shownEquipedItem);
			GameManager.GetInstance().ReceiveSystemEvent(photonView.viewID, (int)SystemEvent.MissingAnim, String.Empty);
			InterruptActiveStates(Action.KnockedOut);
			ClearTaskQueue(Action.KnockedOut);
		}
		else
		{
			animControl.SetSpeed(animData, speed);
			animControl.Blend(animData, blend, fade, startTime);
			if (lefthandIK != null)
			{
				bool wasDisabled = !lefthandIK.enabled;
				lefthandIK.enabled = animData.leftHandIK;
				if (wasDisabled)
				{
					lefthandIK.StartBlendIn();
				}
			}
		}
	}

	/// <summary>
	/// When no animation data is current, it reports Idle, None and None. Speed and normalized clip
	/// position always come from animControl.
	/// </summary>
	public void GetCurrentAnimation(out AnimationSlot slot, out WeaponType weaponType, out AttackType attackSlot,
		out float speed, out float normalizedTime)
	{
		var animData = animControl.GetCurrentAnimationData();
		slot = animData == null ? AnimationSlot.Idle : animData.slot;
		weaponType = animData == null ? WeaponType.None : animData.weaponType;
		attackSlot = animData == null ? AttackType.None : animData.attackSlot;
		speed = animControl.GetSpeed();
		normalizedTime = animControl.GetCurrentClipPosition();
	}

	/// <summary>
	/// The action count is read once, so actions added to activeActions during the callbacks are
	/// not notified in this pass.
	/// </summary>
	private void OnAnimationBegin(AnimationData animData)
	{
		for (int i = 0, l = activeActions.Count; i < l; i++)
		{
			activeActions[i].OnAnimationBegin(animData);
		}
	}

	private void OnAnimationEnd(AnimationData animData)
	{
		for (int i = 0, l = activeActions.Count; i < l; i++)
		{
			activeActions[i].OnAnimationEnd(animData);
		}
	}

	private void OnAnimationLoop(AnimationData animData)
	{
		for (int i = 0, l = activeActions.Count; i < l; i++)
		{
			activeActions[i].OnAnimationLoop(animData);
		}
	}

	#endregion Animation

	/// <summary>
	/// Builds an AnimationSlot member name from the action. Reload and Switch_Hands get "_Idle"
	/// appended, Move becomes "Walk" or "Run", and Aim and Attack get "_Straight"; any other action
	/// uses its own name. For example, Action.Reload parses as "Reload_Idle". Enum.Parse throws
	/// ArgumentException when no member has that name.
	/// </summary>
	internal AnimationSlot GetAnimationSlot(Action action, bool walk)
	{
		string slot = string.Empty + action;
		if (action == Action.Reload || action == Action.Switch_Hands)
		{
			slot += "_Idle";
		}
                
		if (action == Action.Move)
		{
			slot = walk ? "Walk" : "Run";
		}
                
		if (action == Action.Aim || action == Action.Attack)
		{
			slot = string.Empty + action + "_Straight";
		}

		AnimationSlot animationSlot = (AnimationSlot) Enum.Parse(typeof(AnimationSlot), slot);
		return animationSlot;
	}

	/// <summary>
	/// Without a walk flag, Move maps to "Run".
	/// </summary>
	internal AnimationSlot GetAnimationSlot(Action action)
	{
		return this.GetAnimationSlot(action, false);
	}
   
        
	/// <summary>
	/// Maps a limb to the matching armor bone. Eyes share the head bone, hands map to lower arm
	/// bones, feet to lower leg bones, and none to the chest. The unit's root transform is returned
	/// when the armor is missing or the limb is unmatched.
	/// </summary>
	public override Transform GetLimbBone(Limb targetLimb)
	{
		// check to avoid corrupted state
		if (shownEquipedArmor == null || shownEquipedArmor.GetActiveInstance() == null) return transform;

		switch (targetLimb)
		{
			case Limb.none:
			case Limb.torso:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.chestBone;
				case Limb.eyes:
			case Limb.head:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.headBone;
			case Limb.groin:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.hipBone;
			case Limb.leftArm:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperArmBone;
			case Limb.leftHand:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftLowerArmBone;
			case Limb.rightArm:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperArmBone;
			case Limb.rightHand:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightLowerArmBone;
			case Limb.leftLeg:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperLegBone;
			case Limb.leftFoot:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftLowerLegBone;
			case Limb.rightLeg:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperLegBone;
			case Limb.rightFoot:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightLowerLegBone;
			default:
				return transform;
		}
	}

	/// <summary>
	/// Inverse of GetLimbBone, checked in a fixed order starting at the chest. The chest bone gives
	/// torso rather than none, and the head bone gives head rather than eyes. If two bone fields
	/// point at the same transform, the earlier check wins.
	/// </summary>
	public Limb FindLimbForBone(Transform bone)
	{
		// check to avoid corrupted state
		if (shownEquipedArmor == null || shownEquipedArmor.GetActiveInstance() == null) return Limb.none;
		
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.chestBone))
		{
			return Limb.torso;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.headBone))
		{
			return Limb.head;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.hipBone))
		{
			return Limb.groin;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperArmBone))
		{
			return Limb.leftArm;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftLowerArmBone))
		{
			return Limb.leftHand;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperArmBone))
		{
			return Limb.rightArm;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightLowerArmBone))
		{
			return Limb.rightHand;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperLegBone))
		{
			return Limb.leftLeg;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftLowerLegBone))
		{
			return Limb.leftFoot;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperLegBone))
		{
			return Limb.rightLeg;
		}
		if (bone.Equals(shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightLowerLegBone))
		{
			return Limb.rightFoot;
		}
		return Limb.none;
	}
   
	/// <summary>
	/// Returns the bone a limb hangs from. Torso, legs, groin and none hang from the hip; head,
	/// eyes and arms from the chest; hands and feet from the upper arm or upper leg on the same
	/// side.
	/// </summary>
	public Transform GetLimbParentBone(Limb targetLimb)
	{
		switch (targetLimb)
		{
			case Limb.none:
			case Limb.leftLeg:
			case Limb.rightLeg:
			case Limb.torso:
			case Limb.groin:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.hipBone;
			case Limb.eyes:
			case Limb.head:
			case Limb.leftArm:
			case Limb.rightArm:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.chestBone;
			case Limb.leftHand:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperArmBone;
			case Limb.rightHand:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperArmBone;
			case Limb.leftFoot:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.leftUpperLegBone;
			case Limb.rightFoot:
				return shownEquipedArmor.GetActiveInstance().armorModelProperties.limbBones.rightUpperLegBone;
			default:
				return transform;
		}
	}
   
	/// <summary>
	/// Limb hierarchy rooted at groin, which returns itself, so walking upward ends there. For
	/// example, rightFoot leads to rightLeg, then groin, then groin again.
	/// </summary>
	public Limb GetParentLimb(Limb targetLimb)
	{
		switch (targetLimb)
		{
			case Limb.none:
			case Limb.torso:
				return Limb.groin;
			case Limb.eyes:
			case Limb.head:
				return Limb.torso;
			case Limb.groin:
				return Limb.groin;
			case Limb.leftArm:
				return Limb.torso;
			case Limb.leftHand:
				return Limb.leftArm;
			case Limb.rightArm:
				return Limb.torso;
			case Limb.rightHand:
				return Limb.rightArm;
			case Limb.leftLeg:
				return Limb.groin;
			case Limb.leftFoot:
				return Limb.leftLeg;
			case Limb.rightLeg:
				return Limb.groin;
			case Limb.rightFoot:
				return Limb.rightLeg;
			default:
				return Limb.none;
		}
	}

	/// <summary>
	/// Returns every neighbouring limb, both up and down the hierarchy, combined with bitwise OR,
	/// so callers test the result with &amp;. For example, leftArm yields torso | leftHand. Torso
	/// includes head but not eyes.
	/// </summary>
	public Limb GetConnectedLimb(Limb targetLimb)
	{
		switch (targetLimb)
		{
			case Limb.eyes:
			case Limb.head:
				return Limb.torso;
			case Limb.leftArm:
				return Limb.torso | Limb.leftHand;
			case Limb.rightArm:
				return Limb.torso | Limb.rightHand;
			case Limb.leftLeg:
				return Limb.groin | Limb.leftFoot;
			case Limb.rightLeg:
				return Limb.groin | Limb.rightFoot;
			case Limb.groin:
				return Limb.leftLeg | Limb.rightLeg | Limb.torso;
			case Limb.torso:
				return Limb.head | Limb.leftArm | Limb.rightArm | Limb.groin;
			case Limb.leftHand:
				return Limb.leftArm;
			case Limb.rightHand:
				return Limb.rightArm;
			case Limb.leftFoot:
				return Limb.leftLeg;
			case Limb.rightFoot:
				return Limb.rightLeg;
			default:
				return Limb.none;
		}
	}

	/// <summary>
	/// Always returns a one-element array holding the armor mesh for that limb.
	/// </summary>
	public override SkinnedMeshRenderer[] GetBaseMeshesForDecal(Limb targetLimb)
	{
		SkinnedMeshRenderer[] decalSr = new SkinnedMeshRenderer[1];
		decalSr[0] = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetLimbMesh(targetLimb);
		return decalSr;
	}
   
	/// <summary>
	/// Windup duration is clip length divided by playback speed, using the current stance. A 1.2 s
	/// clip at speed 2 gives 0.6 s. It returns 0 when no windup data exists.
	/// </summary>
	public float GetAimAnimationLength(WeaponType weaponType, FireMode currentMode)
	{
		AnimationData animData =
			animControl.GetAnimationData(AnimationSlot.Attack_Windup, currentStance, weaponType, currentMode.attackAnimation);
		if (animData != null)
		{
			return animData.clip.length / animData.speed;
		}
		else
		{
			return 0f;
		}
	}
   public override bool IsDestructible()
   {
      return true; // Currently there are no "undestructible" units
   }
   
    /// <summary>
    /// Brings the attached models in line with the inventory. If the item is gone, every model for
    /// that asset ID is destroyed. If the inventory holds fewer than there are models, the oldest
    /// extras at index 0 are removed. For example, 5 models and an amount of 3 remove the first 2.
    /// Only the value lists change, so iterating Keys stays valid.
    /// </summary>
    private void HandleRecalaimables()
    {
        foreach (int assetID in reclaimableInstances.Keys)
        {
            List<Tuple<Limb, GameObject>> instances = reclaimableInstances[assetID];
            Item invItem = inventory.FindItemByAssetID(assetID);
            if(invItem == null && instances.Count > 0)
            {
                for(int i = 0; i < instances.Count; i++)
                {
                    var instance = instances[i];
                    Destroy(instance.Second);
                }
                instances.Clear();
            }
            if (invItem != null && invItem.GetAmount() < instances.Count)
            {
                int difference = instances.Count - invItem.GetAmount();
                for (int i = 0; i < difference; i++)
                {
                    var instance = instances[0];
                    instances.Remove(instance);
                    Destroy(instance.Second);
                }
            }
        }
    }

    /// <summary>
    /// If the unit is dead and the limb's bit is set in gibbedLimbs, the master client drops the
    /// item into the world; other clients do nothing. Otherwise the master adds the item to the
    /// inventory, syncs it and recomputes the character's data. Every client then attaches a
    /// collider-less model of the item to the limb bone and registers it by asset ID.
    /// </summary>
    public override void AddReclaimable(Item item, Vector3 pos, Quaternion rot, Limb limb)
    {
        if (!IsAlive() && (gibbedLimbs & limb) > 0)
		{
			if (PhotonNetwork.isMasterClient)
			{
				item.Drop(pos, rot, true, Vector3.zero, 
					photonView.viewID, -1, false);
			}
		}
		else
		{
			if (PhotonNetwork.isMasterClient)
			{
				// On the master, the item returned by Add replaces the argument, and that returned
				// item's asset ID is the one registered below.
				item = inventory.Add(item);
				inventory.Synchronize(photonView);
				charInfo.CalculateCurrentProperties();
				SynchCharData();
			}
			
			// find item model
			GameObject itemPrefab = AssetDB.GetInstance().GetPrefab<GameObject>(item.itemData.displayProps.droppedModelID);
			
			// create instance
			Transform instance = Instantiate(itemPrefab.transform, pos, rot);
			// Parenting to the limb bone makes the model follow that limb's animation.
			instance.parent = GetLimbBone(limb);
			// The new model starts with the same visibility as the unit.
			Utilities.SetObjectVisibility(instance.gameObject, IsVisible());
			
			int assetID = item.itemData.assetID;
			Tuple<Limb, GameObject> model = new Tuple<Limb, GameObject>(limb, instance.gameObject);

			// register it in a dictionary
			if (!reclaimableInstances.ContainsKey(assetID))
			{
				reclaimableInstances.Add(assetID, new List<Tuple<Limb, GameObject>>());
			}
			reclaimableInstances[assetID].Add(model);
			
			Utilities.CloneMaterials(instance.gameObject);
			// Colliders on the attached model are destroyed so it adds no physics contacts.
			Collider[] colliders = instance.GetComponentsInChildren<Collider>();
			for(int i = 0; i < colliders.Length; i++)
			{
				Destroy(colliders[i]);
			}
		}
    }

    /// <summary>
    /// Removes every model attached to the given limb. On the master, each one also takes one unit
    /// of the item out of the inventory and drops it at the model's position and rotation. The
    /// temporary item loaded for the lookup is destroyed afterwards.
    /// </summary>
    private void DropRecalaimablesOnLimb(Limb limb)
    {
	    foreach (int assetID in reclaimableInstances.Keys)
	    {
		    List<Tuple<Limb, GameObject>> instances = reclaimableInstances[assetID];
		    for (int i = 0; i < instances.Count; i++)
		    {
			    var instance = instances[i];
			    if (instance.First == limb)
			    {
				    if (PhotonNetwork.isMasterClient)
				    {
					    Item itemPrefab = Utilities.LoadItem(assetID, false);
					    Item toDrop = inventory.Remove(itemPrefab, 1);
					    toDrop.Drop(instance.Second.transform.position,
						    instance.Second.transform.rotation,
						    true,
						    Vector3.zero, photonView.viewID);
					    Destroy(itemPrefab.gameObject);
				    }

				    instances.Remove(instance);
				    Destroy(instance.Second);
				    // Steps the index back after a removal so the element that shifted into slot i
				    // is not skipped. For example, with [A, B] both on the limb, i goes 0 to -1 to
				    // 0, and then B is handled.
				    i--;
			    }
		    }
	    }
    }

    /// <summary>
    /// RPC that destroys every attached model, then empties the dictionary. Clearing happens after
    /// the loop because changing the dictionary while iterating its Keys throws
    /// InvalidOperationException.
    /// </summary>
    [PunRPC]
    public void ClearReclaimables()
    {
	    foreach (int assetID in reclaimableInstances.Keys)
	    {
		    List<Tuple<Limb, GameObject>> instances = reclaimableInstances[assetID];
		    while (instances.Count > 0)
		    {
			    var instance = instances[0];
			    instances.Remove(instance);
			    Destroy(instance.Second);
		    }
	    }

	    reclaimableInstances.Clear();
    }

    /// <summary>
    /// When the shown active or inactive item is neither equipped nor in the inventory,
    /// ShowEquipedItem is re-sent to all clients. It carries 0 when the active item is gone,
    /// otherwise that item's view ID.
    /// </summary>
    public void CheckForMissingShownItems()
	{
		if ((shownEquipedItem != null && !inventory.IsItemEquiped(shownEquipedItem) && inventory.GetAmountOfItem(shownEquipedItem) == 0)
		    || (shownInactiveItem != null && !inventory.IsItemEquiped(shownInactiveItem) && inventory.GetAmountOfItem(shownInactiveItem) == 0))
		{
			photonView.RPC("ShowEquipedItem", PhotonTargets.All, 
				inventory.GetAmountOfItem(shownEquipedItem) == 0 && !inventory.IsItemEquiped(shownEquipedItem) ? 0 : shownEquipedItem.photonView.viewID);
		}
	}

	public override bool CanSee()
	{
		return canSee;
	}

	public override bool CanHear()
	{
		return canHear;
	}

	public override bool IsOwnedBy(PhotonPlayer networkPlayer)
	{
		// A null player is never an owner.
		return networkPlayer != null && networkPlayer.Equals(ownerPlayer);
	}

	public override bool IsOwnedBy(int playerID)
	{
		return ownerPlayerID == playerID;
	}

	/// <summary>
	/// Returns null when no armor is shown; otherwise the armor model chooses the effect for the
	/// damage type, limb and hit type.
	/// </summary>
	public override ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
	{
		if (shownEquipedArmor == null)
		{
			return null;
		}
		return shownEquipedArmor.GetActiveInstance().armorModelProperties.GetEffectSequenceForDamageType(damageType, limb, hitType);
	}

	/// <summary>
	/// Each listed action maps to the entry of actions at its enum value. Unlisted actions log an
	/// error and return null, so a new Action member needs a case here as well as an entry in
	/// actions.
	/// </summary>
	public AbstractAction GetActionInstance(Action action)
	{
		switch (action)
		{
			case Action.Idle:
				return actions[(int)Action.Idle];
			case Action.Move:
				return actions[(int)Action.Move];
			case Action.ClimbLadder:
				return actions[(int)Action.ClimbLadder];
			case Action.Aim:
				return actions[(int)Action.Aim];
			case Action.Attack:
				return actions[(int)Action.Attack];
			case Action.Use_Item:
				return actions[(int)Action.Use_Item];
			case Action.Use_Skill:
				return actions[(int)Action.Use_Skill];
			case Action.Reload:
				return actions[(int)Action.Reload];
			case Action.Switch_Hands:
				return actions[(int)Action.Switch_Hands];
			case Action.Equip_Item:
				return actions[(int)Action.Equip_Item];
			case Action.Pick_Up_Item:
				return actions[(int)Action.Pick_Up_Item];
			case Action.Drop_Item:
				return actions[(int)Action.Drop_Item];
			case Action.Switch_FireModeSlot1:
				return actions[(int)Action.Switch_FireModeSlot1];
			case Action.Switch_FireModeSlot2:
				return actions[(int)Action.Switch_FireModeSlot2];
			case Action.Loot:
				return actions[(int)Action.Loot];
			case Action.TransferItem:
				return actions[(int)Action.TransferItem];
			case Action.UseDoor:
				return actions[(int)Action.UseDoor];
			case Action.Enter_Vehicle:
				return actions[(int)Action.Enter_Vehicle];
			case Action.Exit_Vehicle:
				return actions[(int)Action.Exit_Vehicle];
			case Action.Loot_All:
				return actions[(int)Action.Loot_All];
			case Action.Change_Stance:
				return actions[(int)Action.Change_Stance];
			case Action.StuckOnTrap:
				return actions[(int)Action.StuckOnTrap];
			case Action.Stop:
				return actions[(int)Action.Stop];
			case Action.BuildItem:
				return actions[(int)Action.BuildItem];
			case Action.Toggle_Sneak:
				return actions[(int)Action.Toggle_Sneak];
			case Action.Pick_Up_Flag:
				return actions[(int)Action.Pick_Up_Flag];
			case Action.Use_switch:
				return actions[(int)Action.Use_switch];
			case Action.StopPushKick:
				return actions[(int)Action.StopPushKick];
			case Action.KnockedOut:
				return actions[(int)Action.KnockedOut];
			case Action.Switch_AimTarget:
				return actions[(int)Action.Switch_AimTarget];
			case Action.Incapacitated:
				return actions[(int)Action.Incapacitated];
			case Action.Start_Dialogue:
			        return actions[(int)Action.Start_Dialogue];
			default:
				Debug.LogError("Missing case in GetActionInstance: " + action);
				return null;
		}
	}
	
	/// <summary>
	/// After the base color update, scales the unit, minimap and target markers by the armor's
	/// sizes. It places the height marker at x = 5 × indicatorSize, so a size of 1.2 gives 6, and
	/// tints it with the indicator color.
	/// </summary>
	public override void UpdateIndicatorColor()
	{
		base.UpdateIndicatorColor();
		
		indicator.transform.localScale = new Vector3(shownEquipedArmor.GetActiveInstance().armorModelProperties.indicatorSize, 1,
			shownEquipedArmor.GetActiveInstance().armorModelProperties.indicatorSize); // set correct size
		minimapIndicator.transform.localScale = new Vector3(shownEquipedArmor.GetActiveInstance().armorModelProperties.minimapIndicatorSize, 1,
			shownEquipedArmor.GetActiveInstance().armorModelProperties.minimapIndicatorSize); // set correct size
		targetIndicator.transform.localScale = new Vector3(shownEquipedArmor.GetActiveInstance().armorModelProperties.indicatorSize, 1,
			shownEquipedArmor.GetActiveInstance().armorModelProperties.indicatorSize); // set correct size
      
		Vector3 indicatorPos = heightLevelIndicatorRenderer.transform.localPosition;
		indicatorPos.x = (2.5f * 2) * shownEquipedArmor.GetActiveInstance().armorModelProperties.indicatorSize;
		heightLevelIndicatorRenderer.transform.localPosition = indicatorPos;
		Color color = GetIndicatorColor();
		heightLevelIndicatorRenderer.material.color = color;
	}
	
	/// <summary>
	/// Chooses the indicator texture. A unit that is heard but not seen, and not owned locally,
	/// gets the unseen texture. An owned unit gets the selected or unselected texture. Any other
	/// unit gets the unselected texture.
	/// </summary>
	public override void UpdateVisibility(bool isSeenNewValue, bool isHeardNewValue, bool sneakingNewValue, bool poppedNewValue)
	{
		base.UpdateVisibility(isSeenNewValue, isHeardNewValue, sneakingNewValue, poppedNewValue);
		if (!isSeenNewValue && isHeardNewValue && !IsOwnedBy(PhotonNetwork.player))
		{
			Utilities.GetCachedComponent<Renderer>(indicator).material.mainTexture = unSeenUnitIndicator;
		}
		else if (IsOwnedBy(PhotonNetwork.player))
		{
			Utilities.GetCachedComponent<Renderer>(indicator).material.mainTexture = isSelected ? selectedUnitIndicator : unselectedUnitIndicator;
		}
		else
		{
			Utilities.GetCachedComponent<Renderer>(indicator).material.mainTexture = unselectedUnitIndicator;
		}
	}
	
	/// <summary>
	/// Turns the unit in the horizontal plane by at most turn speed × deltaTime radians per call.
	/// For example, 3 rad/s at 0.02 s gives 0.06 rad, about 3.4°. It returns the remaining angle in
	/// degrees, or -1 when the target is within 0.1 units horizontally.
	/// </summary>
	public float RotateTowards(Vector3 targetPos)
	{
		Vector3 targetDirection = targetPos - transform.position;
		targetDirection.y = 0;
		if (targetDirection == Vector3.zero || targetDirection.magnitude < 0.1)
		{
			return -1;
		}
		
		Vector3 newDirection = Vector3.RotateTowards(transform.forward, 
			targetDirection, charInfo.GetTurnSpeed() * Time.deltaTime, 0.0F);
		if(!newDirection.Equals(Vector3.zero)) transform.rotation = Quaternion.LookRotation(newDirection);

		// Rotate indicator after unit on irregular terrain
		indicator.transform.rotation = Quaternion.FromToRotation(Vector3.up, lastGroundHit.normal)
		                               * Quaternion.Euler(0, indicator.transform.rotation.eulerAngles.y, 0);
		targetIndicator.transform.rotation = indicator.transform.rotation;
		sneakIndicator.transform.rotation = indicator.transform.rotation;

		return Vector3.Angle(transform.forward, targetDirection);
	}
	
	/// <summary>
	/// Applies the colors stored in charInfo.
	/// </summary>
	public void Recolor()
	{
		ReColor(charInfo.skinColor.ToColor(), charInfo.hairColor.ToColor(), charInfo.playerColor.ToColor());
	}
	
	/// <summary>
	/// Writes skin, hair and player colors into every material on the armor's mesh and skinned
	/// renderers that has a _SkinColor property. Because sharedMaterials is used, any other
	/// renderer using the same material object also shows the change.
	/// </summary>
	public void ReColor(Color skinColor, Color hairColor, Color playerColor)
	{
		var renderers = shownEquipedArmor.GetActiveInstance().GetComponentsInChildren<Renderer>();
		foreach (var rendererObj in renderers)
		{
			if (rendererObj is MeshRenderer || rendererObj is SkinnedMeshRenderer)
			{
				Material[] materials = rendererObj.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					if (materials[i].HasProperty("_SkinColor"))
					{
						materials[i].SetColor("_SkinColor", skinColor);
						materials[i].SetColor("_HairColor", hairColor);
						materials[i].SetColor("_PlayerColor", playerColor);
					}
				}
			}
		}
	}

	#endregion // Behaviour
}
