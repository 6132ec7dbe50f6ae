/*
 * Saved state of one wave system: active and spawning flags, current wave, timer, wave entity
 * references and spawned entity integers.
 */
using System.Collections.Generic;

public class WaveSystemSaveData
{
	internal bool active;

	internal int currentWave;

	internal float timer;

	internal bool startedSpawning;

	public List<WaveEntityRef> entities = new List<WaveEntityRef>();

	public List<int> spawnedEntities = new List<int>();
}
