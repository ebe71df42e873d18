/// <summary>
/// One daily quest slot of the player. Changing its id, date, progress or reward flag marks it
/// modified, so UserEvent.SaveToServer sends it; a reward the server already applied does not.
/// </summary>
public class QuestData
{
	private SecInt	m_questId = new SecInt(0);
	private SecInt	m_count = new SecInt(0);
	private int		m_date;
	private bool	m_isRewarded;
	public	bool	isModified;

	public int questId
	{
		get { return m_questId.Data; }
		set { m_questId.Data = value; isModified = true; }
	}
	public int count
	{
		get { return m_count.Data; }
		set { m_count.Data = value; isModified = true; }
	}
	public int date
	{
		get { return m_date; }
		set { m_date = value; isModified = true; }
	}
	public bool isRewarded
	{
		get { return m_isRewarded; }
		set { m_isRewarded = value; isModified = true; }
	}
	public bool isRewardedByServer
	{
		set { m_isRewarded = value; }
	}

	// Null when the quest table has no row for questId (an empty slot has id 0).
	public CSVQuestInfo csvQuestInfo
	{
		get
		{
			CSVQuestInfo csv;
			CSVManager.Inst.questInfo.TryGetValue(m_questId.Data, out csv);
			return csv;
		}
	}
	public Const.QuestType questType { get { return (Const.QuestType)csvQuestInfo.questType; } }
}
