/*
 * Fills one package card from an in-app purchase row. Init looks up the package contents by the
 * row's key, writes each Cash, Coin or PremiumPack count to its label, and sets the sale percent
 * and the won, dollar and China prices. UpdatePriceUI then shows at most one price group, chosen
 * by the China-only flag or by the store currency.
 */
using System.Collections.Generic;
using UnityEngine;

public class PremiumPackageItem : MonoBehaviour
{
    public UILabel m_goFreePremiumPack;
    public UILabel m_goCoin;
    public UILabel m_goCash;
    public UILabel m_goSalePercent;

    public GameObject m_goPriceWon;
    public UILabel m_goPriceWonOrigin;
    public UILabel m_goPriceWonPrice;

    public GameObject m_goPriceDollar;
    public UILabel m_goPriceDollarOrigin;
    public UILabel m_goPriceDollarPrice;

    public GameObject m_goPriceChina;
    public UILabel m_goPriceChinaOrigin;
    public UILabel m_goPriceChinaPrice;

    public void Init(CSVInAppPurchaseInfo csvInAppPurchase)
    {
        List<CSVPackageInfo> csvList = new List<CSVPackageInfo>();
        // On a missing key this returns early, leaving every label unset, including the prices.
        if (!CSVManager.Inst.packageInfo.TryGetValue(csvInAppPurchase.key, out csvList))
        {
            Debug.LogError(string.Format("[PremiumPakagePopup] Invalid CSVInAppPurchase Key:{0}", csvInAppPurchase));
            return;
        }

        for (var i = 0; i < csvList.Count; i++)
        {
            var csv = csvList[i];
            // Rows whose inAppPurchaseKey differs from the looked-up key are skipped. If two rows
            // share a category, the later row's count overwrites the earlier one.
            if (csvInAppPurchase.key != csv.inAppPurchaseKey)
            {
                continue;
            }

            switch (csv.itemCategory)
            {
                case (int)Const.ItemCategory.Cash:
                    m_goCash.SetParam(csv.count);
                    break;
                case (int)Const.ItemCategory.Coin:
                    m_goCoin.SetParam(csv.count);
                    break;
                case (int)Const.ItemCategory.PremiumPack:
                    m_goFreePremiumPack.SetParam(csv.count);
                    break;
                default:
                    Debug.LogError(string.Format("[PackageUI] Package Only Cash, Coin, PremiumPack Item! Error CSVPackageInfo Key:{0}", csv.key));
                    break;
            }
        }

        m_goSalePercent.SetParam(csvInAppPurchase.salePlusPercent);
        m_goPriceWonPrice.SetParam(csvInAppPurchase.priceWon);
        m_goPriceWonOrigin.SetParam(csvInAppPurchase.originPriceWon);
        m_goPriceDollarPrice.SetParam(csvInAppPurchase.priceDollar);
        m_goPriceDollarOrigin.SetParam(csvInAppPurchase.originPriceDollar);
        m_goPriceChinaPrice.SetParam(csvInAppPurchase.priceChina);
        m_goPriceChinaOrigin.SetParam(csvInAppPurchase.originPriceChina);

        UpdatePriceUI();
    }

    void UpdatePriceUI()
    {
        // China-only mode shows the China prices. Otherwise the won group shows only for KRW and
        // the dollar group only for USD, so any other currency shows no price group.
        if (Content.isChinaPriceOnly)
        {
            // 중국의 경우 중국 전용 가격을 보여준다.
            m_goPriceWon.gameObject.SetActive(false);
            m_goPriceDollar.gameObject.SetActive(false);
            m_goPriceChina.gameObject.SetActive(true);
        }
        else
        {
            var selectedCurrency = Prime31.IABManager.Inst.currencyCode;
            m_goPriceWon.gameObject.SetActive(Prime31.IABManager.CurrencyCode.KRW == selectedCurrency);
            m_goPriceDollar.gameObject.SetActive(Prime31.IABManager.CurrencyCode.USD == selectedCurrency);
            m_goPriceChina.gameObject.SetActive(false);
        }
    }
}
