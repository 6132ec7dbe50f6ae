// Start: what Unity's scene and prefab data would do for the objects the start builds. A component's null
// serialized fields get what the editor would have wired: child objects holding the referenced components
// (one instance per type within a build), child objects, empty arrays and lists, new serializable objects
// and blank placeholder assets.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
	/// <summary>
	/// Fills the null serialized fields of the components it adds, breadth-first by depth: each
	/// component is filled once, and the objects it creates for those fields have their own
	/// components queued and filled after it. One instance lives for one Build call.
	/// </summary>
	public sealed class Builder
	{
		/// <summary>
		/// Below this depth, a field may get a new child object, transform, component or
		/// serializable object; at or past it those fields stay null, while placeholder assets are
		/// made at any depth.
		/// </summary>
		private const int MaxDepth = 6;
		private static readonly Assembly Engine = typeof(Object).Assembly;
		/// <summary>
		/// The extra components added beside a component of the key type when Part creates it.
		/// </summary>
		private static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
		{
			{ typeof(MapEditorGUI), new[] { typeof(Inventory), typeof(FaceCache) } },
			{ typeof(BarracksUI), new[] { typeof(Inventory) } },
			{ typeof(CharacterEditorUI), new[] { typeof(Inventory) } },
			{ typeof(RecruitMasterUI), new[] { typeof(Inventory) } },
			{ typeof(RaceListElement), new[] { typeof(UnityEngine.UI.Text) } },
			{ typeof(UnityEngine.Video.VideoPlayer), new[] { typeof(AudioSource), typeof(UnityEngine.UI.RawImage) } },
		};
		/// <summary>
		/// The first component seen of each type in this build. A later field of that type can
		/// reuse it instead of getting a new child.
		/// </summary>
		private readonly Dictionary<Type, Component> built = new Dictionary<Type, Component>();
		/// <summary>
		/// Components still to fill, with their depth: 0 for the root's, one more for each created
		/// level.
		/// </summary>
		private readonly Queue<KeyValuePair<Component, int>> pending = new Queue<KeyValuePair<Component, int>>();

		public static GameObject Prefab(string path, string name, bool ui, params Type[] components)
		{
			GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			// The root is registered under its path before its fields are filled.
			Resources.Register(path, go);
			new Builder().Build(go, components);
			return go;
		}

		public static GameObject SceneObject(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			new Builder().Build(go, components);
			return go;
		}

		private void Build(GameObject go, Type[] components)
		{
			// The cast to object makes this a reference test, so a requested component already on
			// the object is not added twice.
			foreach (Type t in components) if ((object)go.GetComponent(t) == null) go.AddComponent(t);
			foreach (Component c in go.GetComponents<Component>()) { Note(c); pending.Enqueue(new KeyValuePair<Component, int>(c, 0)); }
			while (pending.Count > 0)
			{
				KeyValuePair<Component, int> p = pending.Dequeue();
				// Each component gets a fresh set, compared by reference, so one shared instance
				// goes to at most one field of the component being filled.
				Fill(p.Key, p.Key.GetType(), p.Key.gameObject, p.Value, new HashSet<Component>(ReferenceEqualityComparer.Instance));
			}
		}

		private void Note(Component c) { if (!built.ContainsKey(c.GetType())) built[c.GetType()] = c; }

		private void Fill(object target, Type type, GameObject owner, int depth, HashSet<Component> used)
		{
			// Walks from the concrete type up through its base classes. DeclaredOnly reads each
			// level's own private fields. The walk stops at Unity's and .NET's base types.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f)) continue;
					object v = f.GetValue(target);
					// Set fields are kept, and a component they hold counts as used, so a later
					// field is not given the same one. A struct field is never null here and is
					// skipped.
					if (v != null) { if (v is Component) used.Add((Component)v); continue; }
					v = Make(f.FieldType, f.Name, owner, depth, used);
					if (v != null) f.SetValue(target, v);
				}
		}

		private static bool Serialized(FieldInfo f)
		{
			// Readonly, const and [NonSerialized] fields are skipped, as are private fields
			// without [SerializeField].
			if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		private object Make(Type t, string name, GameObject owner, int depth, HashSet<Component> used)
		{
			// The live objects of a match (entities, items, inventories, characters, players) are set while the game runs.
			if (typeof(Entity).IsAssignableFrom(t) || t == typeof(Inventory) || t == typeof(CharacterData) || t == typeof(PhotonPlayer)) return null;
			if (t == typeof(string)) return "";
			if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			// Transform is tested before Component because it is one. A RectTransform field gets a
			// child with a RectTransform.
			if (t == typeof(GameObject)) return depth < MaxDepth ? Child(Holder(owner, name), name, false) : null;
			if (typeof(Transform).IsAssignableFrom(t)) return depth < MaxDepth ? Child(Holder(owner, name), name, t == typeof(RectTransform)).transform : null;
			if (typeof(Component).IsAssignableFrom(t)) return depth < MaxDepth ? Part(t, name, owner, depth, used) : null;
			if (typeof(Object).IsAssignableFrom(t)) return Placeholder(t, name);
			// Only concrete [Serializable] classes with a parameterless constructor qualify,
			// excluding delegates and namespaces starting with "System". They are filled in place
			// with the same owner and used set.
			if (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(t) && depth < MaxDepth
				&& (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal)))
			{
				object o = Activator.CreateInstance(t);
				Fill(o, t, owner, depth + 1, used);
				return o;
			}
			return null;
		}

		private Component Part(Type t, string name, GameObject owner, int depth, HashSet<Component> used)
		{
			if (t.IsAbstract || Networked(t)) return null;
			Component c;
			// Engine types and templates always get a new object. Other types reuse the build's
			// first instance unless this component already holds it.
			if (t.Assembly != Engine && !Template(name) && built.TryGetValue(t, out c) && used.Add(c)) return c;
			bool ui = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine.UI", StringComparison.Ordinal) || t.Namespace == "TMPro");
			// Each widget sits in a row of its own, so code that hides a widget's parent hides that row only.
			GameObject go = Child(ui && !Template(name) ? Child(owner, name + "Row", true) : Holder(owner, name), name, ui);
			c = go.GetComponent(t) ?? go.AddComponent(t);
			// AddComponent can return null, and then the field stays null.
			if ((object)c == null) return null;
			Type[] more;
			if (Companions.TryGetValue(t, out more)) foreach (Type m in more) if ((object)go.GetComponent(m) == null) go.AddComponent(m);
			used.Add(c);
			// Everything on the new object, including companions and components added by
			// RequireComponent, is noted and queued one level deeper. Transforms are not queued.
			foreach (Component k in go.GetComponents<Component>()) { Note(k); if (!(k is Transform)) pending.Enqueue(new KeyValuePair<Component, int>(k, depth + 1)); }
			return c;
		}

		private static bool Networked(Type t)
		{
			// Only the first type of each RequireComponent is checked.
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true)) if (r.m_Type0 == typeof(PhotonView)) return true;
			return false;
		}

		// A list row's template (a field named ...Prefab) is its own object, the first child of a list of its own, where
		// the code clones it.
		private static bool Template(string name)
		{
			return name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) || name.EndsWith("Prfab", StringComparison.OrdinalIgnoreCase);
		}

		private static GameObject Holder(GameObject owner, string name)
		{
			return Template(name) ? Child(owner, name + "List", false) : owner;
		}

		/// <summary>
		/// A leading "m_" is dropped from the name. The child is a UI object when asked or when its
		/// parent is one. It is parented without keeping world position, so its local transform
		/// stays at the defaults.
		/// </summary>
		private static GameObject Child(GameObject owner, string name, bool ui)
		{
			if (name.StartsWith("m_", StringComparison.Ordinal)) name = name.Substring(2);
			GameObject go = ui || owner.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			go.transform.SetParent(owner.transform, false);
			return go;
		}

		// Array entries that Unity's scene data would hold: each a component in a row of its own, its fields filled.
		public static T[] Parts<T>(GameObject owner, string name, int count) where T : Component
		{
			T[] parts = new T[count];
			// For name "Stat" and count 2 this builds Stat0Row/Stat0 and Stat1Row/Stat1. Each
			// entry's Builder is separate, so entries share no instances. A count of 0 gives an
			// empty array.
			for (int i = 0; i < count; i++) parts[i] = (T)Add(Row(Row(owner, name + i + "Row"), name + i), typeof(T)).GetComponent(typeof(T));
			return parts;
		}

		public static GameObject Row(GameObject owner, string name)
		{
			// The row is a UI object exactly when its owner is one.
			return Child(owner, name, owner.transform is RectTransform);
		}

		// Adds the components to an object of the start's and fills their fields, as for a prefab.
		public static GameObject Add(GameObject go, params Type[] components)
		{
			// Shared instances come only from what this call builds, not from an earlier build of
			// the same object.
			new Builder().Build(go, components);
			return go;
		}

		public static T[] Placeholders<T>(int count, string name) where T : Object
		{
			T[] a = new T[count];
			// Entries are named name0, name1 and so on. An entry is null where Placeholder makes
			// nothing.
			for (int i = 0; i < count; i++) a[i] = (T)Placeholder(typeof(T), name + i);
			return a;
		}

		public static Object Placeholder(Type t, string name)
		{
			Object o;
			// A Texture field gets a 1×1 Texture2D. A sprite covers a 1×1 texture with a centred
			// pivot. A ScriptableObject goes through the generic CreateInstance. Other concrete
			// types need a parameterless constructor of any visibility. Anything else returns
			// null.
			if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(1, 1);
			else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
			else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
				o = (Object)typeof(ScriptableObject).GetMethod("CreateInstance", Type.EmptyTypes).MakeGenericMethod(t).Invoke(null, null);
			else if (!t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				o = (Object)Activator.CreateInstance(t, true);
			else return null;
			o.name = name;
			return o;
		}
	}
}
