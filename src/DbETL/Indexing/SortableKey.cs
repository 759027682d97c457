/*
 * Index key of one long, ordered by Sequence and stored as its 8 BitConverter bytes. CompareTo
 * casts the other key to SortableKey, so the other key must be one.
 */
using System;

internal sealed partial class SortableKey : IComparable<IndexKey>, IndexKey
{
    public long Sequence;

    public SortableKey()
    {
    }

    public int CompareTo(IndexKey other)
    {
        return Sequence.CompareTo(((SortableKey)other).Sequence);
    }

    public int SerializedSize()
    {
        return 8;
    }

    public byte[] ToBytes()
    {
        return BitConverter.GetBytes(Sequence);
    }

    public void FromBytes(byte[] bytes_)
    {
        Sequence = BitConverter.ToInt64(bytes_, 0);
    }
}
