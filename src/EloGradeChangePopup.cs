/*
 * Shows a grade-change effect after a PVP result and closes itself once the effect stops playing.
 * Init picks the before and after grades and hands them to the effect. They come either from the
 * grade reward counter, with the next grade one above it, or from the old and current elo numbers.
 * It then moves the saved before-elo up to the new grade's minimum. GetRewardGradeUp asks the
 * server for the reward, and its callback stops and hides the effect, which lets LateUpdate close
 * the popup.
 */
using UnityEngine;

public class EloGradeChangePopup : Popup
{
    public PVPResultGradeEffect m_goGradeEffect;

    private Const.EloGrade m_beforeGrade = (Const.EloGrade)Const.EloGrade.None;
	private Const.EloGrade m_currGrade = (Const.EloGrade)Const.EloGrade.None;

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        if (UserData.Inst.pvp.IsEnableGradeReward())
        {
			// On the reward path gradeRewardCount is read as the grade being left and the target
			// is the next grade up; for example, a count of 2 gives grades 2 to 3.
			m_beforeGrade = (Const.EloGrade)UserData.Inst.pvp.gradeRewardCount;
			m_currGrade = (Const.EloGrade)(UserData.Inst.pvp.gradeRewardCount + 1);
        }
        else
        {
            m_beforeGrade = Const.Inst.GetEloGrade(UserData.Inst.pvp.beforeEloNum);
            m_currGrade = Const.Inst.GetEloGrade(UserData.Inst.pvp.eloNum);
        }

        bool isEffectEnabled = false;
        // isEffectEnabled is true only while the reward for leaving m_beforeGrade is still
        // unclaimed.
        if (!UserData.Inst.pvp.IsGradeUpRewarded((int)m_beforeGrade))
        {
            isEffectEnabled = true;
        }

        m_goGradeEffect.gameObject.SetActive(true);
        m_goGradeEffect.Init(CSVManager.Inst.gradeRewardInfo[(int)m_beforeGrade], m_beforeGrade, m_currGrade, this, isEffectEnabled);

        // The stored before-elo becomes the floor of the new grade and is saved, so a later Init
        // compares against that grade's eloMin.
        UserData.Inst.pvp.beforeEloNum = CSVManager.Inst.gradeRewardInfo[(int)m_currGrade].eloMin;
        UserData.Inst.pvp.Save();
    }

	public void LateUpdate()
	{
		// The isClosing check keeps ClosePopup from being called again on later frames while the
		// close is already under way.
		if(!m_goGradeEffect.isPlaying && !isClosing)
		{
			ClosePopup();
		}
	}

    public void GetRewardGradeUp(Const.EloGrade fromGrade)
    {
        StartCoroutine(UserData.Inst.SaveUserDataAndReqGradeUpReward((int)fromGrade, OnCallbackReqReward));
    }
    private void OnCallbackReqReward(bool success)
    {
        if (success == false)
        {
            Debug.LogError(string.Format("[GradeUpReward] gradeRewardCount or eloNum is wrong {0}, {1}", UserData.Inst.pvp.gradeRewardCount, UserData.Inst.pvp.eloNum));
        }
        // Runs on both success and failure, so the popup closes once the request returns either
        // way.
        m_goGradeEffect.isPlaying = false;
        m_goGradeEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Overridden with an empty body, so a tap on empty space does nothing here.
    /// </summary>
    public override void OnClickedEmptySpace()
    {
    }
}
