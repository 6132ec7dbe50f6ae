/*
 * Implements a box-shaped zone entity whose behaviour depends on its zone type: a plain trigger,
 * an exit zone with a ground projector, a kill zone, a minefield or a team navigation zone. On the
 * master client, trigger callbacks track units and vehicles per collider and notify the script
 * engine when an entity first enters or fully leaves. Kill zones kill living entities on entry,
 * and minefields spawn trap items at random navmesh points when the zone is initialised. SetSize
 * keeps the trigger, the visible body, the optional navmesh volume and the projector matched to
 * one size. In the map editor the body is tinted by zone type, and highlight and roof popping are
 * enabled.
 */
using Photon;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class GenericZone : Entity
{
  public ZoneType zoneType;
  public BoxCollider triggerBox;
  public Transform body;
  public Projector exizZoneProjector;

  public VisualDamageType damageType;
  public int damage;
  public float interval;
  private float intervalCounter = 0.0f;
  /// <summary>
  /// Passed to the Die RPC when a kill zone kills an entity.
  /// </summary>
  public Vector3 pushForce = Vector3.down * 3000;
  public bool critical = false;
  public Color triggerZoneColor;
  public Color killZoneColor;
  public Color mineFieldColor;

  /// <summary>
  /// Tracks the colliders of each entity inside the zone, so an entity with several colliders
  /// counts once and leaves only when its last collider exits.
  /// </summary>
  internal Dictionary<Entity, List<Collider>> entitiesInZone = new Dictionary<Entity, List<Collider>>();
  internal int mineFieldTrapItemID = 0;
  internal int mineFieldNumTraps = 1;
  internal int mineFieldSkill = 100;
  private NavMeshModifierVolume navModVol;
  /// <summary>
  /// The enabled state read from the map; InitEntity reapplies it on every reset.
  /// </summary>
  private bool originalEnabledState = true;
  /// <summary>
  /// Positions of mines spawned so far, used to keep new mines at least 1 unit apart.
  /// </summary>
  private List<Vector3> minePositions = new List<Vector3>();
  private List<Item> spawnedMines = new List<Item>();


  public bool isZoneEnabled = true;

  public override void InitEntity()
  {
    base.InitEntity();
    // Outside the editor, the trigger is active only on the master client, which is the only
    // client that processes entries.
    SetZoneEnabled(originalEnabledState && (PhotonNetwork.isMasterClient || GUIManager.isEditingMap));
    if (GUIManager.isEditingMap)
    {
      body.GetComponent<Renderer>().material.color = GetBodyColor();
    }
    else
    {
      // Mines are spawned only during play, only by the master client, and only when a trap item
      // has been set.
      if (zoneType == ZoneType.MineField && PhotonNetwork.isMasterClient && mineFieldTrapItemID != 0)
      {
        Debug.Log("Spawning mine zone");
        minePositions.Clear();
        for (int i = 0; i < mineFieldNumTraps; ++i)
        {
          SpawnTrap();
        }
      }
    }
  }

  public override void CleanUpEntity()
  {
    base.CleanUpEntity();
    entitiesInZone.Clear();
    minePositions.Clear();
    // Mines spawned by this zone are destroyed over the network, and the position history is
    // cleared so a later InitEntity can start fresh.
    for (int i = 0; i < spawnedMines.Count; ++i)
    {
      if (spawnedMines[i] != null)
      {
        GameManager.GetInstance().NetDestroy(spawnedMines[i].gameObject);
      }
    }
    spawnedMines.Clear();
  }

  public void Update()
  {
    if (GUIManager.isEditingMap)
    {
      body.GetComponent<UnityEngine.Renderer>().material.color = GetBodyColor();
    }

    if (zoneType == ZoneType.KillZone && interval != 0.0f)
    {
      intervalCounter += Time.deltaTime;
      // The counter wraps rather than resets. For example, with interval 2, a counter of 2.3
      // becomes 0.3.
      if (intervalCounter >= interval)
      {
        intervalCounter -= interval;
      }
    }
  }

  public override void SerializeEntity(Dictionary<string, object> serializedState)
  {
    base.SerializeEntity(serializedState);
    serializedState.Add("ZoneType", (int)zoneType);
    // The collider is assumed to be a box, and its size is saved as the zone size.
    BoxCollider box = (BoxCollider)GetComponent<Collider>();
    Vector3Serializer size = new Vector3Serializer(box.size);
    serializedState.Add("ZoneSize", size);
    serializedState.Add("ZoneEnabled", isZoneEnabled);
    Vector3Serializer pushForceSerializer = new Vector3Serializer(pushForce);
    serializedState.Add("DamageZoneForce", pushForceSerializer);
    serializedState.Add("DamageZoneCrit", critical);
    serializedState.Add("DamageZoneDamageType", (int)damageType);
    serializedState.Add("DamageZoneDamage", damage);
    serializedState.Add("DamageZoneInterval", interval);
    serializedState.Add("MineFieldNumTraps", mineFieldNumTraps);
    serializedState.Add("MineFieldTrapItemID", mineFieldTrapItemID);
    serializedState.Add("mineFieldSkill", mineFieldSkill);
  }

  public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
  {
    base.DeserializeEntity(serializedState, mapData, isLiveGame);
    if (serializedState.ContainsKey("Team"))
    {
      team = (int)serializedState["Team"];
    }
    if (serializedState.ContainsKey("ZoneType"))
    {
      zoneType = (ZoneType)serializedState["ZoneType"];
    }
    // The navmesh volume is created before ZoneSize is read, so the SetSize call below also sizes
    // it. Its area follows the team: team 2 gives area 7.
    if (zoneType == ZoneType.TeamNavZone && navModVol == null)
    {
      GameObject navModVolObj = new GameObject("SpawnZOneVolume");
      navModVolObj.transform.parent = transform;
      navModVolObj.transform.localPosition = Vector3.zero;
      navModVolObj.transform.localRotation = Quaternion.identity;
      navModVolObj.layer = LayerMask.NameToLayer("EnvironmentTransparent");
      navModVol = navModVolObj.AddComponent<NavMeshModifierVolume>();
      navModVol.area = 5 + team;
    }
    if (serializedState.ContainsKey("ZoneSize"))
    {
      Vector3 size = ((Vector3Serializer)serializedState["ZoneSize"]).V3;
      SetSize(size);
    }
    if (serializedState.ContainsKey("ZoneEnabled"))
    {
      isZoneEnabled = (bool)serializedState["ZoneEnabled"];
      originalEnabledState = isZoneEnabled;
    }
    if (serializedState.ContainsKey("DamageZoneForce"))
    {
      pushForce = ((Vector3Serializer)serializedState["DamageZoneForce"]).V3;
    }
    if (serializedState.ContainsKey("DamageZoneCrit"))
    {
      critical = (bool)serializedState["DamageZoneCrit"];
    }
    if (serializedState.ContainsKey("DamageZoneDamageType"))
    {
      damageType = (VisualDamageType)serializedState["DamageZoneDamageType"];
    }
    if (serializedState.ContainsKey("DamageZoneDamage"))
    {
      damage = (int)serializedState["DamageZoneDamage"];
    }
    if (serializedState.ContainsKey("DamageZoneInterval"))
    {
      interval = (float)serializedState["DamageZoneInterval"];
    }
    if (serializedState.ContainsKey("MineFieldNumTraps"))
    {
      mineFieldNumTraps = (int)serializedState["MineFieldNumTraps"];
    }
    if (serializedState.ContainsKey("MineFieldTrapItemID"))
    {
      mineFieldTrapItemID = (int)serializedState["MineFieldTrapItemID"];
    }
    if (serializedState.ContainsKey("mineFieldSkill"))
    {
      mineFieldSkill = (int)serializedState["mineFieldSkill"];
    }
  }

  public override void LoadSavedState(EntitySaveData data)
  {
    base.LoadSavedState(data);
    // The saved enabled state replaces the map value, and any mines already placed are removed.
    SetZoneEnabled(data.state);
    for (int i = 0; i < spawnedMines.Count; ++i)
    {
      if (spawnedMines[i] != null)
      {
        GameManager.GetInstance().NetDestroy(spawnedMines[i].gameObject);
      }
    }
    spawnedMines.Clear();
  }

  public override void SaveState(EntitySaveData data)
  {
    base.SaveState(data);
    data.state = isZoneEnabled;
  }

  public Vector3 GetSize()
  {
    return triggerBox.size;
  }

  public void SetSize(Vector3 size)
  {
    triggerBox.size = size;
    // The box is centred half its height above the pivot, so the zone sits on the ground. For
    // example, a size of (4,2,6) gives centre y = 1, projector size 3 and aspect ratio 4/6.
    triggerBox.center = new Vector3(0, size.y / 2, 0);
    body.localScale = size;
    body.localPosition = new Vector3(0, size.y / 2, 0);
    if (navModVol != null)
    {
      // The volume is made 0.1 units taller than the zone.
      navModVol.size = size + Vector3.up * 0.1f;
      navModVol.center = new Vector3(0, size.y / 2, 0);
    }
    if (exizZoneProjector != null)
    {
      exizZoneProjector.orthographicSize = size.z / 2;
      exizZoneProjector.aspectRatio = size.x / size.z;
    }
  }

  public bool IsZoneEnabled()
  {
    return isZoneEnabled;
  }

  public void SetZoneEnabled(bool enabled)
  {
    isZoneEnabled = enabled;
    // The projector shows only for an enabled exit zone.
    exizZoneProjector.enabled = enabled && zoneType == ZoneType.ExitZone;
    if (enabled == false)
    {
      triggerBox.enabled = false;
      // Disabling forgets every tracked entity, so no exit notifications are sent for them.
      entitiesInZone.Clear();
    }
    else
    {
      triggerBox.enabled = true;
    }
  }

  void OnTriggerEnter(Collider other)
  {
    if (PhotonNetwork.isMasterClient)
    {
      Entity entity = OcclusionData.GetRoot(other.gameObject).GetComponent<Entity>();
      UnitController unit = entity as UnitController;
      VehicleEntity vehicle = entity as VehicleEntity;
      if (unit != null || vehicle != null)
      {
        // Dead entities are ignored, and every other entity is treated as a DestructibleEntity
        // here.
        if (((DestructibleEntity)entity).IsAlive())
        {
          // The script notification and the kill-zone effect run only on an entity's first
          // collider to enter.
          if (entitiesInZone.ContainsKey(entity) == false)
          {
            entitiesInZone.Add(entity, new List<Collider>());
            ScriptEngine.GetInstance().StartCoroutine(ScriptEngine.GetInstance().OnZoneEntered(entity, this));
            if (zoneType == ZoneType.KillZone && PhotonNetwork.isMasterClient)
            {
              DestructibleEntity des = entity as DestructibleEntity;
              if (des != null && des.IsAlive())
              {
                des.photonView.RPC("Die", PhotonTargets.All, pushForce, true, 128, critical, (int)damageType);
                if (des is UnitController)
                {
                  UnitController deadUnit = des as UnitController;
                  // Units additionally report their death to the GameManager, passing their owner
                  // and view ID.
                  GameManager.GetInstance().UnitDied(deadUnit.ownerPlayerID, deadUnit.photonView.viewID, 0);
                }
              }
            }
          }
          entitiesInZone[entity].Add(other);
        }
      }
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (PhotonNetwork.isMasterClient)
    {
      Entity entity = OcclusionData.GetRoot(other.gameObject).GetComponent<Entity>();
      UnitController unit = entity as UnitController;
      VehicleEntity vehicle = entity as VehicleEntity;
      if (unit != null || vehicle != null)
      {
        if (entitiesInZone.ContainsKey(entity))
        {
          entitiesInZone[entity].Remove(other);
          // The exit notification is sent only when the entity's last tracked collider has left.
          if (entitiesInZone[entity].Count == 0)
          {
            entitiesInZone.Remove(entity);
            ScriptEngine.GetInstance().StartCoroutine(ScriptEngine.GetInstance().OnZoneExited(entity, this));
          }
        }
      }
    }
  }

  public bool IsEntityInExitZone(Entity entity)
  {
    return entitiesInZone.ContainsKey(entity);
  }

  public List<Entity> GetEntitiesInZone()
  {
    return new List<Entity>(entitiesInZone.Keys);
  }

  /// <summary>
  /// Kill zones and minefields have their own colours; every other zone type uses the trigger
  /// colour.
  /// </summary>
  internal Color GetBodyColor()
  {
    if (zoneType == ZoneType.KillZone)
    {
      return killZoneColor;
    }
    else if (zoneType == ZoneType.MineField)
    {
      return mineFieldColor;
    }
    return triggerZoneColor;
  }

  public override void SetHightlight(Color? highlightColor)
  {
    // Outside the editor, zones ignore highlighting and roof popping.
    if (GUIManager.isEditingMap)
    {
      base.SetHightlight(highlightColor);
    }
  }

  public override void RoofPopped()
  {
    if (GUIManager.isEditingMap)
    {
      base.RoofPopped();
    }
  }

  public override void UnPopped()
  {
    if (GUIManager.isEditingMap)
    {
      base.UnPopped();
    }
  }

  private void SpawnTrap()
  {
    Vector3 zonePos = transform.position;
    Vector3 spawnPos = Utilities.INVALID_POSITON;
    int attempts = 0;
    // Each try picks a random point in the zone box and snaps it to the navmesh within 2 units. A
    // point is rejected if no navmesh is found or if it lies within 1 unit of an earlier mine; at
    // most six tries are made.
    while (attempts <= 5 && (spawnPos.IsInvalid() || IsMinePositionNearOthers(spawnPos)))
    {
      spawnPos = new Vector3(
        zonePos.x + UnityEngine.Random.Range(-GetSize().x / 2, GetSize().x / 2),
        zonePos.y + UnityEngine.Random.Range(0, GetSize().y),
        zonePos.z + UnityEngine.Random.Range(-GetSize().z / 2, GetSize().z / 2));
      NavMeshHit hit;
      if (NavMesh.SamplePosition(spawnPos, out hit, 2.0f, NavMesh.AllAreas) == false)
      {
        spawnPos = Utilities.INVALID_POSITON;
      }
      else
      {
        spawnPos = hit.position;
      }
      ++attempts;
    }

    // A mine is placed only when a position was found within the first four tries; otherwise this
    // call spawns nothing.
    if (attempts < 5 && spawnPos.IsInvalid() == false)
    {
      spawnPos = Utilities.RayCastGround(spawnPos);
      minePositions.Add(spawnPos);
      Item trapClone = Utilities.LoadItem(mineFieldTrapItemID, true);
      if (trapClone != null)
      {
        spawnedMines.Add(trapClone);
        trapClone.photonView.RPC("ActivateTrap", PhotonTargets.All, -1, 0, mineFieldSkill);
        // The mine is dropped at the ground point found by the raycast and carries the zone's
        // team.
        trapClone.Drop(spawnPos, Quaternion.identity, false, Vector3.zero, 0, team, true);
      }
    }
  }

  /// <summary>
  /// Works like the mine search but drops to the ground before the navmesh snap and makes up to 11
  /// tries. The result can still be INVALID_POSITON, so callers must check IsInvalid.
  /// </summary>
  public Vector3 GetReachablePointInZone()
  {
    Vector3 zonePos = transform.position;
    Vector3 spawnPos = Utilities.INVALID_POSITON;
    int attempts = 0;
    while (attempts <= 10 && spawnPos.IsInvalid())
    {
      spawnPos = new Vector3(
        zonePos.x + UnityEngine.Random.Range(-GetSize().x / 2, GetSize().x / 2),
        zonePos.y + UnityEngine.Random.Range(0, GetSize().y),
        zonePos.z + UnityEngine.Random.Range(-GetSize().z / 2, GetSize().z / 2));
      spawnPos = Utilities.RayCastGround(spawnPos);
      NavMeshHit hit;
      if (NavMesh.SamplePosition(spawnPos, out hit, 2.0f, NavMesh.AllAreas) == false)
      {
        spawnPos = Utilities.INVALID_POSITON;
      }
      else
      {
        spawnPos = hit.position;
      }
      ++attempts;
    }

    return spawnPos;
  }

  private bool IsMinePositionNearOthers(Vector3 targetPos)
  {
    for (int i = 0, count = minePositions.Count; i < count; ++i)
    {
      // Compares squared distances, so a squared distance below 1 means the mines are closer than
      // 1 unit.
      if (Vector3.SqrMagnitude(targetPos - minePositions[i]) < 1.0f)
      {
        return true;
      }
    }

    return false;
  }
}
