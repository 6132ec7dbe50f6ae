// Start: the balance data that the menu scene's AssetDB and the GameManager prefab's game mechanics hold in Unity's data, in its plainest working form:
// one race per RaceID (every race with hands, wearing the shipped default body, with the shipped unarmed attack and push kick),
// one entry per perk, twenty empty rank unlocks, one score modifier per game mode, and plain aim, crit and detection tables.
using System;
using UnityEngine;

namespace Start
{
	public static class Balance
	{
		// The asset id of the one default body item that Items_MP.txt lists.
		public const int DefaultBodyID = 0x00010001;
		// The unarmed attack (both melee attacks) and the push kick that Items_MP.txt lists.
		public const int UnarmedID = 0x00010002, PushKickID = 0x00010003;
		// The passenger body that Items_MP.txt lists under the fixed id that the code loads.
		public const int PassengerBodyID = unchecked((int)0xF01E6390);

		public static void Fill(BalanceData data)
		{
			RaceID[] races = (RaceID[])Enum.GetValues(typeof(RaceID));
			data.raceStatData = new Race[races.Length];
			for (int i = 0; i < races.Length; i++)
			{
				RaceID id = races[i];
				Race race = new Race(id, id == RaceID.Human, 1000, Stats(), DefaultBodyID, UnarmedID, UnarmedID, PushKickID,
					id == RaceID.Humanoid_Robot ? Skill.Repair : Skill.Medicine,
					new Color(0.8f, 0.6f, 0.5f), new Color(0.3f, 0.2f, 0.1f), new Color(0.2f, 0.4f, 0.8f),
					4f, 6f, 1.5f, 2.5f);
				race.name = id.ToString();
				race.canCrouch = true;
				race.hasHands = true;
				data.raceStatData[i] = race;
			}

			PerkID[] perks = (PerkID[])Enum.GetValues(typeof(PerkID));
			data.perkData = new PerkData[perks.Length];
			for (int i = 0; i < perks.Length; i++)
				data.perkData[i] = new PerkData { perk = perks[i], cost = Perks.IsVice(perks[i]) ? -100 : 200, enabledRaces = (RaceID)((1 << races.Length) - 1) };

			data.progressionUnlockItems = new ItemRef[20];
			for (int i = 0; i < data.progressionUnlockItems.Length; i++) data.progressionUnlockItems[i] = new ItemRef(0, 0f);
			data.progressionBalance = new ProgressionData();
			data.progressionBalance.scoreGainModifierPerMode = new float[Enum.GetValues(typeof(GameStyleID)).Length];
			for (int i = 0; i < data.progressionBalance.scoreGainModifierPerMode.Length; i++) data.progressionBalance.scoreGainModifierPerMode[i] = 1f;

			data.aimPenaltiesAndBonuses = new AimPenalties { headAimPenalty = 30, headAimCritBonus = 30, headAimSpeedPenalty = 20,
				armAimPenalty = 15, armAimCritBonus = 10, armAimSpeedPenalty = 10, legAimPenalty = 15, legAimCritBonus = 10, legAimSpeedPenalty = 10 };
			data.critTable = new CritEffectTable { torsoCritEffects = Crit(), headCritEffects = Crit(), eyeCritEffects = Crit(), armCritEffects = Crit(),
				legCritEffects = Crit(), groinCritEffects = Crit(), BetterCriticalsPerkBonusDamagePercent = 25, concussionAimPenalty = 20,
				concussionDetectionPenalty = 20, concussionSkillPenalty = 20, blindedAimPenalty = 40, blindedDetectionPenalty = 40, blindedSkillPenalty = 20,
				nonCritHitGibChance = 10 };
			// Full effect up close, none at the far end.
			data.sneakDetetionDistanceModifierCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
			data.damageFadeOffCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.5f));
			data.closeRangeInaccuracyCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		}

		private static AllStats Stats()
		{
			return new AllStats
			{
				meleeSpeed = Percent(), meleeAccuracy = Percent(), lightWeaponSpeed = Percent(), lightWeaponAccuracy = Percent(),
				heavyWeaponSpeed = Percent(), heavyWeaponAccuracy = Percent(), rangedDamage = new StatBounds(0f, 5f, 5),
				maxHP = new StatBounds(100f, 10f, 5), regenHPRate = new StatBounds(1f, 0.5f, 5), limbRegenRate = new StatBounds(1f, 0.5f, 5),
				dodgeChance = new StatBounds(10f, 5f, 5), kineticResistance = new StatBounds(0f, 5f, 5), explosionResistance = new StatBounds(0f, 5f, 5),
				fireResistance = new StatBounds(0f, 5f, 5), energyResistance = new StatBounds(0f, 5f, 5), knockDownResistance = Percent(),
				knockOutResistance = Percent(), movementSpeed = Percent(), carryWeight = new StatBounds(30f, 5f, 5), stealth = Percent(),
				detection = Percent(), trapsSkill = Percent(), medicineSkill = Percent(), mechanicsSkill = Percent()
			};
		}

		private static StatBounds Percent() { return new StatBounds(50f, 5f, 5); }

		private static CritEffects Crit() { return new CritEffects { damageMultiplierMin = 1.5f, damageMultiplierMax = 2f, crippleChance = 20, knockDownChance = 20, knockOutChance = 10, dropweaponChance = 10 }; }
	}
}
