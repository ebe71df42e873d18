/*
 * Holds the player's owned skill cards as a list of SkillData, searched linearly by skillId. Load
 * fills the list from SecurityPlayerPrefs, LoadFromServer from a server XML reply and Copy from
 * another UserInven, while Save writes it back in the layout Load expects. AddSkill and
 * UpgradeSkill change entries in place, and first-time cards are also reported to UserData.Inst as
 * a quest count and to userStuff as a new skill.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class UserInven
{
    private List<SkillData> m_skillData = new List<SkillData>();


    public UserInven()
    {
    }

    /// <summary>
    /// Returns the live list, so changes made by callers show up in Save and in lookups.
    /// </summary>
    public List<SkillData> skillData
    {
        get
        {
            return m_skillData;
        }
    }

    public void Reset()
    {
        m_skillData.Clear();
    }

    #region Save, Load

    /// <summary>
    /// Keys use two-digit padding, for example InvenSkill_Level03 for the fourth skill; from index
    /// 100 the number simply grows to three digits.
    /// </summary>
    public void Save()
    {
        SecurityPlayerPrefs.SetInt("InvenSkill_Count", m_skillData.Count);
        for (int i = 0; i < m_skillData.Count; ++i)
        {
            SecurityPlayerPrefs.SetInt(string.Format("InvenSkill_Id{0:00}", i), m_skillData[i].skillId);
            SecurityPlayerPrefs.SetInt(string.Format("InvenSkill_Count{0:00}", i), m_skillData[i].count);
            SecurityPlayerPrefs.SetInt(string.Format("InvenSkill_Level{0:00}", i), m_skillData[i].level);
        }
    }

    public void Load()
    {
        m_skillData.Clear();

        int skillCount = SecurityPlayerPrefs.GetInt("InvenSkill_Count", 0);
        for (int i = 0; i < skillCount; ++i)
        {
            int id = SecurityPlayerPrefs.GetInt(string.Format("InvenSkill_Id{0:00}", i), 0);
            int count = SecurityPlayerPrefs.GetInt(string.Format("InvenSkill_Count{0:00}", i), 0);
            int level = SecurityPlayerPrefs.GetInt(string.Format("InvenSkill_Level{0:00}", i), 0);

            // Drops any entry whose id, count or level reads as 0.
            if (id == 0 || count == 0 || level == 0)
                continue;

            SkillData skill = new SkillData();
            skill.Init(id, count, level);

            m_skillData.Add(skill);
        }
    }

    /// <summary>
    /// Adds the same SkillData objects instead of clones, so both inventories share them afterwards
    /// and an upgrade made through one is seen by the other.
    /// </summary>
    public void Copy(UserInven data)
    {
        m_skillData.Clear();
        for (int i = 0; i < data.skillData.Count; i++)
        {
            m_skillData.Add(data.skillData[i]);
        }
    }

    /// <summary>
    /// A missing response node returns true with the list untouched. A non-Normal code goes to
    /// NetworkManager.ResponseFail and returns false. A Normal code without data/skill_list logs an
    /// error and returns false, also leaving the list untouched.
    /// </summary>
    public bool LoadFromServer(XmlNode node)
    {
        if (node == null)
        {
            Debug.LogError("[UserInven] LoadFromServer node = null");
            return false;
        }

        XmlNode resNode = node.SelectSingleNode("response");
        if (resNode != null)
        {
            int responseCode = resNode.GetInnerValue("code").ToInt();

            if (responseCode == (int)Const.HttpResponseState.Normal)
            {
                XmlNode invenNode = resNode.SelectSingleNode("data/skill_list");
                if (invenNode != null)
                {
                    m_skillData.Clear();

                    XmlNodeList skillNodes = invenNode.SelectNodes("skill");
                    // Server entries are not filtered for zero values the way Load filters stored
                    // ones.
                    foreach (XmlNode skillNode in skillNodes)
                    {
                        int skillId = skillNode.GetAttrValue("id").ToInt();
                        int count = skillNode.GetAttrValue("count").ToInt();
                        int level = skillNode.GetAttrValue("level").ToInt();

                        SkillData data = new SkillData();
                        data.Init(skillId, count, level);
                        m_skillData.Add(data);
                    }
                }
                else
                {
                    Debug.LogError("[UserInven] LoadFromServer Error!");
                    return false;
                }
                return true;
            }
            else
            {
                NetworkManager.Inst.ResponseFail(responseCode);
                return false;
            }
        }

        return true;
    }
    #endregion
    /// <summary>
    /// An owned skill just gains count. A new one is created at level 1, and the quest receives the
    /// total from UserData.Inst.GetSkillCount, read after the card was added.
    /// </summary>
    public void AddSkill(int skillId, int count)
    {
        SkillData skill = this.GetSkillData(skillId);
        if (skill != null)
        {
            skill.count += count;
        }
        else
        {
            this.AddNewSkill(skillId, count);
            UserData.Inst.AddQuest(Const.QuestType.SkillCardCount,
                UserData.Inst.GetSkillCount(), 0, 0, 0, 0);
        }
    }

    private void AddNewSkill(int skillId, int count)
    {
        SkillData skill = this.GetSkillData(skillId);
        if (skill != null)
        {
            Debug.LogError("[UserInven] Error Already Have Skill! skillId:" + skillId);
            return;
        }

        SkillData data = new SkillData();
        data.Init(skillId, count, 1);
        m_skillData.Add(data);

        UserData.Inst.userStuff.AddNewSkill(skillId);
    }

    /// <summary>
    /// Checks the max-level and card-count conditions before calling Upgrade and logs the whole
    /// SkillData when either fails; only the first entry with a matching id is considered.
    /// </summary>
    public void UpgradeSkill(int skillId)
    {
        for (int i = 0; i < m_skillData.Count; ++i)
        {
            SkillData skill = m_skillData[i];
            if (skill.skillId == skillId)
            {
                if (!skill.isLevelMax && skill.count >= skill.GetSkillCountForNextLevel())
                {
                    skill.Upgrade();
                }
                else
                {
                    Debug.LogError("[UserInven] UpgradeSkill Error!! SkillData : " + skill);
                }

                return;
            }
        }
        Debug.LogError("[UserInven] UpgradeSkill Error!! Don`t has skill!! skillId : " + skillId);
    }

    public SkillData GetSkillData(int skillId)
    {
        for (int i = 0; i < m_skillData.Count; ++i)
        {
            if (m_skillData[i].skillId == skillId)
            {
                return m_skillData[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Example: two Rare skills at max and one Rare skill below max give 2 for SkillGrade.Rare.
    /// </summary>
    public int GetSkillLevelMax(Const.SkillGrade grade)
    {
        int levelMaxCount = 0;
        for (int i = 0; i < m_skillData.Count; ++i)
        {
            if ((m_skillData[i].grade == (int)grade) && (m_skillData[i].isLevelMax))
            {
                levelMaxCount++;
            }
        }
        return levelMaxCount;
    }
}
