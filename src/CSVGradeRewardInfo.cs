/// <summary>
/// One rating grade: its rating range, icons, names and the reward for reaching it. The name keys
/// are string-table keys kept as strings.
/// </summary>
public class CSVGradeRewardInfo
{
	public int key;
	public int gradeIdx;
	private SecInt m_eloMin = new SecInt( 0 );	public int eloMin { get { return m_eloMin.Data; } set { m_eloMin.Data = value; } }
	private SecInt m_eloMax = new SecInt( 0 );	public int eloMax { get { return m_eloMax.Data; } set { m_eloMax.Data = value; } }
	public string nameKey = string.Empty;
	public string nextNameKey = string.Empty;
	public string gradeIconName00 = string.Empty;
	public string gradeIconName01 = string.Empty;
	private SecInt m_itemCategory = new SecInt( 0 );	public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
	private SecInt m_itemIndex = new SecInt( 0 );	public int itemIndex { get { return m_itemIndex.Data; } set { m_itemIndex.Data = value; } }
	private SecInt m_itemCount = new SecInt( 0 );	public int itemCount { get { return m_itemCount.Data; } set { m_itemCount.Data = value; } }
	public int itemNameKey;
	public string iconName = string.Empty;
	public string iconGlowName = string.Empty;
}
