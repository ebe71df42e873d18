/*
 * Serializable login identity: login type, device, platform and Facebook IDs, member number and a
 * logger flag. Changing an already set platform or Facebook ID to another value calls
 * UserData.ResetForOtherAuthID. Save and Load persist only the login type, Facebook ID, member
 * number and logger flag through SecurityPlayerPrefs. deviceName reads SystemInfo.deviceModel once
 * and caches it.
 */
using System;
using UnityEngine;

[Serializable]
public class UserAccount
{
    public LoginType m_loginType = LoginType.Device;
    public string m_deviceID = string.Empty;
    public string m_platformID = string.Empty;
    public string m_facebookID = string.Empty;

    public int m_memberNo = 0;
    public bool m_isLogger = false;
    public Texture2D profile;

    private string m_deviceName = string.Empty;
    private string debugName = "UserAccount";

    public LoginType loginType { get { return m_loginType; } set { m_loginType = value; } }
    public string deviceID { get { return m_deviceID; } set { m_deviceID = value; } }
    public string platformID
    {
        get { return m_platformID; }
        set
        {
            // Setting the same ID again, or setting it for the first time from empty, does not
            // reset user data.
            if (m_platformID != string.Empty && m_platformID != value)
                UserData.Inst.ResetForOtherAuthID();

            m_platformID = value;
        }
    }

    public string facebookID
    {
        get { return m_facebookID; }
        set
        {
            if (m_facebookID != string.Empty && m_facebookID != value)
                UserData.Inst.ResetForOtherAuthID();

            m_facebookID = value;
        }
    }

    public bool isFacebookId
    {
        get { return (m_facebookID != string.Empty); }
    }

    public int memberNo { get { return m_memberNo; } set { m_memberNo = value; } }
    public bool isLogger { get { return m_isLogger; } set { m_isLogger = value; } }

    public string deviceName
    {
        get
        {
            if (m_deviceName == string.Empty)
                m_deviceName = SystemInfo.deviceModel;

            return m_deviceName;
        }
    }

    /// <summary>
    /// Clears the IDs and member data but keeps the login type.
    /// </summary>
    public void Reset()
    {
        m_deviceID = string.Empty;

        m_platformID = string.Empty;
        m_facebookID = string.Empty;

        m_memberNo = 0;
        m_isLogger = false;
    }

    public void Save()
    {
        SecurityPlayerPrefs.SetInt("LoginType", (int)m_loginType);

        SecurityPlayerPrefs.SetString("FacebookID", m_facebookID);

        SecurityPlayerPrefs.SetInt("MemberNo", m_memberNo);
        // Stored as 1 or 0; Load treats only 1 as true.
        SecurityPlayerPrefs.SetInt("Logger",(m_isLogger == true) ? 1 : 0);
    }

    public void Load()
    {
        // When keys are missing the defaults give a Device login, no Facebook ID and member number
        // 0.
        m_loginType = (LoginType)SecurityPlayerPrefs.GetInt("LoginType", (int)LoginType.Device);
        m_facebookID = SecurityPlayerPrefs.GetString("FacebookID", string.Empty);
        m_memberNo = SecurityPlayerPrefs.GetInt("MemberNo", 0);
        m_isLogger = (SecurityPlayerPrefs.GetInt("Logger", 0) == 1) ? true : false;
    }
}
