/*
 * Parses an EDI schema XML file event by event and fills the EdiContext held in node.Header. Start
 * records the file path in NodeSink, marks that no message group is open, and parses. Include
 * elements act anywhere, passing .segment paths to the walker and .codelist paths to node.Value;
 * other structure is ignored until a Group named as the message opens. Inside it, Segment elements
 * become SchemaNodes attached to the innermost open group or to the top-level list, nested Groups
 * wait on a stack until they close, and ReadAttributes copies name, ref and occurrence attributes
 * onto the pending node. Meta text is gathered into node fields and turned into the spec position
 * and name when meta closes.
 */
using System.IO;
#pragma warning disable 1591

namespace AS2Connector34y
{
    internal sealed class SchemaReader : XmlParser
    {
        private HeaderEntry textBuffer;
        private int groupDepth;
        private SegmentArrayList groupStack;
        private MessageWalker walker;
        private SegmentArrayList.Node node;
        /// <summary>
        /// Initialize the Schema class
        /// </summary>
        public void Start(string sf)
        {
            // -1 means no message group is open, so OnStartElement ignores Segment and nested
            // Group elements.
            this.groupDepth = -1;
            this.PendingBuffer = null;
            this.node.Previous.A();
            this.node.Next.A();

            this.Restart();
            this.SetDomMode(false);
            this.groupStack.Clear();
            // The schema path is stored so ResolveInclude can find included files relative to the
            // schema's directory.
            this.NodeSink.L(sf);
            base.ParseFile(sf);
        }
        /// <summary>
        /// Resolve an included segment or code list file
        /// </summary>
        private void ResolveInclude(string fileName)
        {
            SafeFile file = new SafeFile(new SafeFile(this.NodeSink.b()).GetDirectoryName(), fileName);
            HeaderEntry name = new HeaderEntry();
            name.L(fileName);
            name.V();

            if (name.y(".segment"))
            {
                this.walker.SetText(file.Path());
            }
            else if (name.y(".codelist"))
            {
                this.node.Value.A(file.Path());
            }
        }
        private void ApplyMeta()
        {
            // Agency and release are both required; without them the schema is rejected with an
            // invalid-schema error.
            if (this.node.Next.n() <= 0 || this.node.Previous.n() <= 0)
            {
                throw EdiUtility.CreateInvalidSchemaError("Schema file is missing required information in the <Meta> element.");
            }
            if (this.node.Next.k("X12"))
            {
                this.node.Header.SetPosition(0);
                int num2 = EdiUtility.ParseInt(this.node.Previous.b());
                if (this.node.Previous.y("0"))
                {
                    // Integer division drops the last digit, so a parsed 4010 becomes 401.
                    num2 /= 10;
                }
                this.node.Previous.A();
                EdiUtility.AppendNumberPadded(num2, '0', 5, this.node.Previous);
                this.node.Header.WriteName(this.node.Previous.b());
            }
            else
            {
                // For any other agency, the name is built from the version text and then the
                // release text, and position 1 makes EdiBuilder choose "EFACT".
                HeaderEntry value = new HeaderEntry();
                value.cc(this.node.Owner);
                value.F(this.node.Previous.b());
                this.node.Header.SetPosition(1);
                this.node.Previous.cc(value);
                this.node.Header.WriteName(this.node.Previous.b());
            }
        }
        /// <summary>
        /// Process XML attributes
        /// </summary>
        private void ReadAttributes()
        {
            // Attributes other than name, ref, minOccurs and maxOccurs are skipped, and each value
            // goes to PendingBuffer.
            for (int index = 0; index < Attributes.CountItems(); index++)
            {
                HeaderParameter2 attribute = (HeaderParameter2)Attributes.Get(index);
                if (attribute.Matches("name"))
                {
                    this.PendingBuffer.SetNameValue(attribute.GetDnName());
                    continue;
                }
                if (attribute.Matches("ref"))
                {
                    this.PendingBuffer.SetCodeValue(attribute.GetDnName());
                    continue;
                }
                if (attribute.Matches("minOccurs"))
                {
                    // minOccurs goes through SetLevel and maxOccurs through SetMinOccurs, the
                    // values EdiBuilder reads back as GetLevel and GetMinOccurs.
                    this.PendingBuffer.SetLevel(EdiUtility.ParseInt(attribute.GetDnName()));
                    continue;
                }
                if (attribute.Matches("maxOccurs"))
                {
                    HeaderEntry value = new HeaderEntry();
                    value.L(attribute.GetDnName());
                    value.V();
                    if (value.b("unbounded"))
                    {
                        this.PendingBuffer.SetMinOccurs(-1);
                        continue;
                    }
                    this.PendingBuffer.SetMinOccurs(EdiUtility.ParseInt(value.b()));
                    continue;
                }
            }
        }
        private void PushGroup(SchemaNode group)
        {
            this.groupStack.Add(group);
        }
        private SchemaNode PeekGroup()
        {
            if (this.groupStack.CountItems() > 0)
            {
                return (SchemaNode)this.groupStack.Get(this.groupStack.CountItems() - 1);
            }
            return null;
        }
        private SchemaNode PopGroup()
        {
            SchemaNode group = this.PeekGroup();
            if (group != null)
            {
                this.groupStack.Truncate(this.groupStack.CountItems() - 1);
            }
            return group;
        }

        public override void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            HeaderEntry element = new HeaderEntry();
            this.textBuffer.A();
            element.L(localName);

            // Check for the include tag
            if (element.k("Include"))
            {
                this.ResolveInclude(GetAttributeText("href"));
            }
            else if (this.groupDepth >= 0)
            {
                if (element.k("Segment"))
                {
                    SchemaNode segment = new SchemaNode();
                    // PendingBuffer must point at the new node before ReadAttributes runs, because
                    // attributes are written to it.
                    this.PendingBuffer = segment;
                    SchemaNode group = this.PeekGroup();
                    if (group != null)
                    {
                        group.AddChild(segment);
                    }
                    else
                    {
                        // Segments outside any nested group go to the context's top-level list
                        // that EdiBuilder starts from.
                        this.node.Header.AddCurrent(segment);
                    }

                    // Parse attributes for the names and occurance values
                    this.ReadAttributes();
                }
                else if (element.k("Group"))
                {
                    // A nested group attaches to its parent only when it closes; document order
                    // still holds because later siblings start after that.
                    this.groupDepth++;
                    SchemaNode group = new SchemaNode();
                    this.PendingBuffer = group;
                    this.PushGroup(group);
                    this.ReadAttributes();
                }
            }
            else if (element.k("Group"))
            {
                HeaderEntry name = new HeaderEntry();
                name.L(GetAttributeText("name"));
                name.V();
                // Only a Group whose name attribute passes the "message" or "message_" test opens
                // collection, at depth 0 with an empty stack.
                if (name.b("message") || name.G("message_"))
                {
                    this.groupDepth = 0;
                    this.groupStack.Clear();
                }
            }
        }
        public override void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            HeaderEntry element = new HeaderEntry();
            HeaderEntry messageType = new HeaderEntry();
            element.L(qualifiedName);
            element.V();

            if (element.b("release"))
            {
                // The release text gathered through OnText is copied and trimmed here for
                // ApplyMeta to read.
                this.node.Previous.cc(this.textBuffer);
                EdiUtility.TrimWhitespace(this.node.Previous);
            }
            else if (element.b("agency"))
            {
                this.node.Next.cc(this.textBuffer);
                EdiUtility.TrimWhitespace(this.node.Next);
            }
            else if (element.b("version"))
            {
                this.node.Owner.cc(this.textBuffer);
                EdiUtility.TrimWhitespace(this.node.Owner);
            }
            else if (element.b("messagetype"))
            {
                messageType.cc(this.textBuffer);
                EdiUtility.TrimWhitespace(messageType);
                // The message type becomes the document type EdiBuilder reads through ReadCode.
                this.node.Header.WriteCode(messageType.b());
            }
            else if (element.b("meta"))
            {
                // ApplyMeta relies on release, agency and version having closed before meta does.
                this.ApplyMeta();
            }
            else if (this.groupDepth >= 0)
            {
                if (element.b("group"))
                {
                    // Closing the message group takes depth from 0 to -1 and stops collection
                    // without attaching anything; a nested group opened at depth 1 closes back to
                    // 0 and is popped and attached.
                    if (--this.groupDepth < 0)
                    {
                        return;
                    }
                    this.PendingBuffer = this.PopGroup();
                    SchemaNode parent = this.PeekGroup();
                    if (parent != null)
                    {
                        parent.AddChild(this.PendingBuffer);
                    }
                    else
                    {
                        this.node.Header.AddCurrent(this.PendingBuffer);
                    }
                    this.PendingBuffer = null;
                }
            }
        }
        public override void OnText(string li)
        {
            this.textBuffer.F(li);
        }
    }
}
