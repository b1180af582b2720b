/*
 * Builds an outgoing message from the request stream and loads it into a send object
 * (Transaction). It also reads incoming messages through a second object (Provider), which is set
 * up from the POP settings. ResetState sets defaults and creates both objects, which share the
 * session's syncObject. BuildAndSendMessage copies the request into execState.Buffer and fills in
 * the Transaction's addresses, subject, message id, headers and body; ApplySmtpSettings then picks
 * the server, and SendMessage calls Quit. ApplyConfigProperty reads or writes named settings,
 * including InSitu values that must come before InSitu-File and InSitu-Start run a test through
 * RunInSituTest.
 */
namespace QuadeRix {
    using System;
    using System.Collections;
    using System.Management;
    using System.Text;
    
    
    /// <summary>
    /// The public address, server and port fields are plain settings that are read only when a send
    /// or connect happens, so changing them affects later calls only.
    /// </summary>
    internal sealed class MessageSender : As2Sender2, IRowWriter2 , IBulkWriter, IClientSession {
        /// <summary>
        /// Filled by the InSitu-CertPassword setting and used only when InSitu-File builds the
        /// test, which passes it to SetContactEmail.
        /// </summary>
        private string inSituCertPassword;

        public string localHost;

        public string fromAddress;

        public string toAddress;

        public string popServer;

        public string smtpServer;

        public string smtpUser;

        public string smtpPassword;

        /// <summary>
        /// ResetState sets this to 110 and smtpPort to 25, the standard POP3 and SMTP ports;
        /// ApplyConfigProperty can change either.
        /// </summary>
        public int popPort;

        public int smtpPort;

        /// <summary>
        /// Parameters is the owner that receives events, Provider and Transaction are the receive
        /// and send objects, Buffer holds the built body, and Text holds a generated message id;
        /// Provider and Transaction are created in ResetState.
        /// </summary>
        private MelmeTro.AppOps.SetAppLogs.AppLogExecState execState = new MelmeTro.AppOps.SetAppLogs.AppLogExecState();

        /// <summary>
        /// The as cast leaves Parameters null when the owner is not a ProtocolBase; each forwarding
        /// method below checks for that and then does nothing.
        /// </summary>
        public MessageSender(object owner, object context) : base(owner, context) {
            // The owner hears the sender's events when it takes them.
            this.execState.Parameters = owner as ProtocolBase;
        }

        /// <summary>
        /// The From, To and Version header names are overwritten before the base call, so the base
        /// builds its remaining names with these already set.
        /// </summary>
        protected internal override void BuildHeaderNames() {
            FromHeaderName = "";
            ToHeaderName = "";
            VersionHeaderName = "";
            base.BuildHeaderNames();
        }

        /// <summary>
        /// Fetches a message through the Provider and passes its CC list and body bytes to
        /// ProcessMdn as an MdnReport. It then copies the message's To text into fromAddress and
        /// its From text into toAddress. The Provider must already exist, so ResetState has to have
        /// run.
        /// </summary>
        public void ReadAddresses() {
            this.execState.Provider.GetSyncObject();
            ProcessMdn(new MdnReport(this.execState.Provider.GetCcList(), this.execState.Provider.GetBodyBytes()));

            fromAddress = this.execState.Provider.GetToText();
            toAddress = this.execState.Provider.GetFromText();
        }

        /// <summary>
        /// Writes a few headers, a note and then the raw body bytes to the .log file.
        /// BuildAndSendMessage calls it after SetMessageId and after execState.Buffer is filled, so
        /// the logged Message-Id and body are the ones just loaded into the Transaction.
        /// </summary>
        private void WriteRequestLog() {
            Logger2.WriteText(".log", "---BEGIN REQUEST---\r\n");
            Logger2.WriteText(".log", ("From: " + (fromAddress + QuadeRix.SessionBase.NewLine)));
            Logger2.WriteText(".log", ("To: " + (toAddress + QuadeRix.SessionBase.NewLine)));
            Logger2.WriteText(".log", ("Subject: " + (this.GetSubject() + QuadeRix.SessionBase.NewLine)));
            Logger2.WriteText(".log", ("Message-Id: <" + (this.execState.Transaction.GetMessageId() + ">\r\n")));

            Logger2.WriteText(".log", "<Note: this is not the complete list of SMTP headers.>");
            Logger2.WriteText(".log", "\r\n\r\n");

            Logger2.WriteBytes(".log", this.execState.Buffer);
            Logger2.WriteText(".log", "\r\n---END REQUEST---\r\n");
        }

        /// <summary>
        /// Both overrides return the settable address fields, so the base's sender and recipient
        /// names follow fromAddress and toAddress.
        /// </summary>
        protected internal override string GetFromName() {
            return fromAddress;
        }

        protected internal override string GetRecipientName() {
            return toAddress;
        }

        public void ValidateSettings() {
            bool hasSigningCert = !(this.GetSigningCert() == null);
            bool hasCustomHeaders = ((GetCustomHeaders().F() > 0)) && !TextHelper2.Matches<string, string>(GetPayload(), "", 641, 694);
            bool isCompressed = GetCompressionFormat() == 1;
            bool wantsSignedReceipt = !TextHelper2.Matches<string, string>(MdnReplyTo, "", 247, 192) && !(TransferEventsBase.EncodeValue<string>(GetMdnOptions(), 'ͦ', 893).IndexOf("signed-receipt-protocol") == -1);
        }

        /// <summary>
        /// Sets the Transaction's host to smtpServer, or to localHost when the Matches check on
        /// smtpServer succeeds, and then passes smtpPort to SetTimeout5. The user and password are
        /// set only when their own checks fail, so in the other case the Transaction keeps whatever
        /// it already held.
        /// </summary>
        private void ApplySmtpSettings() {
            bool isBlank = TextHelper2.Matches<string, string>(this.smtpServer, "", 28, 43);
            if (!isBlank) {
                this.execState.Transaction.SetHeaderTextChecked(this.smtpServer);
            }
            else {
                this.execState.Transaction.SetHeaderTextChecked(this.localHost);
            }

            this.execState.Transaction.SetTimeout5(smtpPort);

            isBlank = TextHelper2.Matches<string, string>(smtpUser, "", 333, 378);
            if (!isBlank) {
                this.execState.Transaction.SetAuthUser(smtpUser);
            }

            isBlank = TextHelper2.Matches<string, string>(smtpPassword, "", 358, 337);
            if (!isBlank) {
                this.execState.Transaction.SetPassword(smtpPassword);
            }
        }

        /// <summary>
        /// Builds the message, applies the SMTP settings and calls Transaction.Quit. With an InSitu
        /// test active, ResponseBuffer is first set to the outgoing headers joined by NewLine,
        /// followed by the body bytes. RequestBuffer is replaced with an empty buffer on each call.
        /// A ConnectionException from Quit is held while the payload files are saved, its
        /// description is saved against the test root, and it is then rethrown. Other exception
        /// types still pass through the payload saves, but without the description.
        /// </summary>
        public void SendMessage() {
            // The build runs before ApplySmtpSettings, so headers and body are already in the
            // Transaction when the server is chosen.
            BuildAndSendMessage();
            ApplySmtpSettings();
            Exception error;
            string description;
            bool flag = InSituTest == null;
            if (!flag) {
                ResponseBuffer = new ByteBuffer5();
                ResponseBuffer.Append(PgpClearSignProcessor.GetEncodedBytes<string, System.Text.Encoding>(StringLiteral.GetEncoding('\t', 93), PathAndCryptoSupport.JoinPaths<string, string>(this.OutgoingHeaders, QuadeRix.SessionBase.NewLine, 988, 1019), 759, 'ʲ'));
                ResponseBuffer.Append(this.execState.Buffer);
            }

            this.RequestBuffer = new ByteBuffer5();
            error = null;
            try {
                this.execState.Transaction.Quit();
            }
            catch (ConnectionException ex) {
                error = ex;
            }
            finally {
                flag = InSituTest == null;
                if (!flag) {
                    // The current segment, and the parser's segment when there is one, are saved
                    // whether or not Quit failed.
                    SavePayloadFile("", InSituTest.LeftOptions.CurrentSegment, false);
                    flag = InSituTest.LeftOptions.Parser == null;
                    if (!flag) {
                        SavePayloadFile("", (SegmentBase) InSituTest.LeftOptions.Parser, false);
                    }
                }

                flag = error == null;
                if (!flag) {
                    flag = InSituTest == null;
                    if (!flag) {
                        description = ((ConnectionException) error).Describe();
                        SavePayloadFile(description, InSituTest.Root, false);
                    }
                    throw error;
                }
            }
        }

        /// <summary>
        /// Builds the message and gives the Transaction a local file path; unlike SendMessage, it
        /// applies no SMTP settings and does not call Quit.
        /// </summary>
        public void SetAs2From(string filePath) {
            BuildAndSendMessage();
            this.execState.Transaction.SetLocalFilePath(filePath);
        }

        /// <summary>
        /// Applies the SMTP settings and passes the files string to SendQueuedFiles without calling
        /// BuildAndSendMessage first.
        /// </summary>
        public void SetAs2To(string files) {
            ApplySmtpSettings();
            this.execState.Transaction.SendQueuedFiles(files);
        }

        /// <summary>
        /// After the base reset, restores the address and port defaults and creates new Provider
        /// and Transaction objects that share this session's syncObject. Both objects then get
        /// GetRecipient(3), and any exception from that step is swallowed, so the reset never fails
        /// there. execState.Parameters is not touched, so the link to the owner survives a reset.
        /// </summary>
        public override void ResetState() {
            base.ResetState();

            this.execState.Text = "";
            this.execState.Buffer = (byte[]) QuadeRix.SessionBase.emptyBytes;

            this.localHost = "";
            fromAddress = "";
            toAddress = "";
            popServer = "";
            this.smtpServer = "";
            smtpUser = "";
            smtpPassword = "";
            popPort = 110;
            smtpPort = 25;
            this.execState.Provider = new PgpHashProcessorBase(this, ((SessionBase) (this)).syncObject);
            this.execState.Transaction = new FileStreamProcessorBase(this, ((SessionBase) (this)).syncObject);
            try {
                this.execState.Provider.GetRecipient(3);
                ((ProxyClient) (this.execState.Transaction)).GetRecipient(3);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Copies the request stream into memory, stores the bytes in execState.Buffer and loads
        /// From, To, Subject, Message-Id, extra headers and body into the Transaction. Any
        /// ConnectionException, including one wrapped around a read IOException, is appended to
        /// DebugInfo. It is also written to .log and .err when a log path is set, and is then
        /// rethrown.
        /// </summary>
        public void BuildAndSendMessage() {
            StreamWrapper message;
            object input;
            int read;
            byte[] chunk;
            string messageId;
            string headers;
            bool flag;
            try {
                ValidateSettings();
                UseBinaryEncoding = true;
                message = new MemoryBufferStream();

                input = GetRequestStream();
                try {
                    // Reads in 4096-byte blocks until ReadBlock returns 0 or less; for example, a
                    // 10,000-byte request arrives as blocks of 4096, 4096 and 1808 bytes.
                    chunk = new byte[4096];
                    while ((read = ((StreamWrapper) (input)).ReadBlock(chunk, 0, chunk.Length)) > 0) {
                        message.WriteBlock(chunk, 0, read);
                    }
                }
                catch (System.IO.IOException ioError) {
                    // Read failures become a ConnectionException with code -1, so the outer catch
                    // logs them like any other send error.
                    throw new ConnectionException(-1, PathAndCryptoSupport.JoinPaths<string, string>("Error creating message: ", ConnectionException.GetExceptionText(ioError), 122, 93));
                }
                finally {
                    // This block runs even when reading failed: ExpectedMic is taken from
                    // MessageBuilder only if it is not already set, and a failing Flush is ignored
                    // so it cannot replace the read error.
                    flag = !(ExpectedMic == null);
                    if (!flag) {
                        ExpectedMic = MessageBuilder.GetContentBytes();
                    }
                    try {
                        ((StreamWrapper) (input)).Flush();
                    }
                    catch (System.IO.IOException) {
                    }
                }

                this.execState.Buffer = (byte[]) ((MemoryBufferStream) (message)).ToArray2();

                this.execState.Transaction.SetFrom(fromAddress);
                this.execState.Transaction.SetToAddress(toAddress);
                this.execState.Transaction.SetSubject(this.GetSubject());

                messageId = "";
                // When MessageId matches "*", an id is generated from GenerateId and fromAddress
                // and is also kept in execState.Text for GetOriginatorAddress. Any other MessageId
                // is sent as given.
                flag = !(TextHelper2.Matches<string, string>(MessageId, "*", 197, 242));
                if (!flag) {
                    messageId = UniqueIdHelper.MergeEmailAddress(UniqueIdHelper.GenerateId(this), fromAddress);
                    this.execState.Text = messageId;
                }
                else {
                    messageId = MessageId;
                }
                this.execState.Transaction.SetMessageId(messageId);

                headers = "";
                // A Content-Type line built from Uo() is added only when the MimeContentType check
                // matches and the Uo() check does not; the outgoing headers are appended after it
                // either way.
                flag = !TextHelper2.Matches<string, string>(MimeContentType, "", 170, 157) || TextHelper2.Matches<string, string>(this.Uo(), "", 205, 250);
                if (!flag) {
                    headers = ("Content-Type: " + (this.Uo() + QuadeRix.SessionBase.NewLine));
                }
                headers = PathAndCryptoSupport.JoinPaths<string, string>(headers, this.OutgoingHeaders, 547, 516);
                this.execState.Transaction.SetOtherHeaders(headers);
                this.execState.Transaction.SetBodyBytes(this.execState.Buffer);

                // Logging comes last, after everything has been loaded into the Transaction.
                flag = !Logger2.IsPathSet();
                if (!flag) {
                    WriteRequestLog();
                }
            }
            catch (ConnectionException failure) {
                this.DebugInfo = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.DebugInfo, "[AS1Sender] ERROR: ", failure.Describe(), QuadeRix.SessionBase.NewLine, '͋', 879);
                flag = !Logger2.IsPathSet();
                if (!flag) {
                    Logger2.WriteText(".log", ("\r\n\r\nFAILURE: " + failure.Describe()));
                    Logger2.WriteText(".err", ("FAILURE: " + failure.Describe()));
                }
                throw failure;
            }
        }

        /// <summary>
        /// Forwarded only when the owner is a ProtocolBase; otherwise the result is dropped, and
        /// the methods below follow the same rule.
        /// </summary>
        public override void OnResult(int code, string message) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.QV(code, message);
            }
        }

        public void WriteRecord(string name, int index, string value) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.uJ(name, index, value);
            }
        }

        /// <summary>
        /// This sets fromAddress, not a version; RunInSituTest uses it to set the sender.
        /// </summary>
        public void SetAs2Version(string value) {
            fromAddress = value;
        }

        public string GetFromAddressText() {
            return fromAddress;
        }

        public void SetToAddress(string value) {
            toAddress = value;
        }

        public string GetToAddressText() {
            return toAddress;
        }

        /// <summary>
        /// Handles one named setting. For most names, IsValueRequest selects a read that returns
        /// the current value as text; otherwise the value in settings is stored. Names are tested
        /// in a fixed order, the first match wins, and unknown names go to the base. Stores that
        /// fall through to the end return an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet settings) {
            object result;
            // Either accept-any-certificate name applies the flag to both the Provider and the
            // Transaction, but a read reports only the Provider's value.
            bool skip = !(settings.Is("AcceptAnyServerCert")) && !(settings.Is("AcceptAnySSLServerCert"));
            if (!skip) {
                skip = !(settings.IsValueRequest());
                if (!skip) {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.execState.Provider.Hd(), 433, 444);
                    return ((string) result);
                }
                this.execState.Provider.UD(settings.AsBool());
                this.execState.Transaction.SetAcceptAnyServerCert(settings.AsBool());
            }
            else {
                skip = !(settings.Is("SMTPPort"));
                if (!skip) {
                    skip = !(settings.IsValueRequest());
                    if (!skip) {
                        result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", smtpPort, 242, 255);
                        return ((string) result);
                    }
                    // The stored port reaches the Transaction at the next ApplySmtpSettings.
                    smtpPort = settings.AsInt();
                }
                else {
                    skip = !(settings.Is("POPPort"));
                    if (!skip) {
                        skip = !(settings.IsValueRequest());
                        if (!skip) {
                            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", popPort, 618, 615);
                            return ((string) result);
                        }
                        // ConfigureConnection uses this port when it sets up the Provider.
                        popPort = settings.AsInt();
                        return "";
                    }
                    else {
                        skip = !(settings.Is("SMTPServer"));
                        if (!skip) {
                            skip = !(settings.IsValueRequest());
                            if (!skip) {
                                return PathAndCryptoSupport.JoinPaths<string, string>("", this.smtpServer, 892, 859);
                            }
                            // SMTPServer, POPServer, SMTPUser and SMTPPassword store the raw text
                            // as given.
                            this.smtpServer = settings.AsRawText();
                        }
                        else {
                            skip = !(settings.Is("POPServer"));
                            if (!skip) {
                                skip = !(settings.IsValueRequest());
                                if (!skip) {
                                    return PathAndCryptoSupport.JoinPaths<string, string>("", popServer, 587, 620);
                                }
                                popServer = settings.AsRawText();
                            }
                            else {
                                skip = !(settings.Is("SMTPUser"));
                                if (!skip) {
                                    skip = !(settings.IsValueRequest());
                                    if (!skip) {
                                        return PathAndCryptoSupport.JoinPaths<string, string>("", smtpUser, 318, 281);
                                    }
                                    smtpUser = settings.AsRawText();
                                }
                                else {
                                    skip = !(settings.Is("SMTPPassword"));
                                    if (!skip) {
                                        skip = !(settings.IsValueRequest());
                                        if (!skip) {
                                            return PathAndCryptoSupport.JoinPaths<string, string>("", smtpPassword, 372, 339);
                                        }
                                        smtpPassword = settings.AsRawText();
                                    }
                                    else {
                                        skip = !(settings.Is("SMTPAuthMechanism"));
                                        if (!skip) {
                                            skip = !(settings.IsValueRequest());
                                            if (!skip) {
                                                result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.execState.Transaction.GetAttachments(), 138, 135);
                                                return ((string) result);
                                            }
                                            // Reads and writes of SMTPAuthMechanism go to the
                                            // Transaction, not to a field of this class.
                                            this.execState.Transaction.SetPhase(settings.AsInt());
                                        }
                                        else {
                                            skip = !(settings.Is(""));
                                            if (!skip) {
                                                skip = !(settings.IsValueRequest());
                                                if (!skip) {
                                                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.execState.Transaction.GetStartMode(), 419, 430);
                                                    return ((string) result);
                                                }
                                                ((ProxyClient) (this.execState.Transaction)).GetRecipient(settings.AsInt());
                                            }
                                            else {
                                                // DetachedSignature maps to the inherited Enabled
                                                // property.
                                                skip = !(settings.Is("DetachedSignature"));
                                                if (!skip) {
                                                    skip = !(settings.IsValueRequest());
                                                    if (!skip) {
                                                        result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", Enabled, 563, 574);
                                                        return ((string) result);
                                                    }
                                                    Enabled = settings.AsBool();
                                                }
                                                else {
                                                    // The InSitu-Email, -MailServer, -Cert, -CertSubject
                                                    // and -CertPassword names only store text and have
                                                    // no read branch. They take effect only when
                                                    // InSitu-File comes later, so they must be set
                                                    // before it.
                                                    skip = !(settings.Is("InSitu-Email"));
                                                    if (!skip) {
                                                        this.execState.Name = settings.AsRawText();
                                                    }
                                                    else {
                                                        skip = !(settings.Is("InSitu-MailServer"));
                                                        if (!skip) {
                                                            MimeContentTypeHeader = settings.AsRawText();
                                                        }
                                                        else {
                                                            skip = !(settings.Is("InSitu-Cert"));
                                                            if (!skip) {
                                                                AuxiliaryText = settings.AsRawText();
                                                            }
                                                            else {
                                                                skip = !(settings.Is("InSitu-CertSubject"));
                                                                if (!skip) {
                                                                    this.execState.Value = settings.AsRawText();
                                                                }
                                                                else {
                                                                    skip = !(settings.Is("InSitu-CertPassword"));
                                                                    if (!skip) {
                                                                        inSituCertPassword = settings.AsRawText();
                                                                    }
                                                                    else {
                                                                        skip = !(settings.Is("InSitu-File"));
                                                                        if (!skip) {
                                                                            // InSitu-File builds a new InSituTest from the
                                                                            // base's InSitu directories and the stored values,
                                                                            // replacing any earlier InSituInfo. It then loads
                                                                            // the test named by the setting's text and appends
                                                                            // the parse log to DebugInfo.
                                                                            InSituInfo = new InSituTest();
                                                                            InSituInfo.SetLocalParticipant(this.InSituMyId);
                                                                            InSituInfo.SetSourcePath(InSituDataDir);
                                                                            InSituInfo.SetTestDirectory(InSituRequestDir);
                                                                            InSituInfo.SetPayloadDirectory(InSituPayloadDir);
                                                                            InSituInfo.SetOutputDirectory(InSituStatusDir);
                                                                            InSituInfo.SetResultDirectory(this.InSituArchiveDir);
                                                                            InSituInfo.SetSubjectName(InSituLogDir);

                                                                            // The InSitu-Email text goes to SetExtraSettings,
                                                                            // InSitu-MailServer to SetTestName, InSitu-Cert to
                                                                            // SetConfigPath, InSitu-CertPassword to
                                                                            // SetContactEmail and InSitu-CertSubject to
                                                                            // SetLogFile. RunInSituTest reads them back under
                                                                            // those names.
                                                                            InSituInfo.SetExtraSettings(this.execState.Name);
                                                                            InSituInfo.SetTestName(MimeContentTypeHeader);
                                                                            InSituInfo.SetConfigPath(AuxiliaryText);
                                                                            InSituInfo.SetContactEmail(inSituCertPassword);
                                                                            InSituInfo.SetLogFile(this.execState.Value);

                                                                            InSituInfo.LoadTest(settings.AsRawText());

                                                                            this.DebugInfo = TransferPump.ReplaceText<string, string, string>(this.DebugInfo, "[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n", InSituInfo.Log, '\u0015', '\u001E');
                                                                        }
                                                                        else {
                                                                            // InSitu-Start needs a prior InSitu-File, and a
                                                                            // ConnectionException with code 0 is thrown without
                                                                            // one; otherwise the result is the text that
                                                                            // RunInSituTest returns.
                                                                            skip = !(settings.Is("InSitu-Start"));
                                                                            if (!skip) {
                                                                                this.DebugInfo += "[AS1Sender, InSitu] Starting InSitu test.";

                                                                                skip = !(InSituInfo == null);
                                                                                if (!skip) {
                                                                                    throw new ConnectionException(0, "InSituInfo is null.");
                                                                                }

                                                                                return RunInSituTest();
                                                                            }

                                                                            return base.ApplyConfigProperty(settings);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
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
        /// The accessors from here on read straight from the Provider with no null check, so they
        /// need ResetState to have created it; each string cast fails if the returned object is not
        /// a string.
        /// </summary>
        public string GetStatusText() {
            return ((string) this.execState.Provider.GetReplyTo());
        }

        public int GetMessageCount() {
            int count = this.execState.Provider.GetMessageCount();
            return count;
        }

        public string GetLastError() {
            return ((string) this.execState.Provider.GetDateText());
        }

        public string GetUserName() {
            return ((string) this.execState.Provider.GetFromText());
        }

        public string GetHostName() {
            return ((string) this.execState.Provider.GetCcList());
        }

        public void SetTimeout(int messageNumber) {
            this.execState.Provider.@do(messageNumber);
            bool skip = !this.execState.Provider.IsSessionConnected();
            if (!skip) {
                this.execState.Provider.TryReadLine();
            }
        }

        public int GetRetryCount() {
            int number = this.execState.Provider.GetMessageNumber();
            return number;
        }

        public string GetPasswordText() {
            return ((string) this.execState.Provider.GetMessageId());
        }

        public int GetSessionState() {
            int lines = this.execState.Provider.GetLineCount();
            return lines;
        }

        public string GetBodyText() {
            return ((string) this.execState.Provider.GetSubjectText());
        }

        public string GetRecipient() {
            return ((string) this.execState.Provider.GetBodyText());
        }

        public string GetSubject2() {
            return ((string) this.execState.Provider.GetToText());
        }

        public string GetContentType() {
            return ((string) this.execState.Provider.GetSubject());
        }

        /// <summary>
        /// Returns the id generated in BuildAndSendMessage when MessageId matches "*" and
        /// execState.Text has length above zero, and MessageId otherwise. Before any build, or
        /// after ResetState, Text has length zero, so MessageId is returned even when it matches
        /// "*".
        /// </summary>
        public override string GetOriginatorAddress() {
            object address;
            bool useConfigured = !TextHelper2.Matches<string, string>(MessageId, "*", 407, 416) || !(EncodeStream.GetStringLength<string>(this.execState.Text, 369, 326) > 0);
            if (!useConfigured) {
                address = this.execState.Text;
            }
            else {
                address = MessageId;
            }
            return ((string) address);
        }

        public void SetPayload(string value) {
            this.execState.Provider.WriteString(value);
        }

        public string GetAttachmentName() {
            return ((string) this.execState.Provider.GetUserName());
        }

        public void SetMessageFilePath(string value) {
            this.execState.Provider.z(value);
        }

        public string GetContentId() {
            return ((string) this.execState.Provider.GetPassword());
        }

        public void ConfigureConnection() {
            int count;
            bool isBlank = TextHelper2.Matches<string, string>(popServer, "", 524, 571);
            if (!isBlank) {
                this.execState.Provider.SetServerName(popServer);
            }
            else {
                this.execState.Provider.SetServerName(this.localHost);
            }
            this.execState.Provider.P(popPort);

            this.execState.Provider.GetSignatureAlgorithm();

            count = this.execState.Provider.GetMessageCount();
            isBlank = count <= 0;
            if (!isBlank) {
                this.execState.Provider.@do(count);
                this.execState.Provider.TryReadLine();
            }
        }

        public void CloseSession() {
            this.execState.Provider.MarkComplete();
        }

        public bool IsAuthenticated() {
            bool connected = (bool) this.execState.Provider.IsSessionConnected();
            return connected;
        }

        public void SetAutoRetry(bool value) {
            this.execState.Provider.ToggleConnection(value);
        }

        public void FinishSession() {
            this.execState.Provider.GetSigningCertificate();
        }

        public string GetLocalHost() {
            return this.localHost;
        }

        public void ShouldLog(string value) {
            this.localHost = value;
        }

        /// <summary>
        /// The null checks allow this call before ResetState has created the two helper objects.
        /// </summary>
        public override void SetMasterThread(bool enabled) {
            base.SetMasterThread(enabled);
            bool missing = this.execState.Provider == null;
            if (!missing) {
                this.execState.Provider.SetMasterThread(enabled);
            }
            missing = this.execState.Transaction == null;
            if (!missing) {
                this.execState.Transaction.SetMasterThread(enabled);
            }
        }

        public void WriteText(string name, string value) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.Qf(name, value);
            }
        }

        public void OnProgress(
                    int current, 
                    int total) {
        }

        public void OnWarning(
                    int code, 
                    string message) {
        }

        public void WriteIndex(
                    int index, 
                    string name, 
                    int value) {
        }

        public void FlushRows(string name) {
        }

        public void SetColumn(int index, string value) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.QR(index, value);
            }
        }

        public void NotifyComplete() {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.OZ();
            }
        }

        /// <summary>
        /// WriteRange, OnTransfer and WriteBlockFlagged forward only the position to the owner;
        /// index, length, data and the flag are dropped.
        /// </summary>
        public void WriteRange(
                    int index, 
                    long position, 
                    int length) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.BO(position);
            }
        }

        public override void OnTransfer(
                    int index, 
                    long position, 
                    int length, 
                    byte[] data) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.BO(position);
            }
        }

        public void WriteBlockFlagged(
                    int index, 
                    long position, 
                    int length, 
                    byte[] data, 
                    bool flag) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.BO(position);
            }
        }

        public void OnFinished() {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.Yi();
            }
        }

        public override void OnMessage(string value) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.uN(value);
            }
        }

        public override void OnReceive(
                    byte[] data, 
                    string name, 
                    string type, 
                    string encoding, 
                    bool[] flags) {
            bool missing = this.execState.Parameters == null;
            if (!missing) {
                this.execState.Parameters.J(data, name, type, encoding, flags);
            }
        }

        /// <summary>
        /// The same firewall settings go to each helper object that exists, so the receive and send
        /// sides share one configuration.
        /// </summary>
        public void SetCertificate(FirewallSettings settings) {
            bool missing = this.execState.Provider == null;
            if (!missing) {
                this.execState.Provider.ChangeFirewall(settings);
            }

            missing = this.execState.Transaction == null;
            if (!missing) {
                this.execState.Transaction.ChangeFirewall(settings);
            }
        }

        /// <summary>
        /// Uses the Provider's configuration and asks the Transaction only when there is no
        /// Provider; the as cast yields null if the result is not FirewallSettings.
        /// </summary>
        public FirewallSettings GetCertificate() {
            object settings;

            bool missing = this.execState.Provider == null;
            if (!missing) {
                settings = this.execState.Provider.GetFirewallConfig();
            }
            else {
                missing = this.execState.Transaction == null;
                if (!missing) {
                    settings = this.execState.Transaction.GetFirewallConfig();
                }
                else {
                    settings = null;
                }
            }

            return settings as FirewallSettings;
        }

        /// <summary>
        /// Sets one trusted server certificate on both helpers; GetRecipientSet reads it back from
        /// the Provider only.
        /// </summary>
        public void AddRecipient(CertificateRecord certificate) {
            this.execState.Provider.SetTrustedServerCertificate(certificate);
            this.execState.Transaction.SetTrustedServerCertificate(certificate);
        }

        public CertificateRecord GetRecipientSet() {
            object certificate = this.execState.Provider.GetTrustedServerCertificate();
            return ((CertificateRecord) certificate);
        }

        /// <summary>
        /// Sets the SSL client certificate on the Transaction and then on the Provider.
        /// GetActiveConnection reads it back with a hard cast that throws if the object is not a
        /// CertificateRecord, whereas GetStatusRecord's as cast yields null.
        /// </summary>
        public void RemoveRecipient(CertificateRecord certificate) {
            this.execState.Transaction.SetSslClientCertificate(certificate);
            this.execState.Provider.SetSslClientCertificate(certificate);
        }

        public CertificateRecord GetActiveConnection() {
            IDisposable certificate = this.execState.Provider.GetSslClientCertificate();
            return ((CertificateRecord) (certificate));
        }

        public CertificateRecord GetStatusRecord() {
            IListReader certificate = this.execState.Provider.GetPeerCertificate();
            return certificate as CertificateRecord;
        }

        public int GetConnectionCount() {
            int count = this.execState.Provider.GetStartMode();
            return count;
        }

        /// <summary>
        /// Passes the same limit to GetRecipient on both helpers, as ResetState does with 3.
        /// </summary>
        public void SetRetryLimit(int limit) {
            this.execState.Provider.GetRecipient(limit);
            ((ProxyClient) (this.execState.Transaction)).GetRecipient(limit);
        }

        /// <summary>
        /// Looks up the test using GetUserName and GetSubject2, both read from the Provider; a
        /// result that is not OutputSettings becomes null.
        /// </summary>
        protected internal override OutputSettings FindInSituTest() {
            object test = LoadInSituTest(GetUserName(), GetSubject2());
            return test as OutputSettings;
        }

        /// <summary>
        /// Runs a loaded InSitu test in two phases. Setup copies the test case into this sender:
        /// the first entry becomes the outgoing file name under PayloadDirectory, with the first
        /// record as its MIME type, and each further entry is added as an EdiDocument part.
        /// Addresses, local host, signing, recipient and receipt options come from the test case
        /// and InSituInfo. A setup failure returns text starting with " ERROR: " followed by
        /// DebugInfo. Otherwise SendMessage runs, returning "OK" on success or an InSitu error text
        /// on failure.
        /// </summary>
        public string RunInSituTest() {
            OutputSettings testCase;
            MimeEnvelope outgoing;
            int index;
            MimeEntity part;
            CertificateRecord signingCert;
            string outcome;
            try {
                // A null InSituInfo throws NullReferenceException here, and the catch below turns
                // it into the error text.
                testCase = (OutputSettings) InSituInfo.TestCase;
                bool flag = !(testCase == null);
                if (!flag) {
                    throw new Exception("No test case!");
                }

                outgoing = (MimeEnvelope) GetOutgoingFile();
                outgoing.SetName(PathAndCryptoSupport.JoinPaths<string, string>(InSituInfo.PayloadDirectory, ((string) ListItemGetter.x<ArrayList>(testCase.Entries, 0, 'é', 216)), 1023, 984));
                outgoing.ParseMimeType(((string) ListItemGetter.x<ArrayList>(testCase.Records, 0, '¡', 144)));

                // The loop starts at index 1 because entry 0 is the outgoing file; for example, if
                // CountItems returns 3, index takes 1 and 2, so two parts are added.
                flag = (Pop3Connection.CountItems<ArrayList>(testCase.Entries, 767, 'ʳ') <= 1);
                if (!flag) {
                    for (index = 1; index < Pop3Connection.CountItems<ArrayList>(testCase.Entries, 968, '΄'); index++) {
                        part = new EdiDocument(PathAndCryptoSupport.JoinPaths<string, string>(InSituInfo.PayloadDirectory, ((string) ListItemGetter.x<ArrayList>(testCase.Entries, index, 'ɫ', 602)), 586, 621));
                        SessionHandler.CollectState<ArrayList, object>(this.GetMimeParts(), ((EdiDocument) (part)), 353, 260);
                    }
                }

                // The sender comes from ExtraSettings, set by InSitu-Email, and the recipient from
                // the test's VersionText; both are echoed into DebugInfo.
                SetAs2Version(InSituInfo.ExtraSettings);
                SetToAddress(testCase.VersionText);
                MessageFilePath = InSituInfo.SubjectName;

                this.DebugInfo = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { this.DebugInfo, "[InSitu.cs] Performing test. AS1From: ", GetFromAddressText(), "; AS1To = ", GetToAddressText(), QuadeRix.SessionBase.NewLine }, 690, 653);
                ShouldLog(InSituInfo.TestName);

                flag = !testCase.IsEncrypted;
                if (!flag) {
                    SetCompressionFormat(1);
                }

                flag = !testCase.IsCompressed;
                if (!flag) {
                    signingCert = new CertificateRecord(2, InSituInfo.ConfigPath, InSituInfo.ContactEmail, InSituInfo.LogFile);
                    SetSigningCert(signingCert);
                }

                // When IsValidated is true, the recipient list is replaced by a single
                // CertificateRecord built from TestDirectory and Sequence; otherwise only
                // base.SetPayload is called.
                flag = testCase.IsValidated;
                if (!flag) {
                    base.SetPayload("");
                }
                else {
                    ListClearer.ClearList<ArrayList>(MessageBuilder.GetRecipients(), 'S', '\0');
                    SessionHandler.CollectState<ArrayList, object>(MessageBuilder.GetRecipients(), new CertificateRecord(PathAndCryptoSupport.JoinPaths<string, string>(InSituInfo.TestDirectory, testCase.Sequence, 692, 668)), 709, 672);
                }

                // Receipts are set up only when IsEnabled is true: the MDN goes to the sender
                // address, and IsActive chooses between a receipt signer from TestDirectory and
                // Label, or resetting the MDN options.
                flag = !testCase.IsEnabled;
                if (!flag) {
                    this.SetMdnTo(GetFromAddressText());

                    flag = testCase.IsActive;
                    if (!flag) {
                        this.SetMdnOptions("");
                    }
                    else {
                        this.SetReceiptSigner(new CertificateRecord(PathAndCryptoSupport.JoinPaths<string, string>(InSituInfo.TestDirectory, testCase.Label, 619, 579)));
                    }
                }

                this.DebugInfo = PathAndCryptoSupport.JoinPaths<string, string>(this.DebugInfo, "[InSitu.cs] Set all InSitu configuration.", 234, 205);

                // The test case and InSituInfo are registered only after every earlier setup step
                // has succeeded.
                SetInSituTest(testCase);

                this.SetInSituInfo(InSituInfo);
            }
            catch (Exception ex) {
                return " ERROR: " + ex.Message + "; \r\n" + "Debug Info: " + this.DebugInfo;
            }

            try {
                SendMessage();

                this.DebugInfo = this.DebugInfo + "[InSitu.cs] InSitu test was successful.";

                outcome = "OK";
            }
            catch (Exception ex) {
                // The failure text uses the "debuginfo" config value rather than reading DebugInfo
                // directly.
                outcome = "[InSitu.cs] ERROR in InSitu: " + this.GetConfigValue("debuginfo") + " - " + ex.Message;
            }

            return outcome;
        }


        /// <summary>
        /// The explicit interface member routes the call into OnReceive, so it reaches the owner
        /// through the same null-checked path.
        /// </summary>
        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnReceive(certificate, subject, issuer, status, accept);
        }
    }
}
