/*
 * Serializable data classes holding a vehicle's stats, damage reductions and seat layout.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;


[System.Serializable]
public class VehicleData
{
    public string name = "ENTER NAME";

    public float maxHP;
    public float collisionDamage;

    public float maxSpeed;
    public float acceleration;
    public float turnRate;
    /// <summary>
    /// Values saved under the old field name breakStrength still load into this field.
    /// </summary>
    [FormerlySerializedAs("breakStrength")]
    public float brakeStrength;

    public List<Seat> seats;

    public int mechanicalDR; // Damage Reduction
    public int fireDR;
    public int explosionDR;
    public int energyDR;
}

[System.Serializable]
public class Seat
{
    public string name;
    public SeatType type;
    [AssetRefAttribute(AssetRefType.Item)]
    public int itemID;
    public int itemMountPointIndex;

    /// <summary>
    /// The seat's item and passenger are set only at runtime and are not serialized.
    /// </summary>
    [NonSerialized] public Item item;
    [NonSerialized] public UnitController passenger;
}
