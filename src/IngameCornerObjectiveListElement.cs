/*
 * Corner HUD entry for one objective. It shows the marker text, falling back to the description
 * text. For objectives with a marker, it shows an arrow that points from the camera rig toward the
 * target and is scaled by horizontal distance. The entry hides itself when the objective is
 * hidden, not Enabled, or meant for another team. It also hides when the target has no valid
 * position or is visible on screen, unless alwaysShowInCorner keeps it.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameCornerObjectiveListElement : MonoBehaviour, IDynamicListElement<Objective>
{
	public void UpdateUI(Objective data, bool selected)
	{
		// The text is rebuilt only when a different objective is passed; data is stored at the end
		// for this check.
		if (this.data != data)
		{
			this.text.text = data.GetMarkerText();
			if (this.text.text == null || this.text.text.Length == 0)
			{
				this.text.text = data.GetDescriptionText();
			}
		}
		// Team -1 shows the objective to every player.
		if (!data.hiddenObjective && data.state == ObjectiveState.Enabled && (data.team == -1 || data.team == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team))
		{
			base.gameObject.SetActive(true);
			if (data.showObjectiveMarker)
			{
				Vector3 targetPosition = data.GetTargetPosition();
				if (targetPosition.IsInvalid())
				{
					// With an invalid target position, alwaysShowInCorner keeps the text but drops
					// the arrow; otherwise the entry hides.
					if (data.alwaysShowInCorner)
					{
						this.arrow.gameObject.SetActive(false);
					}
					else
					{
						base.gameObject.SetActive(false);
					}
				}
				else
				{
					this.arrow.gameObject.SetActive(true);
					Vector3 position = IsoCameraMovement.GetInstance().transform.position;
					Vector3 to = targetPosition - position;
					// The arrow angle is the yaw of the rotation from the camera's right vector to
					// the target direction, negated for the UI z rotation.
					float y = Quaternion.FromToRotation(Camera.main.transform.right, to).eulerAngles.y;
					this.arrow.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -y));
					float distance = Utilities.HorizontalDistance(targetPosition, position);
					// Scale is 1 at distance 0 and falls linearly to 0 at 200, with a floor of
					// 0.5. For example, 50 gives 0.75, and 150 gives 0.25, which is raised to 0.5.
					float scale = Mathf.InverseLerp(200f, 0f, distance);
					scale = Mathf.Clamp(scale, 0.5f, 1f);
					Vector3 screenPosition = Camera.main.WorldToScreenPoint(targetPosition);
					// The on-screen test leaves out the bottom 180 pixels. A target inside that
					// area hides the entry unless alwaysShowInCorner is set.
					if (screenPosition.x > 0f && screenPosition.x < (float)Screen.width && screenPosition.y > 180f && screenPosition.y < (float)Screen.height && !data.alwaysShowInCorner)
					{
						if (data.alwaysShowInCorner)
						{
							this.arrow.gameObject.SetActive(false);
						}
						else
						{
							base.gameObject.SetActive(false);
						}
					}
					this.arrow.transform.localScale = Vector3.one * scale;
				}
			}
			else
			{
				this.arrow.gameObject.SetActive(false);
			}
		}
		else
		{
			base.gameObject.SetActive(false);
		}
		this.data = data;
	}

	public Text text;

	public Image arrow;

	private Objective data;
}
