using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuScreenTests
{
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
		GUIManager gui = StartTests.StartGame();
		TextWriter console = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			gui.SetCurrentScreen(screen);
			EngineLoop.Run(60);
		}
		finally { Console.SetError(console); }

		Assert.True(gui.currentScreen.gameObject.activeInHierarchy, screen + " closed itself");
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void BarracksListsSavedCharactersAndDeletesOne()
	{
		GUIManager gui = StartTests.StartGame();
		if (Directory.Exists(CharacterData.GetCharDataFolder())) Directory.Delete(CharacterData.GetCharDataFolder(), true);
		foreach (string name in new[] { "Ash", "Brook" })
		{
			CharacterData character = new CharacterData { name = name };
			character.SetNewCharDefaults();
			CharacterData.SaveCharacterToDisk(character);
		}
		BarracksUI barracks = gui.barracks;

		gui.SetCurrentScreen(GUIManager.GUIScreen.barracks);
		EngineLoop.Run(30);
		CharListElement[] rows = barracks.charListParent.GetComponentsInChildren<CharListElement>();
		Assert.Equal(new[] { "Ash", "Brook" }, rows.Select(r => r.characterData.name).OrderBy(n => n));

		barracks.SetSelectedCharacter(rows.Single(r => r.characterData.name == "Ash"));
		barracks.DeleteSelectedChar();
		gui.popupMessageUI.Close(true);
		EngineLoop.Run(2);

		Assert.Equal(new[] { "Brook" }, barracks.charListParent.GetComponentsInChildren<CharListElement>().Select(r => r.characterData.name));
		Assert.Equal(new[] { "Brook" }, CharacterData.GetAllCharactersOnDisk(false).Select(c => c.name));
	}
}
