/*
 * One team entry in the move-team list; it keeps its TeamData so a click can read the team index.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPopupMoveTeamListElement : MonoBehaviour, IDynamicListElement<TeamData>
{
	public TeamData data;
    public Text text;
	
	public void UpdateUI(TeamData data, bool selected)
	{
		this.data = data;
		text.text = data.teamName;
	}
}
