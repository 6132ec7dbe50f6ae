/// <summary>
/// Three behavior stances, with Aggressive at 0 as the default value.
/// </summary>
public enum Behavior
{
	Aggressive = 0,
	Defensive = 1,
	Passive = 2
}
