/*
 * Runs the lobby's PVP flows end to end against an in-process server, with Peer clients playing
 * the other seats. Each test enters the page with Lobby.EnterPvp, and Lobby.Until steps frames
 * until a lobby, popup or game-stage condition holds. MatchWithPeers and Ready fix the order of a
 * match: the player starts matching first, the peers queue once the matching popup is up, then
 * each peer takes its session info and reports ready before the game waits for input. SendData,
 * Cell and ServerPacket build the game data a peer's board would send. BoardModel replays the
 * player's own outgoing data so a test can compare it with the board on screen.
 */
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
	/// <summary>
	/// Casts whatever page sits at the PVP index of the lobby's page list, so the cast throws if
	/// another page type is registered there.
	/// </summary>
	static PagePVP Pvp { get { return (PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP]; } }

	// Peers queue for the slot type, then everyone in the session the server makes gets ready.
	static Peer[] MatchWithPeers(StandInServer server, GameSlotType.SlotType slot, Action start, int cardLevel = 1)
	{
		// One peer for each seat but the player's, so the count is the slot type's count minus
		// one. Every peer gets the same card level.
		Peer[] peers = Enumerable.Range(1, GameSlotType.SlotCount[(int)slot] - 1).Select(i => new Peer(server, "P" + i, null, cardLevel)).ToArray();
		// The player's request goes out before any peer's, so the server queue already holds the
		// player when the peers join.
		start();
		// Waiting for the matching popup ensures the player's own request was sent before the
		// peers queue.
		Lobby.Until(() => PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching));
		// A matching request is the slot type as one byte followed by the peer's entry data.
		foreach (Peer p in peers)
			p.Send(enGeneralClientPacket.kcReqMatching, w => { w.Encode1((byte)slot); p.Entry(w); });
		// The peers are returned so each test can dispose of them itself.
		Ready(GameMode.PVPUser, peers);
		return peers;
	}

	// The session the server made starts once its peers are ready too.
	static void Ready(GameMode mode, params Peer[] peers)
	{
		// Each peer must first receive ksSessionInfo and only then send kcSessionReady. A ready
		// sent before the session exists would have no session to join.
		foreach (Peer p in peers)
		{
			p.Wait(enGeneralServerPacket.ksSessionInfo);
			p.Send(enGeneralClientPacket.kcSessionReady, w => { });
		}
		// Once every peer is ready, the player's game has to reach WaitInput in the expected mode.
		Lobby.Until(() => Lobby.InGame(mode, GameStage.Status.WaitInput));
	}

	// A Team4 match from the team popup.
	static Peer[] MatchTeam4(StandInServer server)
	{
		// The PVP page's Team4 button only opens the team popup; the popup's own Team4 button
		// starts the queue.
		return MatchWithPeers(server, GameSlotType.SlotType.Team4, () =>
		{
			Pvp.OnClickedTeam4();
			Lobby.Open<TeamMatchPopup>(PopupManager.PopupType.TeamMatch).OnClickedTeam4();
		});
	}

	[Fact]
	public void FFA4StartsAFourPlayerMatch()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			Peer[] peers = MatchWithPeers(server, GameSlotType.SlotType.FFA4, Pvp.OnClickedFFA4);
			Assert.Equal(GameSlotType.SlotType.FFA4, GameStage.Inst.slotType);
			// Four distinct team indexes across the slots means no two players share a team.
			Assert.Equal(4, GameStage.Inst.gameSlots.Select(s => s.teamIdx).Distinct().Count());
			// The page remembers the last mode played as the slot type's integer value.
			Assert.Equal((int)GameSlotType.SlotType.FFA4, UserData.Inst.userStuff.lastPVPMode);
			Array.ForEach(peers, p => p.Dispose());
		}
	}

	[Fact]
	public void Team4FromTheTeamPopupStartsATwoAgainstTwoMatch()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			Peer[] peers = MatchTeam4(server);
			Assert.Equal(GameSlotType.SlotType.Team4, GameStage.Inst.slotType);
			// Grouping the slots by team must give exactly two groups of two. Both counts are
			// equal, so group order cannot change the result.
			Assert.Equal(new[] { 2, 2 }, GameStage.Inst.gameSlots.GroupBy(s => s.teamIdx).Select(g => g.Count()));
			Array.ForEach(peers, p => p.Dispose());
		}
	}

	[Fact]
	public void ClosingTheMatchingPopupTakesThePlayerOffTheServersQueue()
	{
		using (StandInServer server = Lobby.EnterPvp())
		using (Peer a = new Peer(server, "A"))
		using (Peer b = new Peer(server, "B"))
		{
			Pvp.OnClickedFFA2();
			PVPMatchingPopup popup = Lobby.Open<PVPMatchingPopup>(PopupManager.PopupType.PvpMatching);
			// The matching request must be answered before the popup closes, or the close could
			// race the queue entry.
			Lobby.Until(() => !ProtocolManager.Inst.isWaiting);
			FrameLoop.Step(30);
			// Closing the popup is the cancel path under test.
			popup.ClosePopup();
			Lobby.Until(() => !PopupManager.Inst.isLoading);

			// Had the player stayed queued, the first peer would be matched with it.
			foreach (Peer p in new[] { a, b })
				p.Send(enGeneralClientPacket.kcReqMatching, w => { w.Encode1((byte)GameSlotType.SlotType.FFA2); p.Entry(w); });
			// The peers are the only ones queued, so the session the server makes is theirs. The
			// packet's first u32 and u16 are skipped.
			ReceivePacket info = a.Wait(enGeneralServerPacket.ksSessionInfo);
			info.Decode4();
			info.Decode2();
			// The next u32 is a member number and must belong to one of the two peers, never to
			// the player.
			Assert.Contains((int)info.Decode4(), new[] { a.Player.MemberNo, b.Player.MemberNo });
			FrameLoop.Step(30);
			// After thirty more frames the player must still be in the lobby.
			Assert.True(Lobby.InLobby());
		}
	}

	[Fact]
	public void AFriendsRefusalClosesTheFriendlyMatchingPopup()
	{
		using (StandInServer server = Lobby.EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			FriendPopup friends = OpenFriends();
			// Single throws if the list has no entry named "Friend" or has more than one.
			friends.m_parentFriendItem.GetComponentsInChildren<FriendItem>().Single(i => i.m_goName.text == "Friend").OnClickedListMatch();
			Lobby.Open<PVPFriendlyMatchingPopup>(PopupManager.PopupType.PvpFriendlyMatching);
			// The friend must receive the request before it answers, or the answer has no request
			// to match.
			friend.Wait(enGeneralServerPacket.ksReqFriendlyMatch);
			// The answer is the player's member number followed by a flag byte; 0 refuses.
			friend.Send(enGeneralClientPacket.kcResFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1(0); });
			Lobby.Until(() => !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching));
			FrameLoop.Step(30);
			Assert.True(Lobby.InLobby());
		}
	}

	[Fact]
	public void LeavingAMatchShowsTheServersResultWhereAFriendRequestCanGoAndClosingItReturnsToThePvpPage()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			// Elo is read before the match so the loss can be seen as a drop.
			int elo = UserData.Inst.eloNum;
			// FFA2 has one peer, so index 0 is the opponent.
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			((GameSlotUIMySelf)GameStage.Inst.gameSlotMySelf.m_gameSlotUI).OnClickedExit();
			// Leaving the match opens the lose popup.
			PVPGameResultPopup popup = Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			peer.Wait(enGeneralServerPacket.ksSessionResult);
			// With two players, the one who leaves is ranked 2.
			Assert.Equal(2, GameStage.Inst.gameSlotMySelf.gameResultRankByServer);
			Assert.True(UserData.Inst.eloNum < elo);
			// The client's elo and coins must equal what the server stored for the player.
			Assert.Equal((Lobby.Me(server).Elo, Lobby.Me(server).Coin), (UserData.Inst.eloNum, UserData.Inst.coin));

			// Only an active entry showing the peer's nick is clicked. Single fails if none or
			// several match.
			popup.m_goAddFriend.m_friendItem.Single(i => i.gameObject.activeSelf && i.m_goName.text == peer.Player.Nick).OnClickedAddInvite();
			// The peer's request list is read under the lock on server.Store.
			Lobby.Until(() => { lock (server.Store) return peer.Player.Requests.Contains(UserData.Inst.memberNo); });

			popup.OnClickedOk();
			Lobby.Until(() => Lobby.InLobby() && LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.PVP);
			// Going back must also switch the game session off.
			Assert.False(GameSession.Inst.IsEnable());
			peer.Dispose();
		}
	}

	[Fact]
	public void ATeam4PlayerLeavingWhileItsMateStillPlaysGetsTheServersResultAndGoesBackWhileTheMatchGoesOn()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			Peer[] peers = MatchTeam4(server);
			((GameSlotUIMySelf)GameStage.Inst.gameSlotMySelf.m_gameSlotUI).OnClickedExit();
			PVPGameResultPopup popup = Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			Player me = Lobby.Me(server);
			// The server's result can arrive after the popup opens, so the test waits for the elo
			// to match before comparing.
			Lobby.Until(() => UserData.Inst.eloNum == me.Elo);
			Assert.Equal((2, me.Elo, me.Coin), (GameStage.Inst.gameSlotMySelf.gameResultRankByServer, UserData.Inst.eloNum, UserData.Inst.coin));

			// The others play on: their data reaches the player on the result and on the way out.
			int sendIdx = 1;
			// Every peer sends a CharacterPos of (0, 0), and they all draw from one shared sendIdx
			// counter. With three peers, one call uses indexes 1, 2 and 3 and leaves the counter
			// at 4.
			Action play = () => Array.ForEach(peers, p => SendData(p, ref sendIdx, GameDataType.GameDataType_CharacterPos, w => { w.EncodeFloat(0); w.EncodeFloat(0); }));
			play();
			popup.OnClickedOk();
			// At most thirty frames pass, with the peers sending data in each one, until the
			// player is back in the lobby.
			for (int i = 0; i < 30 && !Lobby.InLobby(); i++)
			{
				play();
				FrameLoop.Step();
			}
			Lobby.Until(() => Lobby.InLobby() && LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.PVP);
			// Joining the logged exceptions into one string makes a failure print them. An empty
			// string means none were logged.
			Assert.Equal("", string.Join("\n", Engine.Errors.Where(e => e.Contains("Exception"))));
			Array.ForEach(peers, p => p.Dispose());
		}
	}

	[Fact]
	public void AMatchWonWhenThePeerLeavesClosesTheShuttersAndAdvancesThePlayAndWinQuests()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			List<QuestData> quests = UserData.Inst.userEvent.questData;
			// Quest slots 2 and 3 are pointed at the first PVPPlay and PVPPlayWin quests in the
			// table, so the match advances them.
			quests[2].questId = CSVManager.Inst.questInfo.Values.First(q => q.questType == (int)Const.QuestType.PVPPlay).key;
			quests[3].questId = CSVManager.Inst.questInfo.Values.First(q => q.questType == (int)Const.QuestType.PVPPlayWin).key;
			// The count of quest 0 is kept so its rise by one can be checked.
			int allClear = quests[0].count;
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			// The opponent is the first slot that is neither the player's nor empty.
			GameSlot other = GameStage.Inst.gameSlots.First(s => s != GameStage.Inst.gameSlotMySelf && s.state != GameSlot.State.Empty);
			GameCloseShutter shutter = GameStage.Inst.gameSlotMySelf.m_gameSlotUI.GetComponentInChildren<GameCloseShutter>();
			Assert.False(shutter.m_goEffectMySelf.gameObject.activeSelf || shutter.m_goFrameTeamEnemy.activeSelf);	// set up for the player's own board
			// The peer leaving the session with kcSessionOut hands the player the win.
			peer.Send(enGeneralClientPacket.kcSessionOut, w => { });
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameWin);
			Lobby.Until(() => shutter.m_goEffectMySelf.gameObject.activeSelf);
			// The player's shutter must show Win and the opponent's Lose.
			Assert.Equal((GameCloseShutter.ShutterState.Win, GameCloseShutter.ShutterState.Lose), (shutter.state, other.GetShutterState()));
			// Each repointed quest is counted once, and quest 0 rises by one.
			Assert.Equal((1, 1, allClear + 1), (quests[2].count, quests[3].count, quests[0].count));
			peer.Dispose();
		}
	}

	[Fact]
	public void GradeButtonOpensTheTableWithARowPerGrade()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			// The error count is taken before the popup opens, so any error logged while building
			// the table fails the test.
			int errors = Engine.Errors.Count;
			Pvp.OnClickedEloGrade();
			EloGradePopup popup = Lobby.Open<EloGradePopup>(PopupManager.PopupType.EloGrade);
			// Two frames are stepped so the table's rows exist before they are counted.
			FrameLoop.Step(2);
			// The table needs one EloGradeItem for every row in gradeRewardInfo.
			Assert.Equal(CSVManager.Inst.gradeRewardInfo.Count, popup.m_parent.GetComponentsInChildren<EloGradeItem>().Length);
			Assert.Equal(errors, Engine.Errors.Count);
		}
	}

	static FriendPopup OpenFriends()
	{
		// The lobby menu popup is queued and then opened; its friend button opens the friend
		// popup.
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
		Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu).OnClickedFriend();
		return Lobby.Open<FriendPopup>(PopupManager.PopupType.Friend);
	}

	static void Invite(Peer from, GameSlotType.SlotType slot = GameSlotType.SlotType.FFA2)
	{
		// An invitation is the invited member number (the player's) followed by the slot type as
		// one byte. The slot type defaults to FFA2.
		from.Send(enGeneralClientPacket.kcReqFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1((byte)slot); });
	}

	static int Answer(Peer to)
	{
		// The answer packet's leading u32 is skipped. The byte after it is returned: 1 for
		// accepted and 0 for refused, as the tests expect.
		ReceivePacket res = to.Wait(enGeneralServerPacket.ksResFriendlyMatch);
		res.Decode4();
		return res.Decode1();
	}

	[Fact]
	public void InvitingAFriendFromTheFriendListStartsAFriendlyMatchOnceTheFriendAccepts()
	{
		using (StandInServer server = Lobby.EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			FriendPopup friends = OpenFriends();
			friends.m_parentFriendItem.GetComponentsInChildren<FriendItem>().Single(i => i.m_goName.text == "Friend").OnClickedListMatch();
			Lobby.Open<PVPFriendlyMatchingPopup>(PopupManager.PopupType.PvpFriendlyMatching);
			ReceivePacket req = friend.Wait(enGeneralServerPacket.ksReqFriendlyMatch);
			// The friend list's match button invites for FFA2 and names the player as the inviter.
			Assert.Equal((UserData.Inst.memberNo, (int)GameSlotType.SlotType.FFA2), ((int)req.Decode4(), (int)req.Decode1()));

			// A flag byte of 1 accepts the invitation.
			friend.Send(enGeneralClientPacket.kcResFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1(1); });
			// Accepting makes the server send the friend ksReqMatchingEnterGroup. Its u32 and u8
			// are skipped and its u16 group number is read.
			ReceivePacket enter = friend.Wait(enGeneralServerPacket.ksReqMatchingEnterGroup);
			enter.Decode4();
			enter.Decode1();
			ushort group = enter.Decode2();
			// The friend joins that group with the slot type, the group number and its entry data.
			friend.Send(enGeneralClientPacket.kcReqMatchingEnterGroup, w => { w.Encode1((byte)GameSlotType.SlotType.FFA2); w.Encode2(group); friend.Entry(w); });
			Ready(GameMode.PVPUserFriendly, friend);
		}
	}

	[Fact]
	public void AnInvitationAcceptedInTheLobbyStartsTheFriendlyMatch()
	{
		using (StandInServer server = Lobby.EnterPvp())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			// The friend popup is open in the lobby when the invitation arrives, and the
			// invitation shows as a NoticeSimple.
			OpenFriends();
			Invite(friend);
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
			Assert.Equal(1, Answer(friend));
			// The friend creates the group: slot type, a byte of 1, the player's member number,
			// then its entry data.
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
		// Lobby.Enter is used instead of EnterPvp, so the first invitation arrives while the
		// tutorial is still running.
		using (StandInServer server = Lobby.Enter())
		using (Peer friend = new Peer(server, "Friend", Lobby.Me(server)))
		{
			Invite(friend);
			// During the tutorial the refusal comes at once, with no notice for the player.
			Assert.Equal(0, Answer(friend));
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));

			// Marking the tutorial complete makes the next invitation ask the player.
			UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
			OpenFriends();
			Invite(friend);
			Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedNo();
			Assert.Equal(0, Answer(friend));
			// Declining must not open the friendly matching popup.
			Assert.False(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching));
		}
	}

	[Fact]
	public void TrainingFFA2IsWonWhenTheAIsBlocksReachTheBottomFirstAndLostWhenThePlayersDoAndKeepsEloAndCoins()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			// Elo and coins are kept so the check at the end can show that training changed
			// neither.
			int elo = UserData.Inst.eloNum, coin = UserData.Inst.coin;
			// The training match is started from the PVP page's FFA2 button.
			AiTests.Training(p => p.OnClickedFFA2);
			GameSlot ai = GameStage.Inst.gameSlots.Single(s => s != GameStage.Inst.gameSlotMySelf && s.state != GameSlot.State.Empty);
			// Both boards start with the same line, and the AI holds the cards it was dealt.
			Assert.Equal(Enumerable.Range(0, GameValue.BBTAN_BLOCK_COUNT_X).Select(x => GameStage.Inst.blockListMySelf.list[0, x].csvBlockInfo), Enumerable.Range(0, GameValue.BBTAN_BLOCK_COUNT_X).Select(x => ai.blockList.list[0, x].csvBlockInfo));
			// The AI's cards, read in card order, must be the skill ids dealt to its slot.
			Assert.Equal(GameStage.Inst.gameStrategy.gameUserInfo[ai.slotIdx].skillId, Enumerable.Range(0, SkillData.MaxSkillCount).Select(i => ai.gameSkillList.GetSkillData(i).skillId));
			// The first game runs until the player's result shows.
			AiTests.Play(true, () => GameStage.Inst.status == GameStage.Status.ShowGameResultMySelf);
			Assert.True(ai.blockList.IsGameOver());
			Assert.Equal((GameSlot.State.Win, GameSlot.State.Lose), (GameStage.Inst.gameSlotMySelf.state, ai.state));
			// Retry on the win popup starts a second training game in the same mode.
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameWin).OnClickedRetry();

			Lobby.Until(() => Lobby.InGame(GameMode.PVPAI, GameStage.Status.WaitInput));
			AiTests.Play(false, () => GameStage.Inst.status == GameStage.Status.ShowGameResultMySelf);
			Assert.True(GameStage.Inst.blockListMySelf.IsGameOver());
			Assert.Equal((GameSlot.State.Lose, GameSlot.State.Win), (GameStage.Inst.gameSlotMySelf.state, ai.state));
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			FrameLoop.Step(30);
			// Neither the client nor the server record may change across the two training games.
			Assert.Equal((elo, coin), (UserData.Inst.eloNum, UserData.Inst.coin));
			Assert.Equal((elo, coin), (Lobby.Me(server).Elo, Lobby.Me(server).Coin));
		}
	}

	// The other player's slot in a two-player match.
	static GameSlotOther Other { get { return (GameSlotOther)GameStage.Inst.gameSlots.First(s => s != GameStage.Inst.gameSlotMySelf && s.state != GameSlot.State.Empty); } }

	// kcSessionData: sendIdx, type, body.
	static void SendData(Peer peer, ref int sendIdx, GameDataType type, Action<SendPacket> body)
	{
		// The current value is copied before the counter moves, because a ref parameter cannot be
		// captured by the lambda. A counter at 1 sends index 1 and leaves the caller's counter at
		// 2.
		int idx = sendIdx++;
		// The packet is the index as u16, the data type as u16, then the body.
		peer.Send(enGeneralClientPacket.kcSessionData, w => { w.Encode2((ushort)idx); w.Encode2((ushort)type); body(w); });
	}

	// A block of Map or BlockCreate: x, y, csv key, initDuration, duration, wall turns.
	static void Cell(SendPacket w, int x, int y, CSVBlockInfo csv, int duration)
	{
		// The duration is written twice, as initDuration and as duration, and wall turns is 0, so
		// the block starts with no wall.
		w.Encode1((byte)x); w.Encode1((byte)y); w.Encode4((uint)csv.key); w.Encode2((ushort)duration); w.Encode2((ushort)duration); w.Encode1(0);
	}

	// A server packet as the game server's job hands it on (the header already read).
	static ReceivePacket ServerPacket(Action<SendPacket> body)
	{
		// A client SendPacket serves only as the encoder. Its bytes are then read back as a
		// ReceivePacket, which lets the handlers be called without the network.
		SendPacket w = new SendPacket(enGeneralClientPacket.kcSessionData);
		body(w);
		w.PutPacket(0);
		return new ReceivePacket(w.bytes, w.length, 0);
	}

	[Fact]
	public void APeersBoardShotTurnEndAndLossPlayOnItsSlotAndThePlayerWinsTheServersResult()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			GameSlotOther other = Other;
			GameSlotUIOther ui = (GameSlotUIOther)other.m_gameSlotUI;
			CSVBlockInfo box = CSVManager.Inst.blockGroup[Const.BlockType.Box][0];
			int sendIdx = 1;
			// Pacing stays off through the replay checks and comes back on after the Lose packet.
			FrameLoop.pace = false;

			// Map: the sender's destroy count (its combo), count, blocks.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_Map, w => { w.Encode2(3); w.Encode2(2); Cell(w, 1, 0, box, 50); Cell(w, 2, 1, box, 50); });
			// Board lists are indexed [y, x], so this waits for the second Map block at x 2, y 1.
			Lobby.Until(() => other.blockList.list[1, 2].block != null);
			// The block at x 1, y 0 carries the box key, and the slot's combo is the Map's leading
			// count, 3.
			Assert.Equal((box.key, 3), (other.blockList.list[0, 1].csvBlockInfo.key, other.GetCombo()));

			// ShotStart: x, y, angles (degrees from straight up, right negative): the shot replays at the replay speed.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_ShotStart, w => { w.EncodeFloat(100); w.EncodeFloat(0); w.Encode1(1); w.EncodeFloat(-30); });
			// The shot has started once the opponent's slot has at least one enabled ball.
			Lobby.Until(() => other.userBall.GetEnableBallCount() > 0);
			Vector2 velocity = other.userBall.parentBall.GetComponentsInChildren<Ball>().First(b => b.gameObject.activeSelf).GetComponent<Rigidbody2D>().velocity;
			// The replay starts from the sent position (100, 0).
			Assert.Equal(new Vector2(100, 0), other.userBallShotPos.ballNextPos);
			// The angle is measured from straight up, with right negative, so -30 points 30
			// degrees right of up. That is 60 degrees from the +x axis.
			Assert.Equal(60f, Vector2.Angle(Vector2.right, velocity), 1);
			// The replay speed is the ball table's speed for the slot's ball times BallSpeedScale.
			Assert.Equal(CSVManager.Inst.ballInfo[other.csvBallInfo.key].speed * UserBallOther.BallSpeedScale, velocity.magnitude, 1);
			Assert.True(ui.tweenBallShot.gameObject.activeSelf);

			// BlockDurationZero: combo, count, x, y: the box plays its end and stays till the turn end.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_BlockDurationZero, w => { w.Encode2(4); w.Encode2(1); w.Encode1(1); w.Encode1(0); });
			// The combo field of BlockDurationZero becomes the slot's combo.
			Lobby.Until(() => other.GetCombo() == 4);
			// The box whose duration reached zero stays on its cell with a duration of 0.
			Assert.Equal(0, ((BlockBox)other.blockList.list[0, 1].block).duration);

			// ShotEnd ends the replay; TurnEnd moves the board down a line, and BlockCreate fills the new one.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_ShotEnd, w => { w.EncodeFloat(100); w.EncodeFloat(0); });
			SendData(peer, ref sendIdx, GameDataType.GameDataType_TurnEnd, w => { });
			SendData(peer, ref sendIdx, GameDataType.GameDataType_BlockCreate, w => { w.Encode2(1); Cell(w, 5, 0, box, 9); });
			// The new box appears at x 5 on row 0 once TurnEnd and BlockCreate have been applied.
			Lobby.Until(() => other.blockList.list[0, 5].block != null);
			// ShotEnd leaves no enabled balls.
			Assert.Equal(0, other.userBall.GetEnableBallCount());
			// The ended box at x 1, y 0 was removed at turn end rather than moved down to y 1.
			Assert.Null(other.blockList.list[1, 1].block);
			// The live box moved from y 1 to y 2 and kept its duration of 50.
			Assert.Equal(50, ((BlockBox)other.blockList.list[2, 2].block).duration);

			// BlockDestroy: combo, count, x, y: the box goes at once.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_BlockDestroy, w => { w.Encode2(5); w.Encode2(1); w.Encode1(5); w.Encode1(0); });
			// BlockDestroy removes the box at once, with no wait for a turn end.
			Lobby.Until(() => other.blockList.list[0, 5].block == null);
			Assert.Equal(5, other.GetCombo());

			// ComboAttack: sendIdx, combo, attack by combo, attack, two amplifiers, a Mirror flag per slot. The
			// player takes the attack; a Mirror sends it back. AttackDiscountByCreateBlock: sendIdx, discount.
			GameSlot mySelf = GameStage.Inst.gameSlotMySelf;
			// Combo 6 with an attack of 5, no amplifiers and no Mirror flags, so the whole 5 lands
			// on the player.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_ComboAttack, w => { w.Encode2(6); w.Encode2(6); w.Encode2(5); w.Encode2(5); w.Encode2(0); w.Encode2(0); for (int i = 0; i < Const.PlayerSlotMax; i++) w.Encode1(0); });
			Lobby.Until(() => mySelf.currAttackedCount == 5);
			// Attack 4, with the player's slot flagged, sends the 4 back to the opponent.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_ComboAttack, w => { w.Encode2(8); w.Encode2(6); w.Encode2(4); w.Encode2(4); w.Encode2(0); w.Encode2(0); for (int i = 0; i < Const.PlayerSlotMax; i++) w.Encode1((byte)(i == mySelf.slotIdx ? 1 : 0)); });
			Lobby.Until(() => other.currAttackedCount == 4);
			// A discount of 3 cuts the opponent's 4 down to 1.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_AttackDiscountByCreateBlock, w => { w.Encode2(9); w.Encode2(3); });
			Lobby.Until(() => other.currAttackedCount == 1);
			// Returning the second attack leaves the player's count at the 5 it already held.
			Assert.Equal(5, mySelf.currAttackedCount);

			// UseSkill: card index, skill id, mirror time: the slot shows the card it used.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_UseSkill, w => { w.Encode1(0); w.Encode2((ushort)peer.Player.SkillSlots[0]); w.Encode2(0); });
			// The sent skill id must show as the slot's last used skill.
			Lobby.Until(() => other.lastUseSkillData != null);
			Assert.Equal(peer.Player.SkillSlots[0], other.lastUseSkillData.skillId);
			Assert.True(ui.m_useSkillButton.gameObject.activeSelf);

			// The server's disconnect and reconnect of that player show on its slot.
			GameSession.Inst.OnRecvDisconnectPacket(ServerPacket(w => w.Encode1((byte)other.slotIdx)));
			Assert.Equal(GameSlot.State.Disconnect, other.state);
			Assert.True(ui.m_goStateUI[(int)GameSlot.State.Disconnect].activeSelf);
			// A reconnect is the slot index followed by five u16 zeros.
			GameSession.Inst.OnRecvReconnectPacket(ServerPacket(w => { w.Encode1((byte)other.slotIdx); for (int i = 0; i < 5; i++) w.Encode2(0); }));
			Assert.Equal(GameSlot.State.Play, other.state);
			Assert.True(ui.m_goStateUI[(int)GameSlot.State.Play].activeSelf);

			// Lose: the sender's rank. It shows on its slot, and the player has won the match.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_Lose, w => w.Encode1(2));
			PVPGameResultPopup popup = Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameWin);
			FrameLoop.pace = true;
			// A Lose from the only opponent leaves the player as the winner, and the opponent's
			// rank is the sent 2.
			Assert.Equal((GameSlot.State.Lose, 2, GameSlot.State.Win), (other.state, other.gamePlayRankByServer, mySelf.state));
			Assert.True(ui.m_goStateUI[(int)GameSlot.State.Lose].activeSelf);
			Player me = Lobby.Me(server);
			// The client elo may lag the server, so the test waits for it before comparing.
			Lobby.Until(() => UserData.Inst.eloNum == me.Elo);
			Assert.Equal((me.Elo, me.Coin), (mySelf.gameResultToEloNum, mySelf.gameResultToCoin));
			// Both players count one game played; only the player counts a win.
			Assert.Equal((me.Elo, me.Coin, 1, 1, 1, 0), (UserData.Inst.eloNum, UserData.Inst.coin, me.PlayCnt, me.WinCnt, peer.Player.PlayCnt, peer.Player.WinCnt));

			// Retry: the server's session is over, so back to the PVP page to match again.
			popup.OnClickedRetry();
			// The server's session has ended, so Retry leads back to the PVP page.
			Lobby.Until(() => Lobby.InLobby() && LobbyStage.Inst.pageList.currPage.page == LobbyStage.Page.PVP);
			Assert.False(GameSession.Inst.IsEnable());
			peer.Dispose();
		}
	}

	// A player's board as the others learn it from its game data: csv key and ended flag by cell.
	sealed class BoardModel
	{
		/// <summary>
		/// Cells are keyed by (X, Y). Ended marks a block whose duration reached zero; it stays
		/// until the next turn end.
		/// </summary>
		public readonly Dictionary<(int X, int Y), (int Key, bool Ended)> Cells = new Dictionary<(int, int), (int, bool)>();
		/// <summary>
		/// The cells that currently carry a wall.
		/// </summary>
		public readonly HashSet<(int X, int Y)> Walls = new HashSet<(int, int)>();
		/// <summary>
		/// LastIdx is the last sendIdx read, and MovedWalls counts walls dropped by BlockMove.
		/// </summary>
		public int Combo, LastIdx, LoseRank, MovedWalls;

		/// <summary>
		/// Reads one ksSessionData packet in the layout SendData writes, after a leading byte.
		/// Types it does not list are ignored.
		/// </summary>
		public void Apply(ReceivePacket p)
		{
			p.Decode1();
			// The sendIdx, which the caller compares with the player's counter to tell when all
			// data has arrived.
			LastIdx = p.Decode2();
			switch ((GameDataType)p.Decode2())
			{
			case GameDataType.GameDataType_Map:
				// A Map resets the combo and replaces the whole board.
				Combo = p.Decode2();
				Cells.Clear();
				ReadBlocks(p);
				break;
			case GameDataType.GameDataType_BlockCreate:
				ReadBlocks(p);
				break;
			case GameDataType.GameDataType_BlockDurationZero:
			case GameDataType.GameDataType_BlockDestroy:
				Combo = p.Decode2();
				// C# evaluates tuple elements left to right, so each cell reads x before y.
				for (int n = p.Decode2(); n > 0; n--) End((p.Decode1(), p.Decode1()));
				break;
			case GameDataType.GameDataType_TurnEnd:
				TurnEnd();
				break;
			case GameDataType.GameDataType_Lose:
				LoseRank = p.Decode1();
				break;
			// A moved block carries its kind, not its wall: the wall comes on its cell as UpdateWallBox.
			case GameDataType.GameDataType_BlockMove:
				{
					(int X, int Y) from = (p.Decode1(), p.Decode1()), to = (p.Decode1(), p.Decode1());
					// The moved block keeps its key and ended flag. The indexer throws if the
					// source cell is empty.
					Cells[to] = Cells[from];
					Cells.Remove(from);
					// The wall is dropped and not carried to the new cell; its arrival is counted
					// instead.
					if (Walls.Remove(from)) MovedWalls++;
				}
				break;
			case GameDataType.GameDataType_UpdateWallBox:
				{
					(int X, int Y) cell = (p.Decode1(), p.Decode1());
					// A flag of 1 puts a wall on the cell, and any other value takes it off.
					if (p.Decode1() == 1) Walls.Add(cell); else Walls.Remove(cell);
				}
				break;
			}
		}

		void ReadBlocks(ReceivePacket p)
		{
			// Each block is x, y and key, followed by two u16 durations and a wall byte that are
			// skipped. A new block is not ended and overwrites any old entry on its cell.
			for (int n = p.Decode2(); n > 0; n--)
			{
				Cells[(p.Decode1(), p.Decode1())] = ((int)p.Decode4(), false);
				p.Decode2(); p.Decode2(); p.Decode1();
			}
		}

		/// <summary>
		/// Ending keeps the key and drops the cell's wall. The indexer throws if the cell is empty.
		/// </summary>
		public void End((int X, int Y) cell) { Cells[cell] = (Cells[cell].Key, true); Walls.Remove(cell); }

		// Ended blocks go, the rest move down a line (off the board at the bottom).
		public void TurnEnd()
		{
			// Ended blocks are dropped, and so are blocks whose next row would be BLOCK_MAX_Y or
			// beyond.
			var moved = Cells.Where(c => !c.Value.Ended && c.Key.Y + 1 < Const.BLOCK_MAX_Y).ToList();
			Cells.Clear();
			foreach (var c in moved) Cells[(c.Key.X, c.Key.Y + 1)] = c.Value;
			var walls = Walls.ToList();
			Walls.Clear();
			// Walls move down with their blocks.
			foreach (var c in walls) Walls.Add((c.X, c.Y + 1));
		}

		// The boxes (the others learn of taken items only when they leave the board).
		public IEnumerable<KeyValuePair<(int X, int Y), int>> Boxes()
		{
			// Boxes are looked up by block type in the table, and ended ones are left out.
			// Ordering by the (X, Y) tuple sorts by X, then Y, the same order Boxes(slot) uses.
			return Cells.Where(c => !c.Value.Ended && Const.Inst.IsBlockBox((Const.BlockType)CSVManager.Inst.blockInfo[c.Value.Key].blockType)).ToDictionary(c => c.Key, c => c.Value.Key).OrderBy(c => c.Key);
		}
	}

	/// <summary>
	/// Reads the same picture from the screen: box cells with a duration above 0, which matches the
	/// model's live boxes.
	/// </summary>
	static IEnumerable<KeyValuePair<(int X, int Y), int>> Boxes(GameSlot slot)
	{
		Dictionary<(int, int), int> boxes = new Dictionary<(int, int), int>();
		for (int y = 0; y < Const.BLOCK_MAX_Y; y++)
			for (int x = 0; x < Const.BLOCK_MAX_X; x++)
				if (Const.Inst.IsBlockBox(slot.blockList.list[y, x].blockType) && ((BlockBox)slot.blockList.list[y, x].block).duration > 0)
					boxes[(x, y)] = slot.blockList.list[y, x].csvBlockInfo.key;
		return boxes.OrderBy(c => c.Key);
	}

	static IEnumerable<(int X, int Y)> Walls(GameSlot slot)
	{
		// Walls are taken from those boxes in the same (X, Y) order, so they compare with the
		// model's sorted walls.
		return Boxes(slot).Select(c => c.Key).Where(c => ((BlockBox)slot.blockList.list[c.Y, c.X].block).IsWall());
	}

	[Fact]
	public void TwoPlayersPlayFFA2TillOnesBlocksReachTheBottomEachSeeingTheOthersBoardAndBothGetTheServersResult()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			// Card level 5 gives the peer's cards their level-5 strength.
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2, 5)[0];
			GameStage stage = GameStage.Inst;
			GameSlot mySelf = stage.gameSlotMySelf;
			GameSlotOther other = Other;
			CSVBlockInfo box = CSVManager.Inst.blockGroup[Const.BlockType.Box][0];
			BoardModel mine = new BoardModel(), peers = new BoardModel();
			int sendIdx = 1;
			// The level-5 cards must load without a skill data error.
			Assert.DoesNotContain(Engine.Errors, e => e.Contains("[SkillData] Invalid"));
			// The peer's board starts with one box at (0, 0), and its model is seeded with the
			// same box.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_Map, w => { w.Encode2(0); w.Encode2(1); Cell(w, 0, 0, box, 99); });
			peers.Cells[(0, 0)] = (box.key, false);

			for (int turn = 1; ; turn++)
			{
				// The game must be lost before turn 60.
				Assert.True(turn < 60, "no loss in 60 turns");
				// The player aims (drags back, to either side) and shoots; the engine moves and collides the balls.
				FrameLoop.pace = false;
				// The drag goes right on even turns and left on odd ones, and down both times.
				Vector2 drag = new Vector2(turn % 2 == 0 ? 120 : -120, -300);
				stage.Press(true, Vector2.zero, Vector2.zero);
				stage.Drag(Vector2.zero, drag);
				stage.Press(false, Vector2.zero, drag);
				// Waits at most 300 for the player's turn to end, or for the player to lose.
				Lobby.Until(() => stage.status == GameStage.Status.WaitInput || mySelf.state == GameSlot.State.Lose, 300);
				bool lost = mySelf.state == GameSlot.State.Lose;

				// The peer's turn: a card on the player (its Wall on odd turns, its Gravity on even ones, at level 5: 7 boxes each)
				// till the card's icon shows, its shot, its oldest box ended (its combo), its turn end and two new boxes.
				int x0 = turn % GameValue.BBTAN_BLOCK_COUNT_X, x1 = (turn + 3) % GameValue.BBTAN_BLOCK_COUNT_X, card = turn % 2 * 2;
				if (!lost)
				{
					SendData(peer, ref sendIdx, GameDataType.GameDataType_UseSkill, w => { w.Encode1((byte)card); w.Encode2((ushort)peer.Player.SkillSlots[card]); w.Encode2(0); });
					// Waits for the card to show on the player's attacked-skill list.
					Lobby.Until(() => mySelf.GetOnTurnAndCountAttackSkillList().Count > 0);
					(int X, int Y) ended = peers.Cells.Keys.OrderBy(c => c.Y).Last();
					// The peer's shot angle has no effect here; only the data it sends matters.
					SendData(peer, ref sendIdx, GameDataType.GameDataType_ShotStart, w => { w.EncodeFloat(0); w.EncodeFloat(0); w.Encode1(1); w.EncodeFloat(20); });
					// Sending the turn number as the combo makes the opponent's combo equal the
					// turn number, which is checked below.
					SendData(peer, ref sendIdx, GameDataType.GameDataType_BlockDurationZero, w => { w.Encode2((ushort)turn); w.Encode2(1); w.Encode1((byte)ended.X); w.Encode1((byte)ended.Y); });
					SendData(peer, ref sendIdx, GameDataType.GameDataType_ShotEnd, w => { w.EncodeFloat(0); w.EncodeFloat(0); });
					SendData(peer, ref sendIdx, GameDataType.GameDataType_TurnEnd, w => { });
					SendData(peer, ref sendIdx, GameDataType.GameDataType_BlockCreate, w => { w.Encode2(2); Cell(w, x0, 0, box, 99); Cell(w, x1, 0, box, 99); });
					// The peer's model follows the same steps: its lowest box ends, the turn ends,
					// and two boxes fill row 0.
					peers.End(ended);
					peers.TurnEnd();
					peers.Cells[(x0, 0)] = peers.Cells[(x1, 0)] = (box.key, false);
				}

				// Each sees the other's board: the player's from the data it sent, the peer's on the player's screen.
				FrameLoop.pace = true;
				// Drains every ksSessionData the peer has received into the player's model. The
				// wait ends when the model's last index equals the player's sendIdx minus one,
				// which means nothing sent is still in flight, and the peer's new boxes show.
				Lobby.Until(() =>
				{
					for (ReceivePacket p; (p = peer.Take(enGeneralServerPacket.ksSessionData)) != null; ) mine.Apply(p);
					return mine.LastIdx == mySelf.sendIdx - 1 && (lost || other.blockList.list[0, x0].block != null && other.blockList.list[0, x1].block != null);
				});
				Assert.Equal(mine.Boxes(), Boxes(mySelf));
				Assert.Equal(Walls(mySelf), mine.Walls.OrderBy(c => c));
				if (lost)
					break;
				Assert.Equal(peers.Boxes(), Boxes(other));
				Assert.Equal(turn, other.GetCombo());
			}

			// Walls the peer's Gravity moved on the player's board came to it as walls.
			Assert.NotEqual(0, mine.MovedWalls);

			// The player lost: the others learn it with its rank; the lose UI shows the server's rank, then both get the server's result.
			Assert.Equal((2, 2), (mine.LoseRank, mySelf.gamePlayRankByServer));
			Lobby.Open<PVPGameResultPopup>(PopupManager.PopupType.PvpGameLose);
			Player me = Lobby.Me(server);
			Lobby.Until(() => UserData.Inst.eloNum == me.Elo);
			Assert.Equal((me.Elo, me.Coin, me.Elo, me.Coin), (mySelf.gameResultToEloNum, mySelf.gameResultToCoin, UserData.Inst.eloNum, UserData.Inst.coin));
			// ksSessionResult: per slot u8 state, u8 rank, u8 result type, u32 from elo, to elo, from coin, to coin.
			ReceivePacket result = peer.Wait(enGeneralServerPacket.ksSessionResult);
			// Each slot takes 1 + 1 + 1 + 4 × 4 = 19 bytes, so the opponent's slot index times 19
			// bytes is skipped. Slot 1 skips 19 bytes.
			for (int n = 0; n < other.slotIdx * 19; n++) result.Decode1();
			Assert.Equal((GameSlot.State.Win, 1), ((GameSlot.State)result.Decode1(), (int)result.Decode1()));
			// The bytes read in order are the result type, from elo, to elo, from coin and to
			// coin.
			result.Decode1();
			result.Decode4();
			int toElo = (int)result.Decode4();
			result.Decode4();
			Assert.Equal((peer.Player.Elo, peer.Player.Coin), (toElo, (int)result.Decode4()));
			// The loser counts a play only, and the winner counts both a play and a win.
			Assert.Equal((1, 0, 1, 1), (me.PlayCnt, me.WinCnt, peer.Player.PlayCnt, peer.Player.WinCnt));
			peer.Dispose();
		}
	}

	// The player's Poison Fog on the peer's board shows there, and once its time is over it goes at that board's next turn end.
	[Fact]
	public void APoisonFogOnThePeersBoardGoesAtItsTurnEndOnceItsTimeIsOver()
	{
		using (StandInServer server = Lobby.EnterPvp())
		{
			// Card 0 is set to Poison Fog before matching, so the match deals it.
			GameSkillTests.Equip(server, 0, (int)Const.SkillType.PoisonFog);
			Peer peer = MatchWithPeers(server, GameSlotType.SlotType.FFA2, Pvp.OnClickedFFA2)[0];
			GameSlotOther other = Other;
			FrameLoop.pace = false;
			GameSkillTests.UseCard(0);
			// Waits at most 10 for an enabled fog on the peer's screen.
			Lobby.Until(() => other.m_parentScreenEffect.GetComponentsInChildren<PoisonFog>().Any(f => f.IsEnable()), 10);
			PoisonFog fog = other.m_parentScreenEffect.GetComponentInChildren<PoisonFog>();
			SkillIcon icon = other.m_gameSlotUI.parentSkillAttack.GetComponentsInChildren<SkillIcon>().Single();
			// The card's icon on the peer's slot hides once the fog's time is over.
			Lobby.Until(() => !icon.gameObject.activeSelf);
			int sendIdx = 1;
			// A single TurnEnd from the peer is enough to remove the fog.
			SendData(peer, ref sendIdx, GameDataType.GameDataType_TurnEnd, w => { });
			Lobby.Until(() => !fog.gameObject.activeSelf, 10);
			// Any exception while the fog ran or was removed fails the test.
			Assert.Equal("", GameSkillTests.Exceptions);
			peer.Dispose();
		}
	}
}
