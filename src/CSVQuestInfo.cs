/*
 * Keeps one quest row: plain key, name and enable fields, numeric columns each stored in a SecInt
 * and exposed through an int property, and two icon names. The class has no methods, so outside
 * code sets and reads every value directly.
 */
using UnityEngine;

public class CSVQuestInfo
{
    public int      key         = 0;
    public int      nameKey     = 0;
    public bool     isEnable    = false;

    /// <summary>
    /// Each property casts m_x.Data to int on read and writes the int straight back into Data, so
    /// the public SecInt field and its property share one stored value.
    /// </summary>
    public SecInt   m_groupIdx  = new SecInt( 0 );  public int   groupIdx {   get { return ( int )m_groupIdx.Data;    }   set { m_groupIdx.Data     = value; }   }
    public SecInt   m_questType = new SecInt( 0 );  public int   questType  { get { return ( int )m_questType.Data;   }   set { m_questType.Data    = value; }   }
    public SecInt   m_count     = new SecInt( 0 );  public int   count      { get { return ( int )m_count.Data;       }   set { m_count.Data        = value; }   }
    public SecInt   m_param00   = new SecInt( 0 );  public int   param00    { get { return ( int )m_param00.Data;     }   set { m_param00.Data      = value; }   }
    public SecInt   m_param01   = new SecInt( 0 );  public int   param01    { get { return ( int )m_param01.Data;     }   set { m_param01.Data      = value; }   }
    public SecInt   m_param02   = new SecInt( 0 );  public int   param02    { get { return ( int )m_param02.Data;     }   set { m_param02.Data      = value; }   }
    public SecInt   m_param03   = new SecInt( 0 );  public int   param03    { get { return ( int )m_param03.Data;     }   set { m_param03.Data      = value; }   }
    public SecInt   m_textKey   = new SecInt( 0 );  public int   textKey    { get { return ( int )m_textKey.Data;     }   set { m_textKey.Data      = value; }   }

    /// <summary>
    /// These three SecInts are private, unlike the public m_ fields above, so outside code reaches
    /// the reward values only through their int properties.
    /// </summary>
    private SecInt   m_itemCategory = new SecInt( 0 );  public int   itemCategory { get { return ( int )m_itemCategory.Data;  }   set { m_itemCategory.Data = value; }   }
    private SecInt   m_itemIndex    = new SecInt( 0 );  public int   itemIndex    { get { return ( int )m_itemIndex.Data;     }   set { m_itemIndex.Data    = value; }   }
    private SecInt   m_itemCount    = new SecInt( 0 );  public int   itemCount    { get { return ( int )m_itemCount.Data;     }   set { m_itemCount.Data    = value; }   }
    public string   iconName        = string.Empty;
    public string   iconGlowName    = string.Empty;
    public SecInt   m_prob          = new SecInt( 0 );  public int   prob         { get { return ( int )m_prob.Data;          }   set { m_prob.Data         = value; }   }
}
