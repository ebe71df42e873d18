/// <summary>
/// Store markets from 0; Max equals 3, the count of members before it.
/// </summary>
public enum MarketCode
{
	APPLE = 0,
	GOOGLE,
	CHINA,
	Max,
}
