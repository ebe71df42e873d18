/*
 * Keeps one skill level's row: key, level, levelMax and four SecInt params. GetKey combines skill
 * type and level into the lookup key that CSVSkillInfo uses.
 */
using UnityEngine;

public class CSVSkillLevelInfo
{
    public  int         key             = 0;
    public  int         level           = 0;

    public  const int   ParamCount      = 4;
    private SecInt      m_skillType     = new SecInt( -1 );     public  int     skillType   { get { return ( int )m_skillType.Data;  } set { m_skillType.Data = value;  } }
    private SecInt[]    m_param         = new SecInt[ ParamCount ];  public  SecInt[]    param { get { return m_param;   } }

    public  int         levelMax        = 0;

    public CSVSkillLevelInfo()
    {
        for( int paramIdx = 0; paramIdx < ParamCount; ++paramIdx )
        {
            m_param[paramIdx]   = new SecInt( 0 );
        }
    }

    public static int  GetKey( int skillType, int level )
    {
        // For example, skillType 3 with level 2 gives key 32.
        return ( skillType * 10 + level );
    }
}
