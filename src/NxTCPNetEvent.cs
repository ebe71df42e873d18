/// <summary>
/// One queued socket event; fields other than evtType are filled only when that type needs them.
/// </summary>
public class NxTCPNetEvent
{
    public enum EvtType
    {
        Connect,
        ConnectFailed,
        LocalDisconnected,
        RemoteDisconnected,
        RecvPacket,
        SocketError,
    }

    public EvtType evtType;
    public byte[] buffer;
    public System.Net.IPEndPoint RemoteEP;
    public string szMsg;
}
