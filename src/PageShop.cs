/*
 * Runs the shop page: card packs bought with coin, with cash or from free premium packs, and a
 * list of purchasable items split into a cash section and a coin section. Reload rebuilds the item
 * list from the purchase table and sizes the background, while LateUpdate refreshes the card-pack
 * buttons every frame. Card-pack and cash-priced item purchases go from click handler to
 * confirmation popup, then to a request coroutine whose result callback opens a popup or notice.
 * m_csvPurchase carries the chosen item from the click to its request and result, and the static
 * Inst exposes the page set in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plain holder of one card-pack result entry, filled field by field from the constructor.
/// </summary>
public class CardPackResultData
{
  public CSVSkillInfo csv;
  public int resultCount;
  public int addCount;
  public bool isNew;
  public int addCoin;

  public CardPackResultData(CSVSkillInfo _csv, int _resultCount, int _addCount, bool _isNew, int _addCoin)
  {
    this.csv = _csv;
    this.resultCount = _resultCount;
    this.addCount = _addCount;
    this.isNew = _isNew;
    this.addCoin = _addCoin;
  }
}

public class PageShop : PageListPage, IShopItem
{
  /// <summary>
  /// Assigned in Awake, so it points at the most recently awakened PageShop and is null before any
  /// Awake.
  /// </summary>
  private static PageShop m_inst;
  public static PageShop Inst
  {
    get
    {
      return m_inst;
    }
  }

  //////////////////////////////////////////////////////////////////////
  // BgList

  private const int       BgListDefaultHeight = 150;
  private const int       BgListOutline       = 4;
  /// <summary>
  /// Gap added twice in the background height, and once between the cash section and the coin
  /// section.
  /// </summary>
  private const int       BgListGabHeight     = 54;

  public UISprite         m_goBgList              = null;
  public UISprite         m_goBgListOutline       = null;
  public GameObject       m_goBgBottomForScroll   = null;

  //////////////////////////////////////////////////////////////////////
  // CardPack

  private const float     CardPackCashEffectTimeDelayFirst = 2f;
  private const float     CardPackCashEffectTimeDelay      = 4f;
  /// <summary>
  /// Next Time.time at which the cash pack effect replays; SetPageMyself(true) pushes it
  /// CardPackCashEffectTimeDelayFirst ahead.
  /// </summary>
  private float           m_cardPackCashEffectTime = 0f;

  public EffectParticle   m_goCardPackCashEffect          = null;
  
  public GameObject       m_goCardPackCoinEnable          = null;
  public GameObject       m_goCardPackCoinDisable         = null;
  public UILabel[]        m_goCardPackCoinPrice           = null;
  public UILabel          m_goCardPackCoinLeftCount       = null;
  public UILabel          m_goCardPackCoinLeftTime        = null;
  
  public GameObject       m_goCardPackCash                = null;
  public UILabel          m_goCardPackCashPrice           = null;
  
  public GameObject       m_goCardPackFreePremiumPack     = null;
  public UILabel          m_goCardPackFreePremiumPackCount = null;

  //////////////////////////////////////////////////////////////////////
  // ShopItemCash

  public GameObject         m_prefabShopItem        = null;

  public GameObject         m_parentShopItemCash    = null;
  private UIGrid            m_gridCash              = null;
  
  //////////////////////////////////////////////////////////////////////
  // ShopItemCoin

  public GameObject         m_goShopItemCoin        = null;
  public GameObject         m_parentShopItemCoin    = null;
  private UIGrid            m_gridCoin              = null;

  public UIPanel            m_goScrollPanel         = null;
  private Vector3           m_panelPos;
  public UIScrollView       m_goScrollView          = null;

  /////////////////////////////////////////////////////////////////////

  private CSVInAppPurchaseInfo        m_csvPurchase   = null;
  private List<ShopItem>              m_shopItemList = new List<ShopItem>();

  /////////////////////////////////////////////////////////////////////
  // Lifetime

  void Awake()
  {
    m_inst = this;
    m_panelPos = m_goScrollPanel.transform.localPosition;
  }
  
  void LateUpdate()
  {
    UpdateCardPackCoinUI();
    UpdateCardPackCashUI();
  }

  private void UpdateCardPackCashUI()
  {
    // Replays the effect every CardPackCashEffectTimeDelay seconds; the first replay after showing
    // the page waits the shorter first delay.
    if (Time.time > m_cardPackCashEffectTime)
    {
      m_goCardPackCashEffect.gameObject.SetActive(true);
      m_goCardPackCashEffect.Play();
      m_cardPackCashEffectTime = Time.time + CardPackCashEffectTimeDelay;
    }

    // While free premium packs remain, the free-pack button replaces the cash button and shows the
    // count.
    if (UserData.Inst.freePremiumPack > 0)
    {
      m_goCardPackCash.SetActive(false);
      m_goCardPackFreePremiumPack.SetActive(true);
      m_goCardPackFreePremiumPackCount.SetParam(UserData.Inst.freePremiumPack);
    }
    else
    {
      m_goCardPackCash.SetActive(true);
      m_goCardPackFreePremiumPack.SetActive(false);
    }
  }

  private void UpdateCardPackCoinUI()
  {
    for (int i = 0; i < m_goCardPackCoinPrice.Length; i++)
    {
      m_goCardPackCoinPrice[i].SetParam(UserData.Inst.GetCardPackCoinPrice());
    }

    int leftCount = UserData.Inst.dynamic.cardPackCoinLeftCount;
    int maxCount = Const.Inst.CardPackCoinCountMax;
    m_goCardPackCoinLeftCount.text = string.Format("{0}/{1}", leftCount, maxCount);

    // With no coin packs left, the disabled button shows a countdown to the next UTC day; for
    // example 7384 seconds gives 2, 3 and 4.
    if (leftCount == 0)
    {
      m_goCardPackCoinEnable.SetActive(false);
      m_goCardPackCoinDisable.SetActive(true);

      int leftTimeSecond = Help.GetTomorrowLeftTimeUtc();
      int hour = leftTimeSecond / 60 / 60;
      int minute = leftTimeSecond / 60 % 60;
      int second = leftTimeSecond % 60;

      m_goCardPackCoinLeftTime.SetParam(hour, minute, second);
    }
    else
    {
      m_goCardPackCoinEnable.SetActive(true);
      m_goCardPackCoinDisable.SetActive(false);
    }
  }
  
  public override void Reload()
  {
    base.Reload();

    int cardPackCashPrice = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.CardPackCashPrice);
    m_goCardPackCashPrice.SetParam(cardPackCashPrice);

    for (int i = 0; i < m_goCardPackCoinPrice.Length; i++)
    {
      m_goCardPackCoinPrice[i].SetParam(UserData.Inst.GetCardPackCoinPrice());
    }

    UpdateCardPackCoinUI();

    // Items are destroyed at once, before new ones are added under the same parents.
    for (int i = 0; i < m_shopItemList.Count; i++)
    {
      NGUITools.DestroyImmediate(m_shopItemList[i].gameObject);
    }
    m_shopItemList.Clear();

    SortedList<int, CSVInAppPurchaseInfo> listCash = new SortedList<int, CSVInAppPurchaseInfo>();
    SortedList<int, CSVInAppPurchaseInfo> listCoin = new SortedList<int, CSVInAppPurchaseInfo>();    
    // Only rows with showShop set are listed; category 1 goes to the coin section, 2 to the cash
    // section, and other categories are skipped. Keys are shopOrder, so a repeated order within
    // one section makes Add throw.
    foreach (KeyValuePair<int, CSVInAppPurchaseInfo> iter in CSVManager.Inst.inAppPurchaseInfo)
    {
      var csv = iter.Value;
      if (csv.showShop == false)
      {
        continue;
      }

      switch (csv.itemCategory)
      {
      case 1: listCoin.Add(csv.shopOrder, csv); break;
      case 2: listCash.Add(csv.shopOrder, csv); break;
      }
    }
    
    // index runs on across both loops, so the first coin item gets index listCash.Count.
    int index = 0;
    foreach (KeyValuePair<int, CSVInAppPurchaseInfo> iter in listCash)
    {
      var csv = iter.Value;

      ShopItem item = LoadAndInitShopItem(m_parentShopItemCash, csv, index);
      m_shopItemList.Add(item);

      index++;
    }
    
    foreach (KeyValuePair<int, CSVInAppPurchaseInfo> iter in listCoin)
    {
      var csv = iter.Value;

      ShopItem item = LoadAndInitShopItem(m_parentShopItemCoin, csv, index);
      m_shopItemList.Add(item);

      index++;
    }

    // Reposition
    if (m_gridCash == null)
    {
      // Grids are looked up once from the parents and cached.
      m_gridCash = m_parentShopItemCash.GetComponent<UIGrid>();
    }
    if (m_gridCoin == null)
    {
      m_gridCoin = m_parentShopItemCoin.GetComponent<UIGrid>();
    }
    m_gridCash.repositionNow = true;
    m_gridCoin.repositionNow = true;

    // BgList
    float height = listCash.Count * m_gridCash.cellHeight +
                   listCoin.Count * m_gridCoin.cellHeight +
                   BgListGabHeight * 2 +
                   BgListDefaultHeight;
    // Example: 3 cash and 2 coin rows at cell height 100 make height 300 + 200 + 108 + 150 = 758
    // and the outline 762.
    float heightOutline = height + BgListOutline;
    m_goBgList.height = (int)(height / m_goBgList.transform.localScale.y);
    m_goBgListOutline.height = (int)(heightOutline / m_goBgListOutline.transform.localScale.y);
    m_goBgBottomForScroll.transform.localPosition = new Vector3(0f, -height, 0f);
    // The coin section starts below the cash rows plus one gap: with 3 rows of 100 that is -354.
    m_goShopItemCoin.transform.localPosition = new Vector3(0f, -listCash.Count * m_gridCash.cellHeight - BgListGabHeight, 0f);
  }

  private ShopItem LoadAndInitShopItem(GameObject parent, CSVInAppPurchaseInfo csv, int index)
  {
    GameObject shopItemObj = NGUITools.AddChild(parent, m_prefabShopItem);
    ShopItem shopItem = shopItemObj.GetComponent<ShopItem>();
    // Returns null when the prefab has no ShopItem component.
    if (shopItem == null)
    {
      return null;
    }

    // The collider gets a UIDragScrollViewDouble pointing at the page's scroll view, added only
    // when the prefab lacks one.
    UIDragScrollViewDouble drag = shopItem.goCollider.gameObject.GetComponent<UIDragScrollViewDouble>();
    if (drag == null)
    {
      drag = shopItem.goCollider.gameObject.AddComponent<UIDragScrollViewDouble>();
    }
    drag.scrollViewVertical = m_goScrollView;

    shopItem.Init(index, csv, this);
    shopItem.gameObject.SetActive(true);
    return shopItem;
  }

  public override void SetPageMyself(bool myself)
  {
    base.SetPageMyself(myself);

    if (myself == false)
    {
      // Leaving the page resets the scroll view one frame later; the coroutine is started by name.
      StartCoroutine("InitScrollView");
    }
    else
    {
      m_goCardPackCashEffect.gameObject.SetActive(false);
      // Showing the page hides the cash effect until the first, shorter delay elapses.
      m_cardPackCashEffectTime = Time.time + CardPackCashEffectTimeDelayFirst;

      // 혹시라도 올라 있으면 내려야 한다.
      // 프리미엄 카드의 경우, 결과창에서 Shop 번드시 확인해줘야한다.
      if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PremiumPackage) == true)
      {
        PopupManager.Inst.ClosePopup(PopupManager.PopupType.PremiumPackage);
        UserData.Inst.userStuff.showPackage = false;
      }
    }
  }

  private IEnumerator InitScrollView()
  {
    yield return null;

    m_goScrollView.ResetPosition();
    SpringPanel.Begin(m_goScrollPanel.gameObject, m_panelPos, 35f);
  }

  //////////////////////////////////////////////////////////////////////
  // SkillGacha

  public void OnClickedSkillGachaCoin()
  {
    // check
    int price = UserData.Inst.GetCardPackCoinPrice();
    // Coin is checked before the remaining count, so a player short of coin sees the notice even
    // when no packs are left; with enough coin but zero packs left the click does nothing.
    if (UserData.Inst.coin < price)
    {
      // show notice popup
      PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(94));   // no enough coin
      return;
    }

    if (UserData.Inst.dynamic.cardPackCoinLeftCount == 0)
    {
      return;
    }

    // Localized string 93 is a format string taking the price as its first argument.
    string msg = string.Format(ExLocalization.Instance.GetString(Const.StringKey(93)), price);
    PopupManager.Inst.AddNoticeSimpleText(Notice.Type.OkCancel, msg, OnCallbackCardPackCoin);
  }

  public void OnCallbackCardPackCoin(int ret)
  {
    // A result of 0 is taken as confirmation; the left count is checked again at confirmation
    // time.
    if (ret == 0)
    {
      if (UserData.Inst.dynamic.cardPackCoinLeftCount == 0)
      {
        return;
      }

      StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByCoin,
                                                                    UserData.Inst.dynamic.cardPackCoinIdx,
                                                                    OnCallbackResultCardPackCoin));
    }
  }

  public void OnCallbackResultCardPackCoin(bool success)
  {
    if (success == true)
    {
      // The popup gets the page at index 0 of the lobby page list cast to PageShop, not this; the
      // cast throws if that entry is another type.
      PageShop pageShop = (PageShop)LobbyStage.Inst.pageList.pageList[0];
      PopupManager.Inst.AddPopup(new CardPackResultParam(PopupManager.PopupType.CardPackResult, GameServerReqSkillPackGacha.Inst.resultList, Const.SkillPackType.PurchaseByCoin, Const.SkillPackIcon.Coin, pageShop));
    }
  }

  public void OnClickedSkillGachaCash()
  {
    // check
    int price = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.CardPackCashPrice);
    // The cash pack price comes from the system value table, as in Reload, and no daily count
    // limits it.
    if (UserData.Inst.cash < price)
    {
      // show notice popup
      PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(90));   // no enough cash
      return;
    }

    string msg = string.Format(ExLocalization.Instance.GetString(Const.StringKey(92)), price);
    PopupManager.Inst.AddNoticeSimpleText(Notice.Type.OkCancel, msg, OnCallbackCardPackCash);
  }

  public void OnCallbackCardPackCash(int ret)
  {
    if (ret == 0)
    {
      // Pack index 0 is sent for cash packs, unlike coin packs, which send cardPackCoinIdx.
      StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByCash, 0, OnCallbackResultCardPackCash));
    }
  }

  public void OnCallbackResultCardPackCash(bool success)
  {
    if (success == true)
    {
      PageShop pageShop = (PageShop)LobbyStage.Inst.pageList.pageList[0];
      PopupManager.Inst.AddPopup(new CardPackResultParam(PopupManager.PopupType.CardPackResult, GameServerReqSkillPackGacha.Inst.resultList, Const.SkillPackType.PurchaseByCash, Const.SkillPackIcon.Premium, pageShop));
    }
  }
  //////////////////////////////////////////////////////////////////////
  // ShopItem

  public void OnClickedSkillGachaFreePremiumPack()
  {
    // check
    if (UserData.Inst.freePremiumPack <= 0)
    {
      // show notice popup
      PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(181));   // no enough free premium pack    
      return;
    }

    // Unlike the paid packs, this confirmation text takes no price argument.
    string msg = ExLocalization.Instance.GetString(Const.StringKey(182));
    PopupManager.Inst.AddNoticeSimpleText(Notice.Type.OkCancel, msg, OnCallbackCardPackFreePremiumPack);   // confirm
  }

  public void OnCallbackCardPackFreePremiumPack(int ret)
  {
    if (ret == 0)
    {
      // Free packs send type PurchaseByFreePremiumPack with index 0, and the result popup uses the
      // premium icon.
      StartCoroutine(UserData.Inst.SaveUserDataAndReqSkillPackGacha(Const.SkillPackType.PurchaseByFreePremiumPack, 0, OnCallbackResultCardPackFreePremiumPack));
    }
  }

  public void OnCallbackResultCardPackFreePremiumPack(bool success)
  {
    if (success == true)
    {
      PageShop pageShop = (PageShop)LobbyStage.Inst.pageList.pageList[0];
      PopupManager.Inst.AddPopup(new CardPackResultParam(PopupManager.PopupType.CardPackResult, GameServerReqSkillPackGacha.Inst.resultList, Const.SkillPackType.PurchaseByFreePremiumPack, Const.SkillPackIcon.Premium, pageShop));
    }
  }
  //////////////////////////////////////////////////////////////////////
  // ShopItem

  public void OnClickedPurchaseInApp(CSVInAppPurchaseInfo csv)
  {
    // Items priced in in-game cash are bought through the server after a confirmation; any other
    // item goes straight to UserData.PurchaseInApp.
    if (csv.priceCash > 0)
    {
      // check
      if (UserData.Inst.cash < csv.priceCash)
      {
        // show notice popup
        PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(90));   // no enough cash
        return;
      }

      // Kept for OnCallbackPurchaseCoinByCash and OnCallbackPurchaseShopItem, which both read it
      // after the popup closes.
      m_csvPurchase = csv;

      string msg = string.Format(ExLocalization.Instance.GetString(Const.StringKey(92)), csv.priceCash);
      PopupManager.Inst.AddNoticeSimpleText(Notice.Type.OkCancel, msg, OnCallbackPurchaseCoinByCash);
    }
    else
    {
      UserData.Inst.PurchaseInApp(csv);
    }
  }
  
  private void OnCallbackPurchaseCoinByCash(int ret)
  {
    // Needs both the confirmation and a stored item.
    if (ret == 0 && m_csvPurchase != null)
    {
      StartCoroutine(ProtocolManager.Inst.GetPurchaseShopItem(m_csvPurchase.key, OnCallbackPurchaseShopItem));
    }
  }

  private void OnCallbackPurchaseShopItem(int ret, ProtocolError error, int errorCode)
  {
    switch ((ProtocolState)ret)
    {
    case ProtocolState.Ok:
      {
        if (m_csvPurchase != null)
        {
          // Quest progress counts one purchase, tagged with the item's category.
          UserData.Inst.AddQuest(Const.QuestType.PurchaseShopItem, 1, m_csvPurchase.itemCategory);
        }

        // Cleared only on Ok; after an error or any other state the stored item stays until the
        // next cash purchase overwrites it.
        m_csvPurchase = null;
        PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(95));
      }
      break;

    case ProtocolState.Error:
      PopupManager.Inst.AddProtocolErroNotice((int)Protocol.PurchaseShopItem, (int)error, errorCode);
      break;
    }
  }
}
