/*
 * Draws the map editor's side panels for script events and timers, spawn points and wave systems,
 * and a bestiary panel of character definitions. Each Draw method rebuilds its whole layout on
 * every immediate-mode GUI pass from the editor's lists and editedMap, and keeps scroll positions
 * and selection indices in fields so they last between passes. The waves editor chains three
 * selections: a wave system index, a wave index inside that system, and an entity index inside
 * that wave. Changing an outer selection resets the inner ones, and when nothing is selected,
 * empty placeholder objects are drawn with GUI disabled so the layout stays the same. Bestiary
 * cards are drag sources and the wave entity list is a drop target, and both go through
 * HandleDrag/HandleDrop with the same HandleDropEvent callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Draws two stacked lists, script events then timers. Each list has a header with a count and
    /// an add button that starts placing the matching prefab. Clicking an entry's name moves the
    /// camera to it and selects it, then ends the pass early.
    /// </summary>
    private void DrawScriptEditor()
    {
        BeginEditorWindow();

        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
        GUILayout.Label("Script events: " + scripts.Count, GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            // Placement is single-tile by raycast. continuousPlacement is cleared after the call,
            // so it is false here whatever StartPlacingEntity left it at.
            StartPlacingEntity(Resources.Load<ScriptEvent>("Entities/Misc/ScriptEvent"), PlacementMode.RayCast, TilePlacementMode.Single);
            this.continuousPlacement = false;
        }
        GUILayout.EndHorizontal();

        scriptsScrollPosition = GUILayout.BeginScrollView(scriptsScrollPosition);
        GUILayout.BeginVertical(workingSkin.box);

        for (int i = 0; i < scripts.Count; i++)
        {
            GUILayout.BeginHorizontal();
            var scriptLabel = scripts[i].tagName;
            // A null or empty tagName falls back to a fixed label, so the button always has text
            // to click.
            if (scriptLabel == null || scriptLabel.Length == 0)
            {
                scriptLabel = "Unnamed script";
            }

            if (GUILayout.Button(scriptLabel, GetScaledTextStyle("LabelDarkLeft")))
            {
                IsoCameraMovement.GetInstance().SetPosition(scripts[i].transform.position, false, 0.5f);
                Select(scripts[i].gameObject, false, false);
                // The early return must close exactly the groups still open at this point: the
                // row's horizontal, the list's vertical, the scroll view and the editor window.
                // Leaving any of them open would unbalance GUILayout for the rest of the pass.
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                EndEditorWindow();
                return;
            }
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("x", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50))))
            {
                // Deletion is wrapped in a DeleteAction. Redo performs it at once, and
                // UndoableActionPerformed then records it so it can be undone.
                var action = new DeleteAction(new List<GameObject> { scripts[i].gameObject }, false);
                action.Redo(this);
                UndoableActionPerformed(action);
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
        GUILayout.Label("Timers: " + timers.Count, GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            // Same single placement as script events, with continuousPlacement cleared afterward.
            StartPlacingEntity(Resources.Load<Timer>("Entities/Misc/Timer"), PlacementMode.RayCast, TilePlacementMode.Single);
            this.continuousPlacement = false;
        }
        GUILayout.EndHorizontal();

        timersScrollPosition = GUILayout.BeginScrollView(timersScrollPosition);
        GUILayout.BeginVertical(workingSkin.box);

        for (int i = 0; i < timers.Count; i++)
        {
            // Timer rows have no horizontal group of their own; each row is only the name button.
            var scriptLabel = timers[i].tagName;
            if (scriptLabel == null || scriptLabel.Length == 0)
            {
                scriptLabel = "Unnamed timer";
            }

            if (GUILayout.Button(scriptLabel, GetScaledTextStyle("LabelDarkLeft")))
            {
                IsoCameraMovement.GetInstance().SetPosition(timers[i].transform.position, false, 0.5f);
                Select(timers[i].gameObject, false, false);
                // With no row group open, this early return closes one group fewer than the script
                // list: the vertical, the scroll view and the window.
                GUILayout.EndVertical();
                GUILayout.EndScrollView();
                EndEditorWindow();
                return;
            }
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        EndEditorWindow();
    }

    /// <summary>
    /// Shows only a header with the spawn point count and an add button. Unlike the other add
    /// buttons, this one does not change continuousPlacement.
    /// </summary>
    private void DrawSpawnEditor()
    {
        BeginEditorWindow();

        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(70)));
        GUILayout.Label("Spawn points: " + spawnPoints.Count, GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", kLargeFont), GUILayout.Height(ScaledSize(60)), GUILayout.Width(ScaledSize(60))))
        {
            StartPlacingEntity(Resources.Load<SpawnPoint>("Entities/Misc/SpawnPoint"), PlacementMode.RayCast, TilePlacementMode.Single);
        }
        GUILayout.EndHorizontal();

        EndEditorWindow();
    }

    /// <summary>
    /// Draws the wave system editor as nested selections. It shows the system list and the selected
    /// system's properties, then that system's wave grid and the selected wave's properties, then
    /// the wave's entity cards and the selected entity's details. It opens the bestiary panel after
    /// the window when showBestiary is set.
    /// </summary>
    private void DrawWavesEditor()
    {
        BeginEditorWindow();

        // Passed by ref to each setting editor, which can set it when a value changes.
        bool valueChanged = false;
        waveEditorScrollPosition = GUILayout.BeginScrollView(waveEditorScrollPosition);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Wave systems: ", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50))))
        {
            // New systems are appended, so they appear at the bottom of the grid.
            editedMap.wavesystems.Add(new WaveSystem());
        }
        // Remove stays disabled until a system is selected. After a removal the selection drops to
        // -1, and the no-selection branch below handles that in the same pass.
        GUI.enabled = waveSystemSelectionIndex != -1;
        if (GUILayout.Button("-", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50))))
        {
            editedMap.wavesystems.Remove(editedMap.wavesystems[waveSystemSelectionIndex]);
            waveSystemSelectionIndex = -1;
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();

        WaveSystem selectedWaveSystem;
        // Labels are rebuilt every pass from the system names, so a saved rename shows up at once.
        string[] gridContents = new string[editedMap.wavesystems.Count];
        for (int i = 0; i < editedMap.wavesystems.Count; i++)
        {
            gridContents[i] = editedMap.wavesystems[i].name;
        }

        // wavesystem selector
        GUILayout.BeginVertical(workingSkin.box, GUILayout.Height(ScaledSize(150)));
        waveSystemsScrollPosition = GUILayout.BeginScrollView(waveSystemsScrollPosition);

        // One column makes the grid a vertical list. It returns the index that was clicked, or the
        // index passed in if nothing was clicked.
        int waveSystemIndex = GUILayout.SelectionGrid(waveSystemSelectionIndex, gridContents, 1, GetScaledTextStyle("ServerList"));
        if (waveSystemIndex != waveSystemSelectionIndex)
        {
            waveSystemSelectionIndex = waveSystemIndex;
            selectedWaveEntityIndex = -1;
            // Clearing keyboard focus lets the name-refresh check below load the newly selected
            // system's name into tempString.
            GUIUtility.keyboardControl = 0;
        }
        GUILayout.FlexibleSpace();

        GUILayout.EndScrollView();
        GUILayout.EndVertical();

        // With no system selected, later controls are disabled and emptyWaveSystem stands in, so
        // they still draw greyed out. The wave and entity selections are forced to -1 to match.
        if (waveSystemSelectionIndex == -1)
        {
            GUI.enabled = false;
            selectedWaveSystem = emptyWaveSystem;
            tempString = selectedWaveSystem.name;
            selectedWaveEntityIndex = -1;
            waveSelectionIndex = -1;
        }
        else
        {
            selectedWaveSystem = editedMap.wavesystems[waveSystemSelectionIndex];
            // tempString is refreshed only while no control has focus, so the stored name does not
            // overwrite text the user is typing.
            if (GUIUtility.keyboardControl == 0)
            {
                tempString = selectedWaveSystem.name;
            }

            // Resets a wave index that no longer fits the list. For example, index 3 with a system
            // of 2 waves gives 2 <= 3, which resets to -1.
            if (selectedWaveSystem.waves.Count <= waveSelectionIndex)
            {
                waveSelectionIndex = -1;
            }
        }

        // selected wave system properties
        GUILayout.Space(ScaledSize(20));

        GUILayout.Label("Selected system properties:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.BeginVertical(workingSkin.box);

        GUILayout.Label("Name: (press enter to save)", GetScaledTextStyle("LabelDarkLeft"));
        tempString = GUILayout.TextField(tempString, GetScaledTextStyle("textarea"));
        // The name is written back only when Enter or Return is pressed; until then edits live
        // only in tempString. Dropping focus afterward lets the refresh above show the stored name
        // again.
        if (Event.current.keyCode == KeyCode.KeypadEnter || Event.current.keyCode == KeyCode.Return)
        {
            selectedWaveSystem.name = tempString;
            GUIUtility.keyboardControl = 0;
        }

        // Team is drawn first and its new value goes to the role editor, so the role choices
        // follow the current team.
        selectedWaveSystem.team = DrawTeamSettingEditor(selectedWaveSystem.team, ref valueChanged, "Team:");
        selectedWaveSystem.role = DrawRoleSettingEditor(selectedWaveSystem.role, selectedWaveSystem.team, ref valueChanged);

        GUILayout.BeginHorizontal();
        var autoStartStyle = workingSkin.GetStyle("CircleSelector");
        var moveNeg = -(int)ScaledSize(10);
        // A negative overflow of a scaled 10 on each side pulls the circle's drawn background
        // inward.
        autoStartStyle.overflow = new RectOffset(moveNeg, moveNeg, moveNeg, moveNeg);
        // If the toggle returns something other than the stored flag, it was clicked and the flag
        // flips. The label beside it is a button that flips the same flag, so clicking the text
        // works too.
        if (GUILayout.Toggle(selectedWaveSystem.autoStart, GUIContent.none, autoStartStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != selectedWaveSystem.autoStart)
        {
            selectedWaveSystem.autoStart = !selectedWaveSystem.autoStart;
        }
        if (GUILayout.Button("Auto start", GetScaledTextStyle("LabelDarkLeft", 30)))
        {
            selectedWaveSystem.autoStart = !selectedWaveSystem.autoStart;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        var displayTimerStyle = workingSkin.GetStyle("CircleSelector");
        var moveNegTimer = -(int)ScaledSize(10);
        displayTimerStyle.overflow = new RectOffset(moveNegTimer, moveNegTimer, moveNegTimer, moveNegTimer);
        if (GUILayout.Toggle(selectedWaveSystem.displayTimer, GUIContent.none, displayTimerStyle, GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))) != selectedWaveSystem.displayTimer)
        {
            selectedWaveSystem.displayTimer = !selectedWaveSystem.displayTimer;
        }
        if (GUILayout.Button("Display timer", GetScaledTextStyle("LabelDarkLeft", 30)))
        {
            selectedWaveSystem.displayTimer = !selectedWaveSystem.displayTimer;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();

        // wave selector
        GUILayout.BeginHorizontal();
        GUILayout.Label("Waves: ", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50))))
        {
            selectedWaveSystem.waves.Add(new Wave());
        }
        // Wave removal is enabled only when a wave is selected.
        GUI.enabled = waveSelectionIndex != -1;
        if (GUILayout.Button("-", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(50))))
        {
            selectedWaveSystem.waves.RemoveAt(waveSelectionIndex);
            waveSelectionIndex = -1;
        }
        // give the wave system selection its dimmed state back
        GUI.enabled = waveSystemSelectionIndex != -1;
        GUILayout.EndHorizontal();
        GUILayout.BeginVertical(workingSkin.box);
        string[] waveGridContents = new string[selectedWaveSystem.waves.Count];
        for (int i = 0; i < waveGridContents.Length; i++)
        {
            // Waves are labeled by their 1-based position, so the third wave shows "3".
            waveGridContents[i] = string.Empty + (i + 1);
        }

        // Fifteen columns per row, so 20 waves fill one row of 15 and a second row of 5.
        int waveIndex = GUILayout.SelectionGrid(waveSelectionIndex, waveGridContents, 15, GetScaledTextStyle("ServerList", kMediumFont, TextAnchor.MiddleCenter));
        if (waveIndex != waveSelectionIndex)
        {
            waveSelectionIndex = waveIndex;
            selectedWaveEntityIndex = -1;
            GUIUtility.keyboardControl = 0;
        }
        GUILayout.EndVertical();

        // With no wave selected, emptyWave is edited instead, greyed out, and no entity can stay
        // selected.
        if (waveSelectionIndex == -1)
        {
            GUI.enabled = false;
            editedWave = emptyWave;
            selectedWaveEntityIndex = -1;
        }
        else
        {
            // Both indices are in range here: a -1 system index has already forced the wave index
            // to -1, and an out-of-range wave index was reset above.
            editedWave = editedMap.wavesystems[waveSystemSelectionIndex].waves[waveSelectionIndex];
        }

        // selected wave properties
        GUILayout.Label("Selected wave properties:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.BeginVertical(workingSkin.box);
        // Delay is limited to 0–999. Spawn rate is cast to int before editing, so a fractional
        // value is truncated (2.7 is shown and stored back as 2), with a minimum of 1. Burst count
        // is limited to 1–50.
        editedWave.delayBeforeWave = DrawIntRangeSettingsEditor(editedWave.delayBeforeWave, ref valueChanged, "Delay before wave (sec)", 0, 999, .1f, 1, 10, false, true, false, false, string.Empty, 300);
        editedWave.spawnRate = DrawIntRangeSettingsEditor((int)editedWave.spawnRate, ref valueChanged, "Spawn rate (sec)", 1, 9999, .1f, 1, 10, false, true, false, false, string.Empty, 300);
        editedWave.burstCount = DrawIntRangeSettingsEditor(editedWave.burstCount, ref valueChanged, "Burst count (units)", 1, 50, .1f, 1, 10, false, false, false, false, string.Empty, 300);
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));
        var useSingleSpawnForBurstStyle = workingSkin.GetStyle("CircleSelector");
        var moveNegSingleSpawnBurstTimer = -(int)ScaledSize(10);
        useSingleSpawnForBurstStyle.overflow = new RectOffset(moveNegSingleSpawnBurstTimer, moveNegSingleSpawnBurstTimer, moveNegSingleSpawnBurstTimer, moveNegSingleSpawnBurstTimer);
        if (GUILayout.Toggle(editedWave.useSingleSpawnForBurst, GUIContent.none, useSingleSpawnForBurstStyle, GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(40))) != editedWave.useSingleSpawnForBurst)
        {
            editedWave.useSingleSpawnForBurst = !editedWave.useSingleSpawnForBurst;
        }
        GUILayout.Label("Use same spawn for burst", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.EndHorizontal();
        GUILayout.Label("Spawn tagname filter:", GetScaledTextStyle("LabelDarkLeft"));
        // The tag filter field writes directly into the wave on every edit, with no Enter step as
        // the system name needs.
        editedWave.spawnTagNameFilter = GUILayout.TextField(editedWave.spawnTagNameFilter, GetScaledTextStyle("textarea"));
        GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));
        var waitForAllSpawnedUnitsToDieStyle = workingSkin.GetStyle("CircleSelector");
        var moveNegWaitForAllSpawnedUnitsToDie = -(int)ScaledSize(10);
        waitForAllSpawnedUnitsToDieStyle.overflow = new RectOffset(moveNegWaitForAllSpawnedUnitsToDie, moveNegWaitForAllSpawnedUnitsToDie, moveNegWaitForAllSpawnedUnitsToDie, moveNegWaitForAllSpawnedUnitsToDie);
        if (GUILayout.Toggle(editedWave.waitForAllSpawnedUnitsToDie, GUIContent.none, waitForAllSpawnedUnitsToDieStyle, GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(40))) != editedWave.waitForAllSpawnedUnitsToDie)
        {
            editedWave.waitForAllSpawnedUnitsToDie = !editedWave.waitForAllSpawnedUnitsToDie;
        }
        GUILayout.Label("Wait for spawned units to die", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label("Entities in wave:", GetScaledTextStyle("LabelDarkLeft"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Copy", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(150))))
        {
            // Copy stores a new list holding the current entries.
            copiedEntities = new List<WaveEntityRef>(editedWave.entities);
        }
        GUI.enabled = copiedEntities != null;
        if (GUILayout.Button("Paste", GetScaledTextStyle("button", ButtonHeight), GUILayout.Height(ScaledSize(50)), GUILayout.Width(ScaledSize(150))))
        {
            // Paste replaces the wave's entries rather than appending. It clears the entity
            // selection because the old index may not exist in the pasted list, and it adds each
            // copied entry through Utilities.LazyClone.
            editedWave.entities.Clear();
            selectedWaveEntityIndex = -1;
            foreach (var copiedRef in copiedEntities)
            {
                editedWave.entities.Add(Utilities.LazyClone(copiedRef));
            }
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();

        // entity list here
        GUILayout.BeginVertical(workingSkin.box, GUILayout.ExpandHeight(true));
        waveEntitiesScrollPosition = GUILayout.BeginScrollView(waveEntitiesScrollPosition, GUILayout.MinHeight(ScaledSize(390)));

        // Counts cards in the current row. Every third card closes the row and opens a new one, so
        // 7 entities lay out as rows of 3, 3 and 1.
        int entityRef = 0;
        GUILayout.BeginHorizontal();
        for (int i = 0; i < editedWave.entities.Count; i++)
        {
            var ent = editedWave.entities[i];
            entityRef++;
            var selected = selectedWaveEntityIndex == i;
            GUILayout.Label(new GUIContent(null, GetUnitImage(editedMap.GetCharacterDefinition(ent.entityID), 190, 350, 1.1f)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350)));
            var linkLastRect = GUILayoutUtility.GetLastRect();
            if (selected)
            {
                GUI.Label(linkLastRect, GUIContent.none, workingSkin.GetStyle("MapEditorSelection"));
            }
            // Each card is a drag source tagged with the wave-entities location, using the same
            // unit image as the card.
            HandleDrag(linkLastRect, ent, GetUnitImage(editedMap.GetCharacterDefinition(ent.entityID), 190, 350, 1.1f), DragLocation.WaveEntities);
            // Outlined text is drawn only on Repaint. The unit name sits at the top and the count
            // at the bottom right.
            if (Event.current.type == EventType.Repaint)
            {
                DrawTextWithOutline(linkLastRect, editedMap.GetCharacterDefinition(ent.entityID).name, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.UpperCenter, true, false), Color.black, 2);
                DrawTextWithOutline(linkLastRect, "x " + ent.count, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerRight, true, false), Color.black, 2);
            }
            // Selection happens on mouse-down inside the card, and only while no control holds the
            // mouse (hotControl 0).
            if (linkLastRect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown && GUIUtility.hotControl == 0)
            {
                selectedWaveEntityIndex = i;
            }
            if (entityRef == 3)
            {
                entityRef = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
        GUILayout.EndVertical();
        // After EndVertical, the last rect is the whole boxed entity list, which then serves as
        // the drop area.
        var rect = GUILayoutUtility.GetLastRect();
        HandleDrop(rect, DragLocation.WaveEntities, HandleDropEvent);

        if (GUILayout.Button(showBestiary ? "<< Hide bestiary" : "Show bestiary >>", GetScaledTextStyle("button", ButtonHeight)))
        {
            showBestiary = !showBestiary;
        }

        WaveEntityRef selectedEntity;
        // With no entity selected, emptyEntityRef is shown in disabled controls so the details box
        // keeps its layout.
        if (selectedWaveEntityIndex == -1)
        {
            GUI.enabled = false;
            selectedEntity = emptyEntityRef;
        }
        else
        {
            selectedEntity = editedWave.entities[selectedWaveEntityIndex];
        }

        GUILayout.Label("Entity details:", GetScaledTextStyle("LabelDarkLeft"));

        GUILayout.BeginVertical(workingSkin.box);

        // Count is limited to 1–9999, and the extra-per-player value to 0–9999 with one decimal
        // place.
        selectedEntity.count = DrawIntRangeSettingsEditor(selectedEntity.count, ref valueChanged, "Count:", 1, 9999, .1f, 1, 10, false, false, false, false, string.Empty, 300);
        selectedEntity.extraPerPlayer = DrawFloatRangeSettingsEditor(selectedEntity.extraPerPlayer, 1, ref valueChanged, "Extra per player:", 0, 9999, .1f, .1f, 1, false, false, 300);
        // AI behavior is chosen from the names that editedMap supplies.
        selectedEntity.AIBehaviorName = DrawEnumSettingEditor(selectedEntity.AIBehaviorName, ref valueChanged, "AI behavior:", editedMap.GetAIBehaviorNames(), 300);

        GUILayout.EndVertical();

        // Re-enables GUI before the window closes and the bestiary is drawn.
        GUI.enabled = true;

        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();

        EndEditorWindow();

        // The bestiary is drawn after EndEditorWindow, as a separate panel outside the editor
        // window. Its return value is not used here.
        if (showBestiary)
        {
            DrawBestiary();
        }
    }

    /// <summary>
    /// Draws every character definition as a draggable card in a scrollable side panel to the right
    /// of the editor window. It returns whether a drop on the panel reported a change.
    /// </summary>
    private bool DrawBestiary()
    {
        var valueChanged = false;

        // A background quad 820 wide is drawn first, behind an area 830 wide that starts 150 from
        // the top.
        DrawQuad(new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), ScaledSize(820), Screen.height), guiBackgroundColor);
        var aiMenuRect = new Rect(ScaledSize(EDITORWINDOWWIDTH), ScaledSize(150), ScaledSize(830), Screen.height - ScaledSize(150));
        // The flag is only ORed here, so hovering this panel sets it and nothing in this method
        // clears it.
        isMouseOverGUI |= aiMenuRect.Contains(Event.current.mousePosition);
        GUILayout.BeginArea(aiMenuRect, GUIContent.none, workingSkin.box);
        itemBrowseScrollPosition = GUILayout.BeginScrollView(itemBrowseScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
        int itemIndex = 0;
        GUILayout.BeginHorizontal();
        foreach (var def in editedMap.characterDefinitions)
        {
            itemIndex++;
            // Cards use the same 190×350 size as the wave entity cards.
            GUILayout.Label(new GUIContent(null, GetUnitImage(def, 190, 350, 1.1f)), GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(190)), GUILayout.Height(ScaledSize(350)));
            var linkLastRect = GUILayoutUtility.GetLastRect();
            HandleDrag(linkLastRect, def, GetUnitImage(def, 190, 350, 1.1f), DragLocation.Bestiary);
            if (Event.current.type == EventType.Repaint)
            {
                Rect drawRect = GUILayoutUtility.GetLastRect();
                DrawTextWithOutline(drawRect, def.name, GetScaledTextStyle("LabelDarkCenter", kMediumFont, TextAnchor.LowerCenter, true, false), Color.black, 2);
            }
            // Four cards per row, so 10 definitions lay out as rows of 4, 4 and 2.
            if (itemIndex == 4)
            {
                itemIndex = 0;
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        // Taken right after EndScrollView, the last rect is the scroll view's area, used as the
        // drop target.
        var itemBrowserRect = GUILayoutUtility.GetLastRect();
        valueChanged |= HandleDrop(itemBrowserRect, DragLocation.Bestiary, HandleDropEvent);
        GUILayout.EndArea();

        return valueChanged;
    }
}
