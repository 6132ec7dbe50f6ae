/*
 * Holds everything stored for one map: workshop and rating metadata, tile dimensions, teams,
 * recommended server settings, and lists of characters, items, AI behaviours, wave systems,
 * objectives, dialogues and radio transmissions, plus optional campaign data. The methods fall
 * into three groups. Some fill defaults for a fresh map, some derive settings from
 * supportedGameStyle, and the rest are linear lookups that return the first list entry whose ID or
 * name matches, or null. CampaignData and CampaignLocation are the serializable campaign structure
 * reached through campaignData. Their locations are found by missionName.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class MapData
{
	//Resource management info:
	public uint crc32;

	//Where the mapdata was loaded from
	public MapDataLocation mapDataLocation;

	//Steam workshop file id
	public ulong publishedFileID = 0;
	public ulong author = 0;

	//Workshop published file visibility
	public Steamworks.ERemoteStoragePublishedFileVisibility workshopVisiblity;

	//When this map is the winner of the contest
	public bool contestWinner = false;

	//Rating of the map (stars), 5 best 0 worst
	public float rating = 0f;

	//How difficult is the map for new players
	public MapDifficulty difficulty;

	/// <summary>
	/// A null value makes GetFormattedMapTips return an empty string. Lines are split on '\n' only,
	/// and blank lines are skipped when formatting.
	/// </summary>
	public string mapTips = null; //Tips shown on load screen - one line per tip

	public bool workInProgress = true;
	public string name = string.Empty;			//The displayed name for this map
	public string description = string.Empty;	//The displayed description for this map
	public int SizeX = 50;						//The X tile length of the map
	public int SizeZ = 50;						//The Z tile length of the map
	public int SizeY = 24;						//The Y tile height of the map
	public int recommendedPlayersMin = 2;		//The minimum number of players recommended (for a good play experience)
	public int recommendedPlayersMax = 12;		//The maximum number of players recommended (for a good play experience)
	/// <summary>
	/// SetDefaultMapConfigs replaces this with two teams. Each team's teamRelations array is
	/// indexed by the other team's teamIndex.
	/// </summary>
	public List<TeamData> teams = new List<TeamData>();	//The amount and skins used by each team
	public GameStyleID supportedGameStyle; //The game style that best suits this map
	/// <summary>
	/// SetDefaultMapConfigs replaces this instance wholesale with the LastTeamStanding defaults.
	/// GetRecommendedSetting edits this same instance in place.
	/// </summary>
	public ServerConfig recommendedSettings = new ServerConfig(); //These settings are recommended for this map
	public List<CharacterData> characterDefinitions = new List<CharacterData>(); //The characters defined in this map

	public List<ItemData> itemDefinitions = new List<ItemData>(); //The items definitions and their parameters

	/// <summary>
	/// GetAIBehaviorByName returns the first holder with a matching name, so a duplicate name hides
	/// any later holder.
	/// </summary>
	public List<AIBehaviorHolder> definedAIBehaviors = new List<AIBehaviorHolder>(); //List of available AI definitions

	public List<WaveSystem> wavesystems = new List<WaveSystem>(); //The wave systems used in co-op
	public List<Objective> objectives = new List<Objective>(); //The objectives of this map

	/// <summary>
	/// GetDialogueForEntityTag searches this list by entityTagName, and GetDialogueByID searches it
	/// by dialogueID. Both return the first match.
	/// </summary>
	public List<Dialogue> dialogues = new List<Dialogue>();
	public List<RadioTransmission> transmissions = new List<RadioTransmission>();

	public string brieferPersonName = string.Empty;
	public string brieferPersonFace = string.Empty;
	public string briefingText = string.Empty;

	/// <summary>
	/// Hidden from the Unity inspector but still serialized with the rest of the map.
	/// </summary>
	[HideInInspector]
	public string serializedPreviewImage;

	public Texture2D image;

	/// <summary>
	/// Marked NonSerialized, so these two are not written with the map and stay null after
	/// deserialization until something assigns them.
	/// </summary>
	[System.NonSerialized] public MapObjects tilesAndEntities;
	[System.NonSerialized] public TerrainDataHolder terrainData;

	/// <summary>
	/// May be null. GetRecommendedSetting and GetCampaignLocationByName both check for that before
	/// reading it.
	/// </summary>
	public CampaignData campaignData;

	/// <summary>
	/// This overwrites botCount, botDifficulty and gameStyle on the stored recommendedSettings
	/// object and then returns that same object, so the map's own config is changed too. Bot count
	/// is chosen from supportedGameStyle, which then replaces the stored gameStyle.
	/// </summary>
	public ServerConfig GetRecommendedSetting()
	{
		// The three mission-style modes get no bots, and every other style gets 8. For example,
		// TeamDeathMatch gives botCount 8, while SoloMission gives 0.
		if (supportedGameStyle == GameStyleID.Cooperative ||
			supportedGameStyle == GameStyleID.SoloMission ||
			supportedGameStyle == GameStyleID.CampaignMission)
		{
			recommendedSettings.botCount = 0;
		} else
		{
			recommendedSettings.botCount = 8;
		}
		recommendedSettings.botDifficulty = ServerConfig.BotDifficultyModifier.easy;

		recommendedSettings.gameStyle = supportedGameStyle;

		// squadSize is only overwritten for a campaign mission with campaign data. Otherwise the
		// stored squadSize is left as it was.
		if (recommendedSettings.gameStyle == GameStyleID.CampaignMission && campaignData != null)
			recommendedSettings.squadSize = campaignData.squadSize;

		return recommendedSettings;
	}

	/// <summary>
	/// Walks characterDefinitions in order, comparing each guid to reference with Equals. It
	/// returns the first hit, or null if nothing matches or the list is empty.
	/// </summary>
	public CharacterData GetCharacterDefinition(string reference)
	{
		foreach (CharacterData def in characterDefinitions)
		{
			if (def.guid.Equals(reference))
				return def;
		}
		return null;
	}

	/// <summary>
	/// Resets identity, teams, recommended settings and the definition lists for a new map. It
	/// leaves the size fields, dialogues, transmissions, briefing text and campaignData untouched.
	/// objectives ends up empty; SetDefaultObjectives is what fills it.
	/// </summary>
	public void SetDefaultMapConfigs()
	{
		name = "New Map";
		description = "Description";
		workInProgress = true;
		teams = new List<TeamData>(2);
		teams.Add(new TeamData());
		teams.Add(new TeamData());

		teams[0].teamName = "Attackers";
		teams[1].teamName = "Defenders";
		teams[0].teamIndex = 0;
		teams[1].teamIndex = 1;
		// Each array has one slot per team. A team's own slot stays 0, and the slot for the other
		// team is set to -8, so the two teams are mutually hostile by the same amount.
		teams[0].teamRelations = new int[2];
		teams[1].teamRelations = new int[2];
		teams[0].teamRelations[1] = -8;
		teams[1].teamRelations[0] = -8;

		image = null;

		supportedGameStyle = GameStyleID.LastTeamStanding;

		// Uses the same style that supportedGameStyle was just set to, so the recommended settings
		// match the map's style.
		ServerConfig defaultSettings = ServerConfig.GetDefaultSettingsForMode(GameStyleID.LastTeamStanding);
		recommendedSettings = defaultSettings;

		characterDefinitions = new List<CharacterData>();
		itemDefinitions = new List<ItemData>();
		definedAIBehaviors = GetDefaultAIBehaviorDefinitions();
		wavesystems = new List<WaveSystem>();
		objectives = new List<Objective>();
	}

	/// <summary>
	/// Builds new holders and lists on every call, so callers can edit the result without affecting
	/// other maps. Behaviours stay in the order they are added here.
	/// </summary>
	public static List<AIBehaviorHolder> GetDefaultAIBehaviorDefinitions()
	{
		List<AIBehaviorHolder> templist = new List<AIBehaviorHolder>();

		AIBehaviorHolder defenderAI = new AIBehaviorHolder();
		defenderAI.name = "Defender_AI";
		List<AIBehaviorRef> defenderAIList = new List<AIBehaviorRef>();
		defenderAI.behaviors = defenderAIList;
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.CallForHelp_OnLowHealth));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.RetreatWhenOutnumbered));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.LowHealth_HideAndHeal));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.EngageEnemy));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.SeekAndHealTeammates));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.RespondToCallForHelp));
		defenderAIList.Add(new AIBehaviorRef(AIBehaviorID.HideWhenSeen));
		templist.Add(defenderAI);

		AIBehaviorHolder attackerAI = new AIBehaviorHolder();
		attackerAI.name = "Attacker_AI";
		List<AIBehaviorRef> attackerAIList = new List<AIBehaviorRef>();
		attackerAI.behaviors = attackerAIList;
		attackerAIList.Add(new AIBehaviorRef(AIBehaviorID.LowHealth_HideAndHeal));
		attackerAIList.Add(new AIBehaviorRef(AIBehaviorID.EngageEnemy));
		attackerAIList.Add(new AIBehaviorRef(AIBehaviorID.Follow));
		attackerAIList.Add(new AIBehaviorRef(AIBehaviorID.SeekAndHealTeammates));
		templist.Add(attackerAI);

		return templist;
	}

	/// <summary>
	/// Reads the live GameManager's serverConfig rather than this map's settings, so a GameManager
	/// instance must exist. For example, free-for-all with instantDeath on and a style other than
	/// Territory or CaptureTheGas yields 10 entries, starting with LowHealth_HideAndHeal.
	/// </summary>
	public static List<AIBehaviorRef> GetBotAIBehavior()
	{
		List<AIBehaviorRef> botBehavior = new List<AIBehaviorRef>();
		
		if (!GameManager.GetInstance().serverConfig.freeForAllMode)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.CallForHelp_OnLowHealth));

		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.LowHealth_HideAndHeal));

		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.RetreatWhenOutnumbered));

		// The Territory and CaptureTheGas checks are independent, so each style adds only its own
		// capture behaviour at this point.
		if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.Territory)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.CaptureTerritory));

		if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CaptureTheGas)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.CaptureFlag));

		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.EngageEnemy));
		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.Sneak));

		if (!GameManager.GetInstance().serverConfig.instantDeath)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.ReviveTeammates));

		if (!GameManager.GetInstance().serverConfig.freeForAllMode)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.RespondToCallForHelp));

		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.SeekAndHealTeammates));

		if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.Territory)
			botBehavior.Add(new AIBehaviorRef(AIBehaviorID.PlantTraps));

		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.DisarmMines));
		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.DefendZone));
		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.Follow));
		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.PlantTraps));
		botBehavior.Add(new AIBehaviorRef(AIBehaviorID.HideWhenSeen));

		return botBehavior;
	}

	/// <summary>
	/// Returns the holder's own behaviors list, not a copy, so edits to it change the map's
	/// definition. Returns null when no holder has the name.
	/// </summary>
	public List<AIBehaviorRef> GetAIBehaviorByName(string name)
	{
		for (int i = 0; i < definedAIBehaviors.Count; i++)
		{
			if (definedAIBehaviors[i].name.Equals(name))
			{
				return definedAIBehaviors[i].behaviors;
			}
		}
		return null;
	}

	/// <summary>
	/// Indexes in the returned array match definedAIBehaviors, so an index picked from these names
	/// can be used directly on that list.
	/// </summary>
	public string[] GetAIBehaviorNames()
	{
		string[] names = new string[definedAIBehaviors.Count];
		for (int i = 0; i < definedAIBehaviors.Count; i++)
		{
			names[i] = definedAIBehaviors[i].name;
		}
		return names;
	}

	/// <summary>
	/// Clears objectives and rebuilds them from supportedGameStyle alone, so set the style first.
	/// FreeForAll, TeamDeathMatch and LastTeamStanding get one objective each, CaptureTheGas gets
	/// 12, and Territory gets 10. Any other style leaves the list empty.
	/// </summary>
	public void SetDefaultObjectives()
	{
		objectives.Clear();

		//Set the default objectives based on game style
		if (supportedGameStyle == GameStyleID.FreeForAll)
		{
			Objective objective1 = new Objective();
			objective1.objectiveID = "DefaultObjectives.FFA";
			objectives.Add(objective1);
		}
		if (supportedGameStyle == GameStyleID.TeamDeathMatch)
		{
			Objective objective1 = new Objective();
			objective1.objectiveID = "DefaultObjectives.TDM";
			objectives.Add(objective1);
		}
		if (supportedGameStyle == GameStyleID.LastTeamStanding)
		{
			Objective objective1 = new Objective();
			objective1.objectiveID = "DefaultObjectives.LTS";
			objectives.Add(objective1);
		}
		if (supportedGameStyle == GameStyleID.CaptureTheGas)
		{
			// Objectives come in team 0 / team 1 pairs. Only the first four, defend own flag and
			// take enemy flag, start enabled and move the camera. Every later pair starts
			// Disabled. A team's take, deliver and their-flag-dropped objectives target the other
			// team's flag tag.
			Objective objective1 = new Objective();
			objective1.team = 0;
			objective1.objectiveID = "DefaultObjectives.CTF_Team0_DefendOwnedFlag";
			objective1.targetEntityTagName = "CTF_Flag_Team0";
			objective1.showObjectiveMarker = true;
			objective1.moveCameraAtStart = true;
			objective1.camTransitDuration = 1.5f;
			objectives.Add(objective1);

			Objective objective2 = new Objective();
			objective2.team = 1;
			objective2.objectiveID = "DefaultObjectives.CTF_Team1_DefendOwnedFlag";
			objective2.targetEntityTagName = "CTF_Flag_Team1";
			objective2.showObjectiveMarker = true;
			objective2.moveCameraAtStart = true;
			objective2.camTransitDuration = 1.5f;
			objectives.Add(objective2);

			Objective objective3 = new Objective();
			objective3.team = 0;
			objective3.objectiveID = "DefaultObjectives.CTF_Team0_TakeEnemyFlag";
			objective3.targetEntityTagName = "CTF_Flag_Team1";
			objective3.showObjectiveMarker = true;
			objective3.moveCameraAtStart = true;
			objective3.camTransitDuration = 1.5f;
			objectives.Add(objective3);

			Objective objective4 = new Objective();
			objective4.team = 1;
			objective4.objectiveID = "DefaultObjectives.CTF_Team1_TakeEnemyFlag";
			objective4.targetEntityTagName = "CTF_Flag_Team0";
			objective4.showObjectiveMarker = true;
			objective4.moveCameraAtStart = true;
			objective4.camTransitDuration = 1.5f;
			objectives.Add(objective4);

			Objective objective5 = new Objective();
			objective5.team = 0;
			objective5.objectiveID = "DefaultObjectives.CTF_Team0_DeliverEnemyFlag";
			objective5.targetEntityTagName = "CTF_Flag_Team1";
			objective5.showObjectiveMarker = true;
			objective5.state = ObjectiveState.Disabled;
			objectives.Add(objective5);

			Objective objective6 = new Objective();
			objective6.team = 1;
			objective6.objectiveID = "DefaultObjectives.CTF_Team1_DeliverEnemyFlag";
			objective6.targetEntityTagName = "CTF_Flag_Team0";
			objective6.showObjectiveMarker = true;
			objective6.state = ObjectiveState.Disabled;
			objectives.Add(objective6);

			Objective objective7 = new Objective();
			objective7.team = 0;
			objective7.objectiveID = "DefaultObjectives.CTF_Team0_TheirFlagDropped";
			objective7.state = ObjectiveState.Disabled;
			objective7.targetEntityTagName = "CTF_Flag_Team1";
			objective7.showObjectiveMarker = true;
			objectives.Add(objective7);

			Objective objective8 = new Objective();
			objective8.team = 1;
			objective8.objectiveID = "DefaultObjectives.CTF_Team1_TheirFlagDropped";
			objective8.state = ObjectiveState.Disabled;
			objective8.targetEntityTagName = "CTF_Flag_Team0";
			objective8.showObjectiveMarker = true;
			objectives.Add(objective8);

			Objective objective9 = new Objective();
			objective9.team = 0;
			objective9.objectiveID = "DefaultObjectives.CTF_Team0_OwnFlagDropped";
			objective9.state = ObjectiveState.Disabled;
			objective9.targetEntityTagName = "CTF_Flag_Team0";
			objective9.showObjectiveMarker = true;
			objectives.Add(objective9);

			Objective objective10 = new Objective();
			objective10.team = 1;
			objective10.objectiveID = "DefaultObjectives.CTF_Team1_OwnFlagDropped";
			objective10.state = ObjectiveState.Disabled;
			objective10.targetEntityTagName = "CTF_Flag_Team1";
			objective10.showObjectiveMarker = true;
			objectives.Add(objective10);

			// The flag-stolen pair has no target tag and no marker. It is shown in the middle of
			// the screen instead.
			Objective objective11 = new Objective();
			objective11.team = 0;
			objective11.objectiveID = "DefaultObjectives.CTF_Team0_OwnFlagStolen";
			objective11.state = ObjectiveState.Disabled;
			objective11.alwaysShowInMiddle = true;
			objectives.Add(objective11);

			Objective objective12 = new Objective();
			objective12.team = 1;
			objective12.objectiveID = "DefaultObjectives.CTF_Team1_OwnFlagStolen";
			objective12.state = ObjectiveState.Disabled;
			objective12.alwaysShowInMiddle = true;
			objectives.Add(objective12);
		}
		if (supportedGameStyle == GameStyleID.Territory)
		{
			// Team 0 attacks and team 1 defends switches tagged KillSwitch_1 to KillSwitch_5. Only
			// switch 1 starts enabled and moves the camera; switches 2 to 5 start Disabled.
			Objective objective1 = new Objective();
			objective1.team = 0;
			objective1.objectiveID = "DefaultObjectives.Territory_Switch_1_Team0_Attack";
			objective1.targetEntityTagName = "KillSwitch_1";
			objective1.showObjectiveMarker = true;
			objective1.moveCameraAtStart = true;
			objective1.camTransitDuration = 1.5f;
			objectives.Add(objective1);

			Objective objective2 = new Objective();
			objective2.team = 1;
			objective2.objectiveID = "DefaultObjectives.Territory_Switch_1_Team1_Defend";
			objective2.targetEntityTagName = "KillSwitch_1";
			objective2.showObjectiveMarker = true;
			objective2.moveCameraAtStart = true;
			objective2.camTransitDuration = 1.5f;
			objectives.Add(objective2);

			Objective objective3 = new Objective();
			objective3.team = 0;
			objective3.objectiveID = "DefaultObjectives.Territory_Switch_2_Team0_Attack";
			objective3.targetEntityTagName = "KillSwitch_2";
			objective3.showObjectiveMarker = true;
			objective3.state = ObjectiveState.Disabled;
			objectives.Add(objective3);

			Objective objective4 = new Objective();
			objective4.team = 1;
			objective4.objectiveID = "DefaultObjectives.Territory_Switch_2_Team1_Defend";
			objective4.targetEntityTagName = "KillSwitch_2";
			objective4.showObjectiveMarker = true;
			objective4.state = ObjectiveState.Disabled;
			objectives.Add(objective4);

			Objective objective5 = new Objective();
			objective5.team = 0;
			objective5.objectiveID = "DefaultObjectives.Territory_Switch_3_Team0_Attack";
			objective5.targetEntityTagName = "KillSwitch_3";
			objective5.showObjectiveMarker = true;
			objective5.state = ObjectiveState.Disabled;
			objectives.Add(objective5);

			Objective objective6 = new Objective();
			objective6.team = 1;
			objective6.objectiveID = "DefaultObjectives.Territory_Switch_3_Team1_Defend";
			objective6.targetEntityTagName = "KillSwitch_3";
			objective6.showObjectiveMarker = true;
			objective6.state = ObjectiveState.Disabled;
			objectives.Add(objective6);

			Objective objective7 = new Objective();
			objective7.team = 0;
			objective7.objectiveID = "DefaultObjectives.Territory_Switch_4_Team0_Attack";
			objective7.targetEntityTagName = "KillSwitch_4";
			objective7.showObjectiveMarker = true;
			objective7.state = ObjectiveState.Disabled;
			objectives.Add(objective7);

			Objective objective8 = new Objective();
			objective8.team = 1;
			objective8.objectiveID = "DefaultObjectives.Territory_Switch_4_Team1_Defend";
			objective8.targetEntityTagName = "KillSwitch_4";
			objective8.showObjectiveMarker = true;
			objective8.state = ObjectiveState.Disabled;
			objectives.Add(objective8);

			Objective objective9 = new Objective();
			objective9.team = 0;
			objective9.objectiveID = "DefaultObjectives.Territory_Switch_5_Team0_Attack";
			objective9.targetEntityTagName = "KillSwitch_5";
			objective9.showObjectiveMarker = true;
			objective9.state = ObjectiveState.Disabled;
			objectives.Add(objective9);

			Objective objective10 = new Objective();
			objective10.team = 1;
			objective10.objectiveID = "DefaultObjectives.Territory_Switch_5_Team1_Defend";
			objective10.targetEntityTagName = "KillSwitch_5";
			objective10.showObjectiveMarker = true;
			objective10.state = ObjectiveState.Disabled;
			objectives.Add(objective10);
		}
	}

	/// <summary>
	/// Numbers each tip by its raw line index, so blank lines use up numbers. For example,
	/// "Hide\n\nRun" with colorize false gives "\n1. Hide\n3. Run". Trim also strips a trailing
	/// '\r', and the result always begins with a newline when any tip is present.
	/// </summary>
	public string GetFormattedMapTips(bool colorize = true)
	{
		if (mapTips == null)
			return string.Empty;

		string[] mapTagsLines = mapTips.Split(new char[1]{'\n'});

		if (mapTagsLines.Length == 0)
			return string.Empty;
		
		string tempString = string.Empty;
		for (int i = 0; i < mapTagsLines.Length; i++)
		{
			if (mapTagsLines[i].Trim().Length > 0)
			{
				if (colorize)
				{
					// When colorize is true, the number and the tip text are each wrapped in their
					// own rich-text color tag.
					tempString += "\n <color=#EE8E00FF>" + (i + 1) + ". </color>";
				} else
				{
					tempString += "\n" + (i + 1) + ". ";
				}

				if (colorize)
					tempString += "<color=#3FA3F7FF>";

				tempString += mapTagsLines[i].Trim();

				if (colorize)
					tempString += "</color>";
			}
		}

		return tempString;
	}

	/// <summary>
	/// Returns the first dialogue whose entityTagName equals tagName, or null.
	/// </summary>
	public Dialogue GetDialogueForEntityTag (string tagName)
	{
		for (int i = 0; i < dialogues.Count; i++)
		{
			if (dialogues[i].entityTagName.Equals(tagName))
				return dialogues[i];
		}

		return null;
	}

	public Dialogue GetDialogueByID(string diaogueID)
	{
		for (int i = 0; i < dialogues.Count; i++)
		{
			if (dialogues[i].dialogueID.Equals(diaogueID))
				return dialogues[i];
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first transmission with a matching transmissionID, or null if none matches or
	/// the list is empty.
	/// </summary>
	public RadioTransmission GetRadioTransmissionByID(string transmissionID)
	{
		for (int i = 0; i < transmissions.Count; i++)
		{
			if (transmissions[i].transmissionID.Equals(transmissionID))
				return transmissions[i];
		}
		
		return null;
	}

	/// <summary>
	/// Returns null when there is no campaign data or no location has this missionName. Otherwise
	/// it returns the first matching location.
	/// </summary>
	public CampaignLocation GetCampaignLocationByName(string missionName)
	{
		if (campaignData != null)
		{
			for (int i = 0; i < campaignData.locations.Count; i++)
			{
				if (campaignData.locations[i].missionName.Equals(missionName))
					return campaignData.locations[i];
			}
		}
		return null;
	}
}

/// <summary>
/// Campaign-wide data attached to a map. GetRecommendedSetting copies squadSize into the
/// recommended settings of campaign missions, and GetCampaignLocationByName searches locations.
/// </summary>
[System.Serializable]
public class CampaignData
{
	//Steam workshop file id
	public ulong publishedFileID;
	public ulong author;

	public string campaignName = "New campaign";
	public string description = null;
	public CharacterData playerCharacter = new CharacterData();
	public List<CampaignLocation> locations = new List<CampaignLocation>();
	public List<Objective> globalObjectives = new List<Objective>();
	public int squadSize = 1;
	public List<CharacterData> barracksRoster = new List<CharacterData>();
}

[System.Serializable]
public class CampaignLocation
{
	public string locationName = string.Empty;
	public MapLocationSize locationSize;
	public bool canBeRevisited;
	public string missionName = string.Empty;
	public Vector2 worldMapPosition = Vector2.zero;

	/// <summary>
	/// Each ID is paired with an objective state, and both states default to Completed. The IDs
	/// default to empty strings.
	/// </summary>
	public string inclusionObjectiveID = string.Empty;
	public ObjectiveState inclusionObjectiveState = ObjectiveState.Completed;

	public string exclusionObjectiveID = string.Empty;
	public ObjectiveState exclusionObjectiveState = ObjectiveState.Completed;
}
