/*
 * One player row on the post-game score board: name with a host or disconnected prefix, rank icon,
 * avatar, and optional score, kill and death labels. Number labels are rewritten only when the
 * value differs from the one this row last showed. Right-click opens the player popup menu, and
 * hovering longer than HOVER_DURATION_THRESHOLD seconds opens the details card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PostGameScoreListPlayerElement : MonoBehaviour, IDynamicListElement<PlayerInfo>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    const float HOVER_DURATION_THRESHOLD = 0.5f;

    public Image rank;
    public Image avatar;
    public Text playerNameLabel;

    public Text scoreLabel;
    public Text killsLabel;
    public Text deathsLabel;

    PlayerInfo data;

    /// <summary>
    /// Last values written to the labels. They start at 0 and carry over when the row is reused for
    /// another player.
    /// </summary>
    int lastScore = 0;
    int lastKills = 0;
    int lastDeaths = 0;

    bool hovered = false;
    float hoverTimer = 0f;

    public void UpdateUI(PlayerInfo data, bool selected)
    {
        this.data = data;

        // The host prefix takes precedence over the disconnected prefix when both could apply.
        if (data.photonPlayer != null && data.photonPlayer.IsMasterClient)
        {
            playerNameLabel.text = Texts.GetText("UI.Room.HostLabel") + data.Name;
        }
        else if(data.disconnected)
        {
            playerNameLabel.text = Texts.GetText("UI.InGame.DisconnectedLabel") + data.Name;
        }
        else
        {
            playerNameLabel.text = data.Name;
        }

        int rankIndex = 0;
        object value = null;
        if (data.photonPlayer != null && data.photonPlayer.CustomProperties.TryGetValue("Rank", out value))
        {
            rankIndex = (int)value;
        }
        rank.sprite = GUIManager.GetInstance().rankImagesSmall[Mathf.Clamp(rankIndex, 0, 19)];

        avatar.sprite = Utilities.GetCachedPlayerAvatarImageSmall(data.steamID);

        // These labels are optional, so each one is null-checked.
        if(scoreLabel != null && lastScore != data.score)
        {
            lastScore = data.score;
            scoreLabel.text = data.score.ToString();
        }
        if (killsLabel != null && lastKills != data.killsTotal)
        {
            lastKills = data.killsTotal;
            killsLabel.text = data.killsTotal.ToString();
        }
        if (deathsLabel != null && lastDeaths != data.deathsTotal)
        {
            lastDeaths = data.deathsTotal;
            deathsLabel.text = data.deathsTotal.ToString();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            GUIManager.GetInstance().playerPopupMenu.Open(data.steamID, data);
        }
    }

    void Update()
    {
        if (hovered)
        {
            hoverTimer += Time.deltaTime;

            if(hoverTimer > HOVER_DURATION_THRESHOLD)
            {
                // Repeated on every frame past the threshold; the card skips the rebuild for the
                // same player.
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
