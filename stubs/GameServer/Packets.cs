// Stand-in login/game server wire format (the client's SendPacket / ReceivePacket / TCPSession):
// u8 header code, u8 0, u32 big-endian size (= 2 + body), two type bytes (low byte first, each mapped
// through the header type like the client's PacketHeaderConverter), then the big-endian body.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
	// enGeneralClientPacket
	public enum ClientPacket
	{
		kcLogin = 0, kcEstimateRTT = 10, kcReqSelectGS = 15, kcReqConnectedUserList = 16, kcReqFriendlyMatch = 17, kcResFriendlyMatch = 18,
		kcReqFriendlyMatchCancel = 19, kcReqSkillPackGacha = 20, kcReqSkillLevelUp = 21, kcReqReward = 22, kcReqMatching = 23, kcReqMatchingCancel = 24,
		kcReqMatchingCreateGroup = 25, kcReqMatchingEnterGroup = 26, kcAISessionCreate = 27, kcAISessionLose = 28,
		kcSessionReady = 100, kcSessionOut = 101, kcSessionData = 102, kcSessionReconnect = 103, kcSessionExitResult = 104,
	}

	// enGeneralServerPacket
	public enum ServerPacket
	{
		ksConnect = 0, ksEstimateRTTReply = 10, ksLoginResult = 11, ksResSelectGS = 16, ksResConnectedUserList = 18, ksReqFriendlyMatch = 19,
		ksResFriendlyMatch = 20, ksReqFriendlyMatchCancel = 21, ksReqMatchingEnterGroup = 22, ksReqMatchingGroupCancel = 23, ksResSkillPackGacha = 24,
		ksResSkillLevelUp = 25, ksUpdateUserInfoForGameResult = 26, ksResReward = 27, ksResMatchingCancel = 28, ksAISessionResult = 29,
		ksSessionInfo = 100, ksSessionReady = 102, ksSessionGameStart = 103, ksSessionData = 104, ksSessionLose = 105, ksSessionDisconnect = 106,
		ksSessionReconnectResult = 108, ksSessionResult = 109, ksSessionExitResult = 110,
	}

	// ErrRetCode
	public enum ErrRetCode { kSuccess = 0, kErrTimeStamp = 2, kErrGacha = 5, kErrPriceSmall = 6, kErrSkillCountSmall = 7, kErrInvalidSkillId = 8, kErrInvalidRewardParam = 10 }

	public static class HeaderConverter
	{
		public static byte Encode(int headerType, int b) => (byte)(b ^ headerType);
		public static byte Decode(int headerType, int b) => (byte)(b ^ headerType);
	}

	public sealed class PacketWriter
	{
		readonly List<byte> m_body = new List<byte>();
		public readonly ServerPacket Type;

		public PacketWriter(ServerPacket type) { Type = type; }

		public PacketWriter U8(int v) { m_body.Add((byte)v); return this; }
		public PacketWriter U16(int v) { return U8(v >> 8).U8(v); }
		public PacketWriter U32(long v) { return U16((int)(v >> 16)).U16((int)v); }
		// int4s: sign byte (1 = not negative) and magnitude
		public PacketWriter S32(int v) { return U8(v >= 0 ? 1 : 0).U32(Math.Abs(v)); }
		public PacketWriter Str(string s) { U16(s.Length); foreach (char c in s) U8(c); return this; }
		public PacketWriter WStr(string s) { byte[] b = Encoding.Unicode.GetBytes(s); U16(b.Length); m_body.AddRange(b); return this; }
		public PacketWriter Bytes(byte[] b) { m_body.AddRange(b); return this; }
		public PacketWriter Add(PacketWriter part) { m_body.AddRange(part.m_body); return this; }

		public byte[] Frame(int headerType)
		{
			int type = (int)Type, size = 2 + m_body.Count;
			List<byte> frame = new List<byte> { 102, 0, (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size,
				HeaderConverter.Encode(headerType, type & 0xFF), HeaderConverter.Encode(headerType, type >> 8) };
			frame.AddRange(m_body);
			return frame.ToArray();
		}
	}

	public sealed class PacketReader
	{
		public readonly byte[] Body;
		public readonly ClientPacket Type;
		int m_offset;

		// frame = the type bytes and the body (the six header bytes already cut off)
		public PacketReader(byte[] frame, int headerType)
		{
			Type = (ClientPacket)(HeaderConverter.Decode(headerType, frame[1]) << 8 | HeaderConverter.Decode(headerType, frame[0]));
			Body = frame[2..];
		}

		public int U8() => Body[m_offset++];
		public int U16() => U8() << 8 | U8();
		public uint U32() => (uint)(U16() << 16 | U16());
		public string Str() { int n = U16(); string s = Encoding.Latin1.GetString(Body, m_offset, n); m_offset += n; return s; }
		public string WStr() { int n = U16(); string s = Encoding.Unicode.GetString(Body, m_offset, n); m_offset += n; return s; }
		public List<(int Id, int Level)> Skills()
		{
			List<(int, int)> list = new List<(int, int)>();
			for (int n = U8(); n > 0; n--) list.Add((U16(), U8()));
			return list;
		}
	}
}
