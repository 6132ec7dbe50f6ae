/*
 * Drives one row of a character list. UpdateUI paints the name, validation badges, background,
 * portrait, selection frame and text color from its inputs. The drag handlers hand a drag of this
 * row to the current screen, together with the row's character and dragSource. The screen owns the
 * drag: StartDrag gets the background's RectTransform and the data, UpdateDrag follows the
 * pointer, and EndDrag finishes it, so for one gesture the calls arrive in that order.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public DragLocation dragSource;

    /// <summary>
    /// The last character shown here; comparing against it lets repeated UpdateUI calls for the
    /// same character skip revalidation.
    /// </summary>
    internal CharacterData characterData;
    public Text nameLabel;
    public Image background;
    public RawImage image;

    public Image selectionFrame;
    public Image invalid;
    public Image locked;

    public Color normalTextColor;
    public Color inSquadTextColor;
    public Color invalidTextColor;

    /// <summary>
    /// The name and badges refresh only when a different character is passed in, while the
    /// background, portrait, frame and text color refresh on every call.
    /// </summary>
    public void UpdateUI(CharacterData characterData, Sprite background, Texture2D image, bool selected, bool inSquad)
    {
        if (this.characterData != characterData)
        {
            this.characterData = characterData;
            nameLabel.text = characterData.name;

            string invalidMessage;
            // Validate picks the badge: None hides both, RankLocked shows only the lock, and any
            // other error shows only the invalid mark.
            CharacterValidationError err = characterData.Validate(out invalidMessage);
            if (err == CharacterValidationError.None)
            {
                invalid.gameObject.SetActive(false);
                locked.gameObject.SetActive(false);
            }
            else if (err == CharacterValidationError.RankLocked)
            {
                locked.gameObject.SetActive(true);
                invalid.gameObject.SetActive(false);
            }
            else
            {
                locked.gameObject.SetActive(false);
                invalid.gameObject.SetActive(true);
                nameLabel.color = invalidTextColor;
            }
        }

        // A null sprite hides the background image rather than showing it empty.
        if (background == null)
        {
            this.background.enabled = false;
        }
        else
        {
            this.background.enabled = true;
            this.background.sprite = background;
        }

        this.image.texture = image;

        selectionFrame.gameObject.SetActive(selected);

        nameLabel.color = inSquad ? inSquadTextColor : normalTextColor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only a left-button drag starts a drag, but OnDrag and OnEndDrag pass events to the
        // screen whatever the button.
        if (eventData.button == PointerEventData.InputButton.Left)
            GUIManager.GetInstance().currentScreen.StartDrag(background.rectTransform, characterData, dragSource);
    }

    public void OnDrag(PointerEventData eventData)
    {
        GUIManager.GetInstance().currentScreen.UpdateDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GUIManager.GetInstance().currentScreen.EndDrag();
    }
}
