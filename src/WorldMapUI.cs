/*
 * Runs the world map screen. Open loads the map image, places the player marker, builds map
 * markers and list rows for every campaign location, and scrolls the view to the player. Clicking
 * a location calls MoveToLocation, and Update then moves the player marker towards it each frame.
 * On arrival Update hands the location to the game manager. Close destroys all spawned elements,
 * so every Open rebuilds them from the current campaign data.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorldMapUI : AbstractUIScreen
{
    Sprite worldMapImage;

    public Image worldMap;
    public ScrollRect worldMapScrollView;

    public WorldMapLocationListElement worldMapLocationListElementPrefab;
    public WorldMapLocationElement worldMapLocationElementPrefab;

    /// <summary>
    /// Holds the instantiated elements owned by this screen, so Close can destroy them.
    /// </summary>
    List<WorldMapLocationListElement> aciveWorldMapLocationListElements = new List<WorldMapLocationListElement>();
    List<WorldMapLocationElement> aciveWorldMapLocationElements = new List<WorldMapLocationElement>();

    public RectTransform playerPosition;
    /// <summary>
    /// Map units per second; at 0.02 seconds per frame the marker moves 1 unit a frame.
    /// </summary>
    float travelSpeed = 50f;

    /// <summary>
    /// Map-space position of the player during travel, with y pointing down like the stored
    /// location positions.
    /// </summary>
    Vector2 currentPos;

    CampaignLocation targetLocation;

    public RectTransform ingameMenuWindow;

    public GameObject exitRoomButton;
    public GameObject returnToEditorButton;
    public GameObject saveLoadButton;
    public GameObject changeCharPanel;

    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        // Each loop takes the first element until the list is empty, so both lists are empty
        // afterwards and the screen always allows closing.
        this.gameObject.SetActive(false);

        while (aciveWorldMapLocationListElements.Count > 0)
        {
            var elem = aciveWorldMapLocationListElements[0];
            aciveWorldMapLocationListElements.RemoveAt(0);
            Destroy(elem.gameObject);
        }

        while (aciveWorldMapLocationElements.Count > 0)
        {
            var elem = aciveWorldMapLocationElements[0];
            aciveWorldMapLocationElements.RemoveAt(0);
            Destroy(elem.gameObject);
        }

        return true;
    }

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.worldMap;
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        GUIManager.GetInstance().StartMenuMusic();

        this.gameObject.SetActive(true);

        // Deactivating the templates keeps the prefab objects themselves from showing as extra
        // entries.
        worldMapLocationListElementPrefab.gameObject.SetActive(false);
        worldMapLocationElementPrefab.gameObject.SetActive(false);

        if (GameManager.GetInstance().currentMapData.mapDataLocation == MapDataLocation.OfficialCampaigns)
        { 
            // read the world map
            worldMapImage = (Sprite)Resources.Load("OfficialMaps/" + GameManager.GetInstance().curentCampaignName + "/WorldMap", typeof(Sprite));
        }
        else
        {
            if (File.Exists(MapCache.MAPDATAFOLDER + GameManager.GetInstance().currentMapData.campaignData.campaignName + Path.DirectorySeparatorChar + "WorldMap.jpg"))
            {
                // The 4x4 size is only a starting value, because LoadImage resizes the texture to
                // the decoded image. The linear flag follows GUIManager.isEditingMap.
                Texture2D loadTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false, GUIManager.isEditingMap);
                loadTexture.LoadImage(File.ReadAllBytes(MapCache.MAPDATAFOLDER + GameManager.GetInstance().currentMapData.campaignData.campaignName + Path.DirectorySeparatorChar + "WorldMap.jpg"));
                worldMapImage = Sprite.Create(loadTexture, new Rect(0.0f, 0.0f, loadTexture.width, loadTexture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                // With no image file, an empty sprite is used so the screen still opens.
                worldMapImage = new Sprite();
            }
        }

        worldMap.sprite = worldMapImage;
        targetLocation = null;

        // Pos player
        Vector2 playerWorldPos = GameManager.GetInstance().playerWorldMapPosition;
        // Same y flip as the markers, so the player marker lines up with the locations.
        playerWorldPos.y = -playerWorldPos.y;
        playerPosition.anchoredPosition = playerWorldPos;



        UpdateDynamicList<WorldMapLocationListElement, CampaignLocation>(
            worldMapLocationListElementPrefab,
            aciveWorldMapLocationListElements,
            GameManager.GetInstance().currentMapData.campaignData.locations);


        // The map markers receive the same location list plus the game manager's next suggested
        // location as an extra argument.
        UpdateDynamicList<WorldMapLocationElement, CampaignLocation>(
            worldMapLocationElementPrefab, 
            aciveWorldMapLocationElements, 
            GameManager.GetInstance().currentMapData.campaignData.locations,
            GameManager.GetInstance().nextSuggestedLocation);


        // Forces layout now, so the content and viewport sizes read by the scroll routine are
        // current this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(worldMap.rectTransform);
        UpdateScrollToSelectedXY(worldMapScrollView, playerPosition);

        GameUI.showInGameMenu = false;
    }

    public void MoveToLocation(CampaignLocation data)
    {
        // Clicks during a move are ignored. The start point is read from the game manager only
        // when a new move begins.
        if (targetLocation == null)
        {
            targetLocation = data;
            currentPos = GameManager.GetInstance().playerWorldMapPosition;
        }
        
    }

    void Update()
    {

        if(Input.GetKeyDown(KeyCode.Backspace))
        {
            UpdateScrollToSelectedXY(worldMapScrollView, playerPosition);
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            GameUI.showInGameMenu = !GameUI.showInGameMenu; 
        }

        // Runs every frame, so the Escape toggle and any other change to the flag show at once.
        ingameMenuWindow.gameObject.SetActive(GameUI.showInGameMenu);


        // Should always be false on the world map
        exitRoomButton.SetActive(false);
        changeCharPanel.SetActive(false);

        returnToEditorButton.SetActive(GameManager.editorPlayTest);
        saveLoadButton.SetActive(true);

        if (targetLocation != null)
        {

            // MoveTowards never overshoots, so the distance reaches 0 and this branch ends every
            // move. The location change and the clearing of the target happen together, exactly
            // once per trip.
            if(Vector2.Distance(currentPos, targetLocation.worldMapPosition) < 0.1f)
            {
                GameManager.GetInstance().ChangeCampaignLocation(targetLocation);
                targetLocation = null;
            }
            else
            {
                // Steps at most travelSpeed * deltaTime towards the target, so travel speed does
                // not depend on frame rate. The view follows the marker on every step.
                currentPos = Vector2.MoveTowards(currentPos, targetLocation.worldMapPosition, travelSpeed * Time.deltaTime);

                Vector2 playerWorldPos = currentPos;
                playerWorldPos.y = -playerWorldPos.y;
                playerPosition.anchoredPosition = playerWorldPos;
                UpdateScrollToSelectedXY(worldMapScrollView, playerPosition);
            }
        }
    }

    //
    // Summary:
    //     Scrolls the scroll rect on both axes in order to
    //     have the selected element be in view
    // Parameters:
    //   m_SelectedRectTransform:
    //     Defines what element is considered the selected element to bring into the
    //     viewport
    //   m_ScrollRect:
    //     The selected child ScrollRect
    public void UpdateScrollToSelectedXY(ScrollRect m_ScrollRect, RectTransform m_SelectedRectTransform)
    {
        Vector2 normalizedScrollValues;
        normalizedScrollValues = new Vector2();

        // Maps the position onto the range over which centering is possible. With a 400-wide
        // viewport and 1000-wide content the range is 200 to 800: x = 500 gives 0.5, and x = 100
        // is clamped to 0.
        normalizedScrollValues.x = Mathf.InverseLerp(
            m_ScrollRect.viewport.rect.width / 2f, 
            m_ScrollRect.content.rect.width - (m_ScrollRect.viewport.rect.width / 2f),
             m_SelectedRectTransform.anchoredPosition.x);

        // Markers sit at negative y below the top anchor, so their distance from the top is the
        // absolute value.
        normalizedScrollValues.y = Mathf.InverseLerp(
            m_ScrollRect.viewport.rect.height / 2f,
            m_ScrollRect.content.rect.height - (m_ScrollRect.viewport.rect.height / 2f),
            Mathf.Abs(m_SelectedRectTransform.anchoredPosition.y)); // For the y-axis we need to take the abs value

        m_ScrollRect.horizontalNormalizedPosition = normalizedScrollValues.x;
        // ScrollRect puts 1 at the top, while the inverse lerp gives 0 for the top. With a 0.25
        // result the scroll position becomes 0.75.
        m_ScrollRect.verticalNormalizedPosition = 1f - normalizedScrollValues.y; // For the y-axis we need to subtract from 1f, because we are dealing with the inverse-lerp here
    }
}
