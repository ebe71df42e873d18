// Stand-in server settings: ports and the game rules the real servers keep in their database.
// appsettings.json (next to the program) may override any of them; "Key=value" arguments override the ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
	public sealed class Reward
	{
		public int Coin { get; set; }
		public int Cash { get; set; }
		public int PremiumPack { get; set; }
		public int Cards { get; set; }
		public int SkillId { get; set; }
	}

	public sealed class Item
	{
		public int Category { get; set; }
		public int Id { get; set; }
		public int Count { get; set; }
	}

	public sealed class ShopItem
	{
		public int Price { get; set; }
		public List<Item> Items { get; set; } = new List<Item>();
	}

	public sealed class Settings
	{
		public int HttpPort { get; set; } = 8080;
		public int LsPort { get; set; } = 3838;
		public int GsPort { get; set; } = 3839;
		public int HeaderType { get; set; }

		// get_version.php: the client needs Major == VersionMajor and binary >= BinaryMin (BinaryVersion is 927).
		public int VersionMajor { get; set; }
		public int BinaryMin { get; set; } = 927;
		public int Binary { get; set; } = 927;
		public string ResourceFolder { get; set; } = "res";
		public int Resource { get; set; }
		// The asset bundles a resource version above 0 lists and serves.
		public string Bundles { get; set; } = Path.Combine(AppContext.BaseDirectory, "Bundles");
		public bool ServerOff { get; set; }

		public int StartCoin { get; set; } = 1000;
		public int StartCash { get; set; } = 100;
		public int StartFreePremiumPack { get; set; } = 1;
		public int StartElo { get; set; } = 200;	// inside the lowest grade of GradeRewardInfo.csv (0..400)
		public int NickNameFreeChange { get; set; } = 1;
		public int NickNamePrice { get; set; } = 100;	// SystemValue key 49 (NickNameChangePrice)
		public int FriendLimit { get; set; } = 50;
		public int RankListSize { get; set; } = 50;

		// Skill ids of the skill table: the new player's deck and the card-pack pool.
		public List<int> StartSkills { get; set; } = new List<int> { 1, 2, 3 };
		public List<int> SkillIds { get; set; } = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
		// Prices and level-up rules as the client's SystemValue table has them (normal-grade cards).
		public List<int> CardPackCoinPrices { get; set; } = new List<int> { 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000 };
		public int CardPackCoinCards { get; set; } = 3;
		public int CardPackCashPrice { get; set; } = 100;
		public int CardPackCashCards { get; set; } = 6;
		public int RewardPackCards { get; set; } = 3;
		public int MaxedCardCoin { get; set; } = 10;
		// Level n -> n+1 needs LevelUpCards[n-1] cards in all (cards are kept) and LevelUpCoin[n-1] coins.
		public List<int> LevelUpCards { get; set; } = new List<int> { 3, 7, 17, 37 };
		public List<int> LevelUpCoin { get; set; } = new List<int> { 50, 100, 200, 400 };

		public int EloK { get; set; } = 32;
		public int EloMax { get; set; } = 5000;
		public List<int> CoinByRank { get; set; } = new List<int> { 100, 50, 30, 20 };

		// The client's tables (its Resources/CSV folder): the attendance, quest, achievement and grade rewards follow them.
		public string Tables { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV");
		public Dictionary<string, ShopItem> Shop { get; set; } = new Dictionary<string, ShopItem> {
			["201"] = new ShopItem { Price = 10, Items = { new Item { Category = Category.Coin, Count = 1000 } } },
			["202"] = new ShopItem { Price = 50, Items = { new Item { Category = Category.Coin, Count = 5500 } } },
			["203"] = new ShopItem { Price = 100, Items = { new Item { Category = Category.Coin, Count = 12000 } } } };

		public static Settings Load(string[] args)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
			Settings s = File.Exists(path) ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(path)) : new Settings();
			foreach (string arg in args ?? new string[0])
			{
				string[] kv = arg.TrimStart('-').Split('=', 2);
				int.TryParse(kv.Length == 2 ? kv[1] : "", out int v);
				switch (kv[0])
				{
					case "HttpPort": s.HttpPort = v; break;
					case "LsPort": s.LsPort = v; break;
					case "GsPort": s.GsPort = v; break;
				}
			}
			return s;
		}
	}
}
