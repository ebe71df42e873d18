/// <summary>
/// Sends a session reconnect request with param00 and param01 at Init, then waits for the reconnect
/// result. The job succeeds exactly when GameSession reports success after syncing from that
/// packet. Other packets, and any packet after completion, are ignored.
/// </summary>
public class GameServerReconnectGame : GameServerJob
{
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        base.Init(param00, param01, param02, param03);

        GameServerManager.Inst.SendSessionReconnectPacket(param00, param01);
    }

    public override void OnPacket(ReceivePacket packet)
    {
        if (m_isWaiting == false) return;

        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksSessionReconnectResult:
                bool result = GameSession.Inst.OnReceiveReconnectSync(packet);
                if(result == true) SetSuccess(true);
                else SetSuccess(false);
                break;
        }
    }
}
