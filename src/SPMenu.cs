/*
 * Main single-player menu screen: it shows the build revision and a branch label, hides the shared
 * frame while it is open, and routes button clicks to other screens. Its campaign button switches
 * Photon to offline mode and spawns a local GameManager. It then fills that manager with a fixed
 * campaign and default campaign-mission settings, and asks it to load the map and start the match.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class SPMenu : AbstractUIScreen
{
    public FrameUI frameUI;

    public Text revisionText;
    public Text bleedingLabel;

    // Use this for initialization
    void Start()
    {
        revisionText.text = "Revision: " + SettingsHolder.currentRevision;
        string beta = string.Empty;
        // The label appears in the editor, or when Steam reports that the app runs on a beta
        // branch; the branch name written into beta is not used.
        bleedingLabel.gameObject.SetActive(Application.isEditor || SteamApps.GetCurrentBetaName(out beta, 256));
    }

    /// <summary>
    /// Closing is never refused; it only deactivates this object.
    /// </summary>
    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        gameObject.SetActive(false);
        return true;
    }

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.SPMenu;
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        gameObject.SetActive(true);
        frameUI.gameObject.SetActive(false);
    }

    public void StartMainCmpaign()
    {
        // Offline mode plus CreateRoom gives an immediate local room, which
        // PhotonNetwork.Instantiate below needs before it can spawn the GameManager.
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = true;

        // Single player
        PhotonNetwork.CreateRoom(string.Empty);
        LoadingScreenUI.isSP = true;

        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
        LoadingScreenUI.message = "Loading map";
        GUIManager.isEditingMap = false;
        GameManager.editorPlayTest = false;
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);



        PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
        // The instance just spawned is found by a type search, so the fields below configure that
        // local GameManager.
        GameManager localGameManager = (GameManager)FindObjectOfType(typeof(GameManager));
        localGameManager.serverName = "SP";
        localGameManager.serverComment = string.Empty;
        localGameManager.serverConfig = ServerConfig.GetDefaultSettingsForMode(GameStyleID.CampaignMission);
        localGameManager.currentMapId = 0;

        // Campaign only
        localGameManager.curentCampaignName = "LastRessort";
        localGameManager.curentCampaignMission = string.Empty;

        // Editor runs read the campaign from the official campaign location; built players read it
        // from the user's own campaigns.
        localGameManager.currentMapLocation = Application.isEditor ? MapDataLocation.OfficialCampaigns : MapDataLocation.MyCampaigns;
        // Map data left from any earlier session is cleared before the load is requested.
        localGameManager.currentMapData = null;

        localGameManager.serverConfig.gameStyle = GameStyleID.CampaignMission;
        localGameManager.LoadMapWhenAvailable();
        localGameManager.StartMatch();
    }
    public void OpenCampaignSelector()
    {
        GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.campaignSelector, false);
    }
    public void ChangePage(int nextScreen)
    {
        if (GUIManager.GetInstance() != null)
        {
            // The int from the UI event is cast straight to a GUIScreen value, so the button's
            // argument must match that enum's numbering; nothing happens when no GUIManager
            // exists.
            GUIManager.GetInstance().SetCurrentScreen((GUIManager.GUIScreen)nextScreen, false);
        }
    }
}
