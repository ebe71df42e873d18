/*
 * Keeps any EdgeCollider2D points and the first PolygonCollider2D path equal to m_points, copying
 * them on Awake and every frame. Setting m_reload re-fetches the collider components once, so
 * colliders added later are picked up.
 */
using UnityEngine;



public class ColliderPoint : MonoBehaviour
{
	public bool m_reload = false;
	public Vector2[] m_points = null;

	private EdgeCollider2D m_edgeCollider = null;
	private PolygonCollider2D m_polygonCollider = null;



	void Awake()
	{
		Reload();
	}

	void Reload()
	{
		m_edgeCollider = gameObject.GetComponent<EdgeCollider2D>();
		if (m_edgeCollider)
		{
			m_edgeCollider.points = m_points;
		}

		m_polygonCollider = gameObject.GetComponent<PolygonCollider2D>();
		if (m_polygonCollider)
		{
			m_polygonCollider.SetPath(0, m_points);
		}
	}

	void Update()
	{
		if (m_reload)
		{
			m_reload = false;
			Reload();
		}

		if (m_edgeCollider)
		{
			m_edgeCollider.points = m_points;
		}

		if (m_polygonCollider)
		{
			m_polygonCollider.SetPath(0, m_points);
		}
	}
}
