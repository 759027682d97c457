/*
 * Stores records of one fixed size after a FileHeader, so record n starts at the header size plus
 * n times the record size. Open must come first: it opens the file with FileShare.None and cuts
 * away any bytes past the counted records. Reads seek straight to a record. Append writes at the
 * end and only then raises and saves the count. Truncate lowers the count and shortens the file.
 */
using System;
using System.IO;

public sealed class RecordFile<Key, Value> : IDisposable
    where Key : IndexKey, new()
    where Value : Settings, new()
{
    private string location;
    private FileStream stream;
    /// <summary>
    /// Internal so the sorted store can read a side file's update position.
    /// </summary>
    internal FileHeader header;

    public RecordFile(string location_)
    {
        location = location_;
    }

    public void Open()
    {
        stream = new FileStream(location, FileMode.OpenOrCreate,
        FileAccess.ReadWrite, FileShare.None);
        header = new FileHeader(stream);
        // Cuts bytes beyond the saved count, such as records an Append wrote before its header
        // save was reached.
        Truncate(header.GetCount());
    }

    public void Close()
    {
        header = null;
        stream.Close();
    }

    public void Delete()
    {
        File.Delete(location);
    }

    public long Count()
    {
        return header.GetCount();
    }

    public long LastIndex()
    {
        return Count() - 1;
    }

    /// <summary>
    /// For example, with a 48-byte record, position 2 starts at 24 + 96 = 120.
    /// </summary>
    private void Seek(long nPosition_)
    {
        long offset = FileHeader.HeaderSize();
        offset += (nPosition_ * StoredItem<Key, Value>.RecordSize());
        stream.Seek(offset, SeekOrigin.Begin);
    }
    public void Truncate(long newSize_)
    {
        if (newSize_ > header.GetCount())
            throw new ArgumentOutOfRangeException();

        // The header is saved before the file is shortened; if the cut does not happen, the next
        // Open trims the extra bytes.
        header.SetCount(newSize_);
        header.Save();
        Seek(newSize_);
        stream.SetLength(stream.Position);
        stream.Flush();
    }

    public Key ReadKey(long nPosition_)
    {
        Key[] get = ReadKeys(nPosition_, 1);
        return get[0];
    }
    public Key[] ReadKeys(long nPosition_, long count_)
    {
        Key[] getMany = new Key[count_];

        for (long i = 0; i < count_; ++i)
        {
            Seek(nPosition_ + i);
            byte[] resultKeyBytes = new byte[StoredItem<Key, Value>.KeySize()];
            // Only the key prefix of each record is read, with one seek per record.
            int sizeOfRead = stream.Read(resultKeyBytes, 0, StoredItem<Key, Value>.KeySize());

            // A short read, such as at a position past the end, throws
            // ArgumentOutOfRangeException.
            if (sizeOfRead != StoredItem<Key, Value>.KeySize())
                throw new ArgumentOutOfRangeException();

            Key resultKey = new Key();
            resultKey.FromBytes(resultKeyBytes);
            getMany[i] = resultKey;
        }
        return getMany;
    }
    public StoredItem<Key, Value> ReadItem(long nPosition_)
    {
        StoredItem<Key, Value>[] get = ReadItems(nPosition_, 1);
        return get[0];
    }

    public StoredItem<Key, Value>[] ReadItems(long nPosition_, long count_)
    {
        StoredItem<Key, Value>[] getMany = new StoredItem<Key, Value>[count_];

        
        // One seek, then records are read back to back; a count of 0 returns an empty array.
        Seek(nPosition_);

        for (long i = 0; i < count_; ++i)
        {

            byte[] resultBytes = new byte[StoredItem<Key, Value>.RecordSize()];

            int sizeOfRead = stream.Read(resultBytes, 0, StoredItem<Key, Value>.RecordSize());

            if (sizeOfRead != StoredItem<Key, Value>.RecordSize())
                throw new ArgumentOutOfRangeException();

            StoredItem<Key, Value> resultItem = new StoredItem<Key, Value>();
            resultItem.Deserialize(resultBytes);
            getMany[i] = resultItem;

        }

        return getMany;
    }

    public void Append(StoredItem<Key, Value>[] addMany_)
    {
        long addCount = 0;
        stream.Seek(0, SeekOrigin.End);
        foreach (StoredItem<Key, Value> nItem in addMany_)
        {
            byte[] nByte = nItem.Serialize();
            stream.Write(nByte, 0, StoredItem<Key, Value>.RecordSize());
            ++addCount;
        }
        header.SetCount(header.GetCount() + addCount);
        header.Save();

    }

    public void AppendItem(StoredItem<Key, Value> item_)
    {
        StoredItem<Key, Value>[] singleAdd = new StoredItem<Key, Value>[1];
        singleAdd[0] = item_;
        Append(singleAdd);
    }

    public void Dispose()
    {
        if (stream != null)
            stream.Dispose();
    }
}
