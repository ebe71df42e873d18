/*
 * Carries the friend's nid, the slot type and the starting step for PVPFriendlyMatchingPopup. The
 * popup looks up the friend by nid and passes initStep to SetStep.
 */
using UnityEngine;

public class PVPFriendlyMatchingParam : PopupParam
{
    PVPFriendlyMatchingPopup.Step m_initStep;
    int m_nid;
    GameSlotType.SlotType m_slotType;

    public PVPFriendlyMatchingParam(PopupManager.PopupType popupType, PVPFriendlyMatchingPopup.Step initStep,
                                        int nid, GameSlotType.SlotType slotType, Popup.Callback func = null)
        : base(popupType, func)
    {
        m_initStep = initStep;
        m_nid = nid;
        m_slotType = slotType;
    }

    /// <summary>
    /// Unlike the other properties, initStep can be changed after construction.
    /// </summary>
    public PVPFriendlyMatchingPopup.Step initStep { get { return m_initStep; } set { m_initStep = value; } }
    public int nid { get { return m_nid; } }
    public GameSlotType.SlotType slotType { get { return m_slotType; } }
}
