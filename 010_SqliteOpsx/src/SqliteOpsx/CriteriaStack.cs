using System.Collections.Generic;

namespace SqliteOpsx
{
    /// <summary>
    /// The operand and operator stacks of the WHERE parser: v pushes, G pops, W peeks and P
    /// counts.
    /// </summary>
    public class CriteriaStack<T>
    {
        private Stack<T> items = new Stack<T>();

        public void v(T item)
        {
            items.Push(item);
        }

        public T G()
        {
            return items.Pop();
        }

        public T W()
        {
            return items.Peek();
        }

        public int P()
        {
            return items.Count;
        }
    }
}
