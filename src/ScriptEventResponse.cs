/*
 * Serializable data for one script response: its type and target type, two target IDs, an
 * objective state with a filter that defaults to Any, a team, an amount and item references.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ScriptEventResponse
{
	public ScriptResponseType responseType;
	public ScriptResponseTargetType responseTargetType;
	public string responseTargetID = string.Empty;
	public string responseTargetID2 = string.Empty;
	public ObjectiveState responseObjectiveState;
	public ObjectiveState responseObjectiveStateFilter = ObjectiveState.Any;
	public int responseTeam = -1;
	public float responseAmount;
	public List<ItemRef> responseItemRefs = new List<ItemRef>();
}
