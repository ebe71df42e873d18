/*
 * Drives PageShop's click handlers as a player would. Each purchase opens a confirm notice whose
 * OK sends the request, and the test steps frames until the result popup or a follow-up notice is
 * up. After each purchase it compares the client's coin, cash, card counts and daily coin-pack
 * counter with the values captured before the click and with the server's Player record. Refusals
 * are set up by changing the server's player under the store lock so the server finds the purchase
 * unpaid. The tests then check that neither side changed and that the failure reached
 * Engine.Errors.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// The shop's purchases and card packs through PageShop's click handlers against the stand-in servers.
// The package offer is off: Content.isEnablePackageShop is false.
public class ShopTests
{
	static int Cards() { return UserData.Inst.inven.skillData.Sum(s => s.count); }

	static bool Active(PopupManager.PopupType type) { return PopupManager.Inst.IsActivePopup(type); }

	/// <summary>
	/// These getters cast whatever popup the manager holds under that type, so each must be a
	/// CardPackResultPopup or a Notice respectively.
	/// </summary>
	static CardPackResultPopup Result { get { return (CardPackResultPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.CardPackResult); } }

	static Notice Notice { get { return (Notice)PopupManager.Inst.GetPopup(PopupManager.PopupType.NoticeSimple); } }

	// A notice is open and not fading out (the confirm notice fades out before its callback runs).
	static bool NoticeUp() { return Active(PopupManager.PopupType.NoticeSimple) && !Notice.isClosing; }

	// The OK button of the confirm notice the click opened, then frames until a new result popup is up.
	static void ConfirmAndOpen()
	{
		Assert.True(Active(PopupManager.PopupType.NoticeSimple), Lobby.Log);
		Notice.OnClickedOk();
		// Skipping popups that are closing ignores a previous result still fading out, so after a
		// retry the popup found is the new one.
		Lobby.Until(() => Active(PopupManager.PopupType.CardPackResult) && !Result.isClosing);
	}

	static void AssertCardsAsOnServer(StandInServer server)
	{
		Assert.All(Lobby.Me(server).Skills, kv => Assert.Equal(kv.Value.Count, UserData.Inst.inven.GetSkillData(kv.Key).count));
	}

	// The shop item the page listed under the given tab for a cash price (or a store price).
	static ShopItem Item(GameObject tab, bool byCash)
	{
		// With byCash set, this takes the first item whose csv cash price is above zero. Without
		// it, it takes the first item priced at zero or less, which is bought through the store.
		// First throws if the tab has no such item.
		return tab.GetComponentsInChildren<ShopItem>().First(i => (i.csv.priceCash > 0) == byCash);
	}

	[Fact]
	public void CoinCardPackSpendsTheDaysPriceAddsTheCardsAndShowsTheResult()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The price is read before the click because it rises with each coin pack bought that
			// day, as the retry test's 500, 1000, 1500 show.
			int coin = UserData.Inst.coin, price = UserData.Inst.GetCardPackCoinPrice(), cards = Cards();
			int left = UserData.Inst.dynamic.cardPackCoinLeftCount;
			PageShop.Inst.OnClickedSkillGachaCoin();
			ConfirmAndOpen();

			Assert.Equal(coin - price, UserData.Inst.coin);
			Assert.Equal(Lobby.Me(server).Coin, UserData.Inst.coin);
			Assert.Equal(cards + server.Store.Settings.CardPackCoinCards, Cards());
			AssertCardsAsOnServer(server);
			// Each coin pack uses one of the day's remaining packs.
			Assert.Equal(left - 1, UserData.Inst.dynamic.cardPackCoinLeftCount);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ThePacksCardsTurnOneByOneOnTapAndTheCardQuestsBannerShows()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// Today's card quest (slot 5 draws it or the pack quest), and the banners' snapshot as the lobby takes it.
			const int Slot = 5;
			// Slot 5's quest is set to the first SkillCardGet quest in that slot's group. Reset
			// and SetBeforeQuestCount then take the snapshot that the banner later compares
			// against.
			UserData.Inst.userEvent.GetQuest(Slot).questId = CSVManager.Inst.questInfoGroup[Slot].First(q => q.questType == (int)Const.QuestType.SkillCardGet).key;
			QuestNavigationManager.Inst.Reset();
			QuestNavigationManager.Inst.SetBeforeQuestCount();
			// These are the counts before the pack, so any skill whose count differs afterwards
			// was drawn, and the number of such skills must match the number of shown cards.
			Dictionary<int, int> before = UserData.Inst.inven.skillData.ToDictionary(s => s.skillId, s => s.count);
			PageShop.Inst.OnClickedSkillGachaCoin();
			ConfirmAndOpen();

			// One card a drawn skill (the server gives a skill drawn twice as one card of two).
			SkillCardPackShowCard[] cards = Result.GetComponentsInChildren<SkillCardPackShowCard>();
			QuestNavigation banner = QuestNavigationManager.Inst.m_parent.GetComponentsInChildren<QuestNavigation>(true)[Slot];
			Assert.Equal(UserData.Inst.inven.skillData.Count(s => s.count != before.GetValueOrDefault(s.skillId)), cards.Length);
			for (int i = 0; i < cards.Length; i++)
			{
				// Each card must be waiting with its animation stopped before the tap, and no
				// later card may be waiting yet, so taps open the cards strictly in order.
				Lobby.Until(() => cards[i].state == SkillCardPackShowCard.State.WaitInput && !cards[i].isPlaying, 10);
				Assert.All(cards.Skip(i + 1), c => Assert.NotEqual(SkillCardPackShowCard.State.WaitInput, c.state));
				Result.OnClickedShowCardOpen();
				Assert.Equal(SkillCardPackShowCard.State.Open, cards[i].state);
				Assert.Equal(i == 0, banner.gameObject.activeSelf);	// the quest is done with the first card shown
			}
			// After the last card the popup switches to its Result state object.
			Lobby.Until(() => Result.m_goState[(int)CardPackResultPopup.State.Result].activeSelf, 10);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void CashCardPackSpendsTheCashAndWithoutCashTheNextClickOnlyWarns()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The price comes from the server's settings, since the server decides what is spent.
			int cash = UserData.Inst.cash, cards = Cards(), price = server.Store.Settings.CardPackCashPrice;
			PageShop.Inst.OnClickedSkillGachaCash();
			ConfirmAndOpen();

			Assert.Equal(cash - price, UserData.Inst.cash);
			Assert.Equal(Lobby.Me(server).Cash, UserData.Inst.cash);
			Assert.Equal(cards + server.Store.Settings.CardPackCashCards, Cards());
			// A paid cash pack offers close-and-retry on its result.
			Assert.True(Result.m_goCloseAndRetry.activeSelf);

			Result.ClosePopup();
			// The first pack leaves too little cash for another, so this click only opens a
			// warning notice. Its OK starts no request.
			PageShop.Inst.OnClickedSkillGachaCash();
			Assert.True(Active(PopupManager.PopupType.NoticeSimple));
			Notice.OnClickedOk();
			// Thirty frames give any request time to run. No result popup opens, and the server's
			// card total is still the first pack's.
			FrameLoop.Step(30);
			Assert.False(Active(PopupManager.PopupType.CardPackResult));
			Assert.Equal(cards + server.Store.Settings.CardPackCashCards, Lobby.Me(server).Skills.Values.Sum(c => c.Count));
		}
	}

	[Fact]
	public void FreePremiumPackUsesTheVoucherNotCashAndOffersNoRetry()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// freePremiumPack counts vouchers, and the guest must start with at least one.
			int cash = UserData.Inst.cash, cards = Cards(), packs = UserData.Inst.freePremiumPack;
			Assert.True(packs > 0);
			PageShop.Inst.OnClickedSkillGachaFreePremiumPack();
			ConfirmAndOpen();

			Assert.Equal(packs - 1, UserData.Inst.freePremiumPack);
			Assert.Equal(Lobby.Me(server).FreePremiumPack, UserData.Inst.freePremiumPack);
			Assert.Equal(cash, UserData.Inst.cash);
			// A voucher pack draws as many cards as a cash pack.
			Assert.Equal(cards + server.Store.Settings.CardPackCashCards, Cards());
			// The result offers close only, since a voucher pack has no paid retry.
			Assert.True(Result.m_goCloseOnly.activeSelf);
		}
	}

	[Fact]
	public void RetryFromTheResultBuysTheNextCoinPackAtTheNextPriceUntilTheDaysPacksAreUsed()
	{
		using (StandInServer server = Lobby.Enter())
		{
			lock (server.Store)
				Lobby.Me(server).Coin = 10000;
			// The 10000 coins cover all three prices: 500 + 1000 + 1500 = 3000, which leaves 7000.
			int[] prices = { 500, 1000, 1500 };
			PageShop.Inst.OnClickedSkillGachaCoin();
			ConfirmAndOpen();
			// Before each retry the price has moved to the next entry. Skip jumps past the card
			// reveal, then Retry opens a new confirm notice.
			for (int i = 1; i < prices.Length; i++)
			{
				Assert.Equal(prices[i], UserData.Inst.GetCardPackCoinPrice());
				Result.OnClickedSkip();
				Result.OnClickedRetry();
				ConfirmAndOpen();
			}

			Assert.Equal(10000 - prices.Sum(), UserData.Inst.coin);
			Assert.Equal(Lobby.Me(server).Coin, UserData.Inst.coin);
			// Three packs bring the day's count to 0, and the result's coin pack is shown
			// disabled.
			Assert.Equal(0, UserData.Inst.dynamic.cardPackCoinLeftCount);
			AssertCardsAsOnServer(server);
			Assert.True(Result.m_goCardPackCoinDisable.activeSelf);

			// No pack is left today: the retry closes the result and asks nothing.
			Result.OnClickedRetry();
			FrameLoop.Step(5);
			Assert.False(Active(PopupManager.PopupType.NoticeSimple));
			Assert.True(PageShop.Inst.m_goCardPackCoinDisable.activeSelf);
		}
	}

	[Fact]
	public void CoinBundleBoughtWithCashFromTheCoinTabGivesTheCoins()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// The coin tab's first item that has a cash price.
			ShopItem item = Item(PageShop.Inst.m_parentShopItemCoin, true);
			int coin = UserData.Inst.coin, cash = UserData.Inst.cash;
			item.OnClicked();
			Assert.True(Active(PopupManager.PopupType.NoticeSimple));
			Notice.OnClickedOk();
			// The wait needs both the cash change and a final notice that is not fading out, since
			// the confirm notice itself is still closing at first.
			Lobby.Until(() => UserData.Inst.cash != cash && NoticeUp());

			Assert.Equal(cash - item.csv.priceCash, UserData.Inst.cash);
			Assert.Equal(coin + item.csv.count, UserData.Inst.coin);
			Assert.Equal((Lobby.Me(server).Coin, Lobby.Me(server).Cash), (UserData.Inst.coin, UserData.Inst.cash));
			// The reply's ts is kept, though the cash change starts the action-log upload at once.
			Assert.DoesNotContain(Engine.Errors, e => e.Contains("TimeStamp"));
		}
	}

	[Fact]
	public void CoinBundleTheServerFindsUnpaidGivesNothing()
	{
		using (StandInServer server = Lobby.Enter())
		{
			lock (server.Store)
				Lobby.Me(server).Cash = 0;
			ShopItem item = Item(PageShop.Inst.m_parentShopItemCoin, true);
			int coin = UserData.Inst.coin, cash = UserData.Inst.cash;
			item.OnClicked();
			Notice.OnClickedOk();
			Lobby.Until(NoticeUp);

			Assert.Equal((coin, cash), (UserData.Inst.coin, UserData.Inst.cash));
			Assert.Equal(0, Lobby.Me(server).Cash);
			// The refusal is logged as a network failure, and both balances on both sides stay as
			// they were.
			Assert.Contains(Engine.Errors, e => e.Contains("Network Failed"));
		}
	}

	[Fact]
	public void StoreItemFromTheCashTabStaysUnpaidAndGrantsNothing()
	{
		using (StandInServer server = Lobby.Enter())
		{
			ShopItem item = Item(PageShop.Inst.m_parentShopItemCash, false);
			int coin = UserData.Inst.coin, cash = UserData.Inst.cash;
			item.OnClicked();
			// Sixty frames let the store flow start. The store's success callback is then called
			// directly, with no paid purchase recorded on the server.
			FrameLoop.Step(60);
			// A forged store callback: the server has no paid purchase for it.
			Prime31.IABManager.Inst.OnSuccessPurchaseInAPP(item.csv.googleKey, 0);
			Lobby.Until(NoticeUp);

			Assert.Equal((coin, cash), (UserData.Inst.coin, UserData.Inst.cash));
			Assert.Equal((coin, cash), (Lobby.Me(server).Coin, Lobby.Me(server).Cash));
			Assert.Contains(Engine.Errors, e => e.Contains("Network Failed"));
		}
	}

	[Fact]
	public void StorePurchaseTheServerHasAsPaidGrantsItsCash()
	{
		using (StandInServer server = Lobby.Enter())
		{
			ShopItem item = Item(PageShop.Inst.m_parentShopItemCash, false);
			// One Cash item of the csv count is recorded as paid under the item's store key, so
			// the server grants it when the client reports that key.
			lock (server.Store)
				Lobby.Me(server).Purchases[item.csv.googleKey] = new List<GameServer.Item> { new GameServer.Item { Category = Category.Cash, Count = item.csv.count } };
			int cash = UserData.Inst.cash;
			Prime31.IABManager.Inst.OnSuccessPurchaseInAPP(item.csv.googleKey, 0);
			Lobby.Until(() => UserData.Inst.cash != cash && NoticeUp());

			Assert.Equal(cash + item.csv.count, UserData.Inst.cash);
			Assert.Equal(Lobby.Me(server).Cash, UserData.Inst.cash);
			// Neither a timestamp mismatch nor an invalid-purchase error may be logged.
			Assert.DoesNotContain(Engine.Errors, e => e.Contains("TimeStamp") || e.Contains("Invalid"));
		}
	}
}
