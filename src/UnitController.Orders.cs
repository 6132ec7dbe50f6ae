/*
 * Turns a unit's orders and life-state changes into queued tasks, and keeps its held and holstered
 * models in step with its inventory. Each order method is a Photon RPC that, on a non-master
 * client, sends itself to the master client and returns, so the order logic runs on the master.
 * Most orders follow one pattern: interrupt any active state of an action, clear that action from
 * taskQueue, then append a task built by that action's CreateTask. ShowEquipedItem rebuilds the
 * hand and holster models and then calls ApplyAnimationReplacements, which merges armor and item
 * animations. Die and Incapacitated handle ragdoll, effects and teardown, and Die also caps the
 * number of kept dead bodies.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class UnitController:DestructibleEntity {

    /// <summary>
    /// Destroys the shown hand model and holster model and rebuilds both: the hand model from
    /// newItem, and the holster model from whichever hand slot is not active. If newItem is the
    /// current vehicle's item, it is only recorded, and the holster and animation steps are
    /// skipped. Pass false for applyAnimationReplacelemts to skip the final
    /// ApplyAnimationReplacements call.
    /// </summary>
    public void ShowEquipedItem(Item newItem, bool applyAnimationReplacelemts=true) {
        // Starts as visible and becomes false only when the previous hand model existed and was
        // inactive in the hierarchy, so the new model can inherit a hidden state.
        bool itemVisibility = true;

        if(shownEquipedItem!=null && shownEquipedItem.GetActiveInstance()!=null) {
            // if the current item is a hoverbike model and we're in a hoverbike, don't un-equip the model
            if(currentVehicle == null || !currentVehicle.IsVehicleItem(shownEquipedItem)) {
                // The visibility must be read here, because DestroyEquipedItem removes the
                // instance it comes from.
                itemVisibility = shownEquipedItem.GetActiveInstance().gameObject.activeInHierarchy;
                DestroyEquipedItem();
            }
        }

        // The holstered model is always torn down, whatever newItem is, and may be rebuilt further
        // down.
        if(shownInactiveItem!=null && shownInactiveItem.GetActiveInstance() != null) {
            // Unparents the instance first so it leaves the holster transform before
            // DestroyInstance runs.
            shownInactiveItem.GetActiveInstance().transform.parent = null;

            shownInactiveItem.DestroyInstance();

            // Cleared so that, if the rebuild below is skipped, no destroyed item is left
            // referenced.
            shownInactiveItem = null;
        }

        // A vehicle item gets no hand model; it is stored as shownEquipedItem so the destroy check
        // above leaves it alone on the next call.
        if(currentVehicle != null && currentVehicle.IsVehicleItem(newItem)) {
            shownEquipedItem = newItem;
        }
        else {
            // No hand model is made when the item is null, has no equipped model ID, or the unit
            // has no hand mount point.
            if(newItem != null && newItem.itemData.displayProps.equippedModelID != AssetDB.ASSET_ID_NONE &&
                handMountPoint != null) {

                ItemModel modelInstance = newItem.Instantiate(true, false, handMountPoint.transform, LayerMask.NameToLayer("Player"));
                shownEquipedItem = newItem;

                if(newItem.weaponController != null) {
                    // Hands the weapon controller this unit and the muzzle transform of the
                    // instance that was just created.
                    newItem.weaponController.WeaponEquiped(this, newItem.GetActiveInstance().weaponModelProperties.weapon_muzzle);
                }

                if(currentVehicle != null) {
                    // While the unit sits in a vehicle the held model is shrunk to a tenth, so a
                    // scale of 1 becomes 0.1 on each axis.
                    modelInstance.transform.localScale = Vector3.one / 10.0f;
                }

                // The held model's colliders are switched off so the weapon takes no part in
                // physics contacts.
                foreach(Collider weaponCol in modelInstance.GetComponentsInChildren<Collider>()) {
                    weaponCol.enabled = false;
                }

                CloneMaterials();

                if(sneaking) {
                    // While sneaking, the new model gets the fade shader at 0.5, with a last
                    // argument of 0 if the unit is seen and 1 if it is not.
                    shownEquipedItem.SetFadeShader(sneaking, 0.5f, isSeen ? 0 : 1);
                }

                // Reapplies the unit's current highlightColor now that the hand model has changed.
                SetHightlight(highlightColor);

                // A living unit that is not currently visible keeps its new model hidden as well.
                // Dead units skip this check.
                if (IsAlive() && !IsVisible())
                {
                    Utilities.SetObjectVisibility(modelInstance.gameObject, false);
                }

                // Restores the hidden state that was read from the old model before it was
                // destroyed.
                if(!itemVisibility) {
                    SetEquipedItemVisibility(false);
                }
            }

            // The left-hand IK target is set only when there is a model, an active weapon
            // controller and a lefthandIK component.
            if(shownEquipedItem!=null && shownEquipedItem.GetActiveInstance() != null &&
                    activeWeaponController != null && lefthandIK != null) {
                lefthandIK.weaponHandle = shownEquipedItem.GetActiveInstance().weaponModelProperties.weapon_handle;
            }

            // determine if we need to draw a holstered weapon
            InventorySlot currentInactiveSlot = activeHand == InventorySlot.Hand1 ? InventorySlot.Hand2 : InventorySlot.Hand1;

            // For the Special slot, the holstered weapon comes from the hand that was active
            // before it, oldActiveHand. Otherwise Hand1 active means Hand2 is drawn holstered, and
            // the other way round.
            if(activeHand == InventorySlot.Special) {
                currentInactiveSlot = oldActiveHand;
            }

			// Assigned before it is checked. The else branch clears it again when nothing should
			// be drawn.
			shownInactiveItem = inventory.GetEquipedItem (currentInactiveSlot);

			// Only a Weapon-type item with a model gets holstered, and only if it is not the item
			// in hand and the unit is not in a vehicle.
			if (shownInactiveItem != null && shownInactiveItem!=shownEquipedItem && currentVehicle==null &&
				shownInactiveItem.itemData.displayProps.equippedModelID != AssetDB.ASSET_ID_NONE && shownInactiveItem.itemData.itemType == ItemType.Weapon) 
			{
                // Loads the prefab to read its holsterSlot first, so no instance is created for
                // items whose slot is None.
                GameObject desiredModel = AssetDB.GetInstance().GetPrefab<GameObject>(shownInactiveItem.itemData.displayProps.equippedModelID);
                ItemModel itemModel = desiredModel.GetComponent<ItemModel>();

                if(itemModel.weaponModelProperties.holsterSlot != WeaponHolsterSlot.None) {
                    // Back uses the armor's back holster. Any other slot except None uses the leg
                    // holster. The armor instance must exist here.
                    Transform holsterPoint = itemModel.weaponModelProperties.holsterSlot  == WeaponHolsterSlot.Back ?
                            shownEquipedArmor.GetActiveInstance().armorModelProperties.weaponHolster_Back : shownEquipedArmor.GetActiveInstance().armorModelProperties.weaponHolster_Leg;

                    // If the armor model has no such holster point, no model is instanced, but
                    // shownInactiveItem stays assigned.
                    if(holsterPoint != null) {
                        ItemModel instancedModel = shownInactiveItem.Instantiate(false, true, holsterPoint,
                            LayerMask.NameToLayer("Player"));

                        // The holstered model's colliders are disabled and marked as triggers.
                        foreach(Collider weaponCol in instancedModel.GetComponentsInChildren<Collider>()) {
                            weaponCol.enabled = false;
                            weaponCol.isTrigger = true;
                        }

                        CloneMaterials();

                        if(sneaking) {
                            shownInactiveItem.SetFadeShader(sneaking, 0.5f, isSeen ? 0 : 1);
                        }

                        if (IsAlive() && !IsVisible())
                        {
                            Utilities.SetObjectVisibility(instancedModel.gameObject, false);
                        }
                    }
                }
            }
            else
            {
                // Nothing is holstered, so the reference from inventory is dropped.
                shownInactiveItem = null;
            }

            // also snag the animation replacements from the weapon
            if(applyAnimationReplacelemts) {
                ApplyAnimationReplacements();
            }
        }
    }
    
    /// <summary>
    /// Collects animation replacements from the armor instance, then from the held item's instance.
    /// A matching entry is removed and added again at the end, so a later source overrides an
    /// earlier one and item entries follow armor entries. Matching depends on AnimationData's
    /// equality. shownEquipedArmor must have an active instance, because it is used without a null
    /// check.
    /// </summary>
    public void ApplyAnimationReplacements() {
        List<AnimationData> replacements = new List<AnimationData>();

        foreach(AnimationData replacementData in shownEquipedArmor.GetActiveInstance().replacementAnimations) {
            // clean up any duplicate replacements - one per slot only
            if(replacements.Contains(replacementData)) {
                replacements.Remove(replacementData);
            }

            replacements.Add(replacementData);
        }

        if(shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null) {
            foreach(AnimationData replacementData in shownEquipedItem.GetActiveInstance().replacementAnimations) {
                // clean up any duplicate replacements - one per slot only
                if(replacements.Contains(replacementData)) {
                    replacements.Remove(replacementData);
                }

                replacements.Add(replacementData);
            }
        }

        // The merged list replaces the animation controller's current replacements as a whole.
        animControl.SetAnimationReplacements(replacements);
    }

    /// <summary>
    /// Not forwarded to the master client. It clears any running or queued knock-out and inserts
    /// the new task at index 0, so it runs ahead of anything already queued.
    /// </summary>
    public void KnockedDown(bool knockedOut, Vector3 force, float time) {
        // interrupt the current actions
        InterruptActiveStates(Action.KnockedOut);
        ClearTaskQueue(Action.KnockedOut);

        taskQueue.Insert(0, KnockedOutAction.CreateTask(knockedOut, force, time, true));
    }
    
    /// <summary>
    /// SendOutgoingCommands flushes the forwarded RPC at once instead of waiting for the next
    /// network send.
    /// </summary>
    [PunRPC]
    public void MoveToPoint (Vector3 target, bool moveSlow) {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("MoveToPoint", PhotonTargets.MasterClient, target, moveSlow);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        // Inside a vehicle, a driver giving a normal move steers the vehicle. A slow move from any
        // seat queues an exit toward the target. A passenger giving a normal move does nothing.
        // The return keeps the walking move below from being queued.
        if(currentVehicle != null) {

            // only issue vehicle move order if we are not running in the back of a vehicle
            if(currentVehicle != null && currentVehicle.vehicleData.seats[currentSeat].type == SeatType.Driver && !moveSlow) {
                currentVehicle.SetTarget(target);
            }
            if(moveSlow) {
                //interrupt move action
                InterruptActiveStates(Action.Move);
                ClearTaskQueue(Action.Move);

                taskQueue.Add(ExitVehicleAction.CreateTask(target, false));
            }

            return;
        }

        //interrupt move action
        InterruptActiveStates(Action.Move);
        ClearTaskQueue(Action.Move);

        // Because earlier Move tasks were just cleared, only the latest move order stays in the
        // queue.
        taskQueue.Add(MoveAction.CreateTask(target, moveSlow));
    }
    
    /// <summary>
    /// Aims at a ground point with the active weapon, after suppressing repeats, clamping to range
    /// and checking usability and ammo.
    /// </summary>
    [PunRPC]
    public void ForceFire(Vector3 target) {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("ForceFire", PhotonTargets.MasterClient, target);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        // check if we're too much like to start firing at the same spot again
        if(!lastFFPos.IsInvalid() && Vector3.Distance(lastFFPos, target) < 0.5f) {
            // A target within 0.5 of the previous one is ignored while an aim or attack is running
            // or queued. For example, lastFFPos (0,0,0) and target (0.3,0,0) are 0.3 apart, so the
            // order is dropped. StopActions resets lastFFPos to an invalid position.
            if( IsActionActive(Action.Aim) || IsActionActive(Action.Attack) ||
                IsActionPending(Action.Aim) || IsActionPending(Action.Attack)) {
                return;
            }
        }

        // Recorded before any range or weapon checks, so a rejected order still sets the point
        // used for the repeat check.
        lastFFPos = target;

        //interrupt aim action
        InterruptActiveStates(Action.Aim);
        ClearTaskQueue(Action.Aim);
        
        if(activeWeaponController !=null) {

            bool minRange = false;
            bool maxRange =false;

            // When maxRange comes back set, the point is treated as out of reach and pulled in.
            // When minRange comes back set, the order is refused.
            activeWeaponController.ValidateRange(this, target, out minRange, out maxRange);
            if(maxRange) {
                // clamp the shot to our max range
                Vector3 adjDir = target-transform.position;
                // Clamps to 90% of the current mode's maxRange along the same direction. With a
                // maxRange of 20, the target becomes the point 18 units from the unit.
                target = transform.position + adjDir.normalized * (activeWeaponController.GetCurrentMode().maxRange*0.9f);
            }

            // Checked after the clamp. Pending aim tasks were already cleared above, so refusing
            // here also cancels any earlier aim.
            if(minRange) {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.TargetTooClose);
                return;
            }
            
            // Only Weapon and MeleeAttack items reach the aim step. For other item types the order
            // ends after the queue was cleared.
            if(activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.Weapon || activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack) {
                WeaponUseValidation reason = activeWeaponController.GetWeaponItem().weaponController.CanUnitUseWeapon(this, inventory);

                if(reason == WeaponUseValidation.CanUse) {
                    // An aim task is queued if the weapon can fire now or can be reloaded from the
                    // inventory.
                    if(activeWeaponController.GetWeaponItem().weaponController.HasAmmoToShoot(inventory) || 
                    activeWeaponController.GetWeaponItem().weaponController.CanReload(inventory)) {
                        taskQueue.Add(AimAction.CreateTask(target));
                    }
                    else {
                        // play empty click sound
                        activeWeaponController.photonView.RPC("PlayEmptyMagSFX", PhotonTargets.All);
                        GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.OutOfAmmo);
                    }
                }
                else {
                    // The validation reason travels as its integer value written as a string.
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotUseWeapon, ""+(int)reason);
                }
            }
        }
    }

    /// <summary>
    /// Attacks the entity whose PhotonView ID is targetId. If the unit is out of range or has no
    /// line of sight, it moves in first.
    /// </summary>
    [PunRPC]
    public void ShootEntity(int targetId) {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("ShootEntity", PhotonTargets.MasterClient, targetId);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        PhotonView shootTargetView = PhotonView.Find(targetId);
        Entity shootTarget = shootTargetView == null ? null : shootTargetView.GetComponent<Entity>();

        // make sure the entity still exists
        if(shootTarget == null) {
            return;
        }

        // are we about to shoot ourselves with a weapon?
        if(shootTarget == this && activeHand != InventorySlot.Special) {
            return;
        }

        // check if we're too much like to start firing at the same target again
        if(lastFFEntityID != 0 && lastFFEntityID == targetId) {
            if( IsActionActive(Action.Aim) || IsActionActive(Action.Attack) ||
                IsActionPending(Action.Aim) || IsActionPending(Action.Attack)) {
                return;
            }
        }

        // Remembered before the target and weapon checks, the same as lastFFPos in ForceFire.
        lastFFEntityID = targetId;

        //interrupt aim action
        InterruptActiveStates(Action.Aim);
        ClearTaskQueue(Action.Aim);

        // Only destructible entities can be shot. Any other entity gets a TargetInvalid event.
        if(shootTarget is DestructibleEntity) {
            DestructibleEntity targetEntity = (DestructibleEntity)shootTarget;

            if(targetEntity.indestructible) {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.TargetIndestructible);
                return;
            }

            bool needToMove = false;

            bool inMinRange = false;
            bool inMaxRange = false;

            if(activeWeaponController != null) {
                activeWeaponController.ValidateRange(this, targetEntity, out inMinRange, out inMaxRange, 1);
            }

            // unit is too far away
            if(inMaxRange || !LOSManager.GetInstance().CanUnitSeeTarget(photonView.viewID, targetEntity.photonView.viewID)) {
                needToMove = true;
            }

            //are we close enough to the target?
            if(activeWeaponController != null) {

                if(activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.Weapon || activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack) {
                    WeaponUseValidation reason = activeWeaponController.GetWeaponItem().weaponController.CanUnitUseWeapon(this, inventory);

                    if(reason == WeaponUseValidation.CanUse) {
                        if(activeWeaponController.HasAmmoToShoot(inventory) || activeWeaponController.CanReload(inventory)) {
                            if(needToMove) {
                                // The approach point comes from the weapon's current mode. The
                                // move is queued before the aim, so the unit closes in and then
                                // aims.
                                Vector3 targetPoint = Utilities.GetAttackReachPosition(targetEntity, this, activeWeaponController.GetCurrentMode());
                                taskQueue.Add(MoveAction.CreateTask(targetPoint, targetEntity, false));
                            }

                            taskQueue.Add(AimAction.CreateTask(targetEntity));
                            // If there is no active weapon controller, nothing is queued, although
                            // aim tasks were already cleared.
                            SetTarget(targetEntity.photonView.viewID);
                        }
                        else {
                            // play empty click sound
                            activeWeaponController.photonView.RPC("PlayEmptyMagSFX", PhotonTargets.All);
                            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.OutOfAmmo);
                        }
                    }
                    else {
                        GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotUseWeapon, ""+(int)reason);
                    }
                }
            }
        }
        else {
            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.TargetInvalid);
        }
    }

    /// <summary>
    /// Picks one interaction by priority: a visible booby trap to disarm, then dialogue with active
    /// topics, then a recruit master, then a trader inventory, and otherwise an action chosen by
    /// entity type.
    /// </summary>
    [PunRPC]
    public void InteractWithEntity(int targetId, bool moveSlow) {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("InteractWithEntity", PhotonTargets.MasterClient, targetId, moveSlow);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        Entity targetEntity = Utilities.FindEntityById(targetId);

        // make sure the target requested is still alive on the server
        if(targetEntity==null) {
            return;
        }

        // From inside a vehicle, a unit may interact only with that vehicle, with itself, or with
        // a unit in the same vehicle.
        if(currentVehicle != null && !currentVehicle.Equals(targetEntity) &&
            !this.Equals(targetEntity) && !(targetEntity != null && targetEntity.entityType == EntityType.Unit && currentVehicle.Equals(((UnitController)targetEntity).currentVehicle))) {
            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotDoThatFromVehicle);
            return;
        }

        // are we trying to interact on an armed trap
        if(targetEntity.GetBoobyTrap() != null && !targetEntity.GetBoobyTrapHidden()) {
            // interrupt any pending actions
            InterruptActiveStates(Action.Use_Skill);
            ClearTaskQueue(Action.Use_Skill);

            // Disarming goes through the Traps skill on the target.
            taskQueue.Add(UseSkillAction.CreateTask(0, targetId, Skill.Traps));
        }
        else if(targetEntity.GetDialogue() != null && targetEntity.GetDialogue().GetActiveTopics(GameManager.GetInstance().FindPlayerInfo(GetOwnerPlayerID()).units).Count>0) {
            // interrupt any pending actions

            ClearTaskQueue(Action.Start_Dialogue);
            InterruptActiveStates(Action.Start_Dialogue);

            taskQueue.Add(StartDialogueAction.CreateTask(targetId, moveSlow));
        }
        else if(targetEntity is UnitController && ((UnitController)targetEntity).isRecruitMaster) {
            // interrupt any pending actions
            ClearTaskQueue(Action.Start_Dialogue);
            InterruptActiveStates(Action.Start_Dialogue);

            taskQueue.Add(StartDialogueAction.CreateTask(targetId, moveSlow));
        }
        else if(targetEntity.GetComponent<Inventory>()!=null && targetEntity.GetComponent<Inventory>().isTrader) {
            // interrupt any pending actions
            InterruptActiveStates(Action.Loot);
            ClearTaskQueue(Action.Loot);

            // Trader inventories are opened with the same LootAction used for containers and
            // bodies.
            taskQueue.Add(LootAction.CreateTask(targetId, moveSlow));
        }
        else {

            switch(targetEntity.entityType) {
                case EntityType.Unit: {
                        UnitController unitTarget = (UnitController)targetEntity;

                        //are we trying to loot a person?
                        if (unitTarget.IsAlive())
                            {
                            //we cannot loot somebody that is still alive!
                        }
                        else {

                            //interrupt move action
                            InterruptActiveStates(Action.Move);
                            ClearTaskQueue(Action.Move);

                            taskQueue.Add(LootAction.CreateTask(targetId, moveSlow));
                        }
                    }
                    break;
                case EntityType.Container: {
                        // interrupt any pending looting actions
                        InterruptActiveStates(Action.Loot);
                        ClearTaskQueue(Action.Loot);

                        taskQueue.Add(LootAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                case EntityType.Turret: {
                        // interrupt any pending looting actions
                        InterruptActiveStates(Action.Loot);
                        ClearTaskQueue(Action.Loot);

                        taskQueue.Add(LootAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                case EntityType.Door: {
                        // The cast assumes every Door-type entity is a DoorEntity.
                        DoorEntity targetDoor = (DoorEntity)targetEntity;

                        // interrupt any pending door interact actions
                        InterruptActiveStates(Action.UseDoor);
                        ClearTaskQueue(Action.UseDoor);

                        // Toggles the door: it asks to open when the door is closed, so open ==
                        // true becomes a close request.
                        taskQueue.Add(UseDoorAction.CreateTask(targetId, !targetDoor.open));
                    }
                    break;
                case EntityType.Item: {
                        // interrupt any pending pickup  actions
                        InterruptActiveStates(Action.Pick_Up_Item);
                        ClearTaskQueue(Action.Pick_Up_Item);

                        taskQueue.Add(PickUpItemAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                case EntityType.Vehicle: {
                    // A working vehicle is entered. A destroyed one is looted.
                    if(((VehicleEntity)targetEntity).IsAlive()) {
                            // interrupt any pending vehicle actions
                        InterruptActiveStates(Action.Enter_Vehicle);
                        ClearTaskQueue(Action.Enter_Vehicle);

                        taskQueue.Add(EnterVehicleAction.CreateTask(targetId, moveSlow));
                    }
                    else {
                            // interrupt any pending looting actions
                            InterruptActiveStates(Action.Loot);
                        ClearTaskQueue(Action.Loot);

                            taskQueue.Add(LootAction.CreateTask(targetId, moveSlow));
                        }
                    }
                    break;
                case EntityType.Ladder:
                    {
                    // Returns before any interrupt, so ordering the same ladder again while it is
                    // being climbed or is queued does not restart the climb.
                    if(IsActionActive(Action.ClimbLadder) && GetActionInstance(Action.ClimbLadder).currentTask.netId == targetId) {
                            return;
                        }

                    foreach(Task task in taskQueue) {
                        if(task.action==Action.ClimbLadder && task.netId == targetId) {
                            return;
                        }
                    }
                        
                        // interrupt any pending climbing actions
                        InterruptActiveStates(Action.ClimbLadder);
                        ClearTaskQueue(Action.ClimbLadder);

                        taskQueue.Add(ClimbLadderAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                case EntityType.Trap:
                    {
                    // The cast assumes every Trap-type entity is an Item.
                    Item itemTarget = (Item)targetEntity;

                        // An active trap is disarmed through the Traps skill. An inactive one is
                        // picked up as an item.
                        if(itemTarget.IsTrapActive()) {
                            // interrupt any pending actions
                            InterruptActiveStates(Action.Use_Skill);
                            ClearTaskQueue(Action.Use_Skill);

                            taskQueue.Add(UseSkillAction.CreateTask(0, targetId, Skill.Traps));
                        }
                        else {
                            // interrupt any pending pickup  actions
                            InterruptActiveStates(Action.Pick_Up_Item);
                            ClearTaskQueue(Action.Pick_Up_Item);

                            taskQueue.Add(PickUpItemAction.CreateTask(targetId, moveSlow));
                        }
                    }
                    break;
                // Barricades queue nothing.
                case EntityType.Barricade:

                    break;
                case EntityType.CTF_Flag:
                    {
                        // interrupt any pending pickup actions
                        InterruptActiveStates(Action.Pick_Up_Flag);
                        ClearTaskQueue(Action.Pick_Up_Flag);

                        taskQueue.Add(PickUpFlagAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                case EntityType.Switch:
                    {
                        // interrupt any pending switch actions
                        InterruptActiveStates(Action.Use_switch);
                        ClearTaskQueue(Action.Use_switch);

                        taskQueue.Add(UseSwitchAction.CreateTask(targetId, moveSlow));
                    }
                    break;
                default: {
                        // Entity types without a case are logged and otherwise ignored.
                        Debug.LogError("InteractWithEntity missing entity type implementation: " + targetEntity.entityType);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Halts the unit, and the vehicle too if the unit is driving, by queuing a Stop task. It also
    /// clears the repeat memory for fire orders, so the next order at the same point or target is
    /// not dropped.
    /// </summary>
    [PunRPC]
    public void StopActions() {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("StopActions", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        //interrupt stop action
        InterruptActiveStates(Action.Stop);
        ClearTaskQueue(Action.Stop);

        // only the driver stops the vehicle
        if(currentVehicle!=null && currentVehicle.vehicleData.seats[currentSeat].type == SeatType.Driver) {
            currentVehicle.Stop();
        }

        taskQueue.Add(StopAction.CreateTask());

        lastFFEntityID = 0; 
        lastFFPos = Utilities.INVALID_POSITON;
    }

    [PunRPC]
    public void ResumeActions() {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("ResumeActions", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        
        // Runs before the Stop checks below, which read the unit's action state.
        UpdateActionMask();

        // Removes only Stop, whether it is running or queued. Other actions are not touched.
        if(IsActionActive(Action.Stop)) {
            InterruptActiveStates(Action.Stop);
        }

        if (IsActionPending(Action.Stop))
        {
            ClearTaskQueue(Action.Stop);
        }
    }

    /// <summary>
    /// Queues a reload for the given ammo ID. It interrupts and clears any Stop action first.
    /// </summary>
    [PunRPC]
    public void ReloadWeapon(int newAmmoId) {
        if(PhotonNetwork.isNonMasterClientInRoom) {
            photonView.RPC("ReloadWeapon", PhotonTargets.MasterClient, newAmmoId);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        // && binds tighter than ||, so with newAmmoId 0 a reload is queued only when none is
        // running or queued, and any nonzero newAmmoId always queues one.
        if(!IsActionActive(Action.Reload) && !IsActionPending(Action.Reload) || newAmmoId != 0) {
            //interrupt stop action
            InterruptActiveStates(Action.Stop);
            ClearTaskQueue(Action.Stop);

            taskQueue.Add(ReloadAction.CreateTask(newAmmoId));
        }
    }

    /// <summary>
    /// Runs on every client that receives the RPC and does nothing until both GameManager and this
    /// unit are initialised. It resets state, sorts out held weapons, ejects the unit from any
    /// vehicle, drops a carried flag, plays death effects, leaves zones and registers the body,
    /// possibly fading out the oldest one.
    /// </summary>
    [PunRPC]
    public override void Die (Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
    {

        if(GameManager.GetInstance()==null) {
            return;
        }

        if(!initialised) {
            return;
        }
		
		// The status is replaced with a fresh object, and all status and action masks are zeroed,
		// so no action keeps running on a dead unit.
		charInfo.status = new CharacterStatus ();

		statusMask = 0;

        activeActionMask = 0;
        pendingActionMask = 0;

        incapacitationTimer = 0;

		canSee = false;
		canHear = false;

        // The master unloads both hand weapons into the inventory, unequips both hands and
        // synchronizes the inventory. Other clients only clear their local ammo reference on those
        // weapons.
        if (PhotonNetwork.isMasterClient) {
        /* get any active gunpowder weapon and make it drop its magazine */
        Item primaryItem = inventory.GetEquipedItem(InventorySlot.Hand1);

            if(primaryItem!=null && primaryItem.itemData.itemType == ItemType.Weapon) {
                primaryItem.weaponController.UnLoad(inventory);
            }

            Item secondaryItem = inventory.GetEquipedItem(InventorySlot.Hand2);

            if(secondaryItem!=null && secondaryItem.itemData.itemType == ItemType.Weapon) {
                secondaryItem.weaponController.UnLoad(inventory);
            }

            inventory.Equip(null, InventorySlot.Hand1);
            inventory.Equip(null, InventorySlot.Hand2);

            inventory.Synchronize(photonView);
        }
        else {
                // clear the clientside ammo tracking for gun powder weapons that are on the ground
            Item primaryItem = inventory.GetEquipedItem(InventorySlot.Hand1);

            if(primaryItem!=null && primaryItem.itemData.itemType == ItemType.Weapon) {
                primaryItem.weaponController.ammo = null;
            }

            Item secondaryItem = inventory.GetEquipedItem(InventorySlot.Hand2);

            if(secondaryItem!=null && secondaryItem.itemData.itemType == ItemType.Weapon) {
                secondaryItem.weaponController.ammo = null;
            }
        }

        // if we're in a hovercraft, throw us out
        if(currentVehicle!=null) {
            // Only the master removes the unit from the seat, but every client moves the body out.
            if(PhotonNetwork.isMasterClient) {
                currentVehicle.UnitExit(this, currentSeat);
            }
            
            // spawn us on the side of the hoverbike
            Vector3 closestTriggerPoint = Utilities.GetSurfacePointOnBox(currentVehicle.transform.position + force, currentVehicle.collisionTrigger);

            // Pushes the point 1 unit further along the force direction, then sets its height to
            // the ground below plus FADE_IN_TIME.
            Vector3 ejectPoint = closestTriggerPoint + force.normalized *1.0f;

            Vector3 adjustedPoint = new Vector3(ejectPoint.x, (Utilities.RayCastGround(ejectPoint).y + FADE_IN_TIME), ejectPoint.z);

            // Places the unit outside any vehicle at the computed eject point.
            SetVehicle(0, -1, adjustedPoint);
        }

        // drop carried flag if we have one
        if(inventory.carriedFlag!=null) {
            // The flag's team is read before carriedFlag is cleared, because it is needed for the
            // objective updates below.
            int dropTeam = inventory.carriedFlag.team;
            
            // The flag drops at the dead unit's position on all clients.
            inventory.carriedFlag.photonView.RPC("Drop", PhotonTargets.All, transform.position);
            inventory.carriedFlag = null;

            // Only in this game style are objectives updated. Two keys are built from the dying
            // unit's team and two from the flag's team, each set to 0 or 1.
            if(GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CaptureTheGas) {
                // current team has dropped their objective, opposing team player is missing own flag
                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team"+team+"_DeliverEnemyFlag", 0, true);
                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team"+team+"_TheirFlagDropped", 1, true);

                // current team has missed their flag, opposing team has collected 
                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team"+dropTeam+"_OwnFlagStolen", 0, true);
                GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team"+dropTeam+"_OwnFlagDropped", 1, true);
            }
        }

        indicator.SetActive(false);
        minimapIndicator.SetActive(false);
        sneakIndicator.SetActive(false);
        targetIndicator.SetActive(false);
        heightLevelIndicator.SetActive(false);

        // Only the first limb in the mask is passed to the ragdoll.
        Limb limb = Utilities.GetFirstLimbFromMask((Limb)limbMask);

        // Effects are chosen by damage type and critical flag. If there are none, the ragdoll
        // starts at once.
        DeathFX deathEffects = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetDeathFX((VisualDamageType)visualDamageType, critical);

        if(deathEffects==null) {
            EnableRagDoll(force, (int)limb);
        }
        else {
        // play the death animation, enable ragdoll at the end
            if(deathEffects.deathAnimation != null && deathEffects.deathAnimation.Length > 0) {
                List<AnimationData> replacements = new List<AnimationData>(deathEffects.deathAnimation);

                animControl.SetAnimationReplacements(replacements);

                // Declared as null first so the delegate body can refer to itself and unsubscribe.
                MecanimControl.AnimEvent myDelegate = null;

                // Unsubscribes on the first animation end of any slot. The ragdoll is enabled only
                // if that slot was Death.
                myDelegate = delegate(AnimationData animationData) 
                {
                    if(animationData.slot == AnimationSlot.Death) {
                            EnableRagDoll(force, (int)limb);
                    }

                    animControl.OnAnimationEnd-=myDelegate;
                };

                animControl.OnAnimationEnd+=myDelegate;

                // Plays the Death slot in the unit's current stance. The ragdoll waits for that
                // animation to end.
                PlayAnimationRPC((int)AnimationSlot.Death, (int)currentStance);
            }
            else {
                EnableRagDoll(force, (int)limb);
            } 

            // play death vocal FX
            if(playEffects && deathEffects.vocals != null && deathEffects.vocals.Length > 0) {
                vocalAudioSource.Stop();
                // Random.Range with ints excludes its upper bound, so with 3 clips the index is 0,
                // 1 or 2.
                vocalAudioSource.clip = deathEffects.vocals[UnityEngine.Random.Range(0, deathEffects.vocals.Length)];
                vocalAudioSource.Play();
            }

            // Full-body effects apply every limb effect to every limb except none. Otherwise each
            // limb in the mask gets its own effect.
            if(deathEffects.fullBodyFX) {
                // do the visual effects for all the limbs at once
                foreach(Limb deathLimb in Utilities.GetEnumValues<Limb>()) {
                    if(deathLimb == Limb.none) {
                        continue;
                    }

                    foreach(DeathLimbFX limbEffect in deathEffects.limbEffects) {
                        ApplyLimbDeathFX(limbEffect, deathLimb, force, playEffects);
                    }
                }
            }
            else {
                // apply limb specific effects
                foreach(Limb deathLimb in Utilities.GetLimbsFromMask((Limb)limbMask)) {
                    ApplyLimbDeathFX(deathEffects.GetLimbEffect(deathLimb), deathLimb, force, playEffects);
                }
            }

            // The burn overlay fades in on the armor's skinned mesh and on its burnable
            // decorations. The decoration list is fetched before HideBurnedDecorations is called.
            if(deathEffects.textureSwap) {
                List<Renderer> burnRenderers = new List<Renderer>();
                burnRenderers.Add(shownEquipedArmor.GetActiveInstance().GetComponent<SkinnedMeshRenderer>());
                StartCoroutine(FadeInOverlayTexture(burnRenderers, shownEquipedArmor.GetActiveInstance().armorModelProperties.armorEffects.burnTexture));

                List<Renderer> decorationRenderers = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetBurnableDecorations();
                shownEquipedArmor.GetActiveInstance().armorModelProperties.HideBurnedDecorations();
                StartCoroutine(FadeInOverlayTexture(decorationRenderers, AssetDB.GetInstance().decorationBurnTexture));
            }
        }

        // Removes the unit from line-of-sight tracking, clears its fade shader, updates roof
        // popping at the death position, drops its target and removes its overhead messages.
        LOSManager.GetInstance().UnitDiedRemoveLOS(photonView.viewID);

        SetFadeShader(false, 0, 0);

        roofPoppingManager.UpdateMovingEntity(this, transform.position);

        SetTarget(0);

        GameManager.GetInstance().overheadMessages.Remove(photonView.viewID);

        List<Entity> zoneEntities = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone);

        // Removes the unit from every zone that lists it and raises OnZoneExited for each, so zone
        // scripts see the dead unit leave.
        for(int f=0;f<zoneEntities.Count; f++) {
           GenericZone testZone = zoneEntities[f] as GenericZone;
            
            if(testZone.entitiesInZone.ContainsKey(this)) {
                testZone.entitiesInZone.Remove(this);
                ScriptEngine.GetInstance().OnZoneExited(this, testZone);
            }
        }

        // safe-keep the dead body
        GameManager.GetInstance().deadBodies.Add(this);

        // The quality preset is clamped to 0–2, so at quality 1 the cap is 10 bodies, and an 11th
        // body starts the oldest one fading to bones.
        int qs = Mathf.Clamp((int)SettingsHolder.currentSettings.qualityPreset, 0, 2);

        int maxBodies = 5 + (qs*5); // 5 small, 10 medium, 15 large

        

        if (PhotonNetwork.isMasterClient && GameManager.GetInstance().deadBodies.Count > maxBodies)
        {
            UnitController oldestBody = GameManager.GetInstance().deadBodies[0];

            // Destroyed bodies compare equal to null in Unity. Such entries at the front are
            // removed until a live body is found.
            if (oldestBody == null)
            {
                while (oldestBody == null)
                {
                    GameManager.GetInstance().deadBodies.RemoveAt(0);
                    oldestBody = GameManager.GetInstance().deadBodies[0];
                }
            }

            oldestBody.boneFadeRoutine = oldestBody.StartCoroutine(oldestBody.FadeToBones());
        }

        // dying overrides the incapacitation state
        InterruptActiveStates(Action.KnockedOut);
        ClearTaskQueue(Action.KnockedOut);
        
        // The death limb mask, critical flag and damage type are kept in fields after the effects
        // above have used them.
        cachedDeathLimbs = limbMask;
        cachedDeathCrit = critical;
        cachedDeathDmgType = visualDamageType;

        // kill the incapaciation UI
        if(incapacitationUIInstance != null) {
            Destroy(incapacitationUIInstance);
            incapacitationUIInstance = null;
            incapacitationFillUI = null;
        }
    }

    /// <summary>
    /// Drops the unit into ragdoll at once, plays non-critical death effects with sound always on,
    /// and shows the incapacitation UI with a 60 second timer. Unlike Die, it does not forward or
    /// clear state first.
    /// </summary>
    [PunRPC]
    public void Incapacitated (Vector3 force, int limbMask, int visualDamageType)
    {

		if(!initialised) {
			return;
		}

        incapacitationTimer = 60f;

        Limb limb = Utilities.GetFirstLimbFromMask((Limb)limbMask);

        EnableRagDoll(force, (int)limb);

        // Effects are looked up as non-critical. A missing armor item means no effects are played.
        DeathFX deathEffects = shownEquipedArmor == null ? null : shownEquipedArmor.GetActiveInstance().armorModelProperties.GetDeathFX((VisualDamageType)visualDamageType, false);

        if(deathEffects!=null) {
            if(deathEffects.vocals != null && deathEffects.vocals.Length > 0) {
                vocalAudioSource.clip = deathEffects.vocals[UnityEngine.Random.Range(0, deathEffects.vocals.Length)];
                vocalAudioSource.Play();
            }

            if(deathEffects.fullBodyFX) {
                // do the visual effects for all the limbs at once
                foreach(Limb deathLimb in Utilities.GetEnumValues<Limb>()) {
                    if(deathLimb == Limb.none) {
                        continue;
                    }

                    foreach(DeathLimbFX limbEffect in deathEffects.limbEffects) {
                        ApplyLimbDeathFX(limbEffect, deathLimb, force, true);
                    }
                }
            }
            else {
                // apply limb specific effects
                foreach(Limb deathLimb in Utilities.GetLimbsFromMask((Limb)limbMask)) {
                    ApplyLimbDeathFX(deathEffects.GetLimbEffect(deathLimb), deathLimb, force, true);
                }
            }
        }

        incapacitationUIInstance = Instantiate(incapacitationUIPrefab, transform) as GameObject;
        incapacitationUIInstance.transform.localPosition = Vector3.zero;
        // Relies on the prefab's child order: child 1, then 0, then 0 holds the fill Image, and
        // child 0 holds the revive fill Image. Reordering the prefab breaks both lookups.
        incapacitationFillUI = incapacitationUIInstance.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>();
        // The fill bar uses the unit's indicator colour.
        incapacitationFillUI.color = GetIndicatorColor();

        incapacitationReviveFillUI = incapacitationUIInstance.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();

        //set as non-selectable as you need to interact with it to recover
        SetSelection(false);
    }
}
