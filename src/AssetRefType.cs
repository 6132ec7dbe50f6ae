/// <summary>
/// Kinds of asset a reference can point to, numbered 0 to 7.
/// </summary>
public enum AssetRefType
{
	Item = 0,
	Entity = 1,
	Projectile = 2,
	Image = 3,
	ItemModel = 4,
	SpecialFX = 5,
	SpecialFXSequence = 6,
	Tile = 7
}
