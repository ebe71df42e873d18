/*
 * Keeps the list of chapter numbers whose stage reward has been received. The reply read by
 * LoadFromServer replaces the list, AddRewardedChapter appends a chapter locally, and IsRewarded
 * checks membership with a linear scan. Save and Load mirror the list into SecurityPlayerPrefs
 * under index-numbered keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class StageRewardData
{
	private SecInt m_chapterNum	= new SecInt(0);

	public int chapterNum
	{
		get { return m_chapterNum.Data; }
		set { m_chapterNum.Data = value; }
	}
}

public class UserStageReward
{
	private string debugName = "StageReward";
	
	private	List<StageRewardData>	m_rewardData	= new List<StageRewardData>();
	public	List<StageRewardData>	rewardData	{ get {return m_rewardData; } }
	
	public void Reset()
	{
		m_rewardData.Clear();
	}
	
	public void Save()
	{
		int i = 0;
		
		SecurityPlayerPrefs.SetInt("StageReward_Count", m_rewardData.Count);
		// i and ix advance together. ix = 4 writes the key "StageReward_ChapterNum004".
		for (int ix = 0; ix < m_rewardData.Count; ix++)
		{
			SecurityPlayerPrefs.SetInt(string.Format("StageReward_ChapterNum{0:000}", i), m_rewardData[ix].chapterNum); 
			i++;
		}
	}
	
	public void Load()
	{
		m_rewardData.Clear();
		
		int rewardDataCount = SecurityPlayerPrefs.GetInt("StageReward_Count", 0);
		for( int i=0; i<rewardDataCount; ++i)
		{
			int chapterNum = SecurityPlayerPrefs.GetInt(string.Format("StageReward_ChapterNum{0:000}", i), 0); 
			// A missing or zero chapter number is dropped.
			if (chapterNum == 0)
			{
				continue; // validation.
			}
				
			StageRewardData data = new StageRewardData();
			data.chapterNum = chapterNum;
			
			m_rewardData.Add(data);
		}
	}
	
	public void Copy(UserStageReward data)
	{
		m_rewardData.Clear();
		for (int i = 0; i < data.rewardData.Count; i++)
		{
			// The same StageRewardData instances are shared with the source.
			m_rewardData.Add(data.rewardData[i]);
		}
	}
	
	public bool LoadFromServer(XmlNode node)
	{
		if( node == null)
		{
			Debug.LogError("[UserStage] LoadFromServer node = null");
			return false;
		}
		
		XmlNode responseNode = node.SelectSingleNode("response");
		if (responseNode != null)
		{
			// A code of 0 means success. Any other code goes to NetworkManager.
			int code = responseNode.GetInnerValue("code").ToInt();
			if( code == 0)
			{
				XmlNode rewardListNode = responseNode.SelectSingleNode("data/stagereward_list");
				// When the list element is missing, the old list is kept and the call still
				// returns true.
				if(rewardListNode != null)
				{
					m_rewardData.Clear();
					
					XmlNodeList rewardNodeList = rewardListNode.SelectNodes("reward");
					foreach( XmlNode rewardNode in rewardNodeList)
					{
						int chapterNum = rewardNode.GetAttrValue("num").ToInt();
						
						StageRewardData data = new StageRewardData();
						data.chapterNum = chapterNum;
						
						m_rewardData.Add(data);
					}
				}
				
				return true;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
				// On failure the list is left untouched.
				return false;
			}
		}
		
		// A reply with no response element changes nothing and still counts as success.
		return true;
	}
	
	public void AddRewardedChapter(int chapterNum)
	{
		// A chapter already in the list is not added twice, and the attempt is logged as an error.
		if (IsRewarded(chapterNum) == true)
		{
			Debug.LogError(string.Format("[UserStageReward] Already Rewarded {0}", chapterNum));
			return;
		}
		
		StageRewardData rewardData = new StageRewardData();
		rewardData.chapterNum = chapterNum;
		
		m_rewardData.Add(rewardData);
	}
	
	public bool IsRewarded(int chapterNum)
	{
		for (int i = 0; i < m_rewardData.Count; i++)
		{
			if (m_rewardData[i].chapterNum == chapterNum)
			{
				return true;
			}
		}
		
		return false;
	}
}
