/*
 * Holds the player's save data as a scene singleton, split into per-area objects for account,
 * currencies and progress, PvP, inventory, events, stages, friends, logs and misc flags, and
 * exposes them through properties. Start creates the objects and Load fills them from
 * SecurityPlayerPrefs. Save only writes once Load has run; before that it loads instead. Server
 * sync runs through ProtocolManager coroutines, where CallbackSaveData chains a stage save and
 * CallbackSaveStage repeats it while the stage data keeps changing. Currency, progress, purchase
 * and match events also go to the user log, Tapjoy and GlobalLog, and the SaveUserDataAndReq
 * coroutines save before sending each game-server request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;
using TapjoyUnity;

public class UserData : MonoBehaviour
{
	/// <summary>
	/// Returned by iconName whatever the player's state.
	/// </summary>
	private const string ProfileIconDefaultName = "lobby_chapter_myprofile_pic";
	public const int SkillSlotCount = Const.SkillSlotCount;
	public const int MAX_SKILL_USE_COUNT = Const.SkillSlotCount;

	/// <summary>
	/// Public, unlike the other parts, so callers can reach it directly as well as through account.
	/// </summary>
	public UserAccount m_account;
	private UserDynamic m_dynamic;
	private UserPVP m_pvp;
	private UserInven m_inven;
	private UserEvent m_event;
	private UserStageReward m_stageReward;
	private UserStage m_stage;
	private UserRank m_rank;
	private UserFriend m_friend;
	private UserFriendFacebook m_friendFacebook;
	private UserStuff m_userStuff;
	private UserLog m_userLog;
	private CallbackFacebookLogin m_callbackFacebookLogin;

	/// <summary>
	/// Set only at the end of Load; Save, ShowAdLog and ConnectLog test it before doing any work.
	/// </summary>
	public bool m_isLoad = false;

	private static UserData m_inst = null;

	/// <summary>
	/// -1 marks reset or never-synced data: Reset sets it, Load reads it when no key is stored,
	/// isResetUserData tests it, and LateUpdate turns it into 0 once dynamic data changes.
	/// </summary>
	private int m_timestamp = -1;
	/// <summary>
	/// Copy of NetworkManager.userKey, refreshed each LateUpdate whenever the key is non-empty and
	/// differs.
	/// </summary>
	public string m_uniqueID = string.Empty;
	private List<int> m_heartRequest = new List<int>();
	private List<int> m_heartReceive = new List<int>();
	/// <summary>
	/// Outcome of the last platform sign-in, stored by InitPlatformID and passed to the sign-in
	/// callback.
	/// </summary>
	private bool m_retForAuth = false;
	/// <summary>
	/// One-shot callback stored by PlatformSignin; each result handler calls it once and then
	/// clears it.
	/// </summary>
	private CallbackPlatformSignin m_callbackPlayformSignin = null;

	/// <summary>
	/// Non-null while an in-app purchase is pending; PurchaseInApp refuses new requests until it is
	/// cleared.
	/// </summary>
	private CSVInAppPurchaseInfo m_csvPurchaseTarget = null;
	private CSVInAppPurchaseInfo m_csvInAppPurchase = null;

//-------------------------------
	public static UserData Inst
	{
		get
		{
			// On first access, finds the GameObject named "UserData" and caches its component; if
			// no such object exists, obj is null and the GetComponent call throws.
			if (m_inst == null)
			{
				var obj = GameObject.Find("UserData");
				m_inst = obj.GetComponent<UserData>();
			}
			return m_inst;
		}
	}
	public string nickName
	{
		get { return m_pvp.nickName; }
		set { m_pvp.nickName = value; }
	}
	public string iconName { get { return ProfileIconDefaultName; } }
	public string countryCode	{ get { return GeoData.Inst.countryCode; } }

	public LoginType loginType
	{
		get { return m_account.loginType; }
		set { m_account.loginType = value; }
	}
	public string deviceID
	{
		get { return m_account.deviceID; }
		set { m_account.deviceID = value; }
	}
	public string platformID
	{
		get { return m_account.platformID; }
		set { m_account.platformID = value; }
	}
	public string facebookID
	{
		get { return m_account.facebookID; }
		set { m_account.facebookID = value; }
	}
	public bool isFacebookId { get { return m_account.isFacebookId; } }
	public int memberNo { get { return m_account.memberNo; } }
	public bool isLogger { get { return m_account.isLogger; } }
	public bool isGuestID
	{
		get
		{
			// None counts as a guest as well as Device, so a user who never chose a login type is
			// treated as a device guest.
			if (loginType == LoginType.None || loginType == LoginType.Device)
				return true;
			return false;
		}
	}
	public string loginID
	{
		get
		{
			// None and any other unhandled type fall through to the error log and return an empty
			// string.
			switch (loginType)
			{
				case LoginType.Device:
					return deviceID;
				case LoginType.Platform:
					return platformID;
				case LoginType.Facebook:
					return facebookID;
			}
			Debug.LogError("[UserData] Invalid loginType:" + loginType);
			return string.Empty;
		}
	}
	public bool isResetUserData
	{
		get
		{
			return m_timestamp == -1;
		}
	}
	public int timestamp
	{
		get { return m_timestamp; }
		set
		{
			// Server timestamps are expected to rise; a lower value is only logged and is still
			// stored.
			if (m_timestamp > value)
			{
				Debug.LogError(string.Format("[UserData] TimeStamp is Error!!, {0} / {1}", m_timestamp, value));
			}
			m_timestamp = value;
		}
	}
	public UserAccount account { get { return m_account; } }
	public UserDynamic dynamic { get { return m_dynamic; } }
	public UserPVP pvp { get { return m_pvp; } }
	public UserInven inven { get { return m_inven; } }
	public UserEvent userEvent {get { return m_event; } }
	public UserStageReward stageReward { get { return m_stageReward; } }
	public UserStage stage { get { return m_stage; } }
	public UserRank rank { get { return m_rank; } }
	public UserFriend friend { get { return m_friend; } }
	public UserFriendFacebook friendFacebook { get { return m_friendFacebook; } }
	public UserStuff userStuff { get { return m_userStuff; } }
	public UserLog userLog { get { return m_userLog; } }
	public bool isModified
	{
		get
		{
			// The three modified checks differ in scope: isModified also covers stage,
			// isModifiedNormal leaves stage out, and isModifiedForCheckSave looks only at dynamic
			// and PvP data.
			return m_dynamic.isModified || m_pvp.isModified || m_event.isModified || m_stage.isModified;
		}
	}
	public bool isModifiedNormal
	{
		get
		{
			return m_dynamic.isModified || m_pvp.isModified || m_event.isModified;
		}
	}
	public bool isModifiedForCheckSave
	{
		get
		{
			return m_dynamic.isModified || m_pvp.isModified;
		}
	}
	public int coin { get { return m_dynamic.coin; } }
	public int cash { get { return m_dynamic.cash; } }
	public int freePremiumPack { get { return m_dynamic.freePremiumPack; } }
	public int eloNum
	{
		get { return m_pvp.eloNum; }
		set { m_pvp.eloNum = value; }
	}
	public int ballId { get { return 1; } }

	public int clearStageNum
	{
		get { return m_dynamic.clearStageNum; }
		set { m_dynamic.clearStageNum = value; }
	}
	public int lastStageNum
	{
		get { return m_dynamic.lastStageNum; }
		set { m_dynamic.lastStageNum = value; }
	}
	public List<int> heartRequest { get { return m_heartRequest; } }
	public List<int> heartReceive { get { return m_heartReceive; } }
	public bool retForAuth { get { return m_retForAuth; } }

	/// <summary>
	/// Every property that reads a part dereferences these objects, so none of them works before
	/// Start has run.
	/// </summary>
	void Start()
	{
		m_account = new UserAccount();
		m_dynamic = new UserDynamic();
		m_pvp = new UserPVP();
		m_inven = new UserInven();
		m_event = new UserEvent();
		m_stageReward = new UserStageReward();
		m_stage = new UserStage();
		m_rank = new UserRank();
		m_friend = new UserFriend();
		m_friendFacebook = new UserFriendFacebook();
		m_userLog = new UserLog();
		m_userStuff = new UserStuff();
	}

	void LateUpdate()
	{
		// The first change to dynamic data after a reset moves the timestamp from -1 to 0, which
		// turns isResetUserData false.
		if (m_timestamp == -1 && m_dynamic.isModified)
		{
			m_timestamp = 0;
		}

		if (NetworkManager.Inst.isUserKeyEmpty == false &&
			NetworkManager.Inst.userKey != m_uniqueID)
		{
			m_uniqueID = NetworkManager.Inst.userKey;
		}
	}

	//-------------------------------
	public void CheckAndUpdateData()
	{
		CheckTodayDate();
	}

	public void Load()
	{
		// Defaults to -1 when no timestamp is stored, so a first launch loads as reset data.
		int timestamp = SecurityPlayerPrefs.GetInt("TimeStamp", -1);
		m_timestamp = timestamp;
		m_userStuff.Load();
		m_account.Load();
		m_pvp.Load();
		m_inven.Load();
		m_stageReward.Load();
		m_dynamic.Load();
		m_event.Load();
		m_stage.Load();
		m_rank.Load();
		m_friend.Load();
		m_userLog.Load();

		// The test override replaces the loaded tutorial step before InitTutorialStep processes
		// it.
		if (Const.Inst.testTutorial)
		{
			m_dynamic.tutorialStep = Const.Inst.tutorialStartStep;
		}
		m_dynamic.InitTutorialStep();

		// Runs after both stage and dynamic data are loaded, because it compares the two.
		UpdateClearStageNum();
		m_isLoad = true;
	}
	public void Save()
	{
		Debug.Log("[UserData] ----------------------UserData Save--------------------");
		// Saving before Load would write the parts' initial state over stored data, so the first
		// call loads instead and writes nothing.
		if (m_isLoad == false)
		{
			Load();
			return;
		}

		SecurityPlayerPrefs.SetInt("TimeStamp", m_timestamp);
		m_account.Save();
		m_dynamic.Save();
		m_pvp.Save();
		m_inven.Save();
		m_event.Save();
		m_stageReward.Save();
		m_stage.Save();
		m_rank.Save();
		m_friend.Save();
		m_userLog.Save();
		m_userStuff.Save();

		// Flushes once, after every part has written its keys.
		SecurityPlayerPrefs.Save();
	}
	public void SaveToServer()
	{
		// Only warns; the save request is still issued while another protocol is waiting.
		if (ProtocolManager.Inst.isWaiting)
		{
			Debug.LogWarning("[UserData] UserData Save To Server Waiting!!");
		}
		SaveDataToServer();
	}
	public void Reset()
	{
		m_account.Reset();
		m_dynamic.Reset();
		m_pvp.Reset();
		m_inven.Reset();
		m_event.Reset();
		m_stageReward.Reset();
		m_stage.Reset();
		m_rank.Reset();
		m_friend.Reset();
		m_userLog.Reset();
		m_userStuff.Reset();
		QuestNavigationManager.Inst.Reset();

		// Save then writes -1 under "TimeStamp", so the next Load also sees reset data.
		m_timestamp = -1;

		Save();
	}
	public void ResetForOtherAuthID()
	{
		Debug.Log("[UserAccount] ResetByOtherAuthID");
		Reset();
	}
	public void UpdateClearStageNum()
	{
		// Only raises clearStageNum: with clear 12 and stage max 15 it becomes 15, while with
		// clear 20 and max 15 it stays 20.
		if (m_dynamic.clearStageNum < m_stage.GetStageNumMax())
		{
			m_dynamic.clearStageNum = m_stage.GetStageNumMax();
		}
		m_dynamic.InitLastStageNum();
	}

	/// <summary>
	/// The out value is never null. An unowned skill gets a new SkillData set up with Init(skillId,
	/// 0, 1) and returns NoPurchased. An owned one is checked against slots 0 to 2, with -1 meaning
	/// an empty slot, and max level picks the variant. For example, an owned, non-max skill in slot
	/// 1 gives LevelUpAndEquip.
	/// </summary>
	public Const.InvenSkillStatus GetInvenSkillStatus(int skillId, out SkillData skillData)
	{
		skillData = m_inven.GetSkillData(skillId);
		if (skillData == null)
		{
			skillData = new SkillData();
			skillData.Init(skillId, 0, 1);
			return Const.InvenSkillStatus.NoPurchased;
		}

		for (int i = 0 ; i < 3 ; ++i)
		{
			int value = GetSkillSlot(i);
			if (value == -1)
				continue;
			
			if (value == skillId)
			{
				if (skillData.isLevelMax)
					return Const.InvenSkillStatus.LevelMaxAndEquip;
				else
					return Const.InvenSkillStatus.LevelUpAndEquip;
			}
		}
		if (skillData.isLevelMax)
			return Const.InvenSkillStatus.LevelMaxAndUnequip;
		return Const.InvenSkillStatus.LevelUpAndUnequip;
	}
	/// <summary>
	/// The skill is looked up before AddSkill, so a null result means it was not owned. In that
	/// case the whole skill page is reloaded; otherwise only that skill's UI is refreshed. The
	/// result is always true.
	/// </summary>
	public bool PurchaseSkillByServer(CSVSkillInfo csv, int count)
	{
		int skillId = csv.key;
		SkillData data = m_inven.GetSkillData(skillId);
		{
			int unixTime = Help.GetUnixTimeNow();
			UserData.Inst.userLog.AddCardPackLog(unixTime, skillId, count);
		}
		m_inven.AddSkill(skillId, count);

		if (data == null)
		{
			// 처음 구매했을 경우
			PageSkill pageSkill = PageSkill.Inst;
			pageSkill.Reload();
		}
		else
		{
			// 스킬 정보만 갱신
			PageSkill pageSkill = PageSkill.Inst;
			pageSkill.UpdateSkillUI(skillId);
		}
		return true;
	}

	public void SetSkillSlot(int index, int skillId)
	{
		m_dynamic.SetSkillSlot(index, skillId);
	}
	public void ResetSkillSlot(int index)
	{
		// -1 is the empty-slot value that GetInvenSkillStatus skips.
		m_dynamic.SetSkillSlot(index, -1);
	}
	public int GetSkillSlot(int index)
	{
		int itemId = m_dynamic.GetSkillSlot(index);
		return itemId;
	}

	/// <summary>
	/// An empty slot passes -1 through, so the returned data comes from looking up id -1 in the
	/// inventory.
	/// </summary>
	public SkillData GetSkillSlotSkillData(int index)
	{
		int skillId = GetSkillSlot(index);
		SkillData data;
		GetInvenSkillStatus(skillId, out data);
		return data;
	}

	/// <summary>
	/// With clearStageNum 7, stage 9 is Locked, 8 is Open and 7 or lower is Clear.
	/// </summary>
	public Const.StageInfoStatus GetStageStatus(int stageNum)
	{
		if (stageNum > m_dynamic.clearStageNum + 1)
			return Const.StageInfoStatus.Locked;
		if (stageNum == m_dynamic.clearStageNum + 1)
			return Const.StageInfoStatus.Open;
		return Const.StageInfoStatus.Clear;
	}

	public StageData GetStageData(int stageNum)
	{
		return m_stage.GetStageData(stageNum);
	}

	public void UpdateGamePoint(int stageNum, int gamePoint)
	{
		m_stage.UpdateGamePoint(stageNum, gamePoint);
	}

	/// <summary>
	/// Logs the absolute amount under LogType.Coin plus the log code, but only for logger accounts.
	/// Spending (a negative count) also sets a Tapjoy cohort variable and sends a shop-trade log
	/// with type 1, so -50 logs 50 and sends -50.
	/// </summary>
	private void LogCoin(int count, Const.LogCoin log)
	{
		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Coin + (int)log, Mathf.Abs(count), 0, 0);
		}

		if (count < 0)
		{
			string viewing = Const.LogCoinTag[(int)log];
			Tapjoy.SetUserCohortVariable(3, viewing);
			StartCoroutine(GlobalLog.Inst.SendShoptradeLog(count, 1, viewing));
		}
	}
	/// <summary>
	/// Unlike LogCoin, this logs for every account, saves the log at once and pushes it to the
	/// server. Spending is reported with trade type 2.
	/// </summary>
	private void LogCash(int count, Const.LogCash log)
	{
		int unixTime = Help.GetUnixTimeNow();
		UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Cash + (int)log, Mathf.Abs(count), 0, 0);
		UserData.Inst.userLog.Save();
		SaveServerActionLog();

		if (count < 0)
		{
			string viewing = Const.LogCashTag[(int)log];
			Tapjoy.SetUserCohortVariable(2, viewing);
			StartCoroutine(GlobalLog.Inst.SendShoptradeLog(count, 2, viewing));
		}
	}
	/// <summary>
	/// UpdateCoin only adds to coinDiff, while UpdateCoinByServer calls UpdateCoin on the dynamic
	/// data. Both raise the CoinAdd achievement only for gains.
	/// </summary>
	public void UpdateCoin(int count, Const.LogCoin log)
	{
		m_dynamic.coinDiff += count;

		if (count > 0)
		{
			AddAchievement(Const.AchievementType.CoinAdd, count);
		}
		LogCoin(count, log);
	}
	public void UpdateCash(int count, Const.LogCash log)
	{
		m_dynamic.cashDiff += count;

		LogCash(count, log);
	}
	public void UpdateCoinByServer(int count, Const.LogCoin log)
	{
		m_dynamic.UpdateCoin(count);

		if (count > 0)
		{
			AddAchievement(Const.AchievementType.CoinAdd, count);
		}
		LogCoin(count, log);
	}
	public void UpdateCashByServer(int count, Const.LogCash log)
	{
		m_dynamic.UpdateCash(count);

		LogCash(count, log);
	}
	public void UpdateFreePremiumPack(int count)
	{
		m_dynamic.UpdateFreePremiumPack(count);
	}

	/// <summary>
	/// Steps below 10 count as tutorial progress and are tracked as "Tutorial" plus the step (step
	/// 3 gives "Tutorial3") and sent to GlobalLog. Steps 10 and up are tracked only as a PvP
	/// progress event.
	/// </summary>
	public void AddProgressLog(int step)
	{
		if (step < 10)
		{
			Tapjoy.TrackEvent("Progress", "Tutorial" + step, step);

			if (Inst.isLogger)
			{
				int unixTime = Help.GetUnixTimeNow();
				UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Tutorial + step, 0, 0, 0);
			}

			StartCoroutine(GlobalLog.Inst.SendNewstagesLog(step));
		}
		else
		{
			Tapjoy.TrackEvent("Progress", "PvP", step);
		}
	}
	public void AddEloNum(int count)
	{
		int eloNum = m_pvp.eloNum + count;
		// The new rating is clamped to 0 through the eloMax of gradeRewardInfo entry 12. With elo
		// 100 and count -150 the result is 0.
		int eloMax = CSVManager.Inst.gradeRewardInfo[12].eloMax;
		if (eloNum > eloMax)
			eloNum = eloMax;
		else if (eloNum < 0)
			eloNum = 0;

		// beforeEloNum keeps the value before the change; achievements fire only for gains, and
		// EloGrade reads the grade after the update.
		m_pvp.beforeEloNum = m_pvp.eloNum;	// 변동되기 전 eloNum 넣어준다.
		m_pvp.eloNum = eloNum;

		if (count > 0)
		{
			AddAchievement(Const.AchievementType.EloNumAdd, count);
			AddAchievement(Const.AchievementType.EloGrade, (int)m_pvp.eloGrade);
		}
	}
	//-------------------------------
	public void OnSuccessPlatformSignin(string _platformID)
	{
		// Both result handlers store the outcome through InitPlatformID, then call the pending
		// callback once and clear it so a later result does not call it again.
		InitPlatformID(true, _platformID);
		Debug.Log(string.Format("Authentication successful({0}/{1})", Social.localUser.authenticated, _platformID));
		if (m_callbackPlayformSignin != null)
		{
			m_callbackPlayformSignin(m_retForAuth, _platformID);
			m_callbackPlayformSignin = null;
		}
	}
	public void OnFailPlatformSignin()
	{
		InitPlatformID(false, string.Empty);
		Debug.Log(string.Format("Authentication failed({0})", Social.localUser.authenticated));
		if (m_callbackPlayformSignin != null)
		{
			m_callbackPlayformSignin(m_retForAuth, string.Empty);
			m_callbackPlayformSignin = null;
		}
	}
	public void PlatformSignin(CallbackPlatformSignin callback)
	{
		// The callback is stored before the request, so a result that arrives during the
		// PlatformSignin call still finds it.
		m_callbackPlayformSignin = callback;

		ChinaSDKManager.Inst.PlatformSignin ();
	}
	private void InitPlatformID(bool authSuccess, string _platformID)
	{
		m_retForAuth = authSuccess;
		platformID = _platformID;
	}
	private void PlatformSignout()
	{}
	public void PlatformAchievement(CSVAchievementInfo csv)
	{
	}
	public void PlatformIncremental(CSVAchievementInfo csv, int step)
	{ 
		Debug.LogError("[Achievement] Invalid PlatformIncremental Function!!");
	}
	public void PlatformLeaderBoard(long score, string leaderboard)
	{
		string realLeaderboard = string.Empty;
	}
	public void PlatformLeaderBoardShow(string leaderboard = null)
	{
	}
	public void PlatformAchievementShow()
	{
		Debug.Log("PlatformAchievementShow" + Social.localUser.authenticated);
	}
	/// <summary>
	/// A "Cash" product also sends a recharge log with the price truncated to int. The action log
	/// stores the price times 100, so 2.5 becomes 250, and is pushed to the server for logger
	/// accounts.
	/// </summary>
	public void TrackPurchase(string productId, string currencyCode, double productPrice, int itemCategory, int itemAmount, int marketCode, int itemIdx)
	{
		if (productId == "Cash")
		{
			StartCoroutine(GlobalLog.Inst.SendRechargeLog(itemIdx, itemAmount, (int)productPrice));

		}
		Tapjoy.TrackEvent("IAP", productId, currencyCode, "$" + productPrice, 0);
		Tapjoy.TrackPurchase(productId, currencyCode, productPrice, null);
		Tapjoy.SetUserCohortVariable(1, productId);

		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Purchase + itemCategory, itemCategory, itemAmount, (int)(productPrice * 100));
			UserData.Inst.userLog.Save();
			SaveServerActionLog();
		}
	}

	public void GameResult(GameSlotType.SlotType slotType, int gameTurn, string gameResult, GameUserInfo[] gameUserInfo)
	{
		var slot = "Error";
		int i = 0;

		var elogroup = "Error";
		// Reads exactly four entries and buckets the local player's rating: up to 1300 Bronze,
		// 1301 to 1500 Silver, 1501 to 1700 Gold, 1701 to 1900 Diamond, 1901 to 2100 Platinum,
		// above that Master. For example, 1650 gives Gold.
		for (i = 0; i < 4; ++i)
		{
			if (gameUserInfo[i].isMySelf)
			{
				if (gameUserInfo[i].eloNum <= 1300)
				{
					elogroup = "Bronze";
				}
				else if (1301 <= gameUserInfo[i].eloNum && gameUserInfo[i].eloNum <= 1500)
				{
					elogroup = "Silver";
				}
				else if (1501 <= gameUserInfo[i].eloNum && gameUserInfo[i].eloNum <= 1700)
				{
					elogroup = "Gold";
				}
				else if (1701 <= gameUserInfo[i].eloNum && gameUserInfo[i].eloNum <= 1900)
				{
					elogroup = "Diamond";
				}
				else if (1901 <= gameUserInfo[i].eloNum && gameUserInfo[i].eloNum <= 2100)
				{
					elogroup = "Platinum";
				}
				else if (2101 <= gameUserInfo[i].eloNum)
				{
					elogroup = "Master";
				}
			}
		}

		// FFA1 and FFA2 both report as "PvP-2P"; any other slot type keeps the label "Error".
		switch (slotType)
		{
			case GameSlotType.SlotType.FFA1:
			case GameSlotType.SlotType.FFA2:
				slot = "PvP-2P";
				break;
			case GameSlotType.SlotType.FFA3:
				slot = "PvP-3P";
				break;
			case GameSlotType.SlotType.FFA4:
				slot = "PVP-4P";
				break;
			case GameSlotType.SlotType.Team4:
				slot = "PVP-Team";
				break;
		}

		// AI matches append "-AI" to the slot label and use "PvP-AI" as the group for the second
		// event.
		if (GameStage.Inst.isPVPAI)
		{
			slot += "-AI";
			Tapjoy.TrackEvent("GameResult", slot, elogroup, gameResult, 1);
			Tapjoy.TrackEvent("GameResult", "PvP-AI", slot, gameResult, 1);
		}
		else
		{
			Tapjoy.TrackEvent("GameResult", slot, elogroup, gameResult, 1);
			Tapjoy.TrackEvent("GameResult", "PvP", slot, gameResult, 1);
		}

		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			int isWin = -1;
			// isWin is 0 for "Win", 1 for "Lose" and -1 for any other result string.
			switch (gameResult)
			{
				case "Win":
					isWin = 0;
					break;
				case "Lose":
					isWin = 1;
					break;
			}

			UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.GameResult, (int)slotType, isWin, gameTurn);
			// Every non-empty entry gets its own game log row with its rating and its three skill
			// ids and levels.
			for (i = 0; i < 4; ++i)
			{
				int teamNum = (int)slotType + 10 * gameUserInfo[i].teamIdx;
				if (gameUserInfo[i].isEmpty)
					continue;

				UserData.Inst.userLog.AddGameLog(unixTime, gameUserInfo[i].nid, (int)slotType, isWin, gameTurn, gameUserInfo[i].eloNum,
					gameUserInfo[i].skillId[0], gameUserInfo[i].skillLevel[0], gameUserInfo[i].skillId[1], gameUserInfo[i].skillLevel[1], gameUserInfo[i].skillId[2], gameUserInfo[i].skillLevel[2]);
			}
			UserData.Inst.userLog.Save();
		}
	}

	private string GetChapterName(int stageNum)
	{
		if (stageNum < 1 || stageNum > CSVManager.Inst.stageNumMax)
			return "챕터에러";

		// Five stages per chapter: stages 1 to 5 give chapter 1, stage 6 gives 2, stage 12 gives
		// 3.
		int chapter = (stageNum - 1) / 5 + 1;
		return "챕터" + chapter;
	}

	private string GetStageNum(int stageNum)
	{
		if (stageNum < 1 || stageNum > CSVManager.Inst.stageNumMax)
			return "StageError";

		// Pads single digits to two places, so 7 gives "Stage07" and 12 gives "Stage12".
		if (stageNum >= 1 && stageNum < 10)
		{
			return "Stage0" + stageNum;
		}

		return "Stage" + stageNum;
	}

	public int GetAverageStar()
	{
		return m_stage.GetAverageStar();
	}
	/// <summary>
	/// Shows only if the player has not opted out, has played at least the configured count, and at
	/// least DAY_SEC has passed since showRatingTime. ShowRatingPopup stamps that time, so the
	/// popup can't reappear within that span.
	/// </summary>
	public bool IsEnableRatingPopup()
	{
		if (m_userStuff.showRatingIgnore)
			return false;

		int limitPlayCount = (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.RatingPopupPlayCount);
		if (m_pvp.playCount < limitPlayCount)
			return false;

		int now = Help.GetUnixTimeNow();
		if ((now - m_userStuff.showRatingTime) < Const.DAY_SEC)
			return false;

		return true;
	}
	public void ShowRatingPopup()
	{
		int now = Help.GetUnixTimeNow();
		m_userStuff.showRatingTime = now;

		PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.Rating), false);
	}

	public void SetStageClear(int stageNum)
	{
		m_dynamic.SetStageClear(stageNum);
		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			UserData.Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Play, stageNum, 0, 0);
		}
	}

	/// <summary>
	/// Flags the same four parts that isModified checks, so the next server save includes all of
	/// them.
	/// </summary>
	public void SetModifiedAll()
	{
		m_dynamic.SetModified();
		m_pvp.SetModified();
		m_event.SetModified();
		m_stage.SetModified();
	}

	//-------------------------------
	private void SaveDataToServer()
	{
		// When not logged in, no request is made and no callback runs.
		if (ProtocolManager.Inst.isLogin == false)
		{
			Debug.LogError("[UserData] Error SaveDataToServer NotLogin!!");
			return;
		}
		StartCoroutine(ProtocolManager.Inst.SaveUserDataModified(CallbackSaveData));
	}

	/// <summary>
	/// Snapshot of the stage's pending-change count taken when a stage save starts;
	/// CallbackSaveStage compares against it.
	/// </summary>
	int m_stageModifiedCount = 0; // 동기화가 완료되지 않는 경우를 체크
	public int stageModifiedCount
	{
		get { return m_stageModifiedCount; }
		set { m_stageModifiedCount = value; }
	}
	/// <summary>
	/// On Ok, if stage data has pending changes, their count is recorded and a separate stage save
	/// starts. Error and unknown results stop the chain.
	/// </summary>
	public static void CallbackSaveData(int ret, ProtocolError error= ProtocolError.None, int errorCode = 0)
	{
		switch ((ProtocolState)ret)
		{
			case ProtocolState.Ok:
				// stage save
				int stageModifiedCount = UserData.Inst.stage.GetModifiedCount();
				if (stageModifiedCount > 0)
				{
					UserData.Inst.stageModifiedCount = UserData.Inst.stage.GetModifiedCount();
					UserData.Inst.StartCoroutine(ProtocolManager.Inst.SaveUserStageModified(CallbackSaveStage));
				}
				break;
			case ProtocolState.Error:
				break;
			default:
				Debug.LogError("[CallbackSaveData] Invalid Ret : " + ret);
				break;
		}
	}

	public static void CallbackSaveStage(int ret, ProtocolError error = ProtocolError.None, int errorCode = 0)
	{
		switch ((ProtocolState)ret)
		{
			case ProtocolState.Ok:
				int stageModifiedCount = UserData.Inst.stage.GetModifiedCount();
				// If the count is still positive but differs from the snapshot, stage data changed
				// during the request, so the chain restarts through CallbackSaveData. With
				// snapshot 3 and current 5 it retries; with current 3 or 0 it just resets the
				// snapshot.
				if (stageModifiedCount > 0 && stageModifiedCount != UserData.Inst.stageModifiedCount)	// 서버에 stage데이터 동기화 되지 않은 경우
				{
					UserData.Inst.stageModifiedCount = 0;
					CallbackSaveData(1); // 다시 한 번 시도
				}
				else
					UserData.Inst.stageModifiedCount = 0;
				break;
			case ProtocolState.Error:
				UserData.Inst.stageModifiedCount = 0;
				break;
			default:
				Debug.LogError("[CallbackSaveFriend] Invalid Ret : " + ret);
				break;
		}
	}
	public delegate void CallbackDownloadProfile(string facebookId, WWW www);
	public delegate void CallbackFacebookLogin(bool success);
	public delegate void CallbackPlatformSignin(bool retForAuth, string platformID);
	/// <summary>
	/// Polls once per frame until the download finishes, then hands the WWW to the callback whether
	/// or not it succeeded; a null callback is skipped.
	/// </summary>
	public IEnumerator LoadProfile(string url, string facebookId, CallbackDownloadProfile callback)
	{
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			yield return null;
		}
		if (callback != null)
		{
			callback(facebookId, www);
		}
	}

	public void ShowAdLog()
	{
		// Ignored until Load has run, as in ConnectLog.
		if (m_isLoad == false)
			return;

		Tapjoy.SetUserCohortVariable(4, "ShowAd");
		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.ShowAd, 0, 0, 0);
		}
	}
	public void ConnectLog(bool ConnectFalg)
	{
		if (m_isLoad == false)
			return;

		if (Inst.isLogger)
		{
			int unixTime = Help.GetUnixTimeNow();
			int result = ConnectFalg ? (int)Const.LogConnect.ConnectOK : (int)Const.LogConnect.ConnectFail;
			Inst.userLog.AddActionLog(unixTime, (int)Const.LogType.Connect, result, 0, 0);
		}
	}

	public static void Callback_SaveActionLog(int ret, ProtocolError error = ProtocolError.None, int errorCode = 0)
	{
		switch ((ProtocolState)ret)
		{
			case ProtocolState.Ok:
				break;
			case ProtocolState.Error:
				break;
			default:

				break;
		}
	}
	public static void Callback_SavePurchaseLog(int ret, ProtocolError error = ProtocolError.None, int errorCode = 0)
	{
		switch ((ProtocolState)ret)
		{
			case ProtocolState.Ok:
				break;
			case ProtocolState.Error:
				break;
			default:

				break;
		}
	}

	/// <summary>
	/// Only one purchase may be pending; a second request is logged and dropped while the first
	/// target is set.
	/// </summary>
	public void PurchaseInApp(CSVInAppPurchaseInfo csv)
	{
		if (m_csvPurchaseTarget != null)
		{
			Debug.LogError(string.Format("[UserData] Already Purchase InApp, Curr : {0} Request : {1}", m_csvPurchaseTarget.key, csv.key));
			return;
		}

		m_csvPurchaseTarget = csv;

		DoPurchase();
	}

	private void DoPurchase()
	{
		if (m_csvPurchaseTarget == null)
		{
			Debug.LogError("[UserData] Invalid m_csvPurchaseTarget");
			return;
		}
		Debug.Log("[PageShop] OnClickedPurchaseInApp" + m_csvPurchaseTarget.googleKey);

		//purchase는 서버 응답을 참조하기 때문에 수정된 정보가 있는 경우 무조건 서버로 데이터 보낸다.
		if (Inst.isModified || ProtocolManager.Inst.isLogin == false)
		{
			Inst.Save();
			Inst.SaveToServer();

			ProtocolManager.Inst.StartCoroutine(ProtocolManager.Inst.WaitProtocol(CallbackSaveToPurchase));
		}
		else
		{
			ShowPurchaseMarket();
		}
	}

	public void CallbackSaveToPurchase(bool ok, ProtocolError error = ProtocolError.None, int errorCode = 0)
	{
		// Proceeds only if the wait succeeded and nothing is still modified. Otherwise the loading
		// popup closes, the target clears so a new purchase can start, and a protocol error notice
		// is shown.
		if (ok && Inst.isModified == false)
		{
			ShowPurchaseMarket();
		}
		else
		{
			Debug.Log("[PageShop] CloseLoading in CallbackSaveToPurchase : " + m_csvPurchaseTarget.googleKey);
			PopupManager.Inst.CloseLoading();
			m_csvPurchaseTarget = null;
			PopupManager.Inst.AddProtocolErroNotice(7, (int)error, errorCode);
		}
	}
	void ShowPurchaseMarket()
	{
		ShowPurchaseIAB(m_csvPurchaseTarget);
	}

	void ShowPurchaseIAB(CSVInAppPurchaseInfo csv)
	{
		// Clearing the target ends the pending purchase, so PurchaseInApp accepts the next
		// request.
		m_csvPurchaseTarget = null;		//IAB 실패 혹은 로컬 테스트 용으로 보낸다.
	}

	public void SetFacebookName(string name)
	{
	}

	public void SetFacebookFriend(List<FriendFacebookData> list)
	{
	}

	/// <summary>
	/// Sets the clear stage directly and saves only the dynamic and stage parts, without the
	/// timestamp or the final SecurityPlayerPrefs flush that Save does.
	/// </summary>
	public void TestChangeClearStageNum(int stageNum)
	{
		m_dynamic.clearStageNum = stageNum;
		m_stage.TestChangeClearStageNum(stageNum);
		Inst.AddAchievement(Const.AchievementType.StageChapterClear, stageNum);
		m_dynamic.Save();
		m_stage.Save();
	}

	public void SaveServerActionLog()
	{
		// Sends only when the log has unsent entries.
		if (m_userLog.isModified)
		{
			StartCoroutine(ProtocolManager.Inst.SaveActionLog(Callback_SaveActionLog));
		}
	}
	public void ReloadByServer()
	{
		// The notice's OK handler resets and returns to the login screen.
		PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.PopupUpdateDesc, StageManager.Inst.CallbackResetAndGotoLogin);
	}

	public void AddQuest(Const.QuestType questType, int addCount, int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
	{
		m_event.AddQuest(questType, addCount, param00, param01, param02, param03);
	}

	public void AddAchievement(Const.AchievementType achiType, int param = 0)
	{
		m_event.AddAchievement(achiType, param);
	}

	public void CheckTodayDate()
	{
		m_dynamic.CheckTodayDate();
		m_event.CheckTodayDateForQuest();
	}
	/// <summary>
	/// Each SaveUserDataAndReq coroutine saves locally, starts a server save, and waits until
	/// ProtocolManager is idle before sending its request. The loading popup closes right after the
	/// request is sent, not when its response arrives.
	/// </summary>
	public IEnumerator SaveUserDataAndReqSkillPackGacha(Const.SkillPackType skillPackType, int param, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqSkillPackGacha(skillPackType, param, callback);
		PopupManager.Inst.CloseLoading();
	}
	public IEnumerator SaveUserDataAndReqSkillLevelUp(int skillId, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqSkillLevelUp(skillId, callback);
		PopupManager.Inst.CloseLoading();
	}

	/// <summary>
	/// Matching variants show no loading popup, since the matching popup is already visible.
	/// </summary>
	public IEnumerator SaveUserDataAndReqMatching(GameSlotType.SlotType slotType, GameServerMatch.MatchType matchType, int groupIdx, GameServerManager.Callback callback)
	{
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnMatchGame(slotType, matchType, groupIdx, callback);
	}

	public IEnumerator SaveUserDataAndReqMatchingAI(GameSlotType.SlotType slotType, GameServerManager.Callback callback)
	{
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}

		// Gives the player one second of real time to cancel by closing the matching popup; the AI
		// game starts only if the popup stays open. The callback receives true when a game was
		// created.
		bool matchingCancel = false;
		float startTime = RealTime.time;
		while ((RealTime.time - startTime) < 1f)
		{
			if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching) == false)
			{
				matchingCancel = true;
				break;
			}
			yield return null;
		}

		if (matchingCancel == false)
		{
			GameStage.Inst.isPVPAI = true;
			PagePVP.CreateGamePVPAI(GameMode.PVPAI, slotType);			
		}

		if (callback != null)
		{
			callback(matchingCancel == false);
		}
	}

	/// <summary>
	/// Same as the AI variant, but it waits five seconds and starts a GameMode.PVPUserAI game.
	/// </summary>
	public IEnumerator SaveUserDataAndReqMatchingBeginner(GameSlotType.SlotType slotType, GameServerManager.Callback callback)
	{
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}

		bool matchingCancel = false;
		float startTime = RealTime.time;
		while ((RealTime.time - startTime) < 5f)
		{
			if (PopupManager.Inst.IsActivePopup(PopupManager.PopupType.PvpMatching) == false)
			{
				matchingCancel = true;
				break;
			}
			yield return null;
		}

		if (matchingCancel == false)
		{
			GameStage.Inst.isPVPAI = true;
			PagePVP.CreateGamePVPAI(GameMode.PVPUserAI, slotType);
		}

		if (callback != null)
		{
			callback(matchingCancel == false);
		}
	}

	public IEnumerator SaveUserDataAndReqAttendReward(int attendReward, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqAttendReward(attendReward, callback);
		PopupManager.Inst.CloseLoading();
	}
	public IEnumerator SaveUserDataAndReqQuestReward(int nQuestIdx, int nQuestId, int date, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqQuestReward(nQuestIdx, nQuestId, date, callback);
		PopupManager.Inst.CloseLoading();
	}
	public IEnumerator SaveUserDataAndReqAchievementReward(int achiType, int achiIdx, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqAchievementReward(achiType, achiIdx, callback);
		PopupManager.Inst.CloseLoading();
	}
	public IEnumerator SaveUserDataAndReqGradeUpReward(int nGradeIdx, GameServerManager.Callback callback)
	{
		PopupManager.Inst.AddLoading();
		Save();
		SaveToServer();
		while (ProtocolManager.Inst.isWaiting)
		{
			yield return null;
		}
		GameServerManager.Inst.OnReqGradeUpReward(nGradeIdx, callback);
		PopupManager.Inst.CloseLoading();
	}

	public void UpdateNickNameByServer(XmlDocument xml, string name, bool isFreeChange)
	{
		// A free change uses up one free-change count; the name is set either way.
		if (isFreeChange)
		{
			m_dynamic.UpdateNickNameFreeChangeCount(-1);
			nickName = name;
		}
		else
		{
			nickName = name;
		}

		// The server's response timestamp goes through the timestamp setter, which logs if it
		// moves backward, before the local save.
		Inst.timestamp = xml.GetInnerValue("response/ts").ToInt();
		Inst.Save();
	}

	public void UpdateItemByServer(XmlDocument xml, XmlNodeList nodeItemList, Const.LogCash logCash, Const.LogCoin logCoin)
	{
		// Each node's category, id and count attributes pick the handler. Server-side currency
		// updates, skill grants (a quest first, then the inventory add) and premium packs are
		// applied, while package and card-pack rewards are only logged as errors.
		foreach (XmlNode nodeItem in nodeItemList)
		{
			int itemCategory = nodeItem.GetAttrValue("category").ToInt();
			int itemId = nodeItem.GetAttrValue("id").ToInt();
			int itemCount = nodeItem.GetAttrValue("count").ToInt();

			switch ((Const.ItemCategory)itemCategory)
			{
				case Const.ItemCategory.Cash:
					Inst.UpdateCashByServer(itemCount, logCash);
					break;
				case Const.ItemCategory.Coin:
					Inst.UpdateCoinByServer(itemCount, logCoin);
					break;
				case Const.ItemCategory.Skill:
					CSVSkillInfo csvSkill = null;
					if (CSVManager.Inst.skillInfo.TryGetValue(itemId, out csvSkill))
					{
						Inst.AddQuest(Const.QuestType.SkillCardGet, itemCount, csvSkill.skillType, csvSkill.grade);
						Inst.PurchaseSkillByServer(csvSkill, itemCount);
					}
					else
					{
						Debug.LogError("[IABManager] OnResGetUserPurchaseItem Invalid ItemIdx in Skill Category : " + itemId);
					}
					break;
				case Const.ItemCategory.PremiumPack:
					Inst.UpdateFreePremiumPack(itemCount);
					break;
				case Const.ItemCategory.Package:
					Debug.LogError(string.Format("[IABManager] Logic Error ItemCategory.Package can not Reward!! itemCategory={0}, itemId={1}, itemCount={2}", (int)itemCategory, itemId, itemCount));
					break;
				case Const.ItemCategory.CardPack:
					Debug.LogError(string.Format("[IABManager] Logic Error ItemCategory.Package can not Reward!! itemCategory={0}, itemId={1}, itemCount={2}", (int)itemCategory, itemId, itemCount));
					break;
				default:
					Debug.LogError(string.Format("[IABManager] Invalid reward itemCategory, itemCategory={0}, itemId={1}, itemCount={2}", (int)itemCategory, itemId, itemCount));
					break;
			}
		}
		// The timestamp is adopted and both saves run only when at least one item node was
		// received.
		if (nodeItemList.Count > 0)
		{
			Inst.timestamp = xml.GetInnerValue("response/ts").ToInt();
			Inst.Save();
			Inst.SaveToServer();
		}
	}

	public int GetSkillCount()
	{
		return m_inven.skillData.Count;
	}
	public int GetSkillLevelMaxCount()
	{
		int count = 0;
		// Counts owned skills at max level; with no skills it returns 0.
		for (int i = 0; i < m_inven.skillData.Count; ++i)
		{
			if (m_inven.skillData[i].isLevelMax)
				count++;
		}
		return count;
	}
    

	public int GetCardPackCoinPrice()
	{
		// Offsets the system-value key by cardPackCoinIdx, so index 0 reads CardPackCoinCost1 and
		// index 1 reads the key that follows it in the enum.
		return (int)CSVManager.Inst.GetSystemValue(CSVSystemValue.Key.CardPackCoinCost1 + m_dynamic.cardPackCoinIdx);
	}
	public void OnPlatformSignout()
	{
		// Signs out by going through the same reset-and-login path as the OK button.
		StageManager.Inst.CallbackResetAndGotoLogin(Const.BUTTON_OK);
	}
}
