/*
 * Carries result data for PVPGameResultPopup: the slot type, the final rank, and the before and
 * after values of rank points (Elo) and coins. The popup counts each from-value up or down to its
 * to-value and uses the Elo pair to decide whether the grade icon changes.
 */
using UnityEngine;

public class PVPGameResultParam : PopupParam
{
    GameSlotType.SlotType m_slotType;
    int m_rank;
    int m_fromEloNum;
    int m_toEloNum;
    int m_fromCoin;
    int m_toCoin;

    public PVPGameResultParam(PopupManager.PopupType popupType, GameSlotType.SlotType slotType, int rank,
                                int fromEloNum, int toEloNum, int fromCoin, int toCoin,
                                Popup.Callback func)
        : base(popupType, func)
    {
        m_slotType = slotType;
        // 1-based. InitRank hides the rank image for 0, for Team4, or for a rank outside 1 to 4.
        m_rank = rank;
        m_fromEloNum = fromEloNum;
        m_toEloNum = toEloNum;
        m_fromCoin = fromCoin;
        m_toCoin = toCoin;
    }

    public GameSlotType.SlotType slotType { get { return m_slotType; } }
    public int rank { get { return m_rank; } }
    public int fromEloNum { get { return m_fromEloNum; } }
    public int toEloNum { get { return m_toEloNum; } }
    public int fromCoin { get { return m_fromCoin; } }
    public int toCoin { get { return m_toCoin; } }
}
