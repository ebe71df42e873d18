/*
 * Wraps a shared TCP session as a Unity component. Connect seeds the header code and sequence
 * counters, then opens the socket. SendPacket forwards packets only while connected and advances
 * the send sequence. About every five seconds, Update sends a round-trip probe, and OnPacket feeds
 * its reply into a rolling RTT average. Probes start only after SetHeaderType, and both Connect
 * and Disconnect clear the header type, so it must be set again after reconnecting.
 */
using UnityEngine;
using System;
using System.Runtime;
using System.Net;
using System.Net.Sockets;

public class GameSocket : MonoBehaviour
{ 
	int m_nHeaderType = 0;
	bool m_fHeaderTypeSet = false;

	int m_nHeaderCodeRcvBase = 0;
	int m_nHeaderCodeSndBase = 0;
	int m_nHeaderCodeModifier = 0;
	int m_nPacketRcvSeq = 0;
	int m_nPacketSndSeq = 0;
	int m_nPacketRcvSeqDelta = 0;
	int m_nPacketSndSeqDelta = 0;

	const int kRTTQueueSize = 3;
	int m_nRTTIndex = 0;
	
	float m_dwLastRTTSendTime = 0;
	float m_dwLastRTTRecvTime = 0;
	float m_dwRTTSum = 0;
	float m_dwRTTAve = 0;
	float m_dwRTTMax = 0;
	float m_dwLastPingDelay = 0;
	
	/// <summary>
	/// Ring buffer of the last kRTTQueueSize RTT samples, with their running total kept in
	/// m_dwRTTSum.
	/// </summary>
	float[] m_rgdwRTT = new float[kRTTQueueSize];
	/// <summary>
	/// Starts high so the first sample always replaces it.
	/// </summary>
	float m_dwRTTMin = 10000;
	
	public bool isConnected
	{
		get { return TCPSessionManager.IsConnected; }
	}
	public static string clientIP
	{
		get
		{
			IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
			string myIP = string.Empty;
			// If the host has several IPv4 addresses, the last one listed wins. The result is an
			// empty string when there are none.
			for(int i=0 ; i<host.AddressList.Length ; i++)
			{
				if(host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
				{
					myIP = host.AddressList[i].ToString();
				}
			}
			return myIP;
		}
	}
	public static long IpToInt(string addr)
	{
		IPAddress address = IPAddress.Parse(addr);
		
		byte[] bytes = address.GetAddressBytes();
		// The address bytes are reversed and then converted back to network order as 32 bits. The
		// cast keeps the result non-negative within 32 bits.
		Array.Reverse(bytes);
		
		uint input = BitConverter.ToUInt32(bytes, 0);
		return (uint)IPAddress.NetworkToHostOrder((int)input);
	}
	
	public int headerType { get { return m_nHeaderType; } }
	public bool headerTypeSet { get { return m_fHeaderTypeSet; } }

	public byte GetHeader()
	{
		return GetSndHeaderCode();
	}
	public void SetHeaderType(int nHeaderType)
	{
		m_nHeaderType = nHeaderType;
		m_fHeaderTypeSet = true;
		ResetRTT();
	}

	void ResetRTT()
	{
		m_nRTTIndex = 0;
		m_dwRTTSum = 0;
		m_dwRTTAve = 0;
		for(int i=0 ; i<kRTTQueueSize ; i++)
			m_rgdwRTT[i] = 0;
		
		m_dwRTTMin = 10000;
		m_dwRTTMax = 0;
		m_dwLastRTTSendTime = 0;
		m_dwLastRTTRecvTime = 0;
		m_dwLastPingDelay = 0;
		// Stamping the send time as now delays the first probe by about five seconds after the
		// header type is set.
		m_dwLastRTTSendTime = RealTime.time;
	}
	void ResetHeaderType()
	{
		m_nHeaderType = 0;
		m_fHeaderTypeSet = false;
	}
	void SetHeaderCode(int nHeaderCodeRcvBase, int nHeaderCodeSndBase, int nHeaderCodeModifier)
	{
		m_nHeaderCodeRcvBase = nHeaderCodeRcvBase;
		m_nHeaderCodeSndBase = nHeaderCodeSndBase;
		m_nHeaderCodeModifier = nHeaderCodeModifier;
	}
	void SetSequence(int nRcvSeq, int nSndSeq, int nRcvSeqDelta, int nSndSeqDelta)
	{
		m_nPacketRcvSeq = nRcvSeq;
		m_nPacketSndSeq = nSndSeq;
		m_nPacketRcvSeqDelta = nRcvSeqDelta;
		m_nPacketSndSeqDelta = nSndSeqDelta;
	}
	byte GetSndHeaderCode()
	{
		if (m_nPacketSndSeqDelta > 0)
		{
			// Example with the values from Connect and header type 0: (192 + 40) ^ (231 + 0) = 232
			// ^ 231 = 15. After one send the sequence becomes 43, so the next byte differs.
			int nHeaderCode = (m_nHeaderCodeSndBase + m_nPacketSndSeq) ^ (m_nHeaderCodeModifier + m_nHeaderType);
			return (byte)nHeaderCode;
		}
		// A zero send delta means a fixed header byte.
		return (byte)m_nHeaderCodeSndBase;
	}

	void OnApplicationQuit()
	{
		Disconnect();
	}
	
	void Update()
	{
		UpdateRTT();
	}
	void UpdateRTT()
	{
		if (SystemManager.Inst.isPauseApplication)
			return;

		// Fires at most once per five seconds, only once a header type is set and the session is
		// connected.
		if (m_fHeaderTypeSet && isConnected && (RealTime.time - m_dwLastRTTSendTime > 5.0f))
		{
			m_dwLastRTTSendTime = RealTime.time;
			SendPacket packet = new SendPacket(enGeneralClientPacket.kcEstimateRTT);
			packet.Encode4((uint)Help.GetUnixTimeNow() );
			packet.PutPacket(headerType);
			SendPacket(packet);
		}
	}
	public void OnPacket(ReceivePacket packet)
	{
		switch(packet.packetType)
		{
		case enGeneralServerPacket.ksEstimateRTTReply:
			{
				uint dwSendTime = packet.Decode4();
				uint dwServerTime = packet.Decode4();
				// The echoed send time is passed along, but the RTT is measured from the local
				// m_dwLastRTTSendTime. The server time is read only to advance the packet.
				OnEstimateRTTReplay((int)dwSendTime);
			}
			break;
		}
	}
	void OnEstimateRTTReplay(int dwSndTime)
	{
		float dwCurrentTime = RealTime.time;
		float dwRTT = dwCurrentTime - m_dwLastRTTSendTime;
		
		// The old sample is subtracted before being overwritten, keeping the sum limited to the
		// window. Example: samples 0.1 and 0.2 give 0.3 / 2 = 0.15; from the third sample on, the
		// divisor is fixed at 3.
		m_dwRTTSum -= m_rgdwRTT[m_nRTTIndex % kRTTQueueSize];
		m_rgdwRTT[m_nRTTIndex++ % kRTTQueueSize] = dwRTT;
		m_dwRTTSum += dwRTT;

		if (m_nRTTIndex >= kRTTQueueSize)
			m_dwRTTAve = m_dwRTTSum / (float)kRTTQueueSize;
		else
			m_dwRTTAve = m_dwRTTSum / (float)m_nRTTIndex;
		
		m_dwRTTMin = Mathf.Min(m_dwRTTMin, dwRTT);
		m_dwRTTMax = Mathf.Max(m_dwRTTMax, dwRTT);
		
		m_dwLastRTTRecvTime = dwCurrentTime;
		// Equals dwRTT, since both use the same send and current times.
		m_dwLastPingDelay = m_dwLastRTTRecvTime - m_dwLastRTTSendTime;
	}

	public void Connect()
	{
		ResetHeaderType();
		
		SetHeaderCode(102, 192, 231);
		SetSequence(40, 40, 3, 3);
		
		TCPSessionManager.Inst.InitTCPSocket(OnNetConnected);
	}
	public void OnNetConnected(bool success)
	{
		Debug.LogWarning("[debug] OnNetConnected : " + success);
	}
	public void Disconnect()
	{
		TCPSessionManager.Inst.OnLocalDisconnected();
		ResetHeaderType();
	}
	public void SendPacket(SendPacket packet)
	{
		if (isConnected)
		{
			TCPSessionManager.Inst.Send(packet);
			// The sequence advances only for packets actually sent, so dropped packets do not
			// shift later header codes.
			m_nPacketSndSeq += m_nPacketSndSeqDelta;
		}
		else
		{
			Debug.LogWarning("[GameSocket] Disconnected!! Loss SendPacket : " + packet.packetType);
		}
	}
}
