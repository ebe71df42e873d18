/*
 * Shows one skill slot in the skill inventory page. Awake spawns a SkillCard under
 * m_parentSkillCard, and Init must come after it. Init fills the card, the level progress gauge
 * and the new-skill icon, then applies the status and clears the selection. SetStatus toggles the
 * card, the equipped mark and the button for each inventory status. OnClicked passes the skill id
 * to the owning PageSkill and retires the new-skill mark.
 */
using UnityEngine;

public class InvenSkill : MonoBehaviour
{
	private SkillData m_skillData = null;
	private PageSkill m_parent = null;
	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	private SkillCard m_skillCard = null;
	public GameObject m_goEquipped;
	public GameObject m_goSelected;
	public UISprite m_goCountGauge;
	public GameObject m_goCountMax;
	public GameObject m_goCount;
	public UILabel m_goCountNum;
	public GameObject m_goIconNew;
	public Collider m_goCollider;
	public UIButton m_goButton;

	public SkillData skillData { get { return m_skillData; } }
	public Collider goCollider { get { return m_goCollider; } }

	/// <summary>
	/// Awake runs before any Init call, so m_skillCard is ready by then. The clone takes its
	/// parent's layer so it renders on the same layer as the slot.
	/// </summary>
	private void Awake()
	{
		GameObject card = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
		NGUITools.SetLayer(card, m_parentSkillCard.layer);
		m_skillCard = card.GetComponent<SkillCard>();
	}

	public void Init(Const.InvenSkillStatus status, SkillData skillData, PageSkill parent)
	{
		m_parent = parent;
		m_skillData = skillData;
		if ((skillData != null) || (skillData.csv != null))
		{
			m_skillCard.Init(skillData, SkillCard.State.PageSkill, status != Const.InvenSkillStatus.NoPurchased, false, 1, skillData.csv.iconAtlasIdx);
			SetSkillCount();
		}
		else
		{
			m_skillCard.Init(skillData, SkillCard.State.PageSkill, false, false, 1, skillData.csv.iconAtlasIdx);
			if (status != Const.InvenSkillStatus.Empty)
			{
				Debug.LogError("[InvenSkill] Init SkillData is Null");
			}
		}

		SetStatus(status);
		SetSelect(false);

		if (UserData.Inst.userStuff.IsNewSkill(m_skillData.skillId))
		{
			m_goIconNew.SetActive(true);
		}
		else
		{
			m_goIconNew.SetActive(false);
		}
	}

	/// <summary>
	/// Fills the gauge with progress from the current level's count threshold to the next one.
	/// Example: thresholds 10 and 30 with a count of 25 give totalCount 20 and userCount 15, so the
	/// fill is 0.75 and the label reads 15/20. A zero or negative span shows a full gauge, and
	/// Mathf.Min caps the fill at 1.
	/// </summary>
	private void SetSkillCount()
	{
		// At max level no next threshold is read, and the number is swapped for the max marker.
		if (m_skillData.isLevelMax == true)
		{
			m_goCountMax.SetActive(true);
			m_goCount.SetActive(false);
			m_goCountGauge.fillAmount = 1f;
		}
		else
		{
			int currLevelCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level);
			int nextLevelCount = CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)m_skillData.grade, m_skillData.level + 1);
			int totalCount = nextLevelCount - currLevelCount;
			int userCount = m_skillData.count - currLevelCount;
			m_goCountGauge.fillAmount = Mathf.Min(1f, (totalCount > 0) ? (1f * userCount / totalCount) : 1f);
			m_goCountMax.SetActive(false);
			m_goCount.SetActive(true);
			m_goCountNum.SetParam(userCount, totalCount);
		}
	}

	/// <summary>
	/// Empty hides the card and the count and disables the button. NoPurchased shows a disabled
	/// card. The unequipped and equipped states both show an enabled card and differ only in the
	/// equipped mark. m_goButton is optional and is touched only when it is assigned.
	/// </summary>
	public void SetStatus(Const.InvenSkillStatus status)
	{
		switch (status)
		{
			case Const.InvenSkillStatus.NoPurchased:
				m_skillCard.gameObject.SetActive(true);
				m_skillCard.SetEnable(false);
				m_goEquipped.SetActive(false);
				if (m_goButton != null)
				{
					m_goButton.isEnabled = true;
				}
				break;

			case Const.InvenSkillStatus.LevelUpAndUnequip:
			case Const.InvenSkillStatus.LevelMaxAndUnequip:
				m_skillCard.gameObject.SetActive(true);
				m_skillCard.SetEnable(true);
				m_goEquipped.SetActive(false);
				if (m_goButton != null)
				{
					m_goButton.isEnabled = true;
				}
				break;

			case Const.InvenSkillStatus.LevelUpAndEquip:
			case Const.InvenSkillStatus.LevelMaxAndEquip:
				m_skillCard.gameObject.SetActive(true);
				m_skillCard.SetEnable(true);
				m_goEquipped.SetActive(true);
				if (m_goButton != null)
				{
					m_goButton.isEnabled = true;
				}
				break;

			case Const.InvenSkillStatus.Empty:
				m_skillCard.gameObject.SetActive(false);
				m_goEquipped.SetActive(false);
				m_goCount.SetActive(false);
				if (m_goButton != null)
				{
					m_goButton.isEnabled = false;
				}
				break;

			default:
				Debug.LogError("[InvenSkill] Invalid InvenSkillStatus : " + status);
				break;
		}
	}

	/// <summary>
	/// Slots without skill data ignore clicks. The new-skill mark is cleared and saved once, on the
	/// first click that reaches a parent page.
	/// </summary>
	public void OnClicked()
	{
		if (m_skillData == null)
		{
			return;
		}

		if (m_parent != null)
		{
			m_parent.OnClickedInvenSkill(m_skillData.skillId);

			if (m_goIconNew.activeSelf == true)
			{
				m_goIconNew.SetActive(false);
				UserData.Inst.userStuff.SetNewSkillEnd(m_skillData.skillId);
				UserData.Inst.userStuff.Save();
			}
		}
	}

	public void SetSelect(bool select)
	{
		m_goSelected.SetActive(select);
	}
}
