/*
 * Draws one skill as a card with an icon, level label, grade marker and an optional copy-skill
 * animation. Awake records the starting depth of each listed widget once. Init raises those depths
 * by layerIndex * InGameDepthDiff so that stacked cards draw in order, then shows or hides the
 * level and grade according to State. Init stores the data, layer and enabled flag before its null
 * check, so those properties update even when the visuals are left as they were.
 */
using UnityEngine;
using System.Collections.Generic;
	
public class SkillCard : MonoBehaviour 
{
	public enum State
	{
		PageSkill = 0,
		GameSkillSlot,
		RankSkill,
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	// data

    private SkillData m_skillData;


    private bool m_isEnabled = false;

	//////////////////////////////////////////////////////////////////////////////////////////
	// ui - linked
	public UISprite m_goIcon;
	public UILabel m_goLevel;
    /// <summary>
    /// One object per grade, indexed by grade 0 to 3. Init indexes all four slots, so the array
    /// needs four entries.
    /// </summary>
    public GameObject[] m_goGrade = null;

	public GameObject m_goEnable;
	public TweenController m_goTweenCopySkill;

    //////////////////////////////////////////////////////////////////////////////////////////

    public const int InGameDepthDiff = 10;

    private int m_layerIndex = 0;
    public UIWidget[] m_goDepthList = null;

    /// <summary>
    /// Holds the depths captured in Awake. InitDepth always starts from these original values, so
    /// repeated Init calls do not pile up offsets.
    /// </summary>
    private List<int> m_initDepthList = new List<int>();

    //////////////////////////////////////////////////////////////////////////////////////////
    // property

    public SkillData skillData
    {
        get { return m_skillData; }
    }

    public bool isEnabled
    {
        get { return m_isEnabled; }
    }

    public int layerIndex
    {
        get { return m_layerIndex; }
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // init

    private void Awake()
    {
        if (m_goGrade.Length != 4)
            Debug.LogError(string.Format("[InvenSkill] Error m_goGrade.Length {0}/{1}"
                , m_goGrade.Length, 4));
        for (int i = 0; i < m_goDepthList.Length; ++i)
            m_initDepthList.Add(m_goDepthList[i].depth);
    }

    public void Init(SkillData skillData, State state, bool isEnabled, bool isByCopySkill, int gameCount, int layerIndex)
    {
        m_skillData = skillData;
        m_layerIndex = layerIndex;
        m_isEnabled = isEnabled;

        // Returns without touching the visuals when there is no skill or no CSV row, so the card
        // keeps whatever it showed before.
        if (skillData == null || skillData.csv == null)
            return;

        InitIcon(skillData, state, isEnabled, isByCopySkill, gameCount);
        m_goEnable.SetActive(isEnabled);
        InitDepth(m_layerIndex);

        // PageSkill shows only the grade object that matches the grade, plus the level.
        // GameSkillSlot shows the level but no grade. RankSkill hides both.
        switch (state)
        {
            case State.PageSkill:
                {
                    for (int i = 0; i < 4; ++i)
                        m_goGrade[i].SetActive(skillData.grade == i);
                    m_goLevel.gameObject.SetActive(true);
                    m_goLevel.SetParam(skillData.level);
                    break;
                }
            case State.GameSkillSlot:
                {
                    for (int i = 0; i < 4; ++i)
                        m_goGrade[i].SetActive(false);
                    m_goLevel.gameObject.SetActive(true);
                    m_goLevel.SetParam(skillData.level);
                    break;
                }
            case State.RankSkill:
                {                    
                    for (int i = 0; i < 4; ++i)
                        m_goGrade[i].SetActive(false);
					m_goLevel.gameObject.SetActive(false);
                    break;
                }
            default:
                Debug.LogError("[SkillCard] Invalid State : " + state);
                break;
        }
    }

    public void SetEnable(bool isEnabled)
    {
        if (m_skillData == null)
            return;
        // Switches between the enabled and disabled icon names within the atlas that InitIcon
        // assigned.
        m_goIcon.spriteName = isEnabled ? m_skillData.csv.iconName : m_skillData.csv.iconNameDisable;
    }

    private void InitDepth(int layerIndex)
    {
        for (int i = 0; i < m_goDepthList.Length; ++i)
        {
            // For example, a widget with starting depth 5 at layerIndex 2 gets depth 5 + 2 * 10 =
            // 25.
            m_goDepthList[i].depth = m_initDepthList[i] + layerIndex * InGameDepthDiff;
        }
    }

    private void InitIcon(SkillData skillData, State state, bool isEnabled, bool isByCopySkill, int gameCount)
    {
        m_goIcon.atlas = skillData.csv.iconAtlas;
        SetEnable(isEnabled);

        // Only cards granted by a copy skill show and play the copy-skill tween; on all other
        // cards it is hidden.
        if (isByCopySkill)
        {
            m_goTweenCopySkill.gameObject.SetActive(true);
            m_goTweenCopySkill.PlayTweenOpenAnim();
        }
        else 
        {
            m_goTweenCopySkill.gameObject.SetActive(false);
        }
    }
}
