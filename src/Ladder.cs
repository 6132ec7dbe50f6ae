/*
 * Builds a climbable ladder entity from repeated step prefabs, sizes its box collider to match,
 * and moves the two navmesh link endpoints so one rests on the ground and the other at the
 * ladder's height. InitEntity runs the build after base initialization. Serialize and Deserialize
 * carry only the height, so the whole ladder is rebuilt from that one value. One unit at a time
 * can hold the ladder: CanStartClimbing claims it, DoneClimbing releases it, and Update releases
 * it once the holder dies, ragdolls or stops the climb action.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

[RequireComponent(typeof(BoxCollider))]
public class Ladder : Entity
{
    public float ladderHeight;
    public GameObject ladderPrefab;
    public float stepHeight;
    public float stepWidth;
    public float stepLength;

    /// <summary>
    /// Single-occupant lock, where null means free. Only CanStartClimbing sets it; DoneClimbing or
    /// Update clears it.
    /// </summary>
    internal UnitController currentlyUsedBy = null;

    private List<GameObject> stepInstances;

    public GameObject bottomArrowEditorGadget;
    public GameObject topArrowEditorGadget;
    public OffMeshLink link;

    public Ladder()
        : base()
    {
    }

    public override void Awake()
    {
        base.Awake();

        // Created here so that BuildLadder, called later from InitEntity, can iterate over it and
        // clear it.
        stepInstances = new List<GameObject>();
    }

    public override void InitEntity()
    {
        base.InitEntity();

        BuildLadder();

        // The top arrow gadget is repositioned only while the map editor is active.
        if(GUIManager.isEditingMap)
        {
            UpdateEditorGadgets();
        }
    }

    void Update()
    {
        if (currentlyUsedBy != null)
        {
            // The claim is dropped as soon as the holder is dead, ragdolled or no longer running
            // the climb action, so a ladder is not held forever.
            if (!currentlyUsedBy.IsAlive() || currentlyUsedBy.isRagdoll || !currentlyUsedBy.IsActionActive(Action.ClimbLadder))
            {
                currentlyUsedBy = null;
            }
        }
    }

    public void BuildLadder()
    {
        //first clean up previous ladder
        foreach (GameObject go in stepInstances)
        {
            // Unity defers Destroy to the end of the frame, so detaching first keeps the old steps
            // out of this transform's children while the new ones are added.
            go.transform.parent = null;
            Destroy(go);
        }
        stepInstances.Clear();

        // One more step than the rounded height ratio; for example, height 3 and stepHeight 0.5
        // give 7 steps. stepHeight must be non-zero.
        int steps = Mathf.RoundToInt(ladderHeight / stepHeight) + 1;
        //instantiate the individual steps
        if (ladderPrefab != null)
        {
            for (int i = 0; i < steps; i++)
            {
                // Step i is centred (i + 0.5) * stepHeight above the pivot along the ladder's up
                // axis, so the steps stack without overlapping.
                GameObject body = GameObject.Instantiate(ladderPrefab, transform.position + transform.up * stepHeight / 2f + transform.up * stepHeight * i, transform.rotation);
                body.transform.parent = transform;
                stepInstances.Add(body);
            }
        }

        BoxCollider collider = (BoxCollider)GetComponent<Collider>();
        // The box spans all the steps, so it can be about one step taller than ladderHeight. Its
        // centre is raised by half that height so the box starts at the pivot.
        collider.size = new Vector3(stepWidth, steps * stepHeight, stepLength);
        collider.center = new Vector3(0, steps * stepHeight / 2f, 0);

        // Needs child objects named LinkEnd and LinkStart; if one is missing, Find returns null
        // and the next access throws.
        Transform exitPoint = transform.Find("LinkEnd");
        Vector3 localPos = exitPoint.localPosition;
        localPos.y = ladderHeight;
        exitPoint.localPosition = localPos;
        //cast down once to force the exitpoint to always be on top of a floor and not slightly overlapping with it.
        exitPoint.position = Utilities.RayCastGround(exitPoint.position);

        // UpdatePositions makes the OffMeshLink pick up its moved endpoints, and NavLinkType then
        // refreshes its key from the new link.
        OffMeshLink link = transform.Find("LinkStart").GetComponent<OffMeshLink>();
        link.transform.position = Utilities.RayCastGround(link.transform.position);
        link.UpdatePositions();

        NavLinkType typeinfo = link.GetComponent<NavLinkType>();
        typeinfo.UpdateLinkKey();
    }

    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);

        // If the key is absent, the inspector value of ladderHeight stays.
        if(serializedState.ContainsKey("LadderHeight"))
        {
            ladderHeight = (float)serializedState["LadderHeight"];
        }
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);

        serializedState.Add("LadderHeight", ladderHeight);
    }

    //this is now just so the GoToUnit knows where it should go to. The actual climbing data lives with the AIUnitController
    public Vector3 GetQueuePosition(UnitController unit, bool goingUp)
    {
        // Going up, the unit queues one unit in front of the base; going down, it queues one unit
        // behind the top.
        if (goingUp)
        {
            return transform.position + transform.forward;
        }
        else
        {
            return transform.position + transform.up * ladderHeight - transform.forward;
        }
    }

    public Vector3 GetExitPosition(bool goingUp)
    {
        if (goingUp)
        {
            // Exits are 1.5 units out: behind the top when going up, in front of the base when
            // going down.
            return transform.position + transform.up * ladderHeight - transform.forward * 1.5f;
        }
        else
        {
            return transform.position + transform.forward * 1.5f;
        }
    }

    public bool CanStartClimbing(UnitController unit)
    {
        // The first caller claims the ladder; later callers get false until it is released.
        if (currentlyUsedBy == null)
        {
            currentlyUsedBy = unit;
            return true;
        }

        return false;
    }

    public void DoneClimbing(UnitController unit)
    {
        // Clears the claim no matter which unit calls.
        currentlyUsedBy = null;
    }

    public void UpdateEditorGadgets()
    {
        // Only the top arrow moves; it is placed at ladderHeight in local space.
        Vector3 newPos_topArrow = topArrowEditorGadget.transform.localPosition;
        newPos_topArrow.y = ladderHeight;
        topArrowEditorGadget.transform.localPosition = newPos_topArrow;
    }
}
