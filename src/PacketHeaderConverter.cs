/// <summary>
/// Maps the packet type bytes of the game-server framing through the header type the server
/// announces in ksConnect; header type 0 leaves them unchanged.
/// </summary>
public class PacketHeaderConverter
{
	public static int EncodeHeader(int headerType, int b) { return (byte)(b ^ headerType); }
	public static int DecodeHeader(int headerType, int b) { return (byte)(b ^ headerType); }
}
