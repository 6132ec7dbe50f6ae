// Stand-in for Photon PUN classic's PhotonNetwork and NetworkingPeer: no server; an in-process master holds this process's rooms,
// and a room's lowest player id is its master client. Test-only calls (the game never calls them) play the other clients: a room
// that another player hosts, another player joining or leaving this process's room, that player's instantiations, RPCs and view
// data; what this client sends to others is recorded for the test in SentForTests. The master's CloseConnection takes a test-played
// player out as a leave. An online Disconnect calls back on the next frame. A reset of the engine loop empties the master and
// forgets the local player's name and properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public class NetworkingPeer
{
	private readonly Dictionary<int, PhotonView> photonViewList = new Dictionary<int, PhotonView>();
	private readonly TrafficStatsGameLevel trafficStatsGameLevel = new TrafficStatsGameLevel();

	public bool TrafficStatsEnabled { get; set; }
	public TrafficStatsGameLevel TrafficStatsGameLevel { get { return trafficStatsGameLevel; } }
	public void TrafficStatsReset() { }
	// The game's PUN resets one view's delta-compression state; OnSerialize never runs here, so there is none.
	public void ResetPhotonViewsOnSerialize(int viewID) { }

	public PhotonView GetPhotonView(int viewID)
	{
		PhotonView result;
		photonViewList.TryGetValue(viewID, out result);
		if (result == null)
		{
			foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
				if (view.viewID == viewID) return view;
		}
		return result;
	}

	internal bool Contains(int viewID) { return photonViewList.ContainsKey(viewID); }

	internal void Register(PhotonView view)
	{
		PhotonView old;
		if (photonViewList.TryGetValue(view.viewID, out old) && (object)old != view && old != null && !PhotonNetwork.prefabViews.Contains(old))
			Debug.LogError(string.Format("PhotonView ID duplicate found: {0}. New: {1} old: {2}. Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'. Destroying old entry, adding new.", view.viewID, view, old));
		photonViewList[view.viewID] = view;
	}

	internal void Unregister(PhotonView view)
	{
		PhotonView old;
		if (photonViewList.TryGetValue(view.viewID, out old) && (object)old == view) photonViewList.Remove(view.viewID);
	}
}

public static class PhotonNetwork
{
	internal const int MAX_VIEW_IDS = 1000;
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	public static int sendRateOnSerialize = 10;

	private static bool isOfflineMode;
	private static bool onMaster;
	private static Room currentRoom;
	private static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
	private static readonly Dictionary<string, Room> masterRooms = new Dictionary<string, Room>();
	private static readonly List<int> manuallyAllocatedViewIds = new List<int>();
	private static readonly List<GameObject> instantiatedObjects = new List<GameObject>();
	internal static readonly List<PhotonView> prefabViews = new List<PhotonView>();
	private static int lastUsedViewSubId;
	private static bool disconnectCallbackDue;

	// Tests only: the RPCs that this client sent to other players, oldest first.
	public static readonly List<(string method, PhotonTargets target, PhotonPlayer player, object[] args)> SentForTests = new List<(string, PhotonTargets, PhotonPlayer, object[])>();

	static PhotonNetwork()
	{
		// A reset stands for a new process: the master is empty, and the local player has no name or properties yet.
		EngineLoop.Resetting += delegate { masterRooms.Clear(); SentForTests.Clear(); disconnectCallbackDue = false; localPlayer.NickName = string.Empty; localPlayer.CustomProperties.Clear(); };
		EngineLoop.FrameStarting += delegate
		{
			if (!disconnectCallbackDue) return;
			disconnectCallbackDue = false;
			SendMonoMessage("OnDisconnectedFromPhoton");
		};
	}

	public static bool offlineMode
	{
		get { return isOfflineMode; }
		set
		{
			if (value == isOfflineMode) return;
			if (value && connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
			isOfflineMode = value;
			currentRoom = null;
			localPlayer.ChangeID(-1);
			if (isOfflineMode) SendMonoMessage("OnConnectedToMaster");
		}
	}

	public static bool connected { get { return isOfflineMode || onMaster; } }
	public static bool connecting { get { return false; } }
	public static ConnectionState connectionState { get { return connected ? ConnectionState.Connected : ConnectionState.Disconnected; } }
	public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) { return Connect(); }
	public static Room room { get { return currentRoom; } }
	public static PhotonPlayer player { get { return localPlayer; } }
	public static bool isMasterClient { get { return masterClient == localPlayer; } }
	public static bool isNonMasterClientInRoom { get { return !isMasterClient && currentRoom != null; } }
	// As in PUN classic, the player with the lowest id is the master client.
	public static PhotonPlayer masterClient { get { return isOfflineMode ? localPlayer : currentRoom == null ? null : currentRoom.players.Min(); } }
	internal static double time { get { return Time.time; } }

	public static int GetPing() { return 0; }
	public static void SendOutgoingCommands() { }

	// The body of ConnectUsingSettings / ConnectToRegion: the in-process master answers at once, and as
	// with PUN's autoJoinLobby the client then enters the lobby.
	private static bool Connect()
	{
		if (isOfflineMode)
		{
			offlineMode = false;
			Debug.LogWarning("Connecting disabled the offline mode. No longer offline.");
		}
		if (connected)
		{
			Debug.LogWarning("Connect failed. Can only connect while disconnected.");
			return false;
		}
		SendMonoMessage("OnConnectedToPhoton");
		EnterMaster();
		return true;
	}

	private static void EnterMaster()
	{
		onMaster = true;
		SendMonoMessage("OnJoinedLobby");
		SendMonoMessage("OnReceivedRoomListUpdate");
	}

	// As in PUN, the room list is given only in the lobby, and a listed room carries only the custom properties that its
	// creator named for the lobby. This process leaves its own rooms when it enters the lobby, so the in-process master lists
	// those that other players are in.
	public static RoomInfo[] GetRoomList()
	{
		if (isOfflineMode || !onMaster || currentRoom != null) return new RoomInfo[0];
		List<RoomInfo> list = new List<RoomInfo>();
		foreach (Room r in masterRooms.Values) if (r.visible) list.Add(r.ForLobby());
		return list.ToArray();
	}

	private static bool Ready(string operation)
	{
		if (isOfflineMode ? currentRoom == null : onMaster && currentRoom == null) return true;
		if (isOfflineMode) Debug.LogError(operation + " failed. In offline mode you still have to leave a room to enter another.");
		else Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	public static bool CreateRoom(string roomName)
	{
		return CreateRoom(roomName, null, null);
	}

	// The lobby is the default one whatever typedLobby names: there is only the one lobby here.
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!Ready("CreateRoom")) return false;
		if (roomOptions == null) roomOptions = new RoomOptions();
		if (isOfflineMode) { EnterRoom(new Room(roomName, roomOptions), true); return true; }
		if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
		if (masterRooms.ContainsKey(roomName))
		{
			SendMonoMessage("OnPhotonCreateRoomFailed", (short)32766, "A game with the specified id already exist.");
			return true;
		}
		Room created = new Room(roomName, roomOptions);
		masterRooms[roomName] = created;
		EnterRoom(created, true);
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!Ready("JoinRoom")) return false;
		if (isOfflineMode) { EnterRoom(new Room(roomName, new RoomOptions()), false); return true; }
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
			return false;
		}
		Room r;
		if (!masterRooms.TryGetValue(roomName, out r)) SendMonoMessage("OnPhotonJoinRoomFailed", (short)32758, "Game does not exist");
		else if (!r.open) SendMonoMessage("OnPhotonJoinRoomFailed", (short)32764, "Game closed");
		else if (Full(r)) SendMonoMessage("OnPhotonJoinRoomFailed", (short)32765, "Game full");
		else EnterRoom(r, false);
		return true;
	}

	// A random open, visible room that is not full, of the expected max players when one is given (the game expects no properties).
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (!Ready("JoinRandomRoom")) return false;
		if (isOfflineMode) { EnterRoom(new Room("offline room", new RoomOptions()), false); return true; }
		Room[] matches = masterRooms.Values.Where(r => r.open && r.visible && !Full(r) && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)).ToArray();
		if (matches.Length == 0) SendMonoMessage("OnPhotonRandomJoinFailed", (short)32760, "No match found");
		else EnterRoom(matches[UnityEngine.Random.Range(0, matches.Length)], false);
		return true;
	}

	private static bool Full(Room r) { return r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers; }

	private static void EnterRoom(Room r, bool created)
	{
		currentRoom = r;
		localPlayer.ChangeID(NextID(r));
		r.players.Add(localPlayer);
		if (created) SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
	}

	public static bool LeaveRoom(bool becomeInactive = true)
	{
		if (isOfflineMode)
		{
			currentRoom = null;
			SendMonoMessage("OnLeftRoom");
			return true;
		}
		if (currentRoom == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
			return false;
		}
		LeftRoomCleanup();
		SendMonoMessage("OnLeftRoom");
		EnterMaster();
		return true;
	}

	public static void Disconnect()
	{
		if (isOfflineMode)
		{
			isOfflineMode = false;
			currentRoom = null;
			localPlayer.ChangeID(-1);
			SendMonoMessage("OnDisconnectedFromPhoton");
			return;
		}
		if (!onMaster)
		{
			Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed.");
			return;
		}
		if (currentRoom != null) LeftRoomCleanup();
		onMaster = false;
		// As in PUN, the client is disconnected at once and called back when the disconnect completes, on the next frame.
		disconnectCallbackDue = true;
	}

	// As PUN's autoCleanUpPlayerObjects: leaving an online room destroys what PhotonNetwork.Instantiate made.
	private static void LeftRoomCleanup()
	{
		// The room stays on the master while other players are in it.
		currentRoom.players.Remove(localPlayer);
		if (currentRoom.PlayerCount == 0) masterRooms.Remove(currentRoom.Name);
		currentRoom = null;
		localPlayer.ChangeID(-1);
		foreach (GameObject go in instantiatedObjects)
			if (go != null) UnityEngine.Object.Destroy(go);
		instantiatedObjects.Clear();
		manuallyAllocatedViewIds.Clear();
		lastUsedViewSubId = 0;
	}

	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return false; }
		if (!isMasterClient) { Debug.LogError("CloseConnection: Only the masterclient can kick another player."); return false; }
		// The kicked player's client, which a test plays, disconnects: it leaves the room.
		if (kickPlayer == null) return false;
		if (!kickPlayer.IsLocal) LeavePlayerForTests(kickPlayer);
		return true;
	}

	// Buffered RPCs are kept for players who join later; here a test plays those players and reads what was sent, so nothing is buffered.
	public static void RemoveRPCs(PhotonPlayer targetPlayer) { }
	public static void RemoveRPCs(PhotonView targetPhotonView) { }

	public static int AllocateViewID()
	{
		int id = AllocateViewID(localPlayer.ID);
		manuallyAllocatedViewIds.Add(id);
		return id;
	}

	private static int AllocateViewID(int ownerId)
	{
		int subId = lastUsedViewSubId;
		int offset = ownerId * MAX_VIEW_IDS;
		for (int i = 1; i < MAX_VIEW_IDS; i++)
		{
			subId = (subId + 1) % MAX_VIEW_IDS;
			if (subId == 0) continue;
			int id = subId + offset;
			if (!networkingPeer.Contains(id) && !manuallyAllocatedViewIds.Contains(id))
			{
				lastUsedViewSubId = subId;
				return id;
			}
		}
		throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of view IDs. It seems all available are in use.", ownerId));
	}

	public static void UnAllocateViewID(int viewID)
	{
		manuallyAllocatedViewIds.Remove(viewID);
		if (networkingPeer.Contains(viewID))
			Debug.LogWarning(string.Format("UnAllocateViewID() should be called after the PhotonView was destroyed (GameObject.Destroy()). ViewID: {0} still found in: {1}", viewID, networkingPeer.GetPhotonView(viewID)));
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		return Instantiate(prefabName, position, rotation, localPlayer);
	}

	private static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, PhotonPlayer owner)
	{
		if (!connected || currentRoom == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		PhotonView[] prefabPvs = prefab.GetComponentsInChildren<PhotonView>(true);
		if (prefabPvs.Length == 0)
		{
			Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
			return null;
		}
		int[] ids = new int[prefabPvs.Length];
		for (int i = 0; i < ids.Length; i++) ids[i] = AllocateViewID(owner.ID);

		// As in PUN, the prefab's views carry the new ids while it is copied, so the copy's Awake already sees them.
		prefabViews.AddRange(prefabPvs);
		for (int i = 0; i < prefabPvs.Length; i++) prefabPvs[i].viewID = ids[i];
		GameObject go;
		try { go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation); }
		finally
		{
			for (int i = 0; i < prefabPvs.Length; i++) prefabPvs[i].viewID = 0;
			foreach (PhotonView pv in prefabPvs) prefabViews.Remove(pv);
		}
		PhotonView[] pvs = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < pvs.Length && i < ids.Length; i++) pvs[i].viewID = ids[i];
		instantiatedObjects.Add(go);
		return go;
	}

	// PUN runs an RPC at once on this client when this client is among its receivers; what goes to the others, who are
	// outside this process, is recorded for the test.
	internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
	{
		if (!connected)
		{
			Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
			return;
		}
		if (currentRoom == null)
		{
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
			return;
		}
		if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name);
		bool local;
		if (targetPlayer != null) local = targetPlayer.ID == localPlayer.ID;
		else if (target == PhotonTargets.MasterClient) local = isMasterClient;
		else local = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered;
		if (targetPlayer != null ? !local : target != PhotonTargets.MasterClient || !local) SentForTests.Add((methodName, target, targetPlayer, parameters ?? new object[0]));
		if (!local) return;
		PhotonView receiver = networkingPeer.GetPhotonView(view.viewID);
		ExecuteRpc(receiver != null ? receiver : view, methodName, parameters ?? new object[0], localPlayer);
	}

	// Tests only: a room that another player hosts, listed to this client in the lobby; the room's first player, its host.
	public static PhotonPlayer HostRoomForTests(string roomName, RoomOptions options, Hashtable properties, string hostNickName, long hostSteamID)
	{
		Room r = new Room(roomName, options);
		foreach (KeyValuePair<object, object> kv in properties) r.CustomProperties[kv.Key] = kv.Value;
		masterRooms[roomName] = r;
		PhotonPlayer host = AddPlayer(r, hostNickName, hostSteamID);
		if (onMaster && currentRoom == null) SendMonoMessage("OnReceivedRoomListUpdate");
		return host;
	}

	// Tests only: the other players leave their room, which is then gone from the master.
	public static void EndRoomForTests(string roomName) { masterRooms.Remove(roomName); }

	// Tests only: another player joins the room that this client is in; null when the master refuses it (closed or full).
	public static PhotonPlayer JoinPlayerForTests(string nickName, long steamID)
	{
		if (!currentRoom.open || Full(currentRoom)) return null;
		PhotonPlayer player = AddPlayer(currentRoom, nickName, steamID);
		SendMonoMessage("OnPhotonPlayerConnected", player);
		return player;
	}

	// Tests only: another player leaves its room. As in PUN, the others get OnPhotonPlayerDisconnected, and when that player was
	// the master client, the player with the next lowest id is master and OnMasterClientSwitched goes out.
	public static void LeavePlayerForTests(PhotonPlayer player)
	{
		Room r = masterRooms.Values.FirstOrDefault(room => room.players.Any(p => ReferenceEquals(p, player)));
		if (r == null) return;
		bool wasMaster = r.players.Min().Equals(player);
		r.players.Remove(player);
		if (r.PlayerCount == 0) masterRooms.Remove(r.Name);
		if (r != currentRoom) return;
		SendMonoMessage("OnPhotonPlayerDisconnected", player);
		if (wasMaster) SendMonoMessage("OnMasterClientSwitched", masterClient);
	}

	private static PhotonPlayer AddPlayer(Room r, string nickName, long steamID)
	{
		PhotonPlayer player = new PhotonPlayer(false, NextID(r), nickName);
		player.CustomProperties["SteamID"] = steamID;
		r.players.Add(player);
		return player;
	}

	// As in PUN, a room never gives an id twice.
	private static int NextID(Room r) { return ++r.lastID; }

	// Tests only: what another player's client sends this one: its PhotonNetwork.Instantiate (also the buffered one that a
	// joining client receives), its RPCs, and its views' data, read by the view's observed components in order.
	public static GameObject InstantiateForTests(PhotonPlayer owner, string prefabName) { return Instantiate(prefabName, Vector3.zero, Quaternion.identity, owner); }

	public static void RpcForTests(PhotonPlayer sender, PhotonView view, string methodName, params object[] parameters) { ExecuteRpc(view, methodName, parameters, sender); }

	public static void SerializeForTests(PhotonPlayer sender, PhotonView view, params object[] data)
	{
		PhotonStream stream = new PhotonStream(false, data);
		foreach (Component c in view.ObservedComponents)
			c.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(c, new object[] { stream, new PhotonMessageInfo(sender, view) });
	}

	private static void ExecuteRpc(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
	{
		PhotonMessageInfo info = new PhotonMessageInfo(sender, view);
		int receivers = 0;
		foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
		{
			if (mb == null) continue;
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), false)) continue;
				object[] callArgs = MatchArguments(m.GetParameters(), args, info);
				if (callArgs == null) continue;
				receivers++;
				System.Collections.IEnumerator routine = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, callArgs, null) as System.Collections.IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			}
		}
		if (receivers == 0)
		{
			string[] types = new string[args.Length];
			for (int i = 0; i < args.Length; i++) types[i] = args[i] == null ? "null" : args[i].GetType().Name;
			Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + string.Join(", ", types));
		}
	}

	private static object[] MatchArguments(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
	{
		bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != args.Length && !withInfo)
			return ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(object[])) ? new object[] { args } : null;
		object[] callArgs = new object[ps.Length];
		for (int i = 0; i < args.Length; i++)
		{
			Type p = ps[i].ParameterType;
			object a = args[i];
			if (a == null || p.IsInstanceOfType(a)) callArgs[i] = a;
			else if (p.IsEnum && Enum.GetUnderlyingType(p) == a.GetType()) callArgs[i] = Enum.ToObject(p, a);
			else if (a.GetType().IsEnum && p == Enum.GetUnderlyingType(a.GetType())) callArgs[i] = Convert.ChangeType(a, p);
			else return null;
		}
		if (withInfo) callArgs[args.Length] = info;
		return callArgs;
	}

	internal static Hashtable MergeProperties(Hashtable target, Hashtable propertiesToSet, Hashtable expectedValues)
	{
		if (expectedValues != null)
		{
			foreach (KeyValuePair<object, object> kv in expectedValues)
				if (kv.Key is string && !Equals(target[kv.Key], kv.Value)) return null;
		}
		Hashtable changed = new Hashtable();
		foreach (KeyValuePair<object, object> kv in propertiesToSet)
		{
			if (!(kv.Key is string)) continue;
			changed[kv.Key] = kv.Value;
			if (kv.Value == null) target.Remove(kv.Key);
			else target[kv.Key] = kv.Value;
		}
		return changed;
	}

	internal static void SendMonoMessage(string methodName, params object[] parameters)
	{
		object value = parameters.Length == 0 ? null : parameters.Length == 1 ? parameters[0] : parameters;
		HashSet<GameObject> called = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
		foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
		{
			GameObject go = mb.gameObject;
			if (called.Add(go)) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
