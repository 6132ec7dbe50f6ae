/*
 * Two kinds of structure that can be built: barricade or turret.
 */
using UnityEngine;

[System.Serializable]
public enum ConstructibleType
{
    Barricade,
    Turret
}
