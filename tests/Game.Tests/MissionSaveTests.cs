using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionSaveTests
{
	[Fact]
	public void AMissionSavedMidwayIsListedAndLoadsBackWithItsUnitsWhereTheyStood()
	{
		UnitController lead = CampaignMissionTests.PlayFirstMission("Landing");
		GUIManager gui = GUIManager.GetInstance();
		Vector3 saved = lead.transform.position;
		SaveLoadWindow window = gui.saveLoadWindow;

		// The in-game menu's save button; a name typed in the new save slot, then its save button.
		gui.OpenSaveLoadWindow();
		Assert.True(window.newSaveSlot.activeSelf);
		window.newSaveName.text = "Landing zone";
		window.CreateNewSave();
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 60);
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(MapCache.SAVEDATAFOLDER, "Landing zone.save")));

		// The lead walks on (the move handler finds the point with a ray).
		InputHandler.MoveSelectedUnits(new Vector3(20f, 0f, 10f), new List<UnitController> { lead }, false);
		StartTests.RunUntil(() => Vector3.Distance(lead.transform.position, saved) > 5f, 300);

		// Saving again under the same name asks first; no keeps the save.
		gui.OpenSaveLoadWindow();
		window.newSaveName.text = "Landing zone";
		window.CreateNewSave();
		Assert.True(gui.popupMessageUI.gameObject.activeSelf);
		Assert.Equal(Texts.GetText("UI.SPMenu.OverwriteConfirmation"), gui.popupMessageUI.genericTextMessageLabel.text);
		gui.popupMessageUI.Close(false);

		// The save is listed with the others; its row's load button loads it back into the mission.
		SaveListElement row = window.GetComponentsInChildren<SaveListElement>().Single(r => r.data.name == "Landing zone");
		Assert.Equal("Landing / LastRessort", row.missionName.text);
		window.LoadSave(row);
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.loadScreen, 5);
		StartTests.RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);

		Assert.Equal(GUIManager.GUIScreen.ingame, gui.GetCurrentScreen());
		Assert.Equal("Landing", GameManager.GetInstance().GetCurrentMapData().name);
		UnitController back = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single();
		Assert.Equal("Lead", back.charInfo.name);
		Assert.InRange(Vector3.Distance(back.transform.position, saved), 0f, 0.1f);
		// The map's own units are restored too.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<UnitController>(), u => u.isRecruitMaster && u.IsAlive());
		Assert.Equal(GameState.Running, GameManager.GetInstance().currentState);
		Assert.Equal(1f, Time.timeScale);
	}
}
