/*
 * Tracks this client's daily and weekly missions, turns gameplay events into progress and grants
 * rank XP on completion. Event methods classify a hit, kill, heal, build or capture and call
 * QueueUpdate, which applies progress at once when the master client is the player and otherwise
 * queues it for OnPhotonSerializeView to send. Receivers apply only entries that come from the
 * master client and are addressed to them. UpdateMissionProgress adds progress, grants XP through
 * Steam stats and saves the list to PlayerPrefs. FixedUpdate replaces expired missions using RNGs
 * seeded by the new expiry date, and Awake loads or creates the list once for the singleton.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionManager : MonoBehaviour
{
	/// <summary>
	/// Set in the inspector; IsGrenade and IsTrap match kill weapons against these asset IDs, so
	/// grenade and trap kills are kept out of the skill-based weapon counts.
	/// </summary>
	public ItemHolder[] grenades;

	public ItemHolder[] traps;

	private static MissionManager instance;

	/// <summary>
	/// When freshly created the layout is a daily mission at index 0 followed by three weekly
	/// missions; replaced slots keep their daily or weekly kind.
	/// </summary>
	public List<MissionData> currentMissions = new List<MissionData>();

	/// <summary>
	/// Pending updates for other players, sent at most five per serialization call in arrival
	/// order.
	/// </summary>
	private Queue<Mission_Update_Event> event_queue = new Queue<Mission_Update_Event>(100);

	/// <summary>
	/// Spare event values reused by QueueUpdate and refilled as events are sent; Awake pre-fills it
	/// with 100 entries.
	/// </summary>
	private Queue<Mission_Update_Event> event_object_pool = new Queue<Mission_Update_Event>(100);

	/// <summary>
	/// Returns null until Awake has run on some instance.
	/// </summary>
	public static MissionManager GetInstance()
	{
		return MissionManager.instance;
	}

	private void Awake()
	{
		// Only the first instance becomes the singleton and loads missions; a later instance keeps
		// empty lists.
		if (MissionManager.instance == null)
		{
			MissionManager.instance = this;
			for (int i = 0; i < 100; i++)
			{
				this.event_object_pool.Enqueue(default(Mission_Update_Event));
			}
			this.LoadMissionData();
		}
	}

	private void FixedUpdate()
	{
		DateTime utcNow = DateTime.UtcNow;
		long ticks = utcNow.Ticks;
		// Midnight UTC today; weekly expiries fall on the first Monday after today, daily ones on
		// tomorrow's midnight.
		DateTime todayUtc = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0, DateTimeKind.Utc);
		DateTime nextWeekday = MissionManager.GetNextWeekday(todayUtc.AddDays(1.0), DayOfWeek.Monday);
		// Seeding with the expiry's ticks gives the same seed, and so the same draw order, for the
		// same expiry date.
		System.Random rngGenerator = new System.Random(nextWeekday.Ticks.GetHashCode());
		for (int i = 0; i < this.currentMissions.Count; i++)
		{
			// Weekly slots are replaced first, all drawing from one shared RNG so their picks
			// differ; passing the old isDailyMission keeps each slot's kind.
			if (this.currentMissions[i].expiryDate < ticks && !this.currentMissions[i].isDailyMission)
			{
				this.currentMissions[i] = this.GenerateMission(this.currentMissions[i].isDailyMission, nextWeekday, rngGenerator);
			}
		}
		for (int j = 0; j < this.currentMissions.Count; j++)
		{
			if (this.currentMissions[j].expiryDate < ticks && this.currentMissions[j].isDailyMission)
			{
				// Each expired daily slot gets its own RNG seeded from tomorrow's midnight.
				DateTime tomorrowUtc = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0, DateTimeKind.Utc);
				tomorrowUtc = tomorrowUtc.AddDays(1.0);
				System.Random rngGenerator2 = new System.Random(tomorrowUtc.Ticks.GetHashCode());
				this.currentMissions[j] = this.GenerateMission(this.currentMissions[j].isDailyMission, tomorrowUtc, rngGenerator2);
			}
		}
	}

	public List<MissionData> GetCurrentMissions()
	{
		return this.currentMissions;
	}

	/// <summary>
	/// Returns the first mission of that type, or null if none.
	/// </summary>
	public MissionData FindMissionData(MissionType ID)
	{
		for (int i = 0; i < this.currentMissions.Count; i++)
		{
			if (this.currentMissions[i].missionType == ID)
			{
				return this.currentMissions[i];
			}
		}
		return null;
	}

	public bool IsMissionActive(MissionType ID)
	{
		for (int i = 0; i < this.currentMissions.Count; i++)
		{
			if (this.currentMissions[i].missionType == ID)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A type counts only if its expiry is strictly after the given ticks, so GenerateMission may
	/// reuse the type of an expired slot it is replacing.
	/// </summary>
	public bool IsMissionActive(MissionType ID, long expiry)
	{
		for (int i = 0; i < this.currentMissions.Count; i++)
		{
			if (this.currentMissions[i].missionType == ID && this.currentMissions[i].expiryDate > expiry)
			{
				return true;
			}
		}
		return false;
	}

	public void Damage_Event(DestructibleEntity shooter, ShotResult shot_data)
	{
		try
		{
			// Hits with no owning player are ignored; each rule below adds 1 independently, so one
			// shot can advance several missions.
			if (shooter != null && shooter.GetOwner() != null)
			{
				// Head or eyes bits count as a head shot only when the target is a unit.
				if ((shot_data.limbMask & (Limb.head | Limb.eyes)) > Limb.none && shot_data.target is UnitController)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.HeadShots, 1);
				}
				if ((shot_data.limbMask & Limb.groin) > Limb.none && shot_data.target is UnitController)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.GroinShots, 1);
				}
				if (shot_data.Cripple)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Cripples, 1);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void Death_Event(DestructibleEntity shooter, ShotResult shot_data)
	{
		try
		{
			if (shooter != null && shooter.GetOwner() != null)
			{
				// Skill-based weapon kills need a weapon asset that is neither a grenade nor a
				// trap.
				if (shot_data.weaponItemID != AssetDB.ASSET_ID_NONE)
				{
					if (AssetDB.GetInstance().FindItemData(shot_data.weaponItemID).weaponDefinition.usedSkill == Skill.HeavyWeapon && !this.IsGrenade(shot_data.weaponItemID) && !this.IsTrap(shot_data.weaponItemID))
					{
						this.QueueUpdate(shooter.GetOwner(), MissionType.Weapon_kills_heavy, 1);
					}
					if (AssetDB.GetInstance().FindItemData(shot_data.weaponItemID).weaponDefinition.usedSkill == Skill.LightWeapon && !this.IsGrenade(shot_data.weaponItemID) && !this.IsTrap(shot_data.weaponItemID))
					{
						this.QueueUpdate(shooter.GetOwner(), MissionType.Weapon_kills_light, 1);
					}
					if (AssetDB.GetInstance().FindItemData(shot_data.weaponItemID).weaponDefinition.usedSkill == Skill.Melee && !this.IsGrenade(shot_data.weaponItemID) && !this.IsTrap(shot_data.weaponItemID))
					{
						this.QueueUpdate(shooter.GetOwner(), MissionType.Weapon_kills_melee, 1);
					}
					// Grenade and trap kills are counted from the asset lists whatever the
					// weapon's skill.
					if (this.IsGrenade(shot_data.weaponItemID))
					{
						this.QueueUpdate(shooter.GetOwner(), MissionType.Weapon_kills_grenade, 1);
					}
					if (this.IsTrap(shot_data.weaponItemID))
					{
						this.QueueUpdate(shooter.GetOwner(), MissionType.Weapon_kills_traps, 1);
					}
				}
				// Kill shots also count head, groin and cripple hits under the same rules as
				// Damage_Event.
				if ((shot_data.limbMask & (Limb.head | Limb.eyes)) > Limb.none && shot_data.target is UnitController)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.HeadShots, 1);
				}
				if ((shot_data.limbMask & Limb.groin) > Limb.none && shot_data.target is UnitController)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.GroinShots, 1);
				}
				if (shot_data.Cripple)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Cripples, 1);
				}
				// A race kill counts either a unit shooter of that race or an item whose planter
				// unit is of that race.
				if ((shooter is UnitController && (shooter as UnitController).charInfo.race == RaceID.Humanoid_Robot) || (shooter is Item && (shooter as Item).planterUnit != null && (shooter as Item).planterUnit.charInfo.race == RaceID.Humanoid_Robot))
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Kills_as_race_Robot, 1);
				}
				if ((shooter is UnitController && (shooter as UnitController).charInfo.race == RaceID.Dog) || (shooter is Item && (shooter as Item).planterUnit != null && (shooter as Item).planterUnit.charInfo.race == RaceID.Dog))
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Kills_as_race_Dog, 1);
				}
				if ((shooter is UnitController && (shooter as UnitController).charInfo.race == RaceID.Valkyrie) || (shooter is Item && (shooter as Item).planterUnit != null && (shooter as Item).planterUnit.charInfo.race == RaceID.Valkyrie))
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Kills_as_race_Valkyrie, 1);
				}
				// Vehicle kills count only when the shooter entity is itself a vehicle.
				if (shooter is VehicleEntity)
				{
					this.QueueUpdate(shooter.GetOwner(), MissionType.Vehicle_kills, 1);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void Healed_Event(UnitController unit, Entity target, float pointsHealed)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				// A target that is the healer itself selects Heal_self; the float amount is
				// truncated, so 12.9 points adds 12 toward targets that GenerateMission multiplies
				// by 100.
				this.QueueUpdate(unit.GetOwner(), (target == unit) ? MissionType.Heal_self : MissionType.Heal_others, (int)pointsHealed);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void Revived_Event(UnitController unit)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Revive_teammates, 1);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void ItemDepleted_Event(UnitController unit)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Use_healing_item, 1);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void Repaired_Event(UnitController unit, Entity target, float pointsHealed)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				// Repaired points are truncated the same way as heals.
				this.QueueUpdate(unit.GetOwner(), MissionType.Repair, (int)pointsHealed);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void Build_Event(UnitController unit, Entity target)
	{
		try
		{
			// Barricade and turret are tested separately, and one call can match either.
			if (unit.GetOwner() != null && target is Barricade)
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Build_Barricades, 1);
			}
			if (unit.GetOwner() != null && target is Turret)
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Build_turrets, 1);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void DisarmEvent(UnitController unit, Entity target, Item trap)
	{
		try
		{
			// Only disarming an enemy's trap counts.
			if (unit.GetOwner() != null && GameManager.GetInstance().IsEnemy(unit, trap))
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Disarm_traps, 1);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void GasCaptured_Event(UnitController unit, Entity flag)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				// An enemy flag counts as Capture_gas, and any other flag counts as Recover_gas.
				if (GameManager.GetInstance().IsEnemy(unit, flag))
				{
					this.QueueUpdate(unit.GetOwner(), MissionType.Capture_gas, 1);
				}
				else
				{
					this.QueueUpdate(unit.GetOwner(), MissionType.Recover_gas, 1);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void KillSwitchPulled_Event(UnitController unit)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				this.QueueUpdate(unit.GetOwner(), MissionType.Capture_territory, 1);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public void QueueUpdate(PhotonPlayer player, MissionType ID, int delta)
	{
		// Progress is never recorded while a tutorial instance exists.
		if (Tutorial.GetInstance() != null)
		{
			return;
		}
		// Checks this client's mission list, not the target player's, so updates for types this
		// client lacks are dropped before they reach the network.
		if (!this.IsMissionActive(ID))
		{
			return;
		}
		// The master client applies its own progress directly; every other case is queued for
		// OnPhotonSerializeView.
		if (PhotonNetwork.isMasterClient && (object)player == (object)PhotonNetwork.player)
		{
			this.UpdateMissionProgress(ID, delta);
			return;
		}
		// Takes a pooled value if one is left, otherwise a new default one, so the queue still
		// grows past 100.
		Mission_Update_Event item = (this.event_object_pool.Count > 0) ? this.event_object_pool.Dequeue() : default(Mission_Update_Event);
		item.player = player;
		item.missionType = ID;
		item.progressDelta = delta;
		this.event_queue.Enqueue(item);
	}

	private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			// Example: with 12 events queued, three calls send 5, 5 and then 2; the count goes
			// first so the reader knows how many entries follow.
			int sentCount = Mathf.Min(5, this.event_queue.Count);
			stream.Serialize(ref sentCount);
			for (int i = 0; i < sentCount; i++)
			{
				// The field order player, mission type as int, delta must match the reading
				// branch.
				Mission_Update_Event mission_Update_Event = this.event_queue.Dequeue();
				stream.Serialize(ref mission_Update_Event.player);
				int missionTypeValue = (int)mission_Update_Event.missionType;
				stream.Serialize(ref missionTypeValue);
				stream.Serialize(ref mission_Update_Event.progressDelta);
				this.event_object_pool.Enqueue(mission_Update_Event);
			}
			return;
		}
		int receivedCount = 0;
		stream.Serialize(ref receivedCount);
		// Entries are applied only when the sender is the master client and the entry names this
		// player.
		bool fromMasterClient = info.sender != null && info.sender.Equals(PhotonNetwork.masterClient);
		for (int j = 0; j < receivedCount; j++)
		{
			PhotonPlayer photonPlayer = null;
			// Every entry is read even when skipped, which keeps the stream aligned for the next
			// one.
			stream.Serialize(ref photonPlayer);
			int mission = 0;
			stream.Serialize(ref mission);
			int progressDelta = 0;
			stream.Serialize(ref progressDelta);
			if (fromMasterClient && PhotonNetwork.player.Equals(photonPlayer))
			{
				try
				{
					this.UpdateMissionProgress((MissionType)mission, progressDelta);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
	}

	/// <summary>
	/// Applies a delta locally; called directly for the master client's own events and from
	/// OnPhotonSerializeView for received ones.
	/// </summary>
	public void UpdateMissionProgress(MissionType ID, int delta)
	{
		MissionData missionData = this.FindMissionData(ID);
		// Unknown types and completed missions ignore progress; every accepted update is saved,
		// completed or not.
		if (missionData != null && !missionData.completed)
		{
			missionData.progress += delta;
			if (missionData.progress >= missionData.targetAmount)
			{
				missionData.completed = true;
				MissionAttribute enumAttribute = Utilities.GetEnumAttribute<MissionType, MissionAttribute>(missionData.missionType);
				int rank = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank);
				int progression = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Progression);
				int levelUpCost = AssetDB.GetInstance().balanceData.GetLevelUpCost(rank);
				// The reward is a fraction of the current level-up cost: a cost of 1000 with
				// rewardXPDaily 0.25 gives 250 XP.
				int rewardXP = (int)((float)levelUpCost * ((!missionData.isDailyMission) ? enumAttribute.rewardXPWeekly : enumAttribute.rewardXPDaily));
				int newProgression = progression + rewardXP;
				// Example: progression 900 plus 250 is 1150, which reaches 1000, so progression
				// becomes 150 and rank rises by one; at most one rank is gained per completion
				// whatever the surplus.
				if (newProgression >= levelUpCost)
				{
					SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, newProgression - levelUpCost);
					SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, rank + 1);
					// Publishes the new rank as the "Rank" player custom property so it reaches
					// other clients.
					Hashtable hashtable = new Hashtable();
					hashtable.Add("Rank", rank + 1);
					PhotonNetwork.player.SetCustomProperties(hashtable, null, false);
				}
				else
				{
					SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, newProgression);
				}
				// Adds 1 to the task counter, then uploads its new value to the tasks leaderboard
				// with force update and four detail values of -1.
				SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.Tasks_completed, 1f, true);
				int[] details = new int[]
				{
					-1,
					-1,
					-1,
					-1
				};
				int tasksCompleted = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Tasks_completed);
				Steamworks.SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_Tasks, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, tasksCompleted, details, 4);
			}
			this.SaveMissionData();
		}
	}

	/// <summary>
	/// Linear scan over the inspector list, comparing asset IDs.
	/// </summary>
	private bool IsGrenade(int assetID)
	{
		for (int i = 0; i < this.grenades.Length; i++)
		{
			if (this.grenades[i].itemData.assetID == assetID)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsTrap(int assetID)
	{
		for (int i = 0; i < this.traps.Length; i++)
		{
			if (this.traps[i].itemData.assetID == assetID)
			{
				return true;
			}
		}
		return false;
	}

	private void SaveMissionData()
	{
		// The whole list is stored as one string under the key that LoadMissionData reads.
		PlayerPrefs.SetString("CurrentMissions", Utilities.StringSerializeObject<List<MissionData>>(this.currentMissions));
	}

	public void LoadMissionData()
	{
		Debug.Log("LoadMissionData");
		// Saved missions are restored as they are, expired ones included, and FixedUpdate then
		// replaces those.
		if (PlayerPrefs.HasKey("CurrentMissions"))
		{
			this.currentMissions = Utilities.StringDeSerializeObject<List<MissionData>>(PlayerPrefs.GetString("CurrentMissions"));
		}
		else
		{
			DateTime utcNow = DateTime.UtcNow;
			DateTime todayUtc = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0, DateTimeKind.Utc);
			DateTime nextWeekday = MissionManager.GetNextWeekday(todayUtc.AddDays(1.0), DayOfWeek.Monday);
			System.Random rngGenerator = new System.Random(nextWeekday.Ticks.GetHashCode());
			// Example: on a Wednesday, these three weekly missions expire at midnight UTC next
			// Monday and the daily inserted below expires at Thursday midnight.
			this.currentMissions.Add(this.GenerateMission(false, nextWeekday, rngGenerator));
			this.currentMissions.Add(this.GenerateMission(false, nextWeekday, rngGenerator));
			this.currentMissions.Add(this.GenerateMission(false, nextWeekday, rngGenerator));
			DateTime tomorrowUtc = todayUtc.AddDays(1.0);
			System.Random rngGenerator2 = new System.Random(tomorrowUtc.Ticks.GetHashCode());
			this.currentMissions.Insert(0, this.GenerateMission(true, tomorrowUtc, rngGenerator2));
			this.SaveMissionData();
		}
	}

	/// <summary>
	/// Builds one mission by drawing type, target and mode from the supplied RNG in a fixed order,
	/// so the same seed and the same active missions give the same result.
	/// </summary>
	private MissionData GenerateMission(bool isDailyMission, DateTime expiryDate, System.Random random)
	{
		Debug.Log(string.Concat(new object[]
		{
			"GenerateMission ",
			isDailyMission ? "daily" : "weekly",
			" expiry: ",
			expiryDate.Ticks,
			" ",
			expiryDate.ToString()
		}));
		MissionData missionData = new MissionData();
		missionData.isDailyMission = isDailyMission;
		missionData.expiryDate = expiryDate.Ticks;
		MissionType missionType;
		do
		{
			// Casts an index below the enum value count, so MissionType values must run from zero
			// without gaps; it draws again while that type is active and unexpired.
			missionType = (MissionType)(random.Next() % Utilities.GetEnumValues<MissionType>().Length);
		}
		while (this.IsMissionActive(missionType, DateTime.UtcNow.Ticks));
		missionData.missionType = missionType;
		MissionAttribute enumAttribute = Utilities.GetEnumAttribute<MissionType, MissionAttribute>(missionData.missionType);
		if (isDailyMission)
		{
			missionData.targetAmount = Utilities.PseudoRandomRange(random, enumAttribute.dailyAmountRangeMin, enumAttribute.dailyAmountRangeMax);
		}
		else
		{
			missionData.targetAmount = Utilities.PseudoRandomRange(random, enumAttribute.weeklyAmountRangeMin, enumAttribute.weeklyAmountRangeMax);
		}
		switch (missionData.missionType)
		{
		case MissionType.Heal_self:
		case MissionType.Heal_others:
		case MissionType.Repair:
			// Heal and repair targets are in points: a range pick of 5 becomes 500, to match the
			// point deltas from Healed_Event and Repaired_Event.
			missionData.targetAmount *= 100;
			break;
		case MissionType.Die_less_than:
		{
			GameStyleID[] dieLessThanStyles = new GameStyleID[]
			{
				GameStyleID.FreeForAll,
				GameStyleID.TeamDeathMatch
			};
			// Die_less_than uses one of two game styles, stored in paramB for GetDescriptionText.
			missionData.paramB = (int)dieLessThanStyles[Utilities.PseudoRandomRange(random, 0, dieLessThanStyles.Length)];
			break;
		}
		case MissionType.Win_matches:
		case MissionType.Play_matches:
		{
			GameStyleID[] matchStyles = new GameStyleID[]
			{
				GameStyleID.CaptureTheGas,
				GameStyleID.Cooperative,
				GameStyleID.FreeForAll,
				GameStyleID.LastTeamStanding,
				GameStyleID.TeamDeathMatch,
				GameStyleID.Territory
			};
			// Match missions use one of six game styles, stored in paramB the same way.
			missionData.paramB = (int)matchStyles[Utilities.PseudoRandomRange(random, 0, matchStyles.Length)];
			break;
		}
		}
		return missionData;
	}

	public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
	{
		// Example: a Wednesday start and Monday as the day give (1 - 3 + 7) % 7 = 5 days ahead; a
		// start already on that day returns itself, which is why callers pass tomorrow.
		int daysAhead = (int)(day - start.DayOfWeek + 7) % 7;
		return start.AddDays(daysAhead);
	}
}
