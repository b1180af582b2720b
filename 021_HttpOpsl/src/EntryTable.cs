namespace HttpOpsl
{
	/// <summary>
	/// Holds up to 200 entries keyed by the hex form of their key. When full, expired entries and the oldest entry are dropped.
	/// </summary>
	internal sealed class EntryTable
	{
		private System.Collections.Hashtable entries;
		private int maxEntries;
		private SocketCloser.LockHolder syncLock;
		/// <summary>
		/// Adds a new entry to the table
		/// </summary>
		/// <param name="entry">
		/// The entry to be added.
		/// </param>
		public void Store(ExpiringEntry entry)
		{
			object lockObject;
			System.Threading.Monitor.Enter(lockObject = this.syncLock.E);
			try
			{
				// The key is the hex form of the entry's key bytes, so storing an entry with equal
				// key bytes replaces the earlier one.
				NetworkHelpers.SetItem(this.entries, entry.GetKeyHash(), entry);
				// Purging only once the count passes the limit lets the table reach 201 entries
				// briefly before at least one is removed.
				if (this.entries.Count > this.maxEntries)
				{
					this.Purge();
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(lockObject);
			}
		}
		/// <summary>
		/// Method to get the entry stored for the given key.
		/// </summary>
		/// <param name="data"></param>
		/// <returns>
		/// Returns the entry or null if it is missing or expired
		/// </returns>
		public ExpiringEntry Find(byte[] data)
		{
			string hash;
			object lockObject;
			System.Threading.Monitor.Enter(lockObject = this.syncLock.E);
			ExpiringEntry result;
			try
			{
				hash = ExpiringEntry.ComputeHash(data);
				ExpiringEntry entry = (ExpiringEntry)NetworkHelpers.GetItem(this.entries, hash);
				if (entry != null)
				{
					// Expired entries are removed on lookup, so a miss and an expiry look the same
					// to the caller.
					if (!entry.IsValid())
					{
						NetworkHelpers.SetItem(this.entries, hash, null);
						entry = null;
					}
				}
				result = entry;
			}
			finally
			{
				System.Threading.Monitor.Exit(lockObject);
			}
			return result;
		}
		/// <summary>
		/// Removes the expired entries and the oldest entry.
		/// </summary>
		private void Purge()
		{
			ExpiringEntry oldest = null;
			System.Collections.IEnumerator enumerator = (System.Collections.IEnumerator)NetworkHelpers.GetDictionaryEnumerator(this.entries);
			BracketList expired = new BracketList();
			while (enumerator.MoveNext())
			{
				string key = (string)enumerator.Current;
				ExpiringEntry entry = (ExpiringEntry)NetworkHelpers.GetItem(this.entries, key);
				if (!entry.IsValid())
				{
					SequencePipeline.AddUnique<object, System.Collections.ArrayList>(expired, key, 659, 'ʰ');
				}
				// The oldest entry is removed even if still valid, so every purge frees at least
				// one slot.
				if (entry.IsOlderThan(oldest))
				{
					oldest = entry;
				}
			}
			if (oldest != null)
			{
				// Removing the oldest before the expired keys is harmless when it is also in the
				// expired list, since setting a missing key to null again changes nothing.
				NetworkHelpers.SetItem(this.entries, oldest.GetKeyHash(), null);
			}
			// Removals are deferred until after the scan because changing the Hashtable while
			// enumerating it would invalidate the enumerator.
			for (int i = 0; i < expired.GetCount(); i++)
			{
				NetworkHelpers.SetItem(this.entries, (string)expired.GetItem(i), null);
			}
		}
		/// <summary>
		/// The table is designed to hold a max of 200 entries.
		/// </summary>
		public EntryTable()
		{
			this.entries = new System.Collections.Hashtable();
			this.syncLock.E = new object();
			this.maxEntries = 200;
		}
	}
}
