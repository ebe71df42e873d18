/*
 * A lazily created plain singleton that stores a session cookie string and a SimulatePlay flag.
 * Reset does nothing.
 */
using UnityEngine;

public class GameGlobalManager
{
    private static GameGlobalManager m_Instance = null;
    public string m_sessionIdent = null;
    public bool SimulatePlay = false;

    public static GameGlobalManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new GameGlobalManager();
            }
            return m_Instance;
        }
    }

    public void Reset()
    {        
    }

    public void SetSessionCookie(string s)
    {
        m_sessionIdent = s;
    }

    public string GetSessionCookie()
    {
        return m_sessionIdent;
    }
}
