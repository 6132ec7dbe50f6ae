/*
 * Holds one float per character stat and serves several roles: spent plus points
 * (CharacterData.spentStatPoints is read through GetStatValue), computed character values, and
 * additive modifiers such as Effect.effect. CalculateBaseStats overwrites every field from the
 * race bounds and the spent points, and ApplyModifiers then adds modifier sets on top. Calling
 * CalculateBaseStats again discards those additions, and Clear zeroes everything.
 * GetSpentPointsTotal and GetPointCostTotal price a spent-points instance, while GetResistance,
 * GetSkillLevel and GetFormatPattern serve lookup and display.
 */
using UnityEngine;

[System.Serializable]
public class Stats {
	/// <summary>
	/// Every access by id goes through the switches below. So the declaration order, which differs
	/// from AllStats, does not affect lookups.
	/// </summary>
	public float meleeSpeed;
	public float meleeAccuracy;
	public float lightWeaponSpeed;
	public float lightWeaponAccuracy;
	public float heavyWeaponSpeed;
	public float heavyWeaponAccuracy;
	/// <summary>
	/// AllStats holds the bounds for this stat in its rangedDamage field.
	/// </summary>
	public float bonusDamage;
	public float maxHP;
	public float regenHPRate; 
	public float limbRegenRate; 
	public float dodgeChance;
	/// <summary>
	/// GetResistance returns this value for GameDamageType.Mechanical.
	/// </summary>
	public float kineticResistance;
	public float fireResistance;
	public float explosionResistance;
	public float energyResistance;
	public float knockOutResistance;
	public float knockDownResistance;
	public float movementSpeed;
	public float carryWeight;
	public float stealth;
	public float detection;
	public float trapsSkill;
	public float medicineSkill;
	public float mechanicsSkill;

    public Stats() { }

    /// <summary>
    /// Maps a StatID to its field. An id with no case here reads as 0 instead of failing, so a
    /// StatID value added without a matching case reads as zero.
    /// </summary>
    public float GetStatValue(StatID stat)
	{
		switch (stat)
		{
			case StatID.meleeSpeed: return meleeSpeed;
			case StatID.meleeAccuracy: return meleeAccuracy;
			case StatID.lightWeaponSpeed: return lightWeaponSpeed;
			case StatID.lightWeaponAccuracy: return lightWeaponAccuracy;
			case StatID.heavyWeaponSpeed: return heavyWeaponSpeed;
			case StatID.heavyWeaponAccuracy: return heavyWeaponAccuracy;
			case StatID.bonusDamage: return bonusDamage;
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
			default: return 0;
		}
	}

	/// <summary>
	/// Uses the same 24 cases as GetStatValue. For an unmatched id nothing is written.
	/// </summary>
	public void SetStatValue(StatID stat, float value)
	{
		switch (stat)
		{
			case StatID.meleeSpeed: meleeSpeed = value; break;
			case StatID.meleeAccuracy: meleeAccuracy = value; break;
			case StatID.lightWeaponSpeed: lightWeaponSpeed = value; break;
			case StatID.lightWeaponAccuracy: lightWeaponAccuracy = value; break;
			case StatID.heavyWeaponSpeed: heavyWeaponSpeed = value; break;
			case StatID.heavyWeaponAccuracy: heavyWeaponAccuracy = value; break;
			case StatID.bonusDamage: bonusDamage = value; break;
			case StatID.maxHP: maxHP = value; break;
			case StatID.regenHPRate: regenHPRate = value; break;
			case StatID.limbRegenRate: limbRegenRate = value; break;
			case StatID.dodgeChance: dodgeChance = value; break;
			case StatID.kineticResistance: kineticResistance = value; break;
			case StatID.explosionResistance: explosionResistance = value; break;
			case StatID.fireResistance: fireResistance = value; break;
			case StatID.energyResistance: energyResistance = value; break;
			case StatID.knockDownResistance: knockDownResistance = value; break;
			case StatID.knockOutResistance: knockOutResistance = value; break;
			case StatID.movementSpeed: movementSpeed = value; break;
			case StatID.carryWeight: carryWeight = value; break;
			case StatID.stealth: stealth = value; break;
			case StatID.detection: detection = value; break;
			case StatID.trapsSkill: trapsSkill = value; break;
			case StatID.medicineSkill: medicineSkill = value; break;
			case StatID.mechanicsSkill: mechanicsSkill = value; break;
		}
	}
	
	/// <summary>
	/// Adds the point counts of 21 stats and rounds the float sum to the nearest int.
	/// limbRegenRate, knockDownResistance and knockOutResistance are not part of the sum. For
	/// example, 2 points in maxHP plus 1.5 in stealth plus 0.4 in stealth-like others totalling 3.9
	/// returns 4.
	/// </summary>
	public int GetSpentPointsTotal()
	{
		return Mathf.RoundToInt(
			meleeSpeed + meleeAccuracy +
			lightWeaponSpeed + lightWeaponAccuracy +
			heavyWeaponSpeed + heavyWeaponAccuracy +
			bonusDamage +
			maxHP + regenHPRate +
			dodgeChance +
			kineticResistance + explosionResistance + fireResistance + energyResistance +
			movementSpeed + carryWeight +
			stealth + detection + trapsSkill + medicineSkill + mechanicsSkill);
	}

	/// <summary>
	/// Prices a spent-points instance over the same 21 stats as GetSpentPointsTotal. Each stat adds
	/// value × statPointCost plus Utilities.Triangular((int)value − 1) × statPointCostClimb, both
	/// rates taken from AssetDB's balanceData. The float total is rounded once at the end. The cast
	/// truncates, so 2.7 points pass 1 to Triangular while the linear part still uses 2.7. For
	/// example, with statPointCost 10, 3 points in meleeSpeed contribute 30 plus Triangular(2) ×
	/// statPointCostClimb.
	/// </summary>
	public int GetPointCostTotal()
	{
		// AssetDB.GetInstance() and its balanceData must be available whenever this runs.
		int ptCost = AssetDB.GetInstance().balanceData.statPointCost;
		int ptCostClimb = AssetDB.GetInstance().balanceData.statPointCostClimb;
		return Mathf.RoundToInt(
			meleeSpeed * ptCost + Utilities.Triangular((int)meleeSpeed - 1) * ptCostClimb +
			meleeAccuracy * ptCost + Utilities.Triangular((int)meleeAccuracy - 1) * ptCostClimb +
			lightWeaponSpeed * ptCost + Utilities.Triangular((int)lightWeaponSpeed - 1) * ptCostClimb +
			lightWeaponAccuracy * ptCost +  Utilities.Triangular((int)lightWeaponAccuracy - 1) * ptCostClimb +
			heavyWeaponSpeed * ptCost + Utilities.Triangular((int)heavyWeaponSpeed - 1) * ptCostClimb +
			heavyWeaponAccuracy * ptCost + Utilities.Triangular((int)heavyWeaponAccuracy - 1) * ptCostClimb +
			bonusDamage * ptCost + Utilities.Triangular((int)bonusDamage - 1) * ptCostClimb +
			maxHP * ptCost + Utilities.Triangular((int)maxHP - 1) * ptCostClimb +
			regenHPRate * ptCost + Utilities.Triangular((int)regenHPRate - 1) * ptCostClimb +
			dodgeChance * ptCost + Utilities.Triangular((int)dodgeChance - 1) * ptCostClimb +
			kineticResistance * ptCost + Utilities.Triangular((int)kineticResistance - 1) * ptCostClimb +
			explosionResistance * ptCost + Utilities.Triangular((int)explosionResistance - 1) * ptCostClimb +
			fireResistance * ptCost + Utilities.Triangular((int)fireResistance - 1) * ptCostClimb +
			energyResistance * ptCost + Utilities.Triangular((int)energyResistance - 1) * ptCostClimb +
			movementSpeed * ptCost + Utilities.Triangular((int)movementSpeed - 1) * ptCostClimb +
			carryWeight * ptCost + Utilities.Triangular((int)carryWeight - 1) * ptCostClimb +
			stealth * ptCost + Utilities.Triangular((int)stealth - 1) * ptCostClimb +
			detection * ptCost + Utilities.Triangular((int)detection - 1) * ptCostClimb +
			trapsSkill * ptCost + Utilities.Triangular((int)trapsSkill - 1) * ptCostClimb +
			medicineSkill * ptCost + Utilities.Triangular((int)medicineSkill - 1) * ptCostClimb +
			mechanicsSkill * ptCost + Utilities.Triangular((int)mechanicsSkill - 1) * ptCostClimb
			);
	}

	/// <summary>
	/// Mechanical damage reads kineticResistance. Any other unlisted type logs an error through
	/// Debug.LogError and returns 0 resistance.
	/// </summary>
	public float GetResistance(GameDamageType damageType)
	{
		switch(damageType)
		{
			case GameDamageType.Mechanical:
				return kineticResistance;
			case GameDamageType.Fire:
				return fireResistance;
			case GameDamageType.Explosion:
				return explosionResistance;
			case GameDamageType.Energy:
				return energyResistance;
			default:
				Debug.LogError("Invalid damage type:" + damageType);
				return 0f;
		}
	}

	/// <summary>
	/// Melee, LightWeapon and HeavyWeapon read the accuracy stat, not speed. Lockpick and Repair
	/// both read mechanicsSkill, so one value drives both. Unlisted skills read 0.
	/// </summary>
	public float GetSkillLevel(Skill skill)
	{
		switch(skill)
		{
			case Skill.Melee: return meleeAccuracy;
			case Skill.LightWeapon: return lightWeaponAccuracy;
			case Skill.HeavyWeapon: return heavyWeaponAccuracy;
			case Skill.Medicine: return medicineSkill;
			case Skill.Stealth: return stealth;
			case Skill.Traps: return trapsSkill;
			case Skill.Lockpick: return mechanicsSkill;
			case Skill.Repair: return mechanicsSkill;
			default: return 0;
		}
	}

	/// <summary>
	/// Rebuilds all 24 fields as race default + spent points × bonusValuePerPlus, using the bounds
	/// for character.race from AssetDB balance data. For example, defaultValue 50 with 3 spent
	/// points at 5 per plus gives 65. Every field is assigned, not added to, so modifiers applied
	/// earlier are lost. To apply modifiers, call ApplyModifiers after this.
	/// character.spentStatPoints and the race's bounds entries must be non-null.
	/// </summary>
	public void CalculateBaseStats(CharacterData character, Inventory inventory)
	{
		meleeSpeed = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.meleeSpeed).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.meleeSpeed) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.meleeSpeed).bonusValuePerPlus);

		// meleeAccuracy also acts as the Melee skill level in GetSkillLevel.
		meleeAccuracy = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.meleeAccuracy).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.meleeAccuracy) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.meleeAccuracy).bonusValuePerPlus);
		
		lightWeaponSpeed = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.lightWeaponSpeed).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.lightWeaponSpeed) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.lightWeaponSpeed).bonusValuePerPlus);
        
        lightWeaponAccuracy = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.lightWeaponAccuracy).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.lightWeaponAccuracy) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.lightWeaponAccuracy).bonusValuePerPlus);
		
		heavyWeaponSpeed = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.heavyWeaponSpeed).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.heavyWeaponSpeed) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.heavyWeaponSpeed).bonusValuePerPlus);
		
		heavyWeaponAccuracy = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.heavyWeaponAccuracy).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.heavyWeaponAccuracy) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.heavyWeaponAccuracy).bonusValuePerPlus);

		// AllStats.GetStatBounds answers StatID.bonusDamage with its rangedDamage field, so this
		// bound comes from rangedDamage.
		bonusDamage = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.bonusDamage).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.bonusDamage) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.bonusDamage).bonusValuePerPlus);
		
		// For example, default 100 with 2 points at 10 per plus gives maxHP 120.
		maxHP = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.maxHP).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.maxHP) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.maxHP).bonusValuePerPlus);
		
		regenHPRate = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.regenHPRate).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.regenHPRate) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.regenHPRate).bonusValuePerPlus);

		limbRegenRate = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.limbRegenRate).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.regenHPRate) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.limbRegenRate).bonusValuePerPlus);

		
		dodgeChance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.dodgeChance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.dodgeChance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.dodgeChance).bonusValuePerPlus);
		
		kineticResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.kineticResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.kineticResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.kineticResistance).bonusValuePerPlus);
		
		explosionResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.explosionResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.explosionResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.explosionResistance).bonusValuePerPlus);
		
		fireResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.fireResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.fireResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.fireResistance).bonusValuePerPlus);

		energyResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.energyResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.energyResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.energyResistance).bonusValuePerPlus);
		
		// Knockdown and knockout resistances get the same formula here, although
		// GetSpentPointsTotal and GetPointCostTotal leave their points out.
		knockDownResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.knockDownResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.knockDownResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.knockDownResistance).bonusValuePerPlus);
		
		knockOutResistance = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.knockOutResistance).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.knockOutResistance) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.knockOutResistance).bonusValuePerPlus);
		
		movementSpeed = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.movementSpeed).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.movementSpeed) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.movementSpeed).bonusValuePerPlus);
		
		// For example, default 40 with 2 points at 5 per plus gives 50, which GetFormatPattern
		// shows as "50 kg".
		carryWeight = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.carryWeight).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.carryWeight) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.carryWeight).bonusValuePerPlus);

		stealth = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.stealth).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.stealth) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.stealth).bonusValuePerPlus);

		detection = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.detection).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.detection) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.detection).bonusValuePerPlus);

		trapsSkill = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.trapsSkill).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.trapsSkill) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.trapsSkill).bonusValuePerPlus);

		medicineSkill = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.medicineSkill).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.medicineSkill) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.medicineSkill).bonusValuePerPlus);

		mechanicsSkill = (AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.mechanicsSkill).defaultValue + 
					character.spentStatPoints.GetStatValue(StatID.mechanicsSkill) * 
					AssetDB.GetInstance().balanceData.GetRaceData(character.race).statBounds.GetStatBounds(StatID.mechanicsSkill).bonusValuePerPlus);
	}
	
	/// <summary>
	/// Adds each of the 24 fields of modifier onto this instance. Several modifiers therefore stack
	/// by summing, and negative values lower a stat. Nothing clamps the result, and nothing records
	/// what was added. Applying the same modifier twice doubles it. Undoing a modifier means
	/// rebuilding with CalculateBaseStats and reapplying the rest.
	/// </summary>
	public void ApplyModifiers(Stats modifier)
	{
		meleeSpeed += modifier.meleeSpeed;
		meleeAccuracy += modifier.meleeAccuracy;
		lightWeaponSpeed += modifier.lightWeaponSpeed;
		lightWeaponAccuracy += modifier.lightWeaponAccuracy;
		heavyWeaponSpeed += modifier.heavyWeaponSpeed;
		heavyWeaponAccuracy += modifier.heavyWeaponAccuracy;
		bonusDamage += modifier.bonusDamage;
		maxHP += modifier.maxHP;
		regenHPRate += modifier.regenHPRate;
		limbRegenRate += modifier.limbRegenRate;
		dodgeChance += modifier.dodgeChance;
		kineticResistance += modifier.kineticResistance;
		explosionResistance += modifier.explosionResistance;
		fireResistance += modifier.fireResistance;
		energyResistance += modifier.energyResistance;
		knockDownResistance += modifier.knockDownResistance;
		knockOutResistance += modifier.knockOutResistance;
		movementSpeed += modifier.movementSpeed;
		carryWeight += modifier.carryWeight;
		stealth += modifier.stealth;
		detection += modifier.detection;
		trapsSkill += modifier.trapsSkill;
		medicineSkill += modifier.medicineSkill;
		mechanicsSkill += modifier.mechanicsSkill;
	}

	/// <summary>
	/// Zeroes all 24 fields in place. Afterwards the instance adds nothing when passed to
	/// ApplyModifiers.
	/// </summary>
	public void Clear()
	{
		meleeSpeed = 0;
		meleeAccuracy = 0;
		lightWeaponSpeed = 0;
		lightWeaponAccuracy = 0;
		heavyWeaponSpeed = 0;
		heavyWeaponAccuracy = 0;
		bonusDamage = 0;
		maxHP = 0;
		regenHPRate = 0; 
		limbRegenRate = 0; 
		dodgeChance = 0;
		kineticResistance = 0;
		explosionResistance = 0;
		fireResistance = 0;
		energyResistance = 0;
		knockDownResistance = 0;
		knockOutResistance = 0;
		movementSpeed = 0;
		carryWeight = 0;
		stealth = 0;
		detection = 0;
		trapsSkill = 0;
		medicineSkill = 0;
		mechanicsSkill = 0;
	}

    /// <summary>
    /// Returns a .NET custom numeric format string for showing a stat. The escaped percent sign is
    /// literal, so the value is not multiplied by 100: 40 under the plain percent pattern shows as
    /// 40%.
    /// </summary>
    public static string GetFormatPattern(StatID id)
    {
        switch (id)
        {
            case StatID.meleeSpeed:
            case StatID.lightWeaponSpeed:
            case StatID.heavyWeaponSpeed:
            case StatID.bonusDamage:
            case StatID.movementSpeed:
                // This pattern has a positive and a negative section, and zero uses the first one:
                // 5 shows as +5%, -3 as -3% and 0 as +0%.
                return "+0\\%;-0\\%";
            case StatID.maxHP:
            case StatID.regenHPRate:
                // These print as whole numbers with rounding, so 12.6 shows as 13.
                return "0";
            case StatID.carryWeight:
                // The escaped k and g print literally, so 50 becomes "50 kg".
                return "0 \\k\\g";
            case StatID.meleeAccuracy:
            case StatID.lightWeaponAccuracy:
            case StatID.heavyWeaponAccuracy:
            case StatID.dodgeChance:
            case StatID.kineticResistance:
            case StatID.explosionResistance:
            case StatID.fireResistance:
            case StatID.energyResistance:
            case StatID.stealth:
            case StatID.detection:
            case StatID.trapsSkill:
            case StatID.medicineSkill:
            case StatID.mechanicsSkill:
                return "0\\%";
            // limbRegenRate, knockDownResistance, knockOutResistance and any other unlisted id
            // land here and print as a rounded whole number.
            default:
                return "0";
        }
    }

    /// <summary>
    /// MemberwiseClone copies every float, so the copy is independent. Stats does not declare
    /// ICloneable, and callers must cast the returned object to Stats.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }
}
