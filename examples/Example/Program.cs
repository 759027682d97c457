/*
 * Shows a sorted file store on disk. The program takes the folder from the first argument or makes
 * a new temporary one. It opens a store named "blocks" there and adds five items out of order. It
 * then prints the whole store and one key range, and removes one item. Finally it opens the same
 * folder and name again to show that the count and the first and last keys were kept.
 */
using System;
using System.IO;

string folder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory().FullName;
Directory.CreateDirectory(folder);

SortableKey Key(long sequence_) => new SortableKey { Sequence = sequence_ };
StoredItem<SortableKey, BlockStats> Item(long sequence_) =>
    new StoredItem<SortableKey, BlockStats>(Key(sequence_), new BlockStats { Offset = sequence_ * 100, Length = 100 });
void Print(StoredItem<SortableKey, BlockStats>[] items_)
{
    foreach (var item in items_)
        Console.WriteLine("  " + item.GetKey().Sequence + " => offset " + item.GetValue().Offset + ", length " + item.GetValue().Length);
}

using (var store = new SortedFileStore<SortableKey, BlockStats>(folder, "blocks"))
{
    store.Open();
    Console.WriteLine("Store in " + folder + " holds " + store.Count() + " items");

    // On an empty store start is 1, so keys 1, 11, 21, 31 and 41 are added; on a rerun the new
    // keys begin just after the last stored key.
    long start = store.Count() > 0 ? store.LastKey().Sequence + 1 : 1;
    store.AddRange(new[] { Item(start + 40), Item(start + 10), Item(start + 30), Item(start), Item(start + 20) });
    Console.WriteLine("In stored order:");
    // Key(long.MinValue) is at or below every key, so this prints the whole store in key order.
    Print(store.GetAtOrAfter(Key(long.MinValue)));

    // With start 1 the range is 6 to 36, so it holds keys 11, 21 and 31 and CountRange gives 3.
    Console.WriteLine("GetRange(" + (start + 5) + ", " + (start + 35) + "), CountRange = " + store.CountRange(Key(start + 5), Key(start + 35)) + ":");
    Print(store.GetRange(Key(start + 5), Key(start + 35)));

    store.Remove(Key(start + 20));
    Console.WriteLine("Removed " + (start + 20));
    store.Close();
}

using (var store = new SortedFileStore<SortableKey, BlockStats>(folder, "blocks"))
{
    store.Open();
    Console.WriteLine("Reopened: Count = " + store.Count() + ", First = " + store.FirstKey().Sequence + ", Last = " + store.LastKey().Sequence);
    store.Close();
}
