/*
 * Parameters for the stage info popup: the stage key, the displayed stage number, the best points
 * and the stars earned.
 */
using UnityEngine;

public class StageInfoParam : PopupParam
{
    int m_stageNum;
    int m_stageNo;
    int m_gamePoint;
    int m_starCount;

    public StageInfoParam(PopupManager.PopupType popupType, int stageNum, int stageNo, int gamePoint, int starCount, Popup.Callback func = null)
        : base(popupType, func)
    {
        m_stageNum = stageNum;
        m_stageNo = stageNo;
        m_gamePoint = gamePoint;
        m_starCount = starCount;
    }

    public int stageNum { get { return m_stageNum; } }
    public int stageNo { get { return m_stageNo; } }
    public int gamePoint { get { return m_gamePoint; } }
    public int starCount { get { return m_starCount; } }
}
