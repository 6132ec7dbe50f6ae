/// <summary>
/// Identifies a stat: melee and weapon handling, damage, health and regeneration, dodge,
/// resistances, movement, carry weight, stealth, detection and skills. Values run in declaration
/// order from meleeSpeed (0) to mechanicsSkill (24), so every member keeps its numbered slot.
/// </summary>
public enum StatID
{
	meleeSpeed,
	meleeAccuracy,
	unused,
	lightWeaponSpeed,
	lightWeaponAccuracy,
	heavyWeaponSpeed,
	heavyWeaponAccuracy,
	bonusDamage,
	maxHP,
	regenHPRate,
	limbRegenRate,
	dodgeChance,
	kineticResistance,
	explosionResistance,
	fireResistance,
	energyResistance,
	knockDownResistance,
	knockOutResistance,
	movementSpeed,
	carryWeight,
	stealth,
	detection,
	trapsSkill,
	medicineSkill,
	mechanicsSkill
}
