// Stand-in for Unity's RectTransformUtility (namespace UnityEngine, Unity's UI module, kept with the UI
// stand-in). A stand-in with real arithmetic: a null camera means a screen-space overlay canvas,
// where screen and world x/y coincide.
using System;

namespace UnityEngine
{
	public sealed partial class RectTransformUtility
	{
		private RectTransformUtility() { }

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 s = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(s.x, s.y);
		}

		/// <summary>
		/// Unity makes this method public, but this stub declares it internal, so only code in the
		/// same assembly can call it.
		/// </summary>
		internal static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float enter;
			if (!plane.Raycast(ray, out enter)) return false;
			worldPoint = ray.GetPoint(enter);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
