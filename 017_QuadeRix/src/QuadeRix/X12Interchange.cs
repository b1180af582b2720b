/*
 * Builds, inspects and splits X12 interchanges held as an XML-like text tree, and creates TA1 and
 * 997/999 acknowledgment fragments. Outgoing text goes through WrapTransactions, which puts
 * partner settings into ISA and GS meta blocks and derives GS01 from the transaction sets through
 * the shared code table. Incoming interchanges are read through a SolviTiaion4 that the methods
 * move with SetTarget before each GetRemark or row read, so each call leaves that cursor on the
 * last path it visited. ValidateInterchangeHeader and ValidateSenderReceiver check parsed control
 * tables against the settings, and WriteTransactionSets cuts a multi-set interchange into one
 * message per transaction. The two static lookup tables are filled on first use and then shared by
 * every caller.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>X12 interchange helpers: envelopes, splitting, validation and acknowledgments.</summary>
	internal sealed class X12Interchange
	{
        /// <summary>
        /// Two-space value that GetFunctionalIdentifierCode returns as GS01 when no transaction set
        /// meta is found, so GS01 still receives a value in that case.
        /// </summary>
        public const string Spacer = "  ";

        /// <summary>
        /// Maps a transaction set ID such as "850" to its two-letter functional identifier code
        /// ("PO"). It stays empty until EnsureTransactionSetCodes fills it on the first
        /// LookupTransactionSetCode call, and it is shared by all callers after that.
        /// </summary>
        public static TypedTable<string, string> TransactionSetCodes = new TypedTable<string, string>();
        /// <summary>
        /// Maps three-digit TA1 note codes such as "014" to their text. EnsureInterchangeErrorCodes
        /// fills it before GetTa1Errors or ValidateInterchangeHeader reads it.
        /// </summary>
        public static TypedTable<string, string> InterchangeErrorCodes = new TypedTable<string, string>();

        /// <summary>Wraps a bare transaction set or TA1 segment in the interchange envelope.</summary>
        public static string WrapTransactions(X12Settings settings, string input)
        {
            // Trimming comes first because the tag checks below test the very start and end of the
            // text, and surrounding whitespace would make a bare transaction set fall through
            // unchanged.
            input = FileUtils.TrimOrEmpty(input);

            // A bare transaction set, opening with "<TransactionSet>" and closing with
            // "</TransactionSet>", gets both envelopes. A bare TA1 segment gets only the
            // interchange envelope. Anything else is returned trimmed but otherwise unchanged.
            if (TextHelper2.Matches<string, string>(input, "<TransactionSet>", 809, 785) &&
                MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(input, "</TransactionSet>", 226, '\u00FF'))
            {
                // The group is wrapped first because BuildFunctionalGroupMeta must see only the
                // bare transaction sets to derive GS01. Each part is joined with ValueSeparator,
                // so every element starts on its own line.
                input = string.Concat(new string[] {
                    "<FunctionalGroup>", FileUtils.ValueSeparator,
                    BuildFunctionalGroupMeta(settings, input), FileUtils.ValueSeparator,
                    input, FileUtils.ValueSeparator,
                    "</FunctionalGroup>" });

                // The interchange envelope then goes around the whole group, with the ISA meta
                // block before it. The resulting nesting is Interchange > Meta, FunctionalGroup >
                // Meta, TransactionSet.
                input = string.Concat(new string[] {
                    "<Interchange xmlns=\"http://www.edi-connector.example\">", FileUtils.ValueSeparator,
                    BuildInterchangeMeta(settings), FileUtils.ValueSeparator,
                    input, FileUtils.ValueSeparator,
                    "</Interchange>" });
            }
            else if (TextHelper2.Matches<string, string>(input, "<TA1 type=\"Segment\">", 408, 416) &&
                MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(input, "</TA1>", 1000, '\u03F5'))
            {
                // A TA1 has no functional group, so it sits directly after the ISA meta block
                // inside the interchange.
                input = string.Concat(new string[] {
                    "<Interchange xmlns=\"http://www.edi-connector.example\">", FileUtils.ValueSeparator,
                    BuildInterchangeMeta(settings), FileUtils.ValueSeparator,
                    input, FileUtils.ValueSeparator,
                    "</Interchange>" });
            }

            return input;
        }

        /// <summary>Returns the interchange (ISA) meta entries.</summary>
        public static TypedTable<string, string> ReadInterchangeMeta(SolviTiaion4 input)
        {
            // For interchanges built by BuildInterchangeMeta, the keys are ISA01 to ISA16 with
            // their values, which is the table ValidateInterchangeHeader expects. An empty table
            // comes back when the path is missing.
            return ReadMetaEntries(input, "/Interchange/Meta/");
        }

        /// <summary>Returns the functional group (GS) meta entries.</summary>
        public static TypedTable<string, string> ReadFunctionalGroupMeta(SolviTiaion4 input)
        {
            // The table feeds HasFaGroupCode (GS01) and ValidateSenderReceiver (GS02, GS03). It is
            // empty if the group has no meta block.
            return ReadMetaEntries(input, "/Interchange/FunctionalGroup/Meta/");
        }

        /// <summary>Checks whether the interchange holds a TA101 element.</summary>
        public static bool HasTa101(SolviTiaion4 input)
        {
            // Only the presence of TA101 is tested here; GetTa1Errors is the method that reads the
            // TA1 values.
            return input.PathExists("/Interchange/TA1/TA101");
        }

        /// <summary>Checks whether the functional group code (GS01) is FA.</summary>
        public static bool HasFaGroupCode(SolviTiaion4 input)
        {
            TypedTable<string, string> entries = ReadFunctionalGroupMeta(input);
            string groupCode = entries.Get("GS01");
            // Both 997 and 999 map to "FA" in the code table, so this test covers either
            // acknowledgment kind when GS01 was derived through GetFunctionalIdentifierCode.
            return TextHelper2.Matches<string, string>("FA", groupCode, 799, 808);
        }

        /// <summary>Returns TA101, TA104 and TA105 with its description.</summary>
        public static TypedList<string> GetTa1Errors(SolviTiaion4 input)
        {
            // The list grows in a fixed order: TA101, TA104, TA105, then the TA105 description. A
            // missing element stops the walk and returns what was collected, so callers must check
            // the count rather than assume four entries. For example, an interchange with TA101
            // and TA104 but no TA105 yields two entries.
            TypedList<string> result = new TypedList<string>();
            string selector = "/Interchange";

            // Without an interchange root, an empty list comes back.
            if (!input.PathExists(selector))
                return result;

            string path = selector + "/TA1/[1]";
            if (!input.PathExists(path))
                return result;

            // SetTarget moves the reader's cursor and GetRemark reads at that cursor, so every
            // read here is preceded by its own SetTarget.
            input.SetTarget(path);
            result.Add(input.GetRemark());

            path = selector + "/TA1/[4]";
            if (!input.PathExists(path))
                return result;

            input.SetTarget(path);
            result.Add(input.GetRemark());

            path = selector + "/TA1/[5]";
            if (!input.PathExists(path))
                return result;

            input.SetTarget(path);
            // The description table is filled only when a TA105 is present, right before it is
            // needed.
            EnsureInterchangeErrorCodes();

            result.Add(input.GetRemark());
            // The TA105 code is read twice from the same cursor: once as the raw note code and
            // once as the key into InterchangeErrorCodes. For example, "006" adds "Invalid
            // Interchange Sender ID".
            result.Add(InterchangeErrorCodes.Get(input.GetRemark()));

            return result;
        }

        /// <summary>Reads the 997 result: AK102, AK901 and the note of AK905.</summary>
        public static TypedList<string> GetFunctionalGroupErrors(SolviTiaion4 input)
        {
            // The result layout is AK102 of the first set, the AK901 status, the note code and its
            // text; early returns leave a shorter list. Worked case: a 997 whose first set has
            // AK102 "1234" and AK901 "A" gives ["1234", "A", "0", "Success"].
            TypedList<string> ms = new TypedList<string>();
            string selectorBase = "/Interchange/FunctionalGroup/TransactionSet";
            string selector = selectorBase + "[1]/";
            // subIndex makes AK102 be read only from the first child row of the first transaction
            // set. After that, only AK9 is read.
            int subIndex = 0;
            // Status starts at "A" so both loops run for the first set. If the interchange has no
            // TransactionSet[1] at all, nothing is read and the list becomes ["A", "0", "Success"]
            // with no AK102 entry.
            string status = "A";
            string cp0 = null;
            // This is the next positional index to visit, because the first set is addressed as
            // [1] before the loop.
            int index = 2;

            // The walk visits TransactionSet[1], [2], and so on. It stops at the first missing set
            // or at the first AK901 that is not "A", so the reported status belongs to the first
            // set that was not fully accepted.
            while (input.PathExists(selector) && TextHelper2.Matches<string, string>(status, "A", 466, 485))
            {
                input.SetTarget(selector);

                // Each row under a transaction set is one acknowledgment element, and its name
                // forms the next path level in cp0.
                int segmentCount = input.GetRowCount();
                for (int item = 0; item < segmentCount && TextHelper2.Matches<string, string>(status, "A", 126, 73); ++item)
                {
                    string name = input.GetRowKey(item);
                    // cp0 keeps the path of the last element visited. After the loops it points to
                    // the element whose AK9 ended the walk, which is where AK905 is looked up.
                    cp0 = selector + name;

                    string path;
                    if (0 == subIndex)
                    {
                        path = cp0 + "/AK1/[2]";
                        // A missing AK1 ends the method with an empty list, since nothing has been
                        // added yet.
                        if (!input.PathExists(path))
                            return ms;

                        input.SetTarget(path);
                        ms.Add(input.GetRemark());
                        ++subIndex;
                    }

                    path = cp0 + "/AK9/[1]";
                    // A missing AK9 returns with only AK102 in the list, before any status is
                    // appended.
                    if (!input.PathExists(path))
                        return ms;

                    input.SetTarget(path);
                    // The AK901 value, passed through EnumParser.TrimText, is the condition for
                    // both loops. A non-"A" value therefore exits the inner loop at once and then
                    // the outer one.
                    status = EnumParser.TrimText<string>(input.GetRemark(), 388, 397);
                }

                // For example, index 2 gives "/Interchange/FunctionalGroup/TransactionSet[2]/".
                selector = string.Concat(new object[] { selectorBase, "[", index, "]/" });
                ++index;
            }

            // The status is appended only after the walk, so it is either the last AK901 read or
            // the initial "A".
            ms.Add(status);

            if (TextHelper2.Matches<string, string>(status, "A", 771, 820))
            {
                ms.Add("0");
                ms.Add("Success");
            }
            else
            {
                // AK905 is read from the same element whose AK9 gave the non-"A" status; the fifth
                // child of AK9 holds the note code.
                cp0 = cp0 + "/AK9/[5]";
                if (input.PathExists(cp0))
                {
                    input.SetTarget(cp0);
                    string note = input.GetRemark();
                    ms.Add(note);

                    // Note codes "1" to "6" get fixed texts. Any other value is echoed after
                    // "Unknown Functional group Note Code(AK905): ".
                    if (TextHelper2.Matches<string, string>(note, "1", 233, 222))
                        ms.Add("Functional group not supported");
                    else if (TextHelper2.Matches<string, string>(note, "2", 1001, 990))
                        ms.Add("Functional group version not supported");
                    else if (TextHelper2.Matches<string, string>(note, "3", 502, 449))
                        ms.Add("Functional group trailer missing");
                    else if (TextHelper2.Matches<string, string>(note, "4", 780, 827))
                        ms.Add("Group control number in the functional group header and trailer do not agree");
                    else if (note.Equals("5"))
                        ms.Add("Number of included transaction sets does not match actual count");
                    else if (note.Equals("6"))
                        ms.Add("Group control number violates syntax (a duplicate group control number may have occurred)");
                    else
                        ms.Add(string.Concat("Unknown Functional group Note Code(AK905): ", note));
                }
                else
                {
                    // When the status is not "A" and there is no AK905, the method reports "7"
                    // with the sender/receiver text. That code lies outside the AK905 values
                    // handled above.
                    ms.Add("7");
                    ms.Add("Sender Code (GS02) or Receiver Code (GS03) do not match");
                }
            }

            return ms;
        }

        /// <summary>Splits an interchange into one message per transaction set.</summary>
        public static TypedList<MimeMessage3> WriteTransactionSets(MimeMessage3 message, SolviTiaion4 input)
        {
            // Documents are added in text order, one for each transaction element found across all
            // groups and sets.
            TypedList<MimeMessage3> documents = new TypedList<MimeMessage3>();

            // An interchange with one group holding one transaction set needs no split. The
            // original message is then returned as the only entry, without reading its body or
            // calling Reset.
            if (!(input.PathExists("/Interchange/FunctionalGroup[2]/") || input.PathExists("/Interchange/FunctionalGroup[1]/TransactionSet[2]/")))
            {
                documents.Add(message);
                return documents;
            }

            // The pattern built here carries the "{0}" and "{1}" placeholders from "_{0}_{1}".
            // string.Format later fills them with the group's GS06 and the transaction's control
            // value, so file names differ per group and set.
            string fileNamePattern = FileUtils.ToStringOrEmpty(message.GetFileName());
            fileNamePattern = TransferPump.ReplaceText<string, string, string>(message.GetFileName(), fileNamePattern, "_{0}_{1}", '\u0329', '\u0325') + fileNamePattern;
            // Message IDs get a letter suffix taken from 65 plus the number of documents already
            // made. The first split document ends in "_A", the second in "_B", and so on.
            string messageIdPattern = message.GetMessageId() + "_{0}";
            string metaEnd = "</Meta>";

            try
            {
                // The whole body is read as UTF-8 text once. Positions found in this text are
                // paired with the parsed tree in input by order, so the body and input must
                // describe the same interchange.
                string content = FileUtils.DecodeBytes(FileUtils.ReadStreamBytes((InputStream)message.GetBodyStream()), "utf-8");
                // The interchange header is everything from the start through the first "</Meta>",
                // which covers the Interchange start tag and the ISA meta block.
                // TextCodec.Substring is given an end position here, not a length.
                byte[] interchangeHeader = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, 0, content.IndexOf(metaEnd) + metaEnd.Length) + FileUtils.ValueSeparator);
                byte[] groupHeader = null;
                // Every output closes its transaction set, group and interchange with this same
                // footer, so each document is a complete interchange holding one transaction.
                byte[] footer = FileUtils.GetUtf8Bytes(string.Concat(new string[] {
                    FileUtils.ValueSeparator, "</TransactionSet>",
                    FileUtils.ValueSeparator, "</FunctionalGroup>",
                    FileUtils.ValueSeparator, "</Interchange>" }));
                string groupControl = null;
                string setControl = null;
                string groupSelector = "/Interchange/FunctionalGroup[1]/";
                // groupStart tracks the text position of the current <FunctionalGroup>. It stays
                // in step with groupSelector because both advance once per group.
                int groupStart = content.IndexOf("<FunctionalGroup>");

                // Group indices for the next selector start at 2 because FunctionalGroup[1] is set
                // up before the loop. The loop ends when the next indexed group is missing from
                // the tree.
                for (int groupIndex = 2; input.PathExists(groupSelector); ++groupIndex)
                {
                    // The group header spans from this group's <FunctionalGroup> tag through its
                    // own first </Meta>, which holds the GS block.
                    groupHeader = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, groupStart, content.IndexOf(metaEnd, groupStart) + metaEnd.Length) + FileUtils.ValueSeparator);

                    input.SetTarget(groupSelector + "Meta/GS06");
                    // GS06 is read once per group and used in every file name from that group.
                    groupControl = input.GetRemark();

                    // setStart is the text position of the current <TransactionSet> inside this
                    // group, and it moves forward together with setSelector.
                    int setStart = content.IndexOf("<TransactionSet>", groupStart);
                    string setSelector = groupSelector + "TransactionSet[1]/";

                    for (int setIndex = 2; input.PathExists(setSelector); ++setIndex)
                    {
                        input.SetTarget(setSelector);
                        // position restarts at the set's start for each set. Each search below
                        // begins one past the previous hit, so two elements with the same name in
                        // one set are found in turn.
                        int position = setStart;

                        int itemCount = input.GetRowCount();
                        for (int item = 0; item < itemCount; ++item)
                        {
                            string name = input.GetRowKey(item);
                            // itemEnd is the closing tag built from the element name with "</" and
                            // ">", and it marks where this element's text ends.
                            string itemEnd = TransferPump.ReplaceText<string, string, string>("</", name, ">", '\u028E', '\u0285');

                            // The opening tag searched for is the element name with
                            // type="TransactionSet". This is the same form BuildAckTransactionSet
                            // writes for its inner element.
                            position = content.IndexOf(TransferPump.ReplaceText<string, string, string>("<", name, " type=\"TransactionSet\">", '\u023A', '\u0231'), position + 1);

                            input.SetTarget(TransferPump.ReplaceText<string, string, string>(setSelector, name, "/Meta/[2]", '\u02EC', '\u02E7'));
                            // The control value comes from the second child of the element's Meta
                            // block. In BuildAckTransactionSet output, that child is ST02.
                            setControl = input.GetRemark();

                            // Each document starts as a copy of the message without its file
                            // headers. It gets its own ID and file name before its body is
                            // written.
                            MimeMessage3 document = As2Connector.CloneWithoutFileHeaders(message);
                            document.SetMessageId(string.Format(messageIdPattern, (char)(65 + documents.CountItems())));
                            document.SetFileName(string.Format(fileNamePattern, groupControl, setControl));

                            // The write order forms the document: interchange header, group
                            // header, an opening <TransactionSet>, the single element's text, then
                            // the shared footer.
                            Stream segment = document.GetContentStream();
                            segment.Write(interchangeHeader, 0, interchangeHeader.Length);
                            segment.Write(groupHeader, 0, groupHeader.Length);

                            // The opening <TransactionSet> is written from a literal, because the
                            // slice below starts at the inner element rather than at this tag.
                            byte[] chunk = FileUtils.GetUtf8Bytes("<TransactionSet>" + FileUtils.ValueSeparator);
                            segment.Write(chunk, 0, chunk.Length);

                            // The slice runs from the element's opening tag through the end of its
                            // closing tag.
                            chunk = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, position, content.IndexOf(itemEnd, position) + itemEnd.Length));
                            segment.Write(chunk, 0, chunk.Length);

                            segment.Write(footer, 0, footer.Length);
                            // Closing the stream finishes the document body before the document is
                            // added to the list.
                            segment.Close();

                            documents.Add(document);
                        }

                        // After all rows of a set, the selector and the text position both move to
                        // the next set. The loop ends when TransactionSet[setIndex] is missing
                        // from the tree.
                        setSelector = string.Concat(new object[] { groupSelector, "TransactionSet[", setIndex, "]/" });
                        setStart = content.IndexOf("<TransactionSet>", setStart + 1);
                    }

                    groupSelector = string.Concat("/Interchange/FunctionalGroup[", groupIndex, "]/");
                    // Groups use the same pairing: the next FunctionalGroup index and the next
                    // <FunctionalGroup> text position move together.
                    groupStart = content.IndexOf("<FunctionalGroup>", groupStart + 1);
                }
            }
            catch (IOException exception)
            {
                // Read or write failures surface as a BusException carrying the I/O message.
                throw new BusException(FileUtils.ExceptionMessage(exception));
            }

            // Reset is called on the original message only after a real split, once all copies are
            // built.
            message.Reset();
            return documents;
        }

        /// <summary>Builds a TA1 segment.</summary>
        public static string BuildTa1Segment(string ta101, string ta102, string ta103, string ta104, string ta105)
        {
            // The five values are inserted as given, in TA101 to TA105 order. WrapTransactions
            // recognises this exact opening and closing tag and puts the result directly into an
            // interchange envelope.
            return string.Concat(new string[] {
                "<TA1 type=\"Segment\">", FileUtils.ValueSeparator,
                MetaEntry("TA101", ta101),
                MetaEntry("TA102", ta102),
                MetaEntry("TA103", ta103),
                MetaEntry("TA104", ta104),
                MetaEntry("TA105", ta105),
                "</TA1>" });
        }

        /// <summary>Builds a 997/999 acknowledgment with a nine digit control number.</summary>
        public static string BuildAck997(string transactionType, int controlNumber, string meta2, string meta3, string meta4, string meta5, string ak901)
        {
            // The control number is formatted with the "00000000" pattern, then cut by
            // TailOfString to the nine-digit value passed on as ST02.
            string padded = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("00000000", controlNumber, 636, 625);
            // A 997 built here always carries "A" in AK501 or IK501, the given AK901, and "1" for
            // each of AK902, AK903 and AK904.
            return BuildAckTransactionSet(transactionType, TextCodec.TailOfString(padded, padded.Length - 9), meta2, meta3, meta4, meta5, "A", ak901, "1", "1", "1");
        }

        /// <summary>Builds the acknowledgment transaction set (997 or 999).</summary>
        public static string BuildAckTransactionSet(string index, string meta1, string meta2, string meta3, string meta4, string meta5, string hashed, string ak901, string ak902, string ak903, string ak904)
        {
            // This is the default inner element name, used for any index other than "997_5010" and
            // "999_5010".
            string ak4TypeCheck = "TX-00401-997";

            bool useAk5 = true;

            // "997_5010" switches only the element name to TX-00501-997 and keeps AK5. "999_5010"
            // switches the name to TX-00501-999 and writes IK5 instead of AK5.
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(index, "997_5010", '\u0362', '\u035F'))
                ak4TypeCheck = "TX-00501-997";
            else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(index, "999_5010", '\u01CF', '\u01F2'))
            {
                ak4TypeCheck = "TX-00501-999";
                useAk5 = false;
            }

            // ST01 is the part of index before the first underscore, so "999_5010" gives ST01
            // "999" and index is expected to contain an underscore. ST02 takes meta1, the control
            // number.
            string meta = string.Concat(new string[] { "<Meta>", FileUtils.ValueSeparator, MetaEntry("ST01", TextCodec.Substring(index, 0, index.IndexOf('_'))), MetaEntry("ST02", meta1), "</Meta>" });
            // AK101 and AK102 come from meta2 and meta3. GetFunctionalGroupErrors later reads
            // AK1's second child, AK102, from a received acknowledgment.
            string ak1 = string.Concat(new string[] { "<AK1 type=\"Segment\">", FileUtils.ValueSeparator, MetaEntry("AK101", meta2), MetaEntry("AK102", meta3), "</AK1>" });
            string ak2 = string.Concat(new string[] { "<AK2 type=\"Segment\">", FileUtils.ValueSeparator, MetaEntry("AK201", meta4), MetaEntry("AK202", meta5), "</AK2>" });

            // hashed fills AK501 or IK501, depending on the version chosen above.
            string ak5 = useAk5 ? "<AK5 type=\"Segment\">" + FileUtils.ValueSeparator + MetaEntry("AK501", hashed) + "</AK5>" :
                "<IK5 type=\"Segment\">" + FileUtils.ValueSeparator + MetaEntry("IK501", hashed) + "</IK5>";

            // The AK2 segment and its AK5 or IK5 sit together inside one AK2Loop1 loop element.
            string ak2Loop = string.Concat(new string[] { "<AK2Loop1 type=\"Loop\">", FileUtils.ValueSeparator, ak2, FileUtils.ValueSeparator, ak5, FileUtils.ValueSeparator, "</AK2Loop1>" });

            // GetFunctionalGroupErrors reads AK901, the first child here, as the acceptance
            // status.
            string ak9 = string.Concat(new string[] { "<AK9 type=\"Segment\">", FileUtils.ValueSeparator, MetaEntry("AK901", ak901), MetaEntry("AK902", ak902), MetaEntry("AK903", ak903), MetaEntry("AK904", ak904), "</AK9>" });

            // The outer <TransactionSet> with a typed inner element is the layout WrapTransactions
            // expects for a bare set and the one WriteTransactionSets searches for when splitting.
            return string.Concat(new string[] {
                "<TransactionSet>", FileUtils.ValueSeparator,
                "<", ak4TypeCheck, " type=\"TransactionSet\">", FileUtils.ValueSeparator,
                meta, FileUtils.ValueSeparator,
                ak1, FileUtils.ValueSeparator,
                ak2Loop, FileUtils.ValueSeparator,
                ak9, FileUtils.ValueSeparator,
                "</", ak4TypeCheck, ">", FileUtils.ValueSeparator,
                "</TransactionSet>" });
        }

        /// <summary>Checks the ISA control values against the partner settings.</summary>
        /// <returns>The acknowledgment code, the TA1 note code and its description.</returns>
        public static string[] ValidateInterchangeHeader(X12Settings settings, TypedTable<string, string> control)
        {
            // The method starts from accept "A" with code "000". A header that passes every check
            // therefore returns "A", "000" and the table text "Success".
            string flag = "A";
            string errorNumber = "000";
            string errorMessage = "";

            try
            {
                // Checks run in a fixed order and the first mismatch wins, so later elements are
                // not examined. ISA01 to ISA05 and ISA07 reject with "R", while ISA06, ISA08 and
                // ISA15 set "E"; ISA07 is checked before ISA06.
                if (!Matches(settings.DataDirectory(), control.Get("ISA01")))
                {
                    flag = "R";
                    errorNumber = "010";
                }
                else if (!Matches(settings.Save(), control.Get("ISA02")))
                {
                    flag = "R";
                    errorNumber = "011";
                }
                else if (!Matches(settings.IsaSecurityQualifier(), control.Get("ISA03")))
                {
                    flag = "R";
                    errorNumber = "012";
                }
                else if (!Matches(settings.GetSentFolder(), control.Get("ISA04")))
                {
                    flag = "R";
                    errorNumber = "013";
                }
                else if (!Matches(settings.GetDataElementSeparator(), control.Get("ISA05")))
                {
                    flag = "R";
                    errorNumber = "005";
                }
                else if (!Matches(settings.IsaReceiverIdQualifier(), control.Get("ISA07")))
                {
                    flag = "R";
                    errorNumber = "007";
                }
                else if (!Matches(settings.GetXmlSuffix(), control.Get("ISA06")))
                {
                    flag = "E";
                    errorNumber = "006";
                }
                else if (!Matches(settings.GetRouteAcksToPort(), control.Get("ISA08")))
                {
                    flag = "E";
                    errorNumber = "009";
                }
                else if (!Matches(settings.GetSendFolder(), control.Get("ISA15")))
                {
                    flag = "E";
                    errorNumber = "020";
                }
                else
                {
                    // Date and time are parsed only when all element checks pass. A bad ISA09
                    // gives "014" without ISA10 being tried, and a bad ISA10 after a good date
                    // gives "015".
                    try
                    {
                        FileUtils.ParseDateExact(control.Get("ISA09"), "yyMMdd");
                        try
                        {
                            FileUtils.ParseDateExact(control.Get("ISA10"), "HHmm");
                        }
                        catch (MelmeTro.RSBException)
                        {
                            flag = "R";
                            errorNumber = "015";
                        }
                    }
                    catch (MelmeTro.RSBException)
                    {
                        flag = "R";
                        errorNumber = "014";
                    }
                }

                // The table is filled before the lookup, so the description matches whichever code
                // was set above.
                EnsureInterchangeErrorCodes();
                errorMessage = InterchangeErrorCodes.Get(errorNumber);
            }
            catch (MelmeTro.RSBException exception)
            {
                // If an RSBException escapes the checks, its message replaces the description,
                // while flag and code keep whatever values were set before the failure.
                errorMessage = FileUtils.ExceptionMessage(exception);
            }

            // The result always has three entries: flag, note code and text.
            return new string[3] { flag, errorNumber, errorMessage };
        }

        /// <summary>Compares the functional group sender (GS02) and receiver (GS03) codes.</summary>
        /// <returns>A warning message if they do not match, otherwise null.</returns>
        public static string ValidateSenderReceiver(X12Settings settings, TypedTable<string, string> control)
        {
            // null means both codes match. Otherwise the first mismatch is reported, with GS02
            // checked before GS03, or the exception message is returned if reading fails.
            string returnValue = null;

            try
            {
                if (!Matches(settings.GetReceiveFolder(), control.Get("GS02")))
                    returnValue = "Sender Code (GS02) do not match";
                else if (!Matches(settings.GetSentSubfolder(), control.Get("GS03")))
                    returnValue = "Receiver Code (GS03) do not match";
            }
            catch (MelmeTro.RSBException exception)
            {
                returnValue = FileUtils.ExceptionMessage(exception);
            }

            return returnValue;
        }

        /// <summary>Looks up the functional identifier code of a transaction set.</summary>
        public static string LookupTransactionSetCode(string key)
        {
            // The lookup triggers the lazy fill, so the table is populated before any key is read.
            EnsureTransactionSetCodes();
            return TransactionSetCodes.Get(key);
        }

        /// <summary>
        /// Fills TransactionSetCodes once using double-checked locking. The unlocked count test
        /// skips the lock on every call after the first, and the second test inside the lock stops
        /// a thread that was waiting from filling the table again. The table object itself serves
        /// as the lock.
        /// </summary>
        private static void EnsureTransactionSetCodes()
        {
            if (TransactionSetCodes.CountEntries() != 0)
                return;

            lock (TransactionSetCodes)
            {
                if (TransactionSetCodes.CountEntries() != 0)
                    return;

                // Keys are transaction set IDs and values are the two-letter group codes that
                // GetFunctionalIdentifierCode writes into GS01.
                TransactionSetCodes.Put("100", "PG");
                TransactionSetCodes.Put("101", "NL");
                TransactionSetCodes.Put("102", "AC");
                TransactionSetCodes.Put("103", "AP");
                TransactionSetCodes.Put("104", "SA");
                TransactionSetCodes.Put("105", "BF");
                TransactionSetCodes.Put("106", "MH");
                TransactionSetCodes.Put("107", "MC");
                TransactionSetCodes.Put("108", "MK");
                TransactionSetCodes.Put("110", "IA");
                TransactionSetCodes.Put("111", "IF");
                TransactionSetCodes.Put("112", "PQ");
                TransactionSetCodes.Put("113", "CL");
                TransactionSetCodes.Put("125", "MR");
                TransactionSetCodes.Put("128", "DI");
                TransactionSetCodes.Put("130", "ED");
                TransactionSetCodes.Put("131", "AK");
                TransactionSetCodes.Put("132", "HU");
                TransactionSetCodes.Put("133", "CW");
                TransactionSetCodes.Put("135", "SL");
                TransactionSetCodes.Put("138", "TT");
                TransactionSetCodes.Put("139", "SL");
                TransactionSetCodes.Put("144", "LT");
                TransactionSetCodes.Put("146", "RY");
                TransactionSetCodes.Put("147", "RZ");
                TransactionSetCodes.Put("148", "IJ");
                TransactionSetCodes.Put("149", "NT");
                TransactionSetCodes.Put("150", "TN");
                TransactionSetCodes.Put("151", "TA");
                TransactionSetCodes.Put("152", "GR");
                TransactionSetCodes.Put("153", "CB");
                TransactionSetCodes.Put("155", "BC");
                TransactionSetCodes.Put("157", "NP");
                TransactionSetCodes.Put("158", "TJ");
                TransactionSetCodes.Put("159", "MP");
                TransactionSetCodes.Put("160", "SJ");
                TransactionSetCodes.Put("161", "TR");
                TransactionSetCodes.Put("163", "AS");
                TransactionSetCodes.Put("170", "ER");
                TransactionSetCodes.Put("175", "FC");
                TransactionSetCodes.Put("176", "FC");
                TransactionSetCodes.Put("179", "EP");
                TransactionSetCodes.Put("180", "AN");
                TransactionSetCodes.Put("185", "RD");
                TransactionSetCodes.Put("187", "AE");
                TransactionSetCodes.Put("188", "EC");
                TransactionSetCodes.Put("189", "AF");
                TransactionSetCodes.Put("190", "SV");
                TransactionSetCodes.Put("191", "SD");
                TransactionSetCodes.Put("194", "GT");
                TransactionSetCodes.Put("195", "LA");
                TransactionSetCodes.Put("196", "PK");
                TransactionSetCodes.Put("197", "TO");
                TransactionSetCodes.Put("198", "ME");
                TransactionSetCodes.Put("199", "TO");
                TransactionSetCodes.Put("200", "ME");
                TransactionSetCodes.Put("201", "ME");
                TransactionSetCodes.Put("202", "MJ");
                TransactionSetCodes.Put("203", "MG");
                TransactionSetCodes.Put("204", "SM");
                TransactionSetCodes.Put("205", "MN");
                TransactionSetCodes.Put("206", "MG");
                TransactionSetCodes.Put("210", "IM");
                TransactionSetCodes.Put("211", "BL");
                TransactionSetCodes.Put("212", "TM");
                TransactionSetCodes.Put("213", "MI");
                TransactionSetCodes.Put("214", "QM");
                TransactionSetCodes.Put("216", "PU");
                TransactionSetCodes.Put("217", "FG");
                TransactionSetCodes.Put("219", "AB");
                TransactionSetCodes.Put("220", "AH");
                TransactionSetCodes.Put("222", "CE");
                TransactionSetCodes.Put("223", "MQ");
                TransactionSetCodes.Put("224", "MA");
                TransactionSetCodes.Put("225", "MY");
                TransactionSetCodes.Put("227", "TU");
                TransactionSetCodes.Put("240", "MZ");
                TransactionSetCodes.Put("242", "DS");
                TransactionSetCodes.Put("244", "PN");
                TransactionSetCodes.Put("245", "ME");
                TransactionSetCodes.Put("248", "SU");
                TransactionSetCodes.Put("249", "AT");
                TransactionSetCodes.Put("250", "PV");
                TransactionSetCodes.Put("251", "CP");
                TransactionSetCodes.Put("252", "IE");
                TransactionSetCodes.Put("256", "PE");
                TransactionSetCodes.Put("259", "MG");
                TransactionSetCodes.Put("260", "MG");
                TransactionSetCodes.Put("261", "ME");
                TransactionSetCodes.Put("262", "ME");
                TransactionSetCodes.Put("263", "ME");
                TransactionSetCodes.Put("264", "MG");
                TransactionSetCodes.Put("265", "TO");
                TransactionSetCodes.Put("266", "MG");
                TransactionSetCodes.Put("267", "AD");
                TransactionSetCodes.Put("268", "PF");
                TransactionSetCodes.Put("269", "HV");
                TransactionSetCodes.Put("270", "HS");
                TransactionSetCodes.Put("271", "HB");
                TransactionSetCodes.Put("272", "LN");
                TransactionSetCodes.Put("273", "ID");
                TransactionSetCodes.Put("274", "PW");
                TransactionSetCodes.Put("275", "PI");
                TransactionSetCodes.Put("276", "HR");
                TransactionSetCodes.Put("277", "HN");
                TransactionSetCodes.Put("278", "HI");
                TransactionSetCodes.Put("283", "TE");
                TransactionSetCodes.Put("284", "IH");
                TransactionSetCodes.Put("285", "CV");
                TransactionSetCodes.Put("286", "KM");
                TransactionSetCodes.Put("290", "CO");
                TransactionSetCodes.Put("300", "RO");
                TransactionSetCodes.Put("301", "RO");
                TransactionSetCodes.Put("303", "RO");
                TransactionSetCodes.Put("304", "SO");
                TransactionSetCodes.Put("309", "SO");
                TransactionSetCodes.Put("309", "AQ");
                TransactionSetCodes.Put("310", "IO");
                TransactionSetCodes.Put("311", "SO");
                TransactionSetCodes.Put("312", "IO");
                TransactionSetCodes.Put("313", "QO");
                TransactionSetCodes.Put("315", "QO");
                TransactionSetCodes.Put("317", "SO");
                TransactionSetCodes.Put("319", "SO");
                TransactionSetCodes.Put("322", "SO");
                TransactionSetCodes.Put("323", "SO");
                TransactionSetCodes.Put("324", "SO");
                TransactionSetCodes.Put("325", "SO");
                TransactionSetCodes.Put("326", "SO");
                TransactionSetCodes.Put("350", "SO");
                TransactionSetCodes.Put("350", "AU");
                TransactionSetCodes.Put("352", "SO");
                TransactionSetCodes.Put("352", "AV");
                TransactionSetCodes.Put("353", "SO");
                TransactionSetCodes.Put("353", "AX");
                TransactionSetCodes.Put("354", "SO");
                TransactionSetCodes.Put("354", "AY");
                TransactionSetCodes.Put("355", "SO");
                TransactionSetCodes.Put("355", "AZ");
                TransactionSetCodes.Put("356", "SO");
                TransactionSetCodes.Put("356", "BA");
                TransactionSetCodes.Put("357", "SO");
                TransactionSetCodes.Put("357", "BB");
                TransactionSetCodes.Put("358", "SO");
                TransactionSetCodes.Put("358", "BD");
                TransactionSetCodes.Put("361", "SO");
                TransactionSetCodes.Put("362", "OC");
                TransactionSetCodes.Put("404", "SR");
                TransactionSetCodes.Put("410", "IR");
                TransactionSetCodes.Put("412", "TB");
                TransactionSetCodes.Put("414", "CR");
                TransactionSetCodes.Put("418", "IC");
                TransactionSetCodes.Put("419", "SR");
                TransactionSetCodes.Put("420", "CH");
                TransactionSetCodes.Put("421", "IS");
                TransactionSetCodes.Put("422", "DM");
                TransactionSetCodes.Put("423", "RL");
                TransactionSetCodes.Put("424", "SB");
                TransactionSetCodes.Put("426", "RW");
                TransactionSetCodes.Put("427", "MW");
                TransactionSetCodes.Put("429", "RU");
                TransactionSetCodes.Put("431", "RM");
                TransactionSetCodes.Put("432", "RX");
                TransactionSetCodes.Put("433", "RH");
                TransactionSetCodes.Put("434", "RJ");
                TransactionSetCodes.Put("435", "RK");
                TransactionSetCodes.Put("436", "LI");
                TransactionSetCodes.Put("437", "RV");
                TransactionSetCodes.Put("451", "EV");
                TransactionSetCodes.Put("452", "PL");
                TransactionSetCodes.Put("453", "ST");
                TransactionSetCodes.Put("455", "PB");
                TransactionSetCodes.Put("456", "EI");
                TransactionSetCodes.Put("460", "TP");
                TransactionSetCodes.Put("463", "TP");
                TransactionSetCodes.Put("466", "TP");
                TransactionSetCodes.Put("468", "TP");
                TransactionSetCodes.Put("470", "RB");
                TransactionSetCodes.Put("475", "SN");
                TransactionSetCodes.Put("485", "TP");
                TransactionSetCodes.Put("485", "TO");
                TransactionSetCodes.Put("486", "TP");
                TransactionSetCodes.Put("486", "TO");
                TransactionSetCodes.Put("490", "TP");
                TransactionSetCodes.Put("492", "TP");
                TransactionSetCodes.Put("494", "TP");
                TransactionSetCodes.Put("500", "MM");
                TransactionSetCodes.Put("503", "PH");
                TransactionSetCodes.Put("504", "CC");
                TransactionSetCodes.Put("511", "RN");
                TransactionSetCodes.Put("517", "MV");
                TransactionSetCodes.Put("521", "AO");
                TransactionSetCodes.Put("527", "MD");
                TransactionSetCodes.Put("536", "LR");
                TransactionSetCodes.Put("540", "ES");
                TransactionSetCodes.Put("561", "D4");
                TransactionSetCodes.Put("567", "D3");
                TransactionSetCodes.Put("568", "D5");
                TransactionSetCodes.Put("601", "SE");
                TransactionSetCodes.Put("602", "TS");
                TransactionSetCodes.Put("620", "EX");
                TransactionSetCodes.Put("650", "MO");
                TransactionSetCodes.Put("715", "GL");
                TransactionSetCodes.Put("753", "RF");
                TransactionSetCodes.Put("754", "RG");
                TransactionSetCodes.Put("805", "CP");
                TransactionSetCodes.Put("806", "PJ");
                TransactionSetCodes.Put("810", "IN");
                TransactionSetCodes.Put("811", "CI");
                TransactionSetCodes.Put("812", "CD");
                TransactionSetCodes.Put("813", "TF");
                TransactionSetCodes.Put("814", "GE");
                TransactionSetCodes.Put("815", "CS");
                TransactionSetCodes.Put("816", "OR");
                TransactionSetCodes.Put("818", "RP");
                TransactionSetCodes.Put("819", "JB");
                TransactionSetCodes.Put("820", "RA");
                TransactionSetCodes.Put("821", "FR");
                TransactionSetCodes.Put("822", "AA");
                TransactionSetCodes.Put("823", "LB");
                TransactionSetCodes.Put("824", "AG");
                TransactionSetCodes.Put("826", "TI");
                TransactionSetCodes.Put("827", "FR");
                TransactionSetCodes.Put("828", "DA");
                TransactionSetCodes.Put("829", "PY");
                TransactionSetCodes.Put("830", "PS");
                TransactionSetCodes.Put("831", "CT");
                TransactionSetCodes.Put("832", "SC");
                TransactionSetCodes.Put("833", "ME");
                TransactionSetCodes.Put("834", "BE");
                TransactionSetCodes.Put("835", "HP");
                TransactionSetCodes.Put("836", "RQ");
                TransactionSetCodes.Put("837", "HC");
                TransactionSetCodes.Put("838", "TD");
                TransactionSetCodes.Put("839", "PK");
                TransactionSetCodes.Put("840", "RQ");
                TransactionSetCodes.Put("841", "SP");
                TransactionSetCodes.Put("842", "NC");
                TransactionSetCodes.Put("843", "RR");
                TransactionSetCodes.Put("844", "CF");
                TransactionSetCodes.Put("845", "PA");
                TransactionSetCodes.Put("846", "IB");
                TransactionSetCodes.Put("847", "MX");
                TransactionSetCodes.Put("848", "MS");
                TransactionSetCodes.Put("849", "CF");
                TransactionSetCodes.Put("850", "PO");
                TransactionSetCodes.Put("851", "LS");
                TransactionSetCodes.Put("852", "PD");
                TransactionSetCodes.Put("853", "RI");
                TransactionSetCodes.Put("854", "DD");
                TransactionSetCodes.Put("855", "PR");
                TransactionSetCodes.Put("856", "SH");
                TransactionSetCodes.Put("857", "BS");
                TransactionSetCodes.Put("858", "SI");
                TransactionSetCodes.Put("859", "FB");
                TransactionSetCodes.Put("860", "PC");
                TransactionSetCodes.Put("861", "RC");
                TransactionSetCodes.Put("862", "SS");
                TransactionSetCodes.Put("863", "RT");
                TransactionSetCodes.Put("864", "TX");
                TransactionSetCodes.Put("865", "CA");
                TransactionSetCodes.Put("866", "SQ");
                TransactionSetCodes.Put("867", "PT");
                TransactionSetCodes.Put("868", "MT");
                TransactionSetCodes.Put("869", "RS");
                TransactionSetCodes.Put("870", "RS");
                TransactionSetCodes.Put("871", "CM");
                TransactionSetCodes.Put("872", "ME");
                TransactionSetCodes.Put("873", "CU");
                TransactionSetCodes.Put("874", "CQ");
                TransactionSetCodes.Put("875", "OG");
                TransactionSetCodes.Put("876", "OG");
                TransactionSetCodes.Put("877", "CJ");
                TransactionSetCodes.Put("878", "QG");
                TransactionSetCodes.Put("879", "QG");
                TransactionSetCodes.Put("880", "GP");
                TransactionSetCodes.Put("881", "CK");
                TransactionSetCodes.Put("882", "IG");
                TransactionSetCodes.Put("883", "DF");
                TransactionSetCodes.Put("884", "MF");
                TransactionSetCodes.Put("885", "UA");
                TransactionSetCodes.Put("886", "UB");
                TransactionSetCodes.Put("887", "CN");
                TransactionSetCodes.Put("888", "QG");
                TransactionSetCodes.Put("889", "QG");
                TransactionSetCodes.Put("893", "AM");
                TransactionSetCodes.Put("894", "DX");
                TransactionSetCodes.Put("895", "DX");
                TransactionSetCodes.Put("896", "QG");
                TransactionSetCodes.Put("920", "GC");
                TransactionSetCodes.Put("924", "GC");
                TransactionSetCodes.Put("925", "GC");
                TransactionSetCodes.Put("926", "GC");
                TransactionSetCodes.Put("928", "AI");
                TransactionSetCodes.Put("940", "OW");
                TransactionSetCodes.Put("943", "AR");
                TransactionSetCodes.Put("944", "RE");
                TransactionSetCodes.Put("945", "SW");
                TransactionSetCodes.Put("947", "AW");
                TransactionSetCodes.Put("980", "IO");
                TransactionSetCodes.Put("980", "IR");
                TransactionSetCodes.Put("980", "IM");
                TransactionSetCodes.Put("980", "IA");
                TransactionSetCodes.Put("990", "GF");
                TransactionSetCodes.Put("993", "NR");
                TransactionSetCodes.Put("996", "FT");
                // Both 997 and 999 map to "FA", the code HasFaGroupCode tests for.
                TransactionSetCodes.Put("997", "FA");
                TransactionSetCodes.Put("998", "AL");
                TransactionSetCodes.Put("999", "FA");
            }
        }

        /// <summary>
        /// Uses the same once-only, double-checked fill as EnsureTransactionSetCodes, here for the
        /// TA1 note codes "000" to "027".
        /// </summary>
        private static void EnsureInterchangeErrorCodes()
        {
            if (InterchangeErrorCodes.CountEntries() != 0)
                return;

            lock (InterchangeErrorCodes)
            {
                if (InterchangeErrorCodes.CountEntries() != 0)
                    return;

                // "000" is the entry ValidateInterchangeHeader returns when nothing failed.
                InterchangeErrorCodes.Put("000", "Success");
                InterchangeErrorCodes.Put("001", "The Interchange Control Numbers in the header ISA 13 and trailer IEA02 do not match");
                InterchangeErrorCodes.Put("002", "Standard in ISA11 (Control Standards) is not supported");
                InterchangeErrorCodes.Put("003", "Version of the controls is not supported");
                InterchangeErrorCodes.Put("004", "Segment Terminator is Invalid2");
                InterchangeErrorCodes.Put("005", "Invalid Interchange ID Qualifier for Sender");
                InterchangeErrorCodes.Put("006", "Invalid Interchange Sender ID");
                InterchangeErrorCodes.Put("007", "Invalid Interchange ID Qualifier for Receiver");
                InterchangeErrorCodes.Put("008", "Invalid Interchange Receiver ID");
                InterchangeErrorCodes.Put("009", "Unknown Interchange Receiver ID");
                InterchangeErrorCodes.Put("010", "Invalid Authorization Information Qualifier value");
                InterchangeErrorCodes.Put("011", "Invalid Authorization Information value");
                InterchangeErrorCodes.Put("012", "Invalid Security Information Qualifier value");
                InterchangeErrorCodes.Put("013", "Invalid Security Information value");
                InterchangeErrorCodes.Put("014", "Invalid Interchange Date value");
                InterchangeErrorCodes.Put("015", "Invalid Interchange Time value");
                InterchangeErrorCodes.Put("016", "Invalid Interchange Standards Identifier value");
                InterchangeErrorCodes.Put("017", "Invalid Interchange Version ID value");
                InterchangeErrorCodes.Put("018", "Invalid Interchange Control Number value");
                InterchangeErrorCodes.Put("019", "Invalid Acknowledgment Requested value");
                InterchangeErrorCodes.Put("020", "Invalid Test Indicator value");
                InterchangeErrorCodes.Put("021", "Invalid Number of Included Groups value");
                InterchangeErrorCodes.Put("022", "Invalid Control Structure");
                InterchangeErrorCodes.Put("023", "Improper (Premature) End-of-File (Transmission)");
                InterchangeErrorCodes.Put("024", "Invalid Interchange Content (e.g., Invalid GS segment)");
                InterchangeErrorCodes.Put("025", "Duplicate Interchange Control Number");
                InterchangeErrorCodes.Put("026", "Invalid Data Element Separator");
                InterchangeErrorCodes.Put("027", "Invalid Component Element Separator");
            }
        }

        /// <summary>Finds the functional identifier code of the transaction sets in the input.</summary>
        private static string GetFunctionalIdentifierCode(string input)
        {
            // helper ends up holding the last transaction set block read, and the meta lookup
            // after the loop uses it.
            SolviTiaion4 helper = null;
            string selector = "/TransactionSet/";
            string endTag = "</TransactionSet>";
            // The code is empty until the first element name is seen, so the first block sets it
            // without any comparison.
            string transactionCode = "";
            int index = 0;

            // Each pass parses one slice, from index through the next "</TransactionSet>", into a
            // fresh SolviTiaion4. index then jumps to the next "<TransactionSet>" after it, and -1
            // ends the loop. The input is expected to start with a transaction set, as
            // WrapTransactions ensures.
            while (index != -1)
            {
                helper = new SolviTiaion4();
                helper.RemoveItem(TextCodec.Substring(input, index, input.IndexOf(endTag, index) + endTag.Length));

                if (helper.PathExists(selector))
                {
                    helper.SetTarget(selector);
                    int count = helper.GetRowCount();
                    for (int item = 0; item < count; ++item)
                    {
                        // Every element name across all sets must be the same. A second, different
                        // name throws a BusException, so one functional group never gets a GS01
                        // derived from mixed transaction kinds.
                        if (transactionCode.Length > 0 && !TextHelper2.Matches<string, string>(transactionCode, helper.GetRowKey(item), 229, 210))
                            throw new BusException("There are more than one kind of transactions in current file: " +
                                string.Format("<{0}, {1}, ...>", transactionCode, helper.GetRemark()));

                        transactionCode = helper.GetRowKey(item);
                    }
                }

                index = input.IndexOf("<TransactionSet>", index + 1);
            }

            // The path points to the first child of the element's Meta, which
            // BuildAckTransactionSet writes as ST01. Its value is the lookup key, so "997" yields
            // "FA".
            string metaPath = TransferPump.ReplaceText<string, string, string>(selector, transactionCode, "/Meta/[1]/", '\u028F', '\u0284');
            if (helper.PathExists(metaPath))
            {
                helper.SetTarget(metaPath);
                return LookupTransactionSetCode(helper.GetRemark());
            }

            // Spacer is returned when the last block has no such meta entry.
            return Spacer;
        }

        /// <summary>Builds the ISA meta block from the partner settings.</summary>
        private static string BuildInterchangeMeta(X12Settings store)
        {
            // ISA01 to ISA08 and ISA15 use the same getters that ValidateInterchangeHeader
            // compares against. ISA16 is fixed and already written as "&gt;", because MetaEntry
            // inserts values into the markup as they are.
            return string.Concat(new string[] {
                "<Meta>", FileUtils.ValueSeparator,
                MetaEntry("ISA01", store.DataDirectory()),
                MetaEntry("ISA02", store.Save()),
                MetaEntry("ISA03", store.IsaSecurityQualifier()),
                MetaEntry("ISA04", store.GetSentFolder()),
                MetaEntry("ISA05", store.GetDataElementSeparator()),
                MetaEntry("ISA06", store.GetXmlSuffix()),
                MetaEntry("ISA07", store.IsaReceiverIdQualifier()),
                MetaEntry("ISA08", store.GetRouteAcksToPort()),
                MetaEntry("ISA09", store.GetPortType()),
                MetaEntry("ISA10", store.GetPendingInfoFolder()),
                MetaEntry("ISA11", store.IsaControlStandardsId()),
                MetaEntry("ISA12", store.IsaControlVersion()),
                MetaEntry("ISA13", store.GetSettings()),
                MetaEntry("ISA14", store.GetPendingFolder()),
                MetaEntry("ISA15", store.GetSendFolder()),
                MetaEntry("ISA16", "&gt;"),
                "</Meta>" });
        }

        /// <summary>Builds the GS meta block from the partner settings.</summary>
        private static string BuildFunctionalGroupMeta(X12Settings store, string functionalGroup)
        {
            // GS01 is derived from the transaction sets themselves and can throw a BusException if
            // they mix kinds. GS02 and GS03 use the getters that ValidateSenderReceiver compares
            // against.
            return string.Concat(new string[] {
                "<Meta>", FileUtils.ValueSeparator,
                MetaEntry("GS01", GetFunctionalIdentifierCode(functionalGroup)),
                MetaEntry("GS02", store.GetReceiveFolder()),
                MetaEntry("GS03", store.GetSentSubfolder()),
                MetaEntry("GS04", store.GsDateFormatted()),
                MetaEntry("GS05", store.GsTimeFormatted()),
                MetaEntry("GS06", store.ResolveGroupId()),
                MetaEntry("GS07", store.GsResponsibleAgency()),
                MetaEntry("GS08", store.GsGroupIdentifierCode()),
                "</Meta>" });
        }

        /// <summary>Surrounds a value with its element tag, followed by a line separator.</summary>
        private static string MetaEntry(string element, string value)
        {
            // For example, MetaEntry("GS06", "17") returns "<GS06>17</GS06>" followed by
            // ValueSeparator; the value is inserted with no escaping.
            return string.Format("<{0}>{1}</{2}>", element, value, element) + FileUtils.ValueSeparator;
        }

        /// <summary>Reads the child elements under the path as name/value pairs.</summary>
        private static TypedTable<string, string> ReadMetaEntries(SolviTiaion4 input, string path)
        {
            // Each row under the path becomes one entry, with the key from GetRowKey and the value
            // from GetRowTag. A missing path gives an empty table rather than an error.
            TypedTable<string, string> result = new TypedTable<string, string>();
            if (input.PathExists(path))
            {
                input.SetTarget(path);

                int count = input.GetRowCount();
                for (int index = 0; index < count; ++index)
                {
                    result.Put(input.GetRowKey(index), input.GetRowTag(index));
                }
            }

            return result;
        }

        private static bool Matches(string expected, string actual)
        {
            // Only the expected value from settings goes through FileUtils.TrimEmpty before the
            // comparison; the received value is compared as read.
            return TextHelper2.Matches<string, string>(FileUtils.TrimEmpty(expected), actual, 951, 896);
        }
    }
}
