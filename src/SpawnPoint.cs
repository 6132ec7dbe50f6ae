/*
 * Spawn marker entity that places new or respawned units on a ring of ground positions around
 * itself. Each candidate position advances the shared spawnPosCounter. The counter sets the ring
 * angle in 30-degree steps and, every twelve steps, a larger radius. Update rewinds the counter
 * after five idle seconds. A candidate must lie on the team's nav graph and be reachable and
 * visible from the ground point below the marker. Map data, saved state and cleanup set the type,
 * team, role, override character and enabled flag.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SpawnPoint : Entity
{
	public SpawnType type = SpawnType.Team;
	public string roleSpawnCharacterOverwriteRef = null;
	public int territoryIndex = 0;
	public int spawnCount = 0;
	/// <summary>
	/// Ring step shared by GetNextSpawnPosition and the radius calculation; it advances once per
	/// candidate tried, not once per spawn.
	/// </summary>
	internal int spawnPosCounter = 0;
	private float idleTimer = 0f;

	public float proximityCheckDistance = 0f;
	/// <summary>
	/// Enabled flag as loaded from map data, restored by CleanUpEntity.
	/// </summary>
	private bool originalEnabledState = true;
	public bool isSpawnEnabled = true;

	public enum SpawnType
	{
		Team,
		TeamRole,
		Wave,
		Territory
	}

	private void Update()
	{
		// After five seconds without a spawn the ring restarts at the first angle and smallest
		// radius; while the counter is already zero the timer just keeps growing.
		idleTimer += Time.deltaTime;
		if(idleTimer > 5f)
			if(spawnPosCounter > 0)
			{
				spawnPosCounter = 0;
				idleTimer = 0f;
			}
	}

	public UnitController SpawnPlayerCharacter(int ownerID, int charIndex, CharacterData charInfo)
	{
		spawnCount++;
		idleTimer = 0f;

		// A TeamRole point with a non-empty override spawns that map character definition instead
		// and records the choice in the GameManager for this owner and slot.
		if(type == SpawnType.TeamRole)
			if(roleSpawnCharacterOverwriteRef != null && roleSpawnCharacterOverwriteRef.Length > 0)
			{
				GameManager gm = GameManager.GetInstance();
				charInfo = gm.GetCurrentMapData().GetCharacterDefinition(roleSpawnCharacterOverwriteRef);
				gm.OverrideCharacterInfo(ownerID, charIndex, charInfo);
			}

		// The division is done in integers: counter 0 to 11 gives radius 1, 12 to 23 gives 2 and
		// 24 gives 3, so each full ring of twelve 30-degree steps widens by one unit.
		float spawnRadius = 1 + (spawnPosCounter * 30) / 360;
		Transform charTr = GameManager.GetInstance().InstantiateUnit(GetNextSpawnPosition(spawnRadius), Quaternion.identity, ownerID, charIndex, charInfo).transform;
		// The master client receives the serialized character data to initialise the unit.
		charTr.GetComponent<PhotonView>().RPC("InitPlayerUnit", PhotonTargets.MasterClient, ownerID, charIndex, Utilities.Serialize<CharacterData>(charInfo));

        return charTr.GetComponent<UnitController>();
    }

	public void ReSpawnPlayerCharacter(int ownerID, UnitController unit)
	{
		spawnCount++;
		idleTimer = 0f;
		float spawnRadius = 1 + (spawnPosCounter * 30) / 360;
		Vector3 characterPos = GetNextSpawnPosition(spawnRadius);

		// Reset and re-init go to all clients; scene units re-init with their stored owner, others
		// with the given owner and their stored character data.
		unit.photonView.RPC("ResetEntityRPC", PhotonTargets.All);
		if(unit.sceneEntity)
			unit.photonView.RPC("InitSceneUnit", PhotonTargets.All, new object[] { unit.ownerPlayerID });
		else
		    unit.photonView.RPC("InitPlayerUnit", PhotonTargets.All, ownerID, unit.charGMIndex, Utilities.Serialize<CharacterData>(unit.charInfo));
		Debug.Log("RespawnDeadPlayerUnits pos:" + characterPos);

		unit.Teleport(characterPos, Quaternion.identity);
	}

    public Vector3 GetNextSpawnPosition(float radius)
	{
        int loopTries = 0;
		Vector3 spawnPos = transform.position;
		// The ground point below the marker is the origin for the reachability and line-of-sight
		// checks.
		Vector3 lastSpawnPosPoint = spawnPos = Utilities.RayCastGround(spawnPos);
		// Sets layer bit 0 plus bit 5 + team; for example team 1 gives 1 | 64 = 65.
		int mask = 1 | (1 << (5 + team));

		while(loopTries < 10)
		{
			loopTries++;
			spawnPosCounter++;
			// Counter 1 gives 30 degrees, an offset of (sin 30, 0, cos 30) * radius = (0.5, 0,
			// 0.866) * radius.
			spawnPos = transform.position + new Vector3(Mathf.Sin((spawnPosCounter * 30 % 360) * Mathf.Deg2Rad), 0f, Mathf.Cos((spawnPosCounter * 30 % 360) * Mathf.Deg2Rad)) * radius;
			spawnPos = Utilities.RayCastGround(spawnPos);

			if(!Utilities.IsValidNavGraphPos(spawnPos, 0.1f, mask))
				continue;

			if(!Utilities.IsPositionReachable(lastSpawnPosPoint, spawnPos, mask))
				continue;

			// A line-of-sight hit between the two points, one unit above ground, rejects the
			// candidate.
			if(LOSManager.GetInstance().RayCast(lastSpawnPosPoint+Vector3.up, spawnPos+Vector3.up))
				continue;

			break;
		}

		// Once the try count reaches ten, the marker's own position is used instead.
		if(loopTries >= 10)
        {
			spawnPos = transform.position;
        }

        return spawnPos;
    }

	public override void CleanUpEntity()
	{
		base.CleanUpEntity();
		spawnCount = 0;
		// -1 is the same "no enemy measured" value that ProximityCheck uses.
		proximityCheckDistance = -1f;
		isSpawnEnabled = originalEnabledState;
	}

	public override void DeserializeEntity (Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
	{
		base.DeserializeEntity (serializedState, mapData, isLiveGame);

		// Missing keys fall back to Team type, no override and enabled, so map data without these
		// keys still loads.
		if(serializedState.ContainsKey("SpawnType"))
			type = (SpawnType)System.Enum.Parse(typeof(SpawnType), (string)serializedState["SpawnType"]);
		else
			type = SpawnType.Team;

		if(serializedState.ContainsKey("SpawnTeamValue"))
		{
			team = (int)serializedState["SpawnTeamValue"];
			originalTeam = team;
		}

		if(serializedState.ContainsKey("SpawnRoleValue"))
		{
			role = (int)serializedState["SpawnRoleValue"];
			originalRole = role;
		}

		if(serializedState.ContainsKey("TerritoryIndex"))
			territoryIndex = (int)serializedState["TerritoryIndex"];

		if(serializedState.ContainsKey("SpawnCharOverride"))
			roleSpawnCharacterOverwriteRef = (string)serializedState["SpawnCharOverride"];
		else
			roleSpawnCharacterOverwriteRef = null;

		if(serializedState.ContainsKey("SpawnEnabled"))
			isSpawnEnabled = (bool)serializedState["SpawnEnabled"];
		else
			isSpawnEnabled = true;
		// Captured after loading so CleanUpEntity can restore the map's setting.
		originalEnabledState = isSpawnEnabled;

		// Markers are trigger colliders in the map editor and are hidden during play.
		if(GUIManager.isEditingMap)
			base.GetComponentInChildren<Collider>().isTrigger = true;
		else
			Utilities.SetObjectVisibility(this.gameObject, false);
	}

	public override void SerializeEntity(Dictionary<string, object> serializedState)
	{
		base.SerializeEntity (serializedState);
		serializedState.Add("SpawnType", type.ToString());
		serializedState.Add("TerritoryIndex", territoryIndex);

		// The override is written only when non-empty; on load an absent key becomes null.
		if(roleSpawnCharacterOverwriteRef != null && roleSpawnCharacterOverwriteRef.Length > 0)
			serializedState.Add("SpawnCharOverride", roleSpawnCharacterOverwriteRef);

		serializedState.Add("SpawnEnabled", isSpawnEnabled);
	}

	public override void LoadSavedState(EntitySaveData data)
	{
		base.LoadSavedState(data);
		isSpawnEnabled = data.state;
	}

	public override void SaveState(EntitySaveData data)
	{
		base.SaveState(data);
		data.state = isSpawnEnabled;
	}

	public bool ProximityCheck()
	{
		proximityCheckDistance = -1f;
		// OverlapBox takes half extents, so this searches a 20 x 2 x 20 box on the Player layer,
		// centred one unit above the marker.
		int result = Physics.OverlapBoxNonAlloc(transform.position + Vector3.up, new Vector3(10f, 1f, 10f), Utilities.overlapColliderBuffer, Quaternion.identity, 1 << LayerMask.NameToLayer("Player"));

		for(int i = 0; i < result; i++)
		{
			GameObject collIt = Utilities.overlapColliderBuffer[i].gameObject;
			// A collider may sit on a child object, so the unit is looked up on its root.
			UnitController otherUnit = OcclusionData.GetRoot(collIt).GetComponent<UnitController>();

			if(otherUnit != null && GameManager.GetInstance().IsEnemy(team, otherUnit.team))
			{
				float tmpDist = Utilities.GetWeightedDistance(otherUnit.transform.position, transform.position);
				// Keeps the smallest weighted distance to any enemy unit found.
				if(proximityCheckDistance == -1f || tmpDist < proximityCheckDistance)
					proximityCheckDistance = tmpDist;
			}
		}

		// Returns true when no enemy is in the box; otherwise the nearest enemy distance remains
		// in proximityCheckDistance.
		return proximityCheckDistance == -1f;
	}
}
