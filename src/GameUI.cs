/*
 * Drives the in-game HUD as a single screen object. Open prepares scene references and hides
 * template objects. Update then rebuilds every panel each frame from the current game state, with
 * the first unit in the input handler's selection serving as the selected unit for the portrait,
 * hands, skills, inventory and character editor. Windows such as inventory, character editor, PDA,
 * dialogue and score are driven by show flags that Update copies onto their GameObjects, and
 * CloseAllWindows resets most of those flags together. Button and drag actions become calls on the
 * selected units, GameManager or Photon RPCs. In solo and campaign missions a key release starts a
 * coroutine that draws the local units' planned actions while time is paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

using ExitGames.Client.Photon;
using TMPro;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;


/// <summary>
/// MonoBehaviour screen for the match HUD. Its serialized fields point at scene objects, and its
/// private lists cache list elements, preview gadgets and item candidates, most of which Reset
/// empties. Handlers that take BaseEventData cast it to PointerEventData and read the raycast hit,
/// so they expect pointer events.
/// </summary>
public class GameUI : AbstractUIScreen
{
	/// <summary>
	/// Palette shared through statics and parsed once from hex strings by the static initializer.
	/// GetHPColor, HighlighUnit, the cash and weight labels and the character editor all choose
	/// among these values.
	/// </summary>
	public static Color brightGreen = Utilities.HexToColor("d1ff9b");
	public static Color brightBlue = Utilities.HexToColor("a0ffec");
	public static Color brightRed = Utilities.HexToColor("d80606");
	public static Color darkGreen = Utilities.HexToColor("555950");
	public static Color regularGreen = Utilities.HexToColor("a1b58a");
	public static Color selectionYellow = Utilities.HexToColor("ffdd80");
	public static Color selectionBlue = Utilities.HexToColor("00B5FF");
	/// <summary>
	/// Background behind the HP label. Update restores it each frame unless the HP color is
	/// brightRed, in which case it blends toward red with pulsingCounter.
	/// </summary>
	public static Color HP_BG_Color = Utilities.HexToColor("222222");

	public FrameUI frameUI;

	/// <summary>
	/// Rewritten every frame by UpdateSelection to the first unit in the input handler's selection,
	/// or null when nothing is selected. OpenCharEditor and OpenLootScreen also assign it.
	/// </summary>
	internal UnitController selectedUnit;

	public GameObject leftPanel;
	public GameObject middlePanel;
	public GameObject rightPanel;

	public GameObject dialoguePanel;

	/// <summary>
	/// Hidden while a dialogue is shown and shown again afterwards, together with the three side
	/// panels.
	/// </summary>
	public GameObject[] decoratons;

	//Minimap
	Minimap minimap;
	Camera minimapCamera;
	public RawImage minimapImage;
	public ScrollRect chatScroll;
	public ResizingInputField chatText;
	/// <summary>
	/// Written from the chat scroll position when the history text changes.
	/// </summary>
	float lastChatScrollPos;

	public ImageToggle chatButton;
	public ImageToggle mapButton;
	public ImageToggle pdaButton;
	/// <summary>
	/// True shows the minimap and false shows the chat history in its place. ToggleMinimap flips it
	/// and Reset sets it back to true.
	/// </summary>
	bool showMap;

	//Character portrait and health
	public RawImage portrait;
	public Text HPLabel;
	public Image HP_BG_Label;

	public InGameHandSlot hand1;
	public InGameHandSlot hand2;
	public InGameHandSlot carGun;

	public Button sneakOff;
	public Button sneakOn;
	public Button crouchOff;
	public Button crouchOn;
	/// <summary>
	/// Computed by UpdateToggleButtons from the selected units and read by ToggleSneak and
	/// ToggleCrouch, so a button press acts on the state seen in the latest frame.
	/// </summary>
	bool allSneaking;
	bool allCrouching;

	List<UnitListElement> activeUnitList = new List<UnitListElement>();

	public RectTransform ingameMenuWindow;
	public GameObject exitRoomButton;
	public GameObject returnToEditorButton;
	public GameObject saveLoadButton;
	public GameObject changeCharPanel;
	/// <summary>
	/// Static, so it is shared across GameUI instances. CloseAllWindows, which Reset also runs,
	/// clears it, and Update mirrors it onto ingameMenuWindow.
	/// </summary>
	internal static bool showInGameMenu;

	public UnitListElement unitListElementPrefab;
	public ScrollRect unitScroll;

	//Inventory window
	public InventoryListElement invSlot1;
	public InventoryListElement invSlot2;
	public InventoryListElement armorSlot;
	public Texture emptySlotTexture;

	public Text carryWeightText;

	public Text lootWeightText;

	public GameObject invSlot1Label;

	public GameObject invSlot2Label;

	public GameObject armorSlotLabel;

	public Text cashText;

	public GameObject lootAllButton;

	public GameObject lootingLabel;
	public GameObject tradingLabel;

	public AmountDialog amountDialog;

	public InventoryListElement inventoryPrefab;
	public ScrollRect inventoryScrollView;
	internal List<InventoryListElement> activeInventoryList = new List<InventoryListElement>();

	public InventoryListElement containerPrefab;
	public ScrollRect containerScrollView;
	internal List<InventoryListElement> activeContainerList = new List<InventoryListElement>();

	public GameObject containerExtensionWidget;
	public RawImage containerImage;
	public Text containerName;
	/// <summary>
	/// Inventories reachable from the current loot. OpenLootScreen puts the opened container first
	/// and then adds dead units in reach, and LootNext and LootPrev move through the list by index.
	/// </summary>
	List<Inventory> nearbyLootables = new List<Inventory>();


	public RectTransform inventoryWindow;
	internal bool showInventory;
	public Button inventoryOff;
	public Button inventoryOn;

	/// <summary>
	/// Inventory of the unit that opened the screen, and the other side of any transfer. container
	/// is null when only the unit's own inventory is shown, which hides the container widget and
	/// the loot buttons.
	/// </summary>
	internal Inventory inventory;
	internal Inventory container;

	public ItemInfoWindow infoWindow;

	public Button compareStartButton;
	public Button compareStopButton;
	public ItemInfoWindow compareWindow;

	/// <summary>
	/// Item shown in infoWindow. In compare mode, clicks set comparedItem instead, and both are
	/// cleared whenever the loot screen opens or switches container.
	/// </summary>
	Item itemSelection = null;

	bool comparing = false;
	Item comparedItem = null;
	/// <summary>
	/// Local x of compareWindow, taken in Awake. UpdateInventoryScreen moves the window between
	/// this x and 490 units to the right of it, depending on which side of infoWindow the mouse is
	/// on.
	/// </summary>
	float originalComparePanelXPos = 0;

	public AudioClip notEnoughCashSound;
	/// <summary>
	/// Seconds left for the red cash label. NotEnoughCash sets it to 2, and UpdateInventoryScreen
	/// counts it down while the inventory is shown.
	/// </summary>
	float noCashTimer = 0;

	public GameObject lootNextButton;
	public GameObject lootPrevButton;


	//Character Editor Window
	bool showCharEditor;
	public ImageToggle charButton;
	public RectTransform charEditorRect;

	/// <summary>
	/// Both are clones of the unit's charInfo made by OpenCharEditor. Edits go to editedcharData,
	/// while originalcharData is the floor below which SetStatValue and TogglePerk will not go.
	/// </summary>
	CharacterData editedcharData;
	CharacterData originalcharData;

	public Text chareditorLine2;
	/// <summary>
	/// Extra point cost previewed through SetTempCostValue. It is subtracted on top of
	/// pointCost_stats both when remaining points are shown and when saving.
	/// </summary>
	int tempPointCost;

	public GameObject perkPrefab;
	public GameObject virtueListParent;
	public GameObject viceListParent;
	public Text viceHeader;

	List<PerkListElement> activePerkList = new List<PerkListElement>();
	/// <summary>
	/// Static key prefix of the entry shown in the character editor's description pane.
	/// UpdateCharEditor appends suffixes such as .DescriptionTitle to it, and a null value hides
	/// the description image.
	/// </summary>
	public static string currentSelectedDecriptionID;
	public static StatID currentSelectedDecriptionStatID;
	public Text descriptionTitle;
	public Text descriptionSideText;
	public Text descriptionFlavorText;

	public GameObject descriptionValueSrcRow;
	public Text descriptionValueSrcBaseValue;

	public GameObject descriptionValueArmorEntry;
	public Text descriptionValueSrcArmorValue;

	public GameObject descriptionValueEffectEntry;
	public Text descriptionValueSrcEffectValue;

	public GameObject descriptionValueBlindedEntry;
	public Text descriptionValueSrcBlindedValue;

	public GameObject descriptionValueConcussionEntry;
	public Text descriptionValueSrcConcussionValue;

	public RawImage descriptionImage;
	public Texture2D genericInfoImage;

	//Chat input
	public bool showChatInput;
	public GameObject chatInputWidget;
	public InputField chatInput;
	public Text chatDestinationLabel;
	/// <summary>
	/// Chat target of the open input: 0 sends to the team, 1 to everyone, and 2 sends an overhead
	/// message from the selected unit.
	/// </summary>
	int chatDestination;

	public GameObject carWidget;
	public SeatButton seatButtonPrefab;
	List<SeatButton> activeSeatButtons = new List<SeatButton>();

	public Image carIntegrityBar;
	public Button carGunToggle;
	public Button carGunToggleON;

	public SeatSwapWidget seatSwapPrefab;
	List<SeatSwapWidget> activeSwapWidgets = new List<SeatSwapWidget>();

	public OnScreenChatMessage onScreenChatPrefab;
	List<OnScreenChatMessage> activeChatMessages = new List<OnScreenChatMessage>();

	//Timers
	[FormerlySerializedAs("timerValue")]public Text roundTimerValue;
	public Text respawnTimerValue;
	public Text waveTimerLabel;
	public Text waveTimerValue;
	public Text customTimerLabel;
	public Text customTimerValue;
	/// <summary>
	/// Timer entities collected by Reset. UpdateTimers casts each to Timer and shows the first
	/// active one meant for this team.
	/// </summary>
	List<Entity> timers;

	
	
	public IngameScoreDisplay scoreDisplay;

	public GameObject topStackSpacer;

	bool showVictorylabel;
	bool showDefeatlabel;
	bool showDrawlabel;

	public GameObject victoryLabel;
	public GameObject defeatLabel;
	public GameObject drawLabel;
	public TMP_Text outcomeReasonText;

	public Text observerModeLabel;
	public Image pausedLabel;

	//Aimboy
	public AimBoyButton aimHeadButton;
	public AimBoyButton aimTorsoButton;
	public AimBoyButton aimLegsButton;
	public AimBoyButton aimArmsButton;

	public Text aimPenaltyLabel;
	public Text aimEffectLabel;
	public Image cantAimPanel;

	public Button aggressiveButton;
	public Button passiveButton;
	public Text thresholdLabel;
	public Image noAgg_Cover;

	//Score window
	bool showScore;
	public RectTransform scoreWindow;
	public ScrollRect statusScroll;
	public ScrollRect scoreScroll;

	List<PlayerStatusListElement> activeStatusList = new List<PlayerStatusListElement>();
	List<ScoreListTeamElement> activeScoreTeamList = new List<ScoreListTeamElement>();
	public PlayerStatusListElement statusPrefab;
	public ScoreListTeamElement scoreTeamPrefab;
	public ScoreListPlayerElement playerPrefab;
	public GridLayoutGroup scoreTeamsGrid;

	List<ScoreObjectiveListElement> scoreWindowActiveObjectiveList = new List<ScoreObjectiveListElement>();
	public ScoreObjectiveListElement scoreWindowObjectivePrefab;

	//Top stuff
	List<IngameObjectiveListElement> topActiveObjectiveList = new List<IngameObjectiveListElement>();
	List<IngameObjectiveListElement> topActiveGlobalObjectiveList = new List<IngameObjectiveListElement>();
	public IngameObjectiveListElement topObjectivePrefab;

	//Corner stuff
	List<IngameCornerObjectiveListElement> cornerActiveObjectiveList = new List<IngameCornerObjectiveListElement>();
	public IngameCornerObjectiveListElement cornerObjectivePrefab;

	/// <summary>
	/// Decremented once per reversal of pulsingCounter, so the value 6 set by UpdateSelection keeps
	/// the condition icons pulsing for six half-second sweeps, about three seconds.
	/// </summary>
	internal float conditionFlashCounter = 0;
	public Image portraitStatusBlinded;
	public Image portraitStatusConcussion;
	public Image portraitStatusArmBroken;
	public Image portraitStatusLegBroken;
	public Image portraitStatusBothArmsBroken;
	public Image portraitStatusBothLegsBroken;
	public Image portraitStatusWinded;
	public Image portraitStatusEncumbered;
	public Image portraitStatusOverburdened;
	public Image portraitStatusKnockedOut;
	public Image portraitStatusLevelUp;

	//Skill slots
	public ImageToggle MedicineSkillSlot;
	public ImageToggle ThrownSkillSlot;
	public ImageToggle TrapsSkillSlot;
	public ImageToggle RepairSkillSlot;
	public ImageToggle LockpickSkillSlot;

	public InventoryListElement usedMedicineItem;
	public InventoryListElement usedThrownItem;
	public InventoryListElement usedTrapsItem;
	public InventoryListElement usedRepairItem;
	public InventoryListElement usedLockpickItem;

	public Image noMedicineItem;
	public Image noThrownItem;
	public Image noTrapsItem;
	public Image noRepairItem;
	public Image noLockpickItem;

	//Pushkick slot
	public ImageToggle pushkickSkillSlot;
	public Image pushkickIcon;
	public Image pushKickCooldown;
	public Image grenadeCooldown;

	public Text roofPoppignOffsetText;

	//SkillPicker
	internal bool showSkillItemPicker;

	Skill skillItemPickerSkill;
	bool autoUseItemOnSelf;
	public RectTransform skillItemPickerWindow;
	public InventoryListElement skillItemPickerItemPrefab;
	internal List<InventoryListElement> activeSkillPickerList = new List<InventoryListElement>();

	/// <summary>
	/// Items of the selected unit grouped by skill, rebuilt by ResetSkillItemRefs from the picker
	/// slot lists and the inventory. The skill item picker lists one group, and the lastUsed
	/// fallbacks take the first entry of each group.
	/// </summary>
	List<Item> availableMedicineItems = new List<Item>();
	internal List<Item> availableRepairItems = new List<Item>();
	List<Item> availableTrapItems = new List<Item>();
	List<Item> availableThrownItems = new List<Item>();
	List<Item> availableLockpickItems = new List<Item>();

	/// <summary>
	/// Item templates that decide which inventory items belong to each skill; matching is by the
	/// template's assetID.
	/// </summary>
	public List<ItemHolder> trapPickerSlots = new List<ItemHolder>();
	public List<ItemHolder> thrownPickerSlots = new List<ItemHolder>();
	public List<ItemHolder> medicinePickerSlots = new List<ItemHolder>();
	public List<ItemHolder> repairPickerSlots = new List<ItemHolder>();
	public List<ItemHolder> lockpickPickerSlots = new List<ItemHolder>();

	//Skill Overlays
	public Image skill_KO_Overlay;

	//BuildWidget
	public RectTransform deployTurretWidgetPanel;
	public BuildWidgetItem usedTurretItem;
	public RectTransform deployBarricadeWidgetPanel;
	public BuildWidgetItem usedBarricadeItem;

	List<Item> availableTurretItems = new List<Item>();
	List<Item> availableBarricadeItems = new List<Item>();

	public List<ItemHolder> turretSlots = new List<ItemHolder>();
	public List<ItemHolder> barricadeSlots = new List<ItemHolder>();


	public GameObject detonateAllButton;


	/// <summary>
	/// Hit chance thresholds in step order, parallel to thresholdColors built in Awake.
	/// UpdateFireControl colors the threshold label by the index of the current value in this
	/// array.
	/// </summary>
	int[] thresholds = new int[] { 1, 33, 66, 95 };
	Color[] thresholdColors;

	//Settings
	public SettingsUI ingameSettings;

	//Help image
	internal bool showHelpImage;
	public Image helpImage;

	/// <summary>
	/// Units highlighted by HighlighUnit, so repeated calls do not stack and RemoveHighlight only
	/// clears units added here.
	/// </summary>
	List<UnitController> highlightedUnits = new List<UnitController>();

	/// <summary>
	/// pulsingCounter moves between 0 and 1 at pulseSpeed per unscaled second and reverses
	/// pulseDirection at each end. It drives the red HP background and the condition icon blending,
	/// and keeps running while time is paused.
	/// </summary>
	float pulsingCounter = 0;
	float pulseDirection = 1f;
	float pulseSpeed = 2f;

	/// <summary>
	/// Team built in Awake with index -1 and no player limit. ffaTeamList holds only this team and
	/// feeds the score window in free-for-all mode.
	/// </summary>
	TeamData freeForAllTeam;
	List<TeamData> ffaTeamList = new List<TeamData>();

	/// <summary>
	/// World markers for this team's objectives. RoundStarted and RefreshObjectiveMarkers rebuild
	/// them, and ObjectiveStateChanged notifies them of state changes.
	/// </summary>
	List<ObjectiveMarker> objectiveMarkers = new List<ObjectiveMarker>();
	public AudioClip objectiveStateChangedSound;
	float nextObjectiveUpdateTime;
	/// <summary>
	/// Queue of objective state changes. Update handles one at a time and waits until
	/// nextObjectiveUpdateTime, the end of the previous objective's display window, before taking
	/// the next.
	/// </summary>
	List<ObjectiveUpdate> pendingObjectiveUpdates = new List<ObjectiveUpdate>();

	public Text tutorialChapterTitle;
	public RectTransform tutorialMessageBox;
	public Text tutorialMessageBoxText1;
	public Text tutorialMessageBoxText2;

	public RectTransform tutorialMessageBoxButtonRow;
	public RectTransform tutorialMessageBoxImageGotIt;
	public RectTransform tutorialMessageBoxImageArrow;

	public RectTransform tutorialChapterCompleteImage;

	public RectTransform tutorialRotateImage;
	public Image tutorialRotateUpArrow;
	public Image tutorialRotateDownArrow;
	public Image tutorialRotateLeftArrow;
	public Image tutorialRotateRightArrow;
	public Sprite tutorialRotatetArrowNormal;
	public Sprite tutorialRotatetArrowCompleted;

	public RectTransform tutorialScrollUp;
	public RectTransform tutorialScrollDown;
	public RectTransform tutorialScrollLeft;
	public RectTransform tutorialScrollRight;

	public RectTransform tutorialLevelScrollImage;
	public Image tutorialLevelUpArrow;
	public Image tutorialLevelDownArrow;

	public RectTransform middleRect;
	public RectTransform invRect;
	public RectTransform containerRect;
	public RectTransform invScollRect;
	public RectTransform containerScrollRect;
	public RectTransform carWidgetRect;
	public RectTransform itemSelectorRect;

	public Color activeMovementLineColor = Utilities.HexToColor("a0ffec");
	public Color passiveMovementLineColor = Utilities.HexToColor("222222");

	public Color activeAttackLineColor = Utilities.HexToColor("d80606");
	public Color passiveAttackLineColor = Utilities.HexToColor("d80606");

	public GameObject movementLinePrefab;
	public GameObject movementEndCirclePrefab;
	public GameObject attackLinePrefab;
	public GameObject grenadeBouncePrefab;
	public GameObject carTrackLinePrefab;
	public GameObject genericUseIconPrefab;

	/// <summary>
	/// GameObjects drawn by the tactical pause preview. Each preview run destroys the previous set
	/// first, so only one plan is on screen.
	/// </summary>
	List<GameObject> activeGadgets = new List<GameObject>();

	public Texture2D nade_Icon;
	public Texture2D genericUseIcon;
	public Texture2D skill_Medicine_Icon;
	public Texture2D skill_Lockpick_Icon;
	public Texture2D skill_Repair_Icon;
	public Texture2D skill_Mines_Icon;
	public Texture2D skill_BoobyTrap_Icon;
	public Texture2D skill_C4_Icon;
	public Texture2D stance_Up_Icon;
	public Texture2D stance_Down_Icon;

	public AudioClip victoryClip;
	public AudioClip defeatClip;

	/// <summary>
	/// Running tactical pause coroutine, kept so a new key release can stop it before starting a
	/// fresh run.
	/// </summary>
	IEnumerator tacticalPauseRoutine;
	/// <summary>
	/// NavMeshPath allocated once in Awake and reused to compute queued move paths in the preview.
	/// </summary>
	NavMeshPath pathBuffer;

	/// <summary>
	/// Set by Close when the next screen is the squad picker. The next Open turns it into a
	/// three-second change message unless the player is late joining or the game is starting.
	/// </summary>
	bool wasChangingCharacters = false;
	float charChangeMsgTimer = 0;
	public GameObject charChangeMessage;

	//PDA window
	bool showPda;
	public GameObject pdaWindow;
	public GameObject briefingPage;
	public GameObject mapPage;
	public GameObject dialogueHistoryPage;
	public GameObject tasksPage;
	public Camera pdaPortraitCam;
	public Camera pdaMapCam;
	public RawImage pdaMapImage;
	/// <summary>
	/// Snapshot made by CapturePDAMapImage. The map page and the player marker use its width and
	/// height to place markers, so it must exist before the PDA map page is shown.
	/// </summary>
	internal Texture2D pdaMapTex;

	/// <summary>
	/// PDA page: 0 is the briefing, 1 the map, 2 the dialogue history and 3 the tasks. Update
	/// lights the tab button that matches.
	/// </summary>
	internal int pdaPageIndex;

	public Renderer commanderPortrait;
	public Text commanderName;
	public Text briefingText;
	public Text locationNameText;

	public ScoreObjectiveListElement pdaObjectiveListPrefab;
	List<ScoreObjectiveListElement> pdaActiveObjectiveList = new List<ScoreObjectiveListElement>();

	public PDATaskListElement pdaTaskListPrefab;
	List<PDATaskListElement> pdaActiveTaskList = new List<PDATaskListElement>();

	public PDAMapObjectivemarker pdaMapObjectiveMarkerPrefab;
	List<PDAMapObjectivemarker> pdaMapActiveObjectiveMarkerList = new List<PDAMapObjectivemarker>();

	/// <summary>
	/// Exit zones collected in Open and drawn as PDA markers. Reset sets this to null, so Open
	/// rebuilds it after its own Reset call.
	/// </summary>
	List<GenericZone> exitZones = new List<GenericZone>();
	public PDAExitZoneMarker pdaExitZoneMarkerPrefab;
	List<PDAExitZoneMarker> pdaActiveExitZoneMarkers = new List<PDAExitZoneMarker>();

	public ImageToggle pdaToggle;
	public UIToggleButtonTMPRO pdaBriefingButton;
	public UIToggleButtonTMPRO pdaMapButton;
	public UIToggleButtonTMPRO pdaDialogueButton;
	public UIToggleButtonTMPRO pdaTasksButton;
	public RectTransform pdaPlayerMarker;
	public RectTransform pdaInsertionPointMarker;

	public Text dialogueHistoryText;
	public ScrollRect dialogueHistoryScroll;

	//Dialogue Window
	public static bool showDialogue;
	public Text dialogueText;
	public ScrollRect dialogueScroll;

	public RawImage portraitLeft;
	public RawImage portraitRight;
	public Text portraitNameLeft;
	public Text portraitNameRight;

	/// <summary>
	/// Local player's units, captured when a dialogue opens. The first unit speaks for the player,
	/// gives up consumed items and appears as the left portrait.
	/// </summary>
	internal List<UnitController> playerUnits = new List<UnitController>();
	internal Entity dialogueTarget;
	Dialogue currentDialogue;
	/// <summary>
	/// Rich-text transcript of the open dialogue. CloseDialogue appends it to the game-wide
	/// dialogue history.
	/// </summary>
	string localDialogueHistory;

	/// <summary>
	/// Set by DiscussTopicRoutine for two frames so that a running text writeout jumps to its end
	/// before the next topic starts writing.
	/// </summary>
	bool interruptTopic;

	public DialoueTopicButton topicPrefab;
	public List<DialoueTopicButton> activeTopicInstances = new List<DialoueTopicButton>();


	//Radio transmission
	bool drawRadioTransmission;
	public Camera radioTRPortraitCam;
	public AudioClip radioTransMissionSound;
	public RadioTransmission currentTransmission;
	/// <summary>
	/// Horizontal offset of the transmission window while it slides in, counted down from 544 to 0.
	/// </summary>
	float radioTRPanelOffset;
	public RectTransform transmissionWindow;
	public Renderer radioTransmissionFaceRenderer;
	public TextMeshProUGUI transmissionText;
	
	public RecruitMasterUI recruitMasterWindow;
	private bool showRecruitMasterWindow;

	//Campaign defeat popup
	public GameObject campaignDefeatPopup;
	/// <summary>
	/// Lets ShowCampaignDefeatPopup show the popup only once; Reset sets it back to true.
	/// </summary>
	public bool canShowCampaignDefeatPopup;

	/// <summary>
	/// Builds objects the screen keeps for its whole lifetime: the free-for-all team, the reused
	/// NavMeshPath and the threshold colors. It also caches the compare window's starting x. The
	/// tutorial widgets are hidden here and again in Open.
	/// </summary>
	void Awake()
	{
		originalComparePanelXPos = compareWindow.transform.localPosition.x;

		freeForAllTeam = new TeamData();
		freeForAllTeam.teamName = Texts.GetText("UI.Room.FreeForAllTeamNameLabel");
		freeForAllTeam.playerLimit = -1;
		freeForAllTeam.teamIndex = -1;
		ffaTeamList.Add(freeForAllTeam);

		ingameMenuWindow.gameObject.SetActive(false);
		tutorialMessageBox.gameObject.SetActive(false);
		tutorialChapterTitle.transform.parent.gameObject.SetActive(false);
		tutorialChapterCompleteImage.gameObject.SetActive(false);
		tutorialRotateImage.gameObject.SetActive(false);
		tutorialScrollUp.gameObject.SetActive(false);
		tutorialScrollDown.gameObject.SetActive(false);
		tutorialScrollLeft.gameObject.SetActive(false);
		tutorialScrollRight.gameObject.SetActive(false);
		tutorialLevelScrollImage.gameObject.SetActive(false);

		pathBuffer = new NavMeshPath();

		// Four colors, one per entry of thresholds, so an index found in thresholds is also valid
		// here.
		thresholdColors = new Color[] { Utilities.HexToColor("ff0000"), Utilities.HexToColor("ff7200"), Utilities.HexToColor("ffcc00"), Utilities.HexToColor("a2ff54") };
	}

	/// <summary>
	/// Runs when the screen becomes current. It hides the frame UI, stops the menu music, binds the
	/// minimap camera to the image texture, hides all templates, clears state with Reset, and then
	/// shows or hides buttons according to the game style.
	/// </summary>
	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		gameObject.SetActive(true);

		frameUI.gameObject.SetActive(false);

		GUIManager.GetInstance().StopMenuMusic();

		// Finds the scene's Minimap and renders its camera into the RawImage; the cast fails
		// unless minimapImage.texture is a RenderTexture.
		minimap = FindObjectOfType<Minimap>();
		minimapCamera = minimap.GetComponent<Camera>();
		minimapCamera.targetTexture = (RenderTexture)minimapImage.texture;
		minimapCamera.enabled = true;

		AmbientSounds.GetInstance().Play();

		// Templates stay in the hierarchy and are hidden here so the template objects themselves
		// do not appear in their lists.
		unitListElementPrefab.gameObject.SetActive(false);

		inventoryPrefab.gameObject.SetActive(false);
		containerPrefab.gameObject.SetActive(false);

		seatButtonPrefab.gameObject.SetActive(false);
		seatSwapPrefab.gameObject.SetActive(false);

		onScreenChatPrefab.gameObject.SetActive(false);

		statusPrefab.gameObject.SetActive(false);
		scoreTeamPrefab.gameObject.SetActive(false);
		playerPrefab.gameObject.SetActive(false);

		skillItemPickerItemPrefab.gameObject.SetActive(false);

		scoreWindowObjectivePrefab.gameObject.SetActive(false);
		topObjectivePrefab.gameObject.SetActive(false);
		cornerObjectivePrefab.gameObject.SetActive(false);

		pdaObjectiveListPrefab.gameObject.SetActive(false);
		pdaExitZoneMarkerPrefab.gameObject.SetActive(false);
		pdaMapObjectiveMarkerPrefab.gameObject.SetActive(false);
		pdaTaskListPrefab.gameObject.SetActive(false);

		topicPrefab.gameObject.SetActive(false);
		recruitMasterWindow.gameObject.SetActive(false);
		perkPrefab.gameObject.SetActive(false);
		
		tutorialMessageBox.gameObject.SetActive(false);
		tutorialChapterCompleteImage.gameObject.SetActive(false);
		tutorialRotateImage.gameObject.SetActive(false);
		tutorialScrollUp.gameObject.SetActive(false);
		tutorialScrollDown.gameObject.SetActive(false);
		tutorialScrollLeft.gameObject.SetActive(false);
		tutorialScrollRight.gameObject.SetActive(false);
		tutorialLevelScrollImage.gameObject.SetActive(false);

		// Reset must run before exitZones is filled below, because Reset sets exitZones to null.
		Reset();

		scoreDisplay.Reset();

		// The PDA toggle appears in solo and campaign missions and the chat button in all other
		// styles; the two conditions are exact opposites.
		pdaToggle.gameObject.SetActive(GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission);
		chatButton.gameObject.SetActive(!(GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission));

		GUIManager.GetInstance().SetCursor(GameCursor.Normal);
		Cursor.visible = true;
		// In builds the cursor is confined to the window; in the editor it is left free.
		Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;

		// Shows the character change notice for three seconds after returning from the squad
		// picker, but not while late joining or while the game is in its Starting state.
		if (wasChangingCharacters && !GameManager.lateJoining && GameManager.GetInstance().currentState != GameState.Starting)
		{
			charChangeMsgTimer = 3;
			wasChangingCharacters = false;
		}
		else
		{
			charChangeMsgTimer = 0;
		}

		// Collects every zone entity whose zoneType is ExitZone, for the PDA map markers.
		exitZones = new List<GenericZone>();
		List<Entity> zones = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone);
		foreach (Entity z in zones)
		{
			GenericZone gz = z as GenericZone;
			if (gz != null && gz.zoneType == ZoneType.ExitZone)
			{
				exitZones.Add(gz);
			}
		}

		if (GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission)
		{
			pdaButton.gameObject.SetActive(false);
		}

		// Runs one refresh pass immediately so the HUD is filled before the next frame; Update
		// still returns early unless the ingame screen is current.
		Update();
	}

	/// <summary>
	/// Hides the screen and tears down its state. It clears the cached item lists and dynamic list
	/// elements, closes windows, restores time scale and input, then runs Reset. It returns true
	/// whatever forceClose is.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		gameObject.SetActive(false);
		ingameMenuWindow.gameObject.SetActive(false);
		tutorialMessageBox.gameObject.SetActive(false);
		tutorialChapterTitle.transform.parent.gameObject.SetActive(false);

		if (availableMedicineItems != null) availableMedicineItems.Clear();
		if (availableRepairItems != null) availableRepairItems.Clear();
		if (availableTrapItems != null) availableTrapItems.Clear();
		if (availableThrownItems != null) availableThrownItems.Clear();
		if (availableLockpickItems != null) availableLockpickItems.Clear();
		if (availableTurretItems != null) availableTurretItems.Clear();
		if (availableBarricadeItems != null) availableBarricadeItems.Clear();

		ClearDynamicList<UnitListElement>(activeUnitList);
		ClearDynamicList<InventoryListElement>(activeInventoryList);
		ClearDynamicList<InventoryListElement>(activeContainerList);
		ClearDynamicList<PerkListElement>(activePerkList);
		ClearDynamicList<SeatButton>(activeSeatButtons);
		ClearDynamicList<SeatSwapWidget>(activeSwapWidgets);
		ClearDynamicList<OnScreenChatMessage>(activeChatMessages);
		ClearDynamicList<PlayerStatusListElement>(activeStatusList);
		ClearDynamicList<ScoreListTeamElement>(activeScoreTeamList);
		ClearDynamicList<InventoryListElement>(activeSkillPickerList);
		ClearDynamicList<ScoreObjectiveListElement>(scoreWindowActiveObjectiveList);
		ClearDynamicList<DialoueTopicButton>(activeTopicInstances);

		CloseAllWindows();

		// Undoes any pause set by the PDA, the dialogue or the in-game menu, so the next screen
		// runs at normal speed.
		Time.timeScale = 1;
		InputHandler.ignoreInput = false;

		// Remembered for the next Open, which then shows the character change notice.
		wasChangingCharacters = nextScreen == GUIManager.GUIScreen.squadPicker;
		charChangeMsgTimer = 0;

		Reset();

		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.ingame;
	}

	/// <summary>
	/// Clears references to units, inventories and dialogues, the item caches and the outcome
	/// flags. It returns the car, timer, skill and build widgets to their empty state, reloads the
	/// timer entities, and ends by closing all windows. Open calls it before showing the HUD and
	/// Close calls it after hiding it.
	/// </summary>
	public void Reset()
	{
		selectedUnit = null;

		editedcharData = null;

		inventory = null;
		container = null;
		itemSelection = null;
		comparedItem = null;

		dialogueTarget = null;
		currentDialogue = null;

		playerUnits.Clear();

		if (availableMedicineItems != null) availableMedicineItems.Clear();
		if (availableRepairItems != null) availableRepairItems.Clear();
		if (availableTrapItems != null) availableTrapItems.Clear();
		if (availableThrownItems != null) availableThrownItems.Clear();
		if (availableLockpickItems != null) availableLockpickItems.Clear();
		if (availableTurretItems != null) availableTurretItems.Clear();
		if (availableBarricadeItems != null) availableBarricadeItems.Clear();

		showVictorylabel = false;
		showDefeatlabel = false;
		showDrawlabel = false;

		showHelpImage = false;

		showPda = false;

		showDialogue = false;

		showRecruitMasterWindow = false;

		canShowCampaignDefeatPopup = true;
		
		campaignDefeatPopup.SetActive(false);

		drawRadioTransmission = false;
		radioTRPortraitCam.enabled = false;
		transmissionWindow.gameObject.SetActive(false);

		carWidget.SetActive(false);

		roundTimerValue.transform.parent.gameObject.SetActive(false);

		showMap = true;

		// Destroys every seat swap widget under the template's parent except the template itself,
		// including inactive ones, so no stale requests remain.
		SeatSwapWidget[] existingSwapButtons = seatSwapPrefab.transform.parent.gameObject.GetComponentsInChildren<SeatSwapWidget>(true);
		foreach (SeatSwapWidget cb in existingSwapButtons)
		{
			if (cb != seatSwapPrefab) Destroy(cb.gameObject);
		}

		deployTurretWidgetPanel.gameObject.SetActive(false);

		hand1.Reset();
		hand2.Reset();
		carGun.Reset();

		MedicineSkillSlot.SetOnState(false);
		ThrownSkillSlot.SetOnState(false);
		TrapsSkillSlot.SetOnState(false);
		RepairSkillSlot.SetOnState(false);
		LockpickSkillSlot.SetOnState(false);

		noMedicineItem.gameObject.SetActive(true);
		noThrownItem.gameObject.SetActive(true);
		noTrapsItem.gameObject.SetActive(true);
		noRepairItem.gameObject.SetActive(true);
		noLockpickItem.gameObject.SetActive(true);

		skill_KO_Overlay.gameObject.SetActive(false);

		usedMedicineItem.UpdateUI(null, false);
		usedThrownItem.UpdateUI(null, false);
		usedTrapsItem.UpdateUI(null, false);
		usedRepairItem.UpdateUI(null, false);
		usedLockpickItem.UpdateUI(null, false);
		usedTurretItem.UpdateUI(null, false);
		usedBarricadeItem.UpdateUI(null, false);

		// Timer entities are looked up here rather than each frame, so a timer added to the script
		// engine later is not seen until the next Reset.
		timers = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Timer);

		highlightedUnits.Clear();

		ingameSettings.gameObject.SetActive(false);

		pendingObjectiveUpdates.Clear();
		nextObjectiveUpdateTime = 0;

		tutorialMessageBox.gameObject.SetActive(false);

		ClearDynamicList<ScoreObjectiveListElement>(pdaActiveObjectiveList);
		ClearDynamicList<PDAMapObjectivemarker>(pdaMapActiveObjectiveMarkerList);
		ClearDynamicList<PDAExitZoneMarker>(pdaActiveExitZoneMarkers);

		// Open refills this list after Reset; until then the PDA exit markers have no source.
		exitZones = null;

		CloseAllWindows();
	}

	/// <summary>
	/// Refreshes the whole HUD each frame, and the order matters. UpdateSelection runs first so
	/// every later step sees this frame's selected unit. A dead unit's windows are closed before
	/// the show flags are copied onto GameObjects. Escape is handled last, so a window it closes
	/// disappears on the next frame.
	/// </summary>
	void Update()
	{
		// Runs only while this is the current screen, which also gates the call made at the end of
		// Open.
		if (GUIManager.GetInstance().GetCurrentScreen() != GUIManager.GUIScreen.ingame)
		{
			return;
		}

		//Update condition flash
		pulsingCounter += Time.unscaledDeltaTime * pulseSpeed * pulseDirection;
		// Reverses the pulse at 0 and 1. With pulseSpeed 2 each sweep lasts half an unscaled
		// second, so the pulse keeps going while timeScale is 0.
		if (pulsingCounter < 0 || pulsingCounter > 1)
		{
			pulseDirection *= -1;
			pulsingCounter = Mathf.Clamp(pulsingCounter, 0f, 1f);

			if (conditionFlashCounter > 0)
				conditionFlashCounter--;
		}

		UpdateSelection();


		//Close char and inventory menus if current unit is dead
		if (selectedUnit != null && !selectedUnit.IsAlive())
		{
			showCharEditor = false;

			if (showInventory)
			{
				CloseInventory();
			}

			showSkillItemPicker = false;
		}

		//Menus
		chatScroll.gameObject.SetActive(!showMap);
		minimapImage.gameObject.SetActive(showMap);
		charEditorRect.gameObject.SetActive(showCharEditor);
		inventoryWindow.gameObject.SetActive(showInventory);
		ingameMenuWindow.gameObject.SetActive(showInGameMenu);

		// Exit room is offered only to the master client of an online room. Changing characters is
		// offered only in squad games that are not cooperative, solo or campaign, while a round is
		// running or over.
		exitRoomButton.SetActive(PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode);
		changeCharPanel.SetActive(GameManager.GetInstance().serverConfig.squadSize > 0 && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.Cooperative
		                           && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission
		                           && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission
		                           && (GameManager.GetInstance().currentState == GameState.Running || GameManager.GetInstance().currentState == GameState.RoundOver));
		returnToEditorButton.SetActive(GameManager.editorPlayTest);
		saveLoadButton.SetActive(!GameManager.editorPlayTest && Tutorial.GetInstance() == null &&
		                         (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission));

		skillItemPickerWindow.gameObject.SetActive(showSkillItemPicker);
		helpImage.gameObject.SetActive(showHelpImage);

		pdaWindow.gameObject.SetActive(showPda);

		// The roof pop offset label appears only when the input handler's offset is not zero.
		roofPoppignOffsetText.enabled = GUIManager.GetInstance().GetInputHandler().roofPopOffset != 0;
		roofPoppignOffsetText.text = GUIManager.GetInstance().GetInputHandler().roofPopOffset.ToString();

		if (GUIManager.GetInstance() != null)
		{
			// Unit buttons follow the local player's units; the delegate marks a button as
			// selected when its unit is in the input handler's selection.
			UpdateDynamicList<UnitListElement, UnitController>(unitListElementPrefab, activeUnitList, GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units, delegate(UnitController c) { return GUIManager.GetInstance().GetInputHandler().GetSelectedUnits().Contains(c); });
		}

		// With no selection, the portrait, HP, hands, car widget and skill slots are blanked and
		// the no-item covers are shown.
		if (selectedUnit == null)
		{
			portrait.enabled = false;
			HPLabel.text = string.Empty;
			HPLabel.color = brightGreen;
			HP_BG_Label.color = HP_BG_Color;

			hand1.UpdateUI(null, null);
			hand2.UpdateUI(null, null);
			carGun.gameObject.SetActive(false);

			carWidget.SetActive(false);

			MedicineSkillSlot.SetOnState(false);
			ThrownSkillSlot.SetOnState(false);
			TrapsSkillSlot.SetOnState(false);
			RepairSkillSlot.SetOnState(false);
			LockpickSkillSlot.SetOnState(false);

			noMedicineItem.gameObject.SetActive(true);
			noThrownItem.gameObject.SetActive(true);
			noTrapsItem.gameObject.SetActive(true);
			noRepairItem.gameObject.SetActive(true);
			noLockpickItem.gameObject.SetActive(true);
		}
		else
		{
			portrait.enabled = true;
			portrait.texture = GUIManager.GetInstance().GetFaceCache().GetCachedCharacterFace(selectedUnit.charInfo, true);
			// HP reads current/max with no decimals, so 37.6 of 100 shows as 38/100, followed by
			// the localized health suffix.
			HPLabel.text = selectedUnit.GetCurrentHP().ToString("0") + "/" + selectedUnit.GetMaxHP().ToString("0") + Texts.GetText("UI.Barracks.Preview.Health");
			HPLabel.color = GetHPColor(selectedUnit.GetCurrentHP(), selectedUnit.GetMaxHP());

			// A unit in the red HP band makes the HP background pulse between HP_BG_Color and red.
			if (HPLabel.color == brightRed)
			{
				portraitStatusBlinded.color = HP_BG_Label.color = Color.Lerp(HP_BG_Color, Color.red, pulsingCounter);
			}
			else
			{
				HP_BG_Label.color = HP_BG_Color;
			}

			Item i = selectedUnit.inventory.GetEquipedItem(InventorySlot.Hand1);
			hand1.UpdateUI(i, selectedUnit);
			Item j = selectedUnit.inventory.GetEquipedItem(InventorySlot.Hand2);
			hand2.UpdateUI(j, selectedUnit);

			// The car gun slot is shown only while the unit's active hand is the vehicle item.
			if(selectedUnit.activeHand == InventorySlot.VehicleItem)
			{
				carGun.gameObject.SetActive(true);
				Item c = selectedUnit.inventory.GetEquipedItem(InventorySlot.VehicleItem);
				carGun.UpdateUI(c, selectedUnit);
			}
			else
			{
				carGun.gameObject.SetActive(false);
			}

			// Inventory and character editor content is refreshed only here, only while open, and
			// only with a selected unit.
			if (showInventory) UpdateInventoryScreen();
			if (showCharEditor) UpdateCharEditor();

			if(selectedUnit.currentVehicle != null)
			{
				carWidget.SetActive(true);
				UpdateCarWidget();
			}
			else
			{
				carWidget.SetActive(false);
			}

			UpdateSkillButtons();
			if (showSkillItemPicker) UpdateSkillItemPicker();
		}

		UpdateAimBoy();
		UpdateFireControl();
		UpdateStatusLists();
		UpdateScoreWindow();
		UpdateTimers();
		UpdateChatInput();
		// When chat replaces the minimap, the history text is copied only if it changed. A
		// ScrollRect vertical position of 0 is the bottom, so the view follows new lines only if
		// the reader was within 0.1 of the bottom.
		if (!showMap)
		{
			if (chatText.text != GameManager.GetInstance().chatHistory)
			{
				chatText.text = GameManager.GetInstance().chatHistory;
				lastChatScrollPos = chatScroll.verticalNormalizedPosition;
				if (lastChatScrollPos < 0.1f)
				{
					StartCoroutine(ScrollDownNextFrame(chatScroll));
				}

				lastChatScrollPos = chatScroll.verticalNormalizedPosition;
			}
		}

		UpdateToggleButtons();

		victoryLabel.gameObject.SetActive(showVictorylabel);
		defeatLabel.gameObject.SetActive(showDefeatlabel);
		drawLabel.gameObject.SetActive(showDrawlabel);
		outcomeReasonText.gameObject.SetActive(showVictorylabel || showDefeatlabel || showDrawlabel);

		observerModeLabel.gameObject.SetActive(LOSManager.isLocalSpectator);

		// The pause label appears whenever time runs below scale 1, which covers the PDA, dialogue
		// and menu pauses.
		pausedLabel.gameObject.SetActive(Time.timeScale < 1);

		// On-screen chat and the top objective lists are synced every frame. Mission and global
		// objectives share the top template but use separate element lists.
		UpdateDynamicList<OnScreenChatMessage, ChatMessage>(onScreenChatPrefab, activeChatMessages, GameManager.GetInstance().chatMessages);
		UpdateDynamicList<IngameObjectiveListElement, Objective>(topObjectivePrefab, topActiveObjectiveList, GameManager.GetInstance().currentMissionObjectives);
		UpdateDynamicList<IngameObjectiveListElement, Objective>(topObjectivePrefab, topActiveGlobalObjectiveList, GameManager.GetInstance().currentGlobalObjectives);

		// PDA lists and markers are synced only while the PDA is open.
		if (showPda)
		{
			UpdateDynamicList<ScoreObjectiveListElement, Objective>(pdaObjectiveListPrefab, pdaActiveObjectiveList, GameManager.GetInstance().currentMissionObjectives);
			UpdateDynamicList<PDAMapObjectivemarker, Objective>(pdaMapObjectiveMarkerPrefab, pdaMapActiveObjectiveMarkerList, GameManager.GetInstance().currentMissionObjectives);
			UpdateDynamicList<PDAExitZoneMarker, GenericZone>(pdaExitZoneMarkerPrefab, pdaActiveExitZoneMarkers, exitZones);

			UpdateDynamicList<PDATaskListElement, Objective>(pdaTaskListPrefab, pdaActiveTaskList, GameManager.GetInstance().currentGlobalObjectives);

			if (selectedUnit != null)
			{
				// Maps the unit into the PDA image: x is viewport x times the texture width, and y
				// is (1 - viewport y) times the height, negated because anchored y points up.
				// Viewport (0.5, 0.25) on an 870x630 texture gives (435, -472.5).
				Vector3 camPoint = pdaMapCam.WorldToViewportPoint(selectedUnit.transform.position);
				Vector2 viewPos = new Vector2(camPoint.x * pdaMapTex.width, (1 - camPoint.y) * pdaMapTex.height);
				viewPos.y = -viewPos.y;
				pdaPlayerMarker.anchoredPosition = viewPos;
			}

			// Exactly one tab is lit: the one that matches pdaPageIndex.
			pdaBriefingButton.isOn = pdaPageIndex == 0;
			pdaMapButton.isOn = pdaPageIndex == 1;
			pdaDialogueButton.isOn = pdaPageIndex == 2;
			pdaTasksButton.isOn = pdaPageIndex == 3;

			pdaBriefingButton.UpdateUI();
			pdaMapButton.UpdateUI();
			pdaDialogueButton.UpdateUI();
			pdaTasksButton.UpdateUI();
		}

		// A dialogue takes over the screen: side panels, decorations and build widgets are hidden,
		// and the transcript and topic buttons are shown. currentDialogue must be set whenever
		// showDialogue is true, because its topics are read here.
		if (showDialogue)
		{
			leftPanel.SetActive(false);
			middlePanel.SetActive(false);
			rightPanel.SetActive(false);
			foreach (GameObject g in decoratons)
			{
				g.SetActive(false);
			}
			deployTurretWidgetPanel.gameObject.SetActive(false);
			deployBarricadeWidgetPanel.gameObject.SetActive(false);

			dialoguePanel.SetActive(true);
			dialogueText.text = localDialogueHistory;
			UpdateDynamicList<DialoueTopicButton, DialogueTopic>(topicPrefab, activeTopicInstances, currentDialogue.activeTopics);

		}
		else
		{
			leftPanel.SetActive(true);
			middlePanel.SetActive(true);
			rightPanel.SetActive(true);
			foreach (GameObject g in decoratons)
			{
				g.SetActive(true);
			}
			dialoguePanel.SetActive(false);

		}

		//Campaign specific
		recruitMasterWindow.gameObject.SetActive(showRecruitMasterWindow);
		// The transmission portrait camera runs only while a transmission is being drawn.
		if (drawRadioTransmission)
		{
			radioTRPortraitCam.enabled = true;
			transmissionWindow.gameObject.SetActive(true);
		}
		else
		{
			radioTRPortraitCam.enabled = false;
			transmissionWindow.gameObject.SetActive(false);
		}

		UpdateDynamicList<IngameCornerObjectiveListElement, Objective>(cornerObjectivePrefab, cornerActiveObjectiveList, GameManager.GetInstance().currentMissionObjectives);
		// Takes the oldest queued objective change once the previous one's display time has
		// passed. Changes for another team's objectives, or with state None, are dropped without
		// waiting. A shown change stays for its text's screen time plus one second, so 4 s of text
		// holds the queue for 5 s.
		if ((pendingObjectiveUpdates.Count > 0) && (nextObjectiveUpdateTime <= Time.unscaledTime) && (pendingObjectiveUpdates.Count > 0))
		{
			ObjectiveUpdate update = pendingObjectiveUpdates[0];
			pendingObjectiveUpdates.RemoveAt(0);

			string objId = update.ID;
			Objective o = GameManager.GetInstance().FindObjectiveByID(objId);
			if ((o != null) && (update.state != ObjectiveState.None))
			{
				if (o.team == -1 || o.team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
				{
					if (objectiveStateChangedSound != null)
					{
						GUIManager.GetInstance().PlayUISound(objectiveStateChangedSound, 1);
					}
					o.lastUpdateState = update.state;
					o.lastUpdateTime = Time.unscaledTime;

					o.shownUntil = Time.unscaledTime + Utilities.GetTextScreenTime(o.GetDescriptionText()) + 1;
					nextObjectiveUpdateTime = o.shownUntil;
				}
			}
		}

		// Counts the change message down in scaled time and hides it when the timer reaches zero.
		if (charChangeMsgTimer > 0) { charChangeMsgTimer -= Time.deltaTime; charChangeMessage.SetActive(true); } else { charChangeMessage.SetActive(false); }


		InputHandler input = GUIManager.GetInstance().GetInputHandler();
		// In solo and campaign missions outside the tutorial, releasing any key other than the
		// camera controls restarts the tactical pause preview.
		if (input.anyKeyUp)
		{
			if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission)
			{
				if(Tutorial.GetInstance() == null && 
				   !input.GetButtonUp(Controls.Camera_Left) && 
				   !input.GetButtonUp(Controls.Camera_Right) && 
				   !input.GetButtonUp(Controls.Camera_Up) && 
				   !input.GetButtonUp(Controls.Camera_Down) &&
				   !input.GetButtonUp(Controls.Camera_Zoom_Rotate) && 
				   !input.GetButtonUp(Controls.Camera_Pan))
				{
					// Stops the previous preview so two runs never draw into activeGadgets at the
					// same time.
					if (tacticalPauseRoutine != null)
					{
						StopCoroutine(tacticalPauseRoutine);
					}

					tacticalPauseRoutine = UpdateTacticalPause();
					StartCoroutine(tacticalPauseRoutine);
				}
			}
		}

		// Escape closes the most specific open thing first: windows, then use mode, build mode,
		// the ammo pickers, the skill item picker, the help image, chat input and settings key
		// editing. It toggles the in-game menu only when none of those applied.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (!showInGameMenu)
			{
				//Server currently processing a round end (spawning/fading/waiting) or we've late joined
				if (!GameManager.GetInstance().IsMatchStarted() || GameManager.GetInstance().spawningRoutinebusy || GameManager.lateJoining)
				{
					// Opens the menu and skips the rest of the Escape chain for this frame.
					showInGameMenu = true;
					return;
				}
			}

			if (HasWindowOpen())
			{
				CloseAllWindows();
			}
			else if (GUIManager.GetInstance().GetInputHandler().IsInUseMode())
			{
				GUIManager.GetInstance().GetInputHandler().StopUseMode();
			}
			else if (GUIManager.GetInstance().GetInputHandler().IsInBuildMode())
			{
				GUIManager.GetInstance().GetInputHandler().StopBuildMode();
			}
			else if (hand1.IsAmmoPickerOpen())
			{
				hand1.CloseAmmoPicker();
			}
			else if (hand2.IsAmmoPickerOpen())
			{
				hand2.CloseAmmoPicker();
			}
			else if (showSkillItemPicker)
			{
				showSkillItemPicker = false;
			}
			else if (showHelpImage)
			{
				showHelpImage = false;
			}
			else if (showChatInput)
			{
				showChatInput = false;
			}
			else if (ingameSettings.gameObject.activeInHierarchy)
			{
				if (ingameSettings.editedControl != null)
				{
					ingameSettings.StopEditingKey();
				}
				else
				{
					ingameSettings.gameObject.SetActive(false);
				}
			}
			else
			{
				showInGameMenu = !showInGameMenu;
				if (showInGameMenu)
				{
					// In solo and campaign missions, opening the menu also pauses the game.
					if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission)
					{
						Time.timeScale = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Before the match starts, while spawning is busy, or when late joining, the window is forced
	/// open with the player status list. Otherwise it follows showScore and shows the team scores.
	/// </summary>
	void UpdateScoreWindow()
	{
		if (!GameManager.GetInstance().IsMatchStarted() || GameManager.GetInstance().spawningRoutinebusy || GameManager.lateJoining)
		{
			scoreWindow.gameObject.SetActive(true);
			statusScroll.gameObject.SetActive(true);
			scoreScroll.gameObject.SetActive(false);
			UpdateDynamicList<PlayerStatusListElement, PlayerInfo>(statusPrefab, activeStatusList, GameManager.GetInstance().players);
			UpdateDynamicList<ScoreObjectiveListElement, Objective>(scoreWindowObjectivePrefab, scoreWindowActiveObjectiveList, GameManager.GetInstance().currentMissionObjectives);
		}
		else
		{
			if (showScore)
			{
				scoreWindow.gameObject.SetActive(true);
				scoreScroll.gameObject.SetActive(true);
				statusScroll.gameObject.SetActive(false);

				// Free-for-all mode uses ffaTeamList, which holds only freeForAllTeam, instead of
				// the map's teams.
				if (GameManager.GetInstance().GetServerConfig().freeForAllMode)
				{
					UpdateDynamicList<ScoreListTeamElement, TeamData>(scoreTeamPrefab, activeScoreTeamList, ffaTeamList);
				}
				else
				{
					UpdateDynamicList<ScoreListTeamElement, TeamData>(scoreTeamPrefab, activeScoreTeamList, GameManager.GetInstance().currentMapData.teams);
				}

				// Team cells are sized for the largest team as 120 + 40 per player + 30, so a team
				// of 3 gives 270. If every team is empty, panelSize stays 0.
				float panelSize = 0;
				int maxPlayerCount = 0;
				for (int i = 0; i < activeScoreTeamList.Count; i++)
				{
					ScoreListTeamElement t = activeScoreTeamList[i];
					if (t.activePlayerList.Count > maxPlayerCount)
					{
						maxPlayerCount = t.activePlayerList.Count;

						panelSize = 120 + (maxPlayerCount * 40) + 30;
					}
				}
				Vector2 newSize = scoreTeamsGrid.cellSize;
				newSize.y = panelSize;
				scoreTeamsGrid.cellSize = newSize;

				UpdateDynamicList<ScoreObjectiveListElement, Objective>(scoreWindowObjectivePrefab, scoreWindowActiveObjectiveList, GameManager.GetInstance().currentMissionObjectives);
			}
			else
			{
				// Hiding the window also closes the player details popup if it is open.
				scoreWindow.gameObject.SetActive(false);

				//Close the player ingame details window if it's open. Controls will also be reset by scoreWindow turning off
				if (GUIManager.GetInstance().playerDetails_Popup.gameObject.activeInHierarchy)
				{
					GUIManager.GetInstance().playerDetails_Popup.Close();
				}
			}
		}
	}

	/// <summary>
	/// Lists the cached items for the skill the picker was opened for; a skill outside these five
	/// cases passes a null list.
	/// </summary>
	void UpdateSkillItemPicker()
	{
		List<Item> availableItems = null;
		switch (skillItemPickerSkill)
		{
			case Skill.Medicine:
				availableItems = availableMedicineItems;
				break;
			case Skill.ThrownWeapons:
				availableItems = availableThrownItems;
				break;
			case Skill.Traps:
				availableItems = availableTrapItems;
				break;
			case Skill.Repair:
				availableItems = availableRepairItems;
				break;
			case Skill.Lockpick:
				availableItems = availableLockpickItems;
				break;
		}

		UpdateDynamicList<InventoryListElement, Item>(skillItemPickerItemPrefab, activeSkillPickerList, availableItems);
	}

	/// <summary>
	/// Refreshes skill slot states, cooldown fills, item icons and build widgets for the selected
	/// unit. It starts by rebuilding the item caches, which also checks the unit's lastUsed item
	/// references every frame.
	/// </summary>
	void UpdateSkillButtons()
	{
		ResetSkillItemRefs();

		if (selectedUnit == null) return;

		// A slot is lit while the input handler is in use mode for its skill, or while the unit
		// has a Use_Skill action active or pending and its last used skill matches.
		MedicineSkillSlot.SetOnState(
			(
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.Medicine) ||
			((selectedUnit.IsActionActive(Action.Use_Skill) || selectedUnit.IsActionPending(Action.Use_Skill)) && selectedUnit.lastUsedSkill == Skill.Medicine)
			)
		);

		ThrownSkillSlot.SetOnState(
			(
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.ThrownWeapons) ||
			((selectedUnit.IsActionActive(Action.Use_Skill) || selectedUnit.IsActionPending(Action.Use_Skill)) && selectedUnit.lastUsedSkill == Skill.ThrownWeapons)
			)
		);

		TrapsSkillSlot.SetOnState(
			(
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.Traps) ||
			((selectedUnit.IsActionActive(Action.Use_Skill) || selectedUnit.IsActionPending(Action.Use_Skill)) && selectedUnit.lastUsedSkill == Skill.Traps)
			)
		);

		RepairSkillSlot.SetOnState(
			(
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.Repair) ||
			((selectedUnit.IsActionActive(Action.Use_Skill) || selectedUnit.IsActionPending(Action.Use_Skill)) && selectedUnit.lastUsedSkill == Skill.Repair)
			)
		);

		LockpickSkillSlot.SetOnState(
			(
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.Lockpick) ||
			((selectedUnit.IsActionActive(Action.Use_Skill) || selectedUnit.IsActionPending(Action.Use_Skill)) && selectedUnit.lastUsedSkill == Skill.Lockpick)
			)
		);

		// The push kick slot is lit when the unit's active hand is Special and inventory slot 4
		// holds the push kick, or while in Melee use mode.
		pushkickSkillSlot.SetOnState(
			((selectedUnit != null) && (selectedUnit.activeHand == InventorySlot.Special) && (selectedUnit.inventory.slots[4] == selectedUnit.inventory.pushKick)) ||
			(GUIManager.GetInstance().GetInputHandler().IsInUseMode() && GUIManager.GetInstance().GetInputHandler().GetUsedSkill() == Skill.Melee)
		);

		try
		{
			// Fill is 1 minus the remaining cooldown, clamped to 0..1, so 0.25 remaining gives
			// 0.75. A weapon the unit can't use gets fill 1. Any exception in this block is caught
			// and discarded, so the rest of the method still runs.
			pushKickCooldown.fillAmount = Mathf.Clamp(1f - selectedUnit.inventory.pushKick.weaponController.GetCoolDownRemaining(), 0, 1);
			if (selectedUnit.inventory.pushKick.weaponController.CanUnitUseWeapon(selectedUnit, selectedUnit.inventory) != WeaponUseValidation.CanUse)
			{
				pushKickCooldown.fillAmount = 1;
			}

			// With no thrown item, the grenade fill is left at 0.
			if (selectedUnit.lastUsedThrownItem != null)
			{
				grenadeCooldown.fillAmount = Mathf.Clamp(1f - selectedUnit.lastUsedThrownItem.weaponController.GetCoolDownRemaining(), 0, 1);;
				if(selectedUnit.lastUsedThrownItem.weaponController.CanUnitUseWeapon(selectedUnit, selectedUnit.inventory) != WeaponUseValidation.CanUse)
				{
					grenadeCooldown.fillAmount = 1;
				}
			}
			else
			{
				grenadeCooldown.fillAmount = 0;
			}

		}
		catch (Exception e)
		{
		}

		// The knockout overlay covers the skill slots while the unit is knocked out.
		skill_KO_Overlay.gameObject.SetActive(selectedUnit.charInfo.status.knockedOut);
		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedMedicineItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedRepairItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedTrapItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedThrownItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedLockpickItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedLockpickItem))
		{
			ResetSkillItemRefs();
		}

		if (!selectedUnit.inventory.items.Contains(selectedUnit.lastUsedLockpickItem))
		{
			ResetSkillItemRefs();
		}

		// Each slot shows the unit's lastUsed item for that skill, as set up by
		// ResetSkillItemRefs.
		usedMedicineItem.UpdateUI(selectedUnit.lastUsedMedicineItem, false);
		usedThrownItem.UpdateUI(selectedUnit.lastUsedThrownItem, false);
		usedTrapsItem.UpdateUI(selectedUnit.lastUsedTrapItem, false); ;
		usedRepairItem.UpdateUI(selectedUnit.lastUsedRepairItem, false);
		usedLockpickItem.UpdateUI(selectedUnit.lastUsedLockpickItem, false);
		usedTurretItem.UpdateUI(selectedUnit.lastUsedTurretItem, false);
		usedBarricadeItem.UpdateUI(selectedUnit.lastUsedBarricadeItem, false);

		// The no-item cover shows on every skill slot without an item, and the turret and
		// barricade widgets appear only when such an item exists.
		noMedicineItem.gameObject.SetActive(usedMedicineItem.item == null);
		noThrownItem.gameObject.SetActive(usedThrownItem.item == null);
		noTrapsItem.gameObject.SetActive(usedTrapsItem.item == null);
		noRepairItem.gameObject.SetActive(usedRepairItem.item == null);
		noLockpickItem.gameObject.SetActive(usedLockpickItem.item == null);

		deployTurretWidgetPanel.gameObject.SetActive(usedTurretItem.item != null);
		deployBarricadeWidgetPanel.gameObject.SetActive(usedBarricadeItem.item != null);
	}

	/// <summary>
	/// Shows one icon per condition of the selected unit, and hides them all when nothing is
	/// selected. XOR picks the single-limb icon, so two broken arms show only the both-arms icon.
	/// </summary>
	void UpdateStatusLists()
	{
		portraitStatusBlinded.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.blinded));
		portraitStatusConcussion.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.concussion));

		portraitStatusArmBroken.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.leftArmBroken ^ selectedUnit.charInfo.status.rightArmBroken));
		portraitStatusLegBroken.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.leftLegBroken ^ selectedUnit.charInfo.status.rightLegBroken));
		portraitStatusBothArmsBroken.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.rightArmBroken && selectedUnit.charInfo.status.leftArmBroken));
		portraitStatusBothLegsBroken.transform.parent.gameObject.SetActive(selectedUnit != null && (selectedUnit.charInfo.status.rightLegBroken && selectedUnit.charInfo.status.leftLegBroken));

		portraitStatusWinded.transform.parent.gameObject.SetActive(selectedUnit != null && selectedUnit.charInfo.status.winded);
		// Encumbered is hidden once overburdened applies, so only one load icon shows.
		portraitStatusEncumbered.transform.parent.gameObject.SetActive(selectedUnit != null && selectedUnit.charInfo.status.encumbered && !selectedUnit.charInfo.status.overburdened);
		portraitStatusOverburdened.transform.parent.gameObject.SetActive(selectedUnit != null && selectedUnit.charInfo.status.overburdened);
		portraitStatusKnockedOut.transform.parent.gameObject.SetActive(selectedUnit != null && selectedUnit.charInfo.status.knockedOut);
		// Level-up shows when unspent experience exceeds a tenth of the stat point cost. With cost
		// 100, 115 gained leaves 15, which is above 10, so it shows; 108 gained does not.
		portraitStatusLevelUp.transform.parent.gameObject.SetActive(selectedUnit != null && selectedUnit.charInfo.gainedExperience - selectedUnit.charInfo.pointCost_stats > selectedUnit.charInfo.pointCost_stats * 0.1f);

		// While conditionFlashCounter is above 0, icons blend from white to red (level-up to
		// green) with the pulse; otherwise they are plain white.
		if (conditionFlashCounter > 0)
		{
			portraitStatusBlinded.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusConcussion.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusArmBroken.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusLegBroken.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusBothArmsBroken.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusBothLegsBroken.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusWinded.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusEncumbered.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusOverburdened.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusKnockedOut.color = Color.Lerp(Color.white, Color.red, pulsingCounter);
			portraitStatusLevelUp.color = Color.Lerp(Color.white, Color.green, pulsingCounter);
		}
		else
		{
			portraitStatusBlinded.color = Color.white;
			portraitStatusConcussion.color = Color.white;
			portraitStatusArmBroken.color = Color.white;
			portraitStatusLegBroken.color = Color.white;
			portraitStatusBothArmsBroken.color = Color.white;
			portraitStatusBothLegsBroken.color = Color.white;
			portraitStatusWinded.color = Color.white;
			portraitStatusEncumbered.color = Color.white;
			portraitStatusOverburdened.color = Color.white;
			portraitStatusKnockedOut.color = Color.white;
			portraitStatusLevelUp.color = Color.white;
		}
	}

	/// <summary>
	/// Sets the fire control widgets from the selected units: aggressive or passive, the hit chance
	/// threshold label, and the detonate-all button.
	/// </summary>
	void UpdateFireControl()
	{
		//reset to default behaviors in case the selected unit list got updated
		bool allPassive = true;

		foreach (UnitController c in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			// allPassive starts true, so an empty selection counts as passive.
			allPassive = allPassive && c.currentBehavior == Behavior.Passive;
		}

		aggressiveButton.gameObject.SetActive(!allPassive);
		passiveButton.gameObject.SetActive(allPassive);

		noAgg_Cover.gameObject.SetActive(allPassive);
		// The label shows the threshold with a percent sign, such as 66%, and is empty when there
		// is no weapon.
		thresholdLabel.text = selectedUnit == null || selectedUnit.activeWeaponController == null ? string.Empty : selectedUnit.activeWeaponController.hitChanceThreshold + "%";
		if (selectedUnit != null && selectedUnit.activeWeaponController != null)
		{
			// A value not found in thresholds falls back to index 0 for its color.
			int index = System.Array.IndexOf(thresholds, selectedUnit.activeWeaponController.hitChanceThreshold);
			if (index == -1) index = 0;

			thresholdLabel.color = thresholdColors[index];
		}

		//Show the detonateAllButton only if player owns at least one active detonator trap...
		bool hasDetonators = false;
		// Scans all entities for an active detonator trap owned by the local player; the first hit
		// shows the button and stops the scan.
		List<Entity> dynamicEntities = LOSManager.GetInstance().GetAllEntities();
		foreach (Entity en in dynamicEntities)
		{
			if (en is Item item && item.IsTrapActive() && item.itemData.trapProperties.activation == TrapActivation.Detonator && item.IsOwnedBy(PhotonNetwork.player))
			{
				hasDetonators = true;
				detonateAllButton.SetActive(true);
				break;
			}
		}

		// Hides the button when no such trap remains, and sets it only when its state differs.
		if(detonateAllButton.activeInHierarchy != hasDetonators)
		{
			detonateAllButton.SetActive(hasDetonators);
		}
	}

	/// <summary>
	/// Shows the round, respawn, wave and custom timer rows. Each row is hidden first or in an else
	/// branch, so no stale value lingers.
	/// </summary>
	void UpdateTimers()
	{
		// The spacer fills the top stack while the score display is hidden.
		topStackSpacer.SetActive(!scoreDisplay.gameObject.activeInHierarchy);

		// The round timer appears while the game is running with a time limit above 0 and the
		// score display hidden. Seconds are truncated to int before formatting.
		if ((GameManager.GetInstance().currentState == GameState.Running) && (GameManager.GetInstance().GetServerConfig().timeLimit > 0) && !scoreDisplay.gameObject.activeInHierarchy)
		{
			roundTimerValue.transform.parent.gameObject.SetActive(true);
			roundTimerValue.text = Utilities.SecToTime((int)GameManager.GetInstance().roundTimeLeftCounter).ToString();
		}
		else
		{
			roundTimerValue.transform.parent.gameObject.SetActive(false);
		}

		// The respawn row appears while the local player's respawn timer is above 0 during a
		// running game.
		if ((GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).respawnTimer > 0) && (GameManager.GetInstance().currentState == GameState.Running))
		{
			respawnTimerValue.transform.parent.gameObject.SetActive(true);
			respawnTimerValue.text = Utilities.SecToTime((int)GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).respawnTimer).ToString();
		}
		else
		{
			respawnTimerValue.transform.parent.gameObject.SetActive(false);
		}


		// Shows the first active wave system with a displayed timer whose current wave has not
		// started spawning and has a positive delay.
		waveTimerValue.transform.parent.gameObject.SetActive(false);
		if ((GameManager.GetInstance().currentState == GameState.Running))
		{
			for (int i = 0; i < GameManager.GetInstance().currentMapData.wavesystems.Count; i++)
			{
				WaveSystem ws = GameManager.GetInstance().currentMapData.wavesystems[i];
				if (ws.active && ws.displayTimer && (ws.currentWave < ws.waves.Count))
				{
					Wave wav = ws.waves[ws.currentWave];
					if (!wav.startedSpawning && (wav.delayBeforeWave > 0))
					{
						waveTimerValue.transform.parent.gameObject.SetActive(true);
						waveTimerLabel.text = Texts.GetText("UI.InGame.NextWaveCounterLabel").Replace("{CURRENTWAVE}", "" + (ws.currentWave + 1)).Replace("{MAXWAVE}", "" + ws.waves.Count);
						// Time left is the delay minus the elapsed timer, rounded, so a delay of
						// 30 with 12.4 elapsed shows 18 s as formatted by SecToTime. The label
						// fills {CURRENTWAVE} with the 1-based wave number.
						waveTimerValue.text = Utilities.SecToTime(Mathf.RoundToInt(wav.delayBeforeWave - wav.timer)).ToString();
						break;
					}
				}
			}
		}

		customTimerValue.transform.parent.gameObject.SetActive(false);
		for (int i = 0; i < timers.Count; i++)
		{
			Timer wav = (Timer)timers[i];
			if (wav.isActive && wav.displayIngame)
			{
				// A team of -1 shows the timer to everyone; otherwise only that team sees it. Only
				// the first match is displayed.
				if (wav.team == -1 || wav.team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
				{
					customTimerLabel.transform.parent.gameObject.SetActive(true);
					customTimerLabel.text = wav.displayedLabel;
					customTimerValue.transform.parent.gameObject.SetActive(true);
					customTimerValue.text = Utilities.SecToTime(Mathf.RoundToInt(wav.counter)).ToString();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Updates the four aim buttons from the active weapon's aim target, then picks the localized
	/// penalty and effect texts by body section.
	/// </summary>
	void UpdateAimBoy()
	{
		UpdateAimBoyPart(aimHeadButton, Limb.head | Limb.eyes);
		UpdateAimBoyPart(aimTorsoButton, Limb.none);

		UpdateAimBoyPart(aimArmsButton, Limb.leftArm | Limb.rightArm | Limb.leftHand | Limb.rightHand);
		UpdateAimBoyPart(aimLegsButton, Limb.leftLeg | Limb.rightLeg | Limb.leftFoot | Limb.rightFoot | Limb.groin);

		Limb target = selectedUnit == null || selectedUnit.activeWeaponController == null ? Limb.none : selectedUnit.activeWeaponController.GetAimTarget();
		string section = "None";
		// Sections are tested in the order head, arms, legs, so a target with several bits reports
		// the first match, and none gives the None texts. Keys are built as
		// UI.InGame.AimBoy.<section>.Penalty and .Effect.
		if ((target & (Limb.eyes | Limb.head)) != 0)
		{
			section = "Head";
		}
		else if ((target & (Limb.leftArm | Limb.rightArm | Limb.leftHand | Limb.rightHand)) != 0)
		{
			section = "Arms";
		}
		else if ((target & (Limb.leftLeg | Limb.rightLeg | Limb.leftFoot | Limb.rightFoot | Limb.groin)) != 0)
		{
			section = "Legs";
		}

		aimPenaltyLabel.text = Texts.GetText("UI.InGame.AimBoy." + section + ".Penalty");
		aimEffectLabel.text = Texts.GetText("UI.InGame.AimBoy." + section + ".Effect");
		// The can't-aim cover shows when there is no unit or weapon, or when the weapon's current
		// mode cannot aim.
		cantAimPanel.gameObject.SetActive(selectedUnit == null || selectedUnit.activeWeaponController == null || !selectedUnit.activeWeaponController.GetCurrentMode().canAim);
	}
	
	/// <summary>
	/// A button is interactable when the weapon mode can aim, and selected when its limb mask
	/// shares a bit with the current aim target.
	/// </summary>
	private void UpdateAimBoyPart(AimBoyButton button, Limb limbMask)
	{
		bool selected = false;
		bool interactable = (selectedUnit != null) && (selectedUnit.activeWeaponController != null) && selectedUnit.activeWeaponController.GetCurrentMode().canAim;
		if((selectedUnit != null) && (selectedUnit.activeWeaponController != null) && selectedUnit.activeWeaponController.GetCurrentMode().canAim && ((limbMask & selectedUnit.activeWeaponController.GetAimTarget()) > 0))
		{
			selected = true;
		}
		button.UpdateUI(selected, interactable);
	}

	/// <summary>
	/// Fills the car widget for the selected unit's vehicle: the integrity bar, the gun toggle and
	/// the seat buttons. Update calls it only when currentVehicle is set.
	/// </summary>
	void UpdateCarWidget()
	{
		VehicleEntity carController = selectedUnit.currentVehicle;

		//Health bar
		carIntegrityBar.fillAmount = carController.GetCurrentHP() / carController.GetMaxHP();

		// The integrity bar uses the HP band colors from GetHPColor.
		carIntegrityBar.color = GetHPColor(carController.GetCurrentHP(), carController.GetMaxHP());

		// The gun toggle appears only in a gunner seat, and its ON variant only while the active
		// hand is the vehicle item.
		bool gunner = selectedUnit.activeHand == InventorySlot.VehicleItem;
		carGunToggle.gameObject.SetActive(!gunner && carController.vehicleData.seats[selectedUnit.currentSeat].type == SeatType.Gunner);
		carGunToggleON.gameObject.SetActive(gunner && carController.vehicleData.seats[selectedUnit.currentSeat].type == SeatType.Gunner);

		// Counts passenger seats, occupied passenger seats and gunner seats in one pass.
		int maxPassengers = 0;
		int currentPassengers = 0;
		int gunners = 0;
		for (int i = 0; i < carController.vehicleData.seats.Count; i++)
		{
			Seat seat = carController.vehicleData.seats[i];

			if (seat.type == SeatType.Passenger)
			{
				maxPassengers++;

				if (seat.passenger != null)
				{
					currentPassengers++;
				}
			}

			if (seat.type == SeatType.Gunner)
			{
				gunners++;
			}
		}

		// The button count is 2 plus one per gunner seat, so one gunner gives 3. Missing buttons
		// are cloned from the template; extras are destroyed from the front.
		int numSeats = 2 + gunners;
		while (activeSeatButtons.Count < numSeats)
		{
			GameObject g = Instantiate(seatButtonPrefab.gameObject, seatButtonPrefab.transform.parent, true);
			SeatButton scp = g.GetComponent<SeatButton>();
			activeSeatButtons.Add(scp);
			g.SetActive(true);
		}
		while (activeSeatButtons.Count > numSeats)
		{
			SeatButton scp = activeSeatButtons[0];
			activeSeatButtons.RemoveAt(0);
			Destroy(scp.gameObject);
		}

		//Sitting passengers
		int seat_swapIndex = 0;
		for (int i = 0; i < activeSeatButtons.Count; i++)
		{
			if (activeSeatButtons[i] == null) { activeSeatButtons.RemoveAt(i); i--; break; }
			// A button is marked as seated when its seat holds the unit, or when both its seat and
			// the unit's seat are passenger seats. seat_swapIndex counts the gunner seats already
			// passed.
			bool isSeating = (carController.vehicleData.seats[i].passenger == selectedUnit) || (carController.vehicleData.seats[i].type == SeatType.Passenger && carController.vehicleData.seats[selectedUnit.currentSeat].type == SeatType.Passenger);
			activeSeatButtons[i].UpdateUI(i, carController.vehicleData.seats[i], isSeating, currentPassengers, seat_swapIndex);

			if (carController.vehicleData.seats[i].type == SeatType.Gunner)
			{
				seat_swapIndex++;
			}

			// Passenger seats show occupancy as current/max, such as 2/4.
			if (carController.vehicleData.seats[i].type == SeatType.Passenger)
			{
				activeSeatButtons[i].passengerCountLabel.gameObject.SetActive(true);
				activeSeatButtons[i].passengerCountLabel.text = currentPassengers + "/" + maxPassengers;
			}
			else
			{
				activeSeatButtons[i].passengerCountLabel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Maps HP to a band color: a ratio above 0.6 gives brightGreen, above 0.3 selectionYellow,
	/// otherwise brightRed. Current HP is first clamped to 0..max, so 45 of 100 gives 0.45 and
	/// yellow, and overheal stays green.
	/// </summary>
	public static Color GetHPColor(float currentHP, float maxhp)
	{
		float healthRatio = Mathf.Clamp(currentHP, 0, maxhp) / maxhp;
		Color newColor = brightGreen;
		if (healthRatio > 0.6f)
		{
			newColor = brightGreen;
		}
		else if (healthRatio > 0.3f)
		{
			newColor = selectionYellow;
		}
		else
		{
			newColor = brightRed;
		}

		return newColor;
	}

	/// <summary>
	/// Opens, labels and submits the chat input. Return with the input closed opens it after
	/// closing other windows; Return with it open sends non-empty text and closes it.
	/// </summary>
	void UpdateChatInput()
	{
		// When the widget first becomes visible it is activated and focused, so typing goes
		// straight into it.
		if (!chatInputWidget.activeInHierarchy && showChatInput)
		{
			chatInputWidget.SetActive(showChatInput);
			chatInput.ActivateInputField();
			chatInput.Select();
		}

		chatInputWidget.SetActive(showChatInput);
		if (showChatInput)
		{
			string txt = string.Empty;
			if (chatDestination == 0) txt = Texts.GetText("UI.InGame.ChatTargetTeam");
			if (chatDestination == 1) txt = Texts.GetText("UI.InGame.ChatTargetAll");
			if (chatDestination == 2) txt = Texts.GetText("UI.InGame.ChatTargetChar");
			chatDestinationLabel.text = txt;

			if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
			{
				if (chatInput.text.Length > 0)
				{
					// Destination 2 sends an overhead message from the selected unit's view, so it
					// needs a selected unit; 0 and 1 send chat, with team-only set for 0.
					if (chatDestination == 2)
					{
						GameManager.GetInstance().SendOverheadMessage(selectedUnit.photonView.viewID, chatInput.text, OverHeadMessageType.MessageText);
					}
					else
					{
						GameManager.GetInstance().SendChatMessage(chatInput.text, chatDestination == 0, PhotonNetwork.player);
					}
					chatInput.text = string.Empty;
				}

				showChatInput = false;
			}
		}
		else if (!InputHandler.ignoreInput && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
		{
			// Opening defaults to everyone. Shift picks the team, and Ctrl picks overhead and wins
			// over Shift because it is checked last; Ctrl also clears unit highlights.
			CloseAllWindows();

			showChatInput = true;
			chatDestination = 1;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) chatDestination = 0;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				chatDestination = 2;
				GUIManager.GetInstance().GetInputHandler().ClearHighlights();
			}
		}
	}

	/// <summary>
	/// Refreshes the editor from editedcharData: remaining points, perk states, the vice counter,
	/// and the description pane for the entry in currentSelectedDecriptionID.
	/// </summary>
	void UpdateCharEditor()
	{
		// Remaining points are gained experience minus the stat cost and the preview cost, so 120
		// - (100 + 15) = 5. Any preview shows in yellow; otherwise the value is red below 0 and
		// green at 0 or above.
		int newCost = editedcharData.gainedExperience - (editedcharData.pointCost_stats + tempPointCost);
		chareditorLine2.text = newCost.ToString();

		if (tempPointCost != 0)
		{
			chareditorLine2.color = selectionYellow;
		}
		else
		{
			if(newCost < 0)
			{
				chareditorLine2.color = brightRed;
			}
			else
			{
				chareditorLine2.color = brightGreen;
			}
		}

		// A perk element is shown as on when the edited data has it as either a perk or a vice.
		for (int i = 0; i < activePerkList.Count; i++)
		{
			activePerkList[i].UpdateUI(activePerkList[i].perkID, editedcharData.HasPerk(activePerkList[i].perkID) || editedcharData.HasVice(activePerkList[i].perkID));
		}
		// The header shows how many vices remain under the balance limit; a limit of 3 with one
		// vice shows 2.
		viceHeader.text = Texts.GetText("UI.CharacterEditor.Vices.header") + (AssetDB.GetInstance().balanceData.maxViceLimit - editedcharData.GetViceCount()) + Texts.GetText("UI.CharacterEditor.Vices.remaining");

		// Missing text keys give empty strings instead of failing.
		string titleText = Texts.HasText(currentSelectedDecriptionID + ".DescriptionTitle") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionTitle") : string.Empty;
		string sideText = Texts.HasText(currentSelectedDecriptionID + ".DescriptionSideText") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionSideText") : string.Empty;
		string descText = Texts.HasText(currentSelectedDecriptionID + ".DescriptionText") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionText") : string.Empty;

		descriptionTitle.text = titleText;
		descriptionSideText.text = sideText;
		descriptionFlavorText.text = descText;

		string imageFile = Texts.HasText(currentSelectedDecriptionID + ".DescriptionImagePath") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionImagePath") : string.Empty;
		// An image path from the texts is loaded through AssetDB. An entry with no path uses
		// genericInfoImage, and with no entry selected the image is hidden.
		if (imageFile != null && imageFile.Length > 0)
		{
			descriptionImage.gameObject.SetActive(true);
			descriptionImage.texture = AssetDB.GetInstance().GetPrefab<Texture2D>(imageFile);
		}
		else if (currentSelectedDecriptionID != null)
		{
			descriptionImage.gameObject.SetActive(true);
			descriptionImage.texture = genericInfoImage;
		}
		else
		{
			descriptionImage.gameObject.SetActive(false);
		}

		// The source breakdown appears only for stat entries whose current value differs from the
		// base value. It then lists the armor, effect, blinded and concussion contributions.
		if (currentSelectedDecriptionID != null && currentSelectedDecriptionID.StartsWith("UI.CharacterEditor.Stat.") && editedcharData.GetBaseProperties().GetStatValue(currentSelectedDecriptionStatID) != editedcharData.GetCurrentProperties().GetStatValue(currentSelectedDecriptionStatID))
		{
			descriptionValueSrcRow.SetActive(true);
			descriptionValueSrcBaseValue.text = editedcharData.GetBaseProperties().GetStatValue(currentSelectedDecriptionStatID).ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));

			if (editedcharData.inventory.GetEquipedItem(InventorySlot.Armor) != null)
			{
				descriptionValueArmorEntry.SetActive(true);
				float value = editedcharData.inventory.GetEquipedItem(InventorySlot.Armor).itemData.equippedEffect.GetStatValue(currentSelectedDecriptionStatID);
				if (value != 0)
				{
					descriptionValueSrcArmorValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
					descriptionValueSrcArmorValue.color = GetCharPropertyColor(0, value, darkGreen);
				}
				else
				{
					descriptionValueArmorEntry.SetActive(false);
				}
			}
			else
			{
				descriptionValueArmorEntry.SetActive(false);
			}

			// Effect contributions are summed over all current effects and shown as one entry,
			// which is hidden when they cancel to 0.
			float valueSum = 0;
			for (int i = 0; i < editedcharData.currentEffects.Count; i++)
			{
				valueSum += editedcharData.currentEffects[i].effect.GetStatValue(currentSelectedDecriptionStatID);
			}
			if (valueSum != 0)
			{
				descriptionValueEffectEntry.SetActive(true);
				descriptionValueSrcEffectValue.text = valueSum.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
				descriptionValueSrcEffectValue.color = GetCharPropertyColor(0, valueSum, darkGreen);
			}
			else
			{
				descriptionValueEffectEntry.SetActive(false);
			}

			// Blinded shows a fixed -50 on detection and on the three accuracy stats.
			if (editedcharData.status.blinded == true && (currentSelectedDecriptionStatID == StatID.detection || currentSelectedDecriptionStatID == StatID.meleeAccuracy || currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy || currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy))
			{
				descriptionValueBlindedEntry.SetActive(true);
				float value = -50;

				descriptionValueSrcBlindedValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
				descriptionValueSrcBlindedValue.color = brightRed;
			}
			else
			{
				descriptionValueBlindedEntry.SetActive(false);
			}

			// Concussion shows -30 on the medicine, mechanics and traps skills and -20 on
			// detection and the accuracy stats.
			if (editedcharData.status.concussion == true && (currentSelectedDecriptionStatID == StatID.medicineSkill || currentSelectedDecriptionStatID == StatID.mechanicsSkill || currentSelectedDecriptionStatID == StatID.trapsSkill || currentSelectedDecriptionStatID == StatID.detection || currentSelectedDecriptionStatID == StatID.meleeAccuracy || currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy || currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy))
			{
				descriptionValueConcussionEntry.SetActive(true);
				float value = -30;
				if (currentSelectedDecriptionStatID == StatID.detection || currentSelectedDecriptionStatID == StatID.meleeAccuracy || currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy || currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy)
				{
					value = -20;
				}

				descriptionValueSrcConcussionValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
				descriptionValueSrcConcussionValue.color = brightRed;
			}
			else
			{
				descriptionValueConcussionEntry.SetActive(false);
			}
		}
		else
		{
			descriptionValueSrcRow.SetActive(false);
		}
	}

	/// <summary>
	/// Compares a modified value with its base: values equal within Mathf.Approximately give
	/// defaultColor, higher values brightBlue, lower values brightRed. Callers here pass 0 as the
	/// base, so positive modifiers are blue and negative ones red.
	/// </summary>
	public Color GetCharPropertyColor(float baseValue, float currentValue, Color defaultColor)
	{
		if (Mathf.Approximately(baseValue, currentValue))
		{
			return defaultColor;
		}

		if (baseValue < currentValue)
		{
			return brightBlue;
		}

		return brightRed;
	}

	/// <summary>
	/// Syncs the toggle visuals with the show flags and recomputes the stealth and stance flags
	/// from the selected units.
	/// </summary>
	void UpdateToggleButtons()
	{
		mapButton.isOn = showMap;
		mapButton.UpdateUI();

		chatButton.isOn = !showMap;
		chatButton.UpdateUI();

		charButton.isOn = showCharEditor;

		// With enough unspent experience (the same rule as the level-up icon) and the editor
		// closed, the character button blinks, on for the second half of each second.
		if (!showCharEditor && selectedUnit != null && (selectedUnit.charInfo.gainedExperience - selectedUnit.charInfo.pointCost_stats > selectedUnit.charInfo.pointCost_stats * 0.1f))
		{
			charButton.isOn = (Time.time % 1) > 0.5f;
		}
		charButton.UpdateUI();

		// The PDA toggle is updated only when its state differs from showPda.
		if (pdaToggle.isOn != showPda)
		{
			pdaToggle.isOn = showPda;
			pdaToggle.UpdateUI();
		}

		// allSneaking and allCrouching start true and are cleared by any unit that breaks them, so
		// an empty selection leaves both true. Units whose race can't crouch do not affect
		// allCrouching.
		allSneaking = true;
		allCrouching = true;
		bool someoneCrouching = false;
		bool someoneSneaking = false;
		bool selectedSupportsCrouch = false;

		foreach (UnitController u in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			selectedSupportsCrouch |= AssetDB.GetInstance().balanceData.GetRaceData(u.charInfo.race).canCrouch;

			if (AssetDB.GetInstance().balanceData.GetRaceData(u.charInfo.race).canCrouch)
			{
				if (u.GetCurrentStance() == Stance.Stand)
				{
					allCrouching = false;
				}
			}

			if (u.GetCurrentStance() == Stance.Crouch)
			{
				someoneCrouching = true;
			}

			if (u.IsSneaking())
			{
				someoneSneaking = true;
			}
			else
			{
				allSneaking = false;
			}
		}

		sneakOff.gameObject.SetActive(!someoneSneaking);
		sneakOn.gameObject.SetActive(someoneSneaking);

		// The crouch buttons are hidden when no selected unit's race can crouch.
		crouchOff.gameObject.SetActive(!someoneCrouching && selectedSupportsCrouch);
		crouchOn.gameObject.SetActive(someoneCrouching && selectedSupportsCrouch);

		inventoryOff.gameObject.SetActive(!showInventory);
		inventoryOn.gameObject.SetActive(showInventory);
	}

	/// <summary>
	/// Refreshes the equipped slots, weights, cash, loot labels, the compare window position and
	/// the item lists. It needs inventory and selectedUnit set, so it runs only while the inventory
	/// is open.
	/// </summary>
	internal void UpdateInventoryScreen()
	{
		invSlot1.item = inventory.GetEquipedItem(InventorySlot.Hand1);
		// An empty slot, or an item flagged not to show in the inventory, shows the empty texture
		// and the slot label. A usable item is tinted white and an unusable one red.
		if (invSlot1.item == null || !invSlot1.item.itemData.collectibleProps.showInInventory)
		{
			invSlot1.image.texture = emptySlotTexture;
			invSlot1Label.SetActive(true);
		}
		else
		{
			invSlot1.image.texture = invSlot1.item.GetImage();
			invSlot1.image.color = selectedUnit.GetCharacterData().CanUseItem(invSlot1.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
			invSlot1Label.SetActive(false);
		}

		invSlot2.item = inventory.GetEquipedItem(InventorySlot.Hand2);
		if (invSlot2.item == null || !invSlot2.item.itemData.collectibleProps.showInInventory)
		{
			invSlot2.image.texture = emptySlotTexture;
			invSlot2Label.SetActive(true);
		}
		else
		{
			invSlot2.image.texture = invSlot2.item.GetImage();
			invSlot2.image.color = selectedUnit.GetCharacterData().CanUseItem(invSlot2.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
			invSlot2Label.SetActive(false);
		}

		armorSlot.item = inventory.GetEquipedItem(InventorySlot.Armor);
		if (armorSlot.item == null || !armorSlot.item.itemData.collectibleProps.showInInventory)
		{
			armorSlot.image.texture = emptySlotTexture;
			armorSlotLabel.SetActive(true);
		}
		else
		{
			armorSlot.image.texture = armorSlot.item.GetArmorImage();
			armorSlot.image.color = selectedUnit.GetCharacterData().CanUseItem(armorSlot.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
			armorSlotLabel.gameObject.SetActive(false);
		}

		// Weight reads carried / capacity with one optional decimal, such as 12.5 /20, and turns
		// red when over capacity.
		carryWeightText.text = selectedUnit.GetCharacterData().status.loadCarried.ToString("0.#") + " /" + selectedUnit.GetCharacterData().GetCurrentProperties().carryWeight;
		if (selectedUnit.GetCharacterData().status.loadCarried > selectedUnit.GetCharacterData().GetCurrentProperties().carryWeight)
		{
			carryWeightText.color = brightRed;
		}
		else
		{
			carryWeightText.color = regularGreen;
		}

		cashText.text = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).cash.ToString("0.#");
		// noCashTimer counts down only while this runs, that is, while the inventory is open.
		noCashTimer -= Time.deltaTime;
		if (noCashTimer > 0)
		{
			cashText.color = brightRed;
		}
		else
		{
			cashText.color = regularGreen;
		}

		// Loot-all and the looting label apply to non-trader containers; traders show the trading
		// label.
		lootAllButton.gameObject.SetActive(container != null && !container.isTrader);

		lootingLabel.gameObject.SetActive(container != null && !container.isTrader);
		tradingLabel.gameObject.SetActive(container != null && container.isTrader);

		// Next and previous buttons appear only when more than one lootable is nearby.
		lootNextButton.SetActive(nearbyLootables.Count > 1);
		lootPrevButton.SetActive(nearbyLootables.Count > 1);

		if (container != null)
		{
			lootWeightText.text = container.GetTotalWeight().ToString("0.#");
		}

		if (comparing)
		{
			// Builds a rect from infoWindow's bottom-left and top-right world corners. A mouse
			// left of it moves compareWindow 490 units right of its start x, a mouse right of it
			// puts the window back, and a mouse over it leaves it in place.
			Vector3[] world = new Vector3[4];
			((RectTransform)infoWindow.transform).GetWorldCorners(world);
			Rect r = new Rect(world[0], world[2] - world[0]);

			if (Input.mousePosition.x < r.x)
			{
				Vector3 local = compareWindow.transform.localPosition;
				local.x = originalComparePanelXPos + 490;
				compareWindow.transform.localPosition = local;
			}

			if (Input.mousePosition.x > r.x + r.width)
			{
				Vector3 local = compareWindow.transform.localPosition;
				local.x = originalComparePanelXPos;
				compareWindow.transform.localPosition = local;
			}


			// The compare window scrolls with the info window, and snaps to the top when the info
			// window has no visible scrollbar.
			compareWindow.scrollView.verticalNormalizedPosition = infoWindow.scrollView.verticalNormalizedPosition;
			if (!infoWindow.scrollView.verticalScrollbar.gameObject.activeInHierarchy)
			{
				compareWindow.scrollView.verticalNormalizedPosition = 1;
			}
		}

		UpdateDynamicList<InventoryListElement, Item>(inventoryPrefab, activeInventoryList, inventory.items);

		if (container != null)
		{
			containerExtensionWidget.SetActive(true);
			UpdateDynamicList<InventoryListElement, Item>(containerPrefab, activeContainerList, container.items);

			Entity containerEntity = container.GetComponent<Entity>();
			containerName.text = containerEntity.GetDisplayName();

			// The container snapshot is rendered once per opening; CloseInventory clears the
			// texture so the next container gets a fresh one.
			if (containerImage.texture == null)
			{
				containerImage.texture = CreateContainerEntitySnapshot(containerEntity);
			}
		}
		else
		{
			containerExtensionWidget.SetActive(false);
		}

		//Handle cancel drag if the dragged item is no longer accessible in the inventory of container
		if (draggedObject == null || ((draggedObject is Item) && ((Item)draggedObject).container != inventory && ((Item)draggedObject).container != container))
		{
			EndDrag();
		}
	}

	/// <summary>
	/// Takes the first unit in the input handler's selection as selectedUnit. When it changes to
	/// another unit, open windows follow: the character editor reopens for the new unit, the
	/// inventory reopens unless a container was being looted, and anything else closes.
	/// </summary>
	void UpdateSelection()
	{
		if (GUIManager.GetInstance().GetInputHandler() != null)
		{
			UnitController oldSelection = selectedUnit;

			selectedUnit = null;
			if (GUIManager.GetInstance().GetInputHandler().GetSelectedUnits().Count > 0)
			{
				selectedUnit = GUIManager.GetInstance().GetInputHandler().GetSelectedUnits()[0];
			}

			if ((selectedUnit != oldSelection) && (selectedUnit != null))
			{
				if (showCharEditor)
				{
					CloseAllWindows();
					OpenCharEditor(selectedUnit);
				}
				else if (showInventory)
				{
					bool wasLooting = container != null;
					CloseAllWindows();

					if (!wasLooting)
					{
						OpenInventory(selectedUnit);
					}
				}
				else
				{
					CloseAllWindows();
				}

				// A new selection makes the condition icons flash for six pulse reversals and
				// resets the hands' dropped-weapon counters.
				conditionFlashCounter = 6;

				hand1.weaponDroppedCounter = 0;
				hand2.weaponDroppedCounter = 0;

				// Rebuilds the skill item caches for the new unit.
				ResetSkillItemRefs();
			}
		}
	}

	/// <summary>
	/// Draws the local units' plans while the game is paused: move paths, attack lines and grenade
	/// arcs, use icons and build previews, first for current actions and then for queued tasks.
	/// futurePosition carries the expected position from one step to the next, so later steps start
	/// where earlier ones end.
	/// </summary>
	IEnumerator UpdateTacticalPause()
	{
		//Wait until the fadeout routine is finished.
		yield return new WaitForEndOfFrame();

		//End routine and reset object if tac-pause was aborted
		if (Time.timeScale == 1)
		{
			// Time is running again, so the old gadgets are removed and the routine ends.
			foreach (GameObject p in activeGadgets)
			{
				Destroy(p);
			}

			activeGadgets.Clear();

			tacticalPauseRoutine = null;
			yield break;
		}

		// Waits one more frame before redrawing.
		yield return new WaitForEndOfFrame();

		//Destroy old gadgets
		foreach (GameObject p in activeGadgets)
		{
			// Old gadgets are destroyed before drawing so only one plan is on screen.
			Destroy(p);
		}
		activeGadgets.Clear();

		//Create new gadgets
		foreach (UnitController u in GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units)
		{
			// Dead units are skipped.
			if (!u.IsAlive())
			{
				continue;
			}

			//Movement destination markers
			if ((u.currentVehicle != null) && (u.currentVehicle.vehicleData.seats[u.currentSeat].type == SeatType.Driver) && (!u.currentVehicle.TargetReached()))
			{
				// A driving unit whose vehicle hasn't reached its target gets a track line through
				// the vehicle and its target point, raised 0.1 above the origin.
				GameObject line = Instantiate(carTrackLinePrefab, Vector3.zero + (Vector3.up * 0.1f), Quaternion.identity);
				activeGadgets.Add(line);

				CurveLineRenderer cl = line.GetComponent<CurveLineRenderer>();
				List<Vector3> path = new List<Vector3>();
				path.Add(u.currentVehicle.transform.position);
				path.Add(u.currentVehicle.GetTargetPoint());

				cl.SetVertices(path);

				MeshRenderer m = cl.GetComponent<MeshRenderer>();
				Color c = u.isSelected ? activeMovementLineColor : passiveMovementLineColor;
				m.material.color = c;
			}

			// Starts at the unit's current position and is moved to each planned end point in
			// order.
			Vector3 futurePosition = u.transform.position;
			foreach (AbstractAction a in u.activeActions)
			{
				switch (a.action)
				{
					case Action.Move:
						GameObject line = Instantiate(movementLinePrefab, Vector3.zero + (Vector3.up * 0.1f), Quaternion.identity);
						activeGadgets.Add(line);

						CurveLineRenderer cl = line.GetComponent<CurveLineRenderer>();
						// The active move draws the unit's displayed path and a circle at its
						// destination, which becomes futurePosition.
						List<Vector3> path = u.GetDisplayedPath();

						cl.SetVertices(path);

						MeshRenderer m = cl.GetComponent<MeshRenderer>();
						Color c = u.isSelected ? activeMovementLineColor : passiveMovementLineColor;
						m.material.color = c;

						GameObject c2 = Instantiate(movementEndCirclePrefab, a.currentTask.location, Quaternion.identity);
						activeGadgets.Add(c2);

						futurePosition = a.currentTask.location;
						break;
					case Action.Attack:
					case Action.Aim:
						// Weapon modes with a grenade arc get a sampled arc from the unit's first
						// visibility source to the target, cut at the first collision.
						if (u.activeWeaponController.GetCurrentMode().grenadeArc)
						{
							GameObject attackLine = Instantiate(attackLinePrefab, Vector3.zero, Quaternion.identity);
							activeGadgets.Add(attackLine);

							LineRenderer lr = attackLine.GetComponent<LineRenderer>();

							Material lrMat = lr.material;
							Color lrColor = u.isSelected ? activeAttackLineColor : passiveAttackLineColor;
							lrMat.color = lrColor;

							Vector3 lrOrigin = u.visibility_source[0].position;
							Vector3 lrDestination = a.currentTask.location;

							Vector3 dirVector = (lrDestination - lrOrigin);

							// About three vertices per unit of distance, with at least 5, so a
							// 4-unit throw gives 12.
							int vertexCount = Mathf.Max(5, Mathf.RoundToInt(dirVector.magnitude * 3));
							Vector3 lastNormal;
							// finalPoint is where the arc first hits something, and lastNormal is
							// that surface's normal; the grenade icon goes at finalPoint.
							Vector3 finalPoint = Utilities.CheckGrenadeArcCollision(lrOrigin, lrDestination, u, out lastNormal);
							CreateTacticalPauseGenericIcon(finalPoint, futurePosition, null, nade_Icon, u.isSelected);

							// The arc parameter of the hit point, or 1 when the arc reaches its
							// target unobstructed.
							float finalPointInverseLerpParam = 1;
							if (!finalPoint.Equals(lrDestination))
							{
								finalPointInverseLerpParam = Utilities.InverseLerp(lrOrigin, lrDestination, finalPoint);
							}

							float distance = dirVector.magnitude;

							lr.positionCount = vertexCount;
							for (int u_l1 = 0; u_l1 < vertexCount; u_l1++)
							{
								// Each vertex lerps between origin and target and adds a sine
								// arch. The peak height is half the distance capped at 3, so 4
								// units give 2. Parameters past the hit point are clamped to it.
								float lerpParam = u_l1 / (vertexCount - 1f);

								if (lerpParam > finalPointInverseLerpParam)
								{
									lerpParam = finalPointInverseLerpParam;
								}

								float heigthModifier = Mathf.Clamp(dirVector.magnitude / 2, 0, 3);
								lr.SetPosition(u_l1, Vector3.Lerp(lrOrigin, lrDestination, lerpParam) + Vector3.up * Mathf.Sin(lerpParam * Mathf.PI) * heigthModifier);

								// At the hit point the line is cut off; when a surface normal
								// exists, a bounce segment shows the incoming direction reflected
								// off the surface.
								if (lerpParam == finalPointInverseLerpParam && u_l1 < vertexCount)
								{
									if (lastNormal != Vector3.zero)
									{
										GameObject lastNormalLine = Instantiate(grenadeBouncePrefab, Vector3.zero, Quaternion.identity);
										activeGadgets.Add(lastNormalLine);

										LineRenderer lrNormal = lastNormalLine.GetComponent<LineRenderer>();

										lrNormal.positionCount = 2;
										lrNormal.SetPosition(0, lr.GetPosition(u_l1));
										lrNormal.SetPosition(1, lr.GetPosition(u_l1) + Vector3.Reflect((lr.GetPosition(u_l1) - lr.GetPosition(u_l1 - 1)).normalized, lastNormal));

										lr.positionCount = u_l1 + 1;
									}
									else
									{
										lr.positionCount = u_l1 + 1;
									}
									break;
								}
							}
						}
						else
						{
							// Other attacks draw a straight line from the unit to the target
							// entity, or to the task location when there is no target entity.
							GameObject attackLine = Instantiate(attackLinePrefab, Vector3.zero, Quaternion.identity);
							activeGadgets.Add(attackLine);

							LineRenderer lr = attackLine.GetComponent<LineRenderer>();

							lr.positionCount = 2;
							lr.SetPosition(0, u.transform.position);

							if (a.currentTask.targetEntity != null)
							{
								lr.SetPosition(1, a.currentTask.targetEntity.transform.position);
							}
							else
							{
								lr.SetPosition(1, a.currentTask.location);
							}

							Material lrMat = lr.material;
							Color lrColor = u.isSelected ? activeAttackLineColor : passiveAttackLineColor;
							lrMat.color = lrColor;
						}

						break;
					// Skill use gets an icon chosen by skill. Traps with a target entity are booby
					// traps, and traps without one pick the mine or C4 icon by the item's
					// activation.
					case Action.Use_Skill:
						Vector3 skillPos = a.currentTask.location;
						Entity uiTarget = Utilities.FindEntityById(a.currentTask.netId2);
						Texture2D skillIconTex = null;

						if (a.currentTask.skill == Skill.Medicine)
						{
							skillIconTex = skill_Medicine_Icon;
						}
						else if (a.currentTask.skill == Skill.Repair)
						{
							skillIconTex = skill_Repair_Icon;
						}
						else if (a.currentTask.skill == Skill.Lockpick)
						{
							skillIconTex = genericUseIcon;
						}
						else if (a.currentTask.skill == Skill.Traps && uiTarget != null)
						{
							skillIconTex = skill_BoobyTrap_Icon;
						}
						else if (a.currentTask.skill == Skill.Traps && uiTarget == null)
						{
							// Looks up the trap item by the task's netId; the item has to exist
							// for its activation to be read.
							Item tmpItem = Utilities.FindItemById(a.currentTask.netId);
							if (tmpItem.itemData.trapProperties.activation == TrapActivation.Proximity)
							{
								skillIconTex = skill_Mines_Icon;
							}
							else if (tmpItem.itemData.trapProperties.activation == TrapActivation.Detonator)
							{
								skillIconTex = skill_C4_Icon;
							}
						}

						CreateTacticalPauseGenericIcon(skillPos, futurePosition, uiTarget, skillIconTex, u.isSelected);
						break;
					// Climbing moves futurePosition to a ladder exit. GetExitPosition is passed
					// whether the ladder's midpoint lies above the current height.
					case Action.ClimbLadder:
					{
						Vector3 lPos = a.currentTask.location;
						Entity ladderTarget = Utilities.FindEntityById(a.currentTask.netId);
						CreateTacticalPauseGenericIcon(lPos, futurePosition, ladderTarget, genericUseIcon, u.isSelected);
						Ladder ladder = (Ladder) ladderTarget;
						futurePosition = ladder.GetExitPosition((ladder.transform.position.y + ladder.ladderHeight / 2) > futurePosition.y);
					}
						break;
					case Action.Pick_Up_Item:
					case Action.Loot:
					case Action.UseDoor:
					case Action.Enter_Vehicle:
					case Action.Pick_Up_Flag:
					case Action.Use_switch:
						{
							Vector3 lPos = a.currentTask.location;
							Entity target = Utilities.FindEntityById(a.currentTask.netId);
						
							CreateTacticalPauseGenericIcon(lPos, futurePosition, target, genericUseIcon, u.isSelected);
						}
						break;
					case Action.Use_Item:
						Vector3 lPos2 = a.currentTask.location;
						Entity target2 = Utilities.FindEntityById(a.currentTask.netId2);
						CreateTacticalPauseGenericIcon(lPos2, futurePosition, target2, genericUseIcon, u.isSelected);
						break;
					// An active build puts the repair icon on the entity being built; Vector3.zero
					// is passed because the target entity's position replaces it.
					case Action.BuildItem:

						UnitController.BuildItemAction buildAction = (UnitController.BuildItemAction) a;
						Entity builtItem = buildAction.itemBeingBuilt;
						CreateTacticalPauseGenericIcon(Vector3.zero, futurePosition, builtItem, skill_Repair_Icon, u.isSelected);

						break;
					// A stance change puts an up or down icon on the unit itself.
					case Action.Change_Stance:
						CreateTacticalPauseGenericIcon(Vector3.zero, Vector3.zero, u, a.currentTask.stance == Stance.Crouch ? stance_Down_Icon : stance_Up_Icon, u.isSelected);
						break;
				}
			}

			// Queued tasks repeat the same drawing, starting from futurePosition.
			foreach (Task task in u.taskQueue)
			{
				switch (task.action)
				{
					case Action.Move:
						GameObject line = Instantiate(movementLinePrefab, Vector3.zero + (Vector3.up * 0.1f), Quaternion.identity);
						activeGadgets.Add(line);

						CurveLineRenderer cl = line.GetComponent<CurveLineRenderer>();
						List<Vector3> path = new List<Vector3>();

						// A queued move computes a NavMesh path from futurePosition with the
						// unit's nav mask into the reused buffer, and draws its corners.
						NavMesh.CalculatePath(futurePosition, task.location, u.GetNavMask(), pathBuffer);
						foreach (Vector3 p in pathBuffer.corners)
						{
							path.Add(p);
						}

						cl.SetVertices(path);

						MeshRenderer m = cl.GetComponent<MeshRenderer>();
						Color c = u.isSelected ? activeMovementLineColor : passiveMovementLineColor;
						m.material.color = c;

						GameObject c2 = Instantiate(movementEndCirclePrefab, task.location, Quaternion.identity);
						activeGadgets.Add(c2);
						break;
					case Action.Attack:
					case Action.Aim:
						if (u.activeWeaponController.GetCurrentMode().grenadeArc)
						{
							GameObject attackLine = Instantiate(attackLinePrefab, Vector3.zero, Quaternion.identity);
							activeGadgets.Add(attackLine);

							LineRenderer lr = attackLine.GetComponent<LineRenderer>();

							Material lrMat = lr.material;
							Color lrColor = u.isSelected ? activeAttackLineColor : passiveAttackLineColor;
							lrMat.color = lrColor;

							// The arc starts at the visibility source's local offset applied at
							// the planned position rather than the current one.
							Vector3 lrOrigin = futurePosition + u.visibility_source[0].localPosition;
							Vector3 lrDestination = task.location;

							Vector3 dirVector = (lrDestination - lrOrigin);

							int vertexCount = Mathf.Max(5, Mathf.RoundToInt(dirVector.magnitude * 3));
							Vector3 lastNormal;
							Vector3 finalPoint = Utilities.CheckGrenadeArcCollision(lrOrigin, lrDestination, u, out lastNormal);
							CreateTacticalPauseGenericIcon(finalPoint, futurePosition, null, nade_Icon, u.isSelected);

							float finalPointInverseLerpParam = 1;
							if (!finalPoint.Equals(lrDestination))
							{
								finalPointInverseLerpParam = Utilities.InverseLerp(lrOrigin, lrDestination, finalPoint);
							}

							float distance = dirVector.magnitude;

							lr.positionCount = vertexCount;
							for (int u_l1 = 0; u_l1 < vertexCount; u_l1++)
							{
								float lerpParam = u_l1 / (vertexCount - 1f);

								if (lerpParam > finalPointInverseLerpParam)
								{
									lerpParam = finalPointInverseLerpParam;
								}

								float heigthModifier = Mathf.Clamp(dirVector.magnitude / 2, 0, 3);
								lr.SetPosition(u_l1, Vector3.Lerp(lrOrigin, lrDestination, lerpParam) + Vector3.up * Mathf.Sin(lerpParam * Mathf.PI) * heigthModifier);

								if (lerpParam == finalPointInverseLerpParam && u_l1 < vertexCount)
								{
									if (lastNormal != Vector3.zero)
									{
										GameObject lastNormalLine = Instantiate(grenadeBouncePrefab, Vector3.zero, Quaternion.identity);
										activeGadgets.Add(lastNormalLine);

										LineRenderer lrNormal = lastNormalLine.GetComponent<LineRenderer>();

										lrNormal.positionCount = 2;
										lrNormal.SetPosition(0, lr.GetPosition(u_l1));
										lrNormal.SetPosition(1, lr.GetPosition(u_l1) + Vector3.Reflect((lr.GetPosition(u_l1) - lr.GetPosition(u_l1 - 1)).normalized, lastNormal));

										lr.positionCount = u_l1 + 1;
									}
									else
									{
										lr.positionCount = u_l1 + 1;
									}
									break;
								}
							}
						}
						else
						{
							GameObject attackLine = Instantiate(attackLinePrefab, Vector3.zero, Quaternion.identity);
							activeGadgets.Add(attackLine);

							LineRenderer lr = attackLine.GetComponent<LineRenderer>();

							lr.positionCount = 2;
							// Queued straight attacks start from futurePosition.
							lr.SetPosition(0, futurePosition);

							if (task.targetEntity != null)
							{
								lr.SetPosition(1, task.targetEntity.transform.position);
							}
							else
							{
								lr.SetPosition(1, task.location);
							}

							Material lrMat = lr.material;
							Color lrColor = u.isSelected ? activeAttackLineColor : passiveAttackLineColor;
							lrMat.color = lrColor;
						}

						break;
					case Action.Use_Skill:
						Vector3 skillPos = task.location;
						// A queued skill reads the item by netId and the target by netId2.
						Item skillItem = Utilities.FindItemById(task.netId);
						Entity uiTarget = Utilities.FindEntityById(task.netId2);
						Texture2D skillIconTex = null;

						if (task.skill == Skill.Medicine)
						{
							skillIconTex = skill_Medicine_Icon;
						}
						else if (task.skill == Skill.Repair)
						{
							skillIconTex = skill_Repair_Icon;
						}
						else if (task.skill == Skill.Traps && uiTarget != null)
						{
							skillIconTex = skill_BoobyTrap_Icon;
						}
						else if (task.skill == Skill.Traps && uiTarget == null && skillItem.itemData.trapProperties.activation == TrapActivation.Proximity)
						{
							skillIconTex = skill_Mines_Icon;
						}
						else if (task.skill == Skill.Traps && uiTarget == null && skillItem.itemData.trapProperties.activation == TrapActivation.Detonator)
						{
							skillIconTex = skill_C4_Icon;
						}

						CreateTacticalPauseGenericIcon(skillPos, futurePosition, uiTarget, skillIconTex, u.isSelected);
						break;

					case Action.ClimbLadder:
					{
						Vector3 lPos = task.location;
						Entity ladderTarget = Utilities.FindEntityById(task.netId);
						CreateTacticalPauseGenericIcon(lPos, futurePosition, ladderTarget, genericUseIcon, u.isSelected);
						Ladder ladder = (Ladder) ladderTarget;
						futurePosition = ladder.GetExitPosition((ladder.transform.position.y + ladder.ladderHeight / 2) > futurePosition.y);
					}
						break;
					case Action.Pick_Up_Item:
					case Action.Loot:
					case Action.UseDoor:
					case Action.Enter_Vehicle:
					case Action.Pick_Up_Flag:
					case Action.Use_switch:
						{
							Vector3 lPos = task.location;
							Entity target = Utilities.FindEntityById(task.netId);
						
							CreateTacticalPauseGenericIcon(lPos, futurePosition, target, genericUseIcon, u.isSelected);
						}
						break;
					case Action.Use_Item:
						Vector3 lPos2 = task.location;
						Entity target2 = Utilities.FindEntityById(task.netId2);
						CreateTacticalPauseGenericIcon(lPos2, futurePosition, target2, genericUseIcon, u.isSelected);
						break;
					case Action.BuildItem:
						// A queued build spawns a preview of the built entity from AssetDB at the
						// task's location and rotation, then draws it faded and highlighted.
						Item itemToBuild = Utilities.FindItemById(task.netId);

						Entity e = AssetDB.GetInstance().GetPrefab<Entity>(itemToBuild.itemData.constructibleProperties.builtEntityID);

						Entity g = Instantiate(e, task.location, task.rotation);
						activeGadgets.Add(g.gameObject);

						if (g is Barricade)
						{
							((Barricade)g).InitPreview();
						}
						// Barricades and turrets get their preview setup before fading.
						if (g is Turret)
						{
							((Turret)g).InitPreview();
						}
						((VisibleEntity)g).SetFadeShader(true, 0.5f, 1f);
						((VisibleEntity)g).SetHightlight(Utilities.HexToColor("3FA3F7FF"));

						break;
					case Action.Change_Stance:
						CreateTacticalPauseGenericIcon(Vector3.zero, Vector3.zero, u, task.stance == Stance.Crouch ? stance_Down_Icon : stance_Up_Icon, u.isSelected);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Spawns a preview icon and adds it to activeGadgets. With a target entity the position
	/// argument is replaced: units use their first visibility source, doors their interaction point
	/// nearest futurePosition, ladders the midpoint of their two exits, and anything else its
	/// transform.
	/// </summary>
	void CreateTacticalPauseGenericIcon(Vector3 position, Vector3 futurePosition, Entity targetEntity, Texture2D tex, bool selected)
	{
		if (targetEntity != null)
		{
			position = targetEntity.transform.position;
			if (targetEntity is UnitController)
			{
				position = ((UnitController)targetEntity).visibility_source[0].transform.position;
			}
			else if (targetEntity is DoorEntity)
			{
				position = ((DoorEntity)targetEntity).GetNearestInteractionPoint(futurePosition);
			}
			else if (targetEntity is Ladder)
			{
				position = (((Ladder)targetEntity).GetExitPosition(true) + ((Ladder)targetEntity).GetExitPosition(false)) / 2;
			}
		}

		GameObject uiIcon = Instantiate(genericUseIconPrefab, position, Quaternion.identity);
		activeGadgets.Add(uiIcon);

		MeshRenderer m = uiIcon.GetComponentInChildren<MeshRenderer>();
		m.material.mainTexture = tex;
		// Icons for unselected units get half alpha.
		if (!selected)
		{
			Color c = m.material.color;
			c.a = 0.5f;
			m.material.color = c;
		}
	}

	/// <summary>
	/// Calls UseSkill with Stealth on each selected unit whose sneak state differs from the target
	/// state. The target is true unless every selected unit was sneaking.
	/// </summary>
	public void ToggleSneak()
	{
		bool newValue = allSneaking ? false : true;
		foreach (UnitController s in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			if (s.IsSneaking() != newValue)
			{
				s.UseSkill((int)Skill.Stealth, 0, 0, Vector3.zero);
			}
		}
	}

	public void ToggleCrouch()
	{
		if (Tutorial.blockCrouch)
		{
			Tutorial.CantDoThat();
			return;
		}

		// If all are crouching, everyone stands; otherwise everyone crouches. The tutorial can
		// block this.
		Stance newValue = allCrouching ? Stance.Stand : Stance.Crouch;
		foreach (UnitController s in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			s.SetStance((int)newValue);
		}
	}

	/// <summary>
	/// Flashes the unit list button for this unit; UnitTookDamage passes true and UnitSawEnemy
	/// passes false.
	/// </summary>
	public void UnitTookDamage(UnitController unit)
	{
		for (int i = 0; i < activeUnitList.Count; i++)
		{
			if (activeUnitList[i].unit == unit)
			{
				activeUnitList[i].FlashUnitButton(true);
			}
		}
	}

	public void UnitSawEnemy(UnitController unit)
	{
		for (int i = 0; i < activeUnitList.Count; i++)
		{
			if (activeUnitList[i].unit == unit)
			{
				activeUnitList[i].FlashUnitButton(false);
			}
		}
	}

	/// <summary>
	/// Rebuilds the per-skill item lists from the selected unit's inventory and checks its lastUsed
	/// references: one no longer present is cleared, and an empty one takes the first candidate.
	/// Without a selected unit the lists are left empty.
	/// </summary>
	public void ResetSkillItemRefs()
	{
		availableMedicineItems.Clear();
		availableRepairItems.Clear();
		availableTrapItems.Clear();
		availableThrownItems.Clear();
		availableLockpickItems.Clear();
		availableTurretItems.Clear();
		availableBarricadeItems.Clear();

		if (selectedUnit != null)
		{
			// Each picker slot's template is matched by asset ID and contributes at most one item,
			// in slot order.
			for (int i = 0; i < medicinePickerSlots.Count; i++)
			{
				Item item = selectedUnit.inventory.FindItemByAssetID(medicinePickerSlots[i].itemData.assetID);
				if (item != null)
				{
					availableMedicineItems.Add(item);
				}
			}

			for (int i = 0; i < repairPickerSlots.Count; i++)
			{
				Item item = selectedUnit.inventory.FindItemByAssetID(repairPickerSlots[i].itemData.assetID);
				if (item != null)
				{
					availableRepairItems.Add(item);
				}
			}

			for (int i = 0; i < trapPickerSlots.Count; i++)
			{
				Item item = selectedUnit.inventory.FindItemByAssetID(trapPickerSlots[i].itemData.assetID);
				if (item != null)
				{
					availableTrapItems.Add(item);
				}
			}

			for (int i = 0; i < thrownPickerSlots.Count; i++)
			{
				Item item = selectedUnit.inventory.FindItemByAssetID(thrownPickerSlots[i].itemData.assetID);
				if (item != null)
				{
					availableThrownItems.Add(item);
				}
			}

			for (int i = 0; i < lockpickPickerSlots.Count; i++)
			{
				Item item = selectedUnit.inventory.FindItemByAssetID(lockpickPickerSlots[i].itemData.assetID);
				if (item != null)
				{
					availableLockpickItems.Add(item);
				}
			}

			// Turrets and barricades are taken from all buildable items by constructible type
			// rather than from picker slots.
			foreach (Item item in selectedUnit.inventory.items)
			{
				if (item.itemData.itemType == ItemType.Buildable && item.itemData.constructibleProperties.constructibleType == ConstructibleType.Turret)
				{
					availableTurretItems.Add(item);
				}

				if (item.itemData.itemType == ItemType.Buildable && item.itemData.constructibleProperties.constructibleType == ConstructibleType.Barricade)
				{
					availableBarricadeItems.Add(item);
				}
			}

			//Reset if the lastused is no longer in the array
			if (!availableMedicineItems.Contains(selectedUnit.lastUsedMedicineItem))
			{
				selectedUnit.lastUsedMedicineItem = null;
			}
			if (!availableRepairItems.Contains(selectedUnit.lastUsedRepairItem))
			{
				selectedUnit.lastUsedRepairItem = null;
			}
			if (!availableTrapItems.Contains(selectedUnit.lastUsedTrapItem))
			{
				selectedUnit.lastUsedTrapItem = null;
			}
			if (!availableThrownItems.Contains(selectedUnit.lastUsedThrownItem))
			{
				selectedUnit.lastUsedThrownItem = null;
			}
			if (!availableLockpickItems.Contains(selectedUnit.lastUsedLockpickItem))
			{
				selectedUnit.lastUsedLockpickItem = null;
			}

			if (!availableTurretItems.Contains(selectedUnit.lastUsedTurretItem))
			{
				selectedUnit.lastUsedTurretItem = null;
			}
			if (!availableBarricadeItems.Contains(selectedUnit.lastUsedBarricadeItem))
			{
				selectedUnit.lastUsedBarricadeItem = null;
			}

			//Init if lastUsed is still null
			if (selectedUnit.lastUsedMedicineItem == null && availableMedicineItems.Count > 0)
			{
				// After the last medkit of one kind is used, for example, the next medicine item
				// in slot order becomes the default.
				selectedUnit.lastUsedMedicineItem = availableMedicineItems[0];
			}
			if (selectedUnit.lastUsedRepairItem == null && availableRepairItems.Count > 0)
			{
				selectedUnit.lastUsedRepairItem = availableRepairItems[0];
			}
			if (selectedUnit.lastUsedTrapItem == null && availableTrapItems.Count > 0)
			{
				selectedUnit.lastUsedTrapItem = availableTrapItems[0];
			}
			if (selectedUnit.lastUsedThrownItem == null && availableThrownItems.Count > 0)
			{
				selectedUnit.lastUsedThrownItem = availableThrownItems[0];
			}
			if (selectedUnit.lastUsedLockpickItem == null && availableLockpickItems.Count > 0)
			{
				selectedUnit.lastUsedLockpickItem = availableLockpickItems[0];
			}

			if (selectedUnit.lastUsedTurretItem == null && availableTurretItems.Count > 0)
			{
				selectedUnit.lastUsedTurretItem = availableTurretItems[0];
			}
			if (selectedUnit.lastUsedBarricadeItem == null && availableBarricadeItems.Count > 0)
			{
				selectedUnit.lastUsedBarricadeItem = availableBarricadeItems[0];
			}
		}
	}

	/// <summary>
	/// Opening the picker for the skill already shown closes it. Otherwise it stops use mode, shows
	/// the picker for the skill, and remembers whether a pick should be used on the unit itself.
	/// </summary>
	public void OpenSkillItemPicker(Skill skill, bool autoUseOnSelf = false)
	{
		if (showSkillItemPicker && skillItemPickerSkill == skill)
		{
			showSkillItemPicker = false;
		}
		else
		{
			//close possibly open use window
			GUIManager.GetInstance().GetInputHandler().StopUseMode();

			showSkillItemPicker = true;
			skillItemPickerSkill = skill;
			autoUseItemOnSelf = autoUseOnSelf;
		}
	}

	/// <summary>
	/// Left click starts use mode with the slot's skill and item. Right click toggles the picker
	/// for the slot's skill, except for the push kick slot, whose skill is Melee.
	/// </summary>
	public void OnSkillButtonClicked(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;
		InventoryListElement clickedElement = pointerEventData.pointerCurrentRaycast.gameObject.GetComponent<InventoryListElement>();

		if (pointerEventData.button == PointerEventData.InputButton.Left)
		{
			GUIManager.GetInstance().GetInputHandler().StartSkillUseMode(clickedElement.skillSlotSkill, clickedElement.item);
		}
		else if (pointerEventData.button == PointerEventData.InputButton.Right)
		{
			//Don't allow opening skill item picker for the pushkick icon
			if (clickedElement.skillSlotSkill != Skill.Melee)
			{
				showSkillItemPicker = !showSkillItemPicker;
				skillItemPickerSkill = clickedElement.skillSlotSkill;
				autoUseItemOnSelf = false;
			}
		}
	}

	/// <summary>
	/// Clears input state so the closing click is not also read as game input this frame.
	/// </summary>
	public void CloseSkillItemPicker()
	{
		showSkillItemPicker = false;
		Input.ResetInputAxes();
	}

	/// <summary>
	/// Toggles hand1's ammo picker when the unit's active hand is Hand1, and hand2's for any other
	/// active hand.
	/// </summary>
	public void ToggleAmmoPicker(InventorySlot hand)
	{
		if (selectedUnit.activeHand == InventorySlot.Hand1)
		{
			if (hand1.IsAmmoPickerOpen())
			{
				hand1.CloseAmmoPicker();
			}
			else
			{
				hand1.ShowAmmoPicker();
			}
		}
		else
		{
			if (hand2.IsAmmoPickerOpen())
			{
				hand2.CloseAmmoPicker();
			}
			else
			{
				hand2.ShowAmmoPicker();
			}
		}
	}

	public void ToggleCharEditor()
	{
		ToggleCharEditor(selectedUnit);
	}

	/// <summary>
	/// Closing drops the edited copy and the perk elements. Opening closes other windows and builds
	/// the editor for the selected unit.
	/// </summary>
	public void ToggleCharEditor(UnitController unitController)
	{
		if (showCharEditor)
		{
			showCharEditor = false;

			editedcharData = null;

			Input.ResetInputAxes();

			ClearDynamicList<PerkListElement>(activePerkList);
		}
		else
		{
			if (selectedUnit != null)
			{
				CloseAllWindows();
				OpenCharEditor(selectedUnit);
			}
		}
	}

	/// <summary>
	/// Opens the editor on two clones of the unit's data, binds every stat widget to the edited
	/// clone, creates one perk element per PerkID under the virtue or vice list, and renders once.
	/// </summary>
	public void OpenCharEditor(UnitController unit)
	{
		selectedUnit = unit;

		originalcharData = (CharacterData)unit.charInfo.Clone();

		editedcharData = (CharacterData)unit.charInfo.Clone();
		// Only the edited clone is initialized with the unit and its inventory, because it is the
		// one whose properties are recalculated.
		editedcharData.Init(unit, unit.inventory);

		tempPointCost = 0;

		showCharEditor = true;
		charEditorRect.gameObject.SetActive(true);

		// Each stat widget reads the edited clone and is refreshed immediately rather than waiting
		// for its own Update.
		StatWidget[] statWidgets = charEditorRect.transform.GetComponentsInChildren<StatWidget>();
		for (int i = 0; i < statWidgets.Length; i++)
		{
			statWidgets[i].source = editedcharData;
			statWidgets[i].updateUI = true;
			statWidgets[i].Update();
		}

		PerkID[] perkList = Utilities.GetEnumValues<PerkID>();
		for (int i = 0; i < perkList.Length; i++)
		{
			GameObject g = Instantiate(perkPrefab.gameObject, Perks.IsVice(perkList[i]) ? viceListParent.transform : virtueListParent.transform, true);
			PerkListElement pc = g.GetComponent<PerkListElement>();
			activePerkList.Add(pc);
			g.SetActive(true);
			pc.perkID = perkList[i];
			pc.Init();
			pc.UpdateUI(perkList[i], false);
		}

		UpdateCharEditor();
	}

	/// <summary>
	/// Opens the loot screen on the unit's own inventory, with the vehicle's inventory as the
	/// container when the unit is in a vehicle. The tutorial flag can block it.
	/// </summary>
	public void OpenInventory(UnitController unit)
	{
		if (Tutorial.blockInventory)
		{
			Tutorial.CantDoThat();
			return;
		}
		OpenLootScreen(unit, (unit.currentVehicle != null ? unit.currentVehicle.GetComponent<Inventory>() : null));
	}

	public void OpenLootScreen(UnitController looter, Inventory container)
	{
		// Only the current selection can loot; any other looter is ignored.
		if (selectedUnit != looter)
		{
			return;
		}
		showInventory = true;

		selectedUnit = looter;
		inventory = looter.inventory;
		this.container = container;

		itemSelection = null;
		comparedItem = null;

		// Both info windows are cleared and both lists scrolled to the top.
		infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
		compareWindow.UpdateUI(null, null);

		UpdateInventoryScreen();
		inventoryScrollView.verticalNormalizedPosition = 1;
		containerScrollView.verticalNormalizedPosition = 1;

		// With a container, the nearby lootables are the container plus dead units not in a
		// vehicle and in reach, found by a box overlap.
		if (container != null)
		{
			nearbyLootables.Clear();
			nearbyLootables.Add(container);

			// Layer mask with one bit each for the Player, DeadPlayer and Item layers.
			int mask = (1 << LayerMask.NameToLayer("Player") | 
			            1 << LayerMask.NameToLayer("DeadPlayer") | 
			            1 << LayerMask.NameToLayer("Item"));

			// The box is centered one unit above the looter with half extents 5, 2, 5, covering 10
			// by 4 by 10 units. Hits go into the shared buffer, and hitCount bounds the loop.
			int hitCount = Physics.OverlapBoxNonAlloc(looter.transform.position + Vector3.up, new Vector3(5, 2, 5), Utilities.overlapColliderBuffer, Quaternion.identity, mask);
			for (int i = 0; i < hitCount; i++)
			{
				GameObject encounteredGameObject = Utilities.overlapColliderBuffer[i].gameObject;
				UnitController uc = OcclusionData.GetRoot(encounteredGameObject).GetComponent<UnitController>();
				// Each hit is walked up to its root object. The looter, living units and seated
				// units are skipped, and an inventory already listed is not added twice.
				if (uc != null && uc != looter && uc.currentVehicle == null && !uc.IsAlive() && looter.IsEntityInReach(uc))
				{
					if (!nearbyLootables.Contains(uc.inventory))
					{
						nearbyLootables.Add(uc.inventory);
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves to the next lootable and does nothing at the last one. Selection and comparison are
	/// cleared for the new container.
	/// </summary>
	public void LootNext()
	{
		int index = nearbyLootables.IndexOf(container);
		if (index < nearbyLootables.Count - 1)
		{
			index++;
			container = nearbyLootables[index];

			itemSelection = null;
			comparedItem = null;
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			compareWindow.UpdateUI(null, null);

			UpdateInventoryScreen();
		}
	}

	/// <summary>
	/// Moves to the previous lootable and stops at the first.
	/// </summary>
	public void LootPrev()
	{
		int index = nearbyLootables.IndexOf(container);
		if (index > 0)
		{
			index--;
			container = nearbyLootables[index];

			itemSelection = null;
			comparedItem = null;
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			compareWindow.UpdateUI(null, null);

			UpdateInventoryScreen();
		}
	}

	/// <summary>
	/// Clears the inventory and container, closes the amount dialog and compare mode, drops the
	/// container snapshot, and cancels any drag.
	/// </summary>
	public void CloseInventory()
	{
		showInventory = false;

		inventory = null;
		container = null;

		amountDialog.gameObject.SetActive(false); // Make sure the dialog gets closed
		containerImage.texture = null;

		if (comparing)
		{
			ToggleCompare();
		}

		GUIManager.GetInstance().currentScreen.EndDrag();
		Input.ResetInputAxes();
	}

	/// <summary>
	/// Closes the inventory, or opens it for the selected unit after closing other windows; does
	/// nothing when no unit is selected.
	/// </summary>
	public void ToggleInventory()
	{
		if (showInventory)
		{
			CloseInventory();
		}
		else
		{
			if (selectedUnit != null)
			{
				CloseAllWindows();
				OpenInventory(selectedUnit);
			}
		}
	}

	/// <summary>
	/// Same as ToggleInventory but opens the given unit's inventory; OpenLootScreen still ignores
	/// units other than the current selection.
	/// </summary>
	public void ToggleInventory(UnitController unit)
	{
		if (showInventory)
		{
			CloseInventory();
			GUIManager.GetInstance().currentScreen.EndDrag();
			Input.ResetInputAxes();
		}
		else
		{
			if (selectedUnit != null)
			{
				CloseAllWindows();
				OpenInventory(unit);
			}
		}
	}

	/// <summary>
	/// In solo and campaign missions, visible is forced to false. The player popups are closed in
	/// every case.
	/// </summary>
	public void SetScoreBoxVisible(bool visible)
	{

		if (GameManager.GetInstance() != null)
		{
			if(GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission)
			{
				visible = false;
			}
		}
		showScore = visible;
		// Runs the score update at once so the window changes without waiting a frame.
		UpdateScoreWindow();
		if (visible)
		{
			scoreScroll.verticalNormalizedPosition = 1;
		}

		GUIManager.GetInstance().playerPopupMenu.Close();
		GUIManager.GetInstance().playerDetails_Popup.Close();
	}

	/// <summary>
	/// Sets the outcome flag, builds the reason key from the game style, the outcome and the
	/// reason, as in UI.InGame.RoundEndReason.&lt;style&gt;.Victory.&lt;reason&gt;, and plays the
	/// clip at 0.75 volume.
	/// </summary>
	public void ShowVictoryLabel(RoundEndReason reason)
	{
		showVictorylabel = true;
		outcomeReasonText.text = Texts.GetText("UI.InGame.RoundEndReason." + GameManager.GetInstance().serverConfig.gameStyle.ToString() + ".Victory." + reason);
		GUIManager.GetInstance().PlayUISound(victoryClip, 0.75f);
	}

	public void ShowDefeatLabel(RoundEndReason reason)
	{
		showDefeatlabel = true;
		outcomeReasonText.text = Texts.GetText("UI.InGame.RoundEndReason." + GameManager.GetInstance().serverConfig.gameStyle.ToString() + ".Defeat." + reason);
		GUIManager.GetInstance().PlayUISound(defeatClip, 0.75f);
	}

	public void ShowDrawLabel(RoundEndReason reason)
	{
		showDrawlabel = true;
		outcomeReasonText.text = Texts.GetText("UI.InGame.RoundEndReason." + GameManager.GetInstance().serverConfig.gameStyle.ToString() + ".Draw." + reason);
		GUIManager.GetInstance().PlayUISound(defeatClip, 0.75f);
	}

	/// <summary>
	/// Hides all three outcome labels; Update applies this on its next pass.
	/// </summary>
	public void HideOutcomeLabel()
	{
		showDefeatlabel = false;
		showVictorylabel = false;
		showDrawlabel = false;
	}

	/// <summary>
	/// At round start, rebuilds the objective markers for this team and tours the camera over
	/// objectives on the first round. It also shows the tactical pause tip once in solo missions
	/// and opens the briefing when the map has one.
	/// </summary>
	public void RoundStarted()
	{
		//Delete all old ObjectiveMarkers
		for (int i = 0; i < objectiveMarkers.Count; i++)
		{
			if (objectiveMarkers[i] != null)
			{
				Destroy(objectiveMarkers[i].gameObject);
			}
		}
		objectiveMarkers.Clear();

		List<Vector3> shownPositions = new List<Vector3>();
		List<float> transitDurations = new List<float>();
		int myTeam = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team;
		for (int i = 0; i < GameManager.GetInstance().currentMissionObjectives.Count; i++)
		{
			Objective data = GameManager.GetInstance().currentMissionObjectives[i];
			// Objectives with team -1 belong to everyone.
			if (data.team == -1 || data.team == myTeam)
			{
				if (data.moveCameraAtStart)
				{
					Vector3 pos = data.GetTargetPosition();
					// Invalid target positions are left out of the camera tour.
					if (!pos.IsInvalid())
					{
						shownPositions.Add(pos);
						transitDurations.Add(data.camTransitDuration);
					}
				}

				if (data.showObjectiveMarker)
				{
					CreateObjectiveMarker(data);
				}
			}
		}

		// The tour runs only when roundCount is 1 or less, and not for late joiners.
		if (GameManager.GetInstance().roundCount <= 1 && !GameManager.lateJoining && shownPositions.Count > 0)
		{
			StartCoroutine(CameraShowObjectivesRoutine(shownPositions, transitDurations));
		}


		// A PlayerPrefs key records that the tip was shown; only its presence is checked.
		if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission && !PlayerPrefs.HasKey("ShownTPMessageAlready"))
		{
			PlayerPrefs.SetString("ShownTPMessageAlready", string.Empty);
			PlayerPrefs.Save();

			GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.InGame.TacticalPauseTutorialMessage"));
		}

		if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			// Opens the PDA on the briefing page when the briefing text is not blank.
			if (GameManager.GetInstance().currentMapData.briefingText.Trim().Length > 0)
			{
				OpenPDA(0);
			}
		}
	}

	/// <summary>
	/// Plays the sound and turns the cash label red for 2 seconds of inventory time.
	/// </summary>
	public void NotEnoughCash()
	{
		GUIManager.GetInstance().PlayUISound(notEnoughCashSound, 1);
		noCashTimer = 2;
	}

	/// <summary>
	/// Rebuilds markers for this team's mission and global objectives, whereas RoundStarted covers
	/// mission objectives only.
	/// </summary>
	public void RefreshObjectiveMarkers()
	{
		//Delete all old ObjectiveMarkers
		for (int i = 0; i < objectiveMarkers.Count; i++)
		{
			if (objectiveMarkers[i] != null)
			{
				Destroy(objectiveMarkers[i].gameObject);
			}
		}
		objectiveMarkers.Clear();

		int myTeam = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team;
		for (int i = 0; i < GameManager.GetInstance().currentMissionObjectives.Count; i++)
		{
			Objective data = GameManager.GetInstance().currentMissionObjectives[i];
			if (data.team == -1 || data.team == myTeam)
			{
				if (data.showObjectiveMarker)
				{
					CreateObjectiveMarker(data);
				}
			}
		}

		for (int i = 0; i < GameManager.GetInstance().currentGlobalObjectives.Count; i++)
		{
			Objective data = GameManager.GetInstance().currentGlobalObjectives[i];
			if (data.team == -1 || data.team == myTeam)
			{
				if (data.showObjectiveMarker)
				{
					CreateObjectiveMarker(data);
				}
			}
		}
	}

	/// <summary>
	/// Queues the change for the objective banner in Update, and notifies every marker showing that
	/// objective.
	/// </summary>
	public void ObjectiveStateChanged(string objectiveID, ObjectiveState newState)
	{
		Objective o = GameManager.GetInstance().FindObjectiveByID(objectiveID);
		if (o != null)
		{
			pendingObjectiveUpdates.Add(new ObjectiveUpdate(objectiveID, newState));

			foreach (ObjectiveMarker om in objectiveMarkers)
			{
				if (om.data == o)
				{
					om.OnStateChanged();
				}
			}
		}
	}

	/// <summary>
	/// Objectives with no target tag, position or zone get no marker. The prefab is loaded from
	/// Resources on each call.
	/// </summary>
	void CreateObjectiveMarker(Objective data)
	{
		if ((data.targetEntityTagName.Length == 0) && (data.targetPosition.Length == 0) && (data.targetZone.Length == 0))
		{
			return;
		}

		ObjectiveMarker markerPrefab = Resources.Load<ObjectiveMarker>("ObjectiveMarker");
		ObjectiveMarker newMarker = Instantiate(markerPrefab, Vector3.zero, Quaternion.identity);
		newMarker.data = data;
		newMarker.Init();
		objectiveMarkers.Add(newMarker);
	}

	/// <summary>
	/// Zooms fully out, visits each position with its transit time, then returns to the selected
	/// unit and restores the default zoom, so a selected unit is needed at the end. A transit of 0
	/// or less jumps instead of moving and is not waited for.
	/// </summary>
	IEnumerator CameraShowObjectivesRoutine(List<Vector3> shownPositions, List<float> transitDurations)
	{
		IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().farthestZoom, true, 0.5f);
		yield return new WaitForSeconds(0.5f);

		for (int i = 0; i < shownPositions.Count; i++)
		{
			Vector3 pos = shownPositions[i];

			IsoCameraMovement.GetInstance().SetPosition(pos, transitDurations[i] > 0, transitDurations[i]);
			if (transitDurations[i] > 0)
			{
				yield return new WaitForSeconds(transitDurations[i]);
			}

			// A one-second move to the same point and a one-second wait hold each stop.
			IsoCameraMovement.GetInstance().SetPosition(pos, true, 1);
			yield return new WaitForSeconds(1);
		}

		yield return new WaitForSeconds(1);
		IsoCameraMovement.GetInstance().SetPosition(selectedUnit.transform.position, true, 1);

		yield return new WaitForSeconds(1);
		IsoCameraMovement.GetInstance().SetZoom(IsoCameraMovement.GetInstance().defaultZoom, true, 0.5f);

		yield return null;
	}

	/// <summary>
	/// Resets the show flags of most windows and closes their widgets, popups and ammo pickers. The
	/// PDA, the help image and the radio transmission are left as they are.
	/// </summary>
	public void CloseAllWindows()
	{
		showCharEditor = false;
		ClearDynamicList<PerkListElement>(activePerkList);
		// CloseInventory also clears the inventory state, so it is called only when the inventory
		// was open.
		if (showInventory)
		{
			showInventory = false;
			CloseInventory();
		}

		if (showDialogue)
		{
			CloseDialogue();
		}

		showScore = false;
		showChatInput = false;
		GUIManager.GetInstance().playerDetails_Popup.Close();

		CloseRecruitMasterWindow();

		showInGameMenu = false;
		ingameSettings.gameObject.SetActive(false);

		hand1.CloseAmmoPicker();
		hand2.CloseAmmoPicker();
		carGun.CloseAmmoPicker();

		showSkillItemPicker = false;
		// The picker window is hidden immediately instead of waiting for Update.
		skillItemPickerWindow.gameObject.SetActive(showSkillItemPicker);

		GUIManager.GetInstance().playerPopupMenu.Close();

		campaignDefeatPopup.SetActive(false);
	}

	/// <summary>
	/// Windows that Escape closes through CloseAllWindows; the PDA and dialogue do not count.
	/// </summary>
	public bool HasWindowOpen()
	{
		return showCharEditor || showInventory || scoreWindow.gameObject.activeInHierarchy || ingameSettings.gameObject.activeInHierarchy || showInGameMenu || showRecruitMasterWindow;
	}

	public void ToggleMinimap()
	{
		showMap = !showMap;
	}

	public void ToggleIngameMenu()
	{
		showInGameMenu = !showInGameMenu;

		Input.ResetInputAxes();
	}

	/// <summary>
	/// After confirmation, closes this screen, disconnects, loads the Menu scene, and selects the
	/// campaign selector for solo or campaign games or the lobby otherwise. The game style is read
	/// before Disconnect.
	/// </summary>
	public void ReturnToMenu()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.ReturnToMenuPopUpText"), DialogType.YesNoMessage, delegate (bool ret)
		{
			if (ret)
			{
				Close(GUIManager.GUIScreen.lobby, true);
				GUIManager.GetInstance().CloseDialog();

				GameStyleID prevGameStyleID = GameManager.GetInstance().serverConfig.gameStyle;
				GameManager.Disconnect();

				SceneManager.LoadSceneAsync("Menu");

				// Offline games also disconnect Photon, leave offline mode, and set FrameUI to
				// reconnect.
				if (PhotonNetwork.offlineMode)
				{
					FrameUI.reconnectToPhoton = true;
					PhotonNetwork.Disconnect();
					PhotonNetwork.offlineMode = false;
				}
				GUIManager.GetInstance().SetCurrentScreen((prevGameStyleID == GameStyleID.CampaignMission || prevGameStyleID == GameStyleID.SoloMission)
					                                          ? GUIManager.GUIScreen.campaignSelector
					                                          : GUIManager.GUIScreen.lobby);
			}
		});
	}

	public void ReturnToEditor()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.ReturnToEditorPopUpText"), DialogType.YesNoMessage, delegate (bool ret)
		{
			if (ret)
			{
				GameManager.GetInstance().ReturnToMapEditor();
			}
		});
	}

	/// <summary>
	/// After confirmation, the master client of an online room sends EndMatch to all clients; other
	/// clients do nothing.
	/// </summary>
	public void ReturnToLobby()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.ReturnToRoomPopUpText"), DialogType.YesNoMessage, delegate (bool ret)
		{
			if (ret)
			{
				if (PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode && GameManager.GetInstance() != null)
				{
					//Tell everyone the match has ended
					GameManager.GetInstance().photonView.RPC("EndMatch", PhotonTargets.All);
				}
			}
		});
	}

	/// <summary>
	/// Asks with the host text when this client is master; on confirmation it disconnects, hides
	/// the GUI and the camera, and quits.
	/// </summary>
	public void QuitGame()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText(PhotonNetwork.isMasterClient ? "UI.InGame.HostQuitPopUpTextGame" : "UI.InGame.QuitPopUpTextGame"), DialogType.YesNoMessage, delegate (bool ret)
		{
			if (ret)
			{
				GameManager.Disconnect();

				GUIManager.GetInstance().gameObject.SetActive(false);

				IsoCameraMovement.GetInstance().gameObject.SetActive(false);

				Application.Quit();
			}
		});
	}

	/// <summary>
	/// Explodes every active detonator trap owned by the local player, using the same test
	/// UpdateFireControl uses to show the button.
	/// </summary>
	public void DetonateAll()
	{
		List<Entity> dynamicEntities = new List<Entity>(LOSManager.GetInstance().GetAllEntities()); //copying this over as the LOScast changes this collection mid-iteration
		foreach (Entity en in dynamicEntities)
		{
			if (en is Item item && item.IsTrapActive() && item.itemData.trapProperties.activation == TrapActivation.Detonator && item.IsOwnedBy(PhotonNetwork.player))
			{
				item.TrapExplosion();
			}
		}
	}

	/// <summary>
	/// Scrolls by one element's share, so with 4 units each step moves 0.25, clamped to 0..1.
	/// </summary>
	public void ScrollUnitList(int dir)
	{
		unitScroll.horizontalNormalizedPosition = Mathf.Clamp(unitScroll.horizontalNormalizedPosition + (dir * 1f / activeUnitList.Count), 0, 1);
	}

	/// <summary>
	/// In compare mode a click picks the compared item. Otherwise it selects the item, and a double
	/// or right click also acts on it.
	/// </summary>
	public void OnItemClick(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;
		InventoryListElement clickedElement = pointerEventData.pointerCurrentRaycast.gameObject.GetComponent<InventoryListElement>();

		if (comparing)
		{
			comparedItem = clickedElement.item;
			compareWindow.UpdateUI(comparedItem, itemSelection);
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			infoWindow.scrollView.verticalNormalizedPosition = 1;
			compareWindow.scrollView.verticalNormalizedPosition = 1;
		}
		else
		{
			itemSelection = clickedElement.item;
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			infoWindow.scrollView.verticalNormalizedPosition = 1;
			compareWindow.scrollView.verticalNormalizedPosition = 1;

			// A double left click from the inventory starts trap use mode for traps and build mode
			// for buildables; other items are used on the unit if allowed, or a validation message
			// shows. From a container, it acts as a drop into the inventory.
			if (pointerEventData.button == PointerEventData.InputButton.Left && pointerEventData.clickCount == 2)
			{
				if (clickedElement.dragSource == DragLocation.Inventory)
				{
					if (clickedElement.item.itemData.itemType == ItemType.Trap)
					{
						GUIManager.GetInstance().GetInputHandler().StartSkillUseMode(Skill.Traps, clickedElement.item);
						CloseInventory();
						Input.ResetInputAxes();
					}
					else if (clickedElement.item.itemData.itemType == ItemType.Buildable)
					{
						GUIManager.GetInstance().GetInputHandler().StartBuildMode(clickedElement.item);
						CloseInventory();
						Input.ResetInputAxes();
					}
					else
					{
						ItemUseValidation val = selectedUnit.charInfo.CanUseItem(clickedElement.item.itemData);
						if (val != ItemUseValidation.CanUse)
						{
							GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + val));
						}
						else
						{
							selectedUnit.UseInventoryItem(clickedElement.item.photonView.viewID, selectedUnit.photonView.viewID, Vector3.zero);
						}
					}
				}
				else if (clickedElement.dragSource == DragLocation.Container)
				{
					DropEvent doubleClickDropEvent = new DropEvent();
					doubleClickDropEvent.dragReceiver = DragLocation.Inventory;
					doubleClickDropEvent.dragSource = DragLocation.Container;
					doubleClickDropEvent.droppedItem = clickedElement.item;
					ProcessDrop(doubleClickDropEvent);
				}
			}
			else if (pointerEventData.button == PointerEventData.InputButton.Right && container != null)
			{
				// A right click with a container open moves the item to the other side at once,
				// skipping the amount dialog.
				DropEvent altClickDropEvent = new DropEvent();
				altClickDropEvent.dragSource = clickedElement.dragSource;
				altClickDropEvent.droppedItem = clickedElement.item;
				altClickDropEvent.suppressAmountDialog = true;

				if (clickedElement.dragSource == DragLocation.Inventory)
				{
					altClickDropEvent.dragReceiver = DragLocation.Container;
				}
				else if (clickedElement.dragSource == DragLocation.Container)
				{
					altClickDropEvent.dragReceiver = DragLocation.Inventory;
				}
				ProcessDrop(altClickDropEvent);
			}
		}
	}

	/// <summary>
	/// Starts build mode for a buildable clicked in the deploy widget and closes the inventory.
	/// </summary>
	public void OnDeployItemClick(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;
		BuildWidgetItem clickedElement = pointerEventData.pointerCurrentRaycast.gameObject.GetComponent<BuildWidgetItem>();

		if (clickedElement.item.itemData.itemType == ItemType.Buildable)
		{
			GUIManager.GetInstance().GetInputHandler().StartBuildMode(clickedElement.item);
			CloseInventory();
			Input.ResetInputAxes();
		}
	}


	/// <summary>
	/// Shows the item's details as soon as the button is pressed.
	/// </summary>
	public void OnItemMouseDown(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData)baseEventData;
		InventoryListElement clickedElement = pointerEventData.pointerCurrentRaycast.gameObject.GetComponent<InventoryListElement>();

		SetShownItemInformation(clickedElement.item);
	}

	/// <summary>
	/// In compare mode the item goes to the compare window; otherwise it becomes the selection.
	/// Both views are scrolled to the top.
	/// </summary>
	public void SetShownItemInformation(Item item)
	{
		if (comparing)
		{
			comparedItem = item;
			compareWindow.UpdateUI(comparedItem, itemSelection);
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			infoWindow.scrollView.verticalNormalizedPosition = 1;
			compareWindow.scrollView.verticalNormalizedPosition = 1;
		}
		else
		{
			itemSelection = item;
			infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
			infoWindow.scrollView.verticalNormalizedPosition = 1;
			compareWindow.scrollView.verticalNormalizedPosition = 1;
		}
	}

	/// <summary>
	/// Turning compare off drops the compared item; the buttons and the window follow the flag.
	/// </summary>
	public void ToggleCompare()
	{
		comparing = !comparing;

		if (!comparing)
		{
			comparedItem = null;
		}

		compareStartButton.gameObject.SetActive(!comparing);
		compareStopButton.gameObject.SetActive(comparing);

		infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
		compareWindow.gameObject.SetActive(comparing);

		infoWindow.scrollView.verticalNormalizedPosition = 1;
		compareWindow.scrollView.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Loots everything from the open container through the selected unit.
	/// </summary>
	public void LootAll()
	{
		selectedUnit.LootAll(container.photonView.viewID);
	}

	/// <summary>
	/// Handles a finished drag by its receiver. A slot receiver equips from the inventory or a
	/// container, or swaps hands; Inventory takes from a container or unequips; Container and unit
	/// list buttons receive items or unequipped slots; Floor drops. The recruit master window also
	/// gets the event when it is open.
	/// </summary>
	public override void ProcessDrop(DropEvent dropEvent)
	{
		if (showRecruitMasterWindow)
		{
			recruitMasterWindow.ProcessDrop(dropEvent);
		}

		// A receiver that maps to no slot skips the equip branch.
		InventorySlot dropSlot = Utilities.DragSourceToInvSlot(dropEvent.dragReceiver);
		if (dropSlot != InventorySlot.None)
		{
			if (dropEvent.dragSource == DragLocation.Inventory)
			{
				// Only armor goes into the armor slot and only weapons into the hand slots, and
				// the item must also pass the character's use check.
				if (dropSlot == InventorySlot.Armor && (dropEvent.droppedItem == null || ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Armor))
				{
					return;
				}

				if ((dropSlot == InventorySlot.Hand1 || dropSlot == InventorySlot.Hand2) && dropEvent.droppedItem != null && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Weapon)
				{
					return;
				}

				ItemUseValidation val = selectedUnit.charInfo.CanUseItem(((Item) dropEvent.droppedItem).itemData);
				if (val != ItemUseValidation.CanUse)
				{
					GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + val));
					return;
				}

				selectedUnit.EquipItem((int) dropSlot, ((Item) dropEvent.droppedItem).photonView.viewID, inventory.photonView.viewID);
			}
			else if (dropEvent.dragSource == DragLocation.Container)
			{
				if (dropSlot == InventorySlot.Armor && (dropEvent.droppedItem == null || ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Armor))
				{
					return;
				}

				if ((dropSlot == InventorySlot.Hand1 || dropSlot == InventorySlot.Hand2) && dropEvent.droppedItem != null && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Weapon)
				{
					return;
				}

				int transferItemID = ((Item) dropEvent.droppedItem).photonView.viewID;
				ItemUseValidation val = selectedUnit.charInfo.CanUseItem(((Item) dropEvent.droppedItem).itemData);
				if (val != ItemUseValidation.CanUse)
				{
					GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + val));
					return;
				}

				selectedUnit.EquipItem((int) dropSlot, transferItemID, container.photonView.viewID);
			}
			else if ((dropEvent.dragSource == DragLocation.Hand1Slot && dropSlot == InventorySlot.Hand2) || (dropEvent.dragSource == DragLocation.Hand2Slot && dropSlot == InventorySlot.Hand1))
			{
				// Dragging between hands re-equips the item in the other hand from the unit's own
				// inventory.
				selectedUnit.EquipItem((int) dropSlot, ((Item) dropEvent.droppedItem).photonView.viewID, inventory.photonView.viewID);
			}
		}

		if (dropEvent.dragReceiver == DragLocation.Inventory)
		{
			if (dropEvent.dragSource == DragLocation.Container)
			{
				// Stacks above 1 open the amount dialog unless it is suppressed. The callback
				// keeps the unit and container ID captured now, so a later change of selection
				// does not redirect it.
				if (!dropEvent.suppressAmountDialog && ((Item) dropEvent.droppedItem).GetAmount() > 1)
				{
					UnitController tmpUnit = selectedUnit;
					int containerID = container.photonView.viewID;

					// For traders the dialog weight is the sell percent divided by 100, so 150
					// gives 1.5; otherwise it is 1.
					float stackWeight = 1.0f;
					if (container.isTrader)
					{
						stackWeight = container.sellPricePercent / 100.0f;
					}

					amountDialog.Open((Item) dropEvent.droppedItem, ((Item) dropEvent.droppedItem).GetAmount(), stackWeight, (amt) => { tmpUnit.TransferItem(((Item) dropEvent.droppedItem).photonView.viewID, containerID, true, amt); });
				}
				else
				{
					selectedUnit.TransferItem(((Item) dropEvent.droppedItem).photonView.viewID, container.photonView.viewID, true, ((Item) dropEvent.droppedItem).GetAmount());
				}
			}
			else
			{
				// Dropping an equipped slot on the inventory unequips it by equipping item ID 0.
				if (dropEvent.dragSource == DragLocation.Hand1Slot)
				{
					selectedUnit.EquipItem((int) InventorySlot.Hand1, 0, inventory.photonView.viewID);
				}

				if (dropEvent.dragSource == DragLocation.Hand2Slot)
				{
					selectedUnit.EquipItem((int) InventorySlot.Hand2, 0, inventory.photonView.viewID);
				}

				if (dropEvent.dragSource == DragLocation.ArmorSlot)
				{
					selectedUnit.EquipItem((int) InventorySlot.Armor, 0, inventory.photonView.viewID);
				}
			}
		}

		if (dropEvent.dragReceiver == DragLocation.Container || dropEvent.dragReceiver == DragLocation.InGameUnitListButton)
		{
			Inventory targetInventory = container;
			if (dropEvent.dragReceiver == DragLocation.InGameUnitListButton)
			{
				// A unit list button sends to that unit's inventory; dropExtraInfo must hold the
				// UnitController.
				targetInventory = ((UnitController) dropEvent.dropExtraInfo).inventory;
			}

			if (dropEvent.dragSource == DragLocation.Inventory)
			{
				if (!dropEvent.suppressAmountDialog && ((Item) dropEvent.droppedItem).GetAmount() > 1)
				{
					UnitController tmpUnit = selectedUnit;
					int containerID = targetInventory.photonView.viewID;
					float stackWeight = 1.0f;

					if (targetInventory.isTrader)
					{
						// Trader receivers use the buy percent instead.
						stackWeight = targetInventory.buyPricePercent / 100.0f;
					}

					amountDialog.Open((Item) dropEvent.droppedItem, ((Item) dropEvent.droppedItem).GetAmount(), stackWeight, (amt) => { tmpUnit.TransferItem(((Item) dropEvent.droppedItem).photonView.viewID, containerID, false, amt); });
				}
				else
				{
					selectedUnit.TransferItem(((Item) dropEvent.droppedItem).photonView.viewID, targetInventory.photonView.viewID, false, ((Item) dropEvent.droppedItem).GetAmount());
				}
			}

			if (dropEvent.dragSource == DragLocation.Hand1Slot)
			{
				selectedUnit.EquipItem((int) InventorySlot.Hand1, 0, targetInventory.photonView.viewID);
			}

			if (dropEvent.dragSource == DragLocation.Hand2Slot)
			{
				selectedUnit.EquipItem((int) InventorySlot.Hand2, 0, targetInventory.photonView.viewID);
			}

			if (dropEvent.dragSource == DragLocation.ArmorSlot)
			{
				selectedUnit.EquipItem((int) InventorySlot.Armor, 0, targetInventory.photonView.viewID);
			}
		}

		// Floor drops respect the tutorial block and use the amount dialog for stacks.
		if (dropEvent.dragReceiver == DragLocation.Floor)
		{
			if (Tutorial.blockDropItem)
			{
				Tutorial.CantDoThat();
				return;
			}

			if (!dropEvent.suppressAmountDialog && ((Item) dropEvent.droppedItem).GetAmount() > 1)
			{
				UnitController tmpUnit = selectedUnit;
				amountDialog.Open((Item) dropEvent.droppedItem, ((Item) dropEvent.droppedItem).GetAmount(), 1, (amt) => { tmpUnit.DropFromInventory(((Item) dropEvent.droppedItem).photonView.viewID, amt); });
			}
			else
			{
				selectedUnit.DropFromInventory(((Item) dropEvent.droppedItem).photonView.viewID, ((Item) dropEvent.droppedItem).GetAmount());
			}
		}
	}

	/// <summary>
	/// Toggles the selected unit's car gun unless the tutorial blocks it.
	/// </summary>
	public void ToggleCarGun()
	{
		if (Tutorial.blockCarGun)
		{
			Tutorial.CantDoThat();
			return;
		}

		selectedUnit.ToggleCarGun();
	}

	/// <summary>
	/// Makes every selected unit leave its vehicle unless the tutorial blocks it.
	/// </summary>
	public void ExitCar()
	{
		if (Tutorial.blockExitCar)
		{
			Tutorial.CantDoThat();
			return;
		}

		foreach (UnitController u in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			u.ExitVehicle();
		}
		Input.ResetInputAxes();
	}

	/// <summary>
	/// An index past the last seat is clamped to the last seat, and no request is sent for the
	/// unit's own seat.
	/// </summary>
	public void RequestSeatSwap(int seatIndex)
	{
		if (Tutorial.blockSeatSwap)
		{
			Tutorial.CantDoThat();
			return;
		}

		if (seatIndex >= selectedUnit.currentVehicle.vehicleData.seats.Count)
		{
			seatIndex = selectedUnit.currentVehicle.vehicleData.seats.Count - 1;
		}

		Seat seat = selectedUnit.currentVehicle.vehicleData.seats[seatIndex];
		if (seat.passenger != selectedUnit)
		{
			GameManager.GetInstance().SendSeatSwapRequests(selectedUnit.currentVehicle.photonView.viewID, seatIndex, selectedUnit.currentSeat);
		}
	}

	/// <summary>
	/// Clones the template under its parent and shows the parent as well, since it may be hidden.
	/// </summary>
	public void AddSeatSwapRequest(bool sentByMe, SeatSwapRequest request)
	{
		GameObject g = Instantiate(seatSwapPrefab.gameObject, seatSwapPrefab.transform.parent, true);
		SeatSwapWidget ssw = g.GetComponent<SeatSwapWidget>();
		g.SetActive(true);
		seatSwapPrefab.transform.parent.gameObject.SetActive(true);
		ssw.request = request;
		ssw.sentByMe = sentByMe;
		ssw.startTime = Time.time;
		ssw.UpdateUI();
	}

	/// <summary>
	/// Accepts through GameManager, then removes the widget.
	/// </summary>
	public void AcceptSeatSwapRequest(SeatSwapWidget widget)
	{
		GameManager.GetInstance().AcceptSeatSwapRequest(widget.request.vehicle.photonView.viewID, widget.request.targetSeatIndex, widget.request.sourceSeatIndex);

		Destroy(widget.gameObject);
		Input.ResetInputAxes();
	}

	/// <summary>
	/// The rejection RPC goes only to the owner of the unit in the request's source seat.
	/// </summary>
	public void DeclineSeatSwapRequest(SeatSwapWidget widget)
	{
		GameManager.GetInstance().photonView.RPC("RejectSeatSwapRequest", GameManager.GetInstance().FindPlayerInfo(widget.request.vehicle.vehicleData.seats[widget.request.sourceSeatIndex].passenger.ownerPlayerID).photonPlayer, widget.request.vehicle.photonView.viewID, widget.request.targetSeatIndex, widget.request.sourceSeatIndex);

		Destroy(widget.gameObject);
		Input.ResetInputAxes();
	}

	/// <summary>
	/// Marks the first matching request sent by this client as denied.
	/// </summary>
	public void RejectedSeatSwapRequest(SeatSwapRequest request)
	{
		SeatSwapWidget[] existingSwapWidgets = seatSwapPrefab.transform.parent.gameObject.GetComponentsInChildren<SeatSwapWidget>();

		foreach (SeatSwapWidget cb in existingSwapWidgets)
		{
			if (cb.sentByMe && cb.request.Equals(request))
			{
				cb.denied = true;
				break;
			}
		}
	}

	/// <summary>
	/// Sets the aim target on the selected unit and reports it as a system event with the mask
	/// name. It needs an active weapon and a passing tutorial check.
	/// </summary>
	public void SetAimTarget(Limb mask)
	{
		if (Tutorial.blockAim)
		{
			Tutorial.CantDoThat();
			return;
		}

		if (selectedUnit.activeWeaponController != null)
		{
			selectedUnit.SwitchAimTarget((int)mask);
			GameManager.GetInstance().ReceiveSystemEvent(selectedUnit.photonView.viewID, (byte)SystemEvent.AimTargetSet, mask.ToString());
		}
	}

	/// <summary>
	/// Applies the threshold to every selected unit.
	/// </summary>
	public void SetHitChanceThreshold(int threshold)
	{
		foreach (UnitController u in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			u.SetHitChanceThreshold(threshold);
		}
	}

	/// <summary>
	/// Sends the behavior only to units not already using it, unless the tutorial blocks behavior
	/// changes.
	/// </summary>
	public void SetBehavior(int behavior)
	{
		if (Tutorial.blockBehaviorChange)
		{
			Tutorial.CantDoThat();
			return;
		}

		Behavior newBehavior = (Behavior)behavior;
		foreach (UnitController u in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			if (u.currentBehavior != newBehavior)
			{
				u.SetBehavior((int)newBehavior);
			}
		}
	}

	/// <summary>
	/// Adds delta directly to the minimap's zoom.
	/// </summary>
	public void SetMinimapZoom(int delta)
	{
		minimap.currentZoom += delta;
	}

	/// <summary>
	/// Records the item as last used for the picker's skill, then uses it on the selected unit or
	/// starts use mode with it. For Repair, the skill that gets used becomes the item's required
	/// skill.
	/// </summary>
	public void SkillItemPickerClicked(InventoryListElement element)
	{
		Item item = element.item;
		showSkillItemPicker = false;

		switch (skillItemPickerSkill)
		{
			case Skill.Traps:
				selectedUnit.lastUsedTrapItem = item;
				break;
			case Skill.ThrownWeapons:
				selectedUnit.lastUsedThrownItem = item;
				break;
			case Skill.Medicine:
				selectedUnit.lastUsedMedicineItem = item;
				break;
			case Skill.Repair:
				skillItemPickerSkill = item.itemData.skillItemProperties.requiredSkill;
				selectedUnit.lastUsedRepairItem = item;
				break;
			case Skill.Lockpick:
				selectedUnit.lastUsedLockpickItem = item;
				break;
		}

		if (autoUseItemOnSelf)
		{
			selectedUnit.UseSkill((int)skillItemPickerSkill, item.photonView.viewID, selectedUnit.photonView.viewID, Vector3.zero);
		}
		else
		{
			GUIManager.GetInstance().GetInputHandler().StartSkillUseMode(skillItemPickerSkill, item);
		}

		Input.ResetInputAxes();
	}

	/// <summary>
	/// Highlights a living unit once: owned units blue, enemies red, friendlies green, others
	/// white, checked in that order.
	/// </summary>
	public void HighlighUnit(UnitController highlightedUnit)
	{
		if (!highlightedUnits.Contains(highlightedUnit) && highlightedUnit.IsAlive())
		{
			highlightedUnits.Add(highlightedUnit);

			Color c;
			if (highlightedUnit.IsOwnedBy(PhotonNetwork.player))
			{
				c = selectionBlue;
			}
			else if (GameManager.GetInstance().IsEnemy(PhotonNetwork.player, highlightedUnit))
			{
				c = brightRed;
			}
			else if (GameManager.GetInstance().IsFriendly(PhotonNetwork.player, highlightedUnit))
			{
				c = brightGreen;
			}
			else
			{
				c = Color.white;
			}

			highlightedUnit.SetHightlight(c);
		}
	}

	/// <summary>
	/// Removes only highlights added by HighlighUnit.
	/// </summary>
	public void RemoveHighlight(UnitController highlightedUnit)
	{
		if (highlightedUnits.Contains(highlightedUnit))
		{
			highlightedUnits.Remove(highlightedUnit);
			highlightedUnit.SetHightlight(null);
		}
	}

	/// <summary>
	/// Shows the settings and reloads their values.
	/// </summary>
	public void OpenSettings()
	{
		ingameSettings.gameObject.SetActive(true);
		ingameSettings.LoadSettings();
		ingameSettings.Reset();
	}

	public void CloseSettings()
	{
		ingameSettings.gameObject.SetActive(false);
		Input.ResetInputAxes();
	}

	/// <summary>
	/// Asks for confirmation with the player's name filled into the text, then kicks by player ID.
	/// </summary>
	public void KickPlayer(PlayerStatusListElement player)
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.ConfirmPlayerKick").Replace("{PLAYERNAME}", player.data.Name), DialogType.YesNoMessage, delegate (bool res)
		{
			if (res)
			{
				GameManager.GetInstance().KickPlayer(player.data.playerID);
			}
		});
	}

	/// <summary>
	/// Cycles each unit's threshold through 1, 33, 66 and 95 and wraps in both directions: +1 from
	/// 95 gives 1, and -1 from 1 gives 95. A value not in the list counts as index 0. Every
	/// selected unit needs an active weapon.
	/// </summary>
	public void RollThreshold(int dir)
	{
		if (Tutorial.blockBehaviorChange)
		{
			Tutorial.CantDoThat();
			return;
		}

		int[] thresholds = new int[] { 1, 33, 66, 95 };
		foreach (UnitController u in GUIManager.GetInstance().GetInputHandler().GetSelectedUnits())
		{
			int index = System.Array.IndexOf(thresholds, u.activeWeaponController.hitChanceThreshold);
			if (index == -1) index = 0;

			index += (int) Mathf.Sign(dir);
			if (index < 0)
			{
				index = thresholds.Length - 1;
			}

			if (index >= thresholds.Length)
			{
				index = 0;
			}

			u.SetHitChanceThreshold(thresholds[index]);
		}
	}

	/// <summary>
	/// The zoom changes by minus twice the integer scroll delta, so scrolling up by 1 lowers
	/// currentZoom by 2.
	/// </summary>
	public void OnMinimapScroll(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;
		minimap.currentZoom -= (int) pointerEventData.scrollDelta.y * 2;
	}

	/// <summary>
	/// Forwards a dropped weapon to the hand widget for that slot.
	/// </summary>
	public void WeaponDropped(InventorySlot slot)
	{
		if (slot == InventorySlot.Hand1)
		{
			hand1.WeaponDropped();
		}

		if (slot == InventorySlot.Hand2)
		{
			hand2.WeaponDropped();
		}
	}

	/// <summary>
	/// Renders the entity into a 140x96 texture using a clone of the main camera, pitched 45
	/// degrees, turned with the main camera's parent and placed 15 units back from the target. The
	/// finally block releases the render texture and destroys the clone even if rendering throws.
	/// </summary>
	Texture CreateContainerEntitySnapshot(Entity entity)
	{
		Camera showCam = Instantiate(Camera.main.gameObject).GetComponent<Camera>();

		try
		{
			// The clone is untagged so Camera.main keeps finding the original main camera.
			showCam.gameObject.tag = "Untagged";
			showCam.gameObject.name = "ContainerEntitySnapshot";

			showCam.transform.rotation = Quaternion.Euler(45, Camera.main.transform.parent.rotation.eulerAngles.y, 0);

			Vector3 posModifier = entity.transform.position;
			// Units are framed at their torso bone when they have one.
			if (entity is UnitController)
			{
				Transform torso = ((UnitController)entity).GetLimbBone(Limb.torso);
				if (torso != null)
				{
					posModifier = torso.position;
				}
			}

			showCam.transform.position = posModifier - showCam.transform.forward * 15;


			// The entity is highlighted only while it is rendered, and the highlight is cleared
			// before returning.
			if (entity is VisibleEntity)
			{
				((entity as VisibleEntity)).SetHightlight(Color.yellow);
			}

			showCam.targetTexture = RenderTexture.GetTemporary(140, 96, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear, 1);
			showCam.Render();

			// Copies the render texture into a Texture2D before the finally block releases it.
			Texture2D tex = Utilities.MakeRenderTextureSnapshot(showCam.targetTexture);
			if (entity is VisibleEntity)
			{
				(entity as VisibleEntity).SetHightlight(null);
			}

			return tex;
		}
		finally
		{
			if (showCam.targetTexture != null)
			{
				RenderTexture.ReleaseTemporary(showCam.targetTexture);
				showCam.targetTexture = null;
			}
				
			showCam.gameObject.SetActive(false);
			Destroy(showCam.gameObject);
		}
	}

	/// <summary>
	/// These tutorial buttons forward to the scene's Tutorial.
	/// </summary>
	public void NextTutorialChapter()
	{
		FindObjectOfType<Tutorial>().SetNextChapter();
	}

	public void PreviousTutorialChapter()
	{
		FindObjectOfType<Tutorial>().SetPreviousChapter();
	}

	public void TutorialOKPressed()
	{
		FindObjectOfType<Tutorial>().onOKPressed();
	}

	/// <summary>
	/// Asks the master client to move the local player into the team of the clicked score panel.
	/// </summary>
	public void JoinTeam(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;
		ScoreListTeamElement clickedElement = pointerEventData.pointerCurrentRaycast.gameObject.GetComponentInParent<ScoreListTeamElement>();
		TeamData td = clickedElement.data;

		GameManager.GetInstance().photonView.RPC("SwitchPlayersTeamMidGame", PhotonTargets.MasterClient, GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).playerID, td.teamIndex, false);
	}

	/// <summary>
	/// A double click centers the camera on the selected unit.
	/// </summary>
	public void PortraitClicked(BaseEventData baseEventData)
	{
		PointerEventData pointerEventData = (PointerEventData) baseEventData;

		if (pointerEventData.clickCount == 2)
		{
			if (selectedUnit != null)
			{
				IsoCameraMovement.GetInstance().SetPosition(selectedUnit.transform.position, false, 0.5f);
			}
		}
	}

	/// <summary>
	/// Switches to the squad picker; Close records this for the change message.
	/// </summary>
	public void ChangeCharacter()
	{
		GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.squadPicker);
	}

	/// <summary>
	/// Stat points can only go above the spent points in originalcharData; lower values snap back.
	/// With 3 originally spent, asking for 2 keeps 3 and asking for 5 sets 5.
	/// </summary>
	public void SetStatValue(StatID stat, int value)
	{
		if (originalcharData.spentStatPoints.GetStatValue(stat) < value)
		{
			editedcharData.spentStatPoints.SetStatValue(stat, value);
			editedcharData.CalculateCurrentProperties();
		}
		else
		{
			editedcharData.spentStatPoints.SetStatValue(stat, originalcharData.spentStatPoints.GetStatValue(stat));
			editedcharData.CalculateCurrentProperties();
		}
	}

	/// <summary>
	/// Stores the preview cost and recalculates; UpdateCharEditor displays it.
	/// </summary>
	public void SetTempCostValue(int tempCost)
	{
		tempPointCost = tempCost;
		editedcharData.CalculateCurrentProperties();
	}

	/// <summary>
	/// Only perks and vices added in this session can be removed. A new vice is refused at the vice
	/// limit, while perks have no limit here.
	/// </summary>
	public void TogglePerk(PerkListElement element)
	{
		bool orgHas = originalcharData.HasPerk(element.perkID);
		bool editHas = editedcharData.HasPerk(element.perkID);
		bool isVice = Perks.IsVice(element.perkID);

		if (editHas)
		{
			if (!orgHas)
			{
				if (isVice)
				{
					editedcharData.RemoveVice(element.perkID);
				}
				else
				{
					editedcharData.RemovePerk(element.perkID);
				}
			}
		}
		else
		{
			if (isVice && editedcharData.GetViceCount() < AssetDB.GetInstance().balanceData.maxViceLimit)
			{
				editedcharData.GainVice(element.perkID);
			}
			else if (!isVice)
			{
				editedcharData.GainPerk(element.perkID);
			}
		}

		editedcharData.CalculateCurrentProperties();
	}

	/// <summary>
	/// Saves only when remaining points are not negative. The master client sends the edited data
	/// directly; other clients send it serialized and also update the local charInfo. Units with
	/// charGMIndex -1 are not sent. The editor closes afterwards.
	/// </summary>
	public void SaveEditedCharacter()
	{
		int newCost = editedcharData.gainedExperience - (editedcharData.pointCost_stats + tempPointCost);
		if (newCost < 0)
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.PointCost.InvalidCostPopup"), DialogType.OkMessage);
		}
		else
		{
			if (selectedUnit.charGMIndex != -1)
			{
				PlayerInfo myInfo = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
				if (PhotonNetwork.isMasterClient)
				{
					GameManager.GetInstance().UpdateCharacterInfo(myInfo.playerID, selectedUnit.charGMIndex, editedcharData);
				}
				else
				{
					byte[] cci = Utilities.Serialize<CharacterData>(editedcharData);
					GameManager.GetInstance().UpdateCharacterInfo(myInfo.playerID, selectedUnit.charGMIndex, cci);

					selectedUnit.charInfo.UpdateCharData(editedcharData);
				}
			}

			ToggleCharEditor();
		}
	}

	/// <summary>
	/// Renders the map from an orthographic camera at the origin into an 870x630 texture. The range
	/// is the map diagonal, so 300 by 400 gives 500; the clip planes then span -500..500 and the
	/// size is 500*3/4/2 = 187.5.
	/// </summary>
	public void CapturePDAMapImage()
	{
		Debug.Log("CapturePDAMapImage");
		float width = GameManager.GetInstance().GetCurrentMapData().SizeX;
		float height = GameManager.GetInstance().GetCurrentMapData().SizeZ;
		float maxRange = Mathf.Sqrt(width * width + height * height);

		pdaMapCam.transform.position = Vector3.zero;
		pdaMapCam.nearClipPlane = -maxRange;
		pdaMapCam.farClipPlane = maxRange;
		pdaMapCam.orthographicSize = maxRange * 3 / 4 / 2;

		pdaMapTex = Utilities.TakeSnapshot(pdaMapCam, 870, 630, RenderTextureReadWrite.Linear);
	}

	/// <summary>
	/// Opens the PDA on its default map page or closes it.
	/// </summary>
	public void TogglePDA()
	{
		if (showPda)
		{
			ClosePDA();
		}
		else
		{
			OpenPDA();
		}
	}

	/// <summary>
	/// Opens the PDA on a page, by default 1 (the map), and pauses the game. Without briefing text,
	/// page 0 falls back to the map. Each page fills its content when opened.
	/// </summary>
	public void OpenPDA(int pageIndex = 1)
	{
		showPda = true;

		pdaPageIndex = pageIndex;

		// The briefing tab is shown only when briefing text exists.
		bool hasBriefingPage = GameManager.GetInstance().currentMapData.briefingText.Trim().Length > 0;

		if (!hasBriefingPage)
		{
			if (pageIndex == 0)
			{
				pageIndex = 1;
			}
		}
		pdaBriefingButton.gameObject.SetActive(hasBriefingPage);
		briefingPage.SetActive(pageIndex == 0);
		mapPage.SetActive(pageIndex == 1);
		dialogueHistoryPage.SetActive(pageIndex == 2);
		tasksPage.SetActive(pageIndex == 3);

		if (pageIndex == 0)
		{
			pdaPortraitCam.enabled = pageIndex == 0;

			if (GameManager.GetInstance().currentMapData.brieferPersonFace.Trim().Length > 0)
			{
				// The briefer's face is read by file name from the face data folder into a new
				// texture.
				Texture2D faceTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
				faceTexture.LoadImage(File.ReadAllBytes(FaceCache.FACEDATAFOLDER + GameManager.GetInstance().currentMapData.brieferPersonFace));

				commanderPortrait.material.mainTexture = faceTexture;
			}
			else
			{
				commanderPortrait.material.mainTexture = null;
			}

			commanderName.text = GameManager.GetInstance().currentMapData.brieferPersonName;
			briefingText.text = GameManager.GetInstance().currentMapData.briefingText;
			locationNameText.text = GameManager.GetInstance().currentMapData.name;

			// Campaign maps take the name, text and location from campaign texts, with the map
			// values as fallback.
			if (GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
			{
				commanderName.text = Texts.GetCampaignText(GameManager.GetInstance().currentMapData.name + ".Briefing_Name", GameManager.GetInstance().currentMapData.brieferPersonName);
				briefingText.text = Texts.GetCampaignText(GameManager.GetInstance().currentMapData.name + ".Briefing_Text", GameManager.GetInstance().currentMapData.briefingText);
				locationNameText.text = Texts.GetCampaignText("Locations." + GameManager.GetInstance().currentMapData.name, GameManager.GetInstance().currentLocation.locationName);
			}
		}
		else if (pageIndex == 1)
		{
			pdaMapImage.texture = pdaMapTex;

			// The insertion marker uses the first available spawn point, so at least one must
			// exist; it uses the same mapping as the player marker.
			SpawnPoint sp = GameManager.GetInstance().FindAvailableSpawnPoints(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player))[0];
			Vector3 ipCamPoint = pdaMapCam.WorldToViewportPoint(sp.transform.position);
			Vector2 ipViewPos = new Vector2(ipCamPoint.x * pdaMapTex.width, (1 - ipCamPoint.y) * pdaMapTex.height);
			ipViewPos.y = -ipViewPos.y;
			pdaInsertionPointMarker.anchoredPosition = ipViewPos;

			if (selectedUnit != null)
			{
				Vector3 camPoint = pdaMapCam.WorldToViewportPoint(selectedUnit.transform.position);
				Vector2 viewPos = new Vector2(camPoint.x * pdaMapTex.width, (1 - camPoint.y) * pdaMapTex.height);
				viewPos.y = -viewPos.y;
				pdaPlayerMarker.anchoredPosition = viewPos;
			}
		}
		else if(pageIndex == 2)
		{
			if (GameManager.GetInstance().dialogueHistory.Trim().Length > 0)
			{
				dialogueHistoryText.text = GameManager.GetInstance().dialogueHistory;
			}
			else
			{
				dialogueHistoryText.text = Texts.GetText("UI.InGame.PDA.NoDialogueHistory");
			}
			// Scrolled to the bottom, where the newest lines are.
			dialogueHistoryScroll.verticalNormalizedPosition = 0;
		}
		else if (pageIndex == 3)
		{
			// Tasks are sorted whenever the tasks page opens.
			GameManager.GetInstance().currentGlobalObjectives.Sort(new ObjectiveComparer());
		}

		Time.timeScale = 0;
	}

	/// <summary>
	/// Closes the PDA, stops the portrait camera, and resumes at time scale 1.
	/// </summary>
	public void ClosePDA()
	{
		showPda = false;
		pdaPortraitCam.enabled = false;

		Input.ResetInputAxes();

		Time.timeScale = 1;
	}

	/// <summary>
	/// Opens a dialogue only when the target has one. It captures the local units, starts the given
	/// or greeting topic, sets the portraits, focuses the camera on the target, and pauses input
	/// and time.
	/// </summary>
	public void OpenDialogue(Entity target, string startTopicID = "")
	{
		if (target.GetDialogue() != null)
		{
			showDialogue = true;
			dialogueTarget = target;

			playerUnits.Clear();
			playerUnits.AddRange(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units);

			currentDialogue = target.GetDialogue();
			currentDialogue.RefreshActiveTopics(playerUnits);
			localDialogueHistory = string.Empty;
			
			// An empty start topic uses the greeting, and an empty greeting starts no topic.
			if(startTopicID.Length == 0)
			{
				startTopicID = currentDialogue.greetingTopicID;
			}

			if (startTopicID.Length > 0)
			{
				DiscussTopic(startTopicID);
			}

			// Needs at least one local unit, since the first one is the player's face.
			portraitLeft.texture = GUIManager.GetInstance().GetFaceCache().GetCachedCharacterFace(playerUnits[0].charInfo, true);
			portraitNameLeft.text = playerUnits[0].GetDisplayName();
			if (target is UnitController)
			{
				portraitRight.texture = GUIManager.GetInstance().GetFaceCache().GetCachedCharacterFace(((UnitController)target).charInfo, true);
			}
			else
			{
				portraitRight.texture = GUIManager.GetInstance().GetFaceCache().missingFace;
			}
			portraitNameRight.text = target.GetDisplayName();

			InputHandler.ignoreInput = true;
			GUIManager.GetInstance().GetInputHandler().ClearHighlights();
			IsoCameraMovement.GetInstance().SetPosition(target.transform.position, false, 0.5f);

			// Zoom 40 and a fixed yaw of 135 degrees frame the conversation.
			IsoCameraMovement.GetInstance().SetZoom(40, true, 0.5f);
			IsoCameraMovement.GetInstance().SetRotation(Quaternion.Euler(0, 135, 0), false, 0.5f);

			Cursor.lockState = CursorLockMode.None;
			GUIManager.GetInstance().SetCursor(GameCursor.Normal);

			// Requests a visibility update for the first unit on the next frame.
			LOSManager.GetInstance().ForceRevalNextFrame(playerUnits[0].photonView.viewID);

			Time.timeScale = 0;
		}
	}

	public void DiscussTopic(string topicID)
	{
		StartCoroutine(DiscussTopicRoutine(topicID));
	}

	/// <summary>
	/// Plays one topic: interrupts any writeout, moves the topic out of the active list, consumes
	/// items, adds and removes topics at its place, writes each take, runs its responses, re-adds
	/// it if repeatable, and notifies the script engine.
	/// </summary>
	IEnumerator DiscussTopicRoutine(string topicID)
	{
		// Two frames with interruptTopic set let a running writeout finish at once.
		interruptTopic = true;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		interruptTopic = false;
		dialogueScroll.verticalNormalizedPosition = 0;
            
		DialogueTopic currentTopic = currentDialogue.FindTopicByID(topicID);
		int topicIndex = currentDialogue.activeTopics.IndexOf(currentTopic);
		currentDialogue.activeTopics.Remove(currentTopic);
		// Non-repeatable topics are recorded as discussed.
		if(!currentTopic.repeatable)
		{
			currentDialogue.discussedTopics.Add(currentTopic);
		}

		Entity target = dialogueTarget;

		//REMOVE ITEMS THAT ARE CONSUMED
		if(currentTopic.inclusionItemRefs.Count > 0 && currentTopic.removeitems)
		{
			// Each referenced item is removed from the first unit's inventory by asset ID and
			// amount.
			for (int i = 0; i < currentTopic.inclusionItemRefs.Count; i++)
			{
				ItemRef r = currentTopic.inclusionItemRefs[i];
				playerUnits[0].inventory.Remove(playerUnits[0].inventory.FindItemByAssetID(r.itemID), (int)r.amount);
			}
		}

		//WE START TO MOVE THE TOPICS BECAUSE OF THIS TOPIC
		ScriptEvetData eventData = new ScriptEvetData();
		// Event data is built here, before the takes, so targerEntity is the dialogue target even
		// if a take reassigns the local target.
		eventData.eventType = ScriptEventType.DialogOccuredEvent;
		eventData.dialogueID = currentDialogue.dialogueID;
		eventData.topicID = currentTopic.topicID;
		eventData.sourceEntity = playerUnits[0];
		eventData.targerEntity = target;

		for (int i = 0; i < currentTopic.addedTopicIDs.Count; i++)
		{
			// Added topics take the removed topic's place in order, so a topic at index 2 that
			// adds two puts them at 2 and 3.
			currentDialogue.activeTopics.Insert(topicIndex + i, currentDialogue.FindTopicByID(currentTopic.addedTopicIDs[i]));
		}

		for (int i = 0; i < currentTopic.removedTopicIDs.Count; i++)
		{
			currentDialogue.activeTopics.Remove(currentDialogue.FindTopicByID(currentTopic.removedTopicIDs[i]));
		}

		//START TEXT WRITEOUT
		for (int i = 0; i < currentTopic.takes.Count; i++)
		{
			string headerColor = string.Empty;
			string bodydColor = string.Empty;
			string talkerName = string.Empty;

			// Player takes use the first unit's name and NPC takes the dialogue target's; any
			// other take target is found by tag, and an unknown tag gives an empty speaker.
			if (currentTopic.takeTargets[i] == DialogueTakeType.Player.ToString())
			{
				talkerName = playerUnits[0].GetDisplayName();
				headerColor = "d1ff9b";
				bodydColor = "a0ffec";
			}
			else if (currentTopic.takeTargets[i] == DialogueTakeType.NPC.ToString())
			{
				talkerName = dialogueTarget.GetDisplayName();
				headerColor = "d1ff9b";
				bodydColor = "a1b58a";
			}
			else
			{
				target = ScriptEngine.GetInstance().FindFirstEntityWithTagName(currentTopic.takeTargets[i]);

				if (target != null)
				{
					talkerName = target.GetDisplayName();
					headerColor = "d1ff9b";
					bodydColor = "a1b58a";
				}
			}

			// Each take waits for its writeout to finish before the next starts.
			yield return StartCoroutine(AddDialogueTextGradually(talkerName + ":", currentTopic.GetTakeText(i), headerColor, bodydColor));
		}

		//END TEXT WRITEOUT

		ScriptEvent.ExecuteResponses(eventData, currentTopic.responses);

		// A repeatable topic goes back to the end of the list while it is still active.
		if(currentTopic.repeatable && currentDialogue.IsTopicActive(currentTopic, playerUnits))
		{
			currentDialogue.activeTopics.Add(currentTopic);
		}

		// The script engine is told only if the dialogue is still open.
		if(!showDialogue)
			yield break;

		ScriptEngine.GetInstance().OnDialogueOccured(currentDialogue.dialogueID, currentTopic.topicID, playerUnits[0], dialogueTarget);
	}

	/// <summary>
	/// Appends the header and body to the transcript, revealing about 300 characters per unscaled
	/// second so it runs while paused; a 600-character body takes about 2 s. interruptTopic
	/// completes it at once.
	/// </summary>
	IEnumerator AddDialogueTextGradually(string header, string body, string headerHexColor, string bodyHexColor)
	{
		localDialogueHistory += "\n<color=#" + headerHexColor + ">" + header + "</color>\n" + "<color=#" + bodyHexColor + ">";
		string originalHistory = localDialogueHistory;
		float charIndex = 0;
		while (charIndex < body.Length)
		{
			charIndex += Time.unscaledDeltaTime * 300;
			if (charIndex > body.Length || interruptTopic) charIndex = body.Length;
			localDialogueHistory = originalHistory + body.Substring(0, (int)charIndex) + "</color>\n";
			dialogueScroll.verticalNormalizedPosition = 0;

			if (!interruptTopic) yield return new WaitForEndOfFrame();
		}
		// The final assignment writes the full body and closes the color tag.
		localDialogueHistory = originalHistory + body + "</color>\n";
	}
	
	/// <summary>
	/// The same writeout for the transmission window, replacing its text instead of appending.
	/// </summary>
	IEnumerator AddTransmissionTextGradually(string header, string body, string headerHexColor, string bodyHexColor)
	{
		string originalText = "<color=#" + headerHexColor + ">" + header + "</color>\n" + "<color=#" + bodyHexColor + ">";
		string localTransmissionHistory = originalText;

		float charIndex = 0;
		while (charIndex < body.Length)
		{
			charIndex += Time.unscaledDeltaTime * 300;
			
			if (charIndex > body.Length || interruptTopic)
				charIndex = body.Length;

			localTransmissionHistory = originalText + body.Substring(0, (int)charIndex) + "</color>";
			transmissionText.text = localTransmissionHistory;
			dialogueScroll.verticalNormalizedPosition = 0;

			if (!interruptTopic)
				yield return new WaitForEndOfFrame();
		}
		localTransmissionHistory = originalText + body  + "</color>";
		transmissionText.text = localTransmissionHistory;
	}

	/// <summary>
	/// Ends the dialogue: adds the transcript to the game history, notifies the script engine,
	/// clears the references, and restores input and time.
	/// </summary>
	public void CloseDialogue()
	{
		showDialogue = false;

		GameManager.GetInstance().dialogueHistory += localDialogueHistory;

		if (currentDialogue != null)
		{
			ScriptEngine.GetInstance().OnDialogueEnded(currentDialogue.dialogueID, playerUnits[0], dialogueTarget);
		}
		dialogueTarget = null;
		currentDialogue = null;

		playerUnits.Clear();


		InputHandler.ignoreInput = false;

		Input.ResetInputAxes();

		Time.timeScale = 1;
	}

	/// <summary>
	/// Starts drawing the transmission and plays its sound if one is set.
	/// </summary>
	public void OpenRadioTransmission(RadioTransmission currentTransmission)
	{
		drawRadioTransmission = true;
		this.currentTransmission = currentTransmission;

		if (radioTransMissionSound != null)
		{
			GUIManager.GetInstance().PlayUISound(radioTransMissionSound, 1);
		}
		StartCoroutine(RadioTransmissionRoutine());
	}

	/// <summary>
	/// Slides the window in, writes each page with its sender, swaps portraits, and waits a
	/// real-time span per page, then hides the window and destroys the last portrait texture.
	/// </summary>
	public IEnumerator RadioTransmissionRoutine()
	{
		//Empty transmission text
		transmissionText.text = string.Empty;

		//Prepare image
		Texture2D tex  = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
		// The first page's portrait is loaded up front.
		tex.LoadImage(File.ReadAllBytes(FaceCache.FACEDATAFOLDER + currentTransmission.pages[0].portrait));
		radioTransmissionFaceRenderer.material.mainTexture = tex;

		//Slide out window
		radioTRPanelOffset = 544;
		// Slides from 544 to 0 at 544 per scaled second, so about one second; it does not move
		// while timeScale is 0.
		while (radioTRPanelOffset > 0)
		{
			radioTRPanelOffset -= 544 * Time.deltaTime;
			transmissionWindow.anchoredPosition = new Vector2(radioTRPanelOffset, 0);
			yield return new WaitForEndOfFrame();
		}

		//Write out pages
		for (int i = 0; i < currentTransmission.pages.Count; i++)
		{
			RadioTransmissionPage page = currentTransmission.pages[i];

			string name = page.senderName;
			string message = page.pageText;

			// Campaign maps use campaign texts keyed by map, transmission ID and two-digit page
			// number, such as Page_00.
			if (GameManager.GetInstance() != null && GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
			{
				name = Texts.GetCampaignText(GameManager.GetInstance().currentMapData.name + ".RadioTransmissions." + currentTransmission.transmissionID + ".Page_" + i.ToString("d2") + ".Name", name);
				message = Texts.GetCampaignText(GameManager.GetInstance().currentMapData.name + ".RadioTransmissions." + currentTransmission.transmissionID + ".Page_" + i.ToString("d2") + ".Message", message);
			}
			// The writeout runs alongside the page timer rather than being waited for.
			StartCoroutine(AddTransmissionTextGradually(name, message, "d1ff9b", "a1b58a"));

			// A page with a portrait replaces the texture and destroys the previous one.
			if (page.portrait != null && page.portrait.Length > 0)
			{
				if (tex != null)
				{
					Destroy(tex);
				}
				tex = new Texture2D(1, 1, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
				tex.LoadImage(File.ReadAllBytes(FaceCache.FACEDATAFOLDER + page.portrait));
				radioTransmissionFaceRenderer.material.mainTexture = tex;
			}

			// Page time is 3 plus the text's screen time, clamped to 5..20 real seconds, so 4 s of
			// text gives 7 and 1 s gives 5.
			float radioTransmissionTimer = Mathf.Clamp(3 + Utilities.GetTextScreenTime(page.pageText), 5, 20);
			yield return new WaitForSecondsRealtime(radioTransmissionTimer);
		}

		if (tex != null)
		{
			Destroy(tex);
		}
		drawRadioTransmission = false;

	}

	/// <summary>
	/// Shows and opens the recruit master window; HasWindowOpen counts it.
	/// </summary>
	public void OpenRecruitMasterWindow()
	{
		showRecruitMasterWindow = true;
		recruitMasterWindow.gameObject.SetActive(true);
		recruitMasterWindow.Open();
	}

	/// <summary>
	/// Closes the window and clears its flag; CloseAllWindows calls this every time.
	/// </summary>
	public void CloseRecruitMasterWindow()
	{
		recruitMasterWindow.Close();
		recruitMasterWindow.gameObject.SetActive(false);
		showRecruitMasterWindow = false;
	}

	/// <summary>
	/// Shows the defeat popup only once until Reset allows it again.
	/// </summary>
	public void ShowCampaignDefeatPopup()
	{
		if (canShowCampaignDefeatPopup)
		{
			campaignDefeatPopup.SetActive(true);
			canShowCampaignDefeatPopup = false;
		}
	}
}
