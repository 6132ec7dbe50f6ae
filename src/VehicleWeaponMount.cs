/*
 * Serializable weapon mount: a name, a mount transform, two rotation transforms and a turn rate.
 */
using System;
using UnityEngine;

[Serializable]
public struct VehicleWeaponMount
{
	public string name;

	public Transform itemMountPoint;

	public Transform rotX;

	public Transform rotY;

	public float turnRate;
}
