/*
 * Shows one in-app purchase entry: Init copies the icon, names, prices and sale badge from a
 * CSVInAppPurchaseInfo row. After that, LateUpdate decides every frame which purchase button and
 * which price label are visible, using the global Content flags and the IABManager currency code.
 * Init must run before the first LateUpdate, because UpdatePriceUI reads m_csv without a null
 * check. A click passes the stored row to the IShopItem parent.
 */
using UnityEngine;
using Prime31;

public class ShopItem : MonoBehaviour
{
    // data
    private CSVInAppPurchaseInfo m_csv;

    // ui - linked
    private IShopItem m_parent;
    public GameObject m_goSaleEnable;
    public GameObject m_goSaleDisable;
    public UISprite m_goBg;
    public UISprite m_goIcon;
    public UISprite m_goIconGlow;
    public UILabel[] m_goName;
    public GameObject m_goPurchaseDisable;
    public GameObject m_goPurchase;
    public GameObject m_goPriceWon;
    public UILabel m_goPriceWonPrice;
    public GameObject m_goPriceDollar;
    public UILabel m_goPriceDollarPrice;
	public GameObject m_goPriceChina;
	public UILabel m_goPriceChinaPrice;
	public GameObject m_goPriceCash;
	public UILabel m_goPriceCashPrice;
    public UILabel m_goSaleName;
    public UILabel m_goSalePercent;
    public BoxCollider m_goCollider;
    public Color[] m_bgColor;

    public CSVInAppPurchaseInfo csv
    {
        get { return m_csv; }
    }

    public BoxCollider goCollider 
    { 
        get { return m_goCollider; } 
    }

    public void Init(int index, CSVInAppPurchaseInfo csv, IShopItem parent)
    {
        m_csv = csv;
        m_parent = parent;
        m_goIcon.spriteName = csv.spriteName;
        m_goIconGlow.spriteName = csv.spriteGlowName;
        m_goSaleName.SetKey(csv.nameKey.ToString());
        m_goSaleName.SetParam(csv.originCount);
        m_goSalePercent.SetParam(csv.salePlusPercent);
        for (int i=0; i<m_goName.Length; ++i)
        {
            m_goName[i].SetKey(csv.nameKey.ToString());
            m_goName[i].SetParam(csv.count);
        }
        // The index picks a background colour in a repeating cycle. With 3 colours, index 4 gets
        // colour 4 % 3 = 1. An empty colour array leaves the sprite's colour unchanged.
        if (m_bgColor.Length > 0)
            m_goBg.color = m_bgColor[index % m_bgColor.Length];
        m_goPriceWonPrice.SetParam(csv.priceWon);
        m_goPriceDollarPrice.SetParam(csv.priceDollar);
        m_goPriceChinaPrice.SetParam(csv.priceChina);

        m_goPriceCashPrice.SetParam(csv.priceCash);

        // The sale badge appears only when the sold count differs from the original count.
        if (csv.count == csv.originCount)
        {
            m_goSaleEnable.SetActive(false);
            m_goSaleDisable.SetActive(true);
        }
        else
        {
            m_goSaleEnable.SetActive(true);
            m_goSaleDisable.SetActive(false);
        }
    }

    /// <summary>
    /// Because this runs every frame, changes to the Content flags or the currency code made after
    /// Init still show up without another Init call.
    /// </summary>
    void LateUpdate()
    {
        UpdatePriceUI();
    }

    private void UpdatePriceUI()
    {
		// A cash price takes precedence. Purchase is always enabled and only the cash price is
		// shown, whatever the Content flags say.
		if(m_csv.priceCash > 0){
			m_goPurchase.gameObject.SetActive(true);
			m_goPurchaseDisable.gameObject.SetActive(false);
			m_goPriceWon.gameObject.SetActive(false);
			m_goPriceDollar.gameObject.SetActive(false);
			m_goPriceChina.gameObject.SetActive(false);
			m_goPriceCash.gameObject.SetActive(true);
		}else{
	        if (Content.isInAppPurchaseDisable)
	        {
	            m_goPurchase.gameObject.SetActive(false);
	            m_goPurchaseDisable.gameObject.SetActive(true);
	        }
	        else
	        {
	            m_goPurchase.gameObject.SetActive(true);
	            m_goPurchaseDisable.gameObject.SetActive(false);
	        }

			if(Content.isChinaPriceOnly)
			{
				m_goPriceWon.gameObject.SetActive(false);
				m_goPriceDollar.gameObject.SetActive(false);
				m_goPriceChina.gameObject.SetActive(true);
				m_goPriceCash.gameObject.SetActive(false);
			}
			else
			{
				// A currency code other than KRW or USD leaves all four price objects hidden.
				IABManager.CurrencyCode currencyCode = IABManager.Inst.currencyCode;
				m_goPriceWon.gameObject.SetActive(currencyCode == IABManager.CurrencyCode.KRW);
				m_goPriceDollar.gameObject.SetActive(currencyCode == IABManager.CurrencyCode.USD);
				m_goPriceChina.gameObject.SetActive(false);
				m_goPriceCash.gameObject.SetActive(false);
			}
		}
    }

    public void OnClicked()
    {
        // Ignores clicks that arrive before Init has stored a row.
        if (m_csv == null)
            return;
        m_parent.OnClickedPurchaseInApp(m_csv);
    }
}
