/*
 * Applies combat results to a networked unit and handles the commands that drive it, along with
 * its visual and audio feedback: blood decals, indicators, rim and fade shaders, footsteps and
 * ragdoll activation. Most command RPCs share one pattern. A non-master client forwards the call
 * to the master client and flushes it at once. Otherwise the call goes on locally, usually by
 * interrupting active states, clearing the task queue and appending a task. State is shared
 * through partial-class fields such as charInfo, inventory, taskQueue, activeHand and
 * oldActiveHand, and through the 64-bit action masks that IsActionActive and IsActionPending read.
 * ApplyShotResult changes status first, syncs character data, and only then sends system events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class UnitController : DestructibleEntity
{
    #region Public Methods

    /// <summary>
    /// Works in three phases: damage and status changes, a character-data sync, then system events
    /// and achievement and mission notifications. Each status and event step runs only if the unit
    /// is still alive after TakeDamage. Knockout, knockdown and the KnockedOut event are all gated
    /// on isKnockedout, so a unit already knocked out is not knocked down again and raises no
    /// second KnockedOut event.
    /// </summary>
    public override void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
    {
        // In god mode, units that have an owner player ignore shots entirely, while units with no
        // owner still take damage.
        if(GameMechanics.godMode && GetOwner() != null)        
            return;        

        Vector3 push = result.pushForce;
        // Holds only the limbs this shot newly cripples, so the CrippledLimb events sent after the
        // sync leave out limbs that were already crippled.
        List<Limb> newCrippledLimbs = new List<Limb>();        
        TakeDamage(shooter, result);       
        // Read after TakeDamage but before any new knockout below, so it reflects the knockout
        // state from before this shot.
        bool isKnockedout = (charInfo.status.knockoutTimer > 0);        
        if (IsAlive())
        {
            if (result.KnockOut)
            {
                float knockOutTime = result.knockOutTime;
                // Halves the duration, so a 6 second knockout becomes 3 seconds with this perk.
                if (charInfo.HasPerk(PerkID.On_Your_Feet))
                {
                    knockOutTime = knockOutTime / 2;
                }
                // Apply knockout only if not currently knocked out.
                if (!isKnockedout)
                {
                    KnockedDown(true, push, knockOutTime);
                }
            }
            // Runs independently of the knockout branch, so a result with both KnockOut and
            // KnockDown on a unit not yet knocked out calls KnockedDown twice: first the knockout,
            // then a 0.5 second knockdown.
            if (result.KnockDown && !isKnockedout)
            {
                KnockedDown(false, push, 0.5f);
            }
            if (result.Cripple)
            {
                // Every limb in the mask plays the crippled sound on all clients, even a limb
                // already crippled. Only limbs not yet crippled get a cripple timer and are
                // recorded.
                foreach (Limb limb in Utilities.GetLimbsFromMask(result.limbMask))
                {
                    if (!charInfo.status.IsCrippled(limb))
                    {
                        newCrippledLimbs.Add(limb);                        
                        charInfo.status.Cripple(limb, result.crippleTime);
                    }

                    photonView.RPC("PlayCrippledSound", PhotonTargets.All, (int)limb);

                    // If the unit is aiming or attacking and the weapon check no longer returns
                    // CanUse, active states are interrupted and the task queue is cleared, with
                    // Action.KnockedOut passed to both calls.
                    if (IsActionActive(Action.Aim) || IsActionActive(Action.Attack))
                    {
                        if (activeWeaponController.CanUnitUseWeapon(this, inventory) != WeaponUseValidation.CanUse)
                        {
                            InterruptActiveStates(Action.KnockedOut);
                            ClearTaskQueue(Action.KnockedOut);
                        }
                    }
                }
                // Bitwise test of the limb mask against a fixed set of limb bits. Any overlap
                // pushes the unit down along its own forward direction, unless it was already
                // knocked out, whether or not result.KnockDown is set.
                if (((int)result.limbMask & 6240) > 0)
                {
                    if (!isKnockedout)
                    {
                        KnockedDown(false, this.transform.forward * 5000f, 0.5f);
                    }
                }
            }
            // Titan units never drop weapons. A drop also needs the active weapon item to be of
            // ItemType.Weapon and to sit in an inventory slot.
            if (result.DropWeapon && activeWeaponController != null && charInfo.race != RaceID.Titan)
            {

                Item weaponItem = activeWeaponController.GetWeaponItem();
                if (weaponItem.itemData.itemType == ItemType.Weapon)
                {
                    InventorySlot slot = inventory.GetItemsSlot(weaponItem);
                    // InventorySlot.None means the item is in no inventory slot, so nothing is
                    // dropped.
                    if (slot != InventorySlot.None)
                    {
                        // The inventory is emptied, synchronized and the properties recomputed
                        // before the world drop, so clients see the unit without the weapon.
                        // ShowEquipedItem with view ID 0 clears the shown item on all clients.
                        inventory.DropFromSlot(slot);
                        inventory.Synchronize(photonView);
                        charInfo.CalculateCurrentProperties();
                        SynchCharData();
                        InterruptActiveStates(Action.Idle);

                        // The pose of the held instance is captured before the shown item is
                        // cleared, so the dropped item spawns where the unit held it.
                        Vector3 mtxPos = weaponItem.GetActiveInstance().transform.position;
                        Quaternion mtxRot = weaponItem.GetActiveInstance().transform.rotation;

                        photonView.RPC("ShowEquipedItem", PhotonTargets.All, 0);

                        weaponItem.Drop(mtxPos, mtxRot, true, Vector3.zero, photonView.viewID, -1);

                        // The slot is sent as its integer value in string form.
                        GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.DroppedWeapon, "" + (int)slot);
                    }
                }
            }
        }

        // synch char data to grab latest knock out and limb crip state. we want to do this early before a system event could arrive, which could refer to knockedout or crippled data.
        SynchCharData();
        
        // Events are raised only if the unit survived. newCrippledLimbs stays empty unless
        // result.Cripple was set and at least one limb was newly crippled.
        if (IsAlive())
        {
            if (result.Cripple)
            {
                foreach (Limb limb in newCrippledLimbs)
                {
                    // String concatenation sends the enum member's name, not its number.
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CrippledLimb, "" + limb);
                }
            }
            // Uses the pre-shot isKnockedout, so this event fires only when the knockout above
            // actually ran.
            if (result.KnockOut && !isKnockedout)
            {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.KnockedOut, "");
            }
        }

        // Achievement and mission damage notifications are sent only when the unit survived the
        // shot.
        if (IsAlive())
        {
            SteamAchievements.GetInstance().Damage_Event(shooter, result);
            MissionManager.GetInstance().Damage_Event(shooter, result);
        }
    }

    /// <summary>
    /// These overrides pass straight through to the unit's CharacterData.
    /// </summary>
    public override float GetDodgeChance()
    {
        return charInfo.GetDodgeChance();
    }


    public override float GetResistance(GameDamageType damageType)
    {
        return charInfo.GetResistance(damageType);
    }

    public override bool HasPerk(PerkID perkID)
    {
        return charInfo.HasPerk(perkID);
    }

    public override int GetSkillLevel(Skill skill)
    {
        // The skill level is stored as a float in the current properties. Mathf.RoundToInt rounds
        // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        return Mathf.RoundToInt( charInfo.GetCurrentProperties().GetSkillLevel(skill));
    }

    [PunRPC]
    public void DestroyEquipedItem()
    {
        // shownEquipedItem is set to null in every case, even when nothing was shown or its
        // instance is already gone.
        if (shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null)
        {
            var itemInstance = shownEquipedItem.GetActiveInstance();

            // Dont remove, detach to preserve trajectory 
            itemInstance.transform.parent = null;
            shownEquipedItem.DestroyInstance();
        }
        shownEquipedItem = null;
    }

    /// <summary>
    /// Checks the push-kick weapon and reports a broken leg or any other validation failure as a
    /// system event. It then equips the push-kick into the Special slot and, when a seen enemy is
    /// in range and unblocked, queues an aim task at that enemy.
    /// </summary>
    [PunRPC]
    public void StartPushKick()
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("StartPushKick", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        if (!IsAlive())
            return;
        var validation = inventory.pushKick.weaponController.CanUnitUseWeapon(this, inventory);
        if (validation == WeaponUseValidation.CantUse_BrokenLeg)
        {
            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CantKickLegBroken);
            return;
        }
        if (validation != WeaponUseValidation.CanUse)
        {
            GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.CannotUseWeapon, "" + (int)validation);
            return;
        }
        // Hand-switch states and queued tasks are dropped before the push-kick is equipped.
        InterruptActiveStates(Action.Switch_Hands);
        ClearTaskQueue(Action.Switch_Hands);

        // Both flags start true, so no aim task is queued unless ValidateRange runs and clears
        // both. This happens only with a target and a usable, non-force-fire, cooled-down
        // push-kick.
        bool outOfRange = true;
        bool rangeBlocked = true;
        DestructibleEntity validTarget = LOSManager.GetInstance().FindClosestEnemySeen(photonView.viewID);
        if (validTarget != null &&
            inventory.pushKick.weaponController != null &&
            inventory.pushKick.weaponController.GetCurrentMode().forceFireOnly == false &&
            inventory.pushKick.weaponController.IsCoolingDown() == false &&
            inventory.pushKick.weaponController.CanUnitUseWeapon(this, inventory) == WeaponUseValidation.CanUse)
        {
            inventory.pushKick.weaponController.ValidateRange(this, validTarget, out outOfRange, out rangeBlocked, 1f);
        }


        // Remembers the hand to return to after the kick. It is not overwritten while already in
        // Special, so repeated kicks keep the first hand.
        if (activeHand != InventorySlot.Special)
        {
            oldActiveHand = activeHand;
        }

        inventory.Equip(inventory.pushKick, InventorySlot.Special);
        inventory.Synchronize(photonView);

        activeHand = InventorySlot.Special;
        // When the target is valid, active states are interrupted and the aim task is appended
        // after whatever remains in the queue.
        if (validTarget != null && !rangeBlocked && !outOfRange)
        {
            InterruptActiveStates(Action.Stop);
            taskQueue.Add(AimAction.CreateTask(validTarget));
        }
    }

    [PunRPC]
    public void StopPushKick()
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("StopPushKick", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        // The stop is queued as a task rather than applied directly, so it runs in queue order.
        taskQueue.Add(StopPushKickAction.CreateTask());
    }

    [PunRPC]
    public void SwitchAimTarget(int targetLimbMask)
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("SwitchAimTarget", PhotonTargets.MasterClient, targetLimbMask);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        // Refreshes the pending mask before it is checked. If a hand switch is pending, the
        // retarget goes to the end so it runs after the switch. Otherwise it is inserted at the
        // front and runs next.
        UpdateActionMask();
        if (IsActionPending(Action.Switch_Hands))
        {
            taskQueue.Add(SwitchAimTargetAction.CreateTask((Limb)targetLimbMask));
        }
        else
        {
            taskQueue.Insert(0, SwitchAimTargetAction.CreateTask((Limb)targetLimbMask));
        }
    }

    


    [PunRPC]
    public void ExitVehicle()
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("ExitVehicle", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        // Does nothing outside a vehicle. If no valid exit position is found, NoPath is sent and
        // the unit's states and queue are left untouched.
        if (currentVehicle != null)
        {
            Vector3 exitPos = Utilities.GetRandomVehicleExitPos(currentVehicle, this);
            if (exitPos.IsInvalid())
            {
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.NoPath);
                return;
            }

            InterruptActiveStates(Action.Exit_Vehicle);
            ClearTaskQueue(Action.Exit_Vehicle);
            taskQueue.Add(ExitVehicleAction.CreateTask(exitPos));
        }
    }

    [PunRPC]
    public void ToggleCarGun()
    {
        if (PhotonNetwork.isNonMasterClientInRoom)
        {
            photonView.RPC("ToggleCarGun", PhotonTargets.MasterClient);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        if (currentVehicle != null)
        {
            // Switching back uses oldActiveHand, or Hand1 when oldActiveHand is itself
            // VehicleItem. Switching in stores the current hand first, unless that hand is
            // Special.
            if (activeHand == InventorySlot.VehicleItem)
            {
                InterruptActiveStates(Action.Switch_Hands);
                ClearTaskQueue(Action.Switch_Hands);
                taskQueue.Add(SwitchHandsAction.CreateTask(oldActiveHand == InventorySlot.VehicleItem ? InventorySlot.Hand1 : oldActiveHand));
            }
            else
            {
                if (activeHand != InventorySlot.Special)
                {
                    oldActiveHand = activeHand;
                }
                InterruptActiveStates(Action.Switch_Hands);
                ClearTaskQueue(Action.Switch_Hands);
                taskQueue.Add(SwitchHandsAction.CreateTask(InventorySlot.VehicleItem));
            }
        }
    }

    #endregion Public Methods

    #region Bloody Stuff

    /// <summary>
    /// Adds up the distance moved since the last call. Each time it reaches
    /// randomBloodTrailDistance, a floor decal is placed and the threshold is re-rolled to between
    /// 1 and 3. The excess carries over: 2.3 travelled against a 2.0 threshold leaves 0.3 toward
    /// the next drop. Distance and lastPos change only when a drip prefab exists.
    /// </summary>
    void HandleBloodTrail()
    {
        var surface = shownEquipedArmor.GetActiveInstance().armorModelProperties.deathEffects;
        if (surface.dripEmitterPrefab != null)
        {
            distanceTraveled += Vector3.Distance(this.transform.position, lastPos);
            lastPos = this.transform.position;
            if (distanceTraveled >= randomBloodTrailDistance)
            {
                distanceTraveled -= randomBloodTrailDistance;
                randomBloodTrailDistance = 2 * UnityEngine.Random.Range(0.5f, 1.5f);
                float decalSize = surface.dripEmitterPrefab.floorDecalSize;
                // Scatters the decal up to 0.5 units on the horizontal plane, then snaps it to the
                // ground below.
                Vector2 offset = UnityEngine.Random.insideUnitCircle * .5f;
                Vector3 rayCastTransform = Utilities.RayCastGround(new Vector3(this.transform.position.x + offset.x, this.transform.position.y, this.transform.position.z + offset.y));
                decalManager.CreateStaticDecal(surface.dripEmitterPrefab.floorDecalNames, decalSize, 360, rayCastTransform, Vector3.down);
            }
        }
    }

    /// <summary>
    /// Places at most one decal per OneSecTimer tick until maxBloodPoolDecals is reached. The
    /// counter advances only when the armor has a drip prefab.
    /// </summary>
    void HandleBloodPool()
    {
        if (bloodPoolCounter < maxBloodPoolDecals)
        {
            if (OneSecTimer())
            {
                var armor = shownEquipedArmor.GetActiveInstance();
                if (armor != null &&
                    armor.armorModelProperties.deathEffects != null &&
                    armor.armorModelProperties.deathEffects.dripEmitterPrefab != null)
                {
                    bloodPoolCounter++;
                    float decalSize = armor.armorModelProperties.deathEffects.dripEmitterPrefab.floorDecalSize;
                    // The scatter radius grows with the count. With a maximum of 10, the third
                    // decal lands up to 0.5 * 3 / 10 = 0.15 units from the torso.
                    Vector2 offset = UnityEngine.Random.insideUnitCircle * .5f * ((float)bloodPoolCounter / maxBloodPoolDecals);
                    Vector3 pos = GetLimbBone(Limb.torso).position;
                    Vector3 rayCastTransform = Utilities.RayCastGround(new Vector3(pos.x + offset.x, pos.y, pos.z + offset.y));
                    decalManager.CreateStaticDecal(armor.armorModelProperties.deathEffects.dripEmitterPrefab.floorDecalNames, decalSize, 360, rayCastTransform, Vector3.down);
                }
            }
        }
    }

    #endregion Bloody Stuff

    #region Indicators

    void UpdateSneakIndicator()
    {
        float detectSizeMod = 1.0f;
        // Uses the normal colour when the unit is dead, when there is no GameManager, or when
        // sneaking is allowed, and orange otherwise.
        if (!IsAlive() || GameManager.GetInstance() == null || GameManager.GetInstance().gameMechanics.CanSneak(this))
        {
            sneakIndicator.GetComponent<Renderer>().material.color = sneakIndicatorNormalColor;
        }
        else
        {
            sneakIndicator.GetComponent<Renderer>().material.color = AbstractGUIScreen.orange;
        }

        // A piecewise map of percentDetected to a size multiplier: 0 gives 1.5, 50 gives 1.0 and
        // 100 gives 0. So 25 gives 1.25 and 75 gives 0.5. InverseLerp clamps, so values outside 0
        // to 100 keep the end sizes.
        if (percentDetected < 50)
        {
            detectSizeMod = Mathf.Lerp(1.5f, 1.0f, Mathf.InverseLerp(0, 50, percentDetected));
        }
        else
        {
            detectSizeMod = Mathf.Lerp(1.0f, 0.0f, Mathf.InverseLerp(50, 100, percentDetected));
        }
        // Eases 30% of the way toward the target scale on each call instead of jumping, with the
        // main indicator's scale as the base.
        sneakIndicator.transform.localScale = Vector3.Lerp(sneakIndicator.transform.localScale, indicator.transform.localScale * detectSizeMod, 0.3f);
    }

    void UpdateHeightLevelIndicator()
    {
        // Billboards the indicator so it faces the iso camera.
        heightLevelIndicator.transform.rotation = IsoCameraMovement.GetInstance().isoCamera.transform.rotation;

        bool showAbove = false;
        bool showBelow = false;
        if (GUIManager.GetInstance().gameGUI.selectedUnit != null)
        {
            // Ragdolled units use the torso bone's height, because the root transform may not
            // follow the body.
            float unitHeight = isRagdoll ? GetLimbBone(Limb.torso).transform.position.y : transform.position.y;
            float selectedHeight = GUIManager.GetInstance().gameGUI.selectedUnit.transform.position.y;

            // The indicator shows only when the height gap to the selected unit exceeds 2 units.
            // At most one of the two flags can be true.
            if (unitHeight > selectedHeight + 2f)
                showAbove = true;
            if (unitHeight < selectedHeight - 2f)
                showBelow = true;
        }

        Texture2D indicatorTexture = null;
        if (showAbove) indicatorTexture = aboveIndicator;
        if (showBelow) indicatorTexture = belowIndicator;
        // The indicator is hidden in a vehicle, with no selected unit, or when the heights are
        // within 2 units.
        if ((showAbove || showBelow) && currentVehicle == null)
        {
            heightLevelIndicatorRenderer.enabled = true;
            heightLevelIndicatorRenderer.material.mainTexture = indicatorTexture;
        }
        else
        {
            heightLevelIndicatorRenderer.enabled = false;
        }
    }

    public void UpdateSelection()
    {
        // Dead units with no incapacitation time left get every indicator deactivated and keep
        // their texture.
        if (!IsAlive() && incapacitationTimer <= 0)
        {
            indicator.SetActive(false);
            minimapIndicator.SetActive(false);
            sneakIndicator.SetActive(false);
            heightLevelIndicator.SetActive(false);
            return;
        }

        // The selected texture needs both selection and ownership by the local player.
        indicator.GetComponent<Renderer>().material.mainTexture = (isSelected && IsOwnedBy(PhotonNetwork.player) ? selectedUnitIndicator : unselectedUnitIndicator);
    }

    #endregion Indicators
    #region Misc

    /// <summary>
    /// The collider is enabled only outside a vehicle. Its shape is copied from the armor model's
    /// data for the stance, and any other stance keeps the previous shape.
    /// </summary>
    public void UpdateCapsuleCollider()
    {
        capsule.enabled = (currentVehicle == null);
        if (currentStance == Stance.Stand)
        {
            var data = shownEquipedArmor.GetActiveInstance().armorModelProperties.charColliderStandData;
            capsule.radius = data.radius;
            capsule.height = data.height;
            capsule.center = data.centerOffset;
            capsule.direction = data.direction;
        }
        else if (currentStance == Stance.Crouch)
        {
            var data = shownEquipedArmor.GetActiveInstance().armorModelProperties.charColliderCrouchData;
            capsule.radius = data.radius;
            capsule.height = data.height;
            capsule.center = data.centerOffset;
            capsule.direction = data.direction;
        }
    }

    public override PhotonPlayer GetOwner()
    {
        return ownerPlayer;
    }

    public override int GetOwnerPlayerID()
    {
        return ownerPlayerID;
    }

    public void SetSelection(bool selected)
    {
        isSelected = selected;
        UpdateSelection();
        // A targetEntity of 0 means no target. Otherwise the target's indicator follows this
        // unit's selection state.
        if (targetEntity != 0)
        {
            Utilities.FindEntityById(targetEntity).SetTargetIndicator(isSelected);
        }
    }

    public CharacterData GetCharacterData()
    {
        return charInfo;
    }

    public override float GetAttackSpeed(Skill skill)
    {
        return charInfo.GetAttackSpeed(skill);
    }

    public override Stance GetCurrentStance()
    {
        return currentStance;
    }

    public Behavior GetCurrentBehavior()
    {
        return currentBehavior;
    }

    public int GetCurrentHitChanceThreshold()
    {
        return activeWeaponController.hitChanceThreshold;
    }

    /// <summary>
    /// Returns 0 until initialised is set, instead of reading charInfo status.
    /// </summary>
    public override float GetCurrentHP()
    {
        if (initialised)
        {
            return charInfo.status.currentHealth;
        }
        return 0;
    }

    public override float GetMaxHP()
    {
        return charInfo.GetCurrentProperties().maxHP;
    }

    public override void Heal(float healedHP)
    {
        // Only the upper bound is capped. 80 + 50 with a max of 100 gives 100, and a negative
        // amount lowers health with no floor.
        charInfo.status.currentHealth = Mathf.Clamp(charInfo.status.currentHealth + healedHP, float.NegativeInfinity, GetMaxHP());
    }

    /// <summary>
    /// Also toggles every gib renderer, inactive children included. Indicators follow visibility
    /// only outside a vehicle and while the unit is alive or incapacitated; otherwise all are
    /// deactivated.
    /// </summary>
    protected override void SetRendererVisiblility(bool visible)
    {
        foreach (Renderer renderer in GetFadingRenderers())
        {
            renderer.enabled = visible;
        }

        if (gibs != null)
        {
            Renderer[] renderers = gibs.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in renderers)
            {
                rend.enabled = visible;
            }
        }

        if (currentVehicle == null && (IsAlive() || incapacitationTimer>0))
        {
            indicator.SetActive(visible);
            minimapIndicator.SetActive(visible);
            // The sneak indicator also needs the unit to be sneaking and owned locally. The target
            // indicator needs isTargeted.
            sneakIndicator.SetActive(visible && sneaking && IsOwnedBy(PhotonNetwork.player));
            targetIndicator.SetActive(isTargeted && visible);
            heightLevelIndicator.SetActive(visible);
        }
        else
        {
            indicator.SetActive(false);
            minimapIndicator.SetActive(false);
            sneakIndicator.SetActive(false);
            targetIndicator.SetActive(false);
            heightLevelIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Returns an empty array when no armor instance is shown, so callers can iterate without a
    /// null check.
    /// </summary>
    protected override Renderer[] GetFadingRenderers()
    {
        if (shownEquipedArmor != null && shownEquipedArmor.GetActiveInstance() != null)
        {
            return shownEquipedArmor.GetActiveInstance().GetComponentsInChildren<Renderer>();
        }
        return new Renderer[0];
    }

    /// <summary>
    /// Edits sharedMaterials, so shader and property changes land on the material assets shared by
    /// every renderer that uses them, not on per-renderer copies. Fading swaps unitShader for
    /// fadeShader and unfading swaps it back. Other shaders are left as they are.
    /// </summary>
    public override void SetFadeShader(bool fade, float alpha, float ghostStrength)
    {
        Renderer[] renderers = GetFadingRenderers();
        foreach (Renderer renderer in renderers)
        {
            if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
            {
                Material[] mats = renderer.sharedMaterials;
                for (int j = 0; j < mats.Length; ++j)
                {
                    if (mats[j] != null)
                    {
                        if (fade)
                        {
                            if (mats[j].shader == unitShader)
                            {
                                mats[j].shader = fadeShader;
                            }

                            // Rim colour priority while faded: sneaking, then ghost (heard but not
                            // seen), then normal. The unfaded branch below has no sneak case.
                            if (mats[j].HasProperty("_RimColor"))
                            {
                                if (sneaking)
                                {
                                    mats[j].SetColor("_RimColor", sneakRimColor);
                                }
                                else if (!isSeen && isHeard)
                                {
                                    mats[j].SetColor("_RimColor", ghostRimColor);
                                }
                                else
                                {
                                    mats[j].SetColor("_RimColor", normalRimColor);
                                }
                            }

                            // Properties are written only when the shader declares them, so
                            // materials without opacity or ghost support are skipped.
                            if (mats[j].HasProperty("_Opacity"))
                            {
                                mats[j].SetFloat("_Opacity", alpha);
                            }

                            if (mats[j].HasProperty("_GhostStrength"))
                            {
                                mats[j].SetFloat("_GhostStrength", ghostStrength);
                            }
                        }
                        else
                        {
                            if (mats[j].shader == fadeShader)
                            {
                                mats[j].shader = unitShader;
                            }

                            if (mats[j].HasProperty("_RimColor"))
                            {
                                if (!isSeen && isHeard)
                                {
                                    mats[j].SetColor("_RimColor", ghostRimColor);
                                }
                                else
                                {
                                    mats[j].SetColor("_RimColor", normalRimColor);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Unit decals are hidden while faded and shown again when unfaded.
        Transform unitDecals = transform.Find("UnitDecals");
        if (unitDecals != null)
        {
            Renderer[] decalRenderers = unitDecals.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in decalRenderers)
            {
                renderer.enabled = !fade;
            }
        }

        // The sneak indicator is touched only for living units and shows while faded for the local
        // owner.
        if (IsAlive())
        {
            sneakIndicator.SetActive(fade && IsOwnedBy(PhotonNetwork.player));
        }

        // The indicator's colour and size are refreshed only while faded.
        if (fade)
        {
            UpdateSneakIndicator();
        }
    }

    /// <summary>
    /// Stores the highlight and sets rim colours by priority: explicit highlight, then sneaking,
    /// then ghost, then normal. Renderers tagged "Not Fading" are skipped.
    /// </summary>
    public override void SetHightlight(Color? highlightColor)
    {
        this.highlightColor = highlightColor;
        Renderer[] renderers = GetFadingRenderers();
        foreach (Renderer renderer in renderers)
        {
            if (renderer.tag == "Not Fading") continue;
            if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
            {
                Material[] mats = renderer.sharedMaterials;
                for (int j = 0; j < mats.Length; ++j)
                {
                    if (mats[j].HasProperty("_RimColor"))
                    {
                        if (highlightColor != null)
                        {
                            mats[j].SetColor("_RimColor", highlightColor.Value);
                        }
                        else if (sneaking)
                        {
                            mats[j].SetColor("_RimColor", sneakRimColor);
                        }
                        else if (!isSeen && isHeard)
                        {
                            mats[j].SetColor("_RimColor", ghostRimColor);
                        }
                        else
                        {
                            mats[j].SetColor("_RimColor", normalRimColor);
                        }
                    }
                }
            }
        }
    }

    public void DamageFlash()
    {
        StartCoroutine(FlashRoutine());
    }

    /// <summary>
    /// Sets a yellow rim, waits FADE_IN_TIME, then passes normalRimColor as an explicit highlight.
    /// Afterward highlightColor holds that colour rather than null.
    /// </summary>
    public IEnumerator FlashRoutine()
    {
        SetHightlight(Color.yellow);
        yield return new WaitForSeconds(FADE_IN_TIME);
        SetHightlight(normalRimColor);
    }

    public void EquipItemImpl(InventorySlot slot, int itemID, bool ignoreInventory, bool showItem, bool showArmor)
    {
        Item item = Utilities.FindItemById(itemID);
        // On the master, unless ignoreInventory is set, the item is equipped and replaced by what
        // Equip returns.
        if (PhotonNetwork.isMasterClient && !ignoreInventory) item = inventory.Equip(item, slot);
        // Showing the active hand takes precedence. The armor branch runs only when that condition
        // fails, showArmor is set and the unit is outside a vehicle, and non-armor items send view
        // ID 0 to clear the shown armor.
        if (activeHand == slot && showItem)
        {
            photonView.RPC("ShowEquipedItem", PhotonTargets.All, inventory.GetEquipedItem(slot).photonView.viewID);
        }
        else if (slot == InventorySlot.Armor && showArmor && currentVehicle == null)
        {
            if (item != null && item.itemData.itemType == ItemType.Armor)
            {
                photonView.RPC("ShowEquipedArmor", PhotonTargets.All, item.photonView.viewID);
            }
            else
            {
                photonView.RPC("ShowEquipedArmor", PhotonTargets.All, 0);
            }
        }
    }

    /// <summary>
    /// A vehicle's movement takes priority, then whether the ragdoll is awake. Otherwise the unit
    /// counts as moving while a move, stance or ladder action is active or an off-mesh lerp target
    /// is set.
    /// </summary>
    public override bool IsMoving()
    {
        if (currentVehicle != null)
        {
            return currentVehicle.IsMoving();
        }
        else if (isRagdoll)
        {
            return !ragdollSleeping;
        }
        else
        {
            return IsActionActive(Action.Move) || IsActionActive(Action.Change_Stance) || IsActionActive(Action.ClimbLadder) || !offmeshLerpTarget.IsInvalid();
        }
    }

    public override bool IsAttacking()
    {
        return IsActionActive(Action.Aim) || IsActionActive(Action.Attack);
    }

    public bool IsAttackPending()
    {
        return IsActionPending(Action.Aim) || IsActionPending(Action.Attack);
    }

    /// <summary>
    /// Action values index bits of the 64-bit mask. An action with value 3 tests 1L &lt;&lt; 3 = 8.
    /// </summary>
    public bool IsActionActive(Action action)
    {
        return (activeActionMask & (1L << (int)action)) > 0L;
    }

    public bool IsActionPending(Action action)
    {
        return (pendingActionMask & (1L << (int)action)) > 0L;
    }

    #endregion Misc

    #region Sound

    public void PlayFootStepSound()
    {
        // Skipped when the unit is not visible, and throttled to one step per 0.2 seconds.
        if (!IsVisible())
        {
            return;
        }
        if (Time.time - lastFootstepTime > 0.2f)
        {
            lastFootstepTime = Time.time;
            // Called to refresh lastGroundHit. The returned position is not used.
            RayCastGround(transform.position);
            RaycastHit hit = lastGroundHit;
            // Surface lookup order: the hit tile's TileMetadata, then terrain data at the hit
            // point, then Gravel as the default.
            SurfaceType surface = SurfaceType.Gravel;
            TileMetadata tileMetadata = null;
            if (hit.transform != null)
            {
                GameObject go = hit.transform.gameObject;
                tileMetadata = OcclusionData.GetRoot(go).GetComponent<TileMetadata>();
            }
            TerrainSurface terrainSurface = TerrainSurface.GetInstance();
            if (tileMetadata != null) // check this first as in some terrains these is also terrain data
            {
                surface = tileMetadata.surfaceType;
            }
            else if (terrainSurface != null)
            {
                surface = terrainSurface.GetSurfaceTypeAtLocation(hit.point);
            }
            AudioClip footstepClip = shownEquipedArmor.GetActiveInstance().armorModelProperties.armorEffects.armor_Sounds.GetFootstepForMaterial(surface);

            // ok to be null clip, only play if have clip
            if (footstepClip != null)
            {
                // Random.Range with ints excludes the maximum, so pitch falls between 0.90 and
                // 1.09.
                footstepAudioSource.pitch = UnityEngine.Random.Range(90, 110) / 100f;
                footstepAudioSource.PlayOneShot(footstepClip);
            }
        }
    }

    #endregion Sound

    #region Raycast

    /// <summary>
    /// Casts from one unit above src along -up for 2.5 units against the environment and minimap
    /// layers, writing into a shared buffer without allocating. Minimap hits over transparent
    /// terrain are skipped. The nearest remaining hit sets lastGroundHit and the returned y. With
    /// no hit, src comes back unchanged and lastGroundHit keeps its old value.
    /// </summary>
    public Vector3 RayCastGround(Vector3 src)
    {
        Vector3 raycastPos = src + transform.up;
        Ray r = new Ray(raycastPos, -transform.up);
        int hits = Physics.RaycastNonAlloc(r, Utilities.rayCastHitBuffer, 2.5f, (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent")) | (1 << LayerMask.NameToLayer("MiniMap")));

        // closest raycast hit y wins
        RaycastHit hit; int num = 0; float near = float.MaxValue;
        Vector3 returnTransform = src;

        for (int i = 0; i < hits; ++i)
        {
            // if hit this then check if its actually on bridge or transparent section of map; disregards this hit;
            if (Utilities.rayCastHitBuffer[i].collider.gameObject.layer == LayerMask.NameToLayer("MiniMap") &&
                TerrainSurface.GetInstance() != null &&
                TerrainSurface.GetInstance().IsTransparentAt(Utilities.rayCastHitBuffer[i].point)
                ) continue;

            num++;
            // Squared distance is enough to find the nearest hit. With world-up orientation, src
            // at y 0 and a floor at -0.5 gives a start at y 1, a distance of 1.5, and a return of
            // y -0.5.
            float dist = (raycastPos - Utilities.rayCastHitBuffer[i].point).sqrMagnitude;
            if (dist < near)
            {
                near = dist;
                hit = Utilities.rayCastHitBuffer[i];
                lastGroundHit = hit;
                returnTransform.y = hit.point.y;
            }
        }
        return returnTransform;
    }

    #endregion Raycast

    #region Collision & Ragdoll

    /// <summary>
    /// With no path corners, it returns a point one unit toward targetPoint, then targetPoint
    /// itself.
    /// </summary>
    public List<Vector3> GetDisplayedPath()
    {
        List<Vector3> pathLocations = new List<Vector3>();
        if (pathBuffer.corners.Length == 0)
        {
            pathLocations.Add(this.transform.position + (targetPoint - this.transform.position).normalized);
            pathLocations.Add(targetPoint);
        }
        else
        {
            // The start is pushed toward the current waypoint by the capsule radius, or less when
            // the waypoint is closer. The final point is pulled back toward the one before it by
            // the same offset, so the arrow stops short at both ends.
            float arrowOffset = Mathf.Min(capsule.radius, Vector3.Distance(pathBuffer.corners[currentWaypointIndex], this.transform.position));
            pathLocations.Add(this.transform.position + (pathBuffer.corners[currentWaypointIndex] - this.transform.position).normalized * arrowOffset);
            Vector3 lastPoint = Utilities.INVALID_POSITON;
            for (int i = currentWaypointIndex; i < pathBuffer.corners.Length; ++i)
            {
                // Skips consecutive duplicate corners. lastPoint starts invalid, so the first
                // corner is always added.
                if (lastPoint != pathBuffer.corners[i])
                {
                    pathLocations.Add(pathBuffer.corners[i]);
                }
                lastPoint = pathBuffer.corners[i];
            }
            pathLocations[pathLocations.Count - 1] = (pathLocations[pathLocations.Count - 1] + (pathLocations[pathLocations.Count - 2] - pathLocations[pathLocations.Count - 1]).normalized * arrowOffset);
        }
        return pathLocations;
    }

    [PunRPC]
    public void EnableRagDoll(Vector3 force, int limbInt)
    {
        // Ignored until initialised, and does nothing when the unit is already ragdolled.
        if (!initialised)
            return;
        Limb limb = (Limb)limbInt;

        if (!isRagdoll)
        {
            ragdollTimer = 0;
            capsule.enabled = false;
            // Records the height and time where the fall starts, for later fall-damage checks.
            lastFalldamageCollisionHeight = transform.position.y;
            lastFalldamageCollisionTime = Time.time;
            isRagdoll = true;
            ragdollSleeping = false;
            ragdollHelper.ragdolled = true;

            // Sets up synchronization for the root transform and eleven limb bones.
            InitSynchronization(
                this.transform,
                GetLimbBone(Limb.groin),
                GetLimbBone(Limb.torso),
                GetLimbBone(Limb.head),
                GetLimbBone(Limb.leftArm),
                GetLimbBone(Limb.leftHand),
                GetLimbBone(Limb.rightArm),
                GetLimbBone(Limb.rightHand),
                GetLimbBone(Limb.leftLeg),
                GetLimbBone(Limb.leftFoot),
                GetLimbBone(Limb.rightLeg),
                GetLimbBone(Limb.rightFoot)
                );

            visibility_source = shownEquipedArmor.GetActiveInstance().visibility_source;

            shownEquipedArmor.GetActiveInstance().GetComponent<Animator>().enabled = false;
            ragdollHelper.ReBuildRagdoll(PhotonNetwork.isMasterClient);//RebuildRagdoll sets the velocity of all rigidbodies to zero.

            if (shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null)
            {
                foreach (var col in shownEquipedItem.GetActiveInstance().GetComponents<Collider>())
                {
                    col.enabled = true;
                }
            }
            // Living units take half the force, so 1000 becomes 500.
            if (IsAlive())
                force = force / 2.0f;
            // Forces are applied only on the master client.
            if(PhotonNetwork.isMasterClient)
            {
                // The hit limb gets 15% of the force. Its parent gets the full force twice: once
                // at its centre and once at the hit limb's position, which adds torque.
                Transform hitLimbTransform = GetLimbBone(limb);
                Transform parentLimbTransform = GetLimbBone(GetParentLimb(limb));

                if (parentLimbTransform != null)
                {
                    // this gives us something that looks like hit reaction
                    hitLimbTransform.GetComponent<Rigidbody>().AddForce(force * 0.15f);
                    parentLimbTransform.GetComponent<Rigidbody>().AddForce(force);
                    parentLimbTransform.GetComponent<Rigidbody>().AddForceAtPosition(force, hitLimbTransform.position);
                }
                else
                {
                    // ok fallback to force the placement limb
                    hitLimbTransform.GetComponent<Rigidbody>().AddForce(force);
                }

                // actually after some experimental laboring amplifier of 1 seems to be more consistent with our bullet impacts than 10-20.;
                foreach (Limb bone in Utilities.GetEnumValues<Limb>())
                {
                    // Every other existing bone also receives the full force.
                    Transform t = GetLimbBone(bone);
                    if (t != null && t != hitLimbTransform && t!= parentLimbTransform)
                        t.GetComponent<Rigidbody>().AddForce(force * 1.0f);
                }
            }
            // set internal dead layer
            Utilities.SetLayerRecursively(shownEquipedArmor.GetActiveInstance().gameObject, LayerMask.NameToLayer("DeadPlayer"));  

            // set terrain collision for ragdoll if close to terrain - usually in steep hills - can fall through
            HandleTerrainCollision();
        }
    } 

        #endregion Collision & Ragdoll
}
