/*
 * Shows the state of a friendly match and, on close, decides what to cancel or start. Init finds
 * the friend in the user's friend list (or builds a placeholder with the same nid) and applies the
 * param's starting step. SetStep swaps the text, the loading animation and the close button.
 * Update re-enables closing once the StartMatching lock expires. ClosePopup acts on the current
 * step: it cancels the friend request, cancels matchmaking, or enters the game stage after the
 * MatchOk animation.
 */
using UnityEngine;
using System.Collections;

public class PVPFriendlyMatchingPopup : Popup
{
    public enum Step
    {
        Invalid = -1,
        ReqFriendlyMatch,    // 친구 매칭 요청 상태
        StartMatching,          // 매칭 시작 상태
        MatchOk,                    // 매칭 성공 상태
        Max
    }

    public GameObject m_goLoadingAni;
    public UILabel m_goText;
    public TweenAlpha m_goTextAlpha;

    public GameObject m_goBtClose;
    public GameObject m_goBtCloseDisable;

    PVPFriendlyMatchingParam m_matchingParam;

    FriendInfo m_friendInfo;

    /// <summary>
    /// Invalid until Init. A close while Invalid triggers none of the step actions.
    /// </summary>
    Step m_step = Step.Invalid;

    string TextKey_FFA2_WaitFriendAccept = StringKey.friend_match_desc1_a;
    string TextKey_FFA2_Matching = StringKey.friend_match_desc1_b;
    string TextKey_TEAM4_WaitFriendAccept = StringKey.friend_match_team_desc1_a;
    string TextKey_TEAM4_Matching = StringKey.friend_match_team_desc1_b;
    string TextKey_MatchOk = StringKey.popup_pvp_match_desc2;
    const float CancelDisableTime = 5f; // 요청하면 5초간은 팝업을 닫을 수 없다.
    /// <summary>
    /// An absolute Time.time deadline; 0 means closing is not locked.
    /// </summary>
    float m_cancelDisableTime = 0f;


    // Getter
    public FriendInfo friendInfo { get { return m_friendInfo; } }
    public GameSlotType.SlotType slotType { get { return m_matchingParam.slotType; } }

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        m_matchingParam = (PVPFriendlyMatchingParam)param;

        if (UserData.Inst.friend.friendList.TryGetValue(m_matchingParam.nid, out m_friendInfo) == false)
        {
            // Placeholder for a friend not in the list; its empty nickname shows as an empty name
            // in the texts.
            m_friendInfo = new FriendInfo(m_matchingParam.nid, 0, string.Empty, string.Empty, false, false);
        }

        // 초기화
        SetCloseEnable(true);
        m_cancelDisableTime = 0f;
        SetStep(m_matchingParam.initStep);
    }

    public override void OnClickedEmptySpace()
    {
        // Taps outside the popup are ignored while the lock is active.
        if (m_cancelDisableTime > 0f)
        {
            return; // 매칭 시작 후 5초간은 팝업을 닫을 수 없다
        }

        base.OnClickedEmptySpace();
    }

    void Update()
    {
        // For example, StartMatching at Time.time 12 sets the deadline to 17. The first frame
        // after 17 clears it and restores the close button.
        if (m_cancelDisableTime != 0f && Time.time > m_cancelDisableTime)
        {
            m_cancelDisableTime = 0f;
            SetCloseEnable(true);
        }
    }

    /// <summary>
    /// 팝업의 표현을 변경한다.
    /// </summary>
    public void SetStep(Step step)
    {
        m_step = step;

        switch (step)
        {
            case Step.ReqFriendlyMatch: // 친구 매칭 요청 상태
                // Team4 uses the team texts; every other slot type uses the FFA2 texts.
                m_goText.SetKey(m_matchingParam.slotType == GameSlotType.SlotType.Team4 ? TextKey_TEAM4_WaitFriendAccept : TextKey_FFA2_WaitFriendAccept);
                m_goText.SetParam(m_friendInfo.nickName);
                m_goText.alpha = 1f;
                m_goTextAlpha.enabled = false;
                m_goLoadingAni.SetActive(true);
                SetCloseEnable(true);
                m_cancelDisableTime = 0f;
                break;

            case Step.StartMatching:	// 매칭 시작 상태
                m_goText.SetKey(m_matchingParam.slotType == GameSlotType.SlotType.Team4 ? TextKey_TEAM4_Matching : TextKey_FFA2_Matching);
                m_goText.alpha = 1f;
                m_goTextAlpha.enabled = false;
                m_goLoadingAni.SetActive(true);
                SetCloseEnable(false);
                // Starts the 5-second lock, cleared by Update.
                m_cancelDisableTime = Time.time + CancelDisableTime;
                break;

            case Step.MatchOk:	// 매칭 성공 상태
                // No deadline is set here, so closing stays disabled until the coroutine closes
                // the popup itself.
                SetCloseEnable(false);
                m_cancelDisableTime = 0f;
                StartCoroutine("CoUpdateMatchingOk");
                break;
        }
    }

    IEnumerator CoUpdateMatchingOk()
    {
        m_goTextAlpha.enabled = true;
        m_goTextAlpha.ResetToBeginning();

        // The text is swapped at the halfway point of the fade.
        yield return new WaitForSeconds(m_goTextAlpha.duration / 2f);

        m_goText.SetKey(TextKey_MatchOk);
        m_goLoadingAni.SetActive(false);

        yield return new WaitForSeconds(m_goTextAlpha.duration / 2f);

        yield return new WaitForSeconds(0.5f);

        // Closes with m_step still MatchOk, so ClosePopup switches to the game stage.
        ClosePopup();
    }

    public override void ClosePopup()
    {
        // The base close runs before the step actions.
        base.ClosePopup();

        switch (m_step)
        {
            case Step.ReqFriendlyMatch:
                GameServerManager.Inst.SetFriendlyMatchCancel();
                break;

            case Step.StartMatching:
                GameServerManager.Inst.SetMatchGameCancel();
                GameServerManager.Inst.OnMatchGameCancel(true, slotType);
                break;

            case Step.MatchOk:
                StageManager.Inst.ChangeStage(StageManager.StageType.Game);
                break;
        }
    }

    void SetCloseEnable(bool enable)
    {
        m_goBtClose.SetActive(enable);
        m_goBtCloseDisable.SetActive(!enable);

        // The Android back button follows the same enabled state as the close button.
        m_isAndroidBackButtonClose = enable;
    }
}
