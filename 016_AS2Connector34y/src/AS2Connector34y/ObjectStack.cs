/*
 * Last-in, first-out stack kept in an ArrayList, with qsize tracking the element count alongside
 * it.
 */
using System.Collections;

namespace AS2Connector34y
{
    internal sealed class ObjectStack
    {
        private ArrayList vqueue;
        private int qsize;
        public void Push(object value)
        {
            vqueue.Add(value);
            qsize += 1;
        }
        /// <summary>
        /// Removes the last element. On an empty stack qsize - 1 is -1, so the ArrayList index
        /// throws ArgumentOutOfRangeException, and Peek does the same.
        /// </summary>
        public object Pop()
        {
            object ret = vqueue[qsize - 1];
            vqueue.RemoveAt(qsize - 1);
            qsize -= 1;
            return ret;
        }
        public int GetCount()
        {
            int ret = qsize;
            return ret;
        }
        public object Peek()
        {
            object ret = this.vqueue[qsize - 1];
            return ret;
        }
        public ObjectStack()
        {
            qsize = 0;
            this.vqueue = new ArrayList();
            qsize = 0;
        }
    }
}
