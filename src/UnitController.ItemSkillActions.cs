/*
 * Runs two multi-frame unit actions. UseItemAction waits for the use-item animation to end, then
 * applies a consumable's effects to a unit in reach and destroys the item. UseSkillAction
 * validates the skill use in Start, queues a move first when the target or location is out of
 * reach, and picks an animation for the skill. Each Process call then revalidates and hands off to
 * the lockpick, trap, repair or medicine handler. Lockpick and trap outcomes wait for the done
 * flag set by the animation callbacks, while repair and medicine heal every frame scaled by
 * Time.deltaTime. Stop reports the accumulated pointsHealed and shows the equipped item again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class UnitController : DestructibleEntity
{
	#region actions
	public partial class UseItemAction : AbstractAction
	{
		/// <summary>
		/// Nothing happens until OnAnimationEnd sets done, so the consumable is applied once, after
		/// the use animation finishes. The return value is done, so the action keeps being
		/// processed until then.
		/// </summary>
		public override bool Process()
		{
			if (done)
			{
				// The task carries the item id in netId and the target entity id in netId2, the
				// same packing CreateTask uses.
				Item item = Utilities.FindItemById(currentTask.netId);
				Entity entity = Utilities.FindEntityById(currentTask.netId2);
				if (unit.IsEntityInReach(entity))
				{
					// Only a consumable item used on a unit has an effect; any other item or
					// target gets the DoesNothing event and the item is kept.
					if (item != null && item.itemData.itemType == ItemType.Consumable && entity is UnitController)
					{
						ConsumableProperties props = item.itemData.consumableProps;
						Effect consumableSE = null;

						// A secondary effect is built only when it has a positive duration or is
						// permanent. It is then passed as the last argument of the primary effect
						// instead of being added separately.
						if (props.secondaryEffectDuration > 0 || props.permanentSecondaryEffect)
						{
							consumableSE = new Effect(item.itemData.assetID, props.secondaryEffect, props.permanentSecondaryEffect, props.secondaryEffectDuration, null);
						}

						Effect consumableEffect = new Effect(item.itemData.assetID, props.primaryEffect, props.permanentPrimaryEffect, props.effectDuration, consumableSE); // add secondary effect

						((UnitController)entity).charInfo.AddEffect(consumableEffect);

						// heal limbs if active
						if (props.healLimbs)
						{
							UnitController unit2 = (UnitController)entity;
							// Only the first crippled limb in the returned list is healed per use;
							// a unit with two broken limbs needs two consumables.
							List<Limb> limbs = unit2.charInfo.status.GetCrippledLimbs();
							if (limbs.Count > 0)
							{
								unit2.charInfo.status.Heal(limbs[0]);
							}
						}

						// An equipped item is cleared from its slot by equipping null there before
						// it is removed, so the slot does not keep pointing at a destroyed object.
						if (unit.inventory.IsItemEquiped(item))
						{
							unit.inventory.Equip(null, unit.inventory.GetItemsSlot(item));
						}

						// The removed item's game object is destroyed over the network. The
						// inventory is then synchronized and properties recalculated, because the
						// consumable may have been giving stat changes.
						GameManager.GetInstance().NetDestroy(unit.inventory.Remove(item).gameObject);
						unit.inventory.Synchronize(unit.photonView);
						unit.charInfo.CalculateCurrentProperties();
						unit.SynchCharData();
					}
					else
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DoesNothing, string.Empty);
					}
				}
				else
				{
					// The target left reach during the animation; the item is not consumed and the
					// action still ends because done is true.
					GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetMovedAway, entity.GetDisplayName());
				}
			}
			return done;
		}
		public override void Stop()
		{
			// Start hides the equipped item while the animation plays, so stopping always shows it
			// to all clients again.
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, new object[]
			{
				true
			});
		}
		public override void OnAnimationEnd(AnimationData animData)
		{
			// Only the end of the Use_Item animation counts; other animation slots ending on this
			// unit leave done false.
			if (animData.slot == AnimationSlot.Use_Item)
			{
				done = true;
			}
		}
		public static Task CreateTask(int itemId, int targetEntity)
		{
			// The item id goes into netId and the target id into netId2, which is the order
			// Process reads them back.
			return new Task(Action.Use_Item, itemId, targetEntity);
		}
	}
	[Serializable]
	public partial class UseSkillAction : AbstractAction
	{
		/// <summary>
		/// Set by the animation loop or end callbacks. Lockpick and trap handlers wait for it, and
		/// Start resets it.
		/// </summary>
		private bool done;
		/// <summary>
		/// Total HP restored during this action by repair or medicine, reset in Start and reported
		/// in Stop for missions, achievements and score.
		/// </summary>
		private float pointsHealed;

		/// <summary>
		/// Marks this action as Use_Skill so the task system can match it to tasks of that type.
		/// </summary>
		public UseSkillAction(UnitController unit) : base(unit)
		{
			this.action = Action.Use_Skill;
		}
		public override bool Start()
		{
			// Cleared first so a reused action instance does not carry healing from an earlier use
			// into Stop.
			pointsHealed = 0f;
			Item item = Utilities.FindItemById(currentTask.netId);
			Entity entity = Utilities.FindEntityById(currentTask.netId2);
			// The true flag turns on the start-only checks that reject a target already at full HP
			// or fully repaired.
			if (!ValidateSkillUse(entity, item, true))
			{
				return false;
			}
			if (entity != null)
			{
				if (!unit.IsEntityInReach(entity))
				{
					// When the target is out of reach, a move task to a reachable spot goes in at
					// index 0 and this same task at index 1. The unit walks there and Start runs
					// again on arrival; returning false means the skill did not begin this time.
					Vector3 position = Utilities.GetReachPosition(entity, unit);
					if (!position.IsInvalid())
					{
						unit.taskQueue.Insert(0, UnitController.MoveAction.CreateTask(position, entity as DestructibleEntity, currentTask.walk));
						unit.taskQueue.Insert(1, currentTask);
					}
					else
					{
						// No reachable position exists, so nothing is queued and the skill is
						// dropped with a NoPath event.
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NoPath, string.Empty);
					}
					return false;
				}
			}
			else if (currentTask.location != Vector3.zero && !unit.IsPositionInReach(currentTask.location))
			{
				// Without a target entity, a nonzero task location (such as placing a trap on the
				// ground) is approached the same way, using the unit's horizontal reach for the
				// approach point.
				unit.taskQueue.Insert(0, UnitController.MoveAction.CreateTask(Utilities.GetReachableApproachPointNearPosition(currentTask.location, unit, unit.horizontalReach), currentTask.walk));
				unit.taskQueue.Insert(1, currentTask);
				return false;
			}
			done = false;
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, new object[]
			{
				false
			});
			// A Traps task with no target entity (netId2 of 0) plays the pick-up animation as if
			// placing on the ground, a Traps task on an entity plays the use-item animation, and
			// every other skill plays the generic skill animation. OnAnimationLoop and
			// OnAnimationEnd accept all three slots.
			unit.lastUsedSkill = currentTask.skill;
			// starting animations depending on skill
			if (currentTask.skill == Skill.Traps && currentTask.netId2 == 0) //set trap on ground
			{
				unit.PlayAnimation(AnimationSlot.Pick_Up_Item, unit.currentStance);
			}
			else if (currentTask.skill == Skill.Traps)
			{
				unit.PlayAnimation(AnimationSlot.Use_Item, unit.currentStance);
			}
			else
			{
				unit.PlayAnimation(AnimationSlot.Use_Skill, unit.currentStance);
			}
			if (currentTask.skill == Skill.Medicine || currentTask.skill == Skill.Repair)
			{
				// send skill used event
				ScriptEngine.GetInstance().OnSkillUsed(unit, entity, entity.transform.position, currentTask.skill, true, item == null ? 0 : item.itemData.assetID);
			}
			// warn player about low skill
			if (unit.GetSkillLevel(currentTask.skill) < 60)
			{
				// A skill level under 60 only warns; the skill still starts. The skill enum value
				// is sent as a decimal string.
				GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.LowSkill, string.Empty + (int)currentTask.skill);
			}
			return true;
		}
		private bool ValidateSkillUse(Entity targetEntity, Item item, bool startConditionCheck)
		{
			// item type matches to skill being used
			if (item != null && item.itemData.itemType == ItemType.SkillItem && item.itemData.skillItemProperties.requiredSkill != currentTask.skill)
			{
				// A skill item whose required skill differs from the task's skill is rejected. A
				// null item or a non-skill item passes this check.
				GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.WrongItem, string.Empty);
				return false;
			}
			// targeting units only for medicine and repair
			if (currentTask.skill == Skill.Medicine || currentTask.skill == Skill.Repair)
			{
				// Medicine and Repair share this block. Only Repair fails here on a
				// non-destructible or item target; Medicine on such a target is rejected further
				// down by the CantHealObjects branch.
				if (!(targetEntity is DestructibleEntity) || targetEntity is Item)
				{
					if (currentTask.skill == Skill.Repair)
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.CannotRepairTarget, string.Empty);
						return false;
					}
				}
				// requires kit
				if (currentTask.netId == 0)
				{
					// netId of 0 means no kit was given, and both medicine and repair need one.
					GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.RequiresItem, string.Empty);
					return false;
				}
				// The effective skill is the unit's current skill level plus the kit's modifier.
				// For example, skill 5 with modifier -10 gives -5, so NoSkill is sent.
				if (unit.charInfo.GetCurrentProperties().GetSkillLevel(currentTask.skill) + item.itemData.skillItemProperties.skillModifier <= 0f)
				{
					GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NoSkill, string.Empty + (int)currentTask.skill);
					return false;
				}
				if (targetEntity is UnitController)
				{
					// Incapacitated units (dead but with a positive incapacitationTimer) can still
					// be treated; only a dead unit with no timer left is refused.
					UnitController targetUnit = (UnitController)targetEntity;
					// target is dead
					if (!targetUnit.IsAlive() && targetUnit.incapacitationTimer <= 0f)
					{
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.CantHealDeadUnits, string.Empty);
						return false;
					}
					// wrong med kit - invalid for same race
					if (AssetDB.GetInstance().balanceData.GetRaceData(targetUnit.charInfo.race).healSkill != item.itemData.skillItemProperties.requiredSkill)
					{
						// The kit's required skill must equal the heal skill listed for the
						// target's race in the balance data, so a kit for one race cannot be used
						// on another. The expected skill id is sent with the event.
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.WrongSkillForHeal, string.Empty + (int)AssetDB.GetInstance().balanceData.GetRaceData(targetUnit.charInfo.race).healSkill);
						return false;
					}
					// healing full HP
					if (targetUnit.GetCurrentHP() >= targetUnit.GetMaxHP())
					{
						// At full HP, a crippled limb or knockout still makes treatment valid if
						// the kit heals limbs at a nonzero rate. A fully healthy target is
						// rejected only on the start check, so a heal that tops the unit up
						// mid-action does not fail validation in Process.
						if (targetUnit.charInfo.status.HasCrippledLimb() || targetUnit.charInfo.status.knockedOut)
						{
							if (item.itemData.skillItemProperties.limbHealRate == 0)
							{
								GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.ItemCantHealLimbs, string.Empty);
								return false;
							}
						}
						else if (startConditionCheck)
						{
							GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.AlreadyHealed, string.Empty);
							return false;
						}
					}
				}
				else
				{
					// Non-unit targets cannot receive Medicine; for Repair they must still be
					// alive to be repaired.
					if (currentTask.skill == Skill.Medicine)
					{
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.CantHealObjects, string.Empty);
						return false;
					}
					else if (currentTask.skill == Skill.Repair && targetEntity is DestructibleEntity && !((DestructibleEntity)targetEntity).IsAlive())
					{
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.BeyondRepair, string.Empty);
						return false;
					}
					// healing full HP
					if (startConditionCheck && currentTask.skill == Skill.Repair && ((DestructibleEntity)targetEntity).GetCurrentHP() >= ((DestructibleEntity)targetEntity).GetMaxHP())
					{
						// Like the medicine case, the full-HP repair check runs only at start;
						// Process relies on UseRepairSkill returning true when HP reaches max.
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.AlreadyRepaired, string.Empty);
						return false;
					}
				}
			}
			// validations for lockpicking
			if (currentTask.skill == Skill.Lockpick)
			{
				// only doors
				if (!(targetEntity is DoorEntity))
				{
					GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.CannotLockpickTarget, string.Empty);
					return false;
				}
				else if (!((DoorEntity)targetEntity).IsAlive())
				{
					GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.LockDestroyed, string.Empty);
					return false;
				}
				else
				{
					// The same margin is used later as the roll chance. For example, skill 70
					// against a required 40 gives 30; any margin of 0 or below is refused here
					// before the animation starts.
					float unitSkill = unit.charInfo.GetCurrentProperties().GetSkillLevel(Skill.Lockpick);
					float chance = unitSkill - ((DoorEntity)targetEntity).currentProperties.requiredLockPickSkill;
					if (chance <= 0f)
					{
						GameManager.GetInstance().SendSystemEvent(this.unit.photonView.viewID, SystemEvent.LooksDifficult, string.Empty);
						return false;
					}
				}
			}
            // validations for traps
            if (currentTask.skill == Skill.Traps && targetEntity != null)
            {
                // trap targeted entity has to be a unit, item, door, container or switch
                if (targetEntity != null && !(targetEntity is UnitController) && !(targetEntity is Item)
                    && !(targetEntity is DoorEntity) && !(targetEntity is Container)
                    && !(targetEntity is Switch))
                {
                    // The target must be a unit, item, door, container or switch; any other entity
                    // type gets PlantFailNotTrappable.
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.PlantFailNotTrappable, string.Empty);
                    return false;
                }

				// player has to target a booby trap if it doesnt have a trap inside hands
                if (item == null)
                {
                    // cannot disarm anything not being a trap (booby trap or programmable)
					if (targetEntity != null && item == null
                        && targetEntity.GetBoobyTrap() == null
                        && targetEntity.entityType != EntityType.Trap)
                    {
                        // display warning 
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DisarmImpossibleNoTrap, string.Empty);
                        // With no trap item in hand the action is a disarm, so the target must
                        // carry a booby trap or itself be a trap entity.
                        return false;
                    }

					// An item on the ground with an active trap is disarmed directly; otherwise
					// the booby trap attached to the target is used.
					Item trapItem = null;
					if (targetEntity is Item && ((Item)targetEntity).IsTrapActive())
                    {
                        trapItem = (Item)targetEntity;
                    }
                    else
					{
						trapItem = targetEntity.GetBoobyTrap();
					}
					
                    // if disarm difficulty is 0, then player has no chance - display warning
                    float difficulty = GameManager.GetInstance().gameMechanics.GetDisarmChance(trapItem, unit);
                    // A disarm chance of exactly 0 ends the attempt before any animation. The
                    // failure is still reported to the script engine as an unsuccessful Traps use
                    // with no asset.
                    if (difficulty == 0f)
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DisarmImpossibleNoChance, string.Empty);
                        // trigger Show Reward for failed disarm
						ScriptEngine.GetInstance().OnSkillUsed(unit, targetEntity, targetEntity.transform.position, Skill.Traps, false, AssetDB.ASSET_ID_NONE);
						return false;
                    }
                }
                else
                {
                    // item can be trapped only by booby traps
                    if (targetEntity != null && item.itemData.trapProperties.activation != TrapActivation.Proximity)
                    {
                        // display warning cannot trap target
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.PlantFailNotBoobyTrap, string.Empty);
                        // With a trap item in hand the action is a plant, and only
                        // proximity-activated traps can be planted on an entity.
                        return false;
                    }
                    // A trap entity cannot itself be booby-trapped.
                    if (targetEntity != null && targetEntity.entityType == EntityType.Trap)
                    {
                        // display warning cannot trap trapped object
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.PlantFailNotTrappable, string.Empty);
                        return false;
                    }
                    // veichles can be trapped only when they are non existing
                    if (targetEntity != null 
                        && (targetEntity.entityType == EntityType.Barricade || targetEntity.entityType == EntityType.Turret || targetEntity.entityType == EntityType.Vehicle)) 
                    {
						// Barricades, turrets and vehicles are rejected while alive. They fall
						// through to the remaining checks only when IsAlive returns false.
						if (((DestructibleEntity)targetEntity).IsAlive())
						{
                            // display warning can be trapped only if non existant
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.PlantFailNotTrappable, string.Empty);
							return false;
                        }
                    }
                    // dont trap traps
                    if (targetEntity != null && targetEntity.GetBoobyTrap() != null)
                    {
                        // A target that already holds a booby trap cannot take a second one.
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.PlantFailAlreadyTrapped, string.Empty);
                        return false;
                    }
                }
            }
            return true;
		}
		public override bool Process()
		{	
			// Item and target are looked up again each frame because either can change or be
			// destroyed while the action runs.
			Item item = Utilities.FindItemById(currentTask.netId);
			Entity entity = Utilities.FindEntityById(currentTask.netId2);

			// False skips the start-only full-HP checks. A failed validation ends the action by
			// returning true, as does the final return when no handler matches.
			if (ValidateSkillUse(entity, item, false))
			{
				if (entity != null)
				{
					if (entity != unit)
					{
						// A VisibleEntity is faced at its first visibility source; other entities
						// are faced at their transform position. The unit never rotates toward
						// itself.
						Vector3 targetPos = entity is VisibleEntity ? ((VisibleEntity)entity).visibility_source[0].position : entity.transform.position;
						unit.RotateTowards(targetPos);
					}
					// Leaving reach mid-action ends it with TargetMovedAway instead of re-queuing
					// a move as Start does.
					if (!unit.IsEntityInReach(entity))
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetMovedAway, string.Empty);
						return true;
					}
				}
				else
				{
					unit.RotateTowards(currentTask.location);
				}
				// The race heal-skill match comes first, so a skill other than Medicine (such as
				// Repair) used on a unit whose race heals with it goes through UseMedicineSkill,
				// not UseRepairSkill.
				if (entity is UnitController && AssetDB.GetInstance().balanceData.GetRaceData(((UnitController)entity).charInfo.race).healSkill == currentTask.skill)
				{
					return UseMedicineSkill(item, entity);
				}
				if (currentTask.skill == Skill.Medicine)
				{
					return UseMedicineSkill(item, entity);
				}
				if (currentTask.skill == Skill.Repair)
				{
					return UseRepairSkill(item, entity);
				}
				if (currentTask.skill == Skill.Traps)
				{
					return UseTrapsSkill(item, entity);
				}
				if (currentTask.skill == Skill.Lockpick)
				{
					return UseLockpickSkill(item, entity);
				}
				return true;
			}
			return true;
		}
		private bool UseLockpickSkill(Item item, Entity targetEntity)
		{
			// The cast relies on validation having confirmed a DoorEntity target.
			DoorEntity targetDoor = (DoorEntity)targetEntity;
			// An open, unlocked door is closed on every call, locally and on all clients, so the
			// lock attempt always runs on a closed door.
			if (!targetDoor.locked && targetDoor.open)
			{
				targetDoor.open = false;
				targetDoor.Close();
				targetDoor.photonView.RPC("Close", PhotonTargets.All, new object[] {});
			}
			// The roll happens once, after the animation loops or ends. Before that the method
			// returns false and the action keeps running.
			if (this.done)
			{
				float unitSkill = unit.charInfo.GetCurrentProperties().GetSkillLevel(Skill.Lockpick);
				float chance = unitSkill - targetDoor.currentProperties.requiredLockPickSkill;
				// A locked door is picked open and an unlocked, alive door is locked. Each attempt
				// rolls with chance equal to the skill margin; for example, skill 70 against 40
				// rolls with 30. A margin of 0 or below fails without a roll.
				if (targetDoor.locked)
				{
					if (chance <= 0f)
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.LooksDifficult, string.Empty);
						targetDoor.photonView.RPC("PlayLockedSound", PhotonTargets.All, new object[]{});
						// send skill used event
						ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, false, item.itemData.assetID);
					}
					else if (GameManager.GetInstance().gameMechanics.Roll(chance))
					{
						targetDoor.locked = false;
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SuccessfullyUnlocked, string.Empty);
						targetDoor.photonView.RPC("PlayUnLockSound", PhotonTargets.All, new object[]{});
						// send skill used event
						ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, true, item.itemData.assetID);
					}
					else
					{
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Failed, string.Empty);
						targetDoor.photonView.RPC("PlayLockedSound", PhotonTargets.All, new object[]{});
						// send skill used event
						ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, false, item.itemData.assetID);
					}
				}
				else
				{
					if (targetDoor.IsAlive())
					{
						if (chance <= 0f)
						{
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.LooksDifficult, string.Empty);
							// send skill used event
							ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, false, item.itemData.assetID);
						}
						else if (GameManager.GetInstance().gameMechanics.Roll(chance))
						{
							targetDoor.locked = true;
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SuccessfullyLocked, string.Empty);
							targetDoor.photonView.RPC("PlayLockSound", PhotonTargets.All, new object[]{});
							// send skill used event
							ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, true, item.itemData.assetID);
						}
						else
						{
							GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Failed, string.Empty);
							// send skill used event
							ScriptEngine.GetInstance().OnSkillUsed(unit, targetDoor, targetDoor.transform.position, Skill.Lockpick, false, item.itemData.assetID);
						}
					}
				}

				// One use is consumed per attempt whatever the outcome, then the item state is
				// synchronized.
				item.RemoveUse(1f);
				item.SynchItem();
				// An empty pick is dropped from its slot and destroyed if equipped, or removed
				// from the inventory and destroyed if not. The inventory and character data are
				// then resynchronized and ItemRanOut is sent with the asset id.
				if (item.GetAmount() <= 0)
				{
					if (unit.inventory.IsItemEquiped(item))
					{
						unit.inventory.DropFromSlot(unit.inventory.GetItemsSlot(item));
						GameManager.GetInstance().NetDestroy(item.gameObject);
					}
					else
					{
						GameManager.GetInstance().NetDestroy(unit.inventory.Remove(item).gameObject);
					}
					unit.inventory.Synchronize(unit.photonView);
					unit.charInfo.CalculateCurrentProperties();
					unit.SynchCharData();
					GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ItemRanOut, item.itemData.assetID.ToString());
					return true;
				}
			}
			return done;
		}
		private bool UseTrapsSkill(Item item, Entity targetEntity) 
        {
            //disarming
            if (item == null) 
            {
                // A null item means disarming. The attempt resolves once done is set, and the
                // method returns done, so an attempt with nothing to disarm still ends the action.
                if (this.done) 
                {
					// Same choice as in validation: a ground item with an active trap, otherwise
					// the target's attached booby trap.
					Item disarmTrap = null;
                    // we are checking if target is an item with an ACTIVE trap (set on ground) or it has trap in it (booby trap)
                    if (targetEntity is Item && ((Item)targetEntity).IsTrapActive())
                    {
                        disarmTrap = (Item)targetEntity;
                    }
                    else
					{
						disarmTrap = targetEntity.GetBoobyTrap();
					}

					if (disarmTrap == null)
                    {
                        return true;
                    }
                    
					// The disarm chance comes from the game mechanics and is rolled directly, so
					// it is on the same scale Roll expects.
					float chance = GameManager.GetInstance().gameMechanics.GetDisarmChance(disarmTrap, unit);

					if (GameManager.GetInstance().gameMechanics.Roll(chance))
                    {
                        SteamAchievements.GetInstance().DisarmEvent(unit, targetEntity, disarmTrap);
						
                        MissionManager.GetInstance().DisarmEvent(unit, targetEntity, disarmTrap);
                        
						// Score is awarded only when the disarmed trap counts as an enemy of the
						// unit, using the balance data's disarm reward.
						if (GameManager.GetInstance().IsEnemy(unit, disarmTrap))
						{
							GameManager.GetInstance().FindPlayerInfo(unit.GetOwnerPlayerID()).score += AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardDisarmTrap;
						}

						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DisarmSuccess, string.Empty);

						// send skill used event
						ScriptEngine.GetInstance().OnSkillUsed(unit, targetEntity, targetEntity.transform.position, Skill.Traps, true, AssetDB.ASSET_ID_NONE);

						// decommission trap
						disarmTrap.photonView.RPC("DisarmTrap", PhotonTargets.All);
						// The trap is deactivated on all clients and the target's booby-trap
						// reference is cleared by sending view id 0.
						targetEntity.photonView.RPC("SetBoobyTrap", PhotonTargets.All, 0);

						// pickup disarmed trap
						unit.inventory.Add(disarmTrap);
                        // The disarmed trap joins the unit's inventory and is marked picked up on
                        // all clients. The inventory and character data are then synchronized.
                        disarmTrap.photonView.RPC("PickedUp", PhotonTargets.All);
                        unit.inventory.Synchronize(unit.photonView);
						unit.charInfo.CalculateCurrentProperties();
						unit.SynchCharData();
					}
                    else 
                    {
                        // With the bomb_whisperer perk a failed disarm is only reported; without
                        // it, the trap explodes at the disarming unit's position.
                        if (unit.charInfo.HasPerk(PerkID.bomb_whisperer))
                        {
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DisarmFailed, string.Empty);
							// send skill used event
							ScriptEngine.GetInstance().OnSkillUsed(unit, targetEntity, targetEntity.transform.position, Skill.Traps, false, AssetDB.ASSET_ID_NONE);
						}
						else 
                        {
                            // auto trigger a failed trap explosion from boobytrap
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DisarmFailedCritical, string.Empty);
							// send skill used event
							ScriptEngine.GetInstance().OnSkillUsed(unit, targetEntity, targetEntity.transform.position, Skill.Traps, false, AssetDB.ASSET_ID_NONE);
							disarmTrap.boobyTrapLocation = unit.transform.position;
                            disarmTrap.TrapExplosion();
                        }
                    }
                }
            }
            //setting trap
            else if (this.done)
            {
                // Remove returns null when the item is not in the inventory list. If it is
                // equipped instead, it is taken out of its slot and used as the trap item.
                Item equipedItemToRemove = unit.inventory.Remove(item);
                if (equipedItemToRemove == null && unit.inventory.IsItemEquiped(item))
                {
                    equipedItemToRemove = item;
                    unit.inventory.DropFromSlot(unit.inventory.GetItemsSlot(item));
                }

                // Synchronized before the trap is activated, since the trap item has just left the
                // unit's inventory or equipment.
                unit.inventory.Synchronize(unit.photonView);
                unit.charInfo.CalculateCurrentProperties();
                unit.SynchCharData();

                // Hide item from unit
                if (equipedItemToRemove == unit.shownEquipedItem)
                {
                    // If the trap item was the one shown in the unit's hands, view id 0 hides it
                    // on all clients.
                    unit.photonView.RPC("ShowEquipedItem", PhotonTargets.All, 0);
                }

                // Equipment to Trap
                equipedItemToRemove.photonView.RPC("ActivateTrap", PhotonTargets.All, unit.GetOwnerPlayerID(),
                    unit.photonView.viewID, (int)unit.charInfo.GetCurrentProperties().GetSkillLevel(currentTask.skill));

                // The plant succeeds when a roll on the unit's own disarm chance for this trap
                // passes. The result feeds the success flag of the skill-used event and the
                // failure handling below.
                bool decommission = GameManager.GetInstance().gameMechanics.Roll(
                    GameManager.GetInstance().gameMechanics.GetDisarmChance(equipedItemToRemove, unit));

                // Trap targeted entity
                if (targetEntity != null) 
                {
                    // The trap is attached to the target on all clients by its view id, and a
                    // success event is sent only when the roll passed.
                    targetEntity.photonView.RPC("SetBoobyTrap", PhotonTargets.All, equipedItemToRemove.photonView.viewID);
                    if (decommission)
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SuccessfullyPlantedBoobytrap, 
                                                                    targetEntity.photonView.viewID.ToString());
                    }
                    // send skill used event
					ScriptEngine.GetInstance().OnSkillUsed(unit, targetEntity, targetEntity.transform.position, Skill.Traps, decommission, equipedItemToRemove.itemData.assetID);
				}
                // Trap world position
                else 
                {
					// Without a target, the trap item is dropped at the task location with the
					// unit's view id and team.
					equipedItemToRemove.Drop(currentTask.location, Quaternion.identity, false, Vector3.zero, unit.photonView.viewID, unit.team, true);
					ScriptEngine.GetInstance().OnSkillUsed(unit, equipedItemToRemove, currentTask.location, Skill.Traps, decommission, equipedItemToRemove.itemData.assetID);
				}
                // create a trap or not
                if (!decommission)
                {
                    // A failed plant with the perk disarms the trap. On a target it is also
                    // detached and returned to the inventory; on the ground it stays where it was
                    // dropped.
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Failed, string.Empty);
                    // decommission trap
                    if (unit.charInfo.HasPerk(PerkID.bomb_whisperer))
                    {
                        equipedItemToRemove.photonView.RPC("DisarmTrap", PhotonTargets.All);

						if (targetEntity != null)
						{
							targetEntity.photonView.RPC("SetBoobyTrap", PhotonTargets.All, 0);
							unit.inventory.Add(equipedItemToRemove);
							equipedItemToRemove.photonView.RPC("PickedUp", PhotonTargets.All);
						}
					}
                    else 
                    {
                        // auto trigger a failed trap explosion
                        equipedItemToRemove.boobyTrapLocation = unit.transform.position;
                        // Without the perk the failed trap explodes at the planting unit's
                        // position.
                        equipedItemToRemove.TrapExplosion();
                    }
                }
            }
            return done;
		}
		private bool UseRepairSkill(Item item, Entity targetEntity)
		{
			DestructibleEntity destructible = (DestructibleEntity)targetEntity;
			// The effective skill is divided by 100 into a scale factor; for example, skill 80
			// with modifier 10 gives 0.9. The clamp bounds it between 0 and 100.
			float skillValue = unit.charInfo.GetCurrentProperties().GetSkillLevel(currentTask.skill) + item.itemData.skillItemProperties.skillModifier;
			float maxSkillValue = 100f;
			float skillClamped = Mathf.Clamp(skillValue / maxSkillValue, 0f, 100f);
			float aggregatedHPPerUse = item.itemData.skillItemProperties.HPperUsePoint * skillClamped;
			// HPperUsePoint is scaled by the skill factor and taken as a percent of max HP per
			// second. For example, HPperUsePoint 20 at factor 0.9 gives 18, so a 200 HP target
			// gains 36 HP per second, or 0.72 HP in a 0.02 s frame.
			float amountToHeal = destructible.GetMaxHP() * aggregatedHPPerUse / 100f * Time.deltaTime;
			destructible.Heal(amountToHeal);
			pointsHealed += amountToHeal;
			// The kit drains by elapsed time, so its amount is seconds of use. It is synchronized
			// to clients only when the unit's half-second timer fires, to avoid syncing every
			// frame.
			item.RemoveUse(Time.deltaTime);
			if (unit.HalfSecTimer())
			{
				item.SynchItem();
			}
			// A depleted kit is dropped and destroyed or removed and destroyed, the same way as an
			// empty lockpick, and the action ends.
			if (item.GetAmount() <= 0)
			{
				if (unit.inventory.IsItemEquiped(item))
				{
					unit.inventory.DropFromSlot(unit.inventory.GetItemsSlot(item));
					GameManager.GetInstance().NetDestroy(item.gameObject);
				}
				else
				{
					GameManager.GetInstance().NetDestroy(unit.inventory.Remove(item).gameObject);
				}
				unit.inventory.Synchronize(unit.photonView);
				unit.charInfo.CalculateCurrentProperties();			
				unit.SynchCharData();
				GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ItemRanOut, item.itemData.assetID.ToString());
				return true;
			}
			// Repair ends once HP equals max; until then the method returns false and runs again
			// next frame.
			return (destructible.GetCurrentHP() == destructible.GetMaxHP());
		}
		private bool UseMedicineSkill(Item item, Entity targetEntity)
		{
			UnitController targetUnit = (UnitController)targetEntity;
			SkillItemProperties skillItemProperties = item.itemData.skillItemProperties;
			// A dead target past incapacitation ends the action immediately.
			if (!targetUnit.IsAlive() && targetUnit.incapacitationTimer <= 0f)
			{
				return true;
			}
			// AI targets other than the healer are flagged as being healed; Stop clears the flag.
			if (targetUnit != this.unit && targetUnit.enableAI)
			{
				targetUnit.AIBehavior.beingHealed = true;
			}
			float skillValue = unit.charInfo.GetCurrentProperties().GetSkillLevel(currentTask.skill) + skillItemProperties.skillModifier;

			if (targetUnit != null)
			{
				// Healing continues while HP is below max or while the kit heals limbs and the
				// target is knocked out or has a crippled limb.
				if (targetUnit.charInfo.status.currentHealth < targetUnit.charInfo.GetCurrentProperties().maxHP || item.itemData.skillItemProperties.limbHealRate > 0 && (targetUnit.charInfo.status.knockedOut || targetUnit.charInfo.status.HasCrippledLimb()))
				{
					float maxSkillValue = 100f;
					float skillClamped = Mathf.Clamp(skillValue / maxSkillValue, 0f, 100f);
					float aggregatedHPPerUse = skillItemProperties.HPperUsePoint * skillClamped;
					// amounts are in % of maxHP per sec
					float amountToHeal = targetUnit.GetMaxHP() * aggregatedHPPerUse / 100f * Time.deltaTime;
					// Same per-second rate as repair: the percent of max HP per second times
					// Time.deltaTime, added to pointsHealed for Stop.
					targetUnit.Heal(amountToHeal);

					pointsHealed += amountToHeal;

					// how much is left
					item.RemoveUse(Time.deltaTime);
					if (unit.HalfSecTimer())
					{
						item.SynchItem();
					}

					// revived selected character - mission and stats
					if (targetUnit.incapacitationTimer > 0f)
					{
						// While the timer is positive it grows by the frame time. The revive
						// mission event fires on any frame where the timer is positive and healing
						// has made the unit alive.
						targetUnit.incapacitationTimer += Time.deltaTime;
						if (targetUnit.incapacitationTimer > 0f && targetUnit.IsAlive())
							MissionManager.GetInstance().Revived_Event(unit);
					}

					// Each active condition counter, and the knockout timer, is reduced by frame
					// time times limbHealRate times the skill factor. For example, rate 2 at
					// factor 0.9 removes 1.8 per second.
					if (item.itemData.skillItemProperties.limbHealRate > 0)
					{
						if (targetUnit.charInfo.status.HasCrippledLimb())
						{
							if (targetUnit.charInfo.status.leftLegBroken)
							{
								targetUnit.charInfo.status.leftLegBrokenCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.rightLegBroken)
							{
								targetUnit.charInfo.status.rightLegBrokenCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.leftArmBroken)
							{
								targetUnit.charInfo.status.leftArmBrokenCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.rightArmBroken)
							{
								targetUnit.charInfo.status.rightArmBrokenCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.concussion)
							{
								targetUnit.charInfo.status.concussionCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.winded)
							{
								targetUnit.charInfo.status.windedCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
							if (targetUnit.charInfo.status.blinded)
							{
								targetUnit.charInfo.status.blindedCounter -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
							}
						}
						if (targetUnit.charInfo.status.knockedOut)
						{
							targetUnit.charInfo.status.knockoutTimer -= Time.deltaTime * item.itemData.skillItemProperties.limbHealRate * skillClamped;
						}
					}
					// A depleted kit is cleaned up as in repair, and the mission manager is also
					// told an item ran out.
					if (item.GetAmount() <= 0)
					{
						if (unit.inventory.IsItemEquiped(item))
						{
							unit.inventory.DropFromSlot(unit.inventory.GetItemsSlot(item));
							GameManager.GetInstance().NetDestroy(item.gameObject);
						}
						else
						{
							GameManager.GetInstance().NetDestroy(unit.inventory.Remove(item).gameObject);
						}
						unit.inventory.Synchronize(unit.photonView);
						unit.charInfo.CalculateCurrentProperties();	
						unit.SynchCharData();
						GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ItemRanOut, item.itemData.assetID.ToString());
						MissionManager.GetInstance().ItemDepleted_Event(unit);
						return true;
					}
				}
				else
				{
					// Nothing is left to heal, so reclaimables are cleared on all clients and the
					// target's decals are removed before ending.
					unit.photonView.RPC("ClearReclaimables", PhotonTargets.All, new object[0]);
					DecalManager.GetInstance().CleanAllUnitDecals(targetUnit);
					return true;
				}
			}
			else
			{	
				unit.photonView.RPC("ClearReclaimables", PhotonTargets.All, new object[0]);
				DecalManager.GetInstance().CleanAllUnitDecals(targetUnit);
				return true;
			}
			// Returning false keeps the heal running into the next frame.
			return (false);
		}
		public override void Stop()
		{
			// The equipped item was hidden in Start and is shown again however the action ended.
			unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, new object[]
			{
				true
			});

			// The target is fetched by id again because Stop can run after it has changed or been
			// destroyed; targetUnit is null for non-unit targets.
			Entity targetEntity = Utilities.FindEntityById(currentTask.netId2);
			UnitController targetUnit = targetEntity as UnitController;

			// Healing is reported when the skill is Medicine or when it matched the target race's
			// heal skill, the same routing Process uses for UseMedicineSkill.
			if (currentTask.skill == Skill.Medicine || (targetUnit != null && AssetDB.GetInstance().balanceData.GetRaceData(targetUnit.charInfo.race).healSkill == currentTask.skill))
			{
				SteamAchievements.GetInstance().Healed_Event(unit, targetEntity, pointsHealed);
				MissionManager.GetInstance().Healed_Event(unit, targetEntity, pointsHealed);

				// score for healing team
				if (targetUnit != null && unit.GetOwnerPlayerID() != targetUnit.GetOwnerPlayerID() && GameManager.GetInstance().IsFriendly(unit, targetUnit))
				{
					// Score goes only for healing a friendly unit owned by another player. It is
					// scoreRewardHealOthers times pointsHealed, truncated; for example, 0.5 times
					// 37.4 gives 18.
					GameManager.GetInstance().FindPlayerInfo(unit.GetOwnerPlayerID()).score += (int)(AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardHealOthers * pointsHealed);
				}
			}
			// Repair reports the same accumulated pointsHealed to the mission manager.
			if (currentTask.skill == Skill.Repair)
			{
				MissionManager.GetInstance().Repaired_Event(unit, targetEntity, pointsHealed);
			}

			// Clears the being-healed flag set during medicine.
			if (targetUnit != null)
			{
				targetUnit.AIBehavior.beingHealed = false;
			}
		}
		public override void OnAnimationLoop(AnimationData animData)
		{
			// Any loop of the skill's animation slot marks the action done, so looping skill
			// animations still let the lockpick and trap outcomes resolve.
			if (animData.slot == AnimationSlot.Use_Skill || animData.slot == AnimationSlot.Pick_Up_Item || animData.slot == AnimationSlot.Use_Item)
			{
				done = true;
			}
		}
		// end animation to start the effect
		public override void OnAnimationEnd(AnimationData animData)
		{
			// Ending any of the three slots Start may play also sets done.
			if (animData.slot == AnimationSlot.Use_Skill || animData.slot == AnimationSlot.Pick_Up_Item || animData.slot == AnimationSlot.Use_Item)
			{
				done = true;
			}
		}
	}
	#endregion
}
