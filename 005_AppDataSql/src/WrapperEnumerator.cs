/*
 * Index-based enumerator over a ListWrapper that checks the count on every step, so it reflects
 * changes made to the list during a pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Data.Sql {
    internal class WrapperEnumerator<T> : IEnumerator<T> {
        private ListWrapper<T> list;
        private int position;
        private T current;
        public WrapperEnumerator(ListWrapper<T> list) {
            this.list = list;
            position = -1;
            current = default(T);
        }
        /// <summary>
        /// Increments first, so from -1 the first call reads index 0; for two items the calls
        /// return true, true, then false. Current keeps the last item read, and Reset does not
        /// clear it.
        /// </summary>
        public bool MoveNext() {
            bool moved;
            if (++position>=this.list.CountItems()) {
                moved = false;
            } else {
                current = this.list[position];
                moved = true;
            }
            return moved;
        }
        public void Reset() { position = -1; }
        void IDisposable.Dispose() { }
        public T Current {
            get {
                T item = current;
                return item;
            }
        }
        object IEnumerator.Current {
            get {
                object item = Current;
                return item;
            }
        }
    }
}
