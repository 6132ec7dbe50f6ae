/*
 * Top-level grouping of decorations: head, face or body.
 */
using UnityEngine;

[System.Serializable]
public enum DecorationCategory
{
    Head,
    Face,
    Body
}
