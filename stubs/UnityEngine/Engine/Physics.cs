// Stand-in for Unity's physics (Physics queries, colliders, Rigidbody, joints, Collision, RaycastHit). A stand-in,
// not the engine: nothing is simulated, ray and shape casts hit nothing, and the components hold their values. Trigger
// messages and overlap queries are plain geometry over the colliders' world bounds: once a frame, after FixedUpdate,
// OnTriggerEnter/OnTriggerExit go to both sides of each pair of enabled colliders in active objects whose bounds start or
// stop overlapping, where one is a trigger and one has a Rigidbody (not both on the same one), each side's message to
// the collider's object and to its Rigidbody's; OverlapSphere and OverlapBox find the colliders whose bounds they touch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Queries and trigger messages both read the scene's colliders from EngineLoop.Colliders and
	/// test only their world bounds; the trigger pass compares each frame's touching pairs with the
	/// previous pass's pairs, kept in s_touching, to tell pairs that begin touching from pairs that
	/// stop.
	/// </summary>
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
	public enum ForceMode { Force = 0 }
	public enum RigidbodyInterpolation { None = 0, Extrapolate = 2 }
	public enum CollisionDetectionMode { Discrete = 0, ContinuousDynamic = 2 }

	[Flags]
	public enum RigidbodyConstraints { FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public static partial class Physics
	{
		internal const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return 0; }

		public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return 0; }

		public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return 0; }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Overlapping(b => (Vector3.Min(Vector3.Max(position, b.min), b.max) - position).sqrMagnitude <= radius * radius, layerMask, queryTriggerInteraction).ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
		}

		// The oriented box is taken as the world box around it.
		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Bounds box = new Bounds(center, Vector3.zero);
			for (int i = 0; i < 8; i++)
				box.Encapsulate(center + orientation * new Vector3((i & 1) != 0 ? halfExtents.x : -halfExtents.x, (i & 2) != 0 ? halfExtents.y : -halfExtents.y, (i & 4) != 0 ? halfExtents.z : -halfExtents.z));
			return Fill(Overlapping(box.Intersects, mask, queryTriggerInteraction), results);
		}

		private static int Fill(IList<Collider> found, Collider[] results)
		{
			int n = Math.Min(found.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = found[i];
			return n;
		}

		// Triggers are found unless the query ignores them (queriesHitTriggers is on by default).
		private static List<Collider> Overlapping(Predicate<Bounds> touches, int layerMask, QueryTriggerInteraction triggers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in EngineLoop.Colliders())
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore) && touches(c.bounds)) found.Add(c);
			return found;
		}

		// The pairs whose bounds overlapped at the last pass, the trigger first.
		private static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

		internal static void SendTriggerMessages()
		{
			List<Collider> live = EngineLoop.Colliders();
			int n = live.Count;
			Rigidbody[] bodies = new Rigidbody[n];
			Bounds[] boxes = new Bounds[n];
			for (int i = 0; i < n; i++) { bodies[i] = live[i].attachedRigidbody; boxes[i] = live[i].bounds; }
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < n; i++)
			{
				if (!live[i].isTrigger) continue;
				for (int j = 0; j < n; j++)
				{
					if (j == i || (live[j].isTrigger && j < i) || ((object)bodies[i] == null && (object)bodies[j] == null) || ReferenceEquals(bodies[i], bodies[j])) continue;
					if (boxes[i].Intersects(boxes[j])) now.Add((live[i], live[j]));
				}
			}
			HashSet<(Collider, Collider)> before = s_touching;
			s_touching = now;
			foreach ((Collider, Collider) pair in now) if (!before.Contains(pair)) Send(pair, "OnTriggerEnter");
			// A collider disabled or gone while touching gets no exit, as in Unity.
			foreach ((Collider, Collider) pair in before)
				if (!now.Contains(pair) && live.Contains(pair.Item1) && live.Contains(pair.Item2)) Send(pair, "OnTriggerExit");
		}

		private static void Send((Collider, Collider) pair, string message)
		{
			Tell(pair.Item1, message, pair.Item2);
			Tell(pair.Item2, message, pair.Item1);
		}

		private static void Tell(Collider c, string message, Collider other)
		{
			if (c.m_destroyed) return;
			GameObject go = c.gameObject;
			EngineLoop.SendMessageTo(go, message, other);
			Rigidbody body = c.attachedRigidbody;
			if ((object)body != null && body.gameObject != go) EngineLoop.SendMessageTo(body.gameObject, message, other);
		}

		/// <summary>
		/// Always false here, whereas Unity reports whether any collider overlaps the capsule.
		/// </summary>
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return false; }

		/// <summary>
		/// Empty here, unlike Unity, where the two colliders stop colliding with each other.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// A ray against this one collider is plain geometry, so it is answered for real for boxes and
		// spheres (in the collider's own space, scale included); a disabled collider is never hit.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformDirection(ray.direction);
			Vector3 s = transform.lossyScale;
			d = new Vector3(s.x != 0f ? d.x / s.x : 0f, s.y != 0f ? d.y / s.y : 0f, s.z != 0f ? d.z / s.z : 0f);
			float t;
			Vector3 localNormal;
			// Capsule, mesh, wheel and terrain colliders keep the base LocalRaycast, which always
			// misses, so Raycast never hits them here, unlike Unity.
			if (!LocalRaycast(o, d, out t, out localNormal)) return false;
			Vector3 point = transform.TransformPoint(o + d * t);
			float dist = Vector3.Distance(ray.origin, point);
			if (dist > maxDistance) return false;
			Vector3 n = transform.TransformDirection(new Vector3(s.x != 0f ? localNormal.x / s.x : 0f, s.y != 0f ? localNormal.y / s.y : 0f, s.z != 0f ? localNormal.z / s.z : 0f)).normalized;
			hitInfo = new RaycastHit { point = point, normal = n, distance = dist, collider = this };
			return true;
		}

		// t is along the unnormalised local direction d; the ray starts at t = 0.
		internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			return false;
		}

		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
		{
			float tmin = 0f, tmax = float.PositiveInfinity;
			normal = Vector3.zero;
			t = 0f;
			Vector3 enterNormal = Vector3.zero;
			for (int a = 0; a < 3; a++)
			{
				float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z;
				float lo = a == 0 ? min.x : a == 1 ? min.y : min.z, hi = a == 0 ? max.x : a == 1 ? max.y : max.z;
				if (Math.Abs(da) < 1e-12f)
				{
					if (oa < lo || oa > hi) return false;
					continue;
				}
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				float sign = -1f;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; sign = 1f; }
				if (t1 > tmin)
				{
					tmin = t1;
					enterNormal = new Vector3(a == 0 ? sign : 0f, a == 1 ? sign : 0f, a == 2 ? sign : 0f);
				}
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			// A ray that starts inside the shape does not hit it, as in Unity.
			if (enterNormal == Vector3.zero) return false;
			t = tmin;
			normal = enterNormal;
			return true;
		}

		// The world box of the shape, from the transform's position, rotation and scale.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		protected Bounds BoxBounds(Vector3 center, Vector3 size)
		{
			Vector3 h = size * 0.5f;
			Vector3 first = transform.TransformPoint(center - h);
			Bounds b = new Bounds(first, Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
				b.Encapsulate(transform.TransformPoint(center + corner));
			}
			return b;
		}
	}

	public sealed partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return BoxBounds(center, size); } }

		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			Vector3 h = size * 0.5f;
			return RayBox(o, d, center - h, center + h, out t, out normal);
		}
	}

	public sealed partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds { get { return BoxBounds(center, Vector3.one * (radius * 2f)); } }

		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			Vector3 m = o - center;
			float a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
			if (a <= 0f || c <= 0f) return false;
			float disc = b * b - a * c;
			if (disc < 0f || b > 0f) return false;
			t = (-b - (float)Math.Sqrt(disc)) / a;
			normal = (m + d * t).normalized;
			return true;
		}
	}

	public sealed partial class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		public override Bounds bounds
		{
			get
			{
				float d = radius * 2f, l = Math.Max(height, d);
				Vector3 size = direction == 0 ? new Vector3(l, d, d) : direction == 2 ? new Vector3(d, d, l) : new Vector3(d, l, d);
				return BoxBounds(center, size);
			}
		}
	}

	public sealed partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public override Bounds bounds { get { return sharedMesh != null ? BoxBounds(sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds; } }
	}

	public partial struct WheelFrictionCurve
	{
		public float stiffness { get; set; }
	}

	public sealed partial class WheelCollider : Collider
	{
		public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
		public float motorTorque { get; set; }
		public float brakeTorque { get; set; }
		public float steerAngle { get; set; }
		/// <summary>
		/// Fixed values here: rpm stays 0 and isGrounded stays false, while Unity reports the
		/// wheel's spin and ground contact.
		/// </summary>
		public float rpm { get { return 0f; } }
		public bool isGrounded { get { return false; } }

		/// <summary>
		/// Gives the collider's own transform here, while Unity's pose also includes suspension
		/// travel and wheel spin.
		/// </summary>
		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			pos = transform.position;
			quat = transform.rotation;
		}
	}

	public sealed partial class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }
	}

	public sealed partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public RigidbodyConstraints constraints { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 centerOfMass { get; set; }
		public float maxDepenetrationVelocity { get; set; } = 1e32f;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// The force calls do nothing here, so velocity and angularVelocity change only when set,
		/// whereas in Unity forces accelerate the body.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) { }
		/// <summary>
		/// Moves the transform at once, whereas Unity applies MovePosition and MoveRotation to the
		/// body during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
		public void Sleep() { }
		public void WakeUp() { }
	}

	public partial class Joint : Component
	{
		public float breakForce { get; set; } = float.PositiveInfinity;
		public float breakTorque { get; set; } = float.PositiveInfinity;
	}

	public partial class CharacterJoint : Joint { }

	public partial struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public partial class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
