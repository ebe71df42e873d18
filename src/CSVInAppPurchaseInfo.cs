/// <summary>
/// One shop product: what it gives, its price in each market or in cash, and its store id.
/// </summary>
public class CSVInAppPurchaseInfo
{
	/// <summary>
	/// Keys of the two premium packages.
	/// </summary>
	public enum PackageSale
	{
		Key_Beginner = 1000,
		Key_Expert = 1001,
	}

	public int key;
	public int shopOrder;
	public bool showShop;
	public int nameKey;
	private SecInt m_itemCategory = new SecInt( 0 );	public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
	private SecInt m_count = new SecInt( 0 );	public int count { get { return m_count.Data; } set { m_count.Data = value; } }
	private SecInt m_originCount = new SecInt( 0 );	public int originCount { get { return m_originCount.Data; } set { m_originCount.Data = value; } }
	private SecInt m_salePlusPercent = new SecInt( 0 );	public int salePlusPercent { get { return m_salePlusPercent.Data; } set { m_salePlusPercent.Data = value; } }
	private SecInt m_priceCash = new SecInt( 0 );	public int priceCash { get { return m_priceCash.Data; } set { m_priceCash.Data = value; } }
	public int priceWon;
	public double priceDollar;
	public int priceChina;
	public int originPriceWon;
	public double originPriceDollar;
	public int originPriceChina;
	public string googleKey = string.Empty;
	public string spriteName = string.Empty;
	public string spriteGlowName = string.Empty;
}
