/*
 * Sends the game's server requests as Unity coroutines on one scene object, mostly as pairs of an
 * instance coroutine that builds a Post form and a static handler that parses the XML reply. The
 * coroutine claims a state (the version field, the login field or a slot in the shared protocol
 * table), waits until the version check has succeeded, sends through NetworkManager, then copies
 * the state the handler wrote, resets it to None and reports to the caller's callback. Handlers
 * return nothing. They write their outcome into Inst's state fields and apply reply data to
 * singletons such as UserData, LoginStage and ResourceVersion. The version check must succeed
 * before any other request is sent, and WaitGetVersion starts it on demand. A state that is not
 * None rejects a second request of the same kind, so one call per slot is in flight at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using static Const;

/// <summary>
/// Scene component reached through Inst by the static response handlers; requests must be started
/// on that same instance, because each coroutine reads its own m_state while the handler writes
/// Inst.state.
/// </summary>
public class ProtocolManager : MonoBehaviour
{
	/// <summary>
	/// Final result callback of the request coroutines: ret is a state enum cast to int
	/// (GetVersionState, LoginState or ProtocolState depending on the request), and error and
	/// errorCode are NetworkManager's values after the send, or set directly when the request never
	/// reached the network.
	/// </summary>
	public delegate void Callback(int ret, ProtocolError error = ProtocolError.None, int errorCode = 0);
	/// <summary>
	/// Result callback of WaitProtocol: ok is true when nothing tracked by isWaiting was still
	/// pending before the timeout.
	/// </summary>
	public delegate void CallbackWait(bool ok, ProtocolError error = ProtocolError.None, int errorCode = 0);
	
	/// <summary>
	/// Cached instance, filled on the first Inst access and reused afterwards.
	/// </summary>
	private static ProtocolManager m_inst = null;

	public static ProtocolManager Inst
	{
		get {
			// The lookup by the GameObject name "ProtocolManager" runs only while the cache is
			// empty, so the scene object must carry that exact name and this component; after the
			// first hit the search is skipped.
			if (m_inst == null) {
				// 프로토콜 매니저가 없다
				GameObject manager = GameObject.Find("ProtocolManager");
				m_inst = manager.GetComponent<ProtocolManager>();
			}
			return m_inst; 
		}
	}
	
	// Basic method for Application GetVersion
	
	GetVersionState m_getVersion = GetVersionState.None;
	/// <summary>
	/// Version-check progress: None when idle, Waiting while GetVersion runs, then the handler's
	/// result (Ok, OkServerOff, OkBinaryUpdate or Error) until GetVersion copies it and resets the
	/// field to None.
	/// </summary>
	public GetVersionState getVersion { get {return m_getVersion;} set{m_getVersion = value;} }
	
	bool m_isGetVersion = false;
	/// <summary>
	/// Sticky success flag of the version check: set true by OnResGetVersion on each Ok-type
	/// result, set false when GetVersion starts or the reply fails; the requests gated by
	/// WaitGetVersion give up when it stays false.
	/// </summary>
	public bool isGetVersion { get {return m_isGetVersion;} set{m_isGetVersion = value;} }
	
	// Basic method for Application Login

	LoginState m_login = LoginState.None;
	/// <summary>
	/// Same lifecycle as getVersion but for Login: None, Waiting, then the state OnResLogin writes;
	/// Login frees it to None once one of its accepted results arrives.
	/// </summary>
	public LoginState login { get {return m_login;} set{m_login = value;} }

	bool m_isLogin = false;
	/// <summary>
	/// True after a login reply with code 0, 10 or -6; cleared by the other login results, by
	/// Reset, and by a failed GetUserDataAll or GetUserStage reply.
	/// </summary>
	public bool isLogin { get {return m_isLogin;} set{m_isLogin = value;} }
	
	// Basic method for Application Protocol
	
	ProtocolState[] m_state = new ProtocolState[(int)Protocol.Max];
	/// <summary>
	/// One slot per Protocol value, indexed by the enum cast to int, so the array length follows
	/// Protocol.Max. A slot moves None, then Waiting (claimed by the coroutine), then Ok or Error
	/// (written by the handler through Inst.state), then None again (reset by the coroutine after
	/// reading it).
	/// </summary>
	public ProtocolState[] state { get {return m_state;} }
	
	/// <summary>
	/// True while the version check, the login or any protocol slot other than SaveActionLog is
	/// Waiting, so a pending action-log upload never holds up WaitProtocol. A slot sitting at Error
	/// between retry attempts counts as not waiting.
	/// </summary>
	public bool isWaiting
	{
		get
		{
			if (m_getVersion == GetVersionState.Waiting || m_login == LoginState.Waiting) return true;
			
			for(int i=0; i<(int)Protocol.Max; i++)
			{
				if (i == (int)Protocol.SaveActionLog) continue;
				if (m_state[i] == ProtocolState.Waiting)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns every state to None and clears isLogin, but leaves isGetVersion as it is, so after a
	/// reset WaitGetVersion still skips the version request if one had succeeded. Resetting a slot
	/// while its coroutine is still running lets a second request of that kind pass the busy check.
	/// </summary>
	public void Reset()
	{
		m_getVersion = GetVersionState.None;
		m_login = LoginState.None;
		for(int i=0; i<(int)Protocol.Max; i++)
		{
			m_state[i] = ProtocolState.None;
		}
		m_isLogin = false;
	}

	//////////////////////////////////////////////
	// GetVersion

	public IEnumerator GetVersion (Callback func)
	{
		// 이미 요청중(GetVersion, Login)
		if (m_getVersion != GetVersionState.None) {
			// A non-None state means another GetVersion is between claiming the field and
			// resetting it; the caller gets Error cast to int with default error arguments and
			// nothing is sent.
			Debug.LogError("[Protocol] GetVersion Already : " + m_getVersion);
			if (func != null)
				func((int)GetVersionState.Error);
			yield break;
		}
		
		// Waiting is set before the first yield, so when StartCoroutine on this method returns the
		// field already reads Waiting; WaitGetVersion relies on that to start polling.
		m_getVersion = GetVersionState.Waiting;
		// Clears the success flag so it reflects only this attempt; OnResGetVersion sets it again
		// on success.
		Inst.isGetVersion = false;
		
		Debug.Log ("[Protocol] GetVersion");
		
		// get_version.php takes no form fields; the choice of market happens while parsing the
		// reply.
		Post message = new Post("get_version.php");
		
		// The line below reads m_getVersion straight after this send, so it expects
		// OnResGetVersion to have written the result by the time SendGetVersion finishes.
		yield return StartCoroutine(NetworkManager.Inst.SendGetVersion(message, OnResGetVersion));
		
		// The handler's result is copied before the field is freed, so the next call can start
		// while this callback still sees Ok, OkServerOff, OkBinaryUpdate or Error.
		GetVersionState ret = m_getVersion;
		m_getVersion = GetVersionState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}

	/// <summary>
	/// response false means the exchange itself failed; then, like a nonzero code, control falls to
	/// the shared failure lines at the end.
	/// </summary>
	public static void OnResGetVersion (bool response)
	{
		Debug.Log (string.Format("[Protocol] OnResGetVersion response={0}", response));
		if (response)
		{
			Debug.Log("[Protocol] OnResGetVersion");
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			// Only code 0 is parsed further; any other code is handed to
			// NetworkManager.ResponseFail and then marked Error below.
			if (code == 0)
			{
				// 버전을 체크해서 패치 유무를 판단한다.
				XmlNode nodeVersion = null;
				// Picks the version block for the client's market: APPLE reads ios, GOOGLE
				// android, CHINA china; any other market leaves nodeVersion null.
				switch((MarketCode)NetworkManager.Inst.Market)
				{
				case MarketCode.APPLE:
					nodeVersion = xml.SelectSingleNode("response/binary-version/ios");
					break;
				case MarketCode.GOOGLE:
					nodeVersion = xml.SelectSingleNode("response/binary-version/android");
					break;
				case MarketCode.CHINA:
					nodeVersion = xml.SelectSingleNode("response/binary-version/china");
					break;
				default:
					Debug.LogError("[login] Invalid MarketCode : " + NetworkManager.Inst.Market);
					break;
				}
				
				// A null node, from an unknown market or from a reply without that block, ends the
				// check as Error before ResourceVersion or the market URL is touched.
				if (nodeVersion == null)
				{
					Debug.LogError("[login] GetVersion Invalid Node");
					Debug.Log ("[login] GetVersion Invalid Node");
					Inst.getVersion = GetVersionState.Error;
					return;
				}
				
				// The numeric fields are compared with the local Version below, while binaryurl,
				// resourcefolder and resource are stored before any comparison.
				int version_major = nodeVersion.GetInnerValue("major").ToInt();
				int version_binarymin = nodeVersion.GetInnerValue("binarymin").ToInt();
				int version_binary = nodeVersion.GetInnerValue("binary").ToInt();
				string binaryURL = nodeVersion.GetInnerValue("binaryurl");
				string folder = nodeVersion.GetInnerValue("resourcefolder");
				int version_resource = nodeVersion.GetInnerValue("resource").ToInt();
				// Only the exact value 1 turns serverOff on; any other number reads as false.
				bool serverOff = nodeVersion.GetInnerValue("serveroff").ToInt() == 1 ? true : false;
				
				// 마켓URL을 변경한다.
				NetworkManager.Inst.MarketURL = WWW.UnEscapeURL(binaryURL);
				
				// The market URL and the resource folder and version are stored ahead of the early
				// returns, so they are set for every successful result reached from here.
				ResourceVersion.Inst.folderVersionByServer = folder;
				ResourceVersion.Inst.versionByServer = version_resource;
				
				// Server-off returns before the binary comparison, so noResourceUpdate and the
				// review-server switch keep their previous values in this case; the result still
				// counts as a successful check.
				if (serverOff)
				{
					Inst.isGetVersion = true;
					Inst.getVersion = GetVersionState.OkServerOff;
					return;
				}
				
				// Three outcomes from the local MajorVersion and BinaryVersion: a higher local
				// major, or an equal major with a local binary above the server's binary, marks
				// the client newer; a lower major, or an equal major with a binary below
				// binarymin, needs an update; anything else is current. Example with server major
				// 2, binarymin 3, binary 5: local 2/6 is newer, 2/2 needs an update, 2/3 to 2/5
				// pass, and local major 1 needs an update at any binary.
				bool isNewerBinary = false;
				bool needBinaryUpdate = false;

				// 바이너리가 다르면 패치가 필요
				if (Version.Inst.MajorVersion > version_major)
				{
					isNewerBinary = true;
					needBinaryUpdate = false;
				}
				else if (Version.Inst.MajorVersion < version_major)
				{
					isNewerBinary = false;
					needBinaryUpdate = true;
				}
				else if (Version.Inst.BinaryVersion > version_binary)
				{
					isNewerBinary = true;
					needBinaryUpdate = false;
				}
				else if (Version.Inst.BinaryVersion < version_binarymin)
				{
					isNewerBinary = false;
					needBinaryUpdate = true;
				}
				else
				{
					isNewerBinary = false;
					needBinaryUpdate = false;
				}
				
				// 리소스 업데이트 없이 바이너리 버전을 올리는 경우, 리소스 파일의 버전이 0이므로 이에 예외처리가 필요하다
				if(isNewerBinary || version_resource == 0)
				    ResourceVersion.Inst.noResourceUpdate = true;
				else
				    ResourceVersion.Inst.noResourceUpdate = false;
				
				// 리뷰어 서버는 버전 체크 후에 리뷰서버인지 체크하기 때문에, 실서버로 바꿔준다.
				if (!isNewerBinary && NetworkManager.Inst.ServerType == NetworkManager.GameServerType.Review) {
					// With isNewerBinary false, a client whose ServerType is Review is moved to
					// Release here; with it true the Review type stays.
					NetworkManager.Inst.ServerType = NetworkManager.GameServerType.Release;
				}
				
				// At this point noResourceUpdate is already set, true for a newer binary or a
				// server resource version of 0 and false otherwise. A needed binary update still
				// counts as a successful check, so isGetVersion is true and other requests may
				// proceed.
				if (needBinaryUpdate)
				{
					Inst.isGetVersion = true;
					Inst.getVersion = GetVersionState.OkBinaryUpdate;
					return;
				}

				Inst.isGetVersion = true;
				Inst.getVersion = GetVersionState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		// 실패 루틴 처리
		Inst.isGetVersion = false;
		// Shared failure path for a false response or a nonzero code; the null-node case returns
		// earlier without reaching it.
		Inst.getVersion = GetVersionState.Error;
	}

	/// <summary>
	/// Gate that Login and each protocol request yield on: it ends at once after a successful
	/// check, otherwise starts GetVersion when none is running and polls every frame until the
	/// state leaves Waiting. It reports nothing itself; callers read isGetVersion afterwards.
	/// </summary>
	IEnumerator WaitGetVersion()
	{
		if (isGetVersion)
		{
			// 성공했으면 do nothing.
		}
		else
		{
			if (m_getVersion != GetVersionState.Waiting)
			{
				// The started coroutine sets Waiting before its first yield, so the loop below
				// sees Waiting at once instead of ending early. A GetVersion that finds a non-None
				// state returns Error without setting Waiting, and the loop then ends immediately.
				StartCoroutine(Inst.GetVersion(null));
			}
			
			while(m_getVersion == GetVersionState.Waiting)
			{
				yield return null;
			}
		}
	}



	//////////////////////////////////////////////
	// Login 
	
	public IEnumerator Login (Callback func)
	{
		// 이미 요청중
		if (m_login != LoginState.None) {
			// Any non-None login state rejects this call with Error cast to int, and no request is
			// sent.
			Debug.LogError("[Protocol] Login Already : " + m_login);
			if (func != null)
				func((int)LoginState.Error);
			yield break;
		}
		
		// Claimed before waiting for the version check, so isWaiting counts the login as pending
		// during that wait too.
		m_login = LoginState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");

		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, Login");
			// The login field is freed here so a later Login can start; the error argument
			// Err_NoGetVersion marks this case.
			m_login = LoginState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] Login");

		// The form carries the device, platform and Facebook identifiers, the app's version
		// number, the device name, the current language as an int and the market code; it is built
		// once and resent unchanged on each attempt.
		Post message = new Post("login.php");
		message.AddField("deviceId", UserData.Inst.deviceID);
		message.AddField("androidId", UserData.Inst.platformID);
		message.AddField("facebookId", UserData.Inst.facebookID);
		message.AddField("versionNum", Version.Inst.VersionNum);
		message.AddField("device", UserData.Inst.account.deviceName);
		message.AddField("lan", (int)ExLocalization.Instance.CurrentLanguage);
		message.AddField("market", NetworkManager.Inst.Market);
		
		// Stays Error unless one of the accepted login states is reached within the attempts
		// below.
		LoginState ret = LoginState.Error;

		// Up to three sends: tryCount-- > 0 passes with 3, 2 and 1, then stops at 0. The loop ends
		// early only when OnResLogin writes Ok, Join, OkDiffTimestamp, ErrorDiffVersionNum or
		// ErrorBlockedUser, so those results are not retried, while Error triggers the next send
		// with no delay.
		int tryCount = 3;
		while (tryCount-- > 0)
		{
			yield return StartCoroutine(NetworkManager.Inst.SendLogin(message, OnResLogin));
			
			if (m_login == LoginState.Ok || m_login == LoginState.Join 
			    || m_login == LoginState.OkDiffTimestamp || m_login == LoginState.ErrorDiffVersionNum || m_login == LoginState.ErrorBlockedUser)
			{
				// The accepted state is copied before the login field is freed.
				ret = m_login;
				m_login = LoginState.None;
				break;
			}
		}
		
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Maps the server code to a LoginState: 0 gives Ok, 10 Join, -6 OkDiffTimestamp, -8
	/// ErrorDiffVersionNum, 8 ErrorBlockedUser, and any other code Error after ResponseFail. The
	/// first three store the user key, member number, Facebook id and logger flag and set isLogin;
	/// the two named errors clear isLogin without calling ResponseFail.
	/// </summary>
	public static void OnResLogin (bool response)
	{
		Debug.Log (string.Format("[Login] OnResLogin response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				// 유저 정보 및 서버 시간 갱신
				NetworkManager.Inst.userKey = ((XmlNode)xml).GetInnerValue("response/userkey");
				
				UserData.Inst.account.memberNo = ((XmlNode)xml).GetInnerValue("response/memberno").ToInt();
				UserData.Inst.account.facebookID = ((XmlNode)xml).GetInnerValue("response/facebookid");
				// loginType becomes Facebook only when UserData.Inst.facebookID is non-empty; an
				// empty value leaves loginType as it was.
				if(UserData.Inst.facebookID != string.Empty)
				{
					UserData.Inst.loginType = LoginType.Facebook;
				}
				// The logger flag is on only for the exact value 1.
				UserData.Inst.account.isLogger = ((XmlNode)xml).GetInnerValue("response/logger").ToInt() == 1 ? true : false;

				// 정상적으로 로그인 했음.
				Inst.login = LoginState.Ok;
				Inst.isLogin = true;
			}
			else if (code == 10)	// join success
			{
				// 유저 정보 및 서버 시간 갱신
				NetworkManager.Inst.userKey = ((XmlNode)xml).GetInnerValue("response/userkey");
				
				// Same field updates as code 0; only the resulting state, Join, differs.
				UserData.Inst.account.memberNo = ((XmlNode)xml).GetInnerValue("response/memberno").ToInt();
				UserData.Inst.account.facebookID = ((XmlNode)xml).GetInnerValue("response/facebookid");
				if(UserData.Inst.facebookID != string.Empty)
				{
					UserData.Inst.loginType = LoginType.Facebook;
				}
				UserData.Inst.account.isLogger = ((XmlNode)xml).GetInnerValue("response/logger").ToInt() == 1 ? true : false;
				
				// 정상적으로 로그인 했음.
				Inst.login = LoginState.Join;
				Inst.isLogin = true;
			}
			else if (code == -6)	// timestampError
			{
				// 유저 정보 및 서버 시간 갱신
				NetworkManager.Inst.userKey = ((XmlNode)xml).GetInnerValue("response/userkey");
				// Same updates again; the result OkDiffTimestamp still marks the user as logged
				// in.
				UserData.Inst.account.memberNo = ((XmlNode)xml).GetInnerValue("response/memberno").ToInt();
				UserData.Inst.account.facebookID = ((XmlNode)xml).GetInnerValue("response/facebookid");
				if(UserData.Inst.facebookID != string.Empty)
				{
					UserData.Inst.loginType = LoginType.Facebook;
				}
				UserData.Inst.account.isLogger = ((XmlNode)xml).GetInnerValue("response/logger").ToInt() == 1 ? true : false;
				
				// 정상적으로 로그인 했음.
				Inst.login = LoginState.OkDiffTimestamp;
				Inst.isLogin = true;
			}
			else if (code == -8)
			{
				//버젼이 다를떄
				Inst.login = LoginState.ErrorDiffVersionNum;
				Inst.isLogin = false;
			}
			else if ( code == 8 )
			{
				//계정이 block
				Inst.login = LoginState.ErrorBlockedUser;
				Inst.isLogin = false;
			}
			else
			{
				// ResponseFail receives only unrecognised codes; 8 and -8 are reported through the
				// login state instead.
				Inst.login = LoginState.Error;
				Inst.isLogin = false;
				NetworkManager.Inst.ResponseFail(code);
			}
			
			// Returning here keeps the failure lines below for the case where response is false.
			return;
		}
	
		// 실패 루틴 처리
		Inst.login = LoginState.Error;
		Inst.isLogin = false;
	}
	
	
	//////////////////////////////////////////////
	// GetUserDataAll
	
	public IEnumerator GetUserDataAll (Callback func)
	{
		// Uses the LoadData slot. The shape below (busy check, claim, version gate, send, copy
		// result, reset, callback) repeats in the protocol coroutines that follow, with the slot,
		// form and handler changing.
		Protocol protocol = Protocol.LoadData;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			// A busy slot yields ProtocolState.Error with Err_AlreadyRequest; the request already
			// running is left alone.
			Debug.LogError("[Protocol] GetUserDataAll Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		// Claiming the slot before the version wait keeps a second call out while this one is
		// still waiting.
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserDataAll");
			// The slot is released, and the ret passed is LoginState.Error cast to int rather than
			// a ProtocolState value; Err_NoGetVersion in the error argument marks this case.
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetUserDataAll");
		
		Post message = new Post("get_userdata_all.php");

		// The loading popup is added once around all attempts and closed once after them, retry
		// pauses included.
		PopupManager.Inst.AddLoading();

		// Two attempts at most: an Error reply waits 1 second and tries again, and a second Error
		// also waits 1 second before the loop ends, so a double failure adds about 2 seconds to
		// the two requests. Any other state ends the loop immediately.
		int tryCount = 2;
		while (tryCount-- > 0)
		{
			// OnResGetUserDataAll runs as the send callback and writes the LoadData slot through
			// Inst.state.
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserDataAll));
			if (m_state[(int)protocol] == ProtocolState.Error)
			{
				yield return new WaitForSeconds(1.0f);
			}
			else
			{
				// 성공했거나 실패
				break;
			}
		}

		PopupManager.Inst.CloseLoading();
		
		// After two failures ret is Error; the slot is reset either way so the next call can
		// start.
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// On code 0 it resets five server-side containers and reloads them from the get_userdata,
	/// get_userpvp, get_userinven, get_userstagereward and get_userevent child nodes. The
	/// &amp;&amp; chain stops at the first LoadFromServer that returns false, leaving the later
	/// containers in their reset state, and the reply then counts as Error.
	/// </summary>
	public static void OnResGetUserDataAll (bool response)
	{
		Debug.Log (string.Format("[Login] OnResGetUserDataAll response={0}", response));

		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					XmlNode dynamicNode = dataNode.SelectSingleNode("get_userdata");
					XmlNode pvpNode = dataNode.SelectSingleNode("get_userpvp");
					XmlNode invenNode = dataNode.SelectSingleNode("get_userinven");
					XmlNode stageRewardNode = dataNode.SelectSingleNode("get_userstagereward");
					XmlNode questNode = dataNode.SelectSingleNode("get_userquest");
					XmlNode eventNode = dataNode.SelectSingleNode("get_userevent");

					LoginStage.Inst.serverdynamic.Reset();
					LoginStage.Inst.serverpvp.Reset();
					LoginStage.Inst.serverinven.Reset();
					LoginStage.Inst.serverStageReward.Reset();
					LoginStage.Inst.serverEvent.Reset();

					if (LoginStage.Inst.serverdynamic.LoadFromServer(dynamicNode) &&
					    LoginStage.Inst.serverpvp.LoadFromServer(pvpNode) &&
					    LoginStage.Inst.serverinven.LoadFromServer(invenNode) &&
					    LoginStage.Inst.serverStageReward.LoadFromServer(stageRewardNode) &&
					    LoginStage.Inst.serverEvent.LoadFromServer(eventNode))
					{
						// The server timestamp is read from response/ts only after every container
						// has loaded.
						LoginStage.Inst.serverTimeStamp = ((XmlNode)xml).GetInnerValue("response/ts").ToInt();

						Inst.state[(int)Protocol.LoadData] = ProtocolState.Ok;
						return;
					}
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}

		Debug.Log ("[Protocol] OnResGetUserDataAll Failed!!");
		
		// Any failure here, a missing data node included, also clears isLogin, so a failed data
		// load counts as logged out.
		Inst.state[(int)Protocol.LoadData] = ProtocolState.Error;
		Inst.isLogin = false;
	}

	
	//////////////////////////////////////////////
	// GetUserStage
	
	public IEnumerator GetUserStage (Callback func, int offset = 0, int count = 0)
	{
		// LoadStage slot; offset and count go to the server as form fields, both 0 when the caller
		// passes none.
		Protocol protocol = Protocol.LoadStage;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetUserStage Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserStage");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetUserStage");
		
		Post message = new Post("get_userstage.php");
		message.AddField("offset", offset);
		message.AddField("count", count);

		PopupManager.Inst.AddLoading();

		// Same two-attempt retry as GetUserDataAll, pausing 1 second after each Error.
		int tryCount = 2;
		while (tryCount-- > 0)
		{
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserStage));
			if (m_state[(int)protocol] == ProtocolState.Error)
			{
				yield return new WaitForSeconds(1.0f);
			}
			else
			{
				// 성공했거나 실패
				break;
			}
		}

		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Passes the data node to serverStage.AddFromServer and takes its bool as the outcome; a false
	/// result, a missing data node or a nonzero code is an Error.
	/// </summary>
	public static void OnResGetUserStage (bool response)
	{
		Debug.Log (string.Format("[Login] OnResGetUserStage response={0}", response));
		
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					if (LoginStage.Inst.serverStage.AddFromServer(dataNode))
					{
						Inst.state[(int)Protocol.LoadStage] = ProtocolState.Ok;
						return;
					}
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}

		Debug.Log ("[Protocol] OnResGetUserDataAll Failed!!");
		
		// Like the full data load, a failed stage load clears isLogin.
		Inst.state[(int)Protocol.LoadStage] = ProtocolState.Error;
		Inst.isLogin = false;
	}
	
	
	//////////////////////////////////////////////
	// GetUserReward
	
	public IEnumerator GetUserReward (Callback func)
	{
		// GetReward slot, sent once with no retry and no loading popup.
		Protocol protocol = Protocol.GetReward;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetUserReward Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserReward");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetUserReward");
		
		Post message = new Post("get_userreward.php");
		
		// A single send: an Error reply is reported straight away.
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserReward));
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Applies all reward nodes to the user's items in one UpdateItemByServer call, then walks the
	/// same nodes only to queue localized notices: cash, coin and premium-pack counts are formatted
	/// into their messages, and a skill reward is named from CSV data.
	/// </summary>
	public static void OnResGetUserReward (bool response)
	{
		Debug.Log (string.Format("[Login] OnResGetReward response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					// An empty reward list still ends Ok, with nothing applied and no notices.
					XmlNodeList lsNodeReward = dataNode.SelectNodes("reward");
					UserData.Inst.UpdateItemByServer(xml, lsNodeReward, LogCash.GetServerReward, LogCoin.GetServerReward);
					
					foreach (XmlNode node in lsNodeReward)
					{
						// Each reward node carries category, id and count attributes; the switch
						// below only builds notices and does not change items.
						int itemCategory = node.GetAttrValue("category").ToInt();
						int itemId = node.GetAttrValue("id").ToInt();
						int itemCount = node.GetAttrValue("count").ToInt();
						
						switch (itemCategory)
						{
						case (int)ItemCategory.Cash:
							UserData.Inst.userStuff.AddNotice(string.Format(ExLocalization.Instance.GetString(StringKey.str_gt_message_token), itemCount));
							break;
						case (int)ItemCategory.Coin:
							UserData.Inst.userStuff.AddNotice(string.Format(ExLocalization.Instance.GetString(StringKey.str_gt_message_coin), itemCount));
							break;
						case (int)ItemCategory.Skill:
							CSVSkillInfo csvSkill = null;
							// A skill id missing from skillInfo adds no notice, although the
							// reward was already applied above.
							if (CSVManager.Inst.skillInfo.TryGetValue((int)itemId, out csvSkill))
							{
								string skillName = ExLocalization.Instance.GetString(csvSkill.nameKey.ToString());
								string message = string.Format(ExLocalization.Instance.GetString(StringKey.str_gt_message_skill), skillName, itemCount);
								UserData.Inst.userStuff.AddNotice(message);
							}
							break;
						case (int)ItemCategory.PremiumPack:
							string premium_message = string.Format(ExLocalization.Instance.GetString(StringKey.str_gt_message_premiumpack), itemCount);
							UserData.Inst.userStuff.AddNotice(premium_message);
							break;

						case (int)ItemCategory.Package:
							// Package and CardPack categories only log an error; the handler still
							// ends Ok.
							Debug.LogError(string.Format("[ProtocolManager] Logic Error ItemCategory.Package can not Reward!! itemCategory={0}, itemId={1}, itemCount={2}", itemCategory, itemId, itemCount));
							break;
						case (int)ItemCategory.CardPack:
							Debug.LogError(string.Format("[ProtocolManager] Logic Error ItemCategory.Package can not Reward!! itemCategory={0}, itemId={1}, itemCount={2}", itemCategory, itemId, itemCount));
							break;
						default:
							Debug.LogError(string.Format("[ProtocolManager] Invalid reward itemCategory, itemCategory={0}, itemId={1}, itemCount={2}", itemCategory, itemId, itemCount));
							break;
						}
					}
					
					Debug.Log("[Protocol] OnResGetReward Ok!!");
					Inst.state[(int)Protocol.GetReward] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResGetReward Failed!!");

		Inst.state[(int)Protocol.GetReward] = ProtocolState.Error;
	}

	
	
	//////////////////////////////////////////////
	// GetUserRank
	
	public IEnumerator GetUserRank (Callback func)
	{
		Protocol protocol = Protocol.GetRank;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetUserRank Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserRank");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetUserRank");
		
		Post message = new Post("get_userranking.php");
		message.AddField("rankdate", UserData.Inst.rank.rankDate);
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserRank));
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Passes the data node, even when it is null, to rank.LoadFromServerUserRank and takes its
	/// bool: true gives Ok, false gives Error.
	/// </summary>
	public static void OnResGetUserRank (bool response)
	{
		Debug.Log (string.Format("[Login] OnResGetRank response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if(UserData.Inst.rank.LoadFromServerUserRank(dataNode))
				{
					Debug.Log ("[Protocol] OnResGetRank Ok!!");
					
					Inst.state[(int)Protocol.GetRank] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResGetRank Failed!!");
		
		Inst.state[(int)Protocol.GetRank] = ProtocolState.Error;
	}
	
	


	//////////////////////////////////////////////
	// SaveUserStage
	// 클라이언트에서 변경되기 전에 서버프로토콜 호출


	public IEnumerator SaveUserStageModified (Callback func)
	{
		// SaveStage slot; the request is skipped entirely when the local stage reports no
		// modification.
		Protocol protocol = Protocol.SaveStage;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserStageModified Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, SaveUserStageModified");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] SaveUserStageModified");
		
		// isModified decides whether anything is sent; SaveToServer writes the stage into the
		// form, and OnResSaveUserStage later applies the server's result.
		if (UserData.Inst.stage.isModified)
		{
			Post message = new Post("save_userstage.php");
			
			UserStage saveServerStage = UserData.Inst.stage;
			saveServerStage.SaveToServer(message);
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResSaveUserStage));

			ProtocolState ret = m_state[(int)protocol];
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
		}
		else
		{
			// 스테이지정보가 변경이 없다.
			m_state[(int)protocol] = ProtocolState.Ok;
			// With nothing to save the slot is reported as Ok without a network call; the error
			// arguments are whatever NetworkManager last recorded, since no send ran here.
			ProtocolState ret = m_state[(int)protocol];
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
		}
	}
	
	/// <summary>
	/// Code 0 marks Ok first, then applies the optional data node, stores response/ts as the user's
	/// timestamp and saves locally. Code -6 reloads user data from the server before the usual
	/// ResponseFail, and every nonzero code ends as Error.
	/// </summary>
	public static void OnResSaveUserStage (bool response)
	{
		Debug.Log (string.Format("[Login] OnResSendUserDataModified response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				Debug.Log("[Protocol] OnResSaveUserStageModified Ok!!");
				Inst.state[(int)Protocol.SaveStage] = ProtocolState.Ok;

				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					UserData.Inst.stage.SaveResultFromServer(dataNode);
				}

				UserData.Inst.timestamp = ((XmlNode)xml).GetInnerValue("response/ts").ToInt();
				
				UserData.Inst.Save();
				
				return;
			}
			else if (code == -6)	// timestampError
			{
				UserData.Inst.ReloadByServer();
				NetworkManager.Inst.ResponseFail(code);
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResSaveUserStageModified Failed!!");
		
		Inst.state[(int)Protocol.SaveStage] = ProtocolState.Error;
	}

	//////////////////////////////////////////////
	// SaveUserData
	
	public IEnumerator SaveUserDataModified (Callback func)
	{
		// SaveData slot; dynamic, PvP and event data go out together in one save_userdata_all.php
		// form, and only when isModifiedNormal is set.
		Protocol protocol = Protocol.SaveData;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserDataModified Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, SaveUserDataModified");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] SaveUserDataModified");
		
		if (UserData.Inst.isModifiedNormal)
		{
			Post message = new Post("save_userdata_all.php");
			
			UserDynamic savedynamic = UserData.Inst.dynamic;
			// Each SaveToServer call appends its own fields to the same message before the single
			// send.
			savedynamic.SaveToServer(message);
			
			UserPVP saveServerPvp = UserData.Inst.pvp;
			saveServerPvp.SaveToServer(message);
			
			UserEvent saveServerEvent = UserData.Inst.userEvent;
			saveServerEvent.SaveToServer(message);
			
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResSaveUserData));

			ProtocolState ret = m_state[(int)protocol];
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
		}
		else
		{
			// Dynamic 정보가 변경이 없다.
			m_state[(int)protocol] = ProtocolState.Ok;
			// Unchanged data is reported as Ok with no send, as in SaveUserStageModified.
			ProtocolState ret = m_state[(int)protocol];
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
		}
	}
	
	
	/// <summary>
	/// On code 0 it clears the modified flags of all three parts that were sent, applies the
	/// save_userdata and save_userpvp result nodes to dynamic and pvp, stores the timestamp and
	/// saves locally; event data gets no result node. On a nonzero code, -6 first reloading from
	/// the server, the flags are not cleared and the slot ends as Error.
	/// </summary>
	public static void OnResSaveUserData (bool response)
	{
		Debug.Log (string.Format("[Login] OnResSendUserDataModified response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				Debug.Log("[Protocol] OnResSaveUserDataModified Ok!!");
				
				Inst.state[(int)Protocol.SaveData] = ProtocolState.Ok;
				
				UserData.Inst.dynamic.SetModifiedFalse();
				UserData.Inst.pvp.SetModifiedFalse();
				UserData.Inst.userEvent.SetModifiedFalse();
				
				UserData.Inst.dynamic.SetResSave(xml.SelectSingleNode("response/data/save_userdata"));
				UserData.Inst.pvp.SetResSave(xml.SelectSingleNode("response/data/save_userpvp"));
	
				UserData.Inst.timestamp = ((XmlNode)xml).GetInnerValue("response/ts").ToInt();
				
				UserData.Inst.Save();
				
				return;
			}
			else if (code == -6)	// timestampError
			{
				UserData.Inst.ReloadByServer();
				NetworkManager.Inst.ResponseFail(code);
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResSaveUserDataModified Failed!!");
		
		Inst.state[(int)Protocol.SaveData] = ProtocolState.Error;
	}
	
	/// <summary>
	/// Waits behind a loading popup until isWaiting turns false or 10 seconds of Time.time pass,
	/// polling once per frame after skipping one frame first. ok tells whether the wait ended with
	/// nothing pending; a timeout passes false with Err_SaveWaitTimeOut.
	/// </summary>
	public IEnumerator WaitProtocol(CallbackWait callback)
	{
		PopupManager.Inst.AddLoading();
		yield return null;
		
		// Time.time is scaled game time, so with Time.timeScale at 0 the 10-second limit never
		// elapses.
		float time = Time.time;
		bool isOk = false;
		while(Time.time - time < 10f)
		{
			if (Inst.isWaiting == false)
			{
				Debug.Log("[debug] WaitSaveToPurchase Server Waiting End!!");
				isOk = true;
				break;
			}
			yield return null;
		}

		PopupManager.Inst.CloseLoading();
		
		// Elapsed time is checked here rather than isOk, and both agree because Time.time does not
		// change within a frame: a break happens only while elapsed is under 10. Example: pending
		// work clearing at 4 seconds gives (true, None); still pending at 10 seconds gives (false,
		// Err_SaveWaitTimeOut).
		if (Time.time - time >= 10f)
		{
			if (callback != null)
				callback(isOk, ProtocolError.Err_SaveWaitTimeOut);
		}
		else
		{
			if (callback != null)
				callback(isOk, ProtocolError.None);
		}
	}
	
	//////////////////////////////////////////////
	// VerifyReceipt

	public IEnumerator VerifyReceipt_google(string productId, string packageName, string purchaseToken, Callback func)
	{
		// Shares the VerifyReceipt slot with VerifyReceipt_apple, so only one receipt check of
		// either store can run at a time.
		Protocol protocol = Protocol.VerifyReceipt;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] VerifyReceipt_google Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, VerifyReceipt_google");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}

		// Product id, package name and purchase token go out as pId, pPn and pPt.
		Post message = new Post("verify_receipt_google.php");
		message.AddField("pId", productId);
		message.AddField("pPn", packageName);
		message.AddField("pPt", purchaseToken);
		
		// Play a loading sign and wait for receipt validation
		PopupManager.Inst.AddLoading();
		
		// Two attempts with a 1-second pause after each Error, with the popup spanning both.
		int tryCount = 2;
		while (tryCount-- > 0)
		{
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResVerifyReceipt_google));
			if (m_state[(int)protocol] == ProtocolState.Error)
			{
				yield return new WaitForSeconds(1.0f);
			}
			else
			{
				// 성공했거나 실패
				break;
			}
		}
		
		// receipt validation is over. Stop the loading sign
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Success needs both code 0 and a response/ret of 0; code 0 with any other ret ends as Error
	/// without calling ResponseFail.
	/// </summary>
	public static void OnResVerifyReceipt_google(bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				int ret = ((XmlNode)xml).GetInnerValue("response/ret").ToInt();
				if (ret == 0)
				{
					Inst.state[(int)Protocol.VerifyReceipt] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.VerifyReceipt] = ProtocolState.Error;
	}
	
	/// <summary>
	/// Apple variant with the same slot, version gate and retry; the receipt goes out as the
	/// product JSON string in pJs alongside pId.
	/// </summary>
	public IEnumerator VerifyReceipt_apple(string productId, string productJson, Callback func)
	{
		Protocol protocol = Protocol.VerifyReceipt;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] VerifyReceipt_apple Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, VerifyReceipt_apple");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}

		Post message = new Post("verify_receipt_apple.php");
		message.AddField("pId", productId);
		message.AddField("pJs", productJson);
		
		// Play a loading sign and wait for receipt validation
		PopupManager.Inst.AddLoading();
		
		int tryCount = 2;
		while (tryCount-- > 0)
		{
			yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResVerifyReceipt_apple));
			if (m_state[(int)protocol] == ProtocolState.Error)
			{
				yield return new WaitForSeconds(1.0f);
			}
			else
			{
				// 성공했거나 실패
				break;
			}
		}
		
		// receipt validation is over. Stop the loading sign
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Same rule as the Google handler: code 0 with ret 0 is Ok, and a nonzero ret is an Error with
	/// no ResponseFail.
	/// </summary>
	public static void OnResVerifyReceipt_apple(bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				int ret = ((XmlNode)xml).GetInnerValue("response/ret").ToInt();
				if (ret == 0)
				{
					Inst.state[(int)Protocol.VerifyReceipt] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.VerifyReceipt] = ProtocolState.Error;
	}
	
	/// <summary>
	/// SaveActionLog slot, which isWaiting ignores, so WaitProtocol does not block on it.
	/// </summary>
	public IEnumerator SaveActionLog(Callback func)
	{
		Protocol protocol = Protocol.SaveActionLog;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveActionLog Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, SaveActionLog");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("save_actionlog.php");
		
		UserLog log = UserData.Inst.userLog;
		log.SaveToServer(message);

		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResSaveActionLog));
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Requires code 0 and a true SaveResultFromServer on the data node; then it saves the log,
	/// records the current Unix time as actionLogTime and saves userStuff. Any other outcome leaves
	/// actionLogTime unchanged and ends as Error.
	/// </summary>
	public static void OnResSaveActionLog (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (UserData.Inst.userLog.SaveResultFromServer(dataNode))
				{
					UserData.Inst.userLog.Save();
					UserData.Inst.userStuff.actionLogTime = Help.GetUnixTimeNow();
					UserData.Inst.userStuff.Save();
					
					Inst.state[(int)Protocol.SaveActionLog] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.SaveActionLog] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// GetServerInfo
	
	public IEnumerator GetServerInfo (Callback func)
	{
		Protocol protocol = Protocol.GetServerInfo;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetServerInfo Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetServerInfo");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetServerInfo");
		
		// Sends ServerMultiIdx as multi; the reply replaces GameServerManager's LS list.
		Post message = new Post("get_serverinfo.php");
		message.AddField("multi", NetworkManager.Inst.ServerMultiIdx);
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetServerInfo));
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// On success the LS list is cleared and rebuilt from each info node's ip and port, in document
	/// order; with no info nodes SelectNodes gives an empty list, the LS list stays empty and the
	/// result is still Ok. A failed reply leaves the previous list untouched.
	/// </summary>
	public static void OnResGetServerInfo (bool response)
	{
		Debug.Log (string.Format("[Login] GetServerInfo response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					XmlNodeList lsNodeInfo = dataNode.SelectNodes("info");

			
					GameServerManager.Inst.lsList.Clear();
					
					foreach(XmlNode node in lsNodeInfo)
					{
						string ip = node.GetAttrValue("ip");
						int port = node.GetAttrValue("port").ToInt();
						
						GameServerManager.Inst.lsList.Add(new SocketServerInfo(ip, port, ServerType.LS));
					}
					
					UserData.Inst.userStuff.Save();
					SecurityPlayerPrefs.Save();
					
					Debug.Log("[Protocol] GetServerInfo Ok!!");
					
					Inst.state[(int)Protocol.GetServerInfo] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] GetServerInfo Failed!!");
		
		Inst.state[(int)Protocol.GetServerInfo] = ProtocolState.Error;
	}

	//////////////////////////////////////////////
	// GetPurchaseItem
	
	public IEnumerator GetUserPurchaseItem (string productID, int marketCode, Callback func)
	{
		// GetPurchaseItem slot; sent once, without retry, with the market code and product id from
		// the caller.
		Protocol protocol = Protocol.GetPurchaseItem;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetPurchaseItem Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetPurchaseItem");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetPurchaseItem");
		
		Post message = new Post("get_userpurchaseitem.php");
		message.AddField("market", marketCode);
		message.AddField("pId", productID);
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserPurchaseItem));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Applies the purchased item nodes through UpdateItemByServer, then reads the product node.
	/// When its id matches an entry's googleKey in the in-app table, the beginner or expert package
	/// key sets its starter-pack bit in salePurchased, saves locally and pushes user data to the
	/// server.
	/// </summary>
	public static void OnResGetUserPurchaseItem (bool response)
	{
		Debug.Log (string.Format("[Login] OnResGetPurchaseItem response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					// 구매영수증검증 시간
					int updateTime = Help.GetUnixTimeNow();
					
					
					XmlNodeList lsNodeItemMoney = dataNode.SelectNodes("item");
					UserData.Inst.UpdateItemByServer(xml, lsNodeItemMoney, LogCash.GetPurchaseInApp, LogCoin.GetPurchaseInApp);
					
					// 프리미엄팩이나 스타터팩이면 여기서 구매처리해야 한다.
					string purchaseProductID = string.Empty;
					int purchaseMarketCode = -1;
					XmlNode nodeProduct = dataNode.SelectSingleNode("product");
					if (nodeProduct != null)
					{
						purchaseProductID = nodeProduct.GetAttrValue("id");
						purchaseMarketCode = nodeProduct.GetAttrValue("market").ToInt();
					}
					
					// The whole in-app table is scanned, so every entry with a matching googleKey
					// is checked, not only the first.
					foreach (KeyValuePair<int, CSVInAppPurchaseInfo> iap in CSVManager.Inst.inAppPurchaseInfo)
					{
						if (iap.Value.googleKey == purchaseProductID)
						{
							if (iap.Value.key == (int)CSVInAppPurchaseInfo.PackageSale.Key_Beginner)
							{
								// OR-ing sets the pack's bit and keeps all others, so repeating it
								// for a pack already marked changes nothing.
								UserData.Inst.dynamic.salePurchased = UserData.Inst.dynamic.salePurchased | (int)SalePurchased.KingdomsStarterPack;
								
								UserData.Inst.Save();
								UserData.Inst.SaveToServer();
							}
							else if (iap.Value.key == (int)CSVInAppPurchaseInfo.PackageSale.Key_Expert)
							{
								UserData.Inst.dynamic.salePurchased = UserData.Inst.dynamic.salePurchased | (int)SalePurchased.KingdomsStarterPack_Normal;
								
								UserData.Inst.Save();
								UserData.Inst.SaveToServer();
							}
						}
					}
					Debug.Log("[Protocol] OnResGetPurchaseItem Ok!!");
					
					Inst.state[(int)Protocol.GetPurchaseItem] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResGetPurchaseItem Failed!!");
		
		Inst.state[(int)Protocol.GetPurchaseItem] = ProtocolState.Error;
	}
	
	
	//////////////////////////////////////////////
	// GetUserSearch
	
	public IEnumerator GetUserSearch (int fnid, Callback func)
	{
		Protocol protocol = Protocol.GetUserSearch;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetUserSearch Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("get_usersearch.php");
		// fnid is the id to look up; the result lands in UserData.friend.friendSearch.
		message.AddField("fnid", fnid);
		
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResGetUserSearch));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// friendSearch is reset before the code is checked, so every received reply, failed ones
	/// included, clears the previous search result; only code 0 with a search node fills it again,
	/// with both trailing flags passed as false.
	/// </summary>
	public static void OnResGetUserSearch (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			UserData.Inst.friend.friendSearch.Reset();
			
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					XmlNode userNode = dataNode.SelectSingleNode("search");
					if(userNode != null)
					{
						int nid = userNode.GetAttrValue("nid").ToInt();
						int eloNum = userNode.GetAttrValue("eloNum").ToInt();
						string nickName = userNode.GetAttrValue("nickName");
						string country = userNode.GetAttrValue("country");

						UserData.Inst.friend.friendSearch.Init(nid, eloNum, nickName, country, false, false);
						Inst.state[(int)Protocol.GetUserSearch] = ProtocolState.Ok;
						return;
					}
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.GetUserSearch] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// SaveUserFriendRequest
	
	public IEnumerator SaveUserFriendRequest (int fnid, Callback func)
	{
		Protocol protocol = Protocol.SaveUserFriendRequest;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserFriendRequest Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("save_userfriend_req.php");
		message.AddField("fnid", fnid);
		
		PopupManager.Inst.AddLoading();
		
		// The method group names the static overload taking a bool, which shares this coroutine's
		// name; overload resolution picks it by that one-bool signature.
		yield return StartCoroutine(NetworkManager.Inst.Send(message, ProtocolManager.SaveUserFriendRequest));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Only the code is read: 0 is Ok, anything else goes through ResponseFail and ends as Error.
	/// </summary>
	public static void SaveUserFriendRequest (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				Inst.state[(int)Protocol.SaveUserFriendRequest] = ProtocolState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.SaveUserFriendRequest] = ProtocolState.Error;
	}
	
	
	//////////////////////////////////////////////
	// GetUserFriend
	
	public IEnumerator GetUserFriend (Callback func)
	{
		Protocol protocol = Protocol.GetUserFriend;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetUserFriend Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("get_userfriend.php");
		
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, GetUserFriendResponse));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Loads the friend data from the data node and saves UserData; a missing node or a nonzero
	/// code is an Error.
	/// </summary>
	public static void GetUserFriendResponse (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					UserData.Inst.friend.LoadFromServer(dataNode);
					UserData.Inst.Save();
					
					Debug.Log("[Protocol] GetUserFriendResponse Ok!!");
					
					Inst.state[(int)Protocol.GetUserFriend] = ProtocolState.Ok;
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.GetUserFriend] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// SaveUserFriendResponse
	
	public IEnumerator SaveUserFriendResponse (int fnid, bool accept, Callback func)
	{
		Protocol protocol = Protocol.SaveUserFriendResponse;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserFriendResponse Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("save_userfriend_res.php");
		message.AddField("fnid", fnid);
		// accept goes out as 1 or 0.
		message.AddField("accept", accept ? 1 : 0);
		
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, ProtocolManager.SaveUserFriendResponse));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Same code-only check as the friend-request handler.
	/// </summary>
	public static void SaveUserFriendResponse (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				Inst.state[(int)Protocol.SaveUserFriendResponse] = ProtocolState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.SaveUserFriendResponse] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// SaveUserFriendDelete
	
	public IEnumerator SaveUserFriendDelete (int fnid, Callback func)
	{
		Protocol protocol = Protocol.SaveUserFriendDelete;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserFriendDelete Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("save_userfriend_del.php");
		message.AddField("fnid", fnid);
		
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, ProtocolManager.SaveUserFriendDelete));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Delete reply: code 0 is Ok, anything else is an Error.
	/// </summary>
	public static void SaveUserFriendDelete (bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				Inst.state[(int)Protocol.SaveUserFriendDelete] = ProtocolState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.SaveUserFriendDelete] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// DevResetUserData
	
	public IEnumerator CoResetUserDataTest(Callback func)
	{
		// DevResetUserData slot; dev_reset_userdata_all.php is sent with no fields, and its
		// handler only records Ok or Error without touching local data.
		Protocol protocol = Protocol.DevResetUserData;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserFriendDelete Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}

		Post message = new Post("dev_reset_userdata_all.php");

		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnCallbackResetUserDataTest));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	public static void OnCallbackResetUserDataTest(bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			
			if (code == 0)
			{
				Inst.state[(int)Protocol.DevResetUserData] = ProtocolState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Inst.state[(int)Protocol.DevResetUserData] = ProtocolState.Error;
	}
	
	//////////////////////////////////////////////
	// ChangeNickName
	
	public IEnumerator ChangeNickName (string nickName, Callback func)
	{
		// ChangeNickName slot; the nickname is sent once, behind the loading popup.
		Protocol protocol = Protocol.ChangeNickName;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetPurchaseShopItem Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetPurchaseShopItem");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] ChangeNickName");
		
		Post message = new Post("update_nickname.php");
		message.AddField("nickname", nickName);
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResChangeNickName));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// On code 0 the server's flags pick one of four outcomes: a duplicate name shows a notice and
	/// leaves the slot None; a free change renames without charging; otherwise, with enough cash,
	/// the price is deducted and the name changed; without cash a notice is shown and the slot is
	/// None. The caller's ret can therefore be Ok, Error or None, and None means the server
	/// answered but the name stayed.
	/// </summary>
	public static void OnResChangeNickName (bool response)
	{
		Debug.Log (string.Format("[Login] OnResChangeNickName response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				int overlapResult = ((XmlNode)xml).GetInnerValue("response/overlapResult").ToInt();
				int haveFreeChangeResult = ((XmlNode)xml).GetInnerValue("response/haveFreeChangeResult").ToInt();	// 0: 없음, 1: 있음
				int haveMoneyResult = ((XmlNode)xml).GetInnerValue("response/haveMoneyResult").ToInt();	// 0: 없음, 1: 있음
				int price = ((XmlNode)xml).GetInnerValue("response/price").ToInt();
				string nickName = ((XmlNode)xml).GetInnerValue("response/nickname");
				
				// Each flag counts as set for any value above 0.
				bool isOverlap = false;
				if(overlapResult > 0)
					isOverlap = true;
				
				bool isHaveMoney = false;
				if(haveMoneyResult > 0)
					isHaveMoney = true;
				
				bool isHaveFreeChange = false;
				if(haveFreeChangeResult > 0)
					isHaveFreeChange = true;
				
				if(false == isOverlap)
				{
					if(false == isHaveFreeChange)
					{
						if(true == isHaveMoney)
						{
							// The cost goes in as a negative change; a price of 100 calls
							// UpdateCashByServer(-100).
							UserData.Inst.UpdateCashByServer((-price), LogCash.ChangeNickName);
						}
						else
						{
							// 캐쉬가 부족한 케이스
							Inst.state[(int)Protocol.ChangeNickName] = ProtocolState.None;
							PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.cmsg_buy_no_cash, null, false);
							return;
						}
					}
					
					// 닉네임을 변경한다. A free change is taken in UpdateNickNameByServer.
					UserData.Inst.UpdateNickNameByServer(xml, nickName, isHaveFreeChange);
					
					Debug.Log("[Protocol] OnResChangeNickName Ok!!");
					Inst.state[(int)Protocol.ChangeNickName] = ProtocolState.Ok;
					return; 
				}
				else
				{
					// 닉네임 변경 실패. 중복
					Inst.state[(int)Protocol.ChangeNickName] = ProtocolState.None;
					PopupManager.Inst.AddNoticeSimple(Notice.Type.Ok, StringKey.cmsg_fail_nickname, null, false);
					return;
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResChangeNickName Failed!!");
		
		Inst.state[(int)Protocol.ChangeNickName] = ProtocolState.Error;
	}
	
	
	//////////////////////////////////////////////
	// PurchaseShopItem
	
	public IEnumerator GetPurchaseShopItem (int id, Callback func)
	{
		// PurchaseShopItem slot; only the shop item id is sent.
		Protocol protocol = Protocol.PurchaseShopItem;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] GetPurchaseShopItem Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetPurchaseShopItem");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Debug.Log ("[Protocol] GetPurchaseShopItem");
		
		Post message = new Post("purchase_shopitem.php");
		message.AddField("id", id);
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnResPurchaseShopItem));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Deducts the cash node's price and then applies the item nodes, logging the cash side as
	/// UseBuyCoin and the items as GetBuyCoin with no cash log.
	/// </summary>
	public static void OnResPurchaseShopItem (bool response)
	{
		Debug.Log (string.Format("[Login] OnResPurchaseShopItem response={0}", response));
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = ((XmlNode)xml).GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				XmlNode dataNode = xml.SelectSingleNode("response/data");
				if (dataNode != null)
				{
					// 캐쉬
					XmlNode nodeCash = dataNode.SelectSingleNode("cash");
					// A price attribute of 50 lowers cash by 50 through UpdateCashByServer(-50).
					int cashValue = nodeCash.GetAttrValue("price").ToInt();
					UserData.Inst.UpdateCashByServer(-cashValue, Const.LogCash.UseBuyCoin);

					// 아이템들
					XmlNodeList lsNodeItem = dataNode.SelectNodes("item");
					UserData.Inst.UpdateItemByServer(xml, lsNodeItem, Const.LogCash.None, Const.LogCoin.GetBuyCoin);

					Debug.Log("[Protocol] OnResPurchaseShopItem Ok!!");
					Inst.state[(int)Protocol.PurchaseShopItem] = ProtocolState.Ok;
					return; 
				}
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}
		
		Debug.Log ("[Protocol] OnResPurchaseShopItem Failed!!");
		
		Inst.state[(int)Protocol.PurchaseShopItem] = ProtocolState.Error;
	}

	//////////////////////////////////////////////
	// DevUpdateUserAttend
	
	public IEnumerator CoUpdateUserAttendTest(int startDate, int endDate, int lastDate, int rewardCount, Callback func)
	{
		// DevUpdateUserAttend slot; the four attendance values are sent as given.
		Protocol protocol = Protocol.DevUpdateUserAttend;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] SaveUserFriendDelete Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("dev_update_userattend.php");
		message.AddField("startDate", startDate);
		message.AddField("endDate", endDate);
		message.AddField("lastDate", lastDate);
		message.AddField("rewardCount", rewardCount);
		
		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnCallbackUpdateUserAttendTest));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// Sets Ok first, then overwrites the local attendance data and timestamp with the values in
	/// the reply and saves, so the local copy follows the server's answer rather than the values
	/// sent.
	/// </summary>
	public static void OnCallbackUpdateUserAttendTest(bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = xml.GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				// 성공
				Inst.state[(int)Protocol.DevUpdateUserAttend] = ProtocolState.Ok;

				// 출력데이터 세팅
				int startDate = xml.GetInnerValue("response/startDate").ToInt();
				int endDate = xml.GetInnerValue("response/endDate").ToInt();
				int lastDate = xml.GetInnerValue("response/lastDate").ToInt();
				int rewardCount = xml.GetInnerValue("response/rewardCount").ToInt();
				UserData.Inst.timestamp = xml.GetInnerValue("response/ts").ToInt();
				
				UserData.Inst.userEvent.attendData.startDate = startDate;
				UserData.Inst.userEvent.attendData.endDate = endDate;
				UserData.Inst.userEvent.attendData.lastDate = lastDate;
				UserData.Inst.userEvent.attendData.rewardCount = rewardCount;
				
				UserData.Inst.Save();
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}		
		
		Inst.state[(int)Protocol.DevUpdateUserAttend] = ProtocolState.Error;
	}

	//////////////////////////////////////////////
	// DevUpdateUserQuest

	public IEnumerator CoUpdateUserQuestTest(Callback func)
	{
		Protocol protocol = Protocol.DevUpdateUserQuest;
		
		// 이미 요청중
		if (m_state[(int)protocol] != ProtocolState.None) {
			Debug.LogError("[Protocol] UpdateUserQuestTest Already : " + m_state[(int)protocol]);
			if (func != null)
				func((int)ProtocolState.Error, ProtocolError.Err_AlreadyRequest);
			yield break;
		}
		
		m_state[(int)protocol] = ProtocolState.Waiting;
		
		yield return StartCoroutine("WaitGetVersion");
		
		if (!isGetVersion)
		{
			// GetVersion을 실패 했으면 Login처리하지 않음.
			Debug.Log ("[Protocol] No GetVersion, GetUserSearch");
			m_state[(int)protocol] = ProtocolState.None;
			if (func != null)
				func((int)LoginState.Error, ProtocolError.Err_NoGetVersion);
			yield break;
		}
		
		Post message = new Post("dev_update_userquest.php");
		// questcount is sent alongside the indexed fields built below.
		message.AddField("questcount", UserData.Inst.userEvent.questData.Count);

		// Each quest i adds six fields suffixed with [i]; two quests give q_idx[0] through
		// q_rewarded[0] and the same for [1], twelve fields plus questcount. q_cntmax comes from
		// the quest's CSV info, and q_rewarded is 1 or 0.
		for(int i=0; i<UserData.Inst.userEvent.questData.Count; i++)
		{
			message.AddField(string.Format("q_idx[{0}]", i), i);
			message.AddField(string.Format("q_id[{0}]", i), UserData.Inst.userEvent.questData[i].questId);
			message.AddField(string.Format("q_cnt[{0}]", i), UserData.Inst.userEvent.questData[i].count);
			message.AddField(string.Format("q_cntmax[{0}]", i), UserData.Inst.userEvent.questData[i].csvQuestInfo.count);
			message.AddField(string.Format("q_date[{0}]", i), UserData.Inst.userEvent.questData[i].date);
			message.AddField(string.Format("q_rewarded[{0}]", i), UserData.Inst.userEvent.questData[i].isRewarded ? 1 : 0);
		}

		PopupManager.Inst.AddLoading();
		
		yield return StartCoroutine(NetworkManager.Inst.Send(message, OnCallbackUpdateUserQuestTest));
		
		PopupManager.Inst.CloseLoading();
		
		ProtocolState ret = m_state[(int)protocol];
		m_state[(int)protocol] = ProtocolState.None;
		if (func != null)
			func((int)ret, NetworkManager.Inst.error, NetworkManager.Inst.errorResponseCode);
	}
	
	/// <summary>
	/// On code 0 it clears the event data's modified flag and saves locally; a failed reply leaves
	/// the flag as it was.
	/// </summary>
	public static void OnCallbackUpdateUserQuestTest(bool response)
	{
		if (response)
		{
			XmlDocument xml = NetworkManager.Inst.GetResponseXml();
			int code = xml.GetInnerValue("response/code").ToInt();
			if (code == 0)
			{
				UserData.Inst.userEvent.SetModifiedFalse();
				UserData.Inst.Save();
				Inst.state[(int)Protocol.DevUpdateUserQuest] = ProtocolState.Ok;
				return;
			}
			else
			{
				NetworkManager.Inst.ResponseFail(code);
			}
		}		
		
		Inst.state[(int)Protocol.DevUpdateUserQuest] = ProtocolState.Error;
	}
}
