/// <summary>
/// Condition kinds a script can test, from target deaths and zone counts to objective, item, light
/// and switch states.
/// </summary>
public enum ScriptConditionType
{
	AreAllTargetsDead,
	IsEntityInZone,
	CountUnitsInZone,
	IsWaveActive,
	IsTimerActive,
	IsTeamDead,
	IsTeamAlive,
	CountAliveUnitsOnTeam,
	CheckObjectiveState,
	UnitHasItem,
	TeamHasItem,
	CheckLightState,
	CheckSwitchState
}
