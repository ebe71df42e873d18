/*
 * Row record for an attendance date range that belongs to a reward group.
 */
using UnityEngine;

public class CSVAttendDate
{
    public int key;
    public int startDate;
    public int endDate;
    public int groupIdx;

    /// <summary>
    /// Builds a reward key from the group and an index. For example, groupIdx 3 with idx 5 gives
    /// 305, and keys stay distinct within a group only while idx is between 0 and 99.
    /// </summary>
    public int GetRewardIdx(int idx)
    {
        return groupIdx * 100 + idx;
    }
}
