/// <summary>
/// Progress of one achievement type. Its levels are the rows of that type in CSVManager.achiInfo,
/// in table order; idx is the level whose reward is next, so idx equal to the level count means
/// every level is rewarded. Changing count marks it modified for UserEvent.SaveToServer.
/// </summary>
public class AchievementData
{
	private SecInt	m_achiType = new SecInt(0);
	private SecInt	m_idx = new SecInt(0);
	private SecInt	m_count = new SecInt(0);
	public	bool	isModified;

	public AchievementData(int achiType, int idx, int count)
	{
		m_achiType.Data = achiType;
		m_idx.Data = idx;
		m_count.Data = count;
	}

	public int achiType { get { return m_achiType.Data; } }
	public int idx { get { return m_idx.Data; } set { m_idx.Data = value; } }
	public int count
	{
		get { return m_count.Data; }
		set { m_count.Data = value; isModified = true; }
	}

	// The row of level idx; once all are rewarded, the last level's row.
	public CSVAchievementInfo csv
	{
		get
		{
			CSVAchievementInfo last = null;
			int level = 0;
			foreach (CSVAchievementInfo info in CSVManager.Inst.achiInfo)
			{
				if (info.achiType != m_achiType.Data) continue;
				last = info;
				if (level++ == m_idx.Data) break;
			}
			return last;
		}
	}

	public bool isComplete
	{
		get
		{
			int levelCount = 0;
			foreach (CSVAchievementInfo info in CSVManager.Inst.achiInfo)
			{
				if (info.achiType == m_achiType.Data) levelCount++;
			}
			return m_idx.Data >= levelCount;
		}
	}

	public bool isEnableReward { get { return !isComplete && m_count.Data >= csv.count; } }
}
