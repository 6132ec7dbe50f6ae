/*
 * Draws the map editor's team and game-style panels with Unity's immediate-mode GUI, which runs
 * every frame, so each control both draws and reports its click in the same call.
 * DrawTeamDetailsEditorPart edits one team and its roles in place. When a team or role is removed,
 * it renumbers the team and role indices stored on scene entities, objectives, wave systems and AI
 * behavior refs so that they still match list positions. DrawGameStylesEditor sets editedMap's
 * single supported game style and resets its recommended settings. It then shows server settings,
 * campaign setup or briefing sections depending on that style, and it shares editedMap,
 * selectedSettings, tempCampaignName and the popup fields with the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;


using UnityEngine;
using UnityEngine.Rendering;

using Photon;


public partial class MapEditorGUI:AbstractGUIScreen
{
	/// <summary>
	/// Writes every edit straight into teamData and editedMap during drawing, so changes take
	/// effect on the frame they are made; nothing is buffered or confirmed.
	/// </summary>
	private void DrawTeamDetailsEditorPart(TeamData teamData)
	{
		GUILayout.BeginVertical(workingSkin.box);

			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(60)));
				teamData.teamName = GUILayout.TextField(teamData.teamName, GetScaledTextStyle("textarea", kMediumFont));
				if (GUILayout.Button("X",GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60)),GUILayout.Width(ScaledSize(60))))
				{
					// The index is read before Remove because other objects store a team as its
					// position in editedMap.teams. Example: with teams [A,B,C], removing B (1)
					// turns references to 1 into -1, turns 2 into 1, and leaves 0 as it is.
					int removedTeamID = editedMap.teams.IndexOf(teamData);
					editedMap.teams.Remove(teamData);
					foreach (TeamData team in editedMap.teams)
					{
						// Drops the element at the removed team's index from each remaining team's
						// teamRelations, so later positions shift down just like the team list.
						team.teamRelations = Utilities.RemoveArrayElement<int>(team.teamRelations, removedTeamID);
					}

					// FindObjectsOfType only sees loaded, active Entity objects in the scene;
					// map-level lists are renumbered separately below.
					Entity[] entities = FindObjectsOfType<Entity>();
					foreach (Entity entity in entities)
					{
						if (entity.team == removedTeamID)
						{
							entity.team = -1;
						}
						else if (entity.team > removedTeamID)
						{
							entity.team--;
						}
					}

					// Objectives, wave systems and AI behavior refs follow the same rule as
					// entities: references to the removed team become -1, and higher ids drop by
					// one.
					foreach (Objective objective in editedMap.objectives)
					{
						if (objective.team == removedTeamID)
						{
							objective.team = -1;
						}
						else if (objective.team > removedTeamID)
						{
							objective.team--;
						}
					}

					foreach (WaveSystem waveSystem in editedMap.wavesystems)
					{
						if (waveSystem.team == removedTeamID)
						{
							waveSystem.team = -1;
						}
						else if (waveSystem.team > removedTeamID)
						{
							waveSystem.team--;
						}
					}

					foreach (AIBehaviorHolder behaviorHolder in editedMap.definedAIBehaviors)
					{
						foreach (AIBehaviorRef aiBehaviorRef in behaviorHolder.behaviors)
						{
							if (aiBehaviorRef.team == removedTeamID)
							{
								aiBehaviorRef.team = -1;
							}
							else if (aiBehaviorRef.team > removedTeamID)
							{
								aiBehaviorRef.team--;
							}
						}
					}
				}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(60f)));
				GUILayout.Label("Max players:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				// A playerLimit of -1 is displayed as "∞", and typing "∞" or clearing the field
				// stores -1 again.
				string maxPlayerString = "" + teamData.playerLimit;
				if(teamData.playerLimit == -1)
				{
					maxPlayerString = "∞";
				}
				maxPlayerString = GUILayout.TextField(
					maxPlayerString, 
					GetScaledTextStyle("textarea", kMediumFont), 
					GUILayout.Width(ScaledSize(100f)),
					GUILayout.Height(ScaledSize(50f)));
				int parsedPlayerLimit;
				// Parsable text is stored as typed, including negatives. Empty or "∞" stores -1.
				// Any other text, such as "5a", leaves the limit unchanged, so the field shows the
				// old value again on the next frame because it is rebuilt from playerLimit.
				if(int.TryParse(maxPlayerString, out parsedPlayerLimit))
				{
					teamData.playerLimit = parsedPlayerLimit;
				}
				else if(maxPlayerString.Length == 0 || maxPlayerString.Equals("∞"))
				{
					teamData.playerLimit = -1;
				}
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40f)));
				// GetStyle hands back the skin's own GUIStyle object, so this negative overflow
				// shrinks the drawn circle by ScaledSize(10) on every side for every user of
				// "CircleSelector", not just this toggle.
				GUIStyle aiSubstituteStyle = workingSkin.GetStyle("CircleSelector");
				int aiSubstituteOverflow = -(int)ScaledSize(10f);
				aiSubstituteStyle.overflow = new RectOffset(aiSubstituteOverflow, aiSubstituteOverflow, aiSubstituteOverflow, aiSubstituteOverflow);
				// Toggle returns the state after any click, so comparing it with the current value
				// detects a click. Turning AI substitute on sets playerLimit to 0, and turning it
				// off sets -1 (shown as ∞).
				if (GUILayout.Toggle(
						teamData.addAIWhenEmpty, 
						GUIContent.none, 
						aiSubstituteStyle, 
						GUILayout.Height(ScaledSize(40f)), GUILayout.Width(ScaledSize(40f)))
					!= teamData.addAIWhenEmpty)
				{
					teamData.addAIWhenEmpty = !teamData.addAIWhenEmpty;
					if(teamData.addAIWhenEmpty)
					{
						teamData.playerLimit = 0;
					}
					else
					{
						teamData.playerLimit = -1;
					}
				}
				GUILayout.Label("AI substitute", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40f)));
				GUIStyle roleRequiredStyle = workingSkin.GetStyle("CircleSelector");
				int roleRequiredOverflow = -(int)ScaledSize(10f);
				roleRequiredStyle.overflow = new RectOffset(roleRequiredOverflow, roleRequiredOverflow, roleRequiredOverflow, roleRequiredOverflow);
				// Same click-detection pattern as the AI toggle; this one only flips roleRequired
				// and leaves limits alone.
				if (GUILayout.Toggle(
						teamData.roleRequired, 
						GUIContent.none,
						roleRequiredStyle,
						GUILayout.Height(ScaledSize(40f)), GUILayout.Width(ScaledSize(40f)))
					!= teamData.roleRequired)
				{
					teamData.roleRequired = !teamData.roleRequired;
				}
				GUILayout.Label("Role required", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40f)));
				GUILayout.Label("Roles " + teamData.roles.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				GUILayout.FlexibleSpace();
				if (GUILayout.Button("+",
					GetScaledTextStyle("button", kLargeFont),
					GUILayout.Height(ScaledSize(60)),GUILayout.Width(ScaledSize(60))))
				{
					// New roles are appended, and role references elsewhere hold the list
					// position, as the removal code below shows.
					teamData.roles.Add(new Role());
				}
			GUILayout.EndHorizontal();

			// An index loop is used because the position i is the role id that the removal code
			// compares against.
			for(int i = 0; i < teamData.roles.Count; i++)
			{
				Role role = teamData.roles[i];
				GUILayout.BeginVertical(workingSkin.box);

					GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));
						role.roleName = GUILayout.TextField(role.roleName, GetScaledTextStyle("textarea", kMediumFont));
						if (GUILayout.Button("X",GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60)),GUILayout.Width(ScaledSize(60))))
						{
							teamData.roles.Remove(role);
							// Role ids are only meaningful within one team, so only references
							// whose team equals this team's position are renumbered.
							int teamId = editedMap.teams.IndexOf(teamData);
							// References to the removed role become -1 and higher role ids drop by
							// one; e.g. removing role 0 of three moves roles 1 and 2 to 0 and 1.
							Entity[] entities = FindObjectsOfType<Entity>();
							foreach (Entity entity in entities)
							{
								if(entity.team == teamId)
								{
									if (entity.role == i)
									{
										entity.role = -1;
									}
									else if (entity.role > i)
									{
										entity.role--;
									}
								}
							}

							foreach (WaveSystem waveSystem in editedMap.wavesystems)
							{
								if(waveSystem.team == teamId)
								{
									if (waveSystem.role == i)
									{
										waveSystem.role = -1;
									}
									else if (waveSystem.role > i)
									{
										waveSystem.role--;
									}
								}
							}

							foreach (AIBehaviorHolder behaviorHolder in editedMap.definedAIBehaviors)
							{
								foreach (AIBehaviorRef aiBehaviorRef in behaviorHolder.behaviors)
								{
									if (aiBehaviorRef.team == teamId)
									{
										if(aiBehaviorRef.role == i)
										{
											aiBehaviorRef.role = -1;
										}
										else if (aiBehaviorRef.role > i)
										{
											aiBehaviorRef.role--;
										}
									}
								}
							}
						}
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(60f)));
						GUILayout.Label("Max players:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
						// Uses the same ∞/-1 convention and parsing rules as the team's own limit
						// above.
						string maxPlayerStringRole = "" + role.playerLimit;
						if(role.playerLimit == -1)
						{
							maxPlayerStringRole = "∞";
						}
						maxPlayerStringRole = GUILayout.TextField(
							maxPlayerStringRole, 
							GetScaledTextStyle("textarea", kMediumFont), 
							GUILayout.Width(ScaledSize(100f)),
							GUILayout.Height(ScaledSize(50f)));
						int parsedPlayerLimitRole;
						if(int.TryParse(maxPlayerStringRole, out parsedPlayerLimitRole))
						{
							role.playerLimit = parsedPlayerLimitRole;
						}
						else if(maxPlayerStringRole.Length == 0 || maxPlayerStringRole.Equals("∞"))
						{
							role.playerLimit = -1;
						}
						GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
				
				GUILayout.EndVertical();
			}

		GUILayout.EndVertical();
	}

	/// <summary>
	/// Every section below is chosen from editedMap.supportedGameStyle and campaignData, so
	/// switching style changes which panels appear on the next frame.
	/// </summary>
	private void DrawGameStylesEditor()
	{
		BeginEditorWindow();
		gameStyleSettingScrollPosition = GUILayout.BeginScrollView(gameStyleSettingScrollPosition);
		GUILayout.Label("Supported GameStyle:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
		GUILayout.BeginVertical(workingSkin.box);
			// Quickmatch is only offered when running inside the Unity editor.
			GameStyleID[] availableGameStyles = Utilities.GetEnumValues<GameStyleID>();
			for(int i = 0; i < availableGameStyles.Length; i++)
			{
				GameStyleID gameStyle = availableGameStyles[i]; 
				if (!Application.isEditor && gameStyle == GameStyleID.Quickmatch)
				{
					continue;
				}

				// Works as a radio group: only the style equal to supportedGameStyle is shown as
				// selected.
				bool supported = editedMap.supportedGameStyle == gameStyle;
				GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(40)));
					GUIStyle circleStyle = workingSkin.GetStyle("CircleSelector");
					int circleOverflow = -(int)ScaledSize(10f);
					circleStyle.overflow = new RectOffset(circleOverflow, circleOverflow, circleOverflow, circleOverflow);
					// The non-short-circuit | makes both the toggle and the name button draw every
					// frame; with || the button would be skipped whenever the toggle changed, and
					// IMGUI layout would then differ between its layout and repaint passes.
					// Clicking the already selected style also enters this block and resets its
					// settings.
					if (GUILayout.Toggle(
						supported,
						GUIContent.none,
						circleStyle, 
						GUILayout.Height(ScaledSize(40)),GUILayout.Width(ScaledSize(40)))
						!= supported | GUILayout.Button(
						gameStyle.ToString(),
						GetScaledTextStyle(supported ? "LabelSelectedLeft":"LabelDarkLeft",kMediumFont), 
						GUILayout.Height(ScaledSize(40))))
					{	
						// The warning only appears for a published map whose style is really
						// changing. The dialog answers later through the callback, while the style
						// switch below happens at once whatever the answer.
						if (editedMap.publishedFileID != 0 && editedMap.supportedGameStyle != gameStyle)
						{
							OpenMessageDialog(
								ME_GAMESTYLE_CHANGE,
								"Game-mode was changed on a published file! |nIf you want to upload your map for multiple game-modes, you need to save it as a separate file for each mode\nand upload as a separate workshop item.\nDo you want to remove the workshop ID(so you can save it as a new file and upload as a new workshop item) ? ",
								DialogType.YesNoMessage,
								(bool res) => 
								{
									if (res)
									{
										// On "yes" the workshop ids and author are cleared, and
										// the style is appended to the name, e.g. "Harbor"
										// switched to FreeForAll becomes "Harbor_FreeForAll".
										editedMap.publishedFileID = 0;
										if(editedMap.campaignData != null)
										{
											editedMap.campaignData.publishedFileID = 0;
										}
										editedMap.author = 0;
										editedMap.name = editedMap.name + "_" + gameStyle;
									}
								});
						}

						// Previous recommended settings are discarded for the mode's defaults.
						// selectedSettings is then the same object as
						// editedMap.recommendedSettings, so the settings panel edits the map
						// directly.
						editedMap.recommendedSettings = ServerConfig.GetDefaultSettingsForMode(gameStyle);
						editedMap.recommendedSettings.gameStyle = gameStyle;
						editedMap.recommendedSettings.freeForAllMode = gameStyle == GameStyleID.FreeForAll;
						editedMap.supportedGameStyle = gameStyle;
						editedMap.mapDataLocation = MapDataLocation.MyMaps;
						selectedSettings = editedMap.recommendedSettings;
						// playTestSettings is built through Utilities.LazyClone of
						// GetRecommendedSetting instead of sharing the selectedSettings object.
						playTestSettings = Utilities.LazyClone(editedMap.GetRecommendedSetting());
						// Item prefabs are reloaded with the flag set only for CampaignMission.
						AssetDB.LoadItemPrefabs(editedMap.supportedGameStyle == GameStyleID.CampaignMission);
					}

				GUILayout.EndHorizontal();
			}
		GUILayout.EndVertical();

		// The mission settings branch is skipped while selectedSettings is null.
		if (selectedSettings != null && editedMap.supportedGameStyle != GameStyleID.CampaignMission)
		{
			// Non-campaign styles get the full server settings editor; campaign missions only get
			// hour of day and weather below.
			GUILayout.Label("Recommended settings for " + editedMap.supportedGameStyle, GetScaledTextStyle("LabelDarkLeft",kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
				ShowServerSettingsEditor(selectedSettings);
			GUILayout.EndVertical();
		}
		else if (selectedSettings != null)
		{
			GUILayout.Label("Mission settings:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
			// unused soaks up the ref flag that these shared editors require; this window does not
			// read it.
			bool unused = false;
			// Hour range runs from -1 to 23, and the caption "Random" is passed along with the
			// range.
			selectedSettings.hourOfDay = 
				DrawIntRangeSettingsEditor(
					selectedSettings.hourOfDay,
					ref unused,
					"Hour of day:",
					-1, 23, 0.1f, 1, 10,
					true,
					false, false, true,
					"Random",
					300f);
			selectedSettings.weather =
				DrawEnumSettingEditor<WeatherEffects>(
					selectedSettings.weather,
					ref unused,
					"Weather:",
					Utilities.GetEnumValues<WeatherEffects>(),
					300f);
			GUILayout.EndVertical();
		}
		GUILayout.Space(20);

		// A campaign mission with no campaignData can either create an empty one or be attached to
		// an existing campaign.
		if(editedMap.supportedGameStyle == GameStyleID.CampaignMission && editedMap.campaignData == null)
		{
			GUILayout.Label("Campaign setup:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
				GUILayout.Label("Not asigned to any campaign yet!", GetScaledTextStyle("LabelBrightRedLeft", kMediumFont));
				if (GUILayout.Button("Create new"))
				{
					editedMap.campaignData = new CampaignData();
				}
				if (GUILayout.Button("Add to existing..."))
				{
					// The popup lists each campaign map's name, and the callback loads the
					// definition whose campaignData.campaignName equals the chosen string. It then
					// copies that campaign's author and publishedFileID onto the map.
					mapList = guiManager.mapCache.GetAvailableCampaigns();
					TogglePopup();
					popupCallBack = 
						(string s)=>
						{
							for (int i = 0; i < mapList.Length; i ++)
							{
								if (mapList[i].campaignData.campaignName.Equals(s))
								{
									CampaignData campaign = guiManager.mapCache.ReadCampaignDefinitionData(MapDataLocation.MyCampaigns, 0, mapList[i].campaignData.campaignName);
									editedMap.campaignData = campaign;
									editedMap.author = campaign.author;
									editedMap.publishedFileID = campaign.publishedFileID;
									editedMap.mapDataLocation = MapDataLocation.MyCampaigns; 
									break;
								}
							}
						};
					// Input.mousePosition counts y from the bottom of the screen, while IMGUI
					// counts from the top, hence the flip.
					popupMouseY = Screen.height - (int)Input.mousePosition.y;
					popupData.Clear();
					List<string> mapNameList = new List<string>();
					// All names go into a single group keyed by an empty string; mapNameList is
					// filled after being added, which still works because the list object is
					// shared.
					popupData.Add(string.Empty, mapNameList);
					for (int i = 0; i < mapList.Length; i ++)
					{
						mapNameList.Add(mapList[i].name);
					}
				}
			GUILayout.EndVertical();
		}
		else if(editedMap.supportedGameStyle == GameStyleID.CampaignMission && editedMap.campaignData != null)
		{
			GUILayout.Label("Campaign setup:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
				GUILayout.Label("Campaign Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				GUILayout.BeginHorizontal();
					// The field is greyed out unless editing. Even then, its returned text is
					// written to tempCampaignName, which Edit overwrites with the real name before
					// editing starts.
					GUI.enabled = editingCampaignName;
					tempCampaignName = GUILayout.TextArea(editingCampaignName ? tempCampaignName: (editedMap.campaignData.campaignName??string.Empty), 128, GetScaledTextStyle("textarea", kMediumFont));
					GUI.enabled = true;
					if (GUILayout.Button(editingCampaignName ? "Save": "Edit"))
					{
						if (editingCampaignName)
						{
							editingCampaignName = false;
							// Renaming folders on disk is skipped for unsaved new files and for
							// names that are empty after stripping invalid filename characters.
							// The in-memory name below is updated whenever the stripped name
							// is non-empty, unless the disk rename was refused.
							if (editedMap.campaignData.campaignName != tempCampaignName && !unsavedNewFile && Utilities.StripIvalidFilenameCharacters(tempCampaignName).Trim().Length > 0)
							{
								// Folder and file names use the names with invalid filename
								// characters stripped, while campaignName keeps the typed text.
								string oldName = Utilities.StripIvalidFilenameCharacters(editedMap.campaignData.campaignName);
								string newName = Utilities.StripIvalidFilenameCharacters(tempCampaignName);
								// If the target folder already exists, the rename is refused and
								// tempCampaignName is reset, so the assignment below writes back
								// the unchanged name.
								if (!Directory.Exists(MapCache.MAPDATAFOLDER + newName))
								{
									if (Directory.Exists(MapCache.MAPDATAFOLDER + oldName))
									{
										// The folder is moved first, then the .campaign file is
										// renamed inside the new folder; e.g. "Old" to "New" turns
										// Old/ into New/, then New/Old.campaign into
										// New/New.campaign.
										Directory.Move(MapCache.MAPDATAFOLDER + oldName, 
										               MapCache.MAPDATAFOLDER + newName);
									}
									
									if(File.Exists(MapCache.MAPDATAFOLDER + newName + Path.DirectorySeparatorChar + oldName + ".campaign"))
									{
										File.Move(MapCache.MAPDATAFOLDER + newName + Path.DirectorySeparatorChar + oldName + ".campaign",
										          		MapCache.MAPDATAFOLDER + newName + Path.DirectorySeparatorChar + newName + ".campaign");
									}
									SavePressed();
								}
								else
								{
									OpenMessageDialog(
										POPUP,
										"Cannot rename, campaign already exists:\n" + newName,
										DialogType.OkMessage);
									tempCampaignName = editedMap.campaignData.campaignName;
								}
							}
							if (Utilities.StripIvalidFilenameCharacters(tempCampaignName).Trim().Length > 0)
							{
								editedMap.campaignData.campaignName = tempCampaignName;
							}
						}
						else
						{
							editingCampaignName = true;
							tempCampaignName = editedMap.campaignData.campaignName ?? string.Empty;
						}
					}
				GUILayout.EndHorizontal();
				GUILayout.Label("Campaign Description:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				// The description is capped at 500 characters, and then runs of non-ASCII
				// characters are removed, e.g. "Café" becomes "Caf".
				editedMap.campaignData.description = GUILayout.TextArea(editedMap.campaignData.description ?? string.Empty, 500, GetScaledTextStyle("textarea", kMediumFont), GUILayout.MaxHeight(ScaledSize(120)));
				editedMap.campaignData.description = Regex.Replace(editedMap.campaignData.description, @"[^\u0000-\u007F]+", string.Empty);
				
				bool unused = false;
				// Squad size is limited to 0–6 and stored as a short.
				editedMap.campaignData.squadSize = (short)
				DrawIntRangeSettingsEditor(editedMap.campaignData.squadSize,
					ref unused,
					"Campaign Squad size:",
					0, 6, 0.1f, 1, 10,
					false,
					false, false, false,
					string.Empty,
					300f);
			GUILayout.EndVertical();
			GUILayout.Space(20);
			// The assets panel only appears once the .campaign file exists, looked up under the
			// unstripped campaignName.
			if (File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + editedMap.campaignData.campaignName + ".campaign"))
			{
				GUILayout.Label("Campaign assets:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				GUILayout.BeginVertical(workingSkin.box);
					
					bool hasPreview = File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + "Preview.jpg");
					GUILayout.Label(hasPreview ? "Preview.jpg - check" : "Preview.jpg - missing!", 
					                GetScaledTextStyle(hasPreview ? "LabelDarkLeft": "LabelBrightRedLeft", kMediumFont));
					
					bool hasWorldMap = File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + "WorldMap.jpg");
					GUILayout.Label(hasWorldMap ? "WorldMap.jpg - check" : "WorldMap.jpg - missing!", 
					                GetScaledTextStyle(hasWorldMap ? "LabelDarkLeft": "LabelBrightRedLeft", kMediumFont));
					
					if (GUILayout.Button("Open campaign folder"))
					{
						Application.OpenURL("file://" + MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName);
					}
				GUILayout.EndVertical();
			}
			GUILayout.Space(20);
			if (GUILayout.Button("Edit Player character"))
			{
				// A player character is created with new-character defaults the first time. The
				// temp inventory is then reset and loaded before Init, and faces are listed for
				// the character's race and gender.
				if (editedMap.campaignData.playerCharacter == null)
				{
					editedMap.campaignData.playerCharacter = new CharacterData();
					editedMap.campaignData.playerCharacter.SetNewCharDefaults();
					editedMap.campaignData.playerCharacter.customCharacter = true;
				}
				editedcharData = editedMap.campaignData.playerCharacter;
				tempInventory.Reset();
				editedcharData.LoadInventory(tempInventory, false);
				editedcharData.Init(null, tempInventory);
				FaceCache faceCache = GetComponent<FaceCache>();
				availableFaces = faceCache.GetAvailableFaces(editedcharData.race, editedcharData.gender);
				charEditorScrollPosition = Vector2.zero;
				SetEditorContent(EditorContent.campaignCharacterEditor);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit campaign locations"))
			{
				// A 4x4 texture is enough for an existing image because LoadImage resizes it to
				// the JPG's size. Otherwise a blank 1500x1500 texture is made from 2,250,000
				// default colors, which are transparent black.
				worldMap = null;
				if (File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + "WorldMap.jpg"))
				{
					worldMap = new Texture2D(4,4,TextureFormat.ARGB32,false,GUIManager.isEditingMap);
					worldMap.LoadImage(File.ReadAllBytes(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + "WorldMap.jpg"));
				}
				else
				{
					worldMap = new Texture2D(1500,1500,TextureFormat.ARGB32,false,GUIManager.isEditingMap);
					worldMap.SetPixels(new Color[(int)Math.Pow(1500,2)]);
					worldMap.Apply();
				}
				SetEditorContent(EditorContent.campaignLocationsEditor);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit mission dialogues"))
			{
				SetEditorContent(EditorContent.campaignDialogueEditor);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit mission radio transmissions"))
			{
				SetEditorContent(EditorContent.campaignTransmissionEditor);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit campaign barracks roster"))
			{
				SetEditorContent(EditorContent.campaignBarracksRoster);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit global objectives"))
			{
				SetEditorContent(EditorContent.campaignObjectives);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Export translatable texts"))
			{
				// Export runs as a coroutine, so it can span several frames after this click.
				StartCoroutine(ExportCampaignTexts());
			}
		}
		else if (editedMap.supportedGameStyle == GameStyleID.SoloMission)
		{
			// Solo missions only get dialogue and radio editors; they have no campaign data to
			// edit.
			if (GUILayout.Button("Edit mission dialogues"))
			{
				SetEditorContent(EditorContent.campaignDialogueEditor);
			}
			GUILayout.Space(10);
			if (GUILayout.Button("Edit mission radio transmissions"))
			{
				SetEditorContent(EditorContent.campaignTransmissionEditor);
			}
		}


		// Both mission styles share the briefing section.
		if (editedMap.supportedGameStyle == GameStyleID.CampaignMission || editedMap.supportedGameStyle == GameStyleID.SoloMission)
		{
			GUILayout.Label("Briefing data:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
			GUILayout.BeginVertical(workingSkin.box);
				GUILayout.Label("Briefer Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				editedMap.brieferPersonName = GUILayout.TextArea(editedMap.brieferPersonName, 128, GetScaledTextStyle("textarea", kMediumFont));
				GUILayout.Label("Briefer Face:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				GUILayout.BeginVertical(GUILayout.Width(ScaledSize(FaceCache.CHARFACEWIDTH)));
					// selFace stays -1 when brieferPersonFace matches no face name, and the
					// missingFace image is shown then.
					int selFace = -1;
					for (int i = 0; i < allFaces.Length; i ++)
					{	
						if (allFaces[i].name == editedMap.brieferPersonFace)
						{
							selFace = i;
							break;
						}
					}
					
					GUILayout.Label(new GUIContent(selFace == -1? guiManager.GetFaceCache().missingFace: allFaces[selFace]),GetScaledMargin("TileImage"),GUILayout.Width(ScaledSize(FaceCache.CHARFACEWIDTH)),GUILayout.Height(ScaledSize(FaceCache.CHARFACEHEIGHT)));
					GUILayout.BeginHorizontal();
						if (GUILayout.Button(" < ", GetScaledTextStyle("button", kSmallFont)))
						{
							// Stepping wraps around: from -1, "<" goes to the last face and ">" to
							// the first; with 5 faces, ">" from 4 gives 5, which wraps to 0.
							selFace --;
							if (selFace < 0)
							{
								selFace = allFaces.Length - 1;
							}
							editedMap.brieferPersonFace = allFaces[selFace].name;
						}
						GUILayout.FlexibleSpace();
						if (GUILayout.Button(" > ", GetScaledTextStyle("button", kSmallFont)))
						{									
							selFace ++;										
							if (selFace >= allFaces.Length)
							{
								selFace = 0;									
							}
							editedMap.brieferPersonFace = allFaces[selFace].name;
						}
					GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				GUILayout.Label("Briefing text:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
				// Briefing text is capped at 1500 characters, and null is shown as empty.
				editedMap.briefingText = GUILayout.TextArea(editedMap.briefingText ?? string.Empty, 1500, GetScaledTextStyle("textarea", kMediumFont), GUILayout.MaxHeight(ScaledSize(500)));
			GUILayout.EndVertical();
		}
		GUILayout.FlexibleSpace();
		// The scroll view closes before the editor window so that the End calls mirror the Begin
		// calls at the top.
		GUILayout.EndScrollView();
		EndEditorWindow();
	}
}
