/*
 * Popup offering two sale packages. Init fills both package cards from fixed in-app keys,
 * refreshes the display and clears the ignore-today value, and LateUpdate re-runs UpdateUI every
 * frame so the checkbox and sold-out states follow UserData. A purchase click checks the matching
 * bit in salePurchased and either shows an already-owned notice or passes the table row to
 * UserData.PurchaseInApp. ClosePopup also saves UserData.
 */
using UnityEngine;

public class PremiumPackagePopup : Popup
{
    /// <summary>
    /// The InAppKey values are keys into the in-app purchase table. The SaleFlag values are bit
    /// masks tested against salePurchased: 1 for the beginner package and 2 for the expert package.
    /// </summary>
    private const int InAppKeyBeginner = 1000;
    private const int InAppKeyExpert = 1001;
    private const int SaleFlagBeginner = 1;
    private const int SaleFlagExpert = 2;

    public GameObject m_goBeginnerEnable;
    public GameObject m_goBeginnerDisable;

    public GameObject m_goExpertEnable;
    public GameObject m_goExpertDisable;

    public PremiumPackageItem m_goBeginnerItem;
    public PremiumPackageItem m_goExpertItem;

    public GameObject m_goChecked;

    public override void Init(int panelDepth, PopupParam param)
    {
        base.Init(panelDepth, param);
        InitUI();
        UpdateUI();

        // Cleared after UpdateUI has already run, so the checkbox shows the cleared value only
        // from the next LateUpdate.
        UserData.Inst.userStuff.ignorePackageToday = 0;
    }

    public override void ClosePopup()
    {
        base.ClosePopup();

        // The save runs right after the fade coroutine starts, not after the fade finishes.
        UserData.Inst.Save();
    }

    void InitUI()
    {
        CSVInAppPurchaseInfo csvInAppPurchaseBeginner;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyBeginner, out csvInAppPurchaseBeginner))
        {
            Debug.LogError(string.Format("[Package] Invalid InAppPurchase Key:{0}", InAppKeyBeginner));
        }
        m_goBeginnerItem.Init(csvInAppPurchaseBeginner);

        CSVInAppPurchaseInfo csvInAppPurchaseExpert;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyExpert, out csvInAppPurchaseExpert))
        {
            Debug.LogError(string.Format("[Package] Invalid InAppPurchase Key:{0}", InAppKeyExpert));
        }
        m_goExpertItem.Init(csvInAppPurchaseExpert);
    }

    void LateUpdate()
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        m_goChecked.SetActive(UserData.Inst.userStuff.ignorePackageToday > 0);

        // For example, salePurchased 3 has both bits set, so both packages show their disabled
        // state; a value of 2 disables only the expert package.
        if ((UserData.Inst.dynamic.salePurchased & SaleFlagBeginner) > 0)
        {
            m_goBeginnerEnable.SetActive(false);
            m_goBeginnerDisable.SetActive(true);
        }
        else
        {
            m_goBeginnerEnable.SetActive(true);
            m_goBeginnerDisable.SetActive(false);
        }

        if ((UserData.Inst.dynamic.salePurchased & SaleFlagExpert) > 0)
        {
            m_goExpertEnable.SetActive(false);
            m_goExpertDisable.SetActive(true);
        }
        else
        {
            m_goExpertEnable.SetActive(true);
            m_goExpertDisable.SetActive(false);
        }
    }

    public void OnClickedIgnore()
    {
        // Works as a toggle. A zero value stores today's UTC date, saves and closes the popup; any
        // other value resets to zero and saves while the popup stays open.
        if (0 == UserData.Inst.userStuff.ignorePackageToday)
        {
            UserData.Inst.userStuff.ignorePackageToday = Help.GetTodayDateUtc();
            UserData.Inst.userStuff.Save();
            ClosePopup();
        }
        else
        {
            UserData.Inst.userStuff.ignorePackageToday = 0;
            UserData.Inst.userStuff.Save();
        }
    }

    public void OnClickedPurchasePackageBeginner()
    {
        if (0 < (UserData.Inst.dynamic.salePurchased & SaleFlagBeginner))
        {
            PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(Const.StringIndex.AlertAlreadyHaveItem));
            return;
        }

        CSVInAppPurchaseInfo csv;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyBeginner, out csv))
        {
            Debug.LogError(string.Format("[PageShop] CSVInAppPurchase Invalid Key:{0}", CSVInAppPurchaseInfo.PackageSale.Key_Beginner));
            return;
        }

        OnClickedPurchaseInApp(csv);
    }

    public void OnClickedPurchasePackageExpert()
    {
        if (0 < (UserData.Inst.dynamic.salePurchased & SaleFlagExpert))
        {
            PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(Const.StringIndex.AlertAlreadyHaveItem));
            return;
        }

        CSVInAppPurchaseInfo csv;
        if (!CSVManager.Inst.inAppPurchaseInfo.TryGetValue(InAppKeyExpert, out csv))
        {
            Debug.LogError(string.Format("[PageShop] CSVInAppPurchase Invalid Key:{0}", CSVInAppPurchaseInfo.PackageSale.Key_Expert));
            return;
        }

        OnClickedPurchaseInApp(csv);
    }

    /// <summary>
    /// The purchase flow itself is handled by UserData. This popup only refreshes from the
    /// salePurchased bits on each LateUpdate.
    /// </summary>
    void OnClickedPurchaseInApp(CSVInAppPurchaseInfo csv)
    {
        UserData.Inst.PurchaseInApp(csv);
    }
}
