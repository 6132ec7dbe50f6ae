/*
 * Shows one campaign location as a marker on the world map. UpdateUI picks an icon by location
 * size, sizes and labels it, and places the marker at the stored map position. It also hides or
 * greys the marker according to the game manager's rules. A click on an enterable marker hands the
 * location saved by the last UpdateUI to the world map screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WorldMapLocationElement : MonoBehaviour, IDynamicListElement<CampaignLocation>, IPointerClickHandler
{
    public Text text;
    public Image icon;
    public Sprite smallIcon;
    public Sprite mediumIcon;
    public Sprite largeIcon;
    public Sprite footIcon;
    public Sprite carIcon;
    public Color normalColor;
    public Color hoveredColor;
    public Color disabledColor;
    public RawImage selectionMarker;

    private bool isLocationEnabled = false;

    private CampaignLocation data;
    public void UpdateUI(CampaignLocation data, bool selected)
    {
        this.data = data;
        text.text = Texts.GetCampaignText("Locations." + data.missionName, data.locationName);

        // The checks are independent ifs, so a size matching none of them leaves the sprite the
        // prefab already had.
        if (data.locationSize == MapLocationSize.Small)
        {
            icon.sprite = smallIcon;
        }

        if (data.locationSize == MapLocationSize.Medium)
        {
            icon.sprite = mediumIcon;
        }

        if (data.locationSize == MapLocationSize.Large)
        {
            icon.sprite = largeIcon;
        }

        if (data.locationSize == MapLocationSize.Foot)
        {
            icon.sprite = footIcon;
        }

        if (data.locationSize == MapLocationSize.Car)
        {
            icon.sprite = carIcon;
        }

        // Sizes the icon to the sprite's own pixel rectangle, so icons of different sizes keep
        // their native resolution.
        icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width, icon.sprite.rect.height);

        // place the half the height of the icon above the icon.
        Vector2 palcedPos = text.rectTransform.anchoredPosition;
        // rect.y is the icon's bottom edge relative to its pivot; with a centered pivot and a
        // 32-unit-high icon it is -16, so the label lands at y = 16.
        palcedPos.y = -icon.rectTransform.rect.y;
        text.rectTransform.anchoredPosition = palcedPos;

        // Stored map positions grow downwards, so y is negated to move the marker below the anchor
        // in UI space.
        Vector2 placedPos = data.worldMapPosition;
        placedPos.y = -placedPos.y;
        ((RectTransform)this.gameObject.transform).anchoredPosition = placedPos;

        this.gameObject.SetActive(GameManager.GetInstance().CanShowWorldMapLocation(data));
        isLocationEnabled = GameManager.GetInstance().CanEnterWorldmapLocation(data);

        text.color = isLocationEnabled ? normalColor : disabledColor;
        icon.color = isLocationEnabled ? normalColor : disabledColor;

        selectionMarker.gameObject.SetActive(selected);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isLocationEnabled)
        {
            GUIManager.GetInstance().worldMap.MoveToLocation(data);
        }
    }
}
