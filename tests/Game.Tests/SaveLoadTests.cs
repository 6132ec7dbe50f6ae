using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
	[Fact]
	public void ASaveWhoseMapIsMissingReturnsToTheMainMenuWithTheErrorAndACampaignStartsAfter()
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialCampaign("LastRessort", 1, "Landing"));
		// A save, written by the game's save writer, of an official map that this build doesn't hold.
		SavedServerData server = new SavedServerData { campaignObjectiveStateStorage = new Dictionary<string, int>(), visitedLocations = new List<string>(),
			oldSquadMates = new List<CharacterData>(), currentSquad = new List<CharacterData>(), waveSystemStates = new List<WaveSystemSaveData>(),
			players = new List<PlayerInfo>(), nextSuggestedLocation = "" };
		SaveData save = new SaveData { mapSteamID = 7, serverData = server, entityData = new List<EntitySaveData>() };
		Directory.CreateDirectory(MapCache.SAVEDATAFOLDER);
		Serialization.SerializeSaveDataToFile(save, Path.Combine(MapCache.SAVEDATAFOLDER, "Lost.save"));

		// The load button, then the save row's load button.
		gui.OpenSaveLoadWindow();
		gui.saveLoadWindow.LoadSave(gui.saveLoadWindow.GetComponentsInChildren<SaveListElement>().Single(r => r.data.name == "Lost"));
		EngineLoop.Run(5);

		Assert.Equal(GUIManager.GUIScreen.MainMenu, gui.GetCurrentScreen());
		Assert.True(gui.popupMessageUI.gameObject.activeSelf);
		Assert.StartsWith(Texts.GetText("UI.Generic.MapLoadError"), gui.popupMessageUI.genericTextMessageLabel.text);

		// OK, then the campaign selector's start: the campaign's first mission plays, in running time.
		gui.popupMessageUI.Close(true);
		Content.Rifle(0x00040101, 0x00040102);
		gui.spMenu.OpenCampaignSelector();
		EngineLoop.Step();
		gui.campaign.SelectMap(gui.campaign.mapListParent.GetComponentsInChildren<MapListElement>().Single());
		EngineLoop.Run(2);
		gui.campaign.StartGame();
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		Assert.Equal((GUIManager.GUIScreen.ingame, "Landing", 1f), (gui.GetCurrentScreen(), GameManager.GetInstance().GetCurrentMapData().name, Time.timeScale));
	}
}
