/*
 * Holds one friend entry: an id, an Elo number, a nickname, a country code and new and connected
 * flags, set through the constructor or Init and cleared by Reset. Init fills an empty nickname by
 * looking up the id in Const.Inst and turns an empty country code into "none"; the setters, Reset
 * and the parameterless constructor apply neither fallback.
 */
using UnityEngine;

public class FriendInfo 
{
	private	int 			m_nid;

	private int				m_eloNum;

	private string			m_nickName = string.Empty;

	private string			m_countryCode = string.Empty;

	private bool			m_isNew;
	
	private bool 			m_isConnected;

	public FriendInfo ()
	{
	}

	public FriendInfo (int nid, int eloNum, string nickName, string countryCode, bool isNew, bool isConnected=false)
	{
		Init(nid, eloNum, nickName, countryCode, isNew, isConnected);
	}	

	// Getter & Setter
	public int nid			{ get { return m_nid; } set { m_nid = value; } }
	public int eloNum		{ get { return m_eloNum; } 		set { m_eloNum = value; } }
	public string nickName	{ get { return m_nickName; } 	set { m_nickName = value; } }
	public string countryCode { get { return m_countryCode; } set { m_countryCode = value; } }
	public bool isNew		{ get { return m_isNew; } set { m_isNew = value; } }
	public bool isConnected { get { return m_isConnected; } set { m_isConnected = value; } }
	/// <summary>
	/// An entry counts as valid only with a positive id, so after Reset (id 0) it is invalid.
	/// </summary>
	public bool isValid		{ get { return (m_nid > 0); } }

	public void Init(int nid, int eloNum, string nickName, string countryCode,
	            bool isNew, bool isConnected=false)
	{
		m_nid = nid;
		m_eloNum = eloNum;
		m_nickName = nickName;
		m_countryCode = countryCode;
		m_isNew = isNew;
		m_isConnected = isConnected;

		// The test compares with string.Empty only, so a null nickname stays null and no lookup is
		// made.
		if (m_nickName == string.Empty)
		{
			m_nickName = Const.Inst.GetUserNickName(m_nid);
		}
		
		if (m_countryCode == string.Empty)
			m_countryCode = "none";
	}

	public void Reset()
	{
		m_nid = 0;
		m_eloNum = 0;
		m_nickName = string.Empty;
		m_countryCode = string.Empty;
		m_isNew = false;
		m_isConnected = false;
	}
}
