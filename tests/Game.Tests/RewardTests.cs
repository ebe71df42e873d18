/*
 * Each test enters the lobby against a StandInServer and claims a reward through the same popup
 * callbacks that clicks reach. It waits with Lobby.Until for the client state to change, then
 * compares UserData with the server's Player record. Tests that change a Player on the server side
 * mark it with Store.Bump and call Relogin, so the client loads the change as it would at a fresh
 * start. Menu must be opened before the menu popups are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Rewards (chapter, grade, attendance, quest and achievement rewards and the gifts of get_userreward.php at login) through the lobby's own popups and items,
// against the stand-in servers: what UserData and the server's player hold afterwards.
public class RewardTests
{
	/// <summary>
	/// Total number of skill cards owned, summing counts across all skills, to compare with the
	/// server's Skills counts.
	/// </summary>
	static int Cards() { return UserData.Inst.inven.skillData.Sum(s => s.count); }

	/// <summary>
	/// Lobby.Log is passed as the failure message, so the client log shows when an error was
	/// recorded.
	/// </summary>
	static void NoErrors() { Assert.True(Engine.Errors.Count == 0, Lobby.Log); }

	// The top bar's menu, which the tutorial blocks.
	static LobbyMenuPopup Menu()
	{
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		LobbyStage.Inst.GetComponentInChildren<PageTop>(true).OnClickedMenu();
		return Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu);
	}

	// The player's data as the server holds it, at the next start of the program.
	static void Relogin()
	{
		// Scene 0 is loaded and two frames are stepped. Then the test waits, with a limit of 60,
		// until the client is back in the lobby.
		SceneManager.LoadScene(0);
		FrameLoop.Step(2);
		Lobby.Until(Lobby.InLobby, 60);
	}

	static void AssertSameAsServer(Player me)
	{
		// Coin, cash and card total are compared as one tuple, so a failure shows all three at
		// once.
		Assert.Equal((me.Coin, me.Cash, me.Skills.Values.Sum(c => c.Count)), (UserData.Inst.coin, UserData.Inst.cash, Cards()));
	}

	[Fact]
	public void AttendanceFromTheMenuGivesTodaysTableRewardOnce()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Menu().OnClickedAttend();
			AttendItem[] items = Lobby.Open<AttendPopup>(PopupManager.PopupType.AttendPopup).GetComponentsInChildren<AttendItem>(true);
			List<CSVAttendReward> table = CSVManager.Inst.GetAttendRewardToday();
			// The popup has one item for each row of today's attendance table.
			Assert.Equal(table.Count, items.Length);
			int coin = UserData.Inst.coin;

			// Exactly one item may be claimable on a fresh login.
			items.Single(i => i.isRewardEnable).OnClickedItem();
			AttendData attend = UserData.Inst.userEvent.attendData;
			// The claim goes to the server and returns later, so the test waits until the client
			// has counted it.
			Lobby.Until(() => attend.rewardCount == 1);
			Player me = Lobby.Me(server);
			// The first claim adds the first row's itemCount to coin.
			Assert.Equal(coin + table[0].itemCount, UserData.Inst.coin);
			AssertSameAsServer(me);
			// The period is the client's AttendDate row on both sides.
			CSVAttendDate period = CSVManager.Inst.GetAttendDateToday();
			Assert.Equal((period.startDate, period.endDate, Help.GetTodayDateUtc(), 1), (me.AttendStart, me.AttendEnd, me.AttendLast, me.AttendCount));
			Assert.Equal((period.startDate, period.endDate, Help.GetTodayDateUtc()), (attend.startDate, attend.endDate, attend.lastDate));
			Assert.True(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.RewardItemPopup));
			// After two frames, no item may still be claimable, and the event must report nothing
			// left to claim today.
			FrameLoop.Step(2);
			Assert.DoesNotContain(items, i => i.isRewardEnable);
			Assert.False(UserData.Inst.userEvent.IsEnableAttendReward());
			NoErrors();
		}
	}

	[Fact]
	public void QuestRewardOfACompletedQuestIsTakenOnceOnClientAndServer()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Menu().OnClickedQuest();
			QuestItem[] items = Lobby.Open<QuestPopup>(PopupManager.PopupType.Quest).GetComponentsInChildren<QuestItem>(true);
			// slot is the item's position in the popup; it also indexes questData on the client
			// and Quests on the server.
			QuestItem item = items.First(i => i.isRewardEnable);
			int slot = Array.IndexOf(items, item), coin = UserData.Inst.coin;

			item.OnClickedReward();
			QuestData quest = UserData.Inst.userEvent.questData[slot];
			Lobby.Until(() => quest.isRewarded);
			Player me = Lobby.Me(server);
			Assert.Equal(coin + item.csv.itemCount, UserData.Inst.coin);
			AssertSameAsServer(me);
			// The server's quest in the same slot must have the same id and be marked rewarded
			// once.
			Assert.Equal((quest.questId, 1), (me.Quests[slot].Id, me.Quests[slot].Rewarded));
			Assert.False(item.isRewardEnable);
			NoErrors();
		}
	}

	[Fact]
	public void AchievementLevelReachedByClearingStagesIsRewardedAndMovesToTheNextLevel()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// Clearing stage 5 must make exactly one achievement claimable, and it must be of the
			// StageChapterClear type.
			UserData.Inst.SetStageClear(5);
			Menu().OnClickedAchievement();
			AchievementItem item = Lobby.Open<AchievementPopup>(PopupManager.PopupType.Achievement).GetComponentsInChildren<AchievementItem>(true).Single(i => i.isRewardEnable);
			Assert.Equal((int)Const.AchievementType.StageChapterClear, item.csv.achiType);
			int coin = UserData.Inst.coin, reward = item.csv.itemCount;

			item.OnClickedReward();
			AchievementData data = UserData.Inst.userEvent.GetAchievementData(Const.AchievementType.StageChapterClear);
			// idx moving from 0 to 1 shows the achievement went on to its next level and is no
			// longer claimable.
			Lobby.Until(() => data.idx == 1);
			Assert.Equal(coin + reward, UserData.Inst.coin);
			AssertSameAsServer(Lobby.Me(server));
			Assert.Equal(1, Lobby.Me(server).Achis[(int)Const.AchievementType.StageChapterClear].Idx);
			Assert.False(data.isEnableReward);
			NoErrors();
		}
	}

	[Fact]
	public void GradePromotionPopupInTheLobbyGivesTheLeftGradesReward()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The player has risen to the second grade since its last start.
			lock (server.Store)
			{
				// The Elo is set to the second grade's minimum, so the grade the player left is
				// grade 0, whose reward the popup gives.
				Lobby.Me(server).Elo = CSVManager.Inst.gradeRewardInfo[1].eloMin;
				server.Store.Bump(Lobby.Me(server));
			}
			Relogin();
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
			LobbyStage.Inst.SetPage(LobbyStage.Page.PVP);
			EloGradeChangePopup popup = Lobby.Open<EloGradeChangePopup>(PopupManager.PopupType.EloGradeChange);
			CSVGradeRewardInfo grade0 = CSVManager.Inst.gradeRewardInfo[0];
			int coin = UserData.Inst.coin;

			popup.m_goGradeEffect.OnClickedReward();
			// GradeRewardCount must become 1 on both client and server, and coin must rise by
			// grade 0's itemCount.
			Lobby.Until(() => UserData.Inst.pvp.gradeRewardCount == 1);
			Assert.Equal(1, Lobby.Me(server).GradeRewardCount);
			Assert.Equal(coin + grade0.itemCount, UserData.Inst.coin);
			AssertSameAsServer(Lobby.Me(server));
			NoErrors();
		}
	}

	[Fact]
	public void ClearedChapterGivesItsCardPackOnce()
	{
		using (StandInServer server = Lobby.Enter())
		{
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
			// Clears up to the highest stageNum in chapter 1's stage group, which makes chapter
			// 1's reward claimable.
			UserData.Inst.SetStageClear(CSVManager.Inst.stageTableGroup[1].Max(s => s.stageNum));
			LobbyStage.Inst.SetPage(LobbyStage.Page.Stage);
			FrameLoop.Step(2);
			ChapterItem chapter = LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Stage].GetComponentsInChildren<ChapterItem>(true).Single(c => c.chapterNum == 1);
			int cards = Cards();

			chapter.OnClickedReward();
			// The CardPackResult popup opening shows that the pack arrived.
			Lobby.Until(() => PopupManager.Inst.IsActivePopup(PopupManager.PopupType.CardPackResult));
			Assert.True(UserData.Inst.stageReward.IsRewarded(1));
			Assert.Contains(1, Lobby.Me(server).StageRewards);
			Assert.True(Cards() > cards);
			AssertSameAsServer(Lobby.Me(server));
			// A second click asks nothing: the server would refuse it with a notice.
			chapter.OnClickedReward();
			// Thirty frames give any request time to come back before the test checks that no
			// notice appeared.
			FrameLoop.Step(30);
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));
			NoErrors();
		}
	}

	[Fact]
	public void GiftsWaitingOnTheServerArriveAtLoginAsLobbyNotices()
	{
		using (StandInServer server = Lobby.Enter())
		{
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
			// The client data is saved and the test waits until no request is pending, so the
			// server holds the completed tutorial step before its Player is edited.
			UserData.Inst.SaveToServer();
			Lobby.Until(() => !ProtocolManager.Inst.isWaiting);
			Player me = Lobby.Me(server);
			me.GradeRewardCount = (int)Const.Inst.GetEloGrade(me.Elo);	// no grade-up popup before the notices
			// Two gifts, 300 coin and 45 cash, wait on the server until the next login.
			me.Gifts.Add(new Item { Category = Category.Coin, Count = 300 });
			me.Gifts.Add(new Item { Category = Category.Cash, Count = 45 });
			server.Store.Bump(me);
			int coin = me.Coin, cash = me.Cash;

			Relogin();
			// After Relogin, both gifts must be added to coin and cash and removed from the
			// server's gift list.
			Assert.Equal((coin + 300, cash + 45), (UserData.Inst.coin, UserData.Inst.cash));
			AssertSameAsServer(me);
			Assert.Empty(me.Gifts);
			// Each gift gets its own notice. The first one shown names 300.
			Notice notice = Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple);
			Assert.Contains("300", notice.m_goMessage.text);
			notice.OnClickedOk();
			// OK on the first notice must show the second in the same Notice object. So the wait
			// is until the notice list is empty and the object is active again.
			Lobby.Until(() => UserData.Inst.userStuff.noticeList.Count == 0 && notice.gameObject.activeSelf);
			Assert.Contains("45", notice.m_goMessage.text);
			NoErrors();
		}
	}

	[Fact]
	public void LastAttendanceDayOfThePeriodGivesItsCardPackAndNothingIsLeftToClaim()
	{
		using (StandInServer server = Lobby.Enter())
		{
			List<CSVAttendReward> table = CSVManager.Inst.GetAttendRewardToday();
			// The last row of today's table must be a card pack.
			Assert.Equal((int)Const.ItemCategory.CardPack, table[table.Count - 1].itemCategory);
			Player me = Lobby.Me(server);
			// The server says every day but the last has been claimed, the latest one yesterday in
			// UTC, yyyyMMdd form. Today's claim is therefore the last day of the period.
			me.AttendCount = table.Count - 1;
			me.AttendLast = int.Parse(DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd"));
			server.Store.Bump(me);
			Relogin();
			Assert.Equal(table.Count - 1, UserData.Inst.userEvent.attendData.rewardCount);
			int cards = Cards();

			Menu().OnClickedAttend();
			Lobby.Open<AttendPopup>(PopupManager.PopupType.AttendPopup).GetComponentsInChildren<AttendItem>(true).Single(i => i.isRewardEnable).OnClickedItem();
			Lobby.Until(() => UserData.Inst.userEvent.attendData.rewardCount == table.Count);
			Assert.True(Cards() > cards);
			AssertSameAsServer(me);
			Lobby.Until(() => PopupManager.Inst.IsActivePopup(PopupManager.PopupType.CardPackResult));
			// Once the last day is claimed, nothing may stay claimable.
			Assert.False(UserData.Inst.userEvent.IsEnableAttendReward());
			NoErrors();
		}
	}

	[Fact]
	public void ServerRefusesATakenOrMisdatedRewardAndTheNoticeSendsTheClientBackToLogin()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// Today's attendance is claimed first and must succeed, so the repeated claim below is
			// a true duplicate.
			Assert.True(Lobby.Request(cb => UserData.Inst.SaveUserDataAndReqAttendReward(0, cb)));
			Player me = Lobby.Me(server);
			int coin = me.Coin, cash = me.Cash;
			// A client past its own checks (AttendPopup.OnRewardIdx, QuestPopup.GetRewardQuestItem): today's claim again,
			// and the completed login quest (slot 1) with another date.
			foreach (Func<GameServerManager.Callback, IEnumerator> request in new Func<GameServerManager.Callback, IEnumerator>[] {
				cb => UserData.Inst.SaveUserDataAndReqAttendReward(1, cb),
				cb => UserData.Inst.SaveUserDataAndReqQuestReward(1, UserData.Inst.userEvent.questData[1].questId, UserData.Inst.userEvent.questData[1].date - 1, cb) })
			{
				Assert.False(Lobby.Request(request));
				Assert.Equal((coin, cash, 1, 0), (me.Coin, me.Cash, me.AttendCount, me.Quests[1].Rewarded));
				Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedOk();
				Lobby.Until(() => StageManager.Inst.currStage != StageManager.StageType.Lobby);
				Lobby.Until(Lobby.InLobby, 60);
				AssertSameAsServer(me);
				Assert.Equal(1, UserData.Inst.userEvent.attendData.rewardCount);
			}
		}
	}
}
