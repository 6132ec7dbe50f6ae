/*
 * Carries one event through ScriptEngine's pool. Each event sets only the fields it needs and
 * leaves the rest at their Reset values.
 */
using UnityEngine;

public class ScriptEvetData {
	
	// Common
	public ScriptEventType eventType;
	public Entity sourceEntity;
	public Entity targerEntity;
	
	public Vector3 location;
	
	// SkillUsedEvent
	public Skill skill;
	public bool success;
	/// <summary>
	/// Also filled by item pickup events.
	/// </summary>
	public int itemAssetID;
	
	// ObjectiveChanged
	public string objectiveID;
	public ObjectiveState newState;
	
	// Wave Start/End
	public string waveSystemName;
	public int waveIndex;
	
	// Dialogue
	public string dialogueID;
	public string topicID;
	
	public ScriptEvetData() {

	}
	
	/// <summary>
	/// Restores fixed values such as waveIndex -1 and an invalid location, so a recycled object
	/// keeps nothing from its last event.
	/// </summary>
	public void Reset() {
		eventType = ScriptEventType.None;
		sourceEntity = null;
		targerEntity = null;
		location = Utilities.INVALID_POSITON;
		
		// SkillUsedEvent
		skill = Skill.Stealth;
		success = false;
		itemAssetID = 0;
		
		// ObjectiveChanged
		objectiveID = string.Empty;
		newState = ObjectiveState.Any;
		
		// Wave Start/End
		waveSystemName = string.Empty;
		waveIndex = -1;
		
		// Dialog
		dialogueID = string.Empty;
		topicID = string.Empty;
		
	}
}
