/*
 * Runs a single-player guided session on a fixed map. Start loads the map data, switches Photon to
 * offline mode, creates a local room and GameManager, and starts a match with no bots and an empty
 * character list. Update waits until the in-game screen is up, the match is running and spawning
 * has finished, then opens the first chapter and drives the current page every frame. Alongside
 * that it cycles the weather, rights a flipped car, keeps units out of the car on early pages and
 * switches off the wave system outside the defend page. Chapter setup depends on
 * DisableAllEntities caching the scene's non-item entities once, and EnableListedEntities
 * reactivating them by tag. Exit tears everything down and restores the global flags.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class Tutorial : AbstractGUIScreen
{
    /// <summary>
    /// These are static so they can be checked without a Tutorial reference; ResetInputBlock clears
    /// all ten together.
    /// </summary>
    public static bool blockMove;
    public static bool blockInventory;
    public static bool blockDropItem;
    public static bool blockCrouch;
    public static bool blockForceFire;
    public static bool blockExitCar;
    public static bool blockSeatSwap;
    public static bool blockCarGun;
    public static bool blockAim;
    public static bool blockBehaviorChange;
    /// <summary>
    /// Seconds left on the "can't do that" notice. CantDoThat sets it and Update counts it down in
    /// unscaled time, so it keeps running when timeScale is 0.
    /// </summary>
    private static float cantDoThatCounter = 0;

    //config
    public ServerConfig serverConfig;

    //state
    public TutorialPageID currentpageId;
    private TutorialPageID currentChapterId;
    /// <summary>
    /// While true, Update adds unscaled time to fadeCounter and skips page updates. LateUpdate uses
    /// fadeCounter to hide the paused label during the first second.
    /// </summary>
    private bool chapterFading = false;
    private float fadeCounter = 0;
    private bool chapterComplete = false;
    private bool chapterFailed = false;
    private bool chapterFailedBoom = false;

    private bool drawOverlays = false;
    private bool drawTitle = false;

    private bool processPageUpdate = false;
    private bool weaponDropped = false;
    private bool drawBox = false;
    private Rect overlayRect;
    private bool arrowUP = false;
    private string boxText = string.Empty;
    private string highlightText = string.Empty;
    public GameObject objectiveMarker;
    /// <summary>
    /// Base scale of the marker. Update multiplies it by 1 + pulsingCounter/10, so the marker
    /// swings between 1x and 1.1x.
    /// </summary>
    private Vector3 objectiveMarkerScale = new Vector3(1, 1, 1);
    private string objectiveText = string.Empty;

    /// <summary>
    /// Gates the rest of Update and all page drawing in OnGUI until the one-time chapter start has
    /// run.
    /// </summary>
    private bool tutorialStartedYet = false;

    private bool cam_reset_triggered = false;
    private bool megaboom_pause = false;

    //pulsing debug
    float pulsingCounter = 0.0f;
    /// <summary>
    /// Sign flips whenever pulsingCounter leaves 0..1, so the counter rises and falls like a
    /// triangle wave.
    /// </summary>
    float pulseDirection = 1.0f;
    public float pulseSpeed = 2;
    private Color OverlayColor = new Color(0, 1, 0);
    /// <summary>
    /// DrawCurrentPage copies this into overlayRect on every repaint, clearing any rectangle left
    /// from the previous frame.
    /// </summary>
    private Rect emptyRect = new Rect(0, 0, 0, 0);

    //prefabreferences
    public ItemHolder medkitHolder;
    public ItemHolder flamethrowerHolder;
    public ItemHolder bowHolder;
    public ItemHolder plungerHolder;
    public ItemHolder arrowHolder;
    public ItemHolder armorHolder;
    public ItemHolder smgHolder;
    public ItemHolder repairKitHolder;
    public ItemHolder lockpickHolder;
    public ItemHolder c4Holder;
    public ItemHolder mineHolder;
    public ItemHolder firenadeHolder;
    public ItemHolder fragnadeHolder;
    public ItemHolder barricadeKitHolder;
    public ItemHolder turretHolder;
    public ItemHolder sniperHolder;
    public ItemHolder revolverHolder;
    public ItemHolder snakebiteHolder;
    public ItemHolder ka75Holder;
    public ItemHolder axeHolder;

    public ItemHolder ammo556Holder;
    public ItemHolder ammo762Holder;
    public ItemHolder ammo9mmHolder;

    public AudioClip chapterCompleteSound;

    //chapters
    private bool movedToPitCamYet = false;
    private bool closedInvYet = false;
    private int forceFireCounter = 0;
    private int plantMineCounter = 0;
    private bool replantTrigger = false;

    private UnitController mainCharacter;
    private VehicleEntity car;

    //barricade vars
    private Barricade baricadePreview;
    private Turret turretPreview;
    private Barricade barricadeUnderConstruction;
    private Turret turretUnderConstruction;
    private Color buildTargetColor;

    //force selection
    private UnitController forcedUnitSelection = null;
    private Item forcedWeaponSelection = null;

    //weather
    private float dustStormCounter = 0;

    //camstateChange
    private Vector3 camLastPos;
    public Quaternion camLastRot;
    private float camLastZoom;
    private bool zoomedIn;
    private bool zoomedOut;
    private bool rotatedLeft;
    private bool rotatedRight;

    //defend
    private bool pannedLeft;
    private bool pannedRight;
    private bool pannedUp;
    private bool pannedDown;
    private bool poppedUp;
    private bool poppedDown;
    private float defendTextCounter = 0;

    //suicider
    private bool torchTrigger;

    /// <summary>
    /// Filled only on the first DisableAllEntities call. The tag lookups search only this list, so
    /// they find nothing before that call.
    /// </summary>
    private List<Entity> allEntities = new List<Entity>();

    /// <summary>
    /// Set in Start and cleared in OnDestroy; GetInstance returns null outside that window.
    /// </summary>
    private static Tutorial instance;

    public static Tutorial GetInstance()
    {
        return instance;
    }

    public static void ResetInputBlock()
    {
        Tutorial.blockMove = false;
        Tutorial.blockInventory = false;
        Tutorial.blockDropItem = false;
        Tutorial.blockCrouch = false;
        Tutorial.blockForceFire = false;
        Tutorial.blockExitCar = false;
        Tutorial.blockCarGun = false;
        Tutorial.blockSeatSwap = false;
        Tutorial.blockAim = false;
        Tutorial.blockBehaviorChange = false;
    }

    /// <summary>
    /// Restarts the notice timer at 2 seconds, even if it is already running.
    /// </summary>
    public static void CantDoThat()
    {
        Tutorial.cantDoThatCounter = 2;
    }

    // Use this for initialization
    void Start()
    {
        // Keeps this object alive across scene loads, including the Menu load in Exit, which is
        // why Exit destroys it explicitly.
        DontDestroyOnLoad(gameObject);
        Tutorial.instance = this;
        GUIManager.isEditingMap = false;

        LoadingScreenUI.isSP = false;

        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
        MapData tutorialMap;
        // In the editor the map comes from the map cache (MyMaps, "Tutorial"); in a build it is
        // read from Tutorial.map in the data folder.
        if(Application.isEditor)
            tutorialMap= GUIManager.GetInstance().mapCache.ReadMapData(MapDataLocation.MyMaps, 0, "Tutorial", string.Empty);
        else
            tutorialMap= Serialization.DeSerializeMapDataFromFile(Application.dataPath + "/Tutorial.map");

        //Network mukkelis
        PhotonNetwork.Disconnect();
        // Offline mode is set before CreateRoom and Instantiate, so both run locally without a
        // server connection.
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom(string.Empty);
        PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);

        GameManager currentGM = (GameManager)FindObjectOfType(typeof(GameManager));
        currentGM.serverName = "QuickPlay";
        currentGM.serverComment = "Test, dont join!";
        currentGM.SetCurrentMapData(tutorialMap);
        currentGM.serverConfig = serverConfig;
        // Zero squad size and bots, plus the empty character list below, start the match with no
        // units; units come from map entities enabled by tag.
        currentGM.serverConfig.squadSize = 0;
        currentGM.serverConfig.botCount = 0;

        currentGM.SetTeam(0, PhotonNetwork.player);
        List<CharacterData> characters = new List<CharacterData>();

        currentGM.SetCharacters(Utilities.Serialize <List<CharacterData>>(characters), PhotonNetwork.player);

        currentGM.StartMatch();
        HideObjectiveMarker();

        // First clear-weather period lasts a random whole number of seconds from 120 up to 239.
        dustStormCounter = UnityEngine.Random.Range(120, 240);
    }

    void OnDestroy()
    {
        instance = null;
        // Hides every tutorial widget so none stays on screen after this object is gone.
        this.guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialChapterCompleteImage.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialRotateImage.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialScrollUp.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialScrollDown.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialScrollLeft.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialScrollRight.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialLevelScrollImage.gameObject.SetActive(false);
    }

    void Exit()
    {
        //leave tutorial
        gameObject.SetActive(false);
        // Destroy takes effect at the end of the frame, so the rest of Exit still runs on this
        // object; timeScale is reset to 1 in case it was left at another value.
        Destroy(gameObject);
        Time.timeScale = 1;
        PhotonNetwork.offlineMode = false;

        FrameUI.reconnectToPhoton = true;
        PhotonNetwork.Disconnect();
        this.guiManager.gameGUI.tutorialChapterTitle.transform.parent.gameObject.SetActive(false);
        this.guiManager.gameGUI.tutorialMessageBox.gameObject.SetActive(false);

        // The disconnect and the Menu load only happen while a GameManager exists; Update calls
        // Exit once it is gone.
        if(GameManager.GetInstance() != null)
        {
            GameManager.Disconnect();
            Debug.Log("LoadScene");
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Menu");
        }  
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.lobby, false);

        //temporarely recoverstate
        ResetInputBlock();
        InputHandler.ignoreInput = false;
        GameMechanics.forceHitRollSuccess = false;
        GameMechanics.forceKnocDownSuccess = false;
        GameMechanics.overKillMode = false;

        // After leaving, a yes/no dialog offers to open a tutorial video in the browser.
        GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("Tutorial.ShowVideoPopup"), DialogType.YesNoMessage, delegate (bool yes)
        {
            if (yes)
            {
                Application.OpenURL("https://youtu.be/dIa_COX3maU");
            }
        });
    }

    // Update is called once per frame
    void Update()
    {
        // Once the GameManager is gone, Exit runs and the rest of the frame is skipped.
        if (GameManager.GetInstance() == null)
        {
            Exit();
            return;
        }
        if (chapterFading)
        {
            fadeCounter += Time.unscaledDeltaTime;
        }
        // The start waits for the in-game screen, a Running match and no spawning in progress, so
        // scene entities exist when the first chapter initialises.
        if (!tutorialStartedYet && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame && GameManager.GetInstance().currentState == GameState.Running &&
            !GameManager.GetInstance().spawningRoutinebusy)
        {
            IsoCameraMovement.GetInstance().SetZoom(0, false, 0.5f);
            tutorialStartedYet = true;
            LOSManager.GetInstance().SetLocalSpectator(false, false);
            //start with chapter 1
            car = ScriptEngine.GetInstance().FindFirstEntityWithTagName("car") as VehicleEntity;
            currentpageId = TutorialPageID.Chapter_controls;
            InitCurrentChapter();
            ProcessCurrentPage(TutorialPass.Start);
            chapterFading = false;
            chapterComplete = false;
            chapterFailed = false;
            chapterFailedBoom = false;
            drawOverlays = true;
            //night
            DayLightCycle.GetInstance().timeMultiplier = 0;
            guiManager.GetInputHandler().extraRoofPopSources.Add(objectiveMarker.transform);
            this.guiManager.gameGUI.tutorialChapterTitle.transform.parent.gameObject.SetActive(true);
        }
        else if (!tutorialStartedYet && GameManager.GetInstance().currentState == GameState.Starting)
        {
            //clear any random preselected units
            PlayerInfo me = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
            // Runs every frame while the match is Starting, emptying the player's unit list so no
            // preselected unit carries into the first chapter.
            me.units.Clear();
        }
        if (!tutorialStartedYet)
        {
            return;
        }
        objectiveMarker.transform.Rotate(Vector3.up, Time.deltaTime * 10);
        // Example: pulsingCounter 0.5 gives a scale of 1.05 times objectiveMarkerScale.
        objectiveMarker.transform.localScale = objectiveMarkerScale * (1 + (pulsingCounter / 10));
        pulsingCounter += Time.unscaledDeltaTime * pulseDirection;
        // On overshoot, the direction reverses and the counter is clamped back into 0..1.
        if (pulsingCounter < 0 || pulsingCounter > 1)
        {
            pulseDirection *= -1;
            pulsingCounter = Mathf.Clamp(pulsingCounter, 0, 1);
        }
        // Page updates pause while a chapter fades. The death check is skipped once failure has
        // started and on the disarm_trap_axe page; ChapterFailed is started by name as a
        // coroutine.
        if (processPageUpdate && !chapterFading)
        {
            ProcessCurrentPage(TutorialPass.Update);
            //check failure
            if (!chapterFailed && !chapterFailedBoom && mainCharacter != null && !mainCharacter.IsAlive() && currentpageId != TutorialPageID.disarm_trap_axe)
            {
                //fail you failure!
                StartCoroutine("ChapterFailed");
            }
        }
        dustStormCounter -= Time.deltaTime;
        // Weather alternates. From Clear, a dust storm runs for 30 to 59 seconds; from anything
        // else, clear weather returns for 120 to 239 seconds.
        if (dustStormCounter <= 0)
        {
            if (DayLightCycle.GetInstance().activeWeatherType == WeatherEffects.Clear)
            {
                dustStormCounter = UnityEngine.Random.Range(30, 60); 
                DayLightCycle.GetInstance().PlayWeatherEffect(WeatherEffects.Dust_Storm);
            }
            else
            {
                dustStormCounter = UnityEngine.Random.Range(120, 240);
                DayLightCycle.GetInstance().PlayWeatherEffect(WeatherEffects.Clear);
            }
        }
        // Freezes the day cycle again whenever the hour drops below 1, keeping the scene at night.
        if (DayLightCycle.GetInstance().hourOfDay < 1)
        {
            DayLightCycle.GetInstance().timeMultiplier = 0;
        }

        //in car stuff
        PlayerInfo me2 = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
        foreach (UnitController unit in me2.units)
        {
            //player may not access the car during chapter 1 and 2
            if (currentpageId <= TutorialPageID.repair_car && unit.currentVehicle != null)
            {
                GameManager.GetInstance().RemoveOverHeadMessages(car.photonView.viewID);
                unit.ExitVehicle();
                GameManager.GetInstance().ReceiveOverheadMessage(unit.photonView.viewID, Texts.GetText("Tutorial.vehiclebroken"));
            }
        }

        if (car != null)
        {
            // A roll angle between 90 and 270 means the car is past a quarter turn. Torque of
            // ±5000 pushes it back; for example, z=200 gets +5000 and z=120 gets -5000.
            if (car.transform.rotation.eulerAngles.z > 90 && car.transform.rotation.eulerAngles.z < 270)
            {
                car.gameObject.GetCachedComponent<Rigidbody>().AddRelativeTorque(new Vector3(0, 0, 5000 * (car.transform.rotation.eulerAngles.z > 180 ? 1 : -1)));
            }
        }

        // Wave system 0 may only stay active on the defend_outpost page; on any other page it is
        // switched off every frame.
        if (GameManager.GetInstance().currentMapData.wavesystems[0].active && currentpageId != TutorialPageID.defend_outpost)
        {
            //deactivate wavesystem after defending the base
            GameManager.GetInstance().currentMapData.wavesystems[0].active = false;
        }

        if (cantDoThatCounter > 0)
        {
            Tutorial.cantDoThatCounter -= Time.unscaledDeltaTime;
        }

        // Forces the normal cursor while input is ignored.
        if (InputHandler.ignoreInput)
        {
            guiManager.SetCursor(GameCursor.Normal);
        }
    }

    void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so hiding the label here overrides anything set
        // earlier in the same frame.
        if (chapterFading && fadeCounter < 1)
        {
            GUIManager.GetInstance().gameGUI.pausedLabel.gameObject.SetActive(false);
        }
    }

    private void DisableAllEntities()
    {
        // The cache is built once, and items are excluded. Later calls reuse the same list, so
        // entities created afterwards are not included.
        if (allEntities.Count == 0)
        {
            Debug.Log("Finding all entities");
            Entity[] entities = Entity.FindObjectsOfType<Entity>() as Entity[];
            Debug.Log("Found  " + entities.Length + " entities");
            foreach (Entity currentEntity in entities)
            {
                if (!(currentEntity is Item))
                    allEntities.Add(currentEntity);
            }
        }
        PlayerInfo me = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
        // After clearing the player's unit list, every cached entity gets CleanUpEntity, but only
        // units and turrets are deactivated; other entities stay active.
        me.units.Clear();
        //graceful shutdown of all units and turrets
        foreach (Entity currentEntity in allEntities)
        {
            currentEntity.CleanUpEntity();
            if (currentEntity is UnitController)
            {
                currentEntity.gameObject.SetActive(false);
            }
            else if (currentEntity is Turret)
            {
                currentEntity.gameObject.SetActive(false);
            }
        }
        GUIManager.GetInstance().GetInputHandler().ClearSelection();

        // Units spawned by wave system 0 are network-destroyed, skipping entries already gone, and
        // then the wave systems are reset.
        foreach (UnitController currentSpawn in GameManager.GetInstance().currentMapData.wavesystems[0].spawnedEntities)
        {
            if (currentSpawn != null && currentSpawn.gameObject != null)
            {
                GameManager.GetInstance().NetDestroy(currentSpawn.gameObject);
            }
        }
        GameManager.GetInstance().ResetWaveSystems();
    }

    private void EnableListedEntities(string[] tagNames)
    {
        foreach (Entity currentEntity in allEntities)
        {
            // For each cached entity whose tag is in the list: reactivate it and call InitEntity.
            // A unit is then given the first player of its team as owner and updated once
            // immediately.
            if (Array.IndexOf(tagNames, currentEntity.tagName) > -1)
            {
                currentEntity.gameObject.SetActive(true);
                currentEntity.InitEntity();
                if (currentEntity is UnitController)
                {
                    UnitController currentUnit = ((UnitController)currentEntity);
                    currentUnit.InitSceneUnit(GameManager.GetInstance().GetPlayersInTeam(currentEntity.team, false)[0].playerID);
                    currentUnit.Update();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first cached entity whose tag matches exactly (case-sensitive), or null if none
    /// match.
    /// </summary>
    private Entity GetEntityByTagName(string tagName)
    {
        foreach (Entity currentEntity in allEntities)
        {
            if (currentEntity.tagName.Equals(tagName))
            {
                return currentEntity;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns every cached match in cache order, or an empty list if none match.
    /// </summary>
    private List<Entity> GetEntitiesByTagName(string tagName)
    {
        List<Entity> returnList = new List<Entity>();
        foreach (Entity currentEntity in allEntities)
        {
            if (currentEntity.tagName.Equals(tagName))
            {
                returnList.Add(currentEntity);
            }
        }
        return returnList;
    }

    void OnGUI()
    {
        CalculateScales();

        if (tutorialStartedYet)
        {
            GUI.depth = 0;
            // Pages are drawn only on Repaint events, and not while a dialog or the in-game menu
            // is open.
            if (Event.current.type == EventType.Repaint && !guiManager.HasDialogOpen() && !GameUI.showInGameMenu)
            {
                DrawCurrentPage();
            }
        }
    }

    public override void CalculateScales()
    {
        // Scales to fit a 2750x1960 reference. Example: at 1920x1080, min(0.698, 0.551) gives
        // 0.551, with no offset.
        AbstractGUIScreen.fullscreenScaleRatio = Math.Min(Screen.width / 2750f, Screen.height / 1960f);
        AbstractGUIScreen.windowedScaleRatio = AbstractGUIScreen.fullscreenScaleRatio;
        AbstractGUIScreen.offsetX = 0;
        AbstractGUIScreen.offsetY = 0;
    }

    private void DrawCurrentPage()
    {
        //debugstuff
        OverlayColor.a = pulsingCounter / 2;
        // Per-frame draw state is reset before DrawOverlay on every repaint, so values from the
        // previous frame do not carry over.
        drawBox = true;
        overlayRect = emptyRect;
        highlightText = string.Empty;
        boxText = string.Empty;

        DrawOverlay();
    }
}
