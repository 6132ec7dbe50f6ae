/*
 * Opens the menu screens through GUIManager after StartTests.StartGame and checks their results:
 * each screen stays current and active, the barracks lists and deletes saved characters, and the
 * character editor saves its name, perk, armor, race and gender to disk. Each test starts its own
 * game. EngineLoop.Step or Run is called between UI calls so that screens can build their rows
 * before the tests query them. Log text gathered by StartTests.ErrorsWhile is searched for
 * exception or error lines.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuScreenTests
{
	/// <summary>
	/// Runs once per listed screen. Sixty frames pass before the checks, so a screen that closes
	/// itself or switches away during its first frames fails.
	/// </summary>
	[Theory]
	[InlineData(GUIManager.GUIScreen.lobby)]
	[InlineData(GUIManager.GUIScreen.room)]
	[InlineData(GUIManager.GUIScreen.settings)]
	[InlineData(GUIManager.GUIScreen.barracks)]
	[InlineData(GUIManager.GUIScreen.squadPicker)]
	[InlineData(GUIManager.GUIScreen.mapSelection)]
	[InlineData(GUIManager.GUIScreen.soloMission)]
	[InlineData(GUIManager.GUIScreen.campaignSelector)]
	[InlineData(GUIManager.GUIScreen.leaderboards)]
	[InlineData(GUIManager.GUIScreen.MainMenu)]
	[InlineData(GUIManager.GUIScreen.SPMenu)]
	public void ScreenOpensAndStaysOpen(GUIManager.GUIScreen screen)
	{
		GUIManager gui = StartTests.StartGame("Tester");
		string log = StartTests.ErrorsWhile(() =>
		{
			gui.SetCurrentScreen(screen);
			EngineLoop.Run(60);
		});

		Assert.Equal(screen, gui.currentScreen.getScreenEnum());
		// activeInHierarchy also fails when a parent object was turned off, not only the screen
		// itself.
		Assert.True(gui.currentScreen.gameObject.activeInHierarchy, screen + " closed itself");
		Assert.DoesNotContain("Exception", log);
	}

	[Fact]
	public void BarracksListsSavedCharactersAndDeletesOne()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.Barracks(new CharacterData { name = "Ash" }, new CharacterData { name = "Brook" });
		BarracksUI barracks = gui.barracks;

		gui.SetCurrentScreen(GUIManager.GUIScreen.barracks);
		EngineLoop.Run(30);
		CharListElement[] rows = barracks.charListParent.GetComponentsInChildren<CharListElement>();
		// The names are sorted before the comparison, so the order the list shows them in does not
		// matter.
		Assert.Equal(new[] { "Ash", "Brook" }, rows.Select(r => r.characterData.name).OrderBy(n => n));

		barracks.SetSelectedCharacter(rows.Single(r => r.characterData.name == "Ash"));
		barracks.DeleteSelectedChar();
		// Close(true) answers the confirmation popup that the delete opened, and the two frames
		// after it let the list rebuild.
		gui.popupMessageUI.Close(true);
		EngineLoop.Run(2);

		Assert.Equal(new[] { "Brook" }, barracks.charListParent.GetComponentsInChildren<CharListElement>().Select(r => r.characterData.name));
		// Both the rows and the characters on disk are checked, so a character removed only from
		// the list still fails.
		Assert.Equal(new[] { "Brook" }, CharacterData.GetAllCharactersOnDisk(false).Select(c => c.name));
	}

	[Fact]
	public void CharacterMadeInTheEditorIsSavedWithItsPerkAndArmor()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.Item("Vest", 0x00040001, ItemType.Armor);
		CharacterEditorUI editor = gui.charEditor;
		gui.CreateNewChar();
		// The step lets the editor build its perk rows before First searches them; First throws
		// when nothing matches.
		EngineLoop.Step();

		editor.SetName("Cole");
		editor.TogglePerk(editor.GetComponentsInChildren<PerkListElement>().First(p => p.perkID == PerkID.FastReload));
		// The armory page offers the items handed in (here and by earlier tests), none of the game's own shipped ones; a double
		// click on the armory row adds the vest, one on its inventory row puts it on.
		editor.ToggleArmory();
		int[] armory = editor.GetComponentsInChildren<InventoryListElement>().Where(r => r.dragSource == DragLocation.Armory).Select(r => r.item.itemData.assetID).ToArray();
		Assert.Contains(0x00040001, armory);
		// None of the body, unarmed or kick items from Start.Balance may appear as armory rows.
		Assert.Empty(armory.Intersect(new[] { Start.Balance.DefaultBodyID, Start.Balance.PassengerBodyID, Start.Balance.UnarmedID, Start.Balance.PushKickID }));
		DoubleClick(editor.GetComponentsInChildren<InventoryListElement>().First(r => r.dragSource == DragLocation.Armory && r.item.itemData.assetID == 0x00040001));
		// The step lets the new inventory row appear before the second search for it.
		EngineLoop.Step();
		DoubleClick(editor.GetComponentsInChildren<InventoryListElement>().First(r => r.dragSource == DragLocation.Inventory && r.item.itemData.assetID == 0x00040001));
		editor.SaveCharacter();

		// Saving is expected to leave the editor for the barracks screen.
		Assert.Equal(GUIManager.GUIScreen.barracks, gui.currentScreen.getScreenEnum());
		CharacterData saved = CharacterData.GetAllCharactersOnDisk(false).Single(c => c.name == "Cole");
		// The whole perk list is compared, so any extra perk besides FastReload fails.
		Assert.Equal(new[] { PerkID.FastReload }, saved.perks);
		Assert.Equal(0x00040001, saved.armorRef.itemID);
	}

	[Fact]
	public void ArmoryFilterOfAnEmptyCategoryShowsNoRowsAndAllShowsTheItemsAgain()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		Content.Item("Coat", 0x00040005, ItemType.Armor);
		CharacterEditorUI editor = gui.charEditor;
		gui.CreateNewChar();
		EngineLoop.Step();
		editor.ToggleArmory();

		// The filter buttons call ToggleArmoryFilter with their index; no test hands in a consumable.
		string log = StartTests.ErrorsWhile(() =>
		{
			editor.ToggleArmoryFilter((int)ArmoryFilter.Consumed);
			EngineLoop.Step();
		});
		// The regex catches both error and exception lines logged while the empty category is
		// shown.
		Assert.DoesNotMatch("Error|Exception", log);
		Assert.True(editor.armoryFilterButtons[(int)ArmoryFilter.Consumed].isOn);
		Assert.DoesNotContain(editor.GetComponentsInChildren<InventoryListElement>(), r => r.dragSource == DragLocation.Armory);

		editor.ToggleArmoryFilter((int)ArmoryFilter.All);
		EngineLoop.Step();
		// Switching back to All must list the coat again after the empty filter.
		Assert.Contains(editor.GetComponentsInChildren<InventoryListElement>(), r => r.dragSource == DragLocation.Armory && r.item.itemData.assetID == 0x00040005);
		// Closes the armory page again.
		editor.ToggleArmory();
	}

	[Fact]
	public void ANewCharactersRaceAndGenderAreChangedInTheEditor()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		// The editor's armory offers goods, the items handed in.
		Content.Item("Helmet", 0x00040003, ItemType.Armor);
		CharacterEditorUI editor = gui.charEditor;
		gui.CreateNewChar();
		EngineLoop.Step();
		editor.SetName("Dale");

		// The race button opens the race panel, a row for each playable race; a row's click picks its race, and a gender button the gender.
		editor.ToggleRacePanel();
		RaceListElement[] rows = editor.racePanel.GetComponentsInChildren<RaceListElement>();
		Assert.Equal(editor.playableRaces, rows.Select(r => r.currentVal));
		// Titan is picked before Human, so the saved race shows that the last pick replaces the
		// earlier one.
		editor.SelectNewRace(rows.Single(r => r.currentVal == RaceID.Titan));
		editor.SelectNewRace(rows.Single(r => r.currentVal == RaceID.Human));
		editor.SetGender((int)CharacterData.Gender.Female);
		editor.SaveCharacter();

		CharacterData saved = CharacterData.GetAllCharactersOnDisk(false).Single(c => c.name == "Dale");
		Assert.Equal(RaceID.Human, saved.race);
		Assert.Equal(CharacterData.Gender.Female, saved.gender);
		// The shipped blank face.
		Assert.Equal("face.png", saved.faceFileName);
	}

	/// <summary>
	/// Builds a pointer event with clickCount 2 aimed at the row's own object, so OnPointerClick
	/// treats it as a double click on that row without real input.
	/// </summary>
	static void DoubleClick(InventoryListElement row)
	{
		row.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { clickCount = 2, pointerCurrentRaycast = new UnityEngine.EventSystems.RaycastResult { gameObject = row.gameObject } });
	}
}
