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

	// A block created on the board goes to the others with the next BlockCreate.
	public override void AddBlock( Vector2 posInBlockList, CSVBlockInfo csv, int initDuration )
	{
		AddGameEvent( new GameEvent( GameEventType.BlockCreate, new GameEventBlockData( ( int )posInBlockList.x, ( int )posInBlockList.y, csv, initDuration, initDuration ) ) );
	}

	protected override void MoveBlock( Vector2 from, Vector2 to, Block block )
	{
		SendGameData( GameDataType.GameDataType_BlockMove, ( int )from.x, ( int )from.y, ( int )to.x, ( int )to.y );
	}

	public void SendGameData( GameDataType type, int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0 )
	{
		AddGameEvent( new GameEvent( GameEventType.SyncGameData, new GameEventSync( type, param00, param01, param02, param03 ) ) );
	}

	/// <summary>
	/// The turn end (the others' copy of the board moves down its line), then the new top line's
	/// blocks as BlockCreate.
	/// </summary>
	public void SendTurnEnd()
	{
		SendGameData( GameDataType.GameDataType_TurnEnd );
		bool created = false;
		for( int x = 0; x < Const.BlockListX; x++ )
		{
			BlockInfo info = m_blockList.list[ 0, x ];
			if( !Const.Inst.IsBlockBlank( info.blockType ) )
			{
				AddBlock( new Vector2( x, 0 ), info.csvBlockInfo, info.initDuration );
				created = true;
			}
		}
		if( created )
		{
			SendGameData( GameDataType.GameDataType_BlockCreate );
		}
	}

	// The server's rank of the player's loss: the lose UI shows it, with its exit.
	public override void ReceiveLosePacket( int rank )
	{
		SetState( State.Lose, rank );
		m_gameSlotUI.ShowGameCloseShutterAndGameOver( rank );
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
		// The others clear it (BlockDurationZero, from BlockList, plays its end).
		AddGameEvent( new GameEvent( GameEventType.BlockDestroy, new GameEventBlockPos( ( int )block.posInBlockList.x, ( int )block.posInBlockList.y ) ) );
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
		// The others replay it on this player's slot (passives start with the game on every slot).
		if( lastUseSkillData.csv.specialType != 4 )
		{
			SendGameData( GameDataType.GameDataType_UseSkill, lastUseSkillIdx, lastUseSkillData.skillId );
		}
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
