/*
 * Extends Hashtable with method-style access: set and remove return the old value, the key list is
 * detached from the table, and Clone returns an ObjectHashtable.
 */
using System.Collections;

namespace AS2Connector34y
{
    public class ObjectHashtable : Hashtable
    {
        public object GetValue(object key)
        {
            object value = base[key];
            return value;
        }
        /// <summary>
        /// Returns the value previously stored under key, or null if there was none, so a stored
        /// null and an absent key look the same.
        /// </summary>
        public object SetValue(object key, object value)
        {
            object ret = base[key];
            base[key] = value;
            return ret;
        }
        public object RemoveValue(object key)
        {
            object ret = base[key];
            Remove(key);
            return ret;
        }
        public int GetCount()
        {
            int count = base.Count;
            return count;
        }
        /// <summary>
        /// The keys are copied into a new ArrayList first, so adding or removing entries later does
        /// not change the list given to ItemReader.
        /// </summary>
        public ItemReader GetKeyList()
        {
            ArrayList keysClone = new ArrayList((System.Collections.ICollection)base.Keys);
            ItemReader keyCollection = new ItemReader(keysClone);
            return keyCollection;
        }
        /// <summary>
        /// This is a shallow copy, so the clone holds the same key and value references. Add cannot
        /// hit a duplicate because the source keys are already unique.
        /// </summary>
        public override object Clone()
        {
            ObjectHashtable clone = new ObjectHashtable();
            System.Collections.IDictionaryEnumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
                clone.Add(enumerator.Key, enumerator.Value);
            ObjectHashtable ret = clone;
            return ret;
        }
    }
}
