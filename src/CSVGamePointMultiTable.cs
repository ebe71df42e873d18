/*
 * Row that pairs a minimum box-destroy count with a multiplier percent; both live in private
 * SecInt fields reached only through int properties.
 */
using UnityEngine;


public class CSVGamePointMultiTable
{
    private SecInt m_boxDestroyMin = new SecInt(0);
    private SecInt m_multiplePercent = new SecInt(0);

    public int boxDestroyMin { get { return m_boxDestroyMin.Data; } set { m_boxDestroyMin.Data = value; } }
    public int multiplePercent { get { return m_multiplePercent.Data; } set { m_multiplePercent.Data = value; } }
}
