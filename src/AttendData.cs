using System.Collections.Generic;

/// <summary>
/// Attendance state: the period, the UTC date of the last claim and the number of days claimed.
/// Day n (0-based) of the reward table is claimable once, when rewardCount is n.
/// </summary>
public class AttendData
{
	private SecInt	m_startDate = new SecInt(0);
	private SecInt	m_endDate = new SecInt(0);
	private SecInt	m_lastDate = new SecInt(0);
	private SecInt	m_rewardCount = new SecInt(0);

	public int startDate { get { return m_startDate.Data; } set { m_startDate.Data = value; } }
	public int endDate { get { return m_endDate.Data; } set { m_endDate.Data = value; } }
	public int lastDate { get { return m_lastDate.Data; } set { m_lastDate.Data = value; } }
	public int rewardCount { get { return m_rewardCount.Data; } set { m_rewardCount.Data = value; } }

	// Nothing claimed yet today and a day of this month's table left to claim.
	public bool isRewardEnable
	{
		get
		{
			if (m_lastDate.Data >= Help.GetTodayDateUtc())
				return false;
			List<CSVAttendReward> rewards = CSVManager.Inst.GetAttendRewardToday();
			return rewards != null && m_rewardCount.Data < rewards.Count;
		}
	}

	public void Reset()
	{
		m_startDate.Data = 0;
		m_endDate.Data = 0;
		m_lastDate.Data = 0;
		m_rewardCount.Data = 0;
	}
}
