/// <summary>
/// Sends a friendly match request to the member in param00 for the slot type in param01. The reply
/// succeeds only when its status byte is 1. Replies are applied even when the job is not waiting.
/// </summary>
public class GameServerReqFriendlyMatch : GameServerJob
{
    public override void Init(int param00 = 0, int param01 = 0, int param02 = 0, int param03 = 0)
    {
        base.Init(param00, param01, param02, param03);

        int memberNo = (int)param00;
        GameSlotType.SlotType slotType = (GameSlotType.SlotType)param01;
        GameServerManager.Inst.SendReqFriendlyMatchPacket(memberNo, slotType);
    }

    public override void OnPacket(ReceivePacket packet)
    {
        switch (packet.packetType)
        {
            case enGeneralServerPacket.ksResFriendlyMatch:
                int memberNo = (int)packet.Decode4();
                bool isSuccess = packet.Decode1() == 1 ? true : false;
                SetSuccess(isSuccess);
                break;
        }
    }
}
