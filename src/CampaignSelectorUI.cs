/*
 * Campaign map picker screen. Open switches Photon to offline mode with a local room and
 * GameManager, then fills the list either from the official map cache or, when user content is
 * shown, from a paged Steam UGC query. Query results arrive later in OnSteamUGCQueryCompleted,
 * which builds MapData and hands it to UpdateMapList. Update rebuilds the list rows from mapArray
 * every frame and redraws the labels, paging and selected-map panel. Selecting a map writes a
 * default campaign config and the map identity into GameManager, and StartGame checks that the map
 * is loaded and its CRC matches before starting the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Steamworks;

public class CampaignSelectorUI : AbstractUIScreen
{
    public FrameUI frameUI;

    private bool showWIPMaps;

    private bool noResults;

    private MapData selectedMap;

    public GameObject filterGroup;

    public Toggle showWIPToggle;

    public List<Image> sortingButtons;

    public Sprite[] sortingStateSprites;

    /// <summary>
    /// One state per sorting button, index-aligned with sortingButtons and sortingStateSprites.
    /// SortMaps reads entry 0 for names and entry 1 for ratings.
    /// </summary>
    private SortState[] sortingStates;

    public UIToggleButtonTMPRO officialButton;

    public UIToggleButtonTMPRO UGCButton;

    private bool showUGC;

    public InputField nameFilter;

    public Text loadingLabel;

    public Text NoResultLabel;

    public Text errorLabel;

    public Transform mapListParent;

    public MapListElement mapPrefab;

    public ScrollRect mapListScroll;

    /// <summary>
    /// Maps currently listed. Update keeps exactly one row per entry, so replacing this array is
    /// what redraws the list.
    /// </summary>
    private MapData[] mapArray = new MapData[0];

    private string mapNameFilter = string.Empty;

    private List<MapListElement> activeMapList = new List<MapListElement>();

    /// <summary>
    /// Created in OnEnable. It must exist before RequestFilteredMapList cancels or sets it.
    /// </summary>
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;

    /// <summary>
    /// Zero until a query has been sent. Update treats a zero value as still loading when user
    /// content is shown.
    /// </summary>
    private SteamAPICall_t lastQueryCall;

    private UGCQueryHandle_t lastQueryHandle;

    public Text pageLabel;

    public Button prevPageButton;

    public Button nextPageButton;

    /// <summary>
    /// Pages are 1-based. lastPage only grows past 1 when a query reports more matches than it
    /// returned.
    /// </summary>
    private int currentPage = 1;

    private int lastPage = 1;

    public Image downloadProgress;

    public Text mapName;

	public Text mapDescription;

    public Transform customSettingsPanel;

    public Text difficulty;

    public RawImage mapImage;

	private ServerConfig config;

    /// <summary>
    /// Result of the last UGC query. Open resets it to OK so an old error label does not reappear.
    /// </summary>
    private EResult queryResult = EResult.k_EResultOK;

    public void OnEnable()
    {
        this.OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(new CallResult<SteamUGCQueryCompleted_t>.APIDispatchDelegate(this.OnSteamUGCQueryCompleted));
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        Debug.Log("CampaignSelector Open");
        this.frameUI.gameObject.SetActive(true);
        this.frameUI.UpdateFrameButtons(this.getScreenEnum());
        this.mapPrefab.gameObject.SetActive(false);
        GUIManager.GetInstance().SetCursor(GameCursor.Normal);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        this.nameFilter.text = string.Empty;
        this.queryResult = EResult.k_EResultOK;
        this.showUGC = false;
        this.filterGroup.SetActive(false);
        // Any stored value of 0 or less reads as off. ToggleWIPFilter stores -1 for off.
        this.showWIPMaps = (PlayerPrefs.GetInt("ShowWIPMaps", 0) > 0);
        this.showWIPToggle.isOn = this.showWIPMaps;
        // Only the first button starts as Ascending, so the first list is sorted by name.
        this.sortingStates = new SortState[this.sortingButtons.Count];
        this.sortingStates[0] = SortState.Ascending;
        GUIManager.GetInstance().SetCursor(GameCursor.Normal);
        // Keeps the map that is already chosen in an existing GameManager highlighted.
        this.selectedMap = ((GameManager.GetInstance() == null) ? null : GameManager.GetInstance().currentMapData);
        this.currentPage = 1;
        this.lastPage = 1;
        // Activating the object first lets OnEnable create the call result before
        // RequestFilteredMapList uses it, when the object was inactive.
        base.gameObject.SetActive(true);
        this.RequestFilteredMapList();
        // Leaving any online session for a local offline room lets the GameManager below be
        // instantiated through Photon without a server.
        if (!PhotonNetwork.offlineMode)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom(string.Empty);
        }
        if (GameManager.GetInstance() == null)
        {
            PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
            GameManager gameManager = (GameManager)UnityEngine.Object.FindObjectOfType(typeof(GameManager));
            gameManager.serverConfig = new ServerConfig();
        }
    }

    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        base.gameObject.SetActive(false);
        this.frameUI.gameObject.SetActive(false);
        this.frameUI.UpdateFrameButtons(nextScreen);
        this.mapArray = new MapData[0];
        this.noResults = false;
        // The squad picker and load screen continue the offline session, so the teardown and
        // reconnect to the online lobby happen only for other screens.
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
        return GUIManager.GUIScreen.campaignSelector;
    }

	void Update()
	{
		bool ioFailed;
		// Status labels and paging update only after Steam reports the last query finished. Until
		// then the final else branch shows the loading label.
		if (this.showUGC && this.lastQueryCall.m_SteamAPICall != 0uL && SteamUtils.IsAPICallCompleted(this.lastQueryCall, out ioFailed))
		{
			this.NoResultLabel.gameObject.SetActive(this.queryResult == EResult.k_EResultOK && this.noResults);
			this.loadingLabel.gameObject.SetActive(false);
			this.errorLabel.gameObject.SetActive(this.queryResult != EResult.k_EResultOK);
			// For example, a current page of 2 out of 3 shows both arrows, while page 1 hides the
			// previous arrow.
			this.pageLabel.transform.parent.gameObject.SetActive(this.lastPage > 1);
			if (this.lastPage > 1)
			{
				this.pageLabel.text = Texts.GetText("UI.MapPicker.PageLabel").Replace("{CURRENT}", this.currentPage.ToString()).Replace("{MAX}", this.lastPage.ToString());
				this.prevPageButton.gameObject.SetActive(this.currentPage > 1);
				this.nextPageButton.gameObject.SetActive(this.currentPage < this.lastPage);
			}
		}
		else if (!this.showUGC)
		{
			this.loadingLabel.gameObject.SetActive(false);
			this.pageLabel.transform.parent.gameObject.SetActive(false);
			this.NoResultLabel.gameObject.SetActive(false);
			this.errorLabel.gameObject.SetActive(false);
		}
		else
		{
			this.loadingLabel.gameObject.SetActive(true);
			this.pageLabel.transform.parent.gameObject.SetActive(false);
			this.NoResultLabel.gameObject.SetActive(false);
		}
		// Rows are clones of the inactive prefab. They are added or destroyed from the front until
		// their count equals mapArray.Length, and then each row shows the map at its own index.
		while (this.activeMapList.Count < this.mapArray.Length)
		{
			MapListElement mapListElement = UnityEngine.Object.Instantiate<GameObject>(this.mapPrefab.gameObject, this.mapListParent, true).GetComponent<MapListElement>();
			this.activeMapList.Add(mapListElement);
			mapListElement.gameObject.SetActive(true);
		}
		while (this.activeMapList.Count > this.mapArray.Length)
		{
			MapListElement value = this.activeMapList[0];
			this.activeMapList.RemoveAt(0);
			UnityEngine.Object.Destroy(value.gameObject);
		}
		for (int i = 0; i < this.activeMapList.Count; i++)
		{
			// A row is highlighted when its map name equals the selected map's name.
			this.activeMapList[i].UpdateUI(this.mapArray[i], true, (this.mapArray[i] != null && this.selectedMap != null && this.mapArray[i].name == this.selectedMap.name));
		}
		if (this.selectedMap == null)
		{
			this.mapName.text = Texts.GetText("UI.SoloMission.SelectMap");
			this.mapDescription.text = string.Empty;
			this.mapDescription.transform.parent.gameObject.SetActive(false);
			this.downloadProgress.gameObject.SetActive(false);
			this.mapImage.gameObject.SetActive(false);
			this.customSettingsPanel.gameObject.SetActive(false);
		}
		else
		{
			// The detail panel reflects GameManager's loaded map data. When that is missing but a
			// map id is set, the map is treated as downloading or missing.
			MapData currentMapData = GameManager.GetInstance().GetCurrentMapData();
			if (currentMapData != null)
			{
				this.mapName.text = this.selectedMap.name;
				this.mapDescription.transform.parent.gameObject.SetActive(true);
				this.mapDescription.text = this.selectedMap.description;
				this.downloadProgress.gameObject.SetActive(false);
				this.mapImage.gameObject.SetActive(true);
				this.mapImage.texture = this.selectedMap.image;
				this.customSettingsPanel.gameObject.SetActive(true);
				this.UpdateSettings();
			}
			else if (GameManager.GetInstance().currentMapId != 0uL)
			{
				ulong bytesDownloaded;
				ulong bytesTotal;
				if (SteamUGC.GetItemDownloadInfo((PublishedFileId_t)GameManager.GetInstance().currentMapId, out bytesDownloaded, out bytesTotal))
				{
					this.mapName.text = Texts.GetText("UI.Room.MapDownloadingLabel");
					this.mapDescription.text = string.Empty;
					this.mapDescription.transform.parent.gameObject.SetActive(false);
					this.downloadProgress.gameObject.SetActive(true);
					// A zero total is reported as 0 progress instead of dividing by zero. For
					// example, 300 of 1200 bytes gives 0.25.
					float percentage = (bytesTotal > 0uL) ? (1f * (float)bytesDownloaded / (float)bytesTotal) : 0f;
					this.downloadProgress.fillAmount = percentage;
					this.mapImage.gameObject.SetActive(false);
					// Progress is sent to the master client as a whole percent at most every 0.1
					// seconds. For example, 0.25 is sent as 25.
					if (Utilities.EveryXSeconds("RoomMapDLUpdate", 0.1f, false))
					{
						GameManager.GetInstance().photonView.RPC("UpdatePlayerMapLoadingProgress", PhotonTargets.MasterClient, new object[]
						{
							PhotonNetwork.player,
							(int)(percentage * 100f)
						});
					}
				}
				else
				{
					this.mapName.text = Texts.GetText("UI.Room.MapMissingLabel") + GameManager.GetInstance().currentMapId;
					this.mapDescription.text = string.Empty;
					this.mapDescription.transform.parent.gameObject.SetActive(false);
					this.downloadProgress.gameObject.SetActive(false);
					this.mapImage.gameObject.SetActive(false);
				}
				this.customSettingsPanel.gameObject.SetActive(false);
			}
		}
		this.officialButton.isOn = !this.showUGC;
		this.officialButton.UpdateUI();
		this.UGCButton.isOn = this.showUGC;
		this.UGCButton.UpdateUI();
		// Each button's sprite is picked by casting its SortState to an index into
		// sortingStateSprites.
		for (int j = 0; j < this.sortingButtons.Count; j++)
		{
			this.sortingButtons[j].sprite = this.sortingStateSprites[(int)this.sortingStates[j]];
		}
	}

	public void SelectMap(MapListElement selectedElement)
	{
		// Each pick resets to default campaign settings with customSettings off. Ids above
		// OFFICIAL_MAP_THRESHOLD are loaded as user campaigns, and all others as official ones.
		// Storing the CRC lets StartGame compare it with the loaded map.
		this.selectedMap = selectedElement.mapData;
		ServerConfig serverConfig = ServerConfig.GetDefaultSettingsForMode(GameStyleID.CampaignMission);
		serverConfig.customSettings = false;
		GameManager.GetInstance().SetServerConfig(serverConfig);
		GameManager.GetInstance().SetCurrentMap(((this.selectedMap.publishedFileID > MapCache.OFFICIAL_MAP_THRESHOLD) ? MapDataLocation.UGCCampaign : MapDataLocation.OfficialCampaigns), this.selectedMap.publishedFileID, this.selectedMap.name, string.Empty);
		GameManager.GetInstance().serverMapCrc = this.selectedMap.crc32;
	}

    private void SortMaps()
    {
        // Maps by the one fixed author id always come before every other map. The rest are ordered
        // by the first active sorting column, name and then rating, and they compare equal when
        // both columns are off.
        Array.Sort<MapData>(this.mapArray, delegate (MapData x, MapData y)
        {
            if (x.author == 76561198368336309uL && y.author != 76561198368336309uL)
            {
                return -1;
            }
            if (y.author == 76561198368336309uL && x.author != 76561198368336309uL)
            {
                return 1;
            }
            if (this.sortingStates[0] != SortState.Off)
            {
                if (this.sortingStates[0] == SortState.Ascending)
                {
                    // The Ascending state passes y before x, while Descending passes x before y.
                    return y.name.CompareTo(x.name);
                }
                return x.name.CompareTo(y.name);
            }
            else
            {
                if (this.sortingStates[1] != SortState.Off)
                {
                    if (this.sortingStates[1] == SortState.Ascending)
                    {
                        return y.rating.CompareTo(x.rating);
                    }
                    return x.rating.CompareTo(y.rating);
                }
                return 0;
            }
        });
    }

    /// <summary>
    /// Changing the filter persists the choice and restarts from page 1, because the page count may
    /// change.
    /// </summary>
    public void ToggleWIPFilter()
    {
        this.showWIPMaps = !this.showWIPMaps;
        PlayerPrefs.SetInt("ShowWIPMaps", this.showWIPMaps ? 1 : -1);
        PlayerPrefs.Save();
        this.currentPage = 1;
        this.RequestFilteredMapList();
    }

	private void RequestFilteredMapList()
	{
		// Clearing the array and paging before sending a query leaves the list empty while Update
		// shows the loading label.
		this.lastPage = 1;
		this.mapArray = new MapData[0];
		this.noResults = false;
		base.StartCoroutine(ScrollUpNextFrame(mapListScroll));
		if (showUGC)
		{
			// Cancelling drops any pending completion, so a slower earlier query cannot overwrite
			// the results of this one.
			OnSteamUGCQueryCompletedCallResult.Cancel();
			// Results are ranked by vote and fetched for currentPage. The search text is added
			// only when the filter is non-empty.
			lastQueryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByVote, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, SteamUtils.GetAppID(), SteamUtils.GetAppID(), (uint)this.currentPage);
			if (this.mapNameFilter != null && this.mapNameFilter.Length > 0)
			{
				SteamUGC.SetSearchText(this.lastQueryHandle, this.mapNameFilter);
			}
			SteamUGC.AddRequiredTag(this.lastQueryHandle, SteamUGC_Worker.steamGameStyleTags[8]);
			// Key-value tags are needed because OnSteamUGCQueryCompleted reads player counts,
			// difficulty, tips and CRC from them.
			SteamUGC.SetReturnKeyValueTags(this.lastQueryHandle, true);
			if (!showWIPMaps)
			{
				SteamUGC.AddExcludedTag(this.lastQueryHandle, SteamUGC_Worker.workInProgressTag);
			}
			this.lastQueryCall = SteamUGC.SendQueryUGCRequest(this.lastQueryHandle);
			this.OnSteamUGCQueryCompletedCallResult.Set(this.lastQueryCall, null);
		}
		else
		{
			// Official maps are loaded synchronously from the map cache, so no query handle or
			// call result is involved.
			UpdateMapList(GUIManager.GetInstance().mapCache.GetAvailableOfficialMaps(GameStyleID.CampaignMission));
		}
	}

	private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		Debug.Log("OnSteamUGCQueryCompleted " + pCallback.m_eResult + " " + bIOFailure + " results: " + (int)pCallback.m_unNumResultsReturned);
		this.queryResult = pCallback.m_eResult;
		// For example, 120 matches with 50 returned gives ceil(120/50) = 3 pages. When everything
		// fits in one response, lastPage keeps the 1 set by RequestFilteredMapList.
		if (pCallback.m_unTotalMatchingResults > pCallback.m_unNumResultsReturned)
		{
			this.lastPage = Mathf.CeilToInt((float)pCallback.m_unTotalMatchingResults / 50f);
		}
		List<MapData> list = new List<MapData>((int)pCallback.m_unNumResultsReturned);
		for (int i = 0; i < pCallback.m_unNumResultsReturned; i++)
		{
			SteamUGCDetails_t steamUGCDetails_t;
			// Results that cannot be read, or that report a non-OK status, are skipped, so the
			// list can be shorter than the reported count.
			if (SteamUGC.GetQueryUGCResult(lastQueryHandle, (uint)i, out steamUGCDetails_t) && steamUGCDetails_t.m_eResult == EResult.k_EResultOK)
			{
				MapData mapData = new MapData();
				mapData.name = steamUGCDetails_t.m_rgchTitle;
				mapData.description = steamUGCDetails_t.m_rgchDescription;
				mapData.author = steamUGCDetails_t.m_ulSteamIDOwner;
				mapData.publishedFileID = steamUGCDetails_t.m_nPublishedFileId.m_PublishedFileId;
				mapData.supportedGameStyle = GameStyleID.CampaignMission;
				// Steam scores range from 0 to 1, so 0.8 becomes a rating of 4 out of 5.
				mapData.rating = steamUGCDetails_t.m_flScore * 5f;
				mapData.contestWinner = steamUGCDetails_t.m_rgchTags.Contains(SteamUGC_Worker.contestWinnerTag);
				uint urlSize = 999u;
				string previewUrl = string.Empty;
				SteamUGC.GetQueryUGCPreviewURL(lastQueryHandle, (uint)i, out previewUrl, urlSize);
				// Each preview downloads in its own coroutine and is assigned to mapData.image
				// later. The redraw in Update picks it up once it arrives.
				base.StartCoroutine(DownloadMapPreviews(previewUrl, mapData));
				uint queryUGCNumKeyValueTags = SteamUGC.GetQueryUGCNumKeyValueTags(lastQueryHandle, (uint)i);
				for (int j = 0; j < queryUGCNumKeyValueTags; j++)
				{
					string key = string.Empty;
					string value = string.Empty;
					SteamUGC.GetQueryUGCKeyValueTag(lastQueryHandle, (uint)i, (uint)j, out key, 99u, out value, 99u);
					if (key == "PlayersMin")
					{
						// A value that is not a number is skipped and the default is kept.
						int parsed;
						if (int.TryParse(value, out parsed))
						{
							mapData.recommendedPlayersMin = parsed;
						}
					}
					if (key == "PlayersMax")
					{
						int parsed;
						if (int.TryParse(value, out parsed))
						{
							mapData.recommendedPlayersMax = parsed;
						}
					}
					// Only the difficulty key is compared without regard to case. The other keys
					// must match exactly.
					if (key.Equals("Difficulty", StringComparison.InvariantCultureIgnoreCase))
					{
						int parsed;
						if (int.TryParse(value, out parsed))
						{
							mapData.difficulty = (MapDifficulty)parsed;
						}
					}
					if (key == "MapTips")
					{
						mapData.mapTips = value;
					}
					if (key == "MapCRC")
					{
						// A failed parse leaves crc32 at 0. StartGame skips the CRC comparison
						// when the server CRC is 0.
						uint.TryParse(value, out mapData.crc32);
					}
				}
				list.Add(mapData);
			}
		}
		this.UpdateMapList(list.ToArray());
		// A localized message keyed by the result name is used when one exists. Otherwise the raw
		// result name is shown after "Error: ".
		this.errorLabel.text = (Texts.HasText("UI.MapPicker.Errors." + this.queryResult) ? Texts.GetText("UI.MapPicker.Errors." + this.queryResult) : ("Error: " + this.queryResult.ToString()));
	}

    public IEnumerator DownloadMapPreviews(string imageURL, MapData data)
    {
        WWW bundle = new WWW(imageURL);
        yield return bundle;
        // On failure the map keeps whatever image it already had.
        if (bundle.error == null || bundle.error.Length == 0)
        {
            // The 1x1 texture is only a placeholder that LoadImageIntoTexture resizes to the
            // downloaded image.
            Texture2D texture = new Texture2D(1, 1);
            bundle.LoadImageIntoTexture(texture);
            data.image = texture;
        }
        yield break;
    }

	public void UpdateMapList(MapData[] maps)
	{
		Debug.Log("updating map list");
		// A null array leaves the current list untouched. An empty array marks no results so
		// Update can show the no-result label, and non-empty arrays are sorted in place.
		if (maps != null)
		{
			this.mapArray = maps;
			if (maps.Length == 0)
			{
				this.noResults = true;
			}
			else
			{
				this.SortMaps();
			}
		}
	}

    protected SortState RollSortState(SortState state, System.Action clearSortingButtons)
    {
        // All columns are cleared first, so only the clicked column stays active. The switch rolls
        // the value captured before clearing: Off becomes Ascending, Ascending becomes Descending,
        // and Descending becomes Ascending.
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
		this.sortingStates[index] = this.RollSortState(this.sortingStates[index], new System.Action(this.ClearSortingStates));
		this.SortMaps();
	}

	public void ClearSortingStates()
	{
		for (int i = 0; i < this.sortingStates.Length; i++)
		{
			this.sortingStates[i] = SortState.Off;
		}
	}

	public void SetNameFilter(string nameFilter)
	{
		this.mapNameFilter = nameFilter;
		this.currentPage = 1;
		this.RequestFilteredMapList();
	}

	/// <summary>
	/// Paging stays between 1 and lastPage and re-sends the query for the new page.
	/// </summary>
	public void SetNextPage()
	{
		if (this.lastPage > this.currentPage)
		{
			this.currentPage++;
			this.RequestFilteredMapList();
		}
	}

	public void SetPrevPage()
	{
		if (this.currentPage > 1)
		{
			this.currentPage--;
			this.RequestFilteredMapList();
		}
	}

	private void UpdateSettings()
	{
		this.config = GameManager.GetInstance().GetServerConfig();
		this.difficulty.text = Texts.GetText("UI.Generic.BotDifficultyModifier." + this.config.difficultyModifier).ToUpper();
	}

	public void RollDifficultyModifier(int delta)
    {
        // The index wraps at both ends. For example, with 3 values, index 2 and delta +1 gives 0,
        // and index 0 and delta -1 gives -1, which becomes 2.
        ServerConfig.DifficultyModifier[] enumValues = Utilities.GetEnumValues<ServerConfig.DifficultyModifier>();
        int index = Array.IndexOf<ServerConfig.DifficultyModifier>(enumValues, this.config.difficultyModifier);
        int next = (index + delta) % enumValues.Length;
        if (next < 0)
        {
            next = enumValues.Length - 1;
        }
        this.config.difficultyModifier = (ServerConfig.DifficultyModifier)next;
        GameManager.GetInstance().SetServerConfig(this.config);
    }

    public void StartGame()
    {
        bool mapLoaded = GameManager.GetInstance().GetCurrentMapData() != null;
        bool crcMatches = true;
        // The CRC comparison runs only when a map is loaded and a non-zero server CRC was
        // recorded.
        if (GameManager.GetInstance().GetCurrentMapData() != null && GameManager.GetInstance().serverMapCrc != 0u && GameManager.GetInstance().currentMapData.crc32 != GameManager.GetInstance().serverMapCrc)
        {
            crcMatches = false;
        }
        if (!mapLoaded)
        {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Room.MapStillDownloadingError"), DialogType.OkMessage, null);
        }
        else if (!crcMatches)
        {
            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.Generic.MapCrcMismatch"));
        }
        else
        {
            // In this single-player session the local player is marked ready and the match starts
            // at once.
            GameManager.GetInstance().ToggleReady(PhotonNetwork.player);
            GameManager.GetInstance().StartMatch();
        }
    }

	public void ShowUserGeneratedContent(bool show)
	{
		this.showUGC = show;
		this.filterGroup.SetActive(this.showUGC);
		this.currentPage = 1;
		this.lastPage = 1;
		this.RequestFilteredMapList();
		// The user content warning appears once per install. The saved key's presence, not its
		// value, marks it as shown.
		if (this.showUGC && !PlayerPrefs.HasKey("ShownUGCWarningAlready"))
		{
			PlayerPrefs.SetString("ShownUGCWarningAlready", string.Empty);
			PlayerPrefs.Save();
			GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.MapPicker.UGCWarning"));
		}
	}
}
