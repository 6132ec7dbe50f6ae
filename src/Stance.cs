/*
 * Stance bit flags; Stand | Crouch is 3, and 0 has no name.
 */
using System;

[Flags]
public enum Stance
{
	Stand = 1,
	Crouch = 2
}
