/*
 * Timestamped position and rotation snapshot; the empty constructor yields the origin, identity
 * rotation and time zero.
 */
using System;
using UnityEngine;

[Serializable]
public class NetState
{
	public NetState()
	{
		this.sentTimestamp = 0.0;
		this.pos = Vector3.zero;
		this.rot = Quaternion.identity;
	}

	public NetState(double sentTime, Vector3 pos, Quaternion rot)
	{
		this.sentTimestamp = sentTime;
		this.pos = pos;
		this.rot = rot;
	}

	public double sentTimestamp;

	public Vector3 pos;

	public Quaternion rot;
}
