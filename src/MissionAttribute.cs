/*
 * Carries each mission type's XP reward fractions and target ranges; MissionManager reads it from
 * MissionType values to pick targets and scale rewards.
 */
using System;

public class MissionAttribute : Attribute
{
	public MissionAttribute(float rewardXPDaily, float rewardXPWeekly, int dailyAmountRangeMin, int dailyAmountRangeMax, int weeklyAmountRangeMin, int weeklyAmountRangeMax)
	{
		this.rewardXPDaily = rewardXPDaily;
		this.rewardXPWeekly = rewardXPWeekly;
		this.dailyAmountRangeMin = dailyAmountRangeMin;
		this.dailyAmountRangeMax = dailyAmountRangeMax;
		this.weeklyAmountRangeMin = weeklyAmountRangeMin;
		this.weeklyAmountRangeMax = weeklyAmountRangeMax;
	}

	/// <summary>
	/// Multiplied by the current level-up cost to give a completed daily mission's XP.
	/// </summary>
	public float rewardXPDaily;

	public float rewardXPWeekly;

	public int dailyAmountRangeMin;

	public int dailyAmountRangeMax;

	public int weeklyAmountRangeMin;

	public int weeklyAmountRangeMax;
}
