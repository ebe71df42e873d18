using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An opponent's slot (another user or the AI), shown beside the player's own board.
/// </summary>
public class GameSlotOther : GameSlot
{
	CSVAILevelInfo m_aiLevelInfo;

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

	/// <summary>
	/// Applies the other player's game data (after the slot byte: u16 sendIdx, then the GameData) to this
	/// board: the shot position and the blocks. Other types are read and dropped.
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
			SetNextBallShotPos( ( ( GameDataShotStart )gameData ).pos );
			break;
		case GameDataType.GameDataType_Map:
			ChangeBlocks( ( ( GameDataMap )gameData ).mapData, false );
			break;
		case GameDataType.GameDataType_BlockCreate:
			ChangeBlocks( ( ( GameDataBlockCreate )gameData ).mapData, true );
			break;
		case GameDataType.GameDataType_BlockDestroy:
			ReleaseBlocks( ( ( GameDataBlockDestroy )gameData ).pos );
			break;
		case GameDataType.GameDataType_BlockDurationZero:
			ReleaseBlocks( ( ( GameDataBlockDurationZero )gameData ).pos );
			break;
		}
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
		( ( GameSlotUIOther )m_gameSlotUI ).UseSkill( m_useSkillData );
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
