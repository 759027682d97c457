/*
 * Pairs a key with a value and turns them into one fixed-size record: key bytes first, value bytes
 * right after, with sizes taken once per type from SizeCache. Items order by key alone, which the
 * store's sorting and merging rely on.
 */
using System;

public sealed partial class StoredItem<Key, Value> : IComparable<StoredItem<Key, Value>>
    where Key : IndexKey, new()
    where Value : Settings, new()
{
    private Key key;
    private Value value;

    public StoredItem()
    {
    }

    public StoredItem(Key key_, Value value_)
    {
        SetKey(key_);
        SetValue(value_);
    }

    public StoredItem(byte[] bytes_)
    {
        Deserialize(bytes_);
    }

    public void SetKey(Key key_)
    {
        key = key_;
    }

    public Key GetKey()
    {
        return key;
    }

    public void SetValue(Value value_)
    {
        value = value_;
    }

    public Value GetValue()
    {
        return value;
    }

    public static int RecordSize()
    {
        return SizeCache<Key, Value>.GetTotalSize();
    }

    public static int KeySize()
    {
        return SizeCache<Key, Value>.KeyByteCount();
    }

    public static int ValueSize()
    {
        return SizeCache<Key, Value>.ValueByteCount();
    }

    public byte[] Serialize()
    {
        byte[] bytes = new byte[RecordSize()];
        // Copies exactly KeySize and ValueSize bytes, so ToBytes must return at least that many.
        Buffer.BlockCopy(GetKey().ToBytes(), 0, bytes, 0, KeySize());
        Buffer.BlockCopy(GetValue().ToBytes(), 0, bytes, KeySize(), ValueSize());
        return bytes;
    }

    public void Deserialize(byte[] bytes_)
    {
        byte[] keyBytes = new byte[KeySize()];
        Buffer.BlockCopy(bytes_, 0, keyBytes, 0, KeySize());
        // Replaces the key and value with fresh instances filled from the bytes.
        SetKey(new Key());
        GetKey().FromBytes(keyBytes);

        byte[] valueBytes = new byte[ValueSize()];
        Buffer.BlockCopy(bytes_, KeySize(), valueBytes, 0, ValueSize());
        SetValue(new Value());
        GetValue().FromBytes(valueBytes);
    }

    /// <summary>
    /// Two items with equal keys compare as 0, whatever their values.
    /// </summary>
    public int CompareTo(StoredItem<Key, Value> other)
    {
        return GetKey().CompareTo(other.GetKey());
    }
}
