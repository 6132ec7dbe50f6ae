/// <summary>
/// Value record of one player's mission progress change, queued and serialized by MissionManager.
/// </summary>
public struct Mission_Update_Event
{
	public PhotonPlayer player;

	public MissionType missionType;

	public int progressDelta;

	public Mission_Update_Event(PhotonPlayer player, MissionType missionType, int valueDelta)
	{
		this.player = player;
		this.missionType = missionType;
		this.progressDelta = valueDelta;
	}
}
