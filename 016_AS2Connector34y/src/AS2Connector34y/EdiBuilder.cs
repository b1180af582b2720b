/*
 * Builds an EdiDocumentInfo tree from a schema file. BuildDocument runs SchemaReader over the file
 * to fill an EdiContext, takes the spec name, document type and name from it, and hands the
 * context's top-level list to AddNodes. AddNodes turns entries with children into StringLocator
 * loops, recursing into them, and turns leaf entries into CertRef segments filled from the
 * definition registered in the context's group table. AddElements resolves each element reference
 * through FindSegment and builds a composite or simple element once per sequence count. Loop and
 * segment names come from counters kept in one hashtable that lives as long as the builder.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace AS2Connector34y
{
    internal sealed class EdiBuilder : EdiNodeBase
    {
        /// <summary>
        /// Its properties hashtable holds the counters passed to EdiUtility.NextCounterValue; it is
        /// created only in the constructor, so counters carry over between BuildDocument calls on
        /// the same instance.
        /// </summary>
        private As2Client.ClientState state;

        /// <summary>
        /// Initialize the class
        /// </summary>
        public EdiBuilder()
        {
            this.state = new As2Client.ClientState();
            this.state.properties = new Hashtable();
        }

        /// <summary>
        /// Get the schema structure
        /// </summary>
        /// <param name="sf"></param>
        public EdiDocumentInfo BuildDocument(string sf)
        {
            // Loader for root node
            EdiContext context = new EdiContext();

            // Load schema into the load structure
            XmlParser reader = new SchemaReader(context);
            ((SchemaReader)reader).Start(sf);

            // Set the header
            EdiNode document = new EdiDocumentInfo();
            // SchemaReader.ApplyMeta sets position 0 when the agency is X12 and 1 otherwise. The
            // position is an int that starts at 0, so a schema whose meta block never closes also
            // gets "X12".
            if (context.GetPosition() == 0) ((EdiDocumentInfo)document).SetSpecName("X12");
            else if (context.GetPosition() == 1) ((EdiDocumentInfo)document).SetSpecName("EFACT");

            ((EdiDocumentInfo)document).SetDocType(context.ReadCode());
            ((EdiDocumentInfo)document).SetName(context.ReadName());
            // The current list holds the segments and groups that SchemaReader attached at the top
            // level of the message group.
            this.AddNodes((EdiDocumentInfo)document, context, context.GetCurrentList());
            return (EdiDocumentInfo)document;
        }
        /// <summary>
        /// Add node from the root
        /// </summary>
        private void AddNodes(EdiNode parent, EdiContext context, SegmentArrayList nodes)
        {
            for (int index = 0; index < nodes.CountItems(); index++)
            {
                // Individual node
                SchemaNode item = (SchemaNode)nodes.Get(index);

                // An entry with children becomes a loop built from those children; one without
                // becomes a segment filled from its referenced definition.
                if (item.HasChildren())
                {
                    StringLocator loop = new StringLocator();
                    // The name used is that of the first leaf reached through first children, or
                    // its reference when the name is empty, so two loops that start with the same
                    // segment draw from the same counter key.
                    loop.V(EdiUtility.NextCounterValue(this.state.properties, ContextHelper.JoinStrings<string, string>(item.GetDnName(), "Loop", 'ͣ', '̪'), true));
                    loop.i(item.GetLevel());
                    // GetLevel carries the schema minOccurs attribute and GetMinOccurs the
                    // maxOccurs attribute, with -1 for unbounded, as SchemaReader.ReadAttributes
                    // stores them.
                    loop.F(item.GetMinOccurs());
                    AddNodes(loop, context, item.GetChildren());
                    parent.r(loop);
                }
                else
                {
                    CertRef segment = new CertRef();
                    segment.i(item.GetLevel());
                    segment.F(item.GetMinOccurs());
                    segment.Q(item.GetDnName());
                    segment.V(EdiUtility.NextCounterValue(this.state.properties, item.GetFullName(), false));
                    // A segment whose reference has no registered definition is still attached,
                    // but with no text and no elements.
                    SchemaNode definition = context.FindGroup(item.GetCodeValue());
                    if (definition != null)
                    {
                        segment.s(definition.GetText());
                        this.AddElements(segment, context, definition.GetChildren());
                    }
                    parent.r(segment);
                }
            }
        }

        /// <summary>
        /// Process the schema elements data
        /// </summary>
        private void AddElements(CertRef segment, EdiContext context, SegmentArrayList nodes)
        {
            // Position counts across all elements and repeats of the segment, so an element with
            // sequence 3 in first place takes positions 1, 2 and 3, and the next element takes 4.
            int position = 0;
            for (int index = 0; index < nodes.CountItems(); index++)
            {
                SchemaNode item = (SchemaNode)nodes.Get(index);
                EdiNodeBase definition = item;
                // With no reference, the entry itself serves as its definition.
                if (!EdiUtility.IsNullOrEmpty(item.GetCodeValue()))
                {
                    definition = context.FindSegment(item.GetCodeValue());
                }

                SchemaNode3 element = null;
                for (int repeat = 0; repeat < item.GetSequence(); repeat++)
                {
                    if (((SchemaNode)definition).HasChildren())
                    {
                        element = this.BuildComposite(item, (SchemaNode)definition, context, segment.TJ(), ++position);
                    }
                    else
                    {
                        element = this.BuildElement(item, (SchemaNode)definition, context, segment.TJ(), ++position);
                    }

                    element.SetValue(((SchemaNode)definition).GetText());
                    segment.H(element);
                }
            }
        }
        /// <summary>
        /// Process the schema elements data
        /// </summary>
        private SequenceNode BuildComposite(SchemaNode item, SchemaNode definition, EdiContext context, string parentName, int position)
        {
            SequenceNode composite = new SequenceNode();
            // Add an id to the element
            if (item.GetSequence() > 1)
            {
                // A repeated entry is named from the parent name and its position so each copy is
                // distinct; a single entry uses its full name (description, else reference, else
                // name).
                HeaderEntry id = new HeaderEntry();
                EdiUtility.AppendCountField(parentName, position, id);
                composite.SetName(id.b());
            }
            else
            {
                composite.SetName(item.GetFullName());
            }

            composite.SetMinOccurs(item.GetLevel());
            composite.SetStatus(item.GetMinOccurs());

            // Add records
            int childPosition = 0;
            // Child positions restart at 1 inside each composite and are paired with the
            // composite's name, not the segment's.
            SegmentArrayList children = definition.GetChildren();
            for (int index = 0; index < children.CountItems(); index++)
            {
                SchemaNode child = (SchemaNode)children.Get(index);
                SchemaNode childDefinition = child;
                // With no reference, the child entry itself is used as its definition.
                if (!EdiUtility.IsNullOrEmpty(child.GetCodeValue()))
                {
                    childDefinition = context.FindSegment(child.GetCodeValue());
                }

                for (int repeat = 0; repeat < child.GetSequence(); repeat++)
                {
                    ElementNode element = this.BuildElement(child, childDefinition, context, composite.GetName(), ++childPosition);
                    composite.AddChild(element);
                }
            }

            return composite;
        }
        /// <summary>
        /// Process the schema elements data
        /// </summary>
        private ElementNode BuildElement(SchemaNode item, SchemaNode definition, EdiContext context, string parentName, int position)
        {
            ElementNode element = new ElementNode();
            // Add an id to the element
            if (item.GetSequence() > 1)
            {
                HeaderEntry id = new HeaderEntry();
                EdiUtility.AppendCountField(parentName, position, id);
                element.SetName(id.b());
            }
            else
            {
                element.SetName(item.GetFullName());
            }

            element.SetMinOccurs(item.GetLevel());
            element.SetStatus(item.GetMinOccurs());

            // Additional element attributes
            element.W(definition.GetOsMajorVersion());
            element.V(definition.GetRepeatCount());
            element.C(this.GetDataType(definition.GetTag()));
            // Code lists are keyed by the definition's name, the key under which MessageHandler
            // stores each field's collected codes; with no stored list the element gets no code
            // values.
            SegmentArrayList codes = context.LoadValues(definition.GetNameValue());
            if (codes != null)
            {
                ContentSource values = new ContentSource();
                for (int index = 0; index < codes.CountItems(); index++)
                {
                    values.H((string)codes.Get(index));
                }

                element.s(values);
            }

            return element;
        }
        /// <summary>
        /// Maps a schema data type to a numeric code: tests run in the order string, decimal, time,
        /// date, giving 3, 4, 6 and 5, and the first that succeeds wins; anything else gives 3.
        /// </summary>
        private int GetDataType(string cQ)
        {
            HeaderEntry value = new HeaderEntry();
            value.L(cQ);
            if (value.k("string"))
            {
                return 3;
            }

            if (value.k("decimal"))
            {
                return 4;
            }

            if (value.k("time"))
            {
                return 6;
            }

            if (value.k("date"))
            {
                return 5;
            }

            return 3;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ByteSource
        {
            internal NodeBase Data;
        }
    }

}
#pragma warning restore 1591
