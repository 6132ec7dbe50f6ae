/*
 * Defines unit actions nested in UnitController. Each constructor sets the action's Action id.
 * Start runs when its task begins. Process is polled every frame using Time.deltaTime and returns
 * true when the action is done. A static CreateTask builds the Task that is queued for the action.
 * IncapacitatedAction works on the unit's health and incapacitationTimer. StartDialogueAction can
 * put a move task and then itself back on the unit's task queue before a dialogue window opens.
 */
using UnityEngine;
using System;
using System.Linq;
using Photon;


public partial class UnitController : DestructibleEntity
{
    #region Action definition

    public partial class StopPushKickAction : AbstractAction
    {
        /// <summary>
        /// Neither method accepts any reason, so this action can never be interrupted and its task
        /// can never be cancelled.
        /// </summary>
        public override bool CanBeInterrupted(Action reason)
        {
            return false;
        }

        public override bool CanCancelTask(Action reason)
        {
            return false;
        }

    }

    [System.Serializable]
    public class SwitchAimTargetAction : AbstractAction
    {

        public SwitchAimTargetAction(UnitController unit)
            : base(unit)
        {
            action = Action.Switch_AimTarget;
            concurrentActions = new Action[] { Action.Reload, Action.Aim, Action.BuildItem, Action.Change_Stance, Action.ClimbLadder, Action.Move, Action.UseDoor, Action.Use_Item, Action.Use_Skill, Action.Use_switch, Action.KnockedOut, Action.Incapacitated };
        }

        public override bool Start()
        {
            // The limb from the task is passed as an int aim index and synced right away; Start
            // returns false after doing all of the action's work.
            unit.activeWeaponController.SetAimTarget((int)currentTask.limb);
            unit.activeWeaponController.SynchWeapon();
            return false;
        }

        public static Task CreateTask(Limb limb)
        {
            return new Task(Action.Switch_AimTarget, limb);
        }
    }

    [System.Serializable]
    public class IncapacitatedAction : AbstractAction
    {
        private float textTimer;
        private float getUpTimer;
        private bool done;

        public IncapacitatedAction(UnitController unit)
            : base(unit)
        {
            action = Action.Incapacitated;
        }

        public override bool Start()
        {
            // Health goes to -50, a 60-second bleed-out timer starts, and the first Incapacitated
            // system event goes out once textTimer runs out.
            unit.charInfo.status.currentHealth = -50;
            unit.incapacitationTimer = 60f;
            textTimer = 10f;
            getUpTimer = 0f;
            done = false;

            return true;
        }

        public override bool Process()
        {
            // The bleed-out clock only runs while the unit is ragdolled, so it pauses once the
            // unit starts getting up.
            if (unit.isRagdoll) {
                unit.incapacitationTimer -= Time.deltaTime;
            }
            if (unit.incapacitationTimer <= 0f) {
                // When the timer reaches zero, Die is sent to all clients and the action ends.
                unit.photonView.RPC("Die", PhotonTargets.All, Vector3.zero, true, 1, false, 1);

                return true;
            }

            // The Incapacitated event is first sent after 10 seconds, then repeats every 15
            // seconds.
            textTimer -= Time.deltaTime;
            if (textTimer < 0) {
                textTimer = 15;
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.Incapacitated, string.Empty, unit.team);
            }

            // Once the unit counts as alive again, getUpTimer starts counting. If it is still
            // ragdolled, health becomes 10% of max (200 max HP gives 20) and the ragdoll is turned
            // off on every client.
            if (unit.IsAlive()) {
                getUpTimer += Time.deltaTime;
                if (unit.isRagdoll) {
                    unit.charInfo.status.currentHealth = unit.GetMaxHP() * 0.1f;
                    unit.photonView.RPC("DisableRagDoll", PhotonTargets.All);
                }
            }

            // If unit finished getting up OR 10 seconds since he started getting up exceeded, done!
            return (done || getUpTimer >= 10);
        }

        public override void OnAnimationEnd(AnimationData animData)
        {
            // Finishing either get-up animation marks the action done.
            if (animData.slot == AnimationSlot.Get_Up_From_Back || animData.slot == AnimationSlot.Get_Up_From_Belly) {
                done = true;
            }
        }

        public override void Stop()
        {
            unit.incapacitationTimer = 0f;
        }

        public override bool CanBeInterrupted(Action reason)
        {
            // Only another incapacitation or a knock-out may interrupt this action or cancel its
            // task.
            return reason == Action.Incapacitated || reason == Action.KnockedOut;
        }

        public override bool CanCancelTask(Action reason)
        {
            return reason == Action.Incapacitated || reason == Action.KnockedOut;
        }

        public static Task CreateTask()
        {
            return new Task(Action.Incapacitated);
        }
    }

    [System.Serializable]
    public class StartDialogueAction : AbstractAction
    {
        private Entity targetEntity;

        public StartDialogueAction(UnitController unit)
            : base(unit)
        {
            action = Action.Start_Dialogue;
        }

        public override bool Start()
        {
            // If no entity has the task's id, Start ends with false.
            targetEntity = Utilities.FindEntityById(currentTask.netId);
            if (targetEntity == null) {
                return false;
            }

            Vector3 reachPosition = Utilities.GetReachPosition(targetEntity, unit);
            // If the target is out of reach and a valid reach position exists, a move task and
            // then this same task are queued, so the dialogue is tried again after arrival. With
            // no valid position, the hearing-distance check decides.
            if (!unit.IsEntityInReach(targetEntity) && !reachPosition.Equals(Utilities.INVALID_POSITON)) {
                unit.taskQueue.Add(MoveAction.CreateTask(reachPosition, currentTask.walk));
                unit.taskQueue.Add(currentTask);
                return false;
            }

            // Within hearing range, a dialogue opens when the target has any topic active for the
            // owner's units. Otherwise a recruit master opens its window. Start returns true in
            // all of these cases.
            if (Vector3.Distance(unit.transform.position, targetEntity.transform.position) <= unit.charInfo.GetHearingDistance()) {
                Dialogue dialogue = targetEntity.GetDialogue();
                if (dialogue != null && dialogue.GetActiveTopics(GameManager.GetInstance().FindPlayerInfo(unit.GetOwnerPlayerID()).units).Count > 0) {
                    GUIManager.GetInstance().gameGUI.OpenDialogue(targetEntity, string.Empty);
                } else if (targetEntity is UnitController && ((UnitController)targetEntity).isRecruitMaster) {
                    GUIManager.GetInstance().gameGUI.OpenRecruitMasterWindow();
                }

                return true;
            } else {
                GameManager.GetInstance().SendSystemEvent(unit.photonView.viewID, SystemEvent.TargetTooFar, string.Empty, -1);
                return false;
            }
        }

        public override bool Process()
        {
            // The action ends once the unit's rotation toward the target returns below 5 and, if
            // the target is a unit, its rotation back does too.
            return unit.RotateTowards(targetEntity.transform.position) < 5f && (!(targetEntity is UnitController) || ((UnitController)targetEntity).RotateTowards(unit.transform.position) < 5f);
        }

        public static Task CreateTask(int entityId, bool walk)
        {
            return new Task(Action.Start_Dialogue, entityId, walk);
        }
    }

    #endregion
}
