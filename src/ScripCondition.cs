/*
 * Serializable data for one script condition: its type and target type plus wave, comparison,
 * objective-state, tag, team and item-reference parameters, with no logic of its own.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ScripCondition
{
    public ScriptConditionType conditionType;
	public ScriptResponseTargetType conditionTargetType;
	public int conditionWaveIndex = 0;
	public ComparisonType conditionComparisonType;
	public int conditionComparisonValue = 0;
	public ObjectiveState conditionObjectiveState;
	public string conditionTagName = string.Empty;
	public string conditionTagName2 = string.Empty;
	public int conditionTeam = -1;
	public List<ItemRef> conditionItemRefs = new List<ItemRef>();
}
