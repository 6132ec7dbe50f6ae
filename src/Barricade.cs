/*
 * Runs a destructible barricade whose hit points decide which mesh tiers show, which damage
 * effects play and whether it blocks navigation. Awake and InitEntity take fresh clones of the
 * properties, so each reset starts again from originalProperties. Damage and healing change
 * currentProperties.currentHP and reach all clients through Photon RPCs: Die, PlayFX and
 * UpdateBarricadeMeshes. StreamSerializeSubclass streams the HP value itself. Death swaps the
 * model for physics gibs and turns off the obstacle, the links and the main collider. Save, load
 * and map serialization carry HP, the custom-properties flag, the properties and the team.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UnityEngine.AI.NavMeshObstacle))]
public class Barricade : DestructibleEntity
{
    /// <summary>
    /// When true, DeserializeEntity takes the properties stored with the map in place of the
    /// prefab's own values.
    /// </summary>
    public bool customProperties;
    public BarricadeProperties currentProperties;
    /// <summary>
    /// Snapshot that InitEntity copies back into currentProperties; it is kept as a separate clone
    /// so runtime damage never changes it.
    /// </summary>
    internal BarricadeProperties originalProperties;
    public SurfaceType surfaceType;
    [Tooltip("Mesh objects that will be copied as gibs. They each must have a rigidbody and collider")]
    public GameObject[] gibMeshes;

    public float minPushForce = 5000;

    /// <summary>
    /// The four groups are cumulative: each stays active while the HP fraction is above its lower
    /// bound, so all four show at full HP and groups drop out as HP falls.
    /// </summary>
    public GameObject[] Meshes_0_to_25_HP;
    public GameObject[] Meshes_25_to_50_HP;
    public GameObject[] Meshes_50_to_75_HP;
    public GameObject[] Meshes_75_to_100_HP;
    /// <summary>
    /// Gib copies spawned by Die and destroyed again in CleanUpEntity.
    /// </summary>
    private List<GameObject> activeGibs = new List<GameObject>();

    [AssetRef(AssetRefType.SpecialFX)]
    public int deathFxID;
    [AssetRef(AssetRefType.SpecialFX)]
    public int lessThan25HpLeftFxID;
    [AssetRef(AssetRefType.SpecialFX)]
    public int lessThan50HpLeftFxID;
    [AssetRef(AssetRefType.SpecialFX)]
    public int lessThan75HpLeftFxID;
    
    public Vector3 buildCollisionOffset;
    public Vector3 buildCollisionSize;

    public UnityEngine.AI.OffMeshLink[] links;
    

    public override void Awake()
    {
        base.Awake();
        entityType = EntityType.Barricade;
        // BarricadeProperties is a class, so without Clone both fields would be the same object
        // and damage would also change the original.
        originalProperties = (BarricadeProperties)currentProperties.Clone();
        foreach (GameObject r in gibMeshes)
        {
            // Source gibs stay kinematic so they sit still as part of the intact model until Die
            // copies them.
            r.GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    [PunRPC]
    public override void InitEntity()
    {
        base.InitEntity();
        // Each init starts from a copy of the original, so HP lost in an earlier round is
        // restored.
        currentProperties = (BarricadeProperties)originalProperties.Clone();
        GameManager gm = GameManager.GetInstance();
        UnityEngine.AI.NavMeshObstacle navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
        if(navObstacle != null)
        {
            // The obstacle is enabled only when a GameManager exists.
            navObstacle.enabled = gm != null;
        }
        
        foreach (UnityEngine.AI.OffMeshLink link in links)
        {
            // Links work only in a running game and only on barricades that can be destroyed; Die
            // turns them off again.
            link.activated = gm != null && !indestructible;
            link.transform.position = Utilities.RayCastGround(link.transform.position);// this is kind of a hack, just moving it down a little helps it from popping around due to floating point error
            link.endTransform.transform.position = Utilities.RayCastGround(link.endTransform.transform.position);
            link.UpdatePositions();

        }
        foreach (GameObject gib in gibMeshes)
        {
            gib.GetComponent<Rigidbody>().isKinematic = true;
        }
        // In the map editor the collider is a trigger, so it is enabled but does not block.
        GetComponent<Collider>().isTrigger = GUIManager.isEditingMap;
        GetComponent<Collider>().enabled = true;
        UpdateBarricadeMeshes(GetCurrentHP());
    }

    public void InitPreview()
    {
        UnityEngine.AI.NavMeshObstacle navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
        if(navObstacle != null)
        {
            navObstacle.enabled = false;
        }
        foreach (UnityEngine.AI.OffMeshLink link in links)
        {
            link.activated = false;
        }
        foreach (Collider childCollider in GetComponentsInChildren<Collider>())
        {
            childCollider.enabled = false;
        }
        GetComponent<Collider>().enabled = false;
        // The preview shows the full-HP mesh set with every collider, the obstacle and the links
        // off.
        currentProperties.currentHP = currentProperties.maxHP;
        UpdateBarricadeMeshes(GetCurrentHP());
        InitSynchronization();
    }
    
    public override void CleanUpEntity()
    {
        base.CleanUpEntity();
        foreach (GameObject gib in activeGibs)
        {
            GameObject.Destroy(gib);
        }
    }

    public override void LoadSavedState(EntitySaveData data)
    {        
        base.LoadSavedState(data);
        currentProperties.currentHP = data.currentHP;
		// A saved HP of 0 or less replays the death without effects, so a loaded map shows debris
		// instead of an intact mesh.
		if (data.currentHP <= 0) 
		{
            // This is called locally rather than as an RPC, with playEffects false, so no death
            // effect plays on load.
            Die(-transform.forward * 3000, false, 0, false, 1);
		} 
		else 
		{
            UpdateBarricadeMeshes(GetCurrentHP());
		}
    }
    
    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        data.currentHP = currentProperties.currentHP;
    }
    
    /// <summary>
    /// This is an RPC.
    /// </summary>
    [PunRPC]
    public void UpdateBarricadeMeshes(float currentHP)
    {
        // Example: 30 of 100 HP gives 0.3, so the 75-100 and 50-75 groups turn off and the 25-50
        // and 0-25 groups stay on. The comparisons are strict, so a fraction of exactly 0.75
        // already hides the top group.
        float percentHP = currentHP / GetMaxHP();
        foreach (GameObject r in Meshes_75_to_100_HP)
        {
            r.SetActive(percentHP > 0.75f);
        }
        foreach (GameObject r in Meshes_50_to_75_HP)
        {
            r.SetActive(percentHP > 0.50f);
        }
        foreach (GameObject r in Meshes_25_to_50_HP)
        {
            r.SetActive(percentHP > 0.25f);
        }
        foreach (GameObject r in Meshes_0_to_25_HP)
        {
            r.SetActive(percentHP > 0f);
        }
    }
    
    public override bool IsDestructible()
    {
        // Unlike the base class, a barricade counts as destructible only while it still has HP.
        return currentProperties.currentHP > 0;
    }
    
    public override float GetCurrentHP()
    {
        return currentProperties.currentHP;
    }
    
    public override float GetMaxHP()
    {
        return currentProperties.maxHP;
    }
    
    public override void Heal(float healedHP)
    {
        // The fractions before and after healing are compared so the RPC goes out only when
        // healing crosses a tier boundary upward.
        float preHeal = currentProperties.currentHP / currentProperties.maxHP;
        // HP is clamped to the range 0 to max; for example, 90 HP healed by 30 with a max of 100
        // becomes 100.
        currentProperties.currentHP = Mathf.Clamp(currentProperties.currentHP + healedHP, 0, GetMaxHP());
        float postHeal = currentProperties.currentHP / currentProperties.maxHP;
        // One RPC is enough even when several boundaries are crossed, for example from 0.2 to 0.6,
        // because UpdateBarricadeMeshes recomputes every tier from the current HP.
        if ((preHeal < 0.75f && postHeal > 0.75f) || (preHeal < 0.50f && postHeal > 0.50f) || (preHeal < 0.25f && postHeal > 0.25f))
        {
            photonView.RPC("UpdateBarricadeMeshes", PhotonTargets.All, GetCurrentHP());
        }
        
    }
    
    public override float GetResistance(GameDamageType damageType)
    {
        switch (damageType)
        {
            case GameDamageType.Mechanical:
                return currentProperties.mechanicalDR;
            case GameDamageType.Fire:
                return currentProperties.fireDR;
            case GameDamageType.Explosion:
                return currentProperties.explosionDR;
            case GameDamageType.Energy:
                return currentProperties.energyDR;
            default:
                // An unknown damage type logs an error and gives a resistance of 0.
                Debug.LogError("Invalid damage type:" + damageType);
                return 0;
        }
    }
    
    public override void ApplyShotResult(ShotResult result, DestructibleEntity shooter)
    {
        if(indestructible)
        {
            return;
        }
        // This is read before the subtraction, so hits on a barricade that is already down send no
        // second Die and report no second destruction.
        bool alreadyDestroyed = currentProperties.currentHP <= 0;
        float preHit = currentProperties.currentHP / currentProperties.maxHP;
        // result.damage is subtracted unchanged; HP can drop below zero here, and Die then sets it
        // to 0.
        currentProperties.currentHP -= result.damage;
        if (currentProperties.currentHP <= 0 && !alreadyDestroyed)
        {
            // Die runs on all clients, so each one removes the model and spawns gibs; the script
            // engine is told once, by the client that applied the hit.
            photonView.RPC("Die", PhotonTargets.All, result.pushForce, true, 0, result.Critical, (int)result.visualDamageType);
            ScriptEngine.GetInstance().OnObjectDestroyed(this, shooter);
        }
        else
        {
            float postHit = currentProperties.currentHP / currentProperties.maxHP;
            // Each boundary crossed downward plays its effect: PlayFX indices 3, 2 and 1 go with
            // 75%, 50% and 25%. A single hit from 0.8 to 0.2 sends all three, and each PlayFX also
            // refreshes the mesh tiers.
            if (preHit > 0.75f && postHit < 0.75f)
            {
                photonView.RPC("PlayFX", PhotonTargets.All, 3);
            }
            if (preHit > 0.50f && postHit < 0.50f)
            {
                photonView.RPC("PlayFX", PhotonTargets.All, 2);
            }
            if (preHit > 0.25f && postHit < 0.25f)
            {
                photonView.RPC("PlayFX", PhotonTargets.All, 1);
            }
        }
    }

    /// <summary>
    /// This is an RPC.
    /// </summary>
    [PunRPC]
    public override void Die(Vector3 force, bool playEffects, int limbMask, bool critical, int visualDamageType)
    {
        // HP is forced to 0 because Die also runs as an RPC on other clients and from
        // LoadSavedState, not only after a local hit.
        currentProperties.currentHP = 0;
        UpdateBarricadeMeshes(0f);
        SetHightlight(null);
        GameObject TemporaryObjectsRoot = GameObject.Find("TemporaryObjects");
        foreach (GameObject gib in gibMeshes)
        {
            // The gib is copied and the source is hidden, so the prefab's own gib object stays in
            // place for a later reset.
            GameObject newGib = GameObject.Instantiate(gib, gib.transform.position, gib.transform.rotation);
            activeGibs.Add(newGib);
            gib.SetActive(false);
            newGib.layer = LayerMask.NameToLayer("Item");
            newGib.transform.parent = TemporaryObjectsRoot.transform;
            newGib.GetComponent<Collider>().enabled = true;
            newGib.GetComponent<Collider>().isTrigger = false;
            // The copy gets a solid collider and becomes dynamic. A maxDepenetrationVelocity of 1
            // limits how hard overlapping gibs push apart, and the force is applied at a random
            // point inside the collider.
            newGib.GetComponent<Rigidbody>().isKinematic = false;
            newGib.GetComponent<Rigidbody>().maxDepenetrationVelocity = 1f;
            newGib.GetComponent<Rigidbody>().AddForceAtPosition(force, Utilities.GetRandomPointInsideCollider(newGib.GetComponent<Collider>()));
        }
        // With the obstacle and the links off and the main collider disabled, the debris no longer
        // blocks units.
        UnityEngine.AI.NavMeshObstacle navObstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
        if (navObstacle != null)
        {
            navObstacle.enabled = false;
        }
        foreach (UnityEngine.AI.OffMeshLink link in links)
        {
            link.activated = false;
        }
        GetComponent<Collider>().enabled = false;
        if (playEffects)
        {
            PlayFX(0);
        }
    }
    /// <summary>
    /// This is an RPC.
    /// </summary>
    [PunRPC]
    public void PlayFX(int index)
    {
        // Index 0 is death, 1 is below 25%, 2 is below 50% and 3 is below 75%. An ID equal to
        // AssetDB.ASSET_ID_NONE skips the effect, and any other index plays nothing.
        switch (index)
        {
            case 0:
                if (deathFxID != AssetDB.ASSET_ID_NONE)
                {
                    AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(deathFxID, transform.position, transform.rotation);
                }
                break;
            case 1:
                if (lessThan25HpLeftFxID != AssetDB.ASSET_ID_NONE)
                {
                    AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(lessThan25HpLeftFxID, transform.position, transform.rotation);
                }
                break;
            case 2:
                if (lessThan50HpLeftFxID != AssetDB.ASSET_ID_NONE)
                {
                    AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(lessThan50HpLeftFxID, transform.position, transform.rotation);
                }
                break;
            case 3:
                if (lessThan75HpLeftFxID != AssetDB.ASSET_ID_NONE)
                {
                    AssetDB.GetInstance().GetPooledInstance<SpecialEffectSequence>(lessThan75HpLeftFxID, transform.position, transform.rotation);
                }
                break;
        }
        // Refreshing the meshes here lets the threshold RPCs sent by ApplyShotResult also swap
        // mesh tiers on every client.
        UpdateBarricadeMeshes(GetCurrentHP());
    }
    
    public override ImpactFX GetEffectSequenceForDamageType(VisualDamageType damageType, Limb limb, HitType hitType)
    {
        return Utilities.FindImpactFXInArray(damageType, surfaceType, hitType, TerrainSurface.GetInstance().impactFX.impactEffects);
    }

    protected override void StreamSerializeSubclass(PhotonStream stream, PhotonMessageInfo info)
    {
        // Only the current HP is streamed; PhotonStream.Serialize writes the value when sending
        // and reads it into the same field when receiving.
        stream.Serialize(ref currentProperties.currentHP);
    }
    
    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);
		// The custom flag is read first because it decides whether the stored properties replace
		// the prefab's.
		if (serializedState.ContainsKey("CustomBarricadeProperties"))
		{
            customProperties = (bool)serializedState["CustomBarricadeProperties"];
		}
        if (serializedState.ContainsKey("BarricadeProperties")) 
        {
            if (customProperties)
            {
                currentProperties = (BarricadeProperties)serializedState["BarricadeProperties"];
            }
            // Whenever the key exists, the original is cloned again from whichever properties are
            // now current.
            originalProperties = (BarricadeProperties)currentProperties.Clone();
        }
        if (serializedState.ContainsKey("BarricadeTeamValue"))
        {
            // Team and originalTeam are set together, so a reset keeps the team read from the map.
            team = (int)serializedState["BarricadeTeamValue"];
            originalTeam = team;
        }
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);
        // The properties are always written, but DeserializeEntity applies them only when this
        // flag is true.
        serializedState.Add("CustomBarricadeProperties", customProperties);
        serializedState.Add("BarricadeProperties", currentProperties);

    }

}
