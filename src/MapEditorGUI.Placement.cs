/*
 * Drives object placement in the map editor. Starting a placement tears down any previous one,
 * creates a held preview object and points the placeInstance delegate at the matching instantiate
 * method. Each frame, the grid or single placement handler turns mouse input into real instances.
 * Grid mode keeps a dictionary of temporary instances keyed by position, rebuilds it while the
 * button is held and commits it on release as one undoable CreateAction, then updates occlusion
 * data and feeds the entity registries through OnEntityCreated. The detail brush paints or removes
 * Tile_Other scatter objects inside a square around a projector, paces them with a time-based
 * counter and commits each stroke as one create or delete action on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class MapEditorGUI : AbstractGUIScreen
{
	#region Editing

	#region Editor Main

    /// <summary>
    /// Returns true on the frames where placement ends (escape or left button released) and false
    /// otherwise. The drag region runs from the press point to targetLocation and is measured along
    /// the preview object's local axes, so a rotated preview lays out a rotated grid.
    /// </summary>
    bool HandleGridModePlacement(Vector3 targetLocation)
    {
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            // The press position anchors the drag box, and the camera height is saved so it can be
            // put back when the button is released.
            bulkPlaceStartPos = targetLocation;
            bulkPlaceStartCamYPos = isoCamera.transform.position.y;
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            StopPlacingObject();
            return true;
        }

        if (Input.GetKey(KeyCode.Mouse0))
        {
            // While the button is held, the temporary layout is rebuilt at most every 0.2 seconds,
            // but always on the press frame so the first instance appears without delay.
            if (Utilities.EveryXSeconds("MapeditorBulkPlace", 0.2f) || Input.GetKeyDown(KeyCode.Mouse0))
            {
                //Mark all previous positions for deleting, if we are not placing there anymore the position will be removed from the delete queue
                removalList.Clear();
                // Every existing temporary position starts as a removal candidate and is struck
                // off below if the new layout still covers it, so only instances that fell outside
                // the drag are destroyed.
                removalList.AddRange(tempInstances.Keys);

                Vector3 b = targetLocation - bulkPlaceStartPos;
                // In local space, x, y and z are the preview's own axes; the loops below step
                // along them and convert back with TransformDirection.
                b = objectBeingPlaced.transform.InverseTransformDirection(b);

                //Bulk placing
                if (b.sqrMagnitude > 0)
                {
                    // Each loop starts at 0 and steps toward the sign of the offset until it
                    // passes it; for example, spacing 2 and b.x = -5 give x = 0, -2, -4.
                    // Mathf.Sign returns 1 for 0, so a zero component still yields the single
                    // value 0.
                    for (float x = 0; Mathf.Abs(x) <= Mathf.Abs(b.x); x += placementSpacing * Mathf.Sign(b.x))
                    {
                        // Vertical steps are a fixed 3 units, independent of placementSpacing.
                        for (float y = 0; Mathf.Abs(y) <= Mathf.Abs(b.y); y += 3 * Mathf.Sign(b.y))
                        {
                            for (float z = 0; Mathf.Abs(z) <= Mathf.Abs(b.z); z += placementSpacing * Mathf.Sign(b.z))
                            {
                                Vector3 transformedPos = bulkPlaceStartPos + objectBeingPlaced.transform.TransformDirection(new Vector3(x, y, z));
                                // Keys are exact Vector3 positions, so an existing instance is
                                // kept only when the recomputed grid point equals its key.
                                if (!tempInstances.ContainsKey(transformedPos))
                                {
                                    Quaternion rot = objectBeingPlaced.transform.rotation;
                                    if (srcTileBeingPlaced != null && srcTileBeingPlaced.autoRandomizeRotation)
                                    {
                                        // Tiles flagged for random rotation get a random yaw from
                                        // -180 to 179 whole degrees on top of the preview
                                        // rotation, chosen once when each new instance is created.
                                        rot *= Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(-180, 180), 0));
                                    }

                                    GameObject instance = placeInstance(transformedPos, rot);
                                    tempInstances.Add(transformedPos, instance);
                                }
                                else
                                {
                                    //This will prevent the already placed objects from being removed later
                                    removalList.Remove(transformedPos);
                                }
                            }
                        }
                    }

                }
                //Single placement
                else if (!tempInstances.ContainsKey(objectBeingPlaced.transform.position))
                {
                    // A zero offset means the cursor is still at the press point, so exactly one
                    // instance is kept at the preview's position.
                    GameObject instance = placeInstance(objectBeingPlaced.transform.position, objectBeingPlaced.transform.rotation);
                    tempInstances.Add(objectBeingPlaced.transform.position, instance);
                }
                else
                {
                    removalList.Remove(objectBeingPlaced.transform.position);
                }

                //Remove the now obsolete positions
                foreach (Vector3 pos in removalList)
                {
                    // Entries in removalList were copied from the dictionary keys and were only
                    // ever removed from the list, so each lookup here finds its instance.
                    GameObject go = tempInstances[pos];
                    tempInstances.Remove(pos);
                    Destroy(go);
                }
                removalList.Clear();
            }
        }


        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            // The values are copied out because tempInstances is cleared below, while the action
            // must keep the placed objects.
            List<GameObject> instances = new List<GameObject>();
            instances.AddRange(tempInstances.Values);
            CreateAction action = new CreateAction(instances);

            //Process the straightforward stuff in the action and then unlock the gui for other undoable actions
            UndoableActionPerformed(action);

            // The preview is switched off while each new instance is passed to
            // OcclusionData.Discover and switched back on afterwards.
            objectBeingPlaced.SetActive(false);
            OcclusionData occlusion = FindObjectOfType<OcclusionData>();
            foreach (GameObject go in instances)
            {
                occlusion.Discover(go);
            }
            objectBeingPlaced.SetActive(true);

            // Clearing the dictionary before StopPlacingObject can run matters: StopPlacingObject
            // destroys whatever is still in tempInstances, which would wipe out the objects just
            // committed.
            tempInstances.Clear();
            removalList.Clear();

            #region Handle  placemode after placement
            if (!continuousPlacement)
            {
                StopPlacingObject();
            }
            else
            {
                if (srcTileBeingPlaced != null)
                {
                    if (srcTileBeingPlaced.autoCycleVariations)
                    {
                        // In continuous mode, a tile flagged for auto cycling swaps the preview to
                        // its next variation before the next placement.
                        CycleVariation();
                    }
                }
            }
            #endregion

            #region Entity created events

            foreach (GameObject go in instances)
            {
                // OnEntityCreated ignores a null entity, so placed objects without an Entity
                // component register nowhere.
                Entity entity = go.GetCachedComponent<Entity>();
                OnEntityCreated(entity);
            }
            #endregion

            Vector3 camPos = isoCamera.transform.position;
            // The camera height is restored to the value saved on the press frame.
            camPos.y = bulkPlaceStartCamYPos;
            isoCamera.transform.position = camPos;
            return true;
        }


        return false;
    }

    /// <summary>
    /// Places one instance at the preview's transform when the left button is released and commits
    /// it the same way grid mode does, returning true. Releasing escape cancels placement but,
    /// unlike grid mode, still returns false.
    /// </summary>
    bool HandleSingleModePlacement()
    {
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            List<GameObject> instances = new List<GameObject>();
            GameObject instance = placeInstance(objectBeingPlaced.transform.position, objectBeingPlaced.transform.rotation);
            instances.Add(instance);

            CreateAction action = new CreateAction(instances);

            //Process the straightforward stuff in the action and then unlock the gui for other undoable actions
            UndoableActionPerformed(action);

            objectBeingPlaced.SetActive(false);
            OcclusionData occlusion = FindObjectOfType<OcclusionData>();
            foreach (GameObject go in instances)
            {
                occlusion.Discover(go);
            }
            objectBeingPlaced.SetActive(true);

            tempInstances.Clear();
            removalList.Clear();

            #region Handle  placemode after placement
            if (!continuousPlacement)
            {
                StopPlacingObject();
            }
            else
            {
                if (srcTileBeingPlaced != null)
                {
                    if (srcTileBeingPlaced.autoCycleVariations)
                    {
                        CycleVariation();
                    }
                }
            }
            #endregion

            #region Entity created events

            Entity entity = instance.GetCachedComponent<Entity>();
            OnEntityCreated(entity);
            #endregion

            return true;
        }

        // If escape is released, put away everything we are holding
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            StopPlacingObject();
        }
        return false;
    }

    /// <summary>
    /// Expects at least one entry in data.variations, because variation 0 supplies the first
    /// preview, the snap mode and the spacing. StopPlacingObject runs first because it nulls every
    /// source field and would otherwise erase srcTileBeingPlaced.
    /// </summary>
    void StartPlacingTile(TileData data)
    {
        StopPlacingObject();

        srcTileBeingPlaced = data;

        // altObjects holds the prefab of each variation in order; CycleVariation indexes it with
        // altObjectCycleIndex.
        altObjects = new GameObject[data.variations.Length];
        for (int i = 0; i < data.variations.Length; i++)
        {
            altObjects[i] = data.variations[i].gameObject;
        }

        // placeInstance is the delegate the placement handlers call for every real instance, so it
        // must point at the instantiate method for the current kind of source.
        placeInstance = InstantiateTile;
        altObjectCycleIndex = 0;
        objectBeingPlaced = Instantiate(altObjects[altObjectCycleIndex], isoCamera.transform.position, Quaternion.identity);

        ClearSelection();
        snapMode = data.variations[0].placementMode;

        placementSpacing = data.variations[0].placementSpacing;
        placementmode = TilePlacementMode.Grid;
        placementHeightAdjustValue = 0;

        //Disable the snapping if its an environment tile
        if (data.variations[0].tileType == TileType.Tile_Other)
        {
            // snapToGrid is saved before being turned off for Tile_Other tiles. StopPlacingObject
            // restores it using the same variation 0 check, so the two checks must stay in step.
            _oldSnap = snapToGrid;
            snapToGrid = false;
        }
    }

    /// <summary>
    /// Sets up placement of an Entity with spacing 1 and the requested tile placement mode. The
    /// snap mode is read from data.placementMode.
    /// </summary>
    void StartPlacingEntity(Entity data, PlacementMode snapMode = PlacementMode.RayCast, TilePlacementMode placementMode = TilePlacementMode.Single)
    {
        StopPlacingObject();

        srcEntityBeingPlaced = data;

        placeInstance = InstantiateEntity;
        // The preview is created by the same method that later creates the real instances.
        objectBeingPlaced = InstantiateEntity(isoCamera.transform.position, Quaternion.identity);

        ClearSelection();

        this.snapMode = data.placementMode;
        placementSpacing = 1;
        placementmode = placementMode;
        placementHeightAdjustValue = 0;
    }

    /// <summary>
    /// Units, like items, always use raycast snapping, single placement and spacing 1.
    /// </summary>
    void StartPlacingUnit(CharacterData data)
    {
        StopPlacingObject();

        srcUnitBeingPlaced = data;

        placeInstance = InstantiateUnit;
        objectBeingPlaced = InstantiateUnit(isoCamera.transform.position, Quaternion.identity);

        ClearSelection();

        snapMode = PlacementMode.RayCast;
        placementSpacing = 1;
        placementmode = TilePlacementMode.Single;
        placementHeightAdjustValue = 0;
    }

    void StartPlacingItem(ItemData item)
    {
        StopPlacingObject();

        srcItemDataBeingPlaced = item;

        placeInstance = InstantiateItem;
        objectBeingPlaced = InstantiateItem(isoCamera.transform.position, Quaternion.identity);

        ClearSelection();

        snapMode = PlacementMode.RayCast;
        placementSpacing = 1;
        placementmode = TilePlacementMode.Single;
        placementHeightAdjustValue = 0;
    }

    /// <summary>
    /// Adds the entity to each registry its type matches. The casts rely on entityType agreeing
    /// with the concrete class. A null entity matches nothing, since the null checks and the is
    /// tests both reject it.
    /// </summary>
    void OnEntityCreated(Entity entity)
    {
        if (entity != null && entity.entityType == EntityType.Zone)
        {
            zones.Add((GenericZone)entity);
        }

        if (entity != null && entity.entityType == EntityType.Script_Event)
        {
            scripts.Add((ScriptEvent)entity);
        }

        if (entity != null && entity.entityType == EntityType.Timer)
        {
            timers.Add((Timer)entity);
        }

        if (entity != null && entity.entityType == EntityType.Spawn)
        {
            spawnPoints.Add((SpawnPoint)entity);
        }

        if (entity is NavMeshHole)
        {
            navHoles.Add((NavMeshHole)entity);
        }

        if (entity is TerrainHole)
        {
            terrainHoles.Add((TerrainHole)entity);
        }
    }

    /// <summary>
    /// Mirrors OnEntityCreated, removing the entity from the same registries; List.Remove just
    /// returns false when the entity was never registered.
    /// </summary>
    void OnEntityDeleted(Entity entity)
    {
        if (entity != null && entity.entityType == EntityType.Zone)
        {
            zones.Remove((GenericZone)entity);
        }

        if (entity != null && entity.entityType == EntityType.Script_Event)
        {
            scripts.Remove((ScriptEvent)entity);
        }

        if (entity != null && entity.entityType == EntityType.Timer)
        {
            timers.Remove((Timer)entity);
        }

        if (entity != null && entity.entityType == EntityType.Spawn)
        {
            spawnPoints.Remove((SpawnPoint)entity);
        }

        if (entity is NavMeshHole)
        {
            navHoles.Remove((NavMeshHole)entity);
        }

        if (entity is TerrainHole)
        {
            terrainHoles.Remove((TerrainHole)entity);
        }
    }

    /// <summary>
    /// Advances to the next variation with wraparound; for example, with 3 variations, index 2
    /// becomes 0. The preview is then swapped for that prefab at the same position and rotation.
    /// Snap mode and spacing follow the new variation only for tiles, whose variations line up one
    /// to one with altObjects.
    /// </summary>
    void CycleVariation()
    {
        if (altObjects != null && altObjects.Length > 0)
        {
            altObjectCycleIndex = ++altObjectCycleIndex % altObjects.Length;
            Vector3 pos = objectBeingPlaced.transform.position;
            Quaternion rot = objectBeingPlaced.transform.rotation;
            Destroy(objectBeingPlaced);
            objectBeingPlaced = Instantiate(altObjects[altObjectCycleIndex], pos, rot);
            if(srcTileBeingPlaced != null)
            {
                snapMode = srcTileBeingPlaced.variations[altObjectCycleIndex].placementMode;
                placementSpacing = srcTileBeingPlaced.variations[altObjectCycleIndex].placementSpacing;
            }
        }
    }

    /// <summary>
    /// Destroys the preview and any uncommitted temporary instances, restores the grid snap saved
    /// for Tile_Other tiles, and resets the source fields, blueprint drawing state and height and
    /// rotation adjustments. The snap restore reads srcTileBeingPlaced, so it must come before the
    /// source fields are nulled.
    /// </summary>
    void StopPlacingObject()
    {
        Destroy(objectBeingPlaced);
        objectBeingPlaced = null;

        //In create mode, need to clear flexible placements
        if (tempInstances.Count > 0)
        {
            foreach (GameObject o in tempInstances.Values)
            {
                Destroy(o);
            }
            tempInstances.Clear();
            tempInstanceTileSets.Clear();
        }
        removalList.Clear();

        if (srcTileBeingPlaced != null
            && srcTileBeingPlaced.variations != null
            && srcTileBeingPlaced.variations.Length > 0
            && srcTileBeingPlaced.variations[0].tileType == TileType.Tile_Other)
        {
            snapToGrid = _oldSnap;
        }

        altObjects = null;

        srcItemDataBeingPlaced = null;
        srcTileBeingPlaced = null;
        srcEntityBeingPlaced = null;
        srcUnitBeingPlaced = null;

        // With zero positions the ground line draws nothing.
        placingGroundLine.positionCount = 0;

        drawingBP = false;
        tempPosList.Clear();

        nodeStates.Clear();
        nodeTileSets.Clear();
        insidePositions.Clear();

        lastRaycastObj = null;
        placementHeightAdjustValue = 0;
        placementFreeRotationActive = false;
    }
    #endregion

    #endregion

    #region Detail Brush

    /// <summary>
    /// Returns true whenever the detail brush is the active content and the cursor is off the GUI,
    /// consuming input for that frame, and false otherwise. Holding Alt turns mouse motion into
    /// brush size and strength; a left drag paints and a right drag removes, and each stroke is
    /// committed on release.
    /// </summary>
    bool HandleDetailBrush()
    {
        if (!isMouseOverGUI && currentContent == EditorContent.detailBrush)
        {
            Vector3 groundPos;
            Vector3 upDir;
            GameObject obj;
            // tResult says whether the cursor hit the ground; the projector only moves, and
            // painting only happens, on a hit.
            bool tResult = RayCastMouse(false, out groundPos, out upDir, out obj, true, true, true);

            //Input init
            if (Input.GetKeyDown(KeyCode.AltGr) || Input.GetKeyDown(KeyCode.LeftAlt))
            {
                // Float working copies let small mouse movements accumulate across frames instead
                // of being lost when the size is rounded.
                tmpBrushSize = detailBrushSize;
                tmpBrushRot = detailBrushRotation;

                startMousePos = GUIManager.GetCursorPos();
                // The cursor is hidden and locked while adjusting, then put back at this start
                // position when Alt is released.
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            else if (Input.GetKeyUp(KeyCode.AltGr) || Input.GetKeyUp(KeyCode.LeftAlt))
            {
                Cursor.visible = true;
                // The lock mode after adjusting is None in the editor and Confined in a built
                // player.
                Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
                GUIManager.SetCursorPos(startMousePos);
            }
            else if (Input.GetKey(KeyCode.AltGr) || Input.GetKey(KeyCode.LeftAlt))
            {
                float mouseX = Input.GetAxis("Mouse X");
                float mouseY = Input.GetAxis("Mouse Y");
                FilterInput(ref mouseX, ref mouseY);

                //Calc brush size
                tmpBrushSize += mouseX * Time.unscaledDeltaTime * 2;
                // The size rounds to a whole number and is clamped from 1 to the map's SizeX plus
                // SizeZ.
                detailBrushSize = Mathf.RoundToInt(tmpBrushSize);
                detailBrushSize = Mathf.Clamp(detailBrushSize, 1, editedMap.SizeX + editedMap.SizeZ);

                detailBrushStrength += mouseY * Time.unscaledDeltaTime / 20;
                detailBrushStrength = Mathf.Clamp(detailBrushStrength, 0.01f, 1f);
                // Strength is also kept as a percentage, e.g. 0.5 becomes 50, for the spawn-rate
                // formula below.
                detailBrushStrengthInt = Mathf.RoundToInt(detailBrushStrength * 100);

                if (mouseX != 0 || mouseY != 0)
                {
                    UpdateBrushTexture();
                }
            }
            else
            {
                if (terrainBrushProjectorInstance != null && tResult)
                    terrainBrushProjectorInstance.transform.position = groundPos;
            }

            //Placement Mode
            if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
            {
                detailBrushActive = true;
                // Starting the counter at 1 lets the first frame of a stroke place or remove an
                // object at once.
                detailBrushCounter = 1;
            }


            if (detailBrushActive && tResult)
            {
                terrainBrushProjectorInstance.transform.position = groundPos;
                if (Input.GetKey(KeyCode.Mouse0))
                {
                    List<TileMetadata> insideExisting = GetExistingObjectsInDetailBrush();
                    FilterDetailBrushObjectsBySelection(insideExisting);

                    // The counter grows with time scaled by strength and size. With strength 50,
                    // size 20 and a 1/60 s frame, it gains 1/60*50/5*20/10 ≈ 0.33 per frame, about
                    // twenty objects a second.
                    detailBrushCounter += Time.deltaTime * detailBrushStrengthInt/5 * detailBrushSize/10;

                    //prevent too many objects spawning at once on low FPS
                    int limiter = 0;
                    // limiter counts consecutive failed placements and is reset on every success,
                    // so a frame gives up after five misses in a row. The number placed is bounded
                    // by the whole part of the counter, and any remainder carries over to the next
                    // frame.
                    while (detailBrushCounter >= 1 && limiter++ < 5)
                    {
                        int setIndex = selectedDetailBrushes[UnityEngine.Random.Range(0, selectedDetailBrushes.Count)];
                        int variationIndex = -1;

                        //Non repetitive selection => max chance of changing type and variation
                        do
                        {
                            // The variation is redrawn while it repeats the last set and
                            // variation, which can only happen when the set has more than one
                            // variation; the set itself is not redrawn.
                            variationIndex = UnityEngine.Random.Range(0, detailBrushSets[setIndex].variations.Length);
                        }
                        while(detailBrushSets[setIndex].variations.Length > 1 && (setIndex == lastDetailSetIndex && variationIndex == lastDetailVariationIndex));
                        
                        lastDetailSetIndex = setIndex;
                        lastDetailVariationIndex = variationIndex;

                        TileMetadata spawnObj = detailBrushSets[setIndex].variations[variationIndex];

                        //find a position that fits the distance requirement of the object
                        Vector3 candidate = Utilities.INVALID_POSITON;
                        // Up to three random starting points are tried, each nudged away from
                        // neighbours up to three times, before this iteration counts as a miss.
                        Vector3 newTarget = Utilities.INVALID_POSITON;
                        Vector3 targetNormal = Vector3.up;

                        //multiple tries for placement at edges of the brush area
                        for (int i = 0; i < 3 && newTarget.IsInvalid(); i++)
                        {
                            // The candidate is a random x/z offset within ±size/10 of the
                            // projector, e.g. size 20 gives ±2 units, and is then dropped onto the
                            // ground.
                            candidate = terrainBrushProjectorInstance.transform.position + new Vector3(UnityEngine.Random.Range(-detailBrushSize / 10f, detailBrushSize / 10f), 0, UnityEngine.Random.Range(-detailBrushSize / 10f, detailBrushSize / 10f));
                            RayCastGround(candidate, out candidate, out targetNormal);

                            for (int j = 0; j < 3 && newTarget.IsInvalid(); j++)
                            {
                                // insideExisting is gathered once per frame, so objects spawned
                                // earlier in this loop are not among the neighbours checked.
                                TileMetadata nearest = FindNearestExistingDetailObject(candidate, insideExisting);
                                // A candidate is too close when nearer than the larger of the two
                                // spacings times MAX_DETAIL_OVERLAP, so the more widely spaced
                                // object decides.
                                if (nearest != null && Vector3.Distance(candidate, nearest.transform.position) < Mathf.Max(nearest.placementSpacing * MAX_DETAIL_OVERLAP, spawnObj.placementSpacing * MAX_DETAIL_OVERLAP))
                                {
                                    // The offset from the neighbour is multiplied by the required
                                    // distance without being normalised, so a candidate 0.5 away
                                    // with a required distance of 2 ends up 1 away and is tested
                                    // again. The candidate is then re-grounded and clamped back
                                    // into the brush square.
                                    candidate = nearest.transform.position + (candidate - nearest.transform.position) * Mathf.Max(nearest.placementSpacing * MAX_DETAIL_OVERLAP, spawnObj.placementSpacing * MAX_DETAIL_OVERLAP);
                                    RayCastGround(candidate, out candidate, out targetNormal);
                                    candidate = GetClampedDetailBrushTargetPos(candidate);
                                }
                                else
                                {
                                    newTarget = candidate;
                                    break;
                                }
                            }                            
                        }

                        if (!newTarget.IsInvalid())
                        {
                            // The object's up axis is aligned with the ground normal, and a random
                            // yaw from 0 to 358 whole degrees is added.
                            GameObject newTile = Instantiate(spawnObj.gameObject, newTarget, ((Vector3.up == targetNormal ? Quaternion.identity : Quaternion.FromToRotation(Vector3.up, targetNormal))) * Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(0, 359), 0)));
                            tempDetailBrushObjectList.Add(newTile);
                            detailBrushCounter -= 1;
                            limiter = 0;
                        }
                    }
                }
                else if (Input.GetKey(KeyCode.Mouse1))
                {
                    //Simple removal

                    List<TileMetadata> foundObjects = GetExistingObjectsInDetailBrush();
                    // Removed objects are only deactivated and collected, so the whole stroke can
                    // be committed as one DeleteAction on release.
                    FilterDetailBrushObjectsBySelection(foundObjects);

                    detailBrushCounter += Time.deltaTime * detailBrushStrengthInt / 5 * detailBrushSize / 10;

                    while (detailBrushCounter > 1 && foundObjects.Count > 0)
                    {
                        TileMetadata detailObject = foundObjects[UnityEngine.Random.Range(0, foundObjects.Count)];
                        tempDetailBrushObjectList.Add(detailObject.gameObject);
                        detailObject.gameObject.SetActive(false);
                        detailBrushCounter -= 1;
                    }
                }
            }

            if(detailBrushActive)
            {
                
                if (Input.GetKeyUp(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse1))
                {
                    detailBrushActive = false;
                    if (Input.GetKeyUp(KeyCode.Mouse0))
                    {
                        // The list is copied because tempDetailBrushObjectList is cleared below,
                        // while the action keeps its own copy.
                        CreateAction action = new CreateAction(new List<GameObject>(tempDetailBrushObjectList));
                        UndoableActionPerformed(action);
                    }
                    else if (Input.GetKeyUp(KeyCode.Mouse1))
                    {
                        DeleteAction action = new DeleteAction(new List<GameObject>(tempDetailBrushObjectList), true);
                        UndoableActionPerformed(action);
                    }
                    OcclusionData occlusion = FindObjectOfType<OcclusionData>();
                    foreach (GameObject go in tempDetailBrushObjectList)
                    {
                        occlusion.Discover(go);
                    }
                    tempDetailBrushObjectList.Clear();

                    return true;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does a linear scan by squared distance and returns null for an empty list, which the caller
    /// treats as having no neighbour.
    /// </summary>
    TileMetadata FindNearestExistingDetailObject(Vector3 pos, List<TileMetadata> existingObjectsInBrush)
    {
        TileMetadata nearest = null;
        float distSqrd = float.MaxValue;
        for (int j = 0; j < existingObjectsInBrush.Count; j++)
        {
            float distSqrdTmp = (existingObjectsInBrush[j].transform.position - pos).sqrMagnitude;
            if (distSqrdTmp < distSqrd)
            {
                distSqrd = distSqrdTmp;
                nearest = existingObjectsInBrush[j];
            }
        }
        return nearest;
    }

    /// <summary>
    /// Probes a grid of whole-unit offsets across the brush square. halfBrushsize is truncated, so
    /// size 25 gives offsets -2 to 2 and 25 probes, and any size under 10 gives a single probe at
    /// the centre. An object that touches several probe boxes, or has several colliders, is added
    /// more than once.
    /// </summary>
    List<TileMetadata> GetExistingObjectsInDetailBrush()
    {
        List<TileMetadata> foundObjects = new List<TileMetadata>(100);
        float halfBrushsize = detailBrushSize / 10f;
        for (int x = -(int)halfBrushsize; x <= (int)halfBrushsize; x++)
        {
            for (int z = -(int)halfBrushsize; z <= (int)halfBrushsize; z++)
            {
                Vector3 posCheck = new Vector3(terrainBrushProjectorInstance.transform.position.x + x, terrainBrushProjectorInstance.transform.position.y, terrainBrushProjectorInstance.transform.position.z + z);
                Vector3 surfaceHit;
                GameObject obj;

                Ray r = new Ray(posCheck + (Vector3.up * 100), Vector3.down);
                RayCast(r, false, out posCheck, out surfaceHit, out obj, false);
                if (!posCheck.IsInvalid())
                {
                    // Only non-trigger colliders on the Object and the two environment layers
                    // count. Results go into the shared Utilities buffer and are read before the
                    // next probe reuses it.
                    int nearObjects = Physics.OverlapBoxNonAlloc(posCheck, new Vector3(.5f, .5f, .5f), Utilities.overlapColliderBuffer, Quaternion.identity, (1 << LayerMask.NameToLayer("Object") | 1 << LayerMask.NameToLayer("EnvironmentOpaque") | 1 << LayerMask.NameToLayer("EnvironmentTransparent")), QueryTriggerInteraction.Ignore);
                    for (int i = 0; i < nearObjects; i++)
                    {
                        // Colliders are mapped to their root object so the whole placed object's
                        // TileMetadata is read.
                        GameObject root = OcclusionData.GetRoot(Utilities.overlapColliderBuffer[i].gameObject);
                        TileMetadata o = root.GetCachedComponent<TileMetadata>();
                        if (o != null && o.tileType == TileType.Tile_Other)
                        {
                            foundObjects.Add(o);
                        }
                    }
                }
            }
        }
        return foundObjects;
    }

    /// <summary>
    /// Removes, in place, every object whose tile set is unknown or whose set index is not in
    /// selectedDetailBrushes. i is stepped back after each removal so the element shifted into that
    /// slot is still checked.
    /// </summary>
    void FilterDetailBrushObjectsBySelection(List<TileMetadata> foundObjects)
    {
        for (int i = 0; i < foundObjects.Count; i++)
        {
            BPTileData tileSet = FindTileSetOfDetailObject(foundObjects[i]);
            if (tileSet == null || !selectedDetailBrushes.Contains(Array.IndexOf(detailBrushSets, tileSet)))
            {
                foundObjects.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Clamps x and z into the square of half width size/10 around the projector and leaves y from
    /// the ground raycast unchanged.
    /// </summary>
    Vector3 GetClampedDetailBrushTargetPos(Vector3 pos)
    {
        pos.x = Mathf.Clamp(pos.x, terrainBrushProjectorInstance.transform.position.x - detailBrushSize / 10f, terrainBrushProjectorInstance.transform.position.x + detailBrushSize / 10f);
        pos.z = Mathf.Clamp(pos.z, terrainBrushProjectorInstance.transform.position.z - detailBrushSize / 10f, terrainBrushProjectorInstance.transform.position.z + detailBrushSize / 10f);
        return pos;
    }

    #endregion

}
