/*
 * Edits a campaign's world-map locations: a scrolling list of per-location forms beside a
 * draggable world-map texture that shows each placed location as a sized circle with its name
 * above it. DrawCampaignLocationsEditor lays out the list and calls DrawCampaignLocationEditor for
 * each entry, then draws the map. The two methods share editedWorldLocation: a location's Edit
 * button stores it there, and the next mouse-up inside the map texture writes the click position
 * into that location and clears the field. All edits go straight into
 * editedMap.campaignData.locations, with no separate copy to commit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    private void DrawCampaignLocationsEditor()
    {
        BeginEditorWindow();

        if (GUILayout.Button("Back to campaign setup"))
        {
            SetEditorContent(EditorContent.gameStyles);
        }
        
        campaignLocationsScrollPosition = GUILayout.BeginScrollView(campaignLocationsScrollPosition);
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
        GUILayout.Label("Locations: " + editedMap.campaignData.locations.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont),GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            editedMap.campaignData.locations.Add(new CampaignLocation());
        }
        GUILayout.EndHorizontal();

        for (int i = 0; i < editedMap.campaignData.locations.Count; i++)
        {
            DrawCampaignLocationEditor(editedMap.campaignData.locations[i]);
            GUILayout.Space(20);
        }
        GUILayout.FlexibleSpace();

        GUILayout.EndScrollView();

        EndEditorWindow();

        // draw world map
        DrawQuad(new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), Screen.width - ScaledSize(EDITORWINDOWWIDTH), Screen.height - ScaledSize(150)), Color.black);
        // This is the same rectangle as the black backdrop. OR-ing into isMouseOverGUI keeps any
        // flag already raised by the editor window instead of overwriting it.
        Rect worldMapArea = new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), Screen.width - ScaledSize(EDITORWINDOWWIDTH), Screen.height - ScaledSize(150));
		                              
        base.isMouseOverGUI |= worldMapArea.Contains(Event.current.mousePosition);

        GUILayout.BeginArea(worldMapArea);
		// The scrollable content is the full texture size and both scrollbar styles are none, so
		// the map can only be moved by dragging.
		worldMapScrollPosition = GUI.BeginScrollView(new Rect(0, 0, worldMapArea.width, worldMapArea.height), worldMapScrollPosition, new Rect(0, 0, worldMap.width, worldMap.height), false, false, GUIStyle.none, GUIStyle.none);
		
		// Inside the scroll view, Event.current.mousePosition is in these same content
		// coordinates, so a position stored on click matches where the circle is drawn later.
		Rect mapRect = new Rect(0,0, worldMap.width, worldMap.height);
        GUI.DrawTexture(mapRect, worldMap);

        for (int i = 0; i < editedMap.campaignData.locations.Count; i++)
        {
            Vector2 positionOnMap = editedMap.campaignData.locations[i].worldMapPosition;

            // A location still at Vector2.zero is treated as unplaced and is not drawn.
            if (positionOnMap != Vector2.zero)
            {
                // Sizes are in unscaled units and doubled, and ScaledSize is applied only when
                // drawing. For example, Medium gives (150, 154), drawn centred on the position. A
                // size not listed here stays zero.
                Vector2 locationSize = Vector2.zero;
                if(editedMap.campaignData.locations[i].locationSize == MapLocationSize.Small)
                {
                    locationSize = new Vector2(44, 47) * 2;
                }
                if (editedMap.campaignData.locations[i].locationSize == MapLocationSize.Medium)
                {
                    locationSize = new Vector2(75, 77) * 2;
                }
                if (editedMap.campaignData.locations[i].locationSize == MapLocationSize.Large)
                {
                    locationSize = new Vector2(108, 111) * 2;
                }
                if (editedMap.campaignData.locations[i].locationSize == MapLocationSize.Foot)
                {
                    locationSize = new Vector2(60, 60) * 2;
                }
                if (editedMap.campaignData.locations[i].locationSize == MapLocationSize.Car)
                {
                    locationSize = new Vector2(60, 60) * 2;
                }

                // The name box is 400 wide and 50 high, scaled. Its top is the circle's top minus
                // 50, so its bottom edge sits on the circle's top. The position itself is not
                // scaled.
                DrawTextWithOutline(
                    new Rect(positionOnMap.x - ScaledSize(400) / 2, positionOnMap.y - ScaledSize(locationSize.y) / 2 - ScaledSize(50), ScaledSize(400), ScaledSize(50)),
                    editedMap.campaignData.locations[i].locationName, GetScaledTextStyle("LabelBrightCenter", kMediumFont, TextAnchor.MiddleCenter), Color.black, 2);            

                // The style name is the enum name appended, for example
                // "WorldMapLocationCircleSmall" for Small.
                GUI.Label(new Rect(positionOnMap.x - ScaledSize(locationSize.x) / 2, positionOnMap.y - ScaledSize(locationSize.y) / 2,ScaledSize(locationSize.x),ScaledSize(locationSize.y)), "", workingSkin.GetStyle("WorldMapLocationCircle" + editedMap.campaignData.locations[i].locationSize));
            }
        }

		if (Event.current.type == EventType.MouseDrag) {
			// Subtracting the delta makes the map follow the cursor.
			worldMapScrollPosition -= Event.current.delta;
		}

        // A mouse-up outside the texture leaves the location pending, so the next click inside can
        // still place it.
        if(editedWorldLocation!=null && Event.current.type == EventType.MouseUp)
        {
            if (mapRect.Contains(Event.current.mousePosition))
            {
                editedWorldLocation.worldMapPosition = Event.current.mousePosition;
                editedWorldLocation = null;
            }
        }



		GUI.EndScrollView ();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws one location's form in a box and writes each field back onto the location as it is
    /// edited.
    /// </summary>
    void DrawCampaignLocationEditor(CampaignLocation location)
    {
        bool somethingWasChanged = false;

        GUILayout.BeginVertical(workingSkin.box);

        GUILayout.BeginHorizontal();
        GUILayout.Label("World map location name", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        if (GUILayout.Button("X", GetScaledTextStyle("button", kMediumFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            // Removing returns at once, so the box and row opened above are closed first; the
            // caller's loop then skips the next entry for this frame because indices shift down by
            // one.
            editedMap.campaignData.locations.Remove(location);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            return;
        }

        GUILayout.EndHorizontal();
        // The null fallback gives TextArea a string to show for unset fields, and input is capped
        // at 128 characters.
        location.locationName = GUILayout.TextArea(location.locationName ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont));

        GUILayout.Label("Mission file name", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // The path is MAPDATAFOLDER + campaign name + separator + mission name + ".map". It is
        // checked on disk on every repaint, and a missing file turns the mission name text red.
        bool missionFileExists = File.Exists(MapCache.MAPDATAFOLDER + editedMap.campaignData.campaignName + Path.DirectorySeparatorChar + location.missionName + ".map");
        if (!missionFileExists)
        {
            GUI.contentColor = Color.red;
        }
        location.missionName = GUILayout.TextArea(location.missionName ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont));
        // Resetting the colour stops the red from spreading to the controls drawn after this one.
        GUI.contentColor = Color.white;

        GUILayout.BeginHorizontal();
        GUILayout.Label("WorldMap position: [" + (int)location.worldMapPosition.x + ", " + (int)location.worldMapPosition.y + "]", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

        // The button toggles placement mode. If another location is already pending, pressing Edit
        // here clears that one instead of switching, so a second press is needed.
        if (GUILayout.Button(editedWorldLocation == location ? "Click on map to set position" : "Edit"))
        {
            if(editedWorldLocation == null)
            {
                editedWorldLocation = location;
            }
            else
            {
                editedWorldLocation = null;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        location.locationSize = DrawEnumSettingEditor<MapLocationSize>(location.locationSize, ref somethingWasChanged, "Size: ", Utilities.GetEnumValues<MapLocationSize>(),300);

        GUILayout.BeginHorizontal();
        GUIStyle toggleStyle = workingSkin.GetStyle("CircleSelector");
        // A negative overflow draws the style inside its layout rect by the scaled 10 on every
        // side. It is set on the style object that GetStyle returns.
        int padding = -(int)ScaledSize(10);
        toggleStyle.overflow = new RectOffset(padding, padding, padding, padding);
        // The non-short-circuit | makes sure both the toggle and the label button are laid out
        // every frame. With ||, the button would be skipped on the frame the toggle changed.
        // Either control flips the flag.
        if (GUILayout.Toggle(location.canBeRevisited, GUIContent.none, toggleStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != location.canBeRevisited | GUILayout.Button("Can be re-visited", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            location.canBeRevisited = !location.canBeRevisited;
            somethingWasChanged = true;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Inclusion objective ID", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // Each objective ID is paired with an ObjectiveState picker. Inclusion and exclusion are
        // edited the same way.
        location.inclusionObjectiveID = GUILayout.TextArea(location.inclusionObjectiveID ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont));
        location.inclusionObjectiveState = DrawEnumSettingEditor<ObjectiveState>(location.inclusionObjectiveState, ref somethingWasChanged, "Objective state: ", Utilities.GetEnumValues<ObjectiveState>(), 300);

        GUILayout.Label("Exclusion objective ID", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        location.exclusionObjectiveID = GUILayout.TextArea(location.exclusionObjectiveID ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont));
        location.exclusionObjectiveState = DrawEnumSettingEditor<ObjectiveState>(location.exclusionObjectiveState, ref somethingWasChanged, "Objective state: ", Utilities.GetEnumValues<ObjectiveState>(), 300);
        
        GUILayout.EndVertical();
    }
}
