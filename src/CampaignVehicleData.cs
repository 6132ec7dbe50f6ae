/*
 * Entity save record that adds a list of PassangerData unit and seat index pairs.
 */
using System.Collections.Generic;

public class CampaignVehicleData : EntitySaveData
{
	public List<PassangerData> passangers = new List<PassangerData>();
}
