using System;
using System.Collections.Generic;
using UnityEngine;

public class DestructibleEntity : VisibleEntity
{
    /// <summary>
    /// Loaded from map data; defaults to false when the key is absent.
    /// </summary>
    internal bool indestructible;

    //returns true if this entity has HP
    public virtual bool IsDestructible()
    {
        return false;
    }
    
    //returns true if this entity has more than 0 HP
    public virtual bool IsAlive()
    {
        return GetCurrentHP() > 0;
    }
    
    //You can't see dead stuff
    public override bool CanSee()
    {
        return canSee && IsAlive();
    }

    //You can't hear dead stuff
    public override bool CanHear()
    {
        return canHear && IsAlive();
    }

    //Defaults to 0
    public virtual float GetCurrentHP()
    {
        return 0;
    }

    //Defaults to 0
    public virtual float GetMaxHP()
    {
        return 0;
    }

    //Increases the current hp by the given amount
    public virtual void Heal(float healedHP)
    {

    }

    //0-1 range
    public virtual float GetDodgeChance()
    {
        return 0;
    }
    
    //The resistance (damage reduction) for a certain damage type.
    public virtual float GetResistance(GameDamageType damageType)
    {
        return 0;
    }

    //Applies the shot result to this entity
    public virtual void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
    {

    }

    //Has this entity die.
    [PunRPC]
    public virtual void Die(Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
    {

    }
    
    public virtual ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
    {
        return null;
    }

    //Returns all skinned mesh renderers in children if you do nothing to override this.
    public virtual SkinnedMeshRenderer[] GetBaseMeshesForDecal(Limb targetLimb)
    {
        return GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    //Defaults to a random surface point on given unit, source is ignored.
    public virtual Vector3 GetRandomLimbSurfacePoint(Limb targetLimb, Vector3 source)
    {
        Transform limbBone = GetLimbBone(targetLimb);
        if (limbBone != null)
        {
            Collider limbCollider = Utilities.GetCachedComponent<Collider>(limbBone.gameObject);
            if (limbCollider != null)
            {
                return Utilities.GetRandomSurfacePointOnCollider(limbCollider, source);
            }
            else
            {
                return limbBone.position;
            }
        }
        else
        {
            return transform.position;
        }
    }

    //Returns visibility source defaults to visibility source[0], or self
    public virtual Transform GetLimbBone(Limb targetLimb)
    {
        return visibility_source == null || visibility_source.Length == 0 ? transform : visibility_source[0];
    }
    
    //Returns the current attack speed for this entity and given skill, defaults to 1
    public virtual float GetAttackSpeed(Skill skill)
    {
        return 1f;
    }

    public virtual Stance GetCurrentStance()
    {
        return Stance.Stand;
    }
    
    public virtual void AddReclaimable(Item item, Vector3 pos, Quaternion rot, Limb limb)
    {
        // The item is dropped, then attached to the limb bone so it moves with this entity.
        item.DropRPC(pos, rot, false, Vector3.zero, photonView.viewID, team, false);
        item.transform.parent = GetLimbBone(limb);
        item.UpdateVisibility(isSeen, isHeard, sneaking, popped);
        item.SetSneakRPC(sneaking);
    }
    
    public override void SerializeEntity(Dictionary<string, System.Object> serializedState)
    {
        base.SerializeEntity(serializedState);
        serializedState.Add("indestructible", indestructible);
    }

    public override void DeserializeEntity(Dictionary<string, System.Object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);
        if (serializedState.ContainsKey("indestructible"))
        {
            indestructible = (bool) serializedState["indestructible"];
        }
        else
        {
            indestructible = false;
        }
    }

    public override Dialogue GetDialogue()
    {
        // Dead entities have no dialogue.
        if (IsAlive())
        {
            return base.GetDialogue();
        }
        return null;
    }
}
