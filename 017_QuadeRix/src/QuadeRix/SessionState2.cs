using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Holds the cipher suite, a connected flag and a record sequence counter for one secure
    /// session.
    /// </summary>
    internal sealed class SessionState2
    {
        public CipherSuite Channel;

        private bool connected;

        private UpperFunction.PackedInfo info;

        public void SetChannelFromId(int id)
        {
            Channel = CipherSuite.FindById(id);
        }

        public void SetChannel(CipherSuite suite)
        {
            // Stores a clone, so later changes to the caller's suite do not reach this session.
            Channel = suite.CloneSuite();
        }

        public int GetCounter()
        {
            return info.Flags;
        }

        public void SetCounter(int value)
        {
            info.Flags = value;
        }

        /// <summary>
        /// Marks the session connected and restarts the sequence at 0; the counter value in Flags
        /// is left unchanged.
        /// </summary>
        public void Reset()
        {
            connected = true;
            info.Position = 0L;
        }

        public bool IsConnected()
        {
            return connected;
        }

        /// <summary>
        /// Returns the current sequence number, then advances it, so the first call after Reset
        /// yields 0, then 1, 2 and so on.
        /// </summary>
        public long NextSequence()
        {
            long current = info.Position;
            info.Position = current + 1L;
            return current;
        }

        /// <summary>
        /// Requires Channel to be set first; the bytes only become the suite's MAC key.
        /// </summary>
        public void Send(byte[] data)
        {
            Channel.SetMacKey(data);
        }

        public void Exchange(byte[] key, byte[] iv)
        {
            Channel.SetKeyAndIv(key, iv);
        }

        public SessionState2()
        {
            connected = false;
            info.Position = 0L;
        }
    }

    /// <summary>
    /// One cached session entry, whose creation time in Unix milliseconds is kept in record.Size.
    /// </summary>
    internal sealed class CacheEntry
    {
        /// <summary>
        /// 36,000,000 ms is ten hours; static, so changing it affects every entry at once.
        /// </summary>
        public static long LifetimeMs = 36000000L;

        private byte[] key;

        private MelmeTro.help.mft.pg_certificateintro_rst.PageRecord record = new MelmeTro.help.mft.pg_certificateintro_rst.PageRecord();

        public CacheEntry(byte[] key, byte[] value)
        {
            this.key = key;
            record.Bytes = value;
            record.Size = UtilityHelpers.CurrentUnixMillis();
        }

        public byte[] GetKey()
        {
            return key;
        }

        public byte[] GetRawValue()
        {
            return record.Bytes;
        }

        public void SetLabel(string label)
        {
            record.Text = label;
        }

        public bool MatchesLabel(string label)
        {
            if (label == null)
            {
                return false;
            }
            return TextHelper2.Matches<string, string>(label, record.Text, 116, 67);
        }

        public string GetKeyString()
        {
            return ToKeyString(key);
        }

        /// <summary>
        /// A null or empty key counts as expired, so such entries are never served from the cache.
        /// </summary>
        public bool IsFresh()
        {
            if (key == null || key.Length == 0)
            {
                return false;
            }
            return UtilityHelpers.CurrentUnixMillis() < record.Size + LifetimeMs;
        }

        /// <summary>
        /// A null other counts as newer, which lets Evict start its search with no oldest entry.
        /// </summary>
        public bool IsOlderThan(CacheEntry other)
        {
            if (other == null)
            {
                return true;
            }
            return record.Size < other.record.Size;
        }

        public static string ToKeyString(byte[] data)
        {
            return EncodingHelper.DecodePlatformText(MultiFormatCodec.EncodeBytesToHex(data, true));
        }

        /// <summary>
        /// Byte-by-byte comparison; a null argument throws rather than returning false.
        /// </summary>
        public bool KeyEquals(byte[] other)
        {
            if (other.Length != key.Length)
            {
                return false;
            }
            for (int index = 0; index < other.Length; index++)
            {
                if (other[index] != key[index])
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Hashtable of entries keyed by the key's text form, with every access done under one lock
    /// object.
    /// </summary>
    internal sealed class CacheManager
    {
        public const int DefaultCapacity = 200;

        private int capacity;

        private RsbItemRepeater.ControlState state;

        public int GetCapacity()
        {
            return capacity;
        }

        public void SetCapacity(int value)
        {
            capacity = value;
        }

        /// <summary>
        /// Adding an existing key replaces its entry; exceeding capacity triggers a single eviction
        /// pass.
        /// </summary>
        public void Add(CacheEntry entry)
        {
            object sync = state.Context;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync, 'Ή', 928);
            try
            {
                NetworkHelper.SetDictionaryValue((IDictionary)state.Properties, entry.GetKeyString(), entry);
                if (NetworkHelper.GetDictionaryCount((IDictionary)state.Properties) > capacity)
                {
                    Evict();
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(sync, 'Ż', 380);
            }
        }

        /// <summary>
        /// An expired entry is removed on lookup and null is returned, the same as for a missing
        /// key.
        /// </summary>
        public CacheEntry Get(byte[] key)
        {
            CacheEntry result;
            object sync = state.Context;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync, 'ɽ', 596);
            try
            {
                string keyText = CacheEntry.ToKeyString(key);
                CacheEntry entry = (CacheEntry)NetworkHelper.GetDictionaryValue((IDictionary)state.Properties, keyText);
                if (entry != null && !entry.IsFresh())
                {
                    NetworkHelper.SetDictionaryValue((IDictionary)state.Properties, keyText, null);
                    entry = null;
                }
                result = entry;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(sync, 'ϩ', 1006);
            }
            return result;
        }

        /// <summary>
        /// Removes the oldest entry plus every expired one; removals are deferred until after
        /// enumeration because the table cannot change while it is being enumerated.
        /// </summary>
        private void Evict()
        {
            CacheEntry oldest = null;
            IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator((IDictionary)state.Properties);
            ElementList expired = new ElementList();
            while (keys.MoveNext())
            {
                string keyText = (string)keys.Current;
                CacheEntry entry = (CacheEntry)NetworkHelper.GetDictionaryValue((IDictionary)state.Properties, keyText);
                if (!entry.IsFresh())
                {
                    SessionHandler.CollectState<ArrayList, object>(expired, keyText, 974, 939);
                }
                if (entry.IsOlderThan(oldest))
                {
                    oldest = entry;
                }
            }
            // Runs even if expired entries were found, so one live entry may be dropped together
            // with them.
            if (oldest != null)
            {
                NetworkHelper.SetDictionaryValue((IDictionary)state.Properties, oldest.GetKeyString(), null);
            }
            for (int index = 0; index < expired.GetCount(); index++)
            {
                NetworkHelper.SetDictionaryValue((IDictionary)state.Properties, (string)expired.GetItem(index), null);
            }
        }

        public CacheManager()
        {
            state = new RsbItemRepeater.ControlState();
            state.Properties = new Hashtable();
            state.Context = new object();
            capacity = DefaultCapacity;
        }

        /// <summary>
        /// Returns the calendar's week number only when salt XOR key equals 123; otherwise returns
        /// salt.
        /// </summary>
        internal static int WeekOfYear<T0>(T0 calendar, DateTime time, System.Globalization.CalendarWeekRule rule, DayOfWeek firstDay, char key, int salt) where T0 : System.Globalization.Calendar
        {
            if ((salt ^ key) - 123 == 0)
            {
                return calendar.GetWeekOfYear(time, rule, firstDay);
            }
            return salt;
        }
    }
}
