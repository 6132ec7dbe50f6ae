using System;
using System.Collections.Generic;

/// <summary>
/// A named wave spawner of a co-op map. The game manager plays its waves in order for the team and
/// role while it is active; scripts activate and deactivate it by name.
/// </summary>
[Serializable]
public class WaveSystem
{
	public string name = string.Empty;
	public int team = -1;
	public int role = -1;
	public bool autoStart;
	public bool displayTimer;
	public List<Wave> waves = new List<Wave>();

	// Run state, kept by the game manager and restored from saves.
	public bool active;
	public int currentWave;
	[NonSerialized]
	public List<UnitController> spawnedEntities = new List<UnitController>();
}
