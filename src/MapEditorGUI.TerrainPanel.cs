/*
 * Draws two immediate-mode editor panels, one for terrain sculpting and texturing tools and one
 * for painting detail objects, and turns clicks and key presses into brush settings. Each method
 * runs once per IMGUI event and builds its controls between BeginEditorWindow and EndEditorWindow.
 * Any change sets a local dirty flag; at the end the method rebuilds the brush texture once and
 * restarts terrainBrushStrengthDispalyTimer. After the window closes, both panels share that timer
 * to float a strength percentage next to terrainBrushProjectorInstance on screen. Terrain settings
 * are kept in arrays indexed by the tool's enum value, so each tool keeps its own brush, size,
 * strength and rotation.
 */
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Runs once per IMGUI event (layout, repaint, input), so all reads and writes of the per-tool
    /// arrays go through (int)selectedTerrainTool. Switching tools therefore brings back that
    /// tool's own brush, size, strength and rotation.
    /// </summary>
    private void DrawTerrainEditor()
    {
        // Collects every change made during this event, so UpdateBrushTexture runs once at the end
        // instead of once per control.
        bool dirty = false;
        BeginEditorWindow();

        // The label is picked by the enum's integer value, so entry n must describe the tool whose
        // value is n. An enum value of 6 or more would index past these six entries.
        string[] TerrainToolText = { "Raise / Lower height", "Paint height", "Smooth height", "Paint texture", "Smooth texture", "Sample texture" };
        GUILayout.Label("Tool: " + TerrainToolText[(int)selectedTerrainTool], GetScaledTextStyle("LabelDarkLeft", kMediumFont));

        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal();
        // terrainToolIcons is indexed the same way, so it needs one icon per TerrainTool value.
        foreach (TerrainTool tool in Utilities.GetEnumValues<TerrainTool>())
        {
            bool toolSelected = selectedTerrainTool == tool;
            GUI.color = toolSelected ? selectionGUIColor : Color.white;
            // Toggle returns the new state, so comparing it with toolSelected detects any click.
            // Clicking the tool that is already selected also passes, re-selects the same tool and
            // still sets dirty.
            if (GUILayout.Toggle(toolSelected, terrainToolIcons[(int)tool], workingSkin.button,
                    GUILayout.Width(ScaledSize(MENUBUTTON_WIDTH)), GUILayout.Height(ScaledSize(MENUBUTTON_WIDTH))) != toolSelected)
            {
                selectedTerrainTool = tool;
                dirty = true;
                // The SampleTexture tool hides the projector and every other tool shows it. The
                // 'I' hotkey and picking a texture below keep the same pairing.
                if (tool == TerrainTool.SampleTexture)
                {
                    terrainBrushProjectorInstance.gameObject.SetActive(false);
                } else
                {
                    terrainBrushProjectorInstance.gameObject.SetActive(true);
                }
            }
            // Resets the tint so the selection colour does not carry over into the controls drawn
            // after this one.
            GUI.color = Color.white;
            // GetLastRect only returns the button's real rect after layout, so the selection frame
            // is drawn over it during Repaint only.
            if (Event.current.type == EventType.Repaint)
            {
                Rect r = GUILayoutUtility.GetLastRect();
                if (toolSelected)
                {
                    GUI.Label(r, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        GUILayout.Label("Brush: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal();
        // Counts buttons in the current row so the grid wraps after every 7 brushes.
        int i = 0;
        for (int brushID = 0; brushID < terrainBrushes.Length; brushID ++)
        {
            // Each tool has its own set of selected brush IDs, which allows multi-selection.
            bool brushSelected = selectedTerrainBrushes[(int)selectedTerrainTool].Contains(brushID);
            GUI.color = brushSelected ? selectionGUIColor : Color.white;
            if (GUILayout.Toggle(brushSelected, terrainBrushes[brushID], workingSkin.button, GUILayout.Width(ScaledSize(107)), GUILayout.Height(ScaledSize(107))) != brushSelected)
            {
                // Holds the most recently clicked brush for this tool, whether or not that brush
                // ends up in the set.
                selectedTerrainBrushIndex[(int)selectedTerrainTool] = brushID;
                // A plain click replaces the selection with the one brush, and shift-click toggles
                // membership. For example, from {2}: shift-click 5 gives {2,5}, shift-click 2 then
                // gives {5}, and a plain click on 3 gives {3}. While Shift is held the tool has
                // already switched to a smoothing tool (see the end of this method), so
                // shift-clicks edit that tool's set.
                if (!Event.current.shift)
                {
                    selectedTerrainBrushes[(int)selectedTerrainTool].Clear();
                    selectedTerrainBrushes[(int)selectedTerrainTool].Add(brushID);
                } else
                {
                    if (selectedTerrainBrushes[(int)selectedTerrainTool].Contains(brushID))
                    {
                        selectedTerrainBrushes[(int)selectedTerrainTool].Remove(brushID);
                    } else
                    {
                        selectedTerrainBrushes[(int)selectedTerrainTool].Add(brushID);
                    }
                }
                dirty = true;
            }
            GUI.color = Color.white;
            if (Event.current.type == EventType.Repaint)
            {
                Rect r = GUILayoutUtility.GetLastRect();
                if (brushSelected)
                {
                    GUI.Label(r, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            i++;
            // Brushes 0–6 fill the first row and 7 starts the second. When the count is a multiple
            // of 7, the last wrap leaves an empty horizontal group that the EndHorizontal below
            // closes.
            if (i == 7)
            {
                i = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        GUILayout.Label("Brush settings", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        // The returned value replaces the stored size, and the helper can set dirty through the
        // ref. The bounds run from 1 to SizeX + SizeZ, so a 64×64 map allows 1..128.
        terrainBrushSize[(int)selectedTerrainTool] = DrawBrushSettingEditor(terrainBrushSize[(int)selectedTerrainTool], ref dirty, "Brush size:", 1, editedMap.SizeX + editedMap.SizeZ, 0.1f, 1, 5);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        // Strength is edited as an integer percent and its 0–1 float copy is derived again on
        // every event. For example, 35 becomes 0.35.
        terrainBrushStrengthInt[(int)selectedTerrainTool] = DrawBrushSettingEditor(terrainBrushStrengthInt[(int)selectedTerrainTool], ref dirty, "Brush strength %:", 1, 100, 0.1f, 1, 5);
        terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        // Rotation is edited in whole degrees from 0 to 359 for the current tool.
        terrainBrushRotation[(int)selectedTerrainTool] = DrawBrushSettingEditor(terrainBrushRotation[(int)selectedTerrainTool], ref dirty, "Brush Rotation:", 0, 359, 0.1f, 1, 10, false, true);
        GUILayout.FlexibleSpace();
        // Flipping random rotation does not set dirty, so it does not rebuild the brush texture or
        // show the strength overlay.
        if (GUILayout.Toggle(randomBrushRotation, " Random Rotation ", GetScaledTextStyle("MapEditorToggleButton", kSmallFont))!= randomBrushRotation)
        {
            randomBrushRotation = !randomBrushRotation;
        }
        GUILayout.EndHorizontal();

        // Target height and Flatten only appear for the PaintHeight tool.
        if (selectedTerrainTool == TerrainTool.PaintHeight)
        {
            GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
            // The height range is centred on zero at half the map's vertical size. For example,
            // SizeY 40 allows -20..20.
            brushHeight = DrawBrushSettingEditor(brushHeight, 1, ref dirty, "Height:", -editedMap.SizeY / 2f, editedMap.SizeY / 2f, 0.1f, 0.1f, 5f, false, false);
            GUILayout.FlexibleSpace();
            // Flatten applies brushHeight at once through FlattenTerrain, outside the dirty path.
            if (GUILayout.Button("Flatten", GetScaledTextStyle("Button", kMediumFont)))
            {
                FlattenTerrain(brushHeight);
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();

        // The texture palette serves both painting and sampling, because sampling writes
        // selectedTerrainTextureIndex.
        if (selectedTerrainTool == TerrainTool.PaintTexture || selectedTerrainTool == TerrainTool.SampleTexture)
        {
            // A negative index means no texture is chosen and shows "None". Otherwise the name
            // comes from the active terrain's splat prototype at that index.
            GUILayout.Label("Texture: " + (selectedTerrainTextureIndex >= 0 ? Terrain.activeTerrain.terrainData.splatPrototypes[selectedTerrainTextureIndex].texture.name : "None"), GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box, GUILayout.ExpandHeight(true));
            terrainTextureScrollPos = GUILayout.BeginScrollView(terrainTextureScrollPos, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
            GUILayout.BeginHorizontal();
            int j = 0;
            // terrainSplats is indexed by the same t, so it needs at least as many entries as
            // there are splat prototypes.
            for (int t = 0; t < Terrain.activeTerrain.terrainData.splatPrototypes.Length; t++)
            {
                bool textureSelected = selectedTerrainTextureIndex == t;
                // The toggle has no content of its own; the splat image and the selection frame
                // are drawn over its rect during Repaint.
                if (GUILayout.Toggle(textureSelected, GUIContent.none, GetScaledMargin("button"),
                        GUILayout.Width(ScaledSize(360)), GUILayout.Height(ScaledSize(360))) != textureSelected)
                {
                    selectedTerrainTextureIndex = t;
                    // Picking a texture while sampling switches straight to painting with it and
                    // shows the projector again. This path does not set dirty.
                    if (selectedTerrainTool == TerrainTool.SampleTexture)
                    {
                        selectedTerrainTool = TerrainTool.PaintTexture;
                        terrainBrushProjectorInstance.gameObject.SetActive(true);
                    }
                }
                if (Event.current.type == EventType.Repaint)
                {
                    Rect r = GUILayoutUtility.GetLastRect();
                    GUI.DrawTexture(r, terrainSplats[t], ScaleMode.ScaleToFit, false);
                    if (textureSelected)
                    {
                        GUI.Label(r, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                    }
                }
                j++;
                // Two textures per row.
                if (j == 2)
                {
                    j = 0;
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        GUILayout.FlexibleSpace();
        // Digit keys set the current tool's strength to a preset: 1–9 give 10–90% and 0 gives
        // 100%. Main-row and keypad digits act the same. Use() consumes the event so later
        // handlers in this pass ignore it.
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha0 || Event.current.keyCode == KeyCode.Keypad0)
            {
                Event.current.Use();
                // The float strength is set again alongside the integer, because the two copies
                // must stay in step.
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 100;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha1 || Event.current.keyCode == KeyCode.Keypad1)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 10;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha2 || Event.current.keyCode == KeyCode.Keypad2)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 20;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha3 || Event.current.keyCode == KeyCode.Keypad3)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 30;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha4 || Event.current.keyCode == KeyCode.Keypad4)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 40;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha5 || Event.current.keyCode == KeyCode.Keypad5)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 50;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha6 || Event.current.keyCode == KeyCode.Keypad6)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 60;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha7 || Event.current.keyCode == KeyCode.Keypad7)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 70;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha8 || Event.current.keyCode == KeyCode.Keypad8)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 80;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha9 || Event.current.keyCode == KeyCode.Keypad9)
            {
                Event.current.Use();
                terrainBrushStrengthInt[(int)selectedTerrainTool] = 90;
                terrainBrushStrength[(int)selectedTerrainTool] = terrainBrushStrengthInt[(int)selectedTerrainTool] / 100f;
                dirty = true;
            }
        }
        // Rebuilds the brush texture (true marks the terrain brush) and restarts the overlay so
        // the new strength shows for about a second.
        if (dirty)
        {
            UpdateBrushTexture(true);
            terrainBrushStrengthDispalyTimer = 1;
        }
        // Everything below draws or reacts outside the editor window, in screen space.
        EndEditorWindow();

        // The overlay shows while Alt is held or while the timer is still above zero.
        if (Input.GetKey(KeyCode.AltGr) || Input.GetKey(KeyCode.LeftAlt) || terrainBrushStrengthDispalyTimer > 0)
        {
            if (Event.current.type == EventType.Repaint)
            {
                if (terrainBrushStrengthDispalyTimer > 0)
                {
                    // The timer drops by Time.deltaTime only on Repaint events, so it counts
                    // frames' real time, roughly one second after a change.
                    terrainBrushStrengthDispalyTimer -= Time.deltaTime;
                }
                // WorldToScreenPoint measures y from the bottom of the screen and GUI measures it
                // from the top, hence Screen.height - y. Subtracting 20 scaled units centres the
                // 40-unit rect on the brush.
                Vector3 brushLocation = Camera.main.WorldToScreenPoint(terrainBrushProjectorInstance.position);
                GUIStyle textStyle = GetScaledTextStyle("LabelSelectedLeft", 50);
                string text = terrainBrushStrengthInt[(int)selectedTerrainTool] + " %";
                DrawTextWithOutline(new Rect(brushLocation.x, Screen.height - brushLocation.y - ScaledSize(20), ScaledSize(100), ScaledSize(40)), text, textStyle, Color.black, 2);
            }
        }

        // 'I' jumps to the sample tool and hides the projector, just as selecting that tool by
        // button does.
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.I)
        {
            Event.current.Use();
            selectedTerrainTool = TerrainTool.SampleTexture;
            terrainBrushProjectorInstance.gameObject.SetActive(false);
        }
        // 'R' resets only the current tool's rotation and rebuilds the brush at once.
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.R)
        {
            Event.current.Use();
            terrainBrushRotation[(int)selectedTerrainTool] = 0;
            UpdateBrushTexture(true);
        }
        // Shift is polled through Input during Repaint so the press is handled once per frame
        // rather than once per IMGUI event. While Shift is held, PaintTexture becomes
        // SmoothTexture and every other tool becomes SmoothHeight; previousTerrainTool keeps the
        // tool to return to.
        if (Event.current.type == EventType.Repaint)
        {
            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
            {
                Debug.Log("Shift down "+ selectedTerrainTool);
                previousTerrainTool = selectedTerrainTool;
                selectedTerrainTool = selectedTerrainTool == TerrainTool.PaintTexture ? TerrainTool.SmoothTexture : TerrainTool.SmoothHeight;
                UpdateBrushTexture(true);
                Debug.Log("Shift down res: " + selectedTerrainTool);
            }
        }
        if (Event.current.type == EventType.Repaint)
        {
            // Releasing Shift restores the tool saved on press. For example, RaiseLower goes to
            // SmoothHeight and back to RaiseLower.
            if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                Debug.Log("Shift up " + selectedTerrainTool + " prev "+ previousTerrainTool);
                selectedTerrainTool = previousTerrainTool;
                UpdateBrushTexture(true);
            }
        }
    }

    /// <summary>
    /// Same structure as the terrain panel, but with a single size and strength instead of per-tool
    /// arrays, and a multi-selection over detailBrushSets.
    /// </summary>
    private void DrawDetailBrushEditor()
    {
        bool dirty = false;
        BeginEditorWindow();

        GUILayout.Label("Brush settings", GetScaledTextStyle("LabelDarkLeft", kMediumFont)); 
        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        // The size bounds follow the terrain panel: from 1 to SizeX + SizeZ.
        detailBrushSize = DrawBrushSettingEditor(detailBrushSize, ref dirty, "Brush size:", 1, editedMap.SizeX + editedMap.SizeZ, 0.1f, 1, 5);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        detailBrushStrengthInt = DrawBrushSettingEditor(detailBrushStrengthInt, ref dirty, "Brush strength %:", 1, 100, 0.1f, 1, 5);
        // The integer percent is converted to the 0–1 strength used for painting. For example, 60
        // becomes 0.6.
        detailBrushStrength = detailBrushStrengthInt / 100f;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Painted objects: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.FlexibleSpace();
        // Replaces the selection with every index from 0 to detailBrushSets.Length - 1.
        if (GUILayout.Button(" Select all ", GetScaledTextStyle("Button", kMediumFont)))
        {
            selectedDetailBrushes.Clear();
            for (int i = 0; i < detailBrushSets.Length; i++)
            {
                selectedDetailBrushes.Add(i);
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal();
        
        // Guarantees a selection: if shift-clicks leave the set empty, set 0 is selected again on
        // the next event.
        if (selectedDetailBrushes.Count == 0)
        {
            selectedDetailBrushes.Add(0);
        }

        int column = 0;
        for (int brushID = 0; brushID < detailBrushSets.Length; brushID++)
        {
            bool brushSelected = selectedDetailBrushes.Contains(brushID);
            // The tile shows the first variation of each set, so every set needs at least one
            // variation. Plain click and shift-click behave as in the terrain brush grid.
            if (GUILayout.Toggle(brushSelected, new GUIContent(null, GetTileImage(detailBrushSets[brushID].variations[0], Vector3.zero)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != brushSelected)
            {
                if (!Event.current.shift)
                {
                    selectedDetailBrushes.Clear();
                    selectedDetailBrushes.Add(brushID);
                } else
                {
                    if (selectedDetailBrushes.Contains(brushID))
                    {
                        selectedDetailBrushes.Remove(brushID);
                    } else
                    {
                        selectedDetailBrushes.Add(brushID);
                    }

                }
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect r = GUILayoutUtility.GetLastRect();
                // Each tile shows the set's name along its bottom edge, drawn with an outline so
                // it stays readable over the image.
                DrawTextWithOutline(r, detailBrushSets[brushID].name, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter, true, false), Color.black, 2);
                if (brushSelected)
                {
                    GUI.Label(r, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
                // Sets with more than one variation get a count badge in the top-right corner. For
                // example, 3 variations show "x 3 ".
                if (detailBrushSets[brushID].variations.Length > 1)
                {
                    DrawTextWithOutline(r, "x " + detailBrushSets[brushID].variations.Length + " ", GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.UpperRight, true, false), Color.black, 2);
                }
            }
            column++;
            // Four detail tiles per row.
            if (column == 4)
            {
                column = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();

        // The same digit presets as the terrain panel, applied to the single detail strength.
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha0 || Event.current.keyCode == KeyCode.Keypad0)
            {
                Event.current.Use();
                detailBrushStrengthInt = 100;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha1 || Event.current.keyCode == KeyCode.Keypad1)
            {
                Event.current.Use();
                detailBrushStrengthInt = 10;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha2 || Event.current.keyCode == KeyCode.Keypad2)
            {
                Event.current.Use();
                detailBrushStrengthInt = 20;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha3 || Event.current.keyCode == KeyCode.Keypad3)
            {
                Event.current.Use();
                detailBrushStrengthInt = 30;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha4 || Event.current.keyCode == KeyCode.Keypad4)
            {
                Event.current.Use();
                detailBrushStrengthInt = 40;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha5 || Event.current.keyCode == KeyCode.Keypad5)
            {
                Event.current.Use();
                detailBrushStrengthInt = 50;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha6 || Event.current.keyCode == KeyCode.Keypad6)
            {
                Event.current.Use();
                detailBrushStrengthInt = 60;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha7 || Event.current.keyCode == KeyCode.Keypad7)
            {
                Event.current.Use();
                detailBrushStrengthInt = 70;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha8 || Event.current.keyCode == KeyCode.Keypad8)
            {
                Event.current.Use();
                detailBrushStrengthInt = 80;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (Event.current.type == EventType.keyDown)
        {
            if (Event.current.keyCode == KeyCode.Alpha9 || Event.current.keyCode == KeyCode.Keypad9)
            {
                Event.current.Use();
                detailBrushStrengthInt = 90;
                detailBrushStrength = detailBrushStrengthInt / 100f;
                dirty = true;
            }
        }
        if (dirty)
        {
            // false selects the detail brush when rebuilding. The shared overlay timer restarts
            // just as it does for terrain.
            UpdateBrushTexture(false);
            terrainBrushStrengthDispalyTimer = 1;
        }
        EndEditorWindow();
        // The overlay uses the terrain projector's position but shows the detail strength. The
        // rules for showing it and for the countdown match the terrain panel.
        if (Input.GetKey(KeyCode.AltGr) || Input.GetKey(KeyCode.LeftAlt) || terrainBrushStrengthDispalyTimer > 0)
        {
            if (Event.current.type == EventType.Repaint)
            {
                if (terrainBrushStrengthDispalyTimer > 0)
                {
                    terrainBrushStrengthDispalyTimer -= Time.deltaTime;
                }
                Vector3 brushLocation = Camera.main.WorldToScreenPoint(terrainBrushProjectorInstance.position);
                GUIStyle textStyle = GetScaledTextStyle("LabelSelectedLeft", 50);
                string text = detailBrushStrengthInt + " %";
                DrawTextWithOutline(new Rect(brushLocation.x, Screen.height - brushLocation.y - ScaledSize(20), ScaledSize(100), ScaledSize(40)), text, textStyle, Color.black, 2);
            }
        }
    }
}
