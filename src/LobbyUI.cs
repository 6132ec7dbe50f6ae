using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// The multiplayer lobby screen. It owns the Photon connection to the chosen region, joins rooms
/// and matchmaking, and sets the player's Steam status.
/// </summary>
public class LobbyUI : AbstractUIScreen
{
	public FrameUI frameUI;

	/// <summary>
	/// Steam IDs of hosts that kicked this player during this session.
	/// </summary>
	public static List<ulong> kickedByPlayer = new List<ulong>();

	/// <summary>
	/// Map data of a running game being late-joined; the game manager takes it over when it starts.
	/// </summary>
	internal MapData lateJoinMapData;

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
}
