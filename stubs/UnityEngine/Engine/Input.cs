// Stand-in for Unity's devices: Input, KeyCode, Screen, Resolution, Cursor and Display. A stand-in, not the
// engine: no device is read, so a key or mouse button is down only where a test pressed it (Press, Release),
// no axis moves, and the screen is one fixed 1920x1080 display.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		// Mouse button n is the key KeyCode.Mouse0 + n, as in Unity's GetKey.
		private static readonly List<KeyValuePair<KeyCode, bool>> s_pending = new List<KeyValuePair<KeyCode, bool>>();
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		private static bool s_reset;

		// What a test does in a user's place: the key goes down on the next frame and is held until Release,
		// and goes up on the frame after Release.
		public static void Press(KeyCode key) { s_pending.Add(new KeyValuePair<KeyCode, bool>(key, true)); }
		public static void Release(KeyCode key) { s_pending.Add(new KeyValuePair<KeyCode, bool>(key, false)); }

		// The frame loop calls this as a frame begins: the presses and releases since the last frame take effect
		// and are returned in order (true for down), for OnGUI's events.
		internal static List<KeyValuePair<KeyCode, bool>> NextFrame()
		{
			s_down.Clear();
			s_up.Clear();
			s_reset = false;
			List<KeyValuePair<KeyCode, bool>> edges = new List<KeyValuePair<KeyCode, bool>>();
			foreach (KeyValuePair<KeyCode, bool> p in s_pending)
				if (p.Value ? s_held.Add(p.Key) : s_held.Remove(p.Key))
				{
					(p.Value ? s_down : s_up).Add(p.Key);
					edges.Add(p);
				}
			s_pending.Clear();
			return edges;
		}

		internal static void Clear()
		{
			s_pending.Clear();
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_reset = false;
		}

		internal static bool Held(KeyCode a, KeyCode b) { return s_held.Contains(a) || s_held.Contains(b); }

		public static bool GetKey(KeyCode key) { return !s_reset && s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return !s_reset && s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_reset && s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool anyKey { get { return !s_reset && s_held.Count > 0; } }
		public static bool anyKeyDown { get { return !s_reset && s_down.Count > 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		// As in Unity, every key and button reads as up for the rest of the frame.
		public static void ResetInputAxes() { s_reset = true; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, L = 108, N = 110, O = 111,
		Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122, Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, AltGr = 313,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public partial struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public sealed partial class Screen
	{
		private static int w = 1920, h = 1080, rate = 60;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = rate }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

		// The chosen size is held: width and height report it from then on.
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			w = width; h = height; fullScreen = fullscreen;
			if (preferredRefreshRate > 0) rate = preferredRefreshRate;
		}
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public enum CursorMode { Auto = 0 }

	public static partial class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public partial class Display
	{
		public static Display[] displays { get; } = { new Display() };
	}
}
