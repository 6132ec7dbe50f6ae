/*
 * Shows one buildable item in a dynamic list: UpdateUI stores the item, shows its image and a
 * total count, and the two pointer handlers pass click and press events on to their forwarders.
 * The count adds the amounts of every other buildable in the same container that shares the item's
 * constructible type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BuildWidgetItem : MonoBehaviour, IDynamicListElement<Item>, IPointerClickHandler, IPointerDownHandler
{
	internal Item item;

	public RawImage image;

	public Text amount;

	public EventForwarder onClick;

	public EventForwarder onMouseDown;

	public void UpdateUI(Item item, bool selected)
	{
		this.item = item;
		if (item != null)
		{
			if (this.image != null)
			{
				this.image.gameObject.SetActive(true);
				this.image.texture = item.GetImage();
			}
			// For example, 3 of this item plus another stack of 2 of the same type gives "x5". A
			// total of 1 hides the label. The InstanceEquals check keeps this item from being
			// counted twice.
			int totalAmount = item.GetAmount();
			if (item.container != null)
			{
				foreach (Item otherItem in item.container.GetItemsOfType(ItemType.Buildable, false))
				{
					if (!item.InstanceEquals(otherItem) && item.itemData.constructibleProperties.constructibleType == otherItem.itemData.constructibleProperties.constructibleType)
					{
						totalAmount += otherItem.GetAmount();
					}
				}
			}
			if (this.amount != null && totalAmount > 1)
			{
				this.amount.gameObject.SetActive(true);
				this.amount.text = "x" + totalAmount.ToString();
			}
			else if (this.amount != null)
			{
				this.amount.gameObject.SetActive(false);
			}
		}
		else
		{
			if (this.image != null)
			{
				this.image.gameObject.SetActive(false);
			}
			if (this.amount != null)
			{
				this.amount.gameObject.SetActive(false);
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		this.onClick.Invoke(eventData);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.onMouseDown.Invoke(eventData);
	}
}
