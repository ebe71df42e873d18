using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

// The PVP page's jobs from the lobby the start reaches: FFA4/Team4 matching, cancel, the result and the way back,
// the grade table, friendly matches and training; other players are TCP peers on the stand-in server.
public class PvpTests
{
	static PagePVP Pvp { get { return (PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP]; } }

	// The lobby with the tutorial done, on the PVP page.
	static StandInServer EnterPvp()
	{
		StandInServer server = Lobby.Enter();
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		LobbyStage.Inst.SetPage(LobbyStage.Page.PVP, false);
		FrameLoop.Step(2);
		return server;
	}

	// Peers queue for the slot type, then everyone in the session the server makes gets ready.
	static Peer[] MatchWithPeers(StandInServer server, GameSlotType.SlotType slot, Action start)
	{
		Peer[] peers = Enumerable.Range(1, GameSlotType.SlotCount[(int)slot] - 1).Select(i => new Peer(server, "P" + i)).ToArray();
		start();
		Lobby.Until(() => PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching));
		foreach (Peer p in peers)
			p.Send(enGeneralClientPacket.kcReqMatching, w => { w.Encode1((byte)slot); p.Entry(w); });
		Ready(GameMode.PVPUser, peers);
		return peers;
	}

	// The session the server made starts once its peers are ready too.
	static void Ready(GameMode mode, params Peer[] peers)
	{
		foreach (Peer p in peers)
		{
			p.Wait(enGeneralServerPacket.ksSessionInfo);
			p.Send(enGeneralClientPacket.kcSessionReady, w => { });
		}
		Lobby.Until(() => Lobby.InGame(mode, GameStage.Status.WaitInput));
	}

	[Fact]
	public void FFA4StartsAFourPlayerMatch()
	{
		using (StandInServer server = EnterPvp())
		{
			Peer[] peers = MatchWithPeers(server, GameSlotType.SlotType.FFA4, Pvp.OnClickedFFA4);
			Assert.Equal(GameSlotType.SlotType.FFA4, GameStage.Inst.slotType);
			Assert.Equal(4, GameStage.Inst.gameSlots.Select(s => s.teamIdx).Distinct().Count());
			Assert.Equal((int)GameSlotType.SlotType.FFA4, UserData.Inst.userStuff.lastPVPMode);
			Array.ForEach(peers, p => p.Dispose());
		}
	}

	[Fact]
	public void Team4FromTheTeamPopupStartsATwoAgainstTwoMatch()
	{
		using (StandInServer server = EnterPvp())
		{
			Peer[] peers = MatchWithPeers(server, GameSlotType.SlotType.Team4, () =>
			{
				Pvp.OnClickedTeam4();
				Lobby.Open<TeamMatchPopup>(PopupManager.PopupType.TeamMatch).OnClickedTeam4();
			});
			Assert.Equal(GameSlotType.SlotType.Team4, GameStage.Inst.slotType);
			Assert.Equal(new[] { 2, 2 }, GameStage.Inst.gameSlots.GroupBy(s => s.teamIdx).Select(g => g.Count()));
			Array.ForEach(peers, p => p.Dispose());
		}
	}

	[Fact]
	public void ClosingTheMatchingPopupTakesThePlayerOffTheServersQueue()
	{
		using (StandInServer server = EnterPvp())
		using (Peer a = new Peer(server, "A"))
		using (Peer b = new Peer(server, "B"))
		{
			Pvp.OnClickedFFA2();
			PVPMatchingPopup popup = Lobby.Open<PVPMatchingPopup>(PopupManager.PopupType.PvpMatching);
			Lobby.Until(() => !ProtocolManager.Inst.isWaiting);
			FrameLoop.Step(30);
			popup.ClosePopup();
			Lobby.Until(() => !PopupManager.Inst.isLoading);

			// Had the player stayed queued, the first peer would be matched with it.
			foreach (Peer p in new[] { a, b })
				p.Send(enGeneralClientPacket.kcReqMatching, w => { w.Encode1((byte)GameSlotType.SlotType.FFA2); p.Entry(w); });
			ReceivePacket info = a.Wait(enGeneralServerPacket.ksSessionInfo);
			info.Decode4();
			info.Decode2();
			Assert.Equal(a.Player.MemberNo, (int)info.Decode4());
			FrameLoop.Step(30);
			Assert.True(Lobby.InLobby());
		}
	}

	[Fact]
	public void AFriendsRefusalClosesTheFriendlyMatchingPopup()
	{
		using (StandInServer server = EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			FriendPopup friends = OpenFriends();
			friends.m_parentFriendItem.GetComponentsInChildren<FriendItem>().Single(i => i.m_goName.text == "Friend").OnClickedListMatch();
			Lobby.Open<PVPFriendlyMatchingPopup>(PopupManager.PopupType.PvpFriendlyMatching);
			friend.Wait(enGeneralServerPacket.ksReqFriendlyMatch);
			friend.Send(enGeneralClientPacket.kcResFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1(0); });
			Lobby.Until(() => !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching));
			FrameLoop.Step(30);
			Assert.True(Lobby.InLobby());
		}
	}

	[Fact]
	public void LeavingAMatchShowsTheServersResultWhereAFriendRequestCanGoAndClosingItReturnsToThePvpPage()
	{
		using (StandInServer server = EnterPvp())
		{
			int elo = UserData.Inst.eloNum;
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			((GameSlotUIMySelf)GameStage.Inst.gameSlotMySelf.m_gameSlotUI).OnClickedExit();
			PVPGameResultPopup popup = Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			peer.Wait(enGeneralServerPacket.ksSessionResult);
			Assert.Equal(2, GameStage.Inst.gameSlotMySelf.gameResultRankByServer);
			Assert.True(UserData.Inst.eloNum < elo);
			Assert.Equal((Lobby.Me(server).Elo, Lobby.Me(server).Coin), (UserData.Inst.eloNum, UserData.Inst.coin));

			popup.m_goAddFriend.m_friendItem.Single(i => i.gameObject.activeSelf && i.m_goName.text == peer.Player.Nick).OnClickedAddInvite();
			Lobby.Until(() => { lock (server.Store) return peer.Player.Requests.Contains(UserData.Inst.memberNo); });

			popup.OnClickedOk();
			Lobby.Until(() => Lobby.InLobby() && LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.PVP);
			Assert.False(GameSession.Inst.IsEnable());
			peer.Dispose();
		}
	}

	[Fact]
	public void AMatchWonWhenThePeerLeavesClosesTheShuttersAndAdvancesThePlayAndWinQuests()
	{
		using (StandInServer server = EnterPvp())
		{
			List<QuestData> quests = UserData.Inst.userEvent.questData;
			quests[2].questId = CSVManager.Inst.questInfo.Values.First(q => q.questType == (int)Const.QuestType.PVPPlay).key;
			quests[3].questId = CSVManager.Inst.questInfo.Values.First(q => q.questType == (int)Const.QuestType.PVPPlayWin).key;
			int allClear = quests[0].count;
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			GameSlot other = GameStage.Inst.gameSlots.First(s => s != GameStage.Inst.gameSlotMySelf && s.state != GameSlot.State.Empty);
			GameCloseShutter shutter = GameStage.Inst.gameSlotMySelf.m_gameSlotUI.GetComponentInChildren<GameCloseShutter>();
			Assert.False(shutter.m_goEffectMySelf.gameObject.activeSelf || shutter.m_goFrameTeamEnemy.activeSelf);	// set up for the player's own board
			peer.Send(enGeneralClientPacket.kcSessionOut, w => { });
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameWin);
			Lobby.Until(() => shutter.m_goEffectMySelf.gameObject.activeSelf);
			Assert.Equal((GameCloseShutter.ShutterState.Win, GameCloseShutter.ShutterState.Lose), (shutter.state, other.GetShutterState()));
			Assert.Equal((1, 1, allClear + 1), (quests[2].count, quests[3].count, quests[0].count));
			peer.Dispose();
		}
	}

	[Fact]
	public void GradeButtonOpensTheTableWithARowPerGrade()
	{
		using (StandInServer server = EnterPvp())
		{
			int errors = Engine.Errors.Count;
			Pvp.OnClickedEloGrade();
			EloGradePopup popup = Lobby.Open<EloGradePopup>(PopupManager.PopupType.EloGrade);
			FrameLoop.Step(2);
			Assert.Equal(CSVManager.Inst.gradeRewardInfo.Count, popup.m_parent.GetComponentsInChildren<EloGradeItem>().Length);
			Assert.Equal(errors, Engine.Errors.Count);
		}
	}

	static FriendPopup OpenFriends()
	{
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
		Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedFriend();
		return Lobby.Open<FriendPopup>(PopupManager.PopupType.Friend);
	}

	static void Invite(Peer from, GameSlotType.SlotType slot = GameSlotType.SlotType.FFA2)
	{
		from.Send(enGeneralClientPacket.kcReqFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1((byte)slot); });
	}

	static int Answer(Peer to)
	{
		ReceivePacket res = to.Wait(enGeneralServerPacket.ksResFriendlyMatch);
		res.Decode4();
		return res.Decode1();
	}

	[Fact]
	public void InvitingAFriendFromTheFriendListStartsAFriendlyMatchOnceTheFriendAccepts()
	{
		using (StandInServer server = EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			FriendPopup friends = OpenFriends();
			friends.m_parentFriendItem.GetComponentsInChildren<FriendItem>().Single(i => i.m_goName.text == "Friend").OnClickedListMatch();
			Lobby.Open<PVPFriendlyMatchingPopup>(PopupManager.PopupType.PvpFriendlyMatching);
			ReceivePacket req = friend.Wait(enGeneralServerPacket.ksReqFriendlyMatch);
			Assert.Equal((UserData.Inst.memberNo, (int)GameSlotType.SlotType.FFA2), ((int)req.Decode4(), (int)req.Decode1()));

			friend.Send(enGeneralClientPacket.kcResFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1(1); });
			ReceivePacket enter = friend.Wait(enGeneralServerPacket.ksReqMatchingEnterGroup);
			enter.Decode4();
			enter.Decode1();
			ushort group = enter.Decode2();
			friend.Send(enGeneralClientPacket.kcReqMatchingEnterGroup, w => { w.Encode1((byte)GameSlotType.SlotType.FFA2); w.Encode2(group); friend.Entry(w); });
			Ready(GameMode.PVPUserFriendly, friend);
		}
	}

	[Fact]
	public void AnInvitationAcceptedInTheLobbyStartsTheFriendlyMatch()
	{
		using (StandInServer server = EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			OpenFriends();
			Invite(friend);
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
			Assert.Equal(1, Answer(friend));
			friend.Send(enGeneralClientPacket.kcReqMatchingCreateGroup, w =>
			{
				w.Encode1((byte)GameSlotType.SlotType.FFA2);
				w.Encode1(1);
				w.Encode4((uint)UserData.Inst.memberNo);
				friend.Entry(w);
			});
			Ready(GameMode.PVPUserFriendly, friend);
		}
	}

	[Fact]
	public void InvitationsAreRefusedAtOnceDuringTheTutorialAndWhenDeclined()
	{
		using (StandInServer server = Lobby.Enter())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			Invite(friend);
			Assert.Equal(0, Answer(friend));
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));

			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
			OpenFriends();
			Invite(friend);
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedNo();
			Assert.Equal(0, Answer(friend));
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching));
		}
	}

	[Fact]
	public void TrainingIsAnOfflineAIGameThatKeepsEloAndCoins()
	{
		using (StandInServer server = EnterPvp())
		{
			int elo = UserData.Inst.eloNum, coin = UserData.Inst.coin;
			PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
			Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedTraining();
			Lobby.Open<TrainingModePopup>(PopupManager.PopupType.TrainingMode).OnClickedFFA2();
			Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));

			GameSlot mySelf = GameStage.Inst.gameSlotMySelf;
			mySelf.SetState(GameSlot.State.Lose, GameStage.Inst.gameStrategy.GetPlayLoseRankGameSlotMySelf());
			GameStage.Inst.gameStrategy.SetGameLose(mySelf.slotIdx);
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			FrameLoop.Step(30);
			Assert.Equal((elo, coin), (UserData.Inst.eloNum, UserData.Inst.coin));
			Assert.Equal((elo, coin), (Lobby.Me(server).Elo, Lobby.Me(server).Coin));
		}
	}

	[Fact]
	public void APeersBlockCreateAndDestroyShowOnItsSlotInTheMatch()
	{
		using (StandInServer server = EnterPvp())
		{
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			GameSlot other = GameStage.Inst.gameSlots.First(s => s != GameStage.Inst.gameSlotMySelf && s.state != GameSlot.State.Empty);
			CSVBlockInfo box = CSVManager.Inst.blockGroup[Const.BlockType.Box][0];
			// kcSessionData: sendIdx, type, count, then x, y, csv key, initDuration, duration, wall turns per block.
			peer.Send(enGeneralClientPacket.kcSessionData, w => { w.Encode2(1); w.Encode2((ushort)GameDataType.GameDataType_BlockCreate); w.Encode2(1); w.Encode1(3); w.Encode1(2); w.Encode4((uint)box.key); w.Encode2(9); w.Encode2(5); w.Encode1(0); });
			Lobby.Until(() => other.blockList.list[2, 3].block != null);
			Assert.Equal((box.key, 9, 5), (other.blockList.list[2, 3].csvBlockInfo.key, ((BlockBox)other.blockList.list[2, 3].block).initDuration, ((BlockBox)other.blockList.list[2, 3].block).duration));

			// kcSessionData: sendIdx, type, the sender's destroy count (its combo), count, then x, y per block.
			peer.Send(enGeneralClientPacket.kcSessionData, w => { w.Encode2(2); w.Encode2((ushort)GameDataType.GameDataType_BlockDestroy); w.Encode2(4); w.Encode2(1); w.Encode1(3); w.Encode1(2); });
			Lobby.Until(() => other.blockList.list[2, 3].block == null);
			peer.Dispose();
		}
	}
}
