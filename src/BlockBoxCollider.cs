/*
 * Forwards 2D collisions and trigger entries from objects tagged Ball to the BlockBox found on
 * this object or a parent, ignoring preview balls.
 */
using UnityEngine;

public class BlockBoxCollider : MonoBehaviour
{
	private BlockBox m_blockBox;

	public BlockBox blockBox
	{
		get { return m_blockBox; }
	}

	private void Awake()
	{
		m_blockBox = gameObject.GetComponentInParent<BlockBox>();
		if (m_blockBox == null)
		{
			Debug.LogError("[BlockBoxCollider] Parent is not BlockBox : " + gameObject.name);
		}
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.tag != "Ball")
		{
			return;
		}

		Ball ball = other.gameObject.GetComponent<Ball>();
		if (ball.isPreviewBall)
		{
			return;
		}

		m_blockBox.CollisionBall(ball);
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.tag != "Ball")
		{
			return;
		}

		// Triggers reach the Ball through its BallCollider, while solid collisions read the Ball
		// directly.
		BallCollider ball = other.gameObject.GetComponent<BallCollider>();
		if (ball.ball.isPreviewBall)
		{
			return;
		}

		m_blockBox.TriggerBall(ball.ball);
	}
}
