/*
 * Stage-lose result popup: it shows the stage number, hides all three stars and shows zero points
 * and coins. When disabled it saves user data locally and to the server once per Init; Replay
 * records 1 as the result and closes.
 */
using UnityEngine;

public class StageGameLosePopup : Popup
{
    public UILabel m_goStageNum;
    public GameObject[] m_goStar;
    public UILabel m_goGamePoint;
    public UILabel m_goRewardCoin;

    StageGameLoseParam m_param;
	/// <summary>
	/// Starts true, so a disable before any Init saves nothing; Init sets it to false so that one
	/// save follows.
	/// </summary>
	private bool m_saveToServer = true;
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
		m_saveToServer = false;
        m_param = (StageGameLoseParam)param;

        m_goStageNum.SetParam(m_param.stageNo);

        for (int i = 0; i < 3; ++i)
        {
            m_goStar[i].SetActive(false);
        }

        m_goGamePoint.SetParam(0);
        m_goRewardCoin.SetParam(0);
    }

	void SaveToServer()
	{
		if(!m_saveToServer)
		{
			// The flag is set before saving, so repeated disables trigger only one save.
			m_saveToServer = true;
			UserData.Inst.Save();
			UserData.Inst.SaveToServer();
		}
	}
	
	void OnDisable()
	{
		SaveToServer();
	}
	
    public void OnClickedReplay()
    {
		
        // Records 1 as this popup's result before closing.
        m_return = 1;
        ClosePopup();
    }
}
