/*
 * Shows a small card with a player's Steam name, rank icon, rank title and avatar, placed at the
 * mouse and kept inside its parent rectangle. Open does the work only for a player other than the
 * one already shown, so callers can call it every frame while hovering. Close hides the card and
 * clears the player so the same one can be opened again. Update polls the avatar cache each frame
 * while the card is active, since the image may arrive after opening.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;


public class PlayerDetailsPopup : MonoBehaviour
{
    public PlayerInfo data;

    public Image rank;
    public Text rankName;
    public Image avatar;
    public Text playerName;

    Sprite tmpAvatar;

    void Awake()
    {
        // The sprite set in the prefab is kept as a placeholder, shown until the cached avatar is
        // found.
        tmpAvatar = avatar.sprite;
    }

    public void Open(PlayerInfo data)
    {
        if(this.data != data && data.photonPlayer != null)
        {
            gameObject.SetActive(true);

            this.data = data;

            playerName.text = SteamFriends.GetFriendPersonaName(data.steamID);

            int rankIndex = 0;
            object value = null;
            if(data.photonPlayer != null && data.photonPlayer.CustomProperties.TryGetValue("Rank", out value))
            {
                rankIndex = (int)value;
            }
            
            // Icons cover indices 0 to 19. A rank of 25 uses icon 19, and the branch below shows
            // the Rank_19 title with {RANK} replaced by 26.
            rank.sprite = GUIManager.GetInstance().rankImagesSmall[Mathf.Clamp(rankIndex, 0, 19)];
            if(rankIndex > 18)
            {
                rankName.text = Texts.GetText("UI.Generic.RankNames.Rank_19").Replace("{RANK}", (rankIndex + 1).ToString());
            }
            else
            {
                rankName.text = Texts.GetText("UI.Generic.RankNames.Rank_" + rankIndex);
            }
            

            avatar.sprite = tmpAvatar;

            // Called once directly so an avatar already in the cache replaces the placeholder
            // before the next frame.
            Update();

            RectTransform myRectTransform = (RectTransform)transform;
            Rect parentRect = ((RectTransform)myRectTransform.parent).rect;

            myRectTransform.position = Input.mousePosition;
            Vector3 tmpPos = myRectTransform.anchoredPosition;
            Rect myRect = new Rect(tmpPos.x, tmpPos.y, myRectTransform.rect.width, myRectTransform.rect.height);

            if (myRect.x < 0)
            {
                myRect.x = 0;
            }
            // Example: in an 800-wide parent, a 200-wide card at x 700 moves to 600. The
            // right-edge check runs last, so it decides for a card wider than the parent.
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
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);

        data = null;
    }

    void Update()
    {
        Sprite sprite = Utilities.GetCachedPlayerAvatarImageMedium(data.steamID);
        if (sprite != null)
        {
            avatar.sprite = sprite;
        }
    }
}
