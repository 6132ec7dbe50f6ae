/// <summary>
/// Attack types, with None at 0 as the default value.
/// </summary>
public enum AttackType
{
	None = 0,
	Single = 1,
	Burst = 2,
	Throw = 3,
	Swing = 4,
	Thrust = 5,
	Kick = 6,
	Punch = 7
}
