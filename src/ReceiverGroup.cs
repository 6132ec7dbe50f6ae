/// <summary>
/// Chooses who receives a message: others, everyone, or only the master client.
/// </summary>
public enum ReceiverGroup : byte
{
	Others,
	All,
	MasterClient
}
