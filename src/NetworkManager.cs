using UnityEngine;
using System.Collections;

/// <summary>
/// The web API's sender: every request goes to m_serverURL + the php name, one at a time, through NetworkManagerBase.
/// </summary>
public class NetworkManager : NetworkManagerBase
{
	public enum GameServerType
	{
		LOCAL,
		Review,
		Release,
		ReleaseChina,
	}

	private static NetworkManager m_inst = null;

	/// <summary>
	/// The scene's NetworkManager; one is created if the scene has none.
	/// </summary>
	public static NetworkManager Inst
	{
		get
		{
			if (m_inst == null)
			{
				m_inst = (NetworkManager)FindObjectOfType(typeof(NetworkManager));
				if (m_inst == null)
					m_inst = new GameObject("NetworkManager").AddComponent<NetworkManager>();
			}
			return m_inst;
		}
	}

	// Base URL of the web API, ending in '/'.
	public string m_serverURL = "http://127.0.0.1:8080/";
	// Base URL of the BI analytics server (GlobalLog), ending in '/'.
	public string m_logURL = "http://127.0.0.1:8080/";

	public GameServerType ServerType = GameServerType.Release;
	public string ServerName = "Release";
	public int ServerMultiIdx = 0;
	public int Market = (int)MarketCode.GOOGLE;
	public string MarketURL = string.Empty;
	public string userKey = string.Empty;

	public bool isUserKeyEmpty { get { return string.IsNullOrEmpty(userKey); } }

	public override void Awake()
	{
		m_inst = this;
	}

	public IEnumerator Send(Post message, Callback callback)
	{
		yield return StartCoroutine(SendToURL(message, callback, m_serverURL));
	}

	public IEnumerator SendGetVersion(Post message, Callback callback)
	{
		yield return StartCoroutine(SendToURL(message, callback, m_serverURL));
	}

	public IEnumerator SendLogin(Post message, Callback callback)
	{
		yield return StartCoroutine(SendToURL(message, callback, m_serverURL));
	}
}
