/*
 * Holds the player's PVP state: the server-given Elo, play and win counts, three skill slot ids, a
 * nickname and how many grade-up rewards were claimed. Local changes made through the setters
 * raise a modified flag. Save and Load persist every value, and that flag, through
 * SecurityPlayerPrefs. SaveToServer sends the values only while the flag is set, and
 * LoadFromServer overwrites them from the server reply and clears the flag. SetCurrPlay records a
 * finished match and feeds progress logs and achievements in UserData, while the grade helpers
 * compare the reward count and the previous Elo with the current Elo grade from Const.
 */
using UnityEngine;
using System.Xml;

public class UserPVP {
    /// <summary>
    /// Member Variable
    /// </summary>
    int m_beforeEloNum;

    // Save Load용
    bool m_isModified;


    /// <summary>
    /// Also prefixes the modified-flag key, so Save and Load use UserPVP_Modified. Renaming this
    /// field changes that key, and the flag stored under the old key is no longer found.
    /// </summary>
    private string debugName = "UserPVP";

    // PVP
    private SecInt m_eloNumByServer = new SecInt(0);    // 서버에서 받아온 ELO
    private SecInt m_gradeRewardCount = new SecInt(0);  // 승급 보상 완료한 개수
    // --------------------------------------------

    private SecInt m_playCount = new SecInt(0);
    private SecInt m_winCount = new SecInt(0);
    /// <summary>
    /// Empty means no nickname yet; the nickName getter treats that as the cue to generate one.
    /// </summary>
    private string m_nickName = string.Empty;

    // 스킬 3개
    private SecInt[] m_skillId = new SecInt[3];

    /// <summary>
    /// Constructor & Initializer
    /// </summary>
    public UserPVP() {
        // Each of the three slots starts from Const.Inst.InitSkillId, so that array needs at least
        // three entries.
        for (int i = 0; i < 3; i++) {
            m_skillId[i] = new SecInt(Const.Inst.InitSkillId[i]);
        }
    }

    /// <summary>
    /// Property
    /// </summary>
    public int eloNum {
        // Unlike playCount and winCount, setting the Elo does not raise the modified flag, and
        // SaveToServer never sends it; its value comes from LoadFromServer.
        get { return m_eloNumByServer.Data; }
        set { m_eloNumByServer.Data = value; }
    }

    public int gradeRewardCount {
        get { return m_gradeRewardCount.Data; }
        set { m_gradeRewardCount.Data = value; }
    }

    public string nickName {
        get {
            // Reading this property can change state. When no nickname is stored and memberNo is
            // positive, it generates one from memberNo and marks the data modified so the new name
            // gets sent. With memberNo 0, the empty name is returned unchanged.
            if (m_nickName == string.Empty && UserData.Inst.memberNo > 0) {
                // NickName이 비어있으면 새로생성합니다.
                SetModified();
                m_nickName = Const.Inst.GetUserNickName(UserData.Inst.memberNo);            // MemberNo 기반으로 NickName을 새로 생성합니다.
            }
            return m_nickName;
        }
        set {
            SetModified();
            m_nickName = value;
        }
    }

    public int playCount {
        get { return m_playCount.Data; }
        set { 
            SetModified();
            m_playCount.Data = value;
        }
    }

    public int winCount {
        get { return m_winCount.Data; }
        set { 
            SetModified();
            m_winCount.Data = value;
        }
    }

    public int beforeEloNum {
        get { return m_beforeEloNum; }
        set { m_beforeEloNum = value; }
    }

    public bool isModified {
        get { return m_isModified; }
    }

    public void SetModifiedFalse() {
        m_isModified = false;
    }
    public void SetModified() {
        m_isModified = true;
    }


    public Const.EloGrade eloGrade {
        get { return GetEloGrade(); }
    }

    public bool IsGradeUpRewarded(int index) {
        // With a count of 2, indexes 0 and 1 count as rewarded and index 2 does not.
        if (m_gradeRewardCount.Data > index) return true;

        return false;
    }

    public void AddGradeRewardCount() {
        // Increments the count directly, without raising the modified flag.
        m_gradeRewardCount.Data++;
    }


    /// <summary>
    /// Save, Load
    /// </summary>
    public void Reset() {
        // Restores starting values but leaves the modified flag as it was.
        m_eloNumByServer.Data = 0;

        m_beforeEloNum = 0;
        m_playCount.Data = 0;
        m_winCount.Data = 0;
        m_gradeRewardCount.Data = 0;

        for (int i = 0; i < 3; i++) {
            m_skillId[i].Data = Const.Inst.InitSkillId[i];
        }

        m_nickName = string.Empty;
    }

    public void Save() {
        // Every field is stored, the modified flag included, so local changes not yet sent still
        // go to the server after a restart.
        SecurityPlayerPrefs.SetInt("PVP_EloNum", m_eloNumByServer.Data);
        SecurityPlayerPrefs.SetInt("PVP_BeforeEloNum", m_beforeEloNum);
        SecurityPlayerPrefs.SetInt("PVP_PlayCount", m_playCount.Data);
        SecurityPlayerPrefs.SetInt("PVP_WinCount", m_winCount.Data);
        SecurityPlayerPrefs.SetString("PVP_NickName", m_nickName);

        for (int i = 0; i < 3; i++) {
            // The {0:00} format gives keys ending in 00, 01 and 02, and Load must build them the
            // same way.
            SecurityPlayerPrefs.SetInt(string.Format("PVP_SkillSlot_SkillId{0:00}", i), m_skillId[i].Data);
        }
        SecurityPlayerPrefs.SetInt("PVP_gradeRewardCount", m_gradeRewardCount.Data);

        // Save, Load용 Flag 값 변경
        SecurityPlayerPrefs.SetInt(string.Format("{0}_Modified", debugName), (m_isModified ? 1 : 0));
    }

    public void Load() {
        m_playCount.Data = SecurityPlayerPrefs.GetInt("PVP_PlayCount", 0);
        m_winCount.Data = SecurityPlayerPrefs.GetInt("PVP_WinCount", 0);
        m_nickName = SecurityPlayerPrefs.GetString("PVP_NickName", string.Empty);
        m_eloNumByServer.Data = SecurityPlayerPrefs.GetInt("PVP_EloNum", 0);
        m_beforeEloNum = SecurityPlayerPrefs.GetInt("PVP_BeforeEloNum", 0);

        // Skill Slot
        for (int i = 0; i < 3; i++) {
            // A missing key falls back to the starting skill, and a stored value of 0 or below is
            // replaced by it too.
            m_skillId[i].Data = SecurityPlayerPrefs.GetInt(string.Format("PVP_SkillSlot_SkillId{0:00}", i), Const.Inst.InitSkillId[i]);
            if (m_skillId[i].Data <= 0) m_skillId[i].Data = Const.Inst.InitSkillId[i];
        }
        m_gradeRewardCount.Data = SecurityPlayerPrefs.GetInt("PVP_gradeRewardCount", 0);

        // Save, Load용 Flag 값 불러오기
        if (SecurityPlayerPrefs.GetInt(string.Format("{0}_Modified", debugName), 0) == 1)
            SetModified();
        else
            SetModifiedFalse();
    }

    public void Copy(UserPVP data) {
        m_eloNumByServer.Data = data.eloNum;
        m_beforeEloNum = data.beforeEloNum;
        m_playCount.Data = data.playCount;
        m_winCount.Data = data.winCount;
        // Reading data.nickName may generate a name on the source and flag it modified. isModified
        // is copied afterwards, so that flag carries over here as well.
        m_nickName = data.nickName;

        for (int i = 0; i < 3; i++) {
            m_skillId[i].Data = data.GetSkillSlot(i);
        }

        m_gradeRewardCount.Data = data.gradeRewardCount;

        m_isModified = data.isModified;
    }

    public void SaveToServer(Post message) {
        // Only a modified state sends the full field set; otherwise pvp 0 tells the server there
        // is nothing new. The flag is not cleared here and stays set until LoadFromServer
        // succeeds.
        if (m_isModified) {
            Debug.Log("[SaveToServer] UserPVP!!");
            message.AddField("pvp", 1);
            message.AddField("p_playCnt", m_playCount.Data);
            message.AddField("p_winCnt", m_winCount.Data);
            message.AddField("p_skillId_00", m_skillId[0].Data);
            message.AddField("p_skillId_01", m_skillId[1].Data);
            message.AddField("p_skillId_02", m_skillId[2].Data);
            message.AddField("p_nickName", m_nickName); // *** 닉네임은 기본 모든 유저에게 부여되도록 변경합니다.
            // A country code of none is sent as an empty string.
            message.AddField("p_country", GeoData.Inst.countryCode == "none" ? string.Empty : GeoData.Inst.countryCode);
        } else {
            message.AddField("pvp", 0);
        }

    }

    public bool LoadFromServer(XmlNode node) {
        if (node == null) {
            Debug.LogError("[UserPVP] LoadFromServer node = null");
            return false;
        }

        // Success needs a response element whose code is 0 and which has a data/pvp child. A
        // missing response or a non-zero code returns false without logging, while a missing pvp
        // node logs an error.
        XmlNode response = node.SelectSingleNode("response");
        if (response != null) {
            int ret = response.GetInnerValue("code").ToInt();
            if (ret == 0) {
                XmlNode pvpNode = response.SelectSingleNode("data/pvp");
                if (pvpNode != null) {
                    m_eloNumByServer.Data = pvpNode.GetAttrValue("eloNum").ToInt();
                    m_playCount.Data = pvpNode.GetAttrValue("playCnt").ToInt();
                    m_winCount.Data = pvpNode.GetAttrValue("winCnt").ToInt();
                    m_skillId[0].Data = pvpNode.GetAttrValue("skillId_00").ToInt();
                    m_skillId[1].Data = pvpNode.GetAttrValue("skillId_01").ToInt();
                    m_skillId[2].Data = pvpNode.GetAttrValue("skillId_02").ToInt();
                    m_gradeRewardCount.Data = pvpNode.GetAttrValue("gradeRewardCount").ToInt();

                    m_nickName = pvpNode.GetAttrValue("nickName");
                    // Setting the previous Elo to the fresh server Elo means IsShowGradeChange
                    // sees no movement until the Elo changes again.
                    m_beforeEloNum = m_eloNumByServer.Data;
                    SetModifiedFalse();
                    return true;
                }
                Debug.LogError("[UserPVP] LoadFromServer Error!");
                return false;
            }
        }
        return false;
    }


    public int GetSkillSlot(int index) {
        // Out-of-range indexes return -1 instead of throwing.
        if (index >= 0 && index < 3)
            return m_skillId[index].Data;

        return -1;
    }

    public void SetSkillSlot(int index, int skillId) {
        // The flag is raised before the range check, so an out-of-range index still marks the data
        // modified.
        SetModified();
        if (index >= 0 && index < 3)
            m_skillId[index].Data = skillId;
    }

    private Const.EloGrade GetEloGrade() {
        return Const.Inst.GetEloGrade(m_eloNumByServer.Data);
    }

    public void SetCurrPlay(bool win, GameSlotType.SlotType slotType) {
        // winCount and playCount are changed through their properties, so every recorded match
        // marks the data modified.
        if (win) {
            winCount++;
        }
        playCount++;

        // Progress
        if (playCount <= 5) {
            UserData.Inst.AddProgressLog(3 + playCount);            // _1 - _5
        } else if (playCount % 5 == 0) {
            UserData.Inst.AddProgressLog(playCount);                // _10, _15, _20, _25, _30...
        }

        // Skill Slot
        UpdateSkillSlot();

        // Achieve
        if (win) {
            // Only wins in FFA2, FFA4 or Team4 count toward achievements. Any other slot type is
            // logged as an error after the counts have already been updated.
            switch (slotType) {
                case GameSlotType.SlotType.FFA2:
                    UserData.Inst.AddAchievement(Const.AchievementType.PVPWinCountFFA2, (int)slotType);
                    break;
                case GameSlotType.SlotType.FFA4:
                    UserData.Inst.AddAchievement(Const.AchievementType.PVPWinCountFFA4, (int)slotType);
                    break;
                case GameSlotType.SlotType.Team4:
                    UserData.Inst.AddAchievement(Const.AchievementType.PVPWinCountTeam4, (int)slotType);
                    break;
                default:
                    Debug.LogError("[UserPVP] SetCurrPlay Invalid SlotType : " + slotType);
                    break;
            }
        }
    }

    public void UpdateSkillSlot() {
        for (int i = 0; i < 3; i++) {
            // Copies the current slot choices from UserData, which marks the data modified even
            // when nothing changed.
            SetSkillSlot(i, UserData.Inst.GetSkillSlot(i));
        }
    }

    public void SetResSave(XmlNode node) {
        XmlNode response = node.SelectSingleNode("response");
        if (response != null) {
            // An updateranking value of 1 marks the data modified again, so the next save sends
            // the PVP fields even without a local change.
            bool updatedRanking = response.GetInnerValue("updateranking").ToInt() == 1 ? true : false;            // 랭킹 갱신이 있는 경우 True

            if (updatedRanking) {
                SetModified(); // 갱신 일어나서 2개의 리스트 OUT DATE 됨.
            }
        }
    }


    public bool IsEnableGradeReward() {
        // Reads the Elo from UserData.Inst.pvp rather than this instance's field, then compares
        // the grade's enum value with the claimed reward count. With 1 claimed and a grade value
        // of 3, a reward is available.
        Const.EloGrade currEloGrade = Const.Inst.GetEloGrade(UserData.Inst.pvp.eloNum);

        // Grade 승급 보상 : 승급을 받은 적이 없다면, Error 아닐 경우 Grade 메시지 보여줌
        if (m_gradeRewardCount.Data < (int)currEloGrade) {
            return true;
        }
        return false;
    }


    public bool IsShowGradeChange() {
        Const.EloGrade currEloGrade = Const.Inst.GetEloGrade(UserData.Inst.pvp.eloNum);

        // Grade 승급 보상 : 승급을 받은 적이 없다면, Error 아닐 경우 Grade 메시지 보여줌
        if (m_gradeRewardCount.Data < (int)currEloGrade) {
            return true;
        }

        // Grade 강등 보상 : 승급은 아니어도 등급이 서버에서 내려온 데이터가 강등이었을 경우
        if (m_beforeEloNum == m_eloNumByServer.Data) {
            return false;
        }

        // 여긴 승급이건 강등이건 티어가 내려온 경우이다.
        Const.EloGrade beforeEloGrade = Const.Inst.GetEloGrade(UserData.Inst.pvp.beforeEloNum);
        // before가 Valid인데 현재 티어보다 높다는 뜻 : 승급
        // before가 Valid인데 현재 티어보다 낮다는 뜻 : 그런일이 없어야다.
        if (beforeEloGrade == currEloGrade) {
            return false;
        }

        return true;
    }
}
