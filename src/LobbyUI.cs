using System.Collections.Generic;
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;

/// <summary>
/// The multiplayer lobby screen. It owns the Photon connection to the chosen region, joins rooms
/// and matchmaking, and sets the player's Steam status.
/// </summary>
public class LobbyUI : AbstractUIScreen
{
	public FrameUI frameUI;

	// Room list
	public ServerListElement serverListPrefab;
	public LobbyHostDialog hostDialog;

	// Steam chat rooms
	public LobbyChatroomListElement chatRoomPrefab;

	// The daily and weekly missions
	public MissionListElement missionPrefab;

	/// <summary>
	/// Steam IDs of hosts that kicked this player during this session.
	/// </summary>
	public static List<ulong> kickedByPlayer = new List<ulong>();

	/// <summary>
	/// Map data of a running game being late-joined; the game manager takes it over when it starts.
	/// </summary>
	internal MapData lateJoinMapData;

	/// <summary>
	/// The room properties that GameManager.UpdateServerInfo sets. They are the ones shown to clients
	/// in the lobby, and a listed room must carry all of them.
	/// </summary>
	static readonly string[] serverInfoKeys = { "name", "comment", "state", "hostname", "hostID", "mapName", "mapID", "gameStyle", "lateJoinAllowed", "customSettings", "SteamLobbyID", "revision" };

	private List<RoomInfo> listedRooms = new List<RoomInfo>();
	private List<ServerListElement> activeServerList = new List<ServerListElement>();
	private string selectedRoomName;

	private List<CSteamID> chatRooms = new List<CSteamID>();
	private List<LobbyChatroomListElement> activeChatRoomList = new List<LobbyChatroomListElement>();
	private CallResult<LobbyMatchList_t> lobbyMatchListCallResult;

	private List<MissionListElement> activeMissionList = new List<MissionListElement>();

	private int matchmakingMaxPlayers;

	void Awake()
	{
		lobbyMatchListCallResult = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);

		// The player's name and Steam ID go with every room the player makes or joins; the game manager finds
		// players by the "SteamID" property.
		PhotonNetwork.player.NickName = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
		Hashtable playerProps = new Hashtable();
		playerProps["SteamID"] = (long)SteamUser.GetSteamID().m_SteamID;
		PhotonNetwork.player.SetCustomProperties(playerProps);
	}

	/// <summary>
	/// Connects to the Photon region chosen in GUIManager only when there is no connection and none
	/// is under way; the build revision is the game version, so only equal builds meet.
	/// </summary>
	public static void TryConnectToPhotonIfNecessary()
	{
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			PhotonNetwork.ConnectToRegion(GUIManager.GetInstance().currentPhotonRegion, SettingsHolder.currentRevision.ToString());
		}
	}

	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		frameUI.gameObject.SetActive(true);
		frameUI.UpdateFrameButtons(getScreenEnum());

		GUIManager.GetInstance().SetCursor(GameCursor.Normal);
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		GUIManager.GetInstance().StartMenuMusic();

		gameObject.SetActive(true);

		// The templates sit in the lists and must stay hidden so they never show up as a room.
		serverListPrefab.gameObject.SetActive(false);
		chatRoomPrefab.gameObject.SetActive(false);
		missionPrefab.gameObject.SetActive(false);
		hostDialog.gameObject.SetActive(false);

		// The saved index is the one the frame's region picker stores.
		GUIManager.GetInstance().currentPhotonRegion = frameUI.availableRegions[PlayerPrefs.GetInt("PhotonRegion", 0)];
		TryConnectToPhotonIfNecessary();

		// The missions as they stand after the last match.
		UpdateDynamicList(missionPrefab, activeMissionList, MissionManager.GetInstance().GetCurrentMissions());

		// Callbacks that came while this screen was closed were missed, so the list is read now.
		OnReceivedRoomListUpdate();

		// Chat rooms are Steam lobbies, listed only when signed in to Steam.
		if (SteamManager.Initialized)
		{
			lobbyMatchListCallResult.Set(SteamMatchmaking.RequestLobbyList());
		}
	}

	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		gameObject.SetActive(false);

		frameUI.gameObject.SetActive(false);
		frameUI.UpdateFrameButtons(nextScreen);
		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.lobby;
	}

	/// <summary>
	/// The Steam rich presence status shown to friends, e.g. "online" or "ingame".
	/// </summary>
	public void SetSteamStatus(string status)
	{
		SteamFriends.SetRichPresence("status", status);
	}

	/// <summary>
	/// Joins the listed room whose host's Steam lobby has this ID (the "SteamLobbyID" room property).
	/// </summary>
	public void JoinRoombyID(CSteamID id)
	{
		foreach (RoomInfo room in PhotonNetwork.GetRoomList())
		{
			// Rooms whose host has not set up its Steam lobby yet carry no ID.
			object lobbyID = room.CustomProperties["SteamLobbyID"];
			if (lobbyID != null && (long)lobbyID == (long)id.m_SteamID)
			{
				PhotonNetwork.JoinRoom(room.Name);
				return;
			}
		}
	}

	/// <summary>
	/// Joins a random open room made for this many players; the joined room counts as match made.
	/// </summary>
	public void StartMatchmaking(int maxPlayers)
	{
		GameManager.matchMadeRoom = true;
		matchmakingMaxPlayers = maxPlayers;
		PhotonNetwork.JoinRandomRoom(null, (byte)maxPlayers);
	}

	/// <summary>
	/// Called after the host kicked this player; matchmaking stops, so the lobby does not put the
	/// player into another room on its own.
	/// </summary>
	public void Kicked()
	{
		GameManager.matchMadeRoom = false;
	}

	public void OpenHostDialog()
	{
		hostDialog.gameObject.SetActive(true);
	}

	public void CloseHostDialog()
	{
		hostDialog.gameObject.SetActive(false);
	}

	/// <summary>
	/// Creates a room with the dialog's player limit and visibility; OnCreatedRoom sets it up.
	/// </summary>
	public void HostRoom()
	{
		hostDialog.ValidateMaxPlayers();
		hostDialog.gameObject.SetActive(false);
		GameManager.matchMadeRoom = false;
		CreateRoom(int.Parse(hostDialog.maxPlayers.text), !hostDialog.hiddenRoom.isOn);
	}

	/// <summary>
	/// The server names the room; players see the "name" property instead.
	/// </summary>
	private void CreateRoom(int maxPlayers, bool visible)
	{
		RoomOptions options = new RoomOptions();
		options.MaxPlayers = (byte)maxPlayers;
		options.IsVisible = visible;
		options.CustomRoomPropertiesForLobby = serverInfoKeys;
		PhotonNetwork.CreateRoom(null, options, null);
	}

	/// <summary>
	/// Called by a row of the room list.
	/// </summary>
	public void SelectRoom(ServerListElement row)
	{
		selectedRoomName = row.roomInfo.Name;
		UpdateRoomList();
	}

	/// <summary>
	/// Joins the selected room. A running room that allows late join is joined as a late joiner;
	/// when its map is at hand, it is read and opened first, as a match opens its map, and the room
	/// is joined once it stands, so that the host's game manager finds it. The room screen opens on
	/// the host's JoinResponse, the in-game screen of a late joiner on its LateJoinResponse.
	/// </summary>
	public void JoinSelectedRoom()
	{
		RoomInfo room = listedRooms.Find(r => r.Name == selectedRoomName);
		if (room == null)
		{
			return;
		}

		GameState state = (GameState)room.CustomProperties["state"];
		GameManager.matchMadeRoom = false;
		GameManager.lateJoining = (state == GameState.Running || state == GameState.Starting) && (bool)room.CustomProperties["lateJoinAllowed"];
		lateJoinMapData = null;
		if (GameManager.lateJoining)
		{
			ulong mapID = (ulong)(long)room.CustomProperties["mapID"];
			MapCache mapCache = GUIManager.GetInstance().mapCache;
			// A workshop map that is not installed is downloaded by the game manager instead.
			if (mapID < MapCache.OFFICIAL_MAP_THRESHOLD || mapCache.IsUGCMapAvailable(mapID))
			{
				lateJoinMapData = mapCache.ReadMapData(mapID < MapCache.OFFICIAL_MAP_THRESHOLD ? MapDataLocation.OfficialMaps : MapDataLocation.UGC, mapID, string.Empty);
			}
		}
		if (lateJoinMapData != null)
		{
			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
			GUIManager.GetInstance().mapCache.OpenMap(lateJoinMapData, true, () => PhotonNetwork.JoinRoom(room.Name));
			return;
		}
		PhotonNetwork.JoinRoom(room.Name);
	}

	/// <summary>
	/// Lists the rooms of this build that carry the server info, leaving out the hosts that kicked
	/// this player.
	/// </summary>
	private void OnReceivedRoomListUpdate()
	{
		listedRooms.Clear();
		foreach (RoomInfo room in PhotonNetwork.GetRoomList())
		{
			bool hasServerInfo = true;
			foreach (string key in serverInfoKeys)
			{
				hasServerInfo = hasServerInfo && room.CustomProperties.ContainsKey(key);
			}
			if (hasServerInfo && room.CustomProperties["revision"].Equals(SettingsHolder.currentRevision) && !kickedByPlayer.Contains((ulong)(long)room.CustomProperties["hostID"]))
			{
				listedRooms.Add(room);
			}
		}
		UpdateRoomList();
	}

	private void UpdateRoomList()
	{
		UpdateDynamicList(serverListPrefab, activeServerList, listedRooms, (RoomInfo r) => r.Name == selectedRoomName);
	}

	/// <summary>
	/// A new lobby visit starts without a selection.
	/// </summary>
	private void OnJoinedLobby()
	{
		selectedRoomName = null;
		OnReceivedRoomListUpdate();
	}

	/// <summary>
	/// The host's part of a new room: the networked game manager with the dialog's name and
	/// comment, the room's visibility and the server info, then the room screen.
	/// </summary>
	private void OnCreatedRoom()
	{
		GameManager gameManager = PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0).GetComponent<GameManager>();
		gameManager.serverName = hostDialog.roomName.text;
		gameManager.serverComment = hostDialog.comment.text;
		gameManager.hiddenRoom = !PhotonNetwork.room.visible;
		gameManager.UpdateServerInfo();
		GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.room);
	}

	private void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Lobby.CreateRoomFailed").Replace("{REASON}", (string)codeAndMsg[1]));
	}

	public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		GameManager.lateJoining = false;
		lateJoinMapData = null;
		GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Lobby.JoinRoomFailed").Replace("{REASON}", (string)codeAndMsg[1]));
	}

	/// <summary>
	/// With no open room to join, matchmaking hosts a room for the same number of players.
	/// </summary>
	private void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		if (GameManager.matchMadeRoom)
		{
			CreateRoom(matchmakingMaxPlayers, true);
		}
		else
		{
			GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Lobby.JoinRoomFailed").Replace("{REASON}", (string)codeAndMsg[1]));
		}
	}

	/// <summary>
	/// Chat rooms carry a name code; the Steam lobbies of hosted games carry no name.
	/// </summary>
	private void OnLobbyMatchList(LobbyMatchList_t result, bool ioFailure)
	{
		chatRooms.Clear();
		for (int i = 0; !ioFailure && i < result.m_nLobbiesMatching; i++)
		{
			CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
			if (SteamMatchmaking.GetLobbyData(lobby, "name").Length > 0)
			{
				chatRooms.Add(lobby);
			}
		}
		UpdateDynamicList(chatRoomPrefab, activeChatRoomList, chatRooms);
	}
}
