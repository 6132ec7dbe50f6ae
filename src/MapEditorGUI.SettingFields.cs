/*
 * Draws the map editor's setting rows with Unity's immediate-mode GUI, so each method runs on
 * every GUI event and rebuilds its controls from the values passed in. A typical row has a title
 * button, left and right arrow repeat buttons and a text field. The edited value comes back either
 * as the return value or through ref parameters, and dataChanged is set whenever it moves. Arrow
 * steps are throttled through Utilities.EveryXSeconds using the row title, and typed text is
 * parsed back on each pass and clamped or wrapped into range. The shared lastKeyboardControl field
 * lets a field select all of its text when it gains focus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen {

	/// <summary>
	/// Edits a comparison operator and an integer operand in one row, writing both back through
	/// ref. The title is also used to build the text field's control name, so two rows drawn with
	/// the same title would share focus.
	/// </summary>
	private void DrawIntComparisonEditor(ref ComparisonType type, ref int value, ref bool dataChanged, string title) 
	{
		GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), new GUILayoutOption[] { GUILayout.Height(ScaledSize(35f)) });

		bool beginRenameTF = false;
		// Clicking the title does not edit anything here; it only flags that the text field below
		// should take focus and select its text.
		if (GUILayout.Button(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0])) {
			beginRenameTF = true;
		}
		GUILayout.FlexibleSpace();
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) })) {
			// RepeatButton stays true while held, so the EveryXSeconds check limits a held arrow
			// to one step per 0.3 seconds; scroll-wheel events step at once.
			if (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, 0.3f)) {
				if (Event.current.type == EventType.ScrollWheel) {
					Utilities.EveryXSeconds(title, 0.3f, true);
				}
				// Steps backwards and wraps from the first enum value to the last, e.g. index 0
				// becomes Length - 1.
				int dir = (int)type - 1;
				if (dir < 0) {
					dir = Utilities.GetEnumValues<ComparisonType>().Length - 1;
				}
				type = (ComparisonType)dir;
				dataChanged = true;
			}
		}

		string comparisonLabel = "---";
		// The six labels are indexed by the enum's integer value, so the enum order must match
		// this array and hold no more than six values.
		string[] comparisonTypeLabels = { "==", "!=", ">", ">=", "<", "<=" };

		comparisonLabel = comparisonTypeLabels[(int)type];

		// Clicking the operator label cycles forward like the right arrow; the modulo wraps the
		// last value back to 0.
		if (GUILayout.Button(comparisonLabel, GetScaledTextStyle("LabelDarkCenter", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(100f)), GUILayout.Height(ScaledSize(35f)) })) {
			int dir = (int)type + 1;
			dir %= Utilities.GetEnumValues<ComparisonType>().Length;
			type = (ComparisonType)dir;
			dataChanged = true;
		}

		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) })) {
			if (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, 0.3f)) {
				if (Event.current.type == EventType.ScrollWheel) {
					Utilities.EveryXSeconds(title, 0.3f, true);
				}
				int dir = (int)type + 1;
				dir %= Utilities.GetEnumValues<ComparisonType>().Length;
				type = (ComparisonType)dir;
				dataChanged = true;
			}
		}

		if (beginRenameTF) {
			// FocusControl looks the field up by name, which SetNextControlName assigns on the
			// next line, so the title click and the field must agree on "textfield_" + title.
			GUI.FocusControl("textfield_" + title);
		}
		GUI.SetNextControlName("textfield_" + title);
		string stringVal = GUILayout.TextField(value.ToString(), GetScaledTextStyle("LabelDarkCenter", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(100f)), GUILayout.Height(ScaledSize(35f)) });
		int newIntVal;
		// A failed parse leaves newIntVal at 0, so clearing the field or typing "abc" sets the
		// operand to 0 and marks the data changed.
		int.TryParse(stringVal, out newIntVal);
		if (newIntVal != value) {
			value = newIntVal;
			dataChanged = true;
		}

		// Comparing against the previous pass's keyboard control detects the moment focus arrives,
		// and selecting all then lets typing replace the whole value; the field is updated
		// afterwards for the next row.
		int keyboardControl = GUIUtility.keyboardControl;
		if (keyboardControl != this.lastKeyboardControl) {
			string focusedControl = GUI.GetNameOfFocusedControl();
			if (focusedControl == "textfield_" + title) {
				TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
				stateObject.SelectAll();
			}
		}
		lastKeyboardControl = keyboardControl;

		if (beginRenameTF) {
			// After a title click the text is selected right away as well, without waiting for the
			// focus change to be detected.
			TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
			stateObject.SelectAll();
		}

		if (GUI.GetNameOfFocusedControl() == "textfield_" + title) {
			// Escape, Return or keypad Enter drops keyboard focus and resets hotControl, which
			// ends editing in the field.
			if (Event.current.keyCode == KeyCode.Escape || Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) {
				GUI.FocusControl(null);
				GUIUtility.hotControl = -1;
			}
		}

		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Returns the edited integer, kept within [minVal, maxVal]. The value can be shown as time or
	/// as a special label for 0 or -1, and typed text in those forms is parsed back to numbers.
	/// </summary>
	private int DrawIntRangeSettingsEditor(int input, ref bool dataChanged, string title, int minVal, int maxVal, float stepSpeed = 0.1f, int step = 1, int largeStep = 10, bool wrap = false, bool displayAsTime = false, bool zeroIsSpecial = false, bool minusOneIsSpecial = false, string specialValueLabel = "", float width = 300f) {
		int result = input;
		GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), new GUILayoutOption[] { GUILayout.Height(ScaledSize(35f)) });

		bool beginRenameTF = false;
		if (GUILayout.Button(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0])) {
			beginRenameTF = true;
		}

		GUILayout.FlexibleSpace();
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) })) {
			if (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed)) {
				// A held arrow moves by largeStep; a scroll-wheel event moves by step, or by
				// largeStep with Shift. E.g. 50 with step 1 and largeStep 10 becomes 40 when held
				// and 49 on a plain scroll.
				int stepSize = largeStep;
				if (Event.current.type == EventType.ScrollWheel) {
					stepSize = ((!Event.current.shift) ? step : largeStep);
					Utilities.EveryXSeconds(title, stepSpeed, true);
				}
				result -= stepSize;
				// Wrapping jumps straight to the other end rather than carrying the remainder:
				// with range 0..100, 5 - 10 gives -5, which becomes 100 with wrap or 0 without.
				if (result < minVal) {
					if (wrap) {
						result = maxVal;
					} else {
						result = minVal;
					}
				}
				dataChanged = true;
			}
		}

		// The displayed text is chosen in order of number, time and special label, so a special
		// label wins over the time format when it applies.
		string text = string.Concat(result, string.Empty);
		if (displayAsTime) {
			text = Utilities.SecToTime(result);
		}
		if (zeroIsSpecial && result == 0) {
			text = specialValueLabel;
		}
		if (minusOneIsSpecial && result == -1) {
			text = specialValueLabel;
		}
		if (beginRenameTF) {
			GUI.FocusControl("textfield_" + title);
		}
		GUI.SetNextControlName("textfield_" + title);
		// The field shows the value after any left-arrow step of this pass; a right-arrow step
		// made later in the pass only appears on the next one.
		text = GUILayout.TextField(text, GetScaledTextStyle("LabelDarkCenter", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(width - 70f)), GUILayout.Height(ScaledSize(35f)) });

		int keyboardControl = GUIUtility.keyboardControl;
		if (keyboardControl != this.lastKeyboardControl) {
			string focusedControl = GUI.GetNameOfFocusedControl();
			if (focusedControl == "textfield_" + title) {
				TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
				stateObject.SelectAll();
			}
		}
		lastKeyboardControl = keyboardControl;

		if (beginRenameTF) {
			TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
			stateObject.SelectAll();
		}

		if (GUI.GetNameOfFocusedControl() == "textfield_" + title) {
			if (Event.current.keyCode == KeyCode.Escape || Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) {
				GUI.FocusControl(null);
				GUIUtility.hotControl = -1;
			}
		}

		// The text is parsed back on every pass. Unedited text round-trips to the same value and
		// changes nothing; only a real edit differs from result.
		int parsedValue = result;
		if (displayAsTime) {
			int seconds = Utilities.TimeToSec(text);
			// TimeToSec returning -1 is treated as unparseable, and the value falls back to the
			// caller's input.
			parsedValue = ((seconds != -1) ? seconds : input);
		} else if (zeroIsSpecial && text.Equals(specialValueLabel)) {
			parsedValue = 0;
		} else if (minusOneIsSpecial && (text.Length == 0 || text.Equals(specialValueLabel))) {
			parsedValue = -1;
		} else {
			// A failed integer parse yields 0, which the clamp below then moves into range. E.g.
			// with range 1..10, clearing the field gives 1.
			int.TryParse(text, out parsedValue);
		}
		// Typed values outside the range are clamped, or wrapped to the opposite end. E.g. typing
		// 250 with range 0..100 gives 100, or 0 with wrap.
		if (result != parsedValue) {
			result = parsedValue;
			if (result < minVal) {
				if (wrap) {
					result = maxVal;
				} else {
					result = minVal;
				}
			}
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		// The right arrow is handled after the text has been parsed, so its step applies on top of
		// any value typed in this pass.
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) }) && (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed))) {
			int stepSize = largeStep;
			if (Event.current.type == EventType.ScrollWheel) {
				stepSize = ((!Event.current.shift) ? step : largeStep);
				Utilities.EveryXSeconds(title, stepSpeed, true);
			}
			result += stepSize;
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		GUILayout.EndHorizontal();
		return result;
	}

	/// <summary>
	/// Returns the edited float within [minVal, maxVal]. It is shown with a fixed number of
	/// decimals in the invariant culture, and 0 is optionally shown as OFF.
	/// </summary>
	private float DrawFloatRangeSettingsEditor(float input, int decimals, ref bool dataChanged, string title, float minVal, float maxVal, float stepSpeed = 0.1f, float step = 0.1f, float largeStep = 1f, bool zeroIsOFF = false, bool wrap = false, float width = 300f) {
		float result = input;
		GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), new GUILayoutOption[] { GUILayout.Height(ScaledSize(35f)) });
		bool beginRenameTF = false;
		if (GUILayout.Button(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0])) {
			beginRenameTF = true;
		}
		GUILayout.FlexibleSpace();
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) }) && (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed))) {
			// Unlike the integer editors, the step here depends only on Shift: a held arrow moves
			// by step, or by largeStep with Shift.
			float stepSize = (!Event.current.shift) ? step : largeStep;
			Utilities.EveryXSeconds(title, stepSpeed, true);
			result -= stepSize;
			if (result < minVal) {
				if (wrap) {
					result = maxVal;
				} else {
					result = minVal;
				}
			}
			dataChanged = true;
		}
		// Because the shown text is rounded to decimals places and parsed back, a value with more
		// precision snaps to the shown one. E.g. 1.234 with two decimals becomes 1.23 and sets
		// dataChanged just by being drawn.
		string text = result.ToString("F" + decimals, CultureInfo.InvariantCulture);
		if (zeroIsOFF && result == 0f) {
			text = "OFF";
		}
		if (beginRenameTF) {
			GUI.FocusControl("textfield_" + title);
		}
		GUI.SetNextControlName("textfield_" + title);
		text = GUILayout.TextField(text, GetScaledTextStyle("LabelDarkCenter", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(width - 70f)), GUILayout.Height(ScaledSize(35f)) });

		int keyboardControl = GUIUtility.keyboardControl;
		if (keyboardControl != this.lastKeyboardControl) {
			string focusedControl = GUI.GetNameOfFocusedControl();
			if (focusedControl == "textfield_" + title) {
				TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
				stateObject.SelectAll();
			}
		}
		lastKeyboardControl = keyboardControl;

		if (beginRenameTF) {
			GUI.FocusControl("textfield_" + title);
			TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
			stateObject.SelectAll();
		}
		if (GUI.GetNameOfFocusedControl() == "textfield_" + title) {
			if (Event.current.keyCode == KeyCode.Escape || Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) {
				GUI.FocusControl(null);
				GUIUtility.hotControl = -1;
			}
		}
		float parsedValue = result;
		// With zeroIsOFF, only the exact spellings "OFF" and "off" map back to 0.
		if (zeroIsOFF && (text.Equals("OFF") || text.Equals("off"))) {
			parsedValue = 0f;
		} else if (!float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue)) {
			parsedValue = result;
		}
		if (result != parsedValue) {
			result = parsedValue;
			if (result < minVal) {
				if (wrap) {
					result = maxVal;
				} else {
					result = minVal;
				}
			}
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) }) && (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed))) {
			float stepSize = (!Event.current.shift) ? step : largeStep;
			Utilities.EveryXSeconds(title, stepSpeed, true);
			result += stepSize;
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		GUILayout.EndHorizontal();
		return result;
	}
	
	/// <summary>
	/// Draws four 0..100 resistance rows for the entity and writes each result straight into the
	/// concrete type's fields. Entity types not listed get an empty box.
	/// </summary>
	private void DrawArmorPropertiesEditor(DestructibleEntity data, ref bool dataChanged) {
		GUILayout.Label("Armor Properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		// Each row starts from GetResistance truncated to int, so a fractional resistance is
		// stored back as its integer part after the row is drawn.
		switch (data.entityType) {
			case EntityType.Barricade:
				((Barricade)data).currentProperties.mechanicalDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Mechanical), ref dataChanged, "Mechanical res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Barricade)data).currentProperties.fireDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Fire), ref dataChanged, "Fire res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Barricade)data).currentProperties.explosionDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Explosion), ref dataChanged, "Explosion res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Barricade)data).currentProperties.energyDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Energy), ref dataChanged, "Energy res.:", 0, 100, 0.1f, 1, 10, false, false);
				break;
			case EntityType.Container:
				((Container)data).currentProperties.mechanicalDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Mechanical), ref dataChanged, "Mechanical res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Container)data).currentProperties.fireDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Fire), ref dataChanged, "Fire res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Container)data).currentProperties.explosionDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Explosion), ref dataChanged, "Explosion res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Container)data).currentProperties.energyDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Energy), ref dataChanged, "Energy res.:", 0, 100, 0.1f, 1, 10, false, false);
				break;
			case EntityType.Door:
				((DoorEntity)data).currentProperties.mechanicalDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Mechanical), ref dataChanged, "Mechanical res.:", 0, 100, 0.1f, 1, 10, false, false);
				((DoorEntity)data).currentProperties.fireDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Fire), ref dataChanged, "Fire res.:", 0, 100, 0.1f, 1, 10, false, false);
				((DoorEntity)data).currentProperties.explosionDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Explosion), ref dataChanged, "Explosion res.:", 0, 100, 0.1f, 1, 10, false, false);
				((DoorEntity)data).currentProperties.energyDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Energy), ref dataChanged, "Energy res.:", 0, 100, 0.1f, 1, 10, false, false);
				break;
			case EntityType.Turret:
				((Turret)data).currentProperties.mechanicalDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Mechanical), ref dataChanged, "Mechanical res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Turret)data).currentProperties.fireDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Fire), ref dataChanged, "Fire res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Turret)data).currentProperties.explosionDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Explosion), ref dataChanged, "Explosion res.:", 0, 100, 0.1f, 1, 10, false, false);
				((Turret)data).currentProperties.energyDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Energy), ref dataChanged, "Energy res.:", 0, 100, 0.1f, 1, 10, false, false);
				break;
			// Vehicles keep their resistances in vehicleData rather than currentProperties.
			case EntityType.Vehicle:
				((VehicleEntity)data).vehicleData.mechanicalDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Mechanical), ref dataChanged, "Mechanical res.:", 0, 100, 0.1f, 1, 10, false, false);
				((VehicleEntity)data).vehicleData.fireDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Fire), ref dataChanged, "Fire res.:", 0, 100, 0.1f, 1, 10, false, false);
				((VehicleEntity)data).vehicleData.explosionDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Explosion), ref dataChanged, "Explosion res.:", 0, 100, 0.1f, 1, 10, false, false);
				((VehicleEntity)data).vehicleData.energyDR = DrawIntRangeSettingsEditor((int)data.GetResistance(GameDamageType.Energy), ref dataChanged, "Energy res.:", 0, 100, 0.1f, 1, 10, false, false);
				break;
		}
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Shows a team picker where "None" maps to -1 and team i maps to i. The input is a boxed int
	/// index or null.
	/// </summary>
	private int DrawTeamSettingEditor(object input, ref bool dataChanged, string title = "Team:") {
		if (input != null && input is int) {
			// The index shifts by one because slot 0 of the label list is "None". E.g. team 1
			// becomes label index 2.
			input = (int)input + 1;
		}
		string[] data = new string[this.editedMap.teams.Count + 1];
		data[0] = "None";
		for (int i = 0; i < this.editedMap.teams.Count; i++) {
			data[i + 1] = this.editedMap.teams[i].teamName;
		}

		// A null input, or one past the end of the list, is passed on as null rather than as a
		// team name.
		string result = DrawEnumSettingEditor<string>(input == null || data.Length - 1 < (int)input ? null : data[(int)input], ref dataChanged, title, data);
		int resultIndex = Array.IndexOf(data, result);
		// Converts the label index back to a team index. "None" (0) becomes -1, and a label not
		// found stays at -1. IndexOf returns the first match, so with duplicate team names the
		// first one's index is returned.
		resultIndex += resultIndex >= 0 ? -1 : 0;
		return resultIndex;
	}

	/// <summary>
	/// Shows a role picker for the given team; roles are numbered like teams, with "None" as -1.
	/// </summary>
	private int DrawRoleSettingEditor(object input, int currentTeam, ref bool dataChanged) {
		if (input != null && input is int) {
			input = (int)input + 1;
		}
		// With no team (-1) the list holds only "None". Any other currentTeam must be a valid
		// index into editedMap.teams.
		string[] data = new string[currentTeam == -1 ? 1 : this.editedMap.teams[currentTeam].roles.Count + 1];
		data[0] = "None";
		if (currentTeam != -1) {
			for (int i = 0; i < this.editedMap.teams[currentTeam].roles.Count; i++) {
				data[i + 1] = this.editedMap.teams[currentTeam].roles[i].roleName;
			}
		}

		// An input past the end of the role list shows "None", while a null input is passed on as
		// null.
		string result = DrawEnumSettingEditor<string>(input == null ? null : (int)input >= data.Length ? "None" : data[(int)input], ref dataChanged, "Role:", data);
		int resultIndex = Array.IndexOf(data, result);
		// "None" gives -1 and role i gives i; a result missing from the list gives -2.
		return resultIndex - 1;
	}
	
	/// <summary>
	/// Draws an asset reference row. Clicking it opens the popup chooser and fills popupData; the X
	/// button clears the reference. New values reach the caller only through callBack.
	/// </summary>
	private void DrawAssetRefPropertyEditor(string input, AssetRefType type, string title, Action<string> callBack) {
		GUILayout.BeginHorizontal(this.workingSkin.GetStyle("GameSettingsHighligh"), new GUILayoutOption[0]);
		GUILayout.Label(title, this.GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(250f)) });
		bool hasInput = input != null && input.Length != 0;
		if (GUILayout.Button((!hasInput) ? "Click to select..." : input, this.GetScaledTextStyle("button", kSmallFont, TextAnchor.MiddleLeft), new GUILayoutOption[] { GUILayout.Height(ScaledSize(35f)), GUILayout.ExpandWidth(true) })) {
			TogglePopup();
			this.popupCallBack = callBack;
			// Input.mousePosition counts y from the bottom of the screen while GUI coordinates
			// count from the top, hence the subtraction.
			this.popupMouseY = Screen.height - (int)Input.mousePosition.y;
			string[] assetPathListingForType = AssetDB.GetAssetPathListingForType(type);
			this.popupData.Clear();
			// popupData maps a folder prefix to the names directly under it, with the empty key as
			// the root; it is rebuilt only on this click.
			this.popupData.Add(string.Empty, new List<string>());
			string[] paths = assetPathListingForType;
			for (int i = 0; i < paths.Length; i++) {
				// E.g. "a/b/c" adds "a" under "", "b" under "a" and "c" under "a/b". The Contains
				// checks stop paths that share folders from adding duplicates.
				string[] pathParts = paths[i].Split(new char[] { '/' });
				for (int j = 0; j < pathParts.Length; j++) {
					string text = string.Empty;
					for (int k = 0; k < j; k++) {
						text += pathParts[k];
						if (k < j - 1) {
							text += "/";
						}
					}
					if (!this.popupData.ContainsKey(text)) {
						this.popupData.Add(text, new List<string>());
					}
					if (!this.popupData[text].Contains(pathParts[j])) {
						this.popupData[text].Add(pathParts[j]);
					}
				}
			}
		}
		if (GUILayout.Button("X", this.GetScaledTextStyle("button", 30), new GUILayoutOption[] { GUILayout.Height(ScaledSize(35f)), GUILayout.Width(ScaledSize(35f)) })) {
			// Passing null to the callback asks the owner to clear the reference.
			callBack.Invoke(null);
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Works like DrawIntRangeSettingsEditor but opens no horizontal group of its own, so its
	/// controls go into whatever layout the caller has open. It uses fixed widths, and 0 can be
	/// shown as OFF.
	/// </summary>
	private int DrawBrushSettingEditor(int input, ref bool dataChanged, string title, int minVal, int maxVal, float stepSpeed, int step, int largeStep, bool zeroIsOFF = false, bool wrap = false, bool displayAsTime = false) {
		int result = input;
		bool beginRenameTF = false;
		if (GUILayout.Button(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(300f)) })) {
			beginRenameTF = true;
		}
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) }) && (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed))) {
			int stepSize = largeStep;
			if (Event.current.type == EventType.ScrollWheel) {
				stepSize = ((!Event.current.shift) ? step : largeStep);
				Utilities.EveryXSeconds(title, stepSpeed, true);
			}
			result -= stepSize;
			if (result < minVal) {
				if (wrap) {
					result = maxVal;
				} else {
					result = minVal;
				}
			}
			dataChanged = true;
		}
		string text = result.ToString();
		if (displayAsTime) {
			text = Utilities.SecToTime(result);
		}
		if (zeroIsOFF && result == 0) {
			text = "OFF";
		}
		if (beginRenameTF) {
			GUI.FocusControl("textfield_" + title);
		}
		GUI.SetNextControlName("textfield_" + title);
		text = GUILayout.TextField(text, GetScaledTextStyle("LabelDarkCenter", kMediumFont), new GUILayoutOption[] { GUILayout.Width(ScaledSize(150f)), GUILayout.Height(ScaledSize(35f)) });

		int keyboardControl = GUIUtility.keyboardControl;
		if (keyboardControl != lastKeyboardControl) {
			string focusedControl = GUI.GetNameOfFocusedControl();
			if (focusedControl == "textfield_" + title) {
				TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
				stateObject.SelectAll();
			}
		}
		lastKeyboardControl = keyboardControl;

		if (beginRenameTF) {
			TextEditor stateObject = (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) as TextEditor);
			stateObject.SelectAll();
		}
		if (GUI.GetNameOfFocusedControl() == "textfield_" + title) {
			if (Event.current.keyCode == KeyCode.Escape || Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter) {
				GUI.FocusControl(null);
				GUIUtility.hotControl = -1;
			}
		}
		int parsedValue = result;
		// The time parse falls back to the caller's input when TimeToSec reports -1.
		if (displayAsTime) {
			int seconds = Utilities.TimeToSec(text);
			parsedValue = ((seconds != -1) ? seconds : input);
		} else if (zeroIsOFF && (text.Equals("OFF") || text.Equals("off"))) {
			parsedValue = 0;
		} else {
			// A failed parse gives 0, which is then clamped or wrapped into [minVal, maxVal]
			// below.
			int.TryParse(text, out parsedValue);
		}
		if (result != parsedValue) {
			result = parsedValue;
			if (result < minVal) {
				if (wrap) {
					result = maxVal;
				} else {
					result = minVal;
				}
			}
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		// As in the other editors, the right-arrow step is applied after the typed value and is
		// only shown on the next pass.
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), new GUILayoutOption[] { GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f)) }) && (Event.current.type == EventType.ScrollWheel || Utilities.EveryXSeconds(title, stepSpeed))) {
			int stepSize = largeStep;
			if (Event.current.type == EventType.ScrollWheel) {
				stepSize = ((!Event.current.shift) ? step : largeStep);
				Utilities.EveryXSeconds(title, stepSpeed, true);
			}
			result += stepSize;
			if (result > maxVal) {
				if (wrap) {
					result = minVal;
				} else {
					result = maxVal;
				}
			}
			dataChanged = true;
		}
		return result;
	}
}
