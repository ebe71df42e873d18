/*
 * Keeps a player's event progress: seven daily quest slots with completion flags, attendance dates
 * and a reward count, one counter per achievement type, and a list of achievement keys added
 * through AddPlatformComplete. The state is filled from the server's XML reply by LoadFromServer
 * or from SecurityPlayerPrefs by Load, and Save writes it back. SaveToServer sends the quests and
 * achievements whose modified flag is set. Game events come in through AddQuest, which passes each
 * matching unrewarded quest to UpdateQuestData and then to CheckQuestComplete, and through
 * AddAchievement. CheckTodayDateForQuest runs before most quest reads and replaces every slot with
 * a new quest once any slot's date differs from today.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class UserEvent
{
	/// <summary>
	/// Number of daily quest slots; it sizes m_questComplete and bounds the loops that rebuild,
	/// count or scan quests.
	/// </summary>
	private const int QuestSlotCount = 7;

	private string debugName = "Event";

	private List<QuestData>							m_questData = new List<QuestData>();
	/// <summary>
	/// Completion flag per slot, set the first time a slot's count reaches its CSV target; it uses
	/// the same index as m_questData.
	/// </summary>
	private bool[]									m_questComplete = new bool[QuestSlotCount];
	private AttendData 								m_attendData = new AttendData();
	/// <summary>
	/// One counter per achievement type; GetAchievementData adds a zeroed entry the first time a
	/// type is requested.
	/// </summary>
	private Dictionary<Const.AchievementType, AchievementData> m_achievementData = new Dictionary<Const.AchievementType, AchievementData>();
	/// <summary>
	/// Achievement keys recorded by AddPlatformComplete, kept without duplicates and persisted by
	/// Save and Load, but neither sent by SaveToServer nor taken over by Copy.
	/// </summary>
	private List<int>								m_achievementPlatformComplete = new List<int>();

	// Getter
	public List<QuestData> questData { get { return m_questData; } }
	public bool[] questComplete { get { return m_questComplete; } }
	public AttendData attendData { get { return m_attendData; } }
	public Dictionary<Const.AchievementType, AchievementData> achievementData { get { return m_achievementData; } }
	
	/// <summary>
	/// True when any quest or achievement entry has its modified flag set; attendance data is not
	/// checked.
	/// </summary>
	public bool isModified
	{
		get
		{
			for (int i = 0; i < m_questData.Count; i++)
			{
				if(m_questData[i].isModified)
					return true;
			}

			foreach(KeyValuePair<Const.AchievementType, AchievementData> pair in m_achievementData)
			{
				if(pair.Value.isModified)
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Clears every quest and achievement flag; LoadFromServer calls this so that SaveToServer
	/// sends only changes made after the load.
	/// </summary>
	public void SetModifiedFalse()
	{
		for (int i = 0; i < m_questData.Count; i++)
		{
			m_questData[i].isModified = false;
		}

		
		foreach(KeyValuePair<Const.AchievementType, AchievementData> pair in m_achievementData)
		{
			pair.Value.isModified = false;
		}
	}
	
	/// <summary>
	/// Flags every quest and achievement, so the next SaveToServer sends all of them.
	/// </summary>
	public void SetModified()
	{
		for (int i = 0; i < m_questData.Count; i++)
		{
			m_questData[i].isModified = true;
		}

		foreach(KeyValuePair<Const.AchievementType, AchievementData> pair in m_achievementData)
		{
			pair.Value.isModified = true;
		}
	}

	/// <summary>
	/// Empties quests and achievements and resets attendance and completion flags; the platform
	/// list is left as it is.
	/// </summary>
	public void Reset()
	{
		m_questData.Clear();
		m_attendData.Reset();
		m_achievementData.Clear();
		SetModifiedFalse();
		ResetQuestComplete ();
	}
	
	/// <summary>
	/// Writes each section as a count key plus one key per item, with a three-digit index suffix,
	/// so slot 3's id goes to Quest_Id003; Load reads the same keys back.
	/// </summary>
	public void Save()
	{
		SecurityPlayerPrefs.SetInt("Quest_Count", m_questData.Count);
		for(int i = 0; i < m_questData.Count; i++)
		{
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Id{0:000}",i), m_questData[i].questId);
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Count{0:000}",i), m_questData[i].count);
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Date{0:000}",i), m_questData[i].date);
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Rewarded{0:000}",i), m_questData[i].isRewarded?1:0);
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Modified{0:000}",i), m_questData[i].isModified?1:0);
			SecurityPlayerPrefs.SetInt(string.Format("Quest_Completed{0:000}",i), m_questComplete[i]?1:0);
		}

		SecurityPlayerPrefs.SetInt("Attend_StartDate", m_attendData.startDate);
		SecurityPlayerPrefs.SetInt("Attend_EndDate", m_attendData.endDate);
		SecurityPlayerPrefs.SetInt("Attend_LastDate", m_attendData.lastDate);
		SecurityPlayerPrefs.SetInt("Attend_RewardCount", m_attendData.rewardCount);

		SecurityPlayerPrefs.SetInt("Achi_Count", m_achievementData.Count);
		// The saved index follows dictionary order, which does not matter because Load rebuilds
		// the dictionary keyed by type.
		int idx = 0;
		foreach(var pair in m_achievementData)
		{
			SecurityPlayerPrefs.SetInt(string.Format("Achi_AchiType{0:000}",idx), pair.Value.achiType);
			SecurityPlayerPrefs.SetInt(string.Format("Achi_Idx{0:000}",idx), pair.Value.idx);
			SecurityPlayerPrefs.SetInt(string.Format("Achi_Count{0:000}",idx), pair.Value.count);
			SecurityPlayerPrefs.SetInt(string.Format("Achi_Modified{0:000}",idx), pair.Value.isModified?1:0);
			idx++;
		}

		SecurityPlayerPrefs.SetInt("AchiPlatform_Count", m_achievementPlatformComplete.Count);
		for (int i = 0; i < m_achievementPlatformComplete.Count; i++)
		{
			SecurityPlayerPrefs.SetInt(string.Format("AchiPlatform_Id{0:000}",i), m_achievementPlatformComplete[i]);
		}
	}
	
	/// <summary>
	/// Rebuilds all state from SecurityPlayerPrefs, where missing keys read as 0. An empty store
	/// therefore gives no quests, zeroed attendance and no achievements, and the final date check
	/// then draws a fresh quest set.
	/// </summary>
	public void Load()
	{
		m_questData.Clear();
		ResetQuestComplete ();

		int questCount = SecurityPlayerPrefs.GetInt("Quest_Count", 0);
		for(int i = 0; i < questCount; i++)
		{
			int id = SecurityPlayerPrefs.GetInt(string.Format("Quest_Id{0:000}",i), 0);
			int count = SecurityPlayerPrefs.GetInt(string.Format("Quest_Count{0:000}",i), 0);
			int date = SecurityPlayerPrefs.GetInt(string.Format("Quest_Date{0:000}",i), 0);
			bool isRewarded = SecurityPlayerPrefs.GetInt(string.Format("Quest_Rewarded{0:000}",i), 0) == 1 ? true : false;
			bool isModified = SecurityPlayerPrefs.GetInt(string.Format("Quest_Modified{0:000}",i), 0) == 1 ? true : false;
			bool isComplete = SecurityPlayerPrefs.GetInt(string.Format("Quest_Completed{0:000}",i), 0) == 1 ? true : false;

			// A stored id of 0 yields a default QuestData that keeps only its completion flag; the
			// count, date and reward values read for that slot are dropped.
			if(id == 0)
			{
				QuestData questData = new QuestData();
				m_questData.Add(questData);
				m_questComplete[i] = isComplete;
			}
			else
			{
				QuestData questData = new QuestData();
				questData.questId = id;
				questData.count = count;
				questData.date = date;
				questData.isRewarded = isRewarded;
				questData.isModified = isModified;

				m_questData.Add(questData);
				m_questComplete[i] = isComplete;
			}
		}

		m_attendData.Reset();
		m_attendData.startDate = SecurityPlayerPrefs.GetInt("Attend_StartDate", 0);
		m_attendData.endDate = SecurityPlayerPrefs.GetInt("Attend_EndDate", 0);
		m_attendData.lastDate = SecurityPlayerPrefs.GetInt("Attend_LastDate", 0);
		m_attendData.rewardCount = SecurityPlayerPrefs.GetInt("Attend_RewardCount", 0);

		m_achievementData.Clear();
		int achievementCount = SecurityPlayerPrefs.GetInt("Achi_Count", 0);
		for(int i = 0; i < achievementCount; i++)
		{
			int achiType = SecurityPlayerPrefs.GetInt(string.Format("Achi_AchiType{0:000}",i), 0);
			int idx = SecurityPlayerPrefs.GetInt(string.Format("Achi_Idx{0:000}",i), 0);
			int count = SecurityPlayerPrefs.GetInt(string.Format("Achi_Count{0:000}",i), 0);
			bool isModified = SecurityPlayerPrefs.GetInt(string.Format("Achi_Modified{0:000}",i), 0) == 1 ? true : false;
			AchievementData data = new AchievementData(achiType, idx, count);
			data.isModified = isModified;

			// Dictionary.Add throws if two stored entries share a type.
			m_achievementData.Add((Const.AchievementType)achiType, data);
		}

		m_achievementPlatformComplete.Clear();
		int achiPlatformCompleteCount = SecurityPlayerPrefs.GetInt("AchiPlatform_Count", 0);
		for(int i = 0; i < achiPlatformCompleteCount; i++)
		{
			int id = SecurityPlayerPrefs.GetInt(string.Format("AchiPlatform_Id{0:000}",i), 0);
			m_achievementPlatformComplete.Add(id);
		}

		// Runs last, so quests loaded with an old date are replaced with new ones for today.
		CheckTodayDateForQuest ();
	}
	
	/// <summary>
	/// Quest and achievement objects are shared with data rather than duplicated, so later changes
	/// made through either instance show in both. Completion flags and the platform list are not
	/// taken over.
	/// </summary>
	public void Copy(UserEvent data)
	{
		m_questData.Clear();
		for (int i = 0; i < data.questData.Count; i++)
		{
			m_questData.Add(data.questData[i]);
		}

		m_attendData = data.attendData;

		m_achievementData.Clear();
		foreach (KeyValuePair<Const.AchievementType, AchievementData> pair in data.achievementData)
		{
			m_achievementData.Add(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// With response/code 0, replaces quests, attendance and achievements from the data/quest_list,
	/// data/attend_list and data/achi_list sections, then clears modified flags. A nonzero code is
	/// passed to NetworkManager and returns false. A missing section logs and returns false, and
	/// any section read before it stays replaced. With no response node the method returns true and
	/// changes nothing.
	/// </summary>
	public bool LoadFromServer(XmlNode node)
	{
		if(node == null)
		{
			Debug.LogError("[UserStage] LoadFromServer node = null");
			return false;
		}

		XmlNode xmlResponse = node.SelectSingleNode("response");
		if(xmlResponse != null)
		{
			int errorCode = xmlResponse.GetInnerValue("code").ToInt();
			if(errorCode == 0)
			{
				// GetData
				XmlNode xmlData = null;

				// 퀘스트 데이터
				xmlData = xmlResponse.SelectSingleNode("data/quest_list");
				if(xmlData != null)
				{
					m_questData.Clear();

					XmlNodeList questDataList = xmlData.SelectNodes("quest");
					// Quests are placed by their idx attribute, not by document order, and the
					// array is sized by the node count. For nodes with idx 2, 0 and 1, slots 0, 1
					// and 2 receive the second, third and first node. A slot that no node fills
					// stays null and is still added below.
					QuestData[] questDatasInIndexOrder = new QuestData[questDataList.Count];
					foreach(XmlNode questDataNode in questDataList)
					{
						int idx = questDataNode.GetAttrValue("idx").ToInt();
						int id = questDataNode.GetAttrValue("id").ToInt();
						int count = questDataNode.GetAttrValue("cnt").ToInt();
						int date = questDataNode.GetAttrValue("date").ToInt();
						bool rewarded = questDataNode.GetAttrValue("reward").ToInt() == 1 ? true : false;

						QuestData data = new QuestData();
						data.questId = id;
						data.count = count;
						data.date = date;
						data.isRewarded = rewarded;

						if(idx < 0 || idx >= questDatasInIndexOrder.Length)
						{
							Debug.LogError("[UserEvent] LoadFromServer Error QuestList, Invalid Idx : " + idx);
							continue;
						}

						questDatasInIndexOrder[idx] = data;
					}

					for(int i = 0 ; i < questDatasInIndexOrder.Length; ++i)
					{
						m_questData.Add(questDatasInIndexOrder[i]);
					}
				}
				else
				{
					Debug.LogError("[UserEvent] LoadFromServer Error!");
					return false;
				}

				// 출석 데이터
				xmlData = xmlResponse.SelectSingleNode("data/attend_list");
				if(xmlData != null)
				{
					m_attendData.Reset();

					// Only the first attend node is read; if it is absent, attendance stays reset
					// and loading continues.
					XmlNode attendDataNode = xmlData.SelectSingleNode("attend");
					if(attendDataNode != null)
					{
						int startDate = attendDataNode.GetAttrValue("start").ToInt();
						int endDate = attendDataNode.GetAttrValue("end").ToInt();
						int lastDate = attendDataNode.GetAttrValue("last").ToInt();
						int rewardCount = attendDataNode.GetAttrValue("rewardCnt").ToInt();
						
						m_attendData.startDate = startDate;
						m_attendData.endDate = endDate;
						m_attendData.lastDate = lastDate;
						m_attendData.rewardCount = rewardCount;
					}
				}
				else
				{
					Debug.LogError("[UserEvent] LoadFromServer Error!");
					return false;
				}
				
				// 업적 데이터
				xmlData = xmlResponse.SelectSingleNode("data/achi_list");
				if(xmlData != null)
				{
					m_achievementData.Clear();

					XmlNodeList achievementDataList = xmlData.SelectNodes("achi");
					foreach(XmlNode achievementDataNode in achievementDataList)
					{
						int achiType = achievementDataNode.GetAttrValue("achitype").ToInt();
						int idx = achievementDataNode.GetAttrValue("idx").ToInt();
						int count = achievementDataNode.GetAttrValue("cnt").ToInt();
						
						AchievementData data = new AchievementData(achiType, idx, count);
						// Each type may appear only once, since Add throws on a repeated key.
						m_achievementData.Add((Const.AchievementType)achiType, data);
					}
				}
				else
				{
					Debug.LogError("[UserEvent] LoadFromServer Error!");
					return false;
				}

				// The data now matches the server, so nothing is left pending for SaveToServer.
				SetModifiedFalse();
			}
			else
			{
				NetworkManager.Inst.ResponseFail(errorCode);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Adds form fields for the modified quests and achievements only, with quest or achi set to 1
	/// when entries follow and 0 when none do. The bracket number is a running position, while
	/// q_idx holds the quest's slot: if slots 2 and 5 changed, questcount is 2, q_idx[0] is 2 and
	/// q_idx[1] is 5. Modified flags are left set.
	/// </summary>
	public void SaveToServer(Post message)
	{
		List<int> changedIdx = new List<int>();
		List<QuestData> modifiedData = new List<QuestData>();
		
		for (int i = 0; i < m_questData.Count; i++) 
		{
			QuestData data = m_questData[i];
			if (data.isModified) 
			{
				modifiedData.Add(data);
				changedIdx.Add(i);
			}
		}
		
		if (modifiedData.Count > 0) 
		{
			Debug.Log("[SaveToServer] UserEvent!!");
			message.AddField("quest", 1);
			message.AddField("questcount", modifiedData.Count);
			for (int i = 0; i < modifiedData.Count; i++) 
			{
				message.AddField(string.Format("q_idx[{0}]",i), changedIdx[i]);
				message.AddField(string.Format("q_id[{0}]",i), modifiedData[i].questId);
				message.AddField(string.Format("q_cnt[{0}]",i), modifiedData[i].count);
				message.AddField(string.Format("q_date[{0}]",i), modifiedData[i].date);
				message.AddField(string.Format("q_rewarded[{0}]",i), modifiedData[i].isRewarded ? 1 : 0);
			}
		}
		else
		{
			message.AddField("quest", 0);
		}

		List<AchievementData> modifiedAchievementData = new List<AchievementData>();
		foreach(KeyValuePair<Const.AchievementType, AchievementData> pair in m_achievementData)
		{
			if(pair.Value.isModified)
				modifiedAchievementData.Add(pair.Value);
		}

		if (modifiedAchievementData.Count > 0) 
		{
			Debug.Log("[SaveToServer] UserEvent!!");
			message.AddField("achi", 1);
			message.AddField("achicount", modifiedAchievementData.Count);
			for (int i = 0; i < modifiedAchievementData.Count; i++) 
			{
				message.AddField(string.Format("achi_achitype[{0}]",i), modifiedAchievementData[i].achiType);
				message.AddField(string.Format("achi_idx[{0}]",i), modifiedAchievementData[i].idx);
				message.AddField(string.Format("achi_cnt[{0}]",i), modifiedAchievementData[i].count);
			}
		}
		else
		{
			message.AddField("achi", 0);
		}
	}

	/// <summary>
	/// An out-of-range index logs and returns a new QuestData that is not stored. Otherwise the
	/// date check may first replace all quests, so the returned object belongs to today's set.
	/// </summary>
	public QuestData GetQuest(int index)
	{
		if(index < 0 || index >= m_questData.Count)
		{
			Debug.LogError(string.Format("[UserEvent] Error Index {0}/{1}", index, m_questData.Count));
			return new QuestData();
		}

		CheckTodayDateForQuest();
		return m_questData[index];
	}

	/// <summary>
	/// Reads the flag without the date check that GetQuest performs.
	/// </summary>
	public bool GetQuestComplete(int index)
	{
		if(index < 0 || index >= m_questComplete.Length)
		{
			Debug.LogError(string.Format("[UserEvent] Error Index {0}/{1}", index, m_questComplete.Length));
			return false;
		}
		
		return m_questComplete[index];
	}

	public void ResetQuestComplete()
	{
		for(int i =0 ; i < QuestSlotCount; ++i)
		{
			m_questComplete[i] = false;
		}
	}

	/// <summary>
	/// Starts a day with slot 0 already flagged, so reaching slot 0's target never triggers the
	/// QuestAllClear step in CheckQuestComplete.
	/// </summary>
	public void InitQuestComplete()
	{
		ResetQuestComplete ();
		m_questComplete [0] = true;
	}
	
	/// <summary>
	/// Flags a slot the first time its count reaches the CSV target and then feeds one
	/// QuestAllClear step through AddQuest. Because the flag is set before that call, any re-entry
	/// for the same slot finds it true and adds nothing.
	/// </summary>
	private void CheckQuestComplete(QuestData data, int index)
	{
		if(index < 0 || index >= m_questComplete.Length)
		{
			Debug.LogError(string.Format("[UserEvent] Error Index {0}/{1}", index, m_questComplete.Length));
			return;
		}
		if (m_questComplete [index] == false) 
		{
			if (data.csvQuestInfo.count <= data.count) 
			{
				m_questComplete[index] = true;
				AddQuest (Const.QuestType.QuestAllClear, 1, 0, 0, 0, 0);
			}
		}
	}
	
	/// <summary>
	/// Checks the date first so that progress lands on today's quests. It then updates every slot
	/// that has CSV info, is not rewarded, matches questType and is still below its target. The
	/// four params are matched against the quest's CSV params in UpdateQuestData.
	/// </summary>
	public void AddQuest(Const.QuestType questType, int addCount, int param00, int param01, int param02, int param03)
	{
		CheckTodayDateForQuest();

		for(int i = 0; i < m_questData.Count; i++)
		{
			if(m_questData[i].csvQuestInfo == null) continue;
			if((questData[i].isRewarded) == true) continue;
			if((questData[i].questType == questType) && (m_questData[i].csvQuestInfo.count > m_questData[i].count))
			{
				UpdateQuestData(m_questData[i], i, addCount, param00, param01, param02, param03);
			}
		}
	}

	/// <summary>
	/// Applies one event to a slot according to its type. Most types add addCount when the CSV
	/// filters match, where a CSV param of -1 matches any value (0 for PVPPlay's param01 and for
	/// PurchaseShopItem's param00). SkillCardMaxCount and SkillCardCount replace the count instead.
	/// Every path ends with the completion check, even when nothing changed.
	/// </summary>
	private void UpdateQuestData(QuestData questData, int index, int addCount, int param00, int param01, int param02, int param03)
	{
		switch(questData.questType)
		{
		case Const.QuestType.Login:
			questData.count += addCount;
			break;
		case Const.QuestType.PVPPlay:
			// With CSV params -1, 0 and 5, an event whose param02 is 5 counts whatever its first
			// two params are, and one with param02 4 does not.
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				if(questData.csvQuestInfo.param01 == 0 || questData.csvQuestInfo.param01 == param01)
				{
					if(questData.csvQuestInfo.param02 == -1 || questData.csvQuestInfo.param02 == param02)
					{
						questData.count += addCount;
					}
				}
			}
			break;
		case Const.QuestType.PVPPlayResult: 
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				// Here param01 must match exactly; no value acts as a wildcard.
				if(questData.csvQuestInfo.param01 == param01)
				{
					questData.count += addCount;
				}
			}
			break;
		case Const.QuestType.PVPPlayWin:
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				// An addCount of 0 resets an unfinished streak: with a target of 3 and a count of
				// 2, the count becomes 0. Once the count reaches the target, AddQuest stops
				// calling in for this slot.
				if(addCount == 0 && questData.count < questData.csvQuestInfo.count)
					questData.count = 0;
				else
					questData.count += addCount;			
			}	
			break;
		case Const.QuestType.PVPPlayCombo:
			// The event value must be at least the CSV threshold: with param00 5, combos of 5 or 7
			// count and a combo of 4 does not.
			if(questData.csvQuestInfo.param00 <= param00)
			{
				questData.count += addCount;
			}
			break;
		case Const.QuestType.SkillCardUse:
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				if(questData.csvQuestInfo.param01 == -1 || questData.csvQuestInfo.param01 == param01)
				{
					questData.count += addCount;
				}
			}
			break;
		case Const.QuestType.SkillCardGet:
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				if(questData.csvQuestInfo.param01 == -1 || questData.csvQuestInfo.param01 == param01)
				{
					questData.count += addCount;
				}
			}
			break;
		case Const.QuestType.PurchaseShopItem:
			if(questData.csvQuestInfo.param00 == 0 || questData.csvQuestInfo.param00 == param00)
			{
				questData.count += addCount;
			}
			break;
		case Const.QuestType.SkillCardPackGacha:
			if(questData.csvQuestInfo.param00 == -1 || questData.csvQuestInfo.param00 == param00)
			{
				questData.count += addCount;
			}
			break;
		case Const.QuestType.StageClear:
			questData.count += addCount;
			break;
		case Const.QuestType.SkillCardMaxCount:
			// The count is set rather than added, so the caller passes a current total, as
			// InitQuestData does with the skill counts.
			questData.count = addCount;
			break;
		case Const.QuestType.SkillCardCount:
			questData.count = addCount;
			break;
		case Const.QuestType.PVPPlayWithFriend:
			questData.count += addCount;
			break;
		case Const.QuestType.ShowAd:
			questData.count += addCount;
			break;
		case Const.QuestType.PVPRankPointAdd:
			questData.count += addCount;
			break;
		case Const.QuestType.QuestAllClear:
			questData.count += addCount;
			break;
		default:
			Debug.LogError(string.Format("[UserEvent] UpdateQuest Invalid QuestType:{0}", questData.questType));
			break;
		}

		CheckQuestComplete(questData, index);
	}
	
	/// <summary>
	/// A reward is available when the slot has CSV info, is not yet rewarded and its count has
	/// reached the CSV target; an invalid index logs and gives false.
	/// </summary>
	public bool IsEnableQuestReward(int index)
	{
		if(index < 0 || index >= m_questData.Count)
		{
			Debug.LogError(string.Format("[UserEvent] Error Index {0}/{1}", index, m_questData.Count));
			return false;
		}

		CheckTodayDateForQuest();

		QuestData questData = m_questData[index];

		if(questData.csvQuestInfo == null)
			return false;

		if(questData.isRewarded)
			return false;

		return (questData.count >= questData.csvQuestInfo.count);
	}
	
	/// <summary>
	/// Compares each slot with UserData's todayDate. An empty list, or a single slot with a
	/// different date, rebuilds all slots, so progress on the others is dropped too: six slots
	/// dated 5 and one dated 4 give seven new quests.
	/// </summary>
	public void CheckTodayDateForQuest()
	{
		int todayDate = UserData.Inst.dynamic.todayDate;
		bool isModified = false;

		if(m_questData.Count == 0)
		{
			isModified = true;
		}
		else
		{
			for(int i = 0; i < m_questData.Count; i++)
			{
				if(m_questData[i].date != todayDate)
				{
					isModified = true;
					break;
				}
			}
		}

		if(isModified)
		{
			InitQuestData(todayDate);
		}
	}

	/// <summary>
	/// Draws one quest per slot from the CSVManager group with the same index, then seeds
	/// completion flags and starting progress through UserData.Inst.
	/// </summary>
	private void InitQuestData(int date)
	{
		// Previous quest id per slot, 0 where no slot existed, so that the draw below can skip the
		// quest a slot held before.
		List<int> prevQuestidForExceptList = new List<int>();
		for(int i =0; i < QuestSlotCount; ++i)
		{
			if(i >= m_questData.Count)
			{
				prevQuestidForExceptList.Add(0);
			}				
			else
			{
				prevQuestidForExceptList.Add(m_questData[i].questId);
			}
		}
		m_questData.Clear ();
		ResetQuestComplete ();

		for(int i = 0; i < QuestSlotCount; i++)
		{
			CSVQuestInfo csvQuestInfo;
			List<CSVQuestInfo> csvList = CSVManager.Inst.questInfoGroup[i];

			if(csvList.Count == 0)
			{
				Debug.LogError(string.Format("[UserEvent] InitQuestData QuestInfoGroup[{0}] is Empty!",i));
				// Skipping leaves fewer quests than slots, and every later quest moves down to a
				// lower list index.
				continue;
			}

			// A one-entry group is used as it is, even if that entry repeats the previous id or is
			// disabled.
			if(csvList.Count == 1)
			{
				csvQuestInfo = csvList[0];
			}
			else
			{
				List<int> probList = new List<int>();
				List<CSVQuestInfo> probCsvList = new List<CSVQuestInfo>();
				// Candidates leave out the previous id and disabled entries. Their prob values go
				// to Help.GetRandomProbIndex, and its result indexes probCsvList, which is built
				// in step with probList.
				for(int j = 0; j < csvList.Count; j++)
				{
					if(csvList[j].key == prevQuestidForExceptList[i])
					{
						Debug.LogWarning(string.Format("[debug] InitQuestData QuestIdx:{0}, Ignore LastQuestId : {1}", i, prevQuestidForExceptList[i]));
						continue;
					}
					if(csvList[j].isEnable == false)
						continue;
					
					probList.Add(csvList[j].prob);
					probCsvList.Add(csvList[j]);
				}

				int rand = Help.GetRandomProbIndex(probList.ToArray());
				csvQuestInfo = probCsvList[rand];
			}

			if(csvQuestInfo == null)
			{
				Debug.LogWarning(string.Format("[debug] InitQuestData Invalid CSVQuestInfo idx:{0}", i));
			}

			QuestData questData = new QuestData();
			questData.questId = csvQuestInfo.key;
			questData.count = 0;
			questData.date = date;
			questData.isRewarded = false;

			m_questData.Add(questData);
		}
		// Completion flags are reset with slot 0 set, then Login progress and the current skill
		// totals are passed through UserData.Inst.AddQuest.
		UserData.Inst.userEvent.InitQuestComplete ();
		UserData.Inst.AddQuest(Const.QuestType.Login, 1, 0, 0, 0, 0);
		UserData.Inst.AddQuest(Const.QuestType.SkillCardCount, UserData.Inst.GetSkillCount(), 0, 0, 0, 0);
		UserData.Inst.AddQuest(Const.QuestType.SkillCardMaxCount, UserData.Inst.GetSkillLevelMaxCount(), 0, 0, 0, 0);
	}

	public bool IsEnableAttendReward()
	{
		return m_attendData.isRewardEnable;
	}

	/// <summary>
	/// Checks all seven slots through the indexed overload, which logs and returns false for any
	/// slot beyond the list.
	/// </summary>
	public bool IsEnableQuestReward()
	{
		for(int i = 0; i < QuestSlotCount; i++)
		{
			if(IsEnableQuestReward(i))
				return true;
		}
		return false;
	}

	/// <summary>
	/// True while any of the seven slots is not yet rewarded; m_questData is indexed directly, so
	/// the list must hold all seven.
	/// </summary>
	public bool IsPlayingQuest()
	{
		for(int i = 0; i < QuestSlotCount; i++)
		{
			if(m_questData[i].isRewarded == false)
				return true;
		}

		return false;
	}

	public int GetEnableQuestRewardCount()
	{
		int count = 0;
		for(int i = 0; i < QuestSlotCount; i++)
		{
			if(IsEnableQuestReward(i))
				count++;
		}
		
		return count;
	}

	/// <summary>
	/// Creates and stores a zeroed entry for a type not seen before, so callers always get an
	/// object and the first AddAchievement starts from 0.
	/// </summary>
	public AchievementData GetAchievementData(Const.AchievementType type)
	{
		AchievementData data;
		if(m_achievementData.TryGetValue(type, out data) == false)
		{
			data = new AchievementData((int)type, 0, 0);
			m_achievementData.Add(type, data);
		}

		return data;
	}

	/// <summary>
	/// Completed entries ignore further events. Each type either adds one, adds param or sets the
	/// count: EloGrade keeps the highest param seen (3 then 2 leaves 3), FriendCount and
	/// StageChapterClear take param as given, and the SkillMaxLevel types take the inventory's
	/// max-level count for the grade given in param.
	/// </summary>
	public void AddAchievement(Const.AchievementType type, int param)
	{
		AchievementData data = GetAchievementData(type);
		if(data.isComplete) return;

		switch(type)
		{
		case Const.AchievementType.EloGrade:
			{
				if(param > data.count)
					data.count = param;
			}
			break;

		case Const.AchievementType.PVPWinCountFFA2:
		case Const.AchievementType.PVPWinCountFFA4:
		case Const.AchievementType.PVPWinCountTeam4:
			{
				data.count++;
			}
			break;
		case Const.AchievementType.SkillMaxLevelNormal:
		case Const.AchievementType.SkillMaxLevelRare:
		case Const.AchievementType.SkillMaxLevelEpic:
			{
				Const.SkillGrade grade = (Const.SkillGrade)param;	
				int maxCount = UserData.Inst.inven.GetSkillLevelMax(grade);
				if(data.count != maxCount)
					data.count = maxCount;
			}
			break;

		case Const.AchievementType.PVPComboCount:
			{
				// Counts only combos at or above the CSV threshold, so with param00 10 a combo of
				// 12 adds one and a combo of 9 adds nothing.
				if(param >= data.csv.param00)
					data.count++;
			}
			break;

		case Const.AchievementType.PVPComboPerfect:
			{
				data.count++;
			}
			break;

		case Const.AchievementType.EloNumAdd:
			{
				data.count += param;
			}
			break;

		case Const.AchievementType.FriendCount:
			{
				if(data.count != param)
					data.count = param;
			}
			break;

		case Const.AchievementType.StageChapterClear:
			{
				if(data.count != param)
					data.count = param;
			}
			break;

		case Const.AchievementType.SkillCardPackCoin:
			{
				data.count++;
			}
			break;

		case Const.AchievementType.SkillCardPackCash:
			{
				data.count++;
			}
			break;

		case Const.AchievementType.CoinAdd:
			{
				data.count += param;
			}
			break;

		default:
			Debug.LogError("[UserEvent] AddAchievement Invalid AchievementType : " + type);
			break;
		}
	}

	/// <summary>
	/// Linear scan that returns true when idx is already in the platform list.
	/// </summary>
	private bool IsAchievementPlatformCompleteAlready(int idx)
	{
		for(int i =0 ; i < m_achievementPlatformComplete.Count; ++i)
		{
			if(idx == m_achievementPlatformComplete[i])
				return true;
		}

		return false;
	}

	/// <summary>
	/// Adds csv.key once; later calls with the same key leave the list unchanged.
	/// </summary>
	public void AddPlatformComplete(CSVAchievementInfo csv)
	{
		for(int i = 0; i < m_achievementPlatformComplete.Count; ++i)
		{
			if(m_achievementPlatformComplete[i] == csv.key)
				return;
		}

		m_achievementPlatformComplete.Add(csv.key);
	}
}
