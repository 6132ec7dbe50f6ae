using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide frame loop, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
	// Each run of the tests starts with an empty data folder, as a new machine does.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void NewDataFolder()
	{
		System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N")));
	}

	// Runs frames until the condition holds, at most the given number.
	internal static void RunUntil(System.Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) EngineLoop.Step();
	}

	// What the game logs to the error stream while the action runs.
	internal static string ErrorsWhile(System.Action run)
	{
		System.IO.TextWriter console = System.Console.Error;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetError(log);
		try { run(); }
		finally { System.Console.SetError(console); }
		return log.ToString();
	}

	// Runs the start past the splash scene's five-second fade, into the menu scene. With a name, a local Steam
	// user of that name signs in first (the reset signs the last one out). Content is handed in on the first
	// frame, after the start has shipped its data and before the menu's screens read it.
	internal static GUIManager StartGame(string steamUser = null, System.Action content = null)
	{
		// A new process starts with Photon online and not connected (the reset drops the disconnect's callback) ...
		PhotonNetwork.offlineMode = false;
		if (PhotonNetwork.connected) PhotonNetwork.Disconnect();
		EngineLoop.Reset();
		if (steamUser != null) SteamManager.SignInForTests(1, 76561197960265729, steamUser);
		// ... with empty avatar caches; GUIManager.Awake adds the computer player's ...
		Utilities.cachedSmallAvatarImages.Clear();
		Utilities.cachedMediumAvatarImages.Clear();
		Utilities.cachedLargeAvatarImages.Clear();
		// ... and outside the map editor.
		GUIManager.isEditingMap = false;
		Start.Program.Main(new[] { "1" });
		if (content != null) content();
		EngineLoop.Run(399);
		return GUIManager.GetInstance();
	}

	[Fact]
	public void MainMenuKeepsTheBlockingSteamDialogOnFirstRun()
	{
		PlayerPrefs.SetInt("Firstrun", 1);

		PopupMessage popup = StartGame().popupMessageUI;

		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal(Texts.GetText("UI.Generic.SteamMissing"), popup.genericTextMessageLabel.text);
		Assert.True(popup.inputBlocker.activeSelf);
		Assert.True(popup.OK_Button.gameObject.activeSelf);
		Assert.False(popup.Cancel_Button.gameObject.activeSelf);
	}

	[Fact]
	public void SettingsScreenListsTheLanguages()
	{
		GUIManager gui = StartGame("Tester");

		gui.SetCurrentScreen(GUIManager.GUIScreen.settings);

		// One row is cloned from the hidden template for each language of languages.txt.
		GameObject template = gui.settings.languageListItemPrefab;
		List<string> rows = new List<string>();
		foreach (Transform row in template.transform.parent)
			if (row.gameObject != template && row.name.StartsWith(template.name))
				rows.Add(row.GetComponentInChildren<UnityEngine.UI.Text>().text);
		Assert.Equal(new[] { "English" }, rows);
	}

	[Fact]
	public void AKeyPressedWhileBindingIsSavedForTheControl()
	{
		GUIManager gui = StartGame("Tester");
		gui.SetCurrentScreen(GUIManager.GUIScreen.settings);
		SettingsUI screen = gui.settings;
		ControlsListElement row = System.Array.Find(screen.GetComponentsInChildren<ControlsListElement>(), r => r.control == Controls.Open_CharacterSheet);

		// The screen's reset button: in the default bindings, Open_CharacterSheet has no key.
		screen.ResetDefaults();

		// The row's primary key button; the screen's key capture then waits for the next key.
		screen.StartEditingPrimaryKey(row);
		Input.Press(KeyCode.O);
		EngineLoop.Step();
		Input.Release(KeyCode.O);
		EngineLoop.Step();
		// The Apply button saves; loading reads the saved settings back.
		screen.ApplySettings();
		screen.LoadSettings();

		Assert.Equal(KeyCode.O, screen.currentSettings.keyBindings[Controls.Open_CharacterSheet.ToString()][0]);
	}

	[Fact]
	public void ChoosingARegionConnectsToIt()
	{
		GUIManager gui = StartGame("Tester");
		PhotonNetwork.offlineMode = false;
		PhotonNetwork.Disconnect();
		FrameUI frame = gui.lobby.frameUI;

		frame.ChangePhotonRegion(2);

		Assert.True(PhotonNetwork.connected);
		Assert.Equal(frame.availableRegions[2], gui.currentPhotonRegion);
		Assert.Equal(2, PlayerPrefs.GetInt("PhotonRegion"));
	}

	[Fact]
	public void SavedSettingsSurviveTheNextLoad()
	{
		SettingsUI screen = StartGame("Tester").settings;
		screen.LoadSettings();
		screen.editedSettings.masterVolume = 40;

		screen.SaveSettings();
		screen.LoadSettings();

		Assert.Equal(40, screen.currentSettings.masterVolume);
	}
}
