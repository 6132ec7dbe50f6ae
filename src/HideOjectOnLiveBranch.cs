/*
 * Deactivates its object at start unless it runs in the editor or on the "bleeding" Steam beta
 * branch, using the same branch lookup as DevConsole.
 */
using System;
using Steamworks;
using UnityEngine;
public class HideOjectOnLiveBranch : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        string branchName = string.Empty;
        if (!SteamApps.GetCurrentBetaName(out branchName, 256))
        {
            branchName = "stable";
        }

        if (Application.isEditor)
        {
            branchName = "bleeding";
        }
        if (!Application.isEditor && !"bleeding".Equals(branchName, StringComparison.Ordinal))
        {
            gameObject.SetActive(false);
        }
    }
}
