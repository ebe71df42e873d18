/*
 * Runs a single-player stage game from a pre-built block map, where the player wins once neither
 * pending map lines nor the board hold any counted blocks. Load prepares the map creator, the
 * slots and the stage switch. InitBlockMap refills the shared m_blockMap and rewinds
 * m_blockMapLineIdx, which the block-count and map-end checks read. The win and lose results open
 * popups whose callback returns to the lobby or replays.
 */
using UnityEngine;

public class GameStrategyStage : GameStrategy
{
	public override void Load(GameLoad param)
	{
		base.Load(param);

		// The map creator is built only on the first load and reused after that, but it is
		// re-initialised for every stage number.
		if (m_blockMapCreator == null)
		{
			m_blockMapCreator = new BlockMapCreatorStage();
		}
		m_blockMapCreator.Init(param.slotType, param.stageNum);
		
		GameSession.Inst.Reset();
		GameStage.Inst.InitGameSlot(param.slotType, param.slotIdxMySelf, param.gameUserInfo);
		// Copies nicknames into four slots, so gameUserInfo must hold at least four entries.
		for (int i = 0; i < 4; i++)
		{
			GameStage.Inst.gameSlots[i].id = param.gameUserInfo[i].nickName;
		}

		StageManager.Inst.ChangeStage(StageManager.StageType.Game);
	}

	public override void WaitGameStart()
	{
		StartGame();
	}
	
	public override bool CheckGameEndWinMySelf()
	{
		// Pending lines and the board are summed, so 3 blocks still to come plus 0 on the board
		// gives 3 and no win.
		int leftBlockCount = GetLeftBlockCount() + GameStage.Inst.gameSlotMySelf.blockList.GetBlockEnableCount();
		if (leftBlockCount == 0)
		{
			return true;
		}
		return false;
	}

	public override void SetGameLose(int slotIdx)
	{
		base.SetGameLose(slotIdx);

		if (slotIdx == GameStage.Inst.gameSlotMySelf.slotIdx)
		{
			SetGameResult();
		}
	}

	public override void SetGameResultWin()
	{
		base.SetGameResultWin();

		int gamePoint = GameStage.Inst.gamePoint;
		int starCount = 0, prevStarCount = 0;
		bool firstWin = false;
		StageData stageData = UserData.Inst.GetStageData(stageNum);
		if (stageData != null)
		{
			prevStarCount = stageData.gamePoint;
			prevStarCount = m_blockMapCreator.GetGameStarCount(stageData.gamePoint);
		}
		starCount = m_blockMapCreator.GetGameStarCount(gamePoint);
		Const.StageInfoStatus stageStatus = UserData.Inst.GetStageStatus(stageNum);
		// Any status other than Clear counts as a first win, so the coin reward is paid only once
		// per stage.
		if (stageStatus != Const.StageInfoStatus.Clear)
		{
			firstWin = true;
		}
		int rewardCoin = 0;
		if (firstWin)
		{
			UserData.Inst.SetStageClear(stageNum);
			rewardCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.StageClearCoin);
			UserData.Inst.UpdateCoin(rewardCoin, Const.LogCoin.GetStageModeReward);
		}
		// The game point is stored on every win, not only the first.
		UserData.Inst.UpdateGamePoint(stageNum, gamePoint);
		PopupManager.Inst.AddPopup(new StageGameWinParam(PopupManager.PopupType.StageGameWin, stageNum, stageNo, gamePoint, starCount, rewardCoin, OnCallbackGameEndPopup));
	}

	public override void SetGameResultLose()
	{
		base.SetGameResultLose();

		PopupManager.Inst.AddPopup(new StageGameLoseParam(PopupManager.PopupType.StageGameLose, stageNum, stageNo, OnCallbackGameEndPopup));
	}

	private static void OnCallbackGameEndPopup(int ret)
	{
		switch ((GameEndPopup.ReturnGameEnd)ret)
		{
			// None, GotoLobby and Close all return to the Stage page with an interstitial; only
			// Replay restarts.
			case GameEndPopup.ReturnGameEnd.None:
			case GameEndPopup.ReturnGameEnd.GotoLobby:
			case GameEndPopup.ReturnGameEnd.Close:
				{
					GameStage.Inst.gameStrategy.GotoLobby(LobbyStage.Page.Stage, true);
				}
				break;
			case GameEndPopup.ReturnGameEnd.Replay:
				{
					GameStage.Inst.Replay();
				}
				break;
			default:
				Debug.LogError("[GameStage] OnCallbackGameEndPopup invalid ret : " + ret);
				break;
		}
	}

    public override void InitBlockMap()
	{
		m_blockMap.Clear();
		m_blockMapLineIdx = 0;
		m_blockMapCreator.AddBlockMap(m_blockMap);
	}

	public override bool IsLeftBlockEmpty()
	{
		if (GetLeftBlockCount() == 0)
		{
			return true;
		}
		return false;
	}

	public override int GetLeftBlockCount()
	{
		int leftBlockCount = 0;
		// Only lines from m_blockMapLineIdx onward are counted; lines already consumed are
		// skipped.
		for (int i = m_blockMapLineIdx; i < m_blockMap.Count; i++)
		{
			foreach (BlockInfo info in m_blockMap[i])
			{
				if (!Const.Inst.IsEnableBoxCount(info.csvBlockInfo, info.block))
				{
					continue;
				}
				leftBlockCount++;
			}
		}
		return leftBlockCount;
	}

	public override bool IsBlockMapEnd()
	{
		// Returns true only after at least one line has been consumed while lines still remain.
		if (m_blockMapLineIdx > 0 && m_blockMapLineIdx < m_blockMap.Count)
		{
			return true;
		}
		return false;
	}

	public override void GotoLobby(LobbyStage.Page page = LobbyStage.Page.None, bool showInterstitial = false)
	{
		base.GotoLobby(page, showInterstitial);
		// A caller that passes no page lands on the Stage page.
		if(page == LobbyStage.Page.None)
		{
			page = LobbyStage.Page.Stage;
		}
		LobbyStage.Inst.showPage = page;
		GameStage.Inst.GotoLobby(showInterstitial);
	}

	public override void CheckTimeNoSleep(GameStage.Status status)
	{
		if (status == GameStage.Status.ShotBall ||
			status == GameStage.Status.WaitBallEnd ||
			status == GameStage.Status.WaitBallEndBySkill ||
			status == GameStage.Status.WaitBallEndAfterTurnEnd)
		{
			SystemManager.Inst.SetNoSleep(true);
		}
		else
		{
			SystemManager.Inst.SetTimeNoSpeed(false, 60.0f);
		}
	}
}
