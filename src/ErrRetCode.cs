/// <summary>
/// Result codes: kSuccess is zero, and eleven error codes run from one to eleven.
/// </summary>
public enum ErrRetCode
{
	kSuccess = 0,
	kErrInvalidUser = 1,
	kErrTimeStamp = 2,
	kErrQuerySend = 3,
	kErrQuerySave = 4,
	kErrGacha = 5,
	kErrPriceSmall = 6,
	kErrSkillCountSmall = 7,
	kErrInvalidSkillId = 8,
	kErrUnknown = 9,
	kErrInvalidRewardParam = 10,
	kErrRewardData = 11,
}
