/*
 * Pools decal projectors and places them either statically in the world or attached to an entity's
 * limb bone. Awake makes one material per sprite under Resources/Decals, keyed by sprite name, and
 * fills decalPool with MaxStaticProjectors inactive Decal objects. A placed decal's
 * SkinnedDecalEntry moves into usedDecals, and once the pool is down to ten entries the oldest
 * used entry is recycled, so the number of entries stays fixed. The Clean methods reset entries
 * and append them back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecalManager : MonoBehaviour
{
    public Material decalMaterialPrefab;

    private Dictionary<string, Material> materialCache = new Dictionary<string, Material>();
    private List<SkinnedDecalEntry> decalPool = new List<SkinnedDecalEntry>();
    private List<SkinnedDecalEntry> usedDecals = new List<SkinnedDecalEntry>();

    /// <summary>
    /// Read only while Awake builds the pool, so changing the decal quality later does not resize
    /// it; unknown quality or missing settings fall back to 100.
    /// </summary>
    public int MaxStaticProjectors
    {
        get
        {
            if (SettingsHolder.currentSettings != null)
            {
                switch (SettingsHolder.currentSettings.decalQuality)
                {
                    case DecalQuality.Low:
                        return 100;
                    case DecalQuality.Medium:
                        return 200;
                    case DecalQuality.High:
                        return 300;
                }
            }
            return 100;
        }
    }

    /// <summary>
    /// Read on every CreateEntityDecal call, so a change in decal quality applies to the next
    /// entity decal.
    /// </summary>
    public int MaxProjectorsPerLimb
    {
        get
        {
            if(SettingsHolder.currentSettings != null)
            {
                switch (SettingsHolder.currentSettings.decalQuality)
                {
                    case DecalQuality.Low:
                        return 3;
                    case DecalQuality.Medium:
                        return 5;
                    case DecalQuality.High:
                        return 10;
                }
            }
            return 3;
        }
    }

    private static DecalManager instance;

    /// <summary>
    /// Finds and caches the scene's DecalManager on first use; Unity's null check means a destroyed
    /// instance is searched for again, and null is returned when none exists.
    /// </summary>
    public static DecalManager GetInstance()
    {
        if(instance == null)
        {
            instance = FindObjectOfType<DecalManager>();
        }
        return instance;
    }

    private void Awake()
    {
        //add all decal sprites into materials
        Sprite[] sprites = Resources.LoadAll<Sprite>("Decals");

        foreach (Sprite sprite in sprites)
        {
            Material mat = Instantiate(decalMaterialPrefab);

            mat.mainTexture = Utilities.TextureFromSprite(sprite);

            // Dictionary.Add throws if two sprites under Decals share a name.
            materialCache.Add(sprite.name, mat);
        }

        for (int i = 0; i < MaxStaticProjectors; i++) //build pool
        {
            Decal projectorInstance = CreateProjectorInstance();

            SkinnedDecalEntry skinnedDecal = new SkinnedDecalEntry(null, Limb.none, projectorInstance);

            decalPool.Add(skinnedDecal);
        }
    }

    /// <summary>
    /// Creates an inactive Decal on a new child of this manager, placed at the manager's position.
    /// </summary>
    public Decal CreateProjectorInstance()
    {
        GameObject projectorObject = new GameObject("Decal");

        Decal projectorInstance = projectorObject.AddComponent<Decal>();
        projectorInstance.TransparencyType = TransparencyType.Blend;

        projectorObject.transform.parent = transform;
        projectorObject.transform.position = transform.position;
        projectorObject.SetActive(false);

        return projectorInstance;
    }

    public void CreateEntityDecal(DestructibleEntity targetEntity, Limb targetLimb, string[] decalNames, float decalSize, int decalRandomRotationRange, Vector3 location, Vector3 bulletForwardDirection)
    {
        // The int overload of Random.Range excludes its upper bound, so any index of decalNames
        // can be picked; decalNames must not be empty.
        string decalName = decalNames[Random.Range(0, decalNames.Length)];
        Material decalTemplateMaterial;

        // A name with no cached material places nothing.
        if (materialCache.TryGetValue(decalName, out decalTemplateMaterial))
        {
            // Counts this entity's decals on this limb by scanning usedDecals; at the cap (for
            // example 5 on Medium) further decals on that limb are dropped rather than replacing
            // older ones.
            int decalsOnLimb = 0;
            for (int i = 0; i < usedDecals.Count; i++)
            {
                if (usedDecals[i].entity == targetEntity && usedDecals[i].limb == targetLimb) decalsOnLimb++;
            }

            if (decalsOnLimb < MaxProjectorsPerLimb)
            {
                SkinnedDecalEntry skinnedDecal = GetPooledDecalInstance();

                skinnedDecal.entity = targetEntity;
                skinnedDecal.limb = targetLimb;

                Decal decal = skinnedDecal.decal;

                decal.AlbedoMap = (Texture2D)decalTemplateMaterial.mainTexture;
                decal.AlbedoColor = Color.white;
                decal.transform.localScale = Vector3.one * decalSize;
                decal.transform.position = location;
                decal.transform.rotation = Quaternion.LookRotation(bulletForwardDirection, Vector3.up);

                if (decalRandomRotationRange > 0)
                {
                    Quaternion randomRotation = Quaternion.Euler(0, 0, Random.Range(-decalRandomRotationRange / 2f, decalRandomRotationRange / 2f));
                    decal.transform.rotation = decal.transform.rotation * randomRotation;
                }

                // Parenting after setting the world position keeps the decal where it was placed
                // while making it follow the animated bone.
                Transform limbTransform = targetEntity.GetLimbBone(targetLimb);
                decal.transform.parent = limbTransform;

                // Entity decals use OnlyDrawOn with mask layer 1, while static decals use
                // DrawOnEverythingExcept with the same layer, so the two kinds are masked in
                // opposite ways.
                decal.MaskMethod = MaskMethod.OnlyDrawOn;
                decal.MaskLayer1 = true;

                decal.gameObject.SetActive(true);
                // Projection and material are refreshed only after the texture, transform and mask
                // are all set and the object is active.
                decal.UpdateProjection();
                decal.UpdateMaterial();

                usedDecals.Add(skinnedDecal);
            }
        }
    }

    public void CreateStaticDecal(string[] decalNames, float decalSize, int decalRandomRotationRange, Vector3 location, Vector3 bulletForwardDirection)
    {
        string decalName = decalNames[Random.Range(0, decalNames.Length)];
        Material decalTemplateMaterial;

        if (materialCache.TryGetValue(decalName, out decalTemplateMaterial))
        {
            SkinnedDecalEntry skinnedDecal = GetPooledDecalInstance();
            Decal decal = skinnedDecal.decal;

            decal.AlbedoMap = (Texture2D)decalTemplateMaterial.mainTexture;
            decal.AlbedoColor = Color.white;
            decal.transform.localScale = Vector3.one * decalSize;
            decal.transform.position = location;
            decal.transform.rotation = Quaternion.LookRotation(bulletForwardDirection, Vector3.up);

            //register to roof popping
            if (RoofPoppingManager.GetInstance() != null)
            {
                RoofPoppingManager.GetInstance().RegisterDynamicObject(decal.gameObject);
                RoofPoppingManager.GetInstance().ProcessObject(RoofPoppingManager.GetInstance().roofPoppingY, decal.gameObject);
            }

            if (decalRandomRotationRange > 0)
            {
                Quaternion randomRotation = Quaternion.Euler(0, 0, Random.Range(-decalRandomRotationRange / 2f, decalRandomRotationRange / 2f));
                decal.transform.rotation = decal.transform.rotation * randomRotation;
            }

            decal.MaskMethod = MaskMethod.DrawOnEverythingExcept;
            decal.MaskLayer1 = true;

            decal.gameObject.transform.parent = transform;
            decal.gameObject.SetActive(true);

            decal.UpdateProjection();
            decal.UpdateMaterial();

            usedDecals.Add(skinnedDecal);
        }
    }

    /// <summary>
    /// While the pool has more than ten entries the first one is taken; otherwise the oldest entry
    /// in usedDecals is reset and reused. With a pool of 100, the first 90 requests come from the
    /// pool and later ones recycle the oldest decals in order.
    /// </summary>
    private SkinnedDecalEntry GetPooledDecalInstance() //for avoiding spamming instance creations when a lot of decals are created at once
    {
        if (decalPool.Count > 10) //prematurely grab the decal instance if available
        {
            SkinnedDecalEntry projectorInstance = decalPool[0];
            decalPool.RemoveAt(0);
            return projectorInstance;
        }

        SkinnedDecalEntry reusedProjector = usedDecals[0];
        usedDecals.RemoveAt(0);

        ResetDecalInstance(reusedProjector);

        if (reusedProjector.decal == null)
        {
            Debug.LogWarning("Projector instance leak! was destroyed, creating substitute");
            reusedProjector.decal = CreateProjectorInstance();
        }

        return reusedProjector;
    }

    /// <summary>
    /// Returns the decal to an inactive child of the manager with no texture and clears its entity
    /// and limb. If the Decal was destroyed, for example together with a limb bone it was parented
    /// to, a new one is created in its place.
    /// </summary>
    private void ResetDecalInstance(SkinnedDecalEntry decalInstance)
    {
        if (decalInstance.decal == null)
        {
            decalInstance.decal = CreateProjectorInstance();
        }
        else
        {
            decalInstance.decal.AlbedoMap = null;
            decalInstance.decal.gameObject.transform.parent = transform;
            decalInstance.decal.gameObject.transform.position = transform.position;
            decalInstance.decal.gameObject.SetActive(false);

            if(RoofPoppingManager.GetInstance() != null)
            {
                RoofPoppingManager.GetInstance().UnRegisterDynamicObject(decalInstance.decal.gameObject);
            }
        }

        decalInstance.entity = null;
        decalInstance.limb = Limb.none;
    }

    /// <summary>
    /// Resets every used entry and appends it to the pool, so all decals vanish and the pool is
    /// full again.
    /// </summary>
    public void CleanAll()
    {
        while (usedDecals.Count > 0)
        {
            SkinnedDecalEntry projectorInstance = usedDecals[0];
            ResetDecalInstance(projectorInstance);

            usedDecals.RemoveAt(0);
            decalPool.Add(projectorInstance); //add to the end of pool
        }
    }

    public void CleanAllUnitDecals(Entity unit)
    {
        // The index steps back after RemoveAt so the entry that shifts into slot i is still
        // checked.
        for (int i = 0; i < usedDecals.Count; i++)
        {
            if (usedDecals[i].entity == unit)
            {
                ResetDecalInstance(usedDecals[i]);
                decalPool.Add(usedDecals[i]); //add to the end of pool
                usedDecals.RemoveAt(i);
                i--;
            }
        }
    }

    public void CleanAllLimbDecals(Entity unit, Limb limb)
    {
        for (int i = 0; i < usedDecals.Count; i++)
        {
            if (usedDecals[i].entity == unit && usedDecals[i].limb == limb)
            {
                ResetDecalInstance(usedDecals[i]);
                decalPool.Add(usedDecals[i]); //add to the end of pool
                usedDecals.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Returns null for a name with no cached material.
    /// </summary>
    public Material GetDecalMaterial(string decalName)
    {
        if (materialCache.ContainsKey(decalName))
        {
            return materialCache[decalName];
        }
        return null;
    }
}

/// <summary>
/// Ties a pooled Decal to the entity and limb it is on; a null entity with Limb.none marks an idle
/// or static entry.
/// </summary>
[System.Serializable]
public class SkinnedDecalEntry
{
    public Entity entity;
    public Limb limb;

    public Decal decal;

    public SkinnedDecalEntry(Entity entity, Limb limb, Decal decal)
    {
        this.entity = entity;
        this.limb = limb;
        this.decal = decal;
    }
}
