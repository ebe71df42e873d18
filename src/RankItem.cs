/*
 * RankInfo holds one ranking row with three skill ids, and RankItem draws such a row: rank,
 * rating, grade icon, name, country flag and three skill cards. The cards are created on the first
 * Init and reused by later calls, so one RankItem can be re-initialised with different rows.
 */
using UnityEngine;
using System.Collections.Generic;

public class RankInfo
{
    int m_rank = 0;
    int m_eloNum = 0;
    string m_nickName = "";
    string m_countryCode = "";
    /// <summary>
    /// Own array of three skill ids; the constructor copies into it, so the caller's array must
    /// hold at least three entries.
    /// </summary>
    int[] m_skillId = new int[3];

    public RankInfo(int rank, int eloNum, string nickName, string countryCode, int[] skillId)
    {
        m_rank = rank;
        m_eloNum = eloNum;
        m_nickName = nickName;
        m_countryCode = countryCode;

        for (int i = 0; i < 3; ++i)
        {
            m_skillId[i] = skillId[i];
        }
    }

    public int rank
    {
        get { return m_rank; }
    }

    public int eloNum
    {
        get { return m_eloNum; }
    }

    public string nickName
    {
        get { return m_nickName; }
    }

    public string countryCode
    {
        get { return m_countryCode; }
    }

    /// <summary>
    /// Returns the internal array, so writes through it, such as RankItem's fallback ids, change
    /// this RankInfo.
    /// </summary>
    public int[] skillId
    {
        get { return m_skillId; }
    }
}


public class RankItem : MonoBehaviour 
{
    public UISprite m_goBg;
    public Color[] m_bgColor;

    public UILabel m_goRankNum;
    public IconEloGrade m_goIconEloGrade;
    public UILabel m_goEloNum;
    public GameObject m_goFlag;
    public UITexture m_goFlagTexture;

    public UILabel m_goName;

    public GameObject m_parentSkillList;
    public GameObject m_prefabSkillCard;
    public UIGrid m_goGridSkillList;

    private List<SkillCard> m_skillList = new List<SkillCard>();
    
    public void Init(int index, RankInfo rankInfo)
    {
        if (m_bgColor.Length > 0)
        {
            // Colours cycle by row index; with three colours, row 5 gets colour 2.
            m_goBg.color = m_bgColor[index % m_bgColor.Length];
        }
        
        m_goRankNum.text = rankInfo.rank.ToString();
        m_goEloNum.text = rankInfo.eloNum.ToString();
        m_goName.text = rankInfo.nickName;

        m_goIconEloGrade.Init(IconEloGrade.State.Box, Const.Inst.GetEloGrade(rankInfo.eloNum));

        // The flag is loaded from a path built from the country code; the as cast gives null when
        // the loaded resource is not a Texture.
        string path = string.Format("Textures/Flags/{0}", rankInfo.countryCode);
        Texture flag = ResourceManager.Inst.LoadResource(path, typeof(Texture)) as Texture;

        m_goFlagTexture.mainTexture = flag;
        
        // The three cards are built only while the list is empty, so repeated Init calls reuse
        // them.
        if (m_skillList.Count == 0)
        {
            for (int i = 0; i < 3; ++i)
            {
                GameObject skillCard = NGUITools.AddChild(m_parentSkillList, m_prefabSkillCard);
                NGUITools.SetLayer(skillCard, m_parentSkillList.layer);
                m_skillList.Add(skillCard.GetComponent<SkillCard>());
            }

            m_goGridSkillList.Reposition();
        }

        for (int i = 0; i < 3; ++i)
        {
            CSVSkillInfo info;

            // An id missing from the skill table is replaced by i + 1, which is written back into
            // the RankInfo's array.
            if (CSVManager.Inst.skillInfo.TryGetValue(rankInfo.skillId[i], out info) == false)
            {
                rankInfo.skillId[i] = (i + 1);
            }

            SkillData skill = new SkillData();

            skill.Init(rankInfo.skillId[i], 1, 1);

            m_skillList[i].Init(skill, SkillCard.State.RankSkill, true, false, 1, skill.csv.iconAtlasIdx);
        }
    }
}
