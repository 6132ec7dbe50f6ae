/*
 * Draws the map editor's immediate-mode Unity GUI panels for editing placed units and writes each
 * edit straight into the unit's UnitController. DrawUnitInstanceEditor covers one unit: scene
 * properties, an appearance override for colors and decorations, an inventory override, and a
 * weapon range indicator. After each change it refreshes the unit's visuals, animation or
 * collider. DrawUnitMultiInstanceEditor gathers the values a selection shares, passing null where
 * units differ, and applies an edited value to every selected unit. Each Begin layout call must
 * stay paired with its End call, and GUI.enabled is turned off around override-only sections and
 * set back to true afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// When droppedToArmory is true, the shown armor, hand item and idle animation are refreshed
	/// from the inventory in this pass, even if DrawInventory reports nothing.
	/// </summary>
	void DrawUnitInstanceEditor(UnitController unitInstance, bool droppedToArmory)
	{
		// Display template reference
		GUILayout.BeginHorizontal();
		GUILayout.Label("Template: " + unitInstance.GetDisplayName(), GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		// The template is opened in the character editor. editedcharData must be set first because
		// the face lookup right after it reads its race and gender.
		if (GUILayout.Button("Open", GetScaledTextStyle("button", kSmallFont)))
		{
			SetEditorContent(EditorContent.charEditor);
			editedcharData = editedMap.GetCharacterDefinition(unitInstance.mapEntityDefinitionRef);
			FaceCache thisFaceCache = GetComponent<FaceCache>();
			availableFaces = thisFaceCache.GetAvailableFaces(editedcharData.race, editedcharData.gender);
		}
		GUILayout.EndHorizontal();
		DrawEntityTagEditor(unitInstance);

		// Display essential edited scene instance properties
		bool didChange = false;
		GUILayout.Label("Scene unit properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);

		
		// HP percentage
		unitInstance.mapEntityCurentHPPercent = DrawIntRangeSettingsEditor(unitInstance.mapEntityCurentHPPercent, ref didChange, 
			"Current HP % override:", 0, 100, 0.1f, 1, 10);


		// Team (allways enabled)
		unitInstance.team = DrawTeamSettingEditor(unitInstance.team, ref didChange);

		// Role (enabled only if teams are set to each other)
		unitInstance.role = DrawRoleSettingEditor(unitInstance.role, unitInstance.team, ref didChange);

		// Sneaking mode
		bool thisSneaking = DrawBoolSettingEditor(unitInstance.IsSneaking(), ref didChange, "Sneaking:", 300f);
		// The sneak RPC is sent only when the drawn value differs from the unit's state, so an
		// unchanged toggle sends nothing on each GUI pass.
		if (thisSneaking != unitInstance.IsSneaking())
		{
			unitInstance.SetSneakRPC(thisSneaking);
		}

		// Stance
		Stance thisStance = DrawEnumSettingEditor<Stance>(unitInstance.currentStance, ref didChange, "Stance:", Utilities.GetEnumValues<Stance>(), 300f);
		// A new stance replays the idle animation for that stance and the current weapon type,
		// then refreshes the capsule collider for the changed pose.
		if (thisStance != unitInstance.currentStance)
		{
			unitInstance.currentStance = thisStance;
			unitInstance.PlayAnimationRPC((int)AnimationSlot.Idle, (int)thisStance, (int)unitInstance.GetCurrentWeaponType(), 0, 0f, 1f, true);
			unitInstance.UpdateCapsuleCollider();
		}

		// Named AI behavior script
		unitInstance.namedAIBehavior = DrawEnumSettingEditor<string>(unitInstance.namedAIBehavior, ref didChange, "AI Script:", editedMap.GetAIBehaviorNames(), 300f);
		// Huntdown behavior
		unitInstance.currentBehavior = DrawEnumSettingEditor<Behavior>(unitInstance.currentBehavior, ref didChange, "AI Engage modifier:", Utilities.GetEnumValues<Behavior>(), 300f);

		// Recruitmaster flag (conditional, works only if campaign mission)
		GUILayout.BeginHorizontal();
		// GUIStyle is a reference type, so this overflow is set on the skin's own style and stays
		// set for later draws. A negative value such as -10 scaled shrinks the drawn circle inside
		// its 35x35 rect.
		GUIStyle recruitMasterStyle = workingSkin.GetStyle("CircleSelector");
		int recruitMasterOverflow = -(int)ScaledSize(10f);
		recruitMasterStyle.overflow = new RectOffset(recruitMasterOverflow, recruitMasterOverflow, recruitMasterOverflow, recruitMasterOverflow);
		// The recruit master toggle is drawn only for campaign missions. Elsewhere the flag keeps
		// its value but cannot be edited here.
		if (editedMap.supportedGameStyle == GameStyleID.CampaignMission)
		{
			// The non-short-circuit | means both the toggle and the label button are drawn on
			// every pass, so the layout has the same controls each event. Clicking either one
			// flips the flag.
			if ((GUILayout.Toggle(unitInstance.isRecruitMaster, GUIContent.none, recruitMasterStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != unitInstance.isRecruitMaster)
				| GUILayout.Button("Is Recrui tMaster", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
			{
				unitInstance.isRecruitMaster = !unitInstance.isRecruitMaster;
			}
		}
		GUILayout.EndHorizontal();

		GUILayout.EndVertical(); // box
		GUILayout.BeginHorizontal();
		GUIStyle appearanceOverrideStyle = workingSkin.GetStyle("CircleSelector");
		int appearanceOverrideOverflow = -(int)ScaledSize(10f);
		appearanceOverrideStyle.overflow = new RectOffset(appearanceOverrideOverflow, appearanceOverrideOverflow, appearanceOverrideOverflow, appearanceOverrideOverflow);
		if ((GUILayout.Toggle(unitInstance.mapEntityAppearanceOverride, GUIContent.none, appearanceOverrideStyle, GUILayout.Width(ScaledSize(35f)), 
			GUILayout.Height(ScaledSize(35f))) != unitInstance.mapEntityAppearanceOverride)
			| GUILayout.Button("Appearance override", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			unitInstance.mapEntityAppearanceOverride = !unitInstance.mapEntityAppearanceOverride;
			// Switching the override off copies the original character colors into both the
			// override fields and charInfo, recolors the unit, and replaces the decoration list
			// with the original decorations on the active armor model.
			if (!unitInstance.mapEntityAppearanceOverride)
			{
				// Reset colors and decoration overrides
				unitInstance.skinColorOverride.FillColor(unitInstance.originalCharData.skinColor.ToColor());
				unitInstance.hairColorOverride.FillColor(unitInstance.originalCharData.hairColor.ToColor());
				unitInstance.playerColorOverride.FillColor(unitInstance.originalCharData.playerColor.ToColor());
				unitInstance.charInfo.skinColor.FillColor(unitInstance.originalCharData.skinColor.ToColor());
				unitInstance.charInfo.hairColor.FillColor(unitInstance.originalCharData.hairColor.ToColor());
				unitInstance.charInfo.playerColor.FillColor(unitInstance.originalCharData.playerColor.ToColor());
				unitInstance.Recolor();
				unitInstance.mapEntityDecorationOverride.Clear();
				unitInstance.mapEntityDecorationOverride.AddRange(unitInstance.originalCharData.decorations);
				unitInstance.shownEquipedArmor.GetActiveInstance().armorModelProperties.UpdateDecorations(unitInstance.mapEntityDecorationOverride);
			}
		}
		GUILayout.FlexibleSpace();
		// Randomize can be clicked only while the appearance override is on. GUI.enabled is
		// restored right after the button.
		if (!unitInstance.mapEntityAppearanceOverride)
		{
			GUI.enabled = false;
		}
		if(GUILayout.Button("Randomize", GetScaledTextStyle("button", kSmallFont)))
		{
			// RandomizeCharacter fills the three override colors and the decoration list by ref;
			// the string it also takes is not used here. The new colors are then copied into
			// charInfo before Recolor so the model shows them.
			string dummyString = string.Empty;
            CharacterEditorUI.RandomizeCharacter(ref dummyString, unitInstance.charInfo.gender, ref unitInstance.skinColorOverride, ref unitInstance.hairColorOverride, ref unitInstance.playerColorOverride, ref unitInstance.mapEntityDecorationOverride);
			unitInstance.charInfo.skinColor.FillColor(unitInstance.skinColorOverride.ToColor());
			unitInstance.charInfo.hairColor.FillColor(unitInstance.hairColorOverride.ToColor());
			unitInstance.charInfo.playerColor.FillColor(unitInstance.playerColorOverride.ToColor());
			unitInstance.Recolor();
			unitInstance.shownEquipedArmor.GetActiveInstance().armorModelProperties.UpdateDecorations(unitInstance.mapEntityDecorationOverride);
		}
		GUI.enabled = true;
		GUILayout.EndHorizontal();
		if (!unitInstance.mapEntityAppearanceOverride)
		{
			GUI.enabled = false;
		}
		// The whole color and decoration block is disabled unless the appearance override is on,
		// until GUI.enabled is reset after the scroll view.
		GUILayout.BeginVertical(workingSkin.box, GUILayout.MinHeight(ScaledSize(300)));
		GUILayout.BeginHorizontal();
		
		GUILayout.Label("Skin color", GetScaledTextStyle("LabelDarkLeft", kSmallFont), GUILayout.Width(ScaledSize(120)));
		// An empty unstyled button serves as the color swatch. The picker callback runs later and
		// writes the chosen color into both the override and charInfo, then recolors.
		if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
		{
			OpenCustomColorDialog(unitInstance.skinColorOverride.ToColor(), GetCustomColorPickerPos, (Color res) => 
			{ 
				unitInstance.skinColorOverride.FillColor(res);
				unitInstance.charInfo.skinColor.FillColor(res);
				unitInstance.Recolor();
			});
		}
		// GUILayoutUtility.GetLastRect holds the button's real rect only outside the Layout event,
		// so the swatch quad is filled only on Repaint.
		if (Event.current.type == EventType.Repaint)
		{
			DrawQuad(GUILayoutUtility.GetLastRect(), unitInstance.skinColorOverride.ToColor());
		}
		GUILayout.Label(" Hair color", GetScaledTextStyle("LabelDarkLeft", kSmallFont), GUILayout.Width(ScaledSize(120)));
		if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
		{
			OpenCustomColorDialog(unitInstance.hairColorOverride.ToColor(), GetCustomColorPickerPos, (Color res) => 
			{ 
				unitInstance.hairColorOverride.FillColor(res);
				unitInstance.charInfo.hairColor.FillColor(res);
				unitInstance.Recolor();
			});
		}
		if (Event.current.type == EventType.Repaint)
		{
			DrawQuad(GUILayoutUtility.GetLastRect(), unitInstance.hairColorOverride.ToColor());
		}
		GUILayout.Label(" Armor color", GetScaledTextStyle("LabelDarkLeft", kSmallFont), GUILayout.Width(ScaledSize(140)));
		if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
		{
			OpenCustomColorDialog(unitInstance.playerColorOverride.ToColor(), GetCustomColorPickerPos, (Color res) => 
			{ 
				unitInstance.playerColorOverride.FillColor(res);
				unitInstance.charInfo.playerColor.FillColor(res);
				unitInstance.Recolor();
			});
		}
		if (Event.current.type == EventType.Repaint)
		{
			DrawQuad(GUILayoutUtility.GetLastRect(), unitInstance.playerColorOverride.ToColor());
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Label("Decorations:", GetScaledTextStyle("LabelDarkLeft", kSmallFont));
		decorationScrollPosition = GUILayout.BeginScrollView(decorationScrollPosition, false, true, GUIStyle.none, workingSkin.verticalScrollbar);
		GUILayout.BeginVertical();
		// There is one row per DecorationID value, and decorations are stored by their enum name.
		// toggleWorks tells whether the active armor model supports the decoration. A selected but
		// unsupported decoration gets the red style.
		foreach (var dec in Utilities.GetEnumValues<DecorationID>())
		{
			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));
			bool toggleValue = unitInstance.mapEntityDecorationOverride.Contains(dec.ToString());
			bool toggleWorks = unitInstance.shownEquipedArmor.GetActiveInstance().armorModelProperties.HasDecoration(dec);
			GUIStyle decorationStyle = workingSkin.GetStyle(toggleWorks ? "CircleSelector" : "CircleSelectorDim");
			if (toggleValue && !toggleWorks)
			{
				decorationStyle = workingSkin.GetStyle("CircleSelectorRed");
			}
			int decorationOverflow = -(int)ScaledSize(10f);
			decorationStyle.overflow = new RectOffset(decorationOverflow, decorationOverflow, decorationOverflow, decorationOverflow);
			// Flipping the toggle adds or removes the decoration name from the override list, then
			// pushes the whole list to the active armor model.
			if(GUILayout.Toggle(toggleValue, GUIContent.none, decorationStyle, GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(40))) != toggleValue)
			{
				if(unitInstance.mapEntityDecorationOverride.Contains(dec.ToString()))
				{
					unitInstance.mapEntityDecorationOverride.Remove(dec.ToString());
				}
				else
				{
					unitInstance.mapEntityDecorationOverride.Add(dec.ToString());
				}
				unitInstance.shownEquipedArmor.GetActiveInstance().armorModelProperties.UpdateDecorations(unitInstance.mapEntityDecorationOverride);
			}
			// Later checks override earlier ones. For example, selected plus unsupported first
			// becomes LabelBrightLeft, then LabelDimLeft, and ends as LabelDimRedLeft.
			string styleName = "LabelDarkLeft";
			if (toggleValue)
			{
				styleName = "LabelBrightLeft";
			}
			if (!toggleWorks)
			{
				styleName = "LabelDimLeft";
			}
			if (toggleValue && !toggleWorks)
			{
				styleName = "LabelDimRedLeft";
			}
			GUILayout.Label(dec.ToString(), GetScaledTextStyle(styleName, kMediumFont), GUILayout.Height(ScaledSize(40)));
			GUILayout.EndHorizontal();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUI.enabled = true;

		// The flag is set when the inventory override is just switched on, so the equipment
		// visuals refresh below in this same pass.
		bool recolorFinished = false;

		GUILayout.BeginHorizontal();
		GUIStyle inventoryOverrideStyle = workingSkin.GetStyle("CircleSelector");
		int inventoryOverrideOverflow = -(int)ScaledSize(10f);
		inventoryOverrideStyle.overflow = new RectOffset(inventoryOverrideOverflow, inventoryOverrideOverflow, inventoryOverrideOverflow, inventoryOverrideOverflow);
		if ((GUILayout.Toggle(unitInstance.mapEntityInvOverride, GUIContent.none, inventoryOverrideStyle, GUILayout.Width(ScaledSize(35f)), 
			GUILayout.Height(ScaledSize(35f))) != unitInstance.mapEntityInvOverride)
			| GUILayout.Button("Inventory override", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			unitInstance.mapEntityInvOverride = !unitInstance.mapEntityInvOverride;
			// Switching off restores the hand, armor and item refs in charInfo from the original
			// data. These refs must be set before LoadInventory reads them back into the reset
			// inventory, and InitEntity then runs on the restored state.
			if (!unitInstance.mapEntityInvOverride)
			{
				// Reset charinfo to original state and read it into inventory
				unitInstance.charInfo.hand1Ref = unitInstance.originalCharData.hand1Ref;
				unitInstance.charInfo.hand2Ref = unitInstance.originalCharData.hand2Ref;
				unitInstance.charInfo.armorRef = unitInstance.originalCharData.armorRef;
				unitInstance.charInfo.itemRefs.Clear();
				unitInstance.charInfo.itemRefs.AddRange(unitInstance.originalCharData.itemRefs);
				unitInstance.inventory.isTrader = false;
				unitInstance.inventory.Reset();
				unitInstance.charInfo.LoadInventory(unitInstance.inventory, false);
				unitInstance.InitEntity();
			}
			else
            {
				recolorFinished = true;
            }
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		if (!unitInstance.mapEntityInvOverride)
		{
			// Inventory editing stays disabled while the override is off. GUI.enabled is reset
			// after DrawInventory.
			GUI.enabled = false;
		}
		// When DrawInventory returns true, an item was dropped to the armory, or the override was
		// just enabled, the shown armor and hand-one item are taken from the inventory. The idle
		// animation is then replayed for the resulting weapon type.
		if (DrawInventory(unitInstance.inventory, true, true, true) || droppedToArmory || recolorFinished)
		{
			unitInstance.ShowEquipedArmor(unitInstance.inventory.GetEquipedItem(InventorySlot.Armor));
			unitInstance.ShowEquipedItem(unitInstance.inventory.GetEquipedItem(InventorySlot.Hand1), true);
			unitInstance.PlayAnimationRPC((int)AnimationSlot.Idle, (int)unitInstance.currentStance, (int)unitInstance.GetCurrentWeaponType(), 0, 0f, 1f, true);
		}
		GUI.enabled = true;


		// weapon range indicator
		GUILayout.BeginHorizontal();
		GUIStyle weaponRangeStyle = workingSkin.GetStyle("CircleSelector");
		int weaponRangeOverflow = -(int)ScaledSize(10f);
		weaponRangeStyle.overflow = new RectOffset(weaponRangeOverflow, weaponRangeOverflow, weaponRangeOverflow, weaponRangeOverflow);
		// showWeaponRangeIndicator is a field, so the choice persists across calls and units. The
		// indicator is set active or inactive on every pass.
		if ((GUILayout.Toggle(showWeaponRangeIndicator, GUIContent.none, weaponRangeStyle, GUILayout.Width(ScaledSize(35f)),
			GUILayout.Height(ScaledSize(35f))) != showWeaponRangeIndicator)
			| GUILayout.Button("Show main weapon range", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			showWeaponRangeIndicator = !showWeaponRangeIndicator;
		}
		weaponRangeIndicator.SetActive(showWeaponRangeIndicator);
		if (showWeaponRangeIndicator)
        {
			weaponRangeIndicator.transform.position = unitInstance.transform.position;
			// The scale is the current weapon mode's maxRange divided by 5 on all axes. For
			// example, a maxRange of 20 gives a scale of (4, 4, 4).
			weaponRangeIndicator.transform.localScale = Vector3.one * (unitInstance.activeWeaponController.GetCurrentMode().maxRange / 5f);
		}
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// units[0] is read without a check, so the list must hold at least one unit. Every unit must
	/// carry a UnitController.
	/// </summary>
	void DrawUnitMultiInstanceEditor(List<GameObject> units)
	{
		bool didChange = false;

		// Display essential edited scene instance properties
		GUILayout.Label("Scene unit properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);


		// Team (allways enabled)
		object thisTeam = Utilities.GetCachedComponent<UnitController>(units[0]).team;
		// Role (enabled only if teams are set to each other)
		object thisRole = Utilities.GetCachedComponent<UnitController>(units[0]).role;
		// Sneaking mode
		object thisSneaking = Utilities.GetCachedComponent<UnitController>(units[0]).IsSneaking();
		// Stance
		object thisStance = Utilities.GetCachedComponent<UnitController>(units[0]).currentStance;
		// Huntdown behavior
		object thisBehavior = Utilities.GetCachedComponent<UnitController>(units[0]).currentBehavior;
		// Named AI behavior script
		object thisNamedAIBehaviorScript = Utilities.GetCachedComponent<UnitController>(units[0]).namedAIBehavior;

		// The values start from the first unit. Any later unit that differs sets that value to
		// null, meaning mixed, and it stays null because Equals(null) is false. For example, teams
		// 1, 1, 2 give null. The values are boxed as object so they can hold null.
		for (int i = 1; i < units.Count; i++)
		{
			if (!Utilities.GetCachedComponent<UnitController>(units[i]).team.Equals(thisTeam))
			{
				thisTeam = null;
			}

			if (!Utilities.GetCachedComponent<UnitController>(units[i]).role.Equals(thisRole))
			{
				thisRole = null;
			}
			if (!Utilities.GetCachedComponent<UnitController>(units[i]).IsSneaking().Equals(thisSneaking))
			{
				thisSneaking = null;
			}
			if (!Utilities.GetCachedComponent<UnitController>(units[i]).currentStance.Equals(thisStance))
			{
				thisStance = null;
			}
			if (!Utilities.GetCachedComponent<UnitController>(units[i]).currentBehavior.Equals(thisBehavior))
			{
				thisBehavior = null;
			}
			if (!((object)Utilities.GetCachedComponent<UnitController>(units[i]).namedAIBehavior).Equals(thisNamedAIBehaviorScript))
			{
				thisNamedAIBehaviorScript = null;
			}
		}

		// Team
		int newTeam = DrawTeamSettingEditor(thisTeam, ref didChange);
		// didChange is reset after each field is applied. Without this, a team edit would also
		// push the role, sneak, stance and behavior values to every unit.
		if (didChange)
		{
			didChange = false;
			for (int i = 0; i < units.Count; i++)
			{
				Utilities.GetCachedComponent<UnitController>(units[i]).team = newTeam;
			}
		}

		// Role 
		if (thisTeam != null)
		{
			// Roles are edited only when all units share a team, because the role editor needs a
			// concrete team. That team is unboxed from the shared value.
			int newRole = DrawRoleSettingEditor(thisRole, (int)thisTeam, ref didChange);
			if (didChange)
			{
				didChange = false;
				for (int i = 0; i < units.Count; i++)
				{
					Utilities.GetCachedComponent<UnitController>(units[i]).role = newRole;
				}
			}
		}
		else
		{
			// Team edit is not set, do not allow role edit
			GUI.enabled = false;
			// When teams are mixed, a disabled role editor is still drawn with -1 values so the
			// panel layout stays the same.
			DrawRoleSettingEditor(-1, -1, ref didChange);
			GUI.enabled = true;
		}

		// Sneaking
		bool newSneaking = DrawBoolSettingEditor(thisSneaking, ref didChange, "Sneaking:", 300f);
		if (didChange)
		{
			didChange = false;
			for (int i = 0; i < units.Count; i++)
			{
				Utilities.GetCachedComponent<UnitController>(units[i]).SetSneakRPC(newSneaking);
			}
		}

		// Stance
		Stance newStance = DrawEnumSettingEditor<Stance>(thisStance, ref didChange, "Stance:", Utilities.GetEnumValues<Stance>(), 300f);
		if (didChange)
		{
			didChange = false;
			for (int i = 0; i < units.Count; i++)
			{
				UnitController thisUnit = Utilities.GetCachedComponent<UnitController>(units[i]);
				thisUnit.currentStance = newStance;
				// Each unit replays its idle animation with its own weapon type and refreshes its
				// collider, matching the single-unit editor.
				thisUnit.PlayAnimationRPC((int)AnimationSlot.Idle, (int)newStance, (int)thisUnit.GetCurrentWeaponType(), 0, 0f, 1f, true);
				thisUnit.UpdateCapsuleCollider();
			}
		}

		// Named AI behavior script
		string newNamedAIBehaviorScript = DrawEnumSettingEditor<string>(thisNamedAIBehaviorScript, ref didChange, 
			"AI script:", editedMap.GetAIBehaviorNames(), 300f);
		if (didChange)
		{
			didChange = false;
			for (int i = 0; i < units.Count; i++)
			{
				Utilities.GetCachedComponent<UnitController>(units[i]).namedAIBehavior = newNamedAIBehaviorScript;
			}
		}

		// Huntdown behavior
		Behavior newBehavor = DrawEnumSettingEditor<Behavior>(thisBehavior, ref didChange, "AI modifier:", Utilities.GetEnumValues<Behavior>(), 300f);
		if (didChange)
		{
			didChange = false;
			for (int i = 0; i < units.Count; i++)
			{
				Utilities.GetCachedComponent<UnitController>(units[i]).currentBehavior = newBehavor;
			}
		}

		// This closes the box opened for the scene unit properties. The flexible space then pushes
		// the panel content upward.
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
	}
}
