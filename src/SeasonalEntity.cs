using UnityEngine;

/// <summary>
/// An entity that belongs to one holiday season. The map editor shows the entities of the season it
/// previews and hides the rest; a hidden one has its entity switched off.
/// </summary>
public class SeasonalEntity : MonoBehaviour
{
	public HolidaySeasons season;
	public Entity entity;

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
		entity.enabled = visible;
		foreach (Renderer r in entity.GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = visible;
		}
	}
}
