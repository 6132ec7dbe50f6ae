using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RecruitMasterTests
{
	// Runs frames until the condition holds, at most the given number.
	static void RunUntil(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) EngineLoop.Step();
	}

	[Fact]
	public void TheRecruitMasterOffersTheBarracksAndARecruitJoinsTheSquad()
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialCampaign("LastRessort", 1, "Landing"));
		Content.Rifle(0x00040101, 0x00040102);
		gui.spMenu.StartMainCmpaign();
		RunUntil(() => gui.GetCurrentScreen() == GUIManager.GUIScreen.ingame, 600);
		GameManager match = GameManager.GetInstance();
		PlayerInfo me = match.FindPlayerInfo(PhotonNetwork.player);
		UnitController lead = me.units.Single();
		UnitController master = UnityEngine.Object.FindObjectsOfType<UnitController>().Single(u => u.isRecruitMaster);

		// The lead is sent to talk to the recruit master (the click handler finds it with a ray): the window opens.
		lead.InteractWithEntity(master.photonView.viewID, false);
		RecruitMasterUI window = gui.gameGUI.recruitMasterWindow;
		RunUntil(() => window.gameObject.activeSelf, 300);
		Assert.True(window.gameObject.activeSelf);
		EngineLoop.Step();
		RecruitListElement[] roster = window.charListParent.GetComponentsInChildren<RecruitListElement>();
		Assert.Equal(new[] { "Fox", "Wren" }, roster.Select(r => r.characterData.name));

		// A double click on a recruit's row adds it to the squad; Done brings it in.
		window.SetSelectedCharacter(roster[1]);
		window.SetSelectedCharacter(roster[1]);
		window.DonePressed();
		EngineLoop.Run(5);

		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(new[] { "Lead", "Wren" }, me.characters.Select(c => c.name));
		Assert.Equal(new[] { "Lead", "Wren" }, me.units.Select(u => u.charInfo.name));
		Assert.InRange(Vector3.Distance(me.units[1].transform.position, lead.transform.position), 0f, 3f);
	}
}
