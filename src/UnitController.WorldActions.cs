/*
 * Defines the world actions a unit runs from its task queue: moving items to and from inventories
 * and traders, looting, doors, switches, vehicles, stance and sneak changes, traps, building, flag
 * pickup and stopping. Each action follows the same lifecycle. Start checks the task and either
 * begins work, returning true, or returns false; when the target is out of reach it often first
 * queues a MoveAction to the reach position followed by the same task, so the task is tried again
 * on arrival. Process is called each frame until it returns true, usually once OnAnimationEnd sets
 * a done flag for the action's animation slot. ProcessAnimationEvent applies the world change at a
 * named moment in the animation. Many actions hide the equipped item on all clients in Start and
 * show it again in Stop, and the static CreateTask methods pack parameters into Task fields such
 * as netId, walk, location and force, each read with an action-specific meaning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public partial class UnitController : DestructibleEntity
{
    #region TransferItemAction
    public partial class TransferItemAction : AbstractAction
    {
        /// <summary>
        /// Does the whole transfer at once: netId2 names the other entity, netId the item,
        /// itemAmount the count, and transferTake the direction, where true pulls from the target
        /// into this unit. Every early return of false happens before anything has moved. The take
        /// animation started at the end only paces the action, because Process waits for that
        /// animation to end.
        /// </summary>
        public override bool Start()
        {
            Entity targetEntity = Utilities.FindEntityById(currentTask.netId2);
            if (targetEntity == null)
            {
                return false;
            }

            Inventory targetInventory = Utilities.GetCachedComponent<Inventory>( targetEntity.gameObject );

            // The target must be detectable by line of sight or within reach. Only when both
            // checks fail is the transfer refused and an OutOfReach event sent to this unit.
            if (!LOSManager.GetInstance().CanDetect(unit.photonView.viewID, currentTask.netId2) && !unit.IsEntityInReach(targetEntity))
            {
                // Can't detect target
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null, -1);
                return false;
            }

            Item iteminQuestion = Utilities.FindItemById(currentTask.netId);

            // itemAmount is a float, so the cast truncates: 2.9 becomes 2. Zero, negative amounts
            // and amounts above the stack size are rejected just below.
            int transferAmount = (int)currentTask.itemAmount;
            if (iteminQuestion == null || transferAmount <= 0 || transferAmount > iteminQuestion.GetAmount())
            {
                return false;
            }

            if (currentTask.transferTake)
            {
                // If the target does not hold the item, nothing moves, but the code still falls
                // through to syncing and the take animation and Start returns true.
                if (targetInventory.items.Contains(iteminQuestion))
                {
                    if (targetInventory.isTrader)
                    {
                        // Buying from trader
                        PlayerInfo localInfo = GameManager.GetInstance().FindPlayerInfo(unit.ownerPlayer);
                        // The cost scales the per-unit price by the trader's sell percentage. For
                        // example, costPerUnit 10, amount 3 and sellPricePercent 150 give 10 * 3 *
                        // 150 / 100 = 45.
                        float totalCost = iteminQuestion.itemData.collectibleProps.costPerUnit * (float)transferAmount * targetInventory.sellPricePercent / 100f;
                        // Cash must be strictly greater than the cost. A player holding exactly 45
                        // against a cost of 45 gets NotEnoughCash and no item.
                        if (localInfo.cash > totalCost)
                        {
                            Item takenItem = targetInventory.Remove(iteminQuestion, transferAmount);
                            unit.inventory.Add(takenItem);
                            localInfo.cash -= totalCost;
                        }
                        else
                        {
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NotEnoughCash, string.Empty);
                        }
                    }
                    else
                    {
                        // Taking from regular inventory
                        Item takenItem = targetInventory.Remove(iteminQuestion, transferAmount);
                        // The pickup script hook fires before the item is added to this unit's
                        // inventory.
                        ScriptEngine.GetInstance().OnItemPickedUp(takenItem, unit);
                        unit.inventory.Add(takenItem);
                    }
                }
            }
            else
            { 
                // Giving requires the item to be in this unit's own inventory; otherwise nothing
                // changes.
                if(unit.inventory.items.Contains(iteminQuestion))
                {
                    if (targetInventory.isTrader)
                    {
                        PlayerInfo localInfo = GameManager.GetInstance().FindPlayerInfo(unit.ownerPlayer);
                        // Selling to a trader credits the owner with cost times buyPricePercent /
                        // 100, e.g. 10 * 3 * 50 / 100 = 15 at 50 percent. The credit is applied
                        // before the item leaves the unit's inventory.
                        localInfo.cash += iteminQuestion.itemData.collectibleProps.costPerUnit * (float)transferAmount * targetInventory.buyPricePercent / 100f;
                    }

                    Item takenItem = unit.inventory.Remove(iteminQuestion, transferAmount);

                    // The pickup script event fires for the receiver only when the receiver is
                    // itself a unit.
                    if (targetEntity.GetComponent<UnitController>() != null)
                        ScriptEngine.GetInstance().OnItemPickedUp(takenItem, targetEntity.GetComponent<UnitController>());

                    targetInventory.Add(takenItem);
                }
            }

            // Sync inventories
            unit.inventory.Synchronize(unit.photonView);
            // This unit's properties are recalculated and pushed after every transfer, because its
            // inventory content may just have changed.
            unit.charInfo.CalculateCurrentProperties();
            unit.SynchCharData();

            // Skipped when the target inventory is this unit's own, so the same inventory is not
            // synchronized twice.
            if (unit.inventory != targetInventory)
            {
                targetInventory.Synchronize(targetEntity.photonView);

                if (targetEntity is UnitController)
                {
                    UnitController controller = (UnitController)targetEntity;
                    controller.charInfo.CalculateCurrentProperties();
                    controller.SynchCharData();
                    // For a dead target unit, CheckForMissingShownItems runs after its inventory
                    // has changed.
                    if (!controller.IsAlive())
                        controller.CheckForMissingShownItems();

                    // A dead unit whose inventory is now empty is added to deadBodies. The
                    // Contains check keeps it from being added twice.
                    if (!controller.IsAlive() && targetInventory.IsEmpty() && !GameManager.GetInstance().deadBodies.Contains(controller))
                    {
                        GameManager.GetInstance().deadBodies.Add(controller);
                    }
                }
            }

            done = false;
            // Hides the equipped item on all clients during the take animation; Stop shows it
            // again.
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
            unit.PlayAnimation(AnimationSlot.Take_Item, unit.currentStance, WeaponType.None, AttackType.None);
            return true;
        }
        /// <summary>
        /// Stays unfinished until OnAnimationEnd sees the Take_Item slot end.
        /// </summary>
        public override bool Process()
        {
            return done;
        }

        public override void Stop()
        {
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
        }

        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Take_Item)
                done = true;
        }

        /// <summary>
        /// Packs the item id into netId and the target entity id into the second id slot, which
        /// Start reads as netId2. The amount is stored as a float.
        /// </summary>
        public static Task CreateTask(int itemId, int targetInventoryId, bool take, int amount)
        {
            return new Task(Action.TransferItem, itemId, targetInventoryId, take, (float)amount);
        }
    }
    #endregion

    #region UseDoorAction
    [System.Serializable]
    public class UseDoorAction : AbstractAction
    {
        /// <summary>
        /// Set only by OnAnimationEnd and ProcessAnimationEvent, and read by Process and Stop.
        /// </summary>
        private bool done;
        /// <summary>
        /// Resolved in Start and reused by Process and Stop.
        /// </summary>
        private Entity doorEntity;

        public UseDoorAction(UnitController unit)
            : base(unit)
        {
            action = Action.UseDoor;
        }

        /// <summary>
        /// Only entities of type Door are accepted. When out of reach, it inserts a MoveAction at
        /// the front of the queue and this task right after it, so the door use resumes as soon as
        /// the unit arrives, ahead of anything already queued.
        /// </summary>
        public override bool Start()
        {
            doorEntity = Utilities.FindEntityById(currentTask.netId);
            if (doorEntity != null && doorEntity.entityType == EntityType.Door)
            {
                if (!unit.IsEntityInReach(doorEntity))
                {
                    // task gets added before current one
                    unit.taskQueue.Insert(0, MoveAction.CreateTask(Utilities.GetReachPosition(doorEntity, unit), false));
                    // Add the current task back just after move action
                    unit.taskQueue.Insert(1, currentTask);
                    return false;
                }

                // currentTask.walk holds the requested open state here, because CreateTask stores
                // the open flag in that slot.
                if ( ((DoorEntity)doorEntity).open == currentTask.walk)
                {
                    // Door is already in desired state
                    return false;
                }

                done = false;
                unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
                unit.PlayAnimation(AnimationSlot.Open_Entity, unit.currentStance, WeaponType.None, AttackType.None);
                return true;
            }

            return false;
        }

        public override bool Process()
        {
            // Keeps the unit facing the door's reach position while the animation plays.
            unit.RotateTowards(Utilities.GetReachPosition(doorEntity, unit));
            return done;
        }

        /// <summary>
        /// done is true here only when OnAnimationEnd or ProcessAnimationEvent set it, so a use
        /// stopped before either point does not fire OnDoorUsed. A trap hit or a door already in
        /// the wanted state also sets done, so those cases do fire it.
        /// </summary>
        public override void Stop()
        {
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);

			// Trigger script engine event if action was succesfull
			if(done)
			{
				ScriptEngine.GetInstance().OnDoorUsed(unit, doorEntity);
			}
		}

        /// <summary>
        /// The door change is applied at the OpenEntity animation event rather than in Start.
        /// Reach, current state, traps and the lock are therefore checked again at that moment.
        /// </summary>
        public override void ProcessAnimationEvent(string eventName)
        {
            if (eventName == "OpenEntity")
            {
                // Looks the door up again by view id instead of reusing doorEntity.
                PhotonView pv = PhotonView.Find(currentTask.netId);
                DoorEntity entity = pv.gameObject.GetComponent<DoorEntity>();

                if (unit.IsEntityInReach(entity))
                {
                    if (entity.open == currentTask.walk)
                    {
                        // Door is already in the desired state
                        done = true;
                        return;
                    }
                    // If the trap check reports true, the action ends without touching the door.
                    if (GameManager.GetInstance().gameMechanics.CheckForTraps(unit, entity))
                    {
                        // Dead by a trap, abort action
                        done = true;
                        return;
                    }

                    // A locked door only notifies this unit and plays the locked sound on all
                    // clients; its state is left unchanged.
                    if (entity.locked)
                    {
                        // Locked
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.DoorLocked, string.Empty);
                        entity.photonView.RPC("PlayLockedSound", PhotonTargets.All);
                    }
                    else
                    {
                        // Open or Close door normally
						entity.ToggleState();
                    }
                }
                else
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null, -1);
                }
            }
        }

        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Open_Entity)
                done = true;
        }

        /// <summary>
        /// The open flag travels in the task's walk slot, which Start and ProcessAnimationEvent
        /// compare against DoorEntity.open.
        /// </summary>
        public static Task CreateTask(int doorId, bool open)
        {
            return new Task(Action.UseDoor, doorId, open);
        }
    }
    #endregion

    #region Vehicle Actions

    #region EnterVehicleAction
    [System.Serializable]
    public class EnterVehicleAction : AbstractAction
    {
        public EnterVehicleAction(UnitController unit)
            : base(unit)
        {
            action = Action.Enter_Vehicle;
        }

        /// <summary>
        /// Entering is refused while the unit is already in a vehicle or when the vehicle is not
        /// alive. When out of reach, a move and this task are appended to the end of the queue, so
        /// entry is retried after the move and after any tasks already waiting.
        /// </summary>
        public override bool Start()
        {   
            if( unit.currentVehicle != null )
                return false;
            
            PhotonView pv = PhotonView.Find(currentTask.netId);
            if (pv == null)
            {
                Debug.LogWarning("Entity not found");
                return false;
            }
            VehicleEntity vehicle = pv.gameObject.GetComponent<VehicleEntity>();
            if (!vehicle.IsAlive())
                return false;
            
            if (!unit.IsEntityInReach(vehicle))
            {
                unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(vehicle, unit), currentTask.walk));
                unit.taskQueue.Add(currentTask);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes a single attempt and always returns true, so the action ends after one Process
        /// call whatever the outcome.
        /// </summary>
        public override bool Process()
        {
            PhotonView pv = PhotonView.Find(currentTask.netId);
            VehicleEntity vehicle = pv.gameObject.GetComponent<VehicleEntity>();

            if (unit.IsEntityInReach(vehicle))
            {
                // Only Valid, VehicleFull and EnemyVehicle are handled; any other validation
                // result ends the action with no message.
                var entering = vehicle.ValidateEnter(unit);
                if (entering == VehicleEnterValidation.Valid)
                {
                    // UnitEnter chooses the seat. Its index goes to every client through
                    // SetVehicle, with Vector3.zero as the position argument.
                    int seatNo = vehicle.UnitEnter(unit);
                    unit.photonView.RPC("SetVehicle", PhotonTargets.All, vehicle.photonView.viewID, seatNo, Vector3.zero);

                    if (unit.ownerPlayer != null)
                    {
                        // SeatChanged is sent only to the owning player, carrying the seat type's
                        // integer value as a string. Units with no owner player skip it.
                        GameManager.GetInstance().photonView.RPC("ReceiveSystemEvent", unit.ownerPlayer, unit.photonView.viewID, (int)SystemEvent.SeatChanged, ((int)vehicle.vehicleData.seats[seatNo].type).ToString());
                    }
                }
                else if (entering == VehicleEnterValidation.VehicleFull)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.VehicleFull, string.Empty);
                }
                else if (entering == VehicleEnterValidation.EnemyVehicle)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.EnemyVehicle, string.Empty);
                }
            }
            else
            {
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null, -1);
            }

            return true;
        }

        /// <summary>
        /// The walk flag is passed on to the MoveAction that Start queues when the vehicle is out
        /// of reach.
        /// </summary>
        public static Task CreateTask(int vehicleId, bool walk)
        {
            return new Task(Action.Enter_Vehicle, vehicleId, walk);
        }
    }
    #endregion

    #region ExitVehicleAction
    [System.Serializable]
    public class ExitVehicleAction : AbstractAction
    {
        public ExitVehicleAction(UnitController unit)
            : base(unit)
        {
            action = Action.Exit_Vehicle;
        }

        /// <summary>
        /// Exiting starts only when the unit is in a vehicle.
        /// </summary>
        public override bool Start()
        {
            return unit.currentVehicle != null;
        }

        /// <summary>
        /// Unseats the unit, works out where to put it, and returns true after a single call.
        /// </summary>
        public override bool Process()
        {
            VehicleEntity vehicle = unit.currentVehicle;
            unit.currentVehicle.UnitExit(unit, unit.currentSeat);

            Vector3 destination = currentTask.location;
            // The direction runs from the vehicle's first visibility source toward the requested
            // location. y is zeroed before normalizing, so the offset stays horizontal and has
            // length 1.
            Vector3 direction = destination - vehicle.visibility_source[0].position;
            direction.y = 0f;
            direction.Normalize();

            // Drop-off point: the point Utilities.GetSurfacePointOnBox returns for the destination
            // on the vehicle's trigger box, pushed one unit further along the direction. Its
            // height is then set 0.1 above the ground found below the visibility source. For
            // example, a surface point at x=2 with direction (1,0,0) gives x=3.
            Vector3 pos = Utilities.GetSurfacePointOnBox(destination, vehicle.collisionTrigger) + direction;
            pos = new Vector3(pos.x, Utilities.RayCastGround(vehicle.visibility_source[0].position).y + 0.1f, pos.z);

            // If the destination itself is within reach, the unit is placed there directly.
            // Otherwise it lands at the drop-off point and a MoveAction toward the destination is
            // appended to the queue.
            if (unit.IsPositionInReach(destination))
            {
                pos = destination;
            }
            else
            {
                unit.taskQueue.Add(MoveAction.CreateTask(currentTask.location, false));
            }

            // Reuses the SetVehicle RPC with view id 0 and seat -1, plus the computed position.
            unit.photonView.RPC("SetVehicle", PhotonTargets.All, 0, -1, pos);
            return true;
        }

        /// <summary>
        /// walk defaults to false. The follow-up MoveAction queued in Process always walks with
        /// false, regardless of this flag.
        /// </summary>
        public static Task CreateTask(Vector3 location, bool walk = false)
        {
            return new Task(Action.Exit_Vehicle, location, walk);
        }
    }
    #endregion


    #endregion

    #region LootAllAction
    [System.Serializable]
    public class LootAllAction : AbstractAction
    {
        private bool done;

        public LootAllAction(UnitController unit)
            : base(unit)
        {
            action = Action.Loot_All;
        }

        /// <summary>
        /// Unlike TransferItemAction, only reach is checked here, not line of sight.
        /// </summary>
        public override bool Start()
        {
            Entity targetEntity = Utilities.FindEntityById(currentTask.netId);
            if (targetEntity == null)
            {
                return false;
            }

            Inventory targetInventory = Utilities.GetCachedComponent<Inventory>( targetEntity.gameObject );

            if (!unit.IsEntityInReach(targetEntity))
            {
                // Can't detect target
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.OutOfReach, null, -1);
                return false;
            }

            // Take all items from target inventory
            List<Item> itemList = new List<Item>(targetInventory.items);

            for (int i = 0; i < itemList.Count; i++)
            {
                Item item = itemList[i];
                // Null entries in the item list are skipped.
                if (item != null)
                {
                    ScriptEngine.GetInstance().OnItemPickedUp(item, unit);
                    // Each item is taken at its full amount. The pickup hook fires before the item
                    // is removed from the target.
                    unit.inventory.Add(targetInventory.Remove(item, item.GetAmount()));
                }
            }

            // Sync inventories
            unit.inventory.Synchronize(unit.photonView);
            unit.charInfo.CalculateCurrentProperties();
            unit.SynchCharData();

            // Same follow-up as in TransferItemAction: skip the second sync when the inventories
            // are the same, refresh a target unit, and add an emptied dead unit to deadBodies
            // once.
            if (unit.inventory != targetInventory)
            {
                targetInventory.Synchronize(targetInventory.photonView);

                if (targetEntity is UnitController)
                {
                    UnitController controller = (UnitController)targetEntity;

                    controller.charInfo.CalculateCurrentProperties();
                    controller.SynchCharData();
                    if (!controller.IsAlive())
                        controller.CheckForMissingShownItems();

                    if (!controller.IsAlive() && targetInventory.IsEmpty() && !GameManager.GetInstance().deadBodies.Contains(controller))
                    {
                        GameManager.GetInstance().deadBodies.Add(controller);
                    }
                }
            }

            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);

            done = false;
            unit.PlayAnimation(AnimationSlot.Take_Item, unit.currentStance, WeaponType.None, AttackType.None);
            return true;
        }
        public override bool Process()
        {
            return done;
        }

        public override void Stop()
        {
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
        }

        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Take_Item)
                done = true;
        }

        /// <summary>
        /// The container id goes into netId, which Start resolves with FindEntityById.
        /// </summary>
        public static Task CreateTask(int containerID)
        {
            return new Task(Action.Loot_All, containerID);
        }
    }
    #endregion

    #region ChangeStanceAction
    [System.Serializable]
    public class ChangeStanceAction : AbstractAction
    {
        /// <summary>
        /// done is set when the to_stand or to_crouch animation ends. animationStarted is set by
        /// the StanceChangeStarted animation event.
        /// </summary>
        private bool done;
        private bool animationStarted;
        public ChangeStanceAction(UnitController unit)
            : base(unit)
        {
            action = Action.Change_Stance;
            // Switch_Hands may run alongside a stance change.
            concurrentActions = new Action[] { Action.Switch_Hands };
        }

        public override bool Start()
        {
            done = false;
            animationStarted = false;

            // Asking for the stance the unit already has does nothing.
            if (unit.currentStance == currentTask.stance)
            {
                return false;
            }

            // Only Stand and Crouch have transition slots; any other target stance falls back to
            // the Idle slot.
            AnimationSlot slot = AnimationSlot.Idle;
            if (currentTask.stance == Stance.Stand)
            {
                slot = AnimationSlot.to_stand;
            }

            if (currentTask.stance == Stance.Crouch)
            {
                slot = AnimationSlot.to_crouch;
            }

            float animSpeed = 1f;
            // The Up_and_Down perk doubles the playback speed passed to PlayAnimation, from 1 to
            // 2.
            if (unit.charInfo.HasPerk(PerkID.Up_and_Down))
                animSpeed *= 2;

            unit.PlayAnimation(slot, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None, 0f, animSpeed);
            return true;
        }
        public override bool Process()
        {
            if (done)
                return true;
            return false;
        }
        /// <summary>
        /// currentStance is committed only if the StanceChangeStarted event arrived, so an action
        /// stopped before that moment leaves the stance unchanged. The visibility source and
        /// capsule collider are refreshed in either case.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (animationStarted)
            {
                unit.currentStance = currentTask.stance;
            }

            unit.UpdateVisibilitySourcePos();
            unit.UpdateCapsuleCollider();
        }
        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.to_stand || animData.slot == AnimationSlot.to_crouch)
                done = true;
        }

        public override void ProcessAnimationEvent(string eventName)
        {
            if (eventName == "StanceChangeStarted")
            {
                animationStarted = true;
            }
        }
        /// <summary>
        /// The requested stance is carried in the task's stance field, which Start and Stop read.
        /// </summary>
        public static Task CreateTask(Stance newStance)
        {
            return new Task(Action.Change_Stance, newStance);
        }


        /// <summary>
        /// KnockedOut and Incapacitated can always interrupt. Any other reason can interrupt only
        /// until StanceChangeStarted fires; after that the transition runs to its end.
        /// </summary>
        public override bool CanBeInterrupted(Action reason)
        {
            if (reason == Action.KnockedOut || reason == Action.Incapacitated)
                return true;

            if (!animationStarted)
                return true;
            return false;
        }
    }
    #endregion

    [System.Serializable]
    public class StuckOnTrapAction : AbstractAction
    {
        /// <summary>
        /// trap is resolved in Start. counter holds the seconds since the last SteppedOnTrap event.
        /// </summary>
        Item trap;
        float counter;

        public StuckOnTrapAction(UnitController unit)
            : base(unit)
        {
            action = Action.StuckOnTrap;
        }

        /// <summary>
        /// Announces the trap step to the unit's team and turns off the trap's sneak state on all
        /// clients through the trap's own view. It also plays Idle with the current stance and
        /// weapon type.
        /// </summary>
        public override bool Start()
        {
            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SteppedOnTrap, string.Empty, unit.team);
            trap = Utilities.FindItemById(currentTask.netId);

            trap.photonView.RPC("SetSneakRPC", PhotonTargets.All, false);

            unit.PlayAnimation(AnimationSlot.Idle, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None);

            counter = 0;

            return true;
        }
        public override bool Process()
        {
            // The action ends by itself once the trap is gone or no longer active.
            if (trap == null || !trap.IsTrapActive())
            {
                return true;
            }

            // The SteppedOnTrap event is sent again every 10 seconds the unit stays stuck. counter
            // must exceed 10.0, and it resets to 0, so a frame landing at 10.02 s drops the 0.02
            // remainder.
            counter += Time.deltaTime;
            if (counter > 10.0f)
            {
                counter = 0.0f;
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SteppedOnTrap, string.Empty, unit.team);
            }

            return false;
        }

        /// <summary>
        /// Only Move, Change_Stance, Aim, KnockedOut or Incapacitated can end this action, and any
        /// of them detonates a trap that is still active. Every other action is refused while
        /// stuck.
        /// </summary>
        public override bool CanBeInterrupted(Action reason)
        {
            if (reason == Action.Move || reason == Action.Change_Stance || reason == Action.Aim || reason == Action.KnockedOut || reason == Action.Incapacitated)
            {
                if (trap != null && trap.IsTrapActive())
                    trap.TrapExplosion();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The trap item id goes into netId, which Start resolves with FindItemById.
        /// </summary>
        public static Task CreateTask(int trapId)
        {
            return new Task(Action.StuckOnTrap, trapId);
        }
    }

    #region StopAction
    [System.Serializable]
    public class StopAction : AbstractAction
    {
        public StopAction(UnitController unit)
            : base(unit)
        {
            action = Action.Stop;
        }

        /// <summary>
        /// In a vehicle nothing is played. On foot, Idle is replayed only when the current
        /// animation is not already Idle with the current weapon type, so a unit that is already
        /// idling does not restart its animation.
        /// </summary>
        public override bool Start()
        {
            if (unit.currentVehicle == null)
            {
                AnimationSlot anim;
                WeaponType weapon;
                AttackType attack;
                float speed;
                float time;
                unit.GetCurrentAnimation(out anim, out weapon, out attack, out speed, out time);
                if (anim != AnimationSlot.Idle || weapon != unit.GetCurrentWeaponType())
                    unit.PlayAnimation(AnimationSlot.Idle, unit.currentStance, unit.GetCurrentWeaponType(), AttackType.None);
            }
            return true;
        }
        /// <summary>
        /// Never reports completion, so a stop task stays current until it is ended from outside
        /// this class.
        /// </summary>
        public override bool Process()
        {
            return false;
        }
        public static Task CreateTask()
        {
            return new Task(Action.Stop);
        }
    }
    #endregion

    #region BuildItemAction
    [System.Serializable]
    public class BuildItemAction : AbstractAction
    {
        /// <summary>
        /// Holds the spawned entity from the first Process call onward. Start sets it to null.
        /// </summary>
        internal Entity itemBeingBuilt;
        /// <summary>
        /// buildTimer counts the seconds since spawning. buildTime holds the total taken from the
        /// item's constructible properties.
        /// </summary>
        float buildTimer;
        float buildTime;

        public BuildItemAction(UnitController unit)
            : base(unit)
        {
            action = Action.BuildItem;
        }

        /// <summary>
        /// currentTask.location is the placement point, currentTask.force the reach position the
        /// unit builds from, and currentTask.rotation the placement orientation, as packed by
        /// CreateTask.
        /// </summary>
        public override bool Start()
        {
            // The placement may be at most 5 units from the reach position; requests farther away
            // are refused with a warning.
            if ((currentTask.location - currentTask.force).magnitude > 5.0f)
            {
                Debug.LogWarning("Invalid build reach-pos, possible hacking attempt?");
                return false;
            }

            // The unit must stand within 0.5 of the reach position. Otherwise a move there and
            // this task are appended to the queue, and the build is retried later.
            if ((unit.transform.position - currentTask.force).magnitude > 0.5f)
            {
                unit.taskQueue.Add(MoveAction.CreateTask(currentTask.force, false));
                unit.taskQueue.Add(currentTask);
                return false;
            }

            Item itemToBuild = Utilities.FindItemById(currentTask.netId);

            if (itemToBuild == null || itemToBuild.itemData.itemType != ItemType.Buildable)
                return false;

            // The item must exist, be Buildable, and be in this unit's own inventory.
            if (!unit.inventory.ContainsItem(currentTask.netId))
                return false;

            // The built entity's prefab is loaded here only to read its build collision box.
            Entity asset = UnityEngine.Resources.Load<Entity>(AssetDB.GetAssetPath(itemToBuild.itemData.constructibleProperties.builtEntityID));

            Vector3 buildCollisionOffset = Vector3.zero;
            Vector3 buildCollisionSize = Vector3.zero;
            // Only Turret and Barricade prefabs supply a collision box. For any other entity type
            // the offset and size stay zero.
            if (asset is Turret)
            {
                buildCollisionOffset = ((Turret)asset).buildCollisionOffset;
                buildCollisionSize = ((Turret)asset).buildCollisionSize;
            }
            if (asset is Barricade)
            {
                buildCollisionOffset = ((Barricade)asset).buildCollisionOffset;
                buildCollisionSize = ((Barricade)asset).buildCollisionSize;
            }
            string colliderName;
            // The box is passed as half extents, so a size of (2,1,4) becomes (1,0.5,2), centred
            // at location plus offset and turned by the task's rotation. Any collision cancels the
            // build.
            if (Utilities.CheckBuildCollision(currentTask.location + buildCollisionOffset, buildCollisionSize / 2f, currentTask.rotation, out colliderName))
            {
                return false;
            }

            itemBeingBuilt = null;
            buildTimer = 0;

            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
            unit.PlayAnimation(AnimationSlot.Use_Skill, unit.currentStance, WeaponType.None, AttackType.None);
            return true;
        }
        /// <summary>
        /// The first call spawns the entity and consumes the item. Later calls heal it and add up
        /// time until buildTime has passed.
        /// </summary>
        public override bool Process()
        {
            unit.RotateTowards(currentTask.location);

            if (itemBeingBuilt == null)
            {
                Item itemToBuild = Utilities.FindItemById(currentTask.netId);

                // Spawned through GameManager at the task's location and rotation, using the asset
                // path of the item's built entity id.
                Transform entityTransform = GameManager.GetInstance().Instantiate(AssetDB.GetAssetPath(itemToBuild.itemData.constructibleProperties.builtEntityID), currentTask.location, currentTask.rotation).transform;

                Entity entity = entityTransform.GetComponent<Entity>();

                itemBeingBuilt = entity;

                if (entity is Barricade)
                {
                    // A new barricade starts at 10 percent of its max HP, e.g. 20 of 200, and its
                    // meshes are updated for that value on all clients.
                    entity.photonView.RPC("InitEntity", PhotonTargets.All);
                    ((Barricade)entity).currentProperties.currentHP = ((Barricade)entity).currentProperties.maxHP * 0.1f;
                    entity.photonView.RPC("UpdateBarricadeMeshes", PhotonTargets.All, ((Barricade)entity).currentProperties.currentHP);
                }
                else if (entity is Turret)
                {
                    // Turrets are initialised with the builder's owner player id and view id, and
                    // also start at 10 percent HP.
                    entity.photonView.RPC("InitTurret", PhotonTargets.All, unit.ownerPlayerID, unit.photonView.viewID);
                    ((Turret)entity).currentProperties.currentHP = ((Turret)entity).currentProperties.maxHP * 0.1f;
                }


                GameManager.GetInstance().RegisterBuiltEntity(entity);

                ScriptEngine.GetInstance().OnConstructedEntity(unit, entity);

                buildTime = itemToBuild.itemData.constructibleProperties.buildTime;

                // An equipped build item is unequipped from its slot before one unit of it is
                // removed and network-destroyed.
                if (unit.inventory.IsItemEquiped(itemToBuild))
                    unit.inventory.Equip(null, unit.inventory.GetItemsSlot(itemToBuild));

                GameManager.GetInstance().NetDestroy(unit.inventory.Remove(itemToBuild, 1).gameObject);

                unit.inventory.Synchronize(unit.photonView);
                unit.charInfo.CalculateCurrentProperties();
                unit.SynchCharData();
            }
            else
            {
                // Each frame heals maxHP * deltaTime / buildTime. With maxHP 200, buildTime 4 and
                // a 0.02 s frame, that is 1 HP per frame, about 200 over the whole build on top of
                // the starting 10 percent.
                if (itemBeingBuilt is Barricade)
                    ((Barricade)itemBeingBuilt).Heal(Time.deltaTime / buildTime * ((Barricade)itemBeingBuilt).currentProperties.maxHP);
                if (itemBeingBuilt is Turret)
                    ((Turret)itemBeingBuilt).Heal(Time.deltaTime / buildTime * ((Turret)itemBeingBuilt).currentProperties.maxHP);
                // buildTimer first advances on the second Process call, because the spawning call
                // adds no time.
                buildTimer += Time.deltaTime;
                if (buildTimer >= buildTime)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The build events are sent whenever the action stops. itemBeingBuilt is still null if
        /// Stop runs before the first Process call.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);

            SteamAchievements.GetInstance().Build_Event(unit, itemBeingBuilt);
            MissionManager.GetInstance().Build_Event(unit, itemBeingBuilt);
        }

        /// <summary>
        /// reachPos is stored as the task's force vector, which Start compares against the unit's
        /// position.
        /// </summary>
        public static Task CreateTask(int itemId, Vector3 targetLocation, Quaternion rotation, Vector3 reachPos)
        {
            return new Task(Action.BuildItem, itemId, targetLocation, rotation, reachPos);
        }
    }
    #endregion

    #region ToggleSneakAction

    [System.Serializable]
    public class ToggleSneakAction : AbstractAction
    {
        public ToggleSneakAction(UnitController unit)
            : base(unit)
        {
            action = Action.Toggle_Sneak;
        }

        /// <summary>
        /// Sneak cannot be toggled while any concurrent action is Aim or Attack.
        /// </summary>
        public override bool CanStartConcurrently(List<AbstractAction> others)
        {
            for (int i = 0, icount = others.Count; i < icount; ++i)
            {
                if (others[i].action == Action.Aim || others[i].action == Action.Attack)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// All the work happens here, and Start always returns false, so the action never reaches
        /// Process.
        /// </summary>
        public override bool Start()
        {
            // Toggling off is always allowed, while toggling on needs CanSneak. Detection points
            // are reset before the new sneak state is sent to all clients.
            if (unit.sneaking || GameManager.GetInstance().gameMechanics.CanSneak(unit))
            {
                LOSManager.GetInstance().ResetDetectionPoints(unit.photonView.viewID);
                unit.photonView.RPC("SetSneakRPC", PhotonTargets.All, !unit.sneaking);

                // After the toggle, a Detected event goes to this unit if CanSneak now reports
                // false.
                if (!GameManager.GetInstance().gameMechanics.CanSneak(unit))
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Detected, string.Empty, -1);
                }
            }
            else
            {
                // Reached only when the unit is not sneaking and CanSneak failed. The overload
                // with out parameters gives the reason, and being seen takes precedence over being
                // heard.
                bool seen, heard;
                if (!unit.sneaking && !GameManager.GetInstance().gameMechanics.CanSneak(unit, out seen, out heard))
                {
                    if (seen)
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.CannotSneak_Seen, string.Empty, -1);
                    }
                    else if (heard)
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.CannotSneak_Heard, string.Empty, -1);
                    }
                }
            }

            return false;
        }

        public static Task CreateTask()
        {
            return new Task(Action.Toggle_Sneak);
        }
    }
    #endregion

    [System.Serializable]
    public class PickUpFlagAction : AbstractAction
    {
        private bool done;

        public PickUpFlagAction(UnitController unit)
            : base(unit)
        {
            action = Action.Pick_Up_Flag;
        }

        public override bool Start()
        {
            // A missing entity ends the task. When the flag is out of reach, a move and this task
            // are appended to the queue.
            CTF_Flag flag = (CTF_Flag)Utilities.FindEntityById(currentTask.netId);

            if (flag == null)
            {
                return false;
            }

            if (!unit.IsEntityInReach(flag))
            {
                unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(flag, unit), currentTask.walk));
                unit.taskQueue.Add(currentTask);
                return false;
            }

            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);

            done = false;

            // A flag more than 0.5 above the unit's position uses the Take_Item animation, a lower
            // one Pick_Up_Item. OnAnimationEnd accepts either slot.
            if (flag.instance.transform.position.y > unit.transform.position.y + 0.5f)
                unit.PlayAnimation(AnimationSlot.Take_Item, unit.currentStance, WeaponType.None, AttackType.None);
            else
                unit.PlayAnimation(AnimationSlot.Pick_Up_Item, unit.currentStance, WeaponType.None, AttackType.None);
            
            return true;
        }

        /// <summary>
        /// Turns the unit toward the flag only while the flag lies dropped.
        /// </summary>
        public override bool Process()
        {
            CTF_Flag flag = (CTF_Flag)Utilities.FindEntityById(currentTask.netId);
            if (flag != null && flag.IsDropped())
            {
                unit.RotateTowards(flag.transform.position);
            }

            return done;
        }

        public override void Stop()
        {
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
        }

        /// <summary>
        /// The pickup takes effect at the PickUpItem event. The flag must still be dropped and
        /// within reach at that moment.
        /// </summary>
        public override void ProcessAnimationEvent(string eventName)
        {
            if (eventName == "PickUpItem")
            {
                CTF_Flag flag = (CTF_Flag)Utilities.FindEntityById(currentTask.netId);

                if (flag.IsDropped() && unit.IsEntityInReach(flag))
                {
                    // An enemy flag is picked up, and a friendly flag away from its home base is
                    // reset. A friendly flag at home changes nothing apart from the mission event.
                    if (GameManager.GetInstance().IsEnemy(unit, flag))
                    {
                        // Objective keys are built from a team number, so team 2 gives
                        // DefaultObjectives.CTF_Team2_TakeEnemyFlag. These updates run only in the
                        // CaptureTheGas game style.
                        if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CaptureTheGas)
                        {
                            // Update game objectives
                            GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + unit.team + "_TakeEnemyFlag", 0);
                            GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + unit.team + "_DeliverEnemyFlag", 1);
                            GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + unit.team + "_TheirFlagDropped", 0);

                            // The flag team's updates depend on where the flag was taken from:
                            // DefendOwnedFlag is set to 0 when it was at home base, OwnFlagDropped
                            // otherwise. OwnFlagStolen is set to 1 in both cases.
                            if (flag.IsAtHomeBase())
                            {
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_DefendOwnedFlag", 0);
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_OwnFlagStolen", 1);
                            }
                            else
                            {
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_OwnFlagDropped", 0);
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_OwnFlagStolen", 1);
                            }
                        }
                        
                        // Update flag
                        flag.photonView.RPC("PickUp", PhotonTargets.All, unit.photonView.viewID);
                    }
                    else if (!flag.IsAtHomeBase())
                    {
                        if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CaptureTheGas)
                        {
                            // Update game objectives
                            GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_OwnFlagDropped", 0);
                            GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.team + "_DefendOwnedFlag", 1);

                            // A lastCarrierTeam of -1 skips the updates for the carrier team's
                            // objectives.
                            if (flag.lastCarrierTeam != -1)
                            {
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.lastCarrierTeam + "_TheirFlagDropped", 0);
                                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + flag.lastCarrierTeam + "_TakeEnemyFlag", 1);
                            }
                        }
                        
                        // Reset flag
                        flag.photonView.RPC("ResetEntityRPC", PhotonTargets.All);
                    }

                    // Fires for every dropped flag in reach at this event, whether it was picked
                    // up, reset or left alone, and in any game style.
                    MissionManager.GetInstance().GasCaptured_Event(unit, flag);
                }
            }
        }




        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Pick_Up_Item || animData.slot == AnimationSlot.Take_Item)
                done = true;
        }

        /// <summary>
        /// The flag's entity id goes into netId. The walk flag is passed on to the MoveAction
        /// queued when the flag is out of reach.
        /// </summary>
        public static Task CreateTask(int itemId, bool walk)
        {
            return new Task(Action.Pick_Up_Flag, itemId, walk);
        }
    }

    #region UseSwitchAction
    [System.Serializable]
    public class UseSwitchAction : AbstractAction
    {
        private bool done;
        private Switch switchEntity;

        public UseSwitchAction(UnitController unit)
            : base(unit)
        {
            action = Action.Use_switch;
        }

        /// <summary>
        /// switchEntity is kept for Process to turn toward. When out of reach, a move to the reach
        /// position and this task are appended to the queue.
        /// </summary>
        public override bool Start()
        {
            switchEntity = (Switch)Utilities.FindEntityById(currentTask.netId);

            if (switchEntity == null)
                return false;

            if (!unit.IsEntityInReach(switchEntity))
            {
                unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(switchEntity, unit), currentTask.walk));
                unit.taskQueue.Add(currentTask);
                return false;
            }

            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);

            done = false;
            unit.PlayAnimation(AnimationSlot.Open_Entity, unit.currentStance, WeaponType.None, AttackType.None);

            return true;
        }

        public override bool Process()
        {
            // Keeps the unit facing the switch while the animation plays.
            unit.RotateTowards(switchEntity.transform.position);
            return done;
        }

        public override void Stop()
        {
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
        }

        public override void ProcessAnimationEvent(string eventName)
        {
            if (eventName == "OpenEntity")
            {
                // Looks the switch up again by id at the OpenEntity event, not through
                // switchEntity. Unlike the door action, reach is not checked again here.
                Switch entity = (Switch)Utilities.FindEntityById(currentTask.netId);
                if (GameManager.GetInstance().gameMechanics.CheckForTraps(unit, entity))
                {
                    // Dead by a trap, abort action
                    done = true;
                    return;
                }
                // A single-use switch that has already been used only notifies this unit.
                if (entity.singleUse && entity.wasUsed)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.SwitchAlreadyUsed, string.Empty);
                }
                else
                {
                    // Activate switch
                    entity.ToggleState(unit);
                    // wasUsed is set on every activation, but only singleUse switches check it.
                    entity.wasUsed = true;

                    // A territory kill switch also notifies GameManager and MissionManager.
                    if (entity.territoryKillSwitch)
                    {
                        GameManager.GetInstance().OnKillSwitchStateChanged(entity, unit);
                        MissionManager.GetInstance().KillSwitchPulled_Event(unit);
                    }
                }
            }
        }

        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Open_Entity)
                done = true;
        }

        public static Task CreateTask(int entityId, bool walk)
        {
            return new Task(Action.Use_switch, entityId, walk);
        }
    }
    #endregion

    #region StopPushKickAction

    [System.Serializable]
    public partial class StopPushKickAction : AbstractAction
    {
        public StopPushKickAction(UnitController unit)
            : base(unit)
        {
            action = Action.StopPushKick;
            // Move, KnockedOut and Incapacitated may run alongside.
            concurrentActions = new Action[] { Action.Move, Action.KnockedOut, Action.Incapacitated };
        }

        /// <summary>
        /// If the Special hand is active, the active hand is set back to oldActiveHand. Start
        /// always returns false, so nothing runs after it.
        /// </summary>
        public override bool Start()
        {
            if (unit.activeHand == InventorySlot.Special)
            {
                unit.activeHand = unit.oldActiveHand;
            }

            return false;
        }

        public static Task CreateTask()
        {
            return new Task(Action.StopPushKick);
        }
    }

    #endregion
}
