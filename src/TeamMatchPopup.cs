/*
 * Team match choice popup. Team4 starts a four-player team game at once. Friendly fetches the
 * friend list, then requests the connected user list, then opens the friendly match popup and
 * closes this one.
 */
using UnityEngine;

public class TeamMatchPopup : Popup
{
    public void OnClickedTeam4()
    {
        PagePVP.Inst.StartGame(GameSlotType.SlotType.Team4);
        ClosePopup();
    }

    public void OnClickedTeam4Friendly()
    {        
        // The friend request runs as a coroutine on this popup, and its result arrives in the
        // callback below.
        StartCoroutine(ProtocolManager.Inst.GetUserFriend(CallbackGetUserFriendForFriendlyMatch));        
    }

    public void CallbackGetUserFriendForFriendlyMatch(int ret, ProtocolError error, int errorCode)
    {
        switch ((ProtocolState)ret)
        {
            case ProtocolState.Ok:
                {
                    GameServerManager.Inst.OnReqConnectedUserList(CallbackRequestConnectedUserListForFriendlyMatch);
                }
                break;
            // On an error nothing more happens, and this popup stays open.
            case ProtocolState.Error:
                break;
            default:
                Debug.LogError("[CallbackGetUserFriend] Invalid Ret : " + ret);
                break;
        }
    }

    public void CallbackRequestConnectedUserListForFriendlyMatch(bool success)
    {
        // The friendly match popup opens whether or not the user list request succeeded.
        PopupManager.Inst.AddPopup(
            new FriendFriendlyMatchParam(PopupManager.PopupType.FriendFrienlyMatch, GameSlotType.SlotType.Team4, null), false);

        ClosePopup();
    }
}
