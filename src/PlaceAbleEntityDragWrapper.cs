/*
 * Wraps an item, character or entity for dragging; each constructor sets only its own field.
 * GetImage prefers the character's cached face preview, then the item image, and otherwise returns
 * null.
 */
using UnityEngine;

public class PlaceAbleEntityDragWrapper
{
	public PlaceAbleEntityDragWrapper(ItemData item)
	{
		this.itemData = item;
	}

	public PlaceAbleEntityDragWrapper(CharacterData charData)
	{
		this.charData = charData;
	}

	public PlaceAbleEntityDragWrapper(Entity entity)
	{
		this.entity = entity;
	}

	public Texture2D GetImage()
	{
		if (this.charData != null)
		{
			return GUIManager.GetInstance().GetFaceCache().GetCachedPreview(this.charData, true);
		}
		if (this.itemData != null)
		{
			return this.itemData.GetImage();
		}
		return null;
	}

	public ItemData itemData;
	public CharacterData charData;
	public Entity entity;
}
