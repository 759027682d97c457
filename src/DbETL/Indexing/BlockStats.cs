/*
 * Stats record with the same five long fields and the same 40-byte layout as BlockHeader. Deriving
 * from Settings lets it serve as the Value part of a stored record, whose byte count the stores
 * take from SerializedSize.
 */
using System;
using System.Text;

internal sealed class BlockStats : Settings
{
    public long Offset;
    public long Length;
    public long Position;
    public long Created;
    public long Modified;

    public BlockStats()
    {    }

    public int SerializedSize()
    {
        return 40;//5x8
    }

    /// <summary>
    /// Writes each field's 8 bytes at offsets 0, 8, 16, 24 and 32. FromBytes reads them back at the
    /// same offsets, so a ToBytes result round-trips.
    /// </summary>
    public byte[] ToBytes()
    {
        byte[] headerStructure = new byte[SerializedSize()];
        Buffer.BlockCopy(BitConverter.GetBytes(Offset), 0, headerStructure, 0, 8);

        Buffer.BlockCopy(BitConverter.GetBytes(Length), 0, headerStructure, 8, 8);

        Buffer.BlockCopy(BitConverter.GetBytes(Position), 0, headerStructure, 16, 8);

        Buffer.BlockCopy(BitConverter.GetBytes(Created), 0, headerStructure, 24, 8);

        Buffer.BlockCopy(BitConverter.GetBytes(Modified), 0, headerStructure, 32, 8);

        return headerStructure;
    }

    public void FromBytes(byte[] byteStructure_)
    {
        Offset = BitConverter.ToInt64(byteStructure_, 0);
        Length = BitConverter.ToInt64(byteStructure_, 8);
        Position = BitConverter.ToInt64(byteStructure_, 16);
        Created = BitConverter.ToInt64(byteStructure_, 24);
        Modified = BitConverter.ToInt64(byteStructure_, 32);
    }

    public override string ToString()
    {
        string structure = "itemCount:{0},magic:{1},versionIndex:{2},itemSize:{3},uidInfo{4}";
        return String.Format(structure, Length, Position, Offset, Created, Modified);
    }
}
