/*
 * A block that, once its duration reaches zero, throws fireballs at randomly chosen normal blocks
 * around it. Init reads the range, target count and discount multiplier and starts a looping
 * default effect. SetStatusDurationZero stops that effect, hides the block and starts
 * AttackFireBall. AttackFireBall uses GetFireCount to pick the targets and sends one fireball to
 * each through the block list. IsEndTurnEnd holds the turn end until the fireballs and the destroy
 * effect have both finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlockBoxFire : BlockBoxSpecial
{
	bool m_hide = false;

	int m_paramBlockRange = 0;
	int m_paramTargetBlockCount = 0;
	int m_paramDiscountMulti = 0;
	
	/// <summary>
	/// Parent for the default effect, kept apart from m_effectParent where the hit effect is
	/// loaded.
	/// </summary>
	public GameObject m_effectParentDefault;
	
	EffectParticle m_goEffectDefault = null;
	EffectParticle m_goEffectHit = null;
	
	/// <summary>
	/// Targets of the current attack, overwritten by each GetFireCount call made from
	/// AttackFireBall.
	/// </summary>
	List< Vector2 > m_targetPosInBlockList;
	
	enum DiscountStep
	{
		None = 0,
		Doing,
		End,
	}
	DiscountStep m_discountStep = DiscountStep.None;
	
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
		// Assigned before base.Init so the base setup already uses the fire destroy type.
		m_effectDestroyType = Const.EffectType.BoxFireDestroy;
		base.Init ( blockList, x, y, csv, initDuration, showCreateEffect );
		
		m_paramBlockRange = m_csvBlockInfo.param[ 0 ].Data;
		m_paramTargetBlockCount = m_csvBlockInfo.param[ 1 ].Data;
		m_paramDiscountMulti = m_csvBlockInfo.param[ 2 ].Data;

		if( m_goEffectDefault == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxFireDefault, m_effectParentDefault, m_blockList.effectDepth, out m_goEffectDefault );
		}

		if( m_goEffectHit == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxFireHit, m_effectParent, m_blockList.effectDepth, out m_goEffectHit );
		}
		
		m_discountStep = DiscountStep.None;
		
		// The default effect plays from Init until SetStatusDurationZero stops it.
		m_goEffectDefault.gameObject.SetActive( true );
		m_goEffectDefault.Play();
		
		m_goEffectHit.Stop();
		m_goEffectHit.gameObject.SetActive( false );
	}
	
	public override void Discount ( int discount, bool ballHit, bool sharePair, bool electric )
	{
		base.Discount ( discount, ballHit, sharePair, electric );
		
		if( ballHit == true )
		{
			int top = Mathf.Max( (int)m_posInBlockList.x - m_paramBlockRange, 0 );
			int bottom = Mathf.Min( (int)m_posInBlockList.x + m_paramBlockRange, 6 );
			
			int left = Mathf.Max( (int)m_posInBlockList.y - m_paramBlockRange, 0 );
			int right = Mathf.Min( (int)m_posInBlockList.y + m_paramBlockRange, 8 );
			
			// Ball hits start the hit effect only when it is not already playing, so rapid hits do
			// not restart it.
			if( m_goEffectHit.IsPlaying() == false )
			{
				m_goEffectHit.gameObject.SetActive( true );
				m_goEffectHit.Play();
			}
		}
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
		
		m_goEffectDefault.Stop();
		m_goEffectDefault.gameObject.SetActive( false );
		
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxFireDestroy );
		
		SetHide( true );
		
		// The hidden flag is true right after SetHide. The step check keeps the attack to one run
		// per Init.
		if( m_hide == true &&
		    m_discountStep == DiscountStep.None )
		{
			m_discountStep = DiscountStep.Doing;
			StartCoroutine( "AttackFireBall" );
		}
	}

	IEnumerator AttackFireBall()
	{
		// One frame passes before targets are picked.
		yield return null;
		
		GetFireCount( out m_targetPosInBlockList );
		
		Vector3 from = transform.localPosition;
		for( int i = 0; i < m_targetPosInBlockList.Count; ++i )
		{
			int blockX = (int)m_targetPosInBlockList[ i ].x;
			int blockY = (int)m_targetPosInBlockList[ i ].y;
			// Converts a grid cell to local coordinates at 122 units per cell, with rows going
			// downward. Cell (2,3) maps to (244, -366).
			Vector3 to = new Vector3( 122 * blockX, -122 * blockY, 0.0f );
			
			m_blockList.ShowFireBall( from, to, m_posInBlockList, new Vector2( blockX, blockY ), m_paramDiscountMulti );
		}
		
		yield return null;

		// The attack ends only when both the fireballs and the block's own destroy effect are
		// idle.
		while( m_blockList.IsPlayingFireBall() == true ||
					m_effectDestory.IsPlaying() == true )
		{
			yield return null;
		}
			
		m_discountStep = DiscountStep.End;
	}
	
	/// <summary>
	/// Fills posInBlockList with up to m_paramTargetBlockCount shuffled grid positions of non-iced
	/// normal blocks inside the clamped square around this block, and returns how many it found.
	/// </summary>
	public int GetFireCount( out List< Vector2 > posInBlockList )
	{
		posInBlockList = new List<Vector2>();
		
		int blockX = (int)m_posInBlockList.x;
		int blockY = (int)m_posInBlockList.y;
		
		// The square is clamped to columns 0 to 6 and rows 0 to 8. At range 1 from column 0, row
		// 4, it covers columns 0 to 1 and rows 3 to 5.
		int top = Mathf.Max( 0, blockY - m_paramBlockRange );
		int bottom = Mathf.Min( 8, blockY + m_paramBlockRange );

		int left = Mathf.Max( 0, blockX - m_paramBlockRange );
		int right = Mathf.Min( 6, blockX + m_paramBlockRange );
		
		List< BlockInfo > blockList = m_blockList.GetBlockBoxNormalEnableList( left, right, top, bottom );
		List< BlockBoxNormal > excetedlockList = new List<BlockBoxNormal>();
		for( int i = 0; i < blockList.Count; ++i )
		{
			if( top <= (int)blockList[ i ].block.posInBlockList.y && (int)blockList[ i ].block.posInBlockList.y <= bottom &&
				left <= (int)blockList[ i ].block.posInBlockList.x && (int)blockList[ i ].block.posInBlockList.x <= right )
			{
				BlockBoxNormal normal = (BlockBoxNormal)blockList[ i ].block;
				// Blocks in the ice state are never targeted.
				if( normal != null && normal.IsStateIce() == false )
				{
					excetedlockList.Add( normal );
				}
			}
		}
		
		posInBlockList.Clear();
		
		BaseShuffle.ShuffleList( excetedlockList );
		
		// When fewer candidates exist than the target count, every candidate is used. When there
		// are none, the list stays empty and no fireball is shown.
		int targetCount = Mathf.Min( excetedlockList.Count, m_paramTargetBlockCount );
		for( int i = 0; i < targetCount; ++i )
		{
			posInBlockList.Add( excetedlockList[ i ].posInBlockList );
		}
		
		return posInBlockList.Count;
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
}
