/*
 * Walks an ItemList<T> by index and re-reads the list's count on every MoveNext, so items added or
 * removed during enumeration are seen rather than rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Formattersu
{
    public class ListEnumerator<T> : IEnumerator<T> {

        ItemList<T> list;
        int index;
        T current;

        public ListEnumerator(ItemList<T> v) {
            list = v;
            // Starts before the first item; Current is default(T) until the first successful
            // MoveNext.
            index = -1;
            current = default(T);
        }
        public bool MoveNext() {
            bool result;
            int next;
            // index keeps advancing even past the end, so later calls keep returning false.
            index = next = index + 1;
            bool hasItem = next < list.GetItemCount();
            if (!hasItem) {
                result = false;
            }
            else {
                current = list[index];
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Reset rewinds the index but leaves current holding the last item read.
        /// </summary>
        public void Reset() { index = -1; }
        void IDisposable.Dispose() { }
        public T Current {
            get {
                T result = current;
                return result;
            }
        }
        object IEnumerator.Current {
            get {
                object result = (object)Current;
                return result;
            }
        }
    }
}
