/*
 * Map picker and setup screen for solo missions. Open puts Photon into offline mode with a local
 * GameManager and lists cached official maps; switching to user content sends a paged Steam UGC
 * query, and its completion callback turns the results into MapData. Filters, sorting and paging
 * all go through RequestFilteredMapList and UpdateMapList into mapArray, which Update mirrors
 * every frame into a pool of list elements, the page and status labels, and the lower panel.
 * Selecting a map pushes its recommended ServerConfig to the GameManager; the setting controls
 * edit that config, and StartGame checks map presence and CRC before starting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Steamworks;
using System;

public class SoloMissionUI : AbstractUIScreen
{
    public FrameUI frameUI;

    /// <summary>
    /// Maps currently listed, in display order; each request replaces it whole and it is never
    /// null, so Update can size the element pool from it.
    /// </summary>
    private MapData[] mapArray = new MapData[0];
    private string mapNameFilter = string.Empty;
    private bool showWIPMaps = false;
    /// <summary>
    /// Set only when a finished request returned zero maps, so the empty-result label does not show
    /// while a query is still pending.
    /// </summary>
    private bool noResults = false;
    /// <summary>
    /// Null means any difficulty; otherwise the value is sent as a required Difficulty key-value
    /// tag in UGC queries.
    /// </summary>
    private MapDifficulty? difficultyFilter = null;
    /// <summary>
    /// Compared by name against list entries to highlight the selected row.
    /// </summary>
    private MapData selectedMap = null;
    public GameObject filterGroup;
    public Toggle showWIPToggle;
    public List<Image> sortingButtons;
    public Sprite[] sortingStateSprites;
    /// <summary>
    /// One state per sorting button, in the same order as sortingButtons; SortMaps reads index 0 as
    /// name and index 1 as rating.
    /// </summary>
    private SortState[] sortingStates;
    public UIToggleButtonTMPRO officialButton;
    public UIToggleButtonTMPRO UGCButton;
    /// <summary>
    /// False lists cached official maps; true lists Steam Workshop results.
    /// </summary>
    bool showUGC = false;

    public InputField nameFilter;
    public ColoredToggle difficultyToggleAny;
    public ColoredToggle difficultyToggleEasy;
    public ColoredToggle difficultyToggleNormal;
    public ColoredToggle difficultyToggleHard;
    public ColoredToggle difficultyToggleInsane;

    ///Steam map list 
    public Text loadingLabel;
    public Text NoResultLabel;
    public Text errorLabel;
    public Transform mapListParent;
    public MapListElement mapPrefab;
    private List<MapListElement> activeMapList = new List<MapListElement>();

    public ScrollRect mapListScroll;
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
    /// <summary>
    /// A zero call handle means no UGC query has been sent yet, and Update checks for it before
    /// polling Steam.
    /// </summary>
    SteamAPICall_t lastQueryCall = new SteamAPICall_t();
    /// <summary>
    /// Kept so the completion callback reads its results from the same query that was sent.
    /// </summary>
    UGCQueryHandle_t lastQueryHandle = new UGCQueryHandle_t();

    /// pages 
    public Text pageLabel;
    public Button prevPageButton;
    public Button nextPageButton;
    /// <summary>
    /// 1-based page number passed to the Steam query; lastPage bounds the page buttons.
    /// </summary>
    int currentPage = 1;
    int lastPage = 1;

    /// Lower Panel 
    public Image downloadProgress;
    public Text mapName;
    public Text mapDescription;
    public Transform customSettingsPanel;
    public InputField squadSize;

    public Text difficultyModifierHeader;
    public GameObject difficultyModifierGroup;
    public GameObject[] difficultyImages;
    public InputField hostileFire;
    public Text instantDeath;
    public InputField timeOfDay;

    public RawImage mapImage;

    /// <summary>
    /// Working copy of the GameManager's ServerConfig, refreshed by UpdateSettings; the Set and
    /// Roll methods edit it and push it back.
    /// </summary>
    ServerConfig config;

    /// <summary>
    /// Result of the last completed UGC query; any value other than OK shows the error label.
    /// </summary>
    EResult queryResult = EResult.k_EResultOK;


    public void OnEnable()
    {
        // Created on each enable; RequestFilteredMapList cancels and rebinds it for every query,
        // so only the latest query's completion reaches OnSteamUGCQueryCompleted.
        OnSteamUGCQueryCompletedCallResult =
          CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        Debug.Log("SoloMissionUI Open");

        frameUI.gameObject.SetActive(true);
        frameUI.UpdateFrameButtons(getScreenEnum());

        mapPrefab.gameObject.SetActive(false);
        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        nameFilter.text = string.Empty;
        queryResult = EResult.k_EResultOK;
        // Each opening starts on official maps with the filters reset.
        showUGC = false;

        filterGroup.SetActive(false);

        // ToggleWIPFilter stores 1 or -1, so any positive value means WIP maps are shown.
        showWIPMaps = PlayerPrefs.GetInt("ShowWIPMaps", 0) > 0;
        showWIPToggle.isOn = showWIPMaps;

        difficultyFilter = null;
        difficultyToggleAny.SetOnState(true);
        difficultyToggleEasy.SetOnState(false);
        difficultyToggleNormal.SetOnState(false);
        difficultyToggleHard.SetOnState(false);
        difficultyToggleInsane.SetOnState(false);

        sortingStates = new SortState[sortingButtons.Count];
        // Name sorting is the default: slot 0 starts Ascending and the rest stay Off, which needs
        // at least one sorting button.
        sortingStates[0] = SortState.Ascending;

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        // Keeps the previous selection highlighted when a GameManager already holds map data.
        selectedMap = GameManager.GetInstance() == null ? null : GameManager.GetInstance().currentMapData;
        currentPage = 1;
        lastPage = 1;

        // Activation runs OnEnable, which creates the Steam call result before any request can use
        // it.
        gameObject.SetActive(true);

        RequestFilteredMapList();

        // A local offline room is created only when Photon is not already offline, which lets
        // PhotonNetwork.Instantiate spawn the GameManager below.
        if (!PhotonNetwork.offlineMode)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom(string.Empty);
        }

        // An existing GameManager is reused; a new one starts with a fresh ServerConfig.
        if (GameManager.GetInstance() == null)
        {
            PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
            GameManager localGameManager = (GameManager)FindObjectOfType(typeof(GameManager));
            localGameManager.serverConfig = new ServerConfig();
        }
    }

    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        gameObject.SetActive(false);

        frameUI.gameObject.SetActive(false);
        frameUI.UpdateFrameButtons(nextScreen);

        mapArray = new MapData[0];
        noResults = false;

        // Going on to the squad picker or the loading screen keeps the offline GameManager for the
        // match; any other destination tears it down and returns Photon to online mode with a
        // reconnect.
        if (nextScreen != GUIManager.GUIScreen.squadPicker && nextScreen != GUIManager.GUIScreen.loadScreen)
        {
            GameManager.Disconnect();

            FrameUI.reconnectToPhoton = true;

            PhotonNetwork.Disconnect();
            PhotonNetwork.offlineMode = false;

            LobbyUI.TryConnectToPhotonIfNecessary();
        }

        return true;
    }

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.soloMission;
    }



    void Update()
    {
        bool isCompleted;
        // Status labels follow the Steam call: once it has completed they show no-results, error
        // and paging; while it is pending only the loading label shows.
        if (showUGC && lastQueryCall.m_SteamAPICall != 0 && SteamUtils.IsAPICallCompleted(lastQueryCall, out isCompleted))
        {
            NoResultLabel.gameObject.SetActive(queryResult == EResult.k_EResultOK && noResults);
            loadingLabel.gameObject.SetActive(false);
            errorLabel.gameObject.SetActive(!(queryResult == EResult.k_EResultOK));

            // The page bar appears only with more than one page; with 3 pages, page 1 shows only
            // the next button and page 3 only the previous one.
            pageLabel.transform.parent.gameObject.SetActive(lastPage > 1);
            if (lastPage > 1)
            {
                pageLabel.text = Texts.GetText("UI.MapPicker.PageLabel")
                    .Replace("{CURRENT}", currentPage.ToString())
                    .Replace("{MAX}", lastPage.ToString());
                prevPageButton.gameObject.SetActive(currentPage > 1);
                nextPageButton.gameObject.SetActive(currentPage < lastPage);
            }
        }
        else
        {
            if (!showUGC)
            {
                loadingLabel.gameObject.SetActive(false);
                pageLabel.transform.parent.gameObject.SetActive(false);
                NoResultLabel.gameObject.SetActive(false);
                errorLabel.gameObject.SetActive(false);
            }
            else
            {
                loadingLabel.gameObject.SetActive(true);
                pageLabel.transform.parent.gameObject.SetActive(false);
                NoResultLabel.gameObject.SetActive(false);
            }
        }

        // The element pool is matched to mapArray: clones of the hidden prefab are added when the
        // pool is short, and the oldest elements are destroyed from the front when it is long.
        // With 5 elements and 3 maps, the first two go and the remaining three are given maps 0 to
        // 2 below.
        while (activeMapList.Count < mapArray.Length)
        {
            MapListElement element = Instantiate(mapPrefab.gameObject, mapListParent, true).GetComponent<MapListElement>();
            activeMapList.Add(element);
            element.gameObject.SetActive(true);
        }
        while (activeMapList.Count > mapArray.Length)
        {
            MapListElement element = activeMapList[0];
            activeMapList.RemoveAt(0);
            Destroy(element.gameObject);
        }
        for (int i = 0; i < activeMapList.Count; i++)
        {
            activeMapList[i].UpdateUI(mapArray[i], true, mapArray[i] != null && selectedMap != null && mapArray[i].name == selectedMap.name);
        }

        if (selectedMap == null)
        {
            mapName.text = Texts.GetText("UI.SoloMission.SelectMap");
            mapDescription.text = string.Empty;
            mapDescription.transform.parent.gameObject.SetActive(false);
            downloadProgress.gameObject.SetActive(false);
            mapImage.gameObject.SetActive(false);
            customSettingsPanel.gameObject.SetActive(false);
        }
        else
        {
            // Details and settings show only once the GameManager holds loaded map data; otherwise
            // the panel reports download progress or a missing map.
            MapData localMap = GameManager.GetInstance().GetCurrentMapData();
            if (localMap != null)
            {
                mapName.text = selectedMap.name;
                mapDescription.transform.parent.gameObject.SetActive(true);
                mapDescription.text = selectedMap.description;
                downloadProgress.gameObject.SetActive(false);
                mapImage.gameObject.SetActive(true);
                mapImage.texture = selectedMap.image;

                customSettingsPanel.gameObject.SetActive(true);

                UpdateSettings();
            }
            else if (GameManager.GetInstance().currentMapId != 0UL)
            {
                ulong downloaded, total;
                if (SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(GameManager.GetInstance().currentMapId), out downloaded, out total))
                {
                    mapName.text = Texts.GetText("UI.Room.MapDownloadingLabel");
                    mapDescription.text = string.Empty;
                    mapDescription.transform.parent.gameObject.SetActive(false);
                    mapImage.gameObject.SetActive(false);
                    downloadProgress.gameObject.SetActive(true);
                    // A zero total size yields 0 instead of dividing by it; 512 of 1024 bytes
                    // gives 0.5, which is reported as 50 to the master client.
                    float fraction = total > 0 ? 1f * downloaded / total : 0;
                    downloadProgress.fillAmount = fraction;
                    // The RPC is throttled under its own key, while the bar itself redraws every
                    // frame.
                    if (Utilities.EveryXSeconds("RoomMapDLUpdate", 0.1f /*every 0.1 seconds*/))
                    {
                        GameManager.GetInstance().photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient,
                            PhotonNetwork.player, (int)(fraction * 100));
                    }
                }
                else
                {
                    mapName.text = Texts.GetText("UI.Room.MapMissingLabel") + GameManager.GetInstance().currentMapId;
                    mapDescription.text = string.Empty;
                    mapDescription.transform.parent.gameObject.SetActive(false);
                    downloadProgress.gameObject.SetActive(false);
                    mapImage.gameObject.SetActive(false);
                }

                // Custom settings stay hidden until the map is loaded, so they cannot be edited
                // before then.
                customSettingsPanel.gameObject.SetActive(false);
            }
        }

        officialButton.isOn = !showUGC;
        officialButton.UpdateUI();
        UGCButton.isOn = showUGC;
        UGCButton.UpdateUI();

        for (int i = 0; i < sortingButtons.Count; i++)
        {
            // The sprite is picked by the enum's integer value, so sortingStateSprites must be
            // ordered to match SortState.
            sortingButtons[i].sprite = sortingStateSprites[(int)sortingStates[i]];
        }
    }

    public void SelectMap(MapListElement selectedElement)
    {
        // The element's map becomes the selection, and its recommended settings replace the
        // current config. Its CRC is kept so StartGame can compare it with the loaded map.
        selectedMap = selectedElement.mapData;

        ServerConfig recommendedSetting = selectedMap.GetRecommendedSetting();
        GameManager.GetInstance().SetServerConfig(recommendedSetting);

        GameManager.GetInstance().SetCurrentMap(selectedMap.mapDataLocation, selectedMap.publishedFileID, null, null);
        GameManager.GetInstance().serverMapCrc = selectedMap.crc32;
    }

    private void SortMaps()
    {
        // Official maps come first
        Array.Sort(mapArray, (x, y) =>
        {
            // Maps by this fixed owner ID go before all others whatever the sort buttons say; only
            // pairs inside the same group reach the button rules.
            if (x.author == 76561198368336309UL && y.author != 76561198368336309UL)
                return -1;
            if (y.author == 76561198368336309UL && x.author != 76561198368336309UL)
                return 1;

            // Only the first active button is used, name before rating. In the Ascending state
            // rating is compared y against x, so 4.5 sorts before 3.0; Descending reverses that.
            if (sortingStates[0] != SortState.Off)
            {
                if (sortingStates[0] == SortState.Ascending)
                    return y.name.CompareTo(x.name);
                return x.name.CompareTo(y.name);
            }
            else if (sortingStates[1] != SortState.Off)
            {
                if (sortingStates[1] == SortState.Ascending)
                    return y.rating.CompareTo(x.rating);
                return x.rating.CompareTo(y.rating);
            }

            // With every button Off, the remaining order is left to Array.Sort, which is not
            // stable.
            return 0;
        });
    }

    public void ToggleWIPFilter()
    {
        // The flip is saved before the request, so both the new query and later openings see the
        // new value.
        showWIPMaps = !showWIPMaps;

        PlayerPrefs.SetInt("ShowWIPMaps", showWIPMaps ? 1 : -1);
        PlayerPrefs.Save();

        RequestFilteredMapList();
    }

    private void RequestFilteredMapList(bool resetPage = true)
    {
        // Filter changes pass true to restart at page 1; the page buttons pass false to keep the
        // page they just set.
        if (resetPage)
        {
            currentPage = 1;
            lastPage = 1;
        }

        // The list is emptied and noResults cleared at once, so stale rows and the empty label
        // vanish while new results are pending.
        mapArray = new MapData[0];
        noResults = false;
        StartCoroutine(ScrollUpNextFrame(mapListScroll));

        if (showUGC)
        {
            //the user can activate steam map browsing
            OnSteamUGCQueryCompletedCallResult.Cancel();

            // Asks for this app's ready-to-use items ranked by vote, fetching page currentPage.
            lastQueryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByVote, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, SteamUtils.GetAppID(), SteamUtils.GetAppID(), (uint)currentPage);

            if (mapNameFilter != null && mapNameFilter.Length > 0)
                SteamUGC.SetSearchText(lastQueryHandle, mapNameFilter);

            // Only items with the tag at index 5 of the worker's game-style tag list are returned.
            // Key-value tags are requested so difficulty, player counts and CRC can be read back.
            SteamUGC.AddRequiredTag(lastQueryHandle, SteamUGC_Worker.steamGameStyleTags[5]);
            SteamUGC.SetReturnKeyValueTags(lastQueryHandle, true);

            // WIP-tagged items are excluded unless the user opted in.
            if (!showWIPMaps)
                SteamUGC.AddExcludedTag(lastQueryHandle, SteamUGC_Worker.workInProgressTag);

            if (difficultyFilter.HasValue)
                SteamUGC.AddRequiredKeyValueTag(lastQueryHandle, "Difficulty", ((int)difficultyFilter.Value).ToString());

            lastQueryCall = SteamUGC.SendQueryUGCRequest(lastQueryHandle);

            OnSteamUGCQueryCompletedCallResult.Set(lastQueryCall);
        }
        else
        {
            // Official maps come from the local cache synchronously, so the list fills without
            // waiting.
            UpdateMapList(GUIManager.GetInstance().mapCache.GetAvailableOfficialMaps(GameStyleID.SoloMission));
        }
    }

    private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
    {
        Debug.Log("OnSteamUGCQueryCompleted " + pCallback.m_eResult + " " + bIOFailure);
        queryResult = pCallback.m_eResult;

        // lastPage is raised only when Steam reports more matches than it returned: 120 matches
        // with 50 returned gives ceil(120 / 50) = 3 pages.
        if (pCallback.m_unTotalMatchingResults > pCallback.m_unNumResultsReturned)
        {
            lastPage = Mathf.CeilToInt(pCallback.m_unTotalMatchingResults / 50f);
        }

        List<MapData> maps = new List<MapData>((int)pCallback.m_unNumResultsReturned);
        for (int i = 0; i < pCallback.m_unNumResultsReturned; i++)
        {
            SteamUGCDetails_t result = new SteamUGCDetails_t();
            bool success = SteamUGC.GetQueryUGCResult(lastQueryHandle, (uint)i, out result);
            // Items that cannot be read or that report a non-OK result are dropped, so the list
            // can be shorter than the count Steam returned.
            if (success && result.m_eResult == EResult.k_EResultOK)
            {
                MapData data = new MapData();
                data.name = result.m_rgchTitle;
                data.description = result.m_rgchDescription;
                data.author = result.m_ulSteamIDOwner;
                data.publishedFileID = result.m_nPublishedFileId.m_PublishedFileId;
                data.mapDataLocation = MapDataLocation.UGC;
                data.supportedGameStyle = GameStyleID.SoloMission;
                // A score of 0.8 becomes a rating of 4.
                data.rating = result.m_flScore * 5f; // normalized
                data.contestWinner = result.m_rgchTags.Contains(SteamUGC_Worker.contestWinnerTag);

                uint previewViewSize = 999;
                string imageUrl = "";
                SteamUGC.GetQueryUGCPreviewURL(lastQueryHandle, (uint)i, out imageUrl, previewViewSize);
                // The preview downloads in the background and fills data.image later, so the map
                // is listed before its picture arrives.
                StartCoroutine(DownloadMapPreviews(imageUrl, data));

                uint keyValueCount = SteamUGC.GetQueryUGCNumKeyValueTags(lastQueryHandle, (uint)i);
                for (int e = 0; e < keyValueCount; e++)
                {
                    string keyValueKey = "";
                    string keyValueValue = "";
                    SteamUGC.GetQueryUGCKeyValueTag(lastQueryHandle, (uint)i, (uint)e, out keyValueKey, 99, out keyValueValue, 99);
                    int parsedValue;
                    if (keyValueKey == "PlayersMin")
                    {
                        // A malformed tag value is skipped and the field keeps its default; the
                        // CRC uses TryParse and stays 0 on failure.
                        if (int.TryParse(keyValueValue, out parsedValue))
                            data.recommendedPlayersMin = parsedValue;
                    }
                    if (keyValueKey == "PlayersMax")
                    {
                        if (int.TryParse(keyValueValue, out parsedValue))
                            data.recommendedPlayersMax = parsedValue;
                    }
                    // Difficulty is matched case-insensitively; the other keys must match exactly.
                    if (keyValueKey.Equals("Difficulty", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(keyValueValue, out parsedValue))
                            data.difficulty = (MapDifficulty)parsedValue;
                    }
                    if (keyValueKey == "MapTips")
                    {
                        data.mapTips = keyValueValue;
                    }
                    if (keyValueKey == "MapCRC")
                    {
                        uint.TryParse(keyValueValue, out data.crc32);
                    }
                }

                maps.Add(data);
            }
        }



        UpdateMapList(maps.ToArray());
        // A localized message keyed by the result name is used when one exists; otherwise the raw
        // result is shown.
        errorLabel.text = Texts.HasText("UI.MapPicker.Errors." + queryResult) ? Texts.GetText("UI.MapPicker.Errors." + queryResult) : "Error: " + queryResult;
    }

    public IEnumerator DownloadMapPreviews(string imageURL, MapData data)
    {
        WWW www = new WWW(imageURL);
        // Waits until the request finishes; on any error the map keeps no image.
        yield return www;

        if (www.error == null || www.error.Length == 0)
        {
            // The 1x1 texture is a placeholder that LoadImageIntoTexture resizes to fit the
            // downloaded image.
            Texture2D texture = new Texture2D(1, 1);
            www.LoadImageIntoTexture(texture);
            data.image = texture;
        }
    }

    public void UpdateMapList(MapData[] maps)
    {
        Debug.Log("updating map list");
        // A null array leaves the current list untouched; an empty one marks no results and skips
        // sorting.
        if (maps != null)
        {
            mapArray = maps;
            if (maps.Length == 0)
                noResults = true;
            else
                SortMaps();
        }
    }

    protected SortState RollSortState(SortState state, System.Action clearSortingButtons)
    {
        // Every button is cleared first, but the clicked button's earlier state was passed in, so
        // it still advances. Off goes to Ascending, Ascending and Descending swap, and no path
        // leads back to Off, while the other buttons end Off.
        clearSortingButtons();
        switch (state)
        {
            case SortState.Off:
                state = SortState.Ascending;
                break;
            case SortState.Ascending:
                state = SortState.Descending;
                break;
            case SortState.Descending:
                state = SortState.Ascending;
                break;
        }

        return state;
    }

    public void SortBy(int index)
    {
        // Re-sorts the current list in place without a new query; indices above 1 change no
        // ordering.
        sortingStates[index] = RollSortState(sortingStates[index], ClearSortingStates);

        SortMaps();
    }

    public void ClearSortingStates()
    {
        for (int i = 0; i < sortingStates.Length; i++)
        {
            sortingStates[i] = SortState.Off;
        }
    }

    public void SetNameFilter(string nameFilter)
    {
        mapNameFilter = nameFilter;
        RequestFilteredMapList();
    }

    public void SetNextPage()
    {
        // Paging does nothing for official maps, because lastPage stays 1 there.
        if (lastPage > currentPage)
        {
            currentPage++;
            RequestFilteredMapList(false);
        }
    }

    public void SetPrevPage()
    {
        if (currentPage > 1)
        {
            currentPage--;
            RequestFilteredMapList(false);
        }
    }

    public void SetDifficultyFilter(int difficultyIndex)
    {
        // Any negative index means no difficulty filter; other values are cast to MapDifficulty.
        if (difficultyIndex < 0)
            difficultyFilter = null;
        else
            difficultyFilter = (MapDifficulty)difficultyIndex;

        // The raw index is saved to player preferences, negative values included.
        PlayerPrefs.SetInt("DifficultyFilter", difficultyIndex);
        PlayerPrefs.Save();

        RequestFilteredMapList();
    }

    void UpdateSettings()
    {
        config = GameManager.GetInstance().GetServerConfig();
        // Fields that are being edited are not overwritten, so typed input survives the per-frame
        // refresh.
        if (!squadSize.isFocused)
            squadSize.text = config.squadSize.ToString();
        // The squad-size row hides when the config's squad size is 0 or less.
        squadSize.transform.parent.gameObject.SetActive(config.squadSize > 0);

        bool showDifficulty = true;
        difficultyModifierHeader.gameObject.SetActive(showDifficulty);
        difficultyModifierGroup.gameObject.SetActive(showDifficulty);
        for (int i = 0; i < difficultyImages.Length; i++)
        {
            // Only the image whose index equals the modifier's integer value is shown.
            difficultyImages[i].gameObject.SetActive(showDifficulty && i == (int)config.difficultyModifier);
        }

        if (!hostileFire.isFocused)
            hostileFire.text = config.hostileFirePercent == 0 ? Texts.GetText("UI.Generic.OFF") : config.hostileFirePercent.ToString();
        instantDeath.text = config.instantDeath ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF");
        if (!timeOfDay.isFocused)
            timeOfDay.text = config.hourOfDay == -1 ? Texts.GetText("UI.Generic.Random") : config.hourOfDay.ToString();
    }

    public void SetSquadSize(string valueStr)
    {
        int value = 0;
        // Input that cannot be parsed becomes 0, which the clamp raises to 1; the range is 1 to 6.
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 1, 6);
        config.squadSize = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void RollSquadSize(int delta)
    {
        // Shift multiplies the step by 10, so 3 plus one step becomes 13 and clamps to 6.
        int value = config.squadSize + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
        value = Mathf.Clamp(value, 1, 6);
        config.squadSize = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void RollDifficultyModifier(int delta)
    {
        ServerConfig.DifficultyModifier[] values = Utilities.GetEnumValues<ServerConfig.DifficultyModifier>();
        int index = Array.IndexOf(values, config.difficultyModifier);
        // Steps through the enum's declared values and wraps around: at index 0 with delta -1, -1
        // % n is -1, which becomes n - 1.
        int newIndex = (index + delta) % values.Length;
        if (newIndex < 0) newIndex = values.Length - 1;
        config.difficultyModifier = (ServerConfig.DifficultyModifier)newIndex;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void SetHostileFire(string valueStr)
    {
        int value = 0;
        int.TryParse(valueStr, out value);
        value = Mathf.Clamp(value, 0, 200);
        config.hostileFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void RollHostileFire(int delta)
    {
        // Integer division snaps the result down to a multiple of 25: 60 plus one step is 85,
        // which becomes 75; 60 minus one step is 35, which becomes 25.
        int value = (config.hostileFirePercent + delta * 25) / 25 * 25;
        value = Mathf.Clamp(value, 0, 200);
        config.hostileFirePercent = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void RollInstantDeath()
    {
        config.instantDeath = !config.instantDeath;
        GameManager.GetInstance().SetServerConfig(config);
        // Unlike the other setters, this one also refreshes the server info.
        GameManager.GetInstance().UpdateServerInfo();
    }

    public void SetTimeOfDay(string valueStr)
    {
        int value = 0;
        int.TryParse(valueStr, out value);
        // Typed hours clamp to 0 to 23, so random (-1) can only be reached through RollTimeOfDay.
        if (value < 0) value = 0;
        if (value > 23) value = 23;
        config.hourOfDay = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void RollTimeOfDay(int delta)
    {
        int value = config.hourOfDay + delta * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 5 : 1);
        // Hours cycle from -1 (random) to 23 and wrap: 23 plus one is 24, which becomes -1, and -1
        // minus one becomes 23. With Shift the step is 5, so 21 + 5 = 26 also becomes -1.
        if (value < -1) value = 23;
        if (value > 23) value = -1;
        config.hourOfDay = value;
        GameManager.GetInstance().SetServerConfig(config);
    }

    public void StartGame()
    {
        bool mapReady = GameManager.GetInstance().GetCurrentMapData() != null;
        bool mapCrcCorrect = true;

        // A stored CRC of 0 skips the check; otherwise the loaded map's CRC must equal the one
        // recorded when the map was selected.
        if (GameManager.GetInstance().GetCurrentMapData() != null && GameManager.GetInstance().serverMapCrc != 0 && GameManager.GetInstance().currentMapData.crc32 != GameManager.GetInstance().serverMapCrc)
        {
            mapCrcCorrect = false;
        }

        if (!mapReady)
        {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Room.MapStillDownloadingError"), DialogType.OkMessage, null);
        }
        else if (!mapCrcCorrect)
        {
            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.MapCrcMismatch"));
        }
        else
        {
            // The local player is marked ready before StartMatch.
            GameManager.GetInstance().ToggleReady(PhotonNetwork.player);
            GameManager.GetInstance().StartMatch();
        }
    }

    public void ShowUserGeneratedContent(bool show)
    {
        showUGC = show;

        // The filter group shows only for user content.
        filterGroup.SetActive(showUGC);

        currentPage = 1;
        lastPage = 1;
        RequestFilteredMapList();

        // The warning shows only once, because the presence of the preference key alone marks it
        // as shown.
        if (showUGC && !PlayerPrefs.HasKey("ShownUGCWarningAlready"))
        {
            PlayerPrefs.SetString("ShownUGCWarningAlready", string.Empty);
            PlayerPrefs.Save();

            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.MapPicker.UGCWarning"));
        }
    }
}
