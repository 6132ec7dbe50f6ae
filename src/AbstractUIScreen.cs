/*
 * Base class for UI screens. Subclasses provide Open, Close and getScreenEnum, keyed by
 * GUIManager.GUIScreen, and share a drag-and-drop flow plus list and scroll helpers. StartDrag
 * records the dragged object, its source and extra info in fields and puts a copy of the dragged
 * visual on dragImageLayer. UpdateDrag moves that copy by each pointer delta. HandleDrop packs the
 * stored state and the receiver into a DropEvent for the overridable ProcessDrop, then EndDrag
 * clears everything. The static UpdateDynamicList overloads grow or shrink a list of prefab copies
 * to match a data list and refresh each one.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class AbstractUIScreen : MonoBehaviour
{
	/// <summary>
	/// Parent of the drag copies; EndDrag destroys every child of it.
	/// </summary>
	public RectTransform dragImageLayer;
	/// <summary>
	/// Set true by StartDrag and false by EndDrag.
	/// </summary>
	internal bool dragging;
	/// <summary>
	/// The copy made by StartDrag; UpdateDrag moves it and EndDrag destroys it.
	/// </summary>
	internal RectTransform draggedImageRect;
	/// <summary>
	/// Non-null while a drag is in progress. HandleDrop does nothing while it is null, and
	/// UpdateDrag calls EndDrag when it finds it null.
	/// </summary>
	internal object draggedObject;
	internal DragLocation dragSource;
	/// <summary>
	/// Passed on unchanged as DropEvent.dragExtraInfo.
	/// </summary>
	internal object extraDragInfo;

	public abstract void Open(GUIManager.GUIScreen lastScreen);
	public abstract bool Close(GUIManager.GUIScreen nextScreen, bool forceClose);
	public abstract GUIManager.GUIScreen getScreenEnum();

	/// <summary>
	/// A source of DragLocation.None starts no drag and leaves any earlier drag state as it was.
	/// </summary>
	public void StartDrag(RectTransform rect, object draggedObject, DragLocation dragSource, object extraDragInfo = null)
	{
		if(dragSource == DragLocation.None)
			return;
		this.draggedObject = draggedObject;
		this.dragSource = dragSource;
		this.extraDragInfo = extraDragInfo;
		dragging = true;

		// With worldPositionStays true the copy keeps the original's on-screen position while it
		// is reparented under dragImageLayer.
		GameObject start = Instantiate(rect, dragImageLayer, true).gameObject;
		// Raycast targets are switched off on every Image and RawImage in the copy, so the copy
		// under the pointer does not catch pointer events meant for drop targets beneath it.
		var images = start.GetComponentsInChildren<Image>();
		foreach(var image in images)
		{
			image.raycastTarget = false;
		}
		var rawImages = start.GetComponentsInChildren<RawImage>();
		foreach(var image in rawImages)
		{
			image.raycastTarget = false;
		}
		draggedImageRect = start.transform as RectTransform;
	}

	/// <summary>
	/// Builds a DropEvent only while a drag is active, from the stored drag state plus the receiver
	/// and this call's extraInfo. Exceptions from ProcessDrop are logged and swallowed, so EndDrag
	/// still runs and the copy is removed.
	/// </summary>
	public virtual void HandleDrop(DragLocation receiver, object extraInfo = null)
	{
		Debug.Log("Dropping " + draggedObject + " to " + receiver);
		if(draggedObject != null)
		{
			DropEvent dropEvent = new DropEvent();
			dropEvent.droppedItem = draggedObject;
			dropEvent.dragSource = dragSource;
			dropEvent.dragReceiver = receiver;
			dropEvent.dragExtraInfo = extraDragInfo;
			dropEvent.dropExtraInfo = extraInfo;
			try
			{
				ProcessDrop(dropEvent);
			}
			catch(System.Exception e)
			{
				Debug.LogException(e);
			}
			EndDrag();
		}
	}

	/// <summary>
	/// Does nothing by default; subclasses override it to act on a drop. It is called only from
	/// HandleDrop, inside a try block.
	/// </summary>
	public virtual void ProcessDrop(DropEvent dropEvent)
	{

	}

	/// <summary>
	/// Clears the dragged object and the flag. dragSource and extraDragInfo keep their values until
	/// the next StartDrag overwrites them.
	/// </summary>
	public void EndDrag()
	{
		draggedObject = null;
		dragging = false;
		if(draggedImageRect != null)
		{
			Destroy(draggedImageRect.gameObject);
		}
		// make sure no ghost image sticks around if we missed releasing a drag at some point
		foreach(Transform t in dragImageLayer)
		{
			Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// Adds the pointer's per-event delta to the copy's position, so the copy moves with the
	/// pointer from where it started rather than jumping to it.
	/// </summary>
	public void UpdateDrag(PointerEventData eventData)
	{
		if(draggedObject == null)
		{
			EndDrag();
		}
		if(draggedImageRect != null)
		{
			draggedImageRect.position += new Vector3(eventData.delta.x, eventData.delta.y);
		}
	}

	/// <summary>
	/// Keeps activeUIElements in step with dataList. Copies of prefab are added under the prefab's
	/// parent until the counts match, and extra elements are removed from the front. Then element i
	/// is refreshed with dataList[i] and marked selected when it Equals currentSelection. Example:
	/// 3 elements and 5 items adds 2 copies; 5 elements and 3 items destroys the first 2. Each item
	/// must be non-null, because Equals is called on it.
	/// </summary>
	public static void UpdateDynamicList<T, V>(T prefab, System.Collections.Generic.List<T> activeUIElements, System.Collections.Generic.List<V> dataList, V currentSelection = default(V) ) where T : Component, IDynamicListElement<V>
	{
		while(activeUIElements.Count < dataList.Count)
		{
			// Copies are activated after creation, so the prefab can stay inactive as a template.
			// Scale is reset to one after reparenting.
			GameObject halvjaLadd = Instantiate<GameObject>(prefab.gameObject, prefab.transform.parent, true);
			T added = halvjaLadd.GetComponent<T>();
			activeUIElements.Add(added);
			halvjaLadd.SetActive(true);
            halvjaLadd.transform.localScale = Vector3.one;
		}
		while(activeUIElements.Count > dataList.Count)
		{
			// Elements are removed from the front. Every remaining element is then refreshed by
			// index, so it does not matter which copy goes. Destroy is deferred to the end of the
			// frame.
			T removed = activeUIElements[0];
			activeUIElements.RemoveAt(0);
			Destroy(removed.gameObject);
		}
		for(int i = 0, c = activeUIElements.Count; i < c; i++)
		{
			// A destroyed element compares equal to null in Unity. When one is found it is removed
			// from the list and the loop ends there.
			if(activeUIElements[i] == null)
			{
				activeUIElements.RemoveAt(i);
				i--;
				break;
			}
			T element = activeUIElements[i];
			element.UpdateUI(dataList[i], dataList[i].Equals(currentSelection));
		}   
	}

	/// <summary>
	/// Same as the other overload, with three differences: selection comes from the isSelected
	/// predicate, copies keep the scale they get from instantiation, and extra elements are
	/// destroyed immediately.
	/// </summary>
	public static void UpdateDynamicList<T, V>(T prefab, System.Collections.Generic.List<T> activeUIElements, System.Collections.Generic.List<V> dataList, System.Func<V, bool> isSelected ) where T : Component, IDynamicListElement<V>
	{
		while(activeUIElements.Count < dataList.Count)
		{
			GameObject halvjaLadd = Instantiate(prefab.gameObject, prefab.transform.parent, true);
			T added = halvjaLadd.GetComponent<T>();
			activeUIElements.Add(added);
			halvjaLadd.SetActive(true);
		}
		while(activeUIElements.Count > dataList.Count)
		{
			T removed = activeUIElements[0];
			activeUIElements.RemoveAt(0);
			DestroyImmediate(removed.gameObject);
		}
		for(int i = 0, c = activeUIElements.Count; i < c; i++)
		{
			if(activeUIElements[i] == null)
			{
				activeUIElements.RemoveAt(i);
				i--;
				break;
			}
			activeUIElements[i].UpdateUI(dataList[i], isSelected(dataList[i]));
		}
	}

	/// <summary>
	/// Removes elements from the front and destroys each one immediately until the list is empty.
	/// </summary>
	public static void ClearDynamicList<T>(System.Collections.Generic.List<T> activeUIElements) where T : UnityEngine.Component
	{
		while(activeUIElements.Count > 0)
		{
			T removed = activeUIElements[0];
			activeUIElements.RemoveAt(0);
			DestroyImmediate(removed.gameObject);
		}
	}

	/// <summary>
	/// Maps the element's sibling index to a normalized scroll value, where 1 is the top. Example:
	/// index 5 of 20 children gives 0.25, so the position becomes 0.75. This treats all children as
	/// the same height.
	/// </summary>
	public void ScrollViewPortToElement(ScrollRect scroll, Transform element)
	{
		float difference = (float)element.GetSiblingIndex() / (float)scroll.content.transform.childCount;
		scroll.verticalNormalizedPosition = 1 - difference;
	}

	/// <summary>
	/// Scrolls only as far as needed to bring the selected rect into view. It first resets the
	/// scroll to the bottom, then measures in pixels up from the content's bottom and shifts by
	/// however far the element lies outside the viewport. Content no taller than the viewport
	/// leaves the scroll at 0.
	/// </summary>
	public void UpdateScrollToSelectedY(ScrollRect m_ScrollRect, RectTransform m_SelectedRectTransform)
	{
		m_ScrollRect.verticalNormalizedPosition = 0f;
		Vector3 offsetPos = m_ScrollRect.viewport.localPosition - m_SelectedRectTransform.localPosition;

		//We do all the calculations based on the bottom of the component
		float maximumScrollablePixels = m_ScrollRect.content.rect.height - m_ScrollRect.viewport.rect.height;
		if(maximumScrollablePixels <= 0f)
			return;
		// The element's height above the bottom of the content.
		float currentHeightPosition = m_ScrollRect.content.rect.height - offsetPos.y;

		// Scroll offset in pixels from the bottom; normally 0 right after the reset above.
		float currentPositionSnapped = m_ScrollRect.normalizedPosition.y * maximumScrollablePixels;
		// Bounds for the element's centre. Example: with scroll 0, viewport 400 and element height
		// 50, the top bound is 375 and the bottom bound is 25.
		float topOfElementScrollPosition = currentPositionSnapped - m_SelectedRectTransform.rect.height / 2 + m_ScrollRect.viewport.rect.height;
		float bottomOfElementScrollPosition = currentPositionSnapped + m_SelectedRectTransform.rect.height / 2;

		//Now it calculates where the position of the element would be if it was vertically centered
		if(currentHeightPosition > topOfElementScrollPosition)
		{
			// Example: content 1000 and viewport 400 give 600 scrollable pixels. An element
			// centred at 500 exceeds the top bound of 375 by 125, so the new position is 125/600,
			// about 0.21.
			float heightDiff = (currentHeightPosition - topOfElementScrollPosition);
			float newHeightPosition = currentPositionSnapped + heightDiff;
			// Divides by the scrollable height, which the check above keeps positive.
			float newVerticalPosition = newHeightPosition / maximumScrollablePixels;

			m_ScrollRect.verticalNormalizedPosition = newVerticalPosition;
		}
		else if(currentHeightPosition < bottomOfElementScrollPosition)
		{
			// The difference is negative here, which scrolls the view down.
			float heightDiff = (currentHeightPosition - bottomOfElementScrollPosition);
			float newHeightPosition = currentPositionSnapped + heightDiff;
			float newVerticalPosition = newHeightPosition / maximumScrollablePixels;

			m_ScrollRect.verticalNormalizedPosition = newVerticalPosition;
		}

	}
		
	/// <summary>
	/// Meant to run as a coroutine: it waits one frame, then jumps to the bottom (0).
	/// </summary>
	protected IEnumerator ScrollDownNextFrame(ScrollRect chatScroll)
	{
		yield return null;
		chatScroll.verticalNormalizedPosition = 0;
	}

	/// <summary>
	/// Meant to run as a coroutine: it waits one frame, then jumps to the top (1).
	/// </summary>
	protected IEnumerator ScrollUpNextFrame(ScrollRect chatScroll)
	{
		yield return null;
		chatScroll.verticalNormalizedPosition = 1;
	}
}
