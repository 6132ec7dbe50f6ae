// Stand-in for the Dynamic Decals printer base class: printing a decal is drawing, so Print places nothing.
using UnityEngine;

public class Printer : MonoBehaviour
{
    public void Print(Vector3 Position, Quaternion Rotation, Transform Surface, int Layer = 0)
    {
    }
}
