/// <summary>
/// Packet field layouts, numbered 0 to 6 implicitly in declaration order.
/// </summary>
public enum enPacketField {
kPacketField_H1L2T1,
kPacketField_H1L4T1,
kPacketField_H2L2T2,
kPacketField_H2L4T2,
kPacketField_H1L2N1T1,
kPacketField_H1L4N4T1,
kPacketField_UDPT1,
}
