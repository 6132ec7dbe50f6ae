/// <summary>
/// Transparency mode: Cutout (0) or Blend.
/// </summary>
public enum TransparencyType
{
	Cutout,
	Blend
}
