/*
 * Builds and parses length-prefixed binary messages in a growable byte list. Writers append fields
 * in BitConverter's machine byte order after a four-byte length slot, which buildHeader fills with
 * the total size just before sending. Readers consume bytes from the front, so a received packet
 * is read header first, in the order its fields were written.
 */
using System;
using System.Text;
using System.Collections.Generic;

public class Packet
{
    private List<byte> mBuffer;

    public Packet()
    {
        mBuffer = new List<byte>(128);
        // Reserves the four-byte length slot that buildHeader later overwrites, so every write
        // lands after it.
        writeInt32(0);
    }

    public Packet(int size)
    {
        mBuffer = new List<byte>(size);
        writeInt32(size);
    }

    /// <summary>
    /// Copies len bytes starting at index, header included, so the first readInt32 on the result
    /// returns the length field.
    /// </summary>
    public Packet(byte[] bf, int index, int len)
    {
        byte[] tbf = new byte[len];
        System.Buffer.BlockCopy(bf, index, tbf, 0, len);
        mBuffer = new List<byte>(len);
        mBuffer.AddRange(tbf);
    }

    public byte[] bytes()
    {
        return mBuffer.ToArray();
    }

    public int size()
    {
        return mBuffer.Count;
    }

    /// <summary>
    /// Same as size: writes only append, so the write position is the current length, and senders
    /// pass it as the byte count.
    /// </summary>
    public int pos()
    {
        return mBuffer.Count;
    }

    public void buildHeader()
    {
        // The length counts the slot itself. For example, a header, a four-byte command and the
        // string "ab" (two bytes plus terminator) give 4 + 4 + 3 = 11.
        byte[] data = System.BitConverter.GetBytes(mBuffer.Count);
        for (int i = 0; i < data.Length; i++)
        {
            mBuffer[i] = data[i];
        }
    }

    public void writeInt8(int n)
    {
        // Writes two bytes, not one; readInt8 consumes the same two.
        byte[] data = System.BitConverter.GetBytes((ushort)n);
        mBuffer.AddRange(data);
    }

    public void writeInt16(int n)
    {

        byte[] data = System.BitConverter.GetBytes((short)n);
        mBuffer.AddRange(data);
    }

    public void writeInt32(int n)
    {
        byte[] data = System.BitConverter.GetBytes(n);
        mBuffer.AddRange(data);
    }

    public void writeInt64(Int64 n)
    {
        byte[] data = System.BitConverter.GetBytes(n);
        mBuffer.AddRange(data);
    }

    public void writeBool(bool b)
    {
        byte[] data = System.BitConverter.GetBytes(b);
        mBuffer.AddRange(data);
    }

    public void writeFloat(float f)
    {
        byte[] data = System.BitConverter.GetBytes(f);
        mBuffer.AddRange(data);
    }

    public void writeVector3(float x, float y, float z)
    {
        writeFloat(x);
        writeFloat(y);
        writeFloat(z);
    }

    public void writeVector4(float x, float y, float z, float w)
    {
        writeFloat(x);
        writeFloat(y);
        writeFloat(z);
        writeFloat(w);
    }

    public void writeString(string str)
    {
        // Writes the UTF-8 bytes followed by one zero byte, which readString uses as the end
        // marker.
        byte[] data = UTF8Encoding.UTF8.GetBytes(str);
        mBuffer.AddRange(data);
        mBuffer.Add(0);
    }

    public void writeDESString(string str)
    {

    }


    public void writeUTF8String(string str)
    {
        byte[] data = UTF8Encoding.UTF8.GetBytes(str);
        mBuffer.AddRange(data);
        mBuffer.Add(0);
    }

    public void writeBinary(byte[] bf)
    {
        mBuffer.AddRange(bf);
    }

    public void writeBinary(byte[] bf, int len)
    {
        byte[] data = new byte[len];
        System.Buffer.BlockCopy(bf, 0, data, 0, len);
        mBuffer.AddRange(data);
    }

    public int readInt8()
    {
        byte[] data = new byte[2];
        mBuffer.CopyTo(0, data, 0, 2);
        short ret = System.BitConverter.ToInt16(data, 0);
        mBuffer.RemoveRange(0, 2);
        return ret;
    }

    public int readInt16()
    {
        // Each read converts from offset 0 of a copy of the whole buffer, then removes the
        // consumed bytes so the next read starts at the following field.
        short ret = System.BitConverter.ToInt16(mBuffer.ToArray(), 0);
        mBuffer.RemoveRange(0, 2);
        return ret;
    }

    public int readInt32()
    {
        int ret = System.BitConverter.ToInt32(mBuffer.ToArray(), 0);
        mBuffer.RemoveRange(0, 4);
        return ret;
    }

    public Int64 readInt64()
    {
        Int64 ret = System.BitConverter.ToInt64(mBuffer.ToArray(), 0);
        mBuffer.RemoveRange(0, 8);
        return ret;
    }

    public bool readBool()
    {
        bool ret = System.BitConverter.ToBoolean(mBuffer.ToArray(), 0);
        mBuffer.RemoveRange(0, 1);
        return ret;
    }

    public float readFloat()
    {
        float ret = System.BitConverter.ToSingle(mBuffer.ToArray(), 0);
        mBuffer.RemoveRange(0, 4);
        return ret;
    }

    public string readString()
    {
        byte b = 0;
        // Takes the bytes up to the first zero byte and removes them together with that
        // terminator. With no zero byte, IndexOf returns -1 and the decode call throws.
        int index = mBuffer.IndexOf(b);
        string ret = System.Text.Encoding.UTF8.GetString(mBuffer.ToArray(), 0, index);
        mBuffer.RemoveRange(0, index + 1);
        return ret;
    }

    public string readUTF8String()
    {
        byte b = 0;
        int index = mBuffer.IndexOf(b);
        string ret = System.Text.UTF8Encoding.UTF8.GetString(mBuffer.ToArray(), 0, index);
        mBuffer.RemoveRange(0, index + 1);
        return ret;
    }
}
