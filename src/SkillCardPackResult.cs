/*
 * Shows one result of opening a card pack: the localized name, a "new" marker, a "+ N" count and a
 * SkillCard child. Awake creates the SkillCard from a prefab under m_parentSkillCard, and Init
 * fills everything. Init passes the skill's icon atlas index as the card's layer index. ShowCreate
 * resets the create tween immediately and plays it after the given delay.
 */
using UnityEngine;
using System.Collections;

public class SkillCardPackResult : MonoBehaviour 
{
	//////////////////////////////////////////////////////////////////////////////////////////
	// data


	private CardPackResultData m_data;
	private SkillData m_skillData;



	//////////////////////////////////////////////////////////////////////////////////////////
	// ui - linked
	public GameObject m_parentSkillCard;
	public GameObject m_prefabSkillCard;
	private SkillCard m_skillCard;

	public UILabel m_goName;
	public GameObject m_goIconNew;
	public UILabel m_goCount;

	public TweenController m_goTweenCreate;

	//////////////////////////////////////////////////////////////////////////////////////////
	// property

	public SkillData skillData
	{
		get { return m_skillData; }
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	// init

    private void Awake()
    {
        // Building the card in Awake ensures it exists before Init calls it.
        GameObject goSkillCard = NGUITools.AddChild(m_parentSkillCard, m_prefabSkillCard);
        NGUITools.SetLayer(goSkillCard, m_parentSkillCard.layer);
        m_skillCard = goSkillCard.GetComponent<SkillCard>();
    }

	public void Init(CardPackResultData data, SkillData skillData)
	{
		m_data = data;
		m_skillData = skillData;

		m_goName.text = ExLocalization.Instance.GetString(Const.StringKey(m_data.csv.nameKey));		
		m_goIconNew.SetActive(m_data.isNew);
		m_goCount.text = string.Format("+ {0}", m_data.resultCount);

		m_skillCard.Init(skillData, SkillCard.State.PageSkill, true, false, 1, skillData.csv.iconAtlasIdx);
	}

	public void ShowCreate(float delay)
	{
		StartCoroutine("ShowCreateUI", delay);
	}

	private IEnumerator ShowCreateUI(float delay)
	{
		// The reset happens before the wait so the widget stays in its starting pose for the whole
		// delay.
		m_goTweenCreate.ResetTweenOpenAnim();
		yield return new WaitForSeconds(delay);
		m_goTweenCreate.enabled = true;
		m_goTweenCreate.PlayTweenOpenAnim();
	}	
}
