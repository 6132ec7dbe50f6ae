/*
 * Actions a script response can run, covering objectives, doors, waves, timers, spawns, zones,
 * rewards, entities, squads, AI, dialogue, camera, campaign, video, lights and checkpoints.
 */
using System;

[Serializable]
public enum ScriptResponseType
{
	/// <summary>
	/// Values are implicit, so inserting a member renumbers every member after it.
	/// </summary>
	UpdateObjective,
	ToggleDoor,
	Victory,
	ActivateWaveSystem,
	ActivateTimer,
	DeActivateTimer,
	RespawnDeadPlayers,
	EnableSpawn,
	DisableSpawn,
	EnableZone,
	DisableZone,
	DeActivateWaveSystem,
	GivePlayerMoney,
	GivePlayerItem,
	EnableEntity,
	DisableEntity,
	DestroyEntity,
	AddToSquad,
	RemoveFromSquad,
	ChangeAI,
	OrderMoveUnit,
	StartDialogue,
	MoveCamera,
	RadioTransmission,
	GivePlayerXP,
	ChangeCampaignPlayerDecoration,
	OpenCampaignSubMap,
	OpenCampaignLocation,
	PlayVideo,
	TeleportUnit,
	SwitchLight,
	ChangeCustomText,
	SetNextSuggestedCampaignLocation,
	SaveCheckoint
}
