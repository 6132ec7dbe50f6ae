/*
 * Tints the dragged item's image red when the pointer enters an inventory slot that cannot hold
 * it, and resets the tint to white when the pointer leaves. On enter, the sibling DropReceiver's
 * receiver is mapped to a slot, and the dragged item's type is checked against it. The dragged
 * object and its image both come from the GUI manager's current screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArmorySlotDropValidator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private DropReceiver dropReceiver;

    private void Awake()
    {
        // The DropReceiver must be on the same GameObject, because its receiver identifies which
        // slot this is.
        dropReceiver = GetComponent<DropReceiver>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {     
        InventorySlot inventorySlot = Utilities.DragSourceToInvSlot(dropReceiver.receiver);

        // The as cast yields null when nothing is dragged or the object is not an Item, and then
        // no tint is applied.
        Item validate = GUIManager.GetInstance().currentScreen.draggedObject as Item;

        bool valid = true;
        if (validate != null)
        {
            // The Armor slot needs Armor, and both hand slots need Weapon; any other slot accepts
            // every item type.
            if (inventorySlot == InventorySlot.Armor && validate.itemData.itemType != ItemType.Armor)
                valid = false;

            if (inventorySlot == InventorySlot.Hand1 && validate.itemData.itemType != ItemType.Weapon)
                valid = false;

            if (inventorySlot == InventorySlot.Hand2 && validate.itemData.itemType != ItemType.Weapon)
                valid = false;

            if (!valid)
            {
                AddValidationEffect();
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        RemoveValidationEffect();
    }
     
    private void AddValidationEffect()
    {
        GUIManager.GetInstance().currentScreen.draggedImageRect.GetComponentInChildren<RawImage>().color = Color.red;
    }

    private void RemoveValidationEffect()
    {
        // Exiting when no dragged image rect exists does nothing.
        if (GUIManager.GetInstance().currentScreen.draggedImageRect != null)
            GUIManager.GetInstance().currentScreen.draggedImageRect.GetComponentInChildren<RawImage>().color = Color.white;
    }
}
