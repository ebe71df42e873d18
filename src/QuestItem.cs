/*
 * One row in a quest list. Init takes the row index, the quest table row, the progress count, the
 * rewarded flag and the owning QuestPopup. It picks a background by index, clamps the progress,
 * fills the mission text and gauge, chooses a state and shows the reward item. SetState only
 * switches the reward-ready and rewarded objects, and a reward click sends the row index back to
 * the parent. isRewardEnable reads the active flag of the reward-ready object, so it reflects
 * whatever SetState last set.
 */
using UnityEngine;

public class QuestItem : MonoBehaviour
{
    /// <summary>
    /// SetState handles only Playing, EnableReward and Rewarded; None and Max are never passed to
    /// it.
    /// </summary>
    enum State
    {
        None = -1,
        Playing,
        EnableReward,
        Rewarded,

        Max,
    }

    private QuestPopup m_parent;

    private int m_index;
    private CSVQuestInfo m_csv;

    /// <summary>
    /// Backgrounds cycle by row index. With two entries, even rows show the first and odd rows show
    /// the second.
    /// </summary>
    public GameObject[] m_goBg;

    // Info UI

    public UILabel m_goMission;

    // Count
    public Color m_colorOrigin;
    public Color m_colorCountGauge;
    public UISprite m_goCountGauge;
    public UILabel m_goCountNum;

    // Item
    public GameObject m_goItemCoin;
    public GameObject m_goItemCash;
    public GameObject m_goItemSkill;
    public GameObject m_goItemCardPack;
    public UISprite m_goIconCoin;
    public UISprite m_goIconCash;
    public UISprite m_goIconSkill;
    public UISprite m_goIconCardPack;
    public UILabel m_goItemName;


    public GameObject m_goRewardEnable;
    public GameObject m_goRewarded;
    public GameObject[] m_goRewardedBg;

    public TweenController m_goRewardEnableTween = null;

    public CSVQuestInfo csv { get { return m_csv; } }
    public bool isRewardEnable { get { return m_goRewardEnable.activeSelf; } }

    public virtual void Init(int index, CSVQuestInfo csv, int count, bool rewarded, QuestPopup parent)
    {
        m_index = index;
        m_parent = parent;
        m_csv = csv;

        if (m_goBg.Length > 0)
        {
            var indexBg = index % m_goBg.Length;
            for (var i = 0; i < m_goBg.Length; ++i)
            {
                m_goBg[i].gameObject.SetActive(i == indexBg);
            }
        }

        // A table count of 0 is treated as a one-step quest that is already done: count and max
        // both become 1, giving a full gauge and the reward-ready state unless the reward was
        // claimed. Progress above the max is capped, so 7 of 5 shows 5/5.
        var maxCount = m_csv.count;
        if (0 == maxCount)
        {
            count = 1;
            maxCount = 1;
        }
        if (count > maxCount)
        {
            count = maxCount;
        }

        string nameStr = string.Empty;
        // For the two win-with-skill quest types, param00 is a skill key, with -1 meaning none,
        // and the skill's localized name fills the last text parameter. Other quest types pass an
        // empty string.
        if ((int)Quest.Type.NormalWinWithSkillCnt == m_csv.questType
            || (int)Quest.Type.RankWinWithSkillCnt == m_csv.questType)
        {
            CSVSkillInfo csvSkillInfo;
            var skillKey = m_csv.param00;
            if (-1 != skillKey && CSVManager.Inst.skillInfo.TryGetValue(skillKey, out csvSkillInfo))
            {
                nameStr = ExLocalization.Instance.GetString(Const.StringKey(csvSkillInfo.nameKey));
            }
        }
        m_goMission.SetKey(m_csv.textKey.ToString());
        // Passes the table count rather than the clamped maxCount, so a table count of 0 still
        // prints as 0 in the mission text.
        m_goMission.SetParam(m_csv.count, m_csv.param00, m_csv.param01, m_csv.param02, m_csv.param03, nameStr);

        // Only the rank play-time quest type uses the alternate gauge color.
        if ((int)Quest.Type.RankPlayTime == m_csv.questType)
        {
            m_goCountGauge.color = m_colorCountGauge;
        }
        else
        {
            m_goCountGauge.color = m_colorOrigin;
        }
        // For example, 3 of 5 fills the gauge to 0.6. Min caps the fill at 1, and a max of zero or
        // less fills it completely.
        m_goCountGauge.fillAmount = Mathf.Min(1f, (maxCount > 0) ? (1f * count / maxCount) : 1f);
        m_goCountNum.SetParam(count, maxCount);

        // The rewarded flag takes priority over progress, so a claimed quest does not show as
        // ready again.
        if (rewarded)
        {
            SetState(State.Rewarded);
        }
        else if (count >= maxCount)
        {
            SetState(State.EnableReward);
        }
        else
        {
            SetState(State.Playing);
        }

        InitRewardItem();
    }

    private void SetState(State state)
    {
        switch (state)
        {
            case State.Playing:
                m_goRewardEnable.SetActive(false);
                // m_goRewarded is optional and null-checked. m_goRewardEnable is used in every
                // state, and the tween is needed only when entering EnableReward.
                if (m_goRewarded != null)
                {
                    m_goRewarded.SetActive(false);
                }
                break;
            case State.EnableReward:
                m_goRewardEnable.SetActive(true);
                if (m_goRewarded != null)
                {
                    m_goRewarded.SetActive(false);
                }
                // The open tween plays each time the row enters the ready state, including when
                // Init runs again.
                m_goRewardEnableTween.PlayTweenOpenAnim();
                break;
            case State.Rewarded:
                m_goRewardEnable.SetActive(false);
                if (m_goRewarded != null)
                {
                    m_goRewarded.SetActive(true);
                }
                break;
        }
    }

    public void OnClickedReward()
    {
        // Rows built without a parent ignore the click.
        if (m_parent != null)
        {
            m_parent.GetRewardQuestItem(m_index);
        }
    }

    private void InitRewardItem()
    {
        // Coin, Cash and CardPack set the name key and pass itemCount. Skill takes its icon and
        // name key from the skill table and sets no count parameter. Other categories only log an
        // error, leaving the icons and name from any earlier Init.
        switch ((Const.ItemCategory)m_csv.itemCategory)
        {
            case Const.ItemCategory.Coin:
                m_goItemCoin.gameObject.SetActive(true);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(false);
                m_goIconCoin.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;
            case Const.ItemCategory.Cash:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(true);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(false);
                m_goIconCash.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;
            case Const.ItemCategory.Skill:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(true);
                m_goItemCardPack.gameObject.SetActive(false);
                CSVSkillInfo skillCsv;
                // On a missing skill key, the icon and name keep their previous values.
                if (!CSVManager.Inst.skillInfo.TryGetValue(m_csv.itemIndex, out skillCsv))
                {
                    Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", m_csv.itemIndex));
                }
                else
                {
                    m_goIconSkill.atlas = skillCsv.iconAtlas;
                    m_goIconSkill.spriteName = skillCsv.iconName;
                    m_goItemName.SetKey(Const.StringKey(skillCsv.nameKey));
                }
                break;
            case Const.ItemCategory.CardPack:
                m_goItemCoin.gameObject.SetActive(false);
                m_goItemCash.gameObject.SetActive(false);
                m_goItemSkill.gameObject.SetActive(false);
                m_goItemCardPack.gameObject.SetActive(true);
                m_goIconCardPack.spriteName = m_csv.iconName;
                m_goItemName.SetKey(Const.StringKey(m_csv.nameKey));
                m_goItemName.SetParam(m_csv.itemCount);
                break;
            case Const.ItemCategory.PremiumPack:
            case Const.ItemCategory.Package:
                Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
                    m_csv.key, m_csv.itemCategory));
                break;
            default:
                Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})",
                    m_csv.key, m_csv.itemCategory));
                break;
        }
    }
}
