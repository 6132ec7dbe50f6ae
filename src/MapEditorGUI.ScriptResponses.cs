/*
 * Draws one boxed editor per scripted response in the given list, so the user can reorder, delete
 * and edit each response in place during an immediate-mode GUI pass. The header row of each box
 * holds the type name and the move and delete buttons, and a switch on the response type then
 * picks which fields to draw; each edited value is written straight back into the response object
 * in the same pass. Several cases share state held elsewhere in the editor: the popup and its
 * callback, the object being placed, the armory toggle and the inventory scroll position. Every
 * setting editor and the item drop handler can raise the returned flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Returns true if any setting editor set needsCollider through its ref parameter, or if an
	/// item drop over a GivePlayerItem list returned true; it stays false for an empty list.
	/// parentTagName is used only to build the tag for auto-created position markers.
	/// </summary>
	bool DrawScriptResponseEditors (List<ScriptEventResponse> responses, string parentTagName)
	{
		bool needsCollider = false;
		for (int i = 0; i < responses.Count; i++)
		{
			GUILayout.BeginVertical (workingSkin.box);
			GUILayout.BeginHorizontal ();
			GUILayout.Label (Enum.GetName (typeof(ScriptResponseType), responses [i].responseType), GetScaledTextStyle ("LabelDarkLeft"), GUILayout.ExpandWidth (false));
			// Remove message button
			GUILayout.FlexibleSpace ();
			// The first response gets no up button and the last gets no down button, so Insert
			// never receives an index outside the list.
			if (i > 0)
			{
				if (GUILayout.Button ("/\\", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (60)), GUILayout.Width (ScaledSize (60))))
				{
					// Removing and then reinserting one slot earlier swaps the response with its
					// neighbour; for example, with [A,B,C] and i=1, removing B gives [A,C] and
					// inserting at 0 gives [B,A,C].
					var saveRespone = responses [i];
					responses.RemoveAt (i);
					responses.Insert (i - 1, saveRespone);
				}
			}
			if (i < responses.Count - 1)
			{
				if (GUILayout.Button ("\\/", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (60)), GUILayout.Width (ScaledSize (60))))
				{
					// Same swap toward the end of the list; with [A,B,C] and i=1, removing B gives
					// [A,C] and inserting at 2 gives [A,C,B].
					var saveRespone = responses [i];
					responses.RemoveAt (i);
					responses.Insert (i + 1, saveRespone);
				}
			}
			if (GUILayout.Button ("X", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (60)), GUILayout.Width (ScaledSize (60))))
			{
				responses.RemoveAt (i);
				// Removing shifts later items down, so the loop stops here. This also skips the
				// rest of this box, so its horizontal and vertical groups are closed first.
				GUILayout.EndHorizontal ();
				GUILayout.EndVertical ();
				break;
			}
			// Once the header row is closed, the rest of the box depends only on the response
			// type; unknown types draw nothing extra.
			GUILayout.EndHorizontal ();
			GUILayout.Space (5);
			// Message type dependent interface
			switch (responses [i].responseType)
			{

				case ScriptResponseType.UpdateObjective:
					GUILayout.Label ("Update objective ID:", GetScaledTextStyle ("LabelDarkLeft"), GUILayout.ExpandWidth (false));
					responses [i].responseTargetID = DrawObjectiveReferenceField (responses [i].responseTargetID);
					// The "from" filter offers every ObjectiveState value, while the new state
					// offers only the four states listed on the next line.
					responses [i].responseObjectiveStateFilter = DrawEnumSettingEditor<ObjectiveState> ((object)responses [i].responseObjectiveStateFilter,ref needsCollider,"From state:", Utilities.GetEnumValues<ObjectiveState> ());
					responses [i].responseObjectiveState = DrawEnumSettingEditor <ObjectiveState> ((object)responses [i].responseObjectiveState, ref needsCollider, "New state:", new ObjectiveState[]{ObjectiveState.Disabled,ObjectiveState.Enabled,ObjectiveState.Completed, 
						ObjectiveState.Failed});
					break;
				case ScriptResponseType.ToggleDoor:
					GUILayout.Label ("Target Door TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.Victory:
					responses [i].responseTeam = DrawTeamSettingEditor (responses [i].responseTeam, ref needsCollider, "Winner team:");
					break;
				case ScriptResponseType.ActivateWaveSystem:
				case ScriptResponseType.DeActivateWaveSystem:
					GUILayout.Label ("Target WaveSystem Name:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawWaveSystemReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.ActivateTimer:
				case ScriptResponseType.DeActivateTimer:
					GUILayout.Label ("Target timer Name:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.EnableSpawn:
				case ScriptResponseType.DisableSpawn:
					GUILayout.Label ("Target Spawn TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.EnableZone:
				case ScriptResponseType.DisableZone:
					GUILayout.Label ("Target Zone TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.GivePlayerMoney:
					// The tag name field is drawn only when the target type is TagName, so for
					// other target types responseTargetID keeps its last value but is hidden.
					responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:", Utilities.GetEnumValues<ScriptResponseTargetType> ());
					if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					// Money can be negative; the range passed allows any float, stepped by 0.1.
					responses [i].responseAmount = DrawFloatRangeSettingsEditor (responses [i].responseAmount, 1,ref needsCollider,"Amount:", float.MinValue, float.MaxValue, 0.1f);
					break;
				case ScriptResponseType.GivePlayerItem:
					responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:",Utilities.GetEnumValues<ScriptResponseTargetType> ());
					if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					GUILayout.BeginHorizontal ();
					GUILayout.Label ("Added Items: " + responses [i].responseItemRefs.Count, GetScaledTextStyle ("LabelDarkLeft"));
					if (GUILayout.Button (showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle ("button")))
						showPopupArmory = !showPopupArmory;
					GUILayout.EndHorizontal ();
					// Height grows with the item count and is clamped to 200..600 before scaling;
					// integer math means 1 item gives 100, raised to 200, 3 items give 300, and 7
					// give 700, capped at 600.
					inventoryScrollPosition = GUILayout.BeginScrollView (inventoryScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar,
						workingSkin.textArea, GUILayout.Height (ScaledSize (Mathf.Clamp ((200 * responses [i].responseItemRefs.Count) / 2, 200, 600))));
					// j counts items in the current row; when it reaches 2 the horizontal group is
					// closed and a new one opened, so items are laid out two per row.
					int j = 0;
					GUILayout.BeginHorizontal ();
					foreach (var itemRef in responses [i].responseItemRefs)
					{
						// j is advanced even for null references or ones with item ID 0, so those
						// still take up a slot in the row although nothing is drawn for them.
						j++;
						// Null references and references with item ID 0 are never loaded, and the
						// block below is skipped for them.
						var item = itemRef != null && itemRef.itemID != 0 ? Utilities.LoadItem (itemRef.itemID, false) : null;
						if (item != null)
						{
							GUILayout.Label (new GUIContent (item.GetDisplayName (), item.GetImage ()), GetScaledTextStyle ("MapEditorItemButton"), 
								GUILayout.Width (ScaledSize (260)), GUILayout.Height (ScaledSize (188)));
							// The rect of the item tile just drawn positions the amount field in
							// its top-right corner and also serves as the drag source area.
							var itemRect = GUILayoutUtility.GetLastRect ();
							GUI.Label (mineFieldItemRect, new GUIContent (item == null ? string.Empty : item.GetDisplayName (), item == null ? null : item.GetImage (), string.Empty), GetScaledTextStyle ("MapEditorItemButton", 30));
							item.SetAmount (itemRef.amount);
							// The amount is shown as "x" followed by the number in an 80x40 scaled
							// field laid over the tile.
							var tekst = GUI.TextField (new Rect ( 
								itemRect.x + itemRect.width - ScaledSize (80), itemRect.y, ScaledSize (80), ScaledSize (40)), "x" + item.GetAmount (), GetScaledTextStyle ("LabelDarkRight"));
							// The leading "x" is stripped so that only the digits are parsed; for
							// example "x12" becomes "12".
							if (tekst.StartsWith ("x"))
								tekst = tekst.Substring (1);
							var intVal = item.GetAmount ();
							int.TryParse (tekst, out intVal);
							item.SetAmount (intVal);
							// The parsed amount is stored on both the loaded item and the
							// reference, and only the reference belongs to the response.
							itemRef.amount = intVal;
							// Drag
							HandleDrag (itemRect, item, item.GetImage (), DragLocation.ScriptResponse, responses [i]);
						}
						if (j == 2)
						{
							j = 0;
							GUILayout.EndHorizontal ();
							GUILayout.BeginHorizontal ();
						}
					}
					GUILayout.EndHorizontal ();
					GUILayout.FlexibleSpace ();
					GUILayout.EndScrollView ();
					// Called right after EndScrollView, GetLastRect returns the whole scroll view
					// rect, so items can be dropped anywhere over the list.
					var dropRect = GUILayoutUtility.GetLastRect ();
					needsCollider |= HandleDrop (dropRect, DragLocation.ScriptResponse, HandleDropEvent, responses [i]);
					break;
				case ScriptResponseType.EnableEntity:
				case ScriptResponseType.DisableEntity:
					GUILayout.Label ("Target Entity TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					responses [i].responseTeam = DrawTeamSettingEditor (responses [i].responseTeam, ref needsCollider, "Filter team:");
					break;
				case ScriptResponseType.DestroyEntity:
					GUILayout.Label ("Target Entity TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					responses [i].responseTeam = DrawTeamSettingEditor (responses [i].responseTeam, ref needsCollider, "Filter team:");
					break;
				case ScriptResponseType.AddToSquad:
					responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:", Utilities.GetEnumValues<ScriptResponseTargetType> ());
					if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.RemoveFromSquad:
					responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:", Utilities.GetEnumValues<ScriptResponseTargetType> ());
					if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					responses [i].responseTeam = DrawTeamSettingEditor (responses [i].responseTeam, ref needsCollider, "New team:");
					break;
				case ScriptResponseType.ChangeAI:
					responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:", Utilities.GetEnumValues<ScriptResponseTargetType> ());
					if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					// The choices for the new AI come from the behaviour names of the edited map,
					// not from an enum.
					responses [i].responseTargetID2 = DrawEnumSettingEditor<string> (responses [i].responseTargetID2,ref needsCollider,"New AI:", editedMap.GetAIBehaviorNames ());
					break;
				case ScriptResponseType.OrderMoveUnit:
					{
						responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:",Utilities.GetEnumValues<ScriptResponseTargetType> ());
						if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
							responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
						bool responseTargetID2HasDefinedTagName = false;
						GUILayout.Label ("Target Position:", GetScaledTextStyle ("LabelDarkLeft"));
						GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (60)));
						responses [i].responseTargetID2 = DrawTagNameReferenceField (responses [i].responseTargetID2, out responseTargetID2HasDefinedTagName);
						// Because && short-circuits, the "New" button is laid out only while no
						// position tag is set.
						if (responses [i].responseTargetID2.Length == 0 && GUILayout.Button ("New", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (40)), 
							GUILayout.Width (ScaledSize (100))))
						{
							// Begins placing one position marker; turning off continuous placement
							// limits it to a single placement.
							StartPlacingEntity (Resources.Load<Marker> ("Entities/Misc/PositionMarker"), PlacementMode.RayCast, TilePlacementMode.Single);
							continuousPlacement = false;
							var autoTag = string.Empty;
							// The marker and the response get the same tag, so the response refers
							// to the new marker; with parentTagName "Gate1" the tag is
							// "ScriptEventGate1.Position".
							autoTag = "ScriptEvent" + parentTagName + ".Position";
							objectBeingPlaced.GetComponent<Entity> ().tagName = autoTag;
							responses [i].responseTargetID2 = autoTag;
						}
						GUILayout.EndHorizontal ();
					}
					break;
				case ScriptResponseType.StartDialogue:
					GUILayout.Label ("Target Entity:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;
				case ScriptResponseType.MoveCamera:
					{
						bool responseTargetIDHasDefinedTagName = false;
						GUILayout.Label ("Target Position:", GetScaledTextStyle ("LabelDarkLeft"));
						GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (60)));
						responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID, out responseTargetIDHasDefinedTagName);
						// Same "New" marker flow as OrderMoveUnit, but the position goes into
						// responseTargetID because the camera response has no other target.
						if (responses [i].responseTargetID.Length == 0 && GUILayout.Button ("New", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (40)), 
							GUILayout.Width (ScaledSize (100))))
						{
							StartPlacingEntity (Resources.Load<Marker> ("Entities/Misc/PositionMarker"), PlacementMode.RayCast, TilePlacementMode.Single);
							continuousPlacement = false;
							var autoTag = string.Empty;
							autoTag = "ScriptEvent" + parentTagName + ".Position";
							objectBeingPlaced.GetComponent<Entity> ().tagName = autoTag;
							responses [i].responseTargetID = autoTag;
						}
						GUILayout.EndHorizontal ();
					}
					break;
				case ScriptResponseType.RadioTransmission:
					GUILayout.Label ("Transmission ID:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					break;

				case ScriptResponseType.GivePlayerXP:
					{
						responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:",Utilities.GetEnumValues<ScriptResponseTargetType> ());
						if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
							responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
						int data = (int)responses [i].responseAmount;
						// The float amount is truncated to an int for editing, limited to
						// 0..int.MaxValue and then stored back as a float.
						data = DrawIntRangeSettingsEditor (data, ref needsCollider,"Amount:", 0, int.MaxValue);
						responses [i].responseAmount = data;
					}
					break;

				case ScriptResponseType.ChangeCampaignPlayerDecoration:
					GUILayout.BeginHorizontal ();
					GUILayout.Label ("Decoration ID:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = GUILayout.TextField (responses [i].responseTargetID, GetScaledTextStyle ("textarea"), GUILayout.ExpandWidth (true));
					if (GUILayout.Button (">", GUILayout.Height (ScaledSize (50)), GUILayout.Width (ScaledSize (50))))
					{
						// The marker character flags this response as the one waiting for the
						// popup, so a result is copied only into the field that opened it.
						responses [i].responseTargetID = "\u2063";
						tagNameSelectResult = null; // clear previous result
						TogglePopup ();
						// The callback keeps only the text after the last "/"; for example
						// "Group/Item" becomes "Item", and text with no "/" is kept whole.
						popupCallBack = s=> 
						{
							tagNameSelectResult = s.Substring(s.LastIndexOf("/") + 1);
						};
						popupMouseY = Screen.height - (int)Input.mousePosition.y;
						// The popup is filled with a single unnamed group that lists every
						// DecorationID name.
						popupData.Clear ();
						var list = new List<string> ();
						popupData.Add (string.Empty, list);
						foreach (var decoration in Utilities.GetEnumValues<DecorationID> ())
							list.Add (decoration.ToString ());
					}
					// The callback runs outside this pass, so its result is picked up on a later
					// pass, and only if this response still holds the marker.
					if (tagNameSelectResult != null && responses [i].responseTargetID == "\u2063")
					{
						responses [i].responseTargetID = tagNameSelectResult;
						tagNameSelectResult = null;
					}
					// If the popup closes without a choice, the marker is cleared so it never
					// stays saved as the decoration ID.
					if (!showPopup && responses [i].responseTargetID == "\u2063")
				    	responses [i].responseTargetID = string.Empty;
					GUILayout.EndHorizontal ();
					break;
				case ScriptResponseType.OpenCampaignSubMap:
				case ScriptResponseType.OpenCampaignLocation:
					GUILayout.Label ("Mission file name:", GetScaledTextStyle ("LabelDarkLeft"));
					var exists = true;
					// The file is checked under the campaign's folder with ".map" appended; for
					// example ID "level2" is looked up as level2.map there.
					if (!System.IO.File.Exists (MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + responses [i].responseTargetID + ".map"))
						exists = false;
					if (!exists)
						GUI.contentColor = Color.red;
					responses [i].responseTargetID = GUILayout.TextField (responses [i].responseTargetID, GetScaledTextStyle ("textarea"), GUILayout.ExpandWidth (true));
					GUI.contentColor = Color.white;
					break;
				case ScriptResponseType.PlayVideo:
					GUILayout.Label ("Video filename:", GetScaledTextStyle ("LabelDarkLeft"));
					exists = true;
					// Unlike the map cases, no extension is appended here, so the ID has to
					// include the video file's full name.
					if (!System.IO.File.Exists (MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + responses [i].responseTargetID))
						exists = false;
					if (!exists)
						GUI.contentColor = Color.red;
					responses [i].responseTargetID = GUILayout.TextField (responses [i].responseTargetID, GetScaledTextStyle ("textarea"), GUILayout.ExpandWidth (true));
					GUI.contentColor = Color.white;
					GUILayout.BeginHorizontal ();
					var textureStyle = workingSkin.GetStyle ("CircleSelector");
					// A negative overflow of the scaled 10 units shrinks the style's drawn area on
					// every side of the 35x35 toggle.
					var adjust =  -(int)ScaledSize (10f);
					textureStyle.overflow = new RectOffset (adjust, adjust, adjust, adjust);
					// responseAmount is used as a 0/1 flag. The non-short-circuit | draws both the
					// toggle and the label button on every pass, which keeps the layout the same
					// between events, and either one flips the flag.
					if (GUILayout.Toggle (responses [i].responseAmount == 1, GUIContent.none, textureStyle, GUILayout.Width (ScaledSize (35)), GUILayout.Height (ScaledSize (35))) != (responses [i].responseAmount == 1) |
						GUILayout.Button ("Return to Menu", GetScaledTextStyle ("LabelDarkLeft",35)))
					{
						// 1 minus the value flips the flag: 0 becomes 1 and 1 becomes 0.
						responses [i].responseAmount = 1f - responses [i].responseAmount;
					}
				    GUILayout.EndHorizontal ();
					break;
				case ScriptResponseType.TeleportUnit:
					{
						responses [i].responseTargetType = DrawEnumSettingEditor<ScriptResponseTargetType> ((object)responses [i].responseTargetType,ref needsCollider,"Target:",Utilities.GetEnumValues<ScriptResponseTargetType> ());
						if (responses [i].responseTargetType == ScriptResponseTargetType.TagName)
							responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
						bool teleportTargetHasDefinedTagName = false;
						GUILayout.Label ("Target Position:", GetScaledTextStyle ("LabelDarkLeft"));
						GUILayout.BeginHorizontal (GUILayout.Height (ScaledSize (60)));
						// The destination is a tag name held in responseTargetID2, and it can be
						// filled by placing a new marker as in OrderMoveUnit.
						responses [i].responseTargetID2 = DrawTagNameReferenceField (responses [i].responseTargetID2, out teleportTargetHasDefinedTagName);
						if (responses [i].responseTargetID2.Length == 0 && GUILayout.Button ("New", GetScaledTextStyle ("button"), GUILayout.Height (ScaledSize (40)), 
							GUILayout.Width (ScaledSize (100))))
						{
							StartPlacingEntity (Resources.Load<Marker> ("Entities/Misc/PositionMarker"), PlacementMode.RayCast, TilePlacementMode.Single);
							continuousPlacement = false;
							var autoTag = string.Empty;
							autoTag = "ScriptEvent" + parentTagName + ".Position";
							objectBeingPlaced.GetComponent<Entity> ().tagName = autoTag;
							responses [i].responseTargetID2 = autoTag;
						}
						GUILayout.EndHorizontal ();
						GUILayout.BeginHorizontal ();
						var teleportToggleStyle = workingSkin.GetStyle ("CircleSelector");
						var teleportAdjust = -(int)ScaledSize (10f);
						teleportToggleStyle.overflow = new RectOffset (teleportAdjust, teleportAdjust, teleportAdjust, teleportAdjust);
						// Same 0/1 flag pattern as PlayVideo, flipped by either the toggle or its
						// label button.
						if (GUILayout.Toggle (responses [i].responseAmount == 1, GUIContent.none, teleportToggleStyle, GUILayout.Width (ScaledSize (35)), GUILayout.Height (ScaledSize (35))) != (responses [i].responseAmount == 1) |
							GUILayout.Button ("Teleport all of players units", GetScaledTextStyle ("LabelDarkLeft",35)))
						{
							responses [i].responseAmount = 1f - responses [i].responseAmount;
						}
						GUILayout.EndHorizontal ();
					}
					break;
				case ScriptResponseType.SwitchLight:
					GUILayout.Label ("Target light TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					// The light state is stored in the float amount as the enum's integer value
					// and is cast back to SwitchLightType for editing.
					responses [i].responseAmount = (int)DrawEnumSettingEditor<SwitchLightType> ((object)(SwitchLightType)(int)responses [i].responseAmount, ref needsCollider, "New state:", Utilities.GetEnumValues<SwitchLightType> ());
					break;
				case ScriptResponseType.ChangeCustomText:
					GUILayout.Label ("Target text TagName:", GetScaledTextStyle ("LabelDarkLeft"));
					responses [i].responseTargetID = DrawTagNameReferenceField (responses [i].responseTargetID);
					GUILayout.Label ("New text:", GetScaledTextStyle ("LabelDarkLeft"));
					// The new text goes into responseTargetID2, while responseTargetID names the
					// target.
					responses [i].responseTargetID2 = GUILayout.TextField (responses [i].responseTargetID2, GetScaledTextStyle ("textarea"), GUILayout.ExpandWidth (true));
					break;
				case ScriptResponseType.SetNextSuggestedCampaignLocation:
					GUILayout.Label ("Mission file name:", GetScaledTextStyle ("LabelDarkLeft"));
					exists = true;
					// Same ".map" existence check and red highlight as the campaign open cases.
					if (!System.IO.File.Exists (MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + System.IO.Path.DirectorySeparatorChar + responses [i].responseTargetID + ".map"))
						exists = false;
					if (!exists)
						GUI.contentColor = Color.red;
					responses [i].responseTargetID = GUILayout.TextField (responses [i].responseTargetID, GetScaledTextStyle ("textarea"), GUILayout.ExpandWidth (true));
					GUI.contentColor = Color.white;
					break;
				default:
					break;
			}
			// Closes the box opened at the top of the loop; only the delete path closes it early
			// and then breaks.
			GUILayout.EndVertical ();
			GUILayout.Space (20);
		}
		return needsCollider;
	}
}
