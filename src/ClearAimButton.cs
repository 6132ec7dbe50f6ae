/*
 * A right-button click and the end of a right-button drag both invoke clickEvent with Limb.none.
 * The empty OnDrag makes this object a drag target, which Unity needs before it sends OnEndDrag
 * here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClearAimButton : MonoBehaviour, IPointerClickHandler, IDragHandler, IEndDragHandler
{
    public AimEvent clickEvent;

    public void OnDrag(PointerEventData eventData) { }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
            clickEvent.Invoke(Limb.none);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
            clickEvent.Invoke(Limb.none);
    }
}
