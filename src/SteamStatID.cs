/*
 * Names the stats tracked with Steam, each tagged through a StatType attribute with the stat's
 * value type. Every member after None is marked SteamStatType.INT. Values are implicit and run
 * from None at 0 to Tasks_completed at 44, so inserting a member shifts every later number.
 * Members cover kills, deaths, disarms, healing, crippled legs, kicks, deployments, progression,
 * rank and per-mode results.
 */
using System;

[Serializable]
public enum SteamStatID
{
	/// <summary>
	/// None carries no StatType attribute, unlike every other member.
	/// </summary>
	None,
	[StatType(SteamStatType.INT)]
	Kills_Total,
	[StatType(SteamStatType.INT)]
	Kills_Shiv,
	[StatType(SteamStatType.INT)]
	Kills_Plunger,
	[StatType(SteamStatType.INT)]
	Kills_Axe,
	[StatType(SteamStatType.INT)]
	Kills_explosion,
	[StatType(SteamStatType.INT)]
	Kills_headshots,
	[StatType(SteamStatType.INT)]
	Kills_fire,
	[StatType(SteamStatType.INT)]
	Deaths_Traps,
	[StatType(SteamStatType.INT)]
	Disarm_Success,
	[StatType(SteamStatType.INT)]
	Kills_by_car,
	[StatType(SteamStatType.INT)]
	Points_healed_self,
	[StatType(SteamStatType.INT)]
	Points_healed_others,
	[StatType(SteamStatType.INT)]
	Points_healed_dog,
	[StatType(SteamStatType.INT)]
	Points_healed_enemies,
	[StatType(SteamStatType.INT)]
	Cripples_Leg,
	[StatType(SteamStatType.INT)]
	Kicks,
	[StatType(SteamStatType.INT)]
	Kills_as_robot,
	[StatType(SteamStatType.INT)]
	Deployed_Barricades,
	[StatType(SteamStatType.INT)]
	Deployed_Turrets,
	[StatType(SteamStatType.INT)]
	Kills_crotch_gib,
	[StatType(SteamStatType.INT)]
	Kills_bow_plunger,
	[StatType(SteamStatType.INT)]
	Progression,
	[StatType(SteamStatType.INT)]
	Rank,
	/// <summary>
	/// Each mode from here on gets the same four stats in the same order: wins, losses, kills,
	/// deaths.
	/// </summary>
	[StatType(SteamStatType.INT)]
	FFA_wins,
	[StatType(SteamStatType.INT)]
	FFA_losses,
	[StatType(SteamStatType.INT)]
	FFA_kills,
	[StatType(SteamStatType.INT)]
	FFA_deaths,
	[StatType(SteamStatType.INT)]
	LTS_wins,
	[StatType(SteamStatType.INT)]
	LTS_losses,
	[StatType(SteamStatType.INT)]
	LTS_kills,
	[StatType(SteamStatType.INT)]
	LTS_deaths,
	[StatType(SteamStatType.INT)]
	Territory_wins,
	[StatType(SteamStatType.INT)]
	Territory_losses,
	[StatType(SteamStatType.INT)]
	Territory_kills,
	[StatType(SteamStatType.INT)]
	Territory_deaths,
	[StatType(SteamStatType.INT)]
	CTG_wins,
	[StatType(SteamStatType.INT)]
	CTG_losses,
	[StatType(SteamStatType.INT)]
	CTG_kills,
	[StatType(SteamStatType.INT)]
	CTG_deaths,
	[StatType(SteamStatType.INT)]
	TDM_wins,
	[StatType(SteamStatType.INT)]
	TDM_losses,
	[StatType(SteamStatType.INT)]
	TDM_kills,
	[StatType(SteamStatType.INT)]
	TDM_deaths,
	[StatType(SteamStatType.INT)]
	Tasks_completed
}
