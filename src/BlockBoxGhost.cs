/*
 * A block that switches between hidden and visible each turn, and cannot be hit while hidden.
 * UpdateNextTurn decides the new state, but the visual change waits until StartNextTurnEnd runs
 * UpdateWaiting, which plays a squash-and-restore scale animation when the state changed.
 * IsEndNextTurnEnd holds the next-turn end until that animation sequence clears
 * m_isWaitNextTurnEnd. The hidden flag is written to and read from the saved parameter array.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxGhost : BlockBoxSpecial
{
	public GameObject m_goHideUI;
	
	bool m_hide = false;
	/// <summary>
	/// The hidden state before the latest UpdateNextTurn, compared with m_hide to decide whether to
	/// animate.
	/// </summary>
	bool m_hidePre = false;
	
	public TweenScale m_goTweenScale;
	
	bool m_isWaitNextTurnEnd = false;
	
	/// <summary>
	/// When set by SetEnableDiscount, lets a hidden block accept discounts. Only Init clears it.
	/// </summary>
	bool m_isEnableDiscount = false;
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		m_isWaitNextTurnEnd = false;
	}
	
	public override void Init( BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect )
	{
		m_effectDestroyType = Const.EffectType.BoxDestroy;
		base.Init ( blockList, x, y, csv, initDuration, showCreateEffect );
		
		m_hide = true;
		m_hidePre = false;
		m_isEnableDiscount = false;
		m_isWaitNextTurnEnd = false;
		
		m_goTweenScale.enabled = false;
	}

	public override void LoadFromParam( int[] param )
	{
		base.LoadFromParam( param );
		
		// Reads one slot after the base parameters and advances the index, mirroring SaveToParam;
		// the two must stay in the same order.
		m_hide = param[ m_paramIdx ] == 1 ? true : false;
		SetHide( m_hide );
		m_paramIdx++;
	}
	
	public override void SaveToParam( int[] param )
	{
		base.SaveToParam( param );

		param[ m_paramIdx ] = m_hide == true ? 1 : 0;
		m_paramIdx++;
	}
	
	public override void SetStatusEnable()
	{
		base.SetStatusEnable();
		
		m_hide = true;
		SetHide( m_hide );
	}
	
	void SetHide( bool hide )
	{
		if( hide == true )
		{
			m_goShowUI.SetActive( false );
			// Deactivating the collider object also stops balls from hitting the block while
			// hidden.
			m_collider.gameObject.SetActive( false );
			
			m_goHideUI.SetActive( true );
		}
		else
		{
			m_goShowUI.SetActive( true );
			m_collider.gameObject.SetActive( true );
			
			m_goHideUI.SetActive( false );
		}
	}
	
	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero();
		
		m_goHideUI.SetActive( false );
	}

	public override void UpdateNextTurn( int x, int y, bool firstTurn )
	{
		base.UpdateNextTurn( x, y, firstTurn );
	  	
		// Reaching row 7 forces the block visible at once; any other row just flips the state.
		if( y == 7 )
		{
			m_hidePre = m_hide;
			m_hide = false;

			SetHide( m_hide );
		}
		else
		{
			m_hidePre = m_hide;
			m_hide = !m_hide;
		}
		
		if( firstTurn == true )
		{
			// On the first turn the visuals show the inverse of the new state.
			SetHide( !m_hide );
		}
	}

	public override bool IsEnableDiscount()
	{
		if( m_hide == true && m_isEnableDiscount == false )
		{
			return false;
		}
		
		return base.IsEnableDiscount ();
	}
	
	IEnumerator UpdateWaiting()
	{
		if( m_hidePre != m_hide )
		{
			// Shows the old state, then after 0.33 seconds squashes the width to zero, switches to
			// the new state, and expands it back.
			SetHide( !m_hide );
			yield return new WaitForSeconds( 0.33f );
			SoundManager.Inst.PlaySfx( Const.SoundType.BoxGhostChange );
			
			float duration = 0.33f;
			m_goTweenScale.from = new Vector3( 1.0f, 1.0f, 1.0f );
			m_goTweenScale.to = new Vector3( 0.0f, 1.0f, 1.0f );
			m_goTweenScale.duration = duration;
			m_goTweenScale.enabled = true;
			m_goTweenScale.ResetToBeginning();
			// Waits for the tween component to disable itself, which marks the squash as finished.
			while( m_goTweenScale.enabled == true )
			{
				yield return null;
			}
			
			SetHide( m_hide );
			
			m_goTweenScale.from = new Vector3( 0.0f, 1.0f, 1.0f );
			m_goTweenScale.to = new Vector3( 1.0f, 1.0f, 1.0f );
			m_goTweenScale.duration = duration;
			m_goTweenScale.enabled = true;
			m_goTweenScale.ResetToBeginning();
		}
		else
		{
			SetHide( m_hide );
		}
		
		// The expand tween runs during this final 0.2-second wait, before the next-turn end is
		// released.
		yield return new WaitForSeconds( 0.2f );
	
		m_isWaitNextTurnEnd = false;
	}
	
	public override void StartNextTurnEnd()
	{
		m_isWaitNextTurnEnd = true;
		
		StartCoroutine( "UpdateWaiting" );
	}
	
	public override bool IsEndNextTurnEnd()
	{
		if( m_isWaitNextTurnEnd == true )
		{
			return false;
		}
		
		return base.IsEndNextTurnEnd ();
	}
	
	public override void SetEnableDiscount()
	{
		m_isEnableDiscount = true;
	}
}
