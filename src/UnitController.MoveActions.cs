/*
 * Handles a unit's movement on foot: choosing the weapon pose, pulling a stranded unit back onto
 * the NavMesh, tracking the units it touches, applying fall damage, and the Idle and Move actions
 * that run from the unit's task queue. MoveAction.Start computes a NavMesh path into the unit's
 * shared pathBuffer. Each Process call then walks the path's corners itself through ManualMove,
 * advancing currentWaypointIndex. When a segment crosses a ladder, barricade or door link, Process
 * inserts a task for it ahead of a re-queued copy of the current move. OnTriggerEnter fills
 * collidingUnits, while OnTriggerExit and HandleUnitCollision prune it; CheckUnitCollision and
 * Depenetrate read it to steer around other units.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class UnitController : DestructibleEntity
{
    /// <summary>
    /// Returns None unless the shown item has an active instance and is a Weapon, MeleeAttack or
    /// Grenade; only then is the instance's model weapon type used. The idle and move animation
    /// code compares against this value to decide whether to re-blend.
    /// </summary>
    public WeaponType GetCurrentWeaponType()
    {
        WeaponType weaponType = WeaponType.None;

        if (shownEquipedItem != null && shownEquipedItem.GetActiveInstance() != null)
        {
            if (shownEquipedItem.itemData.itemType == ItemType.Weapon ||
                shownEquipedItem.itemData.itemType == ItemType.MeleeAttack ||
                shownEquipedItem.itemData.itemType == ItemType.Grenade)
            {
                weaponType = shownEquipedItem.GetActiveInstance().weaponModelProperties.weaponType;
            }
        }

        return weaponType;
    }

    /// <summary>
    /// Works in two phases that share offmeshLerpTarget. While no target is set, the check runs on
    /// tenth-second ticks, only for a unit on foot that is not ragdolled, climbing or moving. It
    /// samples the NavMesh within FADE_OUT_TIME and picks the nearest NavMesh point only when
    /// nothing is found. On any call where that first condition fails and a target is set, the unit
    /// is lerped toward it.
    /// </summary>
    private void HandleReturnToNavMesh()
    {
        if (currentVehicle == null && !isRagdoll && TenthSecTimer() && offmeshLerpTarget.IsInvalid() &&
            !IsActionActive(Action.ClimbLadder) && !IsActionActive(Action.Move))
        {
            var position = transform.position;
            NavMesh.SamplePosition(position, out var hit, FADE_OUT_TIME, NavMesh.AllAreas);

            if (!isRagdoll && !hit.hit)
            {
                offmeshLerpTarget = Utilities.GetNearestNavmeshPoint(transform.position);

                if (!offmeshLerpTarget.IsInvalid())
                {
                    // Moves the target FADE_IN_TIME further along the direction from the current
                    // position to the nearest NavMesh point, so the unit lands past that point
                    // rather than on it.
                    offmeshLerpTarget += (offmeshLerpTarget - position).normalized * FADE_IN_TIME;
                    // The unit is about to be moved outside normal path movement, so line of sight
                    // is re-evaluated for it on the next frame.
                    LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
                }
            }
        }
        else if (!offmeshLerpTarget.IsInvalid())
        {
            // Each call covers 30% of the remaining gap, so the gap shrinks by a factor of 0.7. A
            // 1 unit gap falls under 0.1 units (squared 0.01) after 7 calls (0.7^7 ≈ 0.082), at
            // which point the target is cleared.
            transform.position = Vector3.Lerp(transform.position, offmeshLerpTarget, 0.3f);

            if ((transform.position - offmeshLerpTarget).sqrMagnitude < 0.01f)
            {
                LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
                offmeshLerpTarget = Utilities.INVALID_POSITON;
            }
        }
    }

    /// <summary>
    /// Nothing is tracked until the unit is initialised. Living units are added to collidingUnits,
    /// which later steers this unit's own movement.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!initialised) return;
        UnitController unit = Utilities.GetCachedComponent<UnitController>(other.gameObject);
        if (unit != null && unit.IsAlive()) collidingUnits.Add(unit);

        //Make units clear a path for enemy units based on arc of 45 degrees
        if (unit != null && GameManager.GetInstance() != null && GameManager.GetInstance().IsEnemy(this, unit) && unit.IsAlive() && unit != null && !isRagdoll)
        {
            // offset points from this unit to the other unit, and angle measures it against this
            // unit's facing, so only units in front fall inside the cones below.
            var offset = unit.transform.position - transform.position;
            var angle = Vector3.Angle(transform.forward, offset);
            // A moving unit that walks into a sneaking enemy within 45 degrees of its facing
            // triggers a knockdown roll for each side, then both sides drop out of sneak.
            if (angle < 45 && IsMoving() && unit.IsSneaking())
            {
                // Knockdown chance is clamp(25 − knockDownResistance, 0, 95), halved by the
                // Grounded perk. Resistance 5 gives 20, or 10 with Grounded; resistance 40 gives
                // −15, which clamps to 0. This unit is pushed back along −offset.
                if (GameManager.GetInstance().gameMechanics.Roll(Mathf.Clamp(25f - charInfo.GetCurrentProperties().knockDownResistance, 0, 95) / (charInfo.HasPerk(PerkID.Grounded) ? 2 : 1)))
                {
                    KnockedDown(false, offset.normalized * -3000, 0.5f);
                    photonView.RPC("PlayImpactVocal", PhotonTargets.All, 1);
                }
                // The other unit rolls independently with its own resistance and perk, and it is
                // pushed forward along +offset, away from this unit.
                if (GameManager.GetInstance().gameMechanics.Roll(Mathf.Clamp(25f - unit.charInfo.GetCurrentProperties().knockDownResistance, 0, 95) / (unit.charInfo.HasPerk(PerkID.Grounded) ? 2 : 1)))
                {
                    unit.KnockedDown(false, offset.normalized * 3000, 0.5f);
                    unit.photonView.RPC("PlayImpactVocal", PhotonTargets.All, 1);
                }

                // Each side that was sneaking has sneak cleared on all clients and raises its own
                // Detected event.
                if (IsSneaking())
                {
                    photonView.RPC("SetSneakRPC", PhotonTargets.All, false);
                    GameManager.GetInstance().SendSystemEvent(photonView.viewID, SystemEvent.Detected, String.Empty, -1);
                }
                if (unit.IsSneaking())
                {
                    unit.photonView.RPC("SetSneakRPC", PhotonTargets.All, false);
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Detected, String.Empty, -1);
                }
            }

            // The narrower 22.5 degree cone applies whether or not anyone sneaks: a moving unit
            // that meets an enemy almost straight ahead is stopped.
            if (angle < 22.5f && IsMoving())
            {
                InterruptActiveStates(Action.Stop);
            }
        }
    }

    /// <summary>
    /// Unlike OnTriggerEnter, this has no initialised check; an exit from a unit that is not in the
    /// list changes nothing.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        UnitController unit = Utilities.GetCachedComponent<UnitController>(other.gameObject);
        if (unit != null && collidingUnits.Contains(unit))
        {
            collidingUnits.Remove(unit);
        }
    }

    /// <summary>
    /// Debounced: damage needs a vertical change of more than 1 unit from the last recorded
    /// collision height and more than 0.2 s since the last hit. Both values are updated only when
    /// damage is dealt, so small bounces never move the reference height.
    /// </summary>
    public void HandleFallDamage(Limb limb, Vector3 collisionPoint, Vector3 collisionForce)
    {
        if (Mathf.Abs(lastFalldamageCollisionHeight - collisionPoint.y) > 1f &&
            Time.time - lastFalldamageCollisionTime > 0.2f)
        {
            float heightDif = Mathf.Abs(lastFalldamageCollisionHeight - collisionPoint.y);
            lastFalldamageCollisionHeight = collisionPoint.y;
            lastFalldamageCollisionTime = Time.time;

            // Maps collision force 3..10 onto 0..1, so forces at or below 3 deal no damage and
            // give a roll of 0. Example: force 6.5 gives 0.5; with a 4 unit drop, damage is 2 ×
            // fallDamagePerMeter and the cripple roll is made with 50.
            float forceAmount = Mathf.InverseLerp(3f, 10f, collisionForce.magnitude);
            float damage = AssetDB.GetInstance().balanceData.fallDamagePerMeter * heightDif * forceAmount;
            bool cripple = GameManager.GetInstance().gameMechanics.Roll(100 * forceAmount);

            //Deal damage as visual
            tempShotResult.visualDamageType = VisualDamageType.Blunt;
            tempShotResult.target = this;
            tempShotResult.damage = damage;
            tempShotResult.limbMask = limb;
            tempShotResult.Cripple = cripple;
            // Cripple duration is interpolated between the limb's crit-table minimum and maximum
            // by the same force factor.
            tempShotResult.crippleTime = Mathf.Lerp(AssetDB.GetInstance().balanceData.critTable.GetCritEffect(limb).crippleTimeMin, AssetDB.GetInstance().balanceData.critTable.GetCritEffect(limb).crippleTimeMax, forceAmount);

            // Life state is captured before the result is applied, to tell a survived fall (impact
            // vocal) from a fall that just killed the unit (crippled sound for the limb).
            bool alive = IsAlive();

            //Then apply result
            ApplyShotResult(tempShotResult, null);

            if (IsAlive())
            {
                photonView.RPC("PlayImpactVocal", PhotonTargets.All, 1);
            }
            else if (alive)
            {
                photonView.RPC("PlayCrippledSound", PhotonTargets.All, (int)limb);
            }

            // RPC to play impact sfx
            photonView.RPC("PlayFallDamageImpactSFX", PhotonTargets.All, (int)limb);
        }
    }

    /// <summary>
    /// Runs on every client. It fetches the blunt, deflected impact effect for the limb and skips
    /// when there is no effect, the id is ASSET_ID_NONE, or the limb has no bone.
    /// </summary>
    [PunRPC]
    public void PlayFallDamageImpactSFX(int limb)
    {
        ImpactFX sequence = GetEffectSequenceForDamageType(VisualDamageType.Blunt, (Limb)limb, HitType.Deflected);

        if (sequence != null && sequence.effectID != AssetDB.ASSET_ID_NONE)
        {
            Transform limbBone = GetLimbBone((Limb)limb);

            if (limbBone != null)
            {
                //Spawn impact effect
                GameObject fxInstance = AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(
                    sequence.effectID, limbBone.position, limbBone.rotation);
                // The pooled effect is parented to the unit so it follows the body after spawning.
                fxInstance.transform.parent = this.transform;
                fxInstance.GetComponent<SpecialEffectSequence>().Play(false);
            }
        }
    }

    /// <summary>
    /// The default action: it keeps the idle pose current, lets an aggressive unit without AI
    /// attack on its own, and can fire the Paranoid vice.
    /// </summary>
    public class IdleAction : AbstractAction
    {
        /// <summary>
        /// Seconds left before the Paranoid vice fires; −1 when the unit lacks the vice.
        /// </summary>
        private float paranoidTimer;

        public IdleAction(UnitController unit) : base(unit)
        {
            action = Action.Idle;
        }

        /// <summary>
        /// Revives a ragdolled living unit on all clients and re-plays idle only when the slot or
        /// weapon pose differs, so an idle already playing is not restarted. It always returns
        /// true.
        /// </summary>
        public override bool Start()
        {
            if (unit.IsAlive() && unit.isRagdoll)
                unit.photonView.RPC("DisableRagDoll", PhotonTargets.All);

            if (unit.currentVehicle == null)
            {
                AnimationSlot currentSlot;
                WeaponType currentWeaponType;
                AttackType currentAttackType;
                float currentTimer;
                float currentSpeed;
                unit.GetCurrentAnimation(out currentSlot, out currentWeaponType, out currentAttackType, out currentTimer,
                    out currentSpeed);
                if (currentSlot != AnimationSlot.Idle || currentWeaponType != unit.GetCurrentWeaponType())
                    unit.PlayAnimation(AnimationSlot.Idle, unit.currentStance, unit.GetCurrentWeaponType(),
                        AttackType.None);
            }

            if (unit.charInfo.HasVice(PerkID.Paranoid))
            {
                //Fire between ten seconds and two minutes
                paranoidTimer = Random.Range(10f, 120f);
            }
            else
            {
                paranoidTimer = -1;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the task queue holds any task, including an aim task added during this
        /// same call.
        /// </summary>
        public override bool Process()
        {
            //Don't require AI for aggressive dead eye
            if (!unit.enableAI && unit.currentBehavior == Behavior.Aggressive && unit.TenthSecTimer())
                FindAndAttackClosestEnemy();

            // The AI patrol wait counts down only while the unit stands idle.
            if (unit.enableAI && unit.AIBehavior.patrolWaitCounter > 0)
                unit.AIBehavior.patrolWaitCounter -= Time.deltaTime;

            if (paranoidTimer > 0 && unit.charInfo.HasVice(PerkID.Paranoid))
            {
                paranoidTimer -= Time.deltaTime;

                // After the timer reaches zero it is not reset, so the vice fires at most once per
                // idle start. If there is no ammo at that moment, it never retries during this
                // idle period.
                if (paranoidTimer <= 0 && unit.activeWeaponController.HasAmmoToShoot(unit.inventory))
                {
                    // A random horizontal direction times 80% of the current mode's max range,
                    // raised 1 unit. With a max range of 20, the shot lands 16 units away.
                    Vector3 aimPoint = unit.transform.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * unit.activeWeaponController.GetCurrentMode().maxRange * 0.8f + Vector3.up;
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ParanoidTriggered, String.Empty, unit.team);
                    unit.taskQueue.Add(AimAction.CreateTask(aimPoint));
                }
            }

            return unit.taskQueue.Count > 0;
        }

        /// <summary>
        /// The four status flags are cleared first, so after the call at most one reason is set. An
        /// aim task is queued on the closest seen enemy only if the weapon can fire, the range
        /// check passes, and hit chance meets the weapon's threshold.
        /// </summary>
        public void FindAndAttackClosestEnemy()
        {
            unit.targetTooClose = false;
            unit.targetTooFar = false;
            unit.lowHitChance = false;
            unit.outOfAmmo = false;

            DestructibleEntity closestEnemy = LOSManager.GetInstance().FindClosestEnemySeen(unit.photonView.viewID);
            if (closestEnemy != null)
            {
                // The weapon must exist, not be in a force-fire-only mode, not be cooling down, be
                // usable by this unit, and be either loaded or reloadable.
                if (unit.activeWeaponController != null
                    && !unit.activeWeaponController.GetCurrentMode().forceFireOnly
                    && !unit.activeWeaponController.IsCoolingDown()
                    && unit.activeWeaponController.CanUnitUseWeapon(unit, unit.inventory) == WeaponUseValidation.CanUse
                    && (unit.activeWeaponController.HasAmmoToShoot(unit.inventory) || unit.activeWeaponController.CanReload(unit.inventory)))
                {
                    bool tooClose, tooFar;
                    // Passes 1f as the range factor, whereas MoveAction.Process passes 0.8f for
                    // the same check.
                    unit.activeWeaponController.ValidateRange(unit, closestEnemy, out tooClose, out tooFar, 1f);
                    if (!tooFar && !tooClose)
                    {
                        int hitChance = GameManager.GetInstance().gameMechanics.GetHitChance(unit, closestEnemy, unit.activeWeaponController.GetAttackData(), unit.activeWeaponController.GetAimTarget());

                        if (hitChance >= unit.activeWeaponController.hitChanceThreshold)
                        {
                            unit.taskQueue.Add(AimAction.CreateTask(closestEnemy));
                        }
                        else
                        {
                            unit.lowHitChance = true;
                        }
                    }
                    else
                    {
                        unit.targetTooClose = tooClose;
                        unit.targetTooFar = tooFar;
                    }
                }
                else
                {
                    // If activeWeaponController is null, this line is reached and outOfAmmo stays false.
                    unit.outOfAmmo = unit.activeWeaponController != null && !(unit.activeWeaponController.HasAmmoToShoot(unit.inventory) || unit.activeWeaponController.CanReload(unit.inventory));
                }
            }

        }

        /// <summary>
        /// Clears the reason flags so they do not outlast the idle action.
        /// </summary>
        public override void Stop()
        {
            unit.targetTooClose = false;
            unit.targetTooFar = false;
            unit.lowHitChance = false;
            unit.outOfAmmo = false;
        }

        public static Task CreateTask()
        {
            return new Task(Action.Idle);
        }
    }

    /// <summary>
    /// Moves along a NavMesh path computed into unit.pathBuffer, stepping corner by corner. It can
    /// follow a target entity and hands link traversal over to other actions.
    /// </summary>
    public class MoveAction : AbstractAction
    {
        /// <summary>
        /// Whether either leg was broken when Start ran; Process compares it against the current
        /// state to spot a leg breaking mid-move.
        /// </summary>
        private bool legWasBroken;
        public float blend; // 0 = Stand, 1 = Run
        public bool wasSneaking;
        /// <summary>
        /// Copied from the task in Start and passed to CalculateMove to pick walk or run speed.
        /// </summary>
        public bool walk;

        /// <summary>
        /// ManualMove compares both thresholds squared against horizontal distance, so 0.1 means
        /// 0.01 squared.
        /// </summary>
        private float endReachedDistance = 0.1f;
        private float pickNextWaypointDist = 0.1f;
        /// <summary>
        /// True if the target was detectable at the previous half-second check; after sight is
        /// lost, this allows one forced repath toward the target's predicted spot.
        /// </summary>
        private bool wasSeenLastTime = false;
        /// <summary>
        /// Seconds until the Clumsy vice trips the unit; −1 when the unit lacks the vice.
        /// </summary>
        private float clumsyTimer;
        private bool targetIsFriendly;
        private bool isOnOffMeshLink;
        /// <summary>
        /// A single key object is reused for every link lookup in this action.
        /// </summary>
        private NavLinkKey tmpLinkKey = new NavLinkKey();
        /// <summary>
        /// Seconds of consecutive blocked steps; passing 1 ends the move.
        /// </summary>
        private float collisionCounter = 0;
        /// <summary>
        /// The link found when ManualMove advanced to the current corner; non-null sets
        /// isOnOffMeshLink.
        /// </summary>
        private NavLinkType currentLink;

        /// <summary>
        /// Refreshed on tenth-second ticks in HandleUnitCollision by NavMesh raycasts two capsule
        /// radii to each side, and read by Depenetrate to choose a sidestep.
        /// </summary>
        internal bool canAvoidLeft;
        internal bool canAvoidRight;

        public MoveAction(UnitController unit) : base(unit)
        {
            action = Action.Move;
            // Only hand switching, dropping, fire-mode switching and equipping may run while
            // moving.
            concurrentActions = new[]
            {
                Action.Switch_Hands, Action.Drop_Item, Action.Switch_FireModeSlot1, Action.Switch_FireModeSlot2,
                Action.Equip_Item
            };
        }

        /// <summary>
        /// Returns false on an invalid location, when already within endReachedDistance, with both
        /// legs broken, when overburdened, or when no complete path exists. Only the
        /// invalid-location and no-path cases clear the queue and notify an owning player. A unit
        /// in a vehicle skips all foot setup and returns true.
        /// </summary>
        public override bool Start()
        {
            if (currentTask.location.IsInvalid())
            {
                unit.ClearTaskQueue(Action.Stop);
                if (unit.ownerPlayer != null)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NoPath, String.Empty, -1);
                }
                return false;
            }

            // Uses full 3D distance here, while ManualMove's arrival test is horizontal.
            if (Vector3.Distance(currentTask.location, unit.transform.position) <= endReachedDistance)
            {
                return false;
            }

            targetIsFriendly = currentTask.targetEntity != null &&
                               GameManager.GetInstance()
                                   .IsFriendly(unit, currentTask.targetEntity);

            if (unit.currentVehicle == null)
            {
                if (unit.charInfo.status.leftLegBroken && unit.charInfo.status.rightLegBroken)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Immobile, string.Empty, -1);
                    return false;
                }

                if (unit.charInfo.status.overburdened)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Overburdened, string.Empty, -1);
                    return false;
                }

                legWasBroken = unit.charInfo.status.leftLegBroken || unit.charInfo.status.rightLegBroken;

                walk = currentTask.walk;

                // The move animation starts before pathing, so it is already playing when
                // CalculatePath fails and Start returns false.
                PlayAnimation(0);

                if (!CalculatePath(currentTask.location))
                    return false;
                wasSeenLastTime = false;

                if (unit.charInfo.HasVice(PerkID.Clumsy))
                {
                    clumsyTimer = Random.Range(3f, 30f);
                }
                else
                {
                    clumsyTimer = -1;
                }
                collisionCounter = 0;

                //Offmesh link flag
                isOnOffMeshLink = false;
            }

            return true;
        }

        public override void Stop()
        {
            unit.pathBuffer.ClearCorners();
            unit.lastVelocity = Vector3.zero;
        }

        /// <summary>
        /// Each call moves along the path unless on a link, handles any link, ticks Clumsy, repaths
        /// toward a moving target, re-checks the current segment, reacts to a newly broken leg and
        /// checks whether the target can be shot. It returns true on arrival, after inserting other
        /// tasks ahead, or when the target is shootable.
        /// </summary>
        public override bool Process()
        {
            if (!isOnOffMeshLink)
            {
                if (ManualMove())
                {
                    return true;
                }
            }

            // Ladders, barricades and doors are handed to their own tasks at the head of the
            // queue, with this move re-inserted right after so it resumes once they finish.
            if (isOnOffMeshLink)
            {
                var linkEntity = currentLink.entity;
                var navLinkType = currentLink;

                //Late ladder check
                if (linkEntity is Ladder)
                {
                    unit.taskQueue.Insert(0, ClimbLadderAction.CreateTask(linkEntity.photonView.viewID, currentTask.walk));
                    unit.taskQueue.Insert(1, currentTask);
                    return true;

                }

                //Late barricade check
                if (linkEntity is Barricade)
                {
                    unit.taskQueue.Insert(0, AimAction.CreateTask(linkEntity as Barricade));
                    unit.taskQueue.Insert(1, currentTask);
                    return true;
                }

                //Late door check
                DoorEntity door = linkEntity as DoorEntity;
                if (door != null)
                {
                    // A locked door gets an aim task against it; an unlocked one gets a UseDoor
                    // task.
                    if (door.locked)
                    {
                        unit.taskQueue.Insert(0, AimAction.CreateTask(linkEntity as DoorEntity));
                        unit.taskQueue.Insert(1, currentTask);
                        return true;
                    }

                    unit.taskQueue.Insert(0, UseDoorAction.CreateTask(linkEntity.photonView.viewID, true));
                    unit.taskQueue.Insert(1, currentTask);
                    return true;
                }

                // A crouch hole is crossed by switching to a crouch blend and sliding straight to
                // the corner, without unit-collision handling. Within sqrt(0.001) ≈ 0.03 units,
                // the link flag clears, the index advances, and PlayAnimation restores the normal
                // move pose.
                if (navLinkType != null && navLinkType.linkType == NavLinkTypeEnum.CrouchHole)
                {
                    if (unit.animControl.GetCurrentAnimationData().slot != AnimationSlot.Run ||
                        unit.animControl.GetCurrentAnimationData().slot != AnimationSlot.Walk)
                    {
                        if (unit.animControl.GetCurrentAnimationData().stance != Stance.Crouch)
                        {
                            AnimationSlot slot;
                            float animSpeed = 1.0f;
                            // CalculateMove writes maxSpeed through the ref argument, so the
                            // crouch speed is the one used for the crossing below.
                            unit.charInfo.CalculateMove(Stance.Crouch, walk, out slot, out blend, out animSpeed,
                                                        ref unit.maxSpeed);
                            unit.BlendAnimations(slot, Stance.Crouch, unit.GetCurrentWeaponType(),
                                                 AttackType.None, blend, 0, animSpeed);
                        }
                    }

                    Vector3 waypoint = unit.pathBuffer.corners[unit.currentWaypointIndex];
                    if (Vector3.SqrMagnitude(unit.transform.position - waypoint) > 0.001f)
                    {
                        unit.transform.position = Vector3.MoveTowards(unit.transform.position, waypoint,
                                                                      unit.maxSpeed * Time.deltaTime);
                        RotateTowards(waypoint - unit.transform.position);
                    }
                    else
                    {
                        isOnOffMeshLink = false;
                        unit.currentWaypointIndex++;
                        PlayAnimation(0);
                    }
                }
                else if (navLinkType != null && navLinkType.linkType == NavLinkTypeEnum.GenericMoveLink)
                {
                    Vector3 waypoint = unit.pathBuffer.corners[unit.currentWaypointIndex];
                    if (Vector3.SqrMagnitude(unit.transform.position - waypoint) > 0.001f)
                    {
                        unit.transform.position = Vector3.MoveTowards(unit.transform.position, waypoint,
                                                                      unit.maxSpeed * Time.deltaTime);
                        RotateTowards(waypoint - unit.transform.position);
                    }
                    else
                    {
                        isOnOffMeshLink = false;
                        unit.currentWaypointIndex++;
                    }
                }
            }

            // Between 3 and 30 s into the move, a Clumsy unit trips itself forward with a 5000
            // impulse, and the move is re-queued behind the knockout.
            if (clumsyTimer > 0 && unit.charInfo.HasVice(PerkID.Clumsy))
            {
                clumsyTimer -= Time.deltaTime;
                if (clumsyTimer <= 0)
                {
                    //Trip over self
                    unit.taskQueue.Insert(0, KnockedOutAction.CreateTask(false, unit.transform.forward * 5000, 0.5f, false));
                    unit.taskQueue.Insert(1, currentTask);
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.ClumsyTriggered, string.Empty);
                    return true;
                }
            }

            // Re-targets a followed entity every half second. A visible, non-sneaking or friendly
            // target is tracked directly. A target that just vanished gets one repath toward its
            // reach position, nudged 1 unit along its last velocity. Otherwise the old destination
            // is kept.
            if (currentTask.targetEntity != null && unit.HalfSecTimer() && !isOnOffMeshLink)
            {
                //Smart destination
                Vector3 pathDestination = currentTask.location;
                bool forceRepath = false;
                if ((LOSManager.GetInstance().CanDetect(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID)
                    && !currentTask.targetEntity.IsSneaking())
                    || targetIsFriendly)
                {
                    wasSeenLastTime = true;
                    pathDestination = Utilities.GetReachPosition(currentTask.targetEntity, unit);
                }
                else if (wasSeenLastTime)
                {
                    //keep moving towards where we last saw them.
                    pathDestination = Utilities.GetReachPosition(currentTask.targetEntity, unit);
                    if (currentTask.targetEntity is UnitController)
                    {
                        pathDestination += (((UnitController)currentTask.targetEntity).lastVelocity).normalized;
                    }

                    forceRepath = true;

                    wasSeenLastTime = false;
                }
                else
                {
                    wasSeenLastTime = false;
                }

                //Recalculate path
                if (!pathDestination.IsInvalid())
                {
                    // A repath happens only when forced or when the new destination is more than 1
                    // unit from the one in use, which avoids recalculating for small target drift.
                    if (forceRepath || Vector3.Distance(currentTask.location, pathDestination) > 1)
                    {
                        // On failure, CalculatePath has already cleared the queue and notified the
                        // owner.
                        if (!CalculatePath(pathDestination))
                            return true;
                    }
                }
            }

            // Every half second the current segment is checked. A NavMesh raycast hit, or a link
            // on the segment that is not activated, triggers a repath to the same location.
            if (unit.HalfSecTimer() && !isOnOffMeshLink)
            {
                // At the first corner the segment starts from the unit's position, because there
                // is no previous corner.
                tmpLinkKey.startPos = unit.currentWaypointIndex > 0 ? unit.pathBuffer.corners[unit.currentWaypointIndex - 1] : unit.transform.position;
                tmpLinkKey.endPos = unit.pathBuffer.corners[unit.currentWaypointIndex];
                NavMeshHit hit;
                if (NavMesh.Raycast(tmpLinkKey.startPos, tmpLinkKey.endPos, out hit, unit.GetNavMask()))
                {
                    CalculatePath(currentTask.location);
                }
                else
                {
                    NavLinkType res = NavLinkType.FindNavLink(tmpLinkKey);
                    if (res != null && !res.link.activated)
                    {
                        CalculatePath(currentTask.location);
                    }
                }
            }

            // When a leg breaks during the move, the task is appended to the queue again and this
            // call returns true. Start, when it runs for that task, takes a new snapshot of the
            // leg state and recomputes the move animation and speed.
            if (unit.charInfo.status.leftLegBroken || unit.charInfo.status.rightLegBroken)
            {
                //Don't do like this always.
                if (!legWasBroken)
                {
                    unit.taskQueue.Add(currentTask);
                    return true;
                }
            }

            // Tilts the indicator to the ground normal under the unit while keeping its yaw, and
            // copies that rotation to the target and sneak indicators.
            unit.indicator.transform.rotation =
                Quaternion.FromToRotation(Vector3.up, unit.lastGroundHit.normal) *
                Quaternion.Euler(0, unit.indicator.transform.rotation.eulerAngles.y, 0);
            unit.targetIndicator.transform.rotation = unit.indicator.transform.rotation;
            unit.sneakIndicator.transform.rotation = unit.indicator.transform.rotation;

            //Skip move action if we can shoot our target
            if (currentTask.targetEntity != null && unit.activeWeaponController != null && unit.IsActionPending(Action.Aim))
            {
                bool tooClose, tooFar;
                // A null activeWeaponController is excluded above, before this call is made.
                unit.activeWeaponController.ValidateRange(unit, currentTask.targetEntity, out tooClose, out tooFar, 0.8f);
                if (unit.activeWeaponController != null && !tooFar && !tooClose && LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID))
                {
                    return true;
                }
            }
            return false;
        }

        public static Task CreateTask(Vector3 location, bool walk)
        {
            return new Task(Action.Move, location, walk);
        }

        public static Task CreateTask(Vector3 location, DestructibleEntity entity, bool walk)
        {
            return new Task(Action.Move, location, entity, walk);
        }

        /// <returns>Whether a path was successfully calculated</returns>
        public bool CalculatePath(Vector3 targetPos)
        {
            currentTask.location = targetPos;
            unit.currentWaypointIndex = 0;

            Vector3 startPos = unit.transform.position;
            if (!Utilities.IsValidNavGraphPos(startPos))
            {
                startPos = Utilities.GetNearestNavmeshPoint(unit.transform.position);
                unit.Teleport(startPos, unit.transform.rotation);
            }

            bool ret = NavMesh.CalculatePath(startPos, targetPos, unit.GetNavMask(), unit.pathBuffer);
            if (!ret || unit.pathBuffer.status != NavMeshPathStatus.PathComplete)
            {
                unit.ClearTaskQueue(Action.Stop);
                if (unit.ownerPlayer != null)
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.NoPath, string.Empty, -1);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rotates towards a certain direction, respecting turning speed
        /// </summary>
        /// <returns>Magnitude of the remaining angle</returns>
        protected float RotateTowards(Vector3 targetDir)
        {
            targetDir.y = 0;
            if (targetDir == Vector3.zero || targetDir.magnitude < 0.1)
            {
                return -1;
            }

            var nextForward = Vector3.RotateTowards(unit.transform.forward, targetDir, unit.charInfo.GetTurnSpeed() * Time.deltaTime, 0.0f);

            unit.transform.rotation = Quaternion.LookRotation(nextForward);

            return Vector3.Angle(unit.transform.forward, targetDir);
        }

        /// <summary>
        /// Derives slot, blend, anim speed and maxSpeed from the current stance and walk flag. It
        /// re-blends only when the slot, weapon pose or stance differs, so repeated calls do not
        /// restart the clip.
        /// </summary>
        public void PlayAnimation(float startTime = 0f)
        {
            AnimationSlot currentSlot;
            float animSpeed = 1.0f;
            unit.charInfo.CalculateMove(unit.currentStance, walk, out currentSlot, out blend, out animSpeed, ref unit.maxSpeed);

            if (currentSlot != unit.animControl.GetCurrentAnimationData().slot
                || unit.animControl.GetCurrentAnimationData().weaponType != unit.GetCurrentWeaponType()
                || unit.currentStance != unit.animControl.GetCurrentAnimationData().stance)
            {
                unit.BlendAnimations(currentSlot, unit.currentStance, unit.GetCurrentWeaponType(),
                                     AttackType.None, blend, startTime, animSpeed);
            }
        }

        /// <summary>
        /// No unity pathing, we move ourselves
        /// </summary>
        /// <returns>Whether destination has been reached</returns>
        public bool ManualMove()
        {
            if (unit.pathBuffer != null)
            {
                var position = unit.transform.position;
                var corners = unit.pathBuffer.corners;

                var distance = Utilities.HorizontalSqrDistance(corners[unit.currentWaypointIndex], position);

                //Reached our destenation
                if (unit.currentWaypointIndex >= corners.Length - 1 && distance <= endReachedDistance * endReachedDistance)
                {
                    return true;
                }

                //Determine whether we close enough, so we pick next waypoint
                if (unit.currentWaypointIndex < corners.Length - 1 && distance < pickNextWaypointDist * pickNextWaypointDist)
                {
                    unit.currentWaypointIndex++;
                    if (unit.currentWaypointIndex > 0)
                    {
                        tmpLinkKey.startPos = unit.pathBuffer.corners[unit.currentWaypointIndex];
                        tmpLinkKey.endPos = unit.pathBuffer.corners[unit.currentWaypointIndex - 1];
                        currentLink = NavLinkType.FindNavLink(tmpLinkKey);
                        isOnOffMeshLink = currentLink != null;
                    }
                }

                Vector3 diff = corners[unit.currentWaypointIndex] - position;

                // Direction we want to move along

                float moveDistance = unit.maxSpeed * Time.deltaTime;

                // Clamps the step so it does not overshoot the corner. With maxSpeed 4 and a
                // deltaTime of 0.02 the step is 0.08; with 0.05 left, it moves 0.05.
                if (diff.magnitude < moveDistance)
                {
                    moveDistance = diff.magnitude;
                }


                //Rotate the unit
                RotateTowards(diff);

                //Move us towards our destination
                Vector3 newVel = diff.normalized * moveDistance;

                //Respect other units while walking
                newVel = HandleUnitCollision(newVel);
                // The collision check uses the position after steering; only consecutive blocked
                // time counts, because any free step resets the counter.
                if (CheckUnitCollision(unit.transform.position + newVel))
                {
                    collisionCounter += Time.deltaTime;
                }
                else
                {
                    collisionCounter = 0;
                }

                if (collisionCounter > 1)
                {
                    //To prevent deadlock between two units of the same team
                    unit.taskQueue.Insert(0, currentTask);
                    return true;
                }

                unit.lastVelocity = newVel;
                // The new position is projected onto the ground by RayCastGround rather than set
                // directly.
                unit.transform.position = unit.RayCastGround(unit.transform.position + newVel);
            }
            return false;
        }

        /// <summary>
        /// Prunes dead units and those farther than sqrt(1.5) × the sum of radii (with radii of 0.5
        /// each, about 1.22 units), stepping i back after each RemoveAt so the next element is not
        /// skipped. Steering applies only while the current position overlaps someone.
        /// </summary>
        public Vector3 HandleUnitCollision(Vector3 originalVelocity)
        {
            /// REMOVE DEAD AND DISTANT COLLIDING UNITS
            for (int i = 0; i < unit.collidingUnits.Count; i++)
            {
                if (!unit.collidingUnits[i].IsAlive())
                {
                    unit.collidingUnits.RemoveAt(i);
                    i--;
                }
                else if (Vector3.SqrMagnitude(unit.collidingUnits[i].transform.position - unit.transform.position) >
                         Mathf.Pow(unit.capsule.radius + unit.collidingUnits[i].capsule.radius, 2) * 1.5f)
                {
                    //Colliding units should maxmim have twice the radius
                    unit.collidingUnits.RemoveAt(i);
                    i--;
                }
            }

            /// CONVERT LEFTOVER COLLIDERS TO DYNAMIC COLIDERS
            if (CheckUnitCollision(unit.transform.position))
            {
                ///CHECK IF WE CAN SEE PAST OUR OBFSTICLE ON EITHER SIDE IN PERPENDICULAR DIRECTION
                if (unit.TenthSecTimer())
                {
                    canAvoidLeft = !NavMesh.Raycast(unit.transform.position, unit.transform.position - unit.transform.right * unit.capsule.radius * 2, out NavMeshHit hitLeft,
                        unit.GetNavMask());
                    canAvoidRight = !NavMesh.Raycast(unit.transform.position, unit.transform.position + unit.transform.right * unit.capsule.radius * 2, out NavMeshHit hitRight,
                        unit.GetNavMask());
                }


                ///DEPENETRATE
                Vector3 tentativeVelocity = unit.transform.position + originalVelocity;
                // Depenetrate runs twice, the second pass starting from the first pass's result,
                // to resolve overlaps the first push created or left.
                tentativeVelocity = Depenetrate(tentativeVelocity, originalVelocity);
                tentativeVelocity = Depenetrate(tentativeVelocity, originalVelocity);

                ///MOVEMENT TO APPLY - (AFTER DEPENETRATION)
                Vector3 toMove = (tentativeVelocity - unit.transform.position).normalized * originalVelocity.magnitude;
                ///CHECK IF DEPENGTRACLED MOVES US INTO A BLOCKING WALL, IF SO PREVENT THAT
                if (NavMesh.Raycast(unit.transform.position, unit.transform.position + toMove, out NavMeshHit hit, unit.GetNavMask()))
                {
                    toMove = (hit.position - unit.transform.position) * 0.99f;
                    toMove += hit.normal * 0.1f;
                }

                return toMove;
            }
            else
            {
                return originalVelocity;
            }
        }

        /// <summary>
        /// Predicts each other unit's next position by adding its lastVelocity. Dead and ragdolled
        /// units are ignored, and so are teammates whose moving state differs from this unit's.
        /// Enemies, and teammates in the same state, block when closer than the sum of radii.
        /// </summary>
        private bool CheckUnitCollision(Vector3 newPosition)
        {
            for (int i = 0; i < unit.collidingUnits.Count; i++)
            {
                UnitController otherUnit = unit.collidingUnits[i];
                if (!otherUnit.IsAlive() || otherUnit.isRagdoll || (otherUnit.IsMoving() != unit.IsMoving() && otherUnit.team == unit.team)) continue;

                float minDist = unit.capsule.radius + otherUnit.capsule.radius;

                if ((newPosition - (otherUnit.transform.position + otherUnit.lastVelocity)).sqrMagnitude < Math.Pow(minDist, 2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a corrected position. The teammate skip here also treats an attacking unit as
        /// moving, so a teammate that is attacking blocks this unit while it moves.
        /// </summary>
        private Vector3 Depenetrate(Vector3 newPosition, Vector3 desiredVelocity)
        {
            var retPosition = newPosition;
            for (int i = 0; i < unit.collidingUnits.Count; i++)
            {
                UnitController otherUnit = unit.collidingUnits[i];
                //NOTE: |A| != |B| ==> A || B ------ SEEMS WEIRD YES, IT IS A HACK
                if (!otherUnit.IsAlive() || otherUnit.isRagdoll || ((otherUnit.IsMoving() || otherUnit.IsAttacking()) != unit.IsMoving() && otherUnit.team == unit.team)) continue;

                float minDist = unit.capsule.radius + otherUnit.capsule.radius;

                // When another unit stands on the current corner (within its radius / √2) and this
                // unit is within sqrt(1.5) × minDist of that corner, this unit skips ahead to the
                // next corner if it can see it. Otherwise it aligns its velocity with the current
                // path segment.
                if (Vector3.SqrMagnitude(unit.pathBuffer.corners[unit.currentWaypointIndex] - unit.transform.position) < 1.5f * (minDist * minDist)
                    && Vector3.SqrMagnitude(unit.pathBuffer.corners[unit.currentWaypointIndex] - otherUnit.transform.position) < otherUnit.capsule.radius * otherUnit.capsule.radius / 2)
                {
                    //Check if we can go to the next waypoint, if this is the case, just do it.
                    if (unit.currentWaypointIndex < unit.pathBuffer.corners.Length - 1
                        && !NavMesh.Raycast(unit.transform.position, unit.pathBuffer.corners[unit.currentWaypointIndex + 1], out NavMeshHit hit, unit.GetNavMask()))
                    {
                        unit.currentWaypointIndex++;
                    }
                    //Otherwise move along the direction of the current path segment
                    else if (unit.currentWaypointIndex > 0)
                    {
                        desiredVelocity = (unit.pathBuffer.corners[unit.currentWaypointIndex]
                                           - unit.pathBuffer.corners[unit.currentWaypointIndex - 1]).normalized * desiredVelocity.magnitude;
                    }
                }

                var diff = retPosition - (otherUnit.transform.position + otherUnit.lastVelocity);

                var diffAngle = Vector3.Angle(desiredVelocity, otherUnit.transform.position - unit.transform.position);
                // Only overlapping units within 120 degrees of the travel direction push. Within
                // 45 degrees the unit sidesteps around the other unit, preferring left over right,
                // and stays put if neither side is open. Wider angles push along the separation
                // blended with travel, at 90% of the overlap: minDist 1 and a gap of 0.6 push
                // 0.36.
                if (diff.sqrMagnitude < Math.Pow(minDist, 2) && diffAngle < 120)
                {
                    if (diffAngle < 45)
                    {
                        if (canAvoidLeft)
                        {
                            retPosition = otherUnit.transform.position + (-unit.transform.right + desiredVelocity.normalized).normalized * (minDist - diff.magnitude) * 0.9f;
                        }
                        else if (canAvoidRight)
                        {
                            retPosition = otherUnit.transform.position + (unit.transform.right + desiredVelocity.normalized).normalized * (minDist - diff.magnitude) * 0.9f;
                        }
                    }
                    else
                    {
                        retPosition += (diff.normalized + desiredVelocity.normalized).normalized * (minDist - diff.magnitude) * 0.9f;
                    }
                }
            }
            return retPosition;
        }
    }

    [Serializable]
    public partial class ClimbLadderAction : AbstractAction
    {
        private bool goUp = false;
        private Vector3 ladderEntry;
        private Vector3 ladderEnd;
        private bool done;
        private bool climbing;
        private bool active;
        public Ladder ladder;
        private float ladderClimbDistance;

        public ClimbLadderAction(UnitController unit) : base(unit)
        {
            action = Action.ClimbLadder;
            concurrentActions = new[] {Action.Switch_Hands};
        }
    }
}
