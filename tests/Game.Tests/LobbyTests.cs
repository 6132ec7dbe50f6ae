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
