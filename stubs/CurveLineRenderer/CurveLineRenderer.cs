// Stand-in for the CurveLineRenderer mesh line component: it keeps the path points it is given and builds no mesh.
using System.Collections.Generic;
using UnityEngine;

public class CurveLineRenderer : MonoBehaviour
{
    private readonly List<Vector3> vertices = new List<Vector3>();

    public void SetVertices(List<Vector3> newVertices)
    {
        vertices.Clear();
        if (newVertices != null) vertices.AddRange(newVertices);
    }
}
