/*
 * Keeps the player's Facebook friends in a dictionary keyed by Facebook id, persists it through
 * SecurityPlayerPrefs and syncs it with a server. SetFacebookFriend adds new friends with nid 0,
 * marked modified. SaveToServer posts up to 50 modified ids. SaveResultFromServer stores the nid
 * returned for each id and clears its flag. The nid also names a profile image file that
 * GetProfileTexture loads from disk when the saved time is recent enough.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One friend's entry. profileTexture and isRequestProfile exist only in memory, since Save writes
/// neither.
/// </summary>
public class FacebookFriendInfo
{
	public string id;		//페이스북 아이디
	public string name;		//페이스북 이름
	public SecInt nid = new SecInt( 0 );	//가입 시 저장되는 해당유저 식별자
	public int stageNum;	//최신 스테이지 번호
	public UnityEngine.Texture2D profileTexture; //프로필 이미지
	public int profileSaveTime; //저장된 날짜 체크
	public bool isRequestProfile = false; //이미지 요청 여부

	/// <summary>
	/// A nid of 42 gives f42.jpg. Without a positive nid, the path is empty.
	/// </summary>
	public string profilePath { get { return IsValidNid() ? string.Format( "f{0}.jpg", nid.Data ) : string.Empty; } } //프로필 이미지 저장경로

	bool m_isModified;
	public bool IsValidNid() { return nid.Data > 0; }

	public bool isModified
	{
		get
		{
			const bool TRUE = true;
			// The getter forces the flag on while nid is 0, so clearing it does not last until a
			// nonzero nid is stored.
			if ( nid.Data == 0 ) m_isModified = true;

			return m_isModified == TRUE;
		}
		set
		{
			if ( value )
				SetModified();
			else
				SetModifiedFalse();
		}
	}

	public void SetModifiedFalse()
	{
		m_isModified = false;
	}
	void SetModified() { m_isModified = true; }

	public override string ToString()
	{
		return string.Format( "id : {0}, name : {1}, nid : {2}, stagenum : {3} modified : {4}", id, name, nid.Data, stageNum, m_isModified );
	}
}

public class UserFriendFacebook
{
	string debugName = "UserFriendFacebook";

	Dictionary<string, FacebookFriendInfo> m_friendList = new Dictionary<string, FacebookFriendInfo>();
	public Dictionary<string, FacebookFriendInfo> friendList { get { return m_friendList; } }

	//하나라도 변경된 친구 정보가 있으면?
	public bool isModified
	{
		get
		{
			foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
				if ( pair.Value.isModified )
					return true;

			return false;
		}
	}

	//변경된 친구리스트 저장 안해도 됨
	public void SetModifiedFalse()
	{
		foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
			pair.Value.isModified = false;
	}

	public void Reset()
	{
		m_friendList.Clear();
		SetModifiedFalse();
	}

	public void Save()
	{
		// Entries are numbered in enumeration order with three digits, from FriendFB_Id000 upward,
		// matching the indexes Load reads.
		int friendIndex = 0;

		SecurityPlayerPrefs.SetInt( "FriendFB_Count", m_friendList.Count );

		foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
		{
			FacebookFriendInfo info = pair.Value;

			SecurityPlayerPrefs.SetString( string.Format( "FriendFB_Id{0:000}", friendIndex ), info.id );
			SecurityPlayerPrefs.SetString( string.Format( "FriendFB_Name{0:000}", friendIndex ), info.name );
			SecurityPlayerPrefs.SetInt( string.Format( "FriendFB_NId{0:000}", friendIndex ), info.nid.Data );
			SecurityPlayerPrefs.SetInt( string.Format( "FriendFB_StageNum{0:000}", friendIndex ), info.stageNum );
			SecurityPlayerPrefs.SetInt( string.Format( "FriendFB_ProfileSaveTime{0:000}", friendIndex ), info.profileSaveTime );			
			SecurityPlayerPrefs.SetInt( string.Format( "FriendFB_Modified{0:000}", friendIndex ), info.isModified ? 1 : 0 );

			++friendIndex;
		}
	}

	public void Load()
	{
		//친구 수만큼 반복
		int friendCount = SecurityPlayerPrefs.GetInt( "FriendFB_Count", 0 );

		// Load does not clear the dictionary. Entries with an empty id are skipped, and ids
		// already present are updated in place.
		for ( int friendIndex = 0; friendIndex < friendCount; ++friendIndex )
		{
			//친구 기본 정보 로드
			string id = SecurityPlayerPrefs.GetString( string.Format( "FriendFB_Id{0:000}", friendIndex ), string.Empty );
			string name = SecurityPlayerPrefs.GetString( string.Format( "FriendFB_Name{0:000}", friendIndex ), string.Empty );
			int nId = SecurityPlayerPrefs.GetInt( string.Format( "FriendFB_NId{0:000}", friendIndex ), 0 );
			int stageNum = SecurityPlayerPrefs.GetInt( string.Format( "FriendFB_StageNum{0:000}", friendIndex ), 0 );
			int profileSaveTime = SecurityPlayerPrefs.GetInt( string.Format( "FriendFB_ProfileSaveTime{0:000}", friendIndex ), 0 );
			bool modified = SecurityPlayerPrefs.GetInt( string.Format( "FriendFB_Modified{0:000}", friendIndex ), 0 ) == 1 ? true : false;

			//로드 실패!
			if ( id == string.Empty )
				continue;

			//이미 리스트에 있으면 업데이트 : 안생겨야 하는 경우!
			if ( m_friendList.ContainsKey( id ) )
			{
				m_friendList[id].name = name;
				m_friendList[id].nid.Data = nId;
				m_friendList[id].stageNum = stageNum;				
				m_friendList[id].profileSaveTime = profileSaveTime;
				m_friendList[id].isModified = modified;
			}
			//없으면 새롭게 추가
			else
			{
				FacebookFriendInfo info = new FacebookFriendInfo();
				info.id = id;
				info.name = name;
				info.nid.Data = nId;
				info.stageNum = stageNum;
				info.profileSaveTime = profileSaveTime;
				info.isModified = modified;

				m_friendList.Add( info.id, info );
			}
		}
	}

	public void SaveToServer( Post message )
	{
		const int SEND_MAX = 50;

		List<FacebookFriendInfo> list = new List<FacebookFriendInfo>();

		foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
		{
			if ( pair.Value.isModified )
			{
				list.Add( pair.Value );
				// Collection stops at 50. The remaining modified friends stay flagged and are sent
				// in a later call.
				if ( list.Count >= SEND_MAX )
					break;
			}
		}

		// The message gets friendfacebook 1 with a count and fields f_id[0] to f_id[n-1], or
		// friendfacebook 0 alone when nothing is modified.
		if ( list.Count > 0 )
		{
			Debug.Log( "[SaveToServer] UserFriendFacebook!!" );

			message.AddField( "friendfacebook", 1 );
			message.AddField( "friendcount", list.Count );

			for ( int i = 0; i < list.Count; i++ )
			{
				message.AddField( string.Format( "f_id[{0}]", i ), list[i].id );
			}
		}
		else
			message.AddField( "friendfacebook", 0 );
	}

	public bool SaveResultFromServer( XmlNode node )
	{
		if ( node == null )
		{
			Debug.LogError( "[UserFriendFacebook] SaveResultFromServer node = null" );
			return false;
		}

		// Each friendfacebook child carries f_id and nid attributes. A known id takes the nid and
		// is cleared; an unknown one is only logged. The method returns false only for a null
		// node.
		XmlNodeList list = node.SelectNodes( "friendfacebook" );

		foreach ( XmlNode n in list )
		{
			string facebookId = n.GetAttrValue( "f_id" );
			int nid = n.GetAttrValue( "nid" ).ToInt();

			FacebookFriendInfo curr;
			if ( m_friendList.TryGetValue( facebookId, out curr ) )
			{
				curr.nid.Data = nid;
				// If the returned nid is 0, the getter turns the flag back on, so the friend is
				// sent again.
				curr.SetModifiedFalse();
			}
			else
			{
				Debug.LogError( string.Format( "[UserFriendFacebook] SaveResultFromServer Invalid {0}:{1}", facebookId, nid ) );
			}
		}

		return true;
	}

	//친구 페이스북 아이디를 셋팅
	public void SetFacebookFriend( List<FriendFacebookData> list )
	{
		for ( int i = 0; i < list.Count; i++ )
		{
			FacebookFriendInfo info;
			// A known id only has its name refreshed. Its nid, stage and modified flag keep their
			// values.
			if ( m_friendList.TryGetValue( list[i].id, out info ) )
			{
				info.name = list[i].name;
			}
			else
			{
				info = new FacebookFriendInfo();
				info.id = list[i].id;
				info.name = list[i].name;

				info.nid.Data = 0;
				info.stageNum = 0;
				info.isModified = true;

				m_friendList.Add( info.id, info );
			}
		}
	}

	//페이스북 아이디 얻기
	public string GetFacebookId( int nid )
	{
		// Linear search that returns the first friend in enumeration order with that nid. A nid of
		// 0 can match any friend the server has not yet confirmed.
		foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
		{
			if ( pair.Value.nid.Data == nid )
				return pair.Value.id;
		}

		return string.Empty;
	}

	public FacebookFriendInfo GetFriend( string id )
	{
		FacebookFriendInfo info;
		m_friendList.TryGetValue( id, out info );
		return info;
	}

	public FacebookFriendInfo GetFriend( int nid )
	{
		string id = GetFacebookId( nid );
		if ( id == string.Empty )
			return null;

		return GetFriend( id );
	}

	public int GetModifiedCount()
	{
		int count = 0;
		foreach ( KeyValuePair<string, FacebookFriendInfo> pair in m_friendList )
		{
			if ( pair.Value.isModified )
				++count;
		}

		return count;
	}

	public void RequestProfileTexture( string facebookId )
	{
		FacebookFriendInfo csv;
		// Sets isRequestProfile only when the friend exists, has no cached texture and has no
		// request pending.
		if ( !m_friendList.TryGetValue( facebookId, out csv ) )
			return;

		//이미 이미지가 있음
		if ( csv.profileTexture != null )
			return;

		//진행중인 요청이 있음
		if ( csv.isRequestProfile )
			return;

		csv.isRequestProfile = true;
	}

	public UnityEngine.Texture2D GetProfileTexture( string facebookId )
	{
		FacebookFriendInfo csv;
		if ( !m_friendList.TryGetValue( facebookId, out csv ) )
			return null;

		//친구의 NID가 없음
		if ( csv.nid.Data == 0 )
			return null;

		//캐시된 이미지가 있음
		if ( csv.profileTexture != null )
			return csv.profileTexture;

		//7일 이내에 저장된 파일만 사용
		int difTime = Help.GetUnixTimeNow() - csv.profileSaveTime;
		// 604800 seconds is 7 days. A file saved 8 days ago fails this check and yields null.
		if ( difTime < 604800 ) {
			//파일에 저장되어 있음
			byte[] buffer = NGUITools.Load( csv.profilePath );
			if ( buffer != null )
			{
				// LoadImage replaces the 2x2 size with the decoded image's size. The texture is
				// cached on the friend so later calls skip the disk.
				csv.profileTexture = new UnityEngine.Texture2D( 2, 2, UnityEngine.TextureFormat.RGBA32, false );
				csv.profileTexture.LoadImage( buffer );

				return csv.profileTexture;
			}
		}

		return null;
	}
}
