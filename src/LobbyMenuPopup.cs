/*
 * Lobby menu that checks every frame whether the friend, attendance, daily quest and achievement
 * entries have something pending, counting them in m_menuCount. The overall menu badge shows when
 * that count is above zero. UpdateUI resets the counter first, and UpdateMenu must run last, after
 * the other updates have added to it. The friend button fetches friend data, then the
 * connected-user list, and only then opens the friend popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class LobbyMenuPopup : Popup
{
	public GameObject m_goAchv;
	public GameObject m_goAchvEnable;

	public GameObject m_goQuest;
	public GameObject m_goQuestEnable;
	public UILabel m_goQuestEnableCount;	

	public GameObject m_goAttend;
	public GameObject m_goAttendEnable;
	
	public GameObject m_goFriendNew;
	public GameObject m_goMenuNew;
	
	/// <summary>
	/// Rebuilt from zero on each UpdateUI; each of the four sections adds at most one.
	/// </summary>
	private int m_menuCount = 0;

	public override void Init (int panelDepth, PopupParam param)
	{
		base.Init (panelDepth, param);
		
		UpdateUI();
	}

	void LateUpdate ()
	{
		UpdateUI();
	}

	void UpdateUI()
	{
		m_menuCount = 0;
		if(UserData.Inst.friend.IsFriendNew() == true || UserData.Inst.friend.HasRequest() == true)
		{
			m_goFriendNew.SetActive(true);
			m_menuCount++;
		}
		else
		{
			m_goFriendNew.SetActive(false);
		}

		UpdateAttend();
		UpdateDailyQuest();
		UpdateAchv();
		UpdateMenu();
	}

	void UpdateMenu()
	{
		if(m_menuCount > 0)
		{
			m_goMenuNew.SetActive(true);
		}
		else
		{
			m_goMenuNew.SetActive(false);
		}
	}

	void UpdateAttend()
	{
		CSVAttendDate attendDate = CSVManager.Inst.GetAttendDateToday();
		
		// With no attendance entry for today, both attendance objects are hidden and nothing is
		// counted.
		if(attendDate != null)
		{
			if(UserData.Inst.userEvent.IsEnableAttendReward() == true)
			{
				m_goAttend.SetActive(false);
				m_goAttendEnable.SetActive(true);
				m_menuCount++;
			}
			else
			{
				m_goAttend.SetActive(true);
				m_goAttendEnable.SetActive(false);
			}
		}
		else
		{
			m_goAttend.SetActive(false);
			m_goAttendEnable.SetActive(false);
		}

	}

	void UpdateDailyQuest()
	{
	
		int enableCount = UserData.Inst.userEvent.GetEnableQuestRewardCount();

		// The pending quest count is written to the label only when it is above zero.
		if(enableCount > 0)
		{
			m_goQuest.gameObject.SetActive(false);
			m_goQuestEnable.gameObject.SetActive(true);
			m_goQuestEnableCount.text = enableCount.ToString();
			m_menuCount++;
		}
		else
		{
			m_goQuest.gameObject.SetActive(true);
			m_goQuestEnable.gameObject.SetActive(false);
		}
	}

	void UpdateAchv()
	{
		bool bEnableAchv = false;
		// Stops at the first achievement with a reward ready, since one is enough to light the
		// entry.
		foreach(KeyValuePair<Const.AchievementType, AchievementData> item in UserData.Inst.userEvent.achievementData)
		{
			if(item.Value.isEnableReward == true)
			{
				bEnableAchv = true;
				break;
			}
		}

		if(bEnableAchv == true)
		{
			m_goAchvEnable.SetActive(true);
			m_goAchv.SetActive(false);
			m_menuCount++;
		}
		else
		{
			m_goAchvEnable.SetActive(false);
			m_goAchv.SetActive(true);
		}
	}

	public void OnClickedAchievement()
	{
		PopupManager.Inst.AddPopup(
			new PopupParam(PopupManager.PopupType.Achievement,null)
			);
	}

	public void OnClickedQuest()
	{
		PopupManager.Inst.AddPopup (
			new PopupParam (PopupManager.PopupType.Quest, null)
			);
	}
	
	public void OnClickedAttend()
	{
		PopupManager.Inst.AddPopup (
			new PopupParam (PopupManager.PopupType.AttendPopup, null)
			);
	}

	public void OnClickedFriend()
	{
		StartCoroutine(ProtocolManager.Inst.GetUserFriend(new ProtocolManager.Callback(CallbackGetUserFriend)));
	}

	public void OnClickedTraining()
	{
		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.TrainingMode,null));
	}

	public void OnClickedOption()
	{
		if(Content.isOptionChina == true)
		{
			PopupManager.Inst.AddPopup(
				new PopupParam (PopupManager.PopupType.OptionChina, null)
				);
		}
		else
		{
			PopupManager.Inst.AddPopup(
				new PopupParam (PopupManager.PopupType.Option, null)
				);
		}
	}


	public void CallbackGetUserFriend(int ret,ProtocolError error,int errorCode)
	{
		// Only Ok continues to the connected-user request; Error stops here silently, and any
		// other value is logged.
		switch((ProtocolState)ret)
		{
		case ProtocolState.Ok:
			GameServerManager.Inst.OnReqConnectedUserList(new GameServerManager.Callback(CallbackRequestConnectedUserList));
			break;
		case ProtocolState.Error:
			break;
		default:
			Debug.LogError("[CallbackGetUserFriend] Invalid Ret : " + ret);
			break;
		}
	}

	public void CallbackRequestConnectedUserList(bool success)
	{
		// Opens the friend popup whether or not the connected-user request succeeded.
		PopupManager.Inst.AddPopup(new PopupParam (PopupManager.PopupType.Friend,null));
	}
}
