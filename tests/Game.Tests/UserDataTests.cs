/*
 * Checks UserData and its parts outside the lobby: local save and load, the attendance and quest
 * rules, and the coin and cash changes sent to the server and settled by its answer. NewUserData
 * rebuilds the engine, the CSV tables and a SoundManager before making UserData, so each test
 * starts from a fresh data folder with today's counters. Server answers are hand-written XML
 * documents, and sent requests are read back through Post.GetAllParams.
 */
using System.Xml;
using UnityEngine;
using Xunit;

public class UserDataTests
{
	// A loaded UserData in a fresh data folder, with today's daily counters and quests.
	static UserData NewUserData()
	{
		Engine.Reset();
		CSVManager.Inst.Load();
		GameObject sound = new GameObject("SoundManager");
		sound.SetActive(false);
		// The sound object stays inactive until its fields are set, because Unity runs a
		// component's Awake only once its object is active.
		SoundManager sm = sound.AddComponent<SoundManager>();
		sm.m_parentAudio = sound;
		sm.m_prefabAudio = FrameLoop.Prefab("Audio");
		sm.m_prefabAudio.AddComponent<AudioSource>();
		sound.SetActive(true);
		new GameObject("UserData").AddComponent<UserData>();
		// One frame lets UserData start before Load and the daily check run.
		FrameLoop.Step();
		UserData.Inst.Load();
		UserData.Inst.CheckTodayDate();
		return UserData.Inst;
	}

	[Fact]
	public void SaveAndLoadKeepThePlayersCurrenciesProgressSlotsQuestsAndAttendance()
	{
		UserData user = NewUserData();
		UserDynamic d = user.dynamic;
		// 100 through the dynamic part plus 30 through UserData gives a coin of 130, and only the
		// 30 is expected as coinDiff.
		d.UpdateCoin(100);
		user.UpdateCoin(30, Const.LogCoin.GetShowAd);
		d.UpdateCash(50);
		d.UpdateFreePremiumPack(2);
		user.SetSkillSlot(1, 42);
		d.tutorialStep = Const.TutorialStep.GamePlay02;
		// Clearing stage 2 after stage 3 leaves clearStageNum at 3.
		user.SetStageClear(3);
		user.SetStageClear(2);
		d.showAdLeftCount--;
		user.userEvent.questData[2].count = 1;
		user.userEvent.attendData.lastDate = 20260101;
		user.userEvent.attendData.rewardCount = 3;
		int ads = d.showAdLeftCount;
		int questId = user.userEvent.questData[2].questId;
		user.Save();

		// Both parts are reset before Load, so every later value must come back from the save.
		d.Reset();
		user.userEvent.Reset();
		user.Load();

		Assert.Equal(130, d.coin);
		Assert.Equal(30, d.coinDiff);
		Assert.Equal(50, d.cash);
		Assert.Equal(2, d.freePremiumPack);
		Assert.Equal(42, user.GetSkillSlot(1));
		Assert.Equal(Const.TutorialStep.GamePlay02, d.tutorialStep);
		Assert.Equal(3, user.clearStageNum);
		Assert.Equal(3, user.userEvent.GetAchievementData(Const.AchievementType.StageChapterClear).count);
		Assert.Equal(ads, d.showAdLeftCount);
		Assert.Equal(Help.GetTodayDateUtc(), d.todayDate);
		Assert.True(d.isModified);
		Assert.Equal(questId, user.userEvent.questData[2].questId);
		Assert.Equal(1, user.userEvent.questData[2].count);
		Assert.Equal(3, user.userEvent.attendData.rewardCount);
		Assert.Equal(20260101, user.userEvent.attendData.lastDate);
	}

	[Fact]
	public void AttendanceIsClaimableOncePerDayUntilEveryDayOfThePeriodIsClaimed()
	{
		NewUserData();
		int today = Help.GetTodayDateUtc();
		int days = CSVManager.Inst.GetAttendRewardToday().Count;
		AttendData a = new AttendData();

		// A new record is claimable and a claim dated today is not. A claim dated yesterday is
		// claimable again while fewer than the period's days have been claimed.
		Assert.True(a.isRewardEnable);
		a.lastDate = today;
		a.rewardCount = 1;
		Assert.False(a.isRewardEnable);
		a.lastDate = today - 1;
		Assert.True(a.isRewardEnable);
		a.rewardCount = days - 1;
		Assert.True(a.isRewardEnable);
		a.rewardCount = days;
		Assert.False(a.isRewardEnable);
	}

	[Fact]
	public void QuestProgressCountsUntilTheTargetAndAServerRewardEndsItWithoutASave()
	{
		UserData user = NewUserData();
		UserEvent ev = user.userEvent;
		QuestData q = ev.questData[6];
		q.questId = 11;		// PVPRankPointAdd, target 30
		q.count = 0;
		q.isRewarded = false;
		ev.SetModifiedFalse();

		user.AddQuest(Const.QuestType.PVPRankPointAdd, 20);
		Assert.Equal(20, q.count);
		Assert.True(ev.isModified);
		// 20 of the target 30 is not enough for a reward.
		Assert.False(ev.IsEnableQuestReward(6));

		user.AddQuest(Const.QuestType.PVPRankPointAdd, 15);
		user.AddQuest(Const.QuestType.PVPRankPointAdd, 15);
		// 20 + 15 gives 35, past the target, and the last 15 is not counted, so count stays 35.
		Assert.Equal(35, q.count);
		Assert.True(ev.IsEnableQuestReward(6));

		ev.SetModifiedFalse();
		// Marking the reward as given by the server sets isRewarded without marking the events
		// modified, so no save follows.
		q.isRewardedByServer = true;
		Assert.True(q.isRewarded);
		Assert.False(ev.IsEnableQuestReward(6));
		Assert.False(ev.isModified);
	}

	[Fact]
	public void ClientCoinAndCashChangesAreSentUntilTheServerAnswersWithItsBalance()
	{
		UserData user = NewUserData();
		UserDynamic d = user.dynamic;
		d.UpdateCoin(100);
		d.UpdateCash(10);
		d.SetModifiedFalse();
		Assert.False(user.isModifiedForCheckSave);

		user.UpdateCoin(25, Const.LogCoin.GetPVPModeReward);
		// Cash changes through its diff alone, so cash reads 10 - 4 = 6.
		d.cashDiff -= 4;
		Assert.Equal(125, user.coin);
		Assert.Equal(6, user.cash);
		Assert.True(d.isModified);
		Post post = new Post("save_userdata_all.php");
		d.SaveToServer(post);
		Assert.Contains("d_coinDiff=25&d_cashDiff=-4", post.GetAllParams());

		XmlDocument xml = new XmlDocument();
		// The server's answer with its balance keeps the balances but clears the diffs, so the
		// next save sends only dynamic=0.
		xml.LoadXml("<save_userdata><response><code>0</code><data><userdata coin='125' cash='6'/></data></response></save_userdata>");
		d.SetModifiedFalse();
		d.SetResSave(xml.DocumentElement);
		Assert.Equal(125, user.coin);
		Assert.Equal(6, user.cash);
		Assert.Equal(0, d.coinDiff);
		post = new Post("save_userdata_all.php");
		d.SaveToServer(post);
		Assert.Equal("dynamic=0", post.GetAllParams());
	}

	static XmlNode GetUserData(string attrs)
	{
		XmlDocument xml = new XmlDocument();
		// An answer with coin 7, cash 8 and any further attributes on the userdata element.
		xml.LoadXml("<get_userdata><response><code>0</code><data><userdata coin='7' cash='8' " + attrs + "/></data></response></get_userdata>");
		return xml.DocumentElement;
	}

	[Fact]
	public void WhatASaveSendsComesBackFromTheServerAndANewPlayerGetsTheStartingValues()
	{
		UserData user = NewUserData();
		UserDynamic d = user.dynamic;
		d.tutorialStep = Const.TutorialStep.LobbyRewardWait02;
		d.salePurchased = 2;
		user.SetSkillSlot(2, 9);
		user.SetStageClear(4);
		Post post = new Post("save_userdata_all.php");
		d.SaveToServer(post);
		string echo = string.Empty;
		// Turns each sent d_ field except the diffs into an attribute, so d_x=5 becomes x='5' and
		// the save loads back as a server answer.
		foreach (string field in post.GetAllParams().Split('&'))
			if (field.StartsWith("d_") && !field.Contains("Diff="))
				echo += field.Substring(2).Replace("=", "='") + "' ";

		UserDynamic loaded = new UserDynamic();
		Assert.True(loaded.LoadFromServer(GetUserData(echo)));
		Assert.Equal(7, loaded.coin);
		Assert.Equal(Const.TutorialStep.LobbyRewardWait02, loaded.tutorialStep);
		Assert.Equal(2, loaded.salePurchased);
		Assert.Equal(9, loaded.GetSkillSlot(2));
		Assert.Equal(4, loaded.clearStageNum);
		Assert.Equal(d.todayDate, loaded.todayDate);
		Assert.False(loaded.isModified);

		// With no further attributes the account loads as new and gets the starting values.
		Assert.True(loaded.LoadFromServer(GetUserData(string.Empty)));
		Assert.Equal(Const.Inst.InitSkillId[2], loaded.GetSkillSlot(2));
		Assert.Equal(Const.TutorialStep.GamePlay01, loaded.tutorialStep);
		Assert.True(loaded.isTutorial);
		Assert.Equal(0, loaded.salePurchased);
		Assert.Equal(0, loaded.clearStageNum);
	}
}
