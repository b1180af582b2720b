/*
 * Walks an ArrayList by position. MoveNext only reports whether an element remains at the current
 * index. GetNext returns that element and advances, and throws EndOfSequenceException2 once the
 * list is exhausted or absent. MoveNext never moves the index, so callers pair it with GetNext.
 */
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
    internal class ArrayListEnumerator
    {
        internal sealed class ErrorState
        {
            internal EdiStream source;

            internal long position;

            internal IOException error;

            internal bool failed;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct Record
        {
            internal string key;

            internal bool isValid;

            internal int count;

            internal string label;
        }

        private int index;

        private ArrayList list;

        internal int number;

        internal string text;

        internal bool isCritical;

        internal int size;

        internal string description;

        internal string title;

        internal bool isOptional;

        internal ArrayListEnumerator()
        {
            this.index = 0;
            this.list = null;
        }

        /// <summary>
        /// Returns the element at index and then increments index. With two items, the first two
        /// calls return item 0 and item 1, and the third throws because index 2 is not below the
        /// count. A null list throws on the first call.
        /// </summary>
        public virtual object GetNext()
        {
            if (this.list == null || this.index >= nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<ArrayList>(this.list, 589, 618))
            {
                throw new EndOfSequenceException2();
            }
            ArrayList items = this.list;
            int current = this.index;
            this.index = current + 1;
            return XxteaEncryptTransform.GetItemAt<ArrayList>(items, current, 'w', 117);
        }

        /// <summary>
        /// Reports true only when a list is set and index is below its count; index is left
        /// unchanged.
        /// </summary>
        public virtual bool MoveNext()
        {
            bool result;
            if (this.list != null && this.index < nsoftware.Sys.Internal.Public.SystemIPHlpAPI.CountListEntries<ArrayList>(this.list, 326, 353))
            {
                result = true;
                return result;
            }
            result = false;
            return result;
        }
    }
}
