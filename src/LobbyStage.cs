/*
 * Drives the lobby: it picks the page to show, switches pages together with PageMenu and PageList,
 * and runs per-frame background work. OnEnable chooses a start page, and Init applies it one frame
 * later. LateUpdate saves the action log every few seconds and plays the login-to-lobby animation
 * from two timestamps. It also offers at most one automatic popup per frame, refreshes the
 * currency labels and shows queued friendly match requests one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one incoming friendly match request: the requesting friend's id and the proposed slot
/// type, both fixed at construction.
/// </summary>
internal class FriendlyMatchInfo
{
	private int m_fromNid;
	private GameSlotType.SlotType m_slotType;

	public FriendlyMatchInfo(int fromNid, GameSlotType.SlotType slotType)
	{
		m_fromNid = fromNid;
		m_slotType = slotType;
	}

	public int fromNid { get { return m_fromNid; } }
	public GameSlotType.SlotType slotType { get { return m_slotType; } }
}

public class LobbyStage : MonoBehaviour
{
	/// <summary>
	/// PageList uses these values as prefab indices and, offset by the first shown page, as list
	/// indices, so their order must match the prefab array. None means no page.
	/// </summary>
	public enum Page
	{
		None = -1,
		Shop = 0,
		Skill,
		PVP,
		Stage,
		Rank,
		Tutorial,
		Max
	}

	private static LobbyStage m_inst = null;

	/// <summary>
	/// Static and filled only once, so its contents outlast a single lobby instance. PageList reads
	/// it to decide which pages to build.
	/// </summary>
	private static List<Page> m_showPageList = new List<Page>();

	public PageList m_pageList;
	public PageMenu m_pageMenu;

	public TweenController m_goAniLobbyFromLogin; // 처음 켜질때 로그인에서 넘어온 애니
	public const float AniLobbyFromLoginTimeWait = 0.8f;
	private const float AniLobbyFromLoginTimeDuration = 2; // Tween 설정의 1/2. 실제 Play 설정의 Speed는 2배이다.
	/// <summary>
	/// Both timestamps are Time.time seconds, and zero means not armed. LateUpdate acts once
	/// Time.time passes a positive value, then resets it to zero.
	/// </summary>
	private float m_aniLobbyFromLoginEndTime = 0f;
	private float m_aniLobbyFromLoginStartTime = 0f;

	private bool m_showRatingPopup = false;

	public GameObject m_goTopBottomShadow;
	public UILabel m_goUserCash;
	public UILabel m_goUserCoin;

	/// <summary>
	/// The request now shown and awaiting an answer. While it is set, nothing more is taken from
	/// the queue below, which is kept oldest first.
	/// </summary>
	private FriendlyMatchInfo m_currFriendlyMatchInfo = null;
	private List<FriendlyMatchInfo> m_friendlyMatchInfo = new List<FriendlyMatchInfo>(); // 친선경기 왔음

	public GameObject m_goMenuIsNew;

	private Page m_currentPage = Page.None;
	private Page m_showPage = Page.None;

	public TweenController m_goTweenPageTransition;
	/// <summary>
	/// Both coroutines, here and in PageList, switch the page after half of this time, so with 0.42
	/// the switch comes at about 0.21 seconds.
	/// </summary>
	public static float TransitionDuration = 0.42000002f;
	private bool m_isPlayingTransition = false;

	public static LobbyStage Inst
	{
		get
		{
			if (m_inst == null)
			{
				m_inst = StageManager.Inst.lobbyStage;
			}
			return m_inst;
		}
	}

	public PageList pageList { get { return m_pageList; } }
	public PageMenu pageMenu { get { return m_pageMenu; } }

	public Page showPage { set { m_showPage = value; } }

	public bool showRatingPopup { get { return m_showRatingPopup; } set { m_showRatingPopup = value; } }

	public static List<Page> showPageList { get { return m_showPageList; } }

	/// <summary>
	/// Only in the lobby stage, and only when no page was requested, is the current page reset to
	/// None. That reset keeps SetPage from skipping the start page as already shown.
	/// </summary>
	private void OnEnable()
	{
		if (StageManager.Inst.currStage == StageManager.StageType.Lobby)
		{
			if (m_showPage == Page.None)
			{
				m_currentPage = Page.None; // 일단 로비에 들어왔으니 초기화
				m_showPage = (UserData.Inst.@dynamic.isTutorial == true) ? Page.Tutorial : Page.PVP;
			}
		}

		// Deactivating the object stops its coroutines, so a cut-off transition could leave the
		// overlay visible and SetPage blocked. Both are reset here.
		m_goTweenPageTransition.gameObject.SetActive(false);
		m_isPlayingTransition = false;

		StartCoroutine("Init");
	}

	private void LateUpdate()
	{
		// Seconds since the last action log. Example: a log at 100 and now at 111 gives 11, which
		// exceeds 10 and sends; at 110 nothing is sent.
		int salt = Help.GetUnixTimeNow() - UserData.Inst.userStuff.actionLogTime;
		if (salt > 10) // 10초가 지나면 타이머에 통신
		{
			UserData.Inst.userStuff.actionLogTime = Help.GetUnixTimeNow();
			UserData.Inst.userStuff.Save();
			UserData.Inst.SaveServerActionLog();
		}

		// 로그인 애니
		// 처음 켜질때 로그인에서 넘어온 애니
		if (m_aniLobbyFromLoginStartTime > 0)
		{
			// Once the armed start time passes, the tween plays and the end deadline becomes now
			// plus its playing time.
			if (Time.time > m_aniLobbyFromLoginStartTime)
			{
				m_goAniLobbyFromLogin.SetTweenOpenAnimDuration(AniLobbyFromLoginTimeDuration);
				m_goAniLobbyFromLogin.PlayTweenOpenAnim();

				m_aniLobbyFromLoginEndTime = Time.time + m_goAniLobbyFromLogin.GetPlayingTimeOpenAnim();
				m_aniLobbyFromLoginStartTime = 0;
			}
		}

		if (m_aniLobbyFromLoginEndTime > 0)
		{
			if (Time.time > m_aniLobbyFromLoginEndTime)
			{
				m_aniLobbyFromLoginEndTime = 0;
				m_goAniLobbyFromLogin.SetEndOpenAnim();
			}
		}

		// 각 종류의 Popup 확인 순서가 중요하다
		if (PagePVP.Inst.isPlayingLobbyFromLogin == false)
		{
			if (PopupManager.Inst.isPopupEmpty == true)  //  다른 팝업 및 상점 이동 조건이 만족되지 않을때
			{
				if (FadeInOutManager.Inst.isPlayingFadeIn == false)
				{
					// This else-if chain adds at most one popup per frame, in priority order.
					// Because the chain needs an empty popup stack, each later popup waits until
					// the previous one closes.
					if (m_currentPage == Page.PVP &&
						UserData.Inst.pvp.IsShowGradeChange() == true)//  등급 변경이 있으면 팝업
					{
						PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.EloGradeChange, null));
					}
					else if (UserData.Inst.userStuff.noticeList.Count > 0)
					{
						// The notice leaves the queue even during the tutorial, where it is
						// dropped without being shown.
						string notice = UserData.Inst.userStuff.PopNotice();
						if (notice != string.Empty && (UserData.Inst.dynamic.isTutorial == false))
						{
							PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, notice, null);
						}
					}
					else if (m_currentPage == Page.PVP && UserData.Inst.userStuff.showAttendPopup == false)
					{
						// The flag is set before the reward check, so this branch runs once while
						// the flag stays set, whether or not a popup appears. The quest and
						// package branches work the same way.
						UserData.Inst.userStuff.showAttendPopup = true;
						if (UserData.Inst.userEvent.IsEnableAttendReward() == true)
						{
							PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.AttendPopup, null));
						}
					}
					else if (m_currentPage == Page.PVP && UserData.Inst.userStuff.showQuestPopup == false)
					{
						UserData.Inst.userStuff.showQuestPopup = true;
						if (UserData.Inst.userEvent.IsPlayingQuest() == true)
						{
							PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.Quest, null));
						}
					}
					else if (m_currentPage == Page.PVP && UserData.Inst.userStuff.showPackage == false && Content.isEnablePackageShop == true)
					{
						UserData.Inst.userStuff.showPackage = true;
						// The package popup is offered only if it was not dismissed for today and
						// at least one of the two sale bits is still clear.
						if (UserData.Inst.userStuff.ignorePackageToday < Help.GetTodayDateUtc())
						{
							if ((UserData.Inst.dynamic.salePurchased & (1 << 0)) == 0			// 아직 전에 3경기 구매물품을 구매하지 않았고
								 || (UserData.Inst.dynamic.salePurchased & (1 << 1)) == 0)		// 전에 승리시 지급 상품을 구매하지 않았으면
							{
								PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.PremiumPackage, null));
							}
						}
					}
					else if (m_currentPage == Page.PVP && Inst.showRatingPopup == true && Content.isEnableRating == true &&
							NetworkManager.Inst.MarketURL != string.Empty)
					{
						Inst.showRatingPopup = false;

						if (UserData.Inst.IsEnableRatingPopup() == true)
						{
							UserData.Inst.ShowRatingPopup();
						}
					}
				}
			}
		}

		// cash와 코인 처리. 레이블의 수치 변경은 op에서 스무딩처리되므로 여기선 param만 연결
		m_goUserCoin.SetParam(UserData.Inst.coin);
		m_goUserCash.SetParam(UserData.Inst.cash);

		UpdateFriendlyMatch();

		UpdateMenuIsNew();
	}

	private void Update()
	{
		if (Const.Inst.reloadCSV == true)
		{
			Const.Inst.reloadCSV = false;
			StartCoroutine("Reload");
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape is ignored in the tutorial. Otherwise it closes the top popup, or else lets
			// the current page handle it, or else asks whether to quit.
			if (UserData.Inst.dynamic.isTutorial == true)
			{
				return;
			}
			if (PopupManager.Inst.TryClosePopupAtLast() == false)
			{
				if (m_pageList.currPage.IsEnableKeyDownEscape() == true)
				{
					m_pageList.currPage.SetKeyDownEscape();
				}
				else
				{
					PopupManager.Inst.AddNoticeSimple(Notice.Type.YesNo, Const.StringKey(67), OnCallbackEscape, false);
				}
			}
		}
	}

	public static void OnCallbackEscape(int ret)
	{
		if (ret == (int)Notice.ReturnNotice.Yes)
		{
			UserData.Inst.Save();
			Application.Quit();
		}
	}

	private IEnumerator Init()
	{
		yield return null;

		if (m_showPage != Page.None)
		{
			SetPage(m_showPage, false);
			m_showPage = Page.None;
		}

		// Clears the friendly match queue, so requests queued before this point are discarded.
		InitFriendlyMatch();

		UpdateTutorialStep();
		
		QuestNavigationManager.Inst.SetBeforeQuestCount();
	}

	private void InitFriendlyMatch()
	{
		m_friendlyMatchInfo.Clear();
		m_currFriendlyMatchInfo = null;
	}

	private IEnumerator Reload()
	{
		CSVManager.Inst.Load();
		UserData.Inst.Save();

		LoadPageList();

		yield return null;

		SetPage((UserData.Inst.@dynamic.isTutorial == true) ? Page.Tutorial : Page.PVP, false);
	}

	public void LoadPageList()
	{
		InitShowPageList();

		m_pageMenu.Init();
		m_pageList.Reload();
	}

	private void InitShowPageList()
	{
		if (m_showPageList.Count == 0)
		{
			m_showPageList.Add(Page.Shop);
			m_showPageList.Add(Page.Skill);
			m_showPageList.Add(Page.PVP);
			m_showPageList.Add(Page.Stage);
			m_showPageList.Add(Page.Rank);
			m_showPageList.Add(Page.Tutorial);
		}
	}

	public void SetPage(Page page, bool showTransition = true)
	{
		bool isExist = false;
		// The request is dropped when the page is not shown, a transition is running or the page
		// is already current.
		for (int i = 0; i < showPageList.Count; i++)
		{
			if (page == showPageList[i])
			{
				isExist = true;
			}
		}

		if (isExist == false)
		{
			return;
		}

		if (m_isPlayingTransition == true)
		{
			return;
		}

		if (m_currentPage == page)
		{
			return;
		}

		if (showTransition == true)
		{
			StartCoroutine("CoShowPageTransition", page);
		}
		else
		{
			// Without a transition everything switches at once. The top and bottom shadow appears
			// on every page except PVP.
			m_goTweenPageTransition.gameObject.SetActive(false);
			m_goTopBottomShadow.SetActive(page != Page.PVP);
			m_currentPage = page;
			m_pageMenu.SetPage(page, false);
			m_pageList.SetPage(page, false);
		}
	}

	private IEnumerator CoShowPageTransition(Page page)
	{
		m_isPlayingTransition = true;

		if (m_currentPage != Page.None && m_currentPage != page)
		{
			SoundManager.Inst.PlaySfx(Const.SoundType.PageChange);
		}
		m_pageMenu.SetPage(page, true);
		// PageList waits half the duration before jumping. Its jump and the m_currentPage and
		// shadow updates below therefore all land at the midpoint, under the overlay.
		m_pageList.SetPage(page, true);
		m_goTweenPageTransition.gameObject.SetActive(true);
		m_goTweenPageTransition.PlayTweenOpenAnim();
		yield return new WaitForSeconds(TransitionDuration / 2);

		m_goTopBottomShadow.SetActive(page != Page.PVP);
		m_currentPage = page;
		yield return new WaitForSeconds(TransitionDuration / 2);
		m_goTweenPageTransition.gameObject.SetActive(false);
		m_isPlayingTransition = false;
	}

	/// <summary>
	/// PageList calls this when a swipe centres a new page. It updates the current page and the
	/// menu but not PageList, which already shows that page.
	/// </summary>
	public void SetPageByPageListScroll(Page page)
	{
		if (m_currentPage != Page.None && m_currentPage != page)
		{
			SoundManager.Inst.PlaySfx(Const.SoundType.PageChange);
		}
		m_currentPage = page;
		m_pageMenu.SetPage(page, false);
	}

	/// <summary>
	/// 스테이지 모드 1스테이지 시작부터 n스테이지 까지 시작 하기
	/// </summary>
	/// <param name="stageNum"></param>
	public void DoPlayStage(int stageNum)
	{
		GameStage.Inst.isPVPAI = false;
		UserData.Inst.lastStageNum = stageNum;
		UserData.Inst.Save();

		GameMode mode = GameMode.Stage;
		int mySlotIndex = 0; // 내유저 슬롯 인덱스
		int myControlId = -1;//  내 컨트롤 아이디 
		GameSlotType.SlotType slotType = GameSlotType.SlotType.FFA1; //  게임 진행 타입 

		string[] nations = new string[4];
		string[] reigons = new string[4];
		GameUserInfo[] users = new GameUserInfo[4];

		// Builds four slots. Slot 0 is the player, with the id and level of each of the three
		// skill slots, and the other slots get only their index.
		for (int i = 0; i < 4; i++)
		{
			if (i == mySlotIndex)
			{
				int teamIdx = (int)NetworkState.NPC;
				int[] skill = new int[3];
				int[] level = new int[3];

				for (int j = 0; j < 3; j++)
				{
					SkillData data = UserData.Inst.GetSkillSlotSkillData(j);
					skill[j] = data.skillId;
					level[j] = data.level;
				}
				users[i] = new GameUserInfo(i, UserData.Inst.memberNo, teamIdx, true, UserData.Inst.nickName, UserData.Inst.countryCode, UserData.Inst.eloNum, skill, level);
			}
			else
			{
				users[i] = new GameUserInfo(i);
			}
		}

		GameStrategy strategy = GameStage.Inst.InitMode(mode, slotType); // 스테이지 모드
		strategy.Load(new GameLoad(mode, stageNum, mySlotIndex, slotType, myControlId, users));
	}

	public bool IsLoadingComplete()
	{
		for (int i = 0; i < m_pageList.pageList.Count; ++i)
		{
			if (m_pageList.pageList[i].IsLoadingComplete() == false)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Arms the lobby animation to start delay seconds from now and sets it to its start state. The
	/// casts rely on the page with that value being a PagePVP or a PageTutorial.
	/// </summary>
	public void InitLobbyFromLogin(float delay)
	{
		m_aniLobbyFromLoginStartTime = Time.time + delay;
		m_goAniLobbyFromLogin.SetStartOpenAni();

		// 로비 시작 페이지 애니 
		Page page = UserData.Inst.dynamic.isTutorial == true ? Page.Tutorial : Page.PVP;
		for (int i = 0; i < m_pageList.pageList.Count; ++i)
		{
			if (page == Page.PVP && m_pageList.pageList[i].page == page)
			{
				((PagePVP)m_pageList.pageList[i]).PlayAniLobbyFromLogin();
			}
			else if(page == Page.Tutorial && m_pageList.pageList[i].page == page)
			{
				((PageTutorial)m_pageList.pageList[i]).PlayAniLobbyFromLogin();
			}
		}
	}

	public void InitLobbyFromLoginNoAni()
	{
		m_goAniLobbyFromLogin.SetEndOpenAnim();

		// 로비 시작 페이지 
		Page page = (UserData.Inst.dynamic.isTutorial == true) ? Page.Tutorial : Page.PVP;
		for (int i = 0; i < m_pageList.pageList.Count; ++i)
		{
			if (page == Page.PVP && m_pageList.pageList[i].page == page)
			{
				((PagePVP)m_pageList.pageList[i]).InitLobbyFromLoginNoAni();
			}
			else if (page == Page.Tutorial && m_pageList.pageList[i].page == page)
			{
				((PageTutorial)m_pageList.pageList[i]).InitLobbyFromLoginNoAni();
			}
		}
	}

	public void UpdateTutorialStep()
	{
		m_pageMenu.UpdateTutorialStep();
		m_pageList.UpdateTutorialStep();
	}

	private void UpdateFriendlyMatch()
	{
		// A request is shown only when no popup is open, or only the lobby menu is open, or
		// exactly two are open: the lobby menu plus a friend popup.
		if (m_currFriendlyMatchInfo != null)
		{
			return;
		}

		if (m_friendlyMatchInfo.Count == 0)
		{
			return;
		}

		bool enable = false;
		if (PopupManager.Inst.isPopupEmpty == true)
		{
			enable = true;
		}
		else
		{
			if (PopupManager.Inst.activePopupCount == 1 &&
				PopupManager.Inst.IsActivePopup(PopupManager.PopupType.LobbyMenu) == true)
			{
				enable = true;
			}
			else if (PopupManager.Inst.activePopupCount == 2 && PopupManager.Inst.IsActivePopup(PopupManager.PopupType.LobbyMenu) == true)
			{
				if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.Friend) == true ||
						PopupManager.Inst.IsActivePopup(PopupManager.PopupType.FriendFrienlyMatch) == true)
				{
					enable = true;
				}
			}
		}

		if (enable == false)
		{
			return;
		}

		// The oldest request is dequeued. If its sender is no longer a friend, it is dropped and
		// the next request waits for a later frame.
		m_currFriendlyMatchInfo = m_friendlyMatchInfo[0];
		m_friendlyMatchInfo.RemoveAt(0);

		FriendInfo friendInfo;
		if (UserData.Inst.friend.friendList.TryGetValue(m_currFriendlyMatchInfo.fromNid, out friendInfo) == false)
		{
			m_currFriendlyMatchInfo = null;
			return;
		}

		string fromFormat = (m_currFriendlyMatchInfo.slotType == GameSlotType.SlotType.Team4) ? Const.StringKey(169) : Const.StringKey(164);
		string nickname = friendInfo.nickName;
		string tempfromNid = string.Format(ExLocalization.Instance.GetString(fromFormat), nickname);

		PopupManager.Inst.AddNoticeSimpleText(Notice.Type.YesNo, tempfromNid, this.OnCallbackFriendlyMatch);
	}

	public void OnCallbackFriendlyMatch(int ret)
	{
		if (ret == (int)Notice.ReturnNotice.Yes)
		{
			// Accepting declines every other queued request first, then opens the matching popup
			// and sends the acceptance.
			for (int i = 0; i < m_friendlyMatchInfo.Count; ++i)
			{
				GameServerManager.Inst.SendResFriendlyMatchPacket(m_friendlyMatchInfo[i].fromNid, false);
			}
			m_friendlyMatchInfo.Clear();

			if (m_currFriendlyMatchInfo != null)
			{
				PopupManager.Inst.AddPopup(new PVPFriendlyMatchingParam(PopupManager.PopupType.PvpFriendlyMatching,
												PVPFriendlyMatchingPopup.Step.StartMatching, m_currFriendlyMatchInfo.fromNid, m_currFriendlyMatchInfo.slotType));
				GameServerManager.Inst.SendResFriendlyMatchPacket(m_currFriendlyMatchInfo.fromNid, true);
				m_currFriendlyMatchInfo = null;
			}
		}
		else
		{
			if (m_currFriendlyMatchInfo != null)
			{
				GameServerManager.Inst.SendResFriendlyMatchPacket(m_currFriendlyMatchInfo.fromNid, false);
				m_currFriendlyMatchInfo = null;
			}
		}
	}

	public void AddReqFriendlyMatch(int fromNid, int slotType)
	{
		m_friendlyMatchInfo.Add(new FriendlyMatchInfo(fromNid, (GameSlotType.SlotType)slotType));
	}

	public void AddReqFriendlyMatchCancel(int fromNid)
	{
		// Removes only the first queued entry from that friend and returns. Otherwise it closes
		// the shown Yes/No notice or the matching popup when either belongs to that friend.
		for (int i = 0; i < m_friendlyMatchInfo.Count; ++i)
		{
			if (m_friendlyMatchInfo[i].fromNid == fromNid)
			{
				m_friendlyMatchInfo.RemoveAt(i);
				return;
			}
		}

		if (m_currFriendlyMatchInfo != null &&
			m_currFriendlyMatchInfo.fromNid == fromNid)
		{
			if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.NoticeSimple))
			{
				PopupManager.Inst.ClosePopup(PopupManager.PopupType.NoticeSimple);
			}
		}
		else if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching))
		{
			PVPFriendlyMatchingPopup popup = (PVPFriendlyMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpFriendlyMatching);
			if (popup.friendInfo.nid == fromNid)
			{
				PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
			}
		}
	}

	private void UpdateMenuIsNew()
	{
		bool isNew = false;
		// Checked in order, stopping at the first hit: friend news, today's attendance reward,
		// quest rewards, then achievement rewards. The badge hides only when none of them applies.
		if (UserData.Inst.friend.IsFriendNew() == true || UserData.Inst.friend.HasRequest() == true)
		{
			isNew = true;
			m_goMenuIsNew.SetActive(true);
			return;
		}

		CSVAttendDate attendToday = CSVManager.Inst.GetAttendDateToday();
		if (attendToday != null)
		{
			if (UserData.Inst.userEvent.IsEnableAttendReward() == true)
			{
				isNew = true;
				m_goMenuIsNew.SetActive(true);
				return;
			}
		}

		int enableReward = UserData.Inst.userEvent.GetEnableQuestRewardCount();
		if (enableReward > 0)
		{
			isNew = true;
			m_goMenuIsNew.SetActive(true);
			return;
		}

		foreach (KeyValuePair<Const.AchievementType, AchievementData> pair in UserData.Inst.userEvent.achievementData)
		{
			if (pair.Value.isEnableReward == true)
			{
				isNew = true;
				m_goMenuIsNew.SetActive(true);
				return;
			}
		}

		if (isNew == false)
		{
			m_goMenuIsNew.SetActive(false);
		}
	}
}
