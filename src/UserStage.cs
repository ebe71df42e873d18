/*
 * Tracks the best game point for each stage in a dictionary keyed by stage number. Each StageData
 * carries a modified flag that marks it as not yet confirmed by the server. Scores from play or
 * from server lists go through UpdateGamePoint, which only raises a stored score and flags the
 * entry. SaveToServer posts up to 50 flagged entries, and SaveResultFromServer clears the flags of
 * the stages the server reports back. Save and Load mirror the dictionary into
 * SecurityPlayerPrefs, flags included.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

// 스테이지 클리어 정보 1개
public class StageData
{
	private		string	debugName	= "StageData";

	/// <summary>
	/// The stage number and the score are held in SecInt wrappers and read through Data.
	/// </summary>
	private		SecInt	m_stageNum	= new SecInt(0);	// 스테이지 번호
	public		int		stageNum	{get {return m_stageNum.Data;} }
	private		SecInt	m_gamePoint	= new SecInt();	// 게임 점수
	public		int		gamePoint	{get {return m_gamePoint.Data;} }
	private		bool	m_isModified = false;			// 변경 여부
	/// <summary>
	/// The setter routes through the two helpers, so every path writes the same field.
	/// </summary>
	public		bool	isModified
	{
		get { return m_isModified;}
		set
		{
			if( value) SetModified();
			else SetModifiedFalse();
		}
	}
	public	void	SetModifiedFalse()	{	m_isModified = false; }
	private	void	SetModified()		{	m_isModified = true; }

	// 스테이지 정보로 얻어온 별 갯수
	public	int		starCount
	{
		get
		{
			CSVStageTable stageData;
			// Stars are worked out from the score by the stage's table row. A stage that is
			// missing from the table counts as 0 stars.
			if( CSVManager.Inst.stageTable.TryGetValue(m_stageNum.Data, out stageData) )
			{
				return stageData.GetGameStarCount(m_gamePoint.Data);
			}
			
			return 0;
		}
	}
	
	// 스테이지 클리어 정보 적용
	public		void	Set(int stageNum, int gamePoint, bool isModified = true)
	{
		// Overwrites both values without comparing scores. Callers that must keep the best score
		// check it before calling this.
		m_stageNum.Data = stageNum;
		m_gamePoint.Data = gamePoint;
		if( isModified) SetModified();
		else SetModifiedFalse();
	}
	
	public override string ToString()
	{
		return string.Format("[StageData] StageNum:{0}, GamePoint:{1}", stageNum, gamePoint);
	}
}


// 현재 유저가 플레이한 스테이지들의 정보
public class UserStage
{
	// 현재 수정된 항목이 존재하는지 확인
	public bool isModified
	{
		get
		{
			// True as soon as any entry is flagged. An empty dictionary gives false.
			foreach( KeyValuePair<int, StageData> entry in m_stageData)
			{
				if(entry.Value.isModified) return true;
			}
			
			return false;
		}
	}
	
	private		string											debugName	= "UserStage";
	
	private		Dictionary<int, StageData>						m_stageData	= new Dictionary<int, StageData>();
	public		Dictionary<int, StageData>						stageData	{ get {return m_stageData;} }

	// stage_list 정보의 저장
	public bool SaveResultFromServer(XmlNode node)
	{
		if( node == null)
		{
			Debug.LogError("[" + debugName + "] SaveResultFromServer node = null");
			return false;
		}
		
		XmlNodeList stageNodeList = node.SelectNodes("stage");
		foreach( XmlNode stageNode in stageNodeList)
		{
			// Each <stage num="..."> element clears the flag of the matching entry. Numbers that
			// are not held are skipped, and no entries are added.
			int stageNum = stageNode.GetAttrValue("num").ToInt();
			
			StageData data;
			if( m_stageData.TryGetValue(stageNum, out data))
			{
				data.isModified = false;
			}
		}
		
		return true;
	}
	
	//	수정정보를 모두 해제
	public	void	SetModifiedFalse()
	{
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			entry.Value.isModified = false;
		}
	}
	
	//	수정되었다고 표시
	public	void	SetModified()
	{
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			entry.Value.isModified = true;
		}
	}
	
	//------------------------------------------------------------------------------------
	//	모든 정보 초기화
	//------------------------------------------------------------------------------------
	public void Reset()
	{
		m_stageData.Clear();
		SetModifiedFalse();
	}
	
	//------------------------------------------------------------------------------------
	//	로컬에 모든 스테이지 정보 저장
	//------------------------------------------------------------------------------------
	public void Save()
	{
		// Index i follows the dictionary's enumeration order. Load does not rely on that order
		// because it keys entries by the stored stage number.
		int i = 0;
		
		SecurityPlayerPrefs.SetInt("StageData_Count", m_stageData.Count);
		foreach( KeyValuePair<int,StageData> data in m_stageData)
		{
			SecurityPlayerPrefs.SetInt( string.Format("StageData_StageNum{0:000}", i),	data.Value.stageNum);
			SecurityPlayerPrefs.SetInt( string.Format("StageData_Point{0:000}", i),		data.Value.gamePoint);
			SecurityPlayerPrefs.SetInt( string.Format("StageData_Modified{0:000}", i),	(data.Value.isModified) ? 1 : 0);
			i++;
		}
	}

	//------------------------------------------------------------------------------------
	//	로컬에 저장되어 있는 모든 스테이지 정보 읽어오기
	//------------------------------------------------------------------------------------
	public void Load()
	{
		int stageCount = SecurityPlayerPrefs.GetInt("StageData_Count", 0);
		for( int i=0; i<stageCount; ++i)
		{
			int stageNum		= SecurityPlayerPrefs.GetInt(string.Format("StageData_StageNum{0:000}", i),				0);
			// An entry whose stage number is 0 (missing or unreadable) is skipped.
			if( stageNum == 0) continue; // validation.
			int point			= SecurityPlayerPrefs.GetInt(string.Format("StageData_Point{0:000}", i),					0);
			bool isModified	= (SecurityPlayerPrefs.GetInt(string.Format("StageData_Modified{0:000}", i),				0) == 1) ? true : false;
			
			// Load does not clear the dictionary first. Stages already held are overwritten, and
			// stages not in storage are kept.
			if(m_stageData.ContainsKey(stageNum))
			{
				m_stageData[stageNum].Set(stageNum,point,isModified);
			}
			else
			{
				StageData data = new StageData();
				data.Set(stageNum,point,isModified);
				m_stageData.Add(stageNum,data);
			}
		}
	}
	
	//------------------------------------------------------------------------------------
	//	복사 操作
	//------------------------------------------------------------------------------------
	public void Copy(UserStage data)
	{
		m_stageData.Clear();
		foreach( int key in data.stageData.Keys)
		{
			StageData val = data.stageData[key];
			// The same StageData instances are shared with the source, so a change made through
			// either UserStage shows in both.
			m_stageData.Add(key,val);
		}
		
		// After the replacement, UserData recomputes its clear stage number.
		UserData.Inst.UpdateClearStageNum();
	}
	
	//------------------------------------------------------------------------------------
	//	서버에서 받아온 데이터로 정보를 갱신한다
	//------------------------------------------------------------------------------------
	public bool AddFromServer(XmlNode node)
	{
		if( node == null)
		{
			Debug.LogError("[" + debugName + "] AddFromServer node = null");
			return false;
		}
		
		// Returns false when the reply has no stage_list.
		XmlNode stageListNode = node.SelectSingleNode("stage_list");
		if( stageListNode != null)
		{
			XmlNodeList stageNodeList = stageListNode.SelectNodes("stage");
			foreach( XmlNode stageNode in stageNodeList)
			{
				int stageNum		= stageNode.GetAttrValue("no").ToInt();
				int gamePoint		= stageNode.GetAttrValue("p").ToInt();
				
				// Routing through UpdateGamePoint keeps a higher local score over a lower server
				// score. Any entry it changes is flagged as modified.
				UpdateGamePoint(stageNum,gamePoint);
			}
			
			return true;
		}
		
		return false;
	}
	
	//------------------------------------
	//	서버 포스트 데이터 저장
	//------------------------------------
	public void SaveToServer(Post message)
	{
		//-----------------------------
		// 수정된 정보만 추출
		List<StageData> stageDataList = new List<StageData>();
		foreach( int key in m_stageData.Keys)
		{
			StageData data = m_stageData[key];
			if(data.isModified)
			{
				stageDataList.Add(data);
				// At most 50 entries are sent per call, in key enumeration order. Entries beyond
				// that stay flagged and go out on a later call.
				if(stageDataList.Count >= 50) break;
			}
		}
		
		if( stageDataList.Count > 0)
		{
			Debug.Log("[SaveToServer] UserStage.StageData!!");
			// The post holds the count followed by index-numbered pairs. Two entries give
			// stagecount=2, s_no[0], s_p[0], s_no[1], s_p[1].
			message.AddField("stagecount", stageDataList.Count);
			for( int i=0; i<stageDataList.Count; ++i)
			{
				message.AddField( string.Format("s_no[{0}]",i), stageDataList[i].stageNum);
				message.AddField( string.Format("s_p[{0}]",i), stageDataList[i].gamePoint);
			}
		}
		else
		{
			// The count field is always present, even when it is 0.
			message.AddField("stagecount", 0);
		}
	}

	//------------------------------------------------------------------------------------
	/// <summary>
	/// 스테이지 정보 가져오기
	/// </summary>
	/// <returns>스테이지 정보를 반환한다. 진행한 스테이지가 없다면 null을 반환</returns>
	/// <param name="stageNum">스테이지 번호.</param>
	//------------------------------------------------------------------------------------
	public StageData GetStageData(int stageNum)
	{
		StageData stageData = null;
		
		// TryGetValue leaves stageData null when the stage was never played.
		m_stageData.TryGetValue(stageNum, out stageData);
		return stageData;
	}
	
	//------------------------------------------------------------------------------------
	//	유저 스테이지 정보 강제 갱신
	//------------------------------------------------------------------------------------
	public void UpdateGamePoint(int stageNum, int gamePoint)
	{
		StageData data;
		if( m_stageData.TryGetValue(stageNum, out data))
		{
			// A score replaces the stored one only if it is strictly greater. With 500 stored, 300
			// is ignored, while 800 is stored and flagged.
			if( gamePoint > data.gamePoint)
			{
				data.Set(stageNum,gamePoint,true);
			}
		}
		else
		{
			StageData newData = new StageData();
			newData.Set(stageNum,gamePoint,true);
			m_stageData.Add(stageNum,newData);
		}
	}
	
	//------------------------------------------------------------------------------------
	//	스테이지 플레이 평균 별 갯수 얻어오기
	//------------------------------------------------------------------------------------
	public int GetAverageStar()
	{
		int playCount = 0;
		int startCount = 0;
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			StageData stage = entry.Value;
			startCount += stage.starCount;
			playCount ++;
		}
		
		if(playCount == 0) return 0;
		
		// This is the average star count times 10, truncated. Stars 3, 2 and 2 give 700 / 3 = 233,
		// then 23, which falls in 20–24 and returns 3.
		int percent = (startCount * 100 / playCount) / 10; 
		if( percent >= 10 && percent < 15) return 1;
		if( percent >= 15 && percent < 20) return 2;
		if( percent >= 20 && percent < 25) return 3;
		if( percent >= 25 && percent < 30) return 4;
		// Only an average of exactly 3.0 gives 30. A value below 10 returns 0.
		if( percent == 30) return 5;
		return 0;
	}
	
	//------------------------------------------------------------------------------------
	//	클리어한 스테이지 최대 번호 반환
	//------------------------------------------------------------------------------------
	public int	GetStageNumMax()
	{
		int maxNum = 0;
		
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			// The maximum is taken over the stored stage numbers, so an empty dictionary gives 0.
			maxNum = Mathf.Max(maxNum, entry.Value.stageNum);
		}
		
		return maxNum;
	}
	
	//------------------------------------------------------------------------------------
	//	변경된 항목 갯수를 반환
	//------------------------------------------------------------------------------------
	public	int		GetModifiedCount()
	{
		int modifiedCnt = 0;
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			if(entry.Value.isModified) modifiedCnt++;
		}
		
		return modifiedCnt;
	}
	
	//------------------------------------
	//	클리어 스테이지 넘버 변경
	//------------------------------------
	public void TestChangeClearStageNum( int stageNum)
	{
		// Keys are collected first because removing from a Dictionary while enumerating it throws.
		List<int>	removeStageID = new List<int>();
		
		foreach( KeyValuePair<int, StageData> entry in m_stageData)
		{
			if( entry.Key > stageNum)
			{
				removeStageID.Add( entry.Key );
			}
		}
		
		for( int i=0; i<removeStageID.Count; ++i)
		{
			m_stageData.Remove( removeStageID[i] );
		}
		
		// Makes sure stages 1 through stageNum exist. Existing stages keep their score, since 0 is
		// not greater, and missing ones are added with 0 and flagged. With keys {1, 2, 5} and
		// stageNum 3, stage 5 is removed and stage 3 is added.
		for( int i=0; i<stageNum; ++i)
		{
			UpdateGamePoint( i+1, 0 );
		}
	}
}
