/*
 * Converts EDI data between parsed segments and an XML form, in both directions. ParseNode reads
 * one XML fragment at a time. Interchange, FunctionalGroup and TransactionSet envelopes each yield
 * a header segment, and the Interchange header's first child element picks the handler stored in
 * parent. Plain segment elements become Segment objects, and closing envelope tags the parser
 * rejects become trailer segments with computed counts. WriteRecord does the reverse, turning a
 * Segment into XML text through the Write* helpers and the escaping and name-cleaning routines.
 * Most parser overrides forward to parent when one is set, so an Interchange with its Meta header
 * must be parsed before the handler-dependent paths do anything.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Management;
using System.Net.NetworkInformation;
using System.Web;
using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
    internal sealed class EdiXmlConverter : EdiParserBase
    {
        /// <summary>
        /// Counts segment elements read since the last envelope header; the TransactionSet trailer
        /// reports this plus two.
        /// </summary>
        private int segmentCount;
        /// <summary>
        /// Name of the TX- wrapper element currently open in written output, so the next closing
        /// record can close it first.
        /// </summary>
        private TextBuffer2 loopBuffer;
        /// <summary>
        /// True only while the latest Interchange element carried a Delimiters attribute that was
        /// read into this parser's delimiters.
        /// </summary>
        private bool hasDelimiters;
        private FileReadStream.NameRegistry registry = new FileReadStream.NameRegistry();

        /// <summary>
        /// Starts with empty key buffers, zeroed counters and the six envelope tokens registered,
        /// and with isStarted true.
        /// </summary>
        public EdiXmlConverter()
        {
            loopBuffer = new TextBuffer2();
            currentBuffer = new TextBuffer2();
            tempBuffer = new TextBuffer2();
            registry.q = new TextBuffer2();
            RegisterTokens();
            segmentCount = 0;
            depth = 0;
            registry.e = 0;
            hasDelimiters = false;
            isStarted = true;
            isFinished = false;
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that isStarted takes the given value
        /// and is passed on to the handler created for kind 0.
        /// </summary>
        public EdiXmlConverter(bool started)
        {
            loopBuffer = new TextBuffer2();
            currentBuffer = new TextBuffer2();
            tempBuffer = new TextBuffer2();
            registry.q = new TextBuffer2();
            RegisterTokens();
            segmentCount = 0;
            depth = 0;
            registry.e = 0;
            hasDelimiters = false;
            isStarted = started;
            isFinished = false;
        }

        /// <summary>
        /// ResetState forces isStarted back to true, so the argument is applied after it to win.
        /// Dropping parent and the three cached header segments means trailers can't be built until
        /// a new Interchange header is parsed.
        /// </summary>
        public void Restart(bool started)
        {
            ResetParser();
            ResetState();
            parent = null;
            currentNode = null;
            rootNode = null;
            nextNode = null;
            isStarted = started;
            isFinished = false;
        }

        /// <summary>
        /// Returns isStarted, the flag handed to the kind-0 handler's constructor in SelectHandler.
        /// </summary>
        public bool GetLookupText()
        {
            bool value = isStarted;
            return value;
        }

        public void SetEnabled(bool value)
        {
            isStarted = value;
        }

        /// <summary>
        /// Returns isFinished. When it is true, the writers emit schema notes as XML comments; when
        /// false, they emit them as desc attributes.
        /// </summary>
        public bool GetDotNetLabelText()
        {
            bool value = isFinished;
            return value;
        }

        public void SetRunning(bool value)
        {
            isFinished = value;
        }

        public string GetFrameworkLabel()
        {
            return currentBuffer.GetText();
        }

        /// <summary>
        /// When this text is non-empty, ParseNode reads the Interchange Meta element from it
        /// instead of from the incoming fragment.
        /// </summary>
        public void SetInterchangeKey(string value)
        {
            currentBuffer.Set(value);
        }

        public string GetOsMajorVersion()
        {
            return tempBuffer.GetText();
        }

        /// <summary>
        /// When non-empty, replaces the incoming fragment as the source of the FunctionalGroup Meta
        /// element in ParseNode.
        /// </summary>
        public void SetFunctionalKey(string value)
        {
            tempBuffer.Set(value);
        }

        public string GetFifthItem()
        {
            return registry.q.GetText();
        }

        /// <summary>
        /// When non-empty, replaces the incoming fragment as the source of the TransactionSet Meta
        /// element in ParseNode.
        /// </summary>
        public void SetTransactionKey(string value)
        {
            registry.q.Set(value);
        }

        public bool GetSixthItem()
        {
            bool value = hasDelimiters;
            return value;
        }

        /// <summary>
        /// Only has an effect when the active handler reports type id 1, the id that
        /// SelectHandler's kind-1 handler is cast to here; otherwise the call is ignored.
        /// </summary>
        public void ApplyHandlerMode(int mode)
        {
            if (parent != null && parent.GetTypeId() == 1) {
                ((EdifactInterchangeHandler) parent).SetEncodingLevel(mode);
            }
        }

        /// <summary>
        /// Reads the value from a type-1 handler and falls back to 1 when there is no handler or it
        /// has another type.
        /// </summary>
        public int GetHandlerCode()
        {
            if (parent != null && parent.GetTypeId() == 1) {
                return ((EdifactInterchangeHandler) parent).GetLookupText();
            } else {
                return 1;
            }
        }

        public EdiParserBase GetHandler()
        {
            return parent;
        }

        public override int GetTypeId()
        {
            int typeId = 2;
            return typeId;
        }

        /// <summary>
        /// Ignores any current values and leaves every one of the five delimiters set to '\0'.
        /// </summary>
        public override void LoadDelimiters(EdiDelimiters delimiters)
        {
            delimiters.SetComponentSeparator('\0');
            delimiters.SetReleaseChar('\0');
            delimiters.SetElementSeparator('\0');
            delimiters.SetSegmentTerminator('\0');
            delimiters.SetRepetitionSeparator('\0');
        }

        /// <summary>
        /// With no handler selected, this and the other forwarding overrides do nothing, so element
        /// content is dropped until an Interchange header has been parsed.
        /// </summary>
        public override void ProcessElement(Segment segment, TextBuffer2 output)
        {
            if (parent != null) {
                parent.ProcessElement(segment, output);
            }
        }

        public override void ProcessComponent(Segment segment, TextBuffer2 output)
        {
            if (parent != null) {
                parent.ProcessComponent(segment, output);
            }
        }

        public override void ProcessSubComponent(Segment segment, TextBuffer2 output)
        {
            if (parent != null) {
                parent.ProcessSubComponent(segment, output);
            }
        }

        public override void ProcessHeader(Segment segment, TextBuffer2 output)
        {
            if (parent != null) {
                parent.ProcessHeader(segment, output);
            }
        }

        public override string GetBufferText()
        {
            if (parent != null) {
                return parent.GetBufferText();
            }
            return base.GetBufferText();
        }

        /// <summary>
        /// Unlike the getter, which picks one source, this writes the text to both the handler and
        /// the base class.
        /// </summary>
        protected internal override void SetBufferText(string text)
        {
            if (parent != null) {
                parent.SetBufferText(text);
            }
            base.SetBufferText(text);
        }

        /// <summary>
        /// Returns null rather than a base lookup when no handler is set.
        /// </summary>
        public override SegmentRef FindSegment(string name)
        {
            if (parent != null) {
                return parent.FindSegment(name);
            } else {
                return null;
            }
        }

        public override string GetNodeText(Segment segment)
        {
            if (parent != null) {
                return parent.GetNodeText(segment);
            } else {
                return base.GetNodeText(segment);
            }
        }

        public override void ResetNode(Segment segment)
        {
            if (parent != null) {
                parent.ResetNode(segment);
            }
        }

        /// <summary>
        /// The loop-name buffer is local and discarded, so loop start and end elements only show up
        /// here as a null result.
        /// </summary>
        public override Segment CreateNode(TextBuffer2 text)
        {
            TextBuffer2 loopName = new TextBuffer2();
            return ParseNode(text, loopName);
        }

        /// <summary>
        /// Clears the caller's buffer and appends nothing to it.
        /// </summary>
        public override void AppendBuffer(TextBuffer2 buffer)
        {
            buffer.Reset();
        }

        /// <summary>
        /// After the handler has run, the segment's text is overwritten with the EdiParserBase
        /// value, called through base rather than this class's same-named getter.
        /// </summary>
        public override void ValidateNode(Segment segment)
        {
            if (parent != null) {
                parent.ValidateNode(segment);
            }
            segment.SetTextBuffer(base.GetLookupText());
        }

        /// <summary>
        /// Forwards to the handler, then sets the segment text from the base-class getter
        /// regardless of what the handler did.
        /// </summary>
        public override void FinishNode(Segment segment)
        {
            if (parent != null) {
                parent.FinishNode(segment);
            }
            segment.SetTextBuffer(base.GetDotNetLabelText());
        }

        public override void ApplyRule(EdiWriter2 rule, string name, Segment segment)
        {
            if (parent != null) {
                parent.ApplyRule(rule, name, segment);
            }
            segment.SetTextBuffer(base.GetFrameworkLabel());
        }

        public override void ClosePending(Segment segment)
        {
        }

        /// <summary>
        /// These three ignore the handler and only stamp the target's text from base-class getters.
        /// ParseNode calls the handler's versions of them, not these, when building trailers.
        /// </summary>
        public override void AssignElement(Segment segment, Segment target)
        {
            target.SetTextBuffer(base.GetSixthItem());
        }

        public override void AssignComponent(Segment segment, Segment target)
        {
            target.SetTextBuffer(base.GetFifthItem());
        }

        public override void ResolveRule(EdiWriter2 rule, Segment segment, Segment target)
        {
            target.SetTextBuffer(base.GetOsMajorVersion());
        }

        /// <summary>
        /// Clears everything set up by the constructor, including the three key buffers, but leaves
        /// parent and the cached header segments alone; Restart clears those.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            loopBuffer.Reset();
            currentBuffer.Reset();
            registry.q.Reset();
            tempBuffer.Reset();
            segmentCount = 0;
            depth = 0;
            registry.e = 0;
            hasDelimiters = false;
            isStarted = true;
            isFinished = false;
        }

        /// <summary>
        /// Kind 2 and any value other than 0, 1 or 3 leave no handler, which turns the forwarding
        /// overrides into no-ops.
        /// </summary>
        public void SelectHandler(int kind)
        {
            if (kind == 0) {
                parent = new X12Processor(isStarted);
            } else if (kind == 1) {
                parent = new EdifactInterchangeHandler();
            } else if (kind == 3) {
                parent = new StxHandler();
            } else {
                parent = null;
            }
        }

        /// <summary>
        /// Returns the Segment for one XML fragment, or null when the fragment is a loop boundary,
        /// unrecognised, or lacks the handler it needs. Envelope headers reset or advance the
        /// counters that later trailers report.
        /// </summary>
        public Segment ParseNode(TextBuffer2 text, TextBuffer2 loopName)
        {
            int start = 0;
            int end = 0;
            // The parser builds a DOM so the root and its children can be walked by index paths
            // such as "/[1]".
            XmlParser parser = new XmlParser(null, new object());
            try
            {
                parser.SetBuildDom(true);
                parser.AppendXPath(text.GetText());
                XmlNode root = (XmlNode) parser.FindNode("/[1]");
                if (root == null) {
                    return null;
                }
                // hasDelimiters is cleared for every Interchange element, so a missing attribute
                // doesn't keep delimiters from an earlier interchange.
                if (root.GetPrefix().Contains("Interchange")) {
                    hasDelimiters = false;
                    // The root's attribute entries must hold a Delimiters entry in first position,
                    // under the F() check shown. Its unescaped value is prefixed with "UNA" so
                    // that the EDIFACT separator reader can parse it as a service string advice.
                    if (root.children.F() == 1 && ((PropertyEntry) root.children.k(0)).GetKey().Contains("Delimiters")) {
                        TextBuffer2 serviceString = new TextBuffer2();
                        serviceString.Set("UNA");
                        serviceString.Append(UnescapeXml(((PropertyEntry) root.children.k(0)).GetContent()));
                        EdiDelimiters delimiters = new EdiDelimiters();
                        // Copying the current delimiters out, letting ReadSeparators change the
                        // copy and copying it back means any separator the attribute doesn't set
                        // keeps its existing value.
                        CopyDelimitersTo(delimiters);
                        EdifactInterchangeHandler.ReadSeparators(serviceString, delimiters);
                        CopyDelimitersFrom(delimiters);
                        hasDelimiters = true;
                    }
                    EdiNodeBase meta;
                    // With no stored interchange key, Meta is the root's first child; otherwise
                    // the parser is finalized and re-fed the stored text, whose first node stands
                    // in for Meta.
                    if (currentBuffer.GetLength() <= 0) {
                        meta = root.GetChildAt(0);
                    } else {
                        parser.FinalizeParser();
                        parser.AppendXPath(currentBuffer.GetText());
                        meta = parser.FindNode("/[1]");
                    }
                    // Meta must be an XmlNode named Meta whose position is past its start offset.
                    // The raw text between its end offset and version is what gets wrapped and
                    // rebuilt below.
                    if (meta is XmlNode && ((XmlNode) meta).position > ((XmlNode) meta).startOffset && ((XmlNode) meta).GetPrefix().Contains("Meta")) {
                        XmlNode metaNode = (XmlNode) meta;
                        object metaText = parser.GetTextRange(metaNode.endOffset, metaNode.version);
                        XmlNode header = metaNode.GetChildAt(0) as XmlNode;
                        if (header == null) {
                            return null;
                        }
                        // The name of Meta's first child picks the handler: ISA gives kind 0, UNB
                        // gives kind 1, STX gives kind 3. The handler's token list replaces the
                        // one registered in the constructor.
                        if (header.GetPrefix().Contains("ISA")) {
                            SelectHandler(0);
                            base.tokens = parent.tokens;
                            // For kind 0, a repetition separator read from the Delimiters
                            // attribute is cleared again; the writer also emits a space
                            // placeholder there for handlers with type id 0.
                            if (hasDelimiters) {
                                EdiDelimiters delimiters = new EdiDelimiters();
                                CopyDelimitersTo(delimiters);
                                delimiters.SetRepetitionSeparator('\0');
                                CopyDelimitersFrom(delimiters);
                            }
                        } else if (header.GetPrefix().Contains("UNB")) {
                            SelectHandler(1);
                            base.tokens = parent.tokens;
                        } else if (header.GetPrefix().Contains("STX")) {
                            SelectHandler(3);
                            base.tokens = parent.tokens;
                        } else {
                            SelectHandler(-1);
                        }
                        // The header element's name must contain the handler's own header name.
                        // The Meta content is then wrapped in that element, for example
                        // <UNB>...</UNB>, and parsed into the interchange header segment.
                        if (parent != null && header.GetPrefix().Contains(parent.GetLookupText())) {
                            TextBuffer2 xml = new TextBuffer2();
                            xml.Set("<");
                            xml.Append(parent.GetLookupText());
                            xml.Append(">");
                            xml.Append(metaText as string);
                            xml.Append("</");
                            xml.Append(parent.GetLookupText());
                            xml.Append(">");
                            currentNode = BuildSegment(xml);
                            // For EDIFACT, the second component of the first composite field,
                            // which in UNB is the syntax version number, sets the handler's
                            // encoding level when it is non-empty.
                            if (parent is EdifactInterchangeHandler) {
                                object first = currentNode.GetField(0);
                                if (first is RecordCursor && ((RecordCursor) first).HasContent()) {
                                    object level = ((RecordCursor) first).GetFieldAt(1).GetValue();
                                    if (!EncodingHelper.IsNullOrEmpty(level as string)) {
                                        ((EdifactInterchangeHandler) parent).SetEncodingLevel(EdiHelpers.ToInt(level as string));
                                    }
                                }
                            }
                            // A new interchange restarts the segment, transaction-set and group
                            // counters that the trailers report.
                            depth = segmentCount = 0;
                            registry.e = 0;
                            return currentNode;
                        }
                    }
                } else if (root.GetPrefix().Contains("FunctionalGroup")) {
                    EdiNodeBase meta;
                    if (tempBuffer.GetLength() <= 0) {
                        meta = root.GetChildAt(0);
                    } else {
                        parser.FinalizeParser();
                        parser.AppendXPath(tempBuffer.GetText());
                        meta = parser.FindNode("/[1]");
                    }
                    // The cast assumes the chosen Meta node is an XmlNode. The null check then
                    // covers a missing first child or a stored key whose text yields no node.
                    XmlNode metaNode = (XmlNode) meta;
                    if (metaNode != null && metaNode.position > metaNode.startOffset && metaNode.GetPrefix().Contains("Meta")) {
                        object metaText = parser.GetTextRange(metaNode.endOffset, metaNode.version);
                        XmlNode header = (XmlNode) metaNode.GetChildAt(0);
                        if (header == null) {
                            return null;
                        }
                        // As with the interchange, the header must match the handler's group
                        // header name before the Meta text is wrapped in it and parsed.
                        if (parent != null && header.GetPrefix().Contains(parent.GetDotNetLabelText())) {
                            TextBuffer2 xml = new TextBuffer2();
                            xml.Set("<");
                            xml.Append(parent.GetDotNetLabelText());
                            xml.Append(">");
                            xml.Append(metaText as string);
                            xml.Append("</");
                            xml.Append(parent.GetDotNetLabelText());
                            xml.Append(">");
                            rootNode = BuildSegment(xml);
                            // Each group header adds one to the registry counter the Interchange
                            // trailer reports, and depth is reset so it counts transaction sets
                            // within this group only.
                            registry.e = registry.e + 1;
                            depth = segmentCount = 0;
                            return rootNode;
                        }
                    }
                } else if (root.GetPrefix().Contains("TX-") && GetAttributeText(root, "type").Contains("TransactionSet")) {
                    EdiNodeBase meta;
                    if (registry.q.GetLength() <= 0) {
                        meta = root.GetChildAt(0);
                    } else {
                        parser.FinalizeParser();
                        parser.AppendXPath(registry.q.GetText());
                        meta = parser.FindNode("/[1]");
                    }
                    XmlNode metaNode = (XmlNode) meta;
                    if (metaNode != null && metaNode.position > metaNode.startOffset && metaNode.GetPrefix().Contains("Meta")) {
                        object metaText = parser.GetTextRange(metaNode.endOffset, metaNode.version);
                        // Unlike the envelopes above, the header element's name isn't compared
                        // with the handler's transaction header name; the Meta text is wrapped in
                        // that name unconditionally.
                        if (parent != null) {
                            TextBuffer2 xml = new TextBuffer2();
                            xml.Set("<");
                            xml.Append(parent.GetFrameworkLabel());
                            xml.Append(">");
                            xml.Append(metaText as string);
                            xml.Append("</");
                            xml.Append(parent.GetFrameworkLabel());
                            xml.Append(">");
                            nextNode = BuildSegment(xml);
                            // depth counts transaction sets since the last group or interchange
                            // header; segmentCount restarts for the new set's body.
                            depth++;
                            segmentCount = 0;
                            return nextNode;
                        }
                    }
                } else {
                    // A Loop element produces no segment and only reports its name through
                    // loopName.
                    if (GetAttributeText(root, "type").Contains("Loop")) {
                        loopName.Set(root.GetPrefix());
                        return null;
                    }
                    // A Segment element must have content past its start offset; the whole
                    // fragment is rebuilt by BuildSegment and adds one to segmentCount.
                    if (root.position > root.startOffset && GetAttributeText(root, "type").Contains("Segment")) {
                        Segment segment = BuildSegment(text);
                        segmentCount++;
                        return segment;
                    }
                }
            }
            catch (ConnectionException ex)
            {
                // Only error code 201 with a selected handler is handled. Then the fragment is
                // treated as a bare closing tag, and the name after the "</" marker is taken up to
                // ">" (start + 2 skips the marker, end - start - 2 is the name length).
                if (ex.ReadErrorCode() == 201 && parent != null) {
                    start = text.dP("</");
                    end = text.dP(">");
                    if (!(start >= 0 && end > start)) {
                        return null;
                    }
                    TextBuffer2 name = new TextBuffer2();
                    name.k(text.bv(start + 2), end - start - 2);
                    name.X();
                    TextBuffer2 path = new TextBuffer2();
                    path.Set("/");
                    path.Append(name.GetText());
                    // The Interchange trailer count is the number of groups when any were seen,
                    // otherwise the number of transaction sets. For example, 3 groups give 3; no
                    // groups and 2 sets give 2.
                    if (path.dn("/Interchange")) {
                        Segment trailer = new Segment();
                        parent.AssignElement(currentNode, trailer);
                        trailer.SetFieldNumber(0, registry.e == 0 ? depth : registry.e);
                        return trailer;
                    }
                    // The FunctionalGroup trailer count is depth, the number of transaction sets
                    // read since the group header.
                    if (path.dn("/FunctionalGroup")) {
                        Segment trailer = new Segment();
                        parent.AssignComponent(rootNode, trailer);
                        trailer.SetFieldNumber(0, depth);
                        return trailer;
                    }
                    // The count adds the header and trailer to the body segments: 5 segment
                    // elements after the TransactionSet header give a trailer value of 7.
                    if (path.dn("/TransactionSet")) {
                        Segment trailer = new Segment();
                        parent.ResolveRule(null, nextNode, trailer);
                        trailer.SetFieldNumber(0, segmentCount + 2);
                        return trailer;
                    }
                    // Closing a loop, like opening one, returns null and passes the name back
                    // through loopName.
                    if (name.bd("Loop")) {
                        loopName.bo(name);
                        return null;
                    }
                }
            }
            // Any other exception is not caught here and reaches the caller.
            return null;
        }

        /// <summary>
        /// Writes one segment as XML to output. Its text picks one of six layouts, either a bare
        /// tag or an opening element with fields ending in a closing Meta or segment tag, so
        /// envelope elements stay open until a later record writes their closing tag.
        /// </summary>
        public void WriteRecord(Segment segment, string newLine, TextBuffer2 output)
        {
            TextBuffer2 buffer = new TextBuffer2();
            bool inMeta = false;
            string name = (string) segment.GetTextBuffer();
            // Only "<" + name + ">" is written, so a name such as "/FunctionalGroup" comes out as
            // the closing tag </FunctionalGroup>.
            if (MatchSixthField(name) || MatchFifthField(name)) {
                buffer.Append("<");
                buffer.Append(name);
                buffer.Append(">");
                output.bo(buffer);
            } else if (MatchFourthField(name)) {
                // Any TX- wrapper opened for the current transaction set is closed before this tag
                // is written, and loopBuffer is cleared so it isn't closed twice.
                if (loopBuffer.GetLength() > 0) {
                    buffer.Append("</");
                    buffer.Append(loopBuffer.GetText());
                    buffer.Append(">");
                    buffer.Append(newLine);
                }
                loopBuffer.Reset();
                buffer.Append("<");
                buffer.Append(name);
                buffer.Append(">");
                output.bo(buffer);
            } else {
                if (MatchFirstField(name)) {
                    buffer.Append("<");
                    buffer.Append(name);
                    // Only the interchange opening element carries the Delimiters attribute that
                    // ParseNode reads back; a Meta element follows, and all fields go inside it.
                    WriteDelimitersAttribute(buffer);
                    buffer.Append("");
                    buffer.Append("http://www.edi-vendor.example");
                    buffer.Append("\">");
                    buffer.Append(newLine);
                    buffer.Append("<");
                    buffer.Append("Meta");
                    buffer.Append(">");
                    buffer.Append(newLine);
                    inMeta = true;
                } else if (MatchSecondField(name)) {
                    buffer.Append("<");
                    buffer.Append(name);
                    buffer.Append(">");
                    buffer.Append(newLine);
                    buffer.Append("<");
                    buffer.Append("Meta");
                    buffer.Append(">");
                    buffer.Append(newLine);
                    inMeta = true;
                } else if (MatchThirdField(name)) {
                    buffer.Append("<");
                    buffer.Append(name);
                    buffer.Append(">");
                    buffer.Append(newLine);
                    // The wrapper name comes from the nearest schema ancestor of kind 0, or
                    // TX-NoSchema when none exists, and is kept in loopBuffer so a later closing
                    // record can close it.
                    loopBuffer.Reset();
                    AppendSchemaName((ValidationSegment) segment.GetSource(), loopBuffer);
                    if (loopBuffer.GetLength() > 0) {
                        buffer.Append("<");
                        buffer.Append(loopBuffer.GetText());
                        buffer.Append(" ");
                        buffer.Append("type");
                        buffer.Append("=\"");
                        buffer.Append("TransactionSet");
                        buffer.Append("\">");
                        buffer.Append(newLine);
                    }
                    buffer.Append("<");
                    buffer.Append("Meta");
                    buffer.Append(">");
                    buffer.Append(newLine);
                    inMeta = true;
                } else {
                    // A plain segment gets a type="Segment" attribute, which ParseNode needs to
                    // recognise it, and an optional SegmentName attribute that BuildSegment
                    // prefers as the segment name.
                    SegmentRef source = (SegmentRef) segment.GetSource();
                    if (source != null && isFinished) {
                        WriteComment(source.GetNotes(), newLine, buffer);
                    }
                    buffer.Append("<");
                    buffer.Append(name);
                    buffer.Append(" ");
                    buffer.Append("type");
                    buffer.Append("=\"");
                    buffer.Append("Segment");
                    buffer.Append("\"");
                    TextBuffer2 altName = new TextBuffer2();
                    altName.Set(segment.GetAltText());
                    if (altName.GetLength() > 0) {
                        buffer.Append(" ");
                        buffer.Append("SegmentName");
                        buffer.Append("=\"");
                        buffer.b(altName.GetText(), altName.GetLength());
                        buffer.Append("\"");
                    }
                    if (source != null && !isFinished) {
                        WriteDescriptionAttribute(source.GetNotes(), buffer);
                    }
                    buffer.Append(">");
                    buffer.Append(newLine);
                }
                // Composite fields and simple fields go through separate writers. A repeat count
                // of 0 or 1 passes -1 so the cursor's repeat index is left as it is, while higher
                // counts write one sibling element per repeat.
                for (int index = 0; index < segment.GetFieldCount(); index++) {
                    RecordCursor field = segment.GetField(index) as RecordCursor;
                    if (field.HasContent()) {
                        if (field.GetFrameworkLabel() <= 1) {
                            WriteComposite(buffer, field, -1, newLine);
                        } else {
                            for (int repeat = 0; repeat < field.GetFrameworkLabel(); repeat++) {
                                WriteComposite(buffer, field, repeat, newLine);
                            }
                        }
                    } else {
                        if (field.GetFrameworkLabel() <= 1) {
                            WriteSimpleElement(buffer, field, -1, newLine);
                        } else {
                            for (int repeat = 0; repeat < field.GetFrameworkLabel(); repeat++) {
                                WriteSimpleElement(buffer, field, repeat, newLine);
                            }
                        }
                    }
                }
                // Envelope headers close only their Meta element; the envelope element itself
                // stays open for the records that follow.
                if (inMeta) {
                    buffer.Append("</");
                    buffer.Append("Meta");
                    buffer.Append(">");
                } else {
                    buffer.Append("</");
                    buffer.Append(name);
                    buffer.Append(">");
                }
                output.bo(buffer);
            }
        }

        /// <summary>
        /// The opening and closing forms of the three envelope names are added to the base token
        /// list; ParseNode replaces that list with the handler's once a header selects one.
        /// </summary>
        private void RegisterTokens()
        {
            base.tokens.q("Interchange");
            base.tokens.q("FunctionalGroup");
            base.tokens.q("TransactionSet");
            base.tokens.q("/TransactionSet");
            base.tokens.q("/FunctionalGroup");
            base.tokens.q("/Interchange");
        }

        /// <summary>
        /// Null or empty notes produce nothing; otherwise the escaped text is written as an XML
        /// comment followed by the newline.
        /// </summary>
        private void WriteComment(string text, string newLine, TextBuffer2 output)
        {
            if (text != null && text.Length > 0) {
                output.Append("<!--");
                EscapeXml(text, output);
                output.Append("-->");
                output.Append(newLine);
            }
        }

        /// <summary>
        /// Null or empty notes add nothing; otherwise the escaped text becomes a desc attribute,
        /// with its leading space included.
        /// </summary>
        private void WriteDescriptionAttribute(string text, TextBuffer2 output)
        {
            if (text != null && text.Length > 0) {
                output.Append(" ");
                output.Append("desc");
                output.Append("=\"");
                EscapeXml(text, output);
                output.Append("\"");
            }
        }

        /// <summary>
        /// Returns the content of the first entry whose key contains name as a substring, or an
        /// empty string when none matches, so the callers' Contains checks then fail.
        /// </summary>
        private string GetAttributeText(XmlNode node, string name)
        {
            for (int index = 0; index < node.children.F(); index++) {
                PropertyEntry entry = (PropertyEntry) node.children.b(index);
                if (entry.GetKey().Contains(name)) {
                    return entry.GetContent();
                }
            }
            return "";
        }

        /// <summary>
        /// Parses the XML into a segment named by the root's local name, or by its SegmentName
        /// attribute when present, with one field per run of child elements.
        /// </summary>
        private Segment BuildSegment(TextBuffer2 text)
        {
            Segment segment = new Segment();
            XmlParser parser = new XmlParser(null, new object());
            string path = "/[1]";
            parser.SetBuildDom(true);
            parser.AppendXPath(text.GetText());
            parser.ValidateXPath(path);
            segment.SetTextBuffer(parser.GetNodeLocalName());
            string segmentName = parser.GetAttributeValueByName("SegmentName") as string;
            if (!EdiHelpers.IsNullOrEmpty(segmentName)) {
                segment.SetTextBuffer(segmentName);
            }
            int count = parser.GetNodeIndex();
            RecordCursor previous = null;
            TextBuffer2 previousName = new TextBuffer2();
            bool previousComposite = false;
            bool isNew = true;
            // Children are addressed by 1-based index paths such as "/[1]/[2]", up to the count
            // the parser reports.
            for (int index = 1; index <= count; index++) {
                XmlNode node = (XmlNode) parser.FindNode(path + "/[" + index + "]");
                string nodeName = node.GetPrefix();
                bool composite = node.HasAttribute("type", "Composite");
                isNew = true;
                RecordCursor field;
                // A child with the same name and composite flag as the one before it becomes a new
                // repeat of the same field: <N1>a</N1><N1>b</N1> gives one field with two repeats,
                // while differing names or flags start a new field.
                if (previous != null && previousName.dn(nodeName) && previousComposite == composite) {
                    field = previous;
                    field.AddEmptyRepeat();
                    isNew = false;
                } else {
                    field = new RecordCursor();
                    field.SetBuffer(nodeName);
                    previous = field;
                    previousName.Set(nodeName);
                    previousComposite = composite;
                }
                // Each component of a composite is stored as its element name plus text content; a
                // simple element stores only its text.
                if (composite) {
                    for (int child = 0; child < node.GetChildTotal(); child++) {
                        XmlNode component = (XmlNode) node.GetChildAt(child);
                        ValueCursor value = new ValueCursor();
                        value.AppendText(component.GetPrefix());
                        value.SetValue(component.GetTextContent());
                        field.AppendField(value);
                    }
                } else {
                    field.SetCurrentValue(node.GetTextContent());
                }
                // A repeat has already been added to the segment, so only newly created fields are
                // added.
                if (isNew) {
                    segment.AddField(field);
                }
            }
            return segment;
        }

        /// <summary>
        /// Writes one composite occurrence, moving the cursor to repeat first unless it is -1, with
        /// one child element per component. A note comes first as a comment or is added as a desc
        /// attribute, depending on isFinished.
        /// </summary>
        private void WriteComposite(TextBuffer2 output, RecordCursor cursor, int repeat, string newLine)
        {
            ElementBase schema = (ElementBase) cursor.GetSchema();
            TextBuffer2 elementName = new TextBuffer2();
            AppendXmlName(cursor.GetBuffer(), elementName);

            if (schema != null && isFinished) {
                WriteComment(schema.GetValue(), newLine, output);
            }
            output.Append("<");
            output.Append(elementName.GetText());
            output.Append(" ");
            output.Append(" ");
            output.Append("type");
            output.Append("=\"");
            output.Append("Composite");
            output.Append("\"");
            if (schema != null && !isFinished) {
                WriteDescriptionAttribute(schema.GetValue(), output);
            }
            output.Append(">");
            if (repeat != -1) {
                cursor.SetRepeatIndex(repeat);
            }
            EdiNodeBase nodes = cursor.GetNodes();
            // Components are written only when the cursor's nodes form a RecordList. Otherwise the
            // composite element is written empty.
            for (int index = 0; nodes is RecordList && index < ((RecordList) nodes).GetCount(); index++) {
                ValueCursor value = (ValueCursor) cursor.GetFieldAt(index);
                TextBuffer2 componentName = new TextBuffer2();
                AppendXmlName(value.GetSerializedText(), componentName);
                // A component with no usable name is named from the element name, a dot and the
                // 1-based position, so the second unnamed component of C040 becomes C040.2.
                if (componentName.GetLength() <= 0) {
                    componentName.Append(elementName.GetText());
                    componentName.Append(".");
                    componentName.v(index + 1);
                }
                output.Append("<");
                output.b(componentName.GetText(), componentName.GetLength());
                output.Append(">");
                EscapeXml(value.GetValue(), output);
                output.Append("</");
                output.b(componentName.GetText(), componentName.GetLength());
                output.Append(">");
            }
            output.Append("</");
            output.Append(elementName.GetText());
            output.Append(">");
            output.Append(newLine);
        }

        /// <summary>
        /// Writes one simple element, moving to the repeat before reading the schema, so the schema
        /// and value belong to that occurrence.
        /// </summary>
        private void WriteSimpleElement(TextBuffer2 output, RecordCursor cursor, int repeat, string newLine)
        {
            if (repeat != -1) {
                cursor.SetRepeatIndex(repeat);
            }
            object schema = cursor.GetSchema();
            if (schema is ElementBase && isFinished) {
                WriteComment(((ElementBase) schema).GetValue(), newLine, output);
            }
            TextBuffer2 elementName = new TextBuffer2();
            AppendXmlName(cursor.GetBuffer(), elementName);
            output.Append("<");
            output.Append(elementName.GetText());
            if ((ElementBase) schema != null && !isFinished) {
                WriteDescriptionAttribute(((ElementBase) schema).GetValue(), output);
            }
            TextBuffer2 value = new TextBuffer2();
            EscapeXml(cursor.GetCurrentAsString(), value);
            // An empty value, after escaping, is written as a self-closing tag.
            if (value.GetLength() <= 0) {
                output.Append("/>");
            } else {
                output.Append(">");
                // In comment mode, when the schema's flag is false, the schema is treated as a
                // SchemaFacet. A note found for the raw value is placed as a comment just before
                // the value, and it is written without escaping.
                if (schema is ElementBase && isFinished && !((ElementBase) schema).GetOsMajorVersion()) {
                    SchemaFacet facet = (SchemaFacet) schema;
                    string note = facet.GetAttribute(cursor.GetCurrentAsString()) as string;
                    if (!EdiHelpers.IsNullOrEmpty(note)) {
                        output.Append("<!--");
                        output.Append(note);
                        output.Append("-->");
                    }
                }
                output.Append(value.GetText());
                output.Append("</");
                output.Append(elementName.GetText());
                output.Append(">");
            }
            output.Append(newLine);
        }

        /// <summary>
        /// Builds the Delimiters attribute from the current delimiters and skips it entirely when
        /// they are empty. The layout is element separator, component separator, '.', repetition,
        /// terminator and then the release character when one is set.
        /// </summary>
        private void WriteDelimitersAttribute(TextBuffer2 output)
        {
            EdiDelimiters delimiters = new EdiDelimiters();
            CopyDelimitersTo(delimiters);
            if (delimiters != null && !delimiters.IsEmpty()) {
                TextBuffer2 terminator = new TextBuffer2();
                TextBuffer2 repetition = new TextBuffer2();
                TextBuffer2 text = new TextBuffer2();
                // A '\0' terminator is written as a space so the positions stay fixed. With '*',
                // ':' and '~' under a type-0 handler and no release character, the text is "*:.
                // ~".
                if (delimiters.GetSegmentTerminator() == '\0') {
                    terminator.Append(" ");
                } else {
                    terminator.Append(delimiters.GetSegmentTerminator());
                }
                if (parent.GetTypeId() == 0) {
                    repetition.Append(" ");
                } else {
                    repetition.Append(delimiters.GetRepetitionSeparator());
                }
                text.Append(delimiters.GetElementSeparator());
                text.Append(delimiters.GetComponentSeparator());
                text.Append('.');
                text.b(repetition.GetText(), repetition.GetLength());
                text.b(terminator.GetText(), terminator.GetLength());
                char release = delimiters.GetLookupText();
                if (release != '\0') {
                    text.Append(release);
                }
                output.Append(" ");
                output.Append("Delimiters");
                output.Append("=\"");
                EscapeXml(text.GetText(), output);
                output.Append("\"");
            }
        }

        /// <summary>
        /// Walks up the parent chain to the first node of kind 0 and writes its TX- name. Reaching
        /// the top without one writes TX-NoSchema.
        /// </summary>
        private void AppendSchemaName(ValidationSegment node, TextBuffer2 output)
        {
            while (node != null) {
                if (node.GetKind() == 0) {
                    AppendTransactionName((EdiWriter2) node, output);
                    return;
                } else {
                    node = node.GetParent();
                }
            }
            output.Append("TX-NoSchema");
        }

        /// <summary>
        /// Escapes the five XML special characters by copying each run of plain text before one,
        /// then its entity. When no special character appears, start stays 0 and the text is
        /// appended unchanged.
        /// </summary>
        private static void EscapeXml(string text, TextBuffer2 output)
        {
            int start = 0;
            int index = 0;
            for (index = 0; index < text.Length; index++) {
                char current = text[index];
                if (current == '<') {
                    if (index > start) {
                        output.Append(EncodingHelper.Substring(text, start, index));
                    }
                    output.Append("&lt;");
                    start = index + 1;
                } else if (current == '>') {
                    if (index > start) {
                        output.Append(EncodingHelper.Substring(text, start, index));
                    }
                    output.Append("&gt;");
                    start = index + 1;
                } else if (current == '&') {
                    if (index > start) {
                        output.Append(EncodingHelper.Substring(text, start, index));
                    }
                    output.Append("&amp;");
                    start = index + 1;
                } else if (current == '\'') {
                    if (index > start) {
                        output.Append(EncodingHelper.Substring(text, start, index));
                    }
                    output.Append("&apos;");
                    start = index + 1;
                } else if (current == '"') {
                    if (index > start) {
                        output.Append(EncodingHelper.Substring(text, start, index));
                    }
                    output.Append("&quot;");
                    start = index + 1;
                }
            }
            if (start == 0) {
                output.Append(text);
            } else {
                // Copies the text left after the last special character, if any.
                if (index > start) {
                    output.Append(EncodingHelper.Substring(text, start, index));
                }
            }
        }

        /// <summary>
        /// Reverses EscapeXml for the same five entities; an '&amp;' without a later ';' or an
        /// unknown entity is copied as it stands. With nothing replaced, start stays 0 and the
        /// original string is returned, while "&amp;lt;b&amp;gt;" gives "&lt;b&gt;".
        /// </summary>
        private static string UnescapeXml(string text)
        {
            TextBuffer3 result = new TextBuffer3();
            int start = 0;
            int index = 0;
            for (index = 0; index < text.Length; index++) {
                char current = text[index];
                if (current == '&') {
                    // The search starts at the '&', so end is greater than index whenever a ';'
                    // follows. The entity text includes that ';'.
                    int end = text.IndexOf(";", index);
                    if (end > index) {
                        string entity = EncodingHelper.Substring(text, index, end + 1);
                        if (entity.Contains("&lt;")) {
                            if (index > start) {
                                result.AppendString(EncodingHelper.Substring(text, start, index));
                            }
                            result.AppendString("<");
                            // The loop continues after the ';', and the next plain run starts
                            // there.
                            index = end;
                            start = end + 1;
                        } else if (entity.Contains("&gt;")) {
                            if (index > start) {
                                result.AppendString(EncodingHelper.Substring(text, start, index));
                            }
                            result.AppendString(">");
                            index = end;
                            start = end + 1;
                        } else if (entity.Contains("&amp;")) {
                            if (index > start) {
                                result.AppendString(EncodingHelper.Substring(text, start, index));
                            }
                            result.AppendString("&");
                            index = end;
                            start = end + 1;
                        } else if (entity.Contains("&apos;")) {
                            if (index > start) {
                                result.AppendString(EncodingHelper.Substring(text, start, index));
                            }
                            result.AppendString("'");
                            index = end;
                            start = end + 1;
                        } else if (entity.Contains("&quot;")) {
                            if (index > start) {
                                result.AppendString(EncodingHelper.Substring(text, start, index));
                            }
                            result.AppendString("\"");
                            index = end;
                            start = end + 1;
                        }
                    }
                }
            }
            if (start == 0) {
                return text;
            } else {
                if (index > start) {
                    result.AppendString(EncodingHelper.Substring(text, start, index));
                }
                return result.ToText();
            }
        }

        /// <summary>
        /// Makes an element name from field text: a first character that is neither '_' nor a basic
        /// symbol gets '_' put before it but is still kept. Later characters outside the allowed
        /// set are replaced by '_'. A null or empty name writes nothing, which WriteComposite then
        /// handles with its positional fallback.
        /// </summary>
        private static void AppendXmlName(string name, TextBuffer2 output)
        {
            if (EdiHelpers.IsNullOrEmpty(name)) {
                return;
            }
            char current = name[0];
            if (!(current == '_') && !EdiHelpers.IsBasicSymbol(current)) {
                output.Append('_');
            }
            output.Append(current);
            for (int index = 1; index < name.Length; index++) {
                current = name[index];
                if (EdiHelpers.IsBasicSymbol(current) || EdiHelpers.IsAllowedChar(current) || current == '-' || current == '_' || current == '.') {
                    output.Append(current);
                }
                else {
                    output.Append('_');
                }
            }
        }

        /// <summary>
        /// Writes "TX-" followed by the contents of a buffer first passed to the schema;
        /// WriteRecord emits this as the transaction set wrapper element name that ParseNode
        /// recognises.
        /// </summary>
        public static void AppendTransactionName(EdiWriter2 schema, TextBuffer2 output)
        {
            TextBuffer2 name = new TextBuffer2();
            schema.q(name);
            output.Append("TX-");
            output.b(name.GetText(), name.GetLength());
        }

        /// <summary>
        /// Holds four references that callers set directly; the constructor leaves them all at
        /// their defaults.
        /// </summary>
        internal sealed class ConversionContext
        {
            internal UntypedList Source;
            internal IFolderNavigator Target;
            internal IFolderLookup Buffer;
            internal UntypedList Fallback;

            internal ConversionContext()
            {
            }
        }
    }
}
