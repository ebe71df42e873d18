/// <summary>
/// Shows the attendance popup: event period labels, a calendar of AttendItem slots laid out as up
/// to WeekMax weeks of WeekDay days, the claim button state, and a countdown to the next UTC day.
/// Init fills the date labels from today's CSVAttendDate, builds the slots only once, gives each
/// slot its reward row, and then calls UpdateUI. LateUpdate keeps the button state and countdown
/// current. Slots call OnRewardIdx, which rechecks the claim rule and starts UserData's
/// save-and-request coroutine.
/// </summary>
public class AttendPopup : Popup
{
	//--------------------------------------------------------------------
	// Valuable
	//--------------------------------------------------------------------
	//
	
	// inspector
	public UnityEngine.GameObject						m_goRewardEnable;
	public UnityEngine.GameObject						m_goRewardDisable;
	public UILabel[]									m_goDate;
	public UILabel										m_goNextDateTime;
	// item
	private const int									WeekMax = 4;
	private const int									WeekDay = 7;
	/// <summary>
	/// The last day of each week (day 6 within the week) uses the special prefab and parent instead
	/// of the normal grid.
	/// </summary>
	private const int									SpecialItemIdx = WeekDay - 1;
	public UIGrid[]										m_parentAttendNormal;
	public UnityEngine.GameObject[]						m_parentAttendSpecial;
	public UnityEngine.GameObject						m_prefabAttendNormalItem;
	public UnityEngine.GameObject						m_prefabAttendSpecialItem;
	// for debug
	public UnityEngine.GameObject						m_goGetSkillCardTest;
	public UnityEngine.GameObject						m_goResetAttendTest;
	public UnityEngine.GameObject						m_goUpdateAttendTest;
	// CallTime

	private System.Collections.Generic.List<AttendItem>	m_attendList = new System.Collections.Generic.List<AttendItem>();

	//--------------------------------------------------------------------
	// Func
	//--------------------------------------------------------------------
	//

	public override void	Awake()
	{
		base.Awake ();

		// Parents are indexed by week (idx / 7), so four of each cover slot indexes 0 to 27.
		if (WeekMax != m_parentAttendNormal.Length)
			UnityEngine.Debug.LogError (string.Format("[AttendPopup] Error m_parentAttendNormal.Length != WeekMax({0}/{1})",
			                                          m_parentAttendNormal.Length,
			                                          WeekMax));
		if (WeekMax != m_parentAttendSpecial.Length)
			UnityEngine.Debug.LogError (string.Format("[AttendPopup] Error m_parentAttendSpecial.Length != WeekMax({0}/{1})",
			                                          m_parentAttendSpecial.Length,
			                                          WeekMax));

		// destroy all test object
		NGUITools.DestroyImmediate (m_goGetSkillCardTest);
		NGUITools.DestroyImmediate (m_goResetAttendTest);
		NGUITools.DestroyImmediate (m_goUpdateAttendTest);
	}
	
	public override void Init(int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);

		// set default UI
		CSVAttendDate	attendDate = CSVManager.Inst.GetAttendDateToday ();
		if (null != attendDate)
		{
			// set - start
			int			startYear = attendDate.startDate / 10000;
			// The date is packed as an integer: dividing by 10000 gives the leading digits, / 100
			// % 100 the middle two, and % 100 the last two.
			int			startMonth = attendDate.startDate / 100 % 100;
			int			startDay = attendDate.startDate % 100;
			// set - end
			int			endYear = attendDate.endDate / 10000;
			int			endMonth = attendDate.endDate / 100 % 100;
			int			endDay = attendDate.endDate % 100;
			// Every date label receives the same six values.
			for (int i = 0; i < m_goDate.Length; i++)
				m_goDate[i].SetParam(startYear, startMonth, startDay, endYear, endMonth, endDay);
		}

		System.Collections.Generic.List<CSVAttendReward>	rewardDate = CSVManager.Inst.GetAttendRewardToday ();
		if (null != rewardDate)
		{
			// Instance
			if (m_attendList.Count == 0)
			{
				// Slots are built only on the first open. Later opens reuse them and re-Init each
				// one with today's rows.
				LoadAttendItem (rewardDate.Count);
			}

			// allocate
			for (int i = 0; i < rewardDate.Count; i++)
			{
				m_attendList[i].Init (rewardDate[i], this);
			}

			// check reposition
			for (int i = 0; i < m_parentAttendNormal.Length; i++)
				m_parentAttendNormal[i].Reposition ();
		}

		UpdateUI ();
	}

	/// <summary>
	/// Destroys any existing slots before building count new ones.
	/// </summary>
	private void	LoadAttendItem (int count)
	{
		// destroy last item
		for (int i = 0; i < m_attendList.Count; i++)
		{
			NGUITools.DestroyImmediate(m_attendList[i].gameObject);
		}

		m_attendList.Clear();


		// ---
		// instance
		// ---
		for (int idx = 0; idx < count; idx++)
		{
			// Example: idx 9 gives week 1, day 2, so a normal item under grid 1. idx 13 gives week
			// 1, day 6, so a special item under special parent 1.
			int				weekDepth = idx / WeekDay;
			int				dayDepth = idx % WeekDay;

			UnityEngine.GameObject		itemObj;
			if (SpecialItemIdx != dayDepth)
				itemObj = NGUITools.AddChild (m_parentAttendNormal[weekDepth].gameObject, m_prefabAttendNormalItem);
			else
				itemObj = NGUITools.AddChild (m_parentAttendSpecial[weekDepth].gameObject, m_prefabAttendSpecialItem);

			m_attendList.Add (itemObj.GetComponent<AttendItem>());
		}
	}

	private void	LateUpdate ()
	{
		UpdateUI ();
	}

	private void				UpdateUI ()
	{
		// button enable
		bool	isEnable = true == UserData.Inst.userEvent.IsEnableAttendReward ();
		m_goRewardEnable.SetActive (isEnable);
		m_goRewardDisable.SetActive (false == UserData.Inst.userEvent.IsEnableAttendReward ());

		// set Time
		int		leftSecond = Help.GetTomorrowLeftTimeUtc ();
		// leftSecond 3725 gives 1 hour, 2 minutes, and 5 in the third value.
		int		leftHour = leftSecond / 60 / 60;
		int		leftMinute = leftSecond / 60 % 60;
		int		leftMillisecond = leftSecond % 60;
		m_goNextDateTime.SetParam(leftHour, leftMinute, leftMillisecond);
	}
	
	/// <summary>
	/// After the check, rewardCount equals idx, so that value is what gets sent. No callback is
	/// passed; slots and the button pick up the new attend data through their LateUpdate polling.
	/// </summary>
	public void			OnRewardIdx (int idx)
	{
		// get data
		AttendData 		attendData = UserData.Inst.userEvent.attendData;
		
		// get today date & time
		int				todayDate = Help.GetTodayDateUtc();
		
		// check vaild
		if (attendData.lastDate >= todayDate || attendData.rewardCount != idx)
			return ;

		// Req Reward
		StartCoroutine (UserData.Inst.SaveUserDataAndReqAttendReward (UserData.Inst.userEvent.attendData.rewardCount, null));
	}
}
