// Stand-in for UnityEngine.Transform and RectTransform: a stand-in with a real parent/child hierarchy and
// real local and world position, rotation and scale. RectTransform keeps Unity's rect arithmetic for
// centred anchors; no layout is rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p != null && p.m_destroyed) p = null;
			if (ReferenceEquals(p, m_parent)) return;
			for (Transform t = p; (object)t != null; t = t.m_parent)
				if (ReferenceEquals(t, this)) { Debug.LogError("A transform can't be made a child of itself or of its own children."); return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			Transform old = m_parent;
			if ((object)old != null) old.m_children.Remove(this);
			m_parent = p;
			if ((object)p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = (object)p == null ? Vector3.one : p.lossyScale;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if ((object)old != null) EngineLoop.SendMessageTo(old.m_gameObject, "OnTransformChildrenChanged", null);
			if ((object)p != null) EngineLoop.SendMessageTo(p.m_gameObject, "OnTransformChildrenChanged", null);
			bool nowActive = m_gameObject.activeInHierarchy;
			if (wasActive != nowActive) EngineLoop.ActiveInHierarchyChanged(m_gameObject, nowActive);
		}

		private static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index) { return m_children[index]; }

		public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }

		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_children) if (c.m_gameObject.m_name == part) { next = c; break; }
				if ((object)next == null) return null;
				t = next;
			}
			return t;
		}

		public int GetSiblingIndex() { return (object)m_parent == null ? EngineLoop.RootIndex(this) : m_parent.m_children.IndexOf(this); }

		private void SetSiblingIndex(int index)
		{
			// A root object keeps its place in this stub, even though GetSiblingIndex reports a
			// root index, where Unity reorders root objects within the scene.
			if ((object)m_parent == null) return;
			List<Transform> list = m_parent.m_children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		internal virtual Vector3 GetLocalPosition() { return m_localPosition; }
		internal virtual void SetLocalPosition(Vector3 v) { m_localPosition = v; }

		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Normalized(value); } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position
		{
			get { return (object)m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = Normalized((object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		private static Quaternion Normalized(Quaternion q)
		{
			float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return m < 1e-12f ? new Quaternion(0f, 0f, 0f, 1f) : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return (object)m_parent == null ? local : m_parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = (object)m_parent == null ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (local - localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void LookAt(Transform target) { if ((object)target != null) LookAt(target.position); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void Translate(float x, float y, float z) { position = position + TransformDirection(new Vector3(x, y, z)); }
	}

	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 m_anchoredPosition;
		internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
		internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		private RectTransform ParentRect { get { return m_parent as RectTransform; } }

		private Vector2 AnchorReference()
		{
			RectTransform p = ParentRect;
			if ((object)p == null) return Vector2.zero;
			Rect pr = p.rect;
			Vector2 a = new Vector2(m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x, m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y);
			return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = AnchorReference();
			return new Vector3(r.x + m_anchoredPosition.x, r.y + m_anchoredPosition.y, m_localPosition.z);
		}

		internal override void SetLocalPosition(Vector3 v)
		{
			Vector2 r = AnchorReference();
			m_anchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
			m_localPosition = v;
		}

		public Vector2 anchoredPosition { get { return m_anchoredPosition; } set { m_anchoredPosition = value; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_localPosition.z); }
			set { m_anchoredPosition = new Vector2(value.x, value.y); m_localPosition.z = value.z; }
		}

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }

		private Vector2 Size()
		{
			RectTransform p = ParentRect;
			Vector2 ps = (object)p == null ? Vector2.zero : p.Size();
			return new Vector2(ps.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x, ps.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y);
		}

		public Rect rect
		{
			get { Vector2 s = Size(); return new Rect(-m_pivot.x * s.x, -m_pivot.y * s.y, s.x, s.y); }
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			RectTransform p = ParentRect;
			Vector2 ps = (object)p == null ? Vector2.zero : p.Size();
			int i = (int)axis;
			Vector2 sd = m_sizeDelta;
			if (i == 0) sd.x = size - ps.x * (m_anchorMax.x - m_anchorMin.x);
			else sd.y = size - ps.y * (m_anchorMax.y - m_anchorMin.y);
			m_sizeDelta = sd;
		}
	}
}
