/*
 * Base for immediate-mode GUI screens. Each frame, OnGUI draws a full-screen window only when the
 * GUIManager reports this object as its current screen, then overlays at most one dialog: a
 * message, a text input, a caller-drawn generic dialog or a custom color picker. Layout is written
 * in fixed reference units and mapped to the real screen through static scale ratios and offsets.
 * CalculateScales refreshes these at the start of every window draw, so every scaling helper
 * depends on that call having run in the same frame, and all screens share the values. Subclasses
 * render through Draw and use the helpers for scaled text styles, drag-and-drop, sort buttons,
 * repeat buttons and progress bars. A drag is started by HandleDrag, consumed by HandleDrop inside
 * Draw, and cancelled afterwards by DrawDraggedItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Photon;

public abstract class AbstractGUIScreen : AbstractUIScreen
{
	/// <summary>
	/// Supplies a dialog's screen rectangle. OnGUI calls it on every pass, so the dialog follows
	/// resolution changes.
	/// </summary>
	public delegate Rect PositionProvider();

	//SIZES				W				H
	public static float facePicRatio = 1.408f;	//128 x 91
	/// <summary>
	/// Reference-unit size of a dragged item image for item-type drag sources; DrawDraggedItem
	/// passes it through ScaledSize.
	/// </summary>
	public static int ITEMIMAGEWIDTH = 300;		//300
	public static int ITEMIMAGEHEIGHT = 170;	//170
	
	//Frame Positions
	protected static int framePosX = 453;
	/// <summary>
	/// With framePosX, the top-left of the 2935x1615 frame in reference units. CalculateScales
	/// subtracts their scaled values from the offsets, so ScaledFrameRect at this point lands on
	/// the frame's screen position.
	/// </summary>
	protected static int framePosY = 336;
	protected const int MAX_SQUAD_SIZE = 99;

	public static int COLORPICKER = 27;
	/// <summary>
	/// Window id used by OpenCustomColorDialog. Like the other ids here, it is passed to GUI.Window
	/// and matched by CloseDialog.
	/// </summary>
	public static int CUSTOMCOLORPICKER = 28;

	public static int ME_WELCOME = 22;
	public static int ME_OPENMAP = 23;
	public static int ME_TOOLSMENU = 24;
	public static int HELP_WINDOW = 34;
	public static int ME_MAPSAVED = 35;
	public static int EDITOROUTOFMEMORY = 32;
	public static int POPUP = 31;
	public static int ME_UGC_ERROR = 36;
	public static int ME_GAMESTYLE_CHANGE = 37;
	
	//SIZES
	protected static int chatTextSize = 40;
	/// <summary>
	/// Reference pixel heights for GetScaledTextStyle; kMediumFont is its default.
	/// </summary>
	public const int kSmallFont = 35;
	public const int kMediumFont = 40;
	public const int kLargeFont = 60;

	public static Color brightGreen = Utilities.HexToColor("d1ff9b");
	public static Color regularGreen = Utilities.HexToColor("a1b58a");
	public static Color darkGreen = Utilities.HexToColor("555950");
	public static Color brightBlue = Utilities.HexToColor("a0ffec");
	public static Color brightRed = Utilities.HexToColor("d80606");
	public static Color dimRed = Utilities.HexToColor("871000");
	public static Color selectionYellow = Utilities.HexToColor("ffdd80");
	public static Color scrollbarColor = Utilities.HexToColor("6D7B5D"); //6d7b5d
	public static Color selectionBlue = Utilities.HexToColor("00B5FF"); //00B5FF
	public static Color orange = Utilities.HexToColor("ff8a00"); //ff8a00
	/// <summary>
	/// Static, so one builder is shared by every screen.
	/// </summary>
	protected static StringBuilder stringBuilder = new StringBuilder();    

	public GUISkin originalSkin;
	/// <summary>
	/// Runtime clone of originalSkin. CalculateScales rewrites scrollbar widths on it from the
	/// unmodified originalSkin values, so repeated scaling never compounds and originalSkin itself
	/// is not edited.
	/// </summary>
	protected GUISkin workingSkin;    

	protected GUIManager guiManager;

	/// <summary>
	/// Per-ID press state for GoodRepeatButton, created on first use by GetRBData and kept for the
	/// screen's lifetime.
	/// </summary>
	private Dictionary<string, RepeatButtonData> repeatButtons = new Dictionary<string, RepeatButtonData>();

	protected const string DEFAULT_PLAYER_NAME = "New Player";
	
	/// <summary>
	/// One-pixel texture recoloured by each DrawQuad call. Because it is static, the latest Awake
	/// of any screen replaces it for all screens.
	/// </summary>
	private static Texture2D texture;

	/// <summary>
	/// Scale and offset state shared by every screen, refreshed by CalculateScales before each
	/// draw.
	/// </summary>
	protected static float fullscreenScaleRatio;
	protected static float windowedScaleRatio;
	protected static float offsetX;
	protected static float offsetY;
	/// <summary>
	/// Index is a font size and value is the measured label height in pixels at that size; every
	/// Awake rebuilds it.
	/// </summary>
	internal static int[] fontSizes;

	private Texture2D draggedImage;
	/// <summary>
	/// Pointer position relative to the dragged rect's top-left at drag start, so the drawn image
	/// keeps the grab point under the cursor.
	/// </summary>
	private float dragItemOffsetX;
	private float dragItemOffsetY;
	
	/// <summary>
	/// True while the pointer is inside an open dialog's box. Dialog drawing sets it, and it is
	/// reset when a dialog closes.
	/// </summary>
	internal bool isMouseOverGUI = false;

	/// <summary>
	/// Window id of the open dialog. CloseDialog compares against it, and DrawPopupWindow sets it
	/// to -1 once the dialog hides itself.
	/// </summary>
	private	int windowId;
	private bool showDialog;
	private string messageText = string.Empty;
	private string input = string.Empty;
	private Action<bool> dialogCallback;
	private Action<bool, string> passwordDialogCallback;
	private DialogType dialogType;
	private PositionProvider getPosition;
	private GUI.WindowFunction genericDialogRenderer;

	/// <summary>
	/// Color-picker state. circleColor is the full-brightness wheel sample, and currentColor is
	/// that sample darkened by brightness or replaced by a typed hex. originalColor is restored on
	/// Cancel or Escape, and wheelSelection is the marker rect, empty when no marker is shown.
	/// </summary>
	private Color circleColor = Color.white;
	private Color currentColor;
	private Color originalColor;
	private float brightness = 1;
	private Texture2D brightnessTex;
	private Rect wheelSelection = new Rect();
	private Action<Color> colorDialogCallback;

	/// <summary>
	/// Seconds left before a TimedMessage hides itself.
	/// </summary>
	private float killTimer;
	
	/// <summary>
	/// Finds the GUIManager that OnGUI checks, clones the skin once and measures font heights.
	/// CalculateFontSizes reads workingSkin, so originalSkin or workingSkin must be assigned before
	/// this runs.
	/// </summary>
	public virtual void Awake()
	{        
		guiManager = FindObjectOfType(typeof(GUIManager)) as GUIManager;
		dragging = false;        

		if(workingSkin == null && originalSkin != null)
		{
			workingSkin = (GUISkin)Instantiate(originalSkin);            
		}

		CalculateFontSizes();

		texture = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
	}    
	
	protected static bool IsFullscreenMode()
	{
		// Fullscreen at 1024 pixels wide or less still uses the windowed scale and offsets.
		return Screen.fullScreen && Screen.width > 1024;
	}

	/// <summary>
	/// Measures the label height for each font size from 1 to 99 on a test string of letters and
	/// digits. It then restores the label's font size so the skin is left as found.
	/// GetScaledTextStyle uses the table to choose a font size by target pixel height.
	/// </summary>
	private void CalculateFontSizes()
	{
		int oldFontSize = workingSkin.label.fontSize;
		
		fontSizes = new int[100];
		fontSizes[0] = 0;
		
		for(int i = 1; i < 100; i++)
		{
			workingSkin.label.fontSize = i;
			
			fontSizes[i] = (int) workingSkin.label.CalcHeight(new GUIContent("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"), 9999f);
		}
		
		workingSkin.label.fontSize = oldFontSize;
	}

	/// <summary>
	/// Picks the largest font size whose measured height is still below the scaled target. The loop
	/// walks fontSizes until it meets an entry not below the target and keeps the last index
	/// passed. For example, heights of 23 at size 20 and 25 at size 21 with a target of 25 give
	/// size 20. A target of 0 or less stops at once and gives 0, and a target above every entry
	/// gives 99. This overload rounds the target with ScaledSizeInt.
	/// </summary>
	public GUIStyle GetScaledTextStyle(string styleName, int sourcePixelHeight = kMediumFont)
	{
		int realFontSize = (int)ScaledSizeInt(sourcePixelHeight);
		int index = 0;
		
		for(int i = 0; i < 100 && fontSizes[i] < realFontSize ; i++)
		{
			index = i;
		}
		
		return new GUIStyle(workingSkin.GetStyle(styleName)) {
			fontSize = index 
		};
	}
	
	/// <summary>
	/// Same size lookup as above, with the scaled target truncated to int and the alignment
	/// overridden.
	/// </summary>
	public GUIStyle GetScaledTextStyle(string styleName, int sourcePixelHeight, TextAnchor position)
	{
		int realFontSize = (int) ScaledSize(sourcePixelHeight);
		int index = 0;

		for(int i = 0; i < 100 && fontSizes[i] < realFontSize ; i++)
		{
			index = i;
		}

		return new GUIStyle(workingSkin.GetStyle(styleName)) {
			fontSize = index,
			alignment = position
		};
	}
	
	/// <summary>
	/// Draws nothing unless this screen is the GUIManager's current one. The full-screen window
	/// uses id 0 and no style, serving as the canvas for Draw. The dialog is drawn afterwards with
	/// its own id and the rect from getPosition, so getPosition must be set whenever showDialog is
	/// true.
	/// </summary>
	private void OnGUI()
	{
		if(guiManager.currentScreen != null && guiManager.currentScreen == this)
		{
			GUI.skin = workingSkin;            
			GUI.Window(0, new Rect(0,0, Screen.width, Screen.height), DrawWindow, GUIContent.none, GUIStyle.none);
			if(showDialog)
			{
				if(dialogType == DialogType.Generic)
				{
					GUI.Window(windowId, getPosition(), genericDialogRenderer, GUIContent.none, GUIStyle.none);
				}
				else
				{
					GUI.Window(windowId, getPosition(), DrawPopupWindow, GUIContent.none, GUIStyle.none);
				}
			}
		}
	}

    /// <summary>
    /// Scales are recalculated before Draw so every helper this frame uses the current resolution.
    /// The dragged item is drawn last so it sits over the screen, and its MouseUp check only sees
    /// events that no drop target consumed.
    /// </summary>
    private void DrawWindow(int windowID)
	{
		GUI.depth = 2;
		CalculateScales();       
		Draw();      
		DrawDraggedItem();
	}
	
	/// <summary>
	/// Runs at a lower depth than the main window and is raised to the front each pass, keeping the
	/// dialog above the screen. If the dialog hid itself during this pass, the hover flag and id
	/// are cleared, so later CloseDialog calls with the old id do nothing.
	/// </summary>
	private void DrawPopupWindow(int windowID)
	{
		GUI.depth = 1;
		GUI.BringWindowToFront(windowID);
		CalculateScales();
		isMouseOverGUI = false;
		if(dialogType == DialogType.CustomColorPicker)
		{
			DrawCustomColorPicker();
		}
		else
		{
			DrawMessageDialog(messageText, dialogType, windowID);
		}
		if(!showDialog)
		{
			isMouseOverGUI = false;
			windowId = -1;
		}
	}
	
	/// <summary>
	/// Override point for subclasses; runs inside the full-screen window after CalculateScales.
	/// </summary>
	public virtual void Draw(){}    

	/// <summary>
	/// Besides font size, alignment, wrap and rich text, scales the style's border, margin, padding
	/// and overflow from reference units, truncating each to int. Each call allocates a fresh
	/// GUIStyle copied from the skin, so edits to the result do not reach workingSkin.
	/// </summary>
	public GUIStyle GetScaledTextStyle(string styleName, int sourcePixelHeight, TextAnchor position, bool wrap, bool richText)
	{
		int realFontSize = (int)ScaledSize(sourcePixelHeight);
		int index = 0;

		for(int i = 0; i < 100 && fontSizes[i] < realFontSize ; i++)
		{
			index = i;
		}

		GUIStyle result = new GUIStyle(workingSkin.GetStyle(styleName));

		result.fontSize = index;
		result.alignment = position;
		result.wordWrap = wrap;
		result.richText = richText;
		result.border = new RectOffset((int)ScaledSize(result.border.left), (int)ScaledSize(result.border.right), (int)ScaledSize(result.border.top), (int)ScaledSize(result.border.bottom));
		result.margin = new RectOffset((int)ScaledSize(result.margin.left), (int)ScaledSize(result.margin.right), (int)ScaledSize(result.margin.top), (int)ScaledSize(result.margin.bottom));
		result.padding = new RectOffset((int)ScaledSize(result.padding.left), (int)ScaledSize(result.padding.right), (int)ScaledSize(result.padding.top), (int)ScaledSize(result.padding.bottom));
		result.overflow = new RectOffset((int)ScaledSize(result.overflow.left), (int)ScaledSize(result.overflow.right), (int)ScaledSize(result.overflow.top), (int)ScaledSize(result.overflow.bottom));

		return result;
	}
    
	/// <summary>
	/// Same as the previous overload, and also sets one text color for the normal, active and hover
	/// states.
	/// </summary>
	public GUIStyle GetScaledTextStyle(string styleName, int sourcePixelHeight, TextAnchor position, bool wrap, bool richText, Color textColor)
	{
		int realFontSize = (int)ScaledSize(sourcePixelHeight);
		int index = 0;
		
		for(int i = 0; i < 100 && fontSizes[i] < realFontSize ; i++)
		{
			index = i;
		}
		
		GUIStyle result = new GUIStyle(workingSkin.GetStyle(styleName));
		
		result.fontSize = index;
		result.alignment = position;
		result.wordWrap = wrap;
		result.richText = richText;
		result.border = new RectOffset((int)ScaledSize(result.border.left), (int)ScaledSize(result.border.right), (int)ScaledSize(result.border.top), (int)ScaledSize(result.border.bottom));
		result.margin = new RectOffset((int)ScaledSize(result.margin.left), (int)ScaledSize(result.margin.right), (int)ScaledSize(result.margin.top), (int)ScaledSize(result.margin.bottom));
		result.padding = new RectOffset((int)ScaledSize(result.padding.left), (int)ScaledSize(result.padding.right), (int)ScaledSize(result.padding.top), (int)ScaledSize(result.padding.bottom));
		result.overflow = new RectOffset((int)ScaledSize(result.overflow.left), (int)ScaledSize(result.overflow.right), (int)ScaledSize(result.overflow.top), (int)ScaledSize(result.overflow.bottom));
		result.normal.textColor = textColor;
		result.active.textColor = textColor;
		result.hover.textColor = textColor;

		return result;
	}

	/// <summary>
	/// Copies the named style and scales only its margins; the font size and other offsets stay as
	/// in the skin.
	/// </summary>
	public GUIStyle GetScaledMargin(string styleName)
	{        
		GUIStyle original = workingSkin.GetStyle(styleName);

		return new GUIStyle(original) { 
			margin = new RectOffset(    (int)ScaledSize(original.margin.left),
			                        (int)ScaledSize(original.margin.right),
			                        (int)ScaledSize(original.margin.top),
			                        (int)ScaledSize(original.margin.bottom))
		};
	}
    
	/// <summary>
	/// Tints the shared one-pixel texture and stretches it over position; Apply uploads the pixel
	/// before drawing. Requires a prior Awake, which creates the texture.
	/// </summary>
	public static void DrawQuad(Rect position, Color color)
	{
		texture.SetPixel(0, 0, color);
		texture.Apply();
		GUI.DrawTexture(position, texture);
	}
    
	/// <summary>
	/// Allocates a new one-pixel texture on each call, unlike DrawQuad, which reuses one; the
	/// caller owns the result.
	/// </summary>
	public static Texture2D GetColoredTexture(Color color)
	{
		Texture2D result = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
		result.SetPixel(0, 0, color);
		result.Apply();
		return result;
	}
    
	/// <summary>
	/// Screen rect of the whole frame, via ScaledFrameRect at the frame's reference position.
	/// </summary>
	private Rect getFrameRect()
	{
		// Frame dimension = 2935x1615
		return ScaledFrameRect(framePosX, framePosY, 2935, 1615);
	}    
    
	/// <summary>
	/// Two ratios fit the reference spaces to the screen: fullscreen maps 3840x2160 and windowed
	/// maps the 2935x1615 frame. Each takes the smaller axis ratio so content keeps its aspect. For
	/// example, 1920x1080 fullscreen gives min(0.5, 0.5) = 0.5, and a 1280x720 window gives
	/// min(0.436, 0.446), about 0.436.
	/// </summary>
	public virtual void CalculateScales()
	{
		fullscreenScaleRatio = Math.Min((float) Screen.width / 3840f, (float)Screen.height / 2160f);
		windowedScaleRatio = Math.Min((float) Screen.width / 2935f, (float)Screen.height / 1615f);
		
		if(IsFullscreenMode())
		{
			// Fullscreen centres the scaled frame and subtracts the scaled frame position, so
			// ScaledFrameRect(framePosX, framePosY, ...) lands on that centred rect. At 1920x1080,
			// offsetX is (1920 - 1467.5) / 2 - 226.5 = -0.25, so the frame starts at 0.5 * 453 -
			// 0.25 = 226.25.
			offsetX = (Screen.width - ScaledSize(2935)) / 2 - ScaledSize(framePosX);
			offsetY = (Screen.height - ScaledSize(1615)) / 2 - ScaledSize(framePosY);
		}
		else
		{
			// Windowed mode puts the frame's top-left at the screen origin.
			offsetX = -ScaledSize(framePosX);
			offsetY = -ScaledSize(framePosY);
		}
		
		// Scrollbar widths are read from originalSkin each time, so repeated calls do not compound
		// the scale.
		workingSkin.FindStyle("verticalscrollbarthumb").fixedWidth = ScaledSize(originalSkin.FindStyle("verticalscrollbarthumb").fixedWidth);	
		workingSkin.FindStyle("verticalscrollbar").fixedWidth = ScaledSize(originalSkin.FindStyle("verticalscrollbar").fixedWidth);		
	}
	
	/// <summary>
	/// Maps a reference-space rect to absolute screen pixels, including the frame offset. For rects
	/// inside a GUI group or window, ScaledSubRect omits the offset.
	/// </summary>
	public static Rect ScaledFrameRect(float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(fullscreenScaleRatio * x + offsetX , fullscreenScaleRatio * y + offsetY, fullscreenScaleRatio * w, fullscreenScaleRatio * h);
		}
		else
		{
			return new Rect(windowedScaleRatio * x + offsetX , windowedScaleRatio * y + offsetY, windowedScaleRatio * w, windowedScaleRatio * h);
		}
	}
	
	/// <summary>
	/// Same mapping, with each component rounded to whole pixels.
	/// </summary>
	public static Rect ScaledFrameRectInt(float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(Mathf.RoundToInt(fullscreenScaleRatio * x + offsetX), Mathf.RoundToInt(fullscreenScaleRatio * y + offsetY), Mathf.RoundToInt(fullscreenScaleRatio * w), Mathf.RoundToInt(fullscreenScaleRatio * h));
		}
		else
		{
			return new Rect(Mathf.RoundToInt(windowedScaleRatio * x + offsetX), Mathf.RoundToInt(windowedScaleRatio * y + offsetY), Mathf.RoundToInt(windowedScaleRatio * w), Mathf.RoundToInt(windowedScaleRatio * h));
		}
	}
    
	/// <summary>
	/// Scales a reference rect without any offset, for positions relative to the current group or
	/// window origin.
	/// </summary>
	public static Rect ScaledSubRect(float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(fullscreenScaleRatio * x, fullscreenScaleRatio * y, fullscreenScaleRatio * w, fullscreenScaleRatio * h);
		}
		else
		{
			return new Rect(windowedScaleRatio * x, windowedScaleRatio * y, windowedScaleRatio * w, windowedScaleRatio * h);
		}
	}
	
	public static Rect ScaledSubRectInt(float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(Mathf.RoundToInt(fullscreenScaleRatio * x), Mathf.RoundToInt(fullscreenScaleRatio * y), Mathf.RoundToInt(fullscreenScaleRatio * w), Mathf.RoundToInt(fullscreenScaleRatio * h));
		}
		else
		{
			return new Rect(Mathf.RoundToInt(windowedScaleRatio * x), Mathf.RoundToInt(windowedScaleRatio * y), Mathf.RoundToInt(windowedScaleRatio * w), Mathf.RoundToInt(windowedScaleRatio * h));
		}
	}
    
	/// <summary>
	/// Positions relative to an already-scaled parent: only x, y, w and h are scaled, and parent.x
	/// and parent.y are added unchanged.
	/// </summary>
	public static Rect ScaledSubRect(Rect parent, float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(parent.x + fullscreenScaleRatio * x, parent.y + fullscreenScaleRatio * y, fullscreenScaleRatio * w, fullscreenScaleRatio * h);
		}
		else
		{
			return new Rect(parent.x + windowedScaleRatio * x, parent.y + windowedScaleRatio * y, windowedScaleRatio * w, windowedScaleRatio * h);
		}
	}
	
	public static Rect ScaledSubRectInt(Rect parent, float x, float y, float w, float h)
	{    
		if(IsFullscreenMode())
		{
			return new Rect(Mathf.RoundToInt(parent.x + fullscreenScaleRatio * x), Mathf.RoundToInt(parent.y + fullscreenScaleRatio * y), Mathf.RoundToInt(fullscreenScaleRatio * w), Mathf.RoundToInt(fullscreenScaleRatio * h));
		}
		else
		{
			return new Rect(Mathf.RoundToInt(parent.x + windowedScaleRatio * x), Mathf.RoundToInt(parent.y + windowedScaleRatio * y), Mathf.RoundToInt(windowedScaleRatio * w), Mathf.RoundToInt(windowedScaleRatio * h));
		}
	}

	/// <summary>
	/// Unscaled: the offsets are added to the parent's corner in screen pixels as given.
	/// </summary>
	public static Rect SubRect(Rect parent, float x, float y, float w, float h)
	{
		return new Rect(parent.x + x, parent.y + y, w, h);
	}

	public static Rect SubRectInt(Rect parent, float x, float y, float w, float h)
	{    
		return new Rect(Mathf.RoundToInt(parent.x + x), Mathf.RoundToInt(parent.y + y), Mathf.RoundToInt(w), Mathf.RoundToInt(h));
	}

	/// <summary>
	/// Centres the child inside the parent, with the child's x and y acting as an extra shift.
	/// Parent (100, 100, 400, 200) and child (0, 10, 100, 50) give (250, 185, 100, 50).
	/// </summary>
	public static Rect CenteredSubRect(Rect scaledParent, Rect scaledChild)
	{
		return new Rect(
			scaledParent.x + scaledChild.x + (scaledParent.width - scaledChild.width) / 2,
			scaledParent.y + scaledChild.y + (scaledParent.height - scaledChild.height) / 2,
			scaledChild.width,
			scaledChild.height);
	}

	public static Rect CenteredSubRectInt(Rect scaledParent, Rect scaledChild)
	{
		return new Rect(
			Mathf.RoundToInt(scaledParent.x + scaledChild.x + (scaledParent.width - scaledChild.width) / 2),
			Mathf.RoundToInt(scaledParent.y + scaledChild.y + (scaledParent.height - scaledChild.height) / 2),
			Mathf.RoundToInt(scaledChild.width),
			Mathf.RoundToInt(scaledChild.height));
	}

	/// <summary>
	/// Multiplies by the current mode's ratio; the result is only meaningful after CalculateScales
	/// has run.
	/// </summary>
	public static float ScaledSize(float size)
	{
		if(IsFullscreenMode())
		{
			return fullscreenScaleRatio * size;
		}
		else
		{
			return windowedScaleRatio * size;
		}
	}
	
	/// <summary>
	/// Rounds to the nearest whole pixel but returns a float.
	/// </summary>
	public static float ScaledSizeInt(float size)
	{    
		if(IsFullscreenMode())
		{
			return Mathf.RoundToInt(fullscreenScaleRatio * size);
		}
		else
		{
			return Mathf.RoundToInt(windowedScaleRatio * size);
		}
	}

	/// <summary>
	/// Inverse of ScaledSize, turning screen pixels back into reference units, as DrawMessageDialog
	/// does with the measured text height.
	/// </summary>
	public static float UnScaledSize(float size) 
	{
		if(IsFullscreenMode()) 
		{
			return (1f / fullscreenScaleRatio) * size;
		}
		else 
		{
			return (1f / windowedScaleRatio) * size;
		}
	}

	/// <summary>
	/// Draws number with one skin style per digit, named Digital_ plus the digit, laid out right to
	/// left from the rect's right edge. Each digit is 0.5609756 of the rect height wide, truncated.
	/// A character with no numeric value, such as a minus sign, gives -1 and looks up Digital_-1.
	/// The background color is swapped for the tint and restored before EndGroup.
	/// </summary>
	public void DrawDigitalNumber(Rect rect, int number, Color color, float gap, string textID, string textFormat)
	{
		float digitRatio = 0.5609756f;
		int digitWidth = (int)(digitRatio * rect.height);
		
		GUI.BeginGroup(rect);
		
		Color backup = GUI.backgroundColor;
		GUI.backgroundColor = color;
		
		String numberText = number.ToString(textFormat);
		int last = numberText.Length - 1;
		for(int i = last; i >= 0; i--)
		{
			char c = numberText[i];
			int digit = (int) char.GetNumericValue(c);
			GUIStyle style = workingSkin.GetStyle("Digital_" + digit);                

			// The digit k places from the right starts at width - (k+1)*digitWidth - k*gap. A
			// height of 100 gives digitWidth 56, so for "123" in a 200-wide rect with gap 4, the 3
			// sits at 144, the 2 at 84 and the 1 at 24.
			Rect digitRect = new Rect(rect.width - (last - i + 1) * digitWidth - (last - i) * gap, 0, digitWidth, rect.height);

			// The content carries only textID as a tooltip; the digit image comes from the style.
			GUI.Label(digitRect, GetTooltipContent(textID), style);
		}
		
		GUI.backgroundColor = backup;
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Starts a drag only on a left-button MouseDrag inside the rect, while no other control is hot
	/// and no drag is active. It records the object, image, source and extra info for HandleDrop.
	/// Returns whether any drag is active, including one begun by another call.
	/// </summary>
	protected bool HandleDrag(Rect draggableRect, object draggedObject, Texture2D image, DragLocation dragSource, object dragExtraInfo = null)
	{
		if(draggableRect.Contains(Event.current.mousePosition))
		{
			if(Event.current.type == EventType.MouseDrag && Event.current.button == 0 && GUIUtility.hotControl == 0 && !dragging)
			{
				dragging = true;
				this.draggedObject = draggedObject;
				draggedImage = image;
				this.dragSource = dragSource;
				extraDragInfo = dragExtraInfo;
				dragItemOffsetX = Event.current.mousePosition.x - draggableRect.x;
				dragItemOffsetY = Event.current.mousePosition.y - draggableRect.y;
				// Consuming the event and resetting input axes keeps other controls and axis input
				// from reacting to the same motion.
				Event.current.Use();
				Input.ResetInputAxes();
				Debug.Log("Dragging " + draggedObject + " from " + dragSource);
			}
		}
		return dragging;
	}

	/// <summary>
	/// Draws the dragged image at the pointer, and ends any drag whose MouseUp reached here
	/// unconsumed.
	/// </summary>
	public void DrawDraggedItem()
	{
		if(draggedObject != null && dragging)
		{            
			// Input.mousePosition has its origin at the bottom-left while GUI coordinates start at
			// the top-left, so y is flipped.
			Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

			float w = 0;
			float h = 0;
			
			// Item sources use the item image size and the two listed sources a fixed 190x350,
			// both in reference units. Any other source uses the image's own pixel size, unscaled.
			if(dragSource == DragLocation.Inventory || dragSource == DragLocation.ArmorSlot || dragSource == DragLocation.Armory || 
				dragSource == DragLocation.Container || dragSource == DragLocation.Hand1Slot || dragSource == DragLocation.Hand2Slot ||
				dragSource == DragLocation.DroppedItemInstanceLoadedAmmo)
			{
				w = ScaledSize(ITEMIMAGEWIDTH);
				h = ScaledSize(ITEMIMAGEHEIGHT);
			}
			else if(dragSource == DragLocation.Bestiary || dragSource == DragLocation.WaveEntities)
			{
				w = ScaledSize(190);
				h = ScaledSize(350);
			}
			else
			{
				w = draggedImage.width;
				h = draggedImage.height;
			}
				
			GUI.Label(new Rect(pos.x - dragItemOffsetX, pos.y - dragItemOffsetY, w, h), draggedImage, workingSkin.GetStyle("Image"));
		}
		
		// Cancel drag'n'drop is not dropped on a receiver
		if(dragging && Event.current.type == EventType.MouseUp)
		{
			Debug.Log("Drop fail, no receiver");
			dragging = false;
			draggedObject = null;
			Event.current.Use();
		}
	}
	
	/// <summary>
	/// Completes a drag when the pointer is released inside dropRect, building a DropEvent that
	/// pairs the drag-side data with this receiver's. Drag state is cleared and the event consumed
	/// before the handler runs. As a result, the handler sees no drag in progress, and later
	/// targets and DrawDraggedItem's cancel check ignore this MouseUp. drophandler must be
	/// non-null.
	/// </summary>
	protected bool HandleDrop(Rect dropRect, DragLocation receiver, Action<DropEvent> drophandler, object dropExtraInfo = null)
	{
		if(dragging && dropRect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseUp)
		{                 
			Debug.Log("Dropping " + draggedObject + " to " + receiver); 
			dragging = false;
						
			DropEvent dropEvent = new DropEvent();                
			dropEvent.droppedItem = draggedObject;
			dropEvent.dragSource = dragSource;
			dropEvent.dragReceiver = receiver;
			dropEvent.dropExtraInfo = dropExtraInfo;
			dropEvent.dragExtraInfo = extraDragInfo;
			
			draggedObject = null;
			Event.current.Use();                
			drophandler(dropEvent);            
			return true;
		}
		return false;
	}
    
    /// <summary>
    /// A custom IMGUI control that advances its sort state when clicked. The control id is derived
    /// from the bounds' hash, so buttons with identical bounds share one. Hover is ignored while
    /// another control holds the mouse.
    /// </summary>
    protected SortState SortButton(Rect bounds, SortState state, System.Action clearSortingButtons)
	{
		GUIStyle style = workingSkin.FindStyle("SortingButton");
		int controlID = GUIUtility.GetControlID(bounds.GetHashCode(), FocusType.Passive);
		bool isHover = bounds.Contains(Event.current.mousePosition);
		bool isMouseDown = (GUIUtility.hotControl == controlID);
        if(GUIUtility.hotControl != 0 && !isMouseDown) {isHover = false;}

		if (Event.current.type == EventType.Repaint)
		{
			// On repaint, Descending is passed as the style's hover flag and any non-Off state as
			// its on flag, so the three states draw differently.
			style.Draw(bounds, GUIContent.none, state.Equals(SortState.Descending), false, state != SortState.Off, false);
		}

        switch (Event.current.GetTypeForControl(controlID))
		{
			case EventType.MouseDown:
				// Claiming hotControl on press lets the later release be matched to this button.
				if (isHover) { GUIUtility.hotControl = controlID; }
			break;

			case EventType.MouseUp:
				if (GUIUtility.hotControl == controlID) { GUIUtility.hotControl = 0; }
				// A release inside the bounds rolls the state; a release outside only frees the
				// control.
				if (isHover && bounds.Contains(Event.current.mousePosition)) { state = RollSortState(state, clearSortingButtons); }
			break;
		}

		return state;
	}
    
    /// <summary>
    /// Calls clearSortingButtons first so the caller can reset other columns. Since state is a
    /// local copy, it still rolls from its passed value: Off to Ascending, Ascending to Descending,
    /// and Descending back to Ascending, never returning to Off.
    /// </summary>
    protected SortState RollSortState(SortState state, System.Action clearSortingButtons)
    {
        clearSortingButtons();
        
        switch (state)
        {
            case SortState.Off: state = SortState.Ascending; break;
            case SortState.Ascending: state = SortState.Descending; break;
            case SortState.Descending: state = SortState.Ascending; break;            
        }

        return state;
    }
		
	/// <summary>
	/// Expects progress from 0 to 1. A 200-wide rect at 0.25 draws 50 pixels bright green and the
	/// remaining 150 dark green.
	/// </summary>
	public void DrawProgressbar(Rect rect, float progress)
	{	
		float pixelWidth = rect.width * progress;		
		DrawQuad(new Rect(rect.x, rect.y, pixelWidth, rect.height), brightGreen);
		DrawQuad(new Rect(rect.x + pixelWidth, rect.y, rect.width - pixelWidth, rect.height), darkGreen);
	}

	/// <summary>
	/// Draws the text four times in outColor, shifted left, right, up and down by outlineWidth,
	/// then once at the original spot in the style's own color. The style is edited in place and
	/// its normal text color restored afterwards. GUI.color ends as white regardless of its earlier
	/// value.
	/// </summary>
	public static void DrawTextWithOutline(Rect position, string text, GUIStyle style, Color outColor, int outlineWidth)
	{	
		Color regularColor = style.normal.textColor;
		
		style.normal.textColor = outColor;
		GUI.color = outColor;
		
		position.x -= outlineWidth;
		GUI.Label(position, text, style);
		position.x += 2 * outlineWidth;
		GUI.Label(position, text, style);
		position.x -= outlineWidth;
		
		position.y -= outlineWidth;
		GUI.Label(position, text, style);
		position.y += 2 * outlineWidth;
		GUI.Label(position, text, style);
		position.y -= outlineWidth;
		
		style.normal.textColor = regularColor;
		GUI.color = Color.white;
		GUI.Label(position, text, style);
	}
	
	/// <summary>
	/// Looks up the displayed text under textGroupID plus .displayname, and keeps the group id as
	/// the tooltip.
	/// </summary>
	protected GUIContent GetLabelContent(string textGroupID)
	{
		return new GUIContent(Texts.GetText(textGroupID + ".displayname"), null, textGroupID);
	}
    
    /// <summary>
    /// Empty content whose tooltip is the group id, for controls whose look comes from an image or
    /// style.
    /// </summary>
    protected GUIContent GetTooltipContent(string textGroupID)
	{
		return new GUIContent(null, null, textGroupID);
	}

    /// <summary>
    /// Overridable hit test; the base treats no position as over the GUI.
    /// </summary>
    public virtual bool IsPositionOverGUI(Vector2 position)
    {
        return false;
    }
    
    /// <summary>
    /// Repeat button, keyed by ID, that tells a tap from a hold. On the first pass it is held, it
    /// arms a 0.5-second delay and returns false. While held, the delay counts down once per frame
    /// on Repaint; each time it reaches zero the button returns true and rearms with tickSpeed. On
    /// the first Repaint after release it returns true only if it never fired, so a short tap
    /// counts as one click. With tickSpeed 0.1, holding for 0.8 seconds fires near 0.5, 0.6, 0.7
    /// and 0.8, and the release returns false.
    /// </summary>
    protected bool GoodRepeatButton(string ID, Rect rect, GUIContent _GUIContent, GUIStyle _GUIStyle, float tickSpeed)
    {
        RepeatButtonData rbData = GetRBData(ID);

        if(GUI.RepeatButton(rect, _GUIContent, _GUIStyle))
        {
            if( !rbData.pressed)
            {
                rbData.pressed = true;
                rbData.counter = 0.5f;  // Delay before first repeat
                rbData.fired = false;                                
                return false;
            }
            else
            {
                if( Event.current.type == EventType.Repaint )
                    rbData.counter -= Time.deltaTime;
                    
                if(rbData.counter <= 0)
                {
                    rbData.counter = tickSpeed;
                    rbData.fired = true;
                    return true;
                }
            }
        }
        else
        {   
            if( Event.current.type == EventType.Repaint )
            {
                bool clicked = false;
                if(rbData.pressed && !rbData.fired)
                {   
                    clicked = true;
                }
                rbData.pressed = false;
                return clicked;
            }
        }
        return false;
    }  
    
    /// <summary>
    /// Layout version of the same tap-or-hold logic, with the button placed by GUILayout.
    /// </summary>
    protected bool GoodRepeatButton(string ID, GUIContent _GUIContent, float tickSpeed, GUIStyle _GUIStyle, params GUILayoutOption[] options)
    {
        RepeatButtonData rbData = GetRBData(ID);

        if(GUILayout.RepeatButton(_GUIContent, _GUIStyle, options))
        {
            if( !rbData.pressed)
            {
                rbData.pressed = true;
                rbData.counter = 0.5f;  // Delay before first repeat
                rbData.fired = false;                                
                return false;
            }
            else
            {
                if( Event.current.type == EventType.Repaint )
                    rbData.counter -= Time.deltaTime;
                    
                if(rbData.counter <= 0)
                {
                    rbData.counter = tickSpeed;
                    rbData.fired = true;
                    return true;
                }
            }
        }
        else
        {   
            if( Event.current.type == EventType.Repaint )
            {
                bool clicked = false;
                if(rbData.pressed && !rbData.fired)
                {   
                    clicked = true;
                }
                rbData.pressed = false;
                return clicked;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Entries are created on first use and never removed, so each button needs a unique ID to keep
    /// its own press state.
    /// </summary>
    private RepeatButtonData GetRBData(string key)
    {
        if(!repeatButtons.ContainsKey(key))
        {            
            repeatButtons.Add(key, new RepeatButtonData());
        }
        return repeatButtons[key];
    }
    
    /// <summary>
    /// Opens a message dialog, drawn by DrawMessageDialog at DefaultMessagePosition under the given
    /// window id. Only one dialog state exists, so this replaces any open dialog. dialogCallback
    /// receives true for Yes or OK and false for No or Cancel.
    /// </summary>
    public void OpenMessageDialog(int windowId, string text, DialogType type = DialogType.OkMessage, Action<bool> dialogCallback = null)
    {
        this.windowId = windowId;
        showDialog = true;
        this.messageText = text;
        this.dialogCallback = dialogCallback;
        dialogType = type;
        getPosition = DefaultMessagePosition;

		if(type == DialogType.TimedMessage)
		{
			// Timed messages stay at least 5 seconds, or one second per 15 characters when longer:
			// 30 characters give 5 seconds and 150 give 10.
			killTimer = Mathf.Max(5f, text.Length / 15f);
		}
    }
    
    /// <summary>
    /// Centres an 885x481 reference box, using its scaled size for the offset.
    /// </summary>
    public Rect DefaultMessagePosition()
    {
        return new Rect(Screen.width / 2 - ScaledSize(885) / 2, Screen.height / 2 - ScaledSize(481) / 2, 885, 481);
    }
    
    /// <summary>
    /// Opens a dialog drawn by the caller's renderer instead of DrawMessageDialog. Nothing here
    /// hides it except CloseDialog or opening another dialog.
    /// </summary>
    public void OpenGenericDialog(int windowId, PositionProvider positionProvider, GUI.WindowFunction renderer) 
	{
        this.windowId = windowId;
        showDialog = true;
        dialogType = DialogType.Generic;
        getPosition = positionProvider;
        genericDialogRenderer = renderer;
    }

    /// <summary>
    /// Opens the custom color picker under the CUSTOMCOLORPICKER id, starting from current at full
    /// brightness with no wheel marker. The brightness strip texture is recreated at 32x377 and
    /// only filled on the first opaque wheel click. dialogCallback is called without a null check,
    /// so it must be supplied.
    /// </summary>
    public void OpenCustomColorDialog(Color current, PositionProvider positionProvider, Action<Color> dialogCallback)
    {
        windowId = CUSTOMCOLORPICKER;
        showDialog = true;
        this.colorDialogCallback = dialogCallback;
        dialogType = DialogType.CustomColorPicker;        
        currentColor = current;
        originalColor = current;
        getPosition = positionProvider;
        circleColor = Color.white;
        brightness = 1;
        wheelSelection = new Rect();
        brightnessTex = new Texture2D(32, 377);
    }

    /// <summary>
    /// Closes only when windowId matches the open dialog, unless forceCloseAll is set. The
    /// callbacks and position provider are dropped along with the visibility flag.
    /// </summary>
    public void CloseDialog(int windowId, bool forceCloseAll = false)
    {
        if(forceCloseAll || this.windowId == windowId)
        {
            showDialog = false;
            isMouseOverGUI = false;
            dialogCallback = null;
            passwordDialogCallback = null;
            getPosition = null;
            colorDialogCallback = null;
        }
    }
    
    /// <summary>
    /// Lays out in reference units. The text is measured at the scaled 670 width and unscaled back,
    /// and the box is that height plus 300, plus 100 more for input fields. Text measuring 120
    /// units gives a 420-unit box with buttons at 280. Every button hides the dialog before its
    /// callback runs, so a callback that opens a new dialog leaves it shown.
    /// </summary>
    public void DrawMessageDialog(string text, DialogType type, int windowID)
    {
        GUIStyle textStyle = GetScaledTextStyle("LabelBrightCenter", 50, TextAnchor.MiddleCenter, true, false);
        
        float textHeight = UnScaledSize(textStyle.CalcHeight(new GUIContent(text), ScaledSize(670)));
        
        float height = textHeight + 300f;
        
        if(type == DialogType.PlainTextInput || type == DialogType.PasswordInput)
        {
            height += 100;
        } 
        
        Rect windowRect = ScaledSubRect(0, 0, 885, height);
        isMouseOverGUI = windowRect.Contains(Event.current.mousePosition);
        
        GUI.Box(windowRect, GUIContent.none);
        GUI.Box(windowRect, GUIContent.none);
        GUI.Label(ScaledSubRect(110, 100, 670, textHeight), text, textStyle);
        
        if(type == DialogType.PasswordInput)
        {
            // The typed text is kept in input across passes and handed to passwordDialogCallback
            // on Done.
            input = GUI.PasswordField(ScaledSubRect(240, 120f + textHeight, 400, 55), input, '*', GetScaledTextStyle("textfield", 50));
        }
        
        if(type == DialogType.PlainTextInput)
        {
            input = GUI.TextField(ScaledSubRect(240, 120f + textHeight, 400, 55), input, GetScaledTextStyle("textfield", 50));
        }

        if(type == DialogType.YesNoMessage)
        {
            if(GUI.Button(ScaledSubRect(480, height - 140f, 198, 64), "Yes", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Done pressed");
                showDialog = false;
                if(dialogCallback != null)
                {
                    dialogCallback(true);
                }
            }

            if(GUI.Button(ScaledSubRect(225, height - 140f, 198, 64), "No", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Cancel pressed");
                showDialog = false;
                if(dialogCallback != null)
                {
                    dialogCallback(false);
                }
            }
        }
        else if(type == DialogType.BlockingCancelOnlyMessage)
        {
            // BlockingCancelOnlyMessage and CancelOnlyMessage draw and act alike here: one centred
            // Cancel button that reports false.
            if(GUI.Button(ScaledSubRect(343, height - 140f, 198, 64), "Cancel", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Cancel pressed");
                showDialog = false;
                if(dialogCallback != null)
                {
                    dialogCallback(false);
                }
            }
        }
        else if(type == DialogType.CancelOnlyMessage)
        {
            if(GUI.Button(ScaledSubRect(343, height - 140f, 198, 64), "Cancel", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Cancel pressed");
                showDialog = false;
                if(dialogCallback != null)
                {
                    dialogCallback(false);
                }
            }
        }
		else if(type == DialogType.OkMessage || type == DialogType.TimedMessage)
		{
			// The countdown runs only on Repaint, once per frame, and hides the dialog without
			// calling the callback.
			if (type == DialogType.TimedMessage && Event.current.type == EventType.Repaint)
			{
				killTimer -= Time.deltaTime;
				if(killTimer <= 0f)
				{
					showDialog = false;					
				}
			}

			if(GUI.Button(ScaledSubRect(343, height - 140f, 198, 64), "OK", GetScaledTextStyle("button", 50)))
			{
				Debug.Log("[" + windowID + "]Done pressed");
				showDialog = false;
				if(dialogCallback != null)
				{
					dialogCallback(true);
				}
			}
		}
        else if(type == DialogType.PlainTextInput || type == DialogType.PasswordInput)
        {           
            // Input dialogs report through passwordDialogCallback, with the text on Done and null
            // on Cancel.
            if(GUI.Button(ScaledSubRect(480, height - 140f, 198, 64), "Done", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Done pressed");
                showDialog = false;
                if(passwordDialogCallback != null)
                {
                    passwordDialogCallback(true, input);
                }
            }

            if(GUI.Button(ScaledSubRect(225, height - 140f, 198, 64), "Cancel", GetScaledTextStyle("button", 50)))
            {
                Debug.Log("[" + windowID + "]Cancel pressed");
                showDialog = false;
                if(passwordDialogCallback != null)
                {
                    passwordDialogCallback(false, null);
                }
            }
        }                
    }
    
    /// <summary>
    /// Draws the wheel, brightness strip, preview swatch and hex field in a 713x507 reference box.
    /// Wheel and brightness clicks report the live color at once so the caller can preview it. Done
    /// reports currentColor, while Cancel and Escape report originalColor, and each of these hides
    /// the dialog.
    /// </summary>
    private void DrawCustomColorPicker()
    {
        bool recalcWheelSelection = false;

        DrawQuad(ScaledSubRect(64, 58, 377, 377), Color.black);
        Rect wheelRect = ScaledSubRect(64, 58, 377, 377);
        
        GUI.Box(ScaledSubRect(0, 0, 713, 507), GUIContent.none);        
        GUI.Box(ScaledSubRect(0, 0, 713, 507), GUIContent.none);
        isMouseOverGUI = ScaledSubRect(0, 0, 713, 507).Contains(Event.current.mousePosition);
        
        GUIStyle colorWheel = workingSkin.GetStyle("ColorPickerCustomWheel");

        GUI.Label(wheelRect, GUIContent.none, colorWheel);     
        Rect brightnessRect = ScaledSubRect(471, 57, 32, 377);
        GUI.DrawTexture(brightnessRect, brightnessTex, ScaleMode.ScaleToFit);

        if(GUI.Button(wheelRect, GUIContent.none, GUIStyle.none))
        {
            float playerclickx = Event.current.mousePosition.x - wheelRect.x;
            float playerclicky = Event.current.mousePosition.y - wheelRect.y;

            // The 377-unit wheel maps to 720 texture pixels, and y is flipped because texture rows
            // count from the bottom. A click at the wheel's centre, 188.5 units in, samples pixel
            // (360, height - 360).
            int x = (int)((playerclickx/ScaledSize(377)) * 720);
            int y = (int)((playerclicky / ScaledSize(377)) * 720);
                        
            circleColor = colorWheel.normal.background.GetPixel(x, colorWheel.normal.background.height - y);
            // Clicks on transparent pixels outside the painted wheel change nothing.
            if (circleColor.a > 0)
            {
                currentColor = Color.Lerp (Color.black, circleColor, brightness);
                int selectionSize = (int) ScaledSize(26);
                wheelSelection = new Rect(Event.current.mousePosition.x - (selectionSize / 2), Event.current.mousePosition.y - (selectionSize / 2), selectionSize, selectionSize);
                Color[] pixels = new Color[32];
                // Fills the strip bottom-up, from black at row 0 to the full wheel color at row
                // 376.
                for(int i = 0; i < 377; i++)  {
                    Color c = Color.Lerp (Color.black, circleColor, (float)i / 377f);                
                    for(int j = 0; j < 32; j++) {
                        pixels[j] = c;
                    }
                    brightnessTex.SetPixels(0, i, 32, 1, pixels);
                    brightnessTex.Apply();
                }
                pixels = null;

                //callback
                recalcWheelSelection = true;                
            }
        }

        // An empty rect means no marker; typing a new hex value clears it.
        if(wheelSelection != new Rect())
        {
            GUI.Label(wheelSelection, GUIContent.none, workingSkin.GetStyle("ColorPickerCustomWheelSelection"));
        }
        
        if(GUI.Button(brightnessRect, GUIContent.none, GUIStyle.none))
        {
            float playerclicky = Event.current.mousePosition.y - brightnessRect.y;
            
            // The top of the strip is full brightness and the bottom is black; a click a quarter
            // of the way down gives 0.75.
            brightness = 1 - (playerclicky / ScaledSize(377));
            currentColor = Color.Lerp(Color.black, circleColor, brightness);
            recalcWheelSelection = true;            
        }
        
        // The marker rides the strip at (1 - brightness) * 377 units below its top.
        GUI.Label(ScaledSubRect(brightnessRect, -16, -10 + ((1f - brightness) * 377), 64, 21), GUIContent.none, workingSkin.GetStyle("ColorPickerCustomBrightnessSelection"));
        
        DrawQuad(ScaledSubRect(546, 61, 97, 97), currentColor);
                
        string hex = Utilities.ColorToHex(currentColor);
        string newHex = GUI.TextField(ScaledSubRect(540, 246, 110, 35), hex, GetScaledTextStyle("textarea", 30));
        
        if(hex != newHex)
        {
            // A changed hex string is parsed with currentColor as the fallback. circleColor and
            // brightness stay as they were, so the next brightness click recomputes from the last
            // wheel sample.
            currentColor = Utilities.HexToColor(newHex, currentColor);
            wheelSelection = new Rect();
        }
                       
        if(GUI.Button(ScaledSubRect(534, 380, 122, 64), "Done"))
        {            
            showDialog = false;
            colorDialogCallback(currentColor);
        }
        
        if(GUI.Button(ScaledSubRect(534, 316, 122, 64), "Cancel"))
        {
            showDialog = false;
            colorDialogCallback(originalColor);
        }

        if(Event.current.keyCode == KeyCode.Escape)
        {            
            showDialog = false;
            colorDialogCallback(originalColor);
        }

        // Reports wheel and brightness changes immediately, so the caller can apply the color live
        // before Done or Cancel.
        if(recalcWheelSelection)
        {
            colorDialogCallback(currentColor);
        }
    }
}
