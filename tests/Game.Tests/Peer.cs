using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

// A second player for the online tests. The engine stand-in holds one game only, so this is a plain
// TCP peer framed with the client's own packet classes: its own account on the server, logged in to
// the GS as its device would.
public sealed class Peer : IDisposable
{
	public readonly Player Player;
	readonly TcpClient m_tcp;
	readonly List<ReceivePacket> m_got = new List<ReceivePacket>();
	readonly int m_cardLevel;

	public Peer(StandInServer server, string nick, Player friendOf = null, int cardLevel = 1)
	{
		m_cardLevel = cardLevel;
		lock (server.Store)
		{
			Player = server.Store.Create("peer-" + nick, null, null);
			Player.Nick = nick;
			if (friendOf != null)
			{
				Player.Friends.Add(friendOf.MemberNo);
				friendOf.Friends.Add(Player.MemberNo);
			}
		}
		m_tcp = new TcpClient("127.0.0.1", server.GsPort);
		new Thread(Read) { IsBackground = true }.Start();
		Send(enGeneralClientPacket.kcLogin, w =>
		{
			w.EncodeString(Player.DeviceId.ToCharArray());
			w.Encode1((byte)LoginType.Device);
			w.Encode1(2);
			w.Encode4(0);
			w.Encode4((uint)Player.MemberNo);
			w.Encode4(0);
		});
		Wait(enGeneralServerPacket.ksLoginResult);
	}

	// The matching entry after the slot type: nick, country, elo, coin, skills (id and level).
	public void Entry(SendPacket w)
	{
		w.EncodeWString(Player.Nick.ToCharArray());
		w.EncodeString("KR".ToCharArray());
		w.Encode2((ushort)Player.Elo);
		w.Encode4((uint)Player.Coin);
		w.Encode1(3);
		foreach (int id in Player.SkillSlots)
		{
			w.Encode2((ushort)id);
			w.Encode1((byte)m_cardLevel);
		}
	}

	public void Send(enGeneralClientPacket type, Action<SendPacket> body)
	{
		SendPacket w = new SendPacket(type);
		body(w);
		Send(w);
	}

	public void Send(SendPacket w)
	{
		w.PutPacket(0);
		m_tcp.GetStream().Write(w.bytes, 0, w.length);
	}

	public void ReqMatching(GameSlotType.SlotType slotType)
	{
		Send(enGeneralClientPacket.kcReqMatching, w => { w.Encode1((byte)slotType); Entry(w); });
	}

	public ReceivePacket Wait(enGeneralServerPacket type)
	{
		ReceivePacket found = null;
		Assert.True(FrameLoop.RunUntil(() => (found = Take(type)) != null, 30 * 30), Player.Nick + " got no " + type + "\n" + Lobby.Log);
		return found;
	}

	public ReceivePacket Take(enGeneralServerPacket type)
	{
		lock (m_got)
		{
			ReceivePacket p = m_got.Find(x => x.packetType == type);
			return m_got.Remove(p) ? p : null;
		}
	}

	// Frames as TCPSession cuts them: 6 header bytes, the last 4 the body size.
	void Read()
	{
		try
		{
			NetworkStream stream = m_tcp.GetStream();
			while (true)
			{
				byte[] head = new byte[6];
				stream.ReadExactly(head);
				byte[] frame = new byte[6 + (head[2] << 24 | head[3] << 16 | head[4] << 8 | head[5])];
				head.CopyTo(frame, 0);
				stream.ReadExactly(frame, 6, frame.Length - 6);
				lock (m_got)
					m_got.Add(new ReceivePacket(frame, frame.Length, 0));
			}
		}
		catch (Exception)
		{
		}
	}

	public void Dispose() { m_tcp.Close(); }
}
