/*
 * Draws the map editor's dialogue screen with Unity's immediate-mode GUI, which rebuilds it every
 * frame. A left editor window shows the fields of the selected dialogue and, below them, the
 * selected topic: its spoken takes, the topic IDs it adds or removes, its objective conditions,
 * required items and script responses. A right-hand area, hidden while the armory or a popup is
 * open, lists the map's dialogues and the topics of the selected one. The selection grids there
 * write dialogSelectionIndex and topicSelectionIndex, and the editor window reads them on the next
 * frame. Edits go straight into editedMap's lists, and an import action appends dialogues taken
 * from another owned map.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// The detail panel is laid out before the selection lists, so a click in a list shows its
	/// details one frame later. The index clamps near the end of the method keep the guarded reads
	/// at the top of the next frame in range.
	/// </summary>
	private void DrawDialogueEditor()
	{
		BeginEditorWindow ();

		if (GUILayout.Button ("Back")) {
			SetEditorContent (EditorContent.gameStyles);
		}
		if (GUILayout.Button ("Import")) {
			// Import fills mapList with the user's owned maps and opens a generic dialog. The
			// callback runs when a map is picked: it closes that dialog, then appends the map's
			// dialogues as they are, beside any existing ones with the same IDs.
			openDialogType = OpenDialogType.MyMaps;
			mapList = guiManager.mapCache.GetAvailableOwnedMaps (null);
			OpenGenericDialog(ME_OPENMAP, GetOpenDialogPosition, DrawImportDialog);
			importDialogCallback = (MapData map) => {
				CloseDialog (ME_OPENMAP);
				// Dialogues are copied only when the picked map is non-null and its
				// characterDefinitions list is non-null; a null pick just closes the dialog.
				if (map != null && map.characterDefinitions != null) {
					editedMap.dialogues.AddRange(map.dialogues);
				}
			};
		}

        campaignDialogueDetailsScrollPosition = GUILayout.BeginScrollView(campaignDialogueDetailsScrollPosition);
        // Collects change flags from the enum editors and from item drops during this frame; it is
        // local, so it starts false on every frame.
        bool needToSaveMap = false;

        GUILayout.BeginVertical(GUILayout.Width(ScaledSize(770)));

		//Dialogues
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Dialogue details: ", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
		GUILayout.FlexibleSpace ();

		// The button call comes first in the condition, so the button is drawn every frame
		// whatever the selection is; the index guards after it only decide whether the removal
		// happens.
		if (GUILayout.Button ("X", GetScaledTextStyle("button"), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))) && dialogSelectionIndex != -1 && dialogSelectionIndex < editedMap.dialogues.Count)
        {
			editedMap.dialogues.RemoveAt (dialogSelectionIndex);
			// The selection moves to the previous entry. For example, with three dialogues and
			// index 2 selected, removal leaves two and selects index 1. Removing index 0 while
			// others remain gives -1, so nothing is selected.
			dialogSelectionIndex = editedMap.dialogues.Count > 0 ? dialogSelectionIndex - 1 : -1;
		}
		GUILayout.EndHorizontal ();

		GUILayout.BeginVertical (workingSkin.box);
		if (dialogSelectionIndex != -1 && editedMap.dialogues.Count > dialogSelectionIndex) {
			GUILayout.Label ("Dialogue ID:", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			// Null IDs are shown as empty text, and the IDs are limited to 32 characters. The
			// greeting topic field below allows up to 512.
			editedMap.dialogues [dialogSelectionIndex].dialogueID = GUILayout.TextArea (editedMap.dialogues [dialogSelectionIndex].dialogueID ?? string.Empty, 32, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));
			GUILayout.Label ("Target entity:", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));

			editedMap.dialogues [dialogSelectionIndex].entityTagName = DrawTagNameReferenceField (editedMap.dialogues [dialogSelectionIndex].entityTagName);

			GUILayout.Label ("Greeting topic ID:", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			editedMap.dialogues [dialogSelectionIndex].greetingTopicID = GUILayout.TextArea (editedMap.dialogues [dialogSelectionIndex].greetingTopicID ?? string.Empty, 512, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));
		} else {
			GUILayout.Label ("Select a Dialogue!", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
		}
		GUILayout.EndVertical ();
        #region Topics

		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Topic details: ", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
		GUILayout.FlexibleSpace ();
		if (GUILayout.Button ("X", GetScaledTextStyle("button"), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))) && dialogSelectionIndex != -1 && dialogSelectionIndex < editedMap.dialogues.Count && topicSelectionIndex != -1 && topicSelectionIndex < editedMap.dialogues [dialogSelectionIndex].topics.Count) {
			editedMap.dialogues [dialogSelectionIndex].topics.RemoveAt (topicSelectionIndex);
			// Works the same way as the dialogue removal above: the selection steps back one, or
			// becomes -1 when the removed topic was first or the list is now empty.
			topicSelectionIndex = editedMap.dialogues [dialogSelectionIndex].topics.Count > 0 ? topicSelectionIndex - 1 : -1;
		}
		GUILayout.EndHorizontal ();
		GUILayout.BeginVertical (workingSkin.box);
		// All four checks are needed because either index can be stale here. The list clamps that
		// correct them only run later in this frame, and only when the right-hand area is drawn.
		if (dialogSelectionIndex != -1 && topicSelectionIndex != -1 && editedMap.dialogues.Count > dialogSelectionIndex && editedMap.dialogues [dialogSelectionIndex].topics.Count > topicSelectionIndex) {
			DialogueTopic selectedTopic = editedMap.dialogues [dialogSelectionIndex].topics [topicSelectionIndex];
			GUILayout.Label ("Topic ID:", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			selectedTopic.topicID = GUILayout.TextArea (selectedTopic.topicID ?? string.Empty, 32, GetScaledTextStyle("textarea", AbstractGUIScreen.kMediumFont));

			GUIStyle circleSelector = workingSkin.GetStyle ("CircleSelector");

			// A negative overflow of 10 scaled pixels on each side draws the circle inset inside
			// its 35-pixel toggle box. This writes to the skin's shared style, so other users of
			// CircleSelector see the change too.
			int overflow = -(int)ScaledSize (10);
			circleSelector.overflow = new RectOffset (overflow, overflow, overflow, overflow);

			GUILayout.BeginHorizontal ();
			// The non-short-circuit | makes sure the label button is drawn even when the toggle
			// changed. If it were skipped, the control layout would differ between GUI events. A
			// click on either the toggle or its label flips the flag.
			if (GUILayout.Toggle (selectedTopic.activeAtStart, GUIContent.none, circleSelector, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != selectedTopic.activeAtStart | GUILayout.Button ("Active at start", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kSmallFont))) {
				selectedTopic.activeAtStart = !selectedTopic.activeAtStart;
			}
			GUILayout.EndHorizontal ();

			GUILayout.BeginHorizontal ();
			if (GUILayout.Toggle (selectedTopic.repeatable, GUIContent.none, circleSelector, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != selectedTopic.repeatable | GUILayout.Button ("Repeatable", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kSmallFont))) {
				selectedTopic.repeatable = !selectedTopic.repeatable;
			}
			GUILayout.EndHorizontal ();

			GUILayout.Label ("Button text", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
            selectedTopic.buttonText = GUILayout.TextArea (selectedTopic.buttonText ?? string.Empty, 32, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));

			GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (70)));
			GUILayout.Label ("Takes: " + selectedTopic.takes.Count, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height (ScaledSize (60)), GUILayout.Width (ScaledSize (60)))) {
				// takes and takeTargets are parallel lists and must stay the same length, because
				// index i of one pairs with index i of the other. A new take starts with empty
				// text and the target string "NPC".
				selectedTopic.takes.Add (string.Empty);
				selectedTopic.takeTargets.Add (string.Empty + DialogueTakeType.NPC);
			}
			GUILayout.EndHorizontal ();
			GUILayout.BeginVertical (workingSkin.box);
			for (int i = 0; i < selectedTopic.takes.Count; i++) {
				// A target string that fails to parse as an enum name, such as an empty string or
				// an entity tag name, falls back to Other. This is how Other rows keep a tag name
				// in the same list.
				DialogueTakeType takeTarget = DialogueTakeType.Other;
				try {
					takeTarget = (DialogueTakeType)Enum.Parse (typeof(DialogueTakeType), selectedTopic.takeTargets [i]);
				} catch {
					
				}
				GUILayout.BeginHorizontal ();
				
				bool takeTargetChanged = false;
				takeTarget = DrawEnumSettingEditor<DialogueTakeType> ((object)takeTarget, ref takeTargetChanged, "Said by: ", Utilities.GetEnumValues<DialogueTakeType> (), 300);
				// needToSaveMap is shared by the whole frame, so each row tracks its own change
				// and rewrites its target only when its own editor reports one.
				if (takeTargetChanged) {
					needToSaveMap = true;
					int takeIndex = i;
					var takeTargets = selectedTopic.takeTargets;
					// Choosing Other stores an empty string, which the tag reference field below
					// then fills in. Any other choice stores the enum's name, which parses back on
					// the next frame.
					string targetText = takeTarget == DialogueTakeType.Other ? string.Empty : takeTarget.ToString ();
					selectedTopic.takeTargets [i] = targetText;
					takeTargets [takeIndex] = targetText;
				}
				if (GUILayout.Button ("X", GetScaledTextStyle ("button", AbstractGUIScreen.kMediumFont), GUILayout.Height (ScaledSize (60)), GUILayout.Width (ScaledSize (60)))) {
					// Both parallel lists lose the same index. The i-- makes the loop revisit the
					// entry that shifted into this slot, and EndHorizontal is called before
					// continue so the layout group opened for this row stays balanced.
					selectedTopic.takes.RemoveAt (i);
					selectedTopic.takeTargets.RemoveAt (i);
					i--;
					GUILayout.EndHorizontal ();
					continue;
				}
				GUILayout.EndHorizontal ();
				// Only rows whose target is Other get a tag field, and it edits the target string
				// in place.
				if (takeTarget == DialogueTakeType.Other) {
					selectedTopic.takeTargets [i] = DrawTagNameReferenceField (selectedTopic.takeTargets [i]);
				}
				GUILayout.Label ("Text:", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
				selectedTopic.takes [i] = GUILayout.TextArea (selectedTopic.takes [i] ?? string.Empty, 512, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));
				GUILayout.Space (10);
			}
			// This empty label adds trailing space at the bottom of the takes box.
			GUILayout.Label (string.Empty, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.EndVertical ();

			GUILayout.BeginVertical (workingSkin.box);
			GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (70)));
			GUILayout.Label ("Adds topic IDs: " + selectedTopic.addedTopicIDs.Count, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
				selectedTopic.addedTopicIDs.Add (string.Empty);
			}
			GUILayout.EndHorizontal ();
			for (int i = 0; i < selectedTopic.addedTopicIDs.Count; i++) {
				GUILayout.BeginHorizontal ();
				selectedTopic.addedTopicIDs [i] = GUILayout.TextArea (selectedTopic.addedTopicIDs [i] ?? string.Empty, 32, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));
				if (GUILayout.Button ("X", GetScaledTextStyle ("button", AbstractGUIScreen.kMediumFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
					// The decrement keeps the loop from skipping the next ID after removal. The
					// removed-topic list below uses the same pattern.
					selectedTopic.addedTopicIDs.RemoveAt (i);
					i--;
				}
				GUILayout.EndHorizontal ();
			}
			GUILayout.EndVertical ();
			GUILayout.BeginVertical (workingSkin.box);
			GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (70)));
			GUILayout.Label ("Removes topic IDs: " + selectedTopic.removedTopicIDs.Count, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
				selectedTopic.removedTopicIDs.Add (string.Empty);
			}
			GUILayout.EndHorizontal ();
			for (int i = 0; i < selectedTopic.removedTopicIDs.Count; i++) {
				GUILayout.BeginHorizontal ();
				selectedTopic.removedTopicIDs [i] = GUILayout.TextArea (selectedTopic.removedTopicIDs [i] ?? string.Empty, 32, GetScaledTextStyle ("textarea", AbstractGUIScreen.kMediumFont));
				if (GUILayout.Button ("X", GetScaledTextStyle ("button", AbstractGUIScreen.kMediumFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
					selectedTopic.removedTopicIDs.RemoveAt (i);
					i--;
				}
				GUILayout.EndHorizontal ();
			}
			GUILayout.EndVertical ();
			GUILayout.Space (10);
			GUILayout.Label ("Inclusion objective ID", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			// Each objective reference is paired with a required state, and both enum editors
			// report changes through needToSaveMap.
			selectedTopic.inclusionObjectiveID = DrawObjectiveReferenceField (selectedTopic.inclusionObjectiveID);
			selectedTopic.inclusionObjectiveState = DrawEnumSettingEditor<ObjectiveState> (selectedTopic.inclusionObjectiveState, ref needToSaveMap, "Objective state: ", Utilities.GetEnumValues<ObjectiveState> (), 300);
			GUILayout.Label ("Exclusion objective ID", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			selectedTopic.exclusionObjectiveID = DrawObjectiveReferenceField (selectedTopic.exclusionObjectiveID);
			selectedTopic.exclusionObjectiveState = DrawEnumSettingEditor<ObjectiveState> (selectedTopic.exclusionObjectiveState, ref needToSaveMap, "Objective state: ", Utilities.GetEnumValues<ObjectiveState> (), 300);

            //Prereqs
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Required Items: " + selectedTopic.inclusionItemRefs.Count, GetScaledTextStyle("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
            if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", AbstractGUIScreen.kMediumFont)))
            {
                showPopupArmory = !showPopupArmory;
            }
            GUILayout.EndHorizontal();
            // The view height is 200 scaled pixels per two items, kept between 200 and 600.
            // Integer math gives one item 100, clamped up to 200; four items give 400; seven give
            // 700, clamped down to 600.
            inventoryScrollPosition = GUILayout.BeginScrollView(inventoryScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar, workingSkin.textArea, GUILayout.Height(ScaledSize(Mathf.Clamp(200 * selectedTopic.inclusionItemRefs.Count / 2, 200, 600))));
			// countdown closes a horizontal row after every second entry, which gives two item
			// cards per row. It counts entries with a null reference or item ID 0 as well, even
			// though those draw nothing.
			int countdown = 0;
            GUILayout.BeginHorizontal();
            foreach (ItemRef itemRef in selectedTopic.inclusionItemRefs)
            {
				countdown++;
                Item item = itemRef != null && itemRef.itemID != 0 ? Utilities.LoadItem(itemRef.itemID) : null;
                if (item != null)
                {

                    GUILayout.Label(new GUIContent(item.GetDisplayName(), item.GetImage()), GetScaledTextStyle("MapEditorItemButton"), GUILayout.Width(ScaledSize(260)), GUILayout.Height(ScaledSize(188)));
                    Rect labelRect = GUILayoutUtility.GetLastRect();
                    GUI.Label(mineFieldItemRect, new GUIContent(item == null ? string.Empty : item.GetDisplayName(), item == null ? null : item.GetImage()), GetScaledTextStyle("MapEditorItemButton", 30));
                    item.SetAmount(itemRef.amount);
                    // The amount field shows the count with an "x" prefix, placed over the
                    // top-right corner of the item card whose rect was just read.
                    string itemKUG = GUI.TextField(new Rect(labelRect.x + labelRect.width - ScaledSize(80), labelRect.y, ScaledSize(80), ScaledSize(40)), "x" + item.GetAmount(), GetScaledTextStyle("LabelDarkRight", AbstractGUIScreen.kMediumFont));
                    // The prefix is removed before parsing so that "x5" reads as 5. Input that
                    // does not parse, such as a lone "x", sets the amount to 0, because TryParse
                    // writes zero to its out value on failure.
                    if (itemKUG.StartsWith("x"))
                    {
                        itemKUG = itemKUG.Substring(1);
                    }
                    int amount = item.GetAmount();
                    int.TryParse(itemKUG, out amount);
                    item.SetAmount(amount);
                    
                    // The parsed amount is written back to the reference, so the stored count
                    // changes as the field is typed in.
                    itemRef.amount = amount;
					// Each card can be dragged from this list, tagged with the dialogue topic item
					// location.
					HandleDrag (labelRect, item, item.GetImage (), DragLocation.DialogueTopicItem);
                }
				if (countdown == 2) {
					countdown = 0;
					GUILayout.EndHorizontal ();
					GUILayout.BeginHorizontal ();
				}
            }
			GUILayout.EndHorizontal ();
			GUILayout.FlexibleSpace ();
            GUILayout.EndScrollView();
            // The scroll view's rect is the drop target, and HandleDrop's result is merged into
            // the frame's change flag.
            Rect dropRect = GUILayoutUtility.GetLastRect();
            needToSaveMap |= HandleDrop(dropRect, DragLocation.DialogueTopicItem, HandleDropEvent);
            GUILayout.BeginHorizontal();
            if (GUILayout.Toggle(selectedTopic.removeitems, GUIContent.none, circleSelector, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != selectedTopic.removeitems | GUILayout.Button("Remove items", GetScaledTextStyle("LabelDarkLeft", AbstractGUIScreen.kSmallFont)))
            {
                selectedTopic.removeitems = !selectedTopic.removeitems;
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
			GUILayout.BeginHorizontal ();
			GUILayout.Label ("Topic Discussion Responses: " + selectedTopic.responses.Count, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			if (GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
				// The result is cleared before the popup opens so that an earlier pick cannot be
				// added again. The callback stores the chosen name, and the check below turns it
				// into a response on a later frame.
				scriptResponseSelectResult = null;
				TogglePopup ();
				popupCallBack = (string s) => {
					scriptResponseSelectResult = s;
				};
				// Input reports the mouse y from the bottom of the screen, while GUI coordinates
				// start at the top, so the value is flipped for the popup position.
				popupMouseY = Screen.height - (int)Input.mousePosition.y;
				popupData.Clear();
				List<string> editorMenu = new List<string>();
				// The menu is one unnamed group that holds every ScriptResponseType name.
				popupData.Add(string.Empty, editorMenu);
				ScriptResponseType[] triggerOpts = Utilities.GetEnumValues<ScriptResponseType>();
				for (int i = 0; i < triggerOpts.Length; i++)
				{
					editorMenu.Add(triggerOpts[i].ToString());
				}
				// Four response types that involve the squad, the campaign player decoration or
				// video playback are left out of the menu unless the map's game style is
				// CampaignMission.
				if (editedMap.supportedGameStyle != GameStyleID.CampaignMission)
				{
					editorMenu.Remove(ScriptResponseType.AddToSquad.ToString());
					editorMenu.Remove(ScriptResponseType.RemoveFromSquad.ToString());
					editorMenu.Remove(ScriptResponseType.ChangeCampaignPlayerDecoration.ToString());
					editorMenu.Remove(ScriptResponseType.PlayVideo.ToString());
				}
			}
			if (scriptResponseSelectResult != null) {
				ScriptEventResponse res = new ScriptEventResponse ();
				// The stored string is always one of the enum names placed in the menu, so parsing
				// it gives back the chosen type. The new response starts with its other fields at
				// their defaults.
				res.responseType = (ScriptResponseType)Enum.Parse (typeof(ScriptResponseType), scriptResponseSelectResult);
				selectedTopic.responses.Add (res);
				scriptResponseSelectResult = null;
			}
			GUILayout.EndHorizontal ();

			// The topic's responses are drawn by the shared script response editor, which also
			// receives the topic ID.
			DrawScriptResponseEditors (selectedTopic.responses, selectedTopic.topicID);
		} else {
			GUILayout.Label ("Select a Topic!", GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
		}
		GUILayout.EndVertical ();
        
        #endregion
        GUILayout.FlexibleSpace ();
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
        EndEditorWindow ();
		// The list area is drawn only when neither the armory nor a popup is open, so it does not
		// draw over them or take their clicks.
		if (!showPopupArmory && !showPopup) {
            DrawQuad(new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), Screen.width - ScaledSize(EDITORWINDOWWIDTH), Screen.height - ScaledSize(150)), guiBackgroundColor);
            Rect dialogArea = new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), Screen.width - ScaledSize(EDITORWINDOWWIDTH), Screen.height - ScaledSize(150));
            // Marks the mouse as over the GUI when it is inside the list area, so the editor can
            // tell a GUI click from a map click.
            isMouseOverGUI |= dialogArea.Contains(Event.current.mousePosition);
            GUILayout.BeginArea(dialogArea);
            GUILayout.BeginHorizontal();

            #region Dialogs
            GUILayout.BeginVertical(workingSkin.box, GUILayout.Width(ScaledSize(820)));
            GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
            // Resets a selection that the dialogue list has outgrown, for example after a removal.
            // This has to run before the topic check below indexes dialogues with it.
            if (dialogSelectionIndex >= editedMap.dialogues.Count) {
				dialogSelectionIndex = -1;
			}
			GUILayout.Label ("Dialogues: " + editedMap.dialogues.Count, GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			if (GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
				editedMap.dialogues.Add (new Dialogue());
			}
			GUILayout.EndHorizontal();
			campaignDialoguesScrollPosition = GUILayout.BeginScrollView(campaignDialoguesScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
			string[] strDialogs = new string[editedMap.dialogues.Count];
			for (int i = 0; i < editedMap.dialogues.Count; i++) {
				// The grid captions are the dialogue IDs; a null ID gives an empty caption.
				strDialogs [i] = editedMap.dialogues [i].dialogueID;
			}
			dialogSelectionIndex = GUILayout.SelectionGrid (dialogSelectionIndex, strDialogs, 1, GetScaledTextStyle("ServerList", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			GUILayout.EndScrollView ();
			GUILayout.EndVertical ();
			#endregion

			#region Topics
			GUILayout.BeginVertical (workingSkin.box, GUILayout.Width(ScaledSize(820)));
			GUILayout.BeginHorizontal (GUILayout.Height(ScaledSize(70)));
			// The topic selection is cleared when no dialogue is selected or the selected dialogue
			// has fewer topics, so the detail panel's next read stays in range.
			if (dialogSelectionIndex == -1 || topicSelectionIndex >= editedMap.dialogues [dialogSelectionIndex].topics.Count) {
				topicSelectionIndex = -1;
			}
			GUILayout.Label ("Selected Dialogue Topics: " + (dialogSelectionIndex != -1 ? editedMap.dialogues [dialogSelectionIndex].topics.Count.ToString () : "Select a dialog"), GetScaledTextStyle ("LabelDarkLeft", AbstractGUIScreen.kMediumFont));
			GUILayout.FlexibleSpace ();
			// The add button is drawn only while a dialogue is selected. Each new topic is built
			// with a reference to the dialogue that will own it.
			if (dialogSelectionIndex != -1 && GUILayout.Button ("+", GetScaledTextStyle ("button", AbstractGUIScreen.kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60)))) {
				editedMap.dialogues [dialogSelectionIndex].topics.Add (new DialogueTopic (editedMap.dialogues[dialogSelectionIndex]));
			}
			GUILayout.EndHorizontal ();
			campaignDialogueTopicsScrollPosition = GUILayout.BeginScrollView(campaignDialogueTopicsScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
			if (dialogSelectionIndex != -1) {
				string[] strTopics = new string[editedMap.dialogues [dialogSelectionIndex].topics.Count];
				for (int i = 0; i < editedMap.dialogues [dialogSelectionIndex].topics.Count; i++) {
					strTopics [i] = editedMap.dialogues [dialogSelectionIndex].topics [i].topicID;
				}
				// A topicSelectionIndex of -1 highlights no entry, and clicking an entry sets it
				// for the next frame.
				topicSelectionIndex = GUILayout.SelectionGrid (topicSelectionIndex, strTopics, 1, GetScaledTextStyle("ServerList", AbstractGUIScreen.kMediumFont));
				GUILayout.FlexibleSpace ();
			}
			GUILayout.EndScrollView ();
			GUILayout.EndVertical ();
			#endregion
			GUILayout.EndHorizontal ();
			GUILayout.EndArea ();
		}

        // The armory is drawn last, after the editor window and lists, so it appears above them.
        // Its Show/Hide button is in the required items section above.
        if (showPopupArmory)
        {
            DrawPopupArmory();
        }
    }
}
