/*
 * Tracks a networked character's carried items as a list of stacks and a five-entry slot array. It
 * also keeps melee and push-kick fallback items that refill empty hand slots. Add stacks or
 * appends items and pulls loose ammo out of weapons. Remove splits units off a stack, and Equip
 * moves items between the list and slots. LoadInventory builds this state from ItemRef
 * descriptions. Synchronize encodes slots, fallbacks and list as view IDs for NetUpdateInv to
 * rebuild remotely, and every held item's container points back here.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Inventory : Photon.MonoBehaviour
{
    public List<Item> items = new List<Item>();

    public Item[] slots = new Item[5];
    public Item meleeAttack1;
    public Item meleeAttack2;
    public Item pushKick;

    public CTF_Flag carriedFlag;

    public bool isTrader = false;
    public int buyPricePercent = 100;
    public int sellPricePercent = 100;

    // Use this for initialization
    public void Awake()
    {
        // Any items already present in the serialized fields go through CleanUpItem at startup,
        // leaving the inventory empty.
        Reset();
    }

    public void Reset()
    {
        foreach (Item tmp in items)
        {
            CleanUpItem(tmp);
        }

        for (int i = 0; i < slots.Length; i++)
            CleanUpItem(slots[i]);

        // A fallback sitting in slot 0, 1, 2 or 4 is skipped, because the slot loop above already
        // handled that same object.
        if (GetItemsSlot(meleeAttack1) == InventorySlot.None)
            CleanUpItem(meleeAttack1);
        if (GetItemsSlot(meleeAttack2) == InventorySlot.None)
            CleanUpItem(meleeAttack2);
        if (GetItemsSlot(pushKick) == InventorySlot.None)
            CleanUpItem(pushKick);
        
        // New collections are assigned only after cleanup, so the loops above walk the old
        // contents.
        items = new List<Item>();
        slots = new Item[5];

        meleeAttack1 = null;
        meleeAttack2 = null;
        pushKick = null;
        carriedFlag = null;
    }

    /// <summary>
    /// Null is ignored. Objects with a view ID are destroyed over the network, only by the master
    /// client and only when a GameManager exists; other clients leave them alone. Objects with view
    /// ID 0 are destroyed locally.
    /// </summary>
    void CleanUpItem(Item item)
    {
        if (item == null)
            return;

        if (item.photonView.viewID != 0)
        {
            //A special rare case when an item is clean up new GameObject will be created duirng Synch()
            //Prevent from creating two GameObjects by removing from scene before synchrnizing inventory
            if (PhotonNetwork.isMasterClient)
            {
                if (GameManager.GetInstance() != null)
                    GameManager.GetInstance().NetDestroy(item.gameObject);
            }
        }
        else
        {
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// A hand slot counts only when it holds something other than its melee fallback and that item
    /// is shown in the inventory. Armor and slots 3 and 4 never count, so a character with only
    /// armor is empty.
    /// </summary>
    public bool IsEmpty()
    {
        if (slots[1] != null && slots[1] != meleeAttack1 && slots[1].itemData.collectibleProps.showInInventory)
            return false;

        if (slots[2] != null && slots[2] != meleeAttack2 && slots[2].itemData.collectibleProps.showInInventory)
            return false;

        for (int i = 0, iMax = items.Count; i < iMax; i++)
        {
            if (items[i].itemData.collectibleProps.showInInventory)
                return false;
        }

        return true;
    }

    public Item Equip(Item item, InventorySlot slot)
    {
        // The special slot is overwritten directly; its previous item is neither returned to the
        // list nor destroyed.
        if (slot == InventorySlot.Special)
        {
            slots[(int)slot] = item;
            return item;
        }

        // The previous occupant is captured before overwriting; melee fallbacks are never pushed
        // into the list.
        Item backItem = null;
        if (slots[(int)slot] != null)
        {
            Item oldItem = slots[(int)slot];
            if (oldItem != meleeAttack1 && oldItem != meleeAttack2)
                backItem = oldItem;
        }

        if (item != null)
        {
            // One unit is taken from the list, so equipping from a stack of 3 leaves 2 carried. If
            // the item is not in the list, Remove returns null and the slot ends up empty.
            Item equped = Remove(item, 1);
            slots[(int)slot] = equped;
        }
        else
        {
            slots[(int)slot] = null;

            // Emptying a hand restores its fallback melee attack instead of leaving null.
            if (slot == InventorySlot.Hand1) slots[(int)slot] = meleeAttack1;
            if (slot == InventorySlot.Hand2) slots[(int)slot] = meleeAttack2;
        }

        // The displaced item is added after the new one is placed, so it can merge into an
        // existing matching stack.
        if (backItem != null)
            Add(backItem);

        return slots[(int)slot];
    }

    public Item Add(Item item)
    {
        // Returns the stack now holding the item, or null for null, zero-amount or fallback items.
        if (item == null || item.GetAmount() == 0)
            return null;

        if (item.Equals(meleeAttack1) || item.Equals(meleeAttack2) || item.Equals(pushKick))
            return null;

        item.container = this;

        //Upon pick up back all untapped ammo and make sure it can't be reloaded
        if (item.itemData.itemType == ItemType.Weapon)
        {
            WeaponController weapon = item.GetComponent<WeaponController>();
            // Ammo loaded in a picked-up weapon, unless it is the weapon itself, moves into the
            // inventory. A zero-amount copy of the same asset replaces it, and the weapon is then
            // synced.
            if (weapon.ammo != null && weapon.ammo.GetAmount() > 0 && weapon.ammo != weapon.GetWeaponItem())
            {
                Add(weapon.ammo);
                weapon.ammo = Utilities.LoadItem(weapon.ammo.itemData.assetID, true);
                weapon.ammo.SetAmount(0);
                weapon.SynchWeapon();
            }
        }

        //Check if the item carried already and stack it if possible
        if (item != null && items.Contains(item))
        {
            // Contains and IndexOf use Item's equality, so a different instance can match an
            // existing stack.
            Item carriedItem = items[items.IndexOf(item)];
            //Just in case
            if (carriedItem != item)
            {
                // Example: carrying 10 arrows and adding 5 makes the stack 15. The incoming object
                // is then destroyed and the existing stack returned.
                carriedItem.AddAmount(item.GetAmountFloat());

                //Reset new coin to prevent bugs
                carriedItem.transform.parent = null;

                if (item.photonView.viewID != 0)
                {
                    GameManager.GetInstance().NetDestroy(item.gameObject);
                }
                else
                {
                    Destroy(item.gameObject);
                }
            }

            return carriedItem;
        }
        else
        {
            // Negative amounts pass the zero check above but are not appended here, so they return
            // null.
            if (item.GetAmount() > 0)
            {
                items.Add(item);
                return item;
            }
        }

        return null;
    }

    public Item Remove(Item item, int amount = 1)
    {
        if (item != null && items.Contains(item))
        {
            Item carriedItem = items[items.IndexOf(item)];
            // Example: a stack of 5 with amount 2 drops to 3, and Split(2) produces the returned
            // item.
            if (carriedItem.GetAmount() > amount)
            {
                carriedItem.AddAmount(-amount);
                Item newItem = carriedItem.Split(amount);
                return newItem;
            }
            else
            {
                // When the stack holds no more than requested, the whole object leaves the list,
                // even if it has fewer units than asked.
                items.Remove(carriedItem);
                return carriedItem;
            }
        }

        return null;
    }

    public bool ContainsItem(int itemID)
    {
        foreach (Item tmp in items)
        {
            // Matches by network view ID, not asset ID, and only searches the list.
            if (tmp.photonView.viewID == itemID)
                return true;
        }

        return false;
    }

    public void DropFromSlot(InventorySlot slot)
    {
        // The dropped item is neither destroyed nor added to the list, so the caller must handle
        // it.
        slots[(int)slot] = null;

        if (slot == InventorySlot.Hand1) slots[(int)slot] = meleeAttack1;
        if (slot == InventorySlot.Hand2) slots[(int)slot] = meleeAttack2;
    }

    public void SwapHandSlots()
    {
        Item tmp = slots[1];
        slots[1] = slots[2];
        slots[2] = tmp;

        // After swapping, each hand gets its own fallback back. Example: Hand1 sword and Hand2
        // meleeAttack2 become Hand1 meleeAttack1 and Hand2 sword.
        if (slots[1] == meleeAttack2)
            slots[1] = meleeAttack1;
        if (slots[2] == meleeAttack1)
            slots[2] = meleeAttack2;
    }

    public Item GetEquipedItem(InventorySlot slot)
    {
        return slots[(int)slot];
    }

    // Calculates how many items of given type is carried
    public int GetAmountOfItem(Item targetItem)
    {
        // Sums the amounts of every list stack sharing the asset ID; equipped items are excluded
        // and a null target gives 0.
        int count = 0;

        if (targetItem != null)
        {
            foreach (Item item in items)
            {
                if (item.itemData.assetID == targetItem.itemData.assetID)
                    count += item.GetAmount();
            }
        }

        return count;
    }

    // Calculates how many items of given type is carried
    public int GetAmountOfItem(int assetID)
    {
        int count = 0;

        // The "none" ID returns 0 without scanning.
        if (assetID != AssetDB.ASSET_ID_NONE)
        {
            foreach (Item item in items)
            {
                if (item.itemData.assetID == assetID)
                    count += item.GetAmount();
            }
        }

        return count;
    }

    public void LoadInventory(List<ItemRef> itemRefs, ItemRef hand1Ref = null, ItemRef hand2Ref = null, ItemRef hand1AmmoRef = null, ItemRef hand2AmmoRef = null, ItemRef armorRef = null, int melee1Ref = 0, int melee2Ref = 0, int pushKickRef = 0, bool isLiveGame = false)
    {
        // List items go through Add, so they stack and get their container set. This adds to
        // current contents and does not replace them.
        if (itemRefs != null)
        {
            foreach (ItemRef itemRef in itemRefs)
            {
                if (itemRef.itemID != AssetDB.ASSET_ID_NONE)
                {
                    Item item = Item.LoadItemRef(itemRef, isLiveGame);
                    if(item != null)
                        Add(item);
                }
            }
        }

        // Fallbacks load before the hands so an empty hand ref can fall back to them.
        if (melee1Ref != AssetDB.ASSET_ID_NONE)
            meleeAttack1 = Utilities.LoadItem(melee1Ref, isLiveGame);
        if (melee2Ref != AssetDB.ASSET_ID_NONE)
            meleeAttack2 = Utilities.LoadItem(melee2Ref, isLiveGame);

        if (pushKickRef != AssetDB.ASSET_ID_NONE)
        {
            pushKick = Utilities.LoadItem(pushKickRef, isLiveGame);
            // Slot 4 is only assigned when a push kick is given; otherwise it keeps its previous
            // value.
            slots[4] = pushKick;
        }

        if (hand1Ref != null && hand1Ref.itemID != AssetDB.ASSET_ID_NONE)
        {
            // Hand items go straight into slots without Add, so they never merge with list stacks.
            Item hand1 = Item.LoadItemRef(hand1Ref, isLiveGame);
            if (hand1 != null) hand1.container = this;

            slots[1] = hand1;
            if (hand1 != null && hand1.itemData.itemType == ItemType.Weapon && isLiveGame)
            {
                WeaponController wc = hand1.GetComponent<WeaponController>();
                // Only in a live game, the weapon takes the given ammo or reloads from this
                // inventory. That reload relies on the list loaded above.
                if (hand1AmmoRef != null)
                    wc.ammo = Item.LoadItemRef(hand1AmmoRef, isLiveGame);
                else if(wc.CanReload(this, null))
                    wc.ReloadNow(this, null, true);

                wc.SynchWeapon();
            }
        }
        else
        {
            slots[1] = meleeAttack1;
        }

        if (hand2Ref != null && hand2Ref.itemID != AssetDB.ASSET_ID_NONE)
        {
            Item hand2 = Item.LoadItemRef(hand2Ref, isLiveGame);
            if (hand2 != null) hand2.container = this;

            slots[2] = hand2;
            if (hand2 != null && hand2.itemData.itemType == ItemType.Weapon && isLiveGame)
            {
                WeaponController wc = hand2.GetComponent<WeaponController>();
                if (hand2AmmoRef != null)
                    wc.ammo = Item.LoadItemRef(hand2AmmoRef, isLiveGame);
                else if (wc.CanReload(this, null))
                    wc.ReloadNow(this, null, true);

                wc.SynchWeapon();
            }
        }
        else
        {
            slots[2] = meleeAttack2;
        }

        if (armorRef != null && armorRef.itemID != AssetDB.ASSET_ID_NONE)
        {
            Item armor = Item.LoadItemRef(armorRef, isLiveGame);
            if (armor != null) armor.container = this;

            slots[0] = armor;
        }
        else
        {
            // Armor is always overwritten, becoming null when no ref is given.
            slots[0] = null;
        }
    }

    public List<Item> GetItemsOfType(ItemType type, bool includeEquiped = false)
    {
        List<Item> all = new List<Item>();
        foreach (Item tmp in items)
        {
            if (tmp.itemData.itemType == type)
                all.Add(tmp);
        }

        // Only hands are added; armor and slots 3 and 4 are never included, and a melee fallback
        // in hand can be returned.
        if (includeEquiped)
        {
            Item hand1 = GetEquipedItem(InventorySlot.Hand1);
            Item hand2 = GetEquipedItem(InventorySlot.Hand2);

            if (hand1 != null)
                if (hand1.itemData.itemType == type)
                    all.Add(hand1);

            if (hand2 != null)
                if (hand2.itemData.itemType == type)
                    all.Add(hand2);
        }

        return all;
    }

    public Item FindItemByAssetID(int assetID)
    {
        // The list is searched first, then all five slots; the first match wins.
        foreach (Item tmp in items)
        {
            if (tmp.itemData.assetID == assetID)
                return tmp;
        }

        foreach (Item tmp in slots)
        {
            if (tmp != null && tmp.itemData.assetID == assetID)
                return tmp;
        }

        return null;
    }

    public Item FindSkillItemByAssetID(int assetID)
    {
        // Unlike FindItemByAssetID, equipped slots are not searched.
        foreach (Item tmp in items)
        {
            if (tmp.itemData.assetID == assetID)
                return tmp;
        }

        return null;
    }

    public bool IsItemEquiped(Item item)
    {
        if (item != null)
        {
            // Only armor and hand slots count; an item in slot 3 or 4 is reported as not equipped,
            // while a melee fallback in hand is equipped.
            if (item.InstanceEquals(slots[1]) ||
                item.InstanceEquals(slots[2]) ||
                item.InstanceEquals(slots[0]))
            {
                return true;
            }
        }

        return false;
    }

    public InventorySlot GetItemsSlot(Item item)
    {
        if (item == null)
            return InventorySlot.None;

        // Slot 3 is never reported, so an item there yields None.
        if (item.InstanceEquals(slots[1]))
            return InventorySlot.Hand1;
        if (item.InstanceEquals(slots[2]))
            return InventorySlot.Hand2;
        if (item.InstanceEquals(slots[0]))
            return InventorySlot.Armor;
        if (item.InstanceEquals(slots[4]))
            return InventorySlot.Special;

        return InventorySlot.None;
    }

    public int GetTotalCost()
    {
        // Covers armor, hands (including fallbacks) and list. The sum is truncated to int, so 12.7
        // returns 12.
        float cost = 0;

        if (slots[0] != null)
            cost += slots[0].GetTotalCost();
        if (slots[1] != null)
            cost += slots[1].GetTotalCost();
        if (slots[2] != null)
            cost += slots[2].GetTotalCost();

        foreach (Item tmp in items)
            cost +=  tmp.GetTotalCost();

        return (int)cost;
    }

    public float GetTotalWeight()
    {
        // Same coverage as GetTotalCost but keeps the fractional total.
        float weight = 0;

        if (slots[0] != null)
            weight += slots[0].GetTotalWeight();
        if (slots[1] != null)
            weight += slots[1].GetTotalWeight();
        if (slots[2] != null)
            weight += slots[2].GetTotalWeight();

        foreach (Item tmp in items)
            weight += tmp.GetTotalWeight();

        return weight;
    }

    public void Synchronize(PhotonView nv, PhotonPlayer target = null)
    {
        // Layout: indices 0–4 hold slot view IDs, 5–7 hold melee1, melee2 and push kick, and list
        // items follow from 8. Empty means 0; three carried items give length 11.
        int[] update = new int[items.Count + 5 + 3];

        update[0] = slots[0] == null ? 0 : slots[0].photonView.viewID;
        update[1] = slots[1] == null ? 0 : slots[1].photonView.viewID;
        update[2] = slots[2] == null ? 0 : slots[2].photonView.viewID;
        update[3] = slots[3] == null ? 0 : slots[3].photonView.viewID;
        update[4] = slots[4] == null ? 0 : slots[4].photonView.viewID;
        update[5] = meleeAttack1 == null ? 0 : meleeAttack1.photonView.viewID;
        update[5 + 1] = meleeAttack2 == null ? 0 : meleeAttack2.photonView.viewID;
        update[5 + 2] = pushKick == null ? 0 : pushKick.photonView.viewID;

        for (int i = 0, iMax = items.Count; i < iMax; i++)
        {
            // A broken entry is logged and sent as 0, which the receiver skips.
            if (items[i] == null || items[i].photonView == null)
            {
                Debug.LogError("Missing inventory item! " + items[i]);
                update[5 + 3 + i] = 0;
            }
            else
            {
                update[5 + 3 + i] = items[i].photonView.viewID;
            }
        }

        // Without a target, every other client receives the update.
        if (target == null)
            nv.RPC("NetUpdateInv", PhotonTargets.Others, update);
        else
            nv.RPC("NetUpdateInv", target, update);
    }

    [PunRPC]
    public void NetUpdateInv(int[] update)
    {
        // Arrays shorter than the eight fixed entries are ignored entirely.
        if (update == null || update.Length < 5 + 3)
            return;

        // IDs that do not resolve, including 0, leave the slot or fallback null.
        slots[0] = Utilities.FindItemById(update[0]);
        slots[1] = Utilities.FindItemById(update[1]);
        slots[2] = Utilities.FindItemById(update[2]);
        slots[3] = Utilities.FindItemById(update[3]);
        slots[4] = Utilities.FindItemById(update[4]);
        meleeAttack1 = Utilities.FindItemById(update[5]);
        meleeAttack2 = Utilities.FindItemById(update[5 + 1]);
        pushKick = Utilities.FindItemById(update[5 + 2]);

        if (slots[0] != null) slots[0].container = this;
        if (slots[1] != null) slots[1].container = this;
        if (slots[2] != null) slots[2].container = this;
        if (slots[3] != null) slots[3].container = this;
        if (slots[4] != null) slots[4].container = this;
        if (meleeAttack1 != null) meleeAttack1.container = this;
        if (meleeAttack2 != null) meleeAttack2.container = this;
        if (pushKick != null) pushKick.container = this;

        // The list is cleared and rebuilt in sent order; unresolved IDs are dropped, so it can
        // come out shorter than sent.
        items.Clear();

        for (int i = 5 + 3; i < update.Length; i++)
        {
            Item item = Utilities.FindItemById(update[i]);
            if (item != null)
            {
                items.Add(item);
                item.container = this;
            }
        }
    }

    public Item GetNextStack(Item item)
    {
        for (int i = 0, iMax = items.Count; i < iMax; i++)
        {
            Item itemsInInv = items[i];

            // Returns the first other list stack with the same asset ID, skipping this exact
            // instance. The item must not be null.
            if (!item.InstanceEquals(itemsInInv))
            {
                if (itemsInInv.itemData.assetID == item.itemData.assetID)
                {
                    return itemsInInv;
                }
            }
        }

        return null;
    }
}
