/*
 * Skill level-up popup. Init takes the current and next SkillData, fills the icon, the level and
 * both stat texts, then starts ShowLevelUp. ShowLevelUp plays the animator, drains the count gauge
 * from the current level's band into the next level's band over 0.5 s, and then shows the new
 * level. isPlaying stays true and the Android back button cannot close the popup until the
 * sequence ends, about 2 s after it starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillLevelUpPopup : Popup
{
    public Animator m_goAni;
    public UISprite m_goSkillCardIcon;
    public UILabel m_goSkillCardLevel;

    public UILabel m_goSkillInfoCurrStat;
    public UILabel m_goSkillInfoNextStat;

    public UISprite m_goCountGauge;
    public UILabel m_goCountNum;

    bool m_isPlaying;
    /// <summary>
    /// True from the start of ShowLevelUp until its last step.
    /// </summary>
    public bool isPlaying
    {
        get{
            return m_isPlaying;
        }
    }
    SkillData m_curr;
    SkillData m_next;

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        SkillLevelUpParam p = (SkillLevelUpParam)param;

        m_curr = p.curr;
        m_next = p.next;

        InitUI();
        StartCoroutine("ShowLevelUp");
    }

    void InitUI()
    {
        m_goSkillCardIcon.atlas = m_curr.csv.iconAtlas;
        m_goSkillCardIcon.spriteName = m_curr.csv.iconName;
        m_goSkillCardLevel.SetParam(m_curr.level);

        m_goSkillInfoCurrStat.SetKey(m_curr.statKey.ToString());
        // Each stat label gets a localisation key and four parameters taken from GetParam indices
        // 0 to 3.
        m_goSkillInfoCurrStat.SetParam(m_curr.GetParam(0).ToString(), m_curr.GetParam(1).ToString(), m_curr.GetParam(2).ToString(), m_curr.GetParam(3).ToString());

        m_goSkillInfoNextStat.SetKey(m_next.statKey.ToString());
        m_goSkillInfoNextStat.SetParam(m_next.GetParam(0).ToString(), m_next.GetParam(1).ToString(), m_next.GetParam(2).ToString(), m_next.GetParam(3).ToString());

    }

    IEnumerator ShowLevelUp()
    {
        m_isPlaying = true;
        // Blocks closing with the back button during the animation; it is restored at the end.
        m_isAndroidBackButtonClose = false;

        SoundManager.Inst.PlaySfx(Const.SoundType.SkillcardLevelUp);

        // Update Gauge
        int currMax = 0, currCount = 0;
        int nextMax = 0, nextCount = 0;
        {
            // 0:3개, 1:7개, 2:12개, 3:18개일때 2(레벨2)면 0 ~ 12개니까 countForlevel(2) - countForLevel(1)(7개) 한 결과가 현재 레벨의 max. 12 - 7 = 5
            // current count 는 count - countForLevel 하면 나오겠다.
            int currLevel = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_curr.grade, m_curr.level);
            int nextLevel = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_curr.grade, m_curr.level + 1);
            int nextNextLevel = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_curr.grade, m_curr.level + 2);
            
            // The values are cumulative count thresholds. With thresholds 7, 12 and 18 and a count
            // of 14, currMax is 5, currCount is 7, nextMax is 6 and nextCount is 2.
            currMax = nextLevel - currLevel;
            currCount = m_curr.count - currLevel;

            // 다음 레벨 스킬의 Max
            nextMax = nextNextLevel - nextLevel;
            // 다음 레벨 스킬의 현재수: 현재 스킬수 - 다음레벨보유 스킬수
            nextCount = m_curr.count - nextLevel;
        }

        // 시작 갯수
        int showCount = currCount;
        // A currMax of 0 shows a full bar here, while fromFill below treats it as empty.
        float showFill = Mathf.Min(1, currMax > 0 ? (1f * currCount / currMax) : 1);
        UpdateGauge(showCount, currMax, showFill);

        // 만렙이라면 만렙 애니
        if (m_next.isLevelMax)
        {
            m_goAni.Play("LobbyAni_shop_skillcard_level_up_max", -1, 0);
        }
        else // 아니라면 다음꺼
        {
            m_goAni.Play("LobbyAni_shop_skillcard_level_up", -1, 0);
        }

        // scale애니 다 끝나길 기다림.
        yield return new WaitForSeconds(0.5f);


        // 순차적으로 애니메이션을 시킴 한방처럼 현재레벨수로 꽉찬 후 다음레벨로 빈 상태에서 증차.
        int fromCount = currCount;
        int toCount = nextCount;
        float fromFill = Mathf.Min(1f, currMax>0?(1f*currCount/currMax):0);

        // 이후 마지막에 현재 레벨로 보내줌, 카운트 수치 변경
        float toFill = -Mathf.Min(1f, nextMax > 0 ? (1f * nextCount / nextMax) : 0);
        float startTime = Time.time;
        // The loop stops when the count reaches toCount; if fromCount equals toCount it is
        // skipped.
        while(showCount > toCount)
        {
            float diffTime = (Time.time - startTime) / 0.5f;
            // The count drops over 0.5 s; for example, going from 7 to 2 halfway through gives 7 -
            // (int)(5 * 0.5) = 5.
            showCount = fromCount - (int)((fromCount - toCount) * diffTime);
            // With fromFill 1 and toFill -0.333, halfway gives 0.333 on the current band; at 0.9
            // it gives -0.2, shown as a 0.2 fill on the next band.
            showFill = fromFill - (fromFill - toFill) * diffTime;
            if(showFill >= 0)
            {
                UpdateGauge(showCount, currMax, showFill);
            }
            else
            {
                UpdateGauge(showCount, nextMax, -showFill);
            }

            yield return null;
        }
        // Corrects a count that stepped past the target on the last frame.
        if(showCount < toCount)
        {
            showCount = toCount;
        }
        // After the loop the fill may still be negative or short, so it is raised to the size of
        // the next band's leftover.
        if(showFill < Mathf.Abs(toFill))
        {
            showFill = Mathf.Abs(toFill);
        }
        // A zero toFill means nothing carried into the next band, so the final count is shown
        // against the current band's max.
        if(toFill == 0)
        {
            UpdateGauge(showCount, currMax, showFill);    
        }
        else
        {
            UpdateGauge(showCount, nextMax, showFill);
        }

        yield return new WaitForSeconds(0.5f);
        // The level label changes only after the gauge has settled.
        m_goSkillCardLevel.SetParam(m_next.level);


        yield return new WaitForSeconds(0.5f);
        m_isAndroidBackButtonClose = true;

        m_isPlaying = false;
    }


    void UpdateGauge(int showCount, int maxCount, float showFill)
    {
        m_goCountNum.SetParam(showCount, maxCount);
        m_goCountGauge.fillAmount = showFill;
    }
}
