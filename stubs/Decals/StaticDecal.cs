// Stand-in for the decal component placed on map decorations: the map editor only counts them, so it holds nothing.
using UnityEngine;

public class StaticDecal : MonoBehaviour
{
}
