/// <summary>
/// Sort mode: Off (0), Ascending or Descending.
/// </summary>
public enum SortState
{
	Off,
	Ascending,
	Descending
}
