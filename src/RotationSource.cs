/// <summary>
/// Picks whether a rotation follows velocity or is chosen at random.
/// </summary>
public enum RotationSource
{
	Velocity,
	Random
}
