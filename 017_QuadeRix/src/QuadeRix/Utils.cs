/*
 * Supplies the list types used by the feed code. ElementList is an ArrayList whose helper methods
 * count, fetch, add, insert and remove items through static helpers, with short aliases for some
 * of them. EntryList extends it so that adding, inserting, removing or clearing also changes the
 * children of an XML source node. Its AddRaw changes only the list and is used for nodes already
 * in the tree.
 */
using System;
using System.Collections;
using System.Text;

namespace QuadeRix
{
    /// <summary>
    /// A list of elements with helper operations.
    /// </summary>
    internal class ElementList : ArrayList
    {
        internal string Label;

        public ElementList()
        {
        }

        public ElementList(ICollection items)
            : base(items)
        {
        }

        public ElementList(int capacity)
            : base(capacity)
        {
        }

        internal int GetCount()
        {
            return Pop3Connection.CountItems<ArrayList>(this, 1022, 'β');
        }

        internal void TrimTo(int size)
        {
            // Shrinking removes Count - size items from index size onward. Growing pads the list
            // with null items, so TrimTo(5) on three items adds two nulls.
            if (size < Pop3Connection.CountItems<ArrayList>(this, 0, 'L'))
            {
                FileAttributeHelper.f<ArrayList>(this, size, Pop3Connection.CountItems<ArrayList>(this, 602, 'Ȗ') - size, 'Ƽ', 506);
            }
            else
            {
                while (size > Count)
                {
                    SessionHandler.CollectState<ArrayList, object>(this, null, 4, 97);
                }
            }
        }

        internal virtual void InsertItem(object item, int index)
        {
            OutputStreamBase.InsertAt<ArrayList, object>(this, index, item, 'ě', 'Ÿ');
        }

        internal virtual void AddItem(object item)
        {
            SessionHandler.CollectState<ArrayList, object>(this, item, 589, 552);
        }

        internal new virtual void AddRange(ICollection items)
        {
            ExtensionSetEncoder.AppendAll<ArrayList, ICollection>(this, items, 453, 477);
        }

        internal virtual void InsertAt(int index, object item)
        {
            InsertItem(item, index);
        }

        internal virtual void InsertBefore(object item, int index)
        {
            OutputStreamBase.InsertAt<ArrayList, object>(this, index, item, '˹', 'ʝ');
        }

        internal object GetLast()
        {
            // An empty list throws a plain Exception instead of returning null.
            if (Pop3Connection.CountItems<ArrayList>(this, 595, 'ȟ') == 0)
            {
                throw new Exception();
            }
            return this[Pop3Connection.CountItems<ArrayList>(this, 908, 'π') - 1];
        }

        internal bool IsEmpty()
        {
            return Pop3Connection.CountItems<ArrayList>(this, 693, '˹') == 0;
        }

        internal object GetAt(int index)
        {
            return ListItemGetter.x<ArrayList>(this, index, 'ą', 308);
        }

        internal object GetItem(int index)
        {
            return ListItemGetter.x<ArrayList>(this, index, 'Τ', 917);
        }

        // The members above under the names their callers use: count (F), item (k, b), add (y)
        // and insert (BN).
        internal int F() { return GetCount(); }

        internal object k(int index) { return GetItem(index); }

        internal object b(int index) { return GetItem(index); }

        internal void y(object item) { AddItem(item); }

        internal void BN(int index, object item) { InsertAt(index, item); }

        internal virtual bool RemoveItem(object item)
        {
            int index = ListIndexer.Y<object, ArrayList>(this, item, 528, 'Ɏ');
            // An index of -1 means the item is absent; in that case nothing is removed and false
            // is returned.
            bool found = index != -1;
            if (found)
            {
                BusException.RemoveItemAt<ArrayList>(this, ListIndexer.Y<object, ArrayList>(this, item, 724, 'ʊ'), 'Ŧ', 'Ġ');
            }
            return found;
        }

        internal virtual void RemoveAtIndex(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this, index, 'Ǹ', 'ƾ');
        }

        /// <summary>
        /// The items are written in brackets, separated by ", ", as in "[a, b]"; an empty list
        /// gives "[]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Worksheet.RowColumnFormats.ColumnInfo.h<StringBuilder>(sb, '[', 975, 975);
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    ExcelSession.N<StringBuilder, string>(sb, ", ", 171, 211);
                }
                ExcelSession.N<StringBuilder, string>(sb, Convert.ToString(ListItemGetter.x<ArrayList>(this, i, '̼', 781)), 448, 440);
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// This returns a plain ElementList, so cloning an EntryList gives a copy without its
        /// source node.
        /// </summary>
        public override object Clone()
        {
            return new ElementList((ICollection)this);
        }
    }

    /// <summary>
    /// The entries of a feed, kept in step with the entry nodes of the feed element.
    /// </summary>
    internal sealed class EntryList : ElementList, ICloneable
    {
        /// <summary>
        /// The feed node whose entry children this list mirrors.
        /// </summary>
        internal XmlNode source;

        internal EntryList(XmlNode node)
        {
            source = node;
        }

        private int FindFirstEntryIndex()
        {
            // The result is the position of the first child whose prefix is entry, scanning up to
            // the count from GetDotNetLabelText. With children title, id, entry it is 2; with no
            // entry child it is 0, so new entries then go at the front.
            int count = source.GetDotNetLabelText();
            int i;
            for (i = 0; i < count; i++)
            {
                if (TextHelper2.Matches<string, string>(source.GetChildAt(i).GetPrefix(), "entry", 1016, 975))
                {
                    break;
                }
            }
            return i == count ? 0 : i;
        }

        public void SetSource(XmlNode node)
        {
            source = node;
        }

        internal override void InsertAt(int index, object item)
        {
            int first = FindFirstEntryIndex();
            source.InsertChild(((AtomEntry2)item).GetRoot(), first + index);
            base.InsertAt(index, item);
        }

        public override int Add(object item)
        {
            // The node goes to the end of the source node, after any other children, and the
            // returned index is the one from the base list.
            source.AppendChild(((AtomEntry2)item).GetRoot());
            return base.Add(item);
        }

        public void AddRaw(object item)
        {
            base.Add(item);
        }

        public override void Clear()
        {
            // Entry children are removed one at a time until none is found, and then the list is
            // emptied; other children stay.
            while (source.FindChild("entry") != null)
            {
                source.RemoveChildByName("entry");
            }
            base.Clear();
        }

        internal override bool RemoveItem(object item)
        {
            source.RemoveChild(((AtomEntry2)item).GetRoot());
            return base.RemoveItem(item);
        }

        internal override void RemoveAtIndex(int index)
        {
            int first = FindFirstEntryIndex();
            // List index i maps to child first + i, so entry nodes are expected to follow one
            // another with no other children between them.
            source.RemoveChildAt(first + index);
            base.RemoveAtIndex(index);
        }

        internal override void InsertItem(object item, int index)
        {
            int first = FindFirstEntryIndex();
            source.InsertChild(((AtomEntry2)item).GetRoot(), first + index);
            base.InsertItem(item, index);
        }
    }
}
