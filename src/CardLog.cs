/*
 * Immutable record that pairs a game time with a skill index and a count, readable through getters
 * and printable through ToString for debug output.
 */
using UnityEngine;

public class CardLog
{
    int m_time;
    int m_skillIdx;
    int m_count;

    /// <summary>
    /// The gameTime argument is stored as time.
    /// </summary>
    public CardLog(int gameTime, int skillIdx, int count)
    {
        m_time = gameTime;
        m_skillIdx = skillIdx;
        m_count = count;
    }

    public int time
    {
        get
        {
            return m_time;
        }
    }
    public int skillIdx
    {
        get
        {
            return m_skillIdx;
        }
    }
    public int count
    {
        get
        {
            return m_count;
        }
    }

    public override string ToString()
    {
        return string.Format("[CardLog] time:{0} skillIdx:{1} count:{2}", m_time, m_skillIdx, m_count);
    }
}
