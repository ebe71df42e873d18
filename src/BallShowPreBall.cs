/*
 * A hidden-sprite preview ball that records each distinct block box it touches. Once that count
 * exceeds the configured maximum, it acts as if it hit the bottom wall, which stops it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallShowPreBall : Ball
{
	int m_collisionBoxMax;
	List<int> m_collisionBoxPosInt = new List<int>();
	
	public int collisionBoxCount { get { return m_collisionBoxPosInt.Count; } }

	protected override void Awake()
	{
		base.Awake();
		m_goBallSprite.gameObject.SetActive( false );
	}

	public void InitPreviewBall( int idx )
	{
		isPreviewBall = true;
		name = string.Format( "PreBall_{0:00}", idx );
	}

	public void SetCollisionBoxMax( int collisionBoxMax )
	{
		m_collisionBoxMax = collisionBoxMax;
		// Clearing the recorded boxes here lets each preview run start counting from zero.
		m_collisionBoxPosInt.Clear();
	}

	public override void CollisionWallBottom()
	{
		base.CollisionWallBottom();
		Stop();
	}

	public override void CollisionGameObject( Collision2D other )
	{
		if ( other.gameObject.tag == "WallBottom" )
		{
			if ( m_ignoreCollisionWallBottom ) return;

			CollisionWallBottom();
		}
		if ( other.gameObject.tag == "BlockBox" )
		{
			// The collider sits on a child of the box, so the BlockBox is read from the parent.
			BlockBox box = other.transform.parent.gameObject.GetComponent<BlockBox>();
			int box_posInt = ConvertToPosInt( box.posInBlockList );
			for ( int i = 0; i < m_collisionBoxPosInt.Count; ++i )
			{
				if ( m_collisionBoxPosInt[i] == box_posInt )
				{
					return;
				}
			}
			m_collisionBoxPosInt.Add( box_posInt );
			// With a maximum of 2, the third distinct box ends the preview; repeat hits on a
			// recorded box return early and count nothing.
			if ( m_collisionBoxPosInt.Count > m_collisionBoxMax )
			{
				CollisionWallBottom();
			}
		}
	}

	/// <summary>
	/// Packs a grid position into one key, such as (3,5) into 3005; keys stay distinct for
	/// non-negative integer positions while y is below 1000.
	/// </summary>
	static int ConvertToPosInt( Vector2 pos )
	{
		return ( int )( pos.x * 1000 + pos.y );
	}
}
