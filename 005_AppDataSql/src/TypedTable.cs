/*
 * Hashtable with casts to TKey and TValue on get and set, plus a count and a snapshot key cursor.
 */
using System;
using System.Collections;

namespace App.Data.Sql {
    internal class TypedTable<TKey, TValue> : Hashtable {
        /// <summary>
        /// A missing key reads as null, which casts to null for reference types but throws when
        /// TValue is a value type.
        /// </summary>
        public TValue GetValue(TKey key) {
            TValue value = (TValue)base[key];
            return value;
        }
        /// <summary>
        /// Returns the replaced value, or default(TValue) when the key had none.
        /// </summary>
        public TValue SetValue(TKey key, TValue value) {
            Object previous = base[key];
            base[key] = value;
            TValue result;
            result = (previous != null) ? (TValue)previous : default(TValue);
            return result;
        }
        public int GetCount() {
            int count = base.Count;
            return count;
        }
        public ListCursor GetKeyCursor() {
            ListCursor cursor = new ListCursor(new ArrayList(base.Keys));
            ListCursor result = cursor;
            return result;
        }
    }
}
