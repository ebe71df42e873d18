/*
 * Row record whose type, combo and block count are held in SecInt fields, each read and written as
 * an int through its Data member.
 */
using UnityEngine;

public class CSVComboBlockInfo
{
	public int key;
    public SecInt m_type = new SecInt(0);
    public SecInt m_combo = new SecInt(0);
    public SecInt m_blockCount = new SecInt(0);

    public int type { get { return m_type.Data; } set { m_type.Data = value; } }
    public int combo { get { return m_combo.Data; } set { m_combo.Data = value; } }
    public int blockCount { get { return m_blockCount.Data; } set { m_blockCount.Data = value; } }
}
