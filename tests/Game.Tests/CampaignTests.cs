/*
 * Checks the campaign selector reached from the single player menu. The game is started with two
 * official campaigns. The test checks that the selector lists one row per campaign, that choosing
 * a row loads that campaign's first mission and location names into the game manager, and that
 * stepping the difficulty down by one sets both the server config and the selector's label.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests
{
	[Fact]
	public void TheSelectorListsTheCampaignsAndShowsTheFirstMissionOfTheChosenOne()
	{
		GUIManager gui = StartTests.StartGame("Tester", delegate
		{
			Content.OfficialCampaign("LastRessort", 1, "Landing", "Depot");
			Content.OfficialCampaign("Crossing", 2, "Bridge");
		});
		gui.spMenu.OpenCampaignSelector();
		EngineLoop.Step();
		CampaignSelectorUI selector = gui.campaign;
		MapListElement[] rows = selector.mapListParent.GetComponentsInChildren<MapListElement>();
		// The names are sorted before comparing, so the check does not depend on the order of the
		// rows.
		Assert.Equal(new[] { "Crossing", "LastRessort" }, rows.Select(r => r.mapName.text).OrderBy(n => n));

		// A row's button selects its campaign; the game manager then reads the campaign and its first mission.
		selector.SelectMap(rows.Single(r => r.mapData.name == "LastRessort"));
		EngineLoop.Run(2);
		GameManager game = GameManager.GetInstance();
		Assert.Equal("Landing", game.GetCurrentMapData().name);
		Assert.Equal(new[] { "Landing site", "Depot site" }, game.GetCurrentMapData().campaignData.locations.Select(l => l.locationName));
		Assert.Equal("LastRessort", selector.mapName.text);

		selector.RollDifficultyModifier(-1);
		EngineLoop.Step();
		Assert.Equal(ServerConfig.DifficultyModifier.easy, game.GetServerConfig().difficultyModifier);
		// The label shows the localized text for the modifier in upper case, so it is compared
		// with that text rather than with a fixed string.
		Assert.Equal(Texts.GetText("UI.Generic.BotDifficultyModifier.easy").ToUpper(), selector.difficulty.text);
	}
}
