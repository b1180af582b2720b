/*
 * Runs one HTTP exchange. PrepareRequest either replays a canned exchange from the test file named
 * by the __httptestfile input, or configures an HttpClientComponent from the inherited properties,
 * builds the body for the chosen method, sends it, and stores the reply in BinaryBody, RawBody and
 * FormFields. The connector hands itself to that component as its IMessageWriter. The Send*
 * methods of that interface forward each call to an optional listener and record the status code,
 * reason text, HTTP version, raw header lines and cookies in the shared state. Multipart bodies
 * are assembled from Boundary and Digest, which InitBoundary creates on first use, with file parts
 * gathered beforehand by SetRequestHeader. A static counter lets successive test requests walk
 * through chained blocks of one test file until ResetMockIndex sets it back to zero.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Response state lives partly in inherited properties (RawBody, BinaryBody, FormFields,
    /// QueryParams, Tag) and partly in a BlockState.ConnectionState2. Set a listener with
    /// SetListener before calling PrepareRequest if the callbacks should be forwarded.
    /// </summary>
    internal class HttpConnector : HttpConnectorBase, IMessageWriter
    {
        /// <summary>
        /// These scheme codes are given to SetAuthScheme for AuthScheme and to SetTimeout for the
        /// proxy scheme. The name-to-code mapping is in PrepareRequest, and a name it does not list
        /// leads to no call at all.
        /// </summary>
        public const int AuthBasic = 0;

        public const int AuthDigest = 1;

        public const int AuthNegotiate = 5;

        public const int AuthNone = 3;

        public const int AuthNtlm = 4;

        /// <summary>
        /// Only the proxy scheme name proprietary maps to this code; the AuthScheme mapping for the
        /// server has no branch for it.
        /// </summary>
        public const int AuthProprietary = 2;

        /// <summary>
        /// PrepareRequest passes the same numbers 0, 1 and 2 as literals to SetMode for the proxy
        /// SSL types auto, always and never.
        /// </summary>
        public const int ProxyAlways = 1;

        public const int ProxyAuto2 = 0;

        public const int ProxyNever = 2;

        /// <summary>
        /// Every constructor sets this default banner. PrepareRequest sends it as the UserAgent
        /// option, so SetProviderBanner must be called before PrepareRequest to take effect.
        /// </summary>
        protected internal string ProviderBanner;

        /// <summary>
        /// Holds the reply's HTTP version as reported to SendEvent. It starts at 1.1 so
        /// GetStatusLine has a version before any reply arrives.
        /// </summary>
        private string responseHttpVersion;

        /// <summary>
        /// This state is shared by the callback methods. It holds the raw header lines collected by
        /// SendCommand, the status code set by SendCode, SendNotice and SendEvent, and the optional
        /// listener that every Send* method forwards to.
        /// </summary>
        private BlockState.ConnectionState2 state;

        /// <summary>
        /// Every constructor sets the same starting state: a fresh header list, status 0, version
        /// 1.1, an empty Tag, no CachedBytes and no listener. A change here must be repeated in the
        /// other two constructors.
        /// </summary>
        public HttpConnector()
        {
            state = new BlockState.ConnectionState2();
            ProviderBanner = "EvdeFen Data Provider Engine - www.provider-engine.example - Accepts: gzip";
            CachedBytes = null;
            state.Headers = new UntypedList();
            Tag = "";
            state.StatusCode = 0;
            responseHttpVersion = "1.1";
            state.Listener = null;
        }

        /// <summary>
        /// Uses the same initial state as the parameterless constructor, and passes the context to
        /// the base class.
        /// </summary>
        public HttpConnector(RSBContext context) : base(context)
        {
            state = new BlockState.ConnectionState2();
            ProviderBanner = "EvdeFen Data Provider Engine - www.provider-engine.example - Accepts: gzip";
            CachedBytes = null;
            state.Headers = new UntypedList();
            Tag = "";
            state.StatusCode = 0;
            responseHttpVersion = "1.1";
            state.Listener = null;
        }

        /// <summary>
        /// Uses the same initial state as the parameterless constructor, and passes the name and
        /// context to the base class.
        /// </summary>
        public HttpConnector(string name, RSBContext context) : base(name, context)
        {
            state = new BlockState.ConnectionState2();
            ProviderBanner = "EvdeFen Data Provider Engine - www.provider-engine.example - Accepts: gzip";
            CachedBytes = null;
            state.Headers = new UntypedList();
            Tag = "";
            state.StatusCode = 0;
            responseHttpVersion = "1.1";
            state.Listener = null;
        }

        /// <summary>
        /// Builds the multipart Boundary from the DateTime returned by OpmlReader.GetTimestamp. Its
        /// GetTicks value is turned into text by LongToText and placed between two fixed marker
        /// strings. Digest then holds the bytes of -- plus Boundary in Charset, which is the
        /// delimiter every multipart builder in this class writes. Callers invoke this only while
        /// Boundary is empty, so one boundary is kept until Boundary is cleared.
        /// </summary>
        private void InitBoundary()
        {
            DateTime now = OpmlReader.GetTimestamp(455, 449);
            Boundary = TransferPump.ReplaceText<string, string, string>("####MelmeTro.IHttpService.", DsaPrivateKeyReader2.LongToText(MimeEnvelope.GetTicks(ref now, 340, 333), 659, 712), ".MelmeTro.IHttpService####", 't', '\u007F');
            Digest = FileUtils.GetEncodedBytes("--" + Boundary, Charset);
        }

        /// <summary>
        /// Sends the shared test counter back to the first block. The counter is static, so this
        /// affects every connector instance.
        /// </summary>
        public static void ResetMockIndex()
        {
            testRequestIndex = 0;
        }

        /// <summary>
        /// Replays an exchange from the test file. It picks a block of settings, checks the
        /// submitted URL, method and body against it, loads the canned response headers into
        /// FormFields and the canned body into RawBody and BinaryBody, then streams that body to
        /// the listener. Each failed check throws BusException. Line numbers in the file are
        /// 1-based and ranges are inclusive.
        /// </summary>
        public void ValidateTestRequest()
        {
            // The path comes from the same __httptestfile input that made PrepareRequest take this
            // route instead of sending.
            string testFile = FileUtils.ReadAllText(Context.GetInput("__httptestfile"));
            string newLine = "\r\n";
            // The separator is chosen from the file's content: CRLF when the search finds it,
            // otherwise LF when that is found, otherwise it is left empty.
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(testFile, "\r\n", 858, 818) <= -1)
            {
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(testFile, "\n", 420, 460) > -1)
                    newLine = "\n";
                else
                    newLine = "";
            }

            // These defaults apply when the file gives no setting: XML body comparison,
            // case-sensitive matching, and -1 for every range meaning it was not given.
            string validateType = "xml";
            int headersStart = -1;
            int headersEnd = -1;
            int requestStart = -1;
            int requestEnd = -1;
            int responseStart = -1;
            int responseEnd = -1;
            bool caseSensitive = true;
            string[] lines = FileUtils.SplitByString(testFile, newLine);

            // The settings walk runs only when the GetStringLength test on the separator passes.
            if (EncodeStream.GetStringLength<string>(newLine, 386, 437) > 0)
            {
                // lineIndex is the 0-based working line. requestIndex counts the blocks passed so
                // far in this call and is compared with the static testRequestIndex to pick the
                // block for this request.
                int lineIndex = 0;
                int requestIndex = 0;
                while (true)
                {
                    // This is reached when a nextdata value points past the end of the file.
                    if (lineIndex >= lines.Length)
                        throw new BusException(Asn1BitString.JoinValues<object, object, object>("The working line: ", (object)lineIndex, " is greater than file lines.", 782, 878));

                    // nextData is reset for each working line, but the range, type and case
                    // settings are not. A later block that omits a setting therefore keeps the
                    // value read from an earlier block.
                    int nextData = -1;
                    // A working line holds settings separated by |, each one trimmed. A key is
                    // recognised by passing the setting through EncodeValue and testing the result
                    // with Matches against the key text.
                    string[] settings = FileUtils.SplitByChar(lines[lineIndex], '|');
                    for (int k = 0; k < settings.Length; k++)
                    {
                        settings[k] = EnumParser.TrimText<string>(settings[k], 257, 267);
                        if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], '˗', 716), "requestlines=", 425, 401))
                        {
                            // 13 is the length of requestlines=, so the slice keeps only the
                            // value, for example 3,5.
                            settings[k] = OpmlReader.SliceFrom<string>(settings[k], 13, 763, 757);
                            // The pair is read only when a comma appears after the first
                            // character. requestlines=3,5 gives requestStart 3 and requestEnd 5. A
                            // value without a comma leaves both bounds as they were.
                            if (ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 720, 696) > 0 && ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 82, 58) < EncodeStream.GetStringLength<string>(settings[k], 439, 384))
                            {
                                requestStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(settings[k], 0, ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 271, 359), 960, 918));
                                requestEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(settings[k], ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 653, 741) + 1, 409, 407));
                            }
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], 'ǻ', 480), "responselines=", 508, 452))
                        {
                            // 14 is the length of responselines=; the value is parsed like
                            // requestlines.
                            settings[k] = OpmlReader.SliceFrom<string>(settings[k], 14, 577, 591);
                            if (ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 308, 348) > 0 && ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 639, 535) < EncodeStream.GetStringLength<string>(settings[k], 37, 18))
                            {
                                responseStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(settings[k], 0, ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 955, 979), 486, 432));
                                responseEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(settings[k], ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 138, 226) + 1, 619, 613));
                            }
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], 'Ȝ', 519), "responseheaders=", 252, 196))
                        {
                            // 16 is the length of responseheaders=; the value is parsed like
                            // requestlines.
                            settings[k] = OpmlReader.SliceFrom<string>(settings[k], 16, 557, 547);
                            if (ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 158, 246) > 0 && ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 902, 1006) < EncodeStream.GetStringLength<string>(settings[k], 1013, 962))
                            {
                                headersStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(settings[k], 0, ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 489, 385), 637, 555));
                                headersEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(settings[k], ConnectionHandlerBase2.FindTextIndex<string, string>(settings[k], ",", 684, 708) + 1, 551, 553));
                            }
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], '̀', 859), "validaterequest=", 11, 51))
                        {
                            // 16 is the length of validaterequest=. The rest becomes the body
                            // comparison type, which is checked after the walk.
                            validateType = OpmlReader.SliceFrom<string>(settings[k], 16, 64, 78);
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], '˭', 758), "caseinsensitive", 714, 765))
                        {
                            // This flag only affects names and prefixes in the XML comparison and
                            // names in the JSON comparison. Attribute and element values, and text
                            // mode, stay exact.
                            caseSensitive = false;
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], 'Ǣ', 505), "nextdata=", 716, 756))
                        {
                            // 9 is the length of nextdata=. The value is the 1-based line number
                            // of the next block's settings line.
                            nextData = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(settings[k], 9, 650, 644));
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], 'Ȓ', 521), "validateurl=", 352, 344))
                        {
                            // 12 is the length of validateurl=. The expected URL is tested against
                            // Url with Matches, and a mismatch throws at once.
                            string expectedUrl = OpmlReader.SliceFrom<string>(settings[k], 12, 451, 461);
                            if (!TextHelper2.Matches<string, string>(expectedUrl, Url, 468, 483))
                                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("The submitted url does not match the expected url.\r\nSubmitted ", Url, ".\r\nExpected ", expectedUrl, 'Ϥ', 960));
                        }
                        else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(settings[k], 'ʈ', 659), "validatehttpmethod=", 679, 671))
                        {
                            // 19 is the length of validatehttpmethod=. This comparison ignores
                            // case.
                            string expectedMethod = OpmlReader.SliceFrom<string>(settings[k], 19, 63, 49);
                            if (!TextCodec.EqualsIgnoreCase(expectedMethod, Method))
                                throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "The submitted method does not match the expected method. Submitted ", Method, ". Expected ", expectedMethod, "." }, 55, 8));
                        }
                    }

                    // A line without nextdata ends the walk, and its settings are used without
                    // advancing the shared counter. Once the chain is used up, every later request
                    // reuses the last block.
                    if (nextData == -1)
                        break;
                    // The block whose position equals the shared counter serves this request. The
                    // counter then moves on, so the next call stops one block later.
                    if (requestIndex == testRequestIndex)
                    {
                        testRequestIndex++;
                        break;
                    }
                    requestIndex++;
                    lineIndex = nextData - 1;
                }
            }

            string requestText = "";
            string responseText = "";
            bool hasRequest = false;

            if (requestEnd > -1 || requestStart > -1)
            {
                hasRequest = true;
                if (requestEnd <= requestStart - 1 || requestStart - 1 <= -1 || requestEnd > lines.Length)
                    throw new BusException("There is a problem with the test. Please make sure the RequestLines are set properly.");
                for (int i = requestStart - 1; i < requestEnd; i++)
                    requestText = TransferPump.ReplaceText<string, string, string>(requestText, lines[i], "\r\n", '˨', 'ˣ');
            }

            if (headersEnd > -1 || headersStart > -1)
            {
                // The range checks are the same as for requestlines.
                if (headersEnd <= headersStart - 1 || headersStart - 1 <= -1 || headersEnd > lines.Length)
                    throw new BusException("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
                // Each line is split at its first ': '. The name is the text before it and the
                // value is the text after. The name goes through EncodeValue before being stored
                // in FormFields, so GetErrorText can find content-type. Any exception while doing
                // this is reported as a malformed ResponseHeaders setting.
                for (int i = headersStart - 1; i < headersEnd; i++)
                {
                    string line = lines[i];
                    try
                    {
                        string name = TextCodec.Substring(line, 0, ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 73, 33));
                        string value = TextCodec.TailOfString(line, ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 78, 38) + 2);
                        FormFields.Set(TransferEventsBase.EncodeValue<string>(name, '΄', 927), value);
                    }
                    catch (Exception)
                    {
                        throw new BusException("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
                    }
                }
            }

            if (responseEnd > -1 || responseStart > -1)
            {
                // The range checks match the other two; the selected lines are joined with CRLF
                // into responseText.
                if (responseEnd <= responseStart - 1 || responseStart - 1 <= -1 || responseEnd > lines.Length)
                    throw new BusException("There is a problem with the test. Please make sure the ResponseLines are set properly.");
                for (int i = responseStart - 1; i < responseEnd; i++)
                    responseText = TransferPump.ReplaceText<string, string, string>(responseText, lines[i], "\r\n", 'ξ', 'ε');
            }

            // Body validation runs only when requestlines was given. In that case an empty
            // submitted Data fails straight away.
            if (hasRequest)
            {
                if (FileUtils.IsNullOrEmpty(Data))
                    throw new BusException("Component failed to submit postdata when postdata was expected.");

                // xml is recognised through EncodeValue and Matches, while json and text are
                // recognised by lower-casing and exact equality. Any other type throws.
                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(validateType, 'ã', 248), "xml", 169, 158))
                {
                    // Both XML texts are loaded into separate ClientWrapper objects with the same
                    // option and positioned at /[1], where CompareXmlNodes starts. The submitted
                    // Data is the actual side.
                    ClientWrapper submitted = new ClientWrapper();
                    ClientWrapper expected = new ClientWrapper();
                    submitted.ResolveItem("ResolveXPathOnSet=false");
                    expected.ResolveItem("ResolveXPathOnSet=false");
                    submitted.SetItemName(Data);
                    expected.SetItemName(requestText);
                    submitted.AddItem("/[1]");
                    expected.AddItem("/[1]");
                    CompareXmlNodes(submitted, expected, caseSensitive);
                }
                else if (validateType.ToLower().Equals("json"))
                {
                    // JSON uses the same setup, with both sides rooted at /.
                    ConnectionFacade4 submitted = new ConnectionFacade4();
                    ConnectionFacade4 expected = new ConnectionFacade4();
                    submitted.ExcludeFile(Data);
                    expected.ExcludeFile(requestText);
                    submitted.SetFileLock("/");
                    expected.SetFileLock("/");
                    CompareJsonNodes(submitted, expected, caseSensitive);
                }
                else if (validateType.ToLower().Equals("text"))
                {
                    // Text mode ignores leading and trailing whitespace but is otherwise exact,
                    // whatever the caseinsensitive setting says.
                    if (!requestText.Trim().Equals(Data.Trim()))
                        throw new BusException("The submitted request text does not match the expected request text.");
                }
                else
                {
                    throw new BusException(string.Concat("Unable to validate a request of type ", validateType, ". Only XML, JSON, and TEXT are currently supported."));
                }
            }

            // The canned response fills the same fields a live reply would. BinaryBody is the
            // UTF-8 encoding of the joined response lines, even if Charset differs.
            RawBody = responseText;
            BinaryBody = FileUtils.GetUtf8Bytes(responseText);

            // The body goes to the listener in slices of at most 1024 bytes, each passed with
            // direction 1, the slice length and 10. For 2500 bytes, position moves 0 to 1024 to
            // 2048 to 2500, giving slices of 1024, 1024 and 452.
            if (state.Listener != null)
            {
                int start = 0;
                int position = 0;
                while (position < BinaryBody.Length)
                {
                    start = position;
                    position += position + 1024 < BinaryBody.Length ? 1024 : BinaryBody.Length - position;
                    byte[] chunk = new byte[position - start];
                    for (int j = 0; j < chunk.Length; j++)
                        chunk[j] = BinaryBody[start + j];
                    state.Listener.SendBlock(1, position - start, 10, chunk);
                }
            }
        }

        /// <summary>
        /// Recursively compares the elements at both wrappers' current paths and throws
        /// BusException at the first difference. The order is name, prefix, child count, attribute
        /// count, each attribute's name, prefix and value, then element text, then every child.
        /// </summary>
        private void CompareXmlNodes(ClientWrapper actual, ClientWrapper expected, bool caseSensitive)
        {
            // With caseSensitive true, the first clause holds and the raw names must match. With
            // it false, the second clause holds and only the EncodeValue forms are compared. The
            // prefix and attribute checks below use the same pattern.
            bool matches = (caseSensitive || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(expected.GetDefaultTitle(), '̘', 771), TransferEventsBase.EncodeValue<string>(actual.GetDefaultTitle(), 'ǋ', 464), 902, 945))
                && (!caseSensitive || TextHelper2.Matches<string, string>(expected.GetDefaultTitle(), actual.GetDefaultTitle(), 599, 608));
            if (!matches)
                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Element names do not match. Expected ", expected.GetDefaultTitle(), " but found ", actual.GetDefaultTitle(), 'ͮ', 842));

            matches = (caseSensitive || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(expected.GetDefaultName(), 'F', 93), TransferEventsBase.EncodeValue<string>(actual.GetDefaultName(), 'ϕ', 974), 657, 678))
                && (!caseSensitive || TextHelper2.Matches<string, string>(expected.GetDefaultName(), actual.GetDefaultName(), 275, 292));
            if (!matches)
                throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Prefixes do not match. For element ", expected.GetDefaultTitle(), " expected prefix ", expected.GetDefaultName(), " but found ", actual.GetDefaultName() }, 91, 100));

            // Counts are checked before any attribute or child is visited, so the index loops
            // below read the same number of entries on both sides.
            if (expected.GetEntryTotal() != actual.GetEntryTotal())
                throw new BusException(TransferPump.ReplaceText<string, string, string>("Children count does not match for element ", expected.GetDefaultTitle(), ".", 'Ȼ', 'Ȱ'));

            if (expected.GetCount() != actual.GetCount())
                throw new BusException(TransferPump.ReplaceText<string, string, string>("Attribute count does not match for element ", expected.GetDefaultTitle(), ".", 'ǔ', 'ǟ'));

            // Attributes are paired by position, not by name, so the same attributes in a
            // different order fail.
            for (int i = 0; i < expected.GetCount(); i++)
            {
                matches = (!caseSensitive || TextHelper2.Matches<string, string>(expected.GetEntryId(i), actual.GetEntryId(i), 430, 409))
                    && (caseSensitive || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(expected.GetEntryId(i), '̓', 856), TransferEventsBase.EncodeValue<string>(actual.GetEntryId(i), 'ɱ', 618), 133, 178));
                if (!matches)
                    throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Attributes do not match for element ", expected.GetDefaultTitle(), ". Expected attribute named ", expected.GetEntryId(i), " but instead found ", actual.GetEntryId(i), "." }, 359, 344));

                matches = (!caseSensitive || TextHelper2.Matches<string, string>(expected.GetEntryBody(i), actual.GetEntryBody(i), 311, 256))
                    && (caseSensitive || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(expected.GetEntryBody(i), 'φ', 989), TransferEventsBase.EncodeValue<string>(actual.GetEntryBody(i), '̲', 809), 151, 160));
                if (!matches)
                    throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Attribute prefixes do not match for element ", expected.GetDefaultTitle(), " attribute ", expected.GetEntryId(i), ". Expected prefix ", expected.GetEntryBody(i), " but instead found ", actual.GetEntryBody(i), "." }, 12, 51));

                // Attribute values are always compared exactly, whatever the case setting.
                matches = TextHelper2.Matches<string, string>(expected.GetEntryTag(i), actual.GetEntryTag(i), 316, 267);
                if (!matches)
                    throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Attribute values do not match for element ", expected.GetDefaultTitle(), " attribute ", expected.GetEntryId(i), ". Expected value ", expected.GetEntryTag(i), " but instead found ", actual.GetEntryTag(i), "." }, 943, 912));
            }

            // Element text is compared exactly, but the MatchesValue test of the expected text
            // against * can settle the result without that comparison.
            matches = !Extensions.MatchesValue<string, string>(expected.GetDefaultNote(), "*", 480, 502) || TextHelper2.Matches<string, string>(expected.GetDefaultNote(), actual.GetDefaultNote(), 852, 867);
            if (!matches)
                throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Element values do not match. Expected element ", expected.GetDefaultTitle(), " to have value ", expected.GetDefaultNote(), ", but instead found ", actual.GetDefaultNote(), "." }, 979, 1004));

            // Children are addressed 1-based under the expected side's current path; from /[1],
            // the second child is /[1]/[2]. Both sides move there, are compared, and are then
            // moved back to the parent path. This keeps the next sibling's path and the loop's
            // child count read at the parent.
            for (int i = 0; i < expected.GetEntryTotal(); i++)
            {
                string path = expected.GetDefaultId();
                expected.AddItem(string.Concat(new object[] { path, "/[", i + 1, "]" }));
                actual.AddItem(string.Concat(new object[] { path, "/[", i + 1, "]" }));
                CompareXmlNodes(actual, expected, caseSensitive);
                expected.AddItem(path);
                actual.AddItem(path);
            }
        }

        /// <summary>
        /// Uses the same recursive scheme for JSON. GetFileType is compared as the name under the
        /// case flag, GetFileCount as the child count, and GetFileChecksum as the value, always
        /// exactly. There is no attribute step.
        /// </summary>
        private void CompareJsonNodes(ConnectionFacade4 actual, ConnectionFacade4 expected, bool caseSensitive)
        {
            bool matches = (caseSensitive || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(expected.GetFileType(), '̛', 768), TransferEventsBase.EncodeValue<string>(actual.GetFileType(), 'ȯ', 564), 605, 618))
                && (!caseSensitive || TextHelper2.Matches<string, string>(expected.GetFileType(), actual.GetFileType(), 649, 702));
            if (!matches)
                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Element names do not match. Expected ", expected.GetFileType(), " but found ", actual.GetFileType(), 'ι', 925));

            if (expected.GetFileCount() != actual.GetFileCount())
                throw new BusException(TransferPump.ReplaceText<string, string, string>("Children count does not match for element ", expected.GetFileType(), ".", '̓', '̘'));

            matches = TextHelper2.Matches<string, string>(expected.GetFileChecksum(), actual.GetFileChecksum(), 932, 915);
            if (!matches)
                throw new BusException(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Element values do not match. Expected element ", expected.GetFileType(), " to have value ", expected.GetFileChecksum(), ", but instead found ", actual.GetFileChecksum(), "." }, 972, 1011));

            // Children get 1-based paths built from the current GetFileLock path. Each side is set
            // back to the parent path after its recursive call, as in the XML walk.
            for (int i = 0; i < expected.GetFileCount(); i++)
            {
                string path = expected.GetFileLock();
                expected.SetFileLock(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "/[", i + 1, "]" }, 185, 'ú'));
                actual.SetFileLock(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "/[", i + 1, "]" }, 560, 'ɳ'));
                CompareJsonNodes(actual, expected, caseSensitive);
                expected.SetFileLock(path);
                actual.SetFileLock(path);
            }
        }

        /// <summary>
        /// Performs the request. A non-empty __httptestfile input hands the work to
        /// ValidateTestRequest, and nothing is sent. Otherwise configuration runs in a fixed order:
        /// component options, target and authentication, method rewrite, cookies and headers,
        /// proxy, firewall, body, then the send, with logging and disposal in a finally block.
        /// </summary>
        protected internal override void PrepareRequest()
        {
            if (!FileUtils.IsNullOrEmpty(Context.GetInput("__httptestfile")))
            {
                ValidateTestRequest();
                return;
            }

            // The connector passes itself as the component's IMessageWriter, so callbacks from the
            // component reach the Send* methods below and, through them, the listener.
            HttpClientComponent http = new HttpClientComponent((IMessageWriter)this);
            http.LookupHeader("OutBufferSize=0x10100");
            http.LookupHeader("InBufferSize=0x10100");
            http.LookupHeader("SynchronizeEvents=false");
            http.LookupHeader("SSLIncludeCertChain=True");

            // UsePlatformHTTP is read as a boolean that defaults to false, and adds an option only
            // when true.
            bool usePlatformHttp = FileUtils.ParseBool(Context.GetInput("UsePlatformHTTP"), false);
            if (usePlatformHttp)
                http.LookupHeader("UsePlatformHTTPClient=true");
            if (UseManagedSecurity)
                http.LookupHeader("UseManagedSecurityAPI=true");

            http.SetSslEnabled(true);
            http.LookupHeader(PathAndCryptoSupport.JoinPaths<string, string>("UserAgent=", GetProviderBanner(), 117, 82));

            if (!FileUtils.IsNullOrEmpty(RecordToFile))
                http.LookupHeader(TransferPump.ReplaceText<string, string, string>("RecordToFile=\"", RecordToFile, "\"", '̹', '̲'));

            if (!FileUtils.IsNullOrEmpty(ConnectionName))
                http.LookupHeader(TransferPump.ReplaceText<string, string, string>("Authorization=\"", ConnectionName, "\"", 'ƫ', 'Ơ'));

            // Each InternalConfig entry is passed as a separate option string, after the built-in
            // ones, so it can follow up on any of them.
            if (InternalConfig != null && InternalConfig.Length > 0)
            {
                for (int i = 0; i < InternalConfig.Length; i++)
                    http.LookupHeader(InternalConfig[i]);
            }

            // Reply fields are reset before sending. RawBody is cleared, QueryParams gets a fresh
            // table for cookies from SendRecord, and FormFields gets a fresh table for response
            // headers.
            RawBody = null;
            QueryParams = new ObjectTable();
            FormFields = new ObjectTable();
            // Url is handed to SetUserAgent. GetUserAgent later supplies that same value to the
            // send call and to the request log line.
            http.SetUserAgent(Url);

            // Scheme names are matched ignoring case. An unlisted name, including proprietary,
            // leads to no SetAuthScheme call.
            if (!FileUtils.IsNullOrEmpty(AuthScheme))
            {
                if (TextCodec.EqualsIgnoreCase(AuthScheme, "basic"))
                    http.SetAuthScheme(AuthBasic);
                else if (TextCodec.EqualsIgnoreCase(AuthScheme, "digest"))
                    http.SetAuthScheme(AuthDigest);
                else if (TextCodec.EqualsIgnoreCase(AuthScheme, "none"))
                    http.SetAuthScheme(AuthNone);
                else if (TextCodec.EqualsIgnoreCase(AuthScheme, "ntlm"))
                    http.SetAuthScheme(AuthNtlm);
                else if (TextCodec.EqualsIgnoreCase(AuthScheme, "negotiate"))
                    http.SetAuthScheme(AuthNegotiate);
            }

            if (!FileUtils.IsNullOrEmpty(KerberosSpn))
                http.LookupHeader(TransferPump.ReplaceText<string, string, string>("KerberosSPN=\"", KerberosSpn, "\"", 'Ƒ', 'ƚ'));

            // A POST with EncType querystring is sent as GET. Method is rewritten to get, so the
            // body and send branches below take the GET path. The rewrite stays on the Method
            // property after this call, and the form fields from BuildQueryString are combined
            // with Url and ? before being handed to SetUserAgent.
            if (TextCodec.EqualsIgnoreCase(Method, "post"))
            {
                if (!FileUtils.IsNullOrEmpty(EncType) && TextCodec.EqualsIgnoreCase(EncType, "querystring"))
                {
                    Method = "get";
                    http.SetUserAgent(TransferPump.ReplaceText<string, string, string>(Url, "?", BuildQueryString(FormData), '̻', '̰'));
                }
            }

            http.LookupHeader(PathAndCryptoSupport.JoinPaths<string, string>("HTTPVersion=", HttpVersion, 192, 231));

            // Authorization, when set, is opened with FileUtils.OpenRead in the connector's
            // Context, and the result is given to SetOutputStream as a Stream. An open failure
            // becomes a BusException carrying the original message.
            if (Authorization != null)
            {
                object output = null;
                try
                {
                    output = FileUtils.OpenRead(Context, Authorization);
                }
                catch (Exception ex)
                {
                    throw new BusException(ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 776, 859));
                }
                http.SetOutputStream((Stream)output);
            }

            // Redirect policy 1 is used when FollowRedirects is true, otherwise 0. SendFlags also
            // checks FollowRedirects when a redirect is reported.
            if (FollowRedirects)
                http.SetRedirectPolicy(1);
            else
                http.SetRedirectPolicy(0);

            // Each cookie entry is added by name, and its value is cast to string.
            if (Cookies != null && Cookies.CountEntries() > 0)
            {
                ListCursor cursor = Cookies.KeyList() as ListCursor;
                while (cursor.HasNext())
                {
                    string name = (string)cursor.Next();
                    http.AddEntry(name, (string)Cookies.Get(name));
                }
            }

            // Headers are joined as Name: value lines separated by CRLF, with an empty value
            // written as two quote characters. The final CRLF is cut off by taking Length minus 2
            // characters. For example, {A: 1, B: empty} becomes A: 1, CRLF, then B: "".
            if (Headers != null && Headers.CountEntries() > 0)
            {
                TextBuilder headerText = new TextBuilder();
                ListCursor cursor = Headers.KeyList() as ListCursor;
                while (cursor.HasNext())
                {
                    string name = (string)cursor.Next();
                    string value = (string)Headers.Get(name);
                    headerText.Append(name);
                    headerText.Append(": ");
                    if (FileUtils.IsNullOrEmpty(value))
                        headerText.Append("\"\"");
                    else
                        headerText.Append(value);
                    headerText.Append("\r\n");
                }
                http.SetHeader(MonthNameProvider.SubstringOf<string>(EdiHelpers.FormatAsString<object>(headerText, 'W', 17), 0, headerText.Length - 2, 210, 132));
            }

            // IfModifiedSince, Referer, UserName and Password are each passed to their own setter
            // only when not empty. Timeout is passed every time.
            if (!FileUtils.IsNullOrEmpty(IfModifiedSince))
                http.SetLocale(IfModifiedSince);

            http.SetResponseCode(Timeout);

            if (!FileUtils.IsNullOrEmpty(Referer))
                http.SetStorePassword(Referer);
            if (!FileUtils.IsNullOrEmpty(UserName))
                http.SetAcceptLanguage(UserName);
            if (!FileUtils.IsNullOrEmpty(Password))
                http.SetTarget(Password);

            // ProxyAuto equal to true adds an option and calls SetVerified(true). In that case the
            // manual proxy block below is skipped even when ProxyServer is set.
            if (TextHelper2.Matches<string, string>(ProxyAuto, "true", 643, 692))
            {
                http.LookupHeader("RaiseProxyReadErrors=false");
                http.SetVerified(true);
            }

            // Manual proxy settings apply only with a ProxyServer and no automatic proxy. The
            // scheme name maps to the Auth constants through SetTimeout, and unlisted names lead
            // to no call.
            if (!FileUtils.IsNullOrEmpty(ProxyServer) && !TextHelper2.Matches<string, string>(ProxyAuto, "true", 176, 135))
            {
                http.AddQueryParam(ProxyServer, ProxyPort);
                string proxyAuthScheme = GetProxyAuthScheme();
                if (!FileUtils.IsNullOrEmpty(proxyAuthScheme))
                {
                    if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "basic"))
                        http.SetTimeout(AuthBasic);
                    else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "digest"))
                        http.SetTimeout(AuthDigest);
                    else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "proprietary"))
                        http.SetTimeout(AuthProprietary);
                    else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "none"))
                        http.SetTimeout(AuthNone);
                    else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "ntlm"))
                        http.SetTimeout(AuthNtlm);
                    else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme, "negotiate"))
                        http.SetTimeout(AuthNegotiate);
                }

                if (!FileUtils.IsNullOrEmpty(ProxyUser))
                    http.SetKeyStore(ProxyUser);
                if (!FileUtils.IsNullOrEmpty(ProxyPassword))
                    http.SetVersion(ProxyPassword);

                // GetProxyAuthToken, when not empty, is passed as a ProxyAuthorization option
                // after the user and password setters.
                string proxyAuthToken = GetProxyAuthToken();
                if (!FileUtils.IsNullOrEmpty(proxyAuthToken))
                    http.LookupHeader(PathAndCryptoSupport.JoinPaths<string, string>("ProxyAuthorization=", proxyAuthToken, 125, 90));

                // The proxy SSL type names auto, always, never and tunnel map to 0 to 3. Any other
                // name leads to no SetMode call.
                string proxySslType = GetProxySslType();
                if (TextCodec.EqualsIgnoreCase(proxySslType, "auto"))
                    http.SetMode(0);
                else if (TextCodec.EqualsIgnoreCase(proxySslType, "always"))
                    http.SetMode(1);
                else if (TextCodec.EqualsIgnoreCase(proxySslType, "never"))
                    http.SetMode(2);
                else if (TextCodec.EqualsIgnoreCase(proxySslType, "tunnel"))
                    http.SetMode(3);
            }

            // Firewall settings are applied after the proxy block and start with ResetHeaders. The
            // type names none, tunnel, socks4 and socks5 map to 0 to 3, and other names lead to no
            // SetProxyType call.
            string firewallServer = GetFirewallServer();
            if (!FileUtils.IsNullOrEmpty(firewallServer))
            {
                http.ResetHeaders();
                http.SetProxyHost(GetFirewallServer());
                http.SetProxyPort(GetFirewallPort());
                string firewallUser = GetFirewallUser();
                if (!FileUtils.IsNullOrEmpty(firewallUser))
                {
                    http.SetProxyPassword(firewallUser);
                    http.SetProxyUser(GetFirewallPassword());
                }

                string firewallType = GetFirewallType();
                if (TextCodec.EqualsIgnoreCase(firewallType, "none"))
                    http.SetProxyType(0);
                else if (TextCodec.EqualsIgnoreCase(firewallType, "tunnel"))
                    http.SetProxyType(1);
                else if (TextCodec.EqualsIgnoreCase(firewallType, "socks4"))
                    http.SetProxyType(2);
                else if (TextCodec.EqualsIgnoreCase(firewallType, "socks5"))
                    http.SetProxyType(3);
            }

            // Data is encoded in Charset once and used as is for PATCH and PUT, with ContentType
            // passed to SetRealm.
            byte[] body = FileUtils.GetEncodedBytes(Data, Charset);
            if (TextCodec.EqualsIgnoreCase(Method, "patch"))
            {
                http.SetContentType("PATCH");
                http.SetRealm(ContentType);
                http.SetPayload(body);
            }
            else if (TextCodec.EqualsIgnoreCase(Method, "put"))
            {
                http.SetContentType("PUT");
                http.SetRealm(ContentType);
                http.SetPayload(body);
            }
            else if (TextCodec.EqualsIgnoreCase(Method, "post"))
            {
                // ContentType goes to SetRealm first; the multipart branch then replaces it with
                // its own boundary value.
                http.SetRealm(ContentType);
                if (TextCodec.EqualsIgnoreCase(EncType, "querystring"))
                {
                    http.SetUserAgent(TransferPump.ReplaceText<string, string, string>(Url, "?", BuildQueryString(FormData), 'τ', 'Ϗ'));
                    http.SetContentType("GET");
                }
                else if (TextCodec.EqualsIgnoreCase(EncType, "multipartformdata"))
                {
                    // The multipart body is laid out as a single LF, the Digest bytes, an LF, then
                    // the BuildFormData output, which repeats the Digest after every field. With
                    // one field f=v, the body reads LF, --Boundary, LF, the Content-Disposition
                    // line for f, a blank line, v, LF, --Boundary, LF.
                    if (FileUtils.IsNullOrEmpty(Boundary))
                        InitBoundary();
                    http.SetContentType("POST");
                    http.SetRealm(TransferPump.ReplaceText<string, string, string>("multipart/form-data; boundary=\"", Boundary, "\"", '˵', '˾'));
                    body = new byte[1];
                    body[0] = 10;
                    int offset = body.Length;
                    body = ResizeArray(body, body.Length + Digest.Length + 1);
                    CopyInto(Digest, body, offset);
                    body[body.Length - 1] = 10;
                    byte[] formBytes = FileUtils.GetEncodedBytes(BuildFormData(FormData), Charset);
                    offset = body.Length;
                    body = ResizeArray(body, body.Length + formBytes.Length);
                    CopyInto(formBytes, body, offset);
                    http.SetPayload(body);
                }
                else
                {
                    // Data takes priority. Only when it encodes to nothing are the form fields
                    // sent as a query-string body, and application/x-www-form-urlencoded is set
                    // only when no content type was given.
                    http.SetContentType("POST");
                    if (body == null || body.Length == 0)
                        body = FileUtils.GetEncodedBytes(BuildQueryString(FormData), Charset);
                    string contentType = http.GetRealm();
                    if (FileUtils.IsNullOrEmpty(contentType))
                        http.SetRealm("application/x-www-form-urlencoded");
                    http.SetPayload(body);
                }
            }
            else if (TextCodec.EqualsIgnoreCase(Method, "get"))
            {
                http.SetContentType("GET");
            }
            else if (TextCodec.EqualsIgnoreCase(Method, "delete"))
            {
                http.SetContentType("DELETE");
            }
            else if (TextCodec.EqualsIgnoreCase(Method, "upload"))
            {
                // The upload body starts with the Digest and an LF. The encoded form fields follow
                // when RequestBuffer is non-empty. ResponseBuffer comes last, holding the file
                // parts added by SetRequestHeader, each already ending with the delimiter.
                if (FileUtils.IsNullOrEmpty(Boundary))
                    InitBoundary();
                http.SetContentType("POST");
                http.SetRealm(TransferPump.ReplaceText<string, string, string>("multipart/form-data; boundary=\"", Boundary, "\"", 'ɧ', 'ɬ'));
                byte[] upload = new byte[0];
                upload = ResizeArray(upload, Digest.Length + 1);
                CopyInto(Digest, upload, 0);
                upload[Digest.Length] = 10;
                if (RequestBuffer != null && RequestBuffer.Length > 0)
                {
                    int offset = upload.Length;
                    byte[] formBytes = FileUtils.GetEncodedBytes(BuildFormData(FormData), Charset);
                    upload = ResizeArray(upload, upload.Length + formBytes.Length);
                    CopyInto(formBytes, upload, offset);
                }
                if (ResponseBuffer != null && ResponseBuffer.Length > 0)
                {
                    int offset = upload.Length;
                    upload = ResizeArray(upload, upload.Length + ResponseBuffer.Length);
                    CopyInto(ResponseBuffer, upload, offset);
                }
                http.SetPayload(upload);
            }

            try
            {
                try
                {
                    // SetContentLength(0L) runs first. The request log line then records the
                    // trimmed method and the target from GetUserAgent.
                    http.SetContentLength(0L);
                    if (!FileUtils.IsNullOrEmpty(LogFile))
                    {
                        SinkEventSession.Find(LogFile).WriteEntryWithFields(2, "[Request] {0} {1}", new string[] { EnumParser.TrimText<string>(Method, 1000, 993), http.GetUserAgent() });
                    }

                    // The send call depends on Method: get, head and put each have their own
                    // setter. Every other method, including post, patch, delete and upload, goes
                    // through SetSessionName.
                    if (TextCodec.EqualsIgnoreCase(Method, "get"))
                        http.SetSessionKey(http.GetUserAgent());
                    else if (TextCodec.EqualsIgnoreCase(Method, "head"))
                        http.SetSessionToken(http.GetUserAgent());
                    else if (TextCodec.EqualsIgnoreCase(Method, "put"))
                        http.SetSessionValue(http.GetUserAgent());
                    else
                        http.SetSessionName(http.GetUserAgent());

                    BinaryBody = http.GetResponseBody();
                    // Response header lines come from GetContentEncoding split on CRLF. Each line
                    // containing ': ' is split at its first occurrence, and the name passes
                    // through EncodeValue before being stored in FormFields.
                    string[] responseHeaders = FileUtils.SplitByString(http.GetContentEncoding(), "\r\n");
                    for (int i = 0; i < responseHeaders.Length; i++)
                    {
                        string line = responseHeaders[i];
                        if (ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 462, 422) > -1)
                        {
                            string value = TextCodec.TailOfString(line, ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 17, 121) + 2);
                            string name = TextCodec.Substring(line, 0, ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 720, 696));
                            // Set-Cookie lines are left out of FormFields, because cookies are
                            // kept in QueryParams by SendRecord.
                            if (!TextCodec.EqualsIgnoreCase(name, "Set-Cookie"))
                                FormFields.Set(TransferEventsBase.EncodeValue<string>(name, '\u0088', 147), value);
                        }
                    }

                    // The reply charset is taken from the content-type header just stored, read
                    // through GetErrorText. If it is absent, or decoding with it throws, the
                    // connector's Charset is used instead.
                    string charset = ParseCharset(GetErrorText());
                    if (!FileUtils.IsNullOrEmpty(charset))
                    {
                        try
                        {
                            RawBody = FileUtils.DecodeBytes(BinaryBody, charset);
                        }
                        catch (Exception)
                        {
                            RawBody = FileUtils.DecodeBytes(BinaryBody, Charset);
                        }
                    }
                    else
                    {
                        RawBody = FileUtils.DecodeBytes(BinaryBody, Charset);
                    }
                }
                catch (Exception ex)
                {
                    // On any failure RawBody still receives whatever body the component holds
                    // before the error is rethrown as a BusException, so an error page stays
                    // readable.
                    RawBody = FileUtils.DecodeBytes(http.GetResponseBody(), Charset);
                    throw new BusException(ex);
                }
            }
            finally
            {
                // Logging runs whether or not the send succeeded, and the component is disposed
                // afterwards in every case.
                if (!FileUtils.IsNullOrEmpty(LogFile))
                {
                    SinkEventSession.Find(LogFile).WriteEntryWithFields(2, "[Response] {0}", new string[] { http.GetSignatureComment() });

                    TextBuilder log = new TextBuilder();
                    if (!FileUtils.IsNullOrEmpty(ConnectionId))
                        log.Append("\t[Connection: ").Append(ConnectionId).Append("]\t");
                    log.Append("[Request]\r\n[HTTP Headers]\r\n");
                    log.Append("HTTP Auth Scheme: ").Append((object)http.GetAuthScheme());
                    log.Append("\r\nUser: ").Append(http.GetAcceptLanguage());
                    log.Append("\r\nPassword: ").Append(FileUtils.ReplaceIfNotEmpty(http.GetTarget(), ".", "*")).Append("\r\n");
                    // This note is written only for NTLM with no user and no password. The extra
                    // 401 line depends on the status code recorded by SendCode, SendNotice or
                    // SendEvent.
                    if (http.GetAuthScheme() == AuthNtlm && FileUtils.IsNullOrEmpty(http.GetAcceptLanguage()) && FileUtils.IsNullOrEmpty(http.GetTarget()))
                    {
                        log.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");
                        if (state.StatusCode == 401)
                            log.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
                    }
                    log.Append(http.LookupHeader("SentHeaders"));
                    // Request and response bodies are logged only when UseCache is set or
                    // Verbosity is 4 or more. Header text is logged every time.
                    if (UseCache || Verbosity >= 4)
                    {
                        byte[] sent = http.GetPayload();
                        if (sent != null)
                            log.Append(FileUtils.BytesToUtf8(sent));
                    }
                    log.Append("\r\n");
                    SinkEventSession.Find(LogFile).WriteEntryNoFields(3, EdiHelpers.FormatAsString<object>(log, 'ϵ', 947));

                    // The same builder is emptied and reused for the response entry.
                    log.Length = 0;
                    if (!FileUtils.IsNullOrEmpty(ConnectionId))
                        log.Append(string.Concat("\t[Connection: ", ConnectionId, "]\t"));
                    log.Append("[Response]\r\n[HTTP Headers]\r\n").Append(http.GetSignatureComment()).Append("\r\n").Append(http.GetContentEncoding());
                    if (UseCache || Verbosity >= 4)
                    {
                        byte[] received = http.GetResponseBody();
                        if (received != null)
                            log.Append(FileUtils.BytesToUtf8(received));
                    }
                    SinkEventSession.Find(LogFile).WriteEntryNoFields(3, log.ToString());
                }
                http.Dispose();
            }
        }

        /// <summary>
        /// Finds the charset parameter in a content-type value by splitting it on ; and trimming
        /// each part. The first part that passes the charset test and splits on = into exactly two
        /// pieces supplies the trimmed right-hand piece. For example, text/html; charset=utf-8
        /// gives utf-8. Callers here test the result with FileUtils.IsNullOrEmpty to decide whether
        /// a charset was found.
        /// </summary>
        public string ParseCharset(string contentType)
        {
            string charset = "";
            if (contentType != null && Extensions.MatchesValue<string, string>(contentType, "", 118, 96))
            {
                string[] parts = TextCodec.SplitSimple(contentType, ";");
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = EnumParser.TrimText<string>(parts[i], 1023, 1013);
                    if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(part, 'k', 112), "charset", 205, 245))
                    {
                        string[] pair = TextCodec.SplitSimple(part, "=");
                        if (pair.Length == 2)
                        {
                            charset = EnumParser.TrimText<string>(pair[1], 87, 93);
                            break;
                        }
                    }
                }
            }
            return charset;
        }

        /// <summary>
        /// Builds HTTP/version code reason from the last values recorded by the callbacks, for
        /// example HTTP/1.1 404 Not Found. Before any reply, it reads HTTP/1.1 0 followed by the
        /// constructor's Tag.
        /// </summary>
        public override string GetStatusLine()
        {
            TextBuilder line = new TextBuilder();
            line.Append("HTTP/");
            line.Append(responseHttpVersion);
            line.Append(" ");
            line.Append((object)state.StatusCode);
            line.Append(" ");
            line.Append(Tag);
            return EdiHelpers.FormatAsString<object>(line, 'ʶ', 752);
        }

        /// <summary>
        /// Returns text built exactly as GetStatusLine builds it.
        /// </summary>
        public override string GetContentType()
        {
            TextBuilder line = new TextBuilder();
            line.Append("HTTP/");
            line.Append(responseHttpVersion);
            line.Append(" ");
            line.Append((object)state.StatusCode);
            line.Append(" ");
            line.Append(Tag);
            return EdiHelpers.FormatAsString<object>(line, 'ǚ', 412);
        }

        public override int GetStatusCode()
        {
            return state.StatusCode;
        }

        /// <summary>
        /// Reads the content-type entry that the response header loops store in FormFields. A
        /// missing entry, or one that is not a string, gives null.
        /// </summary>
        public override string GetErrorText()
        {
            object value = FormFields.Get("content-type");
            if (value is string)
                return (string)value;
            return null;
        }

        public override string ReadResponse()
        {
            return RawBody;
        }

        public override byte[] GetResponseBytes()
        {
            return BinaryBody;
        }

        /// <summary>
        /// The stream is built by re-encoding RawBody in Charset, not from BinaryBody, so its bytes
        /// can differ from the received ones when the reply used another charset. It returns null
        /// while RawBody is null.
        /// </summary>
        public override Stream GetResponseStream()
        {
            if (RawBody == null)
                return null;
            return new MemoryStream(FileUtils.GetEncodedBytes(RawBody, Charset));
        }

        /// <summary>
        /// The list is created once per connector and nothing in this class clears it. Lines added
        /// by SendCommand therefore accumulate across requests.
        /// </summary>
        public UntypedList GetResponseHeaders()
        {
            return state.Headers;
        }

        /// <summary>
        /// CachedBytes is set to the server certificate by SendBinary and cleared only by the
        /// constructors.
        /// </summary>
        public byte[] GetRequestBody()
        {
            return CachedBytes;
        }

        /// <summary>
        /// Builds one multipart part per field: a Content-Disposition header naming the field, a
        /// blank line, the value after EscapeSingleQuote, then LF, the decoded Digest and LF. The
        /// result therefore ends with a delimiter, which PrepareRequest relies on when placing it
        /// after the opening delimiter. An empty table gives no parts.
        /// </summary>
        private string BuildFormData(ObjectTable fields)
        {
            TextBuilder form = new TextBuilder();
            ListCursor cursor = fields.KeyList() as ListCursor;
            while (cursor.HasNext())
            {
                string name = (string)cursor.Next();
                string header = TransferPump.ReplaceText<string, string, string>("Content-Disposition: form-data; name=\"", name, "\"\n\n", 'ʞ', 'ʕ');
                if (FileUtils.IsNullOrEmpty(Boundary))
                    InitBoundary();
                form.Append(header);
                form.Append(FileUtils.EscapeSingleQuote((string)fields.Get(name)));
                form.Append('\n');
                form.Append(FileUtils.DecodeBytes(Digest, Charset));
                form.Append('\n');
            }
            return EdiHelpers.FormatAsString<object>(form, 'ˀ', 646);
        }

        /// <summary>
        /// Appends one file part to ResponseBuffer, which must already exist because its Length is
        /// read first. The part holds the header naming the field and file as
        /// application/octet-stream, the file bytes, then LF, Digest and LF. If the file read
        /// fails, the header bytes already appended stay in ResponseBuffer before the BusException
        /// is thrown.
        /// </summary>
        public override void SetRequestHeader(string name, string fileName)
        {
            string header = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Content-Disposition: form-data; name=\"", name, "\"; filename=\"", fileName, "\"\nContent-Type: application/octet-stream\n\n" }, 566, 521);
            int offset = ResponseBuffer.Length;
            if (FileUtils.IsNullOrEmpty(Boundary))
                InitBoundary();

            byte[] headerBytes = FileUtils.GetEncodedBytes(header, Charset);
            ResponseBuffer = ResizeArray(ResponseBuffer, ResponseBuffer.Length + headerBytes.Length);
            CopyInto(headerBytes, ResponseBuffer, offset);

            byte[] fileBytes = new byte[0];
            try
            {
                fileBytes = FileUtils.ReadAllBytes(Context, fileName);
            }
            catch (Exception ex)
            {
                throw new BusException(ex);
            }

            offset = ResponseBuffer.Length;
            ResponseBuffer = ResizeArray(ResponseBuffer, ResponseBuffer.Length + fileBytes.Length);
            CopyInto(fileBytes, ResponseBuffer, offset);

            offset = ResponseBuffer.Length;
            // Two extra bytes make room for the LFs around the Digest. The closing LF lands at
            // offset plus Digest.Length plus 1, which is the last index.
            ResponseBuffer = ResizeArray(ResponseBuffer, ResponseBuffer.Length + Digest.Length + 2);
            ResponseBuffer[offset] = 10;
            CopyInto(Digest, ResponseBuffer, offset + 1);
            ResponseBuffer[Digest.Length + offset + 1] = 10;
        }

        /// <summary>
        /// Records the code and text for GetStatusLine after forwarding them, so the status is kept
        /// even without a listener.
        /// </summary>
        public void SendCode(int code, string text)
        {
            if (state.Listener != null)
                state.Listener.SendCode(code, text);
            state.StatusCode = code;
            Tag = text;
        }

        /// <summary>
        /// Only forwards to the listener; without a listener, the call does nothing. Acknowledge,
        /// SendStatus, SendPair, Reset and SendBlock follow the same pattern.
        /// </summary>
        public void SendFrame(string name, int code, string text)
        {
            if (state.Listener != null)
                state.Listener.SendFrame(name, code, text);
        }

        public void SendStatus(int code, string text)
        {
            if (state.Listener != null)
                state.Listener.SendStatus(code, text);
        }

        public void Acknowledge(int code)
        {
            if (state.Listener != null)
                state.Listener.Acknowledge(code);
        }

        /// <summary>
        /// The listener always gets the notice. Status and Tag are updated only when
        /// FileUtils.IsFalse() returns false.
        /// </summary>
        public void SendNotice(int code, string text)
        {
            if (state.Listener != null)
                state.Listener.SendNotice(code, text);
            if (!FileUtils.IsFalse())
            {
                state.StatusCode = code;
                Tag = text;
            }
        }

        public void SendPair(string name, string value)
        {
            if (state.Listener != null)
                state.Listener.SendPair(name, value);
        }

        /// <summary>
        /// When FollowRedirects is true, this sets flags[0] to true after the listener has seen the
        /// flags. It then passes FormFields and QueryParams to ClearTable, so header and cookie
        /// values from the redirecting reply are handled before the next one arrives.
        /// </summary>
        public void SendFlags(string location, bool[] flags)
        {
            if (state.Listener != null)
                state.Listener.SendFlags(location, flags);
            if (FollowRedirects)
            {
                flags[0] = true;
                TripleDesHelper.ClearTable<Hashtable>(FormFields, 836, 'ͥ');
                TripleDesHelper.ClearTable<Hashtable>(QueryParams, 337, 'Ű');
            }
        }

        /// <summary>
        /// Builds the cookie text from the value plus the expires, domain and path attributes when
        /// given, and secure when set. The text is stored in QueryParams under the cookie name.
        /// </summary>
        public void SendRecord(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (state.Listener != null)
                state.Listener.SendRecord(name, value, expires, domain, path, secure);

            string cookie = value;
            if (!FileUtils.IsNullOrEmpty(expires))
                cookie = TransferPump.ReplaceText<string, string, string>(cookie, "; expires=", expires, 'ȑ', 'Ț');
            if (!FileUtils.IsNullOrEmpty(domain))
                cookie = TransferPump.ReplaceText<string, string, string>(cookie, "; domain=", domain, 'ã', 'è');
            if (!FileUtils.IsNullOrEmpty(path))
                cookie = TransferPump.ReplaceText<string, string, string>(cookie, "; path=", path, 'ǽ', 'Ƕ');
            if (secure)
                cookie = PathAndCryptoSupport.JoinPaths<string, string>(cookie, "; secure", 561, 534);

            // The first cookie with a name is stored as a string. A second one turns the entry
            // into an UntypedList holding the old and new text, and later ones are added to that
            // list. For example, two sid cookies give a list of two strings.
            if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(QueryParams, name, 408, 'ǃ'))
            {
                if (QueryParams.Get(name) is UntypedList)
                {
                    SessionHandler.CollectState<ArrayList, object>((UntypedList)QueryParams.Get(name), cookie, 347, 318);
                }
                else
                {
                    UntypedList values = new UntypedList();
                    SessionHandler.CollectState<ArrayList, object>(values, (string)QueryParams.Get(name), 883, 790);
                    SessionHandler.CollectState<ArrayList, object>(values, cookie, 480, 389);
                    QueryParams.RemoveKey(name);
                    QueryParams.Set(name, values);
                }
            }
            else
            {
                QueryParams.Set(name, cookie);
            }
        }

        /// <summary>
        /// Called with the reply's status line parts. These become the version, code and reason
        /// that GetStatusLine reports.
        /// </summary>
        public void SendEvent(string version, int code, string text)
        {
            if (state.Listener != null)
                state.Listener.SendEvent(version, code, text);
            responseHttpVersion = version;
            state.StatusCode = code;
            Tag = text;
        }

        public void Reset(int code)
        {
            if (state.Listener != null)
                state.Listener.Reset(code);
        }

        public void SendBlock(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (state.Listener != null)
                state.Listener.SendBlock(direction, bytesTransferred, percentDone, text);
        }

        /// <summary>
        /// Each raw header line is also added to state.Headers, which GetResponseHeaders returns.
        /// </summary>
        public void SendCommand(string header)
        {
            if (state.Listener != null)
                state.Listener.SendCommand(header);
            SessionHandler.CollectState<ArrayList, object>(state.Headers, header, 824, 861);
        }

        /// <summary>
        /// Lets SslCertificateCommand decide acceptance from the context and the current accept[0].
        /// If validation throws, accept[0] keeps its incoming value. The listener sees the decision
        /// and can change it. Afterwards, the certificate goes to CachedBytes, the issuer to Accept
        /// and the subject to AcceptLanguage.
        /// </summary>
        public void SendBinary(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            try
            {
                accept[0] = SslCertificateCommand.ValidateCertificate(Context, certificate, accept[0]);
            }
            catch (Exception)
            {
            }
            if (state.Listener != null)
                state.Listener.SendBinary(certificate, subject, issuer, status, accept);
            CachedBytes = certificate;
            Accept = issuer;
            AcceptLanguage = subject;
        }

        /// <summary>
        /// Returns a new array of the requested size holding the first min(size, source length)
        /// bytes, with the rest left zero. Resizing [1,2,3] to 5 gives [1,2,3,0,0], and to 2 gives
        /// [1,2].
        /// </summary>
        public byte[] ResizeArray(byte[] source, int size)
        {
            byte[] result = new byte[size];
            int count = size < source.Length ? size : source.Length;
            for (int i = 0; i < count; i++)
                result[i] = source[i];
            return result;
        }

        /// <summary>
        /// Copies at most as many bytes as fit from offset to the end of target. Copying 4 bytes at
        /// offset 8 into a 10-byte target writes only 2. An offset at or past the end copies
        /// nothing.
        /// </summary>
        public void CopyInto(byte[] source, byte[] target, int offset)
        {
            int count = target.Length - offset;
            count = count < source.Length ? count : source.Length;
            for (int i = 0; i < count; i++)
                target[offset + i] = source[i];
        }

        public string GetProviderBanner()
        {
            return ProviderBanner;
        }

        public void SetProviderBanner(string banner)
        {
            ProviderBanner = banner;
        }

        /// <summary>
        /// The listener receives every forwarded callback. Null turns forwarding off while status,
        /// cookie and header recording continue.
        /// </summary>
        public void SetListener(IMessageWriter listener)
        {
            state.Listener = listener;
        }

        /// <summary>
        /// Shared by all instances. It counts how many test-file blocks have been served, and only
        /// ResetMockIndex sets it back.
        /// </summary>
        private static int testRequestIndex = 0;
    }
}
