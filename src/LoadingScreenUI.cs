/*
 * Loading screen that shows a bar driven by the static progress and message fields, together with
 * a random localized tip for single- or multiplayer. Open resets those statics and mutes effects,
 * ambient and music by setting them to -80 dB. Close writes all six mixer groups back from the
 * saved settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class LoadingScreenUI : AbstractUIScreen
{
    public FrameUI frameUI;
    public Image progressBar;
    public Text loadingMessage;
    public Text randomTipText;

    public static string message;
    public static float progress = 0;
    /// <summary>
    /// Selects the _SP or _MP tip set when the screen opens.
    /// </summary>
    public static bool isSP;

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.loadScreen;
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        gameObject.SetActive(true);
        frameUI.gameObject.SetActive(false);

        message = string.Empty;
        progress = 0;

        try
        {
            // The tip count comes from a localized string. For example, a count of 5 with isSP
            // false picks a key from "UI.LoadingScreen.Tips_MP.1" through ".5", because the int
            // Range excludes its maximum. A parse failure is logged and leaves the previous tip
            // text in place.
            int tipCount = int.Parse(Texts.GetText("UI.LoadingScreen.Tips" + (isSP ? "_SP" : "_MP") + ".Count"));
            randomTipText.text = Texts.GetText("UI.LoadingScreen.Tips" + (isSP ? "_SP" : "_MP") + "." + UnityEngine.Random.Range(1, tipCount + 1));
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        //mute the game while loading
        AudioMixer audioMixer = Resources.Load<AudioMixer>("AudioMixer");
        audioMixer.SetFloat("EffectsVolume", -80f);
        audioMixer.SetFloat("AmbientVolume", -80f);
        audioMixer.SetFloat("MusicVolume", -80f);

        GUIManager.GetInstance().CloseDialog();

    }

    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        gameObject.SetActive(false);
        //restore game volume
        AudioMixer audioMixer = Resources.Load<AudioMixer>("AudioMixer");
        // Close restores Master and both menu groups as well, not only the three muted in Open,
        // converting each linear setting to decibels.
        audioMixer.SetFloat("MasterVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.masterVolume));
        audioMixer.SetFloat("EffectsVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.effectsVolume));
        audioMixer.SetFloat("MusicVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.musicVolume));
        audioMixer.SetFloat("AmbientVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.ambientVolume));
        audioMixer.SetFloat("MenuMusicVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.menuMusicVolume));
        audioMixer.SetFloat("MenuAmbientVolume", Utilities.LinearVolumeToDB(SettingsHolder.currentSettings.menuAmbientVolume));
        return true;
    }

    void Update()
    {
        // Progress is on a 0 to 100 scale. A value of 50 fills half the bar.
        progressBar.fillAmount = progress / 100;
        loadingMessage.text = message;
    }
}
