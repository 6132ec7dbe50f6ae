/*
 * Manages the map editor's undo/redo history and its object selection and highlighting. Undo and
 * Redo move actions between paired stacks, and a separate pair of stacks is used while blueprint
 * content is active. New actions enter through UndoableActionPerformed, which discards the redo
 * history after calling CleanUp on each entry. Each selection method first copies the current
 * selection into oldSelection, keeps selectedObjects and the highlights in step, and refreshes the
 * translate gadget. It then either prepares the single selected object for editing or works out
 * whether the selection is all units or all spawn points. Highlighting swaps renderer materials
 * for cached emissive copies and keeps the original arrays so they can be restored.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using static UnitController;
using UnityEngine.SceneManagement;


public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Undo the last action that was performed by the user and add it to the redo stack
    /// </summary>
    void Undo()
    {
        // Blueprint content has its own stacks, so undoing in blueprint mode never touches the map
        // history, and the reverse also holds.
        if (currentContent == EditorContent.blueprint)
        {
            if (undoStackBP.Count > 0)
            {
                IUndoableAction undoAction = undoStackBP.Pop();
                // The action is reverted with this editor as context and then pushed onto the redo
                // stack, so repeated Redo calls reapply actions in last-in, first-out order.
                undoAction.Undo(this);
                redoStackBP.Push(undoAction);
            }
        }
        else
        {
            Debug.Log("Undo, undoStack: " + undoStack.Count + " redostack: " + redoStack.Count);
            if (undoStack.Count > 0)
            {
                IUndoableAction undoAction = undoStack.Pop();
                undoAction.Undo(this);
                redoStack.Push(undoAction);
            }
            Debug.Log("Undo, undoStack: " + undoStack.Count + " redostack: " + redoStack.Count);
            // Only the map branch refreshes the gadget, so it matches the state after the action
            // was reverted.
            UpdateTranslateGadget();
        }
    }
    /// <summary>
    /// Redo the last action that was undone by the user and add it to the undo stack again.
    /// </summary>
    void Redo()
    {
        if(currentContent == EditorContent.blueprint)
        {
            if (redoStackBP.Count > 0)
            {
                IUndoableAction redoAction = redoStackBP.Pop();
                // Mirrors Undo: the action is reapplied and returned to the undo stack, so it can
                // be undone again.
                redoAction.Redo(this);
                undoStackBP.Push(redoAction);
            }
        }
        else
        {
            Debug.Log("Redo, undoStack: " + undoStack.Count + " redostack: " + redoStack.Count);
            if (redoStack.Count > 0)
            {
                IUndoableAction redoAction = redoStack.Pop();
                redoAction.Redo(this);
                undoStack.Push(redoAction);
            }
            Debug.Log("Redo, undoStack: " + undoStack.Count + " redostack: " + redoStack.Count);
            UpdateTranslateGadget();
        }
    }

    /// <summary>
    /// Clear the undo and redo stacks and perform the necessary cleanups.
    /// </summary>
    void ClearUndoRedoStacks()
    {
        // Every action in all four stacks gets CleanUp before the stacks are cleared, because
        // clearing first would drop the references without releasing what the actions hold.
        foreach (IUndoableAction undoAction in undoStack)
        {
            undoAction.CleanUp(this);
        }
        foreach (IUndoableAction redoAction in redoStack)
        {
            redoAction.CleanUp(this);
        }
        undoStack.Clear();
        redoStack.Clear();

        foreach (IUndoableAction undoAction in undoStackBP)
        {
            undoAction.CleanUp(this);
        }
        foreach (IUndoableAction redoAction in redoStackBP)
        {
            redoAction.CleanUp(this);
        }
        undoStackBP.Clear();
        redoStackBP.Clear();
    }
    /// <summary>
    /// Does the same cleanup as ClearUndoRedoStacks but only for the blueprint stacks, leaving the
    /// map history intact.
    /// </summary>
    void ClearBPUndoRedoStacks()
    {
        

        foreach (IUndoableAction undoAction in undoStackBP)
        {
            undoAction.CleanUp(this);
        }
        foreach (IUndoableAction redoAction in redoStackBP)
        {
            redoAction.CleanUp(this);
        }
        undoStackBP.Clear();
        redoStackBP.Clear();
    }

    /// <summary>
    /// When an action is performed, there are guaranteed to be no redo actions that are to be performed any more
    /// therefor all actions in the redo stack have to be removed and the resources they allocated have to be freed
    /// before any new action is pushed onto the undo stack.
    /// </summary>
    private void UndoableActionPerformed(IUndoableAction action)
    {
        if (currentContent == EditorContent.blueprint)
        {
            try
            {
                // The new action is pushed before the redo history is cleaned up and cleared, so
                // once this block finishes the redo stack is empty and the newest action is on
                // top.
                undoStackBP.Push(action);
                foreach (IUndoableAction redoAction in redoStackBP)
                {
                    redoAction.CleanUp(this);
                }
                redoStackBP.Clear();
            }
            catch (OutOfMemoryException)
            {
                // If the push or any CleanUp runs out of memory, both histories are fully cleaned
                // and cleared, and then the user is told through an OK dialog.
                ClearUndoRedoStacks();
                OpenMessageDialog(EDITOROUTOFMEMORY, "Out of memory! The undo stack has been cleared!\nPlease save your work and restart the editor!\nClosing other applications may free up more memory.", DialogType.OkMessage, null);
            }
        }
        else
        {
            try
            {
                undoStack.Push(action);
                foreach (IUndoableAction redoAction in redoStack)
                {
                    redoAction.CleanUp(this);
                }
                redoStack.Clear();
            }
            catch (OutOfMemoryException)
            {
                ClearUndoRedoStacks();
                OpenMessageDialog(EDITOROUTOFMEMORY, "Out of memory! The undo stack has been cleared!\nPlease save your work and restart the editor!\nClosing other applications may free up more memory.", DialogType.OkMessage, null);

            }
        }
    }

    #region selection and highlighting
    // This is called by the GizmoController onBeginTransform, to
    // make sure that exactly one element is selected.
    private void Select(GameObject obj, bool addToSelection = false, bool addOcclGroup = false)
    {
        // The previous selection is saved before any change. ClearSelection below overwrites
        // oldSelection again, but with the same contents.
        oldSelection.Clear();
        oldSelection.UnionWith(selectedObjects);
        // Without addToSelection the old selection is cleared first, so the toggle below always
        // adds obj and it ends up as the only selected object besides any occlusion group members.
        if (!addToSelection)
        {
            ClearSelection();
        }
        if (addOcclGroup)
        {
            // The whole occlusion group containing obj is added. obj itself is skipped so the
            // toggle below decides it, as for a plain click.
            List<GameObject> newObjects = roofPoppingManager.GetContainingSet(obj).dataList;
            foreach (GameObject groupObj in newObjects)
            {
                // do not include terrain
                if (groupObj == obj || groupObj == Terrain.activeTerrain.gameObject || selectedObjects.Contains(groupObj))
                    continue;
                selectedObjects.Add(groupObj);
                AddHighlight(groupObj);
            }
        }

        // if this was selected already, deselect it
        if (selectedObjects.Contains(obj))
        {
            selectedObjects.Remove(obj);
            RemoveHighlight(obj);
        }
        else
        {
            selectedObjects.Add(obj);
            AddHighlight(obj);
        }

        UpdateTranslateGadget();
        // PrepareObjectForInstanceEditing reads selectedObjects[0] rather than its argument. If
        // obj was toggled off and one other object remains, that remaining object is the one
        // prepared.
        if (selectedObjects.Count == 1)
            PrepareObjectForInstanceEditing(obj);
        else
        {
            // Both flags start true only for a non-empty selection and are ANDed per object, and
            // the loop stops once both are false. Example: [unit, unit, spawn] gives spawn false
            // at the first object and units false at the third. The flags are left unchanged when
            // exactly one object is selected.
            selectionIsAllUnits = selectedObjects.Count > 0;
            selectionIsAllSpawn = selectedObjects.Count > 0;
            for (int i = 0; i < selectedObjects.Count && (selectionIsAllUnits || selectionIsAllSpawn); ++i)
            {
                selectionIsAllUnits &= Utilities.GetCachedComponent<UnitController>(selectedObjects[i]) != null;
                selectionIsAllSpawn &= Utilities.GetCachedComponent<SpawnPoint>(selectedObjects[i]) != null;
            }
        }
    }

    // Select multiple objects in one go
    private void Select(ICollection<GameObject> newSelection)
    {
        oldSelection.Clear();
        oldSelection.UnionWith(selectedObjects);
        ClearSelection();
        // The new selection replaces the old one. Duplicates in newSelection are added to the list
        // twice, while AddHighlight ignores the repeat.
        selectedObjects.AddRange(newSelection);
        // add highlights

        foreach (GameObject obj in newSelection)
        {
            AddHighlight(obj);
        }

        UpdateTranslateGadget();
        if (selectedObjects.Count == 1)
            PrepareObjectForInstanceEditing(selectedObjects[0]);
        else
        {
            selectionIsAllUnits = selectedObjects.Count > 0;
            selectionIsAllSpawn = selectedObjects.Count > 0;
            for (int i = 0; i < selectedObjects.Count && (selectionIsAllUnits || selectionIsAllSpawn); ++i)
            {
                selectionIsAllUnits &= Utilities.GetCachedComponent<UnitController>(selectedObjects[i]) != null;
                selectionIsAllSpawn &= Utilities.GetCachedComponent<SpawnPoint>(selectedObjects[i]) != null;
            }
        }
    }

    /// <summary>
    /// Remove the passed element from the selected elements.
    /// </summary>
    /// <param name="obj"></param>
    private void UnSelect(GameObject obj)
    {
        oldSelection.Clear();
        oldSelection.UnionWith(selectedObjects);
        // Unlike Select, this does not recompute the all-units or all-spawn flags. It only
        // prepares the remaining object when exactly one is left.
        selectedObjects.Remove(obj);
        RemoveHighlight(obj);
        UpdateTranslateGadget();
        if (selectedObjects.Count == 1)
            PrepareObjectForInstanceEditing(selectedObjects[0]);
    }
    // This function deselects all selected instances.
    // You shouldn't need anything else to do that.
    public void ClearSelection()
    {
        oldSelection.Clear();
        oldSelection.UnionWith(selectedObjects);
        // Highlights are removed before the list is cleared, because RemoveHighlight needs each
        // object to restore its materials.
        foreach (GameObject obj in selectedObjects)
        {
            RemoveHighlight(obj);
        }
        selectedObjects.Clear();
        UpdateTranslateGadget();
        showPopup = false;
    }

    /// <summary>
    /// Highlight given object with the selection color.
    /// </summary>
    /// <param name="obj"></param>
    public void AddHighlight(GameObject obj)
    {
        // highlightedObjects prevents a second highlight pass on an object that is already
        // highlighted.
        if (!highlightedObjects.Contains(obj))
        {
            highlightedObjects.Add(obj);
            // Units apply the highlight themselves using unitSelectionColor. Every other object
            // has the materials on its mesh and skinned-mesh renderers swapped.
            UnitController unit = Utilities.GetCachedComponent<UnitController>(obj);
            if (unit != null)
                unit.SetHightlight(unitSelectionColor);
            else
            {
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in renderers)
                {
                    if (rend is MeshRenderer || rend is SkinnedMeshRenderer)
                    {
                        // The shared materials are kept as the originals to restore later, and the
                        // selection copies are built from them.
                        Material[] materials = rend.sharedMaterials;
                        Material[] newMaterials = new Material[materials.Length];
                        for (int i = 0; i < materials.Length; ++i)
                        {
                            // A missing material is logged and its slot stays null in
                            // newMaterials, so that slot is assigned as null.
                            if (materials[i] == null)
                            {
                                Debug.LogError("Missing material: " + rend.gameObject);
                                continue;
                            }

                            Material selectionMat;
                            // One highlight copy is cached per source material and shared by every
                            // renderer that uses it. For example, ten walls with the same material
                            // share a single instantiated copy, created on first use.
                            selectionMaterials.TryGetValue(materials[i], out selectionMat);
                            if (selectionMat == null)
                            {
                                selectionMat = Instantiate(materials[i]);
                                selectionMaterials.Add(materials[i], selectionMat);
                            }
                            newMaterials[i] = selectionMat;
                        }
                        // The emissive colour is set and the keyword enabled wherever
                        // _EmissionColor exists. The _Emission property takes selectionColor, or
                        // failing that _RimColor takes unitSelectionColor.
                        for (int i = 0; i < materials.Length; ++i)
                        {
                            if (newMaterials[i] != null && newMaterials[i].HasProperty("_EmissionColor"))
                            {
                                newMaterials[i].SetColor("_EmissionColor", selectionColor);
                                newMaterials[i].EnableKeyword("_EMISSION");
                            }
                            if (newMaterials[i] != null && newMaterials[i].HasProperty("_Emission"))
                                newMaterials[i].SetColor("_Emission", selectionColor);
                            else if (newMaterials[i] != null && newMaterials[i].HasProperty("_RimColor"))
                                newMaterials[i].SetColor("_RimColor", unitSelectionColor);
                        }
                        // Only the first originals recorded for a renderer are kept, so this entry
                        // is never replaced by highlight materials.
                        if (!originalMaterials.ContainsKey(rend))
                        {
                            originalMaterials.Add(rend, materials);
                        }
                        rend.materials = newMaterials;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Remove highlighting of given element.
    /// </summary>
    /// <param name="obj"></param>
    public void RemoveHighlight(GameObject obj)
    {
        // Materials are restored only for renderers that have stored originals. The entries remain
        // in originalMaterials for later highlights.
        if (highlightedObjects.Contains(obj))
        {
            highlightedObjects.Remove(obj);
            UnitController unit = Utilities.GetCachedComponent<UnitController>(obj);
            if (unit != null)
                unit.SetHightlight(null);
            else
            {
                Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in renderers)
                {
                    if (rend is MeshRenderer || rend is SkinnedMeshRenderer)
                    {
                        if (originalMaterials.ContainsKey(rend))
                        {
                            rend.materials = originalMaterials[rend];
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region misc

    /// <summary>
    /// Load any information about the given selected object.
    /// </summary>
    /// <param name="obj"></param>
    private void PrepareObjectForInstanceEditing(GameObject obj)
    {
        // Every check below inspects selectedObjects[0], not obj. The checks are independent, so
        // an object can be handled as a tile, a vehicle and a unit in one call.
        if (selectedObjects[0].GetComponent<TileMetadata>() != null)
        {
            TileMetadata tileData = selectedObjects[0].GetComponent<TileMetadata>();

            filteredSelectionSets.Clear();
            filteredSelectionSets.AddRange(availableTileSets);

            selectedSelectionSet = FindTileSetOfTile(tileData);
            filteredSelectionElements = GetTilesInTileSet(selectedSelectionSet);
            // The tile-set list is shown only when no set containing this tile was found.
            showSelectionSets = selectedSelectionSet == null;
        }

        // Vehicle code allocates seatRect array
        if (selectedObjects[0].GetComponent<VehicleEntity>() != null)
        {
            VehicleEntity vb = selectedObjects[0].GetComponent<VehicleEntity>();
            // seatRects gets one Rect per seat of the selected vehicle, replacing any earlier
            // array.
            seatRects = new Rect[vb.vehicleData.seats.Count];
        }

        if (selectedObjects[0].GetComponent<UnitController>() != null)
        {
            UnitController unit = selectedObjects[0].GetComponent<UnitController>();
            // When the unit has no appearance override, its override colours and decorations are
            // reset from its original character data, so editing starts from its default look.
            if (!unit.mapEntityAppearanceOverride)
            {
                unit.skinColorOverride.FillColor(unit.originalCharData.skinColor.ToColor());
                unit.hairColorOverride.FillColor(unit.originalCharData.hairColor.ToColor());
                unit.playerColorOverride.FillColor(unit.originalCharData.playerColor.ToColor());
                unit.mapEntityDecorationOverride.Clear();
                unit.mapEntityDecorationOverride.AddRange(unit.originalCharData.decorations);
            }
        }

        // The &= can only close the armory popup, when the object has no Inventory. It never opens
        // it.
        showPopupArmory &= selectedObjects[0].GetComponent<Inventory>() != null;
    }

    /// <summary>
    /// Find and return the tileset of the given tile.
    /// </summary>
    /// <param name="tileToFind"></param>
    /// <returns></returns>
    private TileSet FindTileSetOfTile(TileMetadata tileToFind)
    {
        // Tile sets are searched before objects, and the first assetID match wins. For example, an
        // asset listed in both is reported under its tile set. Null means no set contains it.
        foreach (TileSet ts in availableTileSets)
        {
            foreach (TileData td in ts.tiles)
            {
                foreach (TileMetadata tmd in td.variations)
                {
                    if (tileToFind.assetID.Equals(tmd.assetID))
                        return ts;
                }
            }
        }

        foreach (TileSet ts in availableObjects)
        {
            foreach (TileData td in ts.tiles)
            {
                foreach (TileMetadata tmd in td.variations)
                {
                    if (tileToFind.assetID.Equals(tmd.assetID))
                        return ts;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Find and return the tileset of the given blueprint tile.
    /// </summary>
    /// <param name="tileToFind"></param>
    /// <returns></returns>
    private BPTileSet FindBPTileSetOfTile(TileMetadata tileToFind)
    {
        // Wall sets are searched first, then floor sets, then roof sets. The first set with a
        // matching variation assetID is returned, or null if there is none.
        foreach (BPTileSet ts in blueprintDefinitions.wallSets)
        {
            foreach (BPTileData td in ts.tiles)
            {
                foreach (TileMetadata tmd in td.variations)
                {
                    if (tileToFind.assetID.Equals(tmd.assetID))
                        return ts;
                }
            }
        }
        foreach (BPTileSet ts in blueprintDefinitions.floorSets)
        {
            foreach (BPTileData td in ts.tiles)
            {
                foreach (TileMetadata tmd in td.variations)
                {
                    if (tileToFind.assetID.Equals(tmd.assetID))
                        return ts;
                }
            }
        }
        foreach (BPTileSet ts in blueprintDefinitions.roofSets)
        {
            foreach (BPTileData td in ts.tiles)
            {
                foreach (TileMetadata tmd in td.variations)
                {
                    if (tileToFind.assetID.Equals(tmd.assetID))
                        return ts;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Find and return the tileset sets of the given detail object
    /// </summary>
    /// <param name="tileToFind"></param>
    /// <returns></returns>
    private BPTileData FindTileSetOfDetailObject(TileMetadata tileToFind)
    {
        // Returns the matching brush entry itself rather than a containing set, or null when no
        // variation's assetID matches.
        foreach (BPTileData td in detailBrushSets)
        {
            foreach (TileMetadata tmd in td.variations)
            {
                if (tileToFind.assetID.Equals(tmd.assetID))
                    return td;
            }
        }

        return null;
    }
    #endregion
}
