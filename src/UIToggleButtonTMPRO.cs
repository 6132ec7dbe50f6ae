/*
 * Skins a toggle's Image and TMP text, where the normal, hovered and pressed looks each come in an
 * on form and an off form chosen by isOn. isOn changes only through SetOnState or the Inspector.
 * Pointer events change only the hover and press state, and every change is drawn by UpdateUI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIToggleButtonTMPRO : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {

	public Image targetImage;
	public Sprite offImage;
	public Sprite onImage;
	public Sprite hoveredImage;
	public Sprite pressedImage;

	public TMP_Text targetText;
	public Material offMaterial;
	public Material onMaterial;
	public Material hoveredOnMaterial;
	public Material hoveredOffMaterial;
	public Material pressedOnMaterial;
	public Material pressedOffMaterial;

	public Color offColor;
	public Color onColor;
	public Color hoveredOnColor;
	public Color hoveredOffColor;
	public Color pressedOnColor;
	public Color pressedOffColor;

	public bool isOn;

	bool hovered;
	bool pressed;

	void Start(){
		UpdateUI();
	}

	public void SetOnState(bool isOn){
		this.isOn = isOn;
		UpdateUI();
	}

	public void UpdateUI(){
		if (targetImage != null){
			// The pressed and hovered sprites ignore isOn. The on/off sprite is used only when
			// both are set; otherwise the sprite stays unchanged.
			if (pressed && pressedImage != null){
				targetImage.sprite = pressedImage;
			} else if (hovered && hoveredImage != null){
				targetImage.sprite = hoveredImage;
			} else if (onImage != null && offImage != null){
				targetImage.sprite = isOn? onImage : offImage;
			}
		}
		if (targetText != null){
			// Each material state needs both its on and its off member; if either is missing, the
			// next lower state is used.
			if (pressed && pressedOnMaterial != null && pressedOffMaterial != null){
				targetText.fontMaterial = isOn ? pressedOnMaterial : pressedOffMaterial;
			} else if (hovered && hoveredOnMaterial != null && hoveredOffMaterial != null){
				targetText.fontMaterial = isOn ? hoveredOnMaterial : hoveredOffMaterial;
			} else if (onMaterial != null && offMaterial != null){
				targetText.fontMaterial = isOn ? onMaterial : offMaterial;
			}
			//after button click setting pressed == flase
			if (pressed){
				// Colours always apply, chosen first by state and then by isOn.
				targetText.color = isOn ?  pressedOnColor : pressedOffColor;
			} else if (hovered){
				targetText.color = isOn ?  hoveredOnColor : hoveredOffColor;
			} else {
				targetText.color = isOn ? onColor : offColor;
			}
		}
	}


	/// <summary>
	/// A click clears pressed but leaves isOn unchanged; callers flip it with SetOnState.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData){
		pressed = false;
		UpdateUI();


	}

	public void OnPointerEnter(PointerEventData eventData){
		hovered = true;
		UpdateUI();
	}

	public void OnPointerExit(PointerEventData eventData){
		hovered = false;
		UpdateUI();
	}

	public void OnPointerDown(PointerEventData eventData){
		pressed = true;
		UpdateUI();
	}
}
