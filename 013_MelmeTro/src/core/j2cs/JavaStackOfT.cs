/*
 * Implements a typed stack over a non-generic ArrayList, casting each value to T when it is read.
 * Value types are boxed while stored. Index 0 is the bottom element.
 */
using System.Collections;

using MelmeTro;

namespace MelmeTro.core.j2cs
{
    public class JavaStack<T>
    {
        private ArrayList arr = new ArrayList();
        private int top = 0;

        public void Push(T obj)
        {
            arr.Add(obj);
            top++;
        }

        public T Pop()
        {
            // On an empty stack this reads index -1 and throws ArgumentOutOfRangeException.
            T obj = (T)arr[top - 1];
            arr.RemoveAt(top - 1);
            top--;
            return obj;
        }

        public int Size()
        {
            return top;
        }

        public T Peek()
        {
            return (T)arr[top - 1];
        }

        public T ElementAt(int idx)
        {
            return (T)arr[idx];
        }

        public void SetElementAt(T obj, int idx)
        {
            arr[idx] = obj;
        }

        public void Set(int idx, T obj)
        {
            arr[idx] = obj;
        }

        public void Clear()
        {
            arr.Clear();
            top = 0;
        }

        public bool Empty()
        {
            // Agrees with Size() == 0 because each mutation keeps top equal to arr.Count.
            return arr.Count == 0;
        }
    }
}
