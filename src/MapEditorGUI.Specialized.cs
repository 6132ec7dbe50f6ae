/*
 * Draws the map editor's inspector panels for script conditions, timers and custom text entities,
 * plus the text fields that refer to other map objects by tag name, using Unity's immediate-mode
 * GUILayout, so every method here must run inside a GUI pass and keep its Begin/End calls paired.
 * The condition editor walks a list, draws per-type controls and reports whether any sub-editor
 * flagged a change. The reference fields check the typed name against the script engine and the
 * map's objectives, wave systems, dialogues and radio transmissions, and colour it red when
 * nothing matches. Both reference fields share the popup fields: the ">" button fills popupData
 * and puts a marker value in the field, and a later call swaps the marker for the name stored by
 * the popup callback, or clears it once the popup is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Edits the list in place and returns true only when a nested editor sets its ref flag or a
	/// drop lands on an item list. Reordering or deleting a condition never sets the flag.
	/// </summary>
	private bool DrawScriptConditionEditors(List<ScripCondition> conditions, string parentTagName)
	{
		bool changed = false;
		for (int i = 0; i < conditions.Count; i++)
		{
			GUILayout.BeginVertical(workingSkin.box);
			GUILayout.BeginHorizontal();
			GUILayout.Label(conditions[i].conditionType.ToString(), GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
			GUILayout.FlexibleSpace();
			// The first entry gets no up button and the last gets no down button. A swap takes
			// effect at once, so the rest of this pass draws whichever condition now sits at index
			// i.
			if (i > 0)
			{
				if (GUILayout.Button("/\\", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60f)), GUILayout.Width(ScaledSize(60f))))
				{
					ScripCondition condition = conditions[i];
					conditions.RemoveAt(i);
					conditions.Insert(i-1, condition);
				}
			}
			if (i < conditions.Count-1)
			{
				if (GUILayout.Button("\\/", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60f)), GUILayout.Width(ScaledSize(60f))))
				{
					ScripCondition condition = conditions[i];
					conditions.RemoveAt(i);
					conditions.Insert(i+1, condition);
				}
			}
			if (GUILayout.Button("X", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60f)), GUILayout.Width(ScaledSize(60f))))
			{
				// Removing shifts later items down, so the loop stops here instead of reading a
				// shifted or out-of-range index; the open groups are closed before leaving.
				conditions.RemoveAt(i);
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				break;
			}
			GUILayout.EndHorizontal();
			GUILayout.Space(5f);
			// Each condition type reuses the same generic fields (conditionTagName,
			// conditionTagName2, conditionTeam) for its own meaning, so the controls shown decide
			// how those fields are read.
			switch (conditions[i].conditionType)
			{
				case ScriptConditionType.AreAllTargetsDead:
				{
					GUILayout.Label("Trigger Targets TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					conditions[i].conditionTeam = DrawTeamSettingEditor(conditions[i].conditionTeam, ref changed, "Filter targets team:");
					break;
				}
				case ScriptConditionType.IsEntityInZone:
				{
					GUILayout.Label("Target Zone TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					GUILayout.Label("Target Entity TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName2 = DrawTagNameReferenceField(conditions[i].conditionTagName2);
					break;
				}
				case ScriptConditionType.CountUnitsInZone:
				{
					GUILayout.Label("Target Zone TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					conditions[i].conditionTeam = DrawTeamSettingEditor(conditions[i].conditionTeam, ref changed, "Filter unit team:");
					GUILayout.Label("Filter unit TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName2 = DrawTagNameReferenceField(conditions[i].conditionTagName2);
					// The comparison type and value are edited through refs directly on the
					// condition, so no assignment back is needed.
					DrawIntComparisonEditor(ref conditions[i].conditionComparisonType, ref conditions[i].conditionComparisonValue, ref changed, "Units in zone ");
					break;
				}
				case ScriptConditionType.IsWaveActive:
				{
					GUILayout.Label("Wavesystem Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawWaveSystemReferenceField(conditions[i].conditionTagName);
					conditions[i].conditionWaveIndex = DrawIntRangeSettingsEditor(conditions[i].conditionWaveIndex, ref changed, "Filter wave:", 0, 999, 0.25f, 1, 5, 
						false, false, true, false, "Any", 300);
					break;
				}
				case ScriptConditionType.IsTimerActive:
				{
					GUILayout.Label("Target timer Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					break;
				}
				case ScriptConditionType.IsTeamDead:
				case ScriptConditionType.IsTeamAlive:
				{
					conditions[i].conditionTeam = DrawTeamSettingEditor(conditions[i].conditionTeam, ref changed, "Target team:");
					break;
				}
				case ScriptConditionType.CountAliveUnitsOnTeam:
				{
					conditions[i].conditionTeam = DrawTeamSettingEditor(conditions[i].conditionTeam, ref changed, "Target team:");
					DrawIntComparisonEditor(ref conditions[i].conditionComparisonType, ref conditions[i].conditionComparisonValue, ref changed, "Alive on team ");
					break;
				}
				case ScriptConditionType.CheckObjectiveState:
				{
					GUILayout.Label("Objective ID:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
					conditions[i].conditionTagName = DrawObjectiveReferenceField(conditions[i].conditionTagName);
					conditions[i].conditionObjectiveState = DrawEnumSettingEditor(conditions[i].conditionObjectiveState, ref changed, "Expected state:", Utilities.GetEnumValues<ObjectiveState>(), 300);
					break;
				}
				case ScriptConditionType.UnitHasItem:
				{
					conditions[i].conditionTargetType = DrawEnumSettingEditor(conditions[i].conditionTargetType, ref changed, "Target:", Utilities.GetEnumValues<ScriptResponseTargetType>(), 300);
					// A tag name field appears only for the TagName target type; any earlier value
					// stays stored on the condition when another target is chosen.
					if (conditions[i].conditionTargetType == ScriptResponseTargetType.TagName)
					{
						conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					}
					
				// What items are needed?
					GUILayout.BeginHorizontal();
					// The armory toggle and the scroll position are single editor fields, so every
					// item-based condition on screen shares one toggle state and one scroll
					// offset.
					GUILayout.Label("Needed Items: " + conditions[i].conditionItemRefs.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont)))
					{
						showPopupArmory = !showPopupArmory;
					}
					GUILayout.EndHorizontal();
					// Height is 100 scaled units per item, clamped to 200..600 with integer maths:
					// 1 item gives 100, raised to 200; 3 items give 300; 7 items give 700, capped
					// at 600.
					inventoryScrollPosition = GUILayout.BeginScrollView(inventoryScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar, workingSkin.textArea, GUILayout.Height(ScaledSize(Mathf.Clamp(200*conditions[i].conditionItemRefs.Count / 2, 200, 600))));
						int colCounter = 0;
						GUILayout.BeginHorizontal();
						foreach (ItemRef itemRef in conditions[i].conditionItemRefs)
						{
							// The counter advances even for entries that draw nothing, so rows
							// break after every two list entries, not every two drawn items.
							colCounter++;
							// Null references and an item ID of 0 are not loaded, so those entries
							// draw nothing.
							Item item = itemRef != null && itemRef.itemID != 0 ? Utilities.LoadItem(itemRef.itemID, false) : null;
							if (item != null)
							{
								GUILayout.Label(new GUIContent(item.GetDisplayName(), item.GetImage()), GetScaledTextStyle("MapEditorItemButton", kMediumFont), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188)));
								Rect r = GUILayoutUtility.GetLastRect();
								GUI.Label(mineFieldItemRect, new GUIContent(item == null ? string.Empty : item.GetDisplayName(),
									item == null ? null : item.GetImage(), string.Empty), GetScaledTextStyle("MapEditorItemButton", 30));
								// amount
								item.SetAmount(itemRef.amount);
								// The amount field is placed absolutely over the top-right corner
								// of the item's layout rect, 80 scaled units wide.
								string amount = GUI.TextField(new Rect(r.x + r.width - ScaledSize(80), r.y, ScaledSize(80), ScaledSize(40)), "x" + item.GetAmount(), GetScaledTextStyle("LabelDarkRight", kMediumFont));
								if (amount.StartsWith("x"))
								{
									// The "x" prefix is stripped before parsing, so "x5" becomes
									// "5" and then 5.
									amount = amount.Substring(1);
								}
								int am = item.GetAmount();
								// int.TryParse overwrites its out value with 0 on failure, so text
								// such as "abc" or an emptied field stores an amount of 0.
								int.TryParse(amount, out am);
								item.SetAmount(am);
								// The parsed amount is written back to the ItemRef on every pass,
								// so edits persist without a separate change flag.
								itemRef.amount = am;
								HandleDrag(r, item, item.GetImage(), DragLocation.ScriptCondition, conditions[i]);
							}
							if (colCounter == 2)
							{
								colCounter = 0;
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.FlexibleSpace();
						
					GUILayout.EndScrollView();
					Rect lastRect = GUILayoutUtility.GetLastRect();
					// Drops are tested against the scroll view's whole rect, which GetLastRect
					// returns right after EndScrollView, and the drop result is OR-ed into the
					// change flag.
					changed |= HandleDrop(lastRect, DragLocation.ScriptCondition, HandleDropEvent, conditions[i]);
					
					break;
				}
				case ScriptConditionType.TeamHasItem:
				{
					// Same item list as UnitHasItem, but the target is a team instead of a unit or
					// tag.
					conditions[i].conditionTeam = DrawTeamSettingEditor(conditions[i].conditionTeam, ref changed, "Target team:");
					
				// What items are needed?
					GUILayout.BeginHorizontal();
					GUILayout.Label("Needed Items: " + conditions[i].conditionItemRefs.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont)))
					{
						showPopupArmory = !showPopupArmory;
					}
					GUILayout.EndHorizontal();
					// Same clamped height rule as the UnitHasItem list: 100 scaled units per item,
					// kept between 200 and 600.
					inventoryScrollPosition = GUILayout.BeginScrollView(inventoryScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar, workingSkin.textArea, GUILayout.Height(ScaledSize(Mathf.Clamp(200*conditions[i].conditionItemRefs.Count / 2, 200, 600))));
						int colCounter = 0;
						GUILayout.BeginHorizontal();
						foreach (ItemRef itemRef in conditions[i].conditionItemRefs)
						{
							colCounter++;
							// Empty references and item ID 0 draw nothing but still count toward
							// the two-per-row break below.
							Item item = itemRef != null && itemRef.itemID != 0 ? Utilities.LoadItem(itemRef.itemID, false) : null;
							if (item != null)
							{
								GUILayout.Label(new GUIContent(item.GetDisplayName(), item.GetImage()), GetScaledTextStyle("MapEditorItemButton", kMediumFont), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188)));
								Rect r = GUILayoutUtility.GetLastRect();
								GUI.Label(mineFieldItemRect, new GUIContent(item == null ? string.Empty : item.GetDisplayName(),
									item == null ? null : item.GetImage(), string.Empty), GetScaledTextStyle("MapEditorItemButton", 30));
								// amount
								item.SetAmount(itemRef.amount);
								string amount = GUI.TextField(new Rect(r.x + r.width - ScaledSize(80), r.y, ScaledSize(80), ScaledSize(40)), "x" + item.GetAmount(), GetScaledTextStyle("LabelDarkRight", kMediumFont));
								if (amount.StartsWith("x"))
								{
									amount = amount.Substring(1);
								}
								int am = item.GetAmount();
								// On a parse failure TryParse sets am to 0, so invalid text clears
								// the amount.
								int.TryParse(amount, out am);
								item.SetAmount(am);
								itemRef.amount = am;
								HandleDrag(r, item, item.GetImage(), DragLocation.ScriptCondition, conditions[i]);
							}
							if (colCounter == 2)
							{
								colCounter = 0;
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal();
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.FlexibleSpace();
						
					GUILayout.EndScrollView();
					Rect lastRect = GUILayoutUtility.GetLastRect();
					// Item drops onto this team condition are routed through the same drop handler
					// and flag as the unit case.
					changed |= HandleDrop(lastRect, DragLocation.ScriptCondition, HandleDropEvent, conditions[i]);
					
					break;
				}
				case ScriptConditionType.CheckLightState:
				{
					GUILayout.Label("Target light TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					// conditionTeam stores the required light state here. A value of -1 is
					// replaced with 0 before the enum cast, so the editor never receives -1, which
					// is not one of the two offered choices.
					if (conditions[i].conditionTeam == -1)
					{
						conditions[i].conditionTeam = 0;
					}
					conditions[i].conditionTeam = (int)DrawEnumSettingEditor((SwitchLightType)conditions[i].conditionTeam, ref changed, "Required state:", new [] { SwitchLightType.ON, SwitchLightType.OFF }, 300);
					break;
				}
				case ScriptConditionType.CheckSwitchState:
				{
					GUILayout.Label("Target switch TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
					conditions[i].conditionTagName = DrawTagNameReferenceField(conditions[i].conditionTagName);
					// Same reuse of conditionTeam as the light case: -1 becomes 0 before the value
					// is cast to SwitchLightType.
					if (conditions[i].conditionTeam == -1)
					{
						conditions[i].conditionTeam = 0;
					}
					conditions[i].conditionTeam = (int)DrawEnumSettingEditor((SwitchLightType)conditions[i].conditionTeam, ref changed, "Required state:", new [] { SwitchLightType.ON, SwitchLightType.OFF }, 300);
					break;
				}
			}

			GUILayout.EndVertical();
			GUILayout.Space(20f);
		}
		return changed;
	}

	/// <summary>
	/// The change flag is passed to the sub-editors but not read afterwards; every edit is written
	/// straight onto the timer.
	/// </summary>
	private void DrawTimerEventInstanceEditor(Timer timer)
	{
		bool changed = false;

		DrawEntityTagEditor(timer);
		timer.team = DrawTeamSettingEditor(timer.team, ref changed, "Team:");

		GUILayout.Space(20f);
		GUILayout.BeginHorizontal();
			// The style comes from the skin, so setting a negative overflow of 10 scaled units per
			// side changes the shared style; it is set again before each use so every toggle draws
			// the same way.
			GUIStyle tempStyle = workingSkin.GetStyle("CircleSelector");
			int padding = -(int)ScaledSize(10);
			tempStyle.overflow = new RectOffset(padding, padding, padding, padding);

			// The toggle returns the new value, so a difference from the stored one means it was
			// clicked. The label beside it is a button that flips the same bool, so clicking the
			// text also works.
			if (GUILayout.Toggle(timer.displayIngame, GUIContent.none, tempStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != timer.displayIngame)
			{
				timer.displayIngame = !timer.displayIngame;
			}
			if (GUILayout.Button("Display in-game", GetScaledTextStyle("LabelDarkLeft", kMediumFont)))
			{
				timer.displayIngame = !timer.displayIngame;
			}
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label("Displayed label:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		timer.displayedLabel = GUILayout.TextField(timer.displayedLabel, GetScaledTextStyle("textarea", kMediumFont));

		GUILayout.Space(20f);
		// The start value is kept between 1 and 999999 by the range editor.
		timer.startValue = DrawIntRangeSettingsEditor(timer.startValue, ref changed, "Start value", 1, 999999, 0.1f, 1, 1, false, true, false, false, string.Empty, 300);

		GUILayout.BeginHorizontal();
			tempStyle = workingSkin.GetStyle("CircleSelector");
			padding = -(int)ScaledSize(10);
			tempStyle.overflow = new RectOffset(padding, padding, padding, padding);

			if (GUILayout.Toggle(timer.autoStart, GUIContent.none, tempStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != timer.autoStart)
			{
				timer.autoStart = !timer.autoStart;
			}
			if (GUILayout.Button("Auto start", GetScaledTextStyle("LabelDarkLeft", kMediumFont)))
			{
				timer.autoStart = !timer.autoStart;
			}
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
			tempStyle = workingSkin.GetStyle("CircleSelector");
			padding = -(int)ScaledSize(10);
			tempStyle.overflow = new RectOffset(padding, padding, padding, padding);

			if (GUILayout.Toggle(timer.repeat, GUIContent.none, tempStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != timer.repeat)
			{
				timer.repeat = !timer.repeat;
			}
			if (GUILayout.Button("Repeat", GetScaledTextStyle("LabelDarkLeft", kMediumFont)))
			{
				timer.repeat = !timer.repeat;
			}
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// Edits here change the live CustomText component, and changes are pushed to its rendering and
	/// collider only at the end of the pass.
	/// </summary>
	private void DrawCustomTextInstanceEditor(CustomText text)
	{
		DrawEntityTagEditor(text);

		GUILayout.Label("Custom text properties: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);

		bool changed = false;
			GUILayout.BeginHorizontal();
				GUILayout.Label("Text:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
				// A null text is shown as empty, and the comparison sets the change flag only when
				// the typed string differs from the stored one.
				string temp = GUILayout.TextField(text.text ?? string.Empty, GetScaledTextStyle("textarea", kSmallFont), GUILayout.ExpandWidth(true));
				if (temp != text.text)
				{
					text.text = temp;
					changed = true;
				}
			GUILayout.EndHorizontal();

			// With the text container set to auto-size, no font size field is offered, since the
			// container controls the size.
			if (!text.targetText.autoSizeTextContainer)
			{
				text.fontSize = DrawIntRangeSettingsEditor(text.fontSize, ref changed, "Font size:", 1, 100, 0.1f, 1, 5, false, false, false, false, string.Empty, 300);
			}

			GUILayout.BeginHorizontal();
				GUILayout.Label("Base color:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				// The button has no style, so it is an invisible click area; the quad below fills
				// its rect with the current colour as a swatch.
				if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(300)), GUILayout.Height(ScaledSize(30))))
				{
					OpenCustomColorDialog(text.textColor, GetCustomColorPickerPos, 
					(Color res) =>
					{
						// The colour callback runs when the dialog returns a colour, outside this
						// pass, so it calls UpdateText itself instead of relying on the change
						// flag.
						text.textColor = res;
						text.UpdateText();
					});
				}

				// Drawing only on Repaint events keeps the swatch from being drawn during layout
				// or input passes.
				if (Event.current.type == EventType.Repaint)
				{
					DrawQuad(GUILayoutUtility.GetLastRect(), text.textColor);
				}
			GUILayout.EndHorizontal();

			// Only text and font-size edits reach here; both the displayed text and the collider
			// are refreshed because the text's size may have changed.
			if (changed)
			{
				text.UpdateText();
				text.UpdateCollider();
			}

		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
	}

	private void DrawEntityTagEditor(Entity entity)
	{
		GUILayout.BeginHorizontal();
			GUILayout.Label("Tag name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
			string oldName = entity.tagName;
			// A null tag name is edited as an empty string, so the field always has text to show.
			entity.tagName = GUILayout.TextField(entity.tagName ?? string.Empty, GetScaledTextStyle("textarea", kSmallFont), GUILayout.ExpandWidth(true));

			ScriptEngine scriptEngine = ScriptEngine.GetInstance();
			// The engine is told the old and new name on every pass, even when they match, so its
			// tagged-entity lookup follows any rename.
			scriptEngine.UpdateTaggedEntityName(oldName, entity.tagName, entity);

		GUILayout.EndHorizontal();
	}

	private string DrawTagNameReferenceField(string tagName)
	{
		bool unused;
		// Wrapper for callers that only want the edited name, not the validity result.
		return DrawTagNameReferenceField(tagName, out unused);
	}

	private string DrawTagNameReferenceField(string tagName, out bool valid)
	{
		GUILayout.BeginHorizontal();
		valid = false;

		// An empty name skips every lookup and stays invalid, so it is drawn red.
		if (tagName.Length > 0)
		{
			// A name counts as valid if it matches an entity tag, objective, wave system, dialogue
			// or radio transmission ID.
			valid = ScriptEngine.GetInstance().FindFirstEntityWithTagName(tagName) != null;
			valid |= FindObjectiveByID(tagName) != null;
			valid |= FindWaveSystemByID(tagName) != null;
			valid |= FindDialogueByID(tagName) != null;
			valid |= FindRadioTransmissionByID(tagName) != null;
		}

		if (!valid)
		{
			// The red content colour applies only to the text field; it is reset to white right
			// after so later controls draw normally.
			GUI.contentColor = Color.red;
		}
		tagName = GUILayout.TextField(tagName, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));

		GUI.contentColor = Color.white;
		// The Show button appears only when the name matches an entity, since objectives,
		// dialogues and the rest have no position to focus on.
		if (valid && ScriptEngine.GetInstance().FindFirstEntityWithTagName(tagName) != null)
		{
			if (GUILayout.Button("Show", GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(100f))))
			{
				Entity target = ScriptEngine.GetInstance().FindFirstEntityWithTagName(tagName);
				Select(target.gameObject, false);
				// Selects the first entity carrying this tag and moves the editor camera to its
				// position.
				IsoCameraMovement.GetInstance().SetPosition(target.transform.position);
			}
		}

		if (GUILayout.Button(">", GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
		{
			// The field is set to a marker value so that a later call can recognise that it is
			// waiting for a popup choice.
			tagName = "\u2063";
			tagNameSelectResult = null;
			TogglePopup();
			popupCallBack = (Action<string>)(s =>
			{
				// Only the part after the last "/" is kept: "Units/guard" becomes "guard", and a
				// name without "/" is kept whole.
				tagNameSelectResult = s.Substring(s.LastIndexOf("/") + 1);
			});
			// Input.mousePosition counts Y from the bottom while GUI coordinates count from the
			// top, so Y is flipped: with a screen height of 1080 and mouse Y of 200 the popup gets
			// 880.
			popupMouseY = Screen.height - (int)Input.mousePosition.y;
			CollectPopupDataForTagnames();
		}

		// The marker is swapped for the stored choice only when the field still holds the marker,
		// and the result is cleared so it is used once.
		if (tagNameSelectResult != null && tagName == "\u2063")
		{
			tagName = tagNameSelectResult;
			tagNameSelectResult = null;
		}
		// When the popup is closed with no choice, the marker is cleared to an empty name instead
		// of being kept.
		if (!showPopup && tagName == "\u2063")
		{
			tagName = string.Empty;
		}

		GUILayout.EndHorizontal();

		return tagName;
	}

	/// <summary>
	/// Builds the popup's two-level menu: the empty key maps to the list of category names, and
	/// each category name maps to its own list of names.
	/// </summary>
	private void CollectPopupDataForTagnames()
	{
		popupData.Clear();

		List<string> header = new List<string>();
		popupData.Add(string.Empty, header);

		string[] categories = new[]
		{
			"Units",
			"Containers",
			"Doors",
			"Items",
			"Vehicles",
			"Miscellaneous",
			"Traps",
			"Ladders",
			"Barricades",
			"Turrets",
			"Lights",
			"Capture_resources",
			"Switches",
			"Zones",
			"Spawns",
			"Markers",
			"Script events",
			"Timers"
		};

		for (int i = 0; i < categories.Length; i++)
		{
			// Index 5 ("Miscellaneous") and index 16 ("Script events") are left out of the menu.
			if (i == 16 || i == 5)
			{
				continue;
			}
			
			header.Add(categories[i]);
			popupData.Add(categories[i], new List<string>());

			// The loop index is cast to EntityType, so the category order in the array is what
			// links each label to an entity type.
			foreach (Entity ent in ScriptEngine.GetInstance().FindAllEntitiesByType((EntityType)i))
			{
				// Entities without a tag are skipped, and a tag shared by several entities is
				// listed once.
				if (ent != null && ent.tagName != null && ent.tagName.Length > 0 && !popupData[categories[i]].Contains(ent.tagName))
				{
					popupData[categories[i]].Add(ent.tagName);
				}
			}
		}

		// Dialogues
		List<string> diagList = new List<string>();
		foreach (Dialogue diag in editedMap.dialogues)
		{
			// Dialogues with an empty ID are skipped; IDs are not de-duplicated the way entity
			// tags are.
			if (diag.dialogueID.Length > 0)
			{
				diagList.Add(diag.dialogueID);
			}
		}
		header.Add("Dialogue");
		popupData.Add("Dialogue", diagList);

		// Radio transmissions
		List<string> radioList = new List<string>();
		foreach (RadioTransmission radio in editedMap.transmissions)
		{
			// Transmissions with an empty ID are left out of the list.
			if (radio.transmissionID.Length > 0)
			{
				radioList.Add(radio.transmissionID);
			}
		}
		header.Add("Radio transmissions");
		popupData.Add("Radio transmissions", radioList);
	}

	private string DrawWaveSystemReferenceField(string tagName)
	{
		GUILayout.BeginHorizontal();
		// Validity here checks only wave systems, unlike the general tag field.
		bool valid = FindWaveSystemByID(tagName) != null;

		if (!valid)
		{
			GUI.contentColor = Color.red;
		}
		tagName = GUILayout.TextField(tagName, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));

		GUI.contentColor = Color.white;

		if (GUILayout.Button(">", GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
		{
			tagName = "\u2063";
			tagNameSelectResult = null;
			TogglePopup();
			popupCallBack = (Action<string>)(s =>
			{
				tagNameSelectResult = s.Substring(s.LastIndexOf("/") + 1);
			});
			popupMouseY = Screen.height - (int)Input.mousePosition.y;
			// The popup gets a flat menu: the empty key holds every wave system name, and there
			// are no category lists.
			popupData.Clear();
			
			List<string> header = new List<string>();
			popupData.Add(string.Empty, header);
			for (int i = 0; i < editedMap.wavesystems.Count; i++)
			{
				header.Add(editedMap.wavesystems[i].name);
			}
			
		}
		// The same marker handshake as the tag field: the stored choice replaces the marker once,
		// and closing the popup without a choice clears the field.
		if (tagNameSelectResult != null && tagName == "\u2063")
		{
			tagName = tagNameSelectResult;
			tagNameSelectResult = null;
		}
		if (!showPopup && tagName == "\u2063")
		{
			tagName = string.Empty;
		}

		GUILayout.EndHorizontal();

		return tagName;
	}
}
