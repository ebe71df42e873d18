/*
 * Lets the player pick a friend to challenge in a friendly match, using the slot type passed in
 * the popup parameter. Init sets the title from the slot type and builds the list from a pool of
 * FriendItem rows, one per friend. A row's match button reaches SendRequestFriendlyMatch, which
 * opens the matching popup and asks the server. On success the callback moves the matching popup
 * to its matching step and starts a group match with that friend; on failure it closes the
 * matching popup. That request callback does nothing if the matching popup was closed in the
 * meantime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Popup parameter that carries the chosen slot type into this popup.
/// </summary>
public class FriendFriendlyMatchParam : PopupParam
{
    GameSlotType.SlotType m_slotType;
    public FriendFriendlyMatchParam(PopupManager.PopupType popupType, GameSlotType.SlotType slotType, Popup.Callback func = null) : base(popupType, func)
    {
        m_slotType = slotType;
    }

    public GameSlotType.SlotType slotType { get { return m_slotType; } }
}

public class FriendFriendlyMatchPopup : Popup, IFriendItemParent
{
    public UILabel m_goTitle;

    public GameObject m_prefabFriendItem;
    public GameObject m_parentFriendItem;
    public UIGrid m_goGridFriendItem;

    public GameObject m_goFriendEmpty;

    public UIPanel m_goPanelList;
    public UIPanel m_goPanelCover;
    public UIPanel m_goScrollPanel;
    private Vector3 m_panelPos;
    public UIScrollView m_goScrollView;

    FriendFriendlyMatchParam m_matchParam;
	List<FriendItem> m_friendItem = new List<FriendItem>();

    /// <summary>
    /// Title keys are resolved once per instance; Team4 shows the TEAM4 title and every other slot
    /// type shows the FFA2 title.
    /// </summary>
    string StringKey_FFA2 = Const.StringKey(Const.Index.FFA2);
    string StringKey_TEAM4 = Const.StringKey(Const.Index.TEAM4);

    public override void Awake()
    {
        base.Awake();

        m_panelPos = m_goScrollPanel.transform.localPosition;
    }

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        m_goPanelList.depth = panelDepth + 1;
        m_goPanelCover.depth = panelDepth + 2;

        // The cast requires that the popup was opened with a FriendFriendlyMatchParam.
        m_matchParam = (FriendFriendlyMatchParam)param;

        if (m_matchParam.slotType == GameSlotType.SlotType.Team4)
        {
            m_goTitle.SetKey(StringKey_TEAM4);
        }
        else
        {
            m_goTitle.SetKey(StringKey_FFA2);
        }

        InitList();
    }

    IEnumerator InitScrollView()
    {
        yield return null;

        m_goScrollView.ResetPosition();
        SpringPanel.Begin(m_goScrollPanel.gameObject, m_panelPos, 35);
    }

    private void InitList()
    {
        m_goFriendEmpty.SetActive(false);
        // The scroll reset runs a frame later, after the rows below are filled and the grid is
        // repositioned.
        StartCoroutine("InitScrollView");

        var dic = UserData.Inst.friend.friendList;
        // The empty marker is shown only when the friend list has no entries.
        m_goFriendEmpty.SetActive(dic.Count == 0);

        // Makes sure at least dic.Count rows exist and hides all of them; the loop re-shows one
        // row per friend in dictionary order, so extra pooled rows stay hidden.
        LoadFriendItem(dic.Count);

        int i = 0;
        foreach (var pair in dic)
        {
            m_friendItem[i].gameObject.SetActive(true);
            m_friendItem[i].Init(i, FriendPopup.Tab.FriendList, pair.Value, this);
            ++i;
        }

        m_goGridFriendItem.Reposition();
    }

    private void LoadFriendItem(int count)
    {
        // Only the shortfall is created; if the pool already has enough rows, createCount is zero
        // or negative and nothing is added, while 3 pooled rows and 5 friends create 2.
        int createCount = count - m_friendItem.Count;
        for (int i = 0; i < createCount; i++)
        {
            GameObject go = NGUITools.AddChild(m_parentFriendItem, m_prefabFriendItem);

            // Every collider gets a UIDragScrollView bound to this list's scroll view, so dragging
            // on a row scrolls the list.
            Collider[] colliders = go.GetComponentsInChildren<Collider>();
            for(int ci=0; ci < colliders.Length; ci++)
            {
                UIDragScrollView scrollView = colliders[ci].GetComponent<UIDragScrollView>();
                if(scrollView == null)
                {
                    scrollView = colliders[ci].gameObject.AddComponent<UIDragScrollView>();
                }
                scrollView.scrollView = m_goScrollView;
            }

            m_friendItem.Add(go.GetComponent<FriendItem>());
        }

        for (int i = 0; i < m_friendItem.Count; i++)
        {
            m_friendItem[i].gameObject.SetActive(false);
        }
    }

    public void SendRequestFriendlyMatch(FriendInfo info)
    {
        GameSlotType.SlotType slotType = m_matchParam.slotType;

        // The matching popup is opened before the server request, so the request callback can find
        // it by type.
        PopupManager.Inst.AddPopup(new PVPFriendlyMatchingParam(PopupManager.PopupType.PvpFriendlyMatching, PVPFriendlyMatchingPopup.Step.ReqFriendlyMatch, info.nid, slotType));
        GameServerManager.Inst.OnReqFriendlyMatch(info.nid, slotType, CallbackRequestFriendlyMatch);
    }

    void CallbackRequestFriendlyMatch(bool success)
    {
        // If the matching popup was closed while the request was pending, the reply is ignored.
        if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching) == false)
            return;

        if (success)
        {
            PVPFriendlyMatchingPopup matchingPopup = (PVPFriendlyMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpFriendlyMatching);
            if (matchingPopup != null)
            {
                // Casts the lobby page at index 2 to PagePVP; both slot type arguments get the
                // matching popup's slot type.
                PagePVP pvpPage = (PagePVP)LobbyStage.Inst.pageList.pageList[2];
                pvpPage.SetMatchingSlotType(matchingPopup.slotType, matchingPopup.slotType);

                // Marks the coming match as not against AI, then saves and requests a CreateGroup
                // match with the chosen friend's nid.
                GameStage.Inst.isPVPAI = false;
                matchingPopup.SetStep(PVPFriendlyMatchingPopup.Step.StartMatching);
				StartCoroutine(
					UserData.Inst.SaveUserDataAndReqMatching(
	                matchingPopup.slotType,
	                GameServerMatch.MatchType.CreateGroup,
	                matchingPopup.friendInfo.nid,
	                CallbackFriendlyMatchGame));
            }
        }
        else
        {
            PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
        }
    }

    public void CallbackFriendlyMatchGame(bool success)
    {
        if (success == false )
        {
            // A failure that arrives while matching has been stopped leaves the popup alone; any
            // other failure closes the matching popup.
            if( GameServerManager.Inst.stopMatching == false )
                PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpFriendlyMatching);
        }
    }

    #region IFriendItemParent
    /// <summary>
    /// Only the list match callback does anything in this popup; the other item callbacks are
    /// empty.
    /// </summary>
    public void OnFriendItemClickedFriendItem(int index, FriendInfo friendInfo)
    {
    }
    public void OnFriendItemClickedListMatch(int index, FriendInfo friendInfo)
    {
        SendRequestFriendlyMatch(friendInfo);
    }
    public void OnFriendItemClickedDefriend(int index, FriendInfo friendInfo)
    {
    }
    public void OnFriendItemClickedInvite(int index, FriendInfo friendInfo)
    {
    }
    public void OnFriendItemClickedResRequest(int index, FriendInfo friendInfo, bool accept)
    {
    }
    /// <summary>
    /// Returning false makes each FriendItem label its match button with the invite text instead of
    /// the challenge text.
    /// </summary>
    public bool IsFriendList()
    {
        return false;
    }
    #endregion
}
