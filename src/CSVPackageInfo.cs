/*
 * Row record for one item in a package: its in-app purchase key, item category, item index and
 * count. Each is stored in a public SecInt field and also exposed as an int property through its
 * Data member.
 */
using UnityEngine;

public class CSVPackageInfo
{
    public int key;
    public SecInt m_inAppPurchaseKey = new SecInt(0);
    public SecInt m_itemCategory = new SecInt(0);
    public SecInt m_itemIdx = new SecInt(0);
    public SecInt m_count = new SecInt(0);

    public int inAppPurchaseKey { get { return m_inAppPurchaseKey.Data; } set { m_inAppPurchaseKey.Data = value; } }
    public int itemCategory { get { return m_itemCategory.Data; } set { m_itemCategory.Data = value; } }
    public int itemIdx { get { return m_itemIdx.Data; } set { m_itemIdx.Data = value; } }
    public int count { get { return m_count.Data; } set { m_count.Data = value; } }
}
