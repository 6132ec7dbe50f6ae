/*
 * A clickable body-part target for aiming. Pointer enter and exit switch the hover colouring. A
 * left click raises clickEvent with this button's limb; a right click, or a drag ended with the
 * right button, raises it with Limb.none. The owner sets the selected and enabled state through
 * UpdateUI, and hover changes call it again with the stored values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Serializable so the inspector can hook up listeners that receive a Limb.
/// </summary>
[System.Serializable]
public class AimEvent : UnityEngine.Events.UnityEvent<Limb> {}

public class AimBoyButton : MonoBehaviour, 
IPointerEnterHandler, 
IPointerExitHandler,
IPointerClickHandler,
IDragHandler,
IEndDragHandler
{
	public Image[] bodyPartImage;
	public Image[] outlineImage;
	public Image[] crosshairImage;
	public Color normalColor;
	public Color hoveredColor;
	public Color disabledColor;
	bool hovered;
	bool selected;
	bool aimEnabled;
	[EnumFlags]
	public Limb limb;
	public AimEvent clickEvent;

	/// <summary>
	/// Hover colour applies only when the button is enabled and hovered. Otherwise it uses the
	/// normal colour when enabled and the disabled colour when not. Outline and crosshair show only
	/// when the button is both enabled and selected.
	/// </summary>
	public void UpdateUI(bool selected, bool enabled)
	{
		this.selected = selected;
		this.aimEnabled = enabled;
		for(int i = 0; i < bodyPartImage.Length; i ++)
		{
			bodyPartImage[i].color = aimEnabled && hovered ? hoveredColor : aimEnabled ? normalColor : disabledColor;
		}
		for(int i = 0; i < outlineImage.Length; i ++)
		{
			outlineImage[i].gameObject.SetActive(aimEnabled && selected);
		}
		for(int i = 0; i < crosshairImage.Length; i ++)
		{
			crosshairImage[i].gameObject.SetActive(aimEnabled && selected);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hovered = true;
		UpdateUI(selected, aimEnabled);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hovered = false;
		UpdateUI(selected, aimEnabled);
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		if(eventData.button == PointerEventData.InputButton.Left)
		{
			clickEvent.Invoke(limb);
		}
		else if(eventData.button == PointerEventData.InputButton.Right)
		{
			clickEvent.Invoke(Limb.none);
		}
	}

	/// <summary>
	/// Left empty on purpose: Unity's event system sends OnEndDrag only to objects that handle
	/// drag.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
	}

	/// <summary>
	/// A drag past the threshold stops the release from counting as a click, so a right-button drag
	/// clears the aim here instead.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData)
	{
		if(eventData.button == PointerEventData.InputButton.Right)
		{
			clickEvent.Invoke(Limb.none);
		}
	}
}
