/*
 * Keeps the top bar's cash and coin labels in step with UserData, writing a label only when its
 * value changes, and hides the menu button while the lobby menu popup is open. During the
 * tutorial, the cash, coin and menu buttons do nothing. Otherwise cash and coin open the shop page
 * and menu adds the lobby menu popup.
 */
using UnityEngine;

public class PageTop : MonoBehaviour
{
    public UILabel m_goCashCount;
    public UILabel m_goCoinCount;

    /// <summary>
    /// Last values written to the labels; they start at 0, so a label is first written once its
    /// value is not 0.
    /// </summary>
    private int m_currCash;
    private int m_currCoin;

    public GameObject m_goMenu;
    
    public void LateUpdate()
    {
        if (m_currCash != UserData.Inst.cash)
        {
            m_goCashCount.SetParam(UserData.Inst.cash);
            m_currCash = UserData.Inst.cash;
        }

        if (m_currCoin != UserData.Inst.coin)
        {
            m_goCoinCount.SetParam(UserData.Inst.coin);
            m_currCoin = UserData.Inst.coin;
        }

        if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.LobbyMenu))
        {
            m_goMenu.SetActive(false);
        }
        else
        {
            m_goMenu.SetActive(true);
        }
    }


    public void OnClickedCash()
    {
        if (UserData.Inst.dynamic.isTutorial)
        {
            return;
        }

        LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, true);    
    }

    public void OnClickedCoin()
    {
        if (UserData.Inst.dynamic.isTutorial)
        {
            return;
        }

        LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, true);  
    }

    public void OnClickedMenu()
    {
        if (UserData.Inst.dynamic.isTutorial)
        {
            return;
        }

        PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.LobbyMenu, null), false);
    }
}
