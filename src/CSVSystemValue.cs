using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A key/value tuning row. Both the key and the value are held in Sec wrappers.
/// </summary>
[System.Serializable]
public class CSVSystemValue
{
    private SecInt      m_key           = new SecInt( 0 );
    public int          key { get { return ( int )m_key.Data;   } set { m_key.Data = value; } }
    private SecFloat    m_value         = new SecFloat( 0f );
    public float        value { get { return ( float )m_value.Data; } set { m_value.Data = value; } }

    public override string ToString()
    {
        return string.Format( "[CSVSystemValue: key={0}, value={1}]", key, value );
    }

    /// <summary>
    /// The enum values must match the key column in the data. Several lookups below compute a key
    /// by adding an offset, so the gaps and ordering inside each block are load-bearing.
    /// </summary>
    public enum Key
    {
        BallSpeed                       = 1 ,   // 공 속도
        BallWaitTick                    = 2 ,   // 공 발사 대기 시간
        BallTimeScale                   = 3 ,   // 공 발사 timeScale
        DragAngleMin                    = 4 ,   // 드래그 인식 시 최소 각도
        GuideBallEnableDragMin          = 5 ,   // 유도선 인식 시 최소 드래그 길이
        GuideBallDistanceScale          = 6 ,   // 드래그 에따른 유도선 길이 배율
        GuideBallDistanceMax            = 7 ,   // 유도선 최대 길이
        CreateRandomCollisionWallCount  = 8 ,   // 벽 랜덤생성 최대 개수
        CreateRandomCollisionWallHeight = 9 ,   // 벽 랜덤생성 시 블럭 하나에 몇 개의 콜라이더를 생성할지

        GuideBallCount                  = 11,   // 공 유도선 횟수
        GuideBallByPreBallCount         = 12,   // 이전 공의 유도선이 없을 시 생성할 유도선 횟수
        GuideBallUpdatePosDragMin       = 13,   // 유도선 갱신시 최소 드래그 길이
        BlockSize                       = 14,   // 블럭 크기
        ObjectPoolBallMultiple          = 15,   // 공 오브젝트 풀링 배율
        CharGachaCoinPrice              = 16,   // 캐릭터 뽑기 코인 가격
        GuideBallCountAdd               = 17,   // 공 유도선 충돌 증가 수치
        GuideBallCountMulti             = 18,   // 공 유도선 유효하지 않는 충돌 배율

        LobbyMenuTweenDuration          = 19, // 로비 메뉴 이동 시 튜닝값
        RewardHeartCountByAd            = 20,   // 광고 보상형 하트 리워드 수
        RewardCoinCountByAd             = 21,   // 광고 보상형 코인 리워드 수
        TutorialBarAngleRange           = 22,   // 튜토리얼 Skill2 BarType각도 ( +, - )
        SkillUsePopupCheckLine          = 24,   // 스킬 레벨업 및 사용 버튼 체크 필요 페이즈
        RatingCoin                      = 25,   // 평가 리워드
        BonusStageRewardBoxPriceCoin    = 26,   // 보너스 스테이지 보상 금화 상자 금액

        GameBgmCheckLine                = 31,   // 게임 BGM 확인 라인( 해당 페이즈까지 끝난면 그 이상 갈 때까지 BGM 재생하지 않음 )

        TutorialSkillLevelUpCount       = 33, // 튜토리얼 스킬 레벨업 미션 카드수
        CharLegendGachaPointPrice       = 34, // 캐릭터 레전드 뽑기 포인트 가격
        GachaPointAdd                   = 35, // 캐릭터 뽑기 포인트 증가량
        TimeFriendHeartRequest          = 36, // 하트 요청 시간
        BoxPlusIgnoreWaitTime           = 37, // 꽃 보상형 광고를 본 후 효과가 나타나는 연출 구간에서 플레이어가 빨리 넘어갈 수 있도록 하는 시간.

        InGameContinueLine              = 40, // 인게임 컨티뉴 보상형 광고 단계
        CardPackCashPrice               = 45, // 카드팩 보명석 가격
        StageClearCoin                  = 47, // 스테이지 클리어시 코인 획득량
        RatingPopupPlayCount            = 48, // 앱평가 팝업창 등장 조건
        NickNameChangePrice             = 49, // 닉네임 변경 보명석 가격
        SpecialBlockTooltipTime         = 50, // 특수블럭 툴팁 표시 조건 시간
        SpecialBlockTooltipCount        = 51, // 특수블럭 툴팁 표시 조건 횟수

        PvpComboEnableCount             = 70,// 콤보 UI 출력 조건
        PvpTurnEndWaitTime              = 71,// 행동 대기 제한 시간         - 타이머 일시정지가 풀린 순간부터 경과된 시간이 이상이면 턴 자동 종료
        PvpTurnEndWarningTime           = 72,// 행동 초과경고 출력          - PvpTurnEndWaitTime - PvpTurnEndWarningTime 가 경과되면 경고창 출력
        PvpTurnEndBtShowTime            = 73,// 행동 초과슬롯버튼 출력      - PvpTurnEndWaitTime - PvpTurnEndBtShowTime 이 경과되면 버튼 출력

        PvpFeverTime                    = 74,// 피버타임 대기시간
        PvpFeverTimeScale               = 75,// 피버타임 활성화 시 타임스케일 배율
        PvpBallShotNoticeTime           = 76,// 발사체 발사 여부 알림 표시시간  - 해당 시간이 지나면 준비중 알림창을 보여준다

        // Value 값만 사용합니다
        WaitTimeTimeScaleCount          = 100, // WaitTime 체크 횟수
        WaitTimeTimeScale01_CheckTime   = 101, // WaitTime 체크 시간( +- )
        WaitTimeTimeScale01_Value       = 102, // 체크 시간 지속되면 이 비율만큼 Scale 적용

        DateInitShowAdLeftCount         = 150, // 광고보기 보상 수령 가능 횟수
        DateInitCoinPackLeftCount       = 160, // 미션가방 코인 구매 가능 횟수
        CardPackCoinPrice00             = 161, // 카드팩 보명석 구매 가격
        CardPackCoinCost1               = CardPackCoinPrice00,  // alias; callers add the offset
        CardPackCoinPrice01             = 162, // 카드팩 보명석 구매 가격
        CardPackCoinPrice02             = 163, // 카드팩 보명석 구매 가격
        CardPackCoinPrice03             = 164, // 카드팩 보명석 구매 가격
        CardPackCoinPrice04             = 165, // 카드팩 보명석 구매 가격
        CardPackCoinPrice05             = 166, // 카드팩 보명석 구매 가격
        CardPackCoinPrice06             = 167, // 카드팩 보명석 구매 가격
        CardPackCoinPrice07             = 168, // 카드팩 보명석 구매 가격
        CardPackCoinPrice08             = 169, // 카드팩 보명석 구매 가격
        CardPackCoinPrice09             = 170, // 카드팩 보명석 구매 가격

        EloGradeMax_00                  = 180, // 그랜드마스터 최대 점수
        EloGradeMax_01                  = 181, // 마스터 최대 점수
        EloGradeMax_02                  = 182, // 다이아몬드 최대 점수
        EloGradeMax_03                  = 183, // 플래티넘 최대 점수
        EloGradeMax_04                  = 184, // 골드 최대 점수
        EloGradeMax_05                  = 185, // 실버 최대 점수

        /// <summary>
        /// GamePointBoxDestroy and GamePointGameEndLeftTurn feed CSVStageTable.GetGamePointMax.
        /// </summary>
        GamePointBegin                  = 200,  // 일반 게임포인트
        GamePointBoxHit                 = 201,  // 박스 타격 게임 포인트
        GamePointBoxDestroy             = 202,  // 박스 파괴 게임 포인트
        GamePointBallBounds             = 203,  // 복제볼 개수만큼 게임 포인트
        GamePointGameEndLeftTurn        = 204,  // 게임 종료시 남은 일시 게임포인트
        GamePointBoxEmptyPerfect        = 205,  // 박스 올클리어시 추가 게임포인트
        GamePointGameEndLeftSkill       = 206,  // 게임 종료 시 남은 스킬 카운트 게임포인트

        PVPRewardCoin_FFA2_01           = 250,  // 제 1위
        PvpFfa12FirstRewardCoin         = PVPRewardCoin_FFA2_01,  // alias; callers add the offset
        PVPRewardCoin_FFA2_02           = 251,  // 제 2위

        PVPRewardCoin_FFA3_01           = 260,  // 제 1위
        PvpFfa3FirstRewardCoin          = PVPRewardCoin_FFA3_01,  // alias; callers add the offset
        PVPRewardCoin_FFA3_02           = 261,  // 제 2위
        PVPRewardCoin_FFA3_03           = 262,  // 제 3위

        PVPRewardCoin_FFA4_01           = 270,  // 제 1위
        PvpFfa4FirstRewardCoin          = PVPRewardCoin_FFA4_01,  // alias; callers add the offset
        PVPRewardCoin_FFA4_02           = 271,  // 제 2위
        PVPRewardCoin_FFA4_03           = 272,  // 제 3위
        PVPRewardCoin_FFA4_04           = 273,  // 제 4위

        PVPRewardCoin_Team4_01          = 280,  // 1등
        PvpTeam4RewardCoin              = PVPRewardCoin_Team4_01,  // alias; callers add the offset
        PVPRewardCoin_Team4_02          = 281,  // 2등

        ChargeTimeHeart                 = 300,  // 하트 충전 시간
        ChargeTimeHeartAd               = 301,  // 광고 보고 하트를 획득했을 때 다음 광고 보기로 하트 획득까지 대기해야 하는 시간
        ChargeTimeCoinAd                = 302,  // 광고 보고 코인을 획득했을 때 다음 광고 보기로 코인 획득까지 대기해야 하는 시간
        ChargeTimeResultHeartAd         = 303,  // 결과창에서 하트 보상형 광고를 본 후 다시 결과창에서 광고 버튼을 표시하기 위한 시간
        ChargeTimeResultCoinAd          = 304,  // 결과창에서 광고 보기 버튼 활성화까지 필요한 시간
        ChargeTimeCharGachaFree         = 305,  // 뽑기 기다리기 이용 시 무료 뽑기에 필요한 시간

        ComboGaugeMax                   = 320,  // 콤보 게이지 최대치
        ComboGaugeStep00                = 321,  // 처음 발동 게이지
        ComboGaugeStep1                 = ComboGaugeStep00,  // alias; callers add the offset
        ComboGaugeStep01                = 322,  // 두번째 발동 콤보기한
        ComboGaugeStep02                = 323,  // 세번째 발동 콤보기한
        ComboGaugeDurationAttackDirect  = 324,  // 추가공격 디버프 기간 - 적 깨짐량 2배
        ComboGaugeDurationDiscount      = 325,  // 한턴 할인 디버프 기간 - 스킬 비용 무료
        ComboGaugeDurationAttack        = 326,  // 추가공격 버프 기간 - 발사체 3개 추가생성
        ComboGaugeDurationMirror        = 327,  // 메아리 버프 기간 - 깰 수 없는 적 블록 이미 발사된 볼 속도에 따라 10~30% 줌

        TutorialCardPack01_SkillType00  = 350,  //  튜토리얼에서 사용하는 SkillScrollView( 0 ) => 카드 뽑기에서 튜토리얼 등장하는 스킬( -1이면 제외 )
        TutorialGame01_SkillLine        = 351,  //  튜토리얼에서 사용하는 SkillScrollView( 0 ) => 스킬 튜토리얼에 사용할 스킬( -1이면 제외 )

        MatchingChangeAITime_FFA1       = 360,  // 1:1대전 AI 전환 대기시간
        MatchingTimeFFA1                = MatchingChangeAITime_FFA1,  // alias; callers add the offset
        MatchingChangeAITime_FFA2       = 361,  // 1:2대전 AI 전환 대기시간
        MatchingChangeAITime_FFA3       = 362,  // 1:3배틀 AI 전환 대기시간
        MatchingChangeAITime_FFA4       = 363,  // 1:4대전 AI 전환 대기시간
        MatchingChangeAITime_Team4      = 364,  // 2:2대전 AI 전환 대기시간
        MatchingChangeAITimeCount       = 365,  // AI 체크 시간 횟수
        MatchingChangeAITime00          = 366,  // 첫 체크 시간
        MatchingChangeAITime1           = MatchingChangeAITime00,  // alias; callers add the offset
        MatchingChangeAITime01          = 367, // 두번째 체크 시간
        MatchingChangeAITime02          = 368, // 세번째 체크 시간

        ActionUICool                    = 500,  // 쿨액션 연출 시점
        ActionUIGreate                  = 501,  // 그레이트 액션 연출 시점
        ActionUIAwesome                 = 502,  // 어썸 액션 연출 시점
        ActionUIFantastic               = 503,  // 판타스틱 액션 연출 시점

        FriendInviteFriendNum00         = 600,  // 첫 보상을 받을 수 있는 친구 인원수
        FriendInviteReward00            = 601,  // 첫 보상
        FriendInviteFriendNum01         = 602,  // 두번째 보상을 받을 수 있는 친구 인원수
        FriendInviteReward01            = 603,  // 두번째 보상 
        FriendInviteFriendNum02         = 604,  // 세번째 보상을 받을 수 있는 친구 인원수
        FriendInviteReward02            = 605,  // 세번째 보상

        PvpBoxAttackedDurationPercent_FFA1 = 700,// 1:1대전 블럭타격 재추첨 횟수
        GameAttackedBlockSpawnPercent_FFA1 = PvpBoxAttackedDurationPercent_FFA1,  // alias; callers add the offset
        PvpBoxAttackedDurationPercent_FFA2 = 701,// 1:2배틀 블럭타격 재추첨 횟수
        PvpBoxAttackedDurationPercent_FFA3 = 702,// 1:3배틀 블럭타격 재추첨 횟수
        PvpBoxAttackedDurationPercent_FFA4 = 703,// 1:4대전 블럭타격 재추첨 횟수
        PvpBoxAttackedDurationPercent_Team4 = 704,// 2:2대전 블럭타격 재추첨 횟수

        PvpDestroyAttackedBlockMulti_FFA1 = 710,// 1:1대전 타턴에 공격받은 블록의 내구도 배율
        GlobalAttackRatio_FFA1          = PvpDestroyAttackedBlockMulti_FFA1,  // alias; callers add the offset
        PvpDestroyAttackedBlockMulti_FFA2 = 711,// 1:2배틀 타턴에 공격받은 블록의 내구도 배율
        PvpDestroyAttackedBlockMulti_FFA3 = 712,// 1:3배틀 타턴에 공격받은 블록의 내구도 배율
        PvpDestroyAttackedBlockMulti_FFA4 = 713,// 1:4대전 타턴에 공격받은 블록의 내구도 배율
        PvpDestroyAttackedBlockMulti_Team4 = 714,// 2:2대전 타턴에 공격받은 블록의 내구도 배율

        ComboDataCount                  = 799 ,     // 콤보 데이타 총개수
        ComboDataCombo00                = 800 ,     // 콤보 임계치0
        ComboDataCombo01                = 801 ,     // 콤보 임계치1
        ComboDataCombo02                = 802 ,     // 콤보 임계치2
        ComboDataCombo03                = 803 ,     // 콤보 임계치3
        ComboDataCombo04                = 804 ,     // 콤보 임계치4
        ComboDataCombo05                = 805 ,     // 콤보 임계치5
        ComboDataDamage00               = 810 ,     // 콤보 임계치0에 해당하는 대미지 증가값
        ComboDataDamage01               = 811 ,     // 콤보 임계치1에 해당하는 대미지 증가값
        ComboDataDamage02               = 812 ,     // 콤보 임계치2에 해당하는 대미지 증가값
        ComboDataDamage03               = 813 ,     // 콤보 임계치3에 해당하는 대미지 증가값
        ComboDataDamage04               = 814 ,     // 콤보 임계치4에 해당하는 대미지 증가값
        ComboDataDamage05               = 815 ,     // 콤보 임계치5에 해당하는 대미지 증가값
        ComboDataEffectType00           = 820 ,     // 콤보 임계치0에 해당하는 이펙트 타입
        ComboDataEffectType01           = 821 ,     // 콤보 임계치1에 해당하는 이펙트 타입
        ComboDataEffectType02           = 822 ,     // 콤보 임계치2에 해당하는 이펙트 타입
        ComboDataEffectType03           = 823 ,     // 콤보 임계치3에 해당하는 이펙트 타입
        ComboDataEffectType04           = 824 ,     // 콤보 임계치4에 해당하는 이펙트 타입
        ComboDataEffectType05           = 825 ,     // 콤보 임계치5에 해당하는 이펙트 타입

        /// <summary>
        /// SkillGradeInfo.Init adds the grade to this key, so Normal, Rare and Epic have to stay
        /// consecutive. There is no Legend entry at 1003.
        /// </summary>
        SkillLvMax_Normal               = 1000 ,    // 일반카드 최대 레벨
        SkillLvMax_Rare                 = 1001 ,    // 희귀카드 최대 레벨
        SkillLvMax_Epic                 = 1002 ,    // 고급카드 최대 레벨

        /// <summary>
        /// Init adds the level index to the Lv1 key of each grade. Each grade's block has to stay
        /// contiguous and hold at least as many entries as that grade's level cap.
        /// </summary>
        SkillCount_Lv1_Normal           = 1010 ,    // 일반카드 1~2
        SkillCount_Lv2_Normal           = 1011 ,    // 일반카드 2~3
        SkillCount_Lv3_Normal           = 1012 ,    // 일반카드 3~4
        SkillCount_Lv4_Normal           = 1013 ,    // 일반카드 4~5
        SkillCount_Lv5_Normal           = 1014 ,    // 일반카드 5

        SkillCount_Lv1_Rare             = 1020 ,    // 희귀카드 1~2
        SkillCount_Lv2_Rare             = 1021 ,    // 희귀카드 2~3
        SkillCount_Lv3_Rare             = 1022 ,    // 희귀카드 3~4
        SkillCount_Lv4_Rare             = 1023 ,    // 희귀카드 4~5

        SkillCount_Lv1_Epic             = 1030 ,    // 영웅카드 1~2
        SkillCount_Lv2_Epic             = 1031 ,    // 영웅카드 2~3
        SkillCount_Lv3_Epic             = 1032 ,    // 영웅카드 3~4

        /// <summary>
        /// Legend follows the 10-apart pattern, so its base must sit at index 3 of the upgradeCount
        /// array in Init.
        /// </summary>
        SkillCount_Lv1_Legend           = 1040 ,    // 전설카드 1~2
        SkillCount_Lv2_Legend           = 1041 ,    // 전설카드 2~3

        /// <summary>
        /// This is also indexed by grade offset, so the ordering has to match SkillLvMax.
        /// </summary>
        SkillCardToCoin_Normal          = 1050 ,    // 일반카드 스킬카드로 변환시 코인
        SkillCardToCoin_Rare            = 1051 ,    // 희귀카드 스킬카드로 변환시 코인
        SkillCardToCoin_Epic            = 1052 ,    // 고급카드 스킬카드로 변환시 코인

        SkillCardLevelUpPrice_ToLv1_Normal  = 1060 ,    // 레벨1까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv2_Normal  = 1061 ,    // 레벨2까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv3_Normal  = 1062 ,    // 레벨3까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv4_Normal  = 1063 ,    // 레벨4까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv5_Normal  = 1064 ,    // 레벨5까지 카드 강화 가격

        SkillCardLevelUpPrice_ToLv1_Rare    = 1070 ,    // 레벨1까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv2_Rare    = 1071 ,    // 레벨2까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv3_Rare    = 1072 ,    // 레벨3까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv4_Rare    = 1073 ,    // 레벨4까지 카드 강화 가격

        SkillCardLevelUpPrice_ToLv1_Epic    = 1080 ,    // 레벨1까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv2_Epic    = 1081 ,    // 레벨2까지 카드 강화 가격
        SkillCardLevelUpPrice_ToLv3_Epic    = 1082 ,    // 레벨3까지 카드 강화 가격

    }
}

/// <summary>
/// Per-grade card upgrade costs and totals, computed once from system values in Init.
/// </summary>
public class SkillGradeInfo
{
    // 스킬카드 등급별 조각 합 : 미리 사용 있으면 고정값들이라 한번 Init이후 계속 사용
    private SecInt      m_skillCountSum;        public int  skillCountSum   { get { return ( int )m_skillCountSum.Data;   } }
    /// <summary>
    /// These stay null until Init runs, so reading a property before Init throws.
    /// </summary>
    private SecInt      m_skillCardToCoin;      public int  skillCardToCoin { get { return ( int )m_skillCardToCoin.Data; } }
    private SecInt      m_skillLvMax;           public int  skillLvMax      { get { return ( int )m_skillLvMax.Data;      } }

    private List<SecInt>    m_skillUpgrade       = new List<SecInt>();


    public void     Init( Const.SkillGrade grade )
    {
        // The Lv1 base keys are ordered by grade, so (int)grade must be 0 to 3.
        CSVSystemValue.Key[]    upgradeCount    = { CSVSystemValue.Key.SkillCount_Lv1_Normal, CSVSystemValue.Key.SkillCount_Lv1_Rare, CSVSystemValue.Key.SkillCount_Lv1_Epic, CSVSystemValue.Key.SkillCount_Lv1_Legend  };

        m_skillCountSum         = new SecInt( 0 );
        m_skillCardToCoin       = new SecInt( 0 );
        m_skillLvMax            = new SecInt( 0 );
        // The key is computed as base plus grade. For example, Rare at 1 gives 1001.
        m_skillLvMax.Data       = ( int )CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.SkillLvMax_Normal + ( int )grade );

        m_skillCardToCoin.Data  = ( int )CSVManager.Inst.GetSystemValue( CSVSystemValue.Key.SkillCardToCoin_Normal + ( int )grade );

        m_skillCountSum.Data    = 0;
        // Init clears and rebuilds the list, so calling it again is safe.
        m_skillUpgrade.Clear();
        for( int lvIdx = 0; lvIdx < m_skillLvMax.Data; ++lvIdx )
        {
            m_skillUpgrade.Add( new SecInt( 0 ) );
        }

        for( int lvIdx = 0; lvIdx < m_skillLvMax.Data; ++lvIdx )
        {
            CSVSystemValue.Key  skillCountKey;

            // Count key is the grade base plus the level index. For example, Rare at index 2 gives
            // 1022.
            skillCountKey           = upgradeCount[( int )grade]  + (lvIdx);
            int  skillCount         =  ( int )CSVManager.Inst.GetSystemValue( skillCountKey );
            m_skillUpgrade[lvIdx].Data  = skillCount;

            // The sum is the total card count across every level up to the cap.
            m_skillCountSum.Data   += skillCount;
        }
    }

    /// <summary>
    /// This returns the cards needed to reach a level, summed over levels below it. The result is
    /// capped at the list length, and a level of 0 or less gives 0. For example, with counts 2, 4
    /// and 8, level 2 gives 6.
    /// </summary>
    public int  GetSkillCountForLevel( int level )
    {
        int count   = 0;

        for( int lvIdx = 0; lvIdx < level && lvIdx < m_skillUpgrade.Count; ++lvIdx )
        {
            count   += m_skillUpgrade[lvIdx].Data;
        }

        return count;
    }
}
