/*
 * Fills the map editor's help store with 31 help sections, each given as two entries: a short
 * heading under a key ending in Title and a body under the matching key ending in Text.
 * InitHelpTexts first empties helpTexts and then adds the 62 entries in a fixed sequence, so the
 * content after a call comes entirely from the literals below. Bodies are English text built by
 * joining string literals with +, using \n for line breaks, \" for embedded quotes and <b> tags
 * for bold labels. Several bodies point readers to other sections by their display headings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using TMPro;

public partial class MapEditorGUI : AbstractGUIScreen
{
    /// <summary>
    /// Rebuilds the help store from constant text alone. It takes no arguments, reads no state and
    /// returns nothing, so its only effect is the entries it leaves in helpTexts. Calling it again
    /// gives the same content because the Clear runs first. Each section adds its Title entry and
    /// then, straight after, its Text entry. Both keys share the same section segment, so either
    /// key can be formed from the other by swapping only the last segment.
    /// </summary>
    private void InitHelpTexts()
    {
        // Emptying the store first is what makes this method repeatable. Without it, a second call
        // would add all 62 keys again on top of the entries left by the first call. Anything put
        // into helpTexts before this call is also thrown away here, so extra entries from other
        // code must be added after InitHelpTexts runs, not before.
        helpTexts.Clear();

        // Every pair below uses the same key scheme: UI.MapEditor.Help, then a section segment,
        // then Title or Text. Sections are added in alphabetical order of that segment, from AI
        // through Zones, and a new section fits into that sequence. For AI the segment and the
        // heading are the same string. Several later sections use a heading that differs from
        // their segment, and lookups by key go by the segment only.
        helpTexts.Add("UI.MapEditor.Help.AI.Title",
            "AI");
        // Body for the AI section. Line breaks exist only where a literal contains \n. The +
        // operator adds nothing between literals, so any space between sentences must be inside a
        // literal. The text describes first-match priority: tasks are checked from the top, and
        // the first one that can be performed is used. For example, with tasks A, B and C in that
        // order, where A cannot run but B and C both can, B is performed and C is not looked at.
        // The closing six lines describe the per-instance Engage modifier for each stance and unit
        // kind.
        helpTexts.Add("UI.MapEditor.Help.AI.Text",
            "You can define one or more AI behaviors in this editor window.\n" +
            "At the top of the eidtor window is the list of AI behaviors." +
            "Click the + button to create a new one." +
            "Click the - button to delete the selected AI behavior." +
            "Click on the name in the list to select an AI behavior.\n" +
            "An AI behavior is a prioritized list of tasks." +
            "The AI will periodically go over this list one by one and try to perform the task. " +
            "If the task can be performed, the AI unit will do so and stop looking at the task-list." +
            "If the task cannot be performed, the AI looks at the next task." +
            "If there are no more tasks, the AI does nothing, and will look at the task list again later.\n" +
            "The higher on the list a task is, the more important it is." +
            "When multiple tasks can be performed, the one higher on the list will be used.\n" +
            "By listing different tasks and arranging them in different orders, different AI behavior can be created.\n" +
            "Carefully consider which tasks and in what order to use to achieve the behavior you want.\n" +
            "Click on the 'Add new task' button and chose one from the dropdown menu to add a new task.\n" +
            "Click on the up or down buttons to move a task up / down the list.\n" +
            "Click the X button to remove a task from the list.\n" +
            "Placed unit instances have an AI Engage modifier field that can slighly modify the EngageEnemy behavior:\n" +
            "aggressive gunners move in when out of range or cant see\n" +
            "aggressive melee always moves in \n" +
            "defensive gunners shoot when seen & in range, dont move unless attacked\n" +
            "defensive melee sits and waits, dont move unless attacked\n" +
            "passive melee units only move when attacked\n" +
            "passive gunners only shoot when in range, and dont move"
            );

        // This heading is what the Tiles body refers to when it says to see the 'Blueprint'
        // section. Renaming it means changing that reference too.
        helpTexts.Add("UI.MapEditor.Help.Blueprint.Title",
            "Blueprint");
        // Blueprint body. The text says there are 10 brushes and then lists exactly ten
        // bold-labelled lines: rect wall, line wall, line door, line window, rect floor, auto
        // floor, rect roof, auto roof, eraser and wrecking ball. Adding or removing a brush line
        // means changing the stated count as well. The <b>…</b> pairs are stored as part of the
        // string. The lone "\n" literals make the blank lines that separate the introduction, the
        // brush list and the closing tips on Y levels, the overlay colours and the search bar.
        helpTexts.Add("UI.MapEditor.Help.Blueprint.Text",
            "Blueprint is a brush based tool that helps you create building layouts much faster than manually placing individual tiles.\n" +
            "However the tile system does not support certain shapes, that can be achieved by placing tiles manually (for example doorway to another room from a narrow hallway).\n" +
            "Use it to quickly place the general layout of your buildings. Manual touch-ups may be required before the detailing pass.\n" +
            "Blueprint is based on sessions, it only affects tiles that were selected when starting blueprint mode, or were created during the use of it.\n" +
            "This is necessary bacause considerable computing power is required to process large amounts of tiles. If your blueprint brushes become sluggish, consider ending the current session, selecting the part you want to work next and starting a new one.\n" +
            "Blueprint works on the grid, snap to grid is enforced while in blueprint mode. You can select and rotate the entire building after ending the blueprint session, if you wish.\n" +
            "There are 10 brushes for bluerint. Each will place a specific type of tile in a specific shape. To use a brush, click on the brush button, and select a tileset from the list.\n" +
            "Press and hold left mouse button in the viewport to use the brush. The temporary resuls will be shown as you move the cursor, until the mouse button is released, at which point the brush stroke will be finalized.\n" +
            "To cancel the current brush stroke, press escape.\n" +
            "\n" +
            "<b>Rect wall</b> - paints an un-filled rectangle of walls.\n" +
            "<b>Line wall</b> - paints a straight line of walls.\n" +
            "<b>Line door</b> - paints a straight line of doorways.\n" +
            "<b>Line window</b> - paints a straight line of windows.\n" +
            "<b>Rect floor</b> - paints a filled rectangle of floors.\n" +
            "<b>Auto floor</b> - fills your entire building with floors. Only works with enclosed walls.\n" +
            "<b>Rect roof</b> - paints a filled rectangle of roofs.\n" +
            "<b>Auto roof</b> - fills the top of your entire building with roof. Only works with enclosed walls.\n" +
            "<b>Eraser</b> - removes all tiles within the rectangle.\n" +
            "<b>Wrecking ball</b> - create broken edged holes. removes all tiles within the rectangle, and swaps neighbour tiles to their broken variation. \n" +
            "\n" +
            "Rectangle and line brushes also work across multiple Y levels, use the scrollwheel while holding the left mouse button.\n" +
            "\n" +
            "Click the show overlay toggle to show helper lines. Blue lines show wall positions, white lines show floor positions. Yellow lines highlight the currently selected tileset.\n" +
            "The search bar above the tileset list can be used to find specific tilesets faster."
            );

        helpTexts.Add("UI.MapEditor.Help.Campaign.Title",
            "Campaign");
        // Campaign body. Topic groups are separated by \n\n pairs or lone "\n" literals. Its two
        // image sizes agree with the ratio it states: 768 / 16 = 48 and 48 * 9 = 432, so the
        // 768x432 minimum is exactly 16:9. It mentions the 'Settings' editor window, objective IDs
        // and inclusion and exclusion states, which are also used in the Goals and Dialogue
        // bodies, so a change of wording in one of these may need the same change in the others.
        // The quotes around quests are escaped with \" so they stay inside the literal.
        helpTexts.Add("UI.MapEditor.Help.Campaign.Text",
            "Campaign are a collection of maps and assets, typically used to tell a larger story played out across several locations.\n\n" +
            "To create a campaign, start a new map and select gamestyle 'Campaign mission'.\n" +
            "This will enable the campaign setup section, where you can create a new campaign or add this map to an existing campaign.\n\n" +
            "Campaigns are stored in their own folder, with the same name as the campaign itself. When you rename the campaign, the folder is moved as well." +
            "\n\nCampaigns require additional assets, that need to be placed in the campaign folder. You can find the folder by clicking the 'Open campaign folder' button in the 'campaign assets' section.\n" +
            "Preview.jpg should be a 16:9 aspect ratio image with a resolution of at least 768x432.\n" +
            "Worldmap.jpg can be any aspect ration and resolution, but should be at least 1100x700 to fill the map view.\n" +
            "\n" +
            "The protagonist character is pre-defined for campaigns, click the 'Edit player character' button the edit it, using the regular character editing tools.\n" +
            "Generally, the player character should have little to no points in stats to maximize player progression potential during the campaign.\n" +
            "\n" +
            "To change location, the player has to enter an active exit-zone. \n" +
            "In combat missions the exit-zone should be activated via a script when the main objective is completed.\n" +
            "In hub-areas the exit-zone can be always active.\n" +
            "When the player leaves the location via the exit zone, the worldmap opens.\n" +
            "To edit the locations in the campaign, click on the 'Edit campaign locations' button. In the locations editor you can define the locations available on the world map. The first defined location will be the starting point for the campaign.\n" +
            "<b>World map location name:</b> The name of the location, as it appears on the world map above the locations circle\n" +
            "<b>Mission file name:</b> The name of the map that will be loaded when this location is entered\n" +
            "<b>Worldmap position:</b> The position of the location circle on the worldmap in pixels. Click the edit button and click somewhere on the worldmap to set it.\n" +
            "<b>Size:</b> changes the size of the location marker circle.\n" +
            "<b>Can be re-visited:</b> Normally locations can be only visited once, unless this flag is set. Use for hub-locations.\n" +
            "<b>Inclusion objective ID/state:</b> Set the objective ID and state if you only want this location to be visible when the global objective matches this state. For example, only show mission 2 on the map after Mission1 one was completed and the player debriefed at the commander. If left empty, the location will be visible by default.\n" +
            "<b>Exclusion objective ID/state:</b> Set the objective ID and state if you want to hide this location when the global objective matches this state. For example the player can only complete one of two missions, and completing one hides the other. In addition you can set up an alternative version of the location by placing another one in the same location, but with a different map file, and set to be included if mission A was completed.\n" +
            "\n" +
            "Global objectives are similar to regular map objectives, but have less features. \n" +
            "They appear in the PDA in the 'Tasks' tab. These can be used to give the player \"quests\" that span several locations. \n" +
            "They can also be used to control campaign logic, these are typically 'hidden objectives', and are not shown to the player.\n" +
            "Click 'Edit global objectives' in the 'Settings' editor window to define them.\n" +
            "When playing a campaign, the states of all objectives are saved, and can be used in scripts in other maps. \n" +
            "However, the popup window for objective IDs only knows of the map objectives on the opened map and the global objectives.\n" +
            "To prevent bugs from typos, it is advised to use a hidden global objective to track states between different missions.\n" +
            "For example you can use a hidden global objective with scripts to check if the player has completed an optional task on mission 1, and check it's state in the base or another mission to give consequences to the players actions."
            );

        helpTexts.Add("UI.MapEditor.Help.Cars.Title",
            "Cars");
        // Cars body, made of two literals joined by +. The \n ends the first literal. The second
        // literal has no trailing newline, so the stored text ends on its last sentence.
        helpTexts.Add("UI.MapEditor.Help.Cars.Text",
            "Driveable vehicles can be placed on the map by clicking on the image in the editor window.\n" +
            "Once placed, you can select the vehicle to change its properties, such as health, speed, seats, weapons, armor, inventory ...etc."
            );

        helpTexts.Add("UI.MapEditor.Help.Crates.Title",
            "Crates");
        // Crates body. Its last sentence sends readers to the door properties instead of listing
        // them. The properties themselves are listed in the body stored under
        // UI.MapEditor.Help.Doors.Text, so if container settings change, that is the text to
        // update as well. It states that containers are placed empty by default and that contents
        // are set after selecting a placed container.
        helpTexts.Add("UI.MapEditor.Help.Crates.Text",
            "Various containers can be placed on the map by clicking on the images in the editor window.\n" +
            "Once placed, containers can be selected to change their contents. All containers are placed empty by default.\n" +
            "Containers also have door-like proeprties that can be edited the same way as doors."
            );

        // The heading 'Detail brush' differs from the key segment Detail. Lookups by key use the
        // segment, so the heading can be reworded without changing any key.
        helpTexts.Add("UI.MapEditor.Help.Detail.Title",
            "Detail brush");
        // Detail brush body. It states that painting speed is strength multiplied by brush size.
        // At equal strength, doubling the size doubles the rate at which objects are created or
        // removed, which is why large and small areas paint consistently. LMB paints and RMB
        // removes. Shift+click selects several detail sets. The Alt gesture for size and strength
        // is described as the same one the Terrain body and the terrain block of the HotKeys body
        // give, so those texts should stay in step.
        helpTexts.Add("UI.MapEditor.Help.Detail.Text",
            "The detail brush allows you to quickly position small detail objects such as foliage and debris.\n\n" +
            "Select one or more (shift + click) detail sets from the object list, and paint them in the viewport by holding LMB.\n" +
            "Use RMB to remove detail objects in the brush area.\n\n" +
            "The detail brush has two settings:\n" +
            "-Size: how big the brushes area of effect is\n" +
            "-Strength: how fast detail objects are created/removed. The speed is also multiplied by the size settings, so you can consistently paint large and small areas without changing strength.\n\n" +
            "Similarly to the terrain brush, you can hold 'Alt' and move the mouse horizontally/vertically to adjust the brush size/strength."
            );

        helpTexts.Add("UI.MapEditor.Help.Dialogue.Title",
            "Dialogue");
        // Dialogue body. It describes how topic availability is built up during a conversation. A
        // topic is available at the start if it is marked 'Active at start' or if its inclusion
        // objective state matches. Discussing a topic can add or remove other topics by ID, and an
        // exclusion state can disable a topic. For example, if topic A lists topic B under 'Adds
        // topic', B becomes selectable only after A has been discussed. The optional greeting
        // topic plays automatically when the discussion starts.
        helpTexts.Add("UI.MapEditor.Help.Dialogue.Text",
            "In a campaign and solo-missions the player can talk to NPCs if they have an active dialogue.\n" +
            "In the settings tab, click on 'Edit mission dialogues' to create new dialogues.\n" +
            "Dialogues are split into two parts. Dialogues define which entities can be talked to via a TagName, and can have one or more Topics.\n" +
            "Dialogues can have an optional 'greeting' topic, which is automatically played out when the discussion starts.\n" +
            "Topics appear in the dialogue interface as buttons, and when the player clicks on them, the discussion is played out in the text area.\n" +
            "At the start of the discussion, only topics that are marked 'Active at start' are available to the player.\n" +
            "In addition, topics that have an Inclusion objective state matching the current global/map objective states will also appear.\n" +
            "When a topic is discussed, new topics can be enabled by adding their IDs to the 'Adds topic' section.\n" +
            "Similarly, available topics can be removed by adding their ID to the 'removes topic' section, to create exclusive dialogue paths.\n" +
            "Topics can have several takes, which define who says what. These are the texts that are played out when the topic is clicked on by the player.\n" +
            "Exclusion objective ID/state can be used to disable topics based on objective states. This is useful when you want to give NPCs different dialogue based on player action.\n" +
            "Topics can have script responses, which are executed when the topic is discussed. The same functionality can be made with just script events, but the responses were included in the topics for convenience."
            );

        helpTexts.Add("UI.MapEditor.Help.Doors.Title",
            "Doors");
        // Doors body. A colon line introduces three bold-labelled properties. State takes one of
        // three values: open, closed or locked. Invert direction has no effect on sliding doors,
        // and custom properties must be enabled before lockpick skill, health and armor can be
        // edited. The Crates body relies on this list for container door settings.
        helpTexts.Add("UI.MapEditor.Help.Doors.Text",
            "Interactive door can be placed by clicking on a door image in the editor window.\n" +
            "Once placed, you can select the created door to change its properties:\n" +
            "<b>State</b> - open, closed, locked.\n" +
            "<b>Invert direction</b> - you can switch the direction in which the door will open. Does nothing for sliding doors.\n" +
            "<b>Custom properties</b> - once enabled, you can alter the attributes of the door, such as required lockpick skill, health, and armor values."
            );

        helpTexts.Add("UI.MapEditor.Help.Goals.Title",
            "Goals");
        // Goals body. The rules it states: objective IDs must be unique because scripts refer to
        // objectives by them, every objective returns to its default state at the start of each
        // round, and a team of none makes an objective visible to all teams. Built-in descriptions
        // come from the translation file, so the description field may stay empty for them. Only
        // the first valid target is used, and invalid tagnames are coloured red. The \n\n pairs
        // put each rule in its own paragraph.
        helpTexts.Add("UI.MapEditor.Help.Goals.Text",
            "Here you can define the objectives of the map, which will be visible in-game on the score list and by visual cues on screen/minimap.\n\n" +
            "Click on the 'set default' button to set the default objective setup for the current gamemode, or the + button to add a new custom objective.\n" +
            "Press the up/down arrow buttons to re-arrange the objectives.\n\n" +
            "The objective ID must be a unique text that the objective can be referenced by in scripts.\n\n" +
            "The objective description is the text that will be shown to players in-game.\n" +
            "The built-in objectives have their descriptions read from the translation file, and will be automatically displayed in the players chosen local language, you can leave the description field empty.\n" +
            "Custom objective descriptions are displayed for everyone as typed in the textfield. Please use english language!\n\n" +
            "The default objective state can be set also. The objective will start in this state when the round starts. \n" +
            "You can change the state of the objective from script during the game. Built-in objectives will be updated automatically. \n" +
            "All objectives reset to their default state at the beginning of each round.\n\n" +
            "Each objective belongs to a specific team. When set to none, all teams will see the objective, otherwise only the specified team will see that objective.\n\n" +
            "An objective can have a linked target area/entity/position, where the objective marker will be shown at when enabled.\n" +
            "Only the first valid target is used. You can specify a target via it's entity tagname, invalid tagnames will be colored red.\n" +
            "To quickly create a new position marker you can click on the 'new' button next to the position field, or you can use the tagname of an existing marker.\n\n" +
            "You can move the camera to the objective at the beginning of the game by enabling the 'move camera here at start' flag. You can customize the duration of the camera transition.\n\n" +
            "Check the 'always show' flag to display the objective text at the top-center of the screen for as long as it is active. Use with moderation!\n\n" +
            "Check the 'show objective marker' flag to display an objective marker at the target. This marker will be displayed in the game world, the minimap, and the topright corner of the screen. You can set a short text to be shown under the objective marker and in the top-right corner. Please be brief and use english language!"
            );

        helpTexts.Add("UI.MapEditor.Help.HotKeys.Title",
            "HotKeys");
        // Hotkey reference in four blocks separated by blank lines: generic keys, keys during
        // placement, keys on the selection details screen and keys on the terrain screen. These
        // letters are only text, and nothing in this method binds a key, so a binding changed
        // elsewhere is not reflected here until this string is edited. The terrain digits map to
        // strength in tens: 1 gives 10%, 3 gives 30% and 0 gives 100%. Some keys also appear in
        // other bodies, such as S in Placing objects and G in Transform controls, and those copies
        // need the same edit.
        helpTexts.Add("UI.MapEditor.Help.HotKeys.Text",
            "Generic hotkeys:\n" +
            "Ctrl+S - Save map\n" +
            "Ctrl+Z - Undo\n" +
            "Ctrl+Y - Redo\n" +
            "Ctrl+C - Copy selection\n" +
            "Ctrl+V - Paste at cursor\n" +
            "Ctrl+D - Duplicate selection in place\n" +
            "G - Toggle grid-snap\n" +
            "C - Toggle Pivot mode (Center/Original)\n" +
            "L - Toggle global/local space\n" +
            "S - Toggle continuous placement mode\n" +
            "Y - jumps the camera Y level to the Y level under the cursor\n" +
            "N - Open terrain window\n" +
            "T - Open tiles window\n" +
            "O - Open objects window\n" +
            "D - Open detail brush window\n" +
            "U - Open units window\n" +
            "\n" +
            "Hotkey while placing objects:\n" +
            "Tab - cycle object variations during object placement\n" +
            "Shift - hold and move mouse up/down during object placement to adjust the height of the object.\n" +
            "Escape - cancel object placement\n" +
            "\n" +
            "Hotkeys on the selection details screen:\n" +
            "R - randomize Y rotation of selected objects\n" +
            "Alt+R - Reset rotation of selected objects\n" +
            "A - align selected objects. Move selected objects around as if you were placing them.\n" +
            "\n" +
            "Hotkeys on the terrain screen:\n" +
            "1-9,0 - set brush strength to 10-100%\n" +
            "I - texture sampler tool\n" +
            "Shift - height/texture smooth tool\n" +
            "Alt - hold to adjust brush size/strength by moving the mouse\n" +
            "R - reset brush rotation to 0"
            );

        // Introduction is the eleventh section added, and Overview is the seventeenth. Both are
        // placed by the alphabetical order of their key segments, not by the order in which the
        // texts expect to be read.
        helpTexts.Add("UI.MapEditor.Help.Introduction.Title",
            "Introduction");
        // Introduction body. It names the 'Selection controls' and 'Transform controls' sections
        // by their display headings. Those are exactly the headings stored for the Selection and
        // Transform segments further down, so renaming either heading breaks this pointer. The
        // word Play is wrapped in \" escapes, which puts the quote marks into the text instead of
        // ending the literal. The lone "\n" literals separate the descriptions of the toolbar, the
        // top-right controls, the left editor window and the viewport.
        helpTexts.Add("UI.MapEditor.Help.Introduction.Text",
            "Welcome to the Dustwind map editor!\n" +
            "Here you can find information about how to use this map editor to create your own maps for Dustwind.\n" +
            "\n" +
            "On the top of the screen is the toolbar. You can access the various editor windows by clicking on their button, as well as save/load maps or exit the editor.\n" +
            "You can use the \"Play\" button to playtest your map without having to upload to steam workshop.\n" +
            "\n" +
            "At the top right corner are the selection and transform controls. See the Selection controls and Transform controls sections for more details.\n" +
            "\n" +
            "On the left side of the screen is the current editor window. Most of the tools will appear here.\n" +
            "Each tool will be explained in detail in the upcoming sections.\n" +
            "\n" +
            "Right of the editor window is the viewport. You can see the contents of the map here."
            );

        helpTexts.Add("UI.MapEditor.Help.Items.Title",
            "Items");
        // Items body of four short paragraphs. Each of the first three literals ends with \n\n,
        // and the last one has no newline, so the stored text has no trailing blank line. It
        // covers four cases: any placed item, which can have its amount changed or its physics
        // disabled; mines, which can be armed; and weapons, which can be preloaded with ammo that
        // the picking player also receives.
        helpTexts.Add("UI.MapEditor.Help.Items.Text",
            "You can place items on the map that can be picked up by players in-game by clicking on the items image.\n\n" +
            "Once placed, you can select the item to change the amount, or disable physics.\n\n" +
            "Placed mines can be activated so they explode when stepped on.\n\n" +
            "Placed weapons can have ammo loaded into them, that the player will also receiver when picking up the weapon."
            );

        helpTexts.Add("UI.MapEditor.Help.Lights.Title",
            "Lights");
        // Lights body. The empty lines inside this argument are only source layout between
        // literals and add nothing to the string. Paragraph gaps come from the \n\n at the ends of
        // literals. The randomness rule works out like this: at 4 flickers per second, a
        // randomness of 0 gives an even 1/4 = 0.25 s between flickers, and 100 allows any gap from
        // 0 to 2/4 = 0.5 s. The final "" literal adds no characters.
        helpTexts.Add("UI.MapEditor.Help.Lights.Text",
            "There is a variety of lightsources that can be used as-is.\n\n" +
            "Any light source can be customized by changing it's properties.\n\n" +

            "A light can be permanently turned on or off with the \"Is On\" toggle.\n" +
            "\"Night lights\" will turn themselves on or off automatically based on the time of day. They are off during the day and on during the night.\n\n" +

            "You can turn casting shadows on or off for each light. For performance reasons we urge you to turn it off for all lights that don't really need it. Casting shadows is very expensive and decreases framerate a LOT. It is okay to have 1-3 shadow casters per screen.\n\n" +

            "You can set the lights base color and intensity and range, to define the basic characteristics of the light source.\n\n" +

            "The \"Flicker\" toggle will make the light flicker according to it's settings:\n" +
            "-<b>Flickers per sec:</b> How many times per second the light will flicker.\n" +
            "-<b>Flicker to color:</b> The color the light will interpolate into during each flicker. Once reached the color interpolates back to base color.\n" +
            "-<b>Flicker to intensity:</b> Same as color but for intensity.\n" +
            "-<b>Flicker randomness:</b> The percentage of how much the time between two flickers is randomized based on \"flickers per sec\". 0 is completely even 1/\"flickers per sec\" timing. 100 means the time between flickers can be anything from 0 to 2/\"flickers per sec.\n" +
                             " -< b > Transition speed:</ b > How fast the interpolation of values happens.\n" +
                             " -< b > Move radius:</ b > How many meters the center of the light source can move from it's original position.\n" +
            "\n" +
            "The \"Blink\" toggle will turn the light on and off systematically for the given durations. \"Change speed\" sets how fast the light will fade between on and off states.\n" +
            "Blinking is monotone by design, if you want a light to randomly turn on and off, use \"Flicker\" with a base intensity of 0.\n" +
            ""
            );

        // The heading 'Map Setup' is stored under the MapDetails segment, so the key and the
        // visible heading differ. The Steamworks body also calls this the map setup window.
        helpTexts.Add("UI.MapEditor.Help.MapDetails.Title",
            "Map Setup");
        // Map Setup body. It sets out the meaning of the error-list colours: red messages block
        // publishing and yellow ones are warnings. The Steamworks body relies on this when it says
        // an upload fails on critical errors. Here the last literal and the closing parenthesis of
        // Add share one line, while other calls put the parenthesis on its own line. Both forms
        // pass the same single string.
        helpTexts.Add("UI.MapEditor.Help.MapDetails.Text",
            "This is the default window when opening the map editor.\n" +
            "You can edit the name of your map, change its description, size, and image.\n" +
            "You can also preview the time of day.\n" +
            "\n" +
            "Map tips are displayed in the map selection screen and also in the room chat when a new map is selected. Each line of the map tips counts as a new tip (to start a new line press enter).\n" +
            "\n" +
            "In the middle is the steamworks status and controls. See the steamworks sectoin for more details!\n" +
            "\n" +
            "At the bottom the error/warning list shows a list of detected problems with the map.\n" +
            "Red messages are critical problems that must be resolved before publishing the map.\n" +
            "Yellow messages are not critical, but can cause bugs if the source is not intentional.\n" +
            "You can click on some of the messages, when hinted, and the source object will be shown in the viewport and selected. \n" +
            "Press the refresh button to update the error/warning list.");

        // 'Navigating the maps' is the heading for the Navigation segment. A heading is only a
        // stored value and can be any phrase, while the key has to stay stable.
        helpTexts.Add("UI.MapEditor.Help.Navigation.Title",
            "Navigating the maps");
        // Navigation body of five sentences. Every sentence except the last ends with \n. It
        // assigns camera motions to inputs: screen edge or arrow keys move along the terrain, the
        // scroll wheel or top-right buttons change height, and holding mouse button 3 while moving
        // the mouse rotates the camera sideways or zooms it forwards and backwards. The button
        // numbering is part of the text only.
        helpTexts.Add("UI.MapEditor.Help.Navigation.Text",
            "You can move the camera in the viewport by either moving the cursor to the edge of the screen or the arrow keys.\n" +
            "This will move your camera along the terrain surface. To move your camera up/down towards the sky, use the mouse scroll-wheel, or the UI buttons in the top right corner.\n" +
            "When your camera target is obscured by terrain or buildings, the roof will pop automatically.\n" +
            "To rotate the camera press and hold mouse button 3 and move the mouse sideways.\n" +
            "To zoom in or out, press and hold mouse button 3 and move the mouse forwards/backwards.");

        helpTexts.Add("UI.MapEditor.Help.Objects.Title",
            "Objects");
        // Objects body. Its final literal ends with \n, so this string ends with a line break,
        // unlike the Items body. It describes a two-level browser in which clicking a set's
        // preview shows its objects and back returns to the list. It names three special objects:
        // roofpop triggers, capture resources and position markers. It also points to the
        // objectives editor for creating markers, which the Goals body describes through its 'new'
        // button next to the position field.
        helpTexts.Add("UI.MapEditor.Help.Objects.Text",
            "Various objects can be placed on the map. These objects are grouped by type into sets.\n" +
            "To view the objects in a set, click on the preview picture. To go back to the set list, click the <b>back</b> button.\n" +
            "Click on a objects image to start placing it.\n" +
            "After placing it, certain objects can be selected to change their properties, for example ladders or light emitters.\n" +
            "\n" +
            "There are a few \"Special\" objects worth noting:\n" +
            "\n" +
            "RoofpopTriggers can be used to cover holes in your roof, so when a character stands under the hole the roof still pops as normal.\n" +
            "You can also place them in front of doorways and windows outside to create a more natural roopopping behavior.\n" +
            "\n" +
            "Capture resources are used for Capture the Gas gamemmode.\n" +
            "\n" +
            "Position markers can be used for marking certain locations to be used in objectives, however you can automatically create new markers in the objectives editor as well.\n");

        // Overview is a help section segment, separate from the overview of any code. It is added
        // after Objects because of alphabetical order, even though its text is written as a
        // starting guide.
        helpTexts.Add("UI.MapEditor.Help.Overview.Title",
            "Overview");
        // Overview body. It is laid out under four bold stage headings numbered 1 to 4: planning,
        // building, testing and beautification. Blank lines separate the steps within each stage.
        // The numbers are typed into the strings, so inserting a stage means renumbering the later
        // headings by hand. It mentions baking the navmesh, which the Path body explains as
        // scanning navigation data, and the 'AI substitute' team checkbox for PvE maps.
        helpTexts.Add("UI.MapEditor.Help.Overview.Text",
            "The following is only a guide to help you create your first maps, you can follow your own workflow if you wish!\n" +
            "It only gives you a high level overview, for specific details see the corresponding sections of the manual!\n" +
            "\n" +
            "Creating maps is a long process that can be separated into multiple stages:\n" +
            "\n" +
            "<b>1.PLANNING</b>\n" +
            "First, figure out what kind of map do you want to make. Pick a name and set the game-mode.\n" +
            "Next, you should plan your basic layout for the map. You can experiment by using our blueprint system, or use the oldschool method of pen and paper.\n" +
            "\n" +
            "<b>2.BUILDING</b>\n" +
            "Once you know your goal, it's time to start building it. Don't worry about making it pretty just yet! Save often!\n" +
            "First, make sure your map size is big enough, changing it later will reset your terrain.\n" +
            "Roughly paint your desired terrain shape with the terrain tools.\n" +
            "Use our bluepring system to create buildings quickly. Place important objects such as stairs and doors. \n" +
            "\n" +
            "After your layout is complete, it's time to do all the \"plumbing\":\n" +
            " -Start by baking the navmesh. Make sure the navmesh looks correct.\n" +
            "-Check and edit teams as desired. For PvE maps make sure to check the \"AI substitute\" checkbox for the enemy team.\n" +
            "-Create spawn points for all player teams and AI waves.\n" +
            "\n" +
            "-For PvE maps, create enemies and place them on the map. Don't forget to set their team and AI behavior!\n" +
            "If applicable, create your desired wavesystems.\n" +
            "\n" +
            "-Set up objectives. For PvP modes the defaults will work fine. For PvE you need to create your own objectives.\n" +
            "\n" +
            "-On Capture the Gas, dont forget to place and set up a capture resource object for each team.\n" +
            "\n" +
            "<b>3.TESTING</b>\n" +
            "Your map is now ready for testing. Use the play button to playtest your map.\n" +
            "Find and fix any issues with pathfinding or scripts ...etc. \n" +
            "\n" +
            "Once your map is playable, it's time to upload a \"work in progress\" version to steam worskhop and playtest \"for real\" with other people.\n" +
            "Use this stage to iterate on your map's layout and balance and perfect it.\n" +
            "\n" +
            "<b>4.BEAUTIFICATION</b>\n" +
            "Now that your layout is perfect and unlikely to change, it's time to make your map pretty!\n" +
            "Use the detail tool and place various objects to give your map life!\n" +
            "\n" +
            "A creators job is never done, there are always issues to be fixed or improvements to be made. Keep improving your map as long as you can be bothered!");

        // The Terrain body ends by telling readers to see the path section for terrain holes. That
        // reference works through this heading, so renaming it means changing the Terrain text
        // too.
        helpTexts.Add("UI.MapEditor.Help.Path.Title",
            "Path");
        // Path body. It gives the navmesh scan a duration of 5 to 90 seconds, depending on map
        // size and computer. It separates two kinds of hole. A terrain hole cuts only the
        // terrain's navmesh, and its visual cut must be painted separately. A navmesh hole removes
        // walkable area outright and is suggested for cutting off isolated islands, such as the
        // top of a container. The closing empty literal adds nothing after the final ladder note.
        helpTexts.Add("UI.MapEditor.Help.Path.Text",
            "This is where the pathfinding related tools are.\n" +
            "The game is using a navmesh for pathfinding, which is scanned while loading the level. You can refresh the navmesh in the editor by clicking the \"scan navigation data\" button.\n" +
            "This operation will take 5-90 seconds, depending on the maps size and computer power.\n" +
            "\n" +
            "<b>Show navmesh</b> - enable this toggle to show an overlay displaying the walkable areas of the map.\n" +
            "\n" +
            "Holes in the terrain have to be placed manually, with the \"create terrain hole\" button. Once placed, select it to set the size of the hole.\n" +
            "This hole only cuts the terrains navmesh, the visual part has to be done in the terrain editor by painting the empty texture. Objects and ragdolls inside these areas will not collide with the terrain and fall through it. \n" +
            "For cave-entrances you will also need to place floors to connect the inside with the outside, as the terrain within the cube will be ignored.\n" +
            "<b>Tip:</b>Use the paint height tool to create a small plateau where your entrance is supposed to be. Paint the entire plateau transparent all the way to it's base, and place a terrain hole that encapsulates the entire area from base to top. Use tiles to cover the edges to make it look more organic.\n" +
            "\n" +
            "You can also manually create non-walkable areas with the  \"create navmesh hole\" button. These areas will be exluded from the navmesh and no unit can move there. Use it to fix navmesh issues: if there are disconnected islands in your navmesh, units will get stuck on them if they manage to fall there. Use the navmesh hole to remove these islands. For example a small isolated area on top of a shiping container. Units could get stuck there, remove them by placing a navmesh hole on them!\n" +
            "\n" +
            "When placing ladders, make sure to keep the areas near the ladders entry/exit clear, and that the green indicator arrows are inside the navmesh!\n" +
            "");

        // 'Placing objects' is the heading stored under the Placement segment, another case where
        // the heading and the key segment differ.
        helpTexts.Add("UI.MapEditor.Help.Placement.Title",
            "Placing objects");
        // Placing objects body. It describes two modes, toggled by S as in the HotKeys list:
        // single mode ends after one object is placed, and continuous mode keeps placing copies
        // until Escape. With snap to grid on, each right click turns the preview 90 degrees around
        // Y, so four clicks bring it back to where it started. Dragging with the left button fills
        // a rectangle of static objects, and the scroll wheel extends it across Y levels, the same
        // gesture the Blueprint and Selection bodies describe.
        helpTexts.Add("UI.MapEditor.Help.Placement.Text",
            "Various objects can be placed on the map, such as tiles, entities, items, spawn points ...etc.\n" +
            "Generally, to start placing something, click on its image in the editor window. A preview of the placed object will appear in the middle of the viewport.\n" +
            "Once the cursor leaves the editor window, the preview object will follow the cursor.\n" +
            "To place the object, click left mouse button, this will place that object where the preview was.\n" +
            "Placement can be in single or continuous mode, which can be toggled by pressing the 'S' key or the button on the toolbar in the transform section.\n" +
            "In single mode placement ends after the first object is placed, in continuous mode you can place additional copies of the same object.\n" +
            "You can end object placement by pressing the 'Escape' key.\n" +
            "You can rotate the preview object with the right mouse button. With snap to grid enabled, this will rotate the preview object around the Y axis in 90 degree increments.\n" +
            "With snap to grid off, press and hold the right mouse button, and drag the mouse sideways.\n" +
            "\n" +
            "Static objects can also be placed by pressing and holding left mouse button and dragging the mouse.\n" +
            "The objects will be placed in a filled rectangle. This also works across multiple Y levels by using the scrollwheel.");

        helpTexts.Add("UI.MapEditor.Help.Scripts.Title",
            "Scripts");
        // Scripts body, the largest entry. After the intro come three lists, Triggers, Conditions
        // and Responses, each introduced by its own label and followed by two blank lines. The
        // rule it states: when a trigger fires, the responses run only if every condition is true,
        // and with 'only once' set this happens only the first time. Entries marked 'SP only!' or
        // 'Campaign only!' carry that limit in the text itself. For timers, a repeating timer
        // resets to its start value after reaching 0, and only one timer is shown in game at a
        // time.
        helpTexts.Add("UI.MapEditor.Help.Scripts.Text",
            "Scripting is based on script events and timers. Click on the + buttons to place new events and timers.\n\n" +

            "<b>Script events:</b>\n\n" +
            "Each event has one trigger event, one or more conditions and one or more response actions. " +
            "When the trigger event occurs, the script checks if all conditions are true, then it performs the response actions. " +
            "If 'only once' is checked, this only happens the first time, otherwise it keeps repeating every time the event occurs and conditions are true.\n" +
            "\n" +
            "Triggers:\n" +
            "-Death event: triggers when the unit with the specified TagName dies\n" +
            "-All Targets Dead: triggers when all the units with the specified TagName die\n" +
            "-ZoneEnterEvent: triggers when a unit matching the filters enters a zone with the specified TagName\n" +
            "-ZoneExitEvent: triggers when a unit matching the filters leaves a zone with the specified TagName\n" +
            "-SwitchUsedEvent: triggers when a unit matching the filters uses a switch with the specified TagName\n" +
            "-DoorUsedEvent: triggers when a unit matching the filters uses a door with the specified TagName\n" +
            "-WaveStarted: triggers when the wavesystem with the specified name starts a wave matching the filter\n" +
            "-WaveEnded: triggers when the wavesystem with the specified name finishes a wave matching the filter\n" +
            "-TimerEnded: triggers when the timer with the specified TagName reaches 0\n" +
            "-AllTargetsDead: triggers when all units with the specified tagName and/or team are dea\n" +
            "-RoundStarted: triggers at the beginnig of each round\n" +
            "-TeamDied: triggers when the specified team is dead, including  wavesystems\n" +
            "-CountAliveOnTeam: triggers when the count of alive units on the specified team matches the comparison detals\n" +
            "-CountUnitsInZone: triggers when the count of alive units in the specified zone matches the comparison details\n" +
            "-ObjectDestroyedEvent: triggers when an object(barricade,turret...etc) with the matching team/tagname is destroyed.\n" +
            "-SkillUsedEvent: triggers when a unit with matching team/tagName uses the specified skill on the specified entity.\n" +
            "-CheckObjectiveOnStart: triggers at the start of every round.\n" +
            "-ItemPickedUp: triggers when a unit comes into posession of the specified item.\n" +
            "-TopicDiscussed: SP only! Triggers when the specified topic was discussed.\n" +
            "-DialogueEnded: SP only! Triggers when the player ends the specified dialogue.\n" +
            "-MissionExited: SP ony! Triggers just before the player exits a location.\n" +
            "\n" +
            "\n" +
            "Conditions:\n" +
            "-AreAllTargetsDead,: checks if all entities with the specified TagName are dead.\n" +
            "-IsEntityInZone: checks if any of the entities with the specified TagName are in any of the zones with a matching second TagName.\n" +
            "-CountUnitsInZone: counts all the units in the specified zones with matching tagnames and compares the result to the requirement.\n" +
            "-IsWaveActive: checks if the required wave of the specified wavesystem is currently spawning units.\n" +
            "-IsTimerActive: checks if the specified Timer is currently active.\n" +
            "-IsTeamDead: checks if the specified team has been fully eliminated.\n" +
            "-IsTeamAlive: checks if the specified team has any uits alive or waiting to spawn.\n" +
            "-CountAliveUnitsOnTeam: counts alive units on the specified team and compares the result to the requirment.\n" +
            "-CheckObjectiveState: checks if the specified objectiveID has the required state.\n" +
            "-UnitHasItem: checks if the specified units have the specified items in their accumlated inventory.\n" +
            "-TeamHasItem: checks if the units on the specified team have the specified items in their accumlated inventory.\n" +
            "-CheckLightState,: checks if the specified lights have the required state.\n" +
            "-CheckSwitchState: checks if the specified switches have the required state.\n" +
            "\n" +
            "\n" +
            "Responses:\n" +
            "-Update Objective: Sets the state of the specified Objective to a specific state\n" +
            "-Toggle Door: toggles all doors with the specified TagName\n" +
            "-Victory: the specified team wins the round\n" +
            "-Activate WaveSystem: activates the wavesystem with the specified team\n" +
            "-ActivateTimer: activates the timer with the specified TagName\n" +
            "-DeActivateTimer: deactivates the timer with the specified TagName\n" +
            "-RespawnDeadPlayers: revives the units of dead players.\n" +
            "-EnableSpawn/DisableSpawn: enalbes/disables spawn points with the matching tagName\n" +
            "- EnableZone/DisableZone: enalbes/disables zones with the matching tagName\n" +
            "-ActivateWaveSystem/DeActivateWaveSystem: starts/stops the specified wavesytem\n" +
            "-GivePlayerMoney: gives the owner of the specified entity cash. Can be negative\n" +
            "-GivePlayerItem: gives items the specified unit\n" +
            "-GivePlayerXP: gives XP to the specified units, based on XP settings.\n" +
            "-Enable/Disable entity: activates/disables the specified entity. Disabled entities are not visible/interactive but lay dormant.\n" +
            "-ChangeAI: changes the AI behavior of the specified units.\n" +
            "-OrderMoveUnit: issues a move order to the specified units.\n" +
            "-MoveCamera: moves the camera to the specified location.\n" +
            "-TeleportUnit: Teleports one or all units of a player to a different position on the current map.\n" +
            "-SwitchLight: changes the specified lights state.\n" +
            "-ChangeCustomText: changes the text on a custom text object.\n" +
            "-RadioTransmission: SP only! Starts the specified radio transmision.\n" +
            "-StartDialogue: SP only! Initiates a dialogue with the specified entity.\n" +
            "-AddToSquad/RemoveFromSquad: Campaign only! Adds/removes the specified unit to the players squad\n" +
            "-ChangeCampaignPlayerDecoration: Campaign only! Changes the decorations on the player character.\n" +
            "-OpenCampaignSubMap: Campaign only! Loads a different map. Beware, the player cannot return to the previous location. Consider using Teleport instead.\n" +
            "-PlayVideo: Campaign only! Players a video from the campaign folder.\n" +
            "\n" +
            "\n" +
            "Some conditions/responses need a target entity that may not have a tagname. Source/Target settings can be used in this case. Source is the entity that caused the event  (typically a unit, that killed something or used a switch ...etc). Target is the object of the event (the unit that got killed, the switch that was pulled, ...etc)\n" +
            "\n" +
            "<b>Timers:</b>\n" +
            "\n" +
            "Timers count down from the set time(start value) to 0, and can trigger a script event.\n" +
            "The current remaining time and a custom label can be displayed in-game, but only one at a time.\n" +
            "You can set the timer to start automatically at the beginning of each round by checking the 'Auto start' flag.\n" +
            "You can set the 'Repeat' flag to make the timer reset to 'start value' after it reached 0 and start again.");

        helpTexts.Add("UI.MapEditor.Help.Selection.Title",
            "Selection controls");
        // Selection body. Drag selection uses a world-aligned cube whose bottom is at the clicked
        // point and whose top is at the cursor. The mouse wheel extends the cube across Y levels.
        // Modifiers on click selection work like this: Shift adds a clicked object to the current
        // selection or removes it, and Control selects whole buildings. Three type toggles (tile,
        // entities, objects) filter what can be selected.
        helpTexts.Add("UI.MapEditor.Help.Selection.Text",
            "The three toggles(tile, entities, objects) can be used filter selection by type.\n" +
            "\n" +
            "To select an object, either click on it or press, hold and drag the mouse to select within a cube.\n" +
            "The bottom of the cube starts at the clicked position, the top ends at the cursor.\n" +
            "Using the mousewheel you can select objects across multiple Y levels.\n" +
            "The cube selection is world aligned, meaning that its sides are parallel to the maps edges(world axis).\n" +
            "\n" +
            "Holding shift while selecting by clicking adds to/removes from the current selection.\n" +
            "Holding control while selecting by clicking will select entire buildings.\n" +
            "\n" +
            "When an object is selected, it becomes visually highlighted with a blue tint, and translate gadget will appear.");

        helpTexts.Add("UI.MapEditor.Help.Settings.Title",
            "Settings");
        // Settings body of three literals. It states that recommended settings are advice only and
        // that the host may change or ignore them. It also states that each game mode needs its
        // own saved copy of the map, uploaded on its own.
        helpTexts.Add("UI.MapEditor.Help.Settings.Text",
            "Here you can select which game - mode can be played on your map and you can set a recommended settings.These values will not be enforced however\n" +
            "and can be changed or ignored by the host.\n" +
            "If you want to publish your map for multiple game-modes, you need to save a separate copy of your map for each game-mode and upload them to workshop individually.\");");

        helpTexts.Add("UI.MapEditor.Help.Spawn.Title",
            "Spawn");
        // Spawn body. It describes three spawn types: Team spawns any unit of the team, TeamRole
        // spawns only players of that team and role, and Wave is used only by units from a
        // wavesystem. The placement rule it gives is that a spawn point must be in an open area on
        // the navmesh and have line of sight to where units appear. Role unit override ties in
        // with the Teams body, which says roles can override the character a player picked through
        // spawn points.
        helpTexts.Add("UI.MapEditor.Help.Spawn.Text",
            "Spawn points can be placed by clicking on the <b>+</b> button in the top right corner of the editor window.\n" +
            "Spawn points are used to spawn units. These units can belong to the players, or be spawned by waves.\n" +
            "Once placed, the spawn point can be selected to change its properties:\n" +
            "<b>Type</b> - the type of the spawn point. Team type spawns any units on the specified team. TeamRole only spawns players on the specified team and role. Wave spawns are used only by units spawned by a wavesystem.\n" +
            "<b>Team</b> - select the team this spawn point belongs to.\n" +
            "<b>Role</b> - select the role this spawn point belongs to.\n" +
            "<b>Role unit override</b> - if set, units spawning here will be replaced by the designated map character.\n" +
            "\n" +
            "Spawn points need to be placed in a large open are that is on the navmesh. Spawn points cannot spawn units off-navmesh and need Line of Sight to the position to spawn units there.");
        
        // The MapDetails body points to 'the steamworks section', and this heading is what matches
        // that pointer.
        helpTexts.Add("UI.MapEditor.Help.Steamworks.Title",
            "Steamworks");
        // Steamworks body. Publishing has two steps. First the map is uploaded, which fails if the
        // Map Setup error list has critical entries. Then the legal agreement must be accepted,
        // and until it is, the map stays hidden. Setting visibility to 'Hidden' and uploading
        // again hides the map. The 'Work in progress' tag limits where the map appears to players
        // who turn on that filter. Long sentences are split across literals, and most of these
        // break inside a sentence with a trailing space so words stay apart.
        helpTexts.Add("UI.MapEditor.Help.Steamworks.Text",
            "Before other people can play your creation, you first have to publish it on Steam workshop.\n" +
            "This involves two steps:\n\n" +
            " - First you have to upload the map file to workshop by clicking on the \"Upload to workshop\" button " +
            "in the map setup window of the editor.This step will fail if your map has critical errors. You can " +
            "see the error / warning list below the worshop status. \n\n" +
            " - After uploading, you have to accept the Steam Workshop Legal Agreement.Your map will remain hidden "+
            "until you do.After uploading, your maps workshop page will automatically open in the steam overlay.Here"+
            " you can accept the legal agreement, and change further workshop settings that are not available in the map "+
            "editor. \n\n" +
            "Now your map is publicly available to other players.\n" +
            "To update your map just click on the upload to workshop button again, and your changes will be saved to steam worskhop.\n\n" +
            "You can hide your map by setting it's visibility to 'Hidden' in the map editor and uploading again.\n\n" +
            "Unfinished maps can be tagged as 'Work in progress'. These maps will be only visible on the map selection screen if the user clicks on the \"show work in progress\" filter. This is useful when you want to test your map with others, but don't want everyone to see it yet in an unfinished state.");
        
        helpTexts.Add("UI.MapEditor.Help.Teams.Title",
            "Teams");
        // Teams body. The matrix rules it states: 0 means indifferent, positive means friendly,
        // negative means hostile, and a larger absolute value means a stronger feeling. The
        // relationship is always mutual. So if team A's value toward team B is -3, B's value
        // toward A is also -3, which is more hostile than -1. Left click adds friendly values and
        // right click adds hostile ones. After the matrix it covers roles, the role-required
        // toggle, which assigns a role to every player, and limits on players per team or role.
        helpTexts.Add("UI.MapEditor.Help.Teams.Text",
            "The various teams and their relationship can be defined here.\n" +
            "The matrix at the top can be used to define the love/ hate relationship between the teams.\n" +
            "Left click to add friendly, right click to add hostile values.\n" +
            "0 in a cell means the teams are indifferent toward eachother\n" +
            "Positive value means a friendly relationship between the two teams, while a\n" +
            "negative value means a hostile relationship between the two teams.\n" +
            "The greater the absolute value of the number, the stronger the feeling is.\n" +
            "The relationship between teams is always mutual.\n" +
            "\n" +
            "Under the matrix is the team list.You can add more teams with the < b > +</ b > " +
            "button on the top of the editor window\n" +
            "or remove a team by clicking X right of the teams name. " +
            "You can define roles within a team to further separate players on a team into " +
            "groups.\n" +
            "When the role required toggle is on, every player " +
            "will have to be assigned to a role, automatically, if they do not pick one themselves.\n" +
            "Roles allow you to spawn specific groups of players in a specific spot, or give them control over units already placed on the map\n" +
            "or automatically override the character they picked(defined in spawn points).\nYou can also limit how many players can be in a specific team or role.");

        helpTexts.Add("UI.MapEditor.Help.Terrain.Title",
            "Terrain");
        // Terrain body. It names six tools in bold: lower/raise, paint height, smooth height,
        // paint texture, smooth texture and sample texture. Sampling switches to paint texture
        // afterwards. Holding Shift switches to the smooth tool for as long as it is held, and
        // releasing it restores the previous tool. Alt with sideways motion changes size, and with
        // up and down motion changes strength. Control with sideways motion rotates the brush. The
        // suggested 10-25% height strength starts at digit key 1 (10%) in the HotKeys terrain
        // block, and 25% falls between digit steps.
        helpTexts.Add("UI.MapEditor.Help.Terrain.Text",
            "You can use various tools to manupilate the terrain:\n" +
            "<b> Lower/Raise</b> - Press and hold left mouse button to raise, right mouse button to lower the terrain relative to the current height.\n" +
            "\n" +
            "<b> Paint height</b> - Press and hold left mouse button to paint the terrain to the specified height in the brush setting.\n" +
            "\n" +
            "<b> Smooth height</b> - Press and hold left mouse button to smoothen the surface of the terrain.\n" +
            "\n" +
            "<b> Paint texture</b> - Press and hold left mouse button to change the texture of the terrain to the selected texture.\n" +
            "\n" +
            "<b> Smooth texture</b> - Press and hold left mouse button to smoothen texture transitions of the terrain.\n" +
            "\n" +
            "<b> Sample texture</b> - Click left mouse button on the terrain to select the most dominant texture at the mouse cursor. \n" +
            "Paint texture tool will be automatically selected afterwards\n" +
            "\n" +
            "Select one of the many brushes to change the shape of the manupulation.\n" +
            "Most brushes apply the strength unevenly, darker areas of the brush apply less strength.\n" +
            "You can use shift to select multiple brushes, they will alternate randomly for each stroke.\n" +
            "\n" +
            "Brush settings:\n" +
            "<b> Brush rotation</b> the orientation of the brush\n" +
            "<b> Brush size</b> - how large the brush should be in meters.\n" +
            "<b> Brush strength</b> - how fast the height brush should be applied, or how strong the painted texture should be.\n" +
            "For height brushes a low value is recommented( 10-25%).\n" +
            "<b> Brush height</b> - the target height value for the paint height tool.\n" +
            "<b> Flatten</b> - sets the target height on the entire terrain (Use with caution!).\n" +
            "<b> Rotation jitter</b> - sets a random rotation after each click.\n" +
            "\n" +
            "You can also change the brush strength and size inside the viewport by holding Alt and moving the mouse\n" +
            "left/right to decrease/increase brush size\n" +
            "up/down to increase/decrease brush strength.\n" +
            "\n" +
            "Hold control and move the mouse left/right to change brush rotation.\n" +
            "\n" +
            "You can hold shift to switch to the smooth height/texture tool.When shift is released the previous tool will be re-selected.\n" +
            "\n" +
            "For details on how to make holes in the terrain, see the path section.\n" +
            "");

        helpTexts.Add("UI.MapEditor.Help.Tiles.Title",
            "Tiles");
        // Tiles body. It explains a two-level browser: with no tileset selected the list shows
        // every tileset, clicking a preview opens that tileset's tiles, and back returns to the
        // list. The current tileset is shown next to back. It sends readers to the 'Blueprint'
        // section by the exact heading stored at the Blueprint key.
        helpTexts.Add("UI.MapEditor.Help.Tiles.Text",
            "Tiles are modular pieces(walls, floors...etc) that can be combined into full buildings.\n" +
            "At the top of the editor window is the blueprint button, you can start a new blueprint session by clicking it.\n" +
            "For more details on blueprint see the 'Blueprint' section.\n" +
            "\n" +
            "Under the blueprint button is the search bar, where you can search tiles or tilesets by name.\n" +
            "By default no tileset is selected, and the full list of available tilesets is displayed with preview images.\n" +
            "Tilesets are a collection of tiles of the same style.\n" +
            "To select a tileset, click on the preview image.This will open the tile list, showing all pieces in the selected tile set.\n" +
            "To go back to the tileset list, click the <b>back</b> button under the blueprint button. The currently selected tileset is displayed next to the <b>back</b> button.\n" +
            "In the tile list click on a tile to start placing the selected tile.");

        // The Introduction body names this section 'Transform controls', matching this heading
        // rather than the Transform segment.
        helpTexts.Add("UI.MapEditor.Help.Transform.Title",
            "Transform controls");
        // Transform body. Grid lock snaps positions to a 1 m grid and rotations to eight compass
        // directions, which are 360 / 8 = 45 degrees apart. The gadget is said to have 9 parts:
        // three kinds (straight arrow, curved arrow and triangle) times three colour-coded axes
        // (red X, green Y, blue Z). Center mode rotates a multi-selection around one shared
        // centre, while pivot mode rotates each object around its own base. Global and local mode
        // set only the gadget's orientation.
        helpTexts.Add("UI.MapEditor.Help.Transform.Text",
            "Once an object is selected, you can move it by either using the translation gadget or the Align command('A' key).\n" +
            "How the object will be moved depends on your transform settings, which can be edited in the Transform controls on the toolbar.\n" +
            "\n" +
            "Transform controls:\n" +
            "<b> GridLock</b> - Objects position will snap to an 1m grid while being placed or moved. \n" +
            "When you rotate these objects, their rotation will snap to 8 directions (N, NE, E, SE, S, SW, W, NW).\n" +
            "To position or rotate objets off the grid, disable gridlock by clicking on its toggle or pressing its hotkey(G).\n" +
            "\n" +
            "<b> Pivot/Center</b> - When one or more objects are selected, the translate gadget will appear.\n" +
            "The position of the gadget is determined by the pivot point which is controlled by this button.It can be center or pivot mode:\n" +
            "-Center mode will position the translate gadget in the center of the single selected object, or the average positions of the selected objects.\n" +
            "Rotation will be applied around the center point.\n" +
            "-Pivot mode will position the translate gadget at the base of the single selected object, or the middle position of the selected objects.\n" +
            "Rotation will be applied individually around the base point of each object.\n" +
            "\n" +
            "<b> Global/Local</b> - This determins the rotation of the translation gadget.\n" +
            "Global mode will align the translation gadget to the world axis, making it easier to move objects on the grid, even without gridlock.\n" +
            "Local mode will rotate the translation gadget with the selected object, making it easier to move objects relative to their rotation (e.g.to the side).\n" +
            "\n" +
            "Translation gadget:\n" +
            "It has 9 parts, color coded by the axis it manipulates:\n" +
            "Red: X, Green Y, Blue: Z\n" +
            "The straight arrows move the selected object (s) along a straight line, along the color matched local or global axis(e.g.the green straight arrow moves up or down).\n" +
            "The curved arrows rotate the selected object (s) on the color matched axis(e.g.the green curved arrow rotates around the Y axis, making it turn around).\n" +
            "The triangles move the selected object (s) on a plane(e.g.the green triangle moves objects along the floor).");

        helpTexts.Add("UI.MapEditor.Help.Units.Title",
            "Units");
        // Units body. Deleting a character removes every placed instance of it, which is why the
        // text warns users to take care. Edits made after selecting a placed instance, including
        // overrides of appearance and inventory, apply to that instance only. Editing the
        // character itself uses the same attributes as the in-game character editor.
        helpTexts.Add("UI.MapEditor.Help.Units.Text",
            "You can create custom characters that can be placed on the map, or spawned by waves.\n" +
            "Click the<b>create new</b> button to start making a new character.\n" +
            "You can edit a previously created charcter by clicking on its image and pressing the<b> edit</b> button on the top.\n" +
            "You can delete characters by selecting then and clicking the <b>delete</b> button. This will remove all instances of this character, use with caution!\n" +
            "In the character editor window you can access the same attributes of the character that you could in the in-game character editor.\n" +
            "Once you place an instance of a character, you can select it to change its properties, such as health, team, sneak, stance..etc.\n" +
            "You can also override the appearance and inventory of the character instance.");
        
        helpTexts.Add("UI.MapEditor.Help.Waves.Title",
            "Waves");
        // Waves body. The structure it describes: a list of wave-systems, each tied to one team
        // and role, each holding waves that run one at a time in order, and each wave holding a
        // list of units. Within a wave, units spawn in bursts of 'burst count' every 'spawn rate'
        // seconds after the delay. For example, 6 units with a burst count of 2 and a spawn rate
        // of 5 come in three bursts 5 s apart. An empty spawn tagname filter allows any wave
        // spawn. 'Extra per player' adds units on top of count as the number of players grows.
        helpTexts.Add("UI.MapEditor.Help.Waves.Text",
            "You can create one or more wave-systems in this editor window.\n" +
            "At the top of the window is the wave-system list. Press the + button to create a new wave-system." +
            "Press the - button to delete the selected wave-system." +
            "Click on the name of the wave-system to select it.\n\n" +
            "Each wave-system belongs to one team/role." +
            "For example, you would use one wave-system to spawn enemies for the players, " +
            "and another wave-system to spawn AI reinforcements." +
            "\n\n" +
            "Below the wave-system list, is the properties for the selected wave-system." +
            "Here you can select the team and role into which the wave-system will spawn units.\n" +
            "Use the 'Auto start' checkbox to automatically start the wave-system when the round begins, " +
            "otherwise wave-systems must be started by script.\n" +
            "Use the 'Display timer' checkbox to show the countdown to the next wave (delay before wave value) "+
            "in-game at the top of the screen." +
            "Only one wavesystem can be displayed at a time.\n\n" +
            "Each wave-system can have multiple waves." +
            "Only one wave is active at a time." +
            "The wave-system starts with the first wave, spawns all units in it according to the waves properties, and moves on to the next one.\n" +
            "Under the wave-system properties is the wave list.\n" +
            "Click the + button right of the \"Waves\" label to add waves. Click the - button to delete the selected wave. Click on the waves number to select it.\n\n" +
            
            "Once selected, each waves properties can be edited:\n" +
            "-Delay before wave: number of seconds before this wave starts spawning units.\n" +
            "-Spawn rate: how much time(sec) between spawn bursts\n" +
            "-Burst count: how many units are spawned at the same time.\n" +
            "-Use same spawn for burst : Spawn all units in a burst at the same spawn point." +
            "Otherwise the spawned units will be spread out among the available spawn points.\n" +
            "-Spawn tagname filter: a comma seperated list of tagNames. You can restrict which spawns to use for this wave based on tagName. Leave empty to use any available wave spawn.\n" +
            "-Wait for spawned units to die: after spawning all units, this wave will wait for all spawned units to die before moving on to the next wave. This includes units spawned in previous waves.\n\n" +
            
            "Below the wave properties is the unit list for the selected wave.These are the units that will spawn in the selected wave.\n"+
            "To add units to the selected wave, click on the 'Show bestiary' button, and the list of available units will be shown on the right side of the editor window." +
            "Drag and drop units between the bestiary and wave unit list to add/remove units to the wave.\n" +
            "If you have no units available, head over to the Units editor and create new ones!\n\n"+
            "Select a unit in the wave by clicking on its image." +
            "At the bottom you can change the details of that unit:\n" +
            "-Count: how many of this unit will be spawned in total in this wave\n" +
            "-Extra per player: to scale difficulty when there are more players, you can spawn extra units per player\n" +
            "-AI behavior: the AI behavior this unit will use once spawned.");

        helpTexts.Add("UI.MapEditor.Help.Zones.Title",
            "Zones");
        // Zones body, the last entry added. Under Type it describes five zone types, each on its
        // own line: trigger, killzone, minefield, TeamNavZone and defense. The leading spaces are
        // inside the literals, so the indentation is kept in the stored text. It states that only
        // enabled zones do anything, that the tag name is how scripts refer to a zone, and that
        // minefields also need their team set.
        helpTexts.Add("UI.MapEditor.Help.Zones.Text",
            "Click on the + button to create a new zone.\n" +
            "Select the zone by clicking on it in the viewport or in the zone list in the editor window.\n" +
            "In the instance editor window you can edit various properties of the zone:\n" +
            "-Tag name: give it a unique name to reference in scripts.\n" +
            "-Enabled: only enabled zones do anything\n" +
            "-Type: Select what kind of zone it is. \n" +
            " Trigger zones trigger script events when units/vehicles enter/exit them. \n" +
            "    Killzones kill everything in them. \n" +
            "    Minefields lay mines randomly at the start of the round. \n" +
            "    TeamNavZone changes the navmesh so only the specified team can walk in it.\n" +
            "    Defense zones mark areas of interest for AI. Bots and AI with DefendZone orders will camp in zones with matching teams and/or tagName.\n" +
            "-Width/Length/Height: change the dimensions of the zone.\n" +
            "-Killzone details: you can set what type of visual damage to use for the Killzone.\n" +
            "-Minefield details: you can set which mine to use and how many to spawn. Minefields also need their team to be set."
            );
    }
}
