/*
 * Provides the blueprint mode of the map editor: an immediate-mode panel for picking a drawing
 * tool and a wall, floor or roof tile set, and the logic that turns mouse drags on the grid into
 * node states and rebuilds preview tile objects from them. DrawBluePrintEditor writes the
 * selection state (activeBPTool, selectedBPTileSet and the lastUsedBP*Set fields), which
 * HandleBlueprintModePlacement reads when it paints positions into tempNodeStates and
 * tempNodeTileSets. HandleBlueprintModePlacement reads Input key down and up, so it acts on the
 * frame in which it is called. It commits a finished drag into nodeStates and nodeTileSets as an
 * undoable BluePrintAction. The forceBPReMatch flag lets either method ask for a full rebuild of
 * the tempInstances previews. FinalizeBPEdit runs when blueprint mode is left: it hands every
 * preview object to a single CreateAction, registers those objects for occlusion and restores the
 * earlier snap mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen {
    /// <summary>
    /// Draws the blueprint panel: the exit button, the overlay switch, two rows of tool toggles,
    /// the filter field and a four-column picker for the tile sets that match the active tool.
    /// Clicking a set can run the auto-fill tools immediately.
    /// </summary>
    private void DrawBluePrintEditor()
    {
        // Set again on every draw so grid snapping stays on in blueprint mode; FinalizeBPEdit puts
        // back oldSnapMode on exit.
        snapToGrid = true;
        BeginEditorWindow();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(GUIContent.none, GetScaledMargin("MapEditorBPButtonOn"), GUILayout.Width(ScaledSize(770)), GUILayout.Height(ScaledSize(90))))
        {
            // The edit is finalized first, so the preview objects are already handed to the undo
            // system before placement stops and the content switches back to tiles.
            FinalizeBPEdit();
            StopPlacingObject();
            SetEditorContent(EditorContent.tiles);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(50)));
        GUILayout.Label("BluePrint brushes:", GetScaledTextStyle("LabelDarkLeft",kMediumFont,TextAnchor.LowerLeft), GUILayout.Height(ScaledSize(50)));
        GUILayout.FlexibleSpace();
        // The non-short-circuit | means the label button is still laid out on a pass where the
        // toggle changed. IMGUI needs the same controls in Layout and Repaint, so both must be
        // drawn. Either control flips the flag.
        if (GUILayout.Toggle(showBPOverlay, GUIContent.none, GUILayout.Height(ScaledSize(50))) != showBPOverlay
            | GUILayout.Button("Show overlay", GetScaledTextStyle("LabelDarkLeft", kMediumFont)))
        {
            showBPOverlay = !showBPOverlay;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginVertical(workingSkin.box);

        GUILayout.BeginHorizontal();
        // Each tool uses the same pattern. The toggle returns a value that differs from
        // isActiveTool only when it is clicked, and that click always selects the tool, even if it
        // was already active.
        bool isActiveTool = activeBPTool == BluePrintTools.Rect_Wall;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[0], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Rect_Wall;
            // Switching tools brings back the set last chosen for that category, so wall, floor
            // and roof choices are remembered separately.
            selectedBPTileSet = lastUsedBPWallSet;
        }
        // GetLastRect gives the real button rectangle only during Repaint, so the selection frame
        // is drawn over the active tool only in that event.
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Line_Door;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[2], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Line_Door;
            selectedBPTileSet = lastUsedBPWallSet;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Rect_Floor;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[5], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Rect_Floor;
            selectedBPTileSet = lastUsedBPFloorSet;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Rect_Roof;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[7], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Rect_Roof;
            selectedBPTileSet = lastUsedBPRoofSet;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Eraser;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[4], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Eraser;
            // The eraser paints no tiles and so has no tile set.
            selectedBPTileSet = null;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();

        isActiveTool = activeBPTool == BluePrintTools.Line_Wall;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[1], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Line_Wall;
            selectedBPTileSet = lastUsedBPWallSet;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Line_Window;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[3], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Line_Window;
            selectedBPTileSet = lastUsedBPWallSet;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Auto_Floor;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[6], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Auto_Floor;
            // The auto tools also start with no set. The floor and roof pickers skip the default
            // assignment for them, so nothing is filled until the user clicks a set.
            selectedBPTileSet = null;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.Auto_Roof;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[8], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.Auto_Roof;
            selectedBPTileSet = null;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        isActiveTool = activeBPTool == BluePrintTools.WreckingBall;
        if (GUILayout.Toggle(isActiveTool, blueprintToolIcons[9], workingSkin.button, GUILayout.Width(ScaledSize(130)), GUILayout.Height(ScaledSize(130))) != isActiveTool)
        {
            activeBPTool = BluePrintTools.WreckingBall;
            selectedBPTileSet = null;
        }
        if (Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            if (isActiveTool)
            {
                GUI.Label(buttonRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        // The eraser and wrecking ball take no tile style, so the brush label and the filter field
        // are shown only for the painting tools.
        if (activeBPTool != BluePrintTools.Eraser && activeBPTool != BluePrintTools.WreckingBall)
        {
            GUILayout.Label("Active brush: " + activeBPTool, GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.Height(ScaledSize(50)));

            GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(50)));
            //------------ Tile specific
            GUILayout.Label("Select tile style: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.Width(ScaledSize(200)), GUILayout.Height(ScaledSize(50)));
            //.  Event.current.keyCode == KeyCode.Tab causes a textfield to lose focus, so we comsume the event
            if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t') Event.current.Use();
            tileFilterText = GUILayout.TextField(tileFilterText, GetScaledTextStyle("textarea", kMediumFont), GUILayout.Height(ScaledSize(50)));

            // Shows a "Search..." placeholder over the empty field, drawn in Repaint only because
            // it needs the field's rectangle.
            if (tileFilterText.Equals(string.Empty) && Event.current.type == EventType.Repaint)
            {
                Rect hintRect = GUILayoutUtility.GetLastRect();
                GUI.Label(hintRect, " Search...", GetScaledTextStyle("LabelDimLeft",kMediumFont));
            }
            GUILayout.EndHorizontal();
        }

        // The wall set picker is shown for the enum member with value 0 as well as the line wall,
        // door and window tools.
        if ((int)activeBPTool == 0  || activeBPTool == BluePrintTools.Line_Wall || activeBPTool == BluePrintTools.Line_Door || activeBPTool == BluePrintTools.Line_Window)
        {
            GUILayout.BeginVertical(workingSkin.box);
            BPWallSelectionScrollPos = GUILayout.BeginScrollView(BPWallSelectionScrollPos, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
            // Counts the buttons in the current row so a new horizontal group can be opened after
            // every fourth one.
            int itemCount = 0;
            GUILayout.BeginHorizontal(); 
            foreach (BPTileSet set in blueprintDefinitions.wallSets)
            {
                // Case-insensitive substring match. An empty filter gives IndexOf 0, so every set
                // passes.
                if (set.name.IndexOf(tileFilterText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    //should not be needed, but we provide a baseline set, if there is no default assigned yet
                    if (selectedBPTileSet == null)
                    {
                        // The first set that passes the filter becomes the selection when none is
                        // set yet, so the Equals call below always has a non-null receiver.
                        selectedBPTileSet = set;
                    }

                    bool tilePressed = selectedBPTileSet.Equals(set);

                    BPTileData wallData = set.FindTileDataOfType(TileType.Wall_Straight);
                    if (wallData != null)
                    {
                        itemCount++;
                        // The preview is the first variation of the set's straight wall tile. A
                        // click on any entry, even the selected one, selects that set.
                        if (GUILayout.Toggle(tilePressed, GetTileImage(wallData.variations[0], Vector3.zero), GetScaledTextStyle("MapEditorItemButton",kMediumFont), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != tilePressed)
                        {
                            selectedBPTileSet = set;
                            lastUsedBPWallSet = set;
                            // Makes the next HandleBlueprintModePlacement call rebuild the
                            // previews with the newly selected set.
                            forceBPReMatch = true;
                        }
                        if (Event.current.type == EventType.Repaint)
                        {
                            Rect lastRect = GUILayoutUtility.GetLastRect();
                            if (tilePressed)
                            {
                                GUI.Label(lastRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                            }
                        }

                        // new row?
                        if (itemCount == 4)
                        {
                            // Example: with six matching sets, rows hold 4 and 2 buttons. The
                            // counter resets after the fourth, and the last EndHorizontal below
                            // closes the partial row.
                            itemCount = 0;
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                        }
                    }
                    else
                    {
                        // A set with no straight wall tile has nothing to preview, so it gets no
                        // button and is not counted.
                        Debug.LogWarning("Missing data from BP set: " + set.name);
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }


        if (activeBPTool == BluePrintTools.Rect_Floor || activeBPTool == BluePrintTools.Auto_Floor)
        {
            GUILayout.BeginVertical(workingSkin.box);
            BPFloorSelectionScrollPos = GUILayout.BeginScrollView(BPFloorSelectionScrollPos, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
            int itemCount = 0;
            GUILayout.BeginHorizontal();
            foreach (BPTileSet set in blueprintDefinitions.floorSets)
            {
                // Floor sets must contain at least one tile. Roof sets below are filtered only by
                // whether a preview tile can be found.
                if (set.tiles.Length > 0 && set.name.IndexOf(tileFilterText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    itemCount++;

                    //should not be needed, but we provide a baseline set, if there is no default assigned yet
                    if (selectedBPTileSet == null && activeBPTool != BluePrintTools.Auto_Floor)
                    {
                        // Auto_Floor keeps a null selection until a set is clicked, so the
                        // auto-fill starts only on an explicit choice.
                        selectedBPTileSet = set;
                    }

                    bool tilePressed = (selectedBPTileSet == set);
                    BPTileData floorData = set.FindTileDataOfType(TileType.Floor_Corner_Inside_Large);
                    if(floorData == null)
                    {
                        floorData = set.FindTileDataOfType(TileType.Floor_Middle);
                    }
                    if (floorData == null)
                    {
                        // The count was raised before the preview check, so it is lowered again
                        // here to keep the row breaks at four visible buttons.
                        itemCount--;
                        continue;
                    }

                    // The large inside corner is preferred for the preview, with the plain middle
                    // as the fallback. Both are shown rotated -90 degrees around Y.
                    if (GUILayout.Toggle(tilePressed, GetTileImage(floorData.variations[0], new Vector3(0f, -90f, 0f)), GetScaledTextStyle("MapEditorItemButton", kMediumFont), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != tilePressed)
                    {
                        selectedBPTileSet = set;
                        lastUsedBPFloorSet = set;
                        if (activeBPTool == BluePrintTools.Auto_Floor)
                        {
                            // For Auto_Floor a click fills the floor at once. The flags ask for a
                            // rematch plus a full floor rebuild.
                            BPAutoFillFloor();
                            forceBPReMatch = true;
                            forceBPFullFloorRecalc = true;
                            // Called twice. The first pass rematches, queues every committed floor
                            // preview for removal and sets forceBPReMatch again; the second pass
                            // runs the rematch that the first one requested. Vector3.zero is
                            // passed because no cursor position is needed.
                            HandleBlueprintModePlacement(Vector3.zero);
                            HandleBlueprintModePlacement(Vector3.zero);
                        }
                    }
                    if (Event.current.type == EventType.Repaint)
                    {
                        Rect lastRect = GUILayoutUtility.GetLastRect();
                        if (tilePressed)
                        {
                            GUI.Label(lastRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                        }
                    }

                    // new row?
                    if (itemCount == 4)
                    {
                        itemCount = 0;
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }


        if (activeBPTool == BluePrintTools.Rect_Roof || activeBPTool == BluePrintTools.Auto_Roof)
        {
            GUILayout.BeginVertical(workingSkin.box);
            BPRoofSelectionScrollPos = GUILayout.BeginScrollView(BPRoofSelectionScrollPos, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
            int itemCount = 0;
            GUILayout.BeginHorizontal();
            foreach(BPTileSet set in blueprintDefinitions.roofSets)
            {
                // The roof preview is looked up before the filter, so sets with neither preview
                // tile are never counted and need no correction.
                BPTileData roofData = set.FindTileDataOfType(TileType.Roof_Corner_Inside_Large);
                if (roofData == null)
                {
                    roofData = set.FindTileDataOfType(TileType.Roof_Middle);
                }

                if (roofData != null && set.name.IndexOf(tileFilterText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    itemCount++;
                    //should not be needed, but we provide a baseline set, if there is no default assigned yet
                    if (selectedBPTileSet == null && activeBPTool != BluePrintTools.Auto_Roof)
                    {
                        // As with floors, Auto_Roof keeps a null selection until a set is clicked.
                        selectedBPTileSet = set;
                    }

                    bool tilePressed = (selectedBPTileSet == set);
                    if (GUILayout.Toggle(tilePressed, GetTileImage(roofData.variations[0], new Vector3(0f, -90f, 0f)), GetScaledTextStyle("MapEditorItemButton",kMediumFont), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != tilePressed)
                    {
                        selectedBPTileSet = set;
                        lastUsedBPRoofSet = set;
                        if (activeBPTool == BluePrintTools.Auto_Roof)
                        {
                            // Uses the same fill, flag and double-call sequence as Auto_Floor,
                            // with the roof fill.
                            BPAutoFillRoof();
                            forceBPReMatch = true;
                            forceBPFullFloorRecalc = true;
                            HandleBlueprintModePlacement(Vector3.zero);
                            HandleBlueprintModePlacement(Vector3.zero);
                        }
                    }
                    if (Event.current.type == EventType.Repaint)
                    {
                        Rect lastRect = GUILayoutUtility.GetLastRect();
                        if (tilePressed)
                        {
                            GUI.Label(lastRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                        }
                    }

                    // new row?
                    if (itemCount == 4)
                    {
                        itemCount = 0;
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }


        // Pushes the panel content to the top before the editor window is closed.
        GUILayout.FlexibleSpace();
        EndEditorWindow();
    }
    #region BLUEPRING_LOGIC

    /// <summary>
    /// Turns the blueprint previews into ordinary placed objects with one undo entry and prepares
    /// their occlusion. It always restores the snap mode, even when there is nothing to finalize.
    /// </summary>
    private void FinalizeBPEdit()
    {
        // Works only when previews exist. Leaving blueprint mode with no drawing creates no undo
        // entry and keeps the BP undo stacks.
        if (tempInstances.Count > 0)
        {
            //Add new generated objects to the occlusion tracking
            //we do not add old surviving objects, because they have never been occlusion tested
            //(and would not be persisted into the savegame as unknown.
            List<GameObject> bpActions = new List<GameObject>();
            // The list takes the objects before the dictionaries are cleared. After clearing,
            // later rematches no longer count them as previews and will not destroy them; the
            // CreateAction owns them.
            bpActions.AddRange(tempInstances.Values);

            //needed for undo/redo:
            tempInstances.Clear();
            tempInstanceTileSets.Clear();

            // needed for undo/redo:
            CreateAction addBPHallAction = new CreateAction(bpActions);

            // Hides the object that follows the cursor so it is not mixed in with the finalized
            // objects.
            if (objectBeingPlaced != null)
            {
                objectBeingPlaced.SetActive(false);
            }

            // three steps:
            // 1.) remove roof popping
            OcclusionData data = FindObjectOfType<OcclusionData>() as OcclusionData;
            // The loops below dereference data, so an OcclusionData component must be in the scene
            // whenever there are previews to finalize.
            roofPoppingManager.UnPopRoof();

            //2.) detach our a new objects from the current grouping
            foreach (GameObject go in bpActions)
            {
                // Unregisters each new object from its dynamic registration first, then discovers
                // it again, so each one ends up in fresh occlusion data instead of the temporary
                // blueprint set.
                data.UnRegisterDynamicObject(go);
            }

            //3.) setup a new occlusion data set for this instances only
            foreach (GameObject go in bpActions)
            {
                data.Discover(go);
            }


            // The content is switched back to tiles before the undo entry is recorded.
            currentContent = EditorContent.tiles;
            UndoableActionPerformed(addBPHallAction);
            // The fine-grained blueprint undo steps are dropped once the whole result is one
            // CreateAction.
            ClearBPUndoRedoStacks();
        }

        // Undoes the snapToGrid = true that DrawBluePrintEditor sets on every draw.
        snapToGrid = oldSnapMode;
    }

   
    /// <summary>
    /// Runs one step of blueprint drawing for the grid position under the cursor: it starts a drag
    /// on mouse down, works out the positions for the tool, commits on mouse up, cancels on Escape,
    /// and when asked or throttled rebuilds every preview tile from the node states. It always
    /// returns true.
    /// </summary>
    private bool HandleBlueprintModePlacement(Vector3 targetLocation)
    {
        // Cleared on every call, so the positions painted below come only from this call's tool
        // calculation. When no drag is active the list stays empty, and a rematch just rebuilds
        // the committed state.
        tempPosList.Clear();
        if (!isMouseOverGUI)
        {
            // A drag starts only when the cursor is not over the GUI, so clicks on the panel never
            // start drawing.
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                drawingBP = true;
                drawBPStartPos = targetLocation;
                forceBPReMatch = true;
                tempBPAction = new BluePrintAction();
                // The action takes the committed states as they are before the drag, so undo can
                // bring them back.
                tempBPAction.StartDraw(nodeStates,nodeTileSets);

            }
        }

        // FreeWall is the default state, so Rect_Wall and Line_Wall need no assignment below.
        TileNodeState activeBPState = TileNodeState.FreeWall;

        if (drawingBP)
        {
            // Auto_Floor and Auto_Roof have no case, so dragging with them paints no positions.
            switch (activeBPTool)
            {
                case BluePrintTools.Rect_Wall:
                    {
                        CalcRectBPTool(targetLocation);

                        break;
                    }
                case BluePrintTools.Line_Wall:
                    {
                        CalcLineBPTool(targetLocation);

                        break;
                    }
                case BluePrintTools.Eraser:
                case BluePrintTools.WreckingBall:
                    {
                        CalcGridTool(targetLocation);

                        break;
                    }
                case BluePrintTools.Line_Door:
                    {
                        CalcLineBPTool(targetLocation);
                        activeBPState = TileNodeState.FreeDoor;
                        break;
                    }
                case BluePrintTools.Line_Window:
                    {
                        CalcLineBPTool(targetLocation);
                        activeBPState = TileNodeState.FreeWindow;
                        break;
                    }
                // Floor and roof rectangles both write FreeFloor, so the node state alone does not
                // tell a roof from a floor.
                case BluePrintTools.Rect_Floor:
                case BluePrintTools.Rect_Roof:
                    {
                        CalcGridTool(targetLocation);
                        activeBPState = TileNodeState.FreeFloor;
                        break;
                    }
            }

            // On release, the working dictionaries from the latest rematch become the committed
            // state. Clearing tempPosList and forcing a rematch then rebuilds the previews from
            // that committed state.
            if (drawingBP && Input.GetKeyUp(KeyCode.Mouse0))
            {
                // Copies are taken so later rematches, which rebuild the temp dictionaries, cannot
                // change the committed data by aliasing.
                nodeStates = new Dictionary<Vector3, TileNodeState>(tempNodeStates);
                nodeTileSets = new Dictionary<Vector3, BPTileSet>(tempNodeTileSets);
                drawingBP = false;
                tempPosList.Clear();
                forceBPReMatch = true;
                tempBPAction.EndDraw(nodeStates,nodeTileSets);
                UndoableActionPerformed(tempBPAction);
                tempBPAction = null;
            }

        }

        // Escape cancels the drag. Because nodeStates was never touched, the forced rematch
        // rebuilds the previews without the drag.
        if(Input.GetKeyUp(KeyCode.Escape) && drawingBP)
        {
            drawingBP = false;
            tempPosList.Clear();
            if (tempBPAction != null)
            {
                tempBPAction.CleanUp(this);
                tempBPAction = null;
            }

            forceBPReMatch = true;
        }


        // Rebuilding is costly, so during a drag it runs only while the mouse is held outside the
        // GUI, gated by Utilities.EveryXSeconds with a 0.2 second interval. A forced request
        // bypasses the gate.
        if (forceBPReMatch || (!isMouseOverGUI && drawingBP && Input.GetKey(KeyCode.Mouse0) && Utilities.EveryXSeconds("MapeditorBP",0.2f)))
        {
            forceBPReMatch = false;
            //delete old objects (that may have been moved in grid space)
            removalList.Clear();
            // Every existing preview key is queued for removal, and whatever is still queued after
            // matching is destroyed at the end.
            removalList.AddRange(tempInstances.Keys);

            //alter the grid states to take into account for the new changes
            tempNodeStates = new Dictionary<Vector3, TileNodeState>(nodeStates);
            tempNodeTileSets = new Dictionary<Vector3, BPTileSet>(nodeTileSets);
            // The temp dictionaries are rebuilt from the committed ones each time, so the drag
            // shape is reapplied rather than added up. Example: a line dragged over three cells
            // and then back to two leaves the third cell as it was committed.
            for (int i = 0; i < tempPosList.Count; i++)
            {
                Vector3 tempVal = tempPosList[i];

                if (activeBPTool == BluePrintTools.Eraser)
                {
                    tempNodeStates.Remove(tempVal);
                    tempNodeTileSets.Remove(tempVal);
                }
                else if(activeBPTool == BluePrintTools.WreckingBall)
                {
                    // Neighbours are changed before the node is removed. forceBPReMatch is set
                    // again after it was cleared above, so the next call rebuilds once more.
                    SwapNeighbourNodesToDestroyed(tempVal);
                    tempNodeStates.Remove(tempVal);
                    tempNodeTileSets.Remove(tempVal);
                    forceBPReMatch = true;
                }
                else
                {
                    // An empty position gets the tool's state and the selected set; an occupied
                    // one is overwritten.
                    if (!tempNodeStates.ContainsKey(tempVal))
                    {
                        tempNodeStates.Add(tempVal, activeBPState);
                        tempNodeTileSets.Add(tempVal, selectedBPTileSet);
                    }
                    else
                    {
                        // don't allow plain floors over wall nodes:
                        if (activeBPState == TileNodeState.FreeFloor && IsWall(tempNodeStates[tempVal]))
                        {
                            // A floor or roof rectangle drawn across walls keeps those wall nodes.
                            // Wall, door and window tools can still overwrite floor nodes.
                            continue;
                        }
                        tempNodeStates[tempVal] = activeBPState;
                        tempNodeTileSets[tempVal] = selectedBPTileSet;
                    }
                }
            }

            // Runs after the temp states are final and before any tile is matched.
            PrepareTileStateArray();

            //rebuild active wall state changes (using the working arrays, instead of the visual masks)
            List<Vector3> wallNodes = new List<Vector3>(tempNodeStates.Keys);
            // Sorting gives the matching passes a fixed order of positions no matter how the
            // dictionary enumerates.
            wallNodes.Sort(Utilities.Vector3Compare);
            List<Vector3> wallNodePositions = new List<Vector3>();
            List<Vector3> floorNodePositions = new List<Vector3>();
            // Walls, doors and windows share one position list, and FreeFloor nodes form the
            // other; nodes in any other state are matched by neither.
            for (int i = 0; i < wallNodes.Count; i++)
            {
                TileNodeState currentState = tempNodeStates[wallNodes[i]];
                if (currentState == TileNodeState.FreeWall
                    || currentState == TileNodeState.FreeDoor
                    || currentState == TileNodeState.FreeWindow)
                {
                    wallNodePositions.Add(wallNodes[i]);
                }
                if (currentState == TileNodeState.FreeFloor)
                {
                    floorNodePositions.Add(wallNodes[i]);
                }
            }

            // we need to match types in a certain order, so that the wall gets a correct rotation
            MatchTile(wallNodePositions, TileType.Wall_X);
            // Runs from the most connected wall shapes to the simplest. Each MatchTile call gets
            // the same position list.
            MatchTile(wallNodePositions, TileType.Wall_T);
            MatchTile(wallNodePositions, TileType.Wall_Corner);
            MatchTile(wallNodePositions, TileType.Wall_Door_LongEnd);
            MatchTile(wallNodePositions, TileType.Wall_Door_LongMid);
            MatchTile(wallNodePositions, TileType.Wall_Door_Single);
            MatchTile(wallNodePositions, TileType.Wall_Window_LongEnd);
            MatchTile(wallNodePositions, TileType.Wall_Window_LongMid);
            MatchTile(wallNodePositions, TileType.Wall_Window_Single);
            MatchTile(wallNodePositions, TileType.Wall_Straight_Half_Edge);
            MatchTile(wallNodePositions, TileType.Wall_Straight);
            MatchTile(wallNodePositions, TileType.Wall_Straight_Half);

            // restructure the floor ones as well:
            MatchTile(floorNodePositions, TileType.Floor_Corner_Inside_Large);
            // Floor passes go from large corners down to the small middle pieces.
            MatchTile(floorNodePositions, TileType.Floor_Corner_Inside_Small);
            MatchTile(floorNodePositions, TileType.Floor_Corner_Outside);
            MatchTile(floorNodePositions, TileType.Floor_StraightEdge);
            MatchTile(floorNodePositions, TileType.Floor_HalfEdge);
            MatchTile(floorNodePositions, TileType.Floor_Middle);
            MatchTile(floorNodePositions, TileType.Floor_Middle_Long);
            MatchTile(floorNodePositions, TileType.Floor_Middle_Small);

            //and the same for roofs
            MatchTile(floorNodePositions, TileType.Roof_Corner_Inside_Large);
            // Roof tiles are matched against the floor list because Rect_Roof nodes also carry
            // FreeFloor.
            MatchTile(floorNodePositions, TileType.Roof_Corner_Inside_Small);
            MatchTile(floorNodePositions, TileType.Roof_Corner_Outside);
            MatchTile(floorNodePositions, TileType.Roof_StraightEdge);
            MatchTile(floorNodePositions, TileType.Roof_HalfEdge);
            MatchTile(floorNodePositions, TileType.Roof_Middle);
            MatchTile(floorNodePositions, TileType.Roof_Middle_Long);
            MatchTile(floorNodePositions, TileType.Roof_Middle_Small);

            // register the new objects 
            if (occlusionData.dataSets.Contains(bpOcclSet))
            {
                // Only one blueprint occlusion set is kept. The previous one is replaced by a set
                // built from the current preview objects.
                occlusionData.dataSets.Remove(bpOcclSet);
            }
            bpOcclSet = new OcclusionDataSet();
            bpOcclSet.Init(new HashSet<GameObject>(tempInstances.Values));
            occlusionData.dataSets.Add(bpOcclSet);
            foreach (GameObject go in tempInstances.Values)
            {
                // Each preview object is mapped to the new set, whether it is new or was listed
                // under an older set.
                if (!occlusionData.reverseLookupTable.ContainsKey(go))
                {
                    occlusionData.reverseLookupTable.Add(go, bpOcclSet);
                }
                else
                {
                    occlusionData.reverseLookupTable[go] = bpOcclSet; 
                }
            }

            // replace old structures if needed
            if (forceBPFullFloorRecalc)
            {
                // Clears itself but forces one more rematch, so the floor pieces removed here are
                // rebuilt on the next call.
                forceBPFullFloorRecalc = false;
                forceBPReMatch = true;
                foreach(Vector3 v in tempInstances.Keys)
                {
                    // nodeStates[v] throws for a preview key that is not committed, so this branch
                    // needs every preview position to be in nodeStates. The Contains check stops
                    // the same key from being queued twice.
                    if (nodeStates[v] == TileNodeState.FreeFloor && !removalList.Contains(v))
                    {
                        removalList.Add(v);
                    }
                }
            }

            //remove the old objects
            foreach (Vector3 v in removalList)
            {
                // Each queued key is removed from both preview dictionaries before its object is
                // destroyed, so they stay in step.
                GameObject go = tempInstances[v];
                tempInstances.Remove(v);
                tempInstanceTileSets.Remove(v);
                UnityEngine.Object.Destroy(go);
            }
            // Emptied so the next rematch starts with no leftover queue.
            removalList.Clear();
        }

        // The result is always true, and the callers shown ignore it.
        return true;
    }

    #endregion
}
