/*
 * A child collider that finds its parent Ball on Awake and forwards every 2D collision to it; the
 * hit-beyond flag resets whenever the object is disabled.
 */
using UnityEngine;

public class BallCollider : MonoBehaviour
{
	protected Ball m_ball;
	public Ball ball { get { return m_ball; } }

	bool m_isHitBeyond = false;
	public bool isHitBeyond { get { return m_isHitBeyond; } set { m_isHitBeyond = value; } }

	protected virtual void Awake()
	{
		m_ball = gameObject.GetComponentInParent<Ball>();
		if ( m_ball == null )
		{
			Debug.LogError( "[BallCollider] Parent is not Ball : " + name );
		}
	}

	void OnDisable()
	{
		m_isHitBeyond = false;
	}

	void OnCollisionEnter2D( Collision2D other )
	{
		m_ball.CollisionGameObject( other );
	}
}
