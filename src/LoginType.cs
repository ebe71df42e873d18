/// <summary>
/// Login methods; Max equals 4, the count of members before it.
/// </summary>
public enum LoginType
{
	None = 0,
	Device,
	Platform,
	Facebook,
	Max,
}
