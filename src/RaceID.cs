/*
 * Identifies a race; Human is 0, so an unset field reads as Human.
 */
using System;

[Serializable]
public enum RaceID
{
	Human,
	Titan,
	FrogPig,
	Valkyrie,
	SewerDwarf,
	Dog,
	Humanoid_Robot
}
