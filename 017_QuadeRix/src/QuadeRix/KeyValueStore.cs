using System.Collections;
using System.Collections.Generic;


namespace QuadeRix
{
    /// <summary>
    /// Thin wrapper over Dictionary whose Get returns the default value for a missing key instead
    /// of throwing.
    /// </summary>
    public class KeyValueStore<Tkey, Tvalue>
    {
        private Dictionary<Tkey, Tvalue> indexedpool;

        public KeyValueStore()
        {
            indexedpool = new Dictionary<Tkey, Tvalue>();
        }

        public KeyValueStore(int iCapacity)
        {
            indexedpool = new Dictionary<Tkey, Tvalue>(iCapacity);
        }

        public void Clear()
        {
            // clear out everything
            this.indexedpool.Clear();
        }

        public void Remove(Tkey key)
        {
            this.indexedpool.Remove(key);
        }

        public bool ContainsKey(Tkey key)
        {
            return indexedpool.ContainsKey(key);
        }

        public bool ContainsValue(Tvalue val)
        {
            return indexedpool.ContainsValue(val);
        }

        /// <summary>
        /// Adds or overwrites; a duplicate key replaces the earlier value.
        /// </summary>
        public void Set(Tkey key, Tvalue val)
        {
            indexedpool[key] = val;
        }

        public Tvalue Get(Tkey key)
        {
            // A missing key gives default(Tvalue), so a stored default cannot be told apart from
            // absence.
            return ContainsKey(key) ? indexedpool[key] : default(Tvalue);
        }

        public int GetCount()
        {
            return indexedpool.Count;
        }

        public ICollection<Tkey> GetKeys()
        {
            return indexedpool.Keys;
        }

        public ICollection<Tvalue> GetValues()
        {
            return indexedpool.Values;
        }
    }
}
