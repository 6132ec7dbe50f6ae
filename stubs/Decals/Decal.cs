// Stand-in for the Dynamic Decals projector component: it holds its texture, colour and mask settings and projects nothing.
// MaskMethod and TransparencyType are typed System.Enum because the package's enums of those names were compiled with the game and live in src/.
using System;
using UnityEngine;

public class Decal : MonoBehaviour
{
    public Texture AlbedoMap { get; set; }
    public Color AlbedoColor { get; set; } = Color.white;
    public Enum MaskMethod { get; set; }
    public Enum TransparencyType { get; set; }
    public bool MaskLayer1 { get; set; }

    public void UpdateProjection()
    {
    }

    public void UpdateMaterial()
    {
    }
}
