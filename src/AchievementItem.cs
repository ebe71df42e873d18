/*
 * Fills one row of the achievement list from an achievement record and its table row. Init picks a
 * background, works out the progress numbers (with special display rules for Grade and MostDistant
 * achievements), fills the mission text and gauge, sets the reward state indicators and then shows
 * the reward item. SetState and InitRewardItem only switch GameObjects and sprites, so Init must
 * run before the row is shown or clicked. A reward click is forwarded to the owning popup with the
 * achievement type.
 */
using System;
using UnityEngine;
using static Const;

public class AchievementItem : MonoBehaviour
{
    /// <summary>
    /// Owner that receives reward clicks; if null, OnClickedReward does nothing.
    /// </summary>
    private AchievementPopup m_parent;
    private CSVAchievementInfo m_csv;
    
    /// <summary>
    /// Alternative row backgrounds; Init keeps one active, chosen by list index, so consecutive
    /// rows cycle through them.
    /// </summary>
    public GameObject[] m_goBg;                         // Item Back.
    
    public UILabel      m_goMission;                    // 목표 내용.
    
    public UISprite     m_goCountGauge;                 // 달성 프로그래스.
    public UILabel      m_goCountNum;                   // 달성 카운팅.

    // Reward Item.
    public GameObject   m_goItemCoin;
    public GameObject   m_goItemCash;
    public GameObject   m_goItemSkill;
    public GameObject   m_goItemCardPack;

    public UISprite     m_goIconCoin;                   // 코인 이미지.
    public UISprite     m_goIconCash;                   // 캐쉬 이미지.
    public UISprite     m_goIconSkill;                  // 스킬 이미지.
    public UISprite     m_goIconCardPack;               // 카드팩 이미지.

    public UILabel      m_goItemName;                   // 보상 이름.

    /// <summary>
    /// None and Max have no case in SetState; passing them falls to default and leaves the
    /// indicators unchanged.
    /// </summary>
    private enum State
    {
        None = -1,
        Playing = 0,
        EnableReward = 1,
        Rewarded = 2,
        Max
    }

    public GameObject   m_goRewardEnable;               // 보상 가능.
    public GameObject   m_goRewarded;                   // 보상 완료.
    public GameObject[] m_goRewardedBg;       // 보상된 Item Back.
    public TweenController m_goRewardEnableTween;       // 보상 가능 나타나는 연출.

    public CSVAchievementInfo csv
    {
        get { return m_csv; }
    }

    /// <summary>
    /// Reads the object SetState toggles, so it is true only while the row is in the EnableReward
    /// state.
    /// </summary>
    public bool isRewardEnable
    {
        get { return m_goRewardEnable.activeSelf; }
    }

    public virtual void Init(int index, AchievementData data, AchievementPopup parent)
    {
        m_parent = parent;

        m_csv = data.csv;

        // Back.
        if (m_goBg.Length > 0)
        {
            // Example: with 2 backgrounds, index 5 gives 5 % 2 = 1, so odd and even rows
            // alternate.
            int gIndex = index % m_goBg.Length;
            for (int i=0; i<m_goBg.Length; ++i)
                m_goBg[i].gameObject.SetActive(i == gIndex);
        }

        // count is current progress and total the table target; both may be overridden below
        // before display.
        int count = data.count;
        int total = m_csv.count;

        // Default.
        if (total == 0)
        {
            // A target of 0 is shown as 1/1, a full gauge.
            count = 1;
            total = 1;
        }

        // 업적 - 등급 달성 예외 처리. 
        string achievementNameParamString = String.Empty;

        if (m_csv.achiType == (int) AchievementType.Grade)
        {
            // For Grade achievements the table count is a grade index; the grade's localized name
            // becomes the last text parameter.
            int index2 = m_csv.count;
            CSVGradeRewardInfo RankInfo = CSVManager.Inst.gradeRewardInfo[index2];

            if (RankInfo != null)
            {
                achievementNameParamString = ExLocalization.Instance.GetString(RankInfo.nameKey);
            }

            // Grade progress is all-or-nothing: 1/1 once rewardable or rewarded, otherwise 0/1.
            if (data.isEnableReward || data.isComplete)
            {
                count = 1;
                total = 1;
            }
            else                                        // 보상 대기이면 0으로 표시.
            {
                count = 0;
                total = 1;
            }
        }
        else if (m_csv.achiType == (int) AchievementType.MostDistant) // 업적 - 가장 멀리간 거리 예외 처리.
        {
            if (data.isEnableReward || data.isComplete) // 보상가능 또는 보상완료이면 Stage Clear Max Count로 표시.
            {
                count = 5;
                total = 5;
            }
            else                                        // 보상 대기는 다음 보상까지에서 남은 Stage Count 표시.
            {
                CSVStageTable stageTable;
                // data.count is used as a stage key; chapterStageNum % 5 gives progress within a
                // block of five, e.g. 7 shows 2/5. With no such key, count keeps data.count and
                // the clamp below caps it at 5.
                if (CSVManager.Inst.stageTable.TryGetValue(data.count, out stageTable))
                {
                    count = stageTable.chapterStageNum % 5;
                }
                total = 5;
            }
        }

        // Caps shown progress at the target, so 12 of 10 displays as 10/10.
        if (count > total)
        {
            count = total;
        }

        // 최초 예외 처리 이후 일반 진행.
        m_goMission.SetKey(m_csv.textKey.ToString());
        m_goMission.SetParam(m_csv.count, m_csv.param00, m_csv.param01, m_csv.param02, m_csv.param03, achievementNameParamString);

        // Filled fraction, capped at 1; e.g. 3 of 4 gives 0.75.
        m_goCountGauge.fillAmount = Mathf.Min(1, (total > 0 ? (1.0f * count / total) : 1));
        m_goCountNum.SetParam(count, total);

        // 보상 보류 상태이면 보상가능으로 변경.
        if (data.isComplete)
            SetState(State.Rewarded);
        else if (data.isEnableReward)
            SetState(State.EnableReward);
        else
            SetState(State.Playing);

        // The state above tests isComplete before isEnableReward, so a row with both flags shows
        // Rewarded; the reward item is filled last and does not depend on the state.
        InitRewardItem();
    }

    private void SetState(State state)
    {
        // m_goRewarded is optional and null-checked, while m_goRewardEnable and the tween must be
        // assigned.
        switch (state)
        {
            // 미달성.
            case State.Playing:
                m_goRewardEnable.SetActive(false);

                if (m_goRewarded != null)
                    m_goRewarded.SetActive(false);

                break;

            // 보상 가능.
            case State.EnableReward:
                m_goRewardEnable.SetActive(true);

                if (m_goRewarded != null)
                    m_goRewarded.SetActive(false);

                // The appear animation plays only on entering EnableReward; the other states just
                // hide the indicator.
                m_goRewardEnableTween.PlayTweenOpenAnim();
                break;

            // 보상 완료.
            case State.Rewarded:
                m_goRewardEnable.SetActive(false);

                if (m_goRewarded != null)
                    m_goRewarded.SetActive(true);

                break;

            default:
                break;
        }
    }

    public void OnClickedReward()
    {
        // Only the achievement type is passed, so the popup decides which reward to grant.
        if (m_parent != null)
            m_parent.GetRewardAchievementItem((AchievementType) m_csv.achiType);
    }
    
    // 보상 Item 표시.
    private void InitRewardItem()
    {
        // Each handled category activates its own container and hides the other three; coin, cash
        // and card pack use the table's name key with the item count as parameter.
        switch ((ItemCategory)m_csv.itemCategory)
        {
            case ItemCategory.Coin:
                m_goItemCoin.gameObject.SetActive(true);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(false);

                m_goIconCoin.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;

            case ItemCategory.Cash:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(true);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(false);

                m_goIconCash.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;

            case ItemCategory.Skill:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(true);
                m_goItemCardPack.gameObject.SetActive(false);

                CSVSkillInfo skillInfo;
                // Skill rewards take atlas, sprite and name from the skill table keyed by
                // itemIndex; on a missing key the skill container stays visible with its previous
                // icon and name.
                if (!CSVManager.Inst.skillInfo.TryGetValue(m_csv.itemIndex, out skillInfo))
                {
                    Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", m_csv.itemIndex));
                }
                else
                {
                    m_goIconSkill.atlas = skillInfo.iconAtlas;
                    m_goIconSkill.spriteName = skillInfo.iconName;
                    m_goItemName.SetKey(Const.StringKey(skillInfo.nameKey));
                }
                break;

            case ItemCategory.CardPack:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(true);

                m_goIconCardPack.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;

            // These categories have no container here; the error is logged and the four containers
            // keep their previous active state.
            case ItemCategory.PremiumPack:
            case ItemCategory.Package:
            default:
                Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})", m_csv.key, m_csv.itemCategory));
                break;
        }
    }
}
