/*
 * Draws the level editor's palettes with Unity's immediate-mode GUI: tile sets with their tiles
 * and entities, entities alone, vehicles, character units and items by category. Each palette lays
 * its entries out as image toggles in a scroll view and starts a new row after a fixed column
 * count. A toggle whose returned state differs from its drawn state counts as a click, and the
 * click starts placing that object. The highlight comes from comparing each entry with the
 * matching src…BeingPlaced field, so it follows whatever is currently being placed. DrawTileTools
 * keeps the search text and the filtered lists, which are passed by ref so the caller holds them
 * between frames. Unit deletion is recorded as one grouped undoable action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles everything the player sees in the level editor
/// </summary>
public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Switches between a grid of tile sets and the contents of one set, using showSets. The
    /// filtered lists are ref parameters because several branches replace the list object instead
    /// of editing it, and the caller must see the new reference on the next frame.
    /// </summary>
    private void DrawTileTools(List<TileSet> availableSets, bool showTileNames, ref TileSet selectedSet, ref List<TileSet> filteredSets, ref List<TileData> filteredTiles, ref bool showSets, bool showBluePrint, ref List<Entity> filteredEntities)
    {
        // The blueprint button switches to blueprint mode. It clears any current placement and
        // selection, spawns a WallBrush brush at the camera position, and sets Y-plane snapping.
        // Before forcing grid snapping on, it keeps the previous snapToGrid value in oldSnapMode.
        if (showBluePrint)
        {
            if (GUILayout.Button(GUIContent.none, GetScaledMargin("MapEditorBPButtonOff"), GUILayout.Width(ScaledSize(770)), GUILayout.Height(ScaledSize(90))))
            {
                SetEditorContent(EditorContent.blueprint);
                StopPlacingObject();
                objectBeingPlaced = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("WallBrush"), isoCamera.transform.position, Quaternion.identity);
                ClearSelection();
                snapMode = PlacementMode.YPlane;
                placementmode = TilePlacementMode.BluePrint;
                oldSnapMode = snapToGrid;
                snapToGrid = true;
            }
        }
        // Tab is consumed on input events, but not on Layout or Repaint passes, so the controls
        // drawn after this, including the search field, don't act on it.
        if (Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint)
        {
            if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t')
            {
                Event.current.Use();
            }
        }
        // The old text is kept so the lists are filtered again only on the frame the search text
        // changes, not on every GUI pass.
        string oldFilter = tileFilterText;
        tileFilterText = GUILayout.TextField(tileFilterText, GetScaledTextStyle("textarea", kMediumFont));
        // The placeholder is drawn only on Repaint and only while the field is empty, over the
        // rect of the text field just laid out.
        if (tileFilterText.Equals(string.Empty) && Event.current.type == EventType.Repaint)
        {
            Rect dimRect = GUILayoutUtility.GetLastRect();
            GUI.Label(dimRect, " Search...", GetScaledTextStyle("LabelDimLeft", kMediumFont));
        }
        if (!oldFilter.Equals(tileFilterText))
        {
            // Clearing the search restores the unfiltered view. In set mode the existing list is
            // refilled in place. In tile mode, the tiles are rebuilt from the selected set and the
            // entities are copied from it.
            if (tileFilterText == string.Empty)
            {
                if (showSets)
                {
                    filteredSets.Clear();
                    filteredSets.AddRange(availableSets);
                }
                else
                {
                    filteredTiles = GetTilesInTileSet(selectedSet);
                    filteredEntities.Clear();
                    filteredEntities.AddRange(selectedSet.entities);
                }
            }
            else if (showSets)
            {
                // FilterTileSets returns a new list that replaces the caller's reference, which is
                // why filteredSets is passed by ref.
                filteredSets = FilterTileSets(availableSets);
            }
            else
            {
                // FilterTiles receives every available set, while entities are filtered from the
                // selected set only. The tile results can therefore span sets even though the
                // header names a single set.
                filteredTiles = FilterTiles(availableSets);
                filteredEntities.Clear();
                filteredEntities.AddRange(FilterEntities(selectedSet.entities));
            }
        }
        if (showSets)
        {
            DrawTileSetList(ref selectedSet, ref filteredSets, ref filteredTiles, ref filteredEntities, ref showSets);
        }
        else
        {
            DrawTileList(selectedSet, filteredTiles, filteredEntities, showTileNames, ref showSets);
            // showSets can turn true inside DrawTileList when Back is pressed, and Back also
            // clears the search text. The set list is therefore reset to a full copy of the
            // available sets on the same frame.
            if (showSets)
            {
                filteredSets = new List<TileSet>(availableSets);
            }
        }
    }

    /// <summary>
    /// Copies the set's tiles into a new list, so later Clear or filter calls on the result never
    /// touch set.tiles. A null set gives an empty list.
    /// </summary>
    private List<TileData> GetTilesInTileSet(TileSet set)
    {
        List<TileData> list = new List<TileData>();
        if (set != null)
        {
            foreach (TileData t in set.tiles)
            {
                list.Add(t);
            }
        }
        return list;
    }

    /// <summary>
    /// Lays out the sets two per row as 380×340 images, each with its name outlined along the
    /// bottom edge. Picking a set clears the search, loads that set's tiles and entities, switches
    /// to the tile view and scrolls the tile list back to the top.
    /// </summary>
    private void DrawTileSetList(ref TileSet selectedSet, ref List<TileSet> filteredSets, ref List<TileData> filteredTiles, ref List<Entity> filteredEntities, ref bool showSets)
    {
        tileSetScrollPosition = GUILayout.BeginScrollView(tileSetScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (TileSet ts in filteredSets)
        {
            columnCount++;
            bool selected = ts.Equals(selectedSet);
            // Because any change in the toggle's state counts as a click, clicking the already
            // selected set also opens it.
            if (GUILayout.Toggle(selected, new GUIContent(null, GetTileSetImage(ts)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(380)), GUILayout.Height(ScaledSize(340))) != selected)
            {
                selectedSet = ts;
                tileFilterText = string.Empty;
                selectedSet = ts;
                filteredTiles = GetTilesInTileSet(selectedSet);
                filteredEntities.Clear();
                filteredEntities.AddRange(selectedSet.entities);
                showSets = false;
                tileScrollPosition = Vector2.zero;
            }
            // The name is drawn only on Repaint, onto the rect the toggle above was just given.
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(dimRect, ts.tileSetName, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
            }
            // After every second set the row is closed and a new one opened. The trailing
            // EndHorizontal closes the last row, which may be empty. With 5 sets the rows hold 2,
            // 2 and 1.
            if (columnCount == 2)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Draws a header with a Back button and the set name, then the tiles four per row, then the
    /// entities four per row in a separate block. Tiles and entities share one scroll position,
    /// tileScrollPosition.
    /// </summary>
    private void DrawTileList(TileSet selectedSet, List<TileData> tiles, List<Entity> entities, bool showNames, ref bool showSets)
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Back", GetScaledTextStyle("button", kSmallFont)))
        {
            showSets = true;
            tileFilterText = string.Empty;
            // Back switches the content to the tile editor only when exactly one object is
            // selected. Otherwise it just returns to the set list.
            if (selectedObjects.Count == 1)
            {
                SetEditorContent(EditorContent.tiles);
            }
        }
        GUILayout.Label("TileSet: " + (selectedSet == null ? "None" : selectedSet.tileSetName), GetScaledTextStyle("LabelWhite", kMediumFont, TextAnchor.UpperLeft));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        tileScrollPosition = GUILayout.BeginScrollView(tileScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (TileData t in tiles)
        {
            columnCount++;
            // Tiles are compared by reference with the tile currently being placed.
            bool selected = (t == srcTileBeingPlaced);
            // The thumbnail uses the tile's first variation, so every tile listed here needs at
            // least one variation.
            if (GUILayout.Toggle(selected, new GUIContent(null, GetTileImage(t.variations[0], Vector3.zero)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != selected)
            {
                StartPlacingTile(t);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                if (showNames)
                {
                    DrawTextWithOutline(dimRect, t.name, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
                }
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
                // Tiles with several variations get a count badge in the upper right. For example,
                // 3 variations show "x 3 ".
                if (t.variations.Length > 1)
                {
                    DrawTextWithOutline(dimRect, "x " + t.variations.Length + " ", GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.UpperRight), Color.black, 2);
                }
            }
            if (columnCount == 4)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        // The count is reset and a new horizontal group opened, so the entities always start on a
        // fresh row below the tiles.
        columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (Entity entity in entities)
        {
            columnCount++;
            bool selected = entity.Equals(srcEntityBeingPlaced);
            if (GUILayout.Toggle(selected, new GUIContent(null, GetEntityImage(entity, 190, 350, 2)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != selected)
            {
                // Entities picked from the tile palette are placed by raycast in Grid placement
                // mode. DrawEntityList uses Single mode and the caller's snap mode instead.
                StartPlacingEntity(entity, PlacementMode.RayCast, TilePlacementMode.Grid);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(dimRect, entity.GetDisplayName(), GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            if (columnCount == 4)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Shows a standalone entity palette inside an editor window, four per row at 190×350. It
    /// shares entityScrollPosition with DrawVehicleList, so a scroll offset carries over between
    /// the two.
    /// </summary>
    private void DrawEntityList(List<Entity> entities, PlacementMode snapMode)
    {
        BeginEditorWindow();
        entityScrollPosition = GUILayout.BeginScrollView(entityScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (Entity entity in entities)
        {
            columnCount++;
            bool selected = entity.Equals(srcEntityBeingPlaced);
            if (GUILayout.Toggle(selected, new GUIContent(null, GetEntityImage(entity, 190, 350, 2)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != selected)
            {
                // The snap mode passed in by the caller decides how the chosen entity is placed.
                StartPlacingEntity(entity, snapMode, TilePlacementMode.Single);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(dimRect, entity.GetDisplayName(), GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            if (columnCount == 4)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        EndEditorWindow();
    }

    /// <summary>
    /// Draws a row of Create new, Edit, Import and Delete buttons above the unit grid, inside an
    /// editor window. characters is the list those buttons add to and that DrawUnitList shows.
    /// </summary>
    private void DrawUnitTools(List<CharacterData> characters)
    {
        BeginEditorWindow();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Create new"))
        {
            // A new custom character is built against the shared tempInventory. The inventory is
            // reset, loaded into the character, used for Init, and then the new-character defaults
            // are applied.
            editedcharData = new CharacterData();
            editedcharData.customCharacter = true;
            tempInventory.Reset();
            editedcharData.LoadInventory(tempInventory, false);
            editedcharData.Init(null, tempInventory);
            editedcharData.SetNewCharDefaults();

            FaceCache faceData = GetComponent<FaceCache>();
            // The first face available for the default race and gender is chosen, so
            // GetAvailableFaces must return at least one face here.
            availableFaces = faceData.GetAvailableFaces(editedcharData.race, editedcharData.gender);
            editedcharData.faceFileName = availableFaces[0].name;

            charEditorScrollPosition = Vector2.zero;
            // The character editor opened depends on whether the roster is being viewed from the
            // campaign barracks.
            if (currentContent == EditorContent.campaignBarracksRoster)
            {
                SetEditorContent(EditorContent.campaignBarracksCharEditor);
            }
            else
            {
                SetEditorContent(EditorContent.charEditor);
            }
            // The new character is added to the list straight away, so it shows in the grid while
            // it is still being edited.
            characters.Add(editedcharData);
        }
        if (GUILayout.Button("Edit"))
        {
            // Edit works on the unit currently being placed, and editedcharData refers to that
            // same object. Unlike Create new, it keeps the existing face and only refreshes the
            // list of faces to choose from.
            if (srcUnitBeingPlaced != null)
            {
                editedcharData = srcUnitBeingPlaced;
                tempInventory.Reset();
                editedcharData.LoadInventory(tempInventory, false);
                editedcharData.Init(null, tempInventory);

                FaceCache faceCache = GetComponent<FaceCache>();
                availableFaces = faceCache.GetAvailableFaces(editedcharData.race, editedcharData.gender);
                StopPlacingObject();
                charEditorScrollPosition = Vector2.zero;
                if (currentContent == EditorContent.campaignBarracksRoster)
                {
                    SetEditorContent(EditorContent.campaignBarracksCharEditor);
                }
                else
                {
                    SetEditorContent(EditorContent.charEditor);
                }
            }
        }
        if (GUILayout.Button("Import"))
        {
            // Opens the map dialog on the player's own maps. The callback closes the dialog and
            // appends any character definitions from the chosen map. A null map or a map without
            // definitions adds nothing.
            openDialogType = OpenDialogType.MyMaps;
            mapList = guiManager.mapCache.GetAvailableOwnedMaps(default(GameStyleID?), null);
            OpenGenericDialog(ME_OPENMAP, GetOpenDialogPosition, DrawImportDialog);
            // The callback captures this call's characters list, so imported definitions go to the
            // list that was shown when Import was pressed.
            importDialogCallback = delegate (MapData map)
            {
                CloseDialog(ME_OPENMAP, false);
                if (map != null && map.characterDefinitions != null)
                {
                    characters.AddRange(map.characterDefinitions);
                }
            };
        }
        if (GUILayout.Button("Delete"))
        {
            if (srcUnitBeingPlaced != null)
            {
                // The definition is held in a local, and placement is stopped before the delete
                // actions are built.
                CharacterData dataToDelete = srcUnitBeingPlaced;
                StopPlacingObject();
                IUndoableAction charDefChange = new DeleteUnitPrefabAction(dataToDelete);
                //find instances of unit swith this reference in the editor
                UnitController[] prefabUnits = FindObjectsOfType<UnitController>();
                List<GameObject> referocingUnits = new List<GameObject>();
                // Every UnitController in the scene whose definition reference equals the deleted
                // definition's guid is collected for removal with it.
                foreach (UnitController uc in prefabUnits)
                {
                    //if it references the guid we're deleting
                    if (uc.mapEntityDefinitionRef != null && uc.mapEntityDefinitionRef.Equals(dataToDelete.guid))
                    {
                        referocingUnits.Add(uc.gameObject);
                    }
                }
                // Deleting the definition and deleting the scene units that use it are grouped, so
                // one undo restores both together.
                IUndoableAction deleteRef = new DeleteAction(referocingUnits,false);
                GroupedUndoableActions combinedAction = new GroupedUndoableActions(new List<IUndoableAction>(new IUndoableAction[] { charDefChange, deleteRef }));

                // Redo performs the grouped action now, and the action is then registered so it
                // can be undone later.
                combinedAction.Redo(this);
                UndoableActionPerformed(combinedAction);
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        DrawUnitList(characters);
        EndEditorWindow();
    }

    /// <summary>
    /// Lists the character definitions four per row at 190×350, with the name over each portrait.
    /// Picking one starts placing that unit, and the entry equal to srcUnitBeingPlaced is
    /// highlighted.
    /// </summary>
    private void DrawUnitList(List<CharacterData> characters)
    {
        unitScrollPosition = GUILayout.BeginScrollView(unitScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (CharacterData data in characters)
        {
            columnCount++;
            bool selected = data.Equals(srcUnitBeingPlaced);
            if (GUILayout.Toggle(selected, new GUIContent(null, GetUnitImage(data, 190, 350, 1.1f)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350))) != selected)
            {
                StartPlacingUnit(data);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(dimRect, data.name, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            if (columnCount == 4)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Shows availableVehicles two per row in larger 380×300 cells. A picked vehicle is placed by
    /// raycast in Single mode.
    /// </summary>
    private void DrawVehicleList()
    {
        BeginEditorWindow();
        entityScrollPosition = GUILayout.BeginScrollView(entityScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();
        foreach (Entity entity in availableVehicles)
        {
            columnCount++;
            bool selected = entity.Equals(srcEntityBeingPlaced);
            if (GUILayout.Toggle(selected, new GUIContent(null, GetEntityImage(entity, 380, 300, 3)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(380)), GUILayout.Height(ScaledSize(300))) != selected)
            {
                StartPlacingEntity(entity, PlacementMode.RayCast, TilePlacementMode.Single);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(dimRect, entity.GetDisplayName(), GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter), Color.black, 2);
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            if (columnCount == 2)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        EndEditorWindow();
    }

    /// <summary>
    /// The category toggles only change armoryTypeFilter. The items listed come from the typeFilter
    /// argument, while armoryTypeFilter decides which toggle is lit and whether grenades are
    /// appended.
    /// </summary>
    private void DrawItemTools(ItemType typeFilter)
    {
        BeginEditorWindow();
        // Each flag is true only for the current category, so at most one toggle draws as on.
        bool weapons = (armoryTypeFilter == ItemType.Weapon);
        bool ammo = (armoryTypeFilter == ItemType.Ammo);
        bool armor = (armoryTypeFilter == ItemType.Armor);
        bool traps = (armoryTypeFilter == ItemType.Trap);
        bool skills = (armoryTypeFilter == ItemType.SkillItem);
        bool drugs = (armoryTypeFilter == ItemType.Consumable);
        bool building = (armoryTypeFilter == ItemType.Buildable);
        bool misc = (armoryTypeFilter == ItemType.Generic);
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(90)));
        {
            // Clicking the lit toggle sets the same category again, so some category always stays
            // selected.
            if (GUILayout.Toggle(weapons, new GUIContent("Weap.", menuButtons[13]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != weapons)
            {
                armoryTypeFilter = ItemType.Weapon;
            }
        }
        {
            if (GUILayout.Toggle(ammo, new GUIContent("Ammo", menuButtons[14]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != ammo)
            {
                armoryTypeFilter = ItemType.Ammo;
            }
        }
        {
            if (GUILayout.Toggle(armor, new GUIContent("Armor", menuButtons[15]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != armor)
            {
                armoryTypeFilter = ItemType.Armor;
            }
        }
        {
            if (GUILayout.Toggle(traps, new GUIContent("Traps", menuButtons[16]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != traps)
            {
                armoryTypeFilter = ItemType.Trap;
            }
        }
        {
            if (GUILayout.Toggle(skills, new GUIContent("Skill", menuButtons[17]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != skills)
            {
                armoryTypeFilter = ItemType.SkillItem;
            }
        }
        {
            if (GUILayout.Toggle(drugs, new GUIContent("Drugs", menuButtons[18]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != drugs)
            {
                armoryTypeFilter = ItemType.Consumable;
            }
        }
        {
            if (GUILayout.Toggle(building, new GUIContent("Build.", menuButtons[19]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != building)
            {
                armoryTypeFilter = ItemType.Buildable;
            }
        }
        {
            if (GUILayout.Toggle(misc, new GUIContent("Misc", menuButtons[19]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != misc)
            {
                armoryTypeFilter = ItemType.Generic;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        // FilterItems is given an empty filter string, so no search text narrows this list.
        List<ItemData> list = FilterItems(AssetDB.GetInstance().FindAllItemsOfType(typeFilter), string.Empty);
        // Need to add grenades to weapon filter
        if (armoryTypeFilter == ItemType.Weapon)
        {
            // When the Weapon category is active, grenades are appended after the weapons.
            list.AddRange(FilterItems(AssetDB.GetInstance().FindAllItemsOfType(ItemType.Grenade), string.Empty));
        }
        itemBrowseScrollPosition = GUILayout.BeginScrollView(itemBrowseScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int columnCount = 0;
        GUILayout.BeginHorizontal();

        foreach (ItemData i in list)
        {
            columnCount++;
            // Items are compared by reference with the item currently being placed.
            bool selected = (srcItemDataBeingPlaced == i);
            if (GUILayout.Toggle(selected, new GUIContent(i.GetDisplayName(), AssetDB.GetInstance().GetPrefab<Texture2D>(i.displayProps.imageRef)), GetScaledTextStyle("MapEditorItemButton", kMediumFont), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188))) != selected)
            {
                StartPlacingItem(i);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect dimRect = GUILayoutUtility.GetLastRect();
                if (selected)
                {
                    GUI.Label(dimRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
                }
            }
            // Items are wrapped three per row in 260×188 cells, each showing the item's name and
            // image.
            if (columnCount == 3)
            {
                columnCount = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }

        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        EndEditorWindow();
    }

}
