/*
 * Shows one player in a room's team list: the name, with a host prefix for the master client,
 * ready and map-download icons, rank and avatar, and a role line for players on a team. UpdateUI
 * binds the PlayerInfo and hides the row for disconnected players. A right click opens the player
 * popup menu, and hovering for more than half a second opens the details popup, which leaving
 * closes again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#pragma warning disable 0618

public class RoomTeamListPlayerElement : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    internal PlayerInfo playerInfo;

    public Text playerName;
    public Image ready;
    public Image downloadingMap;
    public Transform roleRow;
    public Text roleName;
    public Transform roleChangeButton;
    public Image rank;
    public Image avatar;
    
    private bool hovered;
    private float hoverTimer;

    public void UpdateUI(PlayerInfo info)
    {
        playerInfo = info;

        if (info.disconnected)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        if (info.photonPlayer != null && info.photonPlayer.IsMasterClient)
        {
            playerName.text = Texts.GetText("UI.Room.HostLabel") + info.Name;
        }
        else
        {
            playerName.text = info.Name;
        }

        // Ready shows only once the map has fully loaded (progress 100); below that, the
        // downloading icon shows instead.
        ready.gameObject.SetActive(info.ready && info.mapLoadProgress == 100);
        downloadingMap.gameObject.SetActive(info.mapLoadProgress < 100);

        int rankInt = 0;
        object rankValue = null;

        if (info.photonPlayer != null && info.photonPlayer.CustomProperties.TryGetValue("Rank", out rankValue))
        {
            // The rank comes from the Photon player's "Rank" custom property, defaults to 0 and is
            // clamped to 0–19 to index the small rank images, e.g. 25 shows image 19.
            rankInt = (int)rankValue;
        }

        rank.sprite = GUIManager.GetInstance().rankImagesSmall[Mathf.Clamp(rankInt, 0, 19)];
        avatar.sprite = Utilities.GetCachedPlayerAvatarImageSmall(info.steamID);

        string roleNameStr = string.Empty;
            
        // A negative team means the player has no team, so the role row is hidden.
        if (info.team >= 0)
        {
            var teamData = GameManager.GetInstance().GetCurrentMapData().teams[info.team];

            roleRow.gameObject.SetActive(teamData.roles.Count > 0);
            // Only the local player's own row shows the role change button, and only when the team
            // has roles.
            roleChangeButton.gameObject.SetActive(teamData.roles.Count > 0 && PhotonNetwork.player == info.photonPlayer);

            if (info.role == -1)
            {
                roleNameStr = teamData.roleRequired ? Texts.GetText("UI.Room.AutoAssignTeamNameLabel") : Texts.GetText("UI.Room.NoRoleLabel");
            }
            else
            {
                roleNameStr = teamData.roles[info.role].roleName;
            }

            // Builds e.g. "Scout(2/4)" for a role with 2 players and a limit of 4; an unassigned
            // role or a negative limit leaves out the "/limit" part, as in "Scout(2)".
            roleNameStr = roleNameStr + "(" + GameManager.GetInstance().GetPlayersInTeamRole(info.team, info.role).Count;

            if (info.role >= 0 && teamData.roles[info.role].playerLimit >= 0)
            {
                roleNameStr = roleNameStr + "/" + teamData.roles[info.role].playerLimit;
            }

            roleNameStr = roleNameStr + ")";

            roleName.text = roleNameStr;
        }
        else
        {
            roleRow.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
            GUIManager.GetInstance().playerPopupMenu.Open(playerInfo.steamID, playerInfo);
    }

    private void Update()
    {
        if (hovered)
        {
            hoverTimer += Time.deltaTime;
            // Once past the threshold, Open is called again on every frame until the pointer
            // leaves.
            if (hoverTimer > 0.5f)
            {
                GUIManager.GetInstance().playerDetails_Popup.Open(playerInfo);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
        // Resetting the timer makes the next hover wait the full half second again.
        hoverTimer = 0f;
        GUIManager.GetInstance().playerDetails_Popup.Close();
    }
}
