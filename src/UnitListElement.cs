/*
 * A row in a unit list. UpdateUI stores the unit and shows its name, health fraction and colour, a
 * darkener when the unit is not selected, and driver or gunner badges for its vehicle seat. A
 * click either has the first selected unit use the pending item or skill on this unit, or selects
 * it; a double click also moves the camera to it. Drops go to the current screen, and hovering
 * highlights the unit. FlashUnitButton starts an overlay blink that Update runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class UnitListElement : MonoBehaviour, IDynamicListElement<UnitController>, IPointerClickHandler, IDropHandler, IPointerEnterHandler, IPointerExitHandler  {
	internal UnitController unit;

	public Text nameLabel;
	public Image healthBar;
	public Image selectionDarkener;
	public Image driverLabel;
	public Image gunnerLabel;
	public Image flashOverlay;
	public Color damageOverlayColor = new Color(0.88f, 0f, 0f, 0.2f);
	public Color sightOverlayColor = new Color(1, 1, 1, 0.2f);
	public static Color brightGreen = Utilities.HexToColor("d1ff9b");
	public static Color brightRed = Utilities.HexToColor("d80606");
	public static Color selectionYellow = Utilities.HexToColor("ffdd80");


	/// <summary>
	/// Counts the overlay toggles still to run; 4 gives on, off, on, off in 0.5-second steps of
	/// unscaled time.
	/// </summary>
	internal int blinkCount;
	internal bool blinkFlag;

	private void Update(){
		if (blinkCount > 0){
			if (Utilities.EveryUnscaledXSeconds("FLBlink", 0.5f)){
				blinkFlag = !blinkFlag;
				blinkCount--;
			}
			flashOverlay.gameObject.SetActive(blinkFlag);
		} else {
			flashOverlay.gameObject.SetActive(false);
		}
	}

	public void UpdateUI(UnitController unit, bool selected){
		this.unit = unit;
		nameLabel.text = unit.GetDisplayName();
		healthBar.fillAmount = unit.GetCurrentHP()/unit.GetMaxHP();
		healthBar.color = GetHPColor(unit.GetCurrentHP(), unit.GetMaxHP());
		selectionDarkener.gameObject.SetActive(!selected);
		// Badges read the type of the seat at currentSeat in the vehicle's data and stay hidden
		// outside vehicles.
		driverLabel.gameObject.SetActive(unit.currentVehicle != null && unit.currentVehicle.vehicleData.seats[unit.currentSeat].type == SeatType.Driver);
		gunnerLabel.gameObject.SetActive(unit.currentVehicle != null && unit.currentVehicle.vehicleData.seats[unit.currentSeat].type == SeatType.Gunner);
	}

	 /// <summary>
	 /// Above 0.6 is green, above 0.3 yellow, anything else red. HP is clamped first, so 45 of 100
	 /// is yellow and 130 of 100 counts as 1.0.
	 /// </summary>
	 private Color GetHPColor(float currentHP, float maxhp){
		 float hpPercentage = Mathf.Clamp(currentHP, 0, maxhp)/maxhp;
		 if (hpPercentage > 0.6f){   //very green
			 return brightGreen;
		 } else if (hpPercentage > 0.3f){  //yellow
			 return selectionYellow;
		 } else {  //very red
			 return brightRed;
		 }
	 }

	public void OnPointerClick (PointerEventData eventData){
		// Use mode acts only on living targets; otherwise the click falls through to selection.
		if (GUIManager.GetInstance().GetInputHandler().IsInUseMode() && unit.IsAlive()){//if inuse mode and unit not dead
			//do tell server you want this unit to use item/skill on this unit
			UnitController controller = ((GUIManager.GetInstance().GetInputHandler().GetSelectedUnits().Count) == 0) ? null : GUIManager.GetInstance().GetInputHandler().GetSelectedUnits()[0];
			if (controller == null){
				return;
			}
			// Consumables go through UseInventoryItem and anything else through UseSkill, which
			// gets 0 as the item id when no item is used. Use mode ends either way.
			if (GUIManager.GetInstance().GetInputHandler().GetUsedItem() != null && GUIManager.GetInstance().GetInputHandler().GetUsedItem().itemData.itemType == ItemType.Consumable){
				controller.UseInventoryItem((GUIManager.GetInstance().GetInputHandler().GetUsedItem() == null ? 0 : GUIManager.GetInstance().GetInputHandler().GetUsedItem().photonView.viewID), unit.photonView.viewID, Vector3.zero);
				GUIManager.GetInstance().GetInputHandler().StopUseMode();
			} else {
				controller.UseSkill((int)GUIManager.GetInstance().GetInputHandler().GetUsedSkill(), (GUIManager.GetInstance().GetInputHandler().GetUsedItem() == null ? 0 : GUIManager.GetInstance().GetInputHandler().GetUsedItem().photonView.viewID), unit.photonView.viewID, Vector3.zero);
				GUIManager.GetInstance().GetInputHandler().StopUseMode();
			}
		} else {
			//select the unit
			if(unit.IsAlive()){
				GUIManager.GetInstance().GetInputHandler().SelectUnit(unit);
			}
			if(eventData.clickCount == 2){
				IsoCameraMovement.GetInstance().SetPosition(unit.transform.position, false, 0.5f);
			}
			GUIManager.GetInstance().GetInputHandler().StopBuildMode();
		}
	}
	public void OnDrop(PointerEventData eventData){
		GUIManager.GetInstance().currentScreen.HandleDrop(DragLocation.InGameUnitListButton, unit);
	}
	public void OnPointerEnter(PointerEventData eventData){
		GUIManager.GetInstance().gameGUI.HighlighUnit(unit);
	}
	public void OnPointerExit(PointerEventData eventData){
		GUIManager.GetInstance().gameGUI.RemoveHighlight(unit);
	}

	public void FlashUnitButton(bool damage){
		blinkCount = 4;

		if (damage){
			flashOverlay.color = damageOverlayColor;
		} else {
			flashOverlay.color = sightOverlayColor;
		}
	}
}
