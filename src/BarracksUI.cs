/*
 * Drives the character-list screen in two modes. With editing on, it manages saved characters;
 * with it off, it is a squad picker that builds a squad and sends it to the game. Open reads the
 * mode and saved preferences, then starts an asynchronous disk load that fills
 * availablecharacters, and FilterCharacters derives filteredCharacters from that list. Update runs
 * every frame and matches pooled list elements to filteredCharacters and selectedSquad, so the
 * other methods only change those data lists. Clicks and drops change selectedCharacter and
 * selectedSquad. DonePressed, or the countdown in Update, serializes the squad and starts the
 * level, while Close and LeaveRoom decide whether leaving must disconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// One screen that reports itself as either the barracks or the squad picker, depending on
/// enableEditing, which Open reads from GUIManager.
/// </summary>
public class BarracksUI : AbstractUIScreen {
	/// <summary>
	/// regularGreen and brightGreen are the end points GetStatColor blends between; brightBlue and
	/// brightRed mark a current stat above or below its base value.
	/// </summary>
	public static Color brightGreen = Utilities.HexToColor("d1ff9b");
	public static Color regularGreen = Utilities.HexToColor("a1b58a");
	public static Color brightBlue = Utilities.HexToColor("a0ffec");
	public static Color brightRed = Utilities.HexToColor("d80606");
	
	public FrameUI frameUI;
	public Texture emptySlotImage;
	public Transform bottomLeftPanelBarracks;
	public Transform bottomLeftPanelSquad;
	public Transform rightPanelBarracks;
	public Transform rightPanelSquad;
	public RectTransform charListScrollView;
	public DigitalNumber timer;
	/// <summary>
	/// Last countdown second that beeped, so each of the final seconds beeps only once even though
	/// Update runs many times per second.
	/// </summary>
	private int lastSecondsRemaining;
	public AudioClip timerBeep;
	public Toggle portraitToggle;
	public Toggle premadeToggle;
	public InputField nameFilter;
	
	public Transform selectedCharDetailsView;
	public ScrollRect selectedCharDetailsScrollView;
	public Text selectedCharName;
	public Text validationMsg;
	public RawImage selectedCharPortrait;
	public Image selectedCharBG;
	public Image selectedCharLockIcon;
	public Text selectedCharLockText;
	public RawImage selectedCharWeapon1;
	public RawImage selectedCharWeapon2;
	public RawImage selectedCharArmor;
	/// <summary>
	/// These three arrays are indexed in step with statIDs, so each needs at least statIDs.Length
	/// entries.
	/// </summary>
	public Image[] SelectedCharStatIcons;
	public Text[] SelectedCharStatLabels;
	public Text[] SelectedCharStatValues;
	
	public Transform inventoryListParent;
	public InventoryListElement invItemPrefab;
	/// <summary>
	/// Pooled UI elements; Update creates or destroys entries until the count matches the data
	/// list, and reassigns content by index every frame.
	/// </summary>
	private List<InventoryListElement> activeInventoryList = new List<InventoryListElement>();
	
	public Transform charListParent;
	public CharListElement charPrefab;
	private List<CharListElement> activecharList = new List<CharListElement>();
	
	public Transform squadListParent;
	public CharListElement squadPrefab;
	public GameObject squadSlotPrefab;
	private List<CharListElement> activesquadList = new List<CharListElement>();
	private List<GameObject> activesquadSlotList = new List<GameObject>();
	private CharacterData selectedCharacter = null;
	
	Inventory inventory;
	/// <summary>
	/// All characters loaded from disk, sorted by race and then by name.
	/// </summary>
	private List<CharacterData> availablecharacters = new List<CharacterData>();
	/// <summary>
	/// Subset of availablecharacters whose names match charNameFilter, in the same order;
	/// activecharList is index-aligned with it.
	/// </summary>
	private List<CharacterData> filteredCharacters = new List<CharacterData>();
	/// <summary>
	/// Characters picked for the squad, in pick order; this order is the order shown in the squad
	/// list and the order that gets serialized.
	/// </summary>
	private List<CharacterData> selectedSquad = new List<CharacterData>();

	private string charNameFilter = string.Empty;
	private StatID[] statIDs = Utilities.GetEnumValues<StatID>();
	
	private bool showPortraits = false;
	private bool showPremades = false;
	
	public Sprite[] backgroundImages;
	/// <summary>
	/// Limits forced image loads to one per frame, so uncached portraits appear gradually instead
	/// of all loading in a single frame.
	/// </summary>
	private bool loadedImageThisFrame;
	
	private bool enableEditing;
	/// <summary>
	/// Time of the previous click in SetSelectedCharacter, used to detect a double click.
	/// </summary>
	private float lastClickTime = 0f;


	public Image tutorialMsgFill;
	public Text tutorialMsgText;
	private float tutorialPulseCounter;	


	public Text mode_map_display;

	/// <summary>
	/// Ensures the countdown auto-submit fires only once per Open.
	/// </summary>
	private bool autoSubmitTriggered;

	public override GUIManager.GUIScreen getScreenEnum() {
		return enableEditing ? GUIManager.GUIScreen.barracks : GUIManager.GUIScreen.squadPicker;
	}
	/// <summary>
	/// Resets all per-visit state, because the same component is reused each time the screen opens.
	/// </summary>
	public override void Open(GUIManager.GUIScreen lastScreen) {
		enableEditing = GUIManager.GetInstance().barracksEditMode;
		
		frameUI.gameObject.SetActive(true);
		frameUI.UpdateFrameButtons(getScreenEnum());
		
		AssetDB.LoadItemPrefabs(false);
		
		gameObject.SetActive(true);
		
		// The prefabs are templates inside the hierarchy; hiding them leaves only their active
		// clones visible.
		charPrefab.gameObject.SetActive(false);
		squadPrefab.gameObject.SetActive(false);
		invItemPrefab.gameObject.SetActive(false);
		
		squadSlotPrefab.gameObject.SetActive(false);

		// A missing preference defaults to 1 here, so premades are shown by default, while
		// portraits default to 0 below.
		showPremades = (PlayerPrefs.GetInt("BarracksShowPremades", 1) > 0);
		premadeToggle.isOn = showPremades;

		// Called after the object is activated, because Unity cannot start coroutines on an
		// inactive GameObject.
		ReloadCharacters();
		selectedSquad.Clear();
		selectedCharacter = null;
		autoSubmitTriggered = false;

		// The single Inventory component is shared by every selected character;
		// SetSelectedCharacter resets it and loads it again on each selection.
		inventory = GetComponent<Inventory>();
		inventory.Reset();
		
		GUIManager.GetInstance().SetCursor(GameCursor.Normal);
		
		showPortraits = (PlayerPrefs.GetInt("BarracksShowPortraits", 0) > 0);
		portraitToggle.isOn = showPortraits;
		
		tutorialPulseCounter = 0;
		
		selectedCharDetailsView.gameObject.SetActive(false);
		selectedCharLockText.transform.parent.gameObject.SetActive(false);
		
		
		if ( enableEditing ) {
			bottomLeftPanelBarracks.gameObject.SetActive(true);
			bottomLeftPanelSquad.gameObject.SetActive(false);

			rightPanelBarracks.gameObject.SetActive(true);
			rightPanelSquad.gameObject.SetActive(false);
			
			// The character list gets more vertical room in edit mode, where the squad panels are
			// hidden.
			charListScrollView.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 606);
		} else {
			bottomLeftPanelBarracks.gameObject.SetActive(false);
			bottomLeftPanelSquad.gameObject.SetActive(true);

			rightPanelBarracks.gameObject.SetActive(false);
			rightPanelSquad.gameObject.SetActive(true);
			
			charListScrollView.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 417);
		}


		if ( GameManager.GetInstance() != null ){
			// Fills the {GAMEMODE} and {MAPNAME} placeholders of the localized template, then
			// uppercases the result.
			mode_map_display.text = Texts.GetText( "UI.Barracks.map_mode_displayText" ).Replace( "{GAMEMODE}", Texts.GetText( "UI.Generic.GameStyleID." + GameManager.GetInstance().serverConfig.gameStyle ) ).Replace( "{MAPNAME}", GameManager.GetInstance().currentMapData.name ).ToUpper();
		}
		
		
		GUIManager.GetInstance().CloseDialog();
		
		
		// One-time prompt; only the presence of the key marks it as shown, and its stored value is
		// never read.
		if ( enableEditing && !PlayerPrefs.HasKey( "ShownCharSystemVIdeoPopupAlready" ) ) {
			
			PlayerPrefs.SetString( "ShownCharSystemVIdeoPopupAlready", string.Empty );
			PlayerPrefs.Save();
			
			GUIManager.GetInstance().OpenMessageDialog( Texts.GetText( "UI.Barracks.ShowVideoPopup" ), DialogType.YesNoMessage, delegate( bool yes ) {
				if ( yes == true ) {
					Application.OpenURL( "https://youtu.be/T1_h1j5_huM" );
				}
			} );
		}
		
	}
	
	
	/// <summary>
	/// Returns true when the screen closed now. It returns false when it opened a confirmation
	/// instead; that dialog's yes-callback then closes, disconnects if needed and opens nextScreen
	/// itself.
	/// </summary>
	public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose) {
		
		if (forceClose || enableEditing) {
			CloseInternal(nextScreen);
			return true;
		} else {
			GameManager gameManager = GameManager.GetInstance();

			// In picker mode inside a game, moving anywhere other than map selection, the squad
			// picker, loading or in-game means leaving the room, so the player is asked first.
			if (gameManager != null && 
				nextScreen != GUIManager.GUIScreen.mapSelection && 
				nextScreen != GUIManager.GUIScreen.squadPicker && 
				nextScreen != GUIManager.GUIScreen.loadScreen && 
				nextScreen != GUIManager.GUIScreen.ingame
				) {
				
				GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Lobby.LeaveRoomWarning"), DialogType.YesNoMessage, delegate(bool res) {
					if (res == true) {
						CloseInternal(nextScreen);
						DisconnectIfRequired(nextScreen);
						
						GUIManager.GetInstance().CloseDialog();
						GUIManager.GetInstance().OpenNextScreen(getScreenEnum(), nextScreen);
					}
				});
				
				return false;
				
			} else {
				DisconnectIfRequired(nextScreen);
				CloseInternal(nextScreen);
				return true;
			}
		}
	}
	
	/// <summary>
	/// Going to the load screen or in-game keeps the connection; every other target leaves the game
	/// and reloads the Menu scene.
	/// </summary>
	public void DisconnectIfRequired(GUIManager.GUIScreen nextScreen) {
		bool disconnect = true;
		if (nextScreen == GUIManager.GUIScreen.loadScreen) {
			disconnect = false;
		}
		if (nextScreen == GUIManager.GUIScreen.ingame) {
			disconnect = false;
		}
		if (disconnect)
		{
			Debug.Log("RoomGUI Close() - Disconnecting, status: " + PhotonNetwork.connectionState);
			
			GameManager.Disconnect();
			GUIManager.GetInstance().CloseDialog();
			// In offline mode it also flags FrameUI to reconnect, drops Photon's offline session
			// and tries to connect online again before the scene load.
			if (PhotonNetwork.offlineMode)
			{
				FrameUI.reconnectToPhoton = true;
				PhotonNetwork.Disconnect();
				PhotonNetwork.offlineMode = false;
				LobbyUI.TryConnectToPhotonIfNecessary();
			}
			SceneManager.LoadScene("Menu");
		}
	}
	
	/// <summary>
	/// Hides the screen, destroys the pooled character, squad and inventory elements, and stops
	/// both the outer load coroutine and the disk routine it started.
	/// </summary>
	void CloseInternal(GUIManager.GUIScreen nextScreen)
	{
		gameObject.SetActive(false);
		frameUI.gameObject.SetActive(false);
		frameUI.UpdateFrameButtons(nextScreen);
		while(activecharList.Count > 0)
		{
			CharListElement charElement = activecharList[0];
			activecharList.RemoveAt(0);
			Destroy(charElement.gameObject);
		}
		while(activesquadList.Count > 0)
		{
			CharListElement charElement = activesquadList[0];
			activesquadList.RemoveAt(0);
			Destroy(charElement.gameObject);
		}
		while(activeInventoryList.Count > 0)
		{
			InventoryListElement inventoryItem = activeInventoryList[0];
			activeInventoryList.RemoveAt(0);
			Destroy(inventoryItem.gameObject);
		}
		StopCoroutine("LoadCharsAsynch");
		if (currentCharLoadRoutine != null)
			StopCoroutine(currentCharLoadRoutine);
		GUIManager.GetInstance().currentScreen.EndDrag();
	}	
	
	void Update(){

		loadedImageThisFrame = false;

		// Removing from the front is harmless because the elements are interchangeable; the loop
		// below gives each one its data by index.
		while(activecharList.Count < filteredCharacters.Count)
		{
			CharListElement charListElement = Instantiate(charPrefab.gameObject, charListParent, true).GetComponent<CharListElement>();
			activecharList.Add(charListElement);
			charListElement.gameObject.SetActive(true); 
		}
		while(activecharList.Count > filteredCharacters.Count)
		{
			CharListElement charListElement = activecharList[0];
			activecharList.RemoveAt(0);
			DestroyImmediate(charListElement.gameObject);
		}

		FaceCache faceCache = GUIManager.GetInstance().GetFaceCache();
		
		for(int i=0; i< activecharList.Count; i++)
		{
			// A non-forced lookup returns missingFace when the image isn't cached. In this list
			// the per-frame flag is set only when a forced load succeeds, so a failed load lets
			// the next character try in the same frame.
			Texture2D img = showPortraits ? faceCache.GetCachedCharacterFace(filteredCharacters[i], false) : faceCache.GetCachedPreview(filteredCharacters[i], false);
			if (img == faceCache.missingFace && !loadedImageThisFrame)
			{
				if (showPortraits)
				{
					img = faceCache.GetCachedCharacterFace(filteredCharacters[i], true);
				}
				else
				{
					img = faceCache.GetCachedPreview(filteredCharacters[i], true);
				}

				if (img != faceCache.missingFace)
				{
					loadedImageThisFrame = true;
				}
			}
			// The background comes from the name's hash modulo the array length, so a given name
			// keeps the same background for the run. Highlighting compares fileName, and squad
			// membership uses selectedSquad.Contains.
			activecharList[i].UpdateUI(filteredCharacters[i], showPortraits? null : backgroundImages[Mathf.Abs(filteredCharacters[i].name.GetHashCode()) % backgroundImages.Length], img, (selectedCharacter != null && filteredCharacters[i].fileName == selectedCharacter.fileName), selectedSquad.Contains(filteredCharacters[i]));	
		}

		if(selectedCharacter != null)
		{
			selectedCharDetailsView.gameObject.SetActive(true);
			
			string errMsg = string.Empty;
			// RankLocked shows the lock overlay with the message instead of the validation text;
			// other errors show in validationMsg.
			CharacterValidationError valErr = selectedCharacter.Validate(out errMsg);
			if ( valErr != CharacterValidationError.None ) {
				if ( valErr == CharacterValidationError.RankLocked ) {
					selectedCharLockIcon.gameObject.SetActive(true);
					selectedCharLockText.text = errMsg;
					selectedCharLockText.transform.parent.gameObject.SetActive(true);
					validationMsg.text = string.Empty;
				} else {
					selectedCharLockIcon.gameObject.SetActive(false);
					selectedCharLockText.transform.parent.gameObject.SetActive(false);
					validationMsg.text = errMsg;
				}
			} else {
				selectedCharLockIcon.gameObject.SetActive(false);
				selectedCharLockText.transform.parent.gameObject.SetActive(false);
				validationMsg.text = string.Empty;
			}
			
			selectedCharName.text = selectedCharacter.name;
			
			// The detail image is the opposite kind to the list: a face when the list shows
			// previews, and a preview when it shows faces. It is always force-loaded.
			selectedCharPortrait.texture = showPortraits ? faceCache.GetCachedPreview(selectedCharacter, true) : faceCache.GetCachedCharacterFace(selectedCharacter, true);
			selectedCharBG.sprite = backgroundImages[Mathf.Abs(selectedCharacter.name.GetHashCode()) % backgroundImages.Length];
			
			for(int i = 0; i < statIDs.Length; i++)
			{
				// These four stats are skipped, and their icon, label and value entries are left
				// as they were.
				if (statIDs[i] == StatID.limbRegenRate || statIDs[i] == StatID.knockDownResistance || statIDs[i] == StatID.knockOutResistance || statIDs[i] == StatID.unused)
				{
					continue;
				}
				
				float baseVal = selectedCharacter.GetBaseProperties().GetStatValue(statIDs[i]);
				float newVal = selectedCharacter.GetCurrentProperties().GetStatValue(statIDs[i]);
				Color statColor = GetStatColor(statIDs[i]);
				Color valueColor = GetCharPropertyColor(baseVal, newVal, statColor);
				
				SelectedCharStatIcons[i].color = statColor;
				SelectedCharStatLabels[i].color = statColor;
				SelectedCharStatValues[i].color = valueColor;
				
				// The value is rounded to a whole number and then formatted with the stat's own
				// pattern.
				SelectedCharStatValues[i].text = Mathf.RoundToInt(newVal).ToString(Stats.GetFormatPattern(statIDs[i]));
			}
			
			// Slots 1 and 2 feed the weapon images and slot 0 the armor image; an empty image
			// falls back to emptySlotImage.
			selectedCharWeapon1.texture = (inventory.slots[1].GetImage() == null) ? emptySlotImage : inventory.slots[1].GetImage();
			selectedCharWeapon2.texture = (inventory.slots[2].GetImage() == null) ? emptySlotImage : inventory.slots[2].GetImage();
			selectedCharArmor.texture = (inventory.slots[0] == null) ? emptySlotImage : inventory.slots[0].GetImage();
			
			UpdateDynamicList<InventoryListElement, Item>(invItemPrefab, activeInventoryList, inventory.items);
		}
		else {
			selectedCharDetailsView.gameObject.SetActive(false);
		}

		if(enableEditing == false)
		{
			// The countdown only runs for non-mission game styles while the game is still
			// Starting; otherwise the timer is hidden.
			if (GameManager.GetInstance() != null && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission && GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.CampaignMission && GameManager.GetInstance().currentState == GameState.Starting)
			{
				float timeRemaining = GameManager.GetInstance().GetSquadPickTimeLeft();
				int minute = (int)(timeRemaining / 60);
				int second = (int)(timeRemaining % 60);
				// Packs minutes and seconds into MMSS digits, e.g. 125.7 seconds left gives minute
				// 2, second 5 and displays 205.
				timer.displayedNumber = minute * 100 + second;
				if (minute == 0 && second <= 10 && lastSecondsRemaining != second)
				{
					GUIManager.GetInstance().PlayUISound(timerBeep);
					lastSecondsRemaining = second;
				}

				if (minute == 0 && second <= 10)
				{
					// In the last ten seconds the timer visibility flips every 0.25 s, making it
					// blink.
					if (Utilities.EveryUnscaledXSeconds("BarracksTimerBlink", 0.25f))
					{
						timer.gameObject.SetActive(!timer.gameObject.activeInHierarchy);
					}
				}
				else
				{
					timer.gameObject.SetActive(true);
				}

				// At one second or less, a non-empty squad is submitted automatically. Late
				// joiners go straight to the in-game screen instead of loading the level.
				if (minute == 0 && second <= 1 && selectedSquad.Count > 0 && !autoSubmitTriggered && GameManager.GetInstance().currentState == GameState.Starting) {
					autoSubmitTriggered = true;
					GameManager.GetInstance().SetCharacters(Utilities.Serialize(selectedSquad), PhotonNetwork.player);

					if (!GameManager.lateJoining)
					{
						GameManager.GetInstance().LoadLevel();
					}
					else
					{
						GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame, false);
					}	
				}
			}
			else
			{
				timer.gameObject.SetActive(false);
			}

			while(activesquadList.Count < selectedSquad.Count)
			{
				CharListElement charListElement = Instantiate(squadPrefab.gameObject, squadListParent, true).GetComponent<CharListElement>();
				charListElement.transform.SetAsLastSibling();
				activesquadList.Add(charListElement);
				charListElement.gameObject.SetActive(true); 
			}
			while(activesquadList.Count > selectedSquad.Count)
			{
				CharListElement charListElement = activesquadList[0];
				activesquadList.RemoveAt(0);
				DestroyImmediate(charListElement.gameObject);
			}
			for(int i=0; i< activesquadList.Count; i++)
			{
				Texture2D img = showPortraits ? faceCache.GetCachedCharacterFace(selectedSquad[i], false) : faceCache.GetCachedPreview(selectedSquad[i], false);
				// Unlike the character list, the flag is set before the attempt, so at most one
				// forced squad image load happens per frame even if it fails.
				if (img == faceCache.missingFace && !loadedImageThisFrame)
				{
					loadedImageThisFrame = true;
					if (showPortraits)
					{
						img = faceCache.GetCachedCharacterFace(selectedSquad[i], true);
					}
					else
					{
						img = faceCache.GetCachedPreview(selectedSquad[i], true);
					}
				}
				activesquadList[i].UpdateUI(selectedSquad[i], showPortraits? null : backgroundImages[Mathf.Abs(selectedSquad[i].name.GetHashCode()) % backgroundImages.Length], img, true, true);
			}
			// Empty-slot placeholders fill the gap up to squadSize; e.g. squadSize 4 with 1 picked
			// keeps 3 slots.
			while (GameManager.GetInstance() != null && activesquadSlotList.Count < (GameManager.GetInstance().GetServerConfig().squadSize - selectedSquad.Count))
			{
				GameObject squadSlotElement = Instantiate(squadSlotPrefab.gameObject, squadListParent, true);
				squadSlotElement.transform.SetAsLastSibling();
				activesquadSlotList.Add(squadSlotElement);
				squadSlotElement.gameObject.SetActive(true);
			}
			while (GameManager.GetInstance() != null && activesquadSlotList.Count > (GameManager.GetInstance().GetServerConfig().squadSize - selectedSquad.Count))
			{
				GameObject squadSlotElement = activesquadSlotList[0];
				activesquadSlotList.RemoveAt(0);
				DestroyImmediate(squadSlotElement.gameObject);
			}
			// New squad elements are appended last, so the slots are moved back to the end to stay
			// after the characters.
			for(int i=0; i< activesquadSlotList.Count; i++) {
				activesquadSlotList[i].transform.SetAsLastSibling();
			}

			if(selectedSquad.Count == 0)
			{
				// Pulses while no squad is picked: abs(sin) repeats every π seconds, fill alpha
				// ranges 0–0.1 and text alpha 0.1–1, and the mode/map label follows the text tint.
				tutorialPulseCounter +=  Time.deltaTime;	
				float pulseAmt = Mathf.Abs( Mathf.Sin(tutorialPulseCounter) );
				
				tutorialMsgFill.gameObject.SetActive(true);
				Color fillTint = tutorialMsgFill.color;
				fillTint.a = Mathf.Lerp(0f,0.1f,pulseAmt);
				tutorialMsgFill.color = fillTint;
				
				tutorialMsgText.gameObject.SetActive(true);
				Color textTint = tutorialMsgText.color;
				textTint.a = Mathf.Lerp(0.1f,1f,pulseAmt);
				tutorialMsgText.color = textTint;
				
				mode_map_display.color = textTint;
			}
			else
			{
				tutorialMsgFill.gameObject.SetActive(false);
				tutorialMsgText.gameObject.SetActive(false);
			}
		}else{
			tutorialMsgFill.gameObject.SetActive(false);
			tutorialMsgText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Selecting a character resets the shared inventory, loads that character's items into it and
	/// recomputes the character's current properties for the detail panel.
	/// </summary>
	public void SetSelectedCharacter(CharListElement element)
	{
		bool doubleclick = (selectedCharacter == element.characterData);
		
		selectedCharacter = element.characterData;
		
		inventory.Reset();
		selectedCharacter.LoadInventory(inventory);
		selectedCharacter.Init(null, inventory);
		selectedCharacter.CalculateCurrentProperties();
		
		selectedCharDetailsScrollView.verticalNormalizedPosition = 1;
		
		// A double click is a second click on the same character within 0.3 s. In edit mode it
		// opens the editor. In picker mode it adds a character from the list when there is room,
		// or removes one clicked in the squad list.
		if ( doubleclick && Time.time - lastClickTime < 0.3f ) {
			if ( enableEditing ) {
				EditSelectedChar();
			} else {
				
				if ( element.transform.parent == charListParent && enableEditing == false && GameManager.GetInstance() != null && GameManager.GetInstance().GetServerConfig().squadSize > selectedSquad.Count ) {
					string outErrorMessage = string.Empty;
					
					// Editor and debug builds skip validation, so invalid characters can be added
					// there.
					if ( Application.isEditor || Debug.isDebugBuild || selectedCharacter.Validate( out outErrorMessage ) == CharacterValidationError.None ) {
						selectedSquad.Add( selectedCharacter );
					} else {
						GUIManager.GetInstance().OpenMessageDialog( outErrorMessage, DialogType.OkMessage, null );
					}
				}
				if ( element.transform.parent == squadListParent ) {
					selectedSquad.Remove(selectedCharacter);
				}
			}
		}
		
		// Updated on every click, so a third quick click also counts as a double click against the
		// second.
		lastClickTime = Time.time;
	}

	/// <summary>
	/// Blends from regularGreen toward brightGreen by the share of the race's plus points spent on
	/// this stat; a stat with zero plus points stays regularGreen.
	/// </summary>
	private Color GetStatColor(StatID statID)
	{
		int plusPoints = AssetDB.GetInstance().balanceData.GetRaceData(selectedCharacter.race).statBounds.GetStatBounds(statID).plusPoints;
		return Color.Lerp(regularGreen, brightGreen, plusPoints == 0 ? 0 : (selectedCharacter.spentStatPoints.GetStatValue(statID)/plusPoints));
	}

	public Color GetCharPropertyColor(float baseValue, float currentValue, Color defaultColor)
	{
		// Mathf.Approximately absorbs float noise, so tiny differences from recalculation don't
		// recolor a stat.
		if (Mathf.Approximately(baseValue, currentValue))
			return defaultColor;
		else if (baseValue < currentValue)
			return brightBlue;
		return brightRed;
	}
	
	
	/// <summary>
	/// Starting by name lets both this method and CloseInternal stop the running load by name, so
	/// only one load runs at a time.
	/// </summary>
	public void ReloadCharacters(){
		StopCoroutine("LoadCharsAsynch");
		StartCoroutine("LoadCharsAsynch");
	}
	
	
	IEnumerator currentCharLoadRoutine = null;
	/// <summary>
	/// Each character found triggers a re-sort and re-filter, so the list fills in while loading. A
	/// final sort and filter run once the disk routine finishes.
	/// </summary>
	private IEnumerator LoadCharsAsynch(){
		
		availablecharacters.Clear();
		filteredCharacters.Clear();
		
		// Stops any disk routine left from an earlier load before starting a new one.
		if (currentCharLoadRoutine != null)
			StopCoroutine(currentCharLoadRoutine);
		
		currentCharLoadRoutine = CharacterData.GetAllCharactersOnDiskAsynch( showPremades, 
			delegate( CharacterData charData ) {
				availablecharacters.Add( charData );
				availablecharacters = availablecharacters
							.OrderBy(x => x.race)
							.ThenBy(x => x.name)
							.ToList();
				FilterCharacters();
			}
		);
		
		yield return StartCoroutine( currentCharLoadRoutine );
		
		availablecharacters = availablecharacters
					.OrderBy(x => x.race)
					.ThenBy(x => x.name)
					.ToList();
		
		FilterCharacters();
	}

	/// <summary>
	/// Only flips and saves the preference; Update picks up the new mode on the next frame.
	/// </summary>
	public void TogglePortraits()
	{
		showPortraits = !showPortraits;
		
		PlayerPrefs.SetInt("BarracksShowPortraits", showPortraits ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Premade visibility changes which files are loaded, so a full reload follows.
	/// </summary>
	public void TogglePremades()
	{
		showPremades = !showPremades;
		
		PlayerPrefs.SetInt("BarracksShowPremades", showPremades ? 1 : 0);
		PlayerPrefs.Save();
		
		ReloadCharacters();
	}

	public void SetNameFilter(string nameFilter)
	{
		charNameFilter = nameFilter;
		FilterCharacters();
	}

	/// <summary>
	/// Case-insensitive substring match on the name; a null or empty filter keeps every character.
	/// The sorted order of availablecharacters is preserved.
	/// </summary>
	private void FilterCharacters()
	{
		filteredCharacters.Clear();
		
		if (charNameFilter != null && charNameFilter.Length > 0)
		{
			foreach(CharacterData character in availablecharacters)
			{
				if (character.name.IndexOf(charNameFilter, StringComparison.OrdinalIgnoreCase) != -1)
				{
					filteredCharacters.Add(character);
				}
			}
		}
		else
		{
			filteredCharacters.AddRange(availablecharacters);
		}
	}

	public void CreateNewChar()
	{
		GUIManager.GetInstance().CloseDialog();
		GUIManager.GetInstance().CreateNewChar();
	}
	
	public void EditSelectedChar()
	{
		if (selectedCharacter != null)
		{
			GUIManager.GetInstance().EditCharacter(selectedCharacter);
		}
		else
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.SelectionRequired"), DialogType.OkMessage);
		}
	}
	
	/// <summary>
	/// After confirmation, the file is deleted and the character is removed from both lists; Update
	/// shrinks the pool on the next frame.
	/// </summary>
	public void DeleteSelectedChar()
	{
		if (selectedCharacter != null)
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.DeleteWarningPopupText").Replace("{NAME}", selectedCharacter.name), DialogType.YesNoMessage, 
				delegate(bool res) {
					if (res){
						Debug.Log("Delete callback");
						CharacterData.DeleteCharFromDisk(selectedCharacter);
						availablecharacters.Remove(selectedCharacter);
						filteredCharacters.Remove(selectedCharacter);
						selectedCharacter = null;
					}
				}
			);
			
		}
		else
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.SelectionRequired"), DialogType.OkMessage);
		}
	}

	/// <summary>
	/// Dragging from the squad list to the barracks removes a character. Dragging the other way
	/// adds one, but only when there is room and, outside editor and debug builds, when it
	/// validates.
	/// </summary>
	public override void ProcessDrop(DropEvent dropEvent)
	{
		if (dropEvent.dragSource == DragLocation.SquadList && dropEvent.dragReceiver == DragLocation.Barracks)
		{
			selectedSquad.Remove((CharacterData)dropEvent.droppedItem);
		}
		if (dropEvent.dragSource == DragLocation.Barracks && dropEvent.dragReceiver == DragLocation.SquadList && GameManager.GetInstance() != null && GameManager.GetInstance().GetServerConfig().squadSize > selectedSquad.Count)
		{
			CharacterData charData = (CharacterData)dropEvent.droppedItem;
			string outErrorMessage = string.Empty;
			
			if ( Application.isEditor || Debug.isDebugBuild || charData.Validate( out outErrorMessage ) == CharacterValidationError.None ) {
				selectedSquad.Add(charData);
			} else {
				GUIManager.GetInstance().OpenMessageDialog( outErrorMessage, DialogType.OkMessage, null );
			}
		}
	}

	/// <summary>
	/// Requires at least one picked character, then sends the serialized squad for the local Photon
	/// player. The level loads only while the game is Starting and the player is not late joining;
	/// otherwise the screen switches to in-game.
	/// </summary>
	public void DonePressed()
	{
		if (selectedSquad.Count > 0)
		{
			GameManager.GetInstance().SetCharacters(Utilities.Serialize(selectedSquad), PhotonNetwork.player);

			if (GameManager.GetInstance().currentState == GameState.Starting &&
				!GameManager.lateJoining)
			{
				GameManager.GetInstance().LoadLevel();
			}
			else
			{
				GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
			}
		}
		else
		{
			GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.SelectionRequired"), DialogType.OkMessage);
		}
		// Clears any drag in progress and Unity's input axis state, whether or not submission
		// happened.
		GUIManager.GetInstance().currentScreen.EndDrag();
		Input.ResetInputAxes();
	}

	/// <summary>
	/// Always asks for confirmation. On yes it disconnects, closes, opens the lobby and, in offline
	/// mode, flags a Photon reconnect.
	/// </summary>
	public void LeaveRoom()
	{
		GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Lobby.LeaveRoomWarning"), DialogType.YesNoMessage, delegate(bool res) {
			if (!res) {
				return;
			}
			GameManager.Disconnect();
			CloseInternal(GUIManager.GUIScreen.lobby);
			
			GUIManager.GetInstance().CloseDialog();
			GUIManager.GetInstance().OpenNextScreen(getScreenEnum(), GUIManager.GUIScreen.lobby);
			if (PhotonNetwork.offlineMode)
			{
				FrameUI.reconnectToPhoton = true;
				PhotonNetwork.Disconnect();
				PhotonNetwork.offlineMode = false;
			}
		});
	}
}
