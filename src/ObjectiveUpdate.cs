/// <summary>
/// Pairs an objective ID string with an ObjectiveState value.
/// </summary>
internal class ObjectiveUpdate
{
	public ObjectiveUpdate(string ID, ObjectiveState state)
	{
		this.ID = ID;
		this.state = state;
	}

	public string ID;

	public ObjectiveState state;
}
