/*
 * Keeps a stage's fixed block layout: stage number, block count, and a sorted map from int key to
 * arrays of StageRow, where each StageRow pairs a block key with a box duration. The rows property
 * has only a getter and returns the dictionary itself, so callers fill that dictionary in place.
 * When a stage's fixedTable is 1, CSVStageTable reads this blockCount.
 */
using System.Collections.Generic;

public class CSVStageFixedTable
{
    public enum Type
    {
        BlockKey = 0,
        BoxDuration,
    }

    public class StageRow
    {
        private SecInt   m_blockKey      = new SecInt( 0 ); public int   blockKey      {   get { return ( int )m_blockKey.Data;     }   set { m_blockKey.Data      = value; }   }
        private SecInt   m_boxDuration    = new SecInt( 0 ); public int   boxDuration    {   get { return ( int )m_boxDuration.Data;   }   set { m_boxDuration.Data    = value; }   }
    }

    private SecInt   m_stageNum   = new SecInt( 0 ); public int   stageNum { get { return ( int )m_stageNum.Data;    } set { m_stageNum.Data = value; } }
    private SecInt   m_blockCount = new SecInt( 0 ); public int   blockCount { get { return ( int )m_blockCount.Data; } set { m_blockCount.Data = value; } }

    private SortedDictionary<int, StageRow[]>   m_rows  = new  SortedDictionary<int, StageRow[]>();  
    public  SortedDictionary<int, StageRow[]>   rows    { get { return m_rows; } }
}
