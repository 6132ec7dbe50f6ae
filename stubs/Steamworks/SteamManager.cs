// Stand-in for Steamworks.NET's SteamManager component: no Steam client runs here, so Initialized is false
// until a test signs a local user in with SignInForTests, and other users have a name once a test names
// them with NameForTests; the game itself never calls these.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return SteamSession.signedIn; } }

    // Tests only: a local user signs in to the in-process client of the app appID; EngineLoop.Reset signs out.
    public static void SignInForTests(uint appID, ulong steamID, string personaName)
    {
        SteamSession.SignIn(appID, steamID, personaName);
    }

    // Tests only: the persona name of another user, as the signed-in client knows it.
    public static void NameForTests(ulong steamID, string personaName)
    {
        SteamSession.personas[steamID] = personaName;
    }
}
