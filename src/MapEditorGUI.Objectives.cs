/*
 * Draws immediate-mode editor panels for a map's radio transmissions, its objectives, the
 * campaign's global objectives and its placed zones. Each Draw method rebuilds its whole layout on
 * every GUI event, so anything that must last between events is kept in fields: scroll positions,
 * selection indices and the shared tempString edit buffer. Every list is shown as a one-column
 * SelectionGrid built from the items' IDs. Changing the selection clears keyboard focus, so
 * tempString reloads from the newly selected item. An ID edit stays in tempString until Enter
 * copies it onto the item. Both objective panels hand the selected entry to
 * DrawObjectiveDetailsEditorPart, and its globalObjective flag hides the per-map fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Shows the transmission list with an add button, then the ID and the pages of the selected
	/// transmission. Every Begin call is matched by an End on all paths, because IMGUI layout needs
	/// the same sequence of groups on each event.
	/// </summary>
	private void DrawRadioTransmissionsEditor()
	{
		BeginEditorWindow();
		if (GUILayout.Button("Back"))
		{
			SetEditorContent(EditorContent.gameStyles);
		}
		// This outer scroll view wraps the whole panel and is closed near the end of the method,
		// after the page loop.
		transmissionEditorScrollPosition = GUILayout.BeginScrollView(transmissionEditorScrollPosition, new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("Radio transmissions: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", ButtonHeight), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(50f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(50f))
		}))
		{
			// Nothing checks for duplicate names, so pressing + twice gives two entries both
			// called "new Transmission". Selection works by index, so both can still be picked.
			RadioTransmission radioTransmission = new RadioTransmission();
			radioTransmission.transmissionID = "new Transmission";
			editedMap.transmissions.Add(radioTransmission);
		}
		GUILayout.EndHorizontal();
		// The ID array is rebuilt from the live list on each call, so additions and renames appear
		// on the next event.
		string[] ids = new string[editedMap.transmissions.Count];
		for (int i = 0; i < editedMap.transmissions.Count; i++)
		{
			ids[i] = editedMap.transmissions[i].transmissionID;
		}
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(150f))
		});
		transmissionsScrollPosition = GUILayout.BeginScrollView(transmissionsScrollPosition, new GUILayoutOption[0]);
		// SelectionGrid returns the index passed in unless a cell is clicked. A value of -1
		// highlights no cell.
		int newSelection = GUILayout.SelectionGrid(transmissionSelectionIndex, ids, 1, GetScaledTextStyle("ServerList", kMediumFont), new GUILayoutOption[0]);
		if (newSelection != transmissionSelectionIndex)
		{
			transmissionSelectionIndex = newSelection;
			// Dropping focus from the ID field lets the check below reload tempString from the
			// newly selected transmission, instead of keeping text typed for the previous one.
			GUIUtility.keyboardControl = 0;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		RadioTransmission selectedTransmission;
		// With no selection, the remaining controls are disabled and filled from
		// emptyTransmission. selectedWaveEntityIndex and waveSelectionIndex are also reset to -1.
		if (transmissionSelectionIndex == -1)
		{
			GUI.enabled = false;
			selectedTransmission = emptyTransmission;
			tempString = selectedTransmission.transmissionID;
			selectedWaveEntityIndex = -1;
			waveSelectionIndex = -1;
		}
		else
		{
			selectedTransmission = editedMap.transmissions[transmissionSelectionIndex];
			// tempString is refreshed only while no control has focus, so text being typed is not
			// overwritten on each event.
			if (GUIUtility.keyboardControl == 0)
			{
				tempString = selectedTransmission.transmissionID;
			}
		}
		GUILayout.Space(AbstractGUIScreen.ScaledSize(20f));
		GUILayout.Label("Selected radio transmission properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		GUILayout.Label("ID: (press enter to save)", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		tempString = GUILayout.TextField(tempString, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[0]);
		// The Enter check reads the current event's key. Until Enter is pressed, edits live only
		// in tempString, and dropping focus afterwards lets the branch above resync the buffer
		// with the saved ID.
		if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
		{
			selectedTransmission.transmissionID = tempString;
			GUIUtility.keyboardControl = 0;
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(70f))
		});
		GUILayout.Label("Pages: " + editedMap.transmissions.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			editedMap.transmissions[transmissionSelectionIndex].pages.Add(new RadioTransmissionPage());
		}
		GUILayout.EndHorizontal();
		// The loop condition guards against the -1 selection. The page count is read again on each
		// pass, so a page removed inside the body shortens the loop at once.
		for (int j = 0; transmissionSelectionIndex > -1 && j < editedMap.transmissions[transmissionSelectionIndex].pages.Count; j++)
		{
			GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
			RadioTransmissionPage radioTransmissionPage = editedMap.transmissions[transmissionSelectionIndex].pages[j];
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(60f))
			});
			GUILayout.FlexibleSpace();
			// The up arrow appears only from the second page on. Remove followed by Insert at j-1
			// swaps the page with its predecessor: with [A,B,C] and j=1, removing B gives [A,C],
			// and inserting at 0 gives [B,A,C].
			if (j > 0 && GUILayout.Button("/\\", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
				GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
			}))
			{
				editedMap.transmissions[transmissionSelectionIndex].pages.Remove(radioTransmissionPage);
				editedMap.transmissions[transmissionSelectionIndex].pages.Insert(j - 1, radioTransmissionPage);
			}
			// The down arrow is hidden on the last page. With [A,B,C] and j=0, removing A gives
			// [B,C], and inserting at 1 gives [B,A,C].
			if (j < editedMap.transmissions[transmissionSelectionIndex].pages.Count - 1 && GUILayout.Button("\\/", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
				GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
			}))
			{
				editedMap.transmissions[transmissionSelectionIndex].pages.Remove(radioTransmissionPage);
				editedMap.transmissions[transmissionSelectionIndex].pages.Insert(j + 1, radioTransmissionPage);
			}
			if (GUILayout.Button("X", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
				GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
			}))
			{
				// Removing a page shifts every later page down one index while the loop goes on
				// with j+1.
				editedMap.transmissions[transmissionSelectionIndex].pages.Remove(radioTransmissionPage);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.BeginVertical(new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(FaceCache.CHARFACEWIDTH))
			});
			GUILayout.Label("Face:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			GUILayout.BeginVertical(new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(FaceCache.CHARFACEWIDTH))
			});
			// faceIndex stays -1 when the stored portrait name matches no face, and the missing-face
			// image is shown instead.
			int faceIndex = -1;
			// The first face whose asset name equals the stored portrait string wins.
			for (int k = 0; k < allFaces.Length; k++)
			{
				if (allFaces[k].name == radioTransmissionPage.portrait)
				{
					faceIndex = k;
					break;
				}
			}
			// When no face matched, the face cache's missingFace texture stands in, at the fixed
			// portrait size.
			GUILayout.Label(new GUIContent((faceIndex != -1) ? allFaces[faceIndex] : guiManager.GetFaceCache().missingFace), GetScaledMargin("TileImage"), new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(FaceCache.CHARFACEWIDTH)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(FaceCache.CHARFACEHEIGHT))
			});
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUILayout.FlexibleSpace();
			// Steps back with wrap-around. With 5 faces, index 0 becomes -1 and wraps to 4. An
			// unmatched portrait (-1) becomes -2, which also wraps to 4.
			if (GUILayout.Button(" < ", GetScaledTextStyle("button", kSmallFont), new GUILayoutOption[0]))
			{
				faceIndex--;
				if (faceIndex < 0)
				{
					faceIndex = allFaces.Length - 1;
				}
				radioTransmissionPage.portrait = allFaces[faceIndex].name;
			}
			GUILayout.FlexibleSpace();
			// Steps forward with wrap-around. With 5 faces, index 4 becomes 5 and wraps to 0, and
			// an unmatched portrait (-1) becomes 0.
			if (GUILayout.Button(" > ", GetScaledTextStyle("button", kSmallFont), new GUILayoutOption[0]))
			{
				faceIndex++;
				if (faceIndex >= allFaces.Length)
				{
					faceIndex = 0;
				}
				radioTransmissionPage.portrait = allFaces[faceIndex].name;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndVertical();
			GUILayout.BeginVertical(new GUILayoutOption[0]);
			GUILayout.Label("Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			// A null name is shown as an empty string, and the text area accepts at most 128
			// characters.
			radioTransmissionPage.senderName = GUILayout.TextArea(radioTransmissionPage.senderName ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[0]);
			GUILayout.Label("text:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			// Page text is capped at 1500 characters, and the area's height at 500 scaled units.
			radioTransmissionPage.pageText = GUILayout.TextArea(radioTransmissionPage.pageText ?? string.Empty, 1500, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.MaxHeight(AbstractGUIScreen.ScaledSize(500f))
			});
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		EndEditorWindow();
	}

	/// <summary>
	/// Edits the map's own objective list. The list is created when missing, so the counts and
	/// indexing below never meet a null list.
	/// </summary>
	private void DrawObjectivesEditor()
	{
		if (editedMap.objectives == null)
		{
			editedMap.objectives = new List<Objective>();
		}
		BeginEditorWindow();
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(70f))
		});
		// This clears a selection left over from a longer list: index 3 with only 2 objectives
		// becomes -1.
		if (objectiveSelectionIndex >= editedMap.objectives.Count)
		{
			objectiveSelectionIndex = -1;
		}
		GUILayout.Label("Objectives: " + editedMap.objectives.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		if (GUILayout.Button("Set default", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(40f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(200f))
		}))
		{
			editedMap.SetDefaultObjectives();
		}
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			Objective objective = new Objective();
			// The number comes from the current count, not from existing IDs. With 2 objectives
			// the new ID is "Objective3_ID", and after deletions it can equal an ID already in the
			// list.
			objective.objectiveID = "Objective" + (editedMap.objectives.Count + 1) + "_ID";
			objective.objectiveDescription = string.Empty;
			editedMap.objectives.Add(objective);
		}
		GUILayout.EndHorizontal();
		objectivesScrollPosition = GUILayout.BeginScrollView(objectivesScrollPosition, new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(480f))
		});
		string[] ids = new string[editedMap.objectives.Count];
		for (int i = 0; i < editedMap.objectives.Count; i++)
		{
			ids[i] = editedMap.objectives[i].objectiveID;
		}
		// The same selection pattern as the transmission list: a change drops focus so the ID
		// buffer reloads.
		int newSelection = GUILayout.SelectionGrid(objectiveSelectionIndex, ids, 1, GetScaledTextStyle("ServerList", kMediumFont), new GUILayoutOption[0]);
		if (objectiveSelectionIndex != newSelection)
		{
			objectiveSelectionIndex = newSelection;
			GUIUtility.keyboardControl = 0;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.Space(20f);
		if (objectiveSelectionIndex >= 0)
		{
			// false keeps the per-map fields (team, targets, camera and display flags) visible.
			DrawObjectiveDetailsEditorPart(editedMap.objectives, objectiveSelectionIndex, false);
		}
		else
		{
			GUILayout.Label("Select an Objective!", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		}
		GUILayout.FlexibleSpace();
		EndEditorWindow();
	}

	/// <summary>
	/// Edits campaignData.globalObjectives, creating that list when campaignData exists but has no
	/// list yet.
	/// </summary>
	private void DrawGlobalObjectivesEditor()
	{
		if (editedMap.campaignData != null && editedMap.campaignData.globalObjectives == null)
		{
			editedMap.campaignData.globalObjectives = new List<Objective>();
		}
		BeginEditorWindow();
		if (GUILayout.Button("Back to campaign setup"))
		{
			SetEditorContent(EditorContent.gameStyles);
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(70f))
		});
		// objectiveSelectionIndex and objectivesScrollPosition are shared with the map objective
		// panel. Index 5 left over from that panel, with 3 global objectives, is reset here to -1.
		if (objectiveSelectionIndex >= editedMap.campaignData.globalObjectives.Count)
		{
			objectiveSelectionIndex = -1;
		}
		GUILayout.Label("Objectives: " + editedMap.campaignData.globalObjectives.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			Objective objective = new Objective();
			objective.objectiveID = "Objective" + (editedMap.campaignData.globalObjectives.Count + 1) + "_ID";
			objective.objectiveDescription = string.Empty;
			editedMap.campaignData.globalObjectives.Add(objective);
		}
		GUILayout.EndHorizontal();
		objectivesScrollPosition = GUILayout.BeginScrollView(objectivesScrollPosition, new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(480f))
		});
		string[] ids = new string[editedMap.campaignData.globalObjectives.Count];
		for (int i = 0; i < editedMap.campaignData.globalObjectives.Count; i++)
		{
			ids[i] = editedMap.campaignData.globalObjectives[i].objectiveID;
		}
		int newSelection = GUILayout.SelectionGrid(objectiveSelectionIndex, ids, 1, GetScaledTextStyle("ServerList", kMediumFont), new GUILayoutOption[0]);
		if (objectiveSelectionIndex != newSelection)
		{
			objectiveSelectionIndex = newSelection;
			GUIUtility.keyboardControl = 0;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.Space(20f);
		if (objectiveSelectionIndex >= 0)
		{
			// true limits the details to the ID, description, starting state and the hidden flag.
			DrawObjectiveDetailsEditorPart(editedMap.campaignData.globalObjectives, objectiveSelectionIndex, true);
		}
		else
		{
			GUILayout.Label("Select an Objective!", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		}
		GUILayout.FlexibleSpace();
		EndEditorWindow();
	}

	/// <summary>
	/// Edits editedObjectives[editedObjectiveIndex]: it can move the objective up or down, delete
	/// it, buffer its ID and set its flags. The field objectiveSelectionIndex is kept pointing at
	/// the moved objective, which matches what both callers pass as the index.
	/// </summary>
	private void DrawObjectiveDetailsEditorPart(List<Objective> editedObjectives, int editedObjectiveIndex, bool globalObjective = false)
	{
		// GetStyle returns the skin's own GUIStyle object. The negative overflow therefore shrinks
		// the circle graphic by 10 scaled units on each side for every later user of that style,
		// not only here.
		GUIStyle style = workingSkin.GetStyle("CircleSelector");
		int circleOverflow = -(int)AbstractGUIScreen.ScaledSize(10f);
		style.overflow = new RectOffset(circleOverflow, circleOverflow, circleOverflow, circleOverflow);
		Objective objective = editedObjectives[editedObjectiveIndex];
		bool isBool = false;
		// objectiveIndex is the objective's current position, used for the move bounds and for the fallback
		// position tag.
		int objectiveIndex = editedObjectives.IndexOf(objective);
		if (editedObjectiveIndex == -1)
		{
			GUI.enabled = false;
			tempString = objective.objectiveID;
		}
		else if (GUIUtility.keyboardControl == 0)
		{
			tempString = objective.objectiveID;
		}
		GUILayout.Label("Objective Details:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f))
		});
		GUILayout.Label("Objective ID:(press enter to save)", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		// Moving up swaps the objective with its predecessor and lowers the selection with it.
		// With [A,B,C] and B selected at 1, the list becomes [B,A,C] and the selection becomes 0.
		if (objectiveIndex > 0 && GUILayout.Button("/\\", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			editedObjectives.Remove(objective);
			editedObjectives.Insert(objectiveIndex - 1, objective);
			objectiveSelectionIndex--;
		}
		// Moving down mirrors this. With [A,B,C] and A selected at 0, the list becomes [B,A,C] and
		// the selection becomes 1.
		if (objectiveIndex < editedObjectives.Count - 1 && GUILayout.Button("\\/", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			editedObjectives.Remove(objective);
			editedObjectives.Insert(objectiveIndex + 1, objective);
			objectiveSelectionIndex++;
		}
		if (GUILayout.Button("X", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			// After deletion the rest of this pass still draws the removed object's fields. On the
			// next pass the caller sees -1 and shows the "Select an Objective!" label.
			editedObjectives.Remove(objective);
			objectiveSelectionIndex = -1;
		}
		GUILayout.EndHorizontal();
		tempString = GUILayout.TextField(tempString, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[0]);
		// As with transmission IDs, the typed ID is saved only on Enter, and dropping focus lets
		// the buffer resync.
		if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
		{
			objective.objectiveID = tempString;
			GUIUtility.keyboardControl = 0;
		}
		GUILayout.Label("Objective description:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		objective.objectiveDescription = GUILayout.TextField(objective.objectiveDescription, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[]
		{
			GUILayout.ExpandWidth(true)
		});
		// The picker offers only these five states, at a width of 300.
		objective.state = DrawEnumSettingEditor<ObjectiveState>(objective.state, ref isBool, "Starting state:", new ObjectiveState[]
		{
			ObjectiveState.None,
			ObjectiveState.Disabled,
			ObjectiveState.Enabled,
			ObjectiveState.Completed,
			ObjectiveState.Failed
		}, 300f);
		if (!globalObjective)
		{
			objective.team = DrawTeamSettingEditor(objective.team, ref isBool, "Team:");
			GUILayout.Label("Target Zone Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			objective.targetZone = DrawTagNameReferenceField(objective.targetZone);
			GUILayout.Label("Target Entity TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			objective.targetEntityTagName = DrawTagNameReferenceField(objective.targetEntityTagName);
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			});
			// The non-short-circuit | means the label button is drawn on every pass, even when the
			// toggle changed, so the control count stays the same between events. A change from
			// either control flips the flag once.
			if (GUILayout.Toggle(objective.markAliveOnly, GUIContent.none, style, new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			}) != objective.markAliveOnly | GUILayout.Button("Mark alive entity only", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
			{
				objective.markAliveOnly = !objective.markAliveOnly;
			}
			GUILayout.EndHorizontal();
			bool validTag;
			GUILayout.Label("Target Position:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(60f))
			});
			objective.targetPosition = DrawTagNameReferenceField(objective.targetPosition, out validTag);
			// "New" appears only while no target position is set. It starts placing one
			// PositionMarker and writes the same tag to both the marker and the objective. An ID
			// of "Objective3_ID" gives "Objective3_ID.Position", and an empty ID at list index 2
			// gives "Objective2.Position".
			if (objective.targetPosition.Length == 0 && GUILayout.Button("New", GetScaledTextStyle("button", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(40f)),
				GUILayout.Width(AbstractGUIScreen.ScaledSize(100f))
			}))
			{
				StartPlacingEntity(Resources.Load<Marker>("Entities/Misc/PositionMarker"), PlacementMode.RayCast, TilePlacementMode.Single);
				continuousPlacement = false;
				string text = string.Empty;
				if (objective.objectiveID.Length > 0)
				{
					text = objective.objectiveID + ".Position";
				}
				else
				{
					text = "Objective" + objectiveIndex + ".Position";
				}
				objectBeingPlaced.GetComponent<Entity>().tagName = text;
				objective.targetPosition = text;
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			});
			if (GUILayout.Toggle(objective.moveCameraAtStart, GUIContent.none, style, new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			}) != objective.moveCameraAtStart | GUILayout.Button("Move Camera here at start", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
			{
				objective.moveCameraAtStart = !objective.moveCameraAtStart;
			}
			GUILayout.EndHorizontal();
			// The duration control is usable only when the camera move is on, and GUI.enabled is
			// restored right after. The stored value is cut to an int for display, so 2.7 shows as
			// 2 and the returned whole value replaces it, within the 0 to 10 range.
			GUI.enabled = objective.moveCameraAtStart;
			objective.camTransitDuration = DrawIntRangeSettingsEditor((int)objective.camTransitDuration, ref isBool, "Camera transition time(sec)", 0, 10, 0.1f, 1, 1, false, true, false, false, string.Empty, 300f);
			GUI.enabled = true;
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			});
			if (GUILayout.Toggle(objective.alwaysShowInMiddle, GUIContent.none, style, new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			}) != objective.alwaysShowInMiddle | GUILayout.Button("Always show in middle", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
			{
				// Showing the objective in the middle or in the corner forces hiddenObjective off.
				objective.alwaysShowInMiddle = !objective.alwaysShowInMiddle;
				if (objective.alwaysShowInMiddle)
				{
					objective.hiddenObjective = false;
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			});
			if (GUILayout.Toggle(objective.alwaysShowInCorner, GUIContent.none, style, new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			}) != objective.alwaysShowInCorner | GUILayout.Button("Always show in corner", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
			{
				objective.alwaysShowInCorner = !objective.alwaysShowInCorner;
				if (objective.alwaysShowInCorner)
				{
					objective.hiddenObjective = false;
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(new GUILayoutOption[]
			{
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			});
			if (GUILayout.Toggle(objective.showObjectiveMarker, GUIContent.none, style, new GUILayoutOption[]
			{
				GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
				GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
			}) != objective.showObjectiveMarker | GUILayout.Button("Show objective marker", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
			{
				// Turning the marker off also empties markerText, and the text field stays
				// disabled until the marker is turned back on.
				objective.showObjectiveMarker = !objective.showObjectiveMarker;
				if (!objective.showObjectiveMarker)
				{
					objective.markerText = string.Empty;
				}
			}
			GUI.enabled = objective.showObjectiveMarker;
			objective.markerText = GUILayout.TextField(objective.markerText ?? string.Empty, GetScaledTextStyle("textarea", kMediumFont), new GUILayoutOption[]
			{
				GUILayout.ExpandWidth(true)
			});
			GUI.enabled = true;
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
		});
		if (GUILayout.Toggle(objective.hiddenObjective, GUIContent.none, style, new GUILayoutOption[]
		{
			GUILayout.Width(AbstractGUIScreen.ScaledSize(35f)),
			GUILayout.Height(AbstractGUIScreen.ScaledSize(35f))
		}) != objective.hiddenObjective | GUILayout.Button("Hidden objective", GetScaledTextStyle("LabelDarkLeft", kSmallFont), new GUILayoutOption[0]))
		{
			// Turning hidden on clears alwaysShowInMiddle and showObjectiveMarker, and leaves
			// alwaysShowInCorner as it is. The toggle is drawn for global objectives too.
			objective.hiddenObjective = !objective.hiddenObjective;
			if (objective.hiddenObjective)
			{
				objective.alwaysShowInMiddle = false;
				objective.showObjectiveMarker = false;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// The + button starts placing a GenericZone. Each listed zone is a button that centres the
	/// camera on that zone and selects it.
	/// </summary>
	private void DrawZonesEditor()
	{
		BeginEditorWindow();
		GUILayout.BeginHorizontal(new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(70f))
		});
		GUILayout.Label("Zones: " + zones.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]);
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), new GUILayoutOption[]
		{
			GUILayout.Height(AbstractGUIScreen.ScaledSize(60f)),
			GUILayout.Width(AbstractGUIScreen.ScaledSize(60f))
		}))
		{
			StartPlacingEntity(Resources.Load<GenericZone>("Entities/Misc/GenericZone"), PlacementMode.RayCast, TilePlacementMode.Single);
		}
		GUILayout.EndHorizontal();
		zonesScrollPosition = GUILayout.BeginScrollView(zonesScrollPosition, new GUILayoutOption[0]);
		GUILayout.BeginVertical(workingSkin.box, new GUILayoutOption[0]);
		for (int i = 0; i < zones.Count; i++)
		{
			string text = zones[i].tagName;
			// Zones with a null or empty tag all show as "Unnamed zone", yet each stays a separate
			// button bound to its own index.
			if (text == null || text.Length == 0)
			{
				text = "Unnamed zone";
			}
			if (GUILayout.Button(text, GetScaledTextStyle("LabelDarkLeft", kMediumFont), new GUILayoutOption[0]))
			{
				IsoCameraMovement.GetInstance().SetPosition(zones[i].transform.position, false, 0.5f);
				Select(zones[i].gameObject, false, false);
				// The loop stops at the clicked zone, so the zones after it are not drawn in that
				// pass.
				break;
			}
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		EndEditorWindow();
	}
}
