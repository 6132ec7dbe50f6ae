/*
 * Finds, downloads, reads and writes game maps, campaigns and save games, and builds a loaded map
 * into the running scene. Map data comes from three places. The first is a built-in index read
 * from resources in Awake. The second is workshop items that DownloadMap fetches through SteamUGC
 * and the OnDownloadItemResult queue. The third is folders under the game's data path for the
 * user's maps, campaigns, templates and saves. OpenMap and LoadSave start DoOpenMap and DoLoadSave
 * as throwing coroutines that rebuild terrain, tiles, entities, occlusion groups, minimap meshes
 * and the navmesh while moving LoadingScreenUI.progress upward, yielding a frame whenever
 * Utilities.loadingTimer passes Utilities.loadingbatchTime. The static folder paths are set only
 * in Awake, so the static write methods need an Awake to have run first, and the static
 * currentMapLoadingRoutine marks the load whose error handler may still recover.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;

using Debug = UnityEngine.Debug;

using Steamworks;

using uint64 = System.UInt64;
using uint32 = System.UInt32;

[Serializable]
public class MapCache : MonoBehaviour {
    /// <summary>
    /// Published IDs below this value name built-in maps shipped in resources; DownloadMap and
    /// DoLoadSave use it to choose between the Official and UGC locations, e.g. 42 counts as
    /// built-in and 1000 does not.
    /// </summary>
    public static ulong OFFICIAL_MAP_THRESHOLD = 1000;

    /// <summary>
    /// Root of the user's maps, ending in a directory separator so file names can be appended
    /// directly; each campaign has its own subfolder here.
    /// </summary>
    public static string MAPDATAFOLDER;
    /// <summary>
    /// The ".Temp" subfolder of MAPDATAFOLDER; WriteOwnedMapFile creates it and the campaign
    /// listing methods skip it.
    /// </summary>
    public static string TEMPMAPDATAFOLDER;
    /// <summary>
    /// Unlike the two map folders this path has no trailing separator, so WriteSaveData adds one
    /// before the file name.
    /// </summary>
    public static string SAVEDATAFOLDER;
    /// <summary>
    /// Every tile and entity GameObject created by the last DeserializeLevel, with the active
    /// terrain as the first element; cleared at the start of each level build.
    /// </summary>
    public static List<GameObject> objectInstances = new List<GameObject>();

    /// <summary>
    /// Coroutine of the map or save load in progress, or null. The error handlers in OpenMap and
    /// LoadSave only clean up while it is non-null, and CancelOpenMap stops and clears it.
    /// </summary>
    private static Coroutine currentMapLoadingRoutine = null;

    /// <summary>
    /// Steam callback registration made in OnEnable; it routes each finished workshop download to
    /// OnDownloadItemResult.
    /// </summary>
    protected Callback<DownloadItemResult_t> m_DownloadItemResult;
    /// <summary>
    /// Download results not yet claimed by a waiting DownloadMap; OnDownloadItemResult appends them
    /// and DownloadMap removes the one it matches.
    /// </summary>
    private List<DownloadItemResult_t> downloadResults = new List<DownloadItemResult_t>();
    /// <summary>
    /// Built-in maps parsed in Awake, in file order; ReadMapData and GetAvailableOfficialMaps look
    /// maps up here.
    /// </summary>
    private List<MapData> officialMapDB = new List<MapData>();

    /// <summary>
    /// Receives the map read from disk once DownloadMap has a successful result.
    /// </summary>
    public delegate void MapDownloadCallback(MapData map);
    public delegate void MapListCallback(MapData[] maps);

    public void OnEnable() {
        // DownloadMap only sees results that arrive through this registration, so the component
        // must be enabled before a download is awaited.
        m_DownloadItemResult = Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);
    }

    public void Awake() {
        // Builds "<dataPath>/MyMaps/" with the platform's separator; the temp and save folders
        // hang off the same data path.
        MAPDATAFOLDER = Application.dataPath + Path.DirectorySeparatorChar + "MyMaps" + Path.DirectorySeparatorChar;
        TEMPMAPDATAFOLDER = Application.dataPath + Path.DirectorySeparatorChar + "MyMaps" + Path.DirectorySeparatorChar + ".Temp" + Path.DirectorySeparatorChar;
        SAVEDATAFOLDER = Application.dataPath + Path.DirectorySeparatorChar + "SaveGames";

        // The built-in map index is a binary TextAsset whose records are read one after another in
        // the loop below.
        TextAsset official = (TextAsset)Resources.Load("OfficialMaps/mapDB", typeof(TextAsset));
        // Any read error ends parsing silently; maps already added stay in officialMapDB and the
        // remaining records are dropped.
        try {
            using (MemoryStream stream = new MemoryStream(official.bytes)) {
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
                    // Records are back to back with no count, so reading goes on until the stream
                    // is used up. A record holds: ulong ID, string name, int game style, string
                    // tips, string description, int min and max players, int difficulty; each
                    // string carries BinaryReader's own length prefix.
                    while (stream.Position < stream.Length) {
                        MapData newMap = new MapData();
                        newMap.publishedFileID = reader.ReadUInt64();
                        // Author and rating are not stored in a record; every built-in entry gets
                        // the same fixed author value and a rating of 5.
                        newMap.author = 76561198368336309;
                        newMap.name = reader.ReadString();
                        newMap.supportedGameStyle = (GameStyleID) reader.ReadInt32();
                        newMap.mapTips = reader.ReadString();
                        newMap.description = reader.ReadString();
                        newMap.recommendedPlayersMin = reader.ReadInt32();
                        newMap.recommendedPlayersMax = reader.ReadInt32();
                        newMap.difficulty = (MapDifficulty) reader.ReadInt32();
                        newMap.rating = 5;
                        newMap.mapDataLocation = MapDataLocation.OfficialMaps;
                        // The preview texture is found by map name, e.g. a map named "Harbor" uses
                        // resource "OfficialMaps/Harbor_preview"; Resources.Load gives null when
                        // it is absent, leaving image null.
                        newMap.image = (Texture2D) Resources.Load("OfficialMaps/" + newMap.name + "_preview", typeof(Texture2D));
                        officialMapDB.Add(newMap);
                    }
                }
            }
        } catch (Exception ) {
        }
        // Frees the raw index asset once parsed; the MapData entries keep the values read from it.
        Resources.UnloadAsset(official);
    }

    /*
     * Gets wether this map can be opened immediately
     * without needing to download it first
     */
    public bool IsUGCMapAvailable(ulong publishedFileID) {
        // Available means installed and not flagged for an update; an item still downloading or
        // pending counts as unavailable.
        EItemState state = (EItemState) SteamUGC.GetItemState((PublishedFileId_t)publishedFileID);
        return (state.HasFlag(EItemState.k_EItemStateInstalled) && !state.HasFlag(EItemState.k_EItemStateNeedsUpdate));
    }

    /*
     * Downloads the map or update the map
     * 
     */
    public bool DownloadUGCMapIfNecessary(ulong publishedFileID) {
        // Returns true when nothing needs starting: the item is already downloading,
        // download-pending, or installed with no update due. Otherwise it starts DownloadMap and
        // returns false.
        EItemState state = (EItemState)SteamUGC.GetItemState((PublishedFileId_t)publishedFileID);

        if (state.HasFlag(EItemState.k_EItemStateDownloading) || state.HasFlag(EItemState.k_EItemStateDownloadPending)) {
            Debug.Log("Already downloading " + publishedFileID);
            return true;
        }

        if (state.HasFlag(EItemState.k_EItemStateInstalled) && !state.HasFlag(EItemState.k_EItemStateNeedsUpdate)) {
            Debug.Log("Already cached " + publishedFileID);
            return true;
        }

        Debug.Log("Not cached " + publishedFileID);
        // With a null callback DownloadMap only fetches the item; a failed result still opens the
        // error dialog.
        StartCoroutine(DownloadMap(publishedFileID, null));
        return false;
    }

    public IEnumerator DownloadMap(ulong publishedFileID, MapDownloadCallback callback) {
        Debug.Log("DownloadMap");
        // The boolean tells whether Steam accepted the request and a DownloadItemResult_t will
        // follow; when it is false no waiting happens and the default error result below is
        // reported.
        bool waitForResult = SteamUGC.DownloadItem((PublishedFileId_t)publishedFileID, true);

        DownloadItemResult_t result = new DownloadItemResult_t();
        // Default used when no result is received, so a refused request ends in the error dialog
        // instead of the callback.
        result.m_eResult = EResult.k_EResultUnexpectedError;
        if (waitForResult) {
            bool gotResult = false;
            // Polls the shared queue every half second until a result for this ID and this app
            // arrives. There is no timeout, so the coroutine keeps waiting while no match comes;
            // results for other IDs stay queued for their own waiters.
            while (!gotResult) {
                Debug.Log("Waiting for result");
                for (int i = 0; i < downloadResults.Count; i++) {
                    DownloadItemResult_t r = downloadResults[i];
                    if (r.m_nPublishedFileId.m_PublishedFileId == publishedFileID) {
                        // A result with the right file ID but another app ID is left in the queue.
                        if(downloadResults[i].m_unAppID == SteamUtils.GetAppID()) {
                            result = downloadResults[i];
                            downloadResults.RemoveAt(i);
                            gotResult = true;
                            Debug.Log("Got result");
                            break;
                        }
                    }
                }
                // This wait also runs once after the match is found, so a successful wait lasts at
                // least half a second.
                yield return new WaitForSeconds(0.5f);
            }
        }
        if(result.m_eResult == EResult.k_EResultOK) {
            if(callback != null) {
                // The callback gets the map after another half-second wait; the location comes
                // from OFFICIAL_MAP_THRESHOLD, e.g. ID 500 reads as OfficialMaps and ID 5000000 as
                // UGC.
                yield return new WaitForSeconds(0.5f);
                callback.Invoke(ReadMapData(publishedFileID < OFFICIAL_MAP_THRESHOLD ? MapDataLocation.OfficialMaps : MapDataLocation.UGC, publishedFileID, string.Empty));
            }
        } else {
            // The localized template has "{ERROR}" replaced by the EResult name, e.g.
            // k_EResultUnexpectedError when no result arrived.
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Room.SteamDownloadFailed").Replace("{ERROR}", result.m_eResult + ""), DialogType.OkMessage);
        }
    }


    /*
     * Gets wether the map is being downloaded from the campaign browser
     */
    public bool IsUGCMapDownloading(ulong publishedFileID) {
        ulong punBytesDownloaded, punBytesTotal;
        if (SteamUGC.GetItemDownloadInfo((PublishedFileId_t)GameManager.GetInstance().currentMapId, out punBytesDownloaded, out punBytesTotal)) {
            return true;
        }
        return false;
    }

    /*
     * Gets the progress from the campaign browser
     */
    public float GetUGCMapDownloadProgress(ulong publishedFileID) {
        ulong punBytesDownloaded, punBytesTotal;
        if (SteamUGC.GetItemDownloadInfo((PublishedFileId_t)GameManager.GetInstance().currentMapId, out punBytesDownloaded, out punBytesTotal)) {
            // Fraction of bytes received, e.g. 512 of 2048 gives 0.25; the 1f factor makes the
            // division floating point since both counts are ulong. -1 means Steam gave no download
            // info.
            return (1f * punBytesDownloaded) / punBytesTotal;
        }
        return -1;
    }

    private void OnDownloadItemResult(DownloadItemResult_t pCallback) {
        // Logs every result, including ones for other apps or IDs nobody waits for.
        Debug.Log("[" + DownloadItemResult_t.k_iCallback + " - DownloadItemResult] - " + pCallback.m_unAppID + " -- " + pCallback.m_nPublishedFileId + " -- " + pCallback.m_eResult);
        // Only queues the result; DownloadMap removes the entry it matches, and unmatched results
        // stay in the list.
        downloadResults.Add(pCallback);
    }

    /*
     * *********************************************************************
     * Methods for reading maps
     * *********************************************************************
     */
    /*
     * Reads the map from the disk. Campaign name is only needed for campaign maps
     */
    public MapData ReadMapData(MapDataLocation location, ulong publishedFileID, String mapName, String campaignName = "") {
        Debug.Log("ReadMapData " + location + " " + publishedFileID + " " + mapName + " " + campaignName);
        MapData map = null;
        // Each case builds a disk path or resource name from location, ID and names. mapName plays
        // no part in the UGC and OfficialMaps cases, and campaignName only matters for the
        // campaign cases.
        switch (location) {
            case MapDataLocation.Templates:
                map = Serialization.DeSerializeMapDataFromFile(MAPDATAFOLDER + Path.DirectorySeparatorChar + "Templates" + Path.DirectorySeparatorChar + mapName + ".map");
                break;
            case MapDataLocation.MyMaps:
                // Example: mapName "Desert" reads MAPDATAFOLDER + "Desert.map".
                map = Serialization.DeSerializeMapDataFromFile(MAPDATAFOLDER + mapName + ".map");
                break;
            case MapDataLocation.MyCampaigns: {
                // Campaign maps sit in a folder named after the campaign, next to
                // "<campaign>.campaign"; e.g. campaign "Ops" and map "M1" read "Ops/M1.map" and
                // "Ops/Ops.campaign".
                map = Serialization.DeSerializeMapDataFromFile(MAPDATAFOLDER + campaignName + Path.DirectorySeparatorChar + mapName + ".map");

                CampaignData cdata = Serialization.DeSerializeCampaignDataFromFile(MAPDATAFOLDER + campaignName + Path.DirectorySeparatorChar + campaignName + ".campaign");
                // A campaign map takes its published ID and author from the campaign file,
                // replacing the values stored in the map.
                map.campaignData = cdata;
                map.publishedFileID = cdata.publishedFileID;
                map.author = cdata.author;
                break;
            }
            case MapDataLocation.UGC: {
                ulong punSizeOnDisk;
                string pchFolder;
                uint punTimeStamp;
                // GetItemInstallInfo gives the workshop item's install folder; the map file there
                // is named just by the published ID, with no extension. If the item is not
                // installed or the file is missing, map stays null.
                if (SteamUGC.GetItemInstallInfo((PublishedFileId_t)publishedFileID, out punSizeOnDisk, out pchFolder, 999, out punTimeStamp) && File.Exists(pchFolder + Path.DirectorySeparatorChar + publishedFileID)) {
                    map = Serialization.DeSerializeMapDataFromFile(pchFolder + Path.DirectorySeparatorChar + publishedFileID);
                    if(map != null) {
                        // CRC-32 of the raw file bytes; DoLoadSave copies it into
                        // GameManager.serverMapCrc.
                        map.crc32 = Crc32.CountCrc(File.ReadAllBytes(pchFolder + Path.DirectorySeparatorChar + publishedFileID));
                    }
                } else {
                    Debug.Log("Not found");
                }
                break;
            }
            case MapDataLocation.UGCCampaign: {
                ulong punSizeOnDisk;
                string pchFolder;
                uint punTimeStamp;
                // Same lookup as UGC, but the install folder holds campaign files: "<mapName>.map"
                // and "<campaignName>.campaign".
                if (SteamUGC.GetItemInstallInfo((PublishedFileId_t)publishedFileID, out punSizeOnDisk, out pchFolder, 999, out punTimeStamp) && File.Exists(pchFolder + Path.DirectorySeparatorChar + mapName + ".map")) {
                    map = Serialization.DeSerializeMapDataFromFile(pchFolder + Path.DirectorySeparatorChar + mapName + ".map");

                    CampaignData cdata = Serialization.DeSerializeCampaignDataFromFile(pchFolder + Path.DirectorySeparatorChar + campaignName + ".campaign");
                    map.campaignData = cdata;
                    map.publishedFileID = cdata.publishedFileID;
                    map.author = cdata.author;

                    if (map != null) {
                        map.crc32 = Crc32.CountCrc(File.ReadAllBytes(pchFolder + Path.DirectorySeparatorChar + mapName + ".map"));
                    }
                } else {
                    Debug.Log("Not found");
                }
                break;
            }
            case MapDataLocation.OfficialMaps:
                // Finds the ID in officialMapDB and deserializes the resource named after that
                // entry, e.g. "OfficialMaps/Harbor". The loop does not stop at a match, so with a
                // duplicated ID the last entry wins; an unknown ID leaves map null.
                for (int i = 0; i < officialMapDB.Count; i++) {
                    if (officialMapDB[i].publishedFileID.Equals(publishedFileID)) {
                        map = Serialization.DeSerializeMapDataFromResources("OfficialMaps/" + officialMapDB[i].name);
                        // Built-in maps report rating 5 and the ID that was asked for, whatever
                        // the resource holds.
                        map.rating = 5;
                        map.publishedFileID = publishedFileID;
                    }
                }

                break;
            case MapDataLocation.OfficialCampaigns:
                map = Serialization.DeSerializeMapDataFromResources("OfficialMaps/" + campaignName + Path.DirectorySeparatorChar + mapName);

                CampaignData ocdata = Serialization.DeSerializeCampaignDataFromResource("OfficialMaps/" + campaignName + Path.DirectorySeparatorChar + campaignName);
                map.campaignData = ocdata;
                map.publishedFileID = ocdata.publishedFileID;
                map.author = ocdata.author;

                map.rating = 5;
                break;
        }
        // Every case ends here, so a case that found no map throws NullReferenceException on this
        // line rather than returning null.
        map.mapDataLocation = location;
        return map;
    }

    /// <summary>
    /// Returns the folder ReadMapData reads for the same location, with a trailing separator.
    /// Built-in locations give a resource path joined with "/" instead of a disk path.
    /// </summary>
    public String GetMapDataFolder(MapDataLocation location, ulong publishedFileID, String campaignName = "") {
        switch (location) {
            case MapDataLocation.Templates: 
                return MAPDATAFOLDER + Path.DirectorySeparatorChar + "Templates" + Path.DirectorySeparatorChar;
            case MapDataLocation.MyMaps: 
                return MAPDATAFOLDER;
            case MapDataLocation.MyCampaigns:
                return MAPDATAFOLDER + campaignName + Path.DirectorySeparatorChar;
            case MapDataLocation.UGC:
            case MapDataLocation.UGCCampaign: {
                ulong punSizeOnDisk;
                string pchFolder;
                uint punTimeStamp;
                if (SteamUGC.GetItemInstallInfo((PublishedFileId_t)publishedFileID, out punSizeOnDisk, out pchFolder, 999, out punTimeStamp)) {
                    return pchFolder + Path.DirectorySeparatorChar;
                }
                break;
            }
            case MapDataLocation.OfficialMaps:
                return "OfficialMaps/";
            case MapDataLocation.OfficialCampaigns:
                return "OfficialMaps/" + campaignName + "/";

        }
        // Reached when the workshop item is not installed or the location matches no case.
        return null;
    }


    /*
     * Writes a map to the disk in binary form.
     */
    public static void WriteOwnedMapFile(MapData map, String destination) {
        // CreateDirectory does nothing when the folder exists, so repeat saves are fine.
        // destination must be a full file path, usually under MAPDATAFOLDER.
        Directory.CreateDirectory(MAPDATAFOLDER);
        Directory.CreateDirectory(TEMPMAPDATAFOLDER);
        Serialization.SerializeMapDataToFile(map, destination);
    }

    /*
     * *********************************************************************
     * Methods for Campaigns
     * *********************************************************************
     */
    /*
     * Reads the campaign from the disk. Campaign name is only needed for campaign maps
     */
    public CampaignData ReadCampaignDefinitionData(MapDataLocation location, ulong publishedFileID, String campaignName = "") {

        // Stays null for locations other than the three campaign ones, and for a workshop campaign
        // that is not installed or lacks "<campaignName>.campaign".
        CampaignData campaignData = null;
        switch (location) {
            case MapDataLocation.MyCampaigns:
                // Example: campaign "Ops" reads MAPDATAFOLDER + "Ops/Ops.campaign".
                campaignData = Serialization.DeSerializeCampaignDataFromFile(MAPDATAFOLDER + campaignName + Path.DirectorySeparatorChar + campaignName + ".campaign");
                break;
            case MapDataLocation.UGCCampaign: {
                Debug.Log("ReadUGCCampaignDefinitionData");
                ulong punSizeOnDisk;
                string pchFolder;
                uint punTimeStamp;
                if (SteamUGC.GetItemInstallInfo((PublishedFileId_t)publishedFileID, out punSizeOnDisk, out pchFolder, 999, out punTimeStamp) && File.Exists(pchFolder + Path.DirectorySeparatorChar + campaignName + ".campaign")) {
                    campaignData = Serialization.DeSerializeCampaignDataFromFile(pchFolder + Path.DirectorySeparatorChar + campaignName + ".campaign");
                } else {
                    Debug.Log("Not found");
                }
                break;
            }
            case MapDataLocation.OfficialCampaigns:
                campaignData = Serialization.DeSerializeCampaignDataFromResource("OfficialMaps/" + campaignName + Path.DirectorySeparatorChar + campaignName);
                break;
        }
        return campaignData;
    }

    public static void WriteCampaignDataFile(CampaignData data) {
        // The folder and file use campaignName with invalid file name characters stripped, matching
        // the map folder that SaveMapAsynch creates.
        Directory.CreateDirectory(MAPDATAFOLDER + Utilities.StripIvalidFilenameCharacters(data.campaignName));
        Serialization.SerializeCampaignDataToFile(data, MAPDATAFOLDER + Utilities.StripIvalidFilenameCharacters(data.campaignName) + Path.DirectorySeparatorChar + Utilities.StripIvalidFilenameCharacters(data.campaignName) + ".campaign");
    }

    /*
     * *********************************************************************
     * Methods for listing maps
     * *********************************************************************
     */
    public MapData[] GetAvailableOfficialMaps(GameStyleID styleFilter) {
        // Returns the officialMapDB entries themselves, not copies, so changing a returned MapData
        // also changes the index. Only maps whose supportedGameStyle equals the filter are
        // included.
        List<MapData> mapsInCurrentAssembly = new List<MapData>();
        for (int i = 0; i < officialMapDB.Count; i++) {
            if (officialMapDB[i].supportedGameStyle == styleFilter) {
                mapsInCurrentAssembly.Add(officialMapDB[i]);
            }
        }
        return mapsInCurrentAssembly.ToArray();
    }

    public MapData[] GetAvailableOwnedMaps(GameStyleID? styleFilter = null, String nameFilter = null) {
        List<MapData> mapsInCurrentAssembly = new List<MapData>();

        // Lists only the .map files directly in MAPDATAFOLDER, not those in campaign subfolders.
        DirectoryInfo di = new DirectoryInfo(MAPDATAFOLDER);
        if (di.Exists) {
            FileInfo[] files = di.GetFiles();
            foreach (var fi in files) {
                try {
                    // The extension compare is exact and case-sensitive, so "X.MAP" is skipped.
                    if (!fi.Extension.Equals(".map")) {
                        continue;
                    }

                    // Only name and location are set and the file is not opened; the full map
                    // comes later from ReadMapData(MyMaps, 0, name). Example: "Desert.map" gives
                    // name "Desert", four characters being cut.
                    MapData map = new MapData();
                    map.name = fi.Name.Substring(0, fi.Name.Length - 4);
                    map.mapDataLocation = MapDataLocation.MyMaps;

                    mapsInCurrentAssembly.Add(map);
                } catch (Exception e) {
                    Debug.LogError("Could not open map " + fi.Name);
                    Debug.LogException(e);
                }
            }
        }
        return mapsInCurrentAssembly.ToArray();
    }

    public MapData[] GetAvailableTemplates() {
        List<MapData> mapsInCurrentAssembly = new List<MapData>();

        // Same listing as GetAvailableOwnedMaps, for the Templates subfolder.
        DirectoryInfo di = new DirectoryInfo(MAPDATAFOLDER + Path.DirectorySeparatorChar + "Templates");
        if (di.Exists) {
            FileInfo[] files = di.GetFiles();
            foreach (var fi in files) {
                try {
                    if (!fi.Extension.Equals(".map")) {
                        continue;
                    }

                    MapData map = new MapData();
                    map.name = fi.Name.Substring(0, fi.Name.Length - 4);
                    map.mapDataLocation = MapDataLocation.Templates;

                    mapsInCurrentAssembly.Add(map);
                } catch (Exception e) {
                    Debug.LogError("Could not open map " + fi.Name);
                    Debug.LogException(e);
                }
            }
        }
        return mapsInCurrentAssembly.ToArray();
    }

    /// <summary>
    /// Goes one level into each folder of MAPDATAFOLDER except Templates and .Temp, treating each
    /// folder as a campaign.
    /// </summary>
    public MapData[] GetAvailableCampaignMaps() {
        List<MapData> mapsInCurrentAssembly = new List<MapData>();

        DirectoryInfo di = new DirectoryInfo(MAPDATAFOLDER);
        if (di.Exists) {
            foreach (DirectoryInfo cdi in di.GetDirectories()) {
                if (cdi.Name == "Templates" || cdi.Name == ".Temp") {
                    continue;
                }
                FileInfo[] files = cdi.GetFiles();
                foreach (var fi in files) {
                    try {
                        if (!fi.Extension.Equals(".map")) {
                            continue;
                        }
                        MapData map = new MapData();
                        map.name = fi.Name.Substring(0, fi.Name.Length - 4);

                        // A fresh CampaignData holding only the folder name, which
                        // ReadMapData(MyCampaigns, ...) later needs as campaignName.
                        map.campaignData = new CampaignData();
                        map.campaignData.campaignName = cdi.Name;

                        map.mapDataLocation = MapDataLocation.MyCampaigns;

                        mapsInCurrentAssembly.Add(map);
                    } catch (Exception e) {
                        Debug.LogError("Could not open map " + fi.Name);
                        Debug.LogException(e);
                    }
                }
            }
        }
        return mapsInCurrentAssembly.ToArray();
    }

    /// <summary>
    /// One entry per .campaign file found in a campaign folder; the entry describes the campaign,
    /// not a single map.
    /// </summary>
    public MapData[] GetAvailableCampaigns() {
        List<MapData> mapsInCurrentAssembly = new List<MapData>();

        DirectoryInfo di = new DirectoryInfo(MAPDATAFOLDER);
        if (di.Exists) {
            foreach(DirectoryInfo cdi in di.GetDirectories()) {
                if (cdi.Name == "Templates" || cdi.Name == ".Temp") {
                    continue;
                }
                FileInfo[] files = cdi.GetFiles();
                foreach (var fi in files) {
                    try {
                        if (!fi.Extension.Equals(".campaign")) {
                            continue;
                        }
                        MapData map = new MapData();
                        // Always reads "<folder>/<folder>.campaign", whatever the found file is
                        // called, so a folder with two .campaign files gives two equal entries. An
                        // exception from a missing or unreadable file is caught below and that
                        // entry is skipped.
                        map.campaignData = ReadCampaignDefinitionData(MapDataLocation.MyCampaigns, 0, cdi.Name);
                        map.name = cdi.Name;

                        // The folder name replaces the stored campaign name, since later reads
                        // find the files by folder name.
                        map.campaignData.campaignName = cdi.Name;
                        map.author = map.campaignData.author;
                        map.publishedFileID = map.campaignData.publishedFileID;

                        mapsInCurrentAssembly.Add(map);
                    } catch (Exception e) {
                        Debug.LogError("Could not open map " + fi.Name);
                        Debug.LogException(e);
                    }
                }
            }
        }
        return mapsInCurrentAssembly.ToArray();
    }

    public void OpenMap(MapData map, bool isLiveGame, System.Action MapLoadedCallBack) {
        // The handler acts only while currentMapLoadingRoutine is set, so an error after
        // CancelOpenMap or a finished load has cleared it is ignored. Otherwise it disconnects,
        // loads the Menu scene unless build index 1 is active, returns the GUI to the lobby and
        // shows the error.
        currentMapLoadingRoutine = CoroutineUtils.StartThrowingCoroutine(this, DoOpenMap(map, isLiveGame, MapLoadedCallBack), (e) => {
            if (currentMapLoadingRoutine != null) {
                Debug.LogException(e);
                currentMapLoadingRoutine = null;

                GameManager.Disconnect();

                //quit game
                if(SceneManager.GetActiveScene().buildIndex != 1) {
                    SceneManager.LoadScene("Menu");
                }
                GUIManager.GetInstance().currentScreen.Close(GUIManager.GUIScreen.lobby, true);
                GUIManager.GetInstance().OpenNextScreen(GUIManager.GetInstance().currentScreen.getScreenEnum(), GUIManager.GUIScreen.lobby);
                GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.MapLoadError") + e.Message);
            }
        });
    }

    /// <summary>
    /// Same start as above, but failures go only to the caller's errorHandler, which does not clear
    /// currentMapLoadingRoutine itself.
    /// </summary>
    public void OpenMap(MapData map, bool isLiveGame, System.Action MapLoadedCallBack, Action<Exception> errorHandler)
    {
        currentMapLoadingRoutine  = CoroutineUtils.StartThrowingCoroutine(this, DoOpenMap(map, isLiveGame, MapLoadedCallBack), errorHandler);
    }

    public void CancelOpenMap()
    {
        Debug.Log("CancelOpenMap ");
        // Clearing the field along with stopping the routine makes any late error handler skip its
        // recovery.
        if(currentMapLoadingRoutine != null)
        {
            StopCoroutine(currentMapLoadingRoutine);
            currentMapLoadingRoutine = null;
        }
    }

    /// <summary>
    /// Runs the load in fixed order: empty scene, item prefabs, campaign texts, terrain, tiles and
    /// entities, minimap mesh, navmesh, effect pools, side cover, memory cleanup, shaders. Each
    /// nested step runs as a throwing coroutine whose error is stored and rethrown, so this
    /// routine's own handler sees it.
    /// </summary>
    public IEnumerator DoOpenMap(MapData map, bool isLiveGame, System.Action MapLoadedCallBack) {
        Debug.Log("Loading level " + map.name);
        Exception thrownError = null;
        
        Stopwatch timer = new Stopwatch();
        timer.Start();
        Stopwatch timer2 = new Stopwatch();
        timer2.Start();

        // The first yield comes before any work, so OpenMap has already stored the returned
        // Coroutine when a later step throws and its handler's guard passes.
        yield return null;
        // Resets the time scale even when a caller such as DoLoadSave has frozen time; DoLoadSave
        // sets its own value again at its end.
        Time.timeScale = 1;

        LoadingScreenUI.progress = 0;
        Utilities.ClearCachedComponents();
        // Loading EmptyScene replaces the current scene; Terrain, SideCover, NavMeshSurface and
        // OcclusionData are all looked up after this load.
        AsyncOperation async = SceneManager.LoadSceneAsync("EmptyScene");
        yield return async;
        Debug.Log("Scene loaded in " + timer2.ElapsedMilliseconds + " ms ");
        timer2.Reset();
        timer2.Start();
        
        LoadingScreenUI.progress = 1;
        LoadingScreenUI.message = "Loading map";

        yield return null;
        GC.Collect();

        yield return null;
        // Done before DeserializeLevel, which looks prefabs up in AssetDB; the map's own item
        // definitions are added on top of the loaded item prefabs.
        AssetDB.LoadItemPrefabs(map.supportedGameStyle == GameStyleID.CampaignMission);
        foreach (ItemData item in map.itemDefinitions) {
            AssetDB.AddItemToDB(item);
        }
        LoadingScreenUI.progress = 2;
        Debug.Log("Items loaded in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();
        
        yield return null;
        if (map.supportedGameStyle == GameStyleID.CampaignMission) {
            // Campaign missions need campaignData set, since its campaignName is read here.
            Texts.ReadCampaignTexts(map.mapDataLocation, map.publishedFileID, map.campaignData.campaignName, SettingsHolder.currentSettings.selectedLanguage);
        }

        yield return null;
        // The handler stores the exception and the next line rethrows it. thrownError is never
        // reset, but the first rethrow already ends this routine.
        yield return CoroutineUtils.StartThrowingCoroutine(this, LoadTerrainData(map, FindObjectOfType<Terrain>()), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;
        LoadingScreenUI.progress = 10;
        Debug.Log("Terrain loaded in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        GC.Collect();

        yield return null;
        yield return CoroutineUtils.StartThrowingCoroutine(this, DeserializeLevel(map, isLiveGame), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;
        LoadingScreenUI.progress = 80;
        Debug.Log("Tiles and entities loaded in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        GC.Collect();

        yield return CoroutineUtils.StartThrowingCoroutine(this, MakeTerrainMinimapMesh(), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;
        LoadingScreenUI.progress = 82;
        
        yield return null;
        // Navmesh scan progress 0–100 is squeezed into 82–85: 0 gives 82 and 100 gives 85.
        yield return CoroutineUtils.StartThrowingCoroutine(this, Utilities.ScanNavmesh((progress) => LoadingScreenUI.progress = 82 + 3 * progress / 100), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;
        LoadingScreenUI.progress = 85;

        Debug.Log("NavMesh scanned in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        if (!GUIManager.isEditingMap) {
            // Effect pools are built only for play, not in the map editor.
            yield return CoroutineUtils.StartThrowingCoroutine(this, AssetDB.GetInstance().InitEffectPools(), (e)=>{thrownError = e;});
        }
        if (thrownError != null) throw thrownError;
        LoadingScreenUI.progress = 86;
        Debug.Log("Effects pooled in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        GC.Collect();

        yield return null;
        // Needs a SideCover object in the scene; a null from FindObjectOfType throws here.
        FindObjectOfType<SideCover>().MakeSideCover(map);
        LoadingScreenUI.progress = 87;
        Debug.Log("SideCover made in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        // Waiting on UnloadUnusedAssets lets assets left over from the previous scene go before
        // the following GC pass.
        AsyncOperation op = Resources.UnloadUnusedAssets();
        yield return op;
        LoadingScreenUI.progress = 88;

        yield return null;
        GC.Collect();
        LoadingScreenUI.progress = 89;
        Debug.Log("Cleaned memory up in " + timer2.ElapsedMilliseconds + " ms");
        timer2.Reset();
        timer2.Start();

        yield return null;
        yield return null;
        // Shader warm-up runs only in the Windows player.
        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            Shader.WarmupAllShaders();
            Debug.Log("Shaders warmed up in " + timer2.ElapsedMilliseconds + " ms");
            timer2.Reset();
            timer2.Start();

            yield return null;
        }

        // Mission maps capture the PDA map image, and only when a GameManager exists.
        if (GameManager.GetInstance() != null) {
            if (map.supportedGameStyle == GameStyleID.CampaignMission || map.supportedGameStyle == GameStyleID.SoloMission) {
                GUIManager.GetInstance().gameGUI.CapturePDAMapImage();
            }
        }

        GC.Collect();
        LoadingScreenUI.progress = 90;
        // Progress stays at 90 for campaign and solo missions and whenever a tutorial exists; only
        // other maps reach 100 here.
        if (map.supportedGameStyle != GameStyleID.CampaignMission && map.supportedGameStyle != GameStyleID.SoloMission && Tutorial.GetInstance() == null)
        {
            LoadingScreenUI.progress = 100;
        }        

        yield return null;
        Debug.Log("Loading level completed in " + timer.ElapsedMilliseconds + " ms");
        // An exception from the callback is logged, not thrown, so the field below is still
        // cleared and the error handler never sees it; a null callback also ends up in this catch.
        try {
            MapLoadedCallBack.Invoke();
        } catch (Exception e) {
            Debug.LogError("Error in MapLoadedCallBack:");
            Debug.LogException(e);
        }

        // Marks the load finished. DoLoadSave's callback reads the field just before this line and
        // restores it afterwards.
        currentMapLoadingRoutine = null;
    }

    /// <summary>
    /// Rebuilds tiles and entities from mapdata.tilesAndEntities. Outside the editor it also groups
    /// the objects of each occlusion set under a node and static-batches them by material. Progress
    /// runs 10–80.
    /// </summary>
    private IEnumerator DeserializeLevel(MapData mapdata, bool isLiveGame) {
        System.Exception thrownError = null;
        objectInstances.Clear();
        // The terrain goes in first, so objectInstances always starts with it.
        objectInstances.Add(Terrain.activeTerrain.gameObject);

        MapObjects dataHolder = mapdata.tilesAndEntities;

        OcclusionData occlData = FindObjectOfType<OcclusionData>();
        // Maps stored with occlusion sets get that many empty sets before DeserializeTiles adds
        // tiles to them by index.
        if (dataHolder.numOcclusionSets != 0) {
            occlData.InitLoadingDataSets(dataHolder.numOcclusionSets);
        }

        LoadingScreenUI.progress = 10;
        yield return null;

        List<GameObject> tileInstances = new List<GameObject>();
        yield return CoroutineUtils.StartThrowingCoroutine(this, DeserializeTiles(dataHolder.tiles, tileInstances), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;

        yield return null;
        // When no sets exist after loading tiles, the occlusion data is built by scanning the
        // scene instead, with scan progress mapped onto 40–50.
        if (occlData.dataSets == null || occlData.dataSets.Count == 0) {
            yield return CoroutineUtils.StartThrowingCoroutine(this, OcclusionData.GetInstance().Scan((progress) => LoadingScreenUI.progress = 40 + 10 * progress / 100), (e)=>{thrownError = e;});
        }
        if (thrownError != null) throw thrownError;

        // Only called when sets were prepared above.
        if (dataHolder.numOcclusionSets != 0) {
            occlData.FinishLoadingObjects();
        }

        LoadingScreenUI.progress = 50;
        yield return null;

        List<GameObject> entityInstances = new List<GameObject>();
        yield return CoroutineUtils.StartThrowingCoroutine(this, DeserializeEntities(dataHolder.entities, mapdata, isLiveGame, entityInstances), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;

        yield return null;
        if (!GUIManager.isEditingMap) {
            GameObject envNode = GameObject.Find("Environment");

            List<OcclusionDataSet> occlDataSets = occlData.dataSets;
            // Created once per call and cleared for each group, so each Combine call only gets
            // that group's elements.
            Dictionary<Material, List<GameObject>> batchesByMaterials = new Dictionary<Material, List<GameObject>>();
            // Group numbers start at 1, giving names such as "OcclusionGroup #1".
            int counter = 1;
            foreach (OcclusionDataSet dataSet in occlDataSets) {
                GameObject setNode = new GameObject("OcclusionGroup #" + counter++);
                setNode.transform.parent = envNode.transform;
                setNode.layer = LayerMask.NameToLayer("OcclusionGroup");
                batchesByMaterials.Clear();
                foreach (GameObject element in dataSet.dataSet) {
                    // Only tile objects are moved under the group node; other objects in a set
                    // keep their parent but are still batched.
                    if (element != null && element.GetComponent<TileMetadata>() != null) {
                        element.transform.parent = setNode.transform;
                    }

                    if (GUIManager.isEditingMap == false) {
                        // Null or destroyed elements are skipped.
                        if (element == null || element.tag == "Not Batched")
                            continue;

                        // limit batches to same material
                        Renderer r = element.GetComponentInChildren<Renderer>();
                        if(r == null) {
                            continue;
                        }
                        
                        // Only the first renderer found decides the batch, so an object whose
                        // children use several materials goes into one list.
                        Material material = r.sharedMaterial;
                        if (!batchesByMaterials.ContainsKey(material)) {
                            batchesByMaterials.Add(material, new List<GameObject>());
                        }
                        batchesByMaterials[material].Add(element);
                    }

                }

                foreach (List<GameObject> elementList in batchesByMaterials.Values) {
                    // Each call combines one material's objects of this group, with setNode as the
                    // static root.
                    StaticBatchingUtility.Combine(elementList.ToArray(), setNode);
                }
            }

            yield return null;
        }


        yield return null;
    }

    // Methods that use the map data
    //=========================================
    // Deserialization

    IEnumerator DeserializeTiles(List<TileInstances> tileInstances, List<GameObject> instances) {
        // Start resumes the shared stopwatch without resetting it, so time left over from an
        // earlier phase can cause an early first yield.
        Utilities.loadingTimer.Start();

        for(int tileIndex = 0; tileIndex < tileInstances.Count; tileIndex++) {
            TileInstances prefabInstances = tileInstances[tileIndex];
            // Tile instances come grouped by prefab asset ID. A group whose prefab AssetDB lacks
            // is skipped whole and logged in 8-digit hex, e.g. 255 logs "000000FF".
            TileMetadata prefab = AssetDB.GetInstance().GetPrefab<TileMetadata>(prefabInstances.assetID);
            if(prefab == null) {
                Debug.LogWarning("Missing tile: " + prefabInstances.assetID.ToString("X8"));
                continue;
            }

            foreach (TileInstance tileInstance in prefabInstances.instances) {
                Transform createdInstance = Instantiate(prefab.transform, tileInstance.position.V3, tileInstance.rotation.Q);

                objectInstances.Add(createdInstance.gameObject);
                instances.Add(createdInstance.gameObject);
                // -1 means the tile belongs to no occlusion set.
                if (tileInstance.occlusionGroupIndex != -1) {
                    OcclusionData.GetInstance().LoadObject(createdInstance.gameObject, tileInstance.occlusionGroupIndex);
                }

                // Yields a frame whenever the batch time is exceeded. Progress is based on the
                // group index, e.g. group 5 of 20 gives 10 + 0.25 × 30 = 17.5, so the bar stays
                // flat within a large group.
                if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                    LoadingScreenUI.progress = 10 + (tileIndex * 1f / tileInstances.Count) * 30;
                    Utilities.loadingTimer.Reset();
                    Utilities.loadingTimer.Start();
                    yield return null;
                }
            }
        }
    }

    IEnumerator DeserializeEntities(List<EntityInstances> entities, MapData mapdata, bool isLiveGame, List<GameObject> instances) {
        Utilities.loadingTimer.Start();

        // Cleared before any entity is made, so the lookup holds only this map's entities;
        // LoadEntityStates later finds scene entities here by ID.
        Entity.usedEntityIDs.Clear();
        for(int entityIndex = 0; entityIndex < entities.Count; entityIndex++) {
            EntityInstances prefabInstances = entities[entityIndex];
            Entity prefab = AssetDB.GetInstance().GetPrefab<Entity>(prefabInstances.assetID);
            if(prefab == null) {
                Debug.LogWarning("Missing entity ID: " + prefabInstances.assetID);
                continue;
            }

            foreach (EntityInstance entityInstance in prefabInstances.instances) {
                Transform createdInstance = Instantiate(prefab.gameObject.transform, entityInstance.position.V3, entityInstance.rotation.Q);

                Entity createdEntity = createdInstance.GetComponent<Entity>();
                createdEntity.entityID = entityInstance.instanceId;

                // With duplicate IDs the first entity keeps the registration; later ones are
                // created but cannot be found by ID.
                if (!Entity.usedEntityIDs.ContainsKey(createdEntity.entityID)) {
                    Entity.usedEntityIDs.Add(createdEntity.entityID, createdEntity);
                }

                try {
                    createdEntity.DeserializeEntity(entityInstance.serializedState, mapdata, isLiveGame);

                    // Entities get InitEntity right away only outside a live game.
                    if (!isLiveGame) {
                        createdEntity.InitEntity();
                    }

                    objectInstances.Add(createdInstance.gameObject);
                    instances.Add(createdInstance.gameObject);
                } catch (Exception e) {
                    // A failed entity is deactivated, stays registered in usedEntityIDs, and is
                    // left out of objectInstances and instances.
                    createdEntity.gameObject.SetActive(false);
                    Debug.LogError("Could not deserialize entity: " + prefab.name);
                    Debug.LogException(e);
                }

                if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                    // Same progress scheme as for tiles, over 50–80.
                    LoadingScreenUI.progress = 50 + (entityIndex * 1f / entities.Count) * 30;
                    Utilities.loadingTimer.Reset();
                    Utilities.loadingTimer.Start();
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Builds a new TerrainData sized for the map, fills it from mapdata.terrainData, and swaps in
    /// a copy of the scene terrain that uses it. A scene without a Terrain skips all of this.
    /// Progress runs 3–9.
    /// </summary>
    public IEnumerator LoadTerrainData(MapData mapdata, Terrain terrain) {
        if (terrain == null)
            yield break;

        TerrainDataHolder data = mapdata.terrainData;
        // Starts from the resolutions, size and splat layers of the scene terrain, in a new
        // object, so the scene's TerrainData asset is left as it is.
        TerrainData newTerrainData = CloneTD(terrain.terrainData);

        LoadingScreenUI.progress = 3;
        yield return null;

        Debug.Log("Setting terrain size" + mapdata.SizeX + "," + mapdata.SizeY + "," + mapdata.SizeZ);
        // Passing null for the Terrain makes ApplySize size only the data and place the
        // surrounding scene objects.
        ApplySize(mapdata, newTerrainData, null);
        LoadingScreenUI.progress = 4;

        yield return null;
        data.LoadData(newTerrainData);
        LoadingScreenUI.progress = 5;

        yield return null;
        if (!GUIManager.isEditingMap) {
            // The map editor skips PruneSplatPalette.
            data.PruneSplatPalette(newTerrainData);
        }
        LoadingScreenUI.progress = 6;

        yield return null;
        // The old terrain is copied, pointed at the new data, and destroyed. Its collider is
        // enabled only in the editor, and the material is instantiated so changes to it do not
        // reach the shared material asset.
        GameObject newTerrain = Instantiate(terrain).gameObject;
        newTerrain.GetComponent<Terrain>().terrainData = newTerrainData;
        newTerrain.GetComponent<TerrainCollider>().terrainData = newTerrainData;
        newTerrain.GetComponent<TerrainCollider>().enabled = GUIManager.isEditingMap;
        newTerrain.GetComponent<Terrain>().materialTemplate = Instantiate(terrain.materialTemplate);
        Destroy(terrain.gameObject);

        // Centers the square terrain on the origin in X and Z and vertically on SizeY. The sizes
        // are integers, so division truncates: SizeX 101, SizeZ 80 and SizeY 31 give (-50, -15,
        // -50).
        newTerrain.transform.position = new Vector3(-(Mathf.Max(mapdata.SizeX,mapdata.SizeZ) / 2), -(mapdata.SizeY / 2), -(Mathf.Max(mapdata.SizeX, mapdata.SizeZ) / 2));
        newTerrain.layer = LayerMask.NameToLayer("Terrain");
        LoadingScreenUI.progress = 8;

        yield return null;
        // Runs after the new terrain exists, so TerrainSurface is initialized against it.
        TerrainSurface.GetInstance().Initialize();

        LoadingScreenUI.progress = 9;
    }

    /// <summary>
    /// Copies only resolutions, size and splat prototypes; heights and alphamaps are not copied.
    /// Detail resolution uses 128 per patch.
    /// </summary>
    TerrainData CloneTD(TerrainData terrainData) {
        TerrainData td = new TerrainData();
        td.SetDetailResolution(terrainData.detailResolution, 128);
        td.heightmapResolution = terrainData.heightmapResolution;
        td.alphamapResolution = terrainData.alphamapResolution;
        td.baseMapResolution = terrainData.baseMapResolution;
        td.size = terrainData.size;
        td.splatPrototypes = terrainData.splatPrototypes;
        return td;
    }

    /// <summary>
    /// Same swap as in LoadTerrainData but keeps the current size and data layout and places the
    /// terrain at height 0. The size here is float, so no truncation.
    /// </summary>
    public void CloneTerrain() {
        Terrain terrain = FindObjectOfType<Terrain>();
        GameObject newTerrain = Instantiate(terrain).gameObject;
        TerrainData newTerrainData = CloneTD(terrain.terrainData);
        newTerrain.GetComponent<Terrain>().terrainData = newTerrainData;
        newTerrain.GetComponent<TerrainCollider>().terrainData = newTerrainData;
        newTerrain.GetComponent<TerrainCollider>().enabled = GUIManager.isEditingMap;
        newTerrain.GetComponent<Terrain>().materialTemplate = Instantiate(terrain.materialTemplate);
        Destroy(terrain.gameObject);

        newTerrain.transform.position = new Vector3(-Mathf.Max(newTerrainData.size.x, newTerrainData.size.z) / 2, 0, -Mathf.Max(newTerrainData.size.x, newTerrainData.size.z) / 2);
        newTerrain.layer = LayerMask.NameToLayer("Terrain");

        TerrainSurface.GetInstance().Initialize();
    }

    /// <summary>
    /// Sizes the terrain data if given and places the terrain if given. It always resizes the
    /// navmesh box and fits the edge projectors, sky collider, kill trigger, globe shadow, camera
    /// bounds and day light to the map. Each GameObject.Find name must exist in the scene, or the
    /// call on its result throws.
    /// </summary>
    public void ApplySize(MapData mapdata, TerrainData terrainData, Terrain terrain) {
        if (terrainData != null) {
            // Twice the map size rounded up to a power of two: SizeX 100 → 200 → 256 and SizeZ 60
            // → 120 → 128, so both maps use the larger, 256.
            int resolutionX = GetNearestResolution(mapdata.SizeX * 2);
            int resolutionZ = GetNearestResolution(mapdata.SizeZ * 2);
            // Unity heightmaps need a power of two plus one, hence 257 for 256.
            terrainData.heightmapResolution = Mathf.Max(resolutionX, resolutionZ) + 1;
            terrainData.SetDetailResolution(Mathf.Max(resolutionX, resolutionZ), 128);
            terrainData.alphamapResolution = Mathf.Max(resolutionX, resolutionZ);
            // The terrain is always square, with side max(SizeX, SizeZ).
            Vector3 size = new Vector3(Mathf.Max(mapdata.SizeX, mapdata.SizeZ), mapdata.SizeY, Mathf.Max(mapdata.SizeX, mapdata.SizeZ));
            terrainData.size = size;

            // Adjust terrain height to zero
            float[,] heights = new float[terrainData.heightmapWidth, terrainData.heightmapHeight];
            for (int i = 0; i < terrainData.heightmapWidth; i++) {
                for (int j = 0; j < terrainData.heightmapHeight; j++) {
                    // 0.5 is the middle of the height range; with the terrain placed at -SizeY/2,
                    // the flat surface sits near world height 0.
                    heights[i, j] = 0.5f;
                }
            }
            terrainData.SetHeights(0, 0, heights);

            // Set terrain texture to the default texture over the whole map
            float[,,] maps = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.splatPrototypes.Length];
            for (int i = 0; i < maps.GetLength(0); i++) {
                for (int j = 0; j < maps.GetLength(1); j++) {
                    // Layer 1, the second splat prototype, gets full weight everywhere; the
                    // palette needs at least two layers or this index is out of range.
                    maps[i, j, 1] = 1f;
                }
            }
            terrainData.SetAlphamaps(0, 0, maps);
        }

        if (terrain != null) {
            // Same centering, with the same integer truncation, as in LoadTerrainData.
            terrain.transform.position = new Vector3(-(Mathf.Max(mapdata.SizeX, mapdata.SizeZ) / 2), -(mapdata.SizeY / 2), -(Mathf.Max(mapdata.SizeX, mapdata.SizeZ) / 2));
        }

        NavMeshSurface navmesh = FindObjectOfType<NavMeshSurface>();
        // The navmesh box is 10 units smaller than the map in X and Z and 2 taller, e.g. 100×30×60
        // becomes 90×32×50, centered on the origin.
        navmesh.size = new Vector3(mapdata.SizeX - 10, mapdata.SizeY + 2 , mapdata.SizeZ - 10);
        navmesh.center = Vector3.zero;

        // The projectors sit on the four map edges; integer division puts them at ±50 for SizeX
        // 101.
        GameObject.Find("MapEdgeProjectorX+").transform.position = new Vector3(mapdata.SizeX / 2, 0, 0);
        GameObject.Find("MapEdgeProjectorX-").transform.position = new Vector3(-mapdata.SizeX / 2, 0, 0);
        GameObject.Find("MapEdgeProjectorZ+").transform.position = new Vector3(0, 0, mapdata.SizeZ / 2);
        GameObject.Find("MapEdgeProjectorZ-").transform.position = new Vector3(0, 0, -mapdata.SizeZ / 2);

        // The clip range covers the full height plus 5 on each side, e.g. SizeY 30 gives -20 to
        // 20.
        GameObject.Find("MapEdgeProjectorX+").GetComponent<Projector>().nearClipPlane = -mapdata.SizeY / 2f - 5;
        GameObject.Find("MapEdgeProjectorX+").GetComponent<Projector>().farClipPlane = mapdata.SizeY / 2f + 5f;
        GameObject.Find("MapEdgeProjectorX-").GetComponent<Projector>().nearClipPlane = -mapdata.SizeY / 2f - 5;
        GameObject.Find("MapEdgeProjectorX-").GetComponent<Projector>().farClipPlane = mapdata.SizeY / 2f + 5f;

        GameObject.Find("MapEdgeProjectorZ+").GetComponent<Projector>().nearClipPlane = -mapdata.SizeY / 2f - 5;
        GameObject.Find("MapEdgeProjectorZ+").GetComponent<Projector>().farClipPlane = mapdata.SizeY / 2f + 5f;
        GameObject.Find("MapEdgeProjectorZ-").GetComponent<Projector>().nearClipPlane = -mapdata.SizeY / 2f - 5;
        GameObject.Find("MapEdgeProjectorZ-").GetComponent<Projector>().farClipPlane = mapdata.SizeY / 2f + 5f;

        // Integer division: SizeZ 95 gives aspect 9.
        GameObject.Find("MapEdgeProjectorX+").GetComponent<Projector>().aspectRatio = mapdata.SizeZ / 10;
        GameObject.Find("MapEdgeProjectorX-").GetComponent<Projector>().aspectRatio = mapdata.SizeZ / 10;
        GameObject.Find("MapEdgeProjectorZ+").GetComponent<Projector>().aspectRatio = mapdata.SizeX / 10;
        GameObject.Find("MapEdgeProjectorZ-").GetComponent<Projector>().aspectRatio = mapdata.SizeX / 10;

        ((BoxCollider)GameObject.Find("MapEdgeProjectorX+").GetComponent<Collider>()).size = new Vector3(mapdata.SizeZ, 8, mapdata.SizeY);
        ((BoxCollider)GameObject.Find("MapEdgeProjectorX-").GetComponent<Collider>()).size = new Vector3(mapdata.SizeZ, 8, mapdata.SizeY);
        ((BoxCollider)GameObject.Find("MapEdgeProjectorZ+").GetComponent<Collider>()).size = new Vector3(mapdata.SizeX, 8, mapdata.SizeY);
        ((BoxCollider)GameObject.Find("MapEdgeProjectorZ-").GetComponent<Collider>()).size = new Vector3(mapdata.SizeX, 8, mapdata.SizeY);

        ((BoxCollider)GameObject.Find("MapEdgeProjectorX+").GetComponent<Collider>()).center = Vector3.zero;
        ((BoxCollider)GameObject.Find("MapEdgeProjectorX-").GetComponent<Collider>()).center = Vector3.zero;
        ((BoxCollider)GameObject.Find("MapEdgeProjectorZ+").GetComponent<Collider>()).center = Vector3.zero;
        ((BoxCollider)GameObject.Find("MapEdgeProjectorZ-").GetComponent<Collider>()).center = Vector3.zero;

        GameObject.Find("SkyCollider").transform.position = new Vector3(0, mapdata.SizeY / 2f, 0);
        ((BoxCollider)GameObject.Find("SkyCollider").GetComponent<Collider>()).size = new Vector3(mapdata.SizeX, 10, mapdata.SizeZ);

        // The kill trigger sits at -SizeY, half a map height below the terrain bottom at -SizeY/2.
        GameObject.Find("BottomKillTrigger").transform.position = new Vector3(0, -mapdata.SizeY, 0);
        ((BoxCollider)GameObject.Find("BottomKillTrigger").GetComponent<Collider>()).size = new Vector3(mapdata.SizeX, 1, mapdata.SizeZ);

        GameObject.Find("GlobeShadow").transform.position = new Vector3(0, -mapdata.SizeY / 2f, 0);

        // Bounds are half-extents around the origin, e.g. a 100×30×60 map gives (50, 15, 30).
        GameObject.Find("IsoCamera").GetComponent<IsoCameraMovement>().bounds = new Vector3(mapdata.SizeX / 2f, mapdata.SizeY / 2f, mapdata.SizeZ / 2f);
        GameObject.Find("DayLightCycle").transform.position = new Vector3(0, mapdata.SizeY / 2f, 0);
    }

    /// <summary>
    /// Smallest power of two, starting at 2, that is at least size, capped at 4096: 200 → 256, 1 →
    /// 2, 5000 → 4096.
    /// </summary>
    private int GetNearestResolution(int size) {
        int resolution = 2;
        while (resolution < size && resolution < 4096) {
            resolution = resolution * 2;
        }
        return resolution;
    }

    //=========================================
    // Serialization

    public IEnumerator SaveMapAsynch(MapData map, Action<List<Exception>> MapSavedCallBack = null) {
        // The save runs an occlusion scan, scene serialization, preview image and terrain step.
        // Each step's exception is collected rather than thrown, the file is written only when no
        // step failed, and the callback always gets the list, which is empty on success.
        Debug.Log("Saving level " + map.name);
        List<Exception> errors = new List<Exception>();
        LoadingScreenUI.progress = 0;
        // Yielding a number makes Unity wait one frame, letting the loading screen show the new
        // progress.
        yield return LoadingScreenUI.progress;

        // Occlusion sets are rebuilt first because SerializeScene reads each tile's containing set
        // and the set count. Progress runs 0–20.
        CoroutineWithData dostuff = new CoroutineWithData(this,
            OcclusionData.GetInstance().Scan((progress) => LoadingScreenUI.progress = 20 * progress / 100),
            (e)=>{errors.Add(e);});
        yield return dostuff.coroutine;

        CoroutineWithData cd = new CoroutineWithData(this,
            SerializeScene(map),
            (e)=>{errors.Add(e);});
        yield return cd.coroutine;

        try {
            // If serialization failed, result may be null or another type; an invalid cast lands
            // in the catch and is reported with the other errors.
            MapObjects dataHolder = (MapObjects)cd.result;
            map.tilesAndEntities = dataHolder;
            LoadingScreenUI.progress = 75;
        } catch (Exception e) {
            errors.Add(e);
        }
        yield return LoadingScreenUI.progress;

        try {
            if (map.image != null) {
                // The preview PNG is compressed and stored in the map; without an image
                // serializedPreviewImage is left untouched.
                map.serializedPreviewImage = CompressionHelper.Compress(map.image.EncodeToPNG());
            }
            LoadingScreenUI.progress = 80;
        }
        catch (Exception e) {
            errors.Add(e);
        }
        yield return LoadingScreenUI.progress;

        try {
            Terrain terrain = FindObjectOfType<Terrain>();
            TerrainDataHolder terrainData = new TerrainDataHolder();
            // Throws when the scene has no Terrain, which is then reported like any other step
            // error.
            terrainData.SaveData(terrain.terrainData);
            map.terrainData = terrainData;
            LoadingScreenUI.progress = 90;
        } catch (Exception e) {
            errors.Add(e);
        }
        yield return LoadingScreenUI.progress;

        try {
            // Campaign maps go to "<campaign>/<map>.map" beside "<campaign>/<campaign>.campaign",
            // all names stripped of invalid file-name characters; other maps go straight into
            // MAPDATAFOLDER.
            if (errors.Count == 0) {
                if (map.supportedGameStyle == GameStyleID.CampaignMission) {
                    Directory.CreateDirectory(MAPDATAFOLDER + Utilities.StripIvalidFilenameCharacters(map.campaignData.campaignName));
                    WriteOwnedMapFile(map, MAPDATAFOLDER + Utilities.StripIvalidFilenameCharacters(map.campaignData.campaignName) + Path.DirectorySeparatorChar + Utilities.StripIvalidFilenameCharacters(map.name) + ".map");
                    WriteCampaignDataFile(map.campaignData);
                } else {
                    WriteOwnedMapFile(map, MAPDATAFOLDER + Utilities.StripIvalidFilenameCharacters(map.name) + ".map");
                }
            }
            // Reported as 100 even when earlier errors kept anything from being written.
            LoadingScreenUI.progress = 100;
        } catch (Exception e) {
            errors.Add(e);
        }
        yield return LoadingScreenUI.progress;

        foreach(Exception e in errors) {
            Debug.LogException(e);
        }

        if (MapSavedCallBack != null) {
            MapSavedCallBack.Invoke(errors);
        }
        yield return LoadingScreenUI.progress;
    }

    /// <summary>
    /// Turns the live scene into MapObjects: tiles grouped per asset ID, and entities grouped per
    /// asset ID with their serialized state. SaveMapAsynch casts cd.result to MapObjects, so the
    /// holder is the last value yielded. Progress runs 25–70.
    /// </summary>
    IEnumerator SerializeScene(MapData map) {
        Debug.Log("Serializing scene. Finding objects...");
        Utilities.loadingTimer.Start();

        TileMetadata[] tilesInScene = FindObjectsOfType<TileMetadata>();
        LoadingScreenUI.progress = 25;
        yield return null;

        Entity[] entitiesInScene = FindObjectsOfType<Entity>();
        LoadingScreenUI.progress = 30;
        yield return null;

        Debug.Log("Serializing scene. Found " + tilesInScene.Length + " tiles and " + entitiesInScene.Length + " entities.");

        Dictionary<int, TileInstances> tileIdCache = new Dictionary<int, TileInstances>();
        List<TileInstances> outputTiles = new List<TileInstances>();
        for (int i = 0; i < tilesInScene.Length; i++) {
            TileMetadata tileMetaDataInstance = tilesInScene[i];
            int assetID = tileMetaDataInstance.assetID;
            string instanceId = tileMetaDataInstance.instance_Id;

            TileInstances tileInstances = null;
            // Tiles without an asset ID or an instance ID are left out of the file.
            if (assetID == AssetDB.ASSET_ID_NONE) {
                Debug.LogWarning("Missing prefab ID on " + tileMetaDataInstance.gameObject);
                continue;
            }

            if (instanceId == null) {
                Debug.LogWarning("Missing instance ID on " + tileMetaDataInstance.gameObject);
                continue;
            }

            // Groups are created in order of first appearance; later tiles with the same asset ID
            // join the existing group.
            if (!tileIdCache.TryGetValue(assetID, out tileInstances)) {
                tileInstances = new TileInstances(assetID);
                tileIdCache.Add(assetID, tileInstances);
                outputTiles.Add(tileInstances);
            }

            TileInstance instance = new TileInstance();
            instance.position.Fill(tileMetaDataInstance.gameObject.transform.position);
            instance.rotation.Fill(tileMetaDataInstance.gameObject.transform.rotation);
            // GetContainingSetIndex's value is narrowed to short; -1 is the "no set" value that
            // DeserializeTiles checks for.
            instance.occlusionGroupIndex = (short)OcclusionData.GetInstance().GetContainingSetIndex(tileMetaDataInstance.gameObject);
            tileInstances.instances.Add(instance);

            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                LoadingScreenUI.progress = 30 + (i * 1f / tilesInScene.Length) * 20;
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }

        Dictionary<int, EntityInstances> entityIdCache = new Dictionary<int, EntityInstances>();
        List<EntityInstances> outputEntities = new List<EntityInstances>();
        // Sorting with EntityPositionSorter makes the saved order come from the sorter, not from
        // FindObjectsOfType.
        Array.Sort(entitiesInScene, new EntityPositionSorter());
        for (int i = 0; i < entitiesInScene.Length; i++) {
            Entity entityInstance = entitiesInScene[i];
            // Items are not written as map entities.
            if (entityInstance is Item) {
                continue;
            }

            int assetID = entityInstance.assetID;
            EntityInstances entityInstances = null;
            if (assetID == AssetDB.ASSET_ID_NONE) {
                Debug.LogWarning("Missing prefab ID on " + entityInstance.gameObject);
                continue;
            }

            if (!entityIdCache.TryGetValue(assetID, out entityInstances)) {
                entityInstances = new EntityInstances(assetID);
                entityIdCache.Add(assetID, entityInstances);
                outputEntities.Add(entityInstances);
            }

            EntityInstance instance = new EntityInstance();
            instance.instanceId = entityInstance.entityID;
            instance.position.Fill(entityInstance.gameObject.transform.position);
            instance.rotation.Fill(entityInstance.gameObject.transform.rotation);

            instance.serializedState = new Dictionary<string, object>();
            try {
                // An entity whose SerializeEntity throws is still saved, with whatever it wrote
                // into the dictionary before failing.
                entityInstance.SerializeEntity(instance.serializedState);
            } catch (Exception e) {
                Debug.LogError("Could not serialize entity " + entityInstance);
                Debug.LogError(e);
            }

            entityInstances.instances.Add(instance);

            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                LoadingScreenUI.progress = 50 + (i * 1f / entitiesInScene.Length) * 20;
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }

        yield return null;
        MapObjects dataHolder = new MapObjects();
        dataHolder.tiles = outputTiles;
        dataHolder.entities = outputEntities;
        // The set count must match the indices stored in the tiles, which is why SaveMapAsynch
        // scans before serializing.
        dataHolder.numOcclusionSets = OcclusionData.GetInstance().dataSets.Count;
        yield return dataHolder;
    }

    /// <summary>
    /// Replaces the terrain's child objects with minimap meshes built from the heightmap. Chunks
    /// are about 32 units, only those overlapping the navmesh box are kept, and terrain holes are
    /// cut out. Each chunk becomes a static MiniMap-layer object with renderer and collider;
    /// progress runs 80–82.
    /// </summary>
    public IEnumerator MakeTerrainMinimapMesh() {
        Exception thrownError = null;
        Utilities.loadingTimer.Start();

        // Clear any old terrain child objects
        foreach (Transform child in Terrain.activeTerrain.gameObject.transform) {
            // Destroy takes effect at the end of the frame, so the yield below lets old minimap
            // objects go before new ones are added.
            GameObject.Destroy(child.gameObject);
        }
        yield return null;

        NavMeshSurface navMeshSurface = FindObjectOfType<NavMeshSurface>();
        List<RasterizationMesh> chunks = new List<RasterizationMesh>();
        // The bounds are the navmesh box centered on the origin, the same box ApplySize sets.
        yield return CoroutineUtils.StartThrowingCoroutine(this, GenerateTerrainChunks(Terrain.activeTerrain, new Bounds(Vector3.zero, navMeshSurface.size), 32, chunks), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;

        for (int chunkIndex = 0; chunkIndex < chunks.Count; chunkIndex++) {
            RasterizationMesh chunk = chunks[chunkIndex];

            GameObject visualizedMesh = new GameObject("TerrainMinimap");
            visualizedMesh.layer = LayerMask.NameToLayer("MiniMap");
            visualizedMesh.transform.parent = Terrain.activeTerrain.gameObject.transform;

            visualizedMesh.isStatic = true;
            MeshFilter meshFilter = visualizedMesh.AddComponent<MeshFilter>();
            MeshRenderer renderer = visualizedMesh.AddComponent<MeshRenderer>();
            MeshCollider collider = visualizedMesh.AddComponent<MeshCollider>();

            Mesh mesh = new Mesh();
            mesh.vertices = chunk.vertices;
            mesh.triangles = chunk.triangles;
            meshFilter.mesh = mesh;

            renderer.material = Resources.Load<Material>("Materials/MinimapTerrain");

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // Normals and bounds are recalculated before the collider gets the mesh.
            collider.sharedMesh = mesh;

            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                LoadingScreenUI.progress = 80 + (chunkIndex * 1f / chunks.Count) * 2;
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }
    }

    /// <summary>
    /// Splits the heightmap into chunks, builds a mesh for each chunk that overlaps bounds, cuts
    /// holes, and appends the chunk to result, yielding between chunks when the batch time is
    /// exceeded.
    /// </summary>
    private IEnumerator GenerateTerrainChunks(Terrain terrain, Bounds bounds, float desiredChunkSize, List<RasterizationMesh> result) {
        // Only each nth sample of the terrain is used
        const int terrainSampleSize = 2;

        TerrainData terrainData = terrain.terrainData;
        if (terrainData == null) {
            throw new System.ArgumentException("Terrain contains no terrain data");
        }

        // Get information about terrain's holes, positions, heightmaps, and dimensions
        TerrainHole[] holes = FindObjectsOfType<TerrainHole>();
        Vector3 offset = terrain.GetPosition();
        int heightmapWidth = terrainData.heightmapWidth;
        int heightmapDepth = terrainData.heightmapHeight;
        float[,] heights = terrainData.GetHeights(0, 0, heightmapWidth, heightmapDepth);
        Vector3 sampleSize = terrainData.heightmapScale;
        // heightmapScale gives world units per sample on X and Z; Y becomes the full terrain
        // height because GetHeights returns values in 0–1.
        sampleSize.y = terrainData.size.y;

        // Calculate the chunk sizes
        int chunkSizeAlongX = Mathf.CeilToInt(Mathf.Max(desiredChunkSize / (sampleSize.x * terrainSampleSize), 12)) * terrainSampleSize;
        // Samples per chunk: desired size over two samples' width, raised to at least 12 steps,
        // times the stride. At 0.5 units per sample, 32 / 1 = 32 steps → 64 samples → 32 units. At
        // 2 units per sample, 32 / 4 = 8 → 12 → 24 samples → 48 units.
        int chunkSizeAlongZ = Mathf.CeilToInt(Mathf.Max(desiredChunkSize / (sampleSize.z * terrainSampleSize), 12)) * terrainSampleSize;

        // Generate individual meshes for each chunk.
        for(int z = 0; z < heightmapDepth; z += chunkSizeAlongZ) {
            for(int x = 0; x < heightmapWidth; x += chunkSizeAlongX) {
                // The last chunk in each direction is cut to what is left, e.g. width 257 with
                // 64-sample chunks leaves a last chunk of 1 sample at x = 256.
                int width = Mathf.Min(chunkSizeAlongX, heightmapWidth - x);
                int depth = Mathf.Min(chunkSizeAlongZ, heightmapDepth - z);

                // The first heights index (x here) maps to world Z and the second (z) to world X,
                // matching the vertex layout in GenerateHeightmapChunk.
                Vector3 chunkMin = offset + new Vector3(z * sampleSize.x, 0, x * sampleSize.z);
                Vector3 chunkMax = offset + new Vector3((z + depth) * sampleSize.x, sampleSize.y, (x + width) * sampleSize.z);
                Bounds chunkBounds = new Bounds();
                chunkBounds.SetMinMax(chunkMin, chunkMax);
                // Chunks wholly outside the box are skipped before any mesh is built.
                if (!chunkBounds.Intersects(bounds)) {
                    continue;
                }

                RasterizationMesh chunk = GenerateHeightmapChunk(heights, sampleSize, offset, x, z, width, depth, terrainSampleSize);
                
                // Exclude terrain holes
                Vector3[] cutVerts;
                int[] cutTris;
                Utilities.CutTerrainNavMesh(holes, chunk.vertices, chunk.triangles, out cutVerts, out cutTris);
                chunk.vertices = cutVerts;
                chunk.triangles = cutTris;

                result.Add(chunk);

                if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                    Utilities.loadingTimer.Reset();
                    Utilities.loadingTimer.Start();
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Builds a grid mesh over every stride-th sample of the chunk, plus one sample at the far edge
    /// clamped to the heightmap, so neighbouring chunks share their border vertices.
    /// </summary>
    private RasterizationMesh GenerateHeightmapChunk(float[,] heights, Vector3 sampleSize, Vector3 offset, int x0, int z0, int width, int depth, int stride) {
        // Some values that will be needed
        int numVerticesPerLine = CeilDivision(width, stride) + 1;
        // For width 64 and stride 2, 32 steps + 1 = 33 vertices per line; for width 1, 1 + 1 = 2,
        // the second being clamped below.
        int numVerticesPerColumn = CeilDivision(depth, stride) + 1;
        int heightsWidth = heights.GetLength(0);
        int heightsDepth = heights.GetLength(1);

        // Generate the vertices
        int numVertices = numVerticesPerLine * numVerticesPerColumn;
        Vector3[] vertices = new Vector3[numVertices];
        for (int z = 0; z < numVerticesPerColumn; z++) {
            for (int x = 0; x < numVerticesPerLine; x++) {
                // Clamping keeps far-edge samples inside the array; x0 256 with stride 2 asks for
                // 258 and gets 256 in a 257-wide heightmap.
                int sampleX = System.Math.Min(x0 + x * stride, heightsWidth - 1);
                int sampleZ = System.Math.Min(z0 + z * stride, heightsDepth - 1);

                // Vertices are stored row by row at index z * numVerticesPerLine + x.
                vertices[z * numVerticesPerLine + x] = new Vector3(
                    sampleZ * sampleSize.x,
                    heights[sampleX, sampleZ] * sampleSize.y,
                    sampleX * sampleSize.z) + offset;
            }
        }

        // Generate the triangles.
        int numTriangles = (numVerticesPerLine - 1) * (numVerticesPerColumn - 1) * 2 * 3;
        // Counts triangle indices, not triangles: two triangles of three indices per grid cell,
        // e.g. 33×33 vertices → 32 × 32 × 6 = 6144.
        int[] triangles = new int[numTriangles];
        int triangleIndex = 0;
        for (int z = 0; z < numVerticesPerColumn - 1; z++) {
            for (int x = 0; x < numVerticesPerLine - 1; x++) {
                // Each cell from (x, z) to (x+1, z+1) is split along that diagonal into two
                // triangles with the same winding.
                triangles[triangleIndex] = z * numVerticesPerLine + x;
                triangles[triangleIndex + 1] = z * numVerticesPerLine + x + 1;
                triangles[triangleIndex + 2] = (z + 1) * numVerticesPerLine + x + 1;
                triangleIndex += 3;

                triangles[triangleIndex] = z * numVerticesPerLine + x;
                triangles[triangleIndex + 1] = (z + 1) * numVerticesPerLine + x + 1;
                triangles[triangleIndex + 2] = (z + 1) * numVerticesPerLine + x;
                triangleIndex += 3;
            }
        }
        RasterizationMesh result = new RasterizationMesh(vertices, triangles, new Bounds());
        result.numVertices = numVertices;
        result.numTriangles = numTriangles;
        result.RecalculateBounds();
        return result;
    }

    private static int CeilDivision(int lhs, int rhs) {
        // Integer ceiling of lhs / rhs for positive values: 5 and 2 give 3, while 4 and 2 give 2.
        return (lhs + rhs - 1) / rhs;
    }

    /*
     * Returns the tileset of the tile with this ID
     */
    TileSet FindTileSetOfTile(int assetID, List<TileSet> availableTileSets, List<TileSet> availableObjects) {
        // Searches floor sets before object sets and returns the first set with a variation of
        // this asset ID; null when none has it.
        foreach (TileSet floorTileSet in availableTileSets) {
            foreach (TileData floorTileData in floorTileSet.tiles) {
                foreach (TileMetadata tileMetaData in floorTileData.variations) {
                    if (assetID.Equals(tileMetaData.assetID)) {
                        return floorTileSet;
                    }
                }
            }
        }
        foreach (TileSet objectTileSet in availableObjects) {
            foreach (TileData objectTileData in objectTileSet.tiles) {
                foreach (TileMetadata tileMetaData in objectTileData.variations) {
                    if (assetID.Equals(tileMetaData.assetID)) {
                        return objectTileSet;
                    }
                }
            }
        }
        return null;
    }


    /*
     * *********************************************************************
     * Methods for listing saves
     * *********************************************************************
     */
    public List<SaveData> GetAvailableSaves() {
        List<SaveData> availableSaves = new List<SaveData>();

        DirectoryInfo di = new DirectoryInfo(SAVEDATAFOLDER);
        if (di.Exists) {
            FileInfo[] files = di.GetFiles();
            foreach (var fi in files) {
                try {
                    // Only ".save" files directly in SAVEDATAFOLDER count; the compare is
                    // case-sensitive.
                    if (!fi.Extension.Equals(".save")) {
                        continue;
                    }
                    SaveData save = Serialization.DeSerializeSaveDataFromFile(fi.FullName);
                    // The name comes from the file name minus ".save" (5 characters) and the date
                    // from the file's last write time, both replacing what the file holds.
                    save.name = fi.Name.Substring(0, fi.Name.Length - 5);
                    save.saveDate = fi.LastWriteTime.Ticks;
                    availableSaves.Add(save);
                } catch (Exception) {
                    Debug.LogError("Could not open save " + fi.Name);
                }
            }
        }


        // Newest first: comparing y with x reverses the order.
        availableSaves.Sort(delegate(SaveData x, SaveData y) {
            return y.saveDate.CompareTo(x.saveDate);
        });
        
        return availableSaves;
    }

    public void LoadSave(SaveData save) {
        // Like OpenMap's handler, this acts only while currentMapLoadingRoutine is set. It also
        // resets the time scale and leaves Photon offline mode, both of which DoLoadSave may have
        // changed, and returns to the main menu.
        currentMapLoadingRoutine = CoroutineUtils.StartThrowingCoroutine(this, DoLoadSave(save), (e) => {
            if (currentMapLoadingRoutine != null) {
                Debug.LogException(e);
                currentMapLoadingRoutine = null;

                GameManager.Disconnect();
                Time.timeScale = 1;
                PhotonNetwork.offlineMode = false;
                if(SceneManager.GetActiveScene().buildIndex != 1) {
                    SceneManager.LoadScene("Menu");
                }
                GUIManager.GetInstance().currentScreen.Close(GUIManager.GUIScreen.MainMenu, true);
                GUIManager.GetInstance().OpenNextScreen(GUIManager.GetInstance().currentScreen.getScreenEnum(), GUIManager.GUIScreen.MainMenu);
                GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.MapLoadError") + e.Message);
            }
        });
    }

    private IEnumerator DoLoadSave(SaveData save) {
        Debug.Log("DoLoadSave");
        // Yields once first, as DoOpenMap does, so that LoadSave has stored this routine before
        // anything below can throw and its error handler's guard lets the recovery run.
        yield return null;
        Exception thrownError = null;

        LoadingScreenUI.isSP = true;
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        LoadingScreenUI.progress = 1;
        LoadingScreenUI.message = string.Empty;
        float storedTimeScale = Time.timeScale;
        // Game time is frozen while the state is rebuilt. storedTimeScale is put back if the
        // routine reaches its end; when it throws, the error handler sets the scale to 1.
        Time.timeScale = 0;

        // With no GameManager, a single-player session is set up: offline mode, a room with an
        // empty name, and a network-instantiated GameManager with a default ServerConfig.
        if (GameManager.GetInstance() == null) {
            if (!PhotonNetwork.offlineMode) {
                PhotonNetwork.Disconnect();
                PhotonNetwork.offlineMode = true;
                PhotonNetwork.CreateRoom(string.Empty);
            }
            PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
            GameManager gm = (GameManager)FindObjectOfType(typeof(GameManager));
            gm.serverConfig = new ServerConfig();
        }

        // The state is held at GameOver while rebuilding and set to the saved state at the end.
        GameManager.GetInstance().currentState = GameState.GameOver;
        GameManager.GetInstance().currentMapId = save.mapSteamID;
        GameManager.GetInstance().curentCampaignMission = save.missionName;
        GameManager.GetInstance().curentCampaignName = save.campaignName;

        MapDataLocation location;
        // Save files have no stored location. It is worked out from whether a campaign name is
        // present and from the ID: IDs below OFFICIAL_MAP_THRESHOLD (1000) count as built-in,
        // everything else as workshop content. A null or empty campaignName counts as no
        // campaign.
        if (!string.IsNullOrEmpty(save.campaignName)) {
            location = save.mapSteamID < OFFICIAL_MAP_THRESHOLD ? MapDataLocation.OfficialCampaigns : MapDataLocation.UGCCampaign;
        } else {
            location = save.mapSteamID < OFFICIAL_MAP_THRESHOLD ? MapDataLocation.OfficialMaps : MapDataLocation.UGC;
        }
        MapData selectedMap = ReadMapData(location, save.mapSteamID, save.missionName, save.campaignName);
        bool mapWasAlreadyLoaded = true;
        // The map is rebuilt only when none is loaded or its name differs; otherwise the existing
        // scene is cleaned and reused.
        if (GameManager.GetInstance().currentMapData == null || GameManager.GetInstance().currentMapData.name != selectedMap.name) {
            mapWasAlreadyLoaded = false;

            // Recommended settings for the map replace any custom server settings.
            ServerConfig newSettings = selectedMap.GetRecommendedSetting();
            newSettings.customSettings = false;
            GameManager.GetInstance().SetServerConfig(newSettings);

            GameManager.GetInstance().SetCurrentMapData(selectedMap);

            GameManager.GetInstance().serverMapCrc = selectedMap.crc32;

            Coroutine loadSaveRoutine = null;
            // The callback runs just before DoOpenMap's last line clears currentMapLoadingRoutine,
            // so it captures the value LoadSave stored; putting it back keeps LoadSave's error
            // guard active for the rest of this routine.
            yield return CoroutineUtils.StartThrowingCoroutine(this, DoOpenMap(selectedMap, true, () => { loadSaveRoutine = currentMapLoadingRoutine; }), (e)=>{thrownError = e;});
            if (thrownError != null) throw thrownError;
            currentMapLoadingRoutine = loadSaveRoutine;
            yield return null;

            // Spawn points, kill switches and exit zones are looked up in the freshly built scene.
            GameManager.GetInstance().FindSpawnPoints();
            GameManager.GetInstance().FindKillSwitches();
            GameManager.GetInstance().FindExitZones();
        } else {
            LoadingScreenUI.progress = 1;
            LoadingScreenUI.message = "Loading saved state";

            // For the same map, roof state, round state, units, items and built entities are
            // cleared so the saved state can be applied to the existing scene.
            RoofPoppingManager.GetInstance().UnPopRoof();
            GameManager.GetInstance().RoundEndCleanup();
            LoadingScreenUI.progress = 2;
            yield return StartCoroutine(GameManager.GetInstance().CleanUpUnits());
            LoadingScreenUI.progress = 3;
            yield return StartCoroutine(GameManager.GetInstance().CleanUpItems(false));
            LoadingScreenUI.progress = 4;
            GameManager.GetInstance().CleanUpBuiltEntities();
            LoadingScreenUI.progress = 5;
            yield return null;
        }

        LoadingScreenUI.progress = 1;
        LoadingScreenUI.message = "Loading saved state";
        yield return null;

        GenericZone[] zones = FindObjectsOfType<GenericZone>();
        for (int i = 0; i < zones.Length; i++) {
            GenericZone zone = zones[i];
            // Minefield zones and, below, dropped item holders are cleaned up here;
            // SaveEntityStates stores neither. Progress runs 5–10 and then 10–20.
            if (zone.zoneType == ZoneType.MineField) {
                zone.CleanUpEntity();
                LoadingScreenUI.progress = 5 + (i * 1f / zones.Length) * 5;
                yield return null;
            }
        }

        DroppedItemHolder[] droppedItems = FindObjectsOfType<DroppedItemHolder>();
        for (int i = 0; i < droppedItems.Length; i++) {
            DroppedItemHolder droppedItem = droppedItems[i];
            droppedItem.CleanUpEntity();
            LoadingScreenUI.progress = 10 + 1f * i / droppedItems.Length * 10;
            yield return null;
        }

        GameManager.GetInstance().LoadSavedState(save.serverData);

        if (!mapWasAlreadyLoaded) {
            // Setup needed only after a fresh map build: network IDs for scene entities, AI
            // players, teams and roles, then another item cleanup.
            GameManager.GetInstance().AllocateSceneEntityNetworkIDs();
            GameManager.GetInstance().AddRemoveAIPlayersAsNecessary();
            GameManager.GetInstance().AutoAssignTeamsAndRoles();
            yield return StartCoroutine(GameManager.GetInstance().CleanUpItems(false));
        }

        // Line-of-sight data is reset before entity states are applied.
        LOSManager.GetInstance().Reset();
        yield return CoroutineUtils.StartThrowingCoroutine(this, LoadEntityStates(save), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;
        yield return null;
        GameManager.GetInstance().currentState = save.serverData.currentState;
        // Time resumes at the scale it had when this routine started, which may itself be 0.
        Time.timeScale = storedTimeScale;

        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
        GUIManager.GetInstance().gameGUI.RefreshObjectiveMarkers();

        PlayerInfo me = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
        // Units with charGMIndex -1 sort after all others. Bit i of selectedCharacterMask refers
        // to me.units[i] after this sort, so the order must match the one at save time or other
        // units get selected.
        me.units.Sort((UnitController x, UnitController y) => {
            if (x.charGMIndex == -1) return y.charGMIndex == -1 ? 0 : 1;
            if (y.charGMIndex == -1) return -1;
            return x.charGMIndex.CompareTo(y.charGMIndex);
        });

        List<UnitController> selectedUnits = new List<UnitController>();
        for (int i = 0; i < me.units.Count; i++) {
            // Bit i selects units[i]: mask 5 (binary 101) selects units 0 and 2. In C#, 1 << i
            // shifts by i mod 32, so unit 32 reads bit 0 again.
            if ((save.selectedCharacterMask & (1 << i)) > 0) {
                selectedUnits.Add(me.units[i]);
            }
        }
        GUIManager.GetInstance().GetInputHandler().SetSelectedUnits(selectedUnits);
        IsoCameraMovement.GetInstance().PositionCamera(save.cameraPosition, save.cameraRotation, save.cameraZoom, false, 0.5f);
        yield return null;
    }

    /// <summary>
    /// Applies saved entity states in type order. Scene entities are updated in place and the rest
    /// are created from prefabs, then wave system spawn lists are refilled. Progress runs 20–100.
    /// </summary>
    private IEnumerator LoadEntityStates(SaveData data) {
        Utilities.loadingTimer.Start();

        // Applies states in SortEntitySaveData's type order, e.g. units before items, whatever
        // order the file holds.
        SortEntitySaveData(data.entityData);
        List<EntitySaveData> entityData = data.entityData;
        for (int i = 0; i < entityData.Count; i++) {
            EntitySaveData savedState = entityData[i];
            Entity targetEntity = null;
            // Scene entities must already exist under their ID from DeserializeEntities; a missing
            // one is skipped, with a warning only in the editor.
            if (savedState.sceneEntity) {
                if (!Entity.usedEntityIDs.ContainsKey(savedState.entityID)) {
                    if (Application.isEditor) {
                        Debug.LogWarning("Missing entity " + savedState.entityID);
                    }
                    continue;
                }
                targetEntity = Entity.usedEntityIDs[savedState.entityID];
            } else {
                Entity prefab = AssetDB.GetInstance().GetPrefab<Entity>(savedState.assetID);
                if (prefab == null) {
                    Debug.LogWarning("Missing entity ID: " + savedState.assetID);
                    continue;
                }

                // Instantiate the entity
                Transform newEntity = Instantiate(prefab.gameObject.transform, savedState.position.V3, savedState.rotation.Q);
                targetEntity = newEntity.GetComponent<Entity>();
                // A created entity keeps its saved ID but gets a newly allocated PhotonView ID, so
                // network view IDs differ from those at save time.
                targetEntity.entityID = savedState.entityID;

                // Allocate the PhotonView
                PhotonView photonView = newEntity.GetComponent<PhotonView>();
                if (photonView != null) {
                    int newViewId = PhotonNetwork.AllocateViewID();
                    photonView.viewID = newViewId;
                    photonView.enabled = true;
                } else if (Application.isEditor) {
                    Debug.LogError("Entitty without a photonview: " + targetEntity.gameObject.name + savedState.type + newEntity.position);
                }

                // Turrets and barricades are registered with the GameManager as built entities.
                if (targetEntity is Turret || targetEntity is Barricade) {
                    GameManager.GetInstance().RegisterBuiltEntity(targetEntity);
                }
            }

            if (targetEntity != null) {
                try {
                    // Cleanup, init and load run in that order, so the saved state lands on a
                    // freshly initialized entity; an exception is logged and the next entity
                    // follows.
                    targetEntity.CleanUpEntity();
                    targetEntity.InitEntity();
                    targetEntity.LoadSavedState(savedState);
                } catch (Exception e) {
                    Debug.LogError("Could not load entity state: " + targetEntity.gameObject.name + savedState.type);
                    Debug.LogException(e);
                }
            } else {
                Debug.LogError("Missing entity " + savedState.entityID + " " + savedState.type);
            }

            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                LoadingScreenUI.progress = 20 + (i * 1f / entityData.Count) * 80;
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }

        // Wave systems are paired with saved states by index, up to the shorter list. Each saved
        // spawned ID must be in usedEntityIDs and be a UnitController, or the indexer or cast
        // throws and the load fails.
        for (int i = 0; i < data.serverData.waveSystemStates.Count && i < GameManager.GetInstance().currentMapData.wavesystems.Count; i++) {
            WaveSystem ws = GameManager.GetInstance().currentMapData.wavesystems[i];
            WaveSystemSaveData sd = data.serverData.waveSystemStates[i];
            for (int j = 0; j < sd.spawnedEntities.Count; j++) {
                ws.spawnedEntities.Add((UnitController)Entity.usedEntityIDs[sd.spawnedEntities[j]]);
            }
        }
    }

    public void SaveGame(string saveName, Texture2D image) {
        // Failures show a message and put back the time scale and the in-game screen.
        float storedTimeScale = Time.timeScale;
        // The handler restores the time scale read before the start and the in-game screen, then
        // shows the error.
        CoroutineUtils.StartThrowingCoroutine(this, DoCreateSaveFile(saveName, image), (e) => {
            Time.timeScale = storedTimeScale;
            GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.SaveGameError") + e.Message);
        });
    }

    /// <summary>
    /// Freezes time and builds SaveData from GameManager state, entity states, selected units and
    /// camera. It then writes the file and restores time and the in-game screen.
    /// </summary>
    public IEnumerator DoCreateSaveFile(string name, Texture2D image) {
        LoadingScreenUI.progress = 1;
        LoadingScreenUI.message = "Saving game";

        LoadingScreenUI.isSP = true;
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        float storedTimeScale = Time.timeScale;
        Time.timeScale = 0;

        SaveData data = new SaveData();
        data.name = name;
        data.mapSteamID = GameManager.GetInstance().currentMapId;
        data.missionName = GameManager.GetInstance().curentCampaignMission;
        data.campaignName = GameManager.GetInstance().curentCampaignName;
        data.image = image;

        // Without a campaign, the map's name is stored as the mission name.
        if (data.campaignName == null || data.campaignName.Length == 0) {
            data.missionName = GameManager.GetInstance().currentMapData.name;
        }

        data.serverData = GameManager.GetInstance().SaveCurrentState();
        List<EntitySaveData> entityData = new List<EntitySaveData>();
        Exception thrownError = null;
        yield return CoroutineUtils.StartThrowingCoroutine(this, SaveEntityStates(entityData), (e)=>{thrownError = e;});
        if (thrownError != null) throw thrownError;

        yield return null;
        data.entityData = entityData;

        PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
        for (int i = 0; i < playerInfo.units.Count; i++) {
            if (playerInfo.units[i].isSelected) {
                // Bit i is set for each selected units[i], e.g. units 0 and 2 selected gives 5;
                // DoLoadSave sorts units before reading the mask.
                data.selectedCharacterMask |= (1 << i);
            }
        }

        data.cameraPosition = IsoCameraMovement.GetInstance().transform.position;
        data.cameraRotation = IsoCameraMovement.GetInstance().transform.rotation;
        data.cameraZoom = IsoCameraMovement.GetInstance().currentZoomLevel;

        WriteSaveData(data);

        Time.timeScale = storedTimeScale;
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
        yield return null;
    }

    /// <summary>
    /// Gathers an EntitySaveData for each entity from ScriptEngine except the excluded types, items
    /// neither dropped nor active traps, and minefield zones; the list is sorted by type order at
    /// the end.
    /// </summary>
    private IEnumerator SaveEntityStates(List<EntitySaveData> entityData) {
        Utilities.loadingTimer.Start();

        List<Entity> allEntities = ScriptEngine.GetInstance().FindAllEntities();

        for (int i = 0; i < allEntities.Count; i++) {
            Entity entity = allEntities[i];
            if (entity is CustomText
                || entity is Ladder
                || entity is Marker
                || entity is NavMeshHole 
                || entity is DroppedItemHolder
                || entity is TerrainHole) {
                continue;
            }

            if(entity == null) {
                continue;
            }

            if (entity is Item && !((Item)entity).IsDropped() && !((Item)entity).IsTrapActive()) {
                continue;
            }

            if (entity is GenericZone && ((GenericZone)entity).zoneType == ZoneType.MineField) {
                continue;
            }

            EntitySaveData data = new EntitySaveData();
            data.entityID = entity.entityID;
            data.assetID = entity.assetID;
            data.type = entity.entityType;
            data.ownerPlayer = entity.GetOwnerPlayerID();
            data.position = new Vector3Serializer(entity.transform.position);
            data.rotation = new QuaternionSerializer(entity.transform.rotation);
            data.team = entity.team;
            data.role = entity.role;
            data.sceneEntity = entity.sceneEntity;
            try {
                entity.SaveState(data);
                // Only added when SaveState succeeds, so a failing entity is missing from the
                // save.
                entityData.Add(data);
            } catch (Exception e) {
                Debug.LogError("Could not save entity " + entity.GetDisplayName());
                Debug.LogError(e);
            }

            if (Utilities.loadingTimer.ElapsedMilliseconds > Utilities.loadingbatchTime) {
                // This phase alone moves progress 0–100.
                LoadingScreenUI.progress = (i * 1f / allEntities.Count) * 100;
                Utilities.loadingTimer.Reset();
                Utilities.loadingTimer.Start();
                yield return null;
            }
        }

        // Same order LoadEntityStates sorts into on load.
        SortEntitySaveData(entityData);
    }

    private void WriteSaveData(SaveData data) {
        Directory.CreateDirectory(SAVEDATAFOLDER);
        // GetAvailableSaves names a save after its file, so the listed name is this stripped form.
        Serialization.SerializeSaveDataToFile(data, SAVEDATAFOLDER + Path.DirectorySeparatorChar + Utilities.StripIvalidFilenameCharacters(data.name) + ".save");
    }

    /// <summary>
    /// Sorts by each type's position in desiredOrder, Non_Interactive_Misc first and Item last. A
    /// type not in the array gives -1 and sorts before all others. List.Sort is not stable, so the
    /// order within one type is not kept.
    /// </summary>
    private void SortEntitySaveData(List<EntitySaveData> entityData) {
        EntityType[] desiredOrder = new EntityType[] {
            EntityType.Non_Interactive_Misc, EntityType.Vehicle, EntityType.Unit, EntityType.Container, 
            EntityType.Door, EntityType.Ladder, EntityType.Barricade, EntityType.Turret, EntityType.Light, EntityType.CTF_Flag, 
            EntityType.Switch, EntityType.Zone, EntityType.Spawn, EntityType.Marker, EntityType.Script_Event,
            EntityType.Timer, EntityType.Trap, EntityType.Item
        };
        entityData.Sort(delegate(EntitySaveData x, EntitySaveData y) {
            int it1 = Array.IndexOf(desiredOrder, x.type);
            int it2 = Array.IndexOf(desiredOrder, y.type);
            return it1.CompareTo(it2);
        });
    }
}
