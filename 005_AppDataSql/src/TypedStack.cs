/*
 * Last-in, first-out stack of T kept in an ArrayList, with size counting the pushed items.
 */
using System.Collections;

namespace App.Data.Sql {
    internal class TypedStack<T> {
        private System.Collections.ArrayList items;
        private int size;
        public void Push(T item) { this.items.Add((object)item); size++; }
        /// <summary>
        /// Takes the item at size minus one, so after pushing a then b it returns b; on an empty
        /// stack the index is -1 and ArrayList throws ArgumentOutOfRangeException.
        /// </summary>
        public T Pop() {
            T item = (T)this.items[size - 1];
            this.items.RemoveAt(size - 1);
            size--;
            T result = item;
            return result;
        }
        public int GetSize() {
            int result = size;
            return result;
        }
        public T Peek() {
            T item = (T)this.items[size - 1];
            return item;
        }
        public TypedStack() { this.items = new System.Collections.ArrayList(); size = 0; }
    }
}
