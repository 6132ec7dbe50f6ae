/*
 * Marks a drop target: whatever is dropped here, the current screen's HandleDrop receives this
 * object's receiver location.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class DropReceiver : MonoBehaviour, IDropHandler
{
    public DragLocation receiver;
    public void OnDrop(PointerEventData eventData)
    {
        GUIManager.GetInstance().currentScreen.HandleDrop(receiver);
    }
}
