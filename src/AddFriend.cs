/*
 * Fills a row of player widgets from the current match's user list and lets the player send friend
 * requests from them. Slots are hidden in friendly PvP, AI or no-mode games, and for blank names,
 * empty seats and the local player; any other seat gets an invite item, which is disabled if that
 * player is already a friend. A click on an invite finds the widget by its shown name and keeps it
 * in a field across the server round trip, so the request callback can disable it.
 */
using UnityEngine;
using System.Collections.Generic;
public class AddFriend : MonoBehaviour, IFriendItemParent
{
	public TweenController m_tweenController;
	public List<FriendItem> m_friendItem;

	private FriendItem m_friendAdd;
	private float m_tweenTime = 0.8f;

	public void Init()
	{
		GameUserInfo[] gameUserInfos = GameStage.Inst.gameStrategy.gameUserInfo;
		// The sorted list is matched to m_friendItem by index, so user i fills widget i; users
		// past the widget count are skipped by the continue below.
		List<GameUserInfo> sortedGameUserInfos = GameUserInfo.GetSortedForMatchingUI(gameUserInfos);
		for (int i = 0; i < sortedGameUserInfos.Count; i++)
		{
			if (m_friendItem.Count <= i)
			{
				continue;
			}

			if( GameStage.Inst.gameMode == GameMode.PVPUserFriendly ||
			    GameStage.Inst.gameMode == GameMode.PVPAI ||
			    GameStage.Inst.gameMode == GameMode.None )
			{
				m_friendItem[i].gameObject.SetActive(false);
			}
			else if( sortedGameUserInfos[i].nickName == string.Empty )
			{
				m_friendItem[i].gameObject.SetActive( false );            
			}
			else if (sortedGameUserInfos[i].isEmpty || sortedGameUserInfos[i].isMySelf)
			{
				m_friendItem[i].gameObject.SetActive( false );
			}
			else if (sortedGameUserInfos[i].nid == -1)
			{
				// A nid of -1 still gets an invite item, but it is not checked against the friend
				// list.
				m_friendItem[i].gameObject.SetActive( true );
				
				FriendInfo friendInfo = new FriendInfo();
				friendInfo.Init( sortedGameUserInfos[i].nid
				                , sortedGameUserInfos[i].eloNum
				                , sortedGameUserInfos[i].nickName
				                , sortedGameUserInfos[i].countryCode
				                , false
				                , false );
				m_friendItem[i].Init( (int)FriendItem.FriendItemType.InviteItem, FriendPopup.Tab.FriendAdd, friendInfo, this );
			}
			else
			{
				m_friendItem[i].gameObject.SetActive( true );
				
				FriendInfo friendInfo = new FriendInfo();
				friendInfo.Init( sortedGameUserInfos[i].nid
				                , sortedGameUserInfos[i].eloNum
				                , sortedGameUserInfos[i].nickName
				                , sortedGameUserInfos[i].countryCode
				                , false
				                , false );
				m_friendItem[i].Init( (int)FriendItem.FriendItemType.InviteItem, FriendPopup.Tab.FriendAdd, friendInfo, this );
				
				// Already-friend players stay visible, with their invite disabled.
				if( UserData.Inst.friend.IsFriend( sortedGameUserInfos[i].nid ) )
				{
					m_friendItem[i].SetEnabled( false );
				}
			}
		}

		// The open animation runs once, after every slot has been set up.
		m_tweenController.SetTweenOpenAnimDuration( m_tweenTime );
		m_tweenController.PlayTweenOpenAnim( );
	}

	/// <summary>
	/// Compares each widget's label text with the nickname and returns the first matching index, or
	/// -1 when none matches.
	/// </summary>
	public int FindFriendItemByNick( string nickName )
	{
		for( int i=0; i<m_friendItem.Count; ++i )
		{
			if( m_friendItem[i].m_goName.text.Equals( nickName ) )
			{
				return i;
			}
		}
		return -1;
	}

	public void OnFriendItemClickedFriendItem( int index, FriendInfo friendInfo )
	{}

	public void OnFriendItemClickedListMatch( int index, FriendInfo friendInfo )
	{
	}

	public void OnFriendItemClickedDefriend( int index, FriendInfo friendInfo )
	{
	}

	public void OnFriendItemClickedInvite( int index, FriendInfo friendInfo )
	{
		// Resets the field first so a widget from an earlier click is not disabled by this
		// request's callback.
		m_friendAdd = null;
		int foundIdx = FindFriendItemByNick( friendInfo.nickName );
		if( foundIdx != -1 )
		{
			m_friendAdd = m_friendItem[foundIdx];
		}

		// For nid -1 no request is sent; the widget is just disabled locally.
		if( friendInfo.nid == -1 )
		{
			if( m_friendAdd != null )
			{
				m_friendAdd.SetEnabled(false);
			}
		}
		else
		{
			// The request runs as a coroutine on this component and reports back through
			// OnCallbackRequest.
			StartCoroutine(
				ProtocolManager.Inst.SaveUserFriendRequest(
					friendInfo.nid, new ProtocolManager.Callback(OnCallbackRequest))
				);
		}
	}

	private void OnCallbackRequest( int ret, ProtocolError error, int errorCode )
	{
		if( ret == (int)ProtocolState.Ok )
		{
			// The widget can be null if no label matched the nickname; a success then changes
			// nothing on screen.
			if( m_friendAdd != null )
			{
				m_friendAdd.SetEnabled(false);
			}
		}
		else
		{
			PopupManager.Inst.AddProtocolErroNotice( (int)StringKey.Settings_NetError, (int)error, errorCode,
			                                        null );
		}
	}

	public void OnFriendItemClickedResRequest( int index, FriendInfo friendInfo, bool accept )
	{
	}

	public bool IsFriendList()
	{
		// Returning false tells each FriendItem that its parent is not the friend list.
		return false;
	}
}
