/*
 * Behaviors an AI-controlled character can run, numbered 0 to 18, with None at 0. Each member
 * carries a pair of boolean AIBehaviorParameters flags. Most members set both flags to false.
 */
using System;

[Serializable]
public enum AIBehaviorID
{
	[AIBehaviorParameters(false, false)]
	None = 0,
	[AIBehaviorParameters(false, false)]
	EngageEnemy = 1,
	/// <summary>
	/// Follow is the only member that sets both flags to true.
	/// </summary>
	[AIBehaviorParameters(true, true)]
	Follow = 2,
	[AIBehaviorParameters(false, false)]
	RetreatWhenOutnumbered = 3,
	[AIBehaviorParameters(false, false)]
	LowHealth_HideAndHeal = 4,
	[AIBehaviorParameters(false, false)]
	SeekAndHealTeammates = 5,
	[AIBehaviorParameters(false, false)]
	PlantTraps = 6,
	[AIBehaviorParameters(false, false)]
	DisarmMines = 7,
	[AIBehaviorParameters(false, false)]
	CallForHelp_WhenOutNumbered = 8,
	[AIBehaviorParameters(false, false)]
	CallForHelp_OnSight = 9,
	[AIBehaviorParameters(false, false)]
	CallForHelp_OnLowHealth = 10,
	[AIBehaviorParameters(false, false)]
	RespondToCallForHelp = 11,
	[AIBehaviorParameters(false, false)]
	Patrol = 12,
	[AIBehaviorParameters(false, false)]
	Sneak = 13,
	[AIBehaviorParameters(false, false)]
	HideWhenSeen = 14,
	[AIBehaviorParameters(false, false)]
	CaptureFlag = 15,
	[AIBehaviorParameters(false, false)]
	ReviveTeammates = 16,
	[AIBehaviorParameters(false, false)]
	CaptureTerritory = 17,
	/// <summary>
	/// DefendZone is the only member that sets just the second flag to true.
	/// </summary>
	[AIBehaviorParameters(false, true)]
	DefendZone = 18
}
