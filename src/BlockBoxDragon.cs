/*
 * A countdown block that swaps icons as its remaining duration falls. When the duration reaches
 * zero it turns hidden and runs a dragon attack at the next turn end. Init builds the icon
 * thresholds, and LateUpdate keeps the shown icon in step with m_duration. SetStatusDurationZero
 * hides the block, StartTurnEnd starts AttackBlock, and IsEndTurnEnd holds the turn end open until
 * that coroutine sets the step to End.
 */
using UnityEngine;
using System.Collections;

public class BlockBoxDragon : BlockBoxSpecial
{
	public GameObject[] m_goIconList;
	/// <summary>
	/// Holds one duration threshold per icon and is filled by Init. Awake sizes it from
	/// m_goIconList, so the icon list must be assigned before Awake runs.
	/// </summary>
	protected int[] m_iconStepMax;
		
	int m_currIconStep = 0;
	
	public GameObject m_goHideUI;
	
	bool m_hide = false;

	int m_paramDiscountPercent = 0;
	int m_paramTargetBlockPercent = 0;
	
	enum DiscountStep
	{
		None = 0,
		Doing,
		End,
	}
	/// <summary>
	/// With None, StartTurnEnd may begin the attack. While hidden, Doing holds IsEndTurnEnd false
	/// and End releases it.
	/// </summary>
	DiscountStep m_discountStep = DiscountStep.None;
	
	EffectParticle m_effectStartAttack;
	EffectParticle m_effectIconChange;
	
	protected override void Awake()
	{
		base.Awake ();
		
		m_ballHitSound = Const.SoundType.BoxDragonHit;
		
		m_iconStepMax = new int[ m_goIconList.Length ];
	}
	
	void OnEnable()
	{
		SetHide( false );
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		// Setting End stops IsEndTurnEnd from waiting on an attack once the block is disabled.
		// Init sets it back to None.
		m_discountStep = DiscountStep.End;
	}	
	
	public override void Init( BlockList blockList, int x, int y, CSVBlockInfo csv, int initDuration, bool showCreateEffect )
	{
		base.Init ( blockList, x, y, csv, initDuration, showCreateEffect );
		
		m_paramDiscountPercent = m_csvBlockInfo.param[ 0 ].Data;
		m_paramTargetBlockPercent = m_csvBlockInfo.param[ 1 ].Data;
		
		// Effects load only when the field is still null, so a later Init on the same object
		// reuses them.
		if( m_effectStartAttack == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxDragonStartAttack, m_effectParent, m_blockList.effectDepth, out m_effectStartAttack );
		}
		
		if( m_effectIconChange == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxDragonIconChange, m_effectParent, m_blockList.effectDepth, out m_effectIconChange );
		}
		
		for( int i = 0; i < m_goIconList.Length; ++i )
		{
			// Thresholds fall from the full duration in equal integer steps. With initDuration 10
			// and three icons they are 10, 6 and 3.
			m_iconStepMax[ i ] = ( ( m_initDuration * ( m_goIconList.Length - i ) ) / m_goIconList.Length );
		}
		
		m_discountStep = DiscountStep.None;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate ();

		UpdateIcon( true );
	}
	
	protected virtual void UpdateIcon( bool changeEffect )
	{
		int iconIdx = 0;
		// Takes the last icon whose threshold still covers m_duration and stops at the first one
		// that does not. With thresholds 10, 6, 3, a duration of 5 gives icon 1; a duration above
		// 10 keeps the default icon 0.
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
		
		if( m_currIconStep != iconIdx )
		{
			m_currIconStep = iconIdx;
			
			if( changeEffect == true )
			{
				ShowIconChange();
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
			m_goHideUI.SetActive( true );
			
			// Going hidden also plays the icon change effect and its sound.
			ShowIconChange();
		}
		else
		{
			m_goShowUI.SetActive( true );
			m_goHideUI.SetActive( false );
		}
	}

	public override void SetStatusDurationZero()
	{
		base.SetStatusDurationZero ();

		SetHide( true );
	}
	
	void ShowIconChange()
	{
		m_effectIconChange.gameObject.SetActive( true );
		m_effectIconChange.Play();
		
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxDragonChange );
	}
	
	IEnumerator AttackBlock()
	{
		m_goHideUI.SetActive( false );
		
		m_effectStartAttack.gameObject.SetActive( true );
		m_effectStartAttack.Play();
		
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxDragonDestroy );
		
		m_blockList.gameSlot.ShowDragon( m_csvBlockInfo );
			
		// Polls once per frame until the game slot reports the dragon display finished.
		while( m_blockList.gameSlot.IsShowDragon() == true )
		{
			yield return null;
		}
		
		yield return new WaitForSeconds( 0.2f );
		
		m_discountStep = DiscountStep.End;
	}
	
	public override void StartTurnEnd()
	{
		base.StartTurnEnd ();
		
		if( m_hide == true &&
			m_discountStep == DiscountStep.None )
		{
			m_discountStep = DiscountStep.Doing;
			// The coroutine is started by name, so this string must match the method name.
			StartCoroutine( "AttackBlock" );
		}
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
		// A hidden block refuses discounts until it is made visible again by OnEnable.
		if( m_hide == true )
		{
			return false;
		}
		
		return base.IsEnableDiscount ();
	}
	
	public override Block.TurnEndStep GetTurnEndStep()
	{
		return Block.TurnEndStep.StepDragon;
	}
}
