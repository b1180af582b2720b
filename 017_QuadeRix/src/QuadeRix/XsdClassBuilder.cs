/*
 * Turns an XSD schema into a tree of validation objects: an EdiWriter2 root holding loops
 * (ChildElementDefinition), segments (SegmentRef), composites (SequenceElement) and simple facets
 * (SchemaFacet), plus rules read from annotations. Each public build method first parses the
 * schema into a DOM stored in state.Info2, and every later XPath lookup for root, referenced or
 * named types runs against that parser, so parsing must come before any lookup. The root element
 * is found either by a configured name or through the EDI schemaInfo annotation. AddChildElements
 * then recurses through each xs:sequence. The loop marker and root name persist across builds
 * until ResetLoopState.
 */
namespace QuadeRix
{
    using MelmeTro.OftpportOps.ReceiveFile;
    using System;

    internal sealed class XsdClassBuilder : EdiNodeBase
    {
        private const string NameAttribute = "name";
        private const string RefAttribute = "ref";
        private const string BaseAttribute = "base";
        private const string TypeAttribute = "type";
        private const string ValueAttribute = "value";
        private const string NotesAttribute = "notes";
        private const string SequencePath = "complexType/sequence";
        private const string RecordInfoPath = "annotation/appinfo/recordInfo";
        private const string FieldInfoPath = "annotation/appinfo/fieldInfo";
        private const string ElementName = "element";
        private const string MinOccursAttribute = "minOccurs";
        private const string MaxOccursAttribute = "maxOccurs";
        private const string X12Paired = "X12ConditionDesignatorX_Paired";
        private const string X12Required = "X12ConditionDesignatorX_Required";
        private const string X12Exclusion = "X12ConditionDesignatorX_Exclusion";
        private const string X12Conditional = "X12ConditionDesignatorX_Conditional";
        private const string X12ListConditional = "X12ConditionDesignatorX_ListConditional";
        private const string EdifactD1 = "EFACT_DependencyNote_D1";
        private const string EdifactD2 = "EFACT_DependencyNote_D2";
        private const string EdifactD3 = "EFACT_DependencyNote_D3";
        private const string EdifactD4 = "EFACT_DependencyNote_D4";
        private const string EdifactD5 = "EFACT_DependencyNote_D5";
        private const string EdifactD6 = "EFACT_DependencyNote_D6";
        private const string EdifactD7 = "EFACT_DependencyNote_D7";
        /// <summary>
        /// Root element name used by FindRootElement; when it holds a name, the schemaInfo
        /// annotation is not consulted.
        /// </summary>
        private TextBuffer2 rootElementName;
        private ReceiveFileState state;

        internal XsdClassBuilder()
        {
            // state.Channel holds the substring that IsLoop searches element names for; it starts
            // as "Loop", so a name such as "N1Loop1" is built as a loop.
            state.Channel = new TextBuffer2();
            rootElementName = new TextBuffer2();
            state.Channel.Set("Loop");
        }

        public void ResetLoopState()
        {
            // Restores the default loop marker and clears the configured root name, so the next
            // build falls back to the schemaInfo annotation.
            state.Channel.Set("Loop");
            rootElementName.Reset();
        }

        public string GetLoopValue()
        {
            return state.Channel.GetText();
        }

        /// <summary>
        /// Replaces the loop marker used by IsLoop for all later builds.
        /// </summary>
        public void SetLoopValue(string value)
        {
            state.Channel.Set(value);
        }

        public string GetRawValue()
        {
            return rootElementName.GetText();
        }

        /// <summary>
        /// Sets the name FindRootElement looks up directly under /schema.
        /// </summary>
        public void SetRawValue(string value)
        {
            rootElementName.Set(value);
        }

        /// <summary>
        /// Parses the file, locates the root element, names the result from that element's name
        /// attribute and fills it with the root's sequence children.
        /// </summary>
        public EdiWriter2 BuildComplexTypeByName(string fileName)
        {
            EdiWriter2 complexType = new EdiWriter2();
            state.Info2 = new XmlParser(null, new object());
            state.Info2.SetBuildDom(true);
            state.Info2.ReadFile(fileName);
            XmlNode root = FindRootElement(complexType);
            complexType.SetName(GetAttribute(root, NameAttribute));
            AddChildElements(complexType, root);
            return complexType;
        }

        public EdiWriter2 BuildComplexTypeFromNode(StreamWrapper stream)
        {
            // The parser is replaced on every build, so nodes from an earlier schema are not
            // reachable afterwards.
            state.Info2 = new XmlParser(null, new object());
            state.Info2.SetBuildDom(true);
            state.Info2.ReadStream(stream);
            EdiWriter2 complexType = new EdiWriter2();
            XmlNode root = FindRootElement(complexType);
            complexType.SetName(GetAttribute(root, NameAttribute));
            AddChildElements(complexType, root);
            return complexType;
        }

        private void AddChildElements(ValidationSegment parent, XmlNode node)
        {
            // Element nodes are not walked directly; their complexType/sequence child holds the
            // members.
            if (TextHelper2.Matches<string, string>(node.GetValueText(), ElementName, 796, 811))
            {
                node = node.SelectNodeByPath(SequencePath);
            }
            // A null here means the element has no complexType/sequence child, for example when
            // its content model is xs:all or xs:choice.
            if (node == null)
            {
                throw new ConnectionException(1099, "Complex Types with xs:all or xs:choice are not supported at this time.");
            }
            // Walks the node list that starts at GetOsMajorVersion() and continues through
            // GetNextSibling(); only element nodes are used, so annotations and other children are
            // skipped.
            for (XmlNode child = node.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                if (TextHelper2.Matches<string, string>(child.GetValueText(), ElementName, 168, 159))
                {
                    // A ref attribute means the member is defined globally and must be looked up
                    // by name before it can be built.
                    if (GetAttribute(child, RefAttribute) != null)
                    {
                        AddReferencedElement(parent, child);
                    }
                    else
                    {
                        AddElement(parent, child);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the global element named by ref, then lets the referring node override its
        /// occurrence limits and, when present, its notes.
        /// </summary>
        private void AddReferencedElement(ValidationSegment parent, XmlNode node)
        {
            string reference = GetAttribute(node, RefAttribute);
            TextBuffer2 xpath = new TextBuffer2();
            TextBuffer2 notes = new TextBuffer2();
            xpath.Set("/schema/element[@name='");
            xpath.Append(reference);
            xpath.Append("']");
            // The lookup result is read from currentNode on the next line.
            state.Info2.ValidateXPath(xpath.GetText());
            XmlNode target = state.Info2.currentNode;
            ValidationSegment element = AddElement(parent, target);
            // Occurrence limits come from the ref site, not the global definition; a missing
            // attribute gives 1 in both cases.
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetMaxOccurs(GetMaxOccurs(node));
            notes.Set(GetNotes(node));
            // Empty notes at the ref site leave the notes already set from the global definition.
            if (notes.GetLength() > 0)
            {
                element.SetNotes(notes.GetText());
            }
        }

        /// <summary>
        /// The name alone decides the kind: names containing the loop marker become loops, all
        /// others become segments.
        /// </summary>
        private ValidationSegment AddElement(ValidationSegment parent, XmlNode node)
        {
            string name = GetAttribute(node, NameAttribute);
            if (IsLoop(name))
            {
                return AddLoop(parent, node);
            }
            SegmentRef segment = AddSegment(parent, node);
            // The tag is taken from the segment name after the segment is built, so it reflects
            // the name attribute of that node.
            segment.SetTag(GetSegmentTag(segment.GetName()));
            return segment;
        }

        /// <summary>
        /// Builds a loop and recurses through AddChildElements, so loops may nest to any depth; the
        /// loop is attached to the parent only after its own children are complete.
        /// </summary>
        private ValidationSegment AddLoop(ValidationSegment parent, XmlNode node)
        {
            ChildElementDefinition loop = new ChildElementDefinition();
            TextBuffer2 notes = new TextBuffer2();
            notes.Set(GetNotes(node));
            loop.SetName(GetAttribute(node, NameAttribute));
            loop.SetMinOccurs(GetMinOccurs(node));
            loop.SetMaxOccurs(GetMaxOccurs(node));
            // Unlike referenced elements, loop notes are set even when empty.
            loop.SetNotes(notes.GetText());
            AddChildElements(loop, node);
            parent.AddChild(loop);
            return loop;
        }

        /// <summary>
        /// Builds a segment from its complexType/sequence: each element child becomes a simple or
        /// composite data element, in document order, followed by the segment's rules.
        /// </summary>
        private SegmentRef AddSegment(ValidationSegment parent, XmlNode node)
        {
            SegmentRef segment = new SegmentRef();
            segment.SetName(GetAttribute(node, NameAttribute));
            segment.SetMinOccurs(GetMinOccurs(node));
            segment.SetMaxOccurs(GetMaxOccurs(node));
            segment.SetNotes(GetNotes(node));
            XmlNode sequence = node.SelectNodeByPath(SequencePath);
            for (XmlNode child = sequence.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                if (TextHelper2.Matches<string, string>(child.GetValueText(), ElementName, 136, 191))
                {
                    segment.AddElement(BuildElement(child));
                }
            }
            // Rules are added after all data elements, and the segment is attached to the parent
            // last.
            AddSegmentRules(segment, node);
            parent.AddChild(segment);
            return segment;
        }

        /// <summary>
        /// Each Rule child of the recordInfo annotation becomes one rule on the segment; with no
        /// recordInfo the segment gets no rules.
        /// </summary>
        private void AddSegmentRules(SegmentRef segment, XmlNode node)
        {
            XmlNode recordInfo = GetRecordInfo(node);
            if (recordInfo == null)
            {
                return;
            }
            for (XmlNode child = recordInfo.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                if (TextHelper2.Matches<string, string>(child.GetValueText(), "Rule", 876, 859))
                {
                    segment.AddRule(BuildRule(child));
                }
            }
        }

        private XmlNode GetRecordInfo(XmlNode node)
        {
            // Only children of the node found through this path are read as rules.
            StringTokenizer2 path = new StringTokenizer2("annotation/appinfo/recordInfo", "/");
            return node.SelectNode(path);
        }

        /// <summary>
        /// Item order matters: the qualifier attribute is always the first item, followed by each
        /// Subject's name in document order.
        /// </summary>
        private RuleValidator BuildRule(XmlNode node)
        {
            RuleValidator rule = new RuleValidator();
            string subjects = GetAttribute(node, "subjects");
            // The mode comes from the node's subjects attribute, mapped by GetRuleMode.
            rule.SetMode(GetRuleMode(subjects));
            rule.AddItem(GetAttribute(node, "qualifier"));
            for (XmlNode child = node.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                if (TextHelper2.Matches<string, string>(child.GetValueText(), "Subject", 246, 193))
                {
                    rule.AddItem(GetAttribute(child, NameAttribute));
                }
            }
            return rule;
        }

        /// <summary>
        /// Maps a condition designator name to a numeric rule mode. The checks run in order and the
        /// first that passes decides; X12 names are tried before EDIFACT notes, and several map to
        /// the same mode, for example X12Exclusion and EdifactD1 both give 1. A designator matching
        /// none gives 0.
        /// </summary>
        private int GetRuleMode(string designator)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(designator);
            int mode;
            if (text.dn(X12Paired))
            {
                mode = 2;
            }
            else if (text.dn(X12Required))
            {
                mode = 3;
            }
            else if (text.dn(X12Exclusion))
            {
                mode = 1;
            }
            else if (text.dn(X12Conditional))
            {
                mode = 5;
            }
            else if (text.dn(X12ListConditional))
            {
                mode = 6;
            }
            else if (text.dE(EdifactD1))
            {
                mode = 1;
            }
            else if (text.dE(EdifactD2))
            {
                mode = 2;
            }
            else if (text.dE(EdifactD3))
            {
                mode = 3;
            }
            else if (text.dE(EdifactD4))
            {
                mode = 4;
            }
            else if (text.dE(EdifactD5))
            {
                mode = 5;
            }
            else if (text.dE(EdifactD6))
            {
                mode = 6;
            }
            else if (text.dE(EdifactD7))
            {
                mode = 7;
            }
            else
            {
                mode = 0;
            }
            return mode;
        }

        /// <summary>
        /// Precedence is ref first, then type, then an inline definition; a node with both ref and
        /// type is built from its ref.
        /// </summary>
        private ElementBase BuildElement(XmlNode node)
        {
            ElementBase element;
            if (GetAttribute(node, RefAttribute) != null)
            {
                element = BuildReferencedElement(node);
            }
            else if (GetAttribute(node, TypeAttribute) != null)
            {
                element = BuildTypedElement(node);
            }
            else
            {
                element = BuildInlineElement(node);
            }
            return element;
        }

        /// <summary>
        /// A named type is looked up as a complexType first; only when none exists is a simpleType
        /// of that name required.
        /// </summary>
        private ElementBase BuildTypedElement(XmlNode node)
        {
            string typeName = GetAttribute(node, TypeAttribute);
            ElementBase element;
            TextBuffer2 xpath = new TextBuffer2();
            xpath.Set("/schema/complexType[@name='");
            xpath.Append(typeName);
            xpath.Append("']");
            // TryParseXPath reports a missing match through its result instead of failing, which
            // allows the fallback to simpleType.
            if (state.Info2.TryParseXPath(xpath.GetText()))
            {
                SequenceElement composite = BuildCompositeElement(state.Info2.currentNode);
                AddCompositeRules(composite, node);
                element = composite;
            }
            else
            {
                xpath.Set("/schema/simpleType[@name='");
                xpath.Append(typeName);
                xpath.Append("']");
                // ValidateXPath is used here because no further fallback exists after the
                // simpleType lookup.
                state.Info2.ValidateXPath(xpath.GetText());
                SchemaFacet simple = BuildSimpleElement(state.Info2.currentNode, null);
                // The data type is derived from the type name itself, replacing the value
                // BuildSimpleElement set from the restriction base; for a type named "X12_AN"
                // GetDataType gives 3.
                simple.SetBaseIndex(GetDataType(typeName));
                element = simple;
            }
            // Name and occurrence limits from the using node replace those taken from the type
            // definition.
            element.SetName(GetAttribute(node, NameAttribute));
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetMaxOccurs(GetMaxOccurs(node));
            TextBuffer2 notes = new TextBuffer2();
            notes.Set(GetNotes(node));
            if (notes.GetLength() > 0)
            {
                // Notes are stored through SetValue, and only when non-empty.
                element.SetValue(notes.GetText());
            }
            return element;
        }

        /// <summary>
        /// An inline complexType child makes a composite; otherwise the simpleType child is used,
        /// and the annotation is passed so a missing base type can fall back to the STD_Info
        /// DataType.
        /// </summary>
        private ElementBase BuildInlineElement(XmlNode node)
        {
            ElementBase element;
            XmlNode complexType = node.SelectNodeByPath("complexType");
            if (complexType != null)
            {
                SequenceElement composite = BuildCompositeElement(complexType);
                AddCompositeRules(composite, node);
                element = composite;
            }
            else
            {
                element = BuildSimpleElement(node.SelectNodeByPath("simpleType"), node.SelectNodeByPath("annotation"));
            }
            element.SetName(GetAttribute(node, NameAttribute));
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetMaxOccurs(GetMaxOccurs(node));
            TextBuffer2 notes = new TextBuffer2();
            notes.Set(GetNotes(node));
            // Inline elements always receive notes, an empty string when GetNotes finds none.
            element.SetValue(notes.GetText());
            return element;
        }

        /// <summary>
        /// Resolves ref through BuildElement, so a global element that is itself a ref or typed
        /// element is followed in turn.
        /// </summary>
        private ElementBase BuildReferencedElement(XmlNode node)
        {
            string reference = GetAttribute(node, RefAttribute);
            TextBuffer2 xpath = new TextBuffer2();
            xpath.Set("/schema/element[@name='");
            xpath.Append(reference);
            xpath.Append("']");
            state.Info2.ValidateXPath(xpath.GetText());
            XmlNode target = state.Info2.currentNode;
            ElementBase element = BuildElement(target);
            element.SetMinOccurs(GetMinOccurs(node));
            element.SetMaxOccurs(GetMaxOccurs(node));
            TextBuffer2 notes = new TextBuffer2();
            notes.Set(GetNotes(node));
            if (notes.GetLength() > 0)
            {
                element.SetValue(notes.GetText());
            }
            return element;
        }

        /// <summary>
        /// Composite without a sequence child is returned with no members.
        /// </summary>
        private SequenceElement BuildCompositeElement(XmlNode node)
        {
            SequenceElement composite = new SequenceElement();
            composite.SetName(GetAttribute(node, NameAttribute));
            composite.SetMinOccurs(GetMinOccurs(node));
            composite.SetMaxOccurs(GetMaxOccurs(node));
            XmlNode sequence = node.SelectNodeByPath("sequence");
            if (sequence != null)
            {
                for (XmlNode child = sequence.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
                {
                    if (TextHelper2.Matches<string, string>(child.GetValueText(), ElementName, 500, 451))
                    {
                        // The cast to SchemaFacet means every member built here must be a
                        // SchemaFacet.
                        composite.AddChild((SchemaFacet)BuildElement(child));
                    }
                }
            }
            return composite;
        }

        /// <summary>
        /// Same rule reading as AddSegmentRules, but rules on a composite are stored through
        /// AddAttribute.
        /// </summary>
        private void AddCompositeRules(SequenceElement composite, XmlNode node)
        {
            XmlNode recordInfo = GetRecordInfo(node);
            if (recordInfo == null)
            {
                return;
            }
            for (XmlNode child = recordInfo.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                if (TextHelper2.Matches<string, string>(child.GetValueText(), "Rule", 867, 852))
                {
                    composite.AddAttribute(BuildRule(child));
                }
            }
        }

        /// <summary>
        /// Reads facets from the restriction child, then derives the data type from its base
        /// attribute.
        /// </summary>
        private SchemaFacet BuildSimpleElement(XmlNode node, XmlNode annotation)
        {
            SchemaFacet facet = new SchemaFacet();
            XmlNode restriction = node.SelectNodeByPath("restriction");
            ApplyRestrictions(facet, restriction);
            string baseType = GetAttribute(restriction, BaseAttribute);
            int dataType = GetDataType(baseType);
            // The annotation fallback applies only when the base type gave 0: with a base that
            // yields 0 and an STD_Info DataType of "AN", the result is 3.
            if (annotation != null && dataType == 0)
            {
                XmlNode info = annotation.SelectNodeByPath("appinfo/STD_Info");
                if (info != null)
                {
                    baseType = GetAttribute(info, "DataType");
                    dataType = GetDataType(baseType);
                }
            }
            facet.SetBaseIndex(dataType);
            ((ElementBase)facet).SetMinOccurs(GetMinOccurs(node));
            facet.SetMaxOccurs(GetMaxOccurs(node));
            return facet;
        }

        /// <summary>
        /// recordInfo notes take priority over fieldInfo notes; if a recordInfo node exists, its
        /// notes attribute is returned even when missing, so fieldInfo is not tried. A null node or
        /// neither annotation gives an empty string.
        /// </summary>
        private string GetNotes(XmlNode node)
        {
            if (node != null)
            {
                XmlNode recordInfo = node.SelectNodeByPath(RecordInfoPath);
                if (recordInfo != null)
                {
                    return GetAttribute(recordInfo, NotesAttribute);
                }
                XmlNode fieldInfo = node.SelectNodeByPath(FieldInfoPath);
                if (fieldInfo != null)
                {
                    return GetAttribute(fieldInfo, NotesAttribute);
                }
            }
            return "";
        }

        /// <summary>
        /// Only enumeration, minLength and maxLength children are read; any other restriction child
        /// is ignored.
        /// </summary>
        private void ApplyRestrictions(SchemaFacet facet, XmlNode restriction)
        {
            for (XmlNode child = restriction.GetOsMajorVersion(); child != null; child = child.GetNextSibling())
            {
                string kind = child.GetValueText();
                if (TextHelper2.Matches<string, string>(kind, "enumeration", 846, 889))
                {
                    // Each enumeration value is added as an allowed item in document order.
                    facet.AddItem(GetAttribute(child, ValueAttribute));
                }
                else if (TextHelper2.Matches<string, string>(kind, "minLength", 263, 304))
                {
                    facet.SetItemCount(NumberParser.ParseIntValue<string>(GetAttribute(child, ValueAttribute), 74, 27));
                }
                else if (TextHelper2.Matches<string, string>(kind, "maxLength", 492, 475))
                {
                    facet.SetMinOccurs(NumberParser.ParseIntValue<string>(GetAttribute(child, ValueAttribute), 9, 88));
                }
            }
        }

        /// <summary>
        /// Searches the name for the current loop marker; a match anywhere in the name, not only at
        /// its end, makes the node a loop.
        /// </summary>
        private bool IsLoop(string name)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(name);
            return text.IndexOf(state.Channel.GetText()) >= 0;
        }

        /// <summary>
        /// Builds the segment tag from its name; the test requires an index greater than zero, so a
        /// result of zero or below leaves the whole name as the tag.
        /// </summary>
        private string GetSegmentTag(string name)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(name);
            int index = text.dj('_');
            if (index > 0)
            {
                text.H(0, index);
            }
            return text.GetText();
        }

        /// <summary>
        /// A missing or empty minOccurs gives 1.
        /// </summary>
        private int GetMinOccurs(XmlNode node)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(GetAttribute(node, "minOccurs"));
            if (text.GetLength() == 0)
            {
                return 1;
            }
            return text.iy();
        }

        /// <summary>
        /// A missing or empty maxOccurs gives 1; a value passing the "unbounded" check returns -1.
        /// </summary>
        private int GetMaxOccurs(XmlNode node)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(GetAttribute(node, MaxOccursAttribute));
            if (text.GetLength() == 0)
            {
                return 1;
            }
            if (text.dn("unbounded"))
            {
                return -1;
            }
            return text.iy();
        }

        /// <summary>
        /// Locates the root transaction set element. With a configured root name that element is
        /// looked up directly under /schema; otherwise the schemaInfo annotation with
        /// standard='EDI' supplies version, document type and the root_reference name to look up.
        /// </summary>
        private XmlNode FindRootElement(EdiWriter2 complexType)
        {
            string xpath = "";
            if (!rootElementName.dv(""))
            {
                try
                {
                    xpath = TransferPump.ReplaceText<string, string, string>("/schema/element[@name='", rootElementName.GetText(), "']", '\u00FB', '\u00F0');
                    state.Info2.ValidateXPath(xpath);
                }
                catch (Exception)
                {
                    // A failed lookup by configured name is reported as error 207 with the XPath
                    // that was tried.
                    throw new ConnectionException(207, TransferPump.ReplaceText<string, string, string>("Invalid XPath: ", xpath, ". Failed to find transaction set root element, try config 'XsdRootElement'", '\u0314', '\u031F'));
                }
                return state.Info2.currentNode;
            }

            xpath = "/xs:schema/xs:annotation/xs:appinfo/schemaInfo[@standard='EDI']";
            try
            {
                state.Info2.ValidateXPath(xpath);
            }
            catch (Exception)
            {
                throw new ConnectionException(207, TransferPump.ReplaceText<string, string, string>("Invalid XPath: ", xpath, ". Failed to find transaction set root element, try config 'XsdRootElement'", '\u033C', '\u0337'));
            }
            // standards_version and document_type are read from the schemaInfo node just found,
            // before the next lookup moves currentNode.
            complexType.F(state.Info2.GetAttributeValueOrNull("standards_version"));
            complexType.n(state.Info2.GetAttributeValueOrNull("document_type"));
            string rootReference = state.Info2.GetAttributeValueOrNull("root_reference");
            // When complexType.S() gives null or an empty string, a tag is derived from
            // root_reference instead. For root_reference "EFACT_D96A_ORDERS" and document type
            // "D96A", the text after "D96A" and one more character is "ORDERS"; it has no '_', so
            // "ORDERS" is kept.
            if (complexType.S() == null || EncodeStream.GetStringLength<string>(complexType.S(), 566, 513) == 0)
            {
                string documentType = complexType.n();
                int index = ConnectionHandlerBase2.FindTextIndex<string, string>(rootReference, documentType, 752, 664);
                string tag = EncodingHelper.SubstringFrom(rootReference, index + EncodeStream.GetStringLength<string>(documentType, 681, 670) + 1);
                index = SocketSupport.IndexOfChar<string>(tag, '_', 691, 757);
                // Only a '_' after the first character cuts the tag; a leading '_' or none leaves
                // it whole.
                if (index > 0)
                {
                    tag = EncodingHelper.Substring(tag, 0, index);
                }
                complexType.n(tag);
            }
            // This final lookup is not wrapped, so a failure here propagates as thrown instead of
            // becoming error 207.
            xpath = "/schema/element[@name='" + rootReference + "']";
            state.Info2.ValidateXPath(xpath);
            return state.Info2.currentNode;
        }

        /// <summary>
        /// Scans the node's children list as PropertyEntry pairs and returns the first whose key
        /// matches; null means absent, which callers test to choose between ref, type and inline
        /// forms.
        /// </summary>
        private string GetAttribute(XmlNode node, string name)
        {
            ElementList attributes = node.children;
            for (int index = 0; index < attributes.GetCount(); index++)
            {
                PropertyEntry entry = (PropertyEntry)attributes.GetAt(index);
                if (TextHelper2.Matches<string, string>(entry.GetKey(), name, 433, 390))
                {
                    return entry.GetContent();
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a type name to a data type index by substring, in order, so the first match wins.
        /// "AN" is tested before "A" because any name containing "AN" also contains "A"; a name
        /// with both "N" and "R" gives 4, since "N" is tested first. No match gives 0.
        /// </summary>
        private int GetDataType(string typeName)
        {
            TextBuffer2 text = new TextBuffer2();
            text.Set(typeName);
            int dataType;
            if (text.IndexOf("ID") >= 0)
            {
                dataType = 1;
            }
            else if (text.IndexOf("AN") >= 0)
            {
                dataType = 3;
            }
            else if (text.IndexOf("A") >= 0)
            {
                dataType = 2;
            }
            else if (text.IndexOf("DT") >= 0)
            {
                dataType = 5;
            }
            else if (text.IndexOf("TM") >= 0)
            {
                dataType = 6;
            }
            else if (text.IndexOf("N") >= 0)
            {
                dataType = 4;
            }
            else if (text.IndexOf("R") >= 0)
            {
                dataType = 7;
            }
            else
            {
                dataType = 0;
            }
            return dataType;
        }
    }
}
