/*
 * Stage-win result popup: it shows the stage number, points and coins, plays the particle effect,
 * and plays the win animator only for the StageGameWin popup type. It then reveals the earned
 * stars one by one with a sound each. When disabled it saves user data locally and to the server
 * once per Init.
 */
using UnityEngine;
using System.Collections;

public class StageGameWinPopup : Popup
{
    // vfx
    public EffectParticle m_goEffect;
    public Animator m_goAni;

    public UILabel m_goStageNum;
    public TweenController[] m_goTweenStar;
    public UILabel m_goGamePoint;
    public UILabel m_goRewardCoin;

    StageGameWinParam m_param;
	private bool m_saveToServer = true;
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
		m_saveToServer = false;
        m_param = (StageGameWinParam)param;

        m_goStageNum.SetParam(m_param.stageNo);

        m_goGamePoint.SetParam(m_param.gamePoint);
        m_goRewardCoin.SetParam(m_param.rewardCoin);
        
        if(m_goAni != null)
        {
            // Other popup types that use this class hide the animator object instead of playing
            // it.
            if (m_popupType == PopupManager.PopupType.StageGameWin)
            {
                m_goAni.gameObject.SetActive(true);
                m_goAni.Play("LobbyAni_win_popup", -1, 0);
            }
            else
            {
                m_goAni.gameObject.SetActive(false);
            }
        }

        m_goEffect.gameObject.SetActive(true);
        m_goEffect.Play();

        // The string overload passes starCount as the coroutine's single argument.
        StartCoroutine("CoUpdateStar", m_param.starCount);
    }
    IEnumerator CoUpdateStar(int count)
    {
        for (int i = 0; i < 3; ++i)
        {
            // Every star is hidden first, so a reopening shows only the newly earned stars.
            m_goTweenStar[i].gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);

        // count must be at most the length of m_goTweenStar; each star appears 0.3 s after the
        // previous one.
        for (int i = 0; i < count; ++i)
        {
            SoundManager.Inst.PlaySfx(Const.SoundType.GameResultStarAdd);
            m_goTweenStar[i].gameObject.SetActive(true);
            m_goTweenStar[i].PlayTweenOpenAnim();
            yield return new WaitForSeconds(0.3f);
        }
    }

	void SaveToServer()
	{
		// Saves once per Init, on the first disable after it, both locally and to the server.
		if(!m_saveToServer)
		{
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
