/*
 * Shows one campaign location as a text-only row, using the same visibility, entry and click rules
 * as the map marker but with no icon, position or selection marker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WorldMapLocationListElement : MonoBehaviour, IDynamicListElement<CampaignLocation>, IPointerClickHandler
{
    public Text text;
    public Color normalColor;
    public Color hoveredColor;
    public Color disabledColor;

    private CampaignLocation data;

    private bool isLocationEnabled = false;
    public void UpdateUI(CampaignLocation data, bool selected)
    {
        this.data = data;
        text.text = Texts.GetCampaignText("Locations." + data.missionName, data.locationName);

        // Hidden rows stay in the caller's list but are inactive, so they take no room and get no
        // clicks.
        this.gameObject.SetActive(GameManager.GetInstance().CanShowWorldMapLocation(data));
        isLocationEnabled = GameManager.GetInstance().CanEnterWorldmapLocation(data);

        text.color = isLocationEnabled ? normalColor : disabledColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isLocationEnabled)
        {
            GUIManager.GetInstance().worldMap.MoveToLocation(data);
        }
    }
}
