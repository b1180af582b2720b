/*
 * Implements a last-in, first-out stack of objects on an ObjectList that the constructor stores in
 * the Settings field of a new KeyContext. The top of the stack is the list's last index, Count() -
 * 1, and Pop, Peek and PeekAt all address items relative to Count(). Pop and Peek check IsEmpty
 * first and throw an ArchiveException carrying EmptyStackCode.
 */
using System;
using MelmeTro;

namespace EltaFen
{
    internal sealed class ObjectStack
    {
        /// <summary>
        /// Error code passed with each ArchiveException that Pop or Peek throws on an empty stack.
        /// </summary>
        public const int EmptyStackCode = 3501;
        private CryptoConstants.KeyContext context;

        public void Push(object item)
        {
            ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(this.context.Settings, item, 692, 690);
        }

        public object Pop()
        {
            object item;
            bool hasItems = !IsEmpty();
            if (!hasItems)
            {
                throw new ArchiveException(ObjectStack.EmptyStackCode, "Stack is empty.");
            }
            // The top item is read before the second call on the same index, so the value returned
            // is the one that was on top when Pop began.
            item = this.context.Settings.G(Count() - 1);
            this.context.Settings.s(Count() - 1);
            var result = item;
            return result;
        }

        public object Peek()
        {
            object item;
            bool hasItems = !IsEmpty();
            if (!hasItems)
            {
                throw new ArchiveException(ObjectStack.EmptyStackCode, "Stack is empty.");
            }
            item = this.context.Settings.G(Count() - 1);
            return item;
        }

        public int Count()
        {
            int count = this.context.Settings.t();
            return count;
        }

        public bool IsEmpty()
        {
            bool empty = Count() == 0;
            return empty;
        }

        public void Clear()
        {
            PropertyBag.ClearItems<System.Collections.ArrayList>(this.context.Settings, 609, 578);
        }

        public object PeekAt(int depth)
        {
            // Depth counts down from the top, with 0 giving the same item as Peek: with Count() 5
            // and depth 2 the index is 5 - 2 - 1 = 2. Unlike Peek, this method does not check
            // IsEmpty first.
            var item = this.context.Settings.G(Count() - depth - 1);
            return item;
        }

        public ObjectStack()
        {
            // Every other member goes through context.Settings, so the list must be in place
            // before the first Push or Count.
            this.context = new CryptoConstants.KeyContext();
            object list = new ObjectList();
            this.context.Settings = (ObjectList)list;
        }

        internal static string ToLowerText<T0>(T0 text, int seed, short salt) where T0 : class
        {
            // Lowercases the text with string.ToLower, which follows the current culture's casing
            // rules.
            return ((string)(object)text).ToLower();
        }
    }
}
