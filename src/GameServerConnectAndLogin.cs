/*
 * Handles the server's connect and login replies once a caller has set the job waiting through
 * Init. The connect packet carries a header type, which is stored on the game socket before the
 * login packet with the user's member number, nickname, country, Elo and client IP is sent. The
 * login result then finishes the job, succeeding only when its result byte is 0.
 */
using UnityEngine;

public class GameServerConnectAndLogin : GameServerJob
{
    //-<INTERFACE>--------
    public override void OnPacket(ReceivePacket packet)
    {
        if (m_isWaiting == false) return;

        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksConnect :
                int headerType = (int)packet.Decode4();
                GameServerManager.Inst.gameSocket.SetHeaderType(headerType);

                int memberNo = UserData.Inst.memberNo;
                string nickName = UserData.Inst.nickName;
                string countryCode = GeoData.Inst.countryCode;
                int eloNum = UserData.Inst.eloNum;
                long ipAddress = GameSocket.IpToInt(GameSocket.clientIP);
                GameServerManager.Inst.SendLoginPacket(memberNo, nickName, countryCode, eloNum, ipAddress);
                break;
            case enGeneralServerPacket.ksLoginResult:
                //Index : 0 = Success
                byte result = packet.Decode1();
                if (result == 0)
                {
                    uint dumySessionId = packet.Decode4();
                    SetSuccess(true);
                }
                else
                {
                    SetSuccess(false);
                }

                break;
        }
    }
    //-</INTERFACE>
}
