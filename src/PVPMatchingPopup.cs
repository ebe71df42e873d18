/*
 * A waiting popup for PVP matchmaking. Init shows the FFA2 or team text and sets a 180-second
 * deadline, and Update closes the popup once that deadline passes. SetMatchingOk marks success and
 * plays the fade before closing. ClosePopup either cancels matchmaking (also reporting it when not
 * in AI mode) or, after success, enters the game stage.
 */
using UnityEngine;
using System.Collections;

public class PVPMatchingPopup : Popup
{
    public GameObject m_goLoadingAni;
    public UILabel m_goText;
    public TweenAlpha m_goTextAlpha;

    public GameObject m_goBtClose;
    public GameObject m_goBtCloseDisable;

    PVPMatchingParam m_matchingParam;

    bool m_isMatchingOk = false;	// 매칭 성공 실패 완료 된 상태를 명시한다.
    const float WaitCancelTime = 180f;
    /// <summary>
    /// An absolute Time.time deadline; 0 means it has already fired.
    /// </summary>
    float m_cancelTime;	// 캔슬할 수 있는 시간

    string TextKey_MatchingFFA2 = StringKey.popup_pvp_match_desc1;
    string TextKey_MatchingNotFFA2 = StringKey.popup_pvp_team_match_desc1;
    string TextKey_MatchOk = StringKey.popup_pvp_match_desc2;

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        m_matchingParam = (PVPMatchingParam)param;

        // Only FFA2 uses the single-player text; every other slot type shows the team text.
        m_goText.SetKey(m_matchingParam.slotType == GameSlotType.SlotType.FFA2 ? TextKey_MatchingFFA2 : TextKey_MatchingNotFFA2);

        m_goText.alpha = 1f;
        m_goTextAlpha.enabled = false;
        m_goLoadingAni.SetActive(true);

        m_isMatchingOk = false;
        // For example, an Init at Time.time 30 closes the popup automatically at 210.
        m_cancelTime = Time.time + WaitCancelTime;
    }

    public override void OnClickedEmptySpace()
    {

        base.OnClickedEmptySpace();
    }

    void Update()
    {
        // The timeout closes through ClosePopup, which cancels matchmaking unless success was
        // already recorded.
        if (m_cancelTime != 0f && Time.time > m_cancelTime)
        {
            m_cancelTime = 0f;
            ClosePopup();
        }
    }

    /// <summary>
    /// 매칭이 성공했다고 처리하다가
    /// 일시적인 오류로 매칭 팝업이 닫히는 일을 방지하자
    /// </summary>
    public void SetMatchingOk()
    {
        // Set before the fade, so any close during it takes the game-stage path.
        m_isMatchingOk = true;
        // 성공했으니 연출 후에 팝업을 닫고 게임으로 진입
        StartCoroutine("CoUpdateMatchingOk");
    }

    IEnumerator CoUpdateMatchingOk()
    {
        m_goTextAlpha.enabled = true;
        m_goTextAlpha.ResetToBeginning();

        // The text switches to the success key at the halfway point of the fade.
        yield return new WaitForSeconds(m_goTextAlpha.duration / 2f);

        m_goText.SetKey(TextKey_MatchOk);
        m_goLoadingAni.SetActive(false);

        yield return new WaitForSeconds(m_goTextAlpha.duration / 2f);
        yield return new WaitForSeconds(0.5f);

        ClosePopup();
    }

    public override void ClosePopup()
    {
        base.ClosePopup();

        // A close without success cancels matchmaking. The extra cancel report is skipped in AI
        // mode.
        if (m_isMatchingOk == false)
        {
            GameServerManager.Inst.SetMatchGameCancel();
            if (m_matchingParam.isAIMode == false)
            {
                GameServerManager.Inst.OnMatchGameCancel(true, m_matchingParam.slotType);
            }
        }
        else
        {
            StageManager.Inst.ChangeStage(StageManager.StageType.Game);
        }
    }
}
