/*
 * Draws the map editor's property panels for a selected dropped item and for a vehicle with
 * Unity's immediate-mode GUI, so each method runs on every GUI event and rebuilds its layout from
 * the instance's current fields. Edits are written straight back to the instance. Both panels
 * begin with the entity tag editor. Ammo and seat-item slots pass their rects to HandleDrag and
 * HandleDrop, tagged with a DragLocation and a context (the holder or a seat index), and drops are
 * forwarded to HandleDropEvent.
 */
using System;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen {
	private const int MENUBUTTON_WIDTH = 80;

	/// <summary>
	/// Flipped by the Armory button in the weapon section; nothing else in these methods reads it.
	/// </summary>
	private bool showPopupArmory;
	/// <summary>
	/// Seat slot rects indexed by seat index, written only during Repaint and reused in the other
	/// events; the array isn't allocated or resized here, so it must already have an entry for
	/// every seat index.
	/// </summary>
	private Rect[] seatRects;

	private void DrawItemInstanceEditor(DroppedItemHolder itemHolderInstance) {
		DrawEntityTagEditor(itemHolderInstance);

		GUILayout.Label("Item properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

		GUILayout.BeginVertical(workingSkin.box);
		bool changed = false;
		ItemData itemData = AssetDB.GetInstance().FindItemData(itemHolderInstance.itemRef.itemID);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(new GUIContent(itemData.GetDisplayName(), AssetDB.GetInstance().GetPrefab<Texture2D>(itemData.displayProps.imageRef)), GetScaledTextStyle("MapEditorItemButton", kMediumFont), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188)));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		// The editor is given the range 1 to 99999; the cast shows that itemRef.amount is not
		// stored as an int.
		itemHolderInstance.itemRef.amount = DrawIntRangeSettingsEditor((int)itemHolderInstance.itemRef.amount, ref changed, "Amount:", 1, 99999, width: 300);
		itemHolderInstance.enablePhysics = DrawBoolSettingEditor(itemHolderInstance.enablePhysics, ref changed, "Physics:", 300);

		// Trap-only settings; while the item is a trap, role is reset to -1 on every pass.
		if (AssetDB.GetInstance().FindItemData(itemHolderInstance.itemRef.itemID).itemType == ItemType.Trap) {
			itemHolderInstance.trapActive = DrawBoolSettingEditor(itemHolderInstance.trapActive, ref changed, "Active trap:", 300);
			itemHolderInstance.team = DrawTeamSettingEditor(itemHolderInstance.team, ref changed, "Team:");
			itemHolderInstance.role = -1;
			// The sneak level can be edited only while the trap is active.
			if (itemHolderInstance.trapActive) {
				itemHolderInstance.trapSkillLevel = this.DrawIntRangeSettingsEditor(itemHolderInstance.trapSkillLevel, ref changed, "Trap sneak level:", 0, 200, width: 300);
			}
		}

		GUILayout.EndVertical();

		if (AssetDB.GetInstance().FindItemData(itemHolderInstance.itemRef.itemID).itemType == ItemType.Weapon) {
			GUILayout.Label("Loaded ammo: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
			Item itemInstance = itemHolderInstance.tmpLoadedAmmo;
			// An empty slot shows the "Ammo" caption, and a filled slot shows only the ammo's
			// image.
			GUILayout.Label(new GUIContent(itemInstance == null ? "Ammo" : string.Empty, itemInstance == null ? null : itemInstance.GetImage()), workingSkin.button, GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)), GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));

			// The rect of the slot label just drawn, used both to place the amount field and as
			// the drag and drop area.
			Rect itemLabelRect = GUILayoutUtility.GetLastRect();

			if (itemInstance != null) {
				// The amount field sits in the slot's top-right corner, 80 scaled units wide, and
				// shows the amount with an "x" prefix.
				string newAmountStr = GUI.TextField(new Rect(itemLabelRect.x + itemLabelRect.width - ScaledSize(80), itemLabelRect.y, ScaledSize(80), ScaledSize(40)), "x" + itemInstance.GetAmount(), GetScaledTextStyle("LabelDarkRight", kMediumFont));

				// Removes the prefix so that, for example, "x12" parses as 12.
				if (newAmountStr.StartsWith("x")) {
					newAmountStr = newAmountStr.Substring(1);
				}

				int newAmountParsed = itemInstance.GetAmount();
				int.TryParse(newAmountStr, out newAmountParsed);

				// The write-back happens only when the number differs, and loadedAmmoRef is
				// rebuilt from the edited item so both stay in step.
				if (!itemInstance.GetAmount().Equals(newAmountParsed)) {
					itemInstance.SetAmount(newAmountParsed);
					itemHolderInstance.loadedAmmoRef = ItemRef.FromItem(itemInstance);
				}
			}

			if (itemInstance != null) {
				HandleDrag(itemLabelRect, itemInstance, itemInstance.GetImage(), DragLocation.DroppedItemInstanceLoadedAmmo, itemHolderInstance);
			}

			// Registered even when the slot is empty, so ammo can be dropped into an empty slot.
			HandleDrop(itemLabelRect, DragLocation.DroppedItemInstanceLoadedAmmo, (DropEvent droppedEvent) => {
				HandleDropEvent(droppedEvent);
			}, itemHolderInstance);

			if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont))) {
				showPopupArmory = !showPopupArmory;
			}
			GUILayout.EndVertical();
		}

		GUILayout.FlexibleSpace();
	}

	private void DrawVehicleInstanceEditor(VehicleEntity vehicleInstance) {
		DrawEntityTagEditor(vehicleInstance);

		bool changed = false;

		GUILayout.Label("Vehicle properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

		GUILayout.BeginVertical(workingSkin.box);
		// The upper bound is the vehicle's current max HP, so current HP can't be set above it
		// here.
		vehicleInstance.currentHP = DrawIntRangeSettingsEditor((int)vehicleInstance.currentHP, ref changed, "Current HP:", 0, (int)vehicleInstance.GetMaxHP(), width: 300);
		GUILayout.EndVertical();

		GUILayout.BeginHorizontal();
		// The negative overflow draws the circle 10 scaled units inside its rect on every side;
		// the style object from the skin is modified on each pass.
		GUIStyle toggleStyle = workingSkin.GetStyle("CircleSelector");
		int offset = -(int)ScaledSize(10);
		toggleStyle.overflow = new RectOffset(offset, offset, offset, offset);

		// The non-short-circuit | makes both the toggle and the button draw on every event, so the
		// layout matches across events; a click on either one flips the flag.
		if (GUILayout.Toggle(vehicleInstance.customVehicleData, GUIContent.none, toggleStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != vehicleInstance.customVehicleData | GUILayout.Button("Custom properties", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
			vehicleInstance.customVehicleData = !vehicleInstance.customVehicleData;

			// Turning custom data off clears the seat items, replaces vehicleData with a LazyClone
			// of the prefab's data for this assetID, and then recreates the seat items from that
			// data.
			if (!vehicleInstance.customVehicleData) {
				vehicleInstance.ClearSeatItems();
				vehicleInstance.vehicleData = Utilities.LazyClone(AssetDB.GetInstance().GetPrefab<VehicleEntity>(vehicleInstance.assetID).vehicleData);
				vehicleInstance.InstantiateSeatItemsServer();
			}
		}

		GUILayout.EndHorizontal();

		// Everything from here until GUI.enabled is reset (custom properties, seats and armor) is
		// drawn greyed out unless custom data is on.
		if (!vehicleInstance.customVehicleData) {
			GUI.enabled = false;
		}

		GUILayout.Label("Custom properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);
		vehicleInstance.vehicleData.maxHP = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.maxHP, ref changed, "Max HP:", 1, 999999, width: 300);
		vehicleInstance.vehicleData.collisionDamage = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.collisionDamage, ref changed, "Collision Dmg.:", 0, 999999, width: 300);
		vehicleInstance.vehicleData.maxSpeed = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.maxSpeed, ref changed, "Max Speed:", 1, 100, width: 300);
		vehicleInstance.vehicleData.acceleration = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.acceleration, ref changed, "Acceleration:", 1, 1000, width: 300);
		vehicleInstance.vehicleData.turnRate = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.turnRate, ref changed, "Turn rate:", 0, 80, width: 300);
		vehicleInstance.vehicleData.brakeStrength = DrawIntRangeSettingsEditor((int)vehicleInstance.vehicleData.brakeStrength, ref changed, "Brake strength:", 1, 360, width: 300);
		GUILayout.EndVertical();

		GUILayout.Label("Seats:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);
		GUILayout.BeginHorizontal();

		GUILayout.Label("Number Seats: " + vehicleInstance.vehicleData.seats.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		// The new seat is named from the 1-based count, so with 2 seats it becomes "Seat 3"; mount
		// index -1 means no mount point.
		if (GUILayout.Button("+", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50)))) {
			Seat newSeat = new Seat();
			newSeat.name = "Seat " + (vehicleInstance.vehicleData.seats.Count + 1);
			newSeat.itemMountPointIndex = -1;
			newSeat.type = SeatType.Passenger;

			vehicleInstance.vehicleData.seats.Add(newSeat);
		}
		GUILayout.EndHorizontal();

		for (int i = 0; i < vehicleInstance.vehicleData.seats.Count; ++i) {
			Seat seat = vehicleInstance.vehicleData.seats[i];

			GUILayout.BeginVertical(workingSkin.box);
			GUILayout.BeginHorizontal();
			GUILayout.Label("Seat name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			seat.name = GUILayout.TextField(seat.name, GetScaledTextStyle("textarea", kMediumFont));

			// The open horizontal and vertical groups are closed before break so that Begin/End
			// calls stay balanced; seats after the removed one are drawn on the next pass.
			if (GUILayout.Button("X", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50)))) {
				vehicleInstance.vehicleData.seats.RemoveAt(i);
				changed = true;
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				break;
			}
			GUILayout.EndHorizontal();

			seat.type = this.DrawEnumSettingEditor(seat.type, ref changed, "Seat Type:", Utilities.GetEnumValues<SeatType>(), 300);

			// Entry 0 "None" stands for mount index -1, and entry k+1 for weapon mount k; for
			// example, mount index 1 selects options[2].
			string[] options = new string[vehicleInstance.weaponMounts.Length + 1];
			options[0] = "None";
			for (int k = 0; k < vehicleInstance.weaponMounts.Length; ++k) {
				options[k + 1] = vehicleInstance.weaponMounts[k].name;
			}
			string result = this.DrawEnumSettingEditor(options[seat.itemMountPointIndex + 1], ref changed, "Item mount point:", options, 300);
			// Converts the chosen label back to a mount index by subtracting one from its
			// position, so "None" gives -1.
			seat.itemMountPointIndex = Array.IndexOf(options, result) - 1;

			if (seat.itemMountPointIndex != -1) {
				Item seatItemInstance = seat.item;
				GUILayout.Label(seatItemInstance == null ? "Item slot" : string.Empty, workingSkin.button, GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)), GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));

				// GetLastRect returns a usable rect only during Repaint, so the other events reuse
				// the cached seatRects entry.
				if (Event.current.type == EventType.Repaint) {
					seatRects[i] = GUILayoutUtility.GetLastRect();
				}

				GUI.Label(seatRects[i], new GUIContent(seatItemInstance == null ? string.Empty : seatItemInstance.GetDisplayName(), seatItemInstance == null ? null : seatItemInstance.GetImage()), GetScaledTextStyle("MapEditorItemButton", 30));

				if (seatItemInstance != null) {
					HandleDrag(seatRects[i], seatItemInstance, seatItemInstance.GetImage(), DragLocation.SeatSlot, i);
				}

				// A successful drop marks the panel as changed; the seat index is passed as the
				// drop context.
				changed |= (HandleDrop(seatRects[i], DragLocation.SeatSlot, (DropEvent ev) => {
					HandleDropEvent(ev);
				}, i));
			}
			GUILayout.EndVertical();
		}
		GUILayout.EndVertical();

		// The armor editor is also drawn under the disabled state when custom data is off.
		DrawArmorPropertiesEditor(vehicleInstance, ref changed);

		GUI.enabled = true;

		// Drawn after GUI.enabled is restored, so the vehicle inventory stays editable whether or
		// not custom data is on.
		DrawInventory(vehicleInstance.inventory, false, false, true);

		GUILayout.FlexibleSpace();
	}
}
