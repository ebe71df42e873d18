using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameServer;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Stage mode: played from the lobby's stage page as the player joins it, and the game stage's
/// rules offline (no login). The engine moves no ball, so a test hands the balls their hits.
/// </summary>
public class GameStageTests
{
	const int FixedStage = 4;	// a stage with a fixed block table (StageFixedTable.csv)
	const int CannonStage = 16;	// a black-out stage whose fixed table holds a cannon and a dragon

	// The first scene without its login: tables, user data and popups loaded, and the lobby and
	// game stages created.
	static void Boot()
	{
		Engine.Reset();
		FrameLoop.pace = false;
		FirstScene.Register();
		SceneManager.LoadScene(0);
		FrameLoop.Step();
		StageManager.Inst.StopAllCoroutines();	// offline: the login stage never opens
		CSVManager.Inst.Load();
		PopupManager.Inst.Load();
		UserData.Inst.Load();
		StageManager.Inst.CreateLobbyStage(false);
		StageManager.Inst.CreateGameStage(false);
	}

	static void PlayStage(int stageNum)
	{
		LobbyStage.Inst.DoPlayStage(stageNum);
		Assert.True(FrameLoop.RunUntil(() => GameStage.Inst.status == GameStage.Status.WaitInput, 300), string.Join("\n", Engine.Errors));
	}

	// Aims straight up and shoots; returns the balls once all are in the air.
	static List<Ball> Shoot()
	{
		GameStage stage = GameStage.Inst;
		stage.gameSlotMySelf.userBall.SetForce(new List<Vector2> { Vector2.up }, 1f);
		stage.Press(true, Vector2.zero, Vector2.zero);
		stage.Press(false, Vector2.zero, Vector2.zero);
		Assert.True(FrameLoop.RunUntil(() => stage.status == GameStage.Status.WaitBallEnd, 300));
		return stage.gameSlotMySelf.userBall.parentBall.GetComponentsInChildren<Ball>().Where(b => b.name.StartsWith("Ball_")).ToList();
	}

	static void Hit(Ball ball, BlockBox box)
	{
		box.m_collider.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(ball.gameObject));
	}

	static void ReturnBalls(List<Ball> balls)
	{
		GameObject wall = new GameObject("WallBottom") { tag = "WallBottom" };
		foreach (Ball ball in balls)
		{
			ball.SetEnableCollisionWallBottom();
			ball.GetComponentInChildren<BallCollider>().gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(wall));
		}
	}

	static List<BlockBox> Boxes()
	{
		BlockInfo[,] list = GameStage.Inst.blockListMySelf.list;
		List<BlockBox> boxes = new List<BlockBox>();
		foreach (BlockInfo info in list)
			if (info.block is BlockBox box) boxes.Add(box);
		return boxes;
	}

	static PageStage StagePage()
	{
		return (PageStage)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Stage];
	}

	static ChapterStageItem StageItem(int stageNum)
	{
		return StagePage().GetComponentsInChildren<ChapterStageItem>(true).First(i => i.stageNum == stageNum);
	}

	static T ActivePopup<T>(PopupManager.PopupType type) where T : Popup
	{
		Lobby.Until(() => PopupManager.Inst.IsActivePopup(type));
		return (T)PopupManager.Inst.GetPopup(type);
	}

	// The stage page's chapter list: the stage's item opens its info popup, Play starts it.
	static void PlayFromChapterList(int stageNum)
	{
		LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
		StageItem(stageNum).OnClickedStage();
		ActivePopup<StageInfoPopup>(PopupManager.PopupType.StageInfo).OnClickedPlay();
		Lobby.Until(() => StageManager.Inst.currStage == StageManager.StageType.Game && GameStage.Inst.status == GameStage.Status.WaitInput);
	}

	// Plays turns to the result: each turn destroys every box (win) or hits none (lose). Returns the
	// points of the hits (1 each) and destroyed boxes (10 each). No request is in flight: frames run free.
	static int PlayToResult(bool win)
	{
		GameStage stage = GameStage.Inst;
		int points = 0;
		FrameLoop.pace = false;
		while (stage.status != GameStage.Status.ShowGameResultMySelf)
		{
			List<Ball> balls = Shoot();
			foreach (BlockBox box in win ? Boxes() : new List<BlockBox>())
				for (points += 10; box.duration > 0; points++) Hit(balls[0], box);
			ReturnBalls(balls);
			Lobby.Until(() => stage.status == GameStage.Status.WaitInput || stage.status == GameStage.Status.ShowGameResultMySelf);
		}
		FrameLoop.pace = true;
		Assert.Equal(win ? GameSlot.State.Win : GameSlot.State.Lose, stage.gameSlotMySelf.state);
		return points;
	}

	[Fact]
	public void TheOpenStageOfTheChapterListPlaysAndItsWinIsScoredRewardedAndSavedToTheServer()
	{
		using (StandInServer server = Lobby.Enter())
		{
			int coin = UserData.Inst.coin;
			LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
			Assert.Equal(ChapterStageItem.State.Locked, StageItem(2).state);
			StageItem(2).OnClickedStage();
			FrameLoop.Step();
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.StageInfo));

			PlayFromChapterList(1);
			GameStage stage = GameStage.Inst;
			Assert.IsType<GameStrategyStage>(stage.gameStrategy);
			Assert.Equal(1, UserData.Inst.lastStageNum);
			int points = PlayToResult(true);

			// Each of the 14 turns left scores 50 more.
			Assert.Equal(points + 50 * (14 - stage.gameTurn), stage.gamePoint);
			Assert.Equal(1, UserData.Inst.clearStageNum);
			Assert.Equal(coin + 50, UserData.Inst.coin);
			int point = stage.gamePoint;
			ActivePopup<StageGameWinPopup>(PopupManager.PopupType.StageGameWin).OnClickedOk();

			Player player = server.Store.Players.Values.Single();
			Lobby.Until(() => Lobby.InLobby() && player.Stages.ContainsKey(1));
			Assert.Equal(point, player.Stages[1]);
			Assert.Equal(LobbyStage.Page.Stage, LobbyStage.Inst.pageList.currPage.page);
			Assert.Equal(ChapterStageItem.State.Complete, StageItem(1).state);
			Assert.NotEqual(ChapterStageItem.State.Locked, StageItem(2).state);
		}
	}

	[Fact]
	public void TheResultPopupsReplayTheStageARewinPaysNoCoinsAndTheExitGoesBackToTheStagePage()
	{
		using (Lobby.Enter())
		{
			PlayFromChapterList(1);
			PlayToResult(false);
			ActivePopup<StageGameLosePopup>(PopupManager.PopupType.StageGameLose).OnClickedReplay();
			Lobby.Until(() => GameStage.Inst.status == GameStage.Status.WaitInput);
			Assert.Equal(0, GameStage.Inst.gameTurn);
			Assert.Equal(StageManager.StageType.Game, StageManager.Inst.currStage);

			PlayToResult(true);
			int point = GameStage.Inst.gamePoint, coin = UserData.Inst.coin;
			ActivePopup<StageGameWinPopup>(PopupManager.PopupType.StageGameWin).OnClickedReplay();
			Lobby.Until(() => GameStage.Inst.status == GameStage.Status.WaitInput);
			Assert.Equal(0, GameStage.Inst.gamePoint);

			// The stage is cleared already: no coins, and the best point stays.
			PlayToResult(true);
			Assert.Equal(coin, UserData.Inst.coin);
			Assert.Equal(Math.Max(point, GameStage.Inst.gamePoint), UserData.Inst.GetStageData(1).gamePoint);

			((GameSlotUIMySelf)GameStage.Inst.gameSlotMySelf.m_gameSlotUI).OnClickedExit();
			Lobby.Until(Lobby.InLobby);
			FrameLoop.Step(2);
			Assert.Equal(LobbyStage.Page.Stage, LobbyStage.Inst.pageList.currPage.page);
		}
	}

	[Fact]
	public void TheBackKeyInAStageOpensThePausePopupWhichGoesBackToTheGameOrToTheStagePage()
	{
		using (Lobby.Enter())
		{
			PlayFromChapterList(1);
			Input.Press(KeyCode.Escape);
			ActivePopup<GamePausePopup>(PopupManager.PopupType.GamePause).OnClickedClose();
			Lobby.Until(() => !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.GamePause));
			FrameLoop.Step(2);
			Assert.True(Lobby.InGame(GameMode.Stage, GameStage.Status.WaitInput));

			Input.Press(KeyCode.Escape);
			ActivePopup<GamePausePopup>(PopupManager.PopupType.GamePause).OnClickedLobby();
			Lobby.Until(Lobby.InLobby);
			FrameLoop.Step(2);
			Assert.Equal(LobbyStage.Page.Stage, LobbyStage.Inst.pageList.currPage.page);
		}
	}

	[Fact]
	public void TheHardTabOpensOnceTheNextStageIsAHardOneAndShowsOnlyHardChapters()
	{
		using (Lobby.Enter())
		{
			PageStage page = StagePage();
			LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
			FrameLoop.Step();
			Func<int[]> shown = () => page.GetComponentsInChildren<ChapterItem>().Select(c => c.chapterNum).ToArray();
			Assert.Equal(new[] { 1, 2 }, shown());
			Assert.True(page.m_goTabHardLock.activeSelf);
			page.OnClickedTabHard();
			Assert.True(page.m_goTabNormalOn.activeSelf);

			UserData.Inst.dynamic.clearStageNum = 10;	// every Normal stage cleared: stage 11 is in Hard chapter 3
			page.OnClickedTabNormal();
			Assert.False(page.m_goTabHardLock.activeSelf);
			page.OnClickedTabHard();
			Assert.True(page.m_goTabHardOn.activeSelf);
			Assert.False(page.m_goTabNormalOn.activeSelf);
			FrameLoop.Step();
			Assert.Equal(new[] { 3 }, shown());
			page.OnClickedTabNormal();
			FrameLoop.Step();
			Assert.Equal(new[] { 1, 2 }, shown());
		}
	}

	[Fact]
	public void TheStageInfoSkillChangeGoesToTheSkillPage()
	{
		using (Lobby.Enter())
		{
			LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
			StageItem(1).OnClickedStage();
			ActivePopup<StageInfoPopup>(PopupManager.PopupType.StageInfo).OnClickedSkillChange();
			Lobby.Until(() => LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.Skill && !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.StageInfo));
		}
	}

	[Fact]
	public void ABlackOutStageShowsItsBoxesDark()
	{
		Boot();
		PlayStage(CannonStage);
		List<BlockBoxNormal> boxes = Boxes().OfType<BlockBoxNormal>().ToList();
		Assert.NotEmpty(boxes);
		Assert.All(boxes, b => Assert.True(b.m_goBgBlackout.gameObject.activeSelf && !b.m_goBgSprite.gameObject.activeSelf));
	}

	[Fact]
	public void ABrokenCannonFiresAtHalfTheNormalBoxesAndABrokenDragonBurnsThemAll()
	{
		Boot();
		PlayStage(CannonStage);
		BlockBoxCannon cannon = Boxes().OfType<BlockBoxCannon>().Single();
		BlockBoxDragon dragon = Boxes().OfType<BlockBoxDragon>().Single();
		List<BlockBoxNormal> boxes = Boxes().OfType<BlockBoxNormal>().ToList();
		Assert.Equal(new[] { 10, 10 }, boxes.Select(b => b.duration));

		List<Ball> balls = Shoot();
		Hit(balls[0], cannon);
		Hit(balls[1], dragon);
		Hit(balls[2], dragon);
		ReturnBalls(balls);
		Lobby.Until(() => GameStage.Inst.status == GameStage.Status.WaitInput);
		// The cannon takes 5 off one of the two boxes, the dragon 3 off both.
		Assert.Equal(new[] { 2, 7 }, boxes.Select(b => b.duration).OrderBy(d => d));
	}

	[Fact]
	public void WaitingToShootShowsASpecialBlocksTooltipItsCountOfTimes()
	{
		Boot();
		PlayStage(CannonStage);
		GameSlotUIMySelf ui = (GameSlotUIMySelf)GameStage.Inst.gameSlotMySelf.m_gameSlotUI;
		Assert.False(ui.m_goSpecialBlockTooltip.activeSelf);
		Lobby.Until(() => ui.m_goSpecialBlockTooltip.activeSelf, 5);
		Block special = ui.m_goSpecialBlockTooltipGlow.parent.GetComponent<Block>();
		Assert.Contains(special.csvBlockInfo.key, new[] { 111, 121 });
		Assert.Equal(ExLocalization.Instance.GetString(special.csvBlockInfo.blockTextKey.ToString()), ui.m_goSpecialBlockTooltipText.text);

		// Shown three times, then the other special block's turn.
		for (int shown = 1; shown < 3; shown++)
		{
			Lobby.Until(() => !ui.m_goSpecialBlockTooltip.activeSelf, 5);
			Lobby.Until(() => ui.m_goSpecialBlockTooltip.activeSelf, 5);
			Assert.Same(special.transform, ui.m_goSpecialBlockTooltipGlow.parent);
		}
		Lobby.Until(() => !ui.m_goSpecialBlockTooltip.activeSelf, 5);
		Lobby.Until(() => ui.m_goSpecialBlockTooltip.activeSelf, 5);
		Assert.NotSame(special.transform, ui.m_goSpecialBlockTooltipGlow.parent);
	}

	[Fact]
	public void TheFirstTutorialGameOpensWithHowToShoot()
	{
		using (Lobby.Enter())
		{
			Assert.Equal(Const.TutorialStep.GamePlay01, UserData.Inst.dynamic.tutorialStep);
			((PageTutorial)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Tutorial]).OnClickedPlay();
			Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
			Lobby.Open<TutorialGamePlayPopup>(PopupManager.PopupType.TutorialGamePlay);
		}
	}

	static CSVBlockInfo Csv(int key)
	{
		return CSVManager.Inst.blockInfo[key];
	}

	[Fact]
	public void MovingTheBoardDropsItemsAtTheirLastRowAndABoxThereEndsTheGame()
	{
		Boot();
		PlayStage(FixedStage);
		BlockList blockList = GameStage.Inst.blockListMySelf;
		blockList.InitList();
		Block item = blockList.ChangeBlock(0, 7, Csv(11), 0, 0, false);
		BlockBox box = (BlockBox)blockList.ChangeBlock(1, 6, Csv(31), 5, 3, false);
		Assert.Equal(3, box.duration);

		blockList.AddNextTurnLine(new List<BlockInfo[]>(), 1, false);
		Assert.Null(blockList.list[8, 0].block);
		Assert.False(item.gameObject.activeSelf);
		Assert.Same(box, blockList.list[7, 1].block);
		Assert.Equal(new Vector2(1, 7), box.posInBlockList);
		Assert.Null(blockList.list[6, 1].block);
		Assert.False(blockList.IsGameOver());

		blockList.AddNextTurnLine(new List<BlockInfo[]>(), 1, false);
		Assert.True(blockList.IsGameOver());
	}

	[Fact]
	public void ABombAtTheCornerHitsTheBoxesInRangeByPercentButNotItself()
	{
		Boot();
		PlayStage(FixedStage);
		BlockList blockList = GameStage.Inst.blockListMySelf;
		blockList.InitList();
		BlockBox self = (BlockBox)blockList.ChangeBlock(0, 0, Csv(31), 40, 40, false);
		BlockBox near = (BlockBox)blockList.ChangeBlock(1, 1, Csv(31), 40, 40, false);
		BlockBox small = (BlockBox)blockList.ChangeBlock(0, 1, Csv(31), 3, 3, false);
		BlockBox far = (BlockBox)blockList.ChangeBlock(2, 2, Csv(31), 40, 40, false);

		blockList.SetCollisionBomb(0, 0, 1, 25);
		Assert.Equal(40, self.duration);
		Assert.Equal(30, near.duration);
		Assert.Equal(2, small.duration);	// 25% of 3 rounds down to 0: at least 1
		Assert.Equal(40, far.duration);
	}
}
