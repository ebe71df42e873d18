/*
 * Parameters for the stage-lose popup: the stage key and the stage number that the popup displays.
 */
using UnityEngine;

public class StageGameLoseParam : PopupParam
{
    int m_stageNum;
    int m_stageNo;

    public StageGameLoseParam(PopupManager.PopupType popupType, int stageNum, int stageNo, Popup.Callback func = null)
        : base(popupType, func)
    {
        m_stageNum = stageNum;
        m_stageNo = stageNo;
    }

    public int stageNum { get { return m_stageNum; } }
    public int stageNo { get { return m_stageNo; } }
}
