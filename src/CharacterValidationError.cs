/// <summary>
/// Character validation results; None at 0 is the default value and means no listed error.
/// </summary>
public enum CharacterValidationError
{
	None = 0,
	MissingName = 1,
	CostTooHigh = 2,
	StatPointNegative = 3,
	StatPointTooHigh = 4,
	TooManyVices = 5,
	InvalidItemsEquiped = 6,
	RankLocked = 7,
	RaceBannedForTerri = 8
}
