/*
 * Hashtable with a value-swapping Replace, a key cursor and a Clone that keeps the ObjectTable
 * type.
 */
using System;
using System.Collections;

namespace App.Data.Sql {
    internal class ObjectTable : Hashtable {
        public ObjectTable() : base() { }
        /// <summary>
        /// Adds or overwrites the entry and returns the earlier value, or null when the key was
        /// absent.
        /// </summary>
        public Object Replace(Object key, Object value) {
            Object previous = base[key];
            base[key] = value;
            Object result = previous;
            return result;
        }
        /// <summary>
        /// Copies the keys into a new ArrayList first, so later changes to the table do not alter
        /// the cursor.
        /// </summary>
        public ListCursor GetKeyCursor() {
            ListCursor cursor = new ListCursor(new ArrayList(base.Keys));
            ListCursor result = cursor;
            return result;
        }
        public override Object Clone() {
            ObjectTable copy = new ObjectTable();
            IDictionaryEnumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext()) copy.Add(enumerator.Key, enumerator.Value);
            Object clone;
            clone = copy;
            return clone;
        }
    }
}
