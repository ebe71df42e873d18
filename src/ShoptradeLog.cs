using System;

/// <summary>
/// Payload for the "shoptrade" event. Field names are the JSON keys sent to the analytics service,
/// so renaming a field changes the wire format.
/// </summary>
public class ShoptradeLog
{
	public string userid;           // 玩家登陆时的USERID;ID for User Login
	public string deviceid;         // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
	public int    msec;             // 日志发生时的微秒数 ，如果 时间 精确到‘微秒’ 会比较好;Record start MSEC
	public string appid;
	public string logname;
	public string version;          // 客户端当前的版本 数据上比较其 版本区别; Client side version number
	public string stepnumid;        // 系统内部定义的编码，可以根据不 同的游戏进行修改和配置; step
	public string normversion;      // 规范版本，一般为最新的版 本，记录的字段及字段的 useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
	public string serverid;         // ServerID for User Login -- Server===Channel
	public string gamechannel;
	public string roleid;           // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
	public int    rolelevel;        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
	public int    combatpower;      // 玩家自身的战斗力;fight power 
	public string dtime;            // 当前时间，格式： YYYY-MM-DD HH:II:SS;the current time
	public int    test;             // 用于区分数据是 Beta还是正式;Whether to test
	public string logsrc;           // 日志来源 日志由前台上报或者 后台上报的; the client or set upserver{Client/GameServer}
	/// <summary>
	/// Always sent as "null" by SendShoptradeLog.
	/// </summary>
	public string sn;               // 订单号（sn是字符串类型， 全局唯一）;order id
	public string ip;               // IP 地址，从 IP库 中获取对 应的语言 的位置;IP location
	public string itemtypeid;       // 库存道具的类型;item_type
	public string itemid;           // 库存道具的子类型;item_subtype
	public string itemvalid;        // 库存道具的有效性;
	public int    itemcount;        // 购买的道具数量;amount
	/// <summary>
	/// Holds "Coin", "Cash" or "errMoneyType", as set by SendShoptradeLog.
	/// </summary>
	public string moneytypeid;      // 货币类型;MONEY TYPE
	public int    moneycount;       // 花费货币的数量;money del
	public int    ordermoneycount;  // 订单订单;money del count
	public int    giftmoneycount;   // 赠送的数量， 如果订单=使用货 币，购买成功 ，都 算为消耗;money del gift_count
}
