/*
 * A block that fires a drill missile in one of four directions once its duration reaches zero.
 * Init reads the discount, difference and direction parameters. A direction parameter of Random
 * picks a start direction and then rotates clockwise each next turn end. SetStatusDurationZero
 * hides the block and starts AttackDrillMissile, and IsEndTurnEnd holds the turn end until the
 * block list stops playing the missile.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxDrill : BlockBoxSpecial
{
	public enum Direction
	{
		Up,
		Right,
		Down,
		Left,
		/// <summary>
		/// Max doubles as the count of real directions. Random is a parameter value only and is
		/// never stored in m_direction.
		/// </summary>
		Max,
		Random = 100,
	}
	
	/// <summary>
	/// Z rotation in degrees, indexed by Direction: each step turns a further 90 degrees clockwise.
	/// </summary>
	public static float[] DirectionAngle = new float[]{ 0.0f, -90.0f, -180.0f, -270.0f };
	
	bool m_hide = false;
	
	int m_paramDiscountPercent = 0;
	int m_paramDiffPercent = 0;
	int m_paramDirection = 0;
	
	public GameObject[] m_icon;
	
	Direction m_direction;
	
	enum DiscountStep
	{
		None = 0,
		Doing,
		End,
	}
	DiscountStep m_discountStep = DiscountStep.None;
	
	EffectParticle m_goEffectHit = null;
	
	protected override void Awake()
	{
		base.Awake();
		
		// The icon array is indexed by direction in SetDirection, so it needs exactly one entry
		// per real direction.
		if( m_icon.Length != (int)Direction.Max )
		{
			Debug.LogError( string.Format( "[BlockBoxDrill] Invalid Icon Length {0}/{1}", (int)m_icon.Length, (int)Direction.Max ) );
		}
	}
	
	void OnEnable()
	{
		SetHide( false );
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		m_discountStep = DiscountStep.End;
	}
	

	public override void Init( BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect )
	{
		// Assigned ahead of base.Init so the base setup runs with the drill destroy type already
		// set.
		m_effectDestroyType = Const.EffectType.BoxDrillDestroy;
		base.Init ( blockList, x, y, csv, initDuration, showCreateEffect );
		
		m_paramDiscountPercent = m_csvBlockInfo.param[ 0 ].Data;
		m_paramDiffPercent = m_csvBlockInfo.param[ 1 ].Data;
		m_paramDirection = m_csvBlockInfo.param[ 2 ].Data;
		
		if( m_goEffectHit == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxDrillHit, m_effectParent, m_blockList.effectDepth, out m_goEffectHit );
		}
		
		m_discountStep = DiscountStep.None;
		
		SetHide( false );
		if( m_paramDirection == (int)Direction.Random )
		{
			// Random.Range with int bounds excludes the upper bound, so this yields Up through
			// Left.
			SetDirection( (Direction)Random.Range( 0, (int)Direction.Max ) );
		}
		else
		{
			SetDirection( (Direction)m_paramDirection );
		}

		// Clears any hit effect still shown before the block is reused.
		m_goEffectHit.Stop();
		m_goEffectHit.gameObject.SetActive( false );
	}
	
	void SetHide( bool hide )
	{
		m_hide = hide;
		if( m_hide == true )
		{
			m_goShowUI.SetActive( false );
		}
		else
		{
			m_goShowUI.SetActive( true );
		}
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero ();
		
		SetHide( true );

		// The hidden check always passes right after SetHide(true). The step check alone keeps the
		// missile to one launch per Init.
		if( m_hide == true &&
			m_discountStep == DiscountStep.None )
		{
			m_discountStep = DiscountStep.Doing;
			StartCoroutine( "AttackDrillMissile" );
		}
	}

	IEnumerator AttackDrillMissile()
	{
		// Waits one frame before launching, and another after, so that polling begins only once
		// the missile has been handed to the block list.
		yield return null;

		m_blockList.ShowDrillMissile( transform.localPosition, m_posInBlockList, m_direction, m_paramDiscountPercent, m_paramDiffPercent );
		
		yield return null;
		
		while( m_blockList.IsPlayingDrillMissile() == true )
		{
			yield return null;
		}
		
		m_discountStep = DiscountStep.End;
	}
	
	public override bool IsEndTurnEnd()
	{
		if( m_hide == true &&
			m_discountStep != DiscountStep.End )
		{
			return false;
		}
		
		return base.IsEndTurnEnd ();
	}

	public override bool IsEnableDiscount()
	{
		if( m_hide == true )
		{
			return false;
		}
		
		return base.IsEnableDiscount ();
	}
	
	public override void StartNextTurnEnd ()
	{
		base.StartNextTurnEnd ();
		
		if( m_paramDirection == (int)Direction.Random )
		{
			// Rotates clockwise and wraps around, so Left (3) becomes Up (0).
			Direction next = (Direction)( ( (int)m_direction + 1 ) % (int)Direction.Max );
			SetDirection( next );
		}
	}

	public override void Discount( int discount, bool ballHit, bool sharePair, bool electric )
	{
		base.Discount ( discount, ballHit, sharePair, electric );

		if( ballHit == true )
		{
			// The hit effect plays only while the block survives and is not restarted while
			// already playing.
			if( m_duration > 0 &&
				m_goEffectHit.IsPlaying() == false )
			{
				m_goEffectHit.gameObject.SetActive( true );
				m_goEffectHit.Play();
			}
		}
	}
	
	void SetDirection( Direction direction )
	{
		m_direction = direction;
		for( int i = 0; i < (int)Direction.Max; ++i )
		{
			m_icon[ i ].gameObject.SetActive( i == (int)direction );
		}
	}
}
