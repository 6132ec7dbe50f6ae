/*
 * Shows one character as a list entry: its name, its portrait texture, an optional background
 * sprite, a selection frame and a lock icon. Left-button drags of the entry are forwarded to the
 * GUI manager's current screen. That screen starts the drag with the background's rect, the bound
 * character and the dragSource set on this component, then receives each move and the end of the
 * drag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RecruitListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public DragLocation dragSource;

    /// <summary>
    /// Compared by reference in UpdateUI to decide whether the name label needs rewriting, and
    /// handed to StartDrag as the dragged payload.
    /// </summary>
    internal CharacterData characterData;

    public Text nameLabel;
    public Image background;
    public RawImage image;
    public Image selectionFrame;
    public Image locked;

    public Color normalTextColor;
    public Color inSquadTextColor;
    public Color invalidTextColor;

    /// <summary>
    /// The name is set only when a different character is bound; the lock icon and the name colour
    /// follow inSquad on every call.
    /// </summary>
    public void UpdateUI(CharacterData characterData, Sprite background, Texture2D image, bool selected, bool inSquad)
    {
        if (this.characterData != characterData)
        {
            this.characterData = characterData;
            nameLabel.text = characterData.name;
        }
        locked.gameObject.SetActive(inSquad);

        // A null sprite hides the background image; RecruitMasterUI passes null whenever portraits
        // are shown.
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
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            GUIManager.GetInstance().currentScreen.StartDrag(background.rectTransform, characterData, dragSource);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Moves and the drag end are forwarded whatever button is held, because only OnBeginDrag
        // checks for the left button.
        GUIManager.GetInstance().currentScreen.UpdateDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GUIManager.GetInstance().currentScreen.EndDrag();
    }
}
