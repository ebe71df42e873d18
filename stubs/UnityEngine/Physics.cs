// Stand-in for the Unity engine API: 2D/3D physics components, and a small 2D physics for them. A moving body
// (a Rigidbody2D with a circle) flies by its velocity each fixed step and bounces off static shapes (circles,
// polygons, edges) without friction or loss of speed; triggers get OnTriggerEnter2D and do not bounce. Bodies
// do not meet each other (the game's balls pass through one another). 3D physics keeps its settings only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		internal Rigidbody2D() { Physics2DWorld.all.Add(this); }
		public Vector2 velocity { get; set; }
	}

	public class Collider : Component { }
	public class BoxCollider : Collider { }

	public class Collider2D : Behaviour
	{
		internal Collider2D() { Physics2DWorld.all.Add(this); }
		public bool isTrigger { get; set; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points { get; set; }
	}

	public class PolygonCollider2D : Collider2D
	{
		internal Vector2[][] paths = new Vector2[1][];
		public void SetPath(int index, Vector2[] points)
		{
			if (index >= paths.Length) Array.Resize(ref paths, index + 1);
			paths[index] = points;
		}
	}

	public class Collision2D
	{
		internal Collision2D(GameObject other) { gameObject = other; }
		public GameObject gameObject { get; }
		public Transform transform => gameObject.transform;
	}

	// Not Unity API: the physics step FrameLoop runs after FixedUpdate.
	internal static class Physics2DWorld
	{
		// A static shape in world space: a circle (center, radius) or segments (closed for a polygon).
		class Shape
		{
			public Collider2D collider;
			public Vector2 center;
			public float radius;
			public List<(Vector2 a, Vector2 b)> segments;
			public bool closed;
		}

		// Collider pairs (moving, static) touching after the last step: a trigger is entered once.
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		// Every body and collider made, so a step need not look through every object.
		internal static readonly List<Component> all = new List<Component>();
		const int MaxBounces = 16;

		internal static void Reset() => touching.Clear();

		static bool Live(Collider2D c) => c != null && c.m_enabled && c.gameObject.live;

		internal static void Step(float dt)
		{
			var bodies = new List<Rigidbody2D>();
			var shapes = new List<Shape>();
			all.RemoveAll(c => c.destroyed);
			foreach (var c in all)
				if (c.gameObject.live)
				{
					if (c is Rigidbody2D body) bodies.Add(body);
					else if (c is Collider2D col && col.m_enabled && c.GetComponentInParent<Rigidbody2D>() == null && ToShape(col) is Shape s) shapes.Add(s);
				}
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (var body in bodies)
				if (body.gameObject.live) Move(body, shapes, dt, now);
			touching = now;
		}

		static Shape ToShape(Collider2D c)
		{
			var t = c.transform;
			var s = new Shape { collider = c, center = t.position };
			if (c is CircleCollider2D circle)
			{
				var scale = t.lossyScale;
				s.radius = circle.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
				return s;
			}
			Vector2[] points = c is EdgeCollider2D edge ? edge.points : c is PolygonCollider2D poly ? poly.paths[0] : null;
			if (points == null || points.Length < 2) return null;
			s.closed = c is PolygonCollider2D;
			s.segments = new List<(Vector2, Vector2)>();
			int n = s.closed ? points.Length : points.Length - 1;
			for (int i = 0; i < n; i++)
				s.segments.Add((t.TransformPoint(points[i]), t.TransformPoint(points[(i + 1) % points.Length])));
			return s;
		}

		// Flies the body's circle along its velocity for dt, bouncing off the first static shape in its way each
		// time (a swept test, so no speed passes through a shape), and sends the messages of each contact.
		static void Move(Rigidbody2D body, List<Shape> shapes, float dt, HashSet<(Collider2D, Collider2D)> now)
		{
			CircleCollider2D circle = null;
			foreach (var c in body.gameObject.GetComponentsInChildren<CircleCollider2D>())
				if (c.m_enabled && c.GetComponentInParent<Rigidbody2D>() == body) { circle = c; break; }
			Transform t = body.transform;
			if (circle == null)
			{
				t.position += (Vector3)(body.velocity * dt);
				return;
			}
			var scale = circle.transform.lossyScale;
			float r = circle.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
			for (int bounce = 0; bounce <= MaxBounces && dt > 0 && Live(circle) && body.gameObject.live; bounce++)
			{
				Vector2 v = body.velocity, from = circle.transform.position, d = v * dt;
				float first = 1;
				Shape hit = null;
				Vector2 normal = Vector2.zero;
				if (!circle.isTrigger)
					foreach (var s in shapes)
						if (!s.collider.isTrigger && Live(s.collider) && Sweep(s, from, d, r, out float at, out Vector2 n) && at < first)
						{
							first = at; hit = s; normal = n;
						}
				var entered = new List<Collider2D>();
				foreach (var s in shapes)
					if ((s.collider.isTrigger || circle.isTrigger) && s != hit && Live(s.collider) && Touches(s, from, d * first, r))
						if (now.Add((circle, s.collider)) && !touching.Contains((circle, s.collider))) entered.Add(s.collider);
				t.position += (Vector3)(d * first);
				dt *= 1 - first;
				// The triggers passed on the way come before the contact that ends the move.
				foreach (var c in entered)
					Send(body, circle, c, "OnTriggerEnter2D", c, circle);
				if (hit == null) break;
				// A trigger's script that sent the ball elsewhere or another way leaves this contact unmade.
				if (body.velocity != v || ((Vector2)circle.transform.position - (from + d * first)).magnitude > 0.01f) continue;
				body.velocity = v - normal * (2 * Dot(v, normal));
				Send(body, circle, hit.collider, "OnCollisionEnter2D", new Collision2D(hit.collider.gameObject), new Collision2D(body.gameObject));
			}
		}

		// The message goes to the scripts of each collider's object and of the body the mover belongs to,
		// while they are still in play.
		static void Send(Rigidbody2D body, Collider2D mover, Collider2D other, string message, object toMover, object toOther)
		{
			if (!Live(mover) || !Live(other)) return;
			other.gameObject.SendMessage(message, toOther, SendMessageOptions.DontRequireReceiver);
			mover.gameObject.SendMessage(message, toMover, SendMessageOptions.DontRequireReceiver);
			if (body.gameObject != mover.gameObject) body.gameObject.SendMessage(message, toMover, SendMessageOptions.DontRequireReceiver);
		}

		// The earliest fraction of the move d (from p, radius r) at which the circle meets the shape while moving
		// into it, and the contact normal pointing back at the circle.
		static bool Sweep(Shape s, Vector2 p, Vector2 d, float r, out float at, out Vector2 normal)
		{
			at = float.MaxValue;
			normal = Vector2.zero;
			if (s.segments == null) return Ray(p, d, s.center, r + s.radius, ref at, ref normal);
			bool any = false;
			foreach (var (a, b) in s.segments)
			{
				Vector2 e = b - a;
				float len = e.magnitude;
				if (len < 1e-6f) continue;
				var n = new Vector2(-e.y / len, e.x / len);
				float dist = Dot(p - a, n);
				if (dist < 0) { n = -n; dist = -dist; }
				float dn = Dot(d, n);
				if (dn < 0 && dist >= r - 1e-3f)
				{
					float k = Math.Max(0, (dist - r) / -dn);
					float along = Dot(p + d * k - a, e) / len;
					if (k <= 1 && along >= 0 && along <= len && k < at) { at = k; normal = n; any = true; }
				}
				any |= Ray(p, d, a, r, ref at, ref normal);
			}
			return any;
		}

		// A point moving from p by d meets the circle (c, r) while heading into it: the fraction and the normal.
		static bool Ray(Vector2 p, Vector2 d, Vector2 c, float r, ref float at, ref Vector2 normal)
		{
			Vector2 m = p - c;
			float a = Dot(d, d), b = Dot(m, d), cc = Dot(m, m) - r * r;
			if (a < 1e-12f || b >= 0) return false;
			float disc = b * b - a * cc;
			if (disc < 0) return false;
			float k = Math.Max(0, (-b - (float)Math.Sqrt(disc)) / a);
			if (k > 1 || k >= at || cc < -2 * r * 1e-3f) return false;
			at = k;
			normal = (m + d * k).normalized;
			return true;
		}

		// Whether the circle (radius r) moving from p by d overlaps the shape on its way.
		static bool Touches(Shape s, Vector2 p, Vector2 d, float r)
		{
			if (s.segments == null) return Distance(s.center, p, p + d) < r + s.radius;
			foreach (var (a, b) in s.segments)
				if (SegmentDistance(a, b, p, p + d) < r) return true;
			return s.closed && Inside(s.segments, p + d);
		}

		static bool Inside(List<(Vector2 a, Vector2 b)> edges, Vector2 q)
		{
			bool inside = false;
			foreach (var (a, b) in edges)
				if ((a.y > q.y) != (b.y > q.y) && q.x < a.x + (q.y - a.y) * (b.x - a.x) / (b.y - a.y)) inside = !inside;
			return inside;
		}

		static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
			if (d1 * d2 < 0 && d3 * d4 < 0) return 0;
			return Math.Min(Math.Min(Distance(c, a, b), Distance(d, a, b)), Math.Min(Distance(a, c, d), Distance(b, c, d)));
		}

		// From the point q to the segment ab.
		static float Distance(Vector2 q, Vector2 a, Vector2 b)
		{
			Vector2 e = b - a;
			float l = Dot(e, e), k = l < 1e-12f ? 0 : Math.Max(0, Math.Min(1, Dot(q - a, e) / l));
			return (q - (a + e * k)).magnitude;
		}

		static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
	}
}
