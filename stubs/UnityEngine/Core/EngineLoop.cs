// Stand-in for the Unity engine's player loop: a stand-in that drives the MonoBehaviour life cycle
// (Awake, OnEnable, Start, FixedUpdate, the physics stand-in's trigger messages, Update, LateUpdate, OnGUI, OnDisable,
// OnDestroy), coroutines and end-of-frame destruction, one fixed 1/60 s frame per Step. Stand-ins of outside libraries that answer on a
// later frame (Steamworks) run their queued answers on FrameStarting and forget their state on Resetting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static GameObject s_constructingFor;
		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
		private static readonly List<Collider> s_colliders = new List<Collider>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		private static int s_holdWake;
		private static readonly List<GameObject> s_heldWake = new List<GameObject>();
		private static int s_phase;
		private static bool s_quitRequested;
		private static bool s_focusSent;
		private const int PhaseUpdate = 1, PhaseEndOfFrame = 2, PhaseDone = 3;

		public static bool IsQuitting { get; private set; }
		internal static event Action FrameStarting;
		internal static event Action Resetting;

		// ---- registries

		internal static void RegisterGameObject(GameObject go) { s_objects.Add(go); }

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			for (int i = 0; i < s_objects.Count; i++) if (!s_objects[i].m_destroyed) yield return s_objects[i];
		}

		internal static int RootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in AllGameObjects())
			{
				if ((object)go.m_transform.m_parent != null) continue;
				if (ReferenceEquals(go.m_transform, t)) return i;
				i++;
			}
			return 0;
		}

		// The one object (firstOnly) is the newest match: an object that Destroy removes at the end of the frame
		// is still found, as in Unity, but a clone made this frame to replace it is found first.
		internal static List<Object> FindActive(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			bool wantGo = type.IsAssignableFrom(typeof(GameObject));
			List<GameObject> all = new List<GameObject>(AllGameObjects());
			if (firstOnly) all.Reverse();
			foreach (GameObject go in all)
			{
				if (!go.activeInHierarchy) continue;
				if (wantGo) found.Add(go);
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
				if (firstOnly && found.Count > 0) break;
			}
			return found;
		}

		internal static IEnumerable<GameObject> Hierarchy(GameObject root, bool includeInactive)
		{
			if (!includeInactive && !root.activeInHierarchy) yield break;
			Stack<Transform> stack = new Stack<Transform>();
			stack.Push(root.m_transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				if (!includeInactive && !t.m_gameObject.m_activeSelf) continue;
				yield return t.m_gameObject;
				for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
			}
		}

		private static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Hierarchy(root, true)) list.Add(go);
			return list;
		}

		// The enabled colliders of active objects, for the physics stand-in.
		internal static List<Collider> Colliders()
		{
			return s_colliders.FindAll(c => !c.m_destroyed && c.enabled && c.m_gameObject.activeInHierarchy);
		}

		// ---- components and activation

		internal static Component CreateComponent(GameObject go, Type type)
		{
			Component c;
			GameObject prev = s_constructingFor;
			s_constructingFor = go;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { s_constructingFor = prev; }
			c.m_gameObject = go;
			go.m_components.Add(c);
			Behaviour b = c as Behaviour;
			if ((object)b != null) s_behaviours.Add(b);
			if (c is Collider) s_colliders.Add((Collider)c);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: '" + type + "' is not a Component type"); return null; }
			if (type.IsAbstract) { Debug.LogError("AddComponent: cannot add the abstract type " + type.Name); return null; }
			if (go.m_destroyed) return null;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.m_transform is RectTransform)) return ReplaceWithRectTransform(go);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && (object)go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			Component c = CreateComponent(go, type);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && go.activeInHierarchy) Wake(go, mb);
			return c;
		}

		private static Component ReplaceWithRectTransform(GameObject go)
		{
			Transform old = go.m_transform;
			RectTransform rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
			go.m_components.Remove(rt);
			int idx = go.m_components.IndexOf(old);
			go.m_components[idx] = rt;
			rt.m_parent = old.m_parent;
			if ((object)old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
			rt.m_children = old.m_children;
			foreach (Transform ch in rt.m_children) ch.m_parent = rt;
			rt.m_localRotation = old.m_localRotation;
			rt.m_localScale = old.m_localScale;
			rt.localPosition = old.m_localPosition;
			go.m_transform = rt;
			old.m_destroyed = true;
			return rt;
		}

		private static void Wake(GameObject go, MonoBehaviour mb)
		{
			if (s_holdWake > 0) { if (!s_heldWake.Contains(go)) s_heldWake.Add(go); return; }
			if (mb.m_destroyed || !go.activeInHierarchy) return;
			if (!mb.m_awake)
			{
				mb.m_awake = true;
				Call(mb, "Awake");
			}
			if (mb.m_enabled && !mb.m_onEnableCalled && !mb.m_destroyed && go.activeInHierarchy)
			{
				mb.m_onEnableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		private static void WakeObject(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null) Wake(go, mb);
				if (!go.activeInHierarchy) return;
			}
		}

		internal static void ActiveInHierarchyChanged(GameObject root, bool now, bool childrenFirst = false)
		{
			List<GameObject> tree = Subtree(root);
			if (childrenFirst) tree.Reverse();
			foreach (GameObject go in tree)
			{
				if (now)
				{
					if (go.activeInHierarchy) WakeObject(go);
				}
				else
				{
					foreach (Component c in go.m_components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if ((object)mb == null) continue;
						StopCoroutines(mb, null);
						if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
					}
				}
			}
		}

		internal static void MakeAsset(GameObject go)
		{
			Transform root = go.m_transform;
			while ((object)root.m_parent != null) root = root.m_parent;
			GameObject r = root.m_gameObject;
			if (r.m_isAsset) return;
			bool was = r.activeInHierarchy;
			r.m_isAsset = true;
			if (was) ActiveInHierarchyChanged(r, false);
		}

		// An asset that Resources no longer holds (its path registered anew) leaves the loop's lists, so that the start's
		// prefabs, built again on each run, don't pile up; the asset itself stays as it was for whoever still holds it.
		internal static void ForgetAsset(GameObject root)
		{
			if (!root.m_isAsset) return;
			List<GameObject> all = Subtree(root);
			HashSet<GameObject> gone = new HashSet<GameObject>(all);
			s_objects.RemoveAll(gone.Contains);
			s_behaviours.RemoveAll(b => gone.Contains(b.m_gameObject));
			s_colliders.RemoveAll(c => gone.Contains(c.m_gameObject));
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			GameObject go = mb.m_gameObject;
			if ((object)go == null || mb.m_destroyed) return;
			if (mb.m_enabled)
			{
				if (go.activeInHierarchy) Wake(go, mb);
			}
			else if (mb.m_onEnableCalled)
			{
				mb.m_onEnableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void WakeScriptableObject(ScriptableObject so)
		{
			so.m_awake = true;
			Call(so, "Awake");
			Call(so, "OnEnable");
		}

		// Scene building holds Awake/OnEnable until every object of the scene exists, as Unity does.
		internal static void HoldWake() { s_holdWake++; }

		internal static void ReleaseWake()
		{
			if (--s_holdWake > 0) return;
			List<GameObject> held = new List<GameObject>(s_heldWake);
			s_heldWake.Clear();
			foreach (GameObject go in held) if (!go.m_destroyed && go.activeInHierarchy) WakeObject(go);
		}

		// ---- messages

		private static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			(Type, string, bool) key = (type, name, withArg);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 || (withArg && n == 1)) { if (found == null || (withArg && n == 1 && found.GetParameters().Length == 0)) found = m; }
				}
				if (found != null) break;
			}
			s_methods[key] = found;
			return found;
		}

		private static object Invoke(MethodInfo m, object target, object arg)
		{
			object[] args = null;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args = new object[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
			}
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		private static void Call(Object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, false);
			if (m == null) return;
			object r = Invoke(m, target, null);
			IEnumerator routine = r as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			// Any message that returns an IEnumerator runs as a coroutine here; Unity accepts that
			// form for Start but not for Awake, OnEnable, Update and the like.
			if (routine != null && (object)mb != null && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
		}

		private static void CallWithArg(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, true);
			if (m != null) Invoke(m, mb, arg);
		}

		internal static void SendToAll(string name, object arg)
		{
			foreach (MonoBehaviour mb in ReadyBehaviours(null)) if (!mb.m_destroyed && mb.m_onEnableCalled) CallWithArg(mb, name, arg);
		}

		internal static object CallByName(MonoBehaviour mb, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			return m == null ? null : Invoke(m, mb, arg);
		}

		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.m_destroyed) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, true);
				if (m == null) continue;
				received = true;
				Invoke(m, mb, value);
			}
			return received;
		}

		private static List<MonoBehaviour> ReadyBehaviours(bool? started)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Behaviour b in s_behaviours)
			{
				MonoBehaviour mb = b as MonoBehaviour;
				if ((object)mb != null && !mb.m_destroyed && mb.m_onEnableCalled && (started == null || mb.m_started == started.Value)) list.Add(mb);
			}
			return list;
		}

		private static void CallAll(string name)
		{
			foreach (MonoBehaviour mb in ReadyBehaviours(true))
				if (!mb.m_destroyed && mb.m_onEnableCalled) Call(mb, name);
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_destroyed || (object)owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_routine = routine;
			co.m_methodName = methodName;
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (!co.m_done && ReferenceEquals(co.m_owner, owner) && (match == null || match(co))) Stop(co);
		}

		private static void Stop(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
			if (co.m_child != null && co.m_childOwned && !co.m_child.m_done) Stop(co.m_child);
		}

		private static void Advance(Coroutine co)
		{
			while (!co.m_done)
			{
				co.m_wait = Coroutine.WaitFrame;
				co.m_child = null;
				co.m_childOwned = false;
				co.m_async = null;
				bool more;
				try { more = co.m_routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (co.m_done) return;
				if (!more) { Finish(co); return; }
				object y = co.m_routine.Current;
				co.m_yieldFrame = Time.frameCount;
				if (y is WaitForSeconds) { co.m_wait = Coroutine.WaitTime; co.m_resumeTime = Time.time + ((WaitForSeconds)y).m_seconds; }
				else if (y is WaitForEndOfFrame) { co.m_wait = Coroutine.WaitEndOfFrame; if (s_phase < PhaseEndOfFrame) co.m_yieldFrame--; }
				else if (y is Coroutine)
				{
					Coroutine child = (Coroutine)y;
					if (child.m_done) continue;
					co.m_wait = Coroutine.WaitChild;
					co.m_child = child;
					child.m_parents.Add(co);
				}
				else if (y is IEnumerator)
				{
					Coroutine child = StartCoroutine(co.m_owner, (IEnumerator)y, null);
					if (child == null || child.m_done) continue;
					co.m_wait = Coroutine.WaitChild;
					co.m_child = child;
					co.m_childOwned = true;
					child.m_parents.Add(co);
				}
				else if (y is AsyncOperation)
				{
					if (((AsyncOperation)y).isDone) continue;
					co.m_wait = Coroutine.WaitAsync;
					co.m_async = (AsyncOperation)y;
				}
				return;
			}
		}

		private static void Finish(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
			foreach (Coroutine parent in co.m_parents.ToArray())
				if (!parent.m_done && ReferenceEquals(parent.m_child, co)) Advance(parent);
			co.m_parents.Clear();
		}

		private static void RunCoroutines(int kind)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				bool due = false;
				switch (co.m_wait)
				{
					case Coroutine.WaitFrame: due = kind == Coroutine.WaitFrame && co.m_yieldFrame < Time.frameCount; break;
					case Coroutine.WaitTime: due = kind == Coroutine.WaitFrame && co.m_yieldFrame < Time.frameCount && Time.time >= co.m_resumeTime; break;
					case Coroutine.WaitEndOfFrame: due = kind == Coroutine.WaitEndOfFrame && co.m_yieldFrame < Time.frameCount; break;
					case Coroutine.WaitAsync: due = kind == Coroutine.WaitFrame && co.m_async.isDone; break;
				}
				if (due) Advance(co);
			}
		}

		// ---- destruction

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t <= 0f && obj.m_destroyScheduled) return;
			obj.m_destroyScheduled = true;
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if ((object)go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if ((object)c != null)
			{
				// Destroying a Transform is silently ignored here; Unity logs an error that a
				// Transform cannot be destroyed and that the GameObject should be destroyed
				// instead.
				if (c is Transform) return;
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null)
				{
					StopCoroutines(mb, null);
					if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
					if (mb.m_awake) Call(mb, "OnDestroy");
				}
				c.m_destroyed = true;
				if ((object)c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
				s_behaviours.Remove(c as Behaviour);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if ((object)so != null && so.m_awake) { Call(so, "OnDisable"); Call(so, "OnDestroy"); }
			obj.m_destroyed = true;
		}

		private static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = Subtree(root);
			foreach (GameObject go in all)
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb == null) continue;
					StopCoroutines(mb, null);
					if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
				}
			foreach (GameObject go in all)
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && mb.m_awake && !mb.m_destroyed) { StopCoroutines(mb, null); Call(mb, "OnDestroy"); }
				}
			Transform p = root.m_transform.m_parent;
			if ((object)p != null)
			{
				p.m_children.Remove(root.m_transform);
				root.m_transform.m_parent = null;
				if (!p.m_destroyed) SendMessageTo(p.m_gameObject, "OnTransformChildrenChanged", null);
			}
			foreach (GameObject go in all)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components) c.m_destroyed = true;
			}
		}

		private static void RunDestroyQueue(bool all)
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = new List<Object>();
				for (int i = s_destroyQueue.Count - 1; i >= 0; i--)
				{
					KeyValuePair<Object, float> e = s_destroyQueue[i];
					if (all || e.Value <= Time.time || e.Key.m_destroyed) { due.Insert(0, e.Key); s_destroyQueue.RemoveAt(i); }
				}
				if (due.Count == 0) break;
				foreach (Object o in due) if (!o.m_destroyed) DestroyNow(o);
			}
			s_objects.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_colliders.RemoveAll(c => c.m_destroyed);
		}

		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in new List<GameObject>(AllGameObjects()))
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad && !go.m_isAsset) DestroyNow(go);
			s_objects.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_colliders.RemoveAll(c => c.m_destroyed);
		}

		// ---- the frame

		internal static void RequestQuit() { s_quitRequested = true; }

		public static void Step()
		{
			if (IsQuitting) return;
			// What a test destroyed between frames goes at the end of the frame it stands for, before the next one.
			RunDestroyQueue(false);
			Time.Advance();
			List<KeyValuePair<KeyCode, bool>> edges = Input.NextFrame();
			s_phase = 0;
			SceneManagement.SceneManager.ProcessPending();

			if (!s_focusSent)
			{
				s_focusSent = true;
				foreach (MonoBehaviour mb in ReadyBehaviours(null)) if (!mb.m_destroyed && mb.m_onEnableCalled) CallWithArg(mb, "OnApplicationFocus", true);
			}

			if (FrameStarting != null) FrameStarting();
			RunStarts();
			while (Time.NextFixedStep())
			{
				CallAll("FixedUpdate");
			}
			Time.EndFixed();
			Physics.SendTriggerMessages();

			foreach (Behaviour b in s_behaviours.ToArray())
				if (!b.m_destroyed && !(b is MonoBehaviour) && b.isActiveAndEnabled)
				{
					try { b.EngineUpdate(); }
					catch (Exception e) { Debug.LogException(e); }
				}

			s_phase = PhaseUpdate;
			CallAll("Update");
			RunCoroutines(Coroutine.WaitFrame);
			CallAll("LateUpdate");
			// One OnGUI pass for each key or mouse button that went down or up this frame, then the Repaint pass.
			foreach (KeyValuePair<KeyCode, bool> e in edges) { Event.Begin(e.Key, e.Value); CallAll("OnGUI"); }
			// No Layout event precedes each event here; Unity calls OnGUI with a Layout event
			// before each event unless the script turns useGUILayout off.
			Event.Begin(KeyCode.None, false);
			CallAll("OnGUI");
			s_phase = PhaseEndOfFrame;
			RunCoroutines(Coroutine.WaitEndOfFrame);
			RunDestroyQueue(false);
			s_phase = PhaseDone;

			if (s_quitRequested)
			{
				IsQuitting = true;
				foreach (MonoBehaviour mb in ReadyBehaviours(null)) if (!mb.m_destroyed) Call(mb, "OnApplicationQuit");
				PlayerPrefs.SaveOnQuit();
				DestroyAll(false);
			}
		}

		private static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<MonoBehaviour> pending = ReadyBehaviours(false);
				if (pending.Count == 0) return;
				foreach (MonoBehaviour mb in pending)
				{
					if (mb.m_destroyed || mb.m_started || !mb.m_onEnableCalled) continue;
					mb.m_started = true;
					Call(mb, "Start");
				}
			}
		}

		public static void Run(int maxFrames)
		{
			for (int i = 0; i < maxFrames && !IsQuitting; i++) Step();
		}

		private static void DestroyAll(bool keepAssets)
		{
			foreach (GameObject go in new List<GameObject>(AllGameObjects()))
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !(keepAssets && go.m_isAsset)) DestroyNow(go);
			s_objects.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_colliders.RemoveAll(c => c.m_destroyed);
			s_coroutines.Clear();
			s_destroyQueue.Clear();
		}

		public static void Reset()
		{
			IsQuitting = false;
			DestroyAll(true);
			s_heldWake.Clear();
			s_holdWake = 0;
			s_quitRequested = false;
			s_focusSent = false;
			s_phase = 0;
			s_objects.RemoveAll(g => g.m_destroyed);
			Time.ResetClock();
			Input.Clear();
			GUI.ClearPresses();
			SceneManagement.SceneManager.ResetState();
			if (Resetting != null) Resetting();
		}
	}
}
