/*
 * Runs the recruiting window, where a player picks squad members from the campaign's barracks
 * roster. Open reads the roster into availablecharacters, filters it by name into
 * filteredCharacters and copies the player's current characters into selectedSquad. Update then
 * rebuilds the list entries, empty squad slots, the selected character's stat and gear panel and a
 * pulsing hint from these lists every frame. Double clicks and drags between the barracks and
 * squad lists change only selectedSquad, and never remove its first entry. DonePressed applies the
 * difference to the player's units, despawning dropped members and spawning new ones.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using System;

public class RecruitMasterUI : MonoBehaviour
{
    /// <summary>
    /// Stat colours: the green shades scale with the stat points spent, and blue or red marks a
    /// current value above or below the base value.
    /// </summary>
    public static Color brightGreen = Utilities.HexToColor("d1ff9b");
    public static Color regularGreen = Utilities.HexToColor("a1b58a");
    public static Color brightBlue = Utilities.HexToColor("a0ffec");
    public static Color brightRed = Utilities.HexToColor("d80606");

    public Texture emptySlotImage;

    public RectTransform charListScrollView;

    private int lastSecondsRemaining = 0;
    public AudioClip timerBeep;

    public Toggle portraitToggle;
    public InputField nameFilter;

    public Transform selectedCharDetailsView;
    public ScrollRect selectedCharDetailsScrollView;
    public Text selectedCharName;
    public RawImage selectedCharPortrait;
    public Image selectedCharBG;
    public Image selectedCharLockIcon;
    public Text selectedCharLockText;
    public RawImage selectedCharWeapon1;
    public RawImage selectedCharWeapon2;
    public RawImage selectedCharArmor;
    public Image[] SelectedCharStatIcons;
    public Text[] SelectedCharStatLabels;
    public Text[] SelectedCharStatValues;

    public Transform inventoryListParent;
    public InventoryListElement invItemPrefab;

    public Transform charListParent;
    public RecruitListElement charPrefab;

    public Transform squadListParent;
    public RecruitListElement squadPrefab;
    public GameObject squadSlotPrefab;

    private List<InventoryListElement> activeInventoryList = new List<InventoryListElement>();

    /// <summary>
    /// Live entries kept index-aligned with filteredCharacters and selectedSquad; Update matches
    /// their counts every frame and rebinds each entry to the character at its index.
    /// </summary>
    private List<RecruitListElement> activecharList = new List<RecruitListElement>();
    private List<RecruitListElement> activesquadList = new List<RecruitListElement>();
    private List<GameObject> activesquadSlotList = new List<GameObject>();

    /// <summary>
    /// Roster characters the player may recruit, sorted by experience and then by name;
    /// filteredCharacters is the subset whose names contain charNameFilter.
    /// </summary>
    private List<CharacterData> availablecharacters = new List<CharacterData>();
    private List<CharacterData> filteredCharacters = new List<CharacterData>();
    /// <summary>
    /// Entry 0 is the player's own first character, copied in Open; clicks and drops never remove
    /// it, and Update draws it with the lock icon.
    /// </summary>
    private List<CharacterData> selectedSquad = new List<CharacterData>();
    private CharacterData selectedCharacter;
    private Inventory inventory;
    private bool showPortraits;
    private string charNameFilter = string.Empty;

    /// <summary>
    /// Every StatID in enum order; Update uses a stat's position here as the index into the
    /// SelectedCharStat arrays, so each shown stat needs an entry at that index.
    /// </summary>
    private StatID[] statIDs = Utilities.GetEnumValues<StatID>();

    public Sprite[] backgroundImages;

    /// <summary>
    /// Cleared every frame; once set, later entries in the same frame show only what is already
    /// cached, so face loading is spread over frames.
    /// </summary>
    private bool loadedImageThisFrame = false;

    /// <summary>
    /// Time of the previous selection click, used by SetSelectedCharacter to detect a second click
    /// within 0.3 seconds.
    /// </summary>
    private float lastClickTime = 0.0f;

    public Image tutorialMsgFill;
    public Text tutorialMsgText;
    private float tutorialPulseCounter;

    private IEnumerator currentCharLoadRoutine;

    private bool autoSubmitTriggered;

    public void Open()
    {
        AssetDB.LoadItemPrefabs(false);
        gameObject.SetActive(true);
        // These are templates that Update clones; they stay inactive so they never appear as
        // entries themselves.
        charPrefab.gameObject.SetActive(false);
        squadPrefab.gameObject.SetActive(false);
        invItemPrefab.gameObject.SetActive(false);
        squadSlotPrefab.gameObject.SetActive(false);

        // ReloadCharacters needs the local player's PlayerInfo with a first unit, because that
        // unit's experience caps which roster characters are listed.
        ReloadCharacters();

        selectedSquad.Clear();
        selectedCharacter = null;

        PlayerInfo myInfo = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

        // The squad starts as the player's current characters, so DonePressed changes nothing
        // unless the player edits it.
        selectedSquad.AddRange(myInfo.characters);

        autoSubmitTriggered = false;

        inventory = GetComponent<Inventory>();
        inventory.Reset();

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        // Portrait mode persists in PlayerPrefs, and any stored value above 0 means portraits.
        showPortraits = PlayerPrefs.GetInt("BarracksShowPortraits", 0) > 0;

        portraitToggle.isOn = showPortraits;

        tutorialPulseCounter = 0.0f;
        selectedCharDetailsView.gameObject.SetActive(false);
        selectedCharLockText.transform.parent.gameObject.SetActive(false);

        GUIManager.GetInstance().CloseDialog();
    }

    public void Close()
    {
        CloseInternal();
    }

    private void CloseInternal()
    {
        gameObject.SetActive(false);

        // Only the character, squad and inventory entries are destroyed; the empty slot objects in
        // activesquadSlotList are kept and reused by Update after the next Open.
        while (activecharList.Count > 0)
        {
            RecruitListElement toDestroy = activecharList[0];
            activecharList.RemoveAt(0);

            GameObject.Destroy(toDestroy.gameObject);
        }

        while (activesquadList.Count > 0)
        {
            RecruitListElement toDestroy = activesquadList[0];
            activesquadList.RemoveAt(0);

            GameObject.Destroy(toDestroy.gameObject);
        }

        while (activeInventoryList.Count > 0)
        {
            InventoryListElement toDestroy = activeInventoryList[0];
            activeInventoryList.RemoveAt(0);

            GameObject.Destroy(toDestroy.gameObject);
        }

        StopCoroutine("LoadCharsAsynch");

        if (currentCharLoadRoutine != null)
        {
            StopCoroutine(currentCharLoadRoutine);
        }

        // Ends any drag still in progress, since the entries that could have started it are being
        // destroyed.
        GUIManager.GetInstance().currentScreen.EndDrag();
    }

    private void Update()
    {
        loadedImageThisFrame = false;

        // Entries are reused by position: only their count is matched to filteredCharacters, and
        // the loop below rebinds each one to the character at its index.
        while (activecharList.Count < filteredCharacters.Count)
        {
            RecruitListElement recruitListElement = (GameObject.Instantiate(charPrefab.gameObject,
                charListParent, true) as GameObject).GetComponent<RecruitListElement>();

            activecharList.Add(
                recruitListElement
            );

            recruitListElement.gameObject.SetActive(true);
        }

        while (activecharList.Count > filteredCharacters.Count)
        {
            RecruitListElement toDestroy = activecharList[0];
            activecharList.RemoveAt(0);

            // DestroyImmediate takes the surplus entry out of charListParent in this same frame
            // rather than at the end of the frame.
            GameObject.DestroyImmediate(toDestroy.gameObject);
        }

        FaceCache faceCache = GUIManager.GetInstance().GetFaceCache();

        for (int i = 0; i < activecharList.Count; ++i)
        {
            // The lookup with false is tried first; only if it returns missingFace, and no face
            // has been loaded yet this frame, is it repeated with true.
            Texture2D texture = showPortraits ? faceCache.GetCachedCharacterFace(filteredCharacters[i], false) : faceCache.GetCachedPreview(filteredCharacters[i], false);

            if (texture == faceCache.missingFace && !loadedImageThisFrame)
            {
                if (showPortraits)
                {
                    texture = faceCache.GetCachedCharacterFace(filteredCharacters[i], true);
                }
                else
                {
                    texture = faceCache.GetCachedPreview(filteredCharacters[i], true);
                }

                // The flag is set only when a real face came back, so a face that stays missing
                // does not stop the next entry from trying in this frame.
                if (texture != faceCache.missingFace)
                {
                    loadedImageThisFrame = true;
                }
            }

            // With portraits shown no background is passed; otherwise the sprite is chosen by name
            // hash, e.g. a hash of -7 with 4 sprites gives Abs(-7) % 4 = 3. Selection is matched
            // by guid, and barracks entries are never drawn as locked.
            activecharList[i].UpdateUI(
                filteredCharacters[i],
                showPortraits ? null : backgroundImages[Mathf.Abs(filteredCharacters[i].name.GetHashCode()) % backgroundImages.Length],
                texture,
                selectedCharacter != null && filteredCharacters[i].guid == selectedCharacter.guid,
                false
            );
        }

        if (selectedCharacter != null)
        {
            selectedCharDetailsView.gameObject.SetActive(true);

            selectedCharName.text = selectedCharacter.name;

            // The details portrait uses the other image type from the list: the preview when the
            // list shows portraits, and the face otherwise.
            selectedCharPortrait.texture = showPortraits ? faceCache.GetCachedPreview(selectedCharacter, true) : faceCache.GetCachedCharacterFace(selectedCharacter, true);
            selectedCharBG.sprite = backgroundImages[Mathf.Abs(selectedCharacter.name.GetHashCode()) % backgroundImages.Length];

            for (int i = 0; i < statIDs.Length; ++i)
            {
                // These four stats have no row in the details panel; their icon, label and value
                // entries are left untouched.
                if (statIDs[i] == StatID.limbRegenRate ||
                    statIDs[i] == StatID.knockDownResistance ||
                    statIDs[i] == StatID.knockOutResistance ||
                    statIDs[i] == StatID.unused)
                {
                    continue;
                }

                float baseValue = selectedCharacter.GetBaseProperties().GetStatValue(statIDs[i]);
                float currentValue = selectedCharacter.GetCurrentProperties().GetStatValue(statIDs[i]);
                // Labels move from regularGreen toward brightGreen as the stat's spent points
                // grow, and the value turns blue or red when the current value differs from the
                // base value.
                Color color = GetStatColor(statIDs[i]);
                Color valueColor = GetCharPropertyColor(baseValue, currentValue, color);

                SelectedCharStatIcons[i].color = color;
                SelectedCharStatLabels[i].color = color;
                SelectedCharStatValues[i].color = valueColor;

                // The value is rounded to a whole number before formatting, e.g. 12.6 is shown as
                // 13 using the stat's pattern.
                SelectedCharStatValues[i].text = Mathf.RoundToInt(currentValue).ToString(Stats.GetFormatPattern(statIDs[i]));
            }

            // The inventory was filled for the selected character by SetSelectedCharacter; a slot
            // with no image shows emptySlotImage.
            selectedCharWeapon1.texture = inventory.slots[(int)InventorySlot.Hand1].GetImage() == null ? emptySlotImage : inventory.slots[(int)InventorySlot.Hand1].GetImage();
            selectedCharWeapon2.texture = inventory.slots[(int)InventorySlot.Hand2].GetImage() == null ? emptySlotImage : inventory.slots[(int)InventorySlot.Hand2].GetImage();
            selectedCharArmor.texture = inventory.slots[(int)InventorySlot.Armor] == null || inventory.slots[(int)InventorySlot.Armor].GetImage() == null ? emptySlotImage : inventory.slots[(int)InventorySlot.Armor].GetImage();
            AbstractUIScreen.UpdateDynamicList<InventoryListElement, Item>(invItemPrefab, activeInventoryList,
                inventory.items);
        }
        else
        {
            selectedCharDetailsView.gameObject.SetActive(false);
        }

        // Same reuse-by-position scheme as the character list, so activesquadList[i] always shows
        // selectedSquad[i].
        while (activesquadList.Count < selectedSquad.Count)
        {
            RecruitListElement recruitListElement = (GameObject.Instantiate(squadPrefab.gameObject,
                squadListParent, true) as GameObject).GetComponent<RecruitListElement>();

            recruitListElement.transform.SetAsLastSibling();

            activesquadList.Add(
                recruitListElement
            );

            recruitListElement.gameObject.SetActive(true);
        }

        while (activesquadList.Count > selectedSquad.Count)
        {
            RecruitListElement toDestroy = activesquadList[0];
            activesquadList.RemoveAt(0);

            GameObject.DestroyImmediate(toDestroy.gameObject);
        }

        for (int i = 0; i < activesquadList.Count; ++i)
        {
            Texture2D texture = showPortraits ? faceCache.GetCachedCharacterFace(selectedSquad[i], false) : faceCache.GetCachedPreview(selectedSquad[i], false);

            if (texture == faceCache.missingFace && !loadedImageThisFrame)
            {
                // Here the flag is set before the load, so only one squad face is tried per frame
                // even if it stays missing, and none is tried if the character list already loaded
                // one.
                loadedImageThisFrame = true;
                if (showPortraits)
                {
                    texture = faceCache.GetCachedCharacterFace(selectedSquad[i], true);
                }
                else
                {
                    texture = faceCache.GetCachedPreview(selectedSquad[i], true);
                }
            }

            // Squad entries are always drawn as selected, and only index 0 gets the lock icon and
            // the in-squad name colour.
            activesquadList[i].UpdateUI(
                selectedSquad[i],
                showPortraits ? null : backgroundImages[Mathf.Abs(selectedSquad[i].name.GetHashCode()) % backgroundImages.Length],
                texture,
                true,
                i == 0
            );
        }

        // Empty placeholders fill the squad up to squadSize, e.g. squadSize 4 with 1 member gives
        // 3 slots. If the members exceed squadSize the target is negative, and the loop below
        // removes every slot.
        while (GameManager.GetInstance() != null && activesquadSlotList.Count < GameManager.GetInstance().GetServerConfig().squadSize - selectedSquad.Count)
        {
            GameObject newSlot = GameObject.Instantiate(squadSlotPrefab.gameObject,
                squadListParent, true);

            newSlot.transform.SetAsLastSibling();

            activesquadSlotList.Add(
                newSlot
            );

            newSlot.gameObject.SetActive(true);
        }

        while (GameManager.GetInstance() != null && activesquadSlotList.Count > GameManager.GetInstance().GetServerConfig().squadSize - selectedSquad.Count)
        {
            GameObject toRemove = activesquadSlotList[0];
            activesquadSlotList.RemoveAt(0);

            GameObject.DestroyImmediate(toRemove.gameObject);
        }

        // move empty slots to end of list so they come after squad members
        for (int i = 0; i < activesquadSlotList.Count; ++i)
        {
            activesquadSlotList[i].transform.SetAsLastSibling();
        }

        // tutorial hint
        if (selectedSquad.Count == 0)
        {
            // The hint pulses with |sin(t)| in seconds, so one pulse lasts π seconds; fill alpha
            // runs from 0 to 0.1 and text alpha from 0.1 to 1. The counter is reset only in Open.
            tutorialPulseCounter += Time.deltaTime;

            float a = Mathf.Abs(Mathf.Sin(tutorialPulseCounter));

            tutorialMsgFill.gameObject.SetActive(true);
            Color c = tutorialMsgFill.color;
            c.a = Mathf.Lerp(0.0f, 0.1f, a);
            tutorialMsgFill.color = c;

            tutorialMsgText.gameObject.SetActive(true);
            c = tutorialMsgText.color;
            c.a = Mathf.Lerp(0.1f, 1.0f, a);
            tutorialMsgText.color = c;
        }
        else
        {
            tutorialMsgFill.gameObject.SetActive(false);
            tutorialMsgText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selects the clicked entry's character and loads its inventory into the shared Inventory so
    /// Update can show its stats and gear. A second click on the same character within 0.3 seconds
    /// adds it from the barracks list or removes it from the squad list.
    /// </summary>
    public void SetSelectedCharacter(RecruitListElement element)
    {
        // Computed before the assignment below, since that assignment always makes the two equal.
        bool sameSelected = selectedCharacter == element.characterData;
        selectedCharacter = element.characterData;
        // One Inventory component serves every character, so it is cleared before this character's
        // items are loaded; the current properties that Update compares against the base stats are
        // then recalculated.
        inventory.Reset();
        selectedCharacter.LoadInventory(inventory, false);
        selectedCharacter.Init(null, inventory);
        selectedCharacter.CalculateCurrentProperties();

        selectedCharDetailsScrollView.verticalNormalizedPosition = 1.0f;

        if (sameSelected && Time.time - lastClickTime < 0.3f)
        {
            // A character is added only when the click came from the barracks list, the squad
            // still has room and the character isn't in it already.
            if (element.transform.parent == charListParent && GameManager.GetInstance() != null && GameManager.GetInstance().GetServerConfig().squadSize > selectedSquad.Count && !selectedSquad.Contains(selectedCharacter))
            {
                selectedSquad.Add(selectedCharacter);
            }

            // IndexOf returns 0 for the first member and -1 for non-members, so neither of those
            // is removed.
            if (element.transform.parent == squadListParent && selectedSquad.IndexOf(selectedCharacter) > 0)
            {
                selectedSquad.Remove(selectedCharacter);
            }
        }

        // Updated on every click, so three quick clicks count as two double clicks and add then
        // remove, or the reverse.
        lastClickTime = Time.time;
    }

    private Color GetStatColor(StatID statID)
    {
        // Example: with 4 plus points in the race's bounds for this stat and 2 spent, the colour
        // is halfway between the greens; 0 plus points gives regularGreen, and Color.Lerp clamps
        // anything spent beyond the plus points to brightGreen.
        int plusPoints = AssetDB.GetInstance().balanceData.GetRaceData(selectedCharacter.race).statBounds.GetStatBounds(statID).plusPoints;

        return Color.Lerp(regularGreen, brightGreen,
            plusPoints == 0 ? 0.0f : ((float)selectedCharacter.spentStatPoints.GetStatValue(statID)) / plusPoints);
    }

    public Color GetCharPropertyColor(float baseValue, float currentValue, Color defaultColor)
    {
        // Values that differ only by float rounding keep the default colour.
        if (Mathf.Approximately(baseValue, currentValue))
        {
            return defaultColor;
        }
        else
        {
            return baseValue < currentValue ? brightBlue : brightRed;
        }
    }

    public void ReloadCharacters()
    {
        availablecharacters.Clear();
        filteredCharacters.Clear();

        PlayerInfo charsOwner = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

        // A roster character is listed only if its gained experience does not exceed that of the
        // player's first unit, e.g. a first unit with 300 lists a recruit with 300 but not one
        // with 301. RecalculateCostWithoutLoading runs on every roster entry, including the ones
        // left out.
        foreach (var character in GameManager.GetInstance().currentMapData.campaignData.barracksRoster)
        {
            character.RecalculateCostWithoutLoading();

            if (character.gainedExperience <= charsOwner.units[0].GetCharacterData().gainedExperience)
            {
                availablecharacters.Add(character);
            }
        }

        availablecharacters = availablecharacters.OrderBy(x => x.gainedExperience).ThenBy(x => x.name).ToList();

        // Reapplies the current name filter to the freshly sorted list.
        FilterCharacters();
    }

    public void TogglePortraits()
    {
        // Update picks up the new mode on its next frame; the stored value is read again on the
        // next Open.
        showPortraits = !showPortraits;

        PlayerPrefs.SetInt("BarracksShowPortraits", showPortraits ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetNameFilter(string nameFilter)
    {
        charNameFilter = nameFilter;

        FilterCharacters();
    }

    private void FilterCharacters()
    {
        filteredCharacters.Clear();

        // Case-insensitive substring match, e.g. the filter "an" keeps "Dana" and "ANNA"; a null
        // or empty filter keeps everyone, and the order of availablecharacters is preserved.
        if (charNameFilter != null && charNameFilter.Length > 0)
        {
            foreach (var character in availablecharacters)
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

    public void ProcessDrop(DropEvent dropEvent)
    {
        // Same rules as the double click: from squad to barracks removes any member except the
        // first, and from barracks to squad adds when there is room and the character isn't
        // already in. Any other pair of source and receiver changes nothing.
        if (dropEvent.dragSource == DragLocation.SquadList && dropEvent.dragReceiver == DragLocation.Barracks)
        {
            CharacterData characterData = (CharacterData)dropEvent.droppedItem;

            if (selectedSquad.IndexOf(characterData) > 0)
            {
                selectedSquad.Remove(characterData);
            }
        }

        if (dropEvent.dragSource == DragLocation.Barracks && dropEvent.dragReceiver == DragLocation.SquadList)
        {
            CharacterData characterData = (CharacterData)dropEvent.droppedItem;

            if (GameManager.GetInstance() != null && GameManager.GetInstance().GetServerConfig().squadSize > selectedSquad.Count && !selectedSquad.Contains(characterData))
            {
                selectedSquad.Add(characterData);
            }
        }
    }

    public void DonePressed()
    {
        // myInfo.characters and myInfo.units are index-aligned, and both passes below start at 1,
        // so the first character and unit are never touched.
        PlayerInfo myInfo = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);

        for (int i = 1; i < myInfo.characters.Count; ++i)
        {
            CharacterData data = myInfo.characters[i];

            if (!selectedSquad.Contains(data))
            {
                // resave the inventory to the character
                data.SetInventoryContents(myInfo.units[i].inventory);

                // Remove followed by Add moves the character to the end of oldSquadMates without
                // duplicating it.
                GameManager.GetInstance().oldSquadMates.Remove(data);
                GameManager.GetInstance().oldSquadMates.Add(data);

                UnitController unit = myInfo.units[i];

                myInfo.units.RemoveAt(i);
                myInfo.characters.RemoveAt(i);

                // later character entries moved down by one
                foreach (UnitController otherUnit in myInfo.units)
                {
                    if (otherUnit.charGMIndex > unit.charGMIndex)
                    {
                        otherUnit.charGMIndex--;
                    }
                }

                GameObject.Destroy(unit.gameObject);

                // The lists shrank in place, so i is stepped back to revisit the entry that moved
                // into this index.
                --i;
            }
        }

        for (int i = 1; i < selectedSquad.Count; ++i)
        {
            CharacterData data = selectedSquad[i];

            if (!myInfo.characters.Contains(data))
            {
                // A character found in oldSquadMates is taken from that list, the entry whose
                // inventory was saved back when it left the squad.
                int oldData = GameManager.GetInstance().oldSquadMates.IndexOf(data);

                if (oldData != -1)
                {
                    // copy from old data
                    data = GameManager.GetInstance().oldSquadMates[oldData];
                }

                data.RecalculateCostWithoutLoading();

                // Recruits are raised to the first unit's experience, e.g. a recruit with 120
                // joining a leader with 300 gets 300; higher values are kept.
                if (data.gainedExperience < myInfo.units[0].charInfo.gainedExperience)
                {
                    data.gainedExperience = myInfo.units[0].charInfo.gainedExperience;
                }

                myInfo.characters.Add(data);

                SpawnPoint spawn = GameManager.GetInstance().FindGoodSpawnPoint(myInfo);

                // The unit is spawned with the index of the character just added, then teleported
                // to a reachable point near the first unit's position.
                UnitController uc = spawn.SpawnPlayerCharacter(myInfo.playerID, myInfo.characters.Count - 1, data);
                Vector3 teleportPt = Utilities.GetRandomReachableApproachPointNearPosition(myInfo.units[0].transform.position, uc, 2.0f);
                uc.Teleport(teleportPt, uc.transform.rotation);
            }
        }

        GUIManager.GetInstance().gameGUI.CloseRecruitMasterWindow();

        GUIManager.GetInstance().currentScreen.EndDrag();

        // Clears the input state, so keys and buttons held while pressing Done read as released on
        // the next frame.
        Input.ResetInputAxes();
    }
}
