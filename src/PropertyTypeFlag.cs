/*
 * Bit flags for property scope; GameAndActor (3) equals Game | Actor (1 | 2).
 */
using System;

[Flags]
public enum PropertyTypeFlag : byte
{
	None = 0,
	Game = 1,
	Actor = 2,
	GameAndActor = 3,
}
