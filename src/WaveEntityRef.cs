using System;

/// <summary>
/// One kind of unit in a wave: a character definition of the map by guid, how many spawn (count
/// plus extraPerPlayer for each human player) and the named AI behaviour they get. remaining counts
/// down as the wave spawns them.
/// </summary>
[Serializable]
public class WaveEntityRef
{
	public string entityID = string.Empty;
	public int count = 1;
	public float extraPerPlayer = 0;
	public string AIBehaviorName = string.Empty;
	public int remaining;
}
