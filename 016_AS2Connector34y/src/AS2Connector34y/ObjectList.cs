/*
 * ArrayList subclass with method-style count and index access; GetItem throws
 * ArgumentOutOfRangeException outside 0..Count-1.
 */
using System.Collections;

namespace AS2Connector34y
{
    internal sealed class ObjectList : ArrayList
    {
        public int GetCount()
        {
            int i = base.Count;
            return i;
        }
        public object GetItem(int i)
        {
            object value = this[i];
            return value;
        }
        internal sealed class ItemHolder
        {
            internal StringIndexer Owner;
        }
    }
}
