/*
 * Requests the list of currently connected users at Init, then marks matching friends as online
 * when the reply arrives and succeeds. OnPacket has no waiting check, so a list arriving at any
 * time is applied.
 */
using UnityEngine;

public class GameServerReqConnectedUserList : GameServerJob
{
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        base.Init(param00, param01, param02, param03);

        GameServerManager.Inst.SendReqConnectedUserListPacket();
    }

    public override void OnPacket(ReceivePacket packet)
    {
        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksResConnectedUserList:
                // Every friend is first marked offline, so friends missing from the list end up
                // disconnected. Listed members who are not friends are skipped.
                UserData.Inst.friend.SetDisconnectAll();
                int userCount = packet.Decode1();
                for (int i = 0; i < userCount; i++)
                {
                    int memberNo = (int)packet.Decode4();

                    FriendInfo friendInfo;
                    if (UserData.Inst.friend.friendList.TryGetValue(memberNo, out friendInfo))
                    {
                        friendInfo.isConnected = true;
                    }
                }

                SetSuccess(true);
                break;
        }
    }
}
