/*
 * Runs a capture-the-flag flag: a model that is either dropped or carried, the unit carrying it,
 * and capture checks at its home position. Drop and PickUp are RPCs that rebuild the model through
 * Instantiate, either at a world point under the flag or on the carrier's armor flag holder.
 * CTF_Flag_Trigger fills collidingUnits on the master client. Update there scores a capture when a
 * living teammate who carries a flag stands at this flag while it sits at home. Save and load
 * restore either the drop position or the carrier.
 */
using System.Collections.Generic;
using UnityEngine;

public class CTF_Flag : Entity
{
    [AssetRef(AssetRefType.ItemModel)]
    public int modelID;
    public ItemModel instance;
    private bool dropped = false;

    public Stats carriedEffect;

    /// <summary>
    /// Unit that most recently picked the flag up; cleanup clears it.
    /// </summary>
    internal UnitController carrier;
    /// <summary>
    /// Team of the most recent carrier, or -1 after cleanup.
    /// </summary>
    internal int lastCarrierTeam;
    internal List<UnitController> collidingUnits = new List<UnitController>();

    public override void Start ()
    {
        base.Start();
	}
	
    public override void InitEntity()
    {
        base.InitEntity();
        // Dropping at the flag's own position puts the model exactly at home, which IsAtHomeBase
        // depends on.
        Drop(transform.position);
    }

    public override void CleanUpEntity()
    {
        base.CleanUpEntity();
        Drop(transform.position);
        carrier = null;
        lastCarrierTeam = -1;
    }

    private void Update()
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master scores captures. A capture needs this flag at home and a living unit
            // of this flag's team that carries a flag.
            for (int i = 0, count = collidingUnits.Count; i < count; i++)
            {
                if (IsAtHomeBase() && collidingUnits[i] != null && collidingUnits[i].IsAlive() &&
                    collidingUnits[i].team == team && collidingUnits[i].inventory.carriedFlag != null)
                {
                    GameManager.GetInstance().ProcessFlagCaptured(collidingUnits[i]);

                    if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CaptureTheGas)
                    {
                        // Check deliver first in case one team is delivering; else it will think someone took their flag
                        GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + team + "_DeliverEnemyFlag", 0, true);

                        // Update cap'd team
                        GameManager.GetInstance().UpdateObjectiveState("DefaultObjectives.CTF_Team" + collidingUnits[i].inventory.carriedFlag.team + "_OwnFlagStolen", 0, true);
                    }
                    // The captured flag resets on all clients before the carrier's reference is
                    // cleared, and the method returns after the first capture.
                    collidingUnits[i].inventory.carriedFlag.photonView.RPC("ResetEntityRPC", PhotonTargets.All);

                    collidingUnits[i].inventory.carriedFlag = null;
                    return;
                }
            }
        }
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);
    }

    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame); 
        if (serializedState.ContainsKey("FlagTeamValue"))
        {
            team = (int)serializedState["FlagTeamValue"];
            originalTeam = team;
        }
    }

    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);
        lastCarrierTeam = data.lastCarrierTeam;
        if (data.state)
        {
            // A flag saved as dropped is rebuilt at its saved position; a saved carrier of -1
            // means nobody held it.
            Drop(data.position.V3);
        }
        if (data.targetEntity != -1)
        {
            Entity entity = Entity.usedEntityIDs[data.targetEntity];
            PickUp(entity.photonView.viewID);
        }
    }

    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        data.state = dropped;
        data.lastCarrierTeam = lastCarrierTeam;
        // Only one of the two is stored: the model's pose when dropped, or the carrier's entity ID
        // when carried.
        if (dropped)
        {
            data.position = new Vector3Serializer(instance.transform.position);
            data.rotation = new QuaternionSerializer(instance.transform.rotation);
        }
        else if (carrier != null)
        {
            data.targetEntity = carrier.entityID;
        }
    }

    public virtual ItemModel Instantiate(Transform parent, Vector3 position, bool dropped)
    {
        // Any earlier model is detached and destroyed first, so the flag never holds two models at
        // once.
        if (instance != null)
        {
            instance.transform.parent = null;
            GameObject.Destroy(instance.gameObject);
            instance = null;
        }
        GameObject itemModel = AssetDB.GetInstance().GetPrefab<GameObject>(modelID);
        if (itemModel != null)
        {
            // The model is spawned at the parent's pose and parented to it, and a dropped flag is
            // then moved to the given world position. If the prefab is missing, instance stays
            // null.
            Transform itemTransform = Instantiate<Transform>(itemModel.transform, parent.position, parent.rotation);
            itemTransform.parent = parent;
            instance = itemTransform.gameObject.GetComponent<ItemModel>();
            Utilities.SetLayerRecursively(instance.gameObject, parent.gameObject.layer);
            Utilities.CloneMaterials(itemTransform.gameObject);
            if (dropped)
            {
                itemTransform.position = position;
            }
            foreach (Collider childCollider in itemTransform.GetComponentsInChildren<Collider>())
            {
                childCollider.enabled = true;
                // Colliders become triggers so the model can be walked into without blocking.
                childCollider.isTrigger = true;
            }
        }
        return instance;
    }
    /// <summary>
    /// This is an RPC.
    /// </summary>
    [PunRPC]
    public void PickUp(int unitID)
    {
        UnitController unit = (UnitController)Utilities.FindEntityById(unitID);
        unit.inventory.carriedFlag = this;
        
        // Only the master recalculates the carrier's stats and synchronizes them.
        if (PhotonNetwork.isMasterClient)
        {
            unit.charInfo.CalculateCurrentProperties();
            unit.SynchCharData();
        }
        carrier = unit;
        lastCarrierTeam = unit.team;

        if (unit.shownEquipedArmor != null && unit.shownEquipedArmor.GetActiveInstance() != null)
        {
            // The model is attached at the armor's flag holder; the position argument is ignored
            // because dropped is false.
            ItemModel armorInstance = Instantiate(unit.shownEquipedArmor.GetActiveInstance().armorModelProperties.flagHolder, Vector3.zero, false);
            // The model is hidden when the carrier is not visible; for a sneaking carrier,
            // SetFadeShader is called with 0.5 and a last argument of 0 when the unit is seen and
            // 1 otherwise.
            if (!unit.IsVisible())
            {
                Utilities.SetObjectVisibility(instance.gameObject, false);
            }
            else if (unit.IsSneaking())
            {
                unit.SetFadeShader(true, 0.5f, unit.IsSeen() ? 0 : 1);
            }
        }
        dropped = false;
    }
    /// <summary>
    /// This is an RPC.
    /// </summary>
    [PunRPC]
    public void Drop(Vector3 position)
    {
        // The model is parented under the flag's own transform and placed at the given point.
        Instantiate(transform, position, true);
        dropped = true;
    }

    public bool IsDropped()
    {
        return dropped;
    }

   public override Vector3 GetCurrentPosition()
   {
        // A carried flag reports the carrier's position and a dropped one reports its model's;
        // with neither, INVALID_POSITON is returned.
        if (!dropped && carrier != null)
        {
            return carrier.GetCurrentPosition();
        }else if (instance != null)
        {
            return instance.transform.position;
        }else
        {
            return Utilities.INVALID_POSITON;
        }
    }

    public bool IsAtHomeBase()
    {
        // True only while the flag is dropped with its model at exactly the flag's own position,
        // as after InitEntity or a reset drop; Vector3.Equals compares exact components.
        return dropped && transform.position.Equals(instance.transform.position);
    }
}
