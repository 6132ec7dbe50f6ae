/// <summary>
/// Tri-state boolean: None is 0, so default(BooleanOverride) is None rather than False.
/// </summary>
public enum BooleanOverride
{
	None = 0,
	True = 1,
	False = 2
}
