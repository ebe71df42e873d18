/*
 * A general message popup with one button set for each Type. Init resets m_return to None and
 * activates only the button object whose index equals the param's type. Each button handler
 * records its ReturnNotice value and then closes. When the popup closes without a button press,
 * ClosePopup fills in a default based on the type.
 */
using UnityEngine;

/// <summary>
/// 알림 팝업
/// </summary>
public class Notice : Popup
{
    /// <summary>
    /// Type.Max는 프리팹에 설정된 Table의 수다.
    /// Notice의 Type 과 Prefab(Table)의 개수가 맞지 않으면 assert 된다.
    /// </summary>
    public enum Type
    {
        Ok,
        OkCancel,
        YesNo,

        OkClose,

        Cancel,

        /// <summary>
        /// Max is the number of types. Init indexes m_goButton from 0 to Max-1, so the array length
        /// must equal Max.
        /// </summary>
        Max
    }

    public enum ReturnNotice
    {
        /// <summary>
        /// None means no button has been pressed yet; ClosePopup replaces it with a default.
        /// </summary>
        None = -1,
        Ok,
        Cancel,
        Yes,
        No,
        Close
    }

    public UILabel m_goTitle;
    public UILabel m_goMessage;

    /// <summary>
    /// One entry for each Type, indexed by the enum's value.
    /// </summary>
    public GameObject[] m_goButton;

    Type m_type;


    public override void Awake()
    {
        base.Awake();
        // This only logs the mismatch; Init still indexes all Max entries.
        if (m_goButton.Length != (int)Type.Max)
        {
            Debug.LogError("[Notice] Error m_goButton.Length != (int)Type.Max " + m_goButton.Length + "/" + (int)Type.Max);
        }
    }

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        m_panel.alpha = 1f;

        m_return = (int)ReturnNotice.None;

        NoticeParam noticeParam = (NoticeParam)param;

        m_type = noticeParam.type;

        for (int index = 0; index < (int)Type.Max; ++index)
        {
            // For example, OkCancel (value 1) activates m_goButton[1] and hides all the others.
            m_goButton[index].SetActive(index == (int)noticeParam.type);
        }

        // msgKey can be any object, and ToString turns it into the localization key.
        m_goMessage.SetKey(noticeParam.msgKey.ToString());
        m_goMessage.SetParam(noticeParam.msgParam);
    }


    // NoticePopup에서 버튼을 누를 때 호출
    public override void OnClickedOk()
    {
        m_return = (int)ReturnNotice.Ok;
        ClosePopup();
    }

    public void OnClickedClose()
    {
        m_return = (int)ReturnNotice.Close;
        ClosePopup();
    }

    public void OnClickedCancel()
    {
        m_return = (int)ReturnNotice.Cancel;
        ClosePopup();
    }


    public void OnClickedYes()
    {
        m_return = (int)ReturnNotice.Yes;
        ClosePopup();
    }

    public void OnClickedNo()
    {
        m_return = (int)ReturnNotice.No;
        ClosePopup();
    }

    public override void ClosePopup()
    {
        // Defaults apply only when no button was pressed: Ok gives Ok, OkCancel gives Cancel,
        // YesNo gives No, and both OkClose and Cancel give Close.
        if (m_return == (int)ReturnNotice.None)
        {
            switch (m_type)
            {
                case Type.Ok:
                    m_return = (int)ReturnNotice.Ok;
                    break;
                case Type.OkCancel:
                    m_return = (int)ReturnNotice.Cancel;
                    break;
                case Type.YesNo:
                    m_return = (int)ReturnNotice.No;
                    break;
                case Type.OkClose:
                    m_return = (int)ReturnNotice.Close;
                    break;
                case Type.Cancel:
                    m_return = (int)ReturnNotice.Close;
                    break;

                default:
                    Debug.LogError("[popup] invalid Notice Type : " + m_type);
                    break;
            }
        }
        base.ClosePopup();
    }
}
