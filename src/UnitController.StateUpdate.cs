/*
 * Drives a unit's per-frame life: Update advances three coarse timers, gates on the game state,
 * does cosmetic work on every client, and on the master client runs status ticks, AI and the
 * action state machine in UpdateState. UpdateState moves tasks from taskQueue into activeActions,
 * processes them, and rebuilds the action and status bitmasks. StreamSerializeSubclass sends those
 * bitmasks to other clients, so they learn what the unit is doing without the lists themselves.
 * Health, limb recovery and load penalties are ticked on the master and pushed with SynchCharData.
 * The file also answers reach queries, and ShowEquipedArmor rebuilds the visible body and rewires
 * animator, ragdoll and mount points to the new instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public partial class UnitController : DestructibleEntity
{
    /// <summary>
    /// Seconds a ragdoll must accumulate in ragdollTimer before FreezeRagdoll starts testing torso
    /// velocity to put it to sleep.
    /// </summary>
    const float SLEEP_CHECK_DURATION = 5;

    /// <summary>
    /// Returns the unit to its starting state; clearing initialised first makes Update,
    /// FreezeRagdoll and the ShowEquiped RPCs return early until the unit is set up again.
    /// </summary>
    public override void CleanUpEntity()
    {
        base.CleanUpEntity();
        initialised = false;

        // Only queued tasks whose action agrees to be cancelled for Stop are removed; the active
        // action list is then emptied directly.
        ClearTaskQueue(Action.Stop);
        activeActions.Clear();

        if (decalManager != null)
        {
            decalManager.CleanAllUnitDecals(this);
        }

        // The shown item references are dropped only together with the armor instance, since the
        // armor is what the items hang from.
        if (shownEquipedArmor != null)
        {
            shownEquipedArmor.DestroyInstance();
            shownEquipedArmor = null;
            shownEquipedItem = null;
            shownInactiveItem = null;
        }

        // ShowEquipedArmor points rootBone into the armor's skeleton, so it is pointed back at the
        // unit itself, and synchronization is restarted on that single transform.
        rootBone = this.transform;
        visibility_source = new Transform[] { unitVisSrc };
        inventory.Reset();
        InitSynchronization(new Transform[] { this.transform });

        // Runtime changes such as health, effects and gained experience live on charInfo, so a
        // fresh clone of originalCharData discards them without touching the original.
        charInfo = (CharacterData)originalCharData.Clone();

        capsule.enabled = true;

        // Puts physics back into the animated, non-ragdoll state: kinematic body, no
        // interpolation, ragdoll flags cleared.
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
        isRagdoll = false;
        ragdollHelper.state = RagdollHelper.RagdollState.animated;
        ragdollHelper.ragdolled = false;
        bloodPoolCounter = 0;

        activeActions.Clear();

        gibbedLimbs = Limb.none;

        alwaysVisible = false;

        namedAIBehavior = originalAIBehavior;
        AIBehavior.Reset();

        // Leaving a vehicle is done here by clearing the parent and the reference.
        if (currentVehicle != null)
        {
            transform.parent = null;
            currentVehicle = null;
        }

        GameManager.GetInstance().deadBodies.Remove(this);

        ragdollHelper.ResetIndicatorPos();

        isSelected = false;
        UpdateSelection();

        // targetEntity is cleared directly rather than through SetTarget, so no target indicator
        // is toggled here.
        lastFFPos = Utilities.INVALID_POSITON;
        lastFFEntityID = 0;

        targetEntity = 0;
    }

    /// <summary>
    /// Per-frame entry point; the order matters because the timer predicates read the counters
    /// before they are wrapped at the end.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (initialised == false)
        {
            return;
        }

        if (GameManager.GetInstance() == null) { return; }

        // Update timers
        counter1s += Time.deltaTime;
        counterhalfs += Time.deltaTime;
        countertenths += Time.deltaTime;

        if (GameManager.GetInstance() != null)
        {
            // Only the Running and RoundOver states go further, and never while the spawning
            // routine is busy.
            if ((GameManager.GetInstance().currentState != GameState.Running && GameManager.GetInstance().currentState != GameState.RoundOver) || GameManager.GetInstance().spawningRoutinebusy)
            {
                return;
            }
        }

        // Detection of sneaking units runs only on the master client and not while editing the
        // map.
        if (sneaking && !GUIManager.isEditingMap && PhotonNetwork.isMasterClient && GameManager.GetInstance() != null)
        {
            GameManager.GetInstance().gameMechanics.DoSneakDetectionCheck(this);
        }

        // Update reclaimables no more often than once per half second, possibly even less frequent
        if (HalfSecTimer())
		{
            HandleRecalaimables();
		}

        if (IsAlive())
        {
            // The blood trail starts below 30% of max HP, e.g. 25 of 100 gives 0.25.
            if ((charInfo.status.currentHealth / charInfo.GetCurrentProperties().maxHP) < 0.3f)
            {
                HandleBloodTrail();
            }
        }
        else
        {
            HandleBloodPool();
        }

        // Runs every frame for all clients, since each client simulates its own ragdoll.
        FreezeRagdoll();

        // While ragdolled, the torso bone is used as the position because the body moves away from
        // the unit's transform.
        if (TenthSecTimer() && currentVehicle == null && IsMoving())
        {
            roofPoppingManager.UpdateMovingEntity(this, isRagdoll? GetLimbBone(Limb.torso).position : transform.position);
        }

        if (sneaking)
        {
            UpdateSneakIndicator();
        }

        if (TenthSecTimer() && IsVisible())
        {
            UpdateHeightLevelIndicator();
        }

        if (incapacitationUIInstance != null)
        {
            incapacitationUIInstance.transform.position = GetLimbBone(Limb.torso).position;
            // InverseLerp clamps to 0..1: a timer of 30 fills half the bar, and HP of -20 on the
            // -50..0 range gives a revive fill of 0.6.
            incapacitationFillUI.fillAmount = Mathf.InverseLerp(0, 60, incapacitationTimer);
            incapacitationReviveFillUI.fillAmount = Mathf.InverseLerp(-50, 0, GetCurrentHP());
        }

        // Everything below runs only on the master; a dead unit with no incapacitation time left
        // gets no status, AI or action updates.
        if (PhotonNetwork.isMasterClient)
        {
            if (!IsAlive() && incapacitationTimer <= 0) { return; }

            HandleReturnToNavMesh();

            if (TenthSecTimer())
            {
                UpdateCharacterStatus();
            }

            // Checked again because UpdateCharacterStatus can apply damage or knock the unit down.
            if (!IsAlive() && incapacitationTimer <= 0) { return; }

            if (enableAI)
            {
                // AI runs once a second normally, and every half second while Aim or Attack is
                // active or queued.
                if (OneSecTimer() || (HalfSecTimer() && (IsActionActive(Action.Aim) || IsActionActive(Action.Attack) || IsActionPending(Action.Aim) || IsActionPending(Action.Attack))))
                   AIBehavior.ProcessAIBehavior(this);
            }

            UpdateState();
        }

        // Wrapping with modulo keeps the leftover fraction, so the next tick comes early instead
        // of drifting; since this runs after all checks, every predicate call in one frame gives
        // the same answer.
        if (counter1s > 1.0f)
        {
            counter1s = counter1s % 1.0f;
        }

        if (counterhalfs > 0.5f)
        {
            counterhalfs = counterhalfs % 0.5f;
        }

        if (countertenths > FADE_IN_TIME)
        {
            countertenths = countertenths % FADE_IN_TIME;
        }
    }

	/// <summary>
	/// ragdollTimer only counts up here and is not reset, so after SLEEP_CHECK_DURATION the
	/// velocity test runs every frame until it passes; once ragdollSleeping is set this method does
	/// nothing more.
	/// </summary>
	private void FreezeRagdoll()
    {
        // Freeze ragdoll physics when the ragdoll has stopped moving for several seconds
        if (initialised && isRagdoll && !ragdollSleeping)
        {
            if (ragdollTimer > SLEEP_CHECK_DURATION)
            {
                if (GetLimbBone(Limb.torso).GetComponent<Rigidbody>().velocity.magnitude < FADE_IN_TIME)
                {
                    ragdollSleeping = true;
                    // The search includes inactive children. Dead bodies are also made kinematic
                    // and fully frozen, while incapacitated ones only sleep and can still be
                    // woken.
                    Rigidbody[] rigidbodies = rootBone.GetComponentsInChildren<Rigidbody>(true);
                    foreach (Rigidbody rb in rigidbodies)
                    {
                        rb.Sleep();
                        if (!IsAlive())
                        {
                            rb.isKinematic = true;
                            rb.constraints = RigidbodyConstraints.FreezeAll;
                        }
                    }
                    // Conversion to a static body happens only once the unit is dead and no
                    // incapacitation time remains.
                    if (!IsAlive() && incapacitationTimer <= 0)
                    {
                        ragdollHelper.ConvertStatic();
                    }

                    // Move the body to layer "Item"
                    Utilities.SetLayerRecursively(shownEquipedArmor.GetActiveInstance().gameObject, LayerMask.NameToLayer("Item"));
                }
            }
            else
            {
                ragdollTimer += Time.deltaTime;
            }
        }
    }

	/// <summary>
	/// True from the frame the counter passes one second until Update wraps it at its end, so
	/// callers in that frame all see the same tick.
	/// </summary>
	public bool OneSecTimer()
    {
        if (counter1s > 1) // Less precise but less CPU intensive
        {
            return true;
        }
        return false;
    }

    public bool HalfSecTimer()
    {
        if (counterhalfs > 0.5f) // Less precise but less CPU intensive
        {
            return true;
        }
        return false;
    }

    public bool TenthSecTimer()
    {
        if (countertenths > FADE_IN_TIME) // Less precise but less CPU intensive
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Write and read must go through the same fields in the same order; the XP field exists only
    /// when enableXP is not OFF, so both ends need the same server setting or the stream shifts.
    /// The locals copy the fields so one Serialize(ref) call works in both directions.
    /// </summary>
    protected override void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
    {
        short activeHand = (short)this.activeHand;
        short currentBehavior = (short)this.currentBehavior;
        short currentStance = (short)this.currentStance;
        // Health and percentDetected are rounded before sending, so remote copies only see whole
        // numbers.
        float currenthealth = Mathf.Round(charInfo.status.currentHealth);
        float percentDetected = Mathf.Round(this.percentDetected);
        int lastUsedSkill = (int)this.lastUsedSkill;

        if (stream.isWriting)
        {
            stream.Serialize(ref currenthealth);
            stream.Serialize(ref activeHand);
            stream.Serialize(ref currentBehavior);
            stream.Serialize(ref currentStance);
            // The masks go through SendNext and come back as objects that are cast to long on the
            // reading side.
            stream.SendNext(this.activeActionMask);
            stream.SendNext(this.pendingActionMask);
            stream.Serialize(ref this.statusMask);
            stream.Serialize(ref percentDetected);
            stream.Serialize(ref this.targetEntity);
            stream.Serialize(ref lastUsedSkill);
            stream.Serialize(ref this.incapacitationTimer);

            // server needs some info for XP reward
            if (GameManager.GetInstance().serverConfig.enableXP != ServerConfig.XPSetting.OFF)
            {
                stream.Serialize(ref this.charInfo.gainedExperience);
            }

        }
        else if (stream.isReading)
        {
            stream.Serialize(ref currenthealth);
            // The damage flash is shown only to the owning player, and only when the received
            // health is lower than the local value.
            if (currenthealth < charInfo.status.currentHealth && IsOwnedBy(PhotonNetwork.player))
            {
                // local player UI indicates taken damage
                GUIManager.GetInstance().gameGUI.UnitTookDamage(this);
            }
            charInfo.status.currentHealth = currenthealth;
            stream.Serialize(ref activeHand);
            stream.Serialize(ref currentBehavior);
            stream.Serialize(ref currentStance);
            this.activeActionMask = (long)stream.ReceiveNext();
            this.pendingActionMask = (long)stream.ReceiveNext();
            stream.Serialize(ref this.statusMask);
            stream.Serialize(ref this.percentDetected);
            // The target is read into a temporary and applied through SetTarget so the owner's
            // target indicators are switched before the field changes.
            int serverSetTarget = 0;
            stream.Serialize(ref serverSetTarget);
            SetTarget(serverSetTarget);
            stream.Serialize(ref lastUsedSkill);
            this.lastUsedSkill = (Skill)lastUsedSkill;
            stream.Serialize(ref this.incapacitationTimer);

            // server needs some info for XP reward
            if (GameManager.GetInstance().serverConfig.enableXP != ServerConfig.XPSetting.OFF)
            {
                stream.Serialize(ref this.charInfo.gainedExperience);
            }

            // Enums travel as shorts and are cast back only after every value has been read.
            this.currentBehavior = (Behavior)currentBehavior;
            this.currentStance = (Stance)currentStance;
            this.activeHand = (InventorySlot)activeHand;
        }
    }

    /// <summary>
    /// Update Charracter status.
    /// Anything that affects the charactes status (eg. bleeding, headaches, hunger, etc.
    ///  gets updated by this function.
    /// Must run Server-side to sync properly
    /// </summary>
    private void UpdateCharacterStatus()
    {
        // Server-only routines:

        bool syncNeeded = false;
        if (charInfo.UpdateEffects())
        {
            syncNeeded = true;
        }

        // Auto-healing/bleeding
        float newDamage = 0;

        // Only heal if regenHP is positive

        newDamage += Mathf.Max(0, charInfo.GetCurrentProperties().regenHPRate) / 60.0f; // Convert from health/minute to health/second

        // While incapacitated the base regeneration is taken back out and only the rate from the
        // summed effects counts; tempEffectSum is a reused buffer, and tiny float residues below
        // 0.001 are snapped to zero.
        if (incapacitationTimer > 0)
        {
            newDamage -= Mathf.Max(0, charInfo.GetCurrentProperties().regenHPRate) / 60.0f;
            charInfo.CalculateEffectSum(tempEffectSum);
            newDamage += Mathf.Max(0, tempEffectSum.regenHPRate) / 60.0f;

            if (Mathf.Abs(newDamage) < 0.001f) { newDamage = 0; }
        }

        if (newDamage > 0)
        {
            // The per-second rate is scaled by FADE_IN_TIME, the tenth-second tick period, to get
            // the amount for one tick, then capped at maxHP.
            charInfo.status.currentHealth += newDamage * FADE_IN_TIME; // here we are taking several individual calls together

            // Clamp back down to MaxHP
            if (charInfo.status.currentHealth > charInfo.GetCurrentProperties().maxHP)
            {
                charInfo.status.currentHealth = charInfo.GetCurrentProperties().maxHP;
            }
        }
        else if (newDamage < 0)
        {
            tempShotResult.target = this;
            tempShotResult.damage = Mathf.Abs(newDamage) * FADE_IN_TIME;
            tempShotResult.limbMask = Limb.none;
            tempShotResult.Cripple = false;
            TakeDamage(null, tempShotResult);
        }

        // With both legs broken the unit is knocked down with a forward force and forced to
        // crouch, unless it already crouches or is changing stance.
        if (charInfo.status.leftLegBroken && charInfo.status.rightLegBroken && currentStance != Stance.Crouch && !IsActionActive(Action.Change_Stance))
        {
            KnockedDown(false, transform.forward * 5000f, 0.5f);
            currentStance = Stance.Crouch;
        }

        if (charInfo.status.leftLegBroken)
        {
            // Each condition counter drops by the tick period times limbRegenRate / 100, so a rate
            // of 100 removes one unit per second; at zero or below the condition clears and a
            // LimbHealed event names the limb.
            charInfo.status.leftLegBrokenCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.leftLegBrokenCounter <= 0)
            {
                charInfo.status.leftLegBroken = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.leftLeg);
                syncNeeded = true;
            }
        }

        if (charInfo.status.rightLegBroken)
        {
            charInfo.status.rightLegBrokenCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.rightLegBrokenCounter <= 0)
            {
                charInfo.status.rightLegBroken = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.rightLeg);
                syncNeeded = true;
            }
        }

        if (charInfo.status.leftArmBroken)
        {
            charInfo.status.leftArmBrokenCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.leftArmBrokenCounter <= 0)
            {
                charInfo.status.leftArmBroken = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.leftArm);
                syncNeeded = true;
            }
        }

        if (charInfo.status.rightArmBroken)
        {
            charInfo.status.rightArmBrokenCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.rightArmBrokenCounter <= 0)
            {
                charInfo.status.rightArmBroken = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.rightArm);
                syncNeeded = true;
            }
        }

        // The same countdown handles head, torso and eyes conditions: concussion reports the head,
        // winded the torso and blinded the eyes.
        if (charInfo.status.concussion)
        {
            charInfo.status.concussionCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.concussionCounter <= 0)
            {
                charInfo.status.concussion = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.head);
                syncNeeded = true;
            }
        }

        if (charInfo.status.winded)
        {
            charInfo.status.windedCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.windedCounter <= 0)
            {
                charInfo.status.winded = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.torso);
                syncNeeded = true;
            }
        }

        if (charInfo.status.blinded)
        {
            charInfo.status.blindedCounter -= FADE_IN_TIME * charInfo.GetCurrentProperties().limbRegenRate / 100.0f;
            if (charInfo.status.blindedCounter <= 0)
            {
                charInfo.status.blinded = false;
                GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.LimbHealed, "" + Limb.eyes);
                syncNeeded = true;
            }
        }

        // Initial implementation for overburden penalties
        if (charInfo.status.loadCarried > charInfo.GetCurrentProperties().carryWeight)
        {
            // Flags change and request a sync only on transitions; with carryWeight 40, a load of
            // 45 is encumbered only, while 51 is above 50 and also overburdened.
            if (!charInfo.status.encumbered)
            {
                charInfo.status.encumbered = true;
                syncNeeded = true;
            }
        }
        else if (charInfo.status.encumbered)
        {
            syncNeeded = true;
            charInfo.status.encumbered = false;
        }

        if (charInfo.status.loadCarried > charInfo.GetCurrentProperties().carryWeight * 1.25f)
        {
            if (!charInfo.status.overburdened)
            {
                charInfo.status.overburdened = true;
                syncNeeded = true;
            }
        }
        else if (charInfo.status.overburdened)
        {
            syncNeeded = true;
            charInfo.status.overburdened = false;
        }

        if (syncNeeded)
        {
            SynchCharData(null);
        }
    }

    /// <summary>
    /// Indicator changes are made only on the owner's client: the old target loses its marker, and
    /// the new one gets it only while this unit is selected; the field itself is always assigned.
    /// </summary>
    private void SetTarget(int newTargetEntity)
    {
        if (targetEntity != newTargetEntity)
        {
            if (IsOwnedBy(PhotonNetwork.player))
            {
                if (targetEntity != 0)
                {
                    Entity e = Utilities.FindEntityById(targetEntity);
                    if (e != null)
                    {
                        e.SetTargetIndicator(false);
                    }
                }
                if (newTargetEntity != 0 && isSelected)
                {
                    Entity e = Utilities.FindEntityById(newTargetEntity);
                    if (e != null)
                    {
                        e.SetTargetIndicator(true);
                    }
                }
            }
        }
        targetEntity = newTargetEntity;
    }

    /// <summary>
    /// Checks run from cheapest to most general: self, vehicle rules, trader range, dialogue range,
    /// then the geometric reach test.
    /// </summary>
    public bool IsEntityInReach(Entity entity)
    {
        if (this.Equals(entity))
        {
            // can always reach yourself
            return true;
        }

        // Inside a vehicle, only the unit itself, the vehicle and units in the same vehicle count
        // as reachable, with no distance test; everything else is out of reach.
        if (currentVehicle != null)
        {
            // in a car
            if (entity != null)
            {
                if (currentVehicle.Equals(entity) // the car itselfs
                        || this.Equals(entity) // aka yourself
                        || (entity.entityType == EntityType.Unit && currentVehicle.Equals(((UnitController)entity).currentVehicle))) // passengers in the same car
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            var body = Utilities.GetCachedComponent<Inventory>(entity.gameObject);

            // try the NPC interact callback distance,
            // not affected vertically which makes high ground problematic otherwise
            if (body != null && body.isTrader && Vector3.Distance(transform.position, body.transform.position) <= 2.0f)
            {
                return true;
            }

            // Try dialogue interact with NPC only if it has active topics and range is satisfied
            if (entity.GetDialogue() != null)
            {
                // The dialogue shortcut applies only when the entity has topics active for the
                // owning player's units and is within 2 units.
                int ownerId = GetOwnerPlayerID();
                PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(ownerId);
                List<UnitController> playerUnits = playerInfo.units;
                List<DialogueTopic> activeTopicsOberservedUnits = entity.GetDialogue().GetActiveTopics(playerUnits);
                if (activeTopicsOberservedUnits.Count > 0)
                {
                    if (Vector3.Distance(transform.position, entity.transform.position) <= 2.0f)
                    {
                        return true;
                    }
                }
            }
        }

        // The reach point comes from Utilities.GetReachPosition for this entity and this unit.
        return IsPositionInReach(Utilities.GetReachPosition(entity, this));
    }

    /// <summary>
    /// Horizontal and vertical distance are tested separately: with radius 0.5 and horizontalReach
    /// 1 the target may be 1.5 away on the ground plane. Upward it must be within capsule.height
    /// plus verticalReachUp, and downward within verticalReachDown; a height difference of exactly
    /// 0 uses the downward test.
    /// </summary>
    public bool IsPositionInReach(Vector3 target)
    {
        Vector3 end = this.transform.position; // Using the shape of the unit for reach calc
        Vector3 delta = target - end;
        float deltaY = delta.y;
        delta.y = 0;
        float deltaHor = delta.magnitude;

        return deltaHor <= (capsule.radius + horizontalReach) &&
            (deltaY > 0 ?
              (deltaY <= (capsule.height + verticalReachUp)) : // Going up - have to travel capsule's height + target's height
              (System.Math.Abs(deltaY) <= verticalReachDown)); // Going down - just need to exceed target by verticalReach (unless this turns out to be too easy due to animation)
    }

    /// <summary>
    /// Handles state changes in the character state
    /// </summary>
    private void UpdateState() // This is getting a bit long and ungainly; perhaps it might fit better in its own class or something?
    {
        if (taskQueue.Count > 0) // There is a task to be done
        {
            Task task = taskQueue[0];

            nextAction = GetActionInstance(task.action);
            if (nextAction.CanStartConcurrently(activeActions))
            {
                // The task leaves the queue before Start, so a Start that returns false or throws
                // drops it.
                taskQueue.RemoveAt(0); 
                nextAction.currentTask = task;
                try
                {
                    if (nextAction.Start())
                    {
                        activeActions.Add(nextAction);
                        UpdateActionMask();
                    }
                    nextAction = null;
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
        }


        // Guarantees at least one active action; Idle is added to the list before Start, and its
        // result is ignored.
        if (activeActions.Count == 0) // If no active task, initiate idle task
        {
            AbstractAction newActiveAction = GetActionInstance(Action.Idle);
            activeActions.Add(newActiveAction);
            newActiveAction.Start();
        }

        // Update active state
        for (int a = 0, length = activeActions.Count; a < length; a++)
        {
            AbstractAction activeAction = activeActions[a];
            try
            {
                if (activeAction.Process())
                {
                    UpdateActionMask();
                    activeAction.Stop();
                    activeActions.Remove(activeAction);
                    a--;
                    length--;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    activeAction.Stop();
                }
                finally
                {
                    activeActions.Remove(activeAction);
                    a--;
                    length--;
                    Debug.LogError(ex);
                }
            }
        }

        // Rebuilt after the loop so the masks streamed to other clients match the final lists for
        // this frame.
        UpdateActionMask();

        UpdateStatusMask();
    }

    /// <summary>
    /// Each action's enum value picks one bit of a 64-bit mask, so an action with value 3 sets bit
    /// 8; repeated actions map to the same bit, and values must stay below 64.
    /// </summary>
    public void UpdateActionMask()
    {
        //changed from int to long since we are using more than 32 actions
        activeActionMask = 0;
        for (int a = 0, length = activeActions.Count; a < length; a++)
        {
            activeActionMask |= (long)1 << (int)activeActions[a].action;
        }

        pendingActionMask = 0;
        for (int q = 0, length = taskQueue.Count; q < length; q++)
        {
            pendingActionMask |= (long)1 << (int)taskQueue[q].action;
        }
    }

    /// <summary>
    /// Bits: 1 low hit chance, 2 target too close, 4 target too far, 8 out of ammo.
    /// </summary>
    void UpdateStatusMask()
    {
        statusMask = 0;
        if (lowHitChance)
        {
            statusMask |= 1;
        }
        if (targetTooClose)
        {
            statusMask |= 2;
        }
        if (targetTooFar)
        {
            statusMask |= 4;
        }
        if (outOfAmmo)
        {
            statusMask |= 8;
        }
    }

    /// <summary>
    /// Removes each active action whose CanBeInterrupted accepts the reason; the index steps back
    /// after each removal so no element is skipped.
    /// </summary>
    internal void InterruptActiveStates(Action reason)
    {
        for (int a = 0, length = activeActions.Count; a < length; a++)
        {
            AbstractAction activeAction = activeActions[a];
            if (activeAction.CanBeInterrupted(reason))
            {
                activeActions.Remove(activeAction);
                a--;
                length--;
            }
        }
    }

    /// <summary>
    /// Each queued task is given to an action instance as currentTask so that CanCancelTask can
    /// judge it; the local nextAction hides the field of the same name, which is left unchanged.
    /// </summary>
    internal void ClearTaskQueue(Action reason)
    {
        for (int a = 0, length = taskQueue.Count; a < length; a++)
        {
            AbstractAction nextAction = GetActionInstance(taskQueue[a].action);
            nextAction.currentTask = taskQueue[a];
            if (nextAction.CanCancelTask(reason))
            {
                taskQueue.RemoveAt(a);
                a--;
                length--;
            }
        }
    }

    /// <summary>
    /// When nothing is active yet, the action being started in UpdateState still receives the
    /// event; active actions always receive it.
    /// </summary>
    public void ProcessAnimationEvent(string eventName)
    {
        if (activeActions.Count == 0 && nextAction != null)
        {
            nextAction.ProcessAnimationEvent(eventName);
        }
        for (int a = 0, length = activeActions.Count; a < length; a++)
        {
            activeActions[a].ProcessAnimationEvent(eventName);
        }
    }

    public override float GetStealthStat()
    {
        return charInfo.GetCurrentProperties().stealth;
    }

    /// <summary>
    /// Trap detection uses trapsSkill; every other target type uses the general detection stat.
    /// </summary>
    public override float GetDetectionStat(EntityType targetType)
    {
        if (targetType == EntityType.Trap)
        {
            return charInfo.GetCurrentProperties().trapsSkill;
        }
        else
        {
            return charInfo.GetCurrentProperties().detection;
        }
    }

    public override string GetDisplayName()
    {
        if (charInfo != null)
        {
            return charInfo.name;
        }
        return string.Empty;
    }

    /// <summary>
    /// The visibility source height comes from the armor model's offsets for Stand and Crouch; any
    /// other stance leaves the position unchanged.
    /// </summary>
    public void UpdateVisibilitySourcePos()
    {
        if (shownEquipedArmor.GetActiveInstance() != null)
        {
            if (currentStance == Stance.Stand)
            {
                unitVisSrc.localPosition = new Vector3(0, shownEquipedArmor.GetActiveInstance().armorModelProperties.Stand_Vis_Src_Offset, 0);
            }

            if (currentStance == Stance.Crouch)
            {
                unitVisSrc.localPosition = new Vector3(0, shownEquipedArmor.GetActiveInstance().armorModelProperties.Crouch_Vis_Src_Offset, 0);
            }
        }
    }

    /// <summary>
    /// Shows or hides the equiped item.
    /// Keeps tools from lingering when units go down,
    /// e.g. a unit dying while preparing to launch a rocket.
    /// This call will make sure only equiped weapons show!
    /// </summary>
    [PunRPC]
    public void SetEquipedItemVisibility(bool visible)
    {
        // Items that belong to the current vehicle are left alone. Otherwise the item is switched
        // on or off, its renderers follow IsVisible, and the highlight is applied again when it is
        // shown.
        if (shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null)
        {
            if (currentVehicle == null || (!currentVehicle.IsVehicleItem(shownEquipedItem)))
            {
                shownEquipedItem.GetActiveInstance().gameObject.SetActive(visible);
                Utilities.SetObjectVisibility(shownEquipedItem.GetActiveInstance().gameObject, IsVisible());

                if (visible)
                {
                    SetHightlight(highlightColor);
                }
            }
        }
    }


    /// <summary>
    /// Sets the Armor for this unit
    /// </summary>
    [PunRPC]
    public void ShowEquipedArmor(int armorID)
    {
        // An armorID of 0 passes null, which the overload below replaces with the race's default
        // body.
        if (!initialised) { return; }

        Item newArmor = null;
        if (armorID != 0)
        {
            newArmor = Utilities.FindItemById(armorID);
        }
        ShowEquipedArmor(newArmor);
    }

    /// <summary>
    /// Sets the Armor for this unit
    /// </summary>
    public void ShowEquipedArmor(Item newArmor)
    {

        // Because && binds tighter than ||, the default body is used when the item is null, or
        // when the character cannot use it and it is not itself a DefaultBody; a DefaultBody item
        // is accepted even if CanUseItem fails.
        if (newArmor == null || charInfo.CanUseItem(newArmor.itemData) != ItemUseValidation.CanUse && newArmor.itemData.itemType != ItemType.DefaultBody) // If the item is not equipable or not valid armor, then the unit will instead wear a default body.
        {
            // ID won't be 0, and the character must have a race by this point, because all units (including civs) get randomised/decided on game start
            int defaultItem = AssetDB.GetInstance().balanceData.GetRaceData(charInfo.race).defaultBodyRef;
            newArmor = Utilities.LoadItem(defaultItem, false);

            if (newArmor == null)
            {
                Debug.LogError("Missing naked body " + defaultItem);
                return;
            }
        }

        // Decals are cleared before the old instance is destroyed.
        if (decalManager != null)
        {
            decalManager.CleanAllUnitDecals(this);
        }

        if (shownEquipedArmor != null && shownEquipedArmor.GetActiveInstance() != null)
        {
            if (decalManager != null)
            {
                decalManager.CleanAllUnitDecals(this);
            }

            shownEquipedArmor.DestroyInstance();
        }

        // A living unit's body goes on the Player layer and a dead one on the Item layer, matching
        // the layer FreezeRagdoll gives sleeping bodies.
        newArmor.Instantiate(charInfo.gender, transform, IsAlive() ? LayerMask.NameToLayer("Player") : LayerMask.NameToLayer("Item"));
        shownEquipedArmor = newArmor;

        // Mount point, root bone, animator, ragdoll and IK are all rebound to the new instance
        // before anything below uses them.
        handMountPoint = shownEquipedArmor.GetActiveInstance().armorModelProperties.weapon_mount;
        rootBone = shownEquipedArmor.GetActiveInstance().armorModelProperties.rootBone;
        animControl.SetAnimator(shownEquipedArmor.GetActiveInstance().GetComponent<Animator>());
        ragdollHelper.anim = shownEquipedArmor.GetActiveInstance().GetComponent<Animator>();
        ragdollHelper.bodyRoot = rootBone;
        animControl.GetAnimator().applyRootMotion = false;
        animControl.GetAnimator().cullingMode = AnimatorCullingMode.CullUpdateTransforms;

        lefthandIK = shownEquipedArmor.GetActiveInstance().GetComponent<LeftHandIK>();
        if (lefthandIK != null)
        {
            lefthandIK.animator = animControl.animator;
            lefthandIK.leftHandBone = animControl.animator.GetBoneTransform(HumanBodyBones.LeftHand);
        }

        CloneMaterials();

        ReColor(charInfo.skinColor.ToColor(), charInfo.hairColor.ToColor(), charInfo.playerColor.ToColor());

        shownEquipedArmor.GetActiveInstance().armorModelProperties.UpdateDecorations(charInfo.decorations);

        // Meat caps and alternate swap meshes start hidden on a freshly built body.
        foreach (Transform meatCap in shownEquipedArmor.GetActiveInstance().armorModelProperties.GetMeatCaps())
        {
            meatCap.gameObject.SetActive(false);
        }

        foreach (SkinnedMeshRenderer altBodyPartRenderer in shownEquipedArmor.GetActiveInstance().armorModelProperties.swapMeshes.GetRenderers())
        {
            if (altBodyPartRenderer != null)
            {
                altBodyPartRenderer.transform.gameObject.SetActive(false);
            }
        }

        if (currentVehicle == null)
        {
            // Don't try to store the ragdoll in-car (due to vehicle setting the parent to itself and messing things up, plus bonewrench is not really needed in a car).
            ragdollHelper.CombineMeshes(shownEquipedArmor.GetActiveInstance().armorModelProperties.GetBodyMeshes());
        }

        // A carried flag is re-attached to the new armor's flagHolder.
        if (inventory.carriedFlag != null)
        {
            inventory.carriedFlag.Instantiate(shownEquipedArmor.GetActiveInstance().armorModelProperties.flagHolder, Vector3.zero, false);
        }

        // The fade shader is reapplied for the sneaking state, with the last argument 0 when the
        // unit is seen and 1 when not.
        SetFadeShader(sneaking, 0.5f, isSeen ? 0 : 1);

        if (IsAlive())
        {
            Utilities.SetObjectVisibility(shownEquipedArmor.GetActiveInstance().gameObject, IsVisible());
        }

        // Ragdoll body parts are refreshed and cached only after the mesh, layer and visibility
        // setup above.
        ragdollHelper.UpdateBodyparts();
        ragdollHelper.StripAndCacheRagdoll();

        // Show the weapon if not using punch
        if (shownEquipedItem != null)
        {
            ShowEquipedItem(shownEquipedItem, false);
        }

        // The push-kick item mounts on the hand mount point, or on the unit's own transform when
        // the armor has none.
        if (inventory.pushKick != null)
        {
            inventory.pushKick.Instantiate(true, false, handMountPoint == null ? transform : handMountPoint.transform, IsAlive() ? LayerMask.NameToLayer("Player") : LayerMask.NameToLayer("Item"));
            inventory.pushKick.weaponController.WeaponEquiped(this, handMountPoint == null ? transform : handMountPoint.transform);
        }

        // Capsule, visibility source and animation overrides follow the new body, and then the
        // idle animation plays for the current stance and weapon.
        UpdateCapsuleCollider();

        UpdateVisibilitySourcePos();

        ApplyAnimationReplacements();

        PlayAnimationRPC((int)AnimationSlot.Idle, (int)currentStance, (int)GetCurrentWeaponType(), 0, 0, 1, false);

        // The Stinky effect is parented to the torso bone, and only when that bone differs from
        // the armor instance's own root transform.
        if (charInfo.HasVice(PerkID.Stinky))
        {
            Transform bodyCenter = GetLimbBone(Limb.torso);
            if (bodyCenter != shownEquipedArmor.GetActiveInstance().transform)
            {
                GameObject smellyFX = Instantiate(AssetDB.GetInstance().GetPrefab<SpecialEffect>("SpecialFX/Other/Stinky"), bodyCenter.position, Quaternion.identity).gameObject;
                smellyFX.transform.parent = bodyCenter;
            }
        }
    }

    /// <summary>
    /// Sets a new item to show for this unit. Called via RPC.
    /// </summary>
    [PunRPC]
    public void ShowEquipedItem(int itemID)
    {
        // Ignored until the unit is initialised; the call passes true as the second argument,
        // unlike the refresh inside ShowEquipedArmor, which passes false.
        if (!initialised) { return; }

        Item newEquipedItem = Utilities.FindItemById(itemID);
        ShowEquipedItem(newEquipedItem, true);
    }
}
