/*
 * SortedList subclass whose insert overwrites an existing key instead of throwing.
 */
using System.Collections;

namespace AS2Connector34y
{
    internal sealed class SortedStore : SortedList
    {
        /// <summary>
        /// SortedList.Add throws ArgumentException on a duplicate key, so an existing entry is
        /// removed first and the new value always ends up stored.
        /// </summary>
        public void AddIfAbsent(object key, object value)
        {
            if (this.IndexOfKey(key) >= 0)
            {
                this.Remove(key);
            }
            this.Add(key, value);
        }
        internal sealed class EntryInfo
        {
            internal string Name;
            internal char Marker;
        }
    }
}
