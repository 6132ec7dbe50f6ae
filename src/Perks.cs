/*
 * IsVice treats perk ids above 200 as vices: 201 is one, 200 is not.
 */
using UnityEngine;

[System.Serializable]
public class Perks {

    public Perks()
    {

    }

	public static bool IsVice(PerkID perk)
	{
		return (int)perk > 200;
	}
}
