/*
 * At Init, asks the server for a game server for the slot type in param00, with param01. The
 * returned address, port and server type are recorded as the GS matching target before the job
 * succeeds. Replies are ignored unless the job is waiting.
 */
using UnityEngine;

public class GameServerSelectGS : GameServerJob
{
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        base.Init(param00, param01, param02, param03);

        GameServerManager.Inst.SendSelectGSPacket((GameSlotType.SlotType)param00, param01);
    }

    public override void OnPacket(ReceivePacket packet)
    {
        if (m_isWaiting == false) return;

        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksResSelectGS:
                string serverIp = new string(packet.DecodeString());
                int serverPort = packet.Decode2();
                int serverType = packet.Decode1();
                GameServerManager.Inst.SetMatchingServerType(GameServerManager.SocketServerType.GS, new SocketServerInfo(serverIp, serverPort, (ServerType)serverType));

                SetSuccess(true);
                break;
        }
    }
}
