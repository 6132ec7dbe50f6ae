using System.Linq;
using UnityEngine;
using Xunit;

public class RecruitMasterTests
{
	[Fact]
	public void TheRecruitMasterOffersTheBarracksAndARecruitJoinsTheSquad()
	{
		UnitController lead = CampaignMissionTests.PlayFirstMission("Landing");
		GUIManager gui = GUIManager.GetInstance();
		PlayerInfo me = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
		UnitController master = UnityEngine.Object.FindObjectsOfType<UnitController>().Single(u => u.isRecruitMaster);

		// The lead is sent to talk to the recruit master (the click handler finds it with a ray): the window opens.
		lead.InteractWithEntity(master.photonView.viewID, false);
		RecruitMasterUI window = gui.gameGUI.recruitMasterWindow;
		StartTests.RunUntil(() => window.gameObject.activeSelf, 300);
		Assert.True(window.gameObject.activeSelf);
		EngineLoop.Step();
		RecruitListElement[] roster = window.charListParent.GetComponentsInChildren<RecruitListElement>();
		Assert.Equal(new[] { "Fox", "Wren" }, roster.Select(r => r.characterData.name));

		// A double click on a recruit's row (unarmed, its hands hold the race's unarmed attack) adds it to the squad, which the
		// squad list shows, with no error logged; Done brings it in.
		string log = StartTests.ErrorsWhile(() =>
		{
			window.SetSelectedCharacter(roster[1]);
			window.SetSelectedCharacter(roster[1]);
			EngineLoop.Step();
		});
		Assert.Equal(new[] { "Lead", "Wren" }, window.squadListParent.GetComponentsInChildren<RecruitListElement>().Select(r => r.characterData.name));
		Assert.DoesNotContain("Exception", log);
		window.DonePressed();
		EngineLoop.Run(5);

		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(new[] { "Lead", "Wren" }, me.characters.Select(c => c.name));
		Assert.Equal(new[] { "Lead", "Wren" }, me.units.Select(u => u.charInfo.name));
		Assert.InRange(Vector3.Distance(me.units[1].transform.position, lead.transform.position), 0f, 3f);
	}

	[Fact]
	public void DismissingTheFirstRecruitKeepsTheLaterOnesCharacterIndex()
	{
		UnitController lead = CampaignMissionTests.PlayFirstMission("Landing");
		RecruitMasterUI window = GUIManager.GetInstance().gameGUI.recruitMasterWindow;
		PlayerInfo me = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
		UnitController master = UnityEngine.Object.FindObjectsOfType<UnitController>().Single(u => u.isRecruitMaster);
		System.Action<Transform, string> doubleClick = (list, name) =>
		{
			RecruitListElement row = list.GetComponentsInChildren<RecruitListElement>().Single(r => r.characterData.name == name);
			window.SetSelectedCharacter(row);
			window.SetSelectedCharacter(row);
			EngineLoop.Step();
		};

		// Both recruits join the squad; then Fox, the first of them, is dismissed with a double click on its squad row.
		lead.InteractWithEntity(master.photonView.viewID, false);
		StartTests.RunUntil(() => window.gameObject.activeSelf, 300);
		EngineLoop.Step();
		doubleClick(window.charListParent, "Fox");
		doubleClick(window.charListParent, "Wren");
		window.DonePressed();
		EngineLoop.Run(5);
		lead.InteractWithEntity(master.photonView.viewID, false);
		StartTests.RunUntil(() => window.gameObject.activeSelf, 300);
		EngineLoop.Step();
		doubleClick(window.squadListParent, "Fox");
		window.DonePressed();
		EngineLoop.Run(5);

		// Wren moved up to the second place of the squad, and its unit points at that character.
		Assert.Equal(new[] { "Lead", "Wren" }, me.characters.Select(c => c.name));
		Assert.Equal(new[] { 0, 1 }, me.units.Select(u => u.charGMIndex));
	}
}
