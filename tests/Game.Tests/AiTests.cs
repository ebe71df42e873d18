using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The AI opponents' games: training, and the AI game that stands in for a slow match. The player
/// aims through the stage's input and the engine stand-in moves and collides every slot's balls.
/// </summary>
public class AiTests
{
	static GameStage Stage { get { return GameStage.Inst; } }

	// The lobby's menu: Training, then the slot type's button.
	public static void Training(Func<TrainingModePopup, Action> slot)
	{
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
		Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedTraining();
		slot(Lobby.Open<TrainingModePopup>(PopupManager.PopupType.TrainingMode))();
		Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
	}

	// Aims as the player does, pressing and dragging back from the way the balls are to fly, and lets go.
	static void Shoot(float degrees)
	{
		Vector2 direction = new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad));
		Stage.Press(true, Vector2.zero, Vector2.zero);
		FrameLoop.Step();
		Stage.Drag(Vector2.zero, direction * -200f);
		Stage.Press(false, Vector2.zero, direction * -200f);
	}

	/// <summary>
	/// Plays the player's turns until the end holds. A good player takes its time (two shots of the
	/// first AI's for one) and aims low to either side, climbing the walls to rattle among the boxes;
	/// a bad one shoots straight up at once. No request is in flight: frames run free, until the
	/// caller paces them for its next request.
	/// </summary>
	public static void Play(bool good, Func<bool> end)
	{
		GameSlot ai = Stage.gameSlotOthers.First(s => s.isPlaying);
		int turn = 0, aiShots = 0;
		bool aiShooting = false;
		FrameLoop.pace = false;
		Assert.True(FrameLoop.RunUntil(() =>
		{
			if (ai.userBall.shotBall && !aiShooting) aiShots++;
			aiShooting = ai.userBall.shotBall;
			if (Stage.status == GameStage.Status.WaitInput && (!good || aiShots >= 2 * turn))
				Shoot(good ? (turn++ % 2 == 0 ? 15 : 165) : 90);
			return end();
		}, 30 * 60 * 5), Lobby.Log);
	}

	static GameSlot[] Ais { get { return Stage.gameSlots.Where(s => s != Stage.gameSlotMySelf && s.state != GameSlot.State.Empty).ToArray(); } }

	[Fact]
	public void FFA4TrainingEndsFromTheLoseUIWhileTheAIsPlayOn()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Training(p => p.OnClickedFFA4);
			Assert.Equal(3, Ais.Length);
			GameSlotUIMySelf ui = (GameSlotUIMySelf)Stage.gameSlotMySelf.m_gameSlotUI;
			Play(false, () => ui.m_goGameLoseUI.activeSelf);
			Assert.Equal(GameSlot.State.Lose, Stage.gameSlotMySelf.state);
			Assert.True(Ais.All(s => s.isPlaying));
			Assert.Equal(4, Stage.gameSlotMySelf.gamePlayRankByServer);

			ui.OnClickedExit();
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose).OnClickedOk();
			FrameLoop.pace = true;
			Lobby.Until(() => Lobby.InLobby() && LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.PVP);
		}
	}

	[Fact]
	public void AnAIGameStandsInForASlowMatchAndTheServerKeepsItsResultOnceTheAIsAreOut()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			int elo = UserData.Inst.eloNum;
			((PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP]).OnClickedFFA2();
			Lobby.Until(() => Lobby.InGame(GameMode.PVPUserAI, GameStage.Status.WaitInput));
			// The match intro shows the player first.
			Assert.Equal(UserData.Inst.nickName, FadeInOutManager.Inst.m_goMatchMode[(int)GameSlotType.SlotType.FFA2].m_userInfo[0].m_goName.text);
			Play(true, () => Ais.All(s => s.state == GameSlot.State.Lose));

			// The server's result, sent when it has the AI seat's loss, shows the win.
			FrameLoop.pace = true;
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameWin);
			Assert.Equal(GameSlot.State.Win, Stage.gameSlotMySelf.state);
			Assert.Equal(1, Stage.gameSlotMySelf.gameResultRankByServer);
			Lobby.Until(() => UserData.Inst.eloNum > elo);
			Assert.Equal((Lobby.Me(server).Elo, Lobby.Me(server).Coin), (UserData.Inst.eloNum, UserData.Inst.coin));
		}
	}
}
