/*
 * Runs a POP3 client session on top of TransferConnection. It connects with implicit TLS, STLS or
 * plain text, logs in by the mechanism that Phase selects, and sends STAT, LIST, UIDL, TOP, RETR,
 * DELE, RSET, QUIT or a custom command. Each operation that talks to the server goes through
 * ExecuteAction. ExecuteAction marks the session busy in messageState.RetryCount, sends commands
 * through SendCommand (which throws on a reply that does not match "+"), and clears the busy mark
 * in its finally block. Multi-line replies arrive in OnDataReceived, which acts on the Checksum
 * read state; WaitForCompletion blocks until that state returns to 0. Headers, recipients and body
 * bytes are kept in the session and in messageState, and progress, headers and list entries are
 * forwarded to an optional IBulkWriter listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Security.Cryptography;
namespace QuadeRix
{
    /// <summary>
    /// Runs one action at a time: ExecuteAction throws ErrorBusy while another action is in
    /// progress. Action 1 connects, authenticates and then loads the STAT figures that
    /// GetMessageCount and GetMessageSizeAsync return.
    /// </summary>
    internal class Pop3Session : TransferConnection
    {
        /// <summary>
        /// Codes carried by ConnectionException. ErrorProtocol is raised by SendCommand for a reply
        /// that does not match "+". ErrorConnection comes from OnError and OnClosed with a non-zero
        /// code. ErrorBusy is raised when an action starts while another is still running.
        /// </summary>
        public const int ErrorProtocol = 171;
        public const int ErrorConnection = 172;
        public const int ErrorNotReady = 173;
        public const int ErrorBusy = 174;
        /// <summary>
        /// Raised by ComputeApopDigest when ReadGreeting found no '&lt;' in the greeting, so
        /// apopTimestamp is still null.
        /// </summary>
        public const int ErrorApopTimestamp = 10000;
        /// <summary>
        /// Plain POP3 port. The constructor uses it as the default, and ConnectToServer compares
        /// the remote port against it to choose between implicit TLS and STLS in SSL start mode 0.
        /// </summary>
        internal const int PopPort = 110;
        internal const int PopSslPort = 995;
        /// <summary>
        /// Values of the Checksum read state that OnDataReceived switches on. 0 sends data to the
        /// base reply handling, 1 parses header lines, 2 copies body lines, 3 parses LIST lines and
        /// 4 parses UIDL lines.
        /// </summary>
        private const int ReadStateNone = 0;
        private const int ReadStateHeaders = 1;
        private const int ReadStateBody = 2;
        private const int ReadStateList = 3;
        private const int ReadStateUidl = 4;
        private const string ToHeaderName = "TO";
        private const string CcHeaderName = "CC";
        /// <summary>
        /// Values passed to PerformAction. ExecuteAction switches on the number itself, so each
        /// name selects the branch with its value. For example, ActionRetrieveList (5) sends RSET
        /// and ActionRetrieveTimestamp (11) sends UIDL for one message.
        /// </summary>
        internal const int StateIdle14 = 0;
        internal const int StateConnecting = 1;
        internal const int StateAuthenticating = 2;
        internal const int StateTransaction = 3;
        internal const int StateUpdate = 4;
        internal const int ActionRetrieveList = 5;
        internal const int ActionRetrieveUidl = 6;
        internal const int ActionRetrieveHeaders = 7;
        internal const int ActionRetrieveMessage = 8;
        internal const int ActionRetrieveTop = 9;
        internal const int ActionRetrieveSize = 10;
        internal const int ActionRetrieveTimestamp = 11;
        public const int ResponseOk = 0;
        public const int ResponseError = 1;
        public const int ResponseMore = 2;
        public const int ResponseAuth = 3;
        public const int ResponseSasl = 4;
        public const int ResponseTop = 5;
        public const int ResponseUidl = 6;
        /// <summary>
        /// Holds the greeting text from its first '&lt;' to the end. ConnectToServer sets it to
        /// null, and it stays null unless ReadGreeting finds a '&lt;'. The APOP login needs it to
        /// be set.
        /// </summary>
        private string apopTimestamp;
        /// <summary>
        /// 1-based number used by DELE, TOP, RETR, LIST n and UIDL n. SetMessageNumber keeps it at
        /// 1 or more.
        /// </summary>
        private int messageNumber;
        /// <summary>
        /// Raw command line sent by action 6; an empty value means nothing is sent.
        /// </summary>
        private string customCommand;
        private string userName;
        private string password;
        /// <summary>
        /// When true, OnDataReceived passes header values through timeoutWaiter.DecodeHeader, and
        /// OnHeader joins adjacent encoded words that are split over folded lines.
        /// </summary>
        private bool autoDecodeHeaders;
        /// <summary>
        /// Ordered TextAccumulator2 entries built by OnHeader. The list is capped by
        /// messageState.Index when that is not -1, and it is cleared for each new message.
        /// </summary>
        private ElementList headers;
        /// <summary>
        /// Size taken from the single-line LIST n reply and cached by GetLineCount. 0 means it has
        /// not been fetched yet.
        /// </summary>
        private int messageSize;
        /// <summary>
        /// Addresses from To and Cc headers, refilled by OnDataReceived as header lines arrive.
        /// Action 3 clears it first.
        /// </summary>
        private ElementList recipients;
        /// <summary>
        /// Value of the previous header line, trimmed when that line was a continuation. OnHeader
        /// uses it to tell whether the last line ended inside an encoded word.
        /// </summary>
        private string lastHeaderValue;
        private string fromText;
        private string dateText;
        private string replyToText;
        /// <summary>
        /// Set by the charset or encoding option and handed to timeoutWaiter at the start of each
        /// action. GetResponseText clears it after its action.
        /// </summary>
        private string charset;
        /// <summary>
        /// Receives log lines, progress, headers and list entries. It is null when neither the
        /// constructor nor SetSettingsObject got an IBulkWriter, and then every notification is
        /// skipped.
        /// </summary>
        private IBulkWriter listener;
        /// <summary>
        /// Per-session state whose members are used as follows. RetryCount is the running action (0
        /// when idle). Offset and TotalBytes hold the STAT count and size. Depth is the number of
        /// top lines (-1 for headers only). IsRecursive includes headers in the output, Verbose
        /// turns on the size total for progress, and Index caps the header count. Limit is the
        /// index of the last stored header. Label, OutputName and WorkingPath hold subject, cc and
        /// to. DestinationPath is the last header name. Entry is the body buffer and Mask the
        /// cached UIDL. Overwrite means the next chunk is at a line start. IsDirectory allows a
        /// lone dot in the body, Completed keeps the body text, and BytesCopied counts body bytes.
        /// </summary>
        private MelmeTro.help.mft.pg_op_filecopy_rst.FileCopyState messageState;
        /// <summary>
        /// aa also becomes the listener when it implements IBulkWriter; the base class receives
        /// both arguments unchanged.
        /// </summary>
        public Pop3Session(object aa, object ac)
            : base(aa, ac)
        {
            messageState = new MelmeTro.help.mft.pg_op_filecopy_rst.FileCopyState();
            this.apopTimestamp = "";
            object ad;
            bool ae;
            int af = 0;
            this.messageState.RetryCount = af;
            this.Checksum = 0;
            int ag = 0;
            this.messageState.Offset = ag;
            long ah = 0;
            this.messageState.TotalBytes = ah;
            this.messageNumber = 1;
            int ai = 0;
            this.messageState.Depth = ai;
            bool aj = false;
            this.messageState.IsRecursive = aj;
            this.customCommand = "";
            this.userName = "";
            this.password = "";
            System.ICloneable al = "";
            this.messageState.SourcePath = (string)(al);
            this.autoDecodeHeaders = true;
            System.IEquatable<string> an = "";
            this.messageState.DestinationPath = an as string;
            this.headers = new ElementList();
            object ao = null;
            this.messageState.Entry = ao as ByteBuffer5;
            this.messageSize = 0;
            object ap = null;
            this.messageState.Mask = ap as string;
            bool aq = false;
            this.messageState.Overwrite = aq;
            bool at = false;
            this.messageState.Verbose = at;
            // Index -1 means OnHeader stores any number of headers, and Limit -1 means no header
            // has been stored yet.
            int au = -1;
            this.messageState.Index = au;
            this.recipients = new ElementList();
            int av = -1;
            this.messageState.Limit = av;
            this.lastHeaderValue = "";
            System.Collections.Generic.IEnumerable<char> aw = "";
            this.messageState.Label = aw as string;
            this.fromText = "";
            this.dateText = "";
            System.ICloneable ax = "";
            this.messageState.OutputName = ax as string;
            this.replyToText = "";
            object ay = "";
            this.messageState.WorkingPath = ay as string;
            this.charset = "";
            bool az = false;
            this.messageState.IsDirectory = az;
            this.listener = null;
            // PopulateMessageText is on by default, so retrieved lines are also kept in Entry for
            // GetBodyText and GetBodyBytes.
            bool ba = true;
            this.messageState.Completed = ba;
            ae = !(aa is IBulkWriter);
            if (!ae)
            {
                this.listener = (IBulkWriter)aa;
            }
            // POP3 lines end with CRLF. OnDataReceived subtracts GetEol().Length per header line
            // when it reduces the expected size.
            this.SetEol(QuadeRix.SessionBase.crLfBytes);
            // A ConnectionException from setting the buffer size or port is caught and dropped, so
            // construction always completes with whatever settings were applied.
            try
            {
                this.SetBufferSize(262144);
                this.SetRemotePort(PopPort);
            }
            catch (ConnectionException bc)
            {
                ad = bc;
            }
            this.ExpectedReply = 110;
        }
        /// <summary>
        /// Keeps listener in step with a new settings object when that object implements
        /// IBulkWriter; otherwise the previous listener stays in place.
        /// </summary>
        public override void SetSettingsObject(object aa)
        {
            bool ac = !(aa is IBulkWriter);
            if (!ac)
            {
                this.listener = (IBulkWriter)aa;
            }
            base.SetSettingsObject(aa);
        }
        /// <summary>
        /// Phase 6 selects the GSSAPI branch in ExecuteAction and also turns on useSystemSspi.
        /// Other phases leave that flag as it is.
        /// </summary>
        public override void SetPhase(int aa)
        {
            bool ac = !(aa == 6);
            if (!ac)
            {
                this.useSystemSspi = true;
            }
            base.SetPhase(aa);
        }
        /// <summary>
        /// Handles the POP-specific options. A query returns the current value as a string; a set
        /// parses the value, stores it and falls through to return an empty string. Names not
        /// listed here are passed to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa)
        {
            bool ad = !aa.IsNamed("MaxHeaders");
            if (!ad)
            {
                ad = !aa.IsQuery();
                if (!ad)
                {
                    // The MaxHeaders query reports messageState.Index, where the default -1 means
                    // OnHeader stores headers without a cap.
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.messageState.Index, 41, 36);
                }
                int ae = aa.ToInt();
                this.messageState.Index = ae;
            }
            else
            {
                ad = !aa.IsNamed("IncludeHeaders");
                if (!ad)
                {
                    ad = !aa.IsQuery();
                    if (!ad)
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.messageState.IsRecursive, 331, 326);
                    }
                    bool af = aa.ToBool();
                    this.messageState.IsRecursive = af;
                }
                else
                {
                    ad = !aa.IsNamed("GetMessageSize");
                    if (!ad)
                    {
                        ad = !aa.IsQuery();
                        if (!ad)
                        {
                            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.messageState.Verbose, 209, 220);
                        }
                        bool ag = aa.ToBool();
                        this.messageState.Verbose = ag;
                    }
                    else
                    {
                        ad = !aa.IsNamed("AuthorizationIdentity");
                        if (!ad)
                        {
                            ad = !aa.IsQuery();
                            if (!ad)
                            {
                                return PathAndCryptoSupport.JoinPaths<string, string>("", this.messageState.SourcePath, 47, 8);
                            }
                            System.Collections.IEnumerable ah = aa.ToText();
                            this.messageState.SourcePath = (string)(ah);
                        }
                        else
                        {
                            ad = !aa.IsNamed("AutoDecodeHeaders");
                            if (!ad)
                            {
                                ad = !aa.IsQuery();
                                if (!ad)
                                {
                                    // The AutoDecodeHeaders query reports the value through
                                    // GetUseSecureAuth, which returns autoDecodeHeaders.
                                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetUseSecureAuth(), 168, 165);
                                }
                                this.SetAutoDecodeHeaders(aa.ToBool());
                            }
                            else
                            {
                                ad = !aa.IsNamed("PopulateMessageText");
                                if (!ad)
                                {
                                    ad = !aa.IsQuery();
                                    if (!ad)
                                    {
                                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.messageState.Completed, 498, 511);
                                    }
                                    bool ai = aa.ToBool();
                                    this.messageState.Completed = ai;
                                }
                                else
                                {
                                    // charset and encoding are stored locally only when set, and
                                    // in both the set and query cases the option is also handed to
                                    // the base class, whose result is returned.
                                    ad =
                                        !aa.IsNamed("charset") &&
                                        !aa.IsNamed("encoding");
                                    if (!ad)
                                    {
                                        ad = aa.IsQuery();
                                        if (!ad)
                                        {
                                            this.charset = aa.GetValue();
                                        }
                                        return base.ApplyConfigProperty(aa);
                                    }
                                    // With AllowTerminationOctetInBody on, OnDataReceived keeps
                                    // reading after a lone '.' when more socket data is already
                                    // pending.
                                    ad = !aa.IsNamed("AllowTerminationOctetInBody");
                                    if (!ad)
                                    {
                                        ad = !aa.IsQuery();
                                        if (!ad)
                                        {
                                            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.messageState.IsDirectory, ProxyClient.MaskLow, 781);
                                        }
                                        bool aj = aa.ToBool();
                                        this.messageState.IsDirectory = aj;
                                    }
                                    else
                                    {
                                        return base.ApplyConfigProperty(aa);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Runs action 1: connect if not already connected, log in by the current Phase, then send
        /// STAT.
        /// </summary>
        public void GetSignatureAlgorithm()
        {
            this.PerformAction(StateConnecting);
        }
        /// <summary>
        /// Runs action 4: DELE for messageNumber, followed by STAT so the stored count and size are
        /// refreshed afterwards.
        /// </summary>
        public void GetSigningCertificate()
        {
            this.PerformAction(StateUpdate);
        }
        /// <summary>
        /// Runs action 2: send QUIT and mark the connection inactive.
        /// </summary>
        public void MarkComplete()
        {
            this.PerformAction(StateAuthenticating);
        }
        /// <summary>
        /// Runs action 5 (RSET), then clears charset so the next action hands an empty value to
        /// timeoutWaiter.
        /// </summary>
        public void GetResponseText()
        {
            this.PerformAction(ActionRetrieveList);
            this.charset = "";
        }
        /// <summary>
        /// Takes the sync object so that base.Abort and the reset of the read state happen
        /// together.
        /// </summary>
        public override void Abort()
        {
            object aa;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                aa = ((SessionBase)(this)).syncObject, 'ɤ', 589);
            try
            {
                base.Abort();
                // Read state 0 stops any WaitForCompletion loop and sends later data to the base
                // reply handling.
                this.Checksum = 0;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(aa, '˥', 738);
            }
        }
        /// <summary>
        /// Runs action 3 to retrieve the message. With GetMessageSize on, the LIST n size becomes
        /// the progress total for Chunks[1], which header lines then reduce. With it off, the total
        /// is 0. Getting the size first sends its own command before the retrieval.
        /// </summary>
        public void GetSyncObject()
        {
            this.Chunks[1].total = this.messageState.Verbose ? this.GetLineCount() : 0;
            this.PerformAction(StateTransaction);
        }
        /// <summary>
        /// Retrieves headers only: Depth -1 makes action 3 send "TOP n 0". The previous Depth is
        /// restored in finally even when the retrieval throws.
        /// </summary>
        public void TryReadLine()
        {
            int aa = this.messageState.Depth;
            this.messageState.Depth = (-1);
            try
            {
                this.PerformAction(StateTransaction);
            }
            finally
            {
                this.messageState.Depth = (aa);
            }
        }
        /// <summary>
        /// Runs action 7: LIST, with each reply line reported through OnTopLine.
        /// </summary>
        public void RetrieveMessage()
        {
            this.PerformAction(ActionRetrieveHeaders);
        }
        /// <summary>
        /// Runs action 8: UIDL, with each reply line reported through OnMessageUid.
        /// </summary>
        public void GetLocalFilePath()
        {
            this.PerformAction(ActionRetrieveMessage);
        }
        public string FormatPassword(string aa)
        {
            System.IComparable<string> ac = DateTimeHelper.NormalizeToLocal(aa);
            return (ac) as string;
        }
        /// <summary>
        /// Clearing TargetFilePath when a stream is set means the file-opening steps, which need a
        /// non-empty path, skip opening a file.
        /// </summary>
        public void SetMessageStream(StreamWrapper aa)
        {
            this.SetOutputStream(aa);
            if (this.OutputStream != null)
            {
                this.TargetFilePath = "";
            }
        }
        /// <summary>
        /// Sends one command line and checks the reply in ResponseText. A null command logs
        /// nothing. ReadGreeting passes null and then reads the greeting from ResponseText, which
        /// goes through the same check.
        /// </summary>
        private void SendCommand(string aa)
        {
            object ac;
            if (aa != null)
            {
                string logged = aa;
                // Only the logged copy is masked; SendFormatted still receives the real command
                // with the credentials.
                if (aa.StartsWith("PASS ", StringComparison.OrdinalIgnoreCase))
                {
                    logged = "PASS ********";
                }
                else if (aa.StartsWith("AUTH PLAIN ", StringComparison.OrdinalIgnoreCase))
                {
                    logged = "AUTH PLAIN ********";
                }
                MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                    ac = ((SessionBase)(this)).syncObject, 'Ϫ', 963);
                try
                {
                    this.OnMessage(0, logged);
                }
                finally
                {
                    ResponseWrapper.ReleaseLock<object>(ac, 'Γ', 916);
                }
            }
            this.SendFormatted(aa, QuadeRix.SessionBase.NewLine);
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                ac = ((SessionBase)(this)).syncObject, '5', 28);
            try
            {
                // Every reply is logged with message kind 1, including failures, before it is
                // checked.
                this.OnMessage(1, this.ResponseText);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ac, 'ϡ', 998);
            }
            // POP3 positive replies (+OK) and SASL continuation lines ("+ ...") begin with '+'. A
            // reply that fails the match, such as -ERR, throws ErrorProtocol with the reply text,
            // and this ends the current action.
            if (!TextHelper2.Matches<string, string>(this.ResponseText, "+", 1000, 976))
            {
                throw new ConnectionException(ErrorProtocol, "POP protocol error. " + this.ResponseText + ".");
            }
        }
        /// <summary>
        /// Copies selected header values into the message fields after a retrieval. Each entry is
        /// tested against subject, from, date, cc, reply-to and to in that order. When a name
        /// appears twice, the later entry overwrites the earlier one, and entries with other names
        /// are skipped.
        /// </summary>
        private void ExtractHeaderFields()
        {
            int aa = 0;
            while (aa < this.headers.GetCount())
            {
                object ac = ((TextAccumulator2)(this.headers.GetItem(aa)));
                if ((ac as TextAccumulator2).Matches("subject"))
                {
                    System.IEquatable<string> ad = (ac as TextAccumulator2).GetBuffer();
                    this.messageState.Label = (ad as string);
                }
                else
                {
                    if ((ac as TextAccumulator2).Matches("from"))
                    {
                        this.fromText = (ac as TextAccumulator2).GetBuffer();
                    }
                    else
                    {
                        if ((ac as TextAccumulator2).Matches("date"))
                        {
                            this.dateText = (ac as TextAccumulator2).GetBuffer();
                        }
                        else
                        {
                            if ((ac as TextAccumulator2).Matches("cc"))
                            {
                                System.ICloneable ae = (ac as TextAccumulator2).GetBuffer();
                                this.messageState.OutputName = (ae as string);
                            }
                            else
                            {
                                if ((ac as TextAccumulator2).Matches("reply-to"))
                                {
                                    this.replyToText = (ac as TextAccumulator2).GetBuffer();
                                }
                                else
                                {
                                    if ((ac as TextAccumulator2).Matches("to"))
                                    {
                                        System.IComparable af =
                                            (ac as TextAccumulator2).GetBuffer();
                                        this.messageState.WorkingPath = (af as string);
                                    }
                                }
                            }
                        }
                    }
                }
                aa++;
            }
        }
        /// <summary>
        /// Clears the per-message text, the header list and the body before a new TOP or RETR;
        /// ExecuteAction calls it while holding the sync object.
        /// </summary>
        private void ResetMessageFields()
        {
            string aq = "";
            this.messageState.WorkingPath = aq;
            this.replyToText = aq;
            this.messageState.OutputName = aq;
            this.dateText = aq;
            this.fromText = aq;
            this.messageState.Label = aq;
            this.messageState.DestinationPath = aq;
            ListClearer.ClearList<System.Collections.ArrayList>(this.headers, 'ȅ', 'ɖ');
            // Entry gets a fresh empty buffer rather than null, so the body lines of the coming
            // retrieval have somewhere to go.
            object ag = new ByteBuffer5();
            this.messageState.Entry = (ag as ByteBuffer5);
        }
        /// <summary>
        /// Lets incoming data through and calls WaitRemaining until OnDataReceived or Abort returns
        /// Checksum to 0. It then stops accepting data, which happens outside the lock.
        /// </summary>
        private void WaitForCompletion()
        {
            object aa;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                aa = ((SessionBase)(this)).syncObject, 'ʔ', 701);
            try
            {
                this.SetAcceptData(true);
                while (this.Checksum != 0)
                {
                    this.WaitRemaining();
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(aa, '\u000B', 12);
            }
            this.SetAcceptData(false);
        }
        /// <summary>
        /// Sends STAT and parses the reply "+OK count size". The count is the text from position 4
        /// up to the next space (found from position 5 on), and the size is the text after that
        /// space. For example, "+OK 3 1200" gives Offset 3 and TotalBytes 1200.
        /// </summary>
        private void RefreshStatus()
        {
            this.SendCommand("STAT");
            int aa = SearchHelper.FindIndex<string>(this.ResponseText, ' ', 5, 497, 425);
            System.ICloneable ac = EncodingHelper.Substring(this.ResponseText, 4, aa);
            int ad = NumberParser.ParseIntValue<string>(ac as string, 353, 304);
            this.messageState.Offset = ad;
            ac = EncodingHelper.SubstringFrom(this.ResponseText, aa + 1);
            long ae = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(ac as string,
                                                                 'Υ', 974);
            this.messageState.TotalBytes = ae;
        }
        /// <summary>
        /// Prepares for a new action: base.MarkComplete, a reset of timeoutWaiter, and the current
        /// charset handed to timeoutWaiter.TryParseInt.
        /// </summary>
        internal void HasPendingWrite()
        {
            base.MarkComplete();
            this.timeoutWaiter.Reset();
            this.timeoutWaiter.TryParseInt(this.charset);
        }
        /// <summary>
        /// True only when no action is running.
        /// </summary>
        public bool ThrowPendingErrors()
        {
            bool aa = this.messageState.RetryCount == 0;
            return aa;
        }
        /// <summary>
        /// Public entry for numbered actions; ExecuteAction does the work.
        /// </summary>
        public void PerformAction(int aa)
        {
            this.ExecuteAction(aa);
        }
        /// <summary>
        /// Runs one numbered action. Value 0 aborts at once, without the busy check or the cleanup
        /// in the finally block. Any other value marks the session busy, runs that action's
        /// commands, and then in finally turns a recorded error into an exception. The busy mark is
        /// always cleared, so a failed action does not leave later calls failing with ErrorBusy.
        /// </summary>
        private void ExecuteAction(int aa)
        {
            System.IEquatable<string> ac;
            object ad;
            object ae;
            AuthenticatorBase af;
            System.IEquatable<string> ag;
            System.IComparable ah;
            System.Collections.Generic.IEnumerable<char> ai;
            System.Exception aj;
            object al;
            bool an = !(aa == 0);
            if (!an)
            {
                this.AbortInternal();
                return;
            }
            object ao;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                ao = ((SessionBase)(this)).syncObject, 'ʑ', 696);
            int ap;
            System.Array aq;
            try
            {
                // The busy check and the storing of the new action happen under one lock, so two
                // callers cannot both start an action.
                an = this.messageState.RetryCount == 0;
                if (!an)
                {
                    throw new ConnectionException(ErrorBusy, "Busy performing current action.");
                }
                this.HasPendingWrite();
                int @as = aa;
                this.messageState.RetryCount = (@as);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ao, 'ǰ', 503);
            }
            try
            {
                ap = aa;
                switch (ap)
                {
                    case 1:
                        an = this.IsConnected();
                        if (!an)
                        {
                            this.ConnectToServer();
                        }
                        // Phase picks the login: 0 is USER/PASS, 1 CRAM-MD5, 2 NTLM, 3 APOP, 4
                        // AUTH PLAIN, 5 DIGEST-MD5 and 6 GSSAPI; any other value sends no login
                        // commands. Each step goes through SendCommand, so a rejected step throws
                        // and skips the STAT that follows.
                        ap = base.Phase;
                        switch (ap)
                        {
                            case 0:
                                this.SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("USER ", this.userName, 41, 14));
                                this.SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("PASS ", this.password, 816, 791));
                                break;
                            case 1:
                                this.SendCommand("AUTH CRAM-MD5");
                                // The server challenge is the reply text after its first space. It
                                // is encoded to bytes and signed with user name and password by
                                // ComputeSignature, and the signature is sent back as text.
                                ac = EncodingHelper.SubstringFrom(this.ResponseText,
                                                    ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, " ", 583, 559) + 1);
                                ad = this.ComputeSignature(EncodingHelper.EncodeDefault(ac as string), this.userName, this.password);
                                this.SendCommand(EncodingHelper.DecodeBytesToText(ad as byte[]));
                                break;
                            case 2:
                                // NTLM takes two rounds. The first header is built with an empty
                                // challenge, and the second from the text after the first space of
                                // the server's reply to the first.
                                this.SendCommand("AUTH NTLM");
                                this.SendCommand(this.BuildAuthHeader("NTLM", this.userName,
                                                        this.password, this.GetRemoteHost(),
                                                        ""));
                                this.SendCommand(this.BuildAuthHeader("NTLM", this.userName,
                                                        this.password, this.GetRemoteHost(),
                                                        EncodingHelper.SubstringFrom(this.ResponseText,
                                                            ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, " ", 792, 880) + 1)));
                                break;
                            // APOP sends the user name and a digest of the greeting timestamp
                            // followed by the password. ComputeApopDigest throws
                            // ErrorApopTimestamp when the greeting had no timestamp.
                            case 3:
                                this.SendCommand(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
                                    "APOP ", this.userName, " ", this.ComputeApopDigest(), 'Ƥ', 384));
                                break;
                            case 4:
                                // AUTH PLAIN is sent in one line, together with the authorization
                                // identity option (messageState.SourcePath) as well as user name
                                // and password.
                                ae = new LoginAuthenticator();
                                (ae as LoginAuthenticator).SetSessionId(1);
                                this.SendCommand(PathAndCryptoSupport.JoinPaths<string, string>("AUTH PLAIN ",
                                    (ae as LoginAuthenticator).BuildResponse(this.userName, this.password, this.messageState.SourcePath),
                                    280, 319));
                                break;
                            case 5:
                                // The digest URI is "pop/" followed by the server name. The
                                // challenge after the first space of the reply to AUTH DIGEST-MD5
                                // is processed before the response is built.
                                af = new DigestAuthenticator();
                                ((AuthenticatorBase)(af as DigestAuthenticator)).SetSessionId(1);
                                (af as DigestAuthenticator).SetDigestUri(PathAndCryptoSupport.JoinPaths<string, string>("pop/",
                                                                   this.GetServerName(),
                                                                   145, 182));
                                this.SendCommand("AUTH DIGEST-MD5");
                                (af as DigestAuthenticator).ProcessChallenge(EncodingHelper.SubstringFrom(this.ResponseText,
                                    ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, " ", 1014, 926) + 1));
                                ag = (af as DigestAuthenticator).BuildResponse(this.userName, this.password,
                                                     this.messageState.SourcePath);
                                // Line breaks are removed from the digest response so that it goes
                                // out as a single command line.
                                this.SendCommand(TransferPump.ReplaceText<string, string, string>(
                                    (ag as string), QuadeRix.SessionBase.NewLine, "", 'æ', 'ê'));
                                break;
                            case 6:
                                // A null or empty configured SPN falls back to "POP3/" followed by
                                // the remote host, for example "POP3/mail.example.org".
                                ah = this.GetKerberosSpn();
                                an =
                                    ((ah as string) != null && EncodeStream.GetStringLength<string>(ah as string, 308, 259) != 0);
                                if (!an)
                                {
                                    ah = PathAndCryptoSupport.JoinPaths<string, string>("POP3/", this.GetRemoteHost(), 428, 395);
                                }
                                this.SendCommand("AUTH GSSAPI");
                                this.SendCommand(this.BuildAuthHeader("Kerberos", this.userName,
                                                        this.password,
                                                        (ah as string), ""));
                                this.SendCommand(this.BuildSealedAuth(EncodingHelper.SubstringFrom(this.ResponseText,
                                    ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, " ", 686, 710) + 1), this.userName));
                                break;
                        }
                        // STAT after login fills the message count and mailbox size for every
                        // login mechanism.
                        this.RefreshStatus();
                        break;
                    case 2:
                        an = !this.IsConnected();
                        if (!an)
                        {
                            // A disconnect is attempted only when connected.
                            // SetConnectionActive(false) sits in finally, so the connection is
                            // dropped even when QUIT throws.
                            try
                            {
                                MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                                    ao = ((SessionBase)(this)).syncObject, 'Ϧ', 975);
                                try
                                {
                                    this.OnMessage(2,
                                            "Forcing disconnection from POP server.");
                                }
                                finally
                                {
                                    ResponseWrapper.ReleaseLock<object>(ao, 'Ū', 365);
                                }
                                this.SendCommand("QUIT");
                            }
                            finally
                            {
                                this.SetConnectionActive(false);
                            }
                        }
                        break;
                    case 5:
                        this.SendCommand("RSET");
                        break;
                    case 4:
                        this.SendCommand(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("DELE ", this.messageNumber, 55, 58));
                        this.RefreshStatus();
                        break;
                    case 3:
                        {
                            // Recipients are cleared before the lock. The lock covers resetting
                            // the message fields and building the command from Depth, so a
                            // concurrent SetTopLines cannot change it halfway through.
                            ListClearer.ClearList<System.Collections.ArrayList>(this.recipients, 'q', '"');
                            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                                ao = ((SessionBase)(this)).syncObject, 'Ō', 357);
                            try
                            {
                                this.ResetMessageFields();
                                ap = this.messageState.Depth;
                                // Depth -1 sends "TOP n 0" (headers only), 0 sends "RETR n", and a
                                // positive value sends TOP with that many body lines. For example,
                                // message 3 with Depth 10 gives "TOP 3 10".
                                switch (ap)
                                {
                                    case -1:
                                        ai = Asn1BitString.JoinValues<object, object, object>("TOP ", this.messageNumber, " 0", 875, 779);
                                        break;
                                    case 0:
                                        ai = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("RETR ", this.messageNumber, 940, 929);
                                        break;
                                    default:
                                        aq = new object[4];
                                        (aq as object[])[0] = "TOP ";
                                        (aq as object[])[1] = this.messageNumber;
                                        (aq as object[])[2] = " ";
                                        (aq as object[])[3] = this.messageState.Depth;
                                        ai = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(aq as object[], 967, '΄');
                                        break;
                                }
                            }
                            finally
                            {
                                ResponseWrapper.ReleaseLock<object>(ao, '̮', 809);
                            }
                            this.SendCommand(ai as string);
                            // Read state 1 makes OnDataReceived treat the following lines as
                            // headers until an empty line or the closing '.'.
                            this.Checksum = 1;
                            long at = 0;
                            this.messageState.BytesCopied = at;
                            // With IncludeHeaders on, the target file opens now so the headers are
                            // written to it too; otherwise BeginMessageBody opens it when the body
                            // starts. A file error is stored as pending rather than thrown, so the
                            // reply is still read to its end.
                            an = !this.messageState.IsRecursive;
                            if (!an)
                            {
                                an = EncodeStream.GetStringLength<string>(this.TargetFilePath, 255, 200) == 0;
                                if (!an)
                                {
                                    try
                                    {
                                        this.OpenTargetFile(0L);
                                    }
                                    catch (ConnectionException bc)
                                    {
                                        aj = bc;
                                        this.SetError(aj as ConnectionException);
                                        this.SetPendingError(aj as ConnectionException);
                                    }
                                }
                                this.OnProgress(1);
                            }
                            // Blocks until the closing line resets the read state, then copies
                            // subject, from, date, cc, reply-to and to from the collected headers.
                            this.WaitForCompletion();
                            this.ExtractHeaderFields();
                            break;
                        }
                    case 7:
                        // Read state 3 sends each LIST line to OnTopLine. State 4, used next,
                        // sends UIDL lines to OnMessageUid.
                        this.SendCommand("LIST");
                        this.Checksum = 3;
                        this.WaitForCompletion();
                        break;
                    case 8:
                        this.SendCommand("UIDL");
                        this.Checksum = 4;
                        this.WaitForCompletion();
                        break;
                    case 9:
                        // Value 9 only refreshes STAT; GetMessageSizeAsync then reads TotalBytes.
                        this.RefreshStatus();
                        break;
                    case 10:
                        // LIST n has a single-line reply, which GetLineCount parses from
                        // ResponseText.
                        this.SendCommand(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("LIST ", this.messageNumber, 958, 947));
                        break;
                    case 11:
                        // UIDL n has a single-line reply, which GetSubject parses from
                        // ResponseText.
                        this.SendCommand(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("UIDL ", this.messageNumber, 748, 737));
                        break;
                    case 6:
                        // An empty custom command sends nothing, and the action still ends
                        // normally.
                        an = EncodeStream.GetStringLength<string>(this.customCommand, 408, 431) <= 0;
                        if (!an)
                        {
                            this.SendCommand(this.customCommand);
                        }
                        break;
                }
            }
            finally
            {
                // Runs under the sync object whatever the outcome. If an error with code 201 was
                // recorded, SwitchConnection(false, true) is tried first and its own
                // ConnectionException is dropped. After that the pending error is thrown.
                System.Threading.Monitor.Enter(ao = ((SessionBase)(this)).syncObject);
                try
                {
                    try
                    {
                        an = ((SessionBase)(this)).lastError == null;
                        if (!an)
                        {
                            an = !(((SessionBase)(this)).lastError.ReadErrorCode() == 201);
                            if (!an)
                            {
                                try
                                {
                                    this.SwitchConnection(false, true);
                                }
                                catch (ConnectionException bh)
                                {
                                    al = bh;
                                }
                            }
                            ((SessionBase)(this)).ThrowPendingErrors();
                        }
                    }
                    finally
                    {
                        // The busy mark is cleared before base.ThrowPendingErrors, so the session
                        // accepts a new action even when this one ends with an exception.
                        int au = 0;
                        this.messageState.RetryCount = (au);
                        base.ThrowPendingErrors();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(ao);
                }
            }
        }
        internal override void UpdateState()
        {
            this.negotiationMode = 3;
        }
        /// <summary>
        /// Resets the STAT figures and the APOP timestamp, clears the cached message data through
        /// SetMessageNumber(1), then connects according to the SSL start mode. aa records whether
        /// the greeting was already read, so that it is not read twice.
        /// </summary>
        private void ConnectToServer()
        {
            bool aa;
            int ac;
            bool ad;
            int ae = 0;
            this.messageState.Offset = ae;
            long af = 0;
            this.messageState.TotalBytes = af;
            this.apopTimestamp = null;
            this.OnMessage(2, "Connecting to mail server.");
            this.GenerateKeyParameters();
            this.SetMessageNumber(1);
            aa = false;
            ac = this.GetSslStartMode();
            switch (ac)
            {
                case 0:
                case 2:
                    // Mode 0 on a port other than 110 (for example 995) starts TLS before the
                    // greeting. Mode 0 on port 110, and mode 2 on any port, read the plain
                    // greeting, send STLS and then start TLS. Mode 1 always starts TLS first, and
                    // any other mode stays in plain text.
                    ad = ac == 0 && this.GetRemotePort() != PopPort;
                    if (ad)
                    {
                        this.StartSsl();
                        break;
                    }
                    this.ReadGreeting();
                    aa = true;
                    this.SendCommand("STLS");
                    this.StartSsl();
                    break;
                case 1:
                    this.StartSsl();
                    break;
            }
            ad = aa;
            if (!ad)
            {
                this.ReadGreeting();
            }
        }
        /// <summary>
        /// Reads the greeting through SendCommand(null). Everything from the first '&lt;' to the
        /// end becomes apopTimestamp; for example, "+OK ready &lt;12.34@host&gt;" gives
        /// "&lt;12.34@host&gt;". Without a '&lt;' the value stays as ConnectToServer left it.
        /// </summary>
        private void ReadGreeting()
        {
            this.SendCommand((string)(null));
            int aa = ConnectionHandlerBase2.FindTextIndex<string, string>(this.ResponseText, "<", 1013, 925);
            bool ac = aa <= (-1);
            if (!ac)
            {
                this.apopTimestamp = EncodingHelper.SubstringFrom(this.ResponseText, aa);
            }
        }
        /// <summary>
        /// The digest is built from the timestamp immediately followed by the password, with no
        /// separator, and encoded in two EncodeNumberText passes.
        /// </summary>
        private string ComputeApopDigest()
        {
            object aa;
            bool ac = !(this.apopTimestamp == null);
            if (!ac)
            {
                throw new ConnectionException(ErrorApopTimestamp, "APOP timestamp not found.");
            }
            aa = EncodingHelper.EncodeNumberText(8, EncodingHelper.EncodeNumberText(6,
                PathAndCryptoSupport.JoinPaths<string, string>(this.apopTimestamp, this.password, 799, 824)));
            return (aa) as string;
        }
        /// <summary>
        /// Number of the running action, or 0 when idle.
        /// </summary>
        public int GetState2()
        {
            int aa = this.messageState.RetryCount;
            return aa;
        }
        public void SetAutoDecodeHeaders(bool aa)
        {
            this.autoDecodeHeaders = aa;
        }
        /// <summary>
        /// Reports autoDecodeHeaders; ApplyConfigProperty uses it to answer the AutoDecodeHeaders
        /// query.
        /// </summary>
        public bool GetUseSecureAuth()
        {
            bool aa = this.autoDecodeHeaders;
            return aa;
        }
        /// <summary>
        /// Checks the index and fills an empty slot before returning the entry at that index.
        /// </summary>
        public DisplayText GetRecipient3(int aa)
        {
            this.EnsureRecipient(aa);
            object ac = ((DisplayText)(this.recipients.GetAt(aa)));
            return (ac) as DisplayText;
        }
        /// <summary>
        /// Throws code 202 for an index outside 0 to count-1. A null slot gets a new DisplayText
        /// inserted at that index.
        /// </summary>
        internal void EnsureRecipient(int aa)
        {
            bool ac = aa >= 0 && aa < this.recipients.GetCount();
            if (!ac)
            {
                throw new ConnectionException(202, "Invalid MessageRecipientIndex.");
            }
            ac = !(this.recipients.GetAt(aa) == null);
            if (!ac)
            {
                this.recipients.InsertBefore(new DisplayText(), aa);
            }
        }
        public ElementList GetRecipients()
        {
            System.Collections.ArrayList aa = this.recipients;
            return (aa as ElementList);
        }
        public int GetRecipientCount()
        {
            int aa = this.recipients.GetCount();
            return aa;
        }
        /// <summary>
        /// Negative counts are ignored; any other value is passed to TrimTo.
        /// </summary>
        public void SetRecipientCount(int aa)
        {
            bool ac = aa < 0;
            if (!ac)
            {
                this.recipients.TrimTo(aa);
            }
        }
        public string GetServerName()
        {
            System.Collections.IEnumerable aa = this.GetRemoteHost();
            return (aa as string);
        }
        public void SetServerName(string aa)
        {
            this.SetHeaderText(aa);
        }
        public int GetServerStatus()
        {
            int aa = this.GetRemotePort();
            return aa;
        }
        public void SetServerPort(int aa)
        {
            this.SetRemotePort(aa);
        }
        public string GetUserName()
        {
            System.IConvertible aa = this.userName;
            return (string)(aa);
        }
        /// <summary>
        /// Stores the user name for USER and the other logins; null becomes an empty string.
        /// </summary>
        public void WriteString(string aa)
        {
            this.userName = aa != null ? aa : "";
        }
        public string GetPassword()
        {
            System.IComparable<string> aa = this.password;
            return (aa) as string;
        }
        /// <summary>
        /// Stores the password; null becomes an empty string. SendCommand masks it in the log for
        /// USER/PASS and AUTH PLAIN.
        /// </summary>
        public void SetPassword(string aa)
        {
            this.password = aa != null ? aa : "";
        }
        /// <summary>
        /// Returns the unique id of the current message, or an empty string when not connected. The
        /// first call per message sends "UIDL n" (action 11) and keeps the text after the first
        /// space found from position 4; for example, "+OK 2 QhdPYR" gives "QhdPYR".
        /// SetMessageNumber clears the cached value, and a failure is stored as pending with an
        /// empty result.
        /// </summary>
        public string GetSubject()
        {
            object aa, ac;
            bool ad = this.IsConnected();
            if (!ad)
            {
                ac = "";
            }
            else
            {
                ad = !(this.messageState.Mask == null);
                if (!ad)
                {
                    try
                    {
                        this.ExecuteAction(ActionRetrieveTimestamp);
                        System.IComparable<string> ae = EncodingHelper.SubstringFrom(this.ResponseText,
                            SearchHelper.FindIndex<string>(this.ResponseText, ' ', 4, 123, 35) + 1);
                        this.messageState.Mask = (ae as string);
                    }
                    catch (System.Exception ag)
                    {
                        aa = ag;
                        this.SetPendingError(new ConnectionException((System.Exception)aa));
                        return "";
                    }
                }
                ac = this.messageState.Mask;
            }
            return (string)(ac);
        }
        public int GetMessageCount()
        {
            int aa = this.messageState.Offset;
            return aa;
        }
        /// <summary>
        /// Sends STAT and returns the mailbox size. On failure the error is stored as pending and
        /// the previously stored size is returned.
        /// </summary>
        public long GetMessageSizeAsync()
        {
            object aa;
            try
            {
                this.ExecuteAction(ActionRetrieveTop);
            }
            catch (System.Exception ad)
            {
                aa = ad;
                this.SetPendingError(new ConnectionException((System.Exception)aa));
            }
            long ac = this.messageState.TotalBytes;
            return ac;
        }
        public int GetMessageNumber()
        {
            int aa = this.messageNumber;
            return aa;
        }
        /// <summary>
        /// Clamps the number to at least 1, so 0 or -5 become 1. It then drops everything cached
        /// for the old message: headers, body buffer, LIST size and unique id.
        /// </summary>
        public void SetMessageNumber(int aa)
        {
            object ac;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                ac = ((SessionBase)(this)).syncObject, 'ϵ', 988);
            try
            {
                this.messageNumber = aa < 1 ? 1 : aa;
                ListClearer.ClearList<System.Collections.ArrayList>(this.headers, 'ǹ', 'ƪ');
                object ad = null;
                this.messageState.Entry = (ad as ByteBuffer5);
                this.messageSize = 0;
                object ae = null;
                this.messageState.Mask = (ae as string);
            }
            finally
            {
                System.Threading.Monitor.Exit(ac);
            }
        }
        /// <summary>
        /// Returns the size of the current message from "LIST n", parsed after the first space
        /// found from position 4; for example, "+OK 2 1840" gives 1840. Returns 0 when not
        /// connected. Because 0 means not yet fetched, a message whose size really is 0 is asked
        /// for again on each call.
        /// </summary>
        public int GetLineCount()
        {
            object aa;
            int ac;
            bool ad = this.IsConnected();
            if (!ad)
            {
                ac = 0;
            }
            else
            {
                ad = !(this.messageSize == 0);
                if (!ad)
                {
                    try
                    {
                        this.ExecuteAction(ActionRetrieveSize);
                        this.messageSize = NumberParser.ParseIntValue<string>(EncodingHelper.SubstringFrom(this.ResponseText,
                            SearchHelper.FindIndex<string>(this.ResponseText, ' ', 4, 887, 815) + 1), 669, 716);
                    }
                    catch (System.Exception ae)
                    {
                        aa = ae;
                        this.SetPendingError(new ConnectionException((System.Exception)aa));
                    }
                }
                ac = this.messageSize;
            }
            return ac;
        }
        public int GetTopLines()
        {
            int aa = this.messageState.Depth;
            return aa;
        }
        /// <summary>
        /// Negative values clamp to 0, which sends RETR; the headers-only value -1 is set only
        /// inside TryReadLine.
        /// </summary>
        public void SetTopLines(int aa)
        {
            int ac = aa > 0 ? aa : 0;
            this.messageState.Depth = (ac);
        }
        public bool GetAllowBody()
        {
            bool aa = this.messageState.IsRecursive;
            return aa;
        }
        public void SetAllowBody(bool aa)
        {
            bool ac = aa;
            this.messageState.IsRecursive = (ac);
        }
        /// <summary>
        /// Stores the command (null becomes empty) and runs action 6 to send it.
        /// </summary>
        public void SendCustomCommand(string aa)
        {
            this.customCommand = aa != null ? aa : "";
            this.ExecuteAction(ActionRetrieveUidl);
        }
        /// <summary>
        /// Returns the live header list itself; the lock only covers reading the reference.
        /// </summary>
        public ElementList GetHeaderList()
        {
            System.Collections.ArrayList aa;
            object ac;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                ac = ((SessionBase)(this)).syncObject, 'Ġ', 265);
            try
            {
                aa = this.headers;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ac, 'Ȫ', 557);
            }
            return (ElementList)(aa);
        }
        /// <summary>
        /// Decodes the kept body with DecodeAll. If that throws a ConnectionException, ToText is
        /// used instead, and with no body an empty string is returned.
        /// </summary>
        public string GetBodyText()
        {
            object aa, ac, ad;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(
                ad = ((SessionBase)(this)).syncObject, 'Ĝ', 309);
            try
            {
                bool ae = !(this.messageState.Entry == null);
                if (!ae)
                {
                    ac = "";
                }
                else
                {
                    try
                    {
                        ac = this.messageState.Entry.DecodeAll();
                    }
                    catch (ConnectionException ag)
                    {
                        aa = ag;
                        ac = this.messageState.Entry.ToText();
                    }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(ad, 'ƫ', 428);
            }
            return (ac) as string;
        }
        /// <summary>
        /// Builds one text from all stored headers, one NewLine-terminated line per header, with
        /// each header's buffer after a space.
        /// </summary>
        public string GetCcList()
        {
            System.ICloneable aa;
            int ac;
            bool ad;
            System.Collections.IEnumerable ae;
            aa = "";
            ac = 0;
            while (ac < this.headers.GetCount())
            {
                ad = EncodeStream.GetStringLength<string>(((TextAccumulator2)(this.headers.GetAt(ac))).GetFrameworkLabel(), 488,
                                           479) <= 0;
                if (!ad)
                {
                    aa = TransferPump.ReplaceText<string, string, string>((aa as string),
                                                               ((TextAccumulator2)
                                                                 (this.headers.GetAt
                                                                     (ac)))
                                                                  .GetFrameworkLabel(), ":",
                                                               'ƍ', 'Ɔ');
                }
                aa = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings
                   <string, string, string, string>(aa as string, " ",
                                                     ((TextAccumulator2)
                                                       (this.headers.GetAt(ac))).GetBuffer(),
                                                     QuadeRix.SessionBase.NewLine,
                                                     'Z', 126);
                ac++;
            }
            ae = (aa as string);
            return (ae) as string;
        }
        /// <summary>
        /// Parses raw header text into the header list with MessageParser2.ParseLines.
        /// </summary>
        public void AddHeader(string aa)
        {
            MessageParser2.ParseLines(this.headers, aa);
        }
        /// <summary>
        /// Creates the body buffer on first use, then hands the bytes to SetBytes.
        /// </summary>
        internal void AppendBody(byte[] aa)
        {
            bool ac = !(this.messageState.Entry == null);
            if (!ac)
            {
                object ad = new ByteBuffer5();
                this.messageState.Entry = (ad as ByteBuffer5);
            }
            this.messageState.Entry.SetBytes(aa);
        }
        /// <summary>
        /// Returns SessionBase.emptyBytes when no body buffer exists.
        /// </summary>
        public byte[] GetBodyBytes()
        {
            System.Array aa = this.messageState.Entry == null
                                 ? QuadeRix.SessionBase.emptyBytes
                                 : this.messageState.Entry.ToArray();
            return (aa as byte[]);
        }
        public string GetSubjectText()
        {
            object aa = this.messageState.Label;
            return (aa as string);
        }
        public string GetFromText()
        {
            System.Collections.Generic.IEnumerable<char> aa = this.fromText;
            return (aa as string);
        }
        public string GetDateText()
        {
            object aa = this.dateText;
            return (aa as string);
        }
        /// <summary>
        /// Returns OutputName, which ExtractHeaderFields fills from the "cc" header.
        /// </summary>
        public string GetReplyTo()
        {
            object aa = this.messageState.OutputName;
            return (aa as string);
        }
        /// <summary>
        /// Returns replyToText, which ExtractHeaderFields fills from the "reply-to" header.
        /// </summary>
        public string GetMessageId()
        {
            object aa = this.replyToText;
            return (aa as string);
        }
        /// <summary>
        /// Returns WorkingPath, which ExtractHeaderFields fills from the "to" header.
        /// </summary>
        public string GetToText()
        {
            System.ICloneable aa = this.messageState.WorkingPath;
            return (aa as string);
        }
        /// <summary>
        /// Forwards to the listener when present; the fourth argument is not passed on.
        /// </summary>
        public override void OnMessageReceived(string aa, int ac, string ad, string ae)
        {
            bool af = this.listener == null;
            if (!af)
            {
                this.listener.WriteRecord(aa, ac, ad);
            }
        }
        /// <summary>
        /// Code 0 is logged as a successful connection; any other code stores a pending
        /// ErrorConnection.
        /// </summary>
        public override void OnError(int aa, string ac)
        {
            bool ad = !(aa == 0);
            if (!ad)
            {
                this.OnMessage(2, "Connected.");
            }
            else
            {
                this.SetPendingError(new ConnectionException(ErrorConnection,
                               "Error communicating with server."));
            }
        }
        /// <summary>
        /// Code 0 is logged as a normal disconnect; any other code stores a pending
        /// ErrorConnection.
        /// </summary>
        public override void OnClosed(int aa, string ac)
        {
            bool ad = !(aa == 0);
            if (!ad)
            {
                this.OnMessage(2, "Disconnected.");
            }
            else
            {
                this.SetPendingError(new ConnectionException(ErrorConnection,
                               "Error communicating with server."));
            }
        }
        /// <summary>
        /// Moves from headers to body. Without IncludeHeaders, the target file opens here (when a
        /// path is set), so headers never reach it. It then sets the line-start flag, switches to
        /// read state 2, resets the last-header index and the previous header value, and reports
        /// progress.
        /// </summary>
        private void BeginMessageBody()
        {
            object aa;
            bool ac = this.messageState.IsRecursive;
            if (!ac)
            {
                ac = EncodeStream.GetStringLength<string>(this.TargetFilePath, 500, 451) == 0;
                if (!ac)
                {
                    try
                    {
                        this.OpenTargetFile(0L);
                    }
                    catch (ConnectionException af)
                    {
                        aa = af;
                        this.SetError(aa as ConnectionException);
                        this.SetPendingError(aa as ConnectionException);
                    }
                }
            }
            bool ad = true;
            this.messageState.Overwrite = (ad);
            this.Checksum = 2;
            this.OnProgress(1);
            int ae = -1;
            this.messageState.Limit = (ae);
            this.lastHeaderValue = "";
        }
        /// <summary>
        /// Handles one received chunk. ac is true when the chunk ended a line: CRLF is then written
        /// back after it and counted as 2 bytes. What happens depends on the Checksum read state.
        /// </summary>
        public override void OnDataReceived(byte[] aa, bool ac)
        {
            object ad;
            System.IComparable ae, af;
            System.ICloneable ag;
            System.IConvertible ah;
            object ai;
            int aj;
            System.Array al;
            System.IEquatable<string> an;
            int ao, ap, aq;
            System.Runtime.InteropServices._Exception @as;
            System.IComparable<string> at;
            // A lone '.' (byte 46) that completes a line while still in the header state means the
            // message has no empty line before its end. Switching to the body state first lets the
            // body case below treat the line as the terminator.
            bool au = this.Checksum != 1 || !ac || !(aa.Length == 1) || !(aa[0] == 46);
            if (!au)
            {
                this.BeginMessageBody();
            }
            int av = this.Checksum;
            switch (av)
            {
                case 0:
                    base.OnDataReceived(aa, ac);
                    break;
                case 1:
                    // In the header state, raw lines go to the output only with IncludeHeaders on;
                    // with PopulateMessageText on they are also kept in Entry.
                    au = !this.messageState.IsRecursive;
                    if (!au)
                    {
                        try
                        {
                            this.WriteBlock(aa, (ac
                                           ? QuadeRix.SessionBase.crLfBytes
                                           : QuadeRix.SessionBase.emptyBytes));
                        }
                        catch (ConnectionException bi)
                        {
                            ad = bi;
                            this.SetError(ad as ConnectionException);
                            this.SetPendingError(ad as ConnectionException);
                        }
                        au = this.messageState.Entry == null || !this.messageState.Completed;
                        if (!au)
                        {
                            this.messageState.Entry.SetOrAppend(aa).Append((ac
                                                   ? QuadeRix.SessionBase.crLfBytes
                                                   : QuadeRix.SessionBase.emptyBytes));
                        }
                    }
                    // Header parsing happens only on complete lines; a partial chunk is only
                    // copied.
                    au = !ac;
                    if (!au)
                    {
                        // An empty line ends the header block. The expected size (A) is reduced by the
                        // terminator length only when enough remains, so it never goes negative.
                        au = !(aa.Length == 0);
                        if (!au)
                        {
                            au = this.Chunks[1].total < this.GetEol().Length;
                            if (!au)
                            {
                                this.Chunks[1].total -= this.GetEol().Length;
                            }
                            this.BeginMessageBody();
                        }
                        else
                        {
                            // For example, with 1000 bytes expected, "Subject: hi" (11 bytes) plus
                            // CRLF leaves 987.
                            au = this.Chunks[1].total < aa.Length + this.GetEol().Length;
                            if (!au)
                            {
                                this.Chunks[1].total -= aa.Length + this.GetEol().Length;
                            }
                            // The raw value (ah) is kept before optional decoding, so OnHeader can
                            // check it for encoded-word markers.
                            ae = EncodingHelper.DecodePlatformText(aa);
                            af = MessageParser2.ExtractName(ae as string);
                            ag = MessageParser2.ExtractValue(ae as string);
                            ah = (ag as string);
                            au = !this.autoDecodeHeaders;
                            if (!au)
                            {
                                ag = this.timeoutWaiter.DecodeHeader(ag as string);
                            }
                            this.OnHeader(af as string, ag as string,
                                    (string)(ah));
                            // Named To and Cc lines feed recipients through ReplaceEntries, with 0
                            // for TO and 1 for CC.
                            au = EncodeStream.GetStringLength<string>(af as string, 466, 485)
                                    <= 0;
                            if (!au)
                            {
                                au = !EncodingHelper.EqualsIgnoreCaseText(af as string, "TO");
                                if (!au)
                                {
                                    TypeSignatureParser.ReplaceEntries(this.recipients, (ag as string), 0);
                                }
                                else
                                {
                                    au = !EncodingHelper.EqualsIgnoreCaseText(af as string, "CC");
                                    if (!au)
                                    {
                                        TypeSignatureParser.ReplaceEntries(this.recipients, ag as string,
                                                      1);
                                    }
                                }
                            }
                            else
                            {
                                // A continuation line with text parses the full buffer of the last
                                // stored header (Limit) again when that header is To or Cc, so
                                // folded address lists are read in full. Errors from this become
                                // pending errors.
                                au = EncodeStream.GetStringLength<string>(ag as string, 747,
                                                           732) <= 0 ||
                                     !(this.messageState.Limit > -1);
                                if (!au)
                                {
                                    try
                                    {
                                        ai = ((TextAccumulator2)(this.headers.GetAt(this.messageState.Limit)));
                                        au =
                                            !EncodingHelper.EqualsIgnoreCaseText("TO",
                                                            (ai as TextAccumulator2).GetFrameworkLabel());
                                        if (!au)
                                        {
                                            TypeSignatureParser.ReplaceEntries(this.recipients,
                                                          (ai as TextAccumulator2).GetBuffer(), 0);
                                        }
                                        else
                                        {
                                            au =
                                                !EncodingHelper.EqualsIgnoreCaseText("CC",
                                                                (ai as TextAccumulator2
                                                                   ).GetFrameworkLabel());
                                            if (!au)
                                            {
                                                TypeSignatureParser.ReplaceEntries(this.recipients,
                                                              ((TextAccumulator2)(ai)).GetBuffer(),
                                                              1);
                                            }
                                        }
                                    }
                                    catch (ConnectionException bs)
                                    {
                                        ad = bs;
                                        this.SetError(ad as ConnectionException);
                                        this.SetPendingError(ad as ConnectionException);
                                    }
                                }
                            }
                            // DestinationPath keeps the last non-empty header name, so
                            // continuation lines of a folded Content-Type are also parsed for a
                            // charset. That charset is then applied to Entry.
                            au = EncodeStream.GetStringLength<string>(af as string, 771, 820)
                                    <= 0;
                            if (!au)
                            {
                                System.Collections.Generic.IEnumerable<char> aw
                                    = (af as string);
                                this.messageState.DestinationPath = (aw as string);
                            }
                            au = !EncodingHelper.EqualsIgnoreCaseText(this.messageState.DestinationPath, "Content-Type");
                            if (!au)
                            {
                                this.timeoutWaiter.ParseCharset(ag as string);
                                au = this.messageState.Entry == null;
                                if (!au)
                                {
                                    this.messageState.Entry.SetEncoding(this.timeoutWaiter.GetCharset());
                                }
                            }
                        }
                    }
                    break;
                // Body state: copies lines while removing POP3 dot-stuffing and watches for the
                // closing line.
                case 2:
                    {
                        aj = aa.Length;
                        // Only a chunk at a line start that begins with '.' is special. A lone '.'
                        // ends the message, unless AllowTerminationOctetInBody is on and more
                        // socket data is pending. Otherwise the leading dot is removed, so "..abc"
                        // becomes ".abc".
                        au = !this.messageState.Overwrite || !(aj > 0) || !(aa[0] == 46);
                        if (!au)
                        {
                            aj--;
                            au = !(aj == 0) || (this.messageState.IsDirectory &&
                                                this.socketWrapper.HasPendingData());
                            if (!au)
                            {
                                // Ending the message closes the output, reports the finish, sets
                                // Checksum to 0 to release WaitForCompletion, and hands the sync
                                // object to NetworkHelper.ReleaseObject.
                                this.CloseStreams();
                                this.OnFinished(1);
                                this.Checksum = 0;
                                NetworkHelper.ReleaseObject(((SessionBase)(this)).syncObject);
                                break;
                            }
                            // A lone '.' kept because more data is pending is passed on unchanged,
                            // adding 0 body bytes.
                            au = this.messageState.IsDirectory && !(aj > 0);
                            if (!au)
                            {
                                al = aa;
                                aa = new byte[aj];
                                UtilityHelpers.CopyArray(al as byte[], 1, aa, 0, aj);
                            }
                        }
                        // The next chunk is at a line start only when this one ended its line.
                        bool bb = ac;
                        this.messageState.Overwrite = (bb);
                        // BytesCopied counts bytes after dot removal plus 2 per line end; "..abc"
                        // with CRLF adds 4 + 2 = 6.
                        System.Int64 bc = this.messageState.BytesCopied + aj;
                        this.messageState.BytesCopied = (bc);
                        au = !ac;
                        if (!au)
                        {
                            System.Int64 bd = this.messageState.BytesCopied + 2;
                            this.messageState.BytesCopied = (bd);
                        }
                        try
                        {
                            this.WriteBlock(aa, (ac
                                           ? QuadeRix.SessionBase.crLfBytes
                                           : QuadeRix.SessionBase.emptyBytes));
                        }
                        catch (ConnectionException ci)
                        {
                            ad = ci;
                            this.SetError(ad as ConnectionException);
                            this.SetPendingError(ad as ConnectionException);
                        }
                        au = this.messageState.Entry == null || !this.messageState.Completed;
                        if (!au)
                        {
                            this.messageState.Entry.SetOrAppend(aa).Append((ac
                                                   ? (QuadeRix.SessionBase.crLfBytes)
                                                   : (QuadeRix.SessionBase.emptyBytes))
                                        );
                        }
                        // The file and Entry get the raw bytes. Only the copy reported to the
                        // listener is recoded, and only when a charset is known.
                        au = EncodeStream.GetStringLength<string>(this.timeoutWaiter.GetCharset(), 607, 616) <=
                             0;
                        if (!au)
                        {
                            aa = EncodingHelper.EncodeDefault(this.timeoutWaiter.DecodeBytes(aa));
                        }
                        this.ReportTransfer(1, this.messageState.BytesCopied, aa, ac);
                        break;
                    }
                // Each "number size" line of LIST goes to OnTopLine; for example, "2 320" gives 2
                // and 320.
                case 3:
                    an = this.timeoutWaiter.DecodeBytes(aa);
                    ao = SocketSupport.IndexOfChar<string>(an as string, ' ', 648, 718);
                    try
                    {
                        ap = NumberParser.ParseIntValue<string>(EncodingHelper.Substring(an as string,
                                                                0,
                                                                ao), 311,
                                                  358);
                        aq = NumberParser.ParseIntValue<string>(EncodingHelper.SubstringFrom(an as string, ao + 1), 1,
                                                  80);
                        this.OnTopLine(ap, aq);
                    }
                    catch (System.Exception cn)
                    {
                        @as = cn;
                        // Apart from Abort, these catch blocks are the only place where state 3 or
                        // 4 returns to 0, so a line that fails to parse is what ends
                        // WaitForCompletion for LIST and UIDL.
                        this.Checksum = 0;
                    }
                    break;
                // Each "number uid" line of UIDL goes to OnMessageUid; for example, "1 abc" gives
                // 1 and "abc".
                case 4:
                    an = this.timeoutWaiter.DecodeBytes(aa);
                    ao = SocketSupport.IndexOfChar<string>(an as string, ' ', 233, 175);
                    try
                    {
                        ap = NumberParser.ParseIntValue<string>(EncodingHelper.Substring(an as string, 0,
                                                                ao), 601, 520
                                                  );
                        at = EncodingHelper.SubstringFrom(an as string, ao + 1);
                        this.OnMessageUid(ap, at as string);
                    }
                    catch (System.Exception co)
                    {
                        @as = co;
                        this.Checksum = 0;
                    }
                    break;
            }
        }
        public override void OnProgress(int aa)
        {
            bool ac = this.listener == null;
            if (!ac)
            {
                this.listener.RemoveColumn(aa);
            }
        }
        /// <summary>
        /// The percentage comes from Chunks[aa].GetPercent. For a message this uses the total set
        /// in GetSyncObject and reduced by header lines.
        /// </summary>
        public void ReportTransfer(int aa, long ac, byte[] ad, bool ae)
        {
            bool af = this.listener == null;
            if (!af)
            {
                this.listener.WriteBlockFlagged(aa, ac, this.Chunks[aa].GetPercent(ac), ad, ae);
            }
        }
        public override void OnDataBlock(int aa, long ac, byte[] ad)
        {
            bool ae = this.listener == null;
            if (!ae)
            {
                this.listener.WriteBlockFlagged(aa, ac, this.Chunks[aa].GetPercent(ac), ad, false);
            }
        }
        public override void OnFinished(int aa)
        {
            bool ac = this.listener == null;
            if (!ac)
            {
                this.listener.ClearRow(aa);
            }
        }
        public override void OnResult(int aa, string ac)
        {
            bool ad = this.listener == null;
            if (!ad)
            {
                this.listener.OnResult(aa, ac);
            }
        }
        /// <summary>
        /// LIST entries reach the listener with an empty uid and the size.
        /// </summary>
        public virtual void OnTopLine(int aa, int ac)
        {
            bool ad = this.listener == null;
            if (!ad)
            {
                this.listener.WriteIndex(aa, "", ac);
            }
        }
        /// <summary>
        /// UIDL entries reach the listener with the uid and a size of 0.
        /// </summary>
        public virtual void OnMessageUid(int aa, string ac)
        {
            bool ad = this.listener == null;
            if (!ad)
            {
                this.listener.WriteIndex(aa, ac, 0);
            }
        }
        public override void OnMessage(int aa, string ac)
        {
            bool ad = this.listener == null;
            if (!ad)
            {
                this.listener.SetColumn(aa, ac);
            }
        }
        /// <summary>
        /// Stores one header line. aa is the name (empty for a continuation), ac the value after
        /// optional decoding, and ad the raw value. A continuation is added to the last stored
        /// header while no cap applies or the list is at most Index long. A named header is added
        /// only while the list is shorter than Index, or when Index is -1. For example, with
        /// MaxHeaders 2 a third named header is not stored.
        /// </summary>
        public virtual void OnHeader(string aa, string ac, string ad)
        {
            object ae;
            bool af = EncodeStream.GetStringLength<string>(aa, 1001, 990) != 0 ||
                      this.messageState.Index != -1 && this.headers.GetCount() > this.messageState.Index;
            if (!af)
            {
                ae = ((TextAccumulator2)(this.headers.GetLast()));
                ad = EnumParser.TrimText<string>(ad, 174, 164);
                // When the previous line ended with "?=" and this trimmed raw line starts with
                // "=?", the decoded text is joined without a space, so an encoded word split over
                // folded lines reads as one. Otherwise AppendWord adds it as a separate word.
                af = !this.autoDecodeHeaders || !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix
                                      <string, string>(this.lastHeaderValue, "?=", 491,
                                                        'Ƕ') ||
                     !TextHelper2.Matches<string, string>(ad, "=?", 44, 20);
                if (!af)
                {
                    (ae as TextAccumulator2).SetBuffer(PathAndCryptoSupport.JoinPaths
                           <string, string>(((TextAccumulator2)(ae)).GetBuffer(), ac, 780, 811));
                }
                else
                {
                    ((TextAccumulator2)(ae)).AppendWord(ac);
                }
            }
            else
            {
                af = this.messageState.Index != -1 && !(this.headers.GetCount() < this.messageState.Index);
                if (!af)
                {
                    this.headers.AddItem(new TextAccumulator2(aa, ac));
                    int ag = this.headers.GetCount() - 1;
                    this.messageState.Limit = (ag);
                }
            }
            // The listener receives every header line, including lines dropped by the cap.
            this.lastHeaderValue = ad;
            af = this.listener == null;
            if (!af)
            {
                this.listener.WriteText(aa, ac);
            }
        }
        /// <summary>
        /// Bytes of "+" and of "STLS" with CRLF, encoded with EncodePlatformText.
        /// </summary>
        protected internal static byte[] ContinuationCommand
            = EncodingHelper.EncodePlatformText("+");
        protected internal static byte[] StlsCommand = EncodingHelper.EncodePlatformText(
                                                             "STLS\r\n");
    }
}
