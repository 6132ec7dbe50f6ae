/*
 * The frame around the menu screens. Each frame it writes the connection status and shows, hides
 * or lights the navigation buttons to match the current screen. It also handles region switching:
 * ChangePhotonRegion saves the chosen region and, when a connection exists, sets the shared
 * reconnectToPhoton flag and disconnects, and OnDisconnectedFromPhoton then reconnects. Page
 * changes and outside pages are reached through public methods wired to UI buttons.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class FrameUI : MonoBehaviour
{
    public Text monitorLine1;

    public UIToggleButtonTMPRO settingsButton;
    public UIToggleButtonTMPRO barracksButton;
    public UIToggleButtonTMPRO lobbyButton;
    public UIButtonTMPRO exitButton;

    public Button squadPickerDoneButton;
    public Button squadPickerLeaveButton;

    public Button charEditorSaveButton;
    public Button charEditorArmoryButton;
    public Button charEditorStatsButton;
    public Text chareditorLine1;
    public Text chareditorLine2;

    public Text revisionText;

    public Text bleedingLabel;

    public RectTransform frameTopWindow;

    public UIButtonTMPRO regionChangeButton;

    public GameObject regionSelector;
    public Button[] regionButtons;
    public CloudRegionCode[] availableRegions;

    // Use this for initialization
    void Start()
    {
        revisionText.text = "Revision: " + SettingsHolder.currentRevision;
        Debug.Log("Revision: " + SettingsHolder.currentRevision);

        string betaName = string.Empty;
        // The label shows in the editor or when Steam reports a beta branch name for the app.
        bleedingLabel.gameObject.SetActive(Application.isEditor || SteamApps.GetCurrentBetaName(out betaName, 256));
    }

    // Update is called once per frame
    void Update()
    {
        UpdateStatusMonitor();
        // The status and buttons are polled every frame rather than updated on change.
        UpdateFrameButtons(GUIManager.GetInstance().currentScreen.getScreenEnum());
    }

    void UpdateStatusMonitor()
    {
        string status = string.Empty;

        if (PhotonNetwork.connecting)
        {
            status = Texts.GetText("UI.FrameMonitor.Connecting");
            regionChangeButton.gameObject.SetActive(false);
        }
        else if (PhotonNetwork.connected)
        {
            // {REGION} is replaced with the localized name of the current region code.
            status = Texts.GetText("UI.FrameMonitor.Connected").Replace("{REGION}", Texts.GetText("UI.Lobby.PhotonRegionCodes." + GUIManager.GetInstance().currentPhotonRegion));
        }
        else
        {
            status = Texts.GetText("UI.FrameMonitor.Offline");
        }

        monitorLine1.text = status;
        // The region button shows only while the character editor lines are hidden.
        regionChangeButton.gameObject.SetActive(!chareditorLine1.IsActive());
    }

    public void ChangePage(int nextScreen)
    {
        if (GUIManager.GetInstance() != null)
        {
            // The int parameter is cast to GUIScreen, so a UI button event can pass the target
            // screen as a number.
            GUIManager.GetInstance().SetCurrentScreen((GUIManager.GUIScreen)nextScreen);
        }

        regionSelector.SetActive(false);
    }

    public void UpdateFrameButtons(GUIManager.GUIScreen nextScreen)
    {
        settingsButton.isOn = nextScreen == GUIManager.GUIScreen.settings;
        barracksButton.isOn = nextScreen == GUIManager.GUIScreen.barracks;
        // The lobby button stays lit on the lobby, room and map selection screens.
        lobbyButton.isOn = nextScreen == GUIManager.GUIScreen.lobby || nextScreen == GUIManager.GUIScreen.room || nextScreen == GUIManager.GUIScreen.mapSelection;

        settingsButton.UpdateUI();
        barracksButton.UpdateUI();
        lobbyButton.UpdateUI();

        squadPickerDoneButton.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.squadPicker);
        squadPickerLeaveButton.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.squadPicker);

        charEditorSaveButton.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.charEditor || nextScreen == GUIManager.GUIScreen.armory);
        charEditorArmoryButton.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.charEditor);
        charEditorStatsButton.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.armory);
        chareditorLine1.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.charEditor || nextScreen == GUIManager.GUIScreen.armory);
        chareditorLine2.gameObject.SetActive(nextScreen == GUIManager.GUIScreen.charEditor || nextScreen == GUIManager.GUIScreen.armory);

        // The monitor text and region button share their place with the character editor lines, so
        // they show only when those lines are hidden.
        monitorLine1.gameObject.SetActive(!chareditorLine1.IsActive());
        regionChangeButton.gameObject.SetActive(!chareditorLine1.IsActive());

		// The solo mission and campaign selector screens hide all of the frame's navigation
		// buttons and its top window.
		bool isSoloMap = nextScreen == GUIManager.GUIScreen.soloMission || nextScreen == GUIManager.GUIScreen.campaignSelector;
			
		settingsButton.gameObject.SetActive(!isSoloMap);
        barracksButton.gameObject.SetActive(!isSoloMap);
        lobbyButton.gameObject.SetActive(!isSoloMap);
        exitButton.gameObject.SetActive(!isSoloMap);
        frameTopWindow.gameObject.SetActive(!isSoloMap);
    }

    public void OpenSteamForums()
    {
        // The page address is built from the running app's Steam app ID.
        string link = "http://steamcommunity.com/app/" + SteamUtils.GetAppID().m_AppId + "/discussions/";

        // Without the overlay, the page opens in the system browser and a dialog tells the player
        // to switch to it.
        if (!SteamUtils.IsOverlayEnabled())
        {
            Application.OpenURL(link);
            GUIManager.GetInstance().OpenMessageDialog("Steam overlay not available, opening the page in the browser! Please switch to the browser by pressing alt+tab", DialogType.OkMessage);
        }
        else
        {
            SteamFriends.ActivateGameOverlayToWebPage(link);
        }
    }

    public void OpenDiscordLink()
    {
        Application.OpenURL("https://discordapp.com/invite/EXAMPLE");
    }

    /// <summary>
    /// Static, so it is shared by every instance; it is set before a requested disconnect and
    /// consumed by OnDisconnectedFromPhoton.
    /// </summary>
    static public bool reconnectToPhoton = false;
    /// <summary>
    /// regionIndex indexes availableRegions and is saved to PlayerPrefs under "PhotonRegion", so
    /// reordering availableRegions changes what a saved index selects.
    /// </summary>
    public void ChangePhotonRegion(int regionIndex)
    {
        regionSelector.SetActive(false);

        // With a GameManager present, switching leaves the game, so the change waits for a yes in
        // a confirmation dialog; a no keeps the current region.
        if (GameManager.GetInstance() != null)
        {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Lobby.LeaveRoomWarning"), DialogType.YesNoMessage, (res) =>
            {
                if (res)
                {
                    // The current screen closes toward the lobby and the lobby opens before the
                    // region is stored and both connections drop.
                    GUIManager.GetInstance().currentScreen.Close(GUIManager.GUIScreen.lobby, true);
                    GUIManager.GetInstance().OpenNextScreen(GUIManager.GetInstance().currentScreen.getScreenEnum(), GUIManager.GUIScreen.lobby);
                    GUIManager.GetInstance().currentPhotonRegion = availableRegions[regionIndex];
                    PlayerPrefs.SetInt("PhotonRegion", regionIndex);
                    PlayerPrefs.Save();

                    reconnectToPhoton = true;

                    GameManager.Disconnect();
                    PhotonNetwork.Disconnect();
                }
            });
        }
        else
        {
            GUIManager.GetInstance().currentPhotonRegion = availableRegions[regionIndex];
            PlayerPrefs.SetInt("PhotonRegion", regionIndex);
            PlayerPrefs.Save();

            // When already disconnected, no disconnect callback will come, so it connects at once;
            // otherwise the flag makes the callback reconnect.
            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                LobbyUI.TryConnectToPhotonIfNecessary();
            }
            else
            {
                reconnectToPhoton = true;
                PhotonNetwork.Disconnect();
            }
        }
    }

    public void OnDisconnectedFromPhoton()
    {
        if (reconnectToPhoton)
        {
            // The flag is cleared first, so a later disconnect that wasn't requested here doesn't
            // reconnect.
            reconnectToPhoton = false;
            LobbyUI.TryConnectToPhotonIfNecessary();
        }
    }

    public void ToggleRegionSelector()
    {
        // The selector's current activeInHierarchy state decides which way it flips.
        regionSelector.SetActive(!regionSelector.activeInHierarchy);
    }
}
