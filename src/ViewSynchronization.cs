/// <summary>
/// How a view is synchronized: off, reliable delta compressed, unreliable, or unreliable on change.
/// </summary>
public enum ViewSynchronization
{
	Off,
	ReliableDeltaCompressed,
	Unreliable,
	UnreliableOnChange
}
