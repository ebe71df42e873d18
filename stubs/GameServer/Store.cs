// Stand-in for the game servers' database: every player's data, kept in memory while the server runs.
// The web API and the TCP servers share one Store and lock it around each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	// Numbers of the client's Const enums that the servers read or write (Const.ItemCategory, SkillPackType, RewardType).
	public static class Category { public const int Coin = 1, Cash = 2, Skill = 3, PremiumPack = 4, CardPack = 6; }
	public enum SkillPackType { None, Free, PurchaseByCoin, PurchaseByCash, PurchaseByFreePremiumPack, RewardByStage, RewardByAttend, RewardByQuest, RewardByGradeUp, Tutorial01, Tutorial02 }
	public enum RewardType { None, Attend, Quest, Achieve, GradeUp }

	public sealed class Card { public int Count, Level = 1; }
	public sealed class Quest { public int Id, Cnt, Date, Rewarded; }
	public sealed class Achi { public int Idx, Cnt; }
	public sealed class Drawn { public int SkillId, Count, Added, AddCoin; }

	public sealed class Player
	{
		public int MemberNo, Ts;
		public string UserKey, DeviceId, PlatformId, FacebookId, Nick = "", Country = "";
		public int Coin, Cash, FreePremiumPack, TutorialReward, NickNameFreeChange;
		public Dictionary<string, string> Dynamic = new Dictionary<string, string>();
		public int Elo, PlayCnt, WinCnt, GradeRewardCount;
		public int[] SkillSlots = new int[3];
		public Dictionary<int, Card> Skills = new Dictionary<int, Card>();
		public SortedSet<int> StageRewards = new SortedSet<int>();
		public SortedDictionary<int, Quest> Quests = new SortedDictionary<int, Quest>();
		public SortedDictionary<int, Achi> Achis = new SortedDictionary<int, Achi>();
		public int AttendStart, AttendEnd, AttendLast, AttendCount;
		public SortedDictionary<int, int> Stages = new SortedDictionary<int, int>();
		public HashSet<int> Friends = new HashSet<int>();
		public List<int> Requests = new List<int>();
		// Gifts wait for get_userreward.php; paid store purchases (by product id) for get_userpurchaseitem.php.
		// Only a test's own call puts anything here.
		public List<Item> Gifts = new List<Item>();
		public Dictionary<string, List<Item>> Purchases = new Dictionary<string, List<Item>>();
		// The web session whose save last changed the data, and the data version it made.
		public string SavedBy;
		public int SavedTs;
	}

	public sealed class Store
	{
		public readonly Settings Settings;
		public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
		readonly Dictionary<string, int> m_webSessions = new Dictionary<string, int>();
		readonly Dictionary<string, int> m_webLoginTs = new Dictionary<string, int>();
		// The BI analytics events received (decoded JSON), kept while the server runs.
		public readonly List<JsonElement> Analytics = new List<JsonElement>();
		readonly Random m_random = new Random();
		int m_nextMemberNo = 10001;

		public Store(Settings settings) { Settings = settings; }

		public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		public static int Today => Now / 86400 * 86400;
		public static int TodayDate => int.Parse(DateTime.UtcNow.ToString("yyyyMMdd"));

		// The data version the client echoes back as ts; it only moves forward.
		public void Bump(Player p) { p.Ts = Math.Max(p.Ts + 1, Now); }

		public Player Find(int memberNo) => Players.TryGetValue(memberNo, out Player p) ? p : null;

		public Player FindLogin(string userKey, string deviceId, string platformId, string facebookId)
		{
			return Players.Values.FirstOrDefault(p =>
				!string.IsNullOrEmpty(userKey) ? p.UserKey == userKey
				: !string.IsNullOrEmpty(facebookId) ? p.FacebookId == facebookId
				: !string.IsNullOrEmpty(platformId) ? p.PlatformId == platformId
				: p.DeviceId == deviceId);
		}

		// A new player, or (old given) a fresh start of the same account.
		public Player Create(string deviceId, string platformId, string facebookId, Player old = null)
		{
			Settings s = Settings;
			Player p = new Player {
				MemberNo = old?.MemberNo ?? m_nextMemberNo++, UserKey = old?.UserKey ?? Guid.NewGuid().ToString("N"),
				DeviceId = deviceId, PlatformId = platformId,
				FacebookId = facebookId ?? "", Coin = s.StartCoin, Cash = s.StartCash, FreePremiumPack = s.StartFreePremiumPack,
				NickNameFreeChange = s.NickNameFreeChange, Elo = s.StartElo };
			RollAttend(p);
			for (int i = 0; i < s.StartSkills.Count; i++)
			{
				p.Skills[s.StartSkills[i]] = new Card { Count = 1 };
				if (i < 3) p.SkillSlots[i] = s.StartSkills[i];
			}
			p.Ts = old?.Ts ?? 0;
			Bump(p);
			Players[p.MemberNo] = p;
			return p;
		}

		// The attendance period is the AttendDate row holding today (yyyymmdd dates); a new period starts the count again.
		public void RollAttend(Player p)
		{
			int today = TodayDate;
			if (p.AttendStart <= today && today <= p.AttendEnd) return;
			Dictionary<string, int> row = Table("AttendDate").Find(r => r["startDate"] <= today && today <= r["endDate"]);
			p.AttendStart = row?["startDate"] ?? 0;
			p.AttendEnd = row?["endDate"] ?? 0;
			p.AttendLast = p.AttendCount = 0;
		}

		// The reward of day idx of the player's period (AttendReward key = groupIdx * 100 + idx), or null.
		public Dictionary<string, int> AttendReward(Player p, int idx)
		{
			Dictionary<string, int> date = Table("AttendDate").Find(r => r["startDate"] == p.AttendStart && r["endDate"] == p.AttendEnd);
			return date == null ? null : Table("AttendReward").Find(r => r["key"] == date["groupIdx"] * 100 + idx);
		}

		// The integer columns of one of the client's tables (Settings.Tables), by header name.
		public List<Dictionary<string, int>> Table(string name)
		{
			string[] lines = File.ReadAllLines(Path.Combine(Settings.Tables, name + ".csv")).Where(l => l.Trim() != "").ToArray();
			string[] head = lines[0].Trim().Split(',');
			return lines.Skip(1).Select(l => l.Trim().Split(',').Select((v, i) => (head[i], v)).Where(c => int.TryParse(c.v, out _))
				.ToDictionary(c => c.Item1, c => int.Parse(c.v))).ToList();
		}

		// A table row's item as a reward: coins, cash, free premium packs, cards of one skill, or card packs.
		public Reward RewardOf(Dictionary<string, int> row)
		{
			int cat = row["itemCategory"], n = row["itemCount"];
			return new Reward { Coin = cat == Category.Coin ? n : 0, Cash = cat == Category.Cash ? n : 0, PremiumPack = cat == Category.PremiumPack ? n : 0,
				Cards = cat == Category.Skill ? n : cat == Category.CardPack ? n * Settings.RewardPackCards : 0, SkillId = cat == Category.Skill ? row["itemIndex"] : 0 };
		}

		public string OpenWebSession(Player p)
		{
			string id = Guid.NewGuid().ToString("N");
			m_webSessions[id] = p.MemberNo;
			m_webLoginTs[id] = p.Ts;
			return id;
		}

		// PS carries the whole Set-Cookie value ("SID=<id>; path=/").
		static string WebSessionId(string ps)
		{
			string id = ps.Split(';')[0];
			return id.Substring(id.IndexOf('=') + 1).Trim();
		}

		public Player FindWebSession(string ps)
		{
			if (string.IsNullOrEmpty(ps)) return null;
			return m_webSessions.TryGetValue(WebSessionId(ps), out int no) ? Find(no) : null;
		}

		// A save is stale when another web session saved the player's data after this one logged in.
		public bool IsStaleSave(string ps, Player p)
		{
			string id = WebSessionId(ps);
			return p.SavedBy != null && p.SavedBy != id && p.SavedTs > m_webLoginTs[id];
		}

		public void Saved(string ps, Player p)
		{
			p.SavedBy = WebSessionId(ps);
			Bump(p);
			p.SavedTs = p.Ts;
		}

		public int MaxLevel => Settings.LevelUpCards.Count + 1;

		public void AddCards(Player p, int skillId, int count)
		{
			if (!p.Skills.TryGetValue(skillId, out Card c)) p.Skills[skillId] = c = new Card();
			c.Count += count;
		}

		public void ApplyItems(Player p, IEnumerable<Item> items)
		{
			foreach (Item it in items)
			{
				switch (it.Category)
				{
					case Category.Cash: p.Cash += it.Count; break;
					case Category.Coin: p.Coin += it.Count; break;
					case Category.PremiumPack: p.FreePremiumPack += it.Count; break;
					case Category.Skill: AddCards(p, it.Id, it.Count); break;
				}
			}
		}

		// Draws n cards from the skill pool (or of skillId); a card of a skill already at max level is paid as MaxedCardCoin instead.
		public List<Drawn> Draw(Player p, int n, int skillId = 0)
		{
			List<Drawn> list = new List<Drawn>();
			for (int i = 0; i < n; i++)
			{
				int id = skillId > 0 ? skillId : Settings.SkillIds[m_random.Next(Settings.SkillIds.Count)];
				Drawn d = list.Find(x => x.SkillId == id);
				if (d == null) list.Add(d = new Drawn { SkillId = id });
				d.Count++;
			}
			foreach (Drawn d in list)
			{
				if (p.Skills.TryGetValue(d.SkillId, out Card c) && c.Level >= MaxLevel)
				{
					d.AddCoin = d.Count * Settings.MaxedCardCoin;
					p.Coin += d.AddCoin;
				}
				else
					AddCards(p, d.SkillId, d.Added = d.Count);
			}
			return list;
		}

		public List<Drawn> Give(Player p, Reward r)
		{
			p.Coin += r.Coin;
			p.Cash += r.Cash;
			p.FreePremiumPack += r.PremiumPack;
			return Draw(p, r.Cards, r.SkillId);
		}

		// Elo and coin change of a finished match; returns the clamped elo delta.
		public int ApplyResult(Player p, int eloDelta, int coin)
		{
			int elo = Math.Clamp(p.Elo + eloDelta, 0, Settings.EloMax);
			eloDelta = elo - p.Elo;
			p.Elo = elo;
			p.Coin += coin;
			Bump(p);
			return eloDelta;
		}
	}
}
