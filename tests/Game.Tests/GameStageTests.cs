using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Stage mode played through GameStage and GameStrategyStage as the lobby and StageManager start
/// them, offline (no login). The engine moves no ball, so a test hands the balls their hits.
/// </summary>
public class GameStageTests
{
	const int FixedStage = 4;	// a stage with a fixed block table (StageFixedTable.csv)

	// The first scene without its login: tables, user data and popups loaded, and the lobby and
	// game stages created.
	static void Boot()
	{
		Engine.Reset();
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

	[Fact]
	public void AStageTurnDamagesTheHitBoxScoresItAndMovesTheBoardDown()
	{
		Boot();
		PlayStage(FixedStage);
		GameStage stage = GameStage.Inst;
		Assert.IsType<GameStrategyStage>(stage.gameStrategy);
		// The first three table rows are on the board, the first row lowest.
		Assert.Equal(15, Boxes().Count);

		BlockBox box = Boxes().First();
		int duration = box.duration;
		Vector2 pos = box.posInBlockList;
		List<Ball> balls = Shoot();
		Assert.Equal(5, balls.Count);
		Hit(balls[0], box);
		Assert.Equal(duration - 1, box.duration);
		Assert.Equal(1, stage.gamePoint);

		ReturnBalls(balls);
		Assert.True(FrameLoop.RunUntil(() => stage.status == GameStage.Status.WaitInput, 300), string.Join("\n", Engine.Errors));
		Assert.Equal(1, stage.gameTurn);
		Assert.Equal(pos.y + 1, box.posInBlockList.y);
		Assert.Same(box, stage.blockListMySelf.list[(int)pos.y + 1, (int)pos.x].block);
	}

	[Fact]
	public void ClearingEveryBoxOfTheStageWinsItWithScoreStarsAndTheFirstClearCoins()
	{
		Boot();
		PlayStage(FixedStage);
		GameStage stage = GameStage.Inst;
		int coin = UserData.Inst.coin;

		// Turn 1 clears the board; the table's last row comes in. Turn 2 clears that row.
		for (int turn = 1; turn <= 2; turn++)
		{
			List<Ball> balls = Shoot();
			foreach (BlockBox box in Boxes())
				while (box.duration > 0) Hit(balls[0], box);
			ReturnBalls(balls);
			Assert.True(FrameLoop.RunUntil(() => stage.status != GameStage.Status.WaitBallEndAfterTurnEnd && stage.status != GameStage.Status.WaitBallEnd, 300));
			Assert.Equal(turn, stage.gameTurn);
		}

		Assert.Equal(GameStage.Status.ShowGameResultMySelf, stage.status);
		Assert.Equal(GameSlot.State.Win, stage.gameSlotMySelf.state);
		// 153 hits, 21 boxes destroyed (10 each) and 14 turns left (50 each).
		Assert.Equal(153 + 21 * 10 + 14 * 50, stage.gamePoint);
		Assert.Equal(Const.StageInfoStatus.Clear, UserData.Inst.GetStageStatus(FixedStage));
		Assert.Equal(coin + 50, UserData.Inst.coin);
		FrameLoop.Step();
		Assert.True(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.StageGameWin));
	}

	[Fact]
	public void BoxesLeftToReachTheLastRowLoseTheStage()
	{
		Boot();
		PlayStage(FixedStage);
		GameStage stage = GameStage.Inst;

		// The lowest table row starts in row 2 and comes down a row each turn.
		for (int turn = 1; turn <= 6; turn++)
		{
			Assert.Equal(GameStage.Status.WaitInput, stage.status);
			ReturnBalls(Shoot());
			Assert.True(FrameLoop.RunUntil(() => stage.status != GameStage.Status.WaitBallEndAfterTurnEnd && stage.status != GameStage.Status.WaitBallEnd, 300));
		}

		Assert.Equal(6, stage.gameTurn);
		Assert.True(stage.blockListMySelf.IsGameOver());
		Assert.Equal(GameStage.Status.ShowGameResultMySelf, stage.status);
		Assert.Equal(GameSlot.State.Lose, stage.gameSlotMySelf.state);
		Assert.NotEqual(Const.StageInfoStatus.Clear, UserData.Inst.GetStageStatus(FixedStage));
		FrameLoop.Step();
		Assert.True(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.StageGameLose));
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
	public void BlankCellQueriesFindTheCellUnderAColumnsLowestBlockAndAFreePairHolePlace()
	{
		Boot();
		PlayStage(FixedStage);
		BlockList blockList = GameStage.Inst.blockListMySelf;
		blockList.InitList();
		blockList.ChangeBlock(2, 0, Csv(31), 5, 5, false);
		blockList.ChangeBlock(2, 3, Csv(31), 5, 5, false);
		for (int y = 0; y < 9; y++) blockList.ChangeBlock(4, y, Csv(31), 5, 5, false);

		Assert.Equal(0, blockList.GetBlockListTopBlankPos(0));
		Assert.Equal(4, blockList.GetBlockListTopBlankPos(2));
		Assert.Equal(-1, blockList.GetBlockListTopBlankPos(4));

		// XYPos (1): only that cell, and only when blank. YMinMax (0): a blank cell in those rows.
		Assert.False(BlockBoxHole.TryGetPairHolePos(blockList, 1, 2, 3, out Vector2 pos));
		Assert.True(BlockBoxHole.TryGetPairHolePos(blockList, 1, 2, 2, out pos));
		Assert.Equal(new Vector2(2, 2), pos);
		for (int i = 0; i < 20; i++)
		{
			Assert.True(BlockBoxHole.TryGetPairHolePos(blockList, 0, 3, 3, out pos));
			Assert.Equal(3, pos.y);
			Assert.NotEqual(2, pos.x);
			Assert.NotEqual(4, pos.x);
		}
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
