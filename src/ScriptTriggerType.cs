/*
 * Trigger kinds that start a script, covering deaths, zones, switches, doors, waves, timers,
 * rounds, team counts, dialogue, video and item pickup.
 */
using System;

[Serializable]
public enum ScriptTriggerType
{
	DeathEvent,
	ZoneEnterEvent,
	ZoneExitEvent,
	SwitchUsedEvent,
	DoorUsedEvent,
	AllTargetsDead,
	WaveEnded,
	WaveStarted,
	TimerEnded,
	RoundStarted,
	TeamDied,
	CountAliveOnTeam,
	CountUnitsInZone,
	ObjectDestroyedEvent,
	SkillUsedEvent,
	TopicDiscussed,
	DialogueEnded,
	MissionExited,
	CheckObjectiveOnStart,
	VideoEnded,
	ItemPickedUp
}
