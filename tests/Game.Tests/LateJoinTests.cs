using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

public class LateJoinTests
{
	static readonly Vector3 spawn = new Vector3(10f, 0f, 10f);

	[Fact]
	public void AnotherPlayersRunningMatchIsJoinedLateFromTheLobby()
	{
		(GUIManager gui, MapData map, ServerConfig config, PhotonPlayer host, ServerListElement row) = AnnsRunningMatch();
		GameManager match = null;

		string errors = StartTests.ErrorsWhile(() =>
		{
			// The room's row, then the join button.
			gui.lobby.SelectRoom(row);
			gui.lobby.JoinSelectedRoom();
			StartTests.RunUntil(() => PhotonNetwork.room != null, 900);
			// Her game manager, instantiated buffered, reaches the new client; then what she sends on a player's arrival, and
			// her view data.
			match = PhotonNetwork.InstantiateForTests(host, "GameManager").GetComponent<GameManager>();
			PhotonView view = match.photonView;
			List<PlayerInfo> players = new List<PlayerInfo> { new PlayerInfo(host) { team = GameManager.SPECTATORTEAM }, new PlayerInfo(PhotonNetwork.player) };
			PhotonNetwork.RpcForTests(host, view, "ReceiveUpdatedConfig", Utilities.StringSerializeObject(config));
			SendPlayers(host, view, players);
			PhotonNetwork.RpcForTests(host, view, "ReceiveSystemMessage", Texts.GetText("UI.Room.NewPlayerConnected").Replace("{PLAYERNAME}", PhotonNetwork.player.NickName));
			PhotonNetwork.SerializeForTests(host, view, new object[] { true, false, 1, 0, 9L, "0", (int)MapDataLocation.OfficialMaps, (int)GameState.Running, 12f, map.teams.Count }
				.Concat(map.teams.Select(t => (object)0)).Concat(new object[] { 1, 0 }).ToArray());
			// The new client's game manager starts and asks to join late.
			EngineLoop.Step();
			Assert.Contains(PhotonNetwork.SentForTests, s => s.method == "LateJoinRequest" && s.target == PhotonTargets.MasterClient);

			// Her answer: she puts the new player in the first team and syncs her match to it: the weather, the players, the
			// network ids of the map's entities; after the pause, the response; after the sync, the squad pick.
			players[1].team = 0;
			players[1].status = PlayerStatus.LateJoining;
			players[1].levelLoaded = true;
			int id = view.viewID;
			PhotonNetwork.RpcForTests(host, view, "UpdateClientWeather", 0);
			SendPlayers(host, view, players);
			PhotonNetwork.RpcForTests(host, view, "SetSceneEntityNetworkIDs", Utilities.Serialize(Enumerable.Range(id + 1, 10).ToArray()));
			PhotonNetwork.RpcForTests(host, view, "NetInitSceneEntities");
			PhotonNetwork.RpcForTests(host, view, "LateJoinResponse");
			EngineLoop.Step();
			PhotonNetwork.RpcForTests(host, view, "LateJoinSynchComplete", false);
			MatchTests.PickSquad(gui, "Ash");

			// The squad the client sent her; she spawns its one character at her spawn point, as its unit with its
			// race's unarmed attacks and push kick, then starts its round.
			byte[] squad = (byte[])PhotonNetwork.SentForTests.Last(s => s.method == "SetCharacters" && s.target == PhotonTargets.MasterClient).args[0];
			CharacterData ash = Utilities.DeSerialize<List<CharacterData>>(squad)[0];
			ash.customCharacter = false;
			Race race = AssetDB.GetInstance().balanceData.GetRaceData(ash.race);
			int unitID = id + 11;
			PhotonNetwork.RpcForTests(host, view, "InstantiateUnit_Client", unitID, spawn + Vector3.forward, Quaternion.identity, PhotonNetwork.player.ID, 0, Utilities.Serialize(ash));
			PhotonView unit = PhotonView.Find(unitID);
			int[] items = { race.meleeAttack1Ref, race.meleeAttack2Ref, race.pushKickRef };
			for (int i = 0; i < items.Length; i++) PhotonNetwork.RpcForTests(host, view, "InstantiateItem_Client", unitID + 1 + i, items[i]);
			PhotonNetwork.RpcForTests(host, unit, "NetUpdateInv", new[] { 0, unitID + 1, unitID + 2, 0, unitID + 3, unitID + 1, unitID + 2, unitID + 3 });
			ash.CalculateCurrentProperties();
			PhotonNetwork.RpcForTests(host, unit, "SynchCharData", Utilities.Serialize(new StatusNetUpdate(ash.GetCurrentProperties(), ash.status)));
			PhotonNetwork.RpcForTests(host, unit, "InitPlayerUnit", PhotonNetwork.player.ID, 0, Utilities.Serialize(ash));
			PhotonNetwork.RpcForTests(host, view, "RoundStart");
			PhotonNetwork.RpcForTests(host, view, "LateJoinComplete");
			EngineLoop.Run(30);
		});

		Assert.DoesNotMatch("Error|Exception", errors);
		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		Assert.Equal(("Quarry", GameState.Running, false), (match.GetCurrentMapData().name, match.currentState, GameManager.lateJoining));
		UnitController mine = match.FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Ash", mine.charInfo.name);
		Assert.InRange(Vector3.Distance(mine.transform.position, UnityEngine.Object.FindObjectOfType<SpawnPoint>().transform.position), 0f, 3f);
	}

	[Fact]
	public void ALateJoinWhoseRoomEndsWhileItsMapLoadsIsBackInTheLobby()
	{
		(GUIManager gui, _, _, _, ServerListElement row) = AnnsRunningMatch();

		string errors = StartTests.ErrorsWhile(() =>
		{
			gui.lobby.SelectRoom(row);
			gui.lobby.JoinSelectedRoom();
			// Her match ends while this client loads its map.
			PhotonNetwork.EndRoomForTests("Ann's match");
			StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.lobby && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Menu", 900);
		});

		Assert.DoesNotMatch("Error|Exception", errors);
		Assert.Equal("Joining the room failed: Game does not exist", gui.popupMessageUI.genericTextMessageLabel.text);
		Assert.False(GameManager.lateJoining);
		Assert.Null(PhotonNetwork.room);
	}

	// Ann's custom map: a spawn point of the first team and nine markers for its scripts. Her sync of the map's ten
	// entities pauses after the tenth, so that her late-join response goes out before the sync's end. Her room is listed
	// in the lobby, its match running, with the server info that her game manager gives the lobby; she watches as a spectator.
	static (GUIManager, MapData, ServerConfig, PhotonPlayer, ServerListElement) AnnsRunningMatch()
	{
		MapData map = null;
		GUIManager gui = StartTests.StartGame("Tester", () => map = Content.OfficialMaps(Content.Map("Quarry", 9, GameStyleID.Custom_maps,
			new[] { Content.Place("Entities/Misc/SpawnPoint", spawn, 0) }.Concat(Enumerable.Range(0, 9).Select(i =>
				Content.Place("Entities/Misc/PositionMarker", new Vector3(20f + i, 0f, 20f), -1))).ToArray()))[0]);
		Content.Barracks(new CharacterData { name = "Ash" });
		gui.SetCurrentScreen(GUIManager.GUIScreen.lobby);
		SteamManager.NameForTests(2, "Ann");
		ServerConfig config = map.recommendedSettings;
		config.spectatorsEnabled = config.customSettings = true;
		Hashtable info = new Hashtable { { "name", "Ann's match" }, { "comment", "" }, { "state", GameState.Running }, { "hostname", "Ann" }, { "hostID", 2L },
			{ "mapName", "Quarry" }, { "mapID", 9L }, { "gameStyle", GameStyleID.Custom_maps }, { "lateJoinAllowed", true }, { "customSettings", true },
			{ "SteamLobbyID", 0L }, { "revision", SettingsHolder.currentRevision } };
		PhotonPlayer host = PhotonNetwork.HostRoomForTests("Ann's match", new RoomOptions { MaxPlayers = 4, CustomRoomPropertiesForLobby = info.Keys.Cast<string>().ToArray() }, info, "Ann", 2);
		ServerListElement row = gui.lobby.serverListPrefab.transform.parent.GetComponentsInChildren<ServerListElement>().Single(r => r != gui.lobby.serverListPrefab);
		return (gui, map, config, host, row);
	}

	// Her player list, as her game manager sends it to the others.
	static void SendPlayers(PhotonPlayer host, PhotonView view, List<PlayerInfo> players)
	{
		PhotonNetwork.RpcForTests(host, view, "ReceivePlayerListUpdate", players.Select(p => p.photonPlayer.ID).ToArray(), Utilities.StringSerializeObject(players));
	}
}
