// Stand-in for Unity's 2D physics, without forces: circle and box colliders, ray casts, circle overlaps
// and the trigger Enter/Stay/Exit messages. Rigidbody2D, HingeJoint2D and PointEffector2D hold values only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static string[] _layers = new string[32];
		public int value;
		internal static void SetUserLayers(string[] names)
		{
			_layers = new string[32];
			new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.CopyTo(_layers, 0);
			names.CopyTo(_layers, 8);
		}
		public static int NameToLayer(string layerName) => Array.IndexOf(_layers, layerName);
		public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public enum RigidbodyType2D { Dynamic, Kinematic, Static }

	public class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType;
		public float mass = 1;
	}

	public class HingeJoint2D : Behaviour { public Rigidbody2D connectedBody; }
	public class PointEffector2D : Behaviour { public float forceMagnitude; }

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		/// <summary>
		/// There is no offset field, so each shape is centred exactly on the transform position,
		/// unlike Unity, whose Collider2D.offset shifts the shape.
		/// </summary>
		internal Vector2 Center => transform.position;
		internal bool Live => enabled && gameObject.activeInHierarchy;
		/// <summary>The nearest point of the shape to p (p itself when inside).</summary>
		internal abstract Vector2 Closest(Vector2 p);
		internal abstract float Raycast(Vector2 origin, Vector2 direction, out Vector2 normal);
		internal bool Overlaps(Collider2D other)
		{
			if (other is CircleCollider2D circle) return Vector2.Distance(Closest(circle.Center), circle.Center) <= circle.WorldRadius;
			if (this is CircleCollider2D) return other.Overlaps(this);
			return ((BoxCollider2D)this).Separated((BoxCollider2D)other) == false;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
		internal override Vector2 Closest(Vector2 p)
		{
			var d = p - Center;
			return d.magnitude <= WorldRadius ? p : Center + d.normalized * WorldRadius;
		}
		internal override float Raycast(Vector2 origin, Vector2 direction, out Vector2 normal)
		{
			var m = origin - Center;
			float r = WorldRadius, b = Vector2.Dot(m, direction), c = Vector2.Dot(m, m) - r * r;
			normal = -direction;
			if (c <= 0) return 0;
			float disc = b * b - c;
			if (b > 0 || disc < 0) return -1;
			float t = -b - (float)Math.Sqrt(disc);
			normal = (origin + direction * t - Center).normalized;
			return t;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		private Vector2 Half => new Vector2(size.x * Math.Abs(transform.lossyScale.x), size.y * Math.Abs(transform.lossyScale.y)) / 2;
		private Vector2 Local(Vector2 world) => Quaternion.Inverse(transform.rotation) * (Vector3)(world - Center);
		private Vector2 World(Vector2 local) => Center + (Vector2)(transform.rotation * (Vector3)local);
		internal override Vector2 Closest(Vector2 p)
		{
			var l = Local(p);
			return World(new Vector2(Mathf.Clamp(l.x, -Half.x, Half.x), Mathf.Clamp(l.y, -Half.y, Half.y)));
		}
		internal override float Raycast(Vector2 origin, Vector2 direction, out Vector2 normal)
		{
			Vector2 o = Local(origin), d = Quaternion.Inverse(transform.rotation) * (Vector3)direction, h = Half;
			normal = -direction;
			if (Math.Abs(o.x) <= h.x && Math.Abs(o.y) <= h.y) return 0;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			Vector2 n = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y, ha = axis == 0 ? h.x : h.y;
				if (Math.Abs(da) < 1e-9f) { if (Math.Abs(oa) > ha) return -1; continue; }
				float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > tMin) { tMin = t1; n = axis == 0 ? new Vector2(-Math.Sign(da), 0) : new Vector2(0, -Math.Sign(da)); }
				tMax = Math.Min(tMax, t2);
			}
			if (tMin > tMax || tMin < 0) return -1;
			normal = transform.rotation * (Vector3)n;
			return tMin;
		}
		private Vector2[] Corners() => new[] { World(new Vector2(-Half.x, -Half.y)), World(new Vector2(Half.x, -Half.y)), World(new Vector2(Half.x, Half.y)), World(new Vector2(-Half.x, Half.y)) };
		internal bool Separated(BoxCollider2D other)
		{
			var axes = new[] { transform.rotation * Vector3.right, transform.rotation * Vector3.up, other.transform.rotation * Vector3.right, other.transform.rotation * Vector3.up };
			foreach (Vector2 axis in axes)
			{
				var a = Corners().Select(c => Vector2.Dot(c, axis)).ToList();
				var b = other.Corners().Select(c => Vector2.Dot(c, axis)).ToList();
				if (a.Max() < b.Min() || b.Max() < a.Min()) return true;
			}
			return false;
		}
	}

	public struct RaycastHit2D
	{
		public Vector2 point, normal;
		public float distance;
		public Collider2D collider;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		private static HashSet<(Collider2D, Collider2D)> _pairs = new HashSet<(Collider2D, Collider2D)>();
		private static readonly bool[,] _ignored = new bool[32, 32];
		internal static void Reset()
		{
			_pairs.Clear();
			Array.Clear(_ignored, 0, _ignored.Length);
		}

		/// <summary>The layer collision matrix: pairs of these layers get no trigger messages.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => _ignored[layer1, layer2] = _ignored[layer2, layer1] = ignore;

		private static IEnumerable<Collider2D> Colliders(int layerMask = -1) =>
			Engine.Live().Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0).SelectMany(g => g._components).OfType<Collider2D>().Where(c => c.Live);

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			direction = direction.normalized;
			// On a miss this struct is returned with a null collider and a distance of
			// float.MaxValue, unlike Unity, whose empty hit has a distance of 0.
			var best = new RaycastHit2D { distance = float.MaxValue };
			foreach (var c in Colliders(layerMask))
			{
				float t = c.Raycast(origin, direction, out var normal);
				if (t >= 0 && t <= distance && t < best.distance)
					best = new RaycastHit2D { point = origin + direction * t, normal = normal, distance = t, collider = c };
			}
			return best;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
			Colliders(layerMask).Where(c => Vector2.Distance(c.Closest(point), point) <= radius).ToArray();

		internal static Collider2D OverlapPoint(Vector2 point) =>
			Colliders().Where(c => Vector2.Distance(c.Closest(point), point) < 1e-4f).OrderBy(c => Vector2.Distance(c.Center, point)).FirstOrDefault();

		/// <summary>Sends the trigger messages of this frame to both sides of each pair with a trigger.</summary>
		internal static void Step()
		{
			var all = Colliders().ToList();
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (var a in all.Where(c => c.isTrigger))
				foreach (var b in all)
					if (a.gameObject != b.gameObject && !_ignored[a.gameObject.layer, b.gameObject.layer] && !now.Contains((b, a)) && a.Overlaps(b)) now.Add((a, b));
			foreach (var pair in _pairs.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1))).ToList())
				Send(pair, "OnTriggerExit2D");
			foreach (var pair in now)
			{
				if (!_pairs.Contains(pair) && !_pairs.Contains((pair.Item2, pair.Item1))) Send(pair, "OnTriggerEnter2D");
				Send(pair, "OnTriggerStay2D");
			}
			_pairs = now;
		}

		private static void Send((Collider2D a, Collider2D b) pair, string message)
		{
			if (pair.a.gameObject.activeInHierarchy) Engine.SendToObject(pair.a.gameObject, message, pair.b);
			if (pair.b.gameObject.activeInHierarchy) Engine.SendToObject(pair.b.gameObject, message, pair.a);
		}
	}
}
