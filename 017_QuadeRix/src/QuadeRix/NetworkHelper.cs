/*
 * Gathers networking and text I/O helpers around a ConnectionException that carries an integer
 * error code. NetworkHelper resolves host names to an IPv4 or IPv6 address, reads socket
 * endpoints, searches ElementList instances and opens readers and writers over StreamWrapper
 * objects. Failures during name resolution are rethrown as ConnectionException, whose constructors
 * work out a code and a message from the inner exception. PreambleEncoding passes every count and
 * conversion call, together with a wrapped Encoding, to a helper and decides for itself whether a
 * preamble is reported. MatchEnumerator walks a regex MatchCollection over its input string and,
 * through a shared state object, rebuilds the string with each match replaced by expanded text.
 */
namespace QuadeRix
{
    /// <summary>
    /// Exception whose error code is fixed at construction; all constructors chain down to the
    /// three-argument one, so a code and a message are derived from an inner exception when the
    /// caller gives none.
    /// </summary>
    internal class ConnectionException : System.Exception
    {
        public const int UnknownCode = -1;
        /// <summary>
        /// Same value as the literal 0 that the message-only constructor passes.
        /// </summary>
        public const int NoErrorCode = 0;
        public const int ArgumentErrorCode = 699;
        /// <summary>
        /// Code that ResolveErrorCode assigns to any inner exception that is neither a
        /// ConnectionException nor a SocketException.
        /// </summary>
        public const int DefaultErrorCode = 700;

        /// <summary>
        /// Written only by the root constructor and read back through ReadErrorCode.
        /// </summary>
        private int errorCode = 0;

        public static string GetExceptionText(System.Exception a)
        {
            string message = ExceptionMessageReader.GetExceptionMessage<System.Exception>(a, 215, 132);
            return message;
        }

        /// <summary>
        /// Returns the exception text, and when b is true also strips leading and trailing spaces,
        /// tabs, carriage returns and line feeds; a null text is returned unchanged whatever b is.
        /// </summary>
        public static string GetTrimmedMessage(System.Exception a, bool b)
        {
            string message = GetExceptionText(a);
            if (message != null && b)
            {
                int start = 0;
                // end is the index of the last character, so an empty message gives -1 and both
                // loops are skipped.
                int end = EncodeStream.GetStringLength<string>(message, 920, 943) - 1;
                // Advances start past whitespace; the start <= end bound stops it from running off
                // the end when the message is all whitespace.
                for (; start <= end; start++)
                {
                    if (DotStuffedReader.CharAt<string>(message, start, 'ϳ', 995) == ' ' ||
                    DotStuffedReader.CharAt<string>(message, start, 'f', 118) == '\t' ||
                    DotStuffedReader.CharAt<string>(message, start, 'Ź', 361) == '\r' ||
                    DotStuffedReader.CharAt<string>(message, start, 'Œ', 322) == '\n')
                        continue;
                    break;
                }
                // Moves end back over whitespace without crossing below start; for "  ab\n" start
                // stops at 2 and end at 3.
                for (; start <= end; end--)
                {
                    if (DotStuffedReader.CharAt<string>(message, end, 'Ƭ', 444) == ' ' ||
                    DotStuffedReader.CharAt<string>(message, end, 'Ɏ', 606) == '\t' ||
                    DotStuffedReader.CharAt<string>(message, end, '{', 107) == '\r' ||
                    DotStuffedReader.CharAt<string>(message, end, '˭', 765) == '\n')
                        continue;
                    break;
                }
                // A message made only of whitespace leaves start past end and becomes the empty
                // string; otherwise end + 1 is passed so the last kept character is included, e.g.
                // start 2 and end 3 keep "ab".
                if (start <= end)
                    message = EncodingHelper.Substring(message, start, end + 1);
                else
                    message = "";
            }
            return message;
        }

        public static int GetErrorCode(System.Exception a)
        {
            int code = ResolveErrorCode(a);
            return code;
        }

        /// <summary>
        /// Chooses the code by exception type: a ConnectionException reports its own virtual
        /// ReadErrorCode, a SocketException is handed to SocketErrorCode.q, and any other exception
        /// gets DefaultErrorCode (700). The two-argument constructor also uses it, so a wrapped
        /// exception's code carries over.
        /// </summary>
        private static int ResolveErrorCode(System.Exception a)
        {
            int code;
            if (a is ConnectionException)
                code = ((ConnectionException)a).ReadErrorCode();
            else if (a is System.Net.Sockets.SocketException)
                code = SocketErrorCode.q<System.Runtime.InteropServices.ExternalException>
                ((System.Net.Sockets.SocketException)a, 'ĺ', 319);
            else
                code = DefaultErrorCode;
            return code;
        }

        /// <summary>
        /// Used by the single-argument constructor: an inner ConnectionException lends its own
        /// Describe text, while any other exception's text is prefixed with "System error: ".
        /// </summary>
        private static string BuildMessage(System.Exception a)
        {
            System.ICloneable message;
            if (a is ConnectionException)
                message = ((ConnectionException)a).Describe();
            else
                message = PathAndCryptoSupport.JoinPaths<string, string>("System error: ", GetExceptionText(a), 211, 244);
            return message as string;
        }

        /// <summary>
        /// Root constructor reached by every other overload; message and inner exception go to
        /// System.Exception, the code to errorCode.
        /// </summary>
        public ConnectionException(System.Exception a, int b, string f)
        : base(f, a)
        {
            this.errorCode = b;
        }

        /// <summary>
        /// Sets a code and message with no inner exception.
        /// </summary>
        public ConnectionException(int a, string b)
        : this(null, a, b)
        {
        }

        /// <summary>
        /// Message-only form; the code is 0, matching NoErrorCode.
        /// </summary>
        public ConnectionException(string a)
        : this(0, a)
        {
        }

        /// <summary>
        /// Takes the code from the inner exception through ResolveErrorCode, so wrapping a
        /// ConnectionException with code 699 yields 699 again.
        /// </summary>
        public ConnectionException(System.Exception a, string b)
        : this(a, ResolveErrorCode(a), b)
        {
        }

        /// <summary>
        /// Derives both parts from the inner exception: BuildMessage supplies the message, then the
        /// two-argument overload resolves the code.
        /// </summary>
        public ConnectionException(System.Exception a)
        : this(a, BuildMessage(a))
        {
        }

        /// <summary>
        /// Virtual, so ResolveErrorCode picks up a subclass override when such an exception is
        /// wrapped.
        /// </summary>
        public virtual int ReadErrorCode()
        {
            int code = this.errorCode;
            return code;
        }

        /// <summary>
        /// Virtual text source that BuildMessage uses when this exception becomes the inner
        /// exception of a new one.
        /// </summary>
        public virtual string Describe()
        {
            string message = ExceptionMessageReader.GetExceptionMessage<System.Exception>(
            this, 799, 844);
            return message;
        }
    }

    /// <summary>
    /// Holds only static helpers; the public constructor does nothing.
    /// </summary>
    internal sealed class NetworkHelper
    {
        public static long UnixTimeMillis()
        {
            long millis;
            System.DateTime now = OpmlReader.GetTimestamp(145, 150);
            // After the fixed offset is subtracted, dividing by 10000 turns a count of
            // 100-nanosecond ticks into milliseconds.
            millis = (MimeEnvelope.GetTicks(ref now, 699, 674) -
            621355968000000000L)/10000;
            return millis;
        }

        public static void CopyBuffer(byte[] a, int b, byte[] d, int f, int h)
        {
            ArrayCopier.o<System.Array, System.Array>(a, b, d,
            f, h, 617, 'Ȍ');
        }

        public static System.Threading.Thread CreateWorkerThread()
        {
            System.Threading.Thread thread = (System.Threading.Thread)EdiWriter2.a(
            422, 441);
            return thread;
        }

        public static void ReleaseObject(object a)
        {
            AesKeySettings.PulseWaiters<object>(a, 562, 622);
        }

        public static void ReleaseObjectTimed(object a, int b)
        {
            ConnectionSettings4.WaitOnLock<object>(a, b, 825, 855);
        }

        public static void DisposeObject(object a)
        {
            MelmeTro.pub.public_rst.WaitOnLock<object>(a, 'ˡ', '˘');
        }

        public static string ReadStatusText()
        {
            object text = MelmeTro.status_rst.BuildHostToken(876, 779);
            return (string) text;
        }

        /// <summary>
        /// True only for the InterNetworkV6 family; every other family counts as not IPv6.
        /// </summary>
        public static bool IsIPv6(System.Net.IPAddress a)
        {
            bool result = MelmeTro.api.importProfiles_rsb.GetAddressFamily<System.Net.IPAddress>(a, 'Ȧ', 'ɥ') == System.Net.Sockets.AddressFamily.InterNetworkV6;
            return result;
        }

        /// <summary>
        /// Resolves host a and returns the first address of the wanted family in lookup order: IPv6
        /// when b is true, otherwise the first address that is not IPv6.
        /// </summary>
        public static System.Net.IPAddress ResolveIPAddress(string a, bool b)
        {
            System.Net.IPAddress[] addresses = null;
            try
            {
                // Any exception from the lookup is wrapped, so callers catch only
                // ConnectionException; its code comes from the wrapped exception, for instance a
                // SocketException's code.
                addresses = (System.Net.IPAddress[])TransferTaskBase.ResolveHostAddresses<string>(a, 'Ɛ', 'ǩ');
            }
            catch(System.Exception ex)
            {
                throw new ConnectionException(ex);
            }
            // Each address is tested once, and the first one that fits b ends the search.
            for (int i = 0; i < addresses.Length; i++)
            {
                if (b && IsIPv6(addresses[i]))
                    return addresses[i];
                else if (!b && !IsIPv6(addresses[i]))
                    return addresses[i];
                else
                    continue;
            }
            // Reached when no address has the wanted family; the exception carries code 0 and a
            // message such as: Could not detect an IPv4 address for hostname "host".
            int code = 0;
            string[] parts = new string[5];
            parts[0] = "Could not detect an IPv";
            parts[1] = b ? "6" : "4";
            parts[2] = " address for hostname \"";
            parts[3] = a;
            parts[4] = "\".";
            throw new ConnectionException(code, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 197, 250));
        }

        /// <summary>
        /// Text form of the address chosen by ResolveIPAddress, so it throws the same
        /// ConnectionException on failure.
        /// </summary>
        public static string ResolveIPAddressText(string a, bool b)
        {
            System.Collections.Generic.IEnumerable<char> text = EdiHelpers.FormatAsString<object>(ResolveIPAddress(a, b), 
            '́', 775);
            return (string) text;
        }

        /// <summary>
        /// Uses the string from ReadStatusText as the host name to resolve; a selects IPv6 as in
        /// ResolveIPAddress.
        /// </summary>
        public static string GetLocalAddressText(bool a)
        {
            string text = ResolveIPAddressText(ReadStatusText(), a);
            return text;
        }

        /// <summary>
        /// Same as GetLocalAddressText with IPv4 requested.
        /// </summary>
        public static string GetDefaultAddressText()
        {
            string text = GetLocalAddressText(false);
            return text;
        }

        public static object GetDictionaryValue(System.Collections.IDictionary a, object b)
        {
            object value = a[b];
            return value;
        }

        public static void SetDictionaryValue(System.Collections.IDictionary a, object b, object d)
        {
            a[b] = d;
        }

        public static int IndexOfItem(ElementList a, object b)
        {
            int index = IndexOfItemFrom(a, b, 0);
            return index;
        }

        /// <summary>
        /// Linear search from index d; a start at or past the count returns -1 without reading any
        /// item.
        /// </summary>
        public static int IndexOfItemFrom(ElementList a, object b, int d)
        {
            for (int i = d; i < a.GetCount(); i++)
            {
                object item = a.GetItem(i);
                // A null item matches only a null b; a non-null item matches when ValuesEqual
                // reports it equal to b; a null item never matches a non-null b.
                if ((item != null || b != null) && 
                (item == null || !ConnectionFacade5.ValuesEqual<object, object>(
                item, b, 47, 118)))
                    continue;
                else
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Same match rule as IndexOfItemFrom, scanning from the last index down, so the highest
        /// matching index is returned and an empty list gives -1.
        /// </summary>
        public static int LastIndexOfItem(ElementList a, object b)
        {
            for (int i = a.GetCount()-1; i >= 0; i--)
            {
                object item = a.GetItem(i);
                if ((item != null || b != null) && 
                (item == null || !ConnectionFacade5.ValuesEqual<object, object>(
                item, b, 153, 192)))
                    continue;
                else
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Enumerates dictionary keys; a Hashtable is first passed through SettingsBag.CloneTable,
        /// and the keys of the table it returns are enumerated instead of the original's.
        /// </summary>
        public static System.Collections.IEnumerator GetDictionaryKeysEnumerator(System.Collections.IDictionary a)
        {
            if (a is System.Collections.Hashtable)
                a = (System.Collections.IDictionary)SettingsBag.CloneTable<System.Collections.Hashtable>((System.Collections.Hashtable)a, 602, 'ɾ');
            object enumerator = GetEnumeratorOf(a.Keys);
            return enumerator as System.Collections.IEnumerator;
        }

        public static System.Collections.IEnumerator GetEnumeratorOf(System.Collections.ICollection a)
        {
            object enumerator = a.GetEnumerator();
            return (System.Collections.IEnumerator)enumerator;
        }

        public static int GetDictionaryCount(System.Collections.IDictionary a)
        {
            int count = a.Count;
            return count;
        }

        /// <summary>
        /// Returns 0 for a null socket or one with no local endpoint; otherwise the endpoint is
        /// read again and cast to IPEndPoint, which throws InvalidCastException for any other
        /// endpoint type.
        /// </summary>
        public static int GetSocketPort(System.Net.Sockets.Socket a)
        {
            int port = 0;
            if (a == null)
                port = 0;
            else if (ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(a, 529, 'ɾ') == null)
                port = 0;
            else
                port = ((System.Net.IPEndPoint)ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(a, 853, '̺')).Port;
            return port;
        }

        /// <summary>
        /// Mirrors GetSocketPort but returns the local address text, with the empty string where
        /// that method returns 0.
        /// </summary>
        public static string GetSocketAddressText(System.Net.Sockets.Socket a)
        {
            string address = null;
            if (a == null)
                address = "";
            else if (ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(a, 550, 'ɉ') == null)
                address = "";
            else
                address = ((System.Net.IPEndPoint)ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(a, 852, '̻')).Address.ToString();
            return address;
        }

        /// <summary>
        /// Same null checks and cast as GetSocketAddressText, applied to the endpoint returned by
        /// XmlWriter2.K; a null socket or endpoint gives the empty string.
        /// </summary>
        public static string GetRemoteAddressText(System.Net.Sockets.Socket a)
        {
            string address = null;
            if (a == null || null == XmlWriter2.K<System.Net.Sockets.Socket>(a, 'ˣ', 752))
                address = "";
            else
                address = ((System.Net.IPEndPoint)XmlWriter2.K<System.Net.Sockets.Socket>(a, 'ɿ', 620)).Address.ToString();
            return address;
        }

        /// <summary>
        /// Port counterpart of GetRemoteAddressText, returning 0 for a null socket or endpoint.
        /// </summary>
        public static int GetRemotePort(System.Net.Sockets.Socket a)
        {
            int port = 0;
            if (a == null || null == XmlWriter2.K<System.Net.Sockets.Socket>(a, '΅', 918))
                port = 0;
            else
                port = ((System.Net.IPEndPoint)XmlWriter2.K<System.Net.Sockets.Socket>(a, '͋', 856)).Port;
            return port;
        }

        /// <summary>
        /// The result is whatever FileWrapper.Exists reports for a; no pattern syntax is checked
        /// here.
        /// </summary>
        public static bool IsValidPattern(string a)
        {
            bool result = new FileWrapper(a).Exists();
            return result;
        }

        public static System.IO.TextReader CreateTextReader(StreamWrapper a)
        {
            System.MarshalByRefObject reader = new System.IO.StreamReader((System.IO.Stream)a);
            return (System.IO.TextReader)reader;
        }

        /// <summary>
        /// Any failure while looking up encoding b or building the reader falls back to a
        /// StreamReader with its default encoding, so an unknown encoding name does not throw from
        /// this method.
        /// </summary>
        public static System.IO.TextReader CreateTextReaderEncoded(StreamWrapper a, string b)
        {
            System.IDisposable reader;
            try
            {
                reader = new System.IO.StreamReader((System.IO.Stream)a, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(b, 'Ŕ', 275));
            }
            catch
            {
                reader = new System.IO.StreamReader((System.IO.Stream)a);
            }
            return (System.IO.TextReader)reader;
        }

        public static System.IO.TextWriter CreateTextWriter(StreamWrapper a)
        {
            System.IDisposable writer = new System.IO.StreamWriter((System.IO.Stream)a);
            return (System.IO.TextWriter)writer;
        }

        /// <summary>
        /// Same fallback as CreateTextReaderEncoded, applied to a writer.
        /// </summary>
        public static System.IO.TextWriter CreateTextWriterEncoded(StreamWrapper a, string b)
        {
            System.IDisposable writer;
            try
            {
                writer = new System.IO.StreamWriter((System.IO.Stream)a, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(b, 'ɉ', 526));
            }
            catch
            {
                writer = new System.IO.StreamWriter((System.IO.Stream)a);
            }
            return (System.IO.TextWriter)writer;
        }

        /// <summary>
        /// Returns the base stream's length minus its position, the bytes still ahead: length 100
        /// at position 30 gives 70.
        /// </summary>
        public static long GetStreamPosition(StreamWrapper a)
        {
            System.IDisposable source;
            long result;
            try
            {
                source = a.baseStream;
                result = MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<System.IO.Stream>(source as System.IO.Stream, 571, 'ȕ') -
                AtanFunction.StreamPosition<System.IO.Stream>((System.IO.Stream)source, 389, 'Ǭ');
            }
            catch (System.IO.IOException)
            {
                // Only IOException leads to the GetAvailable fallback; any other exception
                // propagates to the caller.
                try
                {
                    result = a.GetAvailable();
                }
                catch (System.IO.IOException)
                {
                    // When both sources fail with IOException, 0 is reported.
                    result = 0;
                }
            }
            return result;
        }

        public static object CreateInstance(System.Type a)
        {
            object instance = FileStreamService.y<System.Type>(a, 459, 493);
            return instance;
        }

        /// <summary>
        /// Rejects null, empty strings and any string holding a '\0' before asking FileWrapper;
        /// past those checks the result is what Exists reports.
        /// </summary>
        public static bool IsValidIPAddressText(string a)
        {
            bool result = false;
            if (a == null || EncodeStream.GetStringLength<string>(a, 1019, 972) == 0)
                result = false;
            else if (SocketSupport.IndexOfChar<string>(a, '\0', 661, 723) >= 0)
                result = false;
            else
                result = new FileWrapper(a).Exists();
            return result;
        }

        public NetworkHelper()
        {
        }

        /// <summary>
        /// Finishes an asynchronous connect by calling EndConnect on socket a with result b;
        /// exceptions from EndConnect reach the caller.
        /// </summary>
        internal static void CompleteConnect<T0, T1>(T1 a, T0 b, int d, char f)
        where T0 : System.IAsyncResult
        where T1 : System.Net.Sockets.Socket
        {
            a.EndConnect(b);
        }

        internal sealed class LogEntry
        {
            internal TextBuffer3 connection;
            internal string source;
            internal string target;

            internal LogEntry()
            {
            }
        }
    }

    /// <summary>
    /// Encoding wrapper whose count and conversion overrides each pass their arguments, with the
    /// inner encoding, to a helper; GetPreamble is the only override that makes its own decision.
    /// </summary>
    internal sealed class PreambleEncoding : System.Text.Encoding
    {
        private System.Text.Encoding inner = null;
        /// <summary>
        /// Fixed at construction; the internal one-argument constructor sets it to false.
        /// </summary>
        private bool emitPreamble = false;

        public PreambleEncoding(System.Text.Encoding a, bool b)
        {
            inner = a;
            this.emitPreamble = b;
        }

        internal PreambleEncoding(System.Text.Encoding a)
        : this(a, false)
        {
        }

        /// <summary>
        /// Asks for the inner encoding's preamble only when emitPreamble is set; otherwise
        /// EdiConstants2.EmptyBytes is what callers receive as the preamble.
        /// </summary>
        public override byte[] GetPreamble()
        {
            object preamble;
            if (this.emitPreamble)
                preamble = ChartPart.FormulaReference.GetEncodingPreamble<System.Text.Encoding>(inner, '\u0010', 81);
            else
                preamble = EdiConstants2.EmptyBytes;
            return preamble as byte[];
        }

        public override int GetByteCount(char[] a, int b, int c)
        {
            int count = LiteralDataPacket.G<System.Text.Encoding>(inner, a, b, c, 84, 1);
            return count;
        }

        public override int GetBytes(char[] a, int b, int c, byte[] d, int f)
        {
            int count = TimeValue.EncodeToBuffer<System.Text.Encoding>(inner, a, b, c, d, f, 553, 'ɤ');
            return count;
        }

        public override int GetCharCount(byte[] a, int b, int c)
        {
            int count = SqlDatabase.Q<System.Text.Encoding>(inner, a, b, c, 
            'ʑ', 739);
            return count;
        }

        public override int GetChars(byte[] a, int b, int c, char[] d, int f)
        {
            int count = AmazonEcsClient.DecodeChars<System.Text.Encoding>(inner, a, b, c, d, f, 458, 428);
            return count;
        }

        public override int GetMaxByteCount(int a)
        {
            int count = UnaryNode.GetEncodedBufferSize<System.Text.Encoding>(inner, a, 'Ò', 'ÿ');
            return count;
        }

        public override int GetMaxCharCount(int a)
        {
            int count = MelmeTro.PortOps.SendToPort.CalcMaxCharCount<System.Text.Encoding>(inner, a, 275, 288);
            return count;
        }

        internal static int ReadEndPointPort<T0>(T0 a, int b, int c)
        where T0 : System.Net.IPEndPoint
        {
            return a.Port;
        }
    }

    /// <summary>
    /// Steps through a MatchCollection over input, keeping in state where the gap before the
    /// current match begins (EndIndex) and where the text after it begins (StartIndex), so the
    /// input can be rebuilt with each match replaced.
    /// </summary>
    internal sealed class MatchEnumerator
    {
        private System.Text.RegularExpressions.Match currentMatch;
        private int matchStart;

        /// <summary>
        /// Holds the collection, both indexes and Found; after construction only Reset and MoveNext
        /// change it.
        /// </summary>
        private MelmeTro.help.mft.pg_op_fileread_rst.MatchState state;

        private int matchIndex;
        private string input;

        /// <summary>
        /// Fields are cleared before input and the collection are stored, then Reset steps onto the
        /// first match, so a new enumerator already stands on match 0 when one exists.
        /// </summary>
        public MatchEnumerator(string a, System.Text.RegularExpressions.MatchCollection c)
        {
            state = new MelmeTro.help.mft.pg_op_fileread_rst.MatchState();
            state.Matches = null;
            matchIndex = 0;
            currentMatch = null;
            matchStart = 0;
            state.StartIndex = 0;
            state.EndIndex = 0;
            state.Found = false;
            input = "";
            input = a;
            state.Matches = c;
            Reset();
        }

        /// <summary>
        /// Returns the Found flag from the last Reset, not whether MoveNext has passed the last
        /// match; HasMatch returns the same value.
        /// </summary>
        public bool IsFinished()
        {
            bool found = state.Found;
            return found;
        }

        /// <summary>
        /// Returns false when there is no collection or every match has been read; when exhausted,
        /// currentMatch is cleared while both indexes keep their last values.
        /// </summary>
        public bool MoveNext()
        {
            bool moved = false;
            if (state.Matches != null)
            {
                moved = matchIndex < SshClient2.CountMatches
                <System.Text.RegularExpressions.MatchCollection>(state.Matches, 'ʬ', 'ʨ');
                if (moved)
                {
                    currentMatch = MelmeTro.help.mft.pg_RSBsetc_rst.ReadMatchAt<System.Text.RegularExpressions.MatchCollection>(state.Matches, matchIndex++, 539, 'ȳ');
                    // The previous StartIndex becomes EndIndex, so the leading slice starts where
                    // the text after the previous match began; on the first call it is 0, the
                    // start of input.
                    state.EndIndex = state.StartIndex;
                    matchStart = CreateTableStatement.GetCaptureIndex<System.Text.RegularExpressions.Capture>
                    (currentMatch, 329, 372);
                    // StartIndex becomes the current match's index plus the value from RfcStructMarshaller.f, which
                    // marks where the trailing text starts.
                    state.StartIndex = matchStart + RfcStructMarshaller.f<System.Text.RegularExpressions.Capture>(currentMatch,
                    288, 302);
                }
                else
                    currentMatch = null;
            }
            return moved;
        }

        public bool HasMatch()
        {
            bool found = state.Found;
            return found;
        }

        /// <summary>
        /// True when the group text is null or has length 0.
        /// </summary>
        public bool IsGroupEmpty(int a)
        {
            string value = GetGroupValue(a);
            bool empty = value == null || EncodeStream.GetStringLength<string>(
            value, 481, 470) == 0;
            return empty;
        }

        /// <summary>
        /// Reads group a of currentMatch, so it is meant for use after Reset or MoveNext has placed
        /// the enumerator on a match.
        /// </summary>
        public string GetGroupValue(int a)
        {
            string value = XmlReaderBase.GetGroup<System.Text.RegularExpressions.GroupCollection>(
            Buffers.R<System.Text.RegularExpressions.Match>(currentMatch, 953, 'ϝ'), a, '͛', 'ͫ').Value;
            return value;
        }

        /// <summary>
        /// Rewinds to index 0 and at once steps onto the first match, so Found is true only when
        /// the collection is non-null and holds at least one match.
        /// </summary>
        public void Reset()
        {
            matchIndex = 0;
            currentMatch = null;
            matchStart = 0;
            state.StartIndex = 0;
            state.EndIndex = 0;
            state.Found = this.MoveNext();
        }

        /// <summary>
        /// Text from the position MoveNext stored in EndIndex up to the current match's start; for
        /// the first match this is everything before it.
        /// </summary>
        public string GetLeadingText()
        {
            string text = EncodingHelper.Substring(input, state.EndIndex, matchStart);
            return text;
        }

        /// <summary>
        /// Appends the text that ResolveResultText builds from the current match and c.
        /// </summary>
        public void AppendGroup(TextBuffer3 a, string c)
        {
            a.AppendString(SoapInputHandler.ResolveResultText<System.Text.RegularExpressions.Match, string>(currentMatch, c, 54, 120));
        }

        /// <summary>
        /// Same as AppendGroup, but collects the text in a fresh buffer and returns it.
        /// </summary>
        public string ExpandGroup(string a)
        {
            TextBuffer3 buffer = new TextBuffer3();
            AppendGroup(buffer, a);
            string text = buffer.ToText();
            return text;
        }

        /// <summary>
        /// Input from StartIndex onward; after Reset finds no match StartIndex is 0, so this is the
        /// whole input.
        /// </summary>
        public string GetTrailingText()
        {
            string text = EncodingHelper.SubstringFrom(input, state.StartIndex);
            return text;
        }

        /// <summary>
        /// Appends the gap before each match and its replacement, then the trailing text. The
        /// closing Reset rewinds the enumerator so it can be reused.
        /// </summary>
        public void AppendAllGroups(TextBuffer3 a, string c)
        {
            // Starting with Reset makes the output independent of any earlier MoveNext calls.
            this.Reset();
            bool more = state.Found;
            while(more)
            {
                a.AppendString(GetLeadingText());
                AppendGroup(a, c);
                more = this.MoveNext();
            }
            // After the loop StartIndex still belongs to the last match, so this appends what
            // follows it; with no matches the loop never ran and the whole input is appended.
            a.AppendString(GetTrailingText());
            this.Reset();
        }

        /// <summary>
        /// Returns the rebuilt string from a fresh buffer, leaving the enumerator rewound by
        /// AppendAllGroups.
        /// </summary>
        public string ExpandAllGroups(string a)
        {
            TextBuffer3 buffer = new TextBuffer3();
            AppendAllGroups(buffer, a);
            string text = buffer.ToText();
            return text;
        }
    }
}
