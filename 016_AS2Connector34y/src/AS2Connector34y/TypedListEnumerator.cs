/*
 * Enumerates a TypedList by advancing an index from -1 and reading each item through the list's
 * indexer. It keeps no snapshot and no version check, so changes made to the list during
 * enumeration are seen or shift items instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AS2Connector34y
{
    public class TypedListEnumerator<TItem> : System.Collections.Generic.IEnumerator<TItem>, System.IDisposable, System.Collections.IEnumerator
    {
        TypedList<TItem> vList;
        int index;
        TItem current;
        public TypedListEnumerator(TypedList<TItem> list)
        {
            this.vList = list;
            // -1 places the enumerator before the first item, and Current stays default(TItem)
            // until MoveNext succeeds.
            this.index = -1;
            this.current = default(TItem);
        }
        public bool MoveNext()
        {
            bool ret;
            this.index = this.index + 1;
            // Past the end, current is not updated, so Current keeps the last item read.
            if (this.index >= this.vList.GetCount())
            {
                ret = false;
            }
            else
            {
                this.current = this.vList[this.index];
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Only the index is reset; Current keeps its last value until the next successful
        /// MoveNext.
        /// </summary>
        public void Reset()
        {
            this.index = -1;
        }
        #region C# IDisposable_Implementation
        void System.IDisposable.Dispose()
        {
        }
        #endregion
        #region C# IEnumeratorT_Implementation
        public TItem Current
        {
            get
            {
                TItem ret = this.current;
                return ret;
            }
        }
        #endregion
        #region C# IEnumerator_Implementation
        object System.Collections.IEnumerator.Current
        {
            get
            {
                object ret = this.Current;
                return ret;
            }
        }
        #endregion
    }
}
