using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DevSceneTests
{
	[Fact]
	public void TheWeaponRangeDressesItsUnitInTheChosenArmorAndAShotKillsIt()
	{
		StartTests.StartGame("Tester");
		Content.Item("Vest", 0x00040001, ItemType.Armor);
		SceneManager.LoadScene("KillingFloor");
		EngineLoop.Run(5);
		UnitController unit = Object.FindObjectOfType<UnitController>();

		// The range's IMGUI: the armor list's row, the Kill switch, then a damage type's fire button.
		EditorDriving.Press("Vest");
		Assert.Equal(0x00040001, unit.inventory.GetEquipedItem(InventorySlot.Armor).itemData.assetID);
		// Without Kill, the shot flies to the unit and hits it, with no error logged.
		string log = StartTests.ErrorsWhile(() =>
		{
			EditorDriving.Press(VisualDamageType.Piercing.ToString());
			EngineLoop.Run(60);
		});
		Assert.Equal("", log);
		Assert.InRange(Vector3.Distance(Object.FindObjectOfType<Projectile>().transform.position, unit.transform.position), 0f, 1.5f);
		Assert.True(unit.IsAlive());
		EditorDriving.Press("Kill");
		EditorDriving.Press(VisualDamageType.Piercing.ToString());
		Assert.False(unit.IsAlive());
		Assert.True(unit.isRagdoll);
		EditorDriving.Press("Revive");
		Assert.True(unit.IsAlive());
		Assert.False(unit.isRagdoll);
	}

	[Fact]
	public void QuickPlayStartsAMatchOnItsMapWithTheCharactersItNames()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		SceneManager.LoadScene("QuickPlay");
		EngineLoop.Step();
		// What the scene's quick play names: a map of the player's, with a spawn point per team, and characters on disk.
		QuickPlay quick = Object.FindObjectOfType<QuickPlay>();
		Content.MyMap(quick.mapToLoad, Content.Place("Entities/Misc/SpawnPoint", new Vector3(10f, 0f, 10f), 0),
			Content.Place("Entities/Misc/SpawnPoint", new Vector3(30f, 0f, 30f), 1));
		string[] named = quick.JaysCharactersToSpawnByName.Concat(quick.GoatsCharactersToSpawnByName).ToArray();
		foreach (string name in named.Append("Unnamed"))
		{
			CharacterData character = new CharacterData { name = name };
			character.SetNewCharDefaults();
			CharacterData.SaveCharacterToDisk(character);
		}

		for (int i = 0; i < 600 && (GameManager.GetInstance() == null || GameManager.GetInstance().currentState != GameState.Running); i++)
			EngineLoop.Step();
		EngineLoop.Run(30);
		GameManager match = GameManager.GetInstance();

		Assert.Equal(quick.mapToLoad, match.GetCurrentMapData().name);
		Assert.Equal(named.OrderBy(n => n), match.FindPlayerInfo(PhotonNetwork.player).units.Select(u => u.charInfo.name).OrderBy(n => n));
	}
}
