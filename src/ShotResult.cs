/*
 * Carries the outcome of one shot: damage amounts and types, effect durations, the limbs hit, and
 * eight yes/no effects packed into an eight-bit BitArray at indexes 0 to 7, one per property. The
 * target entity is not serialized. PreSerialize stores its photon view id in targetId, or 0 when
 * there is no target, and PostDeserialize looks the entity up again by that id. The two must
 * therefore be called on either side of serialization for the target to survive.
 */
using UnityEngine;
using System;
using System.Collections;


[Serializable]
public class ShotResult {

    /// <summary>
    /// Starts at 1 for a new result.
    /// </summary>
    public byte shots = 1;
    public ShotResult()
    {
    }

    /// <summary>
    /// Each bool property below reads and writes its own fixed index. A ninth flag would need this
    /// array to grow past 8, since BitArray.Get throws for an index outside its length.
    /// </summary>
    private BitArray flags = new BitArray(8);
    public bool IgnoreArmor
    {
        get
        {
            return this.flags.Get(0);
        }
        set
        {
            this.flags.Set(0, value);
        }
    }
    public bool Cripple
    {
        get
        {
            return this.flags.Get(1);
        }
        set
        {
            this.flags.Set(1, value);
        }
    }
    public bool KnockOut
    {
        get
        {
            return this.flags.Get(2);
        }
        set
        {
            this.flags.Set(2, value);
        }
    }
    public bool KnockDown
    {
        get
        {
            return this.flags.Get(3);
        }
        set
        {
            this.flags.Set(3, value);
        }
    }
    public bool Critical
    {
        get
        {
            return this.flags.Get(4);
        }
        set
        {
            this.flags.Set(4, value);
        }
    }
    public bool MissedPrimary
    {
        get
        {
            return this.flags.Get(5);
        }
        set
        {
            this.flags.Set(5, value);
        }
    }
    public bool DropWeapon
    {
        get
        {
            return this.flags.Get(6);
        }
        set
        {
            this.flags.Set(6, value);
        }
    }
    public bool TrapExplosion
    {
        get
        {
            return this.flags.Get(7);
        }
        set
        {
            this.flags.Set(7, value);
        }
    }
    [NonSerialized]
    public DestructibleEntity target;
    public int targetId;
    public int weaponItemID;
    public int ammoItemID;
    public float damage;
    public GameDamageType damageType;
    public VisualDamageType visualDamageType;
    public HitType hitType;
    public float poisonDamage;
    public float radiationDamage;
    public float knockOutTime;
    public float crippleTime;
    /// <summary>
    /// Not serialized, so the push force is not carried over with the rest of the result.
    /// </summary>
    [NonSerialized]
    public Vector3 pushForce;
    [EnumFlags]
    public Limb limbMask;
    public void PostDeserialize()
    {
        this.target = (DestructibleEntity)Utilities.FindEntityById(this.targetId);
    }
    public void PreSerialize()
    {
        this.targetId = (this.target == null) ? 0 : this.target.photonView.viewID;
    }
}
