/// <summary>
/// Weapon kind; None is 0, followed by seven kinds from one_hand_melee to bow.
/// </summary>
public enum WeaponType
{
	None,
	one_hand_melee,
	two_hand_melee,
	smg,
	rifle,
	heavy,
	shoulderlauncher,
	bow
}
