/*
 * Implements a generic last-in-first-out stack over an ArrayList that tracks its depth separately
 * and casts items back to T on Pop.
 */
using System.Collections;

namespace Formattersu
{
    public class TypedStack<T> {
        ArrayList items = new ArrayList();
        int depth;

        public void Push(T item) { items.Add(item); depth++; }

        /// <summary>
        /// Takes the element at depth - 1, the last one pushed, then removes it and lowers the
        /// depth.
        /// </summary>
        public T Pop() {
            T item = (T)items[depth - 1];
            items.RemoveAt(depth - 1);
            depth--;
            T x = item;
            return x;
        }

        public int GetDepth() {
            int x = depth;
            return x;
        }
    }
}
