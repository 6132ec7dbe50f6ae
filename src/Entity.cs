/*
 * Defines the networked base for placed map objects: team and role, the tag name used by the
 * script engine, dialogue, an optional booby trap, indicator colours and material-swap
 * highlighting. Map loading calls DeserializeEntity first, then InitEntity; CleanUpEntity followed
 * by InitEntity resets an entity, either directly or through ResetEntityRPC. Save games go through
 * SaveState and LoadSavedState, while map files go through SerializeEntity and DeserializeEntity.
 * Every live entity shares one static table keyed by entityID, and OnDestroy removes the entity's
 * key from that table.
 */
using System;
using System.Collections.Generic;
using Photon;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(PhotonView))]
public abstract class Entity : Photon.MonoBehaviour
{
  public PlacementMode placementMode = PlacementMode.RayCast;
  /// <summary>
  /// Zero means no ID has been assigned yet; RegisterEntityID picks a random unused value in that
  /// case.
  /// </summary>
  internal int entityID = 0;
  public string displayName;
  private string displayNameKey = null;
  public EntityType entityType;
  [AssetID(AssetRefType.Entity)]
  public int assetID = 0;
  public bool sceneEntity = false;
  /// <summary>
  /// Minus one is the value used when the map data holds no team; the same applies to role below.
  /// </summary>
  public int team = -1;
  public int role = -1;
  public string tagName = string.Empty;
  [Tooltip("Modify the preview camera size. Default camera size is 2. Negative value zooms in, positive zooms out")]
  public float previewZoomModifier = 0;
  [Tooltip("Modify the preview tile position. Positive value moves the tile higher")]
  public float previewHeightModifier = 0;
  /// <summary>
  /// Team and role as read from the map; CleanUpEntity restores team and role to these values on
  /// reset.
  /// </summary>
  public int originalTeam = -1;
  public int originalRole = -1;

  public Transform transform;
  public GameObject indicator;
  public GameObject minimapIndicator;
  public GameObject targetIndicator;
  public bool isTargeted = false;

  /// <summary>
  /// Set while RoofPopped has hidden the renderers, so repeated calls do not hide them again.
  /// </summary>
  protected bool popped = false;
  Item boobyTrap = null;
  bool boobyTrapHidden = false;

  /// <summary>
  /// Each renderer's shared materials as they were before the first highlight; SetHightlight
  /// restores them when the highlight is cleared.
  /// </summary>
  protected Dictionary<Renderer, Material[]> originalMaterials = new Dictionary<Renderer, Material[]>();
  /// <summary>
  /// Clones of source materials, keyed by source, so each source material is cloned only once;
  /// OnDestroy destroys these clones.
  /// </summary>
  protected Dictionary<Material, Material> replacementMaterials = new Dictionary<Material, Material>();

  [NonSerialized]
  private Dialogue dialogue = null;

  /// <summary>
  /// Shared by all entities, so IDs stay unique across the scene rather than per object.
  /// </summary>
  internal static Dictionary<int, Entity> usedEntityIDs = new Dictionary<int, Entity>();

  protected Entity()
  {
  }

  public virtual void Start()
  {
  }

  public virtual void Awake()
  {
    transform = gameObject.transform;
    // A view whose ID is still 0 is disabled here.
    if (photonView != null &&
        photonView.viewID == 0)
    {
      photonView.enabled = false;
    }
  }

  public virtual void OnDestroy()
  {
    // The key is removed before anything else, so the ID can be reused by a later
    // RegisterEntityID.
    usedEntityIDs.Remove(entityID);
    originalMaterials.Clear();
    originalMaterials = null;
    foreach (Material mat in replacementMaterials.Values)
    {
      Destroy(mat);
    }
    replacementMaterials = null;
    if (sceneEntity == true)
    {
      GameManager.UnRegisterSceneEntity(this);
    }

    if (GameManager.GetInstance() != null && photonView != null)
    {
      GameManager.GetInstance().RemoveOverHeadMessages(photonView.viewID);
    }

    // Only the online master client clears buffered RPCs and releases the view ID.
    if (PhotonNetwork.isMasterClient &&
        PhotonNetwork.offlineMode == false &&
        photonView != null)
    {
      PhotonNetwork.RemoveRPCs(photonView);
      photonView.OnDestroy();
      PhotonNetwork.UnAllocateViewID(photonView.viewID);
    }

    if (ScriptEngine.GetInstance() != null)
    {
      ScriptEngine.GetInstance().UnRegisterTaggedEntity(tagName, this);
    }
  }

  public virtual bool IsPopped()
  {
    return popped;
  }

  public virtual void RoofPopped()
  {
    if (popped == false)
    {
      popped = true;
      Utilities.SetRendererVisibilityMode(gameObject, false);
    }
  }

  public virtual void UnPopped()
  {
    popped = false;
    Utilities.SetRendererVisibilityMode(gameObject, true);
  }


  /// <summary>
  /// Writes the base keys that DeserializeEntity reads back; trader keys are written only when an
  /// Inventory component exists.
  /// </summary>
  public virtual void SerializeEntity(Dictionary<string, object> serializedState)
  {
    serializedState.Add("EntityTagName", tagName);
    serializedState.Add("Team", team);
    serializedState.Add("Role", role);

    Inventory inventory = GetComponent<Inventory>();
    if (inventory != null)
    {
      serializedState.Add("TraderFlag", inventory.isTrader);
      serializedState.Add("TraderBuyPriceMultiplier", inventory.buyPricePercent);
      serializedState.Add("TraderSellPriceMultiplier", inventory.sellPricePercent);
    }
  }

  /// <summary>
  /// Stores the value after passing it through Utilities.LazyClone; the ref parameter is only read.
  /// </summary>
  protected void SerializeState<T>(Dictionary<string, object> serializedState, string stateID, ref T currentState)
  {
    serializedState.Add(stateID, Utilities.LazyClone(currentState));
  }

  public virtual void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
  {
    // Anything loaded through this path is marked as a scene entity, which makes OnDestroy
    // unregister it and makes InitEntity skip tag registration.
    GameManager.RegisterSceneEntity(this);
    sceneEntity = true;

    DeSerializeState<string>(serializedState, "EntityTagName", ref tagName);
    // The tag is registered and the dialogue looked up only when a script engine exists; otherwise
    // dialogue stays null.
    if (ScriptEngine.GetInstance() != null)
    {
      ScriptEngine.GetInstance().RegisterTaggedEntity(tagName, this);
      dialogue = mapData.GetDialogueForEntityTag(tagName);
    }

    if (serializedState.ContainsKey("Team"))
    {
      team = (int)serializedState["Team"];
    }
    else
    {
      team = -1;
    }
    // The loaded values are captured as originals so that CleanUpEntity can reset to them. For
    // example, a missing "Team" key gives team -1 and originalTeam -1.
    originalTeam = team;

    if (serializedState.ContainsKey("Role"))
    {
      role = (int)serializedState["Role"];
    }
    else
    {
      role = -1;
    }
    originalRole = role;

    Inventory inventory = GetComponent<Inventory>();
    if (inventory != null)
    {
      // Each trader key is optional on its own, so a missing key leaves that inventory field
      // unchanged.
      if (serializedState.ContainsKey("TraderFlag"))
      {
        inventory.isTrader = (bool)serializedState["TraderFlag"];
      }
      if (serializedState.ContainsKey("TraderBuyPriceMultiplier"))
      {
        inventory.buyPricePercent = (int)serializedState["TraderBuyPriceMultiplier"];
      }
      if (serializedState.ContainsKey("TraderSellPriceMultiplier"))
      {
        inventory.sellPricePercent = (int)serializedState["TraderSellPriceMultiplier"];
      }
    }
  }

  /// <summary>
  /// Returns true only when the key exists and the cast succeeds. A missing key or a failed cast
  /// returns false and leaves output as it was, so the caller's default survives.
  /// </summary>
  protected bool DeSerializeState<T>(Dictionary<string, object> serializedState, string stateID, ref T output)
  {
    if (serializedState.ContainsKey(stateID))
    {
      try
      {
        output = Utilities.LazyClone<T>((T)serializedState[stateID]);
        return true;
      }
      catch (Exception e)
      {
        Debug.LogError("Could not deserialize " + stateID);
        Debug.LogException(e);
        return false;
      }
    }

    return false;
  }

  public virtual void InitEntity()
  {
    OcclusionData occlusionData = OcclusionData.GetInstance();
    if (occlusionData != null)
    {
      occlusionData.RegisterDynamicObject(gameObject);
    }

    // Scene entities registered their tag in DeserializeEntity, so only runtime-spawned entities
    // register here.
    if (sceneEntity == false)
    {
      if (ScriptEngine.GetInstance() != null)
      {
        ScriptEngine.GetInstance().RegisterTaggedEntity(tagName, this);
      }
    }

    if (dialogue != null)
    {
      dialogue.Initialize();
    }
    RegisterEntityID();
  }

  public void RegisterEntityID()
  {
    // The loop draws random integers until one is not in the shared table, then claims it.
    if (entityID == 0)
    {
      System.Random rng = new System.Random();
      do
      {
        entityID = rng.Next();
      }
      while (usedEntityIDs.ContainsKey(entityID));
      usedEntityIDs.Add(entityID, this);
    }
    // Covers an ID set elsewhere, such as by LoadSavedState; if another entity already holds that
    // ID, the existing mapping is kept.
    if (usedEntityIDs.ContainsKey(entityID) == false)
    {
      usedEntityIDs.Add(entityID, this);
    }
  }

  public virtual void LoadSavedState(EntitySaveData data)
  {
    gameObject.SetActive(data.isEnabled);
    entityID = data.entityID;
    transform.position = data.position.V3;
    transform.rotation = data.rotation.Q;
    team = data.team;
    role = data.role;

    // Topics are rebuilt from saved IDs; an ID that FindTopicByID cannot resolve is skipped.
    if (dialogue != null)
    {
      dialogue.activeTopics.Clear();
      dialogue.discussedTopics.Clear();
      for (int i = 0; i < data.activeTopics.Count; i++)
      {
        DialogueTopic topic = dialogue.FindTopicByID(data.activeTopics[i]);
        if (topic != null)
        {
          dialogue.activeTopics.Add(topic);
        }
      }
      for (int i = 0; i < data.discussedTopics.Count; i++)
      {
        DialogueTopic topic = dialogue.FindTopicByID(data.discussedTopics[i]);
        if (topic != null)
        {
          dialogue.discussedTopics.Add(topic);
        }
      }
    }
  }

  public virtual void SaveState(EntitySaveData data)
  {
    data.isEnabled = gameObject.activeInHierarchy;
    data.entityID = entityID;
    data.assetID = assetID;
    data.type = entityType;
    data.ownerPlayer = GetOwnerPlayerID();
    data.position = new Vector3Serializer(transform.position);
    data.rotation = new QuaternionSerializer(transform.rotation);
    data.team = team;
    data.role = role;
    data.sceneEntity = sceneEntity;

    // Topic IDs are appended to the lists in data, which are not cleared here first.
    if (dialogue != null)
    {
      for (int i = 0; i < dialogue.activeTopics.Count; i++)
      {
        data.activeTopics.Add(dialogue.activeTopics[i].topicID);
      }
      for (int i = 0; i < dialogue.discussedTopics.Count; i++)
      {
        data.discussedTopics.Add(dialogue.discussedTopics[i].topicID);
      }
    }
  }

  [PunRPC]
  public void ResetEntityRPC()
  {
    // Cleanup runs first so that team, role and the trap are reset before InitEntity registers the
    // entity again.
    CleanUpEntity();
    InitEntity();
  }

  public virtual void CleanUpEntity()
  {
    team = originalTeam;
    role = originalRole;
    if (boobyTrap != null)
    {
      // Only the master client destroys the trap object over the network; other clients just drop
      // their reference.
      if (PhotonNetwork.isMasterClient)
      {
        GameManager.GetInstance().NetDestroy(boobyTrap.gameObject);
      }
      boobyTrap = null;
    }
  }

  public virtual string GetDisplayName()
  {
    if (displayNameKey == null)
    {
      // The key is built once and then cached. For example, assetID 255 formats as "000000FF"
      // inside the key.
      displayNameKey = "Entitites." + assetID.ToString("X8") + ".displayname";
    }
    return Texts.GetText(displayNameKey);
  }

  public virtual bool IsOwnedBy(PhotonPlayer networkPlayer)
  {
    return false;
  }

  public virtual bool IsOwnedBy(int playerID)
  {
    return false;
  }

  public virtual PhotonPlayer GetOwner()
  {
    return null;
  }

  public virtual int GetOwnerPlayerID()
  {
    return -1;
  }

  public virtual void UpdateIndicatorColor()
  {
    if (indicator == null)
    {
      return;
    }

    Color color = GetIndicatorColor();
    Utilities.GetCachedComponent<Renderer>(indicator).material.color = color;
    if (minimapIndicator != null)
    {
      minimapIndicator.GetComponent<Renderer>().material.color = color;
    }
    if (targetIndicator != null)
    {
      targetIndicator.GetComponent<Renderer>().material.color = color;
    }
  }

  public void SetTargetIndicator(bool targeted)
  {
    isTargeted = targeted;
    if (targetIndicator != null)
    {
      targetIndicator.SetActive(targeted);
    }
  }

  public Color GetIndicatorColor()
  {
    // An entity owned by the local player gets a fixed hex colour; otherwise the colour is red for
    // enemies, green for friends, and white when neither applies or no GameManager exists.
    if (IsOwnedBy(PhotonNetwork.player) == false)
    {
      if (GameManager.GetInstance() != null && GameManager.GetInstance().IsEnemy(PhotonNetwork.player, this))
      {
        return new Color(1, 0, 0);
      }
      else if (GameManager.GetInstance() != null && GameManager.GetInstance().IsFriendly(PhotonNetwork.player, this))
      {
        return new Color(0, 1, 0);
      }
      else
      {
        return new Color(1, 1, 1);
      }
    }
    else
    {
      return Utilities.HexToColor("00B5FF");
    }
  }

  public Item GetBoobyTrap()
  {
    return boobyTrap;
  }

  [PunRPC]
  public void SetBoobyTrap(int trapItemID)
  {
    // A trapItemID of 0 disarms. Any other value looks up the item, detaches it from its
    // container, marks it hidden and attaches it to this entity's transform, or to the first
    // visibility source for a VisibleEntity.
    if (trapItemID != 0)
    {
      boobyTrap = Utilities.FindItemById(trapItemID);
      boobyTrap.boobyTrappedEntity = this;
      boobyTrap.container = null;
      boobyTrapHidden = true;
      Transform tagHook = this.transform;
      if (this is VisibleEntity)
      {
        tagHook = ((VisibleEntity)this).visibility_source[0];
      }
      boobyTrap.weaponController.WeaponEquiped(boobyTrap, tagHook);
    }
    else
    {
      boobyTrap = null;
      boobyTrapHidden = false;
    }
  }

  public bool GetBoobyTrapHidden()
  {
    return boobyTrapHidden;
  }

  [PunRPC]
  public void SetBoobyTrapHidden(bool hidden)
  {
    boobyTrapHidden = hidden;
  }

  public virtual int GetTeam()
  {
    return team;
  }

  public virtual bool HasPerk(PerkID perkID)
  {
    return false;
  }

  public virtual int GetSkillLevel(Skill skill)
  {
    return 0;
  }

  public bool IsSceneEntity()
  {
    return sceneEntity;
  }

  public virtual void SetHightlight(Color? highlightColor)
  {
    // A non-null colour swaps every mesh and skinned mesh renderer onto cached material clones
    // with _RimColor set. A null colour restores the recorded shared materials.
    Renderer[] renderers = GetComponentsInChildren<Renderer>();

    if (highlightColor != null)
    {
      foreach (Renderer renderer in renderers)
      {
        // Renderers with this tag keep their own materials and are never highlighted.
        if (renderer.tag == "Not Fading")
        {
          continue;
        }
        if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
        {
          Material[] from = renderer.sharedMaterials;
          Material[] to = new Material[from.Length];
          for (int i = 0; i < from.Length; ++i)
          {
            // A missing material leaves a null entry in the replacement array, and the colour pass
            // below skips it.
            if (from[i] == null)
            {
              Debug.LogError("Missing material: " + renderer.gameObject);
              continue;
            }
            Material replacement = null;
            replacementMaterials.TryGetValue(from[i], out replacement);
            if (replacement == null)
            {
              replacement = GameObject.Instantiate(from[i]) as Material;
              replacementMaterials.Add(from[i], replacement);
            }
            to[i] = replacement;
          }
          for (int i = 0; i < from.Length; ++i)
          {
            if (to[i] != null && to[i].HasProperty("_RimColor"))
            {
              to[i].SetColor("_RimColor", highlightColor.Value);
            }
          }
          // Only the first highlight records the originals, so repeated highlights with new
          // colours still restore the un-highlighted set.
          if (originalMaterials.ContainsKey(renderer) == false)
          {
            originalMaterials.Add(renderer, from);
          }
          renderer.materials = to;
        }
      }
    }
    else if (originalMaterials.Count > 0)
    {
      foreach (Renderer renderer in renderers)
      {
        if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
        {
          if (originalMaterials.ContainsKey(renderer) == true)
          {
            renderer.sharedMaterials = originalMaterials[renderer];
          }
        }
      }
    }
  }

  public virtual Vector3 GetCurrentPosition()
  {
    return transform.position;
  }

  public virtual Dialogue GetDialogue()
  {
    return dialogue;
  }
}
