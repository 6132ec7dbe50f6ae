using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	[Fact]
	public void OpeningTheLobbyConnectsToTheSavedRegion()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		PlayerPrefs.SetInt("PhotonRegion", 3);

		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);

		Assert.True(PhotonNetwork.connected);
		Assert.Equal(gui.lobby.frameUI.availableRegions[3], gui.currentPhotonRegion);
		// The player's Steam ID is the signed-in user's.
		Assert.Equal(76561197960265729L, PhotonNetwork.player.CustomProperties["SteamID"]);
	}

	[Fact]
	public void HostingThroughTheDialogOpensTheRoomScreenWithTheDialogsValues()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();

		Host(gui, "Friday ops", "Slow and careful", "6", true);

		Assert.Equal(GUIManager.GUIScreen.room, gui.GetCurrentScreen());
		Room room = PhotonNetwork.room;
		Assert.Equal(("Friday ops", "Slow and careful", 6, false), ((string)room.CustomProperties["name"], (string)room.CustomProperties["comment"], room.MaxPlayers, room.visible));
		Assert.Equal("Outpost", room.CustomProperties["mapName"]);
	}

	[Fact]
	public void TheRoomScreenListsTheHostAndTakesChatTeamAndReady()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();
		Host(gui, "Room", "", "4", false);
		RoomUI screen = gui.room;
		string host = Texts.GetText("UI.Room.HostLabel") + GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).Name;
		Assert.Equal(new[] { host }, PlayersIn(screen, -1));

		screen.chatInput.text = "Ready when you are";
		screen.SendChatMessage();
		// A team row's button calls SetTeam with its row.
		screen.SetTeam(Team(screen, 1));
		screen.ToggleReady();
		EngineLoop.Step();

		Assert.Contains("Ready when you are", screen.chatHistory.text);
		Assert.Empty(PlayersIn(screen, -1));
		Assert.Equal(new[] { host }, PlayersIn(screen, 1));
		Assert.True(screen.playerReady.activeSelf);
	}

	[Fact]
	public void MatchmakingWithNoOpenRoomHostsOne()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();
		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);

		// What the score screen's Done button calls after a match-made game.
		gui.lobby.StartMatchmaking(10);

		Assert.Equal(GUIManager.GUIScreen.room, gui.GetCurrentScreen());
		Assert.Equal((10, true), (PhotonNetwork.room.MaxPlayers, PhotonNetwork.room.visible));
		Assert.True(GameManager.matchMadeRoom);
	}

	[Fact]
	public void TheLobbyListsTheDailyAndWeeklyMissionsWithTheirProgress()
	{
		// A daily mission and a weekly one, both running; one counted event of a match adds to the weekly.
		long running = System.DateTime.UtcNow.AddDays(1).Ticks;
		PlayerPrefs.SetString("CurrentMissions", Utilities.StringSerializeObject(new List<MissionData> {
			new MissionData { isDailyMission = true, missionType = MissionType.Weapon_kills_melee, targetAmount = 2, expiryDate = running },
			new MissionData { missionType = MissionType.Weapon_kills_light, targetAmount = 4, expiryDate = running } }));
		GUIManager gui = StartTests.StartGame("Tester");
		MissionManager missions = MissionManager.GetInstance();
		missions.UpdateMissionProgress(MissionType.Weapon_kills_light, 1);

		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);

		MissionListElement[] rows = Rows(gui.lobby.missionPrefab);
		Assert.Equal(missions.GetCurrentMissions().Select(m => m.GetDescriptionText()), rows.Select(r => r.description.text));
		Assert.Equal(new[] { 0f, 0.25f }, rows.Select(r => r.progressbar.fillAmount));
	}

	[Fact]
	public void OtherPlayersRoomsAreListedAndTheOpenOneIsJoined()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();
		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);
		LobbyUI lobby = gui.lobby;
		// Every room's first player has the id 1, as in PUN.
		OtherRoom("Eve's", "Eve", 6, 4, "Ridge", 8);
		PhotonPlayer host = OtherRoom("Open", "Ann", 2, 4, "Outpost", 7);
		OtherRoom("Full", "Bob", 3, 1, "Ridge", 8);
		OtherRoom("Gone", "Cid", 4, 6, "Ridge", 8);

		ServerListElement[] rows = Rows(lobby.serverListPrefab);
		Assert.Equal(new[] { "Eve's Host: Eve 1/4 Ridge", "Open Host: Ann 1/4 Outpost", "Full Host: Bob 1/1 Ridge", "Gone Host: Cid 1/6 Ridge" }, rows.Select(r => string.Join(" ", r.roomName.text, r.hostName.text, r.playerCount.text, r.mapName.text)));
		// The host of one room leaves it after the list came.
		PhotonNetwork.EndRoomForTests("Gone");
		Assert.Equal("Joining the room failed: Game does not exist", Join(lobby, rows[3]));
		Assert.Equal("Joining the room failed: Game full", Join(lobby, rows[2]));
		Join(lobby, rows[1]);
		// The host's game manager, instantiated buffered, reaches the new client, whose Start asks the master to join.
		GameManager manager = PhotonNetwork.InstantiateForTests(host, "GameManager").GetComponent<GameManager>();
		EngineLoop.Step();
		Assert.Contains(PhotonNetwork.SentForTests, s => s.method == "JoinRequest" && s.target == PhotonTargets.MasterClient);
		// The host answers with its player list and the response, then sends its view data (the map 7, official, in the lobby).
		string players = Utilities.StringSerializeObject(new List<PlayerInfo> { new PlayerInfo(host), new PlayerInfo(PhotonNetwork.player) });
		PhotonNetwork.RpcForTests(host, manager.photonView, "ReceivePlayerListUpdate", new[] { host.ID, PhotonNetwork.player.ID }, players);
		PhotonNetwork.RpcForTests(host, manager.photonView, "JoinResponse", (int)GameState.InLobby);
		PhotonNetwork.SerializeForTests(host, manager.photonView, false, false, 0, 0, 7L, "0", (int)MapDataLocation.OfficialMaps, (int)GameState.InLobby, 12f, 0, 0, 0);
		// The game manager reads the map on its next update, and the room screen shows it on the one after.
		EngineLoop.Step();
		EngineLoop.Step();

		Assert.Equal(GUIManager.GUIScreen.room, gui.GetCurrentScreen());
		Assert.Equal(new[] { Texts.GetText("UI.Room.HostLabel") + "Ann", "Tester" }, PlayersIn(gui.room, -1));
		Assert.Equal("Outpost", gui.room.mapName.text);

		// The host leaves: this client is back in the lobby, told so.
		PhotonNetwork.LeavePlayerForTests(host);
		EngineLoop.Step();
		Assert.Equal(GUIManager.GUIScreen.lobby, gui.GetCurrentScreen());
		Assert.Equal("The host left the game.", gui.popupMessageUI.genericTextMessageLabel.text);
		Assert.Null(PhotonNetwork.room);
	}

	[Fact]
	public void AnotherPlayerJoiningTheHostedRoomIsAnsweredListedAndKicked()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();
		OtherRoom("Eve's", "Eve", 6, 4, "Ridge", 8);
		Host(gui, "Room", "", "4", false);
		SteamManager.NameForTests(5, "Dee");

		PhotonPlayer guest = PhotonNetwork.JoinPlayerForTests("Dee", 5);
		// The guest's game manager asks to join from its Start.
		PhotonNetwork.RpcForTests(guest, GameManager.GetInstance().photonView, "JoinRequest");
		EngineLoop.Step();

		Assert.Contains(PhotonNetwork.SentForTests, s => s.method == "JoinResponse" && s.player == guest && (int)s.args[0] == (int)GameState.InLobby);
		Assert.Contains("Dee", PlayersIn(gui.room, -1));

		// A right click on her row opens the player popup, whose kick button kicks her: she is told, and her client leaves.
		gui.room.GetComponentsInChildren<RoomTeamListPlayerElement>().Single(p => p.playerName.text == "Dee")
			.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right });
		gui.playerPopupMenu.KickPlayer();
		Assert.Contains(PhotonNetwork.SentForTests, s => s.method == "Kicked" && s.player == guest && (int)s.args[0] == 0);
		PhotonNetwork.LeavePlayerForTests(guest);
		EngineLoop.Run(2);

		Assert.DoesNotContain("Dee", PlayersIn(gui.room, -1));
		Assert.Contains("Dee left.", gui.room.chatHistory.text);
	}

	[Fact]
	public void ARunningTeamMatchTakesATeamSwitchAndALeaveAndRefusesAPlainJoin()
	{
		// Each team has a spawn point and a goal marked on the map, the first's at a marker, the second's at a zone; the map's
		// settings respawn a player after a second.
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Outpost", 6, GameStyleID.Cooperative),
			Content.Map("Crossing", 7, GameStyleID.LastTeamStanding, Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0),
				Content.Place("Entities/Misc/SpawnPoint", new Vector3(40f, 0f, 40f), 1),
				Content.Place("Entities/Misc/PositionMarker", new Vector3(20f, 0f, 20f), -1, e => e.tagName = "Hill"),
				Content.Place("Entities/Misc/GenericZone", new Vector3(30f, 0f, 30f), -1, e => e.tagName = "Bridge"),
				map => map.objectives.AddRange(new[] { new Objective { objectiveID = "HoldTheHill", team = 0, targetPosition = "Hill", showObjectiveMarker = true },
					new Objective { objectiveID = "TakeTheBridge", team = 1, targetZone = "Bridge", showObjectiveMarker = true } }),
				map => map.recommendedSettings.respawnTimer = 1)));
		Content.Barracks(new CharacterData { name = "Ash" });
		// The room opens on the team map, last hosted.
		PlayerPrefs.SetString("LastHostedMap", "7");
		Host(gui, "Room", "", "4", false);
		gui.room.SetBotCount("0");
		SteamManager.NameForTests(5, "Dee");
		PhotonPlayer guest = PhotonNetwork.JoinPlayerForTests("Dee", 5);
		GameManager match = GameManager.GetInstance();
		// Dee's client asks to join, takes the second team and is ready; the host is ready and picks a squad; then Dee's
		// client sends its squad and its loaded map.
		PhotonNetwork.RpcForTests(guest, match.photonView, "JoinRequest");
		PhotonNetwork.RpcForTests(guest, match.photonView, "SetTeam", 1, guest);
		PhotonNetwork.RpcForTests(guest, match.photonView, "ToggleReady", guest);
		gui.room.ToggleReady();
		MatchTests.PickSquad(gui, "Ash");
		PhotonNetwork.RpcForTests(guest, match.photonView, "SetCharacters", Utilities.Serialize(new List<CharacterData> { new CharacterData { name = "Rook" } }), guest);
		PhotonNetwork.RpcForTests(guest, match.photonView, "LevelLoaded", guest);
		StartTests.RunUntil(() => match.currentState == GameState.Running, 900);
		UnitController rook = match.FindPlayerInfo(guest).units.Single();
		Assert.True(rook.IsAlive());
		PlayerInfo host = match.FindPlayerInfo(PhotonNetwork.player);
		// The host joins Dee's team from the score window, which its key opens: a team row's join button calls JoinTeam with the
		// button under the pointer.
		string log = StartTests.ErrorsWhile(() =>
		{
			Input.Press(KeyCode.Tab);
			EngineLoop.Step();
			ScoreListTeamElement row = gui.gameGUI.GetComponentsInChildren<ScoreListTeamElement>().Single(t => t.data != null && t.data.teamIndex == 1);
			gui.gameGUI.JoinTeam(new UnityEngine.EventSystems.PointerEventData(null) { pointerCurrentRaycast = new UnityEngine.EventSystems.RaycastResult { gameObject = row.JoinTeamButton.gameObject } });
			Input.Release(KeyCode.Tab);
			StartTests.RunUntil(() => host.units.Count == 1 && host.units[0].IsAlive(), 300);
		});
		UnitController ash = host.units.Single();
		Assert.Equal(1, host.team);
		// Ash is back at the new team's spawn point, Rook's ring takes a friend's green, the goal marked is the new team's, and
		// the chat tells of the switch.
		Assert.True(ash.IsAlive());
		Assert.InRange(Vector3.Distance(ash.transform.position, new Vector3(40f, 0f, 40f)), 0f, 3f);
		Assert.Equal(new Color(0f, 1f, 0f), rook.indicator.GetComponent<Renderer>().material.color);
		Assert.Equal(new[] { "TakeTheBridge" }, Object.FindObjectsOfType<ObjectiveMarker>().Select(m => m.data.objectiveID));
		Assert.Contains(Texts.GetText("UI.Room.PlayerTeamChanged").Replace("{PLAYERNAME}", host.Name), match.chatHistory);
		Assert.DoesNotMatch("Error|Exception", log);
		// A plain join request into the running match is refused: the player is told and taken out of the room.
		PhotonPlayer late = PhotonNetwork.JoinPlayerForTests("Eve", 6);
		PhotonNetwork.RpcForTests(late, match.photonView, "JoinRequest");
		Assert.Contains(PhotonNetwork.SentForTests, s => s.method == "Kicked" && s.player == late && (int)s.args[0] == 3);
		Assert.Null(PhotonPlayer.Find(late.ID));

		PhotonNetwork.LeavePlayerForTests(guest);
		EngineLoop.Step();

		Assert.False(rook.IsAlive());
	}

	[Fact]
	public void MatchmakingJoinsAnotherPlayersOpenRoom()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.OfficialCoopMap();
		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);
		OtherRoom("Small", "Ann", 2, 4, "Outpost", 7);
		OtherRoom("Open", "Bob", 3, 10, "Outpost", 7);

		gui.lobby.StartMatchmaking(10);

		Assert.Equal(("Open", 2), (PhotonNetwork.room.Name, PhotonNetwork.room.PlayerCount));
		Assert.False(PhotonNetwork.isMasterClient);
	}

	// Another player's room with the server info that its game manager gives the lobby.
	static PhotonPlayer OtherRoom(string name, string host, long steamID, byte maxPlayers, string mapName, long mapID)
	{
		SteamManager.NameForTests((ulong)steamID, host);
		ExitGames.Client.Photon.Hashtable info = new ExitGames.Client.Photon.Hashtable { { "name", name }, { "comment", "" }, { "state", GameState.InLobby }, { "hostname", host }, { "hostID", steamID },
			{ "mapName", mapName }, { "mapID", mapID }, { "gameStyle", GameStyleID.Cooperative }, { "lateJoinAllowed", true }, { "customSettings", false }, { "SteamLobbyID", 0L }, { "revision", SettingsHolder.currentRevision } };
		return PhotonNetwork.HostRoomForTests(name, new RoomOptions { MaxPlayers = maxPlayers, CustomRoomPropertiesForLobby = info.Keys.Cast<string>().ToArray() }, info, host, steamID);
	}

	// A row's click selects it, then the lobby's join button joins the selection; the message shown, if any.
	static string Join(LobbyUI lobby, ServerListElement row)
	{
		lobby.SelectRoom(row);
		lobby.JoinSelectedRoom();
		return GUIManager.GetInstance().popupMessageUI.genericTextMessageLabel.text;
	}

	// A list's rows: the clones beside its hidden template.
	static T[] Rows<T>(T template) where T : Component
	{
		return template.transform.parent.GetComponentsInChildren<T>().Where(r => r != template).ToArray();
	}

	// The lobby's host button opens the dialog, whose host button hosts; the new game manager starts, then reads its map.
	internal static void Host(GUIManager gui, string name, string comment, string maxPlayers, bool hidden)
	{
		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);
		LobbyUI lobby = gui.lobby;
		lobby.OpenHostDialog();
		lobby.hostDialog.roomName.text = name;
		lobby.hostDialog.comment.text = comment;
		lobby.hostDialog.maxPlayers.text = maxPlayers;
		lobby.hostDialog.hiddenRoom.isOn = hidden;
		lobby.HostRoom();
		EngineLoop.Step();
		EngineLoop.Step();
	}

	static RoomTeamListTeamElement Team(RoomUI screen, int teamIndex)
	{
		return screen.GetComponentsInChildren<RoomTeamListTeamElement>().First(t => t.teamData.teamIndex == teamIndex);
	}

	static string[] PlayersIn(RoomUI screen, int teamIndex)
	{
		return Team(screen, teamIndex).GetComponentsInChildren<RoomTeamListPlayerElement>().Select(p => p.playerName.text).ToArray();
	}
}
