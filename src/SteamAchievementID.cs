/*
 * Achievement identifiers. None is 0, and each other member takes the next integer in declaration
 * order, so reordering members changes every later value.
 */
using System;

[Serializable]
public enum SteamAchievementID
{
	None,
	Smartypants,
	Young_Killer,
	Seasoned_Killer,
	Master_Killer,
	Bazooka_Bachelor,
	Bazooka_Master,
	Bazooka_God,
	Compute_THIS,
	Convict,
	Doomsday_Plumber,
	Plunger_Sensei,
	Axe_Murderer,
	Boom_Bachelor,
	Lord_Exploder,
	Face_Randomizer,
	Pyromaniac,
	Stomper,
	EOD_specialist,
	Roadkiller,
	Combat_Medic,
	DOGtor,
	Knee_Krusher,
	King_of_the_Kick,
	_11010101001,
	Turret_Master,
	Barricade_Builder,
	Crotch_Destroyer,
	Ranged_Plunger,
	Merciful_Soul
}
