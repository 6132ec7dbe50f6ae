/*
 * Draws two immediate-mode Unity GUI panels: an editor for the item held in editedItemData, and a
 * reusable inventory panel with drag-and-drop slots. DrawItemEditor reads each field, shows a
 * control for it and writes the control's return value straight back into editedItemData on every
 * pass. Its content sits in a scroll view whose position is kept in a field, wrapped by
 * BeginEditorWindow and EndEditorWindow. DrawInventory shows hand and armor slots, a two-column
 * grid of items with editable amounts, and trader settings. It sends drags and drops through
 * HandleDrag and HandleDrop and returns whether anything changed. Both methods need every Begin
 * layout call paired with its End in the same pass, including inside the conditional sections.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorGUI : AbstractGUIScreen {

    private void DrawItemEditor() {
        // Gathers change flags from the ref-taking editors and the asset-picker callbacks during
        // this single draw pass.
        bool dataChanged = false;

        BeginEditorWindow();

        // The scroll position is stored in a field because immediate-mode GUI rebuilds the whole
        // panel on every event, and a local would reset to the top each time.
        itemEditorScrollPosition = GUILayout.BeginScrollView(itemEditorScrollPosition, false, false, GUIStyle.none,
            workingSkin.verticalScrollbar);

        // Display settings.
        GUILayout.Label("Display properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"),
            GUILayout.Height(ScaledSize(40)));
        GUILayout.Label("Name: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        editedItemData.displayProps.displayName =
            GUILayout.TextField(editedItemData.displayProps.displayName, GetScaledTextStyle("textarea", 30));
        GUILayout.EndHorizontal();

        GUILayout.Label("Description:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // The null-coalesce gives TextArea an empty string instead of null when the item has no
        // description yet.
        editedItemData.displayProps.description = GUILayout.TextArea(editedItemData.displayProps.description ?? string.Empty,
            GetScaledTextStyle("textarea", kMediumFont));

        // Dropped & equipped model.
        DrawAssetRefPropertyEditor(AssetDB.GetAssetPath(editedItemData.displayProps.droppedModelID), AssetRefType.ItemModel,
            "Dropped model:", res => {
                editedItemData.displayProps.droppedModelID = AssetDB.FindAssetIDForPath(res);
                dataChanged = true;
            });

        // Armor items get no equipped-model picker, so any equippedModelID they already hold stays
        // as it is.
        if (editedItemData.itemType != ItemType.Armor) {
            DrawAssetRefPropertyEditor(AssetDB.GetAssetPath(editedItemData.displayProps.equippedModelID), AssetRefType.ItemModel,
                "Equiped model:", res => {
                    editedItemData.displayProps.equippedModelID = AssetDB.FindAssetIDForPath(res);
                    dataChanged = true;
                });
        }

        // Unlike the models, the image is kept as the reference string the picker returns, with no
        // ID conversion.
        DrawAssetRefPropertyEditor(editedItemData.displayProps.imageRef, AssetRefType.Image,
            "Image:", res => {
                editedItemData.displayProps.imageRef = res;
                dataChanged = true;
            });
        GUILayout.EndVertical();

        // Collectible settngs.
        GUILayout.Label("Collectible properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        // The bounds 0 to 9999999 are passed to the range editor, and its return value replaces
        // the stored cost each pass.
        editedItemData.collectibleProps.costPerUnit =
            DrawFloatRangeSettingsEditor(editedItemData.collectibleProps.costPerUnit, 1, ref dataChanged,
                "Point cost:", 0, 9999999);

        editedItemData.collectibleProps.weight =
            DrawFloatRangeSettingsEditor(editedItemData.collectibleProps.weight, 1, ref dataChanged,
                "Weight:", 0, 9999999);

        GUILayout.BeginHorizontal();
        // GetStyle returns the skin's own style object, so setting overflow here changes
        // "CircleSelector" for every later user of that style in the skin.
        var style = workingSkin.GetStyle("CircleSelector");
        var overflowAmount = -(int) ScaledSize(10);
        // A negative overflow of 10 scaled pixels on every side draws the circle's background
        // inset inside the 35x35 toggle rect.
        style.overflow = new RectOffset(overflowAmount, overflowAmount, overflowAmount, overflowAmount);
        // The non-short-circuit | makes Toggle and Button both run on every pass, so both controls
        // are always drawn. Clicking either the circle or the label flips the flag. For example,
        // with showInInventory false, a click on the circle makes Toggle return true, which
        // differs from the stored value, so the flag becomes true.
        if ((editedItemData.collectibleProps.showInInventory !=
             GUILayout.Toggle(editedItemData.collectibleProps.showInInventory, GUIContent.none, style,
                 GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
            | GUILayout.Button("Show in inventory", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            editedItemData.collectibleProps.showInInventory = !editedItemData.collectibleProps.showInInventory;
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        var style2 = workingSkin.GetStyle("CircleSelector");
        var overflowAmount2 = -(int) ScaledSize(10);
        style2.overflow = new RectOffset(overflowAmount2, overflowAmount2, overflowAmount2, overflowAmount2);
        // Same toggle-plus-clickable-label pattern as above, applied to the bow-ammo flag.
        if ((editedItemData.collectibleProps.bowAmmo !=
             GUILayout.Toggle(editedItemData.collectibleProps.bowAmmo, GUIContent.none, style2,
                 GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
            | GUILayout.Button("Bow ammo", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            editedItemData.collectibleProps.bowAmmo = !editedItemData.collectibleProps.bowAmmo;
        }

        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        // Equip effect.
        GUILayout.Label("Equip effect: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        // Each call draws one stat row and reports edits through dataChanged. The order of the
        // calls is the order the rows appear on screen.
        DrawItemStatEditor(StatID.meleeSpeed, ref dataChanged);
        DrawItemStatEditor(StatID.meleeAccuracy, ref dataChanged);
        DrawItemStatEditor(StatID.lightWeaponSpeed, ref dataChanged);
        DrawItemStatEditor(StatID.lightWeaponAccuracy, ref dataChanged);
        DrawItemStatEditor(StatID.heavyWeaponSpeed, ref dataChanged);
        DrawItemStatEditor(StatID.heavyWeaponAccuracy, ref dataChanged);
        DrawItemStatEditor(StatID.bonusDamage, ref dataChanged);
        DrawItemStatEditor(StatID.maxHP, ref dataChanged);
        DrawItemStatEditor(StatID.regenHPRate, ref dataChanged);
        DrawItemStatEditor(StatID.dodgeChance, ref dataChanged);
        DrawItemStatEditor(StatID.kineticResistance, ref dataChanged);
        DrawItemStatEditor(StatID.fireResistance, ref dataChanged);
        DrawItemStatEditor(StatID.explosionResistance, ref dataChanged);
        DrawItemStatEditor(StatID.energyResistance, ref dataChanged);
        DrawItemStatEditor(StatID.movementSpeed, ref dataChanged);
        DrawItemStatEditor(StatID.carryWeight, ref dataChanged);
        DrawItemStatEditor(StatID.stealth, ref dataChanged);
        DrawItemStatEditor(StatID.detection, ref dataChanged);
        DrawItemStatEditor(StatID.trapsSkill, ref dataChanged);
        DrawItemStatEditor(StatID.medicineSkill, ref dataChanged);
        DrawItemStatEditor(StatID.mechanicsSkill, ref dataChanged);

        GUILayout.EndVertical();

        // Ammo Settings.
        if (editedItemData.itemType == ItemType.Ammo) {
            // The ammo section is drawn only for Ammo items. For other item types its stored
            // values are neither shown nor touched.
            GUILayout.Label("Ammo properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);

            editedItemData.ammoProps.caliber = DrawEnumSettingEditor(editedItemData.ammoProps.caliber, ref dataChanged,
                "Caliber:", Utilities.GetEnumValues<Caliber>(), 300);
            // The projectile override follows the same path-to-ID round trip as the model pickers.
            DrawAssetRefPropertyEditor(AssetDB.GetAssetPath(editedItemData.ammoProps.projectileOverrideID), AssetRefType.Projectile,
                "Projectile Override:", res => {
                    editedItemData.ammoProps.projectileOverrideID =
                        AssetDB.FindAssetIDForPath(res);
                });

            GUILayout.BeginHorizontal();
            style = workingSkin.GetStyle("CircleSelector");
            overflowAmount = -(int) ScaledSize(10);
            style.overflow = new RectOffset(overflowAmount, overflowAmount, overflowAmount, overflowAmount);
            if ((editedItemData.ammoProps.isTrap !=
                 GUILayout.Toggle(editedItemData.ammoProps.isTrap, GUIContent.none, style,
                     GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
                | GUILayout.Button("Is trap", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
                editedItemData.ammoProps.isTrap = !editedItemData.ammoProps.isTrap;
            }

            GUILayout.EndHorizontal();

            editedItemData.ammoProps.baseDamageTypeOverride = DrawEnumSettingEditor(
                editedItemData.ammoProps.baseDamageTypeOverride, ref dataChanged,
                "Base damage override:", Utilities.GetEnumValues<GameDamageType>(), 300);

            editedItemData.ammoProps.specialDamageTypeOverride = DrawEnumSettingEditor(
                editedItemData.ammoProps.specialDamageTypeOverride, ref dataChanged,
                "Special damage override:", Utilities.GetEnumValues<SpecialDamageType>(), 300);

            // The override is cast to int for the 0 to 100 range editor, and the result is cast
            // back to the field's type.
            editedItemData.ammoProps.specialDamageOverride =
                (int) DrawIntRangeSettingsEditor((int) editedItemData.ammoProps.specialDamageOverride, ref dataChanged,
                    "Special damage override:",
                    0, 100);

            editedItemData.ammoProps.penetrationOverride = DrawEnumSettingEditor(
                editedItemData.ammoProps.penetrationOverride, ref dataChanged,
                "Penetration override:", Utilities.GetEnumValues<BooleanOverride>(), 300);

            GUILayout.EndVertical();
        }

        // Each type-specific section compares itemType with a single value, so at most one of
        // these blocks is drawn for a given item.
        if (editedItemData.itemType == ItemType.Consumable) {
            GUILayout.Label("Consumable properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);

            GUILayout.EndVertical();
        }

        if (editedItemData.itemType == ItemType.SkillItem) {
            GUILayout.Label("Skill item properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);

            GUILayout.EndVertical();
        }

        // Weapon Settings.
        if (editedItemData.itemType == ItemType.Weapon) {
            GUILayout.Label("Weapon properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);

            GUILayout.EndVertical();
        }

        if (editedItemData.itemType == ItemType.Trap) {
            GUILayout.Label("Trap properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);

            GUILayout.EndVertical();
        }

        // The flexible space takes up the spare height so the sections stay packed at the top of
        // the scroll view.
        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();

        // This must come after EndScrollView so the layout groups close in the reverse order they
        // were opened.
        EndEditorWindow();
    }

    public Rect GetCustomColorPickerPos() {
        // The rect is recomputed from the current screen size on each call and also cached in
        // colorPickerRect. For example, on a 1920x1080 screen where ScaledSize returns its input,
        // x = 960 - 350 = 610 and y = 540 - 250 = 290, giving a 713x507 box. Screen.width / 2 is
        // integer division.
        colorPickerRect = new Rect(Screen.width / 2 - ScaledSize(350), Screen.height / 2 - ScaledSize(250), ScaledSize(713),
            ScaledSize(507));
        return colorPickerRect;
    }

    /// <summary>
    /// Returns true when a drop, an amount edit or a trader price edit reports a change. The flags
    /// hide the hand slots, the armor slot or the trader controls.
    /// </summary>
    public bool DrawInventory(Inventory editedInventory, bool showHandSlots = true, bool showArmorSlots = true, bool showTraderFlag = true) {
        bool result = false;

        GUILayout.Label("Inventory: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        // Draw the item slots
        GUILayout.BeginHorizontal();

        if (showHandSlots) {
            GUILayout.BeginVertical();
            // Draw the hand 1 rect.
            Item hand1 = editedInventory.GetEquipedItem(InventorySlot.Hand1);
            // An empty slot shows its slot name with no image, and a filled slot shows only the
            // item's image.
            GUILayout.Label(
                new GUIContent(hand1 == null ? "Hand 1" : string.Empty, hand1 == null ? null : hand1.GetImage()),
                workingSkin.button,
                GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)), GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));

            // GetLastRect returns the real layout rect only during Repaint, so the rect is cached
            // in a field and reused by the mouse events that come later. Before the first repaint
            // the field holds whatever it held before.
            if (Event.current.type == EventType.Repaint) {
                hand1Rect = GUILayoutUtility.GetLastRect();
            }

            // Only an occupied slot can start a drag, but any slot, empty or not, can receive a
            // drop below.
            if (hand1 != null) {
                HandleDrag(hand1Rect, hand1, hand1.GetImage(), DragLocation.Hand1Slot);
            }

            // The result is OR-ed in so that a drop on any one target marks the whole inventory as
            // changed.
            result |= HandleDrop(hand1Rect, DragLocation.Hand1Slot, HandleDropEvent, editedInventory);

            // Draw the hand 2 rect.
            Item hand2 = editedInventory.GetEquipedItem(InventorySlot.Hand2);
            GUILayout.Label(
                new GUIContent(hand2 == null ? "Hand 2" : string.Empty, hand2 == null ? null : hand2.GetImage()),
                workingSkin.button,
                GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)),
                GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));

            if (Event.current.type == EventType.Repaint) {
                hand2Rect = GUILayoutUtility.GetLastRect();
            }

            if (hand2 != null) {
                HandleDrag(hand2Rect, hand2, hand2.GetImage(), DragLocation.Hand2Slot);
            }

            result |= HandleDrop(hand2Rect, DragLocation.Hand2Slot, HandleDropEvent, editedInventory);
            GUILayout.EndVertical();
        }

        if (showArmorSlots) {
            GUILayout.BeginVertical();
            // Draw the armor rect.
            Item armor = editedInventory.GetEquipedItem(InventorySlot.Armor);
            // The armor slot uses a fixed 260x300 size, scaled, instead of the item image
            // constants used by the hand slots.
            GUILayout.Label(
                new GUIContent(armor == null ? "Armor" : string.Empty, armor == null ? null : armor.GetImage()),
                workingSkin.button,
                GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(300)));

            if (Event.current.type == EventType.Repaint) {
                armorRect = GUILayoutUtility.GetLastRect();
            }

            if (armor != null) {
                HandleDrag(armorRect, armor, armor.GetImage(), DragLocation.ArmorSlot);
            }

            result |= HandleDrop(armorRect, DragLocation.ArmorSlot, HandleDropEvent, editedInventory);
            GUILayout.EndVertical();
        }

        GUILayout.EndHorizontal();

        // Inventory items.
        GUILayout.BeginHorizontal();
        GUILayout.Label("Contents: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.FlexibleSpace();

        // The button text reflects the current state of showPopupArmory, and a click flips it.
        if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont))) {
            showPopupArmory = !showPopupArmory;
        }

        GUILayout.EndHorizontal();
        // Height = 200 * count / 2 in integer math, clamped to 200..600 before scaling. For
        // example, 1 item gives 100, clamped to 200; 5 items give 500; 8 items give 800, clamped
        // to 600.
        inventoryScrollPosition = GUILayout.BeginScrollView(inventoryScrollPosition, false, false, GUIStyle.none,
            workingSkin.verticalScrollbar,
            workingSkin.box,
            GUILayout.Height(ScaledSize(Mathf.Clamp(200 * editedInventory.items.Count / 2, 200, 600))));

        // Draw the inventory.
        var count = 0;
        GUILayout.BeginHorizontal();
        // count tracks the items in the current row. After every second item the row is closed and
        // a new one opened, which gives two columns. An odd last item is left in a row of its own
        // that the EndHorizontal after the loop closes.
        foreach (Item item in editedInventory.items) {
            count++;
            GUILayout.Label(new GUIContent(item.GetDisplayName(), item.GetImage()),
                GetScaledTextStyle("MapEditorItemButton", kMediumFont),
                GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188)));
            // Unlike the slot rects, this rect is read on every event type and used right away to
            // place the amount field and the drag area.
            Rect itemRect = GUILayoutUtility.GetLastRect();

            // The amount field overlays the item label's top-right corner at 80x40 scaled and
            // shows the amount with an "x" prefix.
            string amount = GUI.TextField(
                new Rect(itemRect.x + itemRect.width - ScaledSize(80), itemRect.y, ScaledSize(80), ScaledSize(40)),
                "x" + item.GetAmount(), GetScaledTextStyle("LabelDarkRight", kMediumFont));

            // Stripping the leading x lets "x12" parse as 12. Text typed without the x also
            // parses.
            if (amount.StartsWith("x")) {
                amount = amount.Substring(1);
            }

            var checkValue = item.GetAmount();

            // int.TryParse sets checkValue to 0 on failure, so empty or non-numeric text such as
            // "x" or "x1a" sets the amount to 0.
            int.TryParse(amount, out checkValue);
            // A change is reported only when the parsed amount differs from the item's current
            // amount.
            result |= !item.GetAmount().Equals(checkValue);
            item.SetAmount(checkValue);

            HandleDrag(itemRect, item, item.GetImage(), DragLocation.Inventory);

            if (count == 2) {
                count = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();

        // Read right after EndScrollView, the last rect is the whole scroll area, so a drop
        // anywhere over the list targets the inventory.
        var inventoryRect = GUILayoutUtility.GetLastRect();

        result |= HandleDrop(inventoryRect, DragLocation.Inventory, HandleDropEvent, editedInventory);

        // This again changes the shared "CircleSelector" style, for the trader toggle below.
        var style = workingSkin.GetStyle("CircleSelector");
        var overflowAmount = -(int) ScaledSize(10);
        style.overflow = new RectOffset(overflowAmount, overflowAmount, overflowAmount, overflowAmount);

        if (showTraderFlag) {
            GUILayout.BeginHorizontal();
            if ((editedInventory.isTrader !=
                 GUILayout.Toggle(editedInventory.isTrader, GUIContent.none, style, GUILayout.Width(ScaledSize(35)),
                     GUILayout.Height(ScaledSize(35))))
                | GUILayout.Button("Is Trader", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
                editedInventory.isTrader = !editedInventory.isTrader;
            }

            GUILayout.EndHorizontal();

            if (editedInventory.isTrader) {
                // The buy and sell percentages are limited to 0..1000. Passing result by ref lets
                // their edits mark the inventory as changed.
                editedInventory.buyPricePercent =
                    (int) DrawIntRangeSettingsEditor(editedInventory.buyPricePercent, ref result, "Buy price modifier %:", 0,
                        1000);
                editedInventory.sellPricePercent =
                    (int) DrawIntRangeSettingsEditor(editedInventory.sellPricePercent, ref result, "Sell price modifier %:", 0,
                        1000);
            }
        }

        // Closes the vertical box opened under the "Inventory:" label. The returned flag covers
        // every section drawn above.
        GUILayout.EndVertical();

        return result;
    }
}
