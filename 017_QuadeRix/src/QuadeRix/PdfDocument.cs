/*
 * Reads a PDF file into memory as a series of sections, one per revision ending at %%EOF, and
 * writes it back out with cross-reference data rebuilt from where each object lands in the output.
 * ReadPdf walks the file token by token, collecting parsed indirect objects, free and compressed
 * cross-reference entries and a trailer for each section, then finds the object named by the last
 * trailer's Root and trims streams to their Length. The state keeps three parallel lists indexed
 * by section: object lists in localEndpoint, entry lists in peerEndpoint and trailers in tracker.
 * Entry i of each list describes the same revision. FindObject, ResolveObject and AddObject work
 * on these lists after reading, and WritePdf replays them in order, linking each section's
 * cross-reference data to the previous one through Prev.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;

    sealed class PdfDocument
    {
        /// <summary>
        /// Kinds returned by PdfObject.GetObjectType that this class tells apart; other kinds fall
        /// through every check here.
        /// </summary>
        const int ObjectTypeArray = 5;
        const int ObjectTypeDictionary = 6;
        const int ObjectTypeStream = 7;
        const int ObjectTypeReference = 9;

        /// <summary>
        /// Classification produced by GetXRefType. None means the trailer could not be classified.
        /// Table is a dictionary trailer after a text xref table. Stream is a cross-reference
        /// stream that also serves as the trailer. Hybrid is a dictionary trailer that also carries
        /// a cross-reference stream.
        /// </summary>
        const int XRefTypeNone = 0;
        const int XRefTypeTable = 1;
        const int XRefTypeStream = 2;
        const int XRefTypeHybrid = 3;

        /// <summary>
        /// Codes passed to ConnectionException: ErrorInternal for inconsistent in-memory state
        /// found while writing, ErrorInvalidPdf for malformed input found while reading.
        /// </summary>
        const int ErrorInternal = 3001;
        const int ErrorInvalidPdf = 3004;

        /// <summary>
        /// All document data lives here. The version is stored times ten in retryCount, and the
        /// bytes after the second header comment are in remote. The three section lists are filled
        /// together by ReadPdf. Another slot holds the object resolved from the trailer's Root
        /// entry.
        /// </summary>
        MelmeTro.PortOps.DeleteTransactionLogs.ExecState state;

        /// <summary>A flag its holders set and test (whether a step was done or is on).</summary>
        internal sealed class PdfFlags
        {
            internal bool enabled;
        }

        /// <summary>
        /// Searches the object lists from the newest section back to the oldest, so an object
        /// redefined in a later revision wins over its earlier copy. Returns null for object
        /// numbers below 1 or negative generations, when there are no sections, or when no list
        /// holds a match. Null sections are skipped.
        /// </summary>
        public PdfObject FindObject(int objectNumber, int generation)
        {
            if (state.localEndpoint == null || state.localEndpoint.GetCount() <= 0)
            {
                return null;
            }

            if (objectNumber <= 0 || generation < 0)
            {
                return null;
            }

            for (int listIndex = state.localEndpoint.GetCount() - 1; listIndex >= 0; listIndex--)
            {
                if (state.localEndpoint.GetItem(listIndex) == null)
                {
                    continue;
                }

                PdfObject found = FindInList((ElementList)state.localEndpoint.GetItem(listIndex), objectNumber, generation);

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null until ReadPdf has stored the Root object. After that, returns the AcroForm
        /// entry of that object resolved through ResolveObject, which is null if the entry or its
        /// target is absent.
        /// </summary>
        public PdfObject GetAcroForm()
        {
            if (state.q == null)
            {
                return null;
            }

            return ResolveObject(state.q.GetEntry("AcroForm"));
        }

        /// <summary>
        /// Follows references until a non-reference value is reached, so a reference to a reference
        /// resolves fully. A reference whose target FindObject cannot find yields null, and any
        /// direct value is returned unchanged.
        /// </summary>
        public PdfObject ResolveObject(PdfObject value)
        {
            if (value == null)
            {
                return null;
            }

            if (value.GetObjectType() == ObjectTypeReference)
            {
                return ResolveObject(FindObject(value.GetRefObjectNumber(), value.GetRefGeneration()));
            }

            return value;
        }

        /// <summary>
        /// Gives a direct object the next free object number with generation 0 and appends it to
        /// the newest section. Already indirect objects keep their numbers. Returns a new reference
        /// with the object's number and generation, which the caller stores wherever the object is
        /// used; FindObject can then resolve it.
        /// </summary>
        public PdfObject AddObject(PdfObject value)
        {
            if (!value.IsIndirect())
            {
                value.SetIndirectIds(NextObjectNumber(), 0);
            }

            if (state.localEndpoint == null)
            {
                state.localEndpoint = new ElementList();
            }

            // An empty outer list gets one new section first, so the last-section lookup below
            // always has a list to append to.
            if (state.localEndpoint.GetCount() <= 0)
            {
                SessionHandler.CollectState<ArrayList, object>(state.localEndpoint, new ElementList(), 745, 652);
            }

            ElementList lastList = (ElementList)state.localEndpoint.GetItem(state.localEndpoint.GetCount() - 1);
            SessionHandler.CollectState<ArrayList, object>(lastList, value, 674, 711);

            return PdfObject.CreateReference(value.GetObjectNumber(), value.GetGeneration());
        }

        /// <summary>
        /// Returns one more than the highest object number found in any section's objects or in any
        /// stored free or compressed entry, so numbers that appear only in cross-reference data are
        /// not reused. With no sections the result is 1. For example, objects 1, 2 and 5 plus a
        /// free entry for 7 give 8.
        /// </summary>
        int NextObjectNumber()
        {
            int maxNumber = 0;

            if (state.localEndpoint == null || state.localEndpoint.GetCount() <= 0)
            {
                return maxNumber + 1;
            }

            for (int listIndex = state.localEndpoint.GetCount() - 1; listIndex >= 0; listIndex--)
            {
                if (state.localEndpoint.GetItem(listIndex) == null)
                {
                    continue;
                }

                ElementList objects = (ElementList)state.localEndpoint.GetItem(listIndex);

                for (int objectIndex = 0; objectIndex < objects.GetCount(); objectIndex++)
                {
                    PdfObject value = (PdfObject)objects.GetItem(objectIndex);

                    if (value.GetObjectNumber() > maxNumber)
                    {
                        maxNumber = value.GetObjectNumber();
                    }
                }
            }

            // Without entry lists, the maximum taken from the objects alone decides the result.
            if (state.peerEndpoint == null || state.peerEndpoint.GetCount() <= 0)
            {
                return maxNumber + 1;
            }

            for (int listIndex = 0; listIndex < state.peerEndpoint.GetCount(); listIndex++)
            {
                if (state.peerEndpoint.GetItem(listIndex) == null)
                {
                    continue;
                }

                ElementList entries = (ElementList)state.peerEndpoint.GetItem(listIndex);

                for (int entryIndex = 0; entryIndex < entries.GetCount(); entryIndex++)
                {
                    XRefEntry entry = (XRefEntry)entries.GetItem(entryIndex);

                    if (entry.ObjectNumber > maxNumber)
                    {
                        maxNumber = entry.ObjectNumber;
                    }
                }
            }

            return maxNumber + 1;
        }

        /// <summary>
        /// Parses a whole file and returns the populated document. Malformed structure raises
        /// ConnectionException with ErrorInvalidPdf, and the finally block logs closing either way.
        /// A revision's objects, free entries and trailer go into local lists and move into the
        /// document only when its %%EOF line is read, so content after the last %%EOF is not
        /// stored.
        /// </summary>
        public static PdfDocument ReadPdf(LineReader3 reader, INameWriter log)
        {
            PdfDocument document = null;
            log.LogInfo("Starting to read the PDF file.");

            try
            {
                document = new PdfDocument();
                log.LogDetail("Starting to read the PDF File Header.");
                string header = reader.ReadString();
                log.LogDetail(TransferPump.ReplaceText<string, string, string>("Read file header: ", header, ".", 'ñ', 'ú'));

                // The first line must begin with %PDF-; anything else is rejected before any
                // object is read.
                if (!TextHelper2.Matches<string, string>(header, "%PDF-", 887, 847))
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Unknown pdf format. Cannot find File Header");
                }

                // The text after the five-character prefix is read as a number and scaled by ten.
                // For example, %PDF-1.4 gives 1.4, which is stored as 14. Text that fails to parse
                // falls back to 0 and is then rejected by the range check.
                document.state.retryCount = (int)(ValueConverter.ParseDouble(EncodingHelper.SubstringFrom(header, 5), 0d) * 10d);

                // Only 10 to 17 are accepted, that is versions 1.0 through 1.7.
                if (document.state.retryCount < 10 || document.state.retryCount > 17)
                {
                    throw new ConnectionException(ErrorInvalidPdf, Asn1BitString.JoinValues<object, object, object>("Unsupported pdf version ", document.state.retryCount, ".", 633, 537));
                }

                log.LogInfo(Asn1BitString.JoinValues<object, object, object>("PDF version is ", document.state.retryCount, ".", 927, 1023));
                log.LogDetail("Starting to read the PDF Binary Comments.");
                // Byte value 37 is the percent sign, the same character WritePdf writes before
                // these bytes. When it is present, the rest of that line is kept so that it can be
                // written back unchanged.
                byte marker = reader.ReadValueByte();

                if (marker == 37)
                {
                    log.LogDetail("Find Binary Comments");
                    document.state.remote.SetBytes(reader.ReadRawBytes());
                }
                else
                {
                    log.LogDetail("Do not find Binary Comments, skip.");
                }

                log.LogDetail("Starting to read the indirect objects.");
                // These three locals describe the revision currently being read. The %%EOF branch
                // hands them to the document and replaces them with fresh ones.
                PdfObject trailer = null;
                ElementList objects = new ElementList();
                ElementList freeEntries = new ElementList();
                // PeekToken leaves the reader at the start of the token's line, so each branch
                // below reads that line again itself, either through ExpectKeyword or through
                // ParseObject.
                string token = PeekToken(reader);

                while (token != null)
                {
                    // A line that ends in obj opens an indirect object, and ParseObject consumes
                    // it starting from that header line.
                    if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(token, "obj", 424, 'Ƶ'))
                    {
                        SessionHandler.CollectState<ArrayList, object>(objects, PdfObject.ParseObject(reader, log), 47, 74);
                    }
                    else if (TextHelper2.Matches<string, string>(token, "xref", 176, 135))
                    {
                        log.LogDetail("Starting to read the Cross-Reference table.");
                        log.LogTrace(Asn1BitString.JoinValues<object, object, object>("Current file pointer is ", reader.GetPosition(), ".", 513, 609));
                        ExpectKeyword(ValueConverter.NormalizeString(reader.ReadString()), "xref");

                        // Reads subsections until the next non-empty line is trailer, startxref or
                        // %%EOF, or the input ends. Each header line holds a first object number
                        // and a count; for example, 0 6 covers objects 0 through 5.
                        do
                        {
                            string line = ValueConverter.NormalizeString(reader.ReadString());

                            if (line == null)
                            {
                                throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference table.");
                            }

                            log.LogTrace(TransferPump.ReplaceText<string, string, string>("Read xref line: ", line, ".", 'ϱ', 'Ϻ'));
                            string[] parts = EncodingHelper.SplitTextSimple(line, "\t\n\u000C\r \0", true);

                            if (parts == null || parts.Length != 2)
                            {
                                throw new ConnectionException(ErrorInvalidPdf, TransferPump.ReplaceText<string, string, string>("Invalid Cross-Reference subsection. Data is ", line, ".", 'Ā', 'ċ'));
                            }

                            int objectNumber = ValueConverter.ParseInt(parts[0], 0);
                            // An unparseable count falls back to 1, and an unparseable first
                            // number falls back to 0.
                            int count = ValueConverter.ParseInt(parts[1], 1);
                            log.LogDetail("Find subsection of xref. Starting to read it.");
                            log.LogTrace(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "Index is ", objectNumber, ", count is ", count, "." }, 696, '˻'));

                            for (int entryIndex = 0; entryIndex < count; entryIndex++)
                            {
                                line = ValueConverter.NormalizeString(reader.ReadString());

                                if (line == null)
                                {
                                    throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference entry.");
                                }

                                log.LogTrace(TransferPump.ReplaceText<string, string, string>("Read xref line: ", line, ".", '˟', '˔'));
                                parts = EncodingHelper.SplitTextSimple(line, "\t\n\u000C\r \0", true);

                                if (parts == null || parts.Length != 3)
                                {
                                    throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference entry.");
                                }

                                // Each entry line holds an offset, a generation and a keyword. The
                                // keyword n gives type 1 and anything else gives type 0. Only free
                                // entries are kept, because in-use objects are already collected
                                // by the sequential object parse.
                                XRefEntry entry = new XRefEntry(objectNumber, ValueConverter.ParseLong(parts[0], 0), ValueConverter.ParseInt(parts[1], 0), TextHelper2.Matches<string, string>(parts[2], "n", 772, 819) ? 1 : 0);
                                log.LogTrace(Asn1BitString.JoinValues<object, object, object>("xref entry: ", entry, ".", 99, 3));

                                if (entry.IsFree())
                                {
                                    log.LogDetail("Empty object found in Cross Reference table.");
                                    SessionHandler.CollectState<ArrayList, object>(freeEntries, entry, 718, 683);
                                }

                                // Entries in a subsection have consecutive numbers, so a header of
                                // 3 2 followed by two lines describes objects 3 and 4.
                                objectNumber++;
                            }

                            log.LogDetail("Finish read subsection of xref.");
                            token = PeekToken(reader);
                        }
                        while (token != null
                            && !TextHelper2.Matches<string, string>(token, "trailer", 278, 289)
                            && !TextHelper2.Matches<string, string>(token, "startxref", 261, 306)
                            && !TextHelper2.Matches<string, string>(token, "%%EOF", 49, 6));
                    }
                    else if (TextHelper2.Matches<string, string>(token, "trailer", 666, 685))
                    {
                        log.LogDetail("Starting to read the trailer object.");
                        ExpectKeyword(ValueConverter.NormalizeString(reader.ReadString()), "trailer");
                        // The dictionary after the keyword becomes this section's trailer. A later
                        // trailer in the same section replaces it.
                        trailer = PdfObject.ParseObject(reader, log);
                        log.LogDetail("Finish read trailer object.");
                    }
                    else if (TextHelper2.Matches<string, string>(token, "startxref", 565, 514))
                    {
                        ExpectKeyword(ValueConverter.NormalizeString(reader.ReadString()), "startxref");
                        // A missing or unparseable offset becomes -1.
                        int offset = ValueConverter.ParseInt(reader.ReadString(), -1);
                        log.LogDetail(Asn1BitString.JoinValues<object, object, object>("Find xref offset ", offset, ".", 96, 0));

                        // With no trailer dictionary before startxref, the file uses a
                        // cross-reference stream. The stream at the offset becomes the trailer,
                        // and its free and compressed entries go into this section's lists.
                        if (trailer == null)
                        {
                            trailer = ReadXRefStream(offset, objects, freeEntries, document.state.localEndpoint, reader, log);
                        }
                        else if (GetXRefType(trailer) == XRefTypeHybrid)
                        {
                            log.LogDetail("Find compatibility Cross-Reference Stream.");
                            offset = trailer.GetEntry("").GetInt();
                            log.LogDetail(Asn1BitString.JoinValues<object, object, object>("The Cross-Reference Stream offset is ", offset, ".", 104, 8));
                            PdfObject xrefStream = ReadXRefStream(offset, objects, freeEntries, document.state.localEndpoint, reader, log);
                            trailer.SetEntry("XRefStm", xrefStream);
                        }
                    }
                    else if (TextHelper2.Matches<string, string>(token, "%%EOF", 158, 169))
                    {
                        log.LogInfo("Find EOF in PDF.");
                        ExpectKeyword(ValueConverter.NormalizeString(reader.ReadString()), "%%EOF");

                        // A section cannot close without a trailer, whether it came from a trailer
                        // keyword or from a cross-reference stream.
                        if (trailer == null)
                        {
                            throw new ConnectionException(ErrorInvalidPdf, "Trailer is missing.");
                        }

                        // The three lists grow together here, one item each per revision; WritePdf
                        // and the section lookups rely on this.
                        SessionHandler.CollectState<ArrayList, object>(document.state.localEndpoint, objects, 863, 826);
                        SessionHandler.CollectState<ArrayList, object>(document.state.peerEndpoint, freeEntries, 221, 184);
                        SessionHandler.CollectState<ArrayList, object>(document.state.tracker, trailer, 75, 46);
                        // Fresh lists start the next revision, because the old ones are now owned
                        // by the document.
                        objects = new ElementList();
                        freeEntries = new ElementList();
                        trailer = null;
                        log.LogTrace("Add objects, free list and trailer to PDF.");
                    }
                    else
                    {
                        bool unknownToken = true;
                        // This catches object headers with trailing content on the same line. For
                        // example, in 12 0 obj<< the match is at 4, so the first 4 + 3 + 1 = 8
                        // characters, 12 0 obj, are kept and split into three parts whose last
                        // part is obj.
                        int position = ConnectionHandlerBase2.FindTextIndex<string, string>(token, " obj", 776, 864);

                        if (position >= 3)
                        {
                            token = EncodingHelper.Substring(token, 0, position + EncodeStream.GetStringLength<string>("obj", 415, 424) + 1);
                            string[] parts = EncodingHelper.SplitTextSimple(token, " ", true);

                            if (parts != null && parts.Length == 3 && TextHelper2.Matches<string, string>("obj", parts[2], 268, 315))
                            {
                                SessionHandler.CollectState<ArrayList, object>(objects, PdfObject.ParseObject(reader, log), 113, 20);
                                unknownToken = false;
                            }
                        }

                        if (unknownToken)
                        {
                            // Reading the line here consumes it; without this read, PeekToken
                            // would return the same line forever.
                            log.LogDetail(TransferPump.ReplaceText<string, string, string>("Found unknown token: ", reader.ReadString(), ".", 'å', 'î'));
                        }
                    }

                    token = PeekToken(reader);
                }

                // A usable file needs at least one closed section, which adds to all three lists
                // at once.
                if (!(document.state.localEndpoint.GetCount() > 0 && document.state.tracker.GetCount() > 0 && document.state.peerEndpoint.GetCount() > 0))
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Incomplete PDF file.");
                }

                log.LogDetail("Starting to find the root object.");
                // The newest revision's trailer decides the root, matching the newest-first order
                // of FindObject.
                trailer = (PdfObject)document.state.tracker.GetItem(document.state.tracker.GetCount() - 1);
                PdfObject rootReference;

                // When a cross-reference stream acts as the trailer, Root is read from its stream
                // dictionary instead of from a plain dictionary.
                if (GetXRefType(trailer) == XRefTypeStream)
                {
                    rootReference = trailer.GetStreamEntry("Root");
                }
                else
                {
                    rootReference = trailer.GetEntry("Root");
                }

                if (rootReference == null)
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Root is required in trailer.");
                }

                log.LogDetail(string.Concat(new object[] { "Find root id ", rootReference.GetRefObjectNumber(), " ", rootReference.GetRefGeneration(), " R." }));
                // The Root reference is resolved across all sections, with newer revisions first.
                document.state.q = document.FindObject(rootReference.GetRefObjectNumber(), rootReference.GetRefGeneration());

                if (document.state.q == null)
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Cannot find root object.");
                }

                log.LogDetail("Find root object.");
                log.LogTrace("Root: " + document.state.q.ToString() + ".");
                // Trimming runs last because a Length entry may be an indirect reference to an
                // object in any section, which can only be resolved after all sections are stored.
                TrimStreams(document, log);
            }
            finally
            {
                log.LogDetail("File is closed.");
            }

            log.LogInfo("Finished reading the PDF file.");

            return document;
        }

        /// <summary>
        /// Writes the header, the optional binary comment line and then each section in order. A
        /// section consists of its objects, its rebuilt cross-reference data (a text table, a
        /// stream or both), its trailer, startxref and %%EOF. Offsets come from the writer's byte
        /// count, so the writer must count from the start of the file.
        /// </summary>
        public static void WritePdf(PdfDocument document, OutputWriter2 writer, INameWriter log)
        {
            log.LogInfo("Starting to write the PDF file.");
            log.LogDetail("Starting write PDF File Header.");
            log.LogInfo(Asn1BitString.JoinValues<object, object, object>("PDF version is ", document.state.retryCount, ".", 440, 472));
            writer.WriteString("%PDF-");
            // The version is split back into digits, for example 17 becomes 1.7.
            writer.WriteInt(document.state.retryCount / 10).WriteString(".").WriteInt(document.state.retryCount % 10).WriteNewLine();

            if (document.state.remote != null && document.state.remote.Length() > 0)
            {
                log.LogDetail("Starting write PDF Binary Comments.");
                writer.WriteString("%");
                writer.WriteBytes(document.state.remote.ToArray()).WriteNewLine();
            }

            // The sections are walked by object-list count, while the trailer and entry lists are
            // indexed with the same number, so all three must have matching lengths.
            if (document.state.localEndpoint == null)
            {
                throw new ConnectionException(ErrorInternal, "Object lists is null. Should not happen.");
            }

            // Zero marks the first section, which gets no Prev entry. Each later section points
            // back to the previous section's startxref value.
            long previousOffset = 0L;

            for (int section = 0; section < document.state.localEndpoint.GetCount(); section++)
            {
                PdfObject trailer = (PdfObject)document.state.tracker.GetItem(section);
                int xrefType = GetXRefType(trailer);
                log.LogDetail(TransferPump.ReplaceText<string, string, string>("Cross-Reference Type: ", ValueConverter.GetModeName(xrefType), ".", '\u0011', '\u001A'));

                if (xrefType == XRefTypeNone)
                {
                    throw new ConnectionException(ErrorInternal, "Unknown Cross-Reference type.");
                }

                PdfObject xrefStream = null;

                // A stream-type trailer is itself the cross-reference stream. A hybrid trailer
                // carries the stream in an entry, so that entry must hold a stream object.
                if (xrefType == XRefTypeStream)
                {
                    xrefStream = trailer;
                }
                else if (xrefType == XRefTypeHybrid)
                {
                    xrefStream = trailer.GetEntry("");
                }

                if (xrefStream == null && (xrefType == XRefTypeStream || xrefType == XRefTypeHybrid))
                {
                    throw new ConnectionException(ErrorInternal, "Cross-Reference Stream object must not be null.");
                }

                ElementList objects = (ElementList)document.state.localEndpoint.GetItem(section);
                log.LogDetail("Starting write indirect objects.");
                ElementList entries = new ElementList();

                // Every object is recorded with the byte offset at which its write begins, as an
                // in-use entry of type 1.
                for (int objectIndex = 0; objectIndex < objects.GetCount(); objectIndex++)
                {
                    if (objects.GetItem(objectIndex) == null)
                    {
                        continue;
                    }

                    PdfObject value = (PdfObject)objects.GetItem(objectIndex);

                    if (!value.IsIndirect())
                    {
                        throw new ConnectionException(ErrorInternal, "Object is not indirect object.");
                    }

                    // The cross-reference stream is skipped here because it is written after its
                    // own data has been rebuilt below.
                    if (ReferenceEquals(value, xrefStream))
                    {
                        log.LogDetail("Skip Cross-Reference Stream object.");
                    }
                    else
                    {
                        SessionHandler.CollectState<ArrayList, object>(entries, new XRefEntry(value.GetObjectNumber(), writer.GetBytesWritten(), value.GetGeneration(), 1), 951, 978);
                        PdfObject.WriteObject(value, writer, log);
                    }
                }

                log.LogDetail("Finished writing the indirect objects.");
                log.LogDetail("Starting to write the Cross-Reference table.");
                long xrefOffset = writer.GetBytesWritten();
                // Field widths default to 1, 2 and 1 bytes and are replaced by the stream's W
                // array when that array is present, has at least three items and reads cleanly. An
                // offset width of 2 limits offsets to 65535.
                int typeWidth = 1;
                int offsetWidth = 2;
                int generationWidth = 1;

                if (xrefStream != null)
                {
                    PdfObject widths = xrefStream.GetStreamEntry("W");

                    if (widths != null && widths.GetObjectType() == ObjectTypeArray && widths.GetArrayLength() >= 3)
                    {
                        try
                        {
                            typeWidth = widths.GetArrayItem(0).GetInt();
                            offsetWidth = widths.GetArrayItem(1).GetInt();
                            generationWidth = widths.GetArrayItem(2).GetInt();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The rebuilt data is stored through SetCompressedData, and the old Filter and
                    // DecodeParms entries are removed so they are not written with it.
                    xrefStream.RemoveStreamEntry("Filter");
                    xrefStream.RemoveStreamEntry("DecodeParms");
                }
                else
                {
                    writer.WriteString("xref").WriteNewLine();
                }

                // Collects either binary rows for the stream or text lines for a table, depending
                // on whether a stream is in use.
                ByteBuffer5 data = new ByteBuffer5();
                int size = 0;
                SortEntries(entries);
                log.LogTrace(Asn1BitString.JoinValues<object, object, object>("Sort xref list. Count is ", entries.GetCount(), ".", 996, 900));
                // A section without an entry list is treated as having no free entries.
                ElementList freeEntries = (ElementList)document.state.peerEndpoint.GetItem(section);

                if (freeEntries == null)
                {
                    freeEntries = new ElementList();
                }

                SortEntries(freeEntries);
                log.LogTrace(Asn1BitString.JoinValues<object, object, object>("Sort free list. Count is ", freeEntries.GetCount(), ".", 66, 34));
                ElementList subsections = new ElementList();

                // With nothing to list, a single entry for object 0 is written, and the section's
                // size is 1.
                if (entries.GetCount() <= 0 && freeEntries.GetCount() <= 0)
                {
                    log.LogTrace("Empty xref and free lists.");

                    if (xrefStream != null)
                    {
                        SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(0), 422, 451);
                        SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(1), 494, 395);
                        data.Append(new XRefEntry(0, 0L, 0, 0).ToBytes(typeWidth, offsetWidth, generationWidth));
                    }
                    else
                    {
                        writer.WriteString("0 1").WriteNewLine();
                        writer.WriteString(new XRefEntry(0, 0L, 65535, 0).ToRecordLine());
                    }

                    size = 1;
                }
                else
                {
                    // Merges the sorted in-use and free lists, walking the object numbers upward
                    // from 0 and grouping consecutive numbers into subsections. For example,
                    // in-use entries 1, 2 and 4 produce an entry for object 0, then 1 and 2, so
                    // the first run is 0 3. Number 3 is missing and closes that run, then 4 starts
                    // a new run, 4 1. The size is then 4 + 1 = 5.
                    int nextEntry = 0;
                    int nextFree = 0;
                    int firstNumber = 0;
                    int runLength = 0;
                    int objectNumber = 0;

                    while (nextEntry < entries.GetCount() || nextFree < freeEntries.GetCount())
                    {
                        XRefEntry current = null;

                        if (nextFree < freeEntries.GetCount())
                        {
                            XRefEntry freeEntry = (XRefEntry)freeEntries.GetItem(nextFree);

                            // A free entry takes precedence over an in-use entry with the same
                            // number.
                            if (freeEntry.ObjectNumber == objectNumber)
                            {
                                current = freeEntry;
                                nextFree++;

                                // Each free entry's offset is set to the number of the next entry
                                // in the free list, so the written free entries form a chain.
                                if (current.IsFree() && nextFree < freeEntries.GetCount())
                                {
                                    current.Offset = ((XRefEntry)freeEntries.GetItem(nextFree)).ObjectNumber;
                                }
                            }
                        }

                        if (current == null && nextEntry < entries.GetCount())
                        {
                            if (((XRefEntry)entries.GetItem(nextEntry)).ObjectNumber == objectNumber)
                            {
                                current = (XRefEntry)entries.GetItem(nextEntry++);
                            }
                        }

                        // Object 0 is always listed. When neither list has it, a free entry is
                        // made with generation 65535 for tables or 0 for streams.
                        if (current == null && objectNumber == 0)
                        {
                            current = new XRefEntry(0, 0L, xrefType == XRefTypeStream ? 0 : 65535, 0);
                        }

                        // A missing number ends the current run. A table writes its header and
                        // buffered lines at once, while a stream only records the first-number and
                        // count pair for its Index array.
                        if (current == null)
                        {
                            if (runLength > 0)
                            {
                                if (xrefStream != null)
                                {
                                    SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(firstNumber), 127, 26);
                                    SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(runLength), 849, 820);
                                }
                                else
                                {
                                    writer.WriteInt(firstNumber).WriteSpace().WriteInt(runLength).WriteNewLine();
                                    writer.WriteString(data.ToText());
                                    data.ResetCapacity();
                                }
                            }

                            // The next run can start no earlier than the number after the gap. It
                            // is moved again if more numbers are missing.
                            firstNumber = objectNumber + 1;
                            runLength = 0;
                        }
                        else
                        {
                            if (xrefStream != null)
                            {
                                data.Append(current.ToBytes(typeWidth, offsetWidth, generationWidth));
                            }
                            else
                            {
                                data.AppendText(current.ToRecordLine());
                            }

                            runLength++;
                        }

                        objectNumber++;
                    }

                    // The last run is still open when the loop ends, so it is flushed here in the
                    // same way.
                    if (runLength > 0)
                    {
                        if (xrefStream != null)
                        {
                            SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(firstNumber), 150, 243);
                            SessionHandler.CollectState<ArrayList, object>(subsections, PdfObject.CreateNumeric(runLength), 155, 254);
                        }
                        else
                        {
                            writer.WriteInt(firstNumber).WriteSpace().WriteInt(runLength).WriteNewLine();
                            writer.WriteString(data.ToText());
                        }
                    }

                    // The size is one past the highest number listed, because the final run ends
                    // the numbering.
                    size = firstNumber + runLength;
                }

                log.LogDetail("Finish writing subsection of xref.");

                if (xrefStream != null)
                {
                    log.LogDetail("Starting to write Cross-Reference object.");
                    // The stream receives the binary rows and fresh W, Prev, Index and Size
                    // entries before it is written after the section's objects.
                    xrefStream.SetCompressedData(data.ToArray());
                    ElementList widthValues = new ElementList();
                    SessionHandler.CollectState<ArrayList, object>(widthValues, PdfObject.CreateNumeric(typeWidth), 455, 418);
                    SessionHandler.CollectState<ArrayList, object>(widthValues, PdfObject.CreateNumeric(offsetWidth), 434, 471);
                    SessionHandler.CollectState<ArrayList, object>(widthValues, PdfObject.CreateNumeric(generationWidth), 429, 456);
                    xrefStream.SetStreamEntry("W", PdfObject.CreateArray(widthValues));

                    if (previousOffset != 0L)
                    {
                        xrefStream.SetStreamEntry("Prev", PdfObject.CreateNumeric((int)previousOffset));
                    }

                    xrefStream.SetStreamEntry("Index", PdfObject.CreateArray(subsections));
                    xrefStream.SetStreamEntry("Size", PdfObject.CreateNumeric(size + 1));
                    PdfObject.WriteObject(xrefStream, writer, log);
                    log.LogDetail("Finish writing Cross-Reference object.");
                }

                // In the hybrid case, the stream's start offset goes into the trailer's XRefStm
                // entry. A text table with an empty subsection follows it, and startxref points at
                // that table instead.
                if (xrefType == XRefTypeHybrid)
                {
                    trailer.SetEntry("XRefStm", PdfObject.CreateNumeric((int)xrefOffset));
                    xrefOffset = writer.GetBytesWritten();
                    writer.WriteString("xref").WriteNewLine().WriteString("0 0").WriteNewLine();
                }

                // Only table and hybrid layouts write a trailer dictionary, because a stream-type
                // section uses the stream itself as its trailer.
                if (xrefType == XRefTypeTable || xrefType == XRefTypeHybrid)
                {
                    log.LogDetail("Starting to write trailer object.");
                    writer.WriteString("trailer").WriteNewLine();

                    if (previousOffset != 0L)
                    {
                        trailer.SetEntry("Prev", PdfObject.CreateNumeric((int)previousOffset));
                    }

                    trailer.SetEntry("Size", PdfObject.CreateNumeric(size));
                    PdfObject.WriteObject(trailer, writer, log);
                    log.LogDetail("Finish writing trailer object.");
                }

                writer.WriteNewLine();
                log.LogDetail(Asn1BitString.JoinValues<object, object, object>("Starting to write xref offset ", xrefOffset, ".", 702, 734));
                writer.WriteString("startxref").WriteNewLine();
                writer.WriteLong(xrefOffset).WriteNewLine();
                // This section's xref offset becomes the Prev value of the next section.
                previousOffset = xrefOffset;
                log.LogInfo("Writing EOF footer.");
                writer.WriteString("%%EOF").WriteNewLine();
            }

            log.LogInfo("Finished writing the PDF template.");
        }

        /// <summary>
        /// Reads the cross-reference stream at offset and returns the matching object from the
        /// current or an earlier section. Its free and compressed entries are added to freeEntries,
        /// and the reader's position is restored afterwards. The object parsed at the offset is
        /// only used to learn its number and generation. The instance that is returned is the one
        /// already held in an object list.
        /// </summary>
        static PdfObject ReadXRefStream(long offset, ElementList objects, ElementList freeEntries, ElementList objectLists, LineReader3 reader, INameWriter log)
        {
            PdfObject xrefStream = null;
            log.LogDetail("Finding Cross-Reference Stream.");
            long savedPosition = reader.GetPosition();

            try
            {
                reader.SeekTo(offset);
                xrefStream = PdfObject.ParseObject(reader, log);

                if (GetXRefType(xrefStream) != XRefTypeStream)
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference Stream.");
                }

                int streamNumber = xrefStream.GetObjectNumber();
                int streamGeneration = xrefStream.GetGeneration();
                // Looking the stream up by number returns the instance the sequential parse
                // already stored in this section. If that instance is found in an older section,
                // it is moved into the current section's list.
                xrefStream = FindInList(objects, streamNumber, streamGeneration);

                if (GetXRefType(xrefStream) != XRefTypeStream)
                {
                    for (int listIndex = objectLists.GetCount() - 1; listIndex >= 0; listIndex--)
                    {
                        ElementList list = (ElementList)objectLists.GetItem(listIndex);

                        if (list == null)
                        {
                            continue;
                        }

                        xrefStream = FindInList(list, streamNumber, streamGeneration);

                        if (GetXRefType(xrefStream) == XRefTypeStream)
                        {
                            AlgorithmSequence.RemoveItem<object, ArrayList>(list, xrefStream, 'ˍ', '˯');
                            SessionHandler.CollectState<ArrayList, object>(objects, xrefStream, 195, 166);
                            break;
                        }
                    }
                }

                if (GetXRefType(xrefStream) != XRefTypeStream)
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference Stream.");
                }

                log.LogDetail("Found Cross-Reference Stream.");
                log.LogTrace(TransferPump.ReplaceText<string, string, string>("Cross-Reference Stream: ", EdiHelpers.FormatAsString<object>(xrefStream, '˶', 688), ".", '"', ')'));
                int typeWidth = 1;
                int offsetWidth = 2;
                int generationWidth = 1;
                PdfObject widths = xrefStream.GetStreamEntry("W");

                if (widths != null && widths.GetObjectType() == ObjectTypeArray && widths.GetArrayLength() >= 3)
                {
                    try
                    {
                        typeWidth = widths.GetArrayItem(0).GetInt();
                        offsetWidth = widths.GetArrayItem(1).GetInt();
                        generationWidth = widths.GetArrayItem(2).GetInt();
                    }
                    catch (Exception)
                    {
                    }
                }

                log.LogTrace(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "Stream xref fields lengths: ", typeWidth, ", ", offsetWidth, ", ", generationWidth, "." }, 943, 'Ϭ'));

                // Negative widths, or widths that add up to zero, make the rows unreadable and are
                // rejected.
                if (typeWidth < 0 || offsetWidth < 0 || generationWidth < 0 || typeWidth + offsetWidth + generationWidth <= 0)
                {
                    throw new ConnectionException(ErrorInvalidPdf, "Invalid Cross-Reference Stream field widths.");
                }

                int entryWidth = typeWidth + offsetWidth + generationWidth;
                log.LogDetail("Starting parse stream xref.");
                PdfObject index = xrefStream.GetStreamEntry("Index");

                // An Index that is not an array with an even number of items is ignored, and
                // numbering then starts at 0 and counts up.
                if (index != null && !(index.GetObjectType() == ObjectTypeArray && index.GetArrayLength() % 2 == 0))
                {
                    index = null;
                    log.LogInfo("Skip incorrect Index array of Stream xref.");
                }

                int objectNumber = 0;
                int rangeEnd = 0;
                int indexPosition = 0;
                byte[] data = xrefStream.GetDecodedData();
                int dataPosition = 0;

                while (dataPosition < data.Length)
                {
                    // Trailing bytes too short for a full row end the parse rather than being read
                    // past the data.
                    if (data.Length - dataPosition < entryWidth)
                    {
                        log.LogInfo("Skip incomplete entry at end of Stream xref.");
                        break;
                    }

                    // Index holds pairs of first number and count. For example, [0 3 10 2] numbers
                    // the rows 0, 1, 2, 10 and 11. Rows beyond the last pair are skipped.
                    if (index != null && objectNumber >= rangeEnd)
                    {
                        if (indexPosition + 1 >= index.GetArrayLength())
                        {
                            log.LogInfo("Skip Stream xref data beyond Index array.");
                            break;
                        }

                        objectNumber = index.GetArrayItem(indexPosition++).GetInt();
                        rangeEnd = objectNumber + index.GetArrayItem(indexPosition++).GetInt();
                    }

                    int entryType = 0;

                    // The type field is read only when it has a width; otherwise the type stays 0.
                    if (typeWidth > 0)
                    {
                        entryType = EncodingHelper.ReadBigEndianRange(data, dataPosition, typeWidth);
                        dataPosition += typeWidth;
                    }

                    // Fields are read as big-endian numbers. With widths 1 2 1, the bytes 01 00 0F
                    // 00 give type 1, second field 15 and third field 0.
                    int secondField = EncodingHelper.ReadBigEndianRange(data, dataPosition, offsetWidth);
                    dataPosition += offsetWidth;
                    int thirdField = EncodingHelper.ReadBigEndianRange(data, dataPosition, generationWidth);
                    dataPosition += generationWidth;
                    XRefEntry entry = new XRefEntry(objectNumber, secondField, thirdField, entryType);
                    log.LogTrace(Asn1BitString.JoinValues<object, object, object>("xref entry: ", entry, ".", 680, 712));

                    if (entry.IsFree())
                    {
                        log.LogDetail("Empty object found in Cross Reference table.");
                        SessionHandler.CollectState<ArrayList, object>(freeEntries, entry, 693, 720);
                    }
                    else if (entry.IsCompressed())
                    {
                        PdfObject container = FindInList(objects, (int)entry.Offset, 0);

                        if (container == null)
                        {
                            for (int listIndex = objectLists.GetCount() - 1; listIndex >= 0; listIndex--)
                            {
                                ElementList list = (ElementList)objectLists.GetItem(listIndex);

                                if (list == null)
                                {
                                    continue;
                                }

                                container = FindInList(list, (int)entry.Offset, 0);

                                if (container != null)
                                {
                                    AlgorithmSequence.RemoveItem<object, ArrayList>(list, container, '\u0096', '´');
                                    SessionHandler.CollectState<ArrayList, object>(objects, container, 577, 548);
                                    break;
                                }
                            }
                        }

                        log.LogDetail("Compressed object found in Cross Reference table.");
                        SessionHandler.CollectState<ArrayList, object>(freeEntries, entry, 137, 236);
                    }

                    objectNumber++;
                }
            }
            finally
            {
                // The position is restored even when parsing fails, so the caller's token scan
                // resumes where it was.
                reader.SeekTo(savedPosition);
            }

            return xrefStream;
        }

        /// <summary>
        /// Orders entries by ascending object number with an in-place bubble sort. Lists that are
        /// null or hold fewer than two entries are left as they are.
        /// </summary>
        static void SortEntries(ElementList entries)
        {
            if (entries == null || entries.GetCount() < 2)
            {
                return;
            }

            for (int pass = 0; pass < entries.GetCount(); pass++)
            {
                for (int position = 0; position < entries.GetCount() - pass - 1; position++)
                {
                    XRefEntry first = (XRefEntry)entries.GetItem(position);
                    XRefEntry second = (XRefEntry)entries.GetItem(position + 1);

                    if (first.ObjectNumber > second.ObjectNumber)
                    {
                        entries.InsertBefore(first, position + 1);
                        entries.InsertBefore(second, position);
                    }
                }
            }
        }

        /// <summary>
        /// A dictionary trailer is classified as hybrid or table depending on the key tested below.
        /// A stream whose Type is XRef, compared without case, is a cross-reference stream. Null
        /// and all other objects are classified as none.
        /// </summary>
        static int GetXRefType(PdfObject trailer)
        {
            if (trailer != null)
            {
                if (trailer.GetObjectType() == ObjectTypeDictionary)
                {
                    return trailer.ContainsKey("") ? XRefTypeHybrid : XRefTypeTable;
                }

                if (trailer.GetObjectType() == ObjectTypeStream && EncodingHelper.EqualsIgnoreCaseText(trailer.GetStreamEntry("Type").GetStringValue(), "XRef"))
                {
                    return XRefTypeStream;
                }
            }

            return XRefTypeNone;
        }

        /// <summary>
        /// Skips empty lines and returns the next non-empty line, or null at the end of input. The
        /// reader is moved back to that line's start, so the caller reads it again.
        /// </summary>
        static string PeekToken(LineReader3 reader)
        {
            while (true)
            {
                long position = reader.GetPosition();
                string line = ValueConverter.NormalizeString(reader.ReadString());

                if (line == null)
                {
                    return null;
                }

                if (EncodeStream.GetStringLength<string>(line, 729, 750) > 0)
                {
                    reader.SeekTo(position);
                    return line;
                }
            }
        }

        /// <summary>
        /// Throws ErrorInvalidPdf when actual is null or does not match expected. An empty expected
        /// value disables the check.
        /// </summary>
        static void ExpectKeyword(string actual, string expected)
        {
            if (EncodingHelper.IsNullOrEmpty(expected))
            {
                return;
            }

            if (actual == null || !TextHelper2.Matches<string, string>(expected, actual, 794, 813))
            {
                throw new ConnectionException(ErrorInvalidPdf, MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Expect keyword is ", expected, " but is ", actual, "." }, 765, 706));
            }
        }

        /// <summary>
        /// Returns the first indirect object in one list with the given number and generation.
        /// Returns null for a null or empty list, for numbers below 1 and for negative generations,
        /// so object 0 is never found.
        /// </summary>
        static PdfObject FindInList(ElementList objects, int objectNumber, int generation)
        {
            if (objects == null || objects.GetCount() <= 0)
            {
                return null;
            }

            if (objectNumber <= 0 || generation < 0)
            {
                return null;
            }

            for (int position = 0; position < objects.GetCount(); position++)
            {
                PdfObject value = (PdfObject)objects.GetItem(position);

                if (value.IsIndirect() && value.GetObjectNumber() == objectNumber && value.GetGeneration() == generation)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Cuts every stream that has a Length entry to that length. Length is resolved first,
        /// because it may be a reference to another object.
        /// </summary>
        static void TrimStreams(PdfDocument document, INameWriter log)
        {
            for (int listIndex = 0; listIndex < document.state.localEndpoint.GetCount(); listIndex++)
            {
                ElementList objects = (ElementList)document.state.localEndpoint.GetItem(listIndex);

                for (int position = 0; position < objects.GetCount(); position++)
                {
                    if (objects.GetItem(position) == null)
                    {
                        continue;
                    }

                    PdfObject value = (PdfObject)objects.GetItem(position);

                    if (value.GetObjectType() == ObjectTypeStream && value.HasStreamEntry("Length"))
                    {
                        long length = document.ResolveObject(value.GetStreamEntry("Length")).GetLong();
                        value.TrimStream(length);
                    }
                }
            }
        }

        /// <summary>
        /// A new document starts at version 17, written as 1.7, with empty section lists and no
        /// root object.
        /// </summary>
        public PdfDocument()
        {
            state = new MelmeTro.PortOps.DeleteTransactionLogs.ExecState();
            state.retryCount = 17;
            state.remote = new ByteBuffer5();
            state.localEndpoint = new ElementList();
            state.peerEndpoint = new ElementList();
            state.tracker = new ElementList();
            state.q = null;
        }
    }
}
