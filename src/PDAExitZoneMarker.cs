using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PDA map marker for an exit zone; it only recomputes when the zone or its enabled state changes,
/// so a zone that moves while enabled keeps its old position.
/// </summary>
public class PDAExitZoneMarker : MonoBehaviour, IDynamicListElement<GenericZone>
{
	GenericZone data;
	private bool wasActive;

	public void UpdateUI(GenericZone data, bool selected)
	{
		if (this.data != data || wasActive != data.isZoneEnabled)
		{
			this.data = data;
			wasActive = data.isZoneEnabled;

			if (data.isZoneEnabled == false)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);

			Vector3 uvPosition = GUIManager.GetInstance().gameGUI.pdaMapCam.WorldToViewportPoint(data.transform.position);

			//to get the anchorPosition we have to consider that the pivot is %-based, meaning, we need to convert uv to relative painting space, so 0..1 converts to 0..width instead of 0..1
			Vector2 anchorPosition = new Vector2(uvPosition.x * GUIManager.GetInstance().gameGUI.pdaMapTex.width, (1f - uvPosition.y) * GUIManager.GetInstance().gameGUI.pdaMapTex.height);
			// The anchored position is measured down from the top, so the y offset is negative.
			anchorPosition.y = -anchorPosition.y;

			((RectTransform)transform).anchoredPosition = anchorPosition;
		}
	}
}
