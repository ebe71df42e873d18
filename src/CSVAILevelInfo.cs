/// <summary>
/// One AI opponent level: the rating range it plays at and its ball settings.
/// </summary>
public class CSVAILevelInfo
{
	/// <summary>
	/// Fixed levels of the two tutorial games; the other keys are the rating levels and the
	/// beginner levels (95 to 99).
	/// </summary>
	public enum Key
	{
		Tutorial01 = 100,
		Tutorial02 = 101,
	}

	public int key;
	public int eloNumMin;
	public int eloNumMax;
	public int addBall;
	public int selectBallPercent;
}
