/// <summary>
/// Value types a Steam stat can have: INT (0), FLOAT or AVG.
/// </summary>
public enum SteamStatType
{
	INT,
	FLOAT,
	AVG
}
