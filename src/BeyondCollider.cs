/*
 * Sits on a child of a Beyond and sends a non-preview ball to it only on that ball's second
 * trigger contact. The first contact only marks the ball's BallCollider.
 */
using UnityEngine;

public class BeyondCollider : MonoBehaviour
{
	Beyond m_beyond;
	public Beyond beyond
	{
		get { return m_beyond; }
	}

	void Awake()
	{
		// Searches this object and its parents. If none is found, the error is logged and later
		// triggers will fail.
		m_beyond = gameObject.GetComponentInParent<Beyond>();

		if (m_beyond == null)
		{
			Debug.LogError("[BeyondCollider] Parent is not Beyond : " + name);
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.tag != "Ball")
			return;

		BallCollider ballCollider = other.gameObject.GetComponent<BallCollider>();

		if (ballCollider.ball.isPreviewBall)
			return;

		// The flag lives on the ball, so any later contact teleports it, whichever collider it
		// touches.
		if (ballCollider.isHitBeyond)
		{
			m_beyond.TriggerBall(ballCollider.ball);
		}
		else
		{
			ballCollider.isHitBeyond = true;
		}
	}
}
