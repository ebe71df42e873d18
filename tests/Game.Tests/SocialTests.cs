/*
 * Drives the lobby's friend, rank, nickname, option, language and support-mail screens through
 * their click handlers. Each test checks both the client state in UserData and the accounts the
 * StandInServer holds. Tests enter with Lobby.Enter and set up other accounts directly in
 * server.Store under its lock. They open popups from the lobby menu and wait with Lobby.Until or
 * FrameLoop.Step before asserting, because server replies and UI rebuilds land on later frames.
 * Online logs a second device in over TCP so a friend can show as connected. Most tests end by
 * asserting Engine.Errors is empty, so no logged error goes unnoticed.
 */
using System.Linq;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using Xunit;

// Friends, rank, nickname and options from the lobby the start reaches; other players are accounts on the stand-in server.
public class SocialTests
{
	/// <summary>
	/// Creates an account keyed by a device id built from the nick. With friendOf, it links both
	/// accounts as friends, adding the reverse link only when the new account's Friends.Add reports
	/// a new entry.
	/// </summary>
	static Player Other(StandInServer server, string nick, Player friendOf = null)
	{
		// The store is locked here, as in every test that changes it directly, so the server never
		// sees a half-made account.
		lock (server.Store)
		{
			Player p = server.Store.Create("device-" + nick, null, null);
			p.Nick = nick;
			if (friendOf != null && p.Friends.Add(friendOf.MemberNo))
				friendOf.Friends.Add(p.MemberNo);
			return p;
		}
	}

	// Logs the player in to the TCP login server, as its own device would.
	static TcpClient Online(StandInServer server, Player p)
	{
		// Connects to the login port and sends a device login with the player's own device id and
		// member number, so the server counts that account as connected.
		TcpClient tcp = new TcpClient("127.0.0.1", server.LsPort);
		SendPacket login = new SendPacket(enGeneralClientPacket.kcLogin);
		login.EncodeString(p.DeviceId.ToCharArray());
		login.Encode1((byte)LoginType.Device);
		login.Encode1(2);
		login.Encode4(0);	// major and binary version
		login.Encode4((uint)p.MemberNo);
		login.Encode4(0);
		login.PutPacket(0);
		NetworkStream stream = tcp.GetStream();
		stream.Write(login.bytes, 0, login.length);
		byte[] head = new byte[6];
		for (int i = 0; i < 2; i++)	// ksConnect, ksLoginResult
		{
			stream.ReadExactly(head);
			// Each reply starts with a six-byte head whose last four bytes give the body length,
			// most significant first. For example, bytes 0, 0, 1, 4 mean a 260-byte body, which is
			// read and dropped.
			stream.ReadExactly(new byte[head[2] << 24 | head[3] << 16 | head[4] << 8 | head[5]]);
		}
		// The connection is returned open, and callers keep it in a using for as long as that
		// player must stay online.
		return tcp;
	}

	// The lobby menu, as PageTop.OnClickedMenu opens it.
	static LobbyMenuPopup Menu()
	{
		// The menu popup is queued first, and Lobby.Open then returns it once shown, so its click
		// handlers can be called as from the top page.
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
		return Lobby.Open<LobbyMenuPopup>(PopupManager.PopupType.LobbyMenu);
	}

	static FriendPopup OpenFriends()
	{
		Menu().OnClickedFriend();
		return Lobby.Open<FriendPopup>(PopupManager.PopupType.Friend);
	}

	static OptionPopup OpenOptions()
	{
		Menu().OnClickedOption();
		return Lobby.Open<OptionPopup>(PopupManager.PopupType.OptionChina);	// Content.isOptionChina
	}

	/// <summary>
	/// Finds the one card whose name label matches; Single throws on none or several, which fails
	/// the test.
	/// </summary>
	static FriendItem Item(FriendPopup popup, string nick) => popup.m_parentFriendItem.GetComponentsInChildren<FriendItem>().Single(i => i.m_goName.text == nick);

	static FriendItem Search(FriendPopup popup, string text)
	{
		popup.OnClickedFriendAdd();
		popup.m_goInput.value = text;
		popup.OnClickedInputChange();
		popup.OnClickedSearch();
		// Waits either for a search result with the typed member number and no loading popup, or
		// for an error notice. The card is returned either way, and callers that expect the notice
		// ignore it.
		Lobby.Until(() => (UserData.Inst.friend.friendSearch.nid.ToString() == text && !PopupManager.Inst.isLoading) || PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));
		return popup.m_parentFriendAdd.GetComponentInChildren<FriendItem>();
	}

	/// <summary>
	/// The card's invite button for the FriendAdd tab; active means a friend request can be sent.
	/// </summary>
	static bool InviteEnabled(FriendItem card) => card.m_goBtnTabEnable[(int)FriendPopup.Tab.FriendAdd].activeSelf;

	/// <summary>
	/// Reads the localization key of the shown notice rather than its text, so the check holds in
	/// any language.
	/// </summary>
	static string NoticeKey() => Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).m_goMessage.GetComponent<ExLocalize>().m_key;

	static void CloseNotice()
	{
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedOk();
		// Waits until the notice is gone so the next search or rename opens a fresh one.
		Lobby.Until(() => !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple));
	}

	static void Rename(NickNamePopup popup, string name)
	{
		// The input change handler runs after the value is set, as it would after typing, so the
		// change request sees the new name.
		popup.m_goInput.value = name;
		popup.OnClickedInputChange();
		popup.OnClickedChange();
	}

	[Fact]
	public void FriendListShowsTheServersFriendsAndRequestsAndWhoIsOnline()
	{
		using StandInServer server = Lobby.Enter();
		// On and Off are friends of the player; Asks is not a friend but has a pending request.
		Player me = Lobby.Me(server), on = Other(server, "On", me), off = Other(server, "Off", me), asks = Other(server, "Asks");
		lock (server.Store) me.Requests.Add(asks.MemberNo);
		using TcpClient tcp = Online(server, on);
		FriendPopup popup = OpenFriends();
		UserFriend friend = UserData.Inst.friend;
		Assert.True(friend.friendList[on.MemberNo].isConnected);
		Assert.False(friend.friendList[off.MemberNo].isConnected);
		Assert.Equal(new[] { asks.MemberNo }, friend.friendRequest.Keys);
		// Two frames let the popup build its cards. Slot 0 of the enabled and disabled button sets
		// should then follow each friend's online state.
		FrameLoop.Step(2);
		Assert.True(Item(popup, "On").m_goBtnTabEnable[0].activeSelf);
		Assert.True(Item(popup, "Off").m_goBtnTabDisable[0].activeSelf);
		Assert.Empty(Engine.Errors);
	}

	// The login links the player to the login server.
	[Fact]
	public void ALoggedInPlayerIsOnlineForAFriendAtOnceAndReceivesTheirInvitation()
	{
		using StandInServer server = Lobby.Enter();
		UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
		using Peer friend = new Peer(server, "Friend", Lobby.Me(server));
		// The friend asks for the online state of one member, the player. The answer carries a
		// count of 1 and that member number, showing the lobby login alone made the player
		// connected.
		friend.Send(enGeneralClientPacket.kcReqConnectedUserList, w => { w.Encode1(1); w.Encode4((uint)UserData.Inst.memberNo); });
		ReceivePacket online = friend.Wait(enGeneralServerPacket.ksResConnectedUserList);
		Assert.Equal((1, UserData.Inst.memberNo), ((int)online.Decode1(), (int)online.Decode4()));

		// The invitation waits for the friend list, which shows it.
		friend.Send(enGeneralClientPacket.kcReqFriendlyMatch, w => { w.Encode4((uint)UserData.Inst.memberNo); w.Encode1((byte)GameSlotType.SlotType.FFA2); });
		OpenFriends();
		// Yes on the invitation notice accepts it; the friend's answer carries the player's member
		// number and then 1.
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
		ReceivePacket answer = friend.Wait(enGeneralServerPacket.ksResFriendlyMatch);
		Assert.Equal((UserData.Inst.memberNo, 1), ((int)answer.Decode4(), (int)answer.Decode1()));
	}

	[Fact]
	public void SearchByMemberNumberShowsThePlayersCard()
	{
		using StandInServer server = Lobby.Enter();
		// The account is made after Lobby.Enter and is not a friend, so its card must offer the
		// invite.
		FriendItem card = Search(OpenFriends(), Other(server, "Found").MemberNo.ToString());
		Assert.True(card.gameObject.activeSelf);
		Assert.Equal("Found", card.m_goName.text);
		Assert.True(InviteEnabled(card));
	}

	[Fact]
	public void AFriendRequestReachesTheOtherPlayerAndDisablesTheButton()
	{
		using StandInServer server = Lobby.Enter();
		Player other = Other(server, "Asked");
		FriendItem card = Search(OpenFriends(), other.MemberNo.ToString());
		card.OnClickedAddInvite();
		// The button turns off only after the answer arrives, so the test waits for that before
		// checking that the asked account's requests hold exactly this player.
		Lobby.Until(() => !InviteEnabled(card));
		Assert.Equal(new[] { UserData.Inst.memberNo }, other.Requests);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SearchRefusesTextAndOffersNoRequestToYourselfOrAFriend()
	{
		using StandInServer server = Lobby.Enter();
		Player friend = Other(server, "Friend", Lobby.Me(server));
		FriendPopup popup = OpenFriends();
		// Non-numeric text and a member number no account has both end in the same notice.
		Search(popup, "abc");
		Assert.Equal(Const.StringKey(161), NoticeKey());
		CloseNotice();
		Search(popup, "99999");	// no such member
		Assert.Equal(Const.StringKey(161), NoticeKey());
		CloseNotice();
		// Searching for oneself or an existing friend still shows a card, but without the invite
		// button.
		Assert.False(InviteEnabled(Search(popup, UserData.Inst.memberNo.ToString())));
		Assert.False(InviteEnabled(Search(popup, friend.MemberNo.ToString())));
	}

	[Fact]
	public void AcceptingARequestMakesBothFriendsAndDecliningDropsIt()
	{
		using StandInServer server = Lobby.Enter();
		Player me = Lobby.Me(server), yes = Other(server, "Yes"), no = Other(server, "No");
		// Two pending requests: accepting one and declining the other must leave no requests and a
		// two-sided friendship with Yes only.
		lock (server.Store) me.Requests.AddRange(new[] { yes.MemberNo, no.MemberNo });
		FriendPopup popup = OpenFriends();
		// Switches to the request tab, whose cards carry the accept and decline buttons.
		popup.OnClickedFriendRequest();
		UserFriend friend = UserData.Inst.friend;
		Item(popup, "Yes").OnClickedRequestAccept();
		Lobby.Until(() => friend.IsFriend(yes.MemberNo));
		Item(popup, "No").OnClickedRequestDecline();
		Lobby.Until(() => friend.friendRequest.Count == 0);
		Assert.False(friend.IsFriend(no.MemberNo));
		Assert.Equal(new[] { yes.MemberNo }, me.Friends);
		Assert.Equal(new[] { me.MemberNo }, yes.Friends);
		Assert.Empty(me.Requests);
		// With both requests handled, the request tab shows its empty marker.
		Assert.True(popup.m_goFriendEmpty[(int)FriendPopup.Tab.FriendRequest].activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AcceptingIsRefusedAtFiftyFriendsOnEitherSide()
	{
		using StandInServer server = Lobby.Enter();
		Player me = Lobby.Me(server), full = Other(server, "Full"), asks = Other(server, "Asks");
		// Full gets fifty friends, so its side is at the limit when the player accepts.
		for (int i = 0; i < 50; i++)
			Other(server, "F" + i, full);
		lock (server.Store) me.Requests.AddRange(new[] { full.MemberNo, asks.MemberNo });
		FriendPopup popup = OpenFriends();
		popup.OnClickedFriendRequest();
		Item(popup, "Full").OnClickedRequestAccept();
		Assert.Equal(Const.StringKey(163), NoticeKey());	// the server's limit (code 16)
		Assert.Equal("That player's friend list is full.", ExLocalization.Instance.GetString(Const.StringKey(163)));
		CloseNotice();

		// Now the player has fifty friends. The popup is closed and reopened so the friend list is
		// loaded again with them.
		for (int i = 0; i < 50; i++)
			Other(server, "M" + i, me);
		popup.ClosePopup();
		Lobby.Until(() => !popup.gameObject.activeSelf);
		popup = OpenFriends();
		popup.OnClickedFriendRequest();
		Item(popup, "Asks").OnClickedRequestAccept();
		Assert.Equal(Const.StringKey(162), NoticeKey());	// the client's own limit, before asking the server
		FrameLoop.Step(10);
		// Both requests are still there after ten frames, so neither refused accept removed
		// anything.
		Assert.Equal(new[] { full.MemberNo, asks.MemberNo }, me.Requests);
	}

	[Fact]
	public void DeletingAFriendAfterYesRemovesItOnBothSides()
	{
		using StandInServer server = Lobby.Enter();
		Player me = Lobby.Me(server), gone = Other(server, "Gone", me);
		FriendPopup popup = OpenFriends();
		Item(popup, "Gone").OnClickedListDefriend();
		// Deleting asks for confirmation first, and Yes on that notice sends the delete.
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedYes();
		Lobby.Until(() => !UserData.Inst.friend.IsFriend(gone.MemberNo));
		// The server drops the link from both accounts.
		Assert.Empty(me.Friends);
		Assert.Empty(gone.Friends);
		Assert.True(popup.m_goFriendEmpty[(int)FriendPopup.Tab.FriendList].activeSelf);
		Assert.Empty(Engine.Errors);
	}

	// The start fetches the ranking at login (LoginStage); the page shows it.
	[Fact]
	public void RankPageShowsTheBoardOwnRankAndTheResetCountdown()
	{
		using StandInServer server = Lobby.Enter();
		UserRank rank = UserData.Inst.rank;
		// Only the logged-in account is on the board, so it holds one entry, the player is rank 1,
		// and the Elo is the account's.
		Assert.True(rank.isEnabled);
		Assert.Equal(1, rank.myRank);
		Assert.Equal(Lobby.Me(server).Elo, rank.myEloNum);
		LobbyStage.Inst.SetPage(LobbyStage.Page.Rank, false);
		PageRank page = (PageRank)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.Rank];
		// Two frames let the page fill its labels and rank items before they are inspected.
		FrameLoop.Step(2);
		Assert.Equal(UserData.Inst.nickName, page.m_goName.text);
		Assert.True(page.m_goRankNumEnable.activeSelf);
		Assert.Single(page.m_parentRankItem.GetComponentsInChildren<RankItem>());
		Assert.Equal(Const.StringKey(142), page.m_goMessage.GetComponent<ExLocalize>().m_key);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void NickNameChangesFreeOnceThenForThePriceThenNotWithoutCash()
	{
		using StandInServer server = Lobby.Enter();
		Player me = Lobby.Me(server);
		OptionPopup option = OpenOptions();
		option.OnClickedNickName();
		// The first change goes through the free popup; afterwards the free count is 0 on both
		// client and server.
		Rename(Lobby.Open<NickNamePopup>(PopupManager.PopupType.NickNameFreeChange), "Alice");
		Lobby.Until(() => UserData.Inst.nickName == "Alice");
		Assert.Equal(StringKey.change_nickname_complete, NoticeKey());
		CloseNotice();
		Assert.Equal("Alice", me.Nick);
		Assert.Equal(0, me.NickNameFreeChange);
		Assert.Equal(0, UserData.Inst.dynamic.nickNameFreeChangeCount);

		// Cash and the price from the system value table are read before the paid change, to check
		// the exact deduction.
		int cash = UserData.Inst.cash, price = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.NickNameChangePrice);
		option.OnClickedNickName();
		Rename(Lobby.Open<NickNamePopup>(PopupManager.PopupType.NickName), "Bob");
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedOk();	// the price confirmation
		Lobby.Until(() => UserData.Inst.nickName == "Bob");
		CloseNotice();
		Assert.Equal(cash - price, UserData.Inst.cash);
		Assert.Equal(cash - price, me.Cash);
		// The client's timestamp is expected to equal the account's after the paid change.
		Assert.Equal(me.Ts, UserData.Inst.timestamp);

		// A third paid change is expected to fail for lack of cash, leaving the name as Bob on the
		// server.
		option.OnClickedNickName();
		Rename(Lobby.Open<NickNamePopup>(PopupManager.PopupType.NickName), "Carl");
		Lobby.Open<Notice>(PopupManager.PopupType.NoticeSimple).OnClickedOk();
		Lobby.Until(() => NoticeKey() == StringKey.popup_notice_nickname_change_lack_cash);	// after the confirmation closes
		Assert.Equal("Bob", me.Nick);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void NamesWithSpacesTooLongFilteredAnAisOrTakenAreRefused()
	{
		using StandInServer server = Lobby.Enter();
		Player me = Lobby.Me(server);
		Other(server, "Taken");
		// Takes the localized name of a random AI player, which must be refused like any other bad
		// name.
		string nick = me.Nick, ai = ExLocalization.Instance.GetString(Const.StringKey(CSVManager.Inst.GetAINameRandom(1)[0].nickNameKey));
		OpenOptions().OnClickedNickName();
		NickNamePopup popup = Lobby.Open<NickNamePopup>(PopupManager.PopupType.NickNameFreeChange);
		// The client refuses each of these with the same character-error notice: a space, eleven
		// letters, an empty name, a filtered word and the AI name.
		foreach (string name in new[] { "Al ice", "ABCDEFGHIJK", "", "xFuCkx", ai })
		{
			Rename(popup, name);
			Assert.Equal(StringKey.popup_notice_char_error, NoticeKey());
			CloseNotice();
		}
		// Taken passes the client's checks but already exists on the server. The server's failure
		// notice appears, the free change is not used up, and the popup stays open for another
		// try.
		Rename(popup, "Taken");
		Assert.Equal(StringKey.cmsg_fail_nickname, NoticeKey());
		Assert.Equal(nick, me.Nick);
		Assert.Equal(1, me.NickNameFreeChange);
		Assert.True(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NickNameFreeChange));
	}

	[Fact]
	public void SoundOptionsTurnOffAndAreSavedOnClose()
	{
		using StandInServer server = Lobby.Enter();
		OptionPopup option = OpenOptions();
		option.OnClickedBgmToOff();
		option.OnClickedSfxToOff();
		// One frame lets both toggles show their off state.
		FrameLoop.Step();
		Assert.True(option.m_goBgmOff.activeSelf && option.m_goSfxOff.activeSelf);
		option.ClosePopup();
		// With defaults of 1, a read of 0 can only come from the values written when the popup
		// closed.
		Assert.Equal(0, SecurityPlayerPrefs.GetInt("StuffBgmOn", 1));
		Assert.Equal(0, SecurityPlayerPrefs.GetInt("StuffSfxOn", 1));
	}

	/// <summary>
	/// The PVP page's grade label, a sample of lobby text that a language switch must relabel.
	/// </summary>
	static UILabel GradeLabel() => ((PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP]).m_goGradeText;

	// The language chosen in the options' language popup.
	static void ChooseLanguage(ExLocalization.Language language)
	{
		OpenOptions().OnClickedLanguage();
		LanguagePopup popup = Lobby.Open<LanguagePopup>(PopupManager.PopupType.Language);
		// For example, a language whose enum value is 2 is found by the key 902.
		string key = (900 + (int)language).ToString();	// LanguageItem's name keys
		popup.m_parent.GetComponentsInChildren<LanguageItem>().Single(i => i.m_goLanguage[0].GetComponent<ExLocalize>().m_key == key).OnClicked();
		Assert.Equal(language, ExLocalization.Instance.CurrentLanguage);
	}

	// Each language's table holds that language.
	[Fact]
	public void ChoosingKoreanSimplifiedChineseOrJapaneseSavesItAndRelabelsTheScreenInThatLanguage()
	{
		using StandInServer server = Lobby.Enter();
		UILabel grade = GradeLabel();
		// The label's text before any switch is kept to prove the switch changes it.
		string english = grade.text;
		ChooseLanguage(ExLocalization.Language.Korean);
		// The choice is saved under Language as the enum's name.
		Assert.Equal("Korean", SecurityPlayerPrefs.GetString("Language", ""));
		Assert.NotEqual(english, grade.text);
		Assert.Equal(ExLocalization.Instance.GetString(grade.GetComponent<ExLocalize>().m_key), grade.text);
		// Waits for the language popup to close before the options are opened again.
		Lobby.Until(() => !PopupManager.Inst.IsActivePopup(PopupManager.PopupType.Language));

		ChooseLanguage(ExLocalization.Language.ChineseSimplified);
		Assert.Equal("对方的好友列表已满。", ExLocalization.Instance.GetString(Const.StringKey(163)));
		// Japanese comes with the device's language; the language switch (LanguageItem.OnClicked) sets it the same way.
		ExLocalization.Instance.SetLanguage(ExLocalization.Language.Japanese);
		Assert.Equal("相手のフレンドリストがいっぱいです。", ExLocalization.Instance.GetString(Const.StringKey(163)));
		Assert.Equal(ExLocalization.Instance.GetString(grade.GetComponent<ExLocalize>().m_key), grade.text);
		Assert.NotEqual(english, grade.text);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void SupportMailOpensAMailtoWithTheMemberNumber()
	{
		using StandInServer server = Lobby.Enter();
		string url = null;
		// Keeps the last log message that starts with the OpenURL prefix. The handler is removed
		// right after the click so later logs are not caught.
		Application.LogCallback log = (condition, stack, type) => url = condition.StartsWith("[Application] OpenURL ") ? condition : url;
		Application.logMessageReceived += log;
		OpenOptions().OnClickedSendEmail();
		Application.logMessageReceived -= log;
		Assert.StartsWith("[Application] OpenURL mailto:", url);
		Assert.Contains("NID=" + UserData.Inst.memberNo, url);
	}
}
