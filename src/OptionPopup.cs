/*
 * An options popup for sound toggles, the Facebook login state, achievements, language, nickname
 * change and a developer command input. Init sets the command panel depth and calls UpdateUI, and
 * LateUpdate calls it again every frame, so the on/off objects always mirror UserData. Toggle
 * handlers only change UserData and SoundManager, and the screen follows on the next LateUpdate.
 * ClosePopup saves UserData so the changes persist. The nickname button opens a free or paid
 * nickname popup depending on the remaining free changes.
 */
using UnityEngine;

/// <summary>
/// 옵션 팝업
/// </summary>
public class OptionPopup : Popup
{
    public GameObject m_goBgmOn;
    public GameObject m_goBgmOff;
    public GameObject m_goSfxOn;
    public GameObject m_goSfxOff;
    public GameObject m_goFacebookLogin;
    public GameObject m_goFacebookLoginDisable;
    public GameObject m_goAchievement;
    public GameObject m_goAchievementDisable;
    /// <summary>
    /// Every icon is forced active in Awake, whatever its prefab state.
    /// </summary>
    public GameObject[] m_goIconGoogleAchievement;

    public UILabel m_goVersionAndId;

    public UIPanel m_goPanelSystemCmd;
    public GameObject m_goSystemCmd;
    public UILabel m_goSystemCmdText;
    public UILabel m_goSystemCmdLog;

    #region override 함수들

    public override void Awake()
    {
        base.Awake();

        // 무조건 초기화 시 모두 active
        for (int i = 0; i < m_goIconGoogleAchievement.Length; ++i)
        {
            m_goIconGoogleAchievement[i].SetActive(true);
        }
    }

    /// <summary>
    /// Options가치 초기화 처리후 UI 갱신
    /// </summary>
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        // One above the popup's depth, so the command panel draws over it.
        m_goPanelSystemCmd.depth = panelDepth + 1;
        m_goVersionAndId.SetParam(Version.Inst.ShowVersion, UserData.Inst.memberNo);
        UpdateUI();
    }

    private void LateUpdate()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {

        if (m_goFacebookLogin != null && m_goFacebookLoginDisable != null)
        {
            // Login is shown as disabled once the account is a Facebook or guest account.
            if (UserData.Inst.isFacebookId || UserData.Inst.isGuestID)
            {
                m_goFacebookLogin.SetActive(false);
                m_goFacebookLoginDisable.SetActive(true);
            }
            else
            {
                m_goFacebookLogin.SetActive(true);
                m_goFacebookLoginDisable.SetActive(false);
            }
        }

        // Version and member number are refreshed every frame as well as in Init.
        m_goVersionAndId.SetParam(Version.Inst.ShowVersion, UserData.Inst.memberNo);

        // BGM	 UI갱신
        m_goBgmOff.SetActive(!UserData.Inst.userStuff.bgmOn);
        m_goBgmOn.SetActive(UserData.Inst.userStuff.bgmOn);

        // Sfx 설정	UI갱신
        m_goSfxOff.SetActive(!UserData.Inst.userStuff.sfxOn);
        m_goSfxOn.SetActive(UserData.Inst.userStuff.sfxOn);

        // 로그인 된 상태면 업적 보기 버튼 활성화, 아니면 활성화 안된 모양으로
        if (m_goAchievement != null && m_goAchievementDisable != null)
        {
            // The achievement button is enabled only when retForAuth is true.
            m_goAchievement.SetActive(UserData.Inst.retForAuth == true);
            m_goAchievementDisable.SetActive(UserData.Inst.retForAuth == false);
        }

        m_goSystemCmd.SetActive(IsShowSystemCmd());
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
        // The sound toggles change only the in-memory UserData, and this save on close stores
        // them.
        UserData.Inst.Save();
    }
    #endregion

    #region BGM

    /// BGM ON 버튼
    public void OnClickedBgmToOn()
    {
        // The flag drives the button state in UpdateUI, and SoundManager applies the change at
        // once.
        UserData.Inst.userStuff.bgmOn = true;
        SoundManager.Inst.SetEnableBgm(true);
    }

    /// BGM OFF 버튼
    public void OnClickedBgmToOff()
    {
        UserData.Inst.userStuff.bgmOn = false;
        SoundManager.Inst.SetEnableBgm(false);
    }

    #endregion

    #region sfx

    /// SFX ON 버튼
    public void OnClickedSfxToOn()
    {
        UserData.Inst.userStuff.sfxOn = true;
        SoundManager.Inst.SetEnableSfx(true);
    }

    /// SFX OFF 버튼
    public void OnClickedSfxToOff()
    {
        UserData.Inst.userStuff.sfxOn = false;
        SoundManager.Inst.SetEnableSfx(false);
    }
    #endregion

    public void OnClickedRanking()
    {
        UserData.Inst.PlatformLeaderBoardShow(null);
    }

    public void OnClickedAchieve()
    {
        UserData.Inst.PlatformAchievementShow();
    }

    public void OnClickedLanguage()
    {
        PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.Language, null), false);
    }

    public void OnFacebookLogin()
    {
    }

    public void OnClickedSendEmail()
    {
        AdwareManager.Inst.SendEmail();
    }


    #region SystemCmd Input

    bool IsShowSystemCmd()
    {
        return Content.isEnableSystemCmd;
    }

    public void SetSystemCmdResult(string systemCmd, bool ret)
    {
        // For a command X with ret false, the log reads "X result:Fail!".
        string str = string.Format("{0} result:{1}", systemCmd, ret ? "Ok!" : "Fail!");
        m_goSystemCmdLog.text = str;
    }
    public void OnClickedSendSystemCmd()
    {
        string systemCmd = m_goSystemCmdText.text;
        Debug.Log(string.Format("[Test] OnClickedSendSystemCmd ({0})", systemCmd));

        // The coroutine is started by name on the GameServerManager object, so it runs there
        // rather than on this popup. The input is cleared right after.
        GameServerManager.Inst.StartCoroutine("CoSystemCmd", systemCmd);
        m_goSystemCmdText.text = string.Empty;

        m_goSystemCmdLog.text = string.Format("{0} sending", systemCmd);
    }

    #endregion

    #region 닉네임
    /// <summary>
    /// 닉네임 변경
    /// </summary>
    public void OnClickedNickName()
    {
        // With free changes left, the free-change popup opens at price 0; otherwise, the paid
        // popup gets its price from the CSV system values.
        if (UserData.Inst.dynamic.nickNameFreeChangeCount > 0)
        {
            PopupManager.Inst.AddPopup(new NickNameParam(PopupManager.PopupType.NickNameFreeChange, 0, null), false);
        }
        else
        {
            PopupManager.Inst.AddPopup(new NickNameParam(PopupManager.PopupType.NickName, (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.NickNameChangePrice), null), false);
        }
    }
    #endregion

    /// <summary>
    /// Facebook 로그인 Delegate
    /// </summary>
    public void OnCallbackLoginFacebook(bool success)
    {
        if (success == true)
        {
            // A successful login reloads scene index 0.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }
    }

}
