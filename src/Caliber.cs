/*
 * Ammunition calibers, with None at 0 and two special types before the numbered gun sizes.
 */
using System;

[Serializable]
public enum Caliber
{
	None = 0,
	type_Special_Self = 1,
	type_Special_Arrow = 2,
	type_9mm = 3,
	type_556x45 = 4,
	type_762 = 5,
	type_12Gauge = 6,
	type_Energy = 7,
	type_FlameThrower = 8,
	type_50cal = 9,
	type_40mmGranade = 10,
	type_Rocket = 11
}
