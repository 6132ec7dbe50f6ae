/// <summary>
/// Stores a unit index together with a seat index for one passenger record.
/// </summary>
public class PassangerData
{
	public int unitIndex;

	public int seatIndex;

	public PassangerData(int unitIndex, int seatIndex)
	{
		this.unitIndex = unitIndex;
		this.seatIndex = seatIndex;
	}
}
