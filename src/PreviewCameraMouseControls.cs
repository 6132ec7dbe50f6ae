/*
 * Passes drag and scroll events on the preview area to the character editor, which does all the
 * handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PreviewCameraMouseControls : MonoBehaviour, IDragHandler, IScrollHandler
{
    public CharacterEditorUI charEditor;

    public void OnDrag(PointerEventData eventData)
    {
        charEditor.PreviewDrag(eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
        charEditor.PreviewScroll(eventData);
    }
}
