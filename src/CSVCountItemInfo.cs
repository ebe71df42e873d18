/// <summary>
/// Shop row for a count item. It holds the display order and visibility, plus type, count and
/// prices in SecInt fields behind int properties. shopSpriteName formats the type with at least two
/// digits, so type 7 gives "shop_countitem_07" and type 123 gives "shop_countitem_123".
/// </summary>
public class CSVCountItemInfo
{
	public int key;
	public int shopOrder;
	public bool showShop;
    public SecInt m_type = new SecInt(0);
    public SecInt m_count = new SecInt(0);
    public SecInt m_priceCash = new SecInt(0);
    public SecInt m_originPriceCash = new SecInt(0);
    public SecInt m_salePriceCashPercent = new SecInt(0);

    public int type { get { return m_type.Data; } set { m_type.Data = value; } }
    public int count { get { return m_count.Data; } set { m_count.Data = value; } }
    public int priceCash { get { return m_priceCash.Data; } set { m_priceCash.Data = value; } }
    public int originPriceCash { get { return m_originPriceCash.Data; } set { m_originPriceCash.Data = value; } }
    public int salePriceCashPercent { get { return m_salePriceCashPercent.Data; } set { m_salePriceCashPercent.Data = value; } }

    public string shopSpriteName { get { return string.Format("shop_countitem_{0:00}", m_type.Data); } }
}
