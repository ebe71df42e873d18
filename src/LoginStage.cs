using System.Collections;
using UnityEngine;

/// <summary>
/// The login stage runs the start of the game: it loads the popups and the local data, checks the
/// version and the resources, logs in, takes the player's data from the server and enters the lobby.
/// The server copies below are filled by ProtocolManager while the data loads.
/// </summary>
public class LoginStage : MonoBehaviour
{
	private static LoginStage m_inst = null;
	public static LoginStage Inst { get { return m_inst; } }

	public UserDynamic serverdynamic = new UserDynamic();
	public UserPVP serverpvp = new UserPVP();
	public UserInven serverinven = new UserInven();
	public UserStageReward serverStageReward = new UserStageReward();
	public UserEvent serverEvent = new UserEvent();
	public UserStage serverStage = new UserStage();
	public int serverTimeStamp = 0;

	private int m_ret;
	private ProtocolError m_error;
	private int m_errorCode;

	private void Awake()
	{
		m_inst = this;
	}

	private void Start()
	{
		StartCoroutine("CoLogin");
	}

	private void OnResult(int ret, ProtocolError error = ProtocolError.None, int errorCode = 0)
	{
		m_ret = ret;
		m_error = error;
		m_errorCode = errorCode;
	}

	/// <summary>
	/// Shows the failed request's error; its button starts the login again.
	/// </summary>
	private void Fail(Protocol protocol)
	{
		Debug.LogError(string.Format("[LoginStage] Failed {0} : {1} {2}/{3}", protocol, m_ret, m_error, m_errorCode));
		PopupManager.Inst.AddProtocolErroNotice((int)protocol, (int)m_error, m_errorCode, StageManager.Inst.CallbackGotoLogin);
	}

	/// <summary>
	/// The server's copy replaces this device's data when it is newer, or when this device has none.
	/// </summary>
	private void ApplyServerData()
	{
		if (UserData.Inst.isResetUserData == false && serverTimeStamp <= UserData.Inst.timestamp)
			return;

		UserData.Inst.@dynamic.Copy(serverdynamic);
		UserData.Inst.pvp.Copy(serverpvp);
		UserData.Inst.inven.Copy(serverinven);
		UserData.Inst.stageReward.Copy(serverStageReward);
		UserData.Inst.userEvent.Copy(serverEvent);
		UserData.Inst.stage.Copy(serverStage);
		UserData.Inst.timestamp = serverTimeStamp;
	}

	private IEnumerator CoLogin()
	{
		ProtocolManager.Inst.Reset();
		PopupManager.Inst.Load();
		CSVManager.Inst.Load();
		UserData.Inst.Load();
		if (string.IsNullOrEmpty(UserData.Inst.deviceID))
			UserData.Inst.deviceID = SystemInfo.deviceUniqueIdentifier;

		// Platform sign-in; without an account the device id logs in as a guest.
		bool signinDone = false;
		UserData.Inst.PlatformSignin((retForAuth, platformID) => { signinDone = true; });
		while (signinDone == false)
			yield return null;

		// Version check
		yield return StartCoroutine(ProtocolManager.Inst.GetVersion(OnResult));
		if (m_ret == (int)GetVersionState.OkBinaryUpdate)
		{
			PopupManager.Inst.AddPopup(new PopupParam(PopupManager.PopupType.GotoMarket, null));
			yield break;
		}
		if (m_ret == (int)GetVersionState.OkServerOff)
		{
			PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, Const.StringKey(230), StageManager.Inst.CallbackGotoLogin, false);
			yield break;
		}
		if (m_ret != (int)GetVersionState.Ok)
		{
			Fail(Protocol.Max);
			yield break;
		}

		// Resource update
		if (ResourceVersion.Inst.noResourceUpdate == false)
		{
			AssetBundleManager.RetCode resourceRet = AssetBundleManager.RetCode.Success;
			yield return StartCoroutine(AssetBundleManager.Inst.CoUpdateResource(NetworkManager.Inst.m_serverURL, (ret) => { resourceRet = ret; }));
			if (resourceRet != AssetBundleManager.RetCode.Success)
				Debug.LogError("[LoginStage] Resource update failed : " + resourceRet);
			CSVManager.Inst.Reload();
		}

		// Login
		yield return StartCoroutine(ProtocolManager.Inst.Login(OnResult));
		LoginState login = (LoginState)m_ret;
		if (login != LoginState.Ok && login != LoginState.Join && login != LoginState.OkDiffTimestamp)
		{
			Fail(Protocol.Max);
			yield break;
		}
		Debug.Log(string.Format("[LoginStage] Login {0}, memberNo={1}", login, UserData.Inst.memberNo));

		// Player data
		serverStage.Reset();
		yield return StartCoroutine(ProtocolManager.Inst.GetUserDataAll(OnResult));
		if (m_ret != (int)ProtocolState.Ok)
		{
			Fail(Protocol.LoadData);
			yield break;
		}
		yield return StartCoroutine(ProtocolManager.Inst.GetUserStage(OnResult));
		if (m_ret != (int)ProtocolState.Ok)
		{
			Fail(Protocol.LoadStage);
			yield break;
		}
		ApplyServerData();

		yield return StartCoroutine(ProtocolManager.Inst.GetServerInfo(OnResult));
		GameServerManager.Inst.OnConnectAndLogin();
		yield return StartCoroutine(ProtocolManager.Inst.GetUserReward(OnResult));
		yield return StartCoroutine(ProtocolManager.Inst.GetUserRank(OnResult));
		UserData.Inst.CheckAndUpdateData();
		UserData.Inst.Save();
		yield return StartCoroutine(GlobalLog.Inst.SendLoginLog());
		yield return StartCoroutine(GlobalLog.Inst.SendRoleloginLog());

		// Lobby
		QuestNavigationManager.Inst.Reset();
		StageManager.Inst.CreateLobbyStage(false);
		StageManager.Inst.CreateGameStage(false);
		LobbyStage.Inst.LoadPageList();
		StageManager.Inst.ChangeStage(StageManager.StageType.Lobby);
		Debug.Log("[LoginStage] Enter the lobby");
	}
}
