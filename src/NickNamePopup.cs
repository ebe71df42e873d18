/*
 * Lets the player edit a nickname and submit it to the server. Init fills the input with the
 * current nickname and shows the price from the param. Every LateUpdate, UpdateUI switches the
 * save button between its enabled and disabled copies based on the label text.
 * OnClickedInputChange copies the input into the label, and the change flow checks that label.
 * OnClickedChange asks for confirmation when there is a price, OnCallBackChange runs the cash,
 * whitespace, length, filter and AI-name checks, and OnCallbackSave reports the server's answer.
 * The label, not the input field, holds the value that is checked and sent.
 */
using UnityEngine;

/// <summary>
/// 닉네임 팝업
/// </summary>
public class NickNamePopup : Popup
{
    public UIInput m_goInput;
    public UILabel m_goNickNameText;
    /// <summary>
    /// The save button has two copies, and UpdateUI keeps exactly one of them active.
    /// </summary>
    public GameObject m_goBtNickNameSave;
    public GameObject m_goBtNickNameSaveDisable;

    /// <summary>
    /// 초대 가능한 닉네임의 최소 길이
    /// </summary>
    const int NickNameLengthMin = 1;

    /// <summary>
    /// 초대 가능한 닉네임의 최대 길이
    /// </summary>
    const int NickNameLengthMax = 10;

    /// <summary>
    /// Set in Init by casting the popup param. OnClickedChange reads its price, so Init must run
    /// before any click.
    /// </summary>
    private NickNameParam m_param;

    public UILabel m_goNickNamePriceText;


    #region callback지정
    /// <summary>
    /// NickName 초기화용
    /// </summary>
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        // Only the input is filled here; the label changes only through OnClickedInputChange or a
        // successful SetNickNameResult.
        m_goInput.value = UserData.Inst.nickName;

        m_param = (NickNameParam)param;

        if (m_goNickNamePriceText != null)
        {
            // The price label is optional, so it is filled only when it is assigned.
            m_goNickNamePriceText.SetParam(m_param.nickNamePrice);
        }
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
        // Refreshes the button state once more after the base close.
        UpdateUI();
    }

    #endregion

    private void LateUpdate()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Save is enabled only when the label holds 1 to 10 UTF-16 characters and differs from the
        // current nickname. An unchanged name, an empty label or an 11-character name all show the
        // disabled copy.
        if (m_goNickNameText.text.Length >= NickNameLengthMin && m_goNickNameText.text.Length <= NickNameLengthMax && m_goNickNameText.text != UserData.Inst.nickName)
        {
            m_goBtNickNameSave.SetActive(true);
            m_goBtNickNameSaveDisable.SetActive(false);
        }
        else
        {
            m_goBtNickNameSave.SetActive(false);
            m_goBtNickNameSaveDisable.SetActive(true);
        }
    }

    /// <summary>
    /// 닉네임 변경 결과를 보고 
    /// 팝업 메세지 표시 및 닉네임의 변경이 가능하다면 팝업의 텍스트에 표시해준다
    /// </summary>
    public void SetNickNameResult(string nickName, bool ret)
    {
        // A failed result leaves the label as it was.
        if (ret == true)
        {
            m_goNickNameText.text = nickName;
        }
    }

    /// <summary>
    /// 닉네임에 공백이 있는지 검사 (반대로 isWhiteSpace는 공백인지 검사)
    /// </summary>
    bool FindWhitespace(string input)
    {
        // Returns at the first whitespace character; an empty string returns false.
        for (int i = 0; i < input.Length; i++)
        {
            char letter = input[i];
            if (char.IsWhiteSpace(letter))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///  text에서 공백을 제거
    /// </summary>
    string RemoveWhitespace(string input)
    {
        // The buffer is the full input length because the output can never be longer, and j counts
        // the characters kept. For "a b", only 'a' and 'b' are copied, j is 2, and the result is
        // "ab".
        int j = 0, inputlen = input.Length;
        char[] newarr = new char[inputlen];

        for (int i = 0; i < inputlen; ++i)
        {
            char tmp = input[i];

            if (!char.IsWhiteSpace(tmp))
            {
                newarr[j] = tmp;
                j++;
            }
        }
        return new string(newarr, 0, j);
    }


    #region 입력 폼
    /// <summary>
    /// 닉네임 변경
    /// </summary>
    public void OnClickedChange()
    {
        // With a price, the OkCancel notice passes its result to OnCallBackChange. With a zero
        // price, the callback is called directly with 0, which it treats as accepted.
        if (m_param.nickNamePrice != 0)
        {
            PopupManager.Inst.AddNoticeSimpleText(Notice.Type.OkCancel, string.Format(ExLocalization.Instance.GetString(StringKey.popup_notice_nickname_change_ok), m_param.nickNamePrice), OnCallBackChange);
        }
        else
        {
            OnCallBackChange(0);
        }
    }

    /// <summary>
    /// 닉네임 변경 팝업창 이벤트
    /// </summary>
    private void OnCallBackChange(int ret)
    {
        // 0 is ReturnNotice.Ok. Cancel, or closing the OkCancel notice without pressing a button
        // (which Notice turns into Cancel), does nothing.
        if (ret == 0)
        {
            // Blocks only when no free changes remain and cash is below the change price from the
            // CSV system values.
            if (UserData.Inst.dynamic.nickNameFreeChangeCount <= 0 && UserData.Inst.dynamic.cash < (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.NickNameChangePrice))
            {
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.popup_notice_nickname_change_lack_cash);
                return;
            }

            // The label text is what gets validated and sent, so the input must have been copied
            // over through OnClickedInputChange.
            string nickName = m_goNickNameText.text;

            if (FindWhitespace(nickName))
            {
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.popup_notice_char_error);
                return;
            }

            // Same 1 to 10 bounds as UpdateUI. An empty label fails here, because the whitespace
            // check passes on empty.
            if (nickName.Length < NickNameLengthMin || nickName.Length > NickNameLengthMax)
            {
                // 변경 불가능한 닉네임
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.popup_notice_char_error);
                return;
            }

            if (FilterText.Instance.IsHasFilterText(nickName))
            {
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.popup_notice_char_error);
                return;
            }

            // AI와 닉네임이 같으면 닉네임 변경 불가능
            if (CSVManager.Inst.IsSameAIName(nickName) == true)
            {
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.popup_notice_char_error);
                return;
            }

            // The request coroutine runs on this popup, and the result comes back through
            // OnCallbackSave.
            StartCoroutine(ProtocolManager.Inst.ChangeNickName(nickName, OnCallbackSave));
        }
    }

    /// <summary>
    /// 닉네임 변경 서버정보 보내고 요청 성공시 호출되는 콜백함수
    /// </summary>
    void OnCallbackSave(int ret, ProtocolError error, int errorCode)
    {
        // States other than Ok and Error produce no reaction.
        switch ((ProtocolState)ret)
        {
            case ProtocolState.Ok:
                PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.change_nickname_complete);
                // The popup closes after the success notice is queued, and the role log is then
                // sent from a coroutine.
                ClosePopup();

                StartCoroutine(GlobalLog.Inst.SendRolebuildLog());
                break;

            case ProtocolState.Error:
                PopupManager.Inst.AddProtocolErroNotice((int)Protocol.ChangeNickName, (int)error, errorCode);
                break;
        }
    }

    public void OnClickedInputSummit()
    {
        m_goInput.SaveValue();
    }

    public void OnClickedInputChange()
    {
        m_goNickNameText.text = m_goInput.value;
    }
    #endregion
}
