/// <summary>
/// Shows a scrollable list of achievement rows and handles reward requests made from those rows.
/// Init creates one row per entry in CSVManager's achievement group info, but only while the row
/// list is empty. It then refreshes the row data and resets the scroll position one frame later.
/// UpdateAchievementItem reads each achievement from UserData, sorts the entries, and gives row i
/// the i-th sorted entry, so a row's position follows the sort order rather than the achievement
/// type. GetRewardAchievementItem records the pending type and starts UserData's save-and-request
/// coroutine. OnCallbackReqReward refreshes the rows on success and clears the pending type.
/// </summary>
public class AchievementPopup : Popup
{

	//--------------------------------------------------------------------
	// Valuable
	//--------------------------------------------------------------------
	//

	// Params
	// inspector
	public UIPanel						m_goPanelList;
	public UIPanel						m_goPanelCover;
	public UIPanel						m_goScrollPanel;
	/// <summary>
	/// Cached in Awake as the scroll panel's resting local position. InitScrollView springs the
	/// panel back to it on every open.
	/// </summary>
	private UnityEngine.Vector3			m_panelPos;
	public UIScrollView					m_goScrollView;
	public UnityEngine.GameObject		m_parent;
	public UnityEngine.GameObject		m_prefabAchievementItem;
	public UIGrid						m_goGrid;

	// CallTime
	private System.Collections.Generic.List<AchievementItem>	m_achievementItem = new System.Collections.Generic.List<AchievementItem>();
	private int													m_currDate; // Just Open&Close Time
	/// <summary>
	/// Achievement type of the reward request in flight. None means nothing is pending. Any other
	/// value makes GetRewardAchievementItem reject new requests until the callback resets it.
	/// </summary>
	private Const.AchievementType								m_rewardAchiType;


	//--------------------------------------------------------------------
	// Func
	//--------------------------------------------------------------------
	//

	public override void Awake()
	{
		base.Awake();

		m_panelPos = m_goScrollPanel.transform.localPosition;
	}

	public override void Init(int panelDepth, PopupParam param)
	{
		base.Init(panelDepth, param);

		// change depth
		m_goPanelList.depth = panelDepth + 1;
		// The cover panel sits one depth above the list so it draws over the rows.
		m_goPanelCover.depth = panelDepth + 2;

		// Instance
		if (m_achievementItem.Count == 0)
		{
			// Rows persist across opens, so the row count is fixed by the group count seen at the
			// first Init; later Inits reuse the rows.
			for (int i = 0; i < CSVManager.Inst.achiGroupInfo.Count; i++)
			{
				// open time all instance. make child.
				UnityEngine.GameObject				rewardItem = NGUITools.AddChild (m_parent, m_prefabAchievementItem);
				m_achievementItem.Add (rewardItem.GetComponent<AchievementItem>());

				// find scrollview collider for scroll
				UnityEngine.Collider[] subViewColliders = rewardItem.GetComponentsInChildren <UnityEngine.Collider> ();

				// Every collider in the row gets a UIDragScrollView aimed at this scroll view, so
				// a drag that starts on a row scrolls the list.
				for (int j = 0; j < subViewColliders.Length; j++)
				{
					UIDragScrollView			dragScrollView = subViewColliders[j].GetComponent <UIDragScrollView>();
					// An existing component is reused so a prefab that already carries one does
					// not get a second.
					if (null == dragScrollView)
						dragScrollView = subViewColliders[j].gameObject.AddComponent <UIDragScrollView>();

					// set target
					dragScrollView.scrollView = m_goScrollView;
				}
			}
			
			// check reposition
			m_goGrid.Reposition ();
		}
		// init data
		m_currDate = Help.GetTodayDateUtc();
		m_rewardAchiType = Const.AchievementType.None;

		UpdateAchievementItem ();

		// Started by name, so it can also be stopped by name.
		StartCoroutine ("InitScrollView");
	}

	/// <summary>
	/// Waits one frame so the grid layout and the rows' new data are in place before the scroll
	/// view is reset. It then springs the panel back to m_panelPos at strength 35.
	/// </summary>
	private System.Collections.IEnumerator InitScrollView()
	{
		// delay wait
		yield return null;

		// scroll reset
		m_goScrollView.ResetPosition();
		SpringPanel.Begin(m_goScrollPanel.gameObject, m_panelPos, 35f);
	}


	private void	UpdateAchievementItem ()
	{
		System.Collections.Generic.List<AchievementData>	csvAchievementData = new System.Collections.Generic.List<AchievementData>();
		
		// collect all
		for (int i = 0; i < CSVManager.Inst.achiGroupInfo.Count; i ++)
		{
			// The loop index maps to type by adding one: index 0 requests type value 1, and index
			// N-1 requests type value N.
			Const.AchievementType		getAchiType = (Const.AchievementType)(i + 1);

			AchievementData				getAchiData = UserData.Inst.userEvent.GetAchievementData (getAchiType);
			
			csvAchievementData.Add (getAchiData);
		}
		
		// sort
		csvAchievementData.Sort (SortByAchiment);
		
		// set
		for (int i = 0; i < csvAchievementData.Count; i++) 
		{
			// Each row receives its sorted position i together with the data and this popup, which
			// the row can call back into for rewards.
			m_achievementItem[i].Init (i, csvAchievementData[i], this);
		}
	}
	
	
	/// <summary>
	/// Incomplete entries come before complete ones, then claimable before not claimable, then
	/// ascending type. Example: A complete; B incomplete and claimable; C incomplete, not
	/// claimable, type 2; D incomplete, not claimable, type 5. The result is B, C, D, A.
	/// </summary>
	private static int	SortByAchiment (AchievementData a, AchievementData b)
	{
		if (false == a.isComplete && true == b.isComplete)
			return -1;
		else if (true == a.isComplete && false == b.isComplete)
			return 1;
		else if (true == a.isEnableReward && false == b.isEnableReward)
			return -1;
		else if (false == a.isEnableReward && true == b.isEnableReward)
			return 1;
		else if (a.achiType < b.achiType)
			return -1;
		else if (a.achiType > b.achiType)
			return 1;
		else
			return 0;
	}
	

	//--------------------------------------------------------------------
	// ReqReward
	//--------------------------------------------------------------------

	public void		GetRewardAchievementItem (Const.AchievementType achiType)
	{
		// Rejects a second tap while a request is still pending.
		if (Const.AchievementType.None != m_rewardAchiType)
		{
			// duble click
			UnityEngine.Debug.LogError(string.Format("[AchievementPopup] Reward AchiType Error {0}", m_rewardAchiType));
			return ;
		}
		// get data
		AchievementData		achiData = UserData.Inst.userEvent.GetAchievementData (achiType);
		if (null == achiData)
		{
			UnityEngine.Debug.LogError (
				string.Format ("[AchievementPopup] Error Invalid AchievementData : {0}", achiType));

			// no data
			PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(98), StageManager.Inst.CallbackResetAndGotoLogin);
			
			return ;
		}
		
		// just in case
		bool			bAlreadyComplete = achiData.isComplete;
		// An achievement that is already complete sends no request.
		if (true == bAlreadyComplete)
		{
			// not exist
			UnityEngine.Debug.LogError(string.Format("[AchievementPopup] Error Already AchiType {0}", m_rewardAchiType));
			return ;
		}
		// The log shows the current count against the CSV target count.
		if (false == achiData.isEnableReward)
		{
			// not exist
			UnityEngine.Debug.LogError (
				string.Format("[AchievementPopup] Error Disable Reward {0}/{1}", achiData.count, achiData.csv.count));
			
			return ;
		}
		
		// auto save
		m_rewardAchiType = achiType;
		// m_rewardAchiType is set first so the guard above rejects taps while the request runs.
		// The coroutine runs on UserData.Inst, so deactivating this popup does not stop it.
		UserData.Inst.StartCoroutine (UserData.Inst.SaveUserDataAndReqAchievementReward (achiData.achiType, achiData.idx, OnCallbackReqReward));
	}
	
	/// <summary>
	/// The callback gets only a success flag, so it reads the requested type back from
	/// m_rewardAchiType. On failure the rows are left unchanged.
	/// </summary>
	private void		OnCallbackReqReward (bool success)
	{
		if (true == success)
		{
			// Success
			Const.AchievementType		achiType = m_rewardAchiType;
			AchievementData				achiData = UserData.Inst.userEvent.GetAchievementData (achiType);
			if (null == achiData)
			{
				UnityEngine.Debug.LogError (
					string.Format ("[Achievement] RewardItem Server Ok! but Client index Invalid {0}", achiType));
				
				// no data
				PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(98), StageManager.Inst.CallbackResetAndGotoLogin);
				
				// Returns before the reset below, so m_rewardAchiType stays set while the notice
				// is shown.
				return ;
			}

			// update all achivement
			UpdateAchievementItem ();
		}
		
		// reset
		m_rewardAchiType = Const.AchievementType.None;
	}
}
