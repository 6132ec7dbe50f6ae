/*
 * Attribute carrying two flags: whether team and role are used, and whether a custom target name
 * is used.
 */
using System;

public class AIBehaviorParameters : Attribute
{
    public AIBehaviorParameters(bool useTeamAndRole, bool useCustomTargetName)
    {
        this.useTeamAndRole = useTeamAndRole;
        this.useCustomTargetName = useCustomTargetName;
    }

    public bool useTeamAndRole;
    public bool useCustomTargetName;
}
