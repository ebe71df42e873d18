/*
 * Client-side connection and request hub for the game's socket servers, held in one MonoBehaviour
 * whose instance is published through Inst in Awake. The public On* methods start coroutines that
 * show a loading popup, connect and log in on demand, run one of the GameServerJob objects, and
 * poll it each frame until it stops waiting or its timeout runs out. When a coroutine ends, it
 * fires the job's callback once and clears it. The Send* methods build SendPacket objects field by
 * field and pass them through SendPacket, which stamps the socket's header type. Incoming packets
 * reach every registered job in the order Awake added them, and then the socket.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System;
using System.IO;

/// <summary>
/// Awake overwrites m_inst, so if two instances exist, the one that woke last becomes Inst.
/// </summary>
public class GameServerManager : MonoBehaviour
{
	private static GameServerManager m_inst = null;
	
	/// <summary>
	/// Must be assigned before any connection property is read, because isConnected and isLogin
	/// dereference it directly.
	/// </summary>
	public GameSocket m_gameSocket = null;

	/// <summary>
	/// Set by CoConnectAndLogin from the login job's result and cleared by Disconnect. The isLogin
	/// getter also clears it whenever the socket reports that it is no longer connected.
	/// </summary>
	private bool m_isLogin = false;

	/// <summary>
	/// Timeouts in seconds, measured as RealTime.time differences. Connecting, logging in,
	/// selecting a game server and most requests use 10; matching uses 60, the connected-user list
	/// 5 and a friendly match 180.
	/// </summary>
	private const float NetworkWaitTime = 10.0f;
	private const float MatchingWaitTime = 60.0f;
	private const float ConnectedUserListWaitTime = 5.0f;
	private const float FriendlyMatchWaitTime = 180.0f;



    /// <summary>
    /// The kind of server the socket targets. None means nothing has been chosen yet, and the
    /// request coroutines switch it to LS before logging in.
    /// </summary>
    public enum SocketServerType
    {
        None = -1,
        LS = 0,
        GS = 1,
    }

	/// <summary>
	/// Receives true only when the job finished within its timeout and reported success. Timeouts,
	/// failed connections and cancellations all arrive as false.
	/// </summary>
	public delegate void Callback(bool success);

    public static GameServerManager Inst
    {
        get { return m_inst; }
    }

	public GameSocket gameSocket
    {
        get { return m_gameSocket; }
    }

	public bool isConnected
    {
        get { return m_gameSocket.isConnected; }
    }

    public bool isLogin
    {
        get 
        {
            // Reading this property has a side effect: a dropped socket resets the cached login
            // flag, so after a reconnect, isLogin stays false until a new login succeeds.
            if (!m_gameSocket.isConnected)
            {
                m_isLogin = false;
            }
            return m_isLogin; 
        }
    }

	public List<SocketServerInfo> lsList
    {
        get { return m_lsList; }
    }

    public bool stopMatching
    {
        get { return m_stopMatching; }
    }

    public bool stopFriendlyMatch
    {
        get { return m_stopFriendlyMatch; }
    }

    /// <summary>
    /// True from the moment CoReconnectAndSyncGame stores its callback on the reconnect job until
    /// that callback is fired and cleared.
    /// </summary>
    public bool isReconnectingSession
    {
        get { return (m_reconnectGame.callback != null); }
    }



	/// <summary>
	/// Login server candidates. SetServerType picks one at random when LS is chosen without
	/// explicit info, and leaves the current server unchanged if the list is empty.
	/// </summary>
	private List<SocketServerInfo> m_lsList = new List<SocketServerInfo>();

    private GameServerPublicRecv m_publicRecv = new GameServerPublicRecv();
    private GameServerConnectAndLogin m_connectAndLogin = new GameServerConnectAndLogin();
    private GameServerMatch m_match = new GameServerMatch();
    private GameServerPlayGame m_playGame = new GameServerPlayGame();
    private GameServerReconnectGame m_reconnectGame = new GameServerReconnectGame();
    private GameServerExitResultGame m_exitResultGame = new GameServerExitResultGame();
    private GameServerSelectGS m_selectGS = new GameServerSelectGS();
    private GameServerReqConnectedUserList m_reqConnectedUserList = new GameServerReqConnectedUserList();
    private GameServerReqFriendlyMatch m_reqFriendlyMatch = new GameServerReqFriendlyMatch();
    private GameServerReqSkillPackGacha m_reqSkillPackGacha = new GameServerReqSkillPackGacha();
    private GameServerReqSkillLevelUp m_reqSkillLevelUp = new GameServerReqSkillLevelUp();
    private GameServerReqReward m_reqReward = new GameServerReqReward();
    /// <summary>
    /// Every job that receives incoming packets. Awake fills it, and ProcessReceivePacket delivers
    /// to the jobs in that same order.
    /// </summary>
    private List<GameServerJob> m_listJob = new List<GameServerJob>();

    private SocketServerType m_serverType = SocketServerType.None;
    /// <summary>
    /// Filled through SetMatchingServerType. CoReqMatching resets both matching fields after each
    /// attempt, so the next matching request starts by selecting a game server again.
    /// </summary>
    private SocketServerType m_matchingServerType = SocketServerType.None;

    private SocketServerInfo m_currServer;
    private SocketServerInfo m_matchingServer;

    /// <summary>
    /// Cancellation flags polled by the matching and friendly-match loops. Each is reset to false
    /// when its request starts, so a cancel set before the call is discarded.
    /// </summary>
    private bool m_stopMatching = false;
    private bool m_stopFriendlyMatch = false;

    #region Unity
    void Awake()
    {
		// Published before the jobs are registered, so Inst is valid to other scripts from this
		// point on.
		m_inst = this;

        m_listJob.Add(m_publicRecv);
        m_listJob.Add(m_connectAndLogin);
        m_listJob.Add(m_match);
        m_listJob.Add(m_playGame);
        m_listJob.Add(m_reconnectGame);
        m_listJob.Add(m_exitResultGame);
        m_listJob.Add(m_selectGS);
        m_listJob.Add(m_reqConnectedUserList);
        m_listJob.Add(m_reqFriendlyMatch);
        m_listJob.Add(m_reqSkillPackGacha);
        m_listJob.Add(m_reqSkillLevelUp);
        m_listJob.Add(m_reqReward);
    }
    #endregion


    #region PublicFuncs
    public void OnDisconnect()
    {
        Disconnect();
    }

    public void OnMatchGame(GameSlotType.SlotType slotType, GameServerMatch.MatchType matchType, int groupIdx, Callback callback)
    {
        // Cleared before the coroutine starts, so a leftover cancel from an earlier match cannot
        // end this one on its first polling frame.
        m_stopMatching = false;

        StartCoroutine(CoReqMatching(slotType, matchType, groupIdx, callback));
    }

    /// <summary>
    /// isCancel is written as byte 1 or 0. CoReqMatching sends false when it asks for an AI switch
    /// and true when it abandons matching.
    /// </summary>
    public void OnMatchGameCancel(bool isCancel, GameSlotType.SlotType slotType)
    {
        SendMatchingCancelPacket(isCancel, slotType);
    }

    public void SetMatchGameCancel()
    {
        // This only raises the flag. The running CoReqMatching loop sees it on its next frame,
        // breaks out, and sends the cancel packet itself unless a success or an AI switch came
        // first.
        m_stopMatching = true;
    }

    public void OnReconnectAndSyncGame(Callback callback)
    {
        StartCoroutine("CoReconnectAndSyncGame", callback);
    }

    public void OnPlayGame(GameSlotType.SlotType slotType)
    {
		// Only the slot type is passed to the play job; its other three parameters are zero.
		m_playGame.Init((int)slotType, 0, 0, 0);
    }

    public void OnGoOutGame()
    {
        m_playGame.Reset();
        SendSessionOutPacket();
	}

	public void OnConnectAndLogin()
	{
		// Does nothing while logged in. Otherwise it defaults to a login server when no target is
		// set, and the login coroutine fires whatever callback the login job already holds.
		if (!isLogin)
		{
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

			StartCoroutine("CoConnectAndLogin");
		}
	}

    public void OnReqFriendlyMatch(int toNid, GameSlotType.SlotType slotType, Callback callback)
    {
        // Clears any earlier friendly-match cancel before the new request starts.
        m_stopFriendlyMatch = false;

        StartCoroutine(CoReqFriendlyMatch(toNid, slotType, callback));
    }

    public void SetFriendlyMatchCancel()
    {
        m_stopFriendlyMatch = true;
    }

    public void OnReqConnectedUserList(Callback callback)
    {
        StartCoroutine("CoReqConnectedUserList", callback);
    }

    public void OnReqSkillPackGacha(Const.SkillPackType skillPackType, int param, Callback callback)
    {
        StartCoroutine(CoReqSkillPackGacha(skillPackType, param, callback));
    }

    public void OnReqSkillLevelUp(int skillId, Callback callback)
    {
        StartCoroutine(CoReqSkillLevelUp(skillId, callback));
    }

    public void OnReqAttendReward(int attendReward, Callback callback)
    {
        // All reward requests share CoReqReward, with the reward type first and unused parameters
        // set to zero. For example, an attendance reward of 3 becomes (ATTEND, 3, 0, 0).
        StartCoroutine(CoReqReward((int)Const.RewardType.ATTEND, attendReward, 0, 0, callback));
    }
    
    public void OnReqQuestReward(int nQuestIdx, int nQuestId, int date, Callback callback)
    {
        // Quest rewards are the only kind that fill all three parameters after the type.
        StartCoroutine(CoReqReward((int)Const.RewardType.QUEST, nQuestIdx, nQuestId, date, callback));
    }

    public void OnReqAchievementReward(int achiType, int achiIdx, Callback callback)
    {
        // Achievement rewards pass the achievement type and index as the first two parameters.
        StartCoroutine(CoReqReward((int)Const.RewardType.ACHIEVEMENT, achiType, achiIdx, 0, callback));
    }

    public void OnReqGradeUpReward(int nGradeIdx, Callback callback)
    {
        StartCoroutine(CoReqReward((int)Const.RewardType.GRADEUP, nGradeIdx, 0, 0, callback));
    }

    #endregion

    #region Socket
	private void Connect()
	{
        m_gameSocket.Connect();
	}

	private void Disconnect()
	{
        // Login state is dropped together with the connection, so every later request goes through
        // CoConnectAndLogin again.
        m_gameSocket.Disconnect();

		m_isLogin = false;
	}

	public void SendPacket(SendPacket packet)
	{
		// The header is written with the socket's current header type just before sending, so
		// packets built by the Send* helpers get their header only here.
		packet.PutPacket(m_gameSocket.headerType);

        m_gameSocket.SendPacket(packet);
	}

    public void SendLoginPacket(int nid, string nickName, string countryCode, int eloNum, long ip)
    {
        // Fields go out in this order: login id as a narrow string, login type as one byte, a
        // constant byte 2, major and binary version as 16-bit values, then nid and ip as 32-bit
        // values. Reordering these calls changes the wire layout.
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcLogin);
        packet.EncodeString(UserData.Inst.loginID.ToCharArray());
        packet.Encode1((byte)UserData.Inst.loginType);
        packet.Encode1(2);
        packet.Encode2((ushort)Version.Inst.MajorVersion);
        packet.Encode2((ushort)Version.Inst.BinaryVersion);
        packet.Encode4((uint)nid);
        // ip is a long, and the cast keeps only its low 32 bits.
        packet.Encode4((uint)ip);

        SendPacket(packet);
    }

	public void SendMatchingPacket(GameSlotType.SlotType slotType, string nickName, string countryCode, int eloNum, int coin, List<SkillData> skillDataList)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqMatching);
        // Layout: slot byte, nickname as a wide string, country code as a narrow string, ELO as 16
        // bits and coin as 32 bits. Then comes a one-byte skill count, followed by a 16-bit id and
        // a one-byte level for each skill.
        packet.Encode1((byte)slotType);
        packet.EncodeWString(nickName.ToCharArray());
        packet.EncodeString(countryCode.ToCharArray());
        // The casts truncate. An ELO of 70000 is sent as 70000 − 65536 = 4464, and count bytes
        // hold only 0 to 255.
        packet.Encode2((ushort)eloNum);
        packet.Encode4((uint)coin);
        packet.Encode1((byte)skillDataList.Count);
        for (int i = 0; i < skillDataList.Count; i++)
        {
            packet.Encode2((ushort)skillDataList[i].skillId);
            packet.Encode1((byte)skillDataList[i].level);
        }

        SendPacket(packet);
	}

    public void SendMatchingCreateGroupPacket(GameSlotType.SlotType slotType, List<int> friendList, string nickName, string countryCode, int eloNum, int coin, List<SkillData> skillDataList)
    {
        // Same body as the plain matching packet, preceded by a one-byte friend count and a 32-bit
        // nid for each friend.
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqMatchingCreateGroup);
		packet.Encode1((byte)slotType);
        packet.Encode1((byte)friendList.Count);
        for (int i = 0; i < friendList.Count; i++)
        {
            packet.Encode4((uint)friendList[i]);
        }
        packet.EncodeWString(nickName.ToCharArray());
        packet.EncodeString(countryCode.ToCharArray());
        packet.Encode2((ushort)eloNum);
        packet.Encode4((uint)coin);
        packet.Encode1((byte)skillDataList.Count);
        for (int i = 0; i < skillDataList.Count; i++)
        {
            packet.Encode2((ushort)skillDataList[i].skillId);
            packet.Encode1((byte)skillDataList[i].level);
        }

        SendPacket(packet);
    }

	public void SendMatchingEnterGroupPacket(GameSlotType.SlotType slotType, int groupIdx, string nickName, string countryCode, int eloNum, int coin, List<SkillData> skillDataList)
	{
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqMatchingEnterGroup);
		packet.Encode1((byte)slotType);
		// The 16-bit group index sits between the slot byte and the player fields shared with the
		// other matching packets.
		packet.Encode2((ushort)groupIdx);
		packet.EncodeWString(nickName.ToCharArray());
		packet.EncodeString(countryCode.ToCharArray());
		packet.Encode2((ushort)eloNum);
		packet.Encode4((uint)coin);
		packet.Encode1((byte)skillDataList.Count);
		for (int i = 0; i < skillDataList.Count; i++)
		{
			packet.Encode2((ushort)skillDataList[i].skillId);
			packet.Encode1((byte)skillDataList[i].level);
		}

		SendPacket(packet);
	}

    public void SendMatchingCancelPacket(bool isCancel, GameSlotType.SlotType slotType)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqMatchingCancel);
        packet.Encode1((byte)(isCancel ? 1 : 0));
		packet.Encode1((byte)slotType);

        SendPacket(packet);
    }

	public void SendSessionOutPacket()
	{
        // Carries no body, only the packet id.
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcSessionOut);

        SendPacket(packet);
	}

    public void SendSessionReconnectPacket(int sessionIdx, int slotIdx)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcSessionReconnect);
        // Session index is sent as 16 bits and slot index as one byte.
        packet.Encode2((ushort)sessionIdx);
        packet.Encode1((byte)slotIdx);

        SendPacket(packet);
    }

	public void SendSelectGSPacket(GameSlotType.SlotType slotType, int eloNum)
	{
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqSelectGS);
		// The requested server kind comes from GetServerType, so None and FFA1 both ask for
		// GS_All.
		ServerType serverType = GetServerType(slotType);
		packet.Encode1((byte)serverType);
		packet.Encode2((ushort)eloNum);
        
        SendPacket(packet);
	}

	public void SendReadyPacket()
	{
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcSessionReady);

        SendPacket(packet);
	}

	public void SendCommandPacket(string systemCmd)
	{
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcSystemCmd);
        packet.EncodeString(systemCmd.ToCharArray());

        SendPacket(packet);
	}

    public void SendReqConnectedUserListPacket()
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqConnectedUserList);
        // The friend count is written as one byte, followed by each friend's nid as 32 bits in the
        // dictionary's enumeration order.
        packet.Encode1((byte)UserData.Inst.friend.friendList.Count);
        foreach (KeyValuePair<int, FriendInfo> pair in UserData.Inst.friend.friendList)
        {
            int nid = pair.Key;
            packet.Encode4((uint)nid);
        }

        SendPacket(packet);
    }

    public void SendResFriendlyMatchPacket(int fromNid, bool accept)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcResFriendlyMatch);
        packet.Encode4((uint)fromNid);
        // The answer to a friend's match request: the requester's nid, then 1 for accept or 0 for
        // decline.
        packet.Encode1((byte)(accept ? 1 : 0));

        SendPacket(packet);
    }

    public void SendReqFriendlyMatchPacket(int toNid, GameSlotType.SlotType slotType)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqFriendlyMatch);
        packet.Encode4((uint)toNid);
		packet.Encode1((byte)slotType);

        SendPacket(packet);
    }

    public void SendFriendlyMatchCancelPacket(int toNid)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqFriendlyMatchCancel);
        packet.Encode4((uint)toNid);

        SendPacket(packet);
    }

    public void SendReqSkillPackGacha(Const.SkillPackType packType, int param)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqSkillPackGacha);
        // The gacha, skill level-up and reward requests all start with the user's timestamp as 32
        // bits.
        packet.Encode4((uint)UserData.Inst.timestamp);
        packet.Encode1((byte)packType);
        packet.Encode4((uint)param);

        SendPacket(packet);
    }

    public void SendReqSkillLevelUp(int skillId)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqSkillLevelUp);
        packet.Encode4((uint)UserData.Inst.timestamp);
        // The skill id is narrowed to 16 bits.
        packet.Encode2((ushort)skillId);

        SendPacket(packet);
    }

    public void SendReqReward(Const.RewardType rewardType, int param01, int param02, int param03)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcReqReward);
        packet.Encode4((uint)UserData.Inst.timestamp);
        packet.Encode1((byte)rewardType);
        packet.Encode4((uint)param01);      //nRewardIdx
        packet.Encode4((uint)param02);      //QuestId
        packet.Encode4((uint)param03);      //date

        SendPacket(packet);
    }

    public void ProcessReceivePacket(ReceivePacket packet)
	{
		for (int i = 0; i < m_listJob.Count; i++)
		{
            // Every job sees every packet and no job stops the dispatch; the socket receives the
            // packet only after all jobs.
            m_listJob[i].OnPacket(packet);
		}

        m_gameSocket.OnPacket(packet);
    }
	#endregion

	/// <summary>
	/// Opens the socket and waits up to NetworkWaitTime for it to report connected, checking once
	/// per frame; on timeout it calls Disconnect. It shows its own loading popup, so when nested
	/// inside another coroutine, two loading entries are open at once.
	/// </summary>
	private IEnumerator CoConnect()
    {
		Debug.Log("[debug] ---------- CoConnect");

        PopupManager.Inst.AddLoading();
		
        // Waiting one frame lets the loading popup appear before the connection attempt starts.
        yield return null;

        if (!isConnected)
        {
			float startTime = RealTime.time;
			
			Debug.Log("[debug] CoConnect Connect()");
            Connect();

			// Example: started at 100.0, the loop runs while the time is at most 110.0 and exits
			// on the first frame that isConnected is true.
			while (RealTime.time - startTime <= NetworkWaitTime)
			{
				if (isConnected)
				{
					break;
				}
				yield return null;
            }
        }

        // Also reached when the socket was already connected, in which case nothing is done.
        if (!isConnected)
        {
            Disconnect();
        }

        PopupManager.Inst.CloseLoading();

		Debug.Log("[debug] ---------- CoConnect End!!");
    }

	/// <summary>
	/// Connects if needed, then waits up to NetworkWaitTime for the login job to stop waiting, and
	/// stores its result in m_isLogin. No callback is assigned here; the one already on the job is
	/// fired and cleared.
	/// </summary>
	private IEnumerator CoConnectAndLogin()
	{
        PopupManager.Inst.AddLoading();

		yield return null;

        GameServerJob serverJob = m_connectAndLogin;
        bool success = false;
        // Cleared first, so anything polling isLogin sees false for the whole attempt.
        m_isLogin = false;

		serverJob.Init(0, 0, 0, 0);

		if (!isConnected)
		{
			Debug.Log("[debug] CoConnectAndLogin Start CoConnect");
			yield return StartCoroutine("CoConnect");
		}

		if (isConnected)
		{
			float startTime = RealTime.time;

            // If the job is still waiting when the limit passes, success stays false and the
            // connection is left open.
            while (RealTime.time - startTime <= NetworkWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }
                yield return null;
            }
        }
        else
        {
            Disconnect();
        }

        m_isLogin = success;
        Debug.LogWarning("[GameServer] m_isLogin : " + m_isLogin);

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
	}

    /// <summary>
    /// Asks the connected server for a game server suited to the slot type and ELO. It leaves
    /// m_serverType alone; afterwards CoReqMatching reads m_matchingServer, which
    /// SetMatchingServerType fills in.
    /// </summary>
    private IEnumerator CoSelectGSInfo(GameSlotType.SlotType slotType, int eloNum)
    {
        PopupManager.Inst.AddLoading();

        yield return null;
	
        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

			yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_selectGS;
        bool success = false;

        // Only the connection is checked here, not the login result, so the request still goes out
        // when login timed out on an open socket.
        if (isConnected)
        {
			serverJob.Init((int)slotType, eloNum, 0, 0);

			float startTime = RealTime.time;

			while (RealTime.time - startTime <= NetworkWaitTime)
			{
				if (!serverJob.isWaiting)
				{
					success = serverJob.isSuccess;
					break;
				}
				yield return null;
			}
        }
        else
        {
            Disconnect();
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Logs in on a login server if needed, picks a game server when none is pending, and moves the
    /// connection there if the address differs. It then runs the match job for up to
    /// MatchingWaitTime. Normal matches request an AI switch once after the slot's wait time;
    /// otherwise a timeout or cancel sends a full cancel packet.
    /// </summary>
    private IEnumerator CoReqMatching(GameSlotType.SlotType slotType, GameServerMatch.MatchType matchType, int groupIdx, Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;
        
        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        if (isLogin)
        {
			// A game server set earlier through SetMatchingServerType skips the selection step.
			if (m_matchingServerType == SocketServerType.None)
			{
                yield return StartCoroutine(CoSelectGSInfo(slotType, UserData.Inst.eloNum));
			}

			// 기존 서버와 다른 서버일 경우
			if (m_matchingServer == null)
			{
				Debug.LogError("[GameServerManager] CoReqMatching, matching server is null");
			}
			else if (m_matchingServer.ip != m_currServer.ip || m_matchingServer.port != m_currServer.port)
            {
                Disconnect();

                SetServerType(SocketServerType.GS, m_matchingServer);

				// WaitForSeconds uses scaled game time, unlike the RealTime-based timeouts used
				// elsewhere here.
				yield return new WaitForSeconds(0.5f);

				yield return StartCoroutine("CoConnectAndLogin");							
			}
            else
            {
                // 넘어온 정보로 세팅, 현재는 동일
                SetServerType(SocketServerType.GS, m_matchingServer);
            }
		}

        // Cleared whatever happened above, so the next matching request selects its game server
        // afresh.
        m_matchingServerType = SocketServerType.None;
		m_matchingServer = null;

        GameServerJob serverJob = m_match;
        serverJob.callback = callback;
        bool success = false;

        // Matching runs only against a game server. If selection left the type at LS, an error is
        // logged and the callback gets false without waiting.
        if (m_serverType == SocketServerType.GS)
        {
            if (isLogin)
            {
                serverJob.Init((int)slotType, (int)matchType, groupIdx, 0);

                float startTime = RealTime.time;
                // Example: with a play count of 2 and a beginner table of 3 entries, the beginner
                // entry at index 2 replaces the slot's wait time. From the third game on, the
                // per-slot value is used.
                float matchingChangeAITime = GameSlotType.SlotChangeAIWaitTime[(int)slotType];
                if (UserData.Inst.pvp.playCount < GameSlotType.SlotChangeAIWaitTimeBeginner.Length)
                {
                    matchingChangeAITime = GameSlotType.SlotChangeAIWaitTimeBeginner[UserData.Inst.pvp.playCount];
                }
                bool isReqMatchingChangeAI = false;

                while (RealTime.time - startTime <= MatchingWaitTime)
                {
                    if (!serverJob.isWaiting)
                    {
                        success = serverJob.isSuccess;
                        break;
                    }

                    // The AI switch is asked for at most once per request and only for Normal
                    // matches. The loop then keeps waiting for the job's answer.
                    if (matchType == GameServerMatch.MatchType.Normal &&
                        !isReqMatchingChangeAI &&
                        RealTime.time - startTime > matchingChangeAITime)
                    {
                        float elapsedTime = RealTime.time - startTime;
                        Debug.LogWarning(string.Format("[Matching] ChangeAI {0:f2}", elapsedTime));
                        SendMatchingCancelPacket(false, slotType);
                        isReqMatchingChangeAI = true;
                    }

	                // Checked after the job result, so a match that completes on the same frame as
	                // a cancel still counts as a success.
	                if (m_stopMatching)
	                {
	                    break;
	                }

	                yield return null;
	            }

                // A full cancel goes out only if no AI switch was requested; after a switch
                // request, a timeout sends nothing more.
                if (!success && !isReqMatchingChangeAI)
                {
                    SendMatchingCancelPacket(true, slotType);
                }
            }
	        else
	        {
	            Disconnect();
	        }
        }
        else
        {
            Debug.LogError("[GameServerManager] CoReqMatching, ServerType Error : " + m_serverType);
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Rejoins a running session on the current game server. It waits one real second, then tries
    /// up to five logins with a 1.5-second real-time pause after each failure. In the worst case,
    /// five logins fail and five pauses run, and each login can use two network timeouts. It then
    /// asks the reconnect job to sync the session index and own slot.
    /// </summary>
    private IEnumerator CoReconnectAndSyncGame(Callback callback)
    {
        PopupManager.Inst.AddLoading();
        
        GameServerJob serverJob = m_reconnectGame;
        // Storing the callback first makes isReconnectingSession true for the whole sequence,
        // including the initial wait.
        serverJob.callback = callback;
        bool success = false;

        yield return new WaitForSecondsRealtime(1.0f);

        // Works only while targeting a game server; an LS or None target logs an error and reports
        // false.
        if (m_serverType == SocketServerType.GS)
        {
            int tryCount = 0;
            while (!isLogin && tryCount < 5)
            {
                yield return StartCoroutine("CoConnectAndLogin");
            
                if (!isLogin)
                {
                    yield return new WaitForSecondsRealtime(1.5f);
                }

                ++tryCount;
            }

            Debug.Log("[debug] CoReconnectAndSyncGame Login And Next Step, isLogin=" + isLogin);
        
            if (isLogin)
            {
                float startTime = RealTime.time;

                serverJob.Init(GameSession.Inst.sessionIdx, GameSession.Inst.slotIdxMySelf, 0, 0);

                while (RealTime.time - startTime <= NetworkWaitTime)
                {
                    if (!serverJob.isWaiting)
                    {
                        success = serverJob.isSuccess;
                        break;
                    }
                    yield return null;
                }
            }
            else
            {
                Disconnect();
            }
        }
        else
        {
            Debug.LogError("[GameServerManager] CoReconnectAndSyncGame, ServerType Error : " + m_serverType);
        }

        if (serverJob.callback != null)
        {
            Debug.Log("[debug] CoReconnectAndSyncGame Callback : " + success);
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Logs in if needed, then sends the command text without waiting for any reply. The packet is
    /// sent whether or not the login succeeded.
    /// </summary>
    private IEnumerator CoSystemCmd(string systemCmd)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

			yield return StartCoroutine("CoConnectAndLogin");
        }

        SendCommandPacket(systemCmd);

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Uses the shorter ConnectedUserListWaitTime. Connection and login must both hold before the
    /// job starts; otherwise the callback simply gets false.
    /// </summary>
    private IEnumerator CoReqConnectedUserList(Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_reqConnectedUserList;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init(0, 0, 0, 0);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= ConnectedUserListWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }

                yield return null;
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Waits up to FriendlyMatchWaitTime for the other player's answer and breaks early on
    /// SetFriendlyMatchCancel.
    /// </summary>
    private IEnumerator CoReqFriendlyMatch(int toNid, GameSlotType.SlotType slotType, Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_reqFriendlyMatch;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init(toNid, (int)slotType, 0, 0);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= FriendlyMatchWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }

				if (m_stopFriendlyMatch)
				{
					break;
				}

                yield return null;
            }

            // Any outcome other than success sends a cancel to the target nid: a timeout, a
            // cancel, or the job finishing unsuccessfully.
            if (!success)
            {
                SendFriendlyMatchCancelPacket(toNid);
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// Holds the game server for the next matching request without touching the live connection.
    /// CoReqMatching consumes and clears it.
    /// </summary>
    public void SetMatchingServerType(SocketServerType type, SocketServerInfo serverInfo = null)
    {
        m_matchingServerType = type;
        m_matchingServer = serverInfo;
    }

    /// <summary>
    /// Chooses the server the next connection will use. For LS, a local build always targets
    /// loopback port 3838; otherwise explicit info wins, and missing info picks a random list
    /// entry. For GS the given info is stored even when null, and None clears the target.
    /// </summary>
    public void SetServerType(SocketServerType type, SocketServerInfo serverInfo = null)
    {
        m_serverType = type;

        switch (type)
        {
            case SocketServerType.LS:
	            if (NetworkManager.Inst.ServerType == NetworkManager.GameServerType.LOCAL)
	            {
	                m_currServer = new SocketServerInfo("127.0.0.1", 3838, ServerType.LS);
	            }
                else if (serverInfo == null)
                {
                    int count = m_lsList.Count;
                    if (count > 0)
                    {
                        // Range with int bounds excludes the upper bound, so with 3 servers the
                        // index is 0, 1 or 2.
                        int randomIdx = UnityEngine.Random.Range(0, count);
                        m_currServer = m_lsList[randomIdx];
                    }
                }
                else
                {
                    m_currServer = serverInfo;
                }
                break;

            case SocketServerType.GS:
                m_currServer = serverInfo;
                break;

            case SocketServerType.None:
                m_currServer = null;
                break;

            default:
                // The message prints m_serverType, which already holds the rejected value.
                Debug.LogError("[GameServerManager] GetServerInfo Invalid m_serverType : " + m_serverType);
                break;
        }

        
    }

	/// <summary>
	/// Never returns null. A missing target is logged and replaced by the loopback LS address,
	/// which then remains the current server.
	/// </summary>
	public SocketServerInfo GetServerInfo()
    {
        if (m_currServer == null)
        {
            Debug.LogError("[GameServerManager] m_currServer is NULL!");
            m_currServer = new SocketServerInfo("127.0.0.1", 3838, ServerType.LS);
        }

        return m_currServer;
    }

    /// <summary>
    /// Maps a slot type to the game-server kind requested by SendSelectGSPacket. None, FFA1 and
    /// unknown slots all map to GS_All.
    /// </summary>
    public ServerType GetServerType(GameSlotType.SlotType slotType)
    {
        switch (slotType)
        {
            case GameSlotType.SlotType.None:
                return ServerType.GS_All;

            case GameSlotType.SlotType.FFA1:
                return ServerType.GS_All;

            case GameSlotType.SlotType.FFA2:
                return ServerType.GS_FFA2;

			case GameSlotType.SlotType.FFA3:
				return ServerType.GS_FFA3;

			case GameSlotType.SlotType.FFA4:
				return ServerType.GS_FFA4;

			case GameSlotType.SlotType.Team4:
				return ServerType.GS_Team4;

			default:
                return ServerType.GS_All;
        }
    }

    /// <summary>
    /// Mirrors GetServerType: for each slot type only one server type is accepted, and it is the
    /// one GetServerType returns for that slot.
    /// </summary>
    public bool IsServerTypeOk(GameSlotType.SlotType slotType, ServerType type)
    {
        switch (slotType)
        {
            case GameSlotType.SlotType.None:
                return (type == ServerType.GS_All);

			case GameSlotType.SlotType.FFA1:
				return (type == ServerType.GS_All);

			case GameSlotType.SlotType.FFA2:
				return (type == ServerType.GS_FFA2);

			case GameSlotType.SlotType.FFA3:
				return (type == ServerType.GS_FFA3);

			case GameSlotType.SlotType.FFA4:
				return (type == ServerType.GS_FFA4);

			case GameSlotType.SlotType.Team4:
				return (type == ServerType.GS_Team4);

			default:
				return (type == ServerType.GS_All);
        }
    }

    /// <summary>
    /// Follows the same login-then-poll pattern as the other requests, with the pack type and its
    /// parameter passed to the job.
    /// </summary>
    private IEnumerator CoReqSkillPackGacha(Const.SkillPackType skillPackType, int param, Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_reqSkillPackGacha;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init((int)skillPackType, param, 0, 0);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= NetworkWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }

                yield return null;
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    private IEnumerator CoReqSkillLevelUp(int skillId, Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;
        
        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_reqSkillLevelUp;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init(skillId, 0, 0, 0);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= NetworkWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }
                
                yield return null;
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    /// <summary>
    /// param00 is the reward type as an int. The job receives the other three exactly as the
    /// OnReq*Reward methods arranged them for that type.
    /// </summary>
    private IEnumerator CoReqReward(int param00, int param01, int param02, int param03, Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        if (!isLogin)
        {
            if (m_serverType == SocketServerType.None)
            {
                SetServerType(SocketServerType.LS);
            }

            yield return StartCoroutine("CoConnectAndLogin");
        }

        GameServerJob serverJob = m_reqReward;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init(param00, param01, param02, param03);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= NetworkWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }

                yield return null;
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    public void OnReqExitResultGame(Callback callback)
    {
        StartCoroutine(CoReqExitResultGame(callback));
    }

    /// <summary>
    /// Never connects or logs in. Without a live login, it reports false after one frame.
    /// </summary>
    private IEnumerator CoReqExitResultGame(Callback callback)
    {
        PopupManager.Inst.AddLoading();

        yield return null;

        GameServerJob serverJob = m_exitResultGame;
        serverJob.callback = callback;
        bool success = false;

        if (isConnected && isLogin)
        {
            serverJob.Init(0, 0, 0, 0);

            float startTime = RealTime.time;

            while (RealTime.time - startTime <= NetworkWaitTime)
            {
                if (!serverJob.isWaiting)
                {
                    success = serverJob.isSuccess;
                    break;
                }

                yield return null;
            }
        }

        if (serverJob.callback != null)
        {
            serverJob.callback(success);
            serverJob.callback = null;
        }

        PopupManager.Inst.CloseLoading();
    }

    public void SendReqExitResultGame()
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcSessionExitResult);

        SendPacket(packet);
    }

    /// <summary>
    /// Creates a local AI session with exactly four participant entries, each an ELO as 16 bits and
    /// a team index as one byte, so both arrays need at least four elements.
    /// </summary>
    public void SendAISessionCreate(GameSlotType.SlotType slotType, int[] eloNum, int[] teamIdx)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcAISessionCreate);
        packet.Encode1((byte)slotType);
        packet.EncodeWString(UserData.Inst.nickName.ToCharArray());
        packet.EncodeString(UserData.Inst.countryCode.ToCharArray());
        packet.Encode2((ushort)UserData.Inst.eloNum);
        packet.Encode4((uint)UserData.Inst.coin);
        for (int i = 0; i < 4; i++)
        {
            packet.Encode2((UInt16)eloNum[i]);
            packet.Encode1((byte)teamIdx[i]);
        }

        SendPacket(packet);
    }

    public void SendAISessionLose(int slotIdx)
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcAISessionLose);
        // The slot index goes out as a single byte.
        packet.Encode1((byte)slotIdx);
        SendPacket(packet);
    }

    public void SendAISessionOut()
    {
        SendPacket packet = new SendPacket(enGeneralClientPacket.kcAISessionOut);

        SendPacket(packet);
    }
}
