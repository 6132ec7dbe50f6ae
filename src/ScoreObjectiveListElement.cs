/*
 * Shows one mission objective as a numbered, coloured line. The number counts earlier objectives
 * that have a nonzero state and belong to the local team or to all teams. UpdateUI hides
 * objectives that are inactive, belong to another team or are marked hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScoreObjectiveListElement : MonoBehaviour, IDynamicListElement<Objective>
{
    public Text text;
    public Color activeColor;
    public Color failedColor;
    public Color completedColor;
    private Objective data;
    private ObjectiveState lastState;

    public void UpdateUI(Objective data, bool selected)
    {
        // The text is rebuilt only when the row gets another objective or its state changes.
        if (this.data != data || lastState != data.state)
        {
            this.data = data;
            lastState = data.state;
            List<Objective> missionObjectives = GameManager.GetInstance().currentMissionObjectives;
            int skippedobjectives = 0;
            int i = missionObjectives.IndexOf(data);
            // For example, take earlier objectives A (active, team -1) and B (state 0). The count
            // is 1, so this objective is numbered "2.".
            for (int o = 0; o < i; o++)
            {
                if (missionObjectives[o].state != 0)
                {
                    if (missionObjectives[o].team == -1 || missionObjectives[o].team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
                    {
                        skippedobjectives++;
                    }
                }
            }

            text.text = (1 + skippedobjectives) + ". " +
                (data.state == ObjectiveState.Failed ? Texts.GetText("UI.InGame.PDA.FailedObjectivePrefix") : string.Empty) +
                (data.state == ObjectiveState.Completed ? Texts.GetText("UI.InGame.PDA.CompletedObjectivePrefix") : string.Empty) +
                data.GetDescriptionText().Replace("{FRAGLIMIT}", GameManager.GetInstance().serverConfig.fragLimit.ToString());

            switch (data.state)
            {
                case ObjectiveState.Enabled: text.color = activeColor; break;
                case ObjectiveState.Completed: text.color = completedColor; break;
                case ObjectiveState.Failed: text.color = failedColor; break;
            }
        }
        // Nothing in this method reactivates the row, so once hidden it stays inactive until other
        // code shows it.
        if (data.state == 0 || data.state == ObjectiveState.None)
        {
            gameObject.SetActive(false);
        }
        if (data.team != -1 && data.team != GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
        {
            gameObject.SetActive(false);
        }
        if (data.hiddenObjective)
        {
            gameObject.SetActive(false);
        }
    }
}
