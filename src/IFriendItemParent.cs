using UnityEngine;

/// <summary>
/// Receives clicks from a friend item, each with its index and FriendInfo; the response call also
/// carries accept or reject, and IsFriendList reports the list kind.
/// </summary>
public interface IFriendItemParent
{
    void OnFriendItemClickedFriendItem(int index, FriendInfo friendInfo);
    void OnFriendItemClickedListMatch(int index, FriendInfo friendInfo);
    void OnFriendItemClickedDefriend(int index, FriendInfo friendInfo);
    void OnFriendItemClickedInvite(int index, FriendInfo friendInfo);
    void OnFriendItemClickedResRequest(int index, FriendInfo friendInfo, bool accept);
    bool IsFriendList();
}
