/*
 * Reads and writes the EDIFACT interchange envelope on top of EdifactSyntaxBase. The constructor
 * builds two sets of service segment layouts, one for syntax versions below 4 and one for 4 and
 * later. GetSegmentTable picks between them using the Version field, which ParseInterchangeHeader
 * sets from the digit after the first ':' of the UNB text. ParseInterchange is the entry point for
 * incoming text: a UNA prefix only replaces the shared syntax characters, while UNB text is parsed
 * through the registry held in schemas. ParseMessageHeader stores a message version and release
 * that WriteMessageHeader later splits back into UNH components, so the reset methods clear that
 * state between documents.
 */
namespace AS2Connector34y {
    using System;
    
    
    /// <summary>
    /// Handles the EDIFACT envelope: the UNA syntax declaration and the UNB, UNG, UNH, UNE and UNZ service segments.
    /// </summary>
    internal sealed class EdifactSyntax : EdifactSyntaxBase {
        
        /// <summary>
        /// The UNE layout used before syntax version 4.
        /// </summary>
        private CertRef groupTrailer;

        /// <summary>
        /// The UNB layout used from syntax version 4 on.
        /// </summary>
        private CertRef interchangeHeaderV4;

        /// <summary>
        /// The segment registry and the remaining service segment layouts.
        /// </summary>
        private nsoftware.Sys.Internal.Public.CSystemCrypto.CryptoContext schemas;

        /// <summary>
        /// Initializes a new instance with the service segment layouts for syntax versions before and from 4.
        /// </summary>
        public EdifactSyntax() {
            // Every table is created before any Define call below, because those calls fill the
            // tables passed to them. The version-4 UNG and UNE tables live in the base fields
            // GroupTable and TrailerTableAlt.
            schemas = new nsoftware.Sys.Internal.Public.CSystemCrypto.CryptoContext();
            schemas.Registry = new SegmentRegistry();
            schemas.InterchangeHeader = new CertRef();
            schemas.GroupHeader = new CertRef();
            groupTrailer = new CertRef();
            schemas.InterchangeTrailer = new CertRef();
            interchangeHeaderV4 = new CertRef();
            GroupTable = new CertRef();
            TrailerTableAlt = new CertRef();
            schemas.InterchangeTrailerV4 = new CertRef();
            // Starting at 1 keeps every lookup on the pre-version-4 layouts until a UNB segment
            // supplies the real version.
            Version = 1;
            // The registry starts with no segment writer, and Reset sets it back the same way.
            schemas.Registry.SetWriter((ISegmentWriter)null);
            // The order matters: the base class reads these by position, from index 0 as the
            // interchange header to 5 as the interchange trailer, and ValidateControlNumber and
            // the base trailer writers rely on it.
            this.Values.Add("UNB");
            this.Values.Add("UNG");
            this.Values.Add("UNH");
            this.Values.Add("UNT");
            this.Values.Add("UNE");
            this.Values.Add("UNZ");
            // UNH and UNT get no layout here, so GetSegmentTable returns null for them.
            DefineVersion3Segment("UNB", schemas.InterchangeHeader);
            DefineVersion3Segment("UNG", schemas.GroupHeader);
            DefineVersion3Segment("UNE", groupTrailer);
            DefineVersion3Segment("UNZ", schemas.InterchangeTrailer);
            // The version-4 set starts from the same common definition and then widens it or adds
            // components.
            DefineVersion4Segment("UNB", interchangeHeaderV4);
            DefineVersion4Segment("UNG", GroupTable);
            DefineVersion4Segment("UNE", TrailerTableAlt);
            DefineVersion4Segment("UNZ", schemas.InterchangeTrailerV4);
        }
        
        /// <summary>
        /// Restores default settings so that another document can be parsed.
        /// </summary>
        public override void Reset() {
            // Version is reset before the base call, which restores the default syntax characters
            // and clears the stored message reference.
            Version = 1;
            base.Reset();
            // Unlike ResetInterchange, this keeps the registry's contents and only drops its
            // writer.
            schemas.Registry.SetWriter((ISegmentWriter)null);
        }
        
        /// <summary>
        /// Gets the structure major version number. 
        /// </summary>
        public override int GetSyntaxVersion() {
            // Always 1, independent of the Version field that GetDnName and SetVersion read and
            // write.
            return 1;
        }
        
        /// <summary>
        /// Gets the syntax version number of the interchange.
        /// </summary>
        public int GetDnName() {
            return Version;
        }
        
        /// <summary>
        /// Sets the syntax version number of the interchange.
        /// </summary>
        public void SetVersion(int value) {
            Version = value;
        }
        
        /// <summary>
        /// Sets the default EDIFACT syntax characters.
        /// </summary>
        /// <param name="value">
        /// The syntax characters to set.
        /// </param>
        public override void ApplyDefaultSyntax(SyntaxCharacters value) {
            // The base constructor, Reset and ResetInterchange all put these values back. A UNA
            // declaration read by ParseInterchange overrides them until the next reset.
            value.SetDataSeparator('+');
            value.SetReleaseCharacter('\'');
            value.SetDecimalSeparator(':');
            value.SetComponentSeparator('*');
            value.SetSegmentTerminator('?');
        }
        
        /// <summary>
        /// Copies value 4 of the segment. The base WriteTrailer uses this to carry a control value
        /// from the source into value 1 of the UNZ trailer.
        /// </summary>
        public override void WriteDataElement(EdiSegment ds, HeaderEntry value) {
            ds.CopyValueTo(4, value);
        }
        
        /// <summary>
        /// Uses the same index as WriteDataElement. The base WriteHeaderSegment uses it for the UNE
        /// group trailer.
        /// </summary>
        public override void WriteOptionalElement(EdiSegment ds, HeaderEntry value) {
            ds.CopyValueTo(4, value);
        }
        
        /// <summary>
        /// Takes value 0 instead, which the base WriteMessageSegment puts into value 1 of the UNT
        /// trailer.
        /// </summary>
        public override void WriteRawElement(EdiSegment ds, HeaderEntry value) {
            ds.CopyValueTo(0, value);
        }
        
        /// <summary>
        /// Appends the first component of the segment's first element, or the whole element when it has no components.
        /// </summary>
        public override void ReadElement(EdiSegment contentss, HeaderEntry value) {
            // Position 1 is the first element, the same position GetElementText in the base class
            // reads.
            EdiEncodedPart element = contentss.GetElementAt(1);
            ElementCursor cursor = (ElementCursor)(object)element;
            if (cursor.GetRepetitionCount() > 0) {
                EdiSegmentState component = (EdiSegmentState)(object)cursor.GetRepetition(0);
                value.Append(component.GetName());
            }
            else {
                value.Append(cursor.GetCharsAsString());
            }
        }
        
        /// <summary>
        /// Restores default settings and clears the registered segments before a new interchange.
        /// </summary>
        public override void ResetInterchange() {
            // Unlike Reset, this also empties the segment registry, so whatever it holds from the
            // previous interchange is dropped.
            Version = 1;
            base.ResetInterchange();
            schemas.Registry.Clear();
        }
        
        /// <summary>
        /// Stores the message version and release of a UNH segment as the current message reference.
        /// </summary>
        public override void ParseMessageHeader(EdiSegment mds) {
            // Only UNH segments are read; any other segment leaves the stored reference unchanged.
            if (EdiUtility.IsSameValue(mds.GetContent(), "UNH")) {
                ElementCursor cursor = (ElementCursor)(object)mds.GetElementAt(1);
                // At least three components are needed because components 1 and 2 are read. With
                // fewer, the previous reference stays in place.
                if (cursor.GetRepetitionCount() >= 3) {
                    HeaderEntry value = new HeaderEntry();
                    EdiSegmentState component = (EdiSegmentState)(object)cursor.GetRepetition(1);
                    value.SetText(component.GetName());
                    component = (EdiSegmentState)(object)cursor.GetRepetition(2);
                    value.Append(component.GetName());
                    // The stored reference is the version immediately followed by the release,
                    // with no separator: components "D" and "96A" give "D96A".
                    SetMessageReference(value.GetText());
                }
            }
        }
        
        /// <summary>
        /// Returns the layout of a service segment for the current syntax version, or null for any other segment.
        /// </summary>
        public override CertRef GetSegmentTable(string name) {
            HeaderEntry buffer = new HeaderEntry();
            buffer.SetText(name);
            CertRef table;
            // Each service segment maps to one of two layouts. Versions below 4 use the
            // pre-version-4 tables and 4 or more use the others, so a UNB declaring version 4
            // selects interchangeHeaderV4.
            if (buffer.TextEquals("UNB")) {
                table = Version < 4 ? schemas.InterchangeHeader : interchangeHeaderV4;
            }
            else if (buffer.TextEquals("UNG")) {
                table = Version < 4 ? schemas.GroupHeader : GroupTable;
            }
            else if (buffer.TextEquals("UNE")) {
                table = Version < 4 ? groupTrailer : TrailerTableAlt;
            }
            else if (buffer.TextEquals("UNZ")) {
                table = Version < 4 ? schemas.InterchangeTrailer : schemas.InterchangeTrailerV4;
            }
            else {
                // UNH, UNT and any other name get null, so callers receive no layout for them.
                table = null;
            }
            return table;
        }
        
        /// <summary>
        /// Reads the UNA syntax declaration, or the UNB segment when no declaration is present.
        /// </summary>
        public override EdiSegment ParseInterchange(HeaderEntry codes) {
            EdiSegment resp;
            // A UNA declaration yields no segment: that path only replaces the syntax characters
            // and returns null.
            if (codes.StartsWith("UNA")) {
                resp = ParseWithSyntaxDeclaration(codes);
            }
            else {
                resp = ParseInterchangeHeader(codes);
            }
            return resp;
        }
        
        /// <summary>
        /// Writes the UNA syntax declaration.
        /// </summary>
        public override void WriteSyntaxDeclaration(HeaderEntry ds) {
            // The method works on a copy of the current characters, so the shared state is read
            // but not changed.
            SyntaxCharacters sm = new SyntaxCharacters();
            CopySyntaxTo(sm);
            ds.SetText("UNA");
            ds.Append(sm.GetDecimalSeparator());
            ds.Append(sm.GetDataSeparator());
            // Position 5 is written as '.', the same position ReadSyntaxDeclaration skips, so a
            // written declaration reads back unchanged. With this class's defaults the text is
            // UNA:+.?*' .
            ds.Append('.');
            ds.Append(sm.GetSegmentTerminator());
            // An unset component separator ('\0') is written as a space, which
            // ReadSyntaxDeclaration turns back into '\0'.
            ds.Append((sm.GetComponentSeparator() == '\0' ? ' ' : sm.GetComponentSeparator()));
            ds.Append(sm.GetReleaseCharacter());
        }
        
        public override void WriteInterchangeHeader(EdiSegment segment) {
            // Only the layout is set here; the version in force selects the pre-version-4 or
            // version-4 UNB table.
            segment.SetLoop(GetSegmentTable("UNB"));
        }
        
        public override void WriteGroupHeader(EdiSegment segment) {
            // As with UNB, the UNG layout follows the current Version.
            segment.SetLoop(GetSegmentTable("UNG"));
        }
        
        /// <summary>
        /// Fills a UNH segment with the message type and the version and release of the current message reference.
        /// </summary>
        public override void WriteMessageHeader(EdiDocumentInfo document, string type, EdiSegment segment) {
            HeaderEntry buffer = new HeaderEntry();
            // A document's first schema entry supplies the UNH layout; without a document, only
            // the tag is set.
            if (document != null) {
                segment.SetLoop((CertRef)document.GetSchema(0));
            }
            else {
                segment.SetContent("UNH");
            }
            // Component 0 of element 1 holds the message type.
            segment.SetComponentValue(1, 0, type);
            // The buffer is reloaded before each slice because Slice works on the buffer's own
            // text.
            buffer.SetText(GetCurrentReference());
            // Each component is written only when the stored reference is long enough for its
            // slice, so an empty reference writes neither version nor release.
            if (buffer.GetLength() >= 1) {
                buffer.Slice(0, 1);
                segment.SetComponentValue(1, 1, buffer.GetText());
            }
            buffer.SetText(GetCurrentReference());
            // The release part starts after the first character, mirroring the
            // version-then-release text that ParseMessageHeader stores.
            if (buffer.GetLength() >= 4) {
                buffer.Slice(1, 4);
                segment.SetComponentValue(1, 2, buffer.GetText());
            }
            // Component 3 is always the fixed code UN.
            segment.SetComponentValue(1, 3, "UN");
        }
        
        /// <summary>
        /// Checks that the interchange, group and message headers carry a control number.
        /// </summary>
        public override void ValidateControlNumber(EdiSegment segment) {
            // The three checks follow the base Values order. Index 0 (UNB) and index 1 (UNG) must
            // have value 4, and index 2 (UNH) must have value 0. Every other segment passes
            // without a check.
            if (MatchesTag(segment.GetContent())) {
                if (!segment.HasValueAt(4)) {
                    // The error names the segment's identity and the missing field.
                    throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
                }
            }
            else if (MatchesSender(segment.GetContent())) {
                if (!segment.HasValueAt(4)) {
                    throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
                }
            }
            else if (MatchesRecipient(segment.GetContent())) {
                if (!segment.HasValueAt(0)) {
                    throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
                }
            }
        }
        
        private EdiSegment ParseWithSyntaxDeclaration(HeaderEntry data) {
            // Current values are loaded first, so fields the declaration does not cover, such as
            // the active separator, keep their values when the result is copied back.
            SyntaxCharacters syntax = new SyntaxCharacters();
            CopySyntaxTo(syntax);
            ReadSyntaxDeclaration(data, syntax);
            CopySyntaxFrom(syntax);
            // No segment is produced for UNA.
            return null;
        }
        
        private EdiSegment ParseInterchangeHeader(HeaderEntry data) {
            // Text that is neither UNA nor UNB ends here with error code 1099.
            if (!data.StartsWith("UNB")) {
                throw new ConnectorException2(1099, "Could not locate UNB segment. Make sure the Encoding set matches the document encoding.");
            }
            // The syntax version is the single character after the first ':'. UNB+UNOC:3+... gives
            // 3 and UNB+UNOD:4+... gives 4. A two-digit version would be cut to its first digit,
            // since only one character is taken.
            int index = data.IndexOf(':');
            HeaderEntry version = new HeaderEntry();
            version.AppendRepeat(data.PeekChar(index + 1), 1);
            // Version must be set before the GetSegmentTable call below, because it decides which
            // UNB layout the registry parses with.
            Version = EdiUtility.ParseInt(version.GetText());
            // The registry is reset and given the current syntax characters, so an earlier UNA
            // declaration takes effect for this parse.
            schemas.Registry.Reset();
            SyntaxCharacters syntax = new SyntaxCharacters();
            CopySyntaxTo(syntax);
            schemas.Registry.SetSyntax(syntax);
            schemas.Registry.SetSchema(GetSegmentTable("UNB"));
            schemas.Registry.Load(data);
            schemas.Registry.Parse();
            // The parsed UNB segment is returned to the caller of ParseInterchange.
            return (EdiSegment)(object)schemas.Registry.GetSegment();
        }
        
        private void DefineVersion4Segment(string name, CertRef table) {
            // Builds the common layout first, then applies the version-4 differences to it.
            DefineServiceSegment(name, table);
            SequenceNode sequence;
            ElementNode element;
            if (EdiUtility.IsSameValue(name, "UNB")) {
                // The syntax identifier composite gets two more components after the identifier
                // and the version number.
                sequence = (SequenceNode)(object)table.GetElement(0);
                sequence.AddElement(1, 1, 6, true);
                sequence.AddElement(3, 1, 3, true);
                // The sender and recipient composites each gain two components with the arguments
                // (3, 1, 35, true).
                sequence = (SequenceNode)(object)table.GetElement(1);
                sequence.AddElement(3, 1, 35, true);
                sequence.AddElement(3, 1, 35, true);
                sequence = (SequenceNode)(object)table.GetElement(2);
                sequence.AddElement(3, 1, 35, true);
                sequence.AddElement(3, 1, 35, true);
                // The date component is fixed at exactly 8 characters, where the common layout's
                // date has 6.
                sequence = (SequenceNode)(object)table.GetElement(3);
                element = (ElementNode)(object)sequence.GetChild(0);
                element.SetMinLength(8);
                element.SetMaxLength(8);
            }
            else if (EdiUtility.IsSameValue(name, "UNG")) {
                // For version 4 only the UNG date changes; UNE and UNZ keep the common layout.
                sequence = (SequenceNode)(object)table.GetElement(3);
                element = (ElementNode)(object)sequence.GetChild(0);
                element.SetMinLength(8);
                element.SetMaxLength(8);
            }
        }
        
        private void DefineVersion3Segment(string name, CertRef table) {
            // Version 3 differs from the common layout only in UNB. There the sender and recipient
            // each gain a third component with the arguments (3, 1, 14, true), while UNG, UNE and
            // UNZ stay as defined.
            DefineServiceSegment(name, table);
            SequenceNode sequence;
            if (EdiUtility.IsSameValue(name, "UNB")) {
                sequence = (SequenceNode)(object)table.GetElement(1);
                sequence.AddElement(3, 1, 14, true);
                sequence = (SequenceNode)(object)table.GetElement(2);
                sequence.AddElement(3, 1, 14, true);
            }
        }
        
        private void DefineServiceSegment(string name, CertRef table) {
            // Name and tag are both set to the segment code. Entries are added in order, so
            // GetElement indexes count the composites and elements added so far: GetElement(5) is
            // UNB6 because five entries come before it.
            table.SetName(name);
            table.SetTag(name);
            SequenceNode sequence;
            if (EdiUtility.IsSameValue(name, "UNB")) {
                table.AddComposite("UNB1", false, "SYNTAX IDENTIFIER");
                sequence = (SequenceNode)(object)table.GetElement(0);
                sequence.AddNamedElement(1, 4, 4, false, "Syntax identifier");
                sequence.AddNamedElement(3, 1, 1, false, "Syntax version number");
                table.AddComposite("UNB2", false, "INTERCHANGE SENDER");
                sequence = (SequenceNode)(object)table.GetElement(1);
                sequence.AddNamedElement(3, 1, 35, false, "Interchange sender identification");
                sequence.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
                table.AddComposite("UNB3", false, "INTERCHANGE RECIPIENT");
                sequence = (SequenceNode)(object)table.GetElement(2);
                sequence.AddNamedElement(3, 1, 35, false, "Interchange recipient identification");
                sequence.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
                table.AddComposite("UNB4", false, "DATE AND TIME OF PREPARATION");
                sequence = (SequenceNode)(object)table.GetElement(3);
                sequence.AddNamedElement(5, 6, 6, false, "Date");
                sequence.AddNamedElement(6, 4, 4, false, "Time");
                table.AddElement("UNB5", 3, 1, 35, false, "Interchange control reference");
                table.AddComposite("UNB6", true, "RECIPIENT'S REFERENCE/PASSWORD DETAILS");
                sequence = (SequenceNode)(object)table.GetElement(5);
                sequence.AddNamedElement(3, 1, 14, false, "Recipient reference/password");
                sequence.AddNamedElement(3, 2, 2, true, "Recipient reference/password qualifier");
                table.AddElement("UNB7", 3, 1, 14, true, "Application reference");
                table.AddElement("UNB8", 3, 0, 1, true, "Processing priority code");
                table.AddElement("UNB9", 4, 0, 1, true, "Acknowledgement request");
                table.AddElement("UNB10", 3, 0, 35, true, "Interchange agreement identifier");
                table.AddElement("UNB11", 4, 0, 1, true, "Test indicator");
            }
            else if (EdiUtility.IsSameValue(name, "UNG")) {
                // UNG1 is a simple element, so the first composite, UNG2, is reached with
                // GetElement(1).
                table.AddElement("UNG1", 3, 1, 6, false, "Message group identification");
                table.AddComposite("UNG2", false, "APPLICATION SENDER IDENTIFICATION");
                sequence = (SequenceNode)(object)table.GetElement(1);
                sequence.AddNamedElement(3, 1, 35, false, "Application sender identification");
                sequence.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
                table.AddComposite("UNG3", false, "APPLICATION RECIPIENT IDENTIFICATION");
                sequence = (SequenceNode)(object)table.GetElement(2);
                sequence.AddNamedElement(3, 1, 35, false, "Application recipient identification");
                sequence.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
                table.AddComposite("UNG4", false, "DATE AND TIME OF PREPARATION");
                sequence = (SequenceNode)(object)table.GetElement(3);
                sequence.AddNamedElement(5, 6, 6, false, "Date");
                sequence.AddNamedElement(6, 4, 4, false, "Time");
                table.AddElement("UNG5", 3, 1, 14, false, "Group reference number");
                table.AddElement("UNG6", 3, 1, 3, true, "Controlling agency, coded");
                table.AddComposite("UNG7", true, "MESSAGE VERSION");
                // UNG7 is index 6, after the six entries UNG1 to UNG6.
                sequence = (SequenceNode)(object)table.GetElement(6);
                sequence.AddNamedElement(3, 1, 3, false, "Message version number");
                sequence.AddNamedElement(3, 1, 3, false, "Message release number");
                sequence.AddNamedElement(3, 1, 6, true, "Association assigned code");
                table.AddElement("UNG8", 3, 1, 14, true, "Application password");
            }
            else if (EdiUtility.IsSameValue(name, "UNE")) {
                // The UNE and UNZ trailers each hold a count and a reference number.
                table.AddElement("UNE1", 4, 1, 6, false, "Group control count");
                table.AddElement("UNE2", 3, 1, 14, false, "Group reference number");
            }
            else if (EdiUtility.IsSameValue(name, "UNZ")) {
                table.AddElement("UNZ1", 4, 1, 6, false, "Interchange control count");
                table.AddElement("UNZ2", 3, 1, 14, false, "Interchange control reference");
            }
        }
        
        /// <summary>
        /// Reads the syntax characters from a UNA syntax declaration.
        /// </summary>
        /// <param name="tagcontents">
        /// The text starting with the declaration
        /// </param>
        /// <param name="JgX">
        /// The syntax characters to fill
        /// </param>
        public static void ReadSyntaxDeclaration(HeaderEntry tagcontents, SyntaxCharacters JgX) {
            // Position 3 is the first character after the UNA tag. The characters are read in the
            // order WriteSyntaxDeclaration writes them.
            int offblocks = 3;
            JgX.SetDecimalSeparator(tagcontents.GetCharAt(offblocks ++));
            JgX.SetDataSeparator(tagcontents.GetCharAt(offblocks ++));
            // Position 5 is passed over; WriteSyntaxDeclaration writes '.' there.
            offblocks += 1;
            JgX.SetSegmentTerminator(tagcontents.GetCharAt(offblocks ++));
            char zeroBeth = tagcontents.GetCharAt(offblocks ++);
            // A space in the component position means no component separator, which is stored as
            // '\0'.
            bool UmwaitUm = zeroBeth == ' ';
            if (!UmwaitUm) {
                JgX.SetComponentSeparator(zeroBeth);
            }
            else {
                JgX.SetComponentSeparator('\0');
            }
            // The text is expected to hold at least nine characters, positions 0 to 8, because
            // nothing here checks its length.
            JgX.SetReleaseCharacter(tagcontents.GetCharAt(offblocks));
        }
    }
}
