using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An opponent's slot (another user or the AI), shown beside the player's own board.
/// </summary>
public class GameSlotOther : GameSlot
{
	// The AI's aim: the preview shots, the distinct boxes a preview counts at most, and the seconds it
	// waits for them after the last one is fired.
	const int PreBallCount = 20;
	const int PreBallCollisionBoxMax = 10;
	const float PreBallWaitTimeMax = 1f;

	CSVAILevelInfo m_aiLevelInfo;
	int m_blockMapLineIdx;

	public CSVAILevelInfo aiLevelInfo { get { return m_aiLevelInfo; } }

	GameSlotUIOther slotUI { get { return ( GameSlotUIOther )m_gameSlotUI; } }

	public override void SetUserId( string userId, string countryCode )
	{
		slotUI.InitUserInfo( userId, countryCode );
	}

	public override void InitGameFrame( GameSlotType.SlotType slotType, bool isTeamMySelf )
	{
		slotUI.InitGameFrame( slotType, isTeamMySelf );
		slotUI.InitTeamIcon( slotType, isTeamMySelf, System.Array.IndexOf( GameStage.Inst.gameSlotOthers, this ) );
	}

	/// <summary>
	/// Sets the AI level of this slot and deals it three random skill cards at level 1. Jackpot and
	/// shield cards are dealt only when enableJackpot is set (one AI of a match may hold them).
	/// </summary>
	public SkillData[] InitAILevelInfo( CSVAILevelInfo aiLevelInfo, bool enableJackpot )
	{
		m_aiLevelInfo = aiLevelInfo;
		( ( UserBallOther )m_goUserBall ).InitAIAddBall( aiLevelInfo.addBall );

		List<CSVSkillInfo> list = new List<CSVSkillInfo>();
		foreach( CSVSkillInfo csv in CSVManager.Inst.skillInfo.Values )
		{
			bool isJackpot = csv.specialType == ( int )Const.SpecialType.Jackpot ||
			                 csv.specialType == ( int )Const.SpecialType.BigJackpot ||
			                 csv.specialType == ( int )Const.SpecialType.Shield;
			if( enableJackpot || !isJackpot )
			{
				list.Add( csv );
			}
		}
		list.ShuffleList();

		SkillData[] skillDatas = new SkillData[ SkillData.MaxSkillCount ];
		for( int i = 0; i < skillDatas.Length; i++ )
		{
			skillDatas[ i ] = new SkillData();
			skillDatas[ i ].Init( list[ i % list.Count ].key, 0, 1 );
		}
		return skillDatas;
	}

	public override int GetInitBallCount() { return GameStage.Inst.gameStrategy.GetInitBallCount(); }

	public override void InitUserBall( int ballId, int initBallCount )
	{
		base.InitUserBall( ballId, initBallCount );
		m_goUserBall.InitBallSpeed( UserBallOther.BallSpeedScale );
	}

	/// <summary>
	/// The AI plays its turns while its slot plays; an online player's slot follows its packets.
	/// </summary>
	public override void SetState( State state, int rank )
	{
		base.SetState( state, rank );
		slotUI.SetState( state, rank );

		StopCoroutine( "CoPlayAI" );
		if( state == State.Play && m_aiLevelInfo != null )
		{
			m_blockMapLineIdx = 0;
			StartCoroutine( "CoPlayAI" );
		}
	}

	/// <summary>
	/// An AI turn: preview shots in candidate directions, the pick by selectBallPercent, the shot
	/// (with the hidden added balls), then the turn end on its own board. Its blocks at the bottom
	/// lose the game.
	/// </summary>
	IEnumerator CoPlayAI()
	{
		UserBallOther userBallOther = ( UserBallOther )m_goUserBall;
		InitBallUI( m_csvBallInfo.key, GetInitBallCount(), GetInitBallCount() + m_aiLevelInfo.addBall );
		AddNextTurnLine( true );
		// The balls' Start (the preview balls) runs on the next frame.
		yield return null;

		float angleMin = CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.DragAngleMin ) * Mathf.Deg2Rad;
		while( m_state == State.Play )
		{
			List<Vector2> force = new List<Vector2>();
			for( int i = 0; i < PreBallCount; i++ )
			{
				float angle = Mathf.Lerp( angleMin, Mathf.PI - angleMin, i / ( PreBallCount - 1f ) );
				force.Add( new Vector2( Mathf.Cos( angle ), Mathf.Sin( angle ) ) );
			}
			userBallOther.SetForce( force, 1f );
			yield return userBallOther.StartCoroutine( "SetShowPreBall", PreBallCollisionBoxMax );
			float waitTime = RealTime.time;
			while( userBallOther.IsPlayingShowPreBall() && RealTime.time - waitTime < PreBallWaitTimeMax )
			{
				yield return null;
			}
			userBallOther.ResetPreBall();
			userBallOther.SetForce( new List<Vector2> { userBallOther.GetForceByShowPreBallCollisionMax( force.Count, m_aiLevelInfo.selectBallPercent ) }, 1f );

			ShotBall( GetInitBallCount() + m_aiLevelInfo.addBall );
			while( userBallOther.shotBall || userBallOther.GetEnableBallCount() > 0 )
			{
				yield return null;
			}

			for( Block.TurnEndStep step = Block.TurnEndStep.StepNormal; step < Block.TurnEndStep.Max; step++ )
			{
				m_blockList.StartTurnEnd( step );
				while( !m_blockList.IsEndTurnEnd() ) yield return null;
			}
			m_blockList.ReleaseUsedBlock();
			AddNextTurnLine( false );
			m_blockList.StartNextTurnEnd();
			while( !m_blockList.IsEndNextTurnEnd() ) yield return null;

			SetUserBallNextPos();
			UpdateShowPoisonFogTurn();
			UpdateBlackOutTurn();
			UseSkillAttackCount();
			CreateBlockByAttackedCombo();

			if( m_blockList.IsGameOver() )
			{
				SetState( State.Lose, GameStage.Inst.gameStrategy.GetPlayingCount() );
				GameStage.Inst.gameStrategy.SetGameLose( m_slotIdx );
			}
		}
	}

	/// <summary>
	/// The AI's board takes the same lines as the player's, at its own line index (the strategy's
	/// is the player's).
	/// </summary>
	void AddNextTurnLine( bool firstTurn )
	{
		GameStrategy gameStrategy = GameStage.Inst.gameStrategy;
		int blockMapLineIdxMySelf = gameStrategy.blockMapLineIdx;
		gameStrategy.blockMapLineIdx = m_blockMapLineIdx;
		List<BlockInfo[]> lines;
		int lineCount = gameStrategy.GetBlockNextTurn( out lines );
		m_blockMapLineIdx = gameStrategy.blockMapLineIdx;
		gameStrategy.blockMapLineIdx = blockMapLineIdxMySelf;
		m_blockList.AddNextTurnLine( lines, lineCount, firstTurn );
	}

	/// <summary>
	/// Applies the other player's game data (after the slot byte: u16 sendIdx, then the GameData) to this
	/// board: its shot replayed, its turn end, blocks, combo, attacks, skills and loss.
	/// </summary>
	public override void AddReceivePacket( ReceivePacket packet )
	{
		packet.Decode2();
		GameData gameData = GameData.DecodeGameData( packet );
		switch( gameData.type )
		{
		case GameDataType.GameDataType_CharacterPos:
			SetNextBallShotPos( ( ( GameDataCharacterPos )gameData ).pos );
			break;
		case GameDataType.GameDataType_ShotStart:
			ReplayShot( ( GameDataShotStart )gameData );
			break;
		case GameDataType.GameDataType_ShotEnd:
			m_goUserBall.ResetBall();
			m_goUserBallShotPos.EndShotBall( false );
			break;
		case GameDataType.GameDataType_TurnEnd:
			// The sender's board moved down its turn's line (one in PVP); its new blocks follow as BlockCreate.
			m_blockList.ReleaseUsedBlock();
			m_blockList.AddNextTurnLine( new List<BlockInfo[]>(), 1, false );
			UpdateShowPoisonFogTurn();
			ResetSkillInfo();	// its turn's cards are used: the next UseSkill acts alone
			break;
		case GameDataType.GameDataType_Map:
			SetCombo( ( ( GameDataMap )gameData ).combo );
			ChangeBlocks( ( ( GameDataMap )gameData ).mapData, false );
			break;
		case GameDataType.GameDataType_BlockCreate:
			ChangeBlocks( ( ( GameDataBlockCreate )gameData ).mapData, true );
			break;
		case GameDataType.GameDataType_BlockDestroy:
			SetCombo( ( ( GameDataBlockDestroy )gameData ).combo );
			ReleaseBlocks( ( ( GameDataBlockDestroy )gameData ).pos );
			break;
		case GameDataType.GameDataType_BlockDurationZero:
			// The box plays its end, as the sender's did; the turn end clears it.
			foreach( Vector2 p in ( ( GameDataBlockDurationZero )gameData ).pos )
			{
				BlockBox box = m_blockList.list[ ( int )p.y, ( int )p.x ].block as BlockBox;
				if( box != null )
				{
					box.Discount( box.duration, false, false, false );
				}
			}
			SetCombo( ( ( GameDataBlockDurationZero )gameData ).combo );
			break;
		case GameDataType.GameDataType_ComboAttack:
			{
				GameDataComboAttack attack = ( GameDataComboAttack )gameData;
				SetCombo( attack.combo );
				// Each target takes the attack; one under Mirror sends it back to this slot.
				foreach( GameSlot gameSlot in GameStage.Inst.gameSlots )
				{
					if( attack.isMirror[ gameSlot.slotIdx ] )
					{
						AddAttacked( gameSlot.slotIdx, attack.sendIdx, attack.attackedCount, true );
					}
					else if( gameSlot.isPlaying && gameSlot.teamIdx != m_teamIdx )
					{
						gameSlot.AddAttacked( m_slotIdx, attack.sendIdx, attack.attackedCount, false );
					}
				}
			}
			break;
		case GameDataType.GameDataType_AttackDiscountByCreateBlock:
			DiscountAttacked( m_slotIdx, ( ( GameDataAttackDiscountByCreateBlock )gameData ).sendIdx, ( ( GameDataAttackDiscountByCreateBlock )gameData ).discount, true, false );
			break;
		case GameDataType.GameDataType_UseSkill:
			AddUseSkillList( ( ( GameDataUseSkill )gameData ).skillIndex, m_goGameSkillList.GetSkillData( ( ( GameDataUseSkill )gameData ).skillIndex ) );
			UseSkillList();
			break;
		case GameDataType.GameDataType_BlockMove:
			{
				GameDataBlockMove move = ( GameDataBlockMove )gameData;
				BlockInfo from = m_blockList.list[ move.fromY, move.fromX ];
				ChangeBlock( move.toX, move.toY, from.csvBlockInfo, from.initDuration, from.block is BlockBox ? ( ( BlockBox )from.block ).duration : from.initDuration, false );
				ChangeBlock( move.fromX, move.fromY, null, 0, 0, false );
			}
			break;
		case GameDataType.GameDataType_UpdateWallBox:
			{
				GameDataUpdateWallBox wall = ( GameDataUpdateWallBox )gameData;
				BlockBox box = m_blockList.list[ wall.posY, wall.posX ].block as BlockBox;
				if( box != null )
				{
					box.SetStatus( wall.isOn == 1 ? BlockBox.Status.Wall : BlockBox.Status.Enable );
				}
			}
			break;
		case GameDataType.GameDataType_InteractiveTurnCount:
			{
				// The sender's count or turns left of an attack it took; UpdateSkillAttack hides the icon at 0.
				SkillIcon icon = GetSkillAttackIcon( ( ( GameDataInteractiveTurnCount )gameData ).skillId );
				if( icon != null )
				{
					icon.UpdateParam( ( ( GameDataInteractiveTurnCount )gameData ).itemCount - icon.param );
				}
			}
			break;
		case GameDataType.GameDataType_Lose:
			ReceiveLosePacket( ( ( GameDataLose )gameData ).rank );
			break;
		}
	}

	/// <summary>
	/// The other player's shot from its position along its angles (degrees from straight up, right
	/// negative), at the replay speed (InitUserBall).
	/// </summary>
	void ReplayShot( GameDataShotStart shot )
	{
		SetNextBallShotPos( shot.pos );
		SetUserBallNextPos();
		List<Vector2> force = new List<Vector2>();
		foreach( float angle in shot.angles )
		{
			force.Add( new Vector2( -Mathf.Sin( angle * Mathf.Deg2Rad ), Mathf.Cos( angle * Mathf.Deg2Rad ) ) );
		}
		m_goUserBall.SetForce( force, 1f );
		ShotBall( GetInitBallCount() );
		slotUI.tweenBallShot.gameObject.SetActive( true );
		slotUI.tweenBallShot.PlayTweenOpenAnim();
	}

	public override void ReceiveLosePacket( int rank )
	{
		SetState( State.Lose, rank );
	}

	// Disconnected, or back (false: reconnected, playing on).
	public override void ReceiveDisconnectPacket( bool isDisconnect )
	{
		SetState( isDisconnect ? State.Disconnect : State.Play, 0 );
	}

	void ChangeBlocks( List<MapData> mapData, bool showCreateEffect )
	{
		foreach( MapData data in mapData )
		{
			CSVBlockInfo csv;
			CSVManager.Inst.blockInfo.TryGetValue( data.blockInfoKey, out csv );
			ChangeBlock( data.x, data.y, csv, data.initDuration, data.duration, showCreateEffect );
		}
	}

	void ReleaseBlocks( List<Vector2> pos )
	{
		foreach( Vector2 p in pos )
		{
			ChangeBlock( ( int )p.x, ( int )p.y, null, 0, 0, false );
		}
	}

	/// <summary>
	/// The cards used act as the player's do, and the slot shows them.
	/// </summary>
	public override void UseSkillList()
	{
		base.UseSkillList();
		ActUseSkillList();
		slotUI.UseSkill( m_useSkillData );
	}

	/// <summary>
	/// The AI counts its own combo: every box broken in its turn.
	/// </summary>
	public override void DestroyBox( BlockBox block )
	{
		SetCombo( m_comboCount + 1 );
	}

	/// <summary>
	/// The AI's turn end: its combo attacks, then its attacked count comes in as attacked blocks.
	/// </summary>
	public override void CreateBlockByAttackedCombo()
	{
		AttackByCombo();
		int attackedDiscount;
		GetCreateBlockByAttackedCombo( out attackedDiscount );
		if( attackedDiscount > 0 )
		{
			DiscountAttackedByCreateBlockMyself( attackedDiscount );
		}
	}

	protected override void DiscountAttackedByCreateBlockMyself( int attackedDiscount )
	{
		DiscountAttacked( m_slotIdx, sendIdx++, attackedDiscount, true, false );
	}

	/// <summary>
	/// This slot sends nothing, but counts its sends as the player's strategy does, so its attacks
	/// keep rising sendIdx.
	/// </summary>
	public override void AddGameEvent( GameEvent gameEvent )
	{
		if( gameEvent.type == GameEventType.SyncGameData )
		{
			sendIdx++;
		}
	}

	protected override void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect )
	{
		m_blockList.ChangeBlock( x, y, csvBlockInfo, initDuration, duration, showCreateEffect );
	}
}
