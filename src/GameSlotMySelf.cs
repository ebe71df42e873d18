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

	protected override void ChangeBlock( int x, int y, CSVBlockInfo csvBlockInfo, int initDuration, int duration, bool showCreateEffect )
	{
		m_blockList.ChangeBlock( x, y, csvBlockInfo, initDuration, duration, showCreateEffect );
	}
}
