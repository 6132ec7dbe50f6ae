/*
 * Serializable per-wheel setup that pairs a WheelCollider with its mesh.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct VehicleWheels
{
	public WheelCollider wheelCollider;

	public Transform mesh;

	[Range(-1f, 1f)]
	public float steerStrength;

	public bool driven;

	/// <summary>
	/// Data serialized under the name breaksApplied still loads into this field.
	/// </summary>
	[FormerlySerializedAs("breaksApplied")]
	public bool brakesApplied;

	public bool leftSide;
}
