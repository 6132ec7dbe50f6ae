/*
 * Draws three panels of the map editor with Unity's immediate-mode GUILayout, so each method
 * rebuilds its controls on every GUI pass and applies clicks in the same pass. The AI panel edits
 * the named behavior holders in editedMap.definedAIBehaviors through shared selection state:
 * behaviorSelection, behaviorSelectionIndex and tempString, with emptyBehavior as the "nothing
 * selected" value. The playtest panel edits playTestTeam, playTestSettings and per-objective
 * states, then saves the map asynchronously and starts a local match through a GameManager created
 * with PhotonNetwork. The navigation panel toggles a navmesh preview, starts a scan coroutine and
 * begins placing hole entities.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Lists the map's behavior holders, lets the user add, copy, delete and rename them, and edits
	/// the ordered task list of the selected one. The grid index is used directly as an index into
	/// definedAIBehaviors, so GetAIBehaviorNames must return names in the same order as that list.
	/// </summary>
	private void DrawAIEditor()
	{
		BeginEditorWindow();
		GUILayout.BeginHorizontal();
		GUILayout.Label("AI behaviors: ", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("+", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
		{
			// With a behavior selected, the new holder starts with a LazyClone of each of its
			// tasks, so "+" doubles as duplicate; with nothing selected it starts with no tasks.
			AIBehaviorHolder aIBehaviorHolder = new AIBehaviorHolder();
			aIBehaviorHolder.name = "New behavior";
			aIBehaviorHolder.behaviors = new List<AIBehaviorRef>();
			// emptyBehavior is a sentinel compared by reference, not a real entry of
			// definedAIBehaviors.
			if (behaviorSelection != emptyBehavior)
			{
				for (int i = 0; i < behaviorSelection.behaviors.Count; i++)
				{
					aIBehaviorHolder.behaviors.Add(behaviorSelection.behaviors[i].LazyClone());
				}
			}
			editedMap.definedAIBehaviors.Add(aIBehaviorHolder);
		}
		// The two built-in behaviors "Defender_AI" and "Attacker_AI" can never be deleted, renamed
		// or edited; the same test gates the edit area through behaviorEditable below.
		GUI.enabled = behaviorSelection != emptyBehavior && behaviorSelection.name != "Defender_AI" && behaviorSelection.name != "Attacker_AI";
		if (GUILayout.Button("-", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
		{
			editedMap.definedAIBehaviors.Remove(behaviorSelection);
			// All three selection fields are reset together so the grid, the edit area and the
			// name field agree after the delete.
			behaviorSelection = emptyBehavior;
			behaviorSelectionIndex = -1;
			tempString = behaviorSelection.name;
		}
		GUI.enabled = true;
		GUILayout.EndHorizontal();
		// Sends the index back to -1, which the grid draws as no selection, when it lies past the
		// current name count.
		if (behaviorSelectionIndex > editedMap.GetAIBehaviorNames().Length)
		{
			behaviorSelectionIndex = -1;
		}
		GUILayout.BeginVertical(workingSkin.box, GUILayout.Height(ScaledSize(150f)));
		behaviorListScrollPosition = GUILayout.BeginScrollView(behaviorListScrollPosition);
		// One-column grid; it returns the clicked row's index, or the old index when nothing was
		// clicked.
		int newSelection = GUILayout.SelectionGrid(behaviorSelectionIndex, editedMap.GetAIBehaviorNames(), 1, GetScaledTextStyle("ServerList"));
		if (behaviorSelectionIndex != newSelection)
		{
			behaviorSelectionIndex = newSelection;
			// Dropping keyboard focus lets the name field show the new tempString; a focused
			// TextField keeps showing its own edit text.
			GUIUtility.keyboardControl = 0;
			if (behaviorSelectionIndex != -1)
			{
				behaviorSelection = editedMap.definedAIBehaviors[behaviorSelectionIndex];
				tempString = behaviorSelection.name;
			}
			else
			{
				behaviorSelection = emptyBehavior;
				behaviorSelectionIndex = -1;
				tempString = behaviorSelection.name;
			}
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndScrollView();
		GUILayout.EndVertical();
		bool behaviorEditable = behaviorSelection != emptyBehavior && behaviorSelection.name != "Defender_AI" && behaviorSelection.name != "Attacker_AI";
		GUI.enabled = behaviorEditable;
		GUILayout.Label("Selected behavior: ", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);
		GUILayout.Label("Name: (press enter to save)", GetScaledTextStyle("LabelDarkLeft"));
		// The old name is kept so scene units that still refer to it can be found after the
		// rename.
		string name = behaviorSelection.name;
		tempString = GUILayout.TextField(tempString, GetScaledTextStyle("textarea"));
		// Renaming is committed only on Enter, and only while the field is enabled. When the name
		// changed, every UnitController in the scene whose namedAIBehavior equals the old name is
		// switched to the new one; renaming "Guards" to "Gate guards" updates each unit set to
		// "Guards".
		if (Event.current.keyCode == KeyCode.KeypadEnter || Event.current.keyCode == KeyCode.Return)
		{
			behaviorSelection.name = tempString;
			GUIUtility.keyboardControl = 0;
			if (!name.Equals(behaviorSelection.name))
			{
				UnitController[] allUnits = Object.FindObjectsOfType<UnitController>();
				foreach (UnitController unitController in allUnits)
				{
					if (unitController != null && unitController.namedAIBehavior == name)
					{
						unitController.namedAIBehavior = behaviorSelection.name;
					}
				}
			}
		}
		GUILayout.Label("Prioritized tasks:", GetScaledTextStyle("LabelDarkLeft"));
		// Indexed by (int)ID below, so the order of these 19 labels must match the numeric values
		// of AIBehaviorID.
		string[] taskLabels = new string[19]
		{
			"None",
			"Engage Enemy",
			"Follow",
			"Retreat when outnumbered",
			"On low health hide and heal",
			"Seek and heal wounded teammates",
			"Plant traps",
			"Disarm mines",
			"Call for help when outnumbered",
			"Call for help on sight",
			"Call for help on low health",
			"Respond to calls for help",
			"Patrol",
			"Sneak",
			"Hide when seen",
			"Capture Resource",
			"Revive Teammates",
			"CaptureTerritory",
			"Defend zone"
		};
		behaviorTaskListScrollPosition = GUILayout.BeginScrollView(behaviorTaskListScrollPosition);
		// Removal waits until the loop ends so the list is not shortened while its indices are
		// still in use in this pass.
		int taskToRemove = -1;
		for (int j = 0; j < behaviorSelection.behaviors.Count; j++)
		{
			GUILayout.BeginVertical(workingSkin.box);
			GUILayout.BeginHorizontal();
			GUI.enabled = behaviorEditable;
			GUILayout.Label(taskLabels[(int)behaviorSelection.behaviors[j].ID], GetScaledTextStyle("LabelDarkLeft"));
			GUILayout.FlexibleSpace();
			// The first task cannot move up and the last cannot move down. Pressing "^" on index 2
			// swaps entries 1 and 2, raising that task one step in the priority list.
			GUI.enabled = behaviorEditable && j > 0;
			if (GUILayout.Button("^", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
			{
				AIBehaviorRef value = behaviorSelection.behaviors[j - 1];
				behaviorSelection.behaviors[j - 1] = behaviorSelection.behaviors[j];
				behaviorSelection.behaviors[j] = value;
			}
			GUI.enabled = behaviorEditable && j < behaviorSelection.behaviors.Count - 1;
			if (GUILayout.Button("v", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
			{
				AIBehaviorRef value2 = behaviorSelection.behaviors[j + 1];
				behaviorSelection.behaviors[j + 1] = behaviorSelection.behaviors[j];
				behaviorSelection.behaviors[j] = value2;
			}
			GUI.enabled = behaviorEditable;
			if (GUILayout.Button("X", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
			{
				taskToRemove = j;
			}
			GUILayout.EndHorizontal();
			bool userInputBlocked = false;
			// The AIBehaviorParameters attribute on the task's enum member decides whether team
			// and role pickers and a target name field are drawn.
			if (Utilities.GetEnumAttribute<AIBehaviorID, AIBehaviorParameters>(behaviorSelection.behaviors[j].ID).useTeamAndRole)
			{
				GUILayout.BeginHorizontal();
				behaviorSelection.behaviors[j].team = DrawTeamSettingEditor(behaviorSelection.behaviors[j].team, ref userInputBlocked, "Team:");
				GUILayout.Space(ScaledSize(50f));
				behaviorSelection.behaviors[j].role = DrawRoleSettingEditor(behaviorSelection.behaviors[j].role, behaviorSelection.behaviors[j].team, ref userInputBlocked);
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
			}
			if (Utilities.GetEnumAttribute<AIBehaviorID, AIBehaviorParameters>(behaviorSelection.behaviors[j].ID).useCustomTargetName)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("Target name:", GetScaledTextStyle("LabelDarkLeft"), GUILayout.Width(ScaledSize(170f)));
				behaviorSelection.behaviors[j].targetName = GUILayout.TextField(behaviorSelection.behaviors[j].targetName, GetScaledTextStyle("textarea"), GUILayout.ExpandWidth(true));
				// This re-enables the rest of this task's controls even when the behavior is
				// read-only; the next task's loop pass sets GUI.enabled from behaviorEditable again.
				GUI.enabled = true;
				GUILayout.EndHorizontal();
			}
			if (behaviorSelection.behaviors[j].ID == AIBehaviorID.Patrol)
			{
				// Older data may lack a route, so an empty one is created before it is read.
				if (behaviorSelection.behaviors[j].patrolRoute == null)
				{
					behaviorSelection.behaviors[j].patrolRoute = new List<string>();
				}
				behaviorSelection.behaviors[j].patrol_Loop = DrawEnumSettingEditor(behaviorSelection.behaviors[j].patrol_Loop, ref userInputBlocked, "Waypoint loop mode: ", Utilities.GetEnumValues<PatrolLoopMode>());
				GUILayout.BeginHorizontal();
				GUILayout.Label("Waypoints: " + behaviorSelection.behaviors[j].patrolRoute.Count, GetScaledTextStyle("LabelDarkLeft"));
				GUILayout.FlexibleSpace();
				// Starts one raycast placement of a PositionMarker and names it after the behavior
				// and the current point count. For example, the first point of "Guards" is tagged
				// "Guards patrol point 0". The route and the wait-time list each gain one entry,
				// with a wait of 0 seconds.
				if (GUILayout.Button("+", GetScaledTextStyle("button"), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))))
				{
					Marker obj = Resources.Load<Marker>("Entities/Misc/PositionMarker");
					StartPlacingEntity(obj, PlacementMode.RayCast);
					continuousPlacement = false;
					string text = behaviorSelection.name + " patrol point " + behaviorSelection.behaviors[j].patrolRoute.Count;
					behaviorSelection.behaviors[j].patrolRoute.Add(text);
					behaviorSelection.behaviors[j].patrolWaitTimes.Add(0f);
					objectBeingPlaced.GetComponent<Entity>().tagName = text;
				}
				// The button is evaluated first, so it is always drawn; it only acts when the
				// route has at least one point, and then drops the last point's name.
				if (GUILayout.Button("-", GetScaledTextStyle("button"), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f))) && behaviorSelection.behaviors[j].patrolRoute.Count > 0)
				{
					behaviorSelection.behaviors[j].patrolRoute.RemoveAt(behaviorSelection.behaviors[j].patrolRoute.Count - 1);
				}
				GUILayout.EndHorizontal();
				// Point k in the route is paired with patrolWaitTimes[k], and each wait is clamped
				// to 0 to 9999 seconds.
				for (int k = 0; k < behaviorSelection.behaviors[j].patrolRoute.Count; k++)
				{
					behaviorSelection.behaviors[j].patrolRoute[k] = DrawTagNameReferenceField(behaviorSelection.behaviors[j].patrolRoute[k]);
					behaviorSelection.behaviors[j].patrolWaitTimes[k] = DrawFloatRangeSettingsEditor(behaviorSelection.behaviors[j].patrolWaitTimes[k], 1, ref userInputBlocked, "Wait for seconds:", 0f, 9999f);
				}
			}
			GUILayout.EndVertical();
		}
		// Only one task can be removed per pass, since the loop stores a single index.
		if (taskToRemove != -1)
		{
			behaviorSelection.behaviors.RemoveAt(taskToRemove);
		}
		GUILayout.EndScrollView();
		if (GUILayout.Button("Add new task", GetScaledTextStyle("button", 50), GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(250f))))
		{
			// The popup calls back with the chosen text, which Enum.Parse turns back into an
			// AIBehaviorID. This works because the choices are built from the enum values' names.
			TogglePopup();
			popupCallBack = (string res) =>
			{
				AIBehaviorRef aIBehaviorRef = new AIBehaviorRef();
				aIBehaviorRef.ID = (AIBehaviorID)System.Enum.Parse(typeof(AIBehaviorID), res);
				behaviorSelection.behaviors.Add(aIBehaviorRef);
			};
			// Input.mousePosition counts y from the bottom of the screen and GUI coordinates count
			// it from the top, so y is flipped to place the popup at the cursor.
			popupMouseY = (Screen.height - (int)Input.mousePosition.y);
			popupData.Clear();
			List<string> list = new List<string>();
			// All choices go into a single group keyed by the empty string.
			popupData.Add(string.Empty, list);
			foreach (AIBehaviorID value3 in Utilities.GetEnumValues<AIBehaviorID>())
			{
				// ReviveTeammates is left out of the choices and cannot be added from this popup.
				if (value3 != AIBehaviorID.ReviveTeammates)
				{
					list.Add(string.Empty + value3);
				}
			}
		}
		GUILayout.EndVertical();
		// Restores enabled state so later panels are not greyed out by a read-only selection.
		GUI.enabled = true;
		GUILayout.FlexibleSpace();
		EndEditorWindow();
	}

	/// <summary>
	/// Edits the team and server settings used for a playtest, the starting state of each campaign
	/// objective, and launches either the edited map or the whole campaign. The numeric editors
	/// clamp to the bounds passed here, for example 0 to 6 for squad size and 0 to 16 bots, and the
	/// shorts are cast back from the returned ints.
	/// </summary>
	private void DrawPlayTestEditor()
	{
		BeginEditorWindow();
		GUILayout.Label("Playtest settings:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);
		bool userInputBlocked = false;
		playTestTeam = DrawTeamSettingEditor(playTestTeam, ref userInputBlocked, "Player team:");
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20f)));
		playTestSettings.squadSize = (short)DrawIntRangeSettingsEditor(playTestSettings.squadSize, ref userInputBlocked, "Squad size:", 0, 6);
		playTestSettings.botCount = (short)DrawIntRangeSettingsEditor(playTestSettings.botCount, ref userInputBlocked, "Bot count:", 0, 16, 0.1f, 1, 1);
		playTestSettings.botDifficulty = DrawEnumSettingEditor(playTestSettings.botDifficulty, ref userInputBlocked, "Bot difficulty:", Utilities.GetEnumValues<ServerConfig.BotDifficultyModifier>());
		playTestSettings.difficultyModifier = DrawEnumSettingEditor(playTestSettings.difficultyModifier, ref userInputBlocked, "AI difficulty:", Utilities.GetEnumValues<ServerConfig.DifficultyModifier>());
		playTestSettings.enableXP = DrawEnumSettingEditor(playTestSettings.enableXP, ref userInputBlocked, "XP enabled:", Utilities.GetEnumValues<ServerConfig.XPSetting>());
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20f)));
		playTestSettings.respawnTimer = (short)DrawIntRangeSettingsEditor(playTestSettings.respawnTimer, ref userInputBlocked, "Respawn:", 0, 9999, 0.1f, 1, 10, false, true, true, false, "OFF");
		playTestSettings.numberOfRounds = (short)DrawIntRangeSettingsEditor(playTestSettings.numberOfRounds, ref userInputBlocked, "Rounds:", 1, 999);
		playTestSettings.fragLimit = (short)DrawIntRangeSettingsEditor(playTestSettings.fragLimit, ref userInputBlocked, "Frag limit:", 0, 999, 0.1f, 1, 10, false, false, true, false, "OFF");
		playTestSettings.timeLimit = (short)DrawIntRangeSettingsEditor(playTestSettings.timeLimit, ref userInputBlocked, "Time limit:", 0, 9999, 0.1f, 1, 10, false, true, true, false, "OFF");
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20f)));
		playTestSettings.friendlyFirePercent = DrawIntRangeSettingsEditor(playTestSettings.friendlyFirePercent, ref userInputBlocked, "Friendly fire %:", 0, 200, 0.1f, 1, 10, false, false, true, false, "OFF");
		playTestSettings.hostileFirePercent = DrawIntRangeSettingsEditor(playTestSettings.hostileFirePercent, ref userInputBlocked, "Global dmg. multiplier %:", 0, 200, 0.1f, 1, 10, false, false, true, false, "OFF");
		playTestSettings.instantDeath = DrawBoolSettingEditor(playTestSettings.instantDeath, ref userInputBlocked, "Instant death:");
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20f)));
		playTestSettings.hourOfDay = DrawIntRangeSettingsEditor(playTestSettings.hourOfDay, ref userInputBlocked, "Hour of day:", -1, 23, 0.1f, 1, 10, true, false, false, true, "Random");
		GUILayout.EndVertical();
		GUILayout.Label(string.Empty, GUIStyle.none, GUILayout.Height(ScaledSize(20f)));
		if (GUILayout.Button("PlayTest map", GetScaledTextStyle("button", 50)))
		{
			// The load screen is shown before saving starts. The rest runs in the save coroutine's
			// callback, which receives the list of save exceptions.
			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
			LoadingScreenUI.message = "Saving map";
			StartCoroutine(guiManager.mapCache.SaveMapAsynch(editedMap, delegate(List<System.Exception> errors)
			{
				if (errors.Count > 0)
				{
					// Only the first error's message is shown, and the match is not started.
					OpenMessageDialog(ME_MAPSAVED, "Error saving map:\n" + errors[0].Message);
				}
				else
				{
					LoadingScreenUI.message = "Loading map";
					GUIManager.isEditingMap = false;
					GameManager.editorPlayTest = true;
					GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
					// The GameManager is created over Photon and then found in the scene so its
					// fields can be set. Map data and settings are assigned before StartMatch is
					// called.
					PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
					GameManager gameManager = (GameManager)Object.FindObjectOfType(typeof(GameManager));
					gameManager.serverName = "Playtest";
					gameManager.serverComment = "Test, dont join!";
					gameManager.SetCurrentMapData(editedMap);
					gameManager.serverConfig = playTestSettings;
					gameManager.SetTeam(playTestTeam, PhotonNetwork.player);
					// For a campaign mission, the world-map position comes from the first location
					// whose missionName equals this map's name; if none matches, the position is
					// left unchanged. The player gets a LazyClone of the campaign character plus
					// large cash and experience values for testing.
					if (editedMap.supportedGameStyle == GameStyleID.CampaignMission)
					{
						gameManager.curentCampaignName = editedMap.campaignData.campaignName;
						gameManager.curentCampaignMission = editedMap.name;
						for (int i = 0; i < editedMap.campaignData.locations.Count; i++)
						{
							if (editedMap.campaignData.locations[i].missionName == editedMap.name)
							{
								gameManager.playerWorldMapPosition = editedMap.campaignData.locations[i].worldMapPosition;
								break;
							}
						}
						PlayerInfo playerInfo = gameManager.FindPlayerInfo(PhotonNetwork.player);
						playerInfo.characters.Clear();
						playerInfo.characters.Add(editedMap.campaignData.playerCharacter.LazyClone());
						playerInfo.cash = 999999f;
						playerInfo.characters[0].gainedExperience = 99999;
					}
					gameManager.StartMatch();
					// Objective states are pushed only after StartMatch, and only for objectives
					// the user has an entry for; each state is sent as its int value.
					if (editedMap.supportedGameStyle == GameStyleID.CampaignMission)
					{
						for (int j = 0; j < editedMap.campaignData.globalObjectives.Count; j++)
						{
							string objectiveID = editedMap.campaignData.globalObjectives[j].objectiveID;
							if (playtestCampaignObjectiveStates.ContainsKey(objectiveID))
							{
								gameManager.UpdateObjectiveState(objectiveID, (int)playtestCampaignObjectiveStates[objectiveID]);
							}
						}
					}
				}
			}));
		}
		GUILayout.Space(20f);
		// The && means this button is drawn only for campaign missions. It uses the default
		// campaign settings rather than playTestSettings and starts from locations[0], so at least
		// one location must exist.
		if (editedMap.supportedGameStyle == GameStyleID.CampaignMission && GUILayout.Button("PlayTest Campaign from start", GetScaledTextStyle("button", 50)))
		{
			GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
			LoadingScreenUI.message = "Saving map";
			StartCoroutine(guiManager.mapCache.SaveMapAsynch(editedMap, delegate(List<System.Exception> errors)
			{
				if (errors.Count > 0)
				{
					OpenMessageDialog(ME_MAPSAVED, "Error saving map:\n" + errors[0].Message);
				}
				else
				{
					LoadingScreenUI.message = "Loading map";
					GUIManager.isEditingMap = false;
					GameManager.editorPlayTest = true;
					GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
					PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
					GameManager gameManager2 = (GameManager)Object.FindObjectOfType(typeof(GameManager));
					gameManager2.serverName = "Playtest";
					gameManager2.serverComment = "Test, dont join!";
					gameManager2.serverConfig = ServerConfig.GetDefaultSettingsForMode(GameStyleID.CampaignMission);
					gameManager2.currentMapId = 0uL;
					gameManager2.curentCampaignName = editedMap.campaignData.campaignName;
					gameManager2.curentCampaignMission = editedMap.campaignData.locations[0].missionName;
					gameManager2.currentLocation = editedMap.campaignData.locations[0];
					gameManager2.currentMapLocation = MapDataLocation.MyCampaigns;
					// currentMapData is cleared and LoadMapWhenAvailable is called, so the first
					// location's map is loaded for the match instead of the edited map being
					// passed in directly.
					gameManager2.currentMapData = null;
					gameManager2.LoadMapWhenAvailable();
					gameManager2.playerWorldMapPosition = editedMap.campaignData.locations[0].worldMapPosition;
					PlayerInfo playerInfo2 = gameManager2.FindPlayerInfo(PhotonNetwork.player);
					playerInfo2.characters.Clear();
					// Unlike the single-mission playtest, the campaign character is added without
					// LazyClone, and cash and experience are left as they are.
					playerInfo2.characters.Add(editedMap.campaignData.playerCharacter);
					gameManager2.StartMatch();
				}
			}));
		}
		GUILayout.Space(20f);
		if (editedMap.supportedGameStyle == GameStyleID.CampaignMission)
		{
			GUILayout.Label("Campaign objective states:", GetScaledTextStyle("LabelDarkLeft"));
			playtestCampaignObjetivesScrollPosition = GUILayout.BeginScrollView(playtestCampaignObjetivesScrollPosition);
			GUILayout.BeginVertical(workingSkin.box);
			bool userInputBlocked2 = false;
			for (int i = 0; i < editedMap.campaignData.globalObjectives.Count; i++)
			{
				string objectiveID = editedMap.campaignData.globalObjectives[i].objectiveID;
				// Each objective gets an entry, starting at None, the first time it is shown, so
				// the dictionary reads below never miss. Entries for objectives that no longer
				// exist are kept.
				if (!playtestCampaignObjectiveStates.ContainsKey(objectiveID))
				{
					playtestCampaignObjectiveStates.Add(objectiveID, ObjectiveState.None);
				}
				playtestCampaignObjectiveStates[objectiveID] = DrawEnumSettingEditor(playtestCampaignObjectiveStates[objectiveID], ref userInputBlocked2, objectiveID, new ObjectiveState[5]
				{
					ObjectiveState.None,
					ObjectiveState.Disabled,
					ObjectiveState.Enabled,
					ObjectiveState.Completed,
					ObjectiveState.Failed
				});
			}
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
		}
		GUILayout.FlexibleSpace();
		EndEditorWindow();
	}

	/// <summary>
	/// Controls navigation data in the editor: a navmesh preview toggle, a scan, and placement of
	/// terrain holes and navmesh cuts.
	/// </summary>
	private void DrawNavigationEditor()
	{
		BeginEditorWindow();
		GUIStyle style = workingSkin.GetStyle("CircleSelector");
		// A negative overflow shrinks the drawn circle by the scaled 10 pixels on each side. This
		// changes the skin's shared CircleSelector style, not a copy.
		int circleOverflow = (int)(0f - ScaledSize(10f));
		style.overflow = new RectOffset(circleOverflow, circleOverflow, circleOverflow, circleOverflow);
		GUILayout.BeginHorizontal();
		// The non-short-circuit | makes both the toggle and the label button draw on every pass,
		// so the layout stays the same between events. A click on either one flips showNavMesh.
		if (GUILayout.Toggle(showNavMesh, GUIContent.none, style, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != showNavMesh | GUILayout.Button("Show navmesh", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			showNavMesh = !showNavMesh;
			// Showing builds the preview object; hiding destroys navMeshObject.
			if (showNavMesh)
			{
				BuildNavMeshIndicator();
			}
			else
			{
				Object.Destroy(navMeshObject);
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.Space(20f);
		if (GUILayout.Button("Scan navigation data"))
		{
			// Any placement in progress is stopped before the scan coroutine starts.
			StopPlacingObject();
			StartCoroutine(ScanRoutine());
		}
		GUILayout.Space(20f);
		if (GUILayout.Button("Create Terrain hole"))
		{
			// Loads the prefab from Resources and starts placing it with StartPlacingEntity's
			// default mode; the navmesh cut below works the same way.
			TerrainHole obj = Resources.Load<TerrainHole>("Entities/Misc/TerrainHole");
			StartPlacingEntity(obj);
		}
		GUILayout.Space(10f);
		if (GUILayout.Button("Create navmesh cut"))
		{
			NavMeshHole obj2 = Resources.Load<NavMeshHole>("Entities/Misc/NavmeshHole");
			StartPlacingEntity(obj2);
		}
		GUILayout.FlexibleSpace();
		EndEditorWindow();
	}
}
