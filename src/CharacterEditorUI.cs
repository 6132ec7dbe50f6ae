/*
 * Runs the character editor screen and its armory page. Open loads the edited character from
 * GUIManager, fills a fresh Inventory, spawns a preview actor and builds the perk, decoration and
 * armory lists. After that, UI handlers mostly raise the charChanged and appearanceChanged flags,
 * and Update uses them to recalculate properties, rebuild the preview, refresh widgets and set
 * requireSave. The static currentSelectedDecriptionID lets other widgets choose the description
 * shown, because Update compares it with shownDescriptionID every frame. SaveCharacter writes to
 * disk and moves to the barracks. Close asks for confirmation while changes are unsaved, and
 * CloseInternal destroys everything Open spawned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Every handler below reads charData, inventory or unitControl, so each one needs Open to have run
/// first and CloseInternal not yet. Pooled UI rows are cloned from disabled template prefabs under
/// the template's own parent and kept in the active* lists so they can be updated or cleared as a
/// group.
/// </summary>
public class CharacterEditorUI : AbstractUIScreen {
    /// <summary>
    /// Shared palette colours. The carry-weight text, the point counter in SetTempCostValue and
    /// GetCharPropertyColor all read them; they are static so other classes can reach them.
    /// </summary>
    public static Color brightGreen = Utilities.HexToColor("d1ff9b");
    public static Color brightBlue = Utilities.HexToColor("a0ffec");
    public static Color brightRed = Utilities.HexToColor("d80606");
    public static Color darkGreen = Utilities.HexToColor("555950");
    public static Color regularGreen = Utilities.HexToColor("a1b58a");
    public static Color selectionYellow = Utilities.HexToColor("ffdd80");

    public FrameUI frameUI;

    public Transform editorPage;
    public Transform armoryPage;

    public Transform racePanel;
    public RaceListElement raceListPrefab;
    /// <summary>
    /// Race rows cloned from raceListPrefab, kept in step with playableRaces by UpdateDynamicList.
    /// </summary>
    private List<RaceListElement> activeRaceList = new List<RaceListElement>();
    /// <summary>
    /// Race last picked in the race panel. It is passed to UpdateDynamicList as the highlighted
    /// entry and keeps the enum default until SelectNewRace runs.
    /// </summary>
    private RaceID selectedNewRace;
    /// <summary>
    /// Filled in Awake with every RaceID whose balance data is marked playable, in enum order.
    /// </summary>
    public List<RaceID> playableRaces;

    /// <summary>
    /// Picks the visible page, the value getScreenEnum reports, and whether Update refreshes the
    /// armory UI every frame.
    /// </summary>
    private bool showArmory;

    private CharacterData charData;
    private Inventory inventory;

    /// <summary>
    /// After ReadAvaliableFaces, entry i here and entry i of activeFaces show the same texture;
    /// SelectFace depends on that index match when it recolours the list.
    /// </summary>
    private Texture2D[] availableFaces;
    public Transform availableFaceListParent;
    public Transform availableFacePrefab;
    public Color unselectedFaceColor;
    private Texture2D selectedFace;
    public RawImage selectedFaceImage;
    private List<RawImage> activeFaces = new List<RawImage>();

    public DecorationListElement decorationPrefab;
    private DecorationCategory selectedDecorationCategory;
    /// <summary>
    /// Decorations of the selected category that the currently shown armor model supports, as
    /// filtered in SetDecorationCategory.
    /// </summary>
    private List<DecorationID> availableDecorations;
    private List<DecorationListElement> activeDecorationList = new List<DecorationListElement>();
    public Toggle[] decorationCategoryToggles;
    public ScrollRect decorationScrollView;

    /// <summary>
    /// allArmoryItems holds every armory item from AssetDB. filteredArmoryItems is replaced by a
    /// new list on each FilterArmoryItems call and feeds RebuildArmoryList and UpdateArmoryUI.
    /// </summary>
    private List<Item> allArmoryItems = new List<Item>();
    private List<Item> filteredArmoryItems = new List<Item>();
    public ScrollRect armoryScrollView;
    public ItemInfoWindow infoWindow;
    public Button compareStartButton;
    public Button compareStopButton;
    public ItemInfoWindow compareWindow;
    public RectTransform infoContentRect;
    public RectTransform compareContentRect;
    public LayoutElement infoFlexSpace;
    public LayoutElement compareFlexSpace;
    /// <summary>
    /// While comparing is false, clicks set itemSelection. While it is true, clicks set
    /// comparedItem, and the info window shows itemSelection against it.
    /// </summary>
    private Item itemSelection;
    private bool comparing;
    private Item comparedItem;
    /// <summary>
    /// Local x of the compare window captured in Open. UpdateArmoryUI moves the window between this
    /// x and this x plus 490, depending on the mouse side.
    /// </summary>
    private float originalComparePanelXPos;

    /// <summary>
    /// requireSave drives the unsaved-changes prompt in Close. charChanged and appearanceChanged
    /// are set by handlers and cleared by Update once it has acted on them.
    /// </summary>
    private bool requireSave;
    private bool charChanged;
    private bool appearanceChanged;

    /// <summary>
    /// Armory filter flags. showAll overrides the others, and FilterArmoryItems switches it back on
    /// whenever all nine specific flags are false.
    /// </summary>
    private bool showMelee;
    private bool showLight;
    private bool showHeavy;
    private bool showThrown;
    private bool showAmmo;
    private bool showArmor;
    private bool showSkillItem;
    private bool showConsumed;
    private bool showTraps;
    private bool showAll;
    public Toggle[] armoryFilterButtons;

    /// <summary>
    /// Camera pose endpoints for the preview. Zoom level 0 gives the min pose and 1 gives the max
    /// pose, and the max position also gets the worn armor's zoom offset.
    /// </summary>
    public Vector3 previewMaxZoomPos;
    public Vector3 previewMaxZoomRot;
    public Vector3 previewMinZoomPos;
    public Vector3 previewMinZoomRot;

    private UnitController unitControl;
    private Camera previewCamera;
    /// <summary>
    /// Zoom interpolation factor, kept in 0..1 by PreviewScroll's clamp.
    /// </summary>
    private float previewZoomLevel = 1;
    public RawImage previewImage;
    public Image skinColorButton;
    public Image hairColorButton;
    public Image armorColorButton;
    public Transform skinColorPicker;
    public Transform hairColorPicker;
    public Transform armorColorPicker;

    /// <summary>
    /// Which colour the custom picker edits: 0 is skin, 1 is hair and 2 is armor, following the
    /// switches in OpenCustomColorPicker and SetCustomColor.
    /// </summary>
    private int customColorIndex;
    public CustomColorPicker customColorPicker;
    /// <summary>
    /// Colour in effect when the custom picker opened; CancelCustomColorPicker writes it back.
    /// </summary>
    private Color originalCustomColor;

    public GameObject genderPanel;
    public GameObject[] genderButtons;
    public InputField nameInput;

    public GameObject perkPrefab;
    private List<PerkListElement> activePerkList = new List<PerkListElement>();
    public GameObject virtueListParent;
    public GameObject viceListParent;
    public Text viceHeader;

    /// <summary>
    /// Text-key prefix of the entry to describe, with ".DescriptionTitle" and similar suffixes
    /// appended in UpdateDescription. It is static so widgets outside this class can set it, and
    /// null means nothing is selected.
    /// </summary>
    public static string currentSelectedDecriptionID;
    public static StatID currentSelectedDecriptionStatID;
    public Text descriptionTitle;
    public Text descriptionSideText;
    public Text descriptionFlavorText;
    public GameObject descriptionValueSrcRow;
    public Text descriptionValueSrcBaseValue;
    public GameObject descriptionValueArmorEntry;
    public Text descriptionValueSrcArmorValue;
    public GameObject descriptionValueEffectEntry;
    public Text descriptionValueSrcEffectValue;
    public GameObject descriptionValueBlindedEntry;
    public Text descriptionValueSrcBlindedValue;
    public GameObject descriptionValueConcussionEntry;
    public Text descriptionValueSrcConcussionValue;
    public RawImage descriptionImage;
    public Texture2D genericInfoImage;
    /// <summary>
    /// Last ID that Update passed to UpdateDescription; a mismatch with currentSelectedDecriptionID
    /// triggers a refresh.
    /// </summary>
    private string shownDescriptionID;

    public InventoryListElement inventoryPrefab;
    public InventoryListElement armoryPrefab;
    public Transform armorySpacerPrefab;
    private List<InventoryListElement> activeInventoryList = new List<InventoryListElement>();
    private List<InventoryListElement> activeArmoryList = new List<InventoryListElement>();
    private List<Transform> activeArmorySpacerList = new List<Transform>();
    public GameObject firstCategory;
    public GameObject categorySeparatorPrefab;
    /// <summary>
    /// Separators in the order RebuildArmoryList created them. The first section uses firstCategory
    /// instead, so entry 0 is the header of the second section.
    /// </summary>
    private List<RectTransform> categorySeparatorList = new List<RectTransform>();

    public InventoryListElement slot1;
    public InventoryListElement slot2;
    public InventoryListElement armorSlot;
    public Texture emptySlotTexture;
    public Text carryWeightText;
    public GameObject slot1Label;
    public GameObject slot2Label;
    public GameObject armorSlotLabel;

    public AmountDialog amountDialog;

    /// <summary>
    /// Point cost of a pending, not yet applied change, kept so UpdateCharacterDependentWidgets can
    /// redraw the counter with it.
    /// </summary>
    private int tempPointCost;

    /// <summary>
    /// Lines of the randomNames text asset, loaded in Open. The static RandomizeCharacter leaves
    /// the name untouched while this is still null.
    /// </summary>
    private static string[] randomNames;

    public void Awake() {
        playableRaces = new List<RaceID>();
        foreach (RaceID race in Utilities.GetEnumValues<RaceID>()) {
            // A race is listed only when its balance data flags it playable; the rest never appear
            // in the race panel.
            if (AssetDB.GetInstance().balanceData.GetRaceData(race).playable) {
                playableRaces.Add(race);
            }
        }
    }

    /// <summary>
    /// forceClose skips the unsaved check. Otherwise, with unsaved changes the method returns false
    /// and opens a Yes/No dialog, and the screen stays open. Yes clears requireSave, closes, and
    /// asks GUIManager to open the next screen again; that request reaches this method a second
    /// time and now takes the plain branch. No leaves everything as it was.
    /// </summary>
    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose) {
        if (forceClose) {
            CloseInternal(nextScreen);
            Resources.UnloadUnusedAssets();
            return true;
        }

        if (requireSave) {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.CharacterEditor.UnsavedChangedWarning"), DialogType.YesNoMessage, delegate(bool res) {
                    if (res) {
                        requireSave = false;
                        CloseInternal(nextScreen);
                        //CAREFUL recursive call, the flag has been changed so we won't encounter this again. use a different dialogue though when modifying
                        GUIManager.GetInstance().OpenNextScreen(getScreenEnum(), nextScreen);
                    }
                }
            );
            return false;
        } else {
            // No pending changes: tear down and release assets that are no longer referenced.
            CloseInternal(nextScreen);
            Resources.UnloadUnusedAssets();
            return true;
        }
    }

    /// <summary>
    /// The armory page and the editor page share this object, so the screen enum reported to
    /// GUIManager and FrameUI follows showArmory.
    /// </summary>
    public override GUIManager.GUIScreen getScreenEnum() {
        return showArmory ? GUIManager.GUIScreen.armory : GUIManager.GUIScreen.charEditor;
    }

    /// <summary>
    /// The order of steps matters. charData and inventory must exist before the preview actor is
    /// initialised. unitControl must exist before SetDecorationCategory, which filters by the worn
    /// armor model. charData must be set before the final UpdateDescription.
    /// </summary>
    public override void Open(GUIManager.GUIScreen lastScreen) {
        frameUI.gameObject.SetActive(true);
        gameObject.SetActive(true);

        // Template prefabs stay disabled so that only their active clones are visible in the
        // lists.
        availableFacePrefab.gameObject.SetActive(false);
        raceListPrefab.gameObject.SetActive(false);
        racePanel.gameObject.SetActive(false);
        decorationPrefab.gameObject.SetActive(false);
        customColorPicker.gameObject.SetActive(false);
        perkPrefab.gameObject.SetActive(false);
        inventoryPrefab.gameObject.SetActive(false);
        armoryPrefab.gameObject.SetActive(false);
        armorySpacerPrefab.gameObject.SetActive(false);
        categorySeparatorPrefab.gameObject.SetActive(false);
        amountDialog.gameObject.SetActive(false);

        showArmory = false;
        editorPage.gameObject.SetActive(!showArmory);
        armoryPage.gameObject.SetActive(showArmory);
        frameUI.UpdateFrameButtons(getScreenEnum());

        // All flags are cleared and then showAll alone is set, so each opening starts the armory
        // unfiltered.
        showMelee = showLight = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
        showAll = true;
        allArmoryItems = AssetDB.GetInstance().GetArmoryItems();
        FilterArmoryItems();

        currentSelectedDecriptionID = null;
        comparing = false;
        // Read here, before any compare positioning, so the stored x is the window's resting
        // position.
        originalComparePanelXPos = compareWindow.transform.localPosition.x;
        compareWindow.gameObject.SetActive(false);

        charData = (GUIManager.GetInstance().GetEditedCharacter());

        // The Inventory component on this object is reused between openings, so it is reset before
        // the character's items load into it.
        inventory = GetComponent<Inventory>();
        inventory.Reset();
        charData.LoadInventory(inventory, false);
        charData.Init(null, inventory);

        // FixOutOfBoundsStats reports whether it had to correct any stat, and the user is told
        // only in that case.
        if (charData.FixOutOfBoundsStats()) {
            GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.CharacterEditor.StatBoundsFixed"), DialogType.OkMessage, null);
        }
        charData.CalculateCurrentProperties();

        requireSave = false;

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);

        // The preview camera and the character anchor are found by name in the loaded scene. The
        // camera renders into previewImage's texture, so that texture has to be a RenderTexture
        // for the cast to hold.
        previewCamera = GameObject.Find("CharPreviewCamera").GetComponent<Camera>();
        previewCamera.targetTexture = (RenderTexture) previewImage.texture;
        previewCamera.enabled = true;
        GameObject charPos = GameObject.Find("CharPreviewCharPos");
        // A fresh actor is spawned at the anchor's pose; CloseInternal destroys it.
        Transform prefab = ((GameObject)Resources.Load("Entities/Actor_Entity")).transform;
        Transform playerChar = (Transform) Instantiate(prefab, charPos.transform.position, charPos.transform.rotation);
        unitControl = playerChar.gameObject.GetComponent<UnitController>();
        unitControl.InitCharPreview(charData, inventory, Stance.Stand);
        // Category 0 is loaded with the decoration set the new preview's armor model allows.
        SetDecorationCategory(0);

        Transform previewCameraTransform = GameObject.Find("CharPreviewCamera").transform;
        // Derives the starting zoom from where the camera already is. With min z -4, max z -2 and
        // the camera at -3, the zoom is 0.5. InverseLerp clamps, so a camera outside the range
        // gives 0 or 1.
        previewZoomLevel = Mathf.InverseLerp(previewMinZoomPos.z, previewMaxZoomPos.z, previewCameraTransform.transform.position.z);

        TextAsset rndNameAsset = (TextAsset) Resources.Load("randomNames", typeof(TextAsset));
        // Splits on CRLF, CR or LF. CRLF comes first in the alternation, so a Windows line break
        // counts as one separator and produces no blank entry between lines.
        randomNames = Regex.Split(rndNameAsset.text, "\r\n|\r|\n");
        Resources.UnloadAsset(rndNameAsset);

        // Stat widgets read their values from the edited character.
        foreach (StatWidget widget in transform.GetComponentsInChildren<StatWidget>()) {
            widget.source = (charData);
        }

        foreach (PerkID perk in Utilities.GetEnumValues<PerkID>()) {
            // One row per PerkID, placed under the vice or the virtue parent according to
            // Perks.IsVice. CloseInternal destroys these rows.
            GameObject perkItem = Instantiate(perkPrefab.gameObject, Perks.IsVice(perk) ? viceListParent.transform : virtueListParent.transform, true);
            PerkListElement element = perkItem.GetComponent<PerkListElement>();
            activePerkList.Add(element);
            perkItem.SetActive(true);
            element.perkID = perk;
            element.Init();
        }
        // Setup steps may have set charChanged. Clearing it here keeps the first Update from
        // marking the freshly loaded character as unsaved.
        charChanged = false;

        charData.CalculateCurrentProperties();
        UpdateDescription();
        UpdateCharacterDependentWidgets();
        // Runs the per-frame refresh once right away, so widgets are correct before the first
        // rendered frame.
        Update();
        ReadAvaliableFaces();

        UpdateDecorationCategoryButtons();
        // updateUI forces each stat widget to redraw on this immediate Update call.
        foreach (StatWidget widget in transform.GetComponentsInChildren<StatWidget>()) {
            widget.updateUI = true;
            widget.Update();
        }
        compareStartButton.gameObject.SetActive(!comparing);
        compareStopButton.gameObject.SetActive(comparing);

        // Fills the decoration list straight from the category returned by AssetDB. The predicate
        // marks entries already in charData.decorations as selected.
        UpdateDynamicList<DecorationListElement, DecorationID>(decorationPrefab, activeDecorationList, AssetDB.GetInstance().GetDecorationsForCategory(selectedDecorationCategory), (x => charData.decorations.Contains(x.ToString())));
        RebuildArmoryList();
        UpdateDescription(); //requires the charData to be set for the special stats
    }

    /// <summary>
    /// Hides the screen and destroys what Open created: pooled rows, spawned items, the preview
    /// actor. It also drops the references so that UnloadUnusedAssets can free textures.
    /// </summary>
    private void CloseInternal(GUIManager.GUIScreen nextScreen) {
        gameObject.SetActive(false);
        frameUI.gameObject.SetActive(false);
        frameUI.UpdateFrameButtons(nextScreen);

        ClearDynamicList(activeFaces);
        ClearDynamicList(activeRaceList);
        ClearDynamicList(activePerkList);
        ClearDynamicList(activeInventoryList);
        ClearDynamicList(activeArmoryList);
        ClearDynamicList(activeArmorySpacerList);

        allArmoryItems.Clear();
        GameObject itemParent = GameObject.Find("Items");
        // Each Item is detached before Destroy because Destroy only takes effect at the end of the
        // frame. Detaching takes it out of the Items hierarchy at once.
        foreach (Item item in itemParent.GetComponentsInChildren<Item>()) {
            item.transform.parent = null;
            Destroy(item.gameObject);
        }

        if (unitControl != null) {
            Destroy(unitControl.gameObject);
            unitControl = null;
        }
        charData = null;
        // Emptied after the character reference is dropped, so the reused component starts empty
        // on the next Open.
        inventory.Reset();
        itemSelection = null;
        comparedItem = null;
        previewCamera = null;
        availableFaces = null;
        selectedFace = null;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Polling loop. Handlers only set flags, and the work happens here at most once per frame,
    /// even if several changes arrive together. The recalculation runs before UpdateDescription
    /// because the stat breakdown reads current properties.
    /// </summary>
    private void Update() {
        // Gender buttons are shown only for races whose balance data has gender.
        genderPanel.SetActive(AssetDB.GetInstance().balanceData.GetRaceData(charData.race).hasGender);
        if (charChanged) {
            charChanged = false;
            charData.CalculateCurrentProperties();
            requireSave = true;
            UpdateDescription();
            UpdateCharacterDependentWidgets();
        }
        if (appearanceChanged) {
            appearanceChanged = false;
            // Rebuilds the preview model from charData and inventory, which picks up decorations,
            // gender, race and equipment changes.
            unitControl.InitCharPreview(charData, inventory, Stance.Stand);
            requireSave = true;
            UpdateCharacterDependentWidgets();
        }

        // Reference or value comparison on strings: any change to the static ID made elsewhere
        // triggers one description refresh.
        if (shownDescriptionID != currentSelectedDecriptionID) {
            shownDescriptionID = currentSelectedDecriptionID;
            UpdateDescription();
        }

        if (showArmory) {
            UpdateArmoryUI();
        }
    }

    /// <summary>
    /// Runs every frame while the armory page is shown. It re-syncs both item lists, the three
    /// equipment slots, the carry-weight text and the filter toggles, and lines up the two item
    /// info windows when comparing.
    /// </summary>
    private void UpdateArmoryUI() {
        UpdateDynamicList<InventoryListElement, Item>(inventoryPrefab, activeInventoryList, inventory.items);
        UpdateDynamicList<InventoryListElement, Item>(armoryPrefab, activeArmoryList, filteredArmoryItems);

        slot1.item = inventory.GetEquipedItem(InventorySlot.Hand1);
        // Equipped items flagged not to show in the inventory are drawn as an empty slot, with the
        // slot label visible and no lock icon.
        if (slot1.item == null || !slot1.item.itemData.collectibleProps.showInInventory) {
            slot1.image.texture = (emptySlotTexture);
            slot1Label.gameObject.SetActive(true);
            slot1.lockedIcon.gameObject.SetActive(false);
        } else {
            slot1.image.texture = (slot1.item.GetImage());
            // The item is tinted red when the character fails CanUseItem for it, and white
            // otherwise.
            slot1.image.color = charData.CanUseItem(slot1.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
            slot1Label.gameObject.SetActive(false);
            slot1.ValidateRank();
        }
        slot2.item = inventory.GetEquipedItem(InventorySlot.Hand2);
        if (slot2.item == null || !slot2.item.itemData.collectibleProps.showInInventory) {
            slot2.image.texture = (emptySlotTexture);
            slot2Label.gameObject.SetActive(true);
            slot2.lockedIcon.gameObject.SetActive(false);
        } else {
            slot2.image.texture = (slot2.item.GetImage());
            slot2.image.color = charData.CanUseItem(slot2.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
            slot2Label.gameObject.SetActive(false);
            slot2.ValidateRank();
        }
        armorSlot.item = inventory.GetEquipedItem(InventorySlot.Armor);
        if (armorSlot.item == null || !armorSlot.item.itemData.collectibleProps.showInInventory) {
            armorSlot.image.texture = (emptySlotTexture);
            armorSlotLabel.gameObject.SetActive(true);
            armorSlot.lockedIcon.gameObject.SetActive(false);
        } else {
            // The armor slot uses the item's armor image rather than the general item image used
            // by the hand slots.
            armorSlot.image.texture = (armorSlot.item.GetArmorImage());
            armorSlot.image.color = charData.CanUseItem(armorSlot.item.itemData) == ItemUseValidation.CanUse ? Color.white : Color.red;
            armorSlotLabel.gameObject.SetActive(false);
            armorSlot.ValidateRank();
        }

        // For example, 12.345 carried with a limit of 40 reads "12.3 /40", and it turns red only
        // when the load is strictly above the limit.
        carryWeightText.text = charData.status.loadCarried.ToString("0.0") + " /" + charData.GetCurrentProperties().carryWeight;
        if (charData.status.loadCarried > charData.GetCurrentProperties().carryWeight) {
            carryWeightText.color = (brightRed);
        } else {
            carryWeightText.color = (regularGreen);
        }

        //filters
        armoryFilterButtons[0].isOn = showAll;
        // Toggle states are rewritten from the flags every frame. Button 0 is All, then Melee,
        // Light, Heavy, Thrown, Armor, Ammo, SkillItem, Consumed and Traps.
        armoryFilterButtons[1].isOn = showMelee;
        armoryFilterButtons[2].isOn = showLight;
        armoryFilterButtons[3].isOn = showHeavy;
        armoryFilterButtons[4].isOn = showThrown;
        armoryFilterButtons[5].isOn = showArmor;
        armoryFilterButtons[6].isOn = showAmmo;
        armoryFilterButtons[7].isOn = showSkillItem;
        armoryFilterButtons[8].isOn = showConsumed;
        armoryFilterButtons[9].isOn = showTraps;

        //compare panel positon
        if (comparing) {
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corner 0
            // and corner 2 span the info window's rect.
            Vector3[] arr = new Vector3[4];
            ((RectTransform)infoWindow.transform).GetWorldCorners(arr);
            Rect infoRect = new Rect(arr[0], arr[2] - arr[0]);
            // When the mouse is left of the info window, the compare window moves 490 units right;
            // when it is right of it, the window returns. Over the window nothing moves, so the
            // compare window keeps its last side.
            if (Input.mousePosition.x < infoRect.x) {
                Vector3 pos = compareWindow.transform.localPosition;
                pos.x = originalComparePanelXPos + 490;
                compareWindow.transform.localPosition = pos;
            }
            if (Input.mousePosition.x > infoRect.x + infoRect.width) {
                Vector3 pos = compareWindow.transform.localPosition;
                pos.x = originalComparePanelXPos;
                compareWindow.transform.localPosition = pos;
            }

            //get size variance
            compareFlexSpace.preferredHeight = 0;
            // Both pads are zeroed and both layouts rebuilt to measure natural heights. Then the
            // shorter column gets the difference. For example, info 300 and compare 420 gives
            // infoFlexSpace 120, and a second rebuild applies it within this frame.
            infoFlexSpace.preferredHeight = 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(infoContentRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(compareContentRect);

            if (infoContentRect.sizeDelta.y < compareContentRect.sizeDelta.y) {
                infoFlexSpace.preferredHeight = compareContentRect.sizeDelta.y - infoContentRect.sizeDelta.y;
                LayoutRebuilder.ForceRebuildLayoutImmediate(infoContentRect);
                compareFlexSpace.preferredHeight = 0;
            } else if (compareContentRect.sizeDelta.y < infoContentRect.sizeDelta.y) {
                infoFlexSpace.preferredHeight = 0;
                compareFlexSpace.preferredHeight = infoContentRect.sizeDelta.y - compareContentRect.sizeDelta.y;
                LayoutRebuilder.ForceRebuildLayoutImmediate(compareContentRect);
            }

            // Keeps the compare column scrolled to the same relative position as the info column.
            compareWindow.scrollView.verticalNormalizedPosition = infoWindow.scrollView.verticalNormalizedPosition;
        } else {
            compareFlexSpace.preferredHeight = 0;
            infoFlexSpace.preferredHeight = 0;
        }
    }

    /// <summary>
    /// Destroys every armory row, spacer and separator and recreates them from filteredArmoryItems.
    /// A new header appears only where neighbouring items differ in type, or differ in category
    /// among Weapons. Each group therefore forms one section only if its items are adjacent in the
    /// list.
    /// </summary>
    private void RebuildArmoryList() {
        ClearDynamicList(activeArmoryList);
        ClearDynamicList(activeArmorySpacerList);
        ClearDynamicList(categorySeparatorList);
        // Counts items in the current section; an odd count gets a padding spacer before the next
        // header.
        int rowItems = 0;

        // An empty filtered list leaves nothing to list; otherwise element 0 sets the first
        // header.
        if (filteredArmoryItems.Count == 0) {
            return;
        }
        // The first section's title goes on the fixed firstCategory object; only later sections
        // get separator clones.
        ItemType lastType = filteredArmoryItems[0].itemData.itemType;
        WeaponCategory lastCategory = filteredArmoryItems[0].itemData.weaponDefinition.category;
        string headerKey;
        // Weapons and MeleeAttack items are titled by weapon category, and all other types by item
        // type. For example, a Melee weapon uses the key "UI.Armory.category.Melee".
        if (lastType == ItemType.Weapon || lastType == ItemType.MeleeAttack) {
            headerKey = "UI.Armory.category." + lastCategory;
        } else {
            headerKey = "UI.Armory.category." + lastType;
        }
        firstCategory.GetComponentInChildren<Text>().text = Texts.GetText(headerKey);

        for (int i = 0; i < filteredArmoryItems.Count; i++) {
            Item item = filteredArmoryItems[i];

            // && binds tighter than ||. A section breaks on any item-type change, or on a
            // weapon-category change while the type stays Weapon. MeleeAttack items with different
            // categories stay in one section.
            if (item.itemData.itemType != lastType || lastType == ItemType.Weapon && lastCategory != item.itemData.weaponDefinition.category) {
                lastType = item.itemData.itemType;
                lastCategory = item.itemData.weaponDefinition.category;
                // With 3 items in the previous section the count is odd, so one spacer fills the
                // open cell before the separator.
                if (rowItems % 2 == 1) {
                    AddSpacer();
                }
                rowItems = 0;

                GameObject sepItem = Instantiate(categorySeparatorPrefab.gameObject, categorySeparatorPrefab.transform.parent, true);
                RectTransform rectTransf = (RectTransform) sepItem.transform;
                categorySeparatorList.Add(rectTransf);
                sepItem.SetActive(true);
                if (lastType == ItemType.Weapon || lastType == ItemType.MeleeAttack) {
                    headerKey = "UI.Armory.category." + lastCategory;
                } else {
                    headerKey = "UI.Armory.category." + lastType;
                }
                rectTransf.GetComponentInChildren<Text>().text = Texts.GetText(headerKey);

                AddSpacer();
            }

            //add into correct spot
            GameObject invItem = Instantiate(armoryPrefab.gameObject, armoryPrefab.transform.parent, true);
            InventoryListElement invEl = invItem.GetComponent<InventoryListElement>();
            activeArmoryList.Add(invEl);
            invItem.SetActive(true);
            invEl.UpdateUI(item, false);

            rowItems++;

            // Set on every pass; the net effect is that a rebuilt list starts scrolled to the top.
            armoryScrollView.verticalNormalizedPosition = 1;
        }
    }

    private void AddSpacer() {
        // Spacers go into activeArmorySpacerList so that the next rebuild and CloseInternal can
        // destroy them.
        GameObject spacerItem = Instantiate(armorySpacerPrefab.gameObject, armorySpacerPrefab.transform.parent, true);
        Transform spacerTr = spacerItem.transform;
        activeArmorySpacerList.Add(spacerTr);
        spacerItem.SetActive(true);
    }

    /// <summary>
    /// Pushes charData into the editor widgets: name, colour buttons, gender buttons, decoration
    /// and perk rows, the vice counter and the point counter.
    /// </summary>
    private void UpdateCharacterDependentWidgets() {
        nameInput.text = charData.name;
        skinColorButton.color = charData.skinColor.ToColor();
        hairColorButton.color = charData.hairColor.ToColor();
        armorColorButton.color = charData.playerColor.ToColor();

        // Buttons 0 and 1 are the male off and on variants, and 2 and 3 the female ones. Gender
        // Other shows both off variants.
        genderButtons[0].SetActive(charData.gender != CharacterData.Gender.Male);
        genderButtons[1].SetActive(charData.gender == CharacterData.Gender.Male);
        genderButtons[2].SetActive(charData.gender != CharacterData.Gender.Female);
        genderButtons[3].SetActive(charData.gender == CharacterData.Gender.Female);

        UpdateDynamicList(decorationPrefab, activeDecorationList, availableDecorations, (x => charData.decorations.Contains(x.ToString())));

        for (int i = 0; i < activePerkList.Count; i++) {
            activePerkList[i].UpdateUI(activePerkList[i].perkID, charData.HasPerk(activePerkList[i].perkID) || charData.HasVice(activePerkList[i].perkID));
        }
        // Shows the vices still allowed. For example, a limit of 3 with 1 vice taken shows 2.
        viceHeader.text = Texts.GetText("UI.CharacterEditor.Vices.header") +
                          (AssetDB.GetInstance().balanceData.maxViceLimit - charData.GetViceCount()) +
                          Texts.GetText("UI.CharacterEditor.Vices.remaining");

        SetTempCostValue(tempPointCost); //to update the colored text after addition of a perk
    }

    private void UpdateDescription() {
        // Each text part is looked up under the selected ID plus a fixed suffix; a missing key
        // gives empty text instead of a lookup.
        string txtDescriptionTitle = Texts.HasText(currentSelectedDecriptionID + ".DescriptionTitle") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionTitle") : String.Empty;
        string txtDescriptionSideText = Texts.HasText(currentSelectedDecriptionID + ".DescriptionSideText") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionSideText") : String.Empty;
        string txtDescriptionText = Texts.HasText(currentSelectedDecriptionID + ".DescriptionText") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionText") : String.Empty;

        descriptionTitle.text = txtDescriptionTitle;
        descriptionSideText.text = txtDescriptionSideText;
        descriptionFlavorText.text = txtDescriptionText;

        // An explicit non-empty image path wins. Without one, any selected ID gets the generic
        // image, and with no selection the image is hidden.
        string descriptionImagePath = Texts.HasText(currentSelectedDecriptionID + ".DescriptionImagePath") ? Texts.GetText(currentSelectedDecriptionID + ".DescriptionImagePath") : null;
        if (descriptionImagePath != null && descriptionImagePath.Length > 0) {
            descriptionImage.gameObject.SetActive(true);
            descriptionImage.texture = (AssetDB.GetInstance().GetPrefab<Texture2D>(descriptionImagePath));
        } else if (currentSelectedDecriptionID != null) {
            descriptionImage.gameObject.SetActive(true);
            descriptionImage.texture = (genericInfoImage);
        } else {
            descriptionImage.gameObject.SetActive(false);
        }

        //special case - char property values:
        if (currentSelectedDecriptionID != null && currentSelectedDecriptionID.StartsWith("UI.CharacterEditor.Stat.") && charData.GetBaseProperties().GetStatValue(currentSelectedDecriptionStatID) != charData.GetCurrentProperties().GetStatValue(currentSelectedDecriptionStatID)) {
            //extra source of value
            descriptionValueSrcRow.SetActive(true);
            // The source breakdown appears only for stat keys whose base value differs from the
            // current value. Each contribution row appears only when it is nonzero or applies. All
            // numbers use the stat's own format pattern.
            descriptionValueSrcBaseValue.text = charData.GetBaseProperties().GetStatValue(currentSelectedDecriptionStatID).ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));

            //1 armor
            if (charData.inventory.GetEquipedItem(InventorySlot.Armor) != null) {
                descriptionValueArmorEntry.SetActive(true);
                // Armor adds its equipped effect for this stat; a zero contribution hides the row
                // even when armor is worn.
                float value = charData.inventory.GetEquipedItem(InventorySlot.Armor).itemData.equippedEffect.GetStatValue(currentSelectedDecriptionStatID);
                if (value != 0) {
                    descriptionValueSrcArmorValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
                    // A base of 0 makes the colour show the sign: positive is blue and negative is
                    // red.
                    descriptionValueSrcArmorValue.color = GetCharPropertyColor(0, value, darkGreen);
                } else {
                    descriptionValueArmorEntry.SetActive(false);
                }
            } else {
                descriptionValueArmorEntry.SetActive(false);
            }
            //2 effects
            float allValue = 0;
            for (int i = 0; i < charData.currentEffects.Count; i++) {
                Effect effect = charData.currentEffects[i];
                allValue += effect.effect.GetStatValue(currentSelectedDecriptionStatID);
            }
            if (allValue != 0) {
                descriptionValueEffectEntry.SetActive(true);
                descriptionValueSrcEffectValue.text = allValue.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
                descriptionValueSrcEffectValue.color = GetCharPropertyColor(0, allValue, darkGreen);
            } else {
                descriptionValueEffectEntry.SetActive(false);
            }
            //3 blinded penalties
            if (charData.status.blinded && (currentSelectedDecriptionStatID == StatID.detection || currentSelectedDecriptionStatID == StatID.meleeAccuracy || currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy || currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy)) {
                descriptionValueBlindedEntry.SetActive(true);
                float value = -50;
                descriptionValueSrcBlindedValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
                descriptionValueSrcBlindedValue.color = brightRed;
            } else {
                descriptionValueBlindedEntry.SetActive(false);
            }
            //4 concussion penalties
            if (charData.status.concussion &&
                (currentSelectedDecriptionStatID == StatID.medicineSkill ||
                 currentSelectedDecriptionStatID == StatID.mechanicsSkill ||
                 currentSelectedDecriptionStatID == StatID.trapsSkill ||
                 currentSelectedDecriptionStatID == StatID.detection ||
                 currentSelectedDecriptionStatID == StatID.meleeAccuracy ||
                 currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy ||
                 currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy)) {
                descriptionValueConcussionEntry.SetActive(true);
                // Concussion shows -30 for medicine, mechanics and traps, and -20 for detection
                // and the three accuracy stats. For example, meleeAccuracy lists -20.
                float value = -30;
                if (currentSelectedDecriptionStatID == StatID.detection ||
                    currentSelectedDecriptionStatID == StatID.meleeAccuracy ||
                    currentSelectedDecriptionStatID == StatID.lightWeaponAccuracy ||
                    currentSelectedDecriptionStatID == StatID.heavyWeaponAccuracy) {
                    value = -20;
                }
                descriptionValueSrcConcussionValue.text = value.ToString(Stats.GetFormatPattern(currentSelectedDecriptionStatID));
                descriptionValueSrcConcussionValue.color = brightRed;
            } else {
                descriptionValueConcussionEntry.SetActive(false);
            }
        } else {
            // Stats whose base equals current, and all non-stat entries, show no breakdown.
            descriptionValueSrcRow.SetActive(false);
        }
    }

    /// <summary>
    /// Switching pages drops any selection and ends compare mode, so neither info window carries
    /// stale items onto the other page.
    /// </summary>
    public void ToggleArmory() {
        showArmory = !showArmory;
        comparedItem = null;
        itemSelection = null;
        comparing = false;
        infoWindow.UpdateUI(null, null);
        compareWindow.UpdateUI(null, null);
        compareStartButton.gameObject.SetActive(!comparing);
        compareStopButton.gameObject.SetActive(comparing);
        compareWindow.gameObject.SetActive(false);

        editorPage.gameObject.SetActive(!showArmory);
        armoryPage.gameObject.SetActive(showArmory);
        frameUI.UpdateFrameButtons(getScreenEnum());

        if (showArmory) UpdateArmoryUI();
    }

    /// <summary>
    /// Writes the inventory into charData and validates it. It then works out the file name and
    /// whether an existing file would be overwritten, saves, refreshes the cached face preview,
    /// moves to the barracks and shows one message. Message priority is premade rename, then
    /// save-as-new, then new character, then plain save.
    /// </summary>
    public void SaveCharacter() {
        //make sure to update the charData with the items from inventory
        charData.SetInventoryContents(inventory);

        string errorMsg;
        CharacterValidationError validationError = charData.Validate(out errorMsg);
        if (validationError == CharacterValidationError.None) {
            bool popupSaveAsNew = false;
            bool popupSaveNameChanged = false;
            bool popupNewChar = false;
            // No stored file name means the character was never saved before.
            if (charData.fileName == null || charData.fileName.Length == 0) {
                popupNewChar = true;
            }

            // The file name comes from the display name with invalid characters stripped. A
            // premade character gets "_2" added to both, so "Rook" is saved as "Rook_2" and the
            // premade message reports that name.
            string fileName = Utilities.StripIvalidFilenameCharacters(charData.name);
            if (charData.premade) {
                popupSaveNameChanged = true;
                charData.name += "_2";
                fileName += "_2";
            }

            // For a character saved before under a different file name, the file at the new name
            // is loaded. If it carries the same guid, the user must confirm overwriting it and the
            // save happens inside the dialog callback. Any other case is saved as a new file.
            if (charData.fileName != null && charData.fileName.Length > 0 && charData.fileName != fileName) {
                CharacterData oldFile = CharacterData.LoadCharacterFromDisk(Application.dataPath + "/Barracks/", fileName);
                if (oldFile != null && oldFile.guid.Equals(charData.guid)) {
                    GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.OverWritePopupText"), DialogType.YesNoMessage, delegate(bool res) {
                            if (res) {
                                //SAVING
                                CharacterData.SaveCharacterToDisk(charData);
                                requireSave = false;

                                GUIManager.GetInstance().GetFaceCache().ClearCachedPreview(charData);
                                GUIManager.GetInstance().GetFaceCache().CreateCachedPreview(charData);
                                GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.barracks, false);
                                GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.OverwriteSavedPopupText"), DialogType.OkMessage, null);
                            }
                        }
                    );
                    return;
                } else {
                    popupSaveAsNew = true;
                }
            }
            // The face cache entry is cleared before it is rebuilt so the barracks shows the new
            // look.
            CharacterData.SaveCharacterToDisk(charData);
            requireSave = false;
            GUIManager.GetInstance().GetFaceCache().ClearCachedPreview(charData);
            GUIManager.GetInstance().GetFaceCache().CreateCachedPreview(charData);
            GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.barracks, false);

            //potential popups
            if (popupSaveNameChanged) {
                GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.PremadeSavedPopupText").Replace("{NAME}", fileName), DialogType.OkMessage, null);
            } else if (popupSaveAsNew) {
                GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.NewFilePopupText"), DialogType.OkMessage, null);
            } else if (popupNewChar) {
                GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.NewCharPopupText"), DialogType.OkMessage, null);
            } else {
                GUIManager.GetInstance().OpenMessageDialog(Texts.GetText("UI.Barracks.SavePopupText"), DialogType.OkMessage, null);
            }
        } else {
            // On a validation failure nothing is written to disk and only the error text is shown.
            // charData still holds the inventory copied in at the start of the method.
            GUIManager.GetInstance().OpenMessageDialog(errorMsg, DialogType.OkMessage, null);
        }
    }

    private void FilterArmoryItems() {
        // When no individual filter is on, it falls back to show-all.
        if (!(showMelee | showLight | showHeavy | showThrown | showAmmo | showArmor | showSkillItem | showConsumed | showTraps)) {
            showAll = true;
        }
        // A new list is built in allArmoryItems order. The else-if chain adds each item at most
        // once. Weapons pass only through the Melee, Light or Heavy flags, so other weapon
        // categories and other item types appear only under show-all.
        filteredArmoryItems = new List<Item>();
        foreach (var armoryItem in allArmoryItems) {
            if (showAll) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Weapon && armoryItem.itemData.weaponDefinition.category == WeaponCategory.Melee && showMelee) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Weapon && armoryItem.itemData.weaponDefinition.category == WeaponCategory.Light && showLight) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Weapon && armoryItem.itemData.weaponDefinition.category == WeaponCategory.Heavy && showHeavy) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Grenade && showThrown) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Ammo && showAmmo) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Armor && showArmor) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.SkillItem && showSkillItem) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Consumable && showConsumed) {
                filteredArmoryItems.Add(armoryItem);
            } else if (armoryItem.itemData.itemType == ItemType.Trap && showTraps) {
                filteredArmoryItems.Add(armoryItem);
            }
        }
    }

    /// <summary>
    /// All resets to unfiltered. Any other button turns its own flag on or off. Without Shift it
    /// first clears the other flags, giving a single filter; with Shift it extends the set. For
    /// example, Melee on then Light without Shift shows only Light, and with Shift shows both.
    /// </summary>
    public void ToggleArmoryFilter(int filterIndex) {
        switch (filterIndex) {
            case (int) ArmoryFilter.All:
                showMelee = showLight = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                showAll = true;
                break;
            case (int) ArmoryFilter.Melee:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showLight = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showMelee = !showMelee;
                break;
            case (int) ArmoryFilter.Light:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showLight = !showLight;
                break;
            case (int) ArmoryFilter.Heavy:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showHeavy = !showHeavy;
                break;
            case (int) ArmoryFilter.Thrown:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showArmor = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showThrown = !showThrown;
                break;
            case (int) ArmoryFilter.Armor:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showThrown = showAmmo = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showArmor = !showArmor;
                break;
            case (int) ArmoryFilter.Ammo:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showThrown = showArmor = showSkillItem = showConsumed = showTraps = showAll = false;
                }
                showAmmo = !showAmmo;
                break;
            case (int) ArmoryFilter.SkillItem:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showThrown = showArmor = showAmmo = showConsumed = showTraps = showAll = false;
                }
                showSkillItem = !showSkillItem;
                break;
            case (int) ArmoryFilter.Consumed:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showTraps = showAll = false;
                }
                showConsumed = !showConsumed;
                break;
            case (int) ArmoryFilter.Traps:
                showAll = false;
                if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) {
                    showMelee = showLight = showHeavy = showThrown = showArmor = showAmmo = showSkillItem = showConsumed = showAll = false;
                }
                showTraps = !showTraps;
                break;
        }
        // FilterArmoryItems restores show-all when the last flag went off, and the list is rebuilt
        // every time.
        FilterArmoryItems();
        RebuildArmoryList();
    }

    public void ScrollToArmoryCategory(int categoryIndex) {
        // Index 1 is the first section, whose header is firstCategory, so the view scrolls to the
        // top. Index n of 2 or more maps to separator n-2; index 3 scrolls to
        // categorySeparatorList[1]. The index must stay within the separators built by the current
        // filter.
        if (categoryIndex == 1) {
            armoryScrollView.verticalNormalizedPosition = 1;
        } else {
            UpdateScrollToSelectedY(armoryScrollView, categorySeparatorList[categoryIndex - 2]);
        }
    }

    /// <summary>
    /// Loads the faces for the current race and gender. The character's stored face is kept when a
    /// texture with that name exists; otherwise the first face is used, and the cache's
    /// missing-face texture when the list is empty. The face rows are then resized and refilled.
    /// </summary>
    private void ReadAvaliableFaces() {
        FaceCache faceCache = GUIManager.GetInstance().GetComponent<FaceCache>();
        availableFaces = faceCache.GetAvailableFaces(charData.race, charData.gender);
        selectedFace = availableFaces.Length > 0 ? availableFaces[0] : faceCache.missingFace;
        if (availableFaces.Length > 0) {
            if (charData.faceFileName != null) {
                for (int i = 0; i < availableFaces.Length; i++) {
                    if (availableFaces[i].name == charData.faceFileName) {
                        selectedFace = availableFaces[i];
                        break;
                    }
                }
            }
        } else {
            selectedFace = GUIManager.GetInstance().GetFaceCache().missingFace;
        }
        selectedFaceImage.texture = (selectedFace);

        // The pool grows at the end and shrinks from the front. Every row gets its texture
        // reassigned below, so row i always shows availableFaces[i].
        while (activeFaces.Count < availableFaces.Length) {
            RawImage act = Instantiate(availableFacePrefab.gameObject, availableFaceListParent, true).GetComponent<RawImage>();
            activeFaces.Add(act);
            act.gameObject.SetActive(true);
        }
        while (activeFaces.Count > availableFaces.Length) {
            RawImage act = activeFaces[0];
            activeFaces.RemoveAt(0);
            Destroy(act.gameObject);
        }

        for (int i = 0; i < activeFaces.Count; i++) {
            activeFaces[i].texture = (availableFaces[i]);
            // Only the selected face is drawn white, and the others use unselectedFaceColor.
            activeFaces[i].color = availableFaces[i] == selectedFace ? Color.white : unselectedFaceColor;
        }
    }

    /// <summary>
    /// The chosen texture is read back from the clicked row. Its name is what charData stores, and
    /// that name is matched again in ReadAvaliableFaces.
    /// </summary>
    public void SelectFace(RawImage faceHolder) {
        selectedFace = (Texture2D) faceHolder.texture;
        selectedFaceImage.texture = selectedFace;
        for (int i = 0; i < activeFaces.Count; i++) {
            activeFaces[i].color = availableFaces[i] == selectedFace ? Color.white : unselectedFaceColor;
        }

        charData.faceFileName = (selectedFace.name);
    }

    /// <summary>
    /// Changing race resets the character to new defaults: perks are cleared, the inventory is
    /// emptied and gender is adjusted. The first available face is chosen, the description switches
    /// to the race, the decoration list is refiltered and the camera returns to zoom 0.
    /// availableFaces[0] requires at least one face for the new race and gender.
    /// </summary>
    public void SelectNewRace(RaceListElement element) {
        selectedNewRace = element.currentVal;
        UpdateDynamicList<RaceListElement, RaceID>(raceListPrefab, activeRaceList, playableRaces, selectedNewRace);
        charChanged = true;
        appearanceChanged = true;
        requireSave = true;

        charData.race = selectedNewRace;
        charData.SetNewCharDefaults();
        charData.ClearPerks();
        charData.CalculateCurrentProperties();
        inventory.Reset();

        // A gendered race turns Other into Male and keeps Male or Female. A genderless race always
        // gets Other.
        if (AssetDB.GetInstance().balanceData.GetRaceData(charData.race).hasGender) {
            if (charData.gender == CharacterData.Gender.Other) {
                charData.gender = CharacterData.Gender.Male;
            }
        } else {
            charData.gender = CharacterData.Gender.Other;
        }

        ReadAvaliableFaces();
        charData.faceFileName = (availableFaces[0].name);

        unitControl.InitCharPreview(charData, inventory, Stance.Stand);
        currentSelectedDecriptionID = "UI.CharacterEditor.Race." + selectedNewRace;

        // Runs after InitCharPreview because the filter reads the armor model the new preview
        // shows.
        SetDecorationCategory((int) selectedDecorationCategory);
        previewZoomLevel = 0;
        UpdatePreviewCamera();
    }

    public void PreviewDrag(PointerEventData eventData) {
        // Horizontal drag spins the actor about its own up axis. For example, dragging 192 px on a
        // 1920 px wide screen turns it by -50 degrees.
        unitControl.gameObject.transform.RotateAround(unitControl.gameObject.transform.position, unitControl.gameObject.transform.up, -eventData.delta.x / Screen.width * 500);
    }

    public void PreviewScroll(PointerEventData eventData) {
        // One scroll step of 1 on a 1080 px tall screen adds about 0.056. The result is clamped to
        // 0..1.
        previewZoomLevel = Mathf.Clamp(previewZoomLevel + eventData.scrollDelta.y / Screen.height * 60, 0, 1);
        UpdatePreviewCamera();
    }

    public void UpdatePreviewCamera() {
        // Position and rotation move along the same zoom factor. The far end is shifted by the
        // worn armor's charEditorMaxZoomOffset, so the fully zoomed view differs per armor model.
        previewCamera.transform.position = Vector3.Lerp(previewMinZoomPos, previewMaxZoomPos + unitControl.shownEquipedArmor.GetActiveInstance().armorModelProperties.charEditorMaxZoomOffset, previewZoomLevel);
        previewCamera.transform.rotation = Quaternion.Lerp(Quaternion.Euler(previewMinZoomRot), Quaternion.Euler(previewMaxZoomRot), previewZoomLevel);
    }

    /// <summary>
    /// The race rows are refreshed only when the panel becomes visible, with selectedNewRace
    /// highlighted.
    /// </summary>
    public void ToggleRacePanel() {
        racePanel.gameObject.SetActive(!racePanel.gameObject.activeInHierarchy);
        if (racePanel.gameObject.activeInHierarchy) {
            UpdateDynamicList<RaceListElement, RaceID>(raceListPrefab, activeRaceList, playableRaces, selectedNewRace);
        }
    }

    public void ToggleSkinColorPicker() {
        // Opening one colour picker closes the other two, so at most one preset picker is visible.
        skinColorPicker.gameObject.SetActive(!skinColorPicker.gameObject.activeInHierarchy);
        hairColorPicker.gameObject.SetActive(false);
        armorColorPicker.gameObject.SetActive(false);
    }

    public void ToggleHairColorPicker() {
        skinColorPicker.gameObject.SetActive(false);
        hairColorPicker.gameObject.SetActive(!hairColorPicker.gameObject.activeInHierarchy);
        armorColorPicker.gameObject.SetActive(false);
    }

    public void ToggleArmorColorPicker() {
        skinColorPicker.gameObject.SetActive(false);
        hairColorPicker.gameObject.SetActive(false);
        armorColorPicker.gameObject.SetActive(!armorColorPicker.gameObject.activeInHierarchy);
    }

    public void SetSkinColor(Image colorSrc) {
        SetSkinColor(colorSrc.color);
    }

    /// <summary>
    /// Stores the colour, recolours the live preview directly without a full rebuild, closes the
    /// preset picker and refreshes the widgets. The hair and armor variants follow the same steps.
    /// </summary>
    public void SetSkinColor(Color color) {
        charData.skinColor.FillColor(color);
        unitControl.ReColor(charData.skinColor.ToColor(), charData.hairColor.ToColor(), charData.playerColor.ToColor());
        skinColorButton.color = color;
        skinColorPicker.gameObject.SetActive(false);

        UpdateCharacterDependentWidgets();
    }

    public void SetHairColor(Image colorSrc) {
        SetHairColor(colorSrc.color);
    }

    public void SetHairColor(Color color) {
        charData.hairColor.FillColor(color);
        unitControl.ReColor(charData.skinColor.ToColor(), charData.hairColor.ToColor(), charData.playerColor.ToColor());
        hairColorButton.color = color;
        hairColorPicker.gameObject.SetActive(false);

        UpdateCharacterDependentWidgets();
    }

    public void SetArmorColor(Image colorSrc) {
        SetArmorColor(colorSrc.color);
    }

    public void SetArmorColor(Color color) {
        charData.playerColor.FillColor(color);
        unitControl.ReColor(charData.skinColor.ToColor(), charData.hairColor.ToColor(), charData.playerColor.ToColor());
        armorColorButton.color = color;
        armorColorPicker.gameObject.SetActive(false);

        UpdateCharacterDependentWidgets();
    }

    /// <summary>
    /// Remembers which colour is being edited and its current value, then opens the picker. Its
    /// callback goes through SetCustomColor, so edits show up live. An index other than 0, 1 or 2
    /// opens nothing.
    /// </summary>
    public void OpenCustomColorPicker(int colorIndex) {
        customColorIndex = colorIndex;
        switch (customColorIndex) {
            case 0:
                //skin
                customColorPicker.Open(charData.skinColor.ToColor(), delegate(Color c) { SetCustomColor(c); });
                originalCustomColor = charData.skinColor.ToColor();
                break;
            case 1:
                //hair
                customColorPicker.Open(charData.hairColor.ToColor(), delegate(Color c) { SetCustomColor(c); });
                originalCustomColor = charData.hairColor.ToColor();
                break;
            case 2:
                //armor
                customColorPicker.Open(charData.playerColor.ToColor(), delegate(Color c) { SetCustomColor(c); });
                originalCustomColor = charData.playerColor.ToColor();
                break;
        }
    }

    /// <summary>
    /// Reverting goes through the normal setter path, so the preview and button return to the
    /// colour saved at opening.
    /// </summary>
    public void CancelCustomColorPicker() {
        customColorPicker.gameObject.SetActive(false);
        SetCustomColor(originalCustomColor);
    }

    public void SetCustomColor(Image colorHolder) {
        SetCustomColor(colorHolder.color);
    }

    /// <summary>
    /// Sends the colour to the setter chosen by customColorIndex; any other index changes nothing.
    /// </summary>
    public void SetCustomColor(Color color) {
        switch (customColorIndex) {
            case 0:
                //skin
                SetSkinColor(color);
                break;
            case 1:
                //hair
                SetHairColor(color);
                break;
            case 2:
                //armor
                SetArmorColor(color);
                break;
        }
    }

    /// <summary>
    /// genderID is cast directly to the Gender enum. Genderless races always end up with Other. The
    /// face list is reloaded for the new gender and the first face is taken, which needs at least
    /// one face to exist.
    /// </summary>
    public void SetGender(int genderID) {
        if (AssetDB.GetInstance().balanceData.GetRaceData(charData.race).hasGender) {
            charData.gender = (CharacterData.Gender) genderID;
        } else {
            charData.gender = (CharacterData.Gender.Other);
        }
        charChanged = true;
        appearanceChanged = true;

        ReadAvaliableFaces();
        charData.faceFileName = (availableFaces[0].name);

        UpdateCharacterDependentWidgets();
    }

    public void SetName(string newName) {
        charData.name = newName;
        UpdateCharacterDependentWidgets();
    }

    /// <summary>
    /// Keeps at most one decoration per subcategory, then toggles the clicked one. For example,
    /// with A and B in different subcategories stored, toggling C from A's subcategory leaves B and
    /// C. Toggling C again removes it.
    /// </summary>
    internal void ToggleDecoration(DecorationID decorID) {
        DecorationSubCategory decorSubCat = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decorID).subCategory;
        for (int i = 0; i < charData.decorations.Count; i++) {
            // if there exists a decoration of the same type, we remove it, btw mouth and lips can exist at the same time
            DecorationID otherDecorId = (DecorationID) Enum.Parse(typeof(DecorationID), charData.decorations[i]);
            if (decorID != otherDecorId && decorSubCat == Utilities.GetEnumAttribute<DecorationID, DecorationData>(otherDecorId).subCategory) {
                charData.decorations.RemoveAt(i--);
            }
        }

        if (charData.decorations.Contains(decorID.ToString())) {
            charData.decorations.Remove(decorID.ToString());
        } else {
            charData.decorations.Add(decorID.ToString());
        }
        charChanged = true;
        appearanceChanged = true;

        UpdateDynamicList<DecorationListElement, DecorationID>(decorationPrefab, activeDecorationList, availableDecorations, (x => charData.decorations.Contains(x.ToString())));
    }

    /// <summary>
    /// The category index is cast to DecorationCategory. Entries the worn armor model cannot show
    /// are removed, with RemoveAt(i--) re-checking the shifted slot. The list, toggles and scroll
    /// position then update for the new category.
    /// </summary>
    public void SetDecorationCategory(int categoryIndex) {
        selectedDecorationCategory = (DecorationCategory) categoryIndex;
        availableDecorations = AssetDB.GetInstance().GetDecorationsForCategory(selectedDecorationCategory);
        //invalid decors removal - required when null slot is chosen
        for (int i = 0; i < availableDecorations.Count; i++) {
            if (!unitControl.shownEquipedArmor.GetActiveInstance().armorModelProperties.HasDecoration(availableDecorations[i])) {
                availableDecorations.RemoveAt(i--);
            }
        }

        UpdateDynamicList<DecorationListElement, DecorationID>(decorationPrefab, activeDecorationList, availableDecorations, (x => charData.decorations.Contains(x.ToString())));
        UpdateDecorationCategoryButtons();
        decorationScrollView.verticalNormalizedPosition = 1;
    }

    private void UpdateDecorationCategoryButtons() {
        for (int i = 0; i < decorationCategoryToggles.Length; i++) {
            // Toggle i stands for DecorationCategory value i, so the toggle array order must
            // follow the enum.
            decorationCategoryToggles[i].isOn = ((DecorationCategory)i) == selectedDecorationCategory;
        }
    }

    public void SetStatValue(StatID stat, int value) {
        // Writes the stat's spent points; Update then recalculates and marks the character
        // unsaved.
        charData.spentStatPoints.SetStatValue(stat, value);
        charChanged = true;
    }

    public void SetTempCostValue(int tempCost) {
        tempPointCost = tempCost;
        // Points left equal the limit minus the committed total plus the pending cost. With a
        // limit of 100, a total of 90 and 15 pending, the counter shows -5 in yellow. With nothing
        // pending and a total of 105, it shows -5 in red.
        int costLeft = AssetDB.GetInstance().balanceData.charCostLimit - (charData.pointCost_total + tempPointCost);
        frameUI.chareditorLine2.text = "" + costLeft;
        if (tempPointCost != 0) {
            frameUI.chareditorLine2.color = selectionYellow;
        } else {
            if (costLeft < 0) {
                frameUI.chareditorLine2.color = brightRed;
            } else {
                frameUI.chareditorLine2.color = brightGreen;
            }
        }
    }

    /// <summary>
    /// Only HasPerk decides between removing and adding. A new vice is added only while the vice
    /// count is below maxViceLimit; at the limit the click changes nothing but still refreshes the
    /// widgets.
    /// </summary>
    public void TogglePerk(PerkListElement element) {
        bool hasPerk = charData.HasPerk(element.perkID);
        bool isVice = Perks.IsVice(element.perkID);

        if (hasPerk) {
            if (isVice) {
                charData.RemoveVice(element.perkID);
            } else {
                charData.RemovePerk(element.perkID);
            }
        } else {
            if (isVice && (charData.GetViceCount() < AssetDB.GetInstance().balanceData.maxViceLimit)) {
                charData.GainVice(element.perkID);
            } else if (!isVice) {
                charData.GainPerk(element.perkID);
            }
        }
        charChanged = true;
        UpdateCharacterDependentWidgets();
    }

    /// <summary>
    /// Values that are approximately equal get the default colour, a rise gets bright blue and a
    /// fall gets bright red.
    /// </summary>
    public Color GetCharPropertyColor(float baseValue, float currentValue, Color defaultColor) {
        if (Mathf.Approximately(baseValue, currentValue)) {
            return defaultColor;
        }
        if (baseValue < currentValue) {
            return brightBlue;
        }
        return brightRed;
    }

    /// <summary>
    /// Three independent stages run in order: a drop on an equipment slot, a drop on the inventory,
    /// and a drop on the armory. Any rejection returns early. A drop that gets through sets
    /// charChanged at the end.
    /// </summary>
    public override void ProcessDrop(DropEvent dropEvent) {
        // DragSourceToInvSlot yields None unless the receiver is one of the equipment slots, and
        // then the first stage is skipped.
        InventorySlot targetSlot = Utilities.DragSourceToInvSlot(dropEvent.dragReceiver);
        if (targetSlot != InventorySlot.None) {
            if (dropEvent.dragSource == DragLocation.Inventory) {
                //via click or move to inventory slot
                //type check - only armor if armor slot. if a weapon is involved, only a weapon fits into either weapon slot
                if (targetSlot == InventorySlot.Armor && (!(dropEvent.droppedItem is Item) || ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Armor)) {
                    return;
                }
                if (targetSlot == InventorySlot.Hand1 || targetSlot == InventorySlot.Hand2) {
                    if (dropEvent.droppedItem is Item && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Weapon) {
                        return;
                    }
                }
                //validation
                ItemUseValidation validation = unitControl.charInfo.CanUseItem(((Item) dropEvent.droppedItem).itemData);
                if (validation != ItemUseValidation.CanUse) {
                    GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + validation));
                    return;
                }
                // An item dragged from the inventory is equipped as it is, since it is already
                // owned.
                inventory.Equip((Item) dropEvent.droppedItem, targetSlot);
                appearanceChanged = true;
            } else if (dropEvent.dragSource == DragLocation.Armory) {
                if (targetSlot == InventorySlot.Armor && (!(dropEvent.droppedItem is Item) || ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Armor)) {
                    return;
                }
                if (targetSlot == InventorySlot.Hand1 || targetSlot == InventorySlot.Hand2) {
                    if (dropEvent.droppedItem is Item && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Weapon) {
                        return;
                    }
                }
                ItemUseValidation validation = unitControl.charInfo.CanUseItem(((Item) dropEvent.droppedItem).itemData);
                if (validation != ItemUseValidation.CanUse) {
                    GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + validation));
                    return;
                }
                // The armory entry stays in the armory. A new copy with an amount of 1 is added to
                // the inventory, and that copy is the one equipped.
                Item inventoryItem = AddArmoryItemToInventory((Item) dropEvent.droppedItem, 1);
                inventory.Equip(inventoryItem, targetSlot);
                appearanceChanged = true;
            } else if ((dropEvent.dragSource == DragLocation.Hand1Slot && targetSlot == InventorySlot.Hand2) ||
                       (dropEvent.dragSource == DragLocation.Hand2Slot && targetSlot == InventorySlot.Hand1)) {
                //move the weapon to the other hand
                //2x feasible as we can only have weapons for those spaces and only one weapon in each space
                InventorySlot previousInv = targetSlot == InventorySlot.Hand1 ? InventorySlot.Hand2 : InventorySlot.Hand1;
                Item oldItem = inventory.GetEquipedItem(targetSlot);
                inventory.Equip(null, previousInv);
                inventory.Equip(null, targetSlot);
                inventory.Equip((Item) dropEvent.droppedItem, targetSlot);
                if (oldItem != null) {
                    inventory.Equip(oldItem, previousInv);
                }
                appearanceChanged = true;
            }
        }

        if (dropEvent.dragReceiver == DragLocation.Inventory) {
            if (dropEvent.dragSource == DragLocation.Armory) {
                // Stackable types (anything but Weapon or Armor) ask for an amount first, and the
                // inventory gains that amount only when the dialog confirms. Weapons and armor go
                // straight in, 10 with Shift held and 1 otherwise.
                if (dropEvent.droppedItem is Item && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Weapon && ((Item) dropEvent.droppedItem).itemData.itemType != ItemType.Armor) {
                    amountDialog.Open((Item) dropEvent.droppedItem, 1, 1f, delegate(int amt) {
                            AddArmoryItemToInventory((Item) dropEvent.droppedItem, amt);
                            charChanged = true;
                        }
                    );
                } else {
                    AddArmoryItemToInventory((Item) dropEvent.droppedItem, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1);
                }
            } else {
                // Dragging from an equipment slot to the inventory only empties the slot; this
                // code does not remove the item from the inventory.
                if (dropEvent.dragSource == DragLocation.Hand1Slot) {
                    inventory.Equip(null, InventorySlot.Hand1);
                    appearanceChanged = true;
                }
                if (dropEvent.dragSource == DragLocation.Hand2Slot) {
                    inventory.Equip(null, InventorySlot.Hand2);
                    appearanceChanged = true;
                }
                if (dropEvent.dragSource == DragLocation.ArmorSlot) {
                    inventory.Equip(null, InventorySlot.Armor);
                    appearanceChanged = true;
                }
            }
        }

        if (dropEvent.dragReceiver == DragLocation.Armory) {
            if (dropEvent.dragSource == DragLocation.Inventory) {
                // A stack larger than 1 asks how many to discard. The chosen part is removed from
                // the inventory and its object destroyed, and a single item is removed whole.
                if (((Item) dropEvent.droppedItem).GetAmount() > 1) {
                    amountDialog.Open((Item) dropEvent.droppedItem, ((Item) dropEvent.droppedItem).GetAmount(), 1f, delegate(int amt) {
                            Destroy(inventory.Remove((Item) dropEvent.droppedItem, amt).gameObject); //we don't want the inventory anymore
                            charChanged = true;
                        }
                    );
                } else {
                    Destroy(inventory.Remove((Item) dropEvent.droppedItem, (((Item) dropEvent.droppedItem).GetAmount())).gameObject); //we don't want this anymore
                }
            }
            //when another drag location was colliding (Hand1Slot overlaps Slot1Label) 
            if (dropEvent.dragSource == DragLocation.Hand1Slot) {
                // An equipped item dropped on the armory is unequipped, and one unit of it is
                // removed and destroyed.
                inventory.Equip(null, InventorySlot.Hand1);
                Destroy(inventory.Remove((Item) dropEvent.droppedItem, 1).gameObject); //we don't want this anymore
                appearanceChanged = true;
            }
            if (dropEvent.dragSource == DragLocation.Hand2Slot) {
                inventory.Equip(null, InventorySlot.Hand2);
                Destroy(inventory.Remove((Item) dropEvent.droppedItem, 1).gameObject); //we don't want this anymore
                appearanceChanged = true;
            }
            if (dropEvent.dragSource == DragLocation.ArmorSlot) {
                inventory.Equip(null, InventorySlot.Armor);
                Destroy(inventory.Remove((Item) dropEvent.droppedItem, 1).gameObject); //we don't want this anymore
                appearanceChanged = true;
            }
        }
        // Reached only when no early return fired, including drops that matched no branch.
        charChanged = true;
    }

    /// <summary>
    /// Always spawns a new item from the armory entry's asset ID. The returned item is the one to
    /// use afterwards, for example for equipping.
    /// </summary>
    private Item AddArmoryItemToInventory(Item armoryItem, int amount) {
        Item newItem = Utilities.LoadItem(armoryItem.itemData.assetID, false);
        newItem.SetAmount(amount);

        return inventory.Add(newItem);
    }

    /// <summary>
    /// In compare mode a click only sets the compared item. Otherwise it selects the item, and two
    /// more actions depend on the click. A double-click adds an armory item, or equips an inventory
    /// weapon to Hand1 or armor to the armor slot. A single right-click adds from the armory or
    /// removes from the inventory, 10 with Shift and 1 otherwise.
    /// </summary>
    public void OnItemClick(BaseEventData baseEventData) {
        PointerEventData pointerData = (PointerEventData) baseEventData;
        InventoryListElement clickSrc = pointerData.pointerCurrentRaycast.gameObject.GetComponent<InventoryListElement>();
        if (comparing) {
            comparedItem = clickSrc.item;
            compareWindow.UpdateUI(comparedItem, itemSelection);
            infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
            infoWindow.scrollView.verticalNormalizedPosition = 1;
            compareWindow.scrollView.verticalNormalizedPosition = 1;
        } else {
            itemSelection = clickSrc.item;
            infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
            infoWindow.scrollView.verticalNormalizedPosition = 1;
            compareWindow.scrollView.verticalNormalizedPosition = 1;

            if (pointerData.clickCount == 2) {
                //doubleclick = add to characterEquipment
                if (clickSrc.dragSource == DragLocation.Armory) {
                    AddArmoryItemToInventory(clickSrc.item, (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 10 : 1);
                    charChanged = true;
                    appearanceChanged = true;
                } else if (clickSrc.dragSource == DragLocation.Inventory) {
                    InventorySlot targetSlot = InventorySlot.None;
                    // Only Weapon and Armor have a target slot. Double-clicking other inventory
                    // types does nothing beyond selecting them.
                    if (clickSrc.item.itemData.itemType == ItemType.Weapon) {
                        targetSlot = InventorySlot.Hand1;
                    }
                    if (clickSrc.item.itemData.itemType == ItemType.Armor) {
                        targetSlot = InventorySlot.Armor;
                    }

                    if (targetSlot != InventorySlot.None) {
                        //validation
                        ItemUseValidation validation = unitControl.charInfo.CanUseItem(clickSrc.item.itemData);
                        if (validation != ItemUseValidation.CanUse) {
                            GUIManager.GetInstance().ShowMessage(Texts.GetText("UI.CharacterEditor.Validation." + validation));
                            return;
                        }
                        inventory.Equip(clickSrc.item, targetSlot);
                        charChanged = true;
                        appearanceChanged = true;
                    }
                }
            } else if (pointerData.clickCount == 1 && pointerData.button == PointerEventData.InputButton.Right) {
                //right mouse button: armory adds, inventory removes
                if (clickSrc.dragSource == DragLocation.Armory) {
                    AddArmoryItemToInventory(clickSrc.item, (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 10 : 1);
                    charChanged = true;
                    appearanceChanged = true;
                } else if (clickSrc.dragSource == DragLocation.Inventory) {
                    // The removed part is destroyed because it leaves the inventory for good.
                    Destroy(inventory.Remove(clickSrc.item, (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 10 : 1).gameObject);
                    charChanged = true;
                    appearanceChanged = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows item details on press, before any click or drag completes.
    /// </summary>
    public void OnItemMouseDown(BaseEventData baseEventData) {
        PointerEventData pointerData = (PointerEventData) baseEventData;
        InventoryListElement clickSrc = pointerData.pointerCurrentRaycast.gameObject.GetComponent<InventoryListElement>();
        SetShownItemInformation(clickSrc.item);
    }

    /// <summary>
    /// Same routing as the first half of OnItemClick: in compare mode the item becomes the compared
    /// side, otherwise it becomes the selection. Both windows scroll back to the top.
    /// </summary>
    public void SetShownItemInformation(Item item) {
        if (comparing) {
            comparedItem = item;
            compareWindow.UpdateUI(comparedItem, itemSelection);
            infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
            infoWindow.scrollView.verticalNormalizedPosition = 1;
            compareWindow.scrollView.verticalNormalizedPosition = 1;
        } else {
            itemSelection = item;
            infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
            infoWindow.scrollView.verticalNormalizedPosition = 1;
            compareWindow.scrollView.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Starting compare keeps the current selection as the base item. Stopping drops the compared
    /// item and hides the compare window.
    /// </summary>
    public void ToggleCompare() {
        comparing = !comparing;
        if (!comparing) {
            comparedItem = null;
        }
        compareStartButton.gameObject.SetActive(!comparing);
        compareStopButton.gameObject.SetActive(comparing);
        infoWindow.UpdateUI(itemSelection, comparing ? comparedItem : null);
        compareWindow.gameObject.SetActive(comparing);
        infoWindow.scrollView.verticalNormalizedPosition = 1;
        compareWindow.scrollView.verticalNormalizedPosition = 1;
    }

    public void RandomizeCharacter() {
        // Race, gender, face and stats are kept. Only the name, the three colours and the
        // decorations are rerolled, through the static overload that writes into charData's
        // fields.
        RandomizeCharacter(ref charData.name, charData.gender, ref charData.skinColor, ref charData.hairColor, ref charData.playerColor, ref charData.decorations);
        charChanged = true;
        appearanceChanged = true;
        UpdateCharacterDependentWidgets();
    }

    /// <summary>
    /// Static so it works without an open editor. The name is drawn only when randomNames has been
    /// loaded.
    /// </summary>
    public static void RandomizeCharacter(ref string name, CharacterData.Gender gender, ref ColorWrapper skinColor, ref ColorWrapper hairColor, ref ColorWrapper playerColor, ref List<string> decorations) {
        //name
        if (randomNames != null) {
            // The integer Random.Range excludes its upper bound, so every index from 0 to Length-1
            // can be drawn.
            name = randomNames[UnityEngine.Random.Range(0, randomNames.Length)];
        }

        //skin
        Color[] skinColors = {
            Utilities.HexToColor("fbc4a1"),
            Utilities.HexToColor("c5a588"),
            Utilities.HexToColor("ddc99c"),
            Utilities.HexToColor("dfba83"),
            Utilities.HexToColor("bf9b64"),
            Utilities.HexToColor("a38156"),
            Utilities.HexToColor("816a4d"),
            Utilities.HexToColor("54493c"),
            Utilities.HexToColor("453e36"),
            Utilities.HexToColor("d6d4ce"),
            Utilities.HexToColor("a5a590"),
            Utilities.HexToColor("a37156"),
            Utilities.HexToColor("984b22"),
            Utilities.HexToColor("d7f0b6")
        };
        //hair
        Color[] hairColors = {
            Utilities.HexToColor("ddc99c"),
            Utilities.HexToColor("dfba83"),
            Utilities.HexToColor("bf9b64"),
            Utilities.HexToColor("816a4d"),
            Utilities.HexToColor("54493c"),
            Utilities.HexToColor("312b23"),
            Utilities.HexToColor("ffffff"),
            Utilities.HexToColor("858585"),
            Utilities.HexToColor("3c3c3c"),
            Utilities.HexToColor("d04d2f"),
            Utilities.HexToColor("ffec0f"),
            Utilities.HexToColor("79f040"),
            Utilities.HexToColor("ffadad"),
            Utilities.HexToColor("36acff")
        };
        //player
        Color[] playerColors = {
            Utilities.HexToColor("d04d2f"),
            Utilities.HexToColor("723200"),
            Utilities.HexToColor("ff9900"),
            Utilities.HexToColor("ffec0f"),
            Utilities.HexToColor("ffadad"),
            Utilities.HexToColor("ffdead"),
            Utilities.HexToColor("ffffff"),
            Utilities.HexToColor("858585"),
            Utilities.HexToColor("3c3c3c"),
            Utilities.HexToColor("7e844d"),
            Utilities.HexToColor("7fa962"),
            Utilities.HexToColor("79f040"),
            Utilities.HexToColor("b3adff"),
            Utilities.HexToColor("4d7081"),
        };
        // One colour is drawn uniformly from each fixed palette.
        skinColor.FillColor(skinColors[UnityEngine.Random.Range(0, skinColors.Length)]);
        hairColor.FillColor(hairColors[UnityEngine.Random.Range(0, hairColors.Length)]);
        playerColor.FillColor(playerColors[UnityEngine.Random.Range(0, playerColors.Length)]);

        // The decoration list is rebuilt from scratch. Entries are not checked against the armor
        // model's allowed decorations.
        decorations.Clear();
        HashSet<DecorationSubCategory> allowedApps = new HashSet<DecorationSubCategory>();
        // 0 to 6 draws, since the integer upper bound 7 is excluded. Draws that repeat a
        // subcategory are dropped, so the result can have fewer decorations than draws.
        int decosCount = UnityEngine.Random.Range(0, 7);
        for (int i = 0; i < decosCount; i++) {
            DecorationID[] values = Utilities.GetEnumValues<DecorationID>();
            DecorationID decorId = values[UnityEngine.Random.Range(0, values.Length)];
            DecorationData decorData = Utilities.GetEnumAttribute<DecorationID, DecorationData>(decorId);
            // Set of subcategories already used, so each subcategory contributes at most one
            // decoration.
            if (!allowedApps.Contains(decorData.subCategory)) {
                // Female characters never receive a Jaws decoration, and such a draw is simply
                // skipped.
                if (!(gender == CharacterData.Gender.Female && decorData.subCategory == DecorationSubCategory.Jaws)) {
                    allowedApps.Add(decorData.subCategory);
                    decorations.Add(decorId.ToString());
                }
            }
        }
    }
}
