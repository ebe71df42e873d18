/// <summary>
/// Game modes; None is -1 and the rest count up from Stage at 0.
/// </summary>
public enum GameMode
{
	None = -1,
	Stage = 0,
	PVPUser,
	PVPAI,
	PVPUserFriendly,
	PVPUserAI,
	FFA,
	Test,
}
