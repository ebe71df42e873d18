/*
 * One skill slot on a skill page. Init looks up the user's SkillData by id, creates the SkillCard
 * child the first time only, and fills the card and its count gauge. A click reports the slot
 * index to the PageSkill parent.
 */
using UnityEngine;

public class SkillSlot : MonoBehaviour {
    //////////////////////////////////////////////////////////////////////////////////////////
    // data

    private int m_index;
    private SkillData m_skillData;
    private PageSkill m_parent;

    //////////////////////////////////////////////////////////////////////////////////////////
    // ui - linked
    public GameObject m_parentSkillCard;
    public GameObject m_prefabSkillCard;
    private SkillCard m_skillCard;

    public UISprite m_goCountGauge;
    public GameObject m_goCountMax;
    public GameObject m_goCount;
    public UILabel m_goCountNum;

    //////////////////////////////////////////////////////////////////////////////////////////

    public void Init(int skillId, int index, PageSkill parent)
    {
        m_skillData = UserData.Inst.inven.GetSkillData(skillId);
        m_index = index;
        m_parent = parent;

        // Later Init calls reuse the card, so repeated setup does not add extra children.
        if (m_skillCard == null)
        {
            GameObject goSkillCard = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
            NGUITools.SetLayer(goSkillCard, m_parentSkillCard.layer);
            m_skillCard = goSkillCard.GetComponent<SkillCard>();
        }

        // An id with no skill data leaves the card and gauge as a previous Init left them.
        if (m_skillData != null)
        {
            m_skillCard.Init(m_skillData, SkillCard.State.PageSkill, true, false, 1, m_skillData.csv.iconAtlasIdx);
            SetSkillCount();
        }
    }

    //////////////////////////////////////////////////////////////////////////////////////////

    public void OnClicked()
    {
        m_parent.OnClickedSkillSlot(m_index);
    }

    private void SetSkillCount()
    {
        if (m_skillData.isLevelMax)
        {
            m_goCountMax.SetActive(true);
            m_goCount.SetActive(false);
            m_goCountGauge.fillAmount = 1;
        }
        else
        {
            // The gauge shows progress within the current level. Example: level start 10, next
            // level 30, count 25 gives 15 / 20, a fill of 0.75. When diff is 0 or less, the fill
            // is full.
            int preLvCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level);
            int nextLvCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level + 1);
            int diffCount = nextLvCount - preLvCount;
            int count = m_skillData.count - preLvCount;
            m_goCountGauge.fillAmount = Mathf.Min(1, diffCount > 0 ? (1f * count / diffCount) : 1f);
            m_goCountMax.SetActive(false);
            m_goCount.SetActive(true);
            m_goCountNum.SetParam(count, diffCount);
        }
    }
}
