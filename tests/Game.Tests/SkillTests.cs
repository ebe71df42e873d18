/*
 * Opens the lobby for a new guest and switches to the skill page or the tutorial page, with the
 * tutorial step set as the test needs. It then drives the pages' click handlers and checks the
 * page objects, popups, UserData and the single Player in the server's store. GiveCards adds cards
 * on both sides so client and server start in step; a test that adds cards only on the client
 * makes them disagree on purpose. A new guest starts with 1000 coins and the tutorial at
 * GamePlay01, and later steps are reached by setting the step before the page opens. Saves reach
 * the server in the background, so server-side values are waited for with Lobby.Until.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The skill page (deck) and the tutorial page, from the lobby a new guest reaches.
/// </summary>
public class SkillTests
{
	/// <summary>
	/// Single fails the test if the store holds any number of players other than one.
	/// </summary>
	static Player Server(StandInServer server) => server.Store.Players.Values.Single();

	// Cards of a skill for the player on the server and, as a card pack's result does, in UserData.
	static void GiveCards(StandInServer server, int skillId, int count)
	{
		// The server is updated first, under the store lock, and then the client as a card pack's
		// result would be, so both hold the same count.
		lock (server.Store) server.Store.AddCards(Server(server), skillId, count);
		UserData.Inst.PurchaseSkillByServer(CSVManager.Inst.skillInfo[skillId], count);
	}

	// LobbyStage.Init shows the lobby's first page a frame after the lobby opens.
	static PageSkill SkillPage(Const.TutorialStep step = Const.TutorialStep.Complete)
	{
		// The step is set and the page chosen only after these two frames, so the first page shown
		// by LobbyStage.Init does not replace the chosen one.
		FrameLoop.Step(2);
		UserData.Inst.dynamic.tutorialStep = step;
		LobbyStage.Inst.SetPage(LobbyStage.Page.Skill, false);
		return PageSkill.Inst;
	}

	/// <summary>
	/// This finds the inventory card for the skill. Empty cards have no skillData and are skipped,
	/// and First throws if no card matches.
	/// </summary>
	static InvenSkill Card(PageSkill page, int skillId) => page.m_invenSkillList.invenSkill.First(c => c.skillData?.skillId == skillId);

	static PageTutorial TutorialPage(Const.TutorialStep step)
	{
		FrameLoop.Step(2);
		UserData.Inst.dynamic.tutorialStep = step;
		// The tutorial page is taken from the page list by its index without switching to it.
		return (PageTutorial)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Tutorial];
	}

	static bool Shows(PopupManager.PopupType type) => PopupManager.Inst.IsActivePopup(type);

	[Fact]
	public void InspectingACardOpensItsInfoAndClearsItsNewMark()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// Skill 4 is new to the guest, so its card carries the new mark until it is inspected.
			GiveCards(server, 4, 1);
			PageSkill page = SkillPage();
			InvenSkill card = Card(page, 4);
			Assert.True(card.m_goIconNew.activeSelf);

			card.OnClicked();
			Assert.True(page.m_goSkillInfo.activeSelf);
			Assert.True(card.m_goSelected.activeSelf);
			Assert.True(page.m_goSkillInfoEquip.activeSelf);		// owned, not in a slot
			Assert.False(page.m_goSkillInfoLevelUp.activeSelf);	// 1 of the 3 cards level 2 needs
			Assert.False(card.m_goIconNew.activeSelf);
			Assert.False(UserData.Inst.userStuff.IsNewSkill(4));

			page.OnClickedEmptySpace();
			Assert.False(card.m_goSelected.activeSelf);
			Assert.Empty(Engine.Errors);
		}
	}

	// The back key closes the open info: it hides once it has slid out, and the next back key asks to quit.
	[Fact]
	public void TheBackKeyClosesTheSkillInfoWhichHidesOnceItHasSlidOut()
	{
		using (StandInServer server = Lobby.Enter())
		{
			PageSkill page = SkillPage();
			Card(page, 1).OnClicked();
			// Forty frames let the info finish sliding in before the back key.
			FrameLoop.Step(40);
			Input.Press(KeyCode.Escape);
			FrameLoop.Step();
			// One frame after the key the info is still shown while it slides out.
			Assert.True(page.m_goSkillInfo.activeSelf);
			Lobby.Until(() => !page.m_goSkillInfo.activeSelf, 5);
			Assert.False(page.m_goFocusSkillSlot.activeSelf);

			Input.Press(KeyCode.Escape);
			// With nothing open, the second back key asks to quit through a notice, which
			// Lobby.Open waits for.
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void EquippingACardFillsTheSlotAndLeavingThePageSavesItOnTheServer()
	{
		using (StandInServer server = Lobby.Enter())
		{
			GiveCards(server, 4, 1);
			PageSkill page = SkillPage();
			Card(page, 4).OnClicked();
			// The tapped card is equipped into slot 1. Skill 2's card losing its equipped mark
			// shows that skill 2 held that slot before.
			page.OnClickedEquip();
			page.m_goSkillSlotList[1].OnClicked();
			Lobby.Until(() => UserData.Inst.GetSkillSlot(1) == 4, 5);
			Assert.True(Card(page, 4).m_goEquipped.activeSelf);
			Assert.False(Card(page, 2).m_goEquipped.activeSelf);

			// Leaving the page is what sends the deck to the server.
			LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, false);
			// The deck is kept in the user data; the ranking's (pvp) copy follows at the next match.
			Lobby.Until(() => Server(server).Dynamic.GetValueOrDefault("skillId_01") == "4", 10);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void LevellingUpSpendsCoinsAndRaisesTheLevelHereAndOnTheServer()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// Two more cards on top of the guest's one make the 3 that level 2 needs.
			GiveCards(server, 1, 2);
			PageSkill page = SkillPage();
			Card(page, 1).OnClicked();
			Assert.True(page.m_goSkillInfoLevelUp.activeSelf);

			page.OnClickedLevelUp();
			Lobby.Until(() => Shows(PopupManager.PopupType.SkillLevelUp));
			Assert.Equal(2, UserData.Inst.inven.GetSkillData(1).level);
			Assert.Equal(2, Server(server).Skills[1].Level);
			// The 1000 starting coins minus this level-up's cost leave 950 on both sides.
			Assert.Equal(950, UserData.Inst.coin);
			Assert.Equal(950, Server(server).Coin);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void LevelUpIsRefusedWithoutCoinsHereAndWithoutCardsOnTheServer()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The client counts 3 cards of skill 1; the server still holds 1.
			UserData.Inst.PurchaseSkillByServer(CSVManager.Inst.skillInfo[1], 2);
			PageSkill page = SkillPage();
			Card(page, 1).OnClicked();

			// Adding 10 minus the balance sets coin to 10; from 1000 that adds -990. The level-up
			// is then refused on the client with a notice and no request, so isLoading stays
			// false.
			UserData.Inst.UpdateCoinByServer(10 - UserData.Inst.coin, Const.LogCoin.UseSkillUpgrade);
			page.OnClickedLevelUp();
			Assert.True(Shows(PopupManager.PopupType.NoticeSimple));
			Assert.False(PopupManager.Inst.isLoading);

			// Adding 990 back restores 1000, so this time the request is sent, and the server
			// refuses it because it holds only 1 card.
			UserData.Inst.UpdateCoinByServer(990, Const.LogCoin.GetServerReward);
			PopupManager.Inst.ClosePopupAllImmediately();
			page.OnClickedLevelUp();
			Lobby.Until(() => Shows(PopupManager.PopupType.NoticeSimple) && !PopupManager.Inst.isLoading);
			Assert.False(Shows(PopupManager.PopupType.SkillLevelUp));
			Assert.Equal(1, UserData.Inst.inven.GetSkillData(1).level);
			Assert.Equal(1, Server(server).Skills[1].Level);
			// The server's coin stays at 1000 because the refused level-up took nothing.
			Assert.Equal(1000, Server(server).Coin);
		}
	}

	[Fact]
	public void SkillPreviewOpensTheSkillsUrlOnlyOnYes()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// A preview URL is set so the help button has something to offer.
			CSVManager.Inst.skillInfo[1].previewURL = "https://preview.test/skill1";
			List<string> log = new List<string>();
			// OpenURL is detected through the log messages. The handler is removed in finally so
			// later tests don't keep collecting messages.
			Application.LogCallback record = (condition, stack, type) => log.Add(condition);
			Application.logMessageReceived += record;
			try
			{
				PageSkill page = SkillPage();
				Card(page, 1).OnClicked();
				page.OnClickedHelp();
				Notice notice = (Notice)PopupManager.Inst.GetPopup(PopupManager.PopupType.NoticeSimple);
				// The same notice instance is reused for both help clicks. No must open nothing,
				// and Yes must open the URL exactly once.
				notice.OnClickedNo();
				FrameLoop.Step(30);
				page.OnClickedHelp();
				notice.OnClickedYes();
				FrameLoop.Step(30);
				Assert.Single(log, l => l.Contains("OpenURL"));
				Assert.Contains("[Application] OpenURL https://preview.test/skill1", log);
			}
			finally
			{
				Application.logMessageReceived -= record;
			}
		}
	}

	[Fact]
	public void TutorialMatchOneIsWonAgainstTheAIAndTheStepMovesOn()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Assert.Equal(Const.TutorialStep.GamePlay01, UserData.Inst.dynamic.tutorialStep);
			TutorialPage(Const.TutorialStep.GamePlay01).OnClickedPlay();
			Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
			Assert.True(GameStage.Inst.isPVPAI);
			// AiTests.Play plays the client's side until the result screen shows.
			AiTests.Play(true, () => GameStage.Inst.status == GameStage.Status.ShowGameResultMySelf);
			Assert.Equal(GameSlot.State.Win, GameStage.Inst.gameSlotMySelf.state);
			Assert.Equal(Const.TutorialStep.LobbyRewardWait01, UserData.Inst.dynamic.tutorialStep);
		}
	}

	[Fact]
	public void TutorialCardPacksGiveCardsAndCompleteTheTutorial()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The first pack draws the tutorial skill, so a new guest's card can level up: it leads to the deck notice.
			PageTutorial page = TutorialPage(Const.TutorialStep.LobbyRewardWait01);
			// The first tutorial pack sets tutorialReward to 1 on both sides and draws 3 cards.
			page.OnClickedCardPackTutorial();
			Lobby.Until(() => Shows(PopupManager.PopupType.CardPackResult));
			Assert.Equal(Const.TutorialStep.LobbyRewardOk_NoticeMoveSkill, UserData.Inst.dynamic.tutorialStep);
			Assert.Equal(1, UserData.Inst.dynamic.tutorialReward);
			Assert.Equal(1, Server(server).TutorialReward);
			Assert.Equal(3, GameServerReqSkillPackGacha.Inst.resultList.Sum(r => r.resultCount));

			PopupManager.Inst.GetPopup(PopupManager.PopupType.CardPackResult).ClosePopup();
			Lobby.Until(() => Shows(PopupManager.PopupType.NoticeSimple));

			PopupManager.Inst.ClosePopupAllImmediately();
			page = TutorialPage(Const.TutorialStep.LobbyRewardWait02);
			page.OnClickedCardPackPremium();
			Lobby.Until(() => Shows(PopupManager.PopupType.CardPackResult));
			Assert.Equal(Const.TutorialStep.Complete, UserData.Inst.dynamic.tutorialStep);
			Assert.Equal(3, Server(server).TutorialReward);
			// The Complete step reaches the server through a later save, so the test waits for it.
			Lobby.Until(() => Server(server).Dynamic.GetValueOrDefault("tutorialStep") == ((int)Const.TutorialStep.Complete).ToString());
		}
	}

	[Fact]
	public void TutorialButtonsKeepToTheirStepAndAPackRewardedBeforeIsNotAskedAgain()
	{
		using (StandInServer server = Lobby.Enter())
		{
			PageTutorial page = TutorialPage(Const.TutorialStep.LobbyRewardWait01);
			// Both clicks belong to other steps, so each logs one error and neither leaves the
			// lobby.
			page.OnClickedPlay();
			page.OnClickedCardPackPremium();
			Assert.Equal(2, Engine.Errors.Count);
			Assert.Equal(StageManager.StageType.Lobby, StageManager.Inst.currStage);

			// The first pack was already paid out: the step moves on (to the second match, as the
			// tutorial card cannot level up yet) without a request.
			UserData.Inst.dynamic.tutorialReward = 1;
			// No pack drawn this session (the static job outlives earlier tests' scenes).
			typeof(GameServerReqSkillPackGacha).GetField("m_inst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			page.OnClickedCardPackTutorial();
			// The step moves at once. After 30 frames the server still shows no reward, and its
			// card total is unchanged at 3.
			Assert.Equal(Const.TutorialStep.GamePlay02, UserData.Inst.dynamic.tutorialStep);
			FrameLoop.Step(30);
			Assert.Equal(0, Server(server).TutorialReward);
			Assert.Equal(3, Server(server).Skills.Values.Sum(c => c.Count));
		}
	}

	static LobbyStage.Page[] MenuOpen()
	{
		UIButton[] buttons = LobbyStage.Inst.pageMenu.m_button;
		// These are the indices of the enabled menu buttons read as pages, so the buttons must be
		// in LobbyStage.Page order.
		return Enumerable.Range(0, buttons.Length).Where(i => buttons[i].isEnabled).Select(i => (LobbyStage.Page)i).ToArray();
	}

	// A player's tap on the menu, after the saves in flight.
	static void Go(System.Action click, LobbyStage.Page page)
	{
		Lobby.Until(() => !ProtocolManager.Inst.isWaiting, 5);
		click();
		Lobby.Until(() => LobbyStage.Inst.pageList.currPage.page == page, 5);
		FrameLoop.Step(15);	// the rest of the transition
	}

	// The menu leads the tutorial from the first card pack through the Skill page's level-up to match 2.
	[Fact]
	public void TheMenuLeadsTheTutorialFromTheFirstPackThroughTheSkillLevelUpToMatchTwo()
	{
		using (StandInServer server = Lobby.Enter())
		{
			TutorialPage(Const.TutorialStep.LobbyRewardWait01).OnClickedCardPackTutorial();
			Lobby.Until(() => Shows(PopupManager.PopupType.CardPackResult));
			PopupManager.Inst.GetPopup(PopupManager.PopupType.CardPackResult).ClosePopup();
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedOk();
			Lobby.Until(() => UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.LobbyRewardOk_MoveSkill, 5);
			Assert.Equal(new[] { LobbyStage.Page.Skill }, MenuOpen());

			PageMenu menu = LobbyStage.Inst.pageMenu;
			Go(menu.OnClickedSkill, LobbyStage.Page.Skill);
			// Arriving at the skill page moves the step on to LobbySkillLevelUp.
			Assert.Equal(Const.TutorialStep.LobbySkillLevelUp, UserData.Inst.dynamic.tutorialStep);
			PageSkill page = PageSkill.Inst;
			page.m_goTutorialSelectSkillParent.GetComponentInChildren<InvenSkill>().OnClicked();
			Lobby.Until(() => page.m_goTutorialLevelUp.activeSelf, 5);	// once the info has slid in
			page.OnClickedLevelUp();
			Lobby.Until(() => Shows(PopupManager.PopupType.SkillLevelUp));
			Assert.Equal(new[] { LobbyStage.Page.Tutorial }, MenuOpen());

			PopupManager.Inst.ClosePopupAllImmediately();
			Go(menu.OnClickedTutorial, LobbyStage.Page.Tutorial);
			// Returning to the tutorial page moves the step on to the second match.
			Assert.Equal(Const.TutorialStep.GamePlay02, UserData.Inst.dynamic.tutorialStep);
			((PageTutorial)LobbyStage.Inst.pageList.currPage).OnClickedPlay();
			Lobby.Until(() => StageManager.Inst.currStage == StageManager.StageType.Game);
		}
	}

	[Fact]
	public void TutorialLevelUpLeadsOnlyThroughTheTutorialCardAndIsFree()
	{
		using (StandInServer server = Lobby.Enter())
		{
			GiveCards(server, 1, 2);
			PageSkill page = SkillPage(Const.TutorialStep.LobbySkillLevelUp);
			// The tutorial overlay is up at this step and limits which controls respond.
			Assert.True(page.m_goTutorial.activeSelf);

			// Other cards and the slots are shut during the tutorial.
			Card(page, 2).OnClicked();
			Assert.False(page.m_goSkillInfo.activeSelf);
			page.m_goSkillSlotList[0].OnClicked();
			Assert.False(page.m_goSkillInfo.activeSelf);

			page.m_goTutorialSelectSkillParent.GetComponentInChildren<InvenSkill>().OnClicked();
			Assert.True(page.m_goSkillInfo.activeSelf);
			Lobby.Until(() => page.m_goTutorialLevelUp.activeSelf, 5);	// once the info has slid in

			page.OnClickedLevelUp();
			Lobby.Until(() => Shows(PopupManager.PopupType.SkillLevelUp));
			Assert.False(page.m_goTutorial.activeSelf);
			Assert.Equal(Const.TutorialStep.LobbySkillLevelUpOk_MoveTutorial, UserData.Inst.dynamic.tutorialStep);
			Assert.Equal(2, Server(server).Skills[1].Level);
			// Coins stay at 1000 on both sides, while a normal level-up goes from 1000 to 950.
			Assert.Equal(1000, UserData.Inst.coin);
			Assert.Equal(1000, Server(server).Coin);
			// The new step reaches the server's stored data through a background save.
			Lobby.Until(() => Server(server).Dynamic.GetValueOrDefault("tutorialStep") == ((int)Const.TutorialStep.LobbySkillLevelUpOk_MoveTutorial).ToString());
		}
	}
}
