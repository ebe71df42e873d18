using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Lazily created singleton that builds analytics records and sends each one to the tracking
/// endpoint as Base64-encoded JSON in a query string.
/// </summary>
public class GlobalLog
{
	static GlobalLog m_inst = null;

	/// <summary>
	/// Creates the instance on first access. There is no locking, so this assumes access only from
	/// Unity's main thread.
	/// </summary>
	public static GlobalLog Inst
	{
		get
		{ 
			if( m_inst == null )
			{
				m_inst = new GlobalLog();
			}

			return m_inst;
		}
	}
		
	/// <summary>
	/// Clears the singleton. The next Inst access builds a fresh instance, and nothing else is torn
	/// down.
	/// </summary>
	public static void Release()
	{
		m_inst = null;
	}

	//--------------------------------------------------------------------------------
	//A编码
	public static string Base64Encode(string plainText)
	{
		// UTF-8 keeps non-ASCII nicknames intact. A null plainText throws here, before any request
		// is made.
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}

	//A解码
	public static string Base64Decode(string base64EncodedData)
	{
		// Throws FormatException on input that is not valid Base64. There is no fallback.
		var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}
	//--------------------------------------------------------------------------------

	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：SendLoginLog
	//--------------------------------------------------------------------------------
	// 账号登录日志
	public IEnumerator SendLoginLog()
	{
		// Every Send*Log coroutine follows the same steps: fill a record, serialize it with
		// JsonUtility, Base64 it, append it to the URL, and wait until the request finishes.
		// Callers must run it with StartCoroutine, or nothing is sent.
		LoginLog loginLog = new LoginLog();

		// userid is the nickname looked up from memberNo, not the numeric member number itself.
		loginLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo ); // 玩家登陆时的USERID;ID for User Login
        loginLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        // msec is always 0. dtime is the only timestamp the record carries.
        loginLog.msec = 0; // 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        loginLog.appid = "YOUR_APP_ID";
        loginLog.logname = "login";
        loginLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        // Each log kind has its own fixed stepnumid: login 2050, rolebuild 3025, rolelogin 3030,
        // recharge 5050, levelup 6010, shoptrade 8010. Newstages derives its id from the step.
        loginLog.stepnumid = "2050"; // 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        loginLog.normversion = "v1.10"; // 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        // serverid and gamechannel both carry ServerName, so the two fields are always equal.
        loginLog.serverid = NetworkManager.Inst.ServerName; // ServerID for User Login -- Server===Channel
        loginLog.gamechannel = NetworkManager.Inst.ServerName;
		//---------------------------------------------------------

        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        loginLog.roleid =  "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        loginLog.rolelevel = UserData.Inst.eloNum ; 
        // 玩家自身的战斗力;fight power 
        loginLog.combatpower = 0 ; 
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        loginLog.dtime = Help.GetTodayDateTime() ; // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        loginLog.test = 0 ; 
        //日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
		loginLog.logsrc = "Client" ; 

		// 账户ID(一般情况下和userid相同,此ID由支付平台提供的接口取得) ;AccountID(Generally : it is same with userid)
        loginLog.accname = "null" ; 
        // IP 地址，从 IP库 中获取对应的地区 的;IP location
        loginLog.ip = GameSocket.clientIP ; 
        // 萤石数量,cash余 额：用户在 该游戏的流动资金（真实）;Amount of Cash
        loginLog.valueamount = UserData.Inst.cash ; 
        
        // LoginLog is the only record that also fills server_name and package_name.
        loginLog.os_version = SystemInfo.operatingSystem;
        loginLog.model = SystemInfo.deviceModel;
        loginLog.server_name = NetworkManager.Inst.ServerName;
        loginLog.package_name = "com.example.thebusters.qihoo";

		// JsonUtility serializes only public fields. Any field added to a log class must be public
		// to appear in the payload.
		string loginLogJson = JsonUtility.ToJson(loginLog);
		
		// Standard Base64 can contain '+', '/' and '='. The string is appended without
		// URL-escaping, so the receiving side must accept it raw.
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		// The loop only waits for completion. w.error is never checked, so a failed send is
		// silently dropped.
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}


	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：SendRolebuildLog
	//--------------------------------------------------------------------------------
	// 角色创建
	public IEnumerator SendRolebuildLog()
	{
		RolebuildLog rolebuildLog = new RolebuildLog();

        rolebuildLog.userid = Const.Inst.GetUserNickName(UserData.Inst.memberNo) ;    // 玩家登陆时的USERID;ID for User Login
        rolebuildLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        rolebuildLog.msec = 0;// 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        rolebuildLog.appid ="YOUR_APP_ID";
        rolebuildLog.logname ="rolebuild";
        rolebuildLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        rolebuildLog.stepnumid = "3025" ;// 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        rolebuildLog.normversion = "v1.10"; // 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        rolebuildLog.serverid = NetworkManager.Inst.ServerName; // ServerID for User Login -- Server===Channel
        rolebuildLog.gamechannel = NetworkManager.Inst.ServerName;
		//---------------------------------------------------------

        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        rolebuildLog.roleid = "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        rolebuildLog.rolelevel = UserData.Inst.eloNum ;
        // 玩家自身的战斗力;fight power 
        rolebuildLog.combatpower = 0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        rolebuildLog.dtime = Help.GetTodayDateTime() ; // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        rolebuildLog.test = 0 ;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        rolebuildLog.logsrc = "Client" ;

        // 账户ID(一般情况下和userid相同,此ID由支付平台提供的接口取得) ;AccountID(Generally : it is same with userid)
        rolebuildLog.accname = "null" ;
        // 角色名称;the name of role in the game
        rolebuildLog.rolename = UserData.Inst.nickName ;
        // 角色类型id，如果没有 相关的说 明产品 会说;the id  roletype
        rolebuildLog.roletypeid = "null" ;
        rolebuildLog.os_version = SystemInfo.operatingSystem;
        rolebuildLog.model = SystemInfo.deviceModel;


		// The record is the rolebuild one; only the local variable name is shared with the login
		// method.
		string loginLogJson = JsonUtility.ToJson( rolebuildLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}

	
	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：SendRoleloginLog
	//--------------------------------------------------------------------------------
	// 角色登录
	public IEnumerator SendRoleloginLog()
	{
		RoleloginLog roleloginLog = new RoleloginLog();

        roleloginLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo ) ;       // 玩家登陆时的USERID;ID for User Login
        roleloginLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        roleloginLog.msec = 0 ;// 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        roleloginLog.appid = "YOUR_APP_ID" ;
        roleloginLog.logname = "rolelogin" ;
        roleloginLog.version = Version.Inst.ShowVersion ;// 客户端当前的版本 数据上比较其 版本区别; Client side version number
        roleloginLog.stepnumid = "3030" ;// 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        roleloginLog.normversion = "v1.10" ;// 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        roleloginLog.serverid = NetworkManager.Inst.ServerName ;// ServerID for User Login -- Server===Channel
        roleloginLog.gamechannel = NetworkManager.Inst.ServerName;
		//---------------------------------------------------------

        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        roleloginLog.roleid = "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        roleloginLog.rolelevel = UserData.Inst.eloNum ;
        // 玩家自身的战斗力;fight power 
        roleloginLog.combatpower =  0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        roleloginLog.dtime = Help.GetTodayDateTime() ; // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        roleloginLog.test = 0 ;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        roleloginLog.logsrc = "Client" ;
        
		//---------------------------------------------------------
        // 账户ID(一般情况下和userid相同,此ID由支付平台提供的接口取得) ;AccountID(Generally : it is same with userid)
        roleloginLog.accname = "null" ;
        // 角色名;the name of role in the game
        roleloginLog.rolename = UserData.Inst.nickName ;
        // 萤石数量,cash余 额：用户在 该游戏的流动资金（真实）;Amount of Cash
        roleloginLog.valueamount = UserData.Inst.cash ;
        roleloginLog.os_version = SystemInfo.operatingSystem ;
        roleloginLog.model = SystemInfo.deviceModel ;

		string loginLogJson = JsonUtility.ToJson( roleloginLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}


	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：Newstages
	//--------------------------------------------------------------------------------
	// 新手引导每步的统计
	public IEnumerator SendNewstagesLog( int step )
	{
		// The step id is 4010 + step*10. For example, step 0 gives "4010" and step 3 gives "4040".
		// Both stepnumid and eventid carry this same value.
		int newstageslognum = 4010;
		// There is no bound on step, so a large step can overflow int and produce a negative id.
		string strStep = string.Format( "{0}", newstageslognum + (step*10) );

		NewstagesLog newstagesLog = new NewstagesLog();

        newstagesLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo ) ;       // 玩家登陆时的USERID;ID for User Login
        newstagesLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        newstagesLog.msec = 0;// 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        newstagesLog.appid = "YOUR_APP_ID" ;
        newstagesLog.logname = "newstages" ;
        newstagesLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        newstagesLog.stepnumid =  strStep; // 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        newstagesLog.normversion = "v1.10"; // 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        newstagesLog.serverid = NetworkManager.Inst.ServerName ; // ServerID for User Login -- Server===Channel
        newstagesLog.gamechannel = NetworkManager.Inst.ServerName ;
		//---------------------------------------------------------
        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        newstagesLog.roleid = "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        newstagesLog.rolelevel = UserData.Inst.eloNum ;
        // 玩家自身的战斗力;fight power 
        newstagesLog.combatpower = 0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        newstagesLog.dtime = Help.GetTodayDateTime() ;
        // 用于区分数据是Beta还是正式;Whether to test
        newstagesLog.test = 0 ;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        newstagesLog.logsrc = "Client" ;

        //register_002开始新手引导,退出新手引导;(“{游戏名称}.{新手 引导名称}.{引 导步骤}”)
        newstagesLog.eventid = strStep ; 

		string loginLogJson = JsonUtility.ToJson( newstagesLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}



	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：Recharge
	//--------------------------------------------------------------------------------
	// 游戏充值行为
	public IEnumerator SendRechargeLog( int itemIdx, int itamAmount, int itemPrice )
	{
		// itemIdx becomes the string itemid field.
		string strIdx = string.Format( "{0}", itemIdx ); // 商品ID

		RechargeLog rechargeLog = new RechargeLog();

        rechargeLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo );     // 玩家登陆时的USERID;ID for User Login
        rechargeLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        rechargeLog.msec = 0; // 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        rechargeLog.appid = "YOUR_APP_ID" ;
        rechargeLog.logname = "recharge" ;
        rechargeLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        rechargeLog.stepnumid = "5050" ; // 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        rechargeLog.normversion = "v1.10" ; // 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        rechargeLog.serverid = NetworkManager.Inst.ServerName ; // ServerID for User Login -- Server===Channel
        rechargeLog.gamechannel = NetworkManager.Inst.ServerName ;
		//---------------------------------------------------------

        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        rechargeLog.roleid =  "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        rechargeLog.rolelevel = UserData.Inst.eloNum ;
        // 玩家自身的战斗力;fight power 
        rechargeLog.combatpower = 0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        rechargeLog.dtime = Help.GetTodayDateTime() ; // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        rechargeLog.test = 0;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        rechargeLog.logsrc = "Client" ;


        // RMB机形成的订单序列号;ID generated bt client randomly
        rechargeLog.sn =  "null" ;
        // 货币：订单金额，单位为指定充值币种的最小单位，要求为整数 （ 整数： 非小数点）;Order Amount
        rechargeLog.orderamount = itamAmount ;
        // AIPAK商品 ID goodIDs; goods ids , 所有的 商品ID;item id for all type of game
        rechargeLog.shareamount = "all" ;
        // NO-AIPAK 商品 ID;item id for Non-AIPAK
        rechargeLog.noshareamount =  "null" ;
        // 货币：支付方式的类型  id ,;the id of pay type
        rechargeLog.payid = "null" ;
        // 货币：支付方式 名称，class/aipak，加密;payType
        rechargeLog.rechargechannel =  "null" ;
        // 元宝的数量;valueQuantity
        rechargeLog.valuequantity =  itemPrice;
        // VIP等级;VIP level of pay user
        rechargeLog.vip =  "null" ;
        // 商品 D;itemid
        rechargeLog.itemid = strIdx ;

		//---------------------------------------------------------
        rechargeLog.os_version = SystemInfo.operatingSystem;
        // currency, ip and valueamount are declared in RechargeLog but never set, so JsonUtility
        // serializes them as an empty string, empty string and 0.
        rechargeLog.model = SystemInfo.deviceModel ;

		string loginLogJson = JsonUtility.ToJson( rechargeLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}




	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：Levelup
	//--------------------------------------------------------------------------------
	// 玩家升级
	public IEnumerator SendLevelupLog( int expafter, int expbefore )
	{
		// Parameters arrive in the order after, then before. Swapping them at the call site makes
		// exp negative.
		LevelupLog levelupLog = new LevelupLog();

        levelupLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo );      // 玩家登陆时的USERID;ID for User Login
        levelupLog.deviceid = SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        levelupLog.msec = 0; // 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        levelupLog.appid = "YOUR_APP_ID" ;
        levelupLog.logname = "levelup" ;
        levelupLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        levelupLog.stepnumid = "6010" ; // 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        levelupLog.normversion = "v1.10"; // 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        levelupLog.serverid = NetworkManager.Inst.ServerName; // ServerID for User Login -- Server===Channel
        levelupLog.gamechannel = NetworkManager.Inst.ServerName;
		//---------------------------------------------------------


        // 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        levelupLog.roleid = "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        levelupLog.rolelevel =  UserData.Inst.eloNum;
        // 玩家自身的战斗力;fight power 
        levelupLog.combatpower = 0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        levelupLog.dtime = Help.GetTodayDateTime(); // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        levelupLog.test = 0 ;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        levelupLog.logsrc = "Client" ;

		//---------------------------------------------------------

        // after
        levelupLog.rolelevelaf = expafter ;
        // before
        levelupLog.rolelevelbf = expbefore ;
        // 绝对经验值;the number of experience to reach the level
        levelupLog.exp = expafter - expbefore ;
        // 用户在升此级的时长，单位秒;how long does it take to reach from before to after
        levelupLog.time = 0 ;

		string loginLogJson = JsonUtility.ToJson( levelupLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}




	//--------------------------------------------------------------------------------
	//接入方式：调用点
	//登录接口：Shoptrade
	//--------------------------------------------------------------------------------
	// 游戏内商城交易（使用元宝购买游戏道具）
	public IEnumerator SendShoptradeLog( int moneyAmount, int moneyType, string strItemType )
	{
		// 游戏货币类型；这里只要标记你们原来代码对应的item_type,cash is 钻石，coin 铜币
		string strMoneytype = "errMoneyType";
		// Any moneyType other than 1 or 2 is reported as the literal "errMoneyType", not rejected.
		if( moneyType == 1 ) // coin
		{
			strMoneytype = "Coin";
		}
		else if( moneyType == 2 ) // cash
		{
			strMoneytype = "Cash";
		}

		ShoptradeLog shoptradeLog = new ShoptradeLog();

        shoptradeLog.userid = Const.Inst.GetUserNickName( UserData.Inst.memberNo );// 玩家登陆时的USERID;ID for User Login
        shoptradeLog.deviceid =  SystemInfo.deviceUniqueIdentifier; // 用户的手机或 PAD 设备码;Mobile phone or device unique code for User Login
        shoptradeLog.msec =  0; // 日志发生时的微秒数 ，如果时间 精确到‘微秒’ 会比较好;Record start MSEC
        shoptradeLog.appid = "YOUR_APP_ID";
        shoptradeLog.logname = "shoptrade";
        shoptradeLog.version = Version.Inst.ShowVersion; // 客户端当前的版本 数据上比较其 版本区别; Client side version number
        shoptradeLog.stepnumid = "8010"; // 系统内部定义的编码，可以根据不同的游戏进行修改和配置; step
        shoptradeLog.normversion = "v1.10";// 规范版本，一般为最新的版本，记录的字段及字段的useful得到保 持一致的，根据不同的版本;BI Log Different Version - Donot modify
        shoptradeLog.serverid = NetworkManager.Inst.ServerName; // ServerID for User Login -- Server===Channel
        shoptradeLog.gamechannel = NetworkManager.Inst.ServerName;
		//---------------------------------------------------------
		
		// 角色ID;ID for User who is role, e.g.you could select to play diffierent role
        shoptradeLog.roleid =  "null" ;
        // 角色或玩家等级;the level of the user, it is differnet according to the leveling system of game
        shoptradeLog.rolelevel = UserData.Inst.eloNum ;
        // 玩家自身的战斗力;fight power 
        shoptradeLog.combatpower =  0;
        // 当前时间，格式：YYYY-MM-DD HH:II:SS;the current time
        shoptradeLog.dtime = Help.GetTodayDateTime() ; // 当前时间，格式：YYYY-MM-DD HH:II:SS
        // 用于区分数据是Beta还是正式;Whether to test
        shoptradeLog.test = 0 ;
        // 日志来源 日志由前台上报或者后台上报的; the client or set upserver{Client/GameServer}
        shoptradeLog.logsrc = "Client";
        

		//---------------------------------------------------------

        // 订单号（sn是字符串类型，全局唯一）;order id
        shoptradeLog.sn =  "null" ;
        // IP 地址，从 IP库 中获取对应的语言 的位置;IP location
        shoptradeLog.ip = GameSocket.clientIP ; 
        //库存道具的类型;item_type
        shoptradeLog.itemtypeid = strItemType ; 
        //库存道具的子类型;item_subtype
        shoptradeLog.itemid = "null" ;
        //库存道具的有效性; 0=无 限时限制， 1=永久， 2=限时
        shoptradeLog.itemvalid = "null" ;
        // 购买的道具数量;amount
        shoptradeLog.itemcount = 0 ;
        // MONEY TYPE
        shoptradeLog.moneytypeid = strMoneytype ;
        // 花费货币的数量;money del
        shoptradeLog.moneycount = moneyAmount ;
        // 订单订单;money del count
        shoptradeLog.ordermoneycount = 0 ;
        // 赠送的数量， 如果订单=使用货币，购买成功 ，都算为消耗;money del gift_count
        shoptradeLog.giftmoneycount = 0 ;

		string loginLogJson = JsonUtility.ToJson( shoptradeLog );
		
		string strUrl = NetworkManager.Inst.m_logURL + "track/businessanalysis?data=" + Base64Encode( loginLogJson );
		WWW w = new WWW(strUrl);
		while (!w.isDone) yield return null;
	}
}
