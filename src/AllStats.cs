/*
 * Holds one StatBounds per character stat, each giving an untrained default, a bonus per plus
 * point and a count of available plus points. GetStatBounds maps a StatID to the matching field,
 * so Stats.CalculateBaseStats can look bounds up by id. Race keeps one of these tables in its
 * statBounds field.
 */
using UnityEngine;

[System.Serializable]
public class AllStats
{
	/// <summary>
	/// After new AllStats() every field is null until it is assigned. GetStatBounds returns
	/// whatever reference a field holds.
	/// </summary>
	public StatBounds meleeSpeed;
	public StatBounds meleeAccuracy;
	public StatBounds lightWeaponSpeed;
	public StatBounds lightWeaponAccuracy;
	public StatBounds heavyWeaponSpeed;
	public StatBounds heavyWeaponAccuracy;
	/// <summary>
	/// GetStatBounds returns this field for StatID.bonusDamage. No case here uses a StatID named
	/// rangedDamage.
	/// </summary>
	public StatBounds rangedDamage;
	public StatBounds maxHP;
	public StatBounds regenHPRate; 
	public StatBounds limbRegenRate; 
	public StatBounds dodgeChance;
	public StatBounds kineticResistance;
	public StatBounds explosionResistance;
	public StatBounds fireResistance;
	public StatBounds energyResistance;
	public StatBounds knockDownResistance;
	public StatBounds knockOutResistance;
	public StatBounds movementSpeed;
	public StatBounds carryWeight;
	public StatBounds stealth;
	public StatBounds detection;
	public StatBounds trapsSkill;
	public StatBounds medicineSkill;
	public StatBounds mechanicsSkill;

    public AllStats() { }

    /// <summary>
    /// Resolves a StatID with one case per field, 24 in all. Any other id falls to default and
    /// yields null, so reading defaultValue on that result throws a NullReferenceException.
    /// </summary>
    public StatBounds GetStatBounds(StatID statID)
    {
        switch (statID)
        {
            case StatID.meleeSpeed: return meleeSpeed;
            case StatID.meleeAccuracy: return meleeAccuracy;
            case StatID.lightWeaponSpeed: return lightWeaponSpeed;
            case StatID.lightWeaponAccuracy: return lightWeaponAccuracy;
            case StatID.heavyWeaponSpeed: return heavyWeaponSpeed;
            case StatID.heavyWeaponAccuracy: return heavyWeaponAccuracy;
            case StatID.bonusDamage: return rangedDamage;
            case StatID.maxHP: return maxHP;
            case StatID.regenHPRate: return regenHPRate;
            case StatID.limbRegenRate: return limbRegenRate;
            case StatID.dodgeChance: return dodgeChance;
            case StatID.kineticResistance: return kineticResistance;
            case StatID.explosionResistance: return explosionResistance;
            case StatID.fireResistance: return fireResistance;
            case StatID.energyResistance: return energyResistance;
            case StatID.knockDownResistance: return knockDownResistance;
            case StatID.knockOutResistance: return knockOutResistance;
            case StatID.movementSpeed: return movementSpeed;
            case StatID.carryWeight: return carryWeight;
            case StatID.stealth: return stealth;
            case StatID.detection: return detection;
            case StatID.trapsSkill: return trapsSkill;
            case StatID.medicineSkill: return medicineSkill;
            case StatID.mechanicsSkill: return mechanicsSkill;
            default: return null;
        }
    }
}

/// <summary>
/// A stat's value is defaultValue + bonusValuePerPlus × spent points, as Stats.CalculateBaseStats
/// computes it. For example, default 50, bonus 5 and 3 points give 65.
/// </summary>
[System.Serializable]
public class StatBounds
{
	[Tooltip("Untrained value, %")]
	public float defaultValue;
	
	[Tooltip("Bonus value % per plus point. Maximum achievable value: default + step * maxPoints")]
	public float bonusValuePerPlus;
	
	[Tooltip("Available plus points")]
	public int plusPoints;

	/// <summary>
	/// The step and max parameters fill bonusValuePerPlus and plusPoints.
	/// </summary>
	public StatBounds(float defaultValue, float step, int max)
	{
		this.defaultValue = defaultValue;
		this.bonusValuePerPlus = step;
		plusPoints = max;
	}
}
