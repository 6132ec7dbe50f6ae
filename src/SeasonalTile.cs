using UnityEngine;

/// <summary>
/// A tile decoration that belongs to one holiday season. The map editor shows the tiles of the
/// season it previews and hides the rest.
/// </summary>
public class SeasonalTile : MonoBehaviour
{
	public HolidaySeasons season;

	public void Show(HolidaySeasons shownSeason)
	{
		SetVisible(shownSeason == season);
	}

	public void Hide()
	{
		SetVisible(false);
	}

	private void SetVisible(bool visible)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = visible;
		}
	}
}
