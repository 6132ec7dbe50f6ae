using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEngine.SceneManagement;

/// <summary>
/// Serialized as data for a dialogue; the runtime lists below are rebuilt by Initialize and grow as
/// topics open.
/// </summary>
[Serializable()]
public class Dialogue
{
    public string dialogueID = "new dialogue";
    /// <summary>
    /// ID of inspectable object to whom this dialogue belongs to.
    /// </summary>
    public string entityTagName = String.Empty;
    public List<DialogueTopic> topics = new List<DialogueTopic>();
    public string greetingTopicID = String.Empty;

    // Runtime variables
    public List<DialogueTopic> activeTopics = new List<DialogueTopic>();
    public List<DialogueTopic> discussedTopics = new List<DialogueTopic>();

    /// <summary>
    /// Find topic with given topic ID. Returns null if topic is not found or collection is empty.
    /// </summary>
    /// <returns>The topic by ID.</returns>
    /// <param name="topicID">Topic ID.</param>
    public DialogueTopic FindTopicByID(string topicID)
    {
        // Linear search that returns the first match, so a duplicate topicID shadows any later
        // topic with the same ID.
        for (int i = 0; i < topics.Count; i++)
        {
            if (topics[i].topicID.Equals(topicID))
            {
                return topics[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Initializes runtime lists. Must be called once before starting dialogue.
    /// </summary>
    public void Initialize()
    {
        // Only activeTopics is cleared here; discussedTopics keeps its contents across calls.
        activeTopics.Clear();

        for (int i = 0; i < topics.Count; i++)
        {
            DialogueTopic topic = topics[i];

            if (topic.activeAtStart)
            {
                activeTopics.Add(topic);
            }
        }
    }

    /// <summary>
    /// Adds topics that have become active but never removes one, so a topic that later fails its
    /// conditions stays listed.
    /// </summary>
    public void RefreshActiveTopics(List<UnitController> playerUnits)
    {
        List<DialogueTopic> newTopics = GetActiveTopics(playerUnits);

        foreach (DialogueTopic topic in newTopics)
        {
            if (!activeTopics.Contains(topic))
            {
                activeTopics.Add(topic);
            }
        }
    }

    /// <summary>
    /// Returns list of topics that are active for current dialogue and game state.
    /// </summary>
    /// <returns>The active topics.</returns>
    public List<DialogueTopic> GetActiveTopics(List<UnitController> playerUnits)
    {
        // Mutates activeTopics in place and returns that same list, so callers hold a live
        // reference rather than a snapshot.
        for (int i = 0; i < topics.Count; i++)
        {
            DialogueTopic topic = topics[i];
            bool state = IsTopicActive (topic, playerUnits);

            // Discussed topics are never re-added, even when their conditions hold again.
            if (state && !activeTopics.Contains(topic) && !discussedTopics.Contains(topic))
            {
                activeTopics.Add(topic);
            }
        }
        return activeTopics;
    }

    /// <summary>
    /// Later checks overwrite earlier ones in this order: activeAtStart, inclusion objective,
    /// items, exclusion objective. The exclusion check can only turn the result off.
    /// </summary>
    public bool IsTopicActive(DialogueTopic topic, List<UnitController> playerUnits)
    {
        bool state = false;

        if (topic.activeAtStart)
        {
            state = true;
        }

        // Without a GameManager, only activeAtStart decides the result.
        if (GameManager.GetInstance() != null)
        {
            Dictionary<string, int> objectives = GameManager.GetInstance().campaignObjectiveStateStorage;

            // Check if topic should be activated by objective state..
            if (topic.inclusionObjectiveID.Length > 0)
            {
                if(objectives.ContainsKey(topic.inclusionObjectiveID))
                {
                    // An objective with no stored state counts as "None", so ObjectiveState.Any
                    // matches only once the key exists.
                    state = objectives[topic.inclusionObjectiveID] == (int)topic.inclusionObjectiveState || topic.inclusionObjectiveState == ObjectiveState.Any;
                }
                else
                {
                    state = topic.inclusionObjectiveState == ObjectiveState.None;
                }
            }

            // The item check combines with the objective result, so a topic needing both an
            // objective and items opens only when both hold.
            if(topic.inclusionItemRefs.Count > 0)
            {
                bool hasItems = true;

                for (int itemIndex = 0; itemIndex < topic.inclusionItemRefs.Count; itemIndex++)
                {
                    int itemCount = 0;
                    ItemRef itemRef = topic.inclusionItemRefs[itemIndex];

                    // Counts are summed across the whole party. For example, 1 and 2 in two
                    // inventories meet an amount of 3.
                    foreach (UnitController player in playerUnits)
                    {
                        itemCount += player.inventory.GetAmountOfItem(itemRef.itemID);
                    }

                    if(itemCount < itemRef.amount)
                    {
                        hasItems = false;
                    }
                }
                state = hasItems && (topic.inclusionObjectiveID.Length == 0 || state);
            }

            // Check if topic should be deactivated by objective state
            if (topic.exclusionObjectiveID.Length > 0)
            {
                // Excludes when a "None" objective is absent, or when a stored objective matches
                // the state or Any.
                if ((topic.exclusionObjectiveState == ObjectiveState.None && !objectives.ContainsKey(topic.exclusionObjectiveID))
                    || (objectives.ContainsKey(topic.exclusionObjectiveID) && (objectives[topic.exclusionObjectiveID] == (int)topic.exclusionObjectiveState || topic.exclusionObjectiveState == ObjectiveState.Any)))
                {
                    state = false;
                }
            }
        }
        return state;
    }
}

/// <summary>
/// Class that holds references to topic that player can ask from
/// entity he is talking to.
/// </summary>
[Serializable()]
public class DialogueTopic
{
    /// <summary>
    /// Not serialized, so it is null after deserialization unless it is set again; GetTakeText
    /// dereferences it.
    /// </summary>
    [NonSerialized()]
    private Dialogue parent;

    public string topicID = "new topic";
    public string buttonText = String.Empty;
    /// <summary>
    /// takes and takeTargets are indexed together and must have the same length for GetTakeText.
    /// </summary>
    public List<string> takes = new List<string>();
    public List<string> takeTargets = new List<string>();
    public List<string> addedTopicIDs = new List<string>();
    public List<string> removedTopicIDs = new List<string>();
    public bool activeAtStart;
    public bool repeatable;
    public bool removeitems;
    public string inclusionObjectiveID = String.Empty;
    public ObjectiveState inclusionObjectiveState = ObjectiveState.Completed;
    public string exclusionObjectiveID = String.Empty;
    public ObjectiveState exclusionObjectiveState = ObjectiveState.Completed;
    public List <ItemRef> inclusionItemRefs = new List<ItemRef>();
    public List<ScriptEventResponse> responses = new List<ScriptEventResponse>();
    
    // temp variables for localized text serialization
    internal int topicIndex;

    public DialogueTopic(Dialogue parent)
    {
        this.parent = parent;
    }

    /// <summary>
    /// Gets the text to be shown in button that launches this topic (eg. News, Upgrades, What is the name of this place). If button text is empty, text is fetched with key TopicID.buttonText
    /// </summary>
    /// <returns>The button text.</returns>
    public string GetButtonText()
    {
        if (buttonText == null || buttonText.Length == 0)
        {
            return Texts.GetText(topicID + ".buttonText");
        }
        return buttonText;
    }

    /// <summary>
    /// Gets the text of the take with given index in this topic.
    /// </summary>
    /// <returns>The take text.</returns>
    /// <param name="takeIndex">Take index.</param>
    public string GetTakeText(int takeIndex)
    {
        if (GameManager.GetInstance() != null && GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
        {
            // The key is built from the map, dialogue, topic and take. For example:
            // "<map>.Dialogue.<id>.Topics.03_<topic>.Take_01_<target>".
            string key = GameManager.GetInstance().currentMapData.name + ".Dialogue." + parent.dialogueID + ".Topics." + topicIndex.ToString("d2") + "_" + topicID + ".Take_" + takeIndex.ToString("d2") + "_" + takeTargets[takeIndex];
            // The raw take text is the fallback when no campaign text exists for the key.
            return Texts.GetCampaignText(key, takes[takeIndex]);
        }
        return takes[takeIndex];
    }
}
