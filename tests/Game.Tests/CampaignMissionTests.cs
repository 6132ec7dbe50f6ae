using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignMissionTests
{
	// Starts the game signed in with the official campaign "LastRessort" of these missions handed in, presses the single
	// player menu's campaign button and runs frames until the first mission plays; returns the lead.
	internal static UnitController PlayFirstMission(params string[] missions)
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialCampaign("LastRessort", 1, missions));
		// The lead's rifle.
		Content.Rifle(0x00040101, 0x00040102);
		gui.spMenu.StartMainCmpaign();
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		return GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single();
	}

	[Fact]
	public void StartingTheCampaignPlaysItsFirstMission()
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialCampaign("LastRessort", 1, "Landing", "Depot"));
		// The lead's rifle.
		Content.Rifle(0x00040101, 0x00040102);
		CampaignSelectorUI selector = gui.campaign;
		string errors = StartTests.ErrorsWhile(() =>
		{
			// The main menu's single player button, the SP menu's solo missions button and the solo screen's back button first.
			gui.mainMenu.ChangePage((int)GUIManager.GUIScreen.SPMenu);
			gui.spMenu.ChangePage((int)GUIManager.GUIScreen.soloMission);
			EngineLoop.Step();
			gui.SetCurrentScreen(GUIManager.GUIScreen.SPMenu);
			EngineLoop.Step();
			gui.spMenu.OpenCampaignSelector();
			EngineLoop.Step();
			selector.SelectMap(selector.mapListParent.GetComponentsInChildren<MapListElement>().Single());
			EngineLoop.Run(2);

			// The selector's start button.
			selector.StartGame();
			StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		});

		Assert.DoesNotContain("Error: ", errors);
		Assert.DoesNotContain("Exception: ", errors);
		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		GameManager match = GameManager.GetInstance();
		Assert.Equal("Landing", match.GetCurrentMapData().name);
		UnitController lead = match.FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Lead", lead.charInfo.name);
		Assert.InRange(Vector3.Distance(lead.transform.position, new Vector3(10f, 0f, 10f)), 0f, 3f);
		Assert.Equal(GameState.Running, match.currentState);
	}
}
