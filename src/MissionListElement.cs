/*
 * Fills one mission row: the description, with a prefix once completed, a progress bar, the days,
 * hours and minutes left until expiry, and the completed or normal colour for text and bar.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionListElement : MonoBehaviour, IDynamicListElement<MissionData>
{
	public TMP_Text description;
	public Image progressbar;
	public TMP_Text expiryText;
	public Color normalColor;
	public Color completedColor;

	public void UpdateUI(MissionData data, bool selected)
	{
		if(data.completed)
		{
			description.text = Texts.GetText("UI.InGame.PDA.CompletedObjectivePrefix") + data.GetDescriptionText();
		}
		else
		{
			description.text = data.GetDescriptionText();
		}

		// Multiplying by 1f forces float division, so progress 3 of 10 fills 0.3 instead of 0.
		progressbar.fillAmount = 1f * data.progress / data.GetCompletionAmount();

		//time left stuff
		DateTime currentTime = DateTime.UtcNow;
		long now = currentTime.Ticks;
		// expiryDate is compared with UTC ticks; an expiry in the past gives negative values.
		long timeLeft = data.expiryDate - now;
		TimeSpan span = new TimeSpan(timeLeft);
		expiryText.text = Texts.GetText("UI.Lobby.Missions.Expiry").Replace("{DAYS}", span.Days.ToString()).Replace("{HOURS}", span.Hours.ToString()).Replace("{MINUTES}", span.Minutes.ToString());

		description.color = data.completed ? completedColor : normalColor ;
		progressbar.color = data.completed ? completedColor : normalColor;
	}
}
