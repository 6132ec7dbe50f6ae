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

	[Fact]
	public void ASaveHoldingATurretThatTheContentNoLongerListsLoadsFromTheMenuWithoutIt()
	{
		// In the solo mission, Ash builds a turret from his kit (as in build mode; the click's ray is skipped), and the game is saved.
		CharacterData ash = new CharacterData();
		UnitController unit = MatchTriggerTests.PlaySolo(ash, () => ash.itemRefs.Add(new ItemRef(Content.TurretKit(0x00040301, 0x00030101, 0x00040302).assetID, 1)));
		Item kit = unit.inventory.items.Single(i => i.itemData.itemType == ItemType.Buildable);
		GUIManager.GetInstance().GetInputHandler().StartBuildMode(kit);
		EngineLoop.Step();
		Turret preview = Object.FindObjectOfType<Turret>();
		unit.ConstructItem(kit.photonView.viewID, preview.transform.position, preview.transform.rotation, Utilities.GetReachPosition(preview, unit));
		StartTests.RunUntil(() => !unit.inventory.items.Contains(kit), 900);
		GUIManager gui = GUIManager.GetInstance();
		gui.OpenSaveLoadWindow();
		gui.saveLoadWindow.newSaveName.text = "Farm turret";
		gui.saveLoadWindow.CreateNewSave();
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 60);

		// The next start's content holds the mission but no longer the turret; the main menu's load button, then the save's row.
		gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Farmstead", 8, GameStyleID.SoloMission,
			map => map.teams[1].addAIWhenEmpty = true, Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0))));
		string log = StartTests.ErrorsWhile(() =>
		{
			gui.OpenSaveLoadWindow();
			gui.saveLoadWindow.LoadSave(gui.saveLoadWindow.GetComponentsInChildren<SaveListElement>().Single(r => r.data.name == "Farm turret"));
			StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		});

		// The asset database reports the missing turret; the save loads all the same, without it.
		Assert.Matches("Missing Asset ID 00030101", log);
		Assert.DoesNotMatch("Exception", log);
		Assert.Equal((GUIManager.GUIScreen.ingame, "Farmstead", 1f), (gui.GetCurrentScreen(), GameManager.GetInstance().GetCurrentMapData().name, Time.timeScale));
		Assert.Equal("Ash", GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single().charInfo.name);
		Assert.Empty(Object.FindObjectsOfType<Turret>());
	}
}
