/*
 * Fixed-size binary header of five long fields, turned to and from a 40-byte array with
 * BitConverter, so the byte order is that of the running machine. Serialize and Deserialize use
 * the same offsets, so one reverses the other.
 */
using System;
using System.Collections.Generic;
using System.Text;

public sealed class BlockHeader
{
    public long Version;
    public long Offset;
    public long Length;
    public long Position;
    public long Created;
    public long Modified;

    public BlockHeader()
    {
    }

    public BlockHeader(byte[] bytes)
    {
        Deserialize(bytes);
    }

    public static int SerializedSize()
    {
        return 40;//5x8 longs
    }

    public override string ToString()
    {
        string structure = "itemCount:{0},magic:{1},versionIndex:{2},itemSize:{3},uidInfo{4}";
        return String.Format(structure, Offset, Length, Position, Created, Modified);
    }

    private void PutLong(long value_, ref byte[] into_, int offset_)
    {
        byte[] converted = BitConverter.GetBytes(value_);
        converted.CopyTo(into_, offset_);
    }

    private long GetLong(ref byte[] from_, int offset_)
    {
        return BitConverter.ToInt64(from_, offset_);
    }

    /// <summary>
    /// Each field takes 8 bytes in the order Offset, Length, Position, Created, Modified, at
    /// offsets 0, 8, 16, 24 and 32.
    /// </summary>
    public byte[] Serialize()
    {
        byte[] bytes = new byte[SerializedSize()];
        PutLong(Offset, ref bytes, 0);
        PutLong(Length, ref bytes, 8);
        PutLong(Position, ref bytes, 16);
        PutLong(Created, ref bytes, 24);
        PutLong(Modified, ref bytes, 32);
        return bytes;
    }

    /// <summary>
    /// The array must hold at least 40 bytes; a shorter one makes BitConverter throw.
    /// </summary>
    public void Deserialize(byte[] bytes)
    {
        Offset = GetLong(ref bytes, 0);
        Length = GetLong(ref bytes, 8);
        Position = GetLong(ref bytes, 16);
        Created = GetLong(ref bytes, 24);
        Modified = GetLong(ref bytes, 32);
    }

}
