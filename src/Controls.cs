/// <summary>
/// Enumeration of commands that the player can trigger via keystrokes and other hardware.
/// </summary>
public enum Controls
{ 
    /// <summary>
    /// Members take implicit values from 0 in order, so inserting or reordering one shifts the
    /// number behind every later command.
    /// </summary>
    Move,
    Stop,
    ForceFire,
    WalkModifier,
    Reload,
    Switch_Hands,
    Switch_FireMode,
    Switch_Stance,
    Toggle_Sneak,
    Toggle_Hold_Fire,
    PushKick,
    Quick_Heal,
    Change_AmmoType,
    Toggle_Help_Overlay,
    Highlight_Entities,
    Use_Skill_Medicine,
    Use_Skill_Thrown,
    Use_Skill_Traps,
    Use_Skill_Repair,
    Use_Skill_Lockpick,
    Open_Inventory,
    Open_CharacterSheet,
    Loot_All,
    Show_scoreboard,
    Show_InGameMenu,
    /// <summary>
    /// Four directional camera commands, followed by zoom-rotate, pan and reset.
    /// </summary>
    Camera_Left,
    Camera_Right,
    Camera_Up,
    Camera_Down,
    Camera_Zoom_Rotate,
    Camera_Pan,
    Reset_Camera,
    Manual_Roofpopping,
    /// <summary>
    /// One aim command per body region: torso, head, arms, legs.
    /// </summary>
    Aim_Torso,
    Aim_Head,
    Aim_Arms,
    Aim_Legs,
    Tactical_Pause
};
