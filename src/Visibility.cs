/// <summary>
/// Visibility state; Unknown is 0 and is kept separate from NotVisible.
/// </summary>
public enum Visibility
{
	Unknown,
	NotVisible,
	Visible
}
