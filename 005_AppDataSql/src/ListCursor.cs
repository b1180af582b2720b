/*
 * Forward-only cursor over an ArrayList it keeps by reference, moving one index ahead per NextItem
 * call.
 */
using System;
using System.Collections;

namespace App.Data.Sql {
    internal class ListCursor {
        private int position;
        private ArrayList items;
        internal ListCursor() {
            this.position = 0;
            items = null;
        }
        internal ListCursor(ArrayList items) {
            this.position = 0;
            this.items = items;
        }
        /// <summary>
        /// Returns the item at the current index and then advances; a null list or a finished pass
        /// throws NoMoreElementsException, so check HasNext first.
        /// </summary>
        public virtual Object NextItem() {
            Object item;
            bool available = items != null && this.position < items.Count;
            if (!available) throw new NoMoreElementsException();
            item = items[this.position++];
            return item;
        }
        public virtual bool HasNext() {
            bool result;
            bool exhausted = items == null || !(this.position < items.Count);
            if (exhausted) result = false; else result = true;
            return result;
        }
    }
}
