/*
 * Turns gameplay events into Steam stat and achievement updates for whichever player earned them,
 * and keeps a local cache of the current user's Steam stats. Awake requests stats, and
 * OnUserStatsReceived fills achievementCache and statCache, which every later write depends on.
 * The event handlers call QueueStatUpdate or QueueAchievementUpdate. These write to Steam at once
 * when the local master client earned the event. Otherwise they queue a Stat_Update_Event, which
 * OnPhotonSerializeView sends and which the receiving client checks before applying.
 * StatTypeAttribute on each SteamStatID decides whether a stat is read and written as an int or a
 * float.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SteamAchievements : MonoBehaviour
{
	/// <summary>
	/// Steamworks keeps this callback only while the handle is referenced, so it is stored in a
	/// field rather than a local.
	/// </summary>
	protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_UserStatsReceived;
	/// <summary>
	/// False until a successful UserStatsReceived callback for this app; every write path checks it
	/// so Steam is never written before stats are loaded.
	/// </summary>
	public bool statsValid;
	/// <summary>
	/// Both caches are indexed by the enum's integer value, so each value of SteamAchievementID and
	/// SteamStatID must lie between 0 and the member count minus one.
	/// </summary>
	public bool[] achievementCache;
	public float[] statCache;
	public ItemHolder shiv, plunger, axe,bow,quadraboom;
	/// <summary>
	/// event_queue holds updates waiting to go over the network, and event_object_pool holds spare
	/// entries that the queue functions reuse.
	/// </summary>
	private Queue<Stat_Update_Event> event_queue = new Queue<Stat_Update_Event>(100), event_object_pool = new Queue<Stat_Update_Event>(100);

	private static SteamAchievements instance;
	public static SteamAchievements GetInstance() { return instance; }

	/// <summary>
	/// Fixed leaderboard handles, one per game mode, built from numeric values rather than returned
	/// by a lookup.
	/// </summary>
	public static Steamworks.SteamLeaderboard_t leaderboard_CTG = new Steamworks.SteamLeaderboard_t(3094622);
	public static Steamworks.SteamLeaderboard_t leaderboard_FFA = new Steamworks.SteamLeaderboard_t(3094616);
	public static Steamworks.SteamLeaderboard_t leaderboard_LTS = new Steamworks.SteamLeaderboard_t(3094624);
	public static Steamworks.SteamLeaderboard_t leaderboard_TDM = new Steamworks.SteamLeaderboard_t(3094621);
	public static Steamworks.SteamLeaderboard_t leaderboard_Territory = new Steamworks.SteamLeaderboard_t(3094623);
	public static Steamworks.SteamLeaderboard_t leaderboard_Tasks = new Steamworks.SteamLeaderboard_t(3094625);

	/// <summary>
	/// Only the first instance registers as the singleton. Each instance still creates its own
	/// callback and issues a stats request.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
            instance = this;
			statsValid = false;
        }

		bool initialized = SteamManager.Initialized;

		m_UserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
		bool result = Steamworks.SteamUserStats.RequestCurrentStats();
	}

	private void Start()
	{
		// Pre-fills the pool so that the first 100 queued events need no new allocation. When the
		// pool is empty, the queue functions create a new entry instead.
		for (int i = 0; i < 100; i++)
			event_object_pool.Enqueue(new Stat_Update_Event());

		// Issues a leaderboard lookup by name for each game mode.
		Steamworks.SteamUserStats.FindLeaderboard("CaptureTheGas");
		Steamworks.SteamUserStats.FindLeaderboard("FreeForAll");
		Steamworks.SteamUserStats.FindLeaderboard("LastTeamStanding");
		Steamworks.SteamUserStats.FindLeaderboard("TaskMastery");
		Steamworks.SteamUserStats.FindLeaderboard("TeamDeathMatch");
		Steamworks.SteamUserStats.FindLeaderboard("Territory");
	}

	private void Update() {
		// Empties the per-frame bazooka counter, so Death_Event only counts quadraboom kills
		// reported within one frame.
		bazooka_kills.Clear();
	}

	private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
	{
		if (!SteamManager.Initialized) { return; }


		// The callback also fires for other games' stats, so only results for this app ID are
		// used.
		if (Steamworks.SteamUtils.GetAppID().m_AppId == pCallback.m_nGameID)
		{
			if (pCallback.m_eResult == Steamworks.EResult.k_EResultOK)
			{
				statsValid = true;
				// Arrays are rebuilt on each successful callback, so a later call to ResetStats
				// followed by RequestCurrentStats refreshes them here. Index 0 for None is left
				// false or 0.
				achievementCache = new bool[Utilities.GetEnumValues<SteamAchievementID>().Length];
				foreach (SteamAchievementID achievement in Utilities.GetEnumValues<SteamAchievementID>())
				{
					if (achievement == SteamAchievementID.None) { continue; }

					bool a = false;
					Steamworks.SteamUserStats.GetAchievement(achievement.ToString(), out a);
					achievementCache[(int)achievement] = a;
				}

				statCache = new float[Utilities.GetEnumValues<SteamStatID>().Length];
				foreach (SteamStatID stat in Utilities.GetEnumValues<SteamStatID>())
				{ 
					if (stat == SteamStatID.None) { continue; }

					// INT stats come back from Steam as int and are stored as float; FLOAT and AVG
					// stats are read as float.
					if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.INT)
					{
						Steamworks.SteamUserStats.GetStat(stat.ToString(), out int a);
						statCache[(int)stat] = a;
					}
					if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.FLOAT)
					{
						Steamworks.SteamUserStats.GetStat(stat.ToString(), out float a);
						statCache[(int)stat] = a;
					}
					if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.AVG)
					{
						Steamworks.SteamUserStats.GetStat(stat.ToString(), out float a);
						statCache[(int)stat] = a;
					}
				}

				// The loaded rank is published as a Photon custom player property, so other
				// clients can read it without Steam.
				int rank = (int)GetSteamStatValue(SteamStatID.Rank);

				ExitGames.Client.Photon.Hashtable value = new ExitGames.Client.Photon.Hashtable
				{
					{ "Rank", rank }
				};

				PhotonNetwork.player.SetCustomProperties(value);
			}
			else { Debug.Log("RequestStats - failed, " + pCallback.m_eResult); Steamworks.SteamUserStats.RequestCurrentStats(); } //keep trying!
		}
	}

	/// <summary>
	/// Counts leg cripples and kicks from non-fatal hits. A null shooter or an ownerless shooter,
	/// such as an environmental source, credits nobody.
	/// </summary>
	public void Damage_Event(DestructibleEntity shooter, ShotResult shot_data) {

		try
		{

			if (shooter != null && shooter.GetOwner() != null)
			{

				// A cripple counts only when the hit mask includes at least one leg or foot limb.
				if (shot_data.Cripple && (shot_data.limbMask & (Limb.leftLeg | Limb.rightLeg | Limb.leftFoot | Limb.rightFoot)) > (Limb)0)
				{

					QueueStatUpdate(shooter.GetOwner(), SteamStatID.Cripples_Leg, 1);
				}
				// A hit counts as a kick when the weapon's asset ID equals the shooter's pushKick
				// item.
				if (shooter is UnitController unitController && unitController.inventory.pushKick.itemData.assetID == shot_data.weaponItemID)
				{

					QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kicks, 1);
				}
			}
		} catch(Exception e)
		{
			Debug.LogException(e);
		}
	}
	/// <summary>
	/// Credits the killer with kill stats and the victim with death stats. The killer part needs an
	/// owner and an enemy relationship, while the victim part runs even when the shooter is null.
	/// An exception in any step is logged and skips the remaining steps for that death.
	/// </summary>
	public void Death_Event(DestructibleEntity shooter, ShotResult shot_data) {
		try {
			if (shooter != null && shooter.GetOwner() != null)
			{
				if (GameManager.GetInstance().IsEnemy(shooter, shot_data.target))
				{

					QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_Total, 1);
					if(shot_data.weaponItemID == shiv.itemData.assetID) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_Shiv, 1); }
					if (shot_data.weaponItemID == plunger.itemData.assetID) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_Plunger, 1); }
					if (shot_data.weaponItemID == axe.itemData.assetID) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_Axe, 1); }
					if (shot_data.damageType == GameDamageType.Explosion) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_explosion, 1); }
					if((shot_data.limbMask & (Limb.eyes | Limb.head)) > 0) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_headshots, 1); }
					if (shot_data.damageType == GameDamageType.Fire) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_fire, 1); }
					if (shooter is VehicleEntity) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_by_car, 1); }
					if (shooter is UnitController unit && unit.charInfo.race == RaceID.Humanoid_Robot) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_as_robot, 1); }
					// A crotch gib counts only when the victim's armor death effect for this
					// damage type replaces the groin mesh.
					if(shot_data.target is UnitController && (shot_data.limbMask & Limb.groin) > 0)
					{
						DeathFX dFX = ((UnitController)shot_data.target).shownEquipedArmor.GetActiveInstance().armorModelProperties.GetDeathFX(shot_data.visualDamageType, shot_data.Critical);
						DeathLimbFX limbFX = dFX.GetLimbEffect(Limb.groin);

						if (limbFX != null && limbFX.swapLimbMesh) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_crotch_gib, 1); }
					}
					// Counts bow kills that used plunger ammo, matched by comparing ammoItemID
					// with the plunger's asset ID.
					if(shot_data.weaponItemID == bow.itemData.assetID && shot_data.ammoItemID == plunger.itemData.assetID) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kills_bow_plunger, 1); }
					if (shot_data.Cripple && (shot_data.limbMask & (Limb.leftLeg | Limb.rightLeg | Limb.leftFoot | Limb.rightFoot)) > (Limb)0) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Cripples_Leg, 1); }
					if (shooter is UnitController unitController && unitController.inventory.pushKick.itemData.assetID == shot_data.weaponItemID) { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Kicks, 1); }
					if ((shot_data.limbMask & (Limb.eyes | Limb.head)) > (Limb)0 && shot_data.target is UnitController target_unit && target_unit.charInfo.race == RaceID.Humanoid_Robot) {
						QueueAchievementUpdate(shooter.GetOwner(), SteamAchievementID.Compute_THIS); }

					if(shot_data.weaponItemID == quadraboom.itemData.assetID)
					{
						// Counts quadraboom kills per shooter view ID within the frame. The first
						// kill stores 1 without a check, the third reaches 3 and queues
						// Bazooka_Bachelor, and the sixth queues Master as well as Bachelor again.
						// GrantAchievement's cache keeps repeats from writing twice.
						if (bazooka_kills.ContainsKey(shooter.photonView.viewID))
						{
							int i = (bazooka_kills[shooter.photonView.viewID] += 1);
							if (i >= 3) { QueueAchievementUpdate(shooter.GetOwner(), SteamAchievementID.Bazooka_Bachelor); }
							if (i >= 6) { QueueAchievementUpdate(shooter.GetOwner(), SteamAchievementID.Bazooka_Master); }
							if (i >= 10) { QueueAchievementUpdate(shooter.GetOwner(), SteamAchievementID.Bazooka_God); }
						}
						else
						{
							bazooka_kills.Add(shooter.photonView.viewID, 1);
						}
					}

					// Adds a per-mode kill; game styles not listed here get only the generic kill
					// stats.
					switch (GameManager.GetInstance().serverConfig.gameStyle)
					{
						case GameStyleID.FreeForAll: { QueueStatUpdate(shooter.GetOwner(), SteamStatID.FFA_kills, 1);break; }
						case GameStyleID.TeamDeathMatch: { QueueStatUpdate(shooter.GetOwner(), SteamStatID.TDM_kills, 1);break; }
						case GameStyleID.LastTeamStanding: { QueueStatUpdate(shooter.GetOwner(), SteamStatID.LTS_kills, 1); break; }
						case GameStyleID.CaptureTheGas: { QueueStatUpdate(shooter.GetOwner(), SteamStatID.CTG_kills, 1); break; }
						case GameStyleID.Territory: { QueueStatUpdate(shooter.GetOwner(), SteamStatID.Territory_kills, 1); break; }
					}
				}
			}
			if (shot_data.target.GetOwner() != null)
			{

				// A trap death counts only when the weapon item's trap attack uses the Traps
				// skill; weaponItemID 0 is skipped before the asset lookup.
				if (shot_data.TrapExplosion && shot_data.weaponItemID != 0 && AssetDB.GetInstance().FindItemData(shot_data.weaponItemID).trapProperties.trapAttackMode.usedSkill == Skill.Traps){
					QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.Deaths_Traps, 1);
				}

				switch (GameManager.GetInstance().serverConfig.gameStyle)
				{
					case GameStyleID.FreeForAll: { QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.FFA_deaths, 1); break; }
					case GameStyleID.TeamDeathMatch: { QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.TDM_deaths, 1); break; }
					case GameStyleID.LastTeamStanding: { QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.LTS_deaths, 1); break; }
					case GameStyleID.CaptureTheGas: { QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.CTG_deaths, 1); break; }
					case GameStyleID.Territory: { QueueStatUpdate(shot_data.target.GetOwner(), SteamStatID.Territory_deaths, 1); break; }
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);}
	}
	/// <summary>
	/// A disarm counts only when the trap belongs to an enemy of the unit.
	/// </summary>
	public void DisarmEvent(UnitController unit, Entity target, Item trap) {
		try { 
		if (unit.GetOwner() != null)
		{
			if (GameManager.GetInstance().IsEnemy(unit, trap))
			{
					QueueStatUpdate(unit.GetOwner(), SteamStatID.Disarm_Success, 1);
			}
		} } catch (Exception e) { Debug.LogException(e); }
	}
	public void Healed_Event(UnitController unit, Entity target, float pointsHealed)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				// Healing adds pointsHealed, not 1, so these stats hold totals of healed points.
				QueueStatUpdate(unit.GetOwner(), unit == target ? SteamStatID.Points_healed_self : SteamStatID.Points_healed_others, pointsHealed);
			}
			if (unit.GetOwner() != null && unit != target)
			{
				if (GameManager.GetInstance().IsEnemy(unit, target)) { QueueStatUpdate(unit.GetOwner(), SteamStatID.Points_healed_enemies, pointsHealed); }
			}

			// Dog healing of others counts whatever the owner is, because this check does not test
			// GetOwner.
			if(unit.charInfo.race == RaceID.Dog && unit != target) { QueueStatUpdate(unit.GetOwner(), SteamStatID.Points_healed_dog, pointsHealed); }
		}
		catch (Exception e) { Debug.LogException(e); }
	}
	public void Build_Event(UnitController unit, Entity target)
	{
		try
		{
			if (unit.GetOwner() != null)
			{
				if (target is Barricade) { QueueStatUpdate(unit.GetOwner(), SteamStatID.Deployed_Barricades, 1); }
				if (target is Turret) { QueueStatUpdate(unit.GetOwner(), SteamStatID.Deployed_Turrets, 1); }
			}
		}
		catch (Exception e) { Debug.LogException(e); }
	}

	/// <summary>
	/// On the master client, the local player's achievement is granted at once. Every other case
	/// goes to the network queue for the player's own client to apply.
	/// </summary>
	void QueueAchievementUpdate(PhotonPlayer player, SteamAchievementID ID)
	{
		if (PhotonNetwork.isMasterClient && player == PhotonNetwork.player)
		{
			GrantAchievement(ID.ToString());
		}
		else
		{
			// statID None and delta 0 mark the entry as an achievement; OnPhotonSerializeView
			// tells stats from achievements by whether achievementID is None.
			Stat_Update_Event evt = event_object_pool.Count > 0 ? event_object_pool.Dequeue() : new Stat_Update_Event();

			evt.player = player;
			evt.statID = SteamStatID.None;
			evt.achievementID = ID;
			evt.statValueDelta = 0f;

			event_queue.Enqueue(evt);
		}
	}
	void QueueStatUpdate(PhotonPlayer player, SteamStatID ID, float delta)
	{
		// No stats are recorded while a Tutorial instance exists.
		if (Tutorial.GetInstance() != null) { return; }
		if (PhotonNetwork.isMasterClient && player == PhotonNetwork.player)
		{
			UpdateSteamStats(ID.ToString(), delta);
		}
		else
		{
			Stat_Update_Event evt = event_object_pool.Count > 0 ? event_object_pool.Dequeue() : new Stat_Update_Event();
			
			evt.player = player;
			evt.statID = ID;
			evt.achievementID = SteamAchievementID.None;
			evt.statValueDelta = delta;
            
            event_queue.Enqueue(evt);
		}
	}
	/// <summary>
	/// Writer and reader must handle fields in the same order: count, player, the is_stat flag, the
	/// ID name, then the delta only for stats.
	/// </summary>
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			// At most five events go out per serialization call; the rest wait in the queue for
			// later calls. For example, 12 queued events are sent as 5, 5 and 2.
			int max_events_size = Mathf.Min(5, event_queue.Count);
			stream.Serialize(ref max_events_size);
			for (int i = 0; i < max_events_size; i++)
			{
				Stat_Update_Event evt = event_queue.Dequeue();
				stream.Serialize(ref evt.player);

				bool is_stat = evt.achievementID == SteamAchievementID.None;
				stream.Serialize(ref is_stat);
				string ID_STR;
				if (is_stat) { ID_STR = evt.statID.ToString(); }
				else { ID_STR = evt.achievementID.ToString(); }

				stream.Serialize(ref ID_STR);
				if (is_stat) { stream.Serialize(ref evt.statValueDelta); }

				// The sent entry goes back to the pool for the queue functions to reuse.
				event_object_pool.Enqueue(evt);
			}
		}
		else
		{
			int count = 0;
			stream.Serialize(ref count);
			for (int i = 0; i < count; i++)
			{
				PhotonPlayer player = null;
				// Every field is read even if the entry is then rejected, so the stream stays
				// aligned for the next entry.
				stream.Serialize(ref player);

				bool is_stat = false;
				stream.Serialize(ref is_stat);
				string ID_STR = null;
				stream.Serialize(ref ID_STR);

				float delta = 0;
				if (is_stat) { stream.Serialize(ref delta);}

				// An update is applied only if the master client sent it, it names a real stat or
				// achievement with a finite delta, it targets this client's own player, and stats
				// are loaded.
				bool from_host = info.sender != null && info.sender.Equals(PhotonNetwork.masterClient);
				bool well_formed = is_stat ? IsKnownStatUpdate(ID_STR, delta) : IsKnownAchievement(ID_STR);

				if (from_host && well_formed && PhotonNetwork.player.Equals(player) && statsValid)
				{
					try
					{
						if (is_stat) { UpdateSteamStats(ID_STR, delta); }
						else {
							GrantAchievement(ID_STR); }
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}

	/// <summary>
	/// Enum.TryParse also accepts numeric strings and comma-joined names, so the ToString
	/// comparison keeps only an exact member name. For example, "3" may parse, but its ToString is
	/// a name or "3" of an undefined value, which IsDefined then rejects.
	/// </summary>
	private static bool IsKnownStatUpdate(string statIDstr, float delta)
	{
		if (float.IsNaN(delta) || float.IsInfinity(delta)) { return false; }
		return !string.IsNullOrEmpty(statIDstr) && Enum.TryParse(statIDstr, out SteamStatID statID)
			&& Enum.IsDefined(typeof(SteamStatID), statID) && statID != SteamStatID.None && statID.ToString() == statIDstr;
	}
	private static bool IsKnownAchievement(string achievementIDstr)
	{
		return !string.IsNullOrEmpty(achievementIDstr) && Enum.TryParse(achievementIDstr, out SteamAchievementID achievementID)
			&& Enum.IsDefined(typeof(SteamAchievementID), achievementID) && achievementID != SteamAchievementID.None && achievementID.ToString() == achievementIDstr;
	}

	/// <summary>
	/// Parses the name into an index; callers must pass an exact SteamAchievementID name or
	/// Enum.Parse throws.
	/// </summary>
	public void GrantAchievement(string achievementIDstr)
	{
		if (!statsValid) { return; }
		SteamAchievementID achievementID = (SteamAchievementID)Enum.Parse(typeof(SteamAchievementID), achievementIDstr);

		if(achievementCache != null)
		{
			// The cache is marked before the Steam call, so later grants of the same achievement
			// skip SetAchievement and StoreStats.
			if(!achievementCache[(int)achievementID])
			{
				achievementCache[(int)achievementID] = true;
				Steamworks.SteamUserStats.SetAchievement(achievementIDstr);
				Steamworks.SteamUserStats.StoreStats();
			}
		}
	}
	/// <summary>
	/// Adds a delta to the cached value and writes the new total to Steam. For INT stats, the int
	/// value sent truncates the old value and the delta separately, so a cached 2.0 plus 1.7 sends
	/// 3 while the cache holds 3.7.
	/// </summary>
	public void UpdateSteamStats(string statIDstr, float valueDelta, bool storeStats = true)
	{
		if (statCache == null) { return; }
		if (!statsValid) { return; }

		SteamStatID statID = (SteamStatID)Enum.Parse(typeof(SteamStatID), statIDstr);
		float value = statCache[(int)statID];

		statCache[(int)statID] = value + valueDelta;

		if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(statID, false).type == SteamStatType.INT)
		{
			Steamworks.SteamUserStats.SetStat(statIDstr, (int)value + (int)valueDelta);
		}
		else
			Steamworks.SteamUserStats.SetStat(statIDstr, value+valueDelta);

		Steamworks.SteamUserStats.StoreStats();
	}
	/// <summary>
	/// Same arithmetic as the string overload. Passing storeStats false lets a caller set several
	/// stats and then store them once.
	/// </summary>
	public void UpdateSteamStats(SteamStatID statID, float delta, bool storeStats = true)
	{
		if (statCache == null) { return; }
		if (!statsValid) { return; }

		float value = statCache[(int)statID];

		statCache[(int)statID] = value + delta;

		if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(statID, false).type == SteamStatType.INT)
		{
			Steamworks.SteamUserStats.SetStat(statID.ToString(), (int)value + (int)delta);
		}
		else
			Steamworks.SteamUserStats.SetStat(statID.ToString(), value + delta);

		if(storeStats)
			Steamworks.SteamUserStats.StoreStats();
	}
	/// <summary>
	/// Reads statCache without a null check, so it needs a prior successful stats callback.
	/// </summary>
	public float GetSteamStatValue(SteamStatID statID)
	{
		return statCache[(int)statID];
	}
	/// <summary>
	/// Writes an absolute value instead of a delta; INT stats are truncated toward zero when sent.
	/// </summary>
	public void SetSteamStatValue(SteamStatID statID, float newValue)
	{
		Debug.Log("SetSteamStatValue " + statID + "  to " + newValue);
		if (statCache == null) { return; }
		if (!statsValid) { return; }

		statCache[(int)statID] = newValue;

		if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(statID, false).type == SteamStatType.INT)
		{
			Steamworks.SteamUserStats.SetStat(statID.ToString(), (int)newValue);
		}
		else
			Steamworks.SteamUserStats.SetStat(statID.ToString(), newValue);

		Steamworks.SteamUserStats.StoreStats();
	}
	public void ResetStats()
	{
		// Clears achievements one by one and zeroes each stat by its declared type, then stores.
		// RequestCurrentStats then triggers OnUserStatsReceived, which reloads both caches.
		bool success = Steamworks.SteamUserStats.ResetAllStats(true);

		foreach (SteamAchievementID achievement in Utilities.GetEnumValues<SteamAchievementID>())
		{
			if (achievement == SteamAchievementID.None) { continue; }
			Steamworks.SteamUserStats.ClearAchievement(achievement.ToString());
		}

		statCache = new float[Utilities.GetEnumValues<SteamStatID>().Length];
		foreach (SteamStatID stat in Utilities.GetEnumValues<SteamStatID>())
		{
			if (stat == SteamStatID.None) { continue; }
			if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.INT)
			{
				Steamworks.SteamUserStats.SetStat(stat.ToString(), 0);
			}
			if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.FLOAT)
			{
				Steamworks.SteamUserStats.SetStat(stat.ToString(), 0f);
			}
			if (Utilities.GetEnumAttribute<SteamStatID, StatTypeAttribute>(stat, false).type == SteamStatType.AVG)
			{
				Steamworks.SteamUserStats.SetStat(stat.ToString(), 0f);
			}
		}

		Steamworks.SteamUserStats.StoreStats();
		Steamworks.SteamUserStats.RequestCurrentStats();
	}

	/// <summary>
	/// Keyed by the shooter's photon view ID and counting quadraboom kills in the current frame;
	/// Update clears it.
	/// </summary>
	Dictionary<int, int> bazooka_kills = new Dictionary<int, int>(100);
}

/// <summary>
/// Put on each SteamStatID member and read through Utilities.GetEnumAttribute to decide whether the
/// stat is read and written as an int or a float.
/// </summary>
public class StatTypeAttribute : Attribute
{
	public SteamStatType type;
	public StatTypeAttribute(SteamStatType type)
	{
		this.type = type;
	}
}
/// <summary>
/// One pending network update. Stats carry statID and statValueDelta, and achievements carry
/// achievementID with statID None.
/// </summary>
public struct Stat_Update_Event
{
	public PhotonPlayer player;
	public SteamAchievementID achievementID;
	public SteamStatID statID;
	public float statValueDelta;

	public Stat_Update_Event(PhotonPlayer player, SteamAchievementID achievementID)
	{
		this.player = player;
		this.achievementID = achievementID;
		this.statID = SteamStatID.None;
		this.statValueDelta = 0;
	}
	public Stat_Update_Event(PhotonPlayer player, SteamStatID statID, float valueDelta)
	{
		this.player = player;
		this.achievementID = SteamAchievementID.None;
		this.statID = statID;
		this.statValueDelta = valueDelta;
	}
}
