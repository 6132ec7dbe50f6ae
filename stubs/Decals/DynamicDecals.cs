// Stand-in for the Dynamic Decals system singleton: it keeps the list of registered projection masks and renders nothing.
// Masks are taken as MonoBehaviour because the package's ProjectionMask was compiled with the game and lives in src/.
using System.Collections.Generic;
using UnityEngine;

public class DynamicDecals
{
    private static DynamicDecals system;
    private readonly List<MonoBehaviour> masks = new List<MonoBehaviour>();

    public static DynamicDecals System
    {
        get
        {
            if (system == null) system = new DynamicDecals();
            return system;
        }
    }

    public void AddMask(MonoBehaviour mask)
    {
        if (mask != null && !masks.Contains(mask)) masks.Add(mask);
    }

    public void RemoveMask(MonoBehaviour mask)
    {
        masks.Remove(mask);
    }
}
