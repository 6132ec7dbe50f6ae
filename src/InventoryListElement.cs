/*
 * Draws one slot of a scrolling item list and turns pointer input on that slot into drag-and-drop
 * and click events. UpdateUI stores the item, then sets the icon, stack count, price, uses bar and
 * rank lock from the item and from the GUIManager's current screen. The drag handlers pass the
 * stored item to the current screen's StartDrag, UpdateDrag, HandleDrop and EndDrag, so UpdateUI
 * must have run before a drag begins. Clicks and presses are only passed on through two
 * serializable events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Made serializable as a concrete subclass so listeners taking BaseEventData can be wired in the
/// Inspector.
/// </summary>
[System.Serializable]
public class EventForwarder : UnityEngine.Events.UnityEvent<BaseEventData>
{
}

public class InventoryListElement : MonoBehaviour, IDynamicListElement<Item>, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler
{
    internal Item item;
    public RawImage image;
    public Text amount;
    public Text cost;
    public Image remainingUses;
    public Image lockedIcon;
    public bool validateRank = false;
    public bool draggable;
    public DragLocation dragSource;
    public bool showTotalAmount = false;
    public Skill skillSlotSkill;

    public EventForwarder onClick;
    public EventForwarder onMouseDown;

    public void UpdateUI(Item item, bool selected)
    {
        this.item = item;
        if (item != null)
        {
            if (image != null)
            {
                image.gameObject.SetActive(true);
                image.texture = item.GetImage();
                //now if we are getting items for the armory, we should check agaist that inventory and
                //see if we can actually build the thing aka
                if (dragSource == DragLocation.Armory)
                {
                    // In the armory, the icon is tinted red for any result other than CanUse from
                    // the edited character's check, and reset to white otherwise.
                    ItemUseValidation useable = GUIManager.GetInstance().GetEditedCharacter().CanUseItem(item.itemData);
                    if (useable != ItemUseValidation.CanUse)
                    {
                        image.color = Color.red;
                    }
                    else
                    {
                        image.color = Color.white;
                    }
                }
            }
            // With showTotalAmount set and the item in a container, the count is the container's
            // total for that item rather than this stack's amount; with no container it falls back
            // to the stack.
            int amountOfItem = showTotalAmount && (item.container != null) ? item.container.GetAmountOfItem(item) : item.GetAmount();

            // A count of 1 or less hides the label, so a single item shows no "x1".
            if (amount != null && amountOfItem > 1)
            {
                amount.gameObject.SetActive(true);
                amount.text = "x" + amountOfItem;
            }
            else if (amount != null)
            {
                amount.gameObject.SetActive(false);
            }

            // Armory shows the item's total point cost, for example 12.5 as "12.5 pt"; in-game it
            // shows a price only while the open container is a trader.
            if (cost != null && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.armory)
            {
                cost.gameObject.SetActive(true);
                cost.text = item.GetTotalCost().ToString("0.#") + " pt";
            }
            else if (cost != null && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame && GUIManager.GetInstance().gameGUI.container != null && GUIManager.GetInstance().gameGUI.container.isTrader)
            {
                cost.gameObject.SetActive(true);
                // Items already in the trader's container are priced at the sell percent of their
                // unit cost, for example 10 at 50 gives "$ 5"; other items use the buy percent of
                // their total cost.
                if (item.container == GUIManager.GetInstance().gameGUI.container)
                {
                    cost.text = "$ " + (item.itemData.collectibleProps.costPerUnit * GUIManager.GetInstance().gameGUI.container.sellPricePercent / 100f).ToString("0.#");
                }
                else
                {
                    cost.text = "$ " + (item.GetTotalCost() * GUIManager.GetInstance().gameGUI.container.buyPricePercent / 100f).ToString("0.#");
                }
            }
            else if (cost != null)
            {
                cost.gameObject.SetActive(false);
            }
            if (remainingUses != null)
            {
                remainingUses.gameObject.SetActive(item.itemData.itemType == ItemType.SkillItem);
                remainingUses.fillAmount = item.GetRemainingUses() / item.itemData.skillItemProperties.numberOfUses;
            }
            // This runs after the cost step so a locked item can hide the price just shown.
            if (validateRank)
            {
                ValidateRank();
            }

        }
        else
        {
            if (image != null)
            {
                image.gameObject.SetActive(false);
            }
            if (amount != null)
            {
                amount.gameObject.SetActive(false);
            }
            if (cost != null)
            {
                cost.gameObject.SetActive(false);
            }
            if (remainingUses != null)
            {
                remainingUses.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Compares the player's Rank stat with the item's required rank and shows the lock when it
    /// falls short; needs a non-null item and an assigned lockedIcon.
    /// </summary>
    public void ValidateRank()
    {
        int playerRank = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank);
        int itemRankRequired = AssetDB.GetInstance().balanceData.GetRequiredRank(item.itemData.assetID);

        if (playerRank < itemRankRequired)
        {
            lockedIcon.gameObject.SetActive(true);
            if (cost != null)
            {
                cost.gameObject.SetActive(false);
            }
        }
        else
        {
            lockedIcon.gameObject.SetActive(false);
        }


    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only a left-button drag starts; the other handlers check just draggable.
        if (draggable && eventData.button == PointerEventData.InputButton.Left)
        {
            GUIManager.GetInstance().currentScreen.StartDrag(image.rectTransform, item, dragSource, null);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (draggable)
        {
            GUIManager.GetInstance().currentScreen.UpdateDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Releasing in-game away from any GUI drops the item on the floor, then clears input axes
        // and buttons for the frame.
        if (draggable && GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame && ! GUIManager.GetInstance().IsMouseOverGUI())
        {
            GUIManager.GetInstance().currentScreen.HandleDrop(DragLocation.Floor, null);

            Input.ResetInputAxes();
        }
        // EndDrag follows any floor drop, so the drag is always closed on release.
        if (draggable)
        {
            GUIManager.GetInstance().currentScreen.EndDrag();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        onMouseDown.Invoke(eventData);
    }
}
