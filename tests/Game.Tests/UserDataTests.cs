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
		new GameObject("UserData").AddComponent<UserData>();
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
		d.UpdateCoin(100);
		user.UpdateCoin(30, Const.LogCoin.GetShowAd);
		d.UpdateCash(50);
		d.UpdateFreePremiumPack(2);
		user.SetSkillSlot(1, 42);
		d.tutorialStep = Const.TutorialStep.GamePlay02;
		user.SetStageClear(3);
		d.showAdLeftCount--;
		user.userEvent.questData[2].count = 1;
		user.userEvent.attendData.lastDate = 20260101;
		user.userEvent.attendData.rewardCount = 3;
		int ads = d.showAdLeftCount;
		int questId = user.userEvent.questData[2].questId;
		user.Save();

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
		Assert.False(ev.IsEnableQuestReward(6));

		user.AddQuest(Const.QuestType.PVPRankPointAdd, 15);
		user.AddQuest(Const.QuestType.PVPRankPointAdd, 15);
		Assert.Equal(35, q.count);
		Assert.True(ev.IsEnableQuestReward(6));

		ev.SetModifiedFalse();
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
		d.cashDiff -= 4;
		Assert.Equal(125, user.coin);
		Assert.Equal(6, user.cash);
		Assert.True(d.isModified);
		Post post = new Post("save_userdata_all.php");
		d.SaveToServer(post);
		Assert.Contains("d_coinDiff=25&d_cashDiff=-4", post.GetAllParams());

		XmlDocument xml = new XmlDocument();
		xml.LoadXml("<save_userdata><response><code>0</code><coin>125</coin><cash>6</cash></response></save_userdata>");
		d.SetModifiedFalse();
		d.SetResSave(xml.DocumentElement);
		Assert.Equal(125, user.coin);
		Assert.Equal(6, user.cash);
		Assert.Equal(0, d.coinDiff);
		post = new Post("save_userdata_all.php");
		d.SaveToServer(post);
		Assert.Equal("dynamic=0", post.GetAllParams());
	}
}
