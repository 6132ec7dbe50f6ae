/*
 * Skins a button's Image and TMP text from pressed, hovered and normal sets, recomputed in
 * UpdateUI on Start and on every pointer event. Pressed outranks hovered, and hovered outranks
 * normal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIButtonTMPRO : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {

	public Image targetImage;
	public Sprite hoveredImage;
	public Sprite normalImage;
	public Sprite pressedImage;

	public TMP_Text targetText;
	public Material normalMaterial;
	public Material hoveredMaterial;
	public Material pressedMaterial;

	public Color normalColor;
	public Color hoveredColor;
	public Color pressedColor;

	/// <summary>
	/// Image tints default to white, so sprites show untinted until these are set.
	/// </summary>
	public Color normalImageColor = Color.white;
	public Color hoveredImageColor = Color.white;
	public Color pressedImageColor = Color.white;

	bool hovered;
	bool pressed;

	void Start(){
		UpdateUI();
	}

	public void UpdateUI(){
		if (targetImage != null){
			// A missing sprite or material falls back to the next lower state. If the normal one
			// is also missing, the current asset stays.
			if (pressed && pressedImage != null){
				targetImage.sprite = pressedImage;
			} else if (hovered && hoveredImage != null){
				targetImage.sprite = hoveredImage;
			} else if (normalImage != null){
				targetImage.sprite = normalImage;
			}

			if (pressed){
				targetImage.color = pressedImageColor;
			} else if (hovered){
				targetImage.color = hoveredImageColor;
			} else {
				targetImage.color = normalImageColor;
			}
		}
		// Text colour always applies and follows the same precedence as the image tint.
		if (targetText != null){
			if (pressed && pressedMaterial != null){
				targetText.fontMaterial = pressedMaterial;
			} else if (hovered && hoveredMaterial != null){
				targetText.fontMaterial = hoveredMaterial;
			} else if (normalMaterial != null){
				targetText.fontMaterial = normalMaterial;
			}
			//after button click setting pressed == flase
			if (pressed){
				targetText.color = pressedColor;
			} else if (hovered){
				targetText.color = hoveredColor;
			} else {
				targetText.color = normalColor;
			}
		}
	}


	/// <summary>
	/// This is the only place pressed is cleared; the visuals return to hovered or normal.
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
