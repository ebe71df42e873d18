/*
 * Shows a profile picture for a Facebook id, with a default image until a texture is available.
 * Init takes the player's own texture from the account, or a friend's from UserFriendFacebook. For
 * a friend with no texture yet, it calls RequestProfileTexture. LateUpdate then polls while the
 * default image is showing and swaps in the texture once it appears. Reset clears the id, which
 * stops that polling.
 */
using UnityEngine;

public class ProfileTexture : MonoBehaviour
{
	public GameObject m_goDefault;
	public GameObject m_goProfile;
	public UITexture m_goTexture;

	float m_lastCheckTime = 0f;

	string m_facebookId = string.Empty;


	// Function

	bool isMySelf { get { return m_facebookId == UserData.Inst.account.facebookID; } }

	//초기화
	public void Reset()
	{
		//아이디 리셋
		m_facebookId = string.Empty;
	}

	//UserMenuInviteFriendList 전용
	public void Init( string facebookId )
	{
		m_facebookId = facebookId;

		if ( isMySelf )
		{
			//내 프로필
			Texture2D profile = UserData.Inst.account.profile;
			if ( profile == null )
			{
				InitDefault();
			}
			else
			{
				InitProfile( profile );
			}
		}
		else
		{
			//친구 프로필
			Texture2D profile = UserData.Inst.friendFacebook.GetProfileTexture( m_facebookId );
			if ( profile == null )
			{
				InitDefault();

				UserData.Inst.friendFacebook.RequestProfileTexture( m_facebookId );
			}
			else
			{
				InitProfile( profile );
			}

			//마지막 체크 시간
			m_lastCheckTime = Time.time;
		}
	}

	//임시 이미지
	void InitDefault()
	{
		m_goDefault.SetActive( true );
		m_goProfile.SetActive( false );
	}

	//프로필 이미지
	void InitProfile( Texture2D texture )
	{
		m_goDefault.SetActive( false );
		m_goProfile.SetActive( true );

		m_goTexture.mainTexture = texture;
	}

	void LateUpdate()
	{
		// Checks only when an id is set and the default image is shown. After a friend Init at 10
		// s, the next check runs after 12 s.
		if ( m_facebookId != string.Empty && m_goDefault.activeSelf && Time.time - m_lastCheckTime > 2f )
		{
			m_lastCheckTime = Time.time;

			if ( isMySelf )
			{
				//내 프로필
				Texture2D profile = UserData.Inst.account.profile;
				if ( profile != null )
					InitProfile( profile );
			}
			else
			{
				//친구 프로필
				Texture2D profile = UserData.Inst.friendFacebook.GetProfileTexture( m_facebookId );
				if ( profile != null )
					InitProfile( profile );
			}
		}
	}
}
