/// <summary>
/// Client and server header values plus sequence start, delta and modifier constants.
/// </summary>
public enum enPacketHeader
 {
kPacketHeaderClient = 192,
kPacketHeaderSvr = 102,
kPacketSeqStart = 40,
kPacketSeqDelta = 3,
kPacketSeqModifier = 231,
}
