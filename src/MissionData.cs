/*
 * Serializable record of one mission's type, kind, target, extra parameter, progress and expiry,
 * which MissionManager keeps in a list and persists; it also builds the localized task text.
 */
using System;
using UnityEngine;

[Serializable]
public class MissionData
{
	public MissionData()
	{
	}

	public string GetDescriptionText()
	{
		// The template is looked up by the mission type's enum name, {AMOUNT} gets the target, and
		// only the three match-related types also fill {GAMEMODE} from paramB.
		string text = Texts.GetText("UI.Lobby.Missions." + this.missionType, null);
		text = text.Replace("{AMOUNT}", this.targetAmount.ToString());
		switch (this.missionType)
		{
		case MissionType.Die_less_than:
			text = text.Replace("{GAMEMODE}", Texts.GetText("UI.Generic.GameStyleID." + (GameStyleID)this.paramB, null));
			break;
		case MissionType.Win_matches:
			text = text.Replace("{GAMEMODE}", Texts.GetText("UI.Generic.GameStyleID." + (GameStyleID)this.paramB, null));
			break;
		case MissionType.Play_matches:
			text = text.Replace("{GAMEMODE}", Texts.GetText("UI.Generic.GameStyleID." + (GameStyleID)this.paramB, null));
			break;
		}
		return text;
	}

	public int GetCompletionAmount()
	{
		return this.targetAmount;
	}

	public MissionType missionType;

	public bool isDailyMission;

	public int targetAmount;

	public int paramB;

	public int progress;

	public bool completed;

	/// <summary>
	/// UTC DateTime ticks, compared with DateTime.UtcNow.Ticks.
	/// </summary>
	public long expiryDate;
}
