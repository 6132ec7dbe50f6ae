/*
 * Shows one player row on the scoreboard. UpdateUI sets the name with a host or disconnected
 * prefix, the rank icon and the avatar. It caches the last score, kills and alive count so those
 * labels are rewritten only when a value changes. A right-click opens the player popup menu.
 * Hovering for over half a second opens the details popup, and leaving resets the timer and closes
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScoreListPlayerElement : MonoBehaviour, IDynamicListElement<PlayerInfo>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image rank;
    public Image avatar;
    public Text playerNameLabel;
    public Text scoreLabel;
    public Text killsLabel;
    public Text aliveLabel;
    public Text deadLabel;
    public Color aliveTextColor;
    public Color deadTextColor;
    private PlayerInfo data;
    /// <summary>
    /// lastScore and lastKills start at 0, so a player who still has 0 never triggers a write and
    /// those labels keep their prefab text until the value changes.
    /// </summary>
    int lastScore;
    int lastKills;
    /// <summary>
    /// Counts are never negative, so -1 makes the first call always apply the alive/dead styling.
    /// </summary>
    int lastAlive = -1;
    bool hovered;
    float hoverTimer;

    public void UpdateUI(PlayerInfo data, bool selected)
    {
        this.data = data;
        // The host prefix takes precedence over the disconnected prefix.
        if (data.photonPlayer != null && data.photonPlayer.IsMasterClient)
        {
            playerNameLabel.text = Texts.GetText("UI.Room.HostLabel") + data.Name;
        }
        else if (data.disconnected)
        {
            playerNameLabel.text = Texts.GetText("UI.InGame.DisconnectedLabel") + data.Name;
        }
        else
        {
            playerNameLabel.text = data.Name;
        }
        int rankID = 0;
        object rankObj = null;
        // A missing Rank property leaves rank 0. The value is clamped to 0..19 before indexing, so
        // a rank of 25 uses index 19.
        if (data.photonPlayer != null && data.photonPlayer.CustomProperties.TryGetValue("Rank", out rankObj))
        {
            rankID = (int)rankObj;
        }

        rank.sprite = GUIManager.GetInstance().rankImagesSmall[Mathf.Clamp(rankID, 0, 19)];
        avatar.sprite = Utilities.GetCachedPlayerAvatarImageSmall(data.steamID);
        if (scoreLabel != null && lastScore != data.score)
        {
            lastScore = data.score;
            scoreLabel.text = data.score.ToString();
        }
        if (killsLabel != null && lastKills != data.kills)
        {
            lastKills = data.kills;
            killsLabel.text = data.kills.ToString();
        }
        int aliveCount = 0;
        for (int i = 0; i < data.units.Count; i++)
        {
            if (data.units[i].IsAlive())
            {
                aliveCount++;
            }
        }
        // The whole styling block depends on a change in the alive count. For example, 0 of 3
        // alive shows "0/3", swaps to the dead label, uses the dead colour and greys the avatar.
        if (aliveLabel != null && lastAlive != aliveCount)
        {
            lastAlive = aliveCount;
            aliveLabel.text = aliveCount + "/" + data.units.Count;
            deadLabel.gameObject.SetActive(aliveCount == 0);
            aliveLabel.gameObject.SetActive(aliveCount > 0);
            playerNameLabel.color = aliveCount > 0 ? aliveTextColor : deadTextColor;
            scoreLabel.color = aliveCount > 0 ? aliveTextColor : deadTextColor;
            killsLabel.color = aliveCount > 0 ? aliveTextColor : deadTextColor;
            avatar.color = aliveCount > 0 ? Color.white : Color.grey;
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
            // Once past 0.5 seconds, Open is called again every frame while the hover lasts.
            if (hoverTimer > 0.5f)
            {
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
        hoverTimer = 0;
        GUIManager.GetInstance().playerDetails_Popup.Close();
    }
}
