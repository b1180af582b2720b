/*
 * ArrayList subclass with named add, insert, replace and remove methods, a bracketed ToString and
 * a Clone that returns an ObjectList.
 */
using System;
using System.Collections;
using System.Text;

namespace App.Data.Sql {
    internal class ObjectList : ArrayList {
        public ObjectList() : base() { }
        public ObjectList(ICollection items) : base(items) { }
        internal int GetCount() {
            int count = Count;
            return count;
        }
        /// <summary>
        /// Takes the item before the index, the reverse of ArrayList.Insert; InsertItemAt forwards
        /// here, so an override of this method also covers InsertItemAt.
        /// </summary>
        internal virtual void InsertItem(Object item, int index) { Insert(index, item); }
        internal virtual void AddItem(Object item) { Add(item); }
        internal virtual void AddItems(ICollection items) { AddRange(items); }
        internal virtual void InsertItemAt(int index, Object item) { this.InsertItem(item, index); }
        /// <summary>
        /// Forwards to SetItem with the arguments swapped, so an override of SetItem affects both.
        /// </summary>
        internal virtual void ReplaceItem(int index, Object item) { this.SetItem(item, index); }
        internal virtual void SetItem(Object item, int index) { this[index] = item; }
        internal Object GetItem(int index) {
            Object item = this[index];
            return item;
        }
        /// <summary>
        /// Removes only the first equal item and reports whether one was found; a missing item
        /// leaves the list unchanged and returns false.
        /// </summary>
        internal virtual bool RemoveItem(Object item) {
            int index = IndexOf(item);
            bool found = !(index == -1);
            if (found) RemoveAt(IndexOf(item));
            bool removed;
            removed = found;
            return removed;
        }
        internal virtual void RemoveItemAt(int index) { RemoveAt(index); }
        /// <summary>
        /// Joins the items with a comma and space inside brackets: the items 1 and x give [1, x],
        /// an empty list gives [], and a null item adds no text.
        /// </summary>
        public override String ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append('[');
            for (int index = 0; index<Count; index++) {
                if (index > 0) builder.Append(", ");
                builder.Append(this[index]);
            }
            builder.Append(']');
            String text;
            text = builder.ToString();
            return text;
        }
        /// <summary>
        /// Shallow copy: a new ObjectList holding the same element references, typed as ObjectList
        /// rather than ArrayList.
        /// </summary>
        public override Object Clone() {
            Object clone = new ObjectList(this);
            return clone;
        }
    }
}
