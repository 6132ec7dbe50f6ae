/*
 * Turns a drag from drawBPStartPos to a target point into blueprint positions. The line, grid and
 * rectangle tools each append to tempPosList, stepping one unit horizontally and three units
 * between vertical layers. Separately, node states gathered in tempNodeStates are packed into the
 * flat bpStateArray over their padded bounding box. GetArrayNodeState and SetArrayNodeState then
 * address that array by position. PrepareTileStateArray must run after tempNodeStates is filled
 * and before any lookup, because it sets the bounds and dimensions those lookups use.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Anchor of the current drag; every tool measures its offsets from this point.
    /// </summary>
    Vector3 drawBPStartPos;

    /// <summary>
    /// Cell counts of bpStateArray along each axis, plus the inclusive corners the array covers;
    /// PrepareTileStateArray sets all of them.
    /// </summary>
    int arrayDimX;
    int arrayDimY;
    int arrayDimZ;
    Vector3 arrayMinPos;
    Vector3 arrayMaxPos;

    /// <summary>
    /// Builds a straight run along whichever of x or z the drag moved further on, stacked in 3-unit
    /// layers. For example, if SnapPosition maps (4.2,0,0) to (4,0,0), a drag from (0,0,0) to
    /// (4.2,0,1) picks x, calcOverallDir is (4,0,0) and i runs 0..4, giving five positions per
    /// layer.
    /// </summary>
    void CalcLineBPTool(Vector3 targetLocation)
    {
        Vector3 calcTargetLocation = targetLocation;
        Vector3 overallDir = targetLocation - drawBPStartPos;

        if (Mathf.Abs(overallDir.x) > Mathf.Abs(overallDir.z))
        {
            calcTargetLocation = SnapPosition(new Vector3(targetLocation.x, drawBPStartPos.y, drawBPStartPos.z));
        }
        else
        {
            calcTargetLocation = SnapPosition(new Vector3(drawBPStartPos.x, drawBPStartPos.y, targetLocation.z));
        }

        Vector3 calcOverallDir = calcTargetLocation - drawBPStartPos;

        // Mathf.Sign returns 1 for zero, so a flat drag still gets the single y=0 layer; a y
        // offset of 7 gives layers 0, 3 and 6.
        for (float y = 0f; Mathf.Abs(y) <= Mathf.Abs(overallDir.y); y += 3f * Mathf.Sign(overallDir.y))
        {
            // When the projected length is zero, normalized is the zero vector and only the start
            // position is added.
            for (int i = 0; i <= Mathf.Abs(calcOverallDir.magnitude); i++)
            {
                Vector3 pos = SnapPosition(drawBPStartPos + calcOverallDir.normalized * i + Vector3.up * y);
                tempPosList.Add(pos);
            }
        }
    }

    /// <summary>
    /// Fills the whole box between start and target without snapping, so positions keep the start's
    /// fractional offset. Like the other tools, it appends to tempPosList without clearing it.
    /// </summary>
    void CalcGridTool(Vector3 targetLocation)
    {
        Vector3 overallDir = targetLocation - drawBPStartPos;

        for (float x = 0f; Mathf.Abs(x) <= Mathf.Abs(overallDir.x); x += 1f * Mathf.Sign(overallDir.x))
        {
            for (float y = 0f; Mathf.Abs(y) <= Mathf.Abs(overallDir.y); y += 3f * Mathf.Sign(overallDir.y))
            {
                for (float z = 0f; Mathf.Abs(z) <= Mathf.Abs(overallDir.z); z += 1f * Mathf.Sign(overallDir.z))
                {
                    Vector3 pos = drawBPStartPos + new Vector3(x, y, z);
                    tempPosList.Add(pos);
                }
            }
        }
    }

    void CalcRectBPTool(Vector3 targetLocation)
    {
        Vector3 overallDir = targetLocation - drawBPStartPos;

        for (float y = 0f; Mathf.Abs(y) <= Mathf.Abs(overallDir.y); y += 3f * Mathf.Sign(overallDir.y))
        {
            for (float x = 0f; Mathf.Abs(x) <= Mathf.Abs(overallDir.x); x += 1f * Mathf.Sign(overallDir.x))
            {
                for (float z = 0f; Mathf.Abs(z) <= Mathf.Abs(overallDir.z); z += 1f * Mathf.Sign(overallDir.z))
                {
                    Vector3 pos = drawBPStartPos + new Vector3(x, y, z);
                    // Keeps only the outer ring of the box in each layer; from (0,0,0) to (3,0,2)
                    // that is 10 of 12 cells. The target comparisons are exact, so they match only
                    // when the target's offset from the start is a whole number.
                    if (pos.x != drawBPStartPos.x && pos.x != targetLocation.x &&
                        pos.z != drawBPStartPos.z && pos.z != targetLocation.z)
                    {
                        continue;
                    }
                    tempPosList.Add(pos);
                }
            }
        }
    }

    Dictionary<Vector3, TileNodeState> tempNodeStates = new Dictionary<Vector3, TileNodeState>();
    Dictionary<Vector3, BPTileSet> tempNodeTileSets = new Dictionary<Vector3, BPTileSet>();

    List<Vector3> tempPosList = new List<Vector3>();

    void PrepareTileStateArray()
    {
        // Bounds start inverted so the first key sets them. With no keys, min stays above max and
        // IsInCube rejects every position.
        float MIN_X = int.MaxValue;
        float MIN_Y = int.MaxValue;
        float MIN_Z = int.MaxValue;

        float MAX_X = int.MinValue;
        float MAX_Y = int.MinValue;
        float MAX_Z = int.MinValue;

        foreach (Vector3 nodePos in tempNodeStates.Keys)
        {
            if (nodePos.x < MIN_X)
            {
                MIN_X = nodePos.x;
            }
            if (nodePos.y < MIN_Y)
            {
                MIN_Y = nodePos.y;
            }
            if (nodePos.z < MIN_Z)
            {
                MIN_Z = nodePos.z;
            }

            if (nodePos.x > MAX_X)
            {
                MAX_X = nodePos.x;
            }
            if (nodePos.y > MAX_Y)
            {
                MAX_Y = nodePos.y;
            }
            if (nodePos.z > MAX_Z)
            {
                MAX_Z = nodePos.z;
            }
        }

        // Two cells of padding on each side; keys spanning x 0..4 give min -2, max 6 and arrayDimX
        // 9.
        arrayMaxPos = new Vector3(MAX_X + 2f, MAX_Y + 2f, MAX_Z + 2f);
        arrayMinPos = new Vector3(MIN_X - 2f, MIN_Y - 2f, MIN_Z - 2f);

        Vector3 arrayDim = arrayMaxPos - arrayMinPos;

        arrayDimX = (int)(arrayDim.x + 1f);
        arrayDimY = (int)(arrayDim.y + 1f);
        arrayDimZ = (int)(arrayDim.z + 1f);

        int dimLength = arrayDimX * arrayDimY * arrayDimZ;

        // The buffer only grows. An older, larger buffer is reused and cleared in full, so stale
        // states beyond dimLength are removed too.
        if (bpStateArray.Length < dimLength)
        {
            bpStateArray = new TileNodeState[dimLength];
        }

        System.Array.Clear(bpStateArray, 0, bpStateArray.Length);

        List<Vector3> keyList = new List<Vector3>(tempNodeStates.Keys);

        for (int i = 0; i < keyList.Count; i++)
        {
            SetArrayNodeState(keyList[i], tempNodeStates[keyList[i]]);
        }
    }

    /// <summary>
    /// Checks the eight same-layer neighbours (four edge, four diagonal) by exact key match and
    /// replaces each tile set that has a destroyedAlternative. The tile at pos itself is left
    /// unchanged, and repeated calls move further along any chain of alternatives.
    /// </summary>
    void SwapNeighbourNodesToDestroyed(Vector3 pos)
    {
        Vector3[] neighbourPositions = new Vector3[8];
        neighbourPositions[0] = new Vector3(pos.x - 1f, pos.y, pos.z);
        neighbourPositions[1] = new Vector3(pos.x + 1f, pos.y, pos.z);
        neighbourPositions[2] = new Vector3(pos.x, pos.y, pos.z + 1f);
        neighbourPositions[3] = new Vector3(pos.x, pos.y, pos.z - 1f);
        neighbourPositions[4] = new Vector3(pos.x - 1f, pos.y, pos.z + 1f);
        neighbourPositions[5] = new Vector3(pos.x + 1f, pos.y, pos.z + 1f);
        neighbourPositions[6] = new Vector3(pos.x - 1f, pos.y, pos.z - 1f);
        neighbourPositions[7] = new Vector3(pos.x + 1f, pos.y, pos.z - 1f);

        for (int i = 0; i < neighbourPositions.Length; i++)
        {
            if (tempNodeTileSets.ContainsKey(neighbourPositions[i]))
            {
                if (tempNodeTileSets[neighbourPositions[i]].destroyedAlternative != null)
                {
                    tempNodeTileSets[neighbourPositions[i]] = tempNodeTileSets[neighbourPositions[i]].destroyedAlternative;
                }
            }
        }
    }

    TileNodeState GetArrayNodeState(Vector3 pos)
    {
        if (IsInCube(pos, arrayMinPos, arrayMaxPos))
        {
            pos -= arrayMinPos;
            // Layout is x-major, then y, then z, with truncating casts. Because IsInCube includes
            // max, the highest offset is dim-1 and the index stays in range.
            int index = (int)pos.x * arrayDimZ * arrayDimY +
                (int)pos.y * arrayDimZ +
                (int)pos.z;
            return bpStateArray[index];
        }
        return TileNodeState.None;
    }

    void SetArrayNodeState(Vector3 pos, TileNodeState state)
    {
        // Positions outside the bounds are dropped without any error.
        if (IsInCube(pos, arrayMinPos, arrayMaxPos))
        {
            pos -= arrayMinPos;
            int index = (int)pos.x * arrayDimZ * arrayDimY +
                (int)pos.y * arrayDimZ +
                (int)pos.z;
            bpStateArray[index] = state;
        }
    }

    bool IsInCube(Vector3 pos, Vector3 min, Vector3 max)
    {
        return pos.x >= min.x && pos.y >= min.y && pos.z >= min.z &&
            pos.x <= max.x && pos.y <= max.y && pos.z <= max.z;
    }
}
