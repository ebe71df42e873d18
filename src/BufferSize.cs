/// <summary>
/// Fixed receive and send buffer sizes, 131070 and 49152, as enum values.
/// </summary>
public enum BufferSize
{
kRcvBufferSize = 131070,
kSndBufferSize = 49152,
}
