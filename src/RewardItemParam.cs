/*
 * Parameters for the reward item popup: the amount, whether the reward is cash, and the item and
 * glow sprite names, set once by the constructor and read through getter-only properties.
 */
using UnityEngine;

public class RewardItemParam : PopupParam
{
    int m_itemNum;
    /// <summary>
    /// The constructor overwrites these defaults every time, since it is the only constructor.
    /// </summary>
    bool m_isCash = true;
    string m_itemSpriteName = string.Empty;
    string m_itemGlowSpriteName = string.Empty;

    public RewardItemParam(PopupManager.PopupType popupType, int itemNum, bool isCash, string itemSpriteName, string itemGlowSpriteName, Popup.Callback func = null) : base(popupType, func)
    {
        m_itemNum = itemNum;
        m_isCash = isCash;
        m_itemSpriteName = itemSpriteName;
        m_itemGlowSpriteName = itemGlowSpriteName;
    }

    public int itemNum { get { return m_itemNum; } }
    public bool isCash { get { return m_isCash; } }
    public string itemSpriteName { get { return m_itemSpriteName; } }
    public string itemGlowSpriteName { get { return m_itemGlowSpriteName; } }
}
