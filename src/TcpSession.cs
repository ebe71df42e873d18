/*
 * Wraps one asynchronous TCP socket. Connect, receive and send callbacks run on socket threads and
 * raise no events themselves; they append NxTCPNetEvent records to a locked queue, and
 * ProcessNetwork, called by the owner on its own thread, drains it in order and raises the
 * matching C# events. Incoming bytes are collected and cut into frames whose 6-byte header holds a
 * big-endian length in bytes 2 to 5; each whole frame, header included, is queued as RecvPacket.
 * Outgoing packets wait in a queue so only one BeginSend is outstanding.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

class TCPSession : IDisposable
{
    private Socket _socket;

    private int m_nReceivedSize = 0;
    private byte m_cSeq = 0;
    /// <summary>
    /// A zero time means no receive time; Disconnect resets m_receiveTime to it and the receive
    /// callback compares against it.
    /// </summary>
    private DateTime m_zeroTime = new DateTime(0);
    private DateTime m_receiveTime = new DateTime(0);

    /// <summary>
    /// m_RecvBuffer takes each raw read, m_PacketBuffer holds unparsed bytes, and m_TempBuffer is
    /// scratch for moving leftovers to the front. Their shared size caps a frame payload at 131064
    /// bytes.
    /// </summary>
    private byte[] m_RecvBuffer = new byte[131070];
    private byte[] m_PacketBuffer = new byte[131070];
    private byte[] m_TempBuffer = new byte[131070];

    /// <summary>
    /// Segments waiting to go out; the head is the one in flight. Each wraps packet.bytes without
    /// copying, so that array must stay unchanged until sent.
    /// </summary>
    private List<ArraySegment<byte>> _sendQueue = new List<ArraySegment<byte>>();
    private List<NxTCPNetEvent> _netEventQueue = new List<NxTCPNetEvent>();
    
    public TCPSession(AddressFamily addrFam)
    {
        _socket = new Socket(addrFam, SocketType.Stream, ProtocolType.Tcp);
        // Disables Nagle's algorithm so small packets go out immediately.
        _socket.NoDelay = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual void Dispose(bool disposing)
    {
    }

    public void ConnectTo(IPAddress address, UInt16 port)
    {
        try
        {
            IPEndPoint endpoint = new IPEndPoint(address, port);
            // The socket itself is the async state and is read back in the callback.
            _socket.BeginConnect(endpoint, _OnConnectCallBack, _socket);
        }
        catch (SocketException ex)
        {
                lock (_netEventQueue)
                {
                    var netEvent = new NxTCPNetEvent();
                    netEvent.evtType = NxTCPNetEvent.EvtType.ConnectFailed;
                    netEvent.szMsg = ex.ToString();
                    _netEventQueue.Add(netEvent);
                }
        }
    }

    public void Disconnect()
    {
        if (_socket.Connected)
        {
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Close();

                // With a zero receive time, the next data received counts as a first receive.
                m_receiveTime = m_zeroTime;

                // After Close, Connected is false, so LocalDisconnected is queued; if shutdown
                // throws, the exception is swallowed and nothing is queued.
                if (!_socket.Connected)
                {
                    lock (_netEventQueue)
                    {
                        var netEvent = new NxTCPNetEvent();
                        netEvent.evtType = NxTCPNetEvent.EvtType.LocalDisconnected;
                        _netEventQueue.Add(netEvent);
                    }
                }
            }
            catch { }
        }
    }

    public void SendPacket(SendPacket packet)
    {
        try
        {
            // Packets sent while not connected are dropped without an event.
            if (!_socket.Connected)
                return;

            lock (_sendQueue)
            {
                _sendQueue.Add(new ArraySegment<byte>(packet.bytes, 0, packet.length));

                m_cSeq++;
                    
                // Starts a send only when the queue was empty; otherwise _OnSendCallBack moves to
                // the next segment when the current one completes.
                if (_sendQueue.Count == 1)
                {
                    ArraySegment<byte> arr = _sendQueue[0];
                    _socket.BeginSend(arr.Array, arr.Offset, arr.Count, 0, _OnSendCallBack, null);
                }
            }
        }
        catch(SocketException ex)
        {
            lock (_netEventQueue)
            {
                var netEvent = new NxTCPNetEvent();
                netEvent.evtType = NxTCPNetEvent.EvtType.SocketError;
                netEvent.szMsg = ex.ToString();
                _netEventQueue.Add(netEvent);
            }
        }
    }

    /// <summary>
    /// Runs on a socket thread; the endpoint is read before EndConnect, and receiving starts after
    /// the Connect event is queued, so a packet sent on accept is handled after it.
    /// </summary>
    private void _OnConnectCallBack(IAsyncResult IAR)
    {
        try
        {
            // Setting a non-zero time here means normal data after connecting does not count as a
            // first receive.
            m_receiveTime = DateTime.Now;

            Socket s = (Socket)IAR.AsyncState;
            IPEndPoint ep = (IPEndPoint)s.RemoteEndPoint;
            s.EndConnect(IAR);

            lock (_netEventQueue)
            {
                var netEvent = new NxTCPNetEvent();
                netEvent.evtType = NxTCPNetEvent.EvtType.Connect;
                netEvent.RemoteEP = ep;
                _netEventQueue.Add(netEvent);
            }
            _WaitForRecv();
        }
        catch (SocketException ex)
        {
            // Every connect error is reported as ConnectFailed.
            lock (_netEventQueue)
            {
                var netEvent = new NxTCPNetEvent();
                netEvent.evtType = NxTCPNetEvent.EvtType.ConnectFailed;
                netEvent.szMsg = ex.ToString();
                _netEventQueue.Add(netEvent);
            }
        }
    }

    private void _OnReceiveCallBack(IAsyncResult IAR)
    {
        try
        {
            Socket s = (Socket)IAR.AsyncState;
            int nReceived = s.EndReceive(IAR);

            if (nReceived > 0)
            {
                // isFirst holds while m_receiveTime is still zero. The gap test discards stale
                // partial data: e.g. 10 bytes of a frame buffered and the next read 6 s later
                // clears them and queues ConnectFailed.
                bool isFirst = (m_receiveTime - m_zeroTime).TotalSeconds == 0;
                TimeSpan ts = DateTime.Now - m_receiveTime;

                if (isFirst || (ts.TotalSeconds > 5 && m_nReceivedSize > 0))
                {
                    Array.Clear(m_PacketBuffer, 0, m_PacketBuffer.Length);

                    lock (_netEventQueue)
                    {
                        var netEvent = new NxTCPNetEvent();
                        netEvent.evtType = NxTCPNetEvent.EvtType.ConnectFailed;
                        netEvent.szMsg = "Received Data is Invalid!! Clear PacketBuffer size : " + m_nReceivedSize;
                        _netEventQueue.Add(netEvent);
                    }

                    m_nReceivedSize = 0;
                }
                
                m_receiveTime = DateTime.Now;
                // Appends at the current fill level; _WaitForRecv limited the read to the free
                // space, so this fits.
                Array.Copy(m_RecvBuffer, 0, m_PacketBuffer, m_nReceivedSize, nReceived);
                m_nReceivedSize += nReceived;
                
                if (!this._socket.Connected)
                {
                    lock (_netEventQueue)
                    {
                        var netEvent = new NxTCPNetEvent();
                        netEvent.evtType = NxTCPNetEvent.EvtType.SocketError;
                        netEvent.szMsg = "Socket is disconnected in _OnReceiveCallBack";
                        _netEventQueue.Add(netEvent);
                    }
                }
                else
                {
                    while (this.m_nReceivedSize > 0)
                    {
                        // Fewer than 6 bytes means the header is incomplete; wait for more.
                        if (this.m_nReceivedSize >= 6)
                        {
                            // Bytes 2 to 5 give the payload length, most significant first: 00 00
                            // 01 00 is 256, so the frame is 262 bytes. A byte 2 of 0x80 or more
                            // wraps the int negative, which the next check rejects.
                            int dwPacketSize = this.m_PacketBuffer[5] +
                                              (this.m_PacketBuffer[4] * 0x100) +
                                              (this.m_PacketBuffer[3] * 0x10000) +
                                              (this.m_PacketBuffer[2] * 0x1000000);

                            // A negative length or one that cannot fit after the header drops all
                            // buffered bytes and queues SocketError.
                            if (dwPacketSize < 0 || dwPacketSize > this.m_PacketBuffer.Length - 6)
                            {
                                Array.Clear(this.m_PacketBuffer, 0, this.m_PacketBuffer.Length);
                                this.m_nReceivedSize = 0;

                                lock (_netEventQueue)
                                {
                                    var netEvent = new NxTCPNetEvent();
                                    netEvent.evtType = NxTCPNetEvent.EvtType.SocketError;
                                    netEvent.szMsg = "Received Packet Size is Invalid!! size : " + dwPacketSize;
                                    _netEventQueue.Add(netEvent);
                                }
                                break;
                            }

                            int nMoveSize = 6 + dwPacketSize;

                            // Incomplete frame: keep the bytes and wait for the next read.
                            if (this.m_nReceivedSize >= nMoveSize)
                            {
                                Byte[] byteBuffer = new Byte[nMoveSize];
                                Array.Copy(this.m_PacketBuffer, 0, byteBuffer, 0, nMoveSize);
                                
                                int dwRealPacketSize = 6 + dwPacketSize;
                                this.m_nReceivedSize -= dwRealPacketSize;
                                
                                // Leftover bytes of the next frame move to the front via the temp
                                // buffer, and the loop parses them too.
                                if (this.m_nReceivedSize > 0)
                                {
                                    Array.Clear(this.m_TempBuffer, 0, this.m_TempBuffer.Length);
                                    Array.Copy(this.m_PacketBuffer, dwRealPacketSize, this.m_TempBuffer, 0, this.m_nReceivedSize);
                                    Array.Clear(this.m_PacketBuffer, 0, this.m_PacketBuffer.Length);
                                    Array.Copy(this.m_TempBuffer, 0, this.m_PacketBuffer, 0, this.m_nReceivedSize);
                                }
                                else
                                {
                                    Array.Clear(this.m_PacketBuffer, 0, this.m_PacketBuffer.Length);
                                }
                                
                                // Each frame gets its own array, so later buffer reuse does not
                                // change queued packets.
                                DispatchPacket(byteBuffer);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Also reached after queuing SocketError for a disconnected socket; _WaitForRecv
                // then returns without reading.
                _WaitForRecv();
            }
            else
            {
                // A zero-byte read is the peer's orderly close.
                lock (_netEventQueue)
                {
                    var netEvent = new NxTCPNetEvent();
                    netEvent.evtType = NxTCPNetEvent.EvtType.RemoteDisconnected;
                    _netEventQueue.Add(netEvent);
                }
            }
        }
        catch (SocketException ex)
        {
            // A reset by the peer counts as a remote disconnect; any other socket error as
            // SocketError.
            if (ex.SocketErrorCode == SocketError.ConnectionReset)
            {
                lock (_netEventQueue)
                {
                    var netEvent = new NxTCPNetEvent();
                    netEvent.evtType = NxTCPNetEvent.EvtType.RemoteDisconnected;
                    netEvent.szMsg = ex.ToString();
                    _netEventQueue.Add(netEvent);
                }
            }
            else
            {
                lock (_netEventQueue)
                {
                    var netEvent = new NxTCPNetEvent();
                    netEvent.evtType = NxTCPNetEvent.EvtType.SocketError;
                    netEvent.szMsg = ex.ToString();
                    _netEventQueue.Add(netEvent);
                }
            }
        }
        catch (ObjectDisposedException)
        {
            // The socket was closed locally by Disconnect.
        }
    }

    private void _OnSendCallBack(IAsyncResult IAR)
    {
        try
        {
            int nSent = _socket.EndSend(IAR);
        
            lock (_sendQueue)
            {
                // The head segment is removed only when EndSend reports its full length; otherwise
                // an ArgumentException is thrown.
                if (_sendQueue[0].Count == nSent)
                {
                    _sendQueue.RemoveAt(0);
                
                    if (_sendQueue.Count > 0)
                    {
                        ArraySegment<byte> arr = _sendQueue[0];
                        _socket.BeginSend(arr.Array, arr.Offset, arr.Count, 0, _OnSendCallBack, null);
                    }
                }
                else
                {
                    throw new ArgumentException("_OnSendCallBack Sentbyte missmatch");
                }
            }
        }
        catch (SocketException ex)
        {
            lock (_netEventQueue)
            {
                var netEvent = new NxTCPNetEvent();
                netEvent.evtType = NxTCPNetEvent.EvtType.SocketError;
                netEvent.szMsg = ex.ToString();
                _netEventQueue.Add(netEvent);
            }
        }
        catch (ObjectDisposedException)
        {
            // The socket was closed locally by Disconnect.
        }
    }
    
    public void _WaitForRecv()
    {
        if (!_socket.Connected)
            return;
        
        // Reads at most the space left in m_PacketBuffer; e.g. with 1000 bytes buffered, at most
        // 130070 are read.
        _socket.BeginReceive(m_RecvBuffer, 0, 131070 - m_nReceivedSize,  0, _OnReceiveCallBack, _socket);
    }

    public void DispatchPacket(byte[] buffer)
    {
        lock (_netEventQueue)
        {
            var netEvent = new NxTCPNetEvent();
            netEvent.evtType = NxTCPNetEvent.EvtType.RecvPacket;
            netEvent.buffer = buffer;
            _netEventQueue.Add(netEvent);
        }
    }

    public void ProcessNetwork()
    {
        // Handlers run while the lock is held, so socket threads wait meanwhile. Monitor locks are
        // reentrant, so a handler that queues an event on this thread, as Disconnect does, has it
        // raised in the same loop.
        lock (_netEventQueue)
        {
            while (_netEventQueue.Count > 0)
            {
                NxTCPNetEvent netEvent = _netEventQueue[0];
                _netEventQueue.RemoveAt(0);
                
                switch (netEvent.evtType)
                {
                    case NxTCPNetEvent.EvtType.Connect:
                        FireConnectedEvent(netEvent.RemoteEP);
                        break;
                    case NxTCPNetEvent.EvtType.ConnectFailed:
                        FireConnectFailedEvent(netEvent.szMsg);
                        break;
                    case NxTCPNetEvent.EvtType.LocalDisconnected:
                        FireLocalDisconnectedEvent();
                        break;
                    case NxTCPNetEvent.EvtType.RemoteDisconnected:
                        FireRemoteDisconnectedEvent(netEvent.szMsg);
                        break;
                    case NxTCPNetEvent.EvtType.RecvPacket:
                        FirePacketEvent(netEvent.buffer);
                        break;
                    case NxTCPNetEvent.EvtType.SocketError:
                        FireSocketErrorEvent(netEvent.szMsg);
                        break;
                }
            }
        }
    }

    private void FireConnectedEvent(System.Net.IPEndPoint address)
    {
        if (ConnectedEvent != null)
            ConnectedEvent(address);
    }

    private void FireConnectFailedEvent(string errMsg)
    {
        if (ConnectFailedEvent != null)
            ConnectFailedEvent(errMsg);
    }

    private void FireLocalDisconnectedEvent()
    {
        if (LocalDisconnectedEvent != null)
            LocalDisconnectedEvent();
    }

    private void FireRemoteDisconnectedEvent(string errMsg)
    {
        if (RemoteDisconnectedEvent != null)
            RemoteDisconnectedEvent(errMsg);
    }

    private void FirePacketEvent(byte[] buffer)
    {
        if (PacketEvent != null)
            PacketEvent(buffer);
    }
    
    private void FireSocketErrorEvent(String errMsg)
    {
        if (SocketErrorEvent != null)
            SocketErrorEvent(errMsg);
    }

    /// <summary>
    /// Detaches every handler; events still queued are later drained with no one listening.
    /// </summary>
    public void Clear()
    {
        ConnectedEvent = null;
        ConnectFailedEvent = null;
        LocalDisconnectedEvent = null;
        RemoteDisconnectedEvent = null;
        PacketEvent = null;
        SocketErrorEvent = null;
    }

    public delegate void OnConnected(IPEndPoint address);
    public event OnConnected ConnectedEvent;

    public delegate void OnConnectFailed(string errMsg);
    public event OnConnectFailed ConnectFailedEvent;

    public delegate void OnLocalDisconnected();
    public event OnLocalDisconnected LocalDisconnectedEvent;

    public delegate void OnRemoteDisconnected(string errMsg);
    public event OnRemoteDisconnected RemoteDisconnectedEvent;

    public delegate void OnPacket(byte[] packet);
    public event OnPacket PacketEvent;
    
    public delegate void OnSocketError(string errMsg);
    public event OnSocketError SocketErrorEvent;
}
