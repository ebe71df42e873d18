using UnityEngine;

/// <summary>
/// The player's own slot: the bottom board of the game stage, played by touch. Its score, turn and
/// block map come from GameStage and its strategy.
/// </summary>
public class GameSlotMySelf : GameSlot
{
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

	// A box broke: the others clear it (BlockDurationZero, from BlockList, plays its end).
	public override void DestroyBox( BlockBox block )
	{
		AddGameEvent( new GameEvent( GameEventType.BlockDestroy, new GameEventBlockPos( ( int )block.posInBlockList.x, ( int )block.posInBlockList.y ) ) );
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

	// A skill card used: the others replay it on this player's slot (passives start with the game
	// on every slot).
	public override void UseSkillList()
	{
		base.UseSkillList();
		if( lastUseSkillData.csv.specialType != 4 )
		{
			SendGameData( GameDataType.GameDataType_UseSkill, lastUseSkillIdx, lastUseSkillData.skillId );
		}
	}

	// The server's rank of the player's loss: the lose UI shows it, with its exit.
	public override void ReceiveLosePacket( int rank )
	{
		SetState( State.Lose, rank );
		m_gameSlotUI.ShowGameCloseShutterAndGameOver( rank );
	}

	protected override void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect )
	{
		m_blockList.ChangeBlock( x, y, csvBlockInfo, initDuration, duration, showCreateEffect );
	}
}
