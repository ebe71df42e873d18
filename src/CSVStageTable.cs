/*
 * Keeps one stage row and turns a played score into a star count. Values sit in SecInts behind int
 * properties, and the constructor fills the three star-threshold percentages and the five
 * BlockSpecial slots. GetGamePointMax combines the turn range and the stage's block count with
 * per-turn and per-box point values read from CSVManager. The block count comes from the fixed
 * table when fixedTable is 1 and from this row otherwise. GetGameStarCount then compares a score
 * against each threshold percentage of that maximum.
 */
using UnityEngine;

public class CSVStageTable
{
    /// <summary>
    /// Sets block_special to five slots; the constructor loop follows block_special.Length.
    /// </summary>
    public const int    BlockSpecialCount       = 5; 
    public class BlockSpecial
    {
        private SecInt   m_blockKey    = new SecInt( 0 ); public int   blockKey    {   get { return ( int )m_blockKey.Data;  }   set { m_blockKey.Data     = value; }   }
        private SecInt   m_blockDuration  = new SecInt( 0 ); public int   blockDuration { get { return ( int )m_blockDuration.Data; }   set { m_blockDuration.Data = value; }   }
        private SecInt   m_blockCount     = new SecInt( 0 ); public int   blockCount  {   get { return ( int )m_blockCount.Data;  }   set { m_blockCount.Data   = value; }   }
    }


    private SecInt   m_stageNum          = new SecInt( 0 ); public int   stageNum       {    get{ return ( int )m_stageNum.Data;     }  set { m_stageNum.Data    = value; }  }
    private SecInt   m_chapterNum        = new SecInt( 0 ); public int   chapterNum     {    get{ return ( int )m_chapterNum.Data;     }  set { m_chapterNum.Data    = value; }  }
    private SecInt   m_chapterStageNum   = new SecInt( 0 ); public int   chapterStageNum{    get{ return ( int )m_chapterStageNum.Data;     }  set { m_chapterStageNum.Data    = value; }  }
    private SecInt   m_blackOut    = new SecInt( 0 );  public int blackOut     {    get { return ( int )m_blackOut.Data;     }     set { m_blackOut.Data     = value; }  }
    private SecInt   m_combo             = new SecInt( 0 );  public int combo     {    get { return ( int )m_combo.Data;     }     set { m_combo.Data     = value; }  }
    /// <summary>
    /// GetGamePointMax compares this to 1: a value of 1 takes the block count from
    /// CSVStageFixedTable under stageNum, and any other value uses this row's blockCount.
    /// </summary>
    private SecInt   m_fixedTable  = new SecInt( 0 );  public int fixedTable     { get { return ( int )m_fixedTable.Data;     }  set { m_fixedTable.Data     = value; } }
    private SecInt   m_rowCnt      = new SecInt( 0 );  public int rowCnt         {    get { return ( int )m_rowCnt.Data;     }     set { m_rowCnt.Data     = value; }  }
    private SecInt   m_ballCnt     = new SecInt( 0 );  public int ballCnt        {    get { return ( int )m_ballCnt.Data;     }     set { m_ballCnt.Data     = value; }  }
    private SecInt   m_durationNum = new SecInt( 0 );  public int durationNum    {    get { return ( int )m_durationNum.Data;     }     set { m_durationNum.Data     = value; }  }
    
    private SecInt   m_box         = new SecInt( 0 );  public int  box             {    get { return ( int )m_box.Data;     }     set { m_box.Data     = value; }  }
    private SecInt   m_blank       = new SecInt( 0 );  public int  blank           {    get { return ( int )m_blank.Data;   }     set { m_blank.Data   = value; }  }
    private SecInt   m_triangle    = new SecInt( 0 );  public int  triangle        {    get { return ( int )m_triangle.Data;}     set { m_triangle.Data= value; }  }
    private SecInt   m_item        = new SecInt( 0 );  public int  item            {    get { return ( int )m_item.Data;    }     set { m_item.Data    = value; }  }
    private SecInt   m_coin        = new SecInt( 0 );  public int  coin            {    get { return ( int )m_coin.Data;    }     set { m_coin.Data    = value; }  }
    private SecInt   m_boxDouble   = new SecInt( 0 );  public int  boxDouble       {    get { return ( int )m_boxDouble.Data;    }     set { m_boxDouble.Data    = value; }  }
    private SecInt   m_boxDoublepointfive  = new SecInt( 0 );  public int boxDoublepointfive     {    get { return ( int )m_boxDoublepointfive.Data;  } set { m_boxDoublepointfive.Data = value; }  }
    private SecInt   m_boxHalf     = new SecInt( 0 );  public int boxHalf          {    get { return ( int )m_boxHalf.Data;      }     set { m_boxHalf.Data      = value; }  }

    private SecInt   m_firstRowCnt = new SecInt( 0 );  public int firstRowCnt    {    get { return ( int )m_firstRowCnt.Data; }       set { m_firstRowCnt.Data    = value; } }
    private SecInt   m_turnRowCnt  = new SecInt( 0 );  public int turnRowCnt     {    get { return ( int )m_turnRowCnt.Data;  }       set { m_turnRowCnt.Data     = value; } }
    private SecInt   m_durationOpt   = new SecInt(0);  public int durationOpt    {   get { return ( int )m_durationOpt.Data; }       set { m_durationOpt.Data    = value; }  }
    private SecInt   m_guideBallCollisionCount = new SecInt(0);  public int guideBallCollisionCount   { get { return ( int )m_guideBallCollisionCount.Data; }  set { m_guideBallCollisionCount.Data = value; } }

    public  BlockSpecial[]  block_special   = new BlockSpecial[ BlockSpecialCount ];


    // GAMEPOINT
    private SecInt[] m_gamePointPercent = new SecInt[3];        public SecInt[] gamePointPercent { get { return m_gamePointPercent; } }
    /// <summary>
    /// GetGamePointMax multiplies gameTurnMax minus gameTurnMin by the per-turn point, so a max
    /// below the min makes that part negative.
    /// </summary>
    private SecInt  m_gameTurnMin       = new SecInt( 0 );      public int      gameTurnMin   { get { return ( int )m_gameTurnMin.Data; }   set { m_gameTurnMin.Data   = value; } } // blockCount는 fixedTable이 0일때만 사용.
    private SecInt  m_gameTurnMax       = new SecInt( 0 );      public int      gameTurnMax   { get { return ( int )m_gameTurnMax.Data; }   set { m_gameTurnMax.Data   = value; } }
    private SecInt  m_blockCount        = new SecInt( 0 );      public int      blockCount    { get { return ( int )m_blockCount.Data;  }   set { m_blockCount.Data    = value; } }

    public CSVStageTable()
    {
        // Each percentage starts at 0, and a 0 threshold is met by any positive score.
        for( int starCountIdx = 0; starCountIdx < m_gamePointPercent.Length; ++starCountIdx )
        {
            m_gamePointPercent[starCountIdx]    = new SecInt( 0 );
        }

        for( int blockSpecialIdx = 0; blockSpecialIdx < block_special.Length; ++blockSpecialIdx )
        {
            block_special[blockSpecialIdx]      = new BlockSpecial();
        }
    }

    public int  GetGamePointMax()
    {
        // Both system values are read through CSVManager on every call and truncated to int by the
        // cast.
        int pointPerTurnEnd         = ( int )CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.GamePointGameEndLeftTurn );
        int pointPerBoxDestroy      = ( int )CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.GamePointBoxDestroy );
        int blockCountInBlockTable  = 0;
        
        if( fixedTable == 1 )
        {
            CSVStageFixedTable  tableStageFixed = null;
            // A missing fixed table logs an error and returns 0, and GetGameStarCount treats a
            // maximum of 0 as three stars.
            if( CSVManager.Inst.stageFixedTable.TryGetValue( stageNum, out tableStageFixed ) == false )
            {
                Debug.LogError( "[GameStage] GetGameStarCount, Invalid CSVStageFixedTable : " + stageNum );
                return 0;
            }

            blockCountInBlockTable    = tableStageFixed.blockCount;
        }
        else
        {
            blockCountInBlockTable    = blockCount;
        }

        // For example, turns 5 to 15 at 10 points each plus 20 blocks at 30 points each gives
        // (15-5)*10 + 20*30 = 700.
        return ( gameTurnMax - gameTurnMin ) * pointPerTurnEnd + blockCountInBlockTable * pointPerBoxDestroy;
    }

    public int  GetGameStarCount( int gamePoint )
    {
        // A score of 0 returns no stars before any table lookup, even when the maximum would be 0.
        if( gamePoint == 0 )
        {
            return 0;
        }

        int  pointMax   = GetGamePointMax();
        // 전체 포인트가 0이면 별3개, 전체포인트가 기준치 이하이면 0개를 선택되도록 수정
        if( pointMax == 0 )
        {
            return 3;
        }

        int  starCount  = 0;
        // Each threshold that the score meets adds one star, whatever the order of the
        // percentages. With a maximum of 700 and percentages 30, 60 and 90, a score of 450 meets
        // 210 and 420 but not 630, so it gets 2 stars.
        for( int idx = 0; idx < m_gamePointPercent.Length; ++idx )
        {
            // Because percent is a float, pointMax * percent / 100 is computed in floating point:
            // 50 * 33 / 100 gives 16.5, not 16.
            float  percent = m_gamePointPercent[idx].Data;
            
            if( gamePoint >= ( pointMax * percent / 100 ) )
            {
                ++starCount;
            }
        }

        return starCount;
    }

    public override string ToString()
    {
        // The string lists only the layout counts; block_special, the star thresholds and the turn
        // range are left out.
        return string.Format( "[CSVStageTable: stageNum={0}, rowCnt={1}, ballCnt={2}, durationNum={3}, box={4}, blank={5}, triangle={6}, item={7}, coin={8}, box_double={9}, box_doublepointfile={10}, box_half={11}]", stageNum, rowCnt, ballCnt, durationNum, box, blank, triangle, item, coin, boxDouble, boxDoublepointfive, boxHalf );
    }
}
