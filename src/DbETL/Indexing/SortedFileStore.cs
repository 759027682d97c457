/*
 * Keeps fixed-size records in a file sorted by key, with no two keys equal, and answers lookups,
 * range reads and counts by binary search over keys read from disk. Every change is one step: cut
 * the file at a position, then append a tail of records. The cut position and the tail are first
 * written to a side file named "_TRANS" plus the store name, then replayed onto the main file, and
 * the side file is deleted. Open replays any side file left from an earlier run, and Open must
 * precede every other member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public sealed partial class SortedFileStore<Key, Value> : IDisposable
    where Key : IndexKey, new()
    where Value : Settings, new()
{
    private RecordFile<Key, Value> indexAllLog;
    private string indexPath;
    private string indexName;

    public SortedFileStore(string path_, string name_)
    {
        indexPath = path_;
        indexName = name_;
    }

    public void Open()
    {
        indexAllLog = new RecordFile<Key, Value>(Path.Combine(indexPath, indexName));
        indexAllLog.Open();
        // Runs right after opening, so a pending change is applied before any lookup reads the
        // file.
        CheckForTransaction();
    }

    public void Close()
    {
        indexAllLog.Close();
    }

    public void Delete()
    {
        indexAllLog.Delete();
    }

    private void CheckForTransaction()
    {
        string checkPath = Path.Combine(indexPath, "_TRANS" + indexName);

        if (File.Exists(checkPath))
        {
            var recoveryIndex = new RecordFile<Key, Value>(checkPath);
            recoveryIndex.Open();

            // Replays the pending change: cut the main file at the saved position, then append the
            // saved tail.
            JoinIndexFiles(recoveryIndex);

            recoveryIndex.Close();
            recoveryIndex.Delete();
        }
    }

    private void JoinIndexFiles(RecordFile<Key, Value> source)
    {
        // An update position of -1 means a pure append, with no cut.
        if (source.header.GetUpdatePosition() != -1)
            indexAllLog.Truncate(source.header.GetUpdatePosition());

        StoredItem<Key, Value>[] all = source.ReadItems(0, source.header.GetCount());

        indexAllLog.Append(all);
    }

    private RecordFile<Key, Value> TempUpdate(long location_, StoredItem<Key, Value>[] addTo_)
    {
        string transPath = Path.Combine(indexPath, "_TRANS" + indexName);

        // Only one pending change may exist; a leftover side file makes this throw instead of
        // being overwritten.
        if (File.Exists(transPath))
            throw new Exception();

        RecordFile<Key, Value> indexAllLogTrans = new RecordFile<Key, Value>(transPath);
        indexAllLogTrans.Open();

        // Set before Append because Append's header save is what writes the position to disk,
        // where recovery can read it.
        indexAllLogTrans.header.SetUpdatePosition(location_);

        indexAllLogTrans.Append(addTo_);

        return indexAllLogTrans;
    }

    private StoredItem<Key, Value>[] Sorter(StoredItem<Key, Value>[] all_)
    {
        List<StoredItem<Key, Value>> sorter = new List<StoredItem<Key, Value>>(all_);
        sorter.Sort();
        return sorter.ToArray();
    }

    /// <summary>
    /// Expects sorted input, so equal keys sit next to each other and one pass over neighbours
    /// finds them; 0 or 1 items count as unique.
    /// </summary>
    private bool IsUnique(StoredItem<Key, Value>[] all_)
    {
        for (long i = 0; i < all_.Length - 1; ++i)
            if (all_[i].CompareTo(all_[i + 1]) == 0)
                return false;

        return true;
    }

    /// <summary>
    /// Merges two key-sorted arrays into one sorted array. When both heads share a key, the new
    /// item is taken and the existing one dropped, so the new item replaces the stored one. For
    /// example, existing [5, 7] and new [4, 5] give [4, 5 (new), 7].
    /// </summary>
    private StoredItem<Key, Value>[] Combine(StoredItem<Key, Value>[] existingIdx_, StoredItem<Key, Value>[] newIdx_)
    {
        long existingPosition = 0;
        long newPosition = 0;
        long existingCount = existingIdx_.Length;
        long newCount = newIdx_.Length;
        Queue<StoredItem<Key, Value>> returnQueue = new Queue<StoredItem<Key, Value>>();

        while (existingCount > 0 || newCount > 0)
        {
            StoredItem<Key, Value> existing = null;
            StoredItem<Key, Value> newly = null;

            if (existingCount > 0)
                existing = existingIdx_[existingPosition];

            if (newCount > 0)
                newly = newIdx_[newPosition];

            StoredItem<Key, Value> win = null;

            if (existing == null)
            {
                win = newly;
                ++newPosition;
                --newCount;
            }
            else
            {
                if (newly == null)
                {
                    win = existing;
                    ++existingPosition;
                    --existingCount;
                }
                else
                {
                    if (newly.CompareTo(existing) == 0)
                    {
                        win = newly;
                        ++newPosition;
                        ++existingPosition;
                        --newCount;
                        --existingCount;
                    }
                    else
                    {
                        if (newly.CompareTo(existing) > 0)
                        {
                            win = existing;
                            ++existingPosition;
                            --existingCount;
                        }
                        else
                        {
                            if (newly.CompareTo(existing) < 0)
                            {
                                win = newly;
                                ++newPosition;
                                --newCount;
                            }
                        }
                    }
                }
            }
            returnQueue.Enqueue(win);
        }
        return returnQueue.ToArray();

    }

    public void Add(StoredItem<Key, Value> newItem_)
    {
        var newIndex = new StoredItem<Key, Value>[1];
        newIndex[0] = newItem_;
        AddRange(newIndex);
    }

    public void AddRange(StoredItem<Key, Value>[] newIndex_)
    {
        // An empty batch does nothing.
        if (newIndex_.Length == 0)
            return;

        StoredItem<Key, Value>[] newEntries = Sorter(newIndex_);

        // Duplicate keys within the batch throw ArgumentException before any file is touched.
        if (!IsUnique(newEntries))
            throw new ArgumentException();

        StoredItem<Key, Value>[] finalNewEntries;


        // Everything before the first stored key at or above the smallest new key stays as it is,
        // and everything from there on is rewritten. For example, stored [1, 3, 5, 7] and new [4,
        // 5] give index 2; the tail [5, 7] merges to [4, 5, 7], and the file becomes [1, 3, 4, 5,
        // 7].
        long compareKeysIndex = FindFirstByKey(newEntries[0].GetKey(), Relation.GreaterThan);

        if (compareKeysIndex != -1)
        {
            StoredItem<Key, Value>[] existingEntries = indexAllLog.ReadItems(compareKeysIndex, indexAllLog.Count() - compareKeysIndex);
            finalNewEntries = Combine(existingEntries, newEntries);
        }
        else
        {
            // -1 means every new key is above all stored keys, so the new items are simply
            // appended, with no cut.
            finalNewEntries = newEntries;
        }

        // The change goes to the side file first; CheckForTransaction replays it on the next Open
        // if the process stops before the side file is deleted.
        RecordFile<Key, Value> source = TempUpdate(compareKeysIndex, finalNewEntries);

        JoinIndexFiles(source);

        source.Close();
        source.Delete();
    }

    public bool Contains(Key key_)
    {
        return (FindFirstByKey(key_, Relation.Equal) != -1);
    }

    public StoredItem<Key, Value> First()
    {
        if (indexAllLog.Count() > 0)
            return indexAllLog.ReadItem(0);

        // An empty store throws a plain Exception; Last, FirstKey and LastKey behave the same way.
        throw new Exception();
    }

    public StoredItem<Key, Value> Last()
    {
        if (indexAllLog.Count() > 0)
            return indexAllLog.ReadItem(indexAllLog.LastIndex());

        throw new Exception();
    }

    public Key FirstKey()
    {
        if (indexAllLog.Count() > 0)
            return indexAllLog.ReadKey(0);

        throw new Exception();
    }

    public Key LastKey()
    {
        if (indexAllLog.Count() > 0)
            return indexAllLog.ReadKey(indexAllLog.LastIndex());

        throw new Exception();
    }

    /// <summary>
    /// Throws a plain Exception when the key is absent.
    /// </summary>
    public StoredItem<Key, Value> GetItem(Key key_)
    {
        long position = FindFirstByKey(key_, Relation.Equal);
        if (position != -1)
        {
            return indexAllLog.ReadItem(position);
        }

        throw new Exception();
    }

    /// <summary>
    /// Returns the items with begin_ &lt;= key &lt;= end_, reading from the first index at or above
    /// begin_ to the last index at or below end_. For stored [1, 5] and the range 2 to 3, these are
    /// 1 and 0, so the count is 0 and the result is empty.
    /// </summary>
    public StoredItem<Key, Value>[] GetRange(Key begin_, Key end_)
    {
        // A begin_ above end_ throws ArgumentException; CountRange and RemoveRange make the same
        // check.
        if (begin_.CompareTo(end_) > 0)
            throw new ArgumentException();

        long beginPosition = FindFirstByKey(begin_, Relation.GreaterThan);
        long endPosition = FindFirstByKey(end_, Relation.LessThan);

        // -1 on either side means begin_ is above every key or end_ is below every key.
        if ((beginPosition != -1) && (endPosition != -1))
        {
            return indexAllLog.ReadItems(beginPosition, (endPosition - beginPosition) + 1);
        }

        return new StoredItem<Key, Value>[0];
    }

    public StoredItem<Key, Value>[] GetAtOrAfter(Key key_)
    {
        long beginPosition = FindFirstByKey(key_, Relation.GreaterThan);
        if (beginPosition != -1)
        {

            return indexAllLog.ReadItems(beginPosition, indexAllLog.Count() - beginPosition);
        }
        return new StoredItem<Key, Value>[0];
    }

    public StoredItem<Key, Value>[] GetAtOrBefore(Key key_)
    {
        long endPosition = FindFirstByKey(key_, Relation.LessThan);
        if (endPosition != -1)
        {
            return indexAllLog.ReadItems(0, endPosition + 1);
        }
        return new StoredItem<Key, Value>[0];
    }

    public long Count()
    {
        return indexAllLog.Count();
    }

    public long CountRange(Key begin_, Key end_)
    {
        if (begin_.CompareTo(end_) > 0)
            throw new ArgumentException();

        long beginPosition = FindFirstByKey(begin_, Relation.GreaterThan);
        long endPosition = FindFirstByKey(end_, Relation.LessThan);

        if ((beginPosition != -1) && (endPosition != -1))
        {
            return (endPosition - beginPosition) + 1;
        }

        return 0;
    }

    public long CountFrom(Key key_)
    {
        long beginPosition = FindFirstByKey(key_, Relation.GreaterThan);
        if (beginPosition != -1)
        {
            return indexAllLog.Count() - beginPosition;
        }
        return 0;
    }

    public long CountTo(Key key_)
    {
        long endPosition = FindFirstByKey(key_, Relation.LessThan);
        if (endPosition != -1)
        {
            return endPosition + 1;
        }
        return 0;
    }

    /// <summary>
    /// Removes one record by cutting the file at its index and then re-appending the records after
    /// it. A missing key does nothing.
    /// </summary>
    public void Remove(Key key_)
    {
        long position = FindFirstByKey(key_, Relation.Equal);

        if (position == -1)
            return;

        StoredItem<Key, Value>[] newIndex = new StoredItem<Key, Value>[0];

        if ((position + 1) <= indexAllLog.LastIndex())
            newIndex = indexAllLog.ReadItems((position + 1), indexAllLog.Count() - (position + 1));

        var source = TempUpdate(position, newIndex);
        JoinIndexFiles(source);
        source.Close();
        source.Delete();
    }

    public void RemoveItem(StoredItem<Key, Value> item_)
    {
        Remove(item_.GetKey());
    }

    /// <summary>
    /// Cuts at the first key at or above key_ with an empty tail, so that record and every later
    /// one are dropped.
    /// </summary>
    public void RemoveFirst(Key key_)
    {
        long position = FindFirstByKey(key_, Relation.GreaterThan);

        if (position == -1)
            return;

        var source = TempUpdate(position, new StoredItem<Key, Value>[0]);
        JoinIndexFiles(source);

        source.Close();
        source.Delete();
    }

    /// <summary>
    /// Cuts at 0 and re-appends only the records after the last key at or below key_, so that
    /// record and every earlier one are dropped.
    /// </summary>
    public void RemoveLast(Key key_)
    {
        long position = FindFirstByKey(key_, Relation.LessThan);

        if (position == -1)
            return;

        StoredItem<Key, Value>[] newIndex = new StoredItem<Key, Value>[0];

        if ((position + 1) <= indexAllLog.LastIndex())
            newIndex = indexAllLog.ReadItems((position + 1), indexAllLog.Count() - (position + 1));

        var source = TempUpdate(0, newIndex);
        JoinIndexFiles(source);

        source.Close();
        source.Delete();
    }

    /// <summary>
    /// Cuts at the first key at or above begin_ and re-appends the records after the last key at or
    /// below end_. If no key lies in the range, begin is end plus 1, so the cut and the tail put
    /// the same records back.
    /// </summary>
    public void RemoveRange(Key begin_, Key end_)
    {
        if (begin_.CompareTo(end_) > 0)
            throw new ArgumentException();

        long beginPosition = FindFirstByKey(begin_, Relation.GreaterThan);
        long endPosition = FindFirstByKey(end_, Relation.LessThan);

        // -1 on either side means the range lies wholly outside the stored keys.
        if (beginPosition == -1 || endPosition == -1)
            return;

        StoredItem<Key, Value>[] newIndex = new StoredItem<Key, Value>[0];

        if ((endPosition + 1) <= indexAllLog.LastIndex())
            newIndex = indexAllLog.ReadItems((endPosition + 1), indexAllLog.Count() - (endPosition + 1));

        var source = TempUpdate(beginPosition, newIndex);
        JoinIndexFiles(source);

        source.Close();
        source.Delete();
    }

    /// <summary>
    /// Binary search over the stored keys. Equal finds the exact key, GreaterThan finds the
    /// smallest index whose key is at or above the search key, and LessThan finds the largest index
    /// whose key is at or below it; -1 means none. The search starts at the last index, with no
    /// upper bound yet (-1) and a step size equal to the record count.
    /// </summary>
    private long FindFirstByKey(Key searchKey_, Relation method_)
    {
        if (indexAllLog.Count() == 0)
            return -1;

        long returnPosition = -1;
        long middle = indexAllLog.LastIndex();
        long size = indexAllLog.Count();

        switch (method_)
        {
            case Relation.Equal:
                SearchKeysFirstRecurseCompare(searchKey_, middle, -1, size, ref returnPosition);
                break;
            case Relation.GreaterThan:
                SearchKeysAfterRecurseCompare(searchKey_, middle, -1, size, ref returnPosition);
                break;
            case Relation.LessThan:
                SearchKeysBeforeRecurseCompare(searchKey_, middle, -1, size, ref returnPosition);
                break;
        }

        return returnPosition;
    }

    /// <summary>
    /// begin_ holds the nearest probed index whose key is above the search key. When the probe was
    /// too low (sign_ &gt; 0), the probe returns to that index. The step size then halves, rounded
    /// up, and the probe moves down by it. For 8 records and the key at index 2, the probes go 7,
    /// 3, 1, 2. Returns false when no step remains.
    /// </summary>
    private bool GetNext(int sign_, ref long middle_, ref long begin_, ref long size_)//move in one and calc new size
    {
        if (sign_ > 0)
        {
            middle_ = begin_;
            // No probe above the key yet means the key is above every stored key, so the search
            // ends.
            if (middle_ == -1)
                return false;
        }

        bool done = false;
        while (!done)
        {
            if (size_ <= 1)
                return false;

            size_ = (size_ / 2) + (size_ % 2);
            // A step that would go below index 0 is halved again.
            if (middle_ - size_ >= 0)
            {
                done = true;
                begin_ = middle_;
                middle_ = middle_ - size_;
            }
        }

        return true;
    }

    private bool SearchKeysFirstRecurseCompare(Key searchKey_, long middle_, long begin_, long size_, ref long result_)
    {
        IndexKey tester = indexAllLog.ReadKey(middle_);
        int sign = searchKey_.CompareTo(tester);

        //Equal
        if (sign == 0)
        {
            result_ = middle_;
            return true;
        }
        else
            return GetNext(sign, ref middle_, ref begin_, ref size_) && SearchKeysFirstRecurseCompare(searchKey_, middle_, begin_, size_, ref  result_);
    }

    private bool SearchKeysAfterRecurseCompare(Key searchKey_, long middle_, long begin_, long size_, ref long result_)
    {
        IndexKey tester = indexAllLog.ReadKey(middle_);
        int sign = searchKey_.CompareTo(tester);

        //Equal
        if (sign == 0)
        {
            result_ = middle_;
            return true;
        }

        //less than
        if (sign < 0)
        {
            // A probe above the key is the answer when the key before it is below the search key,
            // or when the probe is at index 0.
            if (middle_ - 1 >= 0)
            {
                if (indexAllLog.ReadKey(middle_ - 1).CompareTo(searchKey_) < 0)
                {
                    result_ = middle_;//sucess
                    return true;
                }
            }
            else
            {
                result_ = middle_;
                return true;
            }
        }

        //keep going
        return GetNext(sign, ref middle_, ref begin_, ref size_) && SearchKeysAfterRecurseCompare(searchKey_, middle_, begin_, size_, ref  result_);
    }

    private bool SearchKeysBeforeRecurseCompare(Key searchKey_, long middle_, long begin_, long size_, ref long result_)
    {
        IndexKey tester = indexAllLog.ReadKey(middle_);
        int sign = searchKey_.CompareTo(tester);

        //Equal
        if (sign == 0)
        {
            result_ = middle_;
            return true;
        }

        //greater than
        if (sign > 0)
        {
            // Mirror of the after search: a probe below the key is the answer when the next key is
            // above it, or when the probe is at the last index.
            if (middle_ + 1 <= indexAllLog.LastIndex())
            {
                if (indexAllLog.ReadKey(middle_ + 1).CompareTo(searchKey_) > 0)
                {
                    result_ = middle_;//sucess
                    return true;
                }
            }
            else//sucess
            {
                result_ = middle_;
                return true;
            }
        }

        //keep going
        return GetNext(sign, ref middle_, ref begin_, ref size_) && SearchKeysBeforeRecurseCompare(searchKey_, middle_, begin_, size_, ref  result_);
    }

    public void Dispose()
    {
        if (indexAllLog != null)
            indexAllLog.Dispose();
    }
}
