// Stand-in for the game's TCP login server (LS) and game server (GS): connect and login, RTT, GS selection,
// online friends, and the currency actions (card packs, skill level-up, rewards). Matching.cs holds the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GameServer
{
	public sealed class Conn
	{
		public readonly TcpClient Client;
		public readonly int Id;
		public int HeaderType;
		public Player Player;
		public Session Session;
		public int Seat;

		public Conn(TcpClient client, int id) { Client = client; Id = id; }

		public void Send(PacketWriter w)
		{
			byte[] frame = w.Frame(HeaderType);
			lock (this)
			{
				try { Client.GetStream().Write(frame, 0, frame.Length); }
				catch (Exception) { }
			}
		}
	}

	public sealed partial class TcpServer : IDisposable
	{
		readonly Store m_store;
		readonly List<TcpListener> m_listeners = new List<TcpListener>();
		readonly Dictionary<int, Conn> m_online = new Dictionary<int, Conn>();
		int m_nextConnId;
		public readonly int LsPort, GsPort;

		// The GS may share the LS port; port 0 picks a free one.
		public TcpServer(Store store, int lsPort, int gsPort)
		{
			m_store = store;
			LsPort = Listen(lsPort);
			GsPort = gsPort == lsPort && lsPort != 0 ? LsPort : Listen(gsPort);
		}

		public void Dispose() { m_listeners.ForEach(l => l.Stop()); }

		int Listen(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			m_listeners.Add(listener);
			Task.Run(async () => {
				while (true)
				{
					TcpClient client;
					try { client = await listener.AcceptTcpClientAsync(); }
					catch (Exception) { return; }
					_ = Task.Run(() => Run(client));
				}
			});
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		async Task Run(TcpClient client)
		{
			client.NoDelay = true;
			Conn c;
			lock (m_store) c = new Conn(client, ++m_nextConnId);
			// ksConnect goes out under header type 0; every later frame (both ways) uses the announced one.
			c.Send(new PacketWriter(ServerPacket.ksConnect).U32(m_store.Settings.HeaderType));
			c.HeaderType = m_store.Settings.HeaderType;
			NetworkStream stream = client.GetStream();
			byte[] head = new byte[6];
			try
			{
				while (true)
				{
					await stream.ReadExactlyAsync(head);
					byte[] frame = new byte[head[2] << 24 | head[3] << 16 | head[4] << 8 | head[5]];
					await stream.ReadExactlyAsync(frame);
					lock (m_store) Handle(c, new PacketReader(frame, c.HeaderType));
				}
			}
			catch (Exception e) when (!(e is IOException || e is ObjectDisposedException))
			{
				Console.WriteLine("[GameServer] dropped connection " + c.Id + ": " + e.Message);
			}
			catch (Exception) { }
			lock (m_store) Disconnected(c);
			client.Close();
		}

		void Handle(Conn c, PacketReader r)
		{
			if (r.Type == ClientPacket.kcLogin)
			{
				Login(c, r);
				return;
			}
			if (r.Type == ClientPacket.kcEstimateRTT)
				c.Send(new PacketWriter(ServerPacket.ksEstimateRTTReply).U32(r.U32()).U32(Store.Now));
			if (c.Player == null)
				return;
			switch (r.Type)
			{
				case ClientPacket.kcReqSelectGS:
					c.Send(new PacketWriter(ServerPacket.ksResSelectGS).Str("127.0.0.1").U16(GsPort).U8(r.U8()));
					break;
				case ClientPacket.kcReqConnectedUserList:
					List<int> online = new List<int>();
					for (int n = r.U8(); n > 0; n--)
					{
						int nid = (int)r.U32();
						if (m_online.ContainsKey(nid)) online.Add(nid);
					}
					PacketWriter w = new PacketWriter(ServerPacket.ksResConnectedUserList).U8(online.Count);
					online.ForEach(nid => w.U32(nid));
					c.Send(w);
					break;
				case ClientPacket.kcReqSkillPackGacha: SkillPackGacha(c, r); break;
				case ClientPacket.kcReqSkillLevelUp: SkillLevelUp(c, r); break;
				case ClientPacket.kcReqReward: Reward(c, r); break;
				case ClientPacket.kcReqFriendlyMatch: ReqFriendlyMatch(c, r); break;
				case ClientPacket.kcResFriendlyMatch: ResFriendlyMatch(c, r); break;
				case ClientPacket.kcReqFriendlyMatchCancel: FriendlyMatchCancel(c, r); break;
				case ClientPacket.kcReqMatching: ReqMatching(c, r); break;
				case ClientPacket.kcReqMatchingCreateGroup: CreateGroup(c, r); break;
				case ClientPacket.kcReqMatchingEnterGroup: EnterGroup(c, r); break;
				case ClientPacket.kcReqMatchingCancel: MatchingCancel(c, r); break;
				case ClientPacket.kcAISessionCreate: AISessionCreate(c, r); break;
				case ClientPacket.kcAISessionLose:
					if (c.Session?.Mode == GameMode.PVPUserAI) Eliminate(c.Session, r.U8());
					break;
				case ClientPacket.kcSessionReady: SessionReady(c); break;
				case ClientPacket.kcSessionData: SessionData(c, r); break;
				case ClientPacket.kcSessionExitResult: SessionExitResult(c); break;
				case ClientPacket.kcSessionOut: LeaveSession(c); break;
				case ClientPacket.kcSessionReconnect:
					c.Send(new PacketWriter(ServerPacket.ksSessionReconnectResult).U8(0));	// a left seat is not kept for a comeback
					break;
			}
		}

		// kcLogin: str loginID, u8 loginType, u8 2, u16 major, u16 binary, u32 memberNo (from login.php), u32 ip
		void Login(Conn c, PacketReader r)
		{
			r.Str(); r.U8(); r.U8(); r.U16(); r.U16();
			Player p = m_store.Find((int)r.U32());
			if (p == null)
			{
				c.Send(new PacketWriter(ServerPacket.ksLoginResult).U8(1));	// LoginRetCode.kNotRegIncPasswd
				return;
			}
			c.Player = p;
			m_online[p.MemberNo] = c;
			c.Send(new PacketWriter(ServerPacket.ksLoginResult).U8(0).U32(c.Id));
		}

		void Disconnected(Conn c)
		{
			if (c.Player == null)
				return;
			if (m_online.GetValueOrDefault(c.Player.MemberNo) == c)
				m_online.Remove(c.Player.MemberNo);
			LeaveQueue(c);
			if (c.Session != null && !c.Session.Ended && c.Session.Mode != GameMode.PVPUserAI)
				Broadcast(c.Session, new PacketWriter(ServerPacket.ksSessionDisconnect).U8(c.Seat), c);
			LeaveSession(c);
		}

		Conn Online(int memberNo) => m_online.GetValueOrDefault(memberNo);

		// Every currency request starts with the ts of the player's data; an old one is refused.
		static bool TsOk(Conn c, PacketReader r, ServerPacket reply)
		{
			if (r.U32() == (uint)c.Player.Ts)
				return true;
			c.Send(new PacketWriter(reply).U8((int)ErrRetCode.kErrTimeStamp));
			return false;
		}

		// per card: u16 skillId, u16 drawn, u16 added to the inventory, u32 coins paid for maxed cards (CardPackResultData order)
		static PacketWriter Cards(PacketWriter w, List<Drawn> cards)
		{
			w.U8(cards.Count);
			cards.ForEach(d => w.U16(d.SkillId).U16(d.Count).U16(d.Added).U32(d.AddCoin));
			return w;
		}

		// kcReqSkillPackGacha: u32 ts, u8 packType, u32 param (coin pack index or chapter number)
		void SkillPackGacha(Conn c, PacketReader r)
		{
			if (!TsOk(c, r, ServerPacket.ksResSkillPackGacha))
				return;
			Player p = c.Player;
			Settings s = m_store.Settings;
			SkillPackType type = (SkillPackType)r.U8();
			int param = (int)r.U32(), coin = 0, cash = 0, premium = 0, cards = s.RewardPackCards, chapter = 0, tutorial = 0, skillId = 0;
			ErrRetCode rc = ErrRetCode.kSuccess;
			switch (type)
			{
				case SkillPackType.Free:
				case SkillPackType.PurchaseByCoin:
					if (param < s.CardPackCoinPrices.Count) coin = s.CardPackCoinPrices[param];
					else rc = ErrRetCode.kErrGacha;
					cards = s.CardPackCoinCards;
					break;
				case SkillPackType.PurchaseByCash: cash = s.CardPackCashPrice; cards = s.CardPackCashCards; break;
				case SkillPackType.PurchaseByFreePremiumPack: premium = 1; cards = s.CardPackCashCards; break;
				case SkillPackType.RewardByStage:
					if (param <= 0 || p.StageRewards.Contains(param)) rc = ErrRetCode.kErrInvalidRewardParam;
					chapter = param;
					break;
				case SkillPackType.Tutorial01:
				case SkillPackType.Tutorial02:
					tutorial = type == SkillPackType.Tutorial01 ? 1 : 2;
					if ((p.TutorialReward & tutorial) != 0) rc = ErrRetCode.kErrInvalidRewardParam;
					// the first pack holds the skill the tutorial levels up (SystemValue 350, TutorialCardPack01_SkillType00; -1: none)
					if (type == SkillPackType.Tutorial01) skillId = m_store.Table("SystemValue").Find(x => x["key"] == 350)["value"];
					break;
				default: rc = ErrRetCode.kErrGacha; break;
			}
			if (rc == ErrRetCode.kSuccess && (p.Coin < coin || p.Cash < cash || p.FreePremiumPack < premium))
				rc = ErrRetCode.kErrPriceSmall;
			if (rc != ErrRetCode.kSuccess)
			{
				c.Send(new PacketWriter(ServerPacket.ksResSkillPackGacha).U8((int)rc));
				return;
			}
			p.Coin -= coin;
			p.Cash -= cash;
			p.FreePremiumPack -= premium;
			p.TutorialReward |= tutorial;
			if (chapter > 0) p.StageRewards.Add(chapter);
			List<Drawn> drawn = m_store.Draw(p, cards, skillId);
			m_store.Bump(p);
			c.Send(Cards(new PacketWriter(ServerPacket.ksResSkillPackGacha).U8(0).U32(p.Ts).U32(coin).U32(cash).U16(premium).U8(p.TutorialReward).U32(chapter), drawn));
		}

		// kcReqSkillLevelUp: u32 ts, u16 skillId. The cards are kept; only the coins are spent.
		void SkillLevelUp(Conn c, PacketReader r)
		{
			if (!TsOk(c, r, ServerPacket.ksResSkillLevelUp))
				return;
			Player p = c.Player;
			int skillId = r.U16();
			PacketWriter w = new PacketWriter(ServerPacket.ksResSkillLevelUp);
			if (!p.Skills.TryGetValue(skillId, out Card card) || card.Level >= m_store.MaxLevel)
			{
				c.Send(w.U8((int)ErrRetCode.kErrInvalidSkillId));
				return;
			}
			// Free at the tutorial's level-up step (Const.TutorialStep.LobbySkillLevelUp = 6), which the client saves just before.
			int price = p.Dynamic.GetValueOrDefault("tutorialStep") == "6" ? 0 : m_store.Settings.LevelUpCoin[card.Level - 1];
			if (card.Count < m_store.Settings.LevelUpCards[card.Level - 1])
				c.Send(w.U8((int)ErrRetCode.kErrSkillCountSmall));
			else if (p.Coin < price)
				c.Send(w.U8((int)ErrRetCode.kErrPriceSmall));
			else
			{
				p.Coin -= price;
				card.Level++;
				m_store.Bump(p);
				c.Send(w.U8(0).U32(p.Ts).U32(price).U16(skillId).U8(card.Level));
			}
		}

		// kcReqReward: u32 ts, u8 rewardType, u32 p1, p2, p3 (attend: rewardCount; quest: questIdx, questId, date;
		// achievement: achiType, achiIdx; grade-up: fromGrade). The rewards are the client's table rows.
		void Reward(Conn c, PacketReader r)
		{
			if (!TsOk(c, r, ServerPacket.ksResReward))
				return;
			Player p = c.Player;
			RewardType type = (RewardType)r.U8();
			int p1 = (int)r.U32(), p2 = (int)r.U32(), p3 = (int)r.U32();
			PacketWriter w = new PacketWriter(ServerPacket.ksResReward);	// the reward type's own fields
			Dictionary<string, int> row = null;
			switch (type)
			{
				case RewardType.Attend:
					m_store.RollAttend(p);
					if (p1 != p.AttendCount || p.AttendLast >= Store.TodayDate || (row = m_store.AttendReward(p, p1)) == null) break;
					p.AttendCount++;
					p.AttendLast = Store.TodayDate;
					w.U32(p.AttendStart).U32(p.AttendEnd).U32(p.AttendLast).U16(p.AttendCount);
					break;
				case RewardType.Quest:
					if (!p.Quests.TryGetValue(p1, out Quest q) || q.Id != p2 || q.Date != p3 || q.Rewarded == 1
						|| (row = m_store.Table("QuestInfo").Find(x => x["key"] == q.Id && x["count"] <= q.Cnt)) == null) break;
					q.Rewarded = 1;
					w.U8(p1).U8(q.Id).U32(m_store.RewardOf(row).Cards).U32(q.Date);
					break;
				case RewardType.Achieve:
					if (!p.Achis.TryGetValue(p1, out Achi a) || a.Idx != p2) break;
					row = m_store.Table("AchievementInfo").Where(x => x["achiType"] == p1).ElementAtOrDefault(a.Idx);
					if (row == null || row["count"] > a.Cnt) row = null;
					else w.U8(p1).U8(++a.Idx).U32(0);
					break;
				case RewardType.GradeUp:
					if (p1 != p.GradeRewardCount || (row = m_store.Table("GradeRewardInfo").Find(x => x["gradeIdx"] == p1 && x["itemCategory"] > 0)) == null) break;
					w.U8(++p.GradeRewardCount);
					break;
			}
			if (row == null)
			{
				c.Send(new PacketWriter(ServerPacket.ksResReward).U8((int)ErrRetCode.kErrInvalidRewardParam));
				return;
			}
			Reward reward = m_store.RewardOf(row);
			List<Drawn> drawn = m_store.Give(p, reward);
			m_store.Bump(p);
			c.Send(Cards(new PacketWriter(ServerPacket.ksResReward).U8(0).U32(p.Ts).U8((int)type).Add(w).U32(reward.Coin).U32(reward.Cash).U16(reward.PremiumPack), drawn));
		}
	}
}
