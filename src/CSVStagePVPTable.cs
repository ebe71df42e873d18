/*
 * Keeps one PVP stage row: key, slot type, row, ball and duration counts, per-block-kind values,
 * and a fixed-size array of BlockSpecial entries that each pair a block key with a count. Every
 * value is a private SecInt behind an int property. The constructor fills block_special so that
 * each of its slots holds an object from the start.
 */
using UnityEngine;

public class CSVStagePVPTable
{
    /// <summary>
    /// Sets block_special to three slots; the constructor loops over block_special.Length, so
    /// changing this constant resizes the array and its fill together.
    /// </summary>
    public const int    BlockSpecialCount   = 3;
    public class BlockSpecial
    {
        private SecInt   m_blockKey    = new SecInt( 0 ); public int   blockKey    {   get { return ( int )m_blockKey.Data;   }     set { m_blockKey.Data      = value; }   }
        private SecInt   m_blockCount      = new SecInt( 0 ); public int   blockCount{   get { return ( int )m_blockCount.Data;   }   set { m_blockCount.Data    = value; }   }
    }



    /// <summary>
    /// These SecInts are private, so the int properties are the only way to read or write them.
    /// </summary>
    private SecInt   m_key           = new SecInt( 0 ); public int   key            {   get { return ( int )m_key.Data;        }   set { m_key.Data         = value; }   }
    private SecInt   m_slotType      = new SecInt( 0 ); public int   slotType       {   get { return ( int )m_slotType.Data;   }   set { m_slotType.Data    = value; }   }
    private SecInt   m_rowCnt        = new SecInt( 0 ); public int   rowCnt         {   get { return ( int )m_rowCnt.Data;     }   set { m_rowCnt.Data      = value; }   }
    private SecInt   m_ballCnt       = new SecInt( 0 ); public int   ballCnt        {   get { return ( int )m_ballCnt.Data;    }   set { m_ballCnt.Data     = value; }   }
    private SecInt   m_durationNum   = new SecInt( 0 ); public int   durationNum    {   get { return ( int )m_durationNum.Data;}   set { m_durationNum.Data = value; }   }
    
    /// <summary>
    /// The box through boxHalf fields use the same names as in CSVStageTable, so both stage kinds
    /// expose matching block-kind columns.
    /// </summary>
    private SecInt   m_box                  = new SecInt( 0 ); public int   box                 {    get { return ( int )m_box.Data;    }  set { m_box.Data = value; }   }
    private SecInt   m_blank                = new SecInt( 0 ); public int   blank               {    get { return ( int )m_blank.Data;    }  set { m_blank.Data = value; }   }
    private SecInt   m_triangle             = new SecInt( 0 ); public int   triangle            {    get { return ( int )m_triangle.Data;    }  set { m_triangle.Data = value; }   }
    private SecInt   m_item                 = new SecInt( 0 ); public int   item                {    get { return ( int )m_item.Data;    }  set { m_item.Data = value; }   }
    private SecInt   m_coin                 = new SecInt( 0 ); public int   coin                {    get { return ( int )m_coin.Data;    }  set { m_coin.Data = value; }   }
    private SecInt   m_boxDouble            = new SecInt( 0 ); public int   boxDouble           {    get { return ( int )m_boxDouble.Data;    }  set { m_boxDouble.Data = value; }   }
    private SecInt   m_boxDoublepointfive   = new SecInt( 0 ); public int   boxDoublepointfive  {    get { return ( int )m_boxDoublepointfive.Data;    }  set { m_boxDoublepointfive.Data = value; }   }
    private SecInt   m_boxHalf              = new SecInt( 0 ); public int   boxHalf             {    get { return ( int )m_boxHalf.Data;    }  set { m_boxHalf.Data = value; }   }

    /// <summary>
    /// The constructor fills only the array created here; if another array is assigned to this
    /// public field later, its slots stay null unless the caller fills them.
    /// </summary>
    public BlockSpecial[]   block_special   = new BlockSpecial[ BlockSpecialCount ];

    public CSVStagePVPTable() 
    {
        // Without this loop every slot would be null, because creating an array of a class type
        // only allocates references.
        for( int specialIdx = 0; specialIdx < block_special.Length; ++specialIdx )
        {
            block_special[specialIdx]   = new BlockSpecial();
        }
    }
}
