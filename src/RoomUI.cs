/*
 * Drives the multiplayer room screen shown before a match. Each frame, Update pulls room state
 * from GameManager and redraws the team list, the ready lever, the server settings, the chat
 * history and the current map's details or download progress. The public button and input handlers
 * edit the cached ServerConfig and push it back through GameManager.SetServerConfig. Some handlers
 * also refresh server info or adjust AI players. The master client sees editing controls and the
 * change-map button, while other players see read-only values. Close, CloseInternal and
 * DisconnectIfRequired decide whether leaving the screen also leaves the Photon room, asking the
 * player first when it would.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen for one multiplayer room. Open is expected before Update runs, since it shows the frame
/// and sets host-only controls, and CloseInternal tears down the team rows that Update builds.
/// </summary>
public class RoomUI : AbstractUIScreen {

    public FrameUI frameUI;

    public Text gameStyle;
    public Text mapName;
    public Text authorName;
    public Image downloadProgress;
    public Text mapDescription;
    public RawImage mapPreview;
    public Texture2D loadingMapImage;
    public Text difficulty;
    public Text playerCount;
    /// <summary>
    /// Indexed by (int)map.difficulty in Update, so the array needs an entry for every difficulty
    /// value a map can carry.
    /// </summary>
    public Color[] difficultyColors;

    // Ready
    public GameObject playerReady;
    public GameObject playerNotReady;
    public Image leverUnPressed;
    public Image leverPressed;

    // settings
    public Transform customSettingsPanel;
    public Transform customSettingsButtonPanel;
    public Transform customSettingsButton;
    public Transform revertSettingsButton;
    public Transform clientSettingsHeader;
    public InputField squadSize;
    public InputField numBots;
    public Text botDifficulty;
    public Text xpSetting;
    public InputField respawn;
    public InputField rounds;
    public InputField fragLimit;
    public InputField timeLimit;
    public Text difficultyModifierHeader;
    public GameObject difficultyModifierGroup;
    public GameObject[] difficultyImages;
    public InputField friendlyFire;
    public InputField hostileFire;
    public Text instantDeath;
    public Text lateJoin;
    public Text spectatorsEnabled;
    public Text competitiveObservers;
    public InputField timeOfDay;
    public Text timeLimitLabel;
    public Text fragLimitLabel;

    public Transform changeMapButton;

    // Chat
    public ScrollRect chatScroll;
    public ResizingInputField chatHistory;
    public InputField chatInput;
    /// <summary>
    /// Holds the chat scroll position read when new chat text arrives. It is sampled before and
    /// after the scroll-down coroutine is started.
    /// </summary>
    private float lastChatScrollPos;

    // teams
    public Transform teamListParent;
    public RoomTeamListTeamElement teamPrefab;
    public GameObject slowDownloadWarning;
    /// <summary>
    /// Time.time at the frame the current download was first seen. It is used to raise
    /// slowDownloadWarning after 10 seconds with no progress.
    /// </summary>
    private float downloadStartTime;
    /// <summary>
    /// True while a map download is being shown. It is reset by every other map branch, so
    /// downloadStartTime restarts for each new download.
    /// </summary>
    private bool isDownloading;

    /// <summary>
    /// These entries are static, so they are shared by every RoomUI and rebuilt by each Awake. They
    /// are listed beside the map's own teams in UpdateTeamList.
    /// </summary>
    public static TeamData spectatorTeam;
    public static TeamData autoAssignTeam;
    public static TeamData freeForAllTeam;

    /// <summary>
    /// Team rows currently instantiated from teamPrefab. UpdateTeamList hands it to
    /// UpdateDynamicList every frame, and CloseInternal destroys and empties it.
    /// </summary>
    private List<RoomTeamListTeamElement> activeTeamList = new List<RoomTeamListTeamElement>();

    /// <summary>
    /// Reassigned from GameManager in UpdateSettings every frame. The button handlers change this
    /// object and then pass it back to SetServerConfig.
    /// </summary>
    private ServerConfig config;


    /// <summary>
    /// Builds the pseudo-teams with localized names. Spectators get team index -2, and auto-assign
    /// and free-for-all both get -1, so SetTeam sends the same index for either of those two.
    /// </summary>
    public void Awake() {
        spectatorTeam = new TeamData();
        spectatorTeam.teamName = Texts.GetText("UI.Room.SpectatorTeamNameLabel");
        spectatorTeam.playerLimit = -1;
        spectatorTeam.teamIndex = -2;

        autoAssignTeam = new TeamData();
        autoAssignTeam.teamName = Texts.GetText("UI.Room.AutoAssignTeamNameLabel");
        autoAssignTeam.playerLimit = -1;
        autoAssignTeam.teamIndex = -1;

        freeForAllTeam = new TeamData();
        freeForAllTeam.teamName = Texts.GetText("UI.Room.FreeForAllTeamNameLabel");
        freeForAllTeam.playerLimit = -1;
        freeForAllTeam.teamIndex = -1;
    }
    
    /// <summary>
    /// Returns whether the screen actually closed. A false return leaves it open behind a yes/no
    /// dialog whose callback finishes the transition itself.
    /// </summary>
    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose) {
        // A forced close skips the confirmation and never calls DisconnectIfRequired.
        if ( forceClose ) {
            CloseInternal( nextScreen );
            return true;
        }

        GameManager gameManager = GameManager.GetInstance();
        // Warns only when a GameManager exists and the target screen is not one of the three that
        // keep the room (map selection, squad picker, load screen).
        if (gameManager != null && 
                nextScreen != GUIManager.GUIScreen.mapSelection && 
                nextScreen != GUIManager.GUIScreen.squadPicker && 
                nextScreen != GUIManager.GUIScreen.loadScreen ) {
            // On "yes" the callback closes, disconnects, dismisses the dialog and then opens the
            // next screen itself, because the caller already got false. On "no" nothing happens
            // and the room stays open.
            GUIManager.GetInstance().OpenMessageDialog( Texts.GetText("UI.Lobby.LeaveRoomWarning"), DialogType.YesNoMessage, (bool res) =>{
                if ( res ) {
                    CloseInternal( nextScreen );
                    DisconnectIfRequired( nextScreen );
                    GUIManager.GetInstance().CloseDialog();
                    GUIManager.GetInstance().OpenNextScreen( getScreenEnum(), nextScreen );
                }
            } );
            return false;
        } else {
            // This path disconnects before closing. For the three exempt screens
            // DisconnectIfRequired does nothing, and without a GameManager it disconnects without
            // asking.
            DisconnectIfRequired( nextScreen );
            CloseInternal( nextScreen );
            return true;
        }

    }

    /// <summary>
    /// Hides the screen and frame and lets the frame update its buttons for the target screen. It
    /// then destroys every team row so the next Open starts with an empty list.
    /// </summary>
    private void CloseInternal( GUIManager.GUIScreen nextScreen ) {
        gameObject.SetActive( false );
        frameUI.gameObject.SetActive( false );
        frameUI.UpdateFrameButtons( nextScreen );

        // Removes the rows from the front one at a time until the list is empty, destroying each
        // row's GameObject.
        while ( activeTeamList.Count > 0 ) {
            RoomTeamListTeamElement uiElem = activeTeamList[0];
            activeTeamList.RemoveAt( 0 );
            Destroy( uiElem.gameObject );
        }
    }

    /// <summary>
    /// Disconnects unless the next screen is the load screen, map selection, squad picker or this
    /// room screen. For example, moving to the lobby disconnects, while moving to map selection
    /// keeps the room.
    /// </summary>
    public void DisconnectIfRequired(GUIManager.GUIScreen nextScreen) {
        bool leaveRoom = true;
        if (nextScreen == GUIManager.GUIScreen.loadScreen) {
            leaveRoom = false;
        }
        if (nextScreen == GUIManager.GUIScreen.mapSelection) {
            leaveRoom = false;
        }
        if (nextScreen == GUIManager.GUIScreen.squadPicker) {
            leaveRoom = false;
        }
        if (nextScreen == GUIManager.GUIScreen.room) {
            leaveRoom= false;
        }
        if (leaveRoom) {
            // Logs the Photon connection state, disconnects through GameManager and closes any
            // open dialog.
            Debug.Log("RoomGUI Close() - Disconnecting, status: " + PhotonNetwork.connectionState);
            GameManager.Disconnect();
            GUIManager.GetInstance().CloseDialog();
        }
    }

    public override GUIManager.GUIScreen getScreenEnum() {
        return GUIManager.GUIScreen.room;
    }

    /// <summary>
    /// Shows the frame, sets a free visible cursor and menu music, then sets host-only controls
    /// from PhotonNetwork.isMasterClient.
    /// </summary>
    public override  void Open(GUIManager.GUIScreen lastScreen) {
        frameUI.gameObject.SetActive(true);
        frameUI.UpdateFrameButtons( getScreenEnum() );

        GUIManager.GetInstance().SetCursor( GameCursor.Normal );
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        GUIManager.GetInstance().StartMenuMusic();

        gameObject.SetActive(true);

        // The team and player templates are hidden so only instantiated copies appear in the list.
        teamPrefab.gameObject.SetActive(false);
        teamPrefab.playerPrefab.gameObject.SetActive( false );

        // host only settings
        ButtonRepeat[] hostSettingsRepeats = customSettingsPanel.GetComponentsInChildren<ButtonRepeat>(true);
        for ( int i = 0; i < hostSettingsRepeats.Length; i++ ) {
            hostSettingsRepeats[i].gameObject.SetActive(PhotonNetwork.isMasterClient);
        }

        // Values are centered for the master client and right-aligned for everyone else. The
        // choice is made once per Open, not per frame.
        squadSize.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        numBots.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        botDifficulty.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        xpSetting.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        respawn.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        rounds.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        fragLimit.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        timeLimit.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        friendlyFire.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        hostileFire.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        instantDeath.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        lateJoin.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        spectatorsEnabled.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        competitiveObservers.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
        timeOfDay.textComponent.alignment = PhotonNetwork.isMasterClient ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;

        // Runs one Update at once so the screen is filled on the same frame it opens.
        Update();
    }
    
    /// <summary>
    /// Per-frame refresh of the whole screen from GameManager. It does nothing while no GameManager
    /// instance exists.
    /// </summary>
    void Update() {
        if (GameManager.GetInstance() == null) {
            return;
        }
        
        UpdateTeamList();
        UpdateReadyBUtton();
        UpdateSettings();
        
        changeMapButton.gameObject.SetActive(PhotonNetwork.isMasterClient);

        // Update the Chat history
        if (chatHistory.text != GameManager.GetInstance().chatHistory) {
            chatHistory.text = GameManager.GetInstance().chatHistory;

            lastChatScrollPos = chatScroll.verticalNormalizedPosition;
            // The scroll-down coroutine is started only when the view was within 0.1 of the bottom
            // (normalized position near 0), so a player reading older messages is not pulled down.
            if ( lastChatScrollPos < .1f ) {
                StartCoroutine( ScrollDownNextFrame( chatScroll ) );
            }
            lastChatScrollPos = chatScroll.verticalNormalizedPosition;
        }

        MapData map = GameManager.GetInstance().GetCurrentMapData();
        // First branch: map data is loaded and matches the room's current map id, so real details
        // are shown.
        if (map != null && map.publishedFileID == GameManager.GetInstance().currentMapId) {
            mapName.text = map.name;

            // Steamworks RequestUserInformation returns false when the persona name is already
            // known. Only then is the author line filled, and it stays empty while the request is
            // pending.
            if ( !SteamFriends.RequestUserInformation( (CSteamID)map.author, true ) ) {
                authorName.text = Texts.GetText("UI.MapPicker.Author").Replace("{NAME}", SteamFriends.GetFriendPersonaName((CSteamID)map.author));
            } else {
                authorName.text = null;
            }
            
            // The difficulty label is shown only for cooperative and custom-map game styles,
            // though its text and color are set for every map.
            bool isCoop = map.supportedGameStyle == GameStyleID.Custom_maps || map.supportedGameStyle == GameStyleID.Cooperative;
            difficulty.text = Texts.GetText("UI.Generic.Difficulty."+map.difficulty).ToUpper(); 
            difficulty.color = difficultyColors[(int)map.difficulty];
            difficulty.gameObject.SetActive(isCoop);

            playerCount.text = Texts.GetText("UI.MapPicker.RecommendedPlayerCount").Replace("{MIN}", map.recommendedPlayersMin.ToString()).Replace("{MAX}", map.recommendedPlayersMax.ToString());
            mapDescription.text = map.description;
            downloadProgress.gameObject.SetActive(false);
            mapPreview.texture = map.image;
            isDownloading = false;
        } else if ( GameManager.GetInstance().currentMapId != 0 && GameManager.GetInstance().currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD ) {
            ulong downloaded, total;
            // GetItemDownloadInfo succeeds while Steam has download info for the item. A false
            // result falls to the "map missing" text, which appends the raw id.
            if (SteamUGC.GetItemDownloadInfo((PublishedFileId_t)GameManager.GetInstance().currentMapId, out downloaded,out total)) {
                mapName.text = Texts.GetText("UI.Room.MapDownloadingLabel");
                authorName.text = string.Empty;
                mapDescription.text = string.Empty;
                difficulty.text = string.Empty;
                playerCount.text = string.Empty;
                mapPreview.texture = loadingMapImage;
                downloadProgress.gameObject.SetActive(true);

                // Fraction of bytes downloaded, guarded against a zero total. For example, 512 of
                // 2048 bytes gives a fill of 0.25, and 25 is sent to the master client.
                float percent = total > 0 ? (1f * downloaded / total) : 0;
                downloadProgress.fillAmount = percent;

                // Records the start time only on the first frame of a download so the 10-second
                // slow-download timer is not reset.
                if ( !isDownloading ) {
                    isDownloading = true;
                    downloadStartTime = Time.time;
                }

                // Progress is reported to the master client through an RPC only when
                // Utilities.EveryXSeconds allows it for this key at a 0.1 interval, not every
                // frame.
                if (Utilities.EveryXSeconds( "RoomMapDLUpdate", .1f)) {
                    GameManager.GetInstance().photonView.RPC( "UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, PhotonNetwork.player, (int)( percent * 100) );
                }
            } else {
                mapName.text = Texts.GetText("UI.Room.MapMissingLabel") + GameManager.GetInstance().currentMapId;
                authorName.text = string.Empty;
                mapDescription.text = string.Empty;
                difficulty.text = string.Empty;
                playerCount.text = string.Empty;
                downloadProgress.gameObject.SetActive(false);
                mapPreview.texture = loadingMapImage;
                isDownloading = false;
            }
        } else {
            // Third branch: no map is set, or the id is at or below the official threshold without
            // matching map data. The description is left as it was here, unlike in the other
            // branches.
            mapName.text = Texts.GetText("UI.Room.MapNotSetLabel");
            authorName.text = string.Empty;
            difficulty.text = string.Empty;
            playerCount.text = string.Empty;
            downloadProgress.gameObject.SetActive(false);
            mapPreview.texture = loadingMapImage;
            isDownloading = false;
        }

        // Warns when a download has run more than 10 seconds and the fill is still exactly 0. Any
        // progress or a finished download hides the warning again.
        if ( isDownloading && Time.time > downloadStartTime + 10 && downloadProgress.fillAmount == 0 ) {
            slowDownloadWarning.SetActive(true);
        } else {
            slowDownloadWarning.SetActive(false);
        }


        // Enter on either the keypad or the main keyboard sends the chat input each frame it is
        // pressed. SendChatMessage ignores empty text.
        if ( Input.GetKeyDown( KeyCode.KeypadEnter ) || Input.GetKeyDown(KeyCode.Return) ) {
            SendChatMessage();
        }
    }

    /// <summary>
    /// Rebuilds the displayed team order every frame. Free-for-all or auto-assign comes first, then
    /// the current map's teams if map data exists, then spectators last when enabled.
    /// </summary>
    private void UpdateTeamList() {
        List<TeamData> fullTeamList = new List<TeamData>();

        if ( GameManager.GetInstance().GetServerConfig().freeForAllMode ) {
            fullTeamList.Add(freeForAllTeam);
        } else {
            fullTeamList.Add(autoAssignTeam);
        }

        if (GameManager.GetInstance().GetCurrentMapData() != null ) {
            fullTeamList.AddRange( GameManager.GetInstance().GetCurrentMapData().teams );
        }

        if ( GameManager.GetInstance().GetServerConfig().spectatorsEnabled ) {
            fullTeamList.Add( spectatorTeam );
        }

        UpdateDynamicList( teamPrefab, activeTeamList, fullTeamList);
    }

    /// <summary>
    /// Reads this client's ready flag and shows the matching lever image and status object.
    /// </summary>
    private void UpdateReadyBUtton() {
        bool isReady = GameManager.GetInstance().FindPlayerInfo( PhotonNetwork.player ).ready;
        leverUnPressed.gameObject.SetActive( !isReady );
        leverPressed.gameObject.SetActive( isReady );
        playerReady.gameObject.SetActive( isReady );
        playerNotReady.gameObject.SetActive( !isReady );
    }

    /// <summary>
    /// Copies every server setting into its control each frame. Input fields are skipped while
    /// focused so a value being typed is not overwritten.
    /// </summary>
    private void UpdateSettings() {
        config = GameManager.GetInstance().GetServerConfig();

        // The settings panel appears only with custom settings on. The customize and revert
        // buttons are host-only and need loaded map data, and clients see a header only when the
        // host has customized.
        customSettingsPanel.gameObject.SetActive( config.customSettings );
        customSettingsButtonPanel.gameObject.SetActive( PhotonNetwork.isMasterClient || config.customSettings );
        customSettingsButton.gameObject.SetActive( PhotonNetwork.isMasterClient && !config.customSettings && GameManager.GetInstance().GetCurrentMapData() != null );
        revertSettingsButton.gameObject.SetActive( PhotonNetwork.isMasterClient && config.customSettings && GameManager.GetInstance().GetCurrentMapData() != null );
        clientSettingsHeader.gameObject.SetActive( !PhotonNetwork.isMasterClient && config.customSettings && GameManager.GetInstance().GetCurrentMapData() != null );

        gameStyle.text = Texts.GetText("UI.Generic.GameStyleID."+config.gameStyle.ToString()).ToUpper();
        if (!squadSize.isFocused) squadSize.text = config.squadSize.ToString();
        if (!numBots.isFocused) numBots.text = config.botCount.ToString();
        botDifficulty.text = Texts.GetText("UI.Generic.BotDifficultyModifier."+config.botDifficulty.ToString()).ToUpper();
        xpSetting.text = Texts.GetText("UI.Generic.XPSetting."+config.enableXP.ToString());
        // A zero respawn timer, frag limit, time limit or fire percentage is shown as the
        // localized OFF text instead of 0.
        if (!respawn.isFocused) respawn.text = config.respawnTimer == 0 ? Texts.GetText("UI.Generic.OFF") : Utilities.SecToTime(config.respawnTimer); 
        if (!rounds.isFocused) rounds.text = config.numberOfRounds.ToString();
        if (!fragLimit.isFocused) fragLimit.text = config.fragLimit == 0 ? Texts.GetText("UI.Generic.OFF") : config.fragLimit.ToString();
        if (!timeLimit.isFocused) timeLimit.text = config.timeLimit == 0 ? Texts.GetText("UI.Generic.OFF") : Utilities.SecToTime(config.timeLimit); 

        // hide difficulty setting if there are no AI players in the game
        bool hasAIPlayers = GameManager.GetInstance().GetAIPlayerCount() > 0;
        difficultyModifierHeader.gameObject.SetActive(hasAIPlayers);
        difficultyModifierGroup.gameObject.SetActive(hasAIPlayers);
        for ( int i = 0; i < difficultyImages.Length; i++ ) {
            // Exactly one difficulty image is active, the one whose index equals the difficulty
            // modifier, and none are active when there are no AI players.
            difficultyImages[i].gameObject.SetActive( hasAIPlayers && i == (int)(config.difficultyModifier) );
        }

        if (!friendlyFire.isFocused) friendlyFire.text = config.friendlyFirePercent == 0 ? Texts.GetText("UI.Generic.OFF") : config.friendlyFirePercent.ToString();
        if (!hostileFire.isFocused) hostileFire.text = config.hostileFirePercent == 0 ? Texts.GetText("UI.Generic.OFF") : config.hostileFirePercent.ToString();
        instantDeath.text = config.instantDeath ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF");
        lateJoin.text = Texts.GetText("UI.Generic.LateJoinSetting."+config.lateJoinAllowed.ToString());
        spectatorsEnabled.text = config.spectatorsEnabled ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF");
        competitiveObservers.text = config.competitiveObservers ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF");
        // An hour of -1 is shown as the localized Random text, and any other value as the hour
        // number.
        if (!timeOfDay.isFocused) timeOfDay.text = ( config.hourOfDay == -1 ? Texts.GetText("UI.Generic.Random") : config.hourOfDay.ToString() ); 

        // Each setting row is hidden through the input field's parent for game styles that do not
        // use it. For example, Cooperative hides rounds, time limit and frag limit.
        rounds.transform.parent.gameObject.SetActive( config.gameStyle != GameStyleID.Cooperative && config.gameStyle != GameStyleID.TeamDeathMatch && config.gameStyle != GameStyleID.FreeForAll );
        timeLimit.transform.parent.gameObject.SetActive( config.gameStyle != GameStyleID.Cooperative );
        fragLimit.transform.parent.gameObject.SetActive( config.gameStyle != GameStyleID.Cooperative && config.gameStyle != GameStyleID.LastTeamStanding );
        // Respawn is shown only when the timer is above zero and the style is one of the listed
        // respawning styles.
        respawn.transform.parent.gameObject.SetActive( config.respawnTimer > 0 && (config.gameStyle == GameStyleID.FreeForAll || config.gameStyle == GameStyleID.CaptureTheGas || config.gameStyle == GameStyleID.TeamDeathMatch || config.gameStyle == GameStyleID.Territory || config.gameStyle == GameStyleID.Custom_maps ));

        // Last Team Standing relabels the time limit as a per-round limit, and Team Deathmatch
        // relabels the frag limit as a team limit.
        timeLimitLabel.text = config.gameStyle == GameStyleID.LastTeamStanding ? Texts.GetText("UI.Room.Settings.RoundTimeLimit") : Texts.GetText("UI.Room.Settings.TimeLimit");
        fragLimitLabel.text = config.gameStyle == GameStyleID.TeamDeathMatch ? Texts.GetText("UI.Room.Settings.TeamFragLimit") : Texts.GetText("UI.Room.Settings.FragLimit");
    }

    // ... Button Functions ... //
    public void ToggleCustomSettings() {
        if (GameManager.GetInstance().GetCurrentMapData() == null) {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Room.MapStillDownloadingError"), DialogType.OkMessage);
            return;
        }

        // The warning is shown once per machine. After the first time, only the presence of the
        // PlayerPrefs key is checked, and its stored value is an empty string.
        if ( !config.customSettings && !PlayerPrefs.HasKey( "ShownCustomSettingsWarningAlready" ) ) {
            PlayerPrefs.SetString( "ShownCustomSettingsWarningAlready", string.Empty );
            PlayerPrefs.Save();
            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Room.customSettingsWarning"));
        }
        config.customSettings = !config.customSettings;
        // Turning custom settings off replaces the whole config with a clone of the map's
        // recommended setting but keeps the chosen game style.
        if (!config.customSettings) {
            ServerConfig c = GameManager.GetInstance().GetCurrentMapData().GetRecommendedSetting().LazyClone<ServerConfig>();
            c.gameStyle = config.gameStyle;
            config = c;
        }
        GameManager.GetInstance().SetServerConfig(config);

        // After the config is stored, server info is refreshed and AI players are added or removed
        // to match the new settings.
        GameManager.GetInstance().UpdateServerInfo();
        GameManager.GetInstance().AddRemoveAIPlayersAsNecessary();
    }

    /// <summary>
    /// Unparseable text leaves value at 0, and the result is clamped to 0 through 6. For example,
    /// "9" becomes 6.
    /// </summary>
    public void SetSquadSize(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 6);
        config.squadSize = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    public void RollSquadSize(int delta) {
        // Holding either Shift key makes each step 10. For example, from 2 with delta +1 and
        // Shift, 12 is clamped to 6.
        int value = config.squadSize + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 0, 6);
        config.squadSize = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Typed bot counts are clamped to 0 through 6, and AI players are then adjusted to the new
    /// count.
    /// </summary>
    public void SetBotCount(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 6);
        config.botCount = value;
        GameManager.GetInstance().SetServerConfig(config);
        GameManager.GetInstance().AddRemoveAIPlayersAsNecessary();
    }
    public void RollBotCount(int delta) {
        int value = config.botCount + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        // Rolled bot counts are clamped to 0 through 15, a wider range than the typed path allows.
        value = Mathf.Clamp(value, 0, 15);
        config.botCount = value;
        GameManager.GetInstance().SetServerConfig(config);
        GameManager.GetInstance().AddRemoveAIPlayersAsNecessary();
    }
    /// <summary>
    /// Cycles through the enum values with wraparound. With three values, index 2 plus 1 gives 0,
    /// and index 0 minus 1 gives -1 % 3 = -1, which is reset to 2.
    /// </summary>
    public void RollBotDifficulty(int delta) {
        ServerConfig.BotDifficultyModifier[] values = Utilities.GetEnumValues<ServerConfig.BotDifficultyModifier>();
        int i = System.Array.IndexOf(values, config.botDifficulty);
        int newI = (i + delta) % values.Length;
        if ( newI < 0 ) {
            newI = values.Length - 1;
        }
        // The new index is cast straight to the enum, so this relies on the enum's values being 0
        // through Length-1 in order.
        config.botDifficulty = (ServerConfig.BotDifficultyModifier)newI;

        GameManager.GetInstance().SetServerConfig(config);
    }
    
    /// <summary>
    /// Cycles the XP setting with the same wrap rule as RollBotDifficulty.
    /// </summary>
    public void RollXP( int delta ) {
        ServerConfig.XPSetting[] values = Utilities.GetEnumValues<ServerConfig.XPSetting>();
        int i = System.Array.IndexOf(values, config.enableXP);
        int newI = (i + delta) % values.Length;
        if ( newI < 0 ) {
            newI = values.Length - 1;
        }
        config.enableXP = (ServerConfig.XPSetting)newI;

        GameManager.GetInstance().SetServerConfig(config);
    }

    /// <summary>
    /// Utilities.TimeToSec parses the typed time, and the result is clamped to 1 through 9999
    /// seconds, so a respawn timer of zero cannot be entered here.
    /// </summary>
    public void SetRespawnTime(string valueStr) {
        int value = Utilities.TimeToSec(valueStr);
        value = Mathf.Clamp(value, 1, 9999);
        config.respawnTimer = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Steps the respawn timer by 1 second, or 10 with Shift, staying within 1 through 9999.
    /// </summary>
    public void RollRespawnTime(int delta) {
        int value = config.respawnTimer + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 1, 9999);
        config.respawnTimer = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Rounds are clamped to 1 through 999 before the cast to short, so the cast cannot overflow.
    /// </summary>
    public void SetRounds(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 1, 999);
        config.numberOfRounds = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    public void RollRounds(int delta) {
        int value = config.numberOfRounds + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 1, 999);
        config.numberOfRounds = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// A frag limit of 0 is allowed and is shown as OFF by UpdateSettings.
    /// </summary>
    public void SetFragLimit(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 999);
        config.fragLimit = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    public void RollFragLimit(int delta) {
        int value = config.fragLimit + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 0, 999);
        config.fragLimit = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// A time limit of 0 is allowed and is shown as OFF. The 9999 upper bound fits in the short
    /// field.
    /// </summary>
    public void SetTimeLimit(string valueStr) {
        int value = Utilities.TimeToSec(valueStr);
        value = Mathf.Clamp(value, 0, 9999);
        config.timeLimit = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    public void RollTimeLimit(int delta) {
        int value = config.timeLimit + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 0, 9999);
        config.timeLimit = (short)value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Typed fire percentages may be any value from 0 to 200, not only the multiples of 25 that
    /// rolling produces.
    /// </summary>
    public void SetFriendlyFire(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 200);
        config.friendlyFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    /// <summary>
    /// Cycles the difficulty modifier with wraparound. UpdateSettings shows the matching entry of
    /// difficultyImages.
    /// </summary>
    public void RollDifficultyModifier( int delta ) {
        ServerConfig.DifficultyModifier[] values = Utilities.GetEnumValues<ServerConfig.DifficultyModifier>();
        int i = System.Array.IndexOf(values, config.difficultyModifier);
        int newI = (i + delta) % values.Length;
        if ( newI < 0 ) {
            newI = values.Length - 1;
        }
        config.difficultyModifier = (ServerConfig.DifficultyModifier)newI;

        GameManager.GetInstance().SetServerConfig(config);
    }

    /// <summary>
    /// Steps by 25 and snaps down to a multiple of 25 through integer division. For example, 60
    /// plus 25 is 85, which becomes 75, and 10 minus 25 is -15, which divides to 0.
    /// </summary>
    public void RollFriendlyFire(int delta) {
        int value = (config.friendlyFirePercent + delta * 25) / 25 * 25;
        value = Mathf.Clamp(value, 0, 200);
        config.friendlyFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    public void SetHostileFire(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 200);
        config.hostileFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Uses the same 25-percent stepping and 0 through 200 clamp as RollFriendlyFire.
    /// </summary>
    public void RollHostileFire(int delta) {
        int value = (config.hostileFirePercent + delta * 25) / 25 * 25;
        value = Mathf.Clamp(value, 0, 200);
        config.hostileFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Flips instant death and refreshes server info. Late join and spectators below refresh it as
    /// well.
    /// </summary>
    public void RollInstantDeath() {
        config.instantDeath = !config.instantDeath;
        GameManager.GetInstance().SetServerConfig(config);
        GameManager.GetInstance().UpdateServerInfo();
    }
    public void RollLateJoin( int delta ) {
        ServerConfig.LateJoinSetting[] values = Utilities.GetEnumValues<ServerConfig.LateJoinSetting>();
        int i = System.Array.IndexOf(values, config.lateJoinAllowed);
        int newI = (i + delta) % values.Length;
        if ( newI < 0 ) {
            newI = values.Length - 1;
        }
        config.lateJoinAllowed = (ServerConfig.LateJoinSetting)newI;

        GameManager.GetInstance().SetServerConfig(config);
        GameManager.GetInstance().UpdateServerInfo();
    }
    /// <summary>
    /// Flipping spectators also changes UpdateTeamList, which adds or drops the spectator row on
    /// the next frame.
    /// </summary>
    public void RollSpectators() {
        config.spectatorsEnabled = !config.spectatorsEnabled;

        GameManager.GetInstance().SetServerConfig(config);
        GameManager.GetInstance().UpdateServerInfo();
    }
    public void RollCompetitiveObservers() {
        config.competitiveObservers = !config.competitiveObservers;
        
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Unparseable text such as the Random label parses as 0. Typed values are clamped to 0 through
    /// 23, so only RollTimeOfDay can set -1.
    /// </summary>
    public void SetTimeOfDay(string valueStr) {
        int value = 0;
        int.TryParse(valueStr, out value);

        // setting for time of day is -1 for random, or [0, 23]
        if (value < 0)
            value = 0;
        if (value > 23)
            value = 23;

        config.hourOfDay = value;
        GameManager.GetInstance().SetServerConfig(config);
    }
    /// <summary>
    /// Steps by 1 hour, or 5 with Shift, and wraps across the -1 Random slot. For example, 23 plus
    /// 1 gives -1, -1 minus 1 gives 23, and 22 plus 5 gives 27, which also becomes -1.
    /// </summary>
    public void RollTimeOfDay(int delta) {
        int value = config.hourOfDay + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 5 : 1);
        if (value < -1)
            value = 23;
        if (value > 23)
            value = -1;
        
        config.hourOfDay = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    /// <summary>
    /// Sends non-empty input as this player's chat message, then clears the field and refocuses it
    /// so typing can continue.
    /// </summary>
    public void SendChatMessage() {
        if ( chatInput.text != null && chatInput.text.Length > 0 ) {
            GameManager.GetInstance().SendChatMessage( chatInput.text, false, PhotonNetwork.player );
            chatInput.text = string.Empty;
            chatInput.ActivateInputField();
            chatInput.Select();
        }
    }
    private IEnumerator MoveTextEnd_NextFrame() {
        // Yielding 0 waits one frame before moving the caret to the end of the text.
        yield return 0; // Skip the first frame in which this is called.
        chatInput.MoveTextEnd( false );
    }

    /// <summary>
    /// Lets the player toggle ready only when map data is loaded and its CRC matches the server's.
    /// </summary>
    public void ToggleReady() {
        bool mapDownloadCompleted = GameManager.GetInstance().GetCurrentMapData() != null;
        bool mapCrcMatches = true;
        // The CRC check applies only when the server has sent a nonzero CRC. A server CRC of 0
        // never blocks readying.
        if (GameManager.GetInstance().GetCurrentMapData() != null && GameManager.GetInstance().serverMapCrc != 0 && GameManager.GetInstance().currentMapData.crc32 != GameManager.GetInstance().serverMapCrc) {
            mapCrcMatches = false;
        }
        if (!mapDownloadCompleted) {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Room.MapStillDownloadingError"), DialogType.OkMessage);
        } else if (!mapCrcMatches) {
            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.MapCrcMismatch"));
        } else {
            GameManager.GetInstance().ToggleReady( PhotonNetwork.player );
        }
    }

    /// <summary>
    /// Leaves at once without the confirmation dialog. It disconnects, tears down the screen as if
    /// going to the lobby, and opens the lobby.
    /// </summary>
    public void LeaveRoom() {
        GameManager.Disconnect();

        CloseInternal( GUIManager.GUIScreen.lobby );
        GUIManager.GetInstance().CloseDialog();
        GUIManager.GetInstance().OpenNextScreen( getScreenEnum(), GUIManager.GUIScreen.lobby );
    }

    /// <summary>
    /// Uses the team index on the clicked row, -1 for auto-assign or free-for-all and -2 for
    /// spectators, and changes teams only if GameManager allows joining.
    /// </summary>
    public void SetTeam( RoomTeamListTeamElement team ) {
        int newTeam = team.teamData.teamIndex;
        if ( GameManager.GetInstance().CanJoinTeam( newTeam ) ) {
            GameManager.GetInstance().SetTeam( newTeam, PhotonNetwork.player);
        }
    }

    /// <summary>
    /// Cycles this player's role within the team's roles list and then back to -1. With three roles
    /// the order is 0, 1, 2, -1, 0, because -1 is below the last index and steps to 0.
    /// </summary>
    public void ChangeRole( RoomTeamListPlayerElement player ) {
        // The player's team number is used directly as an index into the map's teams list.
        TeamData team = GameManager.GetInstance().GetCurrentMapData().teams[ player.playerInfo.team ];

        int newRoleIndex;
        if (player.playerInfo.role < team.roles.Count - 1) {
            newRoleIndex = player.playerInfo.role + 1;
        } else {
            newRoleIndex = -1; // auto-pilot/default
        }

        GameManager.GetInstance().SetRole( newRoleIndex, PhotonNetwork.player );
    }
}
