/*
 * Runs the map editor screen's lifecycle and its per-frame work. Open and Close set up or tear
 * down offline networking, filter lists, gadgets and cached images, but both skip that work when
 * the other screen is the load screen. MapLoaded runs once a map's objects exist in the scene: it
 * caches scene components, creates the gadget instances, snapshots the terrain splat map and hides
 * helper bodies. Each frame, Update routes mouse input to the terrain, brush or object tools,
 * LateUpdate rebuilds the outline lines, and Draw renders the panel for the current content and
 * handles keyboard shortcuts. Update and LateUpdate do nothing unless the GUI manager's current
 * screen is the map editor.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Arriving from the load screen skips the reset block, so lists and the offline room made
	/// earlier stay as they were; any other previous screen starts a new empty map. Audio, camera
	/// layout, rich presence and branch name are set on every open.
	/// </summary>
	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		if (lastScreen != GUIManager.GUIScreen.loadScreen)
		{
			// Started as a coroutine, so the empty map loads over later frames while the rest of
			// Open continues at once.
			StartCoroutine(LoadNewEmptyMap());
			// Any live connection is dropped before offline mode is turned on and a local room is
			// created.
			PhotonNetwork.Disconnect();
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.CreateRoom(string.Empty); //this is to enable all the networked spasm functions without actually networking stuff

			// The lists are created anew on each fresh entry; Close clears them again when leaving
			// for anything but the load screen.
			filteredTiles = new List<TileData>();
			filteredTileSets = new List<TileSet>();
			filteredEntities = new List<Entity>();
			availableObjects = new List<TileSet>();
			filteredSelectionSets = new List<TileSet>();
			filteredSelectionElements = new List<TileData>();
			filteredObjectSets = new List<TileSet>();
			filteredObjectElements = new List<TileData>();
			filteredSelectionEntities = new List<Entity>();

			filteredArmoryItems = AssetDB.GetInstance().GetEditorArmoryItems();

			// The welcome dialog appears only on a fresh entry, not when coming back from loading
			// a map.
			OpenGenericDialog(ME_WELCOME, GetWelcomeDialogPosition, DrawWelcomeDialog);
		}

		// Mixer volumes are in decibels, and -80 dB is the mixer's lowest attenuation, so the
		// master output is effectively silenced while editing.
		AudioMixer mix = Resources.Load<AudioMixer>("AudioMixer");
		mix.SetFloat("MasterVolume", -80);
		CalcCameraSizeAndPos();
		GUIManager.isEditingMap = true;
		SteamFriends.SetRichPresence("status", "Using map editor.");

		branchName = string.Empty;
		// GetCurrentBetaName returns false when no beta branch is active, which gives "stable";
		// 256 is the size of the name buffer.
		if (!SteamApps.GetCurrentBetaName(out branchName, 256))
			branchName = "stable";
        // Inside the Unity editor the branch is always reported as "bleeding", whatever Steam
        // returned.
        if (Application.isEditor)
            branchName = "bleeding";

    }

	/// <summary>
	/// Mirrors Open: a switch to the load screen keeps all editor state. The camera viewport is
	/// still reset, and the method always returns true, so closing is never refused even when
	/// forceClose is false.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		if (nextScreen != GUIManager.GUIScreen.loadScreen)
		{
			GUIManager.isEditingMap = false;
			PhotonNetwork.Disconnect();
			PhotonNetwork.offlineMode = false;
			availableFaces = null;
			// Removes the line-drawing component that MapLoaded adds to the main camera, so the
			// next MapLoaded does not add a second one.
			Destroy(Camera.main.gameObject.GetComponent<BoundBoxes_drawLines>());
			// Destroyed and nulled so that the null checks in MapLoaded create fresh instances on
			// the next load.
			if (translateGadgetInstance != null)
				Destroy(translateGadgetInstance.gameObject);
			translateGadgetInstance = null;

			if (terrainBrushProjectorInstance != null)
				Destroy(terrainBrushProjectorInstance.gameObject);
			terrainBrushProjectorInstance = null;
			roofPoppingManager = null;

			editedMap = null;
			availableTileSets.Clear();
			availableObjects.Clear();
			tileSetImages.Clear();
			tileImages.Clear();
			entityImages.Clear();
			unitImages.Clear();
			filteredTileSets.Clear();
			filteredTiles.Clear();
			filteredEntities.Clear();
			filteredSelectionSets.Clear();
			selectedSelectionSet = null;
			filteredSelectionElements.Clear();
			filteredSelectionEntities.Clear();
			filteredObjectSets.Clear();
			selectedObjectSet = null;
			filteredObjectElements.Clear();
			selectedObjects.Clear();
			oldSelection.Clear();
			// These two lists can be null here, hence the null-conditional calls.
			translateOldPositions?.Clear();
			translateOldRotations?.Clear();
			filteredArmoryItems.Clear();
			popupData.Clear();
			AmbientSounds.GetInstance().Stop();
			GUIManager.GetInstance().lobby.SetSteamStatus("online");
		}
		// Restores the main camera's viewport to the full screen on every close, whatever the next
		// screen.
		Camera.main.rect = new Rect(0, 0, 1, 1);
		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.mapEditor;
	}

	/// <summary>
	/// Runs after the map's objects are in the scene. The FindObjectOfType lookups expect an
	/// InputHandler and a DayLightCycle to exist; without them these calls return null and the
	/// following lines throw.
	/// </summary>
	public void MapLoaded()
	{
		Debug.Log("Mapeditor MapLoaded()");
		selectedSettings = editedMap.recommendedSettings;
		// The gameplay input handler is disabled, but its game object is still reused below as the
		// editor's camera rig.
		FindObjectOfType<InputHandler>().enabled = false;
		guiManager.SetCursor(GameCursor.Normal);
		sun = FindObjectOfType<DayLightCycle>();
		occlusionData = (OcclusionData)FindObjectOfType(typeof(OcclusionData));
		isoCamera = FindObjectOfType<InputHandler>().gameObject;
		Camera.main.gameObject.AddComponent<BoundBoxes_drawLines>();
		// The camera rig starts at the map origin, at the terrain height found there.
		isoCamera.transform.position = new Vector3(0, TerrainSurface.GetInstance().GetHeightAtLocation(Vector3.zero), 0);
		cameraScript = isoCamera.GetComponentInChildren<IsoCameraMovement>();
		// Far clip (1500) exceeds the farthest zoom (1000) by 500 units, so geometry stays visible
		// at full zoom-out.
		cameraScript.farthestZoom = 1000f;
		Camera.main.farClipPlane = 1500;
		cameralines = Camera.main.GetComponent<BoundBoxes_drawLines> ();
		roofPoppingManager = RoofPoppingManager.GetInstance ();
		// History and selection from any earlier map are dropped so undo cannot act on objects
		// from another map.
		ClearUndoRedoStacks();
		selectedObjects.Clear();
		// The gadgets are created once and reused across map loads; each starts hidden until a
		// tool shows it.
		if (translateGadgetInstance == null)
		{
			translateGadgetInstance = Instantiate(translateGadgetPrefab, Vector3.zero, Quaternion.identity);
			// The YTextPos child is the screen anchor that Draw uses for the gadget's Y label.
			translateGadgetYPos = translateGadgetInstance.Find("YTextPos");
		}
		translateGadgetInstance.gameObject.SetActive(false);

		if (terrainBrushProjectorInstance == null)
		{
			// The 90 degree X rotation points the projector straight down onto the terrain.
			terrainBrushProjectorInstance = Instantiate(terrainBrushProjector, Vector3.zero, Quaternion.Euler(new Vector3(90, 90, 0)));
			terrainBrushProjectorInstance.gameObject.SetActive(false);
			var projector = terrainBrushProjectorInstance.GetComponent<Projector>();
			// The material is cloned so brush changes on this instance do not alter the shared
			// material asset.
			projector.material = Instantiate(projector.material);
		}

		if (gridOverlayInstance == null)
		{
			// Rotated 90 degrees on X so the overlay lies flat on the horizontal plane.
			gridOverlayInstance = Instantiate(gridOverlay, Vector3.zero, Quaternion.Euler (new Vector3 (90, 0, 0)));
		}
		// Lighting is fixed at 11.5 hours with clear weather, so the editor view does not depend
		// on the map's time settings.
		DayLightCycle cyclecomponent = FindObjectOfType<DayLightCycle>();
		cyclecomponent.hourOfDay = 11.5f;
		cyclecomponent.Recalculate();
		DayLightCycle.GetInstance().PlayWeatherEffect(WeatherEffects.Clear);
		TerrainSurface.GetInstance().Initialize();
		// GetAlphamaps returns a [height, width, layers] array; the pre-stroke buffer gets the
		// same dimensions, e.g. a 512 by 512 alphamap with 4 layers gives [512, 512, 4].
		cachedSplatMap = Terrain.activeTerrain.terrainData.GetAlphamaps(0, 0, Terrain.activeTerrain.terrainData.alphamapWidth, Terrain.activeTerrain.terrainData.alphamapHeight);
		preStrokeSplatMap = new float[cachedSplatMap.GetLength(0), cachedSplatMap.GetLength(1), cachedSplatMap.GetLength(2)];
		CopySplatBuffer();
		// This block runs only when the editor is not yet the current screen, as on a load coming
		// in from the load screen; it sets the screen and gathers the scene's helper objects.
		if (guiManager.currentScreen.getScreenEnum() != GUIManager.GUIScreen.mapEditor)
		{
			guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, false);
			currentContent = EditorContent.details;
			playTestSettings = Utilities.LazyClone(editedMap.GetRecommendedSetting());
			spawnPoints = new List<SpawnPoint>(FindObjectsOfType<SpawnPoint>());
			zones = new List<GenericZone>(FindObjectsOfType<GenericZone>());
			// The bodies of zones, scripts, timers, nav holes and terrain holes are hidden in the
			// scene; the lists are kept so the editor panels can find them.
			for (var idx = 0; idx < zones.Count; idx++)
				zones[idx].body.gameObject.SetActive(false);
			scripts = new List<ScriptEvent>(FindObjectsOfType<ScriptEvent>());
			for (var idx = 0; idx < scripts.Count; idx++)
				scripts[idx].body.gameObject.SetActive(false);
			timers = new List<Timer>(FindObjectsOfType<Timer>());
			for (var idx = 0; idx < timers.Count; idx++)
				timers[idx].body.gameObject.SetActive(false);
			navHoles = new List<NavMeshHole>(FindObjectsOfType<NavMeshHole>());
			terrainHoles = new List<TerrainHole>(FindObjectsOfType<TerrainHole>());
			for (var idx = 0; idx < navHoles.Count; idx++)
				navHoles[idx].body.gameObject.SetActive(false);
			for (var idx = 0; idx < terrainHoles.Count; idx++)
				terrainHoles[idx].body.gameObject.SetActive(false);


			//Stop All seasonal gameObjects from Doing things
			SeasonalTile[] tiles = FindObjectsOfType<SeasonalTile>();
			for (int i = 0; i < tiles.Length; i++)
				tiles[i].Hide();
			SeasonalEntity[] entities = FindObjectsOfType<SeasonalEntity>();
			for (int i = 0; i < entities.Length; i++)
				entities[i].Hide();
		}
		AmbientSounds.GetInstance().Play();

		// Runs after all the helper lists are filled so the warnings take them into account.
		FindMapWarnings();

		// The read-only and template messages are independent checks, so both dialogs can open for
		// one map.
		if (readOnly)
			OpenMessageDialog(POPUP, "You do not own this map and cannot upload it!", DialogType.OkMessage, null);

		if (templateMapFile)
			OpenMessageDialog(POPUP, "Template maps are read-only. You can edit and save them, but your changes will be saved to a new map in 'my maps'.", DialogType.OkMessage, null);
	}

	/// <summary>
	/// Returns the panels and tool toggles to their defaults; -1 marks "nothing selected" for each
	/// index. weaponRangeIndicator must already exist, since it is deactivated here.
	/// </summary>
	void ResetUI()
	{
		selectedObjects.Clear();
		showNavMesh = false;
		shownSeasonalTiles = HolidaySeasons.None;
		showBestiary = false;
		behaviorSelection = emptyBehavior;
		tempString = string.Empty;
		behaviorSelectionIndex = -1;
		editedWave = null;
		detailBrushActive = false;
		waveSystemSelectionIndex = -1;
		waveSelectionIndex = -1;
		showPopupArmory = false;
		showWeaponRangeIndicator = false;
		weaponRangeIndicator.SetActive(false);
		currentContent = EditorContent.details;
		guiManager.SetCursor(GameCursor.Normal);
		editingCampaignName = false;
		unitImages.Clear();
	}

	/// <summary>
	/// Returns early unless the map editor is the GUI manager's current screen, so nothing here
	/// runs under another screen.
	/// </summary>
	public void Update ()
	{
		if (guiManager.currentScreen == null || guiManager.currentScreen.getScreenEnum() != GUIManager.GUIScreen.mapEditor)
			return;
		if (isoCamera != null)
		{
			if (!isMouseOverGUI)
			{
				// Only the sign of the scroll counts: the normalized vector has length 1, so an
				// axis of 0.3 moves up one unit and -0.5 moves down one; values within ±0.1 are
				// ignored.
				int mouseScrollSpeed = 1;
				float scrollWheelAxis = Input.GetAxis ("Mouse ScrollWheel");
				if (Mathf.Abs (scrollWheelAxis) > 0.1f)
					isoCamera.transform.position += (scrollWheelAxis * Vector3.up).normalized * mouseScrollSpeed;
				// Camera height is clamped to ±SizeY/2; for example, SizeY 20 gives -10 to 10.
				if (isoCamera.transform.position.y < -editedMap.SizeY / 2f)
					isoCamera.transform.position = new Vector3(isoCamera.transform.position.x, -editedMap.SizeY / 2f, isoCamera.transform.position.z);
				if (isoCamera.transform.position.y > editedMap.SizeY / 2f)
					isoCamera.transform.position = new Vector3 (isoCamera.transform.position.x, editedMap.SizeY / 2f, isoCamera.transform.position.z);
				Vector3 tmp = isoCamera.transform.position;
				// Rounding keeps the working height on whole levels, e.g. 3.6 becomes 4;
				// Mathf.Round sends halves to the even integer, so 2.5 becomes 2.
				tmp.y = Mathf.Round(isoCamera.transform.position.y);
				isoCamera.transform.position = tmp;

            }
			// A horizontal plane through the camera's current height.
			selectedYPlane.SetNormalAndPosition (Vector3.up, Vector3.zero + Vector3.up * isoCamera.transform.position.y);
			// Roof popping is rechecked at most every 0.1 seconds, not every frame.
			if (Utilities.EveryXSeconds("MapeditorRoofPop", 0.1f, false))
			{ 
				HandleRoofPopping();
			}
		}
		// While the mouse is over the editor GUI, or over an open dialog, no scene editing
		// happens; only a visible brush projector is kept placed.
		if(isMouseOverGUI || (guiManager.HasDialogOpen() && guiManager.IsMouseOverGUI()))
		{
			if (terrainBrushProjectorInstance != null && terrainBrushProjectorInstance.gameObject.activeInHierarchy)
			{
				Vector3 hitpoint, hitnormal;
				GameObject o;

				// The ray starts half of ScaledSize(820) to the right of the screen centre, at mid
				// height; Screen.width/2 uses integer division.
				Ray r = Camera.main.ScreenPointToRay(new Vector3(Screen.width/2 + ScaledSize(820f) / 2, Screen.height/2, 0));
				RayCast(r, false, out hitpoint, out hitnormal, out o, false, false, true);

				terrainBrushProjectorInstance.transform.position = hitpoint;

			}

			return;
		}

		{
			// Tools run only while the camera zoom/rotate button is not held.
			if (guiManager.GetInputHandler() != null && !guiManager.GetInputHandler().GetButtonHold(Controls.Camera_Zoom_Rotate))
			{
				switch (currentContent)
				{
					case EditorContent.terrain:
						ClearSelection();
						HandleTerrainEditing();
						break;
					case EditorContent.detailBrush:
						ClearSelection();
						HandleDetailBrush();
						break;
					default:
						// The handlers are tried in order and the first one that returns true
						// handles the frame; selection runs only if none of them did.
						if (selectedObjects.Count > 0)
						{
							if (HandleTranslateselectedObjects())
							{
							}
							else if (HandleAlignSelectedObjects ())
							{ 
							}
							else if (HandleDeleteSelectedObjects())
							{
							}
							else
								HandleSelection();
						}
						else
						{
							if (HandleObjectPlacing())
							{
							}
							else
								HandleSelection();
						}
						break;
				}
			}
		}
		if (gridOverlayInstance != null)
		{
			UpdateGridOverlay();
		}
		// While the camera button is held, the gadget is refreshed instead of the tools running.
		if ((guiManager.GetInputHandler() != null && guiManager.GetInputHandler().GetButtonHold(Controls.Camera_Zoom_Rotate)))
		{
			UpdateTranslateGadget();
		}

		// Script line targets are updated only while the scripts panel is open.
		if (currentContent == EditorContent.scripts)
			for (int i = 0; i < scripts.Count; i++)
				scripts[i].UpdateLineTargets();
	}

	/// <summary>
	/// Runs after Update has moved things. The outlines are cleared and rebuilt each frame, so each
	/// line lasts only one frame.
	/// </summary>
	private void LateUpdate()
	{
		if (guiManager.currentScreen == null || guiManager.currentScreen.getScreenEnum() != GUIManager.GUIScreen.mapEditor)
			return;
		if (cameralines != null)
		{
        cameralines.ClearOutLines ();
			if (isSelecting && rectSelecting)
				UpdateCubeSelection();
			if (drawingBP)
			{
				// Outlines the box spanned from the blueprint start position to the object now
				// being placed.
				Bounds selectionBounds = new Bounds();
				selectionBounds.SetMinMax(drawBPStartPos, objectBeingPlaced.transform.position);
				CalculateSelectionLines(selectionBounds.min, selectionBounds.max, selectionColor);
			}

			// Only nodes within 0.5 of the camera height are drawn, e.g. with the camera at 3.2 a
			// node at y 3 is included. Each node is linked only to its +X and +Z neighbours, so
			// each pair is checked once.
			if (currentContent == EditorContent.blueprint && showBPOverlay)
			{
				List<Segment> walls = new List<Segment>();
				List<Segment> floors = new List<Segment>();
				TileNodeState purebits = TileNodeState.FreeWall | TileNodeState.FreeDoor | TileNodeState.FreeWindow;
				foreach (var node in nodeStates.Keys)
				{
					if (Mathf.Abs(node.y - isoCamera.transform.position.y) > 0.5f)
						continue;
					Vector3 xNeighbour = node + new Vector3(1, 0);
					Vector3 zNeighbour = node + new Vector3(0, 0, 1);
					// A wall segment needs both ends to have any of the free wall, door or window
					// bits; a floor segment needs both ends to be exactly FreeFloor.
					if (nodeStates.ContainsKey(xNeighbour) && ((nodeStates[xNeighbour] & purebits) > 0 && (nodeStates[node] & purebits) > 0))
						walls.Add(new Segment(node, xNeighbour));
					if (nodeStates.ContainsKey(zNeighbour) && (nodeStates[zNeighbour] & purebits) > 0 && (nodeStates[node] & purebits) > 0)
						walls.Add(new Segment(node, zNeighbour));
					if (nodeStates.ContainsKey(xNeighbour) && nodeStates[xNeighbour] == TileNodeState.FreeFloor && nodeStates[node] == TileNodeState.FreeFloor)
						floors.Add(new Segment(node, xNeighbour));
					if (nodeStates.ContainsKey(zNeighbour) && nodeStates[zNeighbour] == TileNodeState.FreeFloor && nodeStates[node] == TileNodeState.FreeFloor)
						floors.Add(new Segment(node, zNeighbour));
				}
				for (int i = 0; i < walls.Count; i++)
				{
					Vector3[,] vertices = new Vector3[1, 2];
					vertices[0, 0] = walls[i].source;
					vertices[0, 1] = walls[i].end;
					// nodeTileSets must have an entry for every node in a segment, or the indexer
					// throws. The selected colour is used only when both ends belong to the
					// selected tile set.
					bool isSelectedTile = nodeTileSets[walls[i].source] == selectedBPTileSet && nodeTileSets[walls[i].end] == selectedBPTileSet;
					cameralines.setOutlines(vertices, isSelectedTile ? blueprintSelectedSetColor : blueprintWallColor);
				}
				for (int i = 0; i < floors.Count; i++)
				{
					Vector3[,] vertices = new Vector3[1, 2];
					vertices[0, 0] = floors[i].source;
					vertices[0, 1] = floors[i].end;
					bool isSelectedTile = nodeTileSets[floors[i].source] == selectedBPTileSet && nodeTileSets[floors[i].end] == selectedBPTileSet;
					cameralines.setOutlines(vertices, isSelectedTile ? blueprintSelectedSetColor : blueprintFloorColor);
				}
			}
		}
	}

	/// <summary>
	/// IMGUI calls this once for each GUI event, so the shortcut checks below act on whatever event
	/// is current.
	/// </summary>
	public override void Draw ()
	{
		if (translateGadgetInstance != null && translateGadgetInstance.gameObject.activeInHierarchy)
		{
			DrawCurrentYLevel(translateGadgetYPos.gameObject, translateGadgetInstance.gameObject, true);
		}
		if (objectBeingPlaced)
		{
			DrawCurrentYLevel(objectBeingPlaced, objectBeingPlaced, Event.current.shift);
		}
		if (aligningSelection)
		{
			DrawCurrentYLevel(selectedObjects[0], selectedObjects[0], Event.current.shift);
		}

		// Previews may be created again after each Layout event.
		if (Event.current.type == EventType.Layout)
			canMakeNewPreview = true;

		// Cleared at the start of each pass; Update reads this flag to decide whether the mouse is
		// over the GUI.
		isMouseOverGUI = false;
		CalcCameraSizeAndPos ();
		DrawToolBar ();
		// While anything is selected, the selection editor replaces the content panel.
		if (selectedObjects.Count > 0)
			DrawSelectionEditor();
		else
		{
			switch (currentContent)
			{
				// Both character editor contents use the same drawer as campaignCharacterEditor
				// below.
				case EditorContent.charEditor:
				case EditorContent.campaignBarracksCharEditor:
					DrawCharEdior();
					break;
				case EditorContent.itemEditor:
					DrawItemEditor();
					break;
				case EditorContent.terrain:
					DrawTerrainEditor();
					break;
				case EditorContent.tiles:
					BeginEditorWindow();
					DrawTileTools(availableTileSets, false, ref selectedTileset, ref filteredTileSets, ref filteredTiles, ref showTileSets, true, ref filteredEntities);
					EndEditorWindow();
					break;
				case EditorContent.objects:
					BeginEditorWindow();
					DrawTileTools(availableObjects, true, ref selectedObjectSet, ref filteredObjectSets, ref filteredObjectElements, ref showObjectSets, false, ref filteredEntities);
					EndEditorWindow();
					break;
				case EditorContent.detailBrush:
					DrawDetailBrushEditor();
					break;
				case EditorContent.units:
					DrawUnitTools(editedMap.characterDefinitions);
					break;
				case EditorContent.vehicles:
					DrawVehicleList();
					break;
				case EditorContent.Armory:
					DrawItemTools(armoryTypeFilter);
					break;
				case EditorContent.details:
					DrawDetailsEditor();
					break;
				case EditorContent.teams:
					DrawTeamEditor();
					break;
				case EditorContent.objectives:
					DrawObjectivesEditor();
					break;
				case EditorContent.zones:
					DrawZonesEditor();
					break;
				case EditorContent.scripts:
					DrawScriptEditor();
					break;
				case EditorContent.gameStyles:
					DrawGameStylesEditor();
					break;
				case EditorContent.navigation:
					DrawNavigationEditor();
					break;
				case EditorContent.spawn:
					DrawSpawnEditor();
					break;
				case EditorContent.wave:
					DrawWavesEditor();
					break;
				case EditorContent.AI:
					DrawAIEditor();
					break;
				case EditorContent.PlayTest:
					DrawPlayTestEditor();
					break;
				case EditorContent.blueprint:
					DrawBluePrintEditor();
					break;
				case EditorContent.campaignLocationsEditor:
					DrawCampaignLocationsEditor();
					break;
				case EditorContent.campaignDialogueEditor:
					DrawDialogueEditor();
					break;
				case EditorContent.campaignObjectives:
					DrawGlobalObjectivesEditor();
					break;
				case EditorContent.campaignTransmissionEditor:
					DrawRadioTransmissionsEditor();
					break;
				case EditorContent.campaignCharacterEditor:
					DrawCharEdior();
					break;
				case EditorContent.campaignBarracksRoster:
					DrawUnitTools(editedMap.campaignData.barracksRoster);
					break;
			}
		}
		if (showPopup)
		{
			DrawPopupPart(string.Empty, 0, popupMouseY);
			// Any mouse press closes the popup. The event is used and the input axes are reset so
			// the click does not also reach the scene.
			if (Event.current.type == EventType.MouseDown)
			{
					TogglePopup();
					Event.current.Use();
					Input.ResetInputAxes();
			}
		}

		HandleCopyPasteDuplicate();
		// The shortcuts fire on key release and call Use so later handlers skip the event. Control
		// tells S (save or toggle continuous placement) and Y (redo or jump to level) apart.
		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.G)
		{
			Event.current.Use();
			snapToGrid = !snapToGrid;
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.S && !Event.current.control)
		{
			Event.current.Use();
			continuousPlacement = !continuousPlacement;
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.S && Event.current.control)
		{
			Event.current.Use();
			SavePressed();
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Z && Event.current.control)
		{
			Event.current.Use();
			Undo();
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Y && Event.current.control)
		{
			Event.current.Use();
			Redo();
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Y && !Event.current.control)
		{
			Event.current.Use();
			Vector3 hitpoint, hitnormal;
			GameObject obj;
			// Moves the camera to the height of the surface under the mouse, snapped, if the ray
			// hit a valid point.
			if (RayCastMouse(false, out hitpoint, out hitnormal, out obj, false, false, true) && !hitpoint.IsInvalid())
			{
				Vector3 newPos = isoCamera.transform.position;
				newPos.y = hitpoint.y;
				newPos = SnapPosition(newPos);
				isoCamera.transform.position = newPos;
			}
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.C && !Event.current.control)
		{
			Event.current.Use();
			// Pivot and local-space toggles refresh the gadget at once so it shows the new mode.
			pivotPoint = !pivotPoint;
			UpdateTranslateGadget();
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.L && !Event.current.control)
		{
			Event.current.Use();
			localSpace = !localSpace;
			UpdateTranslateGadget();
		}

		// Single-letter keys without Control switch the editor content.
		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.D && !Event.current.control)
		{
			Event.current.Use();
			SetEditorContent(EditorContent.detailBrush);
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.T && !Event.current.control)
		{
			Event.current.Use();
			SetEditorContent(EditorContent.tiles);
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.O && !Event.current.control)
		{
			Event.current.Use();
			SetEditorContent(EditorContent.objects);
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.N && !Event.current.control)
		{
			Event.current.Use();
			SetEditorContent(EditorContent.terrain);
		}

		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.U && !Event.current.control)
		{
			Event.current.Use();
			SetEditorContent(EditorContent.terrain);
		}
	}

	/// <summary>
	/// WorldToScreenPoint has its origin at the bottom left while GUI rects start at the top left,
	/// hence Screen.height minus y. The label is shifted left by its own width so it ends at the
	/// projected point; "0.##" shows 2.5 as "  Y: 2.5" and 3 as "  Y: 3".
	/// </summary>
	private void DrawCurrentYLevel(GameObject screenPosSrc, GameObject src, bool drawYLevel)
	{
		Vector3 screenSpacePos = Camera.main.WorldToScreenPoint(screenPosSrc.transform.position);
		Vector3 objectPos = src.transform.position;
		GUIStyle t = GetScaledTextStyle("LabelSelectedLeft", kMediumFont);
		string msg = "  Y: " + objectPos.y.ToString("0.##");
		Vector2 textSize = t.CalcSize(new GUIContent(msg));
		if (drawYLevel)
		{
			DrawTextWithOutline(new Rect(screenSpacePos.x - textSize.x, Screen.height - screenSpacePos.y, ScaledSize(200), ScaledSize(40)), msg, t, Color.black, 2);
		}
		if (snapToGrid)
		{
			// When snapping is on, a "#" is drawn 40 scaled pixels below the label.
			Rect gridIconRect = new Rect(screenSpacePos.x - textSize.x, Screen.height - screenSpacePos.y + ScaledSize(40f), ScaledSize(80), ScaledSize(80));
			DrawTextWithOutline(gridIconRect, "#", GetScaledTextStyle("LabelSelectedLeft", 80), Color.black, 2);
		}
	}

    /// <summary>
    /// Rebuilds a visible mesh from the current navmesh triangulation, replacing any earlier
    /// indicator. It is raised 0.2 units above the navmesh surface and casts no shadows.
    /// </summary>
    private void BuildNavMeshIndicator()
    {
		List<Vector3> vertices = new List<Vector3>();
		List<int> indices = new List<int>();
        NavMeshTriangulation t = NavMesh.CalculateTriangulation ();
        vertices.AddRange (t.vertices);
        indices.AddRange (t.indices);

        if (navMeshObject != null)
            Destroy(navMeshObject);
        navMeshObject = new GameObject("NavMeshIndicator");
		navMeshObject.transform.position += Vector3.up * 0.2f;
        MeshFilter mf = navMeshObject.AddComponent<MeshFilter>();
        MeshRenderer rend = navMeshObject.AddComponent<MeshRenderer>();
        Mesh m = new Mesh();
        m.vertices = vertices.ToArray();
		m.triangles = indices.ToArray();
		mf.mesh = m;

        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rend.sharedMaterial = navMeshMaterial;
    }

	/// <summary>
	/// Needs translateGadgetInstance to exist. The gadget's position takes priority over the object
	/// being placed; with neither active, or snapping off, the overlay is hidden.
	/// </summary>
	private void UpdateGridOverlay()
	{
		if (snapToGrid)
		{
			gridOverlayInstance.SetActive(true);
			if (translateGadgetInstance.gameObject.activeInHierarchy)
			{
				gridOverlayInstance.transform.position = SnapPosition(translateGadgetInstance.position);
			}
			else if (objectBeingPlaced != null)
			{
				gridOverlayInstance.transform.position =  SnapPosition(objectBeingPlaced.transform.position);
			}
			else
			{
				gridOverlayInstance.SetActive(false);
			}
		}
		else
		{
			gridOverlayInstance.SetActive(false);
		}
	}
	/// <summary>
	/// Collects the bounds of each non-trigger collider. If every collider is a trigger, the first
	/// one's bounds are used; with no colliders the array is empty.
	/// </summary>
	private static Bounds[] GetAllBounds(GameObject selectedObj)
	{
		Collider[] cs = selectedObj.GetComponentsInChildren<Collider>();
		var result = new List<Bounds>();
		for (int i = 0; i < cs.Length; i++)
		{
			if (!cs[i].isTrigger)
			{
				result.Add(cs[i].bounds);
			}
		}
		if (result.Count == 0 && cs.Length > 0)
		{
			result.Add(cs[0].bounds);
		}
		return result.ToArray();
	}

	/// <summary>
	/// Merges all collider bounds, triggers included. Without colliders it falls back to the first
	/// child Renderer, which must then exist or this throws.
	/// </summary>
	static Bounds GetMergedBounds(GameObject selectedObj)
	{
		Collider[] cs = selectedObj.GetComponentsInChildren<Collider>();
		if (cs.Length > 0)
		{
			Bounds merged = cs[0].bounds;
			foreach (Collider c in cs)
			{
				merged.Encapsulate(c.bounds);
			}
			return merged;
		}
		return selectedObj.GetComponentInChildren<Renderer>().bounds;
	}
}
