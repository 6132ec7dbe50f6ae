// Stand-in for the Unity engine's runtime services: coroutine handles and yield instructions, Time (a fixed
// 1/60 s frame), Application (data folders under GAME_DATA_DIR), PlayerPrefs (kept in a file), Debug (to the
// console), Resources (what the start registers) and Random. A stand-in, not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal const int WaitFrame = 0, WaitTime = 1, WaitEndOfFrame = 2, WaitChild = 4, WaitAsync = 5;
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal int m_wait;
		internal int m_yieldFrame;
		internal float m_resumeTime;
		internal Coroutine m_child;
		internal bool m_childOwned;
		internal AsyncOperation m_async;
		internal readonly List<Coroutine> m_parents = new List<Coroutine>();

		internal Coroutine() { }
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float m_waitTime;
		private float m_until = -1f;

		public WaitForSecondsRealtime(float time) { m_waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0f) m_until = Time.realtimeSinceStartup + m_waitTime;
				if (Time.realtimeSinceStartup < m_until) return true;
				m_until = -1f;
				return false;
			}
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		private bool m_allowSceneActivation = true;

		public bool isDone { get { return m_isDone; } }
		public float progress { get { return m_progress; } }
		public bool allowSceneActivation { get { return m_allowSceneActivation; } set { m_allowSceneActivation = value; } }

		internal void Complete() { m_progress = 1f; m_isDone = true; }
	}

	public static partial class Time
	{
		/// <summary>
		/// Every frame advances the clock by exactly this step, however long the frame took and
		/// whatever targetFrameRate holds, where Unity measures the time that really passed.
		/// </summary>
		private const float FrameSeconds = 1f / 60f;
		private static float s_fixedTime;
		private static float s_savedDelta;
		private static float s_levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This is simulated like the game clock: it counts frames at 1/60 s each and stands still
		/// within a frame, unlike Unity, which reads the real clock. So WaitForSecondsRealtime also
		/// waits in frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
		public static int frameCount { get; private set; }
		internal static float fixedDeltaTime = 0.02f;

		private static float s_timeScale = 1f;
		public static float timeScale
		{
			get { return s_timeScale; }
			set { if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. The value must be between 0.0 and 100."); return; } s_timeScale = value; }
		}

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = FrameSeconds;
			unscaledTime += FrameSeconds;
			deltaTime = FrameSeconds * s_timeScale;
			time += deltaTime;
		}

		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || s_fixedTime + fixedDeltaTime > time + 1e-5f) return false;
			if (s_savedDelta < 0f) s_savedDelta = deltaTime;
			s_fixedTime += fixedDeltaTime;
			deltaTime = fixedDeltaTime;
			return true;
		}

		internal static void EndFixed()
		{
			if (s_savedDelta >= 0f) deltaTime = s_savedDelta;
			s_savedDelta = -1f;
		}

		internal static void LevelLoaded() { s_levelLoadTime = time; }

		internal static void ResetClock()
		{
			frameCount = 0;
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
			s_fixedTime = s_levelLoadTime = 0f;
			s_savedDelta = -1f;
			s_timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static partial class Application
	{
		private static string s_root;

		private static string Root
		{
			get
			{
				if (s_root == null)
				{
					string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					s_root = string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "game-data") : dir;
				}
				return s_root;
			}
		}

		private static string Folder(string sub)
		{
			string p = Path.Combine(Root, sub);
			Directory.CreateDirectory(p);
			return p.Replace('\\', '/');
		}

		public static string dataPath { get { return Folder("Data"); } }
		public static string persistentDataPath { get { return Folder("Persistent"); } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// This is always true here, even without focus, where Unity reports whether the player
		/// window has focus.
		/// </summary>
		public static bool isFocused { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static void Quit() { EngineLoop.RequestQuit(); }
		/// <summary>
		/// This does nothing in this stub, where Unity opens the URL with the system's default
		/// handler.
		/// </summary>
		public static void OpenURL(string url) { }

		public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return SceneManagement.SceneManager.LoadSceneAsync(levelName); }
	}

	public static partial class PlayerPrefs
	{
		private static Dictionary<string, object> s_values;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		private static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, object>();
				string path = FilePath;
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						string[] parts = line.Split('\t');
						if (parts.Length != 3) continue;
						string key = Unescape(parts[1]), value = Unescape(parts[2]);
						int i; float f;
						if (parts[0] == "i" && int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i)) s_values[key] = i;
						else if (parts[0] == "f" && float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) s_values[key] = f;
						else if (parts[0] == "s") s_values[key] = value;
					}
				}
				return s_values;
			}
		}

		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		private static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		internal static void SaveOnQuit() { if (s_values != null) Save(); }

		public static void Save()
		{
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> e in Values)
			{
				string type = e.Value is int ? "i" : e.Value is float ? "f" : "s";
				string value = e.Value is float ? ((float)e.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(e.Value, System.Globalization.CultureInfo.InvariantCulture);
				b.Append(type).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, b.ToString());
		}
	}

	public static partial class Debug
	{
		/// <summary>
		/// This is always false here, while Unity gives true in development builds and in the
		/// Editor.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static partial class Resources
	{
		private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		// The start and the tests register what Unity would find under Assets/**/Resources. A GameObject
		// registered here becomes a prefab asset: it leaves the scene (no life cycle, not found by the Find
		// calls, kept across scene loads) and Instantiate makes live copies of it. Register it before adding
		// its components so that no Awake runs on the asset itself.
		public static void Register(string path, Object asset)
		{
			path = Normalize(path);
			if (!asset) { s_assets.Remove(path); return; }
			GameObject go = asset as GameObject;
			if ((object)go == null && asset is Component) go = ((Component)asset).m_gameObject;
			if ((object)go != null) EngineLoop.MakeAsset(go);
			Object old;
			s_assets.TryGetValue(path, out old);
			s_assets[path] = asset;
			GameObject oldGo = old as GameObject;
			if ((object)oldGo == null && old is Component) oldGo = ((Component)old).m_gameObject;
			if ((object)oldGo != null && (object)oldGo != go && !Holds(oldGo)) EngineLoop.ForgetAsset(oldGo);
		}

		private static bool Holds(GameObject go)
		{
			foreach (Object a in s_assets.Values)
				if ((object)a == go || (a is Component && (object)((Component)a).m_gameObject == go)) return true;
			return false;
		}

		private static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		private static Object As(Object asset, Type type)
		{
			if (!asset) return null;
			if (type.IsInstanceOfType(asset)) return asset;
			GameObject go = asset as GameObject;
			if ((object)go == null && asset is Component) go = ((Component)asset).m_gameObject;
			if ((object)go == null) return null;
			if (type == typeof(GameObject)) return go;
			return typeof(Component).IsAssignableFrom(type) || type.IsInterface ? go.GetComponent(type) : null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			return s_assets.TryGetValue(Normalize(path), out asset) ? As(asset, systemTypeInstance) : null;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = Normalize(path);
			List<string> keys = new List<string>(s_assets.Keys);
			keys.Sort(StringComparer.Ordinal);
			List<T> found = new List<T>();
			foreach (string k in keys)
			{
				if (folder.Length > 0 && k != folder && !k.StartsWith(folder + "/", StringComparison.Ordinal)) continue;
				T t = As(s_assets[k], typeof(T)) as T;
				if ((object)t != null) found.Add(t);
			}
			return found.ToArray();
		}

		/// <summary>
		/// This frees nothing in this stub, where Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets()
		{
			// The operation is already done when it returns, where Unity unloads in the background
			// and finishes on a later frame.
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	public static partial class Random
	{
		private static System.Random s_random = new System.Random();

		private static float Value() { return (float)s_random.Next(0, 16777217) / 16777216f; }

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (maxExclusive > minInclusive) return minInclusive + (int)(s_random.NextDouble() * ((long)maxExclusive - minInclusive));
			return maxExclusive + 1 + (int)(s_random.NextDouble() * ((long)minInclusive - maxExclusive));
		}

		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * Value(); }

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * (float)Math.PI);
				float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(Value(), 1.0 / 3.0); } }

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, 2f * (float)Math.PI), r = (float)Math.Sqrt(Value());
				return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
			}
		}

		public static Quaternion rotation
		{
			get
			{
				double u1 = s_random.NextDouble(), u2 = s_random.NextDouble() * 2 * Math.PI, u3 = s_random.NextDouble() * 2 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
