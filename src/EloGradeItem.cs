/*
 * Draws one row of the grade list: the grade's icon, name, elo range and player highlight, plus
 * the reward shown under it. Init picks one of the alternating backgrounds by row index and marks
 * the row when it is the player's grade. It then either shows a no-reward marker or passes the
 * reward row to InitRewardItem. InitRewardItem turns on the single item group that matches the
 * reward category and fills its icon and label. Categories it does not handle only log an error.
 */
using UnityEngine;

public class EloGradeItem : MonoBehaviour
{
    private EloGradePopup m_parent;

    /// <summary>
    /// Alternating backgrounds; exactly one is active per row, chosen by index modulo the array
    /// length.
    /// </summary>
    public GameObject[] m_goBg;

	public IconEloGrade m_goIconEloGrade;

    public GameObject m_goMyGradeTooltip;
    public UISprite m_goMyGradeBg;

	public UILabel m_goGradeName;
	public UILabel m_goGradeEloNumRange;

    public GameObject m_goRewardNone;
    public GameObject m_goReward;
    public GameObject m_goItemCoin;
    public GameObject m_goItemCash;
    public GameObject m_goItemSkill;
    public GameObject m_goItemCardPack;

    public UISprite m_goIconCoin;
    public UISprite m_goIconCash;
    public UISprite m_goIconSkill;
    public UISprite m_goIconCardPack;

    public UILabel m_goItemName;

    public virtual void Init(int index, CSVGradeRewardInfo csv, CSVGradeRewardInfo csvReward, bool isMyGrade, EloGradePopup parent)
    {
        m_parent = parent;

		// The guard avoids a modulo by zero when no backgrounds are assigned; with 2 backgrounds,
		// row 3 gives 3 % 2 = 1, so the second one is shown.
		if(m_goBg.Length > 0)
		{
			int sel = (index % m_goBg.Length);
			for(int i = 0; i < m_goBg.Length; i++)
			{
				m_goBg[i].gameObject.SetActive((i == sel));
			}
		}

		m_goIconEloGrade.Init(IconEloGrade.State.Box, (Const.EloGrade)csv.gradeIdx);

        m_goMyGradeTooltip.SetActive(isMyGrade);
        m_goMyGradeBg.gameObject.SetActive(isMyGrade);
        // gradeIdx indexes both colour tables directly, so each table needs an entry for every
        // grade index.
        m_goMyGradeBg.color = ColorManager.Inst.gradeColorBg[csv.gradeIdx];

        m_goGradeName.SetKey(csv.nameKey.ToString());
        m_goGradeName.color = ColorManager.Inst.gradeColor[csv.gradeIdx];
		// The range label takes eloMin and eloMax as its two format parameters.
		m_goGradeEloNumRange.SetParam(csv.eloMin, csv.eloMax);

        // A null csvReward means the row has no reward; EloGradePopup passes null for its last,
        // lowest-grade row.
        if (csvReward == null)
        {
            m_goRewardNone.SetActive(true);
            m_goReward.SetActive(false);
        }
        else
        {
            m_goRewardNone.SetActive(false);
            m_goReward.SetActive(true);
            InitRewardItem(csvReward);
        }
    }

    /// <summary>
    /// Each handled case shows exactly one of the four item groups, hides the other three, then
    /// sets that group's icon and the shared name label.
    /// </summary>
    void InitRewardItem(CSVGradeRewardInfo csv)
    {
        switch ((Const.ItemCategory)csv.itemCategory)
        {
            case Const.ItemCategory.Coin:
                {
                    m_goItemCoin.gameObject.SetActive(true);
                    m_goItemCash.gameObject.SetActive(false);
                    m_goItemSkill.gameObject.SetActive(false);
                    m_goItemCardPack.gameObject.SetActive(false);

                    m_goIconCoin.spriteName = csv.iconName;
                    // Coin uses the raw itemNameKey text as the label key, whereas Cash and
                    // CardPack convert it through Const.StringKey.
                    m_goItemName.SetKey(csv.itemNameKey.ToString());
					m_goItemName.SetParam(csv.itemCount);
                    break;
                }
            case Const.ItemCategory.Cash:
                {
                    m_goItemCoin.gameObject.SetActive(false);
                    m_goItemCash.gameObject.SetActive(true);
                    m_goItemSkill.gameObject.SetActive(false);
                    m_goItemCardPack.gameObject.SetActive(false);

                    m_goIconCash.spriteName = csv.iconName;
                    m_goItemName.SetKey(Const.StringKey(csv.itemNameKey));
					m_goItemName.SetParam(csv.itemCount);
                    break;
                }
            case Const.ItemCategory.Skill:
                {
                    m_goItemCoin.gameObject.SetActive(false);
                    m_goItemCash.gameObject.SetActive(false);
                    m_goItemSkill.gameObject.SetActive(true);
                    m_goItemCardPack.gameObject.SetActive(false);

                    CSVSkillInfo csvSkill;
                    // Skill icons come from the skill table rather than csv.iconName; an unknown
                    // itemIndex logs an error and breaks out, leaving the icon and label as they
                    // were.
                    if (CSVManager.Inst.skillInfo.TryGetValue(csv.itemIndex, out csvSkill) == false)
                    {
                        Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", csv.itemIndex));
                        break;
                    }

                    m_goIconSkill.atlas = csvSkill.iconAtlas;
                    m_goIconSkill.spriteName = csvSkill.iconName;
                    // The label receives the localized skill name and the item count as its two
                    // parameters.
                    m_goItemName.SetParam(ExLocalization.Instance.GetString(Const.StringKey(csvSkill.nameKey)), csv.itemCount);
                    m_goItemName.SetKey(csv.itemNameKey.ToString());
                    break;
                }
            case Const.ItemCategory.CardPack:
                {
                    m_goItemCoin.gameObject.SetActive(false);
                    m_goItemCash.gameObject.SetActive(false);
                    m_goItemSkill.gameObject.SetActive(false);
                    m_goItemCardPack.gameObject.SetActive(true);

                    m_goIconCardPack.spriteName = csv.iconName;
                    m_goItemName.SetKey(Const.StringKey(csv.itemNameKey));
					m_goItemName.SetParam(csv.itemCount);
                    break;
                }
            // Package categories and any unknown category only log, leaving the item groups in
            // whatever state they already had.
            case Const.ItemCategory.PremiumPack:
            case Const.ItemCategory.Package:
                Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})", csv.key, csv.itemCategory));
                break;
            default:
                Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})", csv.key, csv.itemCategory));
                break;
        }
    }
}
