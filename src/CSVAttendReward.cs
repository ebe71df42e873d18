/// <summary>
/// One day's attendance reward. key is CSVAttendDate.GetRewardIdx(idx) of its group.
/// </summary>
public class CSVAttendReward
{
	/// <summary>
	/// This is the dictionary key of CSVManager's reward table, so a repeated key in the CSV
	/// replaces the earlier row.
	/// </summary>
	public int key;
	/// <summary>
	/// It is read from column 1 and stored, but lookups in CSVManager go through key only.
	/// </summary>
	private SecInt m_idx = new SecInt( 0 );	public int idx { get { return m_idx.Data; } set { m_idx.Data = value; } }
	private SecInt m_itemCategory = new SecInt( 0 );	public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
	private SecInt m_itemIndex = new SecInt( 0 );	public int itemIndex { get { return m_itemIndex.Data; } set { m_itemIndex.Data = value; } }
	private SecInt m_itemCount = new SecInt( 0 );	public int itemCount { get { return m_itemCount.Data; } set { m_itemCount.Data = value; } }
	public int nameKey;
	public string iconName = string.Empty;
	public string iconGlowName = string.Empty;
}
