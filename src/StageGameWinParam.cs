/*
 * Parameters for the stage-win popup: the stage key, the displayed stage number, points, the
 * number of stars earned and the coin reward.
 */
using UnityEngine;

public class StageGameWinParam : PopupParam
{
    int m_stageNum;
    int m_stageNo;
    int m_gamePoint;
    int m_starCount;
    int m_rewardCoin;

    public StageGameWinParam(PopupManager.PopupType popupType, int stageNum, int stageNo, int gamePoint, int starCount, int rewardCoin, Popup.Callback func = null)
        : base(popupType, func)
    {
        m_stageNum = stageNum;
        m_stageNo = stageNo;
        m_gamePoint = gamePoint;
        m_starCount = starCount;
        m_rewardCoin = rewardCoin;
    }

    public int stageNum { get { return m_stageNum; } }
    public int stageNo { get { return m_stageNo; } }
    public int gamePoint { get { return m_gamePoint; } }
    public int starCount { get { return m_starCount; } }
    public int rewardCoin { get { return m_rewardCoin; } }
}
