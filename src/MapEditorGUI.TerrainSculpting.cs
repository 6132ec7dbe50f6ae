/*
 * Runs the map editor's terrain tools: sampling a splat texture, painting and smoothing splat
 * weights, raising, lowering, smoothing and painting heights, flattening the whole terrain, and
 * mouse raycasts against the editable scene. HandleTerrainEditing is the per-frame entry point. It
 * moves the brush projector under the cursor and starts a stroke on mouse down. While a button is
 * held it applies the brush at a fixed tick rate and, on release, commits the stroke as one
 * undoable action. Splat strokes read from and write back to cachedSplatMap, a copy of the
 * alphamaps that must stay in step with the terrain data. Every tick records a before and after
 * patch into the pending undo action.
 */
using UnityEngine;
using System.Linq;
using System;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Returns true while a stroke is in progress or ending on this frame, so the caller can treat
    /// the mouse input as consumed; it returns false when the cursor is over the GUI, terrain
    /// editing is not the current content, or no stroke is active.
    /// </summary>
    private bool HandleTerrainEditing()
    {
        if (!isMouseOverGUI && currentContent == EditorContent.terrain)
        {
            // The sample tool picks up the dominant texture under a left click and then switches
            // straight to painting with it.
            if (selectedTerrainTool == TerrainTool.SampleTexture)
            {
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit info;
                    // The raycast is limited to 1000 units and the terrain layer, and trigger
                    // colliders are ignored.
                    if (Physics.Raycast(ray, out info, 1000f, terrainLayerMask, QueryTriggerInteraction.Ignore))
                    {
                        int ax, ay;
                        TerrainSurface.GetInstance().GetTerrainSplatMapCoords(info.point, out ax, out ay);

                        // A 1x1 read returns a [1,1,layers] array, so Length equals the layer
                        // count and k walks every splat layer of that one cell.
                        float[,,] sampleData = Terrain.activeTerrain.terrainData.GetAlphamaps(ax, ay, 1, 1);
                        // The comparison is strict, so a tie keeps the lower layer index, and a
                        // cell whose weights are all zero leaves indexOfMax at -1 and changes
                        // nothing.
                        float max = 0;
                        int indexOfMax = -1;
                        for (int k = 0; k < sampleData.Length; k++)
                        {
                            if (sampleData[0, 0, k] > max)
                            {
                                indexOfMax = k;
                                max = sampleData[0, 0, k];
                            }
                            // Logs each layer with a nonzero weight as a whole percent, for
                            // example 0.456 logs as 45%, but only when running inside the editor.
                            if (Application.isEditor)
                            {
                                if (sampleData[0, 0, k] > 0)
                                    Debug.Log("SampleTexture " + Terrain.activeTerrain.terrainData.splatPrototypes[k].texture.name + ": " + (int)(sampleData[0, 0, k] * 100f) + "%");
                            }
                        }

                        if (indexOfMax != -1)
                        {
                            selectedTerrainTextureIndex = indexOfMax;
                            // Switching to PaintTexture also re-enables the projector, because
                            // painting needs the brush preview that sampling does not use.
                            selectedTerrainTool = TerrainTool.PaintTexture;

                            terrainBrushProjectorInstance.gameObject.SetActive(true);                            
                        }
                    }
                }
            }
            else
            {
                // Paint and smooth texture work on the alphamap grid, and every other tool works
                // on the heightmap grid, so this flag picks the coordinate system, data size and
                // brush processing used below.
                bool isSplatMode = selectedTerrainTool == TerrainTool.PaintTexture || selectedTerrainTool == TerrainTool.SmoothTexture;
                // Pressing Alt or Ctrl enters a drag adjustment. The current size and rotation are
                // copied into float accumulators, the cursor position is remembered, and the
                // cursor is hidden and locked so the mouse delta drives the value instead of the
                // pointer.
                if (Input.GetKeyDown(KeyCode.AltGr) || Input.GetKeyDown(KeyCode.LeftAlt) ||
                   Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
                {
                    // The float accumulators let small mouse movements add up across frames;
                    // rounding the stored int each frame on its own would discard them.
                    tmpBrushSize = terrainBrushSize[(int)selectedTerrainTool];
                    tmpBrushRot = terrainBrushRotation[(int)selectedTerrainTool];

                    startMousePos = GUIManager.GetCursorPos();
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }
                // On release the cursor comes back where the drag began. It is left unlocked in
                // the editor and confined to the window in a built player.
                if (Input.GetKeyUp(KeyCode.AltGr) || Input.GetKeyUp(KeyCode.LeftAlt) ||
                    Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
                {
                    Cursor.visible = true;
                    Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
                    GUIManager.SetCursorPos(startMousePos);
                }
                // Alt takes precedence over Ctrl when both are held: horizontal motion changes
                // size and vertical motion changes strength.
                if (Input.GetKey(KeyCode.AltGr) || Input.GetKey(KeyCode.LeftAlt))
                {
                    //size & strength adjusment                    
                    float mX = Input.GetAxis("Mouse X");
                    float mY = Input.GetAxis("Mouse Y");


                    // FilterInput may change both deltas by reference before they are used.
                    FilterInput(ref mX, ref mY);

                    // Size grows by two cells per second for each unit of Mouse X axis, measured
                    // in unscaled time so a paused or slowed game does not freeze the adjustment.
                    tmpBrushSize += mX*Time.unscaledDeltaTime*2f; ;
                    terrainBrushSize[(int)selectedTerrainTool] = Mathf.RoundToInt(tmpBrushSize);
                    // Size is kept between 1 cell and the sum of the map's X and Z sizes.
                    terrainBrushSize[(int)selectedTerrainTool] = Mathf.Clamp(terrainBrushSize[(int)selectedTerrainTool], 1, (editedMap.SizeX + editedMap.SizeZ));                    

                    // Strength moves much more slowly than size, by 1/20 per second per axis unit,
                    // and is clamped to 0.01..1. The integer copy is a percentage, so 0.37 becomes
                    // 37.
                    terrainBrushStrength[(int)selectedTerrainTool] += mY * Time.unscaledDeltaTime / 20f;
                    terrainBrushStrength[(int)selectedTerrainTool] = Mathf.Clamp(terrainBrushStrength[(int)selectedTerrainTool], 1 / 100f, 1f);
                    terrainBrushStrengthInt[(int)selectedTerrainTool] = Mathf.RoundToInt(terrainBrushStrength[(int)selectedTerrainTool] * 100);

                    // The projector texture is rebuilt only when the mouse actually moved, because
                    // rotating and scaling the brush texture is costly.
                    if (mX != 0 || mY != 0)
                    {
                        UpdateBrushTexture();
                    }

                }
                else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    //brush rotation
                    float mRot = Input.GetAxis("Mouse X");                    

                    // Rotation changes by ten degrees per second per axis unit and is rounded to
                    // whole degrees.
                    tmpBrushRot += mRot * Time.unscaledDeltaTime * 10;
                    terrainBrushRotation[(int)selectedTerrainTool] = Mathf.RoundToInt(tmpBrushRot);
                    // Wraps the rounded angle into 0..359: for example an accumulated -30 gives
                    // 330, and 370 gives 10 after the modulo. The float accumulator itself is not
                    // wrapped.
                    if (terrainBrushRotation[(int)selectedTerrainTool] < 0) terrainBrushRotation[(int)selectedTerrainTool] = 360 - Mathf.Abs(terrainBrushRotation[(int)selectedTerrainTool]);
                    terrainBrushRotation[(int)selectedTerrainTool] = terrainBrushRotation[(int)selectedTerrainTool] % 360;

                    if (mRot != 0)
                    {
                        UpdateBrushTexture();                        
                    }

                }
                else
                {
                    //Update projector to mouse position
                    if(terrainBrushProjectorInstance != null)
                    {
                        // The projector raycast is skipped during a stroke while the mouse stays
                        // still, so the brush keeps its snapped cell while the button is held.
                        if(!terrainBrushActive || !Input.mousePosition.Equals(lastMousePosition))
                        {
                            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                            RaycastHit info;
                            if (Physics.Raycast(ray, out info, 1000f, terrainLayerMask, QueryTriggerInteraction.Ignore))
                            {                                
                                float terrX = Terrain.activeTerrain.terrainData.size.x;
                                float unitsPerCell;
                                int splatCoordX, splatCoordY;

                                // The hit point is snapped to a grid cell so the preview lines up
                                // with the cells the brush will change.
                                if (isSplatMode)
                                {
                                    TerrainSurface.GetInstance().GetTerrainSplatMapCoords(info.point, out splatCoordX, out splatCoordY);                                    
                                    // The alphamap has alphamapResolution cells across the terrain
                                    // width. For a 512-unit terrain with a 512 alphamap, each cell
                                    // is 1 unit.
                                    unitsPerCell = terrX / Terrain.activeTerrain.terrainData.alphamapResolution;
                                }
                                else
                                {
                                    TerrainSurface.GetInstance().GetTerrainHeightMapCoords(info.point, out splatCoordX, out splatCoordY);                                    
                                    // A heightmap of resolution n has n samples but n-1 gaps
                                    // across the terrain, so a 513 heightmap on a 512-unit terrain
                                    // gives 1 unit per sample.
                                    unitsPerCell = terrX /( Terrain.activeTerrain.terrainData.heightmapResolution -1);
                                }
                                
                                // The snapped X and Z come from the grid cell, and the height is
                                // taken from the actual hit so the projector sits on the surface.
                                Vector3 projectorPos = Terrain.activeTerrain.transform.position + new Vector3(splatCoordX * unitsPerCell, 0, splatCoordY * unitsPerCell);
                                projectorPos.y = info.point.y;

                                //If in splat mode we can adjust the point to make him point inthe center of the cell
                                if (isSplatMode)
                                {
                                    // Splat weights cover a cell, so the projector is moved half a
                                    // cell to the cell's centre; height samples are points, so
                                    // they stay on the grid corner.
                                    projectorPos += new Vector3(0.5f * unitsPerCell, 0, 0.5f * unitsPerCell);
                                }

                                terrainBrushProjectorInstance.transform.position = projectorPos;                                
                            }
                        }                        
                    }
                }

                // Stored every frame so the next frame can tell whether the mouse moved.
                lastMousePosition = Input.mousePosition;

                // Either button starts a stroke, and a new undo action is created for it. The left
                // button raises and the right button lowers in RaiseLower; splat tools treat both
                // buttons the same.
                if (Input.GetMouseButtonDown(0)|| Input.GetMouseButtonDown(1))
                {
                    terrainBrushActive = true;
                    if (isSplatMode)
                    {
                        // CopySplatBuffer runs once per stroke, before the first tick. The
                        // PaintTexture target below is computed from preStrokeSplatMap.
                        pendingTerrUndoAction = new EditSplatMapAction();
                        CopySplatBuffer();
                    }
                    else
                    {
                        pendingTerrUndoAction = new EditHeightMapAction();
                    }
                }

                //TERRAIN EDIT
                if (terrainBrushActive)
                {
                    // A tick runs on the TERRAINTOOLUPDATESPERSECOND timer, and also on the frame
                    // the button went down so a single click always paints once.
                    if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                    {
                        //Viable alternative to Time.deltaTime
                        if (Utilities.EveryXSeconds("TerrainUpdate", 1f / TERRAINTOOLUPDATESPERSECOND) ||
                            Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                        {
                            // With more than one brush selected, each tick uses a random one of
                            // them. Random.Range with ints excludes the upper bound, so every
                            // listed brush can be picked.
                            if (selectedTerrainBrushes[(int)selectedTerrainTool].Count > 1)
                            {
                                // When random rotation is also on, the projector refresh is left
                                // to the rotation branch so it happens only once per tick.
                                selectedTerrainBrushIndex[(int)selectedTerrainTool] = selectedTerrainBrushes[(int)selectedTerrainTool][UnityEngine.Random.Range(0, selectedTerrainBrushes[(int)selectedTerrainTool].Count)];
                                if (!randomBrushRotation)
                                {
                                    UpdateBrushTexture();
                                }
                            }
                            if (randomBrushRotation)
                            {
                                // The integer Random.Range excludes its maximum, so the angle is
                                // 0..358.
                                terrainBrushRotation[(int)selectedTerrainTool] = UnityEngine.Random.Range(0, 359);
                                UpdateBrushTexture();
                            }

                            // The brush is applied at the projector's position, not at the raw
                            // mouse hit, so strokes follow the same snapped cell the preview
                            // shows.
                            TerrainData data = Terrain.activeTerrain.terrainData;
                            int usedBrushSizeX = terrainBrushSize[(int)selectedTerrainTool];
                            int usedBrushSizeY = terrainBrushSize[(int)selectedTerrainTool];

                            int splatOrHeightCoordX;
                            int splatOrHeightCoordY;

                            // brushOff records how many brush cells were cut off at the low edge,
                            // so the brush map still samples the matching part of the brush
                            // texture.
                            int brushOffX = 0;
                            int brushOffY = 0;

                            int dataWidth, dataHeight;

                            if (isSplatMode)
                            {
                                TerrainSurface.GetInstance().GetTerrainSplatMapCoords(terrainBrushProjectorInstance.transform.position, out splatOrHeightCoordX, out splatOrHeightCoordY);
                                dataWidth = data.alphamapWidth;
                                dataHeight = data.alphamapHeight;
                            }
                            else
                            {
                                TerrainSurface.GetInstance().GetTerrainHeightMapCoords(terrainBrushProjectorInstance.transform.position, out splatOrHeightCoordX, out splatOrHeightCoordY);
                                dataWidth = data.heightmapWidth;
                                dataHeight = data.heightmapHeight;
                            }

                            // Converts the brush centre to its lower corner. For example, size 7
                            // at cell 100 covers 97..103.
                            splatOrHeightCoordX -= terrainBrushSize[(int)selectedTerrainTool] / 2;
                            splatOrHeightCoordY -= terrainBrushSize[(int)selectedTerrainTool] / 2;

                            // A brush hanging past the low edge is shifted in, and its size
                            // shrinks by the overhang. For example, size 10 centred at x=3 starts
                            // at -2, so offset 2, start 0 and size 8.
                            if (splatOrHeightCoordX < 0)
                            {
                                brushOffX = Math.Abs(splatOrHeightCoordX);
                                usedBrushSizeX -= brushOffX;
                                splatOrHeightCoordX = 0;
                            }
                            if (splatOrHeightCoordY < 0)
                            {
                                brushOffY = Math.Abs(splatOrHeightCoordY);
                                usedBrushSizeY -= brushOffY;
                                splatOrHeightCoordY = 0;
                            }

                            //clip when missing data to the right
                            if (splatOrHeightCoordX + usedBrushSizeX > dataWidth)
                            {
                                //clip size
                                int clip = (splatOrHeightCoordX + usedBrushSizeX - dataWidth);
                                // Clips so that the coordinate plus the size ends at dataWidth;
                                // for example x=510, size=6, width=513 gives clip 3 and size 3.
                                usedBrushSizeX -= clip;
                            }
                            // Same clip for the far Y edge, so the region read and written never
                            // runs past dataHeight.
                            if (splatOrHeightCoordY + usedBrushSizeY > dataHeight)
                            {
                                int clip = (splatOrHeightCoordY + usedBrushSizeY - dataHeight);
                                usedBrushSizeY -= clip;
                            }

                            // Unity terrain arrays are indexed [y, x], so rows come first here and
                            // the Y offset is passed as the first offset. Height tools other than
                            // PaintHeight use bilinear scaling of the brush; PaintHeight uses the
                            // other mode.
                            float[,] brushMap = new float[usedBrushSizeY, usedBrushSizeX];
                            CalculateBrushMap(ref brushMap, brushOffY, brushOffX,  selectedTerrainTool != TerrainTool.PaintHeight);

                            if (isSplatMode)
                            {
                                // The splat buffer is reused across ticks and reallocated only
                                // when the clipped brush size changes; its layer count follows
                                // cachedSplatMap.
                                if(tmpSplatMap == null || tmpSplatMap.GetLength(0) != usedBrushSizeY || tmpSplatMap.GetLength(1) != usedBrushSizeX)
                                {
                                    tmpSplatMap = new float[usedBrushSizeY, usedBrushSizeX, cachedSplatMap.GetLength(2)];
                                }

                                // Reads from the cache rather than the terrain, so each tick
                                // builds on the results of earlier ticks in the same stroke.
                                GetCachedAlphaMaps(ref tmpSplatMap, splatOrHeightCoordX, splatOrHeightCoordY);

                                //Store result for history
                                ((EditSplatMapAction)pendingTerrUndoAction).undoMaps.Add(new SplatMapHistory(
                                    new Vector2(splatOrHeightCoordX, splatOrHeightCoordY),
                                    (float[,,])tmpSplatMap.Clone()));

                                // The undo patch is cloned before processing and the redo patch
                                // after, so each tick adds a matching before and after pair at the
                                // same position.
                                ProcessTerrainSplatBrush(ref tmpSplatMap, ref brushMap, splatOrHeightCoordX, splatOrHeightCoordY);
                                data.SetAlphamaps(splatOrHeightCoordX, splatOrHeightCoordY, tmpSplatMap);
                                // Called by reflection on the terrain data with false after each
                                // alphamap write.
                                setBasemapDirtyMethod.Invoke(data, new object[] { false });

                                //Store result for redo
                                ((EditSplatMapAction)pendingTerrUndoAction).redoMaps.Add(new SplatMapHistory(
                                    new Vector2(splatOrHeightCoordX, splatOrHeightCoordY),
                                    (float[,,])tmpSplatMap.Clone()));

                                // Writing the same patch back to the cache keeps cachedSplatMap
                                // identical to what SetAlphamaps just wrote; skipping it would
                                // make the next tick start from stale weights.
                                ApplyUpdateToCachedAlphaMaps(tmpSplatMap, splatOrHeightCoordX, splatOrHeightCoordY);
                            }
                            else
                            {
                                // Heights are read straight from the terrain data each tick,
                                // unlike splats, and come back as normalized 0..1 values in [y, x]
                                // order.
                                float[,] tmpHeightMap = data.GetHeights(splatOrHeightCoordX, splatOrHeightCoordY, usedBrushSizeX, usedBrushSizeY);

                                //Store result for history
                                ((EditHeightMapAction)pendingTerrUndoAction).undoMaps.Add(new HeightMapHistory(new Vector2(splatOrHeightCoordX, splatOrHeightCoordY), (float[,])tmpHeightMap.Clone()));

                                ProcessTerrainHeightBrush(ref tmpHeightMap, ref brushMap);
                                // The delayed variant postpones LOD rebuilding until
                                // ApplyDelayedHeightmapModification runs at the end of the stroke.
                                data.SetHeightsDelayLOD(splatOrHeightCoordX, splatOrHeightCoordY, tmpHeightMap);

                                //Store result for redo
                                ((EditHeightMapAction)pendingTerrUndoAction).redoMaps.Add(new HeightMapHistory(new Vector2(splatOrHeightCoordX, splatOrHeightCoordY), (float[,])tmpHeightMap.Clone()));
                            }
                            // Flush pushes this tick's changes to rendering.
                            Terrain.activeTerrain.Flush();
                        }
                    }
                }

                if (terrainBrushActive)
                {
                    // Releasing either button ends the stroke. Heightmap LOD is rebuilt once, and
                    // all the per-tick patches are submitted as a single undoable action.
                    if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                    {
                        terrainBrushActive = false;
                        Terrain.activeTerrain.ApplyDelayedHeightmapModification();

                        UndoableActionPerformed(pendingTerrUndoAction);
                        pendingTerrUndoAction = null;
                        return true;
                    }
                    // While the stroke continues, the frame is still reported as handled.
                    return true;
                }            
            }
                    
        }
        // Reached when the cursor is over the GUI, another content tab is active, the sample tool
        // is selected, or no stroke is active.
        return false;
    }

    /// <summary>
    /// Fills brushMap with the brush's red channel after rotating and scaling the selected brush
    /// texture to the full brush size; the two offsets choose where the clipped map starts inside
    /// that full-size texture.
    /// </summary>
    private void CalculateBrushMap(ref float[,] brushMap, int brushOffSetX, int brushOffSetY, bool bilinear)
    {
        // A map with a single row, as produced by brush size 1, gets full weight at [0,0] without
        // any texture work.
        if (brushMap.GetLength(0) == 1)
        {
            brushMap[0, 0] = 1;
            return;
        }

        Texture2D tmp = Utilities.RotateTexture(terrainBrushes[selectedTerrainBrushIndex[(int)selectedTerrainTool]], terrainBrushRotation[(int)selectedTerrainTool]);
        Texture2D brushData = Utilities.ScaleTexture(tmp, terrainBrushSize[(int)selectedTerrainTool], terrainBrushSize[(int)selectedTerrainTool], bilinear);

        for (int x = 0; x < brushMap.GetLength(0); x++)
        {
            for (int y = 0; y < brushMap.GetLength(1); y++)
            {
                // The first index of the map is the row, so it is paired with the first offset;
                // only the red channel is used as the weight.
                brushMap[x, y] = brushData.GetPixel(brushOffSetX + x, brushOffSetY + y).r;
            }
        }
    }

    /// <summary>
    /// Changes the heights in place according to the selected height tool, weighting each sample by
    /// the matching brushMap entry; both arrays have the same clipped [y, x] size.
    /// </summary>
    private void ProcessTerrainHeightBrush(ref float[,] tmpHeightMap, ref float[,] brushMap)
    {
        switch (selectedTerrainTool)
        {
            // Brush weights of 0.1 or less are treated as outside the brush, so the faint rim of a
            // soft brush does not move heights.
            case TerrainTool.RaiseLower:
                for (int x = 0; x < tmpHeightMap.GetLength(0); x++)
                    for (int y = 0; y < tmpHeightMap.GetLength(1); y++)
                    {
                        if (brushMap[x, y] > 0.1f)
                        {
                            // The left button raises and any other held button lowers. The step is
                            // scaled by 1/TERRAINTOOLUPDATESPERSECOND, so a second of ticks adds
                            // strength/2 times the brush weight; for example strength 0.5 at full
                            // weight gives 0.25 of the terrain height per second.
                            if (Input.GetKey(KeyCode.Mouse0))
                            {
                                tmpHeightMap[x, y] += terrainBrushStrength[(int)selectedTerrainTool] / 2 * (1f / TERRAINTOOLUPDATESPERSECOND) * brushMap[x, y];
                            }
                            else
                            {
                                tmpHeightMap[x, y] -= terrainBrushStrength[(int)selectedTerrainTool] / 2 * (1f / TERRAINTOOLUPDATESPERSECOND) * brushMap[x, y];
                            }
                        }
                    }
                break;
                
            case TerrainTool.SmoothHeight:
                // Results go into a separate buffer so every sample averages the original
                // neighbours and not ones already smoothed this tick.
                float[,] resultHmap = new float[tmpHeightMap.GetLength(0), tmpHeightMap.GetLength(1)];

                for (int x = 0; x < tmpHeightMap.GetLength(0); x++)
                
                    for (int y = 0; y < tmpHeightMap.GetLength(1); y++)
                   
                    {                        

                        // Diagonal neighbours count 0.75 and orthogonal ones and the centre count
                        // 1, so the weights total 4*0.75+4+1 = 8. Dividing by 8 therefore gives a
                        // true weighted mean.
                        float sideWeight = 0.75f;

                        // Neighbours outside the clipped patch fall back to the centre value,
                        // which biases edge samples towards themselves instead of reading out of
                        // range.
                        float overL = (x > 0 && y > 0) ? tmpHeightMap[x - 1, y - 1] : tmpHeightMap[x, y];

                        float left = (y > 0) ? tmpHeightMap[x, y - 1] : tmpHeightMap[x, y];
                        float botLeft = (x < (tmpHeightMap.GetLength(0) - 1) && y > 0) ? tmpHeightMap[x + 1, y - 1] : tmpHeightMap[x, y];
                        float down = (x < (tmpHeightMap.GetLength(0) - 1)) ? tmpHeightMap[x + 1, y] : tmpHeightMap[x, y];
                        float botRight = (x < (tmpHeightMap.GetLength(0) - 1) && y < (tmpHeightMap.GetLength(1) - 1)) ? tmpHeightMap[x + 1, y + 1] : tmpHeightMap[x, y];
                        float right = (y < (tmpHeightMap.GetLength(1) - 1)) ? tmpHeightMap[x, y + 1] : tmpHeightMap[x, y];
                        float upRight = (x > 0 && y < (tmpHeightMap.GetLength(1) - 1)) ? tmpHeightMap[x - 1, y + 1] : tmpHeightMap[x, y];
                        float up = (x > 0) ? tmpHeightMap[x - 1, y] : tmpHeightMap[x, y];

                        float sum = overL * sideWeight + left + botLeft * sideWeight + down + botRight * sideWeight + right + upRight * sideWeight + up + tmpHeightMap[x, y];
                        float avg = sum / 8;

                        // The blend factor is brush weight times strength times six per tick,
                        // scaled by the tick length. For example, strength 1 and weight 1 at 30
                        // ticks per second moves 20% toward the mean each tick.
                        resultHmap[x, y] = Mathf.Lerp(tmpHeightMap[x, y], avg, brushMap[x, y] * terrainBrushStrength[(int)selectedTerrainTool] * (1f / TERRAINTOOLUPDATESPERSECOND) * 6);
                    }

                for (int x = 0; x < tmpHeightMap.GetLength(0); x++)
                {
                    for (int y = 0; y < tmpHeightMap.GetLength(1); y++)
                    {
                        tmpHeightMap[x, y] = resultHmap[x, y];
                    }
                }
                break;

            case TerrainTool.PaintHeight:
                // Converts the world-space target height into the terrain's 0..1 range. For
                // example, brushHeight 30 on a terrain at y 0 with height 600 gives 0.05.
                float height = (brushHeight - Terrain.activeTerrain.transform.position.y) / Terrain.activeTerrain.terrainData.size.y;
                for (int x = 0; x < tmpHeightMap.GetLength(0); x++)
                    for (int y = 0; y < tmpHeightMap.GetLength(1); y++)
                    {
                        // Unlike the other tools this blend is not scaled by tick length, so at
                        // strength 1 and full weight a sample jumps straight to the target.
                        if (brushMap[x, y] > 0.1f)
                        {
                            tmpHeightMap[x, y] = Mathf.Lerp(tmpHeightMap[x, y], height, brushMap[x, y] * terrainBrushStrength[(int)selectedTerrainTool]);
                        }
                    }
                break;
        }
    }

    

    /// <summary>
    /// Changes the splat patch in place for PaintTexture or SmoothTexture. The terrain offsets map
    /// patch cells back to preStrokeSplatMap, which covers the whole alphamap in [y, x] order.
    /// </summary>
    private void ProcessTerrainSplatBrush(ref float[,,] tmpSplatMap, ref float[,] brushMap, int terrainOffSetX, int terrainOffSetY)
    {
        
        switch (selectedTerrainTool)
        {
            // Weights of 0.01 or less are left alone, which keeps a soft brush's near-zero edge
            // from renormalizing cells it barely touches.
            case TerrainTool.PaintTexture:
                for (int x = 0; x < tmpSplatMap.GetLength(0); x++)
                {
                    for (int y = 0; y < tmpSplatMap.GetLength(1); y++)
                    {
                        if (brushMap[x, y] > 0.01f)
                        {
                            // The target is the pre-stroke weight plus strength times brush
                            // weight, capped at 1, and the weight never goes down, so a drag over
                            // the same spot stops once it reaches that target.
                            float theTarget = Mathf.Min(1f, Mathf.Max(tmpSplatMap[x, y, selectedTerrainTextureIndex], 
                                terrainBrushStrength[(int)selectedTerrainTool] * brushMap[x, y] + preStrokeSplatMap[terrainOffSetY +  x, terrainOffSetX + y, selectedTerrainTextureIndex]));
                            tmpSplatMap[x, y, selectedTerrainTextureIndex] = theTarget;

                            // After raising the chosen layer, the remaining layers are rescaled so
                            // the cell's weights again sum to 1.
                            Normalize(x, y, selectedTerrainTextureIndex, tmpSplatMap);
                        }

                    }
                }
                break;
            // Smoothing blends each cell's whole layer mix toward an average of ten samples from
            // around it.
            case TerrainTool.SmoothTexture:
                // Written to a separate buffer so every cell averages the original neighbours and
                // not ones already changed this tick.
                float[,,] resultMap = new float[tmpSplatMap.GetLength(0), tmpSplatMap.GetLength(1), tmpSplatMap.GetLength(2)];
                for (int x = 0; x < tmpSplatMap.GetLength(0); x++)
                {
                    for (int y = 0; y < tmpSplatMap.GetLength(1); y++)
                    {
                        // avgTmp is a shared scratch array reset for each cell; its length sets
                        // how many layers are averaged.
                        for (int k = 0; k < avgTmp.Length; k++) avgTmp[k] = 0;

                        // Ten samples are taken: the cell itself twice and neighbours clamped at
                        // the patch edge, with some neighbour positions taken more than once,
                        // which weights the mix toward those positions.
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x > 0) ? x - 1 : x, (y > 0) ? y - 1 : y);
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x > 0) ? x - 1 : x, y);
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x > 0) ? x - 1 : x, (y < tmpSplatMap.GetLength(1) - 1) ? y + 1 : y);

                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x < (tmpSplatMap.GetLength(0) - 1)) ? x + 1 : x, y);
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x < (tmpSplatMap.GetLength(0) - 1)) ? x + 1 : x, (y < tmpSplatMap.GetLength(1) - 1) ? y + 1 : y);

                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, x, (y < tmpSplatMap.GetLength(1) - 1) ? y + 1 : y);

                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x > 0) ? x - 1 : x, (y < tmpSplatMap.GetLength(1) - 1) ? y + 1 : y);
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, (x > 0) ? x - 1 : x, y);

                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, x, y);
                        AccumlateSplatMixValues(ref tmpSplatMap, ref avgTmp, x, y);

                        // Dividing by ten gives the mean, and dividing by its sum then rescales
                        // the layer weights to add up to 1.
                        float sum = 0;
                        for (int k = 0; k < avgTmp.Length; k++)
                        {
                            avgTmp[k] = avgTmp[k] / 10;
                            sum += avgTmp[k];
                        }

                        for (int k = 0; k < avgTmp.Length; k++)
                        {
                            avgTmp[k] = avgTmp[k] / sum;
                        }

                        for (int i = 0; i < avgTmp.Length; i++)
                        {
                            // The blend factor is brush weight times strength times nine per tick,
                            // scaled by the tick length, so the per-second effect does not depend
                            // on the tick rate.
                            resultMap[x, y, i] = Mathf.Lerp(tmpSplatMap[x, y, i], avgTmp[i], brushMap[x, y] * terrainBrushStrength[(int)selectedTerrainTool] * (1f / TERRAINTOOLUPDATESPERSECOND) * 9);
                        }
                    }
                }

                for (int x = 0; x < tmpSplatMap.GetLength(0); x++)
                {
                    for (int y = 0; y < tmpSplatMap.GetLength(1); y++)
                    {
                        for (int k = 0; k < tmpSplatMap.GetLength(2); k++)
                        {
                            tmpSplatMap[x, y, k] = resultMap[x, y, k];
                        }
                    }
                }
                break;
           
        }
    }

    /// <summary>
    /// Adds every layer weight of one patch cell into the running totals; tmp's length sets how
    /// many layers are read.
    /// </summary>
    private void AccumlateSplatMixValues(ref float[,,] tmpSplatMap, ref float[] tmp, int splatX, int splatY)
    {
        for (int k = 0; k < tmp.Length; k++)
        {
            tmp[k] += tmpSplatMap[splatX, splatY, k];
        }
    }

    /// <summary>
    /// Keeps the weight at splatIndex fixed and rescales every other layer of the cell so that all
    /// the weights sum to 1.
    /// </summary>
    public static void Normalize(int x, int y, int splatIndex, float[,,] alphamap)
    {
        //The sum of all alphas needs to be 1.
        float target = alphamap[x, y, splatIndex];
        float sum = 0;
        int texture_count = alphamap.GetLength(2);

        for (int i = 0; i < texture_count; ++i)
            if (i != splatIndex)
                sum += alphamap[x, y, i];

        // Other layers whose total is 0.01 or less count as empty.
        if (sum > 0.01)
        {
            // Each other layer is scaled by (1-target)/sum. For example, target 0.6 with others
            // 0.2 and 0.6 gives factor 0.5, leaving 0.1 and 0.3.
            float invSum = (1 - target) / sum;

            for (int i = 0; i < texture_count; ++i)
                if (i != splatIndex)
                    alphamap[x, y, i] *= invSum;

        }
        else
        {
            //If we ended up with 0 in all(which happens when there are only two splats weighted 0 and now 1 gets increased) other textures we simply set the rest to 1.
            for (int i = 0; i < texture_count; ++i)
                alphamap[x, y, i] = i != splatIndex ? 0 : 1;
        }
    }

    /// <summary>
    /// Sets every heightmap sample to one world height and records the whole map as a single undo
    /// step.
    /// </summary>
    private void FlattenTerrain(float targetHeight)
    {
        IUndoableAction undoAction = new EditHeightMapAction();
        TerrainData data = Terrain.activeTerrain.terrainData;
        // The full map is cloned before the change for undo and after it for redo, both anchored
        // at (0,0).
        float[,] tmpHeightMap = data.GetHeights(0, 0, data.heightmapWidth, data.heightmapHeight);
        ((EditHeightMapAction)undoAction).undoMaps.Add(new HeightMapHistory(new Vector2(0, 0), (float[,])tmpHeightMap.Clone()));
        // Converts the world height into the terrain's 0..1 range. For example, 50 on a terrain at
        // y -50 with height 200 gives 0.5.
        float height = (targetHeight - Terrain.activeTerrain.transform.position.y) / Terrain.activeTerrain.terrainData.size.y;
        for (int x = 0; x < tmpHeightMap.GetLength(0); x++)
            for (int y = 0; y < tmpHeightMap.GetLength(1); y++)
            {
                tmpHeightMap[x, y] = height;
            }

        // Unlike brush strokes this uses SetHeights, not the delayed variant, so no later
        // delayed-modification call is needed.
        data.SetHeights(0, 0, tmpHeightMap);
        Terrain.activeTerrain.Flush();
        ((EditHeightMapAction)undoAction).redoMaps.Add(new HeightMapHistory(new Vector2(0, 0), (float[,])tmpHeightMap.Clone()));

        UndoableActionPerformed(undoAction);
    }

    /// <summary>
    /// Rebuilds the projector preview from the current terrain brush settings, or from the detail
    /// brush settings when terrainSettings is false.
    /// </summary>
    private void UpdateBrushTexture(bool terrainSettings = true)
    {
        if (terrainBrushProjectorInstance != null)
        {
            // A brush index below zero means none is selected, and the preview is left unchanged.
            if ((terrainSettings ? selectedTerrainBrushIndex[(int)selectedTerrainTool] : selectedDetailBrushIndex) > -1) 
            {
                Texture2D texture = Utilities.RotateTexture(terrainBrushes[terrainSettings ? selectedTerrainBrushIndex[(int)selectedTerrainTool] : selectedDetailBrushIndex], terrainSettings ? terrainBrushRotation[(int)selectedTerrainTool] : detailBrushRotation);
                texture.wrapMode = TextureWrapMode.Clamp;

                Projector projector = terrainBrushProjectorInstance.GetComponent<Projector>();

                projector.material.SetTexture("_ShadowTex", texture);

                //Update size
                
                float terrX = Terrain.activeTerrain.terrainData.size.x;
                // The preview is sized in alphamap cells for every tool, including height tools.
                float unitsPerCell = terrX / Terrain.activeTerrain.terrainData.alphamapResolution;

                // orthographicSize is a half extent, hence the division by two. For example, size
                // 10 at 1 unit per cell gives 5.
                projector.orthographicSize = (terrainSettings ? terrainBrushSize[(int)selectedTerrainTool] : detailBrushSize) * unitsPerCell / 2f;

                //Update strength
                Color c = projector.material.color;
                // Opacity runs from 0.703 at the minimum strength of 0.01 up to 1.0 at full
                // strength.
                c.a = 0.7f + (terrainSettings ? terrainBrushStrength[(int)selectedTerrainTool] : detailBrushStrength) * 0.3f ;
                projector.material.color = c;
            }
        }
    }

    /// <summary>
    /// Copies a patch out of cachedSplatMap, starting at alphamap column pos_x and row pos_y. The
    /// cache is indexed [y, x], so the patch's first index adds to pos_y.
    /// </summary>
    private void GetCachedAlphaMaps(ref float[,,] tmpSplatMap, int pos_x, int pos_y)
    {
        for (int x = 0; x < tmpSplatMap.GetLength(0); x++)
        {
            for (int y = 0; y < tmpSplatMap.GetLength(1); y++)
            {
                for (int k = 0; k < tmpSplatMap.GetLength(2); k++)
                {
                    tmpSplatMap[x, y, k] = cachedSplatMap[pos_y + x, pos_x + y, k];
                }
            }
        }
    }

    /// <summary>
    /// Writes a patch back into cachedSplatMap using the same [y, x] mapping as GetCachedAlphaMaps,
    /// so the two calls round-trip.
    /// </summary>
    protected void ApplyUpdateToCachedAlphaMaps(float[,,] tmpSplatMap, int pos_x, int pos_y)
    {
        for (int x = 0; x < tmpSplatMap.GetLength(0); x++)
        {
            for (int y = 0; y < tmpSplatMap.GetLength(1); y++)
            {
                for (int k = 0; k < tmpSplatMap.GetLength(2); k++)
                {
                    cachedSplatMap[pos_y + x, pos_x + y, k] = tmpSplatMap[x, y, k];
                }
            }
        }
    }

    /// <summary>
    /// Returns where the mouse ray meets selectedYPlane.
    /// </summary>
    private Vector3 GetYPlaneMousePos()
    {
        Ray mRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        float dist;
        // The bool result of Plane.Raycast is not checked, so the point comes from whatever
        // distance the call reports.
        selectedYPlane.Raycast(mRay, out dist);
        return mRay.GetPoint(dist);
    }

    /// <summary>
    /// Builds a ray from the main camera through the mouse position and passes all options on to
    /// RayCast.
    /// </summary>
    private bool RayCastMouse(bool rayCastObjectLayer, out Vector3 pos, out Vector3 normal, out GameObject obj, bool ignoreSideWaysHits = false, bool ignoreWallTopHits = false, bool ignoreSelected = true)
    {
        Ray mRay =Camera.main.ScreenPointToRay(Input.mousePosition);
        return RayCast(mRay, rayCastObjectLayer, out pos, out normal, out obj, ignoreSideWaysHits, ignoreWallTopHits, ignoreSelected);
    }

    /// <summary>
    /// Finds the nearest usable hit on tiles, terrain, entities and optionally the Object layer,
    /// skipping hidden, popped, selected, temporary and, when requested, sideways or wall-top hits.
    /// </summary>
    private bool RayCast(Ray ray, bool rayCastObjectLayer, out Vector3 pos, out Vector3 normal, out GameObject obj, bool ignoreSideWaysHits = false, bool ignoreWallTopHits = false, bool ignoreSelected = true)
    {
        // These defaults are what the caller receives if nothing usable is hit.
        pos = Utilities.INVALID_POSITON;
        normal = Vector3.up;
        obj = null;

        GameObject tmpCollidedObject = null;

        // Hits go into the shared tempHits buffer, so no more than its length can be returned, and
        // the distance is effectively unlimited.
        int hitCount = Physics.RaycastNonAlloc(ray, tempHits, 999999, tileLayerMask | terrainLayerMask | entityLayerMask | (rayCastObjectLayer ? (1 << LayerMask.NameToLayer("Object")) : 0));

        // The sorter is given the camera position before sorting; only the first hitCount entries
        // are sorted, since entries past that are left over from earlier calls.
        hitSorter.rayCasrSource = Camera.main.transform.position;
        
        Array.Sort(tempHits, 0, hitCount, hitSorter);

        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = tempHits[i];

            // Terrain hits report a null object; terrain that is transparent or popped at the hit
            // point is skipped so the ray can reach what lies beneath.
            if (hit.collider is TerrainCollider)
            {
                tmpCollidedObject = null;

                //Ignore vanished terrain where transparency is active
                if (TerrainSurface.GetInstance().IsTransparentAt(hit.point)) continue;
                //Ignore popped terrain
                if (roofPoppingManager.IsTerrainPoppedAtPosition(hit.point)) continue;
            }
            else
            {
                //If it is an object we take the root. It could also be a terrain or tile tho
                tmpCollidedObject = OcclusionData.GetRoot(hit.collider.gameObject);

                //Ignore popped objects
                if (roofPoppingManager.IsObjectPopped(tmpCollidedObject)) continue;

                //Ignore the placed object itself
                if (objectBeingPlaced != null && tmpCollidedObject == objectBeingPlaced) continue;

                //Ignore selected                
                if (ignoreSelected && selectedObjects.Count > 0)
                {
                    // Ignores any hit whose root object is currently selected.
                    if (selectedObjects.Contains(tmpCollidedObject)) continue;
                }
                // Objects the detail brush has just placed are also skipped.
                if (tempDetailBrushObjectList.Count > 0)
                {
                    if (tempDetailBrushObjectList.Contains(tmpCollidedObject)) continue;
                }

                // Roots that are values of tempInstances are skipped as well.
                if(tempInstances.Values.Contains(tmpCollidedObject))
                {
                    //Ignore all temporary spawned walls walls
                    continue;
                }


                //Depending on mode: Ignore not sideway hits
                if (ignoreSideWaysHits)
                {
                    // Sideways hits, whose normal is more than 45 degrees from straight up, are
                    // skipped, so only hits on upward-facing surfaces are kept.
                    if (Vector3.Angle(hit.normal, Vector3.up) > 45) continue;
                }
                //If it's a wall top hit ignore it
                if (ignoreWallTopHits)
                {
                    // The wall-top test is made on the root object together with the raw hit.
                    if (InputHandler.IsWallTopHit(tmpCollidedObject, hit)) continue;
                }
            }

            // The first hit that passes every filter wins; the order comes from the sort above.
            obj = tmpCollidedObject;
            pos = hit.point;
            normal = hit.normal;
            break;
        }
        // This returns true whenever anything was hit, even if every hit was filtered out, in
        // which case pos stays INVALID_POSITON and obj stays null.
        return hitCount > 0;
    }
}
