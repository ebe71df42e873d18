/*
 * Defines the data a match starts from: one GameUserInfo per seat, bundled into a GameLoad. It
 * also defines event payloads that are queued and handled later, and a strategy hierarchy whose
 * virtual hooks the game stage calls. Load stores the GameLoad, and the PVP override builds the
 * block map creator, session and slots. InitBlockMap and GetBlockNextTurn then hand out block rows
 * turn by turn. AddGameEvent queues events that LateUpdate drains in order through
 * ProcessGameEvent. On a result, SetGameResultWin or SetGameResultLose fills the rank, Elo and
 * coin fields first, and ShowGameResultWin or ShowGameResultLose then shows them, so that order
 * matters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One seat of a match. A teamIdx of -1 marks the seat as empty (see isEmpty), which both the UI
/// sort and the Elo calculation rely on.
/// </summary>
public class GameUserInfo
{
    // Member Variable
    public int idx;

    public int nid = -1;
    public int teamIdx = -1;
    public bool isMySelf;
    public string nickName;
    public string countryCode = string.Empty;
    public int eloNum;
    /// <summary>
    /// skillId and skillLevel are parallel lists indexed by skill slot.
    /// GameStrategyPVPAI.WaitGameStart reads both up to SkillData.MaxSkillCount, so each must hold
    /// at least that many entries for AI seats.
    /// </summary>
    public List<int> skillId = new List<int>();
    public List<int> skillLevel = new List<int>();

    // EasyFriendList 때문에
    public string nickNameEloNum { get { return string.Format("{0}'{1}'", nickName, eloNum); } }

    // Constructor
    public GameUserInfo(int _idx)
    {
        idx = _idx;
        nid = -1; // 네트워크 id
        teamIdx = -1; // -1:팀참여하지않음, 0..
        isMySelf = false;
        nickName = "Empty";
        countryCode = "none";
        eloNum = 0; // weighted score

        // The default seat gets three skills, with ids 0, 1 and 2, each at level 1.
        for (int i = 0; i < 3; i++)
        {
            skillId.Add(i);
            skillLevel.Add(1);
        }
    }

    /// <summary>
    /// Field initializers run before this body, so the skill lists start empty here and receive
    /// exactly the given arrays' contents. A null array throws at its Length.
    /// </summary>
    public GameUserInfo(int _idx, int _nid, int _teamIdx, bool _isMySelf, string _nickName, string _countryCode, int _eloNum, int[] _skillId, int[] _skillLevel)
    {
        Debug.Log(string.Format("[UserInfo] --------------------------------------------------"));
        Debug.Log(string.Format("[UserInfo] '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}'", _idx, _nid, _teamIdx, _isMySelf, _nickName, _countryCode, _eloNum));

        idx = _idx;
        nid = _nid;
        teamIdx = _teamIdx;
        isMySelf = _isMySelf;
        nickName = _nickName;
        countryCode = _countryCode;
        eloNum = _eloNum;

        for (int i = 0; i < _skillId.Length; i++)
        {
            skillId.Add(_skillId[i]);
        }

        for (int i = 0; i < _skillLevel.Length; i++)
        {
            skillLevel.Add(_skillLevel[i]);
        }

        // Only an empty nickname is replaced by the lookup for nid. A null nickname fails this
        // equality check and stays null.
        if (nickName == string.Empty)
        {
            nickName = Const.Inst.GetUserNickName(nid);
        }

        // Normalises an empty country code to the same "none" that the default constructor uses.
        if (countryCode == string.Empty)
        {
            countryCode = "none";
        }
    }

    /// <summary>
    /// True for seats nobody occupies. Callers skip these when sorting, when averaging Elo and when
    /// assigning results.
    /// </summary>
    public bool isEmpty { get { return teamIdx == -1; } }

    /// <summary>
    /// Returns a new list rather than reordering the array. The local seat's team is written to the
    /// shared static m_sortTeamIdx before Sort runs, because the comparer reads it. If no seat is
    /// the local player, the value left by the previous call is used. Example: seats 0 (team 1), 1
    /// (self, team 0), 2 (team 1), 3 (empty) sort as 1, 0, 2, 3.
    /// </summary>
    public static List<GameUserInfo> GetSortedForMatchingUI(GameUserInfo[] gameUserInfo)
    {
        List<GameUserInfo> list = new List<GameUserInfo>();
        for (int i = 0; i < gameUserInfo.Length; i++)
        {
            if (gameUserInfo[i].isMySelf) m_sortTeamIdx = gameUserInfo[i].teamIdx;
            list.Add(gameUserInfo[i]);
        }
        list.Sort(SortByMySelfInfo);
        return list;
    }

    /// <summary>
    /// Static, so one value is shared by every call. It is only meaningful during the Sort that
    /// GetSortedForMatchingUI runs right after setting it.
    /// </summary>
    private static int m_sortTeamIdx = 0;
    private static int SortByMySelfInfo(GameUserInfo a, GameUserInfo b)
    {
        // 빈슬롯이 가장 뒤로
        if (a.isEmpty && !b.isEmpty) return +1;
        // Keeps occupied seats ahead of empty ones whichever argument is which, so the comparison
        // stays symmetric.
        if (!a.isEmpty && b.isEmpty) return -1;
        // 내 정보를 맨 앞으로
        if (a.isMySelf && !b.isMySelf) return -1;
        // Returning +1 when b is the local player puts b ahead of a, so with List.Sort this brings
        // the local player ahead of other occupied slots, and same-team slots are likewise placed
        // before other-team slots by the next rule.
        if (!a.isMySelf && b.isMySelf) return +1;
        // 내 정보 인덱스와 같은 팀이 바로 뒤로
        if (a.teamIdx == m_sortTeamIdx && b.teamIdx != m_sortTeamIdx) return -1;
        // Seats whose teams differ from the local team are not ordered among themselves by team;
        // they fall through to the idx tie-break.
        if (a.teamIdx != m_sortTeamIdx && b.teamIdx == m_sortTeamIdx) return +1;
        // 빈슬롯의 인덱스 순서대로
        if (a.idx > b.idx) return 1;
        // Final tie-break by seat index. For example, two other-team seats with idx 0 and 2 keep
        // the order 0, 2.
        if (a.idx < b.idx) return -1;

        // default
        return 0;
    }
}

/// <summary>
/// Everything Load needs for one match. The gameUserInfo array is stored by reference, and
/// GameStrategyPVP.Load indexes entries 0 to 3, so it expects at least four seats.
/// </summary>
public class GameLoad
{
    public GameMode mode;
    public int stageNum;
    public int slotIdxMySelf;
    public GameSlotType.SlotType slotType;
    public int sessionIdx;
    public GameUserInfo[] gameUserInfo;

    public GameLoad(GameMode _mode, int _stageNum, int _slotIdxMySelf, GameSlotType.SlotType _slotType, int _sessionIdx, GameUserInfo[] _gameUserInfo)
    {
        mode = _mode;
        stageNum = _stageNum;
        slotIdxMySelf = _slotIdxMySelf;
        slotType = _slotType;
        sessionIdx = _sessionIdx;
        gameUserInfo = _gameUserInfo;
    }
}

/// <summary>
/// Common base for every event payload, so GameEvent can carry any of them. A handler picks the
/// concrete type from GameEvent.type.
/// </summary>
public class GameEventParam
{
    public GameEventParam() { }
}

/// <summary>
/// Read-only payload describing a block at a grid position with its table row and two durations.
/// Its values are fixed at construction.
/// </summary>
public class GameEventBlockData : GameEventParam
{
    private int m_x;
    private int m_y;
    private CSVBlockInfo m_csv;
    private int m_initDuration;
    private int m_duration;

    public GameEventBlockData(int x, int y, CSVBlockInfo csv, int initDuration, int duration)
    {
        m_x = x;
        m_y = y;
        m_csv = csv;
        m_initDuration = initDuration;
        m_duration = duration;
    }

    public int x { get { return m_x; } }
    public int y { get { return m_y; } }
    public CSVBlockInfo csv { get { return m_csv; } }
    public int initDuration { get { return m_initDuration; } }
    public int duration { get { return m_duration; } }
}

public class GameEventBlockPos : GameEventParam
{
    private int m_x;
    private int m_y;

    public GameEventBlockPos(int x, int y)
    {
        m_x = x;
        m_y = y;
    }

    public int x { get { return m_x; } }
    public int y { get { return m_y; } }
}

/// <summary>
/// Generic sync payload whose four integer parameters default to 0. What each parameter means
/// depends on type.
/// </summary>
public class GameEventSync : GameEventParam
{
    public GameDataType type;
    public int param00;
    public int param01;
    public int param02;
    public int param03;

    public GameEventSync(GameDataType _type, int _param00 = 0, int _param01 = 0, int _param02 = 0, int _param03 = 0)
    {
        type = _type;
        param00 = _param00;
        param01 = _param01;
        param02 = _param02;
        param03 = _param03;
    }
}

/// <summary>
/// Adds a per-entry mirror flag list, which is null when the caller omits it.
/// </summary>
public class GameEventSyncComboAttack : GameEventSync
{
    public List<bool> isMirror;

    public GameEventSyncComboAttack(GameDataType _type, int _param00 = 0, int _param01 = 0, int _param02 = 0, int _param03 = 0, List<bool> _isMirror = null)
        : base(_type, _param00, _param01, _param02, _param03)
    {
        isMirror = _isMirror;
    }
}

/// <summary>
/// A queued event: a type plus its payload. The struct is copied by value, but param still refers
/// to the same payload object.
/// </summary>
public struct GameEvent
{
    public GameEventType type;
    public GameEventParam param;

    public GameEvent(GameEventType _type, GameEventParam _param)
    {
        type = _type;
        param = _param;
    }
}

/// <summary>
/// Base strategy with no-op or single-player defaults. Subclasses supply the block map creator and
/// override the hooks that the game stage calls.
/// </summary>
public class GameStrategy
{
    public enum Gamevent
    {
        None = -1,
        BlockCreate = 0,
        BlockDurationZero,
        BlockDestroy,
        SyncGameData,
    }

    protected GameLoad m_param;
    protected BlockMapCreator m_blockMapCreator;
    /// <summary>
    /// FIFO queue filled by AddGameEvent and drained once per LateUpdate.
    /// </summary>
    private List<GameEvent> m_eventList = new List<GameEvent>();

    /// <summary>
    /// Block rows in the order they are handed out. GetBlockCountInBlockMap reads columns 0 to 6 of
    /// each row, so rows need at least seven entries.
    /// </summary>
    protected List<BlockInfo[]> m_blockMap = new List<BlockInfo[]>();
    /// <summary>
    /// Index of the next row GetBlockNextTurn will return. A value of 0 means the first turn has
    /// not been served yet.
    /// </summary>
    protected int m_blockMapLineIdx;

    public GameStrategy()
    {
    }
    ////////////////////////////////////////////

    public int blockMapLineIdx { get { return m_blockMapLineIdx; } set { m_blockMapLineIdx = value; } }
    /// <summary>
    /// These forward to m_blockMapCreator, which the base class never creates. A subclass's Load
    /// must set it before any of them is read.
    /// </summary>
    public virtual int stageNum { get { return m_blockMapCreator.stageNum; } }
    public virtual int stageNo { get { return m_blockMapCreator.stageNo; } }
    public virtual int chapterNum { get { return m_blockMapCreator.chapterNum; } }
    public virtual bool isFixedTable { get { return m_blockMapCreator.isFixedTable; } }
    public virtual int leftTurn { get { return m_blockMapCreator.leftTurn; } }
    public virtual bool isPVPStage { get { return false; } }
    public virtual bool isReconnectingSession { get { return false; } }

    /// <summary>
    /// Valid only after Load has stored m_param.
    /// </summary>
    public GameUserInfo[] gameUserInfo { get { return m_param.gameUserInfo; } }

    public virtual void Load(GameLoad param)
    {
        m_param = param;
    }

    /// <summary>
    /// Calls the virtual Load again with the stored parameters, so subclass work also reruns. In
    /// PVP that means the creator Init, session, slots and stage change.
    /// </summary>
    public virtual void Reload()
    {
        Load(m_param);
    }

    public virtual void CheckTimeNoSleep(GameStage.Status status)
    {
    }

    public virtual void WaitGameStart()
    {
    }

    public virtual void LateUpdate()
    {
        // Queued events are handled here, once per frame, after other updates.
        UpdateGameEvent();
    }

    public virtual void UpdatePlay()
    {
    }

    public virtual bool CheckGameEndWinMySelf()
    {
        return false;
    }

    /// <summary>
    /// The local player has lost when its slot's block list reports game over. No other condition
    /// is checked.
    /// </summary>
    public bool CheckGameEndLoseMySelf()
    {
        if (GameStage.Inst.gameSlotMySelf.blockList.IsGameOver())
        {
            return true;
        }

        return false;
    }

    public virtual void SetGameResultWin()
    {
    }

    public virtual void SetGameResultLose()
    {
    }

    public void StartGame()
    {
        GameStage.Inst.StartGame();
    }

    public virtual void InitBlockMap()
    {
    }

    /// <summary>
    /// Counts across every row in m_blockMap, including rows already handed out, because the loop
    /// starts at 0 rather than m_blockMapLineIdx. Which blocks count is decided by
    /// Const.IsEnableBoxCount.
    /// </summary>
    public int GetBlockCountInBlockMap()
    {
        int ret = 0;
        for (int blockMapIdx = 0; blockMapIdx < m_blockMap.Count; blockMapIdx++)
        {
            for (int x = 0; x < 7; x++)
            {
                var bi = m_blockMap[blockMapIdx][x];
                if (Const.Inst.IsEnableBoxCount(bi.csvBlockInfo, bi.block))
                {
                    ret++;
                }
            }
        }
        return ret;
    }

    public virtual int GetBlockNextTurn(out List<BlockInfo[]> list)
    {
        list = new List<BlockInfo[]>();

        // The creator is told whether this is the first turn, i.e. m_blockMapLineIdx is still 0.
        int createSize = m_blockMapCreator.GetBlockNextTurnLineCount(m_blockMapLineIdx == 0);
        for (int i = 0; i < createSize; i++)
        {
            if (m_blockMapLineIdx < m_blockMap.Count)
            {
                list.Add(m_blockMap[m_blockMapLineIdx]);
                m_blockMapLineIdx++;
            }
            else
            {
                // Stops early when rows run out. The return value is still the requested
                // createSize, so list.Count can be smaller. Example: createSize 2 with five rows
                // and index 4 gives one row, index 5, and returns 2.
                break;
            }
        }

        return createSize;
    }

    public int GetInitBallCount()
    {
        return m_blockMapCreator.GetInitBallCount();
    }

    public int GetInitDuration()
    {
        return m_blockMapCreator.GetInitDuration();
    }

    public virtual bool IsLeftBlockEmpty()
    {
        return false;
    }

    public virtual int GetLeftBlockCount()
    {
        return 0;
    }

    public virtual bool IsBlockMapEnd()
    {
        return false;
    }

    /// <summary>
    /// 해당 스테이지에서 획득할 수 있는 별의 갯수를 반환
    /// 1 스테이지의 넘버는 101, 1-2 스테이지의 넘버는 102 스테이지...
    /// 즉, 1챕터 3스테이지의 스테이지 넘버는 103
    /// 5챕터 3스테이지의 스테이지 넘버는 503
    /// 
    /// 스타 획득 조건이 만약 8000점, 15000점, 36000점 이라고 가정하고 실달성 점수 10999 점이 들어오면
    /// 별 1개를 획득하게 되어 gameStarCount 에 1을 리턴 시켜줌
    /// </summary>
    public int GetGameStarCount(int gamePoint)
    {
        return m_blockMapCreator.GetGameStarCount(gamePoint);
    }

    public virtual void GotoLobby(LobbyStage.Page page = LobbyStage.Page.None, bool showInterstitial = false)
    {
    }

    public virtual void SetGameLose(int slotIdx)
    {
    }

    public void AddGameEvent(GameEvent gameEvent)
    {
        m_eventList.Add(gameEvent);
    }

    /// <summary>
    /// The count is taken once, so events added while processing wait until the next frame. The
    /// Count &gt; 0 check ends the loop if the list shrinks meanwhile.
    /// </summary>
    private void UpdateGameEvent()
    {
        if (m_eventList.Count == 0) return;

        int count = m_eventList.Count;
        for (int i = 0; i < count && m_eventList.Count > 0; i++)
        {
            // The head is processed before it is removed.
            ProcessGameEvent(m_eventList[0]);
            m_eventList.RemoveAt(0);
        }
    }

    protected virtual void ProcessGameEvent(GameEvent gameEvent)
    {
    }

    public void InitSpecialStage(out bool isBlackOut, out bool isComboAttack)
    {
        m_blockMapCreator.InitSpecialStage(out isBlackOut, out isComboAttack);
    }

    public void SetGameResult()
    {
        // 중복으로 호출되는 것을 방지
        if (GameStage.Inst.status == GameStage.Status.ShowGameResultMySelf) return;

        // Moving into ShowGameResultMySelf is what makes the guard above skip repeat calls.
        GameStage.Inst.SetStatus(GameStage.Status.ShowGameResultMySelf);
    }

    public virtual int GetPlayingCount()
    {
        // The base strategy only ever counts the local player.
        return 1; // 자신도 포함
    }

    public virtual int GetPlayLoseRankGameSlotMySelf()
    {
        return 1;
    }

    public virtual int GetResultLoseRankGameSlotMySelf()
    {
        return 1;
    }

    public virtual void ShowGameResultWin()
    {
    }

    public virtual void ShowGameResultLose()
    {
    }
}

// 난투, PVP
public class GameStrategyPVP : GameStrategy
{
    /// <summary>
    /// Result values shown in the popup. SetGameResultWin or SetGameResultLose must fill them
    /// before ShowGameResultWin or ShowGameResultLose reads them.
    /// </summary>
    private int m_resultRank;
    private int m_resultFromEloNum;
    private int m_resultToEloNum;
    private int m_resultFromCoin;
    private int m_resultToCoin;

    public override bool isPVPStage { get { return true; } }

    public override void Load(GameLoad param)
    {
        // Stores m_param first, because the calls below and InitSlotType read it through the base
        // fields.
        base.Load(param);

        // The creator is made once and reused on Reload. Init below resets it for the current slot
        // type and stage each time.
        if (m_blockMapCreator == null)
        {
            m_blockMapCreator = new BlockMapCreatorPVP();
        }
        m_blockMapCreator.Init(param.slotType, param.stageNum);

        // InitSession is virtual; GameStrategyPVPAI uses it to record the slot type and reset the
        // session.
        InitSession(param.sessionIdx, param.slotIdxMySelf, param.slotType);
        GameStage.Inst.InitGameSlot(param.slotType, param.slotIdxMySelf, param.gameUserInfo);
        // Copies nicknames into exactly four slots, so both gameSlots and gameUserInfo need four
        // entries.
        for (int i = 0; i < 4; i++)
        {
            GameStage.Inst.gameSlots[i].id = param.gameUserInfo[i].nickName;
        }

        // If a matching popup is open, it is told the match is ready. Only when neither popup is
        // active does this switch straight to the game stage.
        if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching))
        {
            PVPMatchingPopup popup = (PVPMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpMatching);
            popup.SetMatchingOk();
        }
        else if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpFriendlyMatching))
        {
            PVPFriendlyMatchingPopup popup = (PVPFriendlyMatchingPopup)PopupManager.Inst.GetPopup(PopupManager.PopupType.PvpFriendlyMatching);
            popup.SetStep(PVPFriendlyMatchingPopup.Step.MatchOk);
        }
        else
        {
            StageManager.Inst.ChangeStage(StageManager.StageType.Game);
        }

        InitSlotType(param.slotType);
    }

    /// <summary>
    /// Picks the reward key for the slot type and offsets it by rank - 1. Rank 1 reads the
    /// first-reward key, rank 2 the key after it, and so on, so the keys of each table must be
    /// consecutive. FFA1 and FFA2 share one table, and any other slot type gives 0 coins.
    /// </summary>
    private int GetAddCoinByGameResult(int resultRank)
    {
        int addCoin = 0;
        switch (m_param.slotType)
        {
            case GameSlotType.SlotType.FFA1:
                addCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpFfa12FirstRewardCoin + (resultRank - 1));
                break;
            case GameSlotType.SlotType.FFA2:
                addCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpFfa12FirstRewardCoin + (resultRank - 1));
                break;
            case GameSlotType.SlotType.FFA3:
                addCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpFfa3FirstRewardCoin + (resultRank - 1));
                break;
            case GameSlotType.SlotType.FFA4:
                addCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpFfa4FirstRewardCoin + (resultRank - 1));
                break;
            case GameSlotType.SlotType.Team4:
                addCoin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.PvpTeam4RewardCoin + (resultRank - 1));
                break;
            default:
                break;
        }

        return addCoin;
    }

    /// <summary>
    /// Elo change for the local player. It compares the local team's average Elo with the average
    /// of every other occupied seat. The expected score is EA = 1 / (1 + 10^((other - mine) /
    /// 400)), and the change is 52 × (actual - EA), truncated toward zero. Example: both averages
    /// 1500 give EA 0.5. FFA4 rank 2 (actual 0.6) gives 52 × 0.1 = 5.2, so 5. Rank 4 gives -26.
    /// </summary>
    public static int GetAddEloNumByGameResult(GameSlotType.SlotType slotType, GameUserInfo[] gameUserInfo, int resultRank)
    {
        #region 계산
        // (M2-M1), S, EA, EB, EloNum

        // -------------------------------------------------
        // 1. 팀과 나의 선택                
        // Team1 : 5588
        // Team2 : 5600
        // SelectMy : 0    
        // ------------------------------------------------- 

        int mySelectTeam = -1; // 0-3
        // scoreTeam1 is the local team's average and scoreTeam2 the average of everyone else. A
        // side with no occupied seats keeps 0.
        double scoreTeam1 = 0;
        double scoreTeam2 = 0;
        // If no seat is marked as the local player, this stays 0, so team 0 is treated as the
        // local team.
        int mySelectTeamIdx = 0;
        for (int i = 0; i < gameUserInfo.Length; i++)
        {
            if (gameUserInfo[i].isMySelf)
            {
                mySelectTeamIdx = gameUserInfo[i].teamIdx;
                // The seat index is only used in the log line below.
                mySelectTeam = i;
                break;
            }
        }

        int mySelectTeamScore = 0;
        int mySelectTeamCnt = 0;

        int otherTeamScore = 0;
        int otherTeamCnt = 0;

        for (int i = 0; i < gameUserInfo.Length; i++)
        {
            // Empty seats (teamIdx -1) add nothing to either average.
            if (gameUserInfo[i].isEmpty) continue;

            if (gameUserInfo[i].teamIdx == mySelectTeamIdx)
            {
                mySelectTeamScore += gameUserInfo[i].eloNum;
                mySelectTeamCnt++;
            }
            else
            {
                otherTeamScore += gameUserInfo[i].eloNum;
                otherTeamCnt++;
            }
        }

        if (mySelectTeamCnt > 0) scoreTeam1 = 1.0 * mySelectTeamScore / mySelectTeamCnt;
        if (otherTeamCnt > 0) scoreTeam2 = 1.0 * otherTeamScore / otherTeamCnt;
        #endregion
        // -------------------------------------------------
        // 2. 선택한 팀에 eloNum 평균값을 구한다.
        // Team1 : 5588 -> 1
        // Team2 : 5600 -> 2
        // ------------------------------------------------- 

        // -------------------------------------------------
        // 3. 게임결과
        // -------------------------------------------------
        double S = 52;
        // Actual score by rank. Slot types not listed below keep 0, as if the player had lost.
        double endgame = 0.0;

        switch (slotType)
        {

            case GameSlotType.SlotType.FFA1:
            case GameSlotType.SlotType.FFA2:
                if (resultRank == 1) endgame = 1;
                else endgame = 0;
                break;
            case GameSlotType.SlotType.FFA3:
                if (resultRank == 1) endgame = 1;
                else if (resultRank == 2) endgame = 0.5;
                else endgame = 0;
                break;
            case GameSlotType.SlotType.FFA4:
                if (resultRank == 1) endgame = 1;
                else if (resultRank == 2) endgame = 0.6;
                else if (resultRank == 3) endgame = 0.3;
                else endgame = 0;
                break;
            case GameSlotType.SlotType.Team4:
                if (resultRank == 1) endgame = 1;
                else endgame = 0;
                break;
        }

        // -------------------------------------------------
        // 5 ELO 계산
        // -------------------------------------------------
        double EA = 1 / (1 + System.Math.Pow(10.0, (scoreTeam2 - scoreTeam1) / 400.0));
        // The int cast truncates toward zero, so 5.2 becomes 5 and -5.2 becomes -5.
        int EloNum = (int)(S * (endgame - EA));

        Debug.Log(string.Format("{0}\t{1}\t{2:f4}\t{3:f4}\t{4:f4}\t{5}", mySelectTeam, endgame, scoreTeam1, scoreTeam2, EA, EloNum));

        return EloNum;
    }

    // 승리
    public override void SetGameResultWin()
    {
        base.SetGameResultWin();

        // A win is always rank 1; that rank selects the coin reward and is passed to the quests.
        m_resultRank = 1;

        // Defaults make the popup show no change. Only the ranked branch below overwrites them
        // with the slot's values.
        m_resultFromEloNum = UserData.Inst.eloNum;
        m_resultToEloNum = UserData.Inst.eloNum;
        m_resultFromCoin = UserData.Inst.coin;
        m_resultToCoin = UserData.Inst.coin;

        // Tutorial matches pay rank-based coins immediately and skip quests and Elo.
        if (UserData.Inst.dynamic.isTutorial)
        {
            // 튜토리얼 이므로 ELO계산은 X
            // 코인 좀만 줌
            int addCoin = GetAddCoinByGameResult(m_resultRank);
            m_resultToCoin += addCoin;
            UserData.Inst.UpdateCoin(addCoin, Const.LogCoin.GetPVPModeReward);

            // 저장포인트
            UserData.Inst.Save();
        }
        else
        {
            AddPlayQuest(true);
            // Only ranked modes copy results from the local slot. A friendly match keeps the
            // unchanged defaults above.
            bool resultSendOk = m_param.mode == GameMode.PVPUser || m_param.mode == GameMode.PVPUserAI;
            if (resultSendOk)
            {
                m_resultFromEloNum = GameStage.Inst.gameSlotMySelf.gameResultFromEloNum;
                m_resultToEloNum = GameStage.Inst.gameSlotMySelf.gameResultToEloNum;
                m_resultFromCoin = GameStage.Inst.gameSlotMySelf.gameResultFromCoin;
                m_resultToCoin = GameStage.Inst.gameSlotMySelf.gameResultToCoin;

                UserData.Inst.pvp.SetCurrPlay(true, m_param.slotType);

                // 저장포인트
                UserData.Inst.Save();

                LobbyStage.Inst.showRatingPopup = true;
            }
        }

        // Runs whether or not the match was a tutorial. Bit value 1 of tutorialReward decides
        // whether GamePlay01 moves to LobbyRewardOk_NoticeMoveSkill or to LobbyRewardWait01.
        if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay01)
        {
            UserData.Inst.AddProgressLog(0);
            if ((UserData.Inst.dynamic.tutorialReward & 1) > 0)
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardOk_NoticeMoveSkill;
            }
            else
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardWait01;
            }
            LobbyStage.Inst.UpdateTutorialStep();
        }
        else if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay02)
        {
            UserData.Inst.AddProgressLog(2);
            // Same pattern for the second tutorial match, using bit value 2; a set bit moves to
            // Complete, otherwise to LobbyRewardWait02.
            if ((UserData.Inst.dynamic.tutorialReward & 2) > 0)
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.Complete;
            }
            else
            {
                UserData.Inst.dynamic.tutorialStep = Const.TutorialStep.LobbyRewardWait02;
            }
            LobbyStage.Inst.UpdateTutorialStep();
        }

        GameStage.Inst.PlayGameResultWinAni();
    }

    /// <summary>
    /// The daily quests of a finished match: a friendly match counts as played with a friend; a
    /// ranked one (where SetCurrPlay counts it) as played, by its slot type and rank, and as a win
    /// or, on a loss, the end of the win run.
    /// </summary>
    private void AddPlayQuest(bool win)
    {
        // Friendly matches count only toward the with-friend quest and then return at the mode
        // check below.
        if (m_param.mode == GameMode.PVPUserFriendly)
        {
            UserData.Inst.AddQuest(Const.QuestType.PVPPlayWithFriend, 1);
        }
        if (m_param.mode != GameMode.PVPUser && m_param.mode != GameMode.PVPUserAI) return;

        // Reads m_resultRank, so callers must set it first; both SetGameResult methods do so
        // before calling here.
        UserData.Inst.AddQuest(Const.QuestType.PVPPlay, 1, (int)m_param.slotType, 0, m_resultRank);
        UserData.Inst.AddQuest(Const.QuestType.PVPPlayResult, 1, (int)m_param.slotType, m_resultRank);
        // A loss still reports this quest, with 0 instead of 1.
        UserData.Inst.AddQuest(Const.QuestType.PVPPlayWin, win ? 1 : 0, (int)m_param.slotType);
    }

    /// <summary>
    /// Shutter first, then the popup built from the fields SetGameResultWin filled. The popup's
    /// callback decides whether to replay or leave.
    /// </summary>
    public override void ShowGameResultWin()
    {
        SetGameCloseShutterWin(1);
        PopupManager.Inst.AddPopup(new PVPGameResultParam(PopupManager.PopupType.PvpGameWin, m_param.slotType, m_resultRank, m_resultFromEloNum, m_resultToEloNum, m_resultFromCoin, m_resultToCoin, OnCallbackPvpGameEndPopup), false);
        SoundManager.Inst.PlaySfx(Const.SoundType.PVPResultWin);
    }

    public override void ShowGameResultLose()
    {
        // The shutter uses the in-play rank, while the popup below shows m_resultRank. The two can
        // differ; in Team4, for example, the result rank is always 2.
        int rank = GetPlayLoseRankGameSlotMySelf();
        SetGameCloseShutterLose(rank);
        PopupManager.Inst.AddPopup(new PVPGameResultParam(PopupManager.PopupType.PvpGameLose, m_param.slotType, m_resultRank, m_resultFromEloNum, m_resultToEloNum, m_resultFromCoin, m_resultToCoin, OnCallbackPvpGameEndPopup), false);
        SoundManager.Inst.PlaySfx(Const.SoundType.PVPResultLose);
    }

    // 패배
    public override void SetGameResultLose()
    {
        base.SetGameResultLose();

        // The result rank must be known before the coin reward and quests below use it.
        m_resultRank = GetResultLoseRankGameSlotMySelf();

        m_resultFromEloNum = UserData.Inst.eloNum;
        m_resultToEloNum = UserData.Inst.eloNum;
        m_resultFromCoin = UserData.Inst.coin;
        m_resultToCoin = UserData.Inst.coin;

        if (UserData.Inst.dynamic.isTutorial)
        {
            // 튜토리얼 이므로 ELO계산은 X
            // 코인 좀만 줌
            int addCoin = GetAddCoinByGameResult(m_resultRank);
            m_resultToCoin += addCoin;
            UserData.Inst.UpdateCoin(addCoin, Const.LogCoin.GetPVPModeReward);

            // 저장포인트
            UserData.Inst.Save();
        }
        else
        {
            AddPlayQuest(false);
            bool resultSendOk = m_param.mode == GameMode.PVPUser || m_param.mode == GameMode.PVPUserAI;
            if (resultSendOk)
            {
                m_resultFromEloNum = GameStage.Inst.gameSlotMySelf.gameResultFromEloNum;
                m_resultToEloNum = GameStage.Inst.gameSlotMySelf.gameResultToEloNum;
                m_resultFromCoin = GameStage.Inst.gameSlotMySelf.gameResultFromCoin;
                m_resultToCoin = GameStage.Inst.gameSlotMySelf.gameResultToCoin;

                // Records the loss for the slot type, as SetGameResultWin does with true.
                UserData.Inst.pvp.SetCurrPlay(false, m_param.slotType);

                // 저장포인트
                UserData.Inst.Save();
            }
        }

        // 약간 여유를둔다.
        GameStage.Inst.gameSlotMySelf.StartCoroutine(CoShowGameResultLose());
    }

    /// <summary>
    /// Polls once per frame until no occupied slot is still playing its lose UI, then waits 0.5 s
    /// before showing the result. It runs on the local slot's MonoBehaviour, so it stops if that
    /// object is disabled or destroyed.
    /// </summary>
    private IEnumerator CoShowGameResultLose()
    {
        while (true)
        {
            bool isPlayingLoseUI = false;
            for (int i = 0; i < 4; i++)
            {
                if (GameStage.Inst.gameSlots[i].state == GameSlot.State.Empty) continue;
                if (GameStage.Inst.gameSlots[i].IsPlayingLoseUI())
                {
                    isPlayingLoseUI = true;
                    break;
                }
            }
            if (!isPlayingLoseUI) break;
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // In the tutorial, a lose popup comes first, and its callback then opens the same result
        // popup.
        if (UserData.Inst.dynamic.isTutorial)
        {
            PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.TutorialGameLose, OnCallbackTutorialGameLosePopup), false);
        }
        else
        {
            ShowGameResultLose();
        }
    }


    private void OnCallbackTutorialGameLosePopup(int ret)
    {
        ShowGameResultLose();
    }

    private static void OnCallbackPvpGameEndPopup(int ret)
    {
        // A return value of 1 replays the match; any other value goes back to the lobby through
        // the current strategy.
        if (ret == 1)
        {
            GameStage.Inst.Replay();
        }
        else
        {
            GameStage.Inst.gameStrategy.GotoLobby();
        }
    }

    public override void InitBlockMap()
    {
        // Clears the rows and resets the index before Init, so the map restarts from its first
        // row.
        m_blockMap.Clear();
        m_blockMapLineIdx = 0;
        m_blockMapCreator.Init(m_param.slotType, m_param.stageNum);
        m_blockMapCreator.AddBlockMap(m_blockMap);
    }

    public override int GetBlockNextTurn(out List<BlockInfo[]> list)
    {
        // Refills only once every row has been consumed. A request that straddles the end of the
        // current rows gets just the remaining rows this turn.
        if (m_blockMapLineIdx >= m_blockMap.Count)
        {
            m_blockMapCreator.AddBlockMap(m_blockMap);
        }

        return base.GetBlockNextTurn(out list);
    }

    /// <summary>
    /// PVP reports the map as always at its end.
    /// </summary>
    public override bool IsBlockMapEnd() { return true; }

    public override void GotoLobby(LobbyStage.Page page = LobbyStage.Page.None, bool showInterstitial = false)
    {
        base.GotoLobby(page, showInterstitial);

        // A page of None is replaced by the tutorial page during the tutorial, and by the PVP page
        // otherwise.
        if (page == LobbyStage.Page.None)
        {
            page = (UserData.Inst.dynamic.isTutorial) ? LobbyStage.Page.Tutorial : LobbyStage.Page.PVP;
        }
        LobbyStage.Inst.showPage = page;
        GameStage.Inst.GotoLobby(showInterstitial);
    }

    // ------------------------------------------
    protected virtual void InitSlotType(GameSlotType.SlotType slotType)
    {
    }

    protected virtual void InitSession(int sessionIdx, int slotIdxMySelf, GameSlotType.SlotType slotType)
    {
    }

    public override void CheckTimeNoSleep(GameStage.Status status)
    {
        // On the local result screen, calls SetTimeNoSpeed with false and 60 seconds; every other
        // status keeps the device awake.
        if (status == GameStage.Status.ShowGameResultMySelf)
        {
            SystemManager.Inst.SetTimeNoSpeed(false, 60f);
        }
        else
        {
            SystemManager.Inst.SetNoSleep(true);
        }
    }

    /// <summary>
    /// Counts every non-null slot that is still playing, including the local player.
    /// </summary>
    public override int GetPlayingCount()
    {
        int count = 0;
        for (int i = 0; i < GameStage.Inst.gameSlots.Length; i++)
        {
            GameSlot gameSlot = GameStage.Inst.gameSlots[i];
            if (gameSlot == null) continue;
            if (gameSlot.isPlaying)
            {
                count++;
            }
        }
        return count;
    }

    public override int GetPlayLoseRankGameSlotMySelf()
    {
        // A rank from the server takes precedence. Otherwise the rank is one behind the other
        // slots still playing.
        if (GameStage.Inst.gameSlotMySelf.gamePlayRankByServer > 0)
        {
            return GameStage.Inst.gameSlotMySelf.gamePlayRankByServer;
        }

        // Example: the local player is out while two others still play, so the rank is 1 + 2 = 3.
        int rank = 1;
        for (int i = 0; i < 4; i++)
        {
            if (GameStage.Inst.gameSlots[i].isMySelf) continue;
            if (GameStage.Inst.gameSlots[i].isPlaying)
            {
                rank += 1;
            }
        }
        return rank;
    }

    public override int GetResultLoseRankGameSlotMySelf()
    {
        // In Team4, a loss means the losing team, so the result rank is fixed at 2 before any
        // server rank is read.
        if (m_param.slotType == GameSlotType.SlotType.Team4)
        {
            return 2;
        }

        // Without a positive server rank, falls back to the same count used for the in-play rank.
        if (GameStage.Inst.gameSlotMySelf.gameResultRankByServer > 0)
        {
            return GameStage.Inst.gameSlotMySelf.gameResultRankByServer;
        }

        int rank = 1;
        for (int i = 0; i < 4; i++)
        {
            if (GameStage.Inst.gameSlots[i].isMySelf) continue;
            if (GameStage.Inst.gameSlots[i].isPlaying)
            {
                rank += 1;
            }
        }
        return rank;
    }

    private void SetGameCloseShutterWin(int rank)
    {
        GameStage.Inst.gameSlotMySelf.SetShowGameOver(false, true);
        // While any slot is still playing, only the local slot's view changes; the shared shutters
        // wait.
        if (GameStage.Inst.IsExistPlayingSlot()) return;
        SetGameCloseShutterGameSlotWinLose();
    }

    private void SetGameCloseShutterLose(int rank)
    {
        GameStage.Inst.gameSlotMySelf.SetShowGameOver(false, true);
        if (GameStage.Inst.IsExistPlayingSlot()) return;
        SetGameCloseShutterGameSlotWinLose();
    }

    /// <summary>
    /// Once play is over everywhere, occupied Win and Lose slots get their shutter; slots in other
    /// states are left unchanged.
    /// </summary>
    private void SetGameCloseShutterGameSlotWinLose()
    {
        for (int i = 0; i < 4; i++)
        {
            GameSlot gameSlot = GameStage.Inst.gameSlots[i];
            if (gameSlot.state == GameSlot.State.Empty) continue;

            if (gameSlot.state == GameSlot.State.Win)
            {
                gameSlot.SetShowShutter(GameCloseShutter.ShutterState.Win, 0);
            }
            else if (gameSlot.state == GameSlot.State.Lose)
            {
                gameSlot.SetShowShutter(GameCloseShutter.ShutterState.Lose, 0);
            }
        }
    }
}

// 복기, 난투, PVP
public class GameStrategyPVPAI : GameStrategyPVP
{
    /// <summary>
    /// Ensures the disconnect exit starts once per load. Load resets it.
    /// </summary>
    private bool m_updateDisconnect;

    /// <summary>
    /// Recorded by InitSession so CheckGameSlotWinAtAI can give Team4 losers result rank 2.
    /// </summary>
    private GameSlotType.SlotType m_slotType = GameSlotType.SlotType.None;

    public override void Load(GameLoad param)
    {
        // base.Load calls the overridden InitSession, so m_slotType is already set when this line
        // returns.
        base.Load(param);

        m_updateDisconnect = false;
    }

    public override void WaitGameStart()
    {
        // Stays 0, so slot 0 only gets its team set, while occupied slots 1 to 3 also get balls,
        // skills and Ready state.
        int realGameStartNum = 0;
        for (int i = 0; i < 4; i++)
        {
            GameSlot gameSlot = GameStage.Inst.gameSlots[i];
            if (gameSlot.state != GameSlot.State.Empty)
            {
                gameSlot.InitTeam(GameStage.Inst.gameStrategy.gameUserInfo[i].teamIdx);

                if (realGameStartNum == i) continue;

                if (Content.isShowAIBall)
                {
                    gameSlot.InitBallInfo(1);
                    // Both branches give each of these slots one ball entry and the same starting
                    // ball count.
                    gameSlot.InitUserBall(1, GetInitBallCount());
                }
                else
                {
                    gameSlot.InitBallInfo(1);
                    gameSlot.InitUserBall(1, GetInitBallCount());
                }

                // Slots past the skip are cast to GameSlotOther, so they must be that type or the
                // cast throws.
                GameSlotOther gameSlotOther = (GameSlotOther)gameSlot;
                SkillData[] skillData = new SkillData[SkillData.MaxSkillCount];
                bool[] isEnabled = new bool[SkillData.MaxSkillCount];
                for (int skillIdx = 0; skillIdx < skillData.Length; skillIdx++)
                {
                    skillData[skillIdx] = new SkillData();
                    // Reads the seat's skill lists up to SkillData.MaxSkillCount, with each skill
                    // enabled.
                    skillData[skillIdx].Init(gameUserInfo[i].skillId[skillIdx], 0, gameUserInfo[i].skillLevel[skillIdx]);
                    isEnabled[skillIdx] = true;
                }
                gameSlotOther.InitSkillInfo(skillData, isEnabled);
                gameSlot.SetState(GameSlot.State.Ready, 0);
            }
        }

        // Starts the game once every occupied slot is set up.
        StartGame();
    }

    public override void SetGameLose(int slotIdx)
    {
        base.SetGameLose(slotIdx);

        // The player is out: the lose UI and its exit show while the others may still play.
        if (slotIdx == GameStage.Inst.gameSlotMySelf.slotIdx)
        {
            GameStage.Inst.gameSlotMySelf.m_gameSlotUI.ShowGameCloseShutterAndGameOver(GetPlayLoseRankGameSlotMySelf());
        }

        // In PVPUserAI mode the server is told which slot lost.
        if (GameStage.Inst.gameMode == GameMode.PVPUserAI)
        {
            GameServerManager.Inst.SendAISessionLose(slotIdx);
        }

        CheckGameSlotWinAtAI();
    }

    /// <summary>
    /// The match ends when every slot still playing shares one team. Meeting a second team among
    /// playing slots returns at once. Here myTeamIdx holds the surviving team, not necessarily the
    /// local one.
    /// </summary>
    private void CheckGameSlotWinAtAI()
    {
        int myTeamIdx = -1;
        for (int i = 0; i < GameStage.Inst.gameSlots.Length; i++)
        {
            GameSlot gameSlot = GameStage.Inst.gameSlots[i];
            if (gameSlot == null) continue;
            if (gameSlot.isPlaying)
            {
                // The first playing slot fixes the team. If none is playing, myTeamIdx stays -1,
                // and only a slot with team -1 could take the win branch below.
                if (myTeamIdx == -1)
                {
                    myTeamIdx = gameSlot.teamIdx;
                }
                else if (myTeamIdx != gameSlot.teamIdx)
                {
                    return;
                }
            }
        }

        for (int i = 0; i < GameStage.Inst.gameSlots.Length; i++)
        {
            GameSlot gameSlot = GameStage.Inst.gameSlots[i];
            if (gameSlot == null) continue;
            if (gameSlot.state == GameSlot.State.Empty) continue;

            // The local player's current Elo and coins are written as both before and after values
            // for every slot, so no change is shown.
            int fromElo = UserData.Inst.eloNum;
            int fromCoin = UserData.Inst.coin;
            if (myTeamIdx == gameSlot.teamIdx)
            {
                // Winners use the server's play rank, or 1 when the server gave 0.
                gameSlot.SetState(GameSlot.State.Win, gameSlot.gamePlayRankByServer == 0 ? 1 : gameSlot.gamePlayRankByServer);
                gameSlot.SetGameResult(1, fromElo, fromElo, fromCoin, fromCoin);
            }
            else
            {
                gameSlot.SetState(GameSlot.State.Lose, gameSlot.gamePlayRankByServer);
                // Losers keep the server's play rank for state, but their result rank is fixed at
                // 2 in Team4.
                gameSlot.SetGameResult((m_slotType == GameSlotType.SlotType.Team4) ? 2 : gameSlot.gamePlayRankByServer, fromElo, fromElo, fromCoin, fromCoin);
            }
        }

        // PVPUserAI stops here without calling SetGameResult; the other modes enter the result
        // status locally.
        if (GameStage.Inst.gameMode == GameMode.PVPUserAI) return;

        SetGameResult();
    }

    protected override void InitSession(int sessionIdx, int slotIdxMySelf, GameSlotType.SlotType slotType)
    {
        base.InitSession(sessionIdx, slotIdxMySelf, slotType);
        m_slotType = slotType;
        // Session state is reset on every Load, including Reload.
        GameSession.Inst.Reset();
        return;
    }

    protected override void ProcessGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.type)
        {
            case GameEventType.BlockCreate:
                break;
            case GameEventType.BlockDurationZero:
                break;
            case GameEventType.BlockDestroy:
                break;
            case GameEventType.SyncGameData:
                // Only SyncGameData does anything, advancing the local slot's send index. The
                // other event types are consumed with no action.
                GameStage.Inst.gameSlotMySelf.sendIdx++;
                break;
            case GameEventType.SyncBlockEvent:
                break;
        }
    }

    public override void UpdatePlay()
    {
        if (GameStage.Inst.gameMode == GameMode.PVPUserAI)
        {
            // Acts only on the first frame the connection is lost, and the flag stops the
            // coroutine from restarting every frame. StartCoroutine with a name needs a
            // CoWaitAndExit method on GameStage.
            if (GameServerManager.Inst.isConnected == false && m_updateDisconnect == false)
            {
                m_updateDisconnect = true;
                GameStage.Inst.StartCoroutine("CoWaitAndExit");
            }
        }
    }
}
