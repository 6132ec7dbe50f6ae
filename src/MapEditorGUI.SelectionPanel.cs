/*
 * Builds the map editor's selection panel with Unity's immediate-mode GUI, which runs again on
 * every GUI event. DrawSelectionEditor chooses a layout from how many objects are selected and
 * what they are. A mixed multi-selection gets shared rotation tools and a name list. A selection
 * of only units or only spawns goes to a batch editor. A single object goes to one per-component
 * editor, chosen by a fixed priority order. The door, container and spawn editors read the
 * component's fields, draw controls and write edited values straight back each pass, and the
 * multi-spawn editor uses null to show that the selected spawns hold different values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Draws the selection editor showing properties based on what object is selected
    /// </summary>
    private void DrawSelectionEditor()
    {
        // The armory popup is drawn before the editor window begins and only for a single
        // selection. Its return value is passed to the unit and turret editors further down.
        bool isArmoryOpen = false;
        if (showPopupArmory && selectedObjects.Count == 1)
        {
            isArmoryOpen = DrawPopupArmory(Utilities.GetCachedComponent<Inventory>(selectedObjects[0]));
        }

        BeginEditorWindow();

        // Three layouts: more than one object, exactly one object, or nothing drawn inside the
        // window when the selection is empty.
        if (selectedObjects.Count > 1)
        {
            if (selectionIsAllUnits)
            {
                DrawUnitMultiInstanceEditor(selectedObjects);
            }
            else if (selectionIsAllSpawn)
            {
                DrawSpawnMultiInstanceEditor(selectedObjects);
            }
            else
            {

                // For a mixed selection, the first control is an image-only button that hands the
                // whole selection list to StartBPEdit.
                if (GUILayout.Button(GUIContent.none, GetScaledMargin("MapEditorBPButtonOff"), GUILayout.Width(ScaledSize(770)), GUILayout.Height(ScaledSize(90))))
                {
                    StartBPEdit(selectedObjects);
                }

                GUILayout.BeginHorizontal();
                // Either a click on the button or a bare R key press (no Alt, Ctrl or Shift)
                // triggers this. Alt+R is handled separately after the window ends, so the two
                // shortcuts don't overlap.
                if (GUILayout.Button("Random Y rotation") || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.R && !Event.current.alt && !Event.current.control && !Event.current.shift))
                {
                    // Consuming the event keeps the same click or key press from being handled
                    // again elsewhere in this GUI pass.
                    Event.current.Use();
                    Debug.Log("Randomizing rotations");
                    // Positions and rotations are recorded before any object changes, so the undo
                    // action can restore the exact prior state.
                    List<Vector3> oldVectors = new List<Vector3>(selectedObjects.Count);
                    List<Quaternion> oldQuaternions = new List<Quaternion>(selectedObjects.Count);
                    for (int i = 0; i < selectedObjects.Count; i++)
                    {
                        oldVectors.Add(selectedObjects[i].transform.position);
                        oldQuaternions.Add(selectedObjects[i].transform.rotation);
                        Vector3 newRot = selectedObjects[i].transform.rotation.eulerAngles;
                        // The Euler angles read above are discarded apart from this slot, which is
                        // overwritten with a fresh random offset centred on zero. With randomRot
                        // at 90 the offset falls between -45 and 45 degrees.
                        newRot.y = UnityEngine.Random.Range(-randomRot / 2f, randomRot / 2f);
                        // Multiplying on the right rotates about each object's own local Y axis.
                        // The yaw is added to the current orientation rather than replacing it,
                        // and each object gets its own random value.
                        selectedObjects[i].transform.rotation *= Quaternion.Euler(0f, newRot.y, 0f);
                    }
                    // The undo entry is registered only after every object has been rotated.
                    IUndoableAction action = new TranslateAction(selectedObjects, oldVectors, oldQuaternions);
                    UndoableActionPerformed(action);
                }
                // Shows the slider's value truncated to a whole number, e.g. 127.8 is displayed as
                // 127.
                GUILayout.Label(string.Empty + (int)randomRot, GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.Height(ScaledSize(40)));
                // The spread is kept between 5 and 360 degrees, so the random offset is never
                // zero-width and never exceeds a full turn.
                randomRot = GUILayout.HorizontalSlider(randomRot, 5f, 360f, GUILayout.Width(ScaledSize(300)), GUILayout.Height(ScaledSize(40)));
                GUILayout.EndHorizontal();

                if (GUILayout.Button("Reset rotation"))
                {
                    Event.current.Use();
                    // Unlike the random rotation, no undo action is built here.
                    // ResetSelectionRotation is the same call Alt+R reaches at the end of this
                    // method.
                    ResetSelectionRotation();
                }

                GUILayout.Label(selectedObjects.Count + " objects selected");

                selectionEditorScrollPosition = GUILayout.BeginScrollView(selectionEditorScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);

                // Stops after 100 iterations, so only the first 100 surviving entries get a
                // button. Null entries removed along the way don't count toward that limit.
                for (int i = 0; i < selectedObjects.Count && i < 100; i++)
                {
                    // Unity's overloaded equality also treats destroyed GameObjects as null, so
                    // this test catches objects deleted while still in the selection.
                    if (selectedObjects[i] != null)
                    {
                        string name = selectedObjects[i].name;
                        if (GUILayout.Button(name, GetScaledTextStyle("LabelDarkLeft", kMediumFont)))
                        {
                            Select(selectedObjects[i]);
                            return;
                        }
                    }
                    else
                    {
                        // Removing shifts later entries down one slot. Decrementing i makes the
                        // loop look at the same index again, so no entry is skipped.
                        selectedObjects.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // Checked after null removal, so the ellipsis appears only when more than 100 live
                // objects remain.
                if (selectedObjects.Count > 100)
                {
                    GUILayout.Label("...");
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndScrollView();
            }
        }
        else if (selectedObjects.Count == 1)
        {
            selectionEditorScrollPosition = GUILayout.BeginScrollView(selectionEditorScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);

            // The first component found decides the editor, so the order of these tests matters. A
            // type that also matches a later test is handled only by the earlier branch.
            if (Utilities.GetCachedComponent<Container>(selectedObjects[0]))
            {
                // A Container is passed on to DrawDoorInstanceEditor inside its own editor. That
                // is why it is tested before DoorEntity, which would otherwise catch it first.
                DrawContainerInstanceEditor(Utilities.GetCachedComponent<Container>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<DoorEntity>(selectedObjects[0]))
            {
                DrawDoorInstanceEditor(Utilities.GetCachedComponent<DoorEntity>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<SpawnPoint>(selectedObjects[0]))
            {
                DrawSpawnInstanceEditor(Utilities.GetCachedComponent<SpawnPoint>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<DroppedItemHolder>(selectedObjects[0]))
            {
                DrawItemInstanceEditor(Utilities.GetCachedComponent<DroppedItemHolder>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<VehicleEntity>(selectedObjects[0]))
            {
                DrawVehicleInstanceEditor(Utilities.GetCachedComponent<VehicleEntity>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<UnitController>(selectedObjects[0]))
            {
                // Units and turrets receive the popup's state, since both can show an inventory
                // through the armory.
                DrawUnitInstanceEditor(Utilities.GetCachedComponent<UnitController>(selectedObjects[0]), isArmoryOpen);
            }
            else if (Utilities.GetCachedComponent<TerrainHole>(selectedObjects[0]))
            {
                DrawTerrainHoleInstanceEditor(Utilities.GetCachedComponent<TerrainHole>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<NavMeshHole>(selectedObjects[0]))
            {
                DrawNavMeshHoleInstanceEditor(Utilities.GetCachedComponent<NavMeshHole>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<GenericZone>(selectedObjects[0]))
            {
                DrawZoneInstanceEditor(Utilities.GetCachedComponent<GenericZone>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<LightEmitter>(selectedObjects[0]))
            {
                DrawLightInstanceEditor(Utilities.GetCachedComponent<LightEmitter>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<Ladder>(selectedObjects[0]))
            {
                DrawLadderInstanceEditor(Utilities.GetCachedComponent<Ladder>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<TileMetadata>(selectedObjects[0]))
            {
                // Tile objects reuse the tile tool panel with an empty list. Its flag is true only
                // for Tile_Other tiles, and the selection-set state is passed by reference so it
                // persists across passes.
                DrawTileTools(emptyList, Utilities.GetCachedComponent<TileMetadata>(selectedObjects[0]).tileType == TileType.Tile_Other, ref selectedSelectionSet, ref filteredSelectionSets, ref filteredSelectionElements, ref showSelectionSets, true, ref filteredSelectionEntities);
            }
            else if (Utilities.GetCachedComponent<CTF_Flag>(selectedObjects[0]))
            {
                DrawFlagInstanceEditor(Utilities.GetCachedComponent<CTF_Flag>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<Barricade>(selectedObjects[0]))
            {
                DrawBarricadeInstanceEditor(Utilities.GetCachedComponent<Barricade>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<Turret>(selectedObjects[0]))
            {
                DrawTurretInstanceEditor(Utilities.GetCachedComponent<Turret>(selectedObjects[0]), isArmoryOpen);
            }
            else if (Utilities.GetCachedComponent<Switch>(selectedObjects[0]))
            {
                DrawSwitchInstanceEditor(Utilities.GetCachedComponent<Switch>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<ScriptEvent>(selectedObjects[0]))
            {
                DrawScriptEventInstanceEditor(Utilities.GetCachedComponent<ScriptEvent>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<Timer>(selectedObjects[0]))
            {
                DrawTimerEventInstanceEditor(Utilities.GetCachedComponent<Timer>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<CustomText>(selectedObjects[0]))
            {
                DrawCustomTextInstanceEditor(Utilities.GetCachedComponent<CustomText>(selectedObjects[0]));
            }
            else if (Utilities.GetCachedComponent<Entity>(selectedObjects[0])) // This has to be at the end since a lot of the things above are entities too
            {
                DrawGenericEntityInstanceEditor(Utilities.GetCachedComponent<Entity>(selectedObjects[0]));
            }

            GUILayout.EndScrollView();
        }

        EndEditorWindow();
        // Checked after the window closes, so Alt+R resets rotation whatever layout was drawn,
        // even for a single selected object.
        if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.R && Event.current.alt && !Event.current.control && !Event.current.shift)
        {
            Event.current.Use();
            ResetSelectionRotation();
        }
    }

    /// <summary>
    /// Door editor, also used for containers. Every control writes straight into the DoorEntity,
    /// and no undo action is recorded.
    /// </summary>
    private void DrawDoorInstanceEditor(DoorEntity door)
    {
        DrawEntityTagEditor(door);

        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle = workingSkin.GetStyle("CircleSelector");
        // A negative overflow draws the circle's background 10 scaled units inside its layout rect
        // on each side, so it appears smaller than the 35-unit slot.
        int scaledCircleSelectorPadding = (int)-ScaledSize(10);
        circleSelectorStyle.overflow = new RectOffset(scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding);
        bool isIndestructible = door.indestructible;
        // The non-short-circuit | makes both the toggle and the label button draw on every pass,
        // keeping IMGUI's control layout stable. Clicking either the circle or the label flips the
        // flag.
        if (GUILayout.Toggle(isIndestructible, GUIContent.none, circleSelectorStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isIndestructible | GUILayout.Button("Indestructible", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            door.indestructible = !door.indestructible;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("State:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        GUIStyle circleSelectorStyleInner = workingSkin.GetStyle("CircleSelector");
        int scaledCircleSelectorPaddingInner = (int)-ScaledSize(10);
        circleSelectorStyleInner.overflow = new RectOffset(scaledCircleSelectorPaddingInner, scaledCircleSelectorPaddingInner, scaledCircleSelectorPaddingInner, scaledCircleSelectorPaddingInner);
        GUILayout.BeginHorizontal();
        // The three State rows act as radio buttons. Open clears the lock and calls Open() so the
        // model reflects the new state.
        bool isDoorOpen = door.open;
        if (GUILayout.Toggle(isDoorOpen, GUIContent.none, circleSelectorStyleInner, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isDoorOpen | GUILayout.Button("Open", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            door.open = true;
            door.locked = false;
            door.Open();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        // Closed is not stored on the door. It is derived as neither open nor locked, so a locked
        // door never shows Closed as selected.
        bool isDoorClosed = !door.open && !door.locked;
        if (GUILayout.Toggle(isDoorClosed, GUIContent.none, circleSelectorStyleInner, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isDoorClosed | GUILayout.Button("Closed", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            door.open = false;
            door.locked = false;
            door.Close();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        bool isDoorLocked = door.locked;
        if (GUILayout.Toggle(isDoorLocked, GUIContent.none, circleSelectorStyleInner, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != isDoorLocked | GUILayout.Button("Locked", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            // Locking first closes an open door, because a door cannot be locked and open at once
            // under these rows.
            door.locked = true;
            if (door.open)
            {
                door.Close();
                door.open = false;
            }

            if (isDoorLocked)
            {
                door.PlayUnLockSound();
            }
            else
            {
                door.PlayLockSound();
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle1 = workingSkin.GetStyle("CircleSelector");
        int scaledCircleSelectorPadding1 = (int)-ScaledSize(10);
        circleSelectorStyle1.overflow = new RectOffset(scaledCircleSelectorPadding1, scaledCircleSelectorPadding1, scaledCircleSelectorPadding1, scaledCircleSelectorPadding1);
        bool invertDirection = door.invertDirection;
        if (GUILayout.Toggle(invertDirection, GUIContent.none, circleSelectorStyle1, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != invertDirection | GUILayout.Button("Invert direction", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            door.invertDirection = !door.invertDirection;
            // Force model refresh
            if (door.open)
            {
                door.Open();
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle2 = workingSkin.GetStyle("CircleSelector");
        int scaledCircleSelectorPadding2 = (int)-ScaledSize(10);
        circleSelectorStyle2.overflow = new RectOffset(scaledCircleSelectorPadding2, scaledCircleSelectorPadding2, scaledCircleSelectorPadding2, scaledCircleSelectorPadding2);
        bool customDoorProperties = door.customDoorProperties;
        if (GUILayout.Toggle(customDoorProperties, GUIContent.none, circleSelectorStyle2, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != customDoorProperties | GUILayout.Button("Custom properties", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            door.customDoorProperties = !door.customDoorProperties;

            if (!door.customDoorProperties)
            {
                // Turning custom properties off replaces the instance's properties with a Clone of
                // the prefab's currentProperties, found through AssetDB by the door's assetID.
                door.currentProperties = (DoorProperties)AssetDB.GetInstance().GetPrefab<DoorEntity>(door.assetID).currentProperties.Clone();
            }
        }
        GUILayout.EndHorizontal();

        if (!door.customDoorProperties)
        {
            // When custom properties are off, the property and armor fields stay visible but
            // greyed out, so edits are blocked.
            GUI.enabled = false;
        }

        bool isGUIChanged = false;
        GUILayout.Label("Door Properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        door.currentProperties.requiredLockPickSkill = DrawIntRangeSettingsEditor(door.currentProperties.requiredLockPickSkill, ref isGUIChanged, "Required lockpick skill:", 0, 200, 0.1f, 1, 10, false, false, false, false, string.Empty, 300);
        // The current HP slider's upper bound is the maxHP read at draw time. If maxHP is lowered
        // to 300 below, the new limit takes effect on the next pass.
        door.currentProperties.currentHP = DrawIntRangeSettingsEditor((int)door.currentProperties.currentHP, ref isGUIChanged, "Current HP:", 0, (int)door.currentProperties.maxHP, 0.1f, 1, 10, false, false, false, false, string.Empty, 300);
        door.currentProperties.maxHP = DrawIntRangeSettingsEditor((int)door.currentProperties.maxHP, ref isGUIChanged, "Maximum HP:", 0, 99999999, 0.1f, 1, 10, false, false, false, false, string.Empty, 300);
        GUILayout.EndVertical();

        DrawArmorPropertiesEditor(door, ref isGUIChanged);

        // Re-enables the GUI unconditionally, ending the disabled block whether or not it was
        // entered.
        GUI.enabled = true;

        GUILayout.FlexibleSpace();
    }

    private void DrawContainerInstanceEditor(Container container)
    {
        // A container shows the full door editor first and then its inventory below it.
        DrawDoorInstanceEditor(container);
        DrawInventory(container.inventory, false, false, true);
        GUILayout.FlexibleSpace();
    }

    /// <summary>
    /// Single spawn point editor. Which extra fields appear depends on the spawn's type.
    /// </summary>
    private void DrawSpawnInstanceEditor(SpawnPoint spawn)
    {
        bool isGUIChanged = false;
        bool selectedTeamChanged = false;

        DrawEntityTagEditor(spawn);

        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle = workingSkin.GetStyle("CircleSelector");
        int scaledCircleSelectorPadding = (int)-ScaledSize(10);
        circleSelectorStyle.overflow = new RectOffset(scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding);
        if (GUILayout.Toggle(spawn.isSpawnEnabled, GUIContent.none, circleSelectorStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != spawn.isSpawnEnabled | GUILayout.Button("Spawn Enabled", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            spawn.isSpawnEnabled = !spawn.isSpawnEnabled;
            isGUIChanged = true;
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Spawn point properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        spawn.type = DrawEnumSettingEditor<SpawnPoint.SpawnType>(spawn.type, ref isGUIChanged, "Type:", Utilities.GetEnumValues<SpawnPoint.SpawnType>(), 300);
        spawn.team = DrawTeamSettingEditor(spawn.team, ref selectedTeamChanged, "Team:");
        // Changing the team clears the role to -1 before the role selector is drawn, so a role
        // from the old team can't carry over.
        if (selectedTeamChanged)
        {
            spawn.role = -1;
        }

        if (spawn.type == SpawnPoint.SpawnType.TeamRole)
        {
            spawn.role = DrawRoleSettingEditor(spawn.role, spawn.team, ref isGUIChanged);
        }

        if (spawn.type == SpawnPoint.SpawnType.Territory)
        {
            // The territory index can range from 0 to 10, with "None" as the label passed for the
            // empty choice.
            spawn.territoryIndex = DrawIntRangeSettingsEditor(spawn.territoryIndex, ref isGUIChanged, "Territory index:", 0, 10, 0.1f, 1, 1, false, false, true, false, "None", 300);
        }

        if (spawn.type == SpawnPoint.SpawnType.TeamRole)
        {
            // Draw a dropdown for the role spawn override
            int currentIndex = -1;
            // Slot 0 holds "None" and every character definition is shifted up by one. With
            // definitions A and B the options are None, A, B.
            string[] optionValues = new string[editedMap.characterDefinitions.Count + 1];
            optionValues[0] = "None";
            for (int i = 0; i < editedMap.characterDefinitions.Count; i++)
            {
                optionValues[i + 1] = editedMap.characterDefinitions[i].name;
                if (editedMap.characterDefinitions[i].guid.Equals(spawn.roleSpawnCharacterOverwriteRef))
                {
                    // currentIndex counts into characterDefinitions, not into optionValues, so -1
                    // means no definition matches the stored reference.
                    currentIndex = i;
                }
            }
            string selectedText = DrawEnumSettingEditor<string>(currentIndex == -1 ? "None" : editedMap.characterDefinitions[currentIndex].name, ref isGUIChanged, "Role unit override:", optionValues, 300);
            // The chosen name is mapped back by subtracting one. Choosing "B" gives IndexOf 2, so
            // index 1 and B's guid, while "None" gives -1 and clears the override. IndexOf returns
            // the first match, so two definitions with the same name both resolve to the earlier
            // one.
            int selectedIndex = Array.IndexOf(optionValues, selectedText) - 1;
            spawn.roleSpawnCharacterOverwriteRef = selectedIndex == -1 ? null : editedMap.characterDefinitions[selectedIndex].guid;
        }

        GUILayout.EndVertical();

        GUILayout.FlexibleSpace();
    }

    /// <summary>
    /// Batch editor for several spawn points. Each control applies a change to every spawn in the
    /// list, and the shared isGUIChanged flag is reset after each block is applied.
    /// </summary>
    private void DrawSpawnMultiInstanceEditor(List<GameObject> spawns)
    {
        bool isGUIChanged = false;
        bool selectedTeamChanged = false;

        // The values are boxed as object so that null can stand for "selected spawns differ". Each
        // one starts from the first spawn and is compared against the rest.
        object type = Utilities.GetCachedComponent<SpawnPoint>(spawns[0]).type;
        object team = Utilities.GetCachedComponent<SpawnPoint>(spawns[0]).team;
        object role = Utilities.GetCachedComponent<SpawnPoint>(spawns[0]).role;
        object roleSpawnCharacterOverwriteRef = Utilities.GetCachedComponent<SpawnPoint>(spawns[0]).roleSpawnCharacterOverwriteRef;
        object state = Utilities.GetCachedComponent<SpawnPoint>(spawns[0]).isSpawnEnabled;
        bool hasCustomDeployLists = false;
        for (int i = 1; i < spawns.Count; i++)
        {
            if (!Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).type.Equals(type))
            {
                type = null;
            }
            if (!Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).team.Equals(team))
            {
                team = null;
            }
            if (!Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).role.Equals(role))
            {
                role = null;
            }
            // Overrides are not nulled on mismatch. A difference sets hasCustomDeployLists
            // instead, which later blanks the override dropdown.
            if (Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).roleSpawnCharacterOverwriteRef != (string)roleSpawnCharacterOverwriteRef)
            {
                hasCustomDeployLists = true;
            }
            if (!Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).isSpawnEnabled.Equals(state))
            {
                state = null;
            }
        }

        GUILayout.BeginHorizontal();
        GUIStyle circleSelectorStyle = workingSkin.GetStyle("CircleSelector");
        int scaledCircleSelectorPadding = (int)-ScaledSize(10);
        circleSelectorStyle.overflow = new RectOffset(scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding, scaledCircleSelectorPadding);
        // When spawns disagree, the toggle shows off. One click then enables every spawn, since
        // !false is written to all of them.
        bool usableState = state == null ? false : (bool)state;
        if (GUILayout.Toggle(usableState, GUIContent.none, circleSelectorStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != usableState | GUILayout.Button("Spawn Enabled", GetScaledTextStyle("LabelDarkLeft", kSmallFont)))
        {
            for (int i = 0; i < spawns.Count; i++)
            {
                Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).isSpawnEnabled = !usableState;
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Spawn point properties:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
        GUILayout.BeginVertical(workingSkin.box);

        // A null type makes the enum editor show a mixed value. A choice made here is written to
        // every spawn.
        SpawnPoint.SpawnType newType = DrawEnumSettingEditor<SpawnPoint.SpawnType>(type, ref isGUIChanged, "Type:", Utilities.GetEnumValues<SpawnPoint.SpawnType>(), 300);
        if (isGUIChanged)
        {
            // The flag is cleared after each apply so the next block reacts only to its own
            // control's change.
            isGUIChanged = false;
            for (int i = 0; i < spawns.Count; i++)
            {
                Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).type = newType;
            }
        }

        // A team choice sets every spawn to that team and clears every role to -1, matching the
        // single-spawn editor.
        int newTeam = DrawTeamSettingEditor(team, ref selectedTeamChanged, "Team:");
        if (selectedTeamChanged)
        {
            isGUIChanged = false;
            for (int i = 0; i < spawns.Count; i++)
            {
                Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).team = newTeam;
                Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).role = -1;
            }
        }

        // Roles depend on the team, so the role selector is live only when all spawns share one
        // team.
        if (team != null)
        {
            int newRole = DrawRoleSettingEditor(role, (int)team, ref isGUIChanged);
            if (isGUIChanged)
            {
                isGUIChanged = false;
                for (int i = 0; i < spawns.Count; i++)
                {
                    Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).role = newRole;
                }
            }
        }
        else
        {
            GUI.enabled = false;
            // With mixed teams, a disabled placeholder is drawn with role and team -1 to keep the
            // layout the same, and its return value is ignored.
            DrawRoleSettingEditor(-1, -1, ref isGUIChanged);
            GUI.enabled = true;
        }

        // The override dropdown appears only when every selected spawn is of type TeamRole.
        if (type != null && (SpawnPoint.SpawnType)type == SpawnPoint.SpawnType.TeamRole)
        {
            // Draw a dropdown for the role spawn override
            int currentIndex = -1;
            string[] optionValues = new string[editedMap.characterDefinitions.Count + 1];
            optionValues[0] = "None";
            for (int i = 0; i < editedMap.characterDefinitions.Count; i++)
            {
                optionValues[i + 1] = editedMap.characterDefinitions[i].name;
                // The guid is boxed so it is compared with the boxed shared value the same way
                // Equals compared the other fields above.
                if (((object)editedMap.characterDefinitions[i].guid).Equals(roleSpawnCharacterOverwriteRef))
                {
                    currentIndex = i;
                }
            }

            string currentValue = null;
            // If the spawns' overrides differ, a null current value is passed so the dropdown
            // shows no single choice.
            if (!hasCustomDeployLists)
            {
                currentValue = currentIndex == -1 ? "None" : editedMap.characterDefinitions[currentIndex].name;
            }
            string selectedText = DrawEnumSettingEditor<string>(currentValue, ref isGUIChanged, "Role unit override:", optionValues, 300);
            int selectedIndex = Array.IndexOf(optionValues, selectedText) - 1;
            if (isGUIChanged)
            {
                // A choice is stored back into the shared variable and then written to every
                // spawn. "None" maps to index -1 and becomes null.
                roleSpawnCharacterOverwriteRef = selectedIndex == -1 ? null : editedMap.characterDefinitions[selectedIndex].guid;
                isGUIChanged = false;
                for (int i = 0; i < spawns.Count; i++)
                {
                    Utilities.GetCachedComponent<SpawnPoint>(spawns[i]).roleSpawnCharacterOverwriteRef = (string)roleSpawnCharacterOverwriteRef;
                }
            }
        }

        GUILayout.EndVertical();

        GUILayout.FlexibleSpace();
    }
}
