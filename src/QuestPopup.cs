/*
 * Daily quest popup: on first Init it builds seven QuestItem rows and reuses them on later opens.
 * It fills each row from the user's event quest data and shows a countdown to the next UTC day
 * every frame. When the UTC date rolls over it refills the rows. Reward claims go through a server
 * request one at a time, and the callback refreshes only the claimed row.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestPopup : Popup
{
    public UILabel m_goLeftTime;
    public GameObject m_parent;
    public GameObject m_prefabQuestItem;

    public UIGrid m_goGrid;

    /// <summary>
    /// Filled once, the first time Init runs, and indexed 0 to 6 to match the quest indices.
    /// </summary>
    List<QuestItem> m_questItem = new List<QuestItem>();

    int m_currDate;

    /// <summary>
    /// Index of the claim waiting for a server reply; -1 means none. It blocks a second claim until
    /// OnCallbackReqReward clears it.
    /// </summary>
    int m_rewardIndex = -1;
    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        if (m_questItem.Count == 0)
        {
            for (int i = 0; i < 7; ++i)
            {
                GameObject item = NGUITools.AddChild(m_parent, m_prefabQuestItem);
                m_questItem.Add(item.GetComponent<QuestItem>());
            }
            m_goGrid.Reposition();
        }
        // Remembers the current UTC date so UpdateLeftTime can detect a rollover.
        m_currDate = Help.GetTodayDateUtc();

        UpdateQuestItem();
        UpdateLeftTime();

        QuestNavigationManager.Inst.Stop();
    }

    void UpdateQuestItem()
    {
        for (int i = 0; i < 7; ++i)
        {
            QuestData data = UserData.Inst.userEvent.GetQuest(i);
            m_questItem[i].Init(i, data.csvQuestInfo, data.count, data.isRewarded, this);
        }
    }

    void LateUpdate()
    {
        UpdateLeftTime();
    }

    void UpdateLeftTime()
    {
        int leftSec = Help.GetTomorrowLeftTimeUtc();
        // Splits the seconds into hours, minutes and seconds; for example, 3725 s gives 1 h 2 m 5
        // s.
        int h = leftSec / 60 / 60;
        int m = (leftSec / 60) % 60;
        int s = leftSec % 60;
        m_goLeftTime.SetParam(h, m, s);
        if (m_currDate != Help.GetTodayDateUtc())
        {
            // 날짜 변경됨
            UpdateQuestItem();

            // The date is re-read after the rows refresh so the rollover is handled once.
            m_currDate = Help.GetTodayDateUtc();
        }
    }

    public void GetRewardQuestItem(int index)
    {
        if(m_rewardIndex != -1)
        {
            Debug.LogError(string.Format("[QuestPopup] RewardIndex Error {0}", index));
            return;
        }
        QuestData data = UserData.Inst.userEvent.GetQuest(index);
        bool rewarded = data.isRewarded;
        if(rewarded)
        {
            Debug.LogError(string.Format("[QuestPopup] Error Already Reward {0}", index));
            return;
        }
        int count = data.count;
        // Without quest info, max is 0, so any count passes the completion check below.
        int max = data.csvQuestInfo != null ? data.csvQuestInfo.count : 0;
        if(count < max)
        {
            Debug.LogError(string.Format("[QuestPopup] Error Disable Reward {0}/{1}", count, max));
            return;
        }
        m_rewardIndex = index;

        QuestData quest = UserData.Inst.userEvent.GetQuest(index);
        // The request runs as a coroutine on UserData rather than on this popup, and
        // OnCallbackReqReward receives its result.
        UserData.Inst.StartCoroutine(UserData.Inst.SaveUserDataAndReqQuestReward(index, quest.questId, quest.date, OnCallbackReqReward));
    }

    void OnCallbackReqReward(bool success)
    {
        if(success)
        {
            QuestData data = UserData.Inst.userEvent.GetQuest(m_rewardIndex);
            if (data != null)
            {
                // Only the claimed row is re-initialised, using data read again after the server
                // reply.
                m_questItem[m_rewardIndex].Init(m_rewardIndex, data.csvQuestInfo, data.count, data.isRewarded, this);
            }
            else
            {
                Debug.LogError(string.Format("[Quest] RewardItem Server Ok! but Client index Invalid {0}", m_rewardIndex));
            }
        }

        // The claim is cleared on both success and failure, so another claim can be made.
        m_rewardIndex = -1;
    }
}
