/*
 * Shows a localized tooltip once the pointer has rested still over this element for triggerTime
 * seconds of unscaled time. The window is tooltipText's parent, and that window's parent bounds
 * its placement. ShowTooltip activates the window, registers this component on its TooltipWindow
 * and fills the text. It then places the window beside the element according to alignment and
 * clamps it inside the bounds. Leaving or disabling the element hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	 public Text tooltipText;
	 public RectTransform highlightRect;
	 public string tooltipID;
	 public TooltipAlignment alignment;

	 private bool cursorOverElement;

	 /// <summary>
	 /// Unscaled time keeps the delay running while Time.timeScale is zero.
	 /// </summary>
	 private float triggerTime = 0.5f;
	 private float timer;
	 private Vector3 lastMousePos;
	 private bool showingTooltip;




	 private void Update(){
		 if (cursorOverElement){

			if (Input.GetKey(KeyCode.Mouse0) || Input.GetKey(KeyCode.Mouse1)){
				timer = 0f;
			}

			 if (Input.mousePosition == lastMousePos){
				 timer += Time.unscaledDeltaTime;

				 if (timer >= triggerTime){
					// The tooltip is shown only while the window is inactive, so resting still
					// afterwards does not place it again.
					if (!tooltipText.transform.parent.gameObject.activeInHierarchy){
						ShowTooltip();
						ShowTooltip();
					}
				 }
			 } else {
				 timer = 0f;
			 }

			 lastMousePos = Input.mousePosition;
		 }
	 }

	public void OnPointerEnter (PointerEventData eventData){
		cursorOverElement = true;
	}

	public void OnPointerExit (PointerEventData eventData){
		cursorOverElement = false;
		timer = 0f;
		if (showingTooltip){




			HideTooltip();
		}
	}

	void OnDisable(){
		cursorOverElement = false;

		timer = 0f;




		if (showingTooltip){
			HideTooltip();
		}
	}

	public void ShowTooltip(){

		showingTooltip = true;

		var window = tooltipText.transform.parent.gameObject;
		var windowTransform = (RectTransform) tooltipText.transform.parent;
		var canvasRect = (RectTransform) windowTransform.parent;
		var canvasRect2 = canvasRect.rect;


		window.SetActive(true);
		window.GetComponent<TooltipWindow>().shownTooltip = this;


		tooltipText.text = GetTooltipText();

		float marginSize = 20f;



				// Rebuilding the layout now makes windowTransform.rect reflect the new text before
				// its size is used for placement.
				LayoutRebuilder.ForceRebuildLayoutImmediate(windowTransform);

				var offsetSize = ((RectTransform) transform).sizeDelta;
				var elementPos = switchToRectTransform((RectTransform) transform, windowTransform);


				// pos starts at the element's pivot in the window's anchored space and takes the
				// window's size.
				Rect pos = new Rect(elementPos.x, elementPos.y, windowTransform.rect.width, windowTransform.rect.height);



		// Example for Above_Rect: a window 200 wide over an element 60 tall at (500, 300) ends at
		// x 400 and y 300 + 30 + 20 = 350.
		if (alignment == TooltipAlignment.Above_Rect){
			pos.x -= (pos.width/2);
			pos.y += (offsetSize.y/2);

			pos.y += marginSize;
		}

		if (alignment == TooltipAlignment.Below_Rect){
			pos.x -= (pos.width/2);
			pos.y -= (pos.height + offsetSize.y);

			pos.y -= marginSize;
		}

		if (alignment == TooltipAlignment.Left_of_Rect){
			pos.x -= (pos.width + offsetSize.x/2);
			pos.x -= marginSize;
			pos.y -= (pos.height/2);
		}

		if (alignment == TooltipAlignment.Right_of_Rect){
			pos.x += (offsetSize.x/2);
			pos.x += marginSize;
			pos.y -= (pos.height/2);
		}



		// The clamps keep the window inside the bounding rect: a 300-wide window at x 1800 in a
		// 1920-wide rect moves to x 1620.
		if (pos.x < 0)
			pos.x = 0;

		if (pos.x + pos.width > canvasRect2.width)
			pos.x = canvasRect2.width - pos.width;

		if (pos.y < 0)
			pos.y = 0;

		if (pos.y + pos.height > canvasRect2.height)
			pos.y = canvasRect2.height - pos.height;



		windowTransform.anchoredPosition = new Vector3(pos.x, pos.y, 0f);





		if (highlightRect != null){
			highlightRect.gameObject.SetActive(true);

			highlightRect.sizeDelta = ((RectTransform) transform).sizeDelta;
			highlightRect.anchoredPosition = switchToRectTransform((RectTransform) transform, highlightRect);
		}
	}

	/// <summary>
	/// Maps from's pivot to a screen point with no camera, converts it into to's local space and
	/// returns it as an anchoredPosition for to.
	/// </summary>
	Vector2 switchToRectTransform(RectTransform from, RectTransform to){
		Vector2 localPoint;
		Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
		Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
		screenP += fromPivotDerivedOffset;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
		Vector2 pivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
		return to.anchoredPosition + localPoint - pivotDerivedOffset;
	}

	public void HideTooltip(){

		showingTooltip = false;

		tooltipText.transform.parent.gameObject.SetActive(false);

		if (highlightRect != null){
			highlightRect.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Virtual so subclasses can supply other text.
	/// </summary>
	public virtual string GetTooltipText(){

		return Texts.GetText(tooltipID);
	}
}
