/// <summary>
/// Login result codes: kSuccess is 0 and the rest count up implicitly, so inserting a member shifts
/// every later value.
/// </summary>
public enum LoginRetCode
{
kSuccess = 0,
kNotRegIncPasswd,
kAlreadyConnected,
kUnknown,
kConnectionForbidden,
kNewBNBId,
kInitUserFailDBError,
kWrongReservedPwd,
kWrongDigitId,
kForbiddenCountry,
kFailInvalidCyletixId,
kFailCheckCyletixId,
kFailCheckWelrizoPassport,
kNewWelrizoUser,
kNoAuthRealName,
kFailWithClientKey,
kFailCheckNewMemberShip,
kShutdownTargetUser,
kNeedAuthenNxPass,
kFailAcquireOneClickId,
kSelectedShutdownTargetUser,
}
