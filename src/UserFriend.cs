/*
 * Keeps the player's friends and incoming friend requests, each in a dictionary keyed by nid, plus
 * one FriendInfo used for search results. Data comes either from a server XML reply through
 * LoadFromServer or from local storage through Load. Save writes both dictionaries to
 * SecurityPlayerPrefs under index-numbered keys in the layout Load reads back. Adding, deleting
 * and refreshing friends reports the new total to UserData.Inst as a FriendCount achievement, and
 * isNew flags drive IsFriendNew until SetFriendNewFalse clears them.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class UserFriend
{
    private string debugName = "UserFriend";

    private Dictionary<int, FriendInfo> m_friendList = new Dictionary<int, FriendInfo>();
    private Dictionary<int, FriendInfo> m_friendRequest = new Dictionary<int, FriendInfo>();
	/// <summary>
	/// Returned by reference through friendSearch; Reset, Save and Load never touch it.
	/// </summary>
	private FriendInfo m_friendSearch = new FriendInfo();


    /// <summary>
    /// Returns the live dictionary, not a copy. LoadFromServer replaces the dictionary object, so a
    /// reference taken earlier stops tracking later server refreshes.
    /// </summary>
    public Dictionary<int, FriendInfo> friendList
    {
        get
        {
            return this.m_friendList;
        }
    }
    public Dictionary<int, FriendInfo> friendRequest
    {
        get
        {
            return this.m_friendRequest;
        }
    }
	public FriendInfo friendSearch
	{
		get
		{
			return this.m_friendSearch;
		}
	}
	

    /// <summary>
    /// Clears memory only; stored SecurityPlayerPrefs keys stay until the next Save overwrites the
    /// counts.
    /// </summary>
    public void Reset()
    {
        m_friendList.Clear();

        m_friendRequest.Clear();
    }



    #region Save, Load

    /// <summary>
    /// Writes each count first, then one key set per entry, numbered in dictionary enumeration
    /// order with three-digit padding; for example, Friend_NickName007 holds the eighth friend.
    /// Requests store no isNew value, and isConnected is not stored for either list.
    /// </summary>
    public void Save()
    {
        int index = 0;
        SecurityPlayerPrefs.SetInt("Friend_Count", m_friendList.Count);
        foreach (KeyValuePair<int, FriendInfo> kv in m_friendList)
        {
            FriendInfo info = kv.Value;

            SecurityPlayerPrefs.SetInt(string.Format("Friend_NId{0:000}", index), info.nid);
            SecurityPlayerPrefs.SetInt(string.Format("Friend_EloNum{0:000}", index), info.eloNum);
            SecurityPlayerPrefs.SetString(string.Format("Friend_NickName{0:000}", index), info.nickName);
            SecurityPlayerPrefs.SetString(string.Format("Friend_CountryCode{0:000}", index), info.countryCode);
            SecurityPlayerPrefs.SetInt(string.Format("Friend_New{0:000}", index), info.isNew ? 1 : 0);

            index++;
        }

        index = 0;
        SecurityPlayerPrefs.SetInt("FriendReq_Count", m_friendRequest.Count);
        foreach (KeyValuePair<int, FriendInfo> kv in m_friendRequest)
        {
            FriendInfo info = kv.Value;
            SecurityPlayerPrefs.SetInt(string.Format("FriendReq_NId{0:000}", index), info.nid);
            SecurityPlayerPrefs.SetInt(string.Format("FriendReq_EloNum{0:000}", index), info.eloNum);
            SecurityPlayerPrefs.SetString(string.Format("FriendReq_NickName{0:000}", index), info.nickName);
            SecurityPlayerPrefs.SetString(string.Format("FriendReq_CountryCode{0:000}", index), info.countryCode);

            index++;
        }
    }

    /// <summary>
    /// Reads only as many entries as the stored count, so keys left from an earlier, longer save
    /// are ignored. Entries with nid 0 are skipped, and a repeated nid overwrites the earlier entry
    /// instead of adding a second one.
    /// </summary>
    public void Load()
    {
        m_friendList.Clear();
        int friendCount = SecurityPlayerPrefs.GetInt("Friend_Count", 0);
        for (int i = 0; i < friendCount; ++i)
        {
            int nid = SecurityPlayerPrefs.GetInt(string.Format("Friend_NId{0:000}", i), 0);
            int eloNum = SecurityPlayerPrefs.GetInt(string.Format("Friend_EloNum{0:000}", i), 0);
            string nickName = SecurityPlayerPrefs.GetString(string.Format("Friend_NickName{0:000}", i), string.Empty);
            string countryCode = SecurityPlayerPrefs.GetString(string.Format("Friend_CountryCode{0:000}", i), string.Empty);
            bool isNew = SecurityPlayerPrefs.GetInt(string.Format("Friend_New{0:000}", i), 0) == 1 ? true : false;

            if (nid == 0)
                continue;

            FriendInfo info = null;
            if(!m_friendList.TryGetValue(nid, out info))
            {
                info = new FriendInfo();
                m_friendList.Add(nid, info);
            }
            info.nid = nid;
            info.eloNum = eloNum;
            info.nickName = nickName;
            info.countryCode = countryCode;
            info.isNew = isNew;
        }

        // Requests load the same way, but no isNew value is read, so new request entries keep
        // whatever FriendInfo's default constructor sets.
        m_friendRequest.Clear();
        int requestCount = SecurityPlayerPrefs.GetInt("FriendReq_Count", 0);
        for (int i = 0; i < requestCount; ++i)
        {
            int nid = SecurityPlayerPrefs.GetInt(string.Format("FriendReq_NId{0:000}", i), 0);
            int eloNum = SecurityPlayerPrefs.GetInt(string.Format("FriendReq_EloNum{0:000}", i), 0);
            string nickName = SecurityPlayerPrefs.GetString(string.Format("FriendReq_NickName{0:000}", i), string.Empty);
            string countryCode = SecurityPlayerPrefs.GetString(string.Format("FriendReq_CountryCode{0:000}", i), string.Empty);

            if (nid == 0)
                continue;

            FriendInfo info = null;
            if (!m_friendRequest.TryGetValue(nid, out info))
            {
                info = new FriendInfo();

                m_friendRequest.Add(nid, info);
            }
            info.nid = nid;
            info.eloNum = eloNum;
            info.nickName = nickName;
            info.countryCode = countryCode;
        }
    }

    /// <summary>
    /// Returns false only for a null node. A missing friend_list or request_list leaves that
    /// collection as it was and still returns true.
    /// </summary>
    public bool LoadFromServer(XmlNode node)
    {
        if(node == null)
        {
            Debug.LogError("[UserFriend] LoadFromServer node = null");
            return false;
        }

        XmlNode xmlFriendList = node.SelectSingleNode("friend_list");
        if (xmlFriendList != null)
        {
            Dictionary<int, FriendInfo> newFriendList = new Dictionary<int, FriendInfo>();
            
            XmlNodeList nodeList = xmlFriendList.SelectNodes("friend");
            foreach (XmlNode friendNode in nodeList)
            {
                int nid = friendNode.GetAttrValue("nid").ToInt();
                int eloNum = friendNode.GetAttrValue("eloNum").ToInt();
                string nickName = friendNode.GetAttrValue("nickName");
                string country = friendNode.GetAttrValue("country");
                
                // Dictionary.Add throws ArgumentException if the reply lists the same nid twice.
                newFriendList.Add(nid, new FriendInfo(nid, eloNum, nickName, country, true, false));
            }

            // Clears isNew on each entry whose nid was already in the previous list, so newly
            // appearing friends keep the flag value passed to the constructor.
            foreach (KeyValuePair<int, FriendInfo> kv in newFriendList)
            {
                if (m_friendList.ContainsKey(kv.Key))
                    kv.Value.isNew = false;
            }

            // Swap
            m_friendList = newFriendList;

            // The swap above drops any friend absent from the reply, and the achievement then
            // receives the new total, for example 12 after a reply that lists 12 friends.
            UserData.Inst.AddAchievement(Const.AchievementType.FriendCount, m_friendList.Count);
        }

        XmlNode xmlRequestList = node.SelectSingleNode("request_list");
        if (xmlRequestList != null)
        {
            // Unlike the friend list, requests are cleared in place and refilled, so references to
            // m_friendRequest stay valid; a repeated nid reinitialises the existing entry instead
            // of throwing.
            m_friendRequest.Clear();

            XmlNodeList nodeList = xmlRequestList.SelectNodes("request");
            foreach (XmlNode requestNode in nodeList)
            {
                int nid = requestNode.GetAttrValue("nid").ToInt();
                int eloNum = requestNode.GetAttrValue("eloNum").ToInt();
                string nickName = requestNode.GetAttrValue("nickName");
                string country = requestNode.GetAttrValue("country");

                FriendInfo info = null;
                if(m_friendRequest.TryGetValue(nid, out info))
                {
                    info.Init(nid, eloNum, nickName, country, false, false);
                }
                else
                {
                    info = new FriendInfo(nid, eloNum, nickName, country, false, false);
                    m_friendRequest.Add(nid, info);
                }
            }
        }

        return true;
    }
    #endregion

    public bool IsFriend(int nid)
    {
        if (m_friendList.ContainsKey(nid) == false)
            return false;
        
        return true;
    }

    /// <summary>
    /// Rejects a duplicate nid with an error log and leaves the existing entry in place; otherwise
    /// it stores info by reference and reports the new count.
    /// </summary>
    public void AddFriend(FriendInfo info)
    {
        if (IsFriend(info.nid) == true)
        {
            Debug.LogError("[UserFriend] AddFriend, but already friend, nid : " + info.nid);
            return;
        }

        m_friendList.Add(info.nid, info);

        UserData.Inst.AddAchievement(Const.AchievementType.FriendCount, m_friendList.Count);
    }

    public void DeleteFriend(int nid)
    {
        if (IsFriend(nid) == false)
        {
            Debug.LogError("[UserFriend] DeleteFriend, but already not friend, nid : " + nid);
            return;
        }

        m_friendList.Remove(nid);

        UserData.Inst.AddAchievement(Const.AchievementType.FriendCount, m_friendList.Count);
    }

    /// <summary>
    /// Removes a pending request only; the friend list is not touched.
    /// </summary>
    public void DeleteRequest(int nid)
    {
        if (m_friendRequest.ContainsKey(nid) == false)
        {
            Debug.LogError("[UserFriend] DeleteRequest, but already not friend, nid : " + nid);
            return;
        }

        m_friendRequest.Remove(nid);
    }

    public void SetDisconnectAll()
    {
        foreach (KeyValuePair<int, FriendInfo> kv in m_friendList)
        {
            kv.Value.isConnected = false;
        }
    }

    /// <summary>
    /// Reads the request count through UserData.Inst.friend, not through this instance's own field.
    /// </summary>
    public bool HasRequest()
    {
        return UserData.Inst.friend.friendRequest.Count > 0;
    }

    /// <summary>
    /// Returns on the first flagged friend; an empty list gives false.
    /// </summary>
    public bool IsFriendNew()
    {
        foreach(KeyValuePair<int, FriendInfo> kv in m_friendList)
        {
            if(kv.Value.isNew)
                return true;
        }

        return false;
    }

    public void SetFriendNewFalse()
    {
        foreach (KeyValuePair<int, FriendInfo> kv in m_friendList)
        {
            if (kv.Value.isNew)
                kv.Value.isNew = false;
        }
    }
}
