/// <summary>
/// String ids for achievements, each a const whose value names its goal: wins from 1 to 300,
/// reaching silver through master, PvP matches from 5 to 500, collecting 10 to 30 kinds, coins from
/// 2000 to 100000, and levels. The three card master ids run the other way, normal to level 5, rare
/// to 4 and epic to 3. Being const, each value is compiled into the code that uses it, so changing
/// one means rebuilding every user.
/// </summary>
public static class APPLEIds
{
    // Achivement
	public const string achievement_the_great_inception = "get_1_win";
	public const string achievement_expert = "get_10_wins";
	public const string achievement_guru = "get_50_wins";
	public const string achievement_conqueror = "get_100_wins";
	public const string achievement_pro_gamer = "get_300_wins";
	public const string achievement_curious = "achieve_silver";
	public const string achievement_diligent = "achieve_gold";
	public const string achievement_talented = "achieve_diamond";
	public const string achievement_perfect = "achieve_platinum";
	public const string achievement_master = "achieve_master";
	public const string achievement_toddler = "play_pvp_match_5";
	public const string achievement_sprinter = "play_pvp_match_15";
	public const string achievement_marathoner = "play_pvp_match_55";
	public const string achievement_pilgrim = "play_pvp_match_150";
	public const string achievement_seeker_of_truth = "play_pvp_match_500";
	public const string achievement_treasure_hunter = "collect_10_kinds";
	public const string achievement_businessman = "collect_15_kinds";
	public const string achievement_collector = "collect_20_kinds";
	public const string achievement_skill_maniac = "collect_25_kinds";
	public const string achievement_skill_master = "collect_30_kinds";
	public const string achievement_little_and_often_fills_the_purse = "get_2000_coins";
	public const string achievement_rich = "get_5000_coins";
	public const string achievement_greedy = "get_10000_coins";
	public const string achievement_super_rich = "get_20000_coins";
	public const string achievement_big_brother = "get_100000_coins";
	public const string achievement_normal_card_master = "achieve_level_5";
	public const string achievement_rare_card_master = "achieve_level_4";
	public const string achievement_epic_card_master = "achieve_level_3";
}
