/*
 * Serializable data holding a named list of behavior entries, each pairing a behavior ID with
 * patrol, team, role and target settings.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AIBehaviorHolder
{
    public string name = string.Empty;
    public List<AIBehaviorRef> behaviors = new List<AIBehaviorRef>();
}

[System.Serializable]
public class AIBehaviorRef
{
    public AIBehaviorRef()
    {
    }
    public AIBehaviorRef(AIBehaviorID ID)
    {
       this.ID = ID;
    }
    public AIBehaviorID ID;
    public PatrolLoopMode patrol_Loop;
    public int team = -1;
    public int role = -1;
    public string targetName = string.Empty;
    public List<string> patrolRoute = new List<string>();
    /// <summary>
    /// Wait times are kept in a list apart from the route, and no code here keeps their lengths
    /// equal.
    /// </summary>
    public List<float> patrolWaitTimes = new List<float>();
}
