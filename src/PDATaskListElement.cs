/*
 * Renders one objective as a numbered, colored line in the PDA task list. UpdateUI rebuilds only
 * when it gets a different objective or the stored one's state has changed. It numbers the line by
 * counting the earlier objectives in the game manager's global list that this player can see, then
 * shows or hides the row by state and by the hidden flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PDATaskListElement : MonoBehaviour, IDynamicListElement<Objective>
{
    public Text text;
    public Color activeColor;
    public Color failedColor;
    public Color completedColor;


    /// <summary>
    /// Reference and state cached from the last rebuild; together they let repeated UpdateUI calls
    /// return without doing any work.
    /// </summary>
    Objective data;
    ObjectiveState lastState;


    public void UpdateUI(Objective data, bool selected)
    {
        if (this.data != data || lastState != data.state)
        {
            this.data = data;
            lastState = data.state;

            List<Objective> listOfAssignedObjectives = GameManager.GetInstance().currentGlobalObjectives;

            // Counts the earlier objectives that are visible to this player, so numbering skips
            // hidden ones.
            int visibleEarlierObjectives = 0;
            // IndexOf returns -1 for an objective that is not in the list, so the loop is skipped
            // and the line is numbered 1.
            int index = listOfAssignedObjectives.IndexOf(data);
            // Example: earlier entries A (state None), B (team -1, Enabled) and C (team 2,
            // Enabled), with the player on team 1, count only B, so this line reads "2. ".
            for(int i = 0; i < index; i++)
            {
                if (listOfAssignedObjectives[i].state != ObjectiveState.None)
                {
                    if (listOfAssignedObjectives[i].team == -1 || listOfAssignedObjectives[i].team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
                    {
                        visibleEarlierObjectives = visibleEarlierObjectives + 1;
                    }
                }
            }

            text.text = (visibleEarlierObjectives + 1) + ". " + (data.state == ObjectiveState.Failed ? Texts.GetText("UI.InGame.PDA.FailedObjectivePrefix") : string.Empty) + (data.state == ObjectiveState.Completed ? Texts.GetText("UI.InGame.PDA.CompletedObjectivePrefix") : string.Empty) + data.GetDescriptionText().Replace("{FRAGLIMIT}", GameManager.GetInstance().serverConfig.fragLimit.ToString());
            // States outside these three keep whatever color the text had before.
            switch (data.state)
            {
                case ObjectiveState.Enabled:
                    text.color = activeColor;
                    break;
                case ObjectiveState.Completed:
                    text.color = completedColor;
                    break;
                case ObjectiveState.Failed:
                    text.color = failedColor;
                    break;
            }

            gameObject.SetActive(data.state == ObjectiveState.Enabled || data.state == ObjectiveState.Completed || data.state == ObjectiveState.Failed);

            if (data.state == ObjectiveState.None || data.state == ObjectiveState.None)
            {
                gameObject.SetActive(false);
            }

            if(data.hiddenObjective)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
