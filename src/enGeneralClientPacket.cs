/// <summary>
/// Client to server packet ids; 11 and 30 bracket the request ids from 12 to 29, session packets
/// start at 100, and the last member is implicitly 105.
/// </summary>
public enum enGeneralClientPacket {
kcLogin = 0,
kcSystemCmd = 9,
kcEstimateRTT = 10,
kcReqClientPacketStart = 11,
kcReqConnectToSvr = 12,
kcConnEstablished = 13,
kcReqDisconnectUser = 14,
kcReqSelectGS = 15,
kcReqConnectedUserList = 16,
kcReqFriendlyMatch = 17,
kcResFriendlyMatch = 18,
kcReqFriendlyMatchCancel = 19,
kcReqSkillPackGacha = 20,
kcReqSkillLevelUp = 21,
kcReqReward = 22,
kcReqMatching = 23,
kcReqMatchingCancel = 24,
kcReqMatchingCreateGroup = 25,
kcReqMatchingEnterGroup = 26,
kcAISessionCreate = 27,
kcAISessionLose = 28,
kcAISessionOut = 29,
kcReqClientPacketEnd = 30,
kcSessionReady = 100,
kcSessionOut = 101,
kcSessionData = 102,
kcSessionReconnect = 103,
kcSessionExitResult = 104,
kcGeneralClientPacketEnd,
}
