/*
 * Drives a three-tab friend window: a friend list, an add page that searches by number, and
 * incoming requests. SetTab is the hub. It switches the tab highlights and fills a pooled set of
 * FriendItem rows from UserData's friend dictionaries. It is called again after each successful
 * delete or response, so the rows follow the changed data. Row clicks arrive through
 * IFriendItemParent and start server calls whose callbacks update UserData and the UI. The pending
 * delete and response targets are held in fields between request and callback, so at most one of
 * each is in flight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FriendPopup : Popup, IFriendItemParent
{
	/// <summary>
	/// Values 0 to 2 double as indexes into m_goTabOn, m_goTabOff and m_goFriendEmpty; Max is the
	/// length those arrays are checked against in Awake.
	/// </summary>
	public enum Tab
	{
		Invalid = -1,
		FriendList = 0,
		FriendAdd = 1,
		FriendRequest = 2,
		Max = 3,
	}
	
	public GameObject[] m_goTabOn = null;
	public GameObject[] m_goTabOff = null;
	
	public GameObject m_goFriendItem;
	public GameObject m_goFriendAdd;
	public GameObject[] m_goFriendEmpty;

	public GameObject m_prefabFriendItem;
	
	public GameObject m_parentFriendItem;
	public GameObject m_parentFriendAdd;

	public UIGrid m_goGridFriendItem;
	
	public GameObject m_goFriendListNew;
	public GameObject m_goFriendRequestNew;
	
	/// <summary>
	/// Single row for the search result on the add tab. It is created lazily the first time that
	/// tab opens and is used afterwards by the search and request callbacks.
	/// </summary>
	private FriendItem m_friendAdd;

	public UIPanel m_goPanelList;
	public UIPanel m_goPanelCover;
	public UIPanel m_goScrollPanel;	
	
	/// <summary>
	/// Starting local position of the scroll panel, captured in Awake and used by InitScrollView as
	/// the spring target whenever a tab is shown.
	/// </summary>
	private Vector3 m_panelPos;
	public UIScrollView m_goScrollView;
	
	public UIInput m_goInput;
	public UILabel m_goInputText;
	
	public UILabel m_goMyNID;
	
	private Tab        m_tab   = Tab.Invalid;
	/// <summary>
	/// Row pool shared by the list and request tabs. It only grows; rows beyond the current entry
	/// count stay inactive.
	/// </summary>
	private List<FriendItem> m_friendItem = new List<FriendItem>();
	
	/// <summary>
	/// Request whose accept or decline reply is waiting on the server. While non-null, further
	/// SendResponse calls are refused until OnCallbackResponse clears it.
	/// </summary>
	private FriendInfo m_responseFriendInfo = null;
	private bool       m_responseAccept     = false;
	
	/// <summary>
	/// Friend picked for removal. It is set when the confirmation opens and cleared on No or after
	/// the delete callback; while non-null, another defriend click is refused.
	/// </summary>
	private FriendInfo m_deleteFriendInfo = null;
	
	public override void Awake()
	{
		base.Awake();
		
		// A mismatch is only logged; SetTab still indexes these arrays from 0 to Max - 1.
		if(m_goTabOn.Length != (int)Tab.Max)
		{
			Debug.LogError(string.Format("[FriendPopup] Error m_goTabOn.Length != (int)Tab.Max {0}/{1}",m_goTabOn.Length,(int)Tab.Max));
		}
		
		if(m_goTabOff.Length != (int)Tab.Max)
		{
			Debug.LogError(string.Format("[FriendPopup] Error m_goTabOff.Length != (int)Tab.Max {0}/{1}",m_goTabOff.Length,(int)Tab.Max));
		}
		
		m_panelPos = m_goScrollPanel.transform.localPosition;
	}
	
	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init(panelDepth,param);
		
		// The list and cover panels are layered one and two steps above the popup's own depth, so
		// they draw over it.
		m_goPanelList.depth  = panelDepth + 1;
		m_goPanelCover.depth = panelDepth + 2;
		
		// Clears state left over from an earlier opening, so new delete and response requests are
		// not refused.
		m_responseFriendInfo = null;
		m_responseAccept     = false;
			
		m_deleteFriendInfo = null;
		
		UpdateIconNew();
		
		SetTab(Tab.FriendList);
	}
	
	/// <summary>
	/// Runs one frame after SetTab starts it, after that frame's row activation and grid
	/// reposition. It then resets the scroll view and springs the panel back to its Awake position
	/// at strength 35.
	/// </summary>
	IEnumerator InitScrollView()
	{
		yield return null;
		m_goScrollView.ResetPosition();
		SpringPanel.Begin(m_goScrollPanel.gameObject,m_panelPos,35f);
	}

	void LateUpdate()
	{
		// Badges are re-read every frame, so they follow UserData changes such as the new-friend
		// flag cleared when the list tab opens.
		UpdateIconNew();
	}

	void UpdateIconNew()
	{
		m_goFriendListNew.SetActive(UserData.Inst.friend.IsFriendNew());
		m_goFriendRequestNew.SetActive(UserData.Inst.friend.HasRequest());
	}

	public void OnClickedInputSummit()
	{
		m_goInput.SaveValue();
	}
	
	public void OnClickedInputChange()
	{
		// Copies the typed value into the label that OnClickedSearch parses.
		m_goInputText.text = m_goInput.value;
	}
	
	void SetTab(Tab tab)
	{
		m_tab = tab;
		
		// Only the selected tab shows its "on" object. Every empty-state object is hidden here,
		// and the chosen case decides whether its own is shown.
		for(int i=0; i < (int)Tab.Max; i++)
		{
			m_goTabOn[i].SetActive(i  == (int)tab);
			m_goTabOff[i].SetActive(!(i == (int)tab));
			
			m_goFriendEmpty[i].SetActive(false);
		}
		
		switch(m_tab)
		{
		case Tab.FriendList:
			m_goFriendItem.SetActive(true);
			m_goFriendAdd.SetActive(false);
			
			StartCoroutine("InitScrollView");
			
			Dictionary<int,FriendInfo> friendList = UserData.Inst.friend.friendList;
			m_goFriendEmpty[(int)m_tab].SetActive(friendList.Count == 0);
			// Grows the pool to at least Count rows and hides all of them; the loop below
			// re-enables the first Count rows in dictionary order. Example: with a pool of 5 and 3
			// friends, no rows are created, rows 0–2 are shown and rows 3–4 stay hidden.
			LoadFriendItem(friendList.Count);
			
			int index = 0;
			foreach(KeyValuePair<int,FriendInfo> item in friendList)
			{
				m_friendItem[index].gameObject.SetActive(true);
				// The index passed in is the row's pool position, which
				// OnFriendItemClickedFriendItem compares against later.
				m_friendItem[index].Init(index,m_tab,item.Value,this);
				index++;
			}
			m_goGridFriendItem.Reposition();
			
			// Opening the list clears the new-friend flag and saves it, which hides the list badge
			// on the next LateUpdate.
			if(UserData.Inst.friend.IsFriendNew() == true)
			{
				UserData.Inst.friend.SetFriendNewFalse();
				UserData.Inst.Save();
			}
		break;
		case Tab.FriendAdd:
			m_goFriendItem.SetActive(false);
			m_goFriendAdd.SetActive(true);
			
			StartCoroutine("InitScrollView");
			
			m_goInput.Set(ExLocalization.Instance.GetString(Const.StringKey(160)),false);
			m_goMyNID.SetParam(UserData.Inst.memberNo.ToString());
			
			// The add tab starts in its empty state; OnCallbackSearch hides it once a valid result
			// arrives.
			m_goFriendEmpty[(int)m_tab].SetActive(true);
			
			if(m_friendAdd == null)
			{
				GameObject goFriend = NGUITools.AddChild(this.m_parentFriendAdd,this.m_prefabFriendItem);
				m_friendAdd = goFriend.GetComponent<FriendItem>();
			}
		
			// Any earlier search result stays hidden until a new search succeeds.
			m_friendAdd.gameObject.SetActive(false);
		break;
		case Tab.FriendRequest:
			m_goFriendItem.SetActive(true);
			m_goFriendAdd.SetActive(false);
			
			StartCoroutine("InitScrollView");
			
			Dictionary<int,FriendInfo> friendRequest = UserData.Inst.friend.friendRequest;
			m_goFriendEmpty[(int)m_tab].SetActive(friendRequest.Count == 0);
			LoadFriendItem(friendRequest.Count);
			
			int idx = 0;
			foreach(KeyValuePair<int,FriendInfo> item in friendRequest)
			{
				m_friendItem[idx].gameObject.SetActive(true);
				m_friendItem[idx].Init(idx,m_tab,item.Value,this);
				idx++;
			}
			m_goGridFriendItem.Reposition();
		break;
		default:
			Debug.LogError("[FriendPopup] Invalid Tab : " + m_tab);
		break;
		}
	}
	
	void LoadFriendItem(int count)
	{	
		// When count is not above the pool size this is zero or negative and nothing is created.
		// Example: with a pool of 2 and a count of 5, 3 rows are added and then all 5 are hidden.
		int newItemCount = count - m_friendItem.Count;
		
		for(int i=0; i < newItemCount; i++)
		{
			GameObject goFriend = NGUITools.AddChild(this.m_parentFriendItem,this.m_prefabFriendItem);
			// Every collider in a new row gets a UIDragScrollView aimed at m_goScrollView, reusing
			// one if present, so dragging on a row scrolls the list.
			Collider[] colliders = goFriend.GetComponentsInChildren<Collider>();
			
			for(int j=0; j < colliders.Length; j++)
			{
				UIDragScrollView script = colliders[j].GetComponent<UIDragScrollView>();
				if(script == null)
				{
					script = colliders[j].gameObject.AddComponent<UIDragScrollView>();
				}
				script.scrollView = m_goScrollView;
			}
			
			m_friendItem.Add(goFriend.GetComponent<FriendItem>());
		}
		
		for(int i=0; i < m_friendItem.Count; i++)
		{
			m_friendItem[i].gameObject.SetActive(false);
		}
	}
	
	public void OnClickedFriendList()
	{
		SetTab(Tab.FriendList);
	}
	
	public void OnClickedFriendAdd()
	{
		SetTab(Tab.FriendAdd);
	}
	
	public void OnClickedFriendRequest()
	{
		SetTab(Tab.FriendRequest);
	}
	
	public void OnClickedSearch()
	{
		int nid = -1;
		
		// Non-numeric text or the value -1 shows the same notice that OnCallbackSearch gives for
		// an invalid result, and nothing is sent.
		if(int.TryParse(m_goInputText.text,out nid) == false || nid == -1)
		{
			PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok,Const.StringKey(161),null);
			return;
		}
		
		StartCoroutine(ProtocolManager.Inst.GetUserSearch(nid,new ProtocolManager.Callback(OnCallbackSearch)));
	}
	
	void OnCallbackSearch(int ret,ProtocolError error,int errorCode)
	{
		if(ret == (int)ProtocolState.Ok)
		{
			// The server reply is read from UserData's friendSearch; when it is not valid, the
			// result row is hidden and the notice is shown.
			if(UserData.Inst.friend.friendSearch.isValid == false)
			{
				m_friendAdd.gameObject.SetActive(false);
				PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok,Const.StringKey(161),null);
				return;
			}
			
			m_friendAdd.gameObject.SetActive(true);
			m_friendAdd.Init(1,Tab.FriendAdd,UserData.Inst.friend.friendSearch,this);
			// Slot 1 is Tab.FriendAdd's empty-state object.
			m_goFriendEmpty[1].SetActive(false);
			
			int nid = UserData.Inst.friend.friendSearch.nid;
			// A result that is yourself or an existing friend is still shown, but its row is
			// disabled.
			if(UserData.Inst.memberNo == nid || UserData.Inst.friend.IsFriend(nid) == true)
			{
				m_friendAdd.SetEnabled(false);
			}
		}
		else
		{
			PopupManager.Inst.AddProtocolErroNotice(21,(int)error,errorCode);
		}
	}
	
	/// <summary>
	/// Opens the matching popup first, then sends the match request for slot type FFA2; the reply
	/// arrives in CallbackRequestFriendlyMatch.
	/// </summary>
	public void SendRequestFriendlyMatch(FriendInfo info)
	{
		GameSlotType.SlotType slotType = GameSlotType.SlotType.FFA2;
		
		PopupManager.Inst.AddPopup(new PVPFriendlyMatchingParam(PopupManager.PopupType.PvpFriendlyMatching,PVPFriendlyMatchingPopup.Step.ReqFriendlyMatch,info.nid,slotType,null));
		
		GameServerManager.Inst.OnReqFriendlyMatch(info.nid,slotType,new GameServerManager.Callback(CallbackRequestFriendlyMatch));
	}

	void CallbackRequestFriendlyMatch(bool success)
	{
		// The reply is ignored if the matching popup has already been closed.
		if(PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching) == false)
		{
			return;
		}
		
		if(success)
		{
			PVPFriendlyMatchingPopup popup = (PVPFriendlyMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpFriendlyMatching);
			
			if(popup != null)
			{
				// On success, the PVP page takes the popup's slot type and isPVPAI is cleared. The
				// popup moves to StartMatching, and user data is saved before a group match is
				// requested with the friend's nid.
				PagePVP pvp = (PagePVP)LobbyStage.Inst.pageList.pageList[(int)LobbyStage.Page.PVP];
				pvp.SetMatchingSlotType(popup.slotType,popup.slotType);
				GameStage.Inst.isPVPAI = false;
			
				popup.SetStep(PVPFriendlyMatchingPopup.Step.StartMatching);
				
				StartCoroutine(
					UserData.Inst.SaveUserDataAndReqMatching(
						popup.slotType,
						GameServerMatch.MatchType.CreateGroup,
						popup.friendInfo.nid,
						new GameServerManager.Callback(CallbackFriendlyMatchGame)
					)
				);
			}
		}
		else
		{
			PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
		}
	}
	
	public void CallbackFriendlyMatchGame(bool success)
	{
		if(success == true)
		{
			return;
		}

		// On failure, the matching popup is closed unless GameServerManager reports stopMatching.
		if(GameServerManager.Inst.stopMatching == false)
		{
			PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
		}
	}
	
	public void SendDeletefriend()
	{
		// Needs the target set by OnFriendItemClickedDefriend; otherwise it logs and sends
		// nothing.
		if(m_deleteFriendInfo == null)
		{
			Debug.LogError("[FriendPopup] Error m_responseFriendInfo is Null");
			return;
		}
		
		StartCoroutine(ProtocolManager.Inst.SaveUserFriendDelete(m_deleteFriendInfo.nid,new ProtocolManager.Callback(OnCallbackDelete)));
	}
	
	void OnCallbackDelete(int ret,ProtocolError error,int errorCode)
	{
		if(m_deleteFriendInfo == null)
		{
			Debug.LogError("[FriendPopup] Error m_responseFriendInfo is Null");
			return;
		}		
		
		if(ret == (int)ProtocolState.Ok)
		{
			UserData.Inst.friend.DeleteFriend(m_deleteFriendInfo.nid);
			// Redrawing the current tab rebuilds the rows from the updated dictionary.
			SetTab(m_tab);
		}
		else
		{
			PopupManager.Inst.AddProtocolErroNotice(21,(int)error,errorCode);
		}
		
		// Cleared on both success and failure, so the next defriend click is accepted.
		m_deleteFriendInfo = null;
	}
	
	public void SendRequestFriend(FriendInfo info)
	{
		StartCoroutine(ProtocolManager.Inst.SaveUserFriendRequest(info.nid,new ProtocolManager.Callback(OnCallbackRequest)));
	}
	
	void OnCallbackRequest(int ret,ProtocolError error,int errorCode)
	{
		if(ret == (int)ProtocolState.Ok)
		{
			// On success, the search-result row is disabled so the same user cannot be invited
			// again from it.
			m_friendAdd.SetEnabled(false);
		}
		else
		{
			PopupManager.Inst.AddProtocolErroNotice(21,(int)error,errorCode);
		}
	}
	
	public void SendResponse(FriendInfo info,bool accept)
	{
		if(m_responseFriendInfo != null)
		{
			Debug.LogError("[FriendPopup] Wait ResponseFriendInfo!!");
			return;
		}
		
		m_responseFriendInfo = info;
		m_responseAccept     = accept;
		
		StartCoroutine(ProtocolManager.Inst.SaveUserFriendResponse(info.nid,accept,new ProtocolManager.Callback(OnCallbackResponse)));
	}
	
	void OnCallbackResponse(int ret,ProtocolError error,int errorCode)
	{
		if(m_responseFriendInfo == null)
		{
			Debug.LogError("[FriendPopup] Error m_responseFriendInfo is Null");
			return;
		}		
		
		if(ret == (int)ProtocolState.Ok)
		{
			// On success, an accepted request becomes a friend, and the answered request is
			// removed from the request list either way.
			if(m_responseAccept == true)
			{
				UserData.Inst.friend.AddFriend(m_responseFriendInfo);
			}
			
			UserData.Inst.friend.DeleteRequest(m_responseFriendInfo.nid);
			
			SetTab(m_tab);
		}
		else
		{
			// Error code 16 gets its own notice text; other errors go through the generic protocol
			// notice.
			if(errorCode == 16)
			{
				PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok,Const.StringKey(163),null);
			}
			else
			{
				PopupManager.Inst.AddProtocolErroNotice(21,(int)error,errorCode);
			}
		}
		
		m_responseFriendInfo = null;
		m_responseAccept     = false;
	}
	
	public void OnFriendItemClickedFriendItem(int index,FriendInfo friendInfo)
	{
		// Toggles the defriend control on the clicked row and closes it on every other row, so at
		// most one is open.
		for(int i=0; i < m_friendItem.Count; i++)
		{
			if(i == index)
			{
				m_friendItem[i].ShowDefriend(!(m_friendItem[i].isShowDefriend));
			}
			else
			{
				m_friendItem[i].ShowDefriend(false);
			}
		}
	}
	
	public void OnFriendItemClickedListMatch(int index,FriendInfo friendInfo)
	{
		SendRequestFriendlyMatch(friendInfo);
	}
	
	public void OnFriendItemClickedDefriend(int index,FriendInfo friendInfo)
	{
		if(m_deleteFriendInfo != null)
		{
			Debug.LogError("[FriendPopup] Wait m_deleteFriendInfo!!");
			return;
		}
		
		m_deleteFriendInfo = friendInfo;
		
		// The confirmation text is a localized format string filled with the friend's nickname;
		// the Yes/No result goes to CallbackDefriend.
		string text = string.Format(ExLocalization.Instance.GetString(Const.StringKey(174)),friendInfo.nickName);
		PopupManager.Inst.AddNoticeSimpleText(Notice.Type.YesNo,text,new Popup.Callback(CallbackDefriend));
	}
	
	public void CallbackDefriend(int ret)
	{
		if(ret == (int)Notice.ReturnNotice.Yes)
		{
			SendDeletefriend();	
		}
		else
		{
			m_deleteFriendInfo = null;
		}
	}
	
	public void OnFriendItemClickedInvite(int index,FriendInfo friendInfo)
	{
		SendRequestFriend(friendInfo);
	}
	
	public void OnFriendItemClickedResRequest(int index,FriendInfo friendInfo,bool accept)
	{
		if(accept == true)
		{
			// Accepting is refused with a notice when the list already holds 50 or more friends;
			// declining skips this check.
			if(UserData.Inst.friend.friendList.Count >= 50)
			{
				PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok,Const.StringKey(162),null);
				return;
			}
			
			SendResponse(friendInfo,accept);
		}
		else
		{
			SendResponse(friendInfo,accept);
		}
	}

	public bool IsFriendList()
	{
		return true;
	}
}
