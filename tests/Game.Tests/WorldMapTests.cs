using System.Linq;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
	[Fact]
	public void LeavingAMissionByItsExitZoneOpensTheWorldMapWhoseLocationsStartTheirMissions()
	{
		UnitController lead = CampaignMissionTests.PlayFirstMission("Landing", "Depot");
		GUIManager gui = GUIManager.GetInstance();

		// The lead starts in the mission's exit zone.
		StartTests.RunUntil(() => gui.popupMessageUI.gameObject.activeSelf, 60);
		Assert.Equal(Texts.GetText("UI.InGame.ExitToWorldMapDialog"), gui.popupMessageUI.genericTextMessageLabel.text);
		// The dialog's Yes button.
		gui.popupMessageUI.Close(true);
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.worldMap, 300);

		Assert.Equal(GUIManager.GUIScreen.worldMap, gui.GetCurrentScreen());
		// Leaving wrote the checkpoint.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(MapCache.SAVEDATAFOLDER, "AutoSave.save")));
		WorldMapLocationListElement[] rows = gui.worldMap.GetComponentsInChildren<WorldMapLocationListElement>();
		Assert.Equal(new[] { "Landing site", "Depot site" }, rows.Select(r => r.text.text));

		// A click on the depot's row: the party travels there, and its mission starts.
		rows[1].OnPointerClick(null);
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		GameManager match = GameManager.GetInstance();
		Assert.Equal("Depot", match.GetCurrentMapData().name);
		Assert.Equal(new[] { "Lead" }, match.FindPlayerInfo(PhotonNetwork.player).units.Select(u => u.charInfo.name));
		Assert.Contains("Landing", match.visitedLocations);
	}
}
