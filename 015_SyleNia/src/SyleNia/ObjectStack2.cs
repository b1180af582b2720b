using System;
using System.Collections;

namespace SyleNia
{
    /// <summary>
    /// A last-in-first-out (LIFO) stack of objects.
    /// </summary>
    internal sealed class ObjectStack2
    {
        /// <summary>
        /// Error code passed to SslChainException by Pop and Peek when the stack is empty.
        /// </summary>
        public const int EmptyStackMessage = 3501;

        /// <summary>
        /// Puts an object onto the top of the stack.
        /// </summary>
        /// <param name="obj">Object to put onto the stack.</param>
        public void Push(object obj)
        {
            Md5HmacKey.AppendToList<ArrayList, object>(list, obj, 57, 28);
        }

        /// <summary>
        /// Takes the top object off the stack.
        /// </summary>
        /// <exception cref="SslChainException"> if the stack is empty.</exception>
        /// <returns>The object that was popped.</returns>
        public object Pop()
        {
            object item;
            object result;

            // Checked first so an empty stack raises SslChainException rather than reading at
            // index -1.
            if (IsEmpty())
                throw new SslChainException(EmptyStackMessage, "Stack is empty.");

            // The top of the stack is the last element of the list, so index Count - 1; with one
            // item that is index 0.
            item = list.GetValue(GetCount() - 1);
            // Remove only after reading the item, because the same index is used for both steps.
            list.RemoveAtIndex(GetCount() - 1);
            result = item;
            return result;
        }

        /// <summary>
        /// Gets the top object of the stack without removing it.
        /// </summary>
        /// <exception cref="SslChainException"> if the stack is empty.</exception>
        /// <returns>The top object of the stack.</returns>
        public object Peek()
        {
            object item;

            // Same empty check as Pop, so Peek never reads at index -1.
            if (IsEmpty())
                throw new SslChainException(EmptyStackMessage, "Stack is empty.");

            item = list.GetValue(GetCount() - 1);

            return item;
        }

        /// <summary>
        /// Returns the count of elements contained in the stack.
        /// </summary>
        /// <returns><i>Int32</i> - the number of elements in the stack.</returns>
        public int GetCount()
        {
            int count;

            count = list.GetCount();

            return count;
        }

        /// <summary>
        /// Returns whether or not the stack is empty.
        /// </summary>
        /// <returns><i>Boolean</i> - <i>True</i> if the stack is empty, <i>False</i> if it is not.</returns>
        public bool IsEmpty()
        {
            bool empty;

            empty = GetCount() == 0;

            return empty;
        }

        /// <summary>
        /// Clears the stack.
        /// </summary>
        public void Clear()
        {
            PathNode.ResetList<ArrayList>(list, 420, 462);
        }

        /// <summary>
        /// Returns the object <i>fromTop</i> spaces from the top of the stack.
        /// </summary>
        /// <param name="fromTop"><i>fromTop</i> spaces from the top of the stack. (0 is the same as Peek())</param>
        /// <returns>Object at this location.</returns>
        public object PeekAt(int fromTop)
        {
            // fromTop counts down from the top: with 5 items, fromTop 0 reads index 4 and fromTop
            // 4 reads index 0. There is no empty or range check here, unlike Peek.
            return list.GetValue(GetCount() - fromTop - 1);
        }

        /// <summary>
        /// Internal variable holding the stack.
        /// </summary>
        private ObjectList list = new ObjectList();

        /// <summary>
        /// Plain data holder; nothing in this class creates or reads it.
        /// </summary>
        internal sealed class StackEntry
        {
            internal int Depth;
            internal int Index;
            internal string Label;
            internal bool IsMarked;
        }
    }
}
