/*
 * Drives one stat row made of a localized label, the formatted value and plus buttons cloned from
 * an inactive prefab. While source is set, Update keeps the button count equal to the race's
 * plusPoints for this stat. It redraws text and colours when the value changes or updateUI is
 * raised, and tints each button every frame. Hovering a plus button previews the stat gain and
 * reports the cost difference through tempChangeCallback; clicking commits that button's index
 * through statSetterCallback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[System.Serializable]
public class StatWidget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler {
	public StatID statID;
	public bool interactible;
	private string cachedSelectionID;

	internal CharacterData source;

	public Image icon;
	public Text label;
	public Text value;

	public OnStatChangeEvent statSetterCallback;
	public OnTempChangeEvent tempChangeCallback;

	public Color normalTextColor;
	public Color hoveredTextColor;
	public Color selectedTextColor;

	 public static Color brightBlue = Utilities.HexToColor("a0ffec");
	 public static Color brightRed = Utilities.HexToColor("d80606");
	 public static Color darkGreen = Utilities.HexToColor("555950");

	 /// <summary>
	 /// Starts true, so the first Update with a source draws the row even if the stat equals the
	 /// initial lastValue of zero.
	 /// </summary>
	 internal bool updateUI = true;

	 private float lastValue;

	 private bool labelHovered;
	 private bool plusHovered;
	 private bool makeTextYellow;
	 private int hoveredPlusIndex;
	 private float hoveredStatValueDelta;

	 public GameObject plusButtonPrefab;
	 private List<GameObject> activePlusButtons = new List<GameObject>();

	 private void Start(){
		 label.text = Texts.GetText("UI.CharacterEditor.Stat." + statID + ".displayname");

		 plusButtonPrefab.gameObject.SetActive(false);
		 // The hidden prefab sits at sibling index 0 and clones follow it, so a button's plus
		 // index is read as its sibling index minus one.
		 plusButtonPrefab.transform.SetAsFirstSibling();

		 cachedSelectionID = "UI.CharacterEditor.Stat." + statID;
	 }

	private void UpdatePlusButtons(){

		// Runs every frame: clones the prefab or destroys clones from the front of the list until
		// the count equals plusPoints.
		int desiredCount = AssetDB.GetInstance().balanceData.GetRaceData(source.race).statBounds.GetStatBounds(statID).plusPoints;
		while (activePlusButtons.Count < desiredCount){
			GameObject newButton = Object.Instantiate(plusButtonPrefab, plusButtonPrefab.transform.parent, true);
			activePlusButtons.Add(newButton);
			newButton.SetActive(true);
		}

		while(activePlusButtons.Count > desiredCount){
			GameObject toDestroy = activePlusButtons[0];
			activePlusButtons.RemoveAt(0);
			GameObject.Destroy(toDestroy.gameObject);
		}
	}


	 public void Update(){
		if (source != null){

			UpdatePlusButtons();


			float valueCheck = source.GetCurrentProperties().GetStatValue(statID);

			// Text and colours are redrawn only on a value change or a requested refresh, while
			// the plus button tint loop below runs every frame.
			if (lastValue != valueCheck || updateUI){

				lastValue = valueCheck;
				updateUI = false;

				//text updates
				value.text = (source.GetCurrentProperties().GetStatValue(statID) + (plusHovered?hoveredStatValueDelta:0f)).ToString(Stats.GetFormatPattern(statID));

				 //color updates
				float vs_base    = source.GetBaseProperties().GetStatValue(statID);
				float vs_current = source.GetCurrentProperties().GetStatValue(statID);

				var labelColor = GetLabelColor();

				var propertyColor = GetCharPropertyColor(vs_base, vs_current);


				icon.color = labelColor;
				label.color = labelColor;
				value.color = propertyColor;
			}


			//update plus button toggles
			for (int i = 0; i < activePlusButtons.Count; i++){


				// A button lights when spent points reach its plus index, so 2 spent lights
				// indices 0 to 2. While previewing, indices up to the hovered one use
				// selectedTextColor and the rest darkGreen.
				Color c = darkGreen;
				if ((int) source.spentStatPoints.GetStatValue(statID) >= activePlusButtons[i].transform.GetSiblingIndex() - 1){
					c = hoveredTextColor;
				}
				if (plusHovered){
					c = hoveredPlusIndex >= activePlusButtons[i].transform.GetSiblingIndex() - 1?selectedTextColor:darkGreen;
				}


				activePlusButtons[i].GetComponentInChildren<Image>().color = c;
			}
		}
	 }

	public void StatPlusButtonCursorEnter(RectTransform statButton){
		// Hovering the button equal to the current spent count starts no preview.
		if (interactible && source.spentStatPoints.GetStatValue (statID) != (statButton.GetSiblingIndex() - 1)){
			plusHovered = true;
			updateUI = true;

			makeTextYellow = true;
			hoveredPlusIndex = statButton.GetSiblingIndex() - 1;


			//makes value text change
			int current = (int)source.spentStatPoints.GetStatValue(statID);


			// Example: with 1 point spent, hovering index 3 gives deltaPlus 2, so the preview adds
			// twice bonusValuePerPlus.
			int deltaPlus = hoveredPlusIndex - current;
			hoveredStatValueDelta = deltaPlus * AssetDB.GetInstance().balanceData.GetRaceData(source.race).statBounds.GetStatBounds(statID).bonusValuePerPlus;


			int statPointCost = AssetDB.GetInstance().balanceData.statPointCost;
			int statPointCostClimb = AssetDB.GetInstance().balanceData.statPointCostClimb;



			// Holding n points costs n times statPointCost plus Triangular(n - 1) times
			// statPointCostClimb; the callback receives the hovered cost minus the current cost.
			int currentCost = (current) * statPointCost + Utilities.Triangular(current-1)*statPointCostClimb;
			int deltaCost = (hoveredPlusIndex) * statPointCost + Utilities.Triangular(hoveredPlusIndex-1)*statPointCostClimb;

			int delta = deltaCost - currentCost;


			tempChangeCallback.Invoke(delta);
		}
	}

	public void StatPlusButtonCursorExit(RectTransform statButton){
		plusHovered = false;
		updateUI = true;

		makeTextYellow = false;


		hoveredStatValueDelta = 0f;

		tempChangeCallback.Invoke(0);
	}

	public void StatPlusButtonClick(RectTransform statButton){
		if (interactible){
			plusHovered = false;
			updateUI = true;

			// The cost preview is cleared before the chosen plus index goes to statSetterCallback.
			tempChangeCallback.Invoke(0);

			statSetterCallback.Invoke(statID, statButton.GetSiblingIndex() - 1);
			hoveredStatValueDelta = 0f;



			CharacterEditorUI.currentSelectedDecriptionID = cachedSelectionID;
			GameUI.currentSelectedDecriptionID = cachedSelectionID;
		}
	}

	public void OnPointerEnter (PointerEventData eventData){
		labelHovered = true;
		updateUI = true;
	}

	public void OnPointerExit (PointerEventData eventData){
		labelHovered = false;
		makeTextYellow = false;
		updateUI = true;
	}


	/// <summary>
	/// Precedence: a press or preview comes first, then any hover, then the normal colour.
	/// </summary>
	private Color GetLabelColor(){
		if (makeTextYellow){
			return selectedTextColor;
		}
		if (labelHovered || plusHovered){
			return hoveredTextColor;
		} else {
			return normalTextColor;
		}
	}

	/// <summary>
	/// A plus preview wins. Otherwise a value within Mathf.Approximately of base uses the hover or
	/// normal colour, a value above base gets brightBlue and one below gets brightRed.
	/// </summary>
	public Color GetCharPropertyColor(float baseValue, float currentValue){
		if (plusHovered){
			return selectedTextColor;
		}
		if (Mathf.Approximately (baseValue, currentValue)){
			return labelHovered? hoveredTextColor : normalTextColor;
		} else if (baseValue < currentValue) {
			return brightBlue;
		} else {
			return brightRed;
		}
	}


	public void OnPointerClick (PointerEventData eventData){
		CharacterEditorUI.currentSelectedDecriptionID = cachedSelectionID;
		CharacterEditorUI.currentSelectedDecriptionStatID = statID;

		GameUI.currentSelectedDecriptionID = cachedSelectionID;
		GameUI.currentSelectedDecriptionStatID = statID;

		makeTextYellow = false;
		updateUI = true;
	}

	/// <summary>
	/// makeTextYellow stays raised until a click or pointer exit clears it.
	/// </summary>
	public void OnPointerDown (PointerEventData eventData){
		makeTextYellow = true;
		updateUI = true;
	}
}

/// <summary>
/// Serializable so it can be wired in the Inspector; it carries the stat and the chosen plus index.
/// </summary>
[System.Serializable]
public class OnStatChangeEvent : UnityEvent<StatID, int> {
}
