/*
 * Shows quest progress banners that slide in after popups that can change quest progress. One
 * banner per quest index, seven in all, is created by Reset. SetBeforeQuestCount snapshots each
 * quest's count and completion. Load later compares current counts with that snapshot to pick
 * which banners to show and which quests have just been completed, and refreshes banner 0 with the
 * running total of completions. CoPlay then animates the shown banners one at a time. The expected
 * order is Reset, SetBeforeQuestCount, then Play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestNavigationManager : MonoBehaviour
{
	public GameObject m_parent;
	public GameObject m_prefabQuestNavigation;
	
	/// <summary>
	/// Parallel lists indexed by quest number. The two snapshot lists are filled once per Reset,
	/// and m_questComplete marks quests whose target has been reached.
	/// </summary>
	List<QuestNavigation>	m_questNavigation	= new List<QuestNavigation>();
	List<int>				m_beforeQuestCount	= new List<int>();
	List<bool>				m_questComplete		= new List<bool>();
	
	bool m_isPlaying = false;
	Coroutine m_coPlay = null;
	
	/// <summary>
	/// Durations in seconds: stopTime is the pause after the gauge fills, comingTime the slide, and
	/// alphaTime the fade.
	/// </summary>
	public float stopTime = 1f;
	public float comingTime = 1f;
	public float alphaTime = 1f;
	
	/// <summary>
	/// Running count for quest 0. It starts from quest 0's snapshot in Load and goes up by one for
	/// each quest completed during that Load.
	/// </summary>
	int m_currentAllClear;
	
	/// <summary>
	/// On first access it needs an active object named QuestNavigationManager in the scene, because
	/// GameObject.Find only finds active objects.
	/// </summary>
	public static QuestNavigationManager Inst
	{
		get
		{
			if (m_inst == null)
			{
				GameObject go	= GameObject.Find("QuestNavigationManager");
				m_inst			= go.GetComponent<QuestNavigationManager>();
			}
			
			return m_inst;
		}
	}

	static QuestNavigationManager m_inst = null;

	/// <summary>
	/// Builds the banners only once; the count of seven must match the number of quests GetQuest(i)
	/// can return.
	/// </summary>
	void Create()
	{
		if(m_questNavigation.Count > 0)
		{
			return;
		}
		
		for(int i = 0 ; i < 7; ++i)
		{
			GameObject go = NGUITools.AddChild(m_parent, m_prefabQuestNavigation);
			go.SetActive(false);
			
			go.transform.localPosition = new Vector3(-1200 , 750);
			m_questNavigation.Add(go.GetComponent<QuestNavigation>());
		}
	}
	
	/// <summary>
	/// Clears the snapshots so the next SetBeforeQuestCount records fresh ones.
	/// </summary>
	public void Reset()
	{
		for(int i = 0; i < m_questNavigation.Count; ++i)
		{
			m_questNavigation[i].Reset();
		}
		m_beforeQuestCount.Clear();
		m_questComplete.Clear();
		
		m_isPlaying = false;
		Create();
	}
	
	/// <summary>
	/// Records the snapshot only while it is incomplete, which in practice means the first call
	/// after Reset; later calls only hide the banners.
	/// </summary>
	public void SetBeforeQuestCount()
	{
		for(int i = 0; i < m_questNavigation.Count; ++i)
		{
			QuestData data = UserData.Inst.userEvent.GetQuest(i);
			
			m_questNavigation[i].gameObject.SetActive(false);
			if(m_beforeQuestCount.Count != m_questNavigation.Count)
			{
				m_beforeQuestCount.Add(data.count);
				m_questComplete.Add(false);
				
				// A quest counts as complete when its target is reached, for example target 5 and
				// count 5.
				if(data.csvQuestInfo.count <= data.count)
				{
					m_questComplete[i] = true;
				}
				m_questNavigation[i].Init(i, data.csvQuestInfo, data.count, data.isRewarded);
			}
		}
	}

	/// <summary>
	/// Quest 0 is skipped in the loop. Any other quest is shown only when a snapshot exists, the
	/// quest is neither rewarded nor already complete, and its count has strictly risen.
	/// </summary>
	public void Load(bool isGetCount, bool isGetCard, bool isSkip, int grade)
	{
		bool isUpdateComplete = false;

		// With no snapshot, m_currentAllClear keeps the value from the previous Load.
		if(m_beforeQuestCount.Count > 0)
		{
			m_currentAllClear = m_beforeQuestCount[0];
		}
		
		
		for(int i = 0; i < m_questNavigation.Count; ++i)
		{
			QuestData data = UserData.Inst.userEvent.GetQuest(i);
			m_questNavigation[i].gameObject.SetActive(false);
			
			if(i == 0)
			{
				continue;
			}

			
			// Without a full snapshot every banner stays hidden.
			if(m_beforeQuestCount.Count == m_questNavigation.Count)
			{
				if(data.isRewarded || m_questComplete[i])
				{
					continue;
				}
				
				// Only a strict rise goes on, for example from 2 to 3 toward a target of 5; an
				// unchanged or lower count leaves the banner hidden.
				if(data.count >= m_beforeQuestCount[i])
				{
					if(data.count != m_beforeQuestCount[i])
					{
						if(data.csvQuestInfo.count > data.count)
						{
							// 이전 퀘스트 진행상황 0% or 수량이 추가되지 않은 식물카드 퀘스트
							if(data.count != 0)
							{
								// Quest type 7 animates only when a card was received; a
								// non-negative grade must match param01 unless param01 is -1 (any
								// grade, as the quest counts it); grade -1 matches any quest.
								if(m_questNavigation[i].csv.questType == 7)
								{
									if(isGetCard)
									{
										// A skipped card result shows the card quest whatever its
										// grade.
										if(isSkip)
										{
											SetQuestNavigation(data,i);
											continue;
										}

										if(grade != -1)
										{
											if(m_questNavigation[i].csv.param01 == grade || m_questNavigation[i].csv.param01 == -1)
											{
												SetQuestNavigation(data,i);
											}
										}
										else
										{
											SetQuestNavigation(data,i);
										}
									}
								}
								else
								{
									// Type 1 quests are never shown from this loop.
									if(m_questNavigation[i].csv.questType == 1)
									{
										continue;
									}


									SetQuestNavigation(data,i);
								}
							}
						}
						else
						{
							// The target has now been reached: the quest is marked so later Loads
							// skip it, and the all-clear count rises, for example from 2 to 3 when
							// a count moves from 4 to 5 against a target of 5.
							if(m_questNavigation[i].csv.questType == 7)
							{
								if(isGetCard)
								{
									if(isSkip)
									{
										m_questComplete[i] = true;
										isUpdateComplete = true;
										m_currentAllClear++;
										SetQuestNavigation(data, i);
									}
									else if(grade != -1)
									{
										if(m_questNavigation[i].csv.param01 == grade || m_questNavigation[i].csv.param01 == -1)
										{
											m_questComplete[i] = true;
											isUpdateComplete = true;
											m_currentAllClear++;
											SetQuestNavigation(data, i);
										}
									}
									else
									{
										m_questComplete[i] = true;
										isUpdateComplete = true;
										m_currentAllClear++;
										SetQuestNavigation(data, i);
									}
								}
							}
							else
							{
								if(m_questNavigation[i].csv.questType == 1)
								{
									continue;
								}

								m_questComplete[i] = true;
								isUpdateComplete = true;
								m_currentAllClear++;
								SetQuestNavigation(data, i);
							}
						}
					}
				}
			}
		}
		
		// Banner 0 is refreshed only when some quest was completed in this pass.
		if(isUpdateComplete)
		{
			QuestData data = UserData.Inst.userEvent.GetQuest(0);
			SetQuestNavigation(data,0);
		}
	}
	
	/// <summary>
	/// Shows the banner's old gauge from the snapshot, then moves the snapshot forward so the next
	/// Load measures from here. Banner 0 shows m_currentAllClear instead of the quest's own count.
	/// </summary>
	void SetQuestNavigation(QuestData data,int index)
	{
		if(index == 0)
		{
			m_questNavigation[index].Init(index, data.csvQuestInfo, m_currentAllClear, data.isRewarded);
			m_questNavigation[index].SetBeforeGauge(m_beforeQuestCount[index], data.csvQuestInfo.count);
			m_questNavigation[index].gameObject.SetActive(true);
			m_beforeQuestCount[index] = m_currentAllClear;
		}
		else
		{
			m_questNavigation[index].Init(index, data.csvQuestInfo, data.count, data.isRewarded);
			m_questNavigation[index].SetBeforeGauge(m_beforeQuestCount[index], data.csvQuestInfo.count);
			m_questNavigation[index].gameObject.SetActive(true);
			m_beforeQuestCount[index] = data.count;
		}
	}
	
	
	// functions
	public void Play(bool isGetCount, bool isGetCard, bool isSkip, int grade)
	{
		Stop();
		Load(isGetCount, isGetCard, isSkip, grade);
		m_coPlay = StartCoroutine(CoPlay(isGetCount, isGetCard, isSkip, grade));
	}
	
	/// <summary>
	/// Banners play strictly in index order. Type 7 plays only when a card was received and the
	/// grade matches, type 1 is skipped, and every other type plays. Each banner slides and fades
	/// in, waits for its tween, fills its gauge to the current count, holds for stopTime, then
	/// starts sliding out without waiting.
	/// </summary>
	IEnumerator CoPlay(bool isGetCount, bool isGetCard, bool isSkip, int grade)
	{
		m_isPlaying = true;
		
		if(m_questNavigation.Count > 0)
		{
			int i = 0;
			while(i < m_questNavigation.Count)
			{
				if(m_questNavigation[i].gameObject.activeSelf)
				{
					bool isPlay = false;
					QuestData data = UserData.Inst.userEvent.GetQuest(i);
					
					if(m_questNavigation[i].csv.questType == 7)
					{
						// 식물카드 획득
						if(isGetCard)
						{
							if(grade != -1)
							{
								if(m_questNavigation[i].csv.param01 == grade || m_questNavigation[i].csv.param01 == -1)
								{
									isPlay = true;
								}
							}
							else
							{
								isPlay = true;
							}
						}
					}
					else
					{
						// 올 클리어 퀘스트
						if(m_questNavigation[i].csv.questType == 1)
						{
							++i;
							continue;
						}
						
						isPlay = true;
					}

					
					if(isPlay)
					{
						m_questNavigation[i].Play(true, comingTime);
						m_questNavigation[i].PlayAlpha(true, alphaTime);
						// Polls once per frame until the slide-in finishes.
						while(true)
						{
							if(m_questNavigation[i].IsPlaying() == false)
							{
								break;
							}
							yield return null;
						}

						m_questNavigation[i].Stop();
						m_questNavigation[i].StopAlpha();
						m_questNavigation[i].FillGauge(data.count, data.csvQuestInfo.count);
						yield return new WaitForSeconds(stopTime);
						
						m_questNavigation[i].Play(false, comingTime);
						m_questNavigation[i].PlayAlpha(false, alphaTime);
					}
				}

				++i;
			}
			
			// Gives the last banner's slide-out time to finish before the flag clears.
			yield return new WaitForSeconds(comingTime);
		}
		yield return null;


		m_isPlaying = false;
	}

	/// <summary>
	/// Hides and halts every banner and the running sequence, so Play can restart cleanly.
	/// </summary>
	public void Stop()
	{
		if(m_questNavigation.Count > 0)
		{
			for(int i = 0 ; i < m_questNavigation.Count; ++i)
			{
				m_questNavigation[i].gameObject.SetActive(false);
				m_questNavigation[i].Stop();
				m_questNavigation[i].StopAlpha();
			}		
		}
		
		if(m_coPlay != null)
		{
			StopCoroutine(m_coPlay);
			m_coPlay = null;
		}
		m_isPlaying = false;
	}
	
	public bool IsPlaying()
	{
		return m_isPlaying;
	}

	/// <summary>
	/// Turns off only the button component on each banner; the banner objects themselves stay as
	/// they are.
	/// </summary>
	public void DisableBtn()
	{
		if(m_questNavigation.Count > 0)
		{
			for(int i = 0 ; i < m_questNavigation.Count; ++i)
			{
				m_questNavigation[i].m_goGoQuestPopupBtn.enabled = false;
			}		
		}
	}

	/// <summary>
	/// Called for every popup PopupManager opens. The first group is ignored. The second group
	/// replays with no card received and grade -1, so card-quest banners never show from here. Only
	/// values outside both lists, such as None or Max, log an error.
	/// </summary>
	public void CheckQuestNavigation(PopupManager.PopupType popupType)
	{
		switch(popupType)
		{
			case PopupManager.PopupType.Notice					:
			case PopupManager.PopupType.Loading					:
			case PopupManager.PopupType.GamePause				:
			case PopupManager.PopupType.StageInfo				:
			case PopupManager.PopupType.Option					:
			case PopupManager.PopupType.TutorialGameNotice		:
			case PopupManager.PopupType.Language				:
			case PopupManager.PopupType.Terms					:
			case PopupManager.PopupType.Rating					:
			case PopupManager.PopupType.GotoMarket				:
			case PopupManager.PopupType.TutorialGamePlay		:
			case PopupManager.PopupType.PvpMatching				:
            case PopupManager.PopupType.NickName                :
            case PopupManager.PopupType.NickNameFreeChange      :
			case PopupManager.PopupType.CardPackResultTest		:
			case PopupManager.PopupType.EloGrade				:
			case PopupManager.PopupType.Quest					:
			case PopupManager.PopupType.TutorialGameLose        :
			case PopupManager.PopupType.TrainingMode			:
			case PopupManager.PopupType.Friend					:
			case PopupManager.PopupType.PvpFriendlyMatching		:
			case PopupManager.PopupType.FriendFrienlyMatch		:
			case PopupManager.PopupType.TeamMatch				:
			case PopupManager.PopupType.PremiumPackage			:
			case PopupManager.PopupType.AttendPopup				:
			case PopupManager.PopupType.OptionChina				:
			case PopupManager.PopupType.Achievement				:
			case PopupManager.PopupType.LobbyMenu				:
			case PopupManager.PopupType.EloGradeChange			:
				break;
			
			case PopupManager.PopupType.NoticeSimple			:
			case PopupManager.PopupType.StageGameLose			:
			case PopupManager.PopupType.StageGameWin			:
			case PopupManager.PopupType.PvpGameWin				:
			case PopupManager.PopupType.PvpGameLose				:
			case PopupManager.PopupType.CardPackResult			:
			case PopupManager.PopupType.SkillLevelUp			:
			case PopupManager.PopupType.GetSkillCardPopup		:
			case PopupManager.PopupType.PremiumPackagePurchase	:
			case PopupManager.PopupType.RewardItemPopup			:
				Play(false, false, false, -1);
				break;

			default			:
			Debug.LogError(string.Format("[Popup] Invalid Popup : {0}", popupType));
				break;
		}
	}
}
