/*
 * Creates one instance of each popup prefab and shows, stacks and closes them, looking each one up
 * by its PopupType index. AddPopup activates the pooled instance, gives it a panel depth above the
 * deepest open popup and appends it to the open list. Closing removes it from that list and may
 * show the next queued notice. A counter keeps the single Loading popup up across nested
 * AddLoading/CloseLoading pairs. Every LateUpdate pushes the strongest blur any open popup asks
 * for to StageManager, and every opened popup is reported to QuestNavigationManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance in Awake and cleared in OnDestroy only while it still points at
	/// this instance.
	/// </summary>
	public static PopupManager Inst = null;

	public enum PopupType
	{
		None = -1,
		Notice,
		NoticeSimple,
		Loading,

		GamePause,
		StageGameLose,
		StageGameWin,

		StageInfo,
		Option,

		TutorialGameNotice,

		Language,
		Terms,
		Rating,
		GotoMarket,

		TutorialGamePlay,
		PvpGameWin,
		PvpGameLose,

		CardPackResult,

		PvpMatching,
        NickName,
        NickNameFreeChange,

		CardPackResultTest,

		SkillLevelUp,

		EloGrade,

		Quest,

		TutorialGameLose,

		TrainingMode,

		Friend,
		
		PvpFriendlyMatching,

		FriendFrienlyMatch,

		TeamMatch,

		PremiumPackage,
		PremiumPackagePurchase,

		AttendPopup,

		RewardItemPopup,

		GetSkillCardPopup,

		OptionChina,

		Achievement,

		LobbyMenu,

		EloGradeChange,
		
		Max
	}

	public GameObject UIPopupParent;
	/// <summary>
	/// The order must match PopupType, because every lookup uses (int)type as the index; Awake only
	/// logs when the length differs from Max.
	/// </summary>
	public GameObject[] m_prefabPopup;
	public GameObject m_parentPopup;

	/// <summary>
	/// A new popup's depth is max(deepest open depth, 50) + 10: with nothing open it gets 60, and
	/// on top of a popup at 60 it gets 70.
	/// </summary>
	private const int PanelDepthMin = 50;
	private const int PanelDepthDiff = 10;

	/// <summary>
	/// Pooled instances in prefab order, filled by Load; every index-based lookup fails until Load
	/// has run.
	/// </summary>
	List<Popup> m_popupList = new List<Popup>();
	/// <summary>
	/// Open popups in opening order, so the last entry is the topmost.
	/// </summary>
	List<Popup> m_currentPopupList = new List<Popup>();
	/// <summary>
	/// First-in, first-out queue of params waiting for their popup to become free.
	/// </summary>
	List<PopupParam> m_wait = new List<PopupParam>();

	public bool isPopupEmpty
	{
		get { return (m_currentPopupList.Count == 0); }
	}

	/// <summary>
	/// 현재 Active중인 Popup 숫자
	/// 퀘스트 네비게이션 때문에 필요함
	/// </summary>
	/// <value>The active popup count.</value>
	public int activePopupCount
	{
		get { return m_currentPopupList.Count; }
	}

	void Awake()
	{
		if(Inst == null)
		{
			Inst = this;
		}

		if(m_prefabPopup.Length != (int)PopupType.Max)
		{
			Debug.LogError(string.Format("[PopupManager] Check m_prefabPopup.Length {0}/{1}", m_prefabPopup.Length, (int)PopupType.Max));
		}	
	}

	/// <summary>
	/// Call once after Awake. Every instance starts inactive under m_parentPopup. A second call
	/// would append another set, and index lookups would still hit the first.
	/// </summary>
	public void Load()
	{
		for(int i = 0; i < m_prefabPopup.Length; ++i)
		{
			GameObject go = NGUITools.AddChild(m_parentPopup, m_prefabPopup[i]);
			go.SetActive(false);
			m_popupList.Add(go.GetComponent<Popup>());
		}
	}

	void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}
	}

	//팝업 바뀔때마다 블러를 샇 해야함. 팝업의 변경이나 블러의 변경은 항상 Late에서 일어남. Update사용하면 순서 꼬임
	void LateUpdate()
	{
		// Compared with <, so the BlurType enum order ranks blur strength; with no open popups the
		// stage gets None.
		StageManager.BlurType stageBlurType = StageManager.BlurType.None;

		for(int i = 0; i < m_currentPopupList.Count; ++i)
		{
			if(stageBlurType < m_currentPopupList[i].blurType)
			{
				stageBlurType = m_currentPopupList[i].blurType;
			}
		}

		StageManager.Inst.SetBlur(stageBlurType);
	}

	/// <summary>
	/// Only the topmost popup is considered. Returning false, whether the list is empty or the top
	/// popup refuses back-button closing, leaves the back press to the caller.
	/// </summary>
	public bool TryClosePopupAtLast()
	{
		if(m_currentPopupList.Count > 0)
		{
			Popup p = m_currentPopupList[m_currentPopupList.Count - 1];
			if(p.IsAndroidBackButtonClose == true)
			{
				p.ClosePopup();
				return true;
			}
		}

		// 여기서 체크하면 : false
		return false;
	}

	public void AddWaitPopup(PopupParam param)
	{
		m_wait.Add(param);
	}

	PopupParam GetWaitPopup()
	{
		if(m_wait.Count == 0) return null;
		return m_wait[0];
	}

	void DeleteWaitPopup()
	{
		if(m_wait.Count == 0) return;
		m_wait.RemoveAt(0);
	}


	/// <summary>
	/// Nesting depth of AddLoading calls; the Loading popup stays up while it is above zero.
	/// </summary>
	int m_loadingCount = 0;
	public bool isLoading
	{
		get { return (m_loadingCount > 0); }
	}

	/// <summary>
	/// Only the first call, with the count still at 0, opens the Loading popup, and only when
	/// neither matching popup is showing. Later calls just count up, so two AddLoading and one
	/// CloseLoading leave it open.
	/// </summary>
	public void AddLoading()
	{
		if(IsActivePopup(PopupManager.PopupType.PvpMatching) == false && IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching) == false && 
			m_loadingCount == 0)
		{
			Popup popup = m_popupList[(int)PopupType.Loading];
			popup.gameObject.SetActive(true);
			popup.Init(GetCurrentPanelDepth(), new PopupParam(PopupType.Loading, null));
			AddCurrentPopup(popup);	
		}

		Debug.Log(string.Format("[debug] AddLoading : {0} -> {1}", m_loadingCount, m_loadingCount+1));
		++m_loadingCount;
	}

	public void CloseLoading()
	{
		Debug.Log(string.Format("[debug] CloseLoading : {0} -> {1}", m_loadingCount, m_loadingCount-1));
		--m_loadingCount;
		
		// Clamped to 0 so extra CloseLoading calls cannot build up negative debt. The popup is
		// closed only if it is actually active.
		if(m_loadingCount <= 0)
		{
			m_loadingCount = 0;
			Popup popup = m_popupList[(int)PopupType.Loading];
			if(popup.isActiveAndEnabled == true)
			{
				popup.ClosePopup();
			}
		}
	}

	#region AddPopup
	public void AddNoticeSimple(Notice.Type type, object msgKey, Popup.Callback func = null, bool wait = false)
	{
		AddPopup(new NoticeParam(PopupType.NoticeSimple, type, null, null, msgKey, null, func), wait);
	}

	public void AddNoticeSimpleText(Notice.Type type, object msgText, Popup.Callback func = null, bool wait = false)
	{
		// Passes 1 and the raw text wrapped in an array where AddNoticeSimple passes a message
		// key.
		AddPopup(new NoticeParam(PopupType.NoticeSimple, type, null, null, 1, new object[]{msgText}, func), wait);
	}

	/// <summary>
	/// Each type has a single instance. If it is already open, the param is either queued (wait) or
	/// the instance is dropped from the open list and then reinitialised with the new param at the
	/// top depth.
	/// </summary>
	public void AddPopup(PopupParam param, bool wait = false)
	{
		Popup p = m_popupList[(int)param.popupType];

		if(p.gameObject.activeSelf == true)
		{
			if(wait == true)
			{
				AddWaitPopup(param);
				return;
			}
			else
			{
				ClosePopup(p);
			}
		}

		p.gameObject.SetActive(true);
		p.Init(GetCurrentPanelDepth(), param);
		AddCurrentPopup(p);	
	}
	#endregion


	/// <summary>
	/// Unlike the other lookups, this searches by each popup's own popupType and returns null when
	/// none matches.
	/// </summary>
	public Popup GetPopup(PopupType type)
	{
		for(int i = 0 ; i < m_popupList.Count; ++i)
		{
			if(m_popupList[i].popupType == type) 
				return m_popupList[i];
		}

		return null;
	}


	int GetCurrentPanelDepth()
	{
		int depth = 0;

		for(int i = 0; i < m_currentPopupList.Count; ++i)
		{
			if(depth < m_currentPopupList[i].panelDepth)
			{
				depth = m_currentPopupList[i].panelDepth;
			}
		}

		depth = Mathf.Max(depth, PanelDepthMin);

		return depth + PanelDepthDiff;
	}



	/// <summary>
	/// Uses activeSelf, the object's own flag, so a popup under an inactive parent still counts as
	/// active.
	/// </summary>
	public bool IsActivePopup(PopupType type)
	{
		Popup popup = m_popupList[(int)type];		
		if(popup.gameObject.activeSelf == true)
		{
			return true;
		}
		return false;
	}

	public void ClosePopup(PopupType type)
	{
		Popup p = m_popupList [(int)type];
		if (p.gameObject.activeSelf == true)
		{
			p.ClosePopup ();
		}
	}

	/// <summary>
	/// Only bookkeeping: it does not deactivate the popup. It then gives the queue a chance to show
	/// its next entry.
	/// </summary>
	public void ClosePopup(Popup popup)
	{
		DeleteCurrentPopup(popup);

		// check - wait popup
		CheckWaitPopup();
	}

	/// <summary>
	/// The queue is cleared first so that closing cannot pull waiting popups onto the screen.
	/// </summary>
	public void ClosePopupAllImmediately()
	{
		m_wait.Clear();
	
		// From the last one, since DoClose takes each popup out of m_currentPopupList.
		for(int i = m_currentPopupList.Count - 1; i >= 0; --i)
		{
			m_currentPopupList[i].gameObject.SetActive(false);
			m_currentPopupList[i].DoClose();
		}
	}

	/// <summary>
	/// Also clears the queue first, and logs an error if any popup is still listed after the loop.
	/// </summary>
	public void ClosePopupAll()
	{
		m_wait.Clear();

		// 중복되는 팝업 2타인 텍스트 가진 팝업
		// 자기자신이 닫힐때 자신에 클래스를 지우기 때문에 각가가 지우면 인덴트 에러남 for문에서 수행 break됨.
		// 또 다른 에러. activeslef와 active는 다름 이건 일단 기록해 놓아야함.
		for(int i = 0 ; i < m_currentPopupList.Count; ++i)
		{
			m_currentPopupList[i].ClosePopup();
		}

		if(m_currentPopupList.Count > 0)
		{
			Debug.LogError(string.Format("[PopupManager] Error ClosePopupAll, but m_currentPopupList.Count > 0 : {0}", m_currentPopupList.Count));
		}
	}

	void AddCurrentPopup(Popup popup)
	{
		m_currentPopupList.Add(popup);
		// Runs for every opened popup, including Loading.
		QuestNavigationManager.Inst.CheckQuestNavigation(popup.popupType);
	}

	void DeleteCurrentPopup(Popup popup)
	{
		// List.Remove returns false and changes nothing when the popup is not in the list.
		if(m_currentPopupList.Count > 0)
		{
			m_currentPopupList.Remove(popup);
		}
	}

	/// <summary>
	/// Looks only at the head of the queue, which stays queued while its popup is still active.
	/// Only NoticeParam entries are reopened; any other param is dequeued and dropped with an error
	/// log.
	/// </summary>
	void CheckWaitPopup()
	{
		PopupParam param = GetWaitPopup();
		if(param == null) return;
		
		Popup p = m_popupList[(int)param.popupType];
		if(p.gameObject.activeSelf == false)
		{
			DeleteWaitPopup();

			NoticeParam noParam = param as NoticeParam;
			if(noParam == null)
			{
				Debug.LogError("[popup] Invalid NoticeParam");
			}
			else
			{
				AddPopup(param, true);
			}
		}
	}
	
	
	/// <summary>
	/// The three codes are joined as "3:0:12" for 3, 0, 12 and inserted into localized message 500,
	/// shown with an Ok button.
	/// </summary>
	public void AddProtocolErroNotice(int code, int code02, int code03, Popup.Callback callback = null)
	{
		string strCode = string.Format("{0}:{1}:{2}", code, code02, code03);

		string str = string.Format( ExLocalization.Instance.GetString(Const.StringKey(500)), strCode);
		PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, str, callback);
		Debug.LogError("[debug] Network Failed " + str);
	}

	/// <summary>
	/// An empty message uses text 80 and "Loading Error" uses text 79; any other message is
	/// appended in parentheses on a new line after text 80.
	/// </summary>
	public void AddShowAdErrorNotice(string errMsg, Popup.Callback fun = null)
	{
		string str = string.Empty;

		if (errMsg == string.Empty)
		{
			str = string.Format("{0}", ExLocalization.Instance.GetString(Const.StringKey(80)));
		}
		else if (errMsg == "Loading Error")
		{
			str = string.Format("{0}", ExLocalization.Instance.GetString(Const.StringKey(79)));
		}
		else
		{
			str = string.Format("{0}\n({1})", ExLocalization.Instance.GetString(Const.StringKey(80)), errMsg);
		}

		PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, str, fun);
	}
}
