/*
 * Keeps a registry of game entities, indexed both by tag and as one flat list, and sends gameplay
 * events to the subscribers registered for each event type. Each event method fills a recycled
 * ScriptEvetData from a pool, sets its event type and passes it to NotifySubscribers, which calls
 * every subscriber for that type and then returns the object to the pool. Some event methods then
 * pass the same event to the Tutorial singleton when one exists. The component exposes itself
 * through a static instance set in Awake, so GetInstance returns null until Awake has run. Reset
 * empties the registry and the subscriptions between missions but keeps the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScriptEngine : Photon.MonoBehaviour {
	
	/// <summary>
	/// Assigned in Awake, so the last ScriptEngine to wake replaces any earlier one.
	/// </summary>
	private static ScriptEngine instance;

	/// <summary>
	/// Each list keeps registration order, and a null tag is stored under string.Empty. An entity
	/// registered under two tags appears in both lists but only once in allEntities.
	/// </summary>
	private Dictionary<string, List<Entity>> entitiesByTagName = new Dictionary<string, List<Entity>>();
	private List<Entity> allEntities = new List<Entity>();
	/// <summary>
	/// Subscribers for each event type, in subscription order, each at most once.
	/// </summary>
	private Dictionary<ScriptEventType, List<ScriptEvent>> subscribers = new Dictionary<ScriptEventType, List<ScriptEvent>>();
	/// <summary>
	/// Free event objects: they are taken from the front and returned to the back.
	/// </summary>
	private List<ScriptEvetData> eventPool = new List<ScriptEvetData>();
	
	public ScriptEngine() {}
		
	/// <summary>
	/// The list for a type is created on its first subscription. A subscriber already present for
	/// that type is not added again, so it is called once per event even if it subscribes twice,
	/// though it may subscribe to several types.
	/// </summary>
	public void SubscribeToEvents(ScriptEventType eventType, ScriptEvent subscriber) {
		
		if (!subscribers.ContainsKey(eventType)) {
			subscribers.Add(eventType, new List<ScriptEvent>());
		}

		List<ScriptEvent> subList = subscribers[eventType];
		if (!subList.Contains(subscriber)) {
			subList.Add(subscriber);
		}
	}
	
	/// <summary>
	/// Subscribers run in list order. Count is re-read on each pass, so a subscriber added during
	/// dispatch is also called for this event. An exception from one subscriber is logged and the
	/// rest still run.
	/// </summary>
	private void NotifySubscribers(ScriptEvetData data) {
		
		if (subscribers.ContainsKey(data.eventType)) {
			List<ScriptEvent> subList = subscribers[data.eventType];
			for (int i = 0; i < subList.Count; ++i) {
				try {
					subList[i].ProcessEvent(data);
				}
				catch(Exception exc) {
					Debug.LogError("Error executing script event:");
					Debug.LogException(exc);
				}
			}
			// Subscribers must not keep the data object after ProcessEvent returns, because it
			// goes back to the pool here and the next event will reset and overwrite it.
			ReturnEventDataToPool(data);
		}
	}
	
	public static ScriptEngine GetInstance() {
		return instance;
	}
	
	/// <summary>
	/// Builds 100 pooled event objects up front so that early events do not allocate.
	/// </summary>
	void Awake () {	
		instance = this;

		// Create event pool
		for(int i = 0; i < 100; ++i) {
			eventPool.Add(new ScriptEvetData());
		}
	}
	
	// Use this for initialization
	void Start () {	
	}
	
	/// <summary>
	/// The event pool is not touched, but entities and subscribers for the next mission must
	/// register again.
	/// </summary>
	public void Reset() {
		// Called at the end of each mission from start screen
		entitiesByTagName.Clear();
		allEntities.Clear();
		subscribers.Clear();
	}
	
	/// <summary>
	/// Takes the first free object and resets it, so no field from its previous event carries over.
	/// When the pool is empty a fresh object is built instead; it joins the pool once dispatched,
	/// so the pool can grow past its initial 100.
	/// </summary>
	private ScriptEvetData GetPooledEventData() {
		if (eventPool.Count > 0) {
			ScriptEvetData pooledEvent = eventPool[0];
			eventPool.RemoveAt(0);
			pooledEvent.Reset();
			return pooledEvent;
		}
		else {
			return new ScriptEvetData();
		}
	}
	
	private void ReturnEventDataToPool(ScriptEvetData data) {
		eventPool.Add(data);
	}

	/// <summary>
	/// A null tag becomes string.Empty, so null and "" share one list. Registering the same entity
	/// again under the same tag changes nothing.
	/// </summary>
	public void RegisterTaggedEntity(string tag, Entity entityInstance) {
		if (tag == null) {
			tag = string.Empty;
		}
		if (!entitiesByTagName.ContainsKey(tag)) {
			entitiesByTagName.Add(tag, new List<Entity>());
		
		}
		
		if (!entitiesByTagName[tag].Contains(entityInstance)) {
			entitiesByTagName[tag].Add(entityInstance);
		}
		
		if (!allEntities.Contains(entityInstance)) {
			allEntities.Add(entityInstance);
		}
	}
	
	/// <summary>
	/// The entity leaves allEntities even if it is still registered under another tag. A tag with
	/// no list is skipped for the tag lookup.
	/// </summary>
	public void UnRegisterTaggedEntity(string tag, Entity entityInstance) {
		if (tag == null) {
			tag = string.Empty;
		}
		if (entitiesByTagName.ContainsKey(tag)) {
			entitiesByTagName[tag].Remove(entityInstance);
		}
		
		if (allEntities.Contains(entityInstance)) {
			allEntities.Remove(entityInstance);
		}
	}
	
	/// <summary>
	/// The order matters. If Register ran first, Unregister would then remove the entity from
	/// allEntities. Renaming "A" to "B" removes it from "A" and from the flat list, then adds it to
	/// "B" and back to the end of the flat list.
	/// </summary>
	public void UpdateTaggedEntityName(string oldName, string newName, Entity entityInstance) {
		UnRegisterTaggedEntity(oldName, entityInstance);
		RegisterTaggedEntity(newName, entityInstance);
	}
	
	/// <summary>
	/// tagName must not be null, because Dictionary.ContainsKey throws ArgumentNullException on a
	/// null key; entities registered with a null tag are found with string.Empty. Returns a new
	/// list, empty for an unknown tag, so callers can change it without touching the registry.
	/// </summary>
	public List<Entity> FindAllEntitiesWithTagName(string tagName) {
		List<Entity> entities = new List<Entity>();
		if (entitiesByTagName.ContainsKey(tagName)) {
            entities.AddRange(entitiesByTagName[tagName]);
        }

		return entities;
	}
	
	/// <summary>
	/// Filters the tag's list by team, keeping registration order, and returns a new list.
	/// </summary>
	public List<Entity> FindAllEntitiesWithTagNameAndTeam(string tagName, int team) {
		List<Entity> entities = new List<Entity>();
		if (entitiesByTagName.ContainsKey(tagName)) {
			List<Entity> entitiesWithSameTag = entitiesByTagName[tagName];
			for (int i = 0; i < entitiesWithSameTag.Count; ++i) {
				if (entitiesWithSameTag[i].team == team) {
					entities.Add(entitiesWithSameTag[i]);				
				}
			}
		}
		
		return entities;
	}
	/// <summary>
	/// Same as the team filter, but matching entityType.
	/// </summary>
	public List<Entity> FindAllEntitiesWithTagNameAndType(string tagName, EntityType type) {
		List<Entity> entities = new List<Entity>();
		if (entitiesByTagName.ContainsKey(tagName)) {
			List<Entity> entitiesWithSameTag = entitiesByTagName[tagName];
			for (int i = 0; i < entitiesWithSameTag.Count; ++i) {
				if (entitiesWithSameTag[i].entityType == type) {
					entities.Add(entitiesWithSameTag[i]);				
				}
			}
		}
		
		return entities;
	}
	
	/// <summary>
	/// Scans the flat list, so it covers every registered entity whatever its tag.
	/// </summary>
	public List<Entity> FindAllEntitiesByType(EntityType type) {		
		List<Entity> entities = new List<Entity>();
				
		foreach(Entity entity in allEntities) {
			if (entity.entityType == type) {
				entities.Add(entity);
			}
		}		
		return entities;
	}
	
	/// <summary>
	/// Compares each entity's own tagName field, not the key it was registered under.
	/// </summary>
	public List<Entity> FindAllEntitiesByType(EntityType type, string tagName) {		
		List<Entity> entities = new List<Entity>();
				
		foreach(Entity entity in allEntities) {
			// Entities registered with a null tag still carry that null field, so the static
			// comparison is used.
			if (entity.entityType == type && string.Equals(entity.tagName, tagName)) {
				entities.Add(entity);
			}
		}		
		return entities;
	}
	
	public List<Entity> FindAllEntitiesByType(EntityType type, int team) {		
		List<Entity> entities = new List<Entity>();
				
		foreach(Entity entity in allEntities) {
			if (entity.entityType == type && entity.team == team) {
				entities.Add(entity);
			}
		}		
		return entities;
	}
	
	/// <summary>
	/// A copy, so callers may change it freely.
	/// </summary>
	public List<Entity> FindAllEntities() {		
		return new List<Entity>(allEntities);
	}
	
	/// <summary>
	/// Returns the earliest-registered entity still under that tag, or null when the tag is unknown
	/// or all its entities have been unregistered. The same non-null key rule applies.
	/// </summary>
	public Entity FindFirstEntityWithTagName(string tagName) {
		if (entitiesByTagName.ContainsKey(tagName)) {
			List<Entity> entities = entitiesByTagName[tagName];
			return entities.Count > 0 ? entities[0] : null;
		}
		else {
			return null;
		}
	}
	
	/// <summary>
	/// Returns the first entity in registration order whose team matches, else null.
	/// </summary>
	public Entity FindFirstEntityWithTagNameAndTeam(string tagName, int team) {
		if (entitiesByTagName.ContainsKey(tagName)) {
			List<Entity> entities = entitiesByTagName[tagName];
			for (int i = 0; i < entities.Count; ++i) {
				if (entities[i].team == team) {
					return entities[i];
				}
			}
		} 
		return null;
		
	}
	
	/// <summary>
	/// The Tutorial is told only after every subscriber has handled the pooled event.
	/// </summary>
	public void OnSkillUsed(UnitController unit, Entity target, Vector3 location, Skill skill, bool success, int itemAssetID) {
		
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = unit;
		pooledEvent.targerEntity = target;
		pooledEvent.location = location;
		pooledEvent.skill = skill;
		pooledEvent.success = success;
		pooledEvent.itemAssetID = itemAssetID;
		pooledEvent.eventType = ScriptEventType.SkillUsedEvent;
		NotifySubscribers(pooledEvent);
		
		// HACK
		if (Tutorial.GetInstance() != null) {
			Tutorial.GetInstance().OnSkillUsed(unit, target, location, skill, success, itemAssetID);
		}
	}
	
	/// <summary>
	/// The builder is the source and the constructed entity is the target.
	/// </summary>
	public void OnConstructedEntity(UnitController unit, Entity entity) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = unit;
		pooledEvent.targerEntity = entity;
		pooledEvent.eventType = ScriptEventType.ConstructionEvent;
		NotifySubscribers(pooledEvent);
		
		// HACK
		if (Tutorial.GetInstance() != null) {
			Tutorial.GetInstance().OnConstructedEntity(unit, entity);
		}
	}
	
	public void OnSwitchStateChanged(UnitController unit, Switch switchEntity) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = unit;
		pooledEvent.targerEntity = switchEntity;
		pooledEvent.eventType = ScriptEventType.SwitchUsedEvent;
		NotifySubscribers(pooledEvent);
	}
	
	/// <summary>
	/// Because this is an iterator, calling it alone runs nothing; it must be started as a
	/// coroutine for the event to fire. The Tutorial receives the zone's tagName rather than the
	/// zone.
	/// </summary>
	public IEnumerator OnZoneEntered(Entity target, Entity zone) {
		
		// We need to wait one frame because not everything is fully initialized immediatly.
		// If we fire the event right away, we might get NullReferenceExceptions when the receivers
		// access game components.
		 yield return null;
		
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = target;
		pooledEvent.targerEntity = zone;
		pooledEvent.eventType = ScriptEventType.ZoneEnteredEvent;
		NotifySubscribers(pooledEvent);
		
		// HACK
		if (Tutorial.GetInstance() != null) {
			Tutorial.GetInstance().ZoneEntered(target, zone.tagName);
		}
	}
	
	/// <summary>
	/// Like OnZoneEntered, this only fires when run as a coroutine.
	/// </summary>
	public IEnumerator OnZoneExited(Entity target, Entity zone) {
		
		// We need to wait one frame because not everything is fully initialized immediatly.
		// If we fire the event right away, we might get NullReferenceExceptions when the receivers
		// access game components.
		 yield return null;
		
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = target;
		pooledEvent.targerEntity = zone;
		pooledEvent.eventType = ScriptEventType.ZoneExitedEvent;
		NotifySubscribers(pooledEvent);
		
		// HACK
		if (Tutorial.GetInstance() != null) {
			Tutorial.GetInstance().ZoneExited(target, zone.tagName);
		}
	}
	
	/// <summary>
	/// The roles are reversed here: the killer is the source and the dead unit is the target.
	/// </summary>
	public void OnUnitDeath(UnitController unit, Entity killer) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = killer;
		pooledEvent.targerEntity = unit;
		pooledEvent.eventType = ScriptEventType.UnitDeathEvent;
		NotifySubscribers(pooledEvent);		
	}
	
	/// <summary>
	/// Follows the same convention as unit death, with the killer as source and the destroyed
	/// object as target.
	/// </summary>
	public void OnObjectDestroyed(DestructibleEntity entity, Entity killer) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = killer;
		pooledEvent.targerEntity = entity;
		pooledEvent.eventType = ScriptEventType.ObjectDestroyedEvent;
		NotifySubscribers(pooledEvent);		
	}

	public void OnDoorUsed(UnitController unit, Entity door) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = unit;
		pooledEvent.targerEntity = door;
		pooledEvent.eventType = ScriptEventType.DoorUsedEvent;
		NotifySubscribers(pooledEvent);
		
		// HACK
		if (Tutorial.GetInstance() != null) {
			Tutorial.GetInstance().OnDoorUsed(unit, door);
		}	
	}
	
	/// <summary>
	/// Carries no entities, only the wave system name and index.
	/// </summary>
	public void OnWaveEnded(string waveSystemName, int waveIndex) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.waveSystemName = waveSystemName;
		pooledEvent.waveIndex = waveIndex;
		pooledEvent.eventType = ScriptEventType.WaveEndedEvent;
		NotifySubscribers(pooledEvent);		
	}
	
	public void OnWaveStarted(string waveSystemName, int waveIndex) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.waveSystemName = waveSystemName;
		pooledEvent.waveIndex = waveIndex;
		pooledEvent.eventType = ScriptEventType.WaveStartedEvent;
		NotifySubscribers(pooledEvent);		
	}
	
	/// <summary>
	/// The timer is the source and there is no target.
	/// </summary>
	public void OnTimerEnded(Timer timer) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = timer;
		pooledEvent.eventType = ScriptEventType.TimerEndedEvent;
		NotifySubscribers(pooledEvent);			
	}
	
	/// <summary>
	/// Only the event type is set; every other field keeps its Reset value.
	/// </summary>
	public void OnRoundStarted() {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.eventType = ScriptEventType.RoundStartedEvent;
		NotifySubscribers(pooledEvent);			
	}
	public void OnDialogueOccured(string dialogueID, string topicID, UnitController player, Entity target) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = player;
		pooledEvent.targerEntity = target;
		pooledEvent.dialogueID = dialogueID;
		pooledEvent.topicID = topicID;
		pooledEvent.eventType = ScriptEventType.DialogOccuredEvent;
		NotifySubscribers(pooledEvent);			
	}

	public void OnDialogueEnded(string dialogueID, UnitController player, Entity target) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = player;
		pooledEvent.targerEntity = target;
		pooledEvent.dialogueID = dialogueID;
		pooledEvent.eventType = ScriptEventType.DialogEndedEvent;
		NotifySubscribers(pooledEvent);			
	}

	public void OnMissionExited() {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.eventType = ScriptEventType.MissionExited;
		NotifySubscribers(pooledEvent);			
	}

	/// <summary>
	/// The URL travels in objectiveID, so subscribers read it from there.
	/// </summary>
	public void OnVideoEnded(string url) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.eventType = ScriptEventType.VideoEnded;
		pooledEvent.objectiveID = url;
		NotifySubscribers(pooledEvent);			
	}

    /// <summary>
    /// item.itemData.assetID is read before dispatch, so item and its itemData must not be null.
    /// </summary>
    public void OnItemPickedUp(Item item, UnitController unit) {
		ScriptEvetData pooledEvent = GetPooledEventData();
		pooledEvent.sourceEntity = unit;
		pooledEvent.targerEntity = item;
        pooledEvent.itemAssetID = item.itemData.assetID;
        pooledEvent.eventType = ScriptEventType.ItemPickedUp;
        NotifySubscribers(pooledEvent);
    }
}
