/*
 * Keeps a static reference to the instance that ran Awake last; Inst stays null until then.
 */
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    static private FacebookManager m_inst = null;

    static public FacebookManager Inst
    {
        get { return m_inst; }
    }

    void Awake()
    {
        m_inst = this;
    }
}
