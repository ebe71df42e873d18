/*
 * Queues purchase records in memory until the server confirms them. PurchaseLog and
 * PurchaseItemLog are read-only value holders, filled once by their constructors. UserPurchaseLog
 * keeps one list of each, appended by its Add methods. Save and Load mirror both lists into
 * SecurityPlayerPrefs under indexed keys, SaveToServer sends every queued entry in one Post
 * message, and SaveResultFromServer drops from the front as many entries as the reply's counts
 * report.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Record of one purchase; all five values are fixed by the constructor and exposed read-only.
/// </summary>
public class PurchaseLog {
    private int m_time;
    private int m_itemIndex;
    private int m_amount;
    private int m_price;
    private int m_marketCode;

    public PurchaseLog(int time, int itemIndex, int amount, int price, int marketCode) {
        m_time = time;
        m_itemIndex = itemIndex;
        m_amount = amount;
        m_price = price;
        m_marketCode = marketCode;
    }

    public int time { get { return m_time; } }
    public int itemIndex { get { return m_itemIndex; } }
    public int amount { get { return m_amount; } }
    public int price { get { return m_price; } }
    public int marketCode { get { return m_marketCode; } }
}

/// <summary>
/// Like PurchaseLog, but it also carries a product id string, its only non-integer field, which
/// Save stores with SetString.
/// </summary>
public class PurchaseItemLog {
    private int m_time;
    private int m_marketCode;
    private int m_idx;
    private int m_category;
    private int m_itemId;
    private int m_itemCount;
    /// <summary>
    /// The constructor overwrites this with whatever string is passed in.
    /// </summary>
    private string m_productID = string.Empty;

    public PurchaseItemLog(int time, string productID, int marketCode, int idx, int category, int itemId, int itemCount) {
        m_time = time;
        m_productID = productID;
        m_marketCode = marketCode;
        m_idx = idx;
        m_category = category;
        m_itemId = itemId;
        m_itemCount = itemCount;
    }

    public int time { get { return m_time; } }
    public string productID { get { return m_productID; } }
    public int marketCode { get { return m_marketCode; } }
    public int idx { get { return m_idx; } }
    public int category { get { return m_category; } }
    public int itemId { get { return m_itemId; } }
    public int itemCount { get { return m_itemCount; } }
}

public class UserPurchaseLog {
    private string debugName = "UserPurchaseLog";
    /// <summary>
    /// Index 0 is the oldest entry, and SaveResultFromServer removes from this front end.
    /// </summary>
    private List<PurchaseLog> m_purchaseLog = new List<PurchaseLog>();
    private List<PurchaseItemLog> m_purchaseItemLog = new List<PurchaseItemLog>();

    public UserPurchaseLog() { }

    public bool isModified {
        get {
            // True while either list holds entries. Entries leave only through Reset, Load or
            // server confirmation.
            if (m_purchaseLog.Count > 0)            return true;
            if (m_purchaseItemLog.Count > 0)        return true;

            return false;
        }
    }

    public void Reset() {
        // Discards queued entries without saving or sending them.
        m_purchaseLog.Clear();
        m_purchaseItemLog.Clear();
    }

    public void Save() {
        // Purchase
        SecurityPlayerPrefs.SetInt("Log_PurchaseCount", m_purchaseLog.Count);
        for (int i = 0; i < m_purchaseLog.Count; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Log_Purchase{0}_Time", i), m_purchaseLog[i].time);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Purchase{0}_Item", i), m_purchaseLog[i].itemIndex);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Purchase{0}_Amount", i), m_purchaseLog[i].amount);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Purchase{0}_Price", i), m_purchaseLog[i].price);
            SecurityPlayerPrefs.SetInt(string.Format("Log_Purchase{0}_MarketCode", i), m_purchaseLog[i].marketCode);
        }
        // PurchaseItem
        SecurityPlayerPrefs.SetInt("Log_PurchaseItemCount", m_purchaseItemLog.Count);
        for (int i = 0; i < m_purchaseItemLog.Count; i++) {
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_Time", i), m_purchaseItemLog[i].time);
            // The product id is stored as a string, and Load reads it back with an empty string as
            // the fallback.
            SecurityPlayerPrefs.SetString(string.Format("Log_PurchaseItem{0}_PID", i), m_purchaseItemLog[i].productID);
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_MarketCode", i), m_purchaseItemLog[i].marketCode);
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_Idx", i), m_purchaseItemLog[i].idx);
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_Category", i), m_purchaseItemLog[i].category);
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_ItemId", i), m_purchaseItemLog[i].itemId);
            SecurityPlayerPrefs.SetInt(string.Format("Log_PurchaseItem{0}_ItemCount", i), m_purchaseItemLog[i].itemCount);
        }
    }

    public void Load() {
        // Purchase
        m_purchaseLog.Clear();
        int purchaseCount = SecurityPlayerPrefs.GetInt("Log_PurchaseCount", 0);
        for (int i = 0; i < purchaseCount; i++) {
            int time = SecurityPlayerPrefs.GetInt(string.Format("Log_Purchase{0}_Time", i), 0);
            int itemIndex = SecurityPlayerPrefs.GetInt(string.Format("Log_Purchase{0}_Item", i), 0);
            int itemAmount = SecurityPlayerPrefs.GetInt(string.Format("Log_Purchase{0}_Amount", i), 0);
            int itemPrice = SecurityPlayerPrefs.GetInt(string.Format("Log_Purchase{0}_Price", i), 0);
            int marketCode = SecurityPlayerPrefs.GetInt(string.Format("Log_Purchase{0}_MarketCode", i), 0);
            m_purchaseLog.Add(
                new PurchaseLog(time, itemIndex, itemAmount, itemPrice, marketCode)
            );
        }
        // PurchaseItem
        m_purchaseItemLog.Clear();
        int purchaseItemCount = SecurityPlayerPrefs.GetInt("Log_PurchaseItemCount", 0);
        for (int i = 0; i < purchaseItemCount; i++) {
            int time = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_Time", i), 0);
            string productID = SecurityPlayerPrefs.GetString(string.Format("Log_PurchaseItem{0}_PID", i), string.Empty);
            int marketCode = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_MarketCode", i), 0);
            int idx = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_Idx", i), 0);
            int category = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_Category", i), 0);
            int itemId = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_ItemId", i), 0);
            int itemCount = SecurityPlayerPrefs.GetInt(string.Format("Log_PurchaseItem{0}_ItemCount", i), 0);
            m_purchaseItemLog.Add(new PurchaseItemLog(time, productID, marketCode, idx, category, itemId, itemCount));
        }
    }

    public void SaveToServer(Post message) {
        Debug.Log("[SaveToServer] UserLog!!");
        int now = Help.GetUnixTimeNow();

        // Purchase
        message.AddField("purchasecount", m_purchaseLog.Count);
        for (int i = 0; i < m_purchaseLog.Count; i++) {
            int gap = now - m_purchaseLog[i].time;
            // The stored time is sent as is, not as an age measured from now.
            message.AddField(string.Format("p_time[{0}]", i), m_purchaseLog[i].time);               // Time
            message.AddField(string.Format("p_idx[{0}]", i), m_purchaseLog[i].itemIndex);
            message.AddField(string.Format("p_Amount[{0}]", i), m_purchaseLog[i].amount);
            message.AddField(string.Format("p_Price[{0}]", i), m_purchaseLog[i].price);
            message.AddField(string.Format("p_MC[{0}]", i), m_purchaseLog[i].marketCode);
        }

        message.AddField("purchaseitemcount", m_purchaseItemLog.Count);
        for (int i = 0; i < m_purchaseItemLog.Count; i++) {
            // Item entries also send their stored time unchanged.
            message.AddField(string.Format("pi_time[{0}]", i), m_purchaseItemLog[i].time);         // Time
            message.AddField(string.Format("pi_PID[{0}]", i), m_purchaseItemLog[i].productID);
            message.AddField(string.Format("pi_MC[{0}]", i), m_purchaseItemLog[i].marketCode);
            message.AddField(string.Format("pi_idx[{0}]", i), m_purchaseItemLog[i].idx);
            message.AddField(string.Format("pi_ca[{0}]", i), m_purchaseItemLog[i].category);
            message.AddField(string.Format("pi_id[{0}]", i), m_purchaseItemLog[i].itemId);
            message.AddField(string.Format("pi_count[{0}]", i), m_purchaseItemLog[i].itemCount);
        }
    }

    public bool SaveResultFromServer(XmlNode node) {
        if (node == null) {
            Debug.LogError("[UserStage] SaveResultFromServer node = null");
            return false;
        }
        // Assumes the reply counts cover the entries that were sent, which sit at the front, so
        // entries added after sending remain. A count larger than the list just empties it, thanks
        // to the non-empty guard.
        int purchaseCount = node.GetInnerValue("purchasecount").ToInt();
        for (int i = 0; i < purchaseCount; i++) {
            if (0 < m_purchaseLog.Count) m_purchaseLog.RemoveAt(0);
        }
        int purchaseItemCount = node.GetInnerValue("purchaseitemcount").ToInt();
        for (int i = 0; i < purchaseItemCount; i++) {
            if (0 < m_purchaseItemLog.Count) m_purchaseItemLog.RemoveAt(0);
        }
        return true;
    }

    /// <summary>
    /// Log
    /// </summary>
    public void AddPurchaseLog(int purchaseTime, int itemIndex, int amount, int price, int marketCode) {
        // Appends behind any entries not yet confirmed by the server.
        m_purchaseLog.Add(new PurchaseLog(purchaseTime, itemIndex, amount, price, marketCode));
    }

    public void AddPurchaseItemLog(int purchaseTime, string productID, int marketCode, int idx, int category, int itemId, int count) {
        // The product id string is kept alongside the numeric fields and goes out as pi_PID.
        m_purchaseItemLog.Add(new PurchaseItemLog(purchaseTime, productID, marketCode, idx, category, itemId, count));
    }
}
