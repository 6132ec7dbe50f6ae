/*
 * Context menu for a player, opened at the mouse, with the name, a Steam profile link, kick, and a
 * list of teams to move the player to. Open stores the target Steam ID and player info and clamps
 * the menu inside its parent. It then decides which buttons the local client may use and rebuilds
 * the team list through AbstractUIScreen.UpdateDynamicList. Update closes the menu on any left or
 * right press outside it, and each action method closes it when done.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerPopupMenu : MonoBehaviour
{
    public Text playerName;
    public Button kickButton;
    public Button moveTeamButton;
    public GameObject teamListWindow;
    public PlayerPopupMoveTeamListElement teamPrefab;

    List<PlayerPopupMoveTeamListElement> activeTeamList = new List<PlayerPopupMoveTeamListElement>();

    /// <summary>
    /// Target set by Open and read by every action. When info is null the Steam persona name is
    /// shown, and kick and team moves do nothing.
    /// </summary>
    CSteamID playerSteamID;
    PlayerInfo info;

    public void Open(CSteamID steamID, PlayerInfo info)
    {
        playerSteamID = steamID;
        this.info = info;
        this.gameObject.SetActive(true);

        RectTransform myRectTransform = (RectTransform)transform;
        Rect parentRect = ((RectTransform)myRectTransform.parent).rect;

        myRectTransform.position = Input.mousePosition;
        Vector3 tmpPos = myRectTransform.anchoredPosition;
        Rect myRect = new Rect(tmpPos.x, tmpPos.y, myRectTransform.rect.width, myRectTransform.rect.height);

        // Same edge clamping as the player details card: x is kept between 0 and the parent width
        // minus the menu width, y between 0 and the parent height minus the menu height.
        if (myRect.x < 0)
        {
            myRect.x = 0;
        }
        if (myRect.x + myRect.width > parentRect.width)
        {
            myRect.x = parentRect.width - myRect.width;
        }

        if (myRect.y < 0)
        {
            myRect.y = 0;
        }
        if (myRect.y + myRect.height > parentRect.height)
        {
            myRect.y = parentRect.height - myRect.height;
        }

        myRectTransform.anchoredPosition = new Vector3(myRect.x, myRect.y, 0);


        // Populate the window
        playerName.text = info == null ? SteamFriends.GetFriendPersonaName(steamID) : info.Name;

        // Kick needs the master client, a target other than the local Steam user, and a player the
        // game manager knows; moving teams needs only the first two.
        kickButton.gameObject.SetActive(PhotonNetwork.isMasterClient && (playerSteamID.m_SteamID != SteamUser.GetSteamID().m_SteamID) && GameManager.GetInstance() != null && GameManager.GetInstance().FindPlayerInfo(playerSteamID) != null);
        moveTeamButton.gameObject.SetActive(PhotonNetwork.isMasterClient && !(playerSteamID.m_SteamID == SteamUser.GetSteamID().m_SteamID));

        // The prefab is the template for the team rows and stays hidden; the team list window
        // starts closed on every open.
        teamPrefab.gameObject.SetActive(false);
        teamListWindow.gameObject.SetActive(false);
        
        // Order: the auto-assign entry while in the lobby, then each map team except the player's
        // current one, then spectators when the server config allows them.
        List<TeamData> autoAndSpectatorAndTeams = new List<TeamData>();
        if (GameManager.GetInstance() != null && GameManager.GetInstance().currentState == GameState.InLobby)
        {
            autoAndSpectatorAndTeams.Add(RoomUI.autoAssignTeam);
        }

        if (GameManager.GetInstance() != null && GameManager.GetInstance().GetCurrentMapData() != null)
        {
            for (int i = 0; i < GameManager.GetInstance().GetCurrentMapData().teams.Count; i++)
            {
                if(GameManager.GetInstance().GetCurrentMapData().teams[i].teamIndex != info.team)
                {
                    autoAndSpectatorAndTeams.Add(GameManager.GetInstance().GetCurrentMapData().teams[i]);
                } 
            }
        }

        if (GameManager.GetInstance() != null && GameManager.GetInstance().GetServerConfig().spectatorsEnabled)
        {
            autoAndSpectatorAndTeams.Add(RoomUI.spectatorTeam);
        }

        AbstractUIScreen.UpdateDynamicList<PlayerPopupMoveTeamListElement, TeamData>(teamPrefab, activeTeamList, autoAndSpectatorAndTeams);
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        RectTransform myRectTransform = (RectTransform)transform;
        // The rectangle runs downward from the transform position by its height, so the position
        // is taken as the top-left corner in the screen coordinates that Input.mousePosition uses.
        Rect myRect = new Rect(myRectTransform.position.x, myRectTransform.position.y - myRectTransform.rect.height, myRectTransform.rect.width, myRectTransform.rect.height);

        if(!myRect.Contains(Input.mousePosition))
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                Close();
            }
        }
    }

    public void OpenSteamProfile()
    {
        // A Nil ID skips both the overlay and the message, and the menu still closes.
        if (playerSteamID != CSteamID.Nil)
        {
            if (SteamUtils.IsOverlayEnabled())
            {
                SteamFriends.ActivateGameOverlayToUser("steamid", playerSteamID); 
            }
            else
            {
                GUIManager.GetInstance().OpenMessageDialog("Steam overlay not available!", DialogType.OkMessage, null);
            }
        }
        Close();
    }

    public void KickPlayer()
    {
        if(GameManager.GetInstance() != null)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // Repeats the master-client and not-self checks from Open, so the button's
                // visibility alone does not decide.
                if (playerSteamID.m_SteamID != SteamUser.GetSteamID().m_SteamID && info != null)
                {
                    GameManager.GetInstance().KickPlayer(info.playerID);
                }
            }
        }

        Close();
    }

    public void MoveToTeam(PlayerPopupMoveTeamListElement element)
    {
        if (GameManager.GetInstance() != null && info != null)
        {
            // The target team index comes from the list element that was clicked.
            GameManager.GetInstance().SwitchPlayersTeamMidGame(info.playerID, element.data.teamIndex, true);
        }

        Close();
    }
}
