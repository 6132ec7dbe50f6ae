/*
 * One decoration row in the character editor. UpdateUI stores its ID, sets a localized label and
 * sets the toggle. A click asks the current screen, cast to CharacterEditorUI, to toggle that
 * decoration, and the toggle's shown state comes back only through UpdateUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DecorationListElement : MonoBehaviour, IDynamicListElement<DecorationID>, IPointerClickHandler
{
    public Toggle toggle;
    public Text label;
    DecorationID decorID;

    public void UpdateUI(DecorationID decorID, bool enabled)
    {
        this.decorID = decorID;
        label.text = Texts.GetText("UI.CharacterEditor.Decorations." + decorID);
        toggle.isOn = enabled;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ((CharacterEditorUI)GUIManager.GetInstance().currentScreen).ToggleDecoration(decorID);
    }
}
