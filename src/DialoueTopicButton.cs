/*
 * A list entry for one dialogue topic: it shows the topic's button text, tints it on hover and
 * press, and on click tells the game GUI to discuss the topic's ID.
 */
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine;

public class DialoueTopicButton : MonoBehaviour, IDynamicListElement<DialogueTopic>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    internal DialogueTopic data;

    public TMP_Text text;

    public Color normalColor;
    public Color hoveredCOlor;
    public Color pressedColor;

    /// <summary>
    /// The selected flag is not used by this element.
    /// </summary>
    public void UpdateUI(DialogueTopic data, bool selected)
    {
        this.data = data;
        text.text = data.buttonText;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GUIManager.GetInstance().gameGUI.DiscussTopic(data.topicID);
        // The color returns to normal after a click, because the press tint set in OnPointerDown
        // would otherwise stay.
        text.color = normalColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        text.color = hoveredCOlor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        text.color = normalColor;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        text.color = pressedColor;
    }
}
