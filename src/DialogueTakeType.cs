using UnityEngine;

/// <summary>
/// Who said this line of dialogue?
/// </summary>
[System.Serializable] //Needed to be visible in the inspector and saving and loading over the network
public enum DialogueTakeType {Player, NPC, Other};
