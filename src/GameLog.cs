/*
 * Immutable record of one game: time, user index, game type, result, turn, eloNum and three skill
 * slots, each given as an index and a level. The constructor fills every field once, the getters
 * only read, and ToString prints all twelve values on one line for logging.
 */
using UnityEngine;

public class GameLog
{
    int m_time;
    int m_userIdx;
    int m_gameType;
    int m_result;
    int m_turn;
    int m_eloNum;
    int m_skillIdx1;
    int m_skillLevel1;
    int m_skillIdx2;
    int m_skillLevel2;
    int m_skillIdx3;
    int m_skillLevel3;

    /// <summary>
    /// Takes twelve integers in field order, with each skill slot passed as an index followed by
    /// its level, so swapped arguments silently mislabel a slot.
    /// </summary>
    public GameLog(int time, int userIdx, int gameType, int result, int turn, int eloNum, int skillIdx1, int skillLevel1, int skillIdx2, int skillLevel2, int skillIdx3, int skillLevel3)
    {
        m_time = time;
        m_userIdx = userIdx;
        m_gameType = gameType;
        m_result = result;
        m_turn = turn;
        m_eloNum = eloNum;
        m_skillIdx1 = skillIdx1;
        m_skillLevel1 = skillLevel1;
        m_skillIdx2 = skillIdx2;
        m_skillLevel2 = skillLevel2;
        m_skillIdx3 = skillIdx3;
        m_skillLevel3 = skillLevel3;
    }

    public int time
    {
        get
        {
            return m_time;
        }
    }
    public int userIdx
    {
        get
        {
            return m_userIdx;
        }
    }
    public int gameType
    {
        get
        {
            return m_gameType;
        }
    }
    public int result
    {
        get
        {
            return m_result;
        }
    }
    public int turn
    {
        get
        {
            return m_turn;
        }
    }
    public int eloNum
    {
        get
        {
            return m_eloNum;
        }
    }
    /// <summary>
    /// Slots are paired by number: skillIdx1 goes with skillLevel1, and the same holds for slots 2
    /// and 3.
    /// </summary>
    public int skillIdx1
    {
        get
        {
            return m_skillIdx1;
        }
    }
    public int skillLevel1
    {
        get
        {
            return m_skillLevel1;
        }
    }

    public int skillIdx2
    {
        get
        {
            return m_skillIdx2;
        }
    }
    public int skillLevel2
    {
        get
        {
            return m_skillLevel2;
        }
    }

    public int skillIdx3
    {
        get
        {
            return m_skillIdx3;
        }
    }
    public int skillLevel3
    {
        get
        {
            return m_skillLevel3;
        }
    }

    /// <summary>
    /// Prints the skill slots under the short labels skill1/skillLv1 through skill3/skillLv3, so
    /// text searches on the output must use those labels and not the property names.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[GameLog] time:{0} userIdx:{1} gameType:{2}, result:{3}, turn:{4}, eloNum:{5}, skill1:{6}, skillLv1:{7}, skill2:{8}, skillLv2:{9}, skill3:{10}, skillLv3:{11}", m_time, m_userIdx, m_gameType, m_result, m_turn, m_eloNum, m_skillIdx1, m_skillLevel1, m_skillIdx2, m_skillLevel2, m_skillIdx3, m_skillLevel3);
    }
}
