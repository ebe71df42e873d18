using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameServer;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Stage mode: played from the lobby's stage page as the player joins it, and the game stage's
/// rules offline (no login). Balls are aimed and shot with the game stage's input; the engine flies them.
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

	// Aims as the player does, pressing and dragging back from the way the balls are to fly, and lets go.
	static void Shoot(Vector2 direction)
	{
		GameStage stage = GameStage.Inst;
		stage.Press(true, Vector2.zero, Vector2.zero);
		FrameLoop.Step();
		stage.Drag(Vector2.zero, direction * -200f);
		stage.Press(false, Vector2.zero, direction * -200f);
		Assert.Equal(GameStage.Status.ShotBall, stage.status);
	}

	internal static Vector2 Aim(float degrees)
	{
		return new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad));
	}

	// Shoots and lets the balls fly until they are all back and the turn has ended. Returns the
	// points before a result adds its own.
	internal static int PlayTurn(Vector2 direction, Action eachFrame = null)
	{
		GameStage stage = GameStage.Inst;
		int points = stage.gamePoint;
		Shoot(direction);
		Assert.True(FrameLoop.RunUntil(() =>
		{
			eachFrame?.Invoke();
			if (stage.status == GameStage.Status.ShowGameResultMySelf) return true;
			points = stage.gamePoint;
			return stage.status == GameStage.Status.WaitInput;
		}, 30 * 120), Lobby.Log);
		return points;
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
	internal static void PlayFromChapterList(int stageNum)
	{
		LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
		StageItem(stageNum).OnClickedStage();
		ActivePopup<StageInfoPopup>(PopupManager.PopupType.StageInfo).OnClickedPlay();
		Lobby.Until(() => StageManager.Inst.currStage == StageManager.StageType.Game && GameStage.Inst.status == GameStage.Status.WaitInput);
	}

	// Plays turns to the result: to win, low shots to either side that climb the walls and rattle
	// among the boxes (they win most maps the stage makes; a lost try is replayed); to lose, straight
	// up, one hit a ball. Returns the points of the hits and destroyed boxes. No request is in flight
	// during the turns: frames of a tenth of a second run free.
	static int PlayToResult(bool win)
	{
		GameStage stage = GameStage.Inst;
		int points = 0;
		for (int tries = 1; ; tries++)
		{
			FrameLoop.pace = false;
			FrameLoop.step = 0.1f;
			for (int turn = 0; stage.status != GameStage.Status.ShowGameResultMySelf; turn++)
				points = PlayTurn(win ? Aim(turn % 2 == 0 ? 15 : 165) : Vector2.up);
			FrameLoop.step = 1 / 30f;
			FrameLoop.pace = true;
			if (!win || stage.gameSlotMySelf.state == GameSlot.State.Win || tries == 3)
				break;
			ActivePopup<StageGameLosePopup>(PopupManager.PopupType.StageGameLose).OnClickedReplay();
			Lobby.Until(() => stage.status == GameStage.Status.WaitInput);
		}
		Assert.Equal(win ? GameSlot.State.Win : GameSlot.State.Lose, stage.gameSlotMySelf.state);
		// The sound pool's sources end their clips (a frame that plays more sounds than the pool holds may still find them all busy).
		Assert.Contains(SoundManager.Inst.GetComponentsInChildren<AudioSource>(true), s => s.clip != null && !s.loop && !s.isPlaying);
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
	public void TheBackKeyInAStageOpensThePausePopupWhichHoldsTheGameTillItGoesBackToItOrToTheStagePage()
	{
		using (Lobby.Enter())
		{
			// A menu tap while the lobby fades out to the stage: the lobby goes before the page's transition ends.
			LobbyStage.Inst.SetPage(LobbyStage.Page.Stage, false);
			StageItem(1).OnClickedStage();
			ActivePopup<StageInfoPopup>(PopupManager.PopupType.StageInfo).OnClickedPlay();
			Lobby.Until(() => FadeInOutManager.Inst.isPlayingFadeOut);
			FrameLoop.Step(5);
			LobbyStage.Inst.SetPage(LobbyStage.Page.Shop);
			Lobby.Until(() => Lobby.InGame(GameMode.Stage, GameStage.Status.WaitInput));
			GameStage stage = GameStage.Inst;
			Func<Vector3[]> balls = () => stage.gameSlotMySelf.userBall.parentBall.GetComponentsInChildren<Ball>().Select(b => b.transform.position).ToArray();
			Shoot(Vector2.up);
			Lobby.Until(() => balls().Length > 0);
			Input.Press(KeyCode.Escape);
			GamePausePopup pause = ActivePopup<GamePausePopup>(PopupManager.PopupType.GamePause);
			Vector3[] held = balls();
			FrameLoop.Step(60);
			Assert.Equal(held, balls());
			Assert.Equal(0, stage.gameTurn);

			pause.OnClickedClose();
			Lobby.Until(() => !balls().SequenceEqual(held));
			Lobby.Until(() => Lobby.InGame(GameMode.Stage, GameStage.Status.WaitInput));
			Assert.Equal(1, stage.gameTurn);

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
			// Chapter 1 is cleared and offers its reward; the Hard chapter's sixth stage item stays hidden in it.
			page.GetComponentsInChildren<ChapterItem>().Single(c => c.chapterNum == 1).OnClickedReward();
			Lobby.Until(() => PopupManager.Inst.IsActivePopup(PopupManager.PopupType.CardPackResult));

			// Stage 11 cleared with no stars and stage 1 won with three: after the Hard tab's chapter 3 has
			// used its items, chapter 1 shows stage 1's three stars.
			UserData.Inst.stage.UpdateGamePoint(1, int.MaxValue);
			UserData.Inst.dynamic.clearStageNum = 11;
			page.OnClickedTabHard();
			page.OnClickedTabNormal();
			FrameLoop.Step();
			Assert.All(StageItem(1).m_goStar, s => Assert.True(s.activeSelf));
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

	static List<BlockBox> Boxes()
	{
		return GameStage.Inst.blockListMySelf.list.Cast<BlockInfo>().Select(i => i.block).OfType<BlockBox>().ToList();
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

		// Straight up the first ball breaks the cannon, the next two the dragon above it; the balls
		// never reach the two boxes in the corners.
		PlayTurn(Vector2.up);
		Assert.Equal((0, 0), (cannon.duration, dragon.duration));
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

	// The fixed stage offline, waiting for the first shot, its board emptied.
	static BlockList ClearedBoard()
	{
		Boot();
		PlayStage(FixedStage);
		GameStage.Inst.blockListMySelf.InitList();
		return GameStage.Inst.blockListMySelf;
	}

	static CSVBlockInfo Csv(int key)
	{
		return CSVManager.Inst.blockInfo[key];
	}

	[Fact]
	public void MovingTheBoardDropsItemsAtTheirLastRowAndABoxThereEndsTheGame()
	{
		BlockList blockList = ClearedBoard();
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

	// On a cleared board, a box with two hits left high on the right and a column-line item on the
	// way: a shot at 60 degrees passes through the item (a trigger: no bounce) and sets it off, bounces
	// off the right wall, then off the box's bottom, with no loss of speed. The box breaks, the first
	// ball back sets the next shot's spot, the turn ends and the stage's next line comes in.
	[Fact]
	public void AShotBallPassesAnItemBouncesOffTheWallAndABoxThatBreaksAndTheTurnEndsWhenAllAreBack()
	{
		BlockList blockList = ClearedBoard();
		GameStage stage = GameStage.Inst;
		BlockBox box = (BlockBox)blockList.ChangeBlock(5, 0, Csv(31), 2, 2, false);
		BlockItem item = (BlockItem)blockList.ChangeBlock(5, 5, Csv(11), 0, 0, false);
		Ball first = stage.gameSlotMySelf.userBall.parentBall.GetComponentsInChildren<Ball>(true).First(b => b.name == "Ball_00");
		List<Vector2> turns = new List<Vector2>();
		Action track = Track(turns);
		int atItem = -1;
		float landing = float.NaN;
		bool broke = false;
		PlayTurn(Aim(60), () =>
		{
			track();
			broke |= box.duration == 0;
			if (item.IsUsed() && atItem < 0)
				atItem = turns.Count;
			if (!first.gameObject.activeSelf && turns.Count > 0 && float.IsNaN(landing))
				landing = first.transform.position.x;
		});

		Assert.Equal(3, turns.Count);
		Vector2 shot = turns[0];
		Assert.True(shot.x > 0 && shot.y > 0);
		Assert.Equal(1, atItem);	// still on its first course
		Assert.Equal(new Vector2(-shot.x, shot.y), turns[1]);
		Assert.Equal(new Vector2(-shot.x, -shot.y), turns[2]);
		Assert.True(broke);
		Assert.Null(blockList.list[1, 5].block);	// both used up and gone when the board moved down
		Assert.Null(blockList.list[6, 5].block);
		Assert.Equal(1, stage.gameTurn);
		Assert.Equal(GameStage.Status.WaitInput, stage.status);
		Assert.Contains(Enumerable.Range(0, GameValue.BBTAN_BLOCK_COUNT_X), x => blockList.list[0, x].block != null);
		Assert.True(landing < 0);
		Assert.Equal(landing, stage.gameSlotMySelf.userBall.transform.position.x, 1f);
	}

	// Shots straight up on a cleared board. Each ball passes a column-line item low in the middle
	// column and a row-line item above it, bounces off a box at the top and passes both again on the
	// way down: the row line hits the box at its row's end, the column line the top box (besides the
	// ball's own hit), neither the other's boxes. A random-bounce item there turns the balls aside.
	[Fact]
	public void EachItemKindActsAsItsKind()
	{
		BlockList blockList = ClearedBoard();
		blockList.ChangeBlock(3, 6, Csv(11), 0, 0, false);
		blockList.ChangeBlock(3, 3, Csv(12), 0, 0, false);
		BlockBox top = (BlockBox)blockList.ChangeBlock(3, 0, Csv(31), 40, 40, false);
		BlockBox lineRow = (BlockBox)blockList.ChangeBlock(0, 3, Csv(31), 40, 40, false);
		BlockBox columnRow = (BlockBox)blockList.ChangeBlock(0, 6, Csv(31), 40, 40, false);
		int balls = GameStage.Inst.gameStrategy.GetInitBallCount();
		PlayTurn(Vector2.up);
		Assert.Equal(40 - 3 * balls, top.duration);
		Assert.Equal(40 - 2 * balls, lineRow.duration);
		Assert.Equal(40, columnRow.duration);

		blockList.InitList();
		blockList.ChangeBlock(3, 5, Csv(13), 0, 0, false);
		Ball[] shot = GameStage.Inst.gameSlotMySelf.userBall.parentBall.GetComponentsInChildren<Ball>(true);
		bool aside = false;
		PlayTurn(Vector2.up, () => aside |= shot.Any(b => b.gameObject.activeSelf && Mathf.Abs(b.rigid.velocity.x) > 1f));
		Assert.True(aside);
	}

	// The velocity of the first ball each time it changes, while it flies.
	static Action Track(List<Vector2> velocities)
	{
		Ball first = GameStage.Inst.gameSlotMySelf.userBall.parentBall.GetComponentsInChildren<Ball>(true).First(b => b.name == "Ball_00");
		return () =>
		{
			Vector2 v = first.rigid.velocity;
			if (first.gameObject.activeSelf && (velocities.Count == 0 || (velocities[velocities.Count - 1] - v).magnitude > 1f))
				velocities.Add(v);
		};
	}

	// Balls shot straight up (coming straight back down to the same spot): one fast enough to cross
	// a box within one frame still hits it; a box whose collider is disabled or inactive lets them
	// through; off a box turned by 30 degrees, a ball leaves the slanted side at 60 degrees from
	// straight down, as fast as it came.
	[Fact]
	public void AFastBallHitsABoxADisabledOrInactiveColliderLetsItThroughAndASlantedSideTurnsIt()
	{
		BlockList blockList = ClearedBoard();
		BlockBox box = (BlockBox)blockList.ChangeBlock(3, 2, Csv(31), 40, 40, false);
		FrameLoop.step = 0.5f;	// a ball flies 900 a frame; the box is 115 deep
		PlayTurn(Vector2.up);
		FrameLoop.step = 1 / 30f;
		Assert.Equal(40 - GameStage.Inst.gameStrategy.GetInitBallCount(), box.duration);	// each ball once, straight back down

		blockList.InitList();
		box = (BlockBox)blockList.ChangeBlock(3, 2, Csv(31), 40, 40, false);
		box.m_collider.enabled = false;
		PlayTurn(Vector2.up);
		Assert.Equal(40, box.duration);

		box.m_collider.enabled = true;
		box.m_collider.gameObject.SetActive(false);
		PlayTurn(Vector2.up);
		Assert.Equal(40, box.duration);

		blockList.InitList();
		box = (BlockBox)blockList.ChangeBlock(3, 2, Csv(31), 40, 40, false);
		box.transform.localRotation = Quaternion.Euler(0, 0, 30);
		List<Vector2> velocities = new List<Vector2>();
		PlayTurn(Vector2.up, Track(velocities));
		Assert.Equal(0f, Vector2.Angle(Vector2.up, velocities[0]), 0.1f);
		Assert.Equal(60f, Vector2.Angle(Vector2.down, velocities[1]), 0.1f);
		Assert.Equal(velocities[0].magnitude, velocities[1].magnitude, 0.1f);
	}

	[Fact]
	public void ABombAtTheCornerHitsTheBoxesInRangeByPercentButNotItself()
	{
		BlockList blockList = ClearedBoard();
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
