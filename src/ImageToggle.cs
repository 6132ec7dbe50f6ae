/*
 * Swaps the sprite of target to show a toggle: the hovered sprite while the pointer is over it, if
 * one is set, and otherwise the on or off sprite from isOn. Clicking a toggle that is off turns it
 * on and calls SetOnState(false) on every other member of radioGroup, which gives radio-button
 * behaviour. A click on a toggle that is already on leaves it on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ImageToggle : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	private void Start()
	{
		this.UpdateUI();
	}

	public void SetOnState(bool isOn)
	{
		this.isOn = isOn;
		this.UpdateUI();
	}

	public void UpdateUI()
	{
		// Hover takes priority over isOn only when hoveredImage is assigned.
		if (this.hovered && this.hoveredImage != null)
		{
			this.target.sprite = this.hoveredImage;
			return;
		}
		this.target.sprite = ((!this.isOn) ? this.offImage : this.onImage);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Fires on every click with any mouse button, before the on state is checked.
		if (this.OnClickEvent != null)
		{
			this.OnClickEvent.Invoke(eventData);
		}
		if (!this.isOn)
		{
			this.isOn = true;
			// Any button turns the toggle on, but onTurnOnEvent is raised only for a left click.
			if (this.onTurnOnEvent != null && eventData.button == PointerEventData.InputButton.Left)
			{
				this.onTurnOnEvent.Invoke(eventData);
			}
			// radioGroup is dereferenced unconditionally here, so it has to be assigned, even if
			// empty. An entry equal to this toggle is skipped.
			for (int i = 0; i < this.radioGroup.Length; i++)
			{
				if (this.radioGroup[i] != this)
				{
					this.radioGroup[i].SetOnState(false);
				}
			}
		}
		this.UpdateUI();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.hovered = true;
		this.UpdateUI();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.hovered = false;
		this.UpdateUI();
	}

	public bool isOn;

	public Image target;

	public Sprite offImage;

	public Sprite onImage;

	public Sprite hoveredImage;

	private bool hovered;

	public ImageToggle[] radioGroup;

	[FormerlySerializedAs("rightClickEvent")]
	public EventForwarder OnClickEvent;

	public EventForwarder onTurnOnEvent;
}
