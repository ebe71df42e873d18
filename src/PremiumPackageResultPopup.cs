/*
 * Shows the contents of a package that was just bought. The param subclass carries the purchased
 * in-app key, InitUI fills both the beginner and expert content panels from the package table, and
 * Init then shows only the panel whose key matches. The go-to-shop button switches the lobby page
 * and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Init casts its PopupParam to this type, so this popup must be opened with it; passing a plain
/// PopupParam throws an InvalidCastException.
/// </summary>
class PremiumPackageResultParam : PopupParam
{
    private int m_inAppPurchaseKey;

    public PremiumPackageResultParam(PopupManager.PopupType popupType, int inAppPurchaseKey, Popup.Callback func) : base(popupType, func)
    {
        m_inAppPurchaseKey = inAppPurchaseKey;
    }

    public int inAppPurchaseKey
    {
        get { return m_inAppPurchaseKey; }
    }
}

/// <summary>
/// Serializable so that its labels appear as nested fields in the popup's inspector.
/// </summary>
[System.Serializable]
public class PackageResultUI
{
    // 프리미엄팩 개수
    public UILabel m_goFreePremiumPack;

    public UILabel m_goCoin;
    public UILabel m_goCash;

    public void Init(CSVInAppPurchaseInfo csvInAppPurchase)
    {
        List<CSVPackageInfo> csvList = new List<CSVPackageInfo>();
        // A missing key logs an error and leaves all three labels unset.
        if (!CSVManager.Inst.packageInfo.TryGetValue(csvInAppPurchase.key, out csvList))
        {
            Debug.LogError(string.Format("[PremiumPakagePopup] Invalid CSVInAppPurchase Key:{0}", csvInAppPurchase));
            return;
        }

        for (var i = 0; i < csvList.Count; i++)
        {
            var csv = csvList[i];
            // Skips rows belonging to another purchase key. A later row of the same category
            // overwrites the label set by an earlier one.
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
    }
}

public class PremiumPackageResultPopup : Popup
{
    private const int InAppKeyBeginner = 1000;
    private const int InAppKeyExpert = 1001;

    public GameObject m_goBeginner;
    public GameObject m_goExpert;

    public PackageResultUI m_goPackageBeginner;
    public PackageResultUI m_goPackageExpert;

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);

        InitUI();

        PremiumPackageResultParam sParam = (PremiumPackageResultParam)param;
        // A key other than the two constants changes neither panel, so both keep their previous
        // active states.
        switch (sParam.inAppPurchaseKey)
        {
            case InAppKeyBeginner:
                m_goBeginner.SetActive(true);
                m_goExpert.SetActive(false);
                break;
            case InAppKeyExpert:
                m_goBeginner.SetActive(false);
                m_goExpert.SetActive(true);
                break;
        }
    }

    void InitUI()
    {
        CSVInAppPurchaseInfo csvInAppPurchaseBeginner;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyBeginner, out csvInAppPurchaseBeginner))
        {
            Debug.LogError(string.Format("[Package] Invalid InAppPurchase Key:{0}", InAppKeyBeginner));
        }
        m_goPackageBeginner.Init(csvInAppPurchaseBeginner);

        CSVInAppPurchaseInfo csvInAppPurchaseExpert;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyExpert, out csvInAppPurchaseExpert))
        {
            Debug.LogError(string.Format("[Package] Invalid InAppPurchase Key:{0}", InAppKeyExpert));
        }
        // Both panels are filled on every Init, even though only one is shown.
        m_goPackageExpert.Init(csvInAppPurchaseExpert);
    }

    public void OnClickedGotoShop()
    {
        // Switches the page before the close fade starts.
        LobbyStage.Inst.SetPage(LobbyStage.Page.Shop, true);
        ClosePopup();
    }
}
