/*
 * Per-player lobby and match record holding team, role, readiness, load state, scores and status,
 * plus links to the Photon player, Steam ID and units. Constructors set team and role to -1 and
 * status to InLobby. Runtime references are marked NonSerialized and left out of serialization.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

[Serializable]
public class PlayerInfo
{
	public PlayerInfo()
	{
		this.team = -1;
		this.role = -1;
		this.ready = false;
		this.levelLoaded = false;
		this.mapLoadProgress = 0;
		this.disconnected = false;
		this.kills = 0;
		this.deaths = 0;
		this.killsTotal = 0;
		this.deathsTotal = 0;
		this.score = 0;
		this.status = PlayerStatus.InLobby;
		this.steamID = CSteamID.Nil;
	}

	public PlayerInfo(PhotonPlayer player)
	{
		this.photonPlayer = player;
		this.playerID = player.ID;
		this.team = -1;
		this.role = -1;
		this.ready = false;
		this.levelLoaded = false;
		this.mapLoadProgress = 0;
		this.disconnected = false;
		this.kills = 0;
		this.deaths = 0;
		this.killsTotal = 0;
		this.deathsTotal = 0;
		this.score = 0;
		this.status = PlayerStatus.InLobby;
		if (player.CustomProperties.ContainsKey("SteamID"))
		{
			// SteamID is stored as a long and reinterpreted as ulong; without that property the
			// Steam ID stays unset.
			this.steamID = (CSteamID)((ulong)((long)player.CustomProperties["SteamID"]));
		}
	}

	/// <summary>
	/// Builds a record from an ID alone, with no Photon player and no Steam ID set.
	/// </summary>
	public PlayerInfo(int playerID)
	{
		this.photonPlayer = null;
		this.playerID = playerID;
		this.team = -1;
		this.role = -1;
		this.ready = false;
		this.levelLoaded = false;
		this.mapLoadProgress = 0;
		this.disconnected = false;
		this.kills = 0;
		this.deaths = 0;
		this.score = 0;
		this.killsTotal = 0;
		this.deathsTotal = 0;
		this.status = PlayerStatus.InLobby;
	}

	public string Name
	{
		get
		{
			// Players with a Steam ID show their Steam persona name; others get the localized
			// computer-player name.
			if (this.steamID != CSteamID.Nil)
			{
				return SteamFriends.GetFriendPersonaName(this.steamID);
			}
			return Texts.GetText("UI.Generic.ComputerPlayerName", null);
		}
	}

	[NonSerialized]
	internal PhotonPlayer photonPlayer;

	internal int playerID;

	[NonSerialized]
	public List<CharacterData> characters = new List<CharacterData>();

	internal CSteamID steamID;

	internal bool isBot;

	public int team;

	public int role;

	public bool ready;

	public bool levelLoaded;

	public int mapLoadProgress;

	public bool disconnected;

	public int kills;

	public int assists;

	public int deaths;

	public int killsTotal;

	public int deathsTotal;

	public int score;

	public float cash;

	public PlayerStatus status;

	[NonSerialized]
	public List<UnitController> units = new List<UnitController>();

	public float respawnTimer;

	[NonSerialized]
	public Coroutine lateJoinRoutine;
}
