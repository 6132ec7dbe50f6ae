/*
 * Settings screen that edits a copy of the stored settings and writes them back only on apply or
 * reset. Open runs Reset, which reloads the settings and rebuilds the controls, resolution and
 * language lists from hidden prefab rows. Update then redraws every label from editedSettings each
 * frame and captures a key press while a binding is being edited. Button handlers only change
 * editedSettings. ApplySettings applies and saves them, CancelChanges recopies currentSettings,
 * and the Apply button is enabled only while the two differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : AbstractUIScreen
{
	/// <summary>
	/// The saved settings, also published as SettingsHolder.currentSettings by LoadSettings and
	/// SaveSettings. Update compares them with editedSettings to enable Apply.
	/// </summary>
	internal SettingsHolder currentSettings;

	/// <summary>
	/// Working copy that the button handlers change and Update displays. It is made by
	/// CloneSettings or GetDefaultSettings.
	/// </summary>
	internal SettingsHolder editedSettings;

	/// <summary>
	/// The control waiting for a key press. While it is set, Update binds the next key and the bind
	/// buttons stay disabled.
	/// </summary>
	public Controls? editedControl;

	/// <summary>
	/// Picks the key slot that is written: true writes index 0 (primary), false writes index 1
	/// (alternate).
	/// </summary>
	private bool editPrimary;

	private int[] targetDisplayOptions;

	public FrameUI frameUI;

	public Text fullscreenModeLabel;

	public Text vsynchLabel;

	public Text resolutionLabel;

	public Text qualityLabel;

	public Text languageLabel;

	public GameObject customSettingsGroup;

	public Text anisoLabel;

	public Text antialiasLabel;

	public Text ssaoLabel;

	public Text animQualityLabel;

	public Text textureQualityLabel;

	public Text shadowQualityLabel;

	public Text decalQualityLabel;

	public Text hiddenUnitQualityLabel;

	public Slider masterVolume;

	public Text masterVolumeLabel;

	public Slider effectsVolume;

	public Text effectsVolumeLabel;

	public Slider musicVolume;

	public Text musicVolumeLabel;

	public Slider ambientVolume;

	public Text ambientVolumeLabel;

	public Slider menuMusicVolume;

	public Text menuMusicVolumeLabel;

	public Slider menuAmbientVolume;

	public Text menuAmbientVolumeLabel;

	public Slider edgeScrollSpeedSlider;

	public Text edgeScrollSpeedLabel;

	public Text edgeScrollModeLabel;

	public Text camRotationLabel;

	public Text camPanLabel;

	public Text alwaysShowHPBarLabel;

	public Text autoPauseLabel;

	public ControlsListElement controlsPrefab;

	public GameObject resolutionPickerPopup;

	public GameObject resolutionListItemPrefab;

	public GameObject languagePickerPopup;

	public GameObject languageListItemPrefab;

	public Button applyButton;

	public Button cancelButton;

	public Color normalTextColor;

	public Color disabledTextColor;

	/// <summary>
	/// Row clones created by Reset. Each Reset clears them with ClearDynamicList before building
	/// new ones.
	/// </summary>
	private List<ControlsListElement> activeControlsList = new List<ControlsListElement>();

	private List<Transform> activeResolutionList = new List<Transform>();

	private List<Transform> activeLanguageList = new List<Transform>();

	/// <summary>
	/// Hides this screen and the shared frame, then passes the next screen to the frame buttons. It
	/// reports success whatever forceClose is.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
	{
		base.gameObject.SetActive(false);
		frameUI.gameObject.SetActive(false);
		frameUI.UpdateFrameButtons(nextScreen);
		return true;
	}

	public override GUIManager.GUIScreen getScreenEnum()
	{
		return GUIManager.GUIScreen.settings;
	}

	/// <summary>
	/// The frame is shown before this screen. Reset then loads settings and builds the lists, and
	/// Update is called directly so the labels are filled on the first visible frame.
	/// </summary>
	public override void Open(GUIManager.GUIScreen lastScreen)
	{
		frameUI.gameObject.SetActive(true);
		frameUI.UpdateFrameButtons(getScreenEnum());
		base.gameObject.SetActive(true);
		Reset();
		Update();
	}

	public void Reset()
	{
		// The prefab rows stay hidden, and only their clones are shown.
		controlsPrefab.gameObject.SetActive(false);
		resolutionListItemPrefab.gameObject.SetActive(false);
		resolutionPickerPopup.gameObject.SetActive(false);
		languagePickerPopup.gameObject.SetActive(false);
		languageListItemPrefab.gameObject.SetActive(false);
		// Old clones are removed before rebuilding, so reopening the screen does not duplicate
		// rows.
		ClearDynamicList(activeControlsList);
		ClearDynamicList(activeResolutionList);
		ClearDynamicList(activeLanguageList);
		LoadSettings();
		GUIManager.GetInstance().SetCursor(GameCursor.Normal);
		// Holds 0..n-1, one entry per display. Two displays give {0, 1}.
		targetDisplayOptions = new int[Display.displays.Length];
		for (int i = 0; i < targetDisplayOptions.Length; i++)
		{
			targetDisplayOptions[i] = i;
		}
		Controls[] enumValues = Utilities.GetEnumValues<Controls>();
		foreach (Controls controls in enumValues)
		{
			// Each clone is placed under the prefab's parent, after the prefab, and
			// worldPositionStays is true.
			GameObject obj = UnityEngine.Object.Instantiate(controlsPrefab.gameObject, controlsPrefab.transform.parent, true);
			ControlsListElement component = obj.GetComponent<ControlsListElement>();
			activeControlsList.Add(component);
			obj.SetActive(true);
			component.control = controls;
		}
		// Rows follow the order of Screen.resolutions. SetResolution relies on that order to map a
		// clicked row back to its resolution.
		Resolution[] resolutions = Screen.resolutions;
		foreach (Resolution resolution in resolutions)
		{
			GameObject resolutionItem = UnityEngine.Object.Instantiate(resolutionListItemPrefab.gameObject, resolutionListItemPrefab.transform.parent, true);
			activeResolutionList.Add(resolutionItem.transform);
			resolutionItem.SetActive(true);
			resolutionItem.GetComponentInChildren<Text>().text = resolution.width + " x " + resolution.height + " @" + resolution.refreshRate + "Hz";
		}
		// Column 1 holds the name shown in the row, and column 0 holds the value that SetLanguage
		// stores.
		string[,] availableLanguages = Texts.GetAvailableLanguages();
		for (int j = 0; j < availableLanguages.GetLength(0); j++)
		{
			GameObject languageItem = UnityEngine.Object.Instantiate(languageListItemPrefab.gameObject, languageListItemPrefab.transform.parent, true);
			activeLanguageList.Add(languageItem.transform);
			languageItem.SetActive(true);
			languageItem.GetComponentInChildren<Text>().text = availableLanguages[j, 1];
		}
	}

	private void Update()
	{
		// While a control is being bound, the first frame with any key down scans every KeyCode.
		if (editedControl.HasValue && Input.anyKeyDown)
		{
			KeyCode[] enumValues = Utilities.GetEnumValues<KeyCode>();
			foreach (KeyCode keyCode in enumValues)
			{
				if (keyCode != KeyCode.None && Input.GetKeyDown(keyCode))
				{
					// Escape clears the slot being edited instead of binding Escape, and continue
					// moves on to the next key in the scan.
					if (keyCode == KeyCode.Escape)
					{
						editedSettings.keyBindings[editedControl.Value.ToString()][(!editPrimary) ? 1 : 0] = KeyCode.None;
						continue;
					}
					// Before binding, the key is removed from every slot of every control, so each
					// key ends up in at most one slot. If several keys go down in the same frame,
					// each is bound in turn and the last one in KeyCode order stays.
					foreach (KeyCode[] value in editedSettings.keyBindings.Values)
					{
						if (value[0].Equals(keyCode))
						{
							value[0] = KeyCode.None;
						}
						if (value[1].Equals(keyCode))
						{
							value[1] = KeyCode.None;
						}
					}
					editedSettings.keyBindings[editedControl.Value.ToString()][(!editPrimary) ? 1 : 0] = keyCode;
				}
			}
			// Editing ends after this one key frame. ResetInputAxes stops the same key press from
			// also acting elsewhere this frame.
			editedControl = null;
			Input.ResetInputAxes();
		}
		// Labels are rebuilt from editedSettings every frame, so the handlers below only need to
		// change the data.
		fullscreenModeLabel.text = ((!editedSettings.fullscreenMode) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		vsynchLabel.text = ((!editedSettings.vSyncEnabled) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		resolutionLabel.text = editedSettings.selectedResolution.width + " x " + editedSettings.selectedResolution.height + " @" + editedSettings.selectedResolution.refreshRate + "Hz";
		qualityLabel.text = Texts.GetText("UI.Generic.QualityPreset." + editedSettings.qualityPreset);
		languageLabel.text = Texts.GetLanguageDisplayName(editedSettings.selectedLanguage);
		// The custom quality group is shown, and its buttons made interactable, only for the
		// Custom preset. Its labels use disabledTextColor otherwise.
		customSettingsGroup.SetActive(editedSettings.qualityPreset == QualityPreset.Custom);
		Button[] buttons = customSettingsGroup.GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			button.interactable = editedSettings.qualityPreset == QualityPreset.Custom;
		}
		Text[] labels = customSettingsGroup.GetComponentsInChildren<Text>();
		foreach (Text text in labels)
		{
			text.color = ((editedSettings.qualityPreset != QualityPreset.Custom) ? disabledTextColor : normalTextColor);
		}
		anisoLabel.text = ((editedSettings.anisotropicFiltering == AnisoQuality.On) ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF"));
		antialiasLabel.text = ((editedSettings.antiAliasing == AAQuality.On) ? Texts.GetText("UI.Generic.ON") : Texts.GetText("UI.Generic.OFF"));
		ssaoLabel.text = Texts.GetText("UI.Generic.Quality_Setting." + editedSettings.SSAOQuality);
		animQualityLabel.text = Texts.GetText("UI.Generic.Quality_Setting." + editedSettings.animationQuality);
		textureQualityLabel.text = Texts.GetText("UI.Generic.Quality_Setting." + editedSettings.textureQuality);
		shadowQualityLabel.text = Texts.GetText("UI.Generic.Quality_Setting." + editedSettings.shadowQuality);
		decalQualityLabel.text = Texts.GetText("UI.Generic.Quality_Setting." + editedSettings.decalQuality);
		hiddenUnitQualityLabel.text = Texts.GetText("UI.Generic.HiddenUnitSettings." + editedSettings.hiddenUnitQuality);
		// Sliders follow the stored int volumes and are written only when they differ. A slider at
		// 42.7 against a stored 42 is set back to 42.
		if (masterVolume.value != (float)editedSettings.masterVolume)
		{
			masterVolume.value = editedSettings.masterVolume;
		}
		if (effectsVolume.value != (float)editedSettings.effectsVolume)
		{
			effectsVolume.value = editedSettings.effectsVolume;
		}
		if (musicVolume.value != (float)editedSettings.musicVolume)
		{
			musicVolume.value = editedSettings.musicVolume;
		}
		if (ambientVolume.value != (float)editedSettings.ambientVolume)
		{
			ambientVolume.value = editedSettings.ambientVolume;
		}
		if (menuMusicVolume.value != (float)editedSettings.menuMusicVolume)
		{
			menuMusicVolume.value = editedSettings.menuMusicVolume;
		}
		if (menuAmbientVolume.value != (float)editedSettings.menuAmbientVolume)
		{
			menuAmbientVolume.value = editedSettings.menuAmbientVolume;
		}
		// The escaped percent sign is a literal, so the value is rounded to a whole number without
		// being multiplied by 100. For example, 42 shows as "42%".
		masterVolumeLabel.text = masterVolume.value.ToString("0.\\%");
		effectsVolumeLabel.text = effectsVolume.value.ToString("0.\\%");
		menuMusicVolumeLabel.text = menuMusicVolume.value.ToString("0.\\%");
		menuAmbientVolumeLabel.text = menuAmbientVolume.value.ToString("0.\\%");
		musicVolumeLabel.text = musicVolume.value.ToString("0.\\%");
		ambientVolumeLabel.text = ambientVolume.value.ToString("0.\\%");
		if (edgeScrollSpeedSlider.value != editedSettings.edgeScrollSpeed)
		{
			edgeScrollSpeedSlider.value = editedSettings.edgeScrollSpeed;
		}
		// Shows at most one decimal, so 1.5 shows as "1.5" and 2 as "2".
		edgeScrollSpeedLabel.text = editedSettings.edgeScrollSpeed.ToString("0.#");
		edgeScrollModeLabel.text = Texts.GetText("UI.Generic.EdgeScrollMode." + editedSettings.edgeScrollMode);
		camRotationLabel.text = ((!editedSettings.invertCameraRotation) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		camPanLabel.text = ((!editedSettings.invertCameraPan) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		alwaysShowHPBarLabel.text = ((!editedSettings.alwaysShowHPBars) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		autoPauseLabel.text = ((!editedSettings.autoPause) ? Texts.GetText("UI.Generic.OFF") : Texts.GetText("UI.Generic.ON"));
		for (int k = 0; k < activeControlsList.Count; k++)
		{
			activeControlsList[k].controlName.text = Texts.GetText("UI.Settings.Controls." + activeControlsList[k].control);
			// The slot being bound shows the prompt text. Other slots show the KeyCode name from
			// keyBindings, which needs an entry for every Controls name.
			activeControlsList[k].primaryKeyLabel.text = ((editedControl.HasValue && editedControl == activeControlsList[k].control && editPrimary) ? Texts.GetText("UI.Settings.Controls.BindkeyNow") : (string.Empty + editedSettings.keyBindings[activeControlsList[k].control.ToString()][0]));
			activeControlsList[k].alternateLabel.text = ((editedControl.HasValue && editedControl == activeControlsList[k].control && !editPrimary) ? Texts.GetText("UI.Settings.Controls.BindkeyNow") : (string.Empty + editedSettings.keyBindings[activeControlsList[k].control.ToString()][1]));
			// All bind buttons are locked while any binding is in progress.
			activeControlsList[k].primaryButton.interactable = !editedControl.HasValue;
			activeControlsList[k].alternateButton.interactable = !editedControl.HasValue;
		}
		// Apply is enabled only when the edits differ from the saved settings, as judged by
		// SettingsHolder's Equals.
		applyButton.interactable = !editedSettings.Equals(currentSettings);
		// Cancel is enabled when there are unsaved edits, and also whenever the current screen is
		// ingame, MainMenu or worldMap.
		cancelButton.interactable = !editedSettings.Equals(currentSettings) || GUIManager.GetInstance().currentScreen.getScreenEnum() == GUIManager.GUIScreen.ingame || GUIManager.GetInstance().currentScreen.getScreenEnum() == GUIManager.GUIScreen.MainMenu || GUIManager.GetInstance().currentScreen.getScreenEnum() == GUIManager.GUIScreen.worldMap;
	}

	/// <summary>
	/// Reloads through SettingsHolder, keeps its currentSettings object and makes a separate edit
	/// copy.
	/// </summary>
	public void LoadSettings()
	{
		Debug.Log("Loading settings");
		SettingsHolder.LoadSettings();
		currentSettings = SettingsHolder.currentSettings;
		editedSettings = CloneSettings(currentSettings);
	}

	/// <summary>
	/// On quit, writes the saved resolution and the live fullscreen state to the screen PlayerPrefs
	/// keys. Unsaved edits are not written.
	/// </summary>
	public void OnApplicationQuit()
	{
		PlayerPrefs.SetInt("Screen Manager Resolution Width", currentSettings.selectedResolution.width);
		PlayerPrefs.SetInt("Screen Manager Resolution Height", currentSettings.selectedResolution.height);
		PlayerPrefs.SetInt("RefreshRate", currentSettings.selectedResolution.refreshRate);
		PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Copies the edits into currentSettings, publishes them to SettingsHolder and stamps the
	/// current revision. It then stores the settings serialized under "Settings" together with the
	/// resolution and fullscreen keys.
	/// </summary>
	public void SaveSettings()
	{
		Debug.Log("Saving settings");
		currentSettings = CloneSettings(editedSettings);
		SettingsHolder.currentSettings = currentSettings;
		currentSettings.settingsVersion = SettingsHolder.currentRevision;
		PlayerPrefs.SetString("Settings", Utilities.StringSerializeObject(currentSettings));
		PlayerPrefs.SetInt("Screen Manager Resolution Width", currentSettings.selectedResolution.width);
		PlayerPrefs.SetInt("Screen Manager Resolution Height", currentSettings.selectedResolution.height);
		PlayerPrefs.SetInt("RefreshRate", currentSettings.selectedResolution.refreshRate);
		PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// After LazyClone, selectedResolution is set from the source directly, so the copy carries the
	/// same resolution.
	/// </summary>
	private SettingsHolder CloneSettings(SettingsHolder settings)
	{
		SettingsHolder settingsHolder = Utilities.LazyClone(settings);
		settingsHolder.selectedResolution = settings.selectedResolution;
		return settingsHolder;
	}

	public void ToggleFullscreenMode()
	{
		editedSettings.fullscreenMode = !editedSettings.fullscreenMode;
	}

	public void ToggleVSynch()
	{
		editedSettings.vSyncEnabled = !editedSettings.vSyncEnabled;
	}

	/// <summary>
	/// Toggles by the popup's current visibility, so a second click closes it.
	/// </summary>
	public void ToggleResolutionPicker()
	{
		resolutionPickerPopup.gameObject.SetActive(!resolutionPickerPopup.gameObject.activeInHierarchy);
	}

	public void ToggleLanguagePicker()
	{
		languagePickerPopup.gameObject.SetActive(!languagePickerPopup.gameObject.activeInHierarchy);
	}

	public void RollQuality(int delta)
	{
		editedSettings.qualityPreset = RollEnumValue(delta, editedSettings.qualityPreset);
	}

	public void RollAnisoQuality(int delta)
	{
		editedSettings.anisotropicFiltering = RollEnumValue(delta, editedSettings.anisotropicFiltering);
	}

	public void RollAAQuality(int delta)
	{
		editedSettings.antiAliasing = RollEnumValue(delta, editedSettings.antiAliasing);
	}

	public void RollSSAOQuality(int delta)
	{
		editedSettings.SSAOQuality = RollEnumValue(delta, editedSettings.SSAOQuality);
	}

	public void RollAnimQuality(int delta)
	{
		editedSettings.animationQuality = RollEnumValue(delta, editedSettings.animationQuality);
	}

	public void RollTextureQuality(int delta)
	{
		editedSettings.textureQuality = RollEnumValue(delta, editedSettings.textureQuality);
	}

	public void RollShadowQuality(int delta)
	{
		editedSettings.shadowQuality = RollEnumValue(delta, editedSettings.shadowQuality);
	}

	public void RollDecalQuality(int delta)
	{
		editedSettings.decalQuality = RollEnumValue(delta, editedSettings.decalQuality);
	}

	public void RollHiddenUnitQuality(int delta)
	{
		editedSettings.hiddenUnitQuality = RollEnumValue(delta, editedSettings.hiddenUnitQuality);
	}

	/// <summary>
	/// Slider values are truncated to int, so 42.9 stores 42.
	/// </summary>
	public void SetMasterVolume(float volume)
	{
		editedSettings.masterVolume = (int)volume;
	}

	public void SetEffectsVolume(float volume)
	{
		editedSettings.effectsVolume = (int)volume;
	}

	public void SetMusicVolume(float volume)
	{
		editedSettings.musicVolume = (int)volume;
	}

	public void SetAmbientVolume(float volume)
	{
		editedSettings.ambientVolume = (int)volume;
	}

	public void SetMenuMusicVolume(float volume)
	{
		editedSettings.menuMusicVolume = (int)volume;
	}

	public void SetMenuAmbientVolume(float volume)
	{
		editedSettings.menuAmbientVolume = (int)volume;
	}

	public void SetEdgeScrollSpeed(float speed)
	{
		editedSettings.edgeScrollSpeed = speed;
	}

	public void RollEdgeScrollMode(int delta)
	{
		editedSettings.edgeScrollMode = RollEnumValue(delta, editedSettings.edgeScrollMode);
	}

	public void ToggleInvertCameraRotation()
	{
		editedSettings.invertCameraRotation = !editedSettings.invertCameraRotation;
	}

	public void ToggleInvertCameraPan()
	{
		editedSettings.invertCameraPan = !editedSettings.invertCameraPan;
	}

	public void ToggleAlwaysShowHPBars()
	{
		editedSettings.alwaysShowHPBars = !editedSettings.alwaysShowHPBars;
	}

	public void ToggleAutoPause()
	{
		editedSettings.autoPause = !editedSettings.autoPause;
	}

	/// <summary>
	/// Ignored while another binding is in progress. The pressed button is disabled at once, before
	/// the next Update.
	/// </summary>
	public void StartEditingPrimaryKey(ControlsListElement element)
	{
		if (!editedControl.HasValue)
		{
			editedControl = element.control;
			editPrimary = true;
			element.primaryButton.interactable = false;
		}
	}

	public void StartEditingAlternateKey(ControlsListElement element)
	{
		if (!editedControl.HasValue)
		{
			editedControl = element.control;
			editPrimary = false;
			element.alternateButton.interactable = false;
		}
	}

	/// <summary>
	/// Cancels a pending binding without changing keyBindings.
	/// </summary>
	public void StopEditingKey()
	{
		editedControl = null;
		editPrimary = false;
	}

	public void SetResolution(RectTransform element)
	{
		// The row's sibling index minus one indexes Screen.resolutions. This matches only while
		// the hidden prefab is the one row before the clones; the row at sibling index 3 picks
		// resolutions[2].
		editedSettings.selectedResolution = Screen.resolutions[element.GetSiblingIndex() - 1];
		resolutionPickerPopup.gameObject.SetActive(false);
	}

	public void SetLanguage(RectTransform element)
	{
		// Uses the same sibling index mapping as SetResolution and stores the language's column 0
		// value.
		editedSettings.selectedLanguage = Texts.GetAvailableLanguages()[element.GetSiblingIndex() - 1, 0];
		languagePickerPopup.gameObject.SetActive(false);
	}

	/// <summary>
	/// Steps through the enum's values by delta with wraparound. With 4 values, index 3 + 1 gives 4
	/// % 4 = 0. From index 0, -1 gives -1, which is sent to the last index. Any negative result
	/// maps to the last value, so -2 from the first value also lands on the last.
	/// </summary>
	private T RollEnumValue<T>(int delta, T currentVal)
	{
		T[] enumValues = Utilities.GetEnumValues<T>();
		int rawIndex = Array.IndexOf(enumValues, currentVal) + delta;
		int index = rawIndex % enumValues.Length;
		if (index < 0)
		{
			index = enumValues.Length - 1;
		}
		return enumValues[index];
	}

	/// <summary>
	/// Applies the edits first, and SaveSettings then makes them the current settings.
	/// </summary>
	public void ApplySettings()
	{
		SettingsHolder.ApplySettings(editedSettings, true);
		SaveSettings();
	}

	/// <summary>
	/// Discards the edits by recopying the saved settings.
	/// </summary>
	public void CancelChanges()
	{
		editedSettings = CloneSettings(currentSettings);
	}

	/// <summary>
	/// Replaces the edits with the defaults, then applies and saves them at once without waiting
	/// for Apply.
	/// </summary>
	public void ResetDefaults()
	{
		editedSettings = SettingsHolder.GetDefaultSettings();
		SettingsHolder.ApplySettings(editedSettings, true);
		SaveSettings();
	}

	/// <summary>
	/// Waits 10 real-time seconds, unaffected by timeScale, then restores oldResolution. It resets
	/// the screen, both settings objects and the PlayerPrefs keys and closes the dialog. Unless the
	/// coroutine is stopped before then, the revert always happens.
	/// </summary>
	public IEnumerator CancelResolutionRoutine(Resolution oldResolution)
	{
		yield return new WaitForSecondsRealtime(10f);
		Debug.Log("Timeout, reverting resolution to " + oldResolution);
		Screen.SetResolution(oldResolution.width, oldResolution.height, Screen.fullScreen, oldResolution.refreshRate);
		GUIManager.GetInstance().CloseDialog();
		currentSettings.selectedResolution = oldResolution;
		editedSettings.selectedResolution = oldResolution;
		currentSettings.settingsVersion = SettingsHolder.currentRevision;
		PlayerPrefs.SetString("Settings", Utilities.StringSerializeObject(currentSettings));
		PlayerPrefs.SetInt("Screen Manager Resolution Width", oldResolution.width);
		PlayerPrefs.SetInt("Screen Manager Resolution Height", oldResolution.height);
		PlayerPrefs.SetInt("RefreshRate", oldResolution.refreshRate);
		PlayerPrefs.Save();
		// Switching the lock to None and back to Confined re-applies the confinement after the
		// resolution change.
		if (Cursor.lockState == CursorLockMode.Confined)
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.lockState = CursorLockMode.Confined;
		}
	}

	/// <summary>
	/// Waits for two end-of-frame points, then re-applies a Confined lock in the same way.
	/// </summary>
	public IEnumerator ApplyCursorConfines()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (Cursor.lockState == CursorLockMode.Confined)
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.lockState = CursorLockMode.Confined;
		}
	}
}
