/*
 * A block that, once its duration reaches zero, releases balls into play at the next turn end. Its
 * effects and sounds are chosen per instance through serialized fields. Init loads any configured
 * effects and reads the ball count percentage, power and ball info key. SetStatusDurationZero
 * hides the block, and StartTurnEnd then runs the destroy action a single time. That action adds
 * the balls through the game slot after a short delay. IsEndTurnEnd waits on m_isWaitTurnEnd, and
 * while hidden the block ignores ball collisions and discounts.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxFish : BlockBoxSpecial
{
	public GameObject m_goHideUI;
	
	bool m_hide = false;
	/// <summary>
	/// Allows only one ball release per Init. StartTurnEnd clears it, and Init or OnDisable sets it
	/// again.
	/// </summary>
	bool m_addBallEnable = true;
	
	int m_paramBallCountPercent = 0;
	int m_paramBallPower = 0;
	int m_paramBallInfoKey = 0;
		
	public GameObject[] m_goIconList;
	public TweenAlpha[] m_goHitList;
	protected int[] m_iconStepMax;
	
	public Const.EffectType m_effectTypeWaiting = Const.EffectType.None;
	public Const.EffectType m_effectTypeBefore = Const.EffectType.None;
	public Const.EffectType m_effectTypeStartAttack = Const.EffectType.None;
	
	EffectParticle m_effectDestroyWaiting;
	EffectParticle m_effectDestroyBefore;
	EffectParticle m_effectStartAttack;
	
	public Const.SoundType m_soundTypeHit = Const.SoundType.None;
	public Const.SoundType m_soundTypeDestroy = Const.SoundType.None;
	
	/// <summary>
	/// True from the start of the destroy action until AddBallAndDestroy runs, and holds
	/// IsEndTurnEnd false during that time.
	/// </summary>
	bool m_isWaitTurnEnd = false;
	
	protected override void Awake()
	{
		base.Awake ();
		
		m_iconStepMax = new int[ m_goIconList.Length ];
	}
	
	void OnEnable()
	{
		for( int i = 0; i < m_goHitList.Length; ++i )
		{
			m_goHitList[ i ].gameObject.SetActive( false );
		}
		
		SetHide( false );
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		m_addBallEnable = true;
		// Clears the wait so a disabled block cannot keep the turn end open.
		m_isWaitTurnEnd = false;
	}

	public override void Init( BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect )
	{
		m_effectDestroyType = Const.EffectType.None;
		base.Init ( blockList, x, y, csv, initDuration, showCreateEffect );
		
		// Zero-valued types skip loading, so each effect field may stay null and is checked for
		// null before every use below.
		if( (int)m_effectTypeWaiting != 0 &&
			m_effectDestroyWaiting == null )
		{
			Const.Inst.LoadEffect( m_effectTypeWaiting, m_effectParent, m_blockList.effectDepth, out m_effectDestroyWaiting );
			m_effectDestroyWaiting.gameObject.SetActive( false );
		}
		
		if( (int)m_effectTypeBefore != 0 &&
			 m_effectDestroyBefore == null )
		{
			Const.Inst.LoadEffect( m_effectTypeBefore, m_effectParent, m_blockList.effectDepth, out m_effectDestroyBefore );
			m_effectDestroyBefore.gameObject.SetActive( false );
		}
		
		if( (int)m_effectTypeStartAttack != 0 &&
			 m_effectStartAttack == null )
		{
			Const.Inst.LoadEffect( m_effectTypeStartAttack, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack );
			m_effectStartAttack.gameObject.SetActive( false );
		}
		
		m_addBallEnable = true;
		m_isWaitTurnEnd = false;
		m_hide = false;
		
		m_paramBallCountPercent = m_csvBlockInfo.param[ 0 ].Data;
		m_paramBallPower = m_csvBlockInfo.param[ 1 ].Data;
		m_paramBallInfoKey = m_csvBlockInfo.param[ 2 ].Data;
		
		for( int i = 0; i < m_goIconList.Length; ++i )
		{
			// Same equal-step thresholds as the icons elsewhere: initDuration 10 with three icons
			// gives 10, 6 and 3.
			m_iconStepMax[ i ] = ( ( m_initDuration * ( m_goIconList.Length - i ) ) / m_goIconList.Length );
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate ();

		UpdateIcon();
	}
	
	protected virtual void UpdateIcon()
	{
		int iconIdx = 0;
		// Picks the last icon whose threshold covers m_duration. Unlike a changing icon with an
		// effect, switching here plays nothing.
		for( int i = 0; i < m_goIconList.Length; ++i )
		{
			if( m_duration <= m_iconStepMax[ i ] )
			{
				iconIdx = i;
			}
			else
			{
				break;
			}
		}
		
		for( int i = 0; i < m_goIconList.Length; ++i )
		{
			m_goIconList[ i ].SetActive( iconIdx == i );
		}	
	}
	
	void SetHide( bool hide )
	{
		m_hide = hide;
		if( m_hide == true )
		{
			m_goShowUI.SetActive( false );
			// Hiding also removes the duration display and starts the waiting effect, which runs
			// until the destroy action stops it.
			m_goDuration.gameObject.SetActive( false );
			m_goHideUI.SetActive( true );
			if( m_effectDestroyWaiting != null )
			{
				m_effectDestroyWaiting.gameObject.SetActive( true );
				m_effectDestroyWaiting.Play();
			}
		}
		else
		{
			m_goShowUI.SetActive( true );
			m_goDuration.gameObject.SetActive( true );
			m_goHideUI.SetActive( false );
		}
	}
	
	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero ();

		SetHide( true );
	}
	
	public override void StartTurnEnd()
	{
		base.StartTurnEnd ();
		
		if( m_hide == true &&
			m_addBallEnable == true )
		{
			m_addBallEnable = false;
			m_isWaitTurnEnd = true;
			
			StartDestroyAction();
		}
	}
	
	/// <summary>
	/// Virtual so a derived block can replace the delayed release. Any override must still call
	/// AddBallAndDestroy or clear m_isWaitTurnEnd, or the turn end never finishes.
	/// </summary>
	protected virtual void StartDestroyAction()
	{
		// Started by name, so the string must match the coroutine method.
		StartCoroutine( "WaitAndAllBallAndDestroy" );
	}
	
	IEnumerator WaitAndAllBallAndDestroy()
	{
		if( m_effectDestroyWaiting != null )
		{
			m_effectDestroyWaiting.Stop();
		}
		
		if( m_effectDestroyBefore != null )
		{
			m_effectDestroyBefore.gameObject.SetActive( true );
			m_effectDestroyBefore.Play();
		}
		
		// The pre-release effect plays for 0.55 seconds before the balls are added.
		yield return new WaitForSeconds( 0.55f );
		
		AddBallAndDestroy();
	}
	
	protected void AddBallAndDestroy()
	{
		SoundManager.Inst.PlaySfx( m_soundTypeDestroy );
		
		int ballCount = GetCreateBallCount();
		
		int power = m_paramBallPower;
		// Balls start from a point offset 57 units right and 57 down from the block origin, which
		// TransformPoint converts to world space.
		Vector3 offsetPos = new Vector3( 57.0f, -57.0f, 0.0f );
		Vector3 startPos = transform.TransformPoint( offsetPos );
		m_blockList.gameSlot.AddBallBySpecial( startPos, m_paramBallInfoKey, ballCount, power );
		
		if( m_effectDestroyBefore != null )
		{
			m_effectDestroyBefore.Stop();
		}
		
		if( m_effectStartAttack != null )
		{
			m_effectStartAttack.gameObject.SetActive( true );
			m_effectStartAttack.Play();
		}
		
		m_goHideUI.SetActive( false );
		
		// Clearing the wait here lets IsEndTurnEnd defer to the base check again.
		m_isWaitTurnEnd = false;
	}

	public override bool IsEndTurnEnd()
	{
		if( m_isWaitTurnEnd == true )
		{
			return false;
		}
		
		return base.IsEndTurnEnd ();
	}
	
	public override int GetCreateBallCount()
	{
		// At least one ball is always released. For example, 30 × 25 / 100 gives 7 with integer
		// division, while 3 × 10 / 100 gives 0 and is raised to 1.
		return Mathf.Max( 1, ( ( m_initDuration * m_paramBallCountPercent ) / 100 ) );
	}

	public override bool IsEnableDiscount()
	{
		if( m_hide == true )
		{
			return false;
		}
		
		return base.IsEnableDiscount ();
	}
	
	public override void CollisionBall( Ball ball )
	{
		// A hidden block neither reacts to nor removes balls.
		if( m_hide == true )
		{
			return;
		}
		
		base.CollisionBall( ball );
		
		for( int i = 0; i < m_goHitList.Length; ++i )
		{
			m_goHitList[ i ].gameObject.SetActive( true );
			m_goHitList[ i ].enabled = true;
			// Restarts each hit flash tween from its beginning on every hit.
			m_goHitList[ i ].ResetToBeginning();
		}
		
		// ball 사라지게 처리
		ball.gameObject.SetActive( false );
	}
}
