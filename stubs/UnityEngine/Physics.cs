// Stand-in for the Unity engine API: 2D/3D physics components that keep their settings and simulate nothing.
namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
	}

	public class Collider : Component { }
	public class BoxCollider : Collider { }
	public class Collider2D : Behaviour { }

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
		public void SetPath(int index, Vector2[] points) { }
	}

	// Not Unity API: the public constructor lets a test hand a collision to OnCollisionEnter2D.
	public class Collision2D
	{
		public Collision2D(GameObject other) { gameObject = other; }
		public GameObject gameObject { get; }
		public Transform transform => gameObject.transform;
	}
}
