/*
 * Lets the player pick a game mode and a map, either from the local official map cache or from a
 * Steam Workshop query, and then applies the choice to the room. Button handlers change filters,
 * paging or sorting and call RequestFilteredMapList. That call fills mapArray at once for official
 * maps, or sends a UGC query whose CallResult later lands in OnSteamUGCQueryCompleted. Both paths
 * end in UpdateMapList, which stores and sorts mapArray. Every frame, Update resizes the pooled
 * list rows to match mapArray and refreshes labels, the details panel and button icons from the
 * shared fields. Open must run before the sorting handlers, since it allocates sortingStates.
 */
using System.IO;
using System.Linq;
using Photon;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class MapSelectorUI : AbstractUIScreen
{
	public FrameUI frameUI;
	/// <summary>
	/// Maps currently listed; activeMapList holds one row per entry, matched by index in Update.
	/// </summary>
	private MapData[] mapArray = new MapData[0];
	private string mapNameFilter = string.Empty;
	private System.Collections.Generic.List<MapListElement> activeMapList = new System.Collections.Generic.List<MapListElement>();
	private bool showWIPMaps;
	private bool noResults;

	/// <summary>
	/// 1-based page of the workshop query; lastPage is derived from the total match count at 50
	/// results per page.
	/// </summary>
	private int currentPage = 1;
	private int lastPage = 1;

	/// <summary>
	/// Null until a mode is picked; RequestFilteredMapList does nothing while it is null.
	/// </summary>
	private GameStyleID? currentFilter = null;
	private MapDifficulty? difficultyFilter = null;
	private MapData selectedMap;

	public GameObject filterGroup;

	public Toggle showWIPToggle;
	public System.Collections.Generic.List<Image> sortingButtons;
	public Sprite[] sortingStateSprites;
	/// <summary>
	/// One state per sorting button: index 0 sorts by name, index 1 by rating.
	/// </summary>
	private SortState[] sortingStates;


	public InputField nameFilter;
	public Text difficultyFilterHeader;
	public ColoredToggle difficultyToggleAny;
	public ColoredToggle difficultyToggleEasy;
	public ColoredToggle difficultyToggleNormal;
	public ColoredToggle difficultyToggleHard;
	public ColoredToggle difficultyToggleInsane;
	public UIToggleButtonTMPRO officialButton;
	public UIToggleButtonTMPRO UGCButton;
	private bool showUGC = false;
	public Toggle ffaToggle;
	public Toggle tdmToggle;
	public Toggle ltsToggle;
	public Toggle ctfToggle;
	public Toggle coopToggle;
	public Toggle territoryToggle;
	public Toggle customMapToggle;

	public Text loadingLabel;
	public Text NoResultLabel;
	public Text errorLabel;

	//Right screen
	public GameObject selectModeLabel;
	public Image selectedModeImage;
	public Sprite[] modeImages;
	public Text selectedModeLabel;
	public Text selectedMapTitle;
	public Text selectedMapDifficulty;
	public Text selectedMapTipsHeader;
	public Text selectedMapTips;
	public Text selectedMapDescriptionHeader;
	public Text selectedMapDescriptionText;
	public Color[] difficultyColors;

	//Map list
	public Transform mapListParent;
	public MapListElement mapPrefab;
	public ScrollRect mapListScroll;

	/// <summary>
	/// Time of the previous SelectMap call, used to detect a double click.
	/// </summary>
	private float lastClickTime;

	private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
	/// <summary>
	/// Call and handle of the most recent workshop query: Update polls the call to learn when
	/// results are in, and OnSteamUGCQueryCompleted reads each result through the handle.
	/// </summary>
	private SteamAPICall_t lastQueryCall;
	private UGCQueryHandle_t lastQueryHandle;
	private EResult queryResult = EResult.k_EResultOK;

	//Paging
	public Text pageLabel;
	public Button prevPageButton;
	public Button nextPageButton;
	
	
	/// <summary>
	/// Creates the CallResult that routes a finished workshop query to OnSteamUGCQueryCompleted;
	/// RequestFilteredMapList cancels and re-arms it for each new query.
	/// </summary>
	public void OnEnable()
	{
		//register callbacks
		OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.mapSelection;
	}


	/// <summary>
	/// Resets mode, source, name, difficulty and mode toggles on every open, while WIP visibility
	/// and sort order are restored from PlayerPrefs, with name sorting off and rating sorting
	/// descending by default.
	/// </summary>
	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		//reset UI
		frameUI.gameObject.SetActive(true);
		frameUI.UpdateFrameButtons(getScreenEnum());
		// The prefab is only a template for cloned rows, so it stays hidden.
		mapPrefab.gameObject.SetActive(false);
		selectModeLabel.SetActive(true);
		loadingLabel.gameObject.SetActive(false);
		currentFilter = null;
		showUGC = false;

		//ui filters 
		ffaToggle.isOn = false;
		tdmToggle.isOn = false;
		ltsToggle.isOn = false;
		ctfToggle.isOn = false;
		coopToggle.isOn = false;
		territoryToggle.isOn = false;
		customMapToggle.isOn = false;

		nameFilter.text = string.Empty;
		queryResult = EResult.k_EResultOK;

		showWIPMaps = PlayerPrefs.GetInt("ShowWIPMaps", 0) > 0;
		showWIPToggle.isOn = showWIPMaps;

		difficultyFilter = null;
		difficultyToggleAny.SetOnState(true);
		difficultyToggleEasy.SetOnState(false);
		difficultyToggleNormal.SetOnState(false);
		difficultyToggleHard.SetOnState(false);
		difficultyToggleInsane.SetOnState(false);

		filterGroup.SetActive(false);


		// Needs at least two sorting buttons, since slots 0 and 1 are filled here.
		sortingStates = new SortState[sortingButtons.Count];
		sortingStates[0] = (SortState)PlayerPrefs.GetInt("SortMapsByName", (int)SortState.Off);
		sortingStates[1] = (SortState)PlayerPrefs.GetInt("SortMapsByRating", (int)SortState.Descending);

		GUIManager.GetInstance().SetCursor(GameCursor.Normal);
		gameObject.SetActive(true);
		
	}

	/// <summary>
	/// Returns whether the screen may close now. A forced close skips both the warning and the
	/// disconnect. When a GameManager exists and the next screen is not the room, a yes/no dialog
	/// opens and false is returned; on yes, the dialog callback closes, disconnects and opens the
	/// next screen itself.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		if (forceClose)
		{
			CloseInternal(nextScreen);
			return true; //allow closing			
		}

		//check if we leave the room, if yes, give warning
		GameManager gm = GameManager.GetInstance();
		if (gm != null && nextScreen != GUIManager.GUIScreen.room)
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Lobby.LeaveRoomWarning"), DialogType.YesNoMessage, delegate(bool res)
			{
				if (res)
				{
					CloseInternal(nextScreen);
					DisconnectIfRequired(nextScreen);
					GUIManager.GetInstance().CloseDialog();
					GUIManager.GetInstance().OpenNextScreen(getScreenEnum(), nextScreen);
				}
			});
			return false; // don't allow closing until popup result is here.
		}

		//in all other cases also disconnect and close
		DisconnectIfRequired(nextScreen);
		CloseInternal(nextScreen);
		return true; //allow closing immediatelly
	}

	/// <summary>
	/// Only going back to the room keeps the connection; any other next screen disconnects and
	/// closes the open dialog.
	/// </summary>
	public void DisconnectIfRequired(GUIManager.GUIScreen nextScreen)
	{
		bool disconnect = true;
		if (nextScreen == GUIManager.GUIScreen.room)
		{
			disconnect = false;
		}

		// decide if we need to disconnect (leave the room go back into the game)
		if (disconnect)
		{
			Debug.Log("RoomGUI Close() - Disconnecting, status: " + PhotonNetwork.connectionState);
			GameManager.Disconnect();
			GUIManager.GetInstance().CloseDialog();
		}
	}

	private void CloseInternal(GUIManager.GUIScreen nextScreen)
	{
		gameObject.SetActive(false);

		frameUI.gameObject.SetActive(false);
		frameUI.UpdateFrameButtons(nextScreen);

		// Destroys every row and clears the list data, so the next Open starts empty.
		while (activeMapList.Count > 0)
		{
			MapListElement elem = activeMapList[0];
			activeMapList.RemoveAt(0);
			Destroy(elem.gameObject);
		}
		mapArray = new MapData[0];
		noResults = false;
		selectedMap = null;
	}

	// Update is called once per frame
	void Update()
	{
		bool callCompleted;
		// Applies once a workshop query has been sent and has finished. The error label shows for
		// a failed result, the no-results label only for a successful empty result, and the pager
		// only when more than one page exists. Example: on page 1 of 3, the previous button is
		// hidden and the next button is shown.
		if (showUGC && lastQueryCall.m_SteamAPICall != 0 && SteamUtils.IsAPICallCompleted(lastQueryCall, out callCompleted))
		{
			NoResultLabel.gameObject.SetActive(queryResult == EResult.k_EResultOK && noResults);
			loadingLabel.gameObject.SetActive(false);
			errorLabel.gameObject.SetActive(queryResult != EResult.k_EResultOK);
			pageLabel.transform.parent.gameObject.SetActive(lastPage > 1);
			if (lastPage > 1)
			{
				pageLabel.text = Texts.GetText("UI.MapPicker.PageLabel").Replace("{CURRENT}", currentPage.ToString()).Replace("{MAX}", lastPage.ToString());
				prevPageButton.gameObject.SetActive(currentPage > 1);
				nextPageButton.gameObject.SetActive(currentPage < lastPage);
			}
		}
		else if (!showUGC)
		{
			loadingLabel.gameObject.SetActive(false);
			pageLabel.transform.parent.gameObject.SetActive(false);
			NoResultLabel.gameObject.SetActive(false);
			errorLabel.gameObject.SetActive(false);
		}
		else
		{
			//workshop mode but waiting for response - display searching		
			loadingLabel.gameObject.SetActive(currentFilter != null);
			pageLabel.transform.parent.gameObject.SetActive(false);
			NoResultLabel.gameObject.SetActive(false);
			errorLabel.gameObject.SetActive(false);
		}

		//update map entry list
		while (activeMapList.Count < mapArray.Length)
		{
			// Clones the prefab under the list parent until there is one row per map; each clone
			// is activated because the prefab itself is hidden.
			MapListElement newElem = Instantiate(mapPrefab.gameObject, mapListParent, true).GetComponent<MapListElement>();
			activeMapList.Add(newElem);
			newElem.gameObject.SetActive(true);
		}

		// Extra rows are destroyed from the front; which ones go doesn't matter, since every
		// remaining row is refreshed by index below.
		while (activeMapList.Count > mapArray.Length)
		{
			MapListElement elem = activeMapList[0];
			activeMapList.RemoveAt(0);
			Destroy(elem.gameObject);
		}

		for (int i = 0; i < activeMapList.Count; i++)
		{
			// Selection is matched by map name, so every row whose map shares the selected name is
			// highlighted.
			activeMapList[i].UpdateUI(mapArray[i], true, mapArray[i] != null && selectedMap != null && mapArray[i].name == selectedMap.name);
		}

		//update mode & tips panel
		if (currentFilter == null)
		{
			selectedModeImage.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			selectedModeImage.transform.parent.gameObject.SetActive(true);

			// modeImages needs an entry for every GameStyleID value used, and difficultyColors one
			// for every MapDifficulty value, since both arrays are indexed by the enum's integer.
			selectedModeImage.sprite = modeImages[(int)currentFilter];
			selectedModeLabel.text = Texts.GetText("UI.Generic.GameStyleID." + currentFilter).ToUpper();
			if (selectedMap != null)
			{
				selectedMapTitle.gameObject.SetActive(true);
				// The difficulty line is shown only for cooperative maps.
				selectedMapDifficulty.transform.parent.gameObject.SetActive(selectedMap.supportedGameStyle == GameStyleID.Cooperative);
				selectedMapDescriptionHeader.gameObject.SetActive(true);
				selectedMapDescriptionText.gameObject.SetActive(true);
				selectedMapTipsHeader.gameObject.SetActive(true);
				selectedMapTitle.text = selectedMap.name;
				selectedMapTips.text = selectedMap.GetFormattedMapTips(false);
				selectedMapDifficulty.text = Texts.GetText("UI.Generic.Difficulty." + selectedMap.difficulty).ToUpper();
				selectedMapDifficulty.color = difficultyColors[(int)selectedMap.difficulty];
				selectedMapDescriptionText.text = selectedMap.description;
			}
			else
			{
				selectedMapTipsHeader.gameObject.SetActive(false);
				// With no map selected, the tips field shows the description of the current mode
				// instead.
				selectedMapTips.text = Texts.GetText("UI.MapPicker.GameModeDescriptions." + currentFilter);
				selectedMapTitle.gameObject.SetActive(false);
				selectedMapDifficulty.transform.parent.gameObject.SetActive(false);
				selectedMapDescriptionHeader.gameObject.SetActive(false);
				selectedMapDescriptionText.gameObject.SetActive(false);
			}

			// Show difficulty filter only for Custom Missions & Coop
			bool isDifficultyFilterVisible = (currentFilter == GameStyleID.Custom_maps || currentFilter == GameStyleID.Cooperative);

			difficultyFilterHeader.gameObject.SetActive(isDifficultyFilterVisible);
			difficultyToggleAny.gameObject.SetActive(isDifficultyFilterVisible);
			difficultyToggleEasy.gameObject.SetActive(isDifficultyFilterVisible);
			difficultyToggleNormal.gameObject.SetActive(isDifficultyFilterVisible);
			difficultyToggleHard.gameObject.SetActive(isDifficultyFilterVisible);
			difficultyToggleInsane.gameObject.SetActive(isDifficultyFilterVisible);
		}

		//update online/offline buttons icons
		officialButton.isOn = !showUGC;
		officialButton.UpdateUI();
		UGCButton.isOn = showUGC;
		UGCButton.UpdateUI();

		//update sorting buttons icons
		for (int i = 0; i < sortingButtons.Count; i++)
		{
			// Each button shows the sprite at its state's integer value, so sortingStateSprites
			// needs one sprite per SortState used.
			sortingButtons[i].sprite = sortingStateSprites[(int)sortingStates[i]];
		}
	}

	//load map choice list per mode 
	public void SetModeFilter(int modeIndex)
	{
		currentFilter = (GameStyleID)modeIndex;


		PlayerPrefs.SetInt("GameStyleFilter", modeIndex);
		PlayerPrefs.Save();
		selectModeLabel.SetActive(false);
		// The filter group is shown only in workshop mode.
		filterGroup.SetActive(showUGC);

		// Page counts belong to the previous mode's query, so paging restarts at 1.
		currentPage = 1;
		lastPage = 1;

		RequestFilteredMapList();
	}


	/// <summary>
	/// Applies the selected map's recommended server settings, location, workshop ID and CRC to the
	/// GameManager, then returns to the room; without a selection it only shows a pick-a-map
	/// message.
	/// </summary>
	public void DonePressed()
	{
		if(selectedMap != null)
		{
			ServerConfig selectedServerSettings = selectedMap.GetRecommendedSetting();
			GameManager.GetInstance().SetServerConfig(selectedServerSettings);

			GameManager.GetInstance().SetCurrentMap(selectedMap.mapDataLocation, selectedMap.publishedFileID, null, null);
			GameManager.GetInstance().serverMapCrc = selectedMap.crc32;

			GameManager.GetInstance().UpdateServerInfo();

			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.room, false);
		}
		else if (selectedMap == null)
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.MapPicker.PickAMapPopup"), DialogType.OkMessage, null);
		}
	}

	public void CancelPressed()
	{
		GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.room, false);
	}

	/// <summary>
	/// Clicking the already selected map again within 0.3 seconds of the previous click confirms
	/// it, as DonePressed does. Example: clicks at 10.0 s and 10.2 s on the same map confirm it;
	/// clicks at 10.0 s and 10.5 s don't. lastClickTime is updated on every click, whichever map
	/// was clicked.
	/// </summary>
	public void SelectMap(MapListElement selectedElement)
	{
		bool preselected = selectedMap == selectedElement.mapData;
		selectedMap = selectedElement.mapData;
		if (preselected)
		{
			if(Time.time - lastClickTime < 0.3f) //Double-Click
			{
				DonePressed();
			}
		}
		
		lastClickTime = Time.time;
	}

	private void SortMaps()
	{
		// Maps by one fixed author ID sort ahead of all others. Among the rest, name order decides
		// while name sorting is on (trimmed, case-insensitive), and rating decides only while name
		// sorting is off. With both off, the comparer returns 0, and Array.Sort is not stable, so
		// the order is then not defined.
		System.Array.Sort(mapArray, delegate (MapData x, MapData y)
		{
			if (x.author == 76561198368336309 && y.author != 76561198368336309)
			{
				return -1;
			}
			else if (y.author == 76561198368336309 && x.author != 76561198368336309)
			{
				return 1;
			}

			if (sortingStates[0] != SortState.Off)
			{
				if (sortingStates[0] == SortState.Ascending)
				{
					return string.Compare(x.name.Trim(), y.name.Trim(), true);
				}
				else
				{
					return string.Compare(y.name.Trim(), x.name.Trim(), true);
				}
			}

			if (sortingStates[1] != SortState.Off)
			{
				if (sortingStates[1] == SortState.Ascending)
				{
					return x.rating.CompareTo(y.rating);
				}
				else
				{
					return y.rating.CompareTo(x.rating);
				}
			}

			return 0;
		});
	}

	public void ToggleWIPFilter()
	{
		showWIPMaps = !showWIPMaps;
		// Off is stored as -1, which Open still reads as hidden because it tests for a value above
		// 0.
		PlayerPrefs.SetInt("ShowWIPMaps", showWIPMaps ? 1 : -1);
		PlayerPrefs.Save();
		RequestFilteredMapList();
	}

	/// <summary>
	/// Clears the list and selection before new results arrive, so earlier maps don't stay listed
	/// while a workshop query runs.
	/// </summary>
	private void RequestFilteredMapList()
	{
		if (currentFilter == null)
		{
			return;
		}
		mapArray = new MapData[0];
		noResults = false;
		selectedMap = null;
		
		StartCoroutine(ScrollUpNextFrame(mapListScroll));

		if (showUGC)
		{
			// Cancelling drops the pending result of an earlier query, so only the newest query
			// reaches OnSteamUGCQueryCompleted.
			OnSteamUGCQueryCompletedCallResult.Cancel();
			// Queries all ready-to-use workshop items of this app, ranked by vote, for the current
			// 1-based page.
			lastQueryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByVote, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, SteamUtils.GetAppID(), SteamUtils.GetAppID(), (uint)currentPage);
			if (mapNameFilter != null && mapNameFilter.Length > 0)
			{
				SteamUGC.SetSearchText(lastQueryHandle, mapNameFilter);
			}
			// steamGameStyleTags needs a tag for every mode index used.
			SteamUGC.AddRequiredTag(lastQueryHandle, SteamUGC_Worker.steamGameStyleTags[(int)currentFilter]);
			// Key-value tags must be returned so player counts, difficulty, tips and CRC can be
			// read from each result.
			SteamUGC.SetReturnKeyValueTags(lastQueryHandle, true);
			if (!showWIPMaps)
			{
				SteamUGC.AddExcludedTag(lastQueryHandle, SteamUGC_Worker.workInProgressTag);
			}

			// Difficulty is required only in custom and cooperative modes, the same modes for
			// which Update shows the difficulty toggles; the tag value is the enum's integer as
			// text.
			if (difficultyFilter != null && (currentFilter == GameStyleID.Custom_maps || currentFilter == GameStyleID.Cooperative))
			{
				SteamUGC.AddRequiredKeyValueTag(lastQueryHandle, "Difficulty", ((int)difficultyFilter.Value).ToString());
			}
			lastQueryCall = SteamUGC.SendQueryUGCRequest(lastQueryHandle);
			OnSteamUGCQueryCompletedCallResult.Set(lastQueryCall);
		}
		else
		{
			// Official maps come from the local cache synchronously, so no query is left pending.
			UpdateMapList(GUIManager.GetInstance().mapCache.GetAvailableOfficialMaps((GameStyleID)currentFilter));
		}
	}

	/// <summary>
	/// Converts each result on the page into MapData; items whose details can't be read or aren't
	/// OK are skipped.
	/// </summary>
	private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		Debug.Log("OnSteamUGCQueryCompleted " + pCallback.m_eResult + " " + bIOFailure);
		queryResult = pCallback.m_eResult;
		// Page count is derived at 50 results per page: 120 matches give 120 / 50 = 2.4, rounded
		// up to 3 pages. It is updated only when not all matches were returned.
		if (pCallback.m_unTotalMatchingResults > pCallback.m_unNumResultsReturned)
		{
			lastPage = Mathf.CeilToInt((float)pCallback.m_unTotalMatchingResults / 50f);
		}
		System.Collections.Generic.List<MapData> maps = new System.Collections.Generic.List<MapData>((int)pCallback.m_unNumResultsReturned);
		for (int i = 0; i < pCallback.m_unNumResultsReturned; i++)
		{
			SteamUGCDetails_t details;
			bool success = SteamUGC.GetQueryUGCResult(lastQueryHandle, (uint)i, out details);
			if (success && details.m_eResult == EResult.k_EResultOK)
			{
				MapData mapData = new MapData();
				mapData.name = details.m_rgchTitle;
				mapData.description = details.m_rgchDescription;
				mapData.author = details.m_ulSteamIDOwner;
				mapData.publishedFileID = details.m_nPublishedFileId.m_PublishedFileId;
				mapData.mapDataLocation = MapDataLocation.UGC;
				mapData.supportedGameStyle = (GameStyleID)currentFilter;
				// The Steam score is scaled by five, so a score of 0.8 becomes a rating of 4.
				mapData.rating = details.m_flScore * 5f;
				mapData.contestWinner = details.m_rgchTags.Contains(SteamUGC_Worker.contestWinnerTag);

				//try to grab map image
				uint previewSize = 999U;
				string imageURL;
				// The preview image downloads in a coroutine that sets mapData.image later; rows
				// refreshed from the same MapData show it once it is set.
				SteamUGC.GetQueryUGCPreviewURL(lastQueryHandle, (uint)i, out imageURL, previewSize);
				StartCoroutine(DownloadUGCMapPreviews(imageURL, mapData));

				//look for player amount key-value tags
				uint tagCount = SteamUGC.GetQueryUGCNumKeyValueTags(lastQueryHandle, (uint)i);

				for (int t = 0; t < tagCount; t++)
				{
					string key;
					string value;
					SteamUGC.GetQueryUGCKeyValueTag(lastQueryHandle, (uint)i, (uint)t, out key, 99U, out value, 99U);
					int parsedValue;
					if (key == "PlayersMin")
					{
						// A malformed tag value is skipped and the field keeps its default.
						if (int.TryParse(value, out parsedValue))
							mapData.recommendedPlayersMin = parsedValue;
					}
					if (key == "PlayersMax")
					{
						if (int.TryParse(value, out parsedValue))
							mapData.recommendedPlayersMax = parsedValue;
					}
					// Only the Difficulty key is matched ignoring case; the other keys must match
					// exactly.
					if (key.Equals("Difficulty", System.StringComparison.CurrentCultureIgnoreCase))
					{
						if (int.TryParse(value, out parsedValue))
							mapData.difficulty = (MapDifficulty)parsedValue;
					}
					if (key == "MapTips")
					{
						mapData.mapTips = value;
					}
					if (key == "MapCRC")
					{
						// A value that doesn't parse leaves crc32 at 0, since uint.TryParse writes
						// 0 on failure.
						uint.TryParse(value, out mapData.crc32);
					}
				} // for(int t = 0; t < tagCount; t++)
				
				maps.Add(mapData);
			}
		}

		UpdateMapList(maps.ToArray());
		
		// The error text is set on every completion, but Update shows it only when the result is
		// not OK; a localized text for the result code is preferred over the raw code.
		if (Texts.HasText("UI.MapPicker.Errors." + queryResult + ""))
		{
			errorLabel.text = Texts.GetText("UI.MapPicker.Errors." + queryResult + "");
		}
		else
		{
			errorLabel.text = "Error: " + queryResult;
		}
	}

	/// <summary>
	/// Fetches one preview URL. On success, the 1x1 placeholder texture takes the loaded image's
	/// size and content and is stored on the map; on error, the map gets no image.
	/// </summary>
	public System.Collections.IEnumerator DownloadUGCMapPreviews(string imageURL, MapData data)
	{
		WWW req = new WWW(imageURL);
		yield return req;

		if (req.error == null || req.error.Length == 0)
		{
			Texture2D tex = new Texture2D(1, 1);
			req.LoadImageIntoTexture(tex);
			data.image = tex;
		}
	}

	/// <summary>
	/// A null array is ignored and the current list stays. Otherwise the array replaces the list
	/// and clears the selection: an empty array sets noResults, and a non-empty one is sorted with
	/// the current sort states.
	/// </summary>
	public void UpdateMapList(MapData[] maps)
	{
		Debug.Log("updating map list");
		if (maps != null)
		{
			mapArray = maps;
			selectedMap = null;
			if(maps.Length == 0)
			{
				noResults = true;
			}
			else
			{
				SortMaps();
			}
		}
	}

	/// <summary>
	/// Clears every state through the callback first, then returns the next state for the value
	/// passed in: Off becomes Ascending, Ascending becomes Descending, and Descending becomes
	/// Ascending. The old state was passed by value, so clearing the array doesn't change the
	/// result.
	/// </summary>
	protected SortState RollSortState(SortState state, System.Action clearSortingButtons)
	{
		clearSortingButtons();

		switch (state)
		{
			case SortState.Off: { state = SortState.Ascending; } break;
			case SortState.Ascending: { state = SortState.Descending; } break;
			case SortState.Descending: { state = SortState.Ascending; } break;
		}

		return state;
	}

	/// <summary>
	/// Clicking rating while it is off jumps straight to descending and turns name sorting off; any
	/// other click rolls the clicked state and turns the rest off. Example: with name Ascending and
	/// rating Off, clicking rating gives name Off and rating Descending, and a second click gives
	/// rating Ascending. Both states go to PlayerPrefs so that Open restores them.
	/// </summary>
	public void SortBy(int index)
	{
		if (index == 1 && sortingStates[1] == SortState.Off)
		{
			sortingStates[0] = SortState.Off;
			sortingStates[1] = SortState.Descending;

		}
		else
		{
			sortingStates[index] = RollSortState(sortingStates[index], ClearSortingStates);
		}

		//save sorting settings
		SortMaps();
		PlayerPrefs.SetInt("SortMapsByName", (int)sortingStates[0]);
		PlayerPrefs.SetInt("SortMapsByRating", (int)sortingStates[1]);
	}

	public void ClearSortingStates()
	{
		for (int i = 0; i < sortingStates.Length; i++)
		{
			sortingStates[i] = SortState.Off;
		}
			
	}

	/// <summary>
	/// Stores the search text used by workshop queries and requests the list again.
	/// </summary>
	public void SetNameFilter(string nameFilter)
	{
		mapNameFilter = nameFilter;
		RequestFilteredMapList();
	}

	/// <summary>
	/// Moves only while a later page exists.
	/// </summary>
	public void SetNextPage()
	{
		if (lastPage > currentPage)
		{
			currentPage++;
			RequestFilteredMapList();
		}
	}

	public void SetPrevPage()
	{
		if (currentPage > 1)
		{
			currentPage--;
			RequestFilteredMapList();
		}
	}

	/// <summary>
	/// A negative index means any difficulty; the index is stored in PlayerPrefs as given.
	/// </summary>
	public void SetDifficultyFilter(int difficultyIndex)
	{
		if (difficultyIndex < 0)
		{
			difficultyFilter = null;
		}
		else
		{
			difficultyFilter = (MapDifficulty)difficultyIndex;
		}
		PlayerPrefs.SetInt("DifficultyFilter", difficultyIndex);
		PlayerPrefs.Save();

		RequestFilteredMapList();
	}

	/// <summary>
	/// Switching the source restarts paging at page 1. The warning is shown once, because the
	/// presence of the PlayerPrefs key, not its value, records that it was shown.
	/// </summary>
	public void ShowUserGeneratedContent(bool show)
	{
		showUGC = show;
		filterGroup.SetActive(showUGC);
		currentPage = 1;
		lastPage = 1;
		RequestFilteredMapList();

		if (showUGC && !PlayerPrefs.HasKey("ShownUGCWarningAlready"))
		{
			PlayerPrefs.SetString("ShownUGCWarningAlready", string.Empty);
			PlayerPrefs.Save();
			GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.MapPicker.UGCWarning"));
		}
	}
}
