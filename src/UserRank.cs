/*
 * Holds the ranking state: the rank date, the local player's Elo number and rank, and a
 * top-ranking list of RankInfo entries. LoadFromServerUserRank fills this state from an XML reply.
 * Save writes it to SecurityPlayerPrefs under index-numbered keys, and Load reads the same keys
 * back, so the two must keep key names and index formats in step. Both loading paths sort the list
 * by rank in ascending order through SortByRank. Reset clears every field except the enabled flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography;

public class UserRank
{
	private	string	debugName	= "UserRank";
	/// <summary>
	/// Only LoadFromServerUserRank sets this flag. Save, Load and Reset never touch it, so it stays
	/// false until a server reply arrives.
	/// </summary>
	private bool m_isEnabled;
	public bool isEnabled
	{
		get { return m_isEnabled; }
	}
	
	//------------------------------------------------------------------------------------
	private	int		m_rankDate	= 0;
	public	int		rankDate	{ get { return m_rankDate;} }
	
	//------------------------------------------------------------------------------------
	private	int		m_myRank	= 0;
	public	int		myRank		{ get { return m_myRank;} }
	//------------------------------------------------------------------------------------
	private	int		m_myEloNum	= 0;
	public	int		myEloNum	{ get { return m_myEloNum;} }
	
	
	//------------------------------------------------------------------------------------
	private	List<RankInfo> m_topRanking	= new List<RankInfo>();		// 랭킹 리스트
	public	List<RankInfo> topRanking	{ get { return m_topRanking; } }

	public void Reset()
	{
		m_rankDate = 0;
		m_myEloNum = 0;
		m_myRank = 0;
		m_topRanking.Clear();
	}
	
	//------------------------------------------------------------------------------------
	//	랭크 정보를 로컬에 저장한다
	//------------------------------------------------------------------------------------
	public void Save()
	{
		SecurityPlayerPrefs.SetInt("Rank_Date",			m_rankDate);
		SecurityPlayerPrefs.SetInt("Rank_MyEloNum",		m_myEloNum);
		SecurityPlayerPrefs.SetInt("Rank_MyRank",		m_myRank);
		// The count is written first so that Load knows how many indexed groups to read. Keys left
		// over from an earlier, longer list stay in storage but are never read.
		SecurityPlayerPrefs.SetInt("Rank_TopRankCount",	m_topRanking.Count);
		for(int i=0; i<m_topRanking.Count; ++i)
		{
			RankInfo info = m_topRanking[i];
			// The {0:000} format pads the index to three digits: i = 7 gives "Rank_TopRank007" and
			// "Rank_TopSkillId[1]007". Each RankInfo needs a skillId array of at least three
			// elements.
			SecurityPlayerPrefs.SetInt( string.Format("Rank_TopRank{0:000}",   	i),		info.rank);
			SecurityPlayerPrefs.SetInt( string.Format("Rank_TopEloNum{0:000}",   i),		info.eloNum);
			SecurityPlayerPrefs.SetInt( string.Format("Rank_TopSkillId[0]{0:000}", i),		info.skillId[0]);
			SecurityPlayerPrefs.SetInt( string.Format("Rank_TopSkillId[1]{0:000}", i),		info.skillId[1]);
			SecurityPlayerPrefs.SetInt( string.Format("Rank_TopSkillId[2]{0:000}", i),		info.skillId[2]);
			SecurityPlayerPrefs.SetString( string.Format("Rank_NickName{0:000}",   i),		info.nickName);
			SecurityPlayerPrefs.SetString( string.Format("Rank_CountryCode{0:000}",i),		info.countryCode);
		}
	}
	
	
	//------------------------------------------------------------------------------------
	//	로컬에 저장된 랭크 정보를 불러온다
	//------------------------------------------------------------------------------------
	public	void	Load()
	{
		m_rankDate  = SecurityPlayerPrefs.GetInt("Rank_Date", 0);
		m_myEloNum  = SecurityPlayerPrefs.GetInt("Rank_MyEloNum", 0);
		m_myRank    = SecurityPlayerPrefs.GetInt("Rank_MyRank", 0);
		
		// When nothing was ever saved, the count defaults to 0 and the list comes back empty.
		int topRankCount	= SecurityPlayerPrefs.GetInt("Rank_TopRankCount", 0);
		m_topRanking.Clear();
		for(int i=0; i<topRankCount; ++i)
		{
			int rank    	= SecurityPlayerPrefs.GetInt( string.Format("Rank_TopRank{0:000}",   	i),		0);
			int eloNum  	= SecurityPlayerPrefs.GetInt( string.Format("Rank_TopEloNum{0:000}",   	i),		0);
			int[] skillId		= new int[3];
			skillId[0] = SecurityPlayerPrefs.GetInt( string.Format("Rank_TopSkillId[0]{0:000}",	i),	0);
			skillId[1] = SecurityPlayerPrefs.GetInt( string.Format("Rank_TopSkillId[1]{0:000}",	i),	0);
			skillId[2] = SecurityPlayerPrefs.GetInt( string.Format("Rank_TopSkillId[2]{0:000}",	i),	0);
			string	nickName	= SecurityPlayerPrefs.GetString( string.Format("Rank_NickName{0:000}",  i), string.Empty);
			string	countryCode	= SecurityPlayerPrefs.GetString( string.Format("Rank_CountryCode{0:000}",i), string.Empty);
			
			m_topRanking.Add( new RankInfo(rank,eloNum,nickName,countryCode,skillId) );
		}

		// The saved order is not trusted, so the list is sorted again after it is rebuilt.
		m_topRanking.Sort(SortByRank);
	}
	/// <summary>
	/// Orders entries by ascending rank and returns 0 on ties. List.Sort is not stable, so the
	/// relative order of entries with equal rank is not kept.
	/// </summary>
	private static int SortByRank(RankInfo a, RankInfo b)
	{
		if( a.rank < b.rank) return -1;
		else if( a.rank > b.rank) return 1;
		else return 0;
	}
	//------------------------------------------------------------------------------------
	//	서버에서 받아온 데이터로 정보를 갱신한다
	//------------------------------------------------------------------------------------
	public	bool	LoadFromServerUserRank(XmlNode node)
	{
		if( node == null)
		{
			Debug.LogError("[UserDynamic] LoadFromServerStageNum node = null");
			return false;
		}
		
		XmlNode rankNode = node.SelectSingleNode("rank");
		// Each flag is true only when its attribute parses to exactly 1.
		bool enbaled = (rankNode.GetAttrValue("enable").ToInt() == 1) ? true : false;
		bool isNew   = (rankNode.GetAttrValue("new").ToInt() == 1) ? true : false;
		int  rankDate  = rankNode.GetAttrValue("rankDate").ToInt();
		int  myEloNum = rankNode.GetAttrValue("myEloNum").ToInt();
		int  myRank   = rankNode.GetAttrValue("myRank").ToInt();
		
		// The enabled flag is updated on every reply. Everything below runs only when the reply
		// marks the data as new.
		m_isEnabled = enbaled;

		if( isNew )
		{
			m_rankDate = rankDate;
			m_myEloNum = myEloNum;
			m_myRank   = myRank;
			
			// Each rank_list/rank element becomes one RankInfo, and the old list is cleared first.
			XmlNodeList rankNodeList = node.SelectNodes("rank_list/rank");
			
			m_topRanking.Clear();
			
			foreach( XmlNode userNode in rankNodeList )
			{
				int rank    = userNode.GetAttrValue("rank").ToInt();
				int memberNo= userNode.GetAttrValue("nid").ToInt();
				int eloNum  = userNode.GetAttrValue("eloNum").ToInt();
				int playCnt = userNode.GetAttrValue("playCnt").ToInt();
				int[] skillId	= new int[3];
				skillId[0]  = userNode.GetAttrValue("sId_00").ToInt();
				skillId[1]  = userNode.GetAttrValue("sId_01").ToInt();
				skillId[2]  = userNode.GetAttrValue("sId_02").ToInt();
				string nickName    = userNode.GetAttrValue("nick");
				string countryCode = userNode.GetAttrValue("country");
				
				// An empty nick falls back to Const.Inst.GetUserNickName for that member number,
				// and an empty country falls back to "none".
				if( nickName == string.Empty) nickName = Const.Inst.GetUserNickName(memberNo);
				if( countryCode == string.Empty) countryCode = "none";
				
				m_topRanking.Add(new RankInfo(rank,eloNum,nickName,countryCode,skillId));
				
				// The player's own row in the list overrides the top-level myEloNum and myRank
				// values. If the player is not in the list, the top-level values stay.
				if( UserData.Inst.memberNo == memberNo)
				{
					m_myEloNum = eloNum;
					m_myRank   = rank;
				}
			}
			
			m_topRanking.Sort(SortByRank);
			
			// The refreshed data is persisted through UserData.
			UserData.Inst.Save();
		}

		return true;
	}
}
