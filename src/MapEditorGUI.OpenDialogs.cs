public partial class MapEditorGUI : AbstractGUIScreen {

	/// <summary>
	/// Draws a text field for an objective ID with a "&gt;" button that opens a picker of known
	/// objective IDs, and returns the ID, which may have been edited. The picker answers later
	/// through tagNameSelectResult. While it is open, this field holds a marker string, and the
	/// chosen ID replaces the marker on a later GUI pass.
	/// </summary>
	private string DrawObjectiveReferenceField(string tagName) {
		UnityEngine.GUILayout.BeginHorizontal(new UnityEngine.GUILayoutOption[0]);
		// The field's text turns red when FindObjectiveByID finds nothing for the current ID, for
		// example an empty or mistyped ID. contentColor is set back to white right after the field
		// so that later controls are not tinted.
		if(this.FindObjectiveByID(tagName) == null) {
			UnityEngine.GUI.contentColor = UnityEngine.Color.red;
		}
		tagName = UnityEngine.GUILayout.TextField(tagName, this.GetScaledTextStyle("textarea", kMediumFont), new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.ExpandWidth(true)});
		UnityEngine.GUI.contentColor = UnityEngine.Color.white;
		if(UnityEngine.GUILayout.Button(">", new UnityEngine.GUILayoutOption[]{UnityEngine.GUILayout.Height(AbstractGUIScreen.ScaledSize(50)), UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(50))})) {
			// Puts the marker string into the returned value so the caller stores it. On later
			// calls, the marker shows that this field is the one waiting for the picker, since
			// other fields can share tagNameSelectResult.
			tagName = "\u2063";
			// Clears any earlier answer before the picker opens, so a result from a previous popup
			// cannot land in this field.
			this.tagNameSelectResult = null;
			this.TogglePopup();
			// Keeps only the text after the last "/": an entry "group/obj1" yields "obj1". An
			// entry without "/" gives LastIndexOf = -1, so Substring(0) keeps the whole string.
			this.popupCallBack = delegate (string s) {
				this.tagNameSelectResult = s.Substring(s.LastIndexOf("/") + 1);
			};
			// Input.mousePosition counts Y from the bottom of the screen, while GUI coordinates
			// count from the top, so the value is flipped. With a screen height of 1080 and a
			// mouse y of 200, the popup Y is 880.
			this.popupMouseY = UnityEngine.Screen.height - (int)UnityEngine.Input.mousePosition.y;
			this.popupData.Clear();
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			// All IDs go into one group under the empty-string key. The map's own objectives come
			// first, then, for campaign missions only, the campaign's global objectives.
			this.popupData.Add(string.Empty, list);
			for(int i = 0; i < this.editedMap.objectives.Count; i++) {
				list.Add(this.editedMap.objectives[i].objectiveID);
			}
			if(this.editedMap.supportedGameStyle == GameStyleID.CampaignMission) {
				for(int j = 0; j < this.editedMap.campaignData.globalObjectives.Count; j++) {
					list.Add(this.editedMap.campaignData.globalObjectives[j].objectiveID);
				}
			}
		}
		// Only a field still holding the marker takes the result, and the result is cleared so
		// that it is used once.
		if(this.tagNameSelectResult != null && tagName == "\u2063") {
			tagName = this.tagNameSelectResult;
			this.tagNameSelectResult = null;
		}
		// When the popup has closed without a choice, the marker becomes an empty ID so that it is
		// not stored as a real objective reference.
		if(!this.showPopup && tagName == "\u2063") {
			tagName = string.Empty;
		}
		UnityEngine.GUILayout.EndHorizontal();
		return tagName;
	}

	/// <summary>
	/// Coroutine that shows the loading screen, rebuilds the terrain minimap mesh, then scans the
	/// navmesh while reporting progress, and finally returns to the editor. Each yield return null
	/// gives up one frame so the loading screen can be drawn before the next long step.
	/// </summary>
	private System.Collections.IEnumerator ScanRoutine() {
		this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
		UnityEngine.Debug.Log("Scanning navmesh");
		LoadingScreenUI.message = "Scanning navmesh...";
		yield return null;
		// Each StartCoroutine is awaited, so the minimap mesh is finished before the navmesh scan
		// begins.
		yield return this.StartCoroutine(GUIManager.GetInstance().mapCache.MakeTerrainMinimapMesh());
		yield return null;
		// The delegate copies every progress value reported by ScanNavmesh into
		// LoadingScreenUI.progress, which drives the loading bar.
		yield return this.StartCoroutine(Utilities.ScanNavmesh(delegate (float progress) {
			LoadingScreenUI.progress = progress;
		}));
		this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, false);
		this.CloseDialog(AbstractGUIScreen.ME_TOOLSMENU, false);
		// When the navmesh overlay is visible, the old indicator object is destroyed and a new one
		// is built, so the overlay matches the fresh scan.
		if(this.showNavMesh) {
			if(this.navMeshObject != null) {
				UnityEngine.Object.Destroy(this.navMeshObject);
			}
			this.BuildNavMeshIndicator();
		}
		yield break;
	}

	/// <summary>
	/// Centres a dialog of scaled DIALOG_WIDTH by DIALOG_HEIGHT on screen. On a 1920-wide screen
	/// with a scaled width of 800, the left edge is 960 - 400 = 560.
	/// </summary>
	private UnityEngine.Rect GetOpenDialogPosition() {
		return new UnityEngine.Rect(UnityEngine.Screen.width / 2 - AbstractGUIScreen.ScaledSize(DIALOG_WIDTH) / 2f, UnityEngine.Screen.height / 2 - AbstractGUIScreen.ScaledSize(DIALOG_HEIGHT) / 2f, AbstractGUIScreen.ScaledSize(DIALOG_WIDTH), AbstractGUIScreen.ScaledSize(DIALOG_HEIGHT));
	}

	/// <summary>
	/// Window function for the open-map dialog. Three tab buttons reload mapList from the map cache
	/// and reset scrolling. The list is then drawn either grouped by campaign or as a flat
	/// selection grid, and OK opens the selected entry with the loader that matches the active tab.
	/// </summary>
	private void DrawOpenDialog(int windowId) {
		UnityEngine.GUI.BringWindowToFront(windowId);
		UnityEngine.Rect position = new UnityEngine.Rect(0, 0, AbstractGUIScreen.ScaledSize(DIALOG_WIDTH), AbstractGUIScreen.ScaledSize(DIALOG_HEIGHT));
		// isMouseOverGUI is OR-ed rather than assigned, so this window can set it for the frame
		// without clearing a true value set by another window.
		isMouseOverGUI |= position.Contains(UnityEngine.Event.current.mousePosition);
		DrawQuad(position, this.guiBackgroundColor);
		UnityEngine.GUI.Box(position, "Open map", this.GetScaledTextStyle("Box", ButtonHeight));
		// The active tab's button is tinted brightGreen and the other two darkGreen. Pressing a
		// tab replaces mapList and scrolls the list back to the top.
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 0f, 60, 265, 50), "My maps", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.MyMaps ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableOwnedMaps(null, null);
			this.openDialogType = OpenDialogType.MyMaps;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 266, 60, 265, 50), "Templates", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.Templates ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableTemplates();
			this.openDialogType = OpenDialogType.Templates;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 533, 60, 265, 50), "Campaigns", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.Campaigns ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableCampaignMaps();
			this.openDialogType = OpenDialogType.Campaigns;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		// These are parallel arrays: index i in mapNames and campaignNames describes mapList[i].
		// Maps without campaignData get an empty campaign name.
		string[] mapNames = new string[this.mapList.Length];
		string[] campaignNames = new string[this.mapList.Length];
		for(int i = 0; i < this.mapList.Length; i++) {
			mapNames[i] = this.mapList[i].name;
			campaignNames[i] = this.mapList[i].campaignData == null ? string.Empty : this.mapList[i].campaignData.campaignName;
		}
		UnityEngine.Rect itemListRect = ScaledSubRect(10f, 120, 780, 620);
		UnityEngine.GUI.Box(itemListRect, UnityEngine.GUIContent.none);
		UnityEngine.GUILayout.BeginArea(itemListRect);
		this.openMapScrollPosition = UnityEngine.GUILayout.BeginScrollView(this.openMapScrollPosition, new UnityEngine.GUILayoutOption[0]);
		// Groups consecutive entries by campaign name, starting a new label and box whenever the
		// name differs from the previous entry's. For campaigns A, A, B the labels are A then B. A
		// later A after B would open a third group.
		if(this.openDialogType == OpenDialogType.Campaigns && this.mapList.Length > 0) {
			string groupName = campaignNames.Length == 0 ? string.Empty : campaignNames[0];
			UnityEngine.GUILayout.Label(groupName, this.GetScaledTextStyle("LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0]);
			UnityEngine.GUILayout.BeginVertical(workingSkin.box, new UnityEngine.GUILayoutOption[0]);
			for(int j = 0; j < this.mapList.Length; j++) {
				if(groupName != campaignNames[j]) {
					groupName = campaignNames[j];
					// Each EndVertical closes the box opened for the previous group, keeping Begin
					// and End calls paired. The EndVertical after the loop closes the last group.
					UnityEngine.GUILayout.EndVertical();
					UnityEngine.GUILayout.Label(groupName, this.GetScaledTextStyle("LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0]);
					UnityEngine.GUILayout.BeginVertical(workingSkin.box, new UnityEngine.GUILayoutOption[0]);
				}
				// A selected entry is drawn with the "LabelBrightLeftSelected" style. Clicking a
				// name stores its index, which is shared with the flat grid.
				if(UnityEngine.GUILayout.Button(mapNames[j], this.GetScaledTextStyle(this.mapListSelectionIndex == j ? "LabelBrightLeftSelected" : "LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0])) {
					this.mapListSelectionIndex = j;
				}
			}
			UnityEngine.GUILayout.EndVertical();
			UnityEngine.GUILayout.FlexibleSpace();
		} else {
			// For the other tabs, a one-column SelectionGrid both draws the names and returns the
			// index of the clicked row.
			this.mapListSelectionIndex = UnityEngine.GUILayout.SelectionGrid(this.mapListSelectionIndex, mapNames, 1, this.GetScaledTextStyle("ServerList", kMediumFont), new UnityEngine.GUILayoutOption[0]);
		}
		UnityEngine.GUILayout.EndScrollView();
		UnityEngine.GUILayout.EndArea();
		// OK acts only when the selection index lies inside the current mapNames array. A negative
		// index, or one at or past the list length, is ignored.
		if(UnityEngine.GUI.Button(ScaledSubRect(695, 745, 100, 50), "OK", this.GetScaledTextStyle("Button", kMediumFont)) && this.mapListSelectionIndex >= 0 && this.mapListSelectionIndex < mapNames.Length) {
			if(this.openDialogType == OpenDialogType.MyMaps) {
				this.DoOpenMap(mapNames[this.mapListSelectionIndex]);
			} else if(this.openDialogType == OpenDialogType.Campaigns) {
				this.DoOpenCampaignMission(mapNames[this.mapListSelectionIndex], campaignNames[this.mapListSelectionIndex]);
			} else if(this.openDialogType == OpenDialogType.Templates) {
				this.DoOpenTemplate(mapNames[this.mapListSelectionIndex]);
			}
			// unsavedNewFile is cleared once an open has been started. Each DoOpen method closes
			// the dialog itself.
			this.unsavedNewFile = false;
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(495, 745, 200, 50), "Cancel", this.GetScaledTextStyle("Button", kMediumFont))) {
			this.CloseDialog(AbstractGUIScreen.ME_OPENMAP, false);
		}
	}

	/// <summary>
	/// Shares the tabs, list and selection with the open dialog. On OK, it reads the selected map's
	/// data from the cache and passes it to importDialogCallback instead of replacing editedMap.
	/// The dialog is not closed on OK.
	/// </summary>
	private void DrawImportDialog(int windowId) {
		UnityEngine.GUI.BringWindowToFront(windowId);
		UnityEngine.Rect position = new UnityEngine.Rect(0, 0, AbstractGUIScreen.ScaledSize(DIALOG_WIDTH), AbstractGUIScreen.ScaledSize(DIALOG_HEIGHT));
		isMouseOverGUI |= position.Contains(UnityEngine.Event.current.mousePosition);
		DrawQuad(position, this.guiBackgroundColor);
		UnityEngine.GUI.Box(position, "Import from:", this.GetScaledTextStyle("Box", ButtonHeight));
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 0f, 60, 265, 50), "My maps", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.MyMaps ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableOwnedMaps(null, null);
			this.openDialogType = OpenDialogType.MyMaps;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 266, 60, 265, 50), "Templates", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.Templates ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableTemplates();
			this.openDialogType = OpenDialogType.Templates;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(position, 533, 60, 265, 50), "Campaigns", this.GetScaledTextStyle("button", kMediumFont, UnityEngine.TextAnchor.MiddleCenter, false, false, this.openDialogType == OpenDialogType.Campaigns ? brightGreen : darkGreen))) {
			mapList = this.guiManager.mapCache.GetAvailableCampaignMaps();
			this.openDialogType = OpenDialogType.Campaigns;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		string[] mapNames = new string[this.mapList.Length];
		string[] campaignNames = new string[this.mapList.Length];
		for(int i = 0; i < this.mapList.Length; i++) {
			mapNames[i] = this.mapList[i].name;
			campaignNames[i] = this.mapList[i].campaignData == null ? string.Empty : this.mapList[i].campaignData.campaignName;
		}
		int mapListLength = this.mapList.Length;
		UnityEngine.Rect itemListRect = ScaledSubRect(10f, 120, 780, 620);
		UnityEngine.GUI.Box(itemListRect, UnityEngine.GUIContent.none);
		UnityEngine.GUILayout.BeginArea(itemListRect);
		this.openMapScrollPosition = UnityEngine.GUILayout.BeginScrollView(this.openMapScrollPosition, new UnityEngine.GUILayoutOption[0]);
		if(this.openDialogType == OpenDialogType.Campaigns && this.mapList.Length > 0) {
			string groupName = campaignNames.Length == 0 ? string.Empty : campaignNames[0];
			UnityEngine.GUILayout.Label(groupName, this.GetScaledTextStyle("LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0]);
			UnityEngine.GUILayout.BeginVertical(workingSkin.box, new UnityEngine.GUILayoutOption[0]);
			for(int j = 0; j < this.mapList.Length; j++) {
				if(groupName != campaignNames[j]) {
					groupName = campaignNames[j];
					UnityEngine.GUILayout.EndVertical();
					UnityEngine.GUILayout.Label(groupName, this.GetScaledTextStyle("LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0]);
					UnityEngine.GUILayout.BeginVertical(workingSkin.box, new UnityEngine.GUILayoutOption[0]);
				}
				if(UnityEngine.GUILayout.Button(mapNames[j], this.GetScaledTextStyle(this.mapListSelectionIndex == j ? "LabelBrightLeftSelected" : "LabelDarkLeft", kMediumFont), new UnityEngine.GUILayoutOption[0])) {
					this.mapListSelectionIndex = j;
				}
			}
			UnityEngine.GUILayout.EndVertical();
			UnityEngine.GUILayout.FlexibleSpace();
		} else {
			// Like the open dialog, this grid is laid out so the scroll view gets its full height
			// and can scroll to every entry.
			this.mapListSelectionIndex = UnityEngine.GUILayout.SelectionGrid(this.mapListSelectionIndex, mapNames, 1, this.GetScaledTextStyle("ServerList", kMediumFont), new UnityEngine.GUILayoutOption[0]);
		}
		UnityEngine.GUILayout.EndScrollView();
		UnityEngine.GUILayout.EndArea();
		if(UnityEngine.GUI.Button(ScaledSubRect(695, 745, 100, 50), "OK", this.GetScaledTextStyle("Button", kMediumFont)) && this.mapListSelectionIndex >= 0 && this.mapListSelectionIndex < mapNames.Length) {
			if(this.openDialogType == OpenDialogType.MyMaps) {
				// ReadMapData receives the location for the active tab, 0uL, the map name and a
				// campaign name, which is empty outside the Campaigns tab.
				this.importDialogCallback(this.guiManager.mapCache.ReadMapData(MapDataLocation.MyMaps, 0uL, mapNames[this.mapListSelectionIndex], string.Empty));
			} else if(this.openDialogType == OpenDialogType.Campaigns) {
				this.importDialogCallback(this.guiManager.mapCache.ReadMapData(MapDataLocation.MyCampaigns, 0uL, mapNames[this.mapListSelectionIndex], campaignNames[this.mapListSelectionIndex]));
			} else if(this.openDialogType == OpenDialogType.Templates) {
				this.importDialogCallback(this.guiManager.mapCache.ReadMapData(MapDataLocation.Templates, 0uL, mapNames[this.mapListSelectionIndex], string.Empty));
			}
		}
		if(UnityEngine.GUI.Button(ScaledSubRect(495, 745, 200, 50), "Cancel", this.GetScaledTextStyle("Button", kMediumFont))) {
			this.CloseDialog(AbstractGUIScreen.ME_OPENMAP, false);
		}
	}

	/// <summary>
	/// Opens one of the user's own maps. It closes the dialog, shows the loading screen and reads
	/// the map data, then sets readOnly. It hands loading to mapCache.OpenMap with MapLoaded as the
	/// success callback and an error handler that returns to the editor with a message.
	/// </summary>
	public void DoOpenMap(string mapName) {
		try {
			this.CloseDialog(AbstractGUIScreen.ME_OPENMAP, false);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
			this.editedMap = this.guiManager.mapCache.ReadMapData(MapDataLocation.MyMaps, 0uL, mapName, string.Empty);
			// readOnly is true only when the map has a nonzero author that differs from the
			// current Steam user's ID. A map with author 0 stays editable.
			this.readOnly = (this.editedMap.author != 0uL) && this.editedMap.author != Steamworks.SteamUser.GetSteamID().m_SteamID;
			this.templateMapFile = false;
			// A failure can surface in two ways: synchronously, caught by the catch block, or
			// later through this delegate. Both paths log the error, switch back to the editor,
			// show the message, request workshop info and reset the UI.
			this.guiManager.mapCache.OpenMap(this.editedMap, false, new System.Action(this.MapLoaded), delegate (System.Exception e) {
				UnityEngine.Debug.LogException(e);
				this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
				GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e.Message);
				this.RequestUGCInfo();
				this.ResetUI();
			});
			// These calls run as soon as OpenMap has been started, without waiting for MapLoaded.
			this.RequestUGCInfo();
			this.ResetUI();
		} catch(System.Exception e2) {
			UnityEngine.Debug.LogException(e2);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
			GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e2.Message);
			this.RequestUGCInfo();
			this.ResetUI();
		}
	}

	/// <summary>
	/// Templates are never read-only. They set templateMapFile, which later suppresses the
	/// missing-workshop-item prompt in OnSteamUGCQueryCompleted.
	/// </summary>
	public void DoOpenTemplate(string mapName) {
		try {
			this.CloseDialog(AbstractGUIScreen.ME_OPENMAP, false);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
			this.editedMap = this.guiManager.mapCache.ReadMapData(MapDataLocation.Templates, 0uL, mapName, string.Empty);
			this.readOnly = false;
			this.templateMapFile = true;
			this.guiManager.mapCache.OpenMap(this.editedMap, false, new System.Action(this.MapLoaded), delegate (System.Exception e) {
				UnityEngine.Debug.LogException(e);
				this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
				GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e.Message);
				this.RequestUGCInfo();
				this.ResetUI();
			});
		} catch(System.Exception e2) {
			UnityEngine.Debug.LogException(e2);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
			GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e2.Message);
			this.RequestUGCInfo();
			this.ResetUI();
		}
	}

	/// <summary>
	/// Campaign missions are read from MyCampaigns using both the map name and the campaign name.
	/// readOnly follows the same author rule as DoOpenMap.
	/// </summary>
	public void DoOpenCampaignMission(string mapName, string campaignName) {
		try {
			this.CloseDialog(AbstractGUIScreen.ME_OPENMAP, false);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
			this.editedMap = this.guiManager.mapCache.ReadMapData(MapDataLocation.MyCampaigns, 0uL, mapName, campaignName);
			this.readOnly = (this.editedMap.author != 0uL) && this.editedMap.author != Steamworks.SteamUser.GetSteamID().m_SteamID;
			this.templateMapFile = false;
			this.guiManager.mapCache.OpenMap(this.editedMap, false, new System.Action(this.MapLoaded), delegate (System.Exception e) {
				UnityEngine.Debug.LogException(e);
				this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
				GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e.Message);
				this.RequestUGCInfo();
				this.ResetUI();
			});
		} catch(System.Exception e2) {
			UnityEngine.Debug.LogException(e2);
			this.guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, true);
			GUIManager.GetInstance().ShowMessage("Could not load map:\n" + e2.Message);
			this.RequestUGCInfo();
			this.ResetUI();
		}
	}

	/// <summary>
	/// Queries workshop details only for maps whose publishedFileID is not Invalid.
	/// lastUGCUpdateTime is cleared first, so no old time remains while the query is pending. The
	/// request asks about that single file, and its call handle is registered with
	/// OnSteamUGCQueryCompletedCallResult to receive the answer.
	/// </summary>
	private void RequestUGCInfo() {
		if(this.editedMap.publishedFileID != Steamworks.PublishedFileId_t.Invalid.m_PublishedFileId) {
			this.lastUGCUpdateTime = null;
			this.lastUGCQueryHandle = Steamworks.SteamUGC.CreateQueryUGCDetailsRequest(new Steamworks.PublishedFileId_t[]{(Steamworks.PublishedFileId_t)this.editedMap.publishedFileID}, 1u);
			Steamworks.SteamAPICall_t APICall = Steamworks.SteamUGC.SendQueryUGCRequest(this.lastUGCQueryHandle);
			this.OnSteamUGCQueryCompletedCallResult.Set(APICall, null);
		}
	}

	/// <summary>
	/// Reads result index 0 of lastUGCQueryHandle, the single file requested in RequestUGCInfo. On
	/// success, it copies the update time, visibility and the work-in-progress and contest-winner
	/// flags into editedMap.
	/// </summary>
	private void OnSteamUGCQueryCompleted(Steamworks.SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
		UnityEngine.Debug.Log("OnSteamUGCQueryCompleted");
		Steamworks.SteamUGCDetails_t details = default(Steamworks.SteamUGCDetails_t);
		bool completed = Steamworks.SteamUGC.GetQueryUGCResult(this.lastUGCQueryHandle, 0u, out details);
		if(completed && details.m_eResult == Steamworks.EResult.k_EResultOK) {
			this.lastUGCUpdateTime = Utilities.FromCtmToDateTime(details.m_rtimeUpdated);
			// Contains is a substring test on the tag string, so a flag is set whenever the tag
			// text appears anywhere in m_rgchTags.
			this.editedMap.workInProgress = details.m_rgchTags.Contains(SteamUGC_Worker.workInProgressTag);
			this.editedMap.workshopVisiblity = details.m_eVisibility;
			this.editedMap.contestWinner = details.m_rgchTags.Contains(SteamUGC_Worker.contestWinnerTag);
		} else if(details.m_eResult == Steamworks.EResult.k_EResultFileNotFound && !this.readOnly && !this.templateMapFile) {
			this.OpenMessageDialog(POPUP, "Your map appears to be missing from steam workshop!\nDo you want to reset the workshop ID so you can upload the map as a new workshop item?", DialogType.YesNoMessage, delegate (bool res) {
				if(res) {
					this.editedMap.publishedFileID = Steamworks.PublishedFileId_t.Invalid.m_PublishedFileId;
				}
			});
		}
	}

	/// <summary>
	/// Covers the whole screen so that the welcome dialog's dimmed backdrop lies over everything
	/// behind it.
	/// </summary>
	private UnityEngine.Rect GetWelcomeDialogPosition() {
		return new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
	}
	/// <summary>
	/// Draws a black backdrop at 0.7 alpha and a scaled 800 by 430 panel with buttons for the
	/// manual, the forums, template maps, the user's own maps and a new map. Every button except
	/// the forum button closes this dialog first.
	/// </summary>
	private void DrawWelcomeDialog(int windowId) {
		UnityEngine.GUI.BringWindowToFront(windowId);
		UnityEngine.Color drawColor = UnityEngine.Color.black;
		drawColor.a = 0.7f;
		DrawQuad(new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), drawColor);
		// The panel is centred horizontally. Its top edge is the screen middle minus one sixth of
		// the scaled 800, so if ScaledSize(800) is 800 on a 1080-high screen, the top is 540 -
		// 133.3 = 406.7.
		UnityEngine.Rect position = new UnityEngine.Rect(UnityEngine.Screen.width / 2 - AbstractGUIScreen.ScaledSize(800f) / 2f, UnityEngine.Screen.height / 2 - AbstractGUIScreen.ScaledSize(800f) / 6f, AbstractGUIScreen.ScaledSize(800f), AbstractGUIScreen.ScaledSize(430f));
		isMouseOverGUI |= position.Contains(UnityEngine.Event.current.mousePosition);
		DrawQuad(position, guiBackgroundColor);
		UnityEngine.GUILayout.BeginArea(position);

		UnityEngine.GUILayout.BeginHorizontal(workingSkin.box, new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.BeginVertical(new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.Space(AbstractGUIScreen.ScaledSize(15f));
		UnityEngine.GUILayout.Label("Welcome to the map editor!", this.GetScaledTextStyle("LabelBrightLeft", ButtonHeight, UnityEngine.TextAnchor.UpperCenter, false, false), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.Space(AbstractGUIScreen.ScaledSize(15f));
		if(UnityEngine.GUILayout.Button("Read the manual", this.GetScaledTextStyle("button", MapEditorGUI.ButtonHeight), new UnityEngine.GUILayoutOption[] {
			UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(770f))
		})) {
			this.CloseDialog(AbstractGUIScreen.ME_WELCOME, false);
			this.OpenGenericDialog(AbstractGUIScreen.HELP_WINDOW, new PositionProvider(this.GetHelpWindowRect), new UnityEngine.GUI.WindowFunction(this.DrawHelpWindow));
		}
		if(UnityEngine.GUILayout.Button("Ask for help on forums", this.GetScaledTextStyle("button", MapEditorGUI.ButtonHeight), new UnityEngine.GUILayoutOption[] {
			UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(770f))
		})) {
			string discussions = "http://steamcommunity.com/app/600460/discussions/";
			// With the Steam overlay enabled, the page opens inside the game. Otherwise it goes to
			// Application.OpenURL, and a message asks the user to switch windows.
			if(Steamworks.SteamUtils.IsOverlayEnabled()) {
				Steamworks.SteamFriends.ActivateGameOverlayToWebPage(discussions);
			} else {
				UnityEngine.Application.OpenURL(discussions);
				this.OpenMessageDialog(POPUP, "Steam overlay not available, opening the page in the steam app! Please switch to the steam app by pressing alt+tab", DialogType.OkMessage, null);
			}
		}
		UnityEngine.GUILayout.Space(AbstractGUIScreen.ScaledSize(50f));
		// The separator is drawn only in the repaint event, where GetLastRect returns the laid-out
		// rectangle of the 50-unit space above. In the layout event, that rectangle is not yet
		// valid.
		if(UnityEngine.Event.current.type == UnityEngine.EventType.repaint) {
			UnityEngine.Rect rect = UnityEngine.GUILayoutUtility.GetLastRect();
			DrawQuad(ScaledSubRect(rect, 15f, 22, 740, 5f), UnityEngine.Color.black);
		}
		if(UnityEngine.GUILayout.Button("Open template maps", this.GetScaledTextStyle("button", MapEditorGUI.ButtonHeight), new UnityEngine.GUILayoutOption[] {
			UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(770f))
		})) {
			this.CloseDialog(AbstractGUIScreen.ME_WELCOME, false);
			// After opening the dialog, its tab state is set directly as if the Templates tab had
			// been pressed, so the list shows templates immediately.
			this.OpenGenericDialog(AbstractGUIScreen.ME_OPENMAP, new PositionProvider(this.GetOpenDialogPosition), new UnityEngine.GUI.WindowFunction(this.DrawOpenDialog));
			mapList = this.guiManager.mapCache.GetAvailableTemplates();
			this.openDialogType = OpenDialogType.Templates;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUILayout.Button("Open my maps/campaigns", this.GetScaledTextStyle("button", MapEditorGUI.ButtonHeight), new UnityEngine.GUILayoutOption[] {
			UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(770f))
		})) {
			this.CloseDialog(AbstractGUIScreen.ME_WELCOME, false);
			this.OpenGenericDialog(AbstractGUIScreen.ME_OPENMAP, new PositionProvider(this.GetOpenDialogPosition), new UnityEngine.GUI.WindowFunction(this.DrawOpenDialog));
			// Same as the My maps tab: loads the owned maps and scrolls to the top.
			mapList = this.guiManager.mapCache.GetAvailableOwnedMaps(null, null);
			this.openDialogType = OpenDialogType.MyMaps;
			this.openMapScrollPosition = UnityEngine.Vector2.zero;
		}
		if(UnityEngine.GUILayout.Button("Start a new map", this.GetScaledTextStyle("button", MapEditorGUI.ButtonHeight), new UnityEngine.GUILayoutOption[] {
			UnityEngine.GUILayout.Width(AbstractGUIScreen.ScaledSize(770f))
		})) {
			// Starting a new map only closes the welcome dialog and leaves the editor's current
			// state untouched.
			this.CloseDialog(AbstractGUIScreen.ME_WELCOME, false);
		}
		UnityEngine.GUILayout.FlexibleSpace();
		UnityEngine.GUILayout.EndVertical();
		UnityEngine.GUILayout.EndHorizontal();
		UnityEngine.GUILayout.EndArea();
	}
}
