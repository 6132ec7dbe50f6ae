/*
 * Turns a blueprint of tile node states into room interiors, floors and roofs, and manages the
 * temporary tile instances that preview blueprint edits. CalcInsidePositions flood-fills open
 * space from outside the blueprint's bounds, and whatever the fill cannot reach becomes
 * insidePositions. BPAutoFillFloor and BPAutoFillRoof then write FreeFloor states into nodeStates
 * and nodeTileSets from that result. The connect and claim helpers move wall and floor states
 * forward one step at a time. StartBPEdit converts the selected scene tiles into node states and
 * switches the editor into blueprint placement.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;


public partial class MapEditorGUI : AbstractGUIScreen
{
    #region Blueprint Room Setup

    /* Determines if a tile can be connected with another */
    private bool CanConnectFloor(Vector3 pos, TileNodeState desiredState) {
        
        TileNodeState placedNode = GetArrayNodeState(pos);

        // An empty node can never be connected, so this check comes before the wall and flag
        // tests.
        if (placedNode == TileNodeState.None)
            return false;

        // Walls always accept a connection; a floor is refused if it already carries any bit of
        // desiredState, so the same floor flag cannot be added twice.
        if (IsWall(placedNode))
            return true;
        else if ((placedNode & desiredState) != 0)
            return false;

        return true;
    }

    /* Determines if a node state is a wall or not*/
    private bool IsWall(TileNodeState tileNodeState) {
        // Only these seven exact values count as walls, so FreeFloor and any combined floor flags
        // return false and are treated as open space.
        if (tileNodeState == TileNodeState.FreeWall ||
            tileNodeState == TileNodeState.FreeDoor ||
            tileNodeState == TileNodeState.FreeWindow ||
            tileNodeState == TileNodeState.ConnectingWall ||
            tileNodeState == TileNodeState.ConnectingDoor||
            tileNodeState == TileNodeState.ConnectingWindow ||
            tileNodeState == TileNodeState.ClaimedWall)
            return true;

        return false;
    }

    /* Searches for all possible 'inside' positions within a blueprint */
    private void CalcInsidePositions() {
        // Basically do a flood-fill to empty space from the edges
        HashSet<Vector3> processQueue = new HashSet<Vector3>();
        // Cells the fill has reached; these are the outside, and anything in bounds that is
        // missing from this set ends up inside.
        HashSet<Vector3> processedSquares = new HashSet<Vector3>();
        // Heights are stored rounded, so floors are matched by integer level even when positions
        // carry small float error.
        HashSet<int> floorHeights = new HashSet<int>();

        if (nodeStates.Count > 0) {
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int minZ = int.MaxValue;

            int maxX = int.MinValue;
            int maxY = int.MinValue;
            int maxZ = int.MinValue;

            // Computes integer bounds of every existing node; the (int) casts truncate fractional
            // coordinates.
            foreach (Vector3 pos in nodeStates.Keys) {
                if (pos.x < minX)
                    minX = (int)pos.x;

                 if (pos.y < minY)
                   minY = (int)pos.y;

                if (pos.z < minZ)
                    minZ = (int)pos.z;

                if (pos.x > maxX)
                    maxX = (int)pos.x;

                if (pos.y > maxY)
                    maxY = (int)pos.y;

                if (pos.z > maxZ)
                    maxZ = (int)pos.z;

                if (!floorHeights.Contains(Mathf.RoundToInt(pos.y))) {
                    floorHeights.Add(Mathf.RoundToInt(pos.y));
                }
            }

            // Get the top left/bottom right of the bounds
            Vector3 bottomRight = new Vector3(maxX+1, maxY, maxZ+1);
            // Widening the box by one cell in x and z leaves an empty ring around the blueprint,
            // so the fill can travel all the way around the outside; y is not widened because the
            // fill never moves vertically.
            Vector3 topLeft = new Vector3(minX-1, minY, minZ-1);
            Vector3 diff = bottomRight - topLeft;
            
            // Work out the direction iteration
            float dirX = diff.x >= 0f ? 1f : -1f;
            float dirY = diff.y >= 0f ? 1f : -1f;
            float dirZ = diff.z >= 0f ? 1f : -1f;

            // Seed the queue with the outer corner on every floor height
            for (float iY = dirY * 0f; Mathf.Abs(iY) <= Mathf.Abs(diff.y); iY += 1f * Mathf.Sign(diff.y)) {

                // One seed is placed per floor height, at the outer corner. For example, with
                // floors at y 0 and 3, iY runs 0 to 3 but only y 0 and y 3 are seeded.
                Vector3 pos = new Vector3(topLeft.x, topLeft.y + iY, topLeft.z);
                if (floorHeights.Contains(Mathf.RoundToInt(pos.y))) {
                    processQueue.Add(pos);
                }

            }

            // HashSet order is unspecified, so First picks an arbitrary cell; the set of reached
            // cells does not depend on that order.
            while (processQueue.Count > 0) {
                Vector3 current = processQueue.First();
                processQueue.Remove(current);
                processedSquares.Add(current);
                
                Vector3 posXD = new Vector3(current.x - 1, current.y, current.z);
                Vector3 posXU = new Vector3(current.x + 1, current.y, current.z);
                Vector3 posZD = new Vector3(current.x, current.y, current.z + 1);
                Vector3 posZU = new Vector3(current.x, current.y, current.z - 1);
                
                // Each neighbour is queued at most once and only inside the widened bounds, and
                // wall states block the fill, so it stays on one level and stops at closed walls.
                if (!processedSquares.Contains(posXD) && !processQueue.Contains(posXD) && IsPossiblePos(posXD, topLeft, bottomRight)) {
                    TileNodeState state = GetArrayNodeState(posXD);
                    if (state == TileNodeState.None || !IsWall(state)) {
                        processQueue.Add(posXD);
                    }
                }

                if (!processedSquares.Contains(posXU) && !processQueue.Contains(posXU) && IsPossiblePos(posXU, topLeft, bottomRight)) {
                    TileNodeState state = GetArrayNodeState(posXU);
                    if (state == TileNodeState.None || !IsWall(state)) {
                        processQueue.Add(posXU);
                    }
                }

                if (!processedSquares.Contains(posZD) && !processQueue.Contains(posZD) && IsPossiblePos(posZD, topLeft, bottomRight)) {
                    TileNodeState state = GetArrayNodeState(posZD);
                    if (state == TileNodeState.None || !IsWall(state)) {
                        processQueue.Add(posZD);
                    }
                }

                if (!processedSquares.Contains(posZU) && !processQueue.Contains(posZU) && IsPossiblePos(posZU, topLeft, bottomRight)) {
                    TileNodeState state = GetArrayNodeState(posZU);
                    if (state == TileNodeState.None || !IsWall(state)) {
                        processQueue.Add(posZU);
                    }
                }
            }

            // Every in-bounds cell on a floor height that the fill never reached counts as inside,
            // and that includes the wall cells themselves. For example, a closed square of walls
            // from x 0 to 4 and z 0 to 4 gives 9 interior cells plus 16 wall cells, 25 in total.
            insidePositions.Clear();
            for (float iX = dirX * 0f; Mathf.Abs(iX) <= Mathf.Abs(diff.x); iX += 1f * Mathf.Sign(diff.x)) {
                for (float iY = dirY * 0f; Mathf.Abs(iY) <= Mathf.Abs(diff.y); iY += 1f * Mathf.Sign(diff.y)) {
                    for (float iZ = dirZ * 0f; Mathf.Abs(iZ) <= Mathf.Abs(diff.z); iZ += 1f * Mathf.Sign(diff.z)) {
                        Vector3 pos = topLeft+new Vector3(iX, iY, iZ);

                        if (!processedSquares.Contains(pos) && floorHeights.Contains(Mathf.RoundToInt(pos.y))) {
                            insidePositions.Add(pos);
                        }
                    }
                }
            }
            
        }
    }

    /* Determines if a 'pos' lies within the given bounds */
    private bool IsPossiblePos(Vector3 pos, Vector3 minPos, Vector3 maxPos) {
        // The bounds are inclusive, so cells on the widened ring still count as possible.
        if (pos.x > maxPos.x || pos.x < minPos.x || pos.y > maxPos.y || pos.y < minPos.y || pos.z > maxPos.z || pos.z < minPos.z)
            return false;

        return true;
    }

    /* Creates a connect or claim */
    private void ConnectOrClaimWall(Vector3 pos) {
        // Each call moves a wall one step: Free becomes Connecting, and any Connecting wall, door
        // or window becomes ClaimedWall. Calling it twice on a FreeDoor therefore ends at
        // ClaimedWall, and any other state is left unchanged.
        if (GetArrayNodeState(pos) == TileNodeState.FreeWall) {
            SetArrayNodeState(pos, TileNodeState.ConnectingWall);
        } else if (GetArrayNodeState(pos) == TileNodeState.ConnectingWall) {
            SetArrayNodeState(pos, TileNodeState.ClaimedWall);
        } else if (GetArrayNodeState(pos) == TileNodeState.FreeDoor) {
            SetArrayNodeState(pos, TileNodeState.ConnectingDoor);
        } else if (GetArrayNodeState(pos) == TileNodeState.ConnectingDoor) {
            SetArrayNodeState(pos, TileNodeState.ClaimedWall);
        } else if (GetArrayNodeState(pos) == TileNodeState.FreeWindow) {
            SetArrayNodeState(pos, TileNodeState.ConnectingWindow);
        } else if (GetArrayNodeState(pos) == TileNodeState.ConnectingWindow) {
            SetArrayNodeState(pos, TileNodeState.ClaimedWall);
        }
    }

    /* Connects or claims a floor tile */
    private void ConnectOrClaimFloor(Vector3 pos, TileNodeState floorStateAdded) {
        TileNodeState placedNode = GetArrayNodeState(pos);

        // Walls are never given floor flags.
        if (IsWall(placedNode))
            return;

        // The FreeFloor marker is replaced rather than combined, while other floor states
        // accumulate flags through bitwise OR.
        if (placedNode == TileNodeState.FreeFloor) {
            SetArrayNodeState(pos, floorStateAdded);
        } else {
            SetArrayNodeState(pos, placedNode | floorStateAdded);
        }
    }

    /* Automatically fills the inside of a blueprint with flooring */
    private void BPAutoFillFloor() {
        // The state array has to be prepared first, because the fill reads node states through
        // GetArrayNodeState.
        PrepareTileStateArray();
        CalcInsidePositions();

        int blueprintSize = 0;
        foreach (Vector3 insidePos in insidePositions)
        {
            // New inside cells become FreeFloor using the selected tile set.
            if (!nodeStates.ContainsKey(insidePos)) {
                nodeStates.Add(insidePos, TileNodeState.FreeFloor);
                nodeTileSets.Add(insidePos, selectedBPTileSet);
                blueprintSize++;
            } else if (!IsWall(nodeStates[insidePos])) {
                nodeStates[insidePos] = TileNodeState.FreeFloor;
                nodeTileSets[insidePos] = selectedBPTileSet;
                blueprintSize++;
            }
        }

    }

    private void BPAutoFillRoof() {
        PrepareTileStateArray();
        CalcInsidePositions();

        int blueprintSize = 0;
        foreach (Vector3 insidePos in insidePositions)
        {
            // The roof sits three units above each inside cell. It is skipped when that spot is
            // itself an inside cell of a higher floor, so an upper storey's interior is not
            // overwritten.
            Vector3 upPos = insidePos+Vector3.up*3f;
            if (!nodeStates.ContainsKey(upPos) && !insidePositions.Contains(upPos))
            {
                nodeStates.Add(upPos, TileNodeState.FreeFloor);
                nodeTileSets.Add(upPos, selectedBPTileSet);
                blueprintSize++;
            } else if (nodeStates.ContainsKey(upPos) && !IsWall(nodeStates[upPos]) && !insidePositions.Contains(upPos)) {
                nodeStates[upPos] = TileNodeState.FreeFloor;
                nodeTileSets[upPos] = selectedBPTileSet;
                blueprintSize++;
            }
        }
    }

    #endregion

    #region Temporary Blueprint tile functions

    /* Caches a tile so that algorithms can quickly predict & compare simualted edits to the current tile set */
    private void CacheTempTile(BPTileSet usedTileset, TileType type, Vector3 pos, Quaternion rot)
    {

        // Without a tileset no instance can be built, so the position is left unchanged.
        if (usedTileset == null) {
            Debug.LogWarning("No tileset @ " + pos + " " + type);
            return;
        }

        // Taking the position off removalList keeps its temp instance from being scheduled for
        // removal.
        removalList.Remove(pos);
        bool recreateTile = false;
        if (tempInstances.ContainsKey(pos)) {
            TileMetadata mData = Utilities.GetCachedComponent<TileMetadata>(tempInstances[pos]);
            // A cached instance is reused only when both its tile type and its tileset match;
            // otherwise it is destroyed and rebuilt.
            if (mData.tileType != type || !usedTileset.Equals(tempInstanceTileSets[pos]))
            {
                Destroy(tempInstances[pos]);
                tempInstances.Remove(pos);
                tempInstanceTileSets.Remove(pos);
                recreateTile = true;
            }
            else {
                // When type and tileset match, only the rotation is updated, which avoids
                // re-instantiating the tile.
                tempInstances[pos].transform.rotation = rot;
            }
        }
        else {
            recreateTile = true;
        }

        if (recreateTile) {
            BPTileData bpData = usedTileset.FindTileDataOfType(type);
            
            if (bpData != null) {
                // The shared altObjects field is refilled with this type's variations just before
                // InstantiateTile. If the tileset has no data for the type, nothing is created,
                // and any old instance stays destroyed.
                altObjects = new GameObject[bpData.variations.Length];
                for(int i = 0; i < bpData.variations.Length; i++) {
                    altObjects[i] = bpData.variations[i].gameObject;
                }

                GameObject newGO = InstantiateTile(pos, rot);
                tempInstances.Add(pos, newGO);
                tempInstanceTileSets.Add(pos, usedTileset);
            }
        }

    }

    #endregion

    private void StartBPEdit(List<GameObject> selectedObjects) {

        List<TileMetadata> metaDatas = new List<TileMetadata>();
        List<GameObject> relatedGameObjects = new List<GameObject>();

        foreach (GameObject selectedObject in selectedObjects) {
            TileMetadata data = selectedObject.GetComponent<TileMetadata>();

            if (data == null)
                continue;

            // Tile_Other and the wall cover and transition types are excluded, so only those tiles
            // are carried into the blueprint and deleted.
            if (data != null && data.tileType != TileType.Tile_Other && data.tileType != TileType.Wall_Cover_60
                && data.tileType != TileType.Wall_Cover_120 && data.tileType != TileType.Wall_Transition_60_To_120
                && data.tileType != TileType.Wall_Transition_120_To_300
                && data.tileType != TileType.Wall_Transition_60_To_300) {
                metaDatas.Add(data);
                relatedGameObjects.Add(selectedObject);
            }
        }

        ClearSelection();
        // The delete runs immediately through Redo and is then recorded, so one undo restores the
        // converted tiles.
        DeleteAction delAct = new DeleteAction(relatedGameObjects, true);
        delAct.Redo(this);
        UndoableActionPerformed(delAct);
        SetEditorContent(EditorContent.blueprint);
        StopPlacingObject();
        // A WallBrush is spawned at the camera position as the object being placed, after any
        // previous placement has been stopped.
        objectBeingPlaced = MonoBehaviour.Instantiate(Resources.Load<GameObject>("WallBrush"), isoCamera.transform.position, Quaternion.identity);
        snapMode = PlacementMode.YPlane;
        placementmode = TilePlacementMode.BluePrint;
        // The current snapToGrid value is saved before grid snapping is forced on.
        oldSnapMode = snapToGrid;
        snapToGrid = true;
        // Node states are built from the metadata gathered before the deletion. The rematch flag
        // and the placement call then refresh the blueprint preview straight away.
        BuildNodeStatesFromTiles(metaDatas);
        forceBPReMatch = true;
        HandleBlueprintModePlacement(Vector3.zero);
    }
}
