/*
 * Tests RecordFile, a file with a header and one record per item. The tests check appending,
 * reading, truncating and the errors for indexes out of range. They also check that a partial
 * record left at the end of the file is ignored on reopen. A last test checks that BlockHeader
 * keeps its fields through Serialize and its byte constructor.
 */
using System;
using System.IO;
using Xunit;

public sealed class RecordFileTests
{
    private static StoredItem<SortableKey, BlockStats> Item(long sequence_)
    {
        return new StoredItem<SortableKey, BlockStats>(new SortableKey { Sequence = sequence_ }, new BlockStats { Offset = sequence_ * 10 });
    }

    [Fact]
    public void AppendReadTruncateAndDropPartialRecord()
    {
        string path = Path.GetTempFileName();
        // GetTempFileName creates the file, so it is deleted to let the test start with no file at
        // this path.
        File.Delete(path);
        try
        {
            using (var file = new RecordFile<SortableKey, BlockStats>(path))
            {
                file.Open();
                file.Append(new[] { Item(1), Item(2) });
                file.AppendItem(Item(3));
                Assert.Equal(3, file.Count());
                Assert.Equal(2, file.ReadKey(1).Sequence);
                Assert.Equal(3, file.ReadKeys(0, 3)[2].Sequence);
                // Offset is ten times the sequence, so record index 2, which holds key 3, has
                // offset 30.
                Assert.Equal(30, file.ReadItem(2).GetValue().Offset);
                Assert.Equal(2, file.ReadItems(1, 2)[0].GetKey().Sequence);
                file.Truncate(2);
                Assert.Equal(2, file.Count());
                // After truncating to 2 records, growing back to 3 or reading index 2 throws
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => file.Truncate(3));
                Assert.Throws<ArgumentOutOfRangeException>(() => file.ReadItem(2));
                Assert.Throws<ArgumentOutOfRangeException>(() => file.ReadKey(2));
                file.Close();
            }

            // Adds three stray bytes after the last whole record.
            File.AppendAllBytes(path, new byte[] { 1, 2, 3 });
            using (var reopened = new RecordFile<SortableKey, BlockStats>(path))
            {
                reopened.Open();
                Assert.Equal(2, reopened.Count());
                Assert.Equal(20, reopened.ReadItem(1).GetValue().Offset);
                reopened.Close();
            }
            // Reopening dropped the stray bytes, so the file is exactly the header plus two
            // records.
            Assert.Equal(FileHeader.HeaderSize() + 2 * StoredItem<SortableKey, BlockStats>.RecordSize(), new FileInfo(path).Length);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void BlockHeaderRoundTripsItsSerializedFields()
    {
        var header = new BlockHeader { Offset = 1, Length = 2, Position = 3, Created = 4, Modified = 5 };
        var copy = new BlockHeader(header.Serialize());
        Assert.Equal(new long[] { 1, 2, 3, 4, 5 }, new[] { copy.Offset, copy.Length, copy.Position, copy.Created, copy.Modified });
    }
}
