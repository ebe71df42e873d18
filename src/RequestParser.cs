using UnityEngine;

/// <summary>
/// Values are implicit, and the //5 and //10 notes track positions, so update those notes if a
/// member is inserted.
/// </summary>
public enum Protocol
{
    LoadData = 0,
    SaveData,
    SaveFriend,
    GetReward,
    GetRank,
    SaveStage,//5
    LoadStage,
    SaveActionLog,
    VerifyReceipt, //결제 인증 
    RequestHeart,//하트 요청 
    SendHeart,//하트 전송  //10
    GetServerInfo,  //접속 하는 서버 정보 얻어 오기. 
    GetPurchaseItem,//상점에서 선물 받은 목록 얻어 오기 
    GetUserFriend,  //친구 목록 받아오기. 
    GetUserSearch,//친구 추가  
    SaveUserFriendRequest,//친구 요청 전송
    SaveUserFriendResponse,//친구 요청 응답
    SaveUserFriendDelete,//친구 삭제 
    DevResetUserData,//전체 데이터 초기화 
    DevUpdateUserSkill,//스킬 레벨업시 처리, 
    DevUpdateUserAttend,//출석 보상 보유 갯수 초기화 
    PurchaseShopItem, //인앱 결제 
    DevUpdateUserQuest,
    ChangeNickName,
    /// <summary>
    /// Max is 24, one past ChangeNickName, and stays last as the count.
    /// </summary>
    Max,
}

public enum ProtocolState
{
    None = -1,
    Waiting,
    Ok,
    Error,
}

public enum LoginState
{
    None = -1,
    Waiting, // 대기중 
    Ok,
    OkDiffTimestamp,
    DiffVersionNum,
    Join,
    Error,
    ErrorDiffVersionNum,
    ErrorBlockedUser
}


/// <summary>
/// Members after GS_FFA2 = 1 follow on, so GS_All is 5.
/// </summary>
public enum ServerType
{
    Invalid = -1,
    LS = 0,
    GS_FFA2 = 1,
    GS_FFA3,
    GS_FFA4,
    GS_Team4,
    GS_All,
}

/// <summary>
/// Groups restart at explicit values: 1 to 11, 20 to 21, 50 to 53 and 100 to 102. Inserting a
/// member shifts only the rest of its group.
/// </summary>
public enum ProtocolError
{
    None = 0,

    Err_VersionCheckFail,//버전 정보 얻어오기 실패 
    Err_LoginFail,//로그인 실패 
    Err_LoadServerDataFail,//서버 데이터 얻어오기 실패 
    Err_LoadServerStageFail,//스테이지 정보 얻어오기 실패 
    Err_SaveServerDataFail,//데이터 저장하기 실패 

    Err_SaveWaitTimeOut,
    Err_PurchaseSaveFail,
    Err_ToFacebookSaveGuest,
    Err_VerifyReceipt,
    Err_HeartRequestFail,//하트 요청에 실패함. 
    Err_HeartSendFail,//하트 전송하기 실패함. 

    Err_PurchaseItemFail = 20,
    Err_FriendFail,//친구 목록 받아오기 실패함. 서버 통신 실패. 

    Err_AlreadyRequest = 50,//이전 요청에 대한 응답을 아직 못받음.
    Err_NoLogin,//login 시도하지 않았는데 들어옴. 혹시 몰라 추가함.
    Err_NoGetVersion,//version 조사 시도하지 않았는데 들어옴. 혹시 몰라 추가함. 

    /// <summary>
    /// Err_ResponseFail is 53, continuing the 50 group, not the 100 group.
    /// </summary>
    Err_ResponseFail,//응답에 실패함
    Err_WWWErr = 100,//서버 통신 실패
    Err_TimeOut,//서버 시간이 지나서 배제됨.
    Err_WWWXml,//www file 은 받았으나 parse 가 실패함.
}
