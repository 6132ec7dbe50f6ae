// Stand-in for Photon PUN classic's PhotonView and Photon.MonoBehaviour; RPCs run in this process, those to others are recorded for tests.
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		private PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = GetComponent<PhotonView>();
				return pvCache;
			}
		}
	}
}

public class PhotonView : Photon.MonoBehaviour
{
	private int viewIdField;
	public List<Component> ObservedComponents = new List<Component>();
	public ViewSynchronization synchronization;

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			PhotonNetwork.networkingPeer.Unregister(this);
			viewIdField = value;
			if (value != 0) PhotonNetwork.networkingPeer.Register(this);
		}
	}

	/// <summary>
	/// Computed from the view id on each read, so the owner is always the player whose id block
	/// holds the view; PUN classic stores ownerId in a field that TransferOwnership can change.
	/// </summary>
	private int ownerId { get { return viewIdField / PhotonNetwork.MAX_VIEW_IDS; } }

	public bool isMine
	{
		get
		{
			if (ownerId == PhotonNetwork.player.ID) return true;
			bool ownerActive = ownerId != 0 && PhotonPlayer.Find(ownerId) != null;
			return !ownerActive && PhotonNetwork.isMasterClient;
		}
	}

	private void Awake()
	{
		if (viewIdField != 0) PhotonNetwork.networkingPeer.Register(this);
	}

	public void OnDestroy()
	{
		PhotonNetwork.networkingPeer.Unregister(this);
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == null) { Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did not send \"" + methodName + "\" call."); return; }
		PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}

	public static PhotonView Find(int viewID) { return PhotonNetwork.networkingPeer.GetPhotonView(viewID); }

	public override string ToString()
	{
		return string.Format("View ({2}){0} on {1}", viewIdField, gameObject != null ? gameObject.name : "GO==null", ownerId);
	}
}
