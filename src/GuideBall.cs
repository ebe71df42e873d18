/*
 * Caches the length of the ball's local position, recomputing the magnitude only when the position
 * has changed since the last read; enabling the object clears the cache.
 */
using UnityEngine;

public class GuideBall : MonoBehaviour
{
	public UISprite m_goBallSprite;
	private Transform m_trans;
	private float m_positionMagnitude;
	private Vector3 m_position = Vector3.zero;
	private int m_preBallIdx;

	public float positionMagnitude
	{
		get
		{
			if (m_position != m_trans.localPosition)
			{
				m_position = m_trans.localPosition;
				m_positionMagnitude = m_position.magnitude;
			}
			return m_positionMagnitude;
		}
	}
	public int preBallIdx
	{
		get { return m_preBallIdx; }
		set { m_preBallIdx = value; }
	}

	private void Awake()
	{
		m_trans = transform;
	}

	private void OnEnable()
	{
		m_position = Vector3.zero;
		m_positionMagnitude = 0.0f;
	}

	public void Init(float alpha)
	{
		m_goBallSprite.alpha = alpha;
	}
}
