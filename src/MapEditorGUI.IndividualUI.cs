/*
 * Draws the map editor's screen for editing one character: name, race, gender, kill rewards, spent
 * stat points, perks, face, decorations, colors and inventory. Every edit is written straight into
 * editedcharData and the shared tempInventory. While drawing, the pass raises two local flags:
 * charDataChanged for data edits and charImageUpdatedNeeded for anything that changes how the unit
 * looks. Only after all widgets are drawn does the method act on them: it drops the cached unit
 * image, re-initializes the prefab actors for the character's guid and recalculates current
 * properties. DrawCharStatEditor and DrawItemStatEditor route single stats through the shared
 * int-range editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Uses Unity's immediate-mode GUILayout, so each Begin call below must be matched by its End
    /// in the same pass, on every event type, or the layout breaks. The Back button only switches
    /// content, so the rest of this pass still draws normally.
    /// </summary>
    private void DrawCharEdior()
    {
        BeginEditorWindow();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Back", GetScaledTextStyle("button", kSmallFont)))
        {
            // Back returns to the screen the editor was opened from. The campaign character editor
            // returns to game styles, the barracks character editor returns to the barracks
            // roster, and any other entry returns to the units list.
            if (currentContent == EditorContent.campaignCharacterEditor)
                SetEditorContent(EditorContent.gameStyles);
            else if (currentContent == EditorContent.campaignBarracksCharEditor)
                SetEditorContent(EditorContent.campaignBarracksRoster);
            else
                SetEditorContent(EditorContent.units);
        }

        GUILayout.Label("Unit details: ");
        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();

        // These flags are only acted on after EndEditorWindow, so all the rebuilding happens once
        // per pass rather than once per widget that changed.
        bool charDataChanged = false;
        bool charImageUpdatedNeeded = false;

        charEditorScrollPosition = GUILayout.BeginScrollView(charEditorScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);

        {
            GUILayout.BeginVertical(workingSkin.box);
            {
                GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(40)));

                GUILayout.Label("Name: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                // The name is written back on every pass, and editing it raises neither flag.
                editedcharData.name = GUILayout.TextField(editedcharData.name, GetScaledTextStyle("textarea", 30));
                
                GUILayout.EndHorizontal();

                bool raceChanged = false;
                // Race has its own flag because a race change also triggers the reset block
                // further down. It is then merged into the image flag.
                editedcharData.race = DrawEnumSettingEditor(editedcharData.race, ref raceChanged, "Race:",
                    Utilities.GetEnumValues<RaceID>(), 300);
                charImageUpdatedNeeded |= raceChanged;

                bool genderChanged = false;
                // Gender choices follow the current race's balance data. A race with hasGender
                // offers Male and Female, and any other race offers only Other.
                CharacterData.Gender[] genderOptions = AssetDB.GetInstance().balanceData.GetRaceData(editedcharData.race).hasGender
                    ? new CharacterData.Gender[2] { CharacterData.Gender.Male, CharacterData.Gender.Female }
                    : new CharacterData.Gender[1] { CharacterData.Gender.Other };
                editedcharData.gender = DrawEnumSettingEditor(editedcharData.gender, ref genderChanged, "Gender:",
                    genderOptions, 300);

                charImageUpdatedNeeded |= genderChanged;

                GUILayout.BeginHorizontal(workingSkin.GetStyle("GameSettingsHighligh"), GUILayout.Height(ScaledSize(40)));
                // The displayed value is the point cost of spent stats plus the cost of the
                // working inventory. For example, stats costing 40 and items costing 25 show 65.
                int totalPointValue = editedcharData.spentStatPoints.GetPointCostTotal() + tempInventory.GetTotalCost();
                GUILayout.Label("Char. point value:", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
                GUILayout.FlexibleSpace();
                GUILayout.Label(totalPointValue.ToString(), GetScaledTextStyle("LabelDarkLeft", kMediumFont, TextAnchor.MiddleCenter), GUILayout.Width(ScaledSize(270)));
                // In campaign missions, gainedExperience is overwritten on every pass with
                // pointCost_stats, so the two stay equal while this screen is open.
                if (editedMap.supportedGameStyle == GameStyleID.CampaignMission)
                    editedcharData.gainedExperience = editedcharData.pointCost_stats;
                GUILayout.EndHorizontal();

                // XP can go down to -1, whereas cash starts at 0. Only the XP row passes the extra
                // flag arguments and the "DEFAULT" text.
                editedcharData.killReward_XP = DrawIntRangeSettingsEditor(editedcharData.killReward_XP,
                                                                          ref charDataChanged, "Kill reward XP:", -1,
                                                                          9999999, 0.1f, 1, 100, false, false,
                                                                          false, true, "DEFAULT");
                editedcharData.killReward_Cash = DrawIntRangeSettingsEditor(editedcharData.killReward_Cash,
                                                                            ref charDataChanged, "Kill reward Cash:", 0,
                                                                            9999999, 0.1f, 1, 100);


                // A race change rebuilds the character in this order: defaults first, then the
                // shared tempInventory is reset and passed through LoadInventory, Init and
                // SetInventoryContents. This way the character and the editor's working inventory
                // start from the same state.
                if (raceChanged)
                {
                    editedcharData.SetNewCharDefaults();
                    tempInventory.Reset();
                    editedcharData.LoadInventory(tempInventory, false);
                    editedcharData.Init(null, tempInventory);
                    editedcharData.SetInventoryContents(tempInventory);
                    FaceCache faceCache = GetComponent<FaceCache>();
                    // The face list is reloaded for the new race and gender, and its first entry
                    // is taken. This keeps faceFileName pointing at a face from the list that the
                    // arrows below cycle through.
                    availableFaces = faceCache.GetAvailableFaces(editedcharData.race, editedcharData.gender);
                    editedcharData.faceFileName = availableFaces[0].name;
                }

                // A gender change only reloads faces; stats and inventory are left as they are.
                if (genderChanged)
                {
                    FaceCache faceCache = GetComponent<FaceCache>();
                    availableFaces = faceCache.GetAvailableFaces(editedcharData.race, editedcharData.gender);
                    editedcharData.faceFileName = availableFaces[0].name;
                }
            }

            GUILayout.EndVertical();

            GUILayout.Label("Spent Stat points: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

            GUILayout.BeginVertical(workingSkin.box);

            // Each row edits the spent points for one stat. The order of these calls is the order
            // the rows appear on screen.
            DrawCharStatEditor(StatID.meleeSpeed, ref charDataChanged);
            DrawCharStatEditor(StatID.meleeAccuracy, ref charDataChanged);
            DrawCharStatEditor(StatID.lightWeaponSpeed, ref charDataChanged);
            DrawCharStatEditor(StatID.lightWeaponAccuracy, ref charDataChanged);
            DrawCharStatEditor(StatID.heavyWeaponSpeed, ref charDataChanged);
            DrawCharStatEditor(StatID.heavyWeaponAccuracy, ref charDataChanged);
            DrawCharStatEditor(StatID.bonusDamage, ref charDataChanged);

            DrawCharStatEditor(StatID.maxHP, ref charDataChanged);
            DrawCharStatEditor(StatID.regenHPRate, ref charDataChanged);

            DrawCharStatEditor(StatID.dodgeChance, ref charDataChanged);

            DrawCharStatEditor(StatID.kineticResistance, ref charDataChanged);
            DrawCharStatEditor(StatID.fireResistance, ref charDataChanged);
            DrawCharStatEditor(StatID.explosionResistance, ref charDataChanged);
            DrawCharStatEditor(StatID.energyResistance, ref charDataChanged);

            DrawCharStatEditor(StatID.movementSpeed, ref charDataChanged);
            DrawCharStatEditor(StatID.carryWeight, ref charDataChanged);

            DrawCharStatEditor(StatID.stealth, ref charDataChanged);
            DrawCharStatEditor(StatID.detection, ref charDataChanged);

            DrawCharStatEditor(StatID.trapsSkill, ref charDataChanged);
            DrawCharStatEditor(StatID.medicineSkill, ref charDataChanged);
            DrawCharStatEditor(StatID.mechanicsSkill, ref charDataChanged);

            GUILayout.EndVertical();

            //Virtues & vices

            GUILayout.Label("Virtues & vices: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));

            // The perk list sits in a box fixed at a scaled height of 300, with its own scroll
            // position, so the long enum does not stretch the outer scroll view.
            GUILayout.BeginVertical(workingSkin.box, GUILayout.Height(ScaledSize(300)));

            charEditorPerkScrollPosition = GUILayout.BeginScrollView(charEditorPerkScrollPosition, false, false, GUIStyle.none, workingSkin.verticalScrollbar);
    
            foreach (PerkID perk in Utilities.GetEnumValues<PerkID>())
            {
                GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));

                // The toggle starts from whether the character currently has the perk. Only a
                // difference between the old and new value counts as a click.
                bool value = editedcharData.HasPerk(perk);

                GUIStyle toggleStyle = workingSkin.GetStyle("CircleSelector");
                // A negative overflow pulls the toggle graphic in by a scaled 10 pixels on each
                // side.
                int toggleOffset = -(int)ScaledSize(10);
                toggleStyle.overflow = new RectOffset(toggleOffset, toggleOffset, toggleOffset, toggleOffset);
                bool newValue = GUILayout.Toggle(value, GUIContent.none, toggleStyle, GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(40)));
                if (newValue != value)
                {
                    // Removal goes through RemoveVice for vices and RemovePerk for everything
                    // else.
                    if (value)
                    {
                        if (Perks.IsVice(perk))
                            editedcharData.RemoveVice(perk);
                        else
                            editedcharData.RemovePerk(perk);
                    }
                    else
                    {
                        if (Perks.IsVice(perk))
                            editedcharData.GainPerk(perk);
                        else
                            editedcharData.GainPerk(perk);
                    }
                    // Properties are recalculated right away here rather than through
                    // charDataChanged. Stat labels drawn earlier in this pass update on the next
                    // pass.
                    editedcharData.CalculateCurrentProperties();
                }

                string labelStyle = "LabelDarkLeft";
                // The highlight follows the value from before the click, so a toggled label
                // changes style on the next pass.
                if (value)
                    labelStyle = "LabelBrightLeft";

                GUILayout.Label(perk.ToString(), GetScaledTextStyle(labelStyle, kMediumFont), GUILayout.Height(ScaledSize(40)));
                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();

            GUILayout.EndVertical();

            GUILayout.Label("Appearance: ", GetScaledTextStyle("LabelDarkLeft", kMediumFont));
            GUILayout.BeginVertical(workingSkin.box);
            {
                GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(350)));
                {
                    // The portrait comes from GetUnitImage at 190 by 350. It is rebuilt after its
                    // unitImages entry for this guid is removed at the end of the method or in a
                    // color callback.
                    GUILayout.Label(new GUIContent(GetUnitImage(editedcharData, 190, 350)), GetScaledMargin("TileImage"),
                                    GUILayout.Width(ScaledSize(190)),
                                    GUILayout.Height(ScaledSize(350)));
                    GUILayout.BeginVertical(GUILayout.Width(ScaledSize(FaceCache.CHARFACEWIDTH)));
                    {
                        // Finds the index of the current face by file name. The index stays -1 if
                        // the name is not in availableFaces, and in that case the face cache's
                        // missingFace image is shown.
                        int curFace = -1;
                        for (int i = 0; i < availableFaces.Length; i++)
                        {
                            if (availableFaces[i].name == editedcharData.faceFileName)
                            {
                                curFace = i;
                                break;
                            }
                        }

                        GUILayout.Label(new GUIContent(curFace == -1
                                                           ? guiManager.GetFaceCache().missingFace
                                                           : availableFaces[curFace]),
                                        GetScaledMargin("TileImage"), GUILayout.Width(ScaledSize(FaceCache.CHARFACEWIDTH)),
                                        GUILayout.Height(ScaledSize(FaceCache.CHARFACEHEIGHT)));
                        GUILayout.BeginHorizontal();
                        {
                            // The arrows cycle through faces with wraparound. With 5 faces, "<"
                            // from index 0 goes to 4 and ">" from 4 goes to 0. From -1, "<" gives
                            // -2, which wraps to the last face, and ">" gives the first.
                            if (GUILayout.Button(" < ", GetScaledTextStyle("button", kSmallFont)))
                            {
                                curFace--;
                                if (curFace < 0) curFace = availableFaces.Length - 1;
                                {
                                    editedcharData.faceFileName = availableFaces[curFace].name;
                                }
                            }

                            GUILayout.FlexibleSpace();
                            if (GUILayout.Button(" > ", GetScaledTextStyle("button", kSmallFont)))
                            {
                                curFace++;
                                if (curFace >= availableFaces.Length) curFace = 0;
                                {
                                    editedcharData.faceFileName = availableFaces[curFace].name;
                                }
                            }
                        }
                        GUILayout.EndHorizontal();
                    }
                    GUILayout.EndVertical();
                    // The decoration list has a fixed scaled width of 300, and its vertical
                    // scrollbar is always shown.
                    decorationScrollPosition = GUILayout.BeginScrollView(decorationScrollPosition, false, true, GUIStyle.none,
                                                                         workingSkin.verticalScrollbar, GUILayout.Width(ScaledSize(300)));
                    GUILayout.BeginVertical();
                    {
                        foreach (DecorationID decoration in Utilities.GetEnumValues<DecorationID>())
                        {
                            GUILayout.BeginHorizontal(GUILayout.Height(ScaledSize(40)));
                            {
                                // Decorations are stored as enum names in the character's
                                // collection, and membership of that name decides the toggle
                                // state.
                                bool value = editedcharData.decorations.Contains(decoration.ToString());
                                bool enabled = true;
                                GUIStyle toggleStyle = workingSkin.GetStyle(enabled ? "CircleSelector" : "CircleSelectorDim");
                                if (value && !enabled)
                                {
                                    toggleStyle = workingSkin.GetStyle("CircleSelectorRed");
                                }
                                int toggleOffset = -(int)ScaledSize(10);
                                toggleStyle.overflow = new RectOffset(toggleOffset, toggleOffset, toggleOffset, toggleOffset);
                                bool newValue = GUILayout.Toggle(value, GUIContent.none, toggleStyle, GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(40)));
                                // A click flips membership of the name and marks the portrait for
                                // rebuilding.
                                if (newValue != value)
                                {
                                    if (editedcharData.decorations.Contains(decoration.ToString()))
                                    {
                                        editedcharData.decorations.Remove(decoration.ToString());
                                    }
                                    else
                                    {
                                        editedcharData.decorations.Add(decoration.ToString());
                                    }
                                    charImageUpdatedNeeded = true;
                                }

                                // The label style is picked from the value before the click, so a
                                // change shows on the next pass.
                                string labelStyle = "LabelDarkLeft";
                                if (value)
                                    labelStyle = "LabelBrightLeft";
                                if (!enabled)
                                    labelStyle = "LabelDimLeft";
                                if (value && !enabled)
                                    labelStyle = "LabelDimRedLeft";
                                GUILayout.Label(decoration.ToString(), GetScaledTextStyle(labelStyle, kMediumFont),
                                                GUILayout.Height(ScaledSize(40)), GUILayout.Width(ScaledSize(300)));
                            }
                            GUILayout.EndHorizontal();
                        }
                    }
                    GUILayout.EndVertical();
                    GUILayout.EndScrollView();
                }
                GUILayout.EndHorizontal();
                GUILayout.Space(ScaledSize(20));
                GUILayout.BeginHorizontal();
                {
                    GUILayout.BeginVertical();
                    {
                        GUILayout.Label("Skin color", GetScaledTextStyle("LabelDarkLeft", kSmallFont));
                        // Each swatch is an invisible button. Clicking it opens the color dialog
                        // with the current color. The callback stores the result and does the
                        // cache removal and actor re-init itself, because charImageUpdatedNeeded
                        // is a local of this pass.
                        if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
                        {
                            OpenCustomColorDialog(editedcharData.skinColor.ToColor(), GetCustomColorPickerPos,
                                                  (res) =>
                                                  {
                                                      editedcharData.skinColor.FillColor(res);
                                                      unitImages.Remove(editedcharData.guid);
                                                      ReInitAllPrefabActors(editedcharData.guid);
                                                  });
                        }
                        // The swatch is filled only on repaint events, over the button's rect
                        // taken from GetLastRect, because layout events do not give a real rect.
                        if (Event.current.type == EventType.Repaint)
                        {
                            DrawQuad(GUILayoutUtility.GetLastRect(), editedcharData.skinColor.ToColor());
                        }
                    }
                    GUILayout.EndVertical();

                    GUILayout.Space(ScaledSize(30));
                    GUILayout.BeginVertical();
                    {
                        GUILayout.Label("Hair color", GetScaledTextStyle("LabelDarkLeft", kSmallFont));
                        if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
                        {
                            OpenCustomColorDialog(editedcharData.hairColor.ToColor(), GetCustomColorPickerPos,
                                                  (res) =>
                                                  {
                                                      editedcharData.hairColor.FillColor(res);
                                                      unitImages.Remove(editedcharData.guid);
                                                      ReInitAllPrefabActors(editedcharData.guid);
                                                  });
                        }
                        if (Event.current.type == EventType.Repaint)
                        {
                            DrawQuad(GUILayoutUtility.GetLastRect(), editedcharData.hairColor.ToColor());
                        }
                    }
                    GUILayout.EndVertical();

                    GUILayout.Space(ScaledSize(30));
                    GUILayout.BeginVertical();
                    {
                        GUILayout.Label("Player col.", GetScaledTextStyle("LabelDarkLeft", kSmallFont));
                        if (GUILayout.Button(string.Empty, GUIStyle.none, GUILayout.Width(ScaledSize(100)), GUILayout.Height(ScaledSize(30))))
                        {
                            OpenCustomColorDialog(editedcharData.playerColor.ToColor(), GetCustomColorPickerPos,
                                                  (res) =>
                                                  {
                                                      editedcharData.playerColor.FillColor(res);
                                                      unitImages.Remove(editedcharData.guid);
                                                      ReInitAllPrefabActors(editedcharData.guid);
                                                  });
                        }
                        if (Event.current.type == EventType.Repaint)
                        {
                            DrawQuad(GUILayoutUtility.GetLastRect(), editedcharData.playerColor.ToColor());
                        }
                    }
                    GUILayout.EndVertical();
                    GUILayout.Space(ScaledSize(30));
                    // Randomize rewrites the skin, hair and player colors and the decorations
                    // through ref arguments. Gender is passed by value and is not changed here.
                    // The id local is passed by ref, but nothing reads it afterward.
                    if (GUILayout.Button("Randomize", GetScaledTextStyle("button", kSmallFont)))
                    {
                        string id=string.Empty;
                        CharacterEditorUI.RandomizeCharacter(ref id, editedcharData.gender,
                                                             ref editedcharData.skinColor,
                                                             ref editedcharData.hairColor,
                                                             ref editedcharData.playerColor,
                                                             ref editedcharData.decorations);
                        // Only the image flag is set, and the final block turns that into a data
                        // change as well.
                        charImageUpdatedNeeded = true;
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
        }
        // The inventory is drawn inside the outer scroll view, after the appearance box. A true
        // result means its contents changed, so they are copied back into the character.
        if (DrawInventory(tempInventory))
        {
            editedcharData.SetInventoryContents(tempInventory);
            charImageUpdatedNeeded = true;
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();

        EndEditorWindow();

        // The popup armory is drawn after EndEditorWindow, outside the editor window and its
        // scroll view, and only while showPopupArmory is set. It edits the same tempInventory.
        if (showPopupArmory && DrawPopupArmory(tempInventory))
        {
            editedcharData.SetInventoryContents(tempInventory);
            charImageUpdatedNeeded = true;
        }

        // Any visual change also counts as a data change. Removing the cached image makes
        // GetUnitImage build a new one on the next pass, and every prefab actor using this guid is
        // re-initialized.
        if (charImageUpdatedNeeded)
        {
            charDataChanged = true;
            unitImages.Remove(editedcharData.guid);
            ReInitAllPrefabActors(editedcharData.guid);
        }

        // Current properties are recalculated once here, after all edits of the pass have been
        // applied.
        if (charDataChanged)
        {
            editedcharData.CalculateCurrentProperties();
        }
    }

    /// <summary>
    /// Reads the spent points for one stat, cast to int so any fraction is dropped. The value is
    /// edited in the range 0 to 100 and written back. The row label shows the stat name followed by
    /// the character's current value in parentheses, formatted with that stat's own pattern, so the
    /// effect of the spent points is visible.
    /// </summary>
    private void DrawCharStatEditor(StatID statID, ref bool charDataChanged)
    {
        editedcharData.spentStatPoints.SetStatValue(statID,
            DrawIntRangeSettingsEditor(
                (int)editedcharData.spentStatPoints.GetStatValue(statID),
                ref charDataChanged, statID + " (" +
                editedcharData.GetCurrentProperties().GetStatValue(statID).ToString(Stats.GetFormatPattern(statID)) +
                ")", 0, 100));

    }

    /// <summary>
    /// Does the same for the edited item's equipped effect, with a range of 0 to 999. The label is
    /// just the stat name, with no current value. The flag raised is whichever bool the caller
    /// passes in.
    /// </summary>
    private void DrawItemStatEditor(StatID statID, ref bool charDataChanged)
    {
        editedItemData.equippedEffect.SetStatValue(statID,
            DrawIntRangeSettingsEditor(
                (int)editedItemData.equippedEffect.GetStatValue(statID),
                ref charDataChanged, statID.ToString(), 0, 999));

    }
}
