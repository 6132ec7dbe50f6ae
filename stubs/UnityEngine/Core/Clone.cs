// Stand-in for the copy that Unity's Object.Instantiate makes: a stand-in that copies a GameObject hierarchy
// with its components the way Unity's serializer would (the serialized fields of game scripts, every field of
// the engine's own components), pointing references into the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCopier
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		private const int MaxDepth = 10;

		public static Object Copy(Object original, Transform parent, bool worldSpace, SpawnPose? pose)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if ((object)srcGo == null && original is Component) srcGo = ((Component)original).m_gameObject;
			if ((object)srcGo == null) return CopyPlain(original);

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(srcGo.m_transform, null, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs) CopyComponent(p.Key, p.Value, map);
			root.m_name = srcGo.m_name + "(Clone)";

			Transform rt = root.m_transform;
			Transform st = srcGo.m_transform;
			if (pose.HasValue)
			{
				if ((object)parent != null) rt.SetParent(parent, false);
				rt.position = pose.Value.position;
				rt.rotation = pose.Value.rotation;
			}
			else if ((object)parent != null)
			{
				rt.SetParent(parent, false);
				if (worldSpace) { rt.position = st.position; rt.rotation = st.rotation; }
			}
			else
			{
				rt.position = st.position;
				rt.rotation = st.rotation;
			}
			// Unity fixes no order among the copy's objects; here children wake before their parents, so that the parts of a
			// prefab are awake before its root's Awake can hide them (as the GUIManager hides its screens).
			if (root.activeInHierarchy) EngineLoop.ActiveInHierarchyChanged(root, true, true);
			return (Object)map[original];
		}

		private static GameObject CopyTree(Transform src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject s = src.m_gameObject;
			GameObject d = src is RectTransform ? new GameObject(s.m_name, typeof(RectTransform)) : new GameObject(s.m_name);
			d.m_activeSelf = s.m_activeSelf;
			d.tag = s.tag;
			d.layer = s.layer;
			d.isStatic = s.isStatic;
			map[s] = d;
			Transform dt = d.m_transform;
			map[src] = dt;
			if ((object)parent != null) { dt.m_parent = parent; parent.m_children.Add(dt); }
			dt.m_localRotation = src.m_localRotation;
			dt.m_localScale = src.m_localScale;
			dt.m_localPosition = src.m_localPosition;
			RectTransform sr = src as RectTransform;
			if ((object)sr != null)
			{
				RectTransform dr = (RectTransform)dt;
				dr.m_anchorMin = sr.m_anchorMin;
				dr.m_anchorMax = sr.m_anchorMax;
				dr.m_anchoredPosition = sr.m_anchoredPosition;
				dr.m_sizeDelta = sr.m_sizeDelta;
				dr.m_pivot = sr.m_pivot;
			}
			foreach (Component c in s.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component nc = EngineLoop.CreateComponent(d, c.GetType());
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in src.m_children) CopyTree(child, dt, map, pairs);
			return d;
		}

		private static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
		{
			Behaviour sb = src as Behaviour;
			if ((object)sb != null) ((Behaviour)dst).m_enabled = sb.m_enabled;
			CopyFields(src, dst, src.GetType(), map, 0);
		}

		private static Object CopyPlain(Object original)
		{
			Type type = original.GetType();
			Object copy = (Object)NewInstance(type);
			copy.m_name = original.m_name + "(Clone)";
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			CopyFields(original, copy, type, map, 0);
			ScriptableObject so = copy as ScriptableObject;
			if ((object)so != null) EngineLoop.WakeScriptableObject(so);
			return copy;
		}

		private static object NewInstance(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				try { return Activator.CreateInstance(type, true); }
				catch (TargetInvocationException) { }
			}
			object o = RuntimeHelpers.GetUninitializedObject(type);
			Object uo = o as Object;
			if ((object)uo != null) { uo.m_instanceID = Object.NewId(); uo.m_name = ""; }
			return o;
		}

		private static bool IsCoreType(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
		}

		private static FieldInfo[] FieldsOf(Type t)
		{
			FieldInfo[] fs;
			if (s_fields.TryGetValue(t, out fs)) return fs;
			List<FieldInfo> list = new List<FieldInfo>();
			bool engine = t.Assembly == typeof(Object).Assembly;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (engine || IsSerialized(f)) list.Add(f);
			}
			fs = list.ToArray();
			s_fields[t] = fs;
			return fs;
		}

		private static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType);
		}

		private static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			// An array or list counts as serialized whenever its element type does, so arrays of
			// arrays and nested lists are copied here; Unity's serializer does not serialize such
			// nested containers.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || IsSystemType(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static bool IsSystemType(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")); }

		private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
				foreach (FieldInfo f in FieldsOf(t))
					f.SetValue(dst, CopyValue(f.GetValue(src), t.Assembly == typeof(Object).Assembly, map, depth));
		}

		private static object CopyValue(object v, bool engine, Dictionary<object, object> map, int depth)
		{
			// A null field stays null in the copy here; Unity's serializer gives a script's null
			// string, array, list or serializable class field an empty or newly constructed value.
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			Object uo = v as Object;
			if ((object)uo != null) { object m; return map.TryGetValue(uo, out m) ? m : uo; }
			if (v is Delegate) return null;
			if (v is UnityEngine.Events.UnityEventBase)
			{
				UnityEngine.Events.UnityEventBase e = (UnityEngine.Events.UnityEventBase)Activator.CreateInstance(t, true);
				foreach (Delegate d in ((UnityEngine.Events.UnityEventBase)v).m_persistent)
				{
					object target;
					e.m_persistent.Add(d.Target != null && map.TryGetValue(d.Target, out target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
				}
				return e;
			}
			if (depth >= MaxDepth) return engine ? v : null;
			if (v is Array)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), engine, map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in l) nl.Add(CopyValue(e, engine, map, depth + 1));
				return nl;
			}
			if (engine && v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)v) nd[CopyValue(e.Key, engine, map, depth + 1)] = CopyValue(e.Value, engine, map, depth + 1);
				return nd;
			}
			if (t.IsValueType)
			{
				if (!HasReferences(t)) return v;
				object box = v;
				CopyStructFields(v, box, t, engine, map, depth + 1);
				return box;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || IsSystemType(t)) return engine ? v : null;
			object copy = NewInstance(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
			{
				bool eng = engine || bt.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (eng || IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), eng, map, depth + 1));
			}
			return copy;
		}

		private static void CopyStructFields(object src, object box, Type t, bool engine, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				object fv = f.GetValue(src);
				if (fv == null || fv.GetType().IsPrimitive) continue;
				if (engine || IsSerialized(f)) f.SetValue(box, CopyValue(fv, engine, map, depth));
			}
		}

		private static readonly Dictionary<Type, bool> s_hasRefs = new Dictionary<Type, bool>();

		private static bool HasReferences(Type t)
		{
			bool r;
			if (s_hasRefs.TryGetValue(t, out r)) return r;
			s_hasRefs[t] = false;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				Type ft = f.FieldType;
				if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && HasReferences(ft))) { r = true; break; }
			}
			s_hasRefs[t] = r;
			return r;
		}
	}
}
