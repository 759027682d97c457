/*
 * Tests SortedFileStore with one temporary folder per test instance, deleted again in Dispose. The
 * Open helper opens a store by name and adds the given keys, each with Length set to ten times the
 * key. Calling it with no keys just reopens what is on disk. The tests cover sorting, replacing a
 * key's value, lookups, empty stores, inclusive ranges and counts, removal, finishing an
 * interrupted update on open, and search results for stores of 1 to 9 items.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public sealed class SortedFileStoreTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so no two tests share a folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private static SortableKey Key(long sequence_)
    {
        return new SortableKey { Sequence = sequence_ };
    }

    private static StoredItem<SortableKey, BlockStats> Item(long sequence_, long length_)
    {
        return new StoredItem<SortableKey, BlockStats>(Key(sequence_), new BlockStats { Length = length_ });
    }

    private static long[] Keys(StoredItem<SortableKey, BlockStats>[] items_)
    {
        return items_.Select(item => item.GetKey().Sequence).ToArray();
    }

    /// <summary>
    /// Length is key times 10, so key 20 has Length 200.
    /// </summary>
    private SortedFileStore<SortableKey, BlockStats> Open(string name_, params long[] keys_)
    {
        var store = new SortedFileStore<SortableKey, BlockStats>(folder, name_);
        store.Open();
        store.AddRange(keys_.Select(key => Item(key, key * 10)).ToArray());
        return store;
    }

    /// <summary>
    /// Key(long.MinValue) is at or below every key, so this returns all stored keys in order.
    /// </summary>
    private static long[] All(SortedFileStore<SortableKey, BlockStats> store_)
    {
        return Keys(store_.GetAtOrAfter(Key(long.MinValue)));
    }

    [Fact]
    public void AddAndAddRangeKeepKeysSortedAndPersist()
    {
        using (var store = Open("store", 30, 10, 20))
        {
            Assert.Equal(new long[] { 10, 20, 30 }, All(store));
            store.Add(Item(25, 1));
            // Adding key 20 again replaces its value with 99 instead of storing a second copy.
            store.AddRange(new[] { Item(40, 1), Item(20, 99) });
            Assert.Equal(new long[] { 10, 20, 25, 30, 40 }, All(store));
            Assert.Equal(99, store.GetItem(Key(20)).GetValue().Length);
            // A key that appears twice in one batch throws ArgumentException.
            Assert.Throws<ArgumentException>(() => store.AddRange(new[] { Item(50, 1), Item(50, 2) }));
            store.Close();
        }

        // Opening with no keys only reads what the first store saved.
        using (var reopened = Open("store"))
        {
            Assert.Equal(new long[] { 10, 20, 25, 30, 40 }, All(reopened));
            Assert.Equal(99, reopened.GetItem(Key(20)).GetValue().Length);
        }
    }

    [Fact]
    public void ContainsAndGetItem()
    {
        using var store = Open("store", 10, 20, 30);
        Assert.True(store.Contains(Key(20)));
        Assert.False(store.Contains(Key(25)));
        Assert.Equal(200, store.GetItem(Key(20)).GetValue().Length);
        // Assert.Throws needs the exact type, so GetItem on a missing key throws System.Exception
        // itself.
        Assert.Throws<Exception>(() => store.GetItem(Key(25)));
    }

    [Fact]
    public void EndsOfStoreAndOfEmptyStore()
    {
        using var store = Open("store", 20, 10, 30);
        Assert.Equal(10, store.First().GetKey().Sequence);
        Assert.Equal(300, store.Last().GetValue().Length);
        Assert.Equal(10, store.FirstKey().Sequence);
        Assert.Equal(30, store.LastKey().Sequence);

        using var empty = Open("empty");
        Assert.Throws<Exception>(() => empty.First());
        Assert.Throws<Exception>(() => empty.Last());
        Assert.Throws<Exception>(() => empty.FirstKey());
        Assert.Throws<Exception>(() => empty.LastKey());
    }

    [Fact]
    public void RangesAndCounts()
    {
        using var store = Open("store", 10, 20, 30, 40, 50);
        Assert.Equal(new long[] { 20, 30, 40 }, Keys(store.GetRange(Key(20), Key(40))));
        // Range bounds need not be stored keys and are inclusive: 15 to 35 gives 20 and 30.
        Assert.Equal(new long[] { 20, 30 }, Keys(store.GetRange(Key(15), Key(35))));
        // No key lies between 21 and 29, so the result is empty.
        Assert.Empty(store.GetRange(Key(21), Key(29)));
        Assert.Equal(2, store.CountRange(Key(15), Key(35)));
        Assert.Equal(new long[] { 30, 40, 50 }, Keys(store.GetAtOrAfter(Key(25))));
        Assert.Equal(3, store.CountFrom(Key(30)));
        Assert.Equal(new long[] { 10, 20, 30 }, Keys(store.GetAtOrBefore(Key(35))));
        // CountTo includes the bound, so keys 10, 20 and 30 give 3.
        Assert.Equal(3, store.CountTo(Key(30)));
        Assert.Equal(5, store.Count());
        Assert.Throws<ArgumentException>(() => store.GetRange(Key(40), Key(20)));
        Assert.Throws<ArgumentException>(() => store.CountRange(Key(40), Key(20)));
    }

    [Fact]
    public void Removal()
    {
        using var store = Open("store", 10, 20, 30, 40, 50, 60, 70, 80, 90);
        store.Remove(Key(50));
        // Key 20 is removed even though this item's Length 0 is not the stored 200.
        store.RemoveItem(Item(20, 0));
        Assert.Equal(new long[] { 10, 30, 40, 60, 70, 80, 90 }, All(store));
        // Keys 80 and 90, the ones above 75, are removed.
        store.RemoveFirst(Key(75));
        Assert.Equal(new long[] { 10, 30, 40, 60, 70 }, All(store));
        // Keys 10 and 30 are removed, which includes the bound 30.
        store.RemoveLast(Key(30));
        Assert.Equal(new long[] { 40, 60, 70 }, All(store));
        // Keys 40 and 60 lie within 40 to 65 and are removed.
        store.RemoveRange(Key(40), Key(65));
        Assert.Equal(new long[] { 70 }, All(store));
        Assert.Throws<ArgumentException>(() => store.RemoveRange(Key(70), Key(40)));
    }

    [Fact]
    public void OpenAppliesAnInterruptedUpdate()
    {
        Open("store", 10, 20, 30).Close();
        // The update file sits in the same folder as the store and is named _TRANS followed by the
        // store name.
        string transPath = Path.Combine(folder, "_TRANSstore");
        var trans = new RecordFile<SortableKey, BlockStats>(transPath);
        trans.Open();
        // Update position 1 with records 25 and 30 means the store keeps 10 and then takes 25 and
        // 30 from this file; the asserts below check this and that the file is deleted.
        trans.header.SetUpdatePosition(1);
        trans.Append(new[] { Item(25, 1), Item(30, 2) });
        trans.Close();

        using var store = Open("store");
        Assert.Equal(new long[] { 10, 25, 30 }, All(store));
        Assert.Equal(2, store.Last().GetValue().Length);
        Assert.False(File.Exists(transPath));
    }

    [Fact]
    public void SearchAgreesWithStoredKeysForEverySize()
    {
        // Keys are added in descending order. Probes step by 5 from 5 to just past the largest
        // key, so they hit both stored keys and the gaps between them.
        for (int size = 1; size <= 9; ++size)
        {
            long[] keys = Enumerable.Range(1, size).Select(i => i * 10L).ToArray();
            using var store = Open("store" + size, keys.Reverse().ToArray());
            for (long probe = 5; probe <= size * 10 + 5; probe += 5)
            {
                Assert.Equal(keys.Contains(probe), store.Contains(Key(probe)));
                // With size 3 and probe 15, CountFrom should be 2 and CountTo 1.
                Assert.Equal(keys.Count(key => key >= probe), store.CountFrom(Key(probe)));
                Assert.Equal(keys.Count(key => key <= probe), store.CountTo(Key(probe)));
            }
        }
    }
}
