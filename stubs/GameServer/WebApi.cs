// Stand-in for the game's PHP web API: "<name>.php" requests (form fields, or none for a plain GET),
// replies <response><code>..</code>...</response> in XML. The last path segment names the endpoint.
// Also the asset-bundle download (<folder>/<NNN>/ list and Android/ files) and the BI analytics
// endpoint (track/businessanalysis?data=<Base64 JSON>), whose events it keeps in Store.Analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GameServer
{
	public sealed class WebApi : IDisposable
	{
		// get_userdata fields the servers own; a client save never overwrites them.
		static readonly HashSet<string> ServerOwned = new HashSet<string> { "coin", "cash", "freePremiumPack", "tutorialReward", "nickNameFreeChangeCount" };

		readonly Store m_store;
		readonly HttpListener m_listener = new HttpListener();
		readonly int m_lsPort;
		Dictionary<string, string> f;

		public WebApi(Store store, int port, int lsPort)
		{
			m_store = store;
			m_lsPort = lsPort;
			m_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			m_listener.Start();
			Task.Run(Loop);
		}

		public void Dispose() { m_listener.Close(); }

		async Task Loop()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await m_listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in (ctx.Request.Url.Query.TrimStart('?') + "&" + body).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				fields[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
			}
			string cookie = null;
			byte[] bytes;
			lock (m_store)
			{
				f = fields;
				bytes = Resource(ctx.Request.Url.AbsolutePath.TrimStart('/'))
					?? Encoding.UTF8.GetBytes(Dispatch(ctx.Request.Url.Segments.Last(), ref cookie).ToString(SaveOptions.DisableFormatting));
			}
			if (cookie != null) ctx.Response.AppendHeader("Set-Cookie", cookie);
			ctx.Response.ContentType = "text/xml; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		string S(string key) => f.TryGetValue(key, out string v) ? v : "";
		int I(string key) => int.TryParse(S(key), out int v) ? v : 0;
		static XElement E(string name, object value) => new XElement(name, value);
		static XAttribute A(string name, object value) => new XAttribute(name, value);
		static XElement R(int code, params object[] content) => new XElement("response", E("code", code), content);
		static XElement Data(params object[] content) => new XElement("data", content);
		// The get_userdata_all / save_userdata_all parts each wrap a response of their own.
		static XElement Part(string name, params object[] data) => new XElement(name, R(0, Data(data)));

		XElement Dispatch(string name, ref string cookie)
		{
			if (f.ContainsKey("a"))
				return R(-12);	// encrypted form: the cipher is not known
			if (name == "get_version.php")
				return GetVersion();
			if (name == "login.php")
				return Login(ref cookie);
			if (name == "businessanalysis")
			{
				// The Base64 comes unescaped, so the query's '+' reads as a space.
				m_store.Analytics.Add(JsonSerializer.Deserialize<JsonElement>(Convert.FromBase64String(S("data").Replace(' ', '+'))));
				return R(0);
			}
			Player p = m_store.FindWebSession(S("PS"));
			if (p == null)
				return R(-3);
			switch (name)
			{
				case "get_userdata_all.php":
					m_store.RollAttend(p);
					return R(0, E("ts", p.Ts), Data(Part("get_userdata", UserData(p)), Part("get_userpvp", Pvp(p)),
						Part("get_userinven", new XElement("skill_list", p.Skills.Select(kv => new XElement("skill", A("id", kv.Key), A("count", kv.Value.Count), A("level", kv.Value.Level))))),
						Part("get_userstagereward", new XElement("stagereward_list", p.StageRewards.Select(n => new XElement("reward", A("num", n))))),
						Part("get_userquest"), Part("get_userevent", Event(p))));
				case "get_userstage.php":
					IEnumerable<KeyValuePair<int, int>> stages = p.Stages.Skip(I("offset"));
					if (I("count") > 0) stages = stages.Take(I("count"));
					return R(0, Data(new XElement("stage_list", stages.Select(kv => new XElement("stage", A("no", kv.Key), A("p", kv.Value))))));
				case "save_userdata_all.php": return SaveUserData(p);
				case "save_userstage.php": return SaveUserStage(p);
				case "save_actionlog.php": return R(0, Data(E("actioncount", I("actioncount")), E("gamecount", I("gamecount")), E("cardcount", I("cardcount"))));
				case "get_serverinfo.php": return R(0, Data(new XElement("info", A("ip", "127.0.0.1"), A("port", m_lsPort))));
				case "get_userreward.php":
					List<Item> gifts = p.Gifts.ToList();
					p.Gifts.Clear();
					return R(0, E("ts", Grant(p, gifts)), Data(Items("reward", gifts)));
				case "get_userranking.php": return Ranking(p);
				case "get_usersearch.php":
					Player found = m_store.Find(I("fnid"));
					return R(0, Data(found == null ? new XElement("search", A("nid", 0)) : Friend("search", found)));	// nid 0: no such user
				case "save_userfriend_req.php": return FriendRequest(p, m_store.Find(I("fnid")));
				case "get_userfriend.php": return R(0, Data(new XElement("friend_list", p.Friends.Select(n => Friend("friend", m_store.Find(n)))),
					new XElement("request_list", p.Requests.Select(n => Friend("request", m_store.Find(n))))));
				case "save_userfriend_res.php": return FriendResponse(p, m_store.Find(I("fnid")), I("accept") == 1);
				case "save_userfriend_del.php":
					p.Friends.Remove(I("fnid"));
					m_store.Find(I("fnid"))?.Friends.Remove(p.MemberNo);
					return R(0);
				case "update_nickname.php": return UpdateNickName(p, S("nickname"));
				case "purchase_shopitem.php":
					if (!m_store.Settings.Shop.TryGetValue(S("id"), out ShopItem shop))
						return R(-17);
					if (p.Cash < shop.Price)
						return R(32);
					p.Cash -= shop.Price;
					return R(0, E("ts", Grant(p, shop.Items)), Data(new XElement("cash", A("price", shop.Price)), Items("item", shop.Items)));
				case "get_userpurchaseitem.php":
					// Only a paid purchase (none unless a test records one) delivers items.
					if (!p.Purchases.Remove(S("pId"), out List<Item> bought))
						return R(-15);
					return R(0, E("ts", Grant(p, bought)), Data(Items("item", bought), new XElement("product", A("id", S("pId")), A("market", I("market")))));
				case "verify_receipt_google.php":
				case "verify_receipt_apple.php":
					return R(0, E("ret", 1));	// the store stand-in has no paid receipt
				case "dev_reset_userdata_all.php":
					m_store.Create(p.DeviceId, p.PlatformId, p.FacebookId, p);
					return R(0);
				case "dev_update_userattend.php":
					p.AttendStart = I("startDate"); p.AttendEnd = I("endDate"); p.AttendLast = I("lastDate"); p.AttendCount = I("rewardCount");
					m_store.Bump(p);
					return R(0, E("startDate", p.AttendStart), E("endDate", p.AttendEnd), E("lastDate", p.AttendLast), E("rewardCount", p.AttendCount), E("ts", p.Ts));
				case "dev_update_userquest.php":
					for (int i = 0; i < I("questcount"); i++)
						p.Quests[I($"q_idx[{i}]")] = new Quest { Id = I($"q_id[{i}]"), Cnt = I($"q_cnt[{i}]"), Date = I($"q_date[{i}]"), Rewarded = I($"q_rewarded[{i}]") };
					return R(0);
			}
			return R(-1);
		}

		// The asset-bundle list of the current resource version (its files when the version is above 0), or one of its files.
		byte[] Resource(string path)
		{
			Settings s = m_store.Settings;
			string folder = $"{s.ResourceFolder}/{s.Resource:000}/";
			if (!path.StartsWith(folder))
				return null;
			string[] files = s.Resource > 0 ? Directory.GetFiles(s.Bundles).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
			if (path == folder + "AssetBundlesFileList_Android.xml")
				return Encoding.UTF8.GetBytes(new XElement("assetbundles", new XElement("version", A("resource", s.Resource), A("resourcefolder", s.ResourceFolder)),
					files.Select(n => new XElement("file", A("name", Path.GetFileNameWithoutExtension(n)), A("bundlename", n), A("version", s.Resource), A("crc", 0)))).ToString());
			string file = path.Substring(folder.Length);
			return file.StartsWith("Android/") && files.Contains(file.Substring(8)) ? File.ReadAllBytes(Path.Combine(s.Bundles, file.Substring(8))) : null;
		}

		XElement GetVersion()
		{
			Settings s = m_store.Settings;
			XElement Market(string name) => new XElement(name, E("major", s.VersionMajor), E("binarymin", s.BinaryMin), E("binary", s.Binary),
				E("binaryurl", ""), E("resourcefolder", s.ResourceFolder), E("resource", s.Resource), E("serveroff", s.ServerOff ? 1 : 0));
			return R(0, new XElement("binary-version", Market("ios"), Market("android"), Market("china")));
		}

		// versionNum = (Major * 10000 + Binary) * 100 + QA. A known user key (or the same device, platform or
		// facebook id) logs the same player in; otherwise a new player joins (code 10).
		XElement Login(ref string cookie)
		{
			int version = I("versionNum");
			if (version / 1000000 != m_store.Settings.VersionMajor || version / 100 % 10000 < m_store.Settings.BinaryMin)
				return R(-8);
			int code = 0;
			Player p = m_store.FindLogin(S("userkey"), S("deviceId"), S("androidId"), S("facebookId"));
			if (p == null)
			{
				p = m_store.Create(S("deviceId"), S("androidId"), S("facebookId"));
				code = 10;
			}
			else if (TsDiffers(p))
				code = -6;
			cookie = "SID=" + m_store.OpenWebSession(p) + "; path=/";
			return R(code, E("userkey", p.UserKey), E("memberno", p.MemberNo), E("facebookid", p.FacebookId), E("logger", 0), E("ts", p.Ts));
		}

		// The client's data version, when a request carries it, must be the server's.
		bool TsDiffers(Player p) => f.ContainsKey("ts") && I("ts") != p.Ts;

		int Grant(Player p, List<Item> items)
		{
			m_store.ApplyItems(p, items);
			if (items.Count > 0) m_store.Bump(p);
			return p.Ts;
		}

		static IEnumerable<XElement> Items(string name, List<Item> items) =>
			items.Select(it => new XElement(name, A("category", it.Category), A("id", it.Id), A("count", it.Count)));

		static XElement UserData(Player p) => new XElement("userdata", A("coin", p.Coin), A("cash", p.Cash), A("freePremiumPack", p.FreePremiumPack),
			A("tutorialReward", p.TutorialReward), A("nickNameFreeChangeCount", p.NickNameFreeChange), p.Dynamic.Select(kv => A(kv.Key, kv.Value)));

		static XElement Pvp(Player p) => new XElement("pvp", A("eloNum", p.Elo), A("playCnt", p.PlayCnt), A("winCnt", p.WinCnt),
			A("skillId_00", p.SkillSlots[0]), A("skillId_01", p.SkillSlots[1]), A("skillId_02", p.SkillSlots[2]), A("gradeRewardCount", p.GradeRewardCount), A("nickName", p.Nick));

		static object[] Event(Player p) => new object[] {
			new XElement("quest_list", p.Quests.Select(kv => new XElement("quest", A("idx", kv.Key), A("id", kv.Value.Id), A("cnt", kv.Value.Cnt), A("date", kv.Value.Date), A("reward", kv.Value.Rewarded)))),
			new XElement("attend_list", new XElement("attend", A("start", p.AttendStart), A("end", p.AttendEnd), A("last", p.AttendLast), A("rewardCnt", p.AttendCount))),
			new XElement("achi_list", p.Achis.Select(kv => new XElement("achi", A("achitype", kv.Key), A("idx", kv.Value.Idx), A("cnt", kv.Value.Cnt)))) };

		static XElement Friend(string name, Player p) => new XElement(name, A("nid", p.MemberNo), A("eloNum", p.Elo), A("nickName", p.Nick), A("country", p.Country));

		// The get_userdata part is saved as d_<name> fields; d_coinDiff and d_cashDiff are the client's own coin
		// and cash changes since the last save, added to the server's balance.
		XElement SaveUserData(Player p)
		{
			if (TsDiffers(p) || m_store.IsStaleSave(S("PS"), p))
				return R(-6);
			foreach (KeyValuePair<string, string> kv in f.Where(kv => kv.Key.StartsWith("d_")))
			{
				string key = kv.Key.Substring(2);
				if (key == "coinDiff") p.Coin += I(kv.Key);
				else if (key == "cashDiff") p.Cash += I(kv.Key);
				else if (!ServerOwned.Contains(key)) p.Dynamic[key] = kv.Value;
			}
			if (I("pvp") == 1)
			{
				p.PlayCnt = I("p_playCnt");
				p.WinCnt = I("p_winCnt");
				for (int i = 0; i < 3; i++) p.SkillSlots[i] = I($"p_skillId_0{i}");
				p.Nick = S("p_nickName");
				p.Country = S("p_country");
			}
			if (I("quest") == 1)
				for (int i = 0; i < I("questcount"); i++)
					p.Quests[I($"q_idx[{i}]")] = new Quest { Id = I($"q_id[{i}]"), Cnt = I($"q_cnt[{i}]"), Date = I($"q_date[{i}]"), Rewarded = I($"q_rewarded[{i}]") };
			if (I("achi") == 1)
				for (int i = 0; i < I("achicount"); i++)
					p.Achis[I($"achi_achitype[{i}]")] = new Achi { Idx = I($"achi_idx[{i}]"), Cnt = I($"achi_cnt[{i}]") };
			m_store.Saved(S("PS"), p);
			return R(0, E("ts", p.Ts), Data(Part("save_userdata", UserData(p)), new XElement("save_userpvp", R(0, E("updateranking", 0)))));
		}

		XElement SaveUserStage(Player p)
		{
			if (TsDiffers(p) || m_store.IsStaleSave(S("PS"), p))
				return R(-6);
			List<XElement> saved = new List<XElement>();
			for (int i = 0; i < Math.Min(I("stagecount"), 50); i++)
			{
				int no = I($"s_no[{i}]");
				p.Stages[no] = Math.Max(p.Stages.GetValueOrDefault(no), I($"s_p[{i}]"));
				saved.Add(new XElement("stage", A("num", no)));
			}
			m_store.Saved(S("PS"), p);
			return R(0, E("ts", p.Ts), Data(saved));
		}

		XElement Ranking(Player p)
		{
			List<Player> list = m_store.Players.Values.OrderByDescending(x => x.Elo).ThenBy(x => x.MemberNo).ToList();
			int date = Store.TodayDate;
			return R(0, Data(new XElement("rank", A("enable", 1), A("new", I("rankdate") != date ? 1 : 0), A("rankDate", date), A("myEloNum", p.Elo), A("myRank", list.IndexOf(p) + 1)),
				new XElement("rank_list", list.Take(m_store.Settings.RankListSize).Select((x, i) => new XElement("rank", A("rank", i + 1), A("nid", x.MemberNo), A("eloNum", x.Elo),
					A("playCnt", x.PlayCnt), A("sId_00", x.SkillSlots[0]), A("sId_01", x.SkillSlots[1]), A("sId_02", x.SkillSlots[2]), A("nick", x.Nick), A("country", x.Country))))));
		}

		XElement FriendRequest(Player p, Player to)
		{
			if (to == null || to == p)
				return R(2);
			if (p.Friends.Contains(to.MemberNo) || to.Requests.Contains(p.MemberNo))
				return R(-2);
			if (p.Friends.Count >= m_store.Settings.FriendLimit)
				return R(16);
			to.Requests.Add(p.MemberNo);
			return R(0);
		}

		XElement FriendResponse(Player p, Player from, bool accept)
		{
			if (from == null || !p.Requests.Contains(from.MemberNo))
				return R(-1);
			if (accept && Math.Max(p.Friends.Count, from.Friends.Count) >= m_store.Settings.FriendLimit)
				return R(16);
			p.Requests.Remove(from.MemberNo);
			if (accept)
			{
				p.Friends.Add(from.MemberNo);
				from.Friends.Add(p.MemberNo);
				from.Requests.Remove(p.MemberNo);
			}
			return R(0);
		}

		// A taken name fails; otherwise a free change is used first, then the price in cash.
		XElement UpdateNickName(Player p, string nick)
		{
			int price = m_store.Settings.NickNamePrice;
			bool overlap = m_store.Players.Values.Any(x => x != p && x.Nick == nick);
			bool free = p.NickNameFreeChange > 0, money = p.Cash >= price;
			if (!overlap && (free || money))
			{
				if (free) p.NickNameFreeChange--;
				else p.Cash -= price;
				p.Nick = nick;
				m_store.Bump(p);
			}
			return R(0, E("overlapResult", overlap ? 1 : 0), E("haveFreeChangeResult", free ? 1 : 0), E("haveMoneyResult", money ? 1 : 0),
				E("price", price), E("nickname", nick), E("ts", p.Ts));
		}
	}
}
