/*
 * Runs a networked, stationary, destructible gun entity that picks enemy targets, turns toward
 * them and fires up to two equipped weapons. Awake snapshots the editor properties, and InitEntity
 * (also an RPC) restores them, sets up components and, on the master client or in the map editor,
 * loads the inventory and shows the weapon models. Each frame, the master client chooses targets
 * on a timer, turns and shoots. Other clients only turn toward the target that
 * StreamSerializeSubclass sends them. Damage goes through ApplyShotResult to the Die RPC, which
 * spawns gibs, and separate paths handle map-editor serialization and save-game state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent (typeof(UnityEngine.AI.NavMeshObstacle))]
[RequireComponent(typeof(Inventory))]
public class Turret : DestructibleEntity 
{
	public bool customProperties;
	public TurretProperties currentProperties;
	/// <summary>
	/// Pristine copy taken in Awake or DeserializeEntity; InitEntity clones it back into
	/// currentProperties so every initialisation starts from full stored values.
	/// </summary>
	TurretProperties originalProperties = null;
	public int turnSpeed = 2;
	/// <summary>
	/// Degrees from rotateY.forward; targets farther off-axis than this are never acquired and are
	/// dropped if already held.
	/// </summary>
	int FIRING_ANGLE = 60;

	public Transform rotateX;            // Used to rotate the turret along the x axis
	public Transform rotateY;            // Used to rotate the turret along the y axis
	public Transform leftWeaponSlot;	// Slot for equiping left weapon
	public Transform rightWeaponSlot;	// Slot for equipping right weapon

	public List<ItemRef> defaultInventory = new List<ItemRef>();
	/// <summary>
	/// Items whose models are currently spawned, so ShowWeapons can destroy the old models before
	/// spawning new ones.
	/// </summary>
	Item shownItemL = null;
	Item shownItemR = null;

	/// <summary>
	/// Gates Update; set by InitTurret, LoadSavedState, or InitEntity for scene entities that
	/// already have a team.
	/// </summary>
	bool initialised = false;

	/// <summary>
	/// -1 means no owner; IsOwnedBy returns false and GetOwner returns null in that case.
	/// </summary>
	public int ownerPlayerID = -1;
	internal UnitController builderUnit;
	public Inventory inventory = null;

	public ItemRef defaultWeapon1 = null;
	public ItemRef defaultWeapon2 = null;

	/// <summary>
	/// When true, the inventory is loaded from the override fields below instead of the defaults,
	/// and SerializeEntity rebuilds them from the live inventory.
	/// </summary>
	public bool mapEntityInvOverride;
	public List<ItemRef> mapEntityItemRefsOverride = new List<ItemRef>();
	public ItemRef mapEntityHand1RefOverride = null;
	public ItemRef mapEntityHand2RefOverride = null;

	WeaponController weapon1 = null;
	WeaponController weapon2 = null;
	
	DestructibleEntity target = null;
	
	/// <summary>
	/// Per-weapon burst state: the flag marks a burst in progress, and the counter is the time left
	/// before that weapon's next shot.
	/// </summary>
	bool shootingWeapon1 = false;
	bool shootingWeapon2 = false;
	float shootingCounter1 = 0.0f;
	float shootingCounter2 = 0.0f;

	// Effects
	[AssetRef(AssetRefType.SpecialFX)]
	public int deathFxID;
	[AssetRef(AssetRefType.SpecialFX)]
	public int idleFxID;
	SpecialEffect idleFXInstance;
	[AssetRef(AssetRefType.SpecialFX)]
	public int engageFxID;
	SpecialEffect engageFXInstance;

	// Misc
	public SurfaceType surfaceType;
	public Transform effectPosition;
	public Transform bodyRoot;
	public GameObject[] gibMeshes;
	public GameObject[] hiddenGibMeshes;
	public GameObject[] aliveMeshes;
	public Vector3 buildCollisionOffset;
	public Vector3 buildCollisionSize;
	List<GameObject> activeGibs = new List<GameObject>();
	public float minPushForce = 3000.0f;
	/// <summary>
	/// Accumulates frame time and is wrapped modulo FADE_IN_TIME in Update; TenthSecTimer reads it
	/// to pace target searches.
	/// </summary>
	float countertenths = 0.0f;


    public override void Awake()
	{
		base.Awake ();
		inventory = GetComponent<Inventory>();

		initialised = false;
		entityType = EntityType.Turret;

		// Store original data
		originalProperties = (TurretProperties)currentProperties.Clone();

		// Disable physics
		foreach(Rigidbody rb in GetComponentsInChildren<Rigidbody>())
		{
			// Parts stay kinematic while alive; only spawned gibs get live physics in Die.
			rb.isKinematic = true;
		}

		// Set a random start point for the fade in effect;
		countertenths = UnityEngine.Random.Range(0.0f, FADE_IN_TIME);
	}


    // This is the prefered method for PUN initialization of a newly created networked prefab. 
    // PhotonNetwork.Instantitate calls any associated instantiation scripts on the prefab instance. 
    // This method should be overridden in the same manner if a more parameterized initialization is
    // required (for example when a new game object is instantiated after a certain event)
    [PunRPC]
	override public void InitEntity()
	{
        // Several steps below repeat Awake's work because this runs again on every spawn or reinit
        // of the same object.
        base.InitEntity();

        var gameManger = GameManager.GetInstance();

        // Set the states of components
        var navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
        // The obstacle is only carved when a GameManager exists, so outside a running game it does
        // not affect pathing.
        if( navObstacle != null)
            navObstacle.enabled = gameManger != null;

        foreach (var rb in GetComponentsInChildren<Rigidbody>())
            rb.isKinematic = true;
        
        // In the map editor the collider is a trigger, so it registers overlaps but does not
        // physically block.
        GetComponent<Collider>().isTrigger = GUIManager.isEditingMap;

        GetComponent<Collider>().enabled = true;
		
		// Initialize the sync data
		InitSynchronization(null);
		
		// Make a copy of the properties
		currentProperties = (TurretProperties)originalProperties.Clone();

		indicator.SetActive(true);
		minimapIndicator.SetActive(true);

		// Initialize inventory 
		if (GUIManager.isEditingMap)
		{
			// Editor path loads a non-live inventory and spawns the weapon models locally, with no
			// RPC, and hides the indicator.
			LoadInventory(false);
			ShowWeapons();
			indicator.gameObject.SetActive(false);
		}
		else
		{
            // Only the master builds the inventory, then pushes it and tells every client to spawn
            // the weapon models, so all peers show the same weapons.
            if (PhotonNetwork.isMasterClient)  
            {
				LoadInventory(true);
				inventory.Synchronize(photonView);
				photonView.RPC("ShowWeapons", PhotonTargets.All);
			}
			// Create the idle FX instance
			if(idleFxID != AssetDB.ASSET_ID_NONE)
			{
				// Effect is parented to effectPosition so it follows the turret and starts
				// inactive until PlayTurretEffect switches it on.
				GameObject idleFxInstanceObj = AssetDB.GetInstance().CreateInstance<SpecialEffect>( idleFxID, effectPosition.position, effectPosition.rotation);
				idleFxInstanceObj.transform.parent = effectPosition;
				idleFXInstance = idleFxInstanceObj.GetComponent<SpecialEffect>();
				idleFXInstance.gameObject.SetActive(false);
			}
			
			// Create the engage FX instance
			if(engageFxID != AssetDB.ASSET_ID_NONE)
			{
				GameObject engageFxInstanceObj = AssetDB.GetInstance().CreateInstance<SpecialEffect>( engageFxID, effectPosition.position, effectPosition.rotation);
				engageFxInstanceObj.transform.parent = effectPosition;
				engageFXInstance = engageFxInstanceObj.GetComponent<SpecialEffect>();
				engageFXInstance.gameObject.SetActive(false);
			}
			
			// Start in the idle effect state (index 0).
			PlayTurretEffect(0);

			// Scene-placed turrets with a team are ready at once and have no owner; player-built
			// turrets wait for InitTurret to set owner and team.
			if(sceneEntity && team != -1)
			{
				initialised = true;

				ownerPlayerID = -1;
			}
			
			UpdateIndicatorColor();
		}
		
		// Intact gib and alive meshes are shown; hidden gib meshes stay off until needed.
		foreach(GameObject go in gibMeshes)
			go.SetActive(true);
		foreach(GameObject go in hiddenGibMeshes)
			go.SetActive(false);
		foreach(GameObject go in aliveMeshes)
			go.SetActive(true);
		
		// Clone materials for preview
		CloneMaterials();

		// Update Visiblity
		if(builderUnit != null)
			UpdateVisibility( builderUnit.IsSeen(), builderUnit.IsHeard(), false, builderUnit.IsPopped() );
		else if (GameManager.GetInstance() != null)
			UpdateVisibility(GameManager.GetInstance().IsFriendly(PhotonNetwork.player, this), false, false, false);
	}

	public void LoadInventory(bool liveGame)
	{
		// Reset first so repeated loads replace the contents rather than add to them.
		inventory.Reset();
		if (mapEntityInvOverride)
		{
			inventory.LoadInventory(mapEntityItemRefsOverride, mapEntityHand1RefOverride, mapEntityHand2RefOverride, null, null, null, 0, 0, 0, liveGame);
		}
		else
		{
			inventory.LoadInventory(defaultInventory, defaultWeapon1, defaultWeapon2, null, null, null, 0, 0, 0, liveGame);
		}
	}

	[PunRPC]
	public void ShowWeapons()
	{
		// Destroy previously spawned models so calling this again, for example via the RPC after a
		// reload, does not leave duplicates.
		if (shownItemL != null && shownItemL.GetActiveInstance() != null)
		{
			shownItemL.DestroyInstance();
		}
		if (shownItemR != null && shownItemR.GetActiveInstance() != null)
		{
			shownItemR.DestroyInstance();
		}

		Item item = inventory.GetEquipedItem(InventorySlot.Hand1);
		if (item != null)
		{
			// Spawns the model under the left slot on the turret's layer, then binds the weapon
			// controller to this turret and the model's muzzle.
			item.Instantiate(true, false, leftWeaponSlot, gameObject.layer);
			weapon1 = item.weaponController;
			weapon1.ammo = null;
			weapon1.WeaponEquiped(this, weapon1.GetWeaponItem().GetActiveInstance().weaponModelProperties.weapon_muzzle);
			shownItemL = item;
			item.RoofPopped();
			item.UpdateVisibility(IsSeen(), IsHeard(), false, IsPopped());
		}

		// Same steps for the second hand, under the right slot.
		item = inventory.GetEquipedItem(InventorySlot.Hand2);
		if (item != null)
		{
			item.Instantiate(true, false, rightWeaponSlot, gameObject.layer);
			weapon2 = item.weaponController;
			weapon2.ammo = null;
			weapon2.WeaponEquiped(this, weapon2.GetWeaponItem().GetActiveInstance().weaponModelProperties.weapon_muzzle);
			shownItemR = item;
			item.RoofPopped();
			item.UpdateVisibility(IsSeen(), IsHeard(), false, IsPopped());
		}

        // Materials are cloned again because new weapon models were just added.
        CloneMaterials();
	}

	[PunRPC]
	public void InitTurret(int ownerPlayerID, int builderUnitID)
	{
		// Team is taken from the owner's player info; the result is used without a null check.
		PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);

		this.ownerPlayerID = ownerPlayerID;
		team = playerInfo.team;
		initialised = true;

		// A builder ID of 0 means no builder, and builderUnit is left as it was.
		if (builderUnitID != 0)
		{
			UnitController unit = Utilities.FindEntityById(builderUnitID) as UnitController;
			builderUnit = unit;
		}
		UpdateIndicatorColor();
		// InitEntity runs last so the owner, team and builder set here feed its visibility and
		// indicator logic.
		InitEntity();
	}

	// Used when initializing the turret in the build preview
	public void InitPreview()
	{
		// Marked seen so the preview is drawn regardless of line-of-sight state.
		isSeen = true;

		LoadInventory(false);
		ShowWeapons();

		// Disable navmesh component
		var navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
        if (navObstacle != null)
			navObstacle.enabled = false;

		// Switch off all colliders
		foreach (Collider col in GetComponentsInChildren<Collider>())
		{
			// All colliders are switched off and made triggers so the preview neither blocks nor
			// registers hits.
			col.enabled = false;
			col.isTrigger = true;
		}
		GetComponent<Collider>().enabled = false;


		// Switch mesh states
		foreach(GameObject go in gibMeshes)
			go.SetActive(true);
		foreach(GameObject go in hiddenGibMeshes)
			go.SetActive(false);
		foreach(GameObject go in aliveMeshes)
			go.SetActive(true);
		
		InitSynchronization(null);

		indicator.SetActive(false);
		minimapIndicator.SetActive(false);

		if (targetIndicator != null)
			targetIndicator.SetActive(false);
	}
	
	override public void CleanUpEntity()
	{
        base.CleanUpEntity();

		// Stops Update from driving this turret until it is initialised again.
		initialised = false;

		// Clean up gibs
		foreach(GameObject obj in activeGibs)
		{
			// Removes gib copies spawned in Die.
			GameObject.Destroy(obj);
		}
		
		// Switch mesh states
		foreach(GameObject go in gibMeshes)
			go.SetActive(false);
		foreach(GameObject go in hiddenGibMeshes)
			go.SetActive(false);
		foreach(GameObject go in aliveMeshes)
			go.SetActive(false);
		
		// Switch off all colliders
		foreach(Collider col in GetComponentsInChildren<Collider>())
		{
			col.enabled = false;
			col.isTrigger = true;
		}
		GetComponent<Collider>().enabled = false;
		
		InitSynchronization(null);

		indicator.SetActive(false);
		minimapIndicator.SetActive(false);

		if (targetIndicator != null)
			targetIndicator.SetActive(false);

		if (idleFXInstance != null)
			Destroy(idleFXInstance.gameObject);

		if (engageFXInstance != null)
			Destroy(engageFXInstance.gameObject);

		// Inventory and builder link are dropped so a reused object starts empty.
		inventory.Reset();
		builderUnit = null;
	}
	
	override public void Update()
	{
		base.Update();

		// Uninitialised or dead turrets neither aim nor shoot.
		if (!initialised || !IsAlive())
		{
			return;
		}

		if(GameManager.GetInstance() == null)
		{
			return;
		}

		countertenths += Time.deltaTime;

		// Only the master decides targets and fires; the else branch just animates toward the
		// target received through StreamSerializeSubclass.
		if (PhotonNetwork.isMasterClient)
		{
			// Own view ID, used for the line-of-sight query below.
			int viewID = photonView.viewID;

			// Find the target angle
			float angle = target == null ? 0.0f : Vector3.Angle(rotateY.forward, target.transform.position-rotateY.transform.position);

			// Target is no longer alive or target is invisible or outside the firing angle
			if (target != null   &&   (!target.IsAlive() || target.IsSneaking() || angle > FIRING_ANGLE  ||  !LOSManager.GetInstance().CanUnitSeeTarget(viewID, target.photonView.viewID)) )
			{
				// Target lost: clear it, end any bursts in progress, reset both weapons and switch
				// every client back to the idle effect.
				target = null;
				if (shootingWeapon1)
				{
					shootingWeapon1 = false;
					shootingCounter1 = 0;
					weapon1.Reset();
				}
				if(shootingWeapon2)
				{
					shootingWeapon2 = false;
					shootingCounter2 = 0;
					weapon2.Reset();
				}
				photonView.RPC("PlayTurretEffect", PhotonTargets.All, 0);
			}

			// Target searches run only on timer ticks, not every frame, while no live target is
			// held.
			if (target == null || !target.IsAlive())
			{
				if(TenthSecTimer())
				{
					// Takes the nearest visible enemy in the cone; the range check after it
					// discards that enemy when at least one weapon exists and none reports it in
					// range, while a turret with no weapons keeps it.
					target = GetClosestValidTurretTarget();

					// Keep the chosen target only if it is within range
					if(target != null  &&  (weapon1 != null || weapon2 != null)  &&  (weapon1 == null || !weapon1.ValidateRange(this, target))  &&  (weapon2 == null || !weapon2.ValidateRange(this, target))  )
						target = null;

					// Index 1 switches every client to the engage effect.
					if(target != null)
						photonView.RPC("PlayTurretEffect", PhotonTargets.All, 1);
				}
			}

			if (target == null)
			{
				// With no target, the turret turns back toward a point straight ahead along the
				// turret's own forward axis until the local yaw reads zero.
				if (rotateX.localRotation.eulerAngles.y != 0)
					Utilities.RotateTurretTowards(rotateX.position+transform.forward, turnSpeed, rotateY, rotateX);
			}
			// Rotate to target
			else
			{
				// Aims at the target's first visibility source rather than its root position.
				Vector3 aimTarget = target.visibility_source[0].position;
				float minAngle = Utilities.RotateTurretTowards(aimTarget, turnSpeed, rotateY, rotateX);
				// Fires only once the angle returned by the rotation helper is under 20, so shots
				// are not released while still swinging far off target.
				if(minAngle < 20.0f)
				{
					// Each weapon checks its own range and keeps its own burst state, so one can
					// fire while the other is out of range.
					if (weapon1 != null && weapon1.ValidateRange(this, target))
					{
						ShootWeapon(weapon1, ref shootingWeapon1, ref shootingCounter1);
					}
					if (weapon2 != null && weapon2.ValidateRange(this, target))
					{
						ShootWeapon(weapon2, ref shootingWeapon2, ref shootingCounter2);
					}
				}
			}
		}
		else
		{
			// Mirrors the master's rotation so remote clients see the same turning.
			if (target == null)
			{
				if (rotateX.localRotation.eulerAngles.y != 0)
					Utilities.RotateTurretTowards(rotateX.position + transform.forward, turnSpeed, rotateY, rotateX);
			}
			// Rotate to target
			else
			{
				Vector3 aimTarget = target.visibility_source[0].position;
				Utilities.RotateTurretTowards(aimTarget, turnSpeed, rotateY, rotateX);
			}
		}

		// Wrap the tenths counter
		if (countertenths > FADE_IN_TIME)
		{
			// Keeps the overshoot: a counter at FADE_IN_TIME + 0.02 becomes 0.02, so the next tick
			// comes one full period later.
			countertenths = countertenths % FADE_IN_TIME;
		}
	}

	/// <summary>
	/// Picks the closest living, non-sneaking enemy that this turret can see and that lies within
	/// FIRING_ANGLE; returns null if there is none or if this turret has no reveal info.
	/// </summary>
	DestructibleEntity GetClosestValidTurretTarget()
	{
		RevalInfo myRevalInfo = LOSManager.GetInstance().GetRevalInfo(photonView.viewID);
		float closestSqrMag = float.MaxValue;
		DestructibleEntity closestTarget = null;

		if(myRevalInfo != null)
		{
			// Candidates come only from units the line-of-sight system has already detected for
			// this turret.
			foreach(int _id in myRevalInfo.detectedUnitKeys)
			{
				RevalInfo revalInfo = LOSManager.GetInstance().GetRevalInfo(_id);

				// Always acquire unit, but only acquire turret or vehicle if its not occupied by a unit
				if(  ((revalInfo.entity.entityType == EntityType.Unit)  &&  (((UnitController)(revalInfo.entity)).currentVehicle == null)) || 
				     (revalInfo.entity.entityType == EntityType.Vehicle || revalInfo.entity.entityType == EntityType.Turret) )
				{
					// Being detected is not enough; the candidate must currently be visible.
					if(myRevalInfo.detectedUnits[_id].canSee)
					{
						DestructibleEntity currEntity = (DestructibleEntity)revalInfo.entity;
						
						// Take only alive targets and only those which are an enemy
						if(currEntity != null  &&  currEntity.IsAlive()  &&  !currEntity.IsSneaking()   && GameManager.GetInstance().IsEnemy(myRevalInfo.entity, currEntity) )
						{
							// If within firing angle
							float angle = Vector3.Angle(rotateY.forward, currEntity.transform.position-rotateY.transform.position);
							if(angle <= FIRING_ANGLE)
							{
								// Squared distance avoids a square root; ties keep the earlier
								// candidate because the comparison is strict.
								float sqrDist = (myRevalInfo.entity.transform.position-currEntity.transform.position).sqrMagnitude;
								if(sqrDist < closestSqrMag)
								{
									closestSqrMag = sqrDist;
									closestTarget = currEntity;
								}
							}
						}
					}
				}
			}
		}

		return closestTarget;
	}
	/// <summary>
	/// True on any frame where the counter has passed FADE_IN_TIME; Update wraps the counter
	/// afterwards, so this fires about once per period.
	/// </summary>
	public bool TenthSecTimer()
	{
		if (countertenths > FADE_IN_TIME)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Advances one weapon's burst by one frame. A new burst may start only when the weapon is not
	/// cooling down, while a running burst continues regardless.
	/// </summary>
	void ShootWeapon(WeaponController weapon, ref bool isShooting, ref float shotCounter)
	{
		if(isShooting || (!weapon.IsCoolingDown()) )
		{
			shotCounter -= Time.deltaTime;
			if(shotCounter <= 0)
			{
				// Attack FX plays on all clients once, at the start of a burst.
				if(!isShooting)
					weapon.photonView.RPC("PlayAttackFX", PhotonTargets.All, 1);
				bool weaponBlocked;
				// Aims at the target's torso, pulled 0.5 units along the line toward the turret;
				// Shoot reports when the burst is finished.
				bool doneShooting = weapon.Shoot(target.GetLimbBone(Limb.torso).transform.position - (transform.position-target.transform.position).normalized*0.5f, target, this, inventory, out weaponBlocked);

				isShooting = !doneShooting;
				
				// Add another delay cycle
				SpecialEffect specialEffect = AssetDB.GetInstance().GetPrefab<SpecialEffect>(weapon.GetCurrentMode().attackFxID);
				float fxDuration = specialEffect.attackDuration;
				// Spreads the shots across the effect length: an attackDuration of 1.0 with 4
				// shots gives 0.25 between shots. The delay is added, not assigned, so any
				// overshoot below zero carries over.
				float shotDelay = fxDuration/weapon.GetCurrentMode().shots;
				shotCounter += shotDelay;
				
				// Inventory is pushed after every shot so clients see ammo changes.
				inventory.Synchronize(photonView);
			}
		}
	}
		
	override public bool IsOwnedBy(PhotonPlayer networkPlayer)
	{
		if(ownerPlayerID == -1 || networkPlayer == null)
			return false;
		
		PlayerInfo ownerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);
		if(ownerInfo == null)
			return false;
		
		// Ownership is decided by matching the player object stored for the owner ID.
		return networkPlayer.Equals(ownerInfo.photonPlayer);
	}
	
	override public bool IsOwnedBy(int playerID)
	{		
		return ownerPlayerID == playerID;
	}

	override public PhotonPlayer GetOwner()
	{
		if (ownerPlayerID == -1)
			return null;

		if (GameManager.GetInstance() == null)
			return null;

		PlayerInfo ownerInfo = GameManager.GetInstance().FindPlayerInfo(ownerPlayerID);
		if (ownerInfo == null)
			return null;

		return ownerInfo.photonPlayer;
	}

	override public int GetOwnerPlayerID()
	{
		return ownerPlayerID;
	}
	
	override public bool IsDestructible()
	{
		return currentProperties.currentHP > 0;
	}
	
	override public float GetCurrentHP()
	{
		return currentProperties.currentHP;
	}

	override public float GetMaxHP()
	{
		return currentProperties.maxHP;
	}
	
	override public void Heal(float healedHP)
	{
		// Result stays within 0 to max HP, so overhealing is capped.
		currentProperties.currentHP = Mathf.Clamp( currentProperties.currentHP + healedHP, 0, GetMaxHP());
	}

	override public float GetResistance(GameDamageType damageType)
	{
		switch(damageType)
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
		
		// Unknown damage types are logged and give zero resistance.
		Debug.LogError("Invalid damage type:"+damageType);
		return 0.0f;
	}

	override public int GetSkillLevel(Skill skill)
	{
		// Same level for every skill.
		return 150;
	}

	override public float GetDetectionStat(EntityType targetType)
	{
		// Same detection value whatever the target type.
		return currentProperties.detectionSkill;
	}

	override public void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
	{
        if (indestructible)
            return;

        // Only the hit that first takes HP to zero or below triggers death, so later hits on a
        // dead turret do not fire Die or the script event again.
        bool alreadyDead = (currentProperties.currentHP <= 0);
		
		currentProperties.currentHP -= result.damage;
		if(currentProperties.currentHP <= 0 && !alreadyDead)
        {
            // Death runs on every client through the RPC; the script engine is told once, here on
            // the hit's side.
            photonView.RPC("Die", PhotonTargets.All, result.pushForce, true, 0, result.Critical, (int)result.visualDamageType);
            ScriptEngine.GetInstance().OnObjectDestroyed(this, shooter);
        }
	}
	
	[PunRPC]
	override public void Die(Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
	{
        // Any exception is caught and logged so one bad piece does not stop the RPC handler with
        // an unhandled error.
        try
        {
            currentProperties.currentHP = 0;
            StopEffects();

            // Visual impact
            if (playEffects && deathFxID != AssetDB.ASSET_ID_NONE)
            {
                // Effect comes from a pool and is placed at the first visibility source.
                AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(deathFxID, visibility_source[0].position, visibility_source[0].rotation);
            }
            SetHightlight();

            // Switch mesh states
            foreach (GameObject go in aliveMeshes)
                go.SetActive(false);


            // Apply gibs
            foreach (GameObject go in gibMeshes)
            {
                // Gibs are copies parented to the turret; the template meshes are hidden and the
                // copies are tracked so CleanUpEntity can destroy them.
                GameObject gib = Instantiate(go, go.transform.position, go.transform.rotation) as GameObject;
                activeGibs.Add(gib);

                go.SetActive(false);

                gib.SetActive(true);
                gib.transform.parent = transform;

                Collider col = gib.GetComponentInChildren<Collider>();
                // A gib without a collider stays visible but gets no physics push.
                if (col == null)
                {
                    if(Application.isEditor)
                        Debug.LogWarning("Missing turret gib collider " + go.name + " " + gib.name);
                    continue;
                }

                col.enabled = true;
                col.isTrigger = false;
                gib.GetComponent<Rigidbody>().isKinematic = false;

                // Limits how fast overlapping gibs are pushed apart.
                gib.GetComponent<Rigidbody>().maxDepenetrationVelocity = 1f;
                // Force is applied at a random point inside the collider, so gibs tumble
                // differently.
                gib.GetComponent<Rigidbody>().AddForceAtPosition(force, Utilities.GetRandomPointInsideCollider(col));
            }

            // With obstacle and collider off, the wreck no longer blocks pathing or hits.
            var navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
            if(navObstacle != null)
                navObstacle.enabled = false;
            GetComponent<Collider>().enabled = false;

            indicator.gameObject.SetActive(false);
            minimapIndicator.gameObject.SetActive(false);

            if (targetIndicator != null)
                targetIndicator.SetActive(false);
        }
		catch(Exception ex)
		{
			Debug.LogError(ex);
		}
	}
	
	override public ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
	{
        // Impact effects depend on the turret's surface type; the limb is not used.
        return Utilities.FindImpactFXInArray(damageType, surfaceType, hitType, TerrainSurface.GetInstance().impactFX.impactEffects);
	}

	protected override void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
	{
		// Read and write order must match: HP first, then target view ID, with 0 meaning no
		// target.
		stream.Serialize(ref currentProperties.currentHP);

		int targetViewID = target == null ? 0 : target.photonView.viewID;
		stream.Serialize(ref targetViewID);
		// The receiving side turns the ID back into an entity; this is how non-master clients
		// learn what to aim at.
		if(!stream.isWriting)
			target = (DestructibleEntity)Utilities.FindEntityById(targetViewID);
	}

	public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity(serializedState, mapData, isLiveGame);

		// The custom flag is read first because it decides whether stored properties replace the
		// prefab's.
		if (serializedState.ContainsKey("CustomTurretProperties"))
		{
			customProperties = (bool)serializedState["CustomTurretProperties"];
		}

		if (serializedState.ContainsKey("TurretProperties"))
		{
			if (customProperties)
			{
				currentProperties = (TurretProperties)serializedState["TurretProperties"];
			}
			// The snapshot is refreshed either way so later InitEntity calls restore the loaded
			// values.
			originalProperties = (TurretProperties)currentProperties.Clone();
		}

		if (serializedState.ContainsKey("TurretInvOverride"))
		{
			mapEntityInvOverride = (bool)serializedState["TurretInvOverride"];
		}

		if (mapEntityInvOverride)
		{
			mapEntityItemRefsOverride = (List<ItemRef>)serializedState["TurretItemRefsOverride"];

			// A missing hand key means an empty hand, matching SerializeEntity, which removes the
			// key in that case.
			if (serializedState.ContainsKey("TurretHand1RefOverride"))
			{
				mapEntityHand1RefOverride = (ItemRef)serializedState["TurretHand1RefOverride"];
			}
			else
			{
				mapEntityHand1RefOverride = null;
			}

			if (serializedState.ContainsKey("TurretHand2RefOverride"))
			{
				mapEntityHand2RefOverride = (ItemRef)serializedState["TurretHand2RefOverride"];
			}
			else
			{
				mapEntityHand2RefOverride = null;
			}
		}

		if (serializedState.ContainsKey("TurretTeamValue"))
		{
			team = (int)serializedState["TurretTeamValue"];
			// Stored team also becomes the original team.
			originalTeam = team;
		}
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity(serializedState);

		// Dictionary.Add throws on a duplicate key, so these keys must not already be present.
		serializedState.Add("CustomTurretProperties", customProperties);
		serializedState.Add("TurretProperties", currentProperties);

		serializedState.Add("TurretInvOverride", mapEntityInvOverride);

		if (mapEntityInvOverride)
		{
			// Override lists are rebuilt from the live inventory so editor changes are what gets
			// saved.
			mapEntityItemRefsOverride = new List<ItemRef>();
			foreach (Item item in inventory.items)
			{
				mapEntityItemRefsOverride.Add(ItemRef.FromItem(item));
			}

			mapEntityHand1RefOverride = null;
			mapEntityHand2RefOverride = null;
			if (inventory.GetEquipedItem(InventorySlot.Hand1) != null)
			{
				mapEntityHand1RefOverride = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand1));
			}
			if (inventory.GetEquipedItem(InventorySlot.Hand2) != null)
			{
				mapEntityHand2RefOverride = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand2));
			}

			if (mapEntityHand1RefOverride != null)
			{
				serializedState.Add("TurretHand1RefOverride", mapEntityHand1RefOverride);
			}
			else
			{
				serializedState.Remove("TurretHand1RefOverride");
			}

			if (mapEntityHand2RefOverride != null)
			{
				serializedState.Add("TurretHand2RefOverride", mapEntityHand2RefOverride);
			}
			else
			{
				serializedState.Remove("TurretHand2RefOverride");
			}

			serializedState.Add("TurretItemRefsOverride", mapEntityItemRefsOverride);
 		}
	}
	
	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);
		
		// The builder unit is restored from the targetEntity slot, which SaveState uses for the
		// builder's entity ID.
		ownerPlayerID = data.ownerPlayer;
		if (data.targetEntity != 0)
		{
			builderUnit = usedEntityIDs[data.targetEntity] as UnitController;
		}

        UpdateIndicatorColor();

		inventory.Reset();
		if (mapEntityInvOverride)
		{
			// Items come from the save; hand items come from the override or defaults, just as on
			// first load.
			inventory.LoadInventory(data.itemRefs, mapEntityHand1RefOverride, mapEntityHand2RefOverride, null, null, null, 0, 0, 0, true);
		}
		else
		{
			inventory.LoadInventory(data.itemRefs, defaultWeapon1, defaultWeapon2, null, null, null, 0, 0, 0, true);
		}
		ShowWeapons();

		initialised = true;
		
		// HP is restored after weapons are shown; a dead turret is put into its wrecked state
		// locally, with no effects, pushed backward with force 3000.
		currentProperties.currentHP = data.currentHP;
		if (data.currentHP <= 0)
		{
			Die(-transform.forward * 3000f, false, 0, false, (int)VisualDamageType.Piercing);
		}
	}

	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);
		
		data.ownerPlayer = ownerPlayerID;
		if (builderUnit != null)
		{
			// Builder ID goes into targetEntity; LoadSavedState reads it back from there.
			data.targetEntity = builderUnit.entityID;
		}

		data.currentHP = currentProperties.currentHP;
		// Only the item list is saved; hand items are rebuilt from the override or default fields
		// on load.
		for (int index = 0; index < inventory.items.Count; index++)
		{
			data.itemRefs.Add(ItemRef.FromItem(inventory.items[index]));
		}
	}

	[PunRPC]
	public void PlayTurretEffect(int index)
	{
		// INACTIVE
		if(index == 0)
		{
			if(engageFXInstance != null)
			{
				engageFXInstance.Stop();
				engageFXInstance.gameObject.SetActive(false);
			}
			
			if(idleFXInstance != null)
			{
				idleFXInstance.gameObject.SetActive(true);
				idleFXInstance.Play();
			}
		}
		// ACTIVE
		else 
		{
			if(idleFXInstance != null)
			{
				idleFXInstance.Stop();
				idleFXInstance.gameObject.SetActive(false);
			}
			
			if(engageFXInstance != null)
			{
				engageFXInstance.gameObject.SetActive(true);
				engageFXInstance.Play();
			}
		}
	}

	public void StopEffects()
	{
		// Turns both effects off, as Die needs, unlike PlayTurretEffect, which always leaves one
		// running.
		if (engageFXInstance != null)
		{
			engageFXInstance.Stop();
			engageFXInstance.gameObject.SetActive(false);
		}

		if (idleFXInstance != null)
		{
			idleFXInstance.Stop();
			idleFXInstance.gameObject.SetActive(false);
		}
	}

	public Inventory GetInventory()
	{
		return inventory;
	}

	protected override Renderer[] GetFadingRenderers()
	{
		// Passing true also includes renderers on inactive children.
		return bodyRoot.GetComponentsInChildren<Renderer>(true);
	}
}

// Class used to store turret variables loaded from editor
[Serializable]
public class TurretProperties : ICloneable
{
	//Health
	public float currentHP;
	/// <summary>
	/// Upper bound used by Heal.
	/// </summary>
	public float maxHP;
	
	//Armor
	public int mechanicalDR = 0;
	/// <summary>
	/// Values returned by GetResistance for the matching damage types.
	/// </summary>
	public int fireDR = 0;
	public int explosionDR = 0;
	public int energyDR = 0;

	//Detection
	public int detectionSkill = 0;

	/// <summary>
	/// A memberwise copy is enough here because every field is a value type, so the clone and the
	/// source can change independently.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
}
