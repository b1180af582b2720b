/*
 * ArrayList subclass that adds named wrappers for count, insert, add, indexed get and set, and
 * removal, plus a bracketed ToString and a Clone that returns an ObjectList. Elements are untyped
 * objects compared with Equals.
 */
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZipOpsc
{
    internal sealed class ObjectList : ArrayList
    {
        public ObjectList()
        {
        }

        public ObjectList(ICollection collection)
            : base(collection)
        {
        }

        internal int GetCount()
        {
            return this.Count;
        }

        /// <summary>
        /// Takes the value before the index, the reverse of ArrayList.Insert. InsertItem offers the
        /// index-first order.
        /// </summary>
        internal void InsertValueAt(object value, int index)
        {
            this.Insert(index, value);
        }

        internal void AddItem(object value)
        {
            this.Add(value);
        }

        internal void AppendCollection(ICollection x)
        {
            this.AddRange(x);
        }

        internal void InsertItem(int index, object value)
        {
            this.InsertValueAt(value, index);
        }

        internal void SetAt(object value, int index)
        {
            this[index] = value;
        }

        internal object GetAt(int index)
        {
            return this[index];
        }

        internal object GetValueAt(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Removes only the first element equal to toFind and reports whether one was found. A
        /// missing item leaves the list unchanged.
        /// </summary>
        internal bool TryRemoveItem(object toFind)
        {
            int num = this.IndexOf(toFind);
            bool result = num != -1;
            if (result)
            {
                this.RemoveAt(this.IndexOf(toFind));
            }
            return result;
        }

        internal void RemoveAtIndex(int index)
        {
            this.RemoveAt(index);
        }

        /// <summary>
        /// Formats as a bracketed comma list; for example, items 1, 2, 3 give "[1, 2, 3]". A null
        /// element adds nothing between its commas.
        /// </summary>
        public override string ToString()
        {
            StringBuilder value = new StringBuilder();
            value.Append('[');
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0)
                {
                    value.Append(", ");
                }
                value.Append(this[i]);
            }
            value.Append(']');
            return value.ToString();
        }

        /// <summary>
        /// Copies the element references into a new ObjectList, so the elements themselves are
        /// shared with this list.
        /// </summary>
        public override object Clone()
        {
            return new ObjectList(this);
        }

        /// <summary>
        /// Returns how many bytes Stream.Read delivered, which may be fewer than count and is 0 at
        /// end of stream.
        /// </summary>
        internal static int ReadStreamBlock<T0>(T0 stream, byte[] buffer, int offset, int count, short key1, int key2) where T0 : Stream
        {
            return stream.Read(buffer, offset, count);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct LookupTable
        {
            internal ushort[] b;
        }
    }
}
