/// <summary>
/// Shows one day slot of the attendance calendar. Init stores the CSV reward row and the owning
/// AttendPopup, shows the day number as idx + 1, and picks the item visual from the row's item
/// category. It also cycles one rewarded background by idx. UpdateState runs in Init and every
/// LateUpdate: it compares UserData's attend data with this slot's idx to show the claimable and
/// claimed markers, and plays the open tween when the slot newly becomes claimable. Clicks recheck
/// the same claim rule and are forwarded to AttendPopup.OnRewardIdx.
/// </summary>
public class AttendItem : UnityEngine.MonoBehaviour
{
	//--------------------------------------------------------------------
	// Valuable
	//--------------------------------------------------------------------
	//

	// Params
	private CSVAttendReward					m_csv;
	private AttendPopup						m_parent;
	
	// inspector
	public UILabel							m_goRewardId;
	public UnityEngine.GameObject			m_goItemCoin;
	public UnityEngine.GameObject			m_goItemCash;
	public UnityEngine.GameObject			m_goItemSkill;
	public UnityEngine.GameObject			m_goItemCardPack;
	public UISprite							m_goIconCoin;
	public UISprite							m_goIconCash;
	public UISprite							m_goIconSkill;
	public UISprite							m_goIconCardPack;
	public UILabel							m_goItemName;
	public UnityEngine.GameObject			m_goRewardEnable;
	public UnityEngine.GameObject			m_goRewarded;
	public UnityEngine.GameObject[]			m_goRewardedBg;
	public TweenController					m_goRewardEnableTween;


	//--------------------------------------------------------------------
	// Property Func
	//--------------------------------------------------------------------
	//

	public bool	isRewardEnable { get { return m_goRewardEnable.activeSelf; } }

	//--------------------------------------------------------------------
	// Func
	//--------------------------------------------------------------------
	//

	public void		Init (CSVAttendReward csv, AttendPopup parent)
	{
		// init
		m_csv = csv;
		m_parent = parent;

		// set
		m_goRewardId.SetParam (csv.idx + 1);
		// UpdateState runs first so the check below sees the current marker. The tween is also
		// played here because UpdateState plays it only on an inactive-to-active change. That
		// change does not happen when the marker was already active from an earlier open.
		UpdateState ();
		InitRewardItem ();

		// Play Only if Enable
		if (true == m_goRewardEnable.activeSelf)
			m_goRewardEnableTween.PlayTweenOpenAnim ();

		// With 3 backgrounds, idx 0, 3 and 6 show background 0, and idx 4 shows background 1. One
		// background is active whenever the array is non-empty.
		for (int i = 0; i < m_goRewardedBg.Length; i++)
		{
			m_goRewardedBg[i].SetActive (csv.idx % m_goRewardedBg.Length == i);
		}
	}

	private void	LateUpdate ()
	{
		UpdateState ();
	}

	private void	InitRewardItem ()
	{
		// Each valid branch activates one of the four item objects. Coin, Cash and CardPack use
		// the row's icon and name with itemCount as the parameter. Skill looks up skill info by
		// itemIndex and uses that skill's atlas, icon and name without a count. PremiumPack,
		// Package and unknown categories only log, leaving the item objects as they were.
		switch((Const.ItemCategory)m_csv.itemCategory)
		{
		case Const.ItemCategory.Coin:
		{
			// change ItemKind
			m_goItemCoin.gameObject.SetActive(true);
			m_goItemCash.gameObject.SetActive(false);
			m_goItemSkill.gameObject.SetActive(false);
			m_goItemCardPack.gameObject.SetActive(false);

			// Icon
			m_goIconCoin.spriteName = m_csv.iconName;

			// Name
			m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
			m_goItemName.SetParam(m_csv.itemCount);
			break;
		}
		case Const.ItemCategory.Cash:
		{
			// change ItemKind
			m_goItemCoin.gameObject.SetActive(false);
			m_goItemCash.gameObject.SetActive(true);
			m_goItemSkill.gameObject.SetActive(false);
			m_goItemCardPack.gameObject.SetActive(false);

			// Icon
			m_goIconCash.spriteName = m_csv.iconName;

			// Name
			m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
			m_goItemName.SetParam(m_csv.itemCount);
			break;
		}
		case Const.ItemCategory.Skill:
		{
			// change ItemKind
			m_goItemCoin.gameObject.SetActive(false);
			m_goItemCash.gameObject.SetActive(false);
			m_goItemSkill.gameObject.SetActive(true);
			m_goItemCardPack.gameObject.SetActive(false);

			CSVSkillInfo		skillCsv;

			// check vaild
			if (false == CSVManager.Inst.skillInfo.TryGetValue (m_csv.itemIndex, out skillCsv))
			{
				UnityEngine.Debug.LogError (string.Format ("[AttendItem] Invalid SkillId:{0}", m_csv.itemIndex));
				// The skill object is already active at this point, so its icon and name keep
				// whatever values they had before.
				break;
			}
			
			// init skill data
			m_goIconSkill.atlas = skillCsv.iconAtlas;
			m_goIconSkill.spriteName = skillCsv.iconName;
			m_goItemName.SetKey(Const.StringKey(skillCsv.nameKey));
			break;
		}
		case Const.ItemCategory.CardPack:
		{
			// change ItemKind
			m_goItemCoin.gameObject.SetActive(false);
			m_goItemCash.gameObject.SetActive(false);
			m_goItemSkill.gameObject.SetActive(false);
			m_goItemCardPack.gameObject.SetActive(true);
			
			// Icon
			m_goIconCardPack.spriteName = m_csv.iconName;
			
			// Name
			m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
			m_goItemName.SetParam(m_csv.itemCount);
			break;
		}
		case Const.ItemCategory.PremiumPack:
		case Const.ItemCategory.Package:
		{
			UnityEngine.Debug.LogError (
				string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
				              m_csv.key,
				              m_csv.itemCategory));
			break;
		}
		default:
		{
			UnityEngine.Debug.LogError (
				string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
				              m_csv.key,
				              m_csv.itemCategory));
			break;
		}
		}
	}

	
	/// <summary>
	/// A slot is claimable when the last claim date is before today and rewardCount equals this
	/// idx, which makes it the next unclaimed slot. A slot is claimed when rewardCount is greater
	/// than idx. Example: with rewardCount 3 and lastDate yesterday, slots 0 to 2 show as claimed,
	/// slot 3 as claimable, and slots 4 and up as neither. If lastDate is today, slot 3 stays
	/// unclaimable. Dates are compared as plain integers.
	/// </summary>
	private void 	UpdateState ()
	{
		AttendData 		attendData = UserData.Inst.userEvent.attendData;
		
		// get today date & time
		int				todayDate = Help.GetTodayDateUtc();
		
		// Enable
		bool			isEnableReward = false;
		if (attendData.lastDate < todayDate && attendData.rewardCount == m_csv.idx)
		{
			// enable reward
			isEnableReward = true;
		}
		
		// Rewarded
		bool			isRewarded = false;
		if (attendData.rewardCount > m_csv.idx)
		{
			// for check just reward
			isRewarded = true;
		}

		// new state
		bool			prevEnable = m_goRewardEnable.activeSelf;
		// prevEnable is read before this change, so the tween below plays only on the frame the
		// slot turns claimable, not on every frame.
		m_goRewardEnable.SetActive (isEnableReward);
		m_goRewarded.SetActive (isRewarded);

		// play tween
		if (false == prevEnable && true == isEnableReward)
			m_goRewardEnableTween.PlayTweenOpenAnim ();
	}

	/// <summary>
	/// Applies the same claimable test as UpdateState at click time. OnRewardIdx repeats it before
	/// sending the request.
	/// </summary>
	public void		OnClickedItem ()
	{
		// get data
		AttendData 		attendData = UserData.Inst.userEvent.attendData;
		
		// get today date & time
		int				todayDate = Help.GetTodayDateUtc();
		
		// check vaild
		if (attendData.lastDate >= todayDate || attendData.rewardCount != m_csv.idx)
			return ;

		// Req Reward
		m_parent.OnRewardIdx (m_csv.idx);
	}
}
