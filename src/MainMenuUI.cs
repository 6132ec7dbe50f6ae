/*
 * Main menu screen that GUIManager shows and hides through Open and Close. Opening it hides the
 * frame UI and, if Steam is not initialized, shows a blocking dialog that quits the game. Its
 * button handlers switch screens, start the tutorial after leaving any running game, or quit after
 * a yes/no confirmation. Start fills in the revision text and a label that appears only in the
 * editor or on a Steam beta branch.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainMenuUI : AbstractUIScreen
{
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		base.gameObject.SetActive(false);
		GUIManager.GetInstance().gameGUI.CloseSettings();
		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.MainMenu;
	}

	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		base.gameObject.SetActive(true);
		frameUI.gameObject.SetActive(false);
		if (!SteamManager.Initialized)
		{
			// The callback ignores the dialog result, so dismissing it in any way quits.
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Generic.SteamMissing"), DialogType.BlockingOKOnlyMessage, delegate(bool res)
			{
				GUIManager.GetInstance().QuitGame();
			});
		}
	}

	/// <summary>
	/// Takes an int so a UI event can bind to it; the value is cast to GUIManager.GUIScreen
	/// unchecked, so it must match a member of that enum.
	/// </summary>
	public void ChangePage(int nextScreen)
	{
		if (GUIManager.GetInstance() != null)
		{
			GUIManager.GetInstance().SetCurrentScreen((GUIManager.GUIScreen)nextScreen, false);
		}
	}

	public void OpenTutorial()
	{
		Debug.Log("OpenTutorial");
		if (GameManager.GetInstance() != null)
		{
			// Any active game session is dropped before the tutorial prefab is instantiated from
			// Resources.
			GameManager.Disconnect();
		}
		UnityEngine.Object.Instantiate<Tutorial>(Resources.Load<Tutorial>("Tutorial"));
	}

	public void Quit()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.InGame.QuitPopUpTextMenu"), DialogType.YesNoMessage, delegate(bool ret)
		{
			if (ret)
			{
				GameManager.Disconnect();
				GUIManager.GetInstance().gameObject.SetActive(false);
				GUIManager.GetInstance().QuitGame();
			}
		});
	}

	private void Start()
	{
		revisionText.text = "Revision: " + SettingsHolder.currentRevision;
		string text = string.Empty;
		// In the editor the Steam call is skipped by short-circuit; otherwise the label shows when
		// GetCurrentBetaName returns true, and the beta name itself is discarded.
		bleedingLabel.gameObject.SetActive(UnityEngine.Application.isEditor || SteamApps.GetCurrentBetaName(out text, 256));
	}

	public FrameUI frameUI;

	public Text revisionText;

	public Text bleedingLabel;
}
