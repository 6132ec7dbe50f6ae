using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// What the engine's trigger messages and overlap queries start in a match: zones, traps, blasts and the flag capture.
public class MatchTriggerTests
{
	// Starts the solo mission "Farmstead", whose defenders are the computer's, with these entities placed and the player's
	// spawn point at (10, 0, 10), with "Ash" in the barracks and the items that items hands in; returns Ash once the match runs.
	internal static UnitController PlaySolo(CharacterData ash, System.Action items, params System.Action<MapData>[] placed)
	{
		return PlaySolo(new[] { ash }, items, placed);
	}

	// The same, with the squad of these characters (the first one "Ash"), all in the barracks.
	internal static UnitController PlaySolo(CharacterData[] squad, System.Action items, params System.Action<MapData>[] placed)
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Farmstead", 8, GameStyleID.SoloMission,
			new System.Action<MapData>[] { map => map.teams[1].addAIWhenEmpty = true, Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0) }.Concat(placed).ToArray())));
		if (items != null) items();
		squad[0].name = "Ash";
		Content.Barracks(squad);
		gui.SetCurrentScreen(GUIManager.GUIScreen.soloMission);
		EngineLoop.Step();
		gui.solo.SelectMap(gui.solo.mapListParent.GetComponentsInChildren<MapListElement>().Single());
		EngineLoop.Step();
		gui.solo.StartGame();
		MatchTests.PickSquad(gui, squad.Select(c => c.name).ToArray());
		StartTests.RunUntil(() => GameManager.GetInstance() != null && GameManager.GetInstance().currentState == GameState.Running, 900);
		return GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single(u => u.charInfo.name == "Ash");
	}

	[Fact]
	public void AUnitWalkingIntoAZoneFiresItsScriptEvent()
	{
		// A zone tagged "Gate", and a script event that shows an objective when a unit enters it.
		UnitController ash = PlaySolo(new CharacterData(), null,
			map => map.objectives.Add(new Objective { objectiveID = "PastTheGate", state = ObjectiveState.Disabled }),
			Content.Place("Entities/Misc/GenericZone", new Vector3(20f, 0f, 10f), -1, e => { e.tagName = "Gate"; ((GenericZone)e).SetSize(new Vector3(4f, 2f, 4f)); }),
			Content.Place("Entities/Misc/ScriptEvent", new Vector3(20f, 0f, 20f), -1, e =>
			{
				ScriptEvent script = (ScriptEvent)e;
				script.triggerType = ScriptTriggerType.ZoneEnterEvent;
				script.triggerTagName = "Gate";
				script.responses = new List<ScriptEventResponse> { new ScriptEventResponse { responseType = ScriptResponseType.UpdateObjective,
					responseTargetID = "PastTheGate", responseObjectiveState = ObjectiveState.Enabled } };
			}));
		GameManager match = GameManager.GetInstance();
		EngineLoop.Run(10);
		Assert.Equal(ObjectiveState.Disabled, match.FindObjectiveByID("PastTheGate").state);

		// Ash is sent into the zone (the handler finds the point with a ray).
		InputHandler.MoveSelectedUnits(new Vector3(20f, 0f, 10f), new List<UnitController> { ash }, false);
		StartTests.RunUntil(() => match.FindObjectiveByID("PastTheGate").state == ObjectiveState.Enabled, 600);

		Assert.Equal(ObjectiveState.Enabled, match.FindObjectiveByID("PastTheGate").state);
		Assert.InRange(Vector3.Distance(ash.transform.position, new Vector3(20f, 0f, 10f)), 0f, 3f);
	}

	[Fact]
	public void APlantedMineGoesOffWhenAnEnemyWalksOntoIt()
	{
		// Planting is a roll of the trap skill that can fail (and the mine goes off), so Ash carries three.
		UnitController ash = PlaySolo(new CharacterData { armorRef = new ItemRef(0x00040402, 1), itemRefs = { new ItemRef(0x00040401, 1), new ItemRef(0x00040401, 1), new ItemRef(0x00040401, 1) } },
			() => Content.Mine(0x00040401),
			map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider" }, new Vector3(30f, 0f, 14f), 1, "Idle"));
		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		System.Func<Item> planted = () => UnityEngine.Object.FindObjectsOfType<Item>().FirstOrDefault(i => i.IsTrapActive());

		// The traps key offers a mine; a click on the ground plants it there and ends the use mode (the handler finds the point with a
		// ray), so that the key offers a mine again for the next try.
		for (int tries = 0; tries < 3 && planted() == null; tries++)
		{
			EditorDriving.Hold(KeyCode.Alpha3, 1);
			Item mine = GUIManager.GetInstance().GetInputHandler().GetUsedItem();
			Assert.Equal(0x00040401, mine.itemData.assetID);
			ash.UseSkill((int)Skill.Traps, mine.photonView.viewID, 0, new Vector3(20f, 0f, 14f));
			GUIManager.GetInstance().GetInputHandler().StopUseMode();
			StartTests.RunUntil(() => planted() != null || mine == null, 900);
		}
		InputHandler.MoveSelectedUnits(new Vector3(10f, 0f, 10f), new List<UnitController> { ash }, false);
		EngineLoop.Run(120);
		Assert.NotNull(planted());
		Assert.Equal(100f, raider.charInfo.status.currentHealth);

		// The raider is sent across it, as its player would send it.
		InputHandler.MoveSelectedUnits(new Vector3(14f, 0f, 14f), new List<UnitController> { raider }, false);
		StartTests.RunUntil(() => raider.charInfo.status.currentHealth < 100f, 900);

		Assert.InRange(raider.charInfo.status.currentHealth, 0f, 99f);
		Assert.Null(planted());
	}

	[Fact]
	public void AFlagCarriedHomeIsCapturedAndWinsTheRound()
	{
		// Each team's flag stands by its spawn point.
		GUIManager gui = StartTests.StartGame("Tester", () =>
		{
			Content.Flag(0x00030201);
			// The host's default needs a co-op map.
			Content.OfficialMaps(Content.Map("Outpost", 6, GameStyleID.Cooperative), Content.Map("Canyon", 7, GameStyleID.CaptureTheGas,
				Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0), Content.Place("Entities/Misc/SpawnPoint", new Vector3(40f, 0f, 40f), 1),
				Content.Place("Entities/Test/Flag", new Vector3(12f, 0f, 14f), 0), Content.Place("Entities/Test/Flag", new Vector3(24f, 0f, 10f), 1)));
		});
		Content.Barracks(new CharacterData { name = "Ash" });
		// The room opens on the map last hosted, Outpost; Canyon, picked, brings its settings (a respawn time) as it loads.
		PlayerPrefs.SetString("LastHostedMap", "6");
		LobbyTests.Host(gui, "Room", "", "4", false);
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapSelection);
		gui.mapselection.SetModeFilter((int)GameStyleID.CaptureTheGas);
		EngineLoop.Step();
		gui.mapselection.SelectMap(gui.mapselection.mapListParent.GetComponentsInChildren<MapListElement>().Single());
		gui.mapselection.DonePressed();
		EngineLoop.Run(2);
		// No bots: the player alone.
		gui.room.SetBotCount("0");
		gui.room.ToggleReady();
		MatchTests.PickSquad(gui, "Ash");
		GameManager match = GameManager.GetInstance();
		StartTests.RunUntil(() => match.currentState == GameState.Running, 900);
		UnitController ash = match.FindPlayerInfo(PhotonNetwork.player).units.Single();
		CTF_Flag[] flags = UnityEngine.Object.FindObjectsOfType<CTF_Flag>().OrderBy(f => f.team).ToArray();

		// Ash takes the enemy flag (the handler finds it with a ray) ...
		ash.InteractWithEntity(flags[1].photonView.viewID, false);
		StartTests.RunUntil(() => ash.inventory.carriedFlag != null, 600);
		Assert.Same(flags[1], ash.inventory.carriedFlag);
		// ... and carries it to the own flag (the handler finds the point with a ray).
		InputHandler.MoveSelectedUnits(new Vector3(12f, 0f, 14f), new List<UnitController> { ash }, false);
		StartTests.RunUntil(() => match.currentState != GameState.Running, 600);

		Assert.Equal(GameState.RoundOver, match.currentState);
		Assert.Null(ash.inventory.carriedFlag);
		Assert.Equal(AssetDB.GetInstance().balanceData.progressionBalance.scoreRewardObjective, match.FindPlayerInfo(PhotonNetwork.player).score);
	}

	[Fact]
	public void AGrenadeThrownBetweenTwoEnemiesHarmsBoth()
	{
		UnitController ash = PlaySolo(new CharacterData { itemRefs = { new ItemRef(0x00040501, 1) } }, () => Content.Grenade(0x00040501),
			map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Raider" }, new Vector3(18f, 0f, 13f), 1, "Idle"), Content.Unit(new CharacterData { name = "Scout" }, new Vector3(18f, 0f, 15f), 1, "Idle"));
		List<UnitController> raiders = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units;

		// The thrown weapons key offers the grenade; a click on the ground throws it there (the handler finds the point with a ray).
		EditorDriving.Hold(KeyCode.Alpha2, 1);
		Item grenade = GUIManager.GetInstance().GetInputHandler().GetUsedItem();
		Assert.Equal(0x00040501, grenade.itemData.assetID);
		ash.UseSkill((int)Skill.ThrownWeapons, grenade.photonView.viewID, 0, new Vector3(18f, 0f, 14f) + Vector3.up * 0.1f);
		StartTests.RunUntil(() => raiders.All(r => r.charInfo.status.currentHealth < 100f), 900);

		Assert.Equal(2, raiders.Count(r => r.charInfo.status.currentHealth < 100f));
	}
}
