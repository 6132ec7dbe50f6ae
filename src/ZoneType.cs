/*
 * Zone kind, numbered from TriggerZone (0) to ExitZone (5).
 */
using System;

[Serializable]
public enum ZoneType
{
	TriggerZone,
	KillZone,
	MineField,
	TeamNavZone,
	DefenseZone,
	ExitZone
}
