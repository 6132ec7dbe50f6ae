/// <summary>
/// Event kinds a script can react to. None is 0, so an unset value carries no event kind; the rest
/// cover combat, zones, waves, timers, dialog, video and item pickup.
/// </summary>
public enum ScriptEventType
{
	None,
	SkillUsedEvent,
	ConstructionEvent,
	SwitchUsedEvent,
	ZoneEnteredEvent,
	ZoneExitedEvent,
	UnitDeathEvent,
	ObjectDestroyedEvent,
	DoorUsedEvent,
	WaveEndedEvent,
	WaveStartedEvent,
	TimerEndedEvent,
	RoundStartedEvent,
	DialogOccuredEvent,
	DialogEndedEvent,
	MissionExited,
	VideoEnded,
	ItemPickedUp
}
