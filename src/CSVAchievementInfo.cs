/// <summary>
/// One level of an achievement: its type, target, mission text parameters and reward.
/// </summary>
public class CSVAchievementInfo
{
	/// <summary>
	/// Read from column 0 of AchievementInfo. CSVManager keeps every row in achiInfo in table order
	/// and does not look rows up by this key.
	/// </summary>
	public int key;
	public int nameKey;
	public int textKey;
	/// <summary>
	/// Each numeric field here is kept in a SecInt, starts at 0 and is read and written through its
	/// Data. achiType counts from 1, because CSVManager files the row under achiGroupInfo[achiType
	/// - 1].
	/// </summary>
	private SecInt m_achiType = new SecInt( 0 );	public int achiType { get { return m_achiType.Data; } set { m_achiType.Data = value; } }
	private SecInt m_count = new SecInt( 0 );	public int count { get { return m_count.Data; } set { m_count.Data = value; } }
	/// <summary>
	/// param and param00 to param03 are copied as they stand from columns 3 to 7. Nothing in the
	/// loader interprets them.
	/// </summary>
	private SecInt m_param = new SecInt( 0 );	public int param { get { return m_param.Data; } set { m_param.Data = value; } }
	private SecInt m_param00 = new SecInt( 0 );	public int param00 { get { return m_param00.Data; } set { m_param00.Data = value; } }
	private SecInt m_param01 = new SecInt( 0 );	public int param01 { get { return m_param01.Data; } set { m_param01.Data = value; } }
	private SecInt m_param02 = new SecInt( 0 );	public int param02 { get { return m_param02.Data; } set { m_param02.Data = value; } }
	private SecInt m_param03 = new SecInt( 0 );	public int param03 { get { return m_param03.Data; } set { m_param03.Data = value; } }
	/// <summary>
	/// The reward is the triple of itemCategory, itemIndex and itemCount, read from columns 10 to
	/// 12.
	/// </summary>
	private SecInt m_itemCategory = new SecInt( 0 );	public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
	private SecInt m_itemIndex = new SecInt( 0 );	public int itemIndex { get { return m_itemIndex.Data; } set { m_itemIndex.Data = value; } }
	private SecInt m_itemCount = new SecInt( 0 );	public int itemCount { get { return m_itemCount.Data; } set { m_itemCount.Data = value; } }
	public string iconName = string.Empty;
	public string iconGlowName = string.Empty;
}
