/// <summary>
/// The filter buttons of the character editor's armory, in the order of its armoryFilterButtons.
/// All is zero and shows everything.
/// </summary>
public enum ArmoryFilter
{
	All,
	Melee,
	Light,
	Heavy,
	Thrown,
	Armor,
	Ammo,
	SkillItem,
	Consumed,
	Traps
}
