/*
 * Terms agreement popup: two checkboxes for the game terms and the user policy, an All toggle, and
 * an OK button usable only when both are checked. Agreeing saves both flags and closes.
 * Back-button and empty-space closing are disabled, so Agree is the only way out.
 */
using UnityEngine;

public class TermsPopup : Popup
{
    public GameObject m_goCheckedGame;
    public GameObject m_goCheckedUser;
    public GameObject m_goCheckedAll;
    public GameObject m_goOk;
    public GameObject m_goOkDisable;

    bool m_termsGame;
    bool m_termsUser;

    public override void Awake()
    {
        base.Awake();

        m_termsGame = false;
        m_termsUser = false;

        // The back button cannot close the popup; the empty OnClickedEmptySpace override also
        // blocks closing by tapping outside.
        m_isAndroidBackButtonClose = false;
    }

    public override void OnClickedEmptySpace()
    {
    }

    void Update()
    {
        // Every frame the checkmarks and the OK button state are rebuilt from the two flags.
        m_goCheckedGame.SetActive(m_termsGame);
        m_goCheckedUser.SetActive(m_termsUser);
        m_goCheckedAll.SetActive(m_termsGame && m_termsUser);

        if (m_termsGame && m_termsUser)
        {
            m_goOk.SetActive(true);
            m_goOkDisable.SetActive(false);
        }
        else
        {
            m_goOk.SetActive(false);
            m_goOkDisable.SetActive(true);
        }
    }

    public void OnClickedGameChecked()
    {
        m_termsGame = !m_termsGame;
    }

    public void OnClickedGameShow()
    {
        // Opens the terms of service page in an external browser.
        Application.OpenURL("http://www.gamestudio.example/terms_of_service.html");
    }

    public void OnClickedUserChecked()
    {
        m_termsUser = !m_termsUser;
    }

    public void OnClickedUserShow()
    {
        Application.OpenURL("http://www.gamestudio.example/privacy_policy.html");
    }

    public void OnClickedAll()
    {
        // If both boxes are checked, All clears both; otherwise it checks both.
        if (m_termsGame && m_termsUser)
        {
            m_termsGame = false;
            m_termsUser = false;
        }
        else
        {
            m_termsGame = true;
            m_termsUser = true;
        }
    }

    public void OnClickedAgree()
    {
        // Does nothing until both boxes are checked.
        if(m_termsGame && m_termsUser)
        {
            UserData.Inst.userStuff.termsGame = true;
            UserData.Inst.userStuff.termsUser = true;
            UserData.Inst.Save();
            ClosePopup();
        }
    }
}
