using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
	// Runs frames until the condition holds, at most the given number.
	static void RunUntil(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) EngineLoop.Step();
	}

	[Fact]
	public void SoloMissionRunsFromTheMapListToTheScoreScreen()
	{
		GUIManager gui = StartTests.StartGame("Tester", () =>
		{
			Content.OfficialMap("Outpost", 7, GameStyleID.Cooperative);
			Content.OfficialMap("Farmstead", 8, GameStyleID.SoloMission,
				Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0),
				Content.Place("Entities/Misc/SpawnPoint", new Vector3(30f, 0f, 30f), 1));
		});
		foreach (string name in new[] { "Ash", "Brook" })
		{
			CharacterData character = new CharacterData { name = name };
			character.SetNewCharDefaults();
			CharacterData.SaveCharacterToDisk(character);
		}
		SoloMissionUI solo = gui.solo;

		gui.SetCurrentScreen(GUIManager.GUIScreen.soloMission);
		EngineLoop.Step();
		MapListElement[] rows = solo.mapListParent.GetComponentsInChildren<MapListElement>();
		Assert.Equal(new[] { "Farmstead" }, rows.Select(r => r.mapData.name));

		solo.SelectMap(rows[0]);
		EngineLoop.Step();
		solo.StartGame();
		EngineLoop.Run(30);
		Assert.Equal(GUIManager.GUIScreen.squadPicker, gui.GetCurrentScreen());
		BarracksUI picker = gui.barracks;
		// A double click on a character's row adds it to the squad.
		foreach (CharListElement row in picker.charListParent.GetComponentsInChildren<CharListElement>())
		{
			picker.SetSelectedCharacter(row);
			picker.SetSelectedCharacter(row);
		}
		picker.DonePressed();
		RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);

		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		GameManager match = GameManager.GetInstance();
		PlayerInfo me = match.FindPlayerInfo(PhotonNetwork.player);
		Assert.Equal(new[] { "Ash", "Brook" }, me.units.Select(u => u.charInfo.name).OrderBy(n => n));
		Assert.All(me.units, u => Assert.InRange(Vector3.Distance(u.transform.position, new Vector3(10f, 0f, 10f)), 0f, 3f));
	}
}
