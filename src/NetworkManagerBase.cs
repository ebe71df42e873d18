/*
 * Sends one Post request at a time to a server and records how it ended. SendPacket waits behind
 * m_waitingServerResponse, attaches the session cookie, sends, and polls for up to 10 seconds. It
 * then sorts the reply into a network error, a timeout, a body that is not XML, a failing response
 * code or success. Callers read the outcome through response, error, errorResponseCode, Success
 * and GetResponseXml. After a success the busy flag stays set until GetResponseXml clears it, so
 * the next SendPacket waits until then.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class NetworkManagerBase : MonoBehaviour {

	public delegate void Callback( bool response );
	public delegate void CallbackReturn( int ret );
	
	public bool m_encrpyt = false;
	WWW m_www = null;
	XmlDocument m_xmlDoc = new XmlDocument();
	/// <summary>
	/// Set while a request is in flight, and after a successful reply until GetResponseXml is
	/// called; SendPacket spins on it.
	/// </summary>
	bool m_waitingServerResponse = false;
	/// <summary>
	/// Counts SendPacket coroutines started and not yet finished, including those still waiting
	/// their turn; IsWaiting is true while it is above zero.
	/// </summary>
	int m_waitingCount = 0;
	bool m_success = false;
	bool m_response = false;

	//에러 관련
	ProtocolError m_error = ProtocolError.None;
	int m_errorResponseCode = 0;	
	public bool response
	{
		get { return m_response; }
	}
	public bool IsWaiting
	{
		get
		{
			return m_waitingCount > 0;
		}
	}
	public ProtocolError error
	{
		get { return m_error; }
	}
	public int errorResponseCode
	{
		get { return m_errorResponseCode; }
	}

	public virtual void Awake()
	{
	
	}

	/// <summary>
	/// URL 지정해서 보냅니다.
	/// </summary>
	public IEnumerator SendToURL( Post message, Callback CallbackFunc, string serverURL )
	{
		// The callback runs only after the whole send, including any wait and timeout, has
		// finished.
		yield return StartCoroutine( SendPacket( message, serverURL, false ) );
		if( CallbackFunc!= null )
			CallbackFunc( m_response );
	}

	/// <summary>
	/// 패킷을 보냄니다.
	/// </summary>
	public IEnumerator SendPacket( Post message, string serverURL, bool zip = false )
	{
		m_waitingCount++;

		bool log = false;
		// Each queued coroutine waits here one frame at a time, and the warning is logged once per
		// request.
		while (m_waitingServerResponse == true)
		{
			if (log == false)
			{
				Debug.LogWarning("Wait Request: " + message.GetPHPName());
				log = true;
			}
			
			yield return null;
		}
		if (log)
			Debug.LogWarning("Wait End!");
		
		Debug.Log ("Request: " + message.GetPHPName ( ) + "?" + message.GetAllParams ( ));

		m_waitingServerResponse = true;
		m_error = ProtocolError.None;
		m_xmlDoc = new XmlDocument( );

		// The cookie from an earlier reply is added as a field before PackingField, so it ends up
		// in the form or in the encrypted text.
		string ps = GameGlobalManager.Instance.GetSessionCookie();
		if( string.IsNullOrEmpty( ps ) == false )
			message.SetCookie(ps);

		message.PackingField( m_encrpyt, m_encrpyt );
		m_www = message.Send( serverURL, zip );
		float startTime = RealTime.time;
		
		// Polls every frame until the download is done or 10 seconds of RealTime pass; for
		// example, a request started at 3.0 gives up after 13.0.
		do
		{
			yield return null;
		}
		while( m_www.isDone == false
			&& startTime + 10 > RealTime.time );
		
		// On timeout the WWW is disposed and nulled, which sends control to the timeout branch
		// below.
		if( m_www.isDone == false )
		{
			Debug.Log ( "[Network] TimeOut!!" );
			
			m_www.Dispose();
			m_www = null;
		}
		
		// 여기로 들어오면 서버로 보낸 요청이 성공적으로 끝났다.
		// WWW 오브젝트가 유효하면 왔단 얘기다.
		// 굳이 이걸 체크해야하나. . 의문이긴 하지만.
		if( m_www != null )
		{
			string wwwText = string.Empty;
			if( m_www.text != null )
			{
				wwwText = m_www.text.Trim();
			}
			else
			{
				m_success = false;
				m_waitingServerResponse = false;
			}
			
			m_response = true;	// 뭔가 사인이 있다.
			
			//서버 ERROR
			if( m_www.error != null )
			{		
				// 여기는 네트워크 단계의 에러.
				Debug.LogError(string.Format("[Network] Network Failed {0}:{1}", ProtocolError.Err_WWWErr, m_www.error));
				m_error = ProtocolError.Err_WWWErr;
				
				m_response = false;
				m_success = false;
				m_waitingServerResponse = false;		
			}
			else if( wwwText != string.Empty )
			{
				// True here marks that LoadXml succeeded, false that it threw.
				bool isParseError = false;	//xml parsing error

				Debug.Log("Response: " + wwwText);
				
				try
				{
					m_xmlDoc.LoadXml(wwwText);
					isParseError = true;
				}
				catch
				{
					isParseError = false;
				}
				
				//XML로딩 성공
				if (isParseError == true)
				{
					
					// A new session cookie is stored only when the body parsed as XML.
					if( m_www.responseHeaders.ContainsKey( "SET-COOKIE" ) )
					{
						string sessionCookie = m_www.responseHeaders[ "SET-COOKIE" ];
						Debug.Log("Cookie received");

						GameGlobalManager.Instance.SetSessionCookie(sessionCookie);
					}
					
					//리턴 코드
					int returnCode = m_xmlDoc.GetInnerValue( "response/code" ).ToInt( );
					
					// 임시
					m_waitingServerResponse = false;
					
					// Only the listed negative codes count as failures and are recorded through
					// ResponseFail; any other code, such as -2 or 1, is treated as success.
					switch( returnCode )
					{
						case -1: case -3: case -4: case -5: case -7: case -9: case -13: case -14:
						case -9999:
						{
							ResponseFail( returnCode );
							m_success = false;
						}
						break;
						
						default:
						{
							m_success = true;
							// Success keeps the busy flag set, so the next request waits until
							// GetResponseXml reads this document.
							m_waitingServerResponse = true;
						}
						break;
					}
				}
				else
				{
					// 여기는 네트워크 단계의 에러
					Debug.LogError(string.Format("[Network] m_xmlDoc.LoadXml is Error!!") );
					m_error = ProtocolError.Err_WWWXml;
					
					m_response = false;
					m_success = false;
					
					m_waitingServerResponse = false;
				}
			}
			
			m_www.Dispose();
			m_www = null;
		}
		else
		{
			// 여기는 네트워크 에러.
			Debug.LogError( string.Format("[Network] Network Failed {0}", ProtocolError.Err_TimeOut ) );
			// Reached only when the 10 second wait ran out.
			m_error = ProtocolError.Err_TimeOut;
			
			m_response = false;
			m_success = false;
			m_waitingServerResponse = false;

		}
		
		// Decremented on every path, so IsWaiting turns false once no request is pending.
		m_waitingCount--;
	}
	
	/// <summary>
	/// 응답 실패 했을 경우.
	/// </summary>
	/// <param name='code'>
	/// Code.
	/// </param>
	public void ResponseFail( int code )
	{
		// 이 에러는 서버 응답 코드가 잘못된 에러.
		m_error = ProtocolError.Err_ResponseFail;
		m_errorResponseCode = code;		
		Debug.LogError(string.Format("[Network] Network Failed {0}:{1}", ProtocolError.Err_ResponseFail, code ) );
	}
	
	/// <summary>
	/// 기다리는 중인지 검사.
	/// </summary>
	public bool WaitingResponse()
	{
		if( m_waitingServerResponse )
			return true;
		
		return false;
	}
	
	/// <summary>
	/// 패킷에 성공을 받았는지 검사합니다.
	/// </summary>
	public bool Success()
	{
		// Reads and clears the flag, so a second call returns false until another request
		// succeeds.
		if( m_success )
		{
			m_success = false;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 응답 XML 문서를 가져옵니다.
	/// </summary>
	/// <returns>
	/// The response xml.
	/// </returns>
	public XmlDocument GetResponseXml()
	{
		// Reading the document releases the busy flag left set on success.
		m_waitingServerResponse = false;
		return m_xmlDoc;
	}
}
