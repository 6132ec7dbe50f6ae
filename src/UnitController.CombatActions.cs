/*
 * Runs a unit's ladder climbing, aiming, attacking and item use as task actions, each with a Start
 * that checks conditions and a per-frame Process that reports when it has finished. When a
 * condition fails, Start often puts prerequisite tasks such as a move or a reload into
 * unit.taskQueue and returns false. Aiming plays a windup animation, and when the windup ends it
 * inserts an Attack task at the front of the queue. Attacking replays a release animation once per
 * shot and fires on the "DoShoot" animation event. While the target lives, it then appends another
 * Aim task, so aim and attack alternate. The actions share the unit's task queue, its current
 * target set through SetTarget, and the visibility of its equipped item, which is toggled by RPC
 * on all clients.
 */
using ExitGames.Client.Photon;
using System;
using System.Linq;
using UnityEngine;

public partial class UnitController : DestructibleEntity
{
    public partial class ClimbLadderAction : AbstractAction
    {
        /// <summary>
        /// Resets the three phase flags so a reused instance starts again from the waiting phase,
        /// then finds the ladder, the climb direction and the entry and end points.
        /// </summary>
        public override bool Start()
        {
            done = false;
            climbing = false;
            active = false;

            ladder = (Ladder)Utilities.FindEntityById(currentTask.netId);

            // If no entity matches the task's id, or it is not a Ladder, the action does not
            // start.
            if (ladder == null)
            {
                return false;
            }

            // Climbs up when the unit is below the ladder's midpoint. For example, a ladder at y=0
            // with height 4 has its midpoint at 2, so a unit at y=0.5 climbs up and a unit at y=4
            // climbs down.
            goUp = ladder.transform.position.y + ladder.ladderHeight / 2.0f > unit.transform.position.y;
            // This distance, taken from the shown armor's model properties, moves the entry and
            // end points out along the ladder's forward axis, so the unit climbs in front of the
            // rungs rather than inside them.
            ladderClimbDistance = unit.shownEquipedArmor.GetActiveInstance().armorModelProperties.ladderClimbDistance;

            if(goUp)
            {
                // Going up, the entry is at the ladder base and the end is ladderHeight above it.
                // Going down swaps the two, and both points keep the same forward offset.
                ladderEntry = ladder.transform.position + ladder.transform.forward * ladderClimbDistance;
                ladderEnd = ladder.transform.position + ladder.transform.up * ladder.ladderHeight + ladder.transform.forward * ladderClimbDistance;
            }
            else
            {
                ladderEntry = ladder.transform.position + ladder.transform.up * ladder.ladderHeight + ladder.transform.forward * ladderClimbDistance;
                ladderEnd = ladder.transform.position + ladder.transform.forward * ladderClimbDistance;
            }

            // When the queue point cannot be reached directly, the code tries a random reachable
            // point near it. It then puts a move there at index 0 and this same task at index 1,
            // so Start runs again after the move finishes.
            Vector3 queue = ladder.GetQueuePosition(unit, goUp);
            if (!unit.IsPositionInReach(queue))
            {
                Vector3 alternative = Utilities.GetRandomReachableApproachPointNearPosition(queue, unit);
                // If no alternative is found, the move still targets the original queue point.
                if (!alternative.IsInvalid()) queue = alternative;

                unit.taskQueue.Insert(0, MoveAction.CreateTask(queue, currentTask.walk));
                unit.taskQueue.Insert(1, currentTask);
                return false;
            }

            // The unit idles in place until the ladder's CanStartClimbing accepts it in Process.
            unit.PlayAnimation(AnimationSlot.Idle, unit.currentStance, unit.GetCurrentWeaponType());
            return true;
        }

        /// <summary>
        /// Moves through three phases: waiting for the ladder (active false), walking and turning
        /// onto the entry point (climbing false), and climbing followed by walking to the exit.
        /// Each call does at most one phase step, and it returns true only on the frame that sets
        /// done.
        /// </summary>
        public override bool Process()
        {
            if (!active)
            {
                // While CanStartClimbing refuses, every frame simply asks again, and the unit
                // stays idle.
                bool success = ladder.CanStartClimbing(unit);
                active = success;

                if (success)
                {
                    if (goUp)
                    {
                        unit.PlayAnimation(AnimationSlot.Climb, Stance.Stand, WeaponType.None);
                    }
                    else
                    {
                        unit.PlayAnimation(AnimationSlot.Climb, Stance.Stand, WeaponType.None, AttackType.None, 0, -1);
                    }

                    // The equipped item is hidden on all clients for the whole climb. It is shown
                    // again when the climb finishes or when a knockout interrupts it.
                    unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
                }
            }
            else if (!climbing)
            {
                // Keeps approaching until the unit is within 0.01 horizontally of the entry and
                // within 10 degrees of facing the ladder (opposite the ladder's forward). The
                // position check ignores height, but the movement below also moves the unit
                // vertically toward the entry.
                if (Utilities.HorizontalDistance(unit.transform.position, ladderEntry) > 0.01f || Quaternion.Angle(unit.transform.rotation, Quaternion.LookRotation(-ladder.transform.forward)) > 10.0f)
                {
                    // The look target is one unit past the ladder on the far side from the entry,
                    // so turning toward it makes the unit face the rungs.
                    unit.RotateTowards(ladder.transform.position - ladder.transform.forward);

                    Vector3 difference = ladderEntry - unit.transform.position;
                    // The step is capped at 3 units per second and at the remaining distance, so
                    // the unit never overshoots. For example, with 0.05 left and deltaTime 0.02,
                    // the 0.06 step is cut to 0.05.
                    unit.transform.position += difference.normalized * Mathf.Min(difference.magnitude, 3f * Time.deltaTime);
                }
                else
                {
                    climbing = true;
                }
            }
            else if (climbing)
            {
                // Climbing continues until the unit's height passes ladderEnd.y in the direction
                // of travel. Only height is compared, so horizontal drift does not end the climb.
                if ((goUp && unit.transform.position.y < ladderEnd.y) || (!goUp && unit.transform.position.y > ladderEnd.y))
                {
                    Vector3 direction = goUp ? ladder.transform.up : -ladder.transform.up;

                    // The step length comes from the animator's root-motion delta for this frame.
                    // If the climb animation produced no motion, the step falls back to 3 units
                    // per second (0.06 at deltaTime 0.02).
                    float speed = unit.animControl.animator.deltaPosition.magnitude;
                    if (speed == 0)
                    {
                        speed = 3f * Time.deltaTime;
                    }

                    unit.transform.position += direction * speed;
                }
                else if (Vector3.Distance(unit.transform.position, ladder.GetExitPosition(goUp)) > 0.5f)
                {
                    // Past the end height, the unit walks at maxSpeed toward the ladder's exit
                    // position until it is within 0.5. It borrows the Move action's animation,
                    // even though no Move task is running.
                    MoveAction moveAction = (MoveAction)unit.GetActionInstance(Action.Move);
                    moveAction.PlayAnimation();

                    float speed = unit.maxSpeed;
                    Vector3 direction = (ladder.GetExitPosition(goUp) - unit.transform.position).normalized;
                    unit.transform.position += direction * speed * Time.deltaTime;
                }
                else
                {
                    // Clearing active and climbing lets the same instance start from the waiting
                    // phase next time. A nearby random reachable point replaces the exit only when
                    // no Move is already pending.
                    done = true;
                    active = false;
                    climbing = false;

                    Vector3 exitPosition = ladder.GetExitPosition(goUp);
                    Vector3 alternative = Utilities.GetRandomReachableApproachPointNearPosition(exitPosition, unit);
                    if (!alternative.IsInvalid() && !unit.IsActionPending(Action.Move)) exitPosition = alternative;

                    // The done block below also inserts a move at index 0. That move ends up ahead
                    // of this one, so the unit first heads to the exact exit position.
                    unit.taskQueue.Insert(0, MoveAction.CreateTask(exitPosition, currentTask.walk));
                }
            }

            if (done)
            {
                // Tells the ladder this unit has finished, then shows the equipped item again on
                // all clients.
                ladder.DoneClimbing(unit);
                unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);

                Vector3 exit = ladder.GetExitPosition(goUp);
                unit.taskQueue.Insert(0, MoveAction.CreateTask(exit, currentTask.walk));
            }

            return done;
        }

        /// <summary>
        /// A knockout or incapacitation always interrupts the climb; it releases the ladder and
        /// restores item visibility first. Any other reason is refused once CanStartClimbing has
        /// succeeded, because active stays true from then until the climb finishes.
        /// </summary>
        public override bool CanBeInterrupted(Action reason)
        {
            if (reason == Action.KnockedOut || reason == Action.Incapacitated)
            {
                unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, true);
                ladder.DoneClimbing(unit);
                return true;
            }
            return !active;
        }

        /// <summary>
        /// Start later finds the ladder through the task's netId, and the walk flag is read back
        /// from the task for every move this action queues.
        /// </summary>
        public static Task CreateTask(int ladderId, bool walk)
        {
            return new Task(Action.ClimbLadder, ladderId, walk);
        }
    }

    [System.Serializable]
    public class AimAction : AbstractAction
    {
        /// <summary>
        /// Set when the windup could not start because the weapon was cooling down. Process then
        /// starts the windup on the first frame the cooldown is over.
        /// </summary>
        private bool coolDown = false;
        /// <summary>
        /// Becomes true only when the windup animation ends, and Process needs it to finish.
        /// </summary>
        private bool done = false;

        public AimAction(UnitController unit) : base(unit)
        {
            action = Action.Aim;
            concurrentActions = new Action[] { Action.Switch_FireModeSlot1, Action.Switch_FireModeSlot2 };
        }

        /// <summary>
        /// Checks, in order: an active weapon exists; the target entity is alive, destructible and
        /// visible; it is in range; and there is ammo. Each failure returns false. Most failures
        /// clear the unit's target, and some send a system event to explain why.
        /// </summary>
        public override bool Start()
        {
            if (unit.activeWeaponController == null)
            {
                return false;
            }

            done = false;

            if (currentTask.targetEntity != null)
            {
                if (!currentTask.targetEntity.IsAlive())
                {
                    unit.SetTarget(0);
                    return false;
                }

                if (currentTask.targetEntity.indestructible)
                {
                    return false;
                }

                // The target counts as lost when line of sight fails, or when it is sneaking and
                // is an enemy. A sneaking friendly unit can still be aimed at.
                if (!LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID) || (currentTask.targetEntity.IsSneaking() && GameManager.GetInstance().IsEnemy(unit, currentTask.targetEntity)))
                {
                    GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetLost);
                    unit.SetTarget(0);
                    return false;
                }

                bool isTooClose = false;
                bool isTooFar = false;

                // Only the out flags are used here; the method's return value is ignored.
                unit.activeWeaponController.ValidateRange(unit, currentTask.targetEntity, out isTooClose, out isTooFar);

                if (isTooFar)
                {
                    // A melee weapon is recognised either by its item type or by the mode's skill.
                    // AI units move to the attack reach position, with this aim re-inserted after
                    // the move. Player-controlled units just fail, keeping their target and
                    // getting no event.
                    if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                    {
                        if (unit.enableAI)
                        {
                            Vector3 reachPos = Utilities.GetAttackReachPosition(currentTask.targetEntity, unit, unit.activeWeaponController.GetCurrentMode());
                            unit.taskQueue.Insert(0, MoveAction.CreateTask(reachPos, currentTask.targetEntity, false));
                            unit.taskQueue.Insert(1, currentTask);
                        }
                        return false;
                    }
                    else
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooFar);
                        unit.SetTarget(0);
                        return false;
                    }
                }
                else if (isTooClose && currentTask.targetEntity != unit)
                {
                    if (unit.enableAI)
                    {
                        // Backs away along the line from the target through the unit. The offset
                        // is not normalised, so it grows with the current separation. For example,
                        // with the unit at (0,0,0), the target at (1,0,0) and minRange 2, the
                        // point is (-3,0,0).
                        Vector3 attackPosition = unit.transform.position + (unit.transform.position - currentTask.targetEntity.transform.position) * (unit.activeWeaponController.GetCurrentMode().minRange + 1.0f);
                        Vector3 reachPos = Utilities.GetReachableApproachPointNearPosition(attackPosition, unit);

                        // If no reachable point exists near the retreat position, nothing is
                        // queued, but the aim still fails.
                        if (!reachPos.IsInvalid())
                        {
                            unit.taskQueue.Insert(0, MoveAction.CreateTask(reachPos, currentTask.targetEntity, false));
                            unit.taskQueue.Insert(1, currentTask);
                        }
                        return false;
                    }
                    else
                    {

                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooClose);
                        unit.SetTarget(0);
                        return false;
                    }
                }
                // Saves the computed aim point in the task, so Process, GetAimBlend and the Attack
                // task created later can use it.
                currentTask.location = Utilities.GetAttackPos(currentTask.targetEntity, unit);
            }
            else
            {
                // An invalid location skips range validation entirely. Here the return value of
                // ValidateRange decides, and the flags only pick which event to send.
                if (!currentTask.location.IsInvalid())
                {
                    bool isTooClose = false;
                    bool isTooFar = false;

                    if (!unit.activeWeaponController.ValidateRange(unit, currentTask.location, out isTooClose, out isTooFar))
                    {
                        unit.SetTarget(0);
                        if (isTooFar)
                        {
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooFar);
                        }
                        else if (isTooClose)
                        {
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooClose);
                        }
                        return false;
                    }
                }
            }

            // A reload is queued before this aim only when the magazine is empty and a reload is
            // possible. In every other out-of-ammo case, the empty-magazine sound plays on all
            // clients and the aim is abandoned.
            if (!unit.activeWeaponController.HasAmmoToShoot(unit.inventory))
            {
                if (unit.activeWeaponController.GetAmmoCount() == 0 && unit.activeWeaponController.CanReload(unit.inventory))
                {
                    unit.taskQueue.Insert(0, ReloadAction.CreateTask());
                    unit.taskQueue.Insert(1, currentTask);
                }
                else
                {
                    unit.activeWeaponController.photonView.RPC("PlayEmptyMagSFX", PhotonTargets.All);
                }

                return false;
            }

            // While the weapon is cooling down, the unit holds a ready pose and coolDown is set,
            // so Process starts the windup later. Otherwise the windup starts at once.
            if (unit.activeWeaponController.IsCoolingDown())
            {
                unit.PlayAnimation(AnimationSlot.Combat_Ready, unit.currentStance, unit.GetCurrentWeaponType());
                coolDown = unit.activeWeaponController.IsCoolingDown();
            }
            else
            {
                PlayAimAnimation();
            }

            if (currentTask.targetEntity != null)
            {
                unit.SetTarget(currentTask.targetEntity.photonView.viewID);
            }

            return true;
        }

        /// <summary>
        /// Each frame: starts the delayed windup, follows a target that has entered a vehicle, and
        /// ends on a dead or lost target. It then turns toward the aim point and finishes once the
        /// windup is over and the facing is close enough.
        /// </summary>
        public override bool Process()
        {
            if (coolDown && !unit.activeWeaponController.IsCoolingDown())
            {
                coolDown = false;
                PlayAimAnimation();
            }

            // A targeted unit that is inside a vehicle is replaced by the vehicle, so aiming
            // follows what can actually be hit.
            if (currentTask.targetEntity is UnitController && ((UnitController)currentTask.targetEntity).currentVehicle != null)
            {
                currentTask.targetEntity = ((UnitController)currentTask.targetEntity).currentVehicle;
            }

            if (currentTask.targetEntity != null)
            {
                if (!currentTask.targetEntity.IsAlive())
                {
                    unit.SetTarget(0);
                    // Returning true ends the aim, and no Attack is queued because the windup did
                    // not complete.
                    return true;
                }
                else if (!LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID) || (currentTask.targetEntity.IsSneaking() && GameManager.GetInstance().IsEnemy(unit, currentTask.targetEntity)))
                {
                    // On loss of sight, an AI melee unit appends a move and this aim task to the
                    // end of the queue, unlike Start, which inserts them at the front. Every other
                    // case clears the target. All of these cases end the action.
                    if (unit.enableAI)
                    {
                        if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                        {
                            var reachPos = Utilities.GetReachPosition(currentTask.targetEntity, unit);
                            unit.taskQueue.Add(MoveAction.CreateTask(reachPos, currentTask.targetEntity, currentTask.walk));
                            unit.taskQueue.Add(currentTask);
                        }
                        else
                        {
                            unit.SetTarget(0);
                        }
                    }
                    else
                    {
                        unit.SetTarget(0);
                    }

                    return true;
                }

                var pos = Utilities.GetAttackPos(currentTask.targetEntity, unit);
                currentTask.location = pos;
            }

            // A zero location means there is no aim point, so no turning happens and the angle
            // stays 0.
            float angle = 0.0f;
            if (currentTask.location != Vector3.zero)
            {
                angle = unit.RotateTowards(currentTask.location);
                // In a vehicle weapon slot, the turret's remaining angle replaces the body's. The
                // mount is picked through the current seat's itemMountPointIndex.
                if (unit.activeHand == InventorySlot.VehicleItem)
                {
                    angle = Utilities.RotateTurretTowards(currentTask.location, unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].turnRate
                                                              , unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].rotY
                                                              , unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].rotX);
                }
            }
            // For example, a remaining angle of -12 keeps the aim running even after the windup
            // has ended. An angle of 8 lets it finish.
            return done && Mathf.Abs(angle) < 10.0f;
        }

        public override void Stop()
        {
            base.Stop();

            // Keeps the target when an Attack is already pending, so the hand-off from aim to
            // attack does not clear it.
            if (!unit.IsActionPending(Action.Attack))
            {
                unit.SetTarget(0);
            }
        }

        public override bool CanCancelTask(Action reason)
        {
            // Cancelling is always allowed, and it drops the unit's target.
            unit.SetTarget(0);
            return true;
        }

        #region static

        public static Task CreateTask(Vector3 location)
        {
            return new Task(Action.Aim, location);
        }

        public static Task CreateTask(DestructibleEntity unit)
        {
            return new Task(Action.Aim, unit);
        }

        #endregion

        /// <summary>
        /// The speed multipliers stack: attack skill speed, then +aimSpeedModifier percent, then
        /// -limb penalty percent. For example, 1.2 × 1.25 × 0.8 = 1.2. The unit's blended windup
        /// and the weapon's own windup play at this same speed, and effect stage 0 is sent to all
        /// clients.
        /// </summary>
        private void PlayAimAnimation()
        {
            var blend = GetAimBlend();

            var attackAnimation = unit.activeWeaponController.GetCurrentMode().attackAnimation;
            var speed = 1f;
            speed *= unit.GetAttackSpeed(unit.activeWeaponController.GetCurrentMode().usedSkill);
            speed *= 1 + (unit.activeWeaponController.GetCurrentProperties().aimSpeedModifier / 100.0f);
            speed *= 1 - (GetAimTimePenalty(unit.activeWeaponController.GetAimTarget()) / 100.0f);
            unit.BlendAnimations(AnimationSlot.Attack_Windup, unit.currentStance, unit.GetCurrentWeaponType(), attackAnimation, blend, 0, speed);
            unit.activeWeaponController.photonView.RPC("PlayAttackFX", PhotonTargets.All, 0);
            unit.activeWeaponController.PlayAnimation(AnimationSlot.Attack_Windup, attackAnimation, 0, speed);
        }

        /// <summary>
        /// Only the first limb in the mask decides the penalty, which is a percentage from the
        /// balance data. Torso, none and any limb not listed give 0.
        /// </summary>
        public int GetAimTimePenalty(Limb targetLimb)
        {
            var targetType = Utilities.GetFirstLimbFromMask(targetLimb);
            switch (targetType)
            {
                case Limb.none:
                case Limb.torso:
                    return 0;
                case Limb.eyes:
                case Limb.head:
                    return AssetDB.GetInstance().balanceData.aimPenaltiesAndBonuses.headAimSpeedPenalty;
                case Limb.leftArm:
                case Limb.rightArm:
                case Limb.leftHand:
                case Limb.rightHand:
                    return AssetDB.GetInstance().balanceData.aimPenaltiesAndBonuses.armAimSpeedPenalty;
                case Limb.leftLeg:
                case Limb.rightLeg:
                case Limb.groin:
                case Limb.leftFoot:
                case Limb.rightFoot:
                    return AssetDB.GetInstance().balanceData.aimPenaltiesAndBonuses.legAimSpeedPenalty;
            }
            return 0;
        }

        /// <summary>
        /// Maps the vertical angle from the unit's first visibility source to the aim point onto a
        /// 0–1 blend: +60 degrees or more gives 0, and -60 degrees or less gives 1. For example, 1
        /// unit up over 1 unit of horizontal distance is 45 degrees, giving (45-60)/(-120) = 0.125.
        /// </summary>
        private float GetAimBlend()
        {
            if (currentTask.targetEntity == null)
            {
                // A melee attack with no target entity uses the middle blend without looking at
                // the location.
                if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                    return .5f;
            }

            var aimDir = currentTask.location - unit.visibility_source[0].position;
            if (aimDir.Equals(Vector3.zero))
                return .5f;

            var aimDir2d = new Vector3(aimDir.x, 0, aimDir.z);

            // With zero horizontal distance, the division gives infinity, so Atan returns 90
            // degrees and the clamp below keeps the blend inside 0.01–0.99.
            var angle = Mathf.Rad2Deg * Mathf.Atan(Mathf.Abs(aimDir.y) / aimDir2d.magnitude);
            if (aimDir.y < 0)
                angle *= -1;

            var blend = Mathf.InverseLerp(60.0f, -60.0f, angle);
            blend = Mathf.Clamp(blend, .01f, .99f);
            return blend;
        }

        /// <summary>
        /// Builds a pitch-only rotation toward the aim point: yaw and roll are zeroed, and only the
        /// X euler angle is kept. If the aim point coincides with the visibility source, it falls
        /// back to the unit's own rotation.
        /// </summary>
        private Quaternion GetLookRotation()
        {
            var aimDir = (currentTask.location - unit.visibility_source[0].position).normalized;
            if (aimDir.Equals(Vector3.zero))
                return unit.transform.rotation;
            var rotation = Quaternion.LookRotation(aimDir);
            var eulers = rotation.eulerAngles;
            eulers = new Vector3(eulers.x, 0, 0);
            rotation = Quaternion.Euler(eulers);
            return rotation;
        }

        /// <summary>
        /// The end of the windup both lets Process finish and puts the Attack task at the front of
        /// the queue. The Attack targets the same entity, or the saved location when there is no
        /// entity.
        /// </summary>
        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Attack_Windup)
            {
                done = true;
                if (currentTask.targetEntity == null)
                {
                    unit.taskQueue.Insert(0, AttackAction.CreateTask(currentTask.location));
                }
                else
                {
                    unit.taskQueue.Insert(0, AttackAction.CreateTask(currentTask.targetEntity));
                }
            }
        }
    }

    [System.Serializable]
    public class AttackAction : AbstractAction
    {
        public AttackAction(UnitController unit) : base(unit)
        {
            action = Action.Attack;
        }

        /// <summary>
        /// Taken from the unit's active weapon at Start. Every later step shoots, resets and
        /// queries this same controller.
        /// </summary>
        internal WeaponController controller;
        private bool done = false;
        /// <summary>
        /// Set from the result of Shoot. Once true, further "DoShoot" events are ignored, turning
        /// stops, and Stop does not abort the shot effects.
        /// </summary>
        private bool doneShooting = false;
        /// <summary>
        /// The point passed to Shoot, refreshed by UpdateTarget at Start and on every Process frame
        /// until shooting is done.
        /// </summary>
        private Vector3 target;
        /// <summary>
        /// Counts finished release animations, which are compared with the mode's shot count to
        /// decide whether to replay or finish.
        /// </summary>
        private int shotLoopCount = 0;

        /// <summary>
        /// Runs the same target checks as AimAction.Start, but appends follow-up tasks to the end
        /// of the queue. After any move, it queues an Aim rather than retrying the attack directly.
        /// </summary>
        public override bool Start()
        {
            done = false;
            shotLoopCount = 0;
            doneShooting = false;

            controller = unit.activeWeaponController;
            if (controller == null)
            {
                return false;
            }

            UpdateTarget();

            if (currentTask.targetEntity != null)
            {
                if (!currentTask.targetEntity.IsAlive())
                {
                    unit.SetTarget(0);
                    return false;
                }

                if (!LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID) || (currentTask.targetEntity.IsSneaking() && GameManager.GetInstance().IsEnemy(unit, currentTask.targetEntity)))
                {
                    if (unit.enableAI)
                    {
                        if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                        {
                            // An AI melee unit moves toward the last known location, not a fresh
                            // reach position, then aims again.
                            unit.taskQueue.Add(MoveAction.CreateTask(currentTask.location, currentTask.targetEntity, currentTask.walk));
                            unit.taskQueue.Add(AimAction.CreateTask(currentTask.targetEntity));
                        }
                        else
                        {
                            GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetLost);
                            unit.SetTarget(0);
                        }
                    }
                    else
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetLost);
                        unit.SetTarget(0);
                    }

                    return false;
                }

                bool isTooClose = false;
                bool isTooFar = false;

                controller.ValidateRange(unit, currentTask.targetEntity, out isTooClose, out isTooFar);

                if (isTooFar)
                {
                    if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                    {
                        if (unit.enableAI)
                        {
                            Vector3 reachPos = Utilities.GetAttackReachPosition(currentTask.targetEntity, unit, unit.activeWeaponController.GetCurrentMode());
                            unit.taskQueue.Add(MoveAction.CreateTask(reachPos, currentTask.targetEntity, false));

                            if (currentTask.targetEntity != null)
                            {
                                unit.taskQueue.Add(AimAction.CreateTask(currentTask.targetEntity));
                            }
                            else
                            {
                                unit.SetTarget(0);
                            }
                        }
                        else
                        {
                            unit.SetTarget(0);
                        }
                    }
                    else
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooFar);
                        unit.SetTarget(0);
                    }

                    return false;
                }
                else if (isTooClose && currentTask.targetEntity != unit)
                {
                    // The reach position is used only when LOSManager.RayCast between the unit and
                    // that point, both raised by half a unit, returns false. Otherwise the unit
                    // reports that the target is too close, even when AI is enabled.
                    Vector3 reachPos = Utilities.GetAttackReachPosition(currentTask.targetEntity, unit, unit.activeWeaponController.GetCurrentMode());

                    if (unit.enableAI && !LOSManager.GetInstance().RayCast(unit.transform.position + Vector3.up / 2.0f, reachPos + Vector3.up / 2.0f))
                    {
                        unit.taskQueue.Add(MoveAction.CreateTask(reachPos, false));

                        if (currentTask.targetEntity != null)
                        {
                            unit.taskQueue.Add(AimAction.CreateTask(currentTask.targetEntity));
                        }
                        else
                        {
                            unit.SetTarget(0);
                        }
                    }
                    else
                    {
                        GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooClose);
                        unit.SetTarget(0);
                    }

                    return false;
                }
            }

            // Effect stage 1 marks the release. Stage 0 is the windup in AimAction and stage 2 is
            // the post-attack.
            controller.photonView.RPC("PlayAttackFX", PhotonTargets.All, 1);

            if (currentTask.targetEntity != null)
            {
                unit.SetTarget(currentTask.targetEntity.photonView.viewID);
            }

            // Only the first release animation starts here. Each further shot's animation is
            // started from OnAnimationEnd.
            PlayShootAnimation();

            return true;
        }

        /// <summary>
        /// Ends early when a living target leaves line of sight. This check, unlike Start, ignores
        /// sneaking. Otherwise it keeps turning toward the refreshed target until the shot
        /// completes, and returns the done flag set by the animation callbacks.
        /// </summary>
        public override bool Process()
        {
            if (currentTask.targetEntity is UnitController && ((UnitController)currentTask.targetEntity).currentVehicle != null)
            {
                currentTask.targetEntity = ((UnitController)currentTask.targetEntity).currentVehicle;
            }

            if ((currentTask.targetEntity != null) && currentTask.targetEntity.IsAlive() && !LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID))
            {
                // Stop runs here before the follow-up tasks are appended, so any reload it queues
                // comes ahead of them.
                Stop();

                if (unit.enableAI)
                {
                    if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                    {
                        unit.taskQueue.Add(MoveAction.CreateTask(currentTask.location, currentTask.targetEntity, currentTask.walk));
                        unit.taskQueue.Add(AimAction.CreateTask(currentTask.targetEntity));
                    }
                }

                return true;
            }

            if (!doneShooting)
            {
                UpdateTarget();
                var rotAngle = unit.RotateTowards(target);
                if (unit.activeHand == InventorySlot.VehicleItem)
                {
                    rotAngle = Utilities.RotateTurretTowards(target, unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].turnRate
                                                              , unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].rotY
                                                              , unit.currentVehicle.weaponMounts[unit.currentVehicle.vehicleData.seats[unit.currentSeat].itemMountPointIndex].rotX);
                }
            }

            return done;
        }

        /// <summary>
        /// A dead, hidden or sneaking-enemy target falls back to the last saved location. A visible
        /// target updates the location, so a later loss still has a recent point to shoot at.
        /// </summary>
        private void UpdateTarget()
        {
            if (currentTask.targetEntity != null)
            {
                if (currentTask.targetEntity != null && (!currentTask.targetEntity.IsAlive() || !LOSManager.GetInstance().CanUnitSeeTarget(unit.photonView.viewID, currentTask.targetEntity.photonView.viewID) || (currentTask.targetEntity.IsSneaking() && GameManager.GetInstance().IsEnemy(unit, currentTask.targetEntity))))
                {
                    target = currentTask.location;
                }
                else
                {
                    target = Utilities.GetAttackPos(currentTask.targetEntity, unit);
                    currentTask.location = target;
                }
            }
            else if (currentTask.location == Vector3.zero)
            {
                // With no entity and a zero location, the shot goes to a point half the mode's
                // maximum range ahead of the weapon instance. For example, maxRange 40 aims 20
                // units along its forward axis.
                target = controller.GetWeaponItem().GetActiveInstance().transform.position + controller.GetWeaponItem().GetActiveInstance().transform.forward * controller.GetCurrentMode().maxRange / 2.0f;
            }
            else
            {
                target = currentTask.location;
            }
        }

        public override void Stop()
        {
            // Queues a reload after the attack when the magazine is empty and the mode uses ammo.
            // Modes that consume nothing never trigger it.
            if (controller.GetAmmoCount() == 0 && controller.GetCurrentMode().ammoConsumptionPerShot > 0)
            {
                unit.taskQueue.Add(ReloadAction.CreateTask());
            }

            // Keeps the target while an Aim is pending, so the aim–attack loop on a living target
            // keeps its target between the two actions.
            if (!unit.IsActionPending(Action.Aim))
            {
                unit.SetTarget(0);
            }

            // If the attack stops before Shoot reported completion, the controller is reset, shot
            // effects are aborted on all clients, and lastShotTime is set to now.
            if (!doneShooting)
            {
                controller.Reset();
                controller.photonView.RPC("AbortShootFX", PhotonTargets.All, false);
                controller.lastShotTime = Time.timeSinceLevelLoad;
            }

            unit.lastFFEntityID = 0;
            unit.lastFFPos = Utilities.INVALID_POSITON;
        }

        public override bool CanCancelTask(Action reason)
        {
            unit.SetTarget(0);
            return true;
        }

        /// <summary>
        /// When the mode has an attack effect, its duration is split evenly across the shots, and
        /// both animations are sped up to fit one shot. For example, 0.9 seconds over 3 shots gives
        /// 0.3 per release. Without an effect, both speeds stay at 1.
        /// </summary>
        private void PlayShootAnimation()
        {
            if (unit.IsAlive())
            {
                var atkAnimSpeed = 1f;
                var aimAnimSpeed = 1f;

                var blend = GetAimBlend();
                var attackAnimation = controller.GetCurrentMode().attackAnimation;
                if (controller.GetCurrentMode().attackFxID != AssetDB.ASSET_ID_NONE)
                {
                    var fx = AssetDB.GetInstance().GetPrefab<SpecialEffect>(controller.GetCurrentMode().attackFxID);

                    var duration = fx.attackDuration;
                    var shotDuration = duration / (float)(controller.GetCurrentMode().shots);

                    //adjust shot animation according to rof
                    atkAnimSpeed = unit.animControl.CalculateAnimationSpeed(shotDuration, AnimationSlot.Attack_Release, unit.currentStance, unit.GetCurrentWeaponType(), attackAnimation);
                    aimAnimSpeed = controller.animControl.CalculateAnimationSpeed(shotDuration, AnimationSlot.Attack_Release, unit.currentStance, unit.GetCurrentWeaponType(), attackAnimation);
                }

                unit.BlendAnimations(AnimationSlot.Attack_Release, unit.currentStance, unit.GetCurrentWeaponType(), attackAnimation, blend, 0, atkAnimSpeed);
                controller.PlayAnimation(AnimationSlot.Attack_Release, attackAnimation, 0, aimAnimSpeed);
            }
        }

        /// <summary>
        /// Plays the post-release animation and sends effect stage 2. The end of this animation is
        /// what sets done in OnAnimationEnd.
        /// </summary>
        private void PlayPostAttackAnimation()
        {
            if (unit.IsAlive())
            {
                var attackAnimation = controller.GetCurrentMode().attackAnimation;
                var speed = unit.GetAttackSpeed(unit.activeWeaponController.GetCurrentMode().usedSkill);
                unit.PlayAnimation(AnimationSlot.Attack_Post_Release, unit.currentStance, unit.GetCurrentWeaponType(), attackAnimation, 0, speed);

                controller.photonView.RPC("PlayAttackFX", PhotonTargets.All, 2);

                controller.PlayAnimation(AnimationSlot.Attack_Post_Release, attackAnimation, 0, speed);
            }
        }

        /// <summary>
        /// Uses the same 60 to -60 degree mapping as the aim windup, so the release pose keeps the
        /// windup's vertical angle.
        /// </summary>
        private float GetAimBlend()
        {
            if (currentTask.targetEntity == null)
            {
                if (unit.activeWeaponController.GetWeaponItem().itemData.itemType == ItemType.MeleeAttack || unit.activeWeaponController.GetCurrentMode().usedSkill == Skill.Melee)
                    return .5f;
            }

            var aimDir = currentTask.location - unit.visibility_source[0].position;
            if (aimDir.Equals(Vector3.zero))
                return .5f;
            var aimDir2d = new Vector3(aimDir.x, 0, aimDir.z);

            var angle = Mathf.Rad2Deg * Mathf.Atan(Mathf.Abs(aimDir.y) / aimDir2d.magnitude);
            if (aimDir.y < 0)
                angle *= -1;

            var blend = Mathf.InverseLerp(60.0f, -60.0f, angle);
            blend = Mathf.Clamp(blend, .01f, .99f);
            return blend;
        }

        /// <summary>
        /// For example, with shots 3, the first two release ends replay the release, and the third
        /// ends the volley. A living target then gets another Aim appended, unless the Special slot
        /// is active. A post-attack effect delays done until its animation ends.
        /// </summary>
        public override void OnAnimationEnd(AnimationData animData)
        {
            if (animData.slot == AnimationSlot.Attack_Release)
            {
                shotLoopCount++;
                if (shotLoopCount >= controller.GetCurrentMode().shots)
                {
                    if (currentTask.targetEntity != null)
                    {
                        if (currentTask.targetEntity.IsAlive())
                        {
                            if (unit.activeHand != InventorySlot.Special) unit.taskQueue.Add(AimAction.CreateTask(currentTask.targetEntity));
                        }

                        if (controller.GetCurrentMode().postAttackFxID != AssetDB.ASSET_ID_NONE)
                        {
                            PlayPostAttackAnimation();
                        }
                        else
                        {
                            done = true;
                        }
                    }
                    else
                    {
                        // Only the location-only branch queues a reload here. For an entity
                        // target, the reload check happens in Stop.
                        if (controller.GetAmmoCount() == 0 && controller.GetCurrentMode().ammoConsumptionPerShot > 0)
                        {
                            unit.taskQueue.Add(ReloadAction.CreateTask());
                        }

                        if (controller.GetCurrentMode().postAttackFxID != AssetDB.ASSET_ID_NONE)
                        {
                            PlayPostAttackAnimation();
                        }
                        else
                        {
                            done = true;
                        }
                    }
                }
                else
                {
                    PlayShootAnimation();
                }
            }
            else if (animData.slot == AnimationSlot.Attack_Post_Release)
            {
                done = true;
            }
        }

        /// <summary>
        /// The "DoShoot" event from the release animation fires the weapon. The local done from
        /// Shoot shadows the field, and the field is set only when Shoot reports both that shooting
        /// is over and that the attack is done.
        /// </summary>
        public override void ProcessAnimationEvent(string eventName)
        {
            if (eventName.Equals("DoShoot") && !doneShooting)
            {
                bool done;
                doneShooting = controller.Shoot(target, currentTask.targetEntity, unit, unit.inventory, out done);
                // After every shot, the weapon state is synced and the loaded-ammo effects are
                // refreshed on all clients.
                controller.SynchWeapon();

                if (doneShooting && done)
                {
                    this.done = true;
                }

                controller.photonView.RPC("UpdateLoadedFX", PhotonTargets.All);
            }
        }

        #region static

        public static Task CreateTask(Vector3 location)
        {
            return new Task(Action.Attack, location);
        }

        public static Task CreateTask(DestructibleEntity unit)
        {
            return new Task(Action.Attack, unit);
        }

        #endregion
    }

    [Serializable]
    public partial class UseItemAction : AbstractAction
    {
        private bool done = false;
        public UseItemAction(UnitController unit) : base(unit)
        {
            action = Action.Use_Item;
        }

        /// <summary>
        /// Looks up the item by the task's second id. If it exists but is out of reach, a move to
        /// its reach position and this task are appended, and the action fails for now. If no item
        /// is found, the use animation plays anyway.
        /// </summary>
        public override bool Start()
        {
            Entity item = Utilities.FindEntityById(currentTask.netId2);
            if (item != null)
            {
                if (!unit.IsEntityInReach(item))
                {
                    unit.taskQueue.Add(MoveAction.CreateTask(Utilities.GetReachPosition(item, unit), currentTask.walk));
                    unit.taskQueue.Add(currentTask);
                    return false;
                }
            }

            // Hides the equipped item on all clients and plays the use animation with no weapon
            // type, then clears done for the new use.
            unit.photonView.RPC("SetEquipedItemVisibility", PhotonTargets.All, false);
            unit.PlayAnimation(AnimationSlot.Use_Item, unit.currentStance, WeaponType.None);

            done = false;
            return true;
        }
    }
}
