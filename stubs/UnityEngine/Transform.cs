// Stand-in for the Unity engine API: Transform (hierarchy and local/world position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => m_parent; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
				if ((t = t.children.Find(c => c.gameObject.m_name == part)) is null) return null;
			return t;
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (ReferenceEquals(p, m_parent)) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_parent?.children.Remove(this);
			m_parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				if (p != null) { var ps = p.lossyScale; scale = new Vector3(scale.x * Inv(ps.x), scale.y * Inv(ps.y), scale.z * Inv(ps.z)); }
				localScale = scale;
			}
			// A child takes its parent's place: in the scene, or held outside it like a prefab.
			if (p != null) FrameLoop.SetScene(gameObject, p.gameObject.inScene);
			gameObject.Refresh();
		}

		public Vector3 position
		{
			get => m_parent is null ? localPosition : m_parent.TransformPoint(localPosition);
			set => localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent is null ? localRotation : m_parent.rotation * localRotation;
			set => localRotation = m_parent is null ? value : Conj(m_parent.rotation) * value;
		}

		/// <summary>
		/// The local scales are multiplied axis by axis, ignoring rotation. Unity derives
		/// lossyScale from the world matrix, so the two differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				var s = localScale;
				return m_parent is null ? s : Mul(m_parent.lossyScale, s);
			}
		}

		public Vector3 eulerAngles => rotation.eulerAngles;

		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

		public Vector3 TransformPoint(Vector3 position)
		{
			var v = localRotation * Mul(localScale, position) + localPosition;
			return m_parent is null ? v : m_parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			var v = Conj(localRotation) * ((m_parent is null ? position : m_parent.InverseTransformPoint(position)) - localPosition);
			var s = localScale;
			return new Vector3(v.x * Inv(s.x), v.y * Inv(s.y), v.z * Inv(s.z));
		}

		static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Quaternion Conj(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
		// Like Unity, a zero scale inverts to zero.
		static float Inv(float s) => s == 0 ? 0 : 1 / s;
	}
}
