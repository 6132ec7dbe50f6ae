/*
 * Draws the map editor's top toolbar on each IMGUI pass and acts on its clicks. The controls are
 * file actions (exit, new, open, save, help, undo, redo), a play toggle, a row of mode toggles,
 * and a right-hand block of transform, selection and camera-height controls. Every mode toggle
 * goes through SetEditorContent, which tears down the old mode's scene helpers and prepares the
 * new one before storing currentContent. Saving runs in the map cache as a coroutine behind the
 * loading screen, and ShowSavePopup is its completion callback. BeginEditorWindow and
 * EndEditorWindow must be called as a pair around the left editor panel's layout code.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

public partial class MapEditorGUI : AbstractGUIScreen
{
    #region main menu
    /// <summary>
    /// Controls are placed left to right by the column counter c, which moves one MENUBUTTON_WIDTH
    /// per control. Bare c++ statements leave empty columns between groups. A button returns true
    /// only in the GUI pass where it was clicked, so each action below runs once per click.
    /// </summary>
    void DrawToolBar()
    {
        // main menu
        Rect toolbarRect = new Rect(0, 0, Screen.width, ScaledSize(150));
        DrawQuad(toolbarRect, guiBackgroundColor);
        // check for GUI clash with this area
        isMouseOverGUI |= toolbarRect.Contains(Event.current.mousePosition);

        // Worked columns: Exit 0, New 1, Open 2, Save 3, Help 4, Undo 5, Redo 6, Play 7, and
        // column 8 is left empty. Then Terrain 9 to Detail 12, with 13 empty. Then Units 14 to
        // Items 16, with 17 empty. Then Setup 18 through AI 27.
        int c = 0;
        GUI.Label(ScaledSubRect(0, 0, 150, 40), "FILE", GetScaledTextStyle("LabelMapEditor", 30));
        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Exit", menuButtons[3], "Exit"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            // The callback receives true only when the user confirms. A negative answer leaves the
            // editor untouched.
            guiManager.OpenMessageDialog("Are you sure you want to \nleave the current game and return to menu ? ", DialogType.YesNoMessage, (res) =>
            {
                if(res)
                {
                    // The scene named Menu is loaded only when the active scene's build index is
                    // not 1. The GUI screen switch and the connection attempt below run in both
                    // cases.
                    if (SceneManager.GetActiveScene().buildIndex != 1)
                        SceneManager.LoadScene("Menu");

                    guiManager.SetCurrentScreen(GUIManager.GUIScreen.MainMenu, true);
                    LobbyUI.TryConnectToPhotonIfNecessary();
                }
            });
        }
        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("New", menuButtons[0], "NewFile"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            // The new map loads as a coroutine over later frames, while ResetUI runs at once in
            // this pass, so the UI reset does not wait for the load to finish.
            StartCoroutine(LoadNewEmptyMap());
            ResetUI();
        }

        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Open", menuButtons[1], "OpenFile"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            // The owned-map list is fetched again on every click, so the dialog reflects maps
            // saved since it was last opened.
            mapList = guiManager.mapCache.GetAvailableOwnedMaps();
            OpenGenericDialog(ME_OPENMAP, GetOpenDialogPosition, DrawOpenDialog);
            openDialogType = OpenDialogType.MyMaps;
        }

        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Save", menuButtons[2], "SaveFile"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            SavePressed();
        }

        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Help", menuButtons[31], "Help"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            OpenGenericDialog(HELP_WINDOW, GetHelpWindowRect, DrawHelpWindow);
        }

        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Undo", menuButtons[4], "Undo"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            Undo();
        }

        if (GUI.Button(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent("Redo", menuButtons[5], "Redo"), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            Redo();
        }

        // Each toggle uses the same pattern: GUI.Toggle returns the state after any click, and a
        // mismatch with the current value means the toggle was clicked. The returned value itself
        // is discarded. Clicking an already active toggle therefore calls SetEditorContent again
        // with the mode that is already active.
        bool play = currentContent == EditorContent.PlayTest;
        // GUI.color tints every control drawn after it, so the highlight colour is chosen per
        // toggle and reset to white once a group is done.
        GUI.color = play ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), play, new GUIContent("Play", menuButtons[38]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != play)
            SetEditorContent(EditorContent.PlayTest);

        GUI.color = Color.white;
        c++;

        // tile menu
        bool terrain = currentContent == EditorContent.terrain;
        bool tiles = currentContent == EditorContent.tiles;
        bool objects = currentContent == EditorContent.objects;
        bool detailBrush = currentContent == EditorContent.detailBrush;
        // Units also counts as active in the character editor mode, so that toggle stays
        // highlighted there. Clicking it from the character editor switches to the units mode.
        bool units = currentContent == EditorContent.units || currentContent == EditorContent.charEditor;
        bool vehicles = currentContent == EditorContent.vehicles;
        bool armory = currentContent == EditorContent.Armory;
        bool details = currentContent == EditorContent.details;
        bool teams = currentContent == EditorContent.teams;
        bool gameStyles = currentContent == EditorContent.gameStyles;
        bool objectives = currentContent == EditorContent.objectives;
        bool zoneS = currentContent == EditorContent.zones;
        bool script = currentContent == EditorContent.scripts;
        bool navigation = currentContent == EditorContent.navigation;
        bool spawn = currentContent == EditorContent.spawn;
        bool wave = currentContent == EditorContent.wave;
        bool AI = currentContent == EditorContent.AI;

        GUI.color = Color.white;
        GUI.Label(ScaledSubRect(c * MENUBUTTON_WIDTH, 0, 150, 40), "SCENERY", GetScaledTextStyle("LabelMapEditor", 30));
        GUI.color = terrain ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), terrain, new GUIContent("Terrain", menuButtons[6]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != terrain)
            SetEditorContent(EditorContent.terrain);
        GUI.color = tiles ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), tiles, new GUIContent("Tiles", menuButtons[7]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != tiles)
            SetEditorContent(EditorContent.tiles);
        GUI.color = objects ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), objects, new GUIContent("Objects", menuButtons[9]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != objects)
            SetEditorContent(EditorContent.objects);
        GUI.color = detailBrush ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), detailBrush, new GUIContent("Detail", menuButtons[34]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != detailBrush)
            SetEditorContent(EditorContent.detailBrush);

        GUI.color = Color.white;
        c++; // spacer

        GUI.Label(ScaledSubRect(c * MENUBUTTON_WIDTH, 0, 350, 40), "ENTITIES & ITEMS", GetScaledTextStyle("LabelMapEditor", 30));
        GUI.color = units ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), units, new GUIContent("Units", menuButtons[11]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != units)
            SetEditorContent(EditorContent.units);
        GUI.color = vehicles ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), vehicles, new GUIContent("Cars", menuButtons[12]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != vehicles)
            SetEditorContent(EditorContent.vehicles);
        GUI.color = armory ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), armory, new GUIContent("Items", menuButtons[13]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != armory)
            SetEditorContent(EditorContent.Armory);

        GUI.color = Color.white;
        c++;

        GUI.Label(ScaledSubRect((c) * MENUBUTTON_WIDTH, 0, 350, 40), "MAP SETUP & SCRIPTS", GetScaledTextStyle("LabelMapEditor", 30));
        GUI.color = details ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), details, new GUIContent("Setup", menuButtons[20]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != details)
            SetEditorContent(EditorContent.details);
        GUI.color = teams ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), teams, new GUIContent("Teams", menuButtons[21]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != teams)
            SetEditorContent(EditorContent.teams);
        GUI.color = gameStyles ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), gameStyles, new GUIContent("Settings", menuButtons[22]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != gameStyles)
            SetEditorContent(EditorContent.gameStyles);
        GUI.color = objectives ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), objectives, new GUIContent("Goals", menuButtons[23]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != objectives)
            SetEditorContent(EditorContent.objectives);
        GUI.color = zoneS ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), zoneS, new GUIContent("Zones", menuButtons[24]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != zoneS)
            SetEditorContent(EditorContent.zones);
        GUI.color = script ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), script, new GUIContent("Scripts", menuButtons[25]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != script)
            SetEditorContent(EditorContent.scripts);
        GUI.color = navigation ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), navigation, new GUIContent("Path", menuButtons[26]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != navigation)
            SetEditorContent(EditorContent.navigation);
        GUI.color = spawn ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), spawn, new GUIContent("Spawn", menuButtons[27]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != spawn)
            SetEditorContent(EditorContent.spawn);
        GUI.color = wave ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), wave, new GUIContent("Waves", menuButtons[36]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != wave)
        {
            SetEditorContent(EditorContent.wave);
            // Zeroing keyboardControl drops focus from whatever text field held it, so the
            // previous panel's field does not keep receiving typing in the new panel.
            GUIUtility.keyboardControl = 0; //clear keyboard focus
        }
        GUI.color = AI ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect((c++) * MENUBUTTON_WIDTH, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), AI, new GUIContent("AI", menuButtons[37]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != AI)
        {
            SetEditorContent(EditorContent.AI);
            GUIUtility.keyboardControl = 0; //clear keyboard focus
        }
        GUI.color = Color.white;

        // transform gadgets
        Rect rightToolbarRect = new Rect(Screen.width - ScaledSize(600), 0, ScaledSize(600), ScaledSize(150));
        GUI.Label(ScaledSubRect(rightToolbarRect, 0, 0, 250, 40), "TRANSFORM CONTROLS", GetScaledTextStyle("LabelMapEditor", 30));
        // snap to grid
        GUI.color = snapToGrid ? selectionGUIColor : Color.white;
        if (GUI.Toggle(ScaledSubRect(rightToolbarRect, 0, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), snapToGrid, new GUIContent("gridlock", menuButtons[28]), GetScaledTextStyle("MapEditorMenuToggle", 30)) != snapToGrid)
        {
            // The snap, pivot and space settings each refresh the translate gadget straight after
            // flipping, so the gadget shows the new setting in the same frame.
            snapToGrid = !snapToGrid;
            UpdateTranslateGadget();
        }
        // local/global switch
        GUI.color = Color.white;
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 80, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent(pivotPoint ? "pivot" : "center", menuButtons[29]), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            pivotPoint = !pivotPoint;
            UpdateTranslateGadget();
        }

        if (GUI.Button(ScaledSubRect(rightToolbarRect, 160, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent(localSpace ? "local" : "global", menuButtons[30]), GetScaledTextStyle("MapEditorMenuButton", 30)))
        {
            localSpace = !localSpace;
            UpdateTranslateGadget();
        }
        // The placement mode button swaps both its label and its icon with the flag. Unlike the
        // three settings above it, it does not touch the translate gadget.
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 240, 40, MENUBUTTON_WIDTH, MENUBUTTON_HEIGHT), new GUIContent(continuousPlacement ? "cont." : "single",
            continuousPlacement? menuButtons[33] : menuButtons[32]), GetScaledTextStyle("MapEditorMenuToggle", 30)))
        {
            continuousPlacement = !continuousPlacement;
        }
        // selection toggles
        GUI.Label(ScaledSubRect(rightToolbarRect, 320, 0, 250, 40), "SELECTION", GetScaledTextStyle("LabelMapEditor", 30));

        GUIStyle CircleSelector = workingSkin.GetStyle("CircleSelector");
        // A negative overflow pulls the style's drawn background 10 scaled units inward on every
        // side. It is set again on each draw so it keeps up with the current scaling.
        int overFlowValue = -(int)ScaledSize(10);

        CircleSelector.overflow = new RectOffset(overFlowValue,overFlowValue,overFlowValue,overFlowValue);

        // Each selection flag has two controls, a round toggle and a text button beside it. A
        // click on either one flips the same flag.
        if (GUI.Toggle(ScaledSubRect(rightToolbarRect, 320, 40, 35, 35), selectTiles, GUIContent.none, CircleSelector) != selectTiles)           
            selectTiles = !selectTiles;
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 350, 40, 100, 35), "Tiles", GetScaledTextStyle("LabelDarkLeft", 30)))
            selectTiles = !selectTiles;
        if (GUI.Toggle(ScaledSubRect(rightToolbarRect, 320, 75, 35, 35), selectEntities, GUIContent.none, CircleSelector) != selectEntities)
            selectEntities = !selectEntities;
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 350, 75, 150, 35), "Entities", GetScaledTextStyle("LabelDarkLeft", 30)))
            selectEntities = !selectEntities;
        if (GUI.Toggle(ScaledSubRect(rightToolbarRect, 320, 110, 35, 35), selectUnits, GUIContent.none, CircleSelector) != selectUnits)
            selectUnits = !selectUnits;
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 350, 110, 150, 35), "Units", GetScaledTextStyle("LabelDarkLeft", 30)))
            selectUnits = !selectUnits;

        // tile elevation
        GUI.Label(ScaledSubRect(rightToolbarRect, 480, 0, 250, 40), "Y-LEVEL", GetScaledTextStyle("LabelMapEditor", 30));
        // The camera height is shown cut down to an int, and "?" is shown while there is no
        // camera. The buttons below are still drawn without a camera, but the null check stops
        // them acting.
        GUI.Label(ScaledSubRect(rightToolbarRect, 480, 40, 80, 80), isoCamera == null ? "?" : "" + (int)isoCamera.transform.position.y, GetScaledTextStyle("LabelDarkRight", ButtonHeight));
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 560, 40, 40, 40), "/\\", GetScaledTextStyle("MapEditorMenuButton", kMediumFont)) && isoCamera != null) {
            // The camera moves up one unit and its y is then rounded, so a fractional height lands
            // on a whole level. For example, 3.4 becomes 4.4 and then 4. Going down from 3.4 gives
            // 2.4 and then 2.
            isoCamera.transform.position += Vector3.up;
            Vector3 pos = isoCamera.transform.position;
            pos.y = Mathf.Round(isoCamera.transform.position.y);
            isoCamera.transform.position = pos;
        }
        if (GUI.Button(ScaledSubRect(rightToolbarRect, 560, 80, 40, 40), "\\/", GetScaledTextStyle("MapEditorMenuButton", kMediumFont)) && isoCamera != null) {
            isoCamera.transform.position -= Vector3.up;
            Vector3 pos = isoCamera.transform.position;
            pos.y = Mathf.Round(isoCamera.transform.position.y);
            isoCamera.transform.position = pos;
        }
    }

    /// <summary>
    /// Placement is stopped unless the editor is in blueprint mode. The loading screen is then
    /// shown with its message, and every SeasonalEntity's entity component is enabled before the
    /// map is handed to the cache.
    /// </summary>
    void SavePressed()
    {
        Debug.Log("Save");
        if(currentContent != EditorContent.blueprint) StopPlacingObject();

        guiManager.SetCurrentScreen(GUIManager.GUIScreen.loadScreen, false);
        LoadingScreenUI.message = "Saving map";

        SeasonalEntity[] ses = FindObjectsOfType<SeasonalEntity>();
        for(int s = 0; s < ses.Length; s++)
        {
            ses[s].entity.enabled = true;
        }

        // The save runs as a coroutine, and ShowSavePopup is called with its error list when it
        // ends. Both file flags below are cleared straight away, before that result is known, and
        // they are cleared even when the save later reports errors.
        StartCoroutine(guiManager.mapCache.SaveMapAsynch(editedMap, ShowSavePopup));//save editedMap to file as it is
        
        templateMapFile = false;
        unsavedNewFile = false;
    }

    /// <summary>
    /// The editor screen comes back and the undo and redo stacks are emptied whatever the outcome.
    /// An empty error list gives a timed success message. Otherwise only the first exception's
    /// message is shown, in a dialog the user must dismiss.
    /// </summary>
    void ShowSavePopup(List<Exception> errors)
    {
        guiManager.SetCurrentScreen(GUIManager.GUIScreen.mapEditor, false);
        ClearUndoRedoStacks();
        if (errors.Count == 0)
        {
            OpenMessageDialog(ME_MAPSAVED, "Map saved successfully!", DialogType.TimedMessage, null);
        }
        else
        {
            OpenMessageDialog(ME_MAPSAVED, "Error saving map:\n"+errors[0].Message, DialogType.OkMessage, null);
        }
    }

    /// <summary>
    /// The order matters here. Selection is cleared, a blueprint edit is finalized if blueprint
    /// mode is being left, and placement is stopped. Every enter and leave check below compares
    /// newContent with currentContent while it still holds the old mode, which is why
    /// currentContent is assigned only at the end. Moving that assignment up would make every enter
    /// or leave test see the new mode and skip its work.
    /// </summary>
    void SetEditorContent(EditorContent newContent)
    {
        ClearSelection();
        if (currentContent == EditorContent.blueprint) FinalizeBPEdit();
        StopPlacingObject();

        if (newContent == EditorContent.tiles)
        {
            // The set filters are reset to the full available lists each time tiles or objects
            // mode is chosen, so any earlier filtering is dropped.
            showTileSets = true;

            filteredTileSets.Clear();
            filteredTileSets.AddRange(availableTileSets);
        }
        if (newContent == EditorContent.objects)
        {
            showObjectSets = true;

            filteredObjectSets.Clear();
            filteredObjectSets.AddRange(availableObjects);
        }
        if (newContent == EditorContent.terrain)
        {
            if (terrainBrushProjectorInstance != null)
            {
                terrainBrushProjectorInstance.gameObject.SetActive(true);
                Projector p = terrainBrushProjectorInstance.GetComponent<Projector>();
                // For terrain, the tile layers are added to the projector's ignore mask so the
                // brush is not drawn on tiles. The near clip plane is also pushed far back to
                // -100.
                p.ignoreLayers = p.ignoreLayers | tileLayerMask;
                p.nearClipPlane = -100;
                UpdateBrushTexture(terrainSettings:true);
            }
        }
        else if (newContent == EditorContent.detailBrush)
        {
            if (terrainBrushProjectorInstance != null)
            {
                // Entering detail mode always resets the brush rotation and chosen brush index to
                // 0. Its near clip plane of -1.5 is much shallower than the terrain setting.
                detailBrushRotation = 0;
                selectedDetailBrushIndex = 0;

                terrainBrushProjectorInstance.gameObject.SetActive(true);
                Projector p = terrainBrushProjectorInstance.GetComponent<Projector>();
                // The tile bits are cleared, so the detail brush is always projected onto tiles,
                // whatever mode came before.
                p.ignoreLayers = p.ignoreLayers & ~(int)tileLayerMask;
                p.nearClipPlane = -1.5f;
                UpdateBrushTexture(terrainSettings: false);
            }
        }
        else if (terrainBrushProjectorInstance != null)
            terrainBrushProjectorInstance.gameObject.SetActive(false);

        // The spawn point list is rebuilt from the scene only when the spawn mode is entered, not
        // when it is chosen again while already active.
        if (newContent == EditorContent.spawn && currentContent != EditorContent.spawn)
            spawnPoints = new List<SpawnPoint>(FindObjectsOfType<SpawnPoint>());

        if (newContent == EditorContent.zones && currentContent != EditorContent.zones)
        {
            // Zone bodies are shown on entering the zones mode and hidden on leaving it. The list
            // is searched from the scene both times, so zones created in between are included.
            zones = new List<GenericZone>(FindObjectsOfType<GenericZone>());
            for (int i = 0; i < zones.Count; i++)
                zones[i].body.gameObject.SetActive(true);
        }
        if (newContent != EditorContent.zones && currentContent == EditorContent.zones)
        {
            zones = new List<GenericZone>(FindObjectsOfType<GenericZone>());
            for (int i = 0; i < zones.Count; i++)
                zones[i].body.gameObject.SetActive(false);
        }

        if (newContent == EditorContent.scripts && currentContent != EditorContent.scripts)
        {
            // Entering scripts mode also refreshes each script's line targets after showing its
            // body. Timer bodies are shown and hidden alongside the scripts.
            scripts = new List<ScriptEvent>(FindObjectsOfType<ScriptEvent>());
            for (int i = 0; i < scripts.Count; i++)
            {
                scripts[i].body.gameObject.SetActive(true);
                scripts[i].UpdateLineTargets();
            }
            timers = new List<Timer>(FindObjectsOfType<Timer>());
            for (int i = 0; i < timers.Count; i++)
            {
                timers[i].body.gameObject.SetActive(true);
            }
        }
        if (newContent != EditorContent.scripts && currentContent == EditorContent.scripts)
        {
            scripts = new List<ScriptEvent>(FindObjectsOfType<ScriptEvent>());
            for (int i = 0; i < scripts.Count; i++)
                scripts[i].body.gameObject.SetActive(false);
            timers = new List<Timer>(FindObjectsOfType<Timer>());
            for (int i = 0; i < timers.Count; i++)
            {
                timers[i].body.gameObject.SetActive(false);
            }
        }

        if(newContent != EditorContent.navigation && currentContent == EditorContent.navigation)
        {
            // Unlike zones and scripts, nav holes and terrain holes come from the stored lists
            // rather than a scene search. Leaving the navigation mode also destroys the nav mesh
            // indicator object.
            for (int i = 0; i < navHoles.Count; i++)
                navHoles[i].body.gameObject.SetActive(false);

            for (int i = 0; i < terrainHoles.Count; i++)
                terrainHoles[i].body.gameObject.SetActive(false);
            Destroy(navMeshObject);
        }
        if (newContent == EditorContent.navigation && currentContent != EditorContent.navigation)
        {
            for (int i = 0; i < navHoles.Count; i++)
                navHoles[i].body.gameObject.SetActive(true);

            for (int i = 0; i < terrainHoles.Count; i++)
                terrainHoles[i].body.gameObject.SetActive(true);

            // On entering the navigation mode, the indicator is rebuilt only when showNavMesh is
            // set, so that object appears only after it has been built here.
            if (showNavMesh)
                BuildNavMeshIndicator();
        }

        // The face list is fetched from the face cache every time this mode is chosen, even when
        // it is already active.
        if (newContent == EditorContent.gameStyles)
            allFaces = guiManager.GetFaceCache().GetAllFaces();

        // The mode is stored only after all the enter and leave handling above. Every switch also
        // closes the popup armory and hides the weapon range indicator.
        currentContent = newContent;
        showPopupArmory = false;
        weaponRangeIndicator.SetActive(false);
    }
    #endregion

    /// <summary>
    /// The background quad is EDITORWINDOWWIDTH scaled units wide and starts below the 150-unit
    /// toolbar. The mouse check and the layout area share one rect, 810 scaled units wide and inset
    /// 5 units from the left.
    /// </summary>
    void BeginEditorWindow()
    {
        DrawQuad(new Rect(0, ScaledSize(150), ScaledSize(EDITORWINDOWWIDTH), Screen.height), guiBackgroundColor);
        isMouseOverGUI |= new Rect(ScaledSize(5), ScaledSize(150), ScaledSize(810), Screen.height - ScaledSize(150)).Contains(Event.current.mousePosition);
        // BeginArea must be matched by the EndArea in EndEditorWindow within the same GUI pass, or
        // IMGUI layout reports mismatched groups.
        GUILayout.BeginArea(new Rect(ScaledSize(5), ScaledSize(150), ScaledSize(810), Screen.height - ScaledSize(150)));
    }
    /// <summary>
    /// It is static because it only closes the layout area and reads no instance state.
    /// </summary>
    static void EndEditorWindow()
    {
        GUILayout.EndArea();
    }
}
