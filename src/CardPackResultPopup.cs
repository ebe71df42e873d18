/// <summary>
/// Plays the card pack reveal in three states, each with its own root object in m_goState. Open
/// runs the pack animation for StateTimeOpen seconds. ShowCard flips cards one at a time. Result
/// lays out all cards by count and shows close or retry buttons. Init reads the
/// CardPackResultParam, prepares both card pools and the buttons, then enters Open. LateUpdate
/// advances the state by elapsed time and by each show card's own state, and OnClickedShowCardOpen
/// and OnClickedSkip let input move it on. Both card pools only grow and hide their unused objects.
/// </summary>
public class CardPackResultPopup : Popup
{
	public enum State
	{
		/// <summary>
		/// m_state starts at None, so UpdateState's switch does nothing before Init.
		/// </summary>
		None = -1,
		Open = 0,
		ShowCard,
		Result,
		/// <summary>
		/// Max is the count of real states and the expected length of m_goState.
		/// </summary>
		Max,
	}
	
	private PageShop									m_pageShop;

	// params
	private CardPackResultParam							m_cardPackResultParam;

	// inspector
	public UnityEngine.GameObject[]						m_goState;
	private State										m_state = State.None;
	/// <summary>
	/// Time.time of the last SetState; Open measures its duration from this value.
	/// </summary>
	private float										m_stateSetTime;
	//
	private const float									StateTimeOpen = 1.5f;

	// inspector - open
	public TweenAlpha									m_goTweenSkip;
	public UnityEngine.Animator							m_goAniOpen;
	public UISprite										m_goAniPackIcon;
	//
	public UnityEngine.GameObject						m_parentCardPackShowCard;
	public UnityEngine.GameObject						m_prefabCardPackShowCard;
	private System.Collections.Generic.List<SkillCardPackShowCard> m_showCardList = new System.Collections.Generic.List<SkillCardPackShowCard>();
	/// <summary>
	/// Stays -1 until ShowCard starts, and OnClickedShowCardOpen ignores clicks while it is
	/// negative.
	/// </summary>
	private int											m_showCardIdx = -1;

	// inspector - result
	private const float									ResultListShowDelay = 0.15f;
	public UnityEngine.GameObject						m_parentCardPackResult;
	public UnityEngine.GameObject						m_prefabCardPackResult;
	public TweenController								m_goTweenResultUI;
	//
	public UILabel										m_goCardPackCashPrice;
	public UILabel[] 									m_goCardPackCoinPrice;
	//
	public UnityEngine.GameObject						m_goCloseAndRetry;
	public UnityEngine.GameObject						m_goCloseOnly;
	public UnityEngine.GameObject						m_goCardPackCash;
	public UnityEngine.GameObject						m_goCardPackCoin;
	public UnityEngine.GameObject						m_goCardPackCoinDisable;
	//
	public UnityEngine.GameObject						m_goButtons;
	public UnityEngine.Vector3							m_posButtonsLine01;
	public UnityEngine.Vector3							m_posButtonsLine02;
	//
	private System.Collections.Generic.List<SkillCardPackResult> m_resultList = new System.Collections.Generic.List<SkillCardPackResult>();
	//
	public const int 									CardMax = 6;
	private const int									CardMaxAtLine = 3;
	private const int									CardPosWidth = 350;
	private const int									CardPosY00 = 0;
	private const int									CardPosY01 = 272;
	private const int									CardPosY02 = -287;
	
	/// <summary>
	/// Rows are indexed by card count minus one, and columns by card index. Zero entries are never
	/// read. Up to 3 cards sit on one line at y 0, spaced 350 apart and centred. 4 to 6 cards use a
	/// top line at 272 and a bottom line at -287. Example with 5 cards: cards 0 and 1 at x -175 and
	/// 175 on top; cards 2, 3 and 4 at -350, 0 and 350 below. The list must therefore hold between
	/// 1 and 6 cards.
	/// </summary>
	private UnityEngine.Vector3[,]						PosCardResult = new UnityEngine.Vector3[CardMax, CardMax]
	{
		// 1列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth * 0, CardPosY00, 0.0f),
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
		},
		// 2列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth * -0.5f, CardPosY00, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.5f, CardPosY00, 0.0f),
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
		},
		// 3列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth * -1.0f, CardPosY00, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY00, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  1.0f, CardPosY00, 0.0f),
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
		},
		// 4列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth * -1.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  1.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
		},
		// 5列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth * -0.5f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.5f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth * -1.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  1.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), // test - not use
		},
		// 6列
		{
			// x, y, z
			new UnityEngine.Vector3(CardPosWidth * -1.0f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  1.0f, CardPosY01, 0.0f),
			new UnityEngine.Vector3(CardPosWidth * -1.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  0.0f, CardPosY02, 0.0f),
			new UnityEngine.Vector3(CardPosWidth *  1.0f, CardPosY02, 0.0f),
		},
	};

	public override void		Awake()
	{
		base.Awake ();

		// just in case
		if (m_goState.Length != (int)State.Max)
			UnityEngine.Debug.LogError(
				string.Format("[CardPackResult] Error m_goState.Length != (int)State.Max {0}/{1}",
				              m_goState.Length,
				              (int)State.Max));
		
		// just in case
		if (Const.SkillPackIconName.Length != (int)Const.SkillPackIcon.Max)
			UnityEngine.Debug.LogError(
				string.Format("[CardPackResult] Error Const.SkillPackIconName.Length != (int)Const.SkillPackIcon.Max {0}/{1}",
				              Const.SkillPackIconName.Length,
				              (int)Const.SkillPackIcon.Max));
	}
	
	public override void		Init(int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);

		// Casting any other PopupParam type throws InvalidCastException.
		m_cardPackResultParam = (CardPackResultParam)param;
		m_pageShop = m_cardPackResultParam.pageShop;

		InitOpen ();
		InitShowCard ();
		InitResult ();

		SetState (State.Open);
	}

	private void				InitOpen ()
	{
		m_goAniPackIcon.spriteName = Const.SkillPackIconName[(int)m_cardPackResultParam.iconType];
	}

	private void				InitShowCard ()
	{
		// get info
		System.Collections.Generic.List<CardPackResultData>	list = m_cardPackResultParam.list;
		
		// re-new object
		ResetShowCardList (list.Count);
		
		// set data
		for (int i = 0; i < list.Count; i++)
		{
			// Active
			m_showCardList[i].gameObject.SetActive(true);
			
			// get skill data
			SkillData					skilldata = UserData.Inst.inven.GetSkillData(list[i].csv.skillType);

			// set data
			m_showCardList[i].Init(list[i], skilldata, i, list.Count);
		}
	}
	
	private void				InitResult ()
	{
		// get info
		System.Collections.Generic.List<CardPackResultData>	list = m_cardPackResultParam.list;

		// price
		m_goCardPackCashPrice.SetParam((int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.CardPackCashPrice));
		for (int i= 0; i < m_goCardPackCoinPrice.Length; i++)
			m_goCardPackCoinPrice[i].SetParam (UserData.Inst.GetCardPackCoinPrice ());
		
		// check type
		switch (m_cardPackResultParam.type)
		{
		case Const.SkillPackType.Tutorial01:
		case Const.SkillPackType.Tutorial02:
		case Const.SkillPackType.RewardByQuest:
		case Const.SkillPackType.RewardByStage:
		case Const.SkillPackType.PurchaseByFreePremiumPack:
		case Const.SkillPackType.RewardByAttend:
		case Const.SkillPackType.RewardByGradeUp:
			m_goCloseAndRetry.SetActive(false);
			m_goCloseOnly.SetActive(true);
			break;
		case Const.SkillPackType.PurchaseByCoin:
		{
			m_goCloseAndRetry.SetActive(true);
			m_goCloseOnly.SetActive(false);
			int			cardPackCoinLeft = UserData.Inst.dynamic.cardPackCoinLeftCount;
			m_goCardPackCash.SetActive(false);
			m_goCardPackCoin.SetActive(cardPackCoinLeft != 0);
			m_goCardPackCoinDisable.SetActive(cardPackCoinLeft == 0);
			break;
		}
		case Const.SkillPackType.PurchaseByCash:
			m_goCloseAndRetry.SetActive(true);
			m_goCloseOnly.SetActive(false);
			m_goCardPackCash.SetActive(true);
			m_goCardPackCoin.SetActive(false);
			m_goCardPackCoinDisable.SetActive(false);
			break;
		default:
			UnityEngine.Debug.LogError(
				string.Format("[CardPackResult] Invalid Const.SkillPackType : {0}", m_cardPackResultParam.type));
			break;
		}

		
		// re-new object
		ResetResultList (list.Count);
		
		// Selects the layout row: 1 card uses row 0 and 6 cards use row 5.
		int				lastIdx = list.Count - 1;
		
		// set data
		for (int i = 0; i < list.Count; i++)
		{
			// Active
			m_resultList[i].gameObject.SetActive(true);
			
			// get skill data
			SkillData					skilldata = UserData.Inst.inven.GetSkillData(list[i].csv.skillType);
			
			// set data
			m_resultList[i].Init(list[i], skilldata);
			
			// Normal Pos
			m_resultList[i].transform.localPosition = PosCardResult[lastIdx, i];
		}
		
		// reset button position
		if (list.Count > CardMaxAtLine)
		{
			// 3 line
			m_goButtons.transform.localPosition = m_posButtonsLine02;
		}
		else
		{
			// 2 line
			m_goButtons.transform.localPosition = m_posButtonsLine01;
		}
	}
	
	private void	LateUpdate ()
	{
		UpdateState ();
	}
	
	/// <summary>
	/// The back-button close flag is true only in Result, so it stays false during the animation
	/// states.
	/// </summary>
	private void	UpdateState ()
	{
		// popup
		m_isAndroidBackButtonClose = (State.Result == m_state);
		
		// state
		switch (m_state)
		{
		case State.Open:
			// Returns right after switching so nothing else runs on this frame.
			if (StateTimeOpen <= UnityEngine.Time.time - m_stateSetTime)
			{
				SetState (State.ShowCard);
				return ;
			}
			break;
		case State.ShowCard:
		{
			UpdateShowCard ();
			break;
		}
		case State.Result:
			break;
		}
	}
	
	private void	SetState (State state)
	{
		m_state = state;
		m_stateSetTime = UnityEngine.Time.time;
		
		// Exactly one state root is active after this loop.
		for (int i = 0; i < (int)State.Max; i++)
		{
			m_goState[i].SetActive (i == (int)m_state);
		}
		
		switch (m_state)
		{
		case State.Open:
			m_goAniOpen.gameObject.SetActive (true);
			// Layer -1 with normalized time 0 restarts the clip from its beginning on every open.
			m_goAniOpen.Play ("LobbyAni_shop_cardpack_open", -1, 0.0f);
			SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardPackOpen);

			// reset & play
			m_goTweenSkip.gameObject.SetActive (true);
			// The skip button fades in from 0 to 1 on Open; Result swaps from and to so it fades
			// back out.
			m_goTweenSkip.from = 0.0f;
			m_goTweenSkip.to = 1.0f;
			m_goTweenSkip.enabled = true;
			m_goTweenSkip.ResetToBeginning ();
			break;
		case State.ShowCard:
		{
			// re-set start
			System.Collections.Generic.List<CardPackResultData>	list = m_cardPackResultParam.list;
			// All cards are set to MoveIn at once; UpdateShowCard then advances only the card at
			// m_showCardIdx.
			for (int i = 0; i < list.Count; i++)
			{
				m_showCardList[i].gameObject.SetActive (true);
				m_showCardList[i].SetState (SkillCardPackShowCard.State.MoveIn);
			}
			
			m_showCardIdx = 0;
			break;
		}
		case State.Result:
			// Skip end
			m_goTweenSkip.from = 1.0f;
			m_goTweenSkip.to = 0.0f;
			m_goTweenSkip.enabled = true;
			m_goTweenSkip.ResetToBeginning ();
			m_goAniOpen.gameObject.SetActive (false);
			
			StartCoroutine ("ShowResultUI");			
			break;
		}
	}

	/// <summary>
	/// Gives result card i a delay of 0.15 * i, then waits for the last card's delay before playing
	/// the result UI tween. Example with 4 cards: delays 0, 0.15, 0.30 and 0.45, then a 0.45 s
	/// wait. Max(0, …) keeps the wait at zero for an empty list.
	/// </summary>
	private System.Collections.IEnumerator	ShowResultUI ()
	{
		m_goTweenResultUI.ResetTweenOpenAnim ();

		// start show
		System.Collections.Generic.List<CardPackResultData>	dataList = m_cardPackResultParam.list;
		for (int i = 0; i < dataList.Count; i++)
		{
			// wait
			m_resultList[i].ShowCreate (ResultListShowDelay * i);
		}
		
		yield return new UnityEngine.WaitForSeconds (ResultListShowDelay * UnityEngine.Mathf.Max (0, dataList.Count - 1));
		
		m_goTweenResultUI.enabled = true;
		m_goTweenResultUI.PlayTweenOpenAnim ();
	}

	/// <summary>
	/// Runs each frame in ShowCard and does nothing while the current card is playing. A card goes
	/// MoveIn to MoveCenter to WaitInput, then waits for a click that sets Open, then Open to
	/// MoveOut. When MoveOut finishes, the next card goes straight to MoveCenter and the index
	/// advances. Once the index reaches the count, the state switches to Result.
	/// </summary>
	private void	UpdateShowCard ()
	{
		// check list
		System.Collections.Generic.List<CardPackResultData>	list = m_cardPackResultParam.list;
		if (m_showCardIdx >= list.Count)
		{
			// end state
			SetState (State.Result);
			return ;
		}
		
		// check vaild
		int			currIdx = m_showCardIdx;
		int			nextIdx = m_showCardIdx + 1;
		
		SkillCardPackShowCard	currShowCard = m_showCardList[currIdx];
		// The next card is null when the current card is the last one.
		SkillCardPackShowCard	nextShowCard = nextIdx < list.Count ? m_showCardList[nextIdx] : null;
		
		// check playing
		if (true == currShowCard.isPlaying)
			return ; // don't check now
		
		// state
		switch (currShowCard.state)
		{
		case SkillCardPackShowCard.State.MoveIn:
		{
			currShowCard.SetState(SkillCardPackShowCard.State.MoveCenter);
			break;
		}
		case SkillCardPackShowCard.State.MoveCenter:
		{
			currShowCard.SetState(SkillCardPackShowCard.State.WaitInput);
			break;
		}
		case SkillCardPackShowCard.State.WaitInput:
		{
			break;
		}
		case SkillCardPackShowCard.State.Open:
		{
			currShowCard.SetState(SkillCardPackShowCard.State.MoveOut);
			break;
		}
		case SkillCardPackShowCard.State.MoveOut:
		{
			if (null != nextShowCard)
			{
				nextShowCard.SetState(SkillCardPackShowCard.State.MoveCenter);
			}
			
			m_showCardIdx += 1;
			break;
		}
		}
	}
	
	public void 			OnClickedShowCardOpen ()
	{
		// check list
		System.Collections.Generic.List<CardPackResultData>	list = m_cardPackResultParam.list;
		// Ignores clicks before ShowCard starts (index -1) and after every card has been shown.
		if (m_showCardIdx < 0 || m_showCardIdx >= list.Count)
			return ;
		
		SkillCardPackShowCard	currShowCard = m_showCardList[m_showCardIdx];
		if (SkillCardPackShowCard.State.WaitInput != currShowCard.state)
			return ;

		currShowCard.SetState (SkillCardPackShowCard.State.Open);
		
		// sound
		QuestNavigationManager.Inst.Play (true, true, false, (int)currShowCard.skillData.grade);
	}

	/// <summary>
	/// Example: with 3 pooled cards and count 5, two are added. Pooled objects are never destroyed.
	/// </summary>
	private void			ResetShowCardList (int count)
	{
		// disable all instance
		for (int i = 0; i < m_showCardList.Count; i++)
		{
			m_showCardList[i].gameObject.SetActive(false);
		}
		
		// find more instance
		if (count > m_showCardList.Count)
		{
			// find diff
			for (int i = 0, instanceCount = (count - m_showCardList.Count); i < instanceCount; i++)
			{
				UnityEngine.GameObject		slotObj = NGUITools.AddChild(m_parentCardPackShowCard, m_prefabCardPackShowCard);

				m_showCardList.Add(slotObj.GetComponent <SkillCardPackShowCard>());
			}
		}
	}
	
	public void		OnClickedSkillShowCard ()
	{
		// don't use now.
		SetState (State.Result);
	}

	private void	ResetResultList (int count)
	{
		// disable all instance
		for (int i = 0; i < m_resultList.Count; i++)
		{
			m_resultList[i].gameObject.SetActive(false);
		}
		
		// find more instance
		if (count > m_resultList.Count)
		{
			// find diff
			for (int i = 0, instanceCount = (count - m_resultList.Count); i < instanceCount; i++)
			{
				UnityEngine.GameObject		slotObj = NGUITools.AddChild(m_parentCardPackResult, m_prefabCardPackResult);

				m_resultList.Add(slotObj.GetComponent <SkillCardPackResult>());
			}
		}
	}

	/// <summary>
	/// The popup closes before asking the shop to buy the same kind of pack again. Only the coin
	/// and cash types show the retry button. With no shop page, only the close happens.
	/// </summary>
	public void				OnClickedRetry ()
	{
		ClosePopup ();

		if (null != m_pageShop)
		{
			// type
			switch (m_cardPackResultParam.type)
			{
			case Const.SkillPackType.PurchaseByCoin:
				m_pageShop.OnClickedSkillGachaCoin();
				break;
			case Const.SkillPackType.PurchaseByCash:
				m_pageShop.OnClickedSkillGachaCash();
				break;
			default:
				UnityEngine.Debug.LogError(
					string.Format("[CardPackResult] Invalid Const.SkillPackType : {0}", m_cardPackResultParam.type));
				break;
			}
		}
	}

	/// <summary>
	/// Jumps to Result from Open or ShowCard. When already in Result, the call is ignored so
	/// ShowResultUI is not restarted.
	/// </summary>
	public void				OnClickedSkip()
	{
		if (State.Result != m_state)
		{
			SetState (CardPackResultPopup.State.Result);
			// reset sound
			QuestNavigationManager.Inst.Play (true, true, true, -1);
		}
	}
}
