/*
 * Turns placed level tiles into two grid lookups keyed by world position. nodeStates records
 * whether each node is a free wall, door, window or floor, and nodeTileSets records the BPTileSet
 * of the tile that first claimed that node. Tiles are handled in ascending TileType order: each
 * one has its tile set looked up and its unit-offset neighbour positions derived at the same
 * height. A switch on type and y rotation then decides which of those positions the tile covers
 * and with which state. Positions are first-come, except that door and window end pieces force
 * their state onto one neighbour. Nothing is removed from either dictionary; the method only adds
 * to whatever they already hold.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class to generate the GUI for the Levelmap Editor. 
/// </summary>
public partial class MapEditorGUI : AbstractGUIScreen {

    /// <summary>
    /// Builds the nodestate dictionaries from tiles in the scene.
    /// </summary>
    /// <param name="editedObjects">list of obejcts to build from</param>
    private void BuildNodeStatesFromTiles(List<TileMetadata> editedObjects) {

        // Sorting on the enum orders tiles by its underlying numeric value. Whichever type comes
        // earlier in TileType therefore claims a shared node first, and later tiles cannot change
        // it, apart from the LongEnd overwrites below. OrderBy is stable, so tiles of the same
        // type keep their input order. ToList builds a new list and only the local parameter is
        // reassigned, so the caller's list keeps its original order.
        editedObjects = editedObjects.OrderBy((TileMetadata tile) => {
            return tile.tileType;
        }).ToList<TileMetadata>(); //sort by the enum asc

        // Nothing is carried between iterations except the two dictionaries, which is why
        // processing order alone decides the outcome where footprints of different tiles overlap.
        foreach (TileMetadata placedTile in editedObjects) {
                
            // The tile set is stored alongside every node this tile claims, so it must be resolved
            // before any position is added.
            BPTileSet tileSetOfTile = FindBPTileSetOfTile(placedTile);

            // A tile with no tile set is logged and skipped entirely, so none of its nodes are
            // recorded and a later tile in the sorted list may claim them instead.
            if (tileSetOfTile == null) {
                Debug.LogWarning("No BP set found for " + placedTile.gameObject.name);
                continue;
            }

            // The world position itself becomes the dictionary key. Vector3 keys are matched by
            // Equals and GetHashCode on the exact float components, so neighbouring tiles share a
            // node only if their positions line up exactly. A position of 2.0001 creates a
            // separate node from 2.
            Vector3 currPosition = placedTile.transform.position;
            // Only the y Euler angle is read. Unity reports eulerAngles in the 0 to 360 range, and
            // Mathf.Approximately allows only a tiny tolerance, so a tile must face almost exactly
            // 0, 90, 180 or 270 degrees. Any other y angle matches no branch in the
            // rotation-dependent cases, and the tile adds nothing, with no warning.
            Vector3 currRotation = placedTile.transform.rotation.eulerAngles;

            // The four direct neighbours are one unit away on x or z at the tile's own height:
            // left is x-1, right x+1, front z+1 and back z-1. For a tile at (2,0,5), left is
            // (1,0,5) and front is (2,0,6).
            Vector3 left = new Vector3(currPosition.x - 1, currPosition.y, currPosition.z);
            Vector3 right = new Vector3(currPosition.x + 1, currPosition.y, currPosition.z);
            Vector3 front = new Vector3(currPosition.x, currPosition.y, currPosition.z + 1);
            Vector3 back = new Vector3(currPosition.x, currPosition.y, currPosition.z - 1);

            // The diagonals pair a side with a z offset. backLeft is (x-1, z+1) and backRight
            // (x+1, z+1), both in the same row as front. frontLeft (x-1, z-1) and frontRight (x+1,
            // z-1) lie in the row of back. The floor footprints below depend on exactly these
            // coordinates; for a tile at (2,0,5), backLeft is (1,0,6).
            Vector3 backLeft = new Vector3(currPosition.x - 1, currPosition.y, currPosition.z + 1);
            Vector3 backRight = new Vector3(currPosition.x + 1, currPosition.y, currPosition.z + 1);
            Vector3 frontLeft = new Vector3(currPosition.x - 1, currPosition.y, currPosition.z - 1);
            Vector3 frontRight = new Vector3(currPosition.x + 1, currPosition.y, currPosition.z - 1);

            // For each type, and for most types each facing, the switch lists which of the nine
            // positions in the 3x3 block around the tile are claimed and with which TileNodeState.
            // Any type without a case falls through to the default warning.
            switch (placedTile.tileType) {

                // A straight wall spans three nodes along one axis, its centre and both ends, all
                // marked FreeWall.
                case TileType.Wall_Straight:
                    // At 90 or 270 degrees the wall runs along x and covers left, centre and
                    // right; for a tile at (2,0,5) that is (1,0,5), (2,0,5) and (3,0,5). Both
                    // facings give the same nodes because the footprint is symmetric.
                    if (Mathf.Approximately(currRotation.y, 270) || Mathf.Approximately(currRotation.y, 90)) {
                        // Each claim follows one pattern: if nodeStates lacks the key, the state
                        // and the tile set are added together. The guard checks only nodeStates,
                        // so both dictionaries must hold the same set of keys. A key present in
                        // nodeTileSets but missing from nodeStates would make the second Add
                        // throw.
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    // At 0, 180 or 360 degrees the wall runs along z instead, covering back,
                    // centre and front. For a tile at (2,0,5) these are (2,0,4), (2,0,5) and
                    // (2,0,6).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360) || Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // A single door uses the straight-wall footprint, but its centre is marked
                // FreeDoor while both end nodes are FreeWall. Only the middle node counts as a
                // door.
                case TileType.Wall_Door_Single:
                    // As with the straight wall, 90 and 270 share one branch along x because the
                    // single door is symmetric about its centre.
                    if (Mathf.Approximately(currRotation.y, 270) || Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360) || Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // The middle piece of a long door marks centre and both ends FreeDoor along the
                // same axis a straight wall would use. Ends already claimed by an earlier tile
                // keep their existing state.
                case TileType.Wall_Door_LongMid:
                    if (Mathf.Approximately(currRotation.y, 270) || Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeDoor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeDoor); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360) || Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeDoor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeDoor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // An end piece of a long door is not symmetric: one end node becomes FreeDoor and
                // the other FreeWall. Which end gets which depends on the exact facing, so each of
                // the four angles has its own branch rather than sharing one per axis.
                case TileType.Wall_Door_LongEnd:
                    // At 270 degrees the door side is left (x-1) and the wall side is right (x+1).
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        // This else branch, and its counterparts in the door and window end cases,
                        // are the only places in the method that change an existing entry. If left
                        // was already claimed, for example as FreeWall by a tile sorted earlier,
                        // its state is forced to FreeDoor. nodeTileSets is not touched here, so
                        // that node keeps the tile set of whichever tile claimed it first.
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeDoor); nodeTileSets.Add(left, tileSetOfTile); } else { nodeStates[left] = TileNodeState.FreeDoor; }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    // At 90 degrees the sides swap: right (x+1) becomes the forced FreeDoor node
                    // and left is added as FreeWall only if still free.
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeDoor); nodeTileSets.Add(right, tileSetOfTile); } else { nodeStates[right] = TileNodeState.FreeDoor; }
                    }
                    // Facing 0 or 360 the piece lies along z, with the door on front (z+1), forced
                    // even if already claimed, and the wall on back (z-1).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeDoor); nodeTileSets.Add(front, tileSetOfTile); } else { nodeStates[front] = TileNodeState.FreeDoor; }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 180 degrees the z layout flips: back (z-1) is forced to FreeDoor and
                    // front (z+1) becomes FreeWall if still free.
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeDoor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeDoor); nodeTileSets.Add(back, tileSetOfTile); } else { nodeStates[back] = TileNodeState.FreeDoor; }
                    }
                    break;

                // A single window mirrors the single door: centre FreeWindow, both end nodes
                // FreeWall, with the axis chosen by facing.
                case TileType.Wall_Window_Single:
                    if (Mathf.Approximately(currRotation.y, 270) || Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    // Facing 0, 180 or 360, the window's end nodes are back and front on the z
                    // axis, as for the straight wall.
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360) || Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // The middle piece of a long window marks centre and both end nodes FreeWindow
                // along the axis chosen by facing.
                case TileType.Wall_Window_LongMid:
                    if (Mathf.Approximately(currRotation.y, 270) || Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWindow); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWindow); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360) || Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWindow); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWindow); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // A long window end follows the long door end case for case, with FreeWindow in
                // place of FreeDoor. The centre becomes FreeWindow, one end is forced to
                // FreeWindow even if already claimed, and the opposite end becomes FreeWall only
                // if still free.
                case TileType.Wall_Window_LongEnd:
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWindow); nodeTileSets.Add(left, tileSetOfTile); } else { nodeStates[left] = TileNodeState.FreeWindow; }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        // At 90 degrees right is the forced FreeWindow node, replacing any earlier
                        // state but keeping the earlier tile set.
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWindow); nodeTileSets.Add(right, tileSetOfTile); } else { nodeStates[right] = TileNodeState.FreeWindow; }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        // At 0 or 360 front (z+1) is forced to FreeWindow, and back is the
                        // FreeWall side.
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWindow); nodeTileSets.Add(front, tileSetOfTile); } else { nodeStates[front] = TileNodeState.FreeWindow; }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 180 the z layout flips: back (z-1) is forced to FreeWindow and front
                    // becomes FreeWall.
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWindow); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWindow); nodeTileSets.Add(back, tileSetOfTile); } else { nodeStates[back] = TileNodeState.FreeWindow; }
                    }
                    break;

                // Both half-wall types share one footprint of two FreeWall nodes: the centre plus
                // a single direct neighbour.
                case TileType.Wall_Straight_Half:
                case TileType.Wall_Straight_Half_Edge:
                    // The extra node is chosen by facing: 90 adds left, 270 adds right, 180 adds
                    // front, and 0 or 360 adds back. For a tile at (2,0,5) facing 90, that is
                    // (1,0,5) and (2,0,5).
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // A corner claims its centre plus two perpendicular neighbours, one on x and one
                // on z. This gives an L of three FreeWall nodes.
                case TileType.Wall_Corner:
                    // The pair of arms turns with the facing: 270 takes left and front, 0 or 360
                    // front and right, 180 left and back, and 90 right and back.
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                    }
                    // For a tile at (2,0,5) facing 0, the corner covers (2,0,5), (2,0,6) and
                    // (3,0,5).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // A T-junction claims its centre plus three of the four direct neighbours, four
                // FreeWall nodes in all. The facing decides which neighbour is left out.
                case TileType.Wall_T:
                    // The omitted neighbour per facing is: back at 270, front at 90, right at 180,
                    // and left at 0 or 360.
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                    }
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    break;

                // A cross junction is the same from every side, so no rotation check is made. Its
                // centre and all four direct neighbours become FreeWall, five nodes in total.
                case TileType.Wall_X:
                    if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeWall); nodeTileSets.Add(currPosition, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeWall); nodeTileSets.Add(front, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeWall); nodeTileSets.Add(back, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeWall); nodeTileSets.Add(left, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeWall); nodeTileSets.Add(right, tileSetOfTile); }
                    break;

                // Floors and Roofs have the same setup, so put them together
                case TileType.Floor_Middle:
                // Full middle floor and roof tiles ignore rotation and claim the whole 3x3 block,
                // nine FreeFloor nodes. No separate roof state is stored, so a roof node is
                // indistinguishable from a floor node in nodeStates.
                case TileType.Roof_Middle:
                    // For a Floor_Middle at (2,0,5), the nine keys span x from 1 to 3 and z from 4
                    // to 6. Each is added only if it is still free.
                    if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                    if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                    break;

                // These six types each cover a 2x2 block of four FreeFloor nodes that includes the
                // tile's own position. The facing decides which quadrant around the tile the block
                // occupies.
                case TileType.Floor_Middle_Small:
                case TileType.Floor_Corner_Outside:
                case TileType.Floor_HalfEdge:
                case TileType.Roof_Middle_Small:
                case TileType.Roof_Corner_Outside:
                case TileType.Roof_HalfEdge:
                    // At 270 the block extends to x-1 and z+1, through front, left and backLeft
                    // (x-1, z+1).
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                    }
                    // At 0 or 360 it extends to x+1 and z+1. A tile at (0,0,0) claims (0,0,0),
                    // (0,0,1), (1,0,0) and (1,0,1).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                    }
                    // At 180 it extends to x-1 and z-1, through back, left and frontLeft (x-1,
                    // z-1).
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                    }
                    // At 90 it extends to x+1 and z-1, through back, right and frontRight (x+1,
                    // z-1).
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                    }
                    break;

                // Long middle and straight-edge pieces cover a 2 by 3 block of six FreeFloor
                // nodes. The block is a line of three through the centre plus the adjacent line on
                // one side, picked by facing.
                case TileType.Floor_Middle_Long:
                case TileType.Floor_StraightEdge:
                case TileType.Roof_Middle_Long:
                case TileType.Roof_StraightEdge:
                    // At 180 the line of three runs along z (back, centre, front), and the extra
                    // column is at x-1. The block spans x-1 to x and z-1 to z+1.
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                    }
                    // At 0 or 360 the extra column is at x+1 instead. For a tile at (2,0,5) the
                    // block spans x 2 to 3 and z 4 to 6.
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                    }
                    // At 270 the line runs along x (left, centre, right), and the extra row is at
                    // z+1 through front, backLeft and backRight.
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                    }
                    // At 90 the line again runs along x, and the extra row is at z-1 through back,
                    // frontLeft and frontRight.
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                    }
                    break;

                // Large inside corners claim eight of the nine nodes in the 3x3 block. The one
                // diagonal corner left out is chosen by facing.
                case TileType.Floor_Corner_Inside_Large:
                case TileType.Roof_Corner_Inside_Large:
                    // At 270 the node left out is backLeft (x-1, z+1); the other eight all become
                    // FreeFloor if still free.
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 0 or 360 the node left out is backRight (x+1, z+1).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 180 the node left out is frontLeft (x-1, z-1). For a tile at (2,0,5),
                    // (1,0,4) is not claimed.
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 90 the node left out is frontRight (x+1, z-1).
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    break;

                // Small inside corners also cover a 2x2 block of four FreeFloor nodes. At each
                // facing, though, they take the quadrant diagonally opposite the one the small
                // pieces above take at that same facing.
                case TileType.Floor_Corner_Inside_Small:
                case TileType.Roof_Corner_Inside_Small:
                    // At 270 the block extends to x+1 and z-1, through right, back and frontRight
                    // (x+1, z-1).
                    if (Mathf.Approximately(currRotation.y, 270)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontRight)) { nodeStates.Add(frontRight, TileNodeState.FreeFloor); nodeTileSets.Add(frontRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 0 or 360 it extends to x-1 and z-1, through left, back and frontLeft
                    // (x-1, z-1).
                    if (Mathf.Approximately(currRotation.y, 0) || Mathf.Approximately(currRotation.y, 360)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(frontLeft)) { nodeStates.Add(frontLeft, TileNodeState.FreeFloor); nodeTileSets.Add(frontLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(back)) { nodeStates.Add(back, TileNodeState.FreeFloor); nodeTileSets.Add(back, tileSetOfTile); }
                    }
                    // At 180 it extends to x+1 and z+1, through front, right and backRight (x+1,
                    // z+1). A tile at (0,0,0) claims (0,0,0), (0,0,1), (1,0,0) and (1,0,1).
                    if (Mathf.Approximately(currRotation.y, 180)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backRight)) { nodeStates.Add(backRight, TileNodeState.FreeFloor); nodeTileSets.Add(backRight, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(right)) { nodeStates.Add(right, TileNodeState.FreeFloor); nodeTileSets.Add(right, tileSetOfTile); }
                    }
                    // At 90 it extends to x-1 and z+1, through left, front and backLeft (x-1,
                    // z+1).
                    if (Mathf.Approximately(currRotation.y, 90)) {
                        if (!nodeStates.ContainsKey(currPosition)) { nodeStates.Add(currPosition, TileNodeState.FreeFloor); nodeTileSets.Add(currPosition, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(left)) { nodeStates.Add(left, TileNodeState.FreeFloor); nodeTileSets.Add(left, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(backLeft)) { nodeStates.Add(backLeft, TileNodeState.FreeFloor); nodeTileSets.Add(backLeft, tileSetOfTile); }
                        if (!nodeStates.ContainsKey(front)) { nodeStates.Add(front, TileNodeState.FreeFloor); nodeTileSets.Add(front, tileSetOfTile); }
                    }
                    break;
                // Any other TileType is logged and contributes no nodes, even though its tile set
                // was already found. A tile type only appears in the node maps once it has its own
                // case above.
                default:
                    Debug.LogWarning("Missing handler for tileType: " + placedTile.tileType + " in BuildNodeStatsFromTiles");
                    break;
            }

        }
    }
}
