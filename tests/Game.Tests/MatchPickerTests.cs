using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The in-game skill picker and skill buttons, the ammo picker, build mode and the car widget, in a solo mission.
public class MatchPickerTests
{
	// Plays the solo mission "Farmstead" with Ash, who carries the item handed in (if any) and no weapon, at the spawn point
	// (10, 0, 10), and an enemy raider of the computer's at (-4, 0, 30), beyond the sight of units, and what else is placed;
	// returns Ash.
	static UnitController PlaySolo(Func<ItemData> carried, params Action<MapData>[] placed)
	{
		CharacterData ash = new CharacterData();
		return MatchTriggerTests.PlaySolo(ash, carried == null ? null : () => ash.itemRefs.Add(new ItemRef(carried().assetID, 1)),
			new Action<MapData>[] { Content.Unit(new CharacterData { name = "Raider" }, new Vector3(-4f, 0f, 30f), 1) }.Concat(placed).ToArray());
	}

	[Fact]
	public void AMedkitPickedInTheQuickHealPickerHealsTheWoundedUnit()
	{
		UnitController ash = PlaySolo(() => Content.Medkit(0x00040201));
		GameUI game = GUIManager.GetInstance().gameGUI;
		// Ash is wounded.
		ash.charInfo.status.currentHealth = 40f;

		// Quick heal (Q) held past half a second opens the picker of the race's heal skill, on the unit itself.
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

	[Fact]
	public void TheAmmoKeyLoadsTheOtherAmmoTypeAndTheThrownButtonTakesTheGrenade()
	{
		// Ash's rifle is loaded with its rounds; he carries spare ones, the armour-piercing rounds of its calibre, and a grenade.
		UnitController ash = MatchTriggerTests.PlaySolo(new CharacterData { hand1Ref = new ItemRef(0x00040101, 1), hand1AmmoRef = new ItemRef(0x00040102, 10),
			itemRefs = { new ItemRef(0x00040102, 10), new ItemRef(0x00040103, 10), new ItemRef(0x00040501, 1) } },
			() => { Content.Rifle(0x00040101, 0x00040102); Content.Rounds("AP Rounds", 0x00040103); Content.Grenade(0x00040501); });
		GameUI game = GUIManager.GetInstance().gameGUI;
		InputHandler input = GUIManager.GetInstance().GetInputHandler();
		input.SelectUnit(ash);
		string log = StartTests.ErrorsWhile(() =>
		{
			// F opens the active hand's ammo picker, a row for each of the rifle's ammo types; the other one's row, pressed, has
			// the rifle loaded with it.
			EditorDriving.Hold(KeyCode.F, 1);
			AmmoListElement[] rows = game.hand1.ammoPicker.GetComponentsInChildren<AmmoListElement>();
			Assert.Equal(new[] { 0x00040102, 0x00040103 }, rows.Select(r => r.item.itemData.assetID).OrderBy(id => id));
			rows.Single(r => r.item.itemData.assetID == 0x00040103).OnPointerDown(new PointerEventData(null));
			StartTests.RunUntil(() => ash.activeWeaponController.ammo.itemData.assetID == 0x00040103, 600);

			// The thrown weapons' skill button, clicked (its event hands the handler the pointer over it): the thrown weapons'
			// use mode, with the grenade.
			game.OnSkillButtonClicked(new PointerEventData(null) { pointerCurrentRaycast = new RaycastResult { gameObject = game.usedThrownItem.gameObject } });
		});
		Assert.Equal(0x00040103, ash.activeWeaponController.ammo.itemData.assetID);
		Assert.Equal((true, Skill.ThrownWeapons, 0x00040501), (input.IsInUseMode(), input.GetUsedSkill(), input.GetUsedItem().itemData.assetID));
		Assert.DoesNotMatch("Error|Exception", log);
	}

	[Fact]
	public void ATurretBuiltInBuildModeFiresAtAnEnemyInSight()
	{
		// The turret's gun fires the rifle's bullets.
		UnitController ash = PlaySolo(() => { Content.Rifle(0x00040101, 0x00040102); return Content.TurretKit(0x00040301, 0x00030101, 0x00040302); });
		InputHandler input = GUIManager.GetInstance().GetInputHandler();
		Item kit = ash.inventory.items.Single(i => i.itemData.itemType == ItemType.Buildable);

		// The turret button of the build widget: build mode shows the turret's preview, with its rotate arrows.
		input.StartBuildMode(kit);
		EngineLoop.Step();
		Turret preview = UnityEngine.Object.FindObjectOfType<Turret>();
		Assert.NotNull(preview.transform.Find("TurretRotateArrows(Clone)"));
		// A click on the ground builds the turret where the preview stands (the handler finds the ground with a ray, and
		// the preview stays at the origin where it starts).
		ash.ConstructItem(kit.photonView.viewID, preview.transform.position, preview.transform.rotation, Utilities.GetReachPosition(preview, ash));
		StartTests.RunUntil(() => !ash.inventory.items.Contains(kit), 900);
		Assert.Equal(0, UnityEngine.Object.FindObjectsOfType<Turret>().Single(t => t != preview).team);

		UnitController raider = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.Single();
		// Ash carries no weapon: the raider is hurt by the turret alone.
		StartTests.RunUntil(() => raider.charInfo.status.currentHealth < 100f, 600);
		Assert.InRange(raider.charInfo.status.currentHealth, 0f, 99f);
	}

	[Fact]
	public void ATurretPassesOverAnEnemyBeyondItsGunsRangeForOneInRange()
	{
		// The turret's gun reaches 20 metres: the raider is in the turret's sight but beyond its range. A scout of the
		// computer's waits out of its sight.
		UnitController ash = PlaySolo(() =>
		{
			Content.Rifle(0x00040101, 0x00040102);
			ItemData kit = Content.TurretKit(0x00040301, 0x00030101, 0x00040302);
			Resources.Load<ItemHolder>("Items_MP/TurretGun").itemData.weaponDefinition.fireModes[0].maxRange = 20f;
			return kit;
		}, map => map.definedAIBehaviors.Add(new AIBehaviorHolder { name = "Idle" }),
			Content.Unit(new CharacterData { name = "Scout" }, new Vector3(30f, 0f, 45f), 1, "Idle"));
		Item kit = ash.inventory.items.Single(i => i.itemData.itemType == ItemType.Buildable);
		// Built where build mode's preview stands, as in the test above.
		GUIManager.GetInstance().GetInputHandler().StartBuildMode(kit);
		EngineLoop.Step();
		Turret preview = UnityEngine.Object.FindObjectOfType<Turret>();
		ash.ConstructItem(kit.photonView.viewID, preview.transform.position, preview.transform.rotation, Utilities.GetReachPosition(preview, ash));
		StartTests.RunUntil(() => !ash.inventory.items.Contains(kit), 900);
		EngineLoop.Run(60);

		// The scout is sent within the gun's range, as its player would send it: the turret shoots it, not the raider.
		UnitController[] enemies = GameManager.GetInstance().GetAllPlayerInfo().Single(p => p.team == 1).units.OrderBy(u => u.charInfo.name).ToArray();
		InputHandler.MoveSelectedUnits(new Vector3(4f, 0f, 14f), new System.Collections.Generic.List<UnitController> { enemies[1] }, false);
		StartTests.RunUntil(() => enemies[1].charInfo.status.currentHealth < 100f, 900);
		Assert.Equal(("Raider", 100f), (enemies[0].charInfo.name, enemies[0].charInfo.status.currentHealth));
		Assert.InRange(enemies[1].charInfo.status.currentHealth, 0f, 99f);
	}

	[Fact]
	public void AUnitSitsInACarAndGetsOut()
	{
		// The car stands beside the spawn point, coming into view as the match starts.
		UnitController ash = PlaySolo(null, Content.Car(0x00030102, new Vector3(11.5f, 0f, 10f)));
		GameUI game = GUIManager.GetInstance().gameGUI;
		VehicleEntity car = UnityEngine.Object.FindObjectOfType<VehicleEntity>();
		UnityEngine.Object.FindObjectOfType<InputHandler>().SelectUnit(ash);
		string log = StartTests.ErrorsWhile(() =>
		{
			// Ash is sent to the car (the handler finds it with a ray): he sits in the driver's seat, in the passenger body, and the
			// car widget shows the driver's and the passengers' seat buttons.
			ash.InteractWithEntity(car.photonView.viewID, false);
			StartTests.RunUntil(() => ash.currentVehicle == car, 600);
			EngineLoop.Run(30);
			Assert.Equal((car, 0, Start.Balance.PassengerBodyID), (ash.currentVehicle, ash.currentSeat, ash.shownEquipedArmor.itemData.assetID));
			Assert.True(game.carWidget.activeSelf);
			Assert.Equal(2, game.carWidget.GetComponentsInChildren<SeatButton>().Length);
			// The pointer rests on the driver's seat button: half a second later the tooltip window opens with the seat's
			// text; the pointer leaves and it closes.
			Tooltip tooltip = game.carWidget.GetComponentsInChildren<SeatButton>().First().tooltip;
			GameObject window = tooltip.tooltipText.transform.parent.gameObject;
			tooltip.OnPointerEnter(new PointerEventData(null));
			EngineLoop.Run(20);
			Assert.False(window.activeInHierarchy);
			EngineLoop.Run(20);
			Assert.Equal((true, "Take the driver's seat"), (window.activeInHierarchy, tooltip.tooltipText.text));
			tooltip.OnPointerExit(new PointerEventData(null));
			Assert.False(window.activeInHierarchy);

			// The widget's exit button: he stands outside it again, in his own body.
			game.ExitCar();
			StartTests.RunUntil(() => ash.currentVehicle == null, 600);
			EngineLoop.Step();
		});
		Assert.Equal((null, Start.Balance.DefaultBodyID), (ash.transform.parent, ash.shownEquipedArmor.itemData.assetID));
		Assert.False(game.carWidget.activeSelf);
		// No error logged all the while.
		Assert.DoesNotMatch("Error|Exception", log);
	}
}
