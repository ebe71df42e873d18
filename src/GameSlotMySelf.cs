using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's own slot: the bottom board of the game stage, played by touch. Its score, turn and
/// block map come from GameStage and its strategy.
/// </summary>
public class GameSlotMySelf : GameSlot
{
	// Cannon: missiles from the player's ball to the boxes it hits. Dragon: made once from its prefab.
	public GameObject m_prefabRPGMissile;
	List<RPGMissile> m_cannonAttack = new List<RPGMissile>();
	bool m_isShowCannon;
	public GameObject m_prefabDragon;
	Dragon m_dragon;
	EffectParticle m_effectClaymoreBallDestroy;
	public GameObject m_prefabComboBlockCreateArrow;
	List<ComboBlockCreateArrow> m_comboBlockCreateArrow = new List<ComboBlockCreateArrow>();
	public SkillCharCut m_goSkillCharCut;
	public CountItemPosList m_goCountItemPosList;
	// The turn as the player shot last (GameStage's shot): Time Traveller brings it back.
	GameTurnData m_turnData = new GameTurnData();
	public ComboSideWeapon m_goComboSideWeapon;
	public MineSoldier m_goSkillMineSoldier;
	int m_mineSoldierLeftTurn;

	public override bool isMySelf { get { return true; } }
	public override bool isPressed { get { return GameStage.Inst.isPressed; } }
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

	protected override void MoveBlock( Vector2 from, Vector2 to, Block block )
	{
		SendGameData( GameDataType.GameDataType_BlockMove, ( int )from.x, ( int )from.y, ( int )to.x, ( int )to.y );
		// The others' copy of the moved box is a plain box: a wall is a wall again on its new cell.
		if ( ( ( BlockBox )block ).IsWall() )
		{
			SendGameData( GameDataType.GameDataType_UpdateWallBox, ( int )to.x, ( int )to.y, 1 );
		}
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
			SendGameData( GameDataType.GameDataType_BlockCreate );
		}
		if( attackedDiscount > 0 )
		{
			DiscountAttackedByCreateBlockMyself( attackedDiscount );
		}
	}

	protected override void DiscountAttackedByCreateBlockMyself( int attackedDiscount )
	{
		DiscountAttacked( m_slotIdx, sendIdx, attackedDiscount, true, false );
		SendGameData( GameDataType.GameDataType_AttackDiscountByCreateBlock, attackedDiscount );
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

	public override void Init()
	{
		base.Init();
		m_turnData.Reset();
	}

	public override void ResetSkillInfo()
	{
		base.ResetSkillInfo();
		m_goCountItemPosList.gameObject.SetActive( false );
	}

	public bool isSelectSkillTarget { get { return m_goCountItemPosList.gameObject.activeSelf; } }

	protected override void UseSkillMySelf( SkillData skillData )
	{
		switch( skillData.skillType )
		{
		case Const.SkillType.MineSoldier:
			ShowMineSoldier( skillData.GetParam( 3 ), skillData.GetParam( 1 ) );
			break;
		case Const.SkillType.RPG:
			ShowRPGMissile( m_blockList.GetBlockBoxEnableList( 0, Const.BLOCK_MAX_X - 1, 0, Const.BLOCK_MAX_Y - 1 ), skillData.GetParam( 0 ), skillData.GetParam( 1 ) );
			break;
		case Const.SkillType.TimeTraveller:
			if( m_turnData.blockMapLineIdx >= 0 )	// a shot to go back to
			{
				LoadTurnData();
			}
			break;
		default:	// a targeting card
			m_goCountItemPosList.gameObject.SetActive( true );
			m_goCountItemPosList.Init( m_blockList, skillData.skillType );
			break;
		}
	}

	/// <summary>
	/// A press or drag on the board picks the targeting card's cell; letting go on a picked cell
	/// throws the card there: the grenade takes its percent (param 2) off the boxes of its cells, the
	/// Demolition Man breaks its boxes and the Grinder grinds its box away. Then the player aims.
	/// </summary>
	public void SelectSkillTarget( bool pressOn, Vector2 worldPos )
	{
		SkillData skillData = lastUseSkillData;
		if( pressOn )
		{
			Vector2 cell = GetPosInBlockList( worldPos );
			int x = ( int )cell.x, y = ( int )cell.y;
			switch( skillData.skillType )
			{
			case Const.SkillType.DemolitionMan:
				m_goCountItemPosList.SetDemolitionManSelectPos( x, y, skillData.GetParam( 2 ) );
				break;
			case Const.SkillType.GrenadeLaunch:
				m_goCountItemPosList.SetGrenadeLaunchSelectPos( x, y, skillData.skillType, skillData.GetParam( 0 ), skillData.GetParam( 1 ) );
				break;
			case Const.SkillType.Grinder:
				m_goCountItemPosList.SetGrinderSelectPos( x, y, skillData.skillType, 1, Const.BlockListY - 1 );
				break;
			}
			return;
		}
		if( m_goCountItemPosList.targetPos.Count == 0 )
		{
			return;
		}
		foreach( Vector2 pos in m_goCountItemPosList.targetPos )
		{
			if( skillData.skillType == Const.SkillType.Grinder )
			{
				m_blockList.list[ ( int )pos.y, ( int )pos.x ].block.ShowEffectGrinder();
			}
			m_blockList.SetBlockDiscountPercent( ( int )pos.x, ( int )pos.y, skillData.skillType == Const.SkillType.GrenadeLaunch ? skillData.GetParam( 2 ) : 100, false );
		}
		m_goCountItemPosList.gameObject.SetActive( false );
	}

	public void SaveTurnData()
	{
		m_turnData.turn = GameStage.Inst.gameTurn;
		m_turnData.blockMapLineIdx = GameStage.Inst.gameStrategy.blockMapLineIdx;
		m_turnData.ballStartPos = m_goUserBall.transform.localPosition;
		for( int y = 0; y < GameValue.BBTAN_BLOCK_COUNT_Y; y++ )
		{
			for( int x = 0; x < GameValue.BBTAN_BLOCK_COUNT_X; x++ )
			{
				BlockInfo info = m_blockList.list[ y, x ];
				BlockBox box = info.block as BlockBox;
				m_turnData.blockDataList[ y, x ].blockInfoKey = info.csvBlockInfo == null ? 0 : info.csvBlockInfo.key;
				m_turnData.blockDataList[ y, x ].initDuration = info.initDuration;
				m_turnData.blockDataList[ y, x ].param[ 0 ] = box == null ? info.initDuration : box.duration;
			}
		}
	}

	/// <summary>
	/// Time Traveller: the turn, the board and the ball come back as they were at the last shot, and
	/// the others get the board.
	/// </summary>
	void LoadTurnData()
	{
		GameStage.Inst.gameTurn = m_turnData.turn;
		GameStage.Inst.gameStrategy.blockMapLineIdx = m_turnData.blockMapLineIdx;
		SetUserBallPos( m_turnData.ballStartPos );
		for( int y = 0; y < GameValue.BBTAN_BLOCK_COUNT_Y; y++ )
		{
			for( int x = 0; x < GameValue.BBTAN_BLOCK_COUNT_X; x++ )
			{
				BlockData data = m_turnData.blockDataList[ y, x ];
				CSVBlockInfo csv;
				CSVManager.Inst.blockInfo.TryGetValue( data.blockInfoKey, out csv );
				ChangeBlock( x, y, csv, data.initDuration, data.param[ 0 ], false );
			}
		}
		SendGameData( GameDataType.GameDataType_Map );
	}

	/// <summary>
	/// Combo Side Attack at the turn end: the weapon comes in from the sides, and the boxes of the two
	/// side columns lose the percent of their full durability.
	/// </summary>
	public void ShowComboSideAttack( int percent )
	{
		m_goComboSideWeapon.Init();
		for( int y = 0; y <= Const.BlockListY; y++ )
		{
			m_blockList.SetBlockDiscountPercent( 0, y, percent, false );
			m_blockList.SetBlockDiscountPercent( Const.BlockListX - 1, y, percent, false );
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

	protected override void Awake()
	{
		base.Awake();
		LoadDragonFire();
	}

	public override void InitGameFrame( GameSlotType.SlotType slotType, bool isTeamMySelf )
	{
		m_gameSlotUI.InitGameFrame( slotType, isTeamMySelf );
	}

	/// <summary>
	/// A black-out stage hides the boxes' durations from the start.
	/// </summary>
	public void InitSpecialStage( bool isBlackOut )
	{
		m_isBlackOutStage = isBlackOut;
	}

	protected override int GetSpecialBlockBallCount()
	{
		int count = 0;
		foreach ( BlockInfo info in m_blockList.list )
		{
			BlockBoxSpecial special = info.block as BlockBoxSpecial;
			if ( special != null ) count += special.GetCreateBallCount();
		}
		return count;
	}

	public override void AddBlock( Vector2 posInBlockList, CSVBlockInfo csv, int initDuration )
	{
		AddGameEvent( new GameEvent( GameEventType.BlockCreate, new GameEventBlockData( ( int )posInBlockList.x, ( int )posInBlockList.y, csv, initDuration, initDuration ) ) );
	}

	/// <summary>
	/// Points the tooltip at the first special block on the board whose tooltip has not been shown
	/// its count of times yet (the UI skips it while one shows, at the tutorial's start and in Test mode).
	/// </summary>
	public void ShowSpecialBlockTooltip()
	{
		GameSlotUIMySelf slotUI = ( GameSlotUIMySelf )m_gameSlotUI;
		foreach ( BlockInfo info in m_blockList.list )
		{
			if ( info.block != null && info.blockType >= Const.BlockType.BoxSpecial && !UserData.Inst.userStuff.GetSpecialBlockTooltipUsed( info.csvBlockInfo.blockIndex ) )
			{
				slotUI.specialBlockInfo = info;
				slotUI.PlaySpecialBlockTooltip();
				return;
			}
		}
	}

	#region Cannon, Dragon

	public override void LoadCannonAttack( int count )
	{
		while ( m_cannonAttack.Count < count )
		{
			GameObject go = NGUITools.AddChild( m_blockList.gameObject, m_prefabRPGMissile );
			go.SetActive( false );
			m_cannonAttack.Add( go.GetComponent< RPGMissile >() );
		}
	}

	/// <summary>
	/// The cannon fires at param1 percent of the normal boxes (rounded up, as GetAttackCountMax
	/// counts), each losing param0 percent of its full durability.
	/// </summary>
	public override void ShowCannon( CSVBlockInfo csv )
	{
		List< BlockInfo > targets = m_blockList.GetBlockBoxNormalEnableList( 0, Const.BLOCK_MAX_X - 1, 0, Const.BLOCK_MAX_Y - 1 );
		ShowRPGMissile( targets, Mathf.CeilToInt( targets.Count * csv.param[ 1 ].Data / 100f ), csv.param[ 0 ].Data );
	}

	public override bool IsShowCannon() { return m_isShowCannon; }

	/// <summary>
	/// Missiles fly from the player's ball to count of the targets, at random; each hit takes percent
	/// of the box's full durability.
	/// </summary>
	void ShowRPGMissile( List< BlockInfo > targets, int count, int percent )
	{
		m_isShowCannon = true;
		StartCoroutine( CoShowRPGMissile( targets, Mathf.Min( count, targets.Count ), percent ) );
	}

	IEnumerator CoShowRPGMissile( List< BlockInfo > targets, int count, int percent )
	{
		BaseShuffle.ShuffleList< BlockInfo >( targets );
		LoadCannonAttack( count );

		Vector3 from = m_blockList.transform.InverseTransformPoint( m_goUserBall.transform.position );
		for ( int i = 0; i < count; i++ )
		{
			Block block = targets[ i ].block;
			m_cannonAttack[ i ].gameObject.SetActive( true );
			m_cannonAttack[ i ].Init( m_blockList, from, block.transform.localPosition, block.posInBlockList, percent );
		}
		yield return null;
		while ( m_cannonAttack.Exists( o => o.isPlaying ) )
		{
			yield return null;
		}
		m_isShowCannon = false;
	}

	/// <summary>
	/// The mine soldier stands on the board for its turns, shown on it, and attacks at the last one's end.
	/// </summary>
	void ShowMineSoldier( int leftTurn, int percent )
	{
		m_mineSoldierLeftTurn = leftTurn;
		m_goSkillMineSoldier.gameObject.SetActive( true );
		m_goSkillMineSoldier.Init( m_blockList, percent );
		m_goSkillMineSoldier.SetLeftTurn( leftTurn );
	}

	/// <summary>
	/// At the player's turn end: true where the mine soldier's last turn has ended and it attacks every
	/// box; it gives the input back itself.
	/// </summary>
	public bool IsTurnEndMineSoldier()
	{
		if ( m_mineSoldierLeftTurn <= 0 )
		{
			return false;
		}
		m_goSkillMineSoldier.SetLeftTurn( --m_mineSoldierLeftTurn );
		if ( m_mineSoldierLeftTurn == 0 )
		{
			m_goSkillMineSoldier.ShowAttack();
		}
		return m_goSkillMineSoldier.isAttack;
	}

	// A new game has no mine soldier standing.
	protected override void StopEffect()
	{
		base.StopEffect();
		m_mineSoldierLeftTurn = 0;
		m_goSkillMineSoldier.gameObject.SetActive( false );
	}

	public override void LoadDragonFire()
	{
		if ( m_dragon == null )
		{
			m_dragon = NGUITools.AddChild( m_parentSkillEffect, m_prefabDragon ).GetComponent< Dragon >();
		}
	}

	public override void ShowDragon( CSVBlockInfo csv )
	{
		m_dragon.PlayAttack( m_blockList, csv.param[ 0 ].Data );
	}

	public override bool IsShowDragon() { return m_dragon.isPlaying; }

	#endregion

	#region Effect

	public override void ShowSkillEffectClaymoreBallDestroy( Vector3 worldPos )
	{
		if ( m_effectClaymoreBallDestroy == null )
		{
			Const.Inst.LoadEffect( Const.EffectType.BoxClaymoreDestroy, m_parentSkillEffect, m_effectDepth, out m_effectClaymoreBallDestroy );
		}
		m_effectClaymoreBallDestroy.transform.position = worldPos;
		m_effectClaymoreBallDestroy.gameObject.SetActive( true );
		m_effectClaymoreBallDestroy.Play();
		SoundManager.Inst.PlaySfx( Const.SoundType.BoxClaymoreDestroy );
	}

	public override void ShowSkillWaveAttackEffect( int x, int y )
	{
		BlockBox box = m_blockList.list[ y, x ].block as BlockBox;
		if ( box != null )
		{
			box.ShowEffectHit();
		}
	}

	#endregion
}
