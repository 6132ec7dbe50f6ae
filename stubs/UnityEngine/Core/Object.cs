// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform) and its frame loop. A stand-in, not the engine.
using System;

namespace UnityEngine
{
	public partial class Object { }
	public sealed partial class GameObject : Object { }
	public partial class Component : Object { }
	public partial class Behaviour : Component { }
	public partial class MonoBehaviour : Behaviour { }
	public partial class Transform : Component { }
	public partial class RectTransform : Transform { }
	public partial class ScriptableObject : Object { }
	public sealed partial class Coroutine : YieldInstruction { }
	public partial class YieldInstruction { }
	public sealed partial class WaitForSeconds : YieldInstruction { }
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
	public partial class AsyncOperation : YieldInstruction { }
	public static partial class Time { }
	public static partial class Application { }
	public static partial class PlayerPrefs { }
	public static partial class Debug { }
	public static partial class Resources { }
	public static partial class Random { }
}

namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager { }
	public partial struct Scene { }
	public enum LoadSceneMode { Single = 0, Additive = 1 }
}
