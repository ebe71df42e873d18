using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's own slot: the bottom board of the game stage, played by touch. Its score, turn and
/// block map come from GameStage and its strategy.
/// </summary>
public class GameSlotMySelf : GameSlot
{
	public GameObject m_prefabComboBlockCreateArrow;
	List<ComboBlockCreateArrow> m_comboBlockCreateArrow = new List<ComboBlockCreateArrow>();
	public SkillCharCut m_goSkillCharCut;

	public override bool isMySelf { get { return true; } }
	public override float waitBallTime { get { return GameStage.Inst.waitBallTime; } }

	public override void AddGamePointEvent( GameStage.GamePointEvent gameEvent )
	{
		GameStage.Inst.AddGamePointEvent( gameEvent );
	}

	public override void EndShotBall()
	{
		m_goUserBallShotPos.EndShotBall( true );
	}

	public override int GetInitBallCount() { return GameStage.Inst.gameStrategy.GetInitBallCount(); }

	public override int GetInitDuration() { return GameStage.Inst.gameStrategy.GetInitDuration(); }

	public override void AddGameEvent( GameEvent gameEvent )
	{
		GameStage.Inst.gameStrategy.AddGameEvent( gameEvent );
	}

	/// <summary>
	/// A broken box raises the combo (the boxes broken in the turn, this one counted right after
	/// the hook) and sends an arrow from the box to the combo gauge, which fills when it lands.
	/// </summary>
	public override void DestroyBox( BlockBox block )
	{
		SetCombo( GameStage.Inst.boxDestroyCountInTurn + 1 );

		ComboBlockCreateArrow arrow = m_comboBlockCreateArrow.Find( a => !a.isPlaying );
		if( arrow == null )
		{
			arrow = NGUITools.AddChild( m_gameSlotUI.parentComboBlockEffect, m_prefabComboBlockCreateArrow ).GetComponent<ComboBlockCreateArrow>();
			m_comboBlockCreateArrow.Add( arrow );
		}
		arrow.gameObject.SetActive( true );
		Vector3 from = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( block.transform.position );
		Vector3 to = m_gameSlotUI.GetComboBlockEffectFromWorldPosToLocalPos( m_gameSlotUI.goComboUI.goCenter.transform.position );
		arrow.Init( this, from, to, GetCombo() );
	}

	/// <summary>
	/// The gauge shows the attack of the combo the arrow brought (it only grows within a turn).
	/// </summary>
	public override void SetComboGauge( int comboGaugeCount, bool showEffect = true )
	{
		GameComboGauge gauge = m_gameSlotUI.goComboUI.m_comboGauge;
		if( gauge == null || !gauge.isActiveAndEnabled )
		{
			return;
		}

		if( showEffect )
		{
			gauge.UpdateComboGaugeByCombo( GameStage.Inst.slotType, comboGaugeCount );
		}
		else
		{
			gauge.UpdateComboGaugeFillByCombo( GameStage.Inst.slotType, comboGaugeCount );
		}
	}

	/// <summary>
	/// At the player's turn end (after its combo attack and the board's move) the attacked count
	/// comes in as attacked blocks, sent to the other players as created blocks.
	/// </summary>
	public override void CreateBlockByAttackedCombo()
	{
		int attackedDiscount;
		List<GameEventBlockData> eventBlockList = GetCreateBlockByAttackedCombo( out attackedDiscount );
		foreach( GameEventBlockData eventBlock in eventBlockList )
		{
			AddGameEvent( new GameEvent( GameEventType.BlockCreate, eventBlock ) );
		}
		if( eventBlockList.Count > 0 )
		{
			AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSync( GameDataType.GameDataType_BlockCreate ) ) );
		}
		if( attackedDiscount > 0 )
		{
			DiscountAttackedByCreateBlockMyself( attackedDiscount );
		}
	}

	protected override void DiscountAttackedByCreateBlockMyself( int attackedDiscount )
	{
		DiscountAttacked( m_slotIdx, sendIdx, attackedDiscount, true, false );
		AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSync( GameDataType.GameDataType_AttackDiscountByCreateBlock, attackedDiscount ) ) );
	}

	/// <summary>
	/// A card can be used only while the player aims (one a turn: the list waits once used, until
	/// the turn end's ResetSkillInfo).
	/// </summary>
	public override bool IsEnableUseSkill()
	{
		return GameStage.Inst.status == GameStage.Status.WaitInput;
	}

	public override void UseSkillList()
	{
		base.UseSkillList();
		m_goSkillCharCut.Init( m_useSkillData );
		ActUseSkillList();
	}

	public override void SetEnableTutorialSkillUsing( bool isEnabled )
	{
		( ( GameSlotUIMySelf )m_gameSlotUI ).goTutorialSkillUsing.gameObject.SetActive( isEnabled && UserData.Inst.dynamic.isTutorial );
	}

	protected override void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect )
	{
		m_blockList.ChangeBlock( x, y, csvBlockInfo, initDuration, duration, showCreateEffect );
	}
}
