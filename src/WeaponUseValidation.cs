/// <summary>
/// Result of a weapon use check: CanUse (0) or one of four reasons it is blocked.
/// </summary>
public enum WeaponUseValidation
{
	CanUse,
	CantUse_BrokenArm,
	CantUse_BrokenBothArms,
	CantUse_BrokenLeg,
	CantUse_Race_Restricted
}
