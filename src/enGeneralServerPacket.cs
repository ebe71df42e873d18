/// <summary>
/// Server to client packet ids, with kInvalid at -1 and ksConnect at 0; no member uses 1 to 9,
/// general replies run 10 to 31, session packets run 100 to 110, and ksGeneralServerPacketEnd is
/// 111, one past the last.
/// </summary>
public enum enGeneralServerPacket {
kInvalid = -1,
ksConnect = 0,
ksEstimateRTTReply = 10,
ksLoginResult = 11,
ksSessionOut = 12,
ksResConnectToSvr = 13,
ksChannelsInfo = 14,
ksChannelsState = 15,
ksResSelectGS = 16,
ksSystemCmd = 17,
ksResConnectedUserList = 18,
ksReqFriendlyMatch = 19,
ksResFriendlyMatch = 20,
ksReqFriendlyMatchCancel = 21,
ksReqMatchingEnterGroup = 22,
ksReqMatchingGroupCancel = 23,
ksResSkillPackGacha = 24,
ksResSkillLevelUp = 25,
ksUpdateUserInfoForGameResult = 26,
ksResReward = 27,
ksResMatchingCancel = 28,
ksAISessionResult = 29,
ksServerOff = 30,
ksVersionError = 31,
ksSessionInfo = 100,
ksSessionDestroy = 101,
ksSessionReady = 102,
ksSessionGameStart = 103,
ksSessionData = 104,
ksSessionLose = 105,
ksSessionDisconnect = 106,
ksSessionReconnect = 107,
ksSessionReconnectResult = 108,
ksSessionResult = 109,
ksSessionExitResult = 110,
ksGeneralServerPacketEnd = 111,
}
