/*
 * An ArrayList subclass, used as ComposedSegment's child list, that adds named helpers for
 * counting, resizing, inserting, reading, replacing, removing, formatting and cloning entries.
 * Most helpers forward to static methods on other types, passing the list, their own arguments and
 * two extra constant values each. The nested Node class holds link fields only.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Collections;
using System.Text;

namespace AS2Connector34y
{
    internal sealed class SegmentArrayList : ArrayList
    {
        public SegmentArrayList()
        {
        }

        public SegmentArrayList(ICollection collection) : base(collection)
        {
        }

        public SegmentArrayList(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Counts through SystemIPHlpAPI.CountListEntries; Truncate, PeekLast and IsEmpty make the
        /// same call for their checks.
        /// </summary>
        internal int CountItems()
        {
            return SystemIPHlpAPI.CountListEntries<ArrayList>(this, 141, 170);
        }

        /// <summary>
        /// Shrinks by passing start index size and the excess count to PlainEnvelope.TrimList.
        /// Otherwise it calls AdapterInfo.w with null until base.Count reaches size, so each such
        /// call must add one entry; an equal size changes nothing.
        /// </summary>
        internal void Truncate(int size)
        {
            if (size < SystemIPHlpAPI.CountListEntries<ArrayList>(this, 181, 146))
            {
                PlainEnvelope.TrimList<ArrayList>(this, size, SystemIPHlpAPI.CountListEntries<ArrayList>(this, 701, 666) - size, 928, 907);
                return;
            }
            while (size > base.Count)
            {
                AdapterInfo.w<object, ArrayList>(this, null, 290, 337);
            }
        }

        internal void InsertAt(object item, int index)
        {
            Rc2ParametersEncoder.InsertItem<object, ArrayList>(this, index, item, 368, 299);
        }

        internal void AddItem(object item)
        {
            AdapterInfo.w<object, ArrayList>(this, item, 697, 714);
        }

        internal void AppendAll(ICollection collection)
        {
            InsituReceiveFile.AppendCollection<ICollection, ArrayList>(this, collection, 337, 312);
        }

        /// <summary>
        /// Same as InsertAt with the arguments in the other order.
        /// </summary>
        internal void InsertItemAt(int index, object item)
        {
            this.InsertAt(item, index);
        }

        internal void SetItemAt(object item, int index)
        {
            CodeSet.w<ArrayList, object>(this, index, item, 994, 906);
        }

        /// <summary>
        /// Throws a plain Exception when the count is zero; otherwise returns the entry at index
        /// count - 1 without removing it.
        /// </summary>
        internal object PeekLast()
        {
            if (SystemIPHlpAPI.CountListEntries<ArrayList>(this, 430, 393) == 0)
            {
                throw new Exception();
            }
            object result = this[SystemIPHlpAPI.CountListEntries<ArrayList>(this, 862, 889) - 1];
            return result;
        }

        internal bool IsEmpty()
        {
            return SystemIPHlpAPI.CountListEntries<ArrayList>(this, 619, 588) == 0;
        }

        internal object GetAt(int index)
        {
            return XxteaEncryptTransform.GetItemAt<ArrayList>(this, index, '¦', 164);
        }

        /// <summary>
        /// Get and GetAt differ only in the constant arguments passed to GetItemAt.
        /// </summary>
        internal object Get(int index)
        {
            return XxteaEncryptTransform.GetItemAt<ArrayList>(this, index, 'č', 271);
        }

        /// <summary>
        /// Returns false without changes when IndexOfItem reports -1; otherwise the index is looked
        /// up a second time and passed to CertRef.S.
        /// </summary>
        internal bool RemoveItem(object item)
        {
            if (VdaWriter.IndexOfItem<ArrayList, object>(this, item, 291, 277) == -1)
            {
                return false;
            }
            CertRef.S<ArrayList>(this, VdaWriter.IndexOfItem<ArrayList, object>(this, item, 120, 78), 403, 'Ǚ');
            return true;
        }

        internal void DeleteAt(int index)
        {
            CertRef.S<ArrayList>(this, index, 841, '̃');
        }

        /// <summary>
        /// Builds a bracketed list. The '[' goes to EdiElementNode2.o, each entry goes through
        /// SmimeMessageBuilder.ConvertToString with ", " before all but the first, and ']' is
        /// appended directly.
        /// </summary>
        public override string ToString()
        {
            object obj = new StringBuilder();
            EdiElementNode2.o<StringBuilder>(obj as StringBuilder, '[', 'ǀ', 477);
            for (int i = 0; i < base.Count; i++)
            {
                if (i > 0)
                {
                    EdiSchemaSettings.p<StringBuilder, string>(obj as StringBuilder, ", ", 191, 129);
                }
                EdiSchemaSettings.p<StringBuilder, string>(obj as StringBuilder, SmimeMessageBuilder.ConvertToString<object>(XxteaEncryptTransform.GetItemAt<ArrayList>(this, i, 'Ϡ', 994), 131, 187), 870, 856);
            }
            (obj as StringBuilder).Append(']');
            return ((StringBuilder)obj).ToString();
        }

        /// <summary>
        /// Uses the ArrayList copy constructor, so the clone is a new list holding the same entry
        /// references.
        /// </summary>
        public override object Clone()
        {
            object result = new SegmentArrayList(this);
            return result;
        }

        /// <summary>
        /// Holds only link fields and a value, with no behaviour of its own.
        /// </summary>
        internal sealed class Node
        {
            internal EdiContext Header;

            internal HeaderEntry Previous;

            internal HeaderEntry Next;

            internal HeaderEntry Owner;

            internal MessageHandler Value;

            internal Node()
            {
            }
        }
    }
}
