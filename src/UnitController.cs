/*
 * Sets up a networked character unit and moves its state between the network, the map editor and
 * save games. Awake builds one instance of each action type bound to this unit, caches sibling
 * components and creates a visibility anchor, so it must run before any other method here.
 * InitPlayerUnit and InitSceneUnit each prepare charInfo and then call InitBase. InitBase ties the
 * unit to its owning player, has the master client load, equip and sync the inventory, resets
 * per-life state and finishes with InitVisuals. DeserializeEntity and SerializeEntity map
 * map-editor dictionaries to fields, while SaveState and LoadSavedState use EntitySaveData.
 * InitCharPreview and the editor branch of InitEntity build local previews with no
 * synchronization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RagdollHelper))]
[RequireComponent(typeof(MecanimControl))]
[RequireComponent(typeof(Inventory))]
public partial class UnitController : DestructibleEntity
{
    internal float horizontalReach = 0.75f;
    private float verticalReachUp = 0.5f;
    private float verticalReachDown = 0.5f;
    public Texture2D selectedUnitIndicator;
    public Texture2D unselectedUnitIndicator;
    public Texture2D unSeenUnitIndicator;
	public GameObject heightLevelIndicator;
    private Renderer heightLevelIndicatorRenderer;
    public Texture2D aboveIndicator;
    public Texture2D belowIndicator;
    public AudioSource footstepAudioSource;
    public AudioSource vocalAudioSource;

    public Transform handMountPoint;
    public Item shownEquipedItem;
    public Item shownInactiveItem;
    public Item shownEquipedArmor;
    private Transform rootBone;

    public CharacterData charInfo;
    public CharacterData originalCharData;
    public Stance currentStance;
    private Stance originalStance;
    public Behavior currentBehavior;
    private Behavior originalBehavior;
    public bool isSelected;
    public VehicleEntity currentVehicle;
    public int currentSeat;
    /// <summary>
    /// Allocated once in Awake and kept for the life of the unit.
    /// </summary>
    private UnityEngine.AI.NavMeshPath pathBuffer;
    private int currentWaypointIndex;
    internal RaycastHit lastGroundHit = new RaycastHit();
    private float maxSpeed;
    internal Vector3 lastVelocity;
    /// <summary>
    /// Cleared in InitBase, so a unit that is initialised again starts with no running actions.
    /// </summary>
    internal List<AbstractAction> activeActions = new List<AbstractAction>();
    internal List<Task> taskQueue = new List<Task>();
    private AbstractAction nextAction;
    /// <summary>
    /// One instance of each action type, each built in Awake with this unit as its owner; set to
    /// null in OnDestroy.
    /// </summary>
    private AbstractAction[] actions;
    public Vector3 targetPoint;
    /// <summary>
    /// Starts at the Utilities.INVALID_POSITON sentinel rather than at a real point.
    /// </summary>
    private Vector3 offmeshLerpTarget = Utilities.INVALID_POSITON;
    private Rigidbody rbody;
    internal int targetEntity;
    /// <summary>
    /// Set by InitBase from the owningPlayerID argument.
    /// </summary>
    public int ownerPlayerID;
    /// <summary>
    /// Photon player of the owner, read in InitBase; when the owner's entry has no photonPlayer,
    /// InitBase turns on AI for this unit.
    /// </summary>
    public PhotonPlayer ownerPlayer;
    public bool enableAI;
    public bool isBot;
    public float percentDetected;
    /// <summary>
    /// Name of the character definition in the map data; DeserializeEntity looks it up to build
    /// charInfo, and SerializeEntity writes it back only when it is non-empty.
    /// </summary>
    public string mapEntityDefinitionRef;
    /// <summary>
    /// When true, DeserializeEntity and the editor branch of InitEntity apply the three color
    /// overrides and the decoration list below on top of the definition.
    /// </summary>
    public bool mapEntityAppearanceOverride;
    public ColorWrapper skinColorOverride;
    public ColorWrapper hairColorOverride;
    public ColorWrapper playerColorOverride;
    public List<string> mapEntityDecorationOverride = new List<string>();
    /// <summary>
    /// When true, the item, hand and armor refs below replace those in charInfo before the
    /// inventory is loaded, in InitSceneUnit and in the editor branch of InitEntity.
    /// </summary>
    public bool mapEntityInvOverride;
    public List<ItemRef> mapEntityItemRefsOverride = new List<ItemRef>();
    public ItemRef mapEntityHand1RefOverride;
    public ItemRef mapEntityHand2RefOverride;
    public ItemRef mapEntityArmorRefOverride;
    /// <summary>
    /// Percentage of max HP a scene unit starts with. InitSceneUnit turns 50 into 0.5 times
    /// GetMaxHP(), and a value of 0 makes the master client broadcast Die.
    /// </summary>
    public int mapEntityCurentHPPercent = 100;
    /// <summary>
    /// Name that DeserializeEntity and LoadSavedState resolve through the map data into
    /// currentAIBehaviors.
    /// </summary>
    public string namedAIBehavior = "Defender_AI";
    public string originalAIBehavior = "Defender_AI";
    /// <summary>
    /// For bot owners, InitBase replaces this with MapData.GetBotAIBehavior().
    /// </summary>
    public List<AIBehaviorRef> currentAIBehaviors = new List<AIBehaviorRef>();
    private MecanimControl animControl;
    private LeftHandIK lefthandIK;
    private RagdollHelper ragdollHelper;
    private DecalManager decalManager;
    private RoofPoppingManager roofPoppingManager;
    public GameObject sneakIndicator;
    /// <summary>
    /// Semi-transparent color with an alpha of 0.4.
    /// </summary>
    private Color sneakIndicatorNormalColor = new Color(0, 0.7f, 1, 0.4f);
    internal AIBehavior AIBehavior;
    public Inventory inventory;
    public InventorySlot activeHand;
    public InventorySlot oldActiveHand;
    private float ragdollTimer;
    private bool ragdollSleeping;
    internal float incapacitationTimer;
    private float lastFootstepTime;
    internal CapsuleCollider capsule;
    private Shader unitShader;
    internal GameObject gibs;
    private float counter1s;
    private float counterhalfs;
    private float countertenths;
    /// <summary>
    /// Child transform created in Awake one unit above the root; InitBase resets visibility_source
    /// so it holds only this transform.
    /// </summary>
    private Transform unitVisSrc;

    public GameObject incapacitationUIPrefab;
    private GameObject incapacitationUIInstance;
    private Image incapacitationFillUI;
    private Image incapacitationReviveFillUI;
    
    /// <summary>
    /// Created with room for 10 entries.
    /// </summary>
    public List<UnitController> collidingUnits = new List<UnitController>(10);


    /// <summary>
    /// InitBase stops this routine and clears it, so a fade started before the unit was initialised
    /// again stops running.
    /// </summary>
    private Coroutine boneFadeRoutine;
    private Color? highlightColor = null;
    public bool isRecruitMaster = false;
    public AudioClip[] lootSounds;
    internal bool isRagdoll = false;
    internal float lastFalldamageCollisionHeight;
    internal float lastFalldamageCollisionTime;

    public bool initialised;
    private Vector3 lastPos;
    private float distanceTraveled;
    private float randomBloodTrailDistance;
    private int bloodPoolCounter;
    /// <summary>
    /// Upper bound of 10 blood pool decals.
    /// </summary>
    private int maxBloodPoolDecals = 10;
    public long activeActionMask;
    public long pendingActionMask;
    public int statusMask;
    private bool lowHitChance;
    private bool targetTooClose;
    private bool targetTooFar;
    private bool outOfAmmo;
    private Limb gibbedLimbs;
    /// <summary>
    /// Set to INVALID_POSITON in Awake, with lastFFEntityID set to 0 at the same time.
    /// </summary>
    internal Vector3 lastFFPos;
    private int lastFFEntityID;
    /// <summary>
    /// NonSerialized keeps the public last-used references below out of serialized data.
    /// </summary>
    [NonSerialized]
    public Skill lastUsedSkill;
    [NonSerialized]
    public Item lastUsedMedicineItem;
    [NonSerialized]
    public Item lastUsedRepairItem;
    [NonSerialized]
    public Item lastUsedTrapItem;
    [NonSerialized]
    public Item lastUsedThrownItem;
    [NonSerialized]
    public Item lastUsedLockpickItem;
    [NonSerialized]
    public Item lastUsedTurretItem;
    [NonSerialized]
    public Item lastUsedBarricadeItem;
    internal float lastNadeShotTime;
    internal int cachedDeathLimbs;
    internal bool cachedDeathCrit;
    internal int cachedDeathDmgType;
    /// <summary>
    /// Scratch objects allocated once and reused instead of being created per call.
    /// </summary>
    private Stats tempEffectSum = new Stats();
    /// <summary>
    /// Keyed by an int, each entry holds (Limb, GameObject) pairs; ClearReclaimables runs in
    /// OnDestroy only while a GameManager exists, and the dictionary is then set to null.
    /// </summary>
    private Dictionary<int, List<Tuple<Limb, GameObject>>> reclaimableInstances = new Dictionary<int, List<Tuple<Limb, GameObject>>>();
    /// <summary>
    /// -1 is the default and is also what InitSceneUnit passes, so scene units keep -1.
    /// </summary>
    public int charGMIndex = -1;
    private ShotResult tempShotResult = new ShotResult();

    private DestructibleEntity shieldTarget;

    /// <summary>
    /// Returns the weapon controller of the item in the hand being used. While a Switch_Hands
    /// action is active it reports the hand opposite activeHand, so with activeHand at Hand1 during
    /// a switch it returns the Hand2 item's controller. It returns null when the inventory is gone
    /// (it is set to null in OnDestroy) or the slot is empty.
    /// </summary>
    public WeaponController activeWeaponController
    {
        get
        {
            InventorySlot actualSlot = activeHand;
            if (IsActionActive(Action.Switch_Hands))
            {
                actualSlot = activeHand == InventorySlot.Hand1 ? InventorySlot.Hand2 : InventorySlot.Hand1;
            }
            Item currentItem = inventory == null? null : inventory.GetEquipedItem(actualSlot);
            if(currentItem == null)
            {
                return null;
            }
            return currentItem.weaponController;
        }
    }

    /// <summary>
    /// Runs once on creation. base.Awake is called first, then the action table, component caches,
    /// visibility anchor, synchronization and default state are set up before any Init method runs.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        entityType = EntityType.Unit;
        // The action objects keep a reference to this unit, so the table is built only after
        // base.Awake and is set to null in OnDestroy.
        actions = new AbstractAction[] {    new UnitController.IdleAction(this),
                                            new UnitController.MoveAction(this),
                                            new UnitController.ClimbLadderAction(this),
                                            new UnitController.AimAction(this),
                                            new UnitController.AttackAction(this),
                                            new UnitController.UseItemAction(this),
                                            new UnitController.UseSkillAction(this),
                                            new UnitController.ReloadAction(this),
                                            new UnitController.SwitchHandsAction(this),
                                            new UnitController.EquipItemAction(this),
                                            new UnitController.PickUpItemAction(this),
                                            new UnitController.DropItemAction(this),
                                            new UnitController.SwitchFireModeSlot1Action(this),
                                            new UnitController.SwitchFireModeSlot2Action(this),
                                            new UnitController.LootAction(this),
                                            new UnitController.TransferItemAction(this),
                                            new UnitController.UseDoorAction(this),
                                            new UnitController.EnterVehicleAction(this),
                                            new UnitController.ExitVehicleAction(this),
                                            new UnitController.LootAllAction(this),
                                            new UnitController.ChangeStanceAction(this),
                                            new UnitController.StuckOnTrapAction(this), // SetStuckOnTrapRPC
                                            new UnitController.StopAction(this),
                                            new UnitController.BuildItemAction(this),
                                            new UnitController.ToggleSneakAction(this),
                                            new UnitController.PickUpFlagAction(this),
                                            new UnitController.UseSwitchAction(this),
                                            new UnitController.StopPushKickAction(this),
                                            new UnitController.KnockedOutAction(this),
                                            new UnitController.SwitchAimTargetAction(this),
                                            new UnitController.IncapacitatedAction(this),
                                            new UnitController.StartDialogueAction(this)
        };

        inventory = GetComponent<Inventory>();
        animControl = GetComponent<MecanimControl>();
        ragdollHelper = GetComponent<RagdollHelper>();
        decalManager = DecalManager.GetInstance();
        roofPoppingManager = RoofPoppingManager.GetInstance();
        capsule = GetComponent<CapsuleCollider>();
        AIBehavior = GetComponent<AIBehavior>();
        // A separate anchor one unit above the root gives line-of-sight checks an eye point at
        // about head height instead of at the feet.
        unitVisSrc = new GameObject("Unit Vis src").transform;
        unitVisSrc.parent = this.transform;
        unitVisSrc.localPosition = new Vector3(0, 1, 0);
        visibility_source = new Transform[] { unitVisSrc };
        rootBone = transform;
        // Synchronizes only the root transform; InitCharPreview later passes null to turn
        // synchronization off for previews.
        InitSynchronization(new Transform[] { transform });
        lastPos = transform.position;
        distanceTraveled = 0;
        randomBloodTrailDistance = 1;
        bloodPoolCounter = 0;
        originalStance = Stance.Stand;
        currentStance = originalStance;
        originalSneakState = false;
        sneaking = originalSneakState;
        originalBehavior = Behavior.Aggressive;
        currentBehavior = originalBehavior;
        activeHand = InventorySlot.Hand1;
        pathBuffer = new UnityEngine.AI.NavMeshPath();
        rbody = GetComponent<Rigidbody>();
        // Puts the rigidbody's center of mass at the root's origin instead of the one Unity
        // computes from the colliders.
        rbody.centerOfMass = Vector3.zero;
        // Subscribes to the begin, end and loop animation events so that the matching handlers on
        // this unit are called.
        animControl.OnAnimationBegin += new MecanimControl.AnimEvent(OnAnimationBegin);
        animControl.OnAnimationEnd += new MecanimControl.AnimEvent(OnAnimationEnd);
        animControl.OnAnimationLoop += new MecanimControl.AnimEvent(OnAnimationLoop);
        unitShader = AssetDB.GetInstance().GetPrefab<Shader>("Shaders/CharacterOverlayDiffuseSpecular");
        lastFFPos = Utilities.INVALID_POSITON;
        lastFFEntityID = 0;
        // heightLevelIndicator must be assigned on the prefab, because its renderer is read here
        // without a null check.
        heightLevelIndicatorRenderer = heightLevelIndicator.GetComponentInChildren<Renderer>();
    }

    /// <summary>
    /// Tells the GameManager the unit is gone and resets the inventory only while a GameManager
    /// instance still exists, then drops references to components, items and textures.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        if (GameManager.GetInstance() != null)
        {
            GameManager.GetInstance().UnitDestroyed(this, ownerPlayerID);
        }
        // Cleared so that code which checks initialised treats the unit as inactive.
        initialised = false;
        if (GameManager.GetInstance() != null)
        {
            inventory.Reset();
            ClearReclaimables();
        }
        animControl = null;
        lefthandIK = null;
        ragdollHelper = null;
        decalManager = null;
        roofPoppingManager = null;
        lastUsedMedicineItem = null;
        lastUsedRepairItem = null;
        reclaimableInstances = null;
        inventory = null;
        actions = null;
        currentVehicle = null;
        selectedUnitIndicator = null;
        unselectedUnitIndicator = null;
        unSeenUnitIndicator = null;
        aboveIndicator = null;
        belowIndicator = null;
        handMountPoint = null;
        shownEquipedItem = null;
        shownInactiveItem = null;
        shownEquipedArmor = null;
        rootBone = null;
    }

    /// <summary>
    /// Photon RPC. The master client calls it locally and then sends the same bytes to every other
    /// client; those clients run it without sending it on, so each client initialises the unit
    /// exactly once. charInfo comes from the serialized bytes, and originalCharData keeps a
    /// separate clone of it.
    /// </summary>
    [PunRPC]
    public void InitPlayerUnit(int owningPlayerID, int charGMIndex, byte[] serializedCharInfo)
    {
        charInfo = Utilities.DeSerialize<CharacterData>(serializedCharInfo);
        originalCharData = (CharacterData)charInfo.Clone();
        // base.InitEntity runs before InitBase, which needs charInfo and the entity to be ready.
        base.InitEntity();
        InitBase(owningPlayerID, charGMIndex);
        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("InitPlayerUnit", PhotonTargets.Others, owningPlayerID, charGMIndex, serializedCharInfo);
        }
    }

    /// <summary>
    /// Photon RPC for units placed in the map; charInfo must already come from DeserializeEntity.
    /// Like InitPlayerUnit, the master client relays it to the other clients.
    /// </summary>
    [PunRPC]
    public void InitSceneUnit(int owningPlayerID)
    {
        base.InitEntity();
        if (mapEntityInvOverride)
        {
            charInfo.itemRefs = mapEntityItemRefsOverride;
            charInfo.hand1Ref = mapEntityHand1RefOverride;
            charInfo.hand2Ref = mapEntityHand2RefOverride;
            charInfo.armorRef = mapEntityArmorRefOverride;
        }
        InitBase(owningPlayerID, -1);
        // Dividing by 100f keeps the result in floating point, so 25 percent of a 200 HP maximum
        // gives 50 instead of 0.
        charInfo.status.currentHealth = mapEntityCurentHPPercent / 100f * GetMaxHP();
        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("InitSceneUnit", PhotonTargets.Others, owningPlayerID);
            if (mapEntityCurentHPPercent == 0)
            {
                // The body is pushed backward with a force of 3000, and the Die RPC goes to every
                // client, the master included.
                photonView.RPC("Die", PhotonTargets.All, -this.transform.forward * 3000f, false, 0, false, 1);
            }
        }
    }

    /// <summary>
    /// Shared setup for network spawn and save loading. FindPlayerInfo's result is used on the next
    /// line with no null check, so the owner must already be registered. Then the master client
    /// loads and equips the inventory, per-life state is reset and InitVisuals runs last.
    /// </summary>
    private void InitBase(int owningPlayerID, int charGMIndex)
    {
        ownerPlayerID = owningPlayerID;
        this.charGMIndex = charGMIndex;
        PlayerInfo ownerPlayerInfo = GameManager.GetInstance().FindPlayerInfo(owningPlayerID);
        ownerPlayer = ownerPlayerInfo.photonPlayer;
        // -1 means no team or role has been set yet, so a value from map data or a save wins over
        // the owner's value.
        if (team == -1)
        {
            team = ownerPlayerInfo.team;
        }
        if (role == -1)
        {
            role = ownerPlayerInfo.role;
        }
        // An owner entry with no Photon player is not controlled by a connected human, so AI takes
        // over; bot owners also get the bot AI behaviors.
        if (ownerPlayerInfo.photonPlayer == null)
        {
            enableAI = true;
            if (ownerPlayerInfo.isBot)
            {
                currentAIBehaviors = MapData.GetBotAIBehavior();
                isBot = true;
            }
        }
        if (ownerPlayerInfo != null && !ownerPlayerInfo.units.Contains(this))
        {
            ownerPlayerInfo.units.Add(this);
        }
        // The local player's own units are marked seen here; InitVisuals later sets isSeen again
        // by team.
        if (ownerPlayer == PhotonNetwork.player)
        {
            isSeen = true;
        }
        GameManager.GetInstance().UnitSpawned(this, owningPlayerID);
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master client builds the inventory. It reads the view ID of each equipped
            // item (0 for an empty slot) and equips armor, Hand1 and Hand2 in that order, then
            // sends the inventory and character data to the other clients. Other clients only run
            // charInfo.Init on the inventory they already have.
            charInfo.LoadInventory(inventory, true);
            int armorID = inventory.GetEquipedItem(InventorySlot.Armor) == null ? 0 : inventory.GetEquipedItem(InventorySlot.Armor).photonView.viewID;
            int hand1ID = inventory.GetEquipedItem(InventorySlot.Hand1) == null ? 0 : inventory.GetEquipedItem(InventorySlot.Hand1).photonView.viewID;
            int hand2ID = inventory.GetEquipedItem(InventorySlot.Hand2) == null ? 0 : inventory.GetEquipedItem(InventorySlot.Hand2).photonView.viewID;
            EquipItemImpl(InventorySlot.Armor, armorID, true, false, false);
            EquipItemImpl(InventorySlot.Hand1, hand1ID, true, false, false);
            EquipItemImpl(InventorySlot.Hand2, hand2ID, true, false, false);
            inventory.Synchronize(photonView, null);
            charInfo.Init(this, inventory);
            SynchCharData(null);
        }
        else
        {
            charInfo.Init(this, inventory);
        }
        // Resets per-life state such as actions, tasks, stance, sneaking, behavior and hand, so a
        // unit that is initialised again (after a load or a revive) does not keep state from
        // before.
        activeActions.Clear();
        ClearTaskQueue(Action.Stop);
        currentStance = originalStance;
        sneaking = originalSneakState;
        currentBehavior = originalBehavior;
        activeHand = InventorySlot.Hand1;
        visibility_source = new Transform[] { unitVisSrc };
        // Removes any leftover incapacitation UI from an earlier incapacitation.
        if (incapacitationUIInstance != null)
        {
            Destroy(incapacitationUIInstance);
            incapacitationUIInstance = null;
            incapacitationFillUI = null;
        }
        initialised = true;
        alwaysVisible = false;
        canSee = true;
        canHear = true;
        LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
        // Turning the collider off and on again makes the physics engine re-register it, so its
        // contacts are evaluated again from the current position.
        capsule.enabled = false;
        capsule.enabled = true;
        // Takes the unit off the GameManager's list of dead bodies in case it was on it before
        // being initialised again.
        GameManager.GetInstance().deadBodies.Remove(this);
        if (boneFadeRoutine != null)
        {
            StopCoroutine(boneFadeRoutine);
            boneFadeRoutine = null;
        }
        InitVisuals();
    }

    private void InitVisuals()
    {
        // NOTE: This order is important for clothing/faces/decorations/headwear
        int armorID = inventory.GetEquipedItem(InventorySlot.Armor) == null ? 0 : inventory.GetEquipedItem(InventorySlot.Armor).photonView.viewID;
        // View IDs, with 0 meaning an empty slot, are passed to the Show methods, which take IDs
        // here.
        int hand1ID = inventory.GetEquipedItem(InventorySlot.Hand1) == null ? 0 : inventory.GetEquipedItem(InventorySlot.Hand1).photonView.viewID;
        ShowEquipedArmor(armorID);
        ShowEquipedItem(hand1ID);
        ApplyAnimationReplacements();
        UpdateIndicatorColor();
        UpdateVisibilitySourcePos();
        // Overrides the earlier isSeen value: the unit counts as seen when its team matches the
        // local player's team.
        isSeen = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == team;
        SetRendererVisiblility(IsVisible());
        // Dead units are not sent to the idle animation.
        if (IsAlive())
        {
            PlayAnimationRPC((int)AnimationSlot.Idle, (int)currentStance, (int)GetCurrentWeaponType(), 0, 0, 1, false);
        }
    }

    /// <summary>
    /// Builds a local preview from the given data and inventory with no network setup. Indicators
    /// are hidden, the idle pose is played, and synchronization is turned off at the end.
    /// </summary>
    public void InitCharPreview(CharacterData info, Inventory inventory, Stance stance)
    {
        charInfo = info;
        charInfo.CalculateCurrentProperties();
        isSeen = true;
        currentStance = stance;
        this.inventory = inventory;
        ShowEquipedArmor(inventory.GetEquipedItem(InventorySlot.Armor));
        ShowEquipedItem( inventory.GetEquipedItem(InventorySlot.Hand1), true);
        ApplyAnimationReplacements();
        indicator.SetActive(false);
        minimapIndicator.SetActive(false);
        sneakIndicator.SetActive(false);
        targetIndicator.SetActive(false);
        heightLevelIndicator.SetActive(false);
        PlayAnimationRPC((int)AnimationSlot.Idle, (int)stance, (int)GetCurrentWeaponType(), 0, 0.5f, 1, false);
        // HACK: Used to force weaponcontroller mirror state
        PlayAnimationRPC((int)AnimationSlot.Idle, (int)stance, (int)GetCurrentWeaponType(), 0, 0.5f, 1f, false);
        // Disable sync after init
        InitSynchronization(null);
    }

    /// <summary>
    /// Builds a navmesh area mask: bit 0 for walkable areas, bit 3 for ladders when AI is on, and
    /// bit 5+team for the team's own areas. An AI unit on team 2 gets 1|8|128 = 137, and a player
    /// unit on team 0 gets 1|32 = 33.
    /// </summary>
    public int GetNavMask()
    {
        int mask = 1; // walkable
        if (enableAI)
        {
            mask |= 8; // ladder
            if (isBot)
            {
                isBot = true;
            }
        }
        mask |= (1 << (5 + team));
        return mask;
    }

    /// <summary>
    /// Reads map-editor state into fields. Keys that are looked up with ContainsKey are optional.
    /// UnitStance, UnitSneaked and UnitBehavior are read directly, so they must be present; the
    /// hair, skin and misc color keys and UnitDecorOverride must be present when UnitColorOverride
    /// is true, and UnitItemRefsOverride when UnitInvOverride is true. charInfo must not be null by
    /// the end, because it is cloned into originalCharData.
    /// </summary>
    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);
        charInfo = null;

        // A known definition is cloned, so the overrides below change only this unit's copy; an
        // unknown name falls back to a new character with default values.
        if (serializedState.ContainsKey("mapEntityDefinitionRef"))
        {
            mapEntityDefinitionRef = (string)serializedState["mapEntityDefinitionRef"];
            charInfo = mapData.GetCharacterDefinition(mapEntityDefinitionRef);
            if(charInfo == null)
            {
                charInfo = new CharacterData();
                charInfo.SetNewCharDefaults();
            }
            else
            {
                charInfo = (CharacterData)charInfo.Clone();
            }
        }

        // Team and role overrides also set the original values that the entity keeps.
        if (serializedState.ContainsKey("UnitTeamValue"))
        {
            team = (int)serializedState["UnitTeamValue"];
            originalTeam = team;
        }

        if (serializedState.ContainsKey("UnitRoleValue"))
        {
            role = (int)serializedState["UnitRoleValue"];
            originalRole = role;
        }

        if(charInfo == null)
        {
            Debug.LogError("Missing character definition " + mapEntityDefinitionRef);
        }

        if (serializedState.ContainsKey("UnitColorOverride"))
        {
            mapEntityAppearanceOverride = (bool)serializedState["UnitColorOverride"];
        }
        // Color overrides are written into charInfo as well as kept in the fields, so
        // SerializeEntity can write them back out.
        if (mapEntityAppearanceOverride)
        {
            hairColorOverride = (ColorWrapper)serializedState["UnitHairColorOverride"];
            charInfo.hairColor.FillColor(hairColorOverride.ToColor());
            skinColorOverride = (ColorWrapper)serializedState["UnitSkinColorOverride"];
            charInfo.skinColor.FillColor(skinColorOverride.ToColor());
            playerColorOverride = (ColorWrapper)serializedState["UnitMiscColorOverride"];
            charInfo.playerColor.FillColor(playerColorOverride.ToColor());
            mapEntityDecorationOverride = (List<string>)serializedState["UnitDecorOverride"];
            charInfo.decorations.Clear();
            charInfo.decorations.AddRange(mapEntityDecorationOverride);
        }
        originalStance = (Stance)serializedState["UnitStance"];
        currentStance = originalStance;
        originalSneakState = (bool)serializedState["UnitSneaked"];
        sneaking = originalSneakState;
        originalBehavior = (Behavior)serializedState["UnitBehavior"];
        currentBehavior = originalBehavior;
        if (serializedState.ContainsKey("UnitAIBehavior"))
        {
            namedAIBehavior = (string)serializedState["UnitAIBehavior"];
        }
        originalAIBehavior = namedAIBehavior;
        currentAIBehaviors = mapData.GetAIBehaviorByName(namedAIBehavior);

        if (serializedState.ContainsKey("UnitInvOverride"))
        {
            mapEntityInvOverride = (bool)serializedState["UnitInvOverride"];
        }
        if (mapEntityInvOverride)
        {
            mapEntityItemRefsOverride.Clear();
            mapEntityItemRefsOverride.AddRange((List<ItemRef>)serializedState["UnitItemRefsOverride"]);
            // Hand and armor refs are optional; a missing key clears the override to null, so an
            // empty slot from the saved map stays empty.
            if (serializedState.ContainsKey("UnitHand1RefOverride"))
            {
                mapEntityHand1RefOverride = (ItemRef)serializedState["UnitHand1RefOverride"];
            }
            else
            {
                mapEntityHand1RefOverride = null;
            }
            if (serializedState.ContainsKey("UnitHand2RefOverride"))
            {
                mapEntityHand2RefOverride = (ItemRef)serializedState["UnitHand2RefOverride"];
            }
            else
            {
                mapEntityHand2RefOverride = null;
            }
            if (serializedState.ContainsKey("UnitArmorRefOverride"))
            {
                mapEntityArmorRefOverride = (ItemRef)serializedState["UnitArmorRefOverride"];
            }
            else
            {
                mapEntityArmorRefOverride = null;
            }
        }
        if (serializedState.ContainsKey("UnitHPOverride"))
        {
            mapEntityCurentHPPercent = (int)serializedState["UnitHPOverride"];
        }
        else
        {
            mapEntityCurentHPPercent = 100;
        }
        if (serializedState.ContainsKey("isRecruitMaster"))
        {
            isRecruitMaster = (bool)serializedState["isRecruitMaster"];
        }
        // The clone is taken after all overrides, so originalCharData matches the configured unit.
        originalCharData = (CharacterData)charInfo.Clone();
    }

    /// <summary>
    /// Writes editor state with Dictionary.Add, which throws on a duplicate key, so the dictionary
    /// must not already hold these keys beyond what base.SerializeEntity adds. Stance and behavior
    /// are stored as ints, the form DeserializeEntity casts back.
    /// </summary>
    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);
        if (mapEntityDefinitionRef != null && mapEntityDefinitionRef.Length > 0)
        {
            serializedState.Add("mapEntityDefinitionRef", mapEntityDefinitionRef);
        }

        serializedState.Add("UnitColorOverride", mapEntityAppearanceOverride);
        if (mapEntityAppearanceOverride)
        {
            serializedState.Add("UnitHairColorOverride", hairColorOverride);
            serializedState.Add("UnitSkinColorOverride", skinColorOverride);
            serializedState.Add("UnitMiscColorOverride", playerColorOverride);
            serializedState.Add("UnitDecorOverride", mapEntityDecorationOverride);
        }
        serializedState.Add("UnitSneaked", sneaking);
        serializedState.Add("UnitStance", (int)currentStance);
        serializedState.Add("UnitBehavior", (int)currentBehavior);
        serializedState.Add("UnitAIBehavior", namedAIBehavior);
        serializedState.Add("UnitInvOverride", mapEntityInvOverride);
        if (mapEntityInvOverride)
        {
            // When the inventory override is on, the stored refs are rebuilt from the live
            // inventory, so changes made in the editor replace the earlier override lists.
            mapEntityItemRefsOverride.Clear();
            foreach (Item i in inventory.items)
            {
                mapEntityItemRefsOverride.Add(ItemRef.FromItem(i));
            }
            mapEntityHand1RefOverride = null;
            mapEntityHand2RefOverride = null;
            mapEntityArmorRefOverride = null;
            if (inventory.GetEquipedItem(InventorySlot.Hand1) != null)
            {
                mapEntityHand1RefOverride = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand1));
            }
            if (inventory.GetEquipedItem(InventorySlot.Hand2) != null)
            {
                mapEntityHand2RefOverride = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Hand2));
            }
            if (inventory.GetEquipedItem(InventorySlot.Armor) != null)
            {
                mapEntityArmorRefOverride = ItemRef.FromItem(inventory.GetEquipedItem(InventorySlot.Armor));
            }
            if (mapEntityHand1RefOverride != null)
            {
                serializedState.Add("UnitHand1RefOverride", mapEntityHand1RefOverride);
            }
            else
            {
                // An empty hand or armor slot leaves its key out, which DeserializeEntity reads
                // back as a null override.
                serializedState.Remove("UnitHand1RefOverride");
            }
            if (mapEntityHand2RefOverride != null)
            {
                serializedState.Add("UnitHand2RefOverride", mapEntityHand2RefOverride);
            }
            else
            {
                serializedState.Remove("UnitHand2RefOverride");
            }
            if (mapEntityArmorRefOverride != null)
            {
                serializedState.Add("UnitArmorRefOverride", mapEntityArmorRefOverride);
            }
            else
            {
                serializedState.Remove("UnitArmorRefOverride");
            }
            serializedState.Add("UnitItemRefsOverride", mapEntityItemRefsOverride);
        }
        serializedState.Add("UnitHPOverride", mapEntityCurentHPPercent);
        serializedState.Add("isRecruitMaster", isRecruitMaster);
    }

    public override void LoadSavedState(EntitySaveData data)
    {
        // NOTE: Load order is important!
        base.LoadSavedState(data);
        // charInfo and HP come from the save before InitBase runs. Sneak, hand and fire-mode state
        // is applied after InitBase, because InitBase resets sneaking and activeHand.
        charInfo = data.charInfo;
        charInfo.status.currentHealth = data.currentHP;
        currentStance = data.crouching? Stance.Crouch : Stance.Stand;
        namedAIBehavior = data.namedAIBehavior;
        currentAIBehaviors = GameManager.GetInstance().currentMapData.GetAIBehaviorByName(namedAIBehavior);
        InitBase(data.ownerPlayer, data.charGMIndex);
        if(data.sneaking)
        {
            SetSneakRPC(true);
        }

        ((SwitchHandsAction)GetActionInstance(Action.Switch_Hands)).DoSwap(data.activeHand);
        // A saved mode index below 0 means no mode was saved for that hand; otherwise the index
        // selects an entry from the weapon definition's fireModes.
        if(data.currentModeHand1>=0)
        {
            inventory.slots[(int)InventorySlot.Hand1].weaponController.SetCurrentMode(inventory.slots[(int)InventorySlot.Hand1].itemData.weaponDefinition.fireModes[data.currentModeHand1]);
        }
        if(data.currentModeHand2>=0)
        {
            inventory.slots[(int)InventorySlot.Hand2].weaponController.SetCurrentMode(inventory.slots[(int)InventorySlot.Hand2].itemData.weaponDefinition.fireModes[data.currentModeHand2]);
        }
        inventory.slots[(int)InventorySlot.Hand1].weaponController.SetAimTarget((int)data.aimTargetHand1);
        inventory.slots[(int)InventorySlot.Hand2].weaponController.SetAimTarget((int)data.aimTargetHand2);

        // HP is written again after InitBase, so the saved value is the one that stays.
        charInfo.status.currentHealth = data.currentHP;
        // Exactly 0 HP restores a dead unit. An empty inventory leads to SetPassengerBody;
        // otherwise the body is placed at the unit's current position and rotation.
        if (data.currentHP == 0.0f)
        {
            Die(-this.transform.forward * 3000f, false, 0, false, 1);
            if (inventory.IsEmpty())
            {
                SetPassengerBody();
            }
            else
            {
                SetDeadBody(transform.position, transform.rotation);
            }
        }
        else if (data.currentHP < 0 && !GameManager.GetInstance().serverConfig.instantDeath)
        {
            incapacitationTimer = data.incapacitationTimer;
            InterruptActiveStates(Action.Incapacitated);
            ClearTaskQueue(Action.Incapacitated);
            activeActions.Add(GetActionInstance(Action.Incapacitated));
            UpdateActionMask();
            photonView.RPC("Incapacitated", PhotonTargets.All, Vector3.zero, 0, 0);
        }

        // A vehicle ID of 0 means none. Otherwise the vehicle is found through
        // Entity.usedEntityIDs, and the seat is set on the vehicle and on the unit with the saved
        // seat number.
        if(data.currentVehicle != 0)
        {
            VehicleEntity cVehicle = Entity.usedEntityIDs[data.currentVehicle] as VehicleEntity;
            cVehicle.SetPassenger(photonView.viewID, data.currentSeat);
            SetVehicle(cVehicle.photonView.viewID, data.currentSeat, Vector3.zero);
        }
    }

    /// <summary>
    /// Writes this unit's state into the save record. charInfo is cloned, and the inventory
    /// contents are written into the clone. Both hand slots' weapon controllers are read without
    /// null checks to store fire-mode indices and aim targets.
    /// </summary>
    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        data.charGMIndex = charGMIndex;
        data.charInfo = Utilities.LazyClone(charInfo);
        data.charInfo.SetInventoryContents(inventory);
        data.currentHP = charInfo.status.currentHealth;
        data.sneaking = sneaking;
        data.crouching = currentStance == Stance.Crouch;
        data.namedAIBehavior = namedAIBehavior;
        // Vehicle fields are written only while the unit is in a vehicle; LoadSavedState treats a
        // vehicle ID of 0 as none.
        if(currentVehicle != null)
        {
            data.currentVehicle = currentVehicle.entityID;
            data.currentSeat = currentSeat;
        }
        data.activeHand = activeHand;
        data.currentModeHand1 = inventory.slots[(int)InventorySlot.Hand1].weaponController.GetCurrentModeIndex();
        data.currentModeHand2 = inventory.slots[(int)InventorySlot.Hand2].weaponController.GetCurrentModeIndex();
        data.aimTargetHand1 = inventory.slots[(int)InventorySlot.Hand1].weaponController.GetAimTarget();
        data.aimTargetHand2 = inventory.slots[(int)InventorySlot.Hand2].weaponController.GetAimTarget();
    }

    /// <summary>
    /// When a map is being edited and charInfo exists, rebuilds the unit's preview: it resets and
    /// reloads the inventory with any override refs, applies appearance overrides, replaces the
    /// displayed models and hides indicators.
    /// </summary>
    public override void InitEntity()
    {
        base.InitEntity();
        if (charInfo != null)
        {
            if(GUIManager.isEditingMap)
            {
                inventory.Reset();
                shownEquipedArmor = null;
                shownEquipedItem = null;
                if (mapEntityInvOverride)
                {
                    charInfo.itemRefs = mapEntityItemRefsOverride;
                    charInfo.hand1Ref = mapEntityHand1RefOverride;
                    charInfo.hand2Ref = mapEntityHand2RefOverride;
                    charInfo.armorRef = mapEntityArmorRefOverride;
                }
                charInfo.LoadInventory(inventory,false);
                charInfo.Init(this, inventory);
                if(mapEntityAppearanceOverride)
                {
                    charInfo.skinColor.FillColor(skinColorOverride.ToColor());
                    charInfo.hairColor.FillColor(hairColorOverride.ToColor());
                    charInfo.playerColor.FillColor(playerColorOverride.ToColor());
                    charInfo.decorations.Clear();
                    charInfo.decorations.AddRange(mapEntityDecorationOverride);
                }
                // Destroy charpreview
                var charModels = GetComponentsInChildren<ItemModel>();
                foreach (var model in charModels)
                {
                    Destroy(model.gameObject);
                }
                ShowEquipedArmor(inventory.GetEquipedItem(InventorySlot.Armor));
                // The hand item is shown only after armor has been shown successfully.
                if (shownEquipedArmor != null)
                {
                    ShowEquipedItem(inventory.GetEquipedItem(InventorySlot.Hand1), true);
                }
                isSeen = true;
                SetRendererVisiblility(IsVisible());
                indicator.SetActive(false);
                minimapIndicator.SetActive(false);
                sneakIndicator.SetActive(false);
                targetIndicator.SetActive(false);
                heightLevelIndicator.SetActive(false);
                PlayAnimationRPC((int)AnimationSlot.Idle, (int)currentStance, (int)GetCurrentWeaponType(), 0, 0, 1, false);
            }
        }
    }
}
