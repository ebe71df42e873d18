/*
 * A bundle of a notice's type, title key and parameters, and message key and parameters, handed to
 * Notice.Init. Every value is set once in the constructor, and the getters expose them read-only.
 * Keys are typed as object, and Notice turns msgKey into a string with ToString.
 */
using UnityEngine;

public class NoticeParam : PopupParam
{
    private Notice.Type m_type;
    object m_titleKey;
    object[] m_titleParam;
    object m_msgKey;
    object[] m_msgParam;

    public NoticeParam(PopupManager.PopupType popupType, Notice.Type type, object titleKey, object[] titleParam, object msgKey, object[] msgParam, Popup.Callback func = null )
        : base(popupType, func)
    {
        // The callback goes to the base constructor; the private Init only stores the notice
        // fields.
        Init(type, titleKey, titleParam, msgKey, msgParam, func);
    }

    public Notice.Type type{ get { return m_type; } }
    public object titleKey { get { return m_titleKey; } }
    public object[] titleParam { get { return m_titleParam; } }
    public object msgKey { get { return m_msgKey; } }
    public object[] msgParam { get { return m_msgParam; } }

    void Init(Notice.Type type, object titleKey, object[] titleParam, object msgKey, object[] msgParam, Popup.Callback func)
    {
        m_type = type;
        m_titleKey = titleKey;
        m_titleParam = titleParam;
        m_msgKey = msgKey;
        m_msgParam = msgParam;
    }

}
