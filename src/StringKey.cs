/// <summary>
/// Keys of the string tables: numbers for the numbered entries, names for the named ones.
/// </summary>
public static class StringKey
{
	/// <summary>
	/// Numbered string-table keys are plain ints. The named keys below are strings whose value
	/// equals their own identifier.
	/// </summary>
	public const int PopupUpdateDesc = 620, Settings_NetError = 621, Shop_PurchaseComplete = 622;
	/// <summary>
	/// The rank keys are consecutive, so rank n's key is BBTAN_RESULT_RANK1 + n - 1. For example,
	/// rank 3 gives 633.
	/// </summary>
	public const int BBTAN_RESULT_RANK1 = 631, BBTAN_RESULT_RANK2 = 632, BBTAN_RESULT_RANK3 = 633, BBTAN_RESULT_RANK4 = 634;
	public const int BBTAN_TUTORIAL_COMBO_CONTENT = 635;

	/// <summary>
	/// Each value is the same text as the constant's name, so the lookup uses the identifier itself
	/// as its key.
	/// </summary>
	public const string change_nickname_complete = "change_nickname_complete";
	public const string cmsg_buy_no_cash = "cmsg_buy_no_cash";
	public const string cmsg_fail_nickname = "cmsg_fail_nickname";
	public const string friend_match_desc1_a = "friend_match_desc1_a";
	public const string friend_match_desc1_b = "friend_match_desc1_b";
	public const string friend_match_team_desc1_a = "friend_match_team_desc1_a";
	public const string friend_match_team_desc1_b = "friend_match_team_desc1_b";
	/// <summary>
	/// The PVP win texts run from rank 1 to rank 4, the same ranks covered by the numbered
	/// BBTAN_RESULT_RANK keys.
	/// </summary>
	public const string game_win_pvp_rank_1 = "game_win_pvp_rank_1";
	public const string game_win_pvp_rank_2 = "game_win_pvp_rank_2";
	public const string game_win_pvp_rank_3 = "game_win_pvp_rank_3";
	public const string game_win_pvp_rank_4 = "game_win_pvp_rank_4";
	public const string popup_notice_char_error = "popup_notice_char_error";
	public const string popup_notice_nickname_change_lack_cash = "popup_notice_nickname_change_lack_cash";
	public const string popup_notice_nickname_change_ok = "popup_notice_nickname_change_ok";
	public const string popup_pvp_match_desc1 = "popup_pvp_match_desc1";
	public const string popup_pvp_match_desc2 = "popup_pvp_match_desc2";
	public const string popup_pvp_team_match_desc1 = "popup_pvp_team_match_desc1";
	/// <summary>
	/// These message keys pair with the reward kinds coin, premium pack, skill and token.
	/// </summary>
	public const string str_gt_message_coin = "str_gt_message_coin";
	public const string str_gt_message_premiumpack = "str_gt_message_premiumpack";
	public const string str_gt_message_skill = "str_gt_message_skill";
	public const string str_gt_message_token = "str_gt_message_token";
}
