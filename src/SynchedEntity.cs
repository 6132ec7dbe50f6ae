/*
 * Base entity that keeps a set of transforms in step over Photon. On each serialization the owner
 * writes a count and one position/rotation pair per transform. Other clients read these pairs into
 * the latestCorrect buffers, capture their current pose into the onUpdate buffers and reset the
 * fraction. Update then lerps from the captured pose to the received one. Teleport bypasses
 * smoothing by setting both buffers. DeserializeEntity records the pose that CleanUpEntity
 * restores.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SynchedEntity : Entity
{
	public Transform[] synchedTransforms = null;
	public SynchType[] synchTypes;

	internal Vector3 originalPosition;
	internal Quaternion originalRotation;

	Vector3[] latestCorrectPos;
	Vector3[] onUpdatePos;
	Quaternion[] latestCorrectRot;
	Quaternion[] onUpdateRot;

	float fraction = 0f;

	Vector3 tmpPos;
	Quaternion tmpRot;

	public override void Awake()
	{
		base.Awake();

		// Makes this component the only one Photon observes, so OnPhotonSerializeView drives the
		// sync.
		photonView.ObservedComponents = new List<Component>(new Component[] { this });
	}

	public void InitSynchronization(params Transform[] synchedTransforms)
	{
		this.synchedTransforms = synchedTransforms;
		// New SynchType entries hold the enum's default value until they are set.
		this.synchTypes = synchedTransforms == null ? null : new SynchType[synchedTransforms.Length];
		ResetBuffer();
	}

	private void ResetBuffer()
	{
		if(this.synchedTransforms != null)
		{
			// Buffers are seeded with the transforms' current world pose so smoothing starts
			// without a jump; with no transforms the old buffers stay.
			this.latestCorrectPos = new Vector3[synchedTransforms.Length];
			this.onUpdatePos = new Vector3[synchedTransforms.Length];
			this.latestCorrectRot = new Quaternion[synchedTransforms.Length];
			this.onUpdateRot = new Quaternion[synchedTransforms.Length];

			for (int i = 0; i < synchedTransforms.Length; i++)
			{
				this.latestCorrectPos[i] = synchedTransforms[i].position;
				this.onUpdatePos[i] = synchedTransforms[i].position;
				this.latestCorrectRot[i] = synchedTransforms[i].rotation;
				this.onUpdateRot[i] = synchedTransforms[i].rotation;
			}
		}
	}

	//Send all synched Transforms positions and rotations, check consistency of data
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if(this.gameObject == null || GameManager.GetInstance() == null)
			return;

		try
		{
			int count = (synchedTransforms == null) ? 0 : synchedTransforms.Length;
			// The count goes first in both directions so the reader knows how many pairs follow.
			stream.Serialize(ref count);

			if(stream.isWriting)
			{
				for(int i = 0; synchedTransforms != null && i < synchedTransforms.Length; i++)
				{
					// A missing transform still writes a pair, reusing the last tmp values, so the
					// stream keeps one pair per slot.
					if(synchedTransforms[i] != null)
					{
						tmpPos = (synchTypes[i] == SynchType.Global) ? synchedTransforms[i].position : synchedTransforms[i].localPosition;
						tmpRot = (synchTypes[i] == SynchType.Global) ? synchedTransforms[i].rotation : synchedTransforms[i].localRotation;
					}

					stream.Serialize(ref tmpPos);
					stream.Serialize(ref tmpRot);
				}
			}
			else
			{
				for(int i = 0; i < count; i++)
				{
					//Read next Before checking boundaries.
					stream.Serialize(ref tmpPos);
					stream.Serialize(ref tmpRot);

					//Check if data length has changed, reset buffer.
					if(synchedTransforms == null || synchedTransforms.Length != count)
					{
						// Buffers are resized to the received count and their start values are
						// seeded with the pair just read.
						this.latestCorrectPos = new Vector3[count];
						this.onUpdatePos = new Vector3[count];
						this.latestCorrectRot = new Quaternion[count];
						this.onUpdateRot = new Quaternion[count];

						for(int j = 0; j < count; j++)
						{
							onUpdatePos[j] = tmpPos;
							onUpdateRot[j] = tmpRot;
						}
					}

					//Update buffers
					latestCorrectPos[i] = tmpPos;
					latestCorrectRot[i] = tmpRot;

					//Get neww current transform values before snopping to the received one.	
					if(synchedTransforms != null && i < synchedTransforms.Length && synchedTransforms[i] != null)
					{
						onUpdatePos[i] = (synchTypes[i] == SynchType.Global) ? synchedTransforms[i].position : synchedTransforms[i].localPosition;
						onUpdateRot[i] = (synchTypes[i] == SynchType.Global) ? synchedTransforms[i].rotation : synchedTransforms[i].localRotation;
					}
				}

				//lag compensation
				this.fraction = 0f;
			}

			//Update additional data.
			this.StreamSerializeSubclass(stream, info);
		}
		catch (System.Exception e)
		{
			// Errors are logged and not rethrown, so one bad message does not stop later updates.
			Debug.LogException(e);
		}
	}

	public override void DeserializeEntity (Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity (serializedState, mapData, isLiveGame);
		// Pose taken right after map loading; CleanUpEntity returns to it.
		originalPosition = transform.position;
		originalRotation = transform.rotation;
	}

	public override void CleanUpEntity()
	{
		base.CleanUpEntity();

		// Velocities are cleared only on non-kinematic bodies.
		if(this.gameObject != null && this.GetComponent<Rigidbody>() != null && !this.GetComponent<Rigidbody>().isKinematic)
		{
			this.GetComponent<Rigidbody>().velocity = Vector3.zero;
			this.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}

		transform.position = originalPosition;
		transform.rotation = originalRotation;
	}

	/// <summary>
	/// Runs after the transform data in both directions, so a subclass must read and write its
	/// extra fields in the same order.
	/// </summary>
	protected virtual void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
    {

    }

	public virtual void Update()
	{
		// Only clients that do not own the view interpolate.
		if(!photonView.isMine && synchedTransforms != null)
			this.SmoothClientMovement();
	}

	//Lerping transforms between updates from network
	protected void SmoothClientMovement()
	{
		// With a send rate of 10 the fraction grows by 9 per second and reaches 1 after about 0.11
		// s; Lerp clamps at 1, so the pose then holds the last received value until the next
		// message.
		this.fraction = this.fraction + Time.deltaTime * (PhotonNetwork.sendRateOnSerialize - 1);

		for(int i = 0; synchedTransforms != null && i < synchedTransforms.Length; i++)
		{
			if(synchedTransforms[i] == null)
				continue;

			// Interpolation is skipped while the buffers and transforms differ in length.
			if(synchedTransforms.Length != onUpdatePos.Length)
				continue;

			if(synchTypes[i] == SynchType.Global)
			{
				synchedTransforms[i].position = Vector3.Lerp(onUpdatePos[i], latestCorrectPos[i], fraction);
				synchedTransforms[i].rotation = Quaternion.Lerp(onUpdateRot[i], latestCorrectRot[i], fraction);
			}
			else
			{
				synchedTransforms[i].localPosition = Vector3.Lerp(onUpdatePos[i], latestCorrectPos[i], fraction);
				synchedTransforms[i].localRotation = Quaternion.Lerp(onUpdateRot[i], latestCorrectRot[i], fraction);
			}
		}
	}

	public virtual void OnOwnerChanged()
	{
		// Reseeds the buffers from the current pose so interpolation after an ownership change
		// does not start from stale values.
		ResetBuffer();
	}

	[PunRPC]
	public virtual void Teleport(Vector3 targetPos, Quaternion targetRot)
	{
		if(PhotonNetwork.isMasterClient)
        {
			//On Master I set transform directly and inform all others about this via RPC.
			transform.position = targetPos;
			transform.rotation = targetRot;
			// The other clients receive this same RPC and take the client branch below.
			photonView.RPC("Teleport", PhotonTargets.Others, targetPos, targetRot);
		}
		else
		if(synchedTransforms != null && synchedTransforms.Length == 1)
		{
			//On other Clients I set transform as if it was snapped from last network message and pretend missing mesages from network. Moving back can be avoided this way.
			synchedTransforms[0].position = targetPos;
			latestCorrectPos[0] = targetPos;
			onUpdatePos[0] = targetPos;

			synchedTransforms[0].rotation = targetRot;
			latestCorrectRot[0] = targetRot;
			onUpdateRot[0] = targetRot;
		}
		else
		{
			//If no synchedTransforms found on Client, use transform independent on networkMessages.
			transform.position = targetPos;
			transform.rotation = targetRot;
		}

		// Line of sight for this view is revalidated on the next frame after any teleport.
		LOSManager.GetInstance().ForceRevalNextFrame(photonView.viewID);
	}
}
