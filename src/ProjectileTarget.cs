/*
 * Holds one target entity with the limb mask and hit type used for its impact visuals.
 */
using System;
using UnityEngine;


[Serializable]
public class ProjectileTarget
{
    public DestructibleEntity entity;
    public Limb limbMask;
    public HitType hitType;

    public ProjectileTarget(DestructibleEntity target, Limb limbMask, HitType hitType)
    {
        this.entity = target;
        this.limbMask = limbMask;
        this.hitType = hitType;
    }
}
