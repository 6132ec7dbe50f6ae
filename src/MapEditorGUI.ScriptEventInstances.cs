/*
 * Draws Unity immediate-mode editors for one selected map entity at a time (turrets, plain
 * entities, switches and script events), writing each control's result straight back into the
 * entity's fields on every GUI pass. Most on/off settings share one pattern: a circle toggle next
 * to a label button, where a click on either flips the field once. Choices that need a list go
 * through the shared popup: a button fills popupData, sets popupMouseY and installs popupCallBack,
 * and the callback stores the picked string in a selection field that a later pass turns into an
 * enum value and clears. Disabled sections are drawn with GUI.enabled set to false, and it is set
 * back to true before the next section. Helper editors report edits by setting the ref flag
 * changedAValue.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class MapEditorGUI : AbstractGUIScreen {

    #region Instance editors
    // Instance editors
    //----------------------------------------------------------------------------------------------

    //Turrets
    private void DrawTurretInstanceEditor(Turret turret, bool droppedToArmory) {

        // Helper editors below set this flag by ref when they change a value.
        bool changedAValue = false;

        // The tag editor comes first, so every instance editor starts with the entity's tag
        // fields.
        DrawEntityTagEditor(turret);

        GUILayout.BeginHorizontal();
        // GetStyle hands back the skin's own style object, so setting overflow here changes the
        // shared CircleSelector style. The negative offsets pull its drawn area in by ten scaled
        // pixels on each side.
        GUIStyle circleStyleIndestructible = workingSkin.GetStyle("CircleSelector");
        int indestructibleCheckboxOffset = -(int)ScaledSize(10f);
        circleStyleIndestructible.overflow = new RectOffset(indestructibleCheckboxOffset, indestructibleCheckboxOffset, indestructibleCheckboxOffset, indestructibleCheckboxOffset);
        // The non-short-circuit | draws both the toggle and the label button on every pass, which
        // keeps the IMGUI control sequence the same between the Layout and Repaint events. The
        // toggle counts as clicked when its returned value differs from the current field, and the
        // button counts when pressed, so clicking either flips indestructible.
        if ((GUILayout.Toggle(turret.indestructible, GUIContent.none, circleStyleIndestructible, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != turret.indestructible) | UnityEngine.GUILayout.Button("Indestructible", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            turret.indestructible = !turret.indestructible;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Turret properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);
        // The team editor returns the new team and sets changedAValue by ref when the team
        // changes.
        turret.team = DrawTeamSettingEditor(turret.team, ref changedAValue, "Team:");
        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        GUIStyle circleStyle = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset = -(int)ScaledSize(10f);
        circleStyle.overflow = new RectOffset(checkboxOffset, checkboxOffset, checkboxOffset, checkboxOffset);
        if ((GUILayout.Toggle(turret.customProperties, GUIContent.none, circleStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != turret.customProperties) | GUILayout.Button("Custom properties", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            turret.customProperties = !turret.customProperties;
            // Switching custom properties off replaces this instance's properties with a Clone()
            // of the prefab's, found through assetID, which discards any custom HP or armor
            // values.
            if (!turret.customProperties) {
                turret.currentProperties = (TurretProperties)AssetDB.GetInstance().GetPrefab<Turret>(turret.assetID).currentProperties.Clone();
            }
        }
        GUILayout.EndHorizontal();


        // Without custom properties, the HP fields and the armor editor are drawn greyed out until
        // GUI.enabled is restored after DrawArmorPropertiesEditor.
        if (!turret.customProperties) {
            GUI.enabled = false;
        }
        GUILayout.Label("Turret Properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // Current HP is bounded from 0 to maxHP as it stood at the start of this pass. If max HP
        // is lowered from 100 to 50 here, the current-HP field still uses 100 as its bound until
        // the next pass.
        GUILayout.BeginVertical(workingSkin.box);

        //Current health
        turret.currentProperties.currentHP = DrawIntRangeSettingsEditor((int)turret.currentProperties.currentHP, ref changedAValue, "Current HP:", 0, (int)turret.currentProperties.maxHP, 0.1f, 1, 10, false, false, false, false, string.Empty, 300f);
        
        //Max health
        turret.currentProperties.maxHP = DrawIntRangeSettingsEditor((int)turret.currentProperties.maxHP, ref changedAValue, "Maximum HP:", 0, 99999999, 0.1f, 1, 10, false, false, false, false, string.Empty, 300f);

        GUILayout.EndVertical();

        // The armor editor runs inside the same disabled region, so it follows the
        // custom-properties setting too.
        DrawArmorPropertiesEditor(turret, ref changedAValue);
        GUI.enabled = true;

        // Set only when inventory override is switched on, so the weapons shown are refreshed in
        // this same pass and the user does not have to edit the inventory first.
        bool forceUpdate = false;
        GUILayout.BeginHorizontal();
        GUIStyle circleStyleOverride = workingSkin.GetStyle("CircleSelector");
        int checkboxOffsetOverride = -(int)ScaledSize(10f);
        circleStyleOverride.overflow = new RectOffset(checkboxOffsetOverride, checkboxOffsetOverride, checkboxOffsetOverride, checkboxOffsetOverride);
        if ((GUILayout.Toggle(turret.mapEntityInvOverride, GUIContent.none, circleStyleOverride, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != turret.mapEntityInvOverride) | GUILayout.Button("Inventory override", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            turret.mapEntityInvOverride = !turret.mapEntityInvOverride;
            // Turning the override off reloads the turret's inventory with LoadInventory(false)
            // and then refreshes the displayed weapons to match it.
            if (!turret.mapEntityInvOverride) {
                turret.LoadInventory(false);
                turret.ShowWeapons();
            }
            else {
                forceUpdate = true;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();


        // The inventory grid can only be edited while the override is on.
        if (!turret.mapEntityInvOverride) {
            GUI.enabled = false;
        }

        // ShowWeapons runs when DrawInventory reports a change, when the caller reports a drop
        // onto the armory, or when the override has just been enabled.
        if (DrawInventory(turret.inventory, true, false, true) || droppedToArmory || forceUpdate) {
            turret.ShowWeapons();
        }
        // Restored unconditionally so the rest of the screen is never left disabled.
        GUI.enabled = true;

        GUILayout.FlexibleSpace();
    }

    //Generic Entity
    private void DrawGenericEntityInstanceEditor(Entity entity) {
        // Entities with no dedicated editor get only their object name as a header and the tag
        // editor.
        GUILayout.Label(entity.gameObject.name + " properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        DrawEntityTagEditor(entity);
        GUILayout.FlexibleSpace();
    }

    //Switch
    private void DrawSwitchInstanceEditor(Switch switchEntity) {
        DrawEntityTagEditor(switchEntity);

        GUILayout.Label("State:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginHorizontal();
        GUIStyle circleStyle = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset = -(int)ScaledSize(10f);
        circleStyle.overflow = new RectOffset(checkboxOffset, checkboxOffset, checkboxOffset, checkboxOffset);
        // "Is On" shows GetState() but flips the currentState field and then calls SwitchOn or
        // SwitchOff, so the entity's own on/off handling runs whenever the state changes.
        if ((GUILayout.Toggle(switchEntity.GetState(), GUIContent.none, circleStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != switchEntity.GetState()) | GUILayout.Button("Is On", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            switchEntity.currentState = !switchEntity.currentState;
            if (switchEntity.currentState) {
                switchEntity.SwitchOn();
            }
            else {
                switchEntity.SwitchOff();
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUIStyle circleStyle2 = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset2 = -(int)ScaledSize(10f);
        circleStyle2.overflow = new RectOffset(checkboxOffset2, checkboxOffset2, checkboxOffset2, checkboxOffset2);
        // "Is Off" shows the inverted state. Any click on this row flips the same currentState
        // field as the row above, so either row toggles the switch between on and off.
        if ((GUILayout.Toggle(!switchEntity.GetState(), GUIContent.none, circleStyle2, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != !switchEntity.GetState()) | GUILayout.Button("Is Off", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            switchEntity.currentState = !switchEntity.currentState;
            if (switchEntity.currentState) {
                switchEntity.SwitchOn();
            }
            else {
                switchEntity.SwitchOff();
            }
        }
        GUILayout.EndHorizontal();


        // Single use is locked while the territory kill switch is set, because enabling the kill
        // switch forces singleUse to false below.
        GUI.enabled = !switchEntity.territoryKillSwitch;
        GUILayout.BeginHorizontal();
        GUIStyle circleStyle3 = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset3 = -(int)ScaledSize(10f);
        circleStyle3.overflow = new RectOffset(checkboxOffset3, checkboxOffset3, checkboxOffset3, checkboxOffset3);
        if ((GUILayout.Toggle(switchEntity.singleUse, GUIContent.none, circleStyle3, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != switchEntity.singleUse) | GUILayout.Button("Single use", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            switchEntity.singleUse = !switchEntity.singleUse;
        }
        GUILayout.EndHorizontal();
        GUI.enabled = true;

        GUILayout.BeginHorizontal();
        GUIStyle circleStyle4 = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset4 = -(int)ScaledSize(10f);
        circleStyle4.overflow = new RectOffset(checkboxOffset4, checkboxOffset4, checkboxOffset4, checkboxOffset4);
        if ((GUILayout.Toggle(switchEntity.territoryKillSwitch, GUIContent.none, circleStyle4, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != switchEntity.territoryKillSwitch) | GUILayout.Button("Territory KillSwitch", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            // Enabling the kill switch sets team to 1 and clears singleUse. Disabling it leaves
            // both values as they are.
            switchEntity.territoryKillSwitch = !switchEntity.territoryKillSwitch;
            if (switchEntity.territoryKillSwitch) {
                switchEntity.team = 1;
                switchEntity.singleUse = false;
            }
        }
        GUILayout.EndHorizontal();

        // The territory index and defender team are shown only for kill switches.
        if (switchEntity.territoryKillSwitch) {
            bool changedAValue = false;
            switchEntity.territoryIndex = DrawIntRangeSettingsEditor(switchEntity.territoryIndex, ref changedAValue, "Territory Index:", 0, 10, 0.2f, 1, 1, false, false, true, false, "None", 300f);
            // The tag is rebuilt only when the index editor reports a change. For example, picking
            // index 3 sets tagName to "KillSwitch_3" and overwrites any tag typed earlier.
            if (changedAValue) {
                switchEntity.tagName = "KillSwitch_" + switchEntity.territoryIndex;
            }
            switchEntity.team = DrawTeamSettingEditor(switchEntity.team, ref changedAValue, "Defender team:");
        }

        GUILayout.FlexibleSpace();
    }

    //ScriptEvent

    private void DrawScriptEventInstanceEditor(ScriptEvent script) {
        // One change flag is shared by every helper editor in the script-event panel.
        bool changedAValue = false;
        GUILayout.Label("Description:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // The event's tagName serves as its description, capped at 128 characters. The null
        // coalescing gives TextArea a non-null string for events that have no tag yet.
        script.tagName = GUILayout.TextArea(script.tagName ?? string.Empty, 128, GetScaledTextStyle("textarea", kMediumFont));

        GUILayout.Label("Comment:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // The comment allows up to 500 characters, and MaxHeight stops a long comment from pushing
        // the rest of the panel down indefinitely.
        script.scriptComment = GUILayout.TextArea(script.scriptComment ?? string.Empty, 500, GetScaledTextStyle("textarea", kMediumFont), GUILayout.MaxHeight(ScaledSize(120f)));

        GUILayout.BeginHorizontal();
        GUIStyle circleStyle = workingSkin.GetStyle("CircleSelector");
        int checkboxOffset = -(int)ScaledSize(10f);
        circleStyle.overflow = new RectOffset(checkboxOffset, checkboxOffset, checkboxOffset, checkboxOffset);
        // Same toggle-plus-label pattern as the turret editor. Either control flips
        // triggerOnlyOnce.
        if ((GUILayout.Toggle(script.triggerOnlyOnce, GUIContent.none, circleStyle, GUILayout.Width(ScaledSize(35f)), GUILayout.Height(ScaledSize(35f))) != script.triggerOnlyOnce) | GUILayout.Button("Trigger only once", GetScaledTextStyle("LabelDarkLeft", kSmallFont))) {
            script.triggerOnlyOnce = !script.triggerOnlyOnce;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Trigger:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);
        GUILayout.BeginHorizontal();
        GUILayout.Label(script.triggerType.ToString(), GetScaledTextStyle("LabelDarkLeft", kMediumFont));

        GUILayout.FlexibleSpace();
        // Opening the trigger popup clears any stale result first. The callback only records the
        // chosen name; it is applied in a later pass, further down.
        if (GUILayout.Button(">", GUILayout.Height(ScaledSize(50f)), GUILayout.Width(ScaledSize(50f)))) {
            scriptTriggerSelectResult = null;
            TogglePopup();
            popupCallBack = (s) => scriptTriggerSelectResult = s;
            // Input.mousePosition counts y from the bottom of the screen and GUI coordinates count
            // from the top. On a 1080-pixel screen, a mouse at y = 300 gives popupMouseY = 780.
            popupMouseY = Screen.height - (int)Input.mousePosition.y;
            popupData.Clear();
            List<string> entries = new List<string>();
            // popupData holds a single group under the empty-string key. Its list is filled after
            // being added, and the popup reads the same list object.
            popupData.Add(string.Empty, entries);
            ScriptTriggerType[] values = Utilities.GetEnumValues<ScriptTriggerType>();
            for (int i = 0; i < values.Length; i++) {
                entries.Add(values[i].ToString());
            }
            // Only campaign-mission maps offer the MissionExited and VideoEnded triggers. Their
            // names are removed from the list for every other game style.
            if (editedMap.supportedGameStyle != GameStyleID.CampaignMission) {
                entries.Remove(ScriptTriggerType.MissionExited.ToString());
                entries.Remove(ScriptTriggerType.VideoEnded.ToString());
            }
        }
        if (scriptTriggerSelectResult != null) {
            // The popup returns an enum name, so Enum.Parse turns it back into the trigger type.
            // The field is cleared right away so the choice is applied once and does not overwrite
            // later edits.
            script.triggerType = (ScriptTriggerType)Enum.Parse(typeof(ScriptTriggerType), scriptTriggerSelectResult);
            scriptTriggerSelectResult = null;
        }
        GUILayout.EndHorizontal();

        // Each trigger type reuses the same generic fields for different meanings: triggerTagName,
        // triggerTagName2, triggerTeam, triggerWaveIndex and the comparison fields. Only the
        // fields for the current type are shown, and values left over from other types stay
        // stored.
        switch (script.triggerType) {
            case ScriptTriggerType.DeathEvent:
            case ScriptTriggerType.ObjectDestroyedEvent:
                GUILayout.Label("Trigger Entity TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // For death and destruction triggers, the tag chooses the entity watched and the
                // team filters by the killer's team.
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter killer team:");
                break;

            case ScriptTriggerType.AllTargetsDead:

                GUILayout.Label("Trigger Targets TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter targets team:");
                break;

            case ScriptTriggerType.DoorUsedEvent:

                GUILayout.Label("Target Door TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter user team:");
                GUILayout.Label("Filter user TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // For door triggers, the second tag filters by the unit that used the door, while
                // the first tag names the door itself.
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);
                break;

            case ScriptTriggerType.SwitchUsedEvent:

                GUILayout.Label("Target switch TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter user team:");
                GUILayout.Label("Filter user TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);
                break;

            case ScriptTriggerType.SkillUsedEvent:

                GUILayout.Label("Target entity TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);

                // Only four skills can be chosen as the trigger skill. The skill list is passed
                // explicitly rather than taken from the whole enum.
                script.triggerSkill = DrawEnumSettingEditor(script.triggerSkill, ref changedAValue, "Used skill:",
                    new Skill[]{
                        Skill.Medicine,
                        Skill.Repair,
                        Skill.Traps,
                        Skill.Lockpick},
                    300f
                    );

                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter unit team:");
                GUILayout.Label("Filter unit TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);
                break;

            case ScriptTriggerType.ZoneEnterEvent:
            case ScriptTriggerType.ZoneExitEvent:
                GUILayout.Label("Target zone TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter unit team:");
                GUILayout.Label("Filter unit TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);
                break;

            case ScriptTriggerType.WaveEnded:
            case ScriptTriggerType.WaveStarted:
                GUILayout.Label("Wavesystem Name:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // For wave triggers, triggerTagName stores the wave system's name rather than an
                // entity tag. The wave filter runs from 0 to 999 and is passed "Any" as its
                // special label.
                script.triggerTagName = DrawWaveSystemReferenceField(script.triggerTagName);
                script.triggerWaveIndex = DrawIntRangeSettingsEditor(script.triggerWaveIndex, ref changedAValue, "Filter wave:", 0, 999, 0.25f, 1, 5, false, false, true, false, "Any", 300f);
                break;

            case ScriptTriggerType.TimerEnded:
                GUILayout.Label("Target timer TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                break;

            case ScriptTriggerType.TeamDied:
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Target team:");
                break;

            case ScriptTriggerType.CountAliveOnTeam:
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Target team:");

                // The comparison type and value are edited in place through ref, so the trigger
                // fires on a count compared against a number of alive team members.
                DrawIntComparisonEditor(ref script.triggerComparisonType, ref script.triggerComparisonValue, ref changedAValue, "Alive on team ");
                break;

            case ScriptTriggerType.CountUnitsInZone:

                GUILayout.Label("Target zone TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter unit team:");
                GUILayout.Label("Filter unit TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);

                // Zone counting combines the zone tag, the team and unit filters, and a comparison
                // against the number of matching units.
                DrawIntComparisonEditor(ref script.triggerComparisonType, ref script.triggerComparisonValue, ref changedAValue, "Units in zone ");
                break;

            case ScriptTriggerType.TopicDiscussed:

                GUILayout.Label("DialogueID:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // Dialogue and topic IDs are typed in as free text rather than picked from map
                // tags.
                script.triggerTagName = GUILayout.TextField(script.triggerTagName, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));
                GUILayout.Label("TopicID:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = GUILayout.TextField(script.triggerTagName2, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));
                break;

            case ScriptTriggerType.DialogueEnded:

                GUILayout.Label("DialogueID:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = GUILayout.TextField(script.triggerTagName, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));
                break;

            case ScriptTriggerType.CheckObjectiveOnStart:

                GUILayout.Label("Objective ID:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
                // The objective is picked through a reference field, and the expected state may be
                // any ObjectiveState value.
                script.triggerTagName = DrawObjectiveReferenceField(script.triggerTagName);
                script.triggerObjectiveState = DrawEnumSettingEditor(script.triggerObjectiveState, ref changedAValue, "Expected state:",
                    Utilities.GetEnumValues<ObjectiveState>(),
                    300f
                    );
                break;

            case ScriptTriggerType.VideoEnded:

                GUILayout.Label("Video file:", GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.ExpandWidth(false));
                // For video triggers, triggerTagName holds the video file name as typed.
                script.triggerTagName = GUILayout.TextField(script.triggerTagName, GetScaledTextStyle("textarea", kMediumFont), GUILayout.ExpandWidth(true));
                break;

            case ScriptTriggerType.ItemPickedUp:
                script.triggerTeam = DrawTeamSettingEditor(script.triggerTeam, ref changedAValue, "Filter unit team:");

                GUILayout.Label("Filter unit TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName2 = DrawTagNameReferenceField(script.triggerTagName2);

                GUILayout.Label("Filter item TagName:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                script.triggerTagName = DrawTagNameReferenceField(script.triggerTagName);

                GUILayout.Label("Filter item:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // For item pickups, triggerWaveIndex is reused to hold the item ID, and 0 means no
                // item filter. With 0 the lookup is skipped and the slot shows the "Item slot"
                // placeholder; with any other value, FindItemData looks up that item.
                ItemData item = script.triggerWaveIndex == 0 ? null : AssetDB.GetInstance().FindItemData(script.triggerWaveIndex);
                // This label reserves the slot's layout space. The item's image and name are drawn
                // into it separately below.
                GUILayout.Label(((item == null) ? "Item slot" : string.Empty), workingSkin.button, GUILayout.Width(ScaledSize(ITEMIMAGEWIDTH)), GUILayout.Height(ScaledSize(ITEMIMAGEHEIGHT)));

                // GetLastRect only returns the real position during Repaint, so it is cached in a
                // field. Other event types, including mouse events, then use the last painted
                // rectangle for drawing and for drag-and-drop hit tests.
                if (Event.current.type == EventType.Repaint) {
                    scriptTrigerItemSlotRect = GUILayoutUtility.GetLastRect();
                }

                GUI.Label(scriptTrigerItemSlotRect, new GUIContent((item == null) ? string.Empty : item.GetDisplayName(), item == null ? null : item.GetImage(), string.Empty), GetScaledTextStyle("MapEditorItemButton", 30));

                if (item != null) {
                    // An item can be dragged out of the slot only when one is set. Dropping onto
                    // the slot is always handled, through HandleDropEvent with this script as
                    // context.
                    changedAValue |= HandleDrag(scriptTrigerItemSlotRect, item, item.GetImage(), DragLocation.ScriptTrigger, script);
                }
                changedAValue |= HandleDrop(scriptTrigerItemSlotRect, DragLocation.ScriptTrigger, HandleDropEvent, script);


                // The armory panel is the source for items dropped into the filter slot, so it can
                // be toggled from here.
                if (GUILayout.Button(showPopupArmory ? "< Hide Armory" : "Show Armory >", GetScaledTextStyle("button", kMediumFont))) {
                    showPopupArmory = !showPopupArmory;
                }
                break;

        }

        // Closes the trigger box opened before the trigger-type row, after whichever type-specific
        // fields were drawn.
        GUILayout.EndVertical();

        GUILayout.Space(30f);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Conditions: " + script.conditions.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // Adding a condition uses the same popup round trip as the trigger type, listing every
        // ScriptConditionType name with no filtering by game style.
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60f)), GUILayout.Width(ScaledSize(60f)))) {
            scriptConditionSelectResult = null;
            TogglePopup();
            popupCallBack = (s) => scriptConditionSelectResult = s;
            popupMouseY = Screen.height - (int)Input.mousePosition.y;
            popupData.Clear();
            List<string> entries = new List<string>();
            popupData.Add(string.Empty, entries);
            ScriptConditionType[] values = Utilities.GetEnumValues<ScriptConditionType>();
            for (int i = 0; i < values.Length; i++) {
                entries.Add(values[i].ToString());
            }
        }
        if (scriptConditionSelectResult != null) {
            // Each pick appends a new condition of the chosen type, so choosing the same type
            // twice adds two separate conditions.
            ScripCondition condition = new ScripCondition();
            condition.conditionType = (ScriptConditionType)Enum.Parse(typeof(ScriptConditionType), scriptConditionSelectResult);
            script.conditions.Add(condition);
            scriptConditionSelectResult = null;
        }
        GUILayout.EndHorizontal();
        // The event's tagName is passed on to the condition editors together with the list they
        // edit.
        DrawScriptConditionEditors(script.conditions, script.tagName);



        GUILayout.Space(30f);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Responses: " + script.responses.Count, GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        // Adding a response follows the same popup flow. Each pick appends a new
        // ScriptEventResponse, and the list order is the order of the response editors below.
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60f)), GUILayout.Width(ScaledSize(60f)))) {
            scriptResponseSelectResult = null;
            TogglePopup();
            popupCallBack = (s) => scriptResponseSelectResult = s;
            popupMouseY = Screen.height - (int)Input.mousePosition.y;
            popupData.Clear();
            List<string> entries = new List<string>();
            popupData.Add(string.Empty, entries);
            ScriptResponseType[] values = Utilities.GetEnumValues<ScriptResponseType>();
            for (int i = 0; i < values.Length; i++) {
                entries.Add(values[i].ToString());
            }
            // Campaign-only responses (squad changes, campaign decoration, video, sub-map and
            // location navigation, suggested location and checkpoint save) are removed from the
            // list unless the map is a campaign mission.
            if (editedMap.supportedGameStyle != GameStyleID.CampaignMission) {
                entries.Remove(ScriptResponseType.AddToSquad.ToString());
                entries.Remove(ScriptResponseType.RemoveFromSquad.ToString());
                entries.Remove(ScriptResponseType.ChangeCampaignPlayerDecoration.ToString());
                entries.Remove(ScriptResponseType.PlayVideo.ToString());
                entries.Remove(ScriptResponseType.OpenCampaignSubMap.ToString());
                entries.Remove(ScriptResponseType.OpenCampaignLocation.ToString());
                entries.Remove(ScriptResponseType.SetNextSuggestedCampaignLocation.ToString());
                entries.Remove(ScriptResponseType.SaveCheckoint.ToString());
            }
        }
        if (scriptResponseSelectResult != null) {
            ScriptEventResponse response = new ScriptEventResponse();
            response.responseType = (ScriptResponseType)Enum.Parse(typeof(ScriptResponseType), scriptResponseSelectResult);
            script.responses.Add(response);
            scriptResponseSelectResult = null;
        }
        GUILayout.EndHorizontal();
        // The response editors also receive the event's tagName, as the condition editors do.
        DrawScriptResponseEditors(script.responses, script.tagName);

        // The flexible space takes up leftover height so the panel's controls stay packed at the
        // top.
        GUILayout.FlexibleSpace();
    }
    #endregion
}
