/*
 * Handler for buying an in-app item described by a CSVInAppPurchaseInfo row.
 */
using UnityEngine;
public interface IShopItem
{
    void OnClickedPurchaseInApp(CSVInAppPurchaseInfo csv);
}
