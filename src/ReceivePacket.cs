/*
 * Reads a received packet. The constructor copies the first length bytes and immediately consumes
 * the 8-byte header, leaving offset at the payload. Job OnPacket methods can then call the Decode
 * methods in the exact order of the packet's fields. Integers are big-endian, strings carry a
 * 2-byte length prefix, and every read advances the shared offset.
 */
using UnityEngine;

public class ReceivePacket
{
    public ReceivePacket(byte[] buff, int length, int headerType)
    {
        // Copies only the first length bytes, so the caller's buffer can be reused afterwards.
        m_buff = new byte[length];
        for (int i = 0; i < length; i++)
        {
            m_buff[i] = buff[i];
        }

        // The header layout matches SendPacket.PutPacket: header type and reserved byte, a 4-byte
        // size, then the 2-byte packet type.
        ushort header = Decode2();
        uint size = Decode4();
        ushort type = DecodePacketType(headerType);
        // The size field counts the type plus the payload, not the full buffer; for a 10-byte
        // payload it is 12.
        m_length = (int)size;
        m_type = (enGeneralServerPacket)type;
    }

    public int length { get { return m_length; } } 
    public int offset { get { return m_offset; } set { m_offset = value; } }

    public enGeneralServerPacket packetType { get { return m_type; } }

    public ushort DecodePacketType(int headerType)
    {
        ushort packetType = Decode2();
        // The two bytes are converted separately and then swapped, mirroring
        // SendPacket.EncodePacketType: the converted first byte becomes the low byte of the
        // result.
        int[] packetTypes = { packetType / 256, packetType % 256 };
        int[] packetTypeHeaders = { PacketHeaderConverter.DecodeHeader(headerType, packetTypes[0]),
                                    PacketHeaderConverter.DecodeHeader(headerType, packetTypes[1])};
        ushort result = (ushort)((packetTypeHeaders[1] * 256) + packetTypeHeaders[0]);
        return result;
    }

    public byte Decode1()
    {
        byte result = 0;
        result = m_buff[m_offset];
        m_offset++;
        return result;
    }

    public ushort Decode2()
    {
        ushort result = 0;
        // Big-endian: bytes 0x01 0x2C give 1 * 256 + 44 = 300.
        result = m_buff[m_offset];
        m_offset++;
        result = (ushort)(result * 256 + m_buff[m_offset]);
        m_offset++;
        return result;
    }

    public uint Decode4()
    {
        uint result = 0;
        result = m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        return result;
    }

    public ulong Decode8()
    {
        ulong result = 0;
        result = m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        result = result * 256 + m_buff[m_offset];
        m_offset++;
        return result;
    }

    //-<New Decode Function>--------
    public int Decode4Int()
    {
        // A sign byte of 1 means non-negative and any other value negates, so the bytes 0, 0, 0,
        // 0, 5 read as -5.
        byte sign = Decode1();
        int result = (int)Decode4();
        if (sign == 1) return result;
        else return -result;
    }

    public float DecodeFloat()
    {
        // Fixed point with three decimals: 1500 reads as 1.5, and the int cast keeps negative
        // values.
        int result = (int)Decode4();
        return (float)((float)result / 1000.0f);
    }

    public char[] DecodeString()
    {
        // One byte per character, so characters above 255 cannot be represented.
        ushort size = Decode2();
        char[] result = new char[size];

        for (int i = 0; i < size; i++)
        {
            result[i] = (char)m_buff[m_offset];
            m_offset++;
        }

        return result;
    }

    public char[] DecodeWString()
    {
        // The length is in bytes, and the bytes are decoded as UTF-16 little-endian, so a size of
        // 6 yields three characters.
        ushort size = Decode2();
        byte[] byteData = new byte[size];

        for (int i = 0; i < size; i++)
        {
            byteData[i] = m_buff[m_offset];
            m_offset++;
        }

        System.Text.UnicodeEncoding uni = new System.Text.UnicodeEncoding();
        string encodeResult = uni.GetString(byteData);

        return encodeResult.ToCharArray();
    }
    //-</New Decode Function>--------

    public override string ToString()
    {
        return string.Format("Packet Type:{0} Length:{1} OffSet:{2}", this.m_type, this.m_length, this.m_offset);
    }

    private byte[] m_buff;
    private int m_offset = 0;
    private enGeneralServerPacket m_type;
    private int m_length;
}
