// Stand-in for Steamworks.NET's SteamManager component: no Steam client runs here, so Initialized stays false and nothing sets it true.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
