/*
 * A map-scripting entity that listens for one kind of game event, filters it by tag, team or
 * count, checks its extra conditions in order, and then runs its responses. On the master client,
 * InitEntity subscribes it through the ScriptEngine singleton. ProcessEvent routes each delivered
 * event to one On... handler, a passing handler calls Triggered, and Triggered runs CheckCondition
 * for each condition before ExecuteResponses. The hasTriggered flag ties these calls together and
 * is kept across saves by SaveState and LoadSavedState. SerializeEntity and DeserializeEntity
 * store the setup under index-numbered keys, and UpdateLineTargets draws lines and labels to the
 * entities that the trigger and responses name.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ScriptEvent : Entity
{
    /// <summary>
    /// Free text that is only written and read by serialization; no trigger, condition or response
    /// logic looks at it.
    /// </summary>
    public string scriptComment;

    /// <summary>
    /// Set by Triggered once every condition has passed, and restored from saves by LoadSavedState.
    /// When triggerOnlyOnce is also set, it makes ProcessEvent drop all later events. InitEntity
    /// clears it, so a fresh init re-arms the event.
    /// </summary>
    private bool hasTriggered;
    public bool triggerOnlyOnce = true;
    /// <summary>
    /// Decides which event types InitEntity subscribes to and which branch of a handler acts.
    /// Handlers test it again, so an event of a subscribed type that belongs to another trigger
    /// kind does nothing.
    /// </summary>
    public ScriptTriggerType triggerType;
    /// <summary>
    /// Its meaning depends on triggerType. It is the tag of the dying unit, destroyed object, door,
    /// switch, zone, timer or picked-up item. For wave triggers it is the wave system name, for
    /// dialogue triggers the dialogue ID, and for CheckObjectiveOnStart the objective key. For
    /// VideoEnded it is a required suffix of the objective ID. For some triggers an empty value
    /// matches any entity; for others it must match exactly.
    /// </summary>
    public string triggerTagName;
    /// <summary>
    /// Secondary filter, mostly on the tag of the unit that caused the event, where an empty value
    /// accepts any unit. For TopicDiscussed it must equal the topic ID exactly.
    /// </summary>
    public string triggerTagName2;
    /// <summary>
    /// Team filter where -1 accepts any team. DeathEvent and ObjectDestroyedEvent test the source's
    /// team, AllTargetsDead the dead unit's team, and zone counts the team of each counted unit.
    /// TeamDied and CountAliveOnTeam do nothing while it is -1.
    /// </summary>
    public int triggerTeam = -1;
    /// <summary>
    /// One-based wave number where 0 means any wave, so a value of 3 matches an event whose
    /// zero-based waveIndex is 2. ItemPickedUp reuses this field as the required item asset ID,
    /// again with 0 meaning any.
    /// </summary>
    public int triggerWaveIndex;
    /// <summary>
    /// Used with triggerComparisonValue by CountAliveOnTeam and CountUnitsInZone through
    /// CompareInt. The live count is the left operand and the configured value the right.
    /// </summary>
    public ComparisonType triggerComparisonType;
    public int triggerComparisonValue;
    /// <summary>
    /// Only read by SkillUsedEvent, which compares it with the skill carried in the event.
    /// </summary>
    public Skill triggerSkill = Skill.Repair;
    /// <summary>
    /// Only read by CheckObjectiveOnStart. Any accepts every stored state, and None also matches an
    /// objective that has no stored entry.
    /// </summary>
    public ObjectiveState triggerObjectiveState;

    /// <summary>
    /// Lines and labels created by UpdateLineTargets and kept between calls. Entries are reused by
    /// position, so the Nth target drawn on the next call reuses the Nth entry.
    /// </summary>
    private List<LineRenderer> currentLines = new List<LineRenderer>();
    private List<TextMeshPro> currentTexts = new List<TextMeshPro>();

    /// <summary>
    /// Triggered checks these in list order and all must pass. DeserializeEntity replaces both
    /// lists entirely.
    /// </summary>
    public List<ScripCondition> conditions;
    public List<ScriptEventResponse> responses;

    /// <summary>
    /// Clears the fired flag, then registers for events. Subscriptions are made only on the master
    /// client, so on other clients these subscriptions never route events here. Each trigger kind
    /// maps to one event type, with two exceptions. The four death-driven kinds share the unit
    /// death event. CountUnitsInZone subscribes to both zone enter and zone exit so it can recount
    /// after every change.
    /// </summary>
    public override void InitEntity()
    {
        base.InitEntity();
        this.hasTriggered = false;

        // check for trigger events
        if (PhotonNetwork.isMasterClient)
        {
            // DeathEvent, AllTargetsDead, TeamDied and CountAliveOnTeam are all re-evaluated on
            // each unit death; OnUnitDeath separates them by triggerType.
            if (this.triggerType == ScriptTriggerType.DeathEvent || this.triggerType == ScriptTriggerType.AllTargetsDead || this.triggerType == ScriptTriggerType.TeamDied || this.triggerType == ScriptTriggerType.CountAliveOnTeam)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.UnitDeathEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.ObjectDestroyedEvent)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.ObjectDestroyedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.DoorUsedEvent)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.DoorUsedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.SwitchUsedEvent)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.SwitchUsedEvent, this);
            }

            // CountUnitsInZone appears in both this check and the next, so one instance receives
            // both zone enter and zone exit events.
            if (this.triggerType == ScriptTriggerType.ZoneEnterEvent || this.triggerType == ScriptTriggerType.CountUnitsInZone)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.ZoneEnteredEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.ZoneExitEvent || this.triggerType == ScriptTriggerType.CountUnitsInZone)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.ZoneExitedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.WaveEnded)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.WaveEndedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.WaveStarted)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.WaveStartedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.TimerEnded)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.TimerEndedEvent, this);
            }

            // CheckObjectiveOnStart uses the round start event as the moment to read the stored
            // campaign objective state.
            if (this.triggerType == ScriptTriggerType.RoundStarted || this.triggerType == ScriptTriggerType.CheckObjectiveOnStart)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.RoundStartedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.TopicDiscussed)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.DialogOccuredEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.DialogueEnded)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.DialogEndedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.SkillUsedEvent)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.SkillUsedEvent, this);
            }

            if (this.triggerType == ScriptTriggerType.MissionExited)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.MissionExited, this);
            }

            if (this.triggerType == ScriptTriggerType.VideoEnded)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.VideoEnded, this);
            }

            if (this.triggerType == ScriptTriggerType.ItemPickedUp)
            {
                ScriptEngine.GetInstance().SubscribeToEvents(ScriptEventType.ItemPickedUp, this);
            }
        }
    }

    /// <summary>
    /// Entry point for events delivered by the script engine. It returns early when there is no
    /// GameManager, or when a once-only event has already fired. Otherwise it routes by event type
    /// to one handler, and that handler still checks triggerType itself.
    /// </summary>
    public void ProcessEvent(ScriptEvetData eventData)
    {
        if (GameManager.GetInstance() == null)
        {
            // no game context, non-valid reference entity
            return;
        }

        // hasTriggered is only set after every condition passes. A once-only event whose
        // conditions failed therefore stays armed and can fire on a later event.
        if (this.triggerOnlyOnce && this.hasTriggered)
        {
            // already used and does not respond to events
            return;
        }

        // process trigger
        switch (eventData.eventType)
        {
            case ScriptEventType.SkillUsedEvent: this.OnSkillUsed(eventData); break;
            case ScriptEventType.SwitchUsedEvent: this.OnSwitchStateChanged(eventData); break;
            case ScriptEventType.ZoneEnteredEvent: this.OnZoneEntered(eventData); break;
            case ScriptEventType.ZoneExitedEvent: this.OnZoneExited(eventData); break;
            case ScriptEventType.UnitDeathEvent: this.OnUnitDeath(eventData); break;
            case ScriptEventType.ObjectDestroyedEvent: this.OnObjectDestroyed(eventData); break;
            case ScriptEventType.DoorUsedEvent: this.OnDoorUsed(eventData); break;
            case ScriptEventType.WaveEndedEvent: this.OnWaveEnded(eventData); break;
            case ScriptEventType.WaveStartedEvent: this.OnWaveStarted(eventData); break;
            case ScriptEventType.TimerEndedEvent: this.OnTimerEndedEvent(eventData); break;
            case ScriptEventType.RoundStartedEvent: this.OnRoundStartedEvent(eventData); break;
            case ScriptEventType.DialogOccuredEvent: this.OnTopicDiscussed(eventData); break;
            case ScriptEventType.DialogEndedEvent: this.OnDialogueEnded(eventData); break;
            case ScriptEventType.ConstructionEvent: break;
            case ScriptEventType.MissionExited: this.OnMissionExited(eventData); break;
            case ScriptEventType.VideoEnded: this.OnVideoEnded(eventData); break;
            case ScriptEventType.ItemPickedUp: this.OnItemPickedUp(eventData); break;
            // Construction events are accepted above without effect; any type not listed in this
            // switch is only logged.
            default: Debug.LogError("Missing case in ScriptEvent.ProcessEvent " + eventData.eventType); break;
        }
    }

    /// <summary>
    /// Handles the four death-driven trigger kinds. Because triggerType holds a single value, at
    /// most one of the blocks below acts for a given instance. The event's target is taken as the
    /// unit that died, and its source is the entity whose team DeathEvent filters on.
    /// </summary>
    public void OnUnitDeath(ScriptEvetData eventData)
    {
        UnitController targetUnit = eventData.targerEntity as UnitController;
        Entity sourceEntity = eventData.sourceEntity;

        // check if a unit with specific if has died
        if (this.triggerType == ScriptTriggerType.DeathEvent && targetUnit != null && !targetUnit.IsAlive())
        {
            // An empty tag accepts the death of any unit. With a team filter other than -1, a null
            // source never passes.
            if (this.triggerTagName.Length == 0 || targetUnit.tagName == this.triggerTagName)
            {
                if (this.triggerTeam == -1 || (sourceEntity != null && sourceEntity.team == this.triggerTeam))
                {
                    Triggered(eventData);
                }
            }
        }

        // AllTargetsDead: check if there are any other targets on the map with the same tagID and if not, trigger the event.
        if (this.triggerType == ScriptTriggerType.AllTargetsDead && targetUnit != null)
        {
            // AllTargetsDead checks the dead unit's own team, not the source's, before scanning
            // for survivors.
            if (this.triggerTagName.Length == 0 || targetUnit.tagName == this.triggerTagName)
            {
                if (!targetUnit.IsAlive())
                {
                    if (this.triggerTeam == -1 || targetUnit.team == this.triggerTeam)
                    {
                        // Candidates come from a tag search when a tag is set, or from all units
                        // when only a team is set. With neither set, the list stays empty.
                        List<Entity> remainingTargets = new List<Entity>();
                        if (this.triggerTagName.Length > 0)
                        {
                            remainingTargets = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(this.triggerTagName);
                        }
                        else if (this.triggerTeam > -1)
                        {
                            remainingTargets = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit);
                        }

                        // Starts false for an empty list, so nothing fires when no candidates were
                        // found. Each candidate must match the tag exactly and pass the team
                        // filter, and any living destructible among them cancels the trigger. If
                        // the search returns the unit that just died, it does not block, since it
                        // is no longer alive. Example: with three tagged guards where two are dead
                        // and the third is dying now, no living match remains and the event fires.
                        bool noMoreTargets = remainingTargets.Count > 0;
                        for (int i = 0; i < remainingTargets.Count; i++)
                        {
                            if (remainingTargets[i].tagName == this.triggerTagName)
                            {
                                if (this.triggerTeam == -1 || remainingTargets[i].team == this.triggerTeam)
                                {
                                    if (remainingTargets[i] is DestructibleEntity)
                                    {
                                        if (((DestructibleEntity)remainingTargets[i]).IsAlive())
                                        {
                                            noMoreTargets = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (noMoreTargets)
                        {
                            Triggered(eventData);
                        }

                    }
                }
            }
        }

        // TeamDied: check if a team died
        if (this.triggerType == ScriptTriggerType.TeamDied && this.triggerTeam != -1)
        {
            // Re-checked on every unit death, whichever unit died. It fires once the GameManager
            // reports that no unit of triggerTeam is alive.
            if (!GameManager.GetInstance().IsTeamAlive(this.triggerTeam))
            {
                Triggered(eventData);
            }
        }

        // CountAliveOnTeam: compare the number of alive units in a team
        if (this.triggerType == ScriptTriggerType.CountAliveOnTeam && this.triggerTeam != -1)
        {
            // Recounted after each death. Example: with comparison type Less and value 3, the
            // event fires when the team drops from 3 to 2 living units.
            int aliveUnitCount = GameManager.GetInstance().CountAliveUnitsInTeam(this.triggerTeam);
            if (CompareInt(this.triggerComparisonType, aliveUnitCount, this.triggerComparisonValue))
            {
                Triggered(eventData);
            }
        }
    }

    /// <summary>
    /// Uses the same filter pattern as DeathEvent, but for destructible objects. The target must be
    /// a DestructibleEntity that is no longer alive. Its tag must match unless triggerTagName is
    /// empty. The source's team must match unless triggerTeam is -1, and a null source passes only
    /// in that -1 case.
    /// </summary>
    public void OnObjectDestroyed(ScriptEvetData eventData)
    {
        DestructibleEntity targetEntity = eventData.targerEntity as DestructibleEntity;
        Entity sourceEntity = eventData.sourceEntity;

        // check if a unit with specific if has died
        if (this.triggerType == ScriptTriggerType.ObjectDestroyedEvent && targetEntity != null && !targetEntity.IsAlive())
        {
            if (this.triggerTagName.Length == 0 || targetEntity.tagName == this.triggerTagName)
            {
                if (this.triggerTeam == -1 || (sourceEntity != null && sourceEntity.team == this.triggerTeam))
                {
                    Triggered(eventData);
                }
            }
        }
    }

    /// <summary>
    /// Fires when the used door's tag equals triggerTagName exactly; an empty triggerTagName here
    /// matches only a door whose tag is also empty. The unit that used the door is then filtered by
    /// team and, unless triggerTagName2 is empty, by its own tag.
    /// </summary>
    public void OnDoorUsed(ScriptEvetData eventData)
    {
        UnitController sourceUnit = eventData.sourceEntity as UnitController;
        Entity targetEntity = eventData.targerEntity;

        if (this.triggerType == ScriptTriggerType.DoorUsedEvent && targetEntity.tagName == this.triggerTagName)
        {
            if (this.triggerTeam == -1 || (sourceUnit.team == this.triggerTeam))
            {
                if (this.triggerTagName2.Length == 0 || sourceUnit.tagName == this.triggerTagName2)
                {
                    Triggered(eventData);
                }
            }
        }
    }

    /// <summary>
    /// Follows the same sequence as OnDoorUsed, for switches: an exact switch tag, then the acting
    /// unit's team and optional tag.
    /// </summary>
    public void OnSwitchStateChanged(ScriptEvetData eventData)
    {
        UnitController sourceUnit = eventData.sourceEntity as UnitController;
        Entity targetEntity = eventData.targerEntity;

        if (this.triggerType == ScriptTriggerType.SwitchUsedEvent && targetEntity.tagName == this.triggerTagName)
        {
            if (this.triggerTeam == -1 || (sourceUnit.team == this.triggerTeam))
            {
                if (this.triggerTagName2.Length == 0 || sourceUnit.tagName == this.triggerTagName2)
                {
                    Triggered(eventData);
                }
            }
        }
    }

    /// <summary>
    /// Follows the door pattern with one extra filter: the skill carried in the event must equal
    /// the triggerSkill field. The local variable of the same name holds the event's skill, so the
    /// field is reached through this.
    /// </summary>
    public void OnSkillUsed(ScriptEvetData eventData)
    {
        UnitController sourceUnit = eventData.sourceEntity as UnitController;
        Entity targetEntity = eventData.targerEntity;
        Skill triggerSkill = eventData.skill;

        // The target tag must match exactly here as well; an empty triggerTagName is not a
        // wildcard.
        if (this.triggerType == ScriptTriggerType.SkillUsedEvent && targetEntity.tagName == this.triggerTagName)
        {
            if (this.triggerSkill == triggerSkill)
            {
                if (this.triggerTeam == -1 || (sourceUnit.team == this.triggerTeam))
                {
                    if (this.triggerTagName2.Length == 0 || sourceUnit.tagName == this.triggerTagName2)
                    {
                        Triggered(eventData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For ZoneEnterEvent, the target's tag is matched against triggerTagName, and the source's
    /// team and tag against triggerTeam and triggerTagName2. Empty tags and a team of -1 accept
    /// anything.
    /// </summary>
    public void OnZoneEntered(ScriptEvetData eventData)
    {
        Entity sourceEntity = eventData.sourceEntity;
        Entity targetEntity = eventData.targerEntity;

        // zone enter trigger, wait until a matching entity enters the zone
        if (this.triggerType == ScriptTriggerType.ZoneEnterEvent)
        {
            if (this.triggerTeam == -1 || sourceEntity.team == this.triggerTeam)
            {
                if (this.triggerTagName.Length == 0 || targetEntity.tagName == this.triggerTagName)
                {
                    if (this.triggerTagName2.Length == 0 || sourceEntity.tagName == this.triggerTagName2)
                    {
                        Triggered(eventData);
                    }
                }
            }
        }

        // count units in zone trigger
        if (this.triggerType == ScriptTriggerType.CountUnitsInZone)
        {
            // CountUnitsInZone ignores which entity entered and recounts from scratch. It collects
            // living units with the matching tag and team from every zone found with
            // triggerTagName. The set counts a unit standing in two overlapping zones only once.
            // Example: with GreaterEquals 2, the event fires when the second living team unit
            // enters the zone.
            HashSet<UnitController> unitEntersInZone = new HashSet<UnitController>();

            List<Entity> zones = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone, this.triggerTagName);
            foreach (Entity zoneEntity in zones)
            {
                GenericZone zone = zoneEntity as GenericZone;
                // Only the keys of entitiesInZone are read. Entities that are not units, such as
                // items in the zone, are skipped by the cast check below.
                foreach (Entity entityInZone in zone.entitiesInZone.Keys)
                {
                    UnitController unitInZone = entityInZone as UnitController;
                    if (unitInZone != null)
                    {
                        if (this.triggerTagName2.Length == 0 || unitInZone.tagName == this.triggerTagName2)
                        {
                            if (unitInZone.IsAlive())
                            {
                                if (this.triggerTeam == -1 || unitInZone.team == this.triggerTeam)
                                {
                                    // add only once
                                    if (!unitEntersInZone.Contains(unitInZone))
                                    {
                                        unitEntersInZone.Add(unitInZone);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (CompareInt(this.triggerComparisonType, unitEntersInZone.Count, this.triggerComparisonValue))
            {
                Triggered(eventData);
            }
        }
    }

    /// <summary>
    /// Exit counterpart of OnZoneEntered. ZoneExitEvent uses the same three filters as
    /// ZoneEnterEvent.
    /// </summary>
    public void OnZoneExited(ScriptEvetData eventData)
    {
        Entity sourceEntity = eventData.sourceEntity;
        Entity targetEntity = eventData.targerEntity;

        // an entity leaves a zone
        if (this.triggerType == ScriptTriggerType.ZoneExitEvent)
        {
            if (this.triggerTeam == -1 || sourceEntity.team == this.triggerTeam)
            {
                if (this.triggerTagName.Length == 0 || targetEntity.tagName == this.triggerTagName)
                {
                    if (this.triggerTagName2.Length == 0 || sourceEntity.tagName == this.triggerTagName2)
                    {
                        Triggered(eventData);
                    }
                }
            }
        }

        // count units in zone trigger
        if (this.triggerType == ScriptTriggerType.CountUnitsInZone)
        {
            // This side counts with a plain counter instead of a set. A unit present in two
            // matching zones adds 1 for each zone here, while the enter side counts it once.
            int unitCount = 0;

            List<Entity> zones = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone, this.triggerTagName);

            foreach (Entity zoneEntity in zones)
            {
                GenericZone zone = zoneEntity as GenericZone;
                foreach (Entity entityInZone in zone.entitiesInZone.Keys)
                {
                    UnitController unitInZone = entityInZone as UnitController;
                    if (unitInZone != null)
                    {
                        if (this.triggerTagName2.Length == 0 || unitInZone.tagName == this.triggerTagName2)
                        {
                            if (unitInZone.IsAlive())
                            {
                                if (this.triggerTeam == -1 || unitInZone.team == this.triggerTeam)
                                {
                                    unitCount++;
                                }
                            }
                        }
                    }
                }
            }

            if (CompareInt(this.triggerComparisonType, unitCount, this.triggerComparisonValue))
            {
                Triggered(eventData);
            }
        }
    }

    public void OnWaveEnded(ScriptEvetData eventData)
    {
        // The wave system name must equal triggerTagName. Example: triggerWaveIndex 2 fires only
        // when the event's zero-based waveIndex is 1, and 0 fires at the end of every wave of that
        // system.
        if (this.triggerType == ScriptTriggerType.WaveEnded && eventData.waveSystemName == this.triggerTagName)
        {
            if (this.triggerWaveIndex == 0 || eventData.waveIndex == this.triggerWaveIndex -1)
            {
                Triggered(eventData);
            }
        }
    }

    public void OnWaveStarted(ScriptEvetData eventData)
    {
        if (this.triggerType == ScriptTriggerType.WaveStarted && eventData.waveSystemName == this.triggerTagName)
        {
            // Uses the same one-based wave matching as OnWaveEnded, applied when a wave starts.
            if (this.triggerWaveIndex == 0 || eventData.waveIndex == this.triggerWaveIndex - 1)
            {
                Triggered(eventData);
            }
        }
    }

    /// <summary>
    /// The event's source is taken as the Timer. Its tag must equal triggerTagName exactly, and its
    /// team must match unless triggerTeam is -1.
    /// </summary>
    public void OnTimerEndedEvent(ScriptEvetData eventData)
    {
        Timer timer = eventData.sourceEntity as Timer;

        if (this.triggerType == ScriptTriggerType.TimerEnded && timer.tagName == this.triggerTagName)
        {
            if (this.triggerTeam == -1 || timer.team == this.triggerTeam)
            {
                Triggered(eventData);
            }
        }
    }

    /// <summary>
    /// RoundStarted fires unconditionally. CheckObjectiveOnStart compares the campaign objective
    /// state stored under triggerTagName with triggerObjectiveState.
    /// </summary>
    public void OnRoundStartedEvent(ScriptEvetData eventData)
    {
        if (this.triggerType == ScriptTriggerType.RoundStarted)
        {
            Triggered(eventData);
        }
        else if (this.triggerType == ScriptTriggerType.CheckObjectiveOnStart)
        {
            // With a stored entry, the event fires on an exact state match or when the filter is
            // Any. Without one, only a None filter fires. Example: a None filter fires for an
            // objective that was never stored, but for a stored objective only when its state is
            // None.
            if (GameManager.GetInstance().campaignObjectiveStateStorage.ContainsKey(this.triggerTagName))
            {
                int currentState = (int)GameManager.GetInstance().campaignObjectiveStateStorage[this.triggerTagName];
                if (currentState == (int)this.triggerObjectiveState || this.triggerObjectiveState == ObjectiveState.Any)
                {
                    // condition matches
                    Triggered(eventData);
                }
            }
            else
            {
                if (this.triggerObjectiveState == ObjectiveState.None)
                {
                    // condition matches
                    Triggered(eventData);
                }
            }
        }
    }

    public void OnTopicDiscussed(ScriptEvetData eventData)
    {
        // Both the dialogue ID and the topic ID must match exactly. Equals is called on the
        // trigger fields, so an empty field is not a wildcard here.
        if (this.triggerType == ScriptTriggerType.TopicDiscussed && this.triggerTagName.Equals( eventData.dialogueID) && this.triggerTagName2.Equals(eventData.topicID))
        {
            Triggered(eventData);
        }
    }

    public void OnDialogueEnded(ScriptEvetData eventData)
    {

        // Matches on the dialogue ID alone; any topic is accepted.
        if (this.triggerType == ScriptTriggerType.DialogueEnded && this.triggerTagName.Equals(eventData.dialogueID))
        {
            Triggered(eventData);
        }
    }

    public void OnMissionExited(ScriptEvetData eventData)
    {
        // No filter is applied, so every mission exit event fires this trigger.
        if (this.triggerType == ScriptTriggerType.MissionExited)
        {
            Triggered(eventData);
        }
    }

    public void OnVideoEnded(ScriptEvetData eventData)
    {
        // Matches when the event's objectiveID ends with triggerTagName. Since every string ends
        // with the empty string, an empty triggerTagName matches every video.
        if (this.triggerType == ScriptTriggerType.VideoEnded && eventData.objectiveID.EndsWith(this.triggerTagName))
        {
            Triggered(eventData);
        }
    }

    /// <summary>
    /// Filters by item tag, picking unit's tag, item asset ID and picking unit's team. Empty tags,
    /// an asset ID of 0 and a team of -1 each mean any.
    /// </summary>
    public void OnItemPickedUp(ScriptEvetData eventData)
    {
        UnitController sourceUnit = eventData.sourceEntity as UnitController;
        Item pickedItem = eventData.targerEntity as Item;

        if (this.triggerType == ScriptTriggerType.ItemPickedUp)
        {
            if (this.triggerTagName.Length == 0 || pickedItem.tagName == this.triggerTagName)
            {
                if (this.triggerTagName2.Length == 0 || sourceUnit.tagName == this.triggerTagName2)
                {
                    // the wave index field holds the item asset id for this trigger
                    if (this.triggerWaveIndex == 0 || pickedItem.itemData.assetID == this.triggerWaveIndex)
                    {
                        // With a team filter other than -1, a null source never passes.
                        if (this.triggerTeam == -1 || (sourceUnit != null && sourceUnit.team == this.triggerTeam))
                        {
                            Triggered(eventData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gate between a matched event and its responses. Conditions are checked in list order, and
    /// the first failure returns with no state change. Later conditions are then not evaluated and
    /// the event stays armed. Only when all pass is hasTriggered set, before the responses run. Any
    /// event delivered to this instance while the responses run therefore already sees it as fired.
    /// </summary>
    private void Triggered(ScriptEvetData eventData)
    {

        Debug.Log("Triggered " + this.triggerType);
        // check conditions
        for (int i = 0; i < this.conditions.Count; i++ )
        {
            if (!CheckCondition(this.conditions[i], eventData))
            {
                // condition not fullfilled
                return;
            }
        }


        hasTriggered = true;
        ExecuteResponses(eventData, this.responses);
    }

    /// <summary>
    /// Evaluates one condition against the current world state. eventData is used only to resolve
    /// source or target units for UnitHasItem. Each case either returns directly or breaks to the
    /// final return false. A case that finds no match, a team of -1 for IsTeamDead or IsTeamAlive,
    /// or an unknown type all count as failure.
    /// </summary>
    public bool CheckCondition(ScripCondition condition, ScriptEvetData eventData)
    {
        // Never changes in this method, so the |= below simply sets inZone to true once a match is
        // found.
        bool and = true;

        switch (condition.conditionType)
        {
            // Uses the same scan as the AllTargetsDead trigger, driven by the condition's fields.
            // It passes only when candidates were found and none of those matching the exact tag
            // and team is a living destructible.
            case ScriptConditionType.AreAllTargetsDead:
                List<Entity> remainingTargets = new List<Entity>();
                if (condition.conditionTagName.Length > 0)
                {
                    remainingTargets = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(condition.conditionTagName);
                }
                else if (condition.conditionTeam > -1)
                {
                    remainingTargets = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit);
                }

                bool noMoreTargets = remainingTargets.Count > 0;
                for (int i = 0; i < remainingTargets.Count; i++)
                {
                    if (remainingTargets[i].tagName == condition.conditionTagName)
                    {
                        if (condition.conditionTeam == -1 || remainingTargets[i].team == condition.conditionTeam)
                        {
                            if (remainingTargets[i] is DestructibleEntity)
                            {
                                if (((DestructibleEntity)remainingTargets[i]).IsAlive())
                                {
                                    noMoreTargets = false;
                                }
                            }
                        }
                    }
                }
                    
                return noMoreTargets;
            // Targets are looked up by conditionTagName2, but only when conditionTagName, the zone
            // tag, is non-empty. Zones are the entities of zone type tagged conditionTagName. The
            // result becomes true as soon as one living destructible target sits in any of those
            // zones.
            case ScriptConditionType.IsEntityInZone:
                List<Entity> targetEntities = new List<Entity>();
                if (condition.conditionTagName.Length > 0)
                {
                    targetEntities = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(condition.conditionTagName2);
                }

                List<Entity> zones = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName, EntityType.Zone);

                // Stays false when there are no targets or no zones.
                bool inZone = false;
                for (int i = 0; i < targetEntities.Count; i++)
                {
                    if (targetEntities[i] is DestructibleEntity)
                    {
                        if (((DestructibleEntity)targetEntities[i]).IsAlive())
                        {
                            for (int j = 0; j < zones.Count; j++)
                            {
                                if (((GenericZone)zones[j]).entitiesInZone.ContainsKey(targetEntities[i]))
                                {
                                    inZone |= and;
                                }
                            }
                        }
                    }
                }

                return inZone;
            // Counts living units tagged conditionTagName2 and matching the team that sit in at
            // least one zone tagged conditionTagName. The set counts a unit in overlapping zones
            // once. The count goes through CompareInt, so a LessEquals 0 condition passes when no
            // such unit is inside.
            case ScriptConditionType.CountUnitsInZone:
                List<Entity> unitsInMission = new List<Entity>();
                if (condition.conditionTagName.Length > 0)
                {
                    unitsInMission = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName2, EntityType.Unit);
                }
                else if (condition.conditionTeam > -1)
                {
                    unitsInMission = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit);
                }

                List<Entity> tempZones = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName, EntityType.Zone);
                HashSet<UnitController> unitsInZone = new HashSet<UnitController>();

                for (int i = 0; i < unitsInMission.Count; i++)
                {
                    if (unitsInMission[i].tagName == condition.conditionTagName2)
                    {
                        if (condition.conditionTeam == -1 || unitsInMission[i].team == condition.conditionTeam)
                        {
                            if (unitsInMission[i] is UnitController)
                            {
                                if (((UnitController)unitsInMission[i]).IsAlive())
                                {
                                    for (int j = 0; j < tempZones.Count; j++)
                                    {
                                        if (((GenericZone)tempZones[j]).entitiesInZone.ContainsKey(unitsInMission[i]))
                                        {
                                            // add unit, if not already in zones
                                            if (!unitsInZone.Contains((UnitController)unitsInMission[i]))
                                            {
                                                unitsInZone.Add((UnitController)unitsInMission[i]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return CompareInt(condition.conditionComparisonType, unitsInZone.Count, condition.conditionComparisonValue);
            // Looks up the wave system by name. It is active only when the system is active, the
            // wave number matches and the current wave has started spawning. An unknown name gives
            // false.
            case ScriptConditionType.IsWaveActive:
                for (int i = 0; i < GameManager.GetInstance().currentMapData.wavesystems.Count; i++)
                {
                    WaveSystem waveSystem = GameManager.GetInstance().currentMapData.wavesystems[i];
                    if (waveSystem.name.Equals(condition.conditionTagName))
                    {
                        // conditionWaveIndex is one-based with 0 meaning any, while currentWave is
                        // zero-based: a value of 1 matches currentWave 0.
                        return waveSystem.active && (condition.conditionWaveIndex == 0 || waveSystem.currentWave == condition.conditionWaveIndex - 1) && waveSystem.waves[waveSystem.currentWave].startedSpawning;
                    }
                }
                return false;
            // Passes if any entity with the tag is an active Timer; otherwise it breaks to the
            // final false.
            case ScriptConditionType.IsTimerActive:
                List<Entity> timers = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(condition.conditionTagName);
                for (int i = 0; i < timers.Count; i++)
                {
                    Timer timer = timers[i] as Timer;
                    if (timer != null)
                    {
                        if (timer.isActive)
                        {
                            return true;
                        }
                    }
                }
                break;
            // Both team checks need a real team; with -1 they break to false.
            case ScriptConditionType.IsTeamDead:
                if (condition.conditionTeam != -1)
                {
                    return !GameManager.GetInstance().IsTeamAlive(condition.conditionTeam);
                }
                break;
            case ScriptConditionType.IsTeamAlive:
                if (condition.conditionTeam != -1)
                {
                    return GameManager.GetInstance().IsTeamAlive(condition.conditionTeam);
                }
                break;
            // Unlike the two team checks, this case runs with any conditionTeam, including -1, and
            // passes it straight to the GameManager count.
            case ScriptConditionType.CountAliveUnitsOnTeam:

                int aliveUnitCount = GameManager.GetInstance().CountAliveUnitsInTeam(condition.conditionTeam);
                return CompareInt(condition.conditionComparisonType, aliveUnitCount, condition.conditionComparisonValue);
            // Uses the same stored-state rule as the CheckObjectiveOnStart trigger, evaluated when
            // the condition is checked.
            case ScriptConditionType.CheckObjectiveState:
                if (GameManager.GetInstance().campaignObjectiveStateStorage.ContainsKey(condition.conditionTagName))
                {
                    int currentState = (int)GameManager.GetInstance().campaignObjectiveStateStorage[condition.conditionTagName];
                    if (currentState == (int)condition.conditionObjectiveState || condition.conditionObjectiveState == ObjectiveState.Any)
                    {
                        // condition matches
                        return true;
                    }
                }
                else
                {
                    if (condition.conditionObjectiveState == ObjectiveState.None)
                    {
                        // condition matches
                        return true;
                    }
                }
                break;
            // Builds the units to inspect from a tag search or from the event's source or target.
            // For each listed item, the summed amount across those units must reach the listed
            // amount. Example: an entry asking for 3 of an item passes when two units hold 1 and
            // 2. An empty item list breaks to false.
            case ScriptConditionType.UnitHasItem:

                List<Entity> unitsWithItem = new List<Entity>();
                if (condition.conditionTargetType == ScriptResponseTargetType.TagName)
                {
                    if (condition.conditionTagName.Length > 0)
                    {
                        unitsWithItem = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName2, EntityType.Unit);
                    }
                    else if (condition.conditionTeam > -1)
                    {
                        unitsWithItem = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Unit);
                    }
                }
                else if (condition.conditionTargetType == ScriptResponseTargetType.Source)
                {
                    // An entity that is not a unit adds null here, and the summing loop below
                    // skips it through its null check.
                    unitsWithItem.Add(eventData.sourceEntity as UnitController);
                }
                else if (condition.conditionTargetType == ScriptResponseTargetType.Target)
                {
                    unitsWithItem.Add(eventData.targerEntity as UnitController);
                }

                // Every item entry must be satisfied. A single short entry turns the result false,
                // but the loop still finishes.
                if (condition.conditionItemRefs.Count > 0)
                {
                    bool noMoreItems = true;

                    for (int i = 0; i < condition.conditionItemRefs.Count; i++)
                    {
                        int sumAmount = 0;
                        ItemRef itemRef = condition.conditionItemRefs[i];

                        foreach (Entity targetEntity in unitsWithItem)
                        {
                            UnitController targetUnit = targetEntity as UnitController;
                            if (targetUnit != null)
                            {
                                sumAmount += targetUnit.inventory.GetAmountOfItem(itemRef.itemID);
                            }
                        }

                        if (sumAmount < itemRef.amount)
                        {
                            noMoreItems = false;
                        }
                    }

                    return noMoreItems;
                }
                break;
            // Uses the same summing rule as UnitHasItem, over the units of every connected player
            // on conditionTeam.
            case ScriptConditionType.TeamHasItem:

                List<Entity> unitsWithItemTeam = new List<Entity>();

                // Players flagged as disconnected are left out, so their units' items do not count
                // toward the team total.
                for (int i = 0; i < GameManager.GetInstance().players.Count; i++)
                {
                    PlayerInfo playerInfo = GameManager.GetInstance().players[i];
                    if (!playerInfo.disconnected)
                    {
                        if (playerInfo.team == condition.conditionTeam)
                        {
                            foreach (UnitController unit in playerInfo.units)
                            {
                                unitsWithItemTeam.Add(unit);
                            }
                        }
                    }
                }
            
            
                if (condition.conditionItemRefs.Count > 0)
                {
                    bool noMoreItems = true;

                    for (int i = 0; i < condition.conditionItemRefs.Count; i++)
                    {
                        int sumAmount = 0;
                        ItemRef itemRef = condition.conditionItemRefs[i];

                        foreach (Entity targetEntity in unitsWithItemTeam)
                        {
                            UnitController targetUnit = targetEntity as UnitController;
                            if (targetUnit != null)
                            {
                                sumAmount += targetUnit.inventory.GetAmountOfItem(itemRef.itemID);
                            }
                        }

                        if (sumAmount < itemRef.amount)
                        {
                            noMoreItems = false;
                        }
                    }

                    return noMoreItems;
                }
                break;
            // Passes only if at least one light was found and none of them is in the opposite
            // state. Entities that are not LightEmitters are ignored. A conditionTeam other than 0
            // or 1 never clears the result, so then any found light passes.
            case ScriptConditionType.CheckLightState:
                List<Entity> lights = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName, EntityType.Light);

                // the team field holds the expected state: 0 = on, 1 = off
                bool lightStateMatches = lights.Count > 0;
                for (int i = 0; i < lights.Count; i++)
                {
                    LightEmitter lightEmitter = lights[i] as LightEmitter;
                    if (lightEmitter != null)
                    {
                        if ((lightEmitter.GetState() && condition.conditionTeam == 1) || (!lightEmitter.GetState() && condition.conditionTeam == 0))
                        {
                            lightStateMatches = false;
                        }
                    }
                }

                return lightStateMatches;
            // Uses the same rule as CheckLightState, for Switch entities of the given tag.
            case ScriptConditionType.CheckSwitchState:
                List<Entity> switches = ScriptEngine.GetInstance().FindAllEntitiesWithTagNameAndType(condition.conditionTagName, EntityType.Switch);

                // the team field holds the expected state: 0 = on, 1 = off
                bool switchStateMatches = switches.Count > 0;
                for (int i = 0; i < switches.Count; i++)
                {
                    Switch switchEntity = switches[i] as Switch;
                    if (switchEntity != null)
                    {
                        if ((switchEntity.GetState() && condition.conditionTeam == 1) || (!switchEntity.GetState() && condition.conditionTeam == 0))
                        {
                            switchStateMatches = false;
                        }
                    }
                }

                return switchStateMatches;
            default: Debug.LogError("Missing case in ScriptEvent.CheckCondition " + condition.conditionType); break;
        }

        return false;
    }



    /// <summary>
    /// Runs every response in list order. It is static and takes the list as a parameter, so it
    /// needs no ScriptEvent instance. eventData only supplies the source and target entities for
    /// responses whose target type is Source or Target. Most responses find their subjects by tag
    /// through the ScriptEngine, and a tag that matches nothing gives them nothing to act on.
    /// </summary>
    public static void ExecuteResponses(ScriptEvetData eventData, List<ScriptEventResponse> responses)
    {


        foreach (ScriptEventResponse response in responses)
        {
            switch (response.responseType) 
            {
                case ScriptResponseType.UpdateObjective:

                    
                    // The state filter is compared with the live objective's state when that
                    // objective exists in this mission. Otherwise it uses the campaign-stored
                    // state, and failing both it uses None. Example: a None filter lets the update
                    // through for an objective that is neither loaded nor stored.
                    if (response.responseTargetID != null && response.responseTargetID.Length > 0)
                    {
                        // check filter state
                        ObjectiveState currentState = ObjectiveState.None;

                        Objective objective = GameManager.GetInstance().FindObjectiveByID(response.responseTargetID);
                        if (objective != null)
                        {
                            currentState = objective.state;
                        }
                        else
                        {
                            if (GameManager.GetInstance().campaignObjectiveStateStorage.ContainsKey(response.responseTargetID))
                            {
                                currentState = (ObjectiveState)GameManager.GetInstance().campaignObjectiveStateStorage[response.responseTargetID];
                            }
                        }

                        if (response.responseObjectiveStateFilter == ObjectiveState.Any || currentState == response.responseObjectiveStateFilter)
                        {
                            GameManager.GetInstance().UpdateObjectiveState(response.responseTargetID, (int)response.responseObjectiveState, true);
                        }

                    }
                    
                    break;
                case ScriptResponseType.ToggleDoor:
                    if (response.responseTargetID != null && response.responseTargetID.Length > 0)
                    {
                        // toggle states of all doors with the given tag name
                        List<Entity> entities = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                        foreach (Entity enitity in entities)
                        {
                            DoorEntity doorEntity = enitity as DoorEntity;
                            if (doorEntity != null)
                            {
                                // Every matching door flips from its own current state, so doors
                                // that started in different states stay different.
                                doorEntity.ToggleState(true);
                            }
                        }
                    }
                    break;
                // Only acts while the game state is Running. With responseTeam -1 no winners are
                // added and no team win is counted, but NotifyWinners and EndRound still run with
                // an empty list.
                case ScriptResponseType.Victory:
                    if (GameManager.GetInstance().currentState == GameState.Running)
                    {
                        List<PlayerInfo> winners = new List<PlayerInfo>();
                        // The team number indexes currentMapData.teams directly.
                        if (response.responseTeam != -1)
                        {
                            // set players of team to winning players
                            winners.AddRange(GameManager.GetInstance().GetPlayersInTeam(response.responseTeam, false));
                            // increase team wins
                            GameManager.GetInstance().currentMapData.teams[response.responseTeam].wins++;
                        }

                        GameManager.GetInstance().NotifyWinners(winners, RoundEndReason.ObjectiveCompleted);
                        GameManager.GetInstance().EndRound();
                    }
                    break;
                case ScriptResponseType.ActivateWaveSystem:

                    GameManager.GetInstance().ActivateWaveSystem(response.responseTargetID);

                    break;
                case ScriptResponseType.DeActivateWaveSystem:
                
                    GameManager.GetInstance().DeActivateWaveSystem(response.responseTargetID);

                    break;
                case ScriptResponseType.ActivateTimer:
                    List <Entity> timers = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < timers.Count; i++)
                    {
                        Timer timer = timers[i] as Timer;
                        if (timer != null)
                        {
                            timer.Activate();
                        }
                    }
                    break;
                case ScriptResponseType.DeActivateTimer:
                    List<Entity> timers2 = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < timers2.Count; i++)
                    {
                        Timer timer = timers2[i] as Timer;
                        if (timer != null)
                        {
                            timer.DeActivate();
                        }
                    }
                    break;
                // Starts one respawn coroutine per player that still has a network player, hosted
                // on the GameManager.
                case ScriptResponseType.RespawnDeadPlayers:

                    for (int i = 0; i < GameManager.GetInstance().players.Count; i++ )
                    {
                        PlayerInfo playerInfo = GameManager.GetInstance().players[i];
                        // player is connected
                        if (playerInfo.photonPlayer != null)
                        {
                            GameManager.GetInstance().StartCoroutine(GameManager.GetInstance().RespawnDeadPlayerUnits(playerInfo));
                        }
                    }
                
                    break;
                // Matching entities are cast straight to SpawnPoint. The typed search with the tag
                // is what keeps other entity kinds out of the list.
                case ScriptResponseType.EnableSpawn:
                    List <Entity> spawns1 = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Spawn, response.responseTargetID);
                    foreach (Entity spawnE in spawns1)
                    {
                        ((SpawnPoint)spawnE).isSpawnEnabled = true;
                    }

                    break;
                case ScriptResponseType.DisableSpawn:
                    List <Entity> spawns2 = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Spawn, response.responseTargetID);
                    foreach (Entity spawnE in spawns2)
                    {
                        ((SpawnPoint)spawnE).isSpawnEnabled = false;
                    }

                    break;
                // Zones are selected with the same typed search and cast straight to GenericZone,
                // then enabled; the next case disables them.
                case ScriptResponseType.EnableZone:
                    List <Entity> zones1 = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone, response.responseTargetID);
                    foreach (Entity zoneE in zones1)
                    {
                        ((GenericZone)zoneE).SetZoneEnabled(true);
                    }

                    break;
                case ScriptResponseType.DisableZone:
                    List <Entity> zones2 = ScriptEngine.GetInstance().FindAllEntitiesByType(EntityType.Zone, response.responseTargetID);
                    foreach (Entity zoneE in zones2)
                    {
                        ((GenericZone)zoneE).SetZoneEnabled(false);
                    }
                    break;

                // The unit is resolved from the first entity with the tag, or from the event's
                // source or target. The money goes to the player who owns that unit.
                case ScriptResponseType.GivePlayerMoney:
                    UnitController playerUnit = null;
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        playerUnit = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID) as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        playerUnit = eventData.sourceEntity as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        playerUnit = eventData.targerEntity as UnitController;
                    }

                    if (playerUnit != null)
                    {
                        // responseAmount is added to cash unchanged.
                        PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(playerUnit.GetOwnerPlayerID());
                        playerInfo.cash += response.responseAmount;
                    }
                    break;

                    // Resolves the unit the same way as GivePlayerMoney, then fills its inventory.
                    case ScriptResponseType.GivePlayerItem:
                    UnitController playerUnit2 = null;
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        playerUnit2 = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID) as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        playerUnit2 = eventData.sourceEntity as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        playerUnit2 = eventData.targerEntity as UnitController;
                    }

                    // Each item reference is loaded and added. The inventory is synchronized over
                    // the unit's photon view once, after all additions.
                    if (playerUnit2 != null && response.responseItemRefs.Count > 0)
                    {
                        for (int i = 0; i < response.responseItemRefs.Count; i++)
                        {
                            playerUnit2.inventory.Add(Utilities.LoadItem(response.responseItemRefs[i], true));
                        }

                        playerUnit2.inventory.Synchronize(playerUnit2.photonView);
                        
                    }
                    break;
                // Activates tagged entities of the given team, or all teams for -1, and registers
                // visible ones with the LOS manager. DisableEntity below reverses both steps, so
                // line-of-sight tracking follows the object's active state.
                case ScriptResponseType.EnableEntity:
                    List <Entity> entities1 = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < entities1.Count; i++)
                    {
                        if (response.responseTeam == -1 || entities1[i].team == response.responseTeam)
                        {
                            entities1[i].gameObject.SetActive(true);
                            if (entities1[i] is VisibleEntity)
                            {
                                LOSManager.GetInstance().RegisterVisibleEntity((VisibleEntity)entities1[i]);
                            }
                        }
                    }
                    break;
                case ScriptResponseType.DisableEntity:
                    List <Entity> entities2 = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < entities2.Count; i++)
                    {
                        if (response.responseTeam == -1 || entities2[i].team == response.responseTeam)
                        {
                            entities2[i].gameObject.SetActive(false);
                            if (entities2[i] is VisibleEntity)
                            {
                                LOSManager.GetInstance().UnRegisterVisibleEntity((VisibleEntity)entities2[i]);
                            }
                        }
                    }
                    break;
                // Only DestructibleEntity instances are killed, through a Die RPC to all clients.
                // The RPC carries a direction opposite the entity's facing plus fixed arguments.
                case ScriptResponseType.DestroyEntity:
                    List<Entity> destructibles = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < destructibles.Count; i++)
                    {
                        if (destructibles[i] is DestructibleEntity)
                        {
                            destructibles[i].photonView.RPC("Die", PhotonTargets.All, new object[] { -destructibles[i].transform.forward * 3000.0f, true, 4, true, 16 });
                        }
                    }
                    break;
                // Moves units under the local player, found through PhotonNetwork.player. A copy
                // of each unit's character data is appended to the player's characters, and the
                // unit stores that copy's index in charGMIndex. RemoveFromSquad and GivePlayerXP
                // rely on that index. Owner, team and role come from the player, and AI is turned
                // off.
                case ScriptResponseType.AddToSquad:
                    PlayerInfo playerInfo2 = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

                    List<Entity> units1 = new List<Entity>();
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        units1.AddRange(ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID));
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        units1.Add(eventData.sourceEntity);
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        units1.Add(eventData.targerEntity);
                    }

                    for (int i = 0; i < units1.Count; i++)
                    {
                        if (units1[i] is UnitController)
                        {
                            UnitController unit = units1[i] as UnitController;

                            // Units already in the squad are skipped, so running the response
                            // twice does not add a second character entry.
                            if (!playerInfo2.units.Contains(unit))
                            {
                                CharacterData charData = (CharacterData)unit.charInfo.Clone();
                                playerInfo2.characters.Add(charData);
                                playerInfo2.units.Add(unit);

                                unit.charGMIndex = playerInfo2.characters.IndexOf(charData);
                                unit.ownerPlayer = playerInfo2.photonPlayer;
                                unit.ownerPlayerID = playerInfo2.playerID;
                                unit.team = playerInfo2.team;
                                unit.role = playerInfo2.role;

                                unit.UpdateIndicatorColor();
                                unit.enableAI = false;
                            }
                        }
                    }

                    break;
                // Reverses AddToSquad. The unit is handed to another player, removed from the
                // selection, marked unselected and stopped.
                case ScriptResponseType.RemoveFromSquad:

                    PlayerInfo playerInfo3 = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

                    List<Entity> units2 = new List<Entity>();
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        units2.AddRange(ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID));
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        units2.Add(eventData.sourceEntity);
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        units2.Add(eventData.targerEntity);
                    }

                    for (int i = 0; i < units2.Count; i++)
                    {
                        if (units2[i] is UnitController)
                        {
                            UnitController unit = units2[i] as UnitController;

                            if (playerInfo3.units.Contains(unit))
                            {
                                // remove character from player
                                int removedCharIndex = unit.charGMIndex;
                                // Removing an entry shifts later characters down, so higher
                                // indices held by other units are lowered below. Example: removing
                                // index 1 turns units at 2 and 3 into 1 and 2.
                                playerInfo3.characters.RemoveAt(unit.charGMIndex);
                                playerInfo3.units.Remove(unit);

                                // later character entries moved down by one
                                foreach (UnitController otherUnit in playerInfo3.units)
                                {
                                    if (otherUnit.charGMIndex > removedCharIndex)
                                    {
                                        otherUnit.charGMIndex--;
                                    }
                                }

                                unit.charGMIndex = -1;

                                // assign new player
                                PlayerInfo npcPlayer = GameManager.GetInstance().GetPlayersInTeam(response.responseTeam, false)[0];
                                unit.ownerPlayerID = npcPlayer.playerID;
                                unit.ownerPlayer = npcPlayer.photonPlayer;
                                unit.team = npcPlayer.team;
                                unit.role = npcPlayer.role;
                                unit.UpdateIndicatorColor();

                                // remove it from selection
                                GUIManager.GetInstance().GetInputHandler().GetSelectedUnits().Remove(unit);
                                unit.isSelected = false;
                                unit.UpdateSelection();
                                unit.InterruptActiveStates(Action.Stop);

                                // AI takes over only when the new owner has no network player.
                                unit.enableAI = npcPlayer.photonPlayer == null;
                            }
                        }
                    }
                    break;
                // responseTargetID2 names the AI behavior. Each unit stores both the name and the
                // behaviors looked up from the map data under that name.
                case ScriptResponseType.ChangeAI:

                    List<Entity> units3 = new List<Entity>();
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        units3.AddRange(ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID));
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        units3.Add(eventData.sourceEntity);
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        units3.Add(eventData.targerEntity);
                    }

                    for (int i = 0; i < units3.Count; i++)
                    {
                        if (units3[i] is UnitController)
                        {
                            ((UnitController)units3[i]).namedAIBehavior = response.responseTargetID2;
                            ((UnitController)units3[i]).currentAIBehaviors = GameManager.GetInstance().currentMapData.GetAIBehaviorByName(response.responseTargetID2);
                        }
                    }
                    break;
                // Units are chosen by responseTargetType and sent to the position of the first
                // entity tagged responseTargetID2.
                case ScriptResponseType.OrderMoveUnit:
                    List<Entity> units4 = new List<Entity>();
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        units4.AddRange(ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID));
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        units4.Add(eventData.sourceEntity);
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        units4.Add(eventData.targerEntity);
                    }

                    Entity targetEntity = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID2);

                    for (int i = 0; i < units4.Count; i++)
                    {
                        if (units4[i] is UnitController)
                        {
                            ((UnitController)units4[i]).MoveToPoint(targetEntity.transform.position, false);
                        }
                    }
                    break;
                // Dialogue, camera and radio responses only act while the game state is Running.
                case ScriptResponseType.StartDialogue:
                    if (GameManager.GetInstance().currentState == GameState.Running)
                    {
                        Entity dialogueEntity = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID);

                        GUIManager.GetInstance().gameGUI.OpenDialogue(dialogueEntity, string.Empty);
                    }
                    break;
                case ScriptResponseType.MoveCamera:
                    if (GameManager.GetInstance().currentState == GameState.Running)
                    {
                        Entity cameraTarget = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID);

                        if (cameraTarget != null)
                        {
                            // PositionCamera is sent to all clients, so every player's camera
                            // moves to the target.
                            GameManager.GetInstance().photonView.RPC("PositionCamera", PhotonTargets.All, cameraTarget.transform.position, true);
                        }
                    }
                    break;
                case ScriptResponseType.RadioTransmission:
                    if (GameManager.GetInstance().currentState == GameState.Running)
                    {
                        GUIManager.GetInstance().gameGUI.OpenRadioTransmission(GameManager.GetInstance().currentMapData.GetRadioTransmissionByID(response.responseTargetID));
                    }
                    break;
                // XP goes to one unit, to the owner's whole squad, or to every squad on the
                // owner's team, depending on the server's XP setting. Nothing happens when XP is
                // OFF. Each gain is written to the unit's charInfo and, when charGMIndex is not
                // -1, to the owner's matching characters entry. responseAmount is truncated to
                // int, so 12.9 adds 12.
                case ScriptResponseType.GivePlayerXP:
                    UnitController responseUnit = null;
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        responseUnit = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID) as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        responseUnit = eventData.sourceEntity as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        responseUnit = eventData.targerEntity as UnitController;
                    }

                    PlayerInfo playerInfo6 = GameManager.GetInstance().FindPlayerInfo(responseUnit.GetOwnerPlayerID());

                    if (GameManager.GetInstance().serverConfig.enableXP != ServerConfig.XPSetting.OFF)
                    {
                        switch (GameManager.GetInstance().serverConfig.enableXP)
                        {
                            case ServerConfig.XPSetting.Char:
                                responseUnit.charInfo.gainedExperience += (int)response.responseAmount;
                                if (responseUnit.charGMIndex != -1)
                                {
                                    playerInfo6.characters[responseUnit.charGMIndex].gainedExperience += (int)response.responseAmount;
                                }
                                break;
                            case ServerConfig.XPSetting.Squad:
                                foreach (UnitController unit in playerInfo6.units)
                                {
                                    unit.charInfo.gainedExperience += (int)response.responseAmount;
                                    if (unit.charGMIndex != -1)
                                    {
                                        playerInfo6.characters[unit.charGMIndex].gainedExperience += (int)response.responseAmount;
                                    }
                                }
                                break;
                            case ServerConfig.XPSetting.Team:
                                List<PlayerInfo> players = GameManager.GetInstance().GetPlayersInTeam(playerInfo6.team, false);
                                foreach (PlayerInfo player in players)
                                {
                                    foreach (UnitController unit in player.units)
                                    {
                                        unit.charInfo.gainedExperience += (int)response.responseAmount;
                                        if (unit.charGMIndex != -1)
                                        {
                                            player.characters[unit.charGMIndex].gainedExperience += (int)response.responseAmount;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // Works on the first unit of the local player. Other decorations in the chosen
                // one's subcategory are removed first, then the chosen decoration is toggled.
                // Example: with A and B in one subcategory, choosing B removes A, then removes B.
                // Choosing C removes A and B, then adds C.
                case ScriptResponseType.ChangeCampaignPlayerDecoration:

                    PlayerInfo playerInfo4 = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
                    UnitController playerUnit3 = playerInfo4.units[0];

                    // Enum.Parse throws for a name that is not a DecorationID member, so
                    // responseTargetID must be an exact member name. The subcategory comes from
                    // the DecorationData attribute on that member.
                    DecorationID ChosenDecoration = (DecorationID)System.Enum.Parse(typeof(DecorationID), response.responseTargetID);
                    DecorationSubCategory subCategory = Utilities.GetEnumAttribute<DecorationID, DecorationData>(ChosenDecoration).subCategory;

                    // remove opposite decorations of same subcategory
                    for (int i = 0; i < playerUnit3.charInfo.decorations.Count; i++)
                    {
                        DecorationID decorationName = (DecorationID)System.Enum.Parse(typeof(DecorationID), playerUnit3.charInfo.decorations[i]);
                        if (ChosenDecoration != decorationName && subCategory == Utilities.GetEnumAttribute<DecorationID, DecorationData>(decorationName).subCategory)
                        {
                            // i-- keeps the index on the element that slides into the removed
                            // slot, so neighbouring matches are not skipped.
                            playerUnit3.charInfo.decorations.RemoveAt(i--);
                        }
                    }

                    // toggle decorations list
                    if (playerUnit3.charInfo.decorations.Contains(ChosenDecoration.ToString()))
                    {
                        playerUnit3.charInfo.decorations.Remove(ChosenDecoration.ToString());
                    }
                    else
                    {
                        playerUnit3.charInfo.decorations.Add(ChosenDecoration.ToString());
                    }

                    // update armor
                    playerUnit3.ShowEquipedArmor(playerUnit3.shownEquipedArmor);

                    break;
                // The order matters. Dialogue closes and campaign data is saved before the load
                // screen appears and the location changes. The new location keeps the player's
                // current world map position.
                case ScriptResponseType.OpenCampaignSubMap:

                    // hide dialogue
                    GUIManager.GetInstance().gameGUI.CloseDialogue();

                    GameManager.GetInstance().SaveDataOnCampaignLocationExit();
					
					// flag to use SP audio sources during load
					LoadingScreenUI.isSP = true;

                    // close mission GUI
                    GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);

                    CampaignLocation location = new CampaignLocation();
                    location.missionName = response.responseTargetID;
                    location.worldMapPosition = GameManager.GetInstance().playerWorldMapPosition;

                    GameManager.GetInstance().ChangeCampaignLocation(location);
                    break;
                // The location change runs as a coroutine on the GameManager with responseTargetID
                // as its argument.
                case ScriptResponseType.OpenCampaignLocation:

                    // hide dialogue
                    GUIManager.GetInstance().gameGUI.CloseDialogue();

                    GameManager.GetInstance().StartCoroutine(GameManager.GetInstance().ChangeLocationRoutine(response.responseTargetID));
                    break;
                // The video path is the map's data folder followed by responseTargetID.
                case ScriptResponseType.PlayVideo:
	                
	                MapData mapData = GameManager.GetInstance().currentMapData;
	                string folderPath = GUIManager.GetInstance().mapCache.GetMapDataFolder(mapData.mapDataLocation,
	                	mapData.publishedFileID, GameManager.GetInstance().curentCampaignName);
	                
	                // True for every map location other than official campaigns. A positive
	                // responseAmount turns on the third PlayVideo flag.
	                bool backdropLoaded = (mapData.mapDataLocation != MapDataLocation.OfficialCampaigns);
	                
                    GUIManager.GetInstance().PlayVideo(folderPath + response.responseTargetID, backdropLoaded, (response.responseAmount>0));
                    break;
                // responseTargetID2 names the destination entity.
                case ScriptResponseType.TeleportUnit:
                    Entity teleportTarget = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID2);
                    
                    // target position is required
                    if (teleportTarget == null)
                    {
                        // This return leaves ExecuteResponses entirely, so responses after this
                        // one in the list do not run.
                        return;
                    }
                    
                    UnitController teleportedUnit = null;
                    if (response.responseTargetType == ScriptResponseTargetType.TagName)
                    {
                        teleportedUnit = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID) as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Source)
                    {
                        teleportedUnit = eventData.sourceEntity as UnitController;
                    }
                    else if (response.responseTargetType == ScriptResponseTargetType.Target)
                    {
                        teleportedUnit = eventData.targerEntity as UnitController;
                    }

                    PlayerInfo playerInfo5 = GameManager.GetInstance().FindPlayerInfo(teleportedUnit.GetOwnerPlayerID());

                    // With a positive responseAmount, the whole squad of the unit's owner moves;
                    // otherwise only the unit does. Each moved unit gets a reachable point near
                    // the destination and has its states and task queue cleared. The owner's
                    // camera, if there is an owner, is sent there.
                    if (response.responseAmount > 0)
                    {
                        foreach(UnitController unit in playerInfo5.units)
                        {
                            unit.Teleport(Utilities.GetRandomReachableApproachPointNearPosition(teleportTarget.transform.position, unit, 1f), Quaternion.identity);
                            unit.InterruptActiveStates(Action.Stop);
                            unit.ClearTaskQueue(Action.Stop);
                        }
                        if (teleportedUnit.GetOwner() != null)
                        {
                            GameManager.GetInstance().photonView.RPC("PositionCamera", teleportedUnit.GetOwner(), teleportTarget.transform.position, false);
                        }
                    }
                    else
                    {
                        teleportedUnit.Teleport(Utilities.GetRandomReachableApproachPointNearPosition(teleportTarget.transform.position, teleportedUnit, 1f), Quaternion.identity);
                        teleportedUnit.InterruptActiveStates(Action.Stop);
                        teleportedUnit.ClearTaskQueue(Action.Stop);
                        if (teleportedUnit.GetOwner() != null)
                        {
                            GameManager.GetInstance().photonView.RPC("PositionCamera", teleportedUnit.GetOwner(), teleportTarget.transform.position, false);
                        }
                    }
                    break;
                // Only the first entity with the tag is used, and only if it is a LightEmitter.
                case ScriptResponseType.SwitchLight:
                    LightEmitter lightEmitter = ScriptEngine.GetInstance().FindFirstEntityWithTagName(response.responseTargetID) as LightEmitter;

                    // targert light required
                    if (lightEmitter != null)
                    {
                        // responseAmount selects the action: 0 on, 1 off, 2 toggle. Any other
                        // value leaves the light unchanged.
                        switch((int)response.responseAmount)
                        {
                            case 0: 
                                lightEmitter.isOn = true; break;
                            case 1: 
                                lightEmitter.isOn = false; break;
                            case 2: 
                                lightEmitter.isOn = !lightEmitter.isOn; break;
                        }
                    }
                    break;
                // Every CustomText with the tag takes responseTargetID2 as its text and redraws.
                case ScriptResponseType.ChangeCustomText:
                    List<Entity> textFields = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(response.responseTargetID);
                    for (int i = 0; i < textFields.Count; i++)
                    {
                        CustomText text = textFields[i] as CustomText;
                        if (text != null)
                        {
                            text.text = response.responseTargetID2;
                            text.UpdateText();
                        }
                    }
                    break;
                // Stores the campaign location named by responseTargetID as the next suggestion.
                // The checkpoint response below starts a save coroutine on the GameManager.
                case ScriptResponseType.SetNextSuggestedCampaignLocation:

                    GameManager.GetInstance().nextSuggestedLocation = GameManager.GetInstance().currentMapData.GetCampaignLocationByName(response.responseTargetID);
                    break;
                case ScriptResponseType.SaveCheckoint:
                    GameManager.GetInstance().StartCoroutine(GameManager.GetInstance().SaveCheckpointRoutine());
                    break;
                default: break;
                    
            }
        }
        

    }


    /// <summary>
    /// Every key is optional, and a missing key leaves its field at the current value. Conditions
    /// and responses, however, are always replaced by new lists. Their fields use flat keys built
    /// from an index, such as condition0TagName or response2Amount. Item pairs add a second index,
    /// as in condition1ItemID0 with condition1ItemAmount0. Without conditionCount or responseCount,
    /// the matching list ends up empty.
    /// </summary>
    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);

        // load base values

        if (serializedState.ContainsKey("scriptComment"))
        {
            this.scriptComment = (string)serializedState["scriptComment"];
        }

        if (serializedState.ContainsKey("triggerType"))
        {
            this.triggerType = (ScriptTriggerType)serializedState["triggerType"];
        }

        if (serializedState.ContainsKey("triggerTagName"))
        {
            this.triggerTagName = (string)serializedState["triggerTagName"];
        }

        if (serializedState.ContainsKey("triggerTagName2"))
        {
            this.triggerTagName2 = (string)serializedState["triggerTagName2"];
        }

        if (serializedState.ContainsKey("triggerTeam"))
        {
            this.triggerTeam = (int)serializedState["triggerTeam"];
        }

        if (serializedState.ContainsKey("triggerWaveIndex"))
        {
            this.triggerWaveIndex = (int)serializedState["triggerWaveIndex"];
        }

        if (serializedState.ContainsKey("triggerOnlyOnce"))
        {
            this.triggerOnlyOnce = (bool)serializedState["triggerOnlyOnce"];
        }

        if (serializedState.ContainsKey("triggerComparisonType"))
        {
            this.triggerComparisonType = (ComparisonType)serializedState["triggerComparisonType"];
        }
        
        if (serializedState.ContainsKey("triggerComparisonValue"))
        {
            this.triggerComparisonValue = (int)serializedState["triggerComparisonValue"];
        }

        if (serializedState.ContainsKey("triggerSkill"))
        {
            this.triggerSkill = (Skill)serializedState["triggerSkill"];
        }

        if (serializedState.ContainsKey("triggerObjectiveState"))
        {
            this.triggerObjectiveState = (ObjectiveState)serializedState["triggerObjectiveState"];
        }

        int conditionCout = 0;

        if (serializedState.ContainsKey("conditionCount"))
        {
            conditionCout = (int)serializedState["conditionCount"];
        }

        // The list is sized from the stored count, and each new condition is added before its
        // fields are filled in.
        this.conditions = new List<ScripCondition>(conditionCout);

        for (int i = 0; i < conditionCout; i++)
        {
            ScripCondition condition = new ScripCondition();
            this.conditions.Add(condition);

            if (serializedState.ContainsKey("condition" + i + "Type"))
            {
                condition.conditionType = (ScriptConditionType)serializedState["condition" + i + "Type"];
            }

            if (serializedState.ContainsKey("condition" + i + "TargetType"))
            {
                condition.conditionTargetType = (ScriptResponseTargetType)serializedState["condition" + i + "TargetType"];
            }

            if (serializedState.ContainsKey("condition" + i + "TagName"))
            {
                condition.conditionTagName = (string)serializedState["condition" + i + "TagName"];
            }

            if (serializedState.ContainsKey("condition" + i + "TagName2"))
            {
                condition.conditionTagName2 = (string)serializedState["condition" + i + "TagName2"];
            }

            if (serializedState.ContainsKey("condition" + i + "Team"))
            {
                condition.conditionTeam = (int)serializedState["condition" + i + "Team"];
            }

            if (serializedState.ContainsKey("condition" + i + "WaveIndex"))
            {
                condition.conditionWaveIndex = (int)serializedState["condition" + i + "WaveIndex"];
            }

            if (serializedState.ContainsKey("condition" + i + "ComparisonType"))
            {
                condition.conditionComparisonType = (ComparisonType)serializedState["condition" + i + "ComparisonType"];
            }

            if (serializedState.ContainsKey("condition" + i + "ComparisonValue"))
            {
                condition.conditionComparisonValue = (int)serializedState["condition" + i + "ComparisonValue"];
            }

            if (serializedState.ContainsKey("condition" + i + "ObjectiveState"))
            {
                condition.conditionObjectiveState = (ObjectiveState)serializedState["condition" + i + "ObjectiveState"];
            }

            if (serializedState.ContainsKey("condition" + i + "ItemCount"))
            {
                int itemCount = (int)serializedState["condition" + i + "ItemCount"];
                for (int j = 0; j < itemCount; j++)
                {
                    // A pair that cannot be read or cast is skipped, and the remaining pairs and
                    // fields still load.
                    try
                    {
                        condition.conditionItemRefs.Add(new ItemRef((int)serializedState["condition" + i + "ItemID" + j], (int)serializedState["condition" + i + "ItemAmount" + j]));
                    }
                    catch (System.Exception)
                    {
                    }

                }
            }
        }

        int responseCount = 0;

        if (serializedState.ContainsKey("responseCount"))
        {
            responseCount = (int)serializedState["responseCount"];
        }

        // Responses are filled in completely and then appended, one per stored index.
        this.responses = new List<ScriptEventResponse>(responseCount);

        for (int i = 0; i < responseCount; i++)
        {
            ScriptEventResponse response = new ScriptEventResponse();

            if (serializedState.ContainsKey("response" + i + "Type"))
            {
                response.responseType = (ScriptResponseType)serializedState["response" + i + "Type"];
            }

            if (serializedState.ContainsKey("response" + i + "TargetType"))
            {
                response.responseTargetType = (ScriptResponseTargetType)serializedState["response" + i + "TargetType"];
            }

            if (serializedState.ContainsKey("response" + i + "TargetID"))
            {
                response.responseTargetID = (string)serializedState["response" + i + "TargetID"];
            }

            if (serializedState.ContainsKey("response" + i + "TargetID2"))
            {
                response.responseTargetID2 = (string)serializedState["response" + i + "TargetID2"];
            }

            if (serializedState.ContainsKey("response" + i + "ObjectiveState"))
            {
                response.responseObjectiveState = (ObjectiveState)serializedState["response" + i + "ObjectiveState"];
            }

            if (serializedState.ContainsKey("response" + i + "ObjectiveStateFilter"))
            {
                response.responseObjectiveStateFilter = (ObjectiveState)serializedState["response" + i + "ObjectiveStateFilter"];
            }

            if (serializedState.ContainsKey("response" + i + "Team"))
            {
                response.responseTeam = (int)serializedState["response" + i + "Team"];
            }

            if (serializedState.ContainsKey("response" + i + "Amount"))
            {
                // The amount is stored as a float, which is why the XP and light responses cast it
                // back to int.
                response.responseAmount = (float)serializedState["response" + i + "Amount"];
            }
            
            if (serializedState.ContainsKey("response" + i + "ItemCount"))
            {
                int itemCount = (int)serializedState["response" + i + "ItemCount"];
                for (int j = 0; j < itemCount; j++)
                {
                    try
                    {
                        response.responseItemRefs.Add(new ItemRef((int)serializedState["response" + i + "ItemID" + j], (int)serializedState["response" + i + "ItemAmount" + j]));
                    }
                    catch (System.Exception)
                    {
                    }

                }
            }

            this.responses.Add(response);
        }
    }

    /// <summary>
    /// Writes the same keys that DeserializeEntity reads. Dictionary.Add throws on a duplicate key,
    /// so the dictionary must not already hold these names. Item amounts are stored as int, and
    /// ItemCount is always written so the reader knows how many pairs follow.
    /// </summary>
    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);

        serializedState.Add("scriptComment", this.scriptComment);

        serializedState.Add("triggerType", this.triggerType);
        serializedState.Add("triggerOnlyOnce", this.triggerOnlyOnce);
        serializedState.Add("triggerTagName", this.triggerTagName);
        serializedState.Add("triggerTagName2", this.triggerTagName2);
        serializedState.Add("triggerTeam", this.triggerTeam);
        serializedState.Add("triggerWaveIndex", this.triggerWaveIndex);
        serializedState.Add("triggerComparisonType", (int)this.triggerComparisonType);
        serializedState.Add("triggerComparisonValue", this.triggerComparisonValue);
        serializedState.Add("triggerSkill", (int)this.triggerSkill);
        serializedState.Add("triggerObjectiveState", (int)this.triggerObjectiveState);

        // The counts are written alongside the entries because the reader loops only as far as
        // these values say.
        serializedState.Add("conditionCount", this.conditions.Count);

        for (int i = 0; i < this.conditions.Count; i++)
        {
            serializedState.Add("condition" + i + "Type", this.conditions[i].conditionType);
            serializedState.Add("condition" + i + "TargetType", this.conditions[i].conditionTargetType);
            serializedState.Add("condition" + i + "TagName", this.conditions[i].conditionTagName);
            serializedState.Add("condition" + i + "TagName2", this.conditions[i].conditionTagName2);
            serializedState.Add("condition" + i + "Team", this.conditions[i].conditionTeam);
            serializedState.Add("condition" + i + "WaveIndex", this.conditions[i].conditionWaveIndex);
            serializedState.Add("condition" + i + "ComparisonType", (int)this.conditions[i].conditionComparisonType);
            serializedState.Add("condition" + i + "ComparisonValue", this.conditions[i].conditionComparisonValue);
            serializedState.Add("condition" + i + "ObjectiveState", (int)this.conditions[i].conditionObjectiveState);
            serializedState.Add("condition" + i + "ItemCount", this.conditions[i].conditionItemRefs.Count);

            for(int j = 0; j < this.conditions[i].conditionItemRefs.Count; j++)
            {
                serializedState.Add("condition" + i + "ItemID" + j, this.conditions[i].conditionItemRefs[j].itemID);
                serializedState.Add("condition" + i + "ItemAmount" + j, (int)this.conditions[i].conditionItemRefs[j].amount);
            }
        }

        serializedState.Add("responseCount", this.responses.Count);

        for (int i = 0; i < this.responses.Count; i++)
        {
            serializedState.Add("response" + i + "Type", this.responses[i].responseType);
            serializedState.Add("response" + i + "TargetType", this.responses[i].responseTargetType);
            serializedState.Add("response" + i + "TargetID", this.responses[i].responseTargetID);
            serializedState.Add("response" + i + "TargetID2", this.responses[i].responseTargetID2);
            serializedState.Add("response" + i + "ObjectiveState", this.responses[i].responseObjectiveState);
            serializedState.Add("response" + i + "ObjectiveStateFilter", this.responses[i].responseObjectiveStateFilter);
            serializedState.Add("response" + i + "Team", this.responses[i].responseTeam);
            serializedState.Add("response" + i + "Amount", this.responses[i].responseAmount);
            serializedState.Add("response" + i + "ItemCount", this.responses[i].responseItemRefs.Count);

            for(int j = 0; j < this.responses[i].responseItemRefs.Count; j++)
            {
                serializedState.Add("response" + i + "ItemID" + j, this.responses[i].responseItemRefs[j].itemID);
                serializedState.Add("response" + i + "ItemAmount" + j, (int)this.responses[i].responseItemRefs[j].amount);
            }
        }
    }

    /// <summary>
    /// Restores the fired flag from the save, so a once-only event that fired before saving stays
    /// silent after loading.
    /// </summary>
    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);

        this.hasTriggered = data.state;
    }

    /// <summary>
    /// hasTriggered is stored in the generic state slot of the save data.
    /// </summary>
    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);

        data.state = this.hasTriggered;
    }

    /// <summary>
    /// Rebuilds the on-map visualization. It draws one line and label per entity named by the
    /// trigger's tag, for trigger kinds that point at a tagged object, then one per entity named by
    /// each response's target ID. count runs through both passes, so new lines and labels are
    /// instantiated only past the end of the existing lists.
    /// </summary>
    public void UpdateLineTargets()
    {
        int count = 0;

        if (this.triggerTagName.Length > 0)
        {
            if (this.triggerType == ScriptTriggerType.DoorUsedEvent  || this.triggerType == ScriptTriggerType.SwitchUsedEvent  || this.triggerType == ScriptTriggerType.TimerEnded  || this.triggerType == ScriptTriggerType.ZoneEnterEvent  || this.triggerType == ScriptTriggerType.ZoneExitEvent || this.triggerType == ScriptTriggerType.CountUnitsInZone || this.triggerType == ScriptTriggerType.ObjectDestroyedEvent)
            {
                List<Entity> subjects = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(this.triggerTagName);

                foreach (Entity target in subjects)
                {
                    count++;
                    LineRenderer line;
                    if (count > currentLines.Count)
                    {
                        GameObject lineObject = GameObject.Instantiate(linePrefab.gameObject, linePrefab.transform.parent);
                        line = lineObject.GetComponent<LineRenderer>();
                        currentLines.Add(line);
                    }
                    else
                    {
                        line = currentLines[count -1];
                    }

                    // In this pass the line starts at the target and ends at this entity; the
                    // response pass below uses the opposite point order.
                    line.SetPosition(1, this.transform.position);
                    line.SetPosition(0, target.transform.position);

                    TextMeshPro text;
                    if (count > currentTexts.Count)
                    {
                        GameObject textObject = GameObject.Instantiate(textPrefab.gameObject, linePrefab.transform.parent);
                        text = textObject.GetComponent<TextMeshPro>();
                        currentTexts.Add(text);
                    }
                    else
                    {
                        text = currentTexts[count - 1];
                    }

                    text.text = triggerType.ToString();
                    // Labels are pitched 45 degrees and turned to the isometric camera's current
                    // yaw.
                    text.transform.rotation = Quaternion.Euler(45f, IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y, 0f);

                    // The label position is the target converted into this entity's local space,
                    // raised by one unit.
                    text.rectTransform.anchoredPosition3D = transform.InverseTransformPoint(target.transform.position) + Vector3.up;
                }
            }
        }

        for (int i = 0; i < this.responses.Count; i++)
        {
            if (this.responses[i].responseTargetID != null && this.responses[i].responseTargetID.Length > 0)
            {
                List<Entity> targets = ScriptEngine.GetInstance().FindAllEntitiesWithTagName(this.responses[i].responseTargetID);

                foreach (Entity target in targets)
                {
                    count++;
                    LineRenderer line;
                    if (count > currentLines.Count)
                    {
                        GameObject lineObject = GameObject.Instantiate(linePrefab.gameObject, linePrefab.transform.parent);
                        line = lineObject.GetComponent<LineRenderer>();
                        currentLines.Add(line);
                    }
                    else
                    {
                        line = currentLines[count -1];
                    }

                    // Response lines start at this entity and end at the target.
                    line.SetPosition(0, this.transform.position);
                    line.SetPosition(1, target.transform.position);

                    TextMeshPro text;
                    if (count > currentTexts.Count)
                    {
                        GameObject textObject = GameObject.Instantiate(textPrefab.gameObject, linePrefab.transform.parent);
                        text = textObject.GetComponent<TextMeshPro>();
                        currentTexts.Add(text);
                    }
                    else
                    {
                        text = currentTexts[count - 1];
                    }

                    text.text = this.responses[i].responseType.ToString();
                    text.transform.rotation = Quaternion.Euler(45f, IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y, 0f);

                    text.rectTransform.anchoredPosition3D = transform.InverseTransformPoint(target.transform.position) + Vector3.up;
                }
            }
        }

        // The template label itself shows this entity's own tag.
        textPrefab.text = tagName;
        textPrefab.transform.rotation = Quaternion.Euler(45f, IsoCameraMovement.GetInstance().transform.rotation.eulerAngles.y, 0f);

        // Lines left over from an earlier call with more targets are destroyed from the end of the
        // list.
        while (currentLines.Count > count)
        {
            Destroy(currentLines[currentLines.Count - 1].gameObject);
            currentLines.RemoveAt(currentLines.Count - 1);
        }
    }

    public Transform body;
    /// <summary>
    /// Template for new lines. Its parent also becomes the parent of every line and label created
    /// here.
    /// </summary>
    public LineRenderer linePrefab;
    /// <summary>
    /// Template for new labels, and itself the label that shows this entity's tag.
    /// </summary>
    public TextMeshPro textPrefab;

    /// <summary>
    /// Compares a live count, on the left, with a configured value, on the right. An unknown
    /// comparison type gives false. Example: with 2 and 2, GreaterEquals returns true and Greater
    /// returns false.
    /// </summary>
    public bool CompareInt(ComparisonType comparisonType, int currentValue, int targetValue)
    {
        switch (comparisonType)
        {
            case ComparisonType.Equals: return currentValue == targetValue;
            case ComparisonType.NotEquals: return currentValue != targetValue;
            case ComparisonType.Greater: return currentValue > targetValue;
            case ComparisonType.GreaterEquals: return currentValue >= targetValue;
            case ComparisonType.Less: return currentValue < targetValue;
            case ComparisonType.LessEquals: return currentValue <= targetValue;
            default: return false;
        }
    }
}
