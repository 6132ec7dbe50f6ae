/// <summary>
/// Nine skills, LightWeapon (0) through Repair (8), numbered in declaration order.
/// </summary>
public enum Skill
{
	LightWeapon,
	HeavyWeapon,
	Melee,
	ThrownWeapons,
	Medicine,
	Stealth,
	Lockpick,
	Traps,
	Repair
}
