/*
 * One row of an ammo picker, filled through IDynamicListElement.UpdateUI with an Item. Pressing
 * the row reports its item to the owning InGameHandSlot, and hovering turns a highlight on and
 * off.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AmmoListElement : MonoBehaviour, IDynamicListElement<Item>, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public InGameHandSlot parent;
	internal Item item;
	public RawImage itemImage;
	public Text nameLabel;
	public Image selection;
	public Image highlight;

	/// <summary>
	/// Stores the item so a later press reports this same item. The selection marker shows only for
	/// the selected entry.
	/// </summary>
	public void UpdateUI(Item item, bool selected)
	{
		this.item = item;
		itemImage.texture = item.GetImage();
		selection.gameObject.SetActive(selected);
		nameLabel.text = item.itemData.GetAmmoShortName();
	}

	/// <summary>
	/// Fires on press, not on release.
	/// </summary>
	public void OnPointerDown (PointerEventData eventData)
	{
		parent.AmmoPickerClick(item);
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		highlight.gameObject.SetActive(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		highlight.gameObject.SetActive(false);
	}
}
