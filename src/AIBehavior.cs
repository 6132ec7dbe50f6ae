/*
 * Decides, tick by tick, what an AI-driven unit does by queueing tasks on its UnitController.
 * ProcessAIBehavior walks the unit's ordered behavior list and calls one handler per entry,
 * stopping at the first handler that returns true and recording that behavior in currentBehavior.
 * Most handlers have two branches: a continue branch, used when they already own currentBehavior,
 * that reports whether their queued actions are still active or pending, and a start branch that
 * checks conditions, often interrupts and clears the task queue, and then adds new tasks. Fields
 * such as lastAttacker, lastEngageTarget, desiredDefenseZone and callsForHelp carry memory between
 * ticks and between handlers, and CallForHelp writes into other units' callsForHelp lists. Shared
 * helpers pick weapons, safe spots, detours and healing items.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attached per unit; ProcessAIBehavior is the per-tick entry point and UnitDeathEvent lets a dying
/// unit push reactions onto nearby idle units with the same owner.
/// </summary>
public class AIBehavior : MonoBehaviour {

	/// <summary>
	/// Filled by other units' CallForHelp broadcasts and consumed by ProcessGoHelp, which drops
	/// entries older than 5 seconds or whose caller has died.
	/// </summary>
	List<CallForHelp> callsForHelp = new List<CallForHelp>();

	/// <summary>
	/// One-shot latches for the three call-for-help triggers; each is set only when CallForHelp
	/// actually broadcasts, so a throttled attempt is retried on later ticks, and only Reset clears
	/// them again.
	/// </summary>
	bool callHelpSightTriggered = false;
	bool callHelpOutnumberedTriggered = false;
	bool callHelpLowHPTriggered = false;

	/// <summary>
	/// Fallback target for FindAndAttackClosestEnemy when nothing is detected (and the preferred
	/// target for Defensive units); cleared once an engagement is queued and when hide-and-heal
	/// starts, so it is acted on once.
	/// </summary>
	internal DestructibleEntity lastAttacker = null;
	/// <summary>
	/// Together with the path distance below, stops the engage logic from re-queueing every tick: a
	/// new target replaces this one only if it is different and has a shorter path. Both are reset
	/// whenever EngageEnemy or Follow start fresh.
	/// </summary>
	internal DestructibleEntity lastEngageTarget = null;
	internal float lastEngageTargetpathDist = float.MaxValue;

	/// <summary>
	/// While true, ProcessAIBehavior returns at once, so no handler runs and currentBehavior keeps
	/// its previous value.
	/// </summary>
	internal bool beingHealed = false;

	/// <summary>
	/// Set from the route's wait time when a patrol leg starts; a new leg starts only while it is
	/// zero or below, and aiming zeroes it so patrol can resume right after combat.
	/// </summary>
	internal float patrolWaitCounter = 0;
	internal int patrolTravelDir = 1; // 1 or -1

	/// <summary>
	/// Zone picked by ProcessDefendZone; while set, FindAndAttackClosestEnemy only advances on
	/// enemies that are inside it.
	/// </summary>
	internal GenericZone desiredDefenseZone = null;

	/// <summary>
	/// Written at the end of each ProcessAIBehavior call; each handler compares against it to
	/// choose between continuing its own work and starting anew.
	/// </summary>
	internal AIBehaviorID currentBehavior;

	RaycastHit hit;
	/// <summary>
	/// Fixed buffer for the non-allocating box cast in CallForHelp, so a single call reaches at
	/// most 10 colliders.
	/// </summary>
	RaycastHit[] boxCastHits = new RaycastHit[10];

	void Awake()
	{
		hit = new RaycastHit();
	}

	/// <summary>
	/// Clears the call-for-help queue and latches and the chosen defense zone; engage memory,
	/// patrol state and lastAttacker are left untouched.
	/// </summary>
	public void Reset()
	{
		callsForHelp.Clear();
		callHelpSightTriggered = false;
		callHelpOutnumberedTriggered = false;
		callHelpLowHPTriggered = false;
		desiredDefenseZone = null;
	}

	/// <summary>
	/// Priority loop: entries earlier in unit.currentAIBehaviors win because the loop stops at the
	/// first handler returning true. The call-for-help and Sneak handlers always return false, so
	/// they act as side effects and never block later entries. Example: with [CallForHelp_OnSight,
	/// EngageEnemy, Patrol], the call may broadcast, then EngageEnemy returns true and Patrol is
	/// not called this tick.
	/// </summary>
	public void ProcessAIBehavior (UnitController unit)
	{
		if (beingHealed)
		{
			return;
		}

		bool processed = false;
		for (int i = 0, count = unit.currentAIBehaviors.Count; i < count && !processed; i++)
		{
			AIBehaviorRef aiBehavior = unit.currentAIBehaviors[i];

			switch (aiBehavior.ID)
			{
				// None is a no-op entry; processed stays false and the loop moves on.
				case AIBehaviorID.None:
				{
					break;
				}
				case AIBehaviorID.EngageEnemy:
				{
					processed = ProcessEngageEnemy(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.Follow:
				{
					processed = ProcessFollow(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.RetreatWhenOutnumbered:
				{
					processed = ProcessRetreatWhenOutnumbered(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.LowHealth_HideAndHeal:
				{
					processed = ProcessLowHealth_HideAndHeal(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.SeekAndHealTeammates:
				{
					processed = ProcessSeekAndHealTeammates(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.PlantTraps:
				{
					processed = ProcessPlantTraps(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.DisarmMines:
				{
					processed = ProcessDisarmMines(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.CallForHelp_WhenOutNumbered:
				{
					processed = ProcessCallForHelp_WhenOutNumbered(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.CallForHelp_OnSight:
				{
					processed = ProcessCallForHelp_OnSight(unit, aiBehavior);
					break;
				}
				case AIBehaviorID.CallForHelp_OnLowHealth:
				{
					processed = ProcessCallForHelp_OnLowHealth(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.Patrol:
				{
					processed = ProcessPatrol(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.Sneak:
				{
					processed = ProcessSneak(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.RespondToCallForHelp:
				{
					processed = ProcessGoHelp(unit, aiBehavior);
					break;
				}

				case AIBehaviorID.HideWhenSeen:
				{
					processed = ProcessHideWhenSeen(unit, aiBehavior);
					break;
				}
				case AIBehaviorID.CaptureFlag:
				{
					processed = ProcessCaptureFlag(unit, aiBehavior);
					break;
				}
				case AIBehaviorID.ReviveTeammates:
				{
					processed = ProcessReviveTeammates(unit, aiBehavior);
					break;
				}
				case AIBehaviorID.CaptureTerritory:
				{
					processed = ProcessCaptureTerritory(unit, aiBehavior);
					break;
				}
				case AIBehaviorID.DefendZone:
				{
					processed = ProcessDefendZone(unit, aiBehavior);
					break;
				}
			}

			// Only the winning behavior is recorded; handlers that returned false earlier in the
			// list leave no trace here.
			if (processed)
				currentBehavior = aiBehavior.ID;
		}

		// Falling to None makes every handler take its start branch on the next tick.
		if (!processed)
			currentBehavior = AIBehaviorID.None;
	}

	/// <summary>
	/// Continue branch: keeps the weapon matched to the current target, reruns the target search
	/// (which only queues work for a new, closer target) and stays in charge while aiming,
	/// attacking, reloading or using a door. Start branch: forgets the last target so any found
	/// enemy is accepted, and returns whatever the search returns.
	/// </summary>
	public bool ProcessEngageEnemy (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.EngageEnemy)
		{
			// The weapon check is skipped while a hand switch is active or queued, otherwise a
			// second switch would be queued before the first completes.
			if (!unit.IsActionActive(Action.Switch_Hands) && !unit.IsActionPending(Action.Switch_Hands))
	        {
		        if (unit.targetEntity != 0) // if targetEntity has value
		        {
					DestructibleEntity target = Utilities.FindEntityById(unit.targetEntity) as DestructibleEntity;
			        // fail safe
			        if (target == null || !target.IsAlive())
			        {
				        // Action.Stop is used to interrupt and clear everything for the lost
				        // target; returning false lets lower-priority behaviors take over this
				        // tick.
				        unit.InterruptActiveStates(Action.Stop);
				        unit.ClearTaskQueue(Action.Stop);
				        return false;
			        }

					WeaponController idealWeapon = GetIdealWeapon(unit, target);
			        // if my acitve weapon is not ideal, switch active weapon to ideal weapon.
			        if (unit.activeWeaponController != idealWeapon)
			        {
			        	SwitchToIdealWeapon(unit, idealWeapon);
			        }
		        }
	        }

	        // The target search may interrupt and clear Aim tasks, so it is held off while a
	        // reload or door use is underway to avoid cutting those short.
	        if (!unit.IsActionActive(Action.Reload) && !unit.IsActionPending(Action.Reload) &&
				!unit.IsActionPending(Action.UseDoor) && !unit.IsActionActive(Action.UseDoor))
			{
				FindAndAttackClosestEnemy(unit, data);
			}
	        
			if (unit.IsActionActive(Action.Aim) || unit.IsActionActive(Action.Attack) ||
				unit.IsActionPending(Action.Aim) || unit.IsActionPending(Action.Attack) ||
				unit.IsActionActive(Action.Reload) || unit.IsActionPending(Action.Reload) ||
				unit.IsActionPending(Action.UseDoor) || unit.IsActionActive(Action.UseDoor))
			{
				return true;
			}
		}
		else // not in EngageEnemy state
		{
			// Resetting to null and float.MaxValue guarantees that the search below treats any
			// found enemy as an improvement.
			lastEngageTarget = null;
			lastEngageTargetpathDist = float.MaxValue;

			return FindAndAttackClosestEnemy(unit, data);
		}

		return false;
	}

	/// <summary>
	/// Picks a target, decides per stance whether to close in and/or shoot, then queues stand-up,
	/// detour, move and aim tasks. Returns true only when an aim task was queued; an approach-only
	/// engagement, a repeated target or a farther target return false. Weapon flags come from
	/// GetIdealWeapon for whichever candidate is finally chosen.
	/// </summary>
	bool FindAndAttackClosestEnemy (UnitController unit, AIBehaviorRef data)
	{
		bool isMeleeNow = false;
		bool isGrenadeNow = false;
		WeaponController idealWeapon = unit.activeWeaponController;
		LOSManager losManager = LOSManager.GetInstance();
		RevalInfo info = losManager.GetRevalInfo(unit.photonView.viewID);

		// find closest detected enemy to engage
		float closestEnemyEngageDistance = float.MaxValue;
		DestructibleEntity closestDetectedEnemy = null;
		// get closest enemy
		bool canTargetSeen = false;

		// if we are not carrying any flag including flare gun
		if (unit.inventory.carriedFlag == null)
		{
			// Candidates are detected units on foot, vehicles and turrets that are alive, not
			// sneaking and hostile; the closest by weighted squared distance wins.
			foreach (int key in info.detectedUnitKeys)
			{
				RevalInfo pInfo = losManager.GetRevalInfo(key);

				if (((pInfo.entity.entityType == EntityType.Unit && ((UnitController)pInfo.entity).currentVehicle == null) || (pInfo.entity.entityType == EntityType.Vehicle) || (pInfo.entity.entityType == EntityType.Turret)))
				{
					DestructibleEntity trgEntity = (DestructibleEntity)pInfo.entity;

					// if pInfo is alive
					if (trgEntity != null && trgEntity.IsAlive() && !trgEntity.IsSneaking() 
						&& GameManager.GetInstance().IsEnemy(unit, trgEntity))
					{
						Vector3 pos = trgEntity.transform.position;
						float distance = Utilities.GetWeightedSquareDistance(info.entity.transform.position, pos);

						if (distance < closestEnemyEngageDistance)
						{
							// The weapon flags are computed for each new closest candidate, so
							// they end up describing the chosen target.
							idealWeapon = GetIdealWeapon(unit, trgEntity);
							isMeleeNow = (idealWeapon.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || idealWeapon.GetCurrentMode().usedSkill == Skill.Melee);
							isGrenadeNow = (idealWeapon.GetWeaponItem().itemData.itemType == ItemType.Grenade);
							closestEnemyEngageDistance = distance;
							closestDetectedEnemy = trgEntity;
				            // Line of sight comes from this unit's own detection record for that
				            // key, not from a fresh raycast.
				            canTargetSeen = info.detectedUnits[key].canSee;
						}
					}
				}
			}
		}

        // if no detected target and last attacker claim someone is attacking us
        if (closestDetectedEnemy == null || unit.currentBehavior == Behavior.Defensive)
		{
			// Used when nothing was detected or, for Defensive units, even over a detected enemy.
			// A melee choice with no reach position drops the attacker, since the unit could
			// neither approach nor strike.
			if (lastAttacker != null)
			{
				closestDetectedEnemy = lastAttacker;
                canTargetSeen = losManager.CanUnitSeeTarget(unit.photonView.viewID, lastAttacker.photonView.viewID);

				idealWeapon = GetIdealWeapon(unit, closestDetectedEnemy);
				isMeleeNow = (idealWeapon.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || idealWeapon.GetCurrentMode().usedSkill == Skill.Melee);
				isGrenadeNow = (idealWeapon.GetWeaponItem().itemData.itemType == ItemType.Grenade);

				if (isMeleeNow && Utilities.GetReachPosition(closestDetectedEnemy, unit).IsInvalid())
					closestDetectedEnemy = null;
			}
		}

		if (closestDetectedEnemy != null)
		{
			// do not spam this piece of code every frame. not to confuse the unit.
			if (lastEngageTarget != closestDetectedEnemy)
			{
				// A switch happens only with no previous target or a shorter path. Example:
				// previous path 30, new target path 20 gives a re-engage; path 40 leaves the old
				// plan and returns false.
				if (lastEngageTarget == null || lastEngageTargetpathDist > Utilities.CalculatePathDistance(unit,closestDetectedEnemy.transform.position))
				{
					bool goCloser = false;
					bool takeShot = false;

					// Defensive: approach only after being attacked and when melee, unseen or out
					// of range; shoot when attacked with melee or when the target is seen and in
					// range.
					if (unit.currentBehavior == Behavior.Defensive)
					{
		                goCloser = (lastAttacker != null && (isMeleeNow || !canTargetSeen || !idealWeapon.ValidateRange(unit, closestDetectedEnemy)));
						takeShot = (lastAttacker != null && isMeleeNow) || (canTargetSeen && idealWeapon.ValidateRange(unit, closestDetectedEnemy));
						if (isGrenadeNow)
						{
							// For grenades the shot is allowed only when the arc check returns
							// exactly the aim point 0.1 above the target, replacing the stance's
							// own takeShot value; the same override is repeated for each stance.
							Vector3 furthestHit = Utilities.CheckGrenadeArcCollision(unit.visibility_source[0].position, closestDetectedEnemy.transform.position + Vector3.up * 0.1f, unit);
							takeShot = furthestHit.Equals(closestDetectedEnemy.transform.position + Vector3.up * 0.1f);
						}
					}

					// Aggressive always wants to shoot and closes in whenever melee, unseen or out
					// of range.
					if (unit.currentBehavior == Behavior.Aggressive)
					{
		                goCloser = (isMeleeNow || !canTargetSeen || !idealWeapon.ValidateRange(unit, closestDetectedEnemy));
		                takeShot = true;
						if (isGrenadeNow)
						{
							Vector3 furthestHit = Utilities.CheckGrenadeArcCollision(unit.visibility_source[0].position, closestDetectedEnemy.transform.position + Vector3.up * 0.1f, unit);
							takeShot = furthestHit.Equals(closestDetectedEnemy.transform.position + Vector3.up * 0.1f);
						}
					}

					// Passive never moves toward a target and shoots only under the same
					// conditions as Defensive.
					if (unit.currentBehavior == Behavior.Passive)
					{
		                goCloser = false;
		                takeShot = (lastAttacker != null && isMeleeNow) || (canTargetSeen && idealWeapon.ValidateRange(unit, closestDetectedEnemy));
						if (isGrenadeNow)
						{
							Vector3 furthestHit = Utilities.CheckGrenadeArcCollision(unit.visibility_source[0].position, closestDetectedEnemy.transform.position + Vector3.up * 0.1f, unit);
							takeShot = furthestHit.Equals(closestDetectedEnemy.transform.position + Vector3.up * 0.1f);
						}
					}

					// A defense zone overrides the stance: the unit advances only on enemies
					// inside the zone, and a melee unit that will not advance cannot hit, so it
					// does not shoot.
					if (desiredDefenseZone != null)
					{
						goCloser = desiredDefenseZone.entitiesInZone.ContainsKey(closestDetectedEnemy);
						if (isMeleeNow && !goCloser)
							takeShot = false;
					}

					// Returning before the memory below is updated means the same target is
					// evaluated again on the next tick.
					if (!takeShot && !goCloser)
						return false;

					// The stored path distance becomes the bar a later target must beat; clearing
					// lastAttacker makes the fallback one-shot; clearing Aim drops aims at the
					// previous target.
					lastEngageTarget = closestDetectedEnemy;
					lastEngageTargetpathDist = Utilities.CalculatePathDistance(unit,lastEngageTarget.transform.position);
					lastAttacker = null;
					unit.InterruptActiveStates(Action.Aim);
					unit.ClearTaskQueue(Action.Aim);

			        // if my acitve weapon is not ideal, switch active weapon to ideal weapon.
			        if (unit.activeWeaponController != idealWeapon)
			        {
			        	SwitchToIdealWeapon(unit, idealWeapon);
			        }

					// Tasks are queued in order: stand up if crouched, an optional random detour
					// for targets over 5 units away, then the reach position that tracks the
					// target.
					if (goCloser)
					{
						Vector3 pos = Utilities.GetReachPosition(closestDetectedEnemy, unit);

				        if (pos.IsInvalid())
				            return false;
						
						if(unit.currentStance == Stance.Crouch){
							unit.taskQueue.Add(UnitController.ChangeStanceAction.CreateTask(Stance.Stand));
						}

						Vector3 detour = FindDetour(unit, pos);
						if (!detour.IsInvalid())
							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(detour, null, false));

						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(pos, closestDetectedEnemy, false));
					}

					if (takeShot)
					{
						// Grenades are aimed at a fixed ground point just above the target's feet;
						// other weapons aim at the entity itself.
						if (isGrenadeNow)
							unit.taskQueue.Add(UnitController.AimAction.CreateTask(closestDetectedEnemy.transform.position + Vector3.up * 0.1f));
						else
							unit.taskQueue.Add(UnitController.AimAction.CreateTask(closestDetectedEnemy));

						// Stored so the EngageEnemy continue branch can look up the target by id
						// on later ticks.
						unit.targetEntity = closestDetectedEnemy.photonView.viewID;

						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A hand weapon is usable if the unit may use it and it has ammo or can reload. With none
	/// usable it falls back to meleeAttack1; with one, it takes that one. With both, exactly one
	/// being in range decides; otherwise higher significance (baseDamage times shots) wins and a
	/// tie keeps the active weapon. Example: hand1 10x3=30 and hand2 8x6=48 both in range gives
	/// hand2.
	/// </summary>
	WeaponController GetIdealWeapon (UnitController unit, DestructibleEntity target)
	{
        WeaponController idealWeapon = unit.activeWeaponController;
        Item hand1Item = unit.inventory.GetEquipedItem(InventorySlot.Hand1);
        Item hand2Item = unit.inventory.GetEquipedItem(InventorySlot.Hand2);
        WeaponController hand1WC = hand1Item == null ? null : hand1Item.weaponController;
        WeaponController hand2WC = hand2Item == null ? null : hand2Item.weaponController;
        bool cUseItem1 = hand1WC != null && hand1WC.CanUnitUseWeapon(unit, unit.inventory) == WeaponUseValidation.CanUse &&
                            (hand1WC.HasAmmoToShoot(unit.inventory) || hand1WC.CanReload(unit.inventory, null));
        bool cUseItem2 = hand2WC != null && hand2WC.CanUnitUseWeapon(unit, unit.inventory) == WeaponUseValidation.CanUse &&
                            (hand2WC.HasAmmoToShoot(unit.inventory) || hand2WC.CanReload(unit.inventory, null));
        if (!cUseItem1 && !cUseItem2) // both weapons cannot be used due to no ammo or restriction.
        {
            idealWeapon = unit.inventory.meleeAttack1.weaponController;
        }
        else if ((cUseItem1 && !cUseItem2) || (!cUseItem1 && cUseItem2)) // only one weapon can be used.
        {
            idealWeapon = cUseItem1 ? hand1WC : hand2WC;
        }
        else // both weapons are usable, need to use significance of the weapon to weight the weapon.
        {
            bool cTargetInRange1 = (hand1WC != null && hand1WC.ValidateRange(unit, target));
            bool cTargetInRange2 = (hand2WC != null && hand2WC.ValidateRange(unit, target));
            float cWeaponSignificance1 = hand1WC == null ? 0 : hand1WC.GetCurrentMode().baseDamage * hand1WC.GetCurrentMode().shots;
            float cWeaponSignificance2 = hand2WC == null ? 0 : hand2WC.GetCurrentMode().baseDamage * hand2WC.GetCurrentMode().shots;
            bool isMelee1 = (hand1WC != null && (hand1WC.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || hand1WC.GetCurrentMode().usedSkill == Skill.Melee));
            bool isMelee2 = (hand2WC != null && (hand2WC.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || hand2WC.GetCurrentMode().usedSkill == Skill.Melee));

            // Against a stationary target a grenade's significance is replaced by its trap attack
            // damage instead of the weapon mode's damage times shots.
            if (hand1WC != null && hand1WC.GetWeaponItem().itemData.itemType == ItemType.Grenade && !target.IsMoving())
            {
                // if the enemy is not moving, we get automatic critical. 
                cWeaponSignificance1 = hand1WC.GetWeaponItem().itemData.trapProperties.trapAttackMode.baseDamage;
            }
            if (hand2WC != null && hand2WC.GetWeaponItem().itemData.itemType == ItemType.Grenade && !target.IsMoving())
            {
                // if the enemy is not moving, we get automatic critical. 
                cWeaponSignificance2 = hand2WC.GetWeaponItem().itemData.trapProperties.trapAttackMode.baseDamage;
            }
			bool isReachable = false;
            // A melee weapon that outweighs the other counts as in range if the target has a reach
            // position and is closer than 10 units in straight-line distance, so melee can beat a
            // stronger-looking ranged option at close quarters.
            if (isMelee1 || isMelee2)
            {
				float dist = (unit.transform.position - target.transform.position).magnitude;
				isReachable = !Utilities.GetReachPosition(target, unit).IsInvalid();
				if(isMelee1 && cWeaponSignificance1 > cWeaponSignificance2 && isReachable && dist < 10.0f)
				{
					cTargetInRange1 = true;
				}
				if(isMelee2 && cWeaponSignificance2 > cWeaponSignificance1 && isReachable && dist < 10.0f)
				{
					cTargetInRange2 = true;
				}	
            }

            // if only one weapon is valid for the current target range use it
            if (cTargetInRange1 ^ cTargetInRange2)
            {
                if (!cTargetInRange1 && cTargetInRange2)
                {
                    idealWeapon = hand2WC;
                }
                if (!cTargetInRange2 && cTargetInRange1)
                {
                    idealWeapon = hand1WC;
                }
            }
            else // else pick the higher value weapon
            {
                if (cWeaponSignificance2 > cWeaponSignificance1)
                {
                    idealWeapon = hand2WC;
                }
                if (cWeaponSignificance1 > cWeaponSignificance2)
                {
                    idealWeapon = hand1WC;
                }
            }
        }
		return idealWeapon;
	}

	/// <summary>
	/// Recomputes the ideal weapon for a target and queues the change: the base melee attack is
	/// equipped into Hand1 with item id 0, while a weapon held in either hand gets a switch-hands
	/// task.
	/// </summary>
	void SwitchToIdealWeapon (UnitController unit, DestructibleEntity target)
	{
		WeaponController idealWeapon = GetIdealWeapon(unit, target);
			
		if (idealWeapon.GetWeaponItem().Equals(unit.inventory.meleeAttack1))
		{
			unit.taskQueue.Add(UnitController.EquipItemAction.CreateTask(0, unit.photonView.viewID, InventorySlot.Hand1));
		}
		else
		{
			if (unit.activeWeaponController != idealWeapon)
			{
				InventorySlot slot = unit.inventory.GetItemsSlot(idealWeapon.GetWeaponItem());
				if (slot != InventorySlot.None)
				{
					if (slot == InventorySlot.Hand1 || slot == InventorySlot.Hand2)
					{
						unit.taskQueue.Add(UnitController.SwitchHandsAction.CreateTask(slot));
					}
				}
			}
		}
	}

	/// <summary>
	/// Prefers a switch-hands task when the weapon sits in Hand1 or Hand2. Otherwise it equips with
	/// item id 0 into Hand1 or Hand2, depending on whether the weapon is meleeAttack1 or
	/// meleeAttack2; any other weapon queues nothing.
	/// </summary>
	void SwitchToIdealWeapon (UnitController unit, WeaponController idealWeapon)
	{
		if (unit.activeWeaponController != idealWeapon)
		{
			InventorySlot slot = unit.inventory.GetItemsSlot(idealWeapon.GetWeaponItem());
			if (slot != InventorySlot.None)
			{
				if (slot == InventorySlot.Hand1 || slot == InventorySlot.Hand2)
				{
					unit.taskQueue.Add(UnitController.SwitchHandsAction.CreateTask(slot));
					return;
				}
			}

			if (idealWeapon.GetWeaponItem().Equals(unit.inventory.meleeAttack1))
			{
				unit.taskQueue.Add(UnitController.EquipItemAction.CreateTask(0, unit.photonView.viewID, InventorySlot.Hand1));
			}
			else if (idealWeapon.GetWeaponItem().Equals(unit.inventory.meleeAttack2))
			{
				unit.taskQueue.Add(UnitController.EquipItemAction.CreateTask(0, unit.photonView.viewID, InventorySlot.Hand2));
			}
		}
	}

	/// <summary>
	/// Continue branch stays in charge while moving, fighting, reloading or using a door. Start
	/// branch runs only when idle and picks a target: with targetName set, the nearest tagged
	/// entity that has a reach position; otherwise the nearest living unit, vehicle or turret
	/// passing the team and role filters that is reachable.
	/// </summary>
	public bool ProcessFollow (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.Follow)
		{
	        return unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move) ||
				unit.IsActionActive(Action.Aim) || unit.IsActionActive(Action.Attack) ||
				unit.IsActionPending(Action.Aim) || unit.IsActionPending(Action.Attack) ||
				unit.IsActionActive(Action.Reload) || unit.IsActionPending(Action.Reload) ||
				unit.IsActionPending(Action.UseDoor) || unit.IsActionActive(Action.UseDoor);
		}
		else
		{
			// if we are not doing anything else, start looking for targets/waypoints
			if (unit.IsActionActive(Action.Idle))
			{
				lastEngageTarget = null;
				lastEngageTargetpathDist = float.MaxValue;

				// find matching entity
				float closestEnemyEngageDistance = float.MaxValue;
				Entity trgEntity = null;

				List<Entity> entities = LOSManager.GetInstance().GetAllEntities();
				List<Entity> waypoints = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(data.targetName);

				if (data.targetName != null && data.targetName.Length > 0)
				{
					for (int i = 0, count = waypoints.Count; i < count; i++)
					{
						Vector3 v = Utilities.GetReachPosition(waypoints[i], unit);

						if (v.IsInvalid())
							continue;

						float distance = Utilities.GetWeightedSquareDistance(unit.transform.position, waypoints[i].transform.position);

						// The null check lets the first valid candidate in regardless of distance.
						if (trgEntity == null || distance < closestEnemyEngageDistance)
						{
							trgEntity = waypoints[i];
							closestEnemyEngageDistance = distance;
						}
					}
				}
				else
				{
					for (int i = 0, count = entities.Count; i < count; i++)
					{
						if ((entities[i].entityType == EntityType.Unit || entities[i].entityType == EntityType.Vehicle || entities[i].entityType == EntityType.Turret))
						{
							if (!((DestructibleEntity)entities[i]).IsAlive())
								continue;

							// team == -1 selects hostiles; any other value selects that exact
							// team, friendly or not.
							if (!((data.team == -1 && GameManager.GetInstance().IsEnemy(unit, entities[i])) || (data.team != -1 && entities[i].team == data.team)))
								continue;

							// role == -1 accepts any role.
							if (data.role != -1 && entities[i].role != data.role)
								continue;

							float distance = Utilities.GetWeightedSquareDistance(unit.transform.position, entities[i].transform.position);

							if (trgEntity == null || distance < closestEnemyEngageDistance)
							{
								// Reachability is tested only for candidates that would beat the
								// current best, which saves path queries on farther ones.
								if (Utilities.IsPositionReachable(unit, entities[i].transform.position))
								{
									trgEntity = entities[i];
									closestEnemyEngageDistance = distance;
								}
							}
						}
					}
				}

				if (trgEntity == null)
				{
					return false;
				}

				// Earlier Move tasks are dropped so the new follow target is the only destination.
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);

				int enemycount, friends;
				// Reload first when empty, or when below half a magazine and the count call
				// returns false. Example: magazine 30 and 14 rounds is below 15, so that branch
				// applies.
				if (unit.activeWeaponController.GetAmmoCount() == 0 ||
					(unit.activeWeaponController.GetAmmoCount() < unit.activeWeaponController.GetCurrentProperties().magazineSize / 2 &&
						!LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, false, out enemycount, out friends)))
				{
					unit.taskQueue.Add(UnitController.ReloadAction.CreateTask(0));
				}

				Vector3 trgPos = Utilities.GetReachPosition(trgEntity, unit);
				Vector3 providedWaypoint = Utilities.INVALID_POSITON;
				// Only targets with AI disabled get a detour and a random end point within 6 units
				// of the reach position; others are approached directly.
				if (trgEntity is UnitController && ((UnitController)trgEntity).enableAI == false)
				{
					providedWaypoint = FindDetour(unit, trgPos);
				}
				if (!providedWaypoint.IsInvalid())
				{
					unit.taskQueue.Add(UnitController.MoveAction.CreateTask(providedWaypoint, null, false));
				}
				
				Vector3 randomOffset = Utilities.INVALID_POSITON;
				if (trgEntity is UnitController && ((UnitController)trgEntity).enableAI == false)
				{
					randomOffset = FindRandomPositonAroundTarget(unit, trgPos);
				}
				unit.taskQueue.Add(UnitController.MoveAction.CreateTask(randomOffset.IsInvalid() ? trgPos : randomOffset, (DestructibleEntity)trgEntity, false));

				// Following an enemy also queues an aim and sets the engage memory so EngageEnemy
				// recognizes the target.
				if (GameManager.GetInstance().IsEnemy(unit, trgEntity))
				{
					unit.taskQueue.Add(UnitController.AimAction.CreateTask((DestructibleEntity)trgEntity));
					unit.targetEntity = trgEntity.photonView.viewID;
	                lastEngageTarget = (DestructibleEntity)trgEntity;
				}
                
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Retreat threshold is 1.8 enemies per friend. Example: 2 friends gives 3.6, so 4 enemies can
	/// trigger a retreat and 3 end one; with 0 friends any enemy qualifies. Starting also needs the
	/// unit idle, aiming or reloading, a passing Roll(25) and a safe spot.
	/// </summary>
	public bool ProcessRetreatWhenOutnumbered (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.RetreatWhenOutnumbered)
		{
			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, false, out detectedFriendCount, out detectedEnemyCount);
			// An ongoing retreat is cancelled once the odds improve; otherwise it stays in charge
			// until the move ends.
			if (detectedEnemyCount < 1.8f * detectedFriendCount && unit.IsActionActive(Action.Move))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}
			return unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle) || unit.IsActionActive(Action.Aim) || unit.IsActionActive(Action.Reload))
			{
				int detectedEnemyCount = 0, detectedFriendCount = 0;
				LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, false, out detectedFriendCount, out detectedEnemyCount);
				if (detectedEnemyCount > 1.8f * detectedFriendCount)
				{
					if (GameManager.GetInstance().gameMechanics.Roll(25))
					{
						Vector3 safePos = FindSafePosition(unit);
						if (!safePos.IsInvalid())
						{
							unit.InterruptActiveStates(Action.Move);
							unit.ClearTaskQueue(Action.Move); 
							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(safePos, false));
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Starts when HP is under 40% of max and Roll(10) passes, or when idle and under 60%. Example:
	/// max 100 and HP 35 needs the roll; HP 50 while idle always qualifies. It needs a healing item
	/// and a non-Passive stance, and moves away only if enemies are detected.
	/// </summary>
	public bool ProcessLowHealth_HideAndHeal (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.LowHealth_HideAndHeal)
		{
			// Healing is abandoned when hit or when any enemy is detected mid-skill, returning
			// false so combat behaviors can take over.
			if (lastAttacker != null && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}

			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			if (detectedEnemyCount > 0 && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}
			
			return unit.IsActionActive(Action.Use_Skill) || unit.IsActionPending(Action.Use_Skill);
		}
		else
		{
			if ((unit.GetCurrentHP() < (unit.GetMaxHP() * 0.4f) && GameManager.GetInstance().gameMechanics.Roll(10))
				|| (unit.IsActionActive(Action.Idle) && unit.GetCurrentHP() < unit.GetMaxHP() * 0.6f))
			{
				Item healingItem = GetHealingItemForTargetUnit(unit, unit);
				if (healingItem != null)
				{
					int detectedEnemyCount = 0, detectedFriendCount = 0;
					LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);

					// With no enemies detected the unit heals in place; otherwise FindSafePosition
					// must succeed or nothing is queued.
					Vector3 safePos = detectedEnemyCount > 0 ? FindSafePosition(unit) : unit.transform.position;
					if (!safePos.IsInvalid() && unit.currentBehavior != Behavior.Passive)
					{
                        lastAttacker = null;
						unit.InterruptActiveStates(Action.Move);
						unit.ClearTaskQueue(Action.Move);
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(safePos,false));
						// Queued after the move so the heal starts only once the unit reaches the
						// safe spot.
						unit.taskQueue.Add(UnitController.UseSkillAction.CreateTask(healingItem.photonView.viewID,unit.photonView.viewID,healingItem.itemData.skillItemProperties.requiredSkill,Vector3.zero));
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Start branch runs only when idle and takes the first detected friendly unit on foot that is
	/// alive or still incapacitated and below half HP, for which a healing item matching its race
	/// exists. The continue branch aborts on the same conditions as hide-and-heal.
	/// </summary>
	public bool ProcessSeekAndHealTeammates (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.SeekAndHealTeammates)
		{
			if (lastAttacker != null && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}

			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			if (detectedEnemyCount > 0 && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}
			
			return unit.IsActionActive(Action.Use_Skill) || unit.IsActionPending(Action.Use_Skill);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle))
			{
				RevalInfo info = LOSManager.GetInstance().GetRevalInfo(unit.photonView.viewID);

				foreach (int key in info.detectedUnitKeys)
				{
					RevalInfo pInfo = LOSManager.GetInstance().GetRevalInfo(key);

					if (pInfo.entity.entityType == EntityType.Unit && ((UnitController)pInfo.entity).currentVehicle == null && GameManager.GetInstance().IsFriendly(info.entity, pInfo.entity))
					{
						UnitController targetUnit = (UnitController)pInfo.entity;
						if (targetUnit.IsAlive() || targetUnit.incapacitationTimer > 0)
						{
							if (targetUnit.GetCurrentHP() < targetUnit.GetMaxHP() / 2)
							{
								Item healingItem = GetHealingItemForTargetUnit(unit, targetUnit);
								if (healingItem != null)
								{
									Vector3 reachPos = Utilities.GetReachPosition(targetUnit, unit);

									if (!reachPos.IsInvalid())
									{
										// The heal is queued first and then a move back to the
										// healer's own current position.
										unit.taskQueue.Add(UnitController.UseSkillAction.CreateTask(healingItem.photonView.viewID,targetUnit.photonView.viewID,healingItem.itemData.skillItemProperties.requiredSkill,Vector3.zero));
										unit.taskQueue.Add(UnitController.MoveAction.CreateTask(unit.transform.position, false));
									}

									// Returns true whenever a healing item exists, even when no
									// reach position was found and nothing was queued.
									return true;
								}
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Needs the unit idle and a Traps skill of at least 50; uses the first proximity-triggered
	/// trap in the inventory and makes one placement attempt per tick.
	/// </summary>
	public bool ProcessPlantTraps (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.PlantTraps)
		{
			return unit.IsActionActive(Action.Use_Skill) || unit.IsActionPending(Action.Use_Skill);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle) && unit.GetSkillLevel(Skill.Traps) >= 50)
			{
				// find mine item
				Item trapItem = null;
				for (int i = 0, count = unit.inventory.items.Count; i < count; i++)
				{
					if (unit.inventory.items[i].itemData.itemType == ItemType.Trap && 
						unit.inventory.items[i].itemData.trapProperties.activation == TrapActivation.Proximity)
					{
						trapItem = unit.inventory.items[i];
						break;
					}
				}

				if (trapItem != null)
				{
					// Find place to plant
					Vector3 unitPos = unit.transform.position;
					// A random spot within about 10 units around the unit, dropped to the ground
					// by RayCastGround.
					Vector3 randPos = UnityEngine.Random.onUnitSphere * 10.0f;
					randPos = Utilities.RayCastGround(new Vector3(unitPos.x + randPos.x, unitPos.y, unitPos.z + randPos.y));
					int layerMask = 1;
					UnityEngine.AI.NavMeshHit navHit;
					// The spot must lie within 0.25 of the navmesh in area mask 1 and be reachable
					// over that mask; otherwise this tick plants nothing.
					UnityEngine.AI.NavMesh.SamplePosition(randPos, out navHit, 0.25f, layerMask);
					if (navHit.hit && Utilities.IsPositionReachable(unitPos, randPos, layerMask))
					{
						// Plant at the chosen spot, then walk back to where the unit stood.
						unit.taskQueue.Add(UnitController.UseSkillAction.CreateTask(trapItem.photonView.viewID, 0, Skill.Traps, randPos));
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(unitPos, false));
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Picks the nearest detected hostile trap by squared distance and queues a disarm with item id
	/// 0 only if it has a reach position that no detected enemy can see, per CheckIfPositionIsSafe.
	/// </summary>
	public bool ProcessDisarmMines (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.DisarmMines)
		{
			return unit.IsActionActive(Action.Use_Skill) || unit.IsActionPending(Action.Use_Skill);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle)  && unit.GetSkillLevel(Skill.Traps) >= 50)
			{
				LOSManager losManager = LOSManager.GetInstance();
				RevalInfo info = losManager.GetRevalInfo(unit.photonView.viewID);

				float closestMineDistance = float.MaxValue;
				Item mineItem = null;

				foreach (int key in info.detectedUnitKeys)
				{
					RevalInfo pInfo = losManager.GetRevalInfo(key);

					if (pInfo.entity.entityType == EntityType.Trap && GameManager.GetInstance().IsEnemy(unit, pInfo.entity))
					{
						float distance = (info.entity.transform.position - pInfo.entity.transform.position).sqrMagnitude;

						if (distance < closestMineDistance)
						{
							closestMineDistance = distance;
							mineItem = (Item)pInfo.entity;
						}
					}
				}

				if (mineItem != null)
				{
					Vector3 pos = Utilities.GetReachPosition(mineItem, unit);

                    if (pos.IsInvalid())
                        return false;

					if(CheckIfPositionIsSafe(unit, pos))
					{
						unit.taskQueue.Add(UnitController.UseSkillAction.CreateTask(0, mineItem.photonView.viewID, Skill.Traps, pos));
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Trigger-only handlers like this one always return false, so they never block lower
	/// behaviors; the latch stops repeat calls until Reset.
	/// </summary>
	public bool ProcessCallForHelp_WhenOutNumbered (UnitController unit, AIBehaviorRef data)
	{
		if (!callHelpOutnumberedTriggered)
		{
			// if outnumbered, call for help
			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			// Same 1.8 ratio as retreat, so with 0 detected friends any detected enemy triggers a
			// call.
			if (detectedEnemyCount > 1.8f * detectedFriendCount)
			{
				callHelpOutnumberedTriggered = CallForHelp(unit);
			}
		}
		return false;
	}

	public bool ProcessCallForHelp_OnSight (UnitController unit, AIBehaviorRef data)
	{
		if (!callHelpSightTriggered)
		{
			// if an enemy is seen, call for help
			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			if (detectedEnemyCount > 0)
			{
				callHelpSightTriggered = CallForHelp(unit);
			}
		}
		return false;
	}

	public bool ProcessCallForHelp_OnLowHealth (UnitController unit, AIBehaviorRef data)
	{
		// Fires only below 25% of max HP, and only when an enemy is detected.
		if (!callHelpLowHPTriggered && unit.GetCurrentHP() < unit.GetMaxHP() * 0.25f)
		{
			// if low on health and an enemy is seen, call for help
			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			if (detectedEnemyCount > 0)
			{
				callHelpLowHPTriggered = CallForHelp(unit);
			}
		}
		return false;
	}

	/// <summary>
	/// Throttle uses the static fields, so it is shared by every unit: a call goes out if 10
	/// seconds have passed since anyone's last call or this unit is over 15 weighted units from
	/// that call's spot. Example: a call at t=20 at point P blocks another unit 3 units from P at
	/// t=25. The initial far-off position lets the first call through.
	/// </summary>
	bool CallForHelp (UnitController unit)
	{
		if (Time.time - lastHelpCallTime > 10 || Utilities.GetWeightedDistance(lastHelpCallPos, unit.transform.position) > 15.0f)
		{
			lastHelpCallTime = Time.time;
			lastHelpCallPos = unit.transform.position;

			GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID,SystemEvent.CallForHelp,string.Empty,-1);

			// Find friendly units that are near this unit (regardless of LOS and AI state) and make them try to find enemies around them.
			   int numHits = Physics.BoxCastNonAlloc(unit.transform.position, new Vector3(10,0.1f,10), Vector3.up, boxCastHits, unit.transform.rotation, 2.5f, 1 << LayerMask.NameToLayer("Player"));
            for (int j = 0; j < numHits; j++)
			{
				UnitController targetUnit = OcclusionData.GetRoot(boxCastHits[j].transform.gameObject).GetComponent<UnitController>();

				// Skips non-units, the caller and units not friendly to the caller's owner; each
				// remaining hit gets a timestamped entry in its own queue.
				if (targetUnit == null || targetUnit == unit || !GameManager.GetInstance().IsFriendly(unit.GetOwnerPlayerID(), targetUnit))
					continue;

                targetUnit.AIBehavior.callsForHelp.Add(new CallForHelp(unit, Time.time));
			}

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Continue branch stays in charge while moving. Start branch, when idle or moving, prunes
	/// stale calls and answers the first friendly caller: engaging an enemy wins; otherwise it
	/// moves near the caller, at a spacing of both capsule radii plus Random.Range(0, 5), an int
	/// from 0 to 4.
	/// </summary>
	public bool ProcessGoHelp (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.RespondToCallForHelp)
		{
			return unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle) || unit.IsActionActive(Action.Move))
			{
				// find matching entity
				for (int i = 0, count = callsForHelp.Count; i < count; i++)
				{
					if (callsForHelp[i].timeStamp + 5 < Time.time || !callsForHelp[i].srcUnit.IsAlive())
					{
						// expired or dead. remove it
						callsForHelp.RemoveAt(i--); --count;
						continue;
					}

					if(GameManager.GetInstance().IsFriendly(unit, callsForHelp[i].srcUnit))
					{
						bool doEngage = ProcessEngageEnemy(unit, data);
						if (doEngage)
							return true;

						Vector3 pos = Utilities.GetReachableApproachPointNearPosition(callsForHelp[i].srcUnit.transform.position,
						                                                              unit, callsForHelp[i].srcUnit.capsule.radius + unit.capsule.radius + Random.Range(0, 5), null);
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(pos, false));
						return true;
					}
				}
			}
		}
		
		return false;
	}

	public bool ProcessRepairCurrentVehicle (UnitController unit, AIBehaviorRef data)
	{
		return false;
	}

	/// <summary>
	/// Needs at least 2 waypoint tags. A leg starts only when idle and the wait counter is zero or
	/// below: move to the nearest waypoint, or if within 1 unit of it, to the next in
	/// patrolTravelDir.
	/// </summary>
	public bool ProcessPatrol (UnitController unit, AIBehaviorRef data)
	{
		if (data.patrolRoute.Count < 2)
			return false;

		if (currentBehavior == AIBehaviorID.Patrol)
		{
			return unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle) && patrolWaitCounter <= 0)
			{
				int closestWaypointIdx = FindNearestPatrolWaypointIndex(unit.transform.position, data.patrolRoute);
				
				if (closestWaypointIdx != -1) 
				{
					Entity closestWaypoint = ScriptEngine.GetInstance().FindFirstEntityWithTagName(data.patrolRoute[closestWaypointIdx]);
					
					float distance = Vector3.SqrMagnitude(unit.transform.position - closestWaypoint.transform.position);

					// giving some slack here
					if (distance < 1.0f * 1.0f)
	 				{
 						// reached waypoint, find next way point
						int nextWaypointIdx = closestWaypointIdx + patrolTravelDir;
						
						// Example with 4 waypoints, at index 3 going +1: next is 4, so ping-pong
						// flips to -1 and goes to 2, while other modes wrap to 0. At index 0 going
						// -1, ping-pong turns to 1.
						if (nextWaypointIdx < 0 || nextWaypointIdx == data.patrolRoute.Count)
						{
							if (data.patrol_Loop == PatrolLoopMode.Ping_pong)
							{
								patrolTravelDir *= -1;
								nextWaypointIdx = closestWaypointIdx + patrolTravelDir;
							}
							else
							{
								nextWaypointIdx = 0;
							}
						}

						Entity nextWaypoint = ScriptEngine.GetInstance().FindFirstEntityWithTagName(data.patrolRoute[nextWaypointIdx]);
						
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(nextWaypoint.transform.position, true));
						// Wait time is taken from the destination's index, so patrolWaitTimes must
						// have one entry per route tag.
						patrolWaitCounter = data.patrolWaitTimes[nextWaypointIdx];
						return true;
					}
					else
					{
						// navigate to waypoint
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(closestWaypoint.transform.position, true));
	                    return true;
					}
				}
			}

	        // Reached only when no leg was started this tick; aiming clears the wait so patrol
	        // resumes as soon as combat ends.
	        if (unit.IsActionActive(Action.Aim) || unit.IsActionPending(Action.Aim))
	        {
	            patrolWaitCounter = 0;
	        }
		}
		
		return false;
	}

	/// <summary>
	/// Linear scan by squared distance that looks up each tag's first entity; returns -1 only for
	/// an empty list.
	/// </summary>
	int FindNearestPatrolWaypointIndex (Vector3 pos, List<string> waypoints)
	{
		int closestWaypointIndex = -1;
		float closestDistance = float.MaxValue;

		for (int j = 0; j < waypoints.Count; j++)
		{
			Entity potentialTarget = ScriptEngine.GetInstance().FindFirstEntityWithTagName(waypoints[j]);
			
			float distance = Vector3.SqrMagnitude(pos - potentialTarget.transform.position);
			
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestWaypointIndex = j;
			}
		}

		return closestWaypointIndex;
	}

	/// <summary>
	/// Inserts the toggle at the front of the queue so it runs before pending tasks; always returns
	/// false, so it changes how the unit moves without claiming control.
	/// </summary>
	public bool ProcessSneak (UnitController unit, AIBehaviorRef data)
	{
		if (!unit.IsSneaking())
		{
	        if (unit.IsActionActive(Action.Idle) || unit.IsMoving())
	        {
				unit.taskQueue.Insert(0,UnitController.ToggleSneakAction.CreateTask());
	        }
		}
		return false;
	}

	/// <summary>
	/// Start branch runs only when idle, not sneaking and with at least one enemy detected, and
	/// queues a move to FindSafePosition's spot; the continue branch lasts as long as that move.
	/// </summary>
	public bool ProcessHideWhenSeen (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.HideWhenSeen)
		{
			return unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle))
			{
				int detectedEnemyCount = 0, detectedFriendCount = 0;
				LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
				if (!unit.IsSneaking() && detectedEnemyCount > 0)
				{
					Vector3 safePos = FindSafePosition(unit);
					if (!safePos.IsInvalid())
					{
						unit.InterruptActiveStates(Action.Move);
						unit.ClearTaskQueue(Action.Move);
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(safePos,false));
						return true;
					}
				}
			}
		}
		return false;
	}

	public bool ProcessCaptureFlag (UnitController unit, AIBehaviorRef data)
	{
		CTF_Flag teamFlag = null;
		CTF_Flag otherTeamFlag = null;

		// find our flag and the other team's flag
		List<Entity> flags = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.CTF_Flag);
		for(int i = 0, count = flags.Count; i < count; i++) 
		{
			if(GameManager.GetInstance().IsFriendly(unit, flags[i]))
			{
				teamFlag = (CTF_Flag)flags[i];
			}

			if(GameManager.GetInstance().IsEnemy(unit, flags[i]))
			{
				otherTeamFlag = (CTF_Flag)flags[i];
			}
		}
		
		if (teamFlag != null && otherTeamFlag != null)
		{
			float distToOwnFlag = Utilities.GetWeightedSquareDistance(unit.transform.position, teamFlag.instance.transform.position);
			float distToOtherFlag = Utilities.GetWeightedSquareDistance(unit.transform.position, otherTeamFlag.instance.transform.position);
			int detectedEnemyCount, detectedFriendCount;
			// The 49 thresholds below are compared with weighted squared distances, so they are
			// squared values.
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, false, out detectedFriendCount, out detectedEnemyCount);
		
			if (currentBehavior == AIBehaviorID.CaptureFlag)
			{
				// don't interrupt if unit is too far away unless there is an enemy near by
				if (detectedEnemyCount > 0 && unit.inventory.carriedFlag == null && distToOwnFlag > 49 && distToOtherFlag > 49)
				{
					return false;
				}

				return unit.IsActionActive(Action.Pick_Up_Flag) || unit.IsActionPending(Action.Pick_Up_Flag);
			}
			// only take flag if you aren't too far away unless there is an enemy near by
			else if (detectedEnemyCount == 0 || unit.inventory.carriedFlag != null || distToOwnFlag < 49 || distToOtherFlag < 49)
			{
				// our flag isn't at home base?
				if (teamFlag != null && !teamFlag.IsAtHomeBase())
				{
					// it is dropped and we aren't carrying anything?
					if (teamFlag.IsDropped() && !unit.IsActionActive(Action.Pick_Up_Flag) && !unit.IsActionPending(Action.Pick_Up_Flag))
					{
						// return flag
						unit.InterruptActiveStates(Action.Pick_Up_Flag);
						unit.ClearTaskQueue(Action.Pick_Up_Flag);
						unit.taskQueue.Add(UnitController.PickUpFlagAction.CreateTask(teamFlag.photonView.viewID, false));
						return true;
					}

					// is being carried and we aren't carrying anything?, move to kill carrier
					else if (teamFlag.carrier != null && unit.targetEntity != teamFlag.carrier.photonView.viewID && unit.inventory.carriedFlag == null)
					{
						unit.InterruptActiveStates(Action.Pick_Up_Flag);
						unit.ClearTaskQueue(Action.Pick_Up_Flag);
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(Utilities.GetReachPosition(teamFlag.carrier, unit), teamFlag.carrier, false));
						unit.taskQueue.Add(UnitController.AimAction.CreateTask(teamFlag.carrier));
						unit.targetEntity = teamFlag.carrier.photonView.viewID;
						unit.taskQueue.Add(UnitController.PickUpFlagAction.CreateTask(teamFlag.photonView.viewID, false));
						return true;
					}
				}
				else
				{
					// if we are not carrying a flag, is the other team's dropped?
					if (unit.inventory.carriedFlag == null && otherTeamFlag.IsDropped() && !unit.IsActionActive(Action.Pick_Up_Flag) && !unit.IsActionPending(Action.Pick_Up_Flag))
					{
						unit.InterruptActiveStates(Action.Pick_Up_Flag);
						unit.ClearTaskQueue(Action.Pick_Up_Flag);
						Vector3 detour = FindDetour(unit, otherTeamFlag.instance.transform.position);
						if (!detour.IsInvalid())
							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(detour, null, false));

						unit.taskQueue.Add(UnitController.PickUpFlagAction.CreateTask(otherTeamFlag.photonView.viewID, false));
						return true;
					}
					else
					{
						// else have we got the objective flag and our flag is safe at home base?, go back
						if (unit.inventory.carriedFlag != null && !otherTeamFlag.IsDropped() && !unit.IsActionActive(Action.Pick_Up_Flag) && !unit.IsActionPending(Action.Pick_Up_Flag))
						{
							unit.InterruptActiveStates(Action.Pick_Up_Flag);
							unit.ClearTaskQueue(Action.Pick_Up_Flag);
							Vector3 detour = FindDetour(unit, teamFlag.instance.transform.position);
							if (!detour.IsInvalid())
								unit.taskQueue.Add(UnitController.MoveAction.CreateTask(detour, null, false));

							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(Utilities.GetReachPosition(teamFlag, unit), null, false));
							unit.taskQueue.Add(UnitController.PickUpFlagAction.CreateTask(teamFlag.photonView.viewID, false));
							return true;
						}

						// else our flag is safe at home base and we aren't carrying anything?, just guard our flag unless other flag is carried
						else if (unit.inventory.carriedFlag == null && otherTeamFlag.IsDropped() == false && otherTeamFlag.carrier != null && Vector3.SqrMagnitude(otherTeamFlag.carrier.transform.position - unit.transform.position) > 10.0f*10.0f && !unit.IsActionActive(Action.Move) && !unit.IsActionPending(Action.Move))
						{
							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(Utilities.GetReachPosition(otherTeamFlag.carrier, unit), teamFlag.carrier, false));
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Only the switch at currentTerritoryIndex - 1 is considered; if the unit's team already owns
	/// it the handler does nothing. Starting is allowed with no enemies detected, or when already
	/// close to the switch.
	/// </summary>
	public bool ProcessCaptureTerritory (UnitController unit, AIBehaviorRef data)
	{
		if (GameManager.GetInstance().territorySwitches == null || GameManager.GetInstance().territorySwitches.Count == 0)
		{
			return false;
		}

		// We know only about the next territory to capture. We are not allowed to inspect all territories.
		Switch currentTerritorialSwitch = GameManager.GetInstance().territorySwitches[GameManager.GetInstance().currentTerritoryIndex-1];
		Switch territoryToCapture = null;
		if (currentTerritorialSwitch.team != unit.team) // If not owned by us to capture then remember it
		{
			territoryToCapture = currentTerritorialSwitch;
		}
	
		if (territoryToCapture == null)
		{
			return false;
		}

		int detectedEnemyCount, detectedFriendCount;
		LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);

		if (currentBehavior == AIBehaviorID.CaptureTerritory)
		{
			// don't interrupt if unit is too far away unless there is an enemy near by
			if (detectedEnemyCount > 0 && (Utilities.GetWeightedSquareDistance(unit.transform.position, territoryToCapture.transform.position) > 49.0f))
			{
				return false;
			}

			return unit.IsActionActive(Action.Use_switch) || unit.IsActionPending(Action.Use_switch);
		}
		else if (detectedEnemyCount == 0 || (Utilities.GetWeightedSquareDistance(unit.transform.position, territoryToCapture.transform.position) < 49.0f))
		{
			unit.taskQueue.Add(UnitController.UseSwitchAction.CreateTask(territoryToCapture.photonView.viewID,false));
			return true;
		}

		return false;
	}

	/// <summary>
	/// Never runs while carrying a flag. The start branch scans all units of the team's players for
	/// the nearest incapacitated unit (not alive, timer above 0) for which a healing item exists.
	/// Over 8 units away it moves closer and returns true; the move keeps it in charge, and once
	/// that move ends a later start branch finds the unit within 8 and revives.
	/// </summary>
	public bool ProcessReviveTeammates (UnitController unit, AIBehaviorRef data)
	{
		if (unit.inventory.carriedFlag != null)
		{
			return false;
		}

		if (currentBehavior == AIBehaviorID.ReviveTeammates)
		{
			if (lastAttacker != null && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}

			int detectedEnemyCount = 0, detectedFriendCount = 0;
			LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount);
			if (detectedEnemyCount > 0 && unit.IsActionActive(Action.Use_Skill))
			{
				unit.InterruptActiveStates(Action.Move);
				unit.ClearTaskQueue(Action.Move);
				return false;
			}
			
			return unit.IsActionActive(Action.Use_Skill) || unit.IsActionPending(Action.Use_Skill) || unit.IsActionActive(Action.Move) || unit.IsActionPending(Action.Move);
		}
		else
		{
			if (unit.IsActionActive(Action.Idle))
			{
				float closestDistance = float.MaxValue;
				UnitController closestDeadUnitInNeed = null;

				foreach(PlayerInfo pInfo in GameManager.GetInstance().GetPlayersInTeam(unit.team, false))
				{
					foreach(UnitController u in pInfo.units)
					{
						if (!u.IsAlive() && u.incapacitationTimer > 0)
						{
							Item healingItem = GetHealingItemForTargetUnit(unit, u);
							if (healingItem != null)
							{
								float distance = Vector3.SqrMagnitude(unit.transform.position - u.transform.position);
								if (distance < closestDistance)
								{
									closestDeadUnitInNeed = u;
									closestDistance = distance;
								}
							}
						}
					}
				}

				// found a target
				if (closestDeadUnitInNeed != null)
				{
					Item healingItem = GetHealingItemForTargetUnit(unit, closestDeadUnitInNeed);

					if (Vector3.Distance(unit.transform.position, closestDeadUnitInNeed.transform.position) > 8)
					{
						unit.InterruptActiveStates(Action.Move);
						unit.ClearTaskQueue(Action.Move);

						
						// Random.Range(1, 3) with ints gives a spacing of 1 or 2.
						Vector3 safePosition = Utilities.GetReachableApproachPointNearPosition(closestDeadUnitInNeed.transform.position,
							unit,Random.Range(1,3), null);
						unit.taskQueue.Add(UnitController.MoveAction.CreateTask(safePosition,false));
						return true;
					}
					else
					{
						int detectedEnemyCount, detectedFriendCount;
						// The revive is queued only when the count call returns false.
						if (!LOSManager.GetInstance().CountDetectedFriendsAndFoes(unit.photonView.viewID, true, out detectedFriendCount, out detectedEnemyCount))
						{
							unit.InterruptActiveStates(Action.Use_Skill);
							unit.ClearTaskQueue(Action.Use_Skill);
							unit.taskQueue.Add(UnitController.UseSkillAction.CreateTask(healingItem.photonView.viewID,closestDeadUnitInNeed.photonView.viewID,healingItem.itemData.skillItemProperties.requiredSkill,Vector3.zero));
							return true;
						}
					}
				}
					
			}
		}
		
		return false;
	}

	/// <summary>
	/// Continue branch holds while the unit stands inside its chosen zone. Start branch, when idle,
	/// keeps a zone the unit already occupies; otherwise it gathers enabled defense zones of the
	/// unit's team, filtered by tag when targetName is set, that have the fewest teammates.
	/// Example: A with 2, B with 0 and C with 0 leave B and C to pick from at random.
	/// </summary>
	public bool ProcessDefendZone (UnitController unit, AIBehaviorRef data)
	{
		if (currentBehavior == AIBehaviorID.DefendZone)
		{
			return (desiredDefenseZone != null && desiredDefenseZone.entitiesInZone.ContainsKey(unit));
		}
		else
		{
			if (unit.IsActionActive(Action.Idle))
			{
				List<GenericZone> zones = new List<GenericZone>();
				// Starts at int.MaxValue so the first zone always qualifies.
				int lowestTeammateCount = int.MaxValue;

				List<Entity> tmpZones = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone,unit.team);
				for (int i = 0, count = tmpZones.Count; i < count; i++)
				{
					GenericZone zone = tmpZones[i] as GenericZone;

					if (zone.zoneType != ZoneType.DefenseZone)
						continue;

					if (!zone.IsZoneEnabled())
						continue;

					if (data.targetName.Length > 0 && !zone.tagName.Equals(data.targetName))
						continue;

					// just incase this unit is already in a zone, need to keep occupied zones occupied
					if (zone.entitiesInZone.ContainsKey(unit))
					{
						desiredDefenseZone = zone;
						return true;
					}

					int teammateCount = 0;
					foreach (UnitController u in zone.entitiesInZone.Keys)
					{
						if (u.team == unit.team)
						{
							teammateCount++;
						}
					}

					if (teammateCount < lowestTeammateCount)
					{
						lowestTeammateCount = teammateCount;
						zones.Clear();
						zones.Add(zone);
					}
					else if (teammateCount == lowestTeammateCount)
					{
						zones.Add(zone);
					}
				}

				// Random picks are retried without replacement until one zone yields a reachable
				// point; if none do, desiredDefenseZone ends null.
				if (zones.Count > 0)
				{
					do
					{
						desiredDefenseZone = zones[Random.Range(0, zones.Count)];

						Vector3 targetPos = desiredDefenseZone.GetReachablePointInZone();

						if (!targetPos.IsInvalid() && Utilities.IsPositionReachable(unit, targetPos))
						{
							unit.InterruptActiveStates(Action.Move);
							unit.ClearTaskQueue(Action.Move);
							unit.taskQueue.Add(UnitController.MoveAction.CreateTask(targetPos, false));
							return true;
						}

						zones.Remove(desiredDefenseZone);
						desiredDefenseZone = null;
					}
					while (zones.Count > 0 && desiredDefenseZone == null);
				}
				else
				{
					desiredDefenseZone = null;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Static, so shared by every AIBehavior instance and driving the global throttle in
	/// CallForHelp.
	/// </summary>
	static Vector3 lastHelpCallPos = new Vector3(5000,5000,5000);
	static float lastHelpCallTime = 0;

	/// <summary>
	/// Eight horizontal directions at 45 degree steps; since only a strictly closer spot replaces
	/// the current best, earlier entries win ties in FindSafePosition.
	/// </summary>
	static Vector3[] lookDirections = {
		Vector3.forward, // 0
		Quaternion.Euler(0,45,0) * Vector3.forward, // 1
		Vector3.left, // 2
		Quaternion.Euler(0,-45,0) * Vector3.forward, // 3
		Vector3.right, // 4
		Quaternion.Euler(0,135,0) * Vector3.forward, // 5
		Vector3.back, // 6
		Quaternion.Euler(0,-135,0) * Vector3.forward, // 7
	};

	/// <summary>
	/// Probes 10 units along each look direction from 1 unit above the unit. On a raycast hit it
	/// tries 1 unit beyond the hit point, then the hit point itself; on no hit, the full-length
	/// point. Among reachable candidates it keeps the closest one that no detected enemy can see at
	/// eye height. Returns INVALID_POSITON when none qualifies.
	/// </summary>
	public Vector3 FindSafePosition (UnitController unit)
	{
		Vector3 safePos = Utilities.INVALID_POSITON;
		float closestPosDistance = float.MaxValue;
		float maxLookAroundDistance = 10;
		Vector3 srcPos = unit.transform.position + Vector3.up;

		for(int i = 0; i < lookDirections.Length; i++)
		{
			Vector3 potentialPos = srcPos + lookDirections[i] * maxLookAroundDistance;

			if (LOSManager.GetInstance().RayCast(srcPos, potentialPos, out hit))
			{
				Vector3 potentialPosToFacingDirection = hit.point + lookDirections[i]; // bias in facing direction

				if (Utilities.IsPositionReachable(unit,potentialPosToFacingDirection))
				{
					potentialPos = potentialPosToFacingDirection;
				}
				else
				{
					Vector3 potentialPosToShooter = hit.point;

					if (Utilities.IsPositionReachable(unit,potentialPosToShooter))
					{
						potentialPos = potentialPosToShooter;
					}
					else
					{
						potentialPos = Utilities.INVALID_POSITON;
					}
				}
			}
			else
			{
				Vector3 potentialPosToIdle = potentialPos;

				if (Utilities.IsPositionReachable(unit,potentialPosToIdle))
				{
					potentialPos = potentialPosToIdle;
				}
				else
				{
					potentialPos = Utilities.INVALID_POSITON;
				}
			}

			// if there were no issues grabbing the position use it
			if (!potentialPos.IsInvalid())
			{
				float distance = (potentialPos - srcPos).sqrMagnitude;

		        // Move to safe spot and away from danger
				if (distance < closestPosDistance && CheckIfPositionIsSafe(unit, potentialPos + unit.visibility_source[0].localPosition))
				{
					safePos = potentialPos;
					closestPosDistance = distance;
				}
			}
		}
		return safePos;
	}

	/// <summary>
	/// Returns false at the first detected, living hostile unit, vehicle or turret whose raycast
	/// from the position to its visibility source reports no hit; with nothing detected it returns
	/// true.
	/// </summary>
	private bool CheckIfPositionIsSafe (UnitController unit, Vector3 targetPos)
	{
		RevalInfo info = LOSManager.GetInstance().GetRevalInfo(unit.photonView.viewID);

		foreach (int key in info.detectedUnitKeys)
		{
			RevalInfo pInfo = LOSManager.GetInstance().GetRevalInfo(key);

			if (((pInfo.entity.entityType == EntityType.Unit && ((UnitController)pInfo.entity).currentVehicle == null) || (pInfo.entity.entityType == EntityType.Vehicle) || (pInfo.entity.entityType == EntityType.Turret)))
			{
				DestructibleEntity trgEntity = (DestructibleEntity)pInfo.entity;

				if (trgEntity != null && trgEntity.IsAlive() && GameManager.GetInstance().IsEnemy(info.entity, trgEntity))
				{
					if (!LOSManager.GetInstance().RayCast(targetPos, trgEntity.visibility_source[0].position))
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Returns a random reachable point around the midpoint, or INVALID_POSITON for targets within
	/// 5 units or when 5 tries fail. Side spread is distance/(8-i), forward spread half that; for
	/// distance 40 the side ranges are 5, 5.71, 6.67, 8 and 10.
	/// </summary>
	private Vector3 FindDetour (UnitController unit, Vector3 targetPos)
	{
		Vector3 unitPos = unit.transform.position;
		Vector3 dirToTarget = (targetPos - unitPos);

		float distance = dirToTarget.magnitude;

		// detour only if its more than 5 meters apart
		if (distance > 5.0f)
		{
			Vector3 mid = unitPos + dirToTarget * 0.5f;
			for (int i = 0; i < 5; i++)
			{
				float range = distance / (8 - i);

				Vector3 forward = dirToTarget.normalized;
				Vector3 right = Vector3.Cross(forward, Vector3.up);
				Vector3 detourPos = mid + (right * UnityEngine.Random.Range(-range, range)) + (forward * UnityEngine.Random.Range(-range * 0.5f, range * 0.5f));

				if (Utilities.IsPositionReachable(unit, detourPos))
				{
					return detourPos;
				}
			}
		}
		return Utilities.INVALID_POSITON;
	}

	/// <summary>
	/// Up to 5 random ground points in a 12 by 12 square centred on the target; the first reachable
	/// one is returned.
	/// </summary>
	private Vector3 FindRandomPositonAroundTarget (UnitController unit, Vector3 targetPos)
	{
		float range = 6.0f;
		for (int i = 0; i < 5; i++)
		{
			Vector3 detourPos = Utilities.RayCastGround(targetPos + new Vector3(Random.Range(-range,range), 0.0f, Random.Range(-range,range)));
			if (Utilities.IsPositionReachable(unit, detourPos))
			{
				return detourPos;
			}
		}
		return Utilities.INVALID_POSITON;
	}

	/// <summary>
	/// Reports whether the navmesh of any area lies within 1 unit of the point.
	/// </summary>
	bool IsValidNavGraphPos (UnitController unit, Vector3 targetPos)
	{
		UnityEngine.AI.NavMeshHit navHit;
		UnityEngine.AI.NavMesh.SamplePosition(targetPos, out navHit, 1.0f, -1);
		return navHit.hit;
	}

	/// <summary>
	/// When a unit is killed by another unit, each idle, living, on-foot unit it detected with the
	/// same owner reacts if it was seen within 7.5 or heard within 3.5 weighted units. Aggressive
	/// ones charge and aim at the shooter, Defensive ones retreat to a safe spot, and other stances
	/// do nothing.
	/// </summary>
	public void UnitDeathEvent (UnitController unit, DestructibleEntity shooter)
	{
		if (shooter == null || !(shooter is UnitController))
			return;

		RevalInfo info = LOSManager.GetInstance().GetRevalInfo(unit.photonView.viewID);

		foreach (int key in info.detectedUnitKeys)
		{
			DetectionInfo detectInfo = info.detectedUnits[key];
			RevalInfo pInfo = LOSManager.GetInstance().GetRevalInfo(key);

			if (pInfo.entity == null || pInfo.entity.entityType != EntityType.Unit || ((UnitController)pInfo.entity).currentVehicle != null)
				continue;

			UnitController friend = pInfo.entity as UnitController;

			if (friend == null || friend.IsOwnedBy(unit.ownerPlayerID) == false || !friend.IsAlive() || !friend.IsActionActive(Action.Idle))
				continue;
			
			if ((detectInfo.canSee && Utilities.GetWeightedDistance(unit.visibility_source[0].transform.position,friend.visibility_source[0].transform.position) < 7.5f) ||
			    (detectInfo.canHear && Utilities.GetWeightedDistance(unit.visibility_source[0].transform.position,friend.visibility_source[0].transform.position) < 3.5f))
			{
				if (friend.currentBehavior == Behavior.Aggressive && shooter != null && shooter is UnitController)
				{
					Vector3 reachPos = Utilities.GetReachPosition(shooter, friend);

					if (reachPos.IsInvalid())
						continue;

					friend.taskQueue.Add(UnitController.MoveAction.CreateTask(reachPos, shooter, false));
					friend.taskQueue.Add(UnitController.AimAction.CreateTask(shooter));
				}
				else if (friend.currentBehavior == Behavior.Defensive)
				{
					Vector3 safePos = FindSafePosition(friend);
					if (!safePos.IsInvalid())
					{
						friend.InterruptActiveStates(Action.Move);
						friend.ClearTaskQueue(Action.Move);
						friend.taskQueue.Add(UnitController.MoveAction.CreateTask(safePos,false));
					}
				}
			}
		}
	}

	/// <summary>
	/// The heal skill comes from the target's race, so the item chosen can differ per patient;
	/// returns the first inventory item requiring that skill, or null.
	/// </summary>
	Item GetHealingItemForTargetUnit (UnitController unit, UnitController targetUnit)
	{
		Skill healSkill = AssetDB.GetInstance().balanceData.GetRaceData(targetUnit.charInfo.race).healSkill;
		Item healingItem = null;
		for (int i = 0, count = unit.inventory.items.Count; i < count; i++)
		{
			if (unit.inventory.items[i].itemData.skillItemProperties.requiredSkill == healSkill)
			{
				healingItem = unit.inventory.items[i];
				break;
			}
		}
		return healingItem;
	}
}
