using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// The operand and operator stacks of the WHERE parser: Push, Pop, Peek and
    /// Count.
    /// </summary>
    public class CriteriaStack<T>
    {
        private Stack<T> items = new Stack<T>();

        public void Push(T item)
        {
            items.Push(item);
        }

        public T Pop()
        {
            return items.Pop();
        }

        public T Peek()
        {
            return items.Peek();
        }

        public int Count()
        {
            return items.Count;
        }
    }
}
