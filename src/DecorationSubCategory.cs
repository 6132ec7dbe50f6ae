/*
 * Finer grouping of decorations, one per body area or item kind.
 */
using UnityEngine;

public enum DecorationSubCategory
{
    Hair,
    Hats,
    Eyes,
    Jaws,
    Shoulder,
    Back,
    Chest,
    Crotch,
    Arms,
    Legs
}
