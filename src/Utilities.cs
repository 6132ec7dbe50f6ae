using UnityEngine.AI;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using Steamworks;


/// <summary>
/// Description : Either directly called by many scripts or as a parent class for a number of other scripts.
/// Notes : Core!
/// </summary>
[Serializable]
public class Utilities : Photon.MonoBehaviour
{
    /// <summary>
    /// Sentinel meaning "no position found", used as the failure result of the approach-point and
    /// attack-position helpers. NaN never compares equal to itself, so callers test for it with
    /// ExtensionMethods.IsInvalid, as GetReachPosition does, rather than with ==.
    /// </summary>
    public static Vector3 INVALID_POSITON = new Vector3(float.NaN, float.NaN, float.NaN);
    /// <summary>
    /// Scratch array reused by every RayCastGround call through Physics.RaycastNonAlloc. Each cast
    /// overwrites it, so the hits must be consumed before another cast, and hits past its 10000
    /// slots are not reported.
    /// </summary>
    public static RaycastHit[] rayCastHitBuffer = new RaycastHit[10000];
    /// <summary>
    /// Scratch array for Physics.OverlapBoxNonAlloc in CheckBuildCollision. Like rayCastHitBuffer,
    /// it is overwritten by each query and caps the number of colliders reported.
    /// </summary>
    public static Collider[] overlapColliderBuffer = new Collider[10000];
    public static RaycastHitSorter hitSorter = new RaycastHitSorter();

    public static System.Diagnostics.Stopwatch loadingTimer = new System.Diagnostics.Stopwatch();
    public static int loadingbatchTime = 200;  // milliseconds

    // Shadow caster functions
    private static Dictionary<Renderer, ShadowCastingMode> originalShadowSettings = new Dictionary<Renderer, ShadowCastingMode>();

    // Semaphore related
    private static Dictionary<String, float> everyXSecondsData = new Dictionary<String, float>(StringComparer.OrdinalIgnoreCase);

    //Controller Related
    private static Dictionary<int, String> actionNameDict = new Dictionary<int, String>();

    // Component cache related
    private static Dictionary<int, Dictionary<Type, UnityEngine.Object>> cachedComponents = new Dictionary<int, Dictionary<Type, UnityEngine.Object>>();

    //Avatar Caches
    internal static Dictionary<CSteamID, AvatarCacheData> cachedSmallAvatarImages = new Dictionary<CSteamID, AvatarCacheData>();
    /// <summary>
    /// Small, medium and large avatars each have their own cache keyed by Steam ID. An entry pairs
    /// the sprite with the Steam image handle it was built from, so a different handle on a later
    /// lookup marks the sprite as stale.
    /// </summary>
    internal static Dictionary<CSteamID, AvatarCacheData> cachedMediumAvatarImages = new Dictionary<CSteamID, AvatarCacheData>();
    internal static Dictionary<CSteamID, AvatarCacheData> cachedLargeAvatarImages = new Dictionary<CSteamID, AvatarCacheData>();

    /// <summary>
    /// Cache entry for one avatar size: the flipped sprite plus the integer image handle
    /// SteamFriends returned when the sprite was built. The GetCachedPlayerAvatarImage methods
    /// compare this handle with Steam's current one to decide whether to reuse the sprite or
    /// rebuild it.
    /// </summary>
    public class AvatarCacheData
    {
        public Sprite sprite;
        public int fileHandle;

        public AvatarCacheData(Sprite sprite, int fileHandle)
        {
            this.sprite = sprite;
            this.fileHandle = fileHandle;
        }

    }



    /// <summary>
    /// Reads the [Description] text on an enum member. The boxed value's runtime type gives the
    /// enum, Enum.GetName maps the value to a member name, and that member's field is searched for
    /// the attribute. Returns null when the value has no single member name (for example a
    /// combination of flags) or when that member has no Description.
    /// </summary>
    public static string GetEnumDescription<T>(T value)
    {
        Type type = value.GetType();
        String name = Enum.GetName(type, value);
        if (name != null)
        {
            FieldInfo field = type.GetField(name);
            if (field != null)
            {
                DescriptionAttribute attr =
                       Attribute.GetCustomAttribute(field,
                         typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attr != null)
                {
                    return attr.Description;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Generic form of GetEnumDescription that returns any attribute type K from the enum member
    /// matching value, looking through inherited attributes unless inherit is false. Because K is a
    /// class, default(K) is null, so an unnamed value or a missing attribute both return null.
    /// </summary>
    public static K GetEnumAttribute<T, K>(T value, bool inherit = true) where K:Attribute
    {
        Type type = value.GetType();
        String name = Enum.GetName(type, value);
        if (name != null)
        {
            FieldInfo field = type.GetField(name);
            if (field != null)
            {
                K attr = Attribute.GetCustomAttribute(field, typeof(K), inherit) as K;
                if (attr != null)
                {
                    return attr;
                }
            }

        }
        return default(K);
    }
    /// <summary>
    /// This function gets the class/struct and returns a string with the serialized class data
    /// </summary>
    public static String StringSerializeObject<T>(T input)
    {
        // Serializes with BinaryFormatter into memory, then turns the bytes into a string through
        // CompressionHelper.Compress. StringDeSerializeObject reverses exactly these steps, so
        // only strings made here can be read back. The object graph must be marked [Serializable].
        try
        {
            MemoryStream m = new MemoryStream();
            BinaryFormatter b = new BinaryFormatter();
            // Simple assembly style writes assembly names without version details, so data saved
            // by one build can still bind to types in a build whose assembly version differs.
            b.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            b.Serialize(m, input);

            String compressed = CompressionHelper.Compress(m.GetBuffer());
            return compressed;
        }
        catch (System.Exception m)
        {
            // Failures are logged and then passed on to the caller, unlike the deserializers,
            // which log and return a default value.
            Debug.LogException(m);
            throw m;
        }

    }

    /// <summary>
    /// This function gets a string and the desired input class, 
    /// and returns the class with all the serialized data
    /// </summary>
    public static T StringDeSerializeObject<T>(String input)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            // CompressionHelper.Decompress turns the string back into the raw BinaryFormatter
            // bytes written by StringSerializeObject before they are read.
            MemoryStream ms = new MemoryStream(CompressionHelper.Decompress(input));
            T obj = (T)bf.Deserialize(ms);
            return obj;
        }
        catch (System.Exception e)
        {
            // Any failure (bad input, a type that cannot be bound or a cast to the wrong T) is
            // logged and yields default(T), null for reference types. Callers cannot tell that
            // apart from a stored null.
            Debug.LogError(e);
            return default(T);
        }
    }

    /// <summary>
    ///  This function gets the class/struct and converts it to bytes Stream
    /// </summary>
    public static Byte[] Serialize<T>(T input)
    {
        // Same pipeline as StringSerializeObject with no try block, so serialization errors reach
        // the caller without being logged here.
        MemoryStream m = new MemoryStream();
        BinaryFormatter b = new BinaryFormatter();
        b.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
        b.Serialize(m, input);

        String compressed = CompressionHelper.Compress(m.GetBuffer());
        // The result is the UTF-8 encoding of the compressed string, not raw formatter bytes.
        // DeSerialize expects this exact shape.
        return Encoding.UTF8.GetBytes(compressed);
    }

    /// <summary>
    /// This function gets the desired class/ struct and the byte stream, 
    /// and returns the class with all the serialized data
    /// </summary>
    public static T DeSerialize<T>(Byte[] input)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            // Reverses Serialize: UTF-8 bytes back to the compressed string, then decompress and
            // read with BinaryFormatter. Bytes from any other source fail and return default(T).
            MemoryStream ms = new MemoryStream(CompressionHelper.Decompress((Encoding.UTF8.GetString(input))));
            T obj = (T)bf.Deserialize(ms);
            return obj;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return default(T);
        }
    }

    /// <summary>
    /// This function gets a un-disposeable class and deep clones it from memory!
    /// </summary>
    public static T LazyClone<T>(T input)
    {
        // A null input returns default(T) without touching the formatter.
        if (input == null)
        {
            return default(T);
        }

        MemoryStream m = new MemoryStream();
        BinaryFormatter b = new BinaryFormatter();
        // Deep copy by serializing and reading back. Every object in the graph must be
        // [Serializable], and references inside the graph are reproduced, so shared sub-objects
        // stay shared within the copy. This formatter keeps the default assembly style, unlike the
        // methods above.
        b.Serialize(m, input);
        m.Flush();

        // A second stream over the written buffer starts at position 0, so the read begins at the
        // first serialized byte.
        MemoryStream cloneStream = new MemoryStream(m.GetBuffer());

        T clone = (T)b.Deserialize(cloneStream);
        return clone;
    }


    // Item spawning
    /// <summary>
    /// This function instantiates a item
    /// </summary>
    public static Item LoadItem(int assetID, bool isLiveGame = false)
    {
        // Asset ID 0 means no item. In a live game the item comes from GameManager.InstantiateItem
        // with amount 1. Otherwise the generic Item prefab is instantiated locally and initialised
        // from the asset ID.
        if (assetID == 0)
        {
            Debug.LogError("Trying to load null item!");
            return null;
        }

        Item loadedITem = null;
        // The "Items" object is only looked up for its position, and created when absent.
        // GameObject.Find sees active objects only. The new item is not parented to it.
        GameObject itemsFolder = GameObject.Find("Items");

        if (itemsFolder == null)
        {
            itemsFolder = new GameObject("Items");
        }
        if (isLiveGame)
        {
            loadedITem = GameManager.GetInstance().InstantiateItem(assetID, 1);
        }
        else
        {
            GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Item");
            GameObject thisItem = (GameObject)Instantiate(prefab, itemsFolder.transform.position, Quaternion.identity);
            loadedITem = thisItem.GetComponent<Item>();
            loadedITem.InitItem(assetID);
            // Outside a live game the spawned item's PhotonView is switched off, so this local
            // copy does not join network view synchronisation.
            PhotonView photonView = thisItem.GetComponent<PhotonView>();
            if (photonView)
            {
                photonView.enabled = false;
            }
        }

        return loadedITem;
    }

    /// <summary>
    /// Same as the asset-ID overload, but takes the ID and stack size from an ItemRef. A null
    /// reference or item ID 0 logs an error and returns null.
    /// </summary>
    public static Item LoadItem(ItemRef itemRef, bool isLiveGame)
    {
        if (itemRef == null || itemRef.itemID == 0)
        {
            Debug.LogError("Trying to load null item!");
            return null;
        }

        Item loadedITem = null;
        GameObject itemsFolder = GameObject.Find("Items");

        if (itemsFolder == null)
        {
            itemsFolder = new GameObject("Items");
        }
        if (isLiveGame)
        {
            // The live path passes the amount cast to int, so a fractional amount is truncated
            // (2.7 becomes 2). The offline path below passes the amount to SetAmount unchanged.
            loadedITem = GameManager.GetInstance().InstantiateItem(itemRef.itemID, (int)itemRef.amount);
        }
        else
        {
            GameObject prefab = AssetDB.GetInstance().GetPrefab<GameObject>("Entities/Item");
            GameObject thisItem = (GameObject)Instantiate(prefab, itemsFolder.transform.position, Quaternion.identity);
            loadedITem = thisItem.GetComponent<Item>();
            loadedITem.InitItem(itemRef.itemID);
            loadedITem.SetAmount(itemRef.amount);
            PhotonView photonView = thisItem.GetComponent<PhotonView>();
            if (photonView)
            {
                photonView.enabled = false;
            }
        }

        return loadedITem;
    }

    /// <summary>
    /// Resolves a Photon view ID to the Item on the same GameObject. ID 0 is treated as "none" and
    /// returns null without a lookup.
    /// </summary>
    public static Item FindItemById(int Id)
    {
        if (Id != 0)
        {
            PhotonView photonView = PhotonView.Find(Id);
            if (photonView != null)
            {
                return photonView.gameObject.GetComponent<Item>();
            }
            else if (!GameManager.lateJoining && Application.isEditor)
            {
                // Unknown IDs are logged only in the editor and only when the local player did not
                // join late, since a late joiner can legitimately miss views.
                Debug.Log("ViewID not found " + Id);
            }
        }

        return null;
    }

    /// <summary>
    /// Entity counterpart of FindItemById with the same ID-0 and logging rules. It returns null
    /// when the view exists but carries no Entity.
    /// </summary>
    public static Entity FindEntityById(int Id)
    {
        if (Id != 0)
        {
            PhotonView photonView = PhotonView.Find(Id);
            if (photonView != null)
            {
                return photonView.gameObject.GetComponent<Entity>();
            }
            else if (!GameManager.lateJoining && Application.isEditor)
            {
                Debug.Log("ViewID not found " + Id);
            }
        }

        return null;
    }



    /// <summary>
    /// This function gets a file name and returns the MD5 checksum of its content
    /// </summary>
    public static String GetFileCheckSum(String filename)
    {
        // Returns the file's MD5 as sixteen two-digit uppercase hex pairs joined by hyphens, the
        // BitConverter.ToString format. Missing or unreadable files throw from File.OpenRead.
        using (var md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(filename))
            {
                return BitConverter.ToString(md5.ComputeHash(stream));
            }
        }
    }

    /// <summary>
    /// This function gets a vector and rotates it by a specific angle & axis!
    /// </summary>
    public static Vector3 RotateVector(Vector3 vect, float angle, Vector3 axis)
    {
        // Rotates vect by angle degrees around axis and rescales the result to the input's length.
        // A zero-length input gives a zero vector.
        float radius = vect.magnitude;
        Quaternion rot = Quaternion.AngleAxis(angle, axis);

        return (rot * vect).normalized * radius;
    }

    /// <summary>
    /// Signed angle in degrees from v1 to v2, in the range -180 to 180. The sign follows n:
    /// v1=(1,0,0), v2=(0,0,1) and n=up give a cross product of (0,-1,0), so atan2(-1, 0) gives -90.
    /// </summary>
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        return Mathf.Atan2(
           Vector3.Dot(n, Vector3.Cross(v1, v2)),
           Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Distance on the XZ plane with height ignored. For a=(3,10,0) and b=(0,0,4) the delta becomes
    /// (3,0,-4), so the result is 5.
    /// </summary>
    public static float HorizontalDistance(Vector3 a, Vector3 b)
    {
        Vector3 delta = a - b;
        delta.y = 0;
        return delta.magnitude;
    }

    /// <summary>
    /// Squared XZ distance, cheaper for comparisons. The same example gives 25.
    /// </summary>
    public static float HorizontalSqrDistance(Vector3 a, Vector3 b)
    {
        Vector3 delta = a - b;
        delta.y = 0;
        return delta.sqrMagnitude;
    }

    /// <summary>
    /// This function gets a object and sets the new layer recursively
    /// </summary>
    public static void ChangeSpecificLayerRecursively(GameObject go, int originalLayer, int newLayer)
    {
        // Walks the root and every descendant, inactive ones included, and moves only objects
        // currently on originalLayer. Other layers are left alone.
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
        {
            if (child.gameObject.layer == originalLayer)
            {
                child.gameObject.layer = newLayer;
            }
        }
    }

    /// <summary>
    /// Coroutine that rebakes the scene's NavMeshSurface. The scene must contain one. It reports
    /// progress from 0 to 100 through progressUpdate each frame until the asynchronous update
    /// finishes, then swaps the new data in.
    /// </summary>
    public static IEnumerator ScanNavmesh(Action<float> progressUpdate)
    {
        var surface = FindObjectOfType<NavMeshSurface>();
        var emptySources = new List<NavMeshBuildSource>();
        var emptyBounds = new Bounds();
        // A default Bounds sits at the origin with zero size, and Expand adds to its size, so this
        // gives bounds exactly surface.size big, centred at the origin. These bounds and the empty
        // source list only seed the new NavMeshData.
        emptyBounds.Expand(surface.size);

        NavMeshBuildSettings settings = surface.GetBuildSettings();
        // Lowering minRegionArea to 0.1 keeps smaller isolated NavMesh regions that a larger
        // threshold would discard.
        settings.minRegionArea = .1f;
        NavMeshData bakeData = NavMeshBuilder.BuildNavMeshData(settings, emptySources, emptyBounds, surface.transform.position, surface.transform.rotation);
        // NavMeshSurface.UpdateNavMesh collects the surface's own sources and bakes them into
        // bakeData asynchronously. The returned operation drives the progress loop.
        UnityEngine.AsyncOperation oper = surface.UpdateNavMesh(bakeData);

        while (!oper.isDone)
        {
            if (progressUpdate != null)
                progressUpdate(oper.progress * 100);
            yield return null;
        }
        // The old data is removed before the new data is assigned and added, so the scene never
        // holds both NavMeshes at once.
        surface.RemoveData();
        surface.navMeshData = bakeData;
        surface.AddData();
    }

    /// <summary>
    /// This function gets a object and sets the new layer recursively
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        // Sets the layer on the root and every descendant, inactive objects included.
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// This function gets a object and sets the new tag recursively
    /// </summary>
    public static void SetTagRecursively(GameObject go, string tag)
    {
        // Sets the tag on the root and every descendant, inactive objects included. The tag must
        // already be defined in the project or Unity throws.
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.tag = tag;
        }
    }

    /// <summary>
    /// This function gets an object
    /// And hides/un-hides it from the scene
    /// </summary>
    public static void SetObjectVisibility(GameObject obj, bool visible)
    {
        if (obj == null)
        {
            return;
        }

        // Toggles Renderer.enabled only. Colliders and scripts keep running, and
        // GetComponentsInChildren without an argument skips renderers on inactive objects.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            if (renderer != null)
            {
                renderer.enabled = visible;
            }
        }

    }

    public static void SetRendererVisibilityMode(GameObject obj, bool visible)
    {
        if (obj == null)
        {
            return;
        }

        // Hides a model while keeping its shadow, or undoes that. Hiding saves each renderer's
        // shadow mode in originalShadowSettings and switches it to ShadowsOnly. A renderer that
        // casts no shadow is disabled instead. Calls should alternate: a second hide saves
        // ShadowsOnly as the mode to restore.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            if (visible)
            {
                // Showing restores the saved mode and re-enables renderers whose saved mode is
                // Off, undoing the disable done when they were hidden. Saved entries are never
                // removed from the dictionary.
                if (originalShadowSettings.ContainsKey(renderer))
                {
                    //Try restore Prev
                    renderer.shadowCastingMode = originalShadowSettings[renderer];
                    if (renderer.shadowCastingMode == ShadowCastingMode.Off)
                    {
                        renderer.enabled = true;
                    }
                }
                else
                {
                    // A renderer with no saved entry is set to cast shadows normally, whatever it
                    // used before.
                    renderer.shadowCastingMode = ShadowCastingMode.On;
                }
            }
            else
            {
                //Save original setting and set a special emitter mode
                originalShadowSettings.Remove(renderer);
                // Remove then Add overwrites any earlier saved mode for this renderer without
                // throwing on a duplicate key.
                originalShadowSettings.Add(renderer, renderer.shadowCastingMode);
                if (renderer.shadowCastingMode != ShadowCastingMode.Off)
                {
                    renderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                }
                else
                {
                    renderer.enabled = false;
                }

            }
        }

    }


    /// <summary>
    /// Picks a random aim point around target. straight uses a sphere of radius spreadRange. cone
    /// treats spreadRange as an angle in degrees and scales the sphere with the distance from
    /// source, so the spread angle stays about the same at any range.
    /// </summary>
    public static Vector3 GetRandomTarget(SpreadType spreadType, float spreadRange, Vector3 target, Vector3 source)
    {
        float distance = Vector3.Distance(source, target);
        switch (spreadType)
        {
            case SpreadType.straight:
                return target + UnityEngine.Random.insideUnitSphere * spreadRange;
            case SpreadType.cone:
                // Example: spreadRange 10 and distance 20 give sin(10°) × 20 ≈ 3.47 as the sphere
                // radius.
                float size = Mathf.Sin(Mathf.Deg2Rad * spreadRange) * distance;
                return target + UnityEngine.Random.insideUnitSphere * size;

            default:
                return target;
        }
    }



    /// <summary>
    /// This function gets a float and return it as a formatted heal rate string
    /// </summary>
    public static String GetFormattedHealRate(float rawValue)
    {
        // Truncates toward zero before formatting, so 3.9 gives "3HP/s" and -0.5 gives "0HP/s".
        return ((int)rawValue) + "HP/s";
    }


    /// <summary>
    /// This function gets a time lapse and returns a every x seconds statement
    /// </summary>
    public static bool EveryXSeconds(String key, float x, bool resetCounter = false)
    {

        // Frame-based timer keyed by a case-insensitive string. A key's first call, or a call with
        // resetCounter, stores 0 and returns false. Later calls add Time.deltaTime until the total
        // reaches x. The check runs before the add, so with x=1 and 0.4s frames the totals go 0,
        // 0.4, 0.8, 1.2, and the fifth call returns true and keeps 0.2.
        if (!resetCounter && everyXSecondsData.ContainsKey(key))
        {
            float timeAccumulator = everyXSecondsData[key];
            if (timeAccumulator >= x)
            {
                // Subtracting x rather than zeroing carries the overshoot into the next period, so
                // the average rate stays at one true per x seconds.
                everyXSecondsData[key] = timeAccumulator - x;
                return true;
            }
            else
            {
                everyXSecondsData[key] = timeAccumulator + Time.deltaTime;
                return false;
            }
        }

        // Item doesn't exist or we specifically requested it to be reset - remove it.
        everyXSecondsData.Remove(key);
        // Remove then Add (re)starts the key at 0 whether or not it existed.
        everyXSecondsData.Add(key, 0);
        return false;
    }

    /// <summary>
    /// This function gets a time lapse and returns a every x unscaled seconds statement
    /// </summary>
    public static bool EveryUnscaledXSeconds(String key, float x, bool resetCounter = false)
    {

        // Same as EveryXSeconds but accumulates Time.unscaledDeltaTime, so it keeps ticking while
        // timeScale is 0. Both methods share one dictionary, so a key must not be used with both.
        if (!resetCounter && everyXSecondsData.ContainsKey(key))
        {
            float timeAccumulator = everyXSecondsData[key];
            if (timeAccumulator >= x)
            {
                everyXSecondsData[key] = timeAccumulator - x;
                return true;
            }
            else
            {
                everyXSecondsData[key] = timeAccumulator + Time.unscaledDeltaTime;
                return false;
            }
        }

        // Item doesn't exist or we specifically requested it to be reset - remove it.
        everyXSecondsData.Remove(key);
        everyXSecondsData.Add(key, 0);
        return false;
    }



    //~~~~~~~~~~~~~~~~~~~~
    // Enums   
    //~~~~~~~~~~~~~~~~~~~~

    /// <summary>
    /// This function gets a enum definition and returns an array of all possible values
    /// </summary>
    public static T[] GetEnumValues<T>()
    {
        // Returns every declared value in the order Enum.GetValues gives, sorted by underlying
        // value. Aliases with equal values appear more than once.
        return (T[])System.Enum.GetValues(typeof(T));
    }



    /// <summary>
    /// This function gets the current texture and returns a scaled one
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight, bool bilinear)
    {
        // Builds a new texture of the target size by sampling the readable source once per
        // destination pixel. Index i maps to column i % targetWidth and row i / targetWidth.
        // Mipmaps are not generated.
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
        Color[] newColors = result.GetPixels();
        float incX = (1.0f / targetWidth);
        float incY = (1.0f / targetHeight);

        for (int i = 0; i < newColors.Length; i++)
        {
            if (bilinear)
            {
                // Bilinear mode samples at normalised coordinates. With targetWidth 4 and
                // targetHeight 4, i=6 gives column 2 and row 1, so the UV is (0.5, 0.25).
                newColors[i] = source.GetPixelBilinear(incX * ((float)i % targetWidth), incY * Mathf.Floor((float)(i / targetWidth)));
            }
            else
            {
                newColors[i] = source.GetPixel((int)Math.Round(incX * ((float)i % targetWidth) * source.width), (int)Math.Round(incY * Mathf.Floor((float)(i / targetWidth)) * source.height));
            }
        }

        result.SetPixels(newColors);
        result.Apply();

        return result;
    }


    /// <summary>
    /// This function gets a comma separated list of enum indices and returns the matching enum values
    /// </summary>
    public static List<T> StringUnWrapEnumList<T>(string input)
    {
        // Parses comma-separated integers as positions in the GetEnumValues array, not as
        // underlying values. "0,2" gives the first and third declared values. Pieces that are not
        // integers are skipped. A position past the end throws IndexOutOfRangeException.
        var strSplitted = input.Split(',');
        List<T> unWrappedList = new List<T>();

        foreach (var s in strSplitted)
        {
            int enumNumber;
            bool parsable = int.TryParse(s, out enumNumber);

            if (parsable)
            {
                // GetEnumValues builds a fresh array on every piece. The index is its position in
                // value order.
                T enumValue = Utilities.GetEnumValues<T>()[enumNumber];
                unWrappedList.Add(enumValue);
            }
        }

        return unWrappedList;
    }

    /// <summary>
    /// This function gets a list of enum values and returns them as a comma separated list of numbers
    /// </summary>
    public static String StringWrapEnumList<T>(List<T> input)
    {
        // Writes each value's underlying integer, comma separated, with no trailing comma. The
        // result reads back correctly through StringUnWrapEnumList only when the enum's values run
        // 0, 1, 2 … in declaration order, because that method reads positions.
        StringBuilder bWrappedString = new StringBuilder();


        foreach (var unit in input)
        {
            // The value goes through its name and Enum.Parse to obtain an Enum that
            // Convert.ToInt32 accepts. A flags combination formats as "A, B", which Enum.Parse
            // also accepts.
            Enum myEnumVal = Enum.Parse(typeof(T), unit.ToString()) as Enum;
            int toEnumInt = Convert.ToInt32(myEnumVal);
            bWrappedString.Append(toEnumInt + ",");
        }

        // An empty list skips this, so an empty list produces an empty string.
        if (input.Count > 0)
        {
            //Remove last comma
            bWrappedString.Remove(bWrappedString.Length - 1, 1);

        }

        return bWrappedString.ToString();
    }


    /// <summary>
    /// This function transform a hexaColor into regular color
    /// </summary>
    public static Color HexToColor(string hex)
    {
        // Reads the first six characters as RRGGBB with no leading '#', and ignores anything after
        // them. Alpha is always 255. "FF8000" gives (255,128,0), which is Color (1, 0.502, 0).
        // Short or non-hex input throws.
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, (byte)(255));
    }
    /// <summary>
    /// Same parse, but any failure (null, too short, non-hex) returns defaultCol instead of
    /// throwing.
    /// </summary>
    public static Color HexToColor(string hex, Color defaultCol)
    {
        try
        {
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color32(r, g, b, (byte)(255));
        }
        catch (System.Exception)
        {
            return defaultCol;
        }

    }

    /// <summary>
    /// This function transform a color into a hexaColor string | 'FF7643'
    /// </summary>
    public static string ColorToHex(Color32 color)
    {
        try
        {

            // Alpha is dropped. (255,128,0,any) gives "FF8000", the format HexToColor reads.
            string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            return hex;
        }
        catch (System.Exception)
        {
            return String.Empty;
        }

    }



    /// <summary>
    /// This function transform a text into upper case hex ints
    /// </summary>
    public static int HexToInt(string hexnumstr)
    {
        // Parses hex digits with no "0x" prefix. "1F" gives 31, and an eight-digit value with the
        // top bit set wraps to negative: "FFFFFFFF" gives -1.
        return int.Parse(hexnumstr, System.Globalization.NumberStyles.HexNumber);
    }

    /////////////////// COMMS /////////////////

    public static int AddAsString(int a, int b)
    {
        // Joins the decimal text of a and b and parses the result: (12, 34) gives 1234. When
        // parsing fails (a negative b, or more digits than int can hold), TryParse writes 0, so 0
        // is returned.
        string total = "";
        total += a;
        total += b;
        int concatenated = a;
        int.TryParse(total, out concatenated);

        return concatenated;
    }

    public static int RemoveLastDigit(int amount)
    {
        string digits = "";
        digits = amount + digits;
        digits = digits.Substring(0, digits.Length - 1);
        int number = amount;
        // Drops the final decimal digit by trimming the text: 1234 gives 123. A single digit
        // leaves empty text, and -5 leaves "-". Both fail to parse, and TryParse then writes 0.
        int.TryParse(digits, out number);

        return number;
    }

    /// <summary>
    /// Maps top-row and keypad digit keys to 0–9 and any other key to -1. The two KeyCode ranges do
    /// not overlap, so at most one branch applies.
    /// </summary>
    public static int GetIntKeyPress(KeyCode keyCode)
    {
        int key = (int)keyCode;
        int intToReturn = -1;

        // number keys
        if (key >= (int)KeyCode.Alpha0 && key <= (int)KeyCode.Alpha9)
        {
            intToReturn = key - (int)KeyCode.Alpha0;
        }

        // keypad keys
        if (key >= (int)KeyCode.Keypad0 && key <= (int)KeyCode.Keypad9)
        {
            intToReturn = key - (int)KeyCode.Keypad0;
        }

        return intToReturn;
    }

    #region Image Conversion


    /// <summary>
    /// This function gets a image and encodes its data into a string
    /// </summary>
    public string EncodeImageToBase64(Texture2D image)
    {
        // The texture must be readable for EncodeToPNG. The PNG bytes are returned as Base64 text.
        byte[] decodedBytes = image.EncodeToPNG();
        string base64 = Convert.ToBase64String(decodedBytes);
        return base64;
    }


    /// <summary>
    /// This function gets a encoded text and turns it into a image
    /// </summary>
    public Texture2D DecodeBase64Image(string encodedData)
    {
        byte[] decodedBytes = Convert.FromBase64String(encodedData);
        // The 1×1 size is a placeholder. LoadImage resizes the texture to the decoded image's own
        // dimensions.
        Texture2D image = new Texture2D(1, 1);
        image.LoadImage(decodedBytes);
        return image;
    }

    /// <summary>
    /// This function gets seconds and turns them into a minutes:seconds time format
    /// </summary>
    public static String SecToTime(int totalSeconds)
    {
        // Minutes are not wrapped into hours: 125 gives "2:05" and 3725 gives "62:05". Seconds are
        // always two digits.
        int minutes = totalSeconds / 60;
        int seconds = totalSeconds % 60;
        String time = minutes + ":" + seconds.ToString("00");
        return time;
    }



    /// <summary>
    /// This function gets a min:sec and turns it into seconds
    /// </summary>
    public static int TimeToSec(String time)
    {
        // Only exact "OFF" or "off" map to 0. Other spellings fall through, and as a single
        // unparsable piece they also return 0.
        if (time.Equals("OFF") || time.Equals("off"))
        {
            return 0;
        }
        else
        {
            // "m:s" returns m*60+s ("2:05" gives 125) or -1 when either part is not an integer.
            // One piece is taken as a plain number of seconds ("90" gives 90). Three or more
            // pieces return 0.
            var splitted = time.Split(':');
            if (splitted.Length == 2)
            {
                int minCounter = 0, secCounter = 0;
                bool validMin = int.TryParse(splitted[0], out minCounter);
                bool validSec = int.TryParse(splitted[1], out secCounter);
                if (validMin && validSec)
                {
                    return (minCounter * 60 + secCounter);
                }
                return -1;
            }
            else if (splitted.Length == 1)
            {
                int minCounter = 0;
                int.TryParse(splitted[0], out minCounter);
                return minCounter;
            }
            else
            {
                return 0;
            }
        }
    }
    #endregion

    #region Positioning


    // Gets a position outside of a BoxCollider and returns the surface position where that point is conenected to the center of that Box
    public static Vector3 GetSurfacePointOnBox(Vector3 outsidePosition, BoxCollider box)
    {
        // Casts from outsidePosition toward the box's world centre, against this box only, and
        // returns where the ray enters it. The distance cap keeps the hit on the near side. When
        // there is no hit, such as a start point inside the box, the box's transform position
        // comes back.
        Vector3 insidePosition = box.transform.TransformPoint(box.center);
        Vector3 insideToOutside = insidePosition - outsidePosition;
        Ray ray = new Ray(outsidePosition, insideToOutside.normalized);

        RaycastHit hitInfo;
        float distance = insideToOutside.magnitude;
        // Collider.Raycast tests this one collider only, so other scene geometry cannot block the
        // result.
        bool raycastResult = box.Raycast(ray, out hitInfo, distance);
        if (raycastResult)
        {
            return hitInfo.point;
        }
        else
        {
            // Shouldn't happen
            return box.transform.position;
        }
    }

    // Gets a position outside of a BoxCollider and returns the surface position where that point is conenected to an internal point
    public static Vector3 GetSurfacePointOnBox(Vector3 insidePosition, Vector3 outsidePosition, BoxCollider box)
    {
        // Like the overload above, but aims from outsidePosition at a caller-chosen inside point.
        // Coincident points, or a ray that never meets the box, return insidePosition.
        Vector3 insideToOutside = insidePosition - outsidePosition;
        if (insideToOutside == Vector3.zero) return insidePosition;
        Ray ray = new Ray(outsidePosition, insideToOutside.normalized);
        RaycastHit hitInfo;
        float distance = insideToOutside.magnitude;
        bool raycastResult = box.Raycast(ray, out hitInfo, distance);
        if (raycastResult)
        {
            return hitInfo.point;
        }
        else
        {
            return insidePosition;
        }
    }

    /// <summary>
    /// Random point within a box, capsule or sphere collider, in world space. Other collider types
    /// return the transform position.
    /// </summary>
    public static Vector3 GetRandomPointInsideCollider(Collider collider)
    {
        if (collider is BoxCollider)
        {
            BoxCollider boxCollider = (BoxCollider)collider;
            Vector3 localPosition = new Vector3(
                                     boxCollider.center.x + UnityEngine.Random.Range(-boxCollider.size.x / 2f, boxCollider.size.x / 2f),
                                     boxCollider.center.y + UnityEngine.Random.Range(-boxCollider.size.y / 2f, boxCollider.size.y / 2f),
                                     boxCollider.center.z + UnityEngine.Random.Range(-boxCollider.size.z / 2f, boxCollider.size.z / 2f)
                                 );
            // The 0.9 factor multiplies the whole local point, centre offset included, so a box
            // with a non-zero center has its samples pulled toward the local origin rather than
            // toward its centre.
            return collider.transform.TransformPoint(localPosition * 0.9f);
        }
        else if (collider is CapsuleCollider)
        {
            CapsuleCollider capsule = (CapsuleCollider)collider;
            Vector3 capVec = new Vector3(capsule.center.x, capsule.center.y, capsule.center.z);
            // A direction value of 0, 1 or 2 means the capsule's local X, Y or Z axis, and is
            // turned into a unit vector along that axis.
            Vector3 capAxis = new Vector3(
                                capsule.direction == 0 ? 1 : 0,
                                capsule.direction == 1 ? 1 : 0,
                                capsule.direction == 2 ? 1 : 0
                            );

            // Picks a point on the axis segment between the two hemisphere centres (half height
            // minus radius each way) and adds a random offset inside a sphere of the capsule's
            // radius.
            Vector3 pointOnCap = capVec + capAxis * UnityEngine.Random.Range(-capsule.height / 2f + capsule.radius, capsule.height / 2f - capsule.radius) +
                               UnityEngine.Random.insideUnitSphere * capsule.radius;
            return collider.transform.TransformPoint(pointOnCap * 0.9f);
        }
        else if (collider is SphereCollider)
        {
            SphereCollider sphereCollider = (SphereCollider)collider;
            // Only the random offset is shrunk by 0.9 here; the sphere's centre is not scaled.
            return collider.transform.TransformPoint(sphereCollider.center + UnityEngine.Random.insideUnitSphere * sphereCollider.radius * 0.9f);
        }
        else
        {
            return collider.transform.position;
        }
    }

    public static Vector3 GetRandomSurfacePointOnCollider(Collider collider, Vector3 sourceLoc)
    {
        // Aims from sourceLoc at a random interior point and returns where that ray first enters
        // this collider. When nothing is hit, the interior point itself is returned.
        Vector3 pointToCheck = GetRandomPointInsideCollider(collider);
        Ray ray = new Ray(sourceLoc, (pointToCheck - sourceLoc).normalized);
        RaycastHit hitInfo = new RaycastHit();
        float maxDistance = Vector3.Distance(sourceLoc, pointToCheck);
        // Physics queries ignore disabled colliders, so the collider is enabled just for the
        // raycast and its previous state is restored right after.
        bool wasEnabled = collider.enabled;
        if (!wasEnabled)
        {
            collider.enabled = true;
        }
        bool raycastResult = collider.Raycast(ray, out hitInfo, maxDistance);
        if (!wasEnabled)
        {
            collider.enabled = wasEnabled;
        }
        Vector3 pos = pointToCheck;
        if (raycastResult)
        {
            pos = hitInfo.point;
        }
        return pos;
    }

    #endregion

    #region Misc Helper Funcitons
    /// <summary>
    /// Inclusive range test widened by delta on both ends. With min 0, max 10 and delta 0.1, 10.05
    /// passes and 10.2 fails.
    /// </summary>
    public static bool FloatBetween(float value, float min, float max, float delta)
    {
        if (value < (min - delta))
        {
            return false;
        }
        if (value > (max + delta))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns a new array one shorter with the element at index left out. [a,b,c,d] with index 1
    /// gives [a,c,d]. The index must lie within the array, and the source is not changed.
    /// </summary>
    public static T[] RemoveArrayElement<T>(T[] source, int index)
    {
        T[] newArray = new T[source.Length - 1];
        if (index > 0)
        {
            Array.Copy(source, 0, newArray, 0, index);
        }
        if (index < source.Length - 1)
        {
            Array.Copy(source, index + 1, newArray, index, source.Length - index - 1);
        }
        return newArray;
    }

    /// <summary>
    /// Copies source into a new array count slots longer. The extra slots hold default(T).
    /// </summary>
    public static T[] ExtendArray<T>(T[] source, int count)
    {
        T[] newArray = new T[source.Length + count];
        Array.Copy(source, 0, newArray, 0, source.Length);
        return newArray;
    }
    #endregion

    #region Color utilities


    /// <summary>
    /// Splits a Limb flags mask into its individual declared values, leaving out none. A declared
    /// value that combines several bits is returned too when it shares any bit with the mask.
    /// </summary>
    public static Limb[] GetLimbsFromMask(Limb limbMask)
    {
        List<Limb> limbs = new List<Limb>();
        Limb[] possibleLimbs = Utilities.GetEnumValues<Limb>();
        foreach (Limb possibleLimb in possibleLimbs)
        {
            if ((limbMask & possibleLimb) > 0 && possibleLimb != Limb.none)
            {
                limbs.Add(possibleLimb);
            }
        }
        return limbs.ToArray();
    }

    /// <summary>
    /// Treats each enum value as a bit position rather than a flag: it returns the first value v,
    /// in value order, whose bit 1&lt;&lt;v is set in the mask. With values 0,1,2 and mask 0b100,
    /// the result is 2. A T that is not an enum, or a mask with no matching bit, returns 0.
    /// </summary>
    public static ulong GetFirstEnumValueFromMask<T>(Int64 limbMask)
    {
        Type t = typeof(T);
        if (t.IsEnum)
        {
            foreach (var item in Enum.GetValues(t))
            {
                Enum myEnumVal = Enum.Parse(typeof(T), item.ToString()) as Enum;
                ulong toEnumInt = Convert.ToUInt64(myEnumVal);
                // Bits are tested as a signed 64-bit mask against a 32-bit shifted int.
                if ((limbMask & (1 << (int)toEnumInt)) > 0)
                {
                    return toEnumInt;
                }
            }

        }
        return 0;
    }

    /// <summary>
    /// Returns the first declared Limb, in value order, that shares a bit with the mask, skipping
    /// none. Returns none when nothing matches.
    /// </summary>
    public static Limb GetFirstLimbFromMask(Limb limbMask)
    {
        Limb[] possibleLimbs = Utilities.GetEnumValues<Limb>();
        foreach (Limb possibleLimb in possibleLimbs)
        {
            if (possibleLimb != Limb.none && (limbMask & possibleLimb) > 0)
            {
                return possibleLimb;
            }
        }
        return Limb.none;
    }

    /// <summary>
    /// Returns the first entry whose damage-type and surface-type flags each share at least one bit
    /// with the request and whose hit type matches exactly. A null array, or no match, returns
    /// null.
    /// </summary>
    public static ImpactFX FindImpactFXInArray(VisualDamageType damageType, SurfaceType surfaceType, HitType hitType, ImpactFX[] array)
    {
        if (array != null)
        {
            foreach (ImpactFX fx in array)
            {
                if ((fx.damageTypes & damageType) > 0 && (fx.surfaceTypes & surfaceType) > 0 && fx.hitType == hitType)
                {
                    return fx;
                }
            }
        }

        return null;
    }

    #endregion

    #region Vector Math

    /// <summary>
    /// Random direction within angle degrees of targetDirection's forward. z is set to tan(90° −
    /// angle) and x,y come from inside the unit circle, so the widest tilt from forward is atan(1 /
    /// z) = angle. At 45°, z is 1, so a circle point of radius 1 tilts by exactly 45°.
    /// </summary>
    public static Vector3 GetPointOnUnitSphereCap(Quaternion targetDirection, float angle)
    {
        // Get a random vector somewhere on a cap of a unit sphere   
        var angleInRadians = Mathf.Clamp(90f - angle, Mathf.Epsilon, 90f - Mathf.Epsilon) * Mathf.Deg2Rad;
        // Clamping away from exactly 0 and 90 keeps tan finite and non-zero, so angle 0 yields an
        // almost straight-ahead vector instead of an infinite z.
        var yComponent = Mathf.Tan(angleInRadians); var randomInCircle = UnityEngine.Random.insideUnitCircle;
        Vector3 vec = new Vector3(randomInCircle.x, randomInCircle.y, yComponent);
        vec.Normalize();

        return targetDirection * vec;
    }

    /// <summary>
    /// Mean of the objects' world positions. The list must be non-empty, since the sum is divided
    /// by the count.
    /// </summary>
    public static Vector3 CalculateCenter(List<GameObject> objects)
    {
        var bounds = new Vector3(0, 0, 0);

        foreach (var item in objects)
        {
            bounds += item.transform.position;
        }

        return bounds / objects.Count;
    }

    /// <summary>
    /// Same averaging for units. An empty list also divides by zero here.
    /// </summary>
    public static Vector3 CalculateCenter(List<UnitController> objects)
    {
        var bounds = new Vector3(0, 0, 0);

        foreach (var item in objects)
        {
            bounds += item.transform.position;
        }

        return bounds / objects.Count;
    }

    /// <summary>
    /// Predicts the rotation at time t3 from two samples, q1 at t1 and q2 at t2, by scaling the
    /// rotation between them. Example: identity at t=0 and 30° about Y at t=1 give 60° about Y at
    /// t3=2.
    /// </summary>
    public static Quaternion ExtrapolateQuaternion(Quaternion q1, float t1, Quaternion q2, float t2, float t3)
    {

        Quaternion q; 
        // The delta is taken in world frame (q2 * q1⁻¹), so it is multiplied back onto q1 from the
        // left.
        Quaternion deltaQ = q2 * Quaternion.Inverse(q1);
        
        // Fraction of the sample interval covered by t3: 2 for the example above, and 0.5 for a
        // time halfway between the samples.
        double deltaT = (t3 - t1) / (t2 - t1);

        float angle = 0f;
        Vector3 axis = Vector3.zero;
        deltaQ.ToAngleAxis(out angle, out axis);

        // Wrap angle around so it's consistent
        if (angle > 180)
        {
            angle -= 360f;
        }

        // The angle is wrapped to at most ±180° first, so scaling follows the shorter turn. The
        // modulo keeps the scaled angle under one full turn.
        angle = (angle * (float)deltaT) % 360f;

        // Add multiplied angle
        q = Quaternion.AngleAxis(angle, axis) * q1;


        return q;
    }
    #endregion

    #region Reflection


    /// <summary>
    /// Walks a dotted path such as "a.b().c[2]" from srcobj through public properties, public
    /// fields, parameterless methods marked "()" and integer indexes. Any missing member, null step
    /// or out-of-range list index returns null. resType ends as the declared type of the last
    /// member read; an array index step leaves it unchanged, and a list index step sets it to the
    /// list's runtime type.
    /// </summary>
    public static object GetPropertyValue(object srcobj, string propertyName, out Type resType)
    {
        resType = null;
        if (srcobj == null)
        {
            return null;
        }

        object obj = srcobj;

        foreach (string part in propertyName.Split('.'))
        {
            if (obj == null)
            {
                return null;
            }

            // The method name is the text before "(". Nothing inside the parentheses is passed, so
            // only parameterless public methods can be called. A null return stops the walk at the
            // next part.
            if (part.Contains("()"))
            {


                int usePos = part.IndexOf("(") + 1;
                string methodName = part.Substring(0, usePos - 1);
                MethodInfo methodInfo = obj.GetType().GetMethod(methodName);
                if (methodInfo == null)
                {
                    return null;
                }
                obj = methodInfo.Invoke(obj, null);
                resType = methodInfo.ReturnType;
            }
            else if (part.Contains("["))
            {
                int usePos = part.IndexOf("[") + 1;
                string propName = part.Substring(0, usePos - 1);
                // The index is the text between "[" and the final character, so parts must end
                // with "]". Non-numeric text makes int.Parse throw.
                int index = int.Parse(part.Substring(usePos, part.Length - usePos - 1));
                object property;

                PropertyInfo prop = obj.GetType().GetProperty(propName);
                if (prop == null)
                {
                    FieldInfo info = obj.GetType().GetField(propName);
                    if (info == null)
                    {
                        return null;
                    }
                    property = info.GetValue(obj);
                }
                else
                {
                    property = prop.GetValue(obj, null);
                }
                if (property == null)
                {
                    return null;
                }
                // Arrays are indexed directly, and an index outside the array throws. Other values
                // must implement IList and are bounds-checked, returning null when the index is
                // too large.
                if (property.GetType().IsArray)
                {
                    var array = property as Array;
                    obj = array.GetValue(index);
                }
                else
                {
                    var list = property as IList;
                    if (list != null && list.Count > index)
                    {
                        obj = list[index];
                        resType = property.GetType();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                // A plain part tries a public property first and falls back to a public field of
                // the same name.
                PropertyInfo prop = obj.GetType().GetProperty(part);
                if (prop == null)
                {
                    FieldInfo info = obj.GetType().GetField(part);
                    if (info == null)
                    {
                        return null;
                    }
                    obj = info.GetValue(obj);
                    resType = info.FieldType;
                }
                else
                {
                    obj = prop.GetValue(obj, null);
                    resType = prop.PropertyType;
                }
                if (obj == null)
                {
                    return null;
                }
            }
        }
        return obj;
    }

    /// <summary>
    /// Copies a RenderTexture into a new readable Texture2D. ReadPixels reads from
    /// RenderTexture.active, so the target is made active for the copy and the previous active
    /// texture is put back afterwards. The new texture is ARGB32, without mipmaps, and marked
    /// linear.
    /// </summary>
    public static Texture2D MakeRenderTextureSnapshot(RenderTexture renderTexture)
    {

        // The Render Texture in RenderTexture.active is the one
        // that will be read by ReadPixels.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = renderTexture;

        // Make a new texture and read the active Render Texture into it.
        Texture2D image = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false, true);
        // ReadPixels copies from the GPU, and Apply uploads the copied pixels back so the texture
        // can be drawn as well as read.
        image.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        image.Apply();

        // Replace the original active Render Texture.
        RenderTexture.active = currentRT;
        return image;
    }
    #endregion



    /// <summary>
    /// Compares contents without regard to order or repeat counts: each list must have the same
    /// length and contain every item of the other. [a,a,b] and [a,b,b] therefore compare equal.
    /// Each Contains is a linear scan.
    /// </summary>
    public static bool ListEquals<T>(List<T> list1, List<T> list2)
    {
        if (list1.Count != list2.Count)
        {
            return false;
        }

        foreach (var item in list1)
        {
            if (!list2.Contains(item))
            {
                return false;
            }
        }

        foreach (var item in list2)
        {
            if (!list1.Contains(item))
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Caches the text form of an action value, keyed by its integer value, so repeated lookups
    /// reuse the same string instead of formatting the value again. Entries are never removed.
    /// </summary>
    public static string GetActionName(Action action)
    {
        string actionName = string.Empty;
        if (!actionNameDict.TryGetValue((int)action, out actionName))
        {
            actionName = string.Empty + action;
            actionNameDict.Add((int)action, actionName);
        }

        return actionName;
    }

    /// <summary>
    /// Renders the camera once into a temporary RenderTexture with a 24-bit depth buffer, copies it
    /// out with MakeRenderTextureSnapshot, and releases the temporary. The camera is left with no
    /// target texture, whatever it had before.
    /// </summary>
    public static Texture2D TakeSnapshot(Camera camera, int texWidth, int texHeight, RenderTextureReadWrite mode = RenderTextureReadWrite.sRGB)
    {
        camera.targetTexture = RenderTexture.GetTemporary(texWidth, texHeight, 24, RenderTextureFormat.ARGB32, mode, 1);
        camera.Render();


        Texture2D image = MakeRenderTextureSnapshot(camera.targetTexture);

        RenderTexture.ReleaseTemporary(camera.targetTexture);
        camera.targetTexture = null;


        // Pixels that are exactly black become transparent and every other pixel becomes fully
        // opaque, so a black camera background turns into a cut-out.
        Color[] pixelsBuffer = image.GetPixels();
        for (int i = 0; i < pixelsBuffer.Length; i++)
        {
            if (pixelsBuffer[i].Equals(Color.black))
            {
                pixelsBuffer[i].a = 0;
            }
            else
            {
                pixelsBuffer[i].a = 1;
            }
        }
        image.SetPixels(pixelsBuffer);
        image.Apply();

        return image;
    }

    /// <summary>
    /// Orders vectors by x, then y, then z, giving -1, 0 or 1 so it can serve as a sort comparison.
    /// (1,2,3) against (1,2,5) returns -1.
    /// </summary>
    public static int Vector3Compare(Vector3 value1, Vector3 value2)
    {
        if (value1.x < value2.x)
            return -1;
        if (value1.x == value2.x) //x is equal compare y coordinates
        {
            if (value1.y < value2.y)
                return -1;
            if (value1.y == value2.y) //x,y is equal compare z coordinates
            {
                if (value1.z < value2.z)
                    return -1;
                if (value1.z == value2.z)
                    return 0;
                return 1; //x,y equal z is greater;
            }
            return 1; //x is equal y is greater;
        }
        return 1; // x is greater;

    }

    /// <summary>
    /// Gives every mesh and skinned renderer under go its own material instances, so later material
    /// changes affect only this object. The dictionary lives for one call: renderers that shared a
    /// material keep sharing one clone.
    /// </summary>
    public static void CloneMaterials(GameObject go)
    {
        Dictionary<Material, Material> originalMaterial2CloneMaterial = new Dictionary<Material, Material>();

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            if ((renderer is MeshRenderer) || (renderer is SkinnedMeshRenderer))
            {
                Material[] sharedMaterials = renderer.sharedMaterials;
                Material[] materials = new Material[sharedMaterials.Length];
                for (int i = 0; i < sharedMaterials.Length; i++)
                {
                    if (sharedMaterials[i] == null)
                    {
                        Debug.LogError("Missing material: " + renderer.gameObject);
                        continue;
                    }
                    Material cloneMaterial;
                    // A slot whose material was already cloned reuses that clone; otherwise a new
                    // instance is made and recorded.
                    originalMaterial2CloneMaterial.TryGetValue(sharedMaterials[i], out cloneMaterial);
                    if (cloneMaterial == null)
                    {
                        cloneMaterial = Instantiate(sharedMaterials[i]) as Material;
                        originalMaterial2CloneMaterial.Add(sharedMaterials[i], cloneMaterial);
                    }
                    materials[i] = cloneMaterial;
                }
                // Null slots were skipped above, so they stay null in the assigned array after the
                // error is logged.
                renderer.materials = materials;
            }
        }

    }


    /// <summary>
    /// Turns rotateX so that its forward moves toward targetPos by at most turnSpeed × deltaTime
    /// radians this frame, and returns the angle in degrees still left to the target. A target at
    /// rotateX's own position returns 0 without turning.
    /// </summary>
    public static float RotateTurretTowards(Vector3 targetPos, float turnSpeed, Transform rotateY, Transform rotateX)
    {
        var relativePos = targetPos - rotateX.position;
        if (!relativePos.Equals(Vector3.zero))
        {
            var newDir = Vector3.RotateTowards(rotateX.forward, relativePos, turnSpeed * Time.deltaTime, 0);
            rotateX.rotation = Quaternion.LookRotation(newDir);
            return Vector3.Angle(relativePos, newDir);
        }
        return 0;
    }

    /// <summary>
    /// Yaws transform to face dir on the horizontal plane, then tilts it so its up axis matches
    /// normal. A zero dir leaves the rotation unchanged.
    /// </summary>
    public static void RotateTowards(Transform transform, Vector3 dir, Vector3 normal)
    {
        if (dir.Equals(Vector3.zero))
        {
            return;
        }
        Vector3 rotation = Quaternion.LookRotation(dir).eulerAngles;
        rotation.z = 0;
        rotation.x = 0;
        var yRot = Quaternion.Euler(rotation);
        yRot = Quaternion.FromToRotation(Vector3.up, normal) * yRot;
        transform.rotation = yRot;
    }

    /// <summary>
    /// Random point on a circle of the given radius, made by pushing a random point from inside the
    /// unit circle out to length 1 before scaling.
    /// </summary>
    public static Vector2 RandomOnUnitCircle(float radius)
    {
        Vector2 result = UnityEngine.Random.insideUnitCircle;
        result.Normalize();
        result = result * radius;

        return result;
    }

    /// <summary>
    /// Returns obj's component of type T, caching it per object instance ID and type. GameObject
    /// itself is returned as-is. A cached entry that is null or destroyed is looked up again, so a
    /// missing component is queried on every call. Entries are only cleared by
    /// ClearCachedComponents.
    /// </summary>
    public static T GetCachedComponent<T>(GameObject obj) where T : UnityEngine.Object
    {
        if (obj == null)
        {
            return null;
        }

        // Asking for GameObject returns the object itself, so callers can treat the object and its
        // components the same way.
        if (typeof(T).Equals(typeof(GameObject)))
        {
            return obj as T;
        }

        int id = obj.GetInstanceID();
        Dictionary<Type, UnityEngine.Object> objCache;

        if (!cachedComponents.TryGetValue(id, out objCache))
        {
            objCache = new Dictionary<Type, UnityEngine.Object>();
            cachedComponents.Add(id, objCache);
        }

        Type type = typeof(T);
        UnityEngine.Object component;
        // A destroyed component compares equal to null under Unity's overloaded ==, so the lookup
        // is refreshed.
        if (!objCache.TryGetValue(type, out component) || component == null)
        {
            // Refresh if the component has been destroyed
            component = obj.GetComponent<T>();
            objCache.Remove(type);
            objCache.Add(type, component);
        }

        return component as T;
    }

    /// <summary>
    /// Drops every cached component. Instance IDs of destroyed objects otherwise stay in the
    /// dictionary.
    /// </summary>
    public static void ClearCachedComponents()
    {
        cachedComponents.Clear();
    }

    /// <summary>
    /// Convenience overload that returns only the ground position and discards the normal.
    /// </summary>
    public static Vector3 RayCastGround(Vector3 src)
    {
        Vector3 ignored;
        Vector3 ret;
        RayCastGround(src, out ret, out ignored);
        return ret;
    }

    /// <summary>
    /// Finds the ground nearest to src: casts straight down from one unit above src for six units
    /// (src y 10 covers 11 down to 5) against the environment and minimap layers. It keeps the
    /// closest hit and its normal. With no hit, pos stays src and normal stays up.
    /// </summary>
    public static void RayCastGround(Vector3 src, out Vector3 pos, out Vector3 normal)
    {
        // Raycast position on ground
        Vector3 transformedPos = src + Vector3.up;
        Ray ray = new Ray(transformedPos, -Vector3.up);
        // Hits land in the shared rayCastHitBuffer. RaycastNonAlloc returns them unsorted, so the
        // loop below finds the closest hit itself.
        int hitCount = Physics.RaycastNonAlloc(ray, rayCastHitBuffer, 6, 1 << LayerMask.NameToLayer("EnvironmentOpaque") | 1 << LayerMask.NameToLayer("EnvironmentTransparent") | 1 << LayerMask.NameToLayer("MiniMap"));
        RaycastHit hitInfo;
        float minDistance = float.MaxValue;
        pos = src;
        normal = Vector3.up;

        for (int i = 0; i < hitCount; i++)
        {
            // Minimap-layer hits are ignored where TerrainSurface reports the terrain as
            // transparent at that point, so the cast can drop through to geometry below.
            if (rayCastHitBuffer[i].collider.gameObject.layer == LayerMask.NameToLayer("MiniMap"))
            {
                if (TerrainSurface.GetInstance() != null && TerrainSurface.GetInstance().IsTransparentAt(rayCastHitBuffer[i].point))
                {
                    continue;
                }
            }

            // Squared distances are compared, which gives the same ordering as real distances
            // without square roots.
            float sqrDist = Vector3.SqrMagnitude(transformedPos - rayCastHitBuffer[i].point);
            if (sqrDist < minDistance)
            {
                minDistance = sqrDist;
                hitInfo = rayCastHitBuffer[i];
                pos = hitInfo.point;
                normal = hitInfo.normal;
            }
        }

        return;
    }

    /// <summary>
    /// Point on or near target that attacker should aim at, chosen per entity type. Boxes and
    /// vehicles use their surface toward the attacker. Units use a point one capsule radius from
    /// their eye or torso toward the attacker. Items and turrets use their visibility source, and
    /// flags, traps and others use a transform position. A missing attacker or target returns
    /// INVALID_POSITON.
    /// </summary>
    public static Vector3 GetAttackPos(Entity target, Entity attacker)
    {
        if (attacker == null || target == null)
        {
            return INVALID_POSITON;
        }

        switch (target.entityType)
        {
            case EntityType.Container:
            case EntityType.Barricade:
                {
                    // The target's visibility source nearest the attacker's first visibility
                    // source is used as the inside point, then projected to the box surface along
                    // the line toward the attacker.
                    Vector3 insidePoint = ((VisibleEntity)target).GetNearestVisibilitySource(((VisibleEntity)attacker).visibility_source[0].position);
                    Vector3 attackPos = GetSurfacePointOnBox(insidePoint, attacker.transform.position, target.GetComponent<BoxCollider>());
                    return attackPos;
                }
            case EntityType.Vehicle:
            {
                Vector3 insidePoint = ((VisibleEntity)target).GetNearestVisibilitySource(((VisibleEntity)attacker).visibility_source[0].position);
                Vector3 attackPos = GetSurfacePointOnBox(insidePoint, ((VisibleEntity)attacker).visibility_source[0].position, ((VehicleEntity)target).collisionTrigger);
                return attackPos;
            }
            case EntityType.Unit:
            {
                UnitController targetController = (UnitController)target;
                if (targetController.isRagdoll)
                {
                    // A ragdolled unit is aimed at from its torso bone, pushed out one capsule
                    // radius toward the attacker. A standing unit uses its first visibility
                    // source.
                    return targetController.GetLimbBone(Limb.torso).transform.position + (attacker.transform.position - target.transform.position).normalized * targetController.capsule.radius;
                }

                return targetController.visibility_source[0].position + (attacker.transform.position - target.transform.position).normalized * targetController.capsule.radius;
            }

            case EntityType.Door:
                // Doors are aimed at on the box collider of their first door bone, on the side
                // facing the attacker's eye.
                return GetSurfacePointOnBox(((VisibleEntity)attacker).visibility_source[0].position, ((DoorEntity)target).doorBones[0].GetComponent<BoxCollider>());

            case EntityType.Item:
            {
                return ((VisibleEntity)target).visibility_source[0].position;
            }
            case EntityType.Turret:
            {
                return GetSurfacePointOnBox(((VisibleEntity)target).visibility_source[0].position, attacker.transform.position, target.GetComponent<BoxCollider>());
            }
            case EntityType.CTF_Flag:
            {
                // Flags are aimed at through their instance object's position.
                return ((CTF_Flag)target).instance.transform.position;
            }
            case EntityType.Trap:
            {
                return target.gameObject.transform.position;
            }
            default:
                return target.gameObject.transform.position;
        }
    }

    /// <summary>
    /// Doors are approached against the first door bone's box collider, and every other target goes
    /// through GetReachPosition. The mode argument is not read.
    /// </summary>
    public static Vector3 GetAttackReachPosition(Entity target, UnitController source, FireMode mode)
    {
        if (target.entityType == EntityType.Door)
        {
            DoorEntity doorTarget = (DoorEntity)target;
            return GetReachableApproachPointNearBox(doorTarget.doorBones[0].GetComponent<BoxCollider>(), doorTarget.doorBones[0].position, source, (VisibleEntity)target);
        }
        else
        {
            return GetReachPosition(target, source);
        }
    }

    /// <summary>
    /// Picks a ground point near target that source can stand on, see the target from and reach on
    /// the NavMesh, using a centre and distance chosen per entity type. Returns INVALID_POSITON
    /// when every probe fails, after the trader and dialogue fallbacks below.
    /// </summary>
    public static Vector3 GetReachPosition(Entity target, UnitController source)
    {
        Vector3 reachPos = INVALID_POSITON;
        Vector3 targetDir = source.transform.position - target.gameObject.transform.position;
        targetDir.y = 0;
        targetDir.Normalize();
        switch (target.entityType)
        {
            case EntityType.Container:
            case EntityType.Barricade:
            {
                Vector3 insidePoint = ((VisibleEntity)target).GetNearestVisibilitySource(source.visibility_source[0].position);
                reachPos = GetReachableApproachPointNearBox(target.GetComponent<BoxCollider>(), insidePoint, source, (VisibleEntity)target);
                break;
            }
            case EntityType.Vehicle:
            {
                Vector3 insidePoint = ((VisibleEntity)target).GetNearestVisibilitySource(source.visibility_source[0].position);
                reachPos = GetReachableApproachPointNearBox(((VehicleEntity)target).collisionTrigger, insidePoint, source, (VisibleEntity)target);
                break;
            }
            case EntityType.Unit:
            {
                UnitController targetController = (UnitController)target;

                if (targetController.isRagdoll)
                {
                    // Ragdolls are approached around their torso bone, at the source's radius plus
                    // 90% of its horizontal reach, with no object excluded from the line-of-sight
                    // test.
                    reachPos = GetReachableApproachPointNearPosition(targetController.GetLimbBone(Limb.torso).position, source, source.capsule.radius + source.horizontalReach * 0.9f, null);
                }
                else
                {
                    // Standing units are approached at the sum of both capsule radii, so the two
                    // capsules just touch.
                    reachPos = GetReachableApproachPointNearPosition(targetController.transform.position, source, source.capsule.radius + targetController.capsule.radius, null);
                }
                break;
            }
            case EntityType.Door:
                reachPos = GetReachableApproachPointNearPosition(((DoorEntity)target).GetNearestInteractionPoint(source.transform.position), source, source.capsule.radius, target.gameObject);
                break;
            case EntityType.Item:
                reachPos = GetReachableApproachPointNearPosition(target.transform.position, source, source.capsule.radius + source.horizontalReach * 0.9f, null);
                break;
            case EntityType.Turret:
                // Turrets use their NavMeshObstacle radius plus the source's radius. The turret
                // must have a NavMeshObstacle in its children.
                reachPos = GetReachableApproachPointNearPosition(target.transform.position, source, target.GetComponentInChildren<NavMeshObstacle>().radius + source.capsule.radius, target.gameObject);
                break;
            case EntityType.CTF_Flag:
                reachPos = GetReachableApproachPointNearPosition(((CTF_Flag)target).instance.transform.position, source, source.capsule.radius, target.gameObject);
                break;
            case EntityType.Trap:
                // Traps keep a wider margin: 1.5 × (trigger radius + capsule radius). A trigger of
                // 2 and capsule of 0.5 give 3.75.
                float triggerRadius = ((Item)target).itemData.trapProperties.triggerRadius + source.capsule.radius;
                reachPos = GetReachableApproachPointNearPosition ( target.transform.position, source, 1.5f * triggerRadius, target.gameObject );
                break;
            case EntityType.Switch:
                // Switches are approached from one unit in front of them along their forward axis.
                reachPos = GetReachableApproachPointNearPosition(target.gameObject.transform.position + target.gameObject.transform.forward, source, source.capsule.radius, target.gameObject);
                break;
            default:
                reachPos = GetReachableApproachPointNearPosition(target.transform.position, source, source.capsule.radius, target.gameObject);
                break;
        }

        Inventory targetInv = GetCachedComponent<Inventory>(target.gameObject);
        // Traders get a second try at a fixed distance of 2 when the type-specific search failed.
        if (ExtensionMethods.IsInvalid(reachPos) && targetInv != null && targetInv.isTrader)
        {
            reachPos = GetReachableApproachPointNearPosition(target.transform.position, source, 2, target.gameObject);
        }

        // Targets whose dialogue has active topics for the units of the source's owning player
        // also get the distance-2 retry.
        if (ExtensionMethods.IsInvalid(reachPos) && target.GetDialogue() != null && target.GetDialogue().GetActiveTopics(GameManager.GetInstance().FindPlayerInfo(source.GetOwnerPlayerID()).units).Count > 0)
        {
            reachPos = GetReachableApproachPointNearPosition(target.transform.position, source, 2, target.gameObject);
        }

        return reachPos;
    }


    public static float GetReachDistance()
    {
        return 0f;
    }

    /// <summary>
    /// Searches eight directions around a box target for a ground point just outside its surface. A
    /// point is accepted when LOSManager.RayCast from the target's nearest visibility source to the
    /// point raised by the source's eye offset returns false, and a complete NavMesh path leads
    /// there. The yaw offsets from the direction toward source are tried in the order 0°, 45°,
    /// 135°, -90°, 90°, -45°, -135° and 180°. INVALID_POSITON is returned when none passes.
    /// </summary>
    public static Vector3 GetReachableApproachPointNearBox(BoxCollider box, Vector3 insidePos, UnitController source, VisibleEntity target)
    {
        RaycastHit hitInfoVerify;

        // Rear

        Vector3 insideToOutside = source.transform.position - insidePos;
        // insidePos + insideToOutside is the source's own position, so this is where the line from
        // the source toward the box's offset position enters the box.
        Vector3 outsidePos = GetSurfacePointOnBox(box.transform.position + box.center, insidePos + insideToOutside, box);
        // Each candidate stands capsule radius + 0.1 beyond the surface along the probe direction,
        // so the unit's capsule clears the box, and is then dropped to the ground.
        Vector3 groundPoint = RayCastGround(outsidePos + insideToOutside.normalized * (source.capsule.radius + 0.1f));



        // Both the target and the source are excluded from the line-of-sight ray, so only other
        // geometry blocks it.
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // FrontSide
        Vector3 newInsideToOutside = Quaternion.Euler(0, 45, 0) * (source.transform.position - insidePos);
        // The 45° probe reuses the surface point found for the first direction and only changes
        // the outward offset.
        groundPoint = RayCastGround(outsidePos + newInsideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Right side

        newInsideToOutside = Vector3.Cross(Vector3.up, newInsideToOutside).normalized * newInsideToOutside.magnitude;
        // Cross(up, v) turns v 90° about the vertical and the rescale restores its length, moving
        // this probe to 135°. From here each probe finds its own surface point by aiming from
        // outside back at insidePos.
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + newInsideToOutside, box);
        groundPoint = RayCastGround(outsidePos + newInsideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Left side
        insideToOutside = -Vector3.Cross(Vector3.up, insideToOutside).normalized * insideToOutside.magnitude;
        // Negated cross of the original direction: -90°.
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + insideToOutside, box);
        groundPoint = RayCastGround(outsidePos + insideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Front Side
        insideToOutside = -insideToOutside;
        // Flipping the -90° vector gives 90°.
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + insideToOutside, box);
        groundPoint = RayCastGround(outsidePos + insideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Flipping the 135° vector gives -45°.
        newInsideToOutside = -newInsideToOutside;
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + newInsideToOutside, box);
        groundPoint = RayCastGround(outsidePos + newInsideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {


            return groundPoint;
        }

        // Right side
        newInsideToOutside = -Vector3.Cross(Vector3.up, newInsideToOutside).normalized * newInsideToOutside.magnitude;
        // Negated cross of the -45° vector gives -135°.
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + newInsideToOutside, box);
        groundPoint = RayCastGround(outsidePos + newInsideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {

            return groundPoint;
        }

        // Left Side
        insideToOutside = Vector3.Cross(Vector3.up, insideToOutside).normalized * insideToOutside.magnitude;
        // Cross of the 90° vector gives 180°, the side facing away from the source.
        outsidePos = GetSurfacePointOnBox(insidePos, insidePos + insideToOutside, box);
        groundPoint = RayCastGround(outsidePos + insideToOutside.normalized * (source.capsule.radius + 0.1f));
        if (!LOSManager.GetInstance().RayCast(target.GetNearestVisibilitySource(groundPoint), groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, target.gameObject, source.gameObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {

            return groundPoint;
        }

        // All eight probes failed visibility or pathing.
        return INVALID_POSITON;
    }

    /// <summary>
    /// Point-target version of the box search: each probe sits reachDistance from targetPos, with
    /// the same eight yaw offsets and the same order. The line-of-sight ray starts one unit above
    /// targetPos and excludes the source and ignoredTargetObject.
    /// </summary>
    public static Vector3 GetReachableApproachPointNearPosition(Vector3 targetPos, UnitController source, float reachDistance = 1f, GameObject ignoredTargetObject = null)
    {
        RaycastHit hitInfoVerify;
        // Rear
        Vector3 insideToOutside = source.transform.position - targetPos;
        // Example: reachDistance 1.5 with the source due east of the target puts the first probe
        // 1.5 units east of targetPos, then dropped to the ground.
        Vector3 groundPoint = RayCastGround(targetPos + insideToOutside.normalized * reachDistance);
        // The ray ends at the probe raised by the local offset of the source's first visibility
        // source, which approximates where its eye would be when standing there.
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // FrontSide
        Vector3 newInsideToOutside = Quaternion.Euler(0, 45, 0) * (source.transform.position - targetPos);
        groundPoint = RayCastGround(targetPos + newInsideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Right side

        newInsideToOutside = Vector3.Cross(Vector3.up, newInsideToOutside).normalized * newInsideToOutside.magnitude;
        groundPoint = RayCastGround(targetPos + newInsideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Left side
        insideToOutside = -Vector3.Cross(Vector3.up, insideToOutside).normalized * insideToOutside.magnitude;
        groundPoint = RayCastGround(targetPos + insideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        // Front Side
        insideToOutside = -insideToOutside;
        groundPoint = RayCastGround(targetPos + insideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {
            return groundPoint;
        }

        newInsideToOutside = -newInsideToOutside;
        groundPoint = RayCastGround(targetPos + newInsideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {


            return groundPoint;
        }

        // Right side
        newInsideToOutside = -Vector3.Cross(Vector3.up, newInsideToOutside).normalized * newInsideToOutside.magnitude;
        groundPoint = RayCastGround(targetPos + newInsideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {

            return groundPoint;
        }

        // Left Side
        insideToOutside = Vector3.Cross(Vector3.up, insideToOutside).normalized * insideToOutside.magnitude;
        groundPoint = RayCastGround(targetPos + insideToOutside.normalized * reachDistance);
        if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, groundPoint + source.visibility_source[0].transform.localPosition, out hitInfoVerify, source.gameObject, ignoredTargetObject, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, groundPoint))
        {

            return groundPoint;
        }

        // No probe had both a clear line and a complete path.
        return INVALID_POSITON;
    }

    /// <summary>
    /// Up to five random tries within radius of targetPos. The x and y of a random point on the
    /// unit sphere become horizontal offsets, so each try lands within radius on the horizontal
    /// plane before being dropped to the ground.
    /// </summary>
    public static Vector3 GetRandomReachableApproachPointNearPosition(Vector3 targetPos, UnitController source, float radius = 1f, GameObject ignoredTargetObject = null)
    {
        RaycastHit hitInfoVerify;
        int numberOfTries = 0;
        Vector3 groundPoint = targetPos;

        while (numberOfTries++ < 5)
        {
            var pointInSphere = UnityEngine.Random.onUnitSphere * radius;
            // The offset is applied at targetPos height. RayCastGround then searches from one unit
            // above that point.
            groundPoint = new Vector3(targetPos.x + pointInSphere.x, targetPos.y, targetPos.z + pointInSphere.y);

            Vector3 pointOnGround = RayCastGround(groundPoint);

            // Unlike the directional searches, this excludes ignoredTargetObject and nothing else
            // from the line-of-sight ray, so the source unit itself can block it.
            if (!LOSManager.GetInstance().RayCast(targetPos + Vector3.up, pointOnGround + source.visibility_source[0].transform.localPosition, out hitInfoVerify, ignoredTargetObject, null, false, ignoreIgnoredTargetForLOS: true) && IsPositionReachable(source, pointOnGround))
            {
                return pointOnGround;
            }
        }


        return INVALID_POSITON;
    }

    /// <summary>
    /// True when a NavMesh point lies within maxDistance of targetPos. An areaMask of -1 accepts
    /// every area.
    /// </summary>
    public static bool IsValidNavGraphPos(Vector3 targetPos, float maxDistance=0.5f, int areaMask = -1)
    {
        NavMeshHit navHit;
        NavMesh.SamplePosition(targetPos, out navHit, maxDistance, areaMask);
        return navHit.hit;
    }

    /// <summary>
    /// One NavMeshPath shared by the reachability helpers and created on first use. Each query
    /// overwrites it.
    /// </summary>
    private static UnityEngine.AI.NavMeshPath pathBuffer;
    public static bool IsPositionReachable(UnitController unit, Vector3 targetPos)
    {
        float pathLength = 0;
        return IsPositionReachable(unit, targetPos, out pathLength);
    }
    /// <summary>
    /// Path query from the unit's position using its own area mask. Only a complete path counts as
    /// reachable. pathLength receives the sum of squared segment lengths from
    /// CalculatePathSquareLength, or float.MaxValue when no path is computed.
    /// </summary>
    public static bool IsPositionReachable(UnitController unit, Vector3 targetPos, out float pathLength)
    {
        bool reachable = false;
        pathLength = float.MaxValue;
        if (pathBuffer == null)
        {
            pathBuffer = new NavMeshPath();
        }
        // CalculatePath returns false when no path can be computed at all. A partial path returns
        // true but with a status other than PathComplete.
        if (NavMesh.CalculatePath(unit.transform.position, targetPos, unit.GetNavMask(), pathBuffer))
        {
            reachable = pathBuffer.status == NavMeshPathStatus.PathComplete;
            // A partial path still fills pathLength even though reachable stays false.
            pathLength = CalculatePathSquareLength(pathBuffer);
        }

        return reachable;
    }

    /// <summary>
    /// Position-to-position variant with an explicit area mask, defaulting to all areas.
    /// </summary>
    public static bool IsPositionReachable(Vector3 sourcePos, Vector3 targetPos, int areaMask = -1)
    {
        bool reachable = false;
        if (pathBuffer == null)
        {
            pathBuffer = new NavMeshPath();
        }
        if (NavMesh.CalculatePath(sourcePos, targetPos, areaMask, pathBuffer))
        {
            reachable = pathBuffer.status == NavMeshPathStatus.PathComplete;
        }

        return reachable;
    }

    /// <summary>
    /// Returns the squared-segment sum for a complete path from the unit, and float.MaxValue when
    /// the path is partial or fails.
    /// </summary>
    public static float CalculatePathDistance(UnitController unit, Vector3 targetPos)
    {
        float distance = float.MaxValue;
        if (pathBuffer == null)
        {
            pathBuffer = new NavMeshPath();
        }
        if (NavMesh.CalculatePath(unit.transform.position, targetPos, unit.GetNavMask(), pathBuffer))
        {
            if (pathBuffer.status == NavMeshPathStatus.PathComplete)
            {
                distance = CalculatePathSquareLength(pathBuffer);
            }
        }

        return distance;
    }
    /// <summary>
    /// Adds the squared length of each corner-to-corner segment. Corners (0,0,0), (3,0,0), (3,4,0)
    /// give 9 + 16 = 25, which is not the squared total length (49). A path with fewer than two
    /// corners gives 0.
    /// </summary>
    public static float CalculatePathSquareLength(NavMeshPath path)
    {
        float pathLength = 0;
        for (int i = 0; i < path.corners.Length - 1; i++)
        {
            pathLength += Vector3.SqrMagnitude(path.corners[i] - path.corners[i + 1]);
        }
        return pathLength;
    }



    /// <summary>
    /// Samples the NavMesh with search radii doubling 2, 4, 8 … 128 (seven tries) and returns the
    /// first hit. INVALID_POSITON is returned when nothing lies within 128 units.
    /// </summary>
    public static Vector3 GetNearestNavmeshPoint(Vector3 sourcePos)
    {
        Vector3 closestPoint = INVALID_POSITON;

        NavMeshHit navHit;
        float maxDistance = 1;
        // The radius is doubled before each sample, so the first search already uses 2.
        do
        {
            maxDistance *= 2;
        } while (!NavMesh.SamplePosition(sourcePos, out navHit, maxDistance, -1) && maxDistance < 128);
        if (navHit.hit)
        {
            closestPoint = navHit.position;
        }

        return closestPoint;
    }

    /// <summary>
    /// Reachability of the target's transform position for the unit, through IsPositionReachable.
    /// </summary>
    public static bool IsTargetReachable(UnitController unit, DestructibleEntity target)
    {
        bool reachable = false;
            reachable = IsPositionReachable (unit, target.transform.position);
        return reachable;
    }

    /// <summary>
    /// Distance with height counted double, so vertical gaps weigh more. A delta of (3,2,0) becomes
    /// (3,4,0), giving 5.
    /// </summary>
    public static float GetWeightedDistance(Vector3 a, Vector3 b)
    {
        Vector3 delta = a - b;
        delta.y *= 2f;
        return delta.magnitude;
    }

    /// <summary>
    /// Squared form of GetWeightedDistance: the same example gives 25.
    /// </summary>
    public static float GetWeightedSquareDistance(Vector3 a, Vector3 b)
    {
        Vector3 delta = a - b;
        delta.y *= 2f;
        return delta.sqrMagnitude;
    }


    /// <summary>
    /// Approximates a lob from src to target with four straight segments and returns the first
    /// blocked point, or target when the whole arc is clear. hitNormal is the blocking surface
    /// normal, or zero when clear.
    /// </summary>
    public static Vector3 CheckGrenadeArcCollision(Vector3 src, Vector3 target, UnitController attacker, out Vector3 hitNormal)
    {

        Vector3 delta = target - src;

        Vector3 from = src;
        Vector3 to = src;

        RaycastHit hitinfo;
        // Arc peak height is half the throw distance, capped at 3. A throw of 4 peaks 2 units
        // above the midpoint.
        float height = Mathf.Clamp(delta.magnitude / 2f, 0f, 3f);
        hitNormal = Vector3.zero;
        // Quarters are exact in binary floating point, so the loop runs exactly at 0.25, 0.5, 0.75
        // and 1.0.
        for (float i = 1f / 4f; i <= 1; i += 1f / 4f)
        {
            // sin(i × π) is 0 at both ends and 1 at i = 0.5, so segments end on the ground line at
            // the target and reach full height at the middle.
            to = Vector3.Lerp(src, target, i) + Vector3.up * Mathf.Sin(i * Mathf.PI) * height;
            if (LOSManager.GetInstance().RayCast(from, to, out hitinfo, attacker.gameObject, attacker.currentVehicle == null ? null : attacker.currentVehicle.gameObject, false, ignoreIgnoredTargetForLOS: true))
            {
                hitNormal = hitinfo.normal;
                // The hit point is pulled back 0.01 along the throw direction, so the returned
                // point sits just in front of the surface.
                return hitinfo.point - delta.normalized * 0.01f;
            }
            from = to;
        }
        return target;
    }

    /// <summary>
    /// Overload that discards the hit normal.
    /// </summary>
    public static Vector3 CheckGrenadeArcCollision(Vector3 src, Vector3 target, UnitController attacker)
    {

        Vector3 ignored;

        return CheckGrenadeArcCollision(src, target, attacker, out ignored);
    }

    /// <summary>
    /// Gets the random vehicle exit position avoiding other entities.
    /// </summary>
    /// <returns>The random vehicle exit position.</returns>
    /// <param name="currentVehicle">Current vehicle.</param>
    public static Vector3 GetRandomVehicleExitPos(VehicleEntity currentVehicle, UnitController unit)
    {
        // Picks random exit points five units from the vehicle, rejects those within 45° of its
        // direction of travel, and projects each to the vehicle's box surface plus 1.5 units. Up
        // to eleven tries run while the point is not on the NavMesh. The result is INVALID_POSITON
        // once the try counter reaches 10.
        Vector3 pos = INVALID_POSITON;
        Vector3 currentvelocity = currentVehicle.GetWorldVelocity();
        // A stationary vehicle uses its forward axis as the direction to keep clear of, and a
        // moving one uses its horizontal velocity.
        if (currentvelocity.Equals(Vector3.zero))
        {
            // Vehicle is still
            currentvelocity = currentVehicle.transform.forward;
        }
        else
        {
            currentvelocity.y = 0;
        }

        int numberOfTries = 0;
        do
        {
            Vector2 point = Utilities.RandomOnUnitCircle(5);
            Vector3 proposed = currentVehicle.transform.position + new Vector3(point.x, 0, point.y);
            // The proposal is raised to the collision trigger's local centre height, used here as
            // a world y.
            proposed.y = currentVehicle.collisionTrigger.center.y;

            Vector3 pointDirection = proposed - currentVehicle.visibility_source[0].position;
            pointDirection.y = 0;
            pointDirection.Normalize();
            // A point within 45° of the travel or facing direction is skipped. In a do-while,
            // continue still evaluates the loop condition, so skips count as tries.
            float angle = Vector3.Angle(currentvelocity, pointDirection);
            if (angle < 45f)
            {
                continue;
            }

            // Calculate surface position
            pos = GetSurfacePointOnBox(proposed, currentVehicle.collisionTrigger) + pointDirection * 1.5f;
            // Height comes from the ground under the vehicle's first visibility source plus 0.1,
            // not from the ground under the exit point itself.
            pos = new Vector3(pos.x, RayCastGround(currentVehicle.visibility_source[0].position).y + 0.1f, pos.z);

            // Skips candidates whose world height is more than 2 from zero.
            if(Mathf.Abs(pos.y)> 2)
            {
                continue;
            }

        } while (numberOfTries++ < 10 && (!IsValidNavGraphPos(pos)));
        // The counter reaches 10 or more only on the final rounds, and any point left from them is
        // replaced with INVALID_POSITON.
        if (numberOfTries >= 10)
        {
            pos = INVALID_POSITON;
        }
        return pos;
    }

    /// <summary>
    /// Estimates how far v lies between a and b from per-axis Mathf.InverseLerp values. Axes where
    /// v falls outside the a–b range count as 0. When two axis values agree, that shared value is
    /// returned; otherwise the largest is. a=(0,0,0), b=(10,10,10) and v=(5,5,5) give 0.5 on every
    /// axis, so 0.5 is returned.
    /// </summary>
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 v)
    {
        float t1 = Mathf.InverseLerp(a.x, b.x, v.x);
        float t2 = Mathf.InverseLerp(a.y, b.y, v.y);
        float t3 = Mathf.InverseLerp(a.z, b.z, v.z);

        // InverseLerp clamps to 0..1. These checks set a component to 0 for any value outside the
        // range, including values past b that clamping alone would turn into 1.
        if (v.x < Mathf.Min(a.x, b.x) || v.x > Mathf.Max(a.x, b.x)) t1 = 0;
        if (v.y < Mathf.Min(a.y, b.y) || v.y > Mathf.Max(a.y, b.y)) t2 = 0;
        if (v.z < Mathf.Min(a.z, b.z) || v.z > Mathf.Max(a.z, b.z)) t3 = 0;

        // If only one component is zero, the remaining two should be equal, otherwise one of the axes is primary and should be picked first.
        if (t1 == t3 || t1 == t2)
        {
            return t1;
        }

        if (t2 == t3)
        {
            return t2;
        }

        // With no two axes agreeing, the largest value is taken.
        return Mathf.Max(t2, t1, t3);
    }

    /// <summary>
    /// Copies the sprite's rectangle out of its texture into a standalone ARGB32 texture with
    /// trilinear filtering and clamped wrap. The source texture must be readable.
    /// </summary>
    public static Texture2D TextureFromSprite(Sprite sprite)
    {
        Texture2D croppedTexture = new Texture2D((int)sprite.textureRect.width, (int)sprite.textureRect.height, TextureFormat.ARGB32, false);
        var pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                (int)sprite.textureRect.y,
                                                (int)sprite.textureRect.width,
                                                (int)sprite.textureRect.height);
        croppedTexture.SetPixels(pixels);
        croppedTexture.filterMode = FilterMode.Trilinear;
        croppedTexture.wrapMode = TextureWrapMode.Clamp;
        croppedTexture.Apply();

        return croppedTexture;
    }

    public static Texture2D CopyUnreadableTexture(Texture2D texture)
    {
        // Create a temporary RenderTexture of the same size as the texture
        RenderTexture tmp = RenderTexture.GetTemporary(
                            texture.width,
                            texture.height,
                            0,
                            RenderTextureFormat.Default,
                            RenderTextureReadWrite.sRGB);

        // Blit the pixels on texture to the RenderTexture
        Graphics.Blit(texture, tmp);
        // Backup the currently set RenderTexture
        RenderTexture previous = RenderTexture.active;
        // Set the current RenderTexture to the temporary one we created
        RenderTexture.active = tmp;
        // Create a new readable Texture2D to copy the pixels to it
        Texture2D myTexture2D = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false, false);
        // Copy the pixels from the RenderTexture to the new Texture
        myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
        myTexture2D.Apply();
        // Reset the active RenderTexture
        RenderTexture.active = previous;
        // Release the temporary RenderTexture
        RenderTexture.ReleaseTemporary(tmp);

        // "myTexture2D" now has the same pixels from "texture" and it's readable.
        return myTexture2D;
    }


    /// <summary>
    /// Coroutine that waits the given time in real seconds, ignoring Time.timeScale, by yielding
    /// one frame at a time.
    /// </summary>
    public static IEnumerator WaitForSecondsUnscaled(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }

    /// <summary>
    /// On-screen time for a line of text: one second per 20 characters, at least 2. 100 characters
    /// give 5 seconds, and null gives 0.
    /// </summary>
    public static float GetTextScreenTime(string text)
    {
        return (text == null) ? 0 : Mathf.Max(2f, ((float)text.Length / 20f));
    }

    /// <summary>
    /// Removes every character the platform reports as invalid in file names or paths. On Windows,
    /// "a:b?.txt" becomes "ab.txt".
    /// </summary>
    public static string StripIvalidFilenameCharacters(string illegal)
    {
        String invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        Regex reggie = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
        illegal = reggie.Replace(illegal, string.Empty);
        return illegal;
    }

    /// <summary>
    /// Only the armour and two hand slots have drag locations. Any other slot gives
    /// DragLocation.None.
    /// </summary>
    public static DragLocation InvSlotToDragSource(InventorySlot slot)
    {
        switch (slot)
        {
            case InventorySlot.Armor:
                return DragLocation.ArmorSlot;
            case InventorySlot.Hand1:
                return DragLocation.Hand1Slot;
            case InventorySlot.Hand2:
                return DragLocation.Hand2Slot;
        }
        return DragLocation.None;
    }

    /// <summary>
    /// Inverse of InvSlotToDragSource. Locations other than the three slot ones give
    /// InventorySlot.None.
    /// </summary>
    public static InventorySlot DragSourceToInvSlot(DragLocation source)
    {
        switch (source)
        {
            case DragLocation.ArmorSlot:
                return InventorySlot.Armor;
            case DragLocation.Hand1Slot:
                return InventorySlot.Hand1;
            case DragLocation.Hand2Slot:
                return InventorySlot.Hand2;
        }
        return InventorySlot.None;
    }

    /// <summary>
    /// Builds a same-size texture by sampling the source along coordinates turned by angle degrees
    /// with rot_x and rot_y. Samples that fall outside the source come out transparent.
    /// </summary>
    public static Texture2D RotateTexture(Texture2D tex, float angle)
    {
        Texture2D rotImage = new Texture2D(tex.width, tex.height);
        int x, y;
        float x1, y1, x2, y2;

        int w = tex.width;
        int h = tex.height;
        // Start coordinate: the texture's corner offset (-w/2, -h/2) turned by angle and shifted
        // back by half the size.
        float x0 = rot_x(angle, -w / 2.0f, -h / 2.0f) + w / 2.0f;//Changes depending on rotation
        float y0 = rot_y(angle, -w / 2.0f, -h / 2.0f) + h / 2.0f;//Changes depending on rotation

        float dx_x = rot_x(angle, 1.0f, 0.0f);//Displacement as x increases
        float dx_y = rot_y(angle, 1.0f, 0.0f);//Displacement as x increases

        float dy_x = rot_x(angle, 0.0f, 1.0f);//Displacement as y increases
        float dy_y = rot_y(angle, 0.0f, 1.0f);//Displacement as y increases

        x1 = x0;
        y1 = y0;

        // The outer loop advances the start point by one turned step per column, and the inner
        // loop steps from there once per row.
        for (x = 0; x < tex.width; x++)
        {
            x2 = x1;
            y2 = y1;
            for (y = 0; y < tex.height; y++)
            {

                x2 = x2 + dx_x;//Apply displacement away from row
                y2 = y2 + dx_y;//Apply displacement away from row

                // Each destination pixel is set individually and uploaded once by Apply after the
                // loops.
                rotImage.SetPixel((int)Mathf.Floor(x), (int)Mathf.Floor(y), getPixel(tex, x2, y2));
            }
            x1 = x1 + dy_x;//Apply row displacement
            y1 = y1 + dy_y;//Apply row displacement
        }

        rotImage.Apply();

        return rotImage;
    }

    //This gets the best pixel from the image
    private static Color getPixel(Texture2D tex, float x, float y)
    {
        Color pix;

        // Anything beyond the texture edges reads as Color.clear. Inside, the pixel is sampled
        // bilinearly at normalised coordinates.
        if ((x > tex.width) || (x < 0) || (y > tex.height) || (y < 0))
        {
            pix = Color.clear;
        }
        else
        {

            pix = tex.GetPixelBilinear(x / tex.width, y / tex.height);

        }
        return pix;
    }

    /// <summary>
    /// X part of turning (x, y) by angle degrees counter-clockwise: x·cos − y·sin. At 90°, (1,0)
    /// gives about 0.
    /// </summary>
    private static float rot_x(float angle, float x, float y)
    {
        float cos = Mathf.Cos(angle / 180f * Mathf.PI);
        float sin = Mathf.Sin(angle / 180f * Mathf.PI);
        return (x * cos + y * (-sin));
    }

    /// <summary>
    /// Y part of the same rotation: x·sin + y·cos. At 90°, (1,0) gives 1, so (1,0) turns to (0,1).
    /// </summary>
    private static float rot_y(float angle, float x, float y)
    {
        float cos = Mathf.Cos(angle / 180f * Mathf.PI);
        float sin = Mathf.Sin(angle / 180f * Mathf.PI);
        return (x * sin + y * cos);
    }

    /// <summary>
    /// Small Steam avatar as a sprite, cached per player. A cached sprite is reused only while
    /// Steam still returns the same image handle; a different handle drops the entry and rebuilds
    /// it. Handle 0, a failed image read or an exception returns null and caches nothing, so the
    /// next call retries.
    /// </summary>
    public static Sprite GetCachedPlayerAvatarImageSmall(CSteamID playerID)
    {
        if (cachedSmallAvatarImages.ContainsKey(playerID))
        {
            // Querying the current handle on each hit lets a changed avatar replace the cached
            // sprite.
            int fileHandle = SteamFriends.GetSmallFriendAvatar(playerID);
            if (cachedSmallAvatarImages[playerID].fileHandle == fileHandle)
            {
                // Protect against dodgy avatars
                return cachedSmallAvatarImages[playerID].sprite;
            }
            else
            {
                cachedSmallAvatarImages.Remove(playerID);
            }
        }

        try
        {
            int i = SteamFriends.GetSmallFriendAvatar(playerID);
            // A handle of 0 is skipped, so no texture is built for it.
            if (i != 0)
            {
                Texture2D tmpavatar = GetSteamImageAsTexture2D(i);
                if (tmpavatar != null)
                {
                    Sprite sprite = FlipAndConvertSteamTextureToSprite(tmpavatar);
                    // The cache stores the handle used to build this sprite, for the comparison on
                    // the next call.
                    cachedSmallAvatarImages.Add(playerID, new AvatarCacheData(sprite, i));
                    return sprite;
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }


        return null;
    }

    /// <summary>
    /// Medium-size version of GetCachedPlayerAvatarImageSmall, with the same handle check and retry
    /// rules against its own cache.
    /// </summary>
    public static Sprite GetCachedPlayerAvatarImageMedium(CSteamID playerID)
    {
        if (cachedMediumAvatarImages.ContainsKey(playerID))
        {
            int fileHandle = SteamFriends.GetMediumFriendAvatar(playerID);
            if (cachedMediumAvatarImages[playerID].fileHandle == fileHandle)
            {
                // Protect against dodgy avatars
                return cachedMediumAvatarImages[playerID].sprite;
            }
            else
            {
                cachedMediumAvatarImages.Remove(playerID);
            }
        }

        try
        {
            int i = SteamFriends.GetMediumFriendAvatar(playerID);
            if (i != 0)
            {
                Texture2D tmpavatar = GetSteamImageAsTexture2D(i);
                if (tmpavatar != null)
                {
                    Sprite sprite = FlipAndConvertSteamTextureToSprite(tmpavatar);
                    cachedMediumAvatarImages.Add(playerID, new AvatarCacheData(sprite, i));
                    return sprite;
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        return null;
    }

    /// <summary>
    /// Large-size version of GetCachedPlayerAvatarImageSmall, with the same handle check and retry
    /// rules against its own cache.
    /// </summary>
    public static Sprite GetCachedPlayerAvatarImageLarge(CSteamID playerID)
    {
        if (cachedLargeAvatarImages.ContainsKey(playerID))
        {
            int fileHandle = SteamFriends.GetLargeFriendAvatar(playerID);
            if (cachedLargeAvatarImages[playerID].fileHandle == fileHandle)
            {
                // Protect against dodgy avatars
                return cachedLargeAvatarImages[playerID].sprite;
            }
            else
            {
                cachedLargeAvatarImages.Remove(playerID);
            }
        }


        try
        {
            int i = SteamFriends.GetLargeFriendAvatar(playerID);
            if (i != 0)
            {
                Texture2D tmpavatar = GetSteamImageAsTexture2D(i);
                if (tmpavatar != null)
                {
                    Sprite sprite = FlipAndConvertSteamTextureToSprite(tmpavatar);
                    cachedLargeAvatarImages.Add(playerID, new AvatarCacheData(sprite, i));
                    return sprite;
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        return null;
    }

    /// <summary>
    /// Reads a Steam image handle into an RGBA32 texture without mipmaps. Returns null when Steam
    /// reports no size or cannot supply the pixels.
    /// </summary>
    public static Texture2D GetSteamImageAsTexture2D(int image)
    {
        Texture2D ret = null;
        uint ImageWidth;
        uint ImageHeight;
        bool bIsValid = SteamUtils.GetImageSize(image, out ImageWidth, out ImageHeight);

        if (bIsValid)
        {
            // Four bytes per pixel (R, G, B, A), so a 32×32 avatar needs 4096 bytes.
            byte[] Image = new byte[ImageWidth * ImageHeight * 4];

            bIsValid = SteamUtils.GetImageRGBA(image, Image, (int)(ImageWidth * ImageHeight * 4));
            if (bIsValid)
            {
                ret = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, false);
                // LoadRawTextureData takes the bytes in row order exactly as Steam supplies them.
                // The rows are flipped afterwards by FlipAndConvertSteamTextureToSprite.
                ret.LoadRawTextureData(Image);
                ret.Apply();
            }
        }
        return ret;
    }

    /// <summary>
    /// Flips the texture vertically in place and wraps it in a centred sprite. Steam's RGBA rows
    /// start at the top, while Unity texture rows start at the bottom. A null texture returns null.
    /// </summary>
    public static Sprite FlipAndConvertSteamTextureToSprite(Texture2D tex)
    {

        if (tex != null)
        {
            Color[] pixels = tex.GetPixels(0, 0, tex.width, tex.height);
            // Reversing the whole pixel array turns the image 180°, flipping both axes.
            Array.Reverse(pixels, 0, pixels.Length);

            for (int y = 0; y < tex.height; y++)
            {
                // Reversing each row undoes the horizontal part, so only the vertical flip
                // remains.
                Array.Reverse(pixels, y * tex.width, tex.width);
            }

            tex.SetPixels(pixels);
            tex.Apply();

            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            return sprite;
        }

        return null;


    }


    /// <summary>
    /// Tests whether a build footprint box overlaps anything that blocks building. Overlaps on the
    /// entity, transparent entity, vehicle and build-blocker layers, triggers included, are
    /// checked. An entity root of one of the listed types or any root carrying TileMetadata counts
    /// as blocking, and blockingObjectName holds the name of the last blocker found.
    /// </summary>
    public static bool CheckBuildCollision(Vector3 position, Vector3 halfExtents, Quaternion rotation, out string blockingObjectName)
    {
        blockingObjectName = string.Empty;

        int layerMask = 1 << LayerMask.NameToLayer("Entity") | 1 << LayerMask.NameToLayer("EntityTransparent") | 1 << LayerMask.NameToLayer("Vehicle") | 1 << LayerMask.NameToLayer("BuildBlocker");
        // Colliders land in the shared overlapColliderBuffer, so at most its length are examined.
        int numCollisions = Physics.OverlapBoxNonAlloc(position, halfExtents, overlapColliderBuffer, rotation, layerMask, QueryTriggerInteraction.Collide) ;
        bool collision = false;
        for (int i = 0; i < numCollisions; i++)
        {
            GameObject go = overlapColliderBuffer[i].gameObject;
            // Colliders are mapped to their root object first, so child colliders are attributed
            // to the entity that owns them.
            Entity e = OcclusionData.GetRoot(go).GetComponent<Entity>();
            if (e != null)
            {
                if (e is Barricade || e is Turret || e is CTF_Flag || e is DoorEntity || e is VehicleEntity || e is Container || e is Ladder || e is SpawnPoint || e is Switch)
                {
                    collision = true;
                    blockingObjectName = e.GetDisplayName();
                }
            }

            // Tile roots always block and report the tile object's name.
            TileMetadata t = OcclusionData.GetRoot(go).GetComponent<TileMetadata>();
            if (t != null)
            {
                collision = true;
                blockingObjectName = t.name;
            }
        }

        return collision;
    }

    /// <summary>
    /// Sum 1 + 2 + … + n. n = 4 gives 10.
    /// </summary>
    public static int Triangular(int n)
    {
        return n * (n + 1) / 2;
    }

    /// <summary>
    /// Maps a 0–100 volume slider to decibels. The fraction is squared before taking 20·log10, so
    /// 50 gives 0.25 and about -12.04 dB, and 100 gives 0 dB. Zero would be -infinity and is
    /// replaced with -80.
    /// </summary>
    public static float LinearVolumeToDB(float linearValue)
    {
        linearValue = Mathf.Clamp(linearValue / 100f, 0, 1);
        var dbVal = 20 * Mathf.Log10(linearValue * linearValue);
        if (float.IsInfinity(dbVal))
        {
            dbVal = -80;
        }

        return dbVal;

    }

    /// <summary>
    /// Converts seconds since the Unix epoch to a DateTime. 86400 gives midnight one day after the
    /// epoch. The DateTimeKind is Unspecified, not Utc.
    /// </summary>
    public static DateTime FromCtmToDateTime(UInt32 dateTime)
    {
        System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);

        time = time.AddSeconds(Convert.ToDouble(dateTime));

        return time;
    }

    /// <summary>
    /// Cuts box-shaped holes from TerrainHole objects into a mesh given as vertex and index arrays.
    /// For each hole, triangles that straddle one of the box's six face planes and lie near the box
    /// are split along that plane, with new vertices and triangles appended. Triangles whose
    /// centroid passes IsPointInBox are then blanked to indices 0,0,0 rather than removed, so
    /// blanked entries remain in the output as all-zero triples.
    /// </summary>
    public static void CutTerrainNavMesh(TerrainHole[] holes, Vector3[] vertices, int[] triangles, out Vector3[] cutVerts, out int[] cutTris)
    {
        // The outputs start as the caller's own arrays. Index rewrites during the first plane land
        // in the caller's triangles array, while later planes work on the fresh copies made at the
        // end of each plane pass.
        cutVerts = vertices;
        cutTris = triangles;

       Bounds tribounds=new Bounds();
       Bounds holeBound = new Bounds();
        List<Vertex> newVertices = new List<Vertex>();
        List<Triangle> newTriangles = new List<Triangle>();

        // First cut the hole vertices and their triangles out
        foreach (TerrainHole hole in holes)
        {
            // Face points and inward normals of the hole box in world space: the -x and +x sides,
            // bottom and top, then the -z and +z sides. The box runs from the hole's pivot up to
            // its height and is centred on the pivot in x and z.
            Vector3[] holeWorldPoints = new Vector3[6];
            Vector3[] holeWorldNormals = new Vector3[6];
            Vector3 holeSize = hole.GetSize();
            // holeBound ignores the hole's rotation and only serves as a coarse filter for which
            // triangles to split.
            holeBound.extents = holeSize/2;
            holeBound.center = hole.transform.position + new Vector3(0, holeSize.y/2, 0);

            holeWorldPoints[0] = hole.transform.TransformPoint(new Vector3(-holeSize.x / 2, holeSize.y / 2, 0));
            holeWorldNormals[0] = hole.transform.TransformDirection(new Vector3(1, 0, 0));
            holeWorldPoints[1] = hole.transform.TransformPoint(new Vector3(holeSize.x / 2, holeSize.y / 2, 0));
            holeWorldNormals[1] = hole.transform.TransformDirection(new Vector3(-1, 0, 0));
            holeWorldPoints[2] = hole.transform.TransformPoint(new Vector3(0, 0, 0));
            holeWorldNormals[2] = hole.transform.TransformDirection(new Vector3(0, 1, 0));
            holeWorldPoints[3] = hole.transform.TransformPoint(new Vector3(0, holeSize.y, 0));
            holeWorldNormals[3] = hole.transform.TransformDirection(new Vector3(0, -1, 0));
            holeWorldPoints[4] = hole.transform.TransformPoint(new Vector3(0, holeSize.y / 2, -holeSize.z / 2));
            holeWorldNormals[4] = hole.transform.TransformDirection(new Vector3(0, 0, 1));
            holeWorldPoints[5] = hole.transform.TransformPoint(new Vector3(0, holeSize.y / 2, holeSize.z / 2));
            holeWorldNormals[5] = hole.transform.TransformDirection(new Vector3(0, 0, -1));

            for (int planeItr = 0; planeItr < 6; planeItr++)
            {
                Vector3 point = holeWorldPoints[planeItr];
                Vector3 normal = holeWorldNormals[planeItr];
                Vector4 plane = normal;
                // With w = -(n·p), the value n·v + w is positive on the side the normal points to,
                // here toward the box interior. Normal (0,1,0) through y=2 gives w=-2, so a vertex
                // at y=5 scores 3.
                plane.w = -((normal.x * point.x) + (normal.y * point.y) + (normal.z * point.z));

                bool[] isPointAbovePlane = new bool[cutVerts.Length];
                for (int p = 0; p < cutVerts.Length; p++)
                {
                    var v = cutVerts[p];
                    // The side test is strict, so a vertex lying exactly on the plane counts as
                    // below it.
                    isPointAbovePlane[p] = (v.x * plane[0]) + (v.y * plane[1]) + (v.z * plane[2]) + plane[3] > 0;
                }
                for (int point1 = 0; point1 <= cutTris.Length - 3; point1 += 3)
                {
                    // Only triangles whose three vertices are not all on one side cross the plane.
                    if (isPointAbovePlane[cutTris[point1]] != isPointAbovePlane[cutTris[point1 + 1]] || isPointAbovePlane[cutTris[point1]] != isPointAbovePlane[cutTris[point1 + 2]])
                    {
                        GetTriBounds(ref cutVerts, ref cutTris, point1, ref tribounds);
                        // Each face plane is infinite, so without this bounds check every crossing
                        // triangle across the whole terrain would be split.
                        if (!holeBound.Intersects(tribounds))
                        {
                            continue;
                        }

                        int plusIndex, singleIndex, plusTriIndex2, singleTriIndex, firstTriIndex;

                        // Find out which point is on the other side than the 2 others
                        if (isPointAbovePlane[cutTris[point1]] == isPointAbovePlane[cutTris[point1 + 2]])
                        {
                            // plusIndex names the vertex alone on its side, and singleIndex and
                            // plusTriIndex2 the other two. The TriIndex variables are positions in
                            // the index array whose entries are rewritten below. The three
                            // branches cover which corner is the lone one.
                            plusIndex = cutTris[point1 + 1];
                            singleIndex = cutTris[point1 + 2];
                            singleTriIndex = point1 + 2;
                            plusTriIndex2 = cutTris[point1];
                            firstTriIndex = point1;
                        }
                        else if (isPointAbovePlane[cutTris[point1]] == isPointAbovePlane[cutTris[point1 + 1]])
                        {
                            plusIndex = cutTris[point1 + 2];
                            singleIndex = cutTris[point1];
                            singleTriIndex = point1;
                            plusTriIndex2 = cutTris[point1 + 1];
                            firstTriIndex = point1 + 1;
                        }
                        else
                        {
                            plusIndex = cutTris[point1];
                            singleIndex = cutTris[point1 + 1];
                            singleTriIndex = point1 + 1;
                            plusTriIndex2 = cutTris[point1 + 2];
                            firstTriIndex = point1 + 2;
                        }

                        // Find the intersection places
                        float scale1 = IntersectCommon(ref cutVerts[plusIndex], ref cutVerts[singleIndex], ref plane);

                        // First cut point, on the edge from the lone vertex to singleIndex.
                        // IntersectCommon gives the lerp factor where that edge meets the plane.
                        Vertex createdVert1 = new Vertex();
                        createdVert1.pos = Vector3.Lerp(cutVerts[plusIndex], cutVerts[singleIndex], scale1);
                        createdVert1.side = isPointAbovePlane[plusIndex];
                        // New vertices are numbered after every existing vertex in the order they
                        // are added, matching where the rebuild below places them.
                        createdVert1.vertexIndex = cutVerts.Length + newVertices.Count;
                        newVertices.Add(createdVert1);

                        float scale2 = IntersectCommon(ref cutVerts[plusIndex], ref cutVerts[plusTriIndex2], ref plane);
                        Vertex createdVert2 = new Vertex();
                        createdVert2.pos = Vector3.Lerp(cutVerts[plusIndex], cutVerts[plusTriIndex2], scale2);
                        createdVert2.side = isPointAbovePlane[plusIndex];
                        createdVert2.vertexIndex = cutVerts.Length + newVertices.Count;
                        newVertices.Add(createdVert2);

                        // Resolve original triangle
                        cutTris[singleTriIndex] = createdVert1.vertexIndex;
                        // The original triangle is rewritten to the lone vertex plus the two cut
                        // points, the piece on the lone vertex's side.
                        cutTris[firstTriIndex] = createdVert2.vertexIndex;

                        // Create two more vertices that will lead to two more triangles
                        var createdVert3 = createdVert1.Clone();
                        // Copies of both cut points at the same positions give the other side its
                        // own vertices, so the two pieces share no vertex indices.
                        createdVert3.vertexIndex = cutVerts.Length + newVertices.Count;
                        createdVert3.side = isPointAbovePlane[singleIndex];
                        newVertices.Add(createdVert3);

                        var createdVert4 = createdVert2.Clone();
                        createdVert4.vertexIndex = cutVerts.Length + newVertices.Count;
                        createdVert4.side = isPointAbovePlane[plusTriIndex2];
                        newVertices.Add(createdVert4);

                        // Create 2 triangles from the 2 new vertices
                        Triangle triangle1 = new Triangle();
                        // The remaining four-sided piece, the two cut points plus singleIndex and
                        // plusTriIndex2, is split into two triangles.
                        triangle1.pointAIndex = createdVert3.vertexIndex;
                        triangle1.pointBIndex = singleIndex;
                        triangle1.pointCIndex = plusTriIndex2;
                        newTriangles.Add(triangle1);

                        Triangle triangle2 = new Triangle();
                        triangle2.pointAIndex = createdVert4.vertexIndex;
                        triangle2.pointBIndex = createdVert3.vertexIndex;
                        triangle2.pointCIndex = plusTriIndex2;
                        newTriangles.Add(triangle2);




                    }
                }

                // Copy all the vertices and triangles over into a full size array
                Vector3[] newTerrainHolePoints = new Vector3[cutVerts.Length + newVertices.Count];
                // Old vertices keep their indices and new ones follow in list order, so the
                // indices recorded above stay valid.
                System.Array.Copy(cutVerts, newTerrainHolePoints, cutVerts.Length);
                int holesIndex1 = 0;
                for (int holesCount1 = newVertices.Count; holesIndex1 < holesCount1; holesIndex1++)
                    newTerrainHolePoints[cutVerts.Length + holesIndex1] = newVertices[holesIndex1].pos;


                // New triangles are appended after the existing index data, three indices each.
                int[] newTerrainHoleTris = new int[cutTris.Length + newTriangles.Count * 3];
                System.Array.Copy(cutTris, newTerrainHoleTris, cutTris.Length);
                int holesIndex2 = 0;
                for (int holesCount1 = newTriangles.Count; holesIndex2 < holesCount1; holesIndex2++)
                {
                    newTerrainHoleTris[cutTris.Length + holesIndex2 * 3] = newTriangles[holesIndex2].pointAIndex;
                    newTerrainHoleTris[cutTris.Length + holesIndex2 * 3 + 1] = newTriangles[holesIndex2].pointBIndex;
                    newTerrainHoleTris[cutTris.Length + holesIndex2 * 3 + 2] = newTriangles[holesIndex2].pointCIndex;
                }

                // The next plane tests against this enlarged mesh, so triangles made by earlier
                // planes can be split again.
                cutVerts = newTerrainHolePoints;
                cutTris = newTerrainHoleTris;

                newVertices.Clear();
                newTriangles.Clear();
            }

            // Remove triangles that are completely within clipping area
            for (int i = 0; i <= cutTris.Length - 3; i += 3)
            {
                // All-zero triples were blanked earlier and are skipped.
                if (cutTris[i] == 0 && cutTris[i + 1] == 0 && cutTris[i + 2] == 0)
                    continue;
                // A triangle is blanked when its centroid passes IsPointInBox against this hole's
                // six planes.
                if (IsPointInBox(GetTriCenter(ref cutVerts, ref cutTris, i), holeWorldPoints, holeWorldNormals))
                {
                    cutTris[i] = 0;
                    cutTris[i + 1] = 0;
                    cutTris[i + 2] = 0;
                }
            }
        }
            
    }

    /// <summary>
    /// Tests position against the six box face planes and returns true when all six side tests
    /// agree. With inward normals, a point inside the box is on the positive side of every plane.
    /// </summary>
    static bool IsPointInBox(Vector3 position, Vector3[] boxSidePos, Vector3[] boxSideNormal)
    {
        bool[] isPointAbovePlane=new bool[6];
        for (int p = 0; p < 6; p++)
        {
            Vector3 point = boxSidePos[p];
            Vector3 normal = boxSideNormal[p];
            Vector4 plane = normal;
            plane.w = -((normal.x * point.x) + (normal.y * point.y) + (normal.z * point.z));
            isPointAbovePlane[p] = (position.x * plane[0]) + (position.y * plane[1]) + (position.z * plane[2]) + plane[3] > 0;
        }

        return isPointAbovePlane[0] == isPointAbovePlane[1] && isPointAbovePlane[1] == isPointAbovePlane[2] && isPointAbovePlane[2] == isPointAbovePlane[3] && isPointAbovePlane[3] == isPointAbovePlane[4] && isPointAbovePlane[4] == isPointAbovePlane[5];
    }

    /// <summary>
    /// Fills bounds with the axis-aligned box of the triangle starting at triIndex. The ±2^31
    /// starting values are replaced by the first vertex.
    /// </summary>
    static void GetTriBounds(ref Vector3[] vertices, ref int[] triangles, int triIndex, ref Bounds bounds)
    {
        float minX = 2147483648f;
        float minY = 2147483648f;
        float minZ = 2147483648f;
        float maxX = -2147483648f;
        float maxY = -2147483648f;
        float maxZ = -2147483648f;
        for (int index = triIndex; index < triIndex + 3; ++index)
        {
            Vector3 vertex = vertices[triangles[index]];
            float x = vertex.x;
            if (x < minX)
                minX = x;
            if (x > maxX)
                maxX = x;
            float y = vertex.y;
            if (y < minY)
                minY = y;
            if (y > maxY)
                maxY = y;
            float z = vertex.z;
            if (z < minZ)
                minZ = z;
            if (z > maxZ)
                maxZ = z;
        }
        // Both corners are assigned, so the final bounds are exactly min..max whatever the Bounds
        // held before.
        Vector3 min = bounds.min;
        min.x = minX;
        min.y = minY;
        min.z = minZ;
        bounds.min = min;
        Vector3 max = bounds.max;
        max.x = maxX;
        max.y = maxY;
        max.z = maxZ;
        bounds.max = max;
    }

    /// <summary>
    /// Centroid of the triangle starting at triIndex, the average of its three vertices.
    /// </summary>
    static Vector3 GetTriCenter(ref Vector3[] vertices, ref int[] triangles, int triIndex)
    {
        Vector3 sum = Vector3.zero;
        for (int index = triIndex; index < triIndex + 3; ++index)
            sum += vertices[triangles[index]];
        return sum / 3f;
    }

    /// <summary>
    /// True when p is strictly on the normal side of plane (n·p + w &gt; 0), the same test
    /// CutTerrainNavMesh runs inline.
    /// </summary>
    public bool GetSidePlane(ref Vector3 p, ref Vector4 plane)
    {
        float distance = (float)((double)p.x * (double)plane.x + (double)p.y * (double)plane.y + (double)p.z * (double)plane.z) + plane.w;
        if (distance > 0f)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Signed value n·p + w, worked in doubles. It equals the true distance only when the plane
    /// normal has unit length.
    /// </summary>
    public static float DistanceToPoint(ref Vector3 p, ref Vector4 plane)
    {
        float distance = (float)((double)p.x * (double)plane.x + (double)p.y * (double)plane.y + (double)p.z * (double)plane.z) + plane.w;
        return distance;
    }

    /// <summary>
    /// Fraction along p1→p2 where the segment meets the plane: -distance(p1) / (edge·n). Plane y=0
    /// (normal up, w=0), p1=(0,-1,0) and p2=(0,3,0) give -(-1)/4 = 0.25, so the hit is (0,0,0).
    /// </summary>
    public static float IntersectCommon(ref Vector3 p1, ref Vector3 p2, ref Vector4 plane)
    {
        float p1Distance = DistanceToPoint(ref p1, ref plane);
        Vector3 edge = p2 - p1;
        float edgeDotNormal = (float)((double)edge.x * (double)plane.x + (double)edge.y * (double)plane.y + (double)edge.z * (double)plane.z);
        float p1DotNormal = p1Distance - plane.w;
        // p1DotNormal is the distance with w removed, so adding w back gives distance(p1) again.
        float t = -(plane.w + p1DotNormal) / edgeDotNormal;
        return t;
    }

    /// <summary>
    /// Integer in min..max-1 from a caller-owned System.Random, so a seeded generator replays the
    /// same sequence. Equal bounds return min without drawing.
    /// </summary>
    public static int PseudoRandomRange( System.Random generator, int min, int max)
    {
        if(min == max)
        {
            return min;
        }
        // Next() is never negative, so the modulo lies in 0..max-min-1. A draw of 17 with min 3
        // and max 8 gives 17 % 5 + 3 = 5.
        return (generator.Next() % (max - min)) + min;
    }
}
