/*
 * Builds an outgoing packet in a fixed 49152-byte buffer. Encode methods append big-endian
 * integers and length-prefixed strings at the current offset. PutPacket is then called once, after
 * all fields, to insert the 8-byte header in front of the payload using the Insert methods, which
 * shift existing bytes right. ReceivePacket reads the same layout back. When the offset reaches
 * the end of the buffer, a log entry is added.
 */
using System;
using System.Text;
using UnityEngine;

public class SendPacket
{
    public SendPacket(enGeneralClientPacket type)
    {
        m_type = type;
    }

    public int offset { get { return m_offset; } }
    /// <summary>
    /// Bytes written so far, the same as offset; after PutPacket it includes the header.
    /// </summary>
    public int length { get { return m_offset; } }

    public byte[] bytes { get { return m_bytes; } }

    public enGeneralClientPacket packetType { get { return m_type; } }

    //-<Old Encode Function>--------
    public void Encode1(byte data)
    {
        m_bytes[m_offset] = (byte)(data % 256);
        m_offset++;
        if(m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : "+m_offset);
    }

    public void Encode2(ushort data)
    {
        // Big-endian, high byte first: 300 is written as 0x01 0x2C.
        m_bytes[m_offset] = (byte)(data >> 8);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data % 256);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }

    public void Encode4(uint data)
    {
        m_bytes[m_offset] = (byte)(data >> 24);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 16);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 8);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data % 256);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }

    public void Encode8(ulong data)
    {
        m_bytes[m_offset] = (byte)(data >> 56);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 48);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 40);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 32);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 24);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 16);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data >> 8);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);

        m_bytes[m_offset] = (byte)(data % 256);
        m_offset++;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }
    //-</Old Encode Function>--------

    //-<New Encode Function>--------
    public void Encode4Int(int data)
    {
        // A sign byte of 1 for zero and positive values, 0 for negative, followed by the
        // magnitude; -5 becomes 0, 0, 0, 0, 5.
        if (data >= 0)
        {
            Encode1(1);
            Encode4((uint)Mathf.Abs(data));
        }
        else
        {
            Encode1(0);
            Encode4((uint)Mathf.Abs(data));
        }
    }

    public void EncodeFloat(float data)
    {
        // Scaled by 1000 and truncated: 1.2345 is sent as 1234 and read back as 1.234. Negative
        // values survive because the uint cast keeps the bits and the reader casts back to int.
        int buff = (int)(data * 1000.0f);
        Encode4((uint)buff);
    }
    /// <summary>
    /// Each char is cast to a byte, keeping only its low 8 bits, and the prefix counts characters.
    /// </summary>
    public void EncodeString(char[] data)
    {
        Encode2((ushort)data.Length);
        for (int i = 0; i < data.Length; i++)
        {
            m_bytes[m_offset] = (byte)data[i];
            m_offset++;
            if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
        }
    }
    public void EncodeWString(char[] data)
    {
        // Written as UTF-16 little-endian bytes with a byte-count prefix, so "abc" is sent with
        // length 6.
        UnicodeEncoding uniEncoding = new UnicodeEncoding();
        byte[] strByte = uniEncoding.GetBytes(new string(data));

        Encode2((ushort)strByte.Length);
        for (int i = 0; i < strByte.Length; i++)
        {
            m_bytes[m_offset] = strByte[i];
            m_offset++;
            if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
        }
    }
    //-</New Encode Function>--------

    public void Insert1(int index, byte data)
    {
        int insert = 1;
        int offset = m_offset;

        // Moves bytes from the end backward, so no byte is overwritten before it is copied. For
        // example, inserting 2 bytes at 0 into 3 bytes moves bytes 2, 1, 0 to 4, 3, 2.
        for (int i = (m_offset - 1); i >= index; i--)
        {
            m_bytes[i + insert] = m_bytes[i];
        }

        // The value is written at index with the normal encoder, then the offset is set past the
        // original data plus the inserted bytes.
        m_offset = index;
        Encode1(data);
        m_offset = offset + insert;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }

    public void Insert2(int index, ushort data)
    {
        int insert = 2;
        int offset = m_offset;

        for (int i = (m_offset - 1); i >= index; i--)
        {
            m_bytes[i + insert] = m_bytes[i];
        }

        m_offset = index;
        Encode2(data);
        m_offset = offset + insert;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }

    public void Insert4(int index, uint data)
    {
        int insert = 4;
        int offset = m_offset;

        for (int i = (m_offset - 1); i >= index; i--)
        {
            m_bytes[i + insert] = m_bytes[i];
        }

        m_offset = index;
        Encode4(data);
        m_offset = offset + insert;
        if (m_offset >= m_bytes.Length) GameStage.Inst.AddLog("SendPacket Buffer Over m_offset : " + m_offset);
    }

    //-<Internal Functions>--------
    private ushort EncodePacketType(int headerType)
    {
        // The type is split into high and low bytes, each converted with the header type, and the
        // converted bytes are swapped so the converted low byte becomes the high byte of the
        // result.
        int packetType = (int)m_type;
        int[] buff = { packetType / 256, packetType % 256 };
        int[] headerBuff = { PacketHeaderConverter.EncodeHeader(headerType, buff[0]), 
                             PacketHeaderConverter.EncodeHeader(headerType, buff[1]) };
        ushort result = (ushort)((headerBuff[1] * 256) + headerBuff[0]);
        return result;
    }

    /// <summary>
    /// Must be called once, after all fields are encoded, because every insert goes at position 0.
    /// For a payload of P bytes the result is P + 8 bytes: header byte, reserved 0, a 4-byte size
    /// of P + 2, the 2-byte type, then the payload.
    /// </summary>
    public void PutPacket(int headerType)
    {
        ushort type = this.EncodePacketType(headerType);
        this.Insert2(0, type);

        // Taken after the type insert, so the size counts the type plus the payload.
        int size = m_offset;
        this.Insert4(0, (uint)size);

        // Inserts at 0 happen in reverse of the final order: the reserved byte lands before the
        // size, and the header byte inserted last ends up first.
        this.Insert1(0, 0x00); //Reserved =0

        this.Insert1(0, GameServerManager.Inst.gameSocket.GetHeader()); //Type = 표준헤더
    }
    //-</Internal Functions>--------

    public override string ToString()
    {
        return string.Format("Packet Type:{0} OffSet:{1}", this.m_type, m_offset);
    }

    private int m_offset = 0;
    private enGeneralClientPacket m_type;
    /// <summary>
    /// Fixed capacity; nothing in this class resizes it.
    /// </summary>
    private byte[] m_bytes = new byte[49152];
}
