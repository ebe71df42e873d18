using UnityEngine;
using System.Collections.Generic;

public class Post
{
	struct Param
	{
		public Param( string k, string v ) { Key = k; Value = v; }
		
		public string Key;
		public string Value;
	}
	
	private string m_phpName;
	private WWWForm m_form = new WWWForm();
	private List<Param> m_param = new List<Param>();
	/// <summary>
	/// Makes SetCookie add the PS field at most once per Post.
	/// </summary>
	private bool m_setCookie = false;
	
	/// <summary>
	/// 생성자.
	/// </summary>
	public Post( string phpName )
	{
		m_phpName = phpName;
	}
	
	/// <summary>
	/// PHP 이름을 가져옵니다.
	/// </summary>
	public string GetPHPName()
	{
		return m_phpName;
	}
	
	/// <summary>
	/// 필드를 추가합니다. 부울형.
	/// </summary>
	public void AddField( string fieldName, bool value )
	{
		m_param.Add( new Param( fieldName, ( value ) ? "1" : "0" ) );
	}
	
	/// <summary>
	/// 필드를 추가합니다. 정수형.
	/// </summary>
	public void AddField( string fieldName, int value )
	{
		m_param.Add( new Param( fieldName, value.ToString( ) ) );
	}
	
	/// <summary>
	/// 필드를 추가합니다. Long형.
	/// </summary>
	public void AddField( string fieldName, long value )
	{
		m_param.Add( new Param( fieldName, value.ToString( ) ) );
	}
	
	/// <summary>
	/// 필드를 추가합니다. 부동 소수점형.
	/// </summary>
	public void AddField( string fieldName, float value )
	{
		m_param.Add( new Param( fieldName, value.ToString( ) ) );
	}
	
	/// <summary>
	/// 필드를 추가합니다. 문자열형.
	/// </summary>
	public void AddField( string fieldName, string value )
	{
		m_param.Add( new Param( fieldName, value ) );
	}

	/// <summary>
	/// 파라미터 목록을 모두 가져옵니다.
	/// </summary>
	public string GetAllParams(  )
	{
		// Joins key=value pairs with & and no URL encoding; for example, fields id=5 and on=true
		// give id=5&on=1.
		string sendText = string.Empty;
		
		bool first = true;
		foreach( Param param in m_param )
		{
			if( first == true )
				first = false;
			else
				sendText += "&";
			
			sendText += param.Key + "=" + param.Value;
		}
		
		return sendText;
	}
	
	/// <summary>
	/// Field를 서버로 보낼 수 있도록 기록합니다.
	/// </summary>
	public void PackingField( bool encrypt, bool showEncryptedParam = false )
	{		
		// Only the joined text is encrypted, so the form then carries one field instead of one per
		// parameter.
		if( encrypt == true )
		{
			string sendText = GetAllParams( );
			
			string encryptedText = Encrypt.AESEnc( sendText );
			if( showEncryptedParam )
				Debug.Log ( "a=" + encryptedText );

			m_form.AddField( "a", encryptedText );
		}
		else
		{
			foreach( Param param in m_param )
			{
				m_form.AddField( param.Key, param.Value );
			}
		}
	}
	
	/// <summary>
	/// 보냅니다.
	/// </summary>
	public WWW Send( string serverURL, bool zip )
	{
		// An empty form means nothing was packed, so the request goes out as a plain GET with no
		// parameters.
		if( m_form.data.Length == 0 )
		{
			return new WWW( serverURL + m_phpName );
		}
		else if( zip == true )
		{
			Dictionary< string, string > _header = new Dictionary< string, string >();
			_header.Add ( "Accept-Encoding", "bzip2" );
			return new WWW( serverURL + m_phpName, m_form.data, _header );
		}
		else
		{
			return new WWW( serverURL + m_phpName, m_form );
		}
	}
	
	public WWW SendGetMethod( string serverURL )
	{
		// Unlike Send, this puts a slash between the URL and the name and ignores the form
		// entirely.
		return new WWW( serverURL + "/" + GetPHPName( ) + "?" + GetAllParams( ) );
	}
	
	public void SetCookie( string ps )
	{
		// A repeated call keeps the first cookie value.
		if( m_setCookie == false )
		{
			AddField( "PS", ps );
			m_setCookie = true;
		}
	}
}
