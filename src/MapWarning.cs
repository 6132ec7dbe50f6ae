/*
 * Builds editor map warnings. Each warning takes its message template from a static array indexed
 * by its type, can fill brace tokens by text replacement, and may point at a GameObject. A fixed
 * set of twelve types counts as critical, both for the red text style and for HasCriticalErrors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct MapWarning
{
	public MapWarning(MapWarningType type, GameObject gameobject = null)
	{
		this.type = type;
		this.gameobject = gameobject;
		// The message is looked up by the enum's integer value, so the enum order must match
		// errorMessages. The array has 30 entries, and any larger value throws
		// IndexOutOfRangeException.
		this.message = MapWarning.errorMessages[(int)type];
	}

	/// <summary>
	/// Replaces every occurrence of key and returns a copy of the struct; on a variable it also
	/// updates that variable, so chain the call or keep the result. For example, ("{TEAM}", "Red")
	/// turns "Team {TEAM} has no spawnPoints!" into "Team Red has no spawnPoints!". A key absent
	/// from the message leaves it unchanged.
	/// </summary>
	public MapWarning SetTextVariable(string key, string value)
	{
		this.message = this.message.Replace(key, value);
		return this;
	}

	public string GetText()
	{
		return this.message;
	}

	public string GetTextStyleName()
	{
		// These twelve types match the critical list in HasCriticalErrors. Keep the two switches
		// in step, or the red label and the critical check will disagree.
		switch (this.type)
		{
		case MapWarningType.NoPreviewImage:
		case MapWarningType.MissingTeams:
		case MapWarningType.MissingRequiredRoles:
		case MapWarningType.MissingAIOnEmptyTeam:
		case MapWarningType.NoSlotForPlayers:
		case MapWarningType.MissingNavmesh:
		case MapWarningType.CampaignNoLocations:
		case MapWarningType.CampaignInvalidLocationMapName:
		case MapWarningType.ScriptMapLoadNameInvalid:
		case MapWarningType.DoubleDoors:
		case MapWarningType.MissingWaveSystemTeam:
		case MapWarningType.MissingTerritory:
			return "LabelBrightRedLeft";
		}
		return "LabelSelectedLeft";
	}

	/// <summary>
	/// Returns true at the first critical warning. An empty list, or one holding only other types
	/// such as TooManyDecals, returns false.
	/// </summary>
	public static bool HasCriticalErrors(List<MapWarning> list)
	{
		using (List<MapWarning>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				switch (enumerator.Current.type)
				{
				case MapWarningType.NoPreviewImage:
				case MapWarningType.MissingTeams:
				case MapWarningType.MissingRequiredRoles:
				case MapWarningType.MissingAIOnEmptyTeam:
				case MapWarningType.NoSlotForPlayers:
				case MapWarningType.MissingNavmesh:
				case MapWarningType.CampaignNoLocations:
				case MapWarningType.CampaignInvalidLocationMapName:
				case MapWarningType.ScriptMapLoadNameInvalid:
				case MapWarningType.DoubleDoors:
				case MapWarningType.MissingWaveSystemTeam:
				case MapWarningType.MissingTerritory:
					return true;
				case MapWarningType.TooManyDecals:
				case MapWarningType.FFATooManyTeams:
					continue;
				default:
					continue;
				}
			}
		}
		return false;
	}

	public MapWarningType type;
	/// <summary>
	/// Object the warning refers to, or null when the warning is not tied to one.
	/// </summary>
	public GameObject gameobject;
	private string message;
	/// <summary>
	/// Templates indexed by MapWarningType; tokens in braces are filled later through
	/// SetTextVariable.
	/// </summary>
	private static string[] errorMessages = new string[]
	{
		"The map preview image is missing, take a snapshot!",
		"Not enough teams. At least two teams should be defined!",
		"The map description is empty!",
		"Team {TEAM} requires roles but none are defined!",
		"Team {TEAM} has maxPlayers 0 but no AI!",
		"There is no space on any teams for players. At least one team must have maxPlayer limit above 0!",
		"Missing navmesh! Go to path tools and click 'bake navmesh'!",
		"A spawn point has no team. Click here to select!",
		"Team {TEAM} has no spawnPoints!",
		"WaveSystem {WAVESYS} has no spawnPoints!",
		"{AI} AI behavior list is empty! Add some behaviors!",
		"A unit has no team! Click here to select!",
		"A unit has a broken AI link! Click here to select!",
		"The team AI of {TEAM} has no units to control!",
		"WaveSystem {WAVESYS} has no waves!",
		"WaveSystem {WAVESYS} wave {WAVE} is empty!",
		"WaveSystem {WAVESYS} wave {WAVE} is spawning too many units per minute(50/minute maximum)!\nFramerate may drop to an unplayable level.",
		"WaveSystem {WAVESYS} has no team!",
		"There are too many static decals placed! This will lower framerate heavily!",
		"Free for all mode games need no teams. Remove them in the teams window!",
		"There is a missing territory switch index! All values must exist from 1 to 5.\nDouble check your switches and/or adjust their territory indexes to form a continuous sequence!",
		"Marker tagName \"{TAGNAME}\" is duplicate. If not intentional, this may cause unexpected behavior!",
		"Spawn point is not on the navmesh! This could lead to units getting stuck. \nMove it to a position on the navmesh!",
		"Unit is not on the navmesh!\nMove it to a position on the navmesh!",
		"Objective {OBJECTIVEID} has 'show marker' set but no target! Marker will not be shown.",
		"The campaign has no locations! Add some!",
		"The campaign location {LOCATIONNAME} has an invalid mission file name!",
		"A required campaign asset is missing: {ASSETNAME}",
		"A script event or dialogue 'OpenCampaignSubMap' response has an invalid mission file name!",
		"There are two doors in the same position! This breaks AI navigation. One of them must be deleted. Click here to select one of them!"
	};
}
