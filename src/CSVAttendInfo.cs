/*
 * Plain data row whose integer fields, apart from key and nameKey, are kept in SecInt wrappers and
 * read or written through the matching properties.
 */
using UnityEngine;

public class CSVAttendInfo
{
	public int key;
	/// <summary>
	/// Each SecInt starts at 0, so a property never set reads 0. The icon names start empty rather
	/// than null.
	/// </summary>
	private SecInt m_startDate = new SecInt( 0 );
	public int startDate { get { return m_startDate.Data; } set { m_startDate.Data = value; } }
	private SecInt m_endDate = new SecInt( 0 );
	public int endDate { get { return m_endDate.Data; } set { m_endDate.Data = value; } }
	private SecInt m_idx = new SecInt( 0 );
	public int idx { get { return m_idx.Data; } set { m_idx.Data = value; } }
	private SecInt m_itemCategory = new SecInt( 0 );
	public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
	private SecInt m_itemIndex = new SecInt( 0 );
	public int itemIndex { get { return m_itemIndex.Data; } set { m_itemIndex.Data = value; } }
	private SecInt m_itemCount = new SecInt( 0 );
	public int itemCount { get { return m_itemCount.Data; } set { m_itemCount.Data = value; } }
	public string name;
	public int nameKey;
	public string iconName = string.Empty;
	public string iconGlowName = string.Empty;
}
