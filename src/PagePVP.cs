/*
 * Drives the PVP lobby page. It shows the player's name, flag, Elo grade gauge and next-grade
 * reward, plus a rewarded-ad button with a daily count. It remembers the chosen match mode and
 * starts matchmaking or builds a local game against AI opponents. OnEnable fills the UI once;
 * LateUpdate keeps the name, reward text and ad panel current each frame. Update runs a two-step
 * timer that plays the lobby slide-in tween after login. Match results come back through the
 * static CallbackMatchGame. The static CreateGamePVPAI fills four GameUserInfo slots and loads
 * them into a GameStrategy.
 */
using System.Collections;
using UnityEngine;

public class PagePVP : PageListPage
{
    private const float AniLobbyFromLoginTimeWait = 1f;
    private const float AniLobbyFromLoginTimeDuration = 1f;
    /// <summary>
    /// Team index for each of the four seats in free-for-all modes: every seat is its own team.
    /// </summary>
    private static int[] FFATeamIdx = new int[] { 0, 1, 2, 3 };
    /// <summary>
    /// Team index for each seat in Team4: seats 0 and 1 form team 0, seats 2 and 3 form team 1.
    /// </summary>
    private static int[] TeamTeamIdx = new int[] { 0, 0, 1, 1 };
    /// <summary>
    /// Elo shown for the tutorial AI opponent: index 0 is used in tutorial step GamePlay01, index 1
    /// in GamePlay02.
    /// </summary>
    private static int[] AIEloNum_Tutorial = new int[] { 1200, 1300 };

    private enum BtEffect
    {
        FFAStart,
        FFA2,
        FFA4,
        TeamStart,
        FFAGuide,
        Max,
    }

    private enum FFABtn
    {
        BattleOn,
        BattleOff,
        SurvivalOn,
        SurvivalOff,
        TeamOn,
        TeamOff,
        Max,
    }

    /// <summary>
    /// Set to the most recently enabled page in OnEnable and never cleared here, so Inst can still
    /// point to a disabled page.
    /// </summary>
    private static PagePVP m_inst = null;
    public static PagePVP Inst { get { return m_inst; } }

    public TweenController m_goAniLobbyFromLogin;
    /// <summary>
    /// The two timestamps form a small state machine run by Update. Start time is non-zero while
    /// waiting to begin the tween, end time is non-zero while it plays, and both are zero when
    /// idle.
    /// </summary>
    private float m_aniLobbyFromLoginEndTime;
    private float m_aniLobbyFromLoginStartTime;

    public GameObject m_goFFA2On;
    public GameObject m_goFFA2Off;
    public GameObject m_goFFA4On;
    public GameObject m_goFFA4Off;
    public GameObject m_goTeam4On;
    public GameObject m_goTeam4Off;

    public GameObject m_goShowAdEnable;
    public GameObject m_goShowAdDisable;
    public UILabel[] m_goShowAdCoin;
    public UILabel m_goShowAdLeftCount;
    public UILabel m_goShowAdLeftTime;
    /// <summary>
    /// Daily ad-view maximum from the system CSV, shown as the denominator next to the remaining
    /// count.
    /// </summary>
    private int m_showAdLeftCountMax;

    public UILabel m_goUserName;
    public UITexture m_goFlagTexture;

    public IconEloGrade m_goIconEloGrade;
    public UILabel m_goGradeText;
    public UILabel m_goEloNum;
    public UISprite m_goEloGauge;
    public UILabel m_goEloGaugeText;

    public TweenAlpha m_tweenRewarded;
    public GameObject m_goReward;
    public GameObject m_goRewardStamp;
    public UILabel m_labelRewardText;
    public UILabel m_labelItemText;
    public GameObject m_goItemCoin;
    public GameObject m_goItemCash;
    public GameObject m_goItemSkill;
    public GameObject m_goItemCardPack;
    public UISprite m_goIconCoin;
    public UISprite m_goIconCash;
    public UISprite m_goIconSkill;
    public UISprite m_goIconCardPack;

    /// <summary>
    /// The mode sent to matchmaking. None means it has not yet been loaded from the saved
    /// lastPVPMode.
    /// </summary>
    private GameSlotType.SlotType m_matchingSlotType = GameSlotType.SlotType.None;
    /// <summary>
    /// The mode whose lobby toggle is shown as selected (FFA2, FFA4 or Team4). It can differ from
    /// m_matchingSlotType after a restore, because InitMatchingSlotCount only restores FFA4 here
    /// and maps any other saved mode to FFA2.
    /// </summary>
    private GameSlotType.SlotType m_currSlotTypeFFA = GameSlotType.SlotType.None;

    public GameSlotType.SlotType matchingSlotType { get { return m_matchingSlotType; } }

    /// <summary>
    /// Reports true from the moment PlayAniLobbyFromLogin sets the start time until Update clears
    /// the end time after the tween finishes.
    /// </summary>
    public bool isPlayingLobbyFromLogin
    {
        get
        {
            if (m_aniLobbyFromLoginStartTime == 0f && m_aniLobbyFromLoginEndTime == 0f)
            {
                return false;
            }
            return true;
        }
    }

    private const string AIName_TutorialGamePlay = "PLAYER{0}";

    /// <summary>
    /// Rebuilds the whole page each time it becomes active and registers this instance as Inst. The
    /// reward tween is dimmed first; InitUserInfo may switch it back to full alpha when the current
    /// grade's reward is not yet claimed.
    /// </summary>
    void OnEnable()
    {
        m_inst = this;

        OnRewardAlphaTween();

        InitMatchingSlotCount();

        // Snaps the slide-in tween to its finished pose, so the page appears in place unless
        // PlayAniLobbyFromLogin is called afterwards.
        m_goAniLobbyFromLogin.SetTweenOpenAnimDuration(AniLobbyFromLoginTimeDuration);
        m_goAniLobbyFromLogin.SetEndOpenAnim();

        m_goUserName.text = UserData.Inst.nickName;

        // An empty country code loads the "none" flag texture instead.
        string textureName = string.Format("Textures/Flags/{0}", (UserData.Inst.countryCode == string.Empty ? "none" : UserData.Inst.countryCode));
        Texture texture = ResourceManager.Inst.LoadResource(textureName, typeof(Texture)) as Texture;
        m_goFlagTexture.mainTexture = texture;

        InitUserInfo();

        InitShowAd();

        // Started by name, so StopCoroutine("CoLobbyPopup") can cancel it.
        StartCoroutine("CoLobbyPopup");
    }

    /// <summary>
    /// Waits one frame, then every frame while the login slide-in animation is still playing, then
    /// one more frame. Nothing else happens after the wait.
    /// </summary>
    IEnumerator CoLobbyPopup()
    {
        yield return null;

        while (isPlayingLobbyFromLogin)
        {
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// On the first enable, restores both modes from the saved lastPVPMode; later enables keep the
    /// values already in the fields. It then calls SetMatchingSlotType, which refreshes the toggles
    /// and saves the mode again.
    /// </summary>
    void InitMatchingSlotCount()
    {
        if (m_currSlotTypeFFA == GameSlotType.SlotType.None)
        {
            if (UserData.Inst.userStuff.lastPVPMode == (int)GameSlotType.SlotType.FFA4)
            {
                m_currSlotTypeFFA = GameSlotType.SlotType.FFA4;
            }
            else
            {
                m_currSlotTypeFFA = GameSlotType.SlotType.FFA2;
            }
        }

        if (m_matchingSlotType == GameSlotType.SlotType.None)
        {
            // The saved integer is cast straight to the enum, so any stored mode is restored,
            // including Team4.
            m_matchingSlotType = (GameSlotType.SlotType)UserData.Inst.userStuff.lastPVPMode;
        }

        SetMatchingSlotType(m_matchingSlotType, m_currSlotTypeFFA);
    }

    /// <summary>
    /// Advances the login slide-in timer. For example, if PlayAniLobbyFromLogin runs at time 10
    /// with a 1 s wait, the tween starts at the first frame after 11 and is reset to its end pose
    /// once its own playing time has passed.
    /// </summary>
    void Update()
    {
        // Clearing the start time after launching the tween ensures it is played only once per
        // PlayAniLobbyFromLogin call.
        if (m_aniLobbyFromLoginStartTime > 0f && Time.time > m_aniLobbyFromLoginStartTime)
        {
            m_goAniLobbyFromLogin.tweenOpenAnim.ResetStart();
            m_goAniLobbyFromLogin.PlayTweenOpenAnim();
            m_aniLobbyFromLoginEndTime = Time.time + m_goAniLobbyFromLogin.GetPlayingTimeOpenAnim();
            m_aniLobbyFromLoginStartTime = 0f;
        }

        // Snapping to the end pose after the measured duration leaves the frame in its final
        // state, and zeroing the end time makes isPlayingLobbyFromLogin report false.
        if (m_aniLobbyFromLoginEndTime > 0f && Time.time > m_aniLobbyFromLoginEndTime)
        {
            m_aniLobbyFromLoginEndTime = 0f;
            m_goAniLobbyFromLogin.SetEndOpenAnim();
        }
    }

    /// <summary>
    /// Polled every frame so a nickname change, grade change or ad-count change made elsewhere
    /// shows up without the page being re-enabled.
    /// </summary>
    void LateUpdate()
    {
        if (m_goUserName.text != UserData.Inst.nickName)
        {
            m_goUserName.text = UserData.Inst.nickName;
        }

        // Rebuilds the reward label text every frame from the current grade, including the
        // localized string lookups.
        InitRewardText();      

        UpdateShowAd();
    }

    public void OnClickedEloGrade()
    {
        PopupParam param = new PopupParam(PopupManager.PopupType.EloGrade);
        PopupManager.Inst.AddPopup(param);
    }

    /// <summary>
    /// Does nothing once the daily ad count reaches zero. Otherwise it asks the player to confirm,
    /// with the coin reward from the system CSV formatted into the prompt.
    /// </summary>
    public void OnClickedShowAd()
    {
        if (UserData.Inst.dynamic.showAdLeftCount == 0)
        {
            return;
        }

        int coin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.RewardCoinCountByAd);
        string desc = string.Format(ExLocalization.Instance.GetString(Const.StringKey(77)), coin);
        PopupManager.Inst.AddNoticeSimpleText(Notice.Type.YesNo, desc, CallbackShowAd);
    }

    /// <summary>
    /// Checks the remaining count again, because it can reach zero between opening the yes/no
    /// notice and answering it.
    /// </summary>
    public void CallbackShowAd(int ret)
    {
        if (ret == (int)Notice.ReturnNotice.Yes)
        {
            if (UserData.Inst.dynamic.showAdLeftCount == 0)
            {
                return;
            }

            AdwareManager.Inst.OnClickedShowAd(onAdCallback);
        }
    }

    /// <summary>
    /// Static so the ad manager can call it even if the page is no longer active. Only RewardOk
    /// grants anything; every other result shows an error notice with the ad manager's message.
    /// </summary>
    public static void onAdCallback(AdwareManager.AdResult ret, string errMsg)
    {
        if (ret == AdwareManager.AdResult.RewardOk)
        {
            int coin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.RewardCoinCountByAd);

            UserData.Inst.UpdateCoin(coin, Const.LogCoin.GetShowAd);
            // The count is used up only after a rewarded view. Saving both locally and to the
            // server then stores the new coin total, count and quest progress together.
            UserData.Inst.dynamic.showAdLeftCount--;
            UserData.Inst.AddQuest(Const.QuestType.ShowAd, 1);
            UserData.Inst.Save();
            UserData.Inst.SaveToServer();

            string desc = string.Format(ExLocalization.Instance.GetString(Const.StringKey(82)), coin);
            PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, desc);
        }
        else
        {
            PopupManager.Inst.AddShowAdErrorNotice(errMsg);
        }
    }

    /// <summary>
    /// The matching popup is opened before the request coroutine starts, so it is on screen while
    /// the request runs. CallbackMatchGame closes it again if matching fails.
    /// </summary>
    public void StartGame(GameSlotType.SlotType slotType)
    {
        // In AI mode, any pending server match is cancelled first and the AI matching request is
        // used; the popup gets true as its AI flag.
        if (GameStage.Inst.isPVPAI)
        {
            GameServerManager.Inst.SetMatchGameCancel();

            PopupManager.Inst.AddPopup(new PVPMatchingParam(PopupManager.PopupType.PvpMatching, slotType, true));
            StartCoroutine(UserData.Inst.SaveUserDataAndReqMatchingAI(slotType, CallbackMatchGame));
        }
        else
        {
            PopupManager.Inst.AddPopup(new PVPMatchingParam(PopupManager.PopupType.PvpMatching, slotType, false));
            // Beginners use a separate matching request; everyone else uses Normal match type with
            // 0 as the extra argument.
            if (UserData.Inst.userStuff.beginnerUser)
            {
                StartCoroutine(UserData.Inst.SaveUserDataAndReqMatchingBeginner(slotType, CallbackMatchGame));
            }
            else
            {
                StartCoroutine(UserData.Inst.SaveUserDataAndReqMatching(slotType, GameServerMatch.MatchType.Normal, 0, CallbackMatchGame));
            }
        }
    }

    /// <summary>
    /// Builds a four-entry roster with the local player always in seat 0 and AI or empty seats in
    /// the rest. It then loads the roster into the strategy that GameStage.InitMode returns. Only
    /// PVPUserAI also announces the session to the game server.
    /// </summary>
    public static void CreateGamePVPAI(GameMode gameMode, GameSlotType.SlotType slotType)
    {
        int gamePlayerSlotIdx = 0;
        int skillSlotIdx = -1;

        CSVAILevelInfo currAILevelInfo = null;
        // The AI level comes from the tutorial rows during tutorial steps GamePlay01 and
        // GamePlay02. Otherwise a beginner uses the stored target AI level, and everyone else gets
        // the level that matches their own Elo.
        if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay01)
        {
            currAILevelInfo = CSVManager.Inst.GetAILevelInfo(CSVAILevelInfo.Key.Tutorial01);
        }
        else if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay02)
        {
            currAILevelInfo = CSVManager.Inst.GetAILevelInfo(CSVAILevelInfo.Key.Tutorial02);
        }
        else
        {
            if (UserData.Inst.userStuff.beginnerUser)
            {
                currAILevelInfo = CSVManager.Inst.GetAILevelInfo((CSVAILevelInfo.Key)UserData.Inst.userStuff.beginnerUserTargetAILevel);
            }
            else
            {
                int selfEloNum = UserData.Inst.eloNum;
                currAILevelInfo = CSVManager.Inst.GetAILevelInfo(selfEloNum);
            }
        }

        Debug.LogWarning(string.Format("[Debug] [AI] CSVAILevelInfo Key({0}), EloNum({1}~{2}), AddBall({3}), SelectBallPercent({4})",
            currAILevelInfo.key, currAILevelInfo.eloNumMin, currAILevelInfo.eloNumMax, currAILevelInfo.addBall, currAILevelInfo.selectBallPercent));

        GameUserInfo[] userInfos = new GameUserInfo[4];

        // Random AI names are drawn only for PVPUserAI, four at a time, and are indexed by seat.
        // Other modes leave this null and take names from Const instead.
        CSVAIName[] csvAINames = null;
        if (gameMode == GameMode.PVPUserAI)
        {
            if (Content.isAINameChinaOnly)
            {
                csvAINames = CSVManager.Inst.GetAINameRandomChina(4);
            }
            else
            {
                csvAINames = CSVManager.Inst.GetAINameRandom(4);
            }
        }

        // Seat-to-team mapping: Team4 gives teams 0,0,1,1 and any other mode gives 0,1,2,3.
        int[] slotTeamIdx = (slotType == GameSlotType.SlotType.Team4 ? TeamTeamIdx : FFATeamIdx);
        // Number of occupied seats for this mode. Seats whose loop index is at or past this count
        // become empty entries.
        int currPackslotCount = GameSlotType.SlotCount[(int)slotType];
        // Slot indexes of the other seats, asked for relative to the player's team. Each is stored
        // one higher in userInfos, so they fill indexes 1 to 3.
        int[] packSlotIdx = GameSlotType.Inst.GetGameOtherSlotIdx(slotType, slotTeamIdx[gamePlayerSlotIdx]);

        //[temp] 잭팟 임시처리
        bool isJackPot = false;
        // Counts how many non-player seats have been handled. It picks the next entry in
        // packSlotIdx and the name index for PVPAI.
        int aiSlotIdx = 0;
        for (int i = 0; i < 4; ++i)
        {
            int packTeamIdx = slotTeamIdx[i];

            // The player's seat copies the equipped skill id and level of each skill slot from
            // UserData.
            if (i == gamePlayerSlotIdx)
            {
                int[] skillId = new int[Const.SkillSlotCount];
                int[] skillLevel = new int[Const.SkillSlotCount];
                for (int skillSlot = 0; skillSlot < Const.SkillSlotCount; ++skillSlot)
                {
                    SkillData skillData = UserData.Inst.GetSkillSlotSkillData(skillSlot);
                    skillId[skillSlot] = skillData.skillId;
                    skillLevel[skillSlot] = skillData.level;
                }

                userInfos[i] = new GameUserInfo(i, -1, packTeamIdx, true, UserData.Inst.nickName,
                    UserData.Inst.countryCode, UserData.Inst.eloNum, skillId, skillLevel);
            }
            else
            {
                int slotIdx = packSlotIdx[aiSlotIdx];
                int csvIdx = slotIdx + 1;

                // Example: if the mode's slot count is 2, loop index 1 becomes an AI opponent, and
                // loop indexes 2 and 3 produce empty GameUserInfo entries.
                if (i < currPackslotCount)
                {
                    // The second argument is true until an earlier AI has been given a Jackpot,
                    // BigJackpot or Shield skill, and false for every AI after that.
                    SkillData[] skillDatas = GameStage.Inst.gameSlotOthers[slotIdx].InitAILevelInfo(currAILevelInfo, !isJackPot);
                    int[] skillId = new int[Const.SkillSlotCount];
                    int[] skillLevel = new int[Const.SkillSlotCount];
                    for (int skillSlot = 0; skillSlot < Const.SkillSlotCount; ++skillSlot)
                    {
                        skillId[skillSlot] = skillDatas[skillSlot].skillId;
                        skillLevel[skillSlot] = skillDatas[skillSlot].level;

                        if (skillDatas[skillSlot].csv.specialType == (int)Const.SpecialType.Jackpot ||
                            skillDatas[skillSlot].csv.specialType == (int)Const.SpecialType.BigJackpot ||
                            skillDatas[skillSlot].csv.specialType == (int)Const.SpecialType.Shield)
                        {
                            isJackPot = true;
                        }
                    }

                    // name
                    string nickName = string.Empty;
                    int eloNum = 0;
                    string theCountryCode = "none";

                    if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay01)
                    {
                        nickName = Const.Inst.GetTutorialAINickName(0);
                        eloNum = AIEloNum_Tutorial[0];
                        theCountryCode = "none";
                    }
                    else if (UserData.Inst.dynamic.tutorialStep == Const.TutorialStep.GamePlay02)
                    {
                        nickName = Const.Inst.GetTutorialAINickName(1);
                        eloNum = AIEloNum_Tutorial[1];
                        theCountryCode = "none";
                    }
                    else
                    {
                        if (gameMode == GameMode.PVPUserAI)
                        {
                            nickName = ExLocalization.Instance.GetString(Const.StringKey(csvAINames[i].nickNameKey));
                            theCountryCode = csvAINames[i].countryCode;
                            // Random.Range with int arguments excludes the maximum, so eloNumMin
                            // 1000 and eloNumMax 1100 give a value from 1000 to 1099.
                            eloNum = Random.Range(currAILevelInfo.eloNumMin, currAILevelInfo.eloNumMax);
                        }
                        else if (gameMode == GameMode.PVPAI)
                        {
                            nickName = Const.Inst.GetAINickName(aiSlotIdx);
                            // PVPAI uses the midpoint of the level's Elo range, for example (1000
                            // + 1100) / 2 = 1050.
                            eloNum = (currAILevelInfo.eloNumMin + currAILevelInfo.eloNumMax) / 2;
                        }
                        else
                        {
                            Debug.LogError(string.Format("[PagePVP] Invalid GameMode : {0}", gameMode));
                        }
                    }

                    // The entry is written at slotIdx + 1, not at the loop index, so the seat
                    // order follows packSlotIdx.
                    userInfos[slotIdx + 1] = new GameUserInfo(slotIdx + 1, -1, packTeamIdx, false, nickName, theCountryCode, eloNum, skillId, skillLevel);
                }
                else
                {
                    userInfos[slotIdx + 1] = new GameUserInfo(slotIdx + 1);
                }

                ++aiSlotIdx;
            }
        }
        //[temp] 잭팟 임시처리 끝

        GameStrategy gameStrategy = GameStage.Inst.InitMode(gameMode, slotType);
        // The roster is passed with -1 as the second argument, the player's seat index and -1 as
        // the skill slot index.
        gameStrategy.Load(new GameLoad(gameMode, -1, gamePlayerSlotIdx, slotType, skillSlotIdx, userInfos));

        if (gameMode == GameMode.PVPUserAI)
        {
            int[] eloNums = new int[4];
            int[] teamIdxes = new int[4];

            for (int i = 0; i < 4; ++i)
            {
                eloNums[i] = userInfos[i].eloNum;
                // A team index of -1 is sent as 255; every other team index is sent unchanged next
                // to that seat's Elo.
                teamIdxes[i] = userInfos[i].teamIdx == -1 ? 255 : userInfos[i].teamIdx;
            }

            GameServerManager.Inst.SendAISessionCreate(slotType, eloNums, teamIdxes);
        }
    }

    /// <summary>
    /// Acts only on failure. When matching was not stopped on purpose, it closes the matching popup
    /// if it is open. If the game server connection is also gone, it shows a notice whose OK button
    /// returns to login.
    /// </summary>
    public static void CallbackMatchGame(bool success)
    {
        if (success == false)
        {
            if (GameServerManager.Inst.stopMatching == false)
            {
                if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching))
                {
                    PopupManager.Inst.ClosePopup(PopupManager.PopupType.PvpMatching);
                }

                if (GameServerManager.Inst.isConnected == false)
                {
                    string desc = string.Format(ExLocalization.Instance.GetString(Const.StringKey(500)), string.Empty);
                    PopupManager.Inst.AddNoticeSimpleText(Notice.Type.Ok, desc, StageManager.Inst.CallbackGotoLogin);
                }
            }
        }
    }

    //UI
    public void SetMatchingSlotType(GameSlotType.SlotType slotTypeMatching, GameSlotType.SlotType slotTypeFFA)
    {
        // The matching mode is always stored. The toggles and the remembered mode change only for
        // FFA2, FFA4 and Team4; FFA1 and FFA3 leave them as they were. Whatever value is passed,
        // lastPVPMode is saved at the end.
        m_matchingSlotType = slotTypeMatching;

        switch (slotTypeFFA)
        {
            case GameSlotType.SlotType.FFA1:
            case GameSlotType.SlotType.FFA3:
                {
                    break;
                }
            case GameSlotType.SlotType.FFA2:
                {
                    m_goFFA2On.SetActive(true);
                    m_goFFA4On.SetActive(false);
                    m_goTeam4On.SetActive(false);
                    m_goFFA2Off.SetActive(false);
                    m_goFFA4Off.SetActive(true);
                    m_goTeam4Off.SetActive(true);

                    m_currSlotTypeFFA = slotTypeFFA;
                    break;
                }
            case GameSlotType.SlotType.FFA4:
                {
                    m_goFFA2On.SetActive(false);
                    m_goFFA4On.SetActive(true);
                    m_goTeam4On.SetActive(false);
                    m_goFFA2Off.SetActive(true);
                    m_goFFA4Off.SetActive(false);
                    m_goTeam4Off.SetActive(true);

                    m_currSlotTypeFFA = slotTypeFFA;
                    break;
                }
            case GameSlotType.SlotType.Team4:
                {
                    m_goFFA2On.SetActive(false);
                    m_goFFA4On.SetActive(false);
                    m_goTeam4On.SetActive(true);
                    m_goFFA2Off.SetActive(true);
                    m_goFFA4Off.SetActive(true);
                    m_goTeam4Off.SetActive(false);

                    m_currSlotTypeFFA = slotTypeFFA;
                    break;
                }
            default:
                {
                    Debug.LogError("[PagePVP] Invalid SlotType : " + slotTypeFFA);
                    break;
                }
        }

        UserData.Inst.userStuff.lastPVPMode = (int)m_matchingSlotType;
        UserData.Inst.userStuff.Save();
    }

    /// <summary>
    /// The tween is put in its start pose right away and starts after AniLobbyFromLoginTimeWait
    /// seconds through Update. The slide sound is timed to that same delay.
    /// </summary>
    public void PlayAniLobbyFromLogin()
    {
        m_aniLobbyFromLoginStartTime = Time.time + AniLobbyFromLoginTimeWait;

        // MainFrame
        m_goAniLobbyFromLogin.SetStartOpenAni();

        StartCoroutine("PlayAniLobbySfx");
    }

    IEnumerator PlayAniLobbySfx()
    {
        // Plays the slide sound 0.1 s after the tween is due to start (1.1 s with the current
        // constant).
        yield return new WaitForSeconds(AniLobbyFromLoginTimeWait + 0.1f);
        SoundManager.Inst.PlaySfx(Const.SoundType.MainFrameSlide);
    }

    /// <summary>
    /// Sets every coin label to the per-ad reward and reads the daily maximum before the first
    /// refresh of the ad panel.
    /// </summary>
    void InitShowAd()
    {
        int coin = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.RewardCoinCountByAd);

        for (int idx = 0; idx < m_goShowAdCoin.Length; ++idx)
        {
            m_goShowAdCoin[idx].SetParam(coin);
        }

        m_showAdLeftCountMax = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.DateInitShowAdLeftCount);

        UpdateShowAd();
    }

    /// <summary>
    /// When ads are disabled, both panels are hidden. Otherwise the enabled panel shows the
    /// remaining count, or the disabled panel counts down to the next UTC day.
    /// </summary>
    void UpdateShowAd()
    {
        if (Content.isEnableShowAd)
        {
            if (UserData.Inst.dynamic.showAdLeftCount > 0)
            {
                m_goShowAdEnable.gameObject.SetActive(true);
                m_goShowAdDisable.gameObject.SetActive(false);

                m_goShowAdLeftCount.SetParam(UserData.Inst.dynamic.showAdLeftCount, m_showAdLeftCountMax);
            }
            else
            {
                m_goShowAdEnable.gameObject.SetActive(false);
                m_goShowAdDisable.gameObject.SetActive(true);

                int utcLeftSec = Help.GetTomorrowLeftTimeUtc();
                // Seconds are split into hours, minutes and seconds; for example 3725 s shows as 1
                // h 2 m 5 s.
                int leftH = utcLeftSec / 60 / 60;
                int leftM = (utcLeftSec / 60) % 60;
                int leftS = utcLeftSec % 60;
                m_goShowAdLeftTime.SetParam(leftH, leftM, leftS);
            }
        }
        else
        {
            m_goShowAdEnable.gameObject.SetActive(false);
            m_goShowAdDisable.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A free change opens its own popup with price 0; otherwise the normal popup gets the
    /// nickname-change price from the system CSV.
    /// </summary>
    public void OnClickedNickName()
    {
        if (UserData.Inst.dynamic.nickNameFreeChangeCount > 0)
        {
            NickNameParam param = new NickNameParam(PopupManager.PopupType.NickNameFreeChange, 0);
            PopupManager.Inst.AddPopup(param);
        }
        else
        {
            NickNameParam param = new NickNameParam(PopupManager.PopupType.NickName, (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.NickNameChangePrice));
            PopupManager.Inst.AddPopup(param);
        }
    }

    /// <summary>
    /// Fills the grade icon, grade name, Elo number and progress gauge. It then fills the current
    /// grade's reward panel and its claimed stamp, and hides that panel only at Master3.
    /// </summary>
    void InitUserInfo()
    {
        Const.EloGrade eloGrade = UserData.Inst.pvp.eloGrade;
        int eloNum = UserData.Inst.eloNum;

        m_goIconEloGrade.Init(IconEloGrade.State.Box, eloGrade);
        m_goGradeText.SetKey(CSVManager.Inst.gradeRewardInfo[(int)eloGrade].nameKey);
        m_goEloNum.text = eloNum.ToString();
        int minEloNum = CSVManager.Inst.gradeRewardInfo[(int)eloGrade].eloMin;
        int yourEloNum = eloNum;
        int maxEloNum = CSVManager.Inst.gradeRewardInfo[(int)eloGrade].eloMax;
        m_goEloGaugeText.SetParam(yourEloNum, maxEloNum);
        yourEloNum -= minEloNum;
        maxEloNum -= minEloNum;
        // The gauge shows progress inside the grade's range. For example, eloMin 1000, eloMax 1200
        // and Elo 1100 give 100 / 200 = 0.5. The fill is capped at 1, and a range of zero or less
        // shows as full.
        m_goEloGauge.fillAmount = Mathf.Min(1f, (maxEloNum > 0) ? ((float)yourEloNum / maxEloNum) : 1f);

        // reward
        if (eloGrade == Const.EloGrade.Master3)
        {
            m_goReward.SetActive(false);
        }
        else
        {
            // The next grade is capped at Master3 if the increment reaches Max.
            Const.EloGrade nextEloGrade = eloGrade + 1;
            if (nextEloGrade >= Const.EloGrade.Max)
            {
                nextEloGrade = Const.EloGrade.Master3;
            }

            CSVGradeRewardInfo csvCurReward = CSVManager.Inst.gradeRewardInfo[(int)eloGrade];
            CSVGradeRewardInfo csvNextReward = CSVManager.Inst.gradeRewardInfo[(int)nextEloGrade];
            int nameKey = csvCurReward.itemNameKey;
            // An item name key of 0 skips the item and stamp updates, so those objects keep
            // whatever state they had before.
            if (nameKey != 0)
            {
                switch ((Const.ItemCategory)(csvCurReward.itemCategory))
                {
                    case Const.ItemCategory.Coin:
                        {
                            m_goItemCoin.gameObject.SetActive(true);
                            m_goItemCash.gameObject.SetActive(false);
                            m_goItemSkill.gameObject.SetActive(false);
                            m_goItemCardPack.gameObject.SetActive(false);

                            m_goIconCoin.spriteName = csvCurReward.iconName;
                            break;
                        }
                    case Const.ItemCategory.Cash:
                        {
                            m_goItemCoin.gameObject.SetActive(false);
                            m_goItemCash.gameObject.SetActive(true);
                            m_goItemSkill.gameObject.SetActive(false);
                            m_goItemCardPack.gameObject.SetActive(false);

                            m_goIconCash.spriteName = csvCurReward.iconName;
                            break;
                        }
                    case Const.ItemCategory.Skill:
                        {
                            m_goItemCoin.gameObject.SetActive(false);
                            m_goItemCash.gameObject.SetActive(false);
                            m_goItemSkill.gameObject.SetActive(true);
                            m_goItemCardPack.gameObject.SetActive(false);

                            CSVSkillInfo skillInfo;
                            if (CSVManager.Inst.skillInfo.TryGetValue(csvCurReward.itemIndex, out skillInfo) == false)
                            {
                                Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", csvCurReward.itemIndex));
                            }
                            else
                            {
                                // icon
                                m_goIconSkill.atlas = skillInfo.iconAtlas;
                                m_goIconSkill.spriteName = skillInfo.iconName;

                                // name, count set at LateUpdate()
                            }
                            break;
                        }
                    case Const.ItemCategory.CardPack:
                        {
                            m_goItemCoin.gameObject.SetActive(false);
                            m_goItemCash.gameObject.SetActive(false);
                            m_goItemSkill.gameObject.SetActive(false);
                            m_goItemCardPack.gameObject.SetActive(true);

                            m_goIconCardPack.spriteName = csvCurReward.iconName;
                            break;
                        }
                    case Const.ItemCategory.PremiumPack:
                    case Const.ItemCategory.Package:
                        {
                            Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})", csvCurReward.key, csvCurReward.itemCategory));
                            break;
                        }
                    default:
                        {
                            Debug.LogError(string.Format("[AttendItem] Invalid Reward ItemCategory CSVAttendReward Key({0}), ItemCategory({1})", csvCurReward.key, csvCurReward.itemCategory));
                            break;
                        }
                }

                // A claimed reward shows the stamp and dims the panel to alpha 0.5; an unclaimed
                // one hides the stamp and keeps alpha at 1.
                if (UserData.Inst.pvp.IsGradeUpRewarded((int)eloGrade) == true)
                {
                    m_goRewardStamp.SetActive(true);

                    OnRewardAlphaTween();
                }
                else
                {
                    InitRewardAlphaTween();
                    m_goRewardStamp.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The reward label uses the current grade's nextNameKey with the next grade's localized name
    /// as its parameter. The item label takes the item count, and for skills also the skill's
    /// localized name.
    /// </summary>
    void InitRewardText()
    {
        Const.EloGrade eloGrade = UserData.Inst.pvp.eloGrade;
        Const.EloGrade nextEloGrade = UserData.Inst.pvp.eloGrade + 1;
        if (nextEloGrade >= Const.EloGrade.Max)
        {
            nextEloGrade = Const.EloGrade.Master3;
        }

        CSVGradeRewardInfo csvCurReward = CSVManager.Inst.gradeRewardInfo[(int)eloGrade];
        CSVGradeRewardInfo csvNextReward = CSVManager.Inst.gradeRewardInfo[(int)nextEloGrade];
        m_labelRewardText.SetKey(csvCurReward.nextNameKey);
        m_labelRewardText.SetParam(ExLocalization.Instance.GetString(Const.StringKey(csvNextReward.nameKey.ToInt())));
        switch ((Const.ItemCategory)(csvCurReward.itemCategory))
        {
            case Const.ItemCategory.Skill:
                {
                    CSVSkillInfo skillInfo;
                    if (CSVManager.Inst.skillInfo.TryGetValue(csvCurReward.itemIndex, out skillInfo) == false)
                    {
                        Debug.LogError(string.Format("[AttendItem] Invalid SkillId:{0}", csvCurReward.itemIndex));
                    }
                    else
                    {
                        m_labelItemText.SetParam(ExLocalization.Instance.GetString(Const.StringKey(skillInfo.nameKey)), csvCurReward.itemCount);
                        m_labelItemText.SetKey(csvCurReward.itemNameKey.ToString());
                    }
                    break;
                }
            default:
                {
                    m_labelItemText.SetKey(csvCurReward.itemNameKey.ToString());
                    m_labelItemText.SetParam(csvCurReward.itemCount);
                    break;
                }
        }
    }

    /// <summary>
    /// From and to are both 1, so the tween simply holds the reward panel at full alpha.
    /// </summary>
    public void InitRewardAlphaTween()
    {
        m_tweenRewarded.from = 1f;
        m_tweenRewarded.to = 1f;
        m_tweenRewarded.duration = 0.1f;
        m_tweenRewarded.ResetToBeginning();
        m_tweenRewarded.enabled = true;
    }

    /// <summary>
    /// From and to are both 0.5, so the tween holds the reward panel at half alpha.
    /// </summary>
    public void OnRewardAlphaTween()
    {
        m_tweenRewarded.from = 0.5f;
        m_tweenRewarded.to = 0.5f;
        m_tweenRewarded.duration = 0.1f;
        m_tweenRewarded.ResetToBeginning();
        m_tweenRewarded.enabled = true;
    }

    /// <summary>
    /// Marks the start guide as shown, selects FFA2 for both the toggle and matching, clears the AI
    /// flag and requests a real match right away.
    /// </summary>
    public void OnClickedFFA2()
    {
        UserData.Inst.userStuff.showFFAStartGuide = true;

        SetMatchingSlotType(GameSlotType.SlotType.FFA2, GameSlotType.SlotType.FFA2);
        GameStage.Inst.isPVPAI = false;
        StartGame(m_matchingSlotType);
    }

    public void OnClickedFFA4()
    {
        UserData.Inst.userStuff.showFFAStartGuide = true;

        SetMatchingSlotType(GameSlotType.SlotType.FFA4, GameSlotType.SlotType.FFA4);
        GameStage.Inst.isPVPAI = false;
        StartGame(m_matchingSlotType);
    }

    /// <summary>
    /// Unlike the FFA buttons, this selects Team4 and clears the AI flag but does not call
    /// StartGame; it opens the TeamMatch popup instead.
    /// </summary>
    public void OnClickedTeam4()
    {
        UserData.Inst.userStuff.showFFAStartGuide = true;

        SetMatchingSlotType(GameSlotType.SlotType.Team4, GameSlotType.SlotType.Team4);
        GameStage.Inst.isPVPAI = false;

        PopupParam param = new PopupParam(PopupManager.PopupType.TeamMatch);
        PopupManager.Inst.AddPopup(param);
    }

    /// <summary>
    /// Snaps the slide-in to its end pose without touching the timers, so a tween already scheduled
    /// by PlayAniLobbyFromLogin will still run.
    /// </summary>
    public void InitLobbyFromLoginNoAni()
    {
        m_goAniLobbyFromLogin.SetEndOpenAnim();
    }
}
