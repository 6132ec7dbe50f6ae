/*
 * Animation slots from Idle at 0 to to_crouch at 26.
 */
using System;

public enum AnimationSlot
{
	Idle = 0,
	Combat_Ready = 1,
	Walk = 2,
	Run = 3,
	Climb = 4,
	Attack_Windup = 5,
	Attack_Release = 6,
	Attack_Post_Release = 7,
	Use_Item = 8,
	Use_Skill = 9,
	Reload_Pre = 10,
	Reload = 11,
	Reload_Post = 12,
	/// <summary>
	/// The four Obsolete entries still hold values 13 to 16, and the compiler warns wherever they
	/// are used.
	/// </summary>
	[Obsolete]
	Switch_Hands_Idle = 13,
	[Obsolete]
	Switch_Hands_Walk = 14,
	[Obsolete]
	Switch_Hands_Run = 15,
	[Obsolete]
	Equip_Armor = 16,
	Pick_Up_Item = 17,
	Drop_Item = 18,
	Get_Up_From_Belly = 19,
	Get_Up_From_Back = 20,
	Open_Entity = 21,
	Take_Item = 22,
	Interrupted = 23,
	Death = 24,
	to_stand = 25,
	to_crouch = 26
}
