/// <summary>
/// Attack speeds: a higher value means a slower attack, from 0 up to 4.
/// </summary>
public enum AttackSpeed
{
	Very_fast = 0,
	Fast = 1,
	Medium = 2,
	Slow = 3,
	Very_slow = 4
}
