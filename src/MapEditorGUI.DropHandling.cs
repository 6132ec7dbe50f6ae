/*
 * Backs the map editor's item and entity drag-and-drop and two of its settings panels.
 * DrawPopupArmory lays out a filtered, three-per-row grid of item assets, registers each tile as a
 * drag source, and registers the whole grid as a drop target that routes into HandleDropEvent.
 * HandleDropEvent picks a branch from the drag's source and receiver locations, then changes an
 * inventory, the selected vehicle or zone, a dialogue topic, a script part or the edited wave.
 * ShowServerSettingsEditor writes each server option back through the bool, enum and integer row
 * editors. All of them share a dataChanged flag, and when it is set the play-test settings are
 * re-copied from the map's recommended setting.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.AI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
/**
*  Script for the map editor GUI.
*/

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Branches first on where the drag started and then on where it ended. Any pair with no branch
    /// is ignored. Items from the Armory are asset records (ItemData) that are turned into new Item
    /// instances or ID references. Dropping back onto the Armory removes or resets the target.
    /// dropExtraInfo carries the receiver's context, and dragExtraInfo carries the source's
    /// context.
    /// </summary>
    private void HandleDropEvent(DropEvent dropEvent)
    {
        if (dropEvent.dragSource == DragLocation.Armory)
        {
            // For inventory and slot receivers the drop context is the inventory being edited. For
            // the other receivers this cast yields null and the variable is not used.
            Inventory editedInventory = dropEvent.dropExtraInfo as Inventory;
            
            if (dropEvent.dragReceiver == DragLocation.Inventory)
            {
                // Each Armory drop loads a new Item from the asset ID. Dropping the same asset
                // twice therefore adds two separate items.
                Item newItem = Utilities.LoadItem(((ItemData)dropEvent.droppedItem).assetID,false);
                editedInventory.Add(newItem);
            }
            else if (dropEvent.dragReceiver == DragLocation.Hand1Slot ||
               dropEvent.dragReceiver == DragLocation.Hand2Slot ||
               dropEvent.dragReceiver == DragLocation.ArmorSlot)
            {
                Item newItem = Utilities.LoadItem(((ItemData)dropEvent.droppedItem).assetID, false);
                // The armor slot accepts only armor. Any other item type makes the whole drop a
                // no-op, and the loaded item is never assigned. Hand slots take any type.
                if (dropEvent.dragReceiver == DragLocation.ArmorSlot && newItem.itemData.itemType != ItemType.Armor)
                {
                    return;
                }
                editedInventory.slots[(int)Utilities.DragSourceToInvSlot(dropEvent.dragReceiver)] = newItem;
            }
            else if (dropEvent.dragReceiver == DragLocation.SeatSlot)
            {
                // When dropping onto a seat, the drop context is the seat index. The selected
                // object must carry a VehicleEntity.
                int seatIndex = (int)dropEvent.dropExtraInfo;
                
                // Both an asset record and a live Item are accepted. If the dragged object is
                // neither, itemID stays 0, which is the same value that dragging a seat to the
                // Armory writes to empty it.
                int itemID = 0;
                if (dropEvent.droppedItem is ItemData)
                {
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;
                }
                if (dropEvent.droppedItem is Item)
                {
                    itemID = ((Item)dropEvent.droppedItem).itemData.assetID;
                }
                // The existing seat items are cleared before the seat data changes, and the items
                // are rebuilt afterwards. With item nulled, itemID is the only record of the
                // seat's contents when InstantiateSeatItemsServer runs.
                selectedObjects[0].GetComponent<VehicleEntity>().ClearSeatItems();
                selectedObjects[0].GetComponent<VehicleEntity>().vehicleData.seats[seatIndex].item = null;
                selectedObjects[0].GetComponent<VehicleEntity>().vehicleData.seats[seatIndex].itemID = itemID;
                selectedObjects[0].GetComponent<VehicleEntity>().InstantiateSeatItemsServer();
            }
            else if (dropEvent.dragReceiver == DragLocation.DroppedItemInstanceLoadedAmmo)
            {
                DroppedItemHolder holder = (DroppedItemHolder)dropEvent.dropExtraInfo;
                // Ammo is loaded only when its caliber equals the caliber of the held weapon's
                // definition. A mismatched ammo drop leaves the holder unchanged.
                if (AssetDB.GetInstance().FindItemData(holder.itemRef.itemID).weaponDefinition.caliber == ((ItemData)dropEvent.droppedItem).ammoProps.caliber)
                {
                    Item newItem = Utilities.LoadItem(((ItemData)dropEvent.droppedItem).assetID, false);
                    // Both the live ammo item and its reference are set together. Dragging the
                    // ammo back to the Armory clears both.
                    holder.tmpLoadedAmmo = newItem;
                    holder.loadedAmmoRef = ItemRef.FromItem(newItem);
                }
            }
            else if(dropEvent.dragReceiver == DragLocation.MineFieldItem)
            {
                // Only proximity-activated traps are taken. Any other item leaves itemID at 0, so
                // dropping a wrong item clears the minefield's trap, just as dragging it to the
                // Armory does.
                int itemID = 0;
                if(dropEvent.droppedItem is ItemData && ((ItemData)dropEvent.droppedItem).itemType == ItemType.Trap &&
                    ((ItemData)dropEvent.droppedItem).trapProperties.activation == TrapActivation.Proximity)
                {
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;
                }

                if (dropEvent.droppedItem is Item && ((Item)dropEvent.droppedItem).itemData.itemType == ItemType.Trap &&
                    ((Item)dropEvent.droppedItem).itemData.trapProperties.activation == TrapActivation.Proximity)
                {
                    itemID = ((Item)dropEvent.droppedItem).itemData.assetID;
                }

                selectedObjects[0].GetComponent<GenericZone>().mineFieldTrapItemID = itemID;
            }
            else if (dropEvent.dragReceiver == DragLocation.DialogueTopicItem)
            {
                int itemID = 0;
                if (dropEvent.droppedItem is ItemData)
                {
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;

                    // Each drop appends a reference with amount 1, even when that item is already
                    // listed. The target topic is chosen by the current dialogue and topic
                    // selection indices.
                    editedMap.dialogues[dialogSelectionIndex].topics[topicSelectionIndex].inclusionItemRefs.Add(new ItemRef(itemID,1));
                }
            }
            else if (dropEvent.dragReceiver == DragLocation.ScriptResponse)
            {
                int itemID = 0;
                
                // Only asset records dragged from the Armory are handled here. The response to
                // edit comes in the drop context.
                if (dropEvent.droppedItem is ItemData)
                {
                    ScriptEventResponse response = (ScriptEventResponse)dropEvent.dropExtraInfo;
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;
                    response.responseItemRefs.Add(new ItemRef(itemID,1));
                }
            }
            else if (dropEvent.dragReceiver == DragLocation.ScriptCondition)
            {
                int itemID = 0;

                if (dropEvent.droppedItem is ItemData)
                {
                    ScripCondition condition = (ScripCondition)dropEvent.dropExtraInfo;
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;
                    condition.conditionItemRefs.Add(new ItemRef(itemID, 1));
                }
            }
            else if (dropEvent.dragReceiver == DragLocation.ScriptTrigger)
            {
                int itemID = 0;

                if (dropEvent.droppedItem is ItemData)
                {
                    ScriptEvent eventTrigger = (ScriptEvent)dropEvent.dropExtraInfo;
                    itemID = ((ItemData)dropEvent.droppedItem).assetID;
                    // The dropped asset ID is written into triggerWaveIndex, and dragging the
                    // trigger back to the Armory sets it to 0.
                    eventTrigger.triggerWaveIndex = itemID;
                }
            }
        }
        else if (dropEvent.dragSource == DragLocation.Inventory)
        {
            Inventory editedInventory = dropEvent.dropExtraInfo as Inventory;
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                // Removes the item's full current amount from the inventory and then destroys its
                // GameObject, so the item leaves both the inventory and the scene.
                Item removedItem = (Item)dropEvent.droppedItem;
                editedInventory.Remove(removedItem, removedItem.GetAmount());
                Destroy(removedItem.gameObject);
            }
            else if (dropEvent.dragReceiver == DragLocation.Hand1Slot ||
               dropEvent.dragReceiver == DragLocation.Hand2Slot ||
               dropEvent.dragReceiver == DragLocation.ArmorSlot)
            {
                // This is a live Item already in the inventory. It is equipped in place rather
                // than reloaded from its asset.
                Item newItem = (Item)dropEvent.droppedItem;
                if (dropEvent.dragReceiver == DragLocation.ArmorSlot && newItem.itemData.itemType != ItemType.Armor)
                {
                    return;
                }
                editedInventory.Equip(newItem, Utilities.DragSourceToInvSlot(dropEvent.dragReceiver));
            }
        }
        else if (dropEvent.dragSource == DragLocation.Hand1Slot ||
                    dropEvent.dragSource == DragLocation.Hand2Slot ||
                    dropEvent.dragSource == DragLocation.ArmorSlot)
        {
            // When dragging from a slot, dropExtraInfo is still read as the inventory that owns
            // that slot.
            Inventory sourceInventory = dropEvent.dropExtraInfo as Inventory;

            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                Item removedItem = (Item)dropEvent.droppedItem;
                // Empties the source slot before destroying the item's GameObject.
                sourceInventory.DropFromSlot(Utilities.DragSourceToInvSlot(dropEvent.dragSource));
                Destroy(removedItem.gameObject);
            }
            else if (dropEvent.dragReceiver == DragLocation.Inventory)
            {
                // Equipping null into the dragged slot empties that slot. The item itself is not
                // destroyed here.
                sourceInventory.Equip(null,Utilities.DragSourceToInvSlot(dropEvent.dragSource));
            }
        }
        else if (dropEvent.dragSource == DragLocation.SeatSlot)
        {
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                // When dragging from a seat, the seat index comes from the drag context, not the
                // drop context. The same clear, write and rebuild order as the seat drop is used,
                // with ID 0.
                int seatIndex = (int)dropEvent.dragExtraInfo;
                selectedObjects[0].GetComponent<VehicleEntity>().ClearSeatItems();
                selectedObjects[0].GetComponent<VehicleEntity>().vehicleData.seats[seatIndex].item = null;
                selectedObjects[0].GetComponent<VehicleEntity>().vehicleData.seats[seatIndex].itemID = 0;
                selectedObjects[0].GetComponent<VehicleEntity>().InstantiateSeatItemsServer();
            }
        }
        else if (dropEvent.dragSource == DragLocation.Bestiary &&
                    dropEvent.dragReceiver == DragLocation.WaveEntities)
        {
            // A waveSelectionIndex of -1 means no wave is selected, and the drop is then ignored.
            if (waveSelectionIndex != -1)
            {
                CharacterData newCharData = (CharacterData)dropEvent.droppedItem;
                // New wave entries start at one entity, with no extra per player and the
                // "Attacker_AI" behavior. Each drop adds a separate entry.
                WaveEntityRef newWaveEntityRef = new WaveEntityRef();
                newWaveEntityRef.entityID = newCharData.guid;
                newWaveEntityRef.count = 1;
                newWaveEntityRef.extraPerPlayer = 0;
                newWaveEntityRef.AIBehaviorName = "Attacker_AI";
                editedWave.entities.Add(newWaveEntityRef);
            }
        }
        else if (dropEvent.dragSource == DragLocation.WaveEntities &&
                 dropEvent.dragReceiver == DragLocation.Bestiary)
        {
            if (waveSelectionIndex != -1)
            {
                WaveEntityRef waveEntityRef = (WaveEntityRef)dropEvent.droppedItem;
                // The entity selection is reset after removal because the old index could point at
                // the removed entry or past the end of the list.
                editedWave.entities.Remove(waveEntityRef);
                selectedWaveEntityIndex = -1;
            }
        }
        else if (dropEvent.dragSource == DragLocation.DroppedItemInstanceLoadedAmmo &&
                 dropEvent.dragReceiver == DragLocation.Armory)
        {
            DroppedItemHolder holder = (DroppedItemHolder)dropEvent.dragExtraInfo;
            holder.tmpLoadedAmmo = null;
            holder.loadedAmmoRef = null;
        }
        else if (dropEvent.dragSource == DragLocation.MineFieldItem)
        {
            if(dropEvent.dragReceiver == DragLocation.Armory)
            {
                selectedObjects[0].GetComponent<GenericZone>().mineFieldTrapItemID = 0;
            }
        }
        else if (dropEvent.dragSource == DragLocation.DialogueTopicItem)
        {
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                Item itemToRemove = (Item)dropEvent.droppedItem;
                // Removes only the first reference whose item ID matches the dragged item's asset
                // ID, then stops. Duplicates added by repeated drops have to be removed one drag
                // at a time.
                for (int i = 0; i < editedMap.dialogues[dialogSelectionIndex].topics[topicSelectionIndex].inclusionItemRefs.Count; i++)
                {
                    if (editedMap.dialogues[dialogSelectionIndex].topics[topicSelectionIndex].inclusionItemRefs[i].itemID == itemToRemove.itemData.assetID)
                    {
                        editedMap.dialogues[dialogSelectionIndex].topics[topicSelectionIndex].inclusionItemRefs.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        else if (dropEvent.dragSource == DragLocation.ScriptResponse)
        {
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                // The response being edited comes from the drag context here, while the drop
                // branch above reads it from the drop context.
                ScriptEventResponse response = (ScriptEventResponse)dropEvent.dragExtraInfo;
                Item itemToRemove = (Item)dropEvent.droppedItem;
                for (int i = 0; i < response.responseItemRefs.Count; i++)
                {
                    if (response.responseItemRefs[i].itemID == itemToRemove.itemData.assetID)
                    {
                        response.responseItemRefs.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        else if (dropEvent.dragSource == DragLocation.ScriptCondition)
        {
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                ScripCondition response = (ScripCondition)dropEvent.dragExtraInfo;
                Item itemToRemove = (Item)dropEvent.droppedItem;
                // Same first-match removal as for responses, applied to the condition's item
                // references.
                for (int i = 0; i < response.conditionItemRefs.Count; i++)
                {
                    if (response.conditionItemRefs[i].itemID == itemToRemove.itemData.assetID)
                    {
                        response.conditionItemRefs.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        else if (dropEvent.dragSource == DragLocation.ScriptTrigger)
        {
            if (dropEvent.dragReceiver == DragLocation.Armory)
            {
                // The trigger is reset only when the dragged object is an asset record.
                if (dropEvent.droppedItem is ItemData)
                {
                    ScriptEvent eventTrigger = (ScriptEvent)dropEvent.dragExtraInfo;
                    eventTrigger.triggerWaveIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the drop handling over the item grid asks to leave the browser.
    /// editedInventory is passed through as the drop context for Armory drops.
    /// </summary>
    private bool DrawPopupArmory(Inventory editedInventory = null)
    {
        bool leaveBrowser = false;
        // The background quad is drawn before the area opens, so it sits behind the buttons and
        // tiles.
        DrawQuad(new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), ScaledSize(820), Screen.height),guiBackgroundColor);
        Rect popupWindowArmory = new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150),ScaledSize(810+20), Screen.height - ScaledSize(150));
        // ORs into a flag that other panels also set, so any panel under the mouse keeps the flag
        // true for this GUI pass.
        isMouseOverGUI |= popupWindowArmory.Contains(Event.current.mousePosition);
        GUILayout.BeginArea(popupWindowArmory, GUIContent.none, workingSkin.box);
        
        // The category buttons act as a radio group. Each toggle shows whether its type is the
        // current filter. A click changes the toggle's returned value, which differs from the
        // current state and selects that type. Clicking the active category leaves the filter
        // unchanged.
        bool isWeapons = armoryTypeFilter == ItemType.Weapon;
        bool isAmmo = armoryTypeFilter == ItemType.Ammo;
        bool isArmor = armoryTypeFilter == ItemType.Armor;
        bool isTraps = armoryTypeFilter == ItemType.Trap;
        bool isSkillItems = armoryTypeFilter == ItemType.SkillItem;
        bool isDrugs = armoryTypeFilter == ItemType.Consumable;
        bool isBuildables = armoryTypeFilter == ItemType.Buildable;
        bool isGenerics = armoryTypeFilter == ItemType.Generic;
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(90)));
        if (GUILayout.Toggle(isWeapons, new GUIContent("Weap.", menuButtons[13]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isWeapons)
        {
            armoryTypeFilter = ItemType.Weapon;
        }
        if (GUILayout.Toggle(isAmmo, new GUIContent("Ammo", menuButtons[14]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isAmmo)
        {
            armoryTypeFilter = ItemType.Ammo;
        }
        if (GUILayout.Toggle(isArmor, new GUIContent("Armor", menuButtons[15]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isArmor)
        {
            armoryTypeFilter = ItemType.Armor;
        }
        if (GUILayout.Toggle(isTraps, new GUIContent("Traps", menuButtons[16]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isTraps)
        {
            armoryTypeFilter = ItemType.Trap;
        }
        if (GUILayout.Toggle(isSkillItems, new GUIContent("Skill", menuButtons[17]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isSkillItems)
        {
            armoryTypeFilter = ItemType.SkillItem;
        }
        if (GUILayout.Toggle(isDrugs, new GUIContent("Drugs", menuButtons[18]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isDrugs)
        {
            armoryTypeFilter = ItemType.Consumable;
        }
        if (GUILayout.Toggle(isBuildables, new GUIContent("Build.", menuButtons[19]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isBuildables)
        {
            armoryTypeFilter = ItemType.Buildable;
        }
        if (GUILayout.Toggle(isGenerics, new GUIContent("Misc", menuButtons[19]), GetScaledTextStyle("MapEditorMenuToggle", 30), GUILayout.Height(ScaledSize(90)), GUILayout.Width(ScaledSize(80))) != isGenerics)
        {
            armoryTypeFilter = ItemType.Generic;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        // The list is rebuilt from the asset database on every GUI pass, so a filter change shows
        // on the same frame.
        filteredArmoryItems = FilterItems(AssetDB.GetInstance().FindAllItemsOfType(armoryTypeFilter), string.Empty);
        if (armoryTypeFilter == ItemType.Weapon)
        {
            // The Weapons category also lists grenades, which are appended after the plain
            // weapons.
            filteredArmoryItems.AddRange(FilterItems(AssetDB.GetInstance().FindAllItemsOfType(ItemType.Grenade), string.Empty));
        }
        itemBrowseScrollPosition = GUILayout.BeginScrollView(itemBrowseScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
                 
        int i = 0;
        GUILayout.BeginHorizontal();
        foreach (ItemData itemData in filteredArmoryItems)
        {
            i++;
            // Each tile is a label rather than a button, because the click is handled as a drag by
            // HandleDrag using the label's rectangle.
            GUILayout.Label(new GUIContent(itemData.GetDisplayName(), AssetDB.GetInstance().GetPrefab<Texture2D>(itemData.displayProps.imageRef)), GetScaledTextStyle("MapEditorItemButton", 20 * 2), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(60 * 3 + 8)));
            Rect itemButtonRect = GUILayoutUtility.GetLastRect();
            HandleDrag(itemButtonRect, itemData, itemData.GetImage(), DragLocation.Armory);
            // Starts a new row after every third tile. For example, seven items make rows of 3, 3
            // and 1, and the final EndHorizontal closes the partial row.
            if (i == 3)
            {
                i = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();

        // After EndScrollView, the last rect is the scroll view's own area, so the whole grid is
        // the drop zone for items dropped back onto the Armory.
        Rect dropRect = GUILayoutUtility.GetLastRect();
        leaveBrowser |= HandleDrop(dropRect, DragLocation.Armory, HandleDropEvent, editedInventory);

        GUILayout.EndArea();
        return leaveBrowser;
    }

    /// <summary>
    /// Reinitializes all actors that use the given prefab definition.
    /// </summary>
    void ReInitAllPrefabActors(string prefabID)
    {
        // Scans the active scene objects on each call. Only units whose definition reference
        // equals prefabID are re-initialised.
        UnitController[] allUnitControllers = FindObjectsOfType<UnitController>();
        foreach (UnitController unitController in allUnitControllers)
        {
            if (unitController.mapEntityDefinitionRef == prefabID)
            {
                // charInfo and originalCharData each get their own LazyClone call from the current
                // edited definition. InitEntity runs after both are set.
                unitController.charInfo = Utilities.LazyClone<CharacterData>(editedMap.GetCharacterDefinition(prefabID));
                unitController.originalCharData = Utilities.LazyClone<CharacterData>(editedMap.GetCharacterDefinition(prefabID));
                unitController.InitEntity();
            }
        }
    }

    private void ShowServerSettingsEditor(ServerConfig config)
    {
        // Each row editor sets toggled when the user changes its value. The flag gathers changes
        // across the whole panel for the check at the end.
        bool toggled = false;
        // Several config fields are shorts, so the editor's result is narrowed with a cast. Every
        // range given, up to 9999, fits in a short.
        config.squadSize = (short)DrawIntRangeSettingsEditor(config.squadSize, ref toggled, "Squad size:", 0, 6, 0.1f, 1, 10, false, false, false, false);

        config.enableXP = DrawEnumSettingEditor((System.Object)config.enableXP, ref toggled, "XP enabled:", Utilities.GetEnumValues<ServerConfig.XPSetting>(), 300);

		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20)));

		config.respawnTimer = (short)DrawIntRangeSettingsEditor(config.respawnTimer, ref toggled, "Respawn:", 0, 9999, 0.1f, 1, 10, false, true, true, false, "OFF");
        config.numberOfRounds = (short)DrawIntRangeSettingsEditor(config.numberOfRounds, ref toggled, "Rounds:", 1, 999, 0.1f, 1, 10, false, false, false, false);
        config.fragLimit = (short)DrawIntRangeSettingsEditor(config.fragLimit, ref toggled, "Frag limit:", 0, 999, 0.1f, 1, 10, false, false, true, false, "OFF");
        config.timeLimit = (short)DrawIntRangeSettingsEditor(config.timeLimit, ref toggled, "Time limit:", 0, 9999, 0.1f, 1, 10, false, true, true, false, "OFF");
        
        GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20)));
        
        config.friendlyFirePercent = DrawIntRangeSettingsEditor(config.friendlyFirePercent, ref toggled, "Friendly fire %:", 0, 200, 0.1f, 1, 10, false, false, true, false, "OFF");
        config.hostileFirePercent = DrawIntRangeSettingsEditor(config.hostileFirePercent, ref toggled, "Global dmg. multiplier %:", 0, 200, 0.1f, 1, 10, false, false, true, false, "OFF");
        config.instantDeath = DrawBoolSettingEditor(config.instantDeath, ref toggled, "Instant death:");
        GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20)));
		config.spectatorsEnabled = DrawBoolSettingEditor(config.spectatorsEnabled, ref toggled, "Spactators:");
		config.competitiveObservers = DrawBoolSettingEditor(config.competitiveObservers, ref toggled, "Competitive Observers:");
		// The free-for-all row appears only for maps whose supported game style is Custom_maps.
		// For other maps the stored value stays as it is.
		if (editedMap.supportedGameStyle == GameStyleID.Custom_maps)
		{
			config.freeForAllMode = DrawBoolSettingEditor(config.freeForAllMode, ref toggled, "Free for all mode:");
		}
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20)));
		// The range starts at -1, one below the first hour, and "Random" is passed as the text for
		// that row.
		config.hourOfDay = DrawIntRangeSettingsEditor(config.hourOfDay, ref toggled, "Hour of day:", -1, 23, 0.1f, 1, 10, true, false, false, true, "Random");

        config.weather = DrawEnumSettingEditor((System.Object)config.weather, ref toggled, "Weather:", Utilities.GetEnumValues<WeatherEffects>(), 300);

        GUILayout.FlexibleSpace();

        // After any change, the play-test settings are replaced with a fresh LazyClone of the
        // map's recommended setting.
        if (toggled)
        {
            playTestSettings = Utilities.LazyClone<ServerConfig>(editedMap.GetRecommendedSetting());
        }
    }

    /// <summary>
    /// Works on a boxed value so that a null input can be shown as "---". A null input starts as
    /// false, so the first click returns true.
    /// </summary>
    private bool DrawBoolSettingEditor(System.Object input, ref bool dataChanged, string title, float width = 300)
    {
        bool retValue = false;
        if (input != null)
        {
            retValue = (bool)input;
        }

        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        GUILayout.Label(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.FlexibleSpace();
        // The non-short-circuit | draws all three buttons on every pass. With || the later buttons
        // would be skipped whenever an earlier one was clicked, which would change the IMGUI
        // layout between events. Any of the three buttons flips the value.
        if (GUILayout.Button(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35)))
            | GUILayout.Button(input == null ? "---" : ((bool)input ? "ON" : "OFF"), GetScaledTextStyle("LabelDarkCenter", kMediumFont), GUILayout.Width(ScaledSize(width - 70)),
                                GUILayout.Height(ScaledSize(35)))
            | GUILayout.Button(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
        {
            retValue = !retValue;
            dataChanged = true;
        }
        GUILayout.EndHorizontal();
        return retValue;
    }

    /// <summary>
    /// Cycles input through the given values array and returns the chosen value, or the unchanged
    /// input when no button fires. A null input starts at default(T) and is shown as "---".
    /// </summary>
    private T DrawEnumSettingEditor<T>(System.Object input, ref bool dataChanged, string title, T[] values, float width = 300)
    {
        T retValue = default(T);
        if (input != null)
        {
            retValue = (T)input;
        }

        GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(35)));
        GUILayout.Label(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.FlexibleSpace();
        // A RepeatButton returns true while it is held. The change is applied on Repaint events,
        // or when the Utilities.EveryXSeconds call keyed by the title, with 0.3 seconds, returns
        // true.
        if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
        {
            if (Event.current.type == EventType.Repaint || Utilities.EveryXSeconds(title, 0.3f))
            {
                if (Event.current.type == EventType.Repaint) { Utilities.EveryXSeconds(title, 0.3f, true); }
                // The index is looked up with Equals on the boxed input. An input not in the array
                // gives -1, which becomes -2 here and then wraps to the last value.
                int index = Array.IndexOf(values, input);
                int newIndex = index - 1;
                // Stepping left wraps. For example, with 4 values, index 0 goes to 3.
                if (newIndex < 0) { newIndex = values.Length - 1; }
                retValue = values[newIndex];
                dataChanged = true; ;
            }
        }
        string nameToShow = input == null ? "---" : input.ToString(); if (nameToShow == null) { nameToShow = input.ToString(); }
        // The middle label is a plain Button, so it moves forward exactly one step per click. An
        // input not found gives index -1, so (-1 + 1) % length selects the first value.
        if (GUILayout.Button(nameToShow, GetScaledTextStyle("LabelDarkCenter", kMediumFont), GUILayout.Width(ScaledSize(width - 70)),
                                GUILayout.Height(ScaledSize(35))))
        {
            int index = Array.IndexOf(values, input);
            int newIndex = (index + 1) % values.Length;
            retValue = values[newIndex];
            dataChanged = true; ;
        }
        if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
        {
            if (Event.current.type == EventType.Repaint || Utilities.EveryXSeconds(title, 0.3f))
            {
                if (Event.current.type == EventType.Repaint) { Utilities.EveryXSeconds(title, 0.3f, true); }
                int index = Array.IndexOf(values, input);
                // Stepping right wraps with modulo. For example, with 4 values, index 3 goes to 0.
                int newIndex = (index + 1) % values.Length;
                retValue = values[newIndex];
                dataChanged = true;
            }
        }
        GUILayout.EndHorizontal();
        return retValue;
    }
}
