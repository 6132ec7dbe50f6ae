/*
 * Runs a unit's death visuals and its networked commands. On death it fades an overlay texture
 * onto the body, waits for the ragdoll to settle, then swaps in a dead-body model or a passenger
 * body; limb effects can gib or swap limb meshes. The command RPCs share one pattern: a non-master
 * client forwards the call to the master client and flushes it at once, and the master interrupts
 * the conflicting action, clears queued tasks of that kind and appends a new task to `taskQueue`.
 * `TakeDamage` subtracts health, decides death or incapacitation and broadcasts the result, and
 * `SetVehicle` moves vehicle seat items in and out of the `VehicleItem` slot while keeping
 * `activeHand`/`oldActiveHand` in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Character entity initialised via code.
/// </summary>
public partial class UnitController : DestructibleEntity
{
    /// <summary>
    /// Coroutine that ramps `_OverlayOpacity` from 0 upward on every enabled limb renderer. Each
    /// step adds FADE_IN_TIME to alpha and then waits FADE_IN_TIME seconds, so the fade takes about
    /// one second whatever the constant is; a value of 0.1 gives ten steps. The last step can pass
    /// 1: with 0.3 the values are 0.3, 0.6, 0.9, 1.2.
    /// </summary>
    private IEnumerator FadeInOverlayTexture(List<Renderer> limbMeshes, Texture2D tex)
    {
        // Unity's `Renderer.material` returns a per-renderer material instance. Collecting those
        // instances here lets the loop below change only this unit's copies and skip renderers
        // that were disabled at the start.
        List<Material> materials = new List<Material>(limbMeshes.Count);
        SetHightlight(normalRimColor);
        foreach (var limbMesh in limbMeshes)
        {
            if (limbMesh != null && limbMesh.enabled)
            {
                limbMesh.material.SetTexture("_Overlay", tex);
                limbMesh.material.SetFloat("_OverlayOpacity", 0.0f);
                materials.Add(limbMesh.material);
            }
        }
        float alpha = 0.0f;

        while (alpha < 1.0f)
        {
            alpha += FADE_IN_TIME;
            foreach (var overlay in materials)
            {
                // A material can be destroyed while the coroutine is waiting, for example if the
                // unit is removed during the fade, so each one is checked again on every step.
                if (overlay != null)
                {
                    overlay.SetFloat("_OverlayOpacity", alpha);
                }
            }

            yield return new WaitForSeconds(FADE_IN_TIME);
        }
    }

    /// <summary>
    /// Coroutine that turns a corpse into its final resting form once physics has settled. Every
    /// client waits and starts the renderer fade, but only the master picks the result and
    /// broadcasts it to all clients.
    /// </summary>
    private IEnumerator FadeToBones()
    {
        // Taken out of the dead-body list right away so nothing else treats this corpse as pending
        // while the coroutine waits.
        GameManager.GetInstance().deadBodies.Remove(this);
        // Polls once a second rather than every frame, so the swap can happen up to about a second
        // after the ragdoll sleeps.
        while (!ragdollSleeping)
        {
            yield return new WaitForSeconds(1.0f);
        }
        // After a yield the unit may have been destroyed; Unity's overloaded equality makes a
        // destroyed object compare equal to null, and continuing would touch a dead component.
        if (this == null)
        {
            yield break;
        }
        // The pile position is the ground point found by raycasting from the torso bone, taken
        // once the ragdoll has stopped moving.
        Vector3 pilePos = Utilities.RayCastGround(GetLimbBone(Limb.torso).position);
        if (!popped)
        {
            StartFade(IsVisible() ? 1 : 0, 0, IsVisible(), false, 0, 0);
        }
        if (PhotonNetwork.isMasterClient)
        {
            // The master waits for the fade to finish, so the model swap below is not visible
            // half-faded.
            while (fading)
            {
                yield return new WaitForSeconds(FADE_IN_TIME);
            }
            if (this == null)
            {
                yield break;
            }
            // A corpse with nothing to loot gets the passenger body. One with items gets a
            // dead-body model placed at the ground point so it can be looted.
            if (inventory.IsEmpty())
            {

                photonView.RPC("SetPassengerBody", PhotonTargets.All);
            }
            else
            {
                photonView.RPC("SetDeadBody", PhotonTargets.All, pilePos, transform.rotation);
            }
        }
        // Cleared so the field no longer refers to a routine that has finished.
        boneFadeRoutine = null;

        yield break;
    }

    [PunRPC]
    public void SetDeadBody(Vector3 pos, Quaternion rot)
    {
        if (!initialised)
        {
            return;
        }
        // Ragdoll and fade flags are reset first, so the unit is back in the animated state before
        // its transform is moved and its model rebuilt.
        fading = false;
        isRagdoll = false;
        ragdollHelper.state = RagdollHelper.RagdollState.animated;
        InitSynchronization();
        transform.position = pos;
        transform.rotation = rot;
        if (decalManager != null)
        {
            decalManager.CleanAllUnitDecals(this);
        }
        // The rebuild runs only when armor is shown, because the dead-body model ID comes from the
        // armor's display properties.
        if (shownEquipedArmor != null)
        {
            shownEquipedArmor.DestroyInstance();
            if (shownEquipedItem != null)
            {
                shownEquipedItem.DestroyInstance();
            }
            shownEquipedItem = null;
            shownEquipedArmor.Instantiate(shownEquipedArmor.itemData.displayProps.deadBodyID, transform, LayerMask.NameToLayer("Item"));
            Utilities.CloneMaterials(shownEquipedArmor.GetActiveInstance().gameObject);
            // The weapon mount and root bone must be read from the new instance before
            // `UpdateBodyparts`, or the ragdoll helper would still point at the destroyed model's
            // bones.
            handMountPoint = shownEquipedArmor.GetActiveInstance().armorModelProperties.weapon_mount;
            rootBone = shownEquipedArmor.GetActiveInstance().armorModelProperties.rootBone;
            ragdollHelper.bodyRoot = rootBone;
            ragdollHelper.UpdateBodyparts();
            // Visibility now depends only on the unit's own source, replacing any sources set
            // earlier, such as a vehicle's.
            visibility_source = new Transform[]{unitVisSrc};
            SetRendererVisiblility(!popped);
        }
    }

    /// <summary>
    /// Applies one limb's death effect: it records a gib, plays a pooled effect, then swaps the
    /// limb mesh or spawns a gib object, and finally detaches the limb. `limbMask` is a bit mask,
    /// so the effect applies only when its mask shares a bit with `limb`.
    /// </summary>
    private void ApplyLimbDeathFX(DeathLimbFX limbEffect, Limb limb, Vector3 force, bool playEffects)
    {
        if (limbEffect == null)
        {
            return;
        }
        if ((limbEffect.limbMask & limb) == 0)
        {
            return;
        }
        if (limb == Limb.none)
        {
            return;
        }
        Transform limbTransform = GetLimbBone(limb).transform;
        Transform parentLimbTransform = GetLimbBone(GetParentLimb(limb)).transform;


        if (limbEffect.gibLimb)
        {
            // The gibbed limb is added to the accumulated mask, so several limbs can be recorded
            // over successive calls.
            gibbedLimbs |= limb;
        }

        if (playEffects && limbEffect.effectID != AssetDB.ASSET_ID_NONE)
        {
            GameObject effect = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(limbEffect.effectID, limbTransform.transform.position, limbTransform.transform.rotation);

            if (effect != null)
            {
                if (limbEffect.attachFXTo == AttachmentTarget.ParentLimb)
                {
                    effect.transform.parent = parentLimbTransform;
                }
                else if (limbEffect.attachFXTo == AttachmentTarget.Limb)
                {
                    effect.transform.parent = limbTransform;
                }
                // The sequence is played with a flag that is true only for the local owner's
                // selected unit.
                effect.GetComponent<SpecialEffectSequence>().Play(IsOwnedBy(PhotonNetwork.player) && isSelected);
            }
        }
        if (limbEffect.swapLimbMesh)
        {
            // Mesh swapping takes priority over gib spawning; the two branches exclude each other.
            SkinnedMeshRenderer replaceWith = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetSwapMesh(limb);
            if (replaceWith != null)
            {
                // Meshes merged earlier are re-enabled and the list cleared, so the combined mesh
                // can be rebuilt from scratch with the swap mesh in place of the limb mesh.
                for (int i = 0, count = ragdollHelper.combinedMeshes.Count; i < count; i++)
                {
                    ragdollHelper.combinedMeshes[i].gameObject.SetActive(true);
                }
                ragdollHelper.combinedMeshes.Clear();
                shownEquipedArmor.GetActiveInstance().armorModelProperties.GetLimbMesh(limb).gameObject.SetActive(false);
                replaceWith.gameObject.SetActive(true);
                List<SkinnedMeshRenderer> meshes = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetBodyMeshes();
                meshes.Add(replaceWith);
                meshes.Remove(shownEquipedArmor.GetActiveInstance().armorModelProperties.GetLimbMesh(limb));
                ragdollHelper.CombineMeshes(meshes);
                shownEquipedArmor.GetActiveInstance().armorModelProperties.HideGibbedDecorations(limb);
            }
        }
        else if (limbEffect.gibLimb && shownEquipedArmor.GetActiveInstance().armorModelProperties.deathEffects.gibs != null)
        {
            // The gib prefab is instantiated at the limb bone's world position and rotation, so it
            // appears where the limb was.
            GameObject gib = shownEquipedArmor.GetActiveInstance().armorModelProperties.deathEffects.gibs.GetLimbGib(limb).gameObject;
            if (gib != null)
            {
                gibs = GameObject.Instantiate(gib, limbTransform.transform.position, limbTransform.transform.rotation);
                Utilities.CloneMaterials(gibs.gameObject);
                Collider[] gibCols = gibs.GetComponentsInChildren<Collider>();
                Limb connectedLimb = GetConnectedLimb(limb);
                // Walks each single-bit Limb value (1, 2, 4, ...) up to leftFoot. Gib colliders
                // ignore the bone collider of the gibbed limb and of every limb in its connected
                // mask, so the gib does not collide with the body it came from.
                for (int i = 1; i <= (int)Limb.leftFoot; i *= 2)
                {
                    if ((connectedLimb & (Limb)i) > 0 || i == (int)limb)
                    {
                        Collider otherCol = GetLimbBone((Limb)i).GetComponent<Collider>();
                        for (int j = 0; j < gibCols.Length; j++)
                        {
                            Physics.IgnoreCollision(otherCol, gibCols[j]);
                        }
                    }
                }
                Rigidbody[] bodies =  gibs.GetComponentsInChildren<Rigidbody>();

                for (int i = 0; i < bodies.Length; i++)
                {
                    // Each rigidbody gets a tenth of the killing force; a push of (0, 500, 0) adds
                    // (0, 50, 0) to every piece.
                    bodies[i].AddForce(force/10);
                }

                Utilities.SetLayerRecursively(gibs, LayerMask.NameToLayer("DeadPlayer"));
                Utilities.SetTagRecursively(gibs, "Not Fading");
                // Parented under the armor instance, so destroying that instance in `SetDeadBody`
                // also removes the gibs.
                gibs.transform.parent = shownEquipedArmor.GetActiveInstance().transform;

                // Items attached to the lost limb are dropped and its decals cleared, because the
                // limb geometry no longer carries them.
                DropRecalaimablesOnLimb(limb);
                if (decalManager != null)
                {
                    decalManager.CleanAllLimbDecals(this, limb);
                }
            }
            else
            {
                Debug.LogError("Missing gib: " + limb);
            }
        }

        // Runs after either the mesh swap or the gib spawn, with the gib flag passed along.
        if (limbEffect.dismemberLimb || limbEffect.gibLimb)
        {
            DismemberLimb(force, limb, limbEffect.gibLimb);
        }
    }

    [PunRPC]
    public void PlayImpactVocal(int hitType)
    {
        if (shownEquipedArmor != null
            && shownEquipedArmor.GetActiveInstance() != null
            && (HitType)hitType != HitType.Deflected)
        {
            AudioClip[] clips = shownEquipedArmor.GetActiveInstance().armorModelProperties.GetImpactVocals((HitType)hitType);
            if (clips != null && clips.Length > 0 && !vocalAudioSource.isPlaying)
            {
                // `Random.Range` with int arguments excludes the upper bound, so the index is
                // always valid for the array.
                vocalAudioSource.clip = clips[Random.Range(0, clips.Length)];
                vocalAudioSource.Play();
            }
        }
    }
    [PunRPC]
    public void SetStance(int newStance)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SetStance", PhotonTargets.MasterClient, newStance);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        // Races that cannot crouch ignore the request entirely.
        if (!AssetDB.GetInstance().balanceData.GetRaceData(charInfo.race).canCrouch)
        {
            return;
        }
        // The current move task is saved before the interrupt so the unit resumes walking after
        // the stance change.
        Task postQueue = null;
        if (IsActionActive(Action.Move))
        {
            postQueue = GetActionInstance(Action.Move).currentTask;
        }

        bool changing = IsActionActive(Action.Change_Stance) || IsActionPending(Action.Change_Stance);
        InterruptActiveStates(Action.Change_Stance);
        ClearTaskQueue(Action.Change_Stance);
        if (!changing)
        {
            taskQueue.Add(ChangeStanceAction.CreateTask((Stance)newStance));
        }
        if (postQueue != null)
        {
            taskQueue.Add(postQueue); //restore movement
        }
    }

    [PunRPC]
    public void SetBehavior(int newBehavior)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SetBehavior", PhotonTargets.MasterClient, newBehavior);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        currentBehavior = (Behavior)newBehavior;
        if (currentBehavior == Behavior.Passive)
        {
            InterruptActiveStates(Action.Stop);
            ClearTaskQueue(Action.Stop);
        }

        GameManager.GetInstance().photonView.RPC("ReceiveSystemEvent", ownerPlayer, photonView.viewID, (int)SystemEvent.BehaviorChanged, newBehavior.ToString());
    }

    [PunRPC]
    public void SetHitChanceThreshold(int newThreshold)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SetHitChanceThreshold", PhotonTargets.MasterClient, newThreshold);
            PhotonNetwork.SendOutgoingCommands();
        }
        activeWeaponController.hitChanceThreshold = newThreshold;
    }

    [PunRPC]
    public void EquipItem(int intSlot, int itemID, int sourceContainerID)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("EquipItem", PhotonTargets.MasterClient, intSlot, itemID, sourceContainerID);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        InterruptActiveStates(Action.Equip_Item);
        ClearTaskQueue(Action.Equip_Item);
        taskQueue.Add(EquipItemAction.CreateTask(itemID, sourceContainerID, (InventorySlot)intSlot));
    }

    [PunRPC]
    public void DropFromInventory(int itemID, int amount)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("DropFromInventory", PhotonTargets.MasterClient, itemID, amount);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        InterruptActiveStates(Action.Drop_Item);
        ClearTaskQueue(Action.Drop_Item);
        taskQueue.Add(DropItemAction.CreateTask(itemID, amount));
    }

    [PunRPC]
    public void SwitchHands()
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SwitchHands", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        bool switching = IsActionActive(Action.Switch_Hands) || IsActionPending(Action.Switch_Hands);
        if (!switching)
        {
            InterruptActiveStates(Action.Switch_Hands);
            ClearTaskQueue(Action.Switch_Hands);
            taskQueue.Add(SwitchHandsAction.CreateTask(activeHand == InventorySlot.Hand1 ? InventorySlot.Hand2 : InventorySlot.Hand1));
        }
    }

    [PunRPC]
    public void UseInventoryItem(int itemId, int targetEntityID, Vector3 targetLocation)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("UseInventoryItem", PhotonTargets.MasterClient, itemId, targetEntityID, targetLocation);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        PhotonView targetEntityView = PhotonView.Find(targetEntityID);
        Entity targetEntity = targetEntityView.GetComponent<Entity>();

        // From a vehicle a unit may target only the vehicle, itself, or another unit in the same
        // vehicle; anything else is refused with a system event.
        if (currentVehicle != null && !currentVehicle.Equals(targetEntity) && !Equals(targetEntity))
        {
            if (targetEntity == null || targetEntity.entityType != EntityType.Unit || !currentVehicle.Equals(((UnitController)targetEntity).currentVehicle))
            {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotDoThatFromVehicle, string.Empty);
                return;
            }
        }
        InterruptActiveStates(Action.Use_Item);
        ClearTaskQueue(Action.Use_Item);
        Item item = Utilities.FindItemById(itemId);
        int slot = -1;
        if (item != null && (item.itemData.itemType == ItemType.Weapon || item.itemData.itemType == ItemType.Armor))
        { //equiping
            ItemUseValidation useResult = charInfo.CanUseItem(item.itemData);
            if (useResult == ItemUseValidation.CanUse)
            { //Equip item
                // Slot choice example: a free Hand1 takes the weapon; if Hand1 is full and Hand2
                // is empty it goes to Hand2; if both are full Hand1 is replaced. Armor always goes
                // to the Armor slot.
                slot = (int)InventorySlot.Hand1;
                if (inventory.GetEquipedItem(InventorySlot.Hand1) != null && inventory.GetEquipedItem(InventorySlot.Hand2) == null) //second hand free
                {
                    slot = (int)InventorySlot.Hand2;
                }
                if (item.itemData.itemType == ItemType.Armor)
                {
                    slot = (int)InventorySlot.Armor;
                }
                // Called directly rather than as an RPC; this code runs only on the master, so
                // EquipItem does not forward and queues the task at once.
                EquipItem(slot, itemId, inventory.photonView.viewID);
            }
        }
        else if (item != null)
        {
            // Ammo that does not match the active weapon's caliber falls through to the later type
            // checks and does nothing.
            if (item.itemData.itemType == ItemType.Ammo && item.itemData.ammoProps.caliber.Equals(activeWeaponController.GetWeaponItem().itemData.weaponDefinition.caliber))
            { //Reload
                ReloadWeapon(itemId);
            }
            else if (item.itemData.itemType == ItemType.Consumable)
            {
                taskQueue.Add(UseItemAction.CreateTask(itemId, targetEntityID));
            }
            else if (item.itemData.itemType == ItemType.SkillItem && item.itemData.skillItemProperties.requiredSkill == AssetDB.GetInstance().balanceData.GetRaceData(charInfo.race).healSkill)
            {
                taskQueue.Add(UseSkillAction.CreateTask(itemId, targetEntityID, item.itemData.skillItemProperties.requiredSkill, Vector3.zero));
            }
        }
    }

    [PunRPC]
    public void ConstructItem(int itemId, Vector3 targetLocation, Quaternion rotation, Vector3 reachPosition)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("ConstructItem", PhotonTargets.MasterClient, itemId, targetLocation, rotation, reachPosition);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        if (currentVehicle != null)
        {
            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotDoThatFromVehicle, string.Empty);
            return;
        }
        InterruptActiveStates(Action.BuildItem);
        ClearTaskQueue(Action.BuildItem);
        taskQueue.Add(BuildItemAction.CreateTask(itemId, targetLocation, rotation, reachPosition));
    }

    [PunRPC]
    public void SwitchFireMode(int handRef)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SwitchFireMode", PhotonTargets.MasterClient, handRef);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }

        InventorySlot ordinal = (InventorySlot)handRef;

        Item weapon = inventory.GetEquipedItem(ordinal);
        if (ordinal == InventorySlot.Hand1)
        {
            taskQueue.Add(SwitchFireModeSlot1Action.CreateTask(weapon.photonView.viewID, -1));
        }
        else
        {
            taskQueue.Add(SwitchFireModeSlot2Action.CreateTask(weapon.photonView.viewID, -1));
        }
    }

    [PunRPC]
    public void OpenLootGUIAtOwner(int targetInventory)
    {
        PhotonView targetInventoryView = PhotonView.Find(targetInventory);
        Inventory inventory = targetInventoryView.gameObject.GetComponent<Inventory>();
        GUIManager.GetInstance().gameGUI.OpenLootScreen(this, inventory);
    }

    [PunRPC]
    public void TransferItem(int itemID, int targetInv, bool take, int amount)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("TransferItem", PhotonTargets.MasterClient, itemID, targetInv, take, amount);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        InterruptActiveStates(Action.TransferItem);
        ClearTaskQueue(Action.TransferItem);
        taskQueue.Add(TransferItemAction.CreateTask(itemID, targetInv, take, amount));
    }

    [PunRPC]
    public void LootAll(int containerID)
    {

        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("LootAll", PhotonTargets.MasterClient, containerID);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        InterruptActiveStates(Action.Loot_All);
        ClearTaskQueue(Action.Loot_All);
        taskQueue.Add(LootAllAction.CreateTask(containerID));
    }


    [PunRPC]
    public void SynchCharData(byte[] data = null)
    {
        if (PhotonNetwork.isMasterClient)
        {
            charInfo.CalculateCurrentProperties();

            // Nothing is sent when the master owns the unit itself, or when it has no owner, since
            // no other client needs the data.
            if (ownerPlayer != PhotonNetwork.player && ownerPlayer != null)
            {
                StatusNetUpdate netUpdate = new StatusNetUpdate(charInfo.GetCurrentProperties(), charInfo.status);
                photonView.RPC("SynchCharData", ownerPlayer, Utilities.Serialize<StatusNetUpdate>(netUpdate));
            }
        }
        else
        {
            StatusNetUpdate netUpdate = Utilities.DeSerialize<StatusNetUpdate>(data);
            charInfo.UpdateStatus(netUpdate);
        }
    }

    [PunRPC]
    public void UseSkill(int skillOrdinal, int itemID, int targetID, Vector3 location)
    {
        // Recorded before forwarding, so the requesting client also knows the last skill it used.
        lastUsedSkill = (Skill)skillOrdinal;
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("UseSkill", PhotonTargets.MasterClient, skillOrdinal, itemID, targetID, location);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        Entity target = Utilities.FindEntityById(targetID);

        if (skillOrdinal == (int)Skill.Stealth)
        {
            // Placed at the head of the queue instead of appended, unlike the other actions.
            taskQueue.Insert(0, ToggleSneakAction.CreateTask());
        }
        else if (skillOrdinal == (int)Skill.Melee)
        {
            // The kick state wraps a single `ShootEntity` call, so it is set only while that
            // attack resolves.
            StartPushKick();
            ShootEntity(targetID);
            StopPushKick();
        }
        else
        {
            Item item = Utilities.FindItemById(itemID);
            if (item != null && item.itemData.itemType == ItemType.Consumable)
            {
                if (currentVehicle != null && !currentVehicle.Equals(target) && !Equals(target))
                {
                    if (target == null || target.entityType != EntityType.Unit || !currentVehicle.Equals(((UnitController)target).currentVehicle))
                    {
                        GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotDoThatFromVehicle, string.Empty);
                        return;
                    }
                }
                InterruptActiveStates(Action.Use_Skill);
                // The interrupt names Use_Skill while the queue clear names Use_Item.
                ClearTaskQueue(Action.Use_Item);
                taskQueue.Add(UseItemAction.CreateTask(itemID, targetID));
            }
            if (item != null && item.itemData.itemType == ItemType.Grenade)
            {
                WeaponUseValidation isUsable = item.weaponController.CanUnitUseWeapon(this, inventory);
                if (isUsable != WeaponUseValidation.CanUse)
                {
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotUseWeapon, string.Empty + (int)isUsable);
                    return;
                }
                InterruptActiveStates(Action.Aim);
                ClearTaskQueue(Action.Aim);
                // A target ID of 0 keeps the location passed in. Any other ID aims at the attack
                // position computed for that target.
                if (targetID != 0)
                {
                    location = Utilities.GetAttackPos(target, this);
                }
                // When a grenade is already in Special, the earlier real hand is kept, so the
                // final swap returns to a weapon hand and not to Special.
                if (activeHand != InventorySlot.Special)
                {
                    oldActiveHand = activeHand;
                }
                inventory.Equip(item, InventorySlot.Special);
                // The inventory is synchronized before the tasks are queued, so clients see the
                // grenade in Special before the swap to it runs.
                inventory.Synchronize(photonView);
                // Three tasks run in order: switch to Special, aim at the location, switch back to
                // the saved hand.
                taskQueue.Add(SwitchHandsAction.CreateTask(InventorySlot.Special, false));
                taskQueue.Add(AimAction.CreateTask(location));
                taskQueue.Add(SwitchHandsAction.CreateTask( oldActiveHand, !false));
                
            }
            if (item != null)
            {
                if (item.itemData.itemType == ItemType.SkillItem ||
                    item.itemData.itemType == ItemType.Trap)
                {
                    if (currentVehicle != null && !currentVehicle.Equals(target) && !Equals(target))
                    {
                        if (target == null || target.entityType != EntityType.Unit || !currentVehicle.Equals(((UnitController)target).currentVehicle))
                        {
                            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotDoThatFromVehicle, string.Empty);
                            return;
                        }
                    }
                    InterruptActiveStates(Action.Use_Skill);
                    ClearTaskQueue(Action.Use_Skill);
                    taskQueue.Add(UseSkillAction.CreateTask(itemID, targetID, (Skill)skillOrdinal, location));
                }
            }
            // Whatever the item type, a missing item is reported to the player as a required-item
            // event.
            if (item == null)
            {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.RequiresItem, string.Empty);
            }
        }
    }

    [PunRPC]
    public void SetVehicle(int vehicleID, int seatId, Vector3 clampedExitPos)
    {
        if (!initialised)
        {
            return;
        }
        if (vehicleID.Equals(0))
        {
            if (inventory.slots[(int)InventorySlot.VehicleItem] != null)
            {
                // A saved hand of VehicleItem would point at the slot being emptied, so it falls
                // back to Hand1 before being restored.
                if (oldActiveHand == InventorySlot.VehicleItem)
                {
                    oldActiveHand = InventorySlot.Hand1;
                }
                activeHand = oldActiveHand;
                ShowEquipedItem(inventory.GetEquipedItem(activeHand), true);
                inventory.slots[(int)InventorySlot.VehicleItem] = null;
            }
            currentVehicle = null;
            currentSeat = -1;
            // `currentVehicle` and `currentSeat` are cleared before the normal body is rebuilt at
            // the clamped exit position.
            RemakeNormalBody(clampedExitPos);
        }
        else
        {
            VehicleEntity vehicle = Utilities.FindEntityById(vehicleID) as VehicleEntity;
            currentVehicle = vehicle;
            currentSeat = seatId;
            Seat seat = vehicle.vehicleData.seats[seatId];

            SetPassengerBody();
            // The unit is parented to the vehicle mount at zero local offset, so it moves with the
            // vehicle. It also uses the vehicle's visibility sources while inside.
            transform.parent = vehicle.unitMountPoint;
            transform.localPosition = Vector3.zero;
            visibility_source = vehicle.visibility_source;
            if (seat.item != null)
            {
                inventory.slots[(int)InventorySlot.VehicleItem] = seat.item;
           
                // When switching seats the active hand is already VehicleItem, and saving it would
                // lose the real hand to return to.
                if (activeHand != InventorySlot.VehicleItem)
                {
                    oldActiveHand = activeHand;
                }
                activeHand = InventorySlot.VehicleItem;
                ShowEquipedItem(inventory.GetEquipedItem(activeHand), true);

                // Skill levels below 75 only warn the player; the seat weapon is still equipped.
                if (seat.item.itemData.itemType == ItemType.Weapon
                    && charInfo.GetBaseProperties().GetSkillLevel(seat.item.weaponController.GetUsedSkill()) < 75f)
                {
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LowSkill, string.Empty + (int)seat.item.weaponController.GetUsedSkill()); //Warning message
                }
            }
            else
            {
                // A seat without an item restores the real hand and empties the vehicle slot,
                // which covers moving from a gunner seat to a plain seat.
                if (oldActiveHand == InventorySlot.VehicleItem)
                {
                    oldActiveHand = InventorySlot.Hand1;
                }
                if (activeHand == InventorySlot.VehicleItem)
                {
                    activeHand = oldActiveHand;
                }
                ShowEquipedItem(inventory.GetEquipedItem(activeHand), true);
                inventory.slots[(int)InventorySlot.VehicleItem] = null;
            }
        }
    }

    public void StuckOnTrap(Item trap)
    {
        if (PhotonNetwork.isMasterClient)
        {
            InterruptActiveStates(Action.StuckOnTrap);
            ClearTaskQueue(Action.StuckOnTrap);
            taskQueue.Add(StuckOnTrapAction.CreateTask(trap.photonView.viewID));
        }
    }

    public void TakeDamage(DestructibleEntity shooter, ShotResult result)
    {
        bool alreadyDead = charInfo.status.currentHealth <= 0f;
        if (!alreadyDead)
        {
            bool hardHit = result.Critical || result.hitType == HitType.Hard;
            charInfo.status.currentHealth -= result.damage;
            if (charInfo.status.currentHealth <= 0.0f) //target destroyed
            {
                // Health is clamped at 0, so a 30-damage hit on 10 health leaves 0 and not -20.
                charInfo.status.currentHealth = 0f;
                SteamAchievements.GetInstance().Death_Event(shooter, result);
                MissionManager.GetInstance().Death_Event(shooter, result);
                Limb first = Utilities.GetFirstLimbFromMask(result.limbMask);
                if (result.visualDamageType == VisualDamageType.Explosion)
                {

                    Limb second = GameMechanics.GetRandomLimb();
                    if (second != first && second != Limb.none && second != Limb.groin)
                    {
                        result.limbMask |= second;
                    }
                    if (hardHit)
                    {
                        Limb third = GameMechanics.GetRandomLimb();
                        if (third != first && third != second && third != Limb.none && third != Limb.groin)
                        {
                            result.limbMask |= third;
                        }
                    }
                }
                

                // A kill that hit no limb can still gib one: a roll against the crit table's
                // non-crit gib chance picks a random limb.
                if (result.limbMask == Limb.none)
                {
                    if (GameManager.GetInstance().gameMechanics.Roll(AssetDB.GetInstance().balanceData.critTable.nonCritHitGibChance))
                    {
                        result.limbMask = GameMechanics.GetRandomLimb();
                    }
                }

                if (enableAI)
                {
                    AIBehavior.UnitDeathEvent(this, shooter);
                }
                GameManager.GetInstance().UnitDied(ownerPlayerID, photonView.viewID, shooter == null ? 0 : shooter.photonView.viewID);

                // Instant death happens when the server is set for it or for AI units that are not
                // bots. Every other unit is incapacitated instead, with its timer set to 60 and an
                // Incapacitated task queued.
                if (GameManager.GetInstance().serverConfig.instantDeath || (enableAI && !isBot))
                {
                    InterruptActiveStates(Action.KnockedOut);
                    ClearTaskQueue(Action.KnockedOut);
                    photonView.RPC("Die", PhotonTargets.All, result.pushForce, true, (int)result.limbMask, hardHit, (int)result.visualDamageType);
                }
                else
                {
                    InterruptActiveStates(Action.Incapacitated);
                    ClearTaskQueue(Action.Incapacitated);
                    incapacitationTimer = 60;
                    taskQueue.Add(IncapacitatedAction.CreateTask());
                    photonView.RPC("Incapacitated", PhotonTargets.All, result.pushForce, (int)result.limbMask, (int)result.visualDamageType);
                }
            }
            else //still alive
            {
                // An AI unit remembers the enemy who hit it when it is not passive and not already
                // attacking. If those conditions fail, a Defensive unit that can see the shooter,
                // is standing still and is not limited to force-fire aims back at the shooter.
                if (enableAI && currentBehavior != Behavior.Passive
                     && GameManager.GetInstance().IsEnemy(this, shooter)
                     && !IsAttacking() && !IsAttackPending())
                { //AI Behavior
                    AIBehavior.lastAttacker = shooter;
                }
                else if (currentBehavior == Behavior.Defensive
                    && !IsAttacking() && !IsAttackPending()
                    && activeWeaponController != null
                    && !activeWeaponController.GetCurrentMode().forceFireOnly
                    && GameManager.GetInstance().IsEnemy(this, shooter)
                    && LOSManager.GetInstance().CanUnitSeeTarget(photonView.viewID, shooter.photonView.viewID)
                    && !IsMoving()
                    )
                {
                    taskQueue.Add(AimAction.CreateTask(shooter));
                }
                // Taking a hit ends sneaking on every client and tells the player the unit was
                // detected.
                if (sneaking)
                {
                    photonView.RPC("SetSneakRPC", PhotonTargets.All, false);
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.Detected, string.Empty);
                    

                }
            }
            // Only the owner's GUI reacts, and it does so for both fatal and non-fatal hits.
            if (IsOwnedBy(PhotonNetwork.player))
            {
                GUIManager.GetInstance().gameGUI.UnitTookDamage(this);
            }
        }
    }
}
