/// <summary>
/// Power-of-two status bits that combine by OR; for example, TargetTooFar | OutOfAmmo gives 4 | 8 =
/// 12.
/// </summary>
public enum StatusMask
{
	NotEnoughHitChance = 1,
	TargetTooClose = 2,
	TargetTooFar = 4,
	OutOfAmmo = 8
}
