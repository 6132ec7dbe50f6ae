using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
	// In the squad picker, a double click on a character's row adds it to the squad; then Done.
	internal static void PickSquad(GUIManager gui, params string[] names)
	{
		EngineLoop.Run(30);
		Assert.Equal(GUIManager.GUIScreen.squadPicker, gui.GetCurrentScreen());
		BarracksUI picker = gui.barracks;
		foreach (CharListElement row in picker.charListParent.GetComponentsInChildren<CharListElement>().Where(r => names.Contains(r.characterData.name)))
		{
			picker.SetSelectedCharacter(row);
			picker.SetSelectedCharacter(row);
		}
		picker.DonePressed();
	}

	[Fact]
	public void SoloMissionRunsFromTheMapListToTheScoreScreen()
	{
		// The raider stands beyond the squad's sight of its spawn point.
		Vector3 spawn = new Vector3(10f, 0f, 10f), raiderPos = new Vector3(34f, 0f, 10f);
		// The defenders are the computer's: an empty team that needs a controller gets an AI player. Its raider holds
		// its ground and engages who it sees.
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Outpost", 7, GameStyleID.Cooperative),
			Content.Map("Farmstead", 8, GameStyleID.SoloMission, map => map.teams[1].addAIWhenEmpty = true,
				map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Guard", behaviors = { new AIBehaviorRef(AIBehaviorID.EngageEnemy) } }),
				Content.Place("Entities/Misc/SpawnPoint", spawn, 0),
				Content.Unit(new CharacterData { name = "Raider", hand1Ref = new ItemRef(0x00040101, 1), hand1AmmoRef = new ItemRef(0x00040102, 10) }, raiderPos, 1, "Guard"))));
		ItemData rifle = Content.Rifle(0x00040101, 0x00040102);
		// The rifle has a second fire mode; each of the squad carries spare rounds.
		rifle.weaponDefinition.fireModes.Add(new FireMode { displayName = "Burst", weaponModifier = new WeaponProperties() });
		CharacterData[] characters = Array.ConvertAll(new[] { "Ash", "Brook" }, name => new CharacterData { name = name, itemRefs = { new ItemRef(0x00040102, 10) },
			hand1Ref = new ItemRef(rifle.assetID, 1), hand1AmmoRef = new ItemRef(rifle.weaponDefinition.defaultAmmoID, 10) });
		// Brook carries a medkit too.
		characters[1].itemRefs.Add(new ItemRef(Content.Medkit(0x00040201).assetID, 1));
		Content.Barracks(characters);
		SoloMissionUI solo = gui.solo;

		gui.SetCurrentScreen(GUIManager.GUIScreen.soloMission);
		EngineLoop.Step();
		MapListElement[] rows = solo.mapListParent.GetComponentsInChildren<MapListElement>();
		Assert.Equal(new[] { "Farmstead" }, rows.Select(r => r.mapData.name));

		// The listed mission's recommended settings are its own style's: a solo mission starts without bots.
		solo.SelectMap(rows[0]);
		Assert.Equal((GameStyleID.SoloMission, 0), (GameManager.GetInstance().GetServerConfig().gameStyle, GameManager.GetInstance().GetServerConfig().botCount));
		EngineLoop.Step();
		solo.StartGame();
		PickSquad(gui, "Ash", "Brook");
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);

		Assert.Equal((GUIManager.GUIScreen.ingame, 100f), (gui.GetCurrentScreen(), LoadingScreenUI.progress));
		GameManager match = GameManager.GetInstance();
		List<UnitController> squad = match.FindPlayerInfo(PhotonNetwork.player).units;
		Assert.Equal(new[] { "Ash", "Brook" }, squad.Select(u => u.charInfo.name).OrderBy(n => n));
		Assert.All(squad, u => Assert.InRange(Vector3.Distance(u.transform.position, spawn), 0f, 3f));
		UnitController ash = squad.Single(u => u.charInfo.name == "Ash");
		UnitController raider = match.GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		Assert.False(LOSManager.GetInstance().CanUnitSeeTarget(ash.photonView.viewID, raider.photonView.viewID));
		Assert.False(raider.IsVisible());

		// Ash, selected (the click handler finds him with a ray): D switches his rifle to its second fire mode, D again back.
		UnityEngine.Object.FindObjectOfType<InputHandler>().SelectUnit(ash);
		EditorDriving.Hold(KeyCode.D, 1);
		Assert.Equal(1, ash.activeWeaponController.GetCurrentModeIndex());
		EditorDriving.Hold(KeyCode.D, 1);
		Assert.Equal(0, ash.activeWeaponController.GetCurrentModeIndex());
		// I opens his inventory; his spare rounds' row is dragged off the windows, to the floor, and the amount dialog's OK
		// drops all of them: they lie on the ground.
		EditorDriving.Hold(KeyCode.I, 1);
		Item spare = ash.inventory.items.Single();
		InventoryListElement row = gui.gameGUI.GetComponentsInChildren<InventoryListElement>().Single(r => r.item == spare);
		row.OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(null));
		row.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null));
		gui.gameGUI.amountDialog.Done();
		StartTests.RunUntil(() => spare.IsDropped(), 300);
		Assert.Empty(ash.inventory.items);
		Assert.True(spare.IsDropped());
		// Brook is sent to them (the handler finds them with a ray) and picks them up onto his own.
		UnitController brook = squad.Single(u => u != ash);
		brook.InteractWithEntity(spare.photonView.viewID, false);
		Func<Item> rounds = () => brook.inventory.items.Single(i => i.itemData.itemType == ItemType.Ammo);
		StartTests.RunUntil(() => rounds().GetAmount() == 20, 600);
		Assert.Equal(20, rounds().GetAmount());

		// The tactical pause (Space): the squad is sent to where the mouse points (the click handler finds the point with a ray),
		// and the click's release draws the orders, the move's line among them; nobody moves until Space ends the pause, then
		// they walk there.
		Vector3 before = ash.transform.position;
		string log = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Hold(KeyCode.Space, 1);
			InputHandler.MoveSelectedUnits(new Vector3(24f, 0f, 10f), squad, false);
			EditorDriving.Click();
			EngineLoop.Run(30);
		});
		Assert.Equal(0f, Time.timeScale);
		// A line for each unit sent, in the world (beside the screen's template).
		Assert.Equal(squad.Count, UnityEngine.Object.FindObjectsOfType<CurveLineRenderer>().Count(l => l.transform.parent == null));
		Assert.Equal(before, ash.transform.position);
		Assert.DoesNotMatch("Error|Exception", log);
		EditorDriving.Hold(KeyCode.Space, 1);
		StartTests.RunUntil(() => Vector3.Distance(ash.transform.position, new Vector3(24f, 0f, 10f)) < 1.5f, 300);
		Assert.InRange(Vector3.Distance(ash.transform.position, new Vector3(24f, 0f, 10f)), 0f, 1.5f);
		// Near it, each side sees the other.
		Assert.True(LOSManager.GetInstance().CanUnitSeeTarget(ash.photonView.viewID, raider.photonView.viewID));
		Assert.True(LOSManager.GetInstance().CanUnitSeeTarget(raider.photonView.viewID, ash.photonView.viewID));
		Assert.True(raider.IsVisible());

		// Paused again, Ash fires at the raider where the mouse points, and Brook, in the medicine use mode, uses his medkit on
		// Ash, wounded, where the mouse points (the click handlers find them with a ray): the click's release draws an attack
		// line to the raider and the medkit's icon. Space ends the pause: the shot is resolved and the medkit used.
		ash.charInfo.status.currentHealth = 90f;
		Item medkit = brook.inventory.items.Single(i => i.itemData.assetID == 0x00040201);
		log = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Hold(KeyCode.Space, 1);
			ash.ShootEntity(raider.photonView.viewID);
			brook.UseSkill((int)Skill.Medicine, medkit.photonView.viewID, ash.photonView.viewID, Vector3.zero);
			EditorDriving.Click();
			EngineLoop.Run(30);
		});
		Assert.Equal(raider.transform.position, UnityEngine.Object.FindObjectsOfType<LineRenderer>().Single(l => l.transform.parent == null).GetPosition(1));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<MeshRenderer>(), m => m.sharedMaterial != null && m.sharedMaterial.mainTexture == gui.gameGUI.skill_Medicine_Icon);
		Assert.DoesNotMatch("Error|Exception", log);
		EditorDriving.Hold(KeyCode.Space, 1);
		StartTests.RunUntil(() => ash.activeWeaponController.GetAmmoCount() < 10 && raider.charInfo.status.currentHealth < 100f, 600);
		Assert.Equal(9, ash.activeWeaponController.GetAmmoCount());
		Assert.InRange(raider.charInfo.status.currentHealth, 0f, 99f);
		StartTests.RunUntil(() => medkit.GetRemainingUses() < 10f, 600);
		Assert.InRange(medkit.GetRemainingUses(), 0f, 9.99f);
		// The computer's raider has turned to the squad.
		Assert.InRange(Vector3.Angle(raider.transform.forward, ash.transform.position - raider.transform.position), 0f, 20f);

		// The defenders are wiped out: the round is over, and the one round of the match with it.
		StartTests.RunUntil(() => match.currentState == GameState.RoundOver, 1200);
		Assert.False(raider.IsAlive());
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.scoreScreen, 1200);
		Assert.Equal(GUIManager.GUIScreen.scoreScreen, gui.GetCurrentScreen());
		// Each team's rows: name, score, kills and deaths.
		var board = gui.scoreGUI.GetComponentsInChildren<PostGameScoreListTeamElement>().Select(t => (t.teamNameLabel.text,
			string.Join(", ", t.GetComponentsInChildren<PostGameScoreListPlayerElement>().Where(p => p.playerNameLabel.text != "")
				.Select(p => p.playerNameLabel.text + " " + p.scoreLabel.text + "/" + p.killsLabel.text + "/" + p.deathsLabel.text))));
		int score = ScoreScreenUI.GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).score;
		string me = Texts.GetText("UI.Room.HostLabel") + "Tester";
		Assert.Equal(new[] { ("Attackers", me + " " + score + "/1/"), ("Defenders", Texts.GetText("UI.Generic.ComputerPlayerName") + " //1") }, board);
		Assert.True(score > 0);
		// Signed in to Steam, the match's score is the player's progress towards the next rank.
		EngineLoop.Step();
		Assert.Equal(score, (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Progression));

		// Done leaves the score screen for the solo mission screen.
		gui.scoreGUI.DonePressed();
		EngineLoop.Step();
		Assert.Equal(GUIManager.GUIScreen.soloMission, gui.GetCurrentScreen());
	}

	[Fact]
	public void TheMapSelectorHandsTheChosenMapToTheRoom()
	{
		// The host's last map is remembered for the next room, in the player prefs that outlive a test: Crossing takes the
		// id of the other tests' co-op map, so that their rooms find a map under it.
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Outpost", 6, GameStyleID.Cooperative),
			Content.Map("Crossing", 7, GameStyleID.LastTeamStanding)));
		LobbyTests.Host(gui, "Room", "", "4", false);
		MapSelectorUI selector = gui.mapselection;

		// The room's map button opens the selector; its mode toggle lists that mode's maps.
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapSelection);
		selector.SetModeFilter((int)GameStyleID.LastTeamStanding);
		EngineLoop.Step();
		MapListElement[] rows = selector.mapListParent.GetComponentsInChildren<MapListElement>();
		Assert.Equal(new[] { "Crossing" }, rows.Select(r => r.mapData.name));
		selector.SelectMap(rows[0]);
		selector.DonePressed();
		EngineLoop.Run(2);

		Assert.Equal(GUIManager.GUIScreen.room, gui.GetCurrentScreen());
		GameManager game = GameManager.GetInstance();
		Assert.Equal((7UL, "Crossing", GameStyleID.LastTeamStanding), (game.currentMapId, game.GetCurrentMapData().name, game.GetServerConfig().gameStyle));
		Assert.Equal("Crossing", PhotonNetwork.room.CustomProperties["mapName"]);
	}

	[Fact]
	public void BotsPlayARoundWithPremadeSquads()
	{
		Vector3 ours = new Vector3(10f, 0f, 10f), theirs = new Vector3(40f, 0f, 40f), reinforcements = new Vector3(45f, 0f, 20f);
		// The second team's wave system sends one raider, from its wave spawn point, as the round starts; a script event
		// shows the objective to stop it when the wave starts.
		CharacterData raider = new CharacterData { name = "Raider" };
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Outpost", 7, GameStyleID.Cooperative,
			Content.Place("Entities/Misc/SpawnPoint", ours, 0), Content.Place("Entities/Misc/SpawnPoint", theirs, 1),
			Content.Place("Entities/Misc/SpawnPoint", reinforcements, 1, e => ((SpawnPoint)e).type = SpawnPoint.SpawnType.Wave),
			map => map.characterDefinitions.Add(raider),
			map => map.objectives.Add(new Objective { objectiveID = "StopThem", state = ObjectiveState.Disabled }),
			Content.Place("Entities/Misc/ScriptEvent", new Vector3(20f, 0f, 20f), -1, e =>
			{
				ScriptEvent script = (ScriptEvent)e;
				script.triggerType = ScriptTriggerType.WaveStarted;
				script.triggerTagName = "Reinforcements";
				script.responses = new List<ScriptEventResponse> { new ScriptEventResponse { responseType = ScriptResponseType.UpdateObjective,
					responseTargetID = "StopThem", responseObjectiveState = ObjectiveState.Enabled } };
			}),
			map => map.wavesystems.Add(new WaveSystem { name = "Reinforcements", team = 1, autoStart = true,
				waves = { new Wave { entities = { new WaveEntityRef { entityID = raider.guid, AIBehaviorName = "Defender_AI" } } } } }))));
		Content.Barracks(new CharacterData { name = "Ash" });
		Content.Premade(new CharacterData { name = "Rook" });
		LobbyTests.Host(gui, "Room", "", "4", false);
		RoomUI room = gui.room;

		// Two players, one of them a bot; ready starts the match, and the squad picker waits for the host's squad.
		room.SetBotCount("2");
		room.ToggleReady();
		PickSquad(gui, "Ash");
		GameManager match = GameManager.GetInstance();
		StartTests.RunUntil(() => match.currentState == GameState.Running, 900);

		Assert.Equal((GUIManager.GUIScreen.ingame, 100f), (gui.GetCurrentScreen(), LoadingScreenUI.progress));
		PlayerInfo bot = match.GetAllPlayerInfo().Single(p => p.isBot);
		Assert.All(bot.characters, c => Assert.Equal("Rook", c.name));
		UnitController[] premades = bot.units.Where(u => u.charInfo.name == "Rook").ToArray();
		Assert.Equal(match.GetServerConfig().squadSize, premades.Length);
		Assert.All(premades, u => Assert.InRange(Vector3.Distance(u.transform.position, theirs), 0f, 3f));
		UnitController mine = match.FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Ash", mine.charInfo.name);
		Assert.InRange(Vector3.Distance(mine.transform.position, ours), 0f, 3f);

		// The wave comes, from its spawn point, and the script event has shown the objective.
		StartTests.RunUntil(() => bot.units.Any(u => u.charInfo.name == "Raider"), 300);
		Assert.Equal(ObjectiveState.Enabled, match.FindObjectiveByID("StopThem").state);
		Assert.InRange(Vector3.Distance(bot.units.Single(u => u.charInfo.name == "Raider").transform.position, reinforcements), 0f, 3f);
	}

	[Fact]
	public void TheEditorsPlayTestRunsTheEditedMapAndReturnsToIt()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.Barracks(new CharacterData { name = "Ash" });
		// The play test brings bots, who pick premades.
		Content.Premade(new CharacterData { name = "Rook" });
		MapEditorGUI editor = gui.mapEditor;
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);
		StartTests.RunUntil(() => gui.currentScreen == (AbstractUIScreen)editor, 300);
		EditorDriving.Press("Start a new map");
		StartTests.RunUntil(() => gui.currentScreen == (AbstractUIScreen)editor, 300);

		// A spawn point where the mouse points; selected (the handler finds it with a ray), it is given to the first team.
		EditorDriving.Press("Spawn");
		EditorDriving.Press("+");
		EditorDriving.Click();
		EditorDriving.Hold(KeyCode.Escape, 1);
		SpawnPoint spawn = UnityEngine.Object.FindObjectOfType<SpawnPoint>();
		typeof(MapEditorGUI).GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(GameObject), typeof(bool), typeof(bool) }, null)
			.Invoke(editor, new object[] { spawn.gameObject, false, false });
		EditorDriving.Press("None");
		EditorDriving.Hold(KeyCode.Escape, 1);
		// The play test panel: the player joins the first team too.
		EditorDriving.Press("Play");
		EditorDriving.Press("None");
		EditorDriving.Press("PlayTest map");
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.squadPicker, 600);
		PickSquad(gui, "Ash");
		StartTests.RunUntil(() => GameManager.GetInstance().currentState == GameState.Running, 900);

		Assert.True(GameManager.editorPlayTest);
		Assert.Equal((GUIManager.GUIScreen.ingame, 100f), (gui.GetCurrentScreen(), LoadingScreenUI.progress));
		UnitController mine = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Ash", mine.charInfo.name);
		Assert.InRange(Vector3.Distance(mine.transform.position, spawn.transform.position), 0f, 3f);

		// The in-game menu's return to the editor, confirmed: the edited map is open again.
		gui.gameGUI.ReturnToEditor();
		gui.popupMessageUI.Close(true);
		StartTests.RunUntil(() => gui.currentScreen == (AbstractUIScreen)editor, 600);
		EngineLoop.Step();

		Assert.Same(editor, gui.currentScreen);
		Assert.False(GameManager.editorPlayTest);
		Assert.Equal(0, UnityEngine.Object.FindObjectOfType<SpawnPoint>().team);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<UnitController>());
	}

	[Fact]
	public void ThePDAKeepsUpdatingWhenTheFallenUnitLeavesTheSelection()
	{
		// Ash, selected; beside him a raider of the computer's with a rifle, idle until its player orders it.
		UnitController ash = MatchTriggerTests.PlaySolo(new CharacterData(),
			() => Content.Rifle(0x00040101, 0x00040102),
			map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider", hand1Ref = new ItemRef(0x00040101, 1), hand1AmmoRef = new ItemRef(0x00040102, 10) }, new Vector3(16f, 0f, 10f), 1, "Idle"));
		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		InputHandler input = GUIManager.GetInstance().GetInputHandler();
		GameUI ui = GUIManager.GetInstance().gameGUI;
		Assert.Equal(new[] { ash }, input.GetSelectedUnits());

		// The raider fires at Ash, as its player orders, until he falls (the round is lost).
		for (int shot = 0; shot < 10 && ash.IsAlive(); shot++)
		{
			float fired = raider.activeWeaponController.lastShotTime;
			raider.ShootEntity(ash.photonView.viewID);
			StartTests.RunUntil(() => raider.activeWeaponController.lastShotTime != fired, 300);
			EngineLoop.Run(30);
		}
		Assert.False(ash.IsAlive());
		// Right away Tab opens the PDA on its map page. While it is open the fallen Ash leaves the selection, with no one
		// left to pick; then the PDA's tasks tab is pressed (its button opens page 3).
		string log = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Hold(KeyCode.Tab, 1);
			StartTests.RunUntil(() => input.GetSelectedUnits().Count == 0, 300);
			ui.OpenPDA(3);
			EngineLoop.Run(5);
		});

		Assert.Empty(input.GetSelectedUnits());
		Assert.True(ui.pdaWindow.activeSelf);
		Assert.Equal((false, true), (ui.pdaMapButton.isOn, ui.pdaTasksButton.isOn));
		Assert.DoesNotMatch("Error|Exception", log);
		// Tab closes the PDA again.
		EditorDriving.Hold(KeyCode.Tab, 1);
		Assert.False(ui.pdaWindow.activeSelf);
	}
}
