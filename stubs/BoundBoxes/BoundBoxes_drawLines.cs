// Stand-in for the BoundBoxes camera line drawer: it keeps the outline segments and their colours that the map editor hands it each frame, and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class BoundBoxes_drawLines : MonoBehaviour
{
    private readonly List<Vector3[,]> outlines = new List<Vector3[,]>();
    private readonly List<Color> colors = new List<Color>();

    public void setOutlines(Vector3[,] newOutlines, Color newcolor)
    {
        if (newOutlines == null || newOutlines.GetLength(0) == 0) return;
        outlines.Add(newOutlines);
        colors.Add(newcolor);
    }

    public void ClearOutLines()
    {
        outlines.Clear();
        colors.Clear();
    }
}
