/*
 * Owns the single TCP connection to the game server on Unity's main thread. It creates a
 * TCPSession to the address from GameServerManager, subscribes to its events, and each Update
 * calls ProcessNetwork so those events run on the main thread. Received packets go to
 * GameServerManager; Send records time and byte count. The state field tracks connecting,
 * connected and closed; once it is SocketError, disconnect handling and pause checks do nothing. A
 * session is dropped after a long app pause or when too long has passed since the last Send.
 */
using UnityEngine;
using System;
using System.Net;
using System.Collections.Generic;

public class TCPSessionManager : MonoBehaviour
{
    private static TCPSessionManager m_inst = null;
    /// <summary>
    /// A pause longer than this many seconds is treated as a lost connection when the app resumes.
    /// </summary>
    public const float APP_PAUSE_RECONNECT_TIME = 10f;
    /// <summary>
    /// Measured from the latest Send; only Send refreshes that time, so the session is dropped 9.2
    /// seconds after it unless another Send happens first.
    /// </summary>
    public const float APP_NOT_RESPONDING_TIME = 9.2f;

    /// <summary>
    /// Running total of bytes passed to Send; nothing here resets it.
    /// </summary>
    public long _nSendPacketSize = 0;

    public delegate void OnNetConnected(bool success);
    private IPAddress _ipAddress;
    private TCPSession _tcpSocket;
    /// <summary>
    /// Pending connect result; invoked with true once by OnConnected, or with false by ClearSocket
    /// if still set.
    /// </summary>
    private OnNetConnected _onConnectedCallback;


    public enum enNetworkState
    {
        NoConnect = 0,
        Connected,
        TryingConnect,
        DisConnected,
        Stopped,
        SocketError,
    }

    private enNetworkState _netstate;
    private float _LastPackeSendTime = 0;
    private float _LastPauseTime = 0;

    private List<System.String> m_logs = new List<System.String>();
    
    public static TCPSessionManager Inst
    { 
        get
        {
            // Uses a component already in the scene; only if none exists is a new GameObject
            // created and an error logged.
            if (m_inst == null)
            {
                m_inst = GameObject.FindObjectOfType(typeof(TCPSessionManager)) as TCPSessionManager;
                if (m_inst == null)
                {
                    var obj = new GameObject("TCPSessionManager");
                    m_inst = obj.AddComponent<TCPSessionManager>();
                    Debug.LogError("Not Find TCPSessionManager!!! Create!!!!");
                }
            }
            return m_inst;
        }
    }

    public static bool IsConnected
    {
        get
        {
            // Unlike Inst, this never creates the manager; with none, it reports false.
            if (m_inst == null) return false;
            return (m_inst._netstate == enNetworkState.Connected) ? true : false;
        }
    }

    void Awake()
    {
        _netstate = enNetworkState.NoConnect;
        _LastPackeSendTime = 0;
    }

    private SocketServerInfo GetLSServer()
    {
        return GameServerManager.Inst.GetServerInfo();
    }

    void Update()
    {
        _SocketUpdate();
    }

    void OnDestroy()
    {
        CloseSocket();
    }
    
    void OnApplicationPause(bool pause)
    {
        if (_netstate == enNetworkState.SocketError) return;
        
        if (pause)
        {
            _LastPauseTime = Time.realtimeSinceStartup;
        }
        else
        {
            // Example: paused at 100 s and resumed at 111 s gives 110 < 111, so the session is
            // closed. The zero check skips resumes with no recorded pause.
            if (_LastPauseTime > 0 && _LastPauseTime + APP_PAUSE_RECONNECT_TIME < Time.realtimeSinceStartup)
            {
                OnLocalDisconnected();
            }
            _LastPauseTime = 0;
        }
    }

    private void CloseSocket()
    {
        if (_tcpSocket != null)
        {
            // Disconnect queues LocalDisconnected; ProcessNetwork raises it now, while handlers
            // are still attached, before ClearSocket detaches them.
            _tcpSocket.Disconnect();
            _tcpSocket.ProcessNetwork();
        }
        
        ClearSocket();
    }

    private void ClearSocket()
    {
        if (_onConnectedCallback != null)
            _onConnectedCallback(false);
        if (_tcpSocket != null)
            _tcpSocket.Clear();
        _tcpSocket = null;
    }

    void LateUpdate()
    {
        // Shows one queued message per frame.
        if (m_logs.Count > 0)
        {
            Debug.LogWarning("[TCPSessionMan] Log : " + m_logs[0]);
            m_logs.RemoveAt(0);
        }
    }

    void Disconnected(enNetworkState state)
    {
        // SocketError is sticky: later disconnects neither replace it nor close the socket here.
        if (_netstate == enNetworkState.SocketError) return;

        _netstate = state;

        m_logs.Add(string.Format("Disconnected : " + state));

        CloseSocket();

        if (_netstate == enNetworkState.NoConnect || _netstate == enNetworkState.Stopped)
            return;

        if (!gameObject.activeInHierarchy) return;
    }

    void OnConnected(IPEndPoint address)
    {
        // Clearing the field before invoking means a later ClearSocket will not also report false
        // for this connection.
        OnNetConnected callback = _onConnectedCallback;
        _onConnectedCallback = null;
        if (callback != null)
            callback(true);

        _netstate = enNetworkState.Connected;
    }

    void OnConnectFailed(string errMsg)
    {
        ClearSocket();

        _netstate = enNetworkState.NoConnect;
    }

    public void OnLocalDisconnected()
    {
        Disconnected(enNetworkState.DisConnected);
    }

    void OnRemoteDisconnected(string errMsg)
    {
        Disconnected(enNetworkState.NoConnect);
    }

    void OnSocketError(string errMsg)
    {
        Disconnected(enNetworkState.SocketError);
    }

    void _SocketUpdate()
    {
        if (_tcpSocket != null)
        {
            _tcpSocket.ProcessNetwork();

            // Checked only while a session exists; the timer stays 0 until the first Send after
            // InitTCPSocket.
            if (_LastPackeSendTime > 0 && Time.realtimeSinceStartup - _LastPackeSendTime > APP_NOT_RESPONDING_TIME)
            {
                _LastPackeSendTime = 0;
                OnLocalDisconnected();
            }
        }
    }

    private void OnPacket(byte[] buff)
    {
        // buff is one whole frame, including its 6-byte header.
        ReceivePacket packet = new ReceivePacket(buff, buff.Length, GameServerManager.Inst.gameSocket.headerType);

        GameServerManager.Inst.ProcessReceivePacket(packet);
    }

    void ReInitSocket()
    {
        InitTCPSocket(_onConnectedCallback);
    }

    public void InitTCPSocket(OnNetConnected callback = null)
    {
        // Stored before the early return, so a call during TryingConnect replaces the callback
        // that OnConnected will invoke.
        _onConnectedCallback = callback;

        if (_netstate == enNetworkState.Connected || _netstate == enNetworkState.TryingConnect) return;

        // With no network, failure is reported at once and no socket is created.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (_onConnectedCallback != null)
                _onConnectedCallback(false);
            return;
        }

        if (_tcpSocket != null)
            CloseSocket();

        SocketServerInfo serverInfo = GetLSServer();

        // IPAddress.Parse accepts only a literal address; a host name throws FormatException.
        _ipAddress = IPAddress.Parse(serverInfo.ip);

        _tcpSocket = new TCPSession(_ipAddress.AddressFamily);

        _tcpSocket.ConnectedEvent += OnConnected;
        _tcpSocket.ConnectFailedEvent += OnConnectFailed;
        _tcpSocket.LocalDisconnectedEvent += OnLocalDisconnected;
        _tcpSocket.RemoteDisconnectedEvent += OnRemoteDisconnected;
        _tcpSocket.PacketEvent += OnPacket;
        _tcpSocket.SocketErrorEvent += OnSocketError;

        // Connecting is asynchronous; its outcome arrives as an event raised by ProcessNetwork
        // during Update.
        _tcpSocket.ConnectTo(_ipAddress, (UInt16)serverInfo.port);

        Debug.LogWarning(string.Format("[TCP] InitTCPSocket ip:{0}, port:{1}", serverInfo.ip, serverInfo.port));

        _LastPackeSendTime = 0;
        _netstate = enNetworkState.TryingConnect;
    }
    
    public void Send(SendPacket packet)
    {
        _LastPackeSendTime = Time.realtimeSinceStartup;
        _nSendPacketSize += packet.length;

        // Requires a session created by InitTCPSocket.
        _tcpSocket.SendPacket(packet);
    }
}
