/*
 * Draws the map editor's property panels for single placed instances of several prop kinds:
 * lights, terrain holes, navmesh holes, zones, ladders, CTF flags and barricades. Each method runs
 * inside Unity's immediate-mode GUILayout pass, so it is called on every GUI event, reads the
 * instance's current values, draws controls and writes edits straight back onto that instance in
 * the same call. Range editors report edits through a local changed flag passed by ref, which the
 * method then uses to compare against the prefab's defaults, resize a volume or rebuild geometry.
 * Begin and End layout calls must stay paired and in the same order on every event type, or
 * GUILayout loses track of its groups.
 */
using UnityEngine;
using TMPro;
using ExitGames.Client.Photon;
using System;


public partial class MapEditorGUI : AbstractGUIScreen
{
	/// <summary>
	/// Bool rows pair a circle toggle with a label button, and a click on either one flips the
	/// value. Colour rows open a picker whose callback recomputes customProperties itself. Slider
	/// edits are gathered in changed and compared against the prefab's lightProperties at the end.
	/// </summary>
	private void DrawLightInstanceEditor(LightEmitter light)
	{
		DrawEntityTagEditor(light);

		//draw on
		GUILayout.BeginHorizontal();
		// GetStyle hands back the skin's own style object, so the overflow set here applies
		// wherever "CircleSelector" is drawn, and it is reapplied before each toggle.
		GUIStyle isOnStyle = workingSkin.GetStyle("CircleSelector");
		// Negative overflow draws the style's image inside its rect. At unit scale, -10 on each
		// side of the 35x35 toggle leaves a 15x15 circle.
		int isOnOverflow = -(int)ScaledSize(10);
		isOnStyle.overflow = new RectOffset(isOnOverflow,isOnOverflow,isOnOverflow,isOnOverflow);
		// Toggle returns the new value, so a mismatch with the current state means it was clicked.
		// The single | evaluates both sides, so the label button is drawn on every event. With ||
		// it would be skipped whenever the toggle changed, and the controls after it would take
		// the wrong layout slots.
		if( (GUILayout.Toggle(light.GetState(), GUIContent.none, isOnStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != light.GetState()) |
			GUILayout.Button("Is On", GetScaledTextStyle("LabelDarkLeft", kSmallFont)) )
		{
			light.ToggleState();
		}
		GUILayout.EndHorizontal();

		//draw night light
		GUILayout.BeginHorizontal();
		GUIStyle nightLightStyle = workingSkin.GetStyle("CircleSelector");
		int nightLightOverflow = -(int)ScaledSize(10);
		nightLightStyle.overflow = new RectOffset(nightLightOverflow,nightLightOverflow,nightLightOverflow,nightLightOverflow);
		if( (GUILayout.Toggle(light.nightLight, GUIContent.none, nightLightStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != light.nightLight) |
			GUILayout.Button("Night light", GetScaledTextStyle("LabelDarkLeft", kSmallFont)) )
		{
			// Unlike flicker and blink, this toggle and the shadow toggle below do not set
			// changed, so they leave customProperties as it is.
			light.nightLight = !light.nightLight;
		}
		GUILayout.EndHorizontal();

		//draw shadow checkbox
		GUILayout.BeginHorizontal();
		GUIStyle shadowStyle = workingSkin.GetStyle("CircleSelector");
		int shadowOverflow = -(int)ScaledSize(10);
		shadowStyle.overflow = new RectOffset(shadowOverflow,shadowOverflow,shadowOverflow,shadowOverflow);
		if( (GUILayout.Toggle(light.shadowEnabled, GUIContent.none, shadowStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != light.shadowEnabled) |
			GUILayout.Button("Cast shadows", GetScaledTextStyle("LabelDarkLeft", kSmallFont)) )
		{
			light.shadowEnabled = !light.shadowEnabled;
		}
		GUILayout.EndHorizontal();



		// Shared by every range editor and by the flicker and blink toggles below. If any of them
		// reports an edit, customProperties is recomputed after the last control.
		bool changed = false;
		
		//draw base color & light intensity
		GUILayout.BeginVertical(workingSkin.box);
		GUILayout.BeginHorizontal();
		GUILayout.Label ("Base color:", GetScaledTextStyle("LabelDarkLeft"));
		// An invisible 300x30 button acts as the click area for the colour swatch, which DrawQuad
		// paints into the same rect below.
		if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(300)), GUILayout.Height(ScaledSize(30))))
		{
			// The callback sets the colour outside the changed path, so it loads the prefab
			// defaults and sets customProperties on its own.
			OpenCustomColorDialog(light.lightProperties.baseColor.ToColor(), GetCustomColorPickerPos, res =>
			{
				if (light.lightProperties.baseColor.ToColor() != res)
				{
					light.lightProperties.baseColor.FillColor(res);
					// The light's prefab is reloaded from Resources by its asset path, and its
					// lightProperties serve as the defaults to compare with.
					LightData defaultProperties = Resources.Load<LightEmitter>(AssetDB.GetAssetPath(light.assetID)).lightProperties;
					light.customProperties = !light.lightProperties.Equals(defaultProperties);
				}
			});
		}
		// GetLastRect only holds the real rect during Repaint, so the swatch is painted only in
		// that event.
		if (Event.current.type == EventType.Repaint)
		{
			DrawQuad(GUILayoutUtility.GetLastRect(), light.lightProperties.baseColor.ToColor());
		}
		
		GUILayout.EndHorizontal();
		// The returned value is assigned back on every call, and an edit is reported through
		// changed.
		light.lightProperties.baseIntensity = DrawFloatRangeSettingsEditor(light.lightProperties.baseIntensity, 1, ref changed, "Base intensity:", 0f, 3f, 0.1f, 0.1f, 0.5f);
		light.lightProperties.range = DrawFloatRangeSettingsEditor(light.lightProperties.range, 1, ref changed, "Range:",0.1f, 100f, 0.1f, 0.1f, 1f);
		GUILayout.EndVertical();

		//draw flicker checkbox
		GUILayout.BeginHorizontal();
		GUIStyle flickerStyle = workingSkin.GetStyle("CircleSelector");
		int flickerOverflow = -(int)ScaledSize(10);
		flickerStyle.overflow = new RectOffset(flickerOverflow,flickerOverflow,flickerOverflow,flickerOverflow);
		if( GUILayout.Toggle(light.lightProperties.doFlicker, GUIContent.none, flickerStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != light.lightProperties.doFlicker 
			| GUILayout.Button("Flicker", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			// Flicker and blink exclude each other. Clicking Flicker with blink on gives doFlicker
			// true and doBlink false, and clicking it again only turns flicker off.
			light.lightProperties.doFlicker = !light.lightProperties.doFlicker;
			light.lightProperties.doBlink = false;
			changed = true;
		}
		GUILayout.EndHorizontal();

		//draw flicker vars box
		GUILayout.BeginVertical(workingSkin.box);
		GUILayout.BeginHorizontal();
		GUILayout.Label ("Flicker to color:", GetScaledTextStyle("LabelDarkLeft"));
		if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(300)), GUILayout.Height(ScaledSize(30))))
		{
			OpenCustomColorDialog(light.lightProperties.flickerColor.ToColor(), GetCustomColorPickerPos, res =>
			{
				if (light.lightProperties.flickerColor.ToColor() != res)
				{
					light.lightProperties.flickerColor.FillColor(res);
					LightData defaultProperties = Resources.Load<LightEmitter>(AssetDB.GetAssetPath(light.assetID)).lightProperties;
					light.customProperties = !light.lightProperties.Equals(defaultProperties);
				}
			});
		}
		if (Event.current.type == EventType.Repaint)
		{
			DrawQuad(GUILayoutUtility.GetLastRect(), light.lightProperties.flickerColor.ToColor());
		}
		
		GUILayout.EndHorizontal();
		light.lightProperties.flickerIntensity = DrawFloatRangeSettingsEditor(light.lightProperties.flickerIntensity, 1, ref changed, "Flicker to intensity:",0f, 3f, 0.1f, 0.1f, 0.5f);
		light.lightProperties.flickerSpeed = DrawIntRangeSettingsEditor(light.lightProperties.flickerSpeed, ref changed, "Flickers per sec:", 1, 100, 0.1f, 1, 5);
		light.lightProperties.FlickerRandomFactor = DrawIntRangeSettingsEditor(light.lightProperties.FlickerRandomFactor, ref changed, "Flicker randomness:", 0, 100, 0.1f, 1, 5);
		// transitionSpeed is also edited in the blink box as "Change speed", so a change in either
		// row shows in both.
		light.lightProperties.transitionSpeed = DrawFloatRangeSettingsEditor(light.lightProperties.transitionSpeed, 1, ref changed, "Transition speed:",0.1f, 10f, 0.1f, 0.1f, 0.5f);
		light.lightProperties.moveRadius = DrawFloatRangeSettingsEditor(light.lightProperties.moveRadius, 2, ref changed, "Move radius:",0f, 0.5f, 0.1f, 0.01f, 0.1f);
		GUILayout.EndVertical();



		//draw blink checkbox
		GUILayout.BeginHorizontal();
		GUIStyle blinkStyle = workingSkin.GetStyle("CircleSelector");
		int blinkOverflow = -(int)ScaledSize(10);
		blinkStyle.overflow = new RectOffset(blinkOverflow,blinkOverflow,blinkOverflow,blinkOverflow);
		if(GUILayout.Toggle(light.lightProperties.doBlink, GUIContent.none, blinkStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != light.lightProperties.doBlink 
			| GUILayout.Button("Blink", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			// Mirrors the flicker toggle: any click on Blink clears doFlicker.
			light.lightProperties.doBlink = !light.lightProperties.doBlink;
			light.lightProperties.doFlicker = false;
			changed = true;
		}
		GUILayout.EndHorizontal();

		//draw blink vars box
		GUILayout.BeginVertical(workingSkin.box);
		light.lightProperties.transitionSpeed = DrawFloatRangeSettingsEditor(light.lightProperties.transitionSpeed, 1, ref changed, "Change speed:",0.1f, 10f, 0.1f, 0.1f, 0.5f);
		light.lightProperties.onDurationSec = DrawFloatRangeSettingsEditor(light.lightProperties.onDurationSec, 1, ref changed, "On-duration(s):",0.1f, 100f, 0.1f, 0.1f, 1f);
		light.lightProperties.offDurationSec = DrawFloatRangeSettingsEditor(light.lightProperties.offDurationSec, 1, ref changed, "Off-duration(s):",0.1f, 100f, 0.1f, 0.1f, 1f);
		GUILayout.EndVertical();



		//draw rotation box (if applicable)
		if(light.rotX != null || light.rotY != null)
		{
			//draw movement vars box
			GUILayout.BeginVertical(workingSkin.box);

			// Only the axes whose rotX or rotY reference is present get a rotation row.
			if(light.rotX != null)
			{
				light.rotationX = DrawFloatRangeSettingsEditor(light.rotationX, 1, ref changed, "Rotation X:",0f, 360f, 0.1f, 0.1f, 5f, false, true);
			}
			if(light.rotY != null)
			{
				light.rotationY = DrawFloatRangeSettingsEditor(light.rotationY, 1, ref changed, "Rotation Y:",0f, 360f, 0.1f, 0.1f, 5f, false, true);
			}

			GUILayout.EndVertical();
		}

		//reset button
		if (GUILayout.Button("Reset defaults", GetScaledTextStyle("Button", kSmallFont)))
		{

			//load original light properties
			LightData origLight = Resources.Load<LightEmitter>(AssetDB.GetAssetPath(light.assetID)).lightProperties;
			// Reset assigns a LazyClone of the prefab's lightProperties rather than the loaded
			// object itself. The values now equal the defaults, so customProperties is cleared
			// without a comparison.
			light.lightProperties = Utilities.LazyClone(origLight);

			//flags
			light.customProperties = false;
		}

		//set up flags
		if(changed)
		{
			//load original light properties
			LightData origLight = Resources.Load<LightEmitter>(AssetDB.GetAssetPath(light.assetID)).lightProperties;

			//flags
			light.customProperties = !light.lightProperties.Equals(origLight);
		}



		
		//flexible space
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// All three size rows are drawn on every call, and SetSize runs only when at least one of them
	/// reports an edit. Each axis has a lower limit of 1, so 0.5 is never accepted.
	/// </summary>
	private void DrawTerrainHoleInstanceEditor(TerrainHole hole)
	{
		//draw terrain hole size
		GUILayout.Label ("Terrain hole size:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);

		bool changed = false;
		Vector3 size = hole.GetSize();

		float newWidth = DrawFloatRangeSettingsEditor(size.x, 1, ref changed, "Width(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);
		float newHeight = DrawFloatRangeSettingsEditor(size.y, 1, ref changed, "Height(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);
		float newLength = DrawFloatRangeSettingsEditor(size.z, 1, ref changed, "Length(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);

		if(changed)
		{
			// The editors return every axis, so unchanged axes keep their old values. For example,
			// editing only width from 2 to 3 on a 2x4x6 hole gives 3x4x6.
			Vector3 newSize = new Vector3(newWidth, newHeight, newLength);
			hole.SetSize(newSize);
		}

		GUILayout.EndVertical();

		//flexible space
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// Same steps as the terrain hole editor, applied to a NavMeshHole.
	/// </summary>
	private void DrawNavMeshHoleInstanceEditor(NavMeshHole hole)
	{
		//draw navmesh cut size
		GUILayout.Label ("Navmesh cut size:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);

		bool changed = false;
		Vector3 size = hole.GetSize();

		float newWidth = DrawFloatRangeSettingsEditor(size.x, 1, ref changed, "Width(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);
		float newHeight = DrawFloatRangeSettingsEditor(size.y, 1, ref changed, "Height(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);
		float newLength = DrawFloatRangeSettingsEditor(size.z, 1, ref changed, "Length(m):",1f, 999999f, 0.1f, 0.1f, 0.5f);

		if(changed)
		{
			Vector3 newSize = new Vector3(newWidth, newHeight, newLength);
			hole.SetSize(newSize);
		}

		GUILayout.EndVertical();

		//flexible space
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// The picked zone type is kept in a local and only written to zone.zoneType at the end. Until
	/// then, the type checks below still see the old type.
	/// </summary>
	private void DrawZoneInstanceEditor(GenericZone zone)
	{
		DrawEntityTagEditor(zone);
		bool changed = false;

		//draw enabled toggle
		GUILayout.BeginHorizontal();
		GUIStyle zoneEnabledStyle = workingSkin.GetStyle("CircleSelector");
		int zoneEnabledOverflow = -(int)ScaledSize(10);
		zoneEnabledStyle.overflow = new RectOffset(zoneEnabledOverflow,zoneEnabledOverflow,zoneEnabledOverflow,zoneEnabledOverflow);
		if( GUILayout.Toggle(zone.isZoneEnabled, GUIContent.none, zoneEnabledStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != zone.isZoneEnabled
			| GUILayout.Button("Zone Enabled", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			zone.isZoneEnabled = !zone.isZoneEnabled;
			changed = true;
		}
		GUILayout.EndHorizontal();

		//draw zone properties box
		GUILayout.Label ("Zone details:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);
		bool typeChanged = false;

		//draw zone type picker
		ZoneType zoneType = DrawEnumSettingEditor(zone.zoneType, ref typeChanged, "Zone type:", Utilities.GetEnumValues<ZoneType>(), 300);
		// Switching to any type except MineField clears the team to -1. For example, a DefenseZone
		// on team 2 changed to KillZone gets team -1, while one changed to MineField keeps team 2.
		if(zoneType != zone.zoneType && zoneType != ZoneType.MineField)
		{
			zone.team = -1;
		}

		// Picking ExitZone turns the zone off through SetZoneEnabled.
		if(typeChanged && zoneType == ZoneType.ExitZone)
		{
			zone.SetZoneEnabled(false);
		}

		//draw dimensions picker
		changed = false;
		Vector3 size = zone.GetSize();

		// Rows are drawn in width, length, height order, but the vector is still built as (width,
		// height, length) to match x, y, z.
		float newWidth = DrawFloatRangeSettingsEditor(size.x, 1, ref changed, "Width(m):",1f, 999999f, 0.1f, 0.5f, 1);
		float newLength = DrawFloatRangeSettingsEditor(size.z, 1, ref changed, "Length(m):",1f, 999999f, 0.1f, 0.5f, 1);
		float newHeight = DrawFloatRangeSettingsEditor(size.y, 1, ref changed, "Height(m):",1f, 999999f, 0.1f, 0.5f, 1);

		if(changed)
		{
			Vector3 newSize = new Vector3(newWidth, newHeight, newLength);
			zone.SetSize(newSize);
		}


		GUILayout.EndVertical();
		
		// This tests the stored type, which still holds the old value while the picker has changed
		// the local. The matching detail box appears on the next GUI pass, after the assignment at
		// the end.
		if(zone.zoneType == ZoneType.KillZone)
		{
			//draw zone properties box
			GUILayout.Label ("Kill zone details:", GetScaledTextStyle("LabelDarkLeft"));
			GUILayout.BeginVertical(workingSkin.box);

			//draw damage type picker
			zone.damageType = DrawEnumSettingEditor(zone.damageType, ref changed, "Damage type:", Utilities.GetEnumValues<VisualDamageType>(),300);

			//draw critical toggle
			GUILayout.BeginHorizontal();
			GUIStyle criticalStyle = workingSkin.GetStyle("CircleSelector");
			int criticalOverflow = -(int)ScaledSize(10);
			criticalStyle.overflow = new RectOffset(criticalOverflow,criticalOverflow,criticalOverflow,criticalOverflow);
			if( (GUILayout.Toggle(zone.critical, GUIContent.none, criticalStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != zone.critical) |
				GUILayout.Button("Critical death", GetScaledTextStyle("LabelDarkLeft", kSmallFont)) )
			{
				zone.critical = !zone.critical;
			}
			GUILayout.EndHorizontal();

			GUILayout.EndVertical();
		}
		else if(zone.zoneType == ZoneType.MineField)
		{
			//draw zone properties box
			GUILayout.Label ("Minefield details:", GetScaledTextStyle("LabelDarkLeft"));
			GUILayout.BeginVertical(workingSkin.box);

			//draw team picker
			zone.team = DrawTeamSettingEditor(zone.team, ref changed, "Team:");

			GUILayout.BeginHorizontal();

			// An ID of 0 means no trap item is assigned, so nothing is loaded and the slot shows
			// its placeholder.
			Item trapItem = zone.mineFieldTrapItemID != 0 ? Utilities.LoadItem(zone.mineFieldTrapItemID) : null;
			// The label reserves the slot in the layout and shows "Trap item" only when the slot
			// is empty.
			GUILayout.Label(trapItem == null ? "Trap item" : "", workingSkin.button, GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)), GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));
			if (Event.current.type == EventType.Repaint)
			{
				// The rect is cached in a field during Repaint so that the GUI.Label below and the
				// drag and drop handlers can use it in the other event types, where GetLastRect
				// does not hold the real rect.
				mineFieldItemRect = GUILayoutUtility.GetLastRect();
			}

			// Draws the item's name and image over the reserved slot, or an empty label when no
			// item is set.
			GUI.Label(mineFieldItemRect, new GUIContent(trapItem == null ? "" : trapItem.GetDisplayName(), trapItem == null ? null : trapItem.GetImage(), string.Empty), GetScaledTextStyle("MapEditorItemButton", 30));

			if (trapItem != null)
			{
				//draggable item
				HandleDrag(mineFieldItemRect, trapItem, trapItem.GetImage(), DragLocation.MineFieldItem);
			}

			//accept items
			changed |= HandleDrop(mineFieldItemRect, DragLocation.MineFieldItem, HandleDropEvent);

			// Opening or closing the armory popup also sets its filter to Trap, so it lists items
			// for this slot.
			if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont)))
			{
				showPopupArmory = !showPopupArmory;
				armoryTypeFilter = ItemType.Trap;
			}

			GUILayout.EndHorizontal();

			//draw traps picker
			zone.mineFieldNumTraps = DrawIntRangeSettingsEditor(zone.mineFieldNumTraps, ref changed, "Number of traps:", 1, 999999, 0.1f, 1, 10);

			//draw skill picker
			zone.mineFieldSkill = DrawIntRangeSettingsEditor(zone.mineFieldSkill, ref changed, "Trap sneak skill:", 0, 200, 0.1f, 1, 10);
			
			GUILayout.EndVertical();
		}
		else if(zone.zoneType == ZoneType.TeamNavZone)
		{
			//draw zone properties box
			GUILayout.Label ("Spawn protection zone details:", GetScaledTextStyle("LabelDarkLeft"));
			GUILayout.BeginVertical(workingSkin.box);
			
			//draw team picker
			zone.team = DrawTeamSettingEditor(zone.team, ref changed, "Team:");
			
			GUILayout.EndVertical();
		}
		else if(zone.zoneType == ZoneType.DefenseZone)
		{
			//draw zone properties box
			GUILayout.Label ("Defense zone details:", GetScaledTextStyle("LabelDarkLeft"));
			GUILayout.BeginVertical(workingSkin.box);
			
			//draw team picker
			zone.team = DrawTeamSettingEditor(zone.team, ref changed, "Team:");
			
			GUILayout.EndVertical();
		}
		
		//flexible space
		GUILayout.FlexibleSpace();

		zone.zoneType = zoneType;
	}

	/// <summary>
	/// On a height edit, BuildLadder runs first and then UpdateEditorGadgets.
	/// </summary>
	private void DrawLadderInstanceEditor(Ladder ladder)
	{
		DrawEntityTagEditor(ladder);

		//draw ladder details
		GUILayout.Label ("Ladder properties:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);
		bool changed = false;

		//height editor
		ladder.ladderHeight = DrawFloatRangeSettingsEditor(ladder.ladderHeight, 1, ref changed, "Height:", 2f, 100f, 0.1f, ladder.stepHeight, 2 * ladder.stepHeight);
		if(changed)
		{
			ladder.BuildLadder();
			ladder.UpdateEditorGadgets();
		}

		GUILayout.EndVertical();
		
		//flexible space
		GUILayout.FlexibleSpace();
	}

	private void DrawFlagInstanceEditor(CTF_Flag flag)
	{
		DrawEntityTagEditor(flag);

		//draw flag details
		GUILayout.Label ("Flag properties:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);
		bool changed = false;

		//team editor
		flag.team = DrawTeamSettingEditor(flag.team, ref changed, "Team:");
		if(changed)
		{
			// The tag name follows the team: team 1 gives "CTF_Flag_Team1", and team -1 gives an
			// empty tag.
			flag.tagName = flag.team == -1 ? "" : "CTF_Flag_Team"+flag.team;
		}

		GUILayout.EndVertical();
		
		//flexible space
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// Turning custom properties off restores a clone of the prefab's properties. While they are
	/// off, GUI.enabled is false, so the HP and armor editors are drawn greyed out.
	/// </summary>
	private void DrawBarricadeInstanceEditor(Barricade barricade)
	{
		DrawEntityTagEditor(barricade);

		GUILayout.BeginHorizontal();
		GUIStyle indestructibleStyle = workingSkin.GetStyle("CircleSelector");
		int indestructibleOverflow = -(int)ScaledSize(10);
		indestructibleStyle.overflow = new RectOffset(indestructibleOverflow,indestructibleOverflow,indestructibleOverflow,indestructibleOverflow);
		if( GUILayout.Toggle(barricade.indestructible, GUIContent.none, indestructibleStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != barricade.indestructible
			| GUILayout.Button("Indestructible", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			barricade.indestructible = !barricade.indestructible;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUIStyle customPropertiesStyle = workingSkin.GetStyle("CircleSelector");
		int customPropertiesOverflow = -(int)ScaledSize(10);
		customPropertiesStyle.overflow = new RectOffset(customPropertiesOverflow,customPropertiesOverflow,customPropertiesOverflow,customPropertiesOverflow);
		if( GUILayout.Toggle(barricade.customProperties, GUIContent.none, customPropertiesStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != barricade.customProperties
			| GUILayout.Button("Custom properties", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
		{
			barricade.customProperties = !barricade.customProperties;
			if(!barricade.customProperties)
			{
				// The properties come from the prefab registered in AssetDB for this asset ID and
				// are cloned before being assigned.
				barricade.currentProperties = (BarricadeProperties)AssetDB.GetInstance().GetPrefab<Barricade>(barricade.assetID).currentProperties.Clone();
			}
		}
		GUILayout.EndHorizontal();

		if(!barricade.customProperties)
		{
			GUI.enabled = false;
		}

		//draw barricade properties
		bool changed = false;
		GUILayout.Label ("Barricade Properties:", GetScaledTextStyle("LabelDarkLeft"));
		GUILayout.BeginVertical(workingSkin.box);

		// The maximum passed for current HP is the maxHP from before the "Maximum HP" row below is
		// drawn. Both values are cast to int for the editor.
		barricade.currentProperties.currentHP = DrawIntRangeSettingsEditor((int)barricade.currentProperties.currentHP, ref changed, "Current HP:", 0, (int)barricade.currentProperties.maxHP, 0.1f, 1, 10);
		barricade.currentProperties.maxHP = DrawIntRangeSettingsEditor((int)barricade.currentProperties.maxHP, ref changed, "Maximum HP:", 0, 99999999, 0.1f, 1, 10);

		GUILayout.EndVertical();

		//draw armor
		DrawArmorPropertiesEditor(barricade, ref changed);

		// GUI.enabled is set to true whatever it was before this method, so later controls in the
		// window are enabled.
		GUI.enabled = true;

		//flexible space
		GUILayout.FlexibleSpace();
	}
}
