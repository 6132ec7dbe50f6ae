/*
 * Places a numbered marker for one objective on the PDA map, redoing the work only when the
 * objective or its state changes. The target is projected through the PDA map camera into viewport
 * space, then scaled to the map texture size with y flipped. The marker is hidden when the target
 * is invalid or the objective is hidden or disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PDAMapObjectivemarker : MonoBehaviour, IDynamicListElement<Objective>
{
	Objective data;
	public Text text;

	ObjectiveState lastState;

	public void UpdateUI(Objective data, bool selected)
	{
		if (this.data != data || data.state != lastState)
		{
			this.data = data;
			lastState = data.state;

			Vector3 targetPosition = data.GetTargetPosition();
			if (ExtensionMethods.IsInvalid(targetPosition))
			{
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);

			Vector3 uvPosition = GUIManager.GetInstance().gameGUI.pdaMapCam.WorldToViewportPoint(targetPosition);

			//to get the anchorPosition we have to consider that the pivot is %-based, meaning, we need to convert uv to relative painting space, so 0..1 converts to 0..width instead of 0..1
			Vector2 anchorPosition = new Vector2(uvPosition.x * GUIManager.GetInstance().gameGUI.pdaMapTex.width, (1f - uvPosition.y) * GUIManager.GetInstance().gameGUI.pdaMapTex.height);
			anchorPosition.y = -anchorPosition.y;

			((RectTransform)transform).anchoredPosition = anchorPosition;

			var mos = GameManager.GetInstance().currentMissionObjectives;
			var number = 0;
			var currentIndex = mos.IndexOf(data);
			// Counts earlier objectives that are enabled and meant for all teams (team -1) or for
			// the local player's team; the label is that count plus one. Example: two such earlier
			// objectives give label 3.
			for (int i = 0; i < currentIndex; i++)
			{
				if(mos[i].state != ObjectiveState.Disabled)
				{
					if(mos[i].team == -1 || mos[i].team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
						number++;
				}
			}
			text.text = (number + 1) + "";

			if(data.hiddenObjective)
			{
				gameObject.SetActive(false);
			}
			if (data.state == ObjectiveState.Disabled)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
