/*
 * A networked, destructible door that keeps its open and locked state, animation pose, sounds and
 * navigation carving in step across clients. ToggleState flips the state on the calling client and
 * broadcasts the Open or Close RPC to everyone. Each RPC crossfades to the matching clip and plays
 * a sound. It also starts a coroutine that reports occlusion changes to the LOS manager, and it
 * refreshes the nav obstacles and the off-mesh link. Awake, SynchState, InitEntity and
 * LoadSavedState instead snap straight to the final pose. Awake clones the properties, and the
 * original open, locked and property snapshots let InitEntity reset the door.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.AI;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class DoorEntity : DestructibleEntity
{
	/// <summary>
	/// Clips are chosen by open and invertDirection: open and not inverted uses
	/// OpenAnimationClipName, open and inverted uses OpenInverseAnimationClipName, and closing
	/// picks between the two Close names the same way.
	/// </summary>
	public string OpenAnimationClipName = null;
	public string CloseAnimationClipName = null;
	public string OpenInverseAnimationClipName = null;
	public string CloseInverseAnimationClipName = null;

	public bool open = false;
	public bool locked = false;
	public bool invertDirection = false;

	public bool customDoorProperties = false;
	public DoorProperties currentProperties = null;
	internal DoorProperties originalProperties = null;

	/// <summary>
	/// Written only in DeserializeEntity when the matching keys exist; InitEntity restores open and
	/// locked from these, and LoadSavedState leaves them untouched.
	/// </summary>
	private bool originalOpenState = false;
	private bool originalLockedState = false;

	public AudioClip openSound;
	public AudioClip closeSound;
	public AudioClip lockedSound;
	public AudioClip lockSound;
	public AudioClip unlockSound;
	public AudioClip destroyedSound;

	private AudioSource audioSource = null;

	private Animation anim = null;

	/// <summary>
	/// Clip last played or posed; PlayBlendedAnimation reads this clip's normalized time to start
	/// the next one.
	/// </summary>
	private string currentClip = "";

	/// <summary>
	/// Obstacles collected under doorBones in Awake; they are on whenever the map is not being
	/// edited, whatever the door's state.
	/// </summary>
	private List<NavMeshObstacle> boneCuts = new List<NavMeshObstacle>();

	public Transform[] doorBones;
	public SurfaceType surfaceType;

	public Transform[] interactionPositions;

	/// <summary>
	/// Outside map editing exactly one of these is enabled: closedNavCut when closed, openNavCut
	/// when open and not inverted, invertOpenNavCut when open and inverted; while editing, all are
	/// off.
	/// </summary>
	public NavMeshObstacle closedNavCut;
	public NavMeshObstacle openNavCut;
	public NavMeshObstacle invertOpenNavCut;

	/// <summary>
	/// UpdateNavCuts makes this link usable only while the door is closed and not indestructible,
	/// and raises its cost when locked.
	/// </summary>
	public OffMeshLink link;

	public override void Awake()
	{
		base.Awake();

		entityType = EntityType.Door;

		// Door bones are used to carve through any model the door has on it.
		foreach (Transform doorBone in doorBones)
		{
			boneCuts.AddRange(doorBone.gameObject.GetComponentsInChildren<NavMeshObstacle>());
		}

		UpdateNavCuts();

		anim = GetComponentInChildren<Animation>();

		if(anim != null)
			anim.cullingType = AnimationCullingType.AlwaysAnimate;

		// Poses the door at the end of the clip for its initial state rather than animating it.
		if(anim != null)
			PlayAnimationEnd(open
				? (invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName) 
				: (invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName));

		// currentProperties must be assigned before Awake; replacing it with a clone means later
		// HP changes hit this door's own copy, not the object it was given.
		currentProperties = (DoorProperties)currentProperties.Clone();
		// A second, separate copy that serves as the reset snapshot for InitEntity.
		originalProperties = (DoorProperties)currentProperties.Clone();

		audioSource = AssetDB.GetInstance().CreateAudioSource(gameObject, SoundType.AmbientEffect, -1f);
	}

	// Easy wrapper to set a door's state.
	public void SetState(bool open)
	{
		// Calling with the current state sends nothing; because ignoreLock stays false, a locked
		// door keeps its state and plays the locked sound instead.
		if (this.open != open)
			ToggleState();
	}

	/// <summary>
	/// Flips open locally and then sends the RPC to all clients, this one included, where Open or
	/// Close sets the same value again; returns false when a lock blocks the change.
	/// </summary>
	public bool ToggleState(bool ignoreLock = false)
	{
		if (!locked || ignoreLock)
		{
			open = !open;
			photonView.RPC(open ? "Open" : "Close", PhotonTargets.All);
			return true;
		}
		else
		{
		    photonView.RPC("PlayLockedSound", PhotonTargets.All);
			return false;
		}
	}

	/// <summary>
	/// All sound RPCs share one AudioSource, so starting a new clip cuts off whatever was playing.
	/// </summary>
	[PunRPC]
	public void PlayLockedSound()
	{
		if( lockedSound != null )
		{
			audioSource.clip = lockedSound;
			audioSource.Play();
		}
	}

	[PunRPC]
	public void PlayLockSound()
	{
		if( lockSound != null )
		{
			audioSource.clip = lockSound;
			audioSource.Play();
		}
	}

	[PunRPC]
	public void PlayUnLockSound()
	{
		if( unlockSound != null )
		{
			audioSource.clip = unlockSound;
			audioSource.Play();
		}
	}

	[PunRPC]
	public void PlayDestroyedSound()
	{
		if( destroyedSound != null )
		{
			audioSource.clip = destroyedSound;
			audioSource.Play();
		}
	}

	// Rpc to open the door.
	[PunRPC]
	public void Open()
	{
		// Set here as well so clients that only receive the RPC end up in the same state.
		open = true;

		PlayBlendedAnimation(invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName);

		if( openSound != null )
		{
			audioSource.clip = openSound;
			audioSource.Play();
		}

		// Each call starts its own coroutine, so quick toggles can leave several reporting until
		// the animation stops.
		StartCoroutine(LOSNotificationRoutine());

		// Nav carving switches at once, not when the animation finishes.
		UpdateNavCuts();
	}

	// Rpc to close the door.
	[PunRPC]
	public void Close()
	{
		open = false;

		PlayBlendedAnimation(invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName);

		if( closeSound != null )
		{
			audioSource.clip = closeSound;
			audioSource.Play();
		}

		StartCoroutine(LOSNotificationRoutine());

		UpdateNavCuts();
	}

	[PunRPC]
	public void SynchState(bool open)
	{
		// Applies a state without a crossfade or a sound, posing the door at the end of the
		// matching clip.
		this.open = open;

		if(anim != null)
			PlayAnimationEnd(open
				? (invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName)
				: (invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName));

		StartCoroutine(LOSNotificationRoutine());

		UpdateNavCuts();
	}

	// Sets the animation state of the door.
	private void PlayBlendedAnimation(string clipName)
	{
		if (anim == null)
			return;

		AnimationState oldState = anim[currentClip];
		float oldClipTime = oldState.normalizedTime;
		AnimationState newState = anim[clipName];
		// Mirror the time to create ease-in
		if (oldClipTime > 0)
		{
			// Example: if Open arrives while the close clip is at 0.3, the open clip starts at
			// 0.7, which continues from roughly the same pose.
			newState.normalizedTime = Mathf.Clamp(1f - oldClipTime, 0f, 1f);
		}
		// The fade lasts a tenth of the old clip's length, e.g. 0.1 s for a 1 s clip.
		anim.CrossFade(clipName, oldState.length/10f);
		currentClip = clipName;
	}

	// Notify the LOSManager that this door is changing occlusion state, and
	// needs to update LOS state.
	private IEnumerator LOSNotificationRoutine()
	{
		// Reports every half second while the animation plays, then once more after it stops so
		// the final pose is seen; with no Animation, only the last report runs.
		while (anim != null && anim.isPlaying)
		{
			NotifyLOSOfStateChange ();
			yield return new WaitForSeconds (0.5f);
		}

		NotifyLOSOfStateChange();
	}

	public void NotifyLOSOfStateChange() 
	{
		if (LOSManager.GetInstance () != null)
			LOSManager.GetInstance().DoorStateChanged(this.photonView.viewID);
	}

	// Sets the animation state of the door.
	private void PlayAnimationEnd(string clipName)
	{
		// Callers ensure anim is not null. Setting time to 1, then Play, Sample and Stop evaluates
		// the last frame once and leaves the door posed there with nothing playing.
		AnimationState stateOpen = anim[clipName];
		stateOpen.normalizedTime = 1f;
		anim.Play(clipName);
		anim.Sample();
		anim.Stop();
		// Recorded so the next blended change reads its time from this clip.
		currentClip = clipName;
	}

	public override void InitEntity()
	{
		base.InitEntity();

		// Cloned again so the reset snapshot itself is never altered by later damage.
		currentProperties = (DoorProperties)originalProperties.Clone();
		open = originalOpenState;
		locked = originalLockedState;

		if(anim != null)
			PlayAnimationEnd(open
				? (invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName) 
				: (invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName));

		UpdateNavCuts();
	}

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		// Every key is optional; a missing key keeps the current value, and DoorOpen and
		// DoorLocked also become the reset values.
		base.DeserializeEntity(serializedState, mapData, isLiveGame);

		if( serializedState.ContainsKey("invertDirection") )
		{
			invertDirection = (bool)serializedState["invertDirection"];
		}

		if( serializedState.ContainsKey("DoorOpen") )
		{
			open = (bool)serializedState["DoorOpen"];
			originalOpenState = open;
		}

		if( serializedState.ContainsKey("DoorLocked") )
		{
			locked = (bool)serializedState["DoorLocked"];
			originalLockedState = locked;
		}

		if( serializedState.ContainsKey("CustomDoorProperties") )
		{
			customDoorProperties = (bool)serializedState["CustomDoorProperties"];
		}

		if( serializedState.ContainsKey("DoorProperties") )
		{
			// Serialized properties replace the current ones only when customDoorProperties is
			// true, and that object is used directly; in either case originalProperties becomes a
			// copy of currentProperties.
			if (customDoorProperties) {
				currentProperties = (DoorProperties)serializedState["DoorProperties"];
			}
			originalProperties = (DoorProperties)currentProperties.Clone();
		}

		// Starts the clip playing rather than posing its last frame, and does not update
		// currentClip.
		if(anim != null)
			anim.Play(open
				? (invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName)
				: (invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName));
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		// Keys match those DeserializeEntity reads; Dictionary.Add throws if any key is already
		// present.
		base.SerializeEntity(serializedState);

		serializedState.Add("CustomDoorProperties", customDoorProperties);
		serializedState.Add("DoorProperties", currentProperties);
		serializedState.Add("invertDirection", invertDirection);
		serializedState.Add("DoorOpen", open);
		serializedState.Add("DoorLocked", locked);
	}

	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);

		// Restores saved values and snaps the pose; the reset snapshot from deserialization is
		// kept.
		currentProperties.currentHP = data.currentHP;
		open = data.state;
		locked = data.locked;

		if(anim != null)
			PlayAnimationEnd(open
				? (invertDirection ? OpenInverseAnimationClipName : OpenAnimationClipName) 
				: (invertDirection ? CloseInverseAnimationClipName : CloseAnimationClipName));

		UpdateNavCuts();
	}

	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);

		data.currentHP = currentProperties.currentHP;
		data.state = open;
		data.locked = locked;
	}

	public override bool IsDestructible()
	{
		// Reports true only while HP is above zero.
		return currentProperties.currentHP > 0.0f;
	}

	public override float GetCurrentHP()
	{
		return currentProperties.currentHP;
	}

	public override float GetMaxHP()
	{
		return currentProperties.maxHP;
	}

	public override void Heal(float healedHP)
	{
		// Example: 80 HP, max 100, heal 50 gives 100; a negative amount can lower HP but not below
		// 0.
		currentProperties.currentHP = Mathf.Clamp(currentProperties.currentHP + healedHP, 0, GetMaxHP());
	}

	public override float GetResistance(GameDamageType damageType)
	{
		switch (damageType)
		{
		case GameDamageType.Mechanical:
			return currentProperties.mechanicalDR;

		case GameDamageType.Fire:
			return currentProperties.fireDR;

		case GameDamageType.Explosion:
			return currentProperties.explosionDR;

		case GameDamageType.Energy:
			return currentProperties.energyDR;
		}

		// Any other damage type is logged and gets zero resistance.
		Debug.LogError("Invalid damage type:" + damageType);

		return 0.0f;
	}

	public override void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
	{
		// If the Door has been set to indestructible through a state copy change
		// from another level, ignore the damage.
		if (indestructible)
			return;

		// Ensures the kill fires once: at 10 HP a 15 damage hit drops to -5 and sends Die, and a
		// later hit finds wasAlive false.
		bool wasAlive = currentProperties.currentHP > 0.0f;

		currentProperties.currentHP -= result.damage;

		// Damage the Door
		if (currentProperties.currentHP <= 0.0f && wasAlive)
		{
			photonView.RPC("Die", PhotonTargets.All, result.pushForce, true, 0, result.Critical, (int)result.visualDamageType);
			// The script engine is told only on the client that applied the damage, while Die runs
			// everywhere.
			ScriptEngine.GetInstance().OnObjectDestroyed(this, shooter);
		}
	}

	[PunRPC]
	public override void Die(Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
	{
		// Runs on every client; Open is called locally there rather than through ToggleState, so
		// the lock cannot block it and the link is deactivated.
		currentProperties.currentHP = 0;

		// When a door is destroyed, it does not lock.
		locked = false;

		if (!open)
			Open();

		PlayDestroyedSound();
	}

	public override ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
	{
		return Utilities.FindImpactFXInArray(damageType, surfaceType, hitType, TerrainSurface.GetInstance().impactFX.impactEffects);
	}

	public override SkinnedMeshRenderer[] GetBaseMeshesForDecal(Limb targetLimb)
	{
		return transform.GetComponents<SkinnedMeshRenderer>();
	}

	public override Transform GetLimbBone(Limb targetLimb)
	{
		// Picks a random door bone; with none, the base class decides.
		if(doorBones != null && doorBones.Length > 0)
			return doorBones[UnityEngine.Random.Range(0, doorBones.Length)];

		return base.GetLimbBone(targetLimb);
	}

	protected override void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
	{
		// Only HP is streamed; open and locked travel through RPCs.
		stream.Serialize(ref currentProperties.currentHP);
	}

	private void UpdateNavCuts()
	{
		if( closedNavCut != null )
		{
			closedNavCut.enabled = !GUIManager.isEditingMap && !open;
		}
		if( openNavCut != null )
		{
			openNavCut.enabled = !GUIManager.isEditingMap && open && !invertDirection;
		}
		if( invertOpenNavCut != null )
		{
			invertOpenNavCut.enabled = !GUIManager.isEditingMap && open && invertDirection;
		}

		foreach( var cut in boneCuts )
		{
			if(cut != null)
				cut.enabled = !GUIManager.isEditingMap;
		}

		if( link )
		{
			// Locked doors cost 1000 to traverse against 20 when unlocked.
			link.costOverride = locked ? 1000 : 20;
			link.activated = !open && !indestructible;
		}
	}

	/// <summary>
	/// Compares squared distances; ties keep the earlier entry because the test is strict, and with
	/// no positions the door's own position is used.
	/// </summary>
	public Vector3 GetNearestInteractionPoint(Vector3 srcPos)
	{
		if (interactionPositions != null && interactionPositions.Length > 0) {
			Transform bestTransform = interactionPositions [0];
			float bestPosDist = (srcPos - bestTransform.position).sqrMagnitude;
			for (int i = 0; i < interactionPositions.Length; i++) {
				Transform trans = interactionPositions [i];
				float dist = (srcPos - trans.position).sqrMagnitude;
				if (bestPosDist > dist) {
					bestTransform = trans;
					bestPosDist = dist;
				}
			}

			return bestTransform.position;
		}

		return transform.position;
	}
}

/// <summary>
/// Clone is a shallow MemberwiseClone, which gives a full copy here because every field is an int
/// or a float.
/// </summary>
[Serializable]
public class DoorProperties: ICloneable
{
	public int requiredLockPickSkill	= 0;

	public float currentHP				= 0;
	public float maxHP					= 0;

	public int mechanicalDR				= 0;
	public int fireDR					= 0;
	public int explosionDR				= 0;
	public int energyDR					= 0;

	public DoorProperties()
	{
	}

	#region ICloneable implementation

	public object Clone()
	{
		return MemberwiseClone();
	}

	#endregion


}
