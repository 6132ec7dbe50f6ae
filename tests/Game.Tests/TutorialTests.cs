using UnityEngine;
using Xunit;

public class TutorialTests
{
	[Fact]
	public void TheTutorialStartsOnItsMapShowsItsFirstChaptersAndExitsToTheMenu()
	{
		GUIManager gui = StartTests.StartGame("Tester");
		GameUI game = gui.gameGUI;

		// Without its map the tutorial can't start and leaves for the menu.
		gui.mainMenu.OpenTutorial();
		EngineLoop.Run(5);
		Assert.Null(Tutorial.GetInstance());
		Assert.Equal(GUIManager.GUIScreen.lobby, gui.GetCurrentScreen());

		Content.TutorialMap();
		gui.popupMessageUI.Close(false);
		gui.SetCurrentScreen(GUIManager.GUIScreen.MainMenu);
		gui.mainMenu.OpenTutorial();
		EngineLoop.Run(300);
		Tutorial tutorial = Tutorial.GetInstance();
		Assert.Equal("Tutorial", GameManager.GetInstance().GetCurrentMapData().name);
		Assert.Equal(TutorialPageID.Chapter_controls, tutorial.currentpageId);
		Assert.Equal(Texts.GetText("Tutorial.Chapter_controls.Explanation"), game.tutorialMessageBoxText1.text);

		// The chapter bar's next button.
		game.NextTutorialChapter();
		EngineLoop.Run(200);
		Assert.Equal(TutorialPageID.Camera_controls, tutorial.currentpageId);
		Assert.Equal(Texts.GetText("Tutorial.Camera_controls.Explanation"), game.tutorialMessageBoxText1.text);

		// Skipped through the rest of the chapters (their entities are not on this map), the last one ends the tutorial
		// and loads the menu scene ...
		for (int i = 0; i < 60 && Tutorial.GetInstance() != null; i++)
		{
			game.NextTutorialChapter();
			EngineLoop.Run(65);
		}
		Assert.Null(Tutorial.GetInstance());
		Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		// ... where the lobby shows, with the offer of the tutorial's video.
		Assert.Equal(GUIManager.GUIScreen.lobby, gui.GetCurrentScreen());
		Assert.True(gui.lobby.gameObject.activeSelf);
		Assert.Equal(Texts.GetText("Tutorial.ShowVideoPopup"), gui.popupMessageUI.genericTextMessageLabel.text);
	}
}
