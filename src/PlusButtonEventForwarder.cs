/*
 * Relays pointer enter, exit and down on a plus button to three trigger events assigned in the
 * inspector, so handlers that take BaseEventData can be hooked to them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlusButtonEventForwarder : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public EventTrigger.TriggerEvent onClickEvent;
    public EventTrigger.TriggerEvent onMouseEnterEvent;
    public EventTrigger.TriggerEvent onMouseExitEvent;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        onMouseEnterEvent.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onMouseExitEvent.Invoke(eventData);
    }

    /// <summary>
    /// onClickEvent fires on pointer down, not on release.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        onClickEvent.Invoke(eventData);
    }
}
