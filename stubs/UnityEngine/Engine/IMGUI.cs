// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, GUIUtility, Event ...).
// A stand-in, not the engine: nothing is drawn, and fields return the value passed in. A button, toggle or grid
// cell is clicked only where a test pressed its label (GUI.Press). The current event is a Repaint event with the
// mouse where Input puts it (the bottom-left corner), except in the OnGUI passes that the frame loop makes for
// the keys and mouse buttons that a test pressed or released (Input.Press, Input.Release).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { ScaleToFit = 2 }
	public enum FontStyle { Normal = 0, Bold = 1 }
	public enum FocusType { Passive = 2 }

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12,
		[Obsolete] keyDown = 4,
		[Obsolete] repaint = 7
	}

	public sealed partial class Event
	{
		// The mouse stays where Input.mousePosition puts it, the bottom-left corner of the screen: in GUI
		// coordinates, which run down from the top, (0, Screen.height).
		private static Event s_current = new Event { type = EventType.Repaint, mousePosition = new Vector2(0f, Screen.height) };
		/// <summary>
		/// This stub always returns an event, even outside OnGUI. In Unity, Event.current is null
		/// outside OnGUI calls.
		/// </summary>
		public static Event current { get { return s_current; } }

		// The frame loop makes each key or mouse button that went down or up this frame the current event of
		// one OnGUI pass; key None makes the Repaint event of the last pass. Modifiers follow the held keys.
		internal static void Begin(KeyCode key, bool down)
		{
			bool mouse = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse0 + 6;
			EventType type = key == KeyCode.None ? EventType.Repaint : mouse ? (down ? EventType.MouseDown : EventType.MouseUp) : (down ? EventType.KeyDown : EventType.KeyUp);
			s_current = new Event
			{
				type = type, keyCode = mouse ? KeyCode.None : key, button = mouse ? key - KeyCode.Mouse0 : 0,
				mousePosition = new Vector2(0f, Screen.height),
				shift = Input.Held(KeyCode.LeftShift, KeyCode.RightShift),
				control = Input.Held(KeyCode.LeftControl, KeyCode.RightControl),
				alt = Input.Held(KeyCode.LeftAlt, KeyCode.RightAlt)
			};
		}

		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public char character { get; set; }
		public bool shift { get; set; }
		public bool control { get; set; }
		public bool alt { get; set; }

		/// <summary>
		/// In this stub the control ID is ignored and the event's own type comes back. Unity gives
		/// EventType.Ignore for mouse and key events that belong to another control while a control
		/// is hot or holds keyboard focus.
		/// </summary>
		public EventType GetTypeForControl(int controlID) { return type; }

		// Repaint and Layout events can't be used up, as in Unity.
		public void Use()
		{
			if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used;
		}
	}

	[Serializable]
	public partial class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	[Serializable]
	public partial class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
		internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
	}

	[Serializable]
	public sealed partial class GUIStyle
	{
		private static readonly GUIStyle s_none = new GUIStyle { name = "StyleNone" };
		public static GUIStyle none { get { return s_none; } }

		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState focused { get; set; } = new GUIStyleState();
		public GUIStyleState onNormal { get; set; } = new GUIStyleState();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();
		public RectOffset border { get; set; } = new RectOffset();
		public RectOffset overflow { get; set; } = new RectOffset();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public float fixedWidth { get; set; }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
			onNormal = other.onNormal.Copy();
			padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy(); overflow = other.overflow.Copy();
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
			fixedWidth = other.fixedWidth;
		}

		// No font is loaded: text is measured as if each character were half the font size wide and each line
		// 1.2 font sizes high (font size 0 counts as 13, Unity's default).
		private float Size { get { return fontSize > 0 ? fontSize : 13f; } }

		private float LineHeight { get { return (float)Math.Ceiling(Size * 1.2f); } }

		private string[] Lines(GUIContent content)
		{
			string text = content == null || content.text == null ? "" : content.text;
			return text.Split('\n');
		}

		public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }

		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0f;
			string[] lines = Lines(content);
			foreach (string l in lines) w = Math.Max(w, (float)Math.Ceiling(l.Length * Size * 0.5f));
			float h = lines.Length * LineHeight;
			if (content != null && content.image != null) { w += content.image.width; h = Math.Max(h, content.image.height); }
			return new Vector2(fixedWidth > 0f ? fixedWidth : w + padding.horizontal, h + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			float inner = Math.Max(1f, width - padding.horizontal);
			float charW = Size * 0.5f;
			int lines = 0;
			foreach (string l in Lines(content))
				lines += wordWrap ? Math.Max(1, (int)Math.Ceiling(l.Length * charW / inner)) : 1;
			return lines * LineHeight + padding.vertical;
		}
	}

	[Serializable]
	public partial class GUIContent
	{
		private static readonly GUIContent s_none = new GUIContent("");
		public static GUIContent none { get { return s_none; } }

		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";

		public GUIContent(string text) : this(text, null, "") { }
		public GUIContent(Texture image) : this("", image, "") { }
		public GUIContent(string text, Texture image) : this(text, image, "") { }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
	}

	public sealed partial class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
		public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
		public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		// A built-in style that the code finds only by name.
		private GUIStyle verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };
		public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		private IEnumerable<GUIStyle> All()
		{
			yield return box; yield return button; yield return label; yield return textArea; yield return toggle;
			yield return window; yield return verticalScrollbar; yield return verticalScrollbarThumb; yield return scrollView;
			foreach (GUIStyle s in customStyles) yield return s;
		}

		// Names are compared ignoring case, as in Unity.
		public GUIStyle FindStyle(string styleName)
		{
			if (styleName == null) return null;
			foreach (GUIStyle s in All())
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}

		private readonly HashSet<string> warned = new HashSet<string>();

		// A missing style gives GUIStyle.none with a warning, as in Unity (here once per name).
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			if (s != null) return s;
			if (warned.Add(styleName ?? "")) Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return GUIStyle.none;
		}
	}

	public sealed partial class GUILayoutOption
	{
		internal readonly int kind;
		internal readonly object value;
		internal GUILayoutOption(int kind, object value) { this.kind = kind; this.value = value; }
	}

	public partial struct TextGenerationSettings
	{
		public int fontSize;
		public float lineSpacing;
		public float scaleFactor;
		public bool generateOutOfBounds;
		public Vector2 generationExtents;
	}

	// No font is loaded: text is measured as GUIStyle measures it (characters half the font size wide, lines
	// 1.2 font sizes high), wrapped to the width of generationExtents.
	public partial class TextGenerator
	{
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			float size = settings.fontSize > 0 ? settings.fontSize : 14f;
			float charW = size * 0.5f, width = settings.generationExtents.x;
			int lines = 0;
			foreach (string l in (str ?? "").Split('\n'))
				lines += width > 0f ? Math.Max(1, (int)Math.Ceiling(l.Length * charW / width)) : 1;
			float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
			return lines * size * 1.2f * spacing;
		}
	}

	public partial class TextEditor
	{
		/// <summary>
		/// Does nothing here, unlike Unity, where it selects all of the editor's text.
		/// </summary>
		public void SelectAll() { }
	}

	public static partial class GUIUtility
	{
		private static readonly Dictionary<KeyValuePair<Type, int>, object> states = new Dictionary<KeyValuePair<Type, int>, object>();
		private static int nextControlID = 1;

		public static int keyboardControl { get; set; }
		public static int hotControl { get; set; }

		/// <summary>
		/// This stub ignores the hint and focus type, and its counter is never reset, so the same
		/// control gets a new ID on every call and every pass. Unity restarts the numbering each
		/// OnGUI pass, so a control keeps its ID from one event to the next as long as the controls
		/// come in the same order. As a result, a state object from GetStateObject is found again
		/// here only through the ID it was first given.
		/// </summary>
		public static int GetControlID(int hint, FocusType focus) { return nextControlID++; }

		public static object GetStateObject(Type t, int controlID)
		{
			object o;
			KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(t, controlID);
			if (!states.TryGetValue(key, out o) || o.GetType() != t)
			{
				o = Activator.CreateInstance(t);
				states[key] = o;
			}
			return o;
		}

		/// <summary>
		/// The point comes back unchanged in this stub. Unity maps it through GUI.matrix and the
		/// offsets of the enclosing groups.
		/// </summary>
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint; }
	}

	public static partial class GUILayoutUtility
	{
		// What Unity gives while laying out: a placeholder rectangle.
		public static Rect GetLastRect() { return new Rect(0f, 0f, 1f, 1f); }
	}

	public partial class GUI
	{
		public delegate void WindowFunction(int id);

		private static GUISkin s_skin;
		private static string focusedControl = "";
		private static readonly List<string> s_pressed = new List<string>();

		// What a test does in a user's place: the next enabled button, toggle or grid cell drawn with this label
		// (text or GUIContent text; for a control that shows only a picture, the picture's name) is clicked, once.
		public static void Press(string label) { s_pressed.Add(label); }

		internal static bool Pressed(string label) { return enabled && s_pressed.Remove(label); }
		internal static bool Pressed(Texture image) { return image != null && image.name.Length > 0 && Pressed(image.name); }
		internal static bool Pressed(GUIContent content) { return content != null && (string.IsNullOrEmpty(content.text) ? Pressed(content.image) : Pressed(content.text)); }
		internal static void ClearPresses() { s_pressed.Clear(); }

		internal static int Pick(int selected, string[] texts)
		{
			for (int i = 0; i < texts.Length; i++) if (Pressed(texts[i])) return i;
			return selected;
		}

		public static GUISkin skin
		{
			// Unity gives its built-in skin here. This stub creates an empty GUISkin on first use,
			// whose styles carry only names, with no backgrounds, fonts or offsets.
			get { if (s_skin == null) s_skin = ScriptableObject.CreateInstance<GUISkin>(); return s_skin; }
			set { s_skin = value; }
		}

		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static int depth { get; set; }

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, Texture image, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }

		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return Pressed(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(text); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Pressed(content); }

		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return Pressed(content); }

		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Pressed(content) != value; }

		public static string TextField(Rect position, string text, GUIStyle style) { return text; }

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return password; }

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return Pick(selected, texts); }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }

		// As in Unity, the window's function is called to lay out its contents (nothing is drawn).
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) { func(id); return clientRect; }
		public static void BringWindowToFront(int windowID) { }

		// Focus is held by name: the control named last in FocusControl is the focused one.
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { focusedControl = name ?? ""; }
		public static string GetNameOfFocusedControl() { return focusedControl; }
	}

	public partial class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(0, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(1, height); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(2, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(3, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(4, expand); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(5, expand); }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(text); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(content); }

		public static bool RepeatButton(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(content); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Pressed(text) != value; }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUI.Pressed(content) != value; }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(text) != value; }
		public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(image) != value; }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed(content) != value; }

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }

		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return text; }

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return GUI.Pick(selected, texts); }
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pick(selected, texts); }

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }

		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) { }
		public static void EndArea() { }
	}
}
