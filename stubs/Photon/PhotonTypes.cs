// Stand-in for Photon PUN classic's small types (targets, RPC attribute, disconnect causes, stream, message info); a stand-in, no network.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum DisconnectCause
{
	SecurityExceptionOnConnect = 1022, ExceptionOnConnect = 1023, Exception = 1026, InternalReceiveException = 1039,
	DisconnectByClientTimeout = 1040, DisconnectByServerTimeout = 1041, DisconnectByServerUserLimit = 1042, DisconnectByServerLogic = 1043,
	AuthenticationTicketExpired = 32753, InvalidRegion = 32756, MaxCcuReached = 32757, InvalidAuthentication = 32767
}

// Nothing here writes views' data to others; a test hands another player's data in as a reading stream
// (PhotonNetwork.SerializeForTests), and a stream reads back what the Serialize calls pass.
public class PhotonStream
{
	private readonly bool write;
	private readonly List<object> writeData;
	private readonly object[] readData;
	private int currentItem;

	public PhotonStream(bool write, object[] incomingData)
	{
		this.write = write;
		if (write) writeData = new List<object>();
		else readData = incomingData ?? new object[0];
	}

	public bool isWriting { get { return write; } }
	public bool isReading { get { return !write; } }

	private void Pass<T>(ref T value)
	{
		if (write) writeData.Add(value);
		else if (readData.Length > currentItem) { value = (T)readData[currentItem]; currentItem++; }
	}

	public void SendNext(object obj) { if (write) writeData.Add(obj); }
	public object ReceiveNext() { if (write || currentItem >= readData.Length) return null; return readData[currentItem++]; }

	public void Serialize(ref bool myBool) { Pass(ref myBool); }
	public void Serialize(ref int myInt) { Pass(ref myInt); }
	public void Serialize(ref string value) { Pass(ref value); }
	public void Serialize(ref char value) { Pass(ref value); }
	public void Serialize(ref short value) { Pass(ref value); }
	public void Serialize(ref float obj) { Pass(ref obj); }
	public void Serialize(ref PhotonPlayer obj) { Pass(ref obj); }
	public void Serialize(ref Vector3 obj) { Pass(ref obj); }
	public void Serialize(ref Vector2 obj) { Pass(ref obj); }
	public void Serialize(ref Quaternion obj) { Pass(ref obj); }
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, PhotonView view)
	{
		sender = player;
		photonView = view;
	}
}

public static class Extensions
{
	// PUN's helper: true when the two positions are closer than the precision (compared as squared length).
	public static bool AlmostEquals(this Vector3 target, Vector3 second, float sqrMagnitudePrecision)
	{
		return (target - second).sqrMagnitude < sqrMagnitudePrecision;
	}
}
