/*
 * Hides scene geometry that lies above a character's height so the space they occupy can be seen
 * from above. PopRoof maps a tile to its occlusion root and collects the occlusion sets to track
 * into handledObjectSet. If the height has moved by more than 0.1, or an update is forced, it runs
 * ProcessObject on every tracked object. Hidden objects go into hiddenObjectSet: plain objects
 * switch to shadows-only rendering with their projectors off, entities are notified, and the
 * terrain is cut through a global shader height. UnPopRoof reverses all of this and clears the
 * collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RoofPoppingManager : MonoBehaviour
{

    /// <summary>
    /// Objects currently popped; IsObjectPopped and IsOcclusionGroupPopped answer from this set.
    /// </summary>
    private HashSet<GameObject> hiddenObjectSet = new HashSet<GameObject>();
    /// <summary>
    /// Objects gathered from occlusion sets by PopRoof; it only grows until UnPopRoof clears it.
    /// </summary>
    private HashSet<GameObject> handledObjectSet = new HashSet<GameObject>();
    /// <summary>
    /// Holds the shadow mode a renderer had when first popped, so popping it again does not
    /// overwrite that value with ShadowsOnly.
    /// </summary>
    private Dictionary<Renderer, ShadowCastingMode> originalShadowSettings = new Dictionary<Renderer, ShadowCastingMode>();

    private OcclusionData occlusionData;

    private static int terrainLayer;
    /// <summary>
    /// Bitmask with one bit per layer index, covering both environment layers; ShouldBeHidden tests
    /// a tile's layer against it.
    /// </summary>
    private static int tileLayerMask;

    internal float roofPoppingY;

    private static RoofPoppingManager instance;

    public static RoofPoppingManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // The static accessor returns whichever instance ran Awake last.
        instance = this;

        occlusionData = FindObjectOfType<OcclusionData>();

        terrainLayer = LayerMask.NameToLayer("MiniMap");
        tileLayerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent"));

        // 999999 is the height UnPopObject and UnPopRoof also restore, placed so that no geometry
        // counts as above the cut. Starting roofPoppingY there also means the first PopRoof call
        // always passes the 0.1 threshold.
        Shader.SetGlobalFloat("_RoofPoppingY", 999999f);
        roofPoppingY = 999999f;
    }

    void OnDestroy()
    {
        originalShadowSettings.Clear();
        originalShadowSettings = null;
    }

    public void PopRoof(GameObject startTile, float charYPos, bool forceUpdate = false)
    {
        GameObject root = OcclusionData.GetRoot(startTile);
        // Sets are gathered only while the root is not already popped.
        if (!IsObjectPopped(root))
        {
            // The terrain root tracks every set and forces an update, so the shader height follows
            // the character even when the height is unchanged.
            if (root.Equals(Terrain.activeTerrain.gameObject))
            {
                forceUpdate = true;
                foreach (OcclusionDataSet set in occlusionData.dataSets)
                {
                    handledObjectSet.UnionWith(set.dataSet);
                }
            }
            else
            {
                OcclusionDataSet set = occlusionData.GetContainingSet(root);
                if (set != null)
                {
                    handledObjectSet.UnionWith(set.dataSet);
                    // A set that is not above ground pulls every set into tracking, not just its
                    // own.
                    if (!set.aboveGround)
                    {
                        foreach (OcclusionDataSet s in occlusionData.dataSets)
                        {
                            handledObjectSet.UnionWith(s.dataSet);
                        }
                    }
                }
            }
        }

        // The weather height updates on every call, independent of the threshold below.
        Shader.SetGlobalFloat("_WeatherRoofPoppingY", charYPos);
        // Example: with roofPoppingY at 10, a character at 10.05 changes nothing, while one at
        // 10.2 reprocesses every tracked object.
        if (forceUpdate || Mathf.Abs(roofPoppingY - charYPos) > 0.1f)
        {
            roofPoppingY = charYPos;

            foreach (GameObject gameObject in handledObjectSet)
            {
                // Unity treats destroyed objects as null, so entries destroyed after being
                // gathered are skipped here.
                if (gameObject == null)
                    continue;

                ProcessObject(charYPos, gameObject);
            }
        }
    }

    public void ProcessObject(float charYPos, GameObject gameObject)
    {
        // The terrain is re-popped every time so the shader cut follows charYPos; ShouldBeHidden
        // is not consulted for it.
        if (gameObject.Equals(Terrain.activeTerrain.gameObject))
        {
            PopObject(gameObject, charYPos);
            if (!hiddenObjectSet.Contains(gameObject))
            {
                hiddenObjectSet.Add(gameObject);
            }
        }
        else
        {
            bool shouldBeHidden = ShouldBeHidden(charYPos, gameObject);
            // Entities update hiddenObjectSet through PopEntity/UnPopEntity and are not sent to
            // PopObject.
            Entity entity = Utilities.GetCachedComponent<Entity>(gameObject);
            if (entity != null)
            {
                if (shouldBeHidden && !hiddenObjectSet.Contains(gameObject))
                {
                    PopEntity(entity);
                }
                else if (!shouldBeHidden && hiddenObjectSet.Contains(gameObject))
                {
                    UnPopEntity(entity);
                }
            }
            else
            {
                if (shouldBeHidden && !hiddenObjectSet.Contains(gameObject))
                {
                    hiddenObjectSet.Add(gameObject);
                    PopObject(gameObject, charYPos);
                }
                else if (!shouldBeHidden && hiddenObjectSet.Contains(gameObject))
                {
                    hiddenObjectSet.Remove(gameObject);
                    UnPopObject(gameObject);
                }
            }
        }
    }

    public void PopEntity(Entity entity)
    {
        hiddenObjectSet.Add(entity.gameObject);
        entity.RoofPopped();
    }

    public void UnPopEntity(Entity entity)
    {
        hiddenObjectSet.Remove(entity.gameObject);
        entity.UnPopped();
    }

    /// <summary>
    /// The terrain layer is always hidden. Environment tiles whose type is not Tile_Other hide when
    /// more than 1.1 above the character, and everything else above 2.5. Example: with the
    /// character at 10, a tile at 11.5 hides only if it is such an environment tile.
    /// </summary>
    public static bool ShouldBeHidden(float charYPos, GameObject currentTile)
    {
        if (currentTile.layer == terrainLayer)
            return true;

        TileMetadata metaData = Utilities.GetCachedComponent<TileMetadata>(currentTile);
        // Because << binds tighter than &, this tests the tile layer's bit against the mask.
        if ((1 << currentTile.layer & tileLayerMask) > 0 && metaData != null && metaData.tileType != TileType.Tile_Other)
        {
            return currentTile.transform.position.y > (charYPos + 1.1f);
        }

        return currentTile.transform.position.y > (charYPos + 2.5f);
    }

    public static bool ShouldEntityBeHidden(float charYPos, Vector3 position)
    {
        return position.y > (charYPos + 2.5f);
    }

    private void PopObject(GameObject obj, float charYPos)
    {
        if (obj.Equals(Terrain.activeTerrain.gameObject))
        {
            Shader.SetGlobalFloat("_RoofPoppingY", charYPos);
            return;
        }

        // Passing true also includes inactive children, so their modes are captured and restored
        // too.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (!originalShadowSettings.ContainsKey(renderer))
            {
                originalShadowSettings.Add(renderer, renderer.shadowCastingMode);
            }

            renderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }

        Projector[] projectors = obj.GetComponentsInChildren<Projector>(true);
        foreach (Projector projector in projectors)
        {
            projector.enabled = false;
        }
    }

    private void UnPopObject(GameObject obj)
    {
        if (obj.Equals(Terrain.activeTerrain.gameObject))
        {
            Shader.SetGlobalFloat("_RoofPoppingY", 999999f);
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (originalShadowSettings.ContainsKey(renderer))
            {
                renderer.shadowCastingMode = originalShadowSettings[renderer];
            }
            else
            {
                // A renderer without a recorded mode gets TwoSided instead of its earlier value.
                renderer.shadowCastingMode = ShadowCastingMode.TwoSided;
            }
        }

        Projector[] projectors = obj.GetComponentsInChildren<Projector>(true);
        foreach (Projector projector in projectors)
        {
            projector.enabled = true;
        }
    }

    public void UnPopRoof()
    {
        // The terrain's _RoofPoppingY is reset only through UnPopObject, and only when the terrain
        // is in hiddenObjectSet.
        Shader.SetGlobalFloat("_WeatherRoofPoppingY", 999999f);
        roofPoppingY = 999999f;

        foreach (var obj in hiddenObjectSet)
        {
            if (obj == null)
                continue;

            Entity entity = Utilities.GetCachedComponent<Entity>(obj);
            if (entity != null)
            {
                entity.UnPopped();
            }
            else
            {
                UnPopObject(obj);
            }
        }

        hiddenObjectSet.Clear();
        handledObjectSet.Clear();

        // The recorded modes are cleared only after the loop above has used them.
        originalShadowSettings.Clear();
    }

    public bool RegisterDynamicObject(GameObject obj)
    {
        occlusionData.RegisterDynamicObject(obj);

        // The check uses the last applied height, which is 999999 before any pop.
        return ShouldBeHidden(roofPoppingY, obj);
    }

    public void UnRegisterDynamicObject(GameObject obj)
    {
        occlusionData.UnRegisterDynamicObject(obj);
    }

    public void UpdateMovingEntity(Entity entity, Vector3 referencePos)
    {
        OcclusionDataSet set = occlusionData.UpdateMovingObject(entity.gameObject);
        // An entity is hidden only if its occlusion group is popped and the reference position is
        // more than 2.5 above the height.
        if (IsOcclusionGroupPopped(set) && ShouldEntityBeHidden(roofPoppingY, referencePos))
        {
            if (!entity.IsPopped())
            {
                PopEntity(entity);
            }
        }
        else
        {
            if (entity.IsPopped())
            {
                UnPopEntity(entity);
            }
        }
    }

    public bool IsObjectPopped(GameObject obj)
    {
        return hiddenObjectSet.Contains(obj);
    }

    private bool IsOcclusionGroupPopped(OcclusionDataSet set)
    {
        if (set == null)
            return false;

        // The group's first listed object stands for the whole group.
        return hiddenObjectSet.Contains(set.dataList[0]);
    }

    public bool IsTerrainPoppedAtPosition(Vector3 pos)
    {
        // The terrain counts as popped only while PopRoof is tracking it.
        if (!handledObjectSet.Contains(Terrain.activeTerrain.gameObject))
        {
            return false;
        }

        // Example: with roofPoppingY at 10 and ground at 13, 12.5 < 13, so this returns true.
        if (roofPoppingY + 2.5 < TerrainSurface.GetInstance().GetHeightAtLocation(pos))
        {
            return true;
        }

        return false;
    }

    public OcclusionDataSet GetContainingSet(GameObject obj)
    {
        return occlusionData.GetContainingSet(obj);
    }
}
