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

	// Picks the open campaign selector's one campaign and presses its start button; runs frames until the mission plays.
	internal static void StartFromSelector(GUIManager gui)
	{
		CampaignSelectorUI selector = gui.campaign;
		selector.SelectMap(selector.mapListParent.GetComponentsInChildren<MapListElement>().Single());
		EngineLoop.Run(2);
		selector.StartGame();
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
	}

	[Fact]
	public void StartingTheCampaignPlaysItsFirstMission()
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialCampaign("LastRessort", 1, "Landing", "Depot"));
		// The lead's rifle.
		Content.Rifle(0x00040101, 0x00040102);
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
			StartFromSelector(gui);
		});

		Assert.DoesNotMatch("Error|Exception", errors);
		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		GameManager match = GameManager.GetInstance();
		Assert.Equal("Landing", match.GetCurrentMapData().name);
		UnitController lead = match.FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Lead", lead.charInfo.name);
		Assert.InRange(Vector3.Distance(lead.transform.position, new Vector3(10f, 0f, 10f)), 0f, 3f);
		Assert.Equal(GameState.Running, match.currentState);
	}

	[Fact]
	public void AfterReturningToTheMenuACampaignStartsFromTheSelector()
	{
		PlayFirstMission("Landing");
		GUIManager gui = GUIManager.GetInstance();
		string errors = StartTests.ErrorsWhile(() =>
		{
			// The in-game menu's "Return to menu", confirmed.
			gui.gameGUI.ReturnToMenu();
			gui.popupMessageUI.Close(true);
			StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.campaignSelector, 600);
			EngineLoop.Step();
			StartFromSelector(gui);
		});

		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		Assert.Equal("Landing", GameManager.GetInstance().GetCurrentMapData().name);
		Assert.DoesNotMatch("Error|Exception", errors);
	}
}
