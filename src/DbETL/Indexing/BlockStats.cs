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

    public byte[] ToBytes()
    {
        byte[] headerStructure = new byte[SerializedSize()];
        byte[] offsetB = BitConverter.GetBytes(Offset);
        System.Buffer.BlockCopy(offsetB, 0, headerStructure, 0, 8);

        byte[] lengthB = BitConverter.GetBytes(Length);
        System.Buffer.BlockCopy(lengthB, 0, headerStructure, 8, 8);

        byte[] positionB = BitConverter.GetBytes(Position);
        System.Buffer.BlockCopy(positionB, 0, headerStructure, 16, 8);

        byte[] createdB = BitConverter.GetBytes(Created);
        System.Buffer.BlockCopy(createdB, 0, headerStructure, 24, 8);

        byte[] modifiedB = BitConverter.GetBytes(Modified);
        System.Buffer.BlockCopy(modifiedB, 0, headerStructure, 32, 8);

        return headerStructure;
    }

    public void FromBytes(byte[] byteStructure_)
    {
        byte[] byteS = byteStructure_;
        Offset = BitConverter.ToInt64(byteS, 0);
        Length = BitConverter.ToInt64(byteS, 8);
        Position = BitConverter.ToInt64(byteS, 16);
        Created = BitConverter.ToInt64(byteS, 24);
        Modified = BitConverter.ToInt64(byteS, 32);
    }

    public override string ToString()
    {
        string structure = "itemCount:{0},magic:{1},versionIndex:{2},itemSize:{3},uidInfo{4}";
        return String.Format(structure, Length, Position, Offset, Created, Modified);
    }
}
