/*
 * Codes for what a character is doing or trying to do. Values run consecutively from Idle at 0 to
 * Start_Dialogue at 31.
 */
using System;

[Flags]
public enum Action
{
	Idle = 0,
	Move = 1,
	ClimbLadder = 2,
	Aim = 3,
	Attack = 4,
	Use_Item = 5,
	Use_Skill = 6,
	Reload = 7,
	Switch_Hands = 8,
	Equip_Item = 9,
	Pick_Up_Item = 10,
	Drop_Item = 11,
	Switch_FireModeSlot1 = 12,
	Switch_FireModeSlot2 = 13,
	Loot = 14,
	TransferItem = 15,
	UseDoor = 16,
	Enter_Vehicle = 17,
	Exit_Vehicle = 18,
	Loot_All = 19,
	Change_Stance = 20,
	StuckOnTrap = 21,
	Stop = 22,
	BuildItem = 23,
	Toggle_Sneak = 24,
	Pick_Up_Flag = 25,
	Use_switch = 26,
	StopPushKick = 27,
	KnockedOut = 28,
	Switch_AimTarget = 29,
	Incapacitated = 30,
	Start_Dialogue = 31
}
