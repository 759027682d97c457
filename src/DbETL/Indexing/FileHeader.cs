/*
 * Keeps the 24-byte header at the start of a record file: a version, an update position and a
 * record count, stored as three longs at offsets 0, 8 and 16. The setters change only memory; Save
 * writes all three back to the stream and flushes it, so callers set values and then call Save.
 */
using System;
using System.IO;

internal sealed partial class FileHeader
{
    private FileStream stream;
    private long version;
    private long updatePosition = -1;
    private long count;

    internal FileHeader(FileStream stream_)
    {
        stream = stream_;
        // A stream shorter than the header counts as new. It gets version 1, no update position
        // (-1) and zero records, and these are written at once.
        if (!Load())
        {
            SetVersion(1);
            SetUpdatePosition(-1);
            SetCount(0);
            Save();
        }
    }

    public static int HeaderSize()
    {
        return 24;//3x8 longs
    }

    public bool Load()
    {
        // Returns false instead of reading a partial header.
        if (stream.Length < HeaderSize())
            return false;

        byte[] bytes = new byte[HeaderSize()];
        stream.Seek(0, SeekOrigin.Begin);
        stream.ReadExactly(bytes, 0, HeaderSize());
        version = BitConverter.ToInt64(bytes, 0);
        updatePosition = BitConverter.ToInt64(bytes, 8);
        count = BitConverter.ToInt64(bytes, 16);
        return true;
    }

    public void Save()
    {
        byte[] bytes = new byte[HeaderSize()];
        BitConverter.GetBytes(version).CopyTo(bytes, 0);
        BitConverter.GetBytes(updatePosition).CopyTo(bytes, 8);
        BitConverter.GetBytes(count).CopyTo(bytes, 16);
        stream.Seek(0, SeekOrigin.Begin);
        stream.Write(bytes, 0, HeaderSize());
        stream.Flush();
    }

    public void SetVersion(long version_)
    {
        version = version_;
    }

    public void SetUpdatePosition(long updatePosition_)
    {
        updatePosition = updatePosition_;
    }

    public long GetUpdatePosition()
    {
        return updatePosition;
    }

    public void SetCount(long count_)
    {
        count = count_;
    }

    public long GetCount()
    {
        return count;
    }

}
