using System.Collections;

namespace SyleNia {
  /// <summary>
  /// Cache of entries keyed by the hash of their data.
  /// </summary>
  /// <remarks>
  /// Expired entries are removed when they are looked up, and the cache is cleaned
  /// when it grows beyond its maximum number of entries.
  /// </remarks>
  internal sealed class CacheManager {
    /// <summary>
    /// Default limit; once the count exceeds this, a store triggers cleaning.
    /// </summary>
    public const int MaxEntries = 200;

    #region underlying dictionary
    private ExtendedHashtable _dictionary;
    #endregion

    #region thread locking
    private object _syncRoot;
    #endregion

    #region capacity
    /// <summary>
    /// Only the E field is used here, as the current maximum number of entries.
    /// </summary>
    private ZipWriterFacade.WriterState _capacity;
    #endregion

    #region ctor
    public CacheManager() {
      _capacity = new ZipWriterFacade.WriterState();
      _dictionary = new ExtendedHashtable();
      _syncRoot = new object();
      _capacity.E = MaxEntries;
    }
    #endregion

    // gets the maximum number of entries
    public int GetMaxEntries() {
      return _capacity.E;
    }

    // sets the maximum number of entries
    public void SetMaxEntries(int maxEntries) {
      // No range check, so zero or a negative value makes every later store trigger a clean.
      _capacity.E = maxEntries;
    }

    // adds an entry under the key derived from its data
    public void Store(CacheEntry entry) {
      lock (_syncRoot) {
        // An entry whose data hashes to an existing key replaces that entry.
        SystemHelpers2.SetDictionaryValue(_dictionary, entry.GetKeyString(), entry);

        // clean expired entries to prevent the cache from growing
        if (SystemHelpers2.GetDictionaryCount(_dictionary) > _capacity.E) CleanOutdated();
      }
    }

    // gets the entry for the specified data
    // returns null if there is no valid entry
    public CacheEntry Lookup(byte[] data) {
      lock (_syncRoot) {
        string key = CacheEntry.ToKey(data);
        CacheEntry entry = (CacheEntry)SystemHelpers2.GetDictionaryValue(_dictionary, key);
        if (entry != null && !entry.IsValid()) {
          // The expired entry is dropped by setting its key to null, so a later lookup of the same
          // data misses.
          SystemHelpers2.SetDictionaryValue(_dictionary, key, null);
          entry = null;
        }
        return entry;
      }
    }

    // removes expired entries and the oldest entry
    private void CleanOutdated() {
      CacheEntry oldest = null;
      // Entries are only ever removed, never added, during the walk, and removals happen after it
      // ends.
      IEnumerator keys = (IEnumerator)SystemHelpers2.GetKeysEnumerator(_dictionary);

      // store all expired keys in list to prevent collection modification while enumerating elements
      ObjectList outdated = new ObjectList();

      while (keys.MoveNext()) {
        string key = (string)keys.Current;
        CacheEntry entry = (CacheEntry)SystemHelpers2.GetDictionaryValue(_dictionary, key);
        // An entry can be both expired and the oldest, so its key may be set to null twice, which
        // is harmless.
        if (!entry.IsValid()) outdated.Add(key);
        // With oldest still null the first entry always wins, so one entry is removed whenever the
        // cache is non-empty.
        if (entry.IsOlderThan(oldest)) oldest = entry;
      }

      // The oldest entry goes even if it is still valid, so each clean shrinks the count by at
      // least one.
      if (oldest != null) SystemHelpers2.SetDictionaryValue(_dictionary, oldest.GetKeyString(), null);

      for (int i = 0; i < outdated.GetCount(); i++) {
        SystemHelpers2.SetDictionaryValue(_dictionary, (string)outdated.GetValue(i), null);
      }
    }
  }
}
