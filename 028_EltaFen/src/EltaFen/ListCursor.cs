/*
 * Walks an ArrayList forward one item at a time, treating a null list as empty. Its mark, text and
 * hasCachedValue fields are unused here and serve as StringTokenizer's scanning state.
 */
namespace EltaFen {
    using System.Collections;

    internal class ListCursor {
        private int index = 0;
        private StoredInflater.ItemList list = new StoredInflater.ItemList();

        internal int mark;
        internal string text;
        internal bool hasCachedValue;

        internal ListCursor() {
            this.list.Items = null;
        }

        internal ListCursor(ArrayList items) {
            this.list.Items = items;
        }

        /// <summary>
        /// Past the end this throws NoMoreItemsException rather than returning null, so callers
        /// should check HasNext first.
        /// </summary>
        public virtual object Next() {
            if(this.list.Items == null || this.index >= this.list.Items.Count) {
                throw new NoMoreItemsException();
            }

            return this.list.Items[this.index++];
        }

        public virtual bool HasNext() {
            if(this.list.Items == null || this.index >= this.list.Items.Count) {
                return false;
            }
            
            return true;
        }
    }
}
