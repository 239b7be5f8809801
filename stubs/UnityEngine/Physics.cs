// Stand-in for Unity 4's physics (colliders, character controller, rigid bodies, raycasts, trigger and collision messages); plain boxes, no rigid-body solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool isTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>The world-space box around the collider.</summary>
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds() { return Box(Vector3.zero, Vector3.one); }

		/// <summary>World box around a local box (centre, size) turned by the transform: the 8 corners, rotated and scaled.</summary>
		internal Bounds Box(Vector3 center, Vector3 size)
		{
			Transform t = transform;
			Vector3 h = size * 0.5f;
			Bounds b = new Bounds(t.TransformPoint(center - h), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
			return b;
		}

		/// <summary>The Rigidbody on this object or the nearest parent.</summary>
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.gameObject.GetComponent<Rigidbody>(); if (rb != null) return rb; }
				return null;
			}
		}

		/// <summary>The Rigidbody or CharacterController this collider is, or is under; null for a static collider.</summary>
		internal Component Body()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent<Rigidbody>();
				if (c == null) c = t.gameObject.GetComponent<CharacterController>();
				if (c != null) return c;
			}
			return null;
		}

		internal bool Usable { get { return !destroyed && m_Enabled && owner != null && owner.activeInHierarchy; } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds WorldBounds() { return Box(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
		}
		internal override Bounds WorldBounds() { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
		internal override Bounds WorldBounds()
		{
			float d = radius * 2f, len = Math.Max(height, d);
			return Box(center, new Vector3(direction == 0 ? len : d, direction == 1 ? len : d, direction == 2 ? len : d));
		}
	}

	public class MeshCollider : Collider
	{
		public bool convex;
		/// <summary>
		/// The world box is a unit cube around the transform whatever the mesh, unlike Unity, which
		/// bounds the assigned mesh; convex changes nothing here.
		/// </summary>
		internal override Bounds WorldBounds() { return Box(Vector3.zero, Vector3.one); }
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	/// <summary>An upright capsule, treated as its box; Move stops on solid colliders.</summary>
	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		public Vector3 center = Vector3.zero;
		bool grounded;

		public bool isGrounded { get { return grounded; } }

		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), h = Math.Max(height * 0.5f, radius) * Math.Abs(s.y);
			return new Bounds(transform.TransformPoint(center), new Vector3(r * 2f, h * 2f, r * 2f));
		}

		/// <summary>
		/// Moves a box, not a capsule, along y, then x, then z, against the boxes of non-trigger
		/// colliders outside this object's hierarchy. There are no slopes, step offset or sliding,
		/// and no OnControllerColliderHit is sent, unlike Unity.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags flags = CollisionFlags.None;
			Collider[] solids = Physics.Solids().Where(c => !Physics.Under(c.transform, transform)).ToArray();
			Bounds b = WorldBounds();
			float dy = Physics.Sweep(b, 1, motion.y, solids, out bool hit);
			if (hit) flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
			grounded = hit && motion.y < 0 || motion.y <= 0 && Physics.Resting(b, solids);
			b.center += new Vector3(0, dy, 0);
			float dx = Physics.Sweep(b, 0, motion.x, solids, out bool hitX);
			b.center += new Vector3(dx, 0, 0);
			float dz = Physics.Sweep(b, 2, motion.z, solids, out bool hitZ);
			if (hitX || hitZ) flags |= CollisionFlags.Sides;
			transform.position += new Vector3(dx, dy, dz);
			return flags;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity = Vector3.zero;
		public Vector3 angularVelocity = Vector3.zero;
		public float mass = 1f;
		public float drag;
		public bool useGravity = true;
		public bool isKinematic;
		internal Vector3 force;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>Adds a force (ForceMode.Force): force / mass × fixed step joins the velocity at the next step.</summary>
		public void AddForce(Vector3 force) { this.force += force; }
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
	}

	/// <summary>
	/// Holds only the other collider: there are no contacts or relative velocity as in Unity's
	/// Collision.
	/// </summary>
	public class Collision
	{
		internal Collision(Collider other) { collider = other; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2); // every layer but "Ignore Raycast"
		const float Skin = 1e-3f;
		static Dictionary<(int, int), (Collider, Collider)> triggerPairs = new Dictionary<(int, int), (Collider, Collider)>();
		static Dictionary<(int, int), (Collider, Collider)> collisionPairs = new Dictionary<(int, int), (Collider, Collider)>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance, DefaultRaycastLayers); }

		/// <summary>The nearest enabled collider (triggers too) the ray enters within the distance, on a layer of the mask; a collider the ray starts inside is not hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 o = ray.origin, d = ray.direction;
			if (d.sqrMagnitude == 0) return false;
			bool found = false;
			foreach (Collider c in Colliders())
			{
				if ((1 << c.gameObject.layer & layerMask) == 0) continue;
				float t; Vector3 normal;
				// Spheres are tested as spheres but every other collider as its axis-aligned world
				// box, unlike Unity, which hits the true shape.
				if (c is SphereCollider s ? !HitSphere(s.WorldCenter, s.WorldRadius, o, d, out t, out normal) : !HitBox(c.WorldBounds(), o, d, out t, out normal)) continue;
				if (t > distance || found && t >= hitInfo.distance) continue;
				found = true;
				hitInfo = new RaycastHit { point = o + d * t, normal = normal, distance = t, collider = c };
			}
			return found;
		}

		static bool HitSphere(Vector3 center, float r, Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = 0; normal = Vector3.zero;
			Vector3 m = o - center;
			float c = Vector3.Dot(m, m) - r * r;
			if (c < 0) return false; // starts inside
			float b = Vector3.Dot(m, d), disc = b * b - c;
			if (b > 0 || disc < 0) return false;
			t = -b - (float)Math.Sqrt(disc);
			normal = (o + d * t - center).normalized;
			return true;
		}

		static bool HitBox(Bounds box, Vector3 o, Vector3 d, out float t, out Vector3 normal)
		{
			t = 0; normal = Vector3.zero;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
			Vector3 lo = box.min, hi = box.max;
			float[] los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (ds[i] == 0)
				{
					if (os[i] < los[i] || os[i] > his[i]) return false;
					continue;
				}
				float t1 = (los[i] - os[i]) / ds[i], t2 = (his[i] - os[i]) / ds[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tMin) { tMin = t1; axis = i; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			if (axis < 0 || tMin < 0) return false; // starts inside, or the box is behind
			t = tMin;
			float[] n = new float[3];
			n[axis] = ds[axis] > 0 ? -1 : 1;
			normal = new Vector3(n[0], n[1], n[2]);
			return true;
		}

		// ---- shared by CharacterController.Move and falling bodies ----
		internal static IEnumerable<Collider> Colliders() { return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled); }
		internal static IEnumerable<Collider> Solids() { return Colliders().Where(c => !c.isTrigger); }

		static float Lo(Bounds b, int axis) { Vector3 v = b.min; return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
		static float Hi(Bounds b, int axis) { Vector3 v = b.max; return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
		static bool Across(Bounds a, Bounds b, int axis) { return Math.Min(Hi(a, axis), Hi(b, axis)) - Math.Max(Lo(a, axis), Lo(b, axis)) > Skin; }

		/// <summary>How far the box may move by delta along an axis (0 x, 1 y, 2 z) before it touches a solid in its way (one it already overlaps is ignored).</summary>
		internal static float Sweep(Bounds b, int axis, float delta, IEnumerable<Collider> solids, out bool hit)
		{
			hit = false;
			if (delta == 0) return 0;
			float allowed = delta;
			foreach (Collider c in solids)
			{
				Bounds o = c.WorldBounds();
				if (!Across(b, o, (axis + 1) % 3) || !Across(b, o, (axis + 2) % 3)) continue;
				if (delta < 0 && Hi(o, axis) <= Lo(b, axis) + Skin && Hi(o, axis) - Lo(b, axis) > allowed) { allowed = Math.Min(0, Hi(o, axis) - Lo(b, axis)); hit = true; }
				else if (delta > 0 && Lo(o, axis) >= Hi(b, axis) - Skin && Lo(o, axis) - Hi(b, axis) < allowed) { allowed = Math.Max(0, Lo(o, axis) - Hi(b, axis)); hit = true; }
			}
			return allowed;
		}
		internal static bool Resting(Bounds b, IEnumerable<Collider> solids)
		{
			return solids.Any(c => { Bounds o = c.WorldBounds(); return Across(b, o, 0) && Across(b, o, 2) && Math.Abs(o.max.y - b.min.y) <= Skin; });
		}

		// ---- the fixed step ----
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			foreach (Rigidbody rb in Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>())
			{
				Vector3 f = rb.force;
				rb.force = Vector3.zero;
				if (rb.isKinematic) continue;
				rb.velocity += (rb.useGravity ? gravity : Vector3.zero) * dt + f / (rb.mass > 0 ? rb.mass : 1f) * dt;
				rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
				Vector3 motion = rb.velocity * dt;
				// Only downward motion is stopped, and only for the box around the body's own
				// solids. Rising or sideways motion passes through colliders, and nothing bounces
				// or is pushed apart, unlike Unity's solver.
				if (motion.y < 0)
				{
					Collider[] own = Solids().Where(c => c.Body() == rb).ToArray();
					if (own.Length > 0)
					{
						Bounds b = own[0].WorldBounds();
						foreach (Collider c in own) b.Encapsulate(c.WorldBounds());
						motion.y = Sweep(b, 1, motion.y, Solids().Where(c => c.Body() != rb), out bool landed);
						if (landed) rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
					}
				}
				rb.transform.position += motion;
				// Spin meets no resistance and has no angular drag, unlike Unity, where
				// angularDrag defaults to 0.05.
				float w = rb.angularVelocity.magnitude;
				if (w > 0) rb.transform.rotation = Quaternion.AngleAxis(w * Mathf.Rad2Deg * dt, rb.angularVelocity / w) * rb.transform.rotation;
			}

			Collider[] all = Colliders().ToArray();
			Bounds[] boxes = all.Select(c => c.WorldBounds()).ToArray();
			Component[] bodies = all.Select(c => c.Body()).ToArray();
			var triggers = new Dictionary<(int, int), (Collider, Collider)>();
			var collisions = new Dictionary<(int, int), (Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					// Overlap is tested on axis-aligned world boxes, so contact can be found where
					// Unity's true shapes would not touch.
					if (bodies[i] == bodies[j] || !boxes[i].Intersects(boxes[j])) continue;
					var key = Key(a, b);
					if (a.isTrigger && bodies[j] != null || b.isTrigger && bodies[i] != null) triggers[key] = (a, b);
					else if (!a.isTrigger && !b.isTrigger && (Moving(bodies[i]) || Moving(bodies[j]))) collisions[key] = (a, b);
				}

			var before = triggerPairs;
			triggerPairs = triggers;
			foreach (var pair in before)
				if (!triggers.ContainsKey(pair.Key) && pair.Value.Item1.Usable && pair.Value.Item2.Usable)
					Both(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit", false);
			foreach (var pair in triggers)
				Both(pair.Value.Item1, pair.Value.Item2, before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", false);

			// Only OnCollisionEnter is sent; OnCollisionStay and OnCollisionExit never are, unlike
			// Unity, which sends all three.
			var touching = collisionPairs;
			collisionPairs = collisions;
			foreach (var pair in collisions)
				if (!touching.ContainsKey(pair.Key)) Both(pair.Value.Item1, pair.Value.Item2, "OnCollisionEnter", true);
		}

		static (int, int) Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}
		internal static bool Under(Transform t, Transform root)
		{
			for (; t != null; t = t.parent) if (t == root) return true;
			return false;
		}
		static bool Moving(Component body) { return body is Rigidbody rb && !rb.isKinematic; }

		static void Both(Collider a, Collider b, string message, bool collision)
		{
			if (!a.Usable || !b.Usable) return;
			Deliver(a, message, collision ? new Collision(b) : (object)b);
			if (!a.Usable || !b.Usable) return;
			Deliver(b, message, collision ? new Collision(a) : (object)a);
		}

		/// <summary>Sends to the live behaviours of the collider's object and of its body's object when that is another.</summary>
		static void Deliver(Collider self, string message, object arg)
		{
			GameObject go = self.gameObject;
			Component body = self.Body();
			foreach (GameObject target in body != null && body.gameObject != go ? new[] { go, body.gameObject } : new[] { go })
				foreach (Component c in target.components.ToArray())
					if (Engine.Live(c)) Engine.Send(c, message, arg, true);
		}
	}

	public static partial class Engine
	{
		static partial void PhysicsStep() { Physics.Step(); }
	}
}
