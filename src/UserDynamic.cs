/*
 * Keeps one player's currencies, stage progress, skill slots, tutorial state and daily counters,
 * with most numbers held in SecInt and read through Data. Client-side setters mark the profile
 * modified, and that flag decides whether SaveToServer sends the fields or only "dynamic" 0.
 * SetResSave takes the server's confirmed balance and zeroes the pending diffs. LoadFromServer
 * replaces everything from the server's userdata attributes. Save and Load mirror the same fields,
 * including the modified flag, in SecurityPlayerPrefs under "Dynamic_" keys. CheckTodayDate
 * refills the daily counters whenever the stored UTC date differs from today.
 */
using UnityEngine;
using System.Xml;

/// <summary>
/// Currencies, stage progress, skill slots, tutorial and daily counters. Coin and cash changes made
/// on the client pile up in coinDiff/cashDiff until the server answers a save with its balance;
/// changes the server has already applied (UpdateCoin, UpdateCash, ...) do not set the modified flag.
/// </summary>
public class UserDynamic {
    /// <summary>
    /// Used only to build the prefs key of the modified flag, which comes out as
    /// "UserDynamic_Modified".
    /// </summary>
    private string debugName = "UserDynamic";
    /// <summary>
    /// Set by every client-side setter and cleared by Reset, SetModifiedFalse and a successful
    /// LoadFromServer. Save and Load persist it, so a change that was not sent survives a restart.
    /// </summary>
    bool m_isModified;

    private SecInt m_coin = new SecInt(0);
    private SecInt m_coinDiff = new SecInt(0);
    private SecInt m_cash = new SecInt(0);
    private SecInt m_cashDiff = new SecInt(0);
    private SecInt m_freePremiumPack = new SecInt(0);
    private SecInt m_clearStageNum = new SecInt(0);
    private SecInt m_lastStageNum = new SecInt(0);
    /// <summary>
    /// One entry per skill slot. The constructor fills each from Const.Inst.InitSkillId, so that
    /// array needs at least SkillSlotCount entries.
    /// </summary>
    private SecInt[] m_skillId = new SecInt[UserData.SkillSlotCount];
    private Const.TutorialStep m_tutorialStep = Const.TutorialStep.None;
    private int m_tutorialReward;       // bit 1: first tutorial pack, bit 2: second
    private SecInt m_cardPackCoinLeftCount = new SecInt(0);
    private SecInt m_showAdLeftCount = new SecInt(0);
    private SecInt m_nickNameFreeChangeCount = new SecInt(0);
    private int m_salePurchased;        // bit mask of bought sale packages
    private int m_todayDate;            // UTC date the daily counters were last refilled

    public UserDynamic() {
        for (int i = 0; i < m_skillId.Length; i++) {
            m_skillId[i] = new SecInt(Const.Inst.InitSkillId[i]);
        }
    }

    // The balance shown includes the client changes not yet confirmed by the server.
    public int coin { get { return m_coin.Data + m_coinDiff.Data; } }
    /// <summary>
    /// For example, m_cash 100 with m_cashDiff -30 shows 70 until the server confirms.
    /// </summary>
    public int cash { get { return m_cash.Data + m_cashDiff.Data; } }
    public int coinDiff {
        get { return m_coinDiff.Data; }
        // The diff is stored as given, not added to. Setting it also marks the profile so the next
        // save sends it.
        set { SetModified(); m_coinDiff.Data = value; }
    }
    public int cashDiff {
        get { return m_cashDiff.Data; }
        set { SetModified(); m_cashDiff.Data = value; }
    }
    /// <summary>
    /// Changed only through UpdateFreePremiumPack, which leaves the modified flag alone.
    /// SaveToServer never sends it.
    /// </summary>
    public int freePremiumPack { get { return m_freePremiumPack.Data; } }

    public int clearStageNum {
        get { return m_clearStageNum.Data; }
        set { SetModified(); m_clearStageNum.Data = value; }
    }
    public int lastStageNum {
        get { return m_lastStageNum.Data; }
        set { SetModified(); m_lastStageNum.Data = value; }
    }

    public Const.TutorialStep tutorialStep {
        get { return m_tutorialStep; }
        set { SetModified(); m_tutorialStep = value; }
    }
    /// <summary>
    /// True for every step except Complete, including None.
    /// </summary>
    public bool isTutorial { get { return m_tutorialStep != Const.TutorialStep.Complete; } }
    public int tutorialReward {
        get { return m_tutorialReward; }
        // Unlike the other setters it leaves the modified flag alone, and SaveToServer does not
        // send it. Its value comes from the server or from local prefs.
        set { m_tutorialReward = value; }
    }

    public int cardPackCoinLeftCount {
        get { return m_cardPackCoinLeftCount.Data; }
        set { SetModified(); m_cardPackCoinLeftCount.Data = value; }
    }
    // Coin packs bought today; it picks today's coin price. After the last pack the last price is kept.
    public int cardPackCoinIdx {
        // Suppose CardPackCoinCountMax is 3. With 3 packs left the index is min(0, 2) = 0, with 1
        // left it is 2, and with 0 left it is min(3, 2) = 2.
        get { return Mathf.Min(Const.Inst.CardPackCoinCountMax - m_cardPackCoinLeftCount.Data, Const.Inst.CardPackCoinCountMax - 1); }
    }
    public int showAdLeftCount {
        get { return m_showAdLeftCount.Data; }
        set { SetModified(); m_showAdLeftCount.Data = value; }
    }
    /// <summary>
    /// Changed only through UpdateNickNameFreeChangeCount and not sent by SaveToServer.
    /// </summary>
    public int nickNameFreeChangeCount { get { return m_nickNameFreeChangeCount.Data; } }
    public int salePurchased {
        get { return m_salePurchased; }
        set { SetModified(); m_salePurchased = value; }
    }
    public int todayDate { get { return m_todayDate; } }

    public bool isModified { get { return m_isModified; } }
    public void SetModifiedFalse() { m_isModified = false; }
    public void SetModified() { m_isModified = true; }

    /// <summary>
    /// These add to the confirmed values directly, so the shown balance changes without leaving a
    /// diff to send.
    /// </summary>
    public void UpdateCoin(int count) { m_coin.Data += count; }
    public void UpdateCash(int count) { m_cash.Data += count; }
    public void UpdateFreePremiumPack(int count) { m_freePremiumPack.Data += count; }
    public void UpdateNickNameFreeChangeCount(int count) { m_nickNameFreeChangeCount.Data += count; }

    /// <summary>
    /// Returns -1 for an index outside the slot range.
    /// </summary>
    public int GetSkillSlot(int index) {
        if (index >= 0 && index < m_skillId.Length)
            return m_skillId[index].Data;
        return -1;
    }

    public void SetSkillSlot(int index, int skillId) {
        // The flag is set before the range check, so an out-of-range index marks the profile
        // modified without changing a slot.
        SetModified();
        if (index >= 0 && index < m_skillId.Length)
            m_skillId[index].Data = skillId;
    }

    /// <summary>
    /// Only a stage past the cleared one moves the progress; it also feeds the chapter achievement
    /// and the stage quest.
    /// </summary>
    public void SetStageClear(int stageNum) {
        // With clearStageNum 5, clearing stage 3 or 5 again does nothing. Clearing stage 6 sets
        // the progress to 6 through the property, which marks the profile modified. The
        // achievement is given the stage number, while the quest is given a count of 1.
        if (stageNum <= m_clearStageNum.Data)
            return;
        clearStageNum = stageNum;
        UserData.Inst.AddAchievement(Const.AchievementType.StageChapterClear, stageNum);
        UserData.Inst.AddQuest(Const.QuestType.StageClear, 1);
    }

    // A last stage past the open one (clearStageNum + 1) falls back to the open one.
    public void InitLastStageNum() {
        // For example, with clearStageNum 4 a lastStageNum of 7 becomes 5, while 5 or lower stays
        // as it is.
        if (m_lastStageNum.Data > m_clearStageNum.Data + 1)
            lastStageNum = m_clearStageNum.Data + 1;
    }

    // A profile that has not reached the first tutorial match starts there.
    public void InitTutorialStep() {
        // The comparison uses the enum's underlying values. None and any step ordered before
        // GamePlay01 move up to GamePlay01, and later steps, Complete among them, are untouched.
        if (m_tutorialStep < Const.TutorialStep.GamePlay01)
            tutorialStep = Const.TutorialStep.GamePlay01;
    }

    // On a new UTC day the ad and coin-pack counters are refilled.
    public void CheckTodayDate() {
        int today = Help.GetTodayDateUtc();
        // Any different value, even an earlier date, counts as a new day and refills the counters.
        if (m_todayDate == today)
            return;
        m_todayDate = today;
        // A missing system value key gives 0 ads. Refilling the coin packs to the maximum brings
        // cardPackCoinIdx back to 0.
        m_showAdLeftCount.Data = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DateInitShowAdLeftCount);
        m_cardPackCoinLeftCount.Data = Const.Inst.CardPackCoinCountMax;
        SetModified();
    }

    /// <summary>
    /// Clears every field to 0 or None, except skill slots, which return to InitSkillId. The flag
    /// is cleared, so nothing is sent until the next change.
    /// </summary>
    public void Reset() {
        m_coin.Data = 0;
        m_coinDiff.Data = 0;
        m_cash.Data = 0;
        m_cashDiff.Data = 0;
        m_freePremiumPack.Data = 0;
        m_clearStageNum.Data = 0;
        m_lastStageNum.Data = 0;
        for (int i = 0; i < m_skillId.Length; i++) {
            m_skillId[i].Data = Const.Inst.InitSkillId[i];
        }
        m_tutorialStep = Const.TutorialStep.None;
        m_tutorialReward = 0;
        m_cardPackCoinLeftCount.Data = 0;
        m_showAdLeftCount.Data = 0;
        m_nickNameFreeChangeCount.Data = 0;
        m_salePurchased = 0;
        m_todayDate = 0;
        SetModifiedFalse();
    }

    /// <summary>
    /// Slot keys use two digits, such as "Dynamic_SkillSlot00". The key names must match the ones
    /// Load reads.
    /// </summary>
    public void Save() {
        SecurityPlayerPrefs.SetInt("Dynamic_Coin", m_coin.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_CoinDiff", m_coinDiff.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_Cash", m_cash.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_CashDiff", m_cashDiff.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_FreePremiumPack", m_freePremiumPack.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_ClearStageNum", m_clearStageNum.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_LastStageNum", m_lastStageNum.Data);
        for (int i = 0; i < m_skillId.Length; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Dynamic_SkillSlot{0:00}", i), m_skillId[i].Data);
        }
        SecurityPlayerPrefs.SetInt("Dynamic_TutorialStep", (int)m_tutorialStep);
        SecurityPlayerPrefs.SetInt("Dynamic_TutorialReward", m_tutorialReward);
        SecurityPlayerPrefs.SetInt("Dynamic_CardPackCoinLeftCount", m_cardPackCoinLeftCount.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_ShowAdLeftCount", m_showAdLeftCount.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_NickNameFreeChangeCount", m_nickNameFreeChangeCount.Data);
        SecurityPlayerPrefs.SetInt("Dynamic_SalePurchased", m_salePurchased);
        SecurityPlayerPrefs.SetInt("Dynamic_TodayDate", m_todayDate);
        SecurityPlayerPrefs.SetInt(string.Format("{0}_Modified", debugName), (m_isModified ? 1 : 0));
    }

    /// <summary>
    /// The defaults equal Reset's values except for skill slots, which default to InitSkillId. The
    /// modified flag is restored too, so a change saved before it was sent is still sent.
    /// </summary>
    public void Load() {
        m_coin.Data = SecurityPlayerPrefs.GetInt("Dynamic_Coin", 0);
        m_coinDiff.Data = SecurityPlayerPrefs.GetInt("Dynamic_CoinDiff", 0);
        m_cash.Data = SecurityPlayerPrefs.GetInt("Dynamic_Cash", 0);
        m_cashDiff.Data = SecurityPlayerPrefs.GetInt("Dynamic_CashDiff", 0);
        m_freePremiumPack.Data = SecurityPlayerPrefs.GetInt("Dynamic_FreePremiumPack", 0);
        m_clearStageNum.Data = SecurityPlayerPrefs.GetInt("Dynamic_ClearStageNum", 0);
        m_lastStageNum.Data = SecurityPlayerPrefs.GetInt("Dynamic_LastStageNum", 0);
        for (int i = 0; i < m_skillId.Length; i++) {
            m_skillId[i].Data = SecurityPlayerPrefs.GetInt(string.Format("Dynamic_SkillSlot{0:00}", i), Const.Inst.InitSkillId[i]);
        }
        m_tutorialStep = (Const.TutorialStep)SecurityPlayerPrefs.GetInt("Dynamic_TutorialStep", (int)Const.TutorialStep.None);
        m_tutorialReward = SecurityPlayerPrefs.GetInt("Dynamic_TutorialReward", 0);
        m_cardPackCoinLeftCount.Data = SecurityPlayerPrefs.GetInt("Dynamic_CardPackCoinLeftCount", 0);
        m_showAdLeftCount.Data = SecurityPlayerPrefs.GetInt("Dynamic_ShowAdLeftCount", 0);
        m_nickNameFreeChangeCount.Data = SecurityPlayerPrefs.GetInt("Dynamic_NickNameFreeChangeCount", 0);
        m_salePurchased = SecurityPlayerPrefs.GetInt("Dynamic_SalePurchased", 0);
        m_todayDate = SecurityPlayerPrefs.GetInt("Dynamic_TodayDate", 0);
        m_isModified = SecurityPlayerPrefs.GetInt(string.Format("{0}_Modified", debugName), 0) == 1;
    }

    /// <summary>
    /// Only the Data values are copied into this instance's own SecInt objects, so the two profiles
    /// share no SecInt objects. The modified flag is copied as well.
    /// </summary>
    public void Copy(UserDynamic data) {
        m_coin.Data = data.m_coin.Data;
        m_coinDiff.Data = data.m_coinDiff.Data;
        m_cash.Data = data.m_cash.Data;
        m_cashDiff.Data = data.m_cashDiff.Data;
        m_freePremiumPack.Data = data.m_freePremiumPack.Data;
        m_clearStageNum.Data = data.m_clearStageNum.Data;
        m_lastStageNum.Data = data.m_lastStageNum.Data;
        for (int i = 0; i < m_skillId.Length; i++) {
            m_skillId[i].Data = data.m_skillId[i].Data;
        }
        m_tutorialStep = data.m_tutorialStep;
        m_tutorialReward = data.m_tutorialReward;
        m_cardPackCoinLeftCount.Data = data.m_cardPackCoinLeftCount.Data;
        m_showAdLeftCount.Data = data.m_showAdLeftCount.Data;
        m_nickNameFreeChangeCount.Data = data.m_nickNameFreeChangeCount.Data;
        m_salePurchased = data.m_salePurchased;
        m_todayDate = data.m_todayDate;
        m_isModified = data.m_isModified;
    }

    /// <summary>
    /// Sends the client-side values and the coin/cash changes not yet confirmed, or "dynamic" 0. The
    /// server sends each d_X back as attribute X of get_userdata's userdata node.
    /// </summary>
    public void SaveToServer(Post message) {
        // Coin and cash go as their pending diffs, never as balances. Neither this method nor
        // SetResSave clears the flag; that is left to SetModifiedFalse.
        if (m_isModified) {
            Debug.Log("[SaveToServer] UserDynamic!!");
            message.AddField("dynamic", 1);
            message.AddField("d_coinDiff", m_coinDiff.Data);
            message.AddField("d_cashDiff", m_cashDiff.Data);
            message.AddField("d_clearStageNum", m_clearStageNum.Data);
            message.AddField("d_lastStageNum", m_lastStageNum.Data);
            for (int i = 0; i < m_skillId.Length; i++) {
                // Field names use two digits, such as d_skillId_00.
                message.AddField(string.Format("d_skillId_{0:00}", i), m_skillId[i].Data);
            }
            message.AddField("d_tutorialStep", (int)m_tutorialStep);
            message.AddField("d_cardPackCoinLeftCount", m_cardPackCoinLeftCount.Data);
            message.AddField("d_showAdLeftCount", m_showAdLeftCount.Data);
            message.AddField("d_salePurchased", m_salePurchased);
            message.AddField("d_todayDate", m_todayDate);
        } else {
            message.AddField("dynamic", 0);
        }
    }

    // The save reply carries the server's balance after it applied the sent changes.
    public void SetResSave(XmlNode node) {
        // Example: coin 100 with a diff of -30 is sent, and the server replies with coin 70.
        // m_coin becomes 70 and the diff 0, so the shown coin stays 70. Without a userdata node
        // the diffs are kept and go out again on the next save.
        XmlNode d = node.SelectSingleNode("response/data/userdata");
        if (d != null) {
            m_coin.Data = d.GetAttrValue("coin").ToInt();
            m_cash.Data = d.GetAttrValue("cash").ToInt();
            m_coinDiff.Data = 0;
            m_cashDiff.Data = 0;
        }
    }

    // A value the server does not hold yet (a new player) keeps its default.
    private static int GetInt(XmlNode node, string name, int defaultValue) {
        string value = node.GetAttrValue(name);
        return value == string.Empty ? defaultValue : value.ToInt();
    }

    public bool LoadFromServer(XmlNode node) {
        if (node == null) {
            Debug.LogError("[UserDynamic] LoadFromServer node = null");
            return false;
        }

        // Returns true only when the response code is 0 and a userdata node exists. A nonzero code
        // goes to NetworkManager.ResponseFail and returns false. A missing response node returns
        // false without logging.
        XmlNode response = node.SelectSingleNode("response");
        if (response != null) {
            int ret = response.GetInnerValue("code").ToInt();
            if (ret == 0) {
                XmlNode d = response.SelectSingleNode("data/userdata");
                if (d != null) {
                    m_coin.Data = GetInt(d, "coin", 0);
                    // The diffs are zeroed because the server's coin and cash are taken as the
                    // full balance.
                    m_coinDiff.Data = 0;
                    m_cash.Data = GetInt(d, "cash", 0);
                    m_cashDiff.Data = 0;
                    m_freePremiumPack.Data = GetInt(d, "freePremiumPack", 0);
                    m_clearStageNum.Data = GetInt(d, "clearStageNum", 0);
                    m_lastStageNum.Data = GetInt(d, "lastStageNum", 0);
                    for (int i = 0; i < m_skillId.Length; i++) {
                        m_skillId[i].Data = GetInt(d, string.Format("skillId_{0:00}", i), Const.Inst.InitSkillId[i]);
                    }
                    m_tutorialStep = (Const.TutorialStep)GetInt(d, "tutorialStep", (int)Const.TutorialStep.None);
                    m_tutorialReward = GetInt(d, "tutorialReward", 0);
                    m_cardPackCoinLeftCount.Data = GetInt(d, "cardPackCoinLeftCount", 0);
                    m_showAdLeftCount.Data = GetInt(d, "showAdLeftCount", 0);
                    m_nickNameFreeChangeCount.Data = GetInt(d, "nickNameFreeChangeCount", 0);
                    m_salePurchased = GetInt(d, "salePurchased", 0);
                    m_todayDate = GetInt(d, "todayDate", 0);
                    // InitTutorialStep sets the step through the property, which marks the profile
                    // modified. SetModifiedFalse runs afterwards, so a freshly loaded profile is
                    // not sent back just because of that step.
                    InitTutorialStep();
                    SetModifiedFalse();
                    return true;
                }
                Debug.LogError("[UserDynamic] LoadFromServer Error!");
                return false;
            }
            NetworkManager.Inst.ResponseFail(ret);
        }
        return false;
    }
}
