using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

public class MapEditorTests
{
	// Opens the map editor from the menu and runs frames until its new empty map is loaded.
	static MapEditorGUI OpenEditor(GUIManager gui)
	{
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);
		Load();
		EditorDriving.Press("Start a new map");
		return gui.mapEditor;
	}

	// Runs frames while the editor shows the loading screen and until it comes back.
	static void Load()
	{
		GUIManager gui = GUIManager.GetInstance();
		for (int i = 0; i < 300 && (i == 0 || gui.currentScreen != (AbstractUIScreen)gui.mapEditor); i++)
			EngineLoop.Step();
		EngineLoop.Step();
	}

	// Where the scene's active objects of a kind stand, in order.
	static Vector3[] Placed<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>().Select(o => o.transform.position).OrderBy(p => p.x).ThenBy(p => p.z).ToArray();
	}

	[Fact]
	public void ANewMapOpensInTheEditor()
	{
		MapEditorGUI editor = OpenEditor(StartTests.StartGame("Tester"));

		Assert.Same(editor, GUIManager.GetInstance().currentScreen);
		Assert.True(editor.unsavedNewFile);
		// The level's terrain is cloned and sized for the new 50 x 24 x 50 map: 2 x 50 height samples, rounded up to 128, plus one.
		Assert.Equal(129, Terrain.activeTerrain.terrainData.heightmapResolution);
		Assert.Equal(new Vector3(50f, 24f, 50f), Terrain.activeTerrain.terrainData.size);
	}

	[Fact]
	public void TheSettingsPanelSetsTheMapsGameStyle()
	{
		MapEditorGUI editor = OpenEditor(StartTests.StartGame("Tester"));

		// The panel reads the faces in the data folder, where the start shipped its blank ones.
		EditorDriving.Press("Settings");
		EditorDriving.Press("FreeForAll");

		Assert.Equal(GameStyleID.FreeForAll, editor.editedMap.supportedGameStyle);
		Assert.True(editor.editedMap.recommendedSettings.freeForAllMode);
	}

	[Fact]
	public void TwoTilesAndAnEntityArePlacedUndoneAndRedone()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		TileMetadata floor = Content.Tile("Tiles/Test/Floor", 0x00040001, TileType.Floor_Middle);
		TileMetadata wall = Content.Tile("Tiles/Test/Wall", 0x00040002, TileType.Wall_Straight);
		TileSet set = Content.TileSet("Tiles/Test", new[] { floor, wall });
		LightEmitter lamp = Content.Entity<LightEmitter>("Entities/Test/Lamp", 0x00030101, EntityType.Light);
		new GameObject("Light", typeof(Light)).transform.SetParent(lamp.transform, false);
		TileSet objects = Content.TileSet("Objects/Test", new TileMetadata[0], lamp);
		MapEditorGUI editor = OpenEditor(gui);

		// Each tile and the lamp go where the mouse points; the camera moves along between them.
		EditorDriving.Press("Tiles");
		foreach (TileData tile in set.tiles)
		{
			// The tile list's buttons show the tile's picture and no label, so the test calls what they call.
			EditorDriving.Call(editor, "StartPlacingTile", tile);
			EditorDriving.Click();
			EditorDriving.Hold(KeyCode.RightArrow, 10);
		}
		EditorDriving.Press("Objects");
		EditorDriving.Call(editor, "StartPlacingEntity", objects.entities[0], PlacementMode.RayCast, TilePlacementMode.Grid);
		EditorDriving.Click();
		EditorDriving.Hold(KeyCode.Escape, 1);
		Vector3[] tiles = Placed<TileMetadata>(), lamps = Placed<LightEmitter>();

		Assert.Equal(2, tiles.Distinct().Count());
		Assert.Single(lamps);
		for (int i = 0; i < 3; i++) EditorDriving.Press("Undo");
		Assert.Empty(Placed<TileMetadata>());
		Assert.Empty(Placed<LightEmitter>());
		for (int i = 0; i < 3; i++) EditorDriving.Press("Redo");
		Assert.Equal(tiles, Placed<TileMetadata>());
		Assert.Equal(lamps, Placed<LightEmitter>());
	}

	[Fact]
	public void TheTerrainIsRaisedAndPaintedAndTheStrokeUndone()
	{
		OpenEditor(StartTests.StartGame("Tester"));
		TerrainData terrain = Terrain.activeTerrain.terrainData;
		// The middle of the 50 x 50 map: height sample 64 of 129, alphamap cell 64 of 128.
		float ground = terrain.GetHeights(64, 64, 1, 1)[0, 0];

		// Physics finds no terrain under the mouse, so the brush stays where the editor puts it, at the map's middle.
		EditorDriving.Press("Terrain");
		EditorDriving.Hold(KeyCode.Mouse0, 10);
		float raised = terrain.GetHeights(64, 64, 1, 1)[0, 0];
		EditorDriving.Press("PaintTexture");
		EditorDriving.Hold(KeyCode.Mouse0, 10);
		float[,,] painted = terrain.GetAlphamaps(64, 64, 1, 1);
		EditorDriving.Press("Undo");

		Assert.True(raised > ground);
		// The texture picked by default, the first, is painted over the default ground, the second.
		Assert.True(painted[0, 0, 0] > 0f && painted[0, 0, 1] < 1f);
		float[,,] undone = terrain.GetAlphamaps(64, 64, 1, 1);
		Assert.Equal((0f, 1f), (undone[0, 0, 0], undone[0, 0, 1]));
		Assert.Equal(raised, terrain.GetHeights(64, 64, 1, 1)[0, 0]);
	}

	[Fact]
	public void ASelectionTakenIntoABlueprintIsPlaced()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		TileMetadata wall = Content.Tile("Tiles/Test/Wall", 0x00040002, TileType.Wall_Straight);
		TileSet set = Content.TileSet("Tiles/Test", new[] { wall });
		gui.mapEditor.blueprintDefinitions.wallSets = new[] { Content.BlueprintSet("Blueprints/Test", wall) };
		MapEditorGUI editor = OpenEditor(gui);
		EditorDriving.Press("Tiles");
		EditorDriving.Call(editor, "StartPlacingTile", set.tiles[0]);
		EditorDriving.Click();
		EditorDriving.Hold(KeyCode.RightArrow, 10);
		EditorDriving.Click();
		EditorDriving.Hold(KeyCode.Escape, 1);
		TileMetadata[] placed = Object.FindObjectsOfType<TileMetadata>();
		Vector3[] walls = Placed<TileMetadata>();

		// A click in the scene picks what it selects with a ray, so the test calls what the click calls with it.
		EditorDriving.Call(editor, "Select", placed[0].gameObject, false, false);
		EditorDriving.Call(editor, "Select", placed[1].gameObject, true, false);
		EditorDriving.Steps();
		// The selection panel's blueprint button shows neither a label nor a picture. The blueprint takes the
		// selected walls in and places them anew as the blueprint set's walls when the session ends.
		EditorDriving.Call(editor, "StartBPEdit", placed.Select(t => t.gameObject).ToList());
		EditorDriving.Steps();
		EditorDriving.Press("Tiles");

		Assert.Equal(walls, Placed<TileMetadata>());
		Assert.DoesNotContain(placed, t => t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheWarningsListNamesWhatTheMapMisses()
	{
		MapEditorGUI editor = OpenEditor(StartTests.StartGame("Tester"));
		EditorDriving.Press("Spawn");
		EditorDriving.Press("+");
		EditorDriving.Click();
		EditorDriving.Hold(KeyCode.Escape, 1);
		SpawnPoint spawn = Object.FindObjectOfType<SpawnPoint>();

		// The Setup panel's warnings list, refreshed; its rows are buttons, read here from the list they show.
		EditorDriving.Press("Setup");
		EditorDriving.Press(" Refresh ");
		List<MapWarning> warnings = (List<MapWarning>)typeof(MapEditorGUI).GetField("mapWarnings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);

		Assert.Equal(new[] { MapWarningType.NoPreviewImage, MapWarningType.MissingTeamOnSpawn, MapWarningType.NoSpawnForTeam, MapWarningType.NoSpawnForTeam },
			warnings.Select(w => w.type));
		Assert.Same(spawn.gameObject, warnings[1].gameobject);
		Assert.Equal(editor.editedMap.teams.Select(t => "Team " + t.teamName + " has no spawnPoints!"), warnings.Skip(2).Select(w => w.GetText()));
	}

	[Fact]
	public void TheWarningsListNamesAWaveSystemWhoseTeamTheMapLacks()
	{
		// A map of the player's own whose file holds a wave system of a team past its last one.
		GUIManager gui = StartTests.StartGame("Tester");
		Content.MyMap("Outpost", map => map.wavesystems.Add(new WaveSystem { name = "Raiders", team = map.teams.Count }));
		MapEditorGUI editor = OpenEditor(gui);
		EditorDriving.Press("Open");
		EditorDriving.Press("Outpost");
		EditorDriving.Press("OK");
		Load();

		List<MapWarning> warnings = null;
		string log = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Press("Setup");
			EditorDriving.Press(" Refresh ");
			warnings = (List<MapWarning>)typeof(MapEditorGUI).GetField("mapWarnings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
		});

		Assert.DoesNotMatch("Error|Exception", log);
		Assert.Contains(warnings, w => w.type == MapWarningType.MissingWaveSystemTeam && w.GetText().Contains("Raiders"));
	}

	[Fact]
	public void AGoalsPositionMarkerIsShownAndItsAlignMoveUndone()
	{
		// A map of the player's own with a goal whose target position is a marker on it (the goal's New button, which
		// places one, shares its label with the toolbar's New, drawn first).
		GUIManager gui = StartTests.StartGame("Tester");
		Content.MyMap("Hilltop", map => map.objectives.Add(new Objective { objectiveID = "Hill", targetPosition = "Hill.Position" }),
			Content.Place("Entities/Misc/PositionMarker", new Vector3(20f, 0f, 15f), -1, e => e.tagName = "Hill.Position"));
		MapEditorGUI editor = OpenEditor(gui);
		EditorDriving.Press("Open");
		EditorDriving.Press("Hilltop");
		EditorDriving.Press("OK");
		Load();
		Marker marker = Object.FindObjectOfType<Marker>();
		Quaternion turned = Quaternion.identity;

		string log = StartTests.ErrorsWhile(() =>
		{
			// The goal, picked from the list; its Show button selects the marker and takes the camera to it.
			EditorDriving.Press("Goals");
			EditorDriving.Press("Hill");
			EditorDriving.Press("Show");
			Assert.Equal(marker.transform.position, IsoCameraMovement.GetInstance().transform.position);
			// The align key starts a move to where the mouse points (a ray that meets nothing leaves the marker in place); with
			// the grid snap on, a right click turns it a step, and a click ends the move, which is then undone.
			EditorDriving.Hold(KeyCode.A, 1);
			EditorDriving.Hold(KeyCode.Mouse1, 1);
			EditorDriving.Click();
			turned = marker.transform.rotation;
			EditorDriving.Press("Undo");
		});

		Assert.NotEqual(Quaternion.identity, turned);
		Assert.Equal((new Vector3(20f, 0f, 15f), Quaternion.identity), (marker.transform.position, marker.transform.rotation));
		Assert.Equal(new[] { marker.gameObject }, (List<GameObject>)typeof(MapEditorGUI).GetField("selectedObjects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor));
		Assert.DoesNotMatch("Error|Exception", log);
	}

	[Fact]
	public void AMapWithSpawnScriptTimerZoneAndWavesIsSavedAndReopened()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		TileSet set = Content.TileSet("Tiles/Test", new[] { Content.Tile("Tiles/Test/Floor", 0x00040001, TileType.Floor_Middle) });
		MapEditorGUI editor = OpenEditor(gui);

		EditorDriving.Press("Tiles");
		// The tile list's buttons show the tile's picture and no label, so the test calls what they call.
		EditorDriving.Call(editor, "StartPlacingTile", set.tiles[0]);
		EditorDriving.Click();
		foreach (string panel in new[] { "Spawn", "Scripts", "Zones" })
		{
			EditorDriving.Press(panel);
			EditorDriving.Press("+");
			EditorDriving.Click();
			EditorDriving.Hold(KeyCode.Escape, 1);
		}
		// The script panel's second +, the timers': the first, the script events', is pressed on the way.
		EditorDriving.Press("Scripts");
		GUI.Press("+");
		EditorDriving.Press("+");
		EditorDriving.Click();
		EditorDriving.Press("Waves");
		EditorDriving.Press("+");
		Vector3[] tiles = Placed<TileMetadata>(), entities = Placed<Entity>();
		// The name that the Setup panel's name field would hold.
		editor.editedMap.name = "Outpost";
		EditorDriving.Press("Save");
		Load();
		EditorDriving.Press("New");
		Load();
		Assert.Empty(Object.FindObjectsOfType<SpawnPoint>());

		EditorDriving.Press("Open");
		EditorDriving.Press("Outpost");
		EditorDriving.Press("OK");
		Load();

		Assert.Equal("Outpost", editor.editedMap.name);
		Assert.Equal(tiles, Placed<TileMetadata>());
		Assert.Equal(entities, Placed<Entity>());
		Assert.Single(Object.FindObjectsOfType<SpawnPoint>());
		Assert.Single(Object.FindObjectsOfType<ScriptEvent>());
		Assert.Single(Object.FindObjectsOfType<Timer>());
		Assert.Single(Object.FindObjectsOfType<GenericZone>());
		Assert.Single(editor.editedMap.wavesystems);
	}

	[Fact]
	public void AMapUploadedFromTheEditorIsListedByTheWorkshopMapSelector()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		// Hosting a room reads the default map, an official one.
		Content.OfficialCoopMap();
		MapEditorGUI editor = OpenEditor(gui);
		// The name that the Setup panel's name field would hold.
		editor.editedMap.name = "Hilltop";

		// The Setup panel: a preview picture (a map without one is refused), the map marked ready, then the upload, confirmed.
		EditorDriving.Press("Setup");
		EditorDriving.Press("Take snapshot");
		EditorDriving.Press("Work in progress");
		EditorDriving.Press("Upload to workshop");
		EditorDriving.Press("Yes");
		Load();
		Assert.Same(editor, gui.currentScreen);
		// Back to the menu (the menu's dialog, its OK button), into a room of one's own, and to its map selector.
		EditorDriving.Press("Exit");
		gui.popupMessageUI.Close(true);
		EditorDriving.Steps();
		LobbyTests.Host(gui, "Room", "", "4", false);
		// A second workshop map of the mode, published with a player count tag that is not a number.
		PublishedFileId_t ridge = PublishedFileId_t.Invalid;
		CallResult<CreateItemResult_t>.Create((created, failed) => ridge = created.m_nPublishedFileId)
			.Set(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity));
		EditorDriving.Steps();
		UGCUpdateHandle_t update = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), ridge);
		SteamUGC.SetItemTitle(update, "Ridge");
		SteamUGC.SetItemTags(update, new[] { SteamUGC_Worker.steamGameStyleTags[(int)GameStyleID.LastTeamStanding] });
		SteamUGC.AddItemKeyValueTag(update, "PlayersMin", "two");
		SteamUGC.SubmitItemUpdate(update, "");
		// What the room's change-map button opens; then its workshop tab and the map's mode.
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapSelection);
		MapSelectorUI selector = gui.mapselection;
		selector.ShowUserGeneratedContent(true);
		string log = StartTests.ErrorsWhile(() =>
		{
			selector.SetModeFilter((int)GameStyleID.LastTeamStanding);
			EditorDriving.Steps();
		});

		List<(string, string)> rows = new List<(string, string)>();
		foreach (MapListElement row in selector.mapListParent.GetComponentsInChildren<MapListElement>())
			if (row != selector.mapPrefab)
				rows.Add((row.mapName.text, row.mapAuthor.text));
		string author = Texts.GetText("UI.MapPicker.Author").Replace("{NAME}", "Tester");
		Assert.DoesNotMatch("Error|Exception", log);
		Assert.Equal(new[] { ("Hilltop", author), ("Ridge", author) }, rows);
	}
}

static class EditorDriving
{
	// A few frames, as a user's click takes.
	public static void Steps(int n = 2)
	{
		for (int i = 0; i < n; i++) EngineLoop.Step();
	}

	// Presses an IMGUI button or toggle of the editor by its label.
	public static void Press(string label)
	{
		GUI.Press(label);
		Steps();
	}

	// Holds a key down for some frames (the editor's and a match's keys).
	public static void Hold(KeyCode key, int frames)
	{
		Input.Press(key);
		Steps(frames);
		Input.Release(key);
		Steps();
	}

	// A click of the left mouse button where the mouse is.
	public static void Click()
	{
		Hold(KeyCode.Mouse0, 1);
	}

	// Calls the editor's own method that a button or a scene click calls, where no label press reaches it.
	public static void Call(MapEditorGUI editor, string method, params object[] args)
	{
		typeof(MapEditorGUI).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
			.First(m => m.Name == method && m.GetParameters().Length == args.Length && m.GetParameters().All(p => p.ParameterType.IsInstanceOfType(args[p.Position])))
			.Invoke(editor, args);
	}
}
