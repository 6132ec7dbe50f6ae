/*
 * One player row in the status list: host prefix, rank icon, small avatar, a localized status line
 * and a kick button for the host. UpdateUI refreshes everything from the PlayerInfo on each call
 * and hides the row when there is no Photon player. Right-click opens the player popup menu.
 * Hovering longer than HOVER_DURATION_THRESHOLD opens the details card, and leaving resets the
 * timer and closes the card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerStatusListElement : MonoBehaviour, IDynamicListElement<PlayerInfo>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Seconds of continuous hover before the details card opens.
    /// </summary>
    const float HOVER_DURATION_THRESHOLD = 0.5f;

    internal PlayerInfo data;
    
    public Image rank;
    public Image avatar;
    public Text playerName;
    public Text status;
    public Button kickButton;

    public Image background;

    bool hovered = false;
    float hoverTimer = 0f;

	public void UpdateUI(PlayerInfo data, bool selected)
	{
        this.data = data;

        if (data.photonPlayer != null && data.photonPlayer.IsMasterClient)
        {
            playerName.text = Texts.GetText("UI.Room.HostLabel") + data.Name;
        }
        else
        {
            playerName.text = data.Name;
        }
        
        int rankIndex = 0;
        object value = null;
        if (data.photonPlayer != null && data.photonPlayer.CustomProperties.TryGetValue("Rank", out value))
        {
            rankIndex = (int)value;
        }
        // Rank comes from the Photon custom property. A missing value gives 0, and every value is
        // clamped to the 0 to 19 icon range.
        rank.sprite = GUIManager.GetInstance().rankImagesSmall[Mathf.Clamp(rankIndex, 0, 19)];

        avatar.sprite = Utilities.GetCachedPlayerAvatarImageSmall(data.steamID);

        string statusString = null;

        switch (data.status)
        {
            case PlayerStatus.InLobby:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.InLobby");
                break;
            case PlayerStatus.PickingSquad:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.PickingSquad");
                break;
            case PlayerStatus.LoadingMap:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.LoadingMap");
                // Appends the load percentage, e.g. " (45%)" for a mapLoadProgress of 45.
                statusString += " (" + data.mapLoadProgress + "%)";
                break;
            case PlayerStatus.Ready:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.Ready");
                break;
            case PlayerStatus.Spawning:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.Spawning");
                break;
            case PlayerStatus.Playing:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.Playing");
                break;
            case PlayerStatus.LateJoining:
                statusString = Texts.GetText("UI.InGame.Scoreboard.Status.LateJoining");
                break;
        }

        // A status with no case above leaves the text null.
        status.text = statusString;

        // Disconnected replaces whatever status was chosen above.
        if(data.disconnected)
        {
            status.text = Texts.GetText("UI.InGame.Scoreboard.Status.Disconnected");
        }

        // Shown only to the master client, and only on rows of other players who are still
        // connected.
        kickButton.gameObject.SetActive(PhotonNetwork.isMasterClient && !data.disconnected && data.photonPlayer != null && data.photonPlayer != PhotonNetwork.player);

        this.gameObject.SetActive(data.photonPlayer != null);
	}

    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            GUIManager.GetInstance().playerPopupMenu.Open(data.steamID, this.data);
        }
    }

    void Update()
    {
        if (hovered)
        {
            hoverTimer += Time.deltaTime;

            if (hoverTimer > HOVER_DURATION_THRESHOLD)
            {
                // Called on every frame once the threshold is passed; the card skips repeat calls
                // for the player it already shows.
                GUIManager.GetInstance().playerDetails_Popup.Open(data);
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
        hoverTimer = 0f;
        GUIManager.GetInstance().playerDetails_Popup.Close();
    }
}
