/*
 * Builds DNS query packets, sends them over UDP or over a TCP connection, and parses each response
 * into three record lists (answer, authority, additional) that callers read through
 * GetCurrentRecords and GetRecordField. Lookup decides from B whether the query goes over TCP, and
 * SendQuery builds the packet under the session's sync object and then blocks until OnDataReceived
 * has filled state.Text. DnsTcpHandler frames TCP messages with a two-byte length, reassembles
 * incoming chunks and hands each complete message to the same OnDataReceived path that UDP replies
 * use. Results and warnings reach m_CallingModule, when it is set, through NotifyResult and
 * OnResult.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Holds the query parameters, the parsed records and the TCP side channel; state.Index,
    /// state.Text, eft and responseCode are shared between the sending thread in SendQuery and the
    /// receiving path in OnDataReceived.
    /// </summary>
    internal sealed class DnsClient : DnsClientBase
    {
        /// <summary>
        /// Codes carried by the ConnectionException instances thrown in this class, each paired
        /// with its message at the throw site.
        /// </summary>
        protected internal const int NoErrorCode = 0;
        protected internal const int InvalidRecordIndexError = 220;
        protected internal const int ConnectionError = 221;
        protected internal const int InvalidRecordSourceError = 222;
        protected internal const int ProtocolError = 223;
        protected internal const int DnsServerMissingError = 224;
        protected internal const int AddressParseError = 225;

        /// <summary>
        /// Multiplier for combining big-endian bytes, so two bytes hi and lo give hi * 256 + lo; it
        /// also caps the number of parsed records and serves as the 256 flag bit in GetHeaderFlags.
        /// </summary>
        private const int ByteBase = 256;
        /// <summary>
        /// Public selectors for SetRecordSource, using the same numbering as the private list
        /// indices below; B is also compared against AnswerSource and AdditionalSource.
        /// </summary>
        public const int AnswerSource = 0;
        public const int AuthoritySource = 1;
        public const int AdditionalSource = 2;
        private const int SourceCount = 3;

        private const int AnswerIndex = 0;
        private const int AuthorityIndex = 1;
        private const int AdditionalIndex = 2;

        private string queryName;
        private int queryType;
        private int queryClass;
        private int responseCode;

        /// <summary>
        /// Three lists, indexed by AnswerIndex, AuthorityIndex and AdditionalIndex, that are
        /// cleared by ResetState and filled by OnDataReceived.
        /// </summary>
        private ElementList[] records;
        /// <summary>
        /// Collects the human-readable dump of each response, but only while state.IsEnabled is
        /// true; it is read back through the DNSProtocolLog property.
        /// </summary>
        private TextBuffer3 protocolLog;

        private ProxyClient tcpClient;
        private DnsTcpHandler tcpHandler;

        /// <summary>
        /// state.Index selects the record list to expose, state.Text holds the status text (empty
        /// while a reply is awaited), state.IsEnabled turns protocol logging on and state.IsCached
        /// routes packets through tcpHandler instead of SendPayload.
        /// </summary>
        private MelmeTro.Formatters.Core.CoreState state;
        /// <summary>
        /// Written as the third byte of every query header, where value 1 sets the
        /// recursion-desired bit.
        /// </summary>
        private bool efs;
        /// <summary>
        /// True only while OnDataReceived is notifying the caller; SendQuery waits for it to clear
        /// before resetting state and before returning.
        /// </summary>
        private bool eft;
        /// <summary>
        /// Set through the ConnectionMode property: a value of 2 makes Lookup send over TCP, and a
        /// value of 0 lets a response with flag bit 512 switch to TCP and resend the query.
        /// </summary>
        private int B;

        public DnsClient(object aa, object ac) : base(aa, ac)
        {
            state = new MelmeTro.Formatters.Core.CoreState();
            queryName = "";
            queryType = 1;
            efs = true;
            queryClass = 1;
            state.Index = 0;
            responseCode = 0;
            state.Text = "";
            base.responseBuffer = new ByteBuffer5();
            records = new ElementList[3];
            eft = false;
            state.IsEnabled = false;
            protocolLog = new TextBuffer3();
            base.m_CallingModule = null;
            tcpClient = null;
            tcpHandler = null;
            state.IsCached = false;
            B = 1;
            // The TCP client must exist before its handler, and the handler is then registered on
            // the client so that received TCP data flows back into this instance.
            tcpClient = new ProxyClient(null, ac);
            tcpHandler = new DnsTcpHandler(this, tcpClient);
            tcpClient.SetSettingsObject(tcpHandler);
            // The first argument becomes the notification target only if it implements
            // IRangeHandler; otherwise NotifyResult and OnResult do nothing.
            if (aa is IRangeHandler)
            {
                base.m_CallingModule = (IRangeHandler)aa;
            }
            // Every list slot is filled before ResetState runs, because ResetState clears each
            // list.
            for (int index = 0; index < records.Length; index++)
            {
                records[index] = new ElementList();
            }
            SetShareLocalPort(true);
            this.ResetState();
            try
            {
                // A ConnectionException from this call is swallowed so that construction still
                // succeeds.
                SetAllowReconnect(true);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Prepares for a new query by clearing the status text, the response code and all three
        /// record lists; the protocol log is emptied only while logging is enabled.
        /// </summary>
        private void ResetState()
        {
            responseCode = 0;
            state.Text = "";
            queryClass = 1;
            for (int index = 0; index < records.Length; index++)
            {
                ListClearer.ClearList<ArrayList>(records[index], 'ũ', 'ĺ');
            }
            if (state.IsEnabled)
            {
                protocolLog.SetCapacity(0);
            }
        }

        public void SetServerAddress(string aa)
        {
            // The cast selects the bool-returning GetSigningCertificate2 of UdpConnection, which
            // this class hides with a string-returning member; when it reports true,
            // BoolToString(false) runs before the host is changed.
            if (((UdpConnection)this).GetSigningCertificate2())
            {
                base.BoolToString(false);
            }
            ServerHost(aa);
        }

        /// <summary>
        /// Returns the list chosen by SetRecordSource, so field reads apply to answers, authority
        /// records or additional records depending on that setting.
        /// </summary>
        new public ElementList GetCurrentRecords()
        {
            return records[state.Index];
        }

        public string GetRecordField(int aa, string ac)
        {
            ElementList current = GetCurrentRecords();
            // Valid indices run from 0 to GetCount() - 1 of the currently selected list; any other
            // value throws InvalidRecordIndexError.
            if (!(aa >= 0 && aa < current.GetCount()))
            {
                throw new ConnectionException(DnsClient.InvalidRecordIndexError, "Invalid record index (out of range).");
            }
            // Looks up the named field's raw bytes on the DnsRecord and decodes them to text.
            return (string)EncodingHelper.DecodeBytesToText(((DnsRecord)current.GetAt(aa)).GetFieldBytesByName(ac));
        }

        public void SetQueryType(int aa)
        {
            queryType = aa;
        }

        public int GetSyncObject()
        {
            return queryType;
        }

        public string GetAddressFamily()
        {
            return queryName;
        }

        public void SetShareLocalPort(bool aa)
        {
            efs = aa;
        }

        public bool IsDeliveryMode()
        {
            return efs;
        }

        public int GetAllowReconnect()
        {
            return responseCode;
        }

        new public string GetSigningCertificate2()
        {
            return state.Text;
        }

        public int GetSigningCertificate()
        {
            return queryClass;
        }

        public void SetQueryClass(int aa)
        {
            queryClass = aa;
        }

        public int GetRecordSource()
        {
            return state.Index;
        }

        public void SetRecordSource(int aa)
        {
            // Out-of-range values throw InvalidRecordSourceError and leave state.Index unchanged.
            if (!(aa >= 0 && aa <= 3))
            {
                throw new ConnectionException(DnsClient.InvalidRecordSourceError, "Invalid record source.");
            }
            state.Index = aa;
        }

        public void ThrowPendingErrors()
        {
            // The TCP session is aborted as well, but only when TCP mode is active and a session
            // is connected.
            AbortInternal();
            if (state.IsCached && tcpClient.IsSessionConnected())
            {
                tcpClient.Abort();
            }
        }

        /// <summary>
        /// The wait is forwarded to both transports so that UDP and TCP use the same setting.
        /// </summary>
        internal override void WaitForMilliseconds(int aa)
        {
            base.WaitForMilliseconds(aa);
            tcpClient.WaitForMilliseconds(aa);
        }

        /// <summary>
        /// In TCP mode the client connects only if it is not already connected, taking its timeout,
        /// host and port from this session, and the UDP branch is skipped; otherwise the UDP side
        /// is activated through BoolToString(true) when it reports inactive.
        /// </summary>
        private void OpenConnection()
        {
            // Clears any error left over from an earlier TCP attempt before a new query starts.
            tcpClient.SetError(null);
            if (state.IsCached)
            {
                if (!tcpClient.IsSessionConnected())
                {
                    tcpClient.SetTimeout(GetTimeoutSeconds());
                    tcpClient.SetHeaderText(this.GetRemoteHostName());
                    tcpClient.SetPortNumber(GetRemotePort());
                    tcpClient.SwitchConnection(true, true);
                }
                return;
            }
            if (!((UdpConnection)this).GetSigningCertificate2())
            {
                base.BoolToString(true);
            }
        }

        /// <summary>
        /// Closes both the UDP side and the TCP session, whichever one was used.
        /// </summary>
        private void Disconnect()
        {
            base.BoolToString(false);
            tcpClient.SwitchConnection(false, true);
        }

        /// <summary>
        /// Sends one query and, when a timeout is set, blocks until OnDataReceived reports a
        /// status; the whole sequence runs while holding the session's sync object, which is
        /// released in the finally block.
        /// </summary>
        private void SendQuery(string aa)
        {
            object syncRoot;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot = ((SessionBase)this).syncObject, 'q', 88);
            try
            {
                // A previous response may still be notifying the caller; resetting state during
                // that would clear records the caller is reading.
                while (eft)
                {
                    this.WaitRemaining();
                }
                // Clearing state.Text here is what makes the wait loop at the end block until a
                // new reply arrives.
                this.ResetState();
                queryName = EncodingHelper.NullToEmptyString(aa);
                // An empty name sends nothing and only disconnects both transports.
                if (EncodeStream.GetStringLength<string>(queryName, 751, 728) == 0)
                {
                    this.Disconnect();
                    return;
                }
                // The query needs a server address, so a missing one throws DnsServerMissingError
                // before any connection is opened.
                if (EncodeStream.GetStringLength<string>(base.FindLinkLocalAddress(), 897, 950) == 0)
                {
                    throw new ConnectionException(DnsClient.DnsServerMissingError, "Could not determine DNS Server address. Please supply in DNSServer property.");
                }
                OpenConnection();
                int type = queryType;
                // Query type 100 means a reverse lookup: the address is rewritten into its
                // in-addr.arpa or ip6.arpa form and sent as a PTR (type 12) query.
                if (type == 100)
                {
                    queryName = BuildReverseName(queryName);
                    type = 12;
                }
                // Twelve-byte DNS header: a big-endian request id, a flags byte pair whose first
                // byte carries efs, a question count of 1, and zero answer, authority and
                // additional counts.
                ByteBuffer5 packet = new ByteBuffer5();
                packet.AppendByte((byte)((base.RequestId & 65280) >> 8));
                packet.AppendByte((byte)(base.RequestId & 255));
                packet.AppendByte((byte)(efs ? 1 : 0));
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte(1);
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte(0);
                // Splits the name at each '.' (byte 46) and writes every label as a length byte
                // followed by its bytes; positions are bytes, so they only cover names up to 255
                // bytes.
                byte position = 0, start;
                byte[] nameBytes = (byte[])EncodingHelper.EncodeDefault(queryName);
                while (position < nameBytes.Length)
                {
                    start = position;
                    while (position < nameBytes.Length && nameBytes[position] != 46)
                    {
                        position++;
                    }
                    packet.AppendByte((byte)(position - start));
                    packet.AppendRange(nameBytes, (int)start, (int)position);
                    if (position < nameBytes.Length)
                    {
                        position++;
                    }
                }
                // The zero byte ends the name, followed by the two-byte query type and a query
                // class of 1.
                packet.AppendByte(0);
                packet.AppendByte(0);
                packet.AppendByte((byte)type);
                packet.AppendByte(0);
                packet.AppendByte(1);
                // Advances the id for the next query and keeps it within 15 bits, so 32767 wraps
                // to 0.
                base.RequestId++;
                base.RequestId &= 32767;
                UpdateTimestamp();
                tcpClient.UpdateTimestamp();
                SendPacket(packet.ToArray());
                // With no timeout the call returns right after sending; otherwise it waits until
                // the reply path sets a status text and finishes notifying.
                if (GetTimeoutSeconds() > 0)
                {
                    while (EncodeStream.GetStringLength<string>(state.Text, 224, 215) == 0 || eft)
                    {
                        this.WaitRemaining();
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Uses the length-prefixed TCP channel in TCP mode and plain UDP otherwise.
        /// </summary>
        private void SendPacket(byte[] aa)
        {
            if (state.IsCached)
            {
                tcpHandler.SendMessage(aa);
                return;
            }
            SendPayload(aa);
        }

        public void Lookup(string aa)
        {
            state.IsCached = false;
            // TCP mode is reset for each lookup and forced on only when B is 2; with B at 0 it may
            // still be switched on by a reply, see OnDataReceived.
            if (B == DnsClient.AdditionalSource)
            {
                state.IsCached = true;
            }
            SendQuery(aa);
        }

        /// <summary>
        /// Builds a reverse-lookup name, trying the dotted four-part form first and the
        /// colon-separated form second; if neither yields text it throws AddressParseError.
        /// </summary>
        private string BuildReverseName(string aa)
        {
            StringTokenizer2 tokenizer = new StringTokenizer2(aa, ".");
            string result = "";
            int index;
            try
            {
                // Each parsed part is placed before the text built so far, so a.b.c.d becomes
                // d.c.b.a. followed by in-addr.arpa; a failed token read or parse empties the
                // result.
                for (index = 0; index < 4; index++)
                {
                    int octet = EncodingHelper.ParsePositiveInt(tokenizer.NextToken());
                    result = (string)Asn1BitString.JoinValues<object, object, object>(octet, ".", result, 573, 605);
                }
                result = PathAndCryptoSupport.JoinPaths<string, string>(result, "in-addr.arpa", 17, 54);
            }
            catch (Exception)
            {
                result = "";
            }
            // An empty result means the input was not a four-part dotted form, so the
            // colon-separated form is tried.
            if (EncodeStream.GetStringLength<string>(result, 306, 261) == 0)
            {
                string[] groups = (string[])EncodingHelper.SplitText(aa, ":", true, true);
                try
                {
                    // Counts the groups that have text so that an empty middle group can stand for
                    // all the missing ones.
                    int nonEmpty = 0;
                    for (index = 0; index < groups.Length; index++)
                    {
                        if (EncodeStream.GetStringLength<string>(groups[index], 629, 578) > 0)
                        {
                            nonEmpty++;
                        }
                    }
                    for (index = 0; index < groups.Length; index++)
                    {
                        string group = groups[index];
                        if (EncodeStream.GetStringLength<string>(group, 390, 433) == 0)
                        {
                            // An empty group that is neither first nor last expands into 8 -
                            // nonEmpty zero groups; with five non-empty groups, three copies of
                            // "0.0.0.0." are prepended.
                            if (index != 0 && index < groups.Length - 1)
                            {
                                for (int pad = 0; pad < 8 - nonEmpty; pad++)
                                {
                                    result = PathAndCryptoSupport.JoinPaths<string, string>("0.0.0.0.", result, UdpConnection.ErrorUnused307, 276);
                                }
                            }
                        }
                        else
                        {
                            // Short groups are padded to four digits with leading zeros, and each
                            // digit is then prepended followed by a dot, so "db8" adds "0.", "d.",
                            // "b." and "8.", leaving "8.b.d.0." at the front.
                            for (int pad = 4 - EncodeStream.GetStringLength<string>(group, 690, 645); pad > 0; pad--)
                            {
                                result = PathAndCryptoSupport.JoinPaths<string, string>("0.", result, 237, 202);
                            }
                            for (int pos = 0; pos < EncodeStream.GetStringLength<string>(group, 903, 944); pos++)
                            {
                                result = (string)Asn1BitString.JoinValues<object, object, object>(DotStuffedReader.CharAt<string>(group, pos, 'ɍ', 605), ".", result, 854, 822);
                            }
                        }
                    }
                    result = PathAndCryptoSupport.JoinPaths<string, string>(result, "ip6.arpa", 506, 477);
                }
                catch (Exception)
                {
                    result = "";
                }
            }
            // Reached with an empty result only when both forms failed.
            if (result.Length == 0)
            {
                throw new ConnectionException(DnsClient.AddressParseError, "Could not parse address <" + aa + ">.");
            }
            return result;
        }

        /// <summary>
        /// Parses a raw DNS reply delivered from UDP or from DnsTcpHandler: it reads the header,
        /// skips the questions, stores each resource record into its section list, writes an
        /// optional protocol log and notifies the caller. The finally block disconnects, clears
        /// eft, may resend over TCP and releases the sync object.
        /// </summary>
        public override void OnDataReceived(byte[] aa, string ac, int ad)
        {
            int index, section;
            ByteBuffer5 name;
            int pos, id, flags, authoritative, questions, answers, authorities, additional;
            int type, recordClassCode;
            ByteBuffer5 owner;
            int recordType;
            long recordClass;
            int ttl, length;
            try
            {
                // Any non-empty text ends the wait loop in SendQuery, so it is set first; error
                // and empty-result texts may overwrite it below.
                state.Text = "OK";
                name = new ByteBuffer5();
                pos = 0;
                // Anything shorter than a full 12-byte header is ignored, although the finally
                // block still runs.
                if (aa.Length < 12)
                {
                    return;
                }
                this.Log("Got answer:").Log(SessionBase.NewLine);
                this.Log("\tHEADER:").Log(SessionBase.NewLine);
                // Each count is a big-endian 16-bit value; bytes 0x01 and 0x2C give 1 * 256 + 44 =
                // 300.
                id = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                flags = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                // Flag bit 1024 is the authoritative-answer bit and the low four bits are the
                // response code; a flags value of 0x8183 gives rcode 3, "Name error".
                authoritative = (flags & 1024) >> 10;
                responseCode = flags & 15;
                // With B at 0, a reply carrying flag bit 512 switches on TCP mode, which makes the
                // finally block repeat the query over TCP.
                if (B == DnsClient.AnswerSource)
                {
                    if ((flags & 512) != 0)
                    {
                        state.IsCached = true;
                    }
                    else
                    {
                        state.IsCached = false;
                    }
                }
                // Bits 11 to 14, selected by mask 30720, hold the opcode.
                this.Log("\t\topcode = ").Log(GetOpcodeName((flags & 30720) >> 11));
                this.Log(", id = ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", id, 686, 675));
                this.Log(", rcode = ").Log(GetResponseCodeName(responseCode)).Log(SessionBase.NewLine);
                this.Log("\t\theader flags: ").Log(GetHeaderFlags(flags)).Log(SessionBase.NewLine);
                questions = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                answers = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                authorities = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                additional = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                this.Log("\t\tquestions = ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", questions, 770, 783));
                this.Log(", answers = ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", answers, 486, 491));
                this.Log(", authority records = ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", authorities, 408, 405));
                this.Log(", additional = ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", additional, 796, 785)).Log(SessionBase.NewLine).Log(SessionBase.NewLine);
                // ReadName works on responseBuffer rather than the array so that compression
                // pointers can be followed anywhere in the message.
                base.responseBuffer.AssignPrefix(aa, aa.Length);
                // Questions are only logged and skipped; each is a name followed by a two-byte
                // type and a two-byte class.
                for (index = 0; index < questions; index++)
                {
                    pos = ReadName(base.responseBuffer, pos, name);
                    type = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    recordClassCode = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    if (index == 0)
                    {
                        this.Log("\tQUESTIONS:").Log(SessionBase.NewLine);
                    }
                    this.Log("\t\t").Log(name.ToText()).Log(", type = ").Log(GetRecordTypeName(type));
                    this.Log(", class = ").Log(GetRecordClassName(recordClassCode)).Log(SessionBase.NewLine);
                }
                // A non-zero rcode replaces "OK" with its name, but an empty answer and authority
                // section then overrides it with response code 100 and its own message.
                if (responseCode != 0)
                {
                    state.Text = GetResponseCodeName(responseCode);
                }
                if (answers + authorities == 0)
                {
                    responseCode = 100;
                    state.Text = "No records were found.";
                }
                section = 0;
                // At most 256 records are read, whatever the header counts say.
                for (index = 0; index < answers + authorities + additional; index++)
                {
                    if (!(index < DnsClient.ByteBase))
                    {
                        break;
                    }
                    owner = new ByteBuffer5();
                    pos = ReadName(base.responseBuffer, pos, owner);
                    recordType = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    recordClass = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    // TTL is four big-endian bytes combined with successive powers of 256,
                    // followed by the two-byte data length.
                    ttl = (aa[pos++] & 255) * DnsClient.ByteBase * DnsClient.ByteBase * DnsClient.ByteBase + (aa[pos++] & 255) * DnsClient.ByteBase * DnsClient.ByteBase + (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    length = (aa[pos++] & 255) * DnsClient.ByteBase + (aa[pos++] & 255);
                    // Sections follow the header counts: with 2 answers, 1 authority and 3
                    // additional, indices 0 and 1 go to answers, index 2 to authority and 3 to 5
                    // to additional.
                    if (index < answers)
                    {
                        section = DnsClient.AnswerIndex;
                    }
                    else if (index < answers + authorities)
                    {
                        section = DnsClient.AuthorityIndex;
                    }
                    else if (index < answers + authorities + additional)
                    {
                        section = DnsClient.AdditionalIndex;
                    }
                    // The record keeps the whole message with the data offset and length, and pos
                    // then skips the data so that the next record's name is read from the right
                    // place.
                    SessionHandler.CollectState<ArrayList, object>(records[section], new DnsRecord(aa, pos, length, owner.ToText(), ttl, recordType), 474, 447);
                    pos += length;
                }
                // Logging of the stored records runs only while logging is enabled, and each
                // non-empty list is written under its own heading.
                for (index = 0; index < DnsClient.SourceCount && state.IsEnabled; index++)
                {
                    if (records[index].GetCount() > 0)
                    {
                        if (index == DnsClient.AnswerIndex)
                        {
                            this.Log("\tANSWERS:").Log(SessionBase.NewLine);
                        }
                        else if (index == DnsClient.AuthorityIndex)
                        {
                            this.Log("\tAUTHORITY RECORDS:").Log(SessionBase.NewLine);
                        }
                        else if (index == DnsClient.AdditionalIndex)
                        {
                            this.Log("\tADDITIONAL RECORDS:").Log(SessionBase.NewLine);
                        }
                        for (section = 0; section < records[index].GetCount(); section++)
                        {
                            LogRecord((DnsRecord)records[index].GetItem(section));
                        }
                    }
                }
                // eft holds SendQuery back while the caller is being notified.
                eft = true;
                NotifyResult(id, name.ToText(), responseCode, state.Text, authoritative != 0);
            }
            finally
            {
                // After a reply with a status, both transports are closed when a timeout is in
                // use, and errors while closing are ignored.
                if (timeoutSeconds > 0 && EncodeStream.GetStringLength<string>(state.Text, 95, 104) > 0)
                {
                    try
                    {
                        this.Disconnect();
                    }
                    catch (ConnectionException)
                    {
                    }
                }
                eft = false;
                // Repeats the same query after a reply that switched TCP mode on; SendPacket then
                // sends over TCP, and any failure is stored with SetError rather than thrown.
                if (B == DnsClient.AnswerSource && state.IsCached)
                {
                    try
                    {
                        SendQuery(queryName);
                    }
                    catch (ConnectionException error)
                    {
                        SetError(error);
                    }
                }
                NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
            }
        }

        /// <summary>
        /// Empties the output buffer before decoding, so the caller receives just this name.
        /// </summary>
        private int ReadName(ByteBuffer5 aa, int ac, ByteBuffer5 ad)
        {
            ad.ResetCapacity();
            int next = ReadNameInto(aa, ac, ad);
            return next;
        }

        /// <summary>
        /// Decodes a possibly compressed name starting at ac into ad as dot-separated labels, and
        /// returns the offset just past the name in its original place: after the zero byte, or
        /// after the first two-byte pointer.
        /// </summary>
        private int ReadNameInto(ByteBuffer5 aa, int ac, ByteBuffer5 ad)
        {
            byte[] data = aa.ToArray();
            int size = Math.Min(aa.Length(), data.Length);
            int pointer;
            int next = -1;
            int position = ac;
            int limit = ac;
            while (true)
            {
                // Running off the data ends the name, and the returned offset becomes the data
                // size.
                if (!(position >= 0 && position < size))
                {
                    if (next < 0)
                    {
                        next = size;
                    }
                    break;
                }
                // A zero length byte ends the name, so the next field starts one byte later,
                // unless a pointer already fixed the return offset.
                if (data[position] == 0)
                {
                    if (next < 0)
                    {
                        next = position + 1;
                    }
                    break;
                }
                else if ((data[position] & 192) != 0)
                {
                    // A pointer needs two bytes; a lone trailing byte ends decoding at the data
                    // size.
                    if (!(position + 1 < size))
                    {
                        if (next < 0)
                        {
                            next = size;
                        }
                        break;
                    }
                    // The low six bits of the first byte and all of the second byte form the
                    // target offset; bytes 0xC0 0x0C at offset 40 point to offset 12, and the
                    // return offset stays at 42.
                    pointer = DnsClient.ByteBase * (data[position] & 63) + (data[position + 1] & 255);
                    if (next < 0)
                    {
                        next = position + 2;
                    }
                    // compression pointers must refer to data before the current name
                    if (!(pointer < limit))
                    {
                        // Each jump must go strictly before the last start point, so every pointer
                        // chain ends after a bounded number of jumps.
                        break;
                    }
                    limit = pointer;
                    position = pointer;
                }
                else
                {
                    // Labels after the first are separated by a '.' byte.
                    if (ad.Length() > 0)
                    {
                        ad.AppendByte(46);
                    }
                    // The label end is clamped to the data size so that a length byte claiming too
                    // much copies only what is there.
                    int labelEnd = Math.Min(position + 1 + (data[position] & 255), size);
                    ad.AppendRange(data, position + 1, labelEnd);
                    position = position + 1 + (data[position] & 255);
                }
            }
            return next;
        }

        /// <summary>
        /// Passes the request id, the name, the response code, the status text and the
        /// authoritative flag to the notification target when one is set.
        /// </summary>
        public void NotifyResult(int aa, string ac, int ad, string ae, bool af)
        {
            if (base.m_CallingModule != null)
            {
                base.m_CallingModule.NotifyDetail(aa, ac, ad, ae, af);
            }
        }

        /// <summary>
        /// Forwards warnings, such as those from DnsTcpHandler.NotifyWarning, to the notification
        /// target when one is set.
        /// </summary>
        public override void OnResult(int aa, string ac)
        {
            if (base.m_CallingModule != null)
            {
                base.m_CallingModule.NotifyRecord(aa, ac);
            }
        }

        /// <summary>
        /// Handles two properties itself and passes all other properties to the base class; a value
        /// request returns the current value, while a set returns an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa)
        {
            if (aa.Is("DNSProtocolLog"))
            {
                if (aa.IsValueRequest())
                {
                    return protocolLog.ToText();
                }
                state.IsEnabled = aa.AsBool();
            }
            else if (aa.Is("ConnectionMode"))
            {
                if (aa.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", B, 879, 866);
                }
                B = aa.AsInt();
            }
            else
            {
                return base.ApplyConfigProperty(aa);
            }
            return "";
        }

        /// <summary>
        /// Returns the instance so that log calls can be chained; the text is discarded while
        /// logging is disabled.
        /// </summary>
        private DnsClient Log(string aa)
        {
            if (state.IsEnabled)
            {
                protocolLog.AppendString(aa);
            }
            return this;
        }

        /// <summary>
        /// Writes the owner name and type, then one name and value line for each field index below
        /// GetLookupText(), moving the record's current field before each read.
        /// </summary>
        private DnsClient LogRecord(DnsRecord aa)
        {
            this.Log("\t->\t").Log(aa.GetOwnerName()).Log(SessionBase.NewLine);
            this.Log("\t\ttype\t= ").Log(PathAndCryptoSupport.JoinPaths<string, string>("", aa.GetTypeName(), 587, 620)).Log(SessionBase.NewLine);
            this.Log("\t\tttl\t= ").Log(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", aa.GetRecordLength(), 115, 126)).Log(SessionBase.NewLine);
            for (int field = 0; field < aa.GetLookupText(); field++)
            {
                aa.SetFieldIndex(field);
                this.Log("\t\t").Log(aa.GetCurrentFieldName()).Log("\t= ");
                this.Log(aa.GetFrameworkLabel()).Log(SessionBase.NewLine);
            }
            return this;
        }

        /// <summary>
        /// Names the opcode taken from header bits 11 to 14; values other than 0, 1 and 2 read
        /// "UNKNOWN".
        /// </summary>
        private static string GetOpcodeName(int aa)
        {
            string name;
            switch (aa)
            {
                case 0:
                    name = "QUERY";
                    break;
                case 1:
                    name = "IQUERY";
                    break;
                case 2:
                    name = "STATUS";
                    break;
                default:
                    name = "UNKNOWN";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Names the standard response codes 0 to 5; every other value, including the 100 set for
        /// empty replies, reads "Unknown Error".
        /// </summary>
        private static string GetResponseCodeName(int aa)
        {
            string name;
            switch (aa)
            {
                case 0:
                    name = "No error";
                    break;
                case 1:
                    name = "Format error";
                    break;
                case 2:
                    name = "Server failure";
                    break;
                case 3:
                    name = "Name error";
                    break;
                case 4:
                    name = "Not implemented";
                    break;
                case 5:
                    name = "Refused";
                    break;
                default:
                    name = "Unknown Error";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Builds a comma-separated description of the header flag bits for the protocol log,
        /// ending with a period.
        /// </summary>
        private static string GetHeaderFlags(int aa)
        {
            string text = ((aa & 32768) != 0) ? "query" : "response";
            if ((aa & 1024) != 0)
            {
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, ", authoritative answer", 280, 319);
            }
            if ((aa & 512) != 0)
            {
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, ", truncated cation", 710, 737);
            }
            if ((aa & DnsClient.ByteBase) != 0)
            {
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, ", recursion desired", 188, 155);
            }
            if ((aa & 128) != 0)
            {
                text = PathAndCryptoSupport.JoinPaths<string, string>(text, ", recursion available", 888, 863);
            }
            return text + ".";
        }

        /// <summary>
        /// Maps numeric record types to their mnemonics for the log; unlisted types read "UNKNOWN".
        /// </summary>
        private static string GetRecordTypeName(int aa)
        {
            string name;
            switch (aa)
            {
                case 1:
                    name = "A";
                    break;
                case 2:
                    name = "NS";
                    break;
                case 3:
                    name = "MD";
                    break;
                case 4:
                    name = "MF";
                    break;
                case 5:
                    name = "CNAME";
                    break;
                case 6:
                    name = "SOA";
                    break;
                case 7:
                    name = "MB";
                    break;
                case 8:
                    name = "MG";
                    break;
                case 9:
                    name = "MR";
                    break;
                case 10:
                    name = "NULL";
                    break;
                case 11:
                    name = "WKS";
                    break;
                case 12:
                    name = "PTR";
                    break;
                case 13:
                    name = "HINFO";
                    break;
                case 14:
                    name = "MINFO";
                    break;
                case 15:
                    name = "MX";
                    break;
                case 16:
                    name = "TXT";
                    break;
                case 17:
                    name = "RP";
                    break;
                case 18:
                    name = "AFSDB";
                    break;
                case 19:
                    name = "X25";
                    break;
                case 20:
                    name = "ISDN";
                    break;
                case 21:
                    name = "RT";
                    break;
                case 28:
                    name = "AAAA";
                    break;
                case 33:
                    name = "SRV";
                    break;
                case 35:
                    name = "NAPTR";
                    break;
                case 37:
                    name = "CERT";
                    break;
                case 38:
                    name = "A6";
                    break;
                case 39:
                    name = "DNAME";
                    break;
                case 252:
                    name = "AXFR";
                    break;
                case 253:
                    name = "MAILB";
                    break;
                case 254:
                    name = "MAILA";
                    break;
                case 255:
                    name = "*";
                    break;
                default:
                    name = "UNKNOWN";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Maps numeric record classes to their mnemonics for the log; unlisted classes read
        /// "UNKNOWN".
        /// </summary>
        private static string GetRecordClassName(int aa)
        {
            string name;
            switch (aa)
            {
                case 1:
                    name = "IN";
                    break;
                case 2:
                    name = "CS";
                    break;
                case 3:
                    name = "CH";
                    break;
                case 4:
                    name = "HS";
                    break;
                case 255:
                    name = "*";
                    break;
                default:
                    name = "UNKNOWN";
                    break;
            }
            return name;
        }
    }

    /// <summary>
    /// Carries DNS over a TCP stream, where each message is prefixed by its length as two
    /// big-endian bytes; incoming chunks are assembled until that many bytes have arrived.
    /// </summary>
    internal sealed class DnsTcpHandler : IHeaderParser
    {
        private ProxyClient client;
        /// <summary>
        /// remaining counts the bytes still expected, and lengthBytes counts how many of the two
        /// prefix bytes have been read.
        /// </summary>
        private int remaining;
        private int lengthBytes;
        private ByteBuffer5 pending = new ByteBuffer5();
        private MelmeTro.unauth_rst.Context context = new MelmeTro.unauth_rst.Context();

        public DnsTcpHandler(DnsClient a, ProxyClient c)
        {
            context.Target = a;
            client = c;
            remaining = 0;
            lengthBytes = 0;
        }

        /// <summary>
        /// Resets the receive state before sending, so that the reply is read starting from a fresh
        /// length prefix.
        /// </summary>
        public void SendMessage(byte[] a)
        {
            remaining = 0;
            lengthBytes = 0;
            pending = new ByteBuffer5();
            ByteBuffer5 message = new ByteBuffer5();
            // A 300-byte query is sent as 0x01 0x2C followed by the 300 bytes.
            message.AppendByte((byte)((a.Length >> 8) & 255));
            message.AppendByte((byte)(a.Length & 255));
            message.Append(a);
            client.SendData(message.ToArray());
        }

        public void NotifyStarted(int a, string c)
        {
        }

        public void NotifyRecordChanged(string a, int c, string d)
        {
        }

        /// <summary>
        /// Chunks may split anywhere, so the prefix bytes are read first, possibly across calls,
        /// and the rest is appended to pending until remaining falls to zero or below.
        /// </summary>
        public void NotifyDataReceived(byte[] a, bool c)
        {
            int d = 0;
            // The first prefix byte is shifted left by 8 and the second by 0, so 0x01 then 0x2C
            // give 300.
            while (lengthBytes < 2 && d < a.Length)
            {
                lengthBytes++;
                remaining |= (255 & a[d]) << 8 * (2 - lengthBytes);
                d++;
            }
            // A chunk that held only prefix bytes adds nothing, and the payload starts with the
            // next chunk.
            if (lengthBytes == 2 && d < a.Length)
            {
                // Drops the prefix bytes already consumed from this chunk before appending the
                // rest.
                if (d > 0)
                {
                    byte[] payload = new byte[a.Length - d];
                    NetworkHelper.CopyBuffer(a, d, payload, 0, payload.Length);
                    a = payload;
                }
                pending.Append(a);
                remaining -= a.Length;
                // Once the full length has arrived, the assembled message goes to
                // DnsClient.OnDataReceived and the connection is closed, with close errors
                // ignored.
                if (remaining <= 0)
                {
                    context.Target.OnDataReceived(pending.ToArray(), client.GetRemoteHostText(), client.GetPortNumber());
                    try
                    {
                        client.SwitchConnection(false, false);
                    }
                    catch (ConnectionException)
                    {
                    }
                }
            }
        }

        public void NotifyMessage(int a, string c)
        {
        }

        /// <summary>
        /// Warnings from the TCP client are passed to DnsClient.OnResult.
        /// </summary>
        public void NotifyWarning(int a, string c)
        {
            context.Target.OnResult(a, c);
        }

        public void NotifyFinished()
        {
        }

        internal sealed class ContextHolder
        {
            internal System.Web.HttpContext Context;

            internal ContextHolder()
            {
            }
        }
    }
}
