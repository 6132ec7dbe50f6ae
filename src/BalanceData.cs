/*
 * Holds the game's balance values as a MonoBehaviour whose public fields are set in the Unity
 * inspector, along with small lookup helpers over its arrays. Race, perk and unlock-item lookups
 * each scan their array in order and return the first match, or a fallback (null, 0, false or -1)
 * when nothing matches. Critical hit tuning sits in a nested CritEffectTable, which maps each Limb
 * to one of six CritEffects groups and can roll randomized effect values for a hit. Level-up costs
 * are computed from the nested ProgressionData, so progressionBalance must be assigned before
 * GetLevelUpCost is called.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class BalanceData : MonoBehaviour
{
    [Tooltip("How much points you can spend to create a character")]
    public int charCostLimit = 10000;
    [Tooltip("How many vices a character can have maximum")]
    public int maxViceLimit = 3;
    [Tooltip("Base cost of each stat + point")]
    public int statPointCost = 200;
    [Tooltip("How much more expensive the next stat + points gets.\nEach + point cost this much more than the previous.\nFor example, at base cost 100 and climb 10, the first point costs 100, the second 110, the third 120 ...etc")]
    public int statPointCostClimb;
    [Tooltip("How much bonus hit% you get when you crouch")]
    public int crouchHitChanceBonus = 15;
    [Tooltip("How much harder you are to hit when crouching")]
    public int crouchEvasionBonus= 15;
    [Tooltip("How much harder you are to hit when running(because moving targets are harder to hit)")]
    public int runAimModifier = 15;
    [Tooltip("How much extra crit chance you get when attacking from the sides/behind")]
    public int flankingCritModifier = 10;
    [Tooltip("How fast you detect enemies based on your detection skill value.\nDetection points are based on detection skill value. This is what percentage of detection skill becomes detection points.\n example: 100%sneak vs 100% detection - if this value was 100% it would take 1 second to get detected from up close (not counting running up). At 50% it would take 2s. at 25% 4s, and so on")]
    public float detectionSkillToSneakDetectionPointsRatio = 10;
    [Tooltip("How much faster(%) you get detected while moving. Effect is negated by silent running perk."), Range(0, 99)]
    public int sneakDetectionMovementPenalty = 50;
    [Tooltip("How much slower(%) you get detected while not moving when you have chameleoin skin perk."), Range(0, 99)]
    public int sneakDetectionChameleonPerkBonus = 50;
    [Tooltip("How much slower(%) units are detected when they are positioned behind the source unit. Front 180 degrees vs back."), Range(0, 99)]
    public int sneakDetectionAnglePenalty = 50;
    [Tooltip("How much slower(%) units are detected when they are crouching"), Range(0, 99)]
    public int sneakDetectionCrouchBonus = 20;
    [Tooltip("Vision distance minimum. Scales from min to max based on detection skill. Don't fuck with it too much, will break AI")]
    public float unitVisionRangeMin = 14;
    [Tooltip("Vision distance maximum. Scales from min to max based on detection skill. Don't fuck with it too much, will break AI")]
    public float unitVisionRangeMax = 50;
    [Tooltip("Vision hearing minimum. Scales from min to max based on detection skill. Don't fuck with it too much, will break AI")]
    public float unitHearingRangeMin = 2.5f;
    [Tooltip("Vision hearing maximum. Scales from min to max based on detection skill. Don't fuck with it too much, will break AI")]
    public float unitHearingRangeMax = 7.5f;
    [Tooltip("How far away traps can be detected from.")]
    public float trapDetectionRangeMax = 14;
    [Tooltip("How much the planters traps skill will be multiplied with for sneak points. E.g.: value 2 gives you twice the sneak points of the planters traps skill")]
    public float trapSneakSkillMultiplier = 2f;
    [Tooltip("Stats of each race. must have an entry for all races")]
    public Race[] raceStatData;
    [Tooltip("Aim % penalties for each 'limb group' the player can aim at")]
    public AimPenalties aimPenaltiesAndBonuses;
    [Tooltip("Critical hit effect table, grouped by target limbs.\nEach group should have 5 entries in it. Each entry describes the different levels of critical hits on that limb.\nElement 0 is the weakest crit, Element 4 is the strongest.")]
    public CritEffectTable critTable;
    /// <summary>
    /// FormerlySerializedAs makes Unity load values saved under the field name perkCosts into this
    /// field, so renaming it again needs the same treatment.
    /// </summary>
    [FormerlySerializedAs("perkCosts")]
    public PerkData[] perkData;
    [Tooltip("How much sneak detection is varied in percents")]
    public int sneakDetectionRandomness;
    [Tooltip("How sneak detection points are modified by distance.For both seeing and hearing\nHorizontal axis: distance (0 - 1, close to far).\nVertical axis: detection points multiplier. (0 - 1, none to full)")]
    public AnimationCurve sneakDetetionDistanceModifierCurve;
    [Tooltip("Curve for damage fadeoff on flamer")]
    public AnimationCurve damageFadeOffCurve;
    [Tooltip("Curve for accuracy on sniper")]
    public AnimationCurve closeRangeInaccuracyCurve;
    public float fallDamagePerMeter = 15;
    public ProgressionData progressionBalance;

    /// <summary>
    /// An item's position in this array sets its unlock rank: GetRequiredRank returns index + 1, so
    /// element 0 unlocks at rank 1 and, with the default length of 20, element 19 at rank 20.
    /// </summary>
    public ItemRef[] progressionUnlockItems = new ItemRef[20];

    /// <summary>
    /// Following the tooltip, a character with total cost 10000 would earn 10000 * 0.002 = 20 XP
    /// with the MP multiplier and 10000 * 0.005 = 50 XP with the SP one.
    /// </summary>
    [Tooltip("How much is the default XP reward? It is calculated by multiplying the characters total point cost with this value.\nFor exmaple 0.001 means total cost is divided by 1000")]
    public float defaultXPRewardCharCostMultiplierMP = 0.002f;
    public float defaultXPRewardCharCostMultiplierSP = 0.005f;

    /// <summary>
    /// return race data for the race
    /// </summary>
    public Race GetRaceData(RaceID race)
    {
        // Linear search, so the first entry with a matching id is returned even if later entries
        // repeat the race.
        for(int i=0; i<raceStatData.Length; i++)
        {
            if(raceStatData[i].id == race)
            {
                return raceStatData[i];
            }
        }
        Debug.LogError("Could not find race data for " + race);
        return null;
    }

    /// <summary>
    /// Returns the cost of the first PerkData for the perk; a perk with no entry returns 0, which
    /// callers cannot tell apart from a perk configured as free.
    /// </summary>
    public int GetPerkCost(PerkID perk)
    {
        for(int i=0; i<perkData.Length; i++)
        {
            if(perkData[i].perk == perk)
            {
                return perkData[i].cost;
            }
        }
        return 0;
    }

    /// <summary>
    /// returns true or false for wether the race can use the perk
    /// </summary>
    public bool ValidatePerkForRace(RaceID race, PerkID perk)
    {
        // The bit index is the race's position in the array from
        // Utilities.GetEnumValues<RaceID>(), not the enum's numeric value; for example, the race
        // at position 2 gives raceFlag 1 << 2 = 4.
        int raceFlag = 1 << Array.IndexOf(Utilities.GetEnumValues<RaceID>(), race);
        for (int i=0; i<perkData.Length; i++)
        {
            if(perkData[i].perk == perk)
            {
                // The perk's enabledRaces flags are cast to int and masked with the race's bit;
                // any set bit means the race may take the perk. Only the first matching PerkData
                // is consulted, and a perk with no entry is refused.
                return ((int)perkData[i].enabledRaces & raceFlag) > 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Rank 0 costs exactly baseRankCost, so the tooltip's "first level costs the base" holds when
    /// callers count ranks from 0.
    /// </summary>
    public int GetLevelUpCost(int rank)
    {
        // The rank scales the climb linearly, so each rank costs one climb more than the previous.
        // With base 200 and climb 20, rank 3 costs 200 + 3*20 =
        // 260.
        return progressionBalance.baseRankCost + rank * progressionBalance.rankCostClimb;
    }    

    /// <summary>
    /// Returns -1 when the item is not in progressionUnlockItems, which callers need to handle
    /// separately from a real rank, since ranks start at 1.
    /// </summary>
    public int GetRequiredRank(int itemID)
    {
        for (int i = 0; i < progressionUnlockItems.Length; i++)
        {
            if (progressionUnlockItems[i].itemID == itemID)
            {
                return i + 1;
            }
        }
        return -1;
    }
}
/// <summary>
/// Percent-based aiming modifiers per limb group; the Range attributes only clamp the inspector
/// sliders (0-95 for hit and crit, 0-50 for aim time) and do not limit values set from code.
/// </summary>
[Serializable]
public class AimPenalties
{
    [Tooltip("How much hit% you lose when aiming head."), Range(0, 95)]
    public int headAimPenalty;
    [Tooltip("How much crit% you gain when aiming head."), Range(0, 95)]
    public int headAimCritBonus;
    [Tooltip("How many percent longer aimtime is when aiming head."), Range(0,50)]
    public int headAimSpeedPenalty;
    [Tooltip("How much hit% you lose when aiming arm."), Range(0, 95)]
    public int armAimPenalty;
    [Tooltip("How much crit% you gain when aiming arm."), Range(0, 95)]
    public int armAimCritBonus;
    [Tooltip("How many percent longer aimtime is when aiming arm."), Range(0, 50)]
    public int armAimSpeedPenalty;
    [Tooltip("How much hit% you lose when aiming leg."), Range(0, 95)]
    public int legAimPenalty;
    [Tooltip("How much crit% you gain when aiming leg."), Range(0, 95)]
    public int legAimCritBonus;
    [Tooltip("How many percent longer aimtime is when aiming leg."), Range(0, 50)]
    public int legAimSpeedPenalty;
}
/// <summary>
/// Groups one CritEffects per limb group plus plain tuning numbers for concussion, blinding, the
/// better-criticals perk and gibbing; only the six CritEffects fields are read by this class's own
/// methods.
/// </summary>
[Serializable]
public class CritEffectTable
{
    public CritEffects torsoCritEffects;
    public CritEffects headCritEffects;
    public CritEffects eyeCritEffects;
    public CritEffects armCritEffects;
    public CritEffects legCritEffects;
    public CritEffects groinCritEffects;

    public int BetterCriticalsPerkBonusDamagePercent;
    public int concussionAimPenalty;
    public int concussionDetectionPenalty;
    public int concussionSkillPenalty;
    public int blindedAimPenalty;
    public int blindedDetectionPenalty;
    public int blindedSkillPenalty;
    [Tooltip("How many percent of non-aimed non-crit bullets will gib a random limb on death")]
    public int nonCritHitGibChance;

    /// <summary>
    /// Writes the rolled crit results through the ref parameters. A Limb not listed in the switch,
    /// such as Limb.none, leaves every argument at the caller's value. Each handled limb draws
    /// three random floats in order: damage multiplier, knock-out time, cripple time.
    /// </summary>
    public void FillCritEffects(Limb limb, ref bool ignoreArmor, ref float damageMultiplier, ref float knockDownChance, ref float knockOutChance, ref float knockOutTime , ref float crippleChance , ref float crippleTime,  ref float dropweaponChance )
    {
        switch (limb)
        {
            case Limb.torso:
                // Random.Range on floats returns a value between min and max inclusive, e.g. min
                // 1.5 and max 2.5 give any multiplier from 1.5 to 2.5; the chances and ignoreArmor
                // are copied as is.
                damageMultiplier = UnityEngine.Random.Range(torsoCritEffects.damageMultiplierMin, torsoCritEffects.damageMultiplierMax);
                knockDownChance = torsoCritEffects.knockDownChance;
                knockOutChance = torsoCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(torsoCritEffects.knockOutTimeMin, torsoCritEffects.knockOutTimeMax);
                crippleChance = torsoCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(torsoCritEffects.crippleTimeMin, torsoCritEffects.crippleTimeMax);
                ignoreArmor = torsoCritEffects.ignoreArmor;
                dropweaponChance = torsoCritEffects.dropweaponChance;
                break;
            case Limb.head:
                damageMultiplier = UnityEngine.Random.Range(headCritEffects.damageMultiplierMin, headCritEffects.damageMultiplierMax);
                knockDownChance = headCritEffects.knockDownChance;
                knockOutChance = headCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(headCritEffects.knockOutTimeMin, headCritEffects.knockOutTimeMax);
                crippleChance = headCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(headCritEffects.crippleTimeMin, headCritEffects.crippleTimeMax);
                ignoreArmor = headCritEffects.ignoreArmor;
                dropweaponChance = headCritEffects.dropweaponChance;
                break;
            case Limb.eyes:
                damageMultiplier = UnityEngine.Random.Range(eyeCritEffects.damageMultiplierMin, eyeCritEffects.damageMultiplierMax);
                knockDownChance = eyeCritEffects.knockDownChance;
                knockOutChance = eyeCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(eyeCritEffects.knockOutTimeMin, eyeCritEffects.knockOutTimeMax);
                crippleChance = eyeCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(eyeCritEffects.crippleTimeMin, eyeCritEffects.crippleTimeMax);
                ignoreArmor = eyeCritEffects.ignoreArmor;
                dropweaponChance = eyeCritEffects.dropweaponChance;
                break;
            // All four arm and hand limbs share armCritEffects, just as legs and feet share
            // legCritEffects below.
            case Limb.leftArm:
            case Limb.rightArm:
            case Limb.leftHand:
            case Limb.rightHand:
                damageMultiplier = UnityEngine.Random.Range(armCritEffects.damageMultiplierMin, armCritEffects.damageMultiplierMax);
                knockDownChance = armCritEffects.knockDownChance;
                knockOutChance = armCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(armCritEffects.knockOutTimeMin, armCritEffects.knockOutTimeMax);
                crippleChance = armCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(armCritEffects.crippleTimeMin, armCritEffects.crippleTimeMax);
                ignoreArmor = armCritEffects.ignoreArmor;
                dropweaponChance = armCritEffects.dropweaponChance;
                break;
            case Limb.leftLeg:
            case Limb.rightLeg:
            case Limb.leftFoot:
            case Limb.rightFoot:
                damageMultiplier = UnityEngine.Random.Range(legCritEffects.damageMultiplierMin, legCritEffects.damageMultiplierMax);
                knockDownChance = legCritEffects.knockDownChance;
                knockOutChance = legCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(legCritEffects.knockOutTimeMin, legCritEffects.knockOutTimeMax);
                crippleChance = legCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(legCritEffects.crippleTimeMin, legCritEffects.crippleTimeMax);
                ignoreArmor = legCritEffects.ignoreArmor;
                dropweaponChance = legCritEffects.dropweaponChance;
                break;
            case Limb.groin:
                damageMultiplier = UnityEngine.Random.Range(groinCritEffects.damageMultiplierMin, groinCritEffects.damageMultiplierMax);
                knockDownChance = groinCritEffects.knockDownChance;
                knockOutChance = groinCritEffects.knockOutChance;
                knockOutTime = UnityEngine.Random.Range(groinCritEffects.knockOutTimeMin, groinCritEffects.knockOutTimeMax);
                crippleChance = groinCritEffects.crippleChance;
                crippleTime = UnityEngine.Random.Range(groinCritEffects.crippleTimeMin, groinCritEffects.crippleTimeMax);
                ignoreArmor = groinCritEffects.ignoreArmor;
                dropweaponChance = groinCritEffects.dropweaponChance;
                break;
        }
    }

    /// <summary>
    /// Returns the shared CritEffects object itself rather than a copy, so changing its fields
    /// changes the table for every later hit; limbs not in the switch get null.
    /// </summary>
    public CritEffects GetCritEffect(Limb limb)
    {
        switch (limb)
        {
            case Limb.torso:
                return torsoCritEffects;
            case Limb.head:
                return headCritEffects;
            case Limb.eyes:
                return eyeCritEffects;
            case Limb.leftArm:
            case Limb.rightArm:
            case Limb.leftHand:
            case Limb.rightHand:
                return armCritEffects;
            case Limb.leftLeg:
            case Limb.rightLeg:
            case Limb.leftFoot:
            case Limb.rightFoot:
                return legCritEffects;
            case Limb.groin:
                return groinCritEffects;
        }
        return null;
    }
}
/// <summary>
/// One limb group's crit outcome: each min/max pair is sampled by FillCritEffects, with cripple
/// time defaulting to 60-600 and knock-out time to 10-30.
/// </summary>
[Serializable]
public class CritEffects
{
    public bool ignoreArmor;
    public float damageMultiplierMin;
    public float damageMultiplierMax;
    public float crippleChance;
    public float crippleTimeMin = 60;
    public float crippleTimeMax = 600;
    public float knockDownChance;
    public float knockOutChance;
    public float knockOutTimeMin = 10;
    public float knockOutTimeMax = 30;
    public float dropweaponChance;
}
/// <summary>
/// Bit n of enabledRaces stands for the RaceID at position n in the enum's value list, which is how
/// ValidatePerkForRace builds its mask.
/// </summary>
[Serializable]
public class PerkData
{
    public PerkID perk;
    public int cost;
    [EnumFlags]
    public RaceID enabledRaces;
}
[Serializable]
public class ProgressionData
{
    /// <summary>
    /// The tooltip lists the index that each game mode's multiplier is expected at in this array.
    /// </summary>
    [Tooltip("Multiplies xp earned from score for each gammode:\nCustom_maps = 0, \nFreeForAll=1, \nTeamDeathMatch=2, \nCaptureTheGas=3,\nSCooperative=4, \nSoloMission=5, \nTerritory=6, \nLastTeamStanding=7, \n")]
    public float[] scoreGainModifierPerMode;
    [Tooltip("Progression base XP cost of leveling up first")]
    public int baseRankCost = 200;
    [Tooltip("How much more expensive the next progression level gets.\nEach level cost this much more than the previous.\nFor example, at base cost 100 and climb 10, the first level costs 100, the second 110, the third 120 ...etc")]
    public int rankCostClimb = 20;
    public int scoreRewardEnemyKill = 10;
    /// <summary>
    /// Negative, so a team kill takes score away instead of adding it.
    /// </summary>
    public int scoreRewardTeamKill = -20;
    public int scoreRewardObjective = 50;
    [Tooltip("Score reward for healing other players. Points per HP healed. For example value 0.1 means you get 1 score per 10 HP healed")]
    public float scoreRewardHealOthers = 0.1f;
    [Tooltip("Score reward for disarming enemy traps")]
    public int scoreRewardDisarmTrap = 5;
}
