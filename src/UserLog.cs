/*
 * Keeps three in-memory queues of numeric records (actions, games and cards), which the Add
 * methods append in arrival order. Save and Load mirror the queues into SecurityPlayerPrefs under
 * indexed keys so they survive a restart. SaveToServer copies up to 30 of the oldest entries of
 * each queue into a Post message. SaveResultFromServer later drops from the front as many entries
 * as the server's reply reports, so entries added in the meantime stay queued. isModified is
 * simply whether any queue still holds entries.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class UserLog {
    private string debugName = "UserLog";
    /// <summary>
    /// Entries stay in the order they were added: index 0 is the oldest, and it is the first sent
    /// and the first removed.
    /// </summary>
    private List<ActionLog> m_actionLog = new List<ActionLog>();
    private List<GameLog> m_gameLog = new List<GameLog>();
    private List<CardLog> m_cardLog = new List<CardLog>();


    public UserLog() { }

    /// <summary>
    /// Property
    /// </summary>
    public bool isModified {
        get { 
            // True while any queue is non-empty, because sent entries leave the queues only once
            // SaveResultFromServer confirms them. Empty queues report false and there is nothing
            // to send.
            if (m_actionLog.Count > 0)  return true;
            if (m_gameLog.Count > 0)    return true;
            if (m_cardLog.Count > 0)    return true;

            return false;
        }
    }

    public void Reset() {
        // Drops every entry without saving or sending it. The prefs keep their old copy until the
        // next Save overwrites it.
        m_actionLog.Clear();
        m_gameLog.Clear();
        m_cardLog.Clear();
    }

    /// <summary>
    /// Save, Load
    /// </summary>
    public void Save() {
        // Cap on the stored count key for each queue. With 250 action entries, Log_ActionCount
        // becomes 200 and entries 0 to 199 are written, so entries 200 to 249 are not restored by
        // the next Load.
        int maxLogCount = 200;
        // Action
        int actionCount = UnityEngine.Mathf.Min(m_actionLog.Count, maxLogCount);
        // The count key is what Load reads to know how many indexed keys to fetch. Keys above that
        // count left from earlier saves are not deleted here, and Load ignores them.
        SecurityPlayerPrefs.SetInt("Log_ActionCount", actionCount);
        for (int i=0; i<actionCount; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Log_Action{0}_Time", i), m_actionLog[i].time);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Action{0}_Type", i), m_actionLog[i].type);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Action{0}_Log1", i), m_actionLog[i].log1);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Action{0}_Log2", i), m_actionLog[i].log2);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Action{0}_Log3", i), m_actionLog[i].log3);
        }
        // Game
        int gameCount = UnityEngine.Mathf.Min(m_gameLog.Count, maxLogCount);
        // Log_GameCount gets the same min(count, 200) value, and Load rebuilds exactly that many
        // game entries from index 0 upward.
        SecurityPlayerPrefs.SetInt("Log_GameCount", gameCount);
        for (int i=0; i<m_gameLog.Count; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Time", i), m_gameLog[i].time);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_UserIdx", i), m_gameLog[i].userIdx);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_GameType", i), m_gameLog[i].gameType);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Result", i), m_gameLog[i].result);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Turn", i), m_gameLog[i].turn);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_EloNum", i), m_gameLog[i].eloNum);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Skill1", i), m_gameLog[i].skillIdx1);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_SkillLv1", i), m_gameLog[i].skillLevel1);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Skill2", i), m_gameLog[i].skillIdx2);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_SkillLv2", i), m_gameLog[i].skillLevel2);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_Skill3", i), m_gameLog[i].skillIdx3);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Game{0}_SkillLv3", i), m_gameLog[i].skillLevel3);
        }
        // Card
        int cardCount = UnityEngine.Mathf.Min(m_cardLog.Count, maxLogCount);
        SecurityPlayerPrefs.SetInt("Log_CardCount", cardCount);
        for (int i = 0; i < m_cardLog.Count; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Log_Card{0}_Time", i), m_cardLog[i].time);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Card{0}_SkillIdx", i), m_cardLog[i].skillIdx);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Card{0}_Count", i), m_cardLog[i].count);
        }
    }

    public void Load() {
        // Action
        m_actionLog.Clear();
        // Each queue is cleared before reloading, so Load replaces the in-memory entries rather
        // than appending to them. A missing count key gives 0 and an empty queue.
        int actionCount = SecurityPlayerPrefs.GetInt("Log_ActionCount", 0);
        for (int i=0; i<actionCount; i++) {
            // Each field read passes 0 as its fallback value.
            int time  = SecurityPlayerPrefs.GetInt(string.Format("Log_Action{0}_Time", i), 0);
            int type  = SecurityPlayerPrefs.GetInt(string.Format("Log_Action{0}_Type", i), 0);
            int log1  = SecurityPlayerPrefs.GetInt(string.Format("Log_Action{0}_Log1", i), 0);
            int log2  = SecurityPlayerPrefs.GetInt(string.Format("Log_Action{0}_Log2", i), 0);
            int log3  = SecurityPlayerPrefs.GetInt(string.Format("Log_Action{0}_Log3", i), 0);
            m_actionLog.Add(new ActionLog(time, type, log1, log2, log3));
        }
        // Game
        m_gameLog.Clear();
        int gameCount = SecurityPlayerPrefs.GetInt("Log_GameCount", 0);
        for (int i = 0; i<gameCount; i++) {
            int time  = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Time", i), 0);
            int userIdx = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_UserIdx", i), 0);
            int gameType = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_GameType", i), 0);
            int result= SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Result", i), 0);
            int turn = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Turn", i), 0);
            int eloNum = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_EloNum", i), 0);
            int skill1 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Skill1", i), 0);
            int skillLv1 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_SkillLv1", i), 0);
            int skill2 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Skill2", i), 0);
            int skillLv2 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_SkillLv2", i), 0);
            int skill3 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_Skill3", i), 0);
            int skillLv3 = SecurityPlayerPrefs.GetInt(string.Format("Log_Game{0}_SkillLv3", i), 0);
            // GameLog takes its twelve values in the same order AddGameLog passes them: time, user
            // index, game type, result, turn, Elo number, then three skill index and level pairs.
            m_gameLog.Add(
                new GameLog(time, userIdx, gameType, result, turn, eloNum, skill1, skillLv1, skill2, skillLv2, skill3, skillLv3)
            );
        }
        // Card
        m_cardLog.Clear();
        int cardCount = SecurityPlayerPrefs.GetInt("Log_CardCount", 0);
        for (int i = 0; i < cardCount; i++) {
            int time = SecurityPlayerPrefs.GetInt(string.Format("Log_Card{0}_Time", i), 0);
            int idx = SecurityPlayerPrefs.GetInt(string.Format("Log_Card{0}_SkillIdx", i), 0);
            int count = SecurityPlayerPrefs.GetInt(string.Format("Log_Card{0}_Count", i), 0);
            m_cardLog.Add(new CardLog(time, idx, count));
        }
    }

    /// <summary>
    /// Calls the three senders in turn on one message. Each sender adds its own count field
    /// (actioncount, gamecount, cardcount), and SaveResultFromServer reads those same names from
    /// the reply.
    /// </summary>
    public void SaveToServer(Post message) {
        Debug.Log("[SaveToServer] UserLog!!");

        SaveToServerAction(message);
        SaveToServerGame(message);
        SaveToServerCard(message);
    }

    public void SaveToServerAction(Post message) {
        // The current time is read once, so every entry in this batch is measured against the same
        // instant.
        int now = Help.GetUnixTimeNow();

        // At most 30 entries go out per call, always the oldest ones at the front. With 45 queued,
        // actioncount is 30 and entries 0 to 29 are sent, while 30 to 44 wait for a later call.
        int maxCount = UnityEngine.Mathf.Min(30, m_actionLog.Count);
        message.AddField("actioncount", maxCount);
        for (int i = 0; i < maxCount; i++) {
            // Sent as an age rather than the stored time: with now at 1000 and a stored time of
            // 940, the field carries 60.
            int gap = now - m_actionLog[i].time;
            message.AddField(string.Format("a_TG[{0}]", i), gap);    // Time
            message.AddField(string.Format("a_T[{0}]", i), m_actionLog[i].type);
            message.AddField(string.Format("a_L1[{0}]", i), m_actionLog[i].log1);
            message.AddField(string.Format("a_L2[{0}]", i), m_actionLog[i].log2);
            message.AddField(string.Format("a_L3[{0}]", i), m_actionLog[i].log3);
        }
    }

    public void SaveToServerGame(Post message) {
        int now = Help.GetUnixTimeNow();

        // Same 30-entry limit and front-first order as the action batch.
        int maxCount = UnityEngine.Mathf.Min(30, m_gameLog.Count);
        message.AddField("gamecount", maxCount);
        for (int i = 0; i < maxCount; i++) {
            int gap = now - m_gameLog[i].time;
            message.AddField(string.Format("g_TG[{0}]", i), gap);    // Time
            message.AddField(string.Format("g_UI[{0}]", i), m_gameLog[i].userIdx);
            message.AddField(string.Format("g_GT[{0}]", i), m_gameLog[i].gameType);
            message.AddField(string.Format("g_RT[{0}]", i), m_gameLog[i].result);
            message.AddField(string.Format("g_TN[{0}]", i), m_gameLog[i].turn);
            message.AddField(string.Format("g_EN[{0}]", i), m_gameLog[i].eloNum);
            message.AddField(string.Format("g_SI1[{0}]", i), m_gameLog[i].skillIdx1);
            message.AddField(string.Format("g_SL1[{0}]", i), m_gameLog[i].skillLevel1);
            message.AddField(string.Format("g_SI2[{0}]", i), m_gameLog[i].skillIdx2);
            message.AddField(string.Format("g_SL2[{0}]", i), m_gameLog[i].skillLevel2);
            message.AddField(string.Format("g_SI3[{0}]", i), m_gameLog[i].skillIdx3);
            message.AddField(string.Format("g_SL3[{0}]", i), m_gameLog[i].skillLevel3);
        }
    }

    public void SaveToServerCard(Post message) {
        int now = Help.GetUnixTimeNow();
        // Same 30-entry limit and front-first order as the other two batches.
        int maxCount = UnityEngine.Mathf.Min(30, m_cardLog.Count);
        message.AddField("cardcount", maxCount);
        for (int i = 0; i < maxCount; i++) {
            int gap = now - m_cardLog[i].time;
            message.AddField(string.Format("c_TG[{0}]", i), gap);   // time
            message.AddField(string.Format("c_SI[{0}]", i), m_cardLog[i].skillIdx);
            message.AddField(string.Format("c_CC[{0}]", i), m_cardLog[i].count);
        }
    }

    /// <summary>
    /// Removal assumes the first N entries of each queue are exactly the ones the last SaveToServer
    /// sent. Entries added after sending sit behind them and survive.
    /// </summary>
    public bool SaveResultFromServer(XmlNode node) {
        if (node == null) {
            Debug.LogError("[UserStage] SaveResultFromServer node = null");
            return false;
        }
        // Action
        int actionCount = node.GetInnerValue("actioncount").ToInt();
        // A reply count larger than the queue just empties it, because each removal is guarded by
        // the non-empty check. A count of 0 or less removes nothing.
        for (int i = 0; i < actionCount; i++) {
            if (0 < m_actionLog.Count) m_actionLog.RemoveAt(0);
        }
        // Game
        int gameCount = node.GetInnerValue("gamecount").ToInt();
        for (int i = 0; i < gameCount; i++) {
            if (0 < m_gameLog.Count) m_gameLog.RemoveAt(0);
        }
        // Card
        int cardCount = node.GetInnerValue("cardcount").ToInt();
        for (int i=0; i<cardCount; i++) {
            if (0 < m_cardLog.Count) m_cardLog.RemoveAt(0);
        }
        return true;
    }


    /// <summary>
    /// Add Log
    /// </summary>
    public void AddActionLog(int actionTime, int type, int log1 = 0, int log2 = 0, int log3=0) {
        // Appends at the back, so new entries queue behind any the server has not yet confirmed.
        m_actionLog.Add(new ActionLog(actionTime, type, log1, log2, log3));
    }

    /// <summary>
    /// The SK and SL pairs become the three skill index and level fields that Save stores and
    /// SaveToServerGame sends.
    /// </summary>
    public void AddGameLog(int gameTime, int userIdx, int gameType, int result, int turn, int eloNum, int SK1, int SL1, int SK2, int SL2, int SK3, int SL3) {
        m_gameLog.Add(new GameLog(gameTime, userIdx, gameType, result, turn, eloNum, SK1, SL1, SK2, SL2, SK3, SL3));
    }

    public void AddCardPackLog(int gameTime, int skillIdx, int count) {
        // The first argument becomes the CardLog time, which SaveToServerCard later turns into an
        // age.
        m_cardLog.Add(new CardLog(gameTime, skillIdx, count));
    }
}
