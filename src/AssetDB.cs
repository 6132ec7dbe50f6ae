/*
 * Keeps the static lookup tables that map asset IDs to resource paths, built from text listings
 * under Resources, and a static table of item data keyed by asset ID. It also caches loaded
 * prefabs by path and keeps per-ID stacks of inactive GameObjects for reuse. Awake makes the first
 * instance a persistent singleton, loads items, finds the pool parent and builds the ID tables, in
 * that order. GetPrefab by ID does not load the tables itself, so it relies on that having
 * happened. GetPooledInstance or CreateInstance hand out objects and record them in
 * usedPoolInstances. ReturnPooledInstance puts them back, and ClearCache destroys both idle and
 * in-use copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class AssetDB : MonoBehaviour
{
    // prefabInstances store one copy of each prefab without instantiating.
    private Dictionary<string, UnityEngine.Object> prefabInstances = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);
    // effectInstances store multiple copies of each effect for each effect prefab stored.
    // this avoids expensive Instantiate calls at runtime
    private Dictionary<int, Stack<GameObject>> poolInstances = new Dictionary<int, Stack<GameObject>>();
    // Keep track of spawned instances to avoid removing them from the database.
    private Dictionary<GameObject, int> usedPoolInstances = new Dictionary<GameObject, int>();

    /// <summary>
    /// Zero means "no asset": GetPrefab by ID returns null for it, item data with it is rejected,
    /// and FindAssetIDForPath returns it when nothing matches.
    /// </summary>
    public static int ASSET_ID_NONE = 0;
    /// <summary>
    /// Number of inactive copies made per asset by InitializePool; stacks can grow past this as
    /// returned objects are pushed back.
    /// </summary>
    private static int POOL_SIZE = 15;
    /// <summary>
    /// Set by Awake to the first AssetDB; later duplicates destroy themselves.
    /// </summary>
    private static AssetDB instance;
    /// <summary>
    /// Static, so every AssetDB shares it; LoadItemPrefabs replaces it wholesale.
    /// </summary>
    private static Dictionary<int, ItemData> itemDatabase;
    /// <summary>
    /// Cached name list, rebuilt only when its length differs from the item count.
    /// </summary>
    private string[] itemDisplaynames;
    /// <summary>
    /// Cached key list, kept in the same dictionary order as itemDisplaynames so index i refers to
    /// the same item in both.
    /// </summary>
    private int[] itemKeys;

    public Texture2D decorationBurnTexture;
    // resource references
    [FormerlySerializedAs("weaponSoundTemplate")]
    public AudioSource weaponAttackSoundTemplate;
    public AudioSource weaponReloadSoundTemplate;
    public AudioSource impactSoundTemplate;
    public AudioSource other3DSoundTemplate;
    public AudioSource other2DSoundTemplate;
    public AudioSource ambient3DSoundTemplate;
    public AudioSource ambientMusicTemplate;
    public AudioSource menuMusicTemplate;
    public AudioSource menuAmbientTemplate;
    /// <summary>
    /// Child named "PooledInstances", found in Awake; idle pooled objects are parented here and
    /// InitializePool needs it set.
    /// </summary>
    private Transform poolPosition;

    // Other assets
    public List<DeathFXHolder> preloadedDeathFX;
    public List<ImpactFXHolder> preloadedImpactFX;

    // asset ID caches. these are more efficient ways to find assets as they avoid directory lookups and object type checks

    // assets by category caches for lookups
    public static Dictionary<AssetRefType, List<int>> assetKeyListingByType;
    public static Dictionary<AssetRefType, List<string>> assetPathListingByType;
    /// <summary>
    /// One entry per unique ID across all listed categories except Image; on a duplicate ID the
    /// first path wins.
    /// </summary>
    public static Dictionary<int, string> assetPathsByID;
    /// <summary>
    /// Filled only by LoadIdConversionTable, keyed by the text before the last '&gt;' of each line.
    /// </summary>
    public static Dictionary<string, int> oldIDConvertsionTable;

    public BalanceData balanceData;

    public AssetDB()
    {
    }








    /// <summary>
    /// Loads the tables on first use, and returns a copy so callers cannot change the cached list;
    /// unknown categories give an empty array.
    /// </summary>
    public static string[] GetAssetPathListingForType(AssetRefType type)
    {
        if (assetPathListingByType == null)
        {
            LoadAssetDictionary();
        }
        if (assetPathListingByType.ContainsKey(type))
        {
            return assetPathListingByType[type].ToArray();
        }
        return new string[0];
    }

    /// <summary>
    /// Same lazy load and copy as the path listing; Image always returns an empty array because no
    /// keys are stored for it.
    /// </summary>
    public static int[] GetAssetKeyListingForType(AssetRefType type)
    {
        if (assetKeyListingByType == null)
        {
            LoadAssetDictionary();
        }
        if (assetKeyListingByType.ContainsKey(type))
        {
            return assetKeyListingByType[type].ToArray();
        }
        return new int[0];
    }

    /// <summary>
    /// Returns null for unknown IDs, including ASSET_ID_NONE, which no listing is expected to use.
    /// </summary>
    public static string GetAssetPath(int assetID)
    {
        if (assetPathsByID == null)
        {
            LoadAssetDictionary();
        }
        if (assetPathsByID.ContainsKey(assetID))
        {
            return assetPathsByID[assetID];
        }
        return null;
    }

    /// <summary>
    /// Linear search by value, done twice: ContainsValue, then a scan of the keys. Matching is
    /// case-sensitive, unlike the path-keyed prefab cache.
    /// </summary>
    public static int FindAssetIDForPath(string path)
    {
        if (assetPathsByID == null)
        {
            LoadAssetDictionary();
        }
        if (assetPathsByID.ContainsValue(path))
        {
            foreach (int i in assetPathsByID.Keys)
            {
                if (assetPathsByID[i].Equals(path))
                {
                    return i;
                }
            }
        }
        return AssetDB.ASSET_ID_NONE;
    }

    /// <summary>
    /// Rebuilds all three static tables from scratch, so calling it again drops any IDs added by
    /// GetNewAssetID. Each listing line is eight hex digits, one separator character, then the
    /// path. For example, "0000001A Items/Sword" gives ID 26 and path "Items/Sword". A line shorter
    /// than nine characters or with non-hex digits throws.
    /// </summary>
    public static void LoadAssetDictionary()
    {
        assetPathListingByType = new Dictionary<AssetRefType, List<string>>();
        assetKeyListingByType = new Dictionary<AssetRefType, List<int>>();
        assetPathsByID = new Dictionary<int, string>();

        // image listing

        TextAsset imageTextFile = Resources.Load("Images", typeof(TextAsset)) as TextAsset;
        // Image lines are stored as plain paths, with no ID prefix parsed and nothing added to
        // assetPathsByID.
        string[] lines = imageTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.Image, new List<string>(lines));
        // The text asset is only needed for parsing, so it is released straight away.
        Resources.UnloadAsset(imageTextFile);

        // item model listing

        TextAsset itemModelTextFile = Resources.Load("ItemModels", typeof(TextAsset)) as TextAsset;
        lines = itemModelTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] itemModelKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            // The first eight characters are read as hex, so "0000001A" becomes 26.
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            itemModelKeys[i] = assetID;
            // Drops the ID and its separator so the listing holds only the path.
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.ItemModel, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.ItemModel, new List<int>(itemModelKeys));
        Resources.UnloadAsset(itemModelTextFile);

        // Projectile listing

        TextAsset projectileTextFile = Resources.Load("Projectiles", typeof(TextAsset)) as TextAsset;
        lines = projectileTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] projectileKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            projectileKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.Projectile, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.Projectile, new List<int>(projectileKeys));
        Resources.UnloadAsset(projectileTextFile);

        // SpecialEffect listing

        TextAsset effectTextFile = Resources.Load("SpecialFX", typeof(TextAsset)) as TextAsset;
        lines = effectTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] effectKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            effectKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.SpecialFX, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.SpecialFX, new List<int>(effectKeys));
        Resources.UnloadAsset(effectTextFile);

        // SpecialEffectSequence listing

        TextAsset sequenceTextFile = Resources.Load("SpecialFXSequences", typeof(TextAsset)) as TextAsset;
        lines = sequenceTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] sequenceKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            sequenceKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.SpecialFXSequence, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.SpecialFXSequence, new List<int>(sequenceKeys));
        Resources.UnloadAsset(sequenceTextFile);

        // Entity listing

        TextAsset entityTextFile = Resources.Load("Entities", typeof(TextAsset)) as TextAsset;
        lines = entityTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] entityKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            entityKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.Entity, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.Entity, new List<int>(entityKeys));
        Resources.UnloadAsset(entityTextFile);

        // Item listing

        TextAsset equipmentTextFile = Resources.Load("Items_MP", typeof(TextAsset)) as TextAsset;
        lines = equipmentTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] itemKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            itemKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.Item, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.Item, new List<int>(itemKeys));
        Resources.UnloadAsset(equipmentTextFile);

        // Tile listing

        TextAsset tileTextFile = Resources.Load("Tiles", typeof(TextAsset)) as TextAsset;
        lines = tileTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int[] tileKeys = new int[lines.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            int assetID = int.Parse(lines[i].Substring(0, 8), NumberStyles.HexNumber);
            tileKeys[i] = assetID;
            lines[i] = lines[i].Substring(9);
            AssetDB.AddAssetID(assetID, lines[i]);
        }
        // add a collection by category for filtering lookups
        assetPathListingByType.Add(AssetRefType.Tile, new List<string>(lines));
        assetKeyListingByType.Add(AssetRefType.Tile, new List<int>(tileKeys));
        Resources.UnloadAsset(tileTextFile);
    }

    /// <summary>
    /// Logs and keeps the existing path on a duplicate ID. The duplicate's path and ID still stay
    /// in that category's listing arrays, because those are built from the full lines.
    /// </summary>
    private static void AddAssetID(int assetID, string path)
    {
        if (assetPathsByID.ContainsKey(assetID))
        {
            Debug.LogError("Duplicate asset ID: " + assetID + " " + assetPathsByID[assetID] + " <-> " + path);
            return;
        }
        assetPathsByID.Add(assetID, path);
    }

    /// <summary>
    /// Each line is a name, then '&gt;', then a hex ID taken after the last '&gt;'. "Old
    /// Sword&gt;0000001A" gives "Old Sword" mapped to 26. A repeated name throws from
    /// Dictionary.Add, and a line without '&gt;' throws.
    /// </summary>
    public static void LoadIdConversionTable()
    {
        oldIDConvertsionTable = new Dictionary<string, int>();
        TextAsset oldIDsTextFile = Resources.Load("IDConversion", typeof(TextAsset)) as TextAsset;
        string[] lines = oldIDsTextFile.text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            int lastGTPos = lines[i].LastIndexOf(">");
            int assetID = int.Parse(lines[i].Substring(lastGTPos + 1), NumberStyles.HexNumber);
            string displayName = lines[i] = lines[i].Substring(0, lastGTPos);
            oldIDConvertsionTable.Add(displayName, assetID);
        }
    }

    /// <summary>
    /// Falls back to searching the scene when Awake has not run yet; returns null if no AssetDB
    /// exists.
    /// </summary>
    public static AssetDB GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<AssetDB>();
        }
        return instance;
    }

    private void Awake()
    {
        // Marked persistent before the duplicate check, so the surviving first instance carries
        // across scene loads while extras are destroyed.
        AssetDB.DontDestroyOnLoad(gameObject);
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        Debug.Log("ItemDatabase Awake");
        // Item data is loaded from the multiplayer folder by default.
        LoadItemPrefabs();
        poolPosition = transform.Find("PooledInstances");

        // Loaded here so GetPrefab by ID, which does no lazy loading, finds the table.
        AssetDB.LoadAssetDictionary();
    }

    /// <summary>
    /// Empties the prefab cache and all pools, then destroys every Item below this object.
    /// </summary>
    public void CleanUp()
    {
        prefabInstances.Clear();
        ClearCache();
        Item[] items = GetComponentsInChildren<Item>();
        foreach (Item item in items)
        {
            // Unparents each item before Destroy, which Unity defers to the end of the frame, so
            // the item leaves this hierarchy immediately.
            item.gameObject.transform.parent = null;
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Replaces the shared item table with every ItemHolder found under Items_SP or Items_MP; null,
    /// zero-ID and duplicate entries are skipped by AddItemToDB.
    /// </summary>
    public static void LoadItemPrefabs(bool loadSPItemsOnly = false)
    {
        AssetDB.itemDatabase = new Dictionary<int, ItemData>();
        ItemHolder[] data = Resources.LoadAll<ItemHolder>(loadSPItemsOnly ? "Items_SP" : "Items_MP");
        Debug.Log("ItemDatabase " + data.Length + " items found");
        foreach (ItemHolder holder in data)
        {
            AddItemToDB(holder.itemData);
        }
    }

    /// <summary>
    /// Coroutine that prefills pools for every special effect, effect sequence and projectile ID.
    /// It yields one frame whenever the shared loading timer passes Utilities.loadingbatchTime,
    /// which spreads the instantiation across frames.
    /// </summary>
    public IEnumerator InitEffectPools()
    {
        // Must come first: InitializePool adds stacks with Dictionary.Add, which would throw for
        // an ID that already has one.
        ClearCache();
        System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
        timer.Start();
        Utilities.loadingTimer.Start();

        int[] allEffects = AssetDB.GetAssetKeyListingForType(AssetRefType.SpecialFX);
        foreach (int effectID in allEffects)
        {
            InitializePool<SpecialEffect>(effectID);
            if(Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime)
            {
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }
        int[] allSequences = AssetDB.GetAssetKeyListingForType(AssetRefType.SpecialFXSequence);
        foreach (int effectID in allSequences)
        {
            InitializePool<SpecialEffectSequence>(effectID);
            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime)
            {
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }
        int[] projectiles = AssetDB.GetAssetKeyListingForType(AssetRefType.Projectile);
        foreach (int projectileID in projectiles)
        {
            InitializePool<Projectile>(projectileID);
            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime)
            {
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }
        // The local stopwatch measures the whole run, including frames spent waiting.
        Debug.Log("InitEffectPools perf: " + timer.ElapsedMilliseconds);
    }

    /// <summary>
    /// Ignores null; logs and skips a zero ID or an ID already present, keeping the first item
    /// registered.
    /// </summary>
    public static void AddItemToDB(ItemData data)
    {
        if (data == null)
        {
            return;
        }
        if (data.assetID == AssetDB.ASSET_ID_NONE)
        {
            Debug.LogError("Missing item ID: " + data.displayProps.displayName);
            return;
        }
        if (AssetDB.itemDatabase.ContainsKey(data.assetID))
        {
            Debug.LogError("Duplicate item ID: " + data.assetID + "\n" + data.displayProps.displayName + ":" + AssetDB.itemDatabase[data.assetID].displayProps.displayName);
            return;
        }
        AssetDB.itemDatabase.Add(data.assetID, data);
    }

    /// <summary>
    /// Returns null for unknown IDs and logs them in hex only inside the editor; 26 prints as
    /// "0000001A".
    /// </summary>
    public ItemData FindItemData(int assetID)
    {
        if (AssetDB.itemDatabase.ContainsKey(assetID))
        {
            return AssetDB.itemDatabase[assetID];
        }
        if (Application.isEditor)
        {
            Debug.Log("Item not found " + assetID.ToString("X8"));
        }
        return null;
    }

    /// <summary>
    /// Instantiates an item for each entry flagged showInArmory via Utilities.LoadItem. Sorting is
    /// by type, then weapon category, skill, caliber and cost per unit.
    /// </summary>
    public List<Item> GetArmoryItems()
    {
        List<Item> items = new List<Item>();
        foreach (ItemData itemData in AssetDB.itemDatabase.Values)
        {
            if (!itemData.collectibleProps.showInArmory)
            {
                continue;
            }
            items.Add(Utilities.LoadItem(itemData.assetID));
        }
        return items.OrderBy(x => x.itemData.itemType).ThenBy(x => x.itemData.weaponDefinition.category).ThenBy(x => x.itemData.weaponDefinition.usedSkill).ThenBy(x => x.itemData.ammoProps.caliber).ThenBy(x => x.itemData.collectibleProps.costPerUnit).ToList();
    }

    /// <summary>
    /// Reloads items if the table is empty. The cached array is rebuilt only when the item count
    /// changes, so a reload that keeps the same count returns the earlier names.
    /// </summary>
    public string[] GetAllDisplaynames()
    {
        if (AssetDB.itemDatabase == null || AssetDB.itemDatabase.Count == 0)
        {
            LoadItemPrefabs();
        }
        if (itemDisplaynames == null || itemDisplaynames.Length != AssetDB.itemDatabase.Count)
        {
            itemDisplaynames = new string[AssetDB.itemDatabase.Count];
            int i = 0;
            foreach (ItemData data in AssetDB.itemDatabase.Values)
            {
                // Entries read "itemType/displayName", in dictionary order so they line up with
                // GetAllItemKeys.
                itemDisplaynames[i++] = data.itemType + "/" + data.displayProps.displayName;
            }
        }
        return itemDisplaynames;
    }

    /// <summary>
    /// Same count-based caching as GetAllDisplaynames; Keys and Values of one unchanged dictionary
    /// enumerate in matching order.
    /// </summary>
    public int[] GetAllItemKeys()
    {
        if (AssetDB.itemDatabase == null || AssetDB.itemDatabase.Count == 0)
        {
            LoadItemPrefabs();
        }
        if (itemKeys == null || itemKeys.Length != AssetDB.itemDatabase.Count)
        {
            itemKeys = new int[AssetDB.itemDatabase.Count];
            AssetDB.itemDatabase.Keys.CopyTo(itemKeys, 0);
        }
        return itemKeys;
    }

    /// <summary>
    /// Copies the item data without instantiating anything and sorts by type, skill, caliber and
    /// cost, leaving out weapon category.
    /// </summary>
    public List<ItemData> GetAllItems()
    {
        List<ItemData> list = new List<ItemData>();
        list.AddRange(AssetDB.itemDatabase.Values);
        return list.OrderBy(x => x.itemType).ThenBy(x => x.weaponDefinition.usedSkill).ThenBy(x => x.ammoProps.caliber).ThenBy(x => x.collectibleProps.costPerUnit).ToList();
    }

    /// <summary>
    /// Every item except DefaultBody, in the same order as GetAllItems.
    /// </summary>
    public List<ItemData> GetEditorArmoryItems()
    {
        List<ItemData> items = new List<ItemData>();
        foreach (ItemData itemData in AssetDB.itemDatabase.Values)
        {
            if (itemData.itemType == ItemType.DefaultBody)
            {
                continue;
            }
            items.Add(itemData);
        }
        return items.OrderBy(x => x.itemType).ThenBy(x => x.weaponDefinition.usedSkill).ThenBy(x => x.ammoProps.caliber).ThenBy(x => x.collectibleProps.costPerUnit).ToList();
    }

    public List<ItemData> FindAllItemsOfType(ItemType itemType)
    {
        List<ItemData> items = new List<ItemData>();
        foreach (ItemData itemData in AssetDB.itemDatabase.Values)
        {
            if (itemData.itemType == itemType)
            {
                items.Add(itemData);
            }
        }
        return items;
    }

    /// <summary>
    /// The cache is keyed only by path, ignoring case, so an entry may have been loaded for another
    /// type. On a hit it is returned as T, or T is fetched from the cached GameObject or from the
    /// cached component's GameObject. Failed loads are not cached, so each call retries
    /// Resources.Load and logs again.
    /// </summary>
    public T GetPrefab<T>(string assetPath) where T : UnityEngine.Object
    {
        if (assetPath == null || assetPath.Length == 0)
        {
            return null;
        }
        if (prefabInstances.ContainsKey(assetPath))
        {
            UnityEngine.Object prefab = prefabInstances[assetPath];
            if (prefab is T)
            {
                return (prefab as T);
            } else if (prefab is GameObject)
            {
                return Utilities.GetCachedComponent<T>(prefab as GameObject);
            }
            if (prefab is Component)
            {
                return Utilities.GetCachedComponent<T>((prefab as Component).gameObject);
            }
            return null;
        }
        // Only loads of type T are tried, so the same path can miss for one type and hit for
        // another.
        UnityEngine.Object resource = Resources.Load(assetPath, typeof(T));
        if (resource != null)
        {
            prefabInstances.Add(assetPath, resource);
            return resource as T;
        }
        Debug.LogError("Missing asset: " + assetPath);
        return null;
    }

    /// <summary>
    /// Uses assetPathsByID without loading it, so the table must already exist. ASSET_ID_NONE
    /// returns null silently, while unknown IDs are logged in hex.
    /// </summary>
    public T GetPrefab<T>(int assetID) where T : UnityEngine.Object
    {
        if (assetID == AssetDB.ASSET_ID_NONE)
        {
            return null;
        }
        if (assetPathsByID.ContainsKey(assetID))
        {
            string path = assetPathsByID[assetID];
            return GetPrefab<T>(path);
        }
        Debug.LogError("Missing Asset ID " + assetID.ToString("X8"));
        return null;
    }

    /// <summary>
    /// Always instantiates a new copy, unlike GetPooledInstance. The copy is still registered so it
    /// can later be returned to a pool.
    /// </summary>
    public GameObject CreateInstance<T>(int assetID, Vector3 pos, Quaternion rot) where T : Component
    {
        T prefab = this.GetPrefab<T>(assetID);
        if (prefab != null)
        {
            GameObject newGO = (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject, pos, rot);
            usedPoolInstances.Add(newGO, assetID);
            // Makes sure a stack exists so ReturnPooledInstance can push to it; InitializePool for
            // this ID would then throw on the duplicate key.
            if (!poolInstances.ContainsKey(assetID))
            {
                poolInstances.Add(assetID, new Stack<GameObject>());
            }
            return newGO;
        }
        Debug.LogError("Missing prefab: " + assetID);
        return null;
    }

    /// <summary>
    /// Reuses an idle copy when the ID's stack has one, and otherwise instantiates from the prefab.
    /// Either way the object is recorded for return.
    /// </summary>
    public GameObject GetPooledInstance<T>(int assetID, Vector3 pos, Quaternion rot) where T : Component
    {
        if (poolInstances.ContainsKey(assetID) && poolInstances[assetID].Count > 0)
        {
            GameObject newGO = poolInstances[assetID].Pop();
            // Detaches the copy from the pool parent before placing it, so pos and rot are world
            // values.
            newGO.transform.parent = null;
            newGO.transform.position = pos;
            newGO.transform.rotation = rot;
            newGO.SetActive(true);
            usedPoolInstances.Add(newGO, assetID);
            return newGO;
        }
        T prefab = GetPrefab<T>(assetID); 
        if (prefab != null)
        {
            GameObject newGO = (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject, pos, rot); 
            usedPoolInstances.Add(newGO, assetID);
            if (!poolInstances.ContainsKey(assetID))
            {
                poolInstances.Add(assetID, new Stack<GameObject>());
            }
            return newGO;
        }
        Debug.LogError("Missing prefab: " + assetID);
        return null;
    }

    /// <summary>
    /// Tracked objects go back on their asset's stack, parked at the pool parent and deactivated;
    /// anything else is destroyed.
    /// </summary>
    public void ReturnPooledInstance(GameObject instance)
    {
        if (usedPoolInstances.ContainsKey(instance))
        {
            poolInstances[usedPoolInstances[instance]].Push(instance);
            usedPoolInstances.Remove(instance);
            instance.transform.parent = poolPosition;
            instance.transform.localPosition = Vector3.zero;
            instance.SetActive(false);
        }
        else
        {
            Destroy(instance);
        }
    }
    /// <summary>
    /// Prefabs tagged "Not cached" get no stack here; their first GetPooledInstance creates an
    /// empty one instead. Needs poolPosition, which Awake sets. Also needs no existing stack for
    /// the ID, because Dictionary.Add throws on a repeat key.
    /// </summary>
    public void InitializePool<T>(int assetID) where T : Component
    {
        T prefab = GetPrefab<T>(assetID);
        if (prefab != null && prefab.gameObject.tag != "Not cached")
        {
            Stack<GameObject> pool = new Stack<GameObject>(POOL_SIZE);
            for (int i = 0; i < POOL_SIZE; i++)
            {
                // Copies are spawned at the pool parent and parented to it, then kept inactive
                // until handed out.
                GameObject newGO = (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject, poolPosition.position, Quaternion.identity); newGO.transform.parent = poolPosition;
                newGO.SetActive(false);
                pool.Push(newGO);
            }
            poolInstances.Add(assetID, pool);
        }
    }

    /// <summary>
    /// Destroys idle and handed-out copies alike and empties both tables; the null checks skip
    /// objects Unity has already destroyed.
    /// </summary>
    public void ClearCache()
    {
        foreach (int key in poolInstances.Keys)
        {
            Stack<GameObject> pool = poolInstances[key];
            while (pool.Count > 0)
            {
                GameObject go = pool.Pop();
                if (go != null)
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
        }
        poolInstances.Clear();
        foreach (GameObject go in usedPoolInstances.Keys)
        {
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
        }
        usedPoolInstances.Clear();
    }

    /// <summary>
    /// Scans every DecorationID value and keeps those whose DecorationData attribute has the given
    /// category.
    /// </summary>
    public List<DecorationID> GetDecorationsForCategory(DecorationCategory category)
    {
        List<DecorationID> decs = new List<DecorationID>();
        DecorationID[] allDecorations = Utilities.GetEnumValues<DecorationID>();
        foreach(DecorationID decID in allDecorations)
        {
            if(Utilities.GetEnumAttribute<DecorationID,DecorationData>(decID).category == category)
            {
                decs.Add(decID);
            }
        }
        return decs;
    }

    /// <summary>
    /// Clones the template for the sound type, using the Other3D template for types with no case,
    /// at the parent's position and rotation. The clone is then parented so it follows the parent.
    /// </summary>
    public AudioSource CreateAudioSource(GameObject parent, SoundType soundType, float range = -1.0f)
    {
        AudioSource template = null;
        switch (soundType) {
            case SoundType.Weapon_attack:
                template = weaponAttackSoundTemplate;
                break;
            case SoundType.Weapon_reload:
                template = weaponReloadSoundTemplate;
                break;
            case SoundType.Impact:
                template = impactSoundTemplate;
                break;
            case SoundType.Other3D:
                template = other3DSoundTemplate;
                break;
            case SoundType.Other2D:
                template = other2DSoundTemplate;
                break;
            case SoundType.AmbientEffect:
                template = ambient3DSoundTemplate;
                break;
            case SoundType.AmbientMusic:
                template = ambientMusicTemplate;
                break;
            case SoundType.MenuMusic:
                template = menuMusicTemplate;
                break;
            case SoundType.MenuAmbient:
                template = menuAmbientTemplate;
                break;
            default:
                template = other3DSoundTemplate;
                break;
        }
        GameObject newGO = (GameObject)Instantiate(template.gameObject, parent.transform.position, parent.transform.rotation);
        AudioSource newSource = newGO.GetComponent<AudioSource>();
        // -1 is the "no range" marker: a range of 30 sets maxDistance to 30, and the default keeps
        // the template's value.
        if (range != -1f) {
            newSource.maxDistance = range;
        } else {
            newSource.maxDistance = template.maxDistance;
        }
        newGO.transform.parent = parent.transform;
        return newSource;
    }
    	
    /// <summary>
    /// Makes an unused random ID and registers it with the given path. A non-empty path is also
    /// appended to the type's path listing, but not to its key listing. The type must have a
    /// listing, which after LoadAssetDictionary means one of the eight loaded categories.
    /// </summary>
    public static int GetNewAssetID(AssetRefType type, string assetPath = "")
    {
        if (assetPathsByID == null)
        {
            LoadAssetDictionary();
        }
        // Puts 15 minus the type's value in the top four bits; a type with value 2 gives 13 << 28,
        // which is 0xD0000000.
        int prefix = (15 - (int)type) << 28;
        int randomId = 0;
        do
        {
            // Range excludes the upper bound, so the low part is 1 to 2^24 - 1 and bits 24 to 27
            // stay zero.
            randomId = UnityEngine.Random.Range(1, (int)Mathf.Pow(2, 24));
            randomId |= prefix;
        }
        while (assetPathsByID.ContainsKey(randomId));
        assetPathsByID.Add(randomId, assetPath);
        if (assetPath != null && assetPath.Length > 0)
        {
            assetPathListingByType[type].Add(assetPath);
        }
        return randomId;
    }
}
