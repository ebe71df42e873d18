/*
 * Asks the game server to leave a finished game session. When the server confirms, it applies the
 * returned slot state, rank and reward amounts to the local player's slot. Init sends the request,
 * and OnPacket reports the outcome through SetSuccess.
 */
using UnityEngine;
using static Const;

public class GameServerExitResultGame : GameServerJob
{
	public GameServerExitResultGame(){}

	public override void Init(int param00=0, int param01=0, int param02=0, int param03=0)
	{
		base.Init(param00, param01, param02, param03);

		GameServerManager.Inst.SendReqExitResultGame();
	}
	
	public override void OnPacket(ReceivePacket packet)
	{
		// Packets that arrive after the job has stopped waiting are dropped, so a late duplicate
		// cannot apply the result twice.
		if (m_isWaiting == false) return;
		
		enGeneralServerPacket packetType = packet.packetType;
		switch (packetType)
		{
		case enGeneralServerPacket.ksSessionExitResult:
			{
				bool result = (packet.Decode1() == 1) ? true : false;
				if (result)
				{
					// The fields are read in wire order: four one-byte values, then four four-byte
					// amounts. Changing the order of these reads would misalign every field after
					// it.
					GameSlot.State gameSlotState = (GameSlot.State)packet.Decode1();
					int resultType = packet.Decode1();
					int resultRankNum = packet.Decode1();
					int resultEarnedGold = (int)packet.Decode4();
					int resultCoin = (int)packet.Decode4();
					int resultBPoint = (int)packet.Decode4();
					int resultRPoint = (int)packet.Decode4();
					GameStage.Inst.gameSlotMySelf.SetState(gameSlotState, resultRankNum);
					GameStage.Inst.gameSlotMySelf.SetGameResult(resultRankNum, resultEarnedGold, resultCoin, resultBPoint, resultRPoint);
				}
				SetSuccess(result);
			}
			break;
		default :
			break;
		}
	}
}
