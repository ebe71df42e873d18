/*
 * Represents one owned skill card: its id, card count and level, plus the CSVSkillInfo row that
 * Init looks up by id. The three numbers are kept in SecInt wrappers and are read and written
 * through their Data property. While no row is attached, every CSV-backed getter returns a neutral
 * value (None, 0, an empty string or null). Upgrade raises the level once the card count reaches
 * the threshold CSVManager gives for the next level, and records a max-level achievement by grade
 * when the level reaches the row's levelMax.
 */
using UnityEngine;

public class SkillData
{
    public const int MaxSkillCount = Const.SkillSlotCount;

    private CSVSkillInfo m_csv;

    private SecInt m_skillId = new SecInt(0);
    private SecInt m_count = new SecInt(0);
    private SecInt m_level = new SecInt(0);



    /// <summary>
    /// A new instance starts at skillId -1, count 0, level 1 and no CSV row until Init is called.
    /// </summary>
    public SkillData()
    {
        this.Reset();
    }


    public int skillId
    {
        get
        {
            return m_skillId.Data;
        }
        set
        {
            m_skillId.Data = value;
        }
    }
    public int count
    {
        get
        {
            return m_count.Data;
        }
        set
        {
            m_count.Data = value;
        }
    }
    public int level
    {
        get
        {
            return m_level.Data;
        }
        set
        {
            m_level.Data = value;
        }
    }

    public CSVSkillInfo csv
    {
        get
        {
            return m_csv;
        }
    }

    /// <summary>
    /// Uses an equality test, so only a level exactly equal to levelMax counts as max.
    /// </summary>
    public bool isLevelMax
    {
        get
        {
            if (m_csv == null)
                return false;

            return m_level.Data == m_csv.levelMax;
        }
    }

    public Const.SkillType skillType
    {
        get
        {
            if (m_csv == null)
                return Const.SkillType.None;

            return (Const.SkillType)(m_csv.skillType);
        }
    }

    public int grade
    {
        get
        {
            if (m_csv == null)
                return 0;

            return m_csv.grade;
        }
    }

    public string previewURL
    {
        get
        {
            if (m_csv == null)
                return string.Empty;

            return m_csv.previewURL;
        }
    }

    public string previewURLChina
    {
        get
        {
            if (m_csv == null)
                return string.Empty;

            return m_csv.previewURLChina;
        }
    }

    public int shopOrder
    {
        get
        {
            if (m_csv == null)
                return 0;

            return m_csv.shopOrder;
        }
    }

    public int nameKey
    {
        get
        {
            if (m_csv == null)
                return 0;

            return m_csv.nameKey;
        }
    }

    public int statKey
    {
        get
        {
            if (m_csv == null)
                return 0;

            return m_csv.statKey;
        }
    }

    public string spriteName
    {
        get
        {
            if (m_csv == null)
                return string.Empty;

            return m_csv.iconName;
        }
    }

    public UIAtlas spriteAtlas
    {
        get
        {
            if (m_csv == null)
                return null;

            return m_csv.iconAtlas;
        }
    }
    //SecInt 배열의 참조 멤버를 반환하므로 
    // 외부에서 배열 데이터를 쓰지 않도록 할 것
    public SecInt[] GetParam()
    {
        if (m_csv == null)
            return null;

        return m_csv.GetParam(m_level.Data);
    }
    /// <summary>
    /// Reads entry idx of the parameter array for the current level. An idx outside that array
    /// throws IndexOutOfRangeException, while a missing row yields 0.
    /// </summary>
    public int GetParam(int idx)
    {
        if (m_csv == null)
            return 0;

        return m_csv.GetParam(m_level.Data)[idx].Data;
    }

    private void Reset()
    {
        m_skillId.Data = -1;
        m_count.Data = 0;
        m_level.Data = 1;

        m_csv = null;
    }

    /// <summary>
    /// When the id has no row, TryGetValue leaves m_csv null, so the CSV-backed getters return
    /// their fallbacks; the id, count and level are stored either way.
    /// </summary>
    public void Init(int skillId, int count, int level)
    {
        m_skillId.Data = skillId;
        m_count.Data = count;
        m_level.Data = level;

        if(!CSVManager.Inst.skillInfo.TryGetValue(skillId, out m_csv))
        {
            Debug.LogError(string.Format("[SkillData] Invalid CSVSkillInfo, skillId={0}", skillId));
        }
    }

    /// <summary>
    /// Adds count to the card total without a range check, so a negative count lowers it.
    /// </summary>
    public void Add(int count)
    {
        m_count.Data += count;
    }

    /// <summary>
    /// Example: level 4 with levelMax 5 and enough cards becomes level 5, and a Rare grade then
    /// records SkillMaxLevelRare with the grade as its value. The card count is not reduced here.
    /// Returns false, with nothing changed, when the skill is already at max or is short of cards.
    /// </summary>
    public bool Upgrade()
    {
        if (m_level.Data == m_csv.levelMax)
        {
            Debug.LogError(string.Format("[SkillData] Upgrade Already LevelMax:{0}", m_level.Data));
            return false;
        }
        if (m_count.Data < this.GetSkillCountForNextLevel())
        {
            Debug.LogError(string.Format("[SkillData] Upgrade Count is low {0}/{1}", m_count.Data, this.GetSkillCountForNextLevel()));
            return false;
        }

        m_level.Data += 1;

        if (m_level.Data == m_csv.levelMax)
        {
            switch (m_csv.grade)
            {
                case (int)Const.SkillGrade.Normal:
                    UserData.Inst.AddAchievement(Const.AchievementType.SkillMaxLevelNormal, m_csv.grade);
                    break;
                case (int)Const.SkillGrade.Rare:
                    UserData.Inst.AddAchievement(Const.AchievementType.SkillMaxLevelRare, m_csv.grade);
                    break;
                case (int)Const.SkillGrade.Epic:
                    UserData.Inst.AddAchievement(Const.AchievementType.SkillMaxLevelEpic, m_csv.grade);
                    break;
                default:
                    Debug.LogError("[SkillData] Invalid SkillGrade : " + m_csv.grade);
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Asks CSVManager for the card count required at level + 1 for this skill's grade.
    /// </summary>
    public int GetSkillCountForNextLevel()
    {
        return CSVManager.Inst.GetSkillCountForLevel((Const.SkillGrade)(m_csv.grade), m_level.Data + 1);
    }

    public override string ToString()
    {
        return string.Format("skillId : {0}, count : {1}, level : {2}, csv.key : {3}",
            m_skillId.Data, m_count.Data, m_level.Data, m_csv.key);
    }
}
