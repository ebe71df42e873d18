/*
 * Drives the client's matching, game results, card packs, skill level-up and saves against a
 * StandInServer that Lobby.Enter starts and the using block disposes. Each test then checks that
 * the client's UserData and the server's Player record agree. Each test records the client's
 * balances before it acts and steps frames with Lobby.Until until the replies are applied. It then
 * compares the change with the server's Settings, so expected values follow whatever the server is
 * set up with. The test writes to the server's player only under a lock on server.Store, the
 * object the server also works on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using GameServer;
using UnityEngine;
using Xunit;

// The client's own online jobs (ProtocolManager over HTTP, GameServerManager over TCP) against the stand-in servers.
public class ServerTests
{
	// Matching as PagePVP starts it, past the tutorial (whose games are scored on the device).
	static void ReqMatching()
	{
		// The step must be Complete before the request, or the match would be a tutorial game. The
		// request is started as a coroutine on UserData.Inst, so its later stages run only while
		// frames are stepped. That is why every caller follows it with Lobby.Until.
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		UserData.Inst.StartCoroutine(UserData.Inst.SaveUserDataAndReqMatching(GameSlotType.SlotType.FFA2, GameServerMatch.MatchType.Normal, 0, PagePVP.CallbackMatchGame));
	}

	static int Cards()
	{
		// This is the total number of cards held across all skills. Tests take it before and after
		// a pack, and the difference is the number of cards the pack added.
		return UserData.Inst.inven.skillData.Sum(s => s.count);
	}

	[Fact]
	public void PvpMatchAgainstASecondPlayerStartsAndTheWinnerGetsTheServersEloAndCoins()
	{
		// The usings dispose in reverse order, so the peer closes before the server stops.
		using (StandInServer server = Lobby.Enter())
		using (Peer peer = new Peer(server, "Peer"))
		{
			int elo = UserData.Inst.eloNum, coin = UserData.Inst.coin;
			// The peer asks first, in the same FFA2 slot, so the client's request finds an
			// opponent instead of falling back to an AI game.
			peer.ReqMatching(GameSlotType.SlotType.FFA2);
			ReqMatching();

			// The session info is read in wire order: the mode, one field that is skipped, then
			// the session index, which the client must end up holding as well.
			ReceivePacket info = peer.Wait(enGeneralServerPacket.ksSessionInfo);
			Assert.Equal(GameMode.PVPUser, (GameMode)info.Decode1());
			info.Decode1();
			int sessionIdx = info.Decode2();
			// The peer reports ready and waits for the game start. The client is then waited on
			// until its stage reaches WaitInput in a PVPUser game.
			peer.Send(new SendPacket(enGeneralClientPacket.kcSessionReady));
			peer.Wait(enGeneralServerPacket.ksSessionGameStart);
			Lobby.Until(() => Lobby.InGame(GameMode.PVPUser, GameStage.Status.WaitInput), 10);
			Assert.Equal(sessionIdx, GameSession.Inst.sessionIdx);

			// The peer loses, so the client wins.
			SendPacket lose = new SendPacket(enGeneralClientPacket.kcSessionData);
			// The session data holds a count of 1 followed by that one entry, the lose type.
			lose.Encode2(1);
			lose.Encode2((ushort)GameDataType.GameDataType_Lose);
			peer.Send(lose);
			ReceivePacket update = peer.Wait(enGeneralServerPacket.ksUpdateUserInfoForGameResult);
			// The first field of the result update is skipped. The second is read as a signed int:
			// the peer's Elo change.
			update.Decode4();
			int peerEloDelta = update.Decode4Int();
			// Waiting for eloNum to change as well as for the result screen makes sure the result
			// reply has been applied, not only shown.
			Lobby.Until(() => Lobby.InGame(GameMode.PVPUser, GameStage.Status.ShowGameResultMySelf) && UserData.Inst.eloNum != elo, 10);

			Assert.Equal(GameSlot.State.Win, GameStage.Inst.gameSlotMySelf.state);
			Assert.True(peerEloDelta < 0);
			// The client gains exactly what the peer loses: a peer delta of -16 means the client's
			// Elo rises by 16. CoinByRank[0] is the first-place reward.
			Assert.Equal(elo - peerEloDelta, UserData.Inst.eloNum);
			Assert.Equal(coin + server.Store.Settings.CoinByRank[0], UserData.Inst.coin);
			Assert.Equal((Lobby.Me(server).Elo, Lobby.Me(server).Coin), (UserData.Inst.eloNum, UserData.Inst.coin));
		}
	}

	[Fact]
	public void LoneMatchingTurnsIntoAnAIGameWhoseLossTheServerScores()
	{
		using (StandInServer server = Lobby.Enter())
		{
			int elo = UserData.Inst.eloNum, coin = UserData.Inst.coin;
			ReqMatching();
			// No second player: after the matching wait the client asks for the AI and the server's cancel starts an AI session.
			Lobby.Until(() => Lobby.InGame(GameMode.PVPUserAI, GameStage.Status.WaitInput), 20);

			// The player's board fills up, as at a lost turn's end.
			GameSlot mySelf = GameStage.Inst.gameSlotMySelf;
			// The loss is staged without playing the board: the own slot gets the Lose state and
			// the strategy's lose rank, then SetGameLose reports it, and the server scores the
			// result.
			mySelf.SetState(GameSlot.State.Lose, GameStage.Inst.gameStrategy.GetPlayLoseRankGameSlotMySelf());
			GameStage.Inst.gameStrategy.SetGameLose(mySelf.slotIdx);
			Lobby.Until(() => GameStage.Inst.status == GameStage.Status.ShowGameResultMySelf && UserData.Inst.eloNum != elo, 10);

			// In a two-player game rank 2 is last. The coin reward is indexed by rank minus one,
			// so rank 2 reads CoinByRank[1].
			Assert.Equal(2, mySelf.gameResultRankByServer);
			Assert.True(UserData.Inst.eloNum < elo);
			Assert.Equal(coin + server.Store.Settings.CoinByRank[1], UserData.Inst.coin);
			Assert.Equal((Lobby.Me(server).Elo, Lobby.Me(server).Coin), (UserData.Inst.eloNum, UserData.Inst.coin));
		}
	}

	[Fact]
	public void CashCardPackSpendsTheServersPriceAndAddsTheDrawnCards()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Settings rules = server.Store.Settings;
			int cash = UserData.Inst.cash, cards = Cards();
			// Lobby.Request runs the job until its done callback fires and returns whether it
			// succeeded. Lobby.Log is the assert's message when it did not.
			Assert.True(Lobby.Request(done => UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByCash, 0, done)), Lobby.Log);

			Player me = Lobby.Me(server);
			Assert.Equal(cash - rules.CardPackCashPrice, UserData.Inst.cash);
			Assert.Equal(cards + rules.CardPackCashCards, Cards());
			// resultList has one entry per drawn skill with that skill's count, so the counts sum
			// to the pack size even when a skill is drawn twice.
			Assert.Equal(rules.CardPackCashCards, GameServerReqSkillPackGacha.Inst.resultList.Sum(r => r.resultCount));
			Assert.Equal(me.Cash, UserData.Inst.cash);
			Assert.Equal(me.Ts, UserData.Inst.timestamp);
			// Every skill the server holds must have the same count in the client's inventory.
			// Skills held only by the client are not checked here.
			Assert.All(me.Skills, kv => Assert.Equal(kv.Value.Count, UserData.Inst.inven.GetSkillData(kv.Key).count));
		}
	}

	[Fact]
	public void CardPackTheServerFindsUnpaidChangesNothingAndShowsTheNotice()
	{
		using (StandInServer server = Lobby.Enter())
		{
			// With the cash zeroed on the server, the server finds the pack unpaid, while the
			// client still believes it has cash until the save brings the balance back.
			lock (server.Store)
				Lobby.Me(server).Cash = 0;
			int cards = Cards();
			Assert.False(Lobby.Request(done => UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByCash, 0, done)));

			// The save before the request brought the server's balance; the refused pack adds nothing.
			Assert.Equal((0, cards), (UserData.Inst.cash, Cards()));
			Assert.True(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));
			// The refusal appears as a notice, not as a logged error.
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void SkillLevelUpSpendsTheCoinsAndRaisesTheLevelOnBothSides()
	{
		using (StandInServer server = Lobby.Enter())
		{
			Player me = Lobby.Me(server);
			// The first deck slot gives a skill id the client's skill table knows, so the pack's
			// result can be checked against that skill's next-level need.
			int skillId = me.SkillSlots[0];
			// A card pack of this skill only brings the cards the client's table asks for the next level.
			server.Store.Settings.SkillIds = new List<int> { skillId };
			Assert.True(Lobby.Request(done => UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByCash, 0, done)), Lobby.Log);
			SkillData skill = UserData.Inst.inven.GetSkillData(skillId);
			Assert.True(skill.count >= skill.GetSkillCountForNextLevel());

			// The level-up is sent only after the pack's follow-up requests have finished, so the
			// coin balance read next is settled.
			Lobby.Until(() => !ProtocolManager.Inst.isWaiting);
			int coin = UserData.Inst.coin;
			Assert.True(Lobby.Request(done => UserData.Inst.SaveUserDataAndReqSkillLevelUp(skillId, done)), Lobby.Log);

			// Both levels go from 1 to 2. LevelUpCoin is indexed by target level minus two, so
			// reaching level 2 costs LevelUpCoin[0].
			Assert.Equal((2, 2), (skill.level, me.Skills[skillId].Level));
			Assert.Equal(coin - server.Store.Settings.LevelUpCoin[0], UserData.Inst.coin);
			Assert.Equal(me.Coin, UserData.Inst.coin);
			Assert.Empty(Engine.Errors);
		}
	}
	[Fact]
	public void ASaveOverAnotherSessionsLaterSaveIsRefusedAndTheReloginLoadsTheServersData()
	{
		using (StandInServer server = Lobby.Enter())
		using (HttpClient http = new HttpClient())
		{
			// The same account on another device logs in and saves.
			string other;
			// OpenWebSession gives the same player a second session id, as a login from another
			// device would.
			lock (server.Store) other = server.Store.OpenWebSession(Lobby.Me(server));
			// The form carries the session as PS=SID=<id> and sets the dynamic tutorialStep field
			// to Complete, so the server now holds a later save than the client's.
			Dictionary<string, string> save = new Dictionary<string, string> { ["PS"] = "SID=" + other, ["d_tutorialStep"] = ((int)Const.TutorialStep.Complete).ToString() };
			Assert.True(http.PostAsync($"http://127.0.0.1:{server.HttpPort}/save_userdata_all.php", new FormUrlEncodedContent(save)).Result.IsSuccessStatusCode);

			int memberNo = UserData.Inst.memberNo;
			// The client changes its own step and saves over that later save. The server refuses
			// it, and the client answers with a notice that the data will be loaded again.
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardWait01;
			UserData.Inst.SaveToServer();
			Notice notice = Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple);
			Assert.Contains("loaded again", notice.m_goMessage.text);
			// OK leaves the lobby and logs in again. The first wait sees the lobby close; the
			// second, with a longer limit, waits for the new login to reach the lobby.
			notice.OnClickedOk();
			Lobby.Until(() => !Lobby.InLobby(), 5);
			Lobby.Until(Lobby.InLobby, 60);
			// The relogin keeps the same account and takes the server's Complete step in place of
			// the client's LobbyRewardWait01.
			Assert.Equal(memberNo, UserData.Inst.memberNo);
			Assert.Equal(Const.TutorialStep.Complete, UserData.Inst.dynamic.tutorialStep);
			Assert.Equal(((int)Const.TutorialStep.Complete).ToString(), Lobby.Me(server).Dynamic["tutorialStep"]);
		}
	}
}
