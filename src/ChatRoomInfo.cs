/*
 * Serializable pairing of a Steam lobby ID with a display name.
 */
using System;
using Steamworks;

[Serializable]
public class ChatRoomInfo
{
	public CSteamID lobbyID;
	public string name;
}
