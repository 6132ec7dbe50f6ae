/*
 * Shows one hand slot of a unit in the in-game HUD: weapon image, fire mode, ammo bars and counts,
 * cooldown and several status overlays. UpdateUI(item, unit) stores both values and redraws from
 * them. Update animates the reload pulse and times out the weapon-dropped overlay. The pointer
 * handlers act on the stored unit: a left release switches to this hand or reloads, and a right
 * release switches fire mode. Drags are handed to the current GUIManager screen. An ammo picker
 * lists compatible ammo and reloads with the type chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InGameHandSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	/// <summary>
	/// Passing nulls stores no item or unit and takes the empty-slot branch of UpdateUI, which
	/// hides the ammo, image and status widgets.
	/// </summary>
	public void Reset()
	{
		this.ammoPicker.gameObject.SetActive(false);
		this.UpdateUI(null, null);
		this.pulsingCounter = 0f;
	}

	private void Update()
	{
		// The reload overlay is shown only while this slot is the unit's active hand and a Reload
		// action is active.
		if (this.unit != null && this.unit.activeHand == this.slot && this.unit.IsActionActive(Action.Reload))
		{
			this.reloadOverlay.gameObject.SetActive(true);
			// Uses unscaled time, so the pulse keeps running when timeScale is 0. At pulseSpeed 2,
			// one sweep from 0 to 1 takes half a second.
			this.pulsingCounter += Time.unscaledDeltaTime * this.pulseSpeed * this.pulseDirection;
			// On overshoot the direction flips and the value is clamped back into range. For
			// example, 1.03 becomes 1 and then decreases.
			if (this.pulsingCounter < 0f || this.pulsingCounter > 1f)
			{
				this.pulseDirection *= -1f;
				this.pulsingCounter = Mathf.Clamp(this.pulsingCounter, 0f, 1f);
			}
			// The overlay alpha runs from 0 to 0.3 while the text alpha runs from 0.2 to 1, both
			// following the same counter.
			this.reloadFlashColor.a = Mathf.Lerp(0f, 0.3f, this.pulsingCounter);
			this.reloadTextColor.a = Mathf.Lerp(0.2f, 1f, this.pulsingCounter);
			this.reloadOverlay.color = this.reloadFlashColor;
			this.reloadText.color = this.reloadTextColor;
		}
		else
		{
			this.reloadOverlay.gameObject.SetActive(false);
		}
		if (this.weaponDroppedOverlay != null && this.weaponDroppedOverlay.activeInHierarchy)
		{
			// Counts down in scaled time from the 3 seconds set by WeaponDropped. The overlay is
			// hidden on the first frame after the counter reaches 0 or below.
			if (this.weaponDroppedCounter > 0f)
			{
				this.weaponDroppedCounter -= Time.deltaTime;
				return;
			}
			this.weaponDroppedOverlay.SetActive(false);
		}
	}

	public void UpdateUI(Item item, UnitController unit)
	{
		this.item = item;
		this.unit = unit;
		// When the active hand is Special and slot 4 holds the inventory's pushKick, the push-kick
		// overlay and cooldown are shown. The local item is cleared so the slot draws as empty,
		// while this.item keeps the item that was passed in.
		if (unit != null && this.unit.activeHand == InventorySlot.Special && unit.inventory.slots[4] == unit.inventory.pushKick)
		{
			if (this.pushKick_Overlay != null)
			{
				this.pushKick_Overlay.gameObject.SetActive(true);
			}
			item = null;
			try
			{
				// Fill is 1 minus the remaining cooldown, clamped to 0..1. For example, 0.25
				// remaining gives 0.75, and no cooldown gives 0. If this read throws, the fill
				// keeps its previous value.
				this.cooldown_Overlay.fillAmount = ((!unit.inventory.slots[4].weaponController.IsCoolingDown()) ? 0f : Mathf.Clamp(1f - unit.inventory.slots[4].weaponController.GetCoolDownRemaining(), 0f, 1f));
			}
			catch
			{
			}
		}
		else if (this.pushKick_Overlay != null)
		{
			this.pushKick_Overlay.gameObject.SetActive(false);
		}
		if (item != null)
		{
			FireMode currentMode;
			// While the unit's pendingActionMask shares bits with this slot's mask value, the
			// switched fire mode decides ammo display instead of the current one. The fire-mode
			// label below still uses the current mode index.
			if ((this.slot == InventorySlot.Hand1 && (unit.pendingActionMask & 12L) > 0L) || (this.slot == InventorySlot.Hand2 && (unit.pendingActionMask & 13L) > 0L))
			{
				currentMode = item.weaponController.GetSwitchedFireMode();
			}
			else
			{
				currentMode = item.weaponController.GetCurrentMode();
			}
			this.itemImage.texture = item.GetImage();
			// The image is hidden when the item returns no texture.
			this.itemImage.gameObject.SetActive(this.itemImage.texture != null);
			this.fireModeLabel.text = item.weaponController.GetFiremodeName(item.weaponController.GetCurrentModeIndex());
			bool isActiveHand = unit.activeHand == this.slot;
			if (this.inactiveOverlay != null)
			{
				this.inactiveOverlay.gameObject.SetActive(!isActiveHand);
			}
			this.cooldown_Overlay.fillAmount = ((!item.weaponController.IsCoolingDown()) ? 0f : Mathf.Clamp(1f - item.weaponController.GetCoolDownRemaining(), 0f, 1f));
			// A knocked-out unit always shows a full cooldown overlay.
			if (unit.charInfo.status.knockedOut)
			{
				this.cooldown_Overlay.fillAmount = 1f;
			}
			this.blindedIcon.gameObject.SetActive(unit.charInfo.status.blinded);
			// The low-skill icon appears when the unit's base skill for the weapon's used skill is
			// below 75.
			this.lowSkillIcon.gameObject.SetActive(unit.charInfo.GetBaseProperties().GetSkillLevel(item.weaponController.GetUsedSkill()) < 75f);
			// The ammo widget is drawn only for modes that consume ammo per shot.
			if (currentMode.ammoConsumptionPerShot > 0)
			{
				this.ammoWidget.SetActive(true);
				float magazineSize = item.weaponController.GetCurrentProperties().magazineSize;
				float loadedAmmo = (item.weaponController.ammo == null) ? 0f : ((float)item.weaponController.ammo.GetAmount());
				// Loaded ammo is clamped to 0..magazineSize, and a missing ammo item counts as 0.
				loadedAmmo = Mathf.Clamp(loadedAmmo, 0f, magazineSize);
				int spareAmmo = item.weaponController.CountAllCompatibleAmmo(unit.inventory);
				// The green bar shows what remains after the next shot and the yellow bar shows
				// the total loaded. For example, a magazine of 30 with 15 loaded and a consumption
				// of 3 gives green 0.4 and yellow 0.5.
				this.ammoBarGreen.fillAmount = loadedAmmo / magazineSize - currentMode.GetAmmoConsuption() / magazineSize;
				this.ammoBarYellow.fillAmount = loadedAmmo / magazineSize;
				this.ammoCountText.text = loadedAmmo.ToString();
				this.invAmmoCountText.text = spareAmmo.ToString();
				this.invAmmoCountText.color = ((spareAmmo <= 0) ? InGameHandSlot.brightRed : InGameHandSlot.regularGreen);
				this.invAmmoCountIcon.color = ((spareAmmo <= 0) ? InGameHandSlot.brightRed : InGameHandSlot.regularGreen);
				this.ammoTypeText.text = ((item.weaponController.ammo == null) ? string.Empty : item.weaponController.ammo.itemData.GetAmmoTypeName());
				this.ammoTypeText.color = ((loadedAmmo <= 0f) ? InGameHandSlot.brightRed : InGameHandSlot.regularGreen);
				// The click-to-reload hint needs an empty magazine, spare ammo, this slot being
				// the active hand, and no reload in progress.
				this.clickToReloadOverlay.gameObject.SetActive(loadedAmmo == 0f && spareAmmo > 0 && this.unit != null && this.unit.activeHand == this.slot && !this.unit.IsActionActive(Action.Reload));
				this.noAmmoOverlay.gameObject.SetActive(loadedAmmo == 0f && spareAmmo == 0);
				// An empty magazine overrides the green bar to a full red bar.
				if (loadedAmmo == 0f)
				{
					this.ammoBarGreen.fillAmount = 1f;
					this.ammoBarGreen.color = InGameHandSlot.brightRed;
				}
				else
				{
					this.ammoBarGreen.color = InGameHandSlot.brightGreen;
				}
			}
			else
			{
				this.ammoWidget.SetActive(false);
				this.clickToReloadOverlay.gameObject.SetActive(false);
				this.noAmmoOverlay.gameObject.SetActive(false);
			}
			// The validation result chooses between the one-arm and two-arm broken overlays; any
			// other result hides both.
			WeaponUseValidation weaponUseValidation = item.weaponController.CanUnitUseWeapon(unit, unit.inventory);
			this.brokenArm1HOverlay.gameObject.SetActive(weaponUseValidation == WeaponUseValidation.CantUse_BrokenArm);
			this.brokenArm2HOverlay.gameObject.SetActive(weaponUseValidation == WeaponUseValidation.CantUse_BrokenBothArms);
		}
		else
		{
			this.fireModeLabel.text = null;
			this.itemImage.gameObject.SetActive(false);
			// While Special is the active hand, the push-kick branch above owns the cooldown fill,
			// so it is left alone and the inactive overlay stays hidden.
			if (this.unit == null || this.unit.activeHand != InventorySlot.Special)
			{
				this.cooldown_Overlay.fillAmount = 0f;
			}
			if (this.inactiveOverlay != null)
			{
				this.inactiveOverlay.gameObject.SetActive(this.unit == null || this.unit.activeHand != InventorySlot.Special);
			}
			this.ammoWidget.SetActive(false);
			this.clickToReloadOverlay.gameObject.SetActive(false);
			this.noAmmoOverlay.gameObject.SetActive(false);
			this.blindedIcon.gameObject.SetActive(false);
			this.lowSkillIcon.gameObject.SetActive(false);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// A drag starts only on the in-game screen, with the inventory window open, and with the
		// left button.
		if (GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame && GUIManager.GetInstance().gameGUI.inventoryWindow.gameObject.activeInHierarchy && eventData.button == PointerEventData.InputButton.Left)
		{
			GUIManager.GetInstance().currentScreen.StartDrag(this.itemImage.rectTransform, this.item, this.dragLocation, null);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		Debug.Log("OnDrag");
		GUIManager.GetInstance().currentScreen.UpdateDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		Debug.Log("OnEndDrag");
		// Releasing outside any GUI on the in-game screen drops the item on the floor.
		// Input.ResetInputAxes then clears input for the rest of the frame.
		if (GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.ingame && !GUIManager.GetInstance().IsMouseOverGUI())
		{
			GUIManager.GetInstance().currentScreen.HandleDrop(DragLocation.Floor, null);
			Input.ResetInputAxes();
		}
		// EndDrag runs after every drag, whether or not a drop was handled.
		GUIManager.GetInstance().currentScreen.EndDrag();
	}

	public void OnDrop(PointerEventData eventData)
	{
		GUIManager.GetInstance().currentScreen.HandleDrop(this.dragLocation, null);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.pressed_Overlay.gameObject.SetActive(true);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.pressed_Overlay.gameObject.SetActive(false);
		if (this.unit != null)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				// A left release on the inactive hand only switches hands. On the active hand it
				// requests a reload with 0 as the argument.
				if (this.unit.activeHand != this.slot)
				{
					this.unit.SwitchHands();
					return;
				}
				this.unit.ReloadWeapon(0);
				// If the magazine is already full and the mode uses ammo, a system event is sent
				// for the unit's view ID and weaponFullSound is played.
				if (this.item != null && this.item.weaponController.GetAmmoCount() == this.item.weaponController.GetCurrentProperties().magazineSize && this.item.weaponController.GetCurrentMode().ammoConsumptionPerShot > 0)
				{
					GameManager.GetInstance().ReceiveSystemEvent(this.unit.photonView.viewID, 57, string.Empty);
					GUIManager.GetInstance().PlayUISound(this.weaponFullSound, 1f);
					return;
				}
			}
			else if (eventData.button == PointerEventData.InputButton.Right)
			{
				// The slot enum is passed as an int index. A weapon with only one fire mode also
				// sends a system event.
				this.unit.SwitchFireMode((int)this.slot);
				if (this.item != null && this.item.itemData.weaponDefinition.fireModes.Count == 1)
				{
					GameManager.GetInstance().ReceiveSystemEvent(this.unit.photonView.viewID, 56, string.Empty);
				}
			}
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.pressed_Overlay.gameObject.SetActive(false);
	}

	public void ShowAmmoPicker(BaseEventData data = null)
	{
		// The picker opens only for the active hand; otherwise the event is handled as a pointer
		// release.
		if (this.unit.activeHand == this.slot)
		{
			this.ammoPicker.gameObject.SetActive(true);
			this.ammoPrefab.gameObject.SetActive(false);
			// Rebuilds activeAmmoList from ammoPrefab with all compatible ammo in the unit's
			// inventory. The lambda is true for ammo with the same asset ID as the loaded ammo,
			// and false when nothing is loaded.
			AbstractUIScreen.UpdateDynamicList<AmmoListElement, Item>(this.ammoPrefab, this.activeAmmoList, this.item.weaponController.GetAllCompatibleAmmo(this.unit.inventory), (Item ammo) => this.item.weaponController.ammo != null && ammo.itemData.assetID == this.item.weaponController.ammo.itemData.assetID);
			return;
		}
		this.OnPointerUp((PointerEventData)data);
	}

	public void ToggleAmmoPicker(BaseEventData data)
	{
		if (this.unit.activeHand == this.slot)
		{
			if (this.IsAmmoPickerOpen())
			{
				this.CloseAmmoPicker();
				return;
			}
			this.ShowAmmoPicker(data);
			return;
		}
		else
		{
			this.OnPointerUp((PointerEventData)data);
		}
	}

	public bool IsAmmoPickerOpen()
	{
		return this.ammoPicker.gameObject.activeInHierarchy;
	}

	public void CloseAmmoPicker()
	{
		this.ammoPicker.gameObject.SetActive(false);
	}

	public void AmmoPickerClick(Item newAmmo)
	{
		// The clicked entry is resolved to an inventory item with the same asset ID. If none is
		// found, the reload request uses 0.
		newAmmo = this.unit.inventory.FindItemByAssetID(newAmmo.itemData.assetID);
		this.unit.ReloadWeapon((newAmmo == null) ? 0 : newAmmo.photonView.viewID);
		this.CloseAmmoPicker();
	}

	public void WeaponDropped()
	{
		// Keeps the overlay visible for 3 seconds of scaled time, counted down in Update.
		this.weaponDroppedCounter = 3f;
		this.weaponDroppedOverlay.SetActive(true);
	}

	/// <summary>
	/// Compared against unit.activeHand to tell whether this is the active hand, and cast to int
	/// for SwitchFireMode.
	/// </summary>
	public InventorySlot slot;

	public DragLocation dragLocation;

	internal Item item;

	internal UnitController unit;

	public RawImage itemImage;

	public Text fireModeLabel;

	public GameObject ammoWidget;

	public Image ammoBarGreen;

	public Image ammoBarYellow;

	public Text ammoCountText;

	public Text invAmmoCountText;

	public Image invAmmoCountIcon;

	public Text ammoTypeText;

	public Button ammoPickerButton;

	public Image inactiveOverlay;

	public Image pressed_Overlay;

	public Image cooldown_Overlay;

	public Image pushKick_Overlay;

	public Image reloadOverlay;

	public Text reloadText;

	public Image brokenArm1HOverlay;

	public Image brokenArm2HOverlay;

	public Image clickToReloadOverlay;

	public Image noAmmoOverlay;

	public Image blindedIcon;

	public Image lowSkillIcon;

	public GameObject weaponDroppedOverlay;

	/// <summary>
	/// Seconds left before Update hides weaponDroppedOverlay.
	/// </summary>
	internal float weaponDroppedCounter;

	/// <summary>
	/// Reload pulse position, kept within 0..1.
	/// </summary>
	private float pulsingCounter;

	public static Color brightRed = Utilities.HexToColor("d80606");

	public static Color regularGreen = Utilities.HexToColor("a1b58a");

	public static Color brightGreen = Utilities.HexToColor("d1ff9b");

	private Color reloadFlashColor = Utilities.HexToColor("ffdd80");

	private Color reloadTextColor = Utilities.HexToColor("ffdd80");

	/// <summary>
	/// Either +1 or -1, flipped each time pulsingCounter leaves 0..1.
	/// </summary>
	private float pulseDirection = 1f;

	private float pulseSpeed = 2f;

	public RectTransform ammoPicker;

	public AmmoListElement ammoPrefab;

	/// <summary>
	/// Reused by UpdateDynamicList across openings of the picker.
	/// </summary>
	private List<AmmoListElement> activeAmmoList = new List<AmmoListElement>();

	public AudioClip weaponFullSound;
}
