/*
 * Generates an XML Schema for an IDoc type and imports IDoc data, in fixed-width flat-file or XML
 * form, into a tree of IdocSegment objects, forwarding each parsed element to an owner callback
 * interface. Input comes from one of three sources, checked in this order: a stream set with
 * SetStream, a file named through SetFieldTypeName, or text placed in inputData with AppendBytes.
 * ProcessLine instead takes its text directly. When ImportFormat asks for detection, a short
 * prefix is read into lineBuffer and DetectMode picks flat or XML; the prefix is then replayed for
 * a stream, while a file or inputData is read again from the start. Flat input flows through
 * AppendChar, HandleLine and the control-record and segment parsers, and EmitSegments then walks
 * the finished tree. XML input flows through XmlParser and emits while it parses, and a stream or
 * file import ends by selecting the root segment so that path queries through ValidateXPath work.
 */
namespace QuadeRix
{
    using System;
    using System.IO;

    /// <summary>
    /// Besides its own members, the class implements IClientSession explicitly at the end of the
    /// class. Its J member is routed to SendBuffer and its uN member to SetFieldName, so a session
    /// message given to uN is used as the path of the schema file to write.
    /// </summary>
    internal class IdocSchemaGenerator: IdocConnector, IConnectionBase2, IClientSession
    {

        // File constants
        protected internal const int FormatDefault = 0;      // Flat file
        /// <summary>
        /// These three values are stored in ImportFormat by the caller. Mode only ever receives
        /// FormatDefault or FormatLinear once detection has run, and the import methods compare
        /// Mode against 0 to choose the flat-file path.
        /// </summary>
        protected internal const int FormatLinear = 1;       // XML

        /// <summary>
        /// When ImportFormat holds this value, GenerateKeyParameters and ProcessLine inspect the
        /// start of the input and set Mode themselves. Any other value is copied into Mode
        /// unchanged.
        /// </summary>
        protected internal const int FormatNested = 2;       // Detect from the input

        // Error constants
        private const int ErrorImport = 842;

        /// <summary>
        /// Thrown by ImportChars when the text to import has length zero.
        /// </summary>
        private const int ErrorNoInputData = 843;

        /// <summary>
        /// Used for every I/O failure: writing the schema file, reading the stream or file, and a
        /// missing input stream.
        /// </summary>
        private const int ErrorIo = 844;

        /// <summary>
        /// Thrown by ValidateXPath when SelectSegment cannot resolve the given path, including an
        /// empty path or ".".
        /// </summary>
        private const int ErrorInvalidXPath = 845;

        /// <summary>
        /// The format requested by the caller. ClearState puts it back to FormatDefault.
        /// </summary>
        protected internal int ImportFormat = 0;           // Format

        /// <summary>
        /// The format actually used for the current import, resolved from ImportFormat or by
        /// DetectMode. ClearState sets it to FormatNested, and it is overwritten at the start of
        /// every import.
        /// </summary>
        protected internal int Mode = 2;           // Implicit Format

        /// <summary>
        /// Holds the text imported when neither a stream nor a file is set. AppendBytes fills it
        /// and GetAttachments returns its contents as bytes.
        /// </summary>
        private TextBuffer2 inputData = null;          // Buffer string (Load)

        /// <summary>
        /// Holds the input file name. Whenever inputFile.F() is positive, the file is the chosen
        /// source unless a stream is set.
        /// </summary>
        private HeaderCollection inputFile = null;            // Buffer string (LoadFile)

        /// <summary>
        /// Collects the characters of the current flat-file line until a CR or LF arrives. It also
        /// holds the prefix read for format detection, which is why the imports reset it or replay
        /// it before reading the source.
        /// </summary>
        private TextBuffer2 lineBuffer = null;          // Buffer string (Output)

        /// <summary>
        /// Set to true once a control record has been parsed from a line or an XML node. In strict
        /// mode (IsDirty true), a segment that arrives before this flag is set causes an exception.
        /// </summary>
        protected internal bool ControlWritten = false;

        // receiver of the parsed elements
        private IConnectionBase2 owner;

        /// <summary>
        /// Shared import state: Offset counts characters consumed, Buffer is the input stream (null
        /// when none is set), and Source holds the last path that SelectSegment resolved.
        /// </summary>
        private ArchiveEntry.EntryContext context = null;

        /// <summary>
        /// The owner is taken from the first argument only when it implements IConnectionBase2.
        /// Otherwise every callback forwarded by this class is silently dropped.
        /// </summary>
        public IdocSchemaGenerator(Object aa, Object ac): base(aa, ac)
        {


            // The context and all three buffers must exist before ClearState runs, because
            // ClearState resets them.
            this.context = new ArchiveEntry.EntryContext();

            inputData = new TextBuffer2();
            inputFile = new HeaderCollection();
            lineBuffer = new TextBuffer2();

            // Source is given its own buffer so that GetCurrentName can return its text even
            // before any path has been selected.
            context.Source = new TextBuffer2();

            context.Buffer = null;

            owner = null;

            if (aa is IConnectionBase2)
            {
                owner = (IConnectionBase2)aa;
            }

            // Puts the formats, flags, offset and buffers into their starting state, the same
            // state that Reset restores.
            ClearState();
        }

        /// <summary>
        /// This and the following callback methods pass their arguments straight to the owner when
        /// one exists. BeginElement, EndElement, AddElement and WriteHeader are the calls the
        /// parsers use to report the data they find.
        /// </summary>
        public override void OnResult(int aa, String ac)
        {
            if (owner != null)
            {
                owner.OnResult(aa, ac);
            }
        }

        public override void WriteLog(String aa)
        {
            if (owner != null)
            {
                owner.WriteLog(aa);
            }
        }

        public void BeginElement(String aa, String ac)
        {
            if (owner != null)
            {
                owner.BeginElement(aa, ac);
            }
        }

        public void EndElement(String aa)
        {
            if (owner != null)
            {
                owner.EndElement(aa);
            }
        }

        public void AddElement(String aa, String ac)
        {
            if (owner != null)
            {
                owner.AddElement(aa, ac);
            }
        }

        public void WriteHeader(String aa)
        {
            if (owner != null)
            {
                owner.WriteHeader(aa);
            }
        }

        public override void SetName(String aa)
        {
            if (owner != null)
            {
                owner.SetName(aa);
            }
        }

        public override void SendBuffer(byte[] aa, String ac, String ad, String ae, bool[] af)
        {
            if (owner != null)
            {
                owner.SendBuffer(aa, ac, ad, ae, af);
            }
        }

        /// <summary>
        /// Restores the state an import starts from. The stream is dropped, no control record is
        /// marked as seen, strict mode is on, the offset is zero, the formats go back to flat and
        /// auto-detect, the current segment is cleared, and the input, file name and line buffers
        /// are emptied.
        /// </summary>
        private void ClearState()
        {
            context.Buffer = null;

            ControlWritten = false;
            IsDirty = true;
            context.Offset = 0L;

            ImportFormat = FormatDefault;
            Mode = FormatNested;

            CurrentSegment = null;

            inputData.Reset();
            inputFile.S();
            lineBuffer.Reset();
        }

        /// <summary>
        /// Returns the field list of the segment last selected through ValidateXPath, or null when
        /// no segment is selected.
        /// </summary>
        public ElementList ExecuteUnsupportedSoap()
        {
            return CurrentSegment != null ? (CurrentSegment.GetFields() as ElementList) : null;
        }



        //***********************************************************************************
        /// <summary>
        /// Return the current line buffer.
        /// </summary>
        public String ExecuteTransactional()
        {
            // After a completed import this is normally empty, because each import path ends by
            // resetting lineBuffer.
            return lineBuffer.GetText();
        }

        /// <summary>
        /// Return how many characters have been read from the input.
        /// </summary>
        public long GetCurrentSegment()
        {
            // Offset is zeroed by ResetImport at the start of each import and grows by one for
            // every character passed to AppendChar. Characters consumed only for format detection
            // are counted only when they are later replayed.
            return context.Offset;
        }

        /// <summary>
        /// Return the number of child segments of the current segment.
        /// </summary>
        public int GetExportParams()
        {
            // The result is 0 when no segment is selected, so callers cannot tell "nothing
            // selected" apart from a selected segment that has no children.
            return CurrentSegment != null ? CurrentSegment.GetChildCount() : 0;
        }

        /// <summary>
        /// Return the path of the current segment.
        /// </summary>
        public String GetCurrentName()
        {
            // This is the path last passed successfully to SelectSegment. A failed selection
            // leaves the previous path in place.
            return context.Source.GetText() as String;
        }

        /// <summary>
        /// Select the current segment by its path.
        /// </summary>
        public int ValidateXPath(String aa)
        {
            // SelectSegment updates CurrentSegment and the stored path only on success, so after
            // this exception the earlier selection is still current.
            if (!SelectSegment(aa))
            {
                throw new ConnectionException(ErrorInvalidXPath, "Invalid XPath.");
            }

            int e2;

            return e2 = 0;
        }

        /// <summary>
        /// Return the name of the current segment.
        /// </summary>
        public String GetNodeName()
        {
            // Returns an empty string rather than null when no segment is selected.
            return (CurrentSegment != null ? CurrentSegment.GetSegmentType() : "") as String;
        }

        /// <summary>
        /// Return the InputData buffer.
        /// </summary>
        public byte[] GetAttachments()
        {
            return (byte[])(inputData.ToArray());
        }

        /// <summary>
        /// Fill the InputData buffer with data from the caller's buffer.
        /// </summary>
        /// <param name="aa">The caller's buffer.</param>
        /// <returns>The actual size copied.</returns>
        public int AppendBytes(byte[] aa)
        {
            // The count comes from inputData.P and is narrowed to int.
            int ad = (int)(inputData.P(aa));
            return ad;
        }

        /// <summary>
        /// Return the input file name.
        /// </summary>
        public String GetCurrentTable()
        {
            return inputFile.c() as String;
        }

        /// <summary>
        /// Set the input file name.
        /// </summary>
        public int SetFieldTypeName(String aa)
        {
            // Storing a name for which inputFile.F() is positive discards any stream set earlier,
            // so the file becomes the source. Calling SetStream afterwards makes the stream the
            // source again, because the imports check the stream first.
            inputFile.H(aa);

            int e2;

            if (inputFile.F() > 0)
            {
                context.Buffer = null;
            }

            return e2 = 0;
        }

        /// <summary>
        /// Return the import format.
        /// </summary>
        public int GetTimeoutValue()
        {
            return (this.ImportFormat);
        }

        /// <summary>
        /// Set the import format.
        /// </summary>
        /// <param name="aa">0: flat file, 1: XML, 2: detect from the input</param>
        public int SetImportFormat(int aa)
        {
            if ((this.ImportFormat != FormatDefault)
                && (this.ImportFormat != FormatLinear)
                && (this.ImportFormat != FormatNested)
               )
            {
                throw new ConnectionException(ErrorSchemaImport, "Invalid import format value.");
            }

            // The value is stored as given. It takes effect at the next import, where FormatNested
            // triggers detection and any other value is copied into Mode.
            this.ImportFormat = aa;

            int e2;

            return e2 = 0;
        }

        /// <summary>
        /// Writes an XSD for the current IDoc type to the file at the given path. A missing file is
        /// created first, and a creation failure or an IOException becomes a ConnectionException.
        /// The schema text is built fully in memory before the file is written.
        /// </summary>
        public void SetFieldName(String aa)
        {
            FileWrapper ac = new FileWrapper(aa);

            if (!ac.Exists())
            {
                bool ad = false;

                try
                {
                    ad = ac.TryCreateNewFile();
                } catch (System.IO.IOException ae)
                {
                    throw new ConnectionException(QuadeRix.IdocConnector.ErrorCloseStream, "Error creating file: " + ae);
                }

                if (!ad)
                {
                    throw new ConnectionException(QuadeRix.IdocConnector.ErrorCloseStream, "File creation failed.");
                }
            }

            StreamWrapper af = null;

            try
            {
                // A FileNotFoundException while opening for writing is reported with the same
                // error code as a failed creation.
                af = new FileWriteStream(ac, false);
            } catch (System.IO.FileNotFoundException ag)
            {
                throw new ConnectionException(QuadeRix.IdocConnector.ErrorCloseStream, "File not found.");
            }

            TextBuffer2 ah = new TextBuffer2();

            // The encoding named in the XML declaration is the same EncodingBuilder text that
            // selects the writer's encoding below, so the declaration and the actual bytes agree.
            ah.Append("<?xml version=\"1.0\" encoding=\"");
            ah.Append(EncodingBuilder.GetText());
            ah.Append("\" ?>\n");
            ah.Append("<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:msprop=\"urn:schemas-microsoft-com:xml-msprop\" version=\"1.0\">\n");
            // The outermost element is named after controlRecord.S(). WriteControlRecordSchema
            // uses the same value as the fixed IDOCTYP content.
            ah.Append("<xsd:element name=\"");
            ah.Append(controlRecord.S());
            ah.Append("\">\n");
            ah.Append("<xsd:annotation>\n");
            ah.Append("<xsd:documentation>");
            ah.ba(DescriptionBuilder.GetText());
            ah.Append("</xsd:documentation>\n");
            ah.Append("</xsd:annotation>\n");
            ah.Append("<xsd:complexType>\n");
            ah.Append("<xsd:sequence>\n");
            ah.Append("<xsd:element name=\"IDOC\">\n");
            ah.Append("<xsd:complexType>\n");
            ah.Append("<xsd:sequence>\n");

            // The control record has to be written before the segments, because the IDOC element's
            // xsd:sequence fixes the order of the elements.
            WriteControlRecordSchema(ah);

            WriteSegmentSchemas(ah);

            ah.Append("</xsd:sequence>\n");
            // The IDOC element requires a BEGIN attribute whose only allowed value is "1".
            ah.Append("<xsd:attribute name=\"BEGIN\" use=\"required\">\n");
            ah.Append("<xsd:simpleType>\n");
            ah.Append("<xsd:restriction base=\"xsd:string\">\n");
            ah.Append("<xsd:enumeration value=\"1\" />\n");
            ah.Append("</xsd:restriction>\n");
            ah.Append("</xsd:simpleType>\n");
            ah.Append("</xsd:attribute>\n");
            ah.Append("</xsd:complexType>\n");
            ah.Append("</xsd:element>\n");
            ah.Append("</xsd:sequence>\n");
            ah.Append("</xsd:complexType>\n");
            ah.Append("</xsd:element>\n");
            ah.Append("</xsd:schema>\n");

            try
            {
                // The StreamWriter is disposed by the using block. An IOException from writing is
                // wrapped with ErrorIo together with the text from
                // ConnectionException.GetExceptionText.
                using (StreamWriter sw = new StreamWriter(af, MelmeTro.FeedOps.Sql.GetTextEncoding(EncodingBuilder.GetText(), 'Ǝ', 457)))
                {
                    JsonServiceDocumentWriter.WriteText(sw, ah.GetText(), 'ˢ', 'ʔ');
                    WriterHelper.y(sw, 996, 917);
                }
            } catch (System.IO.IOException ae)
            {
                throw new ConnectionException(ErrorIo, "Error when writing file: " + ConnectionException.GetExceptionText(ae));
            }
        }

        /// <summary>
        /// Reset the line buffer.
        /// </summary>
        public void GetImportParams()
        {
            // Every import path calls this at the end so that text left over from one import
            // cannot leak into the next one.
            lineBuffer.Reset();
        }

        /// <summary>
        /// Import from the given text.
        /// </summary>
        public void ProcessLine(String aa)
        {
            // A strict-mode value of false loosens the flat-file rules. A line is treated as a
            // control record only when lineBuffer.dE("EDI_DC40") holds, and segments are accepted
            // without a control record before them.
            IsDirty = false;

            // The text is copied into a new buffer, so the detection and import work on the
            // argument and never touch inputData.
            TextBuffer2 ac = new TextBuffer2();

            ac.Set(aa);

            ResetImport();

            if (ImportFormat == FormatNested)
            {
                // Detection here looks at the whole argument text, so no prefix has to be read or
                // replayed.
                DetectMode(ac);
            }
            else
            {
                Mode = ImportFormat;
            }

            if (Mode == 0)
            {
                // Flat text is parsed first, and the segment tree is reported to the owner
                // afterwards by EmitSegments. The XML path instead reports each element while it
                // parses.
                ImportText(ac);

                EmitSegments();
            }
            else
            {
                ImportXmlText(ac);
            }

            GetImportParams();
        }

        /// <summary>
        /// Import from the input stream, the input file or the InputData buffer.
        /// </summary>
        public void GenerateKeyParameters()
        {
            // Strict mode: the first non-empty flat line must be a control record, and an XML
            // import must find an IDOC element.
            IsDirty = true;

            ResetImport();

            if (ImportFormat == FormatNested)
            {
                // ReadPrefix fills lineBuffer with the first characters of the source. This has to
                // come after ResetImport, which empties lineBuffer.
                ReadPrefix();

                DetectMode(lineBuffer);
            }
            else
            {
                Mode = ImportFormat;
            }

            if (Mode == 0)
            {
                ImportFlatFile();
            }
            else
            {
                ImportXml();
            }

            // Selects the root segment so that later relative paths and GetExportParams work
            // against the imported tree. An exception with ErrorInvalidXPath is thrown if the root
            // cannot be resolved.
            this.ValidateXPath("/");
        }



        /// <summary>
        /// Clears this class's own state first and then returns whatever the base Reset returns.
        /// </summary>
        public override int Reset()
        {
            ClearState();
            int e2 = base.Reset();
            return e2;
        }
        //***********************************************************************************

        public void SetStream(StreamWrapper aa)
        {
            // A non-null stream takes priority over both the file name and inputData in every
            // import. SetFieldTypeName sets it back to null.
            context.Buffer = aa;
        }

        /// <summary>
        /// Only records for which AddSignedElementId of the parent name returns 0 are written at
        /// this level. Every other record is written from inside its parent by WriteSegmentSchema.
        /// </summary>
        private void WriteSegmentSchemas(TextBuffer2 aa)
        {
            // Traverse root segments

            for (int ac = 0; ac < base.Records.GetCount(); ac++)
            {
                IdocSegment ad = (IdocSegment)base.Records.GetItem(ac);

                if (base.AddSignedElementId(ad.GetParentName()) > 0)
                {
                    continue;
                }

                WriteSegmentSchema(aa, ad, ac);
            }
        }

        /// <summary>
        /// Writes one segment element followed by all of its descendants, depth-first, with each
        /// child nested inside the parent's xsd:sequence. The parameter ad is the segment's index
        /// in Records and is the point where the search for its children starts.
        /// </summary>
        private void WriteSegmentSchema(TextBuffer2 aa, IdocSegment ac, int ad)
        {
            int am = ac.GetMaxOccurs();

            // A max-occurs value of 0 or less is written as 1, so the maxOccurs attribute is
            // always at least 1.
            if (am <= 0)
            {
                am = 1;
            }

            aa.Append("<xsd:element name=\"");
            aa.Append(ac.GetSegmentType());
            aa.Append("\" minOccurs=\"0\" maxOccurs=\"");
            aa.v(am);
            aa.Append("\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>");
            aa.ba(ac.GetDescription());
            aa.Append("</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:complexType>\n");
            aa.Append("<xsd:sequence>\n");

            ElementList ae = ac.GetFields();

            // Every field becomes an optional string element whose maxLength is the field's
            // length. Fields are written before child segments because they share one
            // xsd:sequence.
            foreach (IFieldAccessor ah in ae)
            {
                aa.Append("<xsd:element name=\"");
                aa.Append(ah.GetName());
                aa.Append("\" minOccurs=\"0\">\n");
                aa.Append("<xsd:annotation>\n");
                aa.Append("<xsd:documentation>");
                aa.Append(ah.GetDescription());
                aa.Append("</xsd:documentation>\n");
                aa.Append("</xsd:annotation>\n");
                aa.Append("<xsd:simpleType>\n");
                aa.Append("<xsd:restriction base=\"xsd:string\">\n");
                aa.Append("<xsd:maxLength value=\"");
                aa.v(ah.GetLength());
                aa.Append("\" />\n");
                aa.Append("</xsd:restriction>\n");
                aa.Append("</xsd:simpleType>\n");
                aa.Append("</xsd:element>\n");
            }

            // FindNextChild only looks at records after the given index, so a child is found only
            // when it comes after its parent in Records. For example, with Records [A, B(parent
            // A), C(parent B), D(parent A)], A searches from index 1 and finds B, B searches from
            // 2 and finds C, then A goes on from 2 and finds D, giving A{B{C}, D}.
            int ai = ad + 1;

            while ((ai = FindNextChild(ac.GetSegmentType(), ai)) != -1)
            {
                IdocSegment aj = (IdocSegment)base.Records.GetItem(ai);

                WriteSegmentSchema(aa, aj, ai);

                // The search resumes one past the child just written. Without this step the same
                // child would be found again and the loop would never end.
                ai++;
            }

            aa.Append("</xsd:sequence>\n");
            // Every segment element requires a SEGMENT attribute whose only allowed value is "1".
            aa.Append("<xsd:attribute name=\"SEGMENT\" use=\"required\">\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:enumeration value=\"1\"/>\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:attribute>\n");
            aa.Append("</xsd:complexType>\n");
            aa.Append("</xsd:element>\n");
        }

        /// <summary>
        /// Returns the index of the first record at or after ac whose parent name equals aa under
        /// CompareOrdinal, or -1. It returns -1 at once when AddSignedElementId(aa) is 0 or when ac
        /// is already past the last record.
        /// </summary>
        private int FindNextChild(String aa, int ac)
        {
            if (base.AddSignedElementId(aa) == 0)
            {
                return -1;
            }

            if (ac >= base.Records.GetCount())
            {
                return -1;
            }

            for (int ad = ac; ad < base.Records.GetCount(); ad++)
            {
                IdocSegment ae = (IdocSegment)base.Records.GetItem(ad);

                if (this.CompareOrdinal(ae.GetParentName(), aa) == 0)
                {
                    return ad;
                }
            }

            return -1;
        }

        /// <summary>
        /// Writes the fixed EDI_DC40 control-record element. Its child elements have the same names
        /// and order as the fields read by ParseControlRecordLine and matched by SetControlField,
        /// and each maxLength equals the width of that field in the flat layout; for example,
        /// DOCNUM has a maxLength of 16, matching the 16-character field at offset 13.
        /// </summary>
        private void WriteControlRecordSchema(TextBuffer2 aa)
        {
            aa.Append("<xsd:element name=\"EDI_DC40\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>IDoc Control Record for Interface to External System</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:complexType>\n");
            aa.Append("<xsd:sequence>\n");
            // TABNAM, IDOCTYP and CIMTYP carry fixed values. TABNAM is fixed to the literal
            // EDI_DC40, while the other two are filled from controlRecord.
            aa.Append("<xsd:element name=\"TABNAM\" type=\"xsd:string\" fixed=\"EDI_DC40\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Name of table structure</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"MANDT\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Client</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"3\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"DOCNUM\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>IDoc number</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"16\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"DOCREL\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>SAP Release for IDoc</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"4\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"STATUS\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Status of IDoc</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"2\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            // DIRECT, SNDPOR, SNDPRT, SNDPRN and RCVPOR leave out minOccurs, so the schema
            // requires them. All other control fields are optional.
            aa.Append("<xsd:element name=\"DIRECT\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Direction</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:enumeration value=\"1\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Outbound</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("</xsd:enumeration>\n");
            aa.Append("<xsd:enumeration value=\"2\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Inbound</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("</xsd:enumeration>\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"OUTMOD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Output mode</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"1\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"EXPRSS\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Overriding in inbound processing</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"1\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"TEST\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Test flag</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"1\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"IDOCTYP\" type=\"xsd:string\" fixed=\"");
            aa.Append(controlRecord.S());
            aa.Append("\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Name of basic type</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"CIMTYP\" minOccurs=\"0\" type=\"xsd:string\" fixed=\"");
            aa.Append(controlRecord.H());
            aa.Append("\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Extension (defined by customer)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"30\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"MESTYP\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Message type</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"30\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"MESCOD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Message code</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"3\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"MESFCT\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Message function</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"3\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"STD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>EDI standard, flag</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"1\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"STDVRS\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>EDI standard, version and release</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"6\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"STDMES\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>EDI message type</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"6\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDPOR\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Sender port (SAP System, external subsystem)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"10\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDPRT\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner type of sender</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"2\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDPFC\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner Function of Sender</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"2\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDPRN\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner Number of Sender</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"10\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDSAD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Sender address (SADR)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"21\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SNDLAD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Logical address of sender</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"70\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVPOR\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Receiver port</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"10\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVPRT\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner Type of receiver</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"2\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVPFC\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner function of recipient</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"2\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVPRN\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Partner number of recipient</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"10\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVSAD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Recipient address (SADR)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"21\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"RCVLAD\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Logical address of recipient</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"70\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"CREDAT\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Created on</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"8\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"CRETIM\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Time Created</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"6\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"REFINT\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Transmission file (EDI Interchange)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"14\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"REFGRP\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Message group (EDI Message Group)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"14\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"REFMES\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Message (EDI Message)</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"14\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"ARCKEY\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Key for external message archive</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"70\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("<xsd:element name=\"SERIAL\" minOccurs=\"0\">\n");
            aa.Append("<xsd:annotation>\n");
            aa.Append("<xsd:documentation>Serialization</xsd:documentation>\n");
            aa.Append("</xsd:annotation>\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:maxLength value=\"20\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:element>\n");
            aa.Append("</xsd:sequence>\n");
            aa.Append("<xsd:attribute name=\"SEGMENT\" use=\"required\">\n");
            aa.Append("<xsd:simpleType>\n");
            aa.Append("<xsd:restriction base=\"xsd:string\">\n");
            aa.Append("<xsd:enumeration value=\"1\" />\n");
            aa.Append("</xsd:restriction>\n");
            aa.Append("</xsd:simpleType>\n");
            aa.Append("</xsd:attribute>\n");
            aa.Append("</xsd:complexType>\n");
            aa.Append("</xsd:element>\n");
        }

        /// <summary>
        /// Prepares for a new import by emptying lineBuffer and zeroing the character offset. It is
        /// called before any prefix is read, so that prefix survives until the import consumes it.
        /// </summary>
        private void ResetImport()
        {
            GetEncryptionType();

            lineBuffer.Reset();
            context.Offset = 0L;
        }

        /// <summary>
        /// Picks the flat-file source in the order stream, then file, then inputData. It then
        /// reports the parsed tree to the owner and empties lineBuffer.
        /// </summary>
        private void ImportFlatFile()
        {
            if (context.Buffer != null)
            {
                // Any characters that ReadPrefix already took from the stream are sitting in
                // lineBuffer and are fed in first. They are copied out and lineBuffer is reset
                // before being passed to AppendChar, because AppendChar writes into lineBuffer.
                // The false argument keeps the partial line open so the stream text can continue
                // it.
                if (lineBuffer.GetLength() > 0)
                {
                    TextBuffer2 aa = new TextBuffer2();

                    aa.k(lineBuffer.GetText(), lineBuffer.GetLength());
                    lineBuffer.Reset();

                    ImportChars(aa, false);
                }

                ImportStream();
            }
            else if (inputFile.F() > 0)
            {
                // The detection prefix is thrown away here because ImportFile reopens the file and
                // reads it from the start.
                lineBuffer.Reset();
                ImportFile();
            }
            else
            {
                // The detection prefix is thrown away here because inputData is imported again in
                // full, starting at its first character.
                lineBuffer.Reset();
                ImportText(inputData);
            }

            EmitSegments();

            GetImportParams();
        }

        private void ImportText(TextBuffer2 aa)
        {
            ImportChars(aa, true);
        }

        /// <summary>
        /// Feeds each character to AppendChar and advances Offset. When ac is true, a last line
        /// with no trailing newline is also processed.
        /// </summary>
        private void ImportChars(TextBuffer2 aa, bool ac)
        {
            // An empty input is an error here, even though an empty stream or file in ImportStream
            // or ImportFile simply produces no lines.
            if (aa.GetLength() == 0)
            {
                throw new ConnectionException(ErrorNoInputData, "InputData is null.");
            }

            for (int ad = 0; ad < aa.GetLength(); ad++)
            {
                context.Offset += 1;

                AppendChar(aa.CharAt(ad));

                // WaitRemaining runs at characters 0, 10000, 20000 and so on. This matches the
                // 10000-character blocks used by the stream and file readers.
                if (ad % 10000 == 0)
                {
                    WaitRemaining();
                }
            }

            if (ac)
            {
                FinishInput();
            }
        }

        //***********************************************************************************
        /// <summary>
        /// Import from InputStream.
        /// </summary>
        private void ImportStream()
        {
            // Reads the stream in blocks of up to 10000 characters, decoded with the encoding from
            // EncodingBuilder, and finishes the last line when the reader returns 0 or less. An
            // IOException is rethrown as a ConnectionException with ErrorIo.
            if (context.Buffer == null)
            {
                throw new ConnectionException(ErrorIo, "InputStream is null.");
            }

            StreamReader aa = null;

            try
            {
                aa = new StreamReader(context.Buffer, MelmeTro.FeedOps.Sql.GetTextEncoding(EncodingBuilder.GetText(), '·', 960));

                char[] ac = new char[10000];

                int ad;

                // The loop stops as soon as a read returns 0 or less.
                while ((ad = SharePointSchemaWriter.ReadBlock(aa, ac, 0, ac.Length, 139, 141)) > 0)
                {
                    for (int ae = 0; ae < ad; ae++)
                    {
                        context.Offset += 1;

                        AppendChar(ac[ae]);
                    }

                    WaitRemaining();
                }

                // Flushes a final line that has no CR or LF after it. Without this call the last
                // segment of such input would be lost.
                FinishInput();
            } catch (System.IO.IOException af)
            {
                throw new ConnectionException(af, ErrorIo, ConnectionException.GetExceptionText(af));
            }
        }

        //***********************************************************************************
        private void ImportFile()
        {
            // Same block-reading loop as ImportStream, but the file named by inputFile.c() is
            // opened from its first character.
            TextReader rdr = null;

            try
            {
                try
                {
                    rdr = NetworkHelper.CreateTextReaderEncoded(new FileReadStream(inputFile.c()), EncodingBuilder.GetText());

                    char[] ac = new char[10000];

                    int ad;

                    while ((ad = SharePointSchemaWriter.ReadBlock(rdr, ac, 0, ac.Length, 37, 35)) > 0)
                    {
                        for (int ae = 0; ae < ad; ae++)
                        {
                            context.Offset += 1;

                            AppendChar(ac[ae]);
                        }

                        WaitRemaining();
                    }

                    FinishInput();
                } catch (System.IO.IOException af)
                {
                    throw new ConnectionException(af, ErrorIo, ConnectionException.GetExceptionText(af));
                }
            }
            finally
            {
                // Any exception from ConsumeReader is discarded. An IOException already being
                // thrown from the read is therefore what reaches the caller.
                if (rdr != null)
                {
                    try
                    {
                        MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader(rdr, 932, 913);
                    } catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// CR and LF both end a line and are never stored. A CR LF pair gives one line followed by
        /// an empty one, and HandleLine ignores the empty one. For example, "A\r\nB" processes A on
        /// the CR, does nothing on the LF, and processes B at FinishInput.
        /// </summary>
        private void AppendChar(char aa)
        {
            if ((aa != '\r') && (aa != '\n'))
            {
                lineBuffer.Append(aa);
            }
            else
            {
                HandleLine();
            }
        }

        private void FinishInput()
        {
            HandleLine();
        }

        /// <summary>
        /// Lines of length zero are skipped entirely, so blank lines and the second character of a
        /// CR LF pair have no effect.
        /// </summary>
        private void HandleLine()
        {
            if (lineBuffer.GetLength() > 0)
            {
                // In strict mode the first non-empty line is always treated as the control record
                // and every later line as a segment. ParseControlRecordLine does nothing unless
                // lineBuffer.dE("EDI_DC40") holds, so if the first line fails that test,
                // ControlWritten stays false and the next line raises the "Control Record not
                // found" error.
                if (IsDirty)
                {
                    if (!ControlWritten)
                    {
                        ParseControlRecordLine();
                    }
                    else
                    {
                        ParseSegmentLine();
                    }
                }
                else
                {
                    // In loose mode each line is classified on its own, so control-record lines
                    // can appear anywhere in the input.
                    if (lineBuffer.dE("EDI_DC40"))
                    {
                        ParseControlRecordLine();
                    }
                    else
                    {
                        ParseSegmentLine();
                    }
                }

                // The line buffer is emptied only after the line has been parsed, so the parsers
                // can read it through ExtractField.
                lineBuffer.Reset();
            }
        }

        /// <summary>
        /// Parses one fixed-width segment line. The header fields sit at offset 0 (30 characters,
        /// the segment name), 30 (3), 33 (16), 49 (6, the segment number), 55 (6, the parent
        /// number) and 61 (2), and the segment data begins at offset 63.
        /// </summary>
        private void ParseSegmentLine()
        {
            if (IsDirty && !ControlWritten)
            {
                throw new ConnectionException(ErrorImport, "Control Record not found at the first line.");
            }

            // 30+3+16+6+6+2 adds up to 63, the width of the fixed header. A line must be longer
            // than that, so a line of exactly 63 characters, which would have no data, is
            // rejected.
            if (lineBuffer.GetLength() > 63)
            {
                TextBuffer2 aa = new TextBuffer2();
                TextBuffer2 ac = new TextBuffer2();
                TextBuffer2 ad = new TextBuffer2();
                TextBuffer2 ae = new TextBuffer2();
                TextBuffer2 af = new TextBuffer2();
                TextBuffer2 ag = new TextBuffer2();
                TextBuffer2 ah = new TextBuffer2();

                ExtractField(0, 30, aa);
                ExtractField(30, 3, ac);
                ExtractField(33, 16, ad);
                ExtractField(49, 6, ae);
                ExtractField(55, 6, af);
                ExtractField(61, 2, ag);

                // ah starts as the whole line and is then passed through ah.db(63), using the
                // header width. The result is what ReadData receives as the segment's data.
                ah.Set(lineBuffer.GetText());
                ah.db(63);

                IdocSegment ai = this.FindSegmentByName(aa.GetText());

                // A segment name that is not part of the loaded IDoc type schema stops the import,
                // and the name appears in the exception message.
                if (ai == null)
                {
                    TextBuffer2 aj = new TextBuffer2();

                    aj.Append("Invalid segment name, not found in IDoc type schema, segment name: ");
                    aj.Append(aa.GetText());
                    aj.Append(".");

                    throw new ConnectionException(ErrorImport, aj.GetText());
                }

                // A fresh IdocSegment gets the schema's layout through CopySchemaTo, so the schema
                // entry found by name is never filled with this line's data.
                IdocSegment al = new IdocSegment();

                ai.CopySchemaTo(al);

                al.SetLine(lineBuffer.GetText());
                al.SetNumberText(ae.GetText());
                al.ReadData(ah);

                // When af.dn("000000") holds, the segment is a root. Otherwise the parent is
                // looked up by its number through LogProcess, and a parent that cannot be found
                // also makes the segment a root instead of causing an error.
                if (af.dn("000000"))
                {
                    AddRootSegment(al);
                }
                else
                {

                    IdocSegment an = LogProcess(af.GetText());

                    if (an == null)
                    {
                        AddRootSegment(al);
                    }
                    else
                    {
                        an.AddChild(al);
                    }
                }
            }
            else
            {
                throw new ConnectionException(ErrorImport, "Segment data length must be longer than 63");
            }
        }

        /// <summary>
        /// Parses a control-record line at fixed offsets into controlRecord and reports the whole
        /// line through WriteHeader. When lineBuffer.dE("EDI_DC40") does not hold, nothing happens
        /// and ControlWritten stays unchanged.
        /// </summary>
        private void ParseControlRecordLine()
        {
            if (lineBuffer.dE("EDI_DC40"))
            {
                // The line is padded with spaces to 524 characters, which is the end of the last
                // field (offset 504 plus 20), so every extraction stays inside the line. For
                // example, a 300-character line gets 224 spaces. The padded line is also the one
                // passed to WriteHeader.
                for (int aa = lineBuffer.GetLength(); aa < 524; aa++)
                {
                    lineBuffer.Append(' ');
                }

                TextBuffer2 ac = new TextBuffer2();

                
                // The setter order follows SetControlField. The 10 characters at offset 0 go
                // through JY, which SetControlField uses for TABNAM, and offset 10 (3 characters)
                // goes through dB, used for MANDT. The offsets after that follow the
                // control-record element order in the schema.
                ExtractField(0, 10, ac);
                controlRecord.JY(ac.GetText());

                ExtractField(10, 3, ac);
                controlRecord.dB(ac.GetText());

                ExtractField(13, 16, ac);
                controlRecord.du(ac.GetText());

                ExtractField(29, 4, ac);
                controlRecord.dQ(ac.GetText());

                ExtractField(33, 2, ac);
                controlRecord.Ji(ac.GetText());

                ExtractField(35, 1, ac);
                controlRecord.di(ac.GetText());

                ExtractField(36, 1, ac);
                controlRecord.dC(ac.GetText());

                ExtractField(37, 1, ac);
                controlRecord.dO(ac.GetText());

                ExtractField(38, 1, ac);
                controlRecord.JB(ac.GetText());

                ExtractField(39, 30, ac);
                controlRecord.dY(ac.GetText());

                ExtractField(69, 30, ac);
                controlRecord.Bf(ac.GetText());

                ExtractField(99, 30, ac);
                controlRecord.ds(ac.GetText());

                ExtractField(129, 3, ac);
                controlRecord.dd(ac.GetText());

                ExtractField(132, 3, ac);
                controlRecord.dJ(ac.GetText());

                ExtractField(135, 1, ac);
                controlRecord.Ju(ac.GetText());

                ExtractField(136, 6, ac);
                controlRecord.JO(ac.GetText());

                ExtractField(142, 6, ac);
                controlRecord.JQ(ac.GetText());

                ExtractField(148, 10, ac);
                controlRecord.dR(ac.GetText());

                ExtractField(158, 2, ac);
                controlRecord.dV(ac.GetText());

                ExtractField(160, 2, ac);
                controlRecord.dx(ac.GetText());

                ExtractField(162, 10, ac);
                controlRecord.df(ac.GetText());

                ExtractField(172, 21, ac);
                controlRecord.dZ(ac.GetText());

                ExtractField(193, 70, ac);
                controlRecord.dt(ac.GetText());

                ExtractField(263, 10, ac);
                controlRecord.dM(ac.GetText());

                ExtractField(273, 2, ac);
                controlRecord.dg(ac.GetText());

                ExtractField(275, 2, ac);
                controlRecord.dl(ac.GetText());

                ExtractField(277, 10, ac);
                controlRecord.de(ac.GetText());

                ExtractField(287, 21, ac);
                controlRecord.dh(ac.GetText());

                ExtractField(308, 70, ac);
                controlRecord.dN(ac.GetText());

                ExtractField(378, 8, ac);
                controlRecord.BV(ac.GetText());

                ExtractField(386, 6, ac);
                controlRecord.BZ(ac.GetText());

                ExtractField(392, 14, ac);
                controlRecord.dK(ac.GetText());

                ExtractField(406, 14, ac);
                controlRecord.da(ac.GetText());

                ExtractField(420, 14, ac);
                controlRecord.dW(ac.GetText());

                ExtractField(434, 70, ac);
                controlRecord.BR(ac.GetText());

                ExtractField(504, 20, ac);
                controlRecord.dp(ac.GetText());

                WriteHeader(lineBuffer.GetText());

                ControlWritten = true;
            }
        }

        /// <summary>
        /// Loads the whole current line into ad and then calls ad.H with the start offset and the
        /// end offset, where the end is start plus length, followed by ad.X(). For example,
        /// ExtractField(55, 6, af) passes 55 and 61.
        /// </summary>
        private void ExtractField(int aa, int ac, TextBuffer2 ad)
        {
            ad.Set(lineBuffer.GetText());
            ad.H(aa, aa + ac);
            ad.X();
        }

        /// <summary>
        /// The loop bound comes from LoadLibraryPath() and is read again on each pass. Root
        /// segments are emitted in index order, each together with its whole subtree.
        /// </summary>
        private void EmitSegments()
        {
            int aa = 0;

            while (aa < LoadLibraryPath())
            {
                IdocSegment ac = (IdocSegment)GetRootSegment(aa);

                EmitSegment(ac);

                aa++;
            }
        }

        /// <summary>
        /// Reports one segment depth-first: BeginElement with its type and data text, then its
        /// fields, then every child in order, then EndElement. Each EndElement therefore closes the
        /// most recent BeginElement that is still open.
        /// </summary>
        private void EmitSegment(IdocSegment aa)
        {
            BeginElement(aa.GetSegmentType(), aa.GetDataText());

            ElementList ac = aa.GetFields();

            foreach (IFieldAccessor ad in ac)
            {
                // A field is reported only when AddSignedElementId returns a positive value for
                // its value. Fields for which it returns 0 are left out of the output.
                if (base.AddSignedElementId(ad.GetValue()) > 0)
                {
                    AddElement(ad.GetName(), ad.GetValue());
                }
            }

            for (int ae = 0; ae < aa.GetChildCount(); ae++)
            {
                IdocSegment af = (IdocSegment)aa.GetChild(ae);

                EmitSegment(af);
            }

            EndElement(aa.GetSegmentType());
        }

        /// <summary>
        /// Builds a DOM from the given text and walks it. The parser is created with this object as
        /// its handler, so parser events reach this class.
        /// </summary>
        private void ImportXmlText(TextBuffer2 aa)
        {
            XmlParser ac = new XmlParser(null, this);

            ac.ResetParser();
            ac.SetBuildDom(true);

            ParseXmlData(ac, aa);

            GetImportParams();
        }

        private void ImportXml()
        {
            XmlParser aa = new XmlParser(null, this);

            aa.ResetParser();
            aa.SetBuildDom(true);

            // For a stream, the detection prefix already taken from it is handed to the parser
            // first with AppendString. Without this the parser would miss the opening characters
            // of the document.
            if (context.Buffer != null)
            {
                if (lineBuffer.GetLength() > 0)
                {
                    aa.AppendString(lineBuffer.GetText());
                    lineBuffer.Reset();
                }

                ParseXmlStream(aa);
            }
            else
            {
                if (inputFile.F() > 0)
                {
                    // The file is read again in full by ReadFile, so the prefix left in lineBuffer
                    // is simply cleared at the end.
                    ParseXmlFile(aa);
                }
                else
                {
                    ParseXmlData(aa, inputData);
                }
            }

            GetImportParams();
        }

        private void ParseXmlStream(XmlParser aa)
        {
            if (context.Buffer == null)
            {
                throw new ConnectionException(ErrorIo, "InputStream is null.");
            }

            aa.ReadStream(context.Buffer);

            ParseXml(aa);
        }

        private void ParseXmlFile(XmlParser aa)
        {
            aa.ReadFile(inputFile.c());

            ParseXml(aa);
        }

        /// <summary>
        /// The whole buffer text is handed to the parser with AppendXPath before the tree is
        /// walked.
        /// </summary>
        private void ParseXmlData(XmlParser aa, TextBuffer2 ac)
        {
            aa.AppendXPath(ac.GetText());

            ParseXml(aa);
        }

        /// <summary>
        /// Starts from the document root and asks CollectElementPaths for a path to an IDOC
        /// element. Callers treat an empty result in ac as meaning that no IDOC element was found.
        /// </summary>
        private void FindIdocPath(XmlParser aa, TextBuffer2 ac)
        {
            TextBuffer2 ad = new TextBuffer2();

            aa.ValidateXPath("/");
            ad.Set(aa.GetLocalValue());

            CollectElementPaths(aa, "IDOC", ad.GetText(), 1, ac);
        }

        /// <summary>
        /// Strict mode requires an IDOC element. Loose mode also accepts a bare control record or a
        /// single segment at the root.
        /// </summary>
        private void ParseXml(XmlParser aa)
        {
            if (IsDirty)
            {
                ParseIdocNode(aa, "");
            }
            else
            {
                ParseXmlFragment(aa);
            }
        }

        /// <summary>
        /// Uses the IDOC element when one is found. Otherwise the document root itself is parsed,
        /// as a control record when its local name is EDI_DC40 and as one root segment in every
        /// other case.
        /// </summary>
        private void ParseXmlFragment(XmlParser aa)
        {
            TextBuffer2 ac = new TextBuffer2();

            FindIdocPath(aa, ac);

            if (ac.GetLength() > 0)
            {
                ParseIdocNode(aa, ac.GetText());

                return;
            }

            // The path is rebuilt from "/" so that the node name appended to it selects the root
            // element itself.
            ac.Set("/");
            aa.ValidateXPath(ac.GetText());

            if (CompareOrdinal(aa.GetNodeLocalName(), "EDI_DC40") == 0)
            {
                ac.Append("EDI_DC40");

                ParseControlRecordNode(aa, ac.GetText());
            }
            else
            {
                IdocSegment ad = new IdocSegment();

                ac.Append(aa.GetNodeLocalName());

                ParseSegmentNode(aa, ac.GetText(), ad);

                AddRootSegment(ad);
            }
        }

        /// <summary>
        /// Walks the children of the IDOC element in document order: EDI_DC40 children become the
        /// control record and every other child becomes a root segment. When ac is non-empty it is
        /// used as the IDOC path; otherwise the path is searched for, and not finding one is an
        /// error.
        /// </summary>
        private void ParseIdocNode(XmlParser aa, String ac)
        {
            TextBuffer2 ad = new TextBuffer2();

            if (AddSignedElementId(ac) == 0)
            {
                FindIdocPath(aa, ad);

                if (ad.GetLength() == 0)
                {
                    throw new ConnectionException(ErrorImport, "Invalid IDOC data, can't find IDOC xml tag.");
                }
            }
            else
            {
                ad.Set(ac);
            }

            // ae saves the IDOC path length. bt(ae) is called with it before each child suffix is
            // appended, so the suffix is always built from the IDOC path.
            int ae = ad.GetLength();

            aa.ValidateXPath(ad.GetText());
            // GetNodeIndex on the selected node supplies the upper bound for the 1-based child
            // positions visited below.
            int af = aa.GetNodeIndex();

            for (int ag = 1; ag <= af; ag++)
            {
                TextBuffer2 ah = new TextBuffer2();

                ad.bt(ae);
                // The child is addressed by position, "/[" followed by the 1-based index and "]".
                // For example, index 2 adds "/[2]".
                ad.Append("/[");
                ad.v(ag);
                ad.Append("]");

                aa.ValidateXPath(ad.GetText());
                ah.Set(aa.GetNodeLocalName());

                if (ah.bd("EDI_DC40"))
                {
                    ParseControlRecordNode(aa, ad.GetText());
                }
                else
                {
                    IdocSegment ai = new IdocSegment();

                    ParseSegmentNode(aa, ad.GetText(), ai);

                    AddRootSegment(ai);
                }
            }
        }

        /// <summary>
        /// Copies each child element of the control-record node into controlRecord by its tag name,
        /// then reports the node's inner XML through WriteHeader and marks the control record as
        /// seen.
        /// </summary>
        private void ParseControlRecordNode(XmlParser aa, String ac)
        {
            TextBuffer2 ad = new TextBuffer2();

            ad.Set(ac);
            aa.ValidateXPath(ad.GetText());

            int ae = ad.GetLength();
            int af = aa.GetNodeIndex();

            for (int ag = 1; ag <= af; ag++)
            {
                ad.bt(ae);
                ad.Append("/[");
                ad.v(ag);
                ad.Append("]");

                aa.ValidateXPath(ad.GetText());
                SetControlField(aa.GetNodeLocalName(), aa.GetNodeTextCache());
            }

            // The node itself is selected again after the child loop, so that GetNodeInner returns
            // the whole control record and not its last field.
            ad.bt(ae);
            aa.ValidateXPath(ad.GetText());
            WriteHeader(aa.GetNodeInner());

            ControlWritten = true;
        }

        /// <summary>
        /// Maps a control-record tag name to the matching controlRecord setter using
        /// CompareOrdinal, so case must match exactly. A tag that matches none of the names is
        /// ignored without an error.
        /// </summary>
        private void SetControlField(String aa, String ac)
        {
            if (CompareOrdinal(aa, "TABNAM") == 0)
            {
                controlRecord.JY(ac);
            }
            else if (CompareOrdinal(aa, "MANDT") == 0)
            {
                controlRecord.dB(ac);
            }
            else if (CompareOrdinal(aa, "DOCNUM") == 0)
            {
                controlRecord.du(ac);
            }
            else if (CompareOrdinal(aa, "DOCREL") == 0)
            {
                controlRecord.dQ(ac);
            }
            else if (CompareOrdinal(aa, "STATUS") == 0)
            {
                controlRecord.Ji(ac);
            }
            else if (CompareOrdinal(aa, "DIRECT") == 0)
            {
                controlRecord.di(ac);
            }
            else if (CompareOrdinal(aa, "OUTMOD") == 0)
            {
                controlRecord.dC(ac);
            }
            else if (CompareOrdinal(aa, "EXPRSS") == 0)
            {
                controlRecord.dO(ac);
            }
            else if (CompareOrdinal(aa, "TEST") == 0)
            {
                controlRecord.JB(ac);
            }
            else if (CompareOrdinal(aa, "IDOCTYP") == 0)
            {
                controlRecord.dY(ac);
            }
            else if (CompareOrdinal(aa, "CIMTYP") == 0)
            {
                controlRecord.Bf(ac);
            }
            else if (CompareOrdinal(aa, "MESTYP") == 0)
            {
                controlRecord.ds(ac);
            }
            else if (CompareOrdinal(aa, "MESCOD") == 0)
            {
                controlRecord.dd(ac);
            }
            else if (CompareOrdinal(aa, "MESFCT") == 0)
            {
                controlRecord.dJ(ac);
            }
            else if (CompareOrdinal(aa, "STD") == 0)
            {
                controlRecord.Ju(ac);
            }
            else if (CompareOrdinal(aa, "STDVRS") == 0)
            {
                controlRecord.JO(ac);
            }
            else if (CompareOrdinal(aa, "STDMES") == 0)
            {
                controlRecord.JQ(ac);
            }
            else if (CompareOrdinal(aa, "SNDPOR") == 0)
            {
                controlRecord.dR(ac);
            }
            else if (CompareOrdinal(aa, "SNDPRT") == 0)
            {
                controlRecord.dV(ac);
            }
            else if (CompareOrdinal(aa, "SNDPFC") == 0)
            {
                controlRecord.dx(ac);
            }
            else if (CompareOrdinal(aa, "SNDPRN") == 0)
            {
                controlRecord.df(ac);
            }
            else if (CompareOrdinal(aa, "SNDSAD") == 0)
            {
                controlRecord.dZ(ac);
            }
            else if (CompareOrdinal(aa, "SNDLAD") == 0)
            {
                controlRecord.dt(ac);
            }
            else if (CompareOrdinal(aa, "RCVPOR") == 0)
            {
                controlRecord.dM(ac);
            }
            else if (CompareOrdinal(aa, "RCVPRT") == 0)
            {
                controlRecord.dg(ac);
            }
            else if (CompareOrdinal(aa, "RCVPFC") == 0)
            {
                controlRecord.dl(ac);
            }
            else if (CompareOrdinal(aa, "RCVPRN") == 0)
            {
                controlRecord.de(ac);
            }
            else if (CompareOrdinal(aa, "RCVSAD") == 0)
            {
                controlRecord.dh(ac);
            }
            else if (CompareOrdinal(aa, "RCVLAD") == 0)
            {
                controlRecord.dN(ac);
            }
            else if (CompareOrdinal(aa, "CREDAT") == 0)
            {
                controlRecord.BV(ac);
            }
            else if (CompareOrdinal(aa, "CRETIM") == 0)
            {
                controlRecord.BZ(ac);
            }
            else if (CompareOrdinal(aa, "REFINT") == 0)
            {
                controlRecord.dK(ac);
            }
            else if (CompareOrdinal(aa, "REFGRP") == 0)
            {
                controlRecord.da(ac);
            }
            else if (CompareOrdinal(aa, "REFMES") == 0)
            {
                controlRecord.dW(ac);
            }
            else if (CompareOrdinal(aa, "ARCKEY") == 0)
            {
                controlRecord.BR(ac);
            }
            else if (CompareOrdinal(aa, "SERIAL") == 0)
            {
                controlRecord.dp(ac);
            }
        }

        /// <summary>
        ///     Parse the segment data and all the child-segment data regarding the (aa)'s order.
        /// </summary>
        private void ParseSegmentNode(XmlParser aa, String ac, IdocSegment ad)
        {
            // Parses one segment element and, recursively, the segments nested inside it.
            // BeginElement is sent before the children and EndElement after them, so the owner
            // receives nested events in document order.
            if (IsDirty && !ControlWritten)
            {
                throw new ConnectionException(ErrorImport, "Control Record not found at the first xml node.");
            }

            TextBuffer2 ae = new TextBuffer2();

            int af = AddSignedElementId(ac);

            ae.Set(ac);
            aa.ValidateXPath(ae.GetText());

            // The element's local name must match a segment in the IDoc type schema; otherwise the
            // import stops with the name included in the message.
            IdocSegment ag = FindSegmentByName(aa.GetNodeLocalName());

            if (ag == null)
            {
                TextBuffer2 ah = new TextBuffer2();

                ah.Append("Invalid segment name, not found in IDoc type schema, segment name: ");
                ah.Append(aa.GetNodeLocalName());
                ah.Append(".");

                throw new ConnectionException(ErrorImport, ah.GetText());
            }

            ag.CopySchemaTo(ad);

            // The segment is reported before its children have been read, together with the node's
            // inner XML.
            BeginElement(ad.GetSegmentType(), aa.GetNodeInner());

            int ai = aa.GetNodeIndex();

            for (int aj = 1; aj <= ai; aj++)
            {
                ae.bt(af);
                ae.Append("/[");
                ae.v(aj);
                ae.Append("]");

                aa.ValidateXPath(ae.GetText());

                // Each child whose local name is a known segment is treated as a nested segment.
                // Any other child is treated as a field, so a field that happens to share a
                // segment's name would be parsed as a segment.
                ag = FindSegmentByName(aa.GetNodeLocalName());

                if (ag == null)
                {
                    // A field is stored and reported only when AddSignedElementId returns a
                    // positive value for its text, so fields for which it returns 0 are skipped.
                    if (AddSignedElementId(aa.GetNodeTextCache()) > 0)
                    {
                        ad.SetFieldValue(aa.GetNodeLocalName(), aa.GetNodeTextCache());
                        AddElement(aa.GetNodeLocalName(), aa.GetNodeTextCache());
                    }
                }
                else
                {
                    IdocSegment al = new IdocSegment();

                    ag.CopySchemaTo(al);
                    ParseSegmentNode(aa, ae.GetText(), al);

                    ad.AddChild(al);
                }
            }

            EndElement(ad.GetSegmentType());
        }

        /// <summary>
        /// Resolves a path against the imported tree and, on success, makes the result the current
        /// segment and stores the path for GetCurrentName. An input for which AddSignedElementId
        /// returns 0, and the path ".", are both rejected before any lookup.
        /// </summary>
        private bool SelectSegment(String aa)
        {
            if (AddSignedElementId(aa) == 0)
            {
                return false;
            }

            if (this.CompareOrdinal(aa, ".") == 0)
            {
                return false;
            }

            IdocSegment ac = null;

            ac = FindSegmentByPath(aa);

            if (ac != null)
            {
                CurrentSegment = ac;

                context.Source.Set(aa);
            }

            return ac != null;
        }

        /// <summary>
        /// When ad.dE("/") holds, the path gets "root" put in front of it and resolution starts at
        /// RootSegment, so "/A/B" becomes "root/A/B". Any other path is resolved step by step from
        /// CurrentSegment.
        /// </summary>
        private IdocSegment FindSegmentByPath(String aa)
        {
            bool ac = false;

            TextBuffer2 ad = new TextBuffer2();

            ad.Append(aa);

            if (ad.dE("/"))
            {
                ac = true;

                TextBuffer2 ae = new TextBuffer2();

                ae.Append("root");
                ae.Append(ad.GetText());

                ad.bo(ae);
            }

            QueryTokenizer af = new QueryTokenizer();

            // The path is split on "/" and each token is consumed by FindStep. The walk stops
            // early once a step returns null, and in that case null is returned.
            af.P(ad.GetText(), ad.GetLength(), "/");

            IdocSegment ag = null;

            if (ac)
            {
                ag = RootSegment;
            }
            else
            {
                ag = CurrentSegment;
            }

            while (af.v() && ag != null)
            {
                ag = ag.FindStep(af, ac);
            }

            return ag;
        }

        //***********************************************************************************
        /// <summary>
        /// Read the start of the input to detect its format.
        /// </summary>
        private void ReadPrefix()
        {
            if (context.Buffer != null)
            {
                ReadStreamPrefix();
            }
            else if (inputFile.F() > 0)
            {
                ReadFilePrefix();
            }
            else
            {
                lineBuffer.Append(inputData.CharAt(0));
            }
        }

        /// <summary>
        /// Reads up to four characters from the file. When the first three are EF BB BF, the UTF-8
        /// byte order mark, they are dropped and only the fourth character is kept (if one was
        /// read). Otherwise all four array slots are appended. The reader is released in the
        /// finally block, and any error while releasing it is ignored.
        /// </summary>
        private void ReadFilePrefix()
        {
            TextReader tr = null;

            try
            {
                try
                {
                    tr = NetworkHelper.CreateTextReaderEncoded(new FileReadStream(inputFile.c()), EncodingBuilder.GetText());

                    char[] ac = new char[4];

                    int ad = SharePointSchemaWriter.ReadBlock(tr, ac, 0, ac.Length, 1016, 1022);

                    if (ad >= 3)
                    {
                        if (ac[0] == '\xEF'
                            && ac[1] == '\xBB'
                            && ac[2] == '\xBF')
                        {
                            if (ad == 4)
                            {
                                lineBuffer.Append(ac[3]);
                            }
                        }
                        else
                        {
                            lineBuffer.Append(new String(ac));
                        }
                    }
                    else
                    {
                        lineBuffer.Append(new String(ac));
                    }
                } catch (System.IO.IOException ae)
                {
                    throw new ConnectionException(ae, ErrorIo, ConnectionException.GetExceptionText(ae));
                }
            }
            finally
            {
                if (tr != null)
                {
                    try
                    {
                        MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader(tr, 748, 729);
                    } catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Reads up to four bytes straight from the stream without decoding them. A leading EF BB
        /// BF is dropped, leaving only a fourth byte; otherwise the bytes actually read are
        /// appended. These bytes stay consumed from the stream, which is why ImportFlatFile and
        /// ImportXml replay lineBuffer before reading the rest.
        /// </summary>
        private void ReadStreamPrefix()
        {
            try
            {
                byte[] aa = new byte[4];

                int ac = context.Buffer.ReadBlock(aa, 0, aa.Length);

                if (ac >= 3)
                {
                    if (aa[0] == '\xEF'
                        && aa[1] == '\xBB'
                        && aa[2] == '\xBF')
                    {
                        if (ac == 4)
                        {
                            lineBuffer.@do(aa[3]);
                        }
                    }
                    else
                    {
                        lineBuffer.F(aa, ac);
                    }
                }
                else
                {
                    lineBuffer.F(aa, ac);
                }
            } catch (System.IO.IOException ad)
            {
                throw new ConnectionException(ad, ErrorIo, ConnectionException.GetExceptionText(ad));
            }
        }

        /// <summary>
        /// The text is treated as XML when aa.dE("&lt;") holds and as a flat file in every other
        /// case, including empty text.
        /// </summary>
        private void DetectMode(TextBuffer2 aa)
        {
            if (aa.dE("<"))
            {
                Mode = FormatLinear;
            }
            else
            {
                Mode = FormatDefault;
            }
        }

        /// <summary>
        /// Passes the certificate details and the accept array to the owner through SendBuffer.
        /// Nothing happens when there is no owner.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            SendBuffer(certificate, subject, issuer, status, accept);
        }

        /// <summary>
        /// The message is treated as a file path: SetFieldName creates that file if needed and
        /// writes the IDoc schema into it.
        /// </summary>
        void IClientSession.uN(string message)
        {
            SetFieldName(message);
        }
    }
}
