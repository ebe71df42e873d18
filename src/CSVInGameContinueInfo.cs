/// <summary>
/// Row record for the cash price of a continue and its original price.
/// </summary>
public class CSVInGameContinueInfo
{
	public int key;
	public int priceCash;
	public int priceCashOrigin;
}
