// Stand-in for Photon PUN classic's PhotonPlayer, RoomInfo, Room, RoomOptions and TypedLobby; custom properties are kept in this process,
// and a room holds its players, among them those that a test plays, and the last player id it gave.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer : IComparable<PhotonPlayer>
{
	private int actorID;
	private string nameField;
	public readonly bool IsLocal;

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		CustomProperties = new Hashtable();
		IsLocal = isLocal;
		this.actorID = actorID;
		nameField = name;
	}

	public int ID { get { return actorID; } }

	public string NickName
	{
		get { return nameField; }
		// Setting a remote player's name is silently ignored in this stub, whereas PUN logs an
		// error.
		set { if (IsLocal && value != null) nameField = value; }
	}

	public bool IsMasterClient { get { PhotonPlayer master = PhotonNetwork.masterClient; return master != null && master.ID == ID; } }

	public Hashtable CustomProperties { get; private set; }

	internal void ChangeID(int newID) { actorID = newID; }

	/// <summary>
	/// The webForward argument is ignored in this stub; in PUN it asks the server to pass the
	/// property change on to web hooks.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		Hashtable changed = PhotonNetwork.MergeProperties(CustomProperties, propertiesToSet, expectedValues);
		if (changed != null) PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, changed);
	}

	public static PhotonPlayer Find(int ID)
	{
		PhotonPlayer local = PhotonNetwork.player;
		if (PhotonNetwork.room != null) return PhotonNetwork.room.players.Find(p => p.ID == ID);
		return local.ID == ID ? local : null;
	}

	public override bool Equals(object p)
	{
		PhotonPlayer pp = p as PhotonPlayer;
		return pp != null && GetHashCode() == pp.GetHashCode();
	}

	public override int GetHashCode() { return ID; }

	public int CompareTo(PhotonPlayer other) { return other == null ? 0 : GetHashCode().CompareTo(other.GetHashCode()); }

	public override string ToString() { return string.Format("#{0:00} '{1}'{2}", ID, NickName, IsMasterClient ? "(master)" : string.Empty); }
}

public class RoomInfo
{
	protected string nameField;
	protected bool openField = true;
	protected bool visibleField = true;
	protected int maxPlayersField;
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int lastID;

	protected RoomInfo(string roomName)
	{
		nameField = roomName;
		CustomProperties = new Hashtable();
	}

	// What a client in the lobby sees of a room: its name, counts and the custom properties named for the lobby.
	internal RoomInfo ForLobby(string[] propertiesListedInLobby)
	{
		RoomInfo listed = new RoomInfo(nameField);
		listed.openField = openField;
		listed.visibleField = visibleField;
		listed.maxPlayersField = maxPlayersField;
		listed.players.AddRange(players);
		foreach (string key in propertiesListedInLobby)
			if (CustomProperties.ContainsKey(key)) listed.CustomProperties[key] = CustomProperties[key];
		return listed;
	}

	public Hashtable CustomProperties { get; private set; }
	public string Name { get { return nameField; } }
	public int PlayerCount { get { return players.Count; } }
	public int MaxPlayers { get { return maxPlayersField; } }
}

public class Room : RoomInfo
{
	private readonly string[] propertiesListedInLobby;

	internal Room(string roomName, RoomOptions options) : base(roomName)
	{
		maxPlayersField = options.MaxPlayers;
		visibleField = options.IsVisible;
		propertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
	}

	internal RoomInfo ForLobby() { return ForLobby(propertiesListedInLobby); }

	public bool open { get { return openField; } set { openField = value; } }
	public bool visible { get { return visibleField; } set { visibleField = value; } }

	/// <summary>
	/// webForward is ignored here as well, whereas PUN uses it to have the server forward the
	/// change to web hooks.
	/// </summary>
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null) return;
		Hashtable changed = PhotonNetwork.MergeProperties(CustomProperties, propertiesToSet, expectedValues);
		if (changed != null) PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
	}
}

public class RoomOptions
{
	private bool isVisibleField = true;

	// 0 means no limit.
	public byte MaxPlayers;
	public string[] CustomRoomPropertiesForLobby = new string[0];

	public bool IsVisible { get { return isVisibleField; } set { isVisibleField = value; } }
}

// A lobby by name and type; here there is only the default lobby, which a null TypedLobby also means.
public class TypedLobby
{
}
