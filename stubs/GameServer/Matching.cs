// Stand-in game server, matches: the matching queue per slot type, friendly-match invitations and groups,
// server-registered AI sessions, and the sessions themselves (ready and start, relayed game data, losses,
// results with the elo and coin update).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public static class GameMode { public const int PVPUser = 1, PVPUserFriendly = 3, PVPUserAI = 4; }

	public sealed class Entry
	{
		public Conn Conn;
		public Player Player;
		public string Nick, Country;
		public List<(int Id, int Level)> Skills;
	}

	public sealed class Seat
	{
		public Entry Entry;	// null: an AI seat of an AI session, or an empty seat
		public int Team = -1, Elo, Rank, FromElo, ToElo, FromCoin, ToCoin;
		public bool Ready, Lost, Done;
	}

	public sealed class Session
	{
		public int Id, Mode;
		public Seat[] Seats = { new Seat(), new Seat(), new Seat(), new Seat() };
		public bool Ended;
		public IEnumerable<Seat> Used => Seats.Where(s => s.Team >= 0);
	}

	public sealed class Group
	{
		public int Id, Slot, Owner;
		public List<int> Members;
		public Dictionary<int, Entry> Entered = new Dictionary<int, Entry>();
	}

	public sealed partial class TcpServer
	{
		// GameSlotType.SlotType FFA1, FFA2, FFA3, FFA4, Team4: players, and the ServerType of the GS for it
		static readonly int[] SlotCount = { 1, 2, 3, 4, 4 };
		static readonly int[] SlotServerType = { 5, 1, 2, 3, 4 };
		const int Team4 = 4, StateEmpty = 0, StateWin = 4, StateLose = 5, LoseData = 10;

		readonly Dictionary<int, List<List<Entry>>> m_queue = new Dictionary<int, List<List<Entry>>>();
		readonly List<(int From, int To, int Slot)> m_invites = new List<(int, int, int)>();
		readonly List<Group> m_groups = new List<Group>();
		int m_nextSessionId, m_nextGroupId;

		// u8 slotType already read: wstr nick, str country, u16 elo, u32 coin, skill list (the server's elo and coin count)
		static Entry ReadEntry(Conn c, PacketReader r, bool skills = true)
		{
			Entry e = new Entry { Conn = c, Player = c.Player, Nick = r.WStr(), Country = r.Str() };
			r.U16(); r.U32();
			e.Skills = skills ? r.Skills() : null;
			return e;
		}

		List<List<Entry>> Queue(int slot)
		{
			if (!m_queue.TryGetValue(slot, out List<List<Entry>> q)) m_queue[slot] = q = new List<List<Entry>>();
			return q;
		}

		void ReqMatching(Conn c, PacketReader r)
		{
			int slot = r.U8();
			Entry e = ReadEntry(c, r);
			LeaveQueue(c);
			Enqueue(slot, new List<Entry> { e });
		}

		// A friend's invitation: kcReqFriendlyMatch (A) -> ksReqFriendlyMatch (B) -> kcResFriendlyMatch (B)
		// -> ksResFriendlyMatch (A) and, on yes, ksReqMatchingEnterGroup (B) with a new group on this GS.
		void ReqFriendlyMatch(Conn c, PacketReader r)
		{
			int to = (int)r.U32(), slot = r.U8();
			Conn friend = Online(to);
			if (friend == null)
			{
				c.Send(new PacketWriter(ServerPacket.ksResFriendlyMatch).U32(to).U8(0));
				return;
			}
			m_invites.Add((c.Player.MemberNo, to, slot));
			friend.Send(new PacketWriter(ServerPacket.ksReqFriendlyMatch).U32(c.Player.MemberNo).U8(slot));
		}

		void ResFriendlyMatch(Conn c, PacketReader r)
		{
			int from = (int)r.U32(), me = c.Player.MemberNo;
			bool accept = r.U8() == 1;
			int i = m_invites.FindIndex(x => x.From == from && x.To == me);
			if (i < 0)
				return;
			int slot = m_invites[i].Slot;
			m_invites.RemoveAt(i);
			Conn inviter = Online(from);
			if (!accept || inviter == null)
			{
				inviter?.Send(new PacketWriter(ServerPacket.ksResFriendlyMatch).U32(me).U8(0));
				return;
			}
			m_groups.RemoveAll(g => g.Owner == from);
			Group group = new Group { Id = ++m_nextGroupId & 0xFFFF, Slot = slot, Owner = from, Members = new List<int> { from, me } };
			m_groups.Add(group);
			inviter.Send(new PacketWriter(ServerPacket.ksResFriendlyMatch).U32(me).U8(1));
			c.Send(new PacketWriter(ServerPacket.ksReqMatchingEnterGroup).U32(from).U8(slot).U16(group.Id).Str("127.0.0.1").U16(GsPort).U8(SlotServerType[slot]));
		}

		void FriendlyMatchCancel(Conn c, PacketReader r)
		{
			int to = (int)r.U32(), me = c.Player.MemberNo;
			m_invites.RemoveAll(x => x.From == me && x.To == to);
			bool grouped = m_groups.RemoveAll(g => g.Owner == me && g.Members.Contains(to)) > 0;
			Conn friend = Online(to);
			friend?.Send(new PacketWriter(ServerPacket.ksReqFriendlyMatchCancel).U32(me));
			if (grouped) friend?.Send(new PacketWriter(ServerPacket.ksReqMatchingGroupCancel));
		}

		// kcReqMatchingCreateGroup: u8 slotType, u8 n, n x u32 friendNid, then the entry
		void CreateGroup(Conn c, PacketReader r)
		{
			int slot = r.U8();
			for (int n = r.U8(); n > 0; n--) r.U32();
			EnterGroup(c, slot, m_groups.Find(g => g.Owner == c.Player.MemberNo), ReadEntry(c, r));
		}

		// kcReqMatchingEnterGroup: u8 slotType, u16 groupIdx, then the entry
		void EnterGroup(Conn c, PacketReader r)
		{
			int slot = r.U8(), id = r.U16();
			EnterGroup(c, slot, m_groups.Find(g => g.Id == id && g.Members.Contains(c.Player.MemberNo)), ReadEntry(c, r));
		}

		// The group is matched as one party once all its members have entered.
		void EnterGroup(Conn c, int slot, Group group, Entry e)
		{
			if (group == null)
			{
				c.Send(new PacketWriter(ServerPacket.ksResMatchingCancel).U8(0).U8(0).U8(slot));
				return;
			}
			group.Entered[c.Player.MemberNo] = e;
			if (group.Members.All(group.Entered.ContainsKey))
			{
				m_groups.Remove(group);
				Enqueue(group.Slot, group.Members.Select(m => group.Entered[m]).ToList());
			}
		}

		// kcReqMatchingCancel: u8 isCancel (1: give up, 0: play the AI instead), u8 slotType.
		// ksResMatchingCancel(1, 0, slot) makes the waiting client start an AI session.
		void MatchingCancel(Conn c, PacketReader r)
		{
			bool giveUp = r.U8() == 1;
			int slot = r.U8();
			if (LeaveQueue(c))
				c.Send(new PacketWriter(ServerPacket.ksResMatchingCancel).U8(giveUp ? 0 : 1).U8(0).U8(slot));
		}

		// Takes the player's party off the queue; the other members of a friend's party are told.
		bool LeaveQueue(Conn c)
		{
			foreach (List<List<Entry>> queue in m_queue.Values)
			{
				List<Entry> party = queue.Find(x => x.Any(e => e.Conn == c));
				if (party == null) continue;
				queue.Remove(party);
				party.Where(e => e.Conn != c).ToList().ForEach(e => e.Conn.Send(new PacketWriter(ServerPacket.ksReqMatchingGroupCancel)));
				return true;
			}
			return false;
		}

		// Parties are taken in queue order while they fit; in Team4 a party of two takes a whole team.
		void Enqueue(int slot, List<Entry> party)
		{
			List<List<Entry>> queue = Queue(slot);
			queue.Add(party);
			int need = SlotCount[slot], count = 0;
			int[] free = slot == Team4 ? new[] { 2, 2 } : new[] { need };
			List<(List<Entry> Party, int Team)> picked = new List<(List<Entry>, int)>();
			foreach (List<Entry> p in queue)
			{
				int team = Array.FindIndex(free, f => f >= p.Count);
				if (team < 0) continue;
				free[team] -= p.Count;
				picked.Add((p, team));
				if ((count += p.Count) == need) break;
			}
			if (count < need)
				return;
			Session s = new Session { Id = ++m_nextSessionId & 0xFFFF, Mode = picked.Any(x => x.Party.Count > 1) ? GameMode.PVPUserFriendly : GameMode.PVPUser };
			int[] nextSeat = { 0, 2 };
			int seatNo = 0;
			foreach ((List<Entry> p, int team) in picked)
			{
				queue.Remove(p);
				foreach (Entry e in p)
				{
					int i = slot == Team4 ? nextSeat[team]++ : seatNo++;
					s.Seats[i] = new Seat { Entry = e, Team = slot == Team4 ? team : i, Elo = e.Player.Elo };
					e.Conn.Session = s;
					e.Conn.Seat = i;
				}
			}
			// ksSessionInfo: u8 mode, u8 slotType, u16 sessionId, u8 n, n x (u8 1, u32 memberNo, u8 teamIdx, wstr nick,
			// str country, u32 elo, skill list)
			PacketWriter w = new PacketWriter(ServerPacket.ksSessionInfo).U8(s.Mode).U8(slot).U16(s.Id).U8(need);
			foreach (Seat seat in s.Used)
			{
				Entry e = seat.Entry;
				w.U8(1).U32(e.Player.MemberNo).U8(seat.Team).WStr(e.Nick).Str(e.Country).U32(seat.Elo).U8(e.Skills.Count);
				e.Skills.ForEach(k => w.U16(k.Id).U8(k.Level));
			}
			Broadcast(s, w, null);
		}

		// kcAISessionCreate: u8 slotType, wstr nick, str country, u16 elo, u32 coin, 4 x (u16 elo, u8 teamIdx; 255 = empty).
		// The player sits in seat 0, the client's AIs in the others; the client reports each loss with kcAISessionLose.
		void AISessionCreate(Conn c, PacketReader r)
		{
			r.U8();
			Session s = new Session { Id = ++m_nextSessionId & 0xFFFF, Mode = GameMode.PVPUserAI };
			Entry e = ReadEntry(c, r, false);
			for (int i = 0; i < 4; i++)
			{
				int elo = r.U16(), team = r.U8();
				if (team != 255) s.Seats[i] = new Seat { Entry = i == 0 ? e : null, Team = team, Elo = i == 0 ? c.Player.Elo : elo };
			}
			LeaveSession(c);
			c.Session = s;
			c.Seat = 0;
		}

		void Broadcast(Session s, PacketWriter w, Conn except)
		{
			foreach (Seat seat in s.Used)
				if (seat.Entry != null && seat.Entry.Conn != except && seat.Entry.Conn.Session == s)
					seat.Entry.Conn.Send(w);
		}

		// Everyone has loaded the stage: each seat becomes ready, then the game starts.
		void SessionReady(Conn c)
		{
			Session s = c.Session;
			if (s == null || s.Mode == GameMode.PVPUserAI)
				return;
			s.Seats[c.Seat].Ready = true;
			if (s.Used.Any(x => !x.Ready))
				return;
			for (int i = 0; i < 4; i++)
				if (s.Seats[i].Team >= 0) Broadcast(s, new PacketWriter(ServerPacket.ksSessionReady).U8(i), null);
			Broadcast(s, new PacketWriter(ServerPacket.ksSessionGameStart), null);
		}

		// kcSessionData (u16 sendIdx, u16 GameDataType, body) goes to the others as ksSessionData: u8 fromSlot and
		// the same bytes; a Lose (type 10) puts the sender out.
		void SessionData(Conn c, PacketReader r)
		{
			Session s = c.Session;
			if (s == null || s.Ended || s.Mode == GameMode.PVPUserAI)
				return;
			PacketWriter w = new PacketWriter(ServerPacket.ksSessionData).U8(c.Seat).Bytes(r.Body);
			if (r.Body.Length >= 4 && (r.Body[2] << 8 | r.Body[3]) == LoseData)
				Eliminate(s, c.Seat, w);
			else
				Broadcast(s, w, c);
		}

		void SessionExitResult(Conn c)
		{
			Session s = c.Session;
			PacketWriter w = new PacketWriter(ServerPacket.ksSessionExitResult);
			if (s != null && !s.Seats[c.Seat].Lost)
				Eliminate(s, c.Seat);
			Seat seat = s?.Seats[c.Seat];
			if (seat == null)
			{
				c.Send(w.U8(0));
				return;
			}
			// a player out while the team mate still plays leaves with the rank its team has if it goes out next
			if (!seat.Done)
				Finish(s, seat, seat.Rank);
			c.Send(w.U8(1).U8(seat.Rank == 1 ? StateWin : StateLose).U8(seat.Rank).U8(seat.Rank).U32(seat.FromElo).U32(seat.ToElo).U32(seat.FromCoin).U32(seat.ToCoin));
		}

		// Leaving a running match loses it.
		void LeaveSession(Conn c)
		{
			Session s = c.Session;
			if (s != null && !s.Ended && !s.Seats[c.Seat].Lost)
				Eliminate(s, c.Seat);
			c.Session = null;
		}

		// A seat is out. When its whole team is out the team gets the next rank from the bottom; when one team
		// is left it wins and the match ends.
		void Eliminate(Session s, int seatNo, PacketWriter loseData = null)
		{
			Seat seat = s.Seats[seatNo];
			if (s.Ended || seat.Lost || seat.Team < 0)
				return;
			seat.Lost = true;
			List<int> alive = s.Used.Where(x => !x.Lost).Select(x => x.Team).Distinct().ToList();
			// a player whose team mate still plays gets the rank the team has if it goes out next
			int rank = seat.Rank = alive.Contains(seat.Team) ? alive.Count : alive.Count + 1;
			if (!alive.Contains(seat.Team))
				foreach (Seat x in s.Used.Where(x => x.Team == seat.Team && !x.Done)) Finish(s, x, rank);
			if (s.Mode != GameMode.PVPUserAI)
			{
				if (loseData != null) Broadcast(s, loseData, seat.Entry.Conn);
				Broadcast(s, new PacketWriter(ServerPacket.ksSessionLose).U8(seatNo).U8(rank), null);
			}
			if (alive.Count > 1)
				return;
			foreach (Seat x in s.Used.Where(x => !x.Done)) Finish(s, x, 1);
			s.Ended = true;
			if (s.Mode == GameMode.PVPUserAI)
				return;
			// ksSessionResult: 4 x (u8 state, u8 rank, u8 resultType, u32 fromElo, u32 toElo, u32 fromCoin, u32 toCoin)
			PacketWriter w = new PacketWriter(ServerPacket.ksSessionResult);
			foreach (Seat x in s.Seats)
				w.U8(x.Team < 0 ? StateEmpty : x.Rank == 1 ? StateWin : StateLose).U8(x.Rank).U8(x.Rank).U32(x.FromElo).U32(x.ToElo).U32(x.FromCoin).U32(x.ToCoin);
			Broadcast(s, w, null);
		}

		// A player's result: elo against each opponent (1 for a better rank, 0.5 the same, 0 worse), coins by rank;
		// a friendly match changes neither.
		void Finish(Session s, Seat seat, int rank)
		{
			seat.Rank = rank;
			seat.Done = true;
			if (seat.Entry == null)
				return;
			Player p = seat.Entry.Player;
			Settings st = m_store.Settings;
			List<Seat> others = s.Used.Where(x => x.Team != seat.Team).ToList();
			double sum = others.Sum(o => (!o.Done ? 0 : o.Rank > rank ? 1 : o.Rank == rank ? 0.5 : 0) - 1 / (1 + Math.Pow(10, (o.Elo - seat.Elo) / 400.0)));
			bool friendly = s.Mode == GameMode.PVPUserFriendly;
			int elo = friendly || others.Count == 0 ? 0 : (int)Math.Round(st.EloK * sum / others.Count);
			int coin = friendly ? 0 : st.CoinByRank[Math.Min(rank, st.CoinByRank.Count) - 1];
			seat.FromElo = p.Elo;
			seat.FromCoin = p.Coin;
			if (!friendly)
			{
				p.PlayCnt++;
				if (rank == 1) p.WinCnt++;
			}
			elo = m_store.ApplyResult(p, elo, coin);
			seat.ToElo = p.Elo;
			seat.ToCoin = p.Coin;
			Conn c = Online(p.MemberNo);
			if (s.Mode == GameMode.PVPUserAI)
				c?.Send(new PacketWriter(ServerPacket.ksAISessionResult).U8(1).U8(rank).U32(seat.FromElo).U32(seat.ToElo).U32(seat.FromCoin).U32(seat.ToCoin));
			c?.Send(new PacketWriter(ServerPacket.ksUpdateUserInfoForGameResult).U32(p.Ts).S32(elo).S32(coin).U32(p.Elo));
		}
	}
}
