using System;

/// <summary>
/// Payload for the "levelup" event. Field names become JSON keys, so they must not be renamed.
/// </summary>
public class LevelupLog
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
	/// rolelevelaf and rolelevelbf hold the caller's after and before values. exp is their
	/// difference, and time is always 0.
	/// </summary>
	public int    rolelevelaf;
	public int    rolelevelbf;
	public int    exp;
	public int    time;
}
