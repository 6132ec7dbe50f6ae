/// <summary>
/// Which texture-sheets to use as the player's renderSettings.decalQuality changes
/// </summary>
[System.Serializable]
public enum DecalQuality
{
    /// <summary>
    /// Ordered from lowest to highest quality. Serialized fields hold 0 to 2.
    /// </summary>
    Low,
    Medium,
    High
}
