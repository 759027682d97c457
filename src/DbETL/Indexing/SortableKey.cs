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
}
