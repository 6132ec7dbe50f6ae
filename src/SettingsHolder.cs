/*
 * Keeps the player's client settings (language, display, audio volumes, graphics quality, camera
 * behaviour and key bindings) in one serializable object, with a shared static instance.
 * LoadSettings reads the build revision and the serialized string from PlayerPrefs. It falls back
 * to defaults when nothing is stored, when the string cannot be turned back into an object, or
 * when the stored version is older than the reset revision; otherwise it patches the stored key
 * bindings against the Controls enum. ApplySettings then makes the given object the shared
 * instance and pushes its values to the audio mixer, texts, screen, Unity quality settings, camera
 * and input handler. Equals and CompareBindings compare two instances value by value.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.Audio;


[Serializable]
public class SettingsHolder
{
	/// <summary>
	/// LoadSettings discards stored settings whose settingsVersion is lower than this and replaces
	/// them with defaults.
	/// </summary>
	const int RESET_REVISION = 3509;
    
    
    /// <summary>
    /// LoadSettings sets this and ApplySettings replaces it; it stays null until one of them has
    /// run.
    /// </summary>
    public static SettingsHolder currentSettings;
	
	/// <summary>
	/// Holds the build revision the defaults were created under. It stays 0 when GetDefaultSettings
	/// runs without a GUIManager instance, and such settings fall below RESET_REVISION on the next
	/// load.
	/// </summary>
	public int settingsVersion;
	/// <summary>
	/// LoadSettings reads this from the "revision" text resource; it is -1 when that resource is
	/// missing or does not parse as an integer.
	/// </summary>
	internal static int currentRevision;
	
	public string selectedLanguage;
	public bool fullscreenMode;
	
	/// <summary>
	/// Left out of the serialized string; LoadSettings rebuilds it from PlayerPrefs keys and the
	/// live screen on every load.
	/// </summary>
	[NonSerialized]
	public Resolution selectedResolution;
	
	public int masterVolume;
	public int effectsVolume;
	public int musicVolume;
	public int ambientVolume;
	public int menuMusicVolume;
	public int menuAmbientVolume;
	public QualityPreset qualityPreset;
	public AnisoQuality anisotropicFiltering;
	public AAQuality antiAliasing;
	public AnimationQuality animationQuality;
	public TextureQuality textureQuality;
	public ShadowQuality shadowQuality;
	public DecalQuality decalQuality;
	public bool vSyncEnabled;
	public HiddenUnitSettings hiddenUnitQuality;
	public SSAOQuality SSAOQuality;
	
	public float edgeScrollSpeed;
	public EdgeScrollMode edgeScrollMode;
	public bool invertCameraRotation;
	public bool invertCameraPan;
	
	public bool alwaysShowHPBars;
	public bool autoPause;
	
	/// <summary>
	/// Maps a Controls name to its key codes. The defaults use two slots per control, with 0, which
	/// is KeyCode.None, marking an empty slot.
	/// </summary>
	public Dictionary<string, KeyCode[]> keyBindings = new Dictionary<string, KeyCode[]>();
	
	[NonSerialized, Obsolete]
	bool invertRotation;
	
	/// <summary>
	/// Compares every stored setting except settingsVersion. Strings are compared with
	/// string.Equals, so b must not be null and this instance's selectedLanguage must not be null.
	/// </summary>
	public bool Equals (SettingsHolder b)
	{
		return this.fullscreenMode.Equals(b.fullscreenMode) &&
			this.selectedLanguage.Equals(b.selectedLanguage)&&
			this.selectedResolution.Equals(b.selectedResolution) &&
			this.masterVolume.Equals(b.masterVolume) &&
			this.effectsVolume.Equals(b.effectsVolume) &&
			this.musicVolume.Equals(b.musicVolume) &&
			this.ambientVolume.Equals(b.ambientVolume) &&
			this.menuMusicVolume.Equals(b.menuMusicVolume) &&
			this.menuAmbientVolume.Equals(b.menuAmbientVolume) &&
			this.qualityPreset.Equals(b.qualityPreset) &&
			this.anisotropicFiltering.Equals(b.anisotropicFiltering) &&
			this.antiAliasing.Equals(b.antiAliasing) &&
			this.animationQuality.Equals(b.animationQuality) &&
			this.textureQuality.Equals(b.textureQuality) &&
			this.shadowQuality.Equals(b.shadowQuality) &&
			this.decalQuality.Equals(b.decalQuality) &&
			this.vSyncEnabled.Equals(b.vSyncEnabled) &&
			this.hiddenUnitQuality.Equals(b.hiddenUnitQuality) &&
			this.SSAOQuality.Equals(b.SSAOQuality) &&
			this.edgeScrollSpeed.Equals(b.edgeScrollSpeed) &&
			this.edgeScrollMode.Equals(b.edgeScrollMode) &&
			this.invertCameraRotation.Equals(b.invertCameraRotation) &&
			this.invertCameraPan.Equals(b.invertCameraPan) &&
			this.alwaysShowHPBars.Equals(b.alwaysShowHPBars) &&
			this.autoPause.Equals(b.autoPause) &&
			SettingsHolder.CompareBindings(this.keyBindings, b.keyBindings);
	}
	
	/// <summary>
	/// Returns true when both dictionaries hold the same keys and, for each key, the same codes in
	/// the same order. Equal counts plus every dict1 key being found in dict2 means the key sets
	/// match, because dictionary keys are unique. Example: Stop mapped to [S, None] against Stop
	/// mapped to [None, S] gives false.
	/// </summary>
	public static bool CompareBindings(Dictionary<string,KeyCode[]> dict1, Dictionary<string,KeyCode[]> dict2)
	{
		return (dict1.Count == dict2.Count) && // Require equal count.
			dict1.Keys.All((string key) => dict2.ContainsKey(key) && dict1[key].SequenceEqual(dict2[key]));
	}

    /// <summary>
    /// Loads the settings from the PlayerPrefs if they exist
    /// </summary>
    public static void LoadSettings()
    {
        Debug.Log("Loading settings");
        try
        {
            // If the resource is missing, Load returns null and reading .text throws; the catch
            // then sets the revision to -1.
            TextAsset revision = (TextAsset)Resources.Load("revision", typeof(TextAsset));
            currentRevision = Int32.Parse(revision.text);

        }
        catch (Exception)
        {
            currentRevision = -1;
        }

        // GetString returns an empty string when the key is absent, which leads to the defaults
        // branch.
        string serializedSettings = PlayerPrefs.GetString("Settings");
        if (serializedSettings != null && serializedSettings.Length > 0)
        {
            //found settings to load, override defaults

            currentSettings = Utilities.StringDeSerializeObject<SettingsHolder>(serializedSettings);

            // A missing language is filled in before the version check; if that check then resets
            // the settings, this object is discarded anyway.
            if (currentSettings != null && currentSettings.selectedLanguage == null)
            {
                currentSettings.selectedLanguage = "EN";
            }

            // Example: a stored settingsVersion of 3000 is below RESET_REVISION, so every stored
            // value is replaced by defaults. A version of 3509 or higher keeps the stored values,
            // and only the bindings are repaired.
            if (currentSettings == null || currentSettings.settingsVersion < SettingsHolder.RESET_REVISION)
            {
                Debug.Log("Settings missing/incompatible, resetting defaults");
                SettingsHolder.currentSettings = SettingsHolder.GetDefaultSettings();
            }
            else
            {
                SettingsHolder.FixMissingControls(SettingsHolder.currentSettings);
            }

            // These lines run after a reset as well, so even fresh defaults take the stored screen
            // values. Each PlayerPrefs key falls back to the live screen value when it is absent,
            // and fullscreen counts as on only when the stored int is 1.
            SettingsHolder.currentSettings.selectedResolution = Screen.currentResolution;
            SettingsHolder.currentSettings.selectedResolution.width = PlayerPrefs.GetInt("Screen Manager Resolution Width", Screen.width);
            SettingsHolder.currentSettings.selectedResolution.height = PlayerPrefs.GetInt("Screen Manager Resolution Height", Screen.height);
            SettingsHolder.currentSettings.selectedResolution.refreshRate = PlayerPrefs.GetInt("RefreshRate", Screen.currentResolution.refreshRate);
            SettingsHolder.currentSettings.fullscreenMode = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0) == 1;
        }
        else
        {
            //no settings found, set default settings:
            SettingsHolder.currentSettings = SettingsHolder.GetDefaultSettings();
        }
	}
	
	/// <summary>
	/// Builds a new instance with fixed default values. FixMissingControls also calls it, just to
	/// look up the default binding for each control.
	/// </summary>
	public static SettingsHolder GetDefaultSettings ()
	{
		Debug.Log("GetDefaultSettings");
		SettingsHolder s = new SettingsHolder();

        // Without a GUIManager instance, settingsVersion stays 0.
        if (GUIManager.GetInstance() != null)
        {
        	s.settingsVersion = currentRevision;
        }
		
		s.selectedLanguage = "EN";

		//get auto language:
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InstalledUICulture;
		// Uses the OS UI culture's two-letter code in upper case, so "de" becomes "DE". The code
		// is kept only if Texts returns a display name for it; otherwise "EN" stays.
		string localLang = culture.TwoLetterISOLanguageName.ToUpper();
		string foundLang = Texts.GetLanguageDisplayName(localLang);
		
		if ( foundLang != null )
		{
			s.selectedLanguage = localLang;
		}		

		s.fullscreenMode = Screen.fullScreen;
		s.selectedResolution = Screen.currentResolution;

        s.masterVolume = 75;
        s.effectsVolume = 100;
        s.menuMusicVolume = 100;
        s.menuAmbientVolume = 100;
        s.musicVolume = 100;
        s.ambientVolume = 100;
        s.qualityPreset = QualityPreset.High;
        s.anisotropicFiltering = AnisoQuality.On;
        s.antiAliasing = AAQuality.On;
        s.animationQuality = AnimationQuality.High;
        s.textureQuality = TextureQuality.High;
        s.shadowQuality = ShadowQuality.High;
        s.vSyncEnabled = false;
        s.hiddenUnitQuality = HiddenUnitSettings.Rendered;
        s.SSAOQuality = global::SSAOQuality.High;

		s.edgeScrollSpeed = 4f;
		s.edgeScrollMode = EdgeScrollMode.Always;
		s.invertCameraRotation = false;
		s.invertCameraPan = false;
		
		s.alwaysShowHPBars = false;
		s.autoPause = false;

        // Add throws on a duplicate name. FixMissingControls indexes this dictionary by the name
        // of each control missing from stored bindings, so a control with no entry here would make
        // that lookup throw. An entry of new KeyCode[2] means unbound, because both slots are
        // KeyCode.None.
        s.keyBindings.Add(Controls.Move.ToString(), new KeyCode[] { KeyCode.Mouse0, 0 });
        s.keyBindings.Add(Controls.Stop.ToString(), new KeyCode[] { KeyCode.S, 0 });
        s.keyBindings.Add(Controls.ForceFire.ToString(), new KeyCode[] { KeyCode.Mouse1, 0 });
        s.keyBindings.Add(Controls.WalkModifier.ToString(), new KeyCode[] { KeyCode.LeftAlt, KeyCode.RightAlt });
        s.keyBindings.Add(Controls.Reload.ToString(), new KeyCode[] { KeyCode.R, 0 });
        s.keyBindings.Add(Controls.Switch_Hands.ToString(), new KeyCode[] { KeyCode.W, 0 });
        s.keyBindings.Add(Controls.Switch_FireMode.ToString(), new KeyCode[] { KeyCode.D, 0 });
        s.keyBindings.Add(Controls.Switch_Stance.ToString(), new KeyCode[] { KeyCode.C, 0 });
        s.keyBindings.Add(Controls.Toggle_Sneak.ToString(), new KeyCode[] { KeyCode.X, 0 });
        s.keyBindings.Add(Controls.Toggle_Hold_Fire.ToString(), new KeyCode[] { KeyCode.B, 0 });
        s.keyBindings.Add(Controls.PushKick.ToString(), new KeyCode[] { KeyCode.E, 0 });
        s.keyBindings.Add(Controls.Quick_Heal.ToString(), new KeyCode[] { KeyCode.Q, 0 });
        s.keyBindings.Add(Controls.Change_AmmoType.ToString(), new KeyCode[] { KeyCode.F, 0 });
        s.keyBindings.Add(Controls.Toggle_Help_Overlay.ToString(), new KeyCode[] { KeyCode.H, 0 });
        s.keyBindings.Add(Controls.Highlight_Entities.ToString(), new KeyCode[] { KeyCode.LeftControl, KeyCode.RightControl });
        s.keyBindings.Add(Controls.Use_Skill_Medicine.ToString(), new KeyCode[] { KeyCode.Alpha1, 0 });
        s.keyBindings.Add(Controls.Use_Skill_Thrown.ToString(), new KeyCode[] { KeyCode.Alpha2, 0 });
        s.keyBindings.Add(Controls.Use_Skill_Traps.ToString(), new KeyCode[] { KeyCode.Alpha3, 0 });
        s.keyBindings.Add(Controls.Use_Skill_Repair.ToString(), new KeyCode[] { KeyCode.Alpha4, 0 });
        s.keyBindings.Add(Controls.Use_Skill_Lockpick.ToString(), new KeyCode[] { KeyCode.Alpha5, 0 });
        s.keyBindings.Add(Controls.Open_Inventory.ToString(), new KeyCode[] { KeyCode.I, 0 });
        s.keyBindings.Add(Controls.Open_CharacterSheet.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Loot_All.ToString(), new KeyCode[] { KeyCode.L, 0 });
        s.keyBindings.Add(Controls.Show_scoreboard.ToString(), new KeyCode[] { KeyCode.Tab, 0 });
        s.keyBindings.Add(Controls.Show_InGameMenu.ToString(), new KeyCode[] { KeyCode.Escape, 0 });
        s.keyBindings.Add(Controls.Camera_Left.ToString(), new KeyCode[] { KeyCode.LeftArrow, 0 });
        s.keyBindings.Add(Controls.Camera_Right.ToString(), new KeyCode[] { KeyCode.RightArrow, 0 });
        s.keyBindings.Add(Controls.Camera_Up.ToString(), new KeyCode[] { KeyCode.UpArrow, 0 });
        s.keyBindings.Add(Controls.Camera_Down.ToString(), new KeyCode[] { KeyCode.DownArrow, 0 });
        s.keyBindings.Add(Controls.Camera_Zoom_Rotate.ToString(), new KeyCode[] { KeyCode.Mouse2, 0 });
        s.keyBindings.Add(Controls.Camera_Pan.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Reset_Camera.ToString(), new KeyCode[] { KeyCode.Backspace, KeyCode.None });
        s.keyBindings.Add(Controls.Manual_Roofpopping.ToString(), new KeyCode[] { KeyCode.LeftShift, KeyCode.RightShift });
        s.keyBindings.Add(Controls.Aim_Torso.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Aim_Head.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Aim_Arms.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Aim_Legs.ToString(), new KeyCode[2]);
        s.keyBindings.Add(Controls.Tactical_Pause.ToString(), new KeyCode[] { KeyCode.Space, 0 });

		return s;
	}
	
	/// <summary>
	/// If players have previously stored settings, this method makes sure missing Controls get added to their keyBindings dictionary
	/// </summary>
	/// <param name='s'>
	/// SettingsHolder, the settings to modify
	/// </param>
	static void FixMissingControls (SettingsHolder s)
	{
		// Starts by treating every Controls value as missing, then removes each one whose name is
		// among the stored keys. Stored keys that match no Controls name are collected separately.
		Dictionary<string, KeyCode[]> defaultBindings = GetDefaultSettings().keyBindings;
        List<Controls> missingBindings = new List<Controls>(Utilities.GetEnumValues<Controls>());
        List<string> unknownBindings = new List<string>();
        List<string> knownBindingNames = new List<string>();
        
        foreach (Controls c in Utilities.GetEnumValues<Controls>())
        {
        	knownBindingNames.Add(c.ToString());
        }
        
        foreach (string s2 in s.keyBindings.Keys)
        {
        	// Enum.Parse throws on a name the enum lacks, so only names already found in the known
        	// list are parsed.
        	if (knownBindingNames.Contains(s2))
			{
        		Controls c = (Controls) Enum.Parse(typeof(Controls), s2);
        		missingBindings.Remove(c);
			} else {
				unknownBindings.Add(s2);
			}
        }
        
        // Example: if the stored bindings lack Reload and contain a name "Foo" that is no control,
        // Reload gets its default [R, None] here and "Foo" is removed below.
        foreach (Controls c in missingBindings)
        {
        	s.keyBindings.Add(c.ToString(), defaultBindings[c.ToString()]);
        }
        
        // Keys are removed in a separate loop because a dictionary cannot be changed while its
        // Keys collection is being enumerated.
        foreach (string s2 in unknownBindings)
        {
        	s.keyBindings.Remove(s2);
        }
	}
	
	/// <summary>
	/// Applies the settings.
	/// </summary>
	/// <param name='settings'>
	/// The SettingsHolder storing the settings.
	/// </param>
	/// <param name='applyResolution'>
	/// whether the resolution settings should be applied.
	/// </param>
	public static void ApplySettings (SettingsHolder settings, bool applyResolution)
	{
		Debug.Log("ApplySettings");
		// The shared instance becomes this very object, and the preset branch below writes derived
		// values back into it, so the caller's object changes too.
		currentSettings = settings;

		// Volumes are stored as linear ints, with defaults of 75 and 100, and are converted to
		// decibels before being set on the mixer's exposed parameters.
		AudioMixer audioMixer = Resources.Load<AudioMixer>("AudioMixer");
		
		audioMixer.SetFloat("MasterVolume", Utilities.LinearVolumeToDB(settings.masterVolume));
		audioMixer.SetFloat("EffectsVolume", Utilities.LinearVolumeToDB(settings.effectsVolume));
		audioMixer.SetFloat("MusicVolume", Utilities.LinearVolumeToDB(settings.musicVolume));
        audioMixer.SetFloat("AmbientVolume", Utilities.LinearVolumeToDB(settings.ambientVolume));
		audioMixer.SetFloat("MenuMusicVolume", Utilities.LinearVolumeToDB(settings.menuMusicVolume));
		audioMixer.SetFloat("MenuAmbientVolume", Utilities.LinearVolumeToDB(settings.menuAmbientVolume));

		Texts.ReadTexts(settings.selectedLanguage);
	
		//Reload campaign text
		if(GameManager.GetInstance() != null && GameManager.GetInstance().currentMapData.supportedGameStyle == GameStyleID.CampaignMission)
		{
			// Campaign texts are reloaded in the new language only when the current map is a
			// campaign mission.
			Texts.ReadCampaignTexts(GameManager.GetInstance().currentMapData.mapDataLocation, GameManager.GetInstance().currentMapData.publishedFileID, GameManager.GetInstance().curentCampaignName, settings.selectedLanguage);
		}
		
		if (GUIManager.GetInstance() != null)
		{
			// Calls Start again on every TextFromFile under the GUI, inactive ones included, after
			// the new language's texts have been read.
			TextFromFile[] texts = GUIManager.GetInstance().gameObject.GetComponentsInChildren<TextFromFile>(true);
			for (int i=0; i<texts.Length; i++)
			{
				texts[i].Start();
			}
		}
		
		if (applyResolution)
		{
			// The old resolution is captured before the change so the dialog below can restore it.
			Resolution old = Screen.currentResolution;
			Debug.Log("SetResolution "+settings.selectedResolution +" fullscreen:"+settings.fullscreenMode);
			Screen.SetResolution(settings.selectedResolution.width, settings.selectedResolution.height, settings.fullscreenMode, settings.selectedResolution.refreshRate);

			// The keep-or-revert dialog appears only when the resolution actually changed and the
			// game is fullscreen. The coroutine started with the old resolution is stopped if the
			// player chooses to keep the new one.
			if (!old.Equals(settings.selectedResolution) && Screen.fullScreen)
			{
				Coroutine canelResolutionRoutine = GUIManager.GetInstance().StartCoroutine(GUIManager.GetInstance().settings.CancelResolutionRoutine(old));

				GUIManager.GetInstance().OpenMessageDialog(
					Texts.GetText("UI.Settings.KeepResolutionDialog", null), 
					DialogType.BlockingYesNoMessage, 
					delegate(bool keepResolution) {
						if (keepResolution)
						{
							Debug.Log("Accepted, keeping new resolution");
							GUIManager.GetInstance().StopCoroutine(canelResolutionRoutine);
						}
						else 
						{
							// Reverting writes the old resolution into both GUI settings copies,
							// then restores the screen with the current fullscreen state.
							GUIManager.GetInstance().settings.currentSettings.selectedResolution = old;
							GUIManager.GetInstance().settings.editedSettings.selectedResolution = old;

							Debug.Log("Cancelled, reverting resolution to "+old);
							Screen.SetResolution(old.width, old.height, Screen.fullScreen, old.refreshRate);
							
							GUIManager.GetInstance().StartCoroutine(GUIManager.GetInstance().settings.ApplyCursorConfines());
						}
					});
					
				GUIManager.GetInstance().StartCoroutine(GUIManager.GetInstance().settings.ApplyCursorConfines());
			}
		}

		QualitySettings.vSyncCount = settings.vSyncEnabled ? 1 : 0;
        Application.targetFrameRate = 240;
		
		// With the Custom preset, shadow quality picks the Unity quality level, and Off maps to
		// level 3, so Medium gives level 1. The next three values are cast straight from the
		// enums, so their numbers are passed as they are.
		if (settings.qualityPreset == QualityPreset.Custom)
		{
			switch (settings.shadowQuality)
			{
                case ShadowQuality.Low: QualitySettings.SetQualityLevel(0, true); break;
                case ShadowQuality.Medium: QualitySettings.SetQualityLevel(1, true); break;
                case ShadowQuality.High: QualitySettings.SetQualityLevel(2, true); break;
                case ShadowQuality.Off: QualitySettings.SetQualityLevel(3, true); break;
			}
			
			QualitySettings.anisotropicFiltering = (AnisotropicFiltering) settings.anisotropicFiltering;
			QualitySettings.blendWeights = (BlendWeights) settings.animationQuality;
			QualitySettings.masterTextureLimit = (int) settings.textureQuality;


		} else {
			// Here the preset's int is the quality level index, and several fields are derived
			// from it. Example: a preset with value 2 sets level 2 and gives shadowQuality,
			// SSAOQuality and decalQuality a value of 2 each. Anisotropic filtering, blend weights
			// and texture limit are read back from Unity after the level has been applied.
			QualitySettings.SetQualityLevel((int)settings.qualityPreset, true);
			settings.shadowQuality = (ShadowQuality) settings.qualityPreset;
			settings.anisotropicFiltering = (AnisoQuality) QualitySettings.anisotropicFiltering;

			// A preset with value 0 turns anti-aliasing off; any other preset in this branch turns
			// it on.
			if ((int)settings.qualityPreset == 0)
			{
				settings.antiAliasing = AAQuality.Off;
			} else if ( settings.qualityPreset != QualityPreset.Custom )
			{
				settings.antiAliasing = AAQuality.On;
			}
			
			settings.SSAOQuality = (SSAOQuality) settings.qualityPreset;
			
			settings.animationQuality = (AnimationQuality) QualitySettings.blendWeights;
			settings.textureQuality = (TextureQuality) QualitySettings.masterTextureLimit;
			settings.decalQuality = (DecalQuality) settings.qualityPreset;
			
			settings.hiddenUnitQuality = HiddenUnitSettings.Rendered;
		}
		
		if (IsoCameraMovement.GetInstance() != null)
		{
			IsoCameraMovement.GetInstance().ApplyCameraSettings();
		}
		
		if (GUIManager.GetInstance() != null && GUIManager.GetInstance().GetInputHandler() != null)
		{
			GUIManager.GetInstance().GetInputHandler().ApplyControlSettings();
		}

		// FindObjectsOfType returns only active objects, so shadow objects that are inactive now
		// are not updated here.
		TurnShadowsOnOnHighSetting[] shadowObjects = GameObject.FindObjectsOfType<TurnShadowsOnOnHighSetting>();
		foreach (TurnShadowsOnOnHighSetting shadowObj in shadowObjects)
        {
			shadowObj.UpdateShadow();
        }
	}
}
