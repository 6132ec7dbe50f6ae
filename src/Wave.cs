using System;
using System.Collections.Generic;

/// <summary>
/// One wave of a wave system. After delayBeforeWave seconds it starts spawning, then every
/// spawnRate seconds it spawns up to burstCount units from its entities.
/// </summary>
[Serializable]
public class Wave
{
	public int delayBeforeWave = 0;
	public float spawnRate = 1;
	public int burstCount = 1;
	public bool useSingleSpawnForBurst;
	/// <summary>
	/// Empty means any wave spawn point of the team.
	/// </summary>
	public string spawnTagNameFilter = string.Empty;
	/// <summary>
	/// The wave ends only when all units the system spawned are dead.
	/// </summary>
	public bool waitForAllSpawnedUnitsToDie;
	public List<WaveEntityRef> entities = new List<WaveEntityRef>();

	// Run state, kept by the game manager and restored from saves.
	public float timer;
	public bool startedSpawning;
}
