/*
 * Tracks which registered entities can see or hear each other and uses that to decide which
 * entities the local player is shown. Each entity gets a RevalInfo keyed by its photon view ID,
 * kept both in revalData for lookup and in revalList for ordered scanning. LateUpdate walks
 * revalList in raycast-limited batches and hands entities that are due to Reval. Reval pairs the
 * entity with every other entry through CheckTarget, then calls HandleShow or HandleHide to keep a
 * two-way graph: detectedUnits and detectedUnitKeys on the observer, detectedBy on the observed.
 * The team and squad queries read that graph to set each entity's visibility, so an entity must be
 * registered before its ID is queried.
 */
using UnityEngine;
using System;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;


[Serializable]
public class LOSManager : Photon.MonoBehaviour {
    /// <summary>
    /// Set in Awake, so GetInstance returns null until this component has woken, and a later Awake
    /// replaces an earlier instance.
    /// </summary>
    private static LOSManager instance;

    /// <summary>
    /// A moving entity that can see or hear is re-evaluated at most once per 0.2 seconds in
    /// LateUpdate, and Reval skips any target re-evaluated within the last 0.2 seconds unless
    /// forced.
    /// </summary>
    public const float HOT_CYCLE = 0.2f; //will check with LOS data with "HOT" cycle or "COLD" so it's useful when update LOS. it valued with 0.2f

    /// <summary>
    /// Counts raycasts, not entities: CheckTarget adds one per raycast. LateUpdate checks the count
    /// before each entity, so one Reval that starts at 99 can run well past 100 before the frame
    /// stops.
    /// </summary>
    private const int REVAL_BATCH_SIZE = 100;
    /// <summary>
    /// Built once in Awake from four named layers; RayCast may add the VisionBlocker layer for a
    /// single call.
    /// </summary>
    private int rayCastLayerMask;
    /// <summary>
    /// Lookup by photon view ID; holds the same RevalInfo objects as revalList.
    /// </summary>
    public Dictionary<int, RevalInfo> revalData;
    /// <summary>
    /// When true, registration and unregistration are logged.
    /// </summary>
    public bool debug;
    /// <summary>
    /// Scratch hit shared between RayCast calls; each call starts its out hit from whatever this
    /// last held.
    /// </summary>
    RaycastHit currentHit = new RaycastHit();
    /// <summary>
    /// True when the previous LateUpdate stopped at the batch limit, so the next frame resumes at
    /// lastRevalInfo's index instead of 0.
    /// </summary>
    internal bool continueFromLast;
    /// <summary>
    /// Same entities as revalData, added and removed together with it.
    /// </summary>
    public List<Entity> allEntities = new List<Entity>();
    /// <summary>
    /// Raycasts made so far in the current LateUpdate; reset to 0 at the start of each frame's
    /// scan.
    /// </summary>
    internal int revalCount;

    Ray ray;
    /// <summary>
    /// Same entries as revalData in registration order, which gives the batch scan a stable
    /// position to resume from.
    /// </summary>
    private List<RevalInfo> revalList;
    /// <summary>
    /// Last entity passed to Reval; LateUpdate resumes its scan from this entry's index.
    /// </summary>
    public RevalInfo lastRevalInfo;

    //When the game admin is watching the game he/she can see ALL units
    public static bool spectateAll;

    /// <summary>
    /// Cleared by RoundStarted and Reset, set by SetLocalSpectator.
    /// </summary>
    public static bool isLocalSpectator = false;

    [Tooltip("Drag entitites in this list to show LOS debug lines for that entity")]
    public List<VisibleEntity> debugList = new List<VisibleEntity>();

    // for disable time node if player sees others.
    public HashSet<VisibleEntity> autoPauseEnemyList = new HashSet<VisibleEntity>();

    public static LOSManager GetInstance() {
        return instance;
    }

    void Awake() {
        instance = this;

        ray = new Ray();

        // Each layer index becomes one bit of the mask, so a hit on any of these four layers can
        // block a ray.
        rayCastLayerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) |
                           (1 << LayerMask.NameToLayer("Entity")) |
                           (1 << LayerMask.NameToLayer("Vehicle")) |
                           (1 << LayerMask.NameToLayer("MiniMap"));

        // Register and UnRegister keep revalData and revalList in step, so both must exist before
        // the first registration.
        revalData = new Dictionary<int, RevalInfo>();
        revalList = new List<RevalInfo>();
        revalList = new List<RevalInfo>();
    }

    /// <summary>
    /// Clears only the spectator flag; the static spectateAll keeps its last value.
    /// </summary>
    public void RoundStarted() {
        isLocalSpectator = false;
    }

    /// <summary>
    /// Runs after every Update, so this frame's movement is already reflected in IsMoving and
    /// positions.
    /// </summary>
    void LateUpdate() {
        //If there's no entities and we're not in game...skip LOS calculation
        if (GUIManager.GetInstance().GetCurrentScreen() != GUIManager.GUIScreen.ingame || GameManager.GetInstance() == null || (GameManager.GetInstance().currentState != GameState.Starting && GameManager.GetInstance().currentState != GameState.Running && GameManager.GetInstance().currentState != GameState.RoundOver))
            return;

        //If we didn't finish from last frame then we go from where we left, otherwise we start from the beginning of the list
        revalCount = 0;

        // IndexOf matches by entityID through RevalInfo.Equals. It returns -1 when lastRevalInfo
        // was unregistered or cleared by Reset, and the scan then restarts at 0.
        int startCountFromOffset = continueFromLast ? revalList.IndexOf(lastRevalInfo) : 0;
        if (startCountFromOffset == -1)
            startCountFromOffset = 0;

        // Cleared here so that only hitting the batch limit in this frame can carry the scan over.
        continueFromLast = false;

        for (int i = startCountFromOffset, j = revalList.Count; i < j; i++) {
            RevalInfo info = revalList[i];

            // Unity's overloaded null check also matches destroyed entities; these are skipped
            // without counting toward the batch.
            if (info.entity == null)
                continue;

            //Set the continue flag to true if we get past the batch lest so we can continue where we left from the next frame
            if (revalCount >= REVAL_BATCH_SIZE) {
                // Entity i is not processed this frame. The resume index is that of lastRevalInfo,
                // the entity revalled just before, which is checked again next frame but only
                // re-revalled if still due.
                continueFromLast = true;
                break;
            }

            //Set the continue flag to false if we are processing the last element so that we can go back to the start of the list in the next frame
            if (i >= revalList.Count - 1) {
                // Reaching the last element with budget left means the next frame starts again
                // from index 0.
                continueFromLast = false;
            }

            //Check to see if this object is a hot object and whether it's time to reval it
            bool movingStatusChanged = (!info.wasMoving && info.entity.IsMoving()) || (info.wasMoving && !info.entity.IsMoving());

            // A reval runs when the entity can sense and is either forced, or moving with its last
            // reval over 0.2 s ago, or whenever it has just started or stopped moving. Example:
            // moving, lastRevalTime 10.0, Time.time 10.25, so 10.2 < 10.25 and it runs. A
            // stationary, unforced entity is never a source here but still appears as a target in
            // others' revals.
            if (((info.entity.CanSee() || info.entity.CanHear()) && (info.forceReval || info.entity.IsMoving() && info.lastRevalTime + HOT_CYCLE < Time.time)) || movingStatusChanged) {
                try {
                    // Forced or motion-change revals pass true, so Reval checks every other entity
                    // regardless of its timing or the cold cycle.
                    Reval(info, info.forceReval || movingStatusChanged);
                } catch (Exception e) {
                    // The exception is logged and the loop goes on, so one failing entity does not
                    // stop the rest of the batch.
                    Debug.LogError(e);
                }
            }
        }
    }

    /// <summary>
    /// Keyed by photonView.viewID; a second registration with the same ID is ignored.
    /// </summary>
    public void RegisterVisibleEntity(VisibleEntity entity) {
        if (debug) {
            Debug.Log("Registering " + entity + " " + entity.photonView.viewID);
        }

        int key = entity.photonView.viewID;

        if (!revalData.ContainsKey(key)) {
            // The constructor does not store its time argument, so lastRevalTime starts at 0.
            // forceReval is only consumed once the entity can see or hear, or its moving state
            // changes.
            RevalInfo info = new RevalInfo(key, Time.time, entity);
            info.forceReval = true;
            revalData.Add(key, info);
            revalList.Add(info);
            allEntities.Add(entity);
        }
    }

    /// <summary>
    /// Removes the entity and both sides of every graph edge touching it, without changing any
    /// other entity's visibility.
    /// </summary>
    public void UnRegisterVisibleEntity(VisibleEntity entity) {
        if (debug) {
            Debug.Log("UnRegistering " + entity);
        }

        int key = entity.photonView.viewID;

        if (revalData.ContainsKey(key)) {
            RevalInfo info = revalData[key];

            revalData.Remove(entity.photonView.viewID);
            revalList.Remove(info);

            // Each observer of this entity forgets its detection record.
            foreach (int index in info.detectedBy) {
                if (revalData.ContainsKey(index)) {
                    RevalInfo targetInfo = revalData[index];

                    targetInfo.detectedUnits.Remove(key);
                    targetInfo.detectedUnitKeys.Remove(key);
                }
            }

            // Each entity this one was detecting drops it from its detectedBy set.
            foreach (int index in info.detectedUnitKeys) {
                if (revalData.ContainsKey(index)) {
                    RevalInfo targetInfo = revalData[index];

                    targetInfo.detectedBy.Remove(key);
                }
            }

            allEntities.Remove(entity);
        }
    }

    /// <summary>
    /// The flag is consumed the next time LateUpdate reaches this entry; unknown IDs are ignored.
    /// </summary>
    public void ForceRevalNextFrame(int unitID) {
        //After a state change (special action, prone, whatever) we might have to reval someone next frame in LOS manager
        RevalInfo info = GetRevalInfo(unitID);

        if (info != null) {
            info.forceReval = true;
        }
    }

    /// <summary>
    /// Returns null for an ID that is not registered.
    /// </summary>
    public RevalInfo GetRevalInfo(int unitID) {
        RevalInfo info = null;

        revalData.TryGetValue(unitID, out info);

        return info;
    }

    /// <summary>
    /// Each pair is updated in both directions, so a target that is not due for its own reval still
    /// has its view of the source refreshed.
    /// </summary>
    public void Reval(RevalInfo sourceInfo, bool forceReval) {
        // Stored before the loop so LateUpdate can resume from this entity if the batch budget
        // runs out during it.
        lastRevalInfo = sourceInfo;

        sourceInfo.lastRevalTime = Time.time;
        sourceInfo.forceReval = false;

        sourceInfo.wasMoving = sourceInfo.entity.IsMoving();

        //quick flip flop so on "COLD" revals we only do expensive revals for units and vehicles
        sourceInfo.doColdCycle = !sourceInfo.doColdCycle;

        for (int i = 0, j = revalList.Count; i < j; i++) {
            RevalInfo targetInfo = revalList[i];
            if (targetInfo.entityID == sourceInfo.entityID)
                continue;

            if (targetInfo.entity == null)
                continue;

            // Example: target lastRevalTime 5.0 and Time.time 5.1 gives 5.2 > 5.1, so the target
            // is skipped unless forced.
            if (!forceReval && targetInfo.lastRevalTime + HOT_CYCLE > Time.time)
                continue;

            // doColdCycle flips on every reval of the source. On the false half, unless forced,
            // only units, vehicles, turrets and active traps are checked, so other targets are
            // checked on every second reval.
            if (!forceReval && !sourceInfo.doColdCycle &&
                !(targetInfo.entity is UnitController) &&
                !(targetInfo.entity is VehicleEntity) && !(targetInfo.entity is Turret) &&
                !(targetInfo.entity is Item && ((Item)targetInfo.entity).IsTrapActive()))
                continue;

            bool canSourceSee;
            bool canSourceHear;

            bool canTargetSee;
            bool canTargetHear;

            // One set of raycasts fills both directions of the pair.
            CheckTarget(sourceInfo.entity, targetInfo.entity, out canSourceSee, out canSourceHear, out canTargetSee, out canTargetHear);

            // HandleShow runs only for a new detection or a change in the see or hear flags, so
            // unchanged detections do not call SetVisible again.
            if (canSourceSee == true || canSourceHear == true) {
                if (sourceInfo.detectedUnits.ContainsKey(targetInfo.entityID) == false) {
                    HandleShow(sourceInfo, targetInfo, canSourceSee, canSourceHear);
                }
                else {
                    DetectionInfo existingDetectionInfo = sourceInfo.detectedUnits[targetInfo.entityID];

                    if (existingDetectionInfo.canHear != canSourceHear || existingDetectionInfo.canSee != canSourceSee) {
                        HandleShow(sourceInfo, targetInfo, canSourceSee, canSourceHear);
                    }
                }
            }
            else {
                // Hiding is needed only when an earlier detection record exists.
                if (sourceInfo.detectedUnits.ContainsKey(targetInfo.entityID)) {
                    HandleHide(sourceInfo, targetInfo);
                }
            }

            // Same logic mirrored for the target perceiving the source.
            if (canTargetSee == true || canTargetHear == true) {
                if (targetInfo.detectedUnits.ContainsKey(sourceInfo.entityID) == false) {
                    HandleShow(targetInfo, sourceInfo, canTargetSee, canTargetHear);
                }
                else {
                    DetectionInfo existingDetectionInfo = targetInfo.detectedUnits[sourceInfo.entityID];

                    if (existingDetectionInfo.canHear != canTargetHear || existingDetectionInfo.canSee != canTargetSee) {
                        HandleShow(targetInfo, sourceInfo, canTargetSee, canTargetHear);
                    }
                }
            }
            else {
                if (targetInfo.detectedUnits.ContainsKey(sourceInfo.entityID)) {
                    HandleHide(targetInfo, sourceInfo);
                }
            }
        }
    }

    /// <summary>
    /// Element 0 of visibility_source is each entity's eye. Rays go from the source eye to each of
    /// the target's points until one is clear. Returns true if any of the four flags is set.
    /// </summary>
    public bool CheckTarget(VisibleEntity sourceUnit, VisibleEntity targetUnit, out bool canSourceSee, out bool canSourceHear, out bool canTargetSee, out bool canTargetHear) {
        canSourceSee = false;
        canSourceHear = false;

        canTargetSee = false;
        canTargetHear = false;

        Vector3 sourceUnitPos = sourceUnit.visibility_source[0].position;
        Vector3 targetUnitPos = targetUnit.visibility_source[0].position;

        // Points from target to source; used for both the vision distance and the hearing check.
        Vector3 forwardDir = sourceUnitPos - targetUnitPos;

        float forwardDirSqrMag = forwardDir.sqrMagnitude;

        float distanceSqrToTarget = forwardDirSqrMag;

        if (sourceUnit.CanSee() || targetUnit.CanSee()) {
            float sourceVisionDistance = sourceUnit.visionDistance;
            float targetVisionDistance = targetUnit.visionDistance;

            //We use the larger vision distance of the two units
            float visionDistance = Mathf.Max(sourceVisionDistance, targetVisionDistance);
            float sourceVisionDistanceSq = (sourceVisionDistance * sourceVisionDistance);
            float targetVisionDistanceSq = (targetVisionDistance * targetVisionDistance);

            //Extra check to see if the distance to target is larger than the maximum vision distance, then we don't waste time on the line of sight script
            if (distanceSqrToTarget <= visionDistance * visionDistance) {
                // A unit riding a vehicle has that vehicle's object ignored by the raycast, so its
                // own vehicle does not block its view.
                GameObject sourceObject = sourceUnit.gameObject;

                if (sourceUnit is UnitController && ((UnitController)sourceUnit).currentVehicle != null) {
                    sourceObject = ((UnitController)sourceUnit).currentVehicle.gameObject;
                }

                GameObject targetObject = targetUnit.gameObject;

                if (targetUnit is UnitController && ((UnitController)targetUnit).currentVehicle != null) {
                    targetObject = ((UnitController)targetUnit).currentVehicle.gameObject;
                }

                Vector3 rayEnd;
                RaycastHit hit;

                // Example: a target with three points whose first is blocked and second is clear
                // costs two raycasts, sets canSourceSee, and leaves canTargetSee false, because
                // only the eye-to-eye ray at i == 0 is used for the reverse direction.
                for (int i = 0; i < targetUnit.visibility_source.Length && !canSourceSee; i++) {
                    rayEnd = targetUnit.visibility_source[i].position;
                    bool raycast = RayCast(sourceUnitPos, rayEnd, out hit, sourceObject, targetObject);
                    revalCount += 1;

                    // A clear ray is not enough: the distance must also be in the source's own
                    // range. Example: source range 10, target range 30, distance 20: the 30 cap
                    // lets rays run, but 400 > 100 fails the source while 400 <= 900 lets the
                    // target see.
                    canSourceSee |= (raycast == false && distanceSqrToTarget <= sourceVisionDistanceSq && sourceUnit.CanSee());

                    if (i == 0) {
                        canTargetSee |= (raycast == false && distanceSqrToTarget <= targetVisionDistanceSq && targetUnit.CanSee());
                    }
                }
            }
        }

        // This gate compares the squared distance with unitHearingRangeMax as stored.
        if (distanceSqrToTarget < AssetDB.GetInstance().balanceData.unitHearingRangeMax) {
            //Emulating sound distance
            //Slight (2x) bias in the Y direction
            forwardDir.y *= 2;

            canSourceHear = sourceUnit.CanHear() && forwardDir.sqrMagnitude <= sourceUnit.hearingDistance * sourceUnit.hearingDistance;

            canTargetHear = targetUnit.CanHear() && forwardDir.sqrMagnitude <= targetUnit.hearingDistance * targetUnit.hearingDistance;
        }

        return canSourceSee || canSourceHear || canTargetSee || canTargetHear;
    }

    //Returns true if there's a blocker in between, false otherwise
    public bool RayCast(Vector3 source, Vector3 target) {
        RaycastHit hit;

        return RayCast(source, target, out hit, null, null);
    }

    /// <summary>
    /// Passes no ignored objects, so no hit is skipped by the ignore check.
    /// </summary>
    public bool RayCast(Vector3 source, Vector3 target, out RaycastHit hit) {
        return RayCast(source, target, out hit, null, null);
    }

    //Returns true if there's a blocker in between, plus the object that's blocking the raycast in the param hit.
    //Can ignore up to two objects. If findNearestHit == true, will return the first nearest hit instead of any hit.
    public bool RayCast(Vector3 source, Vector3 target, out RaycastHit hit, GameObject ignoredObject1, GameObject ignoredObject2, bool findNearestHit = false, bool ignoreIgnoredTargetForLOS = true) {
        bool result = false;

        // hit always gets a value, even when nothing blocks; callers should read it only when the
        // result is true.
        hit = currentHit;

        // The cast length is the source-to-target distance, so colliders beyond the target are not
        // counted.
        Vector3 direction = (target - source).normalized;

        float nearestDistanceSqr = float.MaxValue;

        ray.origin = source;
        ray.direction = direction;

        float distance = Vector3.Distance(source, target);
        // A NaN distance is treated as blocked.
        if (float.IsNaN(distance)) {
            if (Application.isEditor) {
                Debug.LogError("Nan found in raycast " + ignoredObject1.name + " " + ignoredObject2.name);
            }

            return true;
        }

        //Layer mask to block against
        int finalRayCastLayerMask = rayCastLayerMask;

        // With the default true, VisionBlocker colliders do not block; passing false adds that
        // layer to the mask.
        if (!ignoreIgnoredTargetForLOS)
            finalRayCastLayerMask |= (1 << LayerMask.NameToLayer("VisionBlocker"));

        //Main hit count
        int hitCount = Physics.RaycastNonAlloc(ray, Utilities.rayCastHitBuffer, distance, finalRayCastLayerMask, QueryTriggerInteraction.Ignore);

        // RaycastNonAlloc does not sort its results. First-hit mode therefore returns any blocker,
        // while findNearestHit compares squared distances to keep the closest.
        for (int sceneRaycastHitIndex = 0; sceneRaycastHitIndex < hitCount; sceneRaycastHitIndex++) {
            currentHit = Utilities.rayCastHitBuffer[sceneRaycastHitIndex];
            // The ignored objects are compared with OcclusionData.GetRoot's result, not with the
            // collider's own object.
            GameObject go = OcclusionData.GetRoot(currentHit.collider.gameObject);

            if (go == ignoredObject1 || go == ignoredObject2)
                continue;

            result = true;

            if (findNearestHit) {
                if (Vector3.SqrMagnitude(currentHit.point - source) < nearestDistanceSqr) {
                    nearestDistanceSqr = Vector3.SqrMagnitude(currentHit.point - source);
                    hit = currentHit;
                }
            }
            else {
                hit = currentHit;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Records the detection on both sides, recomputes the target's visibility for the local
    /// player, then applies the auto-pause rule.
    /// </summary>
    private void HandleShow(RevalInfo sourceInfo, RevalInfo targetInfo, bool canSee, bool canHear) {
        // In case somehow both sourceInfo and targetInfo are dead....
        if (sourceInfo == null || targetInfo == null) {
            return;
        }

        // Dead destructible observers record nothing and trigger neither visibility changes nor
        // auto-pause.
        if (sourceInfo.entity is DestructibleEntity && !((DestructibleEntity)sourceInfo.entity).IsAlive())
            return;

        if (sourceInfo.detectedUnits.ContainsKey(targetInfo.entityID)) {
            sourceInfo.detectedUnits[targetInfo.entityID].canSee = canSee;
            sourceInfo.detectedUnits[targetInfo.entityID].canHear = canHear;
        }
        else {
            sourceInfo.detectedUnits.Add(targetInfo.entityID, new DetectionInfo(canSee, canHear));
            sourceInfo.detectedUnitKeys.Add(targetInfo.entityID);

            targetInfo.detectedBy.Add(sourceInfo.entityID);
        }

        VisibleEntity srcEntity = sourceInfo.entity;

        // Only observers owned by the local player or on their team change local visibility. The
        // result is merged through CanTeamDetectUnit, so the canSee and canHear arguments are
        // overwritten by the team-wide result.
        if (targetInfo.entity.alwaysVisible == false) {
            if (srcEntity.IsOwnedBy(PhotonNetwork.player)) {
                // A team of -1 makes CanTeamDetectUnit switch to owner-based squad checks.
                CanTeamDetectUnit(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team, targetInfo.entityID, out canSee, out canHear);
                targetInfo.entity.SetVisible(canSee, canHear);
            }
            else if (srcEntity.team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team) {
                PlayerInfo localPlayer = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
                CanTeamDetectUnit(localPlayer.team, targetInfo.entityID, out canSee, out canHear);
                targetInfo.entity.SetVisible(canSee, canHear);
            }
        }

        // Autopause code
        if (srcEntity is UnitController && srcEntity.IsOwnedBy(PhotonNetwork.player) &&
                GameManager.GetInstance().IsEnemy(PhotonNetwork.player, targetInfo.entity) && !targetInfo.entity.IsSneaking()
            && (targetInfo.entity is UnitController || targetInfo.entity is VehicleEntity || targetInfo.entity is Turret)) {

            // Every qualifying sighting reports to the GUI, but the pause fires only once per
            // enemy until Reset clears autoPauseEnemyList.
            GUIManager.GetInstance().gameGUI.UnitSawEnemy((UnitController)srcEntity);

            if (SettingsHolder.currentSettings.autoPause && Tutorial.GetInstance() == null) {

                
                if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission) {
                    if (autoPauseEnemyList.Contains(targetInfo.entity) == false) {
                        autoPauseEnemyList.Add(targetInfo.entity);
                        // Scaled time stops here; nothing in this class sets timeScale back.
                        Time.timeScale = 0;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Unlike HandleShow, this recomputes visibility whatever the observer's team, using only the
    /// observers that remain on the local team.
    /// </summary>
    private void HandleHide(RevalInfo sourceInfo, RevalInfo targetInfo) {
        sourceInfo.detectedUnits.Remove(targetInfo.entityID);
        sourceInfo.detectedUnitKeys.Remove(targetInfo.entityID);

        targetInfo.detectedBy.Remove(sourceInfo.entityID);

        if (targetInfo.entity.alwaysVisible == false) {
            PlayerInfo localPlayer = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

            bool canSee, canHear;
            CanTeamDetectUnit(localPlayer.team, targetInfo.entityID, out canSee, out canHear);

            targetInfo.entity.SetVisible(canSee, canHear);
        }
    }

    /// <summary>
    /// Applies HandleShow's report and auto-pause rule to a unit whose sneaking had made HandleShow
    /// skip it. Each local-player unit already detecting it that counts it as an enemy reports a
    /// sighting.
    /// </summary>
    [PunRPC]
    public void SneakingUnitWasDetected(int unitID) {
        RevalInfo info = GetRevalInfo(unitID);

        if (info != null) {
            foreach (int detectedByID in info.detectedBy) {
                RevalInfo detectedByInfo = GetRevalInfo(detectedByID);

                if (detectedByInfo.entity is UnitController && detectedByInfo.entity.IsOwnedBy(PhotonNetwork.player) && GameManager.GetInstance().IsEnemy(PhotonNetwork.player, info.entity)) {

                    GUIManager.GetInstance().gameGUI.UnitSawEnemy((UnitController)detectedByInfo.entity);

                    if (SettingsHolder.currentSettings.autoPause && Tutorial.GetInstance() == null) {

                        if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission) {
                            if (autoPauseEnemyList.Contains(info.entity) == false) {
                                autoPauseEnemyList.Add(info.entity);
                                Time.timeScale = 0;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True if the entity is on the team or any observer in detectedBy is. A team of -1 defers to
    /// the owner-based check.
    /// </summary>
    public bool CanTeamDetectUnit(int team, int entityID) {
        RevalInfo info = GetRevalInfo(entityID);

        if (team == -1) {
            return CanSquadDetectUnit(PhotonNetwork.player, entityID);
        }

        if (info.entity.team == team)
            return true;

        foreach (int index in info.detectedBy) {
            RevalInfo indexInfo = GetRevalInfo(index);

            if (indexInfo.entity.team == team)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Flags are OR'd over all observers on the team. Example: teammate A only hears and teammate B
    /// only sees the unit, giving both true. Own-team entities get both flags.
    /// </summary>
    public void CanTeamDetectUnit(int team, int entityID, out bool canSee, out bool canHear) {
        canSee = false;
        canHear = false;

        RevalInfo info = GetRevalInfo(entityID);

        if (team == -1) {
            CanSquadDetectUnit(PhotonNetwork.player, entityID, out canSee, out canHear);
            return;
        }

        if (info.entity.team == team) {
            canSee = true;
            canHear = true;
        }
        else {
            foreach (int index in info.detectedBy) {
                RevalInfo indexInfo = GetRevalInfo(index);

                if (indexInfo.entity.team == team) {
                    canSee |= indexInfo.detectedUnits[entityID].canSee;
                    canHear |= indexInfo.detectedUnits[entityID].canHear;
                }
            }
        }
    }

    /// <summary>
    /// Same as the team check but matched by owning player instead of team number.
    /// </summary>
    public bool CanSquadDetectUnit(PhotonPlayer player, int entityID) {

        RevalInfo info = GetRevalInfo(entityID);

        if (info.entity.IsOwnedBy(player)) {
            return true;
        }

        foreach (int index in info.detectedBy) {
            RevalInfo indexInfo = GetRevalInfo(index);

            if (indexInfo.entity.IsOwnedBy(player)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Owner-based counterpart of the team flags, OR'd over observers the player owns.
    /// </summary>
    public void CanSquadDetectUnit(PhotonPlayer player, int entityID, out bool canSee, out bool canHear) {

        canSee = false;
        canHear = false;

        RevalInfo info = GetRevalInfo(entityID);

        if (info.entity.IsOwnedBy(player)) {
            canSee = true;
            canHear = true;
        }
        else {
            foreach (int index in info.detectedBy) {
                RevalInfo indexInfo = GetRevalInfo(index);

                if (indexInfo.entity.IsOwnedBy(player)) {
                    canSee |= indexInfo.detectedUnits[entityID].canSee;
                    canHear |= indexInfo.detectedUnits[entityID].canHear;
                }
            }
        }
    }

    /// <summary>
    /// Reads the stored detection flag without casting a new ray; an unregistered observer returns
    /// false.
    /// </summary>
    public bool CanUnitSeeTarget(int unitID, int targetID) {
        //You can always see yourself!
        if (unitID.Equals(targetID))
            return true;

        RevalInfo info = GetRevalInfo(unitID);

        if (info != null) {
            if (info.detectedUnits.ContainsKey(targetID)) {
                return info.detectedUnits[targetID].canSee;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the nearest live, non-sneaking enemy that the unit currently sees, by squared
    /// transform distance. Only units not in vehicles, vehicles and turrets count; returns null if
    /// none qualifies or the unit is unknown.
    /// </summary>
    public DestructibleEntity FindClosestEnemySeen(int unitID) {
        RevalInfo info = GetRevalInfo(unitID);

        if (info == null) {
            return null;
        }

        float bestDist = float.MaxValue;
        DestructibleEntity bestUnit = null;

        foreach (int index in info.detectedUnitKeys) {
            RevalInfo indexInfo = GetRevalInfo(index);

            if ((indexInfo.entity.entityType == EntityType.Unit && ((UnitController)indexInfo.entity).currentVehicle == null) || indexInfo.entity.entityType == EntityType.Vehicle ||
                indexInfo.entity.entityType == EntityType.Turret) {
                if (info.detectedUnits[index].canSee) {
                    DestructibleEntity destructIndexInfo = (DestructibleEntity)indexInfo.entity;

                    if (destructIndexInfo != null && destructIndexInfo.IsAlive() && !destructIndexInfo.IsSneaking() && GameManager.GetInstance().IsEnemy(info.entity, destructIndexInfo)) {
                        float dist = (info.entity.transform.position - destructIndexInfo.transform.position).sqrMagnitude;

                        if (dist < bestDist) {
                            bestDist = dist;
                            bestUnit = destructIndexInfo;
                        }
                    }
                }
            }
        }

        return bestUnit;
    }

    /// <summary>
    /// True for a detection by sight or by hearing alike.
    /// </summary>
    public bool CanDetect(int unitID, int targetUnitID) {
        return GetRevalInfo(unitID).detectedUnits.ContainsKey(targetUnitID);
    }

    public void UnitDiedRemoveLOS(int entityID) {
        //Clear the RevalInfo of this dead unit's detectedUnits so no one detects it anymore.
        RevalInfo info = GetRevalInfo(entityID);

        //info can sometimes be null here....
        if (info != null) {
            // HandleHide removes entries from detectedUnitKeys, so iterating the list itself while
            // hiding would throw; a copy is iterated instead.
            int[] detectedUnittKeysCopy = new int[info.detectedUnitKeys.Count];
            info.detectedUnitKeys.CopyTo(detectedUnittKeysCopy, 0);

            //For all units that this entity can detect
            foreach (int index in detectedUnittKeysCopy) {
                RevalInfo indexInfo = GetRevalInfo(index);

                //Handle them as if we couldn't detect them
                HandleHide(info, indexInfo);
            }

            //Also make the entity always visible so it can clear it's colour (also can clear the corpse barrels, because they are not destructible entitites, are they)
            DestructibleEntity destroyedUnit = (DestructibleEntity)info.entity;
            // After UpdateVisibility, alwaysVisible is set, so later HandleShow and HandleHide
            // calls skip SetVisible for this entity.
            destroyedUnit.UpdateVisibility(true, true, false, destroyedUnit.IsPopped());
            destroyedUnit.alwaysVisible = true;

            //Remove the source
            UnRegisterVisibleEntity(destroyedUnit);
        }
    }

    /// <summary>
    /// Always hides everything first, then shows the chosen set. The parameter spectateAll hides
    /// the static field, so the field is written through the class name.
    /// </summary>
    public void SetLocalSpectator(bool isSpectator, bool spectateAll) {
        Debug.Log("SetLocalSpectator " + isSpectator + " " + spectateAll);

        isLocalSpectator = isSpectator;
        LOSManager.spectateAll = spectateAll;

        if (isSpectator) {
            HideAll();

            if (spectateAll)
                ShowAll();
            else
                ShowTeamAndSeenEnemies();
        }
        else {
            HideAll();
            ShowTeamAndSeenEnemies();
        }
    }

    /// <summary>
    /// Every registered entity is shown with sight and hearing.
    /// </summary>
    void ShowAll() {
        foreach (RevalInfo revalInfo in revalData.Values) {
            revalInfo.entity.SetVisible(true, true);
        }
    }

    /// <summary>
    /// Every registered entity is hidden, including the local team's own.
    /// </summary>
    void HideAll() {
        foreach (RevalInfo revalInfo in revalData.Values) {
            revalInfo.entity.SetVisible(false, false);
        }
    }

    /// <summary>
    /// Rebuilds visibility for every registered entity from the detection graph for the local
    /// player's team.
    /// </summary>
    void ShowTeamAndSeenEnemies() {
        int localTeam = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team;

        foreach (RevalInfo revalInfo in revalData.Values) {
            bool canSee, canHear;
            CanTeamDetectUnit(localTeam, revalInfo.entityID, out canSee, out canHear);
            revalInfo.entity.SetVisible(canSee, canHear);
        }
    }

    /// <summary>
    /// unitID must be registered, since the dictionary indexers throw otherwise. Each observer's
    /// counter for this unit is set to 0.
    /// </summary>
    public void ResetDetectionPoints(int unitID) {
        foreach (int entityID in revalData[unitID].detectedBy) {
            RevalInfo info = revalData[entityID];
            info.detectedUnits[unitID].detectionPointCounter = 0;
        }
    }

    /// <summary>
    /// Highest counter among the entity's observers; 0 when none observe it or the ID is unknown.
    /// </summary>
    public float GetMaxDetectionPoints(int networkViewID) {
        float highestValue = 0;

        if (revalData.ContainsKey(networkViewID)) {
            RevalInfo info = revalData[networkViewID];

            foreach (int index in info.detectedBy) {
                RevalInfo indexInfo = revalData[index];
                DetectionInfo detectionInfo = indexInfo.detectedUnits[networkViewID];

                if (detectionInfo.detectionPointCounter > highestValue) {
                    highestValue = detectionInfo.detectionPointCounter;
                }
            }
        }

        return highestValue;
    }

    /// <summary>
    /// New collections replace the old ones, so a list obtained earlier from GetAllEntities keeps
    /// its old contents; spectateAll and debug are left as they are.
    /// </summary>
    public void Reset() {
        revalData = new Dictionary<int, RevalInfo>();
        revalList = new List<RevalInfo>();
        allEntities = new List<Entity>();

        lastRevalInfo = null;

        continueFromLast = false;
        isLocalSpectator = false;

        autoPauseEnemyList.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<Entity> GetAllEntities() {
        return allEntities;
    }

    //This method is being used by MouseController so it can pop up a combat range indicator whenever a player has enemies near him
    //Returns a bool indicating whether a player currently has visible enemies of not
    public bool CountDetectedFriendsAndFoes(int unitID, bool seenOnly, out int friendCount, out int enemyCount) {
        //Local player unit can see itself (let's include the unit in the friendCount instead of doing special check to avoid issues)
        friendCount = 1;
        // Example: a unit detecting two non-sneaking enemy units and one friendly vehicle ends
        // with friendCount 2 and enemyCount 2 and returns true. Turrets and units inside vehicles
        // are not counted; without seenOnly, heard entities count too.
        enemyCount = 0;

        //If there's no reveal info for the selected unit (aka he's dead) then there's no friends that can see for example (aka we want to return no indicator early)
        RevalInfo info = GetRevalInfo(unitID);

        // An unregistered unit returns false, with friendCount still 1 and enemyCount 0.
        if (info == null)
            return false;

        foreach (int index in info.detectedUnitKeys) {
            RevalInfo indexInfo = GetRevalInfo(index);

            if (indexInfo.entity.entityType == EntityType.Unit && ((UnitController)indexInfo.entity).currentVehicle == null ||
                indexInfo.entity.entityType == EntityType.Vehicle) {
                if (seenOnly && !info.detectedUnits[index].canSee)
                    continue;

                if (GameManager.GetInstance().IsEnemy(info.entity, indexInfo.entity)) {
                    if (!indexInfo.entity.IsSneaking()) {
                        enemyCount += 1;
                    }
                }

                if (GameManager.GetInstance().IsFriendly(info.entity, indexInfo.entity)) {
                    friendCount += 1;
                }
            }
        }

        return enemyCount > 0;
    }

    // notify units to do raycast immediately for doors
    public void DoorStateChanged(int entityID) {
        // Every entity detecting the door is forced to reval, so its rays are cast again on a
        // later LateUpdate once it can see or hear.
        RevalInfo info = GetRevalInfo(entityID);

        if (info != null) {
            foreach (int unitID in info.detectedBy) {
                ForceRevalNextFrame(unitID);
            }
        }
    }
}

/// <summary>
/// One node of the detection graph. Equality and hashing use entityID only, so IndexOf and Remove
/// on revalList match entries by ID.
/// </summary>
[Serializable]
public class RevalInfo : IEqualityComparer<RevalInfo>, IEquatable<RevalInfo> {
    public int entityID;
    /// <summary>
    /// Same keys as detectedUnits in insertion order for iteration; HandleShow and HandleHide add
    /// and remove from both together.
    /// </summary>
    public List<int> detectedUnitKeys;
    public Dictionary<int, DetectionInfo> detectedUnits;
    /// <summary>
    /// IDs of entities whose detectedUnits contain this entity.
    /// </summary>
    public HashSet<int> detectedBy;
    public VisibleEntity entity;
    /// <summary>
    /// Time of this entity's last reval as a source.
    /// </summary>
    public float lastRevalTime;

    public bool forceReval;
    public bool wasMoving;

    /// <summary>
    /// Flipped on each reval; decides whether Reval checks every target or mainly units, vehicles,
    /// turrets and active traps.
    /// </summary>
    public bool doColdCycle;

    /// <summary>
    /// The 100-entry capacity is preallocated; nextRevalTime is not stored.
    /// </summary>
    public RevalInfo(int entityID, float nextRevalTime, VisibleEntity unit) {
        this.entityID = entityID;
        this.detectedUnitKeys = new List<int>(100);
        this.detectedUnits = new Dictionary<int, DetectionInfo>(100);
        this.detectedBy = new HashSet<int>();
        this.entity = unit;
    }

    public bool Equals(RevalInfo other) {
        return entityID.Equals(other.entityID);
    }

    public bool Equals(RevalInfo x, RevalInfo y) {
        return x.entityID.Equals(y.entityID);
    }

    public override int GetHashCode() {
        return entityID.GetHashCode();
    }

    public int GetHashCode(RevalInfo obj) {
        return obj.entityID.GetHashCode();
    }
}

/// <summary>
/// One directed edge: what an observer perceives of a target. detectionPointCounter is only read
/// and zeroed in LOSManager.
/// </summary>
[Serializable]
public class DetectionInfo {
    public bool canSee;
    public bool canHear;
    public float detectionPointCounter;

    public DetectionInfo(bool canSee, bool canHear) {
        this.canSee = canSee;
        this.canHear = canHear;
        this.detectionPointCounter = 0;
    }
}
