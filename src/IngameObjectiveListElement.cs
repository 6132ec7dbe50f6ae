/*
 * Middle-of-screen HUD line for one objective. The text gets a failed or completed prefix, has
 * {FRAGLIMIT} replaced with the server frag limit, and is coloured by state. While shownUntil lies
 * in the future, it shows lastUpdateState and fades in and out over 0.5 seconds. Otherwise it uses
 * the current state and stays visible only for Enabled objectives marked alwaysShowInMiddle.
 * Hidden, Disabled and other-team objectives are switched off last, whatever the earlier steps
 * decided.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IngameObjectiveListElement : MonoBehaviour, IDynamicListElement<Objective>
{
	public void UpdateUI(Objective data, bool selected)
	{
		ObjectiveState objectiveState = ObjectiveState.Disabled;
		// During the display window, the state from the last update is shown rather than the live
		// state.
		if (data.shownUntil > Time.unscaledTime)
		{
			objectiveState = data.lastUpdateState;
		}
		else
		{
			objectiveState = data.state;
		}
		// The text and colour are rebuilt only when the objective or the displayed state changes.
		if (this.data != data || this.lastState != objectiveState)
		{
			base.gameObject.SetActive(true);
			this.data = data;
			this.lastState = objectiveState;
			this.text.text = ((objectiveState != ObjectiveState.Failed) ? string.Empty : Texts.GetText("UI.InGame.PDA.FailedObjectivePrefix")) + ((objectiveState != ObjectiveState.Completed) ? string.Empty : Texts.GetText("UI.InGame.PDA.CompletedObjectivePrefix")) + data.GetDescriptionText().Replace("{FRAGLIMIT}", GameManager.GetInstance().serverConfig.fragLimit.ToString());
			switch (objectiveState)
			{
			case ObjectiveState.Enabled:
				this.text.color = this.activeColor;
				break;
			case ObjectiveState.Completed:
				this.text.color = this.completedColor;
				break;
			case ObjectiveState.Failed:
				this.text.color = this.failedColor;
				break;
			}
		}
		if (data.alwaysShowInMiddle && objectiveState == ObjectiveState.Enabled)
		{
			base.gameObject.SetActive(true);
		}
		else
		{
			float num = 0.5f;
			if (data.shownUntil > Time.unscaledTime)
			{
				base.gameObject.SetActive(true);
				Color color = this.text.color;
				// Alpha fades in over the first 0.5 s and out over the last 0.5 s of the window.
				// For example, lastUpdateTime 10 and now 10.25 give 0.5. With shownUntil 20 and
				// now 19.9, the value is 0.2.
				if (Time.unscaledTime < data.lastUpdateTime + num)
				{
					color.a = Mathf.InverseLerp(data.lastUpdateTime, data.lastUpdateTime + num, Time.unscaledTime);
				}
				else if (Time.unscaledTime > data.shownUntil - num)
				{
					color.a = Mathf.InverseLerp(data.shownUntil, data.shownUntil - num, Time.unscaledTime);
				}
				this.text.color = color;
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}
		// These checks run after the visibility logic above, so any one of them hides the line.
		if (data.hiddenObjective)
		{
			base.gameObject.SetActive(false);
		}
		if (objectiveState == ObjectiveState.Disabled)
		{
			base.gameObject.SetActive(false);
		}
		if (data.team != -1 && data.team != GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
		{
			base.gameObject.SetActive(false);
		}
	}

	public Text text;

	public Color activeColor;

	public Color failedColor;

	public Color completedColor;

	private Objective data;

	private ObjectiveState lastState;
}
