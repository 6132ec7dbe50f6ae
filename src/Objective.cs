/*
 * Serializable objective with a target, a team (-1 for any), marker and camera options, and fields
 * for tracking state at runtime. GetDescriptionText and GetMarkerText resolve display text. If the
 * objective's own text is empty, they look up text under objectiveID. In a campaign mission, they
 * instead build a campaign text key and pass the own text as the second argument.
 * GetTargetPosition tries targetZone, then targetEntityTagName, then targetPosition, each as an
 * entity tag name. It returns Utilities.INVALID_POSITON when none resolves.
 */
using UnityEngine;

[System.Serializable]
public class Objective 
{
	public string objectiveID = string.Empty;
	public string objectiveDescription = string.Empty;
	public ObjectiveState state = ObjectiveState.Enabled;
	public int team = -1; //-1 means any team
	public string targetPosition = string.Empty;
	public string targetZone = string.Empty;
	public string targetEntityTagName = string.Empty;
	public bool hiddenObjective = false;
	public bool moveCameraAtStart = false;
	public float camTransitDuration = 0f;
	public string markerText = string.Empty;
	public bool alwaysShowInMiddle = false;
	public bool alwaysShowInCorner = false;
	public bool showObjectiveMarker = false;
	public bool markAliveOnly = false;

	public float lastUpdateTime = 0f;
	public ObjectiveState lastUpdateState;
	public float shownUntil = 0f;

	/// <summary>
	/// Chooses the GlobalObjectives key prefix instead of the current map's name when campaign text
	/// is built.
	/// </summary>
	internal bool isGlobalObjective = false;

	public string GetDescriptionText ()
	{
		// An empty description returns early, either with the text found for objectiveID or with
		// an empty string, so the campaign lookup below is skipped.
		if (objectiveDescription == null || objectiveDescription.Length == 0)
		{
			if (Texts.HasText(objectiveID))
			{
				return Texts.GetText(objectiveID, null);
			} else
			{
				return string.Empty;
			}
		}

		if (GameManager.GetInstance() != null && GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
		{
			string textID = string.Empty;
			if (isGlobalObjective)
			{
				textID = "GlobalObjectives." + objectiveID + ".Description";
			} else
			{
				// For example, on map "Harbor" objective "Obj1" gives the key
				// "Harbor.Objectives.Obj1.Description".
				textID = GameManager.GetInstance().currentMapData.name + ".Objectives." + objectiveID + ".Description";
			}

			return Texts.GetCampaignText(textID, objectiveDescription);
		}

		return objectiveDescription;
	}

	public string GetMarkerText()
	{
		// Unlike GetDescriptionText, an empty marker with no text for objectiveID + "_MarkerText"
		// does not return here. It falls through to the campaign lookup, or to the empty
		// markerText.
		if (markerText == null || markerText.Length == 0)
		{
			if (Texts.HasText(objectiveID + "_MarkerText"))
			{
				return Texts.GetText(objectiveID + "_MarkerText", null);
			}
		}

		if (GameManager.GetInstance() != null && GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
		{
			string textID = string.Empty;
			if (isGlobalObjective)
			{
				textID = "GlobalObjectives." + objectiveID + ".MarkerText";
			} else
			{
				textID = GameManager.GetInstance().currentMapData.name + ".Objectives." + objectiveID + ".MarkerText";
			}
			return Texts.GetCampaignText(textID, markerText);
		}

		return markerText;
	}

	public Vector3 GetTargetPosition()
	{
		// The zone takes priority. If the tag resolves, its entity's current position wins over
		// all other targets.
		if (targetZone.Length > 0 && ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetZone) != null)
			return ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetZone).GetCurrentPosition();

		if (targetEntityTagName.Length > 0)
		{
			// Returns the first tagged entity that is either not a DestructibleEntity or still
			// alive. If none qualifies, it returns the invalid position straight away without
			// trying targetPosition.
			if (markAliveOnly)
			{
				foreach (Entity entity in ScriptEngine.GetInstance().FindAllEntitiesWithTagName(targetEntityTagName))
				{
					if (!(entity is DestructibleEntity) || ((DestructibleEntity)entity).IsAlive())
					{
						return entity.GetCurrentPosition();
					}
				}
				return Utilities.INVALID_POSITON;
			} else
			{
				if (ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetEntityTagName) != null)
					return ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetEntityTagName).GetCurrentPosition();
			}
		}

		if (targetPosition.Length > 0 && ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetPosition) != null)
			return ScriptEngine.GetInstance().FindFirstEntityWithTagName(targetPosition).GetCurrentPosition();

		return Utilities.INVALID_POSITON;
	}
}
