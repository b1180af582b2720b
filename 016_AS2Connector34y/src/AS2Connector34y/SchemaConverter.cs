/*
 * Converts an XML Schema that describes an EDI transaction set into an EdiDocumentInfo tree of
 * loops, segments, composite and simple elements, and cross-field rules. A public entry point
 * parses a file or stream into a DOM-mode XmlParser held in navigator. FindRootElement then picks
 * the transaction set root, and ReadSequence walks its complexType/sequence, recursing through
 * AddNode into loops or segments. Segments read their child elements through ReadElement, which
 * resolves ref and type attributes by querying navigator for global declarations; each query moves
 * navigator.CurrentNode, so callers take the node from it right after the query. Loop detection
 * and an explicit root element name come from state set through Append and AppendToDocument before
 * conversion.
 */
using System;

namespace AS2Connector34y
{
    internal sealed partial class SchemaConverter : EdiNodeBase
    {
        /// <summary>
        /// Marker text searched for in element names to tell loops from segments. It starts as Loop
        /// and Append feeds it a different marker.
        /// </summary>
        private TextBuffer loopNames;
        /// <summary>
        /// Its context buffer holds a root element name given through AppendToDocument. While that
        /// name is empty, FindRootElement reads the root from the schema's EDI annotation instead.
        /// </summary>
        private CertificateExportSettings.StateHolder rootElementHolder;

        internal SchemaConverter()
        {
            rootElementHolder = new CertificateExportSettings.StateHolder();
            loopNames = new TextBuffer();
            // The context buffer must exist before FindRootElement tests it, even when no root
            // name is ever supplied.
            rootElementHolder.context = new TextBuffer();
            loopNames.L("Loop");
        }

        /// <summary>
        /// Call before CreateElement or CreateElementByName, because IsLoop reads loopNames on
        /// every AddNode.
        /// </summary>
        public void Append(string loopName)
        {
            loopNames.L(loopName);
        }

        /// <summary>
        /// Call before conversion. A non-empty name makes FindRootElement look up /schema/element
        /// with that name and skip the annotation lookup.
        /// </summary>
        public void AppendToDocument(string rootElement)
        {
            rootElementHolder.context.L(rootElement);
        }

        /// <summary>
        /// Each call builds a fresh parser into navigator, so conversions on one instance must not
        /// overlap. The root's name attribute is set on the document before the tree is filled.
        /// </summary>
        public EdiDocumentInfo CreateElementByName(string fileName)
        {
            EdiDocumentInfo document = new EdiDocumentInfo();
            navigator = new XmlParser(null, new object());
            navigator.SetDomMode(true);
            navigator.ParseFile(fileName);
            XmlNode2 root = FindRootElement(document);
            document.V(GetAttribute(root, "name"));
            ReadSequence(document, root);
            return document;
        }

        /// <summary>
        /// Same flow as CreateElementByName, but parses from an EdiStream.
        /// </summary>
        public EdiDocumentInfo CreateElement(EdiStream stream)
        {
            navigator = new XmlParser(null, new object());
            navigator.SetDomMode(true);
            navigator.ParseStream(stream);
            EdiDocumentInfo document = new EdiDocumentInfo();
            XmlNode2 root = FindRootElement(document);
            document.V(GetAttribute(root, "name"));
            ReadSequence(document, root);
            return document;
        }

        /// <summary>
        /// Accepts either an xs:element, whose complexType/sequence is then used, or a node that
        /// already holds the sequence children. Only children named element are read; annotations
        /// and other nodes are skipped.
        /// </summary>
        private void ReadSequence(EdiNode parent, XmlNode2 node)
        {
            if (ConnectorBase.AreEqual<string, string>(node.GetLocalName(), "element", 984, 'ϡ'))
            {
                node = node.Select("complexType/sequence");
            }
            // A null here means the element had no complexType/sequence, for example one built on
            // xs:all or xs:choice, so conversion stops with error 1099.
            if (node == null)
            {
                throw new ConnectorException2(1099, "Complex Types with xs:all or xs:choice are not supported at this time.");
            }
            for (XmlNode2 child = node.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "element", 67, 'z'))
                {
                    // A ref points at a global element declaration, which AddReferencedNode
                    // resolves.
                    if (GetAttribute(child, "ref") != null)
                    {
                        AddReferencedNode(parent, child);
                    }
                    else
                    {
                        AddNode(parent, child);
                    }
                }
            }
        }

        /// <summary>
        /// The referenced global declaration supplies the structure and name. The referencing
        /// element's minOccurs, maxOccurs and non-empty notes override it, because occurrence is
        /// set at the point of use.
        /// </summary>
        private void AddReferencedNode(EdiNode parent, XmlNode2 node)
        {
            string reference = GetAttribute(node, "ref");
            TextBuffer xpath = new TextBuffer();
            TextBuffer notes = new TextBuffer();
            xpath.L("/schema/element[@name='");
            xpath.F(reference);
            xpath.F("']");
            // Positions navigator on the global element. CurrentNode is read right away because
            // later queries inside AddNode move it.
            navigator.ValidateXPath(xpath.b());
            EdiNode target = AddNode(parent, navigator.CurrentNode);
            target.i(GetMinOccurs(node));
            target.F(GetMaxOccurs(node));
            notes.L(GetNotes(node));
            // Notes are copied only when the referencing element has some; otherwise the global
            // declaration's notes are kept.
            if (notes.n() > 0)
            {
                target.s(notes.b());
            }
        }

        /// <summary>
        /// Dispatches on the name. A name containing the loop marker becomes a loop; any other name
        /// becomes a segment whose Q value is the name cut at the underscore, so BEG_Beginning
        /// gives BEG.
        /// </summary>
        private EdiNode AddNode(EdiNode parent, XmlNode2 node)
        {
            string name = GetAttribute(node, "name");
            if (IsLoop(name))
            {
                return AddLoop(parent, node);
            }
            CertRef segment = AddSegment(parent, node);
            segment.Q(StripSuffix(segment.V()));
            return segment;
        }

        /// <summary>
        /// Fills the loop with its own sequence through ReadSequence before attaching it, so nested
        /// loops and segments are complete when the loop joins parent. Unlike the reference path,
        /// the loop takes notes even when they are empty.
        /// </summary>
        private EdiNode AddLoop(EdiNode parent, XmlNode2 node)
        {
            StringLocator loop = new StringLocator();
            TextBuffer notes = new TextBuffer();
            notes.L(GetNotes(node));
            loop.V(GetAttribute(node, "name"));
            loop.i(GetMinOccurs(node));
            loop.F(GetMaxOccurs(node));
            loop.s(notes.b());
            ReadSequence(loop, node);
            parent.r(loop);
            return loop;
        }

        /// <summary>
        /// Reads the segment's child elements in schema order, then its rules, and attaches the
        /// segment to parent last.
        /// </summary>
        private CertRef AddSegment(EdiNode parent, XmlNode2 node)
        {
            CertRef segment = new CertRef();
            segment.V(GetAttribute(node, "name"));
            segment.i(GetMinOccurs(node));
            segment.F(GetMaxOccurs(node));
            segment.s(GetNotes(node));
            XmlNode2 sequence = node.Select("complexType/sequence");
            for (XmlNode2 child = sequence.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "element", 109, 'T'))
                {
                    segment.H(ReadElement(child));
                }
            }
            AddSegmentRules(segment, node);
            parent.r(segment);
            return segment;
        }

        /// <summary>
        /// Segment rules come from annotation/appinfo/recordInfo, the same path notes are read
        /// from. A segment without that path gets no rules.
        /// </summary>
        private void AddSegmentRules(CertRef segment, XmlNode2 node)
        {
            XmlNode2 recordInfo = GetRecordInfo(node);
            if (recordInfo == null)
            {
                return;
            }
            for (XmlNode2 child = recordInfo.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "Rule", 377, 'ŀ'))
                {
                    segment.k(ReadRule(child));
                }
            }
        }

        /// <summary>
        /// Shared by AddSegmentRules and ReadCompositeRules; both callers treat a null result as
        /// having no rules.
        /// </summary>
        private XmlNode2 GetRecordInfo(XmlNode2 node)
        {
            PathQuery query = new PathQuery("annotation/appinfo/recordInfo", "/");
            return node.SelectNode(query);
        }

        /// <summary>
        /// Builds one rule from the condition type in the subjects attribute, then adds the
        /// qualifier and each Subject child's name in document order through U. The qualifier
        /// therefore always comes before the subject names.
        /// </summary>
        private GroupNode ReadRule(XmlNode2 node)
        {
            GroupNode rule = new GroupNode();
            string subjects = GetAttribute(node, "subjects");
            rule.j(GetConditionType(subjects));
            rule.U(GetAttribute(node, "qualifier"));
            for (XmlNode2 child = node.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "Subject", 51, '\n'))
                {
                    rule.U(GetAttribute(child, "name"));
                }
            }
            return rule;
        }

        /// <summary>
        /// Maps a condition designator to a numeric code. X12 designators and EDIFACT dependency
        /// notes share one number space: Exclusion and D1 give 1, Paired and D2 give 2, Required
        /// and D3 give 3, Conditional and D5 give 5, ListConditional and D6 give 6, D4 gives 4 and
        /// D7 gives 7. Anything unmatched gives 0. X12 names are tested with b and EDIFACT names
        /// with G.
        /// </summary>
        private int GetConditionType(string condition)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(condition);
            if (buffer.b("X12ConditionDesignatorX_Paired"))
            {
                return 2;
            }
            if (buffer.b("X12ConditionDesignatorX_Required"))
            {
                return 3;
            }
            if (buffer.b("X12ConditionDesignatorX_Exclusion"))
            {
                return 1;
            }
            if (buffer.b("X12ConditionDesignatorX_Conditional"))
            {
                return 5;
            }
            if (buffer.b("X12ConditionDesignatorX_ListConditional"))
            {
                return 6;
            }
            if (buffer.G("EFACT_DependencyNote_D1"))
            {
                return 1;
            }
            if (buffer.G("EFACT_DependencyNote_D2"))
            {
                return 2;
            }
            if (buffer.G("EFACT_DependencyNote_D3"))
            {
                return 3;
            }
            if (buffer.G("EFACT_DependencyNote_D4"))
            {
                return 4;
            }
            if (buffer.G("EFACT_DependencyNote_D5"))
            {
                return 5;
            }
            if (buffer.G("EFACT_DependencyNote_D6"))
            {
                return 6;
            }
            if (buffer.G("EFACT_DependencyNote_D7"))
            {
                return 7;
            }
            return 0;
        }

        /// <summary>
        /// A ref takes precedence over a type. An element with neither is read from its inline
        /// complexType or simpleType.
        /// </summary>
        private SchemaNode3 ReadElement(XmlNode2 node)
        {
            if (GetAttribute(node, "ref") != null)
            {
                return ReadElementReference(node);
            }
            if (GetAttribute(node, "type") != null)
            {
                return ReadTypedElement(node);
            }
            return ReadInlineElement(node);
        }

        /// <summary>
        /// Looks for a named complexType first and falls back to a named simpleType. In the simple
        /// case the data type comes from the type name itself, replacing whatever ReadSimpleType
        /// derived from the restriction base.
        /// </summary>
        private SchemaNode3 ReadTypedElement(XmlNode2 node)
        {
            string typeName = GetAttribute(node, "type");
            SchemaNode3 element = null;
            TextBuffer xpath = new TextBuffer();
            xpath.L("/schema/complexType[@name='");
            xpath.F(typeName);
            xpath.F("']");
            // CurrentNode is passed straight into ReadComposite, whose own queries move navigator
            // afterwards.
            if (navigator.TrySelectNode(xpath.b()))
            {
                SequenceNode composite = ReadComposite(navigator.CurrentNode);
                ReadCompositeRules(composite, node);
                element = composite;
            }
            else
            {
                xpath.L("/schema/simpleType[@name='");
                xpath.F(typeName);
                xpath.F("']");
                navigator.ValidateXPath(xpath.b());
                ElementNode simple = ReadSimpleType(navigator.CurrentNode, null);
                simple.C(GetDataType(typeName));
                element = simple;
            }
            // Name, occurrence and non-empty notes come from the using element, not from the named
            // type.
            element.SetName(GetAttribute(node, "name"));
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetStatus(GetMaxOccurs(node));
            TextBuffer notes = new TextBuffer();
            notes.L(GetNotes(node));
            if (notes.n() > 0)
            {
                element.SetValue(notes.b());
            }
            return element;
        }

        /// <summary>
        /// Unlike the typed path, notes are set even when empty. The element's annotation is handed
        /// to ReadSimpleType for the STD_Info data type fallback.
        /// </summary>
        private SchemaNode3 ReadInlineElement(XmlNode2 node)
        {
            SchemaNode3 element;
            XmlNode2 complexType = node.Select("complexType");
            if (complexType != null)
            {
                SequenceNode composite = ReadComposite(complexType);
                ReadCompositeRules(composite, node);
                element = composite;
            }
            else
            {
                element = ReadSimpleType(node.Select("simpleType"), node.Select("annotation"));
            }
            element.SetName(GetAttribute(node, "name"));
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetStatus(GetMaxOccurs(node));
            TextBuffer notes = new TextBuffer();
            notes.L(GetNotes(node));
            element.SetValue(notes.b());
            return element;
        }

        /// <summary>
        /// Resolves the global element and reads it fully, including any nested ref or type, then
        /// applies the local minOccurs, maxOccurs and non-empty notes. The global declaration's
        /// name is kept.
        /// </summary>
        private SchemaNode3 ReadElementReference(XmlNode2 node)
        {
            string reference = GetAttribute(node, "ref");
            TextBuffer xpath = new TextBuffer();
            xpath.L("/schema/element[@name='");
            xpath.F(reference);
            xpath.F("']");
            navigator.ValidateXPath(xpath.b());
            SchemaNode3 element = ReadElement(navigator.CurrentNode);
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetStatus(GetMaxOccurs(node));
            TextBuffer notes = new TextBuffer();
            notes.L(GetNotes(node));
            if (notes.n() > 0)
            {
                element.SetValue(notes.b());
            }
            return element;
        }

        /// <summary>
        /// Reads a composite from a complexType: first its own name and occurrence, then each
        /// element in its sequence through ReadElement. A complexType without a sequence yields an
        /// empty composite.
        /// </summary>
        private SequenceNode ReadComposite(XmlNode2 node)
        {
            SequenceNode composite = new SequenceNode();
            composite.SetName(GetAttribute(node, "name"));
            composite.SetMinOccurs(GetMinOccurs(node));
            composite.SetStatus(GetMaxOccurs(node));
            XmlNode2 sequence = node.Select("sequence");
            if (sequence != null)
            {
                for (XmlNode2 child = sequence.GetFirstChild(); child != null; child = child.GetNextNode())
                {
                    if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "element", 531, 'Ȫ'))
                    {
                        composite.AddChild((ElementNode)ReadElement(child));
                    }
                }
            }
            return composite;
        }

        /// <summary>
        /// Same Rule scan as AddSegmentRules, but attaches the rules to a composite through
        /// AddGroup.
        /// </summary>
        private void ReadCompositeRules(SequenceNode composite, XmlNode2 node)
        {
            XmlNode2 recordInfo = GetRecordInfo(node);
            if (recordInfo == null)
            {
                return;
            }
            for (XmlNode2 child = recordInfo.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                if (ConnectorBase.AreEqual<string, string>(child.GetLocalName(), "Rule", 36, '\u001D'))
                {
                    composite.AddGroup(ReadRule(child));
                }
            }
        }

        /// <summary>
        /// The data type comes from the restriction base. When that gives 0 and an annotation is
        /// present, the DataType attribute of appinfo/STD_Info is tried. The occurrence read here
        /// comes from the simpleType node, and callers overwrite it with the using element's
        /// values.
        /// </summary>
        private ElementNode ReadSimpleType(XmlNode2 node, XmlNode2 annotation)
        {
            ElementNode element = new ElementNode();
            XmlNode2 restriction = node.Select("restriction");
            ReadRestrictions(element, restriction);
            string baseType = GetAttribute(restriction, "base");
            int dataType = GetDataType(baseType);
            // Typed elements pass null here and set the data type from the type name afterwards.
            if (annotation != null && dataType == 0)
            {
                XmlNode2 info = annotation.Select("appinfo/STD_Info");
                if (info != null)
                {
                    baseType = GetAttribute(info, "DataType");
                    dataType = GetDataType(baseType);
                }
            }
            element.C(dataType);
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetStatus(GetMaxOccurs(node));
            return element;
        }

        /// <summary>
        /// recordInfo notes win over fieldInfo notes. A null node, or one with neither, yields an
        /// empty string.
        /// </summary>
        private string GetNotes(XmlNode2 node)
        {
            if (node != null)
            {
                XmlNode2 recordInfo = node.Select("annotation/appinfo/recordInfo");
                if (recordInfo != null)
                {
                    return GetAttribute(recordInfo, "notes");
                }
                XmlNode2 fieldInfo = node.Select("annotation/appinfo/fieldInfo");
                if (fieldInfo != null)
                {
                    return GetAttribute(fieldInfo, "notes");
                }
            }
            return "";
        }

        /// <summary>
        /// Reads only the enumeration, minLength and maxLength facets. Each enumeration value is
        /// added through P, and the length facets are parsed as integers into W and V.
        /// </summary>
        private void ReadRestrictions(ElementNode element, XmlNode2 restriction)
        {
            for (XmlNode2 child = restriction.GetFirstChild(); child != null; child = child.GetNextNode())
            {
                string localName = child.GetLocalName();
                if (ConnectorBase.AreEqual<string, string>(localName, "enumeration", 359, 'Ş'))
                {
                    element.P(GetAttribute(child, "value"));
                }
                else if (ConnectorBase.AreEqual<string, string>(localName, "minLength", 352, 'ř'))
                {
                    element.W(SignedPartStream.ParseInteger<string>(GetAttribute(child, "value"), 90, '='));
                }
                else if (ConnectorBase.AreEqual<string, string>(localName, "maxLength", 414, 'Ƨ'))
                {
                    element.V(SignedPartStream.ParseInteger<string>(GetAttribute(child, "value"), 98, '\u0005'));
                }
            }
        }

        /// <summary>
        /// True when the marker text from loopNames occurs anywhere in the name; with the default
        /// marker, a name such as N1Loop counts as a loop.
        /// </summary>
        private bool IsLoop(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(name);
            return buffer.A(loopNames.b()) >= 0;
        }

        /// <summary>
        /// Keeps the text before the underscore that M finds. An underscore at position 0, or none
        /// at all, leaves the name unchanged.
        /// </summary>
        private string StripSuffix(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(name);
            int index = buffer.M('_');
            if (index > 0)
            {
                buffer.F(0, index);
            }
            return buffer.b();
        }

        /// <summary>
        /// A missing minOccurs means 1, matching the XML Schema default.
        /// </summary>
        private int GetMinOccurs(XmlNode2 node)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(GetAttribute(node, "minOccurs"));
            if (buffer.n() == 0)
            {
                return 1;
            }
            return buffer.M();
        }

        /// <summary>
        /// A missing maxOccurs means 1, and unbounded is stored as -1, so consumers must treat -1
        /// as having no upper limit.
        /// </summary>
        private int GetMaxOccurs(XmlNode2 node)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(GetAttribute(node, "maxOccurs"));
            if (buffer.n() == 0)
            {
                return 1;
            }
            if (buffer.b("unbounded"))
            {
                return -1;
            }
            return buffer.M();
        }

        /// <summary>
        /// Finds the root in one of two ways. It uses the configured name from AppendToDocument, or
        /// else the root_reference of the schemaInfo annotation whose standard is EDI. The second
        /// way also fills the document's name from standards_version and its doc type from
        /// document_type.
        /// </summary>
        private XmlNode2 FindRootElement(EdiDocumentInfo document)
        {
            string xpath = "";
            // Any failure of the configured lookup is rethrown as error 207 naming the XPath tried
            // and pointing to the XsdRootElement setting.
            if (!rootElementHolder.context.k(""))
            {
                try
                {
                    xpath = MatchReader.JoinOrReplace<string, string, string>("/schema/element[@name='", rootElementHolder.context.b(), "']", 607, 543);
                    navigator.ValidateXPath(xpath);
                }
                catch (Exception)
                {
                    throw new ConnectorException2(207, MatchReader.JoinOrReplace<string, string, string>("Invalid XPath: ", xpath, ". Failed to find transaction set root element, try config 'XsdRootElement'", 690, 754));
                }
                return navigator.CurrentNode;
            }

            // This lookup uses xs: prefixes, unlike the other lookups.
            xpath = "/xs:schema/xs:annotation/xs:appinfo/schemaInfo[@standard='EDI']";
            try
            {
                navigator.ValidateXPath(xpath);
            }
            catch (Exception)
            {
                throw new ConnectorException2(207, MatchReader.JoinOrReplace<string, string, string>("Invalid XPath: ", xpath, ". Failed to find transaction set root element, try config 'XsdRootElement'", 27, 91));
            }
            document.SetName(navigator.GetAttributeText("standards_version"));
            document.SetDocType(navigator.GetAttributeText("document_type"));
            string rootReference = navigator.GetAttributeText("root_reference");
            // When document_type is absent or empty, the doc type is cut from root_reference: the
            // text after the version and one separator, up to the next underscore. For example,
            // X12_00401_850 with version 00401 finds the version at 4 and skips 4 + 5 + 1 = 10
            // characters to reach 850. No underscore is left, so the doc type is 850.
            if (document.GetDocType() == null || HashDeriveBytes.GetStringLength<string>(document.GetDocType(), 'Ċ', 'ę') == 0)
            {
                string version = document.GetName();
                int index = StringIndexer.b<string, string>(rootReference, version, 772, 803);
                string docType = CertificateCodec.SkipChars(rootReference, index + HashDeriveBytes.GetStringLength<string>(version, '\u034F', '͜') + 1);
                index = EdiElementNode2.IndexOfChar<string>(docType, '_', 62, 43);
                if (index > 0)
                {
                    docType = CertificateCodec.SliceString(docType, 0, index);
                }
                document.SetDocType(docType);
            }
            // The root is always located by root_reference, even when document_type was present.
            xpath = "/schema/element[@name='" + rootReference + "']";
            navigator.ValidateXPath(xpath);
            return navigator.CurrentNode;
        }

        /// <summary>
        /// Attributes are held in the node's Children2 list, and the first one whose name matches
        /// gives the value. Null means the attribute is absent, which the ref and type tests in
        /// ReadSequence and ReadElement rely on.
        /// </summary>
        private string GetAttribute(XmlNode2 node, string name)
        {
            SegmentArrayList attributes = (SegmentArrayList)node.Children2;
            for (int i = 0; i < attributes.CountItems(); i++)
            {
                HeaderParameter2 attribute = (HeaderParameter2)attributes.GetAt(i);
                if (ConnectorBase.AreEqual<string, string>(attribute.GetName(), name, 287, 'Ħ'))
                {
                    return attribute.GetDnName();
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a type name to a data type code by substring, and the order of the tests matters.
        /// ID is tested first, and AN is tested before A and N, so X12_AN gives 3 rather than 2 or
        /// 4. A name that matches none of them gives 0, which lets ReadSimpleType fall back to
        /// STD_Info.
        /// </summary>
        private int GetDataType(string typeName)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.L(typeName);
            if (buffer.A("ID") >= 0)
            {
                return 1;
            }
            if (buffer.A("AN") >= 0)
            {
                return 3;
            }
            if (buffer.A("A") >= 0)
            {
                return 2;
            }
            if (buffer.A("DT") >= 0)
            {
                return 5;
            }
            if (buffer.A("TM") >= 0)
            {
                return 6;
            }
            if (buffer.A("N") >= 0)
            {
                return 4;
            }
            if (buffer.A("R") >= 0)
            {
                return 7;
            }
            return 0;
        }

        /// <summary>
        /// Plain holder of an offset and a byte array, with no behaviour of its own.
        /// </summary>
        internal sealed class ChunkBuffer
        {
            internal int Offset;
            internal byte[] Data;

            internal ChunkBuffer()
            {
            }
        }

        /// <summary>
        /// Field-only container with no methods beyond its empty constructor.
        /// </summary>
        internal sealed class StreamState
        {
            internal int Count;
            internal byte[] Buffer;
            internal byte[] Checksum;
            internal long Position;
            internal bool IsComplete;
            internal MimePart Header;
            internal jK Trailer;
            internal bool IsEnd;

            internal StreamState()
            {
            }
        }

        /// <summary>
        /// Field-only container with no methods beyond its empty constructor.
        /// </summary>
        internal sealed class ParseContext
        {
            internal object Owner;
            internal object State;
            internal byte[] Payload;
            internal TlsSessionParameters Reader;
            internal bool IsCompressed;
            internal Certificate Writer;
            internal CacheEntry Cursor;
            internal bool IsFinal;
            internal bool IsClosed;
            internal ResponseCache Handler;
            internal int Depth;
            internal PacketBuffer Source;
            internal string Name;
            internal byte[] Header;
            internal byte[] Footer;
            internal int Offset;
            internal string Label;
            internal int Length;
            internal IBufferStream Target;
            internal IStreamSink Options;

            internal ParseContext()
            {
            }
        }
    }
}
