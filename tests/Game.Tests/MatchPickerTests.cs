using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The in-game skill picker and build mode, in a solo mission.
public class MatchPickerTests
{
	// Plays the solo mission "Farmstead" with Ash, who carries a rifle and these items, at the spawn point (10, 0, 10), and an
	// enemy raider of the computer's at (22, 0, 10); returns Ash.
	static UnitController PlaySolo(Func<ItemData[]> carried)
	{
		GUIManager gui = StartTests.StartGame("Tester", () => Content.OfficialMaps(Content.Map("Farmstead", 8, GameStyleID.SoloMission,
			map => map.teams[1].addAIWhenEmpty = true, Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0),
			Content.Unit(new CharacterData { name = "Raider" }, new Vector3(22f, 0f, 10f), 1))));
		ItemData rifle = Content.Rifle(0x00040101, 0x00040102);
		CharacterData ash = new CharacterData { name = "Ash", hand1Ref = new ItemRef(rifle.assetID, 1), hand1AmmoRef = new ItemRef(rifle.weaponDefinition.defaultAmmoID, 10) };
		ash.itemRefs.AddRange(carried().Select(i => new ItemRef(i.assetID, 1)));
		Content.Barracks(ash);
		gui.SetCurrentScreen(GUIManager.GUIScreen.soloMission);
		EngineLoop.Step();
		gui.solo.SelectMap(gui.solo.mapListParent.GetComponentsInChildren<MapListElement>().Single());
		EngineLoop.Step();
		gui.solo.StartGame();
		MatchTests.PickSquad(gui, "Ash");
		StartTests.RunUntil(() => GameManager.GetInstance() != null && GameManager.GetInstance().currentState == GameState.Running, 900);
		return GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).units.Single();
	}

	[Fact]
	public void AMedkitPickedInTheQuickHealPickerHealsTheWoundedUnit()
	{
		UnitController ash = PlaySolo(() => new[] { Content.Medkit(0x00040201) });
		GameUI game = GUIManager.GetInstance().gameGUI;
		ash.charInfo.status.currentHealth = 40f;

		// Quick heal held past half a second opens the picker of the race's heal skill, on the unit itself.
		Input.Press(KeyCode.Q);
		StartTests.RunUntil(() => game.activeSkillPickerList.Count > 0, 60);
		Input.Release(KeyCode.Q);
		EngineLoop.Step();
		InventoryListElement row = game.activeSkillPickerList.Single();
		Assert.Equal("Medkit", row.item.itemData.displayProps.displayName);
		// The row's button.
		game.SkillItemPickerClicked(row);
		StartTests.RunUntil(() => ash.charInfo.status.currentHealth >= 100f, 600);

		Assert.Equal(100f, ash.charInfo.status.currentHealth);
	}
}
