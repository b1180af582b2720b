using System;
using System.Threading;

namespace QuadeRix
{
    internal sealed class CacheEntry2
    {
        private byte[] payload;
        private byte[] signature;
        private long createdAt;
        CDataMySqlProvider.ProviderInfo info = new CDataMySqlProvider.ProviderInfo();

        public CacheEntry2(byte[] a, byte[] d) { payload = a; signature = d; createdAt = ArrayUtil.A(); }
        public byte[] GetPayload() { return payload; }
        public byte[] GetSignature() { return signature; }
        public void SetKey(string a) { this.info.Value = (string)a; }
        public bool MatchesKey(string a) { return a != null ? TextHelper2.Matches<string, string>(a, info.Value, 700, 651) : false; }

        public string GetKey() { return CacheEntry2.ComputeKey(payload) as string; }
        /// <summary>
        /// An entry with a null or empty payload is never fresh, whatever its age.
        /// </summary>
        public bool IsFresh() { return payload != null && payload.Length != 0 && ArrayUtil.A() < createdAt + CacheEntry2.LifetimeTicks; }
        /// <summary>
        /// A null argument counts as newer, so any entry is older than nothing; Evict relies on
        /// this to seed its search.
        /// </summary>
        public bool IsOlderThan(CacheEntry2 a) { return !(a != null) ? true : createdAt < a.createdAt; }

        public static string ComputeKey(byte[] a) { return DataCodec.DecodeAsciiOrLatin1(CompressionStream.EncodeBytesToHex(a, true)) as string; }

        /// <summary>
        /// Throws if the argument is null.
        /// </summary>
        public bool SamePayload(byte[] a) { if (a.Length != payload.Length) { return false; } for (int d = 0; d < a.Length; d++) if (a[d] != payload[d]) { return false; } return true; }

        public static long LifetimeTicks = 36000000L;
    }

    internal sealed class EntryCache
    {
        internal static System.IO.FileInfo[] GetFiles<T0>(T0 directory, int key1, int key2) where T0 : class { return (directory as System.IO.DirectoryInfo).GetFiles(); }
        public const int MaxEntries = 0xC8;
        private object sync;
        RecordCounterBase.CacheSettings settings;

        public int GetCapacity() { return settings.H; }
        public void SetCapacity(int a) { this.settings.H = a; }

        /// <summary>
        /// Storing under an existing key replaces the entry; eviction runs only once the count
        /// exceeds the capacity.
        /// </summary>
        public void Store(CacheEntry2 a) { Monitor.Enter(sync); try { NetworkHelpers.SetValue(settings.P, a.GetKey(), a); if (NetworkHelpers.GetCount(settings.P) > settings.H) { this.Evict(); } } finally { Monitor.Exit(sync); } }
        /// <summary>
        /// A stale entry found here is removed and reported as a miss, so callers only ever receive
        /// fresh entries.
        /// </summary>
        public CacheEntry2 Find(byte[] a) { object b; string c; Monitor.Enter(sync); try { c = CacheEntry2.ComputeKey(a) as string; CacheEntry2 e = NetworkHelpers.GetValue(settings.P, c) as CacheEntry2; if (e != null) { if (e.IsFresh() == false) { NetworkHelpers.SetValue(settings.P, c, null); e = null; } } b = e; } finally { Monitor.Exit(sync); } return b as CacheEntry2; }

        /// <summary>
        /// Removes the single oldest entry plus every stale one, so one call may free several
        /// slots.
        /// </summary>
        void Evict()
        {
            CacheEntry2 d = null;
            UntypedList j = new UntypedList();
            for (System.Collections.IEnumerator c = NetworkHelpers.GetDictionaryEnumerator(this.settings.P); c.MoveNext();)
            {
                string w = (string)c.Current;
                CacheEntry2 W = NetworkHelpers.GetValue(this.settings.P, w) as CacheEntry2;
                // Stale keys are only collected here, since changing the table while enumerating
                // it would break the enumerator.
                if (W.IsFresh() == false) { SessionHandler.CollectState<System.Collections.ArrayList, object>(j, w, 930, 967); }
                if (W.IsOlderThan(d as CacheEntry2)) { d = W as CacheEntry2; }
            }
            if (null != d) { NetworkHelpers.SetValue(this.settings.P, ((CacheEntry2)d).GetKey(), null); }
            for (int k = 0; k < j.CountItems(); k++) { NetworkHelpers.SetValue(this.settings.P, (string)j.PeekAt(k), null); }
        }
        /// <summary>
        /// Capacity starts at the same 200 as MaxEntries.
        /// </summary>
        public EntryCache() { settings = new RecordCounterBase.CacheSettings(); System.Collections.Hashtable a = new ObjectTable(); settings.P = (ObjectTable)a; sync = new System.Object(); int b = 0xC8; settings.H = b; }
    }
}
