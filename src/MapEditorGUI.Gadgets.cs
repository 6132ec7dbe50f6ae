/*
 * Drives the map editor's on-screen widgets and per-frame placement logic. It covers a numeric
 * setting row with arrows and a text field, a cascading popup menu, a help window, the
 * selection-box outline, the translate gadget, roof popping above the camera and interactive
 * placement of a held object. The methods share editor state kept elsewhere in the partial class,
 * such as the popup selection lists, keyboard focus, selected objects and placement flags.
 * HandleObjectPlacing reads the mouse, moves and rotates the held object, and then passes the
 * final position to one of three placement-mode handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using Vector3 = UnityEngine.Vector3;
using TMPro;

public partial class MapEditorGUI : AbstractGUIScreen
{
	#region Draw Brush

	/// <summary>
	/// Draws one row: a title button, a left arrow, an editable text field and a right arrow. It
	/// returns the value clamped to [minVal, maxVal], or wrapped when wrap is set, and sets
	/// dataChanged whenever an arrow or an edit changes it. The right arrow is handled after the
	/// text field, so it steps from the value that was just parsed.
	/// </summary>
	private float DrawBrushSettingEditor(float input, int decimals, ref bool dataChanged, string title, float minVal,
										 float maxVal, float stepSpeed, float step, float largeStep, bool zeroIsOFF = false, bool wrap = false)
	{
		float returnValue = input;
		bool focusTextField = false;

		// Dialog Title Button
		if (GUILayout.Button(title, GetScaledTextStyle("LabelDarkLeft", kMediumFont), GUILayout.Width(ScaledSize(300))))
		{
			// Clicking the title moves focus to this row's text field further down and selects all
			// of its text.
			focusTextField = true;
		}

		// Left Arrow
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowLeft"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
		{
			// A press whose event is already consumed steps at once. A held button steps only when
			// Utilities.EveryXSeconds, keyed by the row title, allows it, so stepSpeed sets the
			// repeat rate. Holding shift uses largeStep instead of step.
			if (Event.current.type == EventType.Used || Utilities.EveryXSeconds(title, stepSpeed))
			{
				float temp = Event.current.shift ? largeStep : step;
				Utilities.EveryXSeconds(title, stepSpeed, true);
				returnValue -= temp;
				if (returnValue < minVal)
				{
					if (wrap)
					{
						// Wrapping jumps to the opposite bound instead of doing modular
						// arithmetic. With min 0, max 360, step 15 and value 5, a left step gives
						// -10, which becomes 360; without wrap it becomes 0.
						returnValue = maxVal;
					}
					else
					{
						returnValue = minVal;
					}
				}
				dataChanged = true;
			}
		}

		// The field shows the value rounded to the given number of decimals. Because that text is
		// parsed back below, a value of 1.234 with 2 decimals becomes 1.23 and counts as a change.
		string textFieldValue = returnValue.ToString("F" + decimals, CultureInfo.InvariantCulture);
		if (zeroIsOFF &&  returnValue == 0)
		{
			textFieldValue = "OFF";
		}

		// Text Field
		if (focusTextField)
		{
			GUI.FocusControl("textfield_" + title);
		}

		// The field gets a name built from the title, so rows with the same title would share one
		// name.
		GUI.SetNextControlName("textfield_" + title);
		textFieldValue =  GUILayout.TextField(textFieldValue, GetScaledTextStyle("LabelDarkCenter", kMediumFont), GUILayout.Width(ScaledSize(150)), GUILayout.Height(ScaledSize(35)));
		int controlID = GUIUtility.keyboardControl;
		// lastKeyboardControl is shared by every row. When keyboard focus has just landed on this
		// field, the whole text is selected so that typing replaces it.
		if (controlID != lastKeyboardControl)
		{
			string name = GUI.GetNameOfFocusedControl();
			if (name == "textfield_" + title)
			{
				TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), controlID);
				editor.SelectAll();
			}
		}
		lastKeyboardControl = controlID;

		if (focusTextField)
		{
			GUI.FocusControl("textfield_" + title);
			TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), controlID);
			editor.SelectAll();
		}

		if (GUI.GetNameOfFocusedControl() == "textfield_" + title)
		{
			// Escape, Return or keypad Enter drops focus and clears hotControl, which ends the
			// edit.
			if (Event.current.keyCode == KeyCode.Escape || Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
			{
				GUI.FocusControl(null);
				GUIUtility.hotControl = -1;
			}
		}

		float parsedValue = returnValue;
		// With zeroIsOFF set, "OFF" or "off" means 0. Text that does not parse leaves the value
		// unchanged, so a half-typed entry is ignored and does not reset the value.
		bool isOff = zeroIsOFF && (textFieldValue.Equals("OFF") || textFieldValue.Equals("off"));
		if (isOff)
		{
			parsedValue = 0;
		}
		else if (!float.TryParse(textFieldValue,
						NumberStyles.Any,
						CultureInfo.InvariantCulture,
						out parsedValue))
		{
			parsedValue = returnValue;
		}

		// A typed value is clamped or wrapped against both bounds. For example, 400 with max 360
		// becomes 360, or min when wrap is set.
		if (returnValue != parsedValue)
		{
            returnValue = parsedValue;
			if (returnValue < minVal)
			{
				if (wrap)
				{
					returnValue = maxVal;
				}
				else
				{
					returnValue = minVal;
				}
			}
			if (returnValue > maxVal)
			{
				if (wrap)
				{
					returnValue = minVal;
				}
				else
				{
					returnValue = maxVal;
				}
			}
			dataChanged = true;
		}

		// Right Arrow
		if (GUILayout.RepeatButton(GUIContent.none, workingSkin.GetStyle("GameSettingsArrowRight"), GUILayout.Width(ScaledSize(35)), GUILayout.Height(ScaledSize(35))))
		{
			if (Event.current.type == EventType.Used || Utilities.EveryXSeconds(title, stepSpeed))
			{
				float temp = Event.current.shift ? largeStep : step;
				Utilities.EveryXSeconds(title, stepSpeed, true);
				returnValue += temp;
				if (returnValue > maxVal)
				{
					if (wrap)
					{
						returnValue = minVal;
					}
					else
					{
						returnValue = maxVal;
					}
				}
				dataChanged = true;
			}
		}

		return returnValue;
	}

	#endregion

	/// <summary>
	/// Opening the popup clears the per-depth selection and scroll lists, so the cascade starts
	/// again from the root column. Closing it leaves them as they are.
	/// </summary>
	private void TogglePopup()
	{
		if (showPopup)
		{
			showPopup = false;
		}
		else
		{
			showPopup = true;
			popupSelection.Clear();
			popupScrollPositions.Clear();
		}
	}

	/// <summary>
	/// Draws one column of the cascading popup for the key root in popupData and recurses into the
	/// child column of the hovered entry. Columns are 500 scaled units wide and sit side by side by
	/// depth. Rows are 40 units tall, and a column is capped at half the screen height, with
	/// scrolling beyond that.
	/// </summary>
	private void DrawPopupPart(string root, int depth, float preferredYPos)
	{
		List<string> currentSelection = popupData[root];
		int selectedID = 0;
		float width = ScaledSize(500);
		float height = ScaledSize(currentSelection.Count * 40);

		// The column is kept below 150 scaled units and is moved up so that its capped height
		// still fits on screen.
		float yPos = Mathf.Clamp(preferredYPos, ScaledSize(150), Screen.height - Mathf.Clamp(height, 0, Screen.height / 2));

		Rect rect = new Rect(ScaledSize(825) + ((depth)*width), yPos, width, Mathf.Clamp(height, 0, Screen.height / 2));
		isMouseOverGUI |= rect.Contains(Event.current.mousePosition); // Stop drag selection when inside GUI
		DrawQuad(rect, guiBackgroundColor);

		// The selection and scroll lists grow by one slot the first time a depth is drawn. They
		// are only cleared again by TogglePopup.
		if (popupScrollPositions.Count < depth + 1)
		{
			popupScrollPositions.Add(Vector2.zero);
		}
		if (popupSelection.Count < depth + 1)
		{
			popupSelection.Add(string.Empty);
		}
		popupScrollPositions[depth] = GUI.BeginScrollView(
				rect, popupScrollPositions[depth],
				new Rect(0, 0, width, height), false, false, GUIStyle.none, workingSkin.verticalScrollbar );

		for (int i = 0; i < currentSelection.Count; i++)
		{
			Rect selectableRect = new Rect(0, i * ScaledSize(40), width, ScaledSize(40));
			// Builds the full path of an entry. At depth 0 the entry is appended to root with no
			// separator; deeper, a slash is added. For example, "Walls" at depth 0 and then
			// "Brick" at depth 1 give "Walls/Brick".
			string name = root +(depth > 0 ? "/" : string.Empty) + currentSelection[i];
			if ( selectableRect.Contains(Event.current.mousePosition))
			{
				// Hovering selects the entry at this depth. A click is consumed, and only on a
				// leaf (a path with no popupData key) does it pass the full path to popupCallBack
				// and close the popup.
				popupSelection[depth] = currentSelection[i];
				if (Event.current.type == EventType.MouseDown)
				{
					Event.current.Use();
					if( !popupData.ContainsKey(name))
					{
						popupCallBack.Invoke(name);
						TogglePopup();
					}
				}
			}

		    GUI.Box(selectableRect, GUIContent.none, workingSkin.GetStyle("GameSettingsHighligh"));

			bool isSelected = popupSelection[depth] == currentSelection[i];
			if (isSelected)
			{
				selectedID = i;
			}
			GUI.Label(selectableRect, currentSelection[i], GetScaledTextStyle(isSelected ? "LabelSelectedLeft" : "LabelDarkLeft", kMediumFont));
			// Entries that have their own popupData list are marked with a right-aligned "> ".
			if (popupData.ContainsKey(name))
			{
				GUI.Label(selectableRect, new GUIContent("> "),
					GetScaledTextStyle(isSelected ? "LabelSelectedLeft" : "LabelDarkLeft", kMediumFont, TextAnchor.MiddleRight));
			}
		}
		GUI.EndScrollView();

		string path = root + (depth > 0 ? "/" : string.Empty) + popupSelection[depth];

		if (popupSelection[depth].Length > 0 && popupData.ContainsKey(path))
		{
			// The child column opens at the same height as the selected row, so it lines up beside
			// its parent entry.
			DrawPopupPart(path, depth+1, yPos + selectedID * ScaledSize(40));
		}
	}

	private Rect GetHelpWindowRect()
	{
		// The window is 1600 by 1000 scaled units, centred vertically. Horizontally it is centred
		// and then shifted right by half the editor panel width.
		return new Rect(Screen.width / 2 + ScaledSize(EDITORWINDOWWIDTH) / 2 - ScaledSize(1600) / 2, Screen.height / 2 - ScaledSize(1000) / 2,
			ScaledSize(1600), ScaledSize(1000));
	}

	/// <summary>
	/// The topic list is on the left and the selected topic's title and scrolling text are on the
	/// right. Every helpTopics entry must have ".Title" and ".Text" keys in helpTexts.
	/// </summary>
	private void DrawHelpWindow(int windowID)
	{
		GUI.BringWindowToFront(windowID);
		Rect rect = ScaledSubRect(0, 0, 1600, 1000);
		isMouseOverGUI |= rect.Contains(Event.current.mousePosition); // Stop drag selection when inside GUI
		GUI.Box(rect, GUIContent.none, workingSkin.box);

		GUI.Box(ScaledSubRect(10, 10, 500, 980), GUIContent.none, workingSkin.box);
		helpScrollPosition = GUI.BeginScrollView(ScaledSubRect(10, 10, 480, 980), helpScrollPosition,
			ScaledSubRect(0, 0, 450, helpTopics.Length * 55), false, false, GUIStyle.none, workingSkin.verticalScrollbar);
		int i = 0;
		foreach (string topic in helpTopics)
		{
			// Topic buttons are spaced 55 units apart, matching the 55-per-topic height of the
			// scroll content.
			if (GUI.Button(ScaledSubRect(0, i++ * 55, 450, 50), helpTexts[topic + ".Title"], GetScaledTextStyle("Button", ButtonHeight, TextAnchor.MiddleLeft)))
			{
				selectedTopic = topic;
				helpTextScrollPosition = Vector2.zero;
			}
		}
		GUI.EndScrollView();

		GUI.Label(ScaledSubRect(520, 0, 1000, 70 ), helpTexts[selectedTopic + ".Title"], GetScaledTextStyle("LabelWhite", 70, TextAnchor.UpperCenter, true, true));
		GUIStyle labelStyle = GetScaledTextStyle("LabelDarkLeft", ButtonHeight, TextAnchor.UpperLeft, true, true);
		// The text height is measured at the scaled width and converted back with UnScaledSize,
		// because ScaledSubRect scales it again.
		float labelHeight = labelStyle.CalcHeight(new GUIContent(helpTexts[selectedTopic + ".Text"]), ScaledSize(1000));
		helpTextScrollPosition = GUI.BeginScrollView(ScaledSubRect(530, 80, 1050, 830), helpTextScrollPosition, ScaledSubRect(0, 0, 1000, UnScaledSize(labelHeight)), false, false, GUIStyle.none, workingSkin.verticalScrollbar);
		GUI.Label(ScaledSubRect(0, 0, 1000, UnScaledSize(labelHeight)), helpTexts[selectedTopic + ".Text"], GetScaledTextStyle("LabelWhite", ButtonHeight, TextAnchor.UpperLeft, true, true));
		GUI.EndScrollView();

		if (GUI.Button(ScaledSubRect(1540, 10, 50, 50), "X", GetScaledTextStyle("Button", ButtonHeight)))
		{
			CloseDialog(windowID);
		}

		if (GUI.Button(ScaledSubRect(1380, 930, 200, 50), "Next", GetScaledTextStyle("Button", ButtonHeight)))
		{
			// Next and Last stop at the ends of the list, and both reset the text scroll to the
			// top.
			int selectedTopicIndex = Array.IndexOf(helpTopics, selectedTopic);
			if (selectedTopicIndex < helpTopics.Length - 1)
			{
				selectedTopic = helpTopics[selectedTopicIndex + 1];
			}
			helpTextScrollPosition = Vector2.zero;
		}

		if (GUI.Button(ScaledSubRect(520, 930, 200, 50), "Last", GetScaledTextStyle("Button", ButtonHeight)))
		{
			int selectedTopicIndex = Array.IndexOf(helpTopics, selectedTopic);
			if (selectedTopicIndex > 0)
			{
				selectedTopic = helpTopics[selectedTopicIndex - 1];
			}
			helpTextScrollPosition = Vector2.zero;
		}
	}

	//calculate the coordinates of the selection box lines
	private void UpdateCubeSelection()
	{
		if (isSelecting) //user is currently drawing the rect
		{
			Vector3 A = rectSelectionStartWorldPos;
			Vector3 B = rectSelectionEndWorldPos;
			CalculateSelectionLines(A, B, selectionColor);
		}
	}

	/// <summary>
	/// Builds the 12 edges of the box spanned by corners A and B. C to F lie at B's height and G to
	/// J at A's height, in the same order, so index k+4 sits directly below or above index k.
	/// </summary>
	private void CalculateSelectionLines(Vector3 A, Vector3 B, Color color)
	{
		// define one cube by 2 points A and B, and calculate its 8 corners

		Vector3 C = new Vector3(A.x, B.y, A.z);
		Vector3 D = new Vector3(A.x, B.y, B.z);
		Vector3 E = new Vector3(B.x, B.y, B.z);
		Vector3 F = new Vector3(B.x, B.y, A.z);

		Vector3 G = new Vector3(A.x, A.y, A.z);
		Vector3 H = new Vector3(A.x, A.y, B.z);
		Vector3 I = new Vector3(B.x, A.y, B.z);
		Vector3 J = new Vector3(B.x, A.y, A.z);

		Vector3[] pointPositions = { C, D, E, F, G, H, I, J };
		int p2;
		int numberOflines = 12;
		Vector3[,] outlinePoints = new Vector3[numberOflines, 2];

		//fill outlinePoint array
		for (int p1 = 0; p1 < 4; p1++)
		{
			// Each pass adds one edge of the first ring (0-3), one vertical edge (4-7) and one
			// edge of the second ring (8-11). For example, p1 = 3 gives F-C, F-J and J-G.
			p2 = (p1 + 1) % 4;
			outlinePoints[p1, 0] = pointPositions[p1];
			outlinePoints[p1, 1] = pointPositions[p2];
			p2 = p1 + 4;
			outlinePoints[p1 + 4, 0] = pointPositions[p1];
			outlinePoints[p1 + 4, 1] = pointPositions[p2];
			outlinePoints[p1 + 8, 0] = pointPositions[p2];
			p2 = (4 + ((p1 + 1) % 4));
			outlinePoints[p1 + 8, 1] = pointPositions[p2];
		}
		cameralines.setOutlines(outlinePoints, color);
	}

	private void UpdateTranslateGadget()
	{
		if (translateGadgetInstance == null)
		{
			return;
		}

		// The gadget is switched on first and then hidden again when nothing is selected.
		GameObject gadget = translateGadgetInstance.gameObject;

		if (false == gadget.activeSelf)
		{
			gadget.SetActive(true);
		}

		if (selectedObjects.Count == 0)
		{
			translateGadgetInstance.gameObject.SetActive(false);
		}
		else if (selectedObjects.Count == 1)
		{
			//single object
			if (pivotPoint)
			{
				gadget.transform.position = selectedObjects[0].transform.position;
			}
			else
			{
				// Without pivotPoint, the gadget sits at the centre of the object's merged bounds
				// rather than at its transform origin.
				gadget.transform.position = GetMergedBounds(selectedObjects[0]).center;
			}

			//align it with the object if we're in local space
			if (localSpace)
			{
				gadget.transform.rotation = selectedObjects[0].transform.rotation;
			}
			else
			{
				gadget.transform.rotation = Quaternion.identity;
			}
		}
		else
		{
			//several objects
			Vector3 center = Utilities.CalculateCenter(selectedObjects);

			gadget.transform.position = center;
			gadget.transform.rotation = Quaternion.identity;
		}

		//scale it according to the camera zoom so it always looks the same size
		Transform ti = translateGadgetInstance;
		if (ti != null && cameraScript != null)
		{
			// The scale follows the zoom ratio; for example, zoom 20 with nearestZoom 5 gives 2.
			float dist = cameraScript.currentZoomLevel / cameraScript.nearestZoom / 2;
			if (localSpace)
			{
				ti.localScale = new Vector3(dist, dist, dist);
			}
			else
			{
				// In world space, the X and Z scales are flipped by the camera yaw quadrant. A yaw
				// of 45 gives (-d, d, -d) and 200 gives (d, d, d). Yaws of exactly 0, 90, 180 or
				// 270 match no branch and keep both signs positive.
				float ydeg = cameraScript.transform.rotation.eulerAngles.y;
				float xchangeflipcoordinates = 1f;
				float zchangeflipcoordinates = 1f;
				if (ydeg > 0 && ydeg < 90)
				{
					xchangeflipcoordinates = -1f;
					zchangeflipcoordinates = -1f;
				}
				if (ydeg > 90 && ydeg < 180)
				{
					xchangeflipcoordinates = -1f;
					zchangeflipcoordinates = 1f;
				}
				if (ydeg > 180 && ydeg < 270)
				{
					xchangeflipcoordinates = 1f;
					zchangeflipcoordinates = 1f;
				}
				if (ydeg > 270)
				{
					xchangeflipcoordinates = 1f;
					zchangeflipcoordinates = -1f;
				}
				ti.localScale = new Vector3(dist * xchangeflipcoordinates, dist, dist * zchangeflipcoordinates );
			}
		}
	}

	private void HandleRoofPopping()
	{
		int layerMask = (1 << LayerMask.NameToLayer("EnvironmentOpaque")) | (1 << LayerMask.NameToLayer("EnvironmentTransparent"))
			| (1 << LayerMask.NameToLayer("Terrain")) | (1 << LayerMask.NameToLayer("RoofPopTrigger"));
		Vector3 camPos = isoCamera.transform.position;
		RaycastHit raycastHit;

		// The first ray goes straight up from half a unit above the camera pivot. If nothing is
		// hit, a second ray is cast toward the main camera, and that one ignores triggers.
		Ray ray = new Ray(camPos + Vector3.up * 0.5f, Vector3.up);
		bool hit = Physics.Raycast(ray, out raycastHit, 999f, layerMask);
		if (!hit)
		{
			ray = new Ray(camPos + Vector3.up * 0.5f, Camera.main.transform.position - camPos);
			hit = Physics.Raycast(ray, out raycastHit, 999f, layerMask, QueryTriggerInteraction.Ignore);
		}

		bool hitTerrain = false;
		// A terrain hit pops the terrain only if the ground under the pivot is more than 0.25
		// above it. Otherwise nothing is popped or unpopped this call.
		if (hit && raycastHit.transform.gameObject.layer == LayerMask.NameToLayer("Terrain"))
		{
			if (TerrainSurface.GetInstance().GetHeightAtLocation(camPos) > camPos.y + 0.25f)
			{//terrain is in the way
				roofPoppingManager.PopRoof(Terrain.activeTerrain.gameObject, camPos.y, !roofPoppingManager.IsObjectPopped(Terrain.activeTerrain.gameObject));
				hitTerrain = true;
			}
		}
		else if (hit)
		{
			roofPoppingManager.PopRoof(raycastHit.transform.gameObject, camPos.y, !roofPoppingManager.IsObjectPopped(raycastHit.transform.gameObject));
		}
		else if(!hitTerrain)
		{
			roofPoppingManager.UnPopRoof();
		}

		Debug.DrawLine(camPos + Vector3.up * 0.5f, camPos + Vector3.up * 10f, hit ? Color.green : Color.red, 0.1f);
	}

	/// <summary>
	/// Moves, rotates and places the held object from mouse and keyboard input. Every early return
	/// is true. Otherwise the result says whether an object is still being placed after the mode
	/// handler runs.
	/// </summary>
	private bool HandleObjectPlacing()
	{
		if (objectBeingPlaced != null)
		{
			// Draws a guide line from the object down to the same X and Z at height 0.
			placingGroundLine.positionCount = 2;
			placingGroundLine.SetPosition(0, objectBeingPlaced.transform.position);
			placingGroundLine.SetPosition(1, new Vector3(objectBeingPlaced.transform.position.x, 0, objectBeingPlaced.transform.position.z));

			if (Input.GetKeyUp(KeyCode.Tab))
			{
				CycleVariation();
			}
			// Without grid snapping, holding the right button rotates freely with the cursor
			// hidden and locked. With snapping, releasing it turns the object 90 degrees, or -90
			// with shift, and then snaps the rotation.
			if (Input.GetKeyDown(KeyCode.Mouse1) && !snapToGrid)
			{
				placementFreeRotationActive = true;
				freeRotStartMousePos = GUIManager.GetCursorPos();
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}
			if (Input.GetKeyUp(KeyCode.Mouse1))
			{
				if (snapToGrid)
				{
					objectBeingPlaced.transform.RotateAround(objectBeingPlaced.transform.position, Vector3.up, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -90 : 90);
					objectBeingPlaced.transform.rotation = SnapRotation(objectBeingPlaced.transform.rotation);
				}
				else
				{
					placementFreeRotationActive = false;
					Cursor.visible = true;
					// Releasing the button restores the cursor where the drag began and skips the
					// rest of the frame.
					Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
					GUIManager.SetCursorPos(freeRotStartMousePos);
					return true;
				}
			}
			// Shift starts a height drag. It shares freeRotStartMousePos with free rotation to
			// restore the cursor.
			if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
			{
				placementHeightAdjustActive = true;
				freeRotStartMousePos = GUIManager.GetCursorPos();
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}
			if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
			{
				placementHeightAdjustActive = false;
				Cursor.visible = true;
				Cursor.lockState = Application.isEditor ? CursorLockMode.None : CursorLockMode.Confined;
				GUIManager.SetCursorPos(freeRotStartMousePos);
				return true;
			}
			if (Input.GetKeyUp(KeyCode.Mouse0))
			{
				// Releasing the left button drops the stored height offset.
				placementHeightAdjustValue = 0f;
			}
			if (!isMouseOverGUI)
			{
				Vector3 mousePos = objectBeingPlaced.transform.position;
				Vector3 normal = Vector3.up;
				GameObject hitObj = null;
				if (snapMode == PlacementMode.YPlane)
				{
					mousePos = GetYPlaneMousePos();
				}
				if (snapMode == PlacementMode.RayCast || snapMode == PlacementMode.RayCastNormalForward || snapMode == PlacementMode.RayCastNormalUp)
				{
					// The raycast modes fall back to the Y plane when the ray finds nothing. Any
					// other mode keeps the object's current position.
					RayCastMouse(false, out mousePos, out normal, out hitObj);
					if (mousePos.IsInvalid())//fallback YPlane
					{
						mousePos = GetYPlaneMousePos();
					}
				}

				if (mousePos.IsInvalid())
				{
					return true;
				}
				// The object follows the mouse only while neither drag is active. The height
				// offset is added before grid snapping, so it is snapped too.
				if (!placementFreeRotationActive && !placementHeightAdjustActive)
				{
					if (placementHeightAdjustValue != 0f)
					{
						mousePos += Vector3.up * placementHeightAdjustValue;
					}
					if (snapToGrid)
					{
						mousePos = SnapPosition(mousePos);
					}
					objectBeingPlaced.transform.position = mousePos;
				}

				if (placementFreeRotationActive)
				{
					objectBeingPlaced.transform.RotateAround(objectBeingPlaced.transform.position, snapMode == PlacementMode.RayCastNormalForward ? objectBeingPlaced.transform.forward : objectBeingPlaced.transform.up, -Input.GetAxis("Mouse X"));
				}
				else if ( placementHeightAdjustActive)
				{
					// Mouse Y divided by 100 is added both to the stored offset and to the current
					// position, so the lift persists after the drag.
					placementHeightAdjustValue += Input.GetAxis("Mouse Y") / 100f;
					objectBeingPlaced.transform.position += Vector3.up * Input.GetAxis("Mouse Y") / 100f;
				}
				else if (snapMode == PlacementMode.RayCastNormalForward)
				{
					//rotate forward up to hit normal
					Quaternion rotation = Quaternion.FromToRotation(objectBeingPlaced.transform.forward, normal);
					objectBeingPlaced.transform.rotation = rotation * objectBeingPlaced.transform.rotation;
					// The object's forward is turned onto the surface normal every frame. When the
					// hit object or normal changes, its up is also turned toward world up.
					if (lastRaycastObj != hitObj || lastRayCastNormal != normal)
					{
						rotation = Quaternion.FromToRotation(objectBeingPlaced.transform.up, Vector3.up);
						objectBeingPlaced.transform.rotation = rotation * objectBeingPlaced.transform.rotation;
					}
				}
				else if (snapMode == PlacementMode.RayCastNormalUp)
				{
					//rotate up up to hit normal
					Quaternion rotation = Quaternion.FromToRotation(objectBeingPlaced.transform.up, normal);
					objectBeingPlaced.transform.rotation = rotation * objectBeingPlaced.transform.rotation;
					if (lastRaycastObj != hitObj || lastRayCastNormal != normal)
					{
						rotation = Quaternion.FromToRotation(objectBeingPlaced.transform.forward, Vector3.up);
						objectBeingPlaced.transform.rotation = rotation * objectBeingPlaced.transform.rotation;
					}
				}

				switch (placementmode)
				{
					case TilePlacementMode.Single:
						if (HandleSingleModePlacement())
						{
							return true;
						}
						break;
					case TilePlacementMode.Grid:
						if (HandleGridModePlacement(mousePos))
						{
							return true;
						}
						break;
					case TilePlacementMode.BluePrint:
						if (HandleBlueprintModePlacement(mousePos))
						{
							return true;
						}
						break;
				}
				if (!placementFreeRotationActive)
				{
					// The last hit is not updated during free rotation.
					lastRaycastObj = hitObj;
					lastRayCastNormal = normal;
				}
			}
		}
		return objectBeingPlaced != null;
	}
}
