/*
 * Clicking this object makes its descriptionID the selected description in both the character
 * editor UI and the game UI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShowCharEditorDescriptionOnClick : MonoBehaviour, IPointerClickHandler
{
    public string descriptionID;

    public void OnPointerClick(PointerEventData eventData)
    {
        CharacterEditorUI.currentSelectedDecriptionID = descriptionID;
        GameUI.currentSelectedDecriptionID = descriptionID;
    }
}
