/*
 * Holds the working state of a map editor screen and prepares it for use. Awake creates the Steam
 * Workshop query callback, resets a temporary inventory, builds three team-coloured label styles,
 * turns physics layer names into raycast masks and allocates the caches and brush lists, then
 * calls ResetUI and InitHelpTexts. LoadNewEmptyMap is a coroutine that shows the loading screen
 * and replaces the scene with an empty one. It then creates a default MapData, sizes the terrain,
 * copies the splat textures and alphamaps used for painting and scans occlusion. Finally it loads
 * the tile, object and vehicle catalogues from Resources and hands over to MapLoaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using System;

using Steamworks;
using System.Reflection;

public partial class MapEditorGUI : AbstractGUIScreen
{
    private const int ButtonHeight = 50;
    private const int DIALOG_WIDTH = 800;
    private const int DIALOG_HEIGHT = 800;
    private const int EDITORWINDOWWIDTH = 820;
    private const int MENUBUTTON_HEIGHT = 90;
    private const int ITEMIMAGEWIDTH = 260;
    private const int ITEMIMAGEHEIGHT = 148;
    
    //OPEN DIALOG
    private Vector2 openMapScrollPosition = new Vector2();
    private int mapListSelectionIndex;

    /// <summary>
    /// The map currently open in the editor; LoadNewEmptyMap replaces it with a fresh MapData that
    /// has its default configs applied.
    /// </summary>
    public MapData editedMap;
    /// <summary>
    /// LoadNewEmptyMap sets this false, along with templateMapFile, and sets unsavedNewFile true,
    /// so a brand-new map counts as editable and never yet written.
    /// </summary>
    public bool readOnly;
    public bool templateMapFile;
    public bool unsavedNewFile;
    /// <summary>
    /// Nullable, so having no Workshop update time is a distinct state from any real timestamp.
    /// </summary>
    public DateTime? lastUGCUpdateTime;
    private MapData[] mapList;

    private OpenDialogType openDialogType;
    private int lastKeyboardControl;
    private string tempString;
    private ServerConfig selectedSettings;
    /// <summary>
    /// The editor opens on the map details content.
    /// </summary>
    internal EditorContent currentContent = EditorContent.details;
    
    //Play Mode
    private Vector2 playtestCampaignObjetivesScrollPosition = new Vector2();

    //MAP DETAILS SCREEN
    private Vector2 gameStyleSettingScrollPosition = new Vector2();
    private Vector2 teamScrollPosition = new Vector2();
    private GUIStyle friendlyStyle;
    private GUIStyle neutralStyle;
    private GUIStyle enemyStyle;
    private Vector2 itemBrowseScrollPosition = new Vector2();
    private List<Entity> availableVehicles;
    private List<TileSet> availableTileSets;
    private List<TileSet> availableObjects;
    
    // PLACE TILES
    private Dictionary<TileSet, Texture2D> tileSetImages;
    private Dictionary<TileMetadata, Texture2D> tileImages;
    private Dictionary<Entity, Texture2D> entityImages;
    private Dictionary<string, Texture2D> unitImages;
    private TileSet selectedTileset;
    public Color guiBackgroundColor = Color.grey;
    private Vector2 tileSetScrollPosition = new Vector2();
    private string entitySearchText = string.Empty;
    private Vector2 tileScrollPosition = new Vector2();
    private Vector2 entityScrollPosition = new Vector2();
    private List<TileSet> filteredTileSets;
    private List<TileData> filteredTiles;
    private List<Entity> filteredEntities;
    private string tileFilterText = string.Empty;
    private bool showTileSets = true;
    private bool canMakeNewPreview;
    
    //CHANGE SELECTION
    private List<TileSet> filteredSelectionSets;
    private bool showSelectionSets = true;

    private TileSet selectedSelectionSet;
    private List<TileData> filteredSelectionElements;
    private List<Entity> filteredSelectionEntities;
    private int selectedWaveEntityIndex;

    //CHANGE HILLS
    private float randomRot = 180;

    private List<TileSet> emptyList = new List<TileSet>();
    private List<TileSet> filteredObjectSets;
    private TileSet selectedObjectSet;
    private List<TileData> filteredObjectElements;

    //CHARACTER EDITOR
    private Vector2 charEditorScrollPosition = new Vector2();
    private Vector2 charEditorPerkScrollPosition = new Vector2();

    //UNIT PLACEMENT
    private Vector2 unitScrollPosition = new Vector2();
    public Texture2D noMapImage;

    //INVENTORY
    private Vector2 inventoryScrollPosition = new Vector2();
    private bool showObjectSets = true;

    //SELECTION
    private int tileLayerMask;
    private int terrainLayerMask;
    private int entityLayerMask;
    private int gadgetLayerMask;
    private List<GameObject> selectedObjects = new List<GameObject>();
    private HashSet<GameObject> oldSelection = new HashSet<GameObject>();
    private HashSet<GameObject> cubeSelectedObjects = new HashSet<GameObject>();
    private Dictionary<Renderer, Material[]> originalMaterials = new Dictionary<Renderer, Material[]>();
    private Dictionary<Material, Material> selectionMaterials = new Dictionary<Material, Material>();
    private HashSet<GameObject> highlightedObjects = new HashSet<GameObject>();
    private List<GameObject> allObjects = new List<GameObject>();
    private Vector2 selectionEditorScrollPosition = new Vector2();
    private bool selectionIsAllUnits;
    private bool selectionIsAllSpawn;
    /// <summary>
    /// Channels are given as 0–255 values divided by 255, so 161 becomes about 0.631; the selection
    /// tint uses alpha 0.1 and the unit variant reuses the same RGB at alpha 0.5.
    /// </summary>
    public Color selectionColor = new Color(161 / 255f, 181 / 255f, 138 / 255f, 0.1f);
    public Color unitSelectionColor = new Color(161 / 255f, 181 / 255f, 138 / 255f, 0.5f);
    private Color selectionGUIColor = Utilities.HexToColor("ffa500");
    public GameObject lastHit;

    //ITEM EDITOR
    private CharacterData editedcharData;
    private ItemData editedItemData;
    private Vector2 itemEditorScrollPosition = new Vector2();
    private Texture2D[] availableFaces;
    private Texture2D[] allFaces;
    internal List<SpawnPoint> spawnPoints;
    internal List<GenericZone> zones;
    internal List<ScriptEvent> scripts;
    internal List<Timer> timers;
    internal List<NavMeshHole> navHoles;
    internal List<TerrainHole> terrainHoles;

    //UNDO SYSTEM
    private Stack<IUndoableAction> undoStack = new Stack<IUndoableAction>();
    private Stack<IUndoableAction> redoStack = new Stack<IUndoableAction>();
    private Stack<IUndoableAction> undoStackBP = new Stack<IUndoableAction>();
    private Stack<IUndoableAction> redoStackBP = new Stack<IUndoableAction>();

    //PLACEMENT
    private TilePlacementMode placementmode = TilePlacementMode.Grid;
    private bool continuousPlacement = true;
    /// <summary>
    /// Keyed by Vector3, and Dictionary compares keys with Vector3.Equals, which is exact per
    /// component, so a lookup only hits when the position matches bit for bit.
    /// </summary>
    private Dictionary<Vector3, TileNodeState> nodeStates = new Dictionary<Vector3, TileNodeState>();
    private Dictionary<Vector3, BPTileSet> nodeTileSets = new Dictionary<Vector3, BPTileSet>();

    private List<Vector3> insidePositions = new List<Vector3>();
    private float placementSpacing = 2;

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    private TileNodeState[] bpStateArray = new TileNodeState[0];

    private List<GameObject> copiedObjects = new List<GameObject>();

    // campaign editor
    private bool editingCampaignName = false;
    private string tempCampaignName;
    private Texture2D worldMap;
    private CampaignLocation editedWorldLocation;
    private int dialogSelectionIndex;
    private int topicSelectionIndex;
    private int objectiveSelectionIndex;
    private Dictionary<string, ObjectiveState> playtestCampaignObjectiveStates = new Dictionary<string, ObjectiveState>();

    // Terrain Texture Editor
    private Texture2D[] terrainSplats;
    private Vector2 terrainTextureScrollPos;

    //Wave Editor
    private List<WaveEntityRef> copiedEntities;
    private bool showBestiary = false;
    private Wave editedWave;
    /// <summary>
    /// Both indices start at -1, outside any valid list index.
    /// </summary>
    private int waveSystemSelectionIndex = -1;
    private int waveSelectionIndex = -1;
    private WaveSystem emptyWaveSystem = new WaveSystem();
    private Wave emptyWave = new Wave();
    private WaveEntityRef emptyEntityRef = new WaveEntityRef();
    private AIBehaviorHolder emptyBehavior = new AIBehaviorHolder();
    private int behaviorSelectionIndex = -1;
    private AIBehaviorHolder behaviorSelection = null;

    //Transmission Editor
    private int transmissionSelectionIndex = -1;
    private RadioTransmission emptyTransmission = new RadioTransmission();
    
    //Popups
    private Rect hand1Rect;
    private Rect hand2Rect;
    private Rect armorRect;
    private Rect scriptTrigerItemSlotRect = new Rect();

    private List<ItemData> filteredArmoryItems;
    private ItemType armoryTypeFilter;

    private Rect colorPickerRect;
    private Rect mineFieldItemRect;

    private Dictionary<string, List<string>> popupData;
    private float popupMouseY;
    private bool showPopup = false;
    private List<Vector2> popupScrollPositions;
    private Action<string> popupCallBack;
    private List<string> popupSelection;
    private string tagNameSelectResult = null;
    private string scriptResponseSelectResult = null;
    private string scriptTriggerSelectResult = null;
    private string scriptConditionSelectResult = null;
    private Action<MapData> importDialogCallback;

    private TerrainTool selectedTerrainTool = TerrainTool.RaiseLower;
    private TerrainTool previousTerrainTool = TerrainTool.RaiseLower;
    public Texture2D[] terrainToolIcons;
    private int selectedTerrainTextureIndex;
    /// <summary>
    /// Six slots each: a brush list, selected index, size, rotation and strength; the starting
    /// integer strength of 25 is the float strength 0.25 scaled by 100.
    /// </summary>
    private List<int>[] selectedTerrainBrushes = new List<int>[6];
    private int[] selectedTerrainBrushIndex = new int[6];
    private int[] terrainBrushSize = { 5, 5, 5, 5, 5, 5 };
    private int[] terrainBrushRotation = new int[6];
    private bool randomBrushRotation;
    private float[] terrainBrushStrength = { 0.25f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };
    private int[] terrainBrushStrengthInt = { 25, 25, 25, 25, 25, 25 };
    private float terrainBrushStrengthDispalyTimer = 0;
    private float tmpBrushSize;
    private float tmpBrushRot;
    public Texture2D[] terrainBrushes;
    public Color splatHighlightColor;
    private float[] avgTmp;
    /// <summary>
    /// Found by reflection in LoadNewEmptyMap, including non-public members; GetMethod returns null
    /// when no such method exists on the terrain data type.
    /// </summary>
    private MethodInfo setBasemapDirtyMethod;
    /// <summary>
    /// Alphamap buffers shaped like Unity's GetAlphamaps result, that is [height, width, splat
    /// layer], with each cell holding one layer's weight.
    /// </summary>
    private float[,,] cachedSplatMap;
    private float[,,] preStrokeSplatMap;
    private float[,,] tmpSplatMap;
    private float brushHeight = 0;
    public Transform terrainBrushProjector;
    private Transform terrainBrushProjectorInstance;

    private bool terrainBrushActive = false;
    private Vector3 lastMousePosition;
    private IUndoableAction pendingTerrUndoAction;

    // detail gadget
    private Vector2 startMousePos;
    public BPTileData[] detailBrushSets;
    private List<int> selectedDetailBrushes = new List<int>();
    private bool detailBrushActive = false;
    private List<GameObject> tempDetailBrushObjectList = new List<GameObject>();
    private float detailBrushCounter = 0;
    private int detailBrushRotation = 0;
    private int detailBrushSize = 5;
    private int detailBrushStrengthInt = 25;
    private float detailBrushStrength = 0.25f;
    private int selectedDetailBrushIndex = 0;
    private int lastDetailSetIndex = -1;
    private int lastDetailVariationIndex = -1;

    // navmesh holes
    public Texture2D[] blueprintToolIcons;
    public Material navMeshMaterial;
    private GameObject navMeshObject;

    // help system
    private Vector2 helpScrollPosition = new Vector2();
    private Vector2 helpTextScrollPosition = new Vector2();
    private string[] helpTopics = {
        "UI.MapEditor.Help.Introduction",
        "UI.MapEditor.Help.Overview",
        "UI.MapEditor.Help.MapDetails",
        "UI.MapEditor.Help.Steamworks",
        "UI.MapEditor.Help.Navigation",
        "UI.MapEditor.Help.Selection",
        "UI.MapEditor.Help.Transform",
        "UI.MapEditor.Help.Terrain",
        "UI.MapEditor.Help.Tiles",
        "UI.MapEditor.Help.Placement",
        "UI.MapEditor.Help.Blueprint",
        "UI.MapEditor.Help.Objects",
        "UI.MapEditor.Help.Doors",
        "UI.MapEditor.Help.Lights",
        "UI.MapEditor.Help.Crates",
        "UI.MapEditor.Help.Detail",
        "UI.MapEditor.Help.Units",
        "UI.MapEditor.Help.Cars",
        "UI.MapEditor.Help.Items",
        "UI.MapEditor.Help.Teams",
        "UI.MapEditor.Help.Settings",
        "UI.MapEditor.Help.Goals",
        "UI.MapEditor.Help.Zones",
        "UI.MapEditor.Help.Scripts",
        "UI.MapEditor.Help.Path",
        "UI.MapEditor.Help.Spawn",
        "UI.MapEditor.Help.Waves",
        "UI.MapEditor.Help.AI",
        "UI.MapEditor.Help.Campaign",
        "UI.MapEditor.Help.Dialogue",
        "UI.MapEditor.Help.HotKeys"
    };
    private Dictionary<string, string> helpTexts = new Dictionary<string, string>();
    private string selectedTopic;

    // steam publishing
    public GameObject weaponRangeIndicator;
    private bool showWeaponRangeIndicator;
    private UGCQueryHandle_t lastUGCQueryHandle;
    /// <summary>
    /// Created in Awake and bound to OnSteamUGCQueryCompleted, which receives the result of a Steam
    /// UGC query.
    /// </summary>
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;

    // play test
    private string branchName;
    private ServerConfig playTestSettings;
    private int playTestTeam = -1;
    private List<MapWarning> mapWarnings = new List<MapWarning>();

    // warning system
    private Vector2 warningScrollPosition = new Vector2();
    private Vector2 objectivesScrollPosition = new Vector2();
    private Vector2 zonesScrollPosition = new Vector2();
    private Vector2 scriptsScrollPosition = new Vector2();
    private Vector2 timersScrollPosition = new Vector2();
    private Vector2 campaignLocationsScrollPosition = new Vector2();
    private Vector2 worldMapScrollPosition = new Vector2();
    private Vector2 campaignDialoguesScrollPosition = new Vector2();
    private Vector2 campaignDialogueTopicsScrollPosition = new Vector2();
    private Vector2 campaignDialogueDetailsScrollPosition = new Vector2();
    private Vector2 transmissionEditorScrollPosition = new Vector2();
    private Vector2 transmissionsScrollPosition = new Vector2();
    private Vector2 waveEditorScrollPosition = new Vector2();
    private Vector2 waveSystemsScrollPosition = new Vector2();
    private Vector2 waveEntitiesScrollPosition = new Vector2();
    private Vector2 behaviorListScrollPosition = new Vector2();
    private Vector2 behaviorTaskListScrollPosition = new Vector2();
    private Vector2 BPWallSelectionScrollPos = new Vector2();
    private Vector2 BPFloorSelectionScrollPos = new Vector2();
    private Vector2 BPRoofSelectionScrollPos = new Vector2();
    private Vector2 decorationScrollPosition = new Vector2();

    // raycast sorter
    private RaycastHit[] tempHits = new RaycastHit[100];
    private RaycastHitSorter hitSorter = new RaycastHitSorter();

    // marquee selection
    private Plane selectedYPlane;
    private Vector3 rectSelectionStartWorldPos;
    private Vector3 rectSelectionStartScreenPoint;
    private Vector3 rectSelectionEndWorldPos;
    private bool isSelecting;
    private bool rectSelecting = false;
    private Bounds selectionBounds = default(Bounds);

    //Iso Camera
    private GameObject isoCamera;
    private DayLightCycle sun;
    private OcclusionData occlusionData;
    private IsoCameraMovement cameraScript;
    private RoofPoppingManager roofPoppingManager;

    // liveplay/campaign
    private Inventory tempInventory;

    // Blueprints
    public BlueprintDefinitions blueprintDefinitions;
    private bool drawingBP = false;
    public Color blueprintWallColor;
    public Color blueprintFloorColor;
    public Color blueprintSelectedSetColor;
    private BPTileSet selectedBPTileSet;
    private BluePrintTools activeBPTool = BluePrintTools.Rect_Wall;
    private bool forceBPReMatch = false;
    private bool forceBPFullFloorRecalc = false;
    private OcclusionDataSet bpOcclSet;
    private List<Vector3> removalList;
    private bool showBPOverlay;

    // snapping
    public Transform translateGadgetPrefab;
    public Transform translateGadgetInstance;
    public Transform translateGadgetYPos;
    private bool snapToGrid;
    private bool _oldSnap;
    internal bool localSpace;
    private bool pivotPoint = false;
    private bool oldSnapMode = false;
    private bool movingSelection;
    private bool rotatingSelection;
    private bool aligningSelection;
    private List<Vector3> translateOldPositions;
    private List<Quaternion> translateOldRotations;
    private Vector3 rotateAxis;
    private Transform translateAxisTransform;
    private Vector3 translateStartWorldPos;
    private Plane translateAxisPlane;
    private Vector3 rotateOriginalCenterPivot;
    private Vector3 translateAxisFilter;

    // blueprint action
    private BPTileSet lastUsedBPRoofSet = null;
    private BPTileSet lastUsedBPFloorSet = null;
    private BPTileSet lastUsedBPWallSet = null;
    private BluePrintAction tempBPAction;

    // placement
    private bool selectTiles;
    private bool selectEntities;
    private bool selectUnits;
    public Texture2D[] menuButtons;
    /// <summary>
    /// NonSerialized keeps Unity from saving or showing this public field in the inspector.
    /// </summary>
    [NonSerialized]
    public GameObject objectBeingPlaced;
    public GameObject[] altObjects;
    private GameObject lastRaycastObj;
    private Vector3 lastRayCastNormal;
    private int altObjectCycleIndex;
    public ItemData srcItemDataBeingPlaced;
    public TileData srcTileBeingPlaced;
    public Entity srcEntityBeingPlaced;
    public CharacterData srcUnitBeingPlaced;
    public PlacementMode snapMode;
    public CreatePlacedObjectInstance placeInstance;
    /// <summary>
    /// Temporary instances keyed by their exact Vector3 position, with a parallel map holding the
    /// BP tile set for each position.
    /// </summary>
    private Dictionary<Vector3, GameObject> tempInstances;
    private Dictionary<Vector3, BPTileSet> tempInstanceTileSets;
    private Vector3 bulkPlaceStartPos;
    private float bulkPlaceStartCamYPos;
    public LineRenderer placingGroundLine;
    private BoundBoxes_drawLines cameralines;
    private bool placementFreeRotationActive;
    private bool placementHeightAdjustActive;
    private float placementHeightAdjustValue;
    private Vector2 freeRotStartMousePos;
    public GameObject gridOverlay;
    private GameObject gridOverlayInstance;

    private bool showNavMesh;
    private HolidaySeasons shownSeasonalTiles;

    public void Awake()
    {
        // The base screen is initialised before any of this class's own setup.
        base.Awake();

        // Binds the Steamworks call result to its handler once, so later UGC queries can report
        // back to OnSteamUGCQueryCompleted.
        OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);

        // Needs an Inventory on the same GameObject; if none is attached, GetComponent returns
        // null and Reset throws.
        tempInventory = GetComponent<Inventory>();
        tempInventory.Reset();

        // The three team styles differ only in background colour (green, white, red), each with
        // black centred text.
        friendlyStyle = new GUIStyle();
        friendlyStyle.normal.background = GetColoredTexture(Color.green);
        friendlyStyle.normal.textColor = Color.black;
        friendlyStyle.alignment = TextAnchor.MiddleCenter;

        neutralStyle = new GUIStyle();
        neutralStyle.normal.background = GetColoredTexture(Color.white);
        neutralStyle.normal.textColor = Color.black;
        neutralStyle.alignment = TextAnchor.MiddleCenter;

        enemyStyle = new GUIStyle();
        enemyStyle.normal.background = GetColoredTexture(Color.red);
        enemyStyle.normal.textColor = Color.black;
        enemyStyle.alignment = TextAnchor.MiddleCenter;

        // NameToLayer gives a layer index and 1 << index sets that bit; if EnvironmentOpaque were
        // layer 8, its part of the mask would be 256. A name missing from the project gives -1,
        // and 1 << -1 in C# sets bit 31.
        tileLayerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent"))
            | (1 << LayerMask.NameToLayer("RoofPopTrigger"));
        terrainLayerMask = (1 << LayerMask.NameToLayer("Terrain"));
        entityLayerMask = (1 << LayerMask.NameToLayer("Entity")) | (1 << LayerMask.NameToLayer("EntityTransparent"))
            | (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Vehicle")) | (1 << LayerMask.NameToLayer("Item"));
        gadgetLayerMask = (1 << LayerMask.NameToLayer("EditorGadgets"));

        // Tiles, entities and units can all be selected by default.
        selectTiles = true;
        selectEntities = true;
        selectUnits = true;
        
        selectedYPlane = new Plane();
        selectedYPlane.SetNormalAndPosition(Vector3.up, Vector3.zero);

        // Grid snapping starts switched on.
        snapToGrid = true;

        // Preview image caches start empty, keyed by tile set, tile metadata, entity and unit
        // name.
        tileSetImages = new Dictionary<TileSet, Texture2D>();
        tileImages = new Dictionary<TileMetadata, Texture2D>();
        entityImages = new Dictionary<Entity, Texture2D>();
        unitImages = new Dictionary<string, Texture2D>();

        popupData = new Dictionary<string, List<string>>();
        popupScrollPositions = new List<Vector2>();
        popupSelection = new List<string>();

        tempInstances = new Dictionary<Vector3, GameObject>();
        tempInstanceTileSets = new Dictionary<Vector3, BPTileSet>();
        removalList = new List<Vector3>();

        // The help view opens on the first topic key, the introduction.
        selectedTopic = helpTopics[0];

        // A new array of lists holds nulls, so each of the six brush slots gets its own empty list
        // here.
        for (int i = 0; i < selectedTerrainBrushes.Length; i++)
        {
            selectedTerrainBrushes[i] = new List<int>();
        }

        // Runs after every collection above exists, so the reset and the help text setup can use
        // them.
        ResetUI();
        InitHelpTexts();
    }

    public IEnumerator LoadNewEmptyMap()
    {
        // Each yield return null resumes on the next frame; the second pause gives the loading
        // screen a frame to be drawn before the heavy work starts.
        yield return null;
        LoadingScreenUI.progress = 0f;
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
        yield return null;

        // Component caches are cleared before the scene is replaced.
        Utilities.ClearCachedComponents();
        AssetDB.LoadItemPrefabs(false);

        // A non-additive LoadScene unloads the current scenes and takes effect in the next frame;
        // the yield below lets the empty scene become active before the terrain is looked up.
        SceneManager.LoadScene("EmptyScene");
        LoadingScreenUI.progress = 25f;
        yield return null;
        editedMap = new MapData();
        editedMap.SetDefaultMapConfigs();
        readOnly = false;
        templateMapFile = false;
        unsavedNewFile = true;

        // The terrain is cloned before being searched for; if no Terrain is found, the ApplySize
        // call that follows receives null.
        guiManager.mapCache.CloneTerrain();
        Terrain terrain = FindObjectOfType<Terrain>();
        guiManager.mapCache.ApplySize(editedMap, terrain.terrainData, terrain);
        TerrainSurface.GetInstance().Initialize();

        // clone all terrain texture atlases
        this.terrainSplats = new Texture2D[Terrain.activeTerrain.terrainData.splatPrototypes.Length];

        for (int i = 0; i < Terrain.activeTerrain.terrainData.splatPrototypes.Length; i++)
        {
            Texture2D t_tex = Terrain.activeTerrain.terrainData.splatPrototypes[i].texture;

            // The copy is RGB24 without mipmaps and in linear colour space, so any alpha channel
            // is dropped. Its pixels are read from the copy returned by
            // Utilities.CopyUnreadableTexture, and Apply uploads them.
            Texture2D t_newTex = new Texture2D(t_tex.width, t_tex.height, TextureFormat.RGB24, false, true);
            t_newTex.SetPixels(Utilities.CopyUnreadableTexture(t_tex).GetPixels());
            t_newTex.Apply();

            this.terrainSplats[i] = t_newTex;
        }

        // Scratch space holding one float per splat layer.
        avgTmp = new float[Terrain.activeTerrain.terrainData.splatPrototypes.Length];
        // Reads the whole alphamap once into cachedSplatMap; preStrokeSplatMap is allocated with
        // the same three dimensions.
        cachedSplatMap = Terrain.activeTerrain.terrainData.GetAlphamaps(0, 0, Terrain.activeTerrain.terrainData.alphamapWidth, Terrain.activeTerrain.terrainData.alphamapHeight);
        preStrokeSplatMap = new float[cachedSplatMap.GetLength(0), cachedSplatMap.GetLength(1), cachedSplatMap.GetLength(2)];
        CopySplatBuffer();
        // Looked up on the runtime type of the terrain data, searching public, non-public and
        // inherited instance methods.
        setBasemapDirtyMethod = Terrain.activeTerrain.terrainData.GetType().GetMethod("SetBasemapDirty", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

        // The scan reports n from 0 to 100, which maps to progress 30–50; for example n = 50 gives
        // 30 + 20 × 50 / 100 = 40.
        yield return StartCoroutine(OcclusionData.GetInstance().Scan(n => LoadingScreenUI.progress = 30f + 20f * n / 100f));

        LoadingScreenUI.progress = 50f;
        yield return null;
        // Game input is turned off while the editor is active; this assumes an InputHandler exists
        // in the loaded scene.
        FindObjectOfType<InputHandler>().enabled = false;
        LoadingScreenUI.progress = 75f;
        yield return null;

        // Tile sets from the Tiles resource folder, ordered by sortOrder with ties broken by
        // tileSetName.
        this.availableTileSets = new List<TileSet>();
        this.availableTileSets.AddRange(Resources.LoadAll<TileSet>("Tiles"));
        this.availableTileSets = this.availableTileSets.OrderBy(x => x.sortOrder).ThenBy(x => x.tileSetName).ToList();
        yield return null;
        LoadingScreenUI.progress = 85f;
        // Cleared first, so repeated loads do not pile up duplicate entries.
        this.availableObjects.Clear();
        this.availableObjects.AddRange(Resources.LoadAll<TileSet>("Entities"));
        yield return null;
        LoadingScreenUI.progress = 90f;
        // Objects are appended after Entities and the combined list is sorted once, so entries
        // from both folders interleave by sortOrder and then by name.
        this.availableObjects.AddRange(Resources.LoadAll<TileSet>("Objects"));
        this.availableObjects = this.availableObjects.OrderBy(x => x.sortOrder).ThenBy(x => x.tileSetName).ToList();
        yield return null;
        LoadingScreenUI.progress = 90f;
        // Vehicles come from Entities/Vehicles, passed through FilterEntities before being stored.
        this.availableVehicles = FilterEntities(Resources.LoadAll<Entity>("Entities/Vehicles"));
        yield return null;
        LoadingScreenUI.progress = 95f;

        // MapLoaded is called only after the terrain buffers, occlusion scan and catalogues are
        // all in place.
        this.MapLoaded();
    }
}
