// Stand-in for Unity's Camera. A stand-in, not the engine: it renders nothing, but its projection is a plain
// perspective (or orthographic) one over the fixed screen, so screen, viewport and world points round-trip.
using System;

namespace UnityEngine
{
	public sealed partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

		// The enabled camera tagged "MainCamera" on an active object, as in Unity.
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
						return c;
				return null;
			}
		}

		public int pixelWidth { get { return Math.Max(1, (int)Math.Round(TargetWidth * rect.width)); } }
		public int pixelHeight { get { return Math.Max(1, (int)Math.Round(TargetHeight * rect.height)); } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>
		/// Renders nothing in this stub, unlike Unity's Camera.Render, which draws the camera's
		/// view into its target texture or the screen.
		/// </summary>
		public void Render() { }

		// Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
		private float HalfHeight { get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight, hw = hh * aspect;
			float scale = orthographic ? 1f : (local.z == 0f ? float.Epsilon : local.z);
			float nx = local.x / (hw * scale), ny = local.y / (hh * scale);
			return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
		}

		private Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight, hw = hh * aspect;
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3(nx * hw * scale, ny * hh * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		private Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(rect.x * TargetWidth + position.x * pixelWidth, rect.y * TargetHeight + position.y * pixelHeight, position.z);
		}

		private Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3((position.x - rect.x * TargetWidth) / pixelWidth, (position.y - rect.y * TargetHeight) / pixelHeight, position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		private Ray ViewportPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(origin, transform.rotation * Vector3.forward);
			}
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
	}
}
