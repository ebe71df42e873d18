/*
 * Holds the slot type and the AI-mode flag for PVPMatchingPopup. The slot type picks the waiting
 * text, and the flag decides whether a cancelled match is also reported with OnMatchGameCancel.
 */
using UnityEngine;

public class PVPMatchingParam : PopupParam
{
    GameSlotType.SlotType m_slotType;
    bool m_isAIMode;

    public PVPMatchingParam(PopupManager.PopupType popupType, GameSlotType.SlotType slotType, bool isAIMode, Popup.Callback func = null)
        : base(popupType, func)
    {
        m_slotType = slotType;
        m_isAIMode = isAIMode;
    }

    public GameSlotType.SlotType slotType { get { return m_slotType; } }

    public bool isAIMode { get { return m_isAIMode; } }
}
