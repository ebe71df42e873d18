using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Lobby navigation, the top bar, the lobby menu, the automatic popups, the back key, the quest
/// banner, the video ad for coins and the action-log upload, from the lobby the start reaches.
/// </summary>
public class LobbyTests
{
	static PopupManager Popups { get { return PopupManager.Inst; } }
	static LobbyStage.Page Page { get { return LobbyStage.Inst.pageList.currPage.page; } }
	static PageTop Top { get { return LobbyStage.Inst.GetComponentInChildren<PageTop>(); } }
	static bool Open(PopupManager.PopupType type) { return Popups.IsActivePopup(type); }
	static T Popup<T>(PopupManager.PopupType type) where T : Popup { return (T)Popups.GetPopup(type); }
	static string NoticeText { get { return Popup<Notice>(PopupManager.PopupType.NoticeSimple).m_goMessage.text; } }
	static string OpenPopups()
	{
		return string.Join(",", Enum.GetValues<PopupManager.PopupType>().Where(t => t >= 0 && t < PopupManager.PopupType.Max && Open(t)));
	}

	// The lobby of a new player, on its first page.
	static StandInServer Enter()
	{
		StandInServer server = Lobby.Enter();
		FrameLoop.Step(30);
		return server;
	}

	// The lobby after the tutorial.
	static StandInServer EnterPlayed()
	{
		StandInServer server = Enter();
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		LobbyStage.Inst.UpdateTutorialStep();
		return server;
	}

	static void ClickPage(Action click, LobbyStage.Page page)
	{
		click();
		Lobby.Until(() => Page == page, 5);
		FrameLoop.Step(15);	// the rest of the transition
	}

	static void Close(PopupManager.PopupType type)
	{
		Popups.GetPopup(type).ClosePopup();
		Lobby.Until(() => !Open(type), 5);
	}

	[Fact]
	public void TheMenuSwitchesPagesAndTheTransitionLetsNoOtherSwitchThrough()
	{
		using StandInServer server = EnterPlayed();
		PageMenu menu = LobbyStage.Inst.pageMenu;
		ClickPage(menu.OnClickedSkill, LobbyStage.Page.Skill);
		Assert.True(menu.m_goSelected[(int)LobbyStage.Page.Skill].activeSelf);
		Assert.False(menu.m_goSelected[(int)LobbyStage.Page.Tutorial].activeSelf);

		// A second page asked for during the transition is ignored.
		menu.OnClickedRank();
		menu.OnClickedStage();
		FrameLoop.Step(30);
		Assert.Equal(LobbyStage.Page.Rank, Page);
		Assert.True(menu.m_goSelected[(int)LobbyStage.Page.Rank].activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void DuringTheTutorialTheMenuTheTopBarAndTheAutomaticPopupsStayShut()
	{
		using StandInServer server = Enter();
		Assert.Equal(LobbyStage.Page.Tutorial, Page);
		UIButton[] buttons = LobbyStage.Inst.pageMenu.m_button;
		Assert.Equal(new[] { (int)LobbyStage.Page.Tutorial }, Enumerable.Range(0, buttons.Length).Where(i => buttons[i].isEnabled));

		PageTop top = Top;
		top.OnClickedCash();
		top.OnClickedMenu();
		UserData.Inst.userStuff.AddNotice("gift");
		FrameLoop.Step(30);
		Assert.Equal(LobbyStage.Page.Tutorial, Page);
		Assert.Equal("", OpenPopups());
		Assert.Empty(UserData.Inst.userStuff.noticeList);	// a notice in the tutorial is dropped
	}

	[Fact]
	public void TheTopBarGoesToTheShopAndOpensTheLobbyMenu()
	{
		using StandInServer server = EnterPlayed();
		PageTop top = Top;
		ClickPage(top.OnClickedCoin, LobbyStage.Page.Shop);

		top.OnClickedMenu();
		FrameLoop.Step();
		Assert.True(Open(PopupManager.PopupType.LobbyMenu));
		Assert.False(top.m_goMenu.activeSelf);
		Assert.Empty(Engine.Errors);
	}

	// A drag that ends nearer the next page centres it, and the menu follows.
	[Fact]
	public void ASwipePastHalfAPageTurnsToTheNextPageAndTheMenuFollows()
	{
		using StandInServer server = EnterPlayed();
		PageMenu menu = LobbyStage.Inst.pageMenu;
		ClickPage(menu.OnClickedSkill, LobbyStage.Page.Skill);
		UIScrollView view = LobbyStage.Inst.pageList.m_goScrollView;
		Swipe(view, -900);	// under half a page: back to the Skill page
		Assert.Equal(LobbyStage.Page.Skill, Page);
		Swipe(view, -1200);
		Assert.Equal(LobbyStage.Page.PVP, Page);
		Assert.True(menu.m_goSelected[(int)LobbyStage.Page.PVP].activeSelf);
		Assert.False(menu.m_goSelected[(int)LobbyStage.Page.Skill].activeSelf);
		Lobby.Until(() => Mathf.Abs(view.panel.clipOffset.x - LobbyStage.Inst.pageList.currPage.transform.localPosition.x) < 1, 5);
		Assert.Empty(Engine.Errors);
	}

	// A finger dragged sideways over the page list by the given UI units, then lifted, and the spring let settle.
	static void Swipe(UIScrollView view, float units)
	{
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = new Vector2(360, 640) };
		view.Press(true);
		for (int i = 0; i < 10; i++)
		{
			UICamera.currentTouch.pos.x += units / 10 * UIRoot.multiRatio;
			view.Drag();
			FrameLoop.Step();
		}
		view.Press(false);
		FrameLoop.Step(30);
	}

	[Fact]
	public void TheLobbyMenuOpensEachPopupAndLoadsFriendsFirst()
	{
		using StandInServer server = EnterPlayed();
		Top.OnClickedMenu();
		LobbyMenuPopup menu = Popup<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu);
		FrameLoop.Step();
		Assert.True(menu.m_goAttendEnable.activeSelf);	// today's attendance reward waits
		Assert.True(menu.m_goMenuNew.activeSelf);

		var buttons = new (Action, PopupManager.PopupType)[] {
			(menu.OnClickedAchievement, PopupManager.PopupType.Achievement), (menu.OnClickedQuest, PopupManager.PopupType.Quest),
			(menu.OnClickedAttend, PopupManager.PopupType.AttendPopup), (menu.OnClickedTraining, PopupManager.PopupType.TrainingMode),
			(menu.OnClickedOption, Content.isOptionChina ? PopupManager.PopupType.OptionChina : PopupManager.PopupType.Option),
		};
		foreach ((Action click, PopupManager.PopupType type) in buttons)
		{
			click();
			FrameLoop.Step();
			Assert.True(Open(type), type.ToString());
			Close(type);
		}

		menu.OnClickedFriend();
		Lobby.Until(() => Open(PopupManager.PopupType.Friend), 10);
		Assert.True(Open(PopupManager.PopupType.LobbyMenu));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void EveryAchievementRowIsOfATypeTheGameCounts()
	{
		using StandInServer server = Enter();
		// A type the game does not count is refused with an error, and its rows could never advance.
		foreach (CSVAchievementInfo row in CSVManager.Inst.achiInfo)
			UserData.Inst.AddAchievement((Const.AchievementType)row.achiType, 1);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ThePvpPageShowsGiftNoticesThenAttendanceThenQuestsOnce()
	{
		using StandInServer server = EnterPlayed();
		lock (server.Store)
			Lobby.Me(server).Gifts.Add(new Item { Category = Category.Coin, Count = 50 });
		bool done = false;
		UserData.Inst.StartCoroutine(ProtocolManager.Inst.GetUserReward((ret, error, code) => done = true));
		Lobby.Until(() => done);

		ClickPage(LobbyStage.Inst.pageMenu.OnClickedPVP, LobbyStage.Page.PVP);
		Assert.Equal("NoticeSimple", OpenPopups());
		Assert.Contains("50", NoticeText);
		Close(PopupManager.PopupType.NoticeSimple);
		FrameLoop.Step(2);
		Assert.Equal("AttendPopup", OpenPopups());
		Close(PopupManager.PopupType.AttendPopup);
		FrameLoop.Step(2);
		Assert.Equal("Quest", OpenPopups());
		Close(PopupManager.PopupType.Quest);
		FrameLoop.Step(10);
		Assert.Equal("", OpenPopups());	// each shows once per session
		Assert.Empty(Engine.Errors);
	}

	static void Back()
	{
		Input.Press(KeyCode.Escape);
		FrameLoop.Step();
	}

	[Fact]
	public void TheBackKeyClosesTheTopPopupThenAsksToQuitAndOnYesSavesAndQuits()
	{
		using StandInServer server = EnterPlayed();
		Top.OnClickedMenu();
		FrameLoop.Step();
		Back();
		Lobby.Until(() => Popups.isPopupEmpty, 5);

		bool quit = false;
		UserData.Inst.gameObject.AddComponent<QuitProbe>().onQuit = () => quit = true;
		UserData.Inst.timestamp = 12345;
		Back();	// nothing left: the quit question comes
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedNo();
		Lobby.Until(() => Popups.isPopupEmpty, 5);
		Assert.False(quit);
		Back();
		Assert.Equal(ExLocalization.Instance.GetString(Const.StringKey(67)), NoticeText);
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
		Lobby.Until(() => quit, 5);
		Assert.Equal(12345, PlayerPrefs.GetInt("TimeStamp", 0));
	}

	class QuitProbe : MonoBehaviour { public Action onQuit; void OnApplicationQuit() { onQuit(); } }

	[Fact]
	public void TheQuestBannerClosesThePopupsGoesToThePvpPageAndOpensTheQuests()
	{
		using StandInServer server = EnterPlayed();
		// The banners and the quest snapshot, as a reset start and the lobby's Init make them.
		QuestNavigationManager.Inst.Reset();
		QuestNavigationManager.Inst.SetBeforeQuestCount();
		ClickPage(LobbyStage.Inst.pageMenu.OnClickedShop, LobbyStage.Page.Shop);
		Top.OnClickedMenu();
		Popup<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedAchievement();

		// A quest moves on and a result popup shows its banner.
		const int Slot = 4;	// stage clear or video ad: no condition on the count
		UserData.Inst.AddQuest(UserData.Inst.userEvent.GetQuest(Slot).questType, 1);
		Popups.AddNoticeSimpleText(Notice.Type.Ok, "reward");
		QuestNavigation banner = QuestNavigationManager.Inst.m_parent.GetComponentsInChildren<QuestNavigation>(true)[Slot];
		Assert.True(banner.gameObject.activeSelf);

		banner.OnClickedGoQuestPopupBtn();
		Lobby.Until(() => Open(PopupManager.PopupType.Quest) && Page == LobbyStage.Page.PVP, 5);
		Assert.Equal("Quest", OpenPopups());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AVideoAdPaysItsCoinsOnlyWhenOneWasReadyAndWatched()
	{
		using StandInServer server = EnterPlayed();
		int coin = UserData.Inst.coin, reward = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.RewardCoinCountByAd);
		int left = UserData.Inst.dynamic.showAdLeftCount;
		Func<string> watch = () =>
		{
			PagePVP.Inst.OnClickedShowAd();
			Popup<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
			Lobby.Until(() => Open(PopupManager.PopupType.NoticeSimple) && !Popups.GetPopup(PopupManager.PopupType.NoticeSimple).isClosing, 5);
			string text = NoticeText;
			Close(PopupManager.PopupType.NoticeSimple);
			return text;
		};

		// No ad loaded: the loading error, nothing paid.
		Assert.Equal(ExLocalization.Instance.GetString(Const.StringKey(79)), watch());
		Assert.Equal(coin, UserData.Inst.coin);

		// An ad left before its end pays nothing either.
		ChinaSDK.Ads.SetReadyForTest(false);
		Assert.Contains("Not completed", watch());
		Assert.Equal(left, UserData.Inst.dynamic.showAdLeftCount);

		ChinaSDK.Ads.SetReadyForTest(true);
		watch();
		Assert.Equal(coin + reward, UserData.Inst.coin);
		Assert.Equal(left - 1, UserData.Inst.dynamic.showAdLeftCount);
		Lobby.Until(() => Lobby.Me(server).Coin == coin + reward, 10);

		// With no ad left today nothing is offered.
		UserData.Inst.dynamic.showAdLeftCount = 0;
		PagePVP.Inst.OnClickedShowAd();
		Assert.True(Popups.isPopupEmpty);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheLobbyUploadsTheActionLogEveryTenSecondsThirtyAtATime()
	{
		using StandInServer server = EnterPlayed();
		FrameLoop.Step(30);
		for (int i = 0; i < 35; i++)
			UserData.Inst.userLog.AddActionLog(Help.GetUnixTimeNow(), (int)Const.LogType.Play);
		UserData.Inst.userStuff.actionLogTime = Help.GetUnixTimeNow() - 11;
		Lobby.Until(() => PlayerPrefs.GetInt("Log_ActionCount", -1) == 5, 10);

		// The rest waits for the next ten seconds.
		FrameLoop.Step(30);
		Assert.True(UserData.Inst.userLog.isModified);
		UserData.Inst.userStuff.actionLogTime = Help.GetUnixTimeNow() - 11;
		Lobby.Until(() => !UserData.Inst.userLog.isModified, 10);
		Assert.Empty(Engine.Errors);
	}
}
