/*
 * Runs one level instance as a networked state machine over Photon. The master client moves
 * GameState from InLobby through Starting, Running and RoundOver to GameOver in Update. Other
 * clients mostly relay requests to it by RPC and mirror its state through OnPhotonSerializeView
 * and ReceivePlayerListUpdate. The players list of PlayerInfo is the shared hub: team, role,
 * readiness, load status, units and scores live there, and the spawn, scoring, chat and round-end
 * rules all read it. Match start, round restart and late-join replay run as coroutines.
 * AllocateSceneEntityNetworkIDs pairs view IDs with the static sceneEntities list by index, so
 * every client must register the same entities in the same order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using Photon;
using System;
using System.Linq;

/// <summary>
/// Game manager that handles the entire level instance state.
/// Game events are run from here as well as player management.
/// </summary>
[System.Serializable]
[RequireComponent(typeof(PhotonView))]
public partial class GameManager : Photon.MonoBehaviour
{
    /// <summary>
    /// special team ids
    /// negative ids are not used for players
    /// </summary>
    /// <value>Meaning that the player is joining a team that restricts access and cant join due to restricting features</value>

	public const int SPECTATORTEAM = -2;
	///<summary>Meaning that the player has not yet picked a team and should be auto assigned</summary>
	public const int AUTOSELECTTEAM = -1;
	///<summary> id denoting that the player is not part of any team and behaves as solo player</summary>
	public const int FFATEAM = -1;
	////// end of special team

	private bool matchStarted;
	/// <summary>
	/// Incremented by RoundStart on every client and compared with serverConfig.numberOfRounds in
	/// the RoundOver state. StartMatch and HandleStartMatch reset it to zero, and PlayerDefeat
	/// lowers it by one in solo missions.
	/// </summary>
	internal int roundCount;
	/// <summary>
	/// Active match settings. The online host starts with defaults and then takes the loaded map's
	/// recommended settings. Other clients hold a freshly constructed ServerConfig until
	/// ReceiveUpdatedConfig replaces it.
	/// </summary>
	internal ServerConfig serverConfig;
	/// <summary>
	/// Seconds left in the round. RoundStart sets it from serverConfig.timeLimit. The master counts
	/// it down only while timeLimit is above zero, and clients receive it truncated to whole
	/// seconds.
	/// </summary>
	public float roundTimeLeftCounter;
	/// <summary>
	/// Pause between the end of a round and the next round or the end of the match, counted down in
	/// Update. EndRound sets it back to roundTimeOut.
	/// </summary>
	public float roundTimeOutCounter = roundTimeOut;

	/// <summary>
	/// The master changes it through SetState; clients overwrite it from the serialized stream.
	/// ProcessCampaignLogic also assigns GameOver directly.
	/// </summary>
	public GameState currentState;
	/// <summary>
	/// Published file ID of the selected map. IDs below MapCache.OFFICIAL_MAP_THRESHOLD are treated
	/// as official maps and larger ones as user content. Zero means no map is selected, and
	/// SetCurrentMap ignores it.
	/// </summary>
	public ulong currentMapId;
	/// <summary>
	/// Tells MapCache where to read a non-campaign map from. SetCurrentMap, SetCurrentMapData and
	/// LoadSavedState set it.
	/// </summary>
	public MapDataLocation currentMapLocation;
	/// <summary>
	/// Set to null when the campaign location changes, and restored from a save by mission name.
	/// </summary>
	public CampaignLocation nextSuggestedLocation;
	/// <summary>
	/// In campaign missions, this name and the mission name below select the map to read. An empty
	/// mission name makes LoadMapWhenAvailable start at the campaign's first location.
	/// </summary>
	public string curentCampaignName;
	public string curentCampaignMission;
	/// <summary>
	/// Null until LoadMapWhenAvailable reads a map. Wave processing, team relations, stat resets
	/// and round checks index into it directly, so they must only run with a map loaded.
	/// </summary>
	internal MapData currentMapData;
	/// <summary>
	/// CRC of the host's map, sent to clients as a string. Zero means unknown. The host adopts its
	/// own map's CRC the first time it reads the map, and clients compare it with the CRC of their
	/// local file.
	/// </summary>
	public uint serverMapCrc;

	/// <summary>
	/// True while a match-start or round-restart spawn sequence runs. Update will not start another
	/// one while it is set, and the disconnect and late-join routines wait on it before touching
	/// units. It is also streamed to clients.
	/// </summary>
	public bool spawningRoutinebusy;
	/// <summary>
	/// Makes the squad-pick timeout kick happen once per match; StartMatch clears it.
	/// </summary>
	private bool squadPickKickedYet;
	/// <summary>
	/// Length of the pause after a round ends, in seconds of game time.
	/// </summary>
	private const int roundTimeOut = 8;
	/// <summary>
	/// Realtime deadline set 60 seconds after the squad picker opens. GetSquadPickTimeLeft clamps
	/// the remainder at zero.
	/// </summary>
	internal float squadPickTimeOutTime;

	/// <summary>
	/// Bot and AI player IDs count down from here, so the first is -2, then -3, and so on. This
	/// keeps them apart from the real player IDs and from -1, which the IsEnemy and IsFriendly
	/// overloads treat as no player. Saves store the value so IDs continue after a load.
	/// </summary>
	private int last_AI_ID = -2;
	/// <summary>
	/// Full chat log; each message is appended on its own line, and chatChanged is raised for
	/// GetChatChanged.
	/// </summary>
	public string chatHistory = string.Empty;
	/// <summary>
	/// Timed in-game copies of chat and system messages. They are only added outside the lobby, and
	/// HandleOverheadMessages drops each one after its expiresAt.
	/// </summary>
	public List<ChatMessage> chatMessages = new List<ChatMessage>();
	/// <summary>
	/// Messages keyed by entity view ID. A passenger's messages are filed under its vehicle's view
	/// ID so they show above the vehicle.
	/// </summary>
	public Dictionary<int, List<ChatMessage>> overheadMessages = new Dictionary<int, List<ChatMessage>>();
	/// <summary>
	/// Raised whenever chatHistory grows; GetChatChanged reads and clears it in one call.
	/// </summary>
	public bool chatChanged;


	/// <summary>
	/// Component on the same GameObject, fetched in Awake; it reads map data and checks
	/// user-content downloads.
	/// </summary>
	private MapCache mapCache;

	/// <summary>
	/// Static registry of entities built during play, filled through RegisterBuiltEntity. It is
	/// destroyed at round restart and replayed to late joiners after their units.
	/// </summary>
	private static List<Entity> builtEntities = new List<Entity>();

	/// <summary>
	/// Cleared by RoundEndCleanup; UnitDestroyed removes a unit from it when the unit goes away.
	/// </summary>
	internal List<UnitController> deadBodies = new List<UnitController>();

	/// <summary>
	/// Territory kill switches sorted by territoryIndex in FindKillSwitches. Territory rounds are
	/// won once currentTerritoryIndex passes their count.
	/// </summary>
	internal List<Switch> territorySwitches = new List<Switch>();
	/// <summary>
	/// One-based index of the territory being fought over. Match start and EndRound set it back to
	/// 1, and OnKillSwitchStateChanged advances it. It also selects which Territory spawn points
	/// are usable.
	/// </summary>
	internal int currentTerritoryIndex;

	// preserved interlevel state
	internal Dictionary<string,int> campaignObjectiveStateStorage = new Dictionary<string, int>();
	/// <summary>
	/// Mission names already left. CanEnterWorldmapLocation blocks re-entry unless the location
	/// allows revisits.
	/// </summary>
	internal List<string> visitedLocations = new List<string>();

	/// <summary>
	/// Keeps the campaign exit dialog from reopening every frame. Either answer clears it, and it
	/// is only set again once the squad no longer meets the exit condition.
	/// </summary>
	private bool canTriggerExitDialog = true;
	/// <summary>
	/// The campaign location currently played. It is set from the campaign's first location or by
	/// ChangeCampaignLocation.
	/// </summary>
	internal CampaignLocation currentLocation;
	internal string dialogueHistory = string.Empty;
	/// <summary>
	/// Kept across locations and written to and read from saves.
	/// </summary>
	internal List<CharacterData> oldSquadMates = new List<CharacterData>();
	/// <summary>
	/// Where the squad sits on the campaign world map. It is taken from the location entered and
	/// restored from saves.
	/// </summary>
	internal Vector2 playerWorldMapPosition;
	/// <summary>
	/// Vehicles the squad rode when leaving the last location. SpawnCampaignVehicles rebuilds them
	/// at the next match start.
	/// </summary>
	internal List<CampaignVehicleData> currentCampaignVehicles = new List<CampaignVehicleData>();

	// All objectives of the current mission. Initilized from currentMapData.objectives on round start.
	public List<Objective> currentMissionObjectives;
	// All global objectives of current campaign. Initilized from currentMapData.campaignData.globalObjectives on round start.
	public List<Objective> currentGlobalObjectives;

	/// <summary>
	/// Found scene-wide in Awake rather than on this GameObject.
	/// </summary>
	private GUIManager guiManager;
	/// <summary>
	/// Sibling component; it is reset at round end, match end and destruction, and told when a
	/// round starts.
	/// </summary>
	private LOSManager LOSmanager;

	public GameMechanics gameMechanics;

	/// <summary>
	/// Published with the comment below as room properties by UpdateServerInfo.
	/// </summary>
	public string serverName;
	public string serverComment;

	/// <summary>
	/// If true this room should not be shown on "open games" list.
	/// This option should be used when playing privatley with friends.
	/// </summary>
	public bool hiddenRoom = false;
	/// <summary>
	/// Steam lobby tied to this room; CSteamID.Nil means none. Disconnect leaves the lobby and
	/// resets this to Nil.
	/// </summary>
	public static CSteamID lobbyID;

	/// <summary>
	/// View IDs allocated for scene entities when a match starts, index-matched to sceneEntities.
	/// LateJoinRoutine waits until this is non-null, and EndMatch releases the IDs and clears it.
	/// </summary>
	private int[] allocatedSceneIDs;
	/// <summary>
	/// Static registry of map-placed entities, filled by RegisterSceneEntity while a level loads.
	/// LoadLevel, EndMatch and OnDestroy clear it.
	/// </summary>
	private static List<Entity> sceneEntities = new List<Entity>();
	/// <summary>
	/// The unit subset of sceneEntities. These units are handed to players rather than spawned, and
	/// they are reset instead of destroyed at round restart and respawn.
	/// </summary>
	private static List<UnitController> sceneryUnits = new List<UnitController>();
	/// <summary>
	/// View IDs of scene units no player claimed. They are destroyed at match start, and the IDs
	/// are sent to late joiners so their copies are removed too.
	/// </summary>
	private static List<int> unclaimedUnits = new List<int>();

	/// <summary>
	/// Coroutine handles, together with the next three, kept so EndMatch can stop a spawn sequence
	/// that is still running.
	/// </summary>
	private Coroutine startMatchRoutine = null;
	private Coroutine spawPlayersRoutine = null;
	private Coroutine sceneEntitiesRoutine = null;
	private Coroutine roundEndRespawnRoutine = null;

	//////LATE-JOIN related//////

	/// <summary>
	/// Indicates if the client is in the late join process.
	/// </summary>
	public static bool lateJoining = false;

	/// <summary>
	/// Cleared by LateJoinSynchComplete once the host has finished replaying the world to this
	/// client.
	/// </summary>
	public static bool lateJoinSynching = false;

	/// <summary>
	/// Number of connected players whose status is LateJoining, meaning late joiners the host is
	/// still bringing up to date. Disconnected entries are skipped.
	/// </summary>
	public int LateJoinSynchThreadCount 
	{
		get
		{
			int count = 0;
			for (int i=0; i<players.Count; i++)
			{
				PlayerInfo p = players[i];
				if (p.status == PlayerStatus.LateJoining && !p.disconnected)
				{
					count++;
				}
			}
			return count;
		}
	}
	///////////////////

	/// <summary>
	/// Is this client deployed by matchmade room on steam
	/// </summary>
	public static bool matchMadeRoom;

	/// <summary>
	/// Denotes if this client is opening the map in the map editor.
	/// </summary>
	public static bool editorPlayTest = false;

	/// <summary>
	/// Every participant: humans, bots and AI team controllers. Humans have a photonPlayer; bots
	/// and AI have none and negative IDs. Disconnected entries stay in the list until EndMatch or
	/// the disconnect routine removes them, so most loops skip them by flag.
	/// </summary>
	internal List<PlayerInfo> players = new List<PlayerInfo>();

	/// <summary>
	/// Filled by FindSpawnPoints from the loaded scene; SpawnPlayer refills it when it is empty.
	/// </summary>
	private List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

	/// <summary>
	/// Exit zones that ProcessCampaignLogic checks, filled by FindExitZones for campaign missions.
	/// </summary>
	private List<GenericZone> exitZones = new List<GenericZone>();

	/// <summary>
	/// Returns the static GameManager instance object.
	/// Can return null.
	/// </summary>
	/// <returns>The instance.</returns>
	public static GameManager GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Set in Awake. OnDestroy clears it only when it still points at that object, so tearing down
	/// an older instance does not clear a newer one.
	/// </summary>
	private static GameManager instance;

	/// <summary>
	/// Runs on the host and on clients; each sets up its own local copy before Start sends any join
	/// RPC.
	/// </summary>
	private void Awake ()
	{
		Debug.Log("GameManager Awake");
		// The manager survives scene loads, menu to map and back, so the same instance holds
		// campaign state between missions.
		DontDestroyOnLoad(this.gameObject);
		instance = this;
		// MapCache, GameMechanics and LOSManager are expected as components on this same
		// GameObject.
		mapCache = GetComponent<MapCache>();
		gameMechanics = GetComponent<GameMechanics>();
		guiManager = (GUIManager) FindObjectOfType(typeof(GUIManager));
		LOSmanager = this.GetComponent<LOSManager>();

		this.currentState = GameState.InLobby;

		// Only an online host builds default settings and picks a map. Offline and client
		// instances get a plain ServerConfig and wait for the host's.
		if(PhotonNetwork.isMasterClient  && !PhotonNetwork.offlineMode)
		{
			Debug.Log("Initplayer");
			// The local player is added in both branches, so FindPlayerInfo(PhotonNetwork.player)
			// finds an entry from here on.
			this.players.Add(new PlayerInfo(PhotonNetwork.player));

			ServerConfig newServerConfig = new ServerConfig();
			newServerConfig.SetDefaultValues();
			this.serverConfig = newServerConfig;

			// The last hosted map ID comes from PlayerPrefs, with the first official cooperative
			// map as the fallback. The string is parsed with ulong.Parse, so a stored value that
			// is not a number throws here.
			ulong newMapId = ulong.Parse(PlayerPrefs.GetString("LastHostedMap", mapCache.GetAvailableOfficialMaps(GameStyleID.Cooperative)[0].publishedFileID.ToString()));
			// The ID alone picks the location: below the official threshold it is an official map,
			// otherwise user content.
			this.SetCurrentMap(newMapId < MapCache.OFFICIAL_MAP_THRESHOLD ? MapDataLocation.OfficialMaps : MapDataLocation.UGC, newMapId);
		}
        else
		{
			this.serverConfig = new ServerConfig();
			this.players.Add(new PlayerInfo(PhotonNetwork.player));
		}

		Debug.Log("Update steam status");
		if(GUIManager.GetInstance() != null)
		{
			GUIManager.GetInstance().lobby.SetSteamStatus("ingame");
		}

		// A late joiner may already hold the map data from the lobby. Loading it here sets up
		// objectives before Start sends LateJoinRequest, and it needs GUIManager to exist.
		if(lateJoining && GUIManager.GetInstance().lobby.lateJoinMapData != null)
		{
			Debug.Log("LateJoin Preload map data");
			this.currentMapData = GUIManager.GetInstance().lobby.lateJoinMapData;
			this.currentMapId = currentMapData.publishedFileID;
			this.currentMapLocation = this.currentMapData.mapDataLocation;
			ResetObjectives();
		}
	}

	/// <summary>
	/// Start runs after every Awake, so the local entry and config exist when the join request goes
	/// out.
	/// </summary>
	private void Start ()
	{
		// Clients announce themselves to the host. Late joiners take the replay path and others
		// the lobby path, and the host answers with JoinResponse, LateJoinResponse or Kicked.
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			if(lateJoining)
				photonView.RPC("LateJoinRequest", PhotonTargets.MasterClient);
			else
				photonView.RPC("JoinRequest", PhotonTargets.MasterClient);

			// Sends the queued RPC right away instead of waiting for the next send tick.
			PhotonNetwork.SendOutgoingCommands();
		}

		// These singletons are added to this view's observed components, so they are serialized
		// alongside the manager.
		photonView.ObservedComponents.Add(SteamAchievements.GetInstance());
		photonView.ObservedComponents.Add(MissionManager.GetInstance());

		// StartMatch skips LoadLevel for late joiners, so the scene lookups MapLoaded would do
		// happen here instead.
		if(lateJoining) 
		{
			FindSpawnPoints();
			if (serverConfig.gameStyle == GameStyleID.Territory)
			{
				FindKillSwitches();
			}
			if (serverConfig.gameStyle == GameStyleID.CampaignMission)
			{
				FindExitZones();
			}
		}
	}

	private void OnDestroy()
	{
		// Clears the static reference only if no newer instance has replaced it.
		if(instance == this)
		{
			instance = null;
		}
		// Static flags outlive this object, so they are reset for the next session.
		lateJoining = false;

		if(AssetDB.GetInstance() != null)
		{
			AssetDB.GetInstance().CleanUp();
		}
		LOSmanager.Reset();
		// The static registries are cleared for the same reason; otherwise the next level would
		// start with entities from this one.
		GameManager.sceneEntities.Clear();
		GameManager.sceneryUnits.Clear();
		GameManager.unclaimedUnits.Clear();
		overheadMessages.Clear();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// Steam status goes back to online only when the GUI and Steam are both still up.
		if (GUIManager.GetInstance() != null && SteamManager.Initialized)
		{
			GUIManager.GetInstance().lobby.SetSteamStatus("online");
		}
		GameManager.editorPlayTest = false;
	}

	/// <summary>
	/// Runs on every client. Only the master advances the state machine and broadcasts the player
	/// list.
	/// </summary>
	public void Update () 
	{
		// Message expiry and respawn countdowns run on every client, before the master-only state
		// logic.
		HandleOverheadMessages ();
		HandleRespawn();
		if(PhotonNetwork.isMasterClient)
		{
			switch(this.currentState)
			{
				case GameState.InLobby:
					// In the lobby the match starts once every connected player is ready, checked
					// only when the 'LobbyLaunch' interval of 0.25 unscaled seconds allows.
					if(this.IsEveryoneReady() && Utilities.EveryUnscaledXSeconds("LobbyLaunch", 0.25f))
					{
						StartMatch();
					}
					break;
				case GameState.Starting:
					// Once every connected entry reports levelLoaded, the start sequence runs.
					// spawningRoutinebusy is raised before the coroutine starts, so the next frame
					// cannot start a second one.
					if(this.IsEveryoneLoaded())
					{
						if(!spawningRoutinebusy)
						{
							spawningRoutinebusy = true;
							startMatchRoutine = StartCoroutine(HandleStartMatch());
						}
					}
					else if(GetSquadPickTimeLeft() <= 0 && !squadPickKickedYet && serverConfig.squadSize > 0 && serverConfig.gameStyle != GameStyleID.SoloMission && serverConfig.gameStyle != GameStyleID.CampaignMission)
					{
						squadPickKickedYet = true;
						Debug.Log("Squad pick timeout disconnect");

						List<PlayerInfo> toDisconnect = new List<PlayerInfo>();

						for(int i=0; i<this.players.Count; i++)
						{
							PlayerInfo p = this.players[i];
							// A player is kicked only if connected, not spectating, without
							// characters, not late joining, and still in PickingSquad.
							if(p.photonPlayer != null && p.team != GameManager.SPECTATORTEAM && p.characters.Count == 0 && p.lateJoinRoutine == null && p.status == PlayerStatus.PickingSquad)
							{
								toDisconnect.Add(p);
							}
						}

						foreach(PlayerInfo info in toDisconnect)
						{
							// If the host itself timed out, it leaves and returns to the lobby
							// with the host-left message. Other players get Kicked with reason 1
							// and their connection is closed.
							if(PhotonNetwork.player.Equals(info.photonPlayer))
							{
								Disconnect();
								if(Application.loadedLevel != 1)
								{
									Application.LoadLevel("Menu");
								}
								guiManager.currentScreen.Close(GUIManager.GUIScreen.lobby, true);
								guiManager.OpenNextScreen(guiManager.currentScreen.getScreenEnum(), GUIManager.GUIScreen.lobby);
								guiManager.ShowMessage(Texts.GetText("UI.Lobby.HostDisconnected"));
							}else {
								photonView.RPC("Kicked", info.photonPlayer, 1);
								PhotonNetwork.CloseConnection(info.photonPlayer);
							}
							// Marked disconnected so the ready, load and team counts ignore them
							// from now on.
							info.disconnected = true;
						}
					}
					break;
				case GameState.Running:
					// Time only runs down when a limit is set. With a limit of zero the counter is
					// left alone and IsTimeLimitReached never fires.
					if(this.serverConfig.timeLimit > 0)
					{
						this.roundTimeLeftCounter -= Time.deltaTime;
					}

					RoundEndReason reason;
					// HandleRoundEnd picks and notifies winners before EndRound switches to
					// RoundOver.
					if ((reason = this.IsRoundOver()) != RoundEndReason.None)
					{
						HandleRoundEnd(reason);
						EndRound();
					}else {
						// While the round lasts, wave spawning advances; campaign missions also
						// check the exit and defeat conditions.
						ProcessWaveSystems();
						if( serverConfig.gameStyle == GameStyleID.CampaignMission)
						{
							ProcessCampaignLogic();
						}
					}
					break;
				case GameState.RoundOver:
					// Campaign missions never leave RoundOver through this timer.
					if( serverConfig.gameStyle != GameStyleID.CampaignMission)
					{
						this.roundTimeOutCounter -= Time.deltaTime;
						// After the pause, the match ends if roundCount has reached
						// numberOfRounds; otherwise the next round is respawned. With
						// numberOfRounds 3, the third RoundStart sets roundCount to 3, so the
						// pause after that round ends the match.
						if(this.roundTimeOutCounter <= 0 && !spawningRoutinebusy)
						{
							if(this.roundCount >= this.serverConfig.numberOfRounds)
							{
	 							this.matchStarted = false;
								this.SetState(GameState.GameOver);
								// EndMatch is a coroutine RPC that runs on every client, the host
								// included.
								this.photonView.RPC("EndMatch", PhotonTargets.All);
							}
							else if(!spawningRoutinebusy){
								roundEndRespawnRoutine = StartCoroutine(HandleRoundEndRespawn());
							}
						}
					}
					break;
				case GameState.GameOver:
					break;
			}

			// The player list is broadcast once a second on top of the event-driven updates, so
			// clients catch up on any update they missed.
			if(Utilities.EveryUnscaledXSeconds("PlayerListUpdate", 1f))
			{
				SendPlayerListUpdate();
			}
		}

		// Runs every frame on every client. Once a map is loaded it only does the lobby progress
		// top-up.
		LoadMapWhenAvailable();

		// While the load screen shows, this client reports its load percentage to the host every
		// 0.5 seconds.
		if(guiManager != null && guiManager.GetCurrentScreen() == GUIManager.GUIScreen.loadScreen && Utilities.EveryXSeconds("MapLoadProgress", 0.5f))
		{
			photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, PhotonNetwork.player, (int)LoadingScreenUI.progress);
		}
	}

	/// <summary>
	/// Polled from Update. SetCurrentMap and ChangeCampaignLocation set currentMapData to null, and
	/// this then reads the new map once it can.
	/// </summary>
	internal void LoadMapWhenAvailable()
	{
		if(currentMapData == null)
		{
			// The map is readable when it is downloaded user content, any official ID, or an
			// editor play test.
			if( (currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD && mapCache.IsUGCMapAvailable(currentMapId)) ||
				currentMapId < MapCache.OFFICIAL_MAP_THRESHOLD || GameManager.editorPlayTest)
			{
				if ( serverConfig.gameStyle == GameStyleID.CampaignMission )
				{
					// With no mission chosen yet, the campaign definition supplies the first
					// location, its world map position, and a single starting character that
					// replaces the local squad.
					if (this.curentCampaignMission == null || this.curentCampaignMission.Length == 0)
					{
						// Play tests read from MyCampaigns; otherwise the ID threshold picks user
						// or official campaigns.
						CampaignData data = mapCache.ReadCampaignDefinitionData(editorPlayTest ? MapDataLocation.MyCampaigns : (currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD ? MapDataLocation.UGCCampaign : MapDataLocation.OfficialCampaigns), currentMapId, curentCampaignName);
						this.curentCampaignMission = data.locations [0].missionName;
						this.playerWorldMapPosition = data.locations [0].worldMapPosition;
						this.currentLocation = data.locations [0];

						PlayerInfo me = this.FindPlayerInfo(PhotonNetwork.player);
						me.characters.Clear();
						me.characters.Add(data.playerCharacter);
					}

					// The mission map also comes from MyCampaigns when running inside the Unity
					// editor, unlike the definition read above.
					currentMapData = mapCache.ReadMapData(editorPlayTest || Application.isEditor ? MapDataLocation.MyCampaigns : (currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD ? MapDataLocation.UGCCampaign : MapDataLocation.OfficialCampaigns), currentMapId, curentCampaignMission, curentCampaignName);
				}else if(currentMapId != 0){
					currentMapData = mapCache.ReadMapData(currentMapLocation, currentMapId, string.Empty, string.Empty);
					// Reports 100% right after the read, since the read finishes within this call.
					photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, PhotonNetwork.player, 100); //In case progress updates are way slow, like on official levels
					Debug.Log(currentMapId < MapCache.OFFICIAL_MAP_THRESHOLD ? "ReadOfficialMapData" : "ReadUGCMapData");
				}

				// A failed read leaves currentMapData null, so the next frame tries again; from
				// the main menu the selection is dropped instead.
				if(currentMapData == null)
				{ // If in menu - Unset the selected map ID
					if(GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.MainMenu)
						currentMapId = 0;

					return;
				}

				// On the host, the map's recommended settings become the room config and are
				// broadcast. Teams are then cleared and AI controllers re-evaluated for the new
				// map.
				ServerConfig mapServerConfig = Utilities.LazyClone<ServerConfig>(currentMapData.GetRecommendedSetting());

				if(PhotonNetwork.isMasterClient)
				{
					SetServerConfig(mapServerConfig);
					this.ClearTeams();
					this.AddRemoveAIPlayersAsNecessary();
					UpdateServerInfo();
				}

				// Map tips, when present, are posted as a system message wrapped in blank lines,
				// with the map name placed in the header text.
				string mapTips = currentMapData.GetFormattedMapTips(true);
				if(mapTips != null && mapTips.Length > 0)
				{
					mapTips = "\n\n" + Texts.GetText("UI.Room.MapTipsHeader").Replace("{MAPNAME}", currentMapData.name) + mapTips + "\n\n";
					ReceiveSystemMessage(mapTips);
				}

				// A known host CRC that differs from the local file warns the user, with different
				// text for host and client. A client that is already ready is then toggled back to
				// not ready.
				if(serverMapCrc != 0 && currentMapData.crc32 != serverMapCrc)
				{
					guiManager.ShowMessage(Texts.GetText(PhotonNetwork.isMasterClient ? "UI.Generic.MapCrcMismatchHost" : "UI.Generic.MapCrcMismatch"));

					//if player is ready without map downloaded on regular client, unready it
					if(PhotonNetwork.isNonMasterClientInRoom && FindPlayerInfo(PhotonNetwork.player) != null && FindPlayerInfo(PhotonNetwork.player).ready)
					{
						Debug.Log("Unready client with invalid map");
						ToggleReady(PhotonNetwork.player);
					}
				}else if(serverMapCrc == 0 && PhotonNetwork.isMasterClient) {
					serverMapCrc = currentMapData.crc32;
				}

			}
		}else
		{
			// With the map already loaded in the lobby, the host is told this player is at 100%
			// even if progress reports were sparse. The local copy is set too, so this is sent
			// only once.
			if(currentMapData != null && this.currentState == GameState.InLobby && FindPlayerInfo(PhotonNetwork.player) != null && FindPlayerInfo(PhotonNetwork.player).mapLoadProgress < 100)
			{ //In case progress updates are way slow, like on official levels
				GameManager.GetInstance().photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, PhotonNetwork.player, 100);
				GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).mapLoadProgress = 100;
			}
		}
	}

	/// <summary>
	/// Master-only match start. Scene IDs are allocated before anything spawns, players spawn
	/// before scene units are handed out, and only after that can unclaimed scene units be found by
	/// their initialised flag.
	/// </summary>
	private IEnumerator HandleStartMatch()
	{
		this.spawningRoutinebusy = true;
		ResetStats();
		this.currentTerritoryIndex = 1;
		this.roundCount = 0;

		// Allocates one view ID per scene entity and tells every client to apply them and
		// initialise the entities.
		AllocateSceneEntityNetworkIDs();

		yield return null;

		// Statuses are set for humans who are not late joining; bots and AI keep Ready.
		SetAllPlayerStatus(PlayerStatus.Spawning);

		// The handle is stored so EndMatch can stop the spawn halfway.
		spawPlayersRoutine = StartCoroutine(SpawnAllPlayers());
		yield return spawPlayersRoutine;

		sceneEntitiesRoutine = StartCoroutine(AssignSceneUnitsToPlayers());
		yield return sceneEntitiesRoutine;

		// Scene units still uninitialised after assignment belong to no player and are removed
		// over the network.
		DestroyUnclaimedSceneUnits();
		yield return null;

		// Campaign vehicles are rebuilt after the squad has spawned, because passengers are looked
		// up by unit index.
		if( this.serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			// spawn vehicles that were driven from previous locations
			yield return StartCoroutine(SpawnCampaignVehicles());
		}

		// Wave counts are sized with the human count at this moment.
		ResetWaveSystems();
		// The state becomes Running and spawningRoutinebusy drops only after all spawning is done.
		this.SetState(GameState.Running);
		this.matchStarted = true;
		this.spawningRoutinebusy = false;

		SetAllPlayerStatus(PlayerStatus.Playing);
		UpdateServerInfo();
		// Campaign, solo and tutorial maps skip MapLoaded's screen switch, so the host shows the
		// in-game screen here.
		if(this.serverConfig.gameStyle == GameStyleID.CampaignMission || this.serverConfig.gameStyle == GameStyleID.SoloMission || Tutorial.GetInstance() != null)
		{
			guiManager.SetCurrentScreen(GUIManager.GUIScreen.ingame);
		}

		// RoundStart on every client raises roundCount, sets the round timer and resets
		// objectives.
		this.photonView.RPC("RoundStart", PhotonTargets.All);
		ScriptEngine.GetInstance().OnRoundStarted();
	}

	/// <summary>
	/// Next round on the same map. Scene units are reset rather than destroyed, built entities and
	/// dropped items are removed, and players respawn.
	/// </summary>
	private IEnumerator HandleRoundEndRespawn()
	{
		this.spawningRoutinebusy = true;
		SetAllPlayerStatus(PlayerStatus.Spawning);
		// Clients clear input, GUI, line of sight, decals, messages, objectives and wave systems.
		this.photonView.RPC("RoundEndCleanup", PhotonTargets.All);

		yield return StartCoroutine(CleanUpUnits());
		yield return StartCoroutine(CleanUpItems(true));
		CleanUpBuiltEntities();
		// Clears per-round kills, assists and deaths and empties every units list. deathsTotal and
		// killsTotal keep counting across rounds.
		ResetKillDeaths();
		yield return StartCoroutine(ResetSceneEntities());

		if(PhotonNetwork.isMasterClient)
		{
			// Each BalanceBots call moves bots only from the single largest team to the single
			// smallest one that has room. The second call recounts and can move bots between
			// another pair.
			BalanceBots();
			BalanceBots();
		}

		yield return StartCoroutine(SpawnAllPlayers());
		yield return StartCoroutine(AssignSceneUnitsToPlayers());
		yield return null;

		this.photonView.RPC("RoundStart", PhotonTargets.All);
		// Players go to Playing and wave systems are reset before the state goes back to Running.
		SetAllPlayerStatus(PlayerStatus.Playing);
		this.spawningRoutinebusy = false;

		ResetWaveSystems();
		this.SetState(GameState.Running);
		ScriptEngine.GetInstance().OnRoundStarted();

		System.GC.Collect();
	}

	/// <summary>
	/// Starts the pause before the next round and rewinds the territory index. Called after
	/// HandleRoundEnd and from TeamVictory.
	/// </summary>
	public void EndRound()
	{
		this.roundTimeOutCounter = roundTimeOut;
		SetState(GameState.RoundOver);
		this.currentTerritoryIndex = 1;
	}

	/// <summary>
	/// Runs on every client so timers count down locally, but only the master starts a respawn when
	/// one reaches zero. A living player's timer is zeroed. A dead player whose timer is already
	/// zero is left alone until UnitDied, KillAllUnits or a similar path sets it.
	/// </summary>
	private void HandleRespawn()
	{
		if(this.serverConfig.respawnTimer > 0 && this.currentState == GameState.Running)
		{
			for(int i=0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(IsPlayerAlive(info))
				{
					info.respawnTimer = 0;
				}else if(info.respawnTimer > 0)
				{
					info.respawnTimer -= Time.deltaTime;
					if(PhotonNetwork.isMasterClient && info.respawnTimer <= 0)
					{
						// Zeroed before the coroutine starts so the next frame cannot start a
						// second respawn for the same player.
						info.respawnTimer = 0;
						StartCoroutine(RespawnPlayer(info));
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears per-round and total stats for every entry, and every team's wins. Needs
	/// currentMapData.
	/// </summary>
	private void ResetStats()
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			info.deaths = 0;
			info.deathsTotal = 0;
			info.score = 0;
			info.kills = 0;
			info.assists = 0;
			info.killsTotal = 0;
		}
		foreach(TeamData team in currentMapData.teams)
		{
			team.wins = 0;
		}
	}

	/// <summary>
	/// Master-only, each frame of a running round. Each active system works on one wave at a time.
	/// The wave's timer counts up to delayBeforeWave and is then set to spawnRate, so the first
	/// burst comes on the next frame. After that, every spawnRate seconds, a burst of up to
	/// burstCount characters is drawn at random from the entities with counts left.
	/// </summary>
	private void ProcessWaveSystems()
	{
		for(int sIndex = 0; sIndex < this.currentMapData.wavesystems.Count; sIndex++)
		{
			WaveSystem system = currentMapData.wavesystems[sIndex];
			// Systems past their last wave do nothing more.
			if(system.active && system.currentWave < system.waves.Count)
			{
				Wave wave = system.waves[system.currentWave];

				wave.timer += Time.deltaTime;

				if(!wave.startedSpawning && wave.timer >= wave.delayBeforeWave)
				{
					wave.startedSpawning = true;
					// Set to spawnRate so the first burst fires on the next frame instead of one
					// full interval later.
					wave.timer = wave.spawnRate;
					ScriptEngine.GetInstance().OnWaveStarted(system.name,system.currentWave);
					// OnWaveStarted lets map scripts react; nothing spawns in this frame.
					continue;
				}

				if(wave.startedSpawning && wave.timer >= wave.spawnRate)
				{
					// Subtracting keeps the leftover time. With a 5 second rate ticked at 5.2
					// seconds, 0.2 seconds carry into the next interval.
					wave.timer -= wave.spawnRate; // count overflow
					// Units belong to the first player found with the system's team and role. With
					// no such player the interval passes without spawning and the counts stay as
					// they are.
					List<PlayerInfo> spawnTargetPlayers = GetPlayersInTeamRole(system.team, system.role);
					if(spawnTargetPlayers.Count > 0)
					{
						PlayerInfo owner = spawnTargetPlayers[0];
						
						List<int> validEntityIndexes = new List<int>();
						for(int i = 0; i < wave.entities.Count; i++)
						{
							if(wave.entities[i].remaining > 0)
								validEntityIndexes.Add(i);
						}

						List<CharacterData> charactersToSpawn = new List<CharacterData>();
						List<string> behaviors = new List<string>();
						for(int charsIndex = 0; charsIndex < wave.burstCount && validEntityIndexes.Count > 0; charsIndex++)
						{//aggregate all entities for spawn
							// One random pick per slot. An entity leaves the pool when its
							// remaining count reaches zero, so a burst can stop early. With
							// burstCount 3, A at 2 and B at 1, the three picks use up both.
							int selectedEntityIndex = UnityEngine.Random.Range(0, validEntityIndexes.Count);
							charactersToSpawn.Add(currentMapData.GetCharacterDefinition(wave.entities[validEntityIndexes[selectedEntityIndex]].entityID));
							behaviors.Add(wave.entities[validEntityIndexes[selectedEntityIndex]].AIBehaviorName);
							if(--wave.entities[validEntityIndexes[selectedEntityIndex]].remaining <= 0)
								validEntityIndexes.RemoveAt(selectedEntityIndex);
						}
						// With waitForAllSpawnedUnitsToDie, the wave can only end once every unit
						// this system spawned is dead or gone.
						bool allEnemiesDead = true;
						if(wave.waitForAllSpawnedUnitsToDie)
						{//check for hostiles if told so
							for(int sUnitIndex =0; sUnitIndex < system.spawnedEntities.Count; sUnitIndex++)
							{
								if(system.spawnedEntities[sUnitIndex] != null && system.spawnedEntities[sUnitIndex].IsAlive())
								{
									allEnemiesDead = false;
									break;
								}
							}
						}
						if(validEntityIndexes.Count == 0)
						{ //all entities aggregated
							// Once all counts are used up, the wave ends if it does not wait, or
							// if every spawned unit is dead and this tick drew nothing. Otherwise
							// the timer is set 2 seconds short of spawnRate, so the check repeats
							// 2 seconds later. A burst that empties a wave which does not wait
							// ends it in the same tick, and that burst still spawns.
							if(!wave.waitForAllSpawnedUnitsToDie || (allEnemiesDead && charactersToSpawn.Count == 0))
							{ //if wave type defined or its over
							    ScriptEngine.GetInstance().OnWaveEnded(system.name,system.currentWave);

								// Moves to the next wave, whose timer starts from the value
								// ResetWaveSystems left, zero.
								system.currentWave++;
								//reset wave spawn counter
								List<SpawnPoint> spawnsToReset = FindWaveSpawnPoints(owner,false,string.Empty);
								// All enabled Wave points of the owner's team get spawnCount
								// zeroed, so the next wave spreads over them from scratch.
								for(int i = 0; i < spawnsToReset.Count; i++)
								{
									spawnsToReset[i].spawnCount = 0;
								}
							}else {
								wave.timer = wave.spawnRate-2; // hurry the process
							}
						}

						if(charactersToSpawn.Count > 0)
						{ //spawn
							// The owner team's enabled Wave points, tag-filtered and least used
							// first; useSingleSpawnForBurst keeps only the least used one.
							List<SpawnPoint> spawns = FindWaveSpawnPoints(owner, wave.useSingleSpawnForBurst, wave.spawnTagNameFilter);

							StartCoroutine(SpawnWave(owner, spawns, charactersToSpawn,behaviors, system));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Spawns the burst 0.1 seconds apart, each character at a random point from the list. With no
	/// matching point nothing spawns, and the counts drawn in ProcessWaveSystems stay drawn.
	/// </summary>
	private IEnumerator SpawnWave(PlayerInfo owner, List<SpawnPoint> spawns, List<CharacterData> charactersToSpawn, List<string> behaviors, WaveSystem system)
	{
		if(spawns.Count == 0) yield break;
		for(int i = 0; i < charactersToSpawn.Count; i++)
		{
			SpawnPoint spawnPoint = spawns[UnityEngine.Random.Range(0,spawns.Count)];
			// Passes -1 where SpawnPlayer passes the character's index in the owner's list.
			UnitController spawnedUnit = spawnPoint.SpawnPlayerCharacter(owner.playerID, -1,charactersToSpawn[i]);
			spawnedUnit.namedAIBehavior = behaviors[i];
			spawnedUnit.currentAIBehaviors = currentMapData.GetAIBehaviorByName(behaviors[i]);
			// Tracked for the wait-for-death check, the saved state, and IsTeamAlive.
			system.spawnedEntities.Add(spawnedUnit);
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Rewinds every system: active only if autoStart, back to wave 0, timers and spawned lists
	/// cleared. Each entity's remaining becomes count plus extraPerPlayer times the human count,
	/// truncated. With count 4, extraPerPlayer 1.5 and three humans that is 4 + (int)4.5 = 8.
	/// Spectators and disconnected players are not counted.
	/// </summary>
	public void ResetWaveSystems()
	{
		for(int sIndex = 0; sIndex < this.currentMapData.wavesystems.Count; sIndex++)
		{
			WaveSystem sys = currentMapData.wavesystems[sIndex];
			sys.active = sys.autoStart;
			sys.currentWave = 0;
			sys.spawnedEntities = new List<UnitController>();
			for(int wIndex = 0; wIndex < sys.waves.Count; wIndex++)
			{
				Wave wave = sys.waves[wIndex];
				wave.timer = 0;
				wave.startedSpawning = false;
				for(int rIndex = 0; rIndex < wave.entities.Count; rIndex++)
				{
					WaveEntityRef reff = wave.entities[rIndex];
					reff.remaining = reff.count + (int)(reff.extraPerPlayer * GetHumanPlayerCount());
				}
			}
		}
	}

	/// <summary>
	/// Humans only. Bots and AI keep the loaded and ready state they were created with.
	/// </summary>
	private void ResetPlayerStatus()
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer != null) //if player online
			{
				info.levelLoaded = false;
				info.status = PlayerStatus.InLobby;
				info.mapLoadProgress = 0;
			}
		}
	}

	/// <summary>
	/// Skips bots, AI and anyone in the middle of a late join, whose status the late-join routine
	/// sets itself.
	/// </summary>
	private void SetAllPlayerStatus(PlayerStatus newStatus)
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer != null && info.lateJoinRoutine == null)
			{
				info.status = newStatus;
			}
		}
	}

	/// <summary>
	/// Players spawn one after another, and each SpawnPlayer finishes the whole squad before the
	/// next player starts.
	/// </summary>
	private IEnumerator SpawnAllPlayers()
	{
		for(int playerIndex =0; playerIndex < this.players.Count; playerIndex++)
		{
			PlayerInfo player = players[playerIndex];
			if(!player.disconnected)
				yield return StartCoroutine(SpawnPlayer(player));
		}
	}

	/// <summary>
	/// Rebuilds vehicles carried over from the last location at the local player's spawn point.
	/// Each gets a new view ID, its saved entity ID, inventory and seat ammo, and then the saved
	/// passengers by index into the local units list. No instantiation RPC is sent for these
	/// vehicles.
	/// </summary>
	private IEnumerator SpawnCampaignVehicles()
	{
		PlayerInfo me = FindPlayerInfo(PhotonNetwork.player);
		foreach(CampaignVehicleData vehicleState in currentCampaignVehicles)
		{
			SpawnPoint spawn = FindGoodSpawnPoint(me);
			spawn.spawnPosCounter += 2;

			Vector3 pos = spawn.GetNextSpawnPosition(4f);
			Quaternion rot = spawn.transform.rotation;

			Entity prefab = AssetDB.GetInstance().GetPrefab<Entity>(vehicleState.assetID);
			Transform createdInstance = (Transform) UnityEngine.Object.Instantiate(prefab.gameObject.transform, pos, rot);

			VehicleEntity vehicle = createdInstance.GetComponent<VehicleEntity>();
			vehicle.entityID = vehicleState.entityID;

			PhotonView pv = createdInstance.GetComponent<PhotonView>();
			if(pv != null)
			{
				int id = PhotonNetwork.AllocateViewID();
				pv.viewID = id;
				pv.enabled = true;
			}
			vehicle.InitEntity();

			vehicle.inventory.Reset();
			vehicle.inventory.LoadInventory(vehicleState.itemRefs);
			// Only seats present in both the saved list and the vehicle are restored, and only
			// seats holding a weapon get ammo.
			for (int i = 0; i < vehicleState.loadedVehicleAmmo.Count && i < vehicle.vehicleData.seats.Count; i++)
			{
				if(vehicleState.loadedVehicleAmmo[i] != null && vehicle.vehicleData.seats[i].item != null && vehicle.vehicleData.seats[i].item.weaponController != null)
				{
					vehicle.vehicleData.seats[i].item.weaponController.ammo = Item.LoadItemRef(vehicleState.loadedVehicleAmmo[i]);
				}
			}

			foreach(PassangerData passanger in vehicleState.passangers)
			{
				// A saved passenger index beyond the current unit count is skipped.
				UnitController passangerUnit = me.units.Count > passanger.unitIndex? me.units[passanger.unitIndex] : null;

				if(passangerUnit != null)
				{
					vehicle.SetPassenger(passangerUnit.photonView.viewID, passanger.seatIndex);
					passangerUnit.SetVehicle(vehicle.photonView.viewID, passanger.seatIndex, Vector3.zero);
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Empties every player's units list. Non-scene units are destroyed over the network, one per
	/// frame. Scene units only leave the list, so ResetSceneEntities can reset them.
	/// </summary>
	internal IEnumerator CleanUpUnits()
	{

		for(int playerIndex = 0; playerIndex < players.Count; playerIndex++)
		{
			PlayerInfo player = players[playerIndex];
			while(player.units.Count > 0)
			{
				UnitController unit = player.units[0];
				player.units.Remove(unit);

				if(!sceneryUnits.Contains(unit)) // scene units are kept and reset instead of destroyed
				{
					NetDestroy(unit.gameObject);
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Every scene entity, scene units included, is reset on all clients, one per frame.
	/// </summary>
	private IEnumerator ResetSceneEntities()
	{
		foreach(Entity entity in sceneEntities)
		{
			entity.photonView.RPC("ResetEntityRPC",PhotonTargets.All);
			yield return null;
		}
	}

	/// <summary>
	/// Activates the first system with a matching name; no match does nothing.
	/// </summary>
	public void ActivateWaveSystem(string name)
	{
		for(int sIndex = 0; sIndex < this.currentMapData.wavesystems.Count; sIndex++)
		{
			WaveSystem sys = currentMapData.wavesystems[sIndex];
			if(sys.name.Equals(name))
			{
				sys.active = true;
				break;
			}
		}
	}

	/// <summary>
	/// Applies the same reset as ResetWaveSystems, but to the first system with this name, and
	/// leaves it inactive.
	/// </summary>
	public void DeActivateWaveSystem(string name)
	{
		for(int sIndex = 0; sIndex < this.currentMapData.wavesystems.Count; sIndex++)
		{
			WaveSystem sys = currentMapData.wavesystems[sIndex];
			if(sys.name.Equals(name))
			{
				sys.active = false;
				sys.currentWave = 0;
				sys.spawnedEntities = new List<UnitController>();
				for(int wIndex = 0; wIndex < sys.waves.Count; wIndex++)
				{
					Wave wave = sys.waves[wIndex];
					wave.timer = 0;
					wave.startedSpawning = false;
					for(int rIndex = 0; rIndex < wave.entities.Count; rIndex++)
					{
						WaveEntityRef reff = wave.entities[rIndex];
						reff.remaining = reff.count + (int)(reff.extraPerPlayer * GetHumanPlayerCount());
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Mission objectives are searched before global ones, so an ID found in both returns the
	/// mission objective. Null if neither has it.
	/// </summary>
	public Objective FindObjectiveByID(string objectiveID)
	{
		for(int i = 0; i<currentMissionObjectives.Count; i++)
		{
			if(currentMissionObjectives[i].objectiveID == objectiveID)
			{
				return currentMissionObjectives [i];
			}
		}

		for(int i = 0; i<currentGlobalObjectives.Count; i++)
		{
			if(currentGlobalObjectives[i].objectiveID == objectiveID)
			{
				return currentGlobalObjectives [i];
			}
		}
		return null;
	}

	/// <summary>
	/// The master relays the change to the other clients. Every receiver records the state in
	/// campaignObjectiveStateStorage even when no current objective has that ID, so later missions
	/// see it.
	/// </summary>
	[PunRPC]
	public void UpdateObjectiveState(string objectiveID, int newState, bool displayNotification = true)
	{
		if(PhotonNetwork.isMasterClient)
		{
			// Relayed to Others, so a call on a non-master only changes that client's own state.
			photonView.RPC("UpdateObjectiveState", PhotonTargets.Others, objectiveID, newState, displayNotification);
		}

		// make sure campaign objective progresses are always changed
		if(!campaignObjectiveStateStorage.ContainsKey(objectiveID))
		{
			campaignObjectiveStateStorage.Add(objectiveID, newState);
		}else{
			campaignObjectiveStateStorage[objectiveID] = newState;
		}

		Objective objectiveFound = FindObjectiveByID(objectiveID);
		if(objectiveFound != null)
		{
			objectiveFound.state =  (ObjectiveState) newState;
		}
		if(displayNotification)
		{
			guiManager.gameGUI.ObjectiveStateChanged(objectiveID, (ObjectiveState) newState);
		}
	}

	/// <summary>
	/// Used in the late-join replay. It sets mission objectives only, without touching campaign
	/// storage or showing a notification.
	/// </summary>
	[PunRPC]
	public void SynchObjectiveState(string objectiveID, int currentState)
	{
		for(int i = 0; i<currentMissionObjectives.Count; i++)
		{
			if(currentMissionObjectives[i].objectiveID == objectiveID)
			{
				currentMissionObjectives[i].state = (ObjectiveState) currentState;
				break;
			}
		}
	}

	/// <summary>
	/// Builds fresh objective lists from the map. In campaign and solo missions, stored states
	/// override the map's defaults. Map objectives that start with a non-None state and are not yet
	/// stored are added to storage, so storage carries all progress between missions.
	/// </summary>
	internal void ResetObjectives()
	{
		if(currentMapData != null)
		{
			this.currentMissionObjectives = Utilities.LazyClone<List<Objective>> (this.currentMapData.objectives);
			if(currentMapData.campaignData != null)
			{
				this.currentGlobalObjectives = Utilities.LazyClone<List<Objective>> (this.currentMapData.campaignData.globalObjectives);
			}else{
				this.currentGlobalObjectives = new List<Objective>();
			}

			if(serverConfig.gameStyle == GameStyleID.CampaignMission || serverConfig.gameStyle == GameStyleID.SoloMission)
			{
				// update current objectives to reflect preserved progression
				for(int i=0; i<this.currentMissionObjectives.Count; i++)
				{
					// A stored state wins over the map's default; otherwise a non-None default is
					// recorded.
					if(this.campaignObjectiveStateStorage.ContainsKey(this.currentMissionObjectives[i].objectiveID))
					{
						this.currentMissionObjectives[i].state = (ObjectiveState)this.campaignObjectiveStateStorage[this.currentMissionObjectives[i].objectiveID];
					}else if(this.currentMissionObjectives[i].state != ObjectiveState.None)
					{
						this.campaignObjectiveStateStorage.Add(this.currentMissionObjectives[i].objectiveID, (int)this.currentMissionObjectives[i].state);
					}
				}
				// update current objectives to reflect preserved progression
				for(int i = 0; i<this.currentGlobalObjectives.Count; i++)
				{
					if(this.campaignObjectiveStateStorage.ContainsKey(this.currentGlobalObjectives[i].objectiveID))
					{
						this.currentGlobalObjectives[i].state = (ObjectiveState)this.campaignObjectiveStateStorage[this.currentGlobalObjectives[i].objectiveID];
					}else if(this.currentGlobalObjectives[i].state != ObjectiveState.None)
					{
						this.campaignObjectiveStateStorage.Add(this.currentGlobalObjectives[i].objectiveID, (int)this.currentGlobalObjectives[i].state);
					}
				}
			}

			// Display timing for mission objectives starts again from now.
			for(int i=0; i<this.currentMissionObjectives.Count; i++)
			{
				this.currentMissionObjectives[i].lastUpdateTime = Time.time;
				this.currentMissionObjectives[i].shownUntil = 0;
			}
		}
	}

	/// <summary>
	/// Clears the player's units first: scene units are reset and claimed again, and others are
	/// destroyed. Then it spawns a fresh squad and recenters the owner's camera.
	/// </summary>
	public IEnumerator RespawnPlayer(PlayerInfo player)
	{
		for(int i=0; i<player.units.Count; i++)
		{
			if(sceneryUnits.Contains(player.units[i])) // if scene unit
			{
				player.units[i].photonView.RPC("ResetEntityRPC",PhotonTargets.All);
				player.units[i].photonView.RPC("InitSceneUnit", PhotonTargets.All, player.playerID);
				yield return new WaitForSeconds(0.1f);
			}else {
				NetDestroy(player.units[i].gameObject);
				// The index steps back because the loop expects the destroyed unit to have left
				// player.units during the wait.
				i--;
				yield return new WaitForSeconds(0.1f);
			}
		}

		yield return StartCoroutine(SpawnPlayer(player));

		// always Reposition camera after UnitController destruction to avoid falling out of the map
		if( player.photonPlayer != null)
		{
			photonView.RPC("RePositionCamera", player.photonPlayer);
		}
	}

	/// <summary>
	/// Revives only dead units, all at one spawn point, 0.1 seconds apart; living units are
	/// untouched.
	/// </summary>
	public IEnumerator RespawnDeadPlayerUnits(PlayerInfo player)
	{
		SpawnPoint spawn = FindGoodSpawnPoint(player);
		for(int i=0; i<player.units.Count; i++)
		{
			if(!player.units[i].IsAlive())
			{
				spawn.ReSpawnPlayerCharacter(player.playerID, player.units[i]);
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	/// <summary>
	/// Rebuilds the list from every SpawnPoint in the loaded scene.
	/// </summary>
	internal void FindSpawnPoints()
	{
		this.spawnPoints.Clear();
		SpawnPoint[] points = (SpawnPoint[])FindObjectsOfType(typeof(SpawnPoint));
		foreach(SpawnPoint p in points)
		{
			this.spawnPoints.Add(p);
		}
	}

	/// <summary>
	/// Only switches flagged territoryKillSwitch, sorted so index 0 is the first territory.
	/// </summary>
	internal void FindKillSwitches()
	{
		this.territorySwitches.Clear();
		Switch[] switches = (Switch[])UnityEngine.Object.FindObjectsOfType(typeof(Switch));
		foreach(Switch s in switches)
		{
			if(s.territoryKillSwitch)
				this.territorySwitches.Add(s);
		}
		territorySwitches = territorySwitches.OrderBy(x => x.territoryIndex).ToList();
	}

	internal void FindExitZones()
	{
		this.exitZones.Clear();
		GenericZone[] switches = (GenericZone[])UnityEngine.Object.FindObjectsOfType(typeof(GenericZone));
		foreach(GenericZone s in switches)
		{
			if(s.zoneType == ZoneType.ExitZone)
				this.exitZones.Add(s);
		}
	}

	/// <summary>
	/// Returns enabled points that fit the player. Team points match on team, TeamRole points on
	/// team and role, and Territory points only in Territory games for the current territory and
	/// the player's team. Wave points are not returned.
	/// </summary>
	public List<SpawnPoint> FindAvailableSpawnPoints(PlayerInfo player)
	{
		List<SpawnPoint> availableSpawns = new List<SpawnPoint>();

		foreach (SpawnPoint p in spawnPoints)
		{
			if(!p.isSpawnEnabled)
			{
				continue;
			}

			if (p.type == SpawnPoint.SpawnType.Team && p.team == player.team)
			{
				availableSpawns.Add(p);
			}
			else if (p.type == SpawnPoint.SpawnType.TeamRole && p.team == player.team && p.role == player.role)
			{
				availableSpawns.Add(p);
			}
			else if (p.type == SpawnPoint.SpawnType.Territory && this.serverConfig.gameStyle == GameStyleID.Territory && p.territoryIndex == this.currentTerritoryIndex && p.team == player.team)
			{
				availableSpawns.Add(p);
			}
		}
		return availableSpawns;
	}

	/// <summary>
	/// Keeps the points that pass ProximityCheck. If none pass, it keeps the one with the largest
	/// proximityCheckDistance. They are sorted by spawnCount, and one is picked at random from
	/// those tied for fewest, plus the next one when at least two points lie outside the tie.
	/// Counts [0,0,1,2] pick among the first three; [0,1] always picks the first. Returns null when
	/// no point fits.
	/// </summary>
	public SpawnPoint FindGoodSpawnPoint(PlayerInfo player)
	{
		SpawnPoint selectedSpawn = null;
		List<SpawnPoint> availableSpawns = FindAvailableSpawnPoints(player);
		List<SpawnPoint> proximityChecked = new List<SpawnPoint>();

		for (int i=0; i<availableSpawns.Count; i++)
		{
			if (availableSpawns[i].ProximityCheck())
			{
				proximityChecked.Add(availableSpawns[i]);
			}
		}

		if(proximityChecked.Count == 0 && availableSpawns.Count > 0)
		{
			// Fallback when every candidate fails the proximity check.
			proximityChecked.Add(availableSpawns.OrderByDescending(x => x.proximityCheckDistance).First());
		}

		if (proximityChecked.Count > 0)
		{
			proximityChecked.Sort(GameManager.SortBySpawnCount);
			int minSpawns = proximityChecked[0].spawnCount;
			int maxSpawns = 0;
			for (int i=0; i<proximityChecked.Count; i++)
			{
				if (proximityChecked[i].spawnCount == minSpawns)
				{
					maxSpawns++;
				}
			}
			if (maxSpawns < proximityChecked.Count-1)
			{
				maxSpawns++;
			}

			selectedSpawn = proximityChecked[UnityEngine.Random.Range(0, maxSpawns)];
		}

		return selectedSpawn;
	}

	/// <summary>
	/// The tag filter is a comma-separated list matched exactly against tagName, with no trimming;
	/// an empty filter accepts every tag. 'north,east' matches points tagged north or east, while
	/// 'north, east' looks for ' east'.
	/// </summary>
	private List<SpawnPoint> FindWaveSpawnPoints(PlayerInfo owner, bool singleSpawn, string tagNameFilter)
	{
		string[] filters = tagNameFilter.Split(new string[]{","},StringSplitOptions.RemoveEmptyEntries);
		List<SpawnPoint> result = new List<SpawnPoint>();
		foreach (SpawnPoint p in spawnPoints)
		{
			if (p.isSpawnEnabled && p.type == SpawnPoint.SpawnType.Wave && p.team == owner.team)
			{
				if(tagNameFilter.Length == 0 || System.Array.IndexOf(filters, p.tagName) != -1)
				{
					result.Add(p);
				}
			}
		}
		if(result.Count > 0)
		{
			result.Sort(GameManager.SortBySpawnCount);
		}
		// Single-spawn mode keeps only the least used point after sorting.
		if(singleSpawn && result.Count > 1)
		{
			result.RemoveRange(1, result.Count - 1);
		}
		return result;
	}

	/// <summary>
	/// Ascending by spawnCount, so the least used point comes first.
	/// </summary>
	private static int SortBySpawnCount(SpawnPoint a, SpawnPoint b)
	{
		return a.spawnCount.CompareTo(b.spawnCount);
	}

	/// <summary>
	/// Ignores units whose owner is not in the list, and adds each unit only once.
	/// </summary>
	public void UnitSpawned(UnitController unit, int owningPlayerID)
	{
		PlayerInfo ownerInfo = this.FindPlayerInfo(owningPlayerID);
		if(ownerInfo == null)
		{
			return;
		}
		
		if(!ownerInfo.units.Contains(unit))
		{
			ownerInfo.units.Add(unit);
		}
	}

	/// <summary>
	/// Removes the unit from its owner's list and from deadBodies; an unknown owner leaves both
	/// untouched.
	/// </summary>
	public void UnitDestroyed(UnitController unit, int owningPlayerID)
	{
		PlayerInfo ownerInfo = this.FindPlayerInfo(owningPlayerID);
		if(ownerInfo == null)
		{
			return;
		}
		
		if(ownerInfo.units.Contains(unit))
		{
			ownerInfo.units.Remove(unit);
		}
		GetInstance().deadBodies.Remove(unit);
	}

	/// <summary>
	/// Linear scan; returns null when not found. Disconnected entries still match.
	/// </summary>
	public PlayerInfo FindPlayerInfo(PhotonPlayer player)
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(player == info.photonPlayer)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by Steam ID; OnPhotonPlayerConnected uses it to recognize a reconnecting player.
	/// </summary>
	public PlayerInfo FindPlayerInfo(CSteamID steamID)
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.steamID == steamID)
			{
				return info;
			}
		}
		return null;
	}

	public PlayerInfo FindPlayerInfo(int playerID)
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.playerID == playerID)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the live list itself, so changes made by callers change the manager's players.
	/// </summary>
	public List<PlayerInfo> GetAllPlayerInfo()
	{
		return this.players;
	}

	/// <summary>
	/// Units with the same owner are not enemies; otherwise their teams decide. An owner ID of -1
	/// skips the same-owner test.
	/// </summary>
	public bool IsEnemy(Entity source, Entity target)
	{
		if(target == null)
		{
			return false;
		}

		if(source.GetOwnerPlayerID() != -1 && source.GetOwnerPlayerID() == target.GetOwnerPlayerID())
		{
			return false;
		}

		return IsEnemy(source.team, target.team);
	}

	/// <summary>
	/// A player ID of -1 or an unknown player is not hostile to anything. A target this player owns
	/// is not an enemy either.
	/// </summary>
	public bool IsEnemy(int myPlayerID, Entity target)
	{
		if(target == null)
		{
			return false;
		}
		if(myPlayerID == -1)
		{
			return false;
		}

		PlayerInfo myInfo = this.FindPlayerInfo(myPlayerID);
		if(myInfo == null)
		{
			return false;
		}
		int myTeam = myInfo.team;

		return ( !target.IsOwnedBy(myPlayerID) && IsEnemy(myTeam, target.team));
	}

	/// <summary>
	/// Expects me to be in the player list; a null lookup would throw here.
	/// </summary>
	public bool IsEnemy(PhotonPlayer me, Entity target)
	{
		if(target == null)
		{
			return false;
		}

		int myTeam = this.FindPlayerInfo(me).team;
		return ( !target.IsOwnedBy(me) && IsEnemy(myTeam, target.team));
	}

	public bool IsEnemy(PhotonPlayer me, int theirTeam)
	{
		int myTeam = this.FindPlayerInfo(me).team;
		return IsEnemy(myTeam, theirTeam);
	}

	/// <summary>
	/// Two negative teams, such as free-for-all or unassigned, are enemies; one negative and one
	/// real team are not; the same team is not. Otherwise the map's relation table decides, with a
	/// negative value meaning hostile. Teams 0 and 1 with a relation of -1 are enemies; with 0 they
	/// are neither enemies nor friends.
	/// </summary>
	public bool IsEnemy(int myTeam, int theirTeam)
	{
		if(myTeam <= -1 && theirTeam <= -1)
		{
			return true;
		}
		if(myTeam <= -1 || theirTeam <= -1)
		{
			return false;
		}
		if(myTeam == theirTeam)
		{
			return false;
		}

		return currentMapData.teams[myTeam].teamRelations[theirTeam] < 0;
	}

	/// <summary>
	/// Units with the same owner are friendly; otherwise their teams decide.
	/// </summary>
	public bool IsFriendly(Entity source, Entity target)
	{
		
		if(target == null)
		{
			return false;
		}

		if(source.GetOwnerPlayerID() != -1 && source.GetOwnerPlayerID() == target.GetOwnerPlayerID())
		{
			return true;
		}

		return IsFriendly(source.team, target.team);
	}

	/// <summary>
	/// A player ID of -1 or an unknown player is not friendly to anything; a target this player
	/// owns is friendly.
	/// </summary>
	public bool IsFriendly(int myPlayerID, Entity target)
	{
		if(target == null)
		{
			return false;
		}
		
		if(myPlayerID == -1)
		{
			return false;
		}
		PlayerInfo myInfo = this.FindPlayerInfo(myPlayerID);
		if(myInfo == null)
		{
			return false;
		}
		int myTeam = myInfo.team;
		
		return ( target.IsOwnedBy(myPlayerID) || IsFriendly(myTeam, target.team));
	}

	public bool IsFriendly(PhotonPlayer me, Entity target)
	{
		if(target == null)
		{
			return false;
		}

		int myTeam = this.FindPlayerInfo(me).team;
		return ( target.IsOwnedBy(me) || IsFriendly(myTeam, target.team));
	}

	public bool IsFriendly(PhotonPlayer me, int theirTeam)
	{
		int myTeam = this.FindPlayerInfo(me).team;
		return IsFriendly(myTeam, theirTeam);
	}

	/// <summary>
	/// Negative teams are never friendly, not even to each other. The same team is friendly, and
	/// otherwise a positive relation value means allied.
	/// </summary>
	public bool IsFriendly(int myTeam, int theirTeam)
	{
		if(myTeam <= -1 && theirTeam <= -1)
		{
			return false;
		}
		if(myTeam <= -1 || theirTeam <= -1)
		{
			return false;
		}

		if(myTeam == theirTeam)
		{
			return true;
		}

		return currentMapData.teams[myTeam].teamRelations[theirTeam] > 0;
	}

	/// <summary>
	/// Runs on the host first, which prepares the players and forwards the RPC to the others. Every
	/// client then resets objectives and stats and either opens the squad picker or loads the
	/// level.
	/// </summary>
	[PunRPC]
	public void StartMatch()
	{
		Debug.Log("StartMatch");
		if(PhotonNetwork.isMasterClient)
		{
			this.squadPickKickedYet = false;
			this.spawningRoutinebusy = false;
			// Order: reset human load state, fix AI and bot counts, assign teams and roles to bots
			// too, then pick bot squads for their assigned teams.
			ResetPlayerStatus();
			AddRemoveAIPlayersAsNecessary();
			AutoAssignTeamsAndRoles();
			PickBotCharacters();

			SetState(GameState.Starting);
			UpdateServerInfo();
			this.photonView.RPC("StartMatch", PhotonTargets.Others);

			for(int i=0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.photonPlayer != null)
				{
					// Humans pick a squad when squadSize is above zero and they are not
					// spectating; otherwise they go straight to Spawning. Bots and AI keep Ready.
					info.status = (this.serverConfig.squadSize > 0 && info.team != SPECTATORTEAM ? PlayerStatus.PickingSquad : PlayerStatus.Spawning);
				}
			}
		}

		// Runs on every client, so each builds its objective lists from its own map data.
		ResetObjectives ();

		ResetStats();
		this.currentTerritoryIndex = 1;
		this.roundCount = 0;

		// Late joiners skip this; the host's late-join routine drives them.
		if(!lateJoining)
		{
			// Spectators and campaign missions load the level directly, even when a squad size is
			// set.
			if(this.serverConfig.squadSize > 0 && !this.IsSpectator(PhotonNetwork.player) && this.serverConfig.gameStyle != GameStyleID.CampaignMission)
			{
				guiManager.SetCurrentScreen(GUIManager.GUIScreen.squadPicker);
				// The host's own deadline is also the one its Starting-state timeout compares
				// against when kicking players.
				this.squadPickTimeOutTime = Time.realtimeSinceStartup + 60f;
			}else {
				LoadLevel();
			}
		}

		// start tracking playtime
		if(this.currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD)
		{
			SteamUGC.StartPlaytimeTracking(new PublishedFileId_t[]{(PublishedFileId_t)currentMapId}, 1);
		}
	}

	/// <summary>
	/// Coroutine RPC that tears the match down on each client over several frames. It stops
	/// spawning and late-join routines, copies results, resets player entries, destroys all
	/// entities and frees assets. It then goes back to the menu or the editor and finally releases
	/// the scene view IDs.
	/// </summary>
	[PunRPC]
	public IEnumerator EndMatch()
	{
		Debug.Log("EndMatch");
		
		SetState(GameState.InLobby);

		//Cancel loading background map
		GUIManager.GetInstance().mapCache.CancelOpenMap();

		//Cancel spawn
		if (spawningRoutinebusy)
		{
			// These routines are stopped only when spawningRoutinebusy is raised; otherwise their
			// handles are left as they are.
			if (startMatchRoutine != null)
			{
				StopCoroutine(startMatchRoutine);
			}
			if (spawPlayersRoutine != null)
			{
				StopCoroutine(spawPlayersRoutine);
			}
			if (sceneEntitiesRoutine != null)
			{
				StopCoroutine(sceneEntitiesRoutine);
			}
			if (roundEndRespawnRoutine != null)
			{
				StopCoroutine(roundEndRespawnRoutine);
			}
			spawningRoutinebusy = false;
		}

		//Cancel Late join
		for(int i=0; i<players.Count; i++)
		{
			// Each late joiner still being replayed is told LateJoinComplete, so its lateJoining
			// flag clears.
			if(players[i].lateJoinRoutine != null)
			{
				StopCoroutine(players[i].lateJoinRoutine);
				players[i].lateJoinRoutine = null;
				photonView.RPC("LateJoinComplete", players[i].photonPlayer);
			}
		}

		// Zeroed so the load screen starts empty for the menu load.
		LoadingScreenUI.progress = 0;
		guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);

		// Results are copied before the player entries are changed below.
		ScoreScreenUI.CopyMatchResults(); //Save off results to display in the score screen shown after loading a level.
		
		yield return null;  //need to yield a moment to clean up and save the data

		for(int i=0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			// Squads and units are cleared for every entry. Only humans lose ready; bots and AI
			// stay ready.
			info.characters = new List<CharacterData> ();
			info.units = new List<UnitController> ();
			if(info.photonPlayer != null)
			{
				info.ready = false;
			}
		}

		// Disconnected entries are removed now; i-- keeps the index on the element that moved into
		// place.
		for(int i=0; i<players.Count; i++)
		{
			if(players[i].disconnected)
			{
				players.RemoveAt(i--);
			}
		}

		spawningRoutinebusy = false;
		this.matchStarted = false;
		// All teams go back to auto-select, so AddRemoveAIPlayersAsNecessary then drops AI
		// controllers and recounts bots for the lobby.
		ClearTeams();
		AddRemoveAIPlayersAsNecessary();
		if(PhotonNetwork.isMasterClient)
		{
			UpdateServerInfo();
			// The host clears its buffered RPCs so players joining the next match do not receive
			// this one's.
			PhotonNetwork.RemoveRPCs(PhotonNetwork.player);
		}

		// Every entity in the loaded scene is destroyed before assets are unloaded.
		Entity[] allEntities = FindObjectsOfType<Entity>();
		foreach(Entity e in allEntities)
		{
			Destroy(e.gameObject);
		}
		yield return null;

		// Static registries and messages are cleared the same way as in OnDestroy.
		AssetDB.GetInstance().CleanUp();
		LOSmanager.Reset();
		GameManager.sceneEntities.Clear();
		GameManager.sceneryUnits.Clear();
		GameManager.unclaimedUnits.Clear();
		overheadMessages.Clear();

		yield return null;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		yield return null;

		// stop tracking playtime
		if(this.currentMapId > MapCache.OFFICIAL_MAP_THRESHOLD)
		{
			// Stops tracking the playtime that StartMatch started for user content.
			SteamUGC.StopPlaytimeTracking(new PublishedFileId_t[]{(PublishedFileId_t)currentMapId}, 1);
		}
		Steamworks.SteamUserStats.StoreStats();
		// Editor play tests go back to the map editor instead of the score screen.
		if(GameManager.editorPlayTest)
		{
			ReturnToMapEditor();
		} else
		{
			Application.LoadLevel("Menu");
			yield return null;
			// The score screen opens one frame after the menu load is requested.
			guiManager.SetCurrentScreen(GUIManager.GUIScreen.scoreScreen);
		}

		yield return null;

		// Scene view IDs are released last, after everything that used them is gone.
		if(allocatedSceneIDs != null)
		{
			for(int i=0; i<allocatedSceneIDs.Length; i++)
			{
				PhotonNetwork.UnAllocateViewID(allocatedSceneIDs[i]);
			}
			allocatedSceneIDs = null;
		}
	}

	/// <summary>
	/// Runs on all clients at each round start and on a late joiner when its replay ends.
	/// roundCount rises here, so it counts rounds that actually started.
	/// </summary>
	[PunRPC]
	public void RoundStart()
	{
		Debug.Log("RoundStart");

		LOSmanager.RoundStarted();

		RePositionCamera();
		roundTimeLeftCounter = serverConfig.timeLimit;

		this.roundCount ++;

		// Late joiners keep the objective states that SynchObjectiveState sent instead of
		// rebuilding them.
		if(!lateJoining)
		{
			ResetObjectives();
		}

		// Respawn timers left over from the previous round are cleared.
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			info.respawnTimer = 0;
		}
		guiManager.gameGUI.RoundStarted();
	}

	/// <summary>
	/// Sent by the host after the world replay. A reconnecting coop player goes straight in game;
	/// everyone else with a squad size opens the picker with a new 60 second deadline.
	/// </summary>
	[PunRPC]
	public void LateJoinSynchComplete(bool reconnect)
	{
		Debug.Log("LateJoinSynchComplete");
		lateJoinSynching = false;
		if(serverConfig.squadSize > 0 && (!reconnect || serverConfig.gameStyle != GameStyleID.Cooperative))
		{
			squadPickTimeOutTime = Time.realtimeSinceStartup + 60f;
			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.squadPicker);
		}else {
			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
		}
	}

	/// <summary>
	/// The final late-join message; it clears lateJoining, which Instantiate_Client and the others
	/// check to skip duplicate objects.
	/// </summary>
	[PunRPC]
	public void LateJoinComplete()
	{
		Debug.Log("LateJoinComplete");
		lateJoining = false;
	}

	/// <summary>
	/// Team chat goes to each connected player in the sender's team, the sender included; otherwise
	/// the message goes to everyone.
	/// </summary>
	[PunRPC]
	public void SendChatMessage(string message, bool teamOnly, PhotonPlayer sender)
	{
		PlayerInfo senderInfo = FindPlayerInfo(sender);
		if(teamOnly)
		{
			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.team == senderInfo.team && info.photonPlayer != null)
				{
					photonView.RPC("ReceiveChatMessage", info.photonPlayer, sender, message, teamOnly);
				}
			}
		}else {
			photonView.RPC("ReceiveChatMessage", PhotonTargets.All, sender, message, teamOnly);
		}
	}

	/// <summary>
	/// Builds the chat line on each receiver. In competitive observer mode a living receiver drops
	/// messages from dead senders, while dead receivers see everything.
	/// </summary>
	[PunRPC]
	public void ReceiveChatMessage(PhotonPlayer sender, string message, bool teamOnly)
	{
		// living players don't hear the dead in competitive mode
		if(serverConfig.competitiveObservers && IsPlayerAlive(FindPlayerInfo(PhotonNetwork.player)) && !IsPlayerAlive(FindPlayerInfo(sender)))
		{
			return;
		}

		PlayerInfo senderInfo = FindPlayerInfo(sender);
		string text = string.Empty;
		// The prefix marks team chat, chat between dead players in competitive mode, or open chat.
		if(teamOnly)
		{
			text += "(To TEAM) ";
		}else if(serverConfig.competitiveObservers && !IsPlayerAlive(FindPlayerInfo(PhotonNetwork.player)))
		{
			text += "(To DEAD) ";
		}else {
			text += "(To ALL) ";
		}
		text = text + senderInfo.Name + ":  " + message;

		// In game the message also shows for 3 seconds plus its reading time, clamped to 5–20
		// seconds; in the lobby only the history grows.
		if(currentState != GameState.InLobby)
		{
			chatMessages.Add(new ChatMessage(text, Mathf.Clamp(3f + Utilities.GetTextScreenTime(text), 5f, 20f), OverHeadMessageType.MessageText, false));
		}
		chatHistory = chatHistory + "\n" + text;
		chatChanged = true;
	}

	/// <summary>
	/// Team-only messages reach connected players of the given team; otherwise the team argument is
	/// ignored.
	/// </summary>
	public void SendSystemMessage(string message, bool teamOnly, int team)
	{
		if(teamOnly)
		{
			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.team == team && info.photonPlayer != null)
				{
					photonView.RPC("ReceiveSystemMessage", info.photonPlayer, message);
				}
			}
		}else {
			photonView.RPC("ReceiveSystemMessage", PhotonTargets.All, message);
		}
	}

	public void SendSystemMessage(string message, PhotonPlayer target)
	{
		photonView.RPC("ReceiveSystemMessage", target, message);
	}

	/// <summary>
	/// Shown in game for twice its reading time; in the lobby only the history grows.
	/// </summary>
	[PunRPC]
	public void ReceiveSystemMessage(string message)
	{
		if(currentState != GameState.InLobby)
		{
			chatMessages.Add(new ChatMessage(message, 2f * Utilities.GetTextScreenTime(message), OverHeadMessageType.WhiteText, false));
		}
		chatHistory = chatHistory + "\n" + message;
		chatChanged = true;
	}

	public void SendOverheadMessage(int entity, string message, OverHeadMessageType type)
	{
		photonView.RPC("ReceiveOverheadMessage", PhotonTargets.All, entity, message, (int)type);
	}

	/// <summary>
	/// Queues a message above the entity, or above its vehicle for a passenger, creating the
	/// entity's list on first use.
	/// </summary>
	[PunRPC]
	public void ReceiveOverheadMessage(int entityID, string message, int type = 0)
	{
		Entity entity = Utilities.FindEntityById(entityID);
		// messages of passengers are shown above their vehicle
		if(entity is UnitController && ((UnitController)entity).currentVehicle != null)
		{
			entityID = ((UnitController)entity).currentVehicle.photonView.viewID;
		}

		if(overheadMessages.ContainsKey(entityID))
		{
			overheadMessages[entityID].Add(new ChatMessage(message, Utilities.GetTextScreenTime(message), (OverHeadMessageType)type, false));
		}else {
			overheadMessages.Add(entityID, new List<ChatMessage>());
			overheadMessages[entityID].Add(new ChatMessage(message, Utilities.GetTextScreenTime(message), (OverHeadMessageType)type, false));
		}
	}

	/// <summary>
	/// Routes an event by type. Some go to everyone, some only to connected players of the given
	/// team, and the rest only to the entity's owner.
	/// </summary>
	public void SendSystemEvent(int entityId, SystemEvent eventType, string data = "", int team = -1)
	{
		switch(eventType)
		{
			case SystemEvent.CrippledLimb:
			case SystemEvent.KnockedOut:
			case SystemEvent.KnockedDown:
			case SystemEvent.FoundBoobytrap:
			case SystemEvent.TriggeredBoobytrap:
			case SystemEvent.CallForHelp:
				photonView.RPC("ReceiveSystemEvent", PhotonTargets.All, entityId, (int)eventType, data);
				break;
			case SystemEvent.SteppedOnTrap:
			case SystemEvent.ParanoidTriggered:
			case SystemEvent.Incapacitated:
				for(int i = 0; i<players.Count; i++)
				{
					PlayerInfo info = players[i];
					if(info.team == team && info.photonPlayer != null)
					{
						photonView.RPC("ReceiveSystemEvent", info.photonPlayer, entityId, (int)eventType, data);
					}
				}
				break;
			default:
				// The default route needs a VisibleEntity with an owner; without one nothing is
				// sent.
				VisibleEntity entity = (VisibleEntity)Utilities.FindEntityById(entityId);
				if(entity != null && entity.GetOwner() != null)
				{
					photonView.RPC("ReceiveSystemEvent", entity.GetOwner(), entityId, (int)eventType, data);
				}
				break;
		}
	}

	/// <summary>
	/// Builds localized text for the event, fills placeholders from data, picks a color and queues
	/// the text above the entity or its vehicle. data is parsed differently per event, as a limb
	/// name, an item ID, an enum number or an entity ID, so the sender's format must match the
	/// type.
	/// </summary>
	[PunRPC]
	public void ReceiveSystemEvent(int entityID, int type, string data)
	{
		float displayTime = 0;
		SystemEvent eventType = (SystemEvent)type;
		// Events without a text entry start from an empty string; several cases below replace the
		// text entirely.
		string text = Texts.HasText("UI.InGame.SystemEvent." + eventType) ? Texts.GetText("UI.InGame.SystemEvent." + eventType) : string.Empty;
		if(text == null)
		{
			text = string.Empty;
		}
		OverHeadMessageType messageType = OverHeadMessageType.WhiteText;

		switch(eventType)
		{
			case SystemEvent.CrippledLimb:
				messageType = OverHeadMessageType.RedText;
				Limb crippledLimb = (Limb)Enum.Parse(typeof(Limb), data);
				text = text.Replace("{LIMB}", Texts.GetText("UI.Generic.Limb." + crippledLimb));
				if(crippledLimb == Limb.head)
				{
					// A head hit shows the concussed status instead of the limb text.
					text = Texts.GetText("UI.InGame.Status.Concussed");
				}
				break;
			case SystemEvent.LimbHealed:
				Limb healedLimb = (Limb)Enum.Parse(typeof(Limb), data);
				text = text.Replace("{LIMB}", Texts.GetText("UI.Generic.Limb." + healedLimb));
				break;
			case SystemEvent.TargetMovedAway:
				text = text.Replace("{NAME}", data);
				break;
			case SystemEvent.ItemRanOut:
				ItemData ranOutItem = AssetDB.GetInstance().FindItemData(int.Parse(data));
				text = text.Replace("{ITEM}", ranOutItem.GetDisplayName());
				break;
			case SystemEvent.BehaviorChanged:
				// data holds the Behavior value as a number; its name picks the text key.
				text = Texts.GetText("UI.InGame.SystemEvent.BehaviorChanged." + (Behavior)int.Parse(data));
				break;
			case SystemEvent.SeatChanged:
				Entity seatEntity = Utilities.FindEntityById(entityID);
				text = Texts.GetText("UI.InGame.SystemEvent.SeatChanged." + (SeatType)int.Parse(data)).Replace("{CHARNAME}", seatEntity == null ? "??" : seatEntity.GetDisplayName());
				break;
			case SystemEvent.AimTargetSet:
				string aimGroup = "None";
				Limb aimLimb = (Limb)Enum.Parse(typeof(Limb), data);
				// The limb value is tested against three fixed bit masks in order, Head then Arms
				// then Legs, so a value matching several groups takes the first. No match keeps
				// 'None'.
				if(((int)aimLimb & 6) > 0)
				{
					aimGroup = "Head";
				}else if(((int)aimLimb & 1560) > 0)
				{
					aimGroup = "Arms";
				}else if(((int)aimLimb & 6496) > 0)
				{
					aimGroup = "Legs";
				}
				text = Texts.GetText("UI.InGame.SystemEvent.AimTargetSet").Replace("{LIMB}", Texts.GetText("UI.InGame.AimBoy." + aimGroup + ".Name"));
				break;
			case SystemEvent.SuccessfullyPlantedBoobytrap:
				Entity plantedEntity = Utilities.FindEntityById(int.Parse(data));
				text = Texts.GetText("UI.InGame.SystemEvent.SuccessfullyPlantedBoobytrap").Replace("{NAME}", plantedEntity == null ? "??" : plantedEntity.GetDisplayName());
				break;
			case SystemEvent.ParanoidTriggered:
				messageType = OverHeadMessageType.RedText;
				// One of six paranoid lines, chosen at random separately on each receiver.
				text = Texts.GetText("UI.InGame.ParanoidMessage_" + UnityEngine.Random.Range(0, 6));
				break;
			case SystemEvent.ClumsyTriggered:
				messageType = OverHeadMessageType.RedText;
				text = Texts.GetText("UI.InGame.ClumsyMessage");
				UnitController clumsyUnit = Utilities.FindEntityById(entityID) as UnitController;
				if(clumsyUnit != null)
				{
					clumsyUnit.PlayImpactVocal(1);
				}
				break;
			case SystemEvent.LowSkill:
				Skill lowSkill = (Skill)int.Parse(data);
				messageType = OverHeadMessageType.OrangeText;
				text = Texts.GetText("UI.InGame.SystemEvent.LowSkill").Replace("{SKILL}", Texts.GetText("UI.Generic.Skill." + lowSkill));
				// A fixed 10 seconds; other events use their text's reading time.
				displayTime = 10f;
				break;
			case SystemEvent.DroppedWeapon:
				messageType = OverHeadMessageType.RedText;
				InventorySlot droppedSlot = (InventorySlot)int.Parse(data);
				// The GUI reacts only if the dropped weapon belongs to the selected unit, and the
				// tutorial, when present, is always told.
				if(guiManager.gameGUI.selectedUnit != null && guiManager.gameGUI.selectedUnit.photonView.viewID == entityID)
				{
					guiManager.gameGUI.WeaponDropped(droppedSlot);
				}
				if(Tutorial.GetInstance() != null)
				{
					Tutorial.GetInstance().WeaponDropped(entityID);
				}
				break;
			case SystemEvent.CannotUseWeapon:
				WeaponUseValidation validation = (WeaponUseValidation)int.Parse(data);
				text = Texts.GetText("UI.InGame.SystemEvent.CannotUseWeapon_" + validation);
				break;
			case SystemEvent.WrongSkillForHeal:
				Skill healSkill = (Skill)int.Parse(data);
				text = Texts.GetText("UI.InGame.SystemEvent.WrongSkillForHeal").Replace("{SKILL}", Texts.GetText("UI.Generic.Skill." + healSkill));
				break;
			case SystemEvent.NoSkill:
				Skill missingSkill = (Skill)int.Parse(data);
				text = Texts.GetText("UI.InGame.SystemEvent.NoSkill").Replace("{SKILL}", Texts.GetText("UI.Generic.Skill." + missingSkill));
				break;
			case SystemEvent.NotEnoughCash:
				GUIManager.GetInstance().gameGUI.NotEnoughCash();
				break;
			case SystemEvent.Immobile:
			case SystemEvent.Overburdened:
			case SystemEvent.CallForHelp:
			case SystemEvent.MissingAnim:
			case SystemEvent.CantKickLegBroken:
			case SystemEvent.KnockedOut:
			case SystemEvent.KnockedDown:
			case SystemEvent.NoPath:
			case SystemEvent.Incapacitated:
			case SystemEvent.TargetIndestructible:
			case SystemEvent.OutOfAmmo:
				messageType = OverHeadMessageType.RedText;
				break;
		}

		if(displayTime == 0)
		{
			displayTime = Utilities.GetTextScreenTime(text);
		}

		// The lookup happens after the text is built, so the text uses the unit's own ID while the
		// message is filed under its vehicle.
		Entity entity = Utilities.FindEntityById(entityID);
		// messages of passengers are shown above their vehicle
		if(entity is UnitController && ((UnitController)entity).currentVehicle != null)
		{
			entityID = ((UnitController)entity).currentVehicle.photonView.viewID;
		}

		if(overheadMessages.ContainsKey(entityID))
		{
			overheadMessages[entityID].Add(new ChatMessage(text, displayTime, messageType, false));
		}else {
			overheadMessages.Add(entityID, new List<ChatMessage>());
			overheadMessages[entityID].Add(new ChatMessage(text, displayTime, messageType, false));
		}

		// Crippled or knocked-out states flash the condition display for the selected unit; the
		// comparison uses entityID after the vehicle redirect.
		if(guiManager.gameGUI.selectedUnit != null && guiManager.gameGUI.selectedUnit.photonView.viewID == entityID)
		{
			if(eventType == SystemEvent.CrippledLimb || eventType == SystemEvent.KnockedOut)
			{
				guiManager.gameGUI.conditionFlashCounter = 6f;
			}
		}
	}

	public IEnumerable<int> GetOverHeadMessageKeys()
	{
		return overheadMessages.Keys;
	}

	/// <summary>
	/// Throws for an entity without an entry; callers are expected to take keys from
	/// GetOverHeadMessageKeys.
	/// </summary>
	public List<ChatMessage> GetOverHeadMessagesForEntity(int entityID)
	{
		return overheadMessages[entityID];
	}

	public void RemoveOverHeadMessages(int entityID)
	{
		overheadMessages.Remove(entityID);
	}

	/// <summary>
	/// Drops expired messages in place, going by unscaled time so a changed time scale does not
	/// stretch display time. Emptied lists stay in the dictionary until RemoveOverHeadMessages or a
	/// clear.
	/// </summary>
	private void HandleOverheadMessages()
	{
		foreach(List<ChatMessage> messages in overheadMessages.Values)
		{
			for(int i = 0; i < messages.Count; i++)
			{
				if(messages[i].expiresAt < Time.unscaledTime)
				{
					messages.RemoveAt(i);
					i--;
				}
			}
		}

		for(int i = 0; i < chatMessages.Count; i++)
		{
			if(chatMessages[i].expiresAt < Time.unscaledTime)
			{
				chatMessages.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// A client flips its own copy and asks the host to flip too. The host flips and broadcasts the
	/// list, which then replaces the client's copy.
	/// </summary>
	[PunRPC]
	public void ToggleReady(PhotonPlayer player)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("ToggleReady", PhotonTargets.MasterClient, player);
			PhotonNetwork.SendOutgoingCommands();
		}

		PlayerInfo info = FindPlayerInfo(player);
		info.ready = !info.ready;

		if(PhotonNetwork.isMasterClient)
		{
			SendPlayerListUpdate();
		}
	}

	/// <summary>
	/// Clients forward to the host with their own PhotonPlayer, not the argument. The host stores
	/// the squad, moves the player to LoadingMap unless it is late joining, and clears
	/// customCharacter on each character.
	/// </summary>
	[PunRPC]
	public void SetCharacters(byte[] serializedCharacterList, PhotonPlayer player)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("SetCharacters", PhotonTargets.MasterClient, serializedCharacterList, PhotonNetwork.player);
			PhotonNetwork.SendOutgoingCommands();
			return;
		}

		List<CharacterData> characters = Utilities.DeSerialize<List<CharacterData>>(serializedCharacterList);
		PlayerInfo info = FindPlayerInfo(player);
		if(characters != null)
		{
			info.characters = characters;
		}else {
			Debug.LogError("Error: Null character list received!");
		}

		// Status still changes when the list failed to deserialize.
		if(info.lateJoinRoutine == null)
		{
			info.status = PlayerStatus.LoadingMap;
		}

		if(characters != null)
		{
			foreach(CharacterData character in characters)
			{
				character.customCharacter = false;
			}
		}
	}

	/// <summary>
	/// Only the host applies the change, and the role goes back to -1. Team limits are checked by
	/// CanJoinTeam, not here.
	/// </summary>
	[PunRPC]
	public void SetTeam(int newTeam, PhotonPlayer player)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("SetTeam", PhotonTargets.MasterClient, newTeam, player);
			PhotonNetwork.SendOutgoingCommands();
			return;
		}

		PlayerInfo info = FindPlayerInfo(player);
		info.team = newTeam;
		info.role = -1;

		if(currentMapData != null)
		{
			AddRemoveAIPlayersAsNecessary();
		}
	}

	/// <summary>
	/// Accepts -1 for no role, a role with a negative limit (unlimited), or a role under its limit;
	/// otherwise the old role stays. With a limit of 2 and two players already in the role, the
	/// request is rejected. The player must already have a real team index.
	/// </summary>
	[PunRPC]
	public void SetRole(int newRole, PhotonPlayer player)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("SetRole", PhotonTargets.MasterClient, newRole, player);
			PhotonNetwork.SendOutgoingCommands();
			return;
		}

		PlayerInfo info = FindPlayerInfo(player);
		TeamData data = currentMapData.teams[info.team];
		int rolePlayers = GetPlayersInTeamRole(info.team, newRole).Count;
		if(newRole == -1 || data.roles[newRole].playerLimit < 0 || rolePlayers < data.roles[newRole].playerLimit)
		{
			info.role = newRole;
		}
	}

	/// <summary>
	/// Post-decrement: successive calls return -2, -3, and so on.
	/// </summary>
	private int GetNextAIPlayerID()
	{
		return last_AI_ID--;
	}

	/// <summary>
	/// Keeps non-human entries in line. A team with addAIWhenEmpty and nobody in it gets an AI
	/// controller; one non-bot AI is removed from a team that has humans or does not want AI. AI
	/// left on auto-select are dropped. Bots are then added or removed until they equal
	/// serverConfig.botCount minus connected humans, clamped to 0–16; botCount 6 with 4 humans
	/// gives 2 bots.
	/// </summary>
	public void AddRemoveAIPlayersAsNecessary()
	{
		for(int team = 0, teamCount = (currentMapData == null ? 0 : currentMapData.teams.Count); team < teamCount; team++)
		{
			int humans = 0;
			int ais = 0;
			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.team == team)
				{
					// Bots count toward a team's AI tally, so a team holding a bot gets no extra
					// AI controller.
					if(info.photonPlayer == null)
					{
						ais++;
					}else {
						humans++;
					}
				}
			}

			// empty teams that need a controller get an AI player
			if(currentMapData.teams[team].addAIWhenEmpty && ais == 0 && humans == 0)
			{
				PlayerInfo aiInfo = new PlayerInfo();
				aiInfo.playerID = GetNextAIPlayerID();
				aiInfo.team = team;
				aiInfo.ready = true;
				aiInfo.levelLoaded = true;
				aiInfo.mapLoadProgress = 100;
				aiInfo.status = PlayerStatus.Ready;
				players.Add(aiInfo);
				ais++;
			}

			if(ais > 0)
			{
				if(humans > 0 || !currentMapData.teams[team].addAIWhenEmpty)
				{
					for(int i = 0; i<players.Count; i++)
					{
						PlayerInfo info = players[i];
						// Removes at most one AI per team per call; bots are left to the bot count
						// below.
						if(info.team == team && info.photonPlayer == null && !info.isBot)
						{
							players.Remove(info);
							ais--;
							break;
						}
					}
				}
			}
		}

		// i-- after Remove keeps the scan on the element that moved into place.
		for(int i = 0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.team == AUTOSELECTTEAM && info.photonPlayer == null && !info.isBot)
			{
				players.Remove(info);
				i--;
			}
		}

		int botCount = 0;
		int humanCount = 0;
		for(int i = 0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer == null && info.isBot)
			{
				botCount++;
			}
			if(info.photonPlayer != null && !info.disconnected)
			{
				humanCount++;
			}
		}

		// Disconnected humans do not reduce the wanted number of bots.
		int wantedBots = Mathf.Clamp(serverConfig.botCount - humanCount, 0, 16);
		while(botCount < wantedBots)
		{
			botCount++;
			PlayerInfo botInfo = new PlayerInfo();
			botInfo.isBot = true;
			botInfo.playerID = GetNextAIPlayerID();
			botInfo.ready = true;
			botInfo.levelLoaded = true;
			botInfo.mapLoadProgress = 100;
			botInfo.status = PlayerStatus.Ready;
			players.Add(botInfo);
		}
		// Each pass removes the first bot in list order, wherever it is.
		while(botCount > wantedBots)
		{
			botCount--;
			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.photonPlayer == null && info.isBot)
				{
					players.Remove(info);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ignores teams with addAIWhenEmpty. It finds the largest team and the smallest team that
	/// still has room, and when they differ by more than one it moves up to difference minus one
	/// non-human entries from the first to the second. Sizes 5 and 1 differ by 4, so up to 3 move,
	/// giving 2 and 4. Humans are never moved.
	/// </summary>
	public void BalanceBots()
	{
		int teamCount = currentMapData == null ? 0 : currentMapData.teams.Count;
		int largestTeam = -1;
		int maxPlayers = 0;
		int smallestTeam = -1;
		int minPlayers = int.MaxValue;
		for(int i = 0; i < teamCount; i++)
		{
			if(currentMapData.teams[i].addAIWhenEmpty)
			{
				continue;
			}

			int count = GetPlayersInTeam(i).Count;
			if(count > maxPlayers)
			{
				maxPlayers = count;
				largestTeam = i;
			}
			if(count < minPlayers)
			{
				if(currentMapData.teams[i].playerLimit == -1 || count < currentMapData.teams[i].playerLimit)
				{
					minPlayers = count;
					smallestTeam = i;
				}
			}
		}

		int difference = maxPlayers - minPlayers;
		int moved = 0;
		// No team with room leaves smallestTeam at -1, and nothing moves.
		if(difference > 1 && largestTeam != -1 && smallestTeam != -1 && largestTeam != smallestTeam)
		{
			List<PlayerInfo> candidates = GetPlayersInTeam(largestTeam);
			for(int i = 0; i < candidates.Count && moved < difference - 1; i++)
			{
				if(candidates[i].photonPlayer == null)
				{
					candidates[i].team = smallestTeam;
					moved++;
				}
			}
		}
	}

	/// <summary>
	/// Each bot gets squadSize premade characters drawn at random, repeats allowed. The list is
	/// rebuilt per bot and filtered by the excluded GUIDs, and in Territory games by dog and
	/// valkyrie races. At least one premade must remain when squadSize is above zero.
	/// </summary>
	private void PickBotCharacters()
	{
		// Premade characters excluded from bot squads, matched by guid.
		string[] excludedCharacters = new string[]{"4e170fbe-ced0-4933-8bea-128f67ad2b2e", "3b0fd951-5a91-4e70-b140-e5216c5380e6", "994c462c-ea90-4fd2-aad0-d84420b67319", "b5b3ab5b-6edc-4bb0-86d7-b4ea04b5aab0", "2dd675b6-c181-4d8d-ba85-e8272dfb6636", "11446247-37ed-4916-b6bb-49e8c9406166", "cb1ab345-9f49-4bd9-a856-a44f8b16c09a", "b9b4b7da-1bed-45dc-aba9-094521123a81"};
		for(int i = 0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer == null && info.isBot)
			{
				List<CharacterData> premades = CharacterData.GetAllPremades();
				for(int j = 0; j < premades.Count; j++)
				{
					if(serverConfig.gameStyle == GameStyleID.Territory)
					{
						if(premades[j].race == RaceID.Dog || premades[j].race == RaceID.Valkyrie)
						{
							// j-- keeps the index on the premade that moved into place.
							premades.RemoveAt(j--);
							continue;
						}
					}
					if(System.Array.IndexOf(excludedCharacters, premades[j].guid) != -1)
					{
						premades.RemoveAt(j--);
					}
				}

				List<CharacterData> squad = new List<CharacterData>();
				for(int j = 0; j < serverConfig.squadSize; j++)
				{
					squad.Add(premades[UnityEngine.Random.Range(0, premades.Count)]);
				}
				info.characters = squad;
			}
		}
	}

	/// <summary>
	/// Clients forward to the host. The host marks the player loaded and Ready, which the Starting
	/// state waits for through IsEveryoneLoaded.
	/// </summary>
	[PunRPC]
	public void LevelLoaded(PhotonPlayer player)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("LevelLoaded", PhotonTargets.MasterClient, player);
			return;
		}

		PlayerInfo info = FindPlayerInfo(player);
		info.levelLoaded = true;
		info.status = PlayerStatus.Ready;
	}

	/// <summary>
	/// Clients forward the serialized data to the host, which deserializes it and applies it to
	/// both copies.
	/// </summary>
	[PunRPC]
	public void UpdateCharacterInfo(int ownerPlayerID, int charIndex, byte[] serializedCharacterData)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			photonView.RPC("UpdateCharacterInfo", PhotonTargets.MasterClient, ownerPlayerID, charIndex, serializedCharacterData);
			PhotonNetwork.SendOutgoingCommands();
			return;
		}

		CharacterData charData = Utilities.DeSerialize<CharacterData>(serializedCharacterData);
		UpdateCharacterInfo(ownerPlayerID, charIndex, charData);
	}

	/// <summary>
	/// Index-matched: the character and the unit at charIndex are both updated, so the units list
	/// must be in character order.
	/// </summary>
	public void UpdateCharacterInfo(int ownerPlayerID, int charIndex, CharacterData updatedCharData)
	{
		PlayerInfo info = FindPlayerInfo(ownerPlayerID);
		info.characters[charIndex].UpdateCharData(updatedCharData);
		info.units[charIndex].charInfo.UpdateCharData(updatedCharData);
	}

	/// <summary>
	/// Changes only the stored character, not the live unit.
	/// </summary>
	public void OverrideCharacterInfo(int ownerPlayerID, int charIndex, CharacterData updatedCharData)
	{
		PlayerInfo info = FindPlayerInfo(ownerPlayerID);
		info.characters[charIndex].UpdateCharData(updatedCharData);
	}

	/// <summary>
	/// Centers the camera on the first local unit, selects it and resets roof popping. Does nothing
	/// without a camera or units.
	/// </summary>
	[PunRPC]
	public void RePositionCamera()
	{
		if(IsoCameraMovement.GetInstance() == null)
		{
			return;
		}

		PlayerInfo myInfo = FindPlayerInfo(PhotonNetwork.player);
		if(myInfo.units.Count > 0)
		{
			Vector3 pos = myInfo.units[0].transform.position;
			IsoCameraMovement.GetInstance().SetPosition(pos, false, 0.5f);
			guiManager.GetInputHandler().SelectUnit(myInfo.units[0]);
			guiManager.GetInputHandler().roofPopOffset = 0;
			guiManager.GetInputHandler().HandleRoofPopping();
		}
	}

	/// <summary>
	/// Coroutine RPC: looks at pos, then after 1.5 seconds of real time optionally goes back to the
	/// selected unit, which must exist.
	/// </summary>
	[PunRPC]
	public IEnumerator PositionCamera(Vector3 pos, bool returnToUnit)
	{
		IsoCameraMovement.GetInstance().SetPosition(pos, true, 0.5f);
		yield return new WaitForSecondsRealtime(1.5f);
		if(returnToUnit)
		{
			IsoCameraMovement.GetInstance().SetPosition(guiManager.gameGUI.selectedUnit.transform.position, true, 0.5f);
		}
	}

	/// <summary>
	/// Resets map state only when something changed: a different ID, no data yet, or a campaign
	/// mission whose name differs from the loaded map's. Zero is ignored. Clients call this from
	/// every serialized update, so this test keeps them from reloading each time.
	/// </summary>
	public void SetCurrentMap(MapDataLocation mapDataLocation, ulong fileID, string campaignName = null, string campaignMissionName = null)
	{
		if(fileID != 0)
		{
			if(currentMapId != fileID || currentMapData == null || (campaignName != null && currentMapData.name != campaignMissionName))
			{
				Debug.Log("SetCurrentMap " + fileID);
				ClearTeams();
				currentMapId = fileID;
				curentCampaignName = campaignName;
				curentCampaignMission = campaignMissionName;
				// Setting this to null makes LoadMapWhenAvailable read the new map on a later
				// frame.
				currentMapData = null;
				currentMapLocation = mapDataLocation;

				if(!PhotonNetwork.offlineMode && PhotonNetwork.isMasterClient)
				{
					// Only an online host remembers the map for the next session.
					PlayerPrefs.SetString("LastHostedMap", currentMapId.ToString());
				}

				// For user content, a false result from DownloadUGCMapIfNecessary is treated as a
				// download in progress: it is announced, 0% is reported and a ready client is
				// unreadied. A true result while the map is neither downloading nor available
				// means it cannot be had.
				if(fileID > MapCache.OFFICIAL_MAP_THRESHOLD)
				{
					if(!mapCache.DownloadUGCMapIfNecessary(fileID))
					{
						ReceiveSystemMessage("Downloading map");
						photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, PhotonNetwork.player, 0);

						//if player is ready without map downloaded on regular client, unready it
						if(PhotonNetwork.isNonMasterClientInRoom && FindPlayerInfo(PhotonNetwork.player) != null && FindPlayerInfo(PhotonNetwork.player).ready)
						{
							Debug.Log("Unready client with no map");
							ToggleReady(PhotonNetwork.player);
						}
					}else if(!mapCache.IsUGCMapDownloading(fileID) && !mapCache.IsUGCMapAvailable(fileID))
					{
						Debug.LogError("Missing map " + fileID);
						guiManager.ShowMessage(Texts.GetText("UI.Generic.MapUnavailable"));
					}
				}
			}
		}
	}

	public ServerConfig GetServerConfig()
	{
		return serverConfig;
	}

	/// <summary>
	/// The host sets the config locally and sends a string-serialized copy to the other clients,
	/// who replace theirs wholesale.
	/// </summary>
	public void SetServerConfig(ServerConfig config)
	{
		serverConfig = config;
		string serializedConfig = Utilities.StringSerializeObject<ServerConfig>(config);
		photonView.RPC("ReceiveUpdatedConfig", PhotonTargets.Others, serializedConfig);
	}

	[PunRPC]
	public void ReceiveUpdatedConfig(string serializedConfig)
	{
		ServerConfig config = Utilities.StringDeSerializeObject<ServerConfig>(serializedConfig);
		serverConfig = config;
	}

	public MapData GetCurrentMapData()
	{
		return currentMapData;
	}

	/// <summary>
	/// Map ID and location are taken from the data itself; newData must not be null.
	/// </summary>
	public void SetCurrentMapData(MapData newData)
	{
		currentMapData = newData;
		currentMapId = newData.publishedFileID;
		currentMapLocation = newData.mapDataLocation;
	}

	/// <summary>
	/// Runs on all clients between rounds. It resets input, GUI, line of sight, spawn point
	/// entities, decals, messages, objectives, wave systems, dead bodies and respawn timers, and
	/// then removes everything under 'TemporaryObjects'.
	/// </summary>
	[PunRPC]
	public void RoundEndCleanup()
	{
		if(GUIManager.GetInstance().GetInputHandler() != null)
		{
			GUIManager.GetInstance().GetInputHandler().Reset();
		}
		if(guiManager.GetCurrentScreen() == GUIManager.GUIScreen.ingame)
		{
			guiManager.gameGUI.Reset();
		}
		LOSmanager.Reset();
		foreach(SpawnPoint sp in spawnPoints)
		{
			sp.CleanUpEntity();
		}

		if(DecalManager.GetInstance() != null)
		{
			DecalManager.GetInstance().CleanAll();
		}

		overheadMessages.Clear();

		ResetObjectives();
		ResetWaveSystems();
		deadBodies.Clear();

		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			info.respawnTimer = 0;
		}

		GameObject temporaryObjects = GameObject.Find("TemporaryObjects");
		if(temporaryObjects != null)
		{
			// Children are collected first and then destroyed.
			List<GameObject> toDelete = new List<GameObject>();
			foreach(Transform t in temporaryObjects.transform)
			{
				toDelete.Add(t.gameObject);
			}
			foreach(GameObject g in toDelete)
			{
				GameObject.Destroy(g.gameObject);
			}
		}
		Utilities.ClearCachedComponents();
	}

	/// <summary>
	/// Per-round counters only; the totals stay.
	/// </summary>
	private void ResetKillDeaths()
	{
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			info.kills = 0;
			info.assists = 0;
			info.deaths = 0;
			info.units.Clear();
		}
	}

	/// <summary>
	/// Networked items, those with a view ID, are destroyed through NetDestroy, one per frame.
	/// Local-only items are destroyed directly along with their active instance. droppedOnly limits
	/// this to items lying on the ground.
	/// </summary>
	public IEnumerator CleanUpItems(bool droppedOnly)
	{
		Item[] items = (Item[])FindObjectsOfType(typeof(Item));
		foreach(Item item in items)
		{
			if(item != null)
			{
				if(!droppedOnly || item.IsDropped())
				{
					if(item.photonView.viewID != 0)
					{
						item.DestroyInstance();
						NetDestroy(item.gameObject);
						yield return null;
					}else
					{
						if(item.GetActiveInstance() != null)
						{
							Destroy(item.GetActiveInstance().gameObject);
						}
						Destroy(item.gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Destroyed entries are skipped. Networked ones go through NetDestroy and the rest are
	/// destroyed locally, then the registry is emptied.
	/// </summary>
	public void CleanUpBuiltEntities()
	{
		foreach(Entity e in builtEntities)
		{
			if(e != null)
			{
				if(e.photonView != null && e.photonView.viewID != 0)
				{
					NetDestroy(e.gameObject);
				}else
				{
					Destroy(e.gameObject);
				}
			}
		}
		builtEntities.Clear();
	}

	public void RegisterBuiltEntity(Entity entity)
	{
		if(!builtEntities.Contains(entity))
		{
			builtEntities.Add(entity);
		}
	}

	/// <summary>
	/// Puts every entry, bots and AI included, back on the auto-select team.
	/// </summary>
	private void ClearTeams()
	{
		for(int i = 0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			info.team = AUTOSELECTTEAM;
		}
	}

	/// <summary>
	/// Skipped in free-for-all. Players are sorted with PlayerListSorter; each connected
	/// auto-select entry then gets the least filled team, counting humans only for humans and
	/// everyone for bots and AI. Teams that require a role give one out. Assignments happen one at
	/// a time, so each changes the next count.
	/// </summary>
	public void AutoAssignTeamsAndRoles()
	{
		if(!this.serverConfig.freeForAllMode)
		{
			this.players.Sort(new PlayerListSorter());

			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.team == AUTOSELECTTEAM && !info.disconnected)
				{
					info.team = GetTeamWithLeastPlayers(info.photonPlayer != null);
				}

				if(info.team >= 0 && info.role == -1 && currentMapData.teams[info.team].roleRequired)
				{
					info.role = GetAvailableRole(info.team);
				}
			}
		}
	}

	/// <summary>
	/// Lowest index wins ties, and if every team is full it returns 0. Counts [2,1,1] with no
	/// limits give team 1.
	/// </summary>
	private int GetTeamWithLeastPlayers(bool humansOnly)
	{
		int minPlayers = int.MaxValue;
		int selectedTeam = 0;
		for(int i = 0, l = currentMapData.teams.Count; i < l; i++)
		{
			int teamCount = GetPlayersInTeam(i,humansOnly).Count;
			if(teamCount < minPlayers)
			{
				if(teamCount < currentMapData.teams[i].playerLimit || currentMapData.teams[i].playerLimit == -1)
				{
					minPlayers = teamCount;
					selectedTeam = i;
				}
			}
		}
		return selectedTeam;
	}

	/// <summary>
	/// Returns the least filled role with room, the first index on ties; -1 when every role is full
	/// or the team has none.
	/// </summary>
	private int GetAvailableRole(int team)
	{
		int role = -1;
		int minPlayers = int.MaxValue;
		TeamData data = currentMapData.teams[team];
		for(int roleIndex = 0; roleIndex < data.roles.Count; roleIndex++)
		{
			Role r = data.roles[roleIndex];
			int teamRolePlayers = GetPlayersInTeamRole(team, roleIndex).Count;
			if(teamRolePlayers < r.playerLimit || r.playerLimit < 0)
			{
				if(teamRolePlayers < minPlayers)
				{
					role = roleIndex;
					minPlayers = teamRolePlayers;
				}
			}
		}
		return role;
	}

	/// <summary>
	/// Spawns the whole squad at one point, one character every 0.1 seconds, each with its index in
	/// the characters list. With no spawn point found it logs and spawns nothing.
	/// </summary>
	private IEnumerator SpawnPlayer(PlayerInfo player)
	{
		if(spawnPoints.Count == 0)
			FindSpawnPoints();

		SpawnPoint spawnPoint = FindGoodSpawnPoint(player);
		if(spawnPoint == null)
		{
			Debug.Log("No spawnPoint found for player: " + player.photonPlayer + " team: " + player.team);
			yield break;
		}
		for(int i=0; i<player.characters.Count; i++)
		{
			spawnPoint.SpawnPlayerCharacter(player.playerID, i, player.characters[i]);
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Counts entries with a PhotonPlayer in the team, including ones flagged disconnected.
	/// Negative teams, unlimited teams and the case with no map loaded always allow joining.
	/// </summary>
	public bool CanJoinTeam(int newTeam)
	{
		if(currentMapData != null)
		{
			int teammates = 0;

			for(int i = 0; i<players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.team == newTeam && info.photonPlayer != null)
				{
					teammates++;
				}
			}

			TeamData data = (newTeam <= AUTOSELECTTEAM? null : currentMapData.teams[newTeam]);
			if(newTeam <= AUTOSELECTTEAM || data.playerLimit < 0 || teammates < data.playerLimit)
			{
				return true;
			}else{
				return false;
			}
		}else {
			return true;
		}
	}

	/// <summary>
	/// Runs where it is called. It sets the respawn timer when the owner's last unit died. In a
	/// running round it also counts the death, credits or debits the killer, shares XP as
	/// configured and pays cash. ScriptEngine is told in every state.
	/// </summary>
	public void UnitDied(int ownerPlayerID, int targetID, int killerID)
	{
		PlayerInfo info = FindPlayerInfo(ownerPlayerID);
		UnitController target = (UnitController) Utilities.FindEntityById(targetID);
		Entity murderer = Utilities.FindEntityById(killerID);
		// Checked after the death, so the timer starts only when no unit of the owner is still
		// alive.
		if(info != null && !info.disconnected && this.serverConfig.respawnTimer > 0 && !this.IsPlayerAlive(info))
		{
			info.respawnTimer = this.serverConfig.respawnTimer;
		}
		if(this.currentState == GameState.Running)
		{
			if(info != null)
			{
				info.deaths++;
				info.deathsTotal++;
			}

			PlayerInfo killerInfo = null;
			if(murderer != null)
			{
				killerInfo = FindPlayerInfo(murderer.GetOwnerPlayerID());
				if( killerInfo != null)
				{
					// Friendly covers the same owner, the same team and allied teams; friendly
					// kills subtract a kill and add scoreRewardTeamKill.
					if(IsFriendly(ownerPlayerID, murderer) || murderer.IsOwnedBy(ownerPlayerID))
					{//Friendly fire, or suicide - remove kill
						killerInfo.kills--;
						killerInfo.killsTotal--;
						killerInfo.score += AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardTeamKill;
					}else {
						killerInfo.kills++;
						killerInfo.killsTotal++;
						killerInfo.score += AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardEnemyKill;
					}
				}
			}

			// XP goes to the killing unit (Char), all of the killer's units (Squad) or every unit
			// in the killer's team (Team). A unit whose charGMIndex is not -1 also credits the
			// matching entry in its owner's characters list.
			if(this.serverConfig.enableXP != ServerConfig.XPSetting.OFF && target != null && target.charInfo.killReward_XP > 0 && killerInfo != null)
			{
				switch(this.serverConfig.enableXP)
				{
					case ServerConfig.XPSetting.Char:
						if(murderer is UnitController)
						{
							((UnitController)murderer).charInfo.gainedExperience += target.charInfo.killReward_XP;
							// AUTOSELECTTEAM is -1 and serves here as the value for no character
							// index.
							if(((UnitController)murderer).charGMIndex != GameManager.AUTOSELECTTEAM)
							{
								killerInfo.characters[((UnitController)murderer).charGMIndex].gainedExperience += target.charInfo.killReward_XP;
							}
						}
						break;
					case ServerConfig.XPSetting.Squad:
						foreach(UnitController unit in killerInfo.units)
						{
							unit.charInfo.gainedExperience += target.charInfo.killReward_XP;
							if(unit.charGMIndex != GameManager.AUTOSELECTTEAM)
							{
								killerInfo.characters[unit.charGMIndex].gainedExperience += target.charInfo.killReward_XP;
							}
						}
						break;
					case ServerConfig.XPSetting.Team:
						List<PlayerInfo> teamates = GetPlayersInTeam(killerInfo.team);
						foreach(PlayerInfo pInfo in teamates)
						{
							foreach(UnitController unit in pInfo.units)
							{
								unit.charInfo.gainedExperience += target.charInfo.killReward_XP;
								if(unit.charGMIndex != GameManager.AUTOSELECTTEAM)
								{
									pInfo.characters[unit.charGMIndex].gainedExperience += target.charInfo.killReward_XP;
								}
							}
						}
						break;
				}
			}

			if(target != null && target.charInfo.killReward_Cash > 0 && killerInfo != null)
			{
				killerInfo.cash += target.charInfo.killReward_Cash;
			}
		}
		ScriptEngine.GetInstance().OnUnitDeath(target, murderer);
	}

	/// <summary>
	/// Checks in order: custom and campaign maps never end here; then the time limit; then the
	/// free-for-all frag limit. Without respawns, one or no survivors in free-for-all, or one or no
	/// living teams otherwise, end the round as FragLimitReached. Then team deathmatch kill totals
	/// against fragLimit, and Territory once every switch is taken. With respawnTimer 0 in team
	/// mode, the last two checks are not reached.
	/// </summary>
	private RoundEndReason IsRoundOver()
	{
		if(this.serverConfig.gameStyle == GameStyleID.Custom_maps || this.serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			return RoundEndReason.None;
		}

		if(IsTimeLimitReached())
		{
			return RoundEndReason.TimeLimitReached;
		}

		if(this.serverConfig.freeForAllMode && IsFragLimitReached())
		{
			return RoundEndReason.FragLimitReached;
		}

		if(this.serverConfig.freeForAllMode && this.serverConfig.respawnTimer == 0)
		{
			int aliveCount = 0;
			for(int i = 0; i<this.players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(IsPlayerAlive(info))
				{
					aliveCount++;
				}
			}
			return (aliveCount <= 1 ? RoundEndReason.FragLimitReached : RoundEndReason.None);
		}

		if(!this.serverConfig.freeForAllMode && this.serverConfig.respawnTimer == 0)
		{
			int teamsWithAlive = 0;
			for(int i = 0; i<currentMapData.teams.Count; i++)
			{
				// A team also counts as alive while one of its active wave systems still has waves
				// left.
				if(IsTeamAlive(i))
				{
					teamsWithAlive++;
				}
			}

			return (teamsWithAlive <= 1 ? RoundEndReason.FragLimitReached : RoundEndReason.None);
		}

		if(this.serverConfig.gameStyle == GameStyleID.TeamDeathMatch)
		{
			for(int i = 0; i<currentMapData.teams.Count; i++)
			{
				int killsCount = 0;
				for(int j = 0; j<players.Count; j++)
				{
					PlayerInfo info = players[j];
					if(info.team == i)
					{
						killsCount += info.kills;
					}
				}

				// Team kill totals are written into wins here, so they are streamed to clients as
				// scores.
				currentMapData.teams[i].wins = (killsCount);

				if(this.serverConfig.fragLimit > 0 && killsCount >= this.serverConfig.fragLimit)
				{
					return RoundEndReason.FragLimitReached;
				}
			}
		}

		if(this.serverConfig.gameStyle == GameStyleID.Territory && currentTerritoryIndex > territorySwitches.Count)
		{
			return RoundEndReason.ObjectiveCompleted;
		}
		return RoundEndReason.None;
	}

	public void ProcessFlagCaptured(UnitController unit)
	{
		if(this.serverConfig.gameStyle == GameStyleID.CaptureTheGas)
		{
			if(this.currentState == GameState.Running)
			{
				PlayerInfo capperInfo = FindPlayerInfo (unit.ownerPlayerID);
				capperInfo.score += AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardObjective;
				TeamVictory(capperInfo.team);

			}
		}
	}

	/// <summary>
	/// Chooses winners by game style and sends each human a victory, defeat or draw. Styles not
	/// listed end with no winners, which counts as a draw.
	/// </summary>
	private void HandleRoundEnd(RoundEndReason reason)
	{
		List<PlayerInfo> winners = new List<PlayerInfo>();

		switch(this.serverConfig.gameStyle)
		{
			case GameStyleID.FreeForAll:
				// Free-for-all: every player tied at the highest kill count wins. With no kills at
				// all nobody wins.
				int bestScore = 0;
				//find the top player
				for(int i = 0; i<this.players.Count; i++)
				{
					PlayerInfo info = players[i];
					if(info.kills > bestScore)
					{
						bestScore = info.kills;
					}
				}

				//find all winners with the top score (can end in a tie)
				for(int i = 0; i<this.players.Count; i++)
				{
					PlayerInfo info = this.players[i];
					if(bestScore > 0  && info.kills == bestScore)
					{
						winners.Add(info);
					}
				}
				break;

			case GameStyleID.TeamDeathMatch:

				if(this.serverConfig.gameStyle == GameStyleID.TeamDeathMatch)
				{
					// Team deathmatch: a team with more kills replaces the winners, and a tie with
					// the current best clears the list, though a later higher team still fills it.
					// Kills [3,3,5] make team 2 the winner; [5,3,5] is a draw.
					int topScore = Int32.MinValue;
					for(int i = 0; i<currentMapData.teams.Count; i++)
					{
						int killsCount = 0;
						for(int j = 0; j<this.players.Count; j++)
						{
							PlayerInfo info = players[j];
							if(info.team == i)
							{
								killsCount += info.kills;
							}
						}

						currentMapData.teams[i].wins = (killsCount);

						if(killsCount > topScore)
						{
							topScore = killsCount;
							winners.Clear();
							winners.AddRange(GetPlayersInTeam(i));
						}else if(killsCount == topScore)
						{
							winners.Clear();
						}


					}
				}
				break;
			case GameStyleID.LastTeamStanding:
				// Last team standing: the team with the most living units wins and gets a win. A
				// tie for the top, or no team with living units, is a draw.
				int maxAliveUnitsCount = 0;
				int bestTeamIndex = -1;
				bool tie = false;
				for(int i = 0; i<currentMapData.teams.Count; i++)
				{
					int aliveTeamersCount = CountAliveUnitsInTeam(i);
					if(aliveTeamersCount > maxAliveUnitsCount)
					{
						maxAliveUnitsCount = aliveTeamersCount;
						bestTeamIndex = i;
						tie = false;
					}else if(aliveTeamersCount == maxAliveUnitsCount)
					{
						tie = true;
					}
				}
				if(!tie && bestTeamIndex != -1)
				{
					winners.AddRange(GetPlayersInTeam(bestTeamIndex));
					currentMapData.teams[bestTeamIndex].wins++;
				}
				break;

			case GameStyleID.Cooperative:
			case GameStyleID.SoloMission:
				// Coop and solo: the lowest-index team still alive, wave systems included, wins.
				for(int i = 0; i<currentMapData.teams.Count; i++)
				{
					if(IsTeamAlive(i))
					{
						winners.AddRange(GetPlayersInTeam(i));
						currentMapData.teams[i].wins++;
						break;
					}
				}
				break;

			case GameStyleID.Territory:
				// Territory on timeout: the team holding the first switch wins; other end reasons
				// leave no winners.
				if(reason == RoundEndReason.TimeLimitReached)
				{
					winners.AddRange(GetPlayersInTeam(territorySwitches[0].team));
					currentMapData.teams[territorySwitches[0].team].wins++;
				}
				break;

		}
		NotifyWinners (winners, reason);
	}

	/// <summary>
	/// Credits the team, notifies everyone and starts the round-over pause.
	/// </summary>
	internal void TeamVictory(int winnerTeam)
	{
		currentMapData.teams[winnerTeam].wins++;
		List<PlayerInfo> winners = GetPlayersInTeam(winnerTeam);
		NotifyWinners (winners, RoundEndReason.ObjectiveCompleted);
		EndRound();
	}

	/// <summary>
	/// An empty winner list means a draw for everyone; otherwise each connected human gets victory
	/// or defeat. Bots and AI get no message.
	/// </summary>
	internal void NotifyWinners(List<PlayerInfo> winners, RoundEndReason reason)
	{
		for(int i = 0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(winners.Count == 0)
			{
				if(info.photonPlayer != null)
				{
					photonView.RPC("PlayerDraw", info.photonPlayer, (int)reason);
				}
			}else if(winners.Contains(info))
			{
				if(info.photonPlayer != null)
				{
					photonView.RPC("PlayerVictory", info.photonPlayer, (int)reason);
				}
			}else {
				if(info.photonPlayer != null)
				{
					photonView.RPC("PlayerDefeat", info.photonPlayer, (int)reason);
				}
			}
		}
	}

	[PunRPC]
	public void PlayerVictory(int reason)
	{
		guiManager.gameGUI.ShowVictoryLabel((RoundEndReason)reason);
	}

	[PunRPC]
	public void PlayerDefeat(int reason)
	{
		guiManager.gameGUI.ShowDefeatLabel((RoundEndReason)reason);

		if(serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			GUIManager.GetInstance().gameGUI.ShowCampaignDefeatPopup();
		}

		if(serverConfig.gameStyle == GameStyleID.SoloMission)
		{
			// A lost solo mission takes back the round increment from RoundStart.
			roundCount--;
		}
	}

	[PunRPC]
	public void PlayerDraw(int reason)
	{
		guiManager.gameGUI.ShowDrawLabel((RoundEndReason)reason);
	}
	
	/// <summary>
	/// False whenever no time limit is set, whatever the counter says.
	/// </summary>
	private bool IsTimeLimitReached()
	{
		return (this.serverConfig.timeLimit > 0 && this.roundTimeLeftCounter <= 0);
	}

	/// <summary>
	/// True once any single player's per-round kills reach a positive frag limit.
	/// </summary>
	private bool IsFragLimitReached()
	{
		if(this.serverConfig.fragLimit > 0)
		{
			for(int i = 0; i<this.players.Count; i++)
			{
				PlayerInfo info = players[i];
				if(info.kills >= this.serverConfig.fragLimit)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsTeamAlive(int team)
	{
		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.team == team)
			{
				if(IsPlayerAlive(info)) //if anyone alive return team alive
				{
					return true;
				}
			}
		}

		for(int i = 0; i < this.currentMapData.wavesystems.Count; i++)
		{
			WaveSystem sys = currentMapData.wavesystems[i];
			if(sys.active  && sys.team == team && sys.currentWave < sys.waves.Count)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when any unit is alive, or, with the flag, still has incapacitation time left, and the
	/// player is not disconnected. A player with no units counts as dead.
	/// </summary>
	public bool IsPlayerAlive(PlayerInfo player, bool incapacitatedCountsAsAlive = false)
	{
		bool found = false;
		foreach (UnitController unit in player.units)
		{
			if(unit.IsAlive() || (incapacitatedCountsAsAlive && unit.incapacitationTimer > 0))
			{
				found = true;
			}
		}
		return (found && player.disconnected == false);
	}

	/// <summary>
	/// Skips disconnected entries; humansOnly also drops bots and AI.
	/// </summary>
	public List<PlayerInfo> GetPlayersInTeam(int team, bool humansOnly = false)
	{
		List<PlayerInfo> result = new List<PlayerInfo>();

		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.disconnected == false)
			{
				if(info.team == team)
				{
					if(!humansOnly || info.photonPlayer != null)
					{
						result.Add(info);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Disconnected entries are skipped; a role of -1 matches players without a role.
	/// </summary>
	public List<PlayerInfo> GetPlayersInTeamRole(int team, int role)
	{
		List<PlayerInfo> result = new List<PlayerInfo>();

		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.disconnected == false)
			{
				if(info.team == team && info.role == role)
				{
					result.Add(info);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Free-for-all: the highest killsTotal among other connected players. Team modes: the highest
	/// wins of any other team. Zero when there is none.
	/// </summary>
	public int GetBestEnemyScore(PlayerInfo myInfo)
	{
		int result = 0;
		if(this.serverConfig.freeForAllMode)
		{
			for(int i = 0; i<this.players.Count; i++)
			{
				PlayerInfo info = players[i];

				if(!info.disconnected && info != myInfo && info.killsTotal > result)
				{
					result = info.killsTotal;
				}
			}
		}else {
			for(int i = 0, l = currentMapData.teams.Count; i < l; i++)
			{
				if(myInfo.team != i && currentMapData.teams[i].wins > result)
				{
					result = currentMapData.teams[i].wins;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Counts living units, not players, across connected entries of the team.
	/// </summary>
	public int CountAliveUnitsInTeam(int team)
	{
		int playerCount = 0;
		for(int playerIndex = 0; playerIndex < players.Count; playerIndex++)
		{
			PlayerInfo player = players[playerIndex];
			if(player.disconnected == false)
			{
				if(player.team == team)
				{
					for(int i = 0, l = player.units.Count; i<l; i++)
					{
						UnitController unit = player.units[i];
						if(unit != null && unit.IsAlive())
						{
							playerCount ++;
						}
					}
				}
			}
		}
		return playerCount;
	}
	
	/// <summary>
	/// Connected humans not on the spectator team.
	/// </summary>
	public int GetHumanPlayerCount()
	{
		int result = 0;
		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer != null && info.team != SPECTATORTEAM && info.disconnected == false)
			{//ignore spectators and AI and disconnected ones
				result++;
			}
		}
		return result;
	}

	public int GetHumanPlayerCountInTeam(int team)
	{
		int result = 0;
		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer != null && info.team == team && info.disconnected == false)
			{//ignore spectators and AI and disconnected ones
				result++;
			}
		}
		return result;
	}

	/// <summary>
	/// Counts bots and AI controllers together, excluding the spectator team.
	/// </summary>
	public int GetAIPlayerCount()
	{
		int result = 0;
		for(int i = 0; i<this.players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(info.photonPlayer == null && info.team != SPECTATORTEAM)
			{
				result++;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Counts teams with a positive player limit; unlimited teams (-1) are not counted.
	/// </summary>
	public int CountPlayableTeams()
	{
		int result = 0;
		for(int i = 0, l = currentMapData.teams.Count; i < l; i++)
		{
			if(currentMapData.teams[i].playerLimit > 0)
			{
				result++;
			}
		}
		return result;
	}

	/// <summary>
	/// Disconnected entries are ignored, so an empty list counts as loaded.
	/// </summary>
	private bool IsEveryoneLoaded()
	{
		bool result = true;
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(!info.disconnected)
			{
				result = result && info.levelLoaded;
			}
		}
		return result;
	}
	/// <summary>
	/// Same rule as IsEveryoneLoaded, but for the ready flag.
	/// </summary>
	public bool IsEveryoneReady()
	{
		bool result = true;
		for(int i=0; i<players.Count; i++)
		{
			PlayerInfo info = players[i];
			if(!info.disconnected)
			{
				result = result && info.ready;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches the joiner by the Steam ID in their custom properties. A returning player gets their
	/// old entry back, with units, squad and scores, under the new PhotonPlayer; a new one gets a
	/// fresh entry. The host then resends config and the list, announces the join and, in the
	/// lobby, refreshes AI.
	/// </summary>
	private void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		Debug.Log("Player " + player + " connected");

		// The SteamID property is stored as a long and cast through long to ulong.
		CSteamID steamID = (CSteamID)(ulong)(long) player.CustomProperties["SteamID"];
		PlayerInfo info = FindPlayerInfo(steamID);
		PlayerInfo finalInfo;
		if(info == null)
		{
			finalInfo = new PlayerInfo(player);
			players.Add(finalInfo);

		}else {
			Debug.Log("Reconnect");
			info.photonPlayer = player;
			info.disconnected = false;
			info.levelLoaded = false;
			finalInfo = info;
			// Units owned by a returning player are rebound to the new PhotonPlayer.
			foreach(UnitController unit in finalInfo.units)
			{
				if(unit != null)
				{
					unit.ownerPlayer = player;
				}
			}
		}
		if(PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.networkingPeer.ResetPhotonViewsOnSerialize(photonView.viewID);
			photonView.RPC("ReceiveUpdatedConfig", PhotonTargets.Others, Utilities.StringSerializeObject<ServerConfig>(serverConfig));

			SendPlayerListUpdate();

			if(info == null)
			{
				SendSystemMessage(Texts.GetText("UI.Room.NewPlayerConnected").Replace("{PLAYERNAME}", player.NickName), false, 0);
			}else {
				SendSystemMessage(Texts.GetText("UI.Room.OldPlayerConnected").Replace("{PLAYERNAME}", player.NickName), false, 0);
			}
			UpdateServerInfo();

			if(this.currentState == GameState.InLobby)
			{
				this.AddRemoveAIPlayersAsNecessary();
			}
		}
	}

	/// <summary>
	/// Runs on every client; the lobby AI refresh happens right away, before the routine below has
	/// waited.
	/// </summary>
	private void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		Debug.Log("Player " + player + " disconnected");

		StartCoroutine(OnPlayerDisconnectedRoutine(FindPlayerInfo(player)));

		if(this.currentState == GameState.InLobby)
		{
			this.AddRemoveAIPlayersAsNecessary();
		}
	}

	/// <summary>
	/// Marks the entry disconnected, stops any late-join replay for it and waits for spawning to
	/// finish. Then, on the host, outside coop and during a running round, it kills the leaver's
	/// units. The entry is removed only in the lobby, while starting, or when it has no
	/// PhotonPlayer; mid-game humans stay so they can reconnect.
	/// </summary>
	private IEnumerator OnPlayerDisconnectedRoutine(PlayerInfo info)
	{
		info.disconnected = true;
		info.respawnTimer = 0;

		// Only the host announces it, and only for human entries.
		if(PhotonNetwork.isMasterClient && info.photonPlayer != null)
			SendSystemMessage(Texts.GetText("UI.Room.PlayerDisconencted").Replace("{PLAYERNAME}", info.Name), false, 0);

		//Stop late-joining routine, the processing will continue on the client
		if(info.lateJoinRoutine != null)
		{
			// Stopped on the host; the handle is cleared so EndMatch does not stop it again.
			StopCoroutine(info.lateJoinRoutine);
			info.lateJoinRoutine = null;
		}

		//Wait for other routines to finish
		while(spawningRoutinebusy)
		{
			// Polled once a second until the spawn sequence ends.
			Debug.Log("Disconnected during spawning, waiting");
			yield return new WaitForSeconds(1);
		}

		if(PhotonNetwork.isMasterClient)
		{
			// In cooperative games the leaver's units stay in the world.
			if(this.currentState == GameState.Running && this.serverConfig.gameStyle != GameStyleID.Cooperative)
			{
				for(int i=0; i<info.units.Count; i++)
				{
					Vector3 suicideVector = UnityEngine.Random.insideUnitSphere*300;

					if(info.units[i] != null)
					{
						info.units[i].photonView.RPC("Die", PhotonTargets.All, suicideVector, true, 1, false,0);

						if(PhotonNetwork.isMasterClient)
						{
							PlayerInfo unitInfo = FindPlayerInfo(info.units[i].GetOwnerPlayerID());
							// Killing a unit can leave its owner with nothing alive, so the
							// respawn timer is set just as in UnitDied.
							if(unitInfo != null && !unitInfo.disconnected && this.serverConfig.respawnTimer > 0 && !IsPlayerAlive(unitInfo))
							{
								unitInfo.respawnTimer = this.serverConfig.respawnTimer;
							}
						}
					}
				}
			}
			UpdateServerInfo();
		}

		if(currentState == GameState.Starting  || currentState == GameState.InLobby || info.photonPlayer == null)
		{
			players.Remove(info);
		}
	}

	/// <summary>
	/// A host change is not carried over. This client disconnects and returns to the lobby screen
	/// with the host-left message.
	/// </summary>
	private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		Debug.Log("OnMasterClientSwitched");
		Disconnect();
		if(Application.loadedLevel != 1)
		{
			Application.LoadLevel("Menu");
		}
		guiManager.currentScreen.Close(GUIManager.GUIScreen.lobby, true);
		guiManager.OpenNextScreen(guiManager.currentScreen.getScreenEnum(), GUIManager.GUIScreen.lobby);
		guiManager.ShowMessage(Texts.GetText("UI.Lobby.HostDisconnected"));
	}

	/// <summary>
	/// Normal joins are accepted only in the lobby; otherwise the joiner gets Kicked with reason 3
	/// and the connection is closed.
	/// </summary>
	[PunRPC]
	public void JoinRequest(PhotonMessageInfo callInfo)
	{
		Debug.Log("join request");

		PhotonPlayer newPlayer = callInfo.sender;
		if(this.currentState == GameState.InLobby)
		{
			photonView.RPC("JoinResponse", newPlayer, (int)currentState);
		}else{
			photonView.RPC("Kicked", newPlayer, 3);
			PhotonNetwork.CloseConnection(newPlayer);
		}
	}

	/// <summary>
	/// Clears lateJoining on the joining client and opens the room screen when the host is in the
	/// lobby.
	/// </summary>
	[PunRPC]
	public void JoinResponse(int currentState)
	{
		Debug.Log("join response");

		GameManager.lateJoining = false;
		if(currentState == (int)GameState.InLobby)
		{
			guiManager.SetCurrentScreen(GUIManager.GUIScreen.room);
		}
	}

	/// <summary>
	/// In the lobby or game over the joiner is answered as a normal join. With late join ON, teams
	/// are assigned and LateJoinRoutine starts with reconnect true if the entry already has units;
	/// an exception inside it kicks with reason 4. With late join OFF the joiner is kicked with
	/// reason 2.
	/// </summary>
	[PunRPC]
	public void LateJoinRequest(PhotonMessageInfo callInfo)
	{
		Debug.Log("Late-join request");

		PhotonPlayer newPlayer = callInfo.sender;
		PlayerInfo info = FindPlayerInfo(newPlayer);
		// Marked loaded and LateJoining, so IsEveryoneLoaded does not wait on the joiner and team
		// changes stop.
		info.levelLoaded = true;
		info.status = PlayerStatus.LateJoining; //No more team changing
		if(this.currentState == GameState.InLobby || this.currentState == GameState.GameOver)
		{
			photonView.RPC("JoinResponse", newPlayer, (int)currentState);
		}else if(this.serverConfig.lateJoinAllowed == ServerConfig.LateJoinSetting.ON)
		{
			AutoAssignTeamsAndRoles();

			info.lateJoinRoutine = CoroutineUtils.StartThrowingCoroutine(this, LateJoinRoutine (newPlayer, info.units.Count > 0), e => {
				//handle error
				Debug.LogException(e);
				info.disconnected = true;
				photonView.RPC("Kicked", newPlayer, 4);
				PhotonNetwork.CloseConnection(newPlayer);
			});

			info.levelLoaded = true;
			photonView.RPC("LateJoinResponse", newPlayer);
		}
		else if(this.serverConfig.lateJoinAllowed == ServerConfig.LateJoinSetting.OFF)
		{
			photonView.RPC("Kicked", newPlayer, 2);
			PhotonNetwork.CloseConnection(newPlayer);
		}
	}

	/// <summary>
	/// Switches the client into late-join mode and to the in-game screen while the host replays the
	/// world.
	/// </summary>
	[PunRPC]
	public void LateJoinResponse()
	{
		Debug.Log("late-join response");

		GameManager.lateJoining = true;
		guiManager.SetCurrentScreen(GUIManager.GUIScreen.ingame);
	}

	/// <summary>
	/// Host-side replay of the world to one player, in fixed order: weather and player list, scene
	/// IDs and scene init, items, scene entity states, item trap and drop states, every unit, built
	/// entities, removal of unclaimed units, objectives. Then come the squad pick and spawn,
	/// RoundStart and LateJoinComplete. After every 10 entries it waits 0.1 seconds of real time,
	/// and it stops early if the player disconnects.
	/// </summary>
	private IEnumerator LateJoinRoutine(PhotonPlayer player, bool reconnect)
	{
		Debug.Log("LateJoin routine");
		//Wait for spawn processing to finish
		while(spawningRoutinebusy || this.allocatedSceneIDs == null)
		{
			// Waits for allocatedSceneIDs, which exist only after a match has started, and for any
			// spawn to end.
			Debug.Log("Waiting for spawn to end");
			yield return new WaitForSecondsRealtime(1f);
		}

		PlayerInfo playerInfo = FindPlayerInfo(player);

		//respawn units if not in coop mode
		if(this.serverConfig.gameStyle != GameStyleID.Cooperative)
		{
			// Outside coop a returning player's old units are destroyed and the squad cleared, so
			// they pick and spawn again.
			for(int i=0; i<playerInfo.units.Count; i++)
			{
				UnitController controller = playerInfo.units[i];
				NetDestroy(controller.gameObject);
			}
			if(playerInfo.units != null)
			{
				playerInfo.units.Clear();
			}else {
				playerInfo.units = new List<UnitController>();
			}

			if(playerInfo.characters != null)
			{
				playerInfo.characters.Clear();
			}else {
				playerInfo.characters = new List<CharacterData>();
			}
		}

		if(playerInfo.disconnected)
			yield break;

		UpdateClientWeather((int)DayLightCycle.GetInstance().activeWeatherType);
		SendPlayerListUpdate();

		//send allocated photonID for scene entities
		photonView.RPC("SetSceneEntityNetworkIDs", player, Utilities.Serialize(allocatedSceneIDs));
		//update scene units
		photonView.RPC("NetInitSceneEntities", player);

		int batchCount = 0;

		//Synch items
		Debug.Log("Synch items");
		//items
		Item[] allItems = (Item[]) FindObjectsOfType(typeof(Item));
		for(int i = 0; i < allItems.Length; i++)
		{
			if(playerInfo.disconnected)
				break;

			// Each entry is wrapped, so one failing object is logged and the replay goes on.
			try
			{
				if(allItems[i] != null && allItems[i].photonView.viewID != 0)
				{
					// The item is created on the client under the same view ID, then its amount is
					// sent.
					photonView.RPC("InstantiateItem_Client", player, allItems[i].photonView.viewID, allItems[i].itemData.assetID);
					allItems[i].photonView.RPC("NetUpdateItem", player, allItems[i].GetAmountFloat());
				}
			}catch(Exception ex) { Debug.LogException(ex); }

			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		//Synch scene entities
		Debug.Log("Synch scene entities");
		// Scene entities exist on the client already, so only their state is replayed:
		// inventories, door and switch states, deaths, dropped flags, vehicle team and seat items.
		for(int entityIndex = 0; entityIndex < sceneEntities.Count; entityIndex++)
		{
			if(playerInfo.disconnected)
				break;
			try
			{
				Entity e = sceneEntities[entityIndex];

				if(e is Container)
				{
					Container container = (e as Container);
					container.inventory.Synchronize(container.photonView, player);
				}
				if(e is DoorEntity)
				{
					DoorEntity door = (e as DoorEntity);
					door.photonView.RPC("SynchState", player, door.open);

					if(!door.IsAlive())
					{
						door.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}
				if(e is Barricade)
				{
					Barricade barricade = (e as Barricade);
					if(!barricade.IsAlive())
					{
						barricade.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}

				if(e is Turret)
				{
					Turret turret = (e as Turret);
					turret.inventory.Synchronize(turret.photonView, player);

					turret.photonView.RPC("ShowWeapons", player);
				
					if(!turret.IsAlive())
					{
						turret.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}

				if(e is Switch)
				{
					Switch si = (e as Switch);
					si.photonView.RPC((si.currentState? "SwitchOn" : "SwitchOff"), player);
				}

				if(e is CTF_Flag)
				{
					CTF_Flag flag = (e as CTF_Flag);
					if(flag.IsDropped())
					{
						flag.photonView.RPC("Drop", player, flag.instance.transform.position);
					}
				}

				if(e is VehicleEntity)
				{
					VehicleEntity vehicle = (e as VehicleEntity);
					vehicle.photonView.RPC("SetTeam", player, vehicle.team);

					vehicle.inventory.Synchronize(vehicle.photonView, player);
					int[] seatViewIds = new int[vehicle.vehicleData.seats.Count];
					for(int i=0; i<vehicle.vehicleData.seats.Count; i++)
					{
						seatViewIds[i] = vehicle.vehicleData.seats[i].item == null? 0 : vehicle.vehicleData.seats[i].item.photonView.viewID;
					}
					vehicle.photonView.RPC("ShowSeatItemsClient", player, seatViewIds);

					if(!vehicle.IsAlive())
					{
						vehicle.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}

				PhotonNetwork.networkingPeer.ResetPhotonViewsOnSerialize(e.photonView.viewID);
			}catch(Exception ex) { Debug.LogException(ex); }

			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		//Synch local traps
		Debug.Log("Synch traps");
		// Second pass over the same items once scene entities are in place, for states that refer
		// to other entities such as booby-trapped objects.
		for(int i = 0; i < allItems.Length; i++)
		{
			if(playerInfo.disconnected)
				break;

			try
			{
				Item item = allItems[i];
				if(item == null || item.photonView.viewID == 0)
				{
					continue;
				}

				if(item.IsTrapActive())
				{
					item.photonView.RPC("ActivateTrap", player, item.GetOwnerPlayerID(), item.planterUnit == null? 0 : item.planterUnit.photonView.viewID, item.GetActiveTrapSkillRequirement());
				}
				if(item.boobyTrappedEntity != null)
				{
					item.boobyTrappedEntity.photonView.RPC("SetBoobyTrap", player, item.photonView.viewID);
				}
				if(item.boobyTrappedEntity != null && item.boobyTrappedEntity.GetBoobyTrapHidden() == false)
				{
					item.boobyTrappedEntity.photonView.RPC("SetBoobyTrapHidden", player, false);
				}
				if(item.IsDropped())
				{
					item.photonView.RPC("DropRPC", player, item.GetActiveInstance().transform.position, item.GetActiveInstance().transform.rotation, false, Vector3.zero, 0, item.team, item.showIndicator);
				}
				if(item.IsSneaking() == false)
				{
					item.photonView.RPC("SetSneakRPC", player, false);
				}
				
				PhotonNetwork.networkingPeer.ResetPhotonViewsOnSerialize(item.photonView.viewID);
			}catch(Exception ex) { Debug.LogException(ex); }

			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		//Sync Units
		Debug.Log("Synch units");
		// The player list is copied so changes during the waits do not upset the loop.
		List<PlayerInfo> allPlayers = new List<PlayerInfo>(this.players);
		for(int playerIndex = 0; playerIndex < allPlayers.Count; playerIndex++)
		{
			if(playerInfo.disconnected)
				break;
			try
			{
				PlayerInfo info = allPlayers[playerIndex];
				List<UnitController> playerUnits = new List<UnitController>(info.units); //copy the list, it may change while synching
				for(int i = 0; i<playerUnits.Count; i++)
				{
					if(playerInfo.disconnected)
						break;

					try
					{
						UnitController unit = playerUnits[i];

						// Scene units exist on the client already and only get their inventory and
						// claim. Other units are instantiated under their view ID, then given
						// inventory, character data and sneak state.
						if(sceneryUnits.Contains(unit))
						{
							unit.inventory.Synchronize(unit.photonView, player);

							unit.photonView.RPC("InitSceneUnit", player, unit.ownerPlayerID);
						}else{
							byte[] charData = Utilities.Serialize(unit.charInfo);
							photonView.RPC("InstantiateUnit_Client", player, unit.photonView.viewID, unit.transform.position, unit.transform.rotation, unit.ownerPlayerID, unit.charGMIndex, charData);
							
							unit.inventory.Synchronize(unit.photonView, player);

							unit.photonView.RPC("InitPlayerUnit", player, unit.ownerPlayerID, unit.charGMIndex, Utilities.Serialize(unit.charInfo));

							if(unit.IsSneaking())
							{
								unit.photonView.RPC("SetSneakRPC", player, true);
							}

							// Weapon state is sent only for the joining player's own units.
							if(unit.IsOwnedBy(player)) //weapons of the joining player's own units
							{
								if(unit.shownEquipedItem != null && unit.shownEquipedItem.weaponController != null) 
								{
									unit.shownEquipedItem.weaponController.SynchWeapon();
								}
								if(unit.shownInactiveItem != null)
								{
									if(unit.shownInactiveItem.weaponController != null) //only weapon modes supported
									{
										unit.shownInactiveItem.weaponController.SynchWeapon();
									}
								}
							}
						}

						StatusNetUpdate statusUpdate = new StatusNetUpdate(unit.charInfo.GetCurrentProperties(), unit.charInfo.status);

						unit.photonView.RPC("SynchCharData", player, Utilities.Serialize(statusUpdate));
						// Dead or incapacitated units are replayed as such using cached death
						// data; living ragdolls get EnableRagDoll.
						if(!unit.IsAlive())
						{
							if(unit.incapacitationTimer <= 0)
							{
								unit.photonView.RPC("Die", player, Vector3.zero, false, unit.cachedDeathLimbs, unit.cachedDeathCrit, unit.cachedDeathDmgType);
							}else {
								unit.photonView.RPC("Incapacitated", player, Vector3.zero, unit.cachedDeathLimbs, unit.cachedDeathDmgType);
							}
						}else if(unit.isRagdoll){
							unit.photonView.RPC("EnableRagDoll", player, Vector3.zero, 1);
						}

						// A dead unit without synched transforms and outside a vehicle becomes a
						// passenger body when its inventory is empty, and otherwise a dead body at
						// its current pose.
						if(!unit.IsAlive())
						{
							if (unit.synchedTransforms == null || unit.synchedTransforms.Length == 0)
							{
								if (unit.currentVehicle == null)
								{
									if (unit.inventory.IsEmpty())
									{
										unit.photonView.RPC("SetPassengerBody", player);
									} else
									{
										unit.photonView.RPC("SetDeadBody", player, unit.transform.position, unit.transform.rotation);
									}
								}
							}
						}
	
						// Seat links are sent from both sides, unit and vehicle.
						if(unit.currentVehicle != null)
						{
							unit.photonView.RPC("SetVehicle", player, unit.currentVehicle.photonView.viewID, unit.currentSeat, Vector3.zero);
							unit.currentVehicle.photonView.RPC("SetPassenger", player, unit.photonView.viewID, unit.currentSeat);
						}

						if(unit.inventory.carriedFlag != null)
						{
							unit.inventory.carriedFlag.photonView.RPC("PickUp", player, unit.photonView.viewID);
						}

						PhotonNetwork.networkingPeer.ResetPhotonViewsOnSerialize(unit.photonView.viewID);
					}catch(Exception ex) { Debug.LogException(ex); }
				}
			}catch(Exception ex) { Debug.LogException(ex); }

			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}
		
		//Synch built Entities
		//Scene entities have been cleared
		//and living units have been synched, they might interfere with re-using dead bodies
		Debug.Log("Synch built entitites");
		// Built barricades and turrets are created on the client from their asset path, then
		// initialised, and killed if dead.
		for(int i = 0; i < builtEntities.Count; i++)
		{
			if(playerInfo.disconnected)
				break;

			try
			{
				Entity e = builtEntities[i];
				if(e is Barricade)
				{
					Barricade barricade = (e as Barricade);
					photonView.RPC("Instantiate_Client", player, barricade.photonView.viewID, AssetDB.GetAssetPath(barricade.assetID), barricade.transform.position, barricade.transform.rotation);
					barricade.photonView.RPC("InitEntity", player);

					if(!barricade.IsAlive())
					{
						barricade.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}

				if(e is Turret)
				{
					Turret turret = (e as Turret);
					photonView.RPC("Instantiate_Client", player, turret.photonView.viewID, AssetDB.GetAssetPath(turret.assetID), turret.transform.position, turret.transform.rotation);
					
					turret.inventory.Synchronize(turret.photonView, player);
					
					turret.photonView.RPC("InitTurret", player, turret.ownerPlayerID, turret.builderUnit == null? 0 : turret.builderUnit.photonView.viewID);

					turret.photonView.RPC("ShowWeapons", player);

					if(!turret.IsAlive())
					{
						turret.photonView.RPC("Die", player, Vector3.zero, false, 1, false, 0);
					}
				}

				PhotonNetwork.networkingPeer.ResetPhotonViewsOnSerialize(e.photonView.viewID);
			}catch(Exception ex) { Debug.LogException(ex); }

			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		// These scene units were destroyed on the host at match start; the client's copies are
		// destroyed by view ID.
		for(int i = 0; i < unclaimedUnits.Count; i++)
		{
			photonView.RPC("NetDestroy_Client", player, unclaimedUnits[i]);
			batchCount++;
			if(batchCount >= 10)
			{
				batchCount = 0;
				yield return new WaitForSecondsRealtime(0.1f);
			}
		}

		if(playerInfo.disconnected)
			yield break;

		//Synch objectives
		Debug.Log("Synch objectives");
		// Only mission objectives are sent; global objective states are not part of the replay.
		for(int i = 0; i < this.currentMissionObjectives.Count && !playerInfo.disconnected; i++)
		{
			photonView.RPC("SynchObjectiveState", player, currentMissionObjectives[i].objectiveID, (int)currentMissionObjectives[i].state);
		}

		if(playerInfo.disconnected)
			yield break;

		//Send RoundStart *with different parameters for squad pick, can respawn player if NOT (coop & squadPick)
		photonView.RPC("LateJoinSynchComplete", player, reconnect);

		// Status becomes PickingSquad before the client has answered.
		playerInfo.status = PlayerStatus.PickingSquad;

		///////////// Squad Pick /////////////

		if(playerInfo.disconnected)
			yield break;

		// Coop reconnects keep their units and skip picking; everyone else waits for a squad
		// unless squadSize is zero.
		if(!reconnect || serverConfig.gameStyle != GameStyleID.Cooperative)
		{
			//Wait for response
			while(playerInfo.characters.Count == 0 && serverConfig.squadSize > 0)
			{
				// Polls once a second until SetCharacters fills the squad.
				Debug.Log("Waiting for player to pick squad");
				yield return new WaitForSecondsRealtime(1f);
			}

			playerInfo.status = PlayerStatus.Spawning;

			Debug.Log("Spawn player");
			yield return StartCoroutine(SpawnPlayer (playerInfo));

			//Squad sensitive Move to nearest squad member if coop - fix for desync on play where for some reason player is not moved to squad
			if(serverConfig.gameStyle == GameStyleID.Cooperative && serverConfig.squadSize > 0)
			{
				yield return StartCoroutine(TeleportLateJoinerOnCoop (playerInfo));
			}
		}
		///////////// end of Squad Pick /////////////

		photonView.RPC("RoundStart", player);
		// Handle cleared and status Playing before LateJoinComplete goes out.
		playerInfo.lateJoinRoutine = null;
		playerInfo.status = PlayerStatus.Playing;
		photonView.RPC("LateJoinComplete", player);
	}

	/// <summary>
	/// Moves a coop late joiner toward the teammate farthest from their first unit. A path is
	/// computed from near that teammate back to the joiner. Its corners are tested in that order
	/// against line of sight to living hostile units and turrets and against active hostile traps,
	/// and the squad is teleported to the first corner that passes.
	/// </summary>
	private IEnumerator TeleportLateJoinerOnCoop(PlayerInfo playerInfo)
	{
		Debug.Log("TeleportLateJoinerOnCoop");
		if(playerInfo.units.Count == 0)
			yield break;

		//Find the furthest squadmate
		List<Entity> teammates = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit, playerInfo.team);
		// The joiner's own units are not candidates.
		foreach(UnitController myUnit in playerInfo.units)
		{
			teammates.Remove(myUnit);
		}

		Entity furthest = null;
		float maxSqrDist = 0;
		foreach(Entity unit in teammates)
		{
			float dist = Vector3.SqrMagnitude(playerInfo.units[0].transform.position - unit.transform.position);
			if(dist > maxSqrDist)
			{
				maxSqrDist = dist;
				furthest = unit;
			}
		}
		if(furthest == null)
		{
			yield break;
		}

		yield return null;
		//Find their enemies
		List<DestructibleEntity> seenEnemies = new List<DestructibleEntity>();
		// Hostility is judged from the joiner's first unit against every living unit and turret.
		List<Entity> allEntities = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit);
		allEntities.AddRange(ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Turret));

		foreach(Entity e in allEntities)
		{
			DestructibleEntity d = e as DestructibleEntity;
			if(d != null && d.IsAlive() && GetInstance().IsEnemy(playerInfo.units[0], d))
			{
				seenEnemies.Add(d);
			}
		}
		yield return null;
		//Search for safe path
		UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
		// Path from a reachable point near the teammate back to the joiner, so the corners near
		// the teammate are tested first.
		Vector3 startPos = playerInfo.units[0].transform.position;
		Vector3 targetPos = Utilities.GetRandomReachableApproachPointNearPosition(furthest.transform.position, (furthest as UnitController), 1f);
		if (UnityEngine.AI.NavMesh.CalculatePath(targetPos,startPos, -1, path))
		{
			foreach (Vector3 corner in path.corners)
			{
				bool safe = true;
				for (int i = 0; i < seenEnemies.Count; i++)
				{
					DestructibleEntity targetUnit = seenEnemies[i];

					// Simple quite safe check (no shilouette peaking)
					if (!LOSManager.GetInstance().RayCast(corner + Vector3.up * 1.5f, targetUnit.visibility_source[0].position))
					{
						// A corner fails as soon as any hostile's LOSManager.RayCast from 1.5
						// units above it returns false.
						safe = false;
						break;
					}
					// Yields every 10 checks to spread the raycasts over frames.
					if (i != 0 && i % 10 == 0)
					{
						yield return null;
					}
				}
				//Test corner by all means possible
				int hitCount = Physics.OverlapBoxNonAlloc(corner, new Vector3(2f, 1f, 2f), Utilities.overlapColliderBuffer, Quaternion.identity, 1 << LayerMask.NameToLayer("Item"));
				for (int i = 0; i < hitCount; i++)
				{
					GameObject obj = Utilities.overlapColliderBuffer[i].gameObject;
					Item trap = OcclusionData.GetRoot(obj).GetComponent<Item>();
					if (trap != null && trap.IsTrapActive() && GetInstance().IsEnemy(playerInfo.team, trap.team))
					{
						safe = false;
						break;
					}
					if (i != 0 && i % 10 == 0)
					{
						yield return null;
					}
				}
				//SafePath confirmed, Move all playerUnits to the target
				if (safe)
				{
					// MoveSelectedUnits queues a move to the corner; each unit is then teleported
					// to its first queued location, skipping the walk.
					InputHandler.MoveSelectedUnits(corner, playerInfo.units, false);
					foreach (UnitController unit in playerInfo.units)
					{
						unit.Teleport(unit.taskQueue[0].location, unit.transform.rotation);
					}
					break;
				}
				yield return null;
			}
		}else
		{
			Debug.Log("No path to team");
		}
	}

	/// <summary>
	/// Callback from MapCache.OpenMap. The host collects spawn points while starting, and every
	/// client collects mode-specific scene objects, reports LevelLoaded and starts the weather. The
	/// in-game screen opens here except in campaign, solo or tutorial, where HandleStartMatch opens
	/// it.
	/// </summary>
	public void MapLoaded()
	{
		if(PhotonNetwork.isMasterClient && this.currentState == GameState.Starting)
		{
			FindSpawnPoints();
		}
		if(serverConfig.gameStyle == GameStyleID.Territory)
		{
			FindKillSwitches();
		}
		if(serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			FindExitZones();
		}
		LevelLoaded(PhotonNetwork.player);

		DayLightCycle.GetInstance().PlayWeatherEffect(DayLightCycle.GetInstance().selectedWeatherSetting);

		if(this.serverConfig.gameStyle != GameStyleID.CampaignMission && this.serverConfig.gameStyle != GameStyleID.SoloMission && Tutorial.GetInstance() == null)
		{
			guiManager.SetCurrentScreen(GUIManager.GUIScreen.ingame);
		}
	}

	/// <summary>
	/// The static registries are emptied before opening the map, since loading it registers the
	/// scene entities again.
	/// </summary>
	public void LoadLevel()
	{
		GameManager.sceneEntities.Clear();
		GameManager.sceneryUnits.Clear();
		GameManager.unclaimedUnits.Clear();

		guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);

		mapCache.OpenMap(currentMapData, true, this.MapLoaded);
	}

	/// <summary>
	/// Allocates one view ID per registered scene entity and sends the IDs, then
	/// NetInitSceneEntities, to every client.
	/// </summary>
	public void AllocateSceneEntityNetworkIDs()
	{
		allocatedSceneIDs = new int[sceneEntities.Count];
		for(int i=0; i<allocatedSceneIDs.Length; i++)
		{
			allocatedSceneIDs[i] = PhotonNetwork.AllocateViewID();
		}
		photonView.RPC("SetSceneEntityNetworkIDs", PhotonTargets.All, Utilities.Serialize(allocatedSceneIDs));
		//update scene units
		photonView.RPC("NetInitSceneEntities", PhotonTargets.All);
	}

	/// <summary>
	/// Pairs ids[i] with sceneEntities[i], so both lists must have the same length and order.
	/// </summary>
	[PunRPC]
	public void SetSceneEntityNetworkIDs(byte[] encodedIds)
	{
		int[] ids = (int[]) Utilities.DeSerialize<int[]>(encodedIds);
		for(int i=0; i<sceneEntities.Count; i++)
		{
			sceneEntities[i].photonView.viewID = ids[i];
			sceneEntities[i].photonView.enabled = true;
		}
	}

	/// <summary>
	/// Each entity is initialised separately, so one failure is logged without stopping the rest.
	/// </summary>
	[PunRPC]
	public void NetInitSceneEntities()
	{
		for(int i=0; i<sceneEntities.Count; i++)
		{
			try
			{
				sceneEntities[i].InitEntity();
			}catch(Exception e)
			{
				Debug.LogError("Could not init scene entity:");
				Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// Each scene unit goes to the first connected player with its team and role. Loading progress
	/// moves from 90 to 100 across them; with 4 units the steps are 92.5, 95, 97.5 and 100.
	/// </summary>
	private IEnumerator AssignSceneUnitsToPlayers()
	{
		for(int i = 0; i < sceneryUnits.Count; i++)
		{
			UnitController unit = sceneryUnits[i];
			for(int j = 0; j < players.Count; j++)
			{
				PlayerInfo info = this.players[j];
				if(info.team == unit.team && info.role == unit.role && !info.disconnected)
				{
					unit.photonView.RPC("InitSceneUnit", PhotonTargets.All, info.playerID);
					break;
				}
			}

			LoadingScreenUI.progress = 90f + (((float)i + 1) / sceneryUnits.Count) * 10f;
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Units still not initialised are removed from both registries and destroyed over the network,
	/// and their view IDs are kept for late joiners. i-- is needed because Remove shifts the list.
	/// </summary>
	private void DestroyUnclaimedSceneUnits()
	{
		for(int i = 0; i < sceneryUnits.Count; i++)
		{
			UnitController unit = sceneryUnits[i];
			if( unit.initialised == false)
			{
				unclaimedUnits.Add(unit.photonView.viewID);
				sceneryUnits.Remove(unit);
				GameManager.sceneEntities.Remove(unit);
				i--;
				NetDestroy(unit.gameObject);
			}
		}
	}
	/// <summary>
	/// Disconnect this instance.
	/// </summary>
	public static void Disconnect()
	{
		if(instance != null)
		{
			//Cancel loading background map
			GUIManager.GetInstance().mapCache.CancelOpenMap();

			Destroy(instance.gameObject);
			instance = null;
		}

		if(PhotonNetwork.room != null)
		{
			if(PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.room.visible = false;
			}
			PhotonNetwork.LeaveRoom(true);
		}

		if(LOSManager.GetInstance() != null)
		{
			LOSManager.GetInstance().Reset();
		}
		if(ScriptEngine.GetInstance() != null)
		{
			ScriptEngine.GetInstance().Reset();
		}
		if(GameManager.lobbyID != CSteamID.Nil)
		{
			SteamMatchmaking.LeaveLobby(GameManager.lobbyID);
			GameManager.lobbyID = CSteamID.Nil;
		}

		//Stop all other playtime tracking
		SteamUGC.StopPlaytimeTrackingForAllItems();
	}

	private void OnApplicationQuit()
	{
		Disconnect();
	}

	/// <summary>
	/// Shows an incoming swap request from another player in the GUI.
	/// </summary>
	[PunRPC]
	public void ReceiveSeatSwapRequests(int vehicleID, int targetSeatIndex, int sourceSeatIndex)
	{
		guiManager.gameGUI.AddSeatSwapRequest(false, new SeatSwapRequest((VehicleEntity)Utilities.FindEntityById(vehicleID), targetSeatIndex, sourceSeatIndex));
	}

	/// <summary>
	/// With a free target seat, the local player's own unit in it, or an ownerless passenger, the
	/// swap goes ahead at once. Otherwise the passenger's owner gets a request and the local GUI
	/// records an outgoing one.
	/// </summary>
	public void SendSeatSwapRequests(int vehicleID, int targetSeatIndex, int sourceSeatIndex)
	{
		VehicleEntity vehicle = (VehicleEntity)Utilities.FindEntityById(vehicleID);
		if(vehicle.vehicleData.seats[targetSeatIndex].passenger == null || vehicle.vehicleData.seats[targetSeatIndex].passenger.IsOwnedBy(PhotonNetwork.player) || vehicle.vehicleData.seats[targetSeatIndex].passenger.ownerPlayer == null)
		{
			AcceptSeatSwapRequest(vehicleID, targetSeatIndex, sourceSeatIndex);
		}else {
			photonView.RPC("ReceiveSeatSwapRequests", vehicle.vehicleData.seats[targetSeatIndex].passenger.ownerPlayer, vehicleID, targetSeatIndex, sourceSeatIndex);
			guiManager.gameGUI.AddSeatSwapRequest(true, new SeatSwapRequest((VehicleEntity)Utilities.FindEntityById(vehicleID), targetSeatIndex, sourceSeatIndex));
		}
	}

	/// <summary>
	/// Clients relay to the host. The host either moves the source passenger to the empty target
	/// seat or swaps the two passengers, and tells each human owner their new seat type.
	/// </summary>
	[PunRPC]
	public void AcceptSeatSwapRequest(int vehicleID, int targetSeatIndex, int sourceSeatIndex)
	{
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			//Relay to server
			photonView.RPC("AcceptSeatSwapRequest", PhotonTargets.MasterClient, vehicleID, targetSeatIndex, sourceSeatIndex);
		}else if(PhotonNetwork.isMasterClient)
		{
			VehicleEntity vehicle = (VehicleEntity)Utilities.FindEntityById(vehicleID);
			if(vehicle.vehicleData.seats[targetSeatIndex].passenger == null)
			{
				UnitController sourceUnit = vehicle.vehicleData.seats[sourceSeatIndex].passenger;
				sourceUnit.photonView.RPC("SetVehicle", PhotonTargets.All, vehicleID, targetSeatIndex, Vector3.zero);
				// A view ID of 0 empties the source seat.
				vehicle.photonView.RPC("SetPassenger", PhotonTargets.All, 0, sourceSeatIndex);
				vehicle.photonView.RPC("SetPassenger", PhotonTargets.All, sourceUnit.photonView.viewID, targetSeatIndex);
				if(sourceUnit.ownerPlayer != null)
				{
					GameManager.GetInstance().photonView.RPC("ReceiveSystemEvent", sourceUnit.ownerPlayer, sourceUnit.photonView.viewID, (int)SystemEvent.SeatChanged, ((int)vehicle.vehicleData.seats[targetSeatIndex].type).ToString());
				}
			}else {
				UnitController sourceUnit = vehicle.vehicleData.seats[sourceSeatIndex].passenger;
				sourceUnit.photonView.RPC("SetVehicle", PhotonTargets.All, vehicleID, targetSeatIndex, Vector3.zero);
				
				UnitController targetUnit = vehicle.vehicleData.seats[targetSeatIndex].passenger;
				targetUnit.photonView.RPC("SetVehicle", PhotonTargets.All, vehicleID, sourceSeatIndex, Vector3.zero);

				vehicle.photonView.RPC("SetPassenger", PhotonTargets.All, sourceUnit.photonView.viewID, targetSeatIndex);
				vehicle.photonView.RPC("SetPassenger", PhotonTargets.All, targetUnit.photonView.viewID, sourceSeatIndex);
				if(sourceUnit.ownerPlayer != null)
				{
					GameManager.GetInstance().photonView.RPC("ReceiveSystemEvent", sourceUnit.ownerPlayer, sourceUnit.photonView.viewID, (int)SystemEvent.SeatChanged, ((int)vehicle.vehicleData.seats[targetSeatIndex].type).ToString());
				}
				if(targetUnit.ownerPlayer != null)
				{
					GameManager.GetInstance().photonView.RPC("ReceiveSystemEvent", targetUnit.ownerPlayer, targetUnit.photonView.viewID, (int)SystemEvent.SeatChanged, ((int)vehicle.vehicleData.seats[sourceSeatIndex].type).ToString());
				}
			}
		}
	}

	[PunRPC]
	public void RejectSeatSwapRequest(int vehicleID, int targetSeatIndex, int sourceSeatIndex)
	{
		guiManager.gameGUI.RejectedSeatSwapRequest(new SeatSwapRequest((VehicleEntity)Utilities.FindEntityById(vehicleID), targetSeatIndex, sourceSeatIndex));
	}

	/// <summary>
	/// The host relays to the other clients without applying the value here; clients play the
	/// effect.
	/// </summary>
	[PunRPC]
	public void UpdateClientWeather(int weatherIndex)
	{
		if (PhotonNetwork.isMasterClient)
		{
			photonView.RPC("UpdateClientWeather", PhotonTargets.Others, weatherIndex);
		} else 
		{
			DayLightCycle.GetInstance().PlayWeatherEffect((WeatherEffects)weatherIndex);
		}
	}

	/// <summary>
	/// Host-side each frame in campaign missions. Leaving needs living units in the team and every
	/// local unit dead, inside an enabled exit zone, or in a vehicle inside one. A yes or no dialog
	/// then asks to leave the map. When the local player has nothing alive and nothing is spawning,
	/// defeat is shown and the state becomes GameOver.
	/// </summary>
	private void ProcessCampaignLogic()
	{
		PlayerInfo info = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
		bool victory = CountAliveUnitsInTeam(info.team) > 0;
		foreach(UnitController player in info.units)
		{
			bool found = false;
			foreach(GenericZone gz in exitZones)
			{
				if(gz.isZoneEnabled)
				{
					// Dead units do not hold the squad back from leaving.
					found |= (!player.IsAlive() || gz.IsEntityInExitZone(player) || player.currentVehicle != null && gz.IsEntityInExitZone(player.currentVehicle));
				}
			}
			victory &= found;
		}
		if(!victory)
		{
			canTriggerExitDialog = true;
		}
		if(victory && canTriggerExitDialog && !GUIManager.GetInstance().HasDialogOpen() && currentState == GameState.Running)
		{
			Debug.Log("Exit mission");
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.ExitToWorldMapDialog"), DialogType.BlockingYesNoMessage, delegate(bool res) {
				if(res)
				{
					StartCoroutine(ExitMapRoutine());
					canTriggerExitDialog = false;
					GUIManager.GetInstance().CloseDialog();
				}else {
					canTriggerExitDialog = false;
				}
			});
		 }
		if(!IsPlayerAlive(info) && !this.spawningRoutinebusy)
		{
			if (GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame)
			{
				photonView.RPC("PlayerDefeat", info.photonPlayer, 0);
			}
			// Set directly rather than through SetState; Update does nothing further in GameOver.
			currentState = GameState.GameOver;
		}
	}

	/// <summary>
	/// Host only. Humans are flagged and sent Kicked with reason 0. Entries without a PhotonPlayer
	/// go straight through the disconnect routine.
	/// </summary>
	public void KickPlayer(int playerID)
	{
		PlayerInfo info = FindPlayerInfo(playerID);
		Debug.Log("Kicking " + (info.Name ?? "null"));
		if(PhotonNetwork.isMasterClient)
		{
			info.disconnected = true;
			if(info.photonPlayer != null)
			{
				photonView.RPC("Kicked", info.photonPlayer, 0);
			}
			if(info.photonPlayer == null)
			{
				StartCoroutine(OnPlayerDisconnectedRoutine(info));
			}
		}
	}

	/// <summary>
	/// Reason codes: 0 kicked by host, with the host's Steam ID added to LobbyUI.kickedByPlayer; 1
	/// squad-pick timeout; 2 late join disabled; 3 normal join outside the lobby; 4 late join
	/// failed. Any other code shows an empty message.
	/// </summary>
	[PunRPC]
	public void Kicked(int reason)
	{
		Debug.Log("Kick received");
		Disconnect();

		string message = string.Empty;
		if(reason == 0)
		{
			message = Texts.GetText("UI.Lobby.KickedByHost");
			ulong hostSteamID = (ulong)(long)PhotonNetwork.masterClient.CustomProperties["SteamID"];
			if(!LobbyUI.kickedByPlayer.Contains(hostSteamID))
			{
				LobbyUI.kickedByPlayer.Add(hostSteamID);
			}
		}
		if(reason == 1)
		{
			message = Texts.GetText("UI.Lobby.KickedBySquadPickTimeout");
		}
		if(reason == 2)
		{
			message = Texts.GetText("UI.Lobby.LateJoinNotAllowed");
		}
		if(reason == 3)
		{
			message = Texts.GetText("UI.Lobby.CantNormalJoinDuringSpawn");
		}
		if(reason == 4)
		{
			message = Texts.GetText("UI.Lobby.LateJoinFailed");
		}

		guiManager.OpenMessageDialog(message, DialogType.BlockingOKOnlyMessage, delegate(bool res) {
			if(Application.loadedLevel != 1)
			{
				Application.LoadLevelAsync("Menu");
			}
			guiManager.currentScreen.Close(GUIManager.GUIScreen.lobby, true);
			guiManager.OpenNextScreen(guiManager.currentScreen.getScreenEnum(), GUIManager.GUIScreen.lobby);
		});
		guiManager.lobby.Kicked();
	}

	/// <summary>
	/// The player must be in the list; the host reads these values for the loading display.
	/// </summary>
	[PunRPC]
	public void UpdatePlayerMapLoadingProgress(PhotonPlayer player, int progress)
	{
		FindPlayerInfo(player).mapLoadProgress = progress;
	}

	/// <summary>
	/// Rejects auto-select outside the lobby, the current team, an index past the last team, or a
	/// full team. An accepted switch during a running round kills the player's units first, with
	/// the host setting respawn timers. Then the team is set, the role cleared, and everyone
	/// notified.
	/// </summary>
	[PunRPC]
	public void SwitchPlayersTeamMidGame(int playerID, int newTeam, bool movedByHost)
	{
		PlayerInfo info = GetInstance().FindPlayerInfo(playerID);
		bool canSwitch = true;
		if(newTeam == AUTOSELECTTEAM && currentState != GameState.InLobby)
		{
			canSwitch = false;
		}
		if(newTeam == info.team)
		{
			canSwitch = false;
		}
		if(newTeam >= 0)
		{
			if(newTeam > currentMapData.teams.Count - 1 || (currentMapData.teams[newTeam].playerLimit != -1 && GetPlayersInTeam(newTeam).Count >= currentMapData.teams[newTeam].playerLimit))
			{
				canSwitch = false;
			}
		}

		if(canSwitch)
		{
			if(currentState == GameState.Running)
			{
				foreach(UnitController unit in info.units)
				{
					Vector3 suicideVector = UnityEngine.Random.insideUnitSphere*300;
					if(unit != null)
					{
						unit.photonView.RPC("Die", PhotonTargets.All, suicideVector, true, 1, false, 0);
						if(PhotonNetwork.isMasterClient && info != null && !info.disconnected && serverConfig.respawnTimer > 0 && !IsPlayerAlive(info))
						{
							info.respawnTimer = serverConfig.respawnTimer;
						}
					}
				}
			}
			info.team = newTeam;
			info.role = -1;
			photonView.RPC("OnPlayerTeamChanged", PhotonTargets.All, playerID, newTeam);
		}

		if(info.photonPlayer != null)
		{
			SendSystemMessage(Texts.GetText(movedByHost ? "UI.Room.PlayerTeamMoved" : "UI.Room.PlayerTeamChanged").Replace("{PLAYERNAME}", info.Name), false, AUTOSELECTTEAM);
		}
	}

	/// <summary>
	/// Clients apply the new team, which the host already set. During a running round the player's
	/// items and turrets lose their owner, the local player's own ones have their visibility
	/// updated, and every entity's indicator color is refreshed.
	/// </summary>
	[PunRPC]
	public void OnPlayerTeamChanged(int playerID, int newTeam)
	{
		Debug.Log("OnPlayerTeamChanged");
		PlayerInfo info = GetInstance().FindPlayerInfo(playerID);
		if(!PhotonNetwork.isMasterClient)
		{
			info.team = newTeam;
			info.role = -1;
		}

		if(currentState == GameState.Running)
		{
			// items and turrets of the player lose their owner
			Entity[] entities = FindObjectsOfType<Entity>();
			for(int i = 0; i < entities.Length; i++)
			{
				if(entities[i] is Item && entities[i].IsOwnedBy(playerID))
				{
					Item item = (Item)entities[i];
					item.ownerPlayerID = -1;
					if(info.photonPlayer.Equals(PhotonNetwork.player))
					{
						item.UpdateVisibility(false, false, item.IsSneaking(), item.IsPopped());
					}
				}
				if(entities[i] is Turret && entities[i].IsOwnedBy(playerID))
				{
					Turret turret = (Turret)entities[i];
					turret.ownerPlayerID = -1;
					if(info.photonPlayer.Equals(PhotonNetwork.player))
					{
						turret.UpdateVisibility(false, false, turret.IsSneaking(), turret.IsPopped());
					}
				}
				entities[i].UpdateIndicatorColor();
			}
			guiManager.gameGUI.RefreshObjectiveMarkers();
		}
	}

	/// <summary>
	/// Counts only a switch of the current territory taken by a unit not of the switch's original
	/// team. Objective IDs follow
	/// 'DefaultObjectives.Territory_Switch_&lt;index&gt;_Team&lt;team&gt;_&lt;Attack|Defend&gt;'.
	/// The current pair is set to states 2 and 3 with notifications, then both to 0, and the next
	/// territory's pair to 1.
	/// </summary>
	public void OnKillSwitchStateChanged(Switch switchEntity, UnitController unit)
	{
		if(switchEntity.originalTeam != unit.team && switchEntity.territoryIndex == currentTerritoryIndex)
		{
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + currentTerritoryIndex + "_Team" + unit.team + "_Attack", 2, true);
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + currentTerritoryIndex + "_Team" + switchEntity.team + "_Defend", 3, true);
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + currentTerritoryIndex + "_Team" + unit.team + "_Attack", 0, false);
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + currentTerritoryIndex + "_Team" + switchEntity.team + "_Defend", 0, true);
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + (currentTerritoryIndex + 1) + "_Team" + unit.team + "_Attack", 1, true);
			GetInstance().UpdateObjectiveState("DefaultObjectives.Territory_Switch_" + (currentTerritoryIndex + 1) + "_Team" + switchEntity.team + "_Defend", 1, true);

			// Passing the last switch ends the round through TeamVictory.
			currentTerritoryIndex++;
			if(currentTerritoryIndex > territorySwitches.Count)
			{
				TeamVictory(unit.team);
			}

			// Everyone dies and all respawn timers become 5 seconds, so players come back at the
			// next territory's spawn points.
			photonView.RPC("KillAllUnits", PhotonTargets.All);
			for(int i = 0; i < players.Count; i++)
			{
				PlayerInfo info = players[i];
				info.respawnTimer = 5;
			}

			PlayerInfo capperInfo = FindPlayerInfo(unit.ownerPlayerID);
			capperInfo.score += AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardObjective;
		}
	}

	/// <summary>
	/// Each client kills every listed unit locally with fixed arguments; only the host sets respawn
	/// timers.
	/// </summary>
	[PunRPC]
	public void KillAllUnits()
	{
		for(int i = 0; i < players.Count; i++)
		{
			PlayerInfo info = players[i];
			for(int j = 0; j < info.units.Count; j++)
			{
				UnitController unit = info.units[j];
				if(unit != null)
				{
					unit.Die(Vector3.zero, true, 4, true, 16);
					if(PhotonNetwork.isMasterClient)
					{
						PlayerInfo unitInfo = FindPlayerInfo(unit.GetOwnerPlayerID());
						if(unitInfo != null && !unitInfo.disconnected && serverConfig.respawnTimer > 0 && !IsPlayerAlive(unitInfo))
						{
							unitInfo.respawnTimer = serverConfig.respawnTimer;
						}
					}
				}
			}
		}
	}

	private void OpenObjectiveDoor(string name)
	{
		foreach(Entity e in ScriptEngine.GetInstance().FindAllEntitiesWithTagName(name))
		{
			DoorEntity door = e as DoorEntity;
			if(door != null)
			{
				door.locked = false;
				door.SetState(true);
			}
		}
	}

	private void LockObjectiveDoor(string name)
	{
		foreach(Entity e in ScriptEngine.GetInstance().FindAllEntitiesWithTagName(name))
		{
			DoorEntity door = e as DoorEntity;
			if(door != null)
			{
				door.SetState(false);
				door.locked = true;
			}
		}
	}

	/// <summary>
	/// Creates the prefab locally under a new view ID and has the other clients create it under the
	/// same ID.
	/// </summary>
	public GameObject Instantiate(string resourcePath, Vector3 pos, Quaternion rot)
	{
		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>(resourcePath);
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, pos, rot);
		int viewID = PhotonNetwork.AllocateViewID();
		created.GetComponent<PhotonView>().viewID = viewID;
		photonView.RPC("Instantiate_Client", PhotonTargets.Others, viewID, resourcePath, pos, rot);
		return created;
	}

	/// <summary>
	/// A late joiner can receive both the live RPC and the replay, so while lateJoining a view ID
	/// that already exists is ignored.
	/// </summary>
	[PunRPC]
	public void Instantiate_Client(int viewID, string resourcePath, Vector3 pos, Quaternion rot)
	{
		if(lateJoining && PhotonNetwork.networkingPeer.GetPhotonView(viewID) != null)
		{
			return;
		}

		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>(resourcePath);
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, pos, rot);
		created.GetComponent<PhotonView>().viewID = viewID;
	}

	/// <summary>
	/// Same pattern as Instantiate, for the actor prefab.
	/// </summary>
	public GameObject InstantiateUnit(Vector3 pos, Quaternion rot, int ownerID, int charIndex, CharacterData charInfo)
	{
		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Actor_Entity");
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, pos, rot);
		int viewID = PhotonNetwork.AllocateViewID();
		created.GetComponent<PhotonView>().viewID = viewID;
		byte[] serializedCharInfo = Utilities.Serialize(charInfo);
		photonView.RPC("InstantiateUnit_Client", PhotonTargets.Others, viewID, pos, rot, ownerID, charIndex, serializedCharInfo);
		return created;
	}

	/// <summary>
	/// The same duplicate check as Instantiate_Client, for units.
	/// </summary>
	[PunRPC]
	public void InstantiateUnit_Client(int viewID, Vector3 pos, Quaternion rot, int ownerID, int charIndex, byte[] serializedCharInfo)
	{
		if(lateJoining && PhotonNetwork.networkingPeer.GetPhotonView(viewID) != null)
		{
			return;
		}

		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Actor_Entity");
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, pos, rot);
		created.GetComponent<PhotonView>().viewID = viewID;
	}

	/// <summary>
	/// assetID 0 means no item and returns null. The item is created at the 'Items' root, which is
	/// made on demand. Only the caller sets the amount; the other clients only run InitItem.
	/// </summary>
	public Item InstantiateItem(int assetID, int amount = 1)
	{
		if(assetID == 0)
		{
			return null;
		}

		GameObject itemsRoot = GameObject.Find("Items");
		if(itemsRoot == null)
		{
			itemsRoot = new GameObject("Items");
		}
		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Item");
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, itemsRoot.transform.position, itemsRoot.transform.rotation);
		int viewID = PhotonNetwork.AllocateViewID();
		created.GetComponent<PhotonView>().viewID = viewID;
		photonView.RPC("InstantiateItem_Client", PhotonTargets.Others, viewID, assetID);

		Item item = created.GetComponent<Item>();
		item.InitItem(assetID);
		item.SetAmount(amount);
		return item;
	}

	[PunRPC]
	public void InstantiateItem_Client(int viewID, int assetID)
	{
		if(lateJoining && PhotonNetwork.networkingPeer.GetPhotonView(viewID) != null)
		{
			return;
		}

		GameObject itemsRoot = GameObject.Find("Items");
		if(itemsRoot == null)
		{
			itemsRoot = new GameObject("Items");
		}
		GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Item");
		GameObject created = UnityEngine.Object.Instantiate<GameObject>(prefab, itemsRoot.transform.position, itemsRoot.transform.rotation);
		created.GetComponent<PhotonView>().viewID = viewID;
		created.GetComponent<Item>().InitItem(assetID);
	}

	/// <summary>
	/// Objects with a view ID are destroyed on all clients by RPC. Others are cleaned up and
	/// destroyed locally.
	/// </summary>
	public void NetDestroy(GameObject targetGo)
	{
		PhotonView view = targetGo.GetComponent<PhotonView>();
		if(view != null && view.viewID != 0)
		{
			int viewID = view.viewID;
			photonView.RPC("NetDestroy_Client", PhotonTargets.All, viewID);
		}else {
			Entity entity = targetGo.GetComponent<Entity>();
			if(entity != null)
			{
				entity.CleanUpEntity();
			}
			Destroy(targetGo);
		}
	}

	/// <summary>
	/// Waits a frame after Destroy, which takes effect at the end of the frame, before freeing the
	/// view ID, so the ID is not reused while the object still exists.
	/// </summary>
	[PunRPC]
	public IEnumerator NetDestroy_Client(int viewID)
	{
		PhotonView view = PhotonView.Find(viewID);
		if(view != null && view.gameObject != null)
		{
			Entity entity = view.gameObject.GetComponent<Entity>();
			if(entity != null)
			{
				entity.CleanUpEntity();
			}
			Destroy(view.gameObject);
			yield return 0;
			PhotonNetwork.UnAllocateViewID(viewID);
		}
	}

	/// <summary>
	/// Loads the menu, destroys this manager and reopens the mission or map in the editor, by name
	/// with invalid file characters stripped.
	/// </summary>
	public void ReturnToMapEditor()
	{
		Debug.Log("ReturnToMapEditor");
		guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
		Application.LoadLevel("Menu");
		Destroy(instance.gameObject);
		instance = null;
		GUIManager.isEditingMap = true;

		if(serverConfig.gameStyle == GameStyleID.CampaignMission)
		{
			guiManager.mapEditor.DoOpenCampaignMission(curentCampaignMission, curentCampaignName);
		}else if(editorPlayTest && currentMapData.campaignData != null)
		{
			guiManager.mapEditor.DoOpenCampaignMission(Utilities.StripIvalidFilenameCharacters(currentMapData.name), currentMapData.campaignData.campaignName);
		}else {
			guiManager.mapEditor.DoOpenMap(Utilities.StripIvalidFilenameCharacters(currentMapData.name));
		}
		editorPlayTest = false;
	}

	/// <summary>
	/// Inclusion, when set, shows the location if the objective is unrecorded and the wanted state
	/// is None, or if it is recorded and matches or the wanted state is Any. Exclusion hides it
	/// under the same rules. An inclusion of 'X' with state Any hides the location until X has any
	/// recorded state.
	/// </summary>
	public bool CanShowWorldMapLocation(CampaignLocation data)
	{
		bool result = true;
		if(data.inclusionObjectiveID.Length > 0)
		{
			result = (data.inclusionObjectiveState == ObjectiveState.None && !campaignObjectiveStateStorage.ContainsKey(data.inclusionObjectiveID))
				|| (campaignObjectiveStateStorage.ContainsKey(data.inclusionObjectiveID) && (campaignObjectiveStateStorage[data.inclusionObjectiveID] == (int)data.inclusionObjectiveState || data.inclusionObjectiveState == ObjectiveState.Any));
		}
		if((data.exclusionObjectiveID.Length > 0 && data.exclusionObjectiveState == ObjectiveState.None && !campaignObjectiveStateStorage.ContainsKey(data.exclusionObjectiveID))
			|| (campaignObjectiveStateStorage.ContainsKey(data.exclusionObjectiveID) && (campaignObjectiveStateStorage[data.exclusionObjectiveID] == (int)data.exclusionObjectiveState || data.exclusionObjectiveState == ObjectiveState.Any)))
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// A location can be entered if its mission has not been left before, or if it allows revisits.
	/// </summary>
	public bool CanEnterWorldmapLocation(CampaignLocation data)
	{
		return !visitedLocations.Contains(data.missionName) || data.canBeRevisited;
	}

	/// <summary>
	/// Outside editor tests, any existing autosave is copied to 'AutoSave2.save' before a new
	/// 'AutoSave' with a 410×230 snapshot is written. Save errors are shown, not thrown. Campaign
	/// data is then stored, the menu loaded and the world map shown.
	/// </summary>
	public IEnumerator ExitMapRoutine()
	{
		//create auto save checkpoint
		if (!editorPlayTest)
		{
			Texture2D newSaveTex = Utilities.TakeSnapshot(Camera.main, 410, 230, RenderTextureReadWrite.Linear);
			if (File.Exists(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave.save"))
			{
				File.Copy(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave.save", MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave2.save", true);
			}

			yield return CoroutineUtils.StartThrowingCoroutine(this, GUIManager.GetInstance().mapCache.DoCreateSaveFile("AutoSave", newSaveTex), e => {
				//handle exception
				GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.SaveGameError") + e.Message);
			});
		}

		SaveDataOnCampaignLocationExit();

		guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
		yield return null;

		AsyncOperation async = Application.LoadLevelAsync("Menu");
		yield return async;

		guiManager.SetCurrentScreen(GUIManager.GUIScreen.worldMap);
	}

	/// <summary>
	/// Same save steps as ExitMapRoutine. The target location is looked up in the current map data
	/// before the menu load, and the match then starts there directly.
	/// </summary>
	public IEnumerator ChangeLocationRoutine(string newLocationName)
	{
		//create auto save checkpoint
		if (!editorPlayTest)
		{
			Texture2D newSaveTex = Utilities.TakeSnapshot(Camera.main, 410, 230, RenderTextureReadWrite.Linear);
			if (File.Exists(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave.save"))
			{
				File.Copy(MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave.save", MapCache.SAVEDATAFOLDER + Path.DirectorySeparatorChar + "AutoSave2.save", true);
			}
			yield return CoroutineUtils.StartThrowingCoroutine(this, GUIManager.GetInstance().mapCache.DoCreateSaveFile("AutoSave", newSaveTex), e => {
				//handle exception
				GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.SaveGameError") + e.Message);
			});
		}

		guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
		yield return null;

		SaveDataOnCampaignLocationExit();
		CampaignLocation targetLoc = currentMapData.GetCampaignLocationByName(newLocationName);
		AsyncOperation async = Application.LoadLevelAsync("Menu");
		yield return async;

		GetInstance().ChangeCampaignLocation(targetLoc);
	}

	// no need to exit Map for saving checkpoint - we are not changing anything outside actual map! //
	public IEnumerator SaveCheckpointRoutine()
	{
		// Checkpoint save under its own name, without keeping a copy of the old autosave.
		if (!editorPlayTest)
		{
			Texture2D newSaveTex = Utilities.TakeSnapshot(Camera.main, 410, 230, RenderTextureReadWrite.Linear);
			yield return null;

			yield return CoroutineUtils.StartThrowingCoroutine(this, GUIManager.GetInstance().mapCache.DoCreateSaveFile("AutoSave_Checkpoint", newSaveTex), e => {
				//handle exception
				GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.SaveGameError") + e.Message);
			});
		}
	}

	/// <summary>
	/// Marks the mission visited, then rebuilds the local squad from live units, dead ones
	/// included, storing each unit's inventory in a cloned character. Each occupied vehicle is
	/// recorded once, with its passengers by unit index and seat.
	/// </summary>
	public void SaveDataOnCampaignLocationExit()
	{
		if ( !this.visitedLocations.Contains(this.curentCampaignMission))
		{
			this.visitedLocations.Add(this.curentCampaignMission);
		}

		ScriptEngine.GetInstance().OnMissionExited();

		List<VehicleEntity> savedVehicles = new List<VehicleEntity>();
		PlayerInfo info = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
		info.characters.Clear();
		this.currentCampaignVehicles.Clear();
		foreach(UnitController player in info.units)
		{
			player.charInfo.SetInventoryContents(player.inventory);
			info.characters.Add(Utilities.LazyClone(player.charInfo));
			if(player.currentVehicle != null)
			{
				CampaignVehicleData data = new CampaignVehicleData();
				if(!savedVehicles.Contains(player.currentVehicle))
				{
					savedVehicles.Add(player.currentVehicle);
					player.currentVehicle.SaveState(data);
					// A new entity ID is drawn until it matches no live entity and no other saved
					// vehicle.
					System.Random rand = new System.Random();
					do{
						data.entityID = rand.Next();
					}while(Entity.usedEntityIDs.ContainsKey(data.entityID) || currentCampaignVehicles.Exists(v => v.entityID == data.entityID));

					currentCampaignVehicles.Add(data);
				}else {
					// A vehicle seen again reuses its record; the index lines up because both
					// lists grow together.
					data = currentCampaignVehicles[savedVehicles.IndexOf(player.currentVehicle)];
				}
				data.passangers.Add(new PassangerData(info.units.IndexOf(player), player.currentSeat));
			}
		}
	}

	/// <summary>
	/// Drops the map, points at the new mission and reads it at once through LoadMapWhenAvailable
	/// before StartMatch, whose stat reset needs map data.
	/// </summary>
	public void ChangeCampaignLocation(CampaignLocation data)
	{
		this.currentMapData = null;
		this.curentCampaignMission = data.missionName;
		this.playerWorldMapPosition = data.worldMapPosition;
		currentLocation = data;
		this.nextSuggestedLocation = null;

		LoadMapWhenAvailable ();

		StartMatch();
	}

	/// <summary>
	/// Snapshot for a save: counters, part of the config, campaign storage and visited list, the
	/// local squad, per-system wave progress with spawned entity IDs, and the players list. Needs
	/// currentMapData.
	/// </summary>
	public SavedServerData SaveCurrentState()
	{
		PlayerInfo info = FindPlayerInfo(PhotonNetwork.player);
		SavedServerData data = new SavedServerData();
		data.roundCount = roundCount;
		data.hourOfDay = DayLightCycle.GetInstance().hourOfDay;
		data.squadSize = serverConfig.squadSize;
		data.difficultyModifier = serverConfig.difficultyModifier;
		data.hostileFirePercent = serverConfig.hostileFirePercent;
		data.instantDeath = serverConfig.instantDeath;
		data.currentState = currentState;
		data.roundTimeLeftCounter = roundTimeLeftCounter;
		data.roundTimeOutCounter = roundTimeOutCounter;
		data.last_AI_ID = last_AI_ID;
		data.currentTerritoryIndex = currentTerritoryIndex;
		data.campaignObjectiveStateStorage = campaignObjectiveStateStorage;
		data.visitedLocations = visitedLocations;
		data.playerWorldMapPosition = playerWorldMapPosition;
		data.nextSuggestedLocation = nextSuggestedLocation != null?	nextSuggestedLocation.missionName : string.Empty;
		data.oldSquadMates = oldSquadMates;

		data.currentSquad = info.characters;

		data.waveSystemStates = new List<WaveSystemSaveData>();
		for(int i=0; i<this.currentMapData.wavesystems.Count; i++)
		{
			WaveSystem sys = this.currentMapData.wavesystems[i];
			WaveSystemSaveData ws = new WaveSystemSaveData();
			data.waveSystemStates.Add(ws);

			ws.active = sys.active;
			ws.currentWave = sys.currentWave;

			// Timer and started flag are saved only for a wave that exists.
			if(sys.currentWave>= 0 && sys.currentWave < sys.waves.Count)
			{
				ws.timer = sys.waves[sys.currentWave].timer;
				ws.startedSpawning = sys.waves[sys.currentWave].startedSpawning;
			}

			for(int j=0; j<sys.spawnedEntities.Count; j++)
			{
				ws.spawnedEntities.Add(sys.spawnedEntities[j].entityID);
			}
		}

		data.players = this.players;
		return data;
	}

	/// <summary>
	/// Needs currentMapData for the saved map. Restores counters and rebuilds objectives with
	/// stored states applied. Wave systems are reset, then overlaid with saved state by index, and
	/// remaining counts are matched by entityID. Players are replaced and rebound to PhotonPlayers
	/// by ID; the local entry must exist afterwards.
	/// </summary>
	public void LoadSavedState(SavedServerData data)
	{
		//Restore data
		this.roundCount = data.roundCount;
		// Daylight is recalculated right after the hour is restored.
		DayLightCycle.GetInstance().hourOfDay = data.hourOfDay;
		DayLightCycle.GetInstance().Recalculate();
		serverConfig.squadSize = data.squadSize;
		serverConfig.difficultyModifier = data.difficultyModifier;
		serverConfig.hostileFirePercent = data.hostileFirePercent;
		serverConfig.instantDeath = data.instantDeath;
		roundTimeLeftCounter = data.roundTimeLeftCounter;
		this.roundTimeOutCounter = data.roundTimeOutCounter;
		this.last_AI_ID = data.last_AI_ID;
		this.currentTerritoryIndex = data.currentTerritoryIndex;
		this.visitedLocations = data.visitedLocations;
		this.playerWorldMapPosition = data.playerWorldMapPosition;
		this.oldSquadMates = data.oldSquadMates;
		this.campaignObjectiveStateStorage = data.campaignObjectiveStateStorage;

		this.currentMissionObjectives = Utilities.LazyClone<List<Objective>> (this.currentMapData.objectives);
		if(currentMapData.campaignData != null)
		{
			this.currentGlobalObjectives = Utilities.LazyClone<List<Objective>> (this.currentMapData.campaignData.globalObjectives);
		}else{
			this.currentGlobalObjectives = new List<Objective>();
		}
		// update current objectives to reflect preserved progression
		foreach(string objectiveID in campaignObjectiveStateStorage.Keys)
		{
			// Stored states are applied to mission and global objectives alike.
			Objective objective = FindObjectiveByID(objectiveID);
			if(objective != null)
			{
				objective.state = (ObjectiveState)campaignObjectiveStateStorage[objectiveID];
			}
		}

		//reset disposable conditional state data
		this.ResetWaveSystems();

		//Restore wave systems state
		for(int i=0; i< data.waveSystemStates.Count && i< this.currentMapData.wavesystems.Count; i++)
		{
			WaveSystem sys = this.currentMapData.wavesystems[i];
			WaveSystemSaveData savedData = data.waveSystemStates[i];
			sys.active = savedData.active;
			sys.currentWave = savedData.currentWave;
			if(savedData.currentWave < sys.waves.Count)
			{
				Wave wave = sys.waves[savedData.currentWave];
				wave.timer = savedData.timer;
				wave.startedSpawning = savedData.startedSpawning;
				for(int j=0; j<savedData.entities.Count; j++)
				{
					WaveEntityRef spawnData = savedData.entities[j];
					int waveEntityIndex = -1;
					for(int k=0; k<wave.entities.Count; k++)
					{
						if(wave.entities[k].entityID == spawnData.entityID)
						{
							waveEntityIndex = k;
							break;
						}
					}
					if(waveEntityIndex != -1)
					{
						wave.entities[waveEntityIndex].remaining = spawnData.remaining;
					}
				}
			}
		}

		this.currentMapLocation = this.currentMapData.mapDataLocation;

		this.nextSuggestedLocation = currentMapData.GetCampaignLocationByName(data.nextSuggestedLocation);
		this.canTriggerExitDialog = true;

		//Resore Players
		this.players = data.players;
		for(int i=0; i< players.Count; i++)
		{
			if(players[i].photonPlayer != null)
			{
				// Saved PhotonPlayer references are looked up again by ID in the current room.
				players[i].photonPlayer = PhotonPlayer.Find(players[i].photonPlayer.ID);
			}
		}
		PlayerInfo localPlayerInfo = FindPlayerInfo(PhotonNetwork.player);
		localPlayerInfo.levelLoaded = true;
		localPlayerInfo.status = PlayerStatus.Playing;
		localPlayerInfo.characters = data.currentSquad;

		this.matchStarted = true;
	}

	public bool IsMatchStarted()
	{
		return this.matchStarted;
	}

	private void SetState(GameState newState)
	{
		this.currentState = newState;
	}

	public bool GetChatChanged()
	{
		bool result = this.chatChanged;
		this.chatChanged = false;
		return result;
	}

	//All client lists synch here occasionally, but only a few important fields
	private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Writer and reader must use the same order and types: flags, round count, whole seconds
		// left, map ID as a long, CRC as a string, map location, state, hour, then team wins with
		// a count, territory index and, per wave system, active flag, wave index, whole-second
		// timer and started flag. A system past its last wave sends -1 and false.
		if(stream.isWriting)
		{
			stream.Serialize(ref this.matchStarted);
			stream.Serialize(ref this.spawningRoutinebusy);
			stream.Serialize(ref this.roundCount);
			int timeLeftRounded = (int)this.roundTimeLeftCounter;
			stream.Serialize(ref timeLeftRounded);
			long rawMapId = (long)this.currentMapId;
			stream.SendNext(rawMapId);
			string rawMapCRC = serverMapCrc + string.Empty;
			stream.Serialize(ref rawMapCRC);
			int rawMapLocation = (int)this.currentMapLocation;
			stream.Serialize(ref rawMapLocation);
			int rawGameState = (int)this.currentState;
			stream.Serialize(ref rawGameState);
			//DayLight state
			float hour = DayLightCycle.GetInstance().hourOfDay;
			// Rounded to one decimal, so 13.47 is sent as 13.5.
			hour = Mathf.Round(hour*10)/10;
			stream.Serialize(ref hour);

			//team wins
			int tCount = this.currentMapData == null? 0 : this.currentMapData.teams.Count;
			stream.Serialize(ref tCount);
			for(int i=0; this.currentMapData != null && i<this.currentMapData.teams.Count; i++)
			{
				stream.Serialize(ref this.currentMapData.teams[i].wins);
			}


			stream.Serialize(ref this.currentTerritoryIndex);

			//Wavesystems
			int sysCount = this.currentMapData == null? 0 : this.currentMapData.wavesystems.Count;
			stream.Serialize(ref sysCount);
			for(int i=0; this.currentMapData != null && i<sysCount; i++)
			{
				WaveSystem sys = this.currentMapData.wavesystems[i];
				stream.Serialize(ref sys.active);
				stream.Serialize(ref sys.currentWave);
				if(sys.currentWave < sys.waves.Count)
				{
					Wave wave = sys.waves[sys.currentWave];
					int rawTimer = (int)wave.timer;
					stream.Serialize(ref rawTimer);
					stream.Serialize(ref wave.startedSpawning);
				}else {
					int rawTimer = -1;
					bool started = false;
					stream.Serialize(ref rawTimer);
					stream.Serialize(ref started);
				}
			}
		}else {
			stream.Serialize(ref this.matchStarted);
			stream.Serialize(ref this.spawningRoutinebusy);
			stream.Serialize(ref this.roundCount);
			int rawTimeLeft = 0;
			stream.Serialize(ref rawTimeLeft);
			this.roundTimeLeftCounter = rawTimeLeft;
			long rawMapId = 0;
			rawMapId = (long)stream.ReceiveNext();
			this.serverMapCrc = 0;
			string rawMapCRC = "0";
			stream.Serialize(ref rawMapCRC);
			// The host's CRC arrives as text and is parsed back to uint.
			this.serverMapCrc = uint.Parse(rawMapCRC);
			int rawMapLocation = 0;
			stream.Serialize(ref rawMapLocation);
			int rawGameState = 0;
			stream.Serialize(ref rawGameState);
			this.currentState = (GameState)rawGameState;
			//DayLightCycle
			DayLightCycle day = DayLightCycle.GetInstance();
			float hour = 0;
			stream.Serialize(ref hour);
			if(day != null)
			{
				day.hourOfDay = hour;
			}

			// The map ID goes through SetCurrentMap, which does nothing unless it changed.
			this.SetCurrentMap((MapDataLocation) rawMapLocation, (ulong) rawMapId);

			int count = 0;
			stream.Serialize(ref count);
			for(int i=0; i<count; i++)
			{
				int score = 0;
				stream.Serialize(ref score);
				// Values are read even without map data, so the stream stays aligned.
				if(currentMapData != null)
				{
					currentMapData.teams[i].wins = score;
				}
			}


			stream.Serialize(ref this.currentTerritoryIndex);
			//wavesystems
			int systems = 0;
			stream.Serialize(ref systems);
			for(int i=0; i < systems; i++)
			{
				bool sysActive = false;
				int sysWave = 0;
				int rawTimer = -1;
				bool started = false;
				stream.Serialize(ref sysActive);
				stream.Serialize(ref sysWave);
				stream.Serialize(ref rawTimer);
				stream.Serialize(ref started);
				// Values are applied only for a wave that exists locally.
				if(currentMapData != null && currentMapData.wavesystems != null)
				{
					WaveSystem sys = currentMapData.wavesystems[i];
					sys.active = sysActive;
					sys.currentWave = sysWave;
					if(sys.currentWave < sys.waves.Count)
					{
						Wave wave = sys.waves[sys.currentWave];
						wave.timer = rawTimer;
						wave.startedSpawning = started;

					}
				}
			}
		}
	}

	/// <summary>
	/// Clients replace their list with the host's. PhotonPlayers come back from the parallel ID
	/// array, where -1 means none. Units come from the old entry with the same playerID, or start
	/// as an empty list.
	/// </summary>
	[PunRPC]
    public void ReceivePlayerListUpdate(int[] photonPlayers, string serializedPlayerList)
    {
		if(PhotonNetwork.isNonMasterClientInRoom)
		{
			List<PlayerInfo> newList = Utilities.StringDeSerializeObject<List<PlayerInfo>>(serializedPlayerList);
			if(newList != null)
			{
				for(int i=0; i<photonPlayers.Length; i++)
				{
					newList[i].photonPlayer = photonPlayers[i] == -1? null : PhotonPlayer.Find(photonPlayers[i]);

					PlayerInfo oldInfo = FindPlayerInfo(newList[i].playerID);
					newList[i].units = (oldInfo == null? new List<UnitController>() : oldInfo.units);
				}
				players = newList;
			}
		}
    }

	/// <summary>
	/// PhotonPlayers are sent as IDs in a parallel array, -1 for bots and AI, next to the
	/// serialized list.
	/// </summary>
	public void SendPlayerListUpdate()
	{
		int[] photonPlayers = new int[players.Count];
		for(int i=0; i<photonPlayers.Length; i++)
		{
			photonPlayers[i] = (players[i].photonPlayer == null? -1 : players[i].photonPlayer.ID);
		}

		string plainList = Utilities.StringSerializeObject<List<PlayerInfo>>(players);

		photonView.RPC("ReceivePlayerListUpdate", PhotonTargets.Others, photonPlayers, plainList);
	}

	/// <summary>
	/// The player must be in the list; a null lookup would throw.
	/// </summary>
	public bool IsSpectator(PhotonPlayer player)
	{
		PlayerInfo info = FindPlayerInfo(player);
		return info.team == GameManager.SPECTATORTEAM;
	}

	/// <summary>
	/// Called on match start / end (state change), ready toggle (player join), late-join toggle
	/// </summary>
	public void UpdateServerInfo()
	{
		//Use official data keys for PUN events
		ExitGames.Client.Photon.Hashtable newProps = new ExitGames.Client.Photon.Hashtable();
		// Room properties for the Photon lobby, with a few keys mirrored into the Steam lobby. The
		// room stays open in the lobby or whenever late join is not OFF, and its visibility
		// follows hiddenRoom.
		newProps["name"] = serverName;
		newProps["comment"] = serverComment;
		newProps["state"] = currentState;
		newProps["hostname"] = FindPlayerInfo(PhotonNetwork.masterClient).Name;
		newProps["hostID"] = (long)FindPlayerInfo(PhotonNetwork.masterClient).steamID.m_SteamID;
		newProps["mapName"] = (currentMapData == null? string.Empty : currentMapData.name);
		newProps["mapID"] = (long)currentMapId;
		newProps["gameStyle"] = serverConfig.gameStyle;
		newProps["lateJoinAllowed"] = !(serverConfig.lateJoinAllowed == ServerConfig.LateJoinSetting.OFF);
		newProps["customSettings"] = serverConfig.customSettings;
		newProps["SteamLobbyID"] = (long)lobbyID.m_SteamID;
		newProps["revision"] = SettingsHolder.currentRevision;

		PhotonNetwork.room.SetCustomProperties(newProps);

		//Take care of official PUN data keys specifially for the lobby browser
		SteamMatchmaking.SetLobbyData(lobbyID, "state", (int)currentState + string.Empty);
		SteamMatchmaking.SetLobbyData(lobbyID, "mapID", (long)currentMapId + string.Empty);
		SteamMatchmaking.SetLobbyData(lobbyID, "lateJoinAllowed", !(serverConfig.lateJoinAllowed == ServerConfig.LateJoinSetting.OFF) +string.Empty);

		if(currentState == GameState.InLobby || (serverConfig.lateJoinAllowed != ServerConfig.LateJoinSetting.OFF))
		{
			PhotonNetwork.room.open = true;
		}else{
			PhotonNetwork.room.open = false;
		}
		
		PhotonNetwork.room.visible = !hiddenRoom;
	}

	/// <summary>
	/// Deadline 100 and now 95 gives 5; at or after 100 it gives 0.
	/// </summary>
	public float GetSquadPickTimeLeft()
	{
		return (squadPickTimeOutTime > Time.realtimeSinceStartup? squadPickTimeOutTime - Time.realtimeSinceStartup : 0);
	}
}
