using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DevConsoleTests
{
	[Fact]
	public void InAnEditorPlayTestTheDevConsoleSwitchesTheDebugViewsAndSetsTheRank()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		// A co-op map of the player's with a spawn point, a neutral computer guard and a wave system of guards, and a character
		// on disk.
		CharacterData guard = new CharacterData { name = "Guard" };
		Content.MyMap("Range", map =>
			{
				map.supportedGameStyle = GameStyleID.Cooperative;
				map.wavesystems.Add(new WaveSystem { name = "Patrol", waves = { new Wave { entities = { new WaveEntityRef { entityID = guard.guid } } } } });
				map.teams[1].addAIWhenEmpty = true;
				map.teams[0].teamRelations[1] = map.teams[1].teamRelations[0] = 0;
			},
			Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0),
			Content.Unit(guard, new Vector3(30f, 0f, 30f), 1));
		CharacterData tester = new CharacterData { name = "Scout" };
		tester.SetNewCharDefaults();
		CharacterData.SaveCharacterToDisk(tester);

		// The map editor opens the map and play tests it.
		gui.SetCurrentScreen(GUIManager.GUIScreen.mapEditor);
		StartTests.RunUntil(() => gui.currentScreen == (AbstractUIScreen)gui.mapEditor, 300);
		EditorDriving.Press("Open");
		EditorDriving.Press("Range");
		EditorDriving.Press("OK");
		StartTests.RunUntil(() => gui.mapEditor.editedMap != null && gui.mapEditor.editedMap.name == "Range" && gui.currentScreen == (AbstractUIScreen)gui.mapEditor, 300);
		EditorDriving.Press("Play");
		EditorDriving.Press("PlayTest map");
		BarracksUI picker = gui.barracks;
		Func<CharListElement> scout = () => picker.charListParent.GetComponentsInChildren<CharListElement>().FirstOrDefault(r => r.characterData != null && r.characterData.name == "Scout");
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.squadPicker && scout() != null, 600);
		// A double click on the character's row adds it to the squad.
		CharListElement row = scout();
		picker.SetSelectedCharacter(row);
		picker.SetSelectedCharacter(row);
		picker.DonePressed();
		StartTests.RunUntil(() => GameManager.GetInstance().currentState == GameState.Running && gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		Assert.True(GameManager.editorPlayTest);

		// F3 opens the console's panel, whose full form a play test shows; its switches turn the LOS and wave views on, which
		// draw while the squad walks, with no error logged.
		DevConsole console = gui.GetComponent<DevConsole>();
		EditorDriving.Hold(KeyCode.F3, 1);
		Assert.True(console.debugUI);
		string errors = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Press("Debug LOS");
			EditorDriving.Press("Debug Waves");
			// The squad is sent to where the mouse points (the handler finds the point with a ray).
			InputHandler.MoveSelectedUnits(new Vector3(16f, 0f, 10f), GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units, false);
			EngineLoop.Run(30);
		});
		Assert.True(console.debugLOS);
		Assert.True(console.debugWaves);
		Assert.Equal("", errors);

		// The rank buttons set the player's rank in the Steam stats and the player's Photon properties.
		EditorDriving.Press("Set rank 5");
		Assert.Equal(4, (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank));
		Assert.Equal(4, PhotonNetwork.player.CustomProperties["Rank"]);
		Assert.Equal(GameState.Running, GameManager.GetInstance().currentState);
	}
}
