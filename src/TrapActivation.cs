/*
 * How a trap is set off: none, proximity, detonator or timer.
 */
using System;

[Serializable]
public enum TrapActivation
{
	None,
	Proximity,
	Detonator,
	Timer
}
