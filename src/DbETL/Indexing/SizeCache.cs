internal static partial class SizeCache<Key, Value>
    where Key : IndexKey, new()
    where Value : Settings, new()
{
    /// <summary>
    /// -1 means not yet computed. Each closed generic type has its own copies of these fields.
    /// </summary>
    private static int keyByteCount = -1;
    private static int valueByteCount = -1;
    private static int itemByteCount = -1;

    public static int GetTotalSize()
    {
        if (itemByteCount == -1)
            itemByteCount = KeyByteCount() + ValueByteCount();

        return itemByteCount;
    }

    /// <summary>
    /// Sizes come from a fresh default Key or Value, so SerializedSize must not depend on instance
    /// contents.
    /// </summary>
    public static int KeyByteCount()
    {
        if (keyByteCount == -1)
            keyByteCount = new Key().SerializedSize();

        return keyByteCount;
    }

    public static int ValueByteCount()
    {
        if (valueByteCount == -1)
            valueByteCount = new Value().SerializedSize();

        return valueByteCount;
    }
}
