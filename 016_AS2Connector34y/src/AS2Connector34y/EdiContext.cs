using System.Collections;

#pragma warning disable 1591

namespace AS2Connector34y
{
    /// <summary>
    /// Lookup state built while a schema is read: element definitions, segment definitions, code
    /// lists by field name, and the top-level nodes in file order.
    /// </summary>
    internal sealed class EdiContext : EdiNodeBase
    {
        private Hashtable groups;
        private Hashtable values;
        private ContentPart.HeaderTable headers;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public EdiContext()
        {
            headers = new ContentPart.HeaderTable();
            headers.Primary = new HeaderEntry();
            headers.Secondary = new HeaderEntry();
            headers.Entries = new Hashtable();
            groups = new Hashtable();
            values = new Hashtable();
            Children = new SegmentArrayList();
        }

        /// <summary>
        /// Depth holds the standard found in Meta: 0 for X12, 1 for EDIFACT.
        /// </summary>
        public int GetPosition()
        {
            return Depth;
        }

        public void SetPosition(int value)
        {
            Depth = value;
        }

        public string ReadName()
        {
            return headers.Primary.b();
        }

        public void WriteName(string value)
        {
            headers.Primary.L(value);
        }

        public string ReadCode()
        {
            return headers.Secondary.b();
        }

        public void WriteCode(string value)
        {
            headers.Secondary.L(value);
        }
        /// <summary>
        /// Set a node
        /// </summary>
        /// <param name="li"></param>
        public void AddSegment(SchemaNode li)
        {
            // Keyed by node name, so a later definition with the same name takes the place of an
            // earlier one.
            NetworkHelper.SetItem(headers.Entries, li.GetNameValue(), li);
        }
        /// <summary>
        /// Get a node
        /// </summary>
        /// <param name="X3"></param>
        public SchemaNode FindSegment(string X3)
        {
            return (SchemaNode)NetworkHelper.GetItem(headers.Entries, X3);
        }
        /// <summary>
        /// Set a node
        /// </summary>
        /// <param name="li"></param>
        public void AddGroup(SchemaNode li)
        {
            // Segment definitions are kept apart from element definitions, so the same name may
            // appear in both tables.
            NetworkHelper.SetItem(groups, li.GetNameValue(), li);
        }
        /// <summary>
        /// Get a node
        /// </summary>
        /// <param name="X3"></param>
        public SchemaNode FindGroup(string X3)
        {
            return NetworkHelper.GetItem(groups, X3) as SchemaNode;
        }
        /// <summary>
        /// Set a node
        /// </summary>
        /// <param name="X3"></param>
        /// <param name="li"></param>
        public void StoreValues(string X3, SegmentArrayList li)
        {
            // Code values for a field, keyed by field name; a repeated field name keeps only its
            // last list.
            NetworkHelper.SetItem(values, X3, li);
        }
        /// <summary>
        /// Get a node
        /// </summary>
        /// <param name="X3"></param>
        public SegmentArrayList LoadValues(string X3)
        {
            return (SegmentArrayList)NetworkHelper.GetItem(values, X3);
        }
        /// <summary>
        /// Get a node
        /// </summary>
        /// <returns></returns>
        public SegmentArrayList GetCurrentList()
        {
            return Children;
        }
        /// <summary>
        /// Set a node
        /// </summary>
        /// <param name="li"></param>
        public void AddCurrent(SchemaNode li)
        {
            // Top-level nodes keep the order they had in the message group.
            Children.Add(li);
        }
    }

}
