using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Combos, combo attacks and skill cards in the game, played from the lobby a new guest reaches.
/// </summary>
public class GameSkillTests
{
	static GameStage Stage { get { return GameStage.Inst; } }
	static GameSlot Me { get { return Stage.gameSlotMySelf; } }
	static GameSlot AI { get { return Stage.gameSlots.First(s => s != Me && s.state == GameSlot.State.Play); } }

	// A one-to-one training match (the player against an AI) from the lobby menu.
	static StandInServer EnterTraining(params int[] cards)
	{
		StandInServer server = Lobby.Enter();
		for (int i = 0; i < cards.Length; i++) Equip(server, i, cards[i]);
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
		Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedTraining();
		Lobby.Open<TrainingModePopup>(PopupManager.PopupType.TrainingMode).OnClickedFFA2();
		Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
		FrameLoop.pace = false;
		// The AI's dealt passive cards have landed, and a Mirror among them (which sends attacks back) has run out.
		FrameLoop.Step();
		Lobby.Until(() => !AI.IsShowingEffect() && !AI.isMirror);
		return server;
	}

	// Stage 1 from the lobby's chapter list, with the cards equipped.
	static StandInServer EnterStage(params int[] cards)
	{
		StandInServer server = Lobby.Enter();
		for (int i = 0; i < cards.Length; i++) Equip(server, i, cards[i]);
		GameStageTests.PlayFromChapterList(1);
		FrameLoop.pace = false;
		return server;
	}

	// Cards of a skill for the player, on the server and in UserData as a card pack gives them, equipped in the slot.
	internal static void Equip(StandInServer server, int slot, int skillId)
	{
		lock (server.Store) server.Store.AddCards(Lobby.Me(server), skillId, 1);
		UserData.Inst.PurchaseSkillByServer(CSVManager.Inst.skillInfo[skillId], 1);
		UserData.Inst.SetSkillSlot(slot, skillId);
	}

	// The player's hand: a press opens it, then the card is pressed, dragged up past the use line and let go.
	internal static void UseCard(int index)
	{
		GameSkillList hand = Me.gameSkillList;
		GameSkillSlot card = hand.m_goGameSkillSlot[index];
		Vector2 at = card.transform.position, up = hand.transform.TransformPoint(new Vector3(0f, 1500f, 0f));
		card.Press(true, at, at);
		card.Press(false, Vector2.zero, Vector2.zero);
		card.Press(true, at, at);
		card.Drag(up, up);
		card.Press(false, Vector2.zero, Vector2.zero);
		Lobby.Until(() => !card.gameObject.activeSelf && !hand.isUpdateUseSkill, 5);
	}

	static int AttackedBlocks(GameSlot slot)
	{
		return slot.blockList.list.Cast<BlockInfo>().Count(i => i.blockType == Const.BlockType.BoxAttacked || i.blockType == Const.BlockType.BoxAttackedDouble);
	}

	internal static string Exceptions { get { return string.Join("\n", Engine.Errors.Where(e => e.Contains("Exception"))); } }

	// FFA2's combo table: 6 combo attack with 2 blocks, 10 with 3; an attacked block costs 1 attack.
	[Fact]
	public void AComboAttackFirstTakesOffTheAttackersOwnAttackedCountAndEveryLandedAttackCountsOnce()
	{
		using (EnterTraining())
		{
			GameSlot me = Me, ai = AI;
			ai.StopAllCoroutines();	// the AI plays no turns of its own: only the test's combos attack
			ai.SetCombo(6);
			ai.AttackByCombo();
			Assert.Equal(0, ai.GetCombo());
			Lobby.Until(() => me.currAttackedCount == 2, 5);
			ai.SetCombo(6);
			ai.AttackByCombo();
			Lobby.Until(() => me.currAttackedCount == 4, 5);

			me.SetCombo(10);
			me.AttackByCombo();
			Assert.Equal(1, me.currAttackedCount);	// 3 of the 4 taken off, nothing left to send
			FrameLoop.Step(90);
			Assert.Equal(0, ai.currAttackedCount);

			me.SetCombo(10);
			me.AttackByCombo();
			Assert.Equal(0, me.currAttackedCount);
			Lobby.Until(() => ai.currAttackedCount == 2, 5);
			Assert.Equal("", Exceptions);
		}
	}

	[Fact]
	public void TheAttackedCountComesInAsAttackedBlocksAtTheTurnEndTwelveAtMostAndTheRestWaits()
	{
		using (EnterTraining())
		{
			GameSlot me = Me, ai = AI;
			ai.StopAllCoroutines();	// the AI plays no turns of its own: only the test's combos attack
			me.blockList.InitList();
			ai.blockList.InitList();
			for (int i = 0; i < 4; i++)
			{
				ai.SetCombo(20);	// 6 blocks
				ai.AttackByCombo();
				me.SetCombo(6);
				me.AttackByCombo();
				FrameLoop.Step();	// the player's send goes out (and counts) at the frame's end
			}
			Lobby.Until(() => me.currAttackedCount == 24 && ai.currAttackedCount == 8, 5);

			me.CreateBlockByAttackedCombo();
			Assert.Equal(Const.AttackedLimitCount, AttackedBlocks(me));
			Assert.Equal(24 - Const.AttackedLimitCount, me.currAttackedCount);

			// The AI's turn end attacks with its combo first: 2 blocks off its 8, 6 in.
			ai.SetCombo(6);
			ai.CreateBlockByAttackedCombo();
			Assert.Equal(6, AttackedBlocks(ai));
			Assert.Equal(0, ai.currAttackedCount);
			Assert.Equal("", Exceptions);
		}
	}

	[Fact]
	public void APassiveCardStartsWithATrainingMatchAndAnAttackCardFliesToTheAIsBoardAndCountsForTheQuest()
	{
		using (EnterTraining((int)Const.SkillType.BlackOut, (int)Const.SkillType.SkillLock, (int)Const.SkillType.PlusBall))
		{
			// The passive card starts with the game: it leaves the hand and flies to its cell.
			Assert.False(Me.gameSkillList.m_goGameSkillSlot[2].gameObject.activeSelf);
			Lobby.Until(() => Me.GetPassiveSkillData(Const.SkillType.PlusBall) != null, 5);

			QuestData quest = UserData.Inst.userEvent.questData[3];
			quest.questId = 5;	// use 5 cards of any kind
			GameSlot ai = AI;
			UseCard(0);
			Assert.Equal(Const.SkillType.BlackOut, Me.lastUseSkillData.skillType);
			Lobby.Until(() => ai.isBlackOut, 5);
			Assert.False(Me.isBlackOut);
			Assert.Equal(1, quest.count);
			Assert.Equal("", Exceptions);
		}
	}

	// Turns aimed low to either side, which climb the walls and rattle among the boxes.
	static void PlayTurn(int turn, System.Action eachFrame = null)
	{
		GameStageTests.PlayTurn(GameStageTests.Aim(turn % 2 == 0 ? 15 : 165), eachFrame);
	}

	static int BallPool()
	{
		return Me.userBall.parentBall.GetComponentsInChildren<Ball>(true).Count(b => System.Text.RegularExpressions.Regex.IsMatch(b.name, @"^Ball_\d+$"));
	}

	[Fact]
	public void AComboInTrainingShowsItsGaugeAndItsAttackBlocksComeOnTheAIsBoardAndABigOneCountsForTheQuest()
	{
		// A match may end before the attack's blocks come on the AI's board: then the next one is played.
		bool blocks = false;
		for (int match = 0; !blocks && match < 5; match++)
		using (EnterTraining())
		{
			QuestData quest = UserData.Inst.userEvent.questData[3];
			quest.questId = 6;	// combos of 5 or more, twice
			GameSlot me = Me, ai = AI;
			AchievementData achievement = UserData.Inst.userEvent.GetAchievementData(Const.AchievementType.PVPComboCount);
			int gauge = 0, bestCombo = 0, fives = achievement.count, fivesBefore = fives;
			// The AI plays too: its turn ends take its attacked count in as attacked blocks, so both are watched.
			bool landed = false;
			System.Func<bool> watch = () =>
			{
				landed |= ai.currAttackedCount > 0;
				blocks |= AttackedBlocks(ai) > 0;
				return blocks;
			};
			for (int turn = 0; (!blocks || bestCombo < 5) && Stage.status == GameStage.Status.WaitInput; turn++)
			{
				int combo = 0;
				PlayTurn(turn, () =>
				{
					watch();
					combo = System.Math.Max(combo, me.GetCombo());
					gauge = System.Math.Max(gauge, me.m_gameSlotUI.comboGaugeCount);
				});
				bestCombo = System.Math.Max(bestCombo, combo);
				// The turn end counts the turn's combo and starts it again; a turn that the match's end cut off (the AI lost meanwhile) counts nothing.
				if (combo >= 5 && me.GetCombo() == 0) fives++;
			}
			// The balls fly as they may: each combo of 5 or more that reached its turn end counts for the quest up to its count, a lesser one not.
			Assert.Equal(System.Math.Min(fives - fivesBefore, quest.csvQuestInfo.count), quest.count);
			Assert.Equal(fives, achievement.count);	// the achievement counts every one
			Assert.Equal("", Exceptions);
			if (blocks)
				Assert.True(gauge > 0 && landed, "gauge " + gauge);
		}
		Assert.True(blocks);
	}

	// A stage's ball card changes the turn's shot, board cards on later turns act on the board.
	// A board card's object plays to its end; then the boxes on the cells it hits have lost durability, the others not.
	static void AssertHits(System.Action use, GameObject skill, System.Func<int, int, bool> hits)
	{
		System.Func<int, int, int> duration = (x, y) => (Me.blockList.list[y, x].block as BlockBox)?.duration ?? 0;
		int[,] before = new int[Const.BLOCK_MAX_X, Const.BLOCK_MAX_Y];
		for (int x = 0; x < Const.BLOCK_MAX_X; x++) for (int y = 0; y < Const.BLOCK_MAX_Y; y++) before[x, y] = duration(x, y);
		use();
		Lobby.Until(() => !skill.activeSelf, 10);
		for (int x = 0; x < Const.BLOCK_MAX_X; x++) for (int y = 0; y < Const.BLOCK_MAX_Y; y++)
			Assert.True((hits(x, y) && before[x, y] > 0) == duration(x, y) < before[x, y], x + "," + y);
	}

	[Fact]
	public void InAStageABallCardDoublesItsTurnsShotAndBoardCardsUsedOnLaterTurnsHitTheBoxes()
	{
		using (EnterStage((int)Const.SkillType.DoubleBall, (int)Const.SkillType.Blade, (int)Const.SkillType.UFO))
		{
			QuestData quest = UserData.Inst.userEvent.questData[3];
			quest.questId = 5;	// use 5 cards of any kind

			UseCard(0);
			int balls = Stage.gameStrategy.GetInitBallCount() * Me.lastUseSkillData.GetParam(0) / 100;
			Assert.True(balls > Stage.gameStrategy.GetInitBallCount());
			PlayTurn(0);
			Assert.Equal(balls, BallPool());
			Assert.Null(Me.lastUseSkillData);

			// The Blade's diagonal cuts, then the UFO's beams on some columns: the boxes there, and only there, lose durability.
			int lines = UserData.Inst.inven.GetSkillData((int)Const.SkillType.Blade).GetParam(0);
			AssertHits(() => UseCard(1), Me.m_goSkillBlade.gameObject, (x, y) => y - x >= 1 - lines / 2 && y - x < 1 - lines / 2 + lines);
			PlayTurn(1);
			AssertHits(() => UseCard(2), Me.m_goSkillUFO.gameObject, (x, y) => Me.m_goSkillUFO.GetComponentsInChildren<UFOBeam>(true)[x].gameObject.activeSelf);
			PlayTurn(0);
			Assert.Equal(3, quest.count);
			Assert.Equal("", Exceptions);
		}
	}

	[Fact]
	public void InTheTutorialGameTheOpenHandShowsHowToUseACardExceptWhileOneIsHeld()
	{
		using (Lobby.Enter())
		{
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.GamePlay01;
			((PageTutorial)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Tutorial]).OnClickedPlay();
			Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
			GameObject hint = ((GameSlotUIMySelf)Me.m_gameSlotUI).goTutorialSkillUsing.gameObject;
			GameSkillSlot card = Me.gameSkillList.m_goGameSkillSlot[0];
			Vector2 at = card.transform.position;

			card.Press(true, at, at);
			card.Press(false, Vector2.zero, Vector2.zero);
			card.Press(true, at, at);
			Assert.NotNull(Me.gameSkillList.GetPressedSkillCard());
			Assert.False(hint.activeSelf);
			card.Press(false, Vector2.zero, Vector2.zero);	// let go below the use line: the card goes back
			Lobby.Until(() => hint.activeSelf, 2);
		}
	}

	// The boxes on the player's board, by cell, with their durations.
	static System.Collections.Generic.Dictionary<Vector2, int> Boxes()
	{
		return Me.blockList.list.Cast<BlockInfo>().Select(i => i.block as BlockBox).Where(b => b != null).ToDictionary(b => b.posInBlockList, b => b.duration);
	}

	// A targeting card waits for its cell: the player presses on a box, drags onto another and lets go there, then aims and shoots.
	[Fact]
	public void InAStageTheTargetingCardsHitTheBoxesOfTheCellsThePlayerPicksOnTheBoardBeforeTheShot()
	{
		using (EnterStage((int)Const.SkillType.GrenadeLaunch, (int)Const.SkillType.Grinder, (int)Const.SkillType.DemolitionMan))
		{

			foreach (int card in new[] { 0, 1 })
			{
				UseCard(card);
				SkillData skill = Me.lastUseSkillData;
				System.Collections.Generic.Dictionary<Vector2, int> before = Boxes();
				Vector2 target = before.Keys.First(p => p.y >= 1 && p.y <= Const.BlockListY - 1), other = before.Keys.Last(p => p.y >= 1 && p.y <= Const.BlockListY - 1);
				Stage.Press(true, Me.blockList.list[(int)other.y, (int)other.x].block.transform.position, Vector2.zero);
				Stage.Drag(Me.blockList.list[(int)target.y, (int)target.x].block.transform.position, Vector2.zero);
				Stage.Press(false, Vector2.zero, Vector2.zero);
				System.Collections.Generic.Dictionary<Vector2, int> after = Boxes();
				// The grenade's cells: the picked one and its reach in its directions, each losing its percent; the grinder's its box.
				CountItemPosList list = ((GameSlotMySelf)Me).m_goCountItemPosList;
				System.Collections.Generic.List<Vector2> cells = new System.Collections.Generic.List<Vector2> { target };
				for (int n = 1; card == 0 && n <= skill.GetParam(0); n++)
					for (int d = 0; d < skill.GetParam(1); d++)
						cells.Add(target + list.GetDirection((CountItemPosList.Direction)d) * n);
				foreach (Vector2 p in before.Keys)
				{
					Block box = Me.blockList.list[(int)p.y, (int)p.x].block;
					int lost = cells.Contains(p) ? Mathf.Max(1, ((BlockBox)box).initDuration * (card == 0 ? skill.GetParam(2) : 100) / 100) : 0;
					Assert.Equal(Mathf.Max(0, before[p] - lost), after[p]);
				}
				Assert.Equal(0, after[target]);
				PlayTurn(card);
			}

			// The Demolition Man breaks the picked box and its percent (param 2) of the boxes of its kind on rows 1 to 7.
			UseCard(2);
			int percent = Me.lastUseSkillData.GetParam(2);
			System.Collections.Generic.Dictionary<Vector2, int> boxes = Boxes();
			System.Func<Vector2, int> kind = p => Me.blockList.list[(int)p.y, (int)p.x].csvBlockInfo.demolitionManType;
			System.Func<Vector2, Vector2[]> sameKind = at => boxes.Keys.Where(p => p != at && p.y >= 1 && p.y <= Const.BlockListY - 1 && kind(p) == kind(at)).ToArray();
			Vector2 pick = boxes.Keys.OrderBy(p => -sameKind(p).Length).First();
			Vector2[] same = sameKind(pick);
			Stage.Press(true, Me.blockList.list[(int)pick.y, (int)pick.x].block.transform.position, Vector2.zero);
			Stage.Press(false, Vector2.zero, Vector2.zero);
			System.Collections.Generic.Dictionary<Vector2, int> left = Boxes();
			Assert.Equal(0, left[pick]);
			Assert.Equal(same.Length == 0 ? 0 : same.Length - Mathf.CeilToInt((same.Length + 1) * (1f - percent / 100f)), same.Count(p => left[p] == 0));
			Assert.All(boxes.Keys.Except(same).Where(p => p != pick), p => Assert.Equal(boxes[p], left[p]));
			PlayTurn(2);
			Assert.Equal("", Exceptions);
		}
	}

	// Time Traveller brings back the turn as the player shot it last: the board, the turn count and the ball.
	[Fact]
	public void InAStageTimeTravellerBringsBackTheBoardAndTheTurnOfTheLastShot()
	{
		using (EnterStage((int)Const.SkillType.TimeTraveller))
		{
			System.Collections.Generic.Dictionary<Vector2, int> board = Boxes();
			int leftTurn = Stage.gameStrategy.leftTurn;
			Vector3 ball = Me.userBall.transform.localPosition;

			PlayTurn(0);
			Assert.NotEqual(board, Boxes());
			UseCard(0);
			Assert.Equal(board, Boxes());
			Assert.Equal(leftTurn, Stage.gameStrategy.leftTurn);
			Assert.Equal(ball, Me.userBall.transform.localPosition);
			PlayTurn(0);
			Assert.Equal("", Exceptions);
		}
	}

	// Combo Side Attack at level 1 acts from a combo of 3, 1 percent a combo: the turn end sends the
	// weapon in from the sides, and the boxes of the two side columns lose that percent of their full durability.
	[Fact]
	public void AComboSideAttackCardHitsTheSideColumnsBoxesAtTheEndOfATurnWithABigEnoughCombo()
	{
		// A match may end before a turn with a big enough combo and boxes in the side columns: then the next one is played.
		bool hit = false;
		for (int match = 0; !hit && match < 5; match++)
		using (EnterTraining((int)Const.SkillType.ComboSideAttack))
		{
			GameSlotMySelf me = Stage.m_goGameSlotMySelf;
			Lobby.Until(() => me.GetPassiveSkillData(Const.SkillType.ComboSideAttack) != null, 5);
			for (int turn = 0; !hit && Stage.status == GameStage.Status.WaitInput; turn++)
			{
				int combo = 0;
				BlockBox[] boxes = null;
				int[] before = null;
				PlayTurn(turn, () =>
				{
					if (Stage.status == GameStage.Status.ShotBall || Stage.status == GameStage.Status.WaitBallEnd)
					{
						combo = me.GetCombo();
						boxes = me.blockList.GetBlockBoxEnableList(0, 0, 0, Const.BlockListY).Concat(me.blockList.GetBlockBoxEnableList(Const.BlockListX - 1, Const.BlockListX - 1, 0, Const.BlockListY))
							.Select(i => (BlockBox)i.block).ToArray();
						before = boxes.Select(b => b.duration).ToArray();
					}
					else if (boxes != null && combo >= 3 && me.GetCombo() == 0)	// the turn end ran: it starts the combo again (a match that ends meanwhile skips it)
					{
						Assert.True(me.m_goComboSideWeapon.isPlaying);
						for (int i = 0; i < boxes.Length; i++)
							Assert.True(boxes[i].duration <= System.Math.Max(0, before[i] - System.Math.Max(1, boxes[i].initDuration * combo / 100)));
						hit = boxes.Length > 0;
						boxes = null;
					}
				});
			}
			Assert.Equal("", Exceptions);
		}
		Assert.True(hit);
	}

	// In a stage the wave rises up the ball's column and breaks its boxes there, the RPG's missiles hit some boxes, and the
	// mine soldier attacks every box at the turn end while the input waits for it.
	[Fact]
	public void InAStageTheWaveHitsTheBallsColumnTheRPGHitsBoxesAndTheMineSoldierAttacksAtTheTurnEnd()
	{
		using (EnterStage((int)Const.SkillType.Wave, (int)Const.SkillType.RPG, (int)Const.SkillType.MineSoldier))
		{
			System.Func<System.Collections.Generic.Dictionary<BlockBox, int>> boxes = () => Me.blockList.list.Cast<BlockInfo>()
				.Select(i => i.block as BlockBox).Where(b => b != null && b.duration > 0).ToDictionary(b => b, b => b.duration);

			var before = boxes();
			UseCard(1);
			Lobby.Until(() => !Me.IsShowCannon(), 5);
			Assert.InRange(before.Count(b => b.Key.duration < b.Value), 1, Me.lastUseSkillData.GetParam(0));
			PlayTurn(0);

			// The wave hits boxes in the ball's column, and only there (the stage's random lines may leave it empty).
			int column = Mathf.RoundToInt(Me.blockList.transform.InverseTransformPoint(Me.userBall.transform.position).x / GameValue.BBTAN_BLOCK_WIDTH);
			before = boxes();
			UseCard(0);
			Lobby.Until(() => !Me.m_goSkillWave.isPlaying, 5);
			var hit = before.Where(b => b.Key.duration < b.Value).Select(b => (int)b.Key.posInBlockList.x).ToList();
			Assert.Equal(before.Keys.Any(b => (int)b.posInBlockList.x == column), hit.Count > 0);
			Assert.All(hit, x => Assert.Equal(column, x));
			PlayTurn(1);

			UseCard(2);
			bool waited = false;
			PlayTurn(0, () =>
			{
				if (Stage.status == GameStage.Status.WaitBallEndBySkill && !waited)
				{
					waited = true;
					before = boxes();
				}
			});
			Assert.True(waited);
			Assert.NotEmpty(before);
			Assert.All(before, b => Assert.True(b.Key.duration < b.Value));
			Assert.Equal("", Exceptions);
		}
	}

	// A Claymore ball at level 1 (one ball, its power half the board's balls) aimed at a box of the lowest row with boxes around it
	// breaks that box, and its blast takes the power off the boxes around it and no others.
	[Fact]
	public void AClaymoreBallsBlastLowersTheBoxesAroundTheBoxItHits()
	{
		using (EnterTraining((int)Const.SkillType.ClaymoreBall))
		{
			System.Collections.Generic.Dictionary<Vector2, int> before = null, blast = null;
			System.Func<Vector2, Vector2, bool> around = (p, at) => p != at && Mathf.Abs(p.x - at.x) <= 1 && Mathf.Abs(p.y - at.y) <= 1;
			System.Func<Vector2[]> targets = () =>
			{
				before = Boxes();
				return before.Keys.Where(t => t.y == before.Keys.Max(p => p.y) && before.Keys.Any(p => around(p, t))).ToArray();
			};
			for (int turn = 0; targets().Length == 0; turn++) PlayTurn(turn);
			Vector2 target = targets()[0];
			UseCard(0);
			int power = Stage.gameStrategy.GetInitBallCount() * Me.lastUseSkillData.GetParam(0) / 100;
			Assert.True(power > 0);
			// Aimed a little right of the box's middle, where the blast's cell is the box's.
			Vector3 at = Me.blockList.transform.TransformPoint(new Vector3(target.x * GameValue.BBTAN_BLOCK_WIDTH + 30f, -target.y * GameValue.BBTAN_BLOCK_HEIGHT, 0f));
			Ball ball = null;
			GameStageTests.PlayTurn(((Vector2)(at - Me.userBall.transform.position)).normalized, () =>
			{
				ball = ball ?? Me.userBall.parentBall.GetComponentsInChildren<Ball>().FirstOrDefault(b => b.currSkillType == Const.SkillType.ClaymoreBall);
				if (blast == null && ball != null && !ball.gameObject.activeSelf) blast = Boxes();
			});
			Assert.Equal(0, blast[target]);
			Assert.All(before.Keys.Where(p => p != target), p => Assert.True(around(p, target) ? blast[p] <= Mathf.Max(0, before[p] - power) : blast[p] == before[p], p + ""));
			Assert.Equal("", Exceptions);
		}
	}

	// Multi Shot's copies and Iron Ball's iron balls (2 each at level 1) fly in as many directions, spread about the aimed one.
	[Fact]
	public void MultiShotAndIronBallFireTheirBallsInSeveralDirectionsAboutTheAimedOne()
	{
		using (EnterStage((int)Const.SkillType.MultiShot, (int)Const.SkillType.IronBall))
		{
			for (int card = 0; card < 2; card++)
			{
				UseCard(card);
				int directions = Me.lastUseSkillData.GetParam(card == 0 ? 0 : 1) / 100;
				System.Collections.Generic.Dictionary<Ball, float> angles = new System.Collections.Generic.Dictionary<Ball, float>();
				GameStageTests.PlayTurn(GameStageTests.Aim(60), () =>
				{
					foreach (Ball b in Me.userBall.parentBall.GetComponentsInChildren<Ball>().Where(b => !angles.ContainsKey(b)))
						angles[b] = (float)System.Math.Round(Vector2.Angle(Vector2.right, b.rigid.velocity), 1);
				});
				float[] distinct = angles.Values.Distinct().ToArray();
				Assert.True(directions > 1);
				Assert.Equal(directions, distinct.Length);
				Assert.Equal(60f, distinct.Average(), 1);
			}
			// The iron ball at the shot position turned to the aim: 30 degrees right of straight up.
			Assert.Equal(330f, Me.userBallShotPos.m_goBallSprite.transform.localRotation.eulerAngles.z, 1);
			Assert.Equal("", Exceptions);
		}
	}

	static BlockBox[] BoxesOf(GameSlot slot)
	{
		return slot.blockList.list.Cast<BlockInfo>().Select(i => i.block as BlockBox).Where(b => b != null).ToArray();
	}

	// The first card is used on the AI, whose slot has the card's icon on once the attack lands.
	static GameSlot UseTheAttackCard()
	{
		GameSlot ai = AI;
		UseCard(0);
		Lobby.Until(() => ai.GetOnTurnAndCountAttackSkillList().Count > 0, 10);
		return ai;
	}

	// The card's count (3 at level 1) of the AI's boxes become walls at its turn end; balls don't hurt them, and two turns later they are boxes again.
	[Fact]
	public void AWallCardTurnsBoxesOnTheAIsBoardIntoWallsAtItsTurnEndForTwoTurns()
	{
		using (EnterTraining((int)Const.SkillType.Wall))
		{
			GameSlot ai = UseTheAttackCard();
			Lobby.Until(() => BoxesOf(ai).Any(b => b.IsWall()), 30);
			BlockBox[] walls = BoxesOf(ai).Where(b => b.IsWall()).ToArray();
			int[] durations = walls.Select(b => b.duration).ToArray();
			Assert.InRange(walls.Length, 1, 3);
			Assert.Empty(ai.GetOnTurnAndCountAttackSkillList());
			Lobby.Until(() => !walls.Any(b => b.IsWall()), 60);
			Assert.Equal(durations, walls.Select(b => b.duration).ToArray());
			Assert.Equal("", Exceptions);
		}
	}

	// A Division card's turns (one more than its param 1) count down at each of the AI's turn ends to 0, and its icon goes then.
	[Fact]
	public void ADivisionCardsTurnsCountDownAtEachOfTheAIsTurnEndsTillItsIconGoes()
	{
		using (EnterTraining((int)Const.SkillType.Division))
		{
			GameSlot ai = UseTheAttackCard();
			SkillIcon icon = ai.m_gameSlotUI.parentSkillAttack.GetComponentsInChildren<SkillIcon>().Single();
			System.Collections.Generic.List<int> seen = new System.Collections.Generic.List<int> { (int)icon.param };
			Lobby.Until(() => { if ((int)icon.param != seen.Last()) seen.Add((int)icon.param); return !icon.gameObject.activeSelf; }, 120);
			int turns = UserData.Inst.inven.GetSkillData((int)Const.SkillType.Division).GetParam(1) + 1;
			Assert.Equal(Enumerable.Range(0, turns + 1).Reverse(), seen);
			Assert.Equal("", Exceptions);
		}
	}

	// A Poison Fog card flies to the AI's board, and its fog shows there, then fades and goes at the AI's first turn end after its icon's time is over.
	[Fact]
	public void APoisonFogCardShowsItsFogOnTheAIsBoardTillItsCountEnds()
	{
		using (EnterTraining((int)Const.SkillType.PoisonFog))
		{
			GameSlot ai = AI;
			UseCard(0);
			Lobby.Until(() => ai.m_parentScreenEffect.GetComponentsInChildren<PoisonFog>().Any(f => f.IsEnable()), 10);
			PoisonFog fog = ai.m_parentScreenEffect.GetComponentInChildren<PoisonFog>();
			SkillIcon icon = ai.m_gameSlotUI.parentSkillAttack.GetComponentsInChildren<SkillIcon>().Single();
			Lobby.Until(() => !icon.gameObject.activeSelf, 120);
			Lobby.Until(() => !fog.gameObject.activeSelf, 120);
			Assert.Equal("", Exceptions);
		}
	}

	// The card's count of the AI's boxes with a blank cell under them fall one row at its turn end.
	[Fact]
	public void AGravityCardPullsBoxesOnTheAIsBoardOneRowDownAtItsTurnEnd()
	{
		using (EnterTraining((int)Const.SkillType.Gravity))
		{
			GameSlot ai = UseTheAttackCard();
			Lobby.Until(() => ai.GetOnTurnAndCountAttackSkillList().Count == 0, 30);
			BlockBox[] falling = BoxesOf(ai).Where(b => b.IsPlayingMoveTween()).ToArray();
			Assert.InRange(falling.Length, 1, 3);
			Assert.All(falling, b => Assert.True(Const.Inst.IsBlockBlank(ai.blockList.list[(int)b.posInBlockList.y - 1, (int)b.posInBlockList.x].blockType)));
			Lobby.Until(() => !falling.Any(b => b.IsPlayingMoveTween()), 5);
			Assert.All(falling, b => Assert.Equal(-GameValue.BBTAN_BLOCK_HEIGHT * b.posInBlockList.y, b.transform.localPosition.y, 1));
			Assert.Equal("", Exceptions);
		}
	}
}
