/// <summary>
/// Pooled value type; the pool relies on it being reused after each network write.
/// </summary>
public struct Mission_Update_Event
{
	public PhotonPlayer player;

	public MissionType statID;

	public int statValueDelta;

	public Mission_Update_Event(PhotonPlayer player, MissionType statID, int valueDelta)
	{
		this.player = player;
		this.statID = statID;
		this.statValueDelta = valueDelta;
	}
}
