/// <summary>
/// Spread pattern: none (0), straight, cone or radial.
/// </summary>
public enum SpreadType
{
	none,
	straight,
	cone,
	radial
}
