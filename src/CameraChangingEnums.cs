using UnityEngine;

/// <summary>
/// Stored by integer value: Off is 0, Fullscreen is 1, Always is 2.
/// </summary>
[System.Serializable]
public enum EdgeScrollMode
{
    Off,
    Fullscreen,
    Always
}

/// <summary>
/// Controls how hard the unit is to see.
/// </summary>
[System.Serializable]
public enum HiddenUnitSettings
{
    /// <summary>
    /// The values are explicit and 1 is skipped. Casting a stored 1 gives a value with no named
    /// member.
    /// </summary>
    Off = 0,				//units are always seen
    Rendered = 2,			//execute full detection algorithm
}
