/// <summary>
/// Names three ad sources with explicit integer codes 0, 1 and 2.
/// </summary>
public enum AdwareCode
{
	Admob = 0,
	UnityAds = 1,
	Max = 2,
}
