/*
 * Trigger handler for the iron ball. The top wall always ends it, and a side wall ends it only
 * while the ball moves toward that wall. Active block boxes that allow a discount lose their whole
 * duration.
 */
using UnityEngine;

public class BallIronCollider : BallCollider
{
	BallIron m_ballIron;

	protected override void Awake()
	{
		base.Awake();
		// Assumes the parent Ball is a BallIron; any other type makes this cast throw.
		m_ballIron = ( BallIron )m_ball;
	}

	void OnTriggerEnter2D( Collider2D other )
	{
		if ( other.gameObject.tag == "WallTop" ||
		     (other.gameObject.tag == "WallLeft" && m_ball.rigid.velocity.x < 0 ) ||
		     (other.gameObject.tag == "WallRight" && m_ball.rigid.velocity.x > 0 ) )
		{
			m_ballIron.CollideWall();
		}
		else if ( other.gameObject.tag == "BlockBox" )
		{
			BlockBoxCollider box = other.gameObject.GetComponent<BlockBoxCollider>();
			if ( other.gameObject.activeSelf && box.blockBox.IsEnableDiscount() )
			{
				box.blockBox.Discount( box.blockBox.duration, false );
			}
		}
	}
}
