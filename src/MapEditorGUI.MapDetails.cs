/*
 * Draws two map-editor panels with Unity's immediate-mode GUI, one for map details and one for
 * teams, and each edit is written straight back into the fields of editedMap. The details panel
 * covers name and description, terrain size, recommended player counts, the preview image and
 * seasonal tiles, Workshop visibility and upload, and the clickable warning list. Resizing the
 * terrain rebuilds the cached splat buffers this class shares with its painting code. The team
 * panel keeps a symmetric grid of pairwise relation values and then lists each team's own
 * settings. Every Begin layout call is matched by an End call in the same order, since IMGUI needs
 * the same layout structure on each pass.
 */
using System;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Runs on every GUI event while the details tab is open, so any value typed here is in
    /// editedMap by the end of that pass.
    /// </summary>
    private void DrawDetailsEditor()
    {
        BeginEditorWindow();

        GUILayout.Label("Map Name:", GetScaledTextStyle("LabelDarkLeft"));
        // The null fallback gives TextArea a string to edit, and the 128 argument caps the name's
        // length as it is typed.
        editedMap.name = GUILayout.TextArea(editedMap.name ?? "", 128, GetScaledTextStyle("textarea"));
        GUILayout.Label("Map Description:", GetScaledTextStyle("LabelDarkLeft"));
        editedMap.description = GUILayout.TextArea(editedMap.description ?? "", 500, GetScaledTextStyle("textarea"), GUILayout.MaxHeight(ScaledSize(120)));
        // Characters outside the 0–127 ASCII range are removed after editing, so pasted accented
        // letters or emoji are dropped from the name and description on the same frame.
        editedMap.name = System.Text.RegularExpressions.Regex.Replace(editedMap.name, @"[^\u0000-\u007F]+", string.Empty);
        editedMap.description = System.Text.RegularExpressions.Regex.Replace(editedMap.description, @"[^\u0000-\u007F]+", string.Empty);

        GUILayout.Label("Map Tips:", GetScaledTextStyle("LabelDarkLeft"));
        editedMap.mapTips = GUILayout.TextArea(editedMap.mapTips ?? "", 500, GetScaledTextStyle("textarea"), GUILayout.MaxHeight(ScaledSize(120)));

        // Difficulty is offered only for free-for-all, cooperative and solo-mission maps, and the
        // change flag from the enum editor is not needed here.
        if (editedMap.supportedGameStyle == GameStyleID.FreeForAll || editedMap.supportedGameStyle == GameStyleID.Cooperative
            || editedMap.supportedGameStyle == GameStyleID.SoloMission)
        {
            bool ignore = false;
            editedMap.difficulty = DrawEnumSettingEditor<MapDifficulty>(editedMap.difficulty, ref ignore, "Map difficulty:", Utilities.GetEnumValues<MapDifficulty>(), 300f);
        }
        
        GUILayout.Label("Map Size:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal(workingSkin.box, GUILayout.Height(ScaledSize(50)));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Width:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(100)));
        // Tinting GUI.color red before the field and resetting it to white afterwards colours only
        // this one field. An out-of-range width such as 5 or 1500 is therefore flagged while the
        // user is still typing.
        if (editedMap.SizeX < 20 || editedMap.SizeX > 1000) GUI.color = Color.red;
        // TryParse writes 0 into SizeX when the text is not a number, so clearing the field gives
        // 0, and the field turns red on the next pass.
        int.TryParse(GUILayout.TextField(editedMap.SizeX + "", GetScaledTextStyle("textarea"), GUILayout.Width(ScaledSize(100))), out editedMap.SizeX);
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Length:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(100)));
        if (editedMap.SizeZ < 20 || editedMap.SizeZ > 1000) GUI.color = Color.red;
        int.TryParse(GUILayout.TextField(editedMap.SizeZ + "", GetScaledTextStyle("textarea"), GUILayout.Width(ScaledSize(100))), out editedMap.SizeZ);
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Height:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(100)));
        if (editedMap.SizeY < 3 || editedMap.SizeY > 200) GUI.color = Color.red;
        int.TryParse(GUILayout.TextField(editedMap.SizeY + "", GetScaledTextStyle("textarea"), GUILayout.Width(ScaledSize(100))), out editedMap.SizeY);
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        if (GUILayout.Button("Apply", GetScaledTextStyle("Button"), GUILayout.ExpandWidth(false)))
        {
            // Sizes are checked again here because the red tint only warns. A width of 1200, for
            // example, opens the dialog and leaves the terrain untouched.
            if (editedMap.SizeX < 20 || editedMap.SizeX > 1000 || editedMap.SizeZ < 20 || editedMap.SizeZ > 1000 || editedMap.SizeY < 3 || editedMap.SizeY > 200)
            {
                OpenMessageDialog(ME_MAPSAVED, "Invalid map size!\nXZ must be between 20-1000, Y between 3-200!", DialogType.TimedMessage);
            }
            else
            {
                Terrain terrain = GameObject.FindObjectOfType<Terrain>();
                guiManager.mapCache.ApplySize(editedMap, terrain.terrainData, terrain);
                // Both splat buffers are cleared before the collection so this class no longer
                // holds the old arrays while the new ones are allocated.
                cachedSplatMap = null;
                preStrokeSplatMap = null;
                System.GC.Collect();
                // The alphamap is read back after ApplySize so the cached buffer matches the
                // terrain's current alphamap dimensions. preStrokeSplatMap is then allocated with
                // the same three dimensions before CopySplatBuffer runs.
                cachedSplatMap = Terrain.activeTerrain.terrainData.GetAlphamaps(0, 0, Terrain.activeTerrain.terrainData.alphamapWidth, Terrain.activeTerrain.terrainData.alphamapHeight);
                preStrokeSplatMap = new float[cachedSplatMap.GetLength(0), cachedSplatMap.GetLength(1), cachedSplatMap.GetLength(2)];
                CopySplatBuffer();
                TerrainSurface.GetInstance().Initialize();
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Recommended Players:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        GUILayout.Label("Min:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(80)));
        int.TryParse(GUILayout.TextField(editedMap.recommendedPlayersMin + "", GetScaledTextStyle("textarea"), GUILayout.Width(ScaledSize(80))), out editedMap.recommendedPlayersMin);
        GUILayout.Label("Max:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(80)));
        int.TryParse(GUILayout.TextField(editedMap.recommendedPlayersMax + "", GetScaledTextStyle("textarea"), GUILayout.Width(ScaledSize(80))), out editedMap.recommendedPlayersMax);
        GUILayout.EndHorizontal();

        // The preview-image, daytime and seasonal controls are skipped when the recommended game
        // style is a campaign mission.
        if (editedMap.recommendedSettings.gameStyle != GameStyleID.CampaignMission)
        {
            GUILayout.Label("Map Preview Image:", GetScaledTextStyle("LabelDarkLeft"));
            GUILayout.BeginVertical(workingSkin.box, GUILayout.Height(ScaledSize(250)));
            GUILayout.Label(editedMap.image ?? noMapImage, GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(375)), GUILayout.Height(ScaledSize(237)));
            GUILayout.EndVertical();
            // With no sun the slider starts at 12, and its value is written back only when a sun
            // exists.
            float timeOfDay = sun == null ? 12 : sun.hourOfDay;
            GUILayout.BeginHorizontal();
            GUILayout.Label("Preview daytime: 0 ", GetScaledTextStyle("LabelDarkLeft"));
            timeOfDay = GUILayout.HorizontalSlider(timeOfDay, 0, 24, GUILayout.Width(ScaledSize(500)));
            GUILayout.Label("24", GetScaledTextStyle("LabelDarkLeft"));
            if (sun != null)
                sun.hourOfDay = timeOfDay;
            GUILayout.EndHorizontal();

            GUIStyle circleSelectorStyle = workingSkin.GetStyle("CircleSelector");
            // A negative overflow draws the CircleSelector style smaller than its layout rect by
            // the scaled 10 units on each side. The style object comes from the shared skin, so
            // every control using it is affected.
            int paddingAmount = (int)-(ScaledSize(10));
            circleSelectorStyle.overflow = new RectOffset(paddingAmount, paddingAmount, paddingAmount, paddingAmount);
            // Holiday seasons
            GUILayout.BeginHorizontal();
            bool changedSeason = false;
            // DrawEnumSettingEditor sets changedSeason through the ref parameter, so the
            // scene-wide search below runs only on the pass where the selection changes.
            shownSeasonalTiles = DrawEnumSettingEditor<HolidaySeasons>(shownSeasonalTiles, ref changedSeason, "Show seasonal tiles", Utilities.GetEnumValues<HolidaySeasons>(), 300f);
            if (changedSeason)
            {
                SeasonalTile[] tiles = FindObjectsOfType<SeasonalTile>();
                for (int i = 0; i < tiles.Length; i++)
                {
                    // Choosing None hides every seasonal tile and entity, and any other season
                    // shows the objects for that season.
                    if (shownSeasonalTiles != HolidaySeasons.None)
                        tiles[i].Show(shownSeasonalTiles);
                    else
                        tiles[i].Hide();
                }
                SeasonalEntity[] ents = FindObjectsOfType<SeasonalEntity>();
                for (int i = 0; i < ents.Length; i++)
                {
                    if (shownSeasonalTiles != HolidaySeasons.None)
                        ents[i].Show(shownSeasonalTiles);
                    else
                        ents[i].Hide();
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            if (GUILayout.Button("Take snapshot", GetScaledTextStyle("Button")))
            {
                // A snapshot is taken in four steps: weather particles are hidden, three layers
                // are masked, and the camera fills the whole screen. The image is then captured,
                // and each change is undone in reverse order.
                Utilities.SetRendererVisibilityMode(DayLightCycle.GetInstance().activeWeatherParticles.gameObject, false);
                Camera cam = Camera.main;
                int oldMask = cam.cullingMask;
                // Each XOR term flips one layer bit and leaves the rest of the mask as it was.
                // ANDing the three terms clears all three layer bits whether or not they were set,
                // and every other bit of oldMask is kept.
                cam.cullingMask = (oldMask ^ (1 << LayerMask.NameToLayer("EditorGadgets"))) & (oldMask ^ (1 << LayerMask.NameToLayer("RoofPopTrigger"))) & (oldMask ^ (1 << LayerMask.NameToLayer("Trigger")));
                Rect oldRect = cam.rect;
                cam.rect = new Rect(0, 0, 1, 1);
                editedMap.image = TakeSnapshot(cam, MAPIMAGEWIDTH, MAPIMAGEHEIGHT, sun.hourOfDay);
                cam.rect = oldRect;
                cam.cullingMask = oldMask;
                Utilities.SetRendererVisibilityMode(DayLightCycle.GetInstance().activeWeatherParticles.gameObject, true);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        // Disabling GUI here greys out every Workshop control below until GUI.enabled is reset
        // after the Workshop box.
        if (readOnly || templateMapFile)
            GUI.enabled = false;

        // A map counts as published once its stored ID differs from Steamworks' invalid published
        // file ID.
        bool published = editedMap.publishedFileID != PublishedFileId_t.Invalid.m_PublishedFileId;
        bool isPublic = editedMap.workshopVisiblity == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
        bool isHidden = editedMap.workshopVisiblity == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        string visString = published ? "Published" : "Not published yet";
        // The later assignments override earlier ones, so when a map is both read-only and a
        // template, the template message is shown.
        if (readOnly)
            visString = "Map is owned by someone else!";
        if (templateMapFile)
            visString = "This is a template map!";

        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.Label("Workshop status: " + visString, GetScaledTextStyle("LabelDarkLeft"));
        // The update time is shown only for a published map whose last UGC update time is known;
        // otherwise the label ends empty.
        GUILayout.Label("Last updated: " + (editedMap.publishedFileID != PublishedFileId_t.Invalid.m_PublishedFileId && lastUGCUpdateTime != null ? "" + lastUGCUpdateTime : ""), GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle2 = workingSkin.GetStyle("CircleSelector");
        int paddingAmount2 = (int)-(ScaledSize(10));
        circleSelectorStyle2.overflow = new RectOffset(paddingAmount2, paddingAmount2, paddingAmount2, paddingAmount2);
        // The non-short-circuit | makes both the toggle and the Public text button draw on every
        // pass, which keeps the IMGUI layout the same between passes. A click on either one
        // selects public visibility.
        if (GUILayout.Toggle(isPublic, GUIContent.none, circleSelectorStyle2, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isPublic |
            GUILayout.Button("Public", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            editedMap.workshopVisiblity = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
        }
        GUILayout.Space(20);
        if (GUILayout.Toggle(isHidden, GUIContent.none, circleSelectorStyle2, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isHidden |
            GUILayout.Button("Hidden", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            editedMap.workshopVisiblity = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        }
        GUILayout.FlexibleSpace();
        // Clicking the Work-in-progress toggle or its label flips the flag; it is independent of
        // the public and hidden choice.
        if (GUILayout.Toggle(editedMap.workInProgress, GUIContent.none, circleSelectorStyle2, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != editedMap.workInProgress |
            GUILayout.Button("Work in progress", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            editedMap.workInProgress = !editedMap.workInProgress;
            isPublic = false;
            isHidden = false;
        }
        GUILayout.Space(20);
        GUILayout.EndHorizontal();
        GUILayout.Space(10);
        if (GUILayout.Button("Upload to workshop", GetScaledTextStyle("Button")))
        {
            // Warnings are recomputed first so the critical-error check uses the current state of
            // the map. Critical errors take priority over ownership, and only a Yes in the
            // confirmation dialog starts the upload coroutine.
            FindMapWarnings();
            if (MapWarning.HasCriticalErrors(mapWarnings))
                OpenMessageDialog(POPUP, "Please resolve all map errors before uploading to steam!", DialogType.OkMessage);
            else if (readOnly)
                OpenMessageDialog(POPUP, "You do not own this map and cannot upload it!", DialogType.OkMessage);
            else
                OpenMessageDialog(POPUP, "The map will now be saved and uploaded to steam workshop.\nDo you want to proceed?", DialogType.YesNoMessage, res =>
                {
                    if (res)
                        StartCoroutine(UploadMapToSteam());
                });
        }
        GUILayout.EndVertical();
        GUI.enabled = true;
        GUILayout.Space(ScaledSize(20));

        GUILayout.BeginHorizontal();
        GUILayout.Label("Errors/Warnings:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(" Refresh ", GetScaledTextStyle("Button")))
            FindMapWarnings();
        GUILayout.EndHorizontal();

        // The warning list scrolls inside its own view whose position is kept in
        // warningScrollPosition between passes.
        warningScrollPosition = GUILayout.BeginScrollView(warningScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar, GUILayout.ExpandHeight(true));
        GUILayout.BeginVertical(workingSkin.textArea);
        if (mapWarnings.Count == 0)
        {
            GUILayout.Label("No warnings", GetScaledTextStyle("LabelDarkLeft"));
        }
        else
        {
            for (int i = 0; i < mapWarnings.Count; i++)
            {
                // Clicking a warning that refers to an object moves the isometric camera to that
                // object and selects it. Warnings without an object do nothing when clicked.
                if (GUILayout.Button(mapWarnings[i].GetText(), GetScaledTextStyle(mapWarnings[i].GetTextStyleName(), 40, TextAnchor.MiddleLeft, true, false)))
                {
                    if (mapWarnings[i].gameobject != null)
                    {
                        IsoCameraMovement.GetInstance().SetPosition(mapWarnings[i].gameobject.transform.position);
                        Select(mapWarnings[i].gameobject, false, false);
                    }
                }
                GUILayout.Space(ScaledSize(15));
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
        EndEditorWindow();
    }

    /// <summary>
    /// Team relations are stored in each team's teamRelations array, indexed by the position of the
    /// other team in editedMap.teams.
    /// </summary>
    private void DrawTeamEditor()
    {
        BeginEditorWindow();
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
        GUILayout.Label("Teams: " + editedMap.teams.Count, GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        // The add button is disabled once there are eight teams.
        GUI.enabled = editedMap.teams.Count < 8;
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            // The new team starts with one relation slot per existing team, and ExtendArray is
            // then called with 1 on every team, the new one included. For example, adding to two
            // teams gives the new team two slots before the loop, and every team gets the same
            // extension.
            TeamData td = new TeamData();
            td.teamRelations = new int[editedMap.teams.Count];
            editedMap.teams.Add(td);
            foreach (var t in editedMap.teams)
                t.teamRelations = Utilities.ExtendArray(t.teamRelations, 1);
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();
        GUILayout.Label("Team relations: ", GetScaledTextStyle("LabelDarkLeft"));
        gameStyleSettingScrollPosition = GUILayout.BeginScrollView(gameStyleSettingScrollPosition);
        for (int i = 0; i < editedMap.teams.Count; i++)
        {
            // Draw one row of relations per team
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(60)));
            GUILayout.Label(editedMap.teams[i].teamName, GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(300)), GUILayout.Height(ScaledSize(60)));
            for (int j = 0; j < editedMap.teams.Count; j++)
            {
                // A team's relation to itself gets an invisible button of the same size, so every
                // column of the grid stays aligned.
                if (i == j)
                    GUILayout.Button(GUIContent.none, GUIStyle.none, GUILayout.Width(ScaledSize(60)), GUILayout.Height(ScaledSize(60)));
                else
                {
                    GUIStyle relationStyle = workingSkin.label;
                    int r = editedMap.teams[i].teamRelations[j];
                    string rString = string.Empty + r;
                    // Positive values are drawn in the friendly style, negative ones in the enemy
                    // style, and zero in the neutral style.
                    if (r > 0)
                        relationStyle = friendlyStyle;
                    else if (r < 0)
                        relationStyle = enemyStyle;
                    else
                        relationStyle = neutralStyle;
                    if (GUILayout.Button(rString, relationStyle, GUILayout.Width(ScaledSize(60)), GUILayout.Height(ScaledSize(60))))
                    {
                        // A left click raises and a right click lowers the relation by one. The
                        // new value is written to both [i][j] and [j][i], so a 0 clicked with the
                        // left button becomes 1 for both teams.
                        if (Event.current.button == 0)
                        {
                            editedMap.teams[i].teamRelations[j] = r + 1;
                            editedMap.teams[j].teamRelations[i] = r + 1;
                        }
                        else if (Event.current.button == 1)
                        {
                            editedMap.teams[i].teamRelations[j] = r - 1;
                            editedMap.teams[j].teamRelations[i] = r - 1;
                        }
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
        GUILayout.EndScrollView();
        // The per-team detail editors sit in a separate scroll view, so the relation grid and the
        // team list scroll independently.
        teamScrollPosition = GUILayout.BeginScrollView(teamScrollPosition);
        for (int i = 0; i < editedMap.teams.Count; i++)
        {
            DrawTeamDetailsEditorPart(editedMap.teams[i]);
        }
        GUILayout.EndScrollView();
        GUILayout.FlexibleSpace();
        EndEditorWindow();
    }
}
